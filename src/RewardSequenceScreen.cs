/*
 * Plays a reward presentation for a server response. Setup picks an aspect class from the screen
 * ratio, counts the rewards, hides other overlay canvases and starts StartSequence. StartSequence
 * runs the reward steps in a fixed order: characters, hero tokens, currencies, pets, other items,
 * loot tokens, then side-quest XP. Each step fills the single on-screen RewardCardItem and the
 * shared title, type and description labels, then DisplayReward animates that card in and out.
 * Each handled reward also gets a hidden clone in finalRewards, which DoFinalSequence lays out
 * when more than one reward was counted. Taps and the skip button only set flags that the running
 * coroutines read to shorten waits, and DoCloseDown restores the hidden canvases, fires the
 * callback and the static completion event, and closes the menu.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using I2.Loc;
using ServerObjects;
using Spine.Unity;
using UnityEngine;
using UnityEngine.UI;
using static DB.SideQuestDB;

public class RewardSequenceScreen : GameMenu
{
    /// <summary>
    /// Aspect class chosen once in Setup from the width-to-height ratio and read by DisplayReward
    /// to pick a card scale.
    /// </summary>
    public enum Aspect
    {
        asp169,
        asp1610,
        asp43,
        asp54,
        asp32
    }

    public Button backgroundButton;
    public RewardCardItem rewardCardItem;
    public GameObject rewardCardItemPrefab;
    public GameObject ChestSkeleton;
    public GameObject CardSkeleton;

    public Transform textAreaPosition;
    public Vector3 initialTextAreaPosition;
    /// <summary>
    /// Card scale per rewardCardItem.rarityId, read through CardScale; e.g. rarityId 7 on a 4:3
    /// screen gives 0.75, and the default branch of DisplayReward also blends from this table.
    /// </summary>
    private Dictionary<int, float> rewardCardScales43 = new Dictionary<int, float>
    {
        {5, 1},
        {6, 0.85f},
        {7, 0.75f},
        {8, 0.65f},
        {9, 0.6f},
        {10, 0.55f},
        {11, 0.5f},
        {12, 0.48f},
        {13, 0.45f}
    };

    /// <summary>
    /// 16:9 counterpart: scales stay at 1 up to key 7 and fall only to 0.6 at key 13, so wide
    /// screens shrink the card less.
    /// </summary>
    private Dictionary<int, float> rewardCardScales169 = new Dictionary<int, float>
    {
        {5, 1},
        {6, 1f},
        {7, 1f},
        {8, 0.9f},
        {9, 0.8f},
        {10, 0.75f},
        {11, 0.7f},
        {12, 0.65f},
        {13, 0.6f}
    };

    /// <summary>
    /// 16:10 counterpart, lying between the 16:9 and 4:3 tables at each key (e.g. key 10 gives
    /// 0.75, 0.68 and 0.55 across the three tables).
    /// </summary>
    private Dictionary<int, float> rewardCardScales1610 = new Dictionary<int, float>
    {
        {5, 1},
        {6, 1f},
        {7, 0.92f},
        {8, 0.82f},
        {9, 0.75f},
        {10, 0.68f},
        {11, 0.62f},
        {12, 0.58f},
        {13, 0.55f}
    };

    /// <summary>
    /// Faded in and out by DisplayReward, snapped to 1 by BackgroundButtonPressed and reset to 0 by
    /// Setup and DoFinalSequence.
    /// </summary>
    public CanvasGroup cg;
    public GameObject zoopCounterTextGO;

    public Text zoopCounterText;

    public Text titleText;
    public Text typeText;
    public Text descriptionText;
    public Text yourrewardsText;

    public Camera cam;
    /// <summary>
    /// True when PreCountRewards returned 0, meaning exactly one reward was counted; StartSequence
    /// then skips DoFinalSequence.
    /// </summary>
    bool oneItemOnly;
    public GameObject skipButton;
    /// <summary>
    /// Once DoFinalSequence sets this, BackgroundButtonPressed only raises the skip flags and
    /// returns.
    /// </summary>
    public bool isFinalSequence;

    private SkeletonAnimation chestAnim;
    private SkeletonAnimation cardAnim;
    public MeshRenderer CardRenderer;

    private ServerObj_Response response;
    List<Canvas> canvasesToDisable;
    bool doneOnce = false;
    bool isPVP;
    /// <summary>
    /// Set by a background tap during the summary; the next group pause in DoFinalSequence is
    /// skipped and clears it, and while it is set the per-caption fade-out is left out.
    /// </summary>
    bool skipFinal;
    /// <summary>
    /// Total counted rewards minus one, as returned by PreCountRewards.
    /// </summary>
    int rewardCounter;
    public Transform RewardCardItemSpawnPos;

    /// <summary>
    /// Hidden clones, one per handled reward, appended in display order by the reward steps and
    /// laid out by DoFinalSequence.
    /// </summary>
    private List<RewardCardItem> finalRewards = new List<RewardCardItem>();
    public HeroTokenFillMenu heroTokenFillMenu;
    /// <summary>
    /// Character and token amount handed to heroTokenFillMenu by DisplayReward and
    /// BackgroundButtonPressed when the hero flag is set.
    /// </summary>
    GSCharacter currentCharacter;
    int currentTokenQty;
    /// <summary>
    /// Its enum name is passed to the chest Spine skeleton as a skin name, so renaming a Skintype
    /// member changes the skin looked up.
    /// </summary>
    public Skintype chestType = Skintype.Treasure;
    /// <summary>
    /// Invoked once by DoCloseDown, before OnRewardSquenceCompleted is raised.
    /// </summary>
    private System.Action closeCallback;
    public AndroidBackButton androidButton;
    int staminaAdded;
    float aspectRatio;

    /// <summary>
    /// Resting X of the text area; DisplayReward slides the text in from 200 units left of this
    /// value, and AdjustTextSizes raises it from 315 to 520.
    /// </summary>
    private int titleTextXPosition = 315;
    /// <summary>
    /// Set by taps and the skip button; the coroutines read it to cut waits short and clear it once
    /// they have used it.
    /// </summary>
    private bool _mousePressed;
    private int mousePressCount;
    /// <summary>
    /// Set by SkipButtonPressed; the reward steps keep building clones but stop calling
    /// DisplayReward.
    /// </summary>
    private bool skipAll;
    /// <summary>
    /// Whether the card now shown is a hero token; set by DisplayReward and read by
    /// BackgroundButtonPressed to bring the token fill back.
    /// </summary>
    private bool hero;

    public SideQuest sideQuest;

    /// <summary>
    /// Rarity id to card Spine skin name. SetCharacterData and SetHeroData index it directly, so a
    /// rarity outside 1 to 6 throws KeyNotFoundException there, while DisplayReward uses
    /// TryGetValue.
    /// </summary>
    public Dictionary<int, string> raritySkinNames = new Dictionary<int, string>
    {
        {1, "Common"},
        {2, "Rare"},
        {3, "Very Rare"},
        {4, "Epic"},
        {5, "Legendary"},
        {6, "Super_Legendary"}
    };

    public delegate void RewardSquenceCompleted();

    /// <summary>
    /// Static, so listeners need no reference to the screen; raised by DoCloseDown after
    /// closeCallback.
    /// </summary>
    public static event RewardSquenceCompleted OnRewardSquenceCompleted;

    public bool MousePressed
    {
        get
        {
            return _mousePressed;
        }
        set
        {
            _mousePressed = value;
        }
    }

    private bool useScale43;
    private Aspect currentAspect;

    /// <summary>
    /// Member names double as chest skin names through ToString, and the League_ members are
    /// consecutive so GetSkinForPvpTier can reach them by offset.
    /// </summary>
    public enum Skintype
    {
        None = -1,
        Corbie = 0,
        Events,
        Easy,
        Medium,
        Hard,
        PVP,
        Treasure,
        GotachBox,
        League_Straw,
        League_Stone,
        League_BlackIron,
        League_Gold,
        League_Caersteel,
        League_Jade,
        League_Bloodstone,
        TOC,
        Guild
    }


    public static Skintype GetSkinForPvpTier(int pvpTier)
    {
        // Tier 1 maps to League_Straw and tier 3 to League_BlackIron; tiers of 0 or below clamp to
        // League_Straw through Mathf.Max, tier 7 gives League_Bloodstone and tier 8 gives the next
        // member, TOC.
        var skin = (Skintype)((int)Skintype.League_Straw + Mathf.Max(pvpTier - 1, 0));
        return skin;
    }

    /// <summary>
    /// Widens the title area for screen ratios of 1.2 and up: adds a LayoutElement to the title,
    /// sizes the text area to 810 by 299, sets the title font to 52 and moves the slide target from
    /// 315 to 520.
    /// </summary>
    public void AdjustTextSizes()
    {
        var le = titleText.gameObject.AddComponent<LayoutElement>();
        le.minHeight = 48;
        le.preferredWidth = 500;

        textAreaPosition.GetComponent<RectTransform>().sizeDelta = new Vector2(810, 299);

        titleText.fontSize = 52;
        titleTextXPosition = 520;
    }


    /// <summary>
    /// Entry point that must be called before the sequence runs; the input blocker raised here is
    /// lowered again as soon as StartSequence begins.
    /// </summary>
    public void Setup(ServerObj_Response response, Skintype chestType, System.Action closeCallback = null, SideQuest sideQuest = null)
    {
        LoadingManager.Instance.EnableInputBlocker();

        // 1920x1080 gives 1.78 (asp169), 2560x1600 gives 1.6 (asp1610), 1024x768 gives 1.333
        // (asp43) and 1280x1024 gives 1.25 (asp54); below 1.2 no branch runs, so currentAspect
        // keeps its earlier value (asp169 on a fresh instance) and text sizes are not adjusted.
        aspectRatio = (float)Screen.width / (float)Screen.height;

        if (aspectRatio >= 1.7f)
        {
            currentAspect = Aspect.asp169;
            AdjustTextSizes();
        }
        else if (aspectRatio >= 1.6f)
        {
            currentAspect = Aspect.asp1610;
            AdjustTextSizes();
        }
        else if (aspectRatio >= 1.333f)
        {
            AdjustTextSizes();
            currentAspect = Aspect.asp43;
        }
        else if(aspectRatio >= 1.2f)
        {
            AdjustTextSizes();
            currentAspect=Aspect.asp54;
        }

        // response and sideQuest must be stored before PreCountRewards, which reads both fields.
        this.response = response;
        this.chestType = chestType;
        this.sideQuest = sideQuest;
        this.closeCallback = closeCallback;

        // A single reward yields 0 here; no rewards or a null response yield -1, which leaves
        // oneItemOnly false.
        rewardCounter = PreCountRewards();

        if (rewardCounter == 0)
        {
            oneItemOnly = true;
        }
        else
        {
            oneItemOnly = false;
        }

        // Done before the sequence starts so other screen-space overlay canvases do not draw over
        // the cards.
        DisableOverlayCanvases();

        cg.alpha = 0;

        isPVP = chestType == Skintype.PVP;

        StartCoroutine(StartSequence());
    }

    /// <summary>
    /// Each step yields until its cards are done, so the display order, and the order of clones in
    /// finalRewards, follows the order of these calls.
    /// </summary>
    private IEnumerator StartSequence()
    {


        LoadingManager.Instance.DisableInputBlocker();
        androidButton.enabled = true;
        // The main card is the RewardCardItem found under this object; every step and
        // DisplayReward write to it, while clones come from rewardCardItemPrefab.
        rewardCardItem = GetComponentInChildren<RewardCardItem>();
        rewardCardItem.HeroGO.SetActive(false);
        rewardCardItem.anim.gameObject.SetActive(false);

        initialTextAreaPosition = textAreaPosition.localPosition;
        
        chestAnim = ChestSkeleton.GetComponent<SkeletonAnimation>();
        cardAnim = CardSkeleton.GetComponent<SkeletonAnimation>();
        chestAnim.skeleton.SetSkin(chestType.ToString());

        EnableCardGFX(false);

        yield return StartCoroutine(DoCharacters());

        yield return StartCoroutine(DoHeroes());

        yield return StartCoroutine(DoCurrencies());

        yield return StartCoroutine(DoPets());

        yield return StartCoroutine(DoItems());

        yield return StartCoroutine(DoStamina());

        yield return StartCoroutine(DoXP());



        // Hidden before the summary so the counter from the last card does not stay up.
        zoopCounterTextGO.SetActive(false);

        if (!oneItemOnly)
        {
            yield return StartCoroutine(DoFinalSequence());
        }

        // Reached after the summary, or straight after the last card when oneItemOnly is set.
        DoCloseDown();
    }

    /// <summary>
    /// Shows the main card with whatever the calling step just wrote to it: picks a card skin and
    /// scale, slides the text area in, holds, then plays the exit tweens and hides the card.
    /// </summary>
    private IEnumerator DisplayReward(bool hero = false)
    {
        this.hero = hero;
        rewardCardItem.HeroGO.SetActive(false);
        rewardCardItem.anim.gameObject.SetActive(false);
        initialTextAreaPosition = textAreaPosition.localPosition;
        chestAnim.skeleton.SetSkin(chestType.ToString());

        EnableCardGFX(true);

        // The setters assign the card's rarity before every call (this method resets it to -1 at the
        // end); a rarity with no skin of its own keeps the skin the setter chose.
        string raritySkin;
        if (raritySkinNames.TryGetValue(rewardCardItem.rarityId, out raritySkin))
            cardAnim.initialSkinName = raritySkin;
        cardAnim.AnimationState.SetAnimation(0, "Card_Intro", false);
        cardAnim.AnimationState.AddAnimation(0, "Card_Idle", true, 0.0f);

        yield return new WaitForSeconds(0.25f);

        switch (currentAspect)
        {
            case Aspect.asp169:
                // The scale tables only have keys 5 to 13; any other rarityId keeps scale 1 (CardScale).
                // The 5:4 and leftover aspects use the same 4:3 table in the default branch.
                rewardCardItem.transform.localScale = Vector3.one * CardScale(rewardCardScales169);
                break;
            case Aspect.asp1610:
                rewardCardItem.transform.localScale = Vector3.one * CardScale(rewardCardScales1610);
                break;
            case Aspect.asp43:
                rewardCardItem.transform.localScale = Vector3.one * CardScale(rewardCardScales43);
                break;
            default:
                // For 1280x1024, (1.25 - 1.25) * 0.6 = 0, so the scale is 1; at ratio 1.3 the
                // factor is 0.03, so rarityId 6 gives Lerp(1, 0.85, 0.03) ≈ 0.9955, and Mathf.Lerp
                // clamps the factor to 0..1.
                System.Single aspNum = (((Screen.width * 1f) / (Screen.height * 1f)) - 1.25f) * 0.6f;
                rewardCardItem.transform.localScale = Vector3.one * Mathf.Lerp(1, CardScale(rewardCardScales43), aspNum);
                break;
        }

        // Starts 200 units left of the resting X so the tween below slides it right into place.
        textAreaPosition.localPosition = new Vector3(titleTextXPosition - 200, 0, 0);

        // Kills tweens left by the previous card or a tap so they do not fight the new slide and
        // fade.
        textAreaPosition.DOKill();
        cg.DOKill();
        textAreaPosition.DOLocalMoveX(titleTextXPosition, 0.5f).SetEase(Ease.OutCubic);

        cg.DOFade(1, 0.35f);

        zoopCounterTextGO.SetActive(true);


        // Runs alongside this coroutine and applies the card graphics after 0.5 s, or at once if a
        // tap came first.
        StartCoroutine(DelayCanvasEnableTrue(true));

        var t = 0f;

        // Hero tokens play the token fill and count one second against the hold, so their wait
        // after the fill is 1.5 s instead of 2.5 s.
        if (hero)
        {
            heroTokenFillMenu.gameObject.SetActive(true);
            heroTokenFillMenu.Initialize(currentCharacter, currentTokenQty);
            yield return heroTokenFillMenu.PlayAnim();
            t = 1;
        }
        else
        {
            rewardCardItem.showSkipToken = false;
        }

        if (!MousePressed)
            yield return new WaitForSeconds(2.5f - t);
        // Cleared here so a tap only shortens the card that was showing.
        MousePressed = false;
        var currentLocation = textAreaPosition.localPosition;
        if (!hero)
            textAreaPosition.DOLocalMoveX(currentLocation.x - 200, 0.25f).SetEase(Ease.InCubic);
        else
            textAreaPosition.DOLocalMoveX(titleTextXPosition - 200, 0.25f).SetEase(Ease.InCubic);
        cg.DOFade(0, 0.25f);
        // Fades the three labels' alpha to 0 over 0.25 s while keeping their RGB.
        DOTween.To(() => titleText.color, (x) => titleText.color = x, new Color(titleText.color.r, titleText.color.g, titleText.color.b, 0), 0.25f);
        DOTween.To(() => typeText.color, (x) => typeText.color = x, new Color(typeText.color.r, typeText.color.g, typeText.color.b, 0), 0.25f);
        DOTween.To(() => descriptionText.color, (x) => descriptionText.color = x, new Color(descriptionText.color.r, descriptionText.color.g, descriptionText.color.b, 0), 0.25f);

        // Completes and kills any zoop text tweens, then resets it to full alpha and scale 1 so
        // the burst below, scaling to 5 while fading out, always starts from the same state.
        rewardCardItem.zoopText.DOKill();
        rewardCardItem.zoopText.transform.DOKill(true);
        rewardCardItem.zoopText.color = new Color(rewardCardItem.zoopText.color.r, rewardCardItem.zoopText.color.g, rewardCardItem.zoopText.color.b, 1);
        rewardCardItem.zoopText.gameObject.transform.localScale = Vector3.one;

        rewardCardItem.zoopText.transform.DOScale(Vector3.one * 5, 0.25f).SetEase(Ease.InCubic);
        rewardCardItem.zoopText.DOFade(0, 0.25f);

        if (!MousePressed)
            yield return new WaitForSeconds(0.15f);

        zoopCounterTextGO.SetActive(false);

        // Hidden before the next step writes new data into the main card.
        EnableCardGFX(false);

        yield return null;

        rewardCardItem.rarityId = -1;
    }

    /// <summary>
    /// Example: rarityId 9 with the 16:10 table gives 0.75.
    /// </summary>
    float CardScale(Dictionary<int, float> scales)
    {
        float scale;
        return scales.TryGetValue(rewardCardItem.rarityId, out scale) ? scale : 1;
    }

    /// <summary>
    /// Summary: shows each clone in finalRewards together, then walks the list writing each clone's
    /// labels into the shared text area, pausing in groups; background taps now only set
    /// MousePressed and skipFinal, which shorten the next group pause.
    /// </summary>
    IEnumerator DoFinalSequence()
    {
        isFinalSequence = true;

        yield return new WaitForSeconds(0.5f);
        // skipAll is not read in this part, and the skip button is hidden for it.
        skipButton.SetActive(false);

        cg.alpha = 0;

        Vector3 rowOnePosition = new Vector3(-340, -466, 0);
        Vector3 rowTwoPosition = new Vector3(-340, -703, 0);

        int count = 0;

        foreach (RewardCardItem rci in finalRewards)
        {
            // Each clone was spawned at local y 160; it is dropped 300 units to -140 with z 1,
            // shown, and tweened to the Y from newYPosition.
            rci.transform.localScale = new Vector3(1, 1, 1);
            rci.transform.localPosition = new Vector3(rci.transform.localPosition.x, rci.transform.localPosition.y - 300, 1);
            rci.gameObject.SetActive(true);
            // newYPosition is evaluated before count++, so it sees the card's zero-based index:
            // the first card sees 0.
            rci.transform.DOLocalMoveY(newYPosition(), 0.5f).SetEase(Ease.InOutCubic);
            count++;

            // From the fourth card on, the Y is rewritten from the current one: with y at -140
            // this gives -150 + 140 = -10.
            if (count > 3)
            {
                rci.transform.localPosition = new Vector3(rci.transform.localPosition.x, -150 + -rci.transform.localPosition.y, rci.transform.localPosition.z);
            }
        }

        // Returns the target Y for the card at index count, using only the row vectors' y (xPos
        // holds a Y value). Indexes 0 to 4 with more than 4 rewards give (total - 4) * 4, e.g. 6
        // rewards give 8; with 4 or fewer rewards it is -466 + 60 = -406. Indexes 5 to 8 also give
        // (total - 4) * 4, 9 to 12 give -703 - 200 * (total - 2), and higher indexes keep -703.
        float newYPosition()
        {
            float x = 0;

            Vector3 holdPos = count > 3 ? rowTwoPosition : rowOnePosition;

            float xPos = holdPos.y;


            if (count <= 4)
            {
                if (finalRewards.Count > 4)
                {
                    xPos = (finalRewards.Count - 4) * 4f;
                }
                else
                {
                    xPos += 60;
                }
            }
            else if (count <= 8)
            {
                if (finalRewards.Count > 4)
                {
                    xPos = (finalRewards.Count - 4) * 4f;
                }
            }
            else if (count <= 12)
            {
                xPos -= 200 * (finalRewards.Count - 2);
            }

            x = xPos;
            return x;
        }

        yield return new WaitForSeconds(0.5f);
        // Fades the text area in for the first summary caption.
        cg.DOFade(1f, 0.5f).SetEase(Ease.InOutCubic);
        hero = false;
        var idx = 0;

        // When this loop ends the coroutine returns and StartSequence closes the menu straight
        // away.
        for (int i = 0; i < finalRewards.Count; i++)
        {
            var reward = finalRewards[i];
            // The shared labels take this clone's own title, type and description, with the type
            // colour read from the clone's type label.
            SetTextDescriptions(reward.titleText.text, reward.typeText.text, reward.descriptionText.text, reward.typeText.GetComponent<Text>().color, true);
            reward.rarityId = -1;

            // Index 0 and each multiple of 6 start a group with a 2 s pause, skipped once by a tap
            // or skipFinal, which both get cleared. Other indexes pause 0.5 s only when idx hits a
            // multiple of 6; idx counts only non-group indexes, so this happens at i = 1, 8, 15
            // and so on.
            if (i == 0 || i % 6 == 0)
            {
                if (MousePressed || skipFinal)
                {
                    skipFinal = false;
                    MousePressed = false;
                }
                else
                {
                    yield return new WaitForSeconds(2f);
                }
            }
            else if (idx++ % 6 == 0)
            {
                yield return new WaitForSeconds(0.5f);
            }

            // Clicks on a summary card act as background taps, which in this phase set the skip
            // flags.
            reward.gameObject.GetComponent<Button>().onClick.AddListener(delegate { backgroundButton.onClick.Invoke(); });

            if (!MousePressed)
                yield return new WaitForSeconds(0.25f);

            // While skipFinal is still set, the text area stays visible instead of fading out
            // after each caption.
            if (!skipFinal)
            {
                cg.DOFade(0f, 0.25f);
            }
        }
    }



    /// <summary>
    /// Counts non-null units, items found in DB.ItemDB (hero tokens and other items alike),
    /// currencies with an amount above 0, non-null pets, one for any loot tokens and one for a side
    /// quest. Returns the total minus one, so two currencies and one pet give 2, one reward gives 0
    /// and none gives -1.
    /// </summary>
    int PreCountRewards()
    {
        int returnInt = 0;

        if (response != null)
        {
            int unitCount = response.unitsAdded != null ? response.unitsAdded.Count(x => x.Value != null) : 0;

            returnInt += unitCount;

            int itemCount = response.itemsAdded != null ? response.itemsAdded.Count(x => DB.ItemDB.GetItem(x.itemID) != null) : 0;

            returnInt += itemCount;

            int curCount = response.curAdded != null ? response.curAdded.Count(x => x != null && x.amount > 0) : 0;

            returnInt += curCount;

            int petCount = response.petAdded != null ? response.petAdded.Count(x => x != null) : 0;

            returnInt += petCount;

            int staminaAdded = response.lootTokensAdded > 0 ? 1 : 0;
            returnInt += staminaAdded;

            returnInt += sideQuest != null ? 1 : 0;
        }

        return returnInt - 1;
    }

    /// <summary>
    /// Disables each enabled screen-space overlay canvas that FindObjectsOfType returns, except one
    /// named RewardSequenceOverlay, and records them so DoCloseDown turns back on exactly those.
    /// </summary>
    public void DisableOverlayCanvases()
    {
        Canvas[] canvases = FindObjectsOfType<Canvas>();
        canvasesToDisable = new List<Canvas>(canvases.Length);

        for (int i = 0; i < canvases.Length; i++)
        {
            if (canvases[i].gameObject.name == "RewardSequenceOverlay") { continue; }

            if (canvases[i].enabled && canvases[i].renderMode == RenderMode.ScreenSpaceOverlay)
            {
                canvasesToDisable.Add(canvases[i]);
                canvases[i].enabled = false;
            }
        }
    }

    /// <summary>
    /// Tap handler, also reached from the summary card buttons. Outside the summary it jumps the
    /// chest and card Spine animations to their end, snaps the text area and zoop text to their
    /// resting state, shows the card graphics and sets MousePressed so DisplayReward's waits are
    /// skipped.
    /// </summary>
    public void BackgroundButtonPressed()
    {
        if (isFinalSequence)
        {
            MousePressed = true;
            skipFinal = true;
            return;
        }


        Debug.Log("clickBG", this);

        // Setting Time to EndTime finishes the track entry at once; the checks cover a missing
        // skeleton state or an empty track.
        if (chestAnim != null && chestAnim.state != null && chestAnim.state.GetCurrent(0) != null && chestAnim.state.GetCurrent(0).Time < chestAnim.state.GetCurrent(0).EndTime)
        {
            chestAnim.state.GetCurrent(0).Time = chestAnim.state.GetCurrent(0).EndTime;
        }

        if (cardAnim != null && cardAnim.state != null && cardAnim.state.GetCurrent(1) != null && cardAnim.state.GetCurrent(1).Time < cardAnim.state.GetCurrent(1).EndTime)
        {
            cardAnim.state.GetCurrent(1).Time = cardAnim.state.GetCurrent(1).EndTime;
        }

        textAreaPosition.DOKill();
        cg.DOKill();
        // A zero-length tween puts the text at its resting X at once, after the kills above
        // stopped the running slide.
        textAreaPosition.DOLocalMoveX(titleTextXPosition, 0).SetEase(Ease.OutCubic);

        cg.alpha = 1;

        zoopCounterTextGO.SetActive(true);

        zoopCounterTextGO.transform.DOKill(true);
        zoopCounterTextGO.transform.localScale = Vector3.one;

        rewardCardItem.zoopText.DOKill();
        rewardCardItem.zoopText.transform.DOKill(true);
        rewardCardItem.zoopText.gameObject.SetActive(true);
        rewardCardItem.zoopText.color = new Color(rewardCardItem.zoopText.color.r, rewardCardItem.zoopText.color.g, rewardCardItem.zoopText.color.b, 1);
        rewardCardItem.zoopText.gameObject.transform.localScale = Vector3.one;


        if (hero)
        {
            heroTokenFillMenu.gameObject.SetActive(true);
            heroTokenFillMenu.Initialize(currentCharacter, currentTokenQty, false);
        }

        EnableCardGFX(true);

        MousePressed = true;
    }

    /// <summary>
    /// First step: each unit whose class resolves to a GSCharacter fills the main card with the
    /// character image and rarity icon, writes the text through SetupHero and adds a clone with
    /// glow and particles. The rarity icon is hidden after the loop, and the hero frame is turned
    /// off even when there were no units.
    /// </summary>
    IEnumerator DoCharacters()
    {
        if(response.unitsAdded != null)
        {
            foreach (KeyValuePair<int, unitDataObj> kvp in response.unitsAdded)
            {
                // A null value is passed over, as PreCountRewards leaves it out of the count.
                if (kvp.Value == null) continue;
                GSCharacter c = GSCharacter.ByClassID(kvp.Value.classID);

                if (c != null)
                {
                    SetCharacterData(rewardCardItem, c, 0);
                    SetupHero(c, 0);
                    rewardCardItem.rarityImage.gameObject.SetActive(true);
                    rewardCardItem.rarityImage.SetSprite(c.rarityIcon, false);


                    RewardCardItem rci = InstatiateRewardItem(true, true);
                    SetCharacterData(rci, c, 0, true);

                    finalRewards.Add(rci);
                    if(!skipAll)
                        yield return StartCoroutine(DisplayReward());

                }
            }
            rewardCardItem.rarityImage.gameObject.SetActive(false);
        }
        RewardCardItemDisableHeroStuff( false,false);
    }

    /// <summary>
    /// Only items of category 11 whose ID maps to a character through GSCharacter.ByTokenID show
    /// here, with the hero frame and token fill; DoItems shows every other category, and the
    /// description label is hidden for these cards.
    /// </summary>
    IEnumerator DoHeroes()
    {
        if (response.itemsAdded != null)
        {
            foreach (itemsAddedObj item in response.itemsAdded)
            {
                var itemData = DB.ItemDB.GetItem(item.itemID);
                if (itemData == null) continue;
                GSCharacter c = GSCharacter.ByTokenID(itemData.ID);

                if (c == null) continue;


                if (itemData.category == 11)
                {
                    SetHeroData(rewardCardItem, c, item.quantity);
                    SetTextDescriptions(c.localizedDisplayName.ToUpper() + " " + c.localizedName.ToUpper(), c.localizedRarityName, string.Empty, c.rarityColor, false);
                    // These must be set before DisplayReward(true), which passes them to
                    // heroTokenFillMenu.
                    currentCharacter = c;
                    currentTokenQty = item.quantity;

                    RewardCardItem rci = InstatiateRewardItem(true, true);
                    SetHeroData(rci, c, item.quantity, true);

                    finalRewards.Add(rci);
                    if (!skipAll)
                        yield return StartCoroutine(DisplayReward(true));
                }
            }
        }
        RewardCardItemDisableHeroStuff(false,false);
    }

    /// <summary>
    /// Handles currencies with a positive amount; SetTextDescriptions leaves the title empty and
    /// SetCurrencyData then fills it, so the two calls must stay in this order.
    /// </summary>
    IEnumerator DoCurrencies()
    {

        if (response.curAdded != null)
        {
            foreach (currAddedObj currencies in response.curAdded)
            {
                if (currencies != null && currencies.amount > 0)
                {
                    SetTextDescriptions(string.Empty, ScriptLocalization.TXT_SCRIPTS_Rewards_Resources.ToUpper(), string.Empty, new Color(1, 0.92f, 0.44f, 1f), true);
                    SetCurrencyData(rewardCardItem, currencies);

                    // Clones get no glow and no particles, and SetCurrencyData keeps the glow off.
                    RewardCardItem rci = InstatiateRewardItem(false, false);
                    SetCurrencyData(rci, currencies);

                    finalRewards.Add(rci);
                    if (!skipAll)
                        yield return StartCoroutine(DisplayReward());
                }
            }
        }
    }

    /// <summary>
    /// Each non-null pet is rebuilt with Pet.FromServer, and its static skill description goes into
    /// the description label.
    /// </summary>
    IEnumerator DoPets()
    {
        if (response.petAdded != null)
        {
            foreach (Pet _pet in response.petAdded)
            {
                if (_pet == null) continue;
                Pet petAdded = Pet.FromServer(_pet);

                if (petAdded != null)
                {
                    SetTextDescriptions(petAdded.localizedName.ToUpper(), petAdded.localizedRarity.ToUpper(), petAdded.staticSkill.localizedDescription, petAdded.rarityColor, true);
                    SetPetData(rewardCardItem, petAdded);

                    // With the default arguments the clone has no particles, and its glow stays
                    // off until SetPetData enables it.
                    RewardCardItem rci = InstatiateRewardItem();
                    SetPetData(rci, petAdded);

                    finalRewards.Add(rci);
                    if (!skipAll)
                        yield return StartCoroutine(DisplayReward());
                }
            }
        }
    }

    /// <summary>
    /// Handles non-hero items found in DB.ItemDB. The type label reads the summoner text when the
    /// lowercased name contains "key" (checked first), the XP resource text when it contains "xp",
    /// and is empty otherwise.
    /// </summary>
    IEnumerator DoItems()
    {

        if (response.itemsAdded != null)
        {
            foreach (itemsAddedObj item in response.itemsAdded)
            {
                if (item != null)
                {
                    var itemData = DB.ItemDB.GetItem(item.itemID);

                    if (itemData != null)
                    {
                        if (itemData.category != 11)
                        {
                            string typText = string.Empty;

                            if (itemData.name.ToLower().Contains("key"))
                            {
                                typText = ScriptLocalization.TXT_SCRIPTS_Rewards_Summoner.ToUpper();
                            }else if (itemData.name.ToLower().Contains("xp"))
                            {
                                typText = ScriptLocalization.TXT_SCRIPTS_Rewards_XPResource.ToUpper();
                            }

                            // A null localized name gives an empty title instead of failing on
                            // ToUpper.
                            string name = itemData.localizedDisplayName != null ? itemData.localizedDisplayName.ToUpper() : string.Empty;
                            SetTextDescriptions(name, typText, itemData.localizedDisplayDescription, new Color(1, 0.92f, 0.44f, 1f), true);
                            SetItemData(rewardCardItem, itemData, item.quantity);

                            RewardCardItem rci = InstatiateRewardItem();
                            SetItemData(rci, itemData, item.quantity);

                            finalRewards.Add(rci);
                            if (!skipAll)
                                yield return StartCoroutine(DisplayReward());
                        }

                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs only when lootTokensAdded is above 0; the card uses the DB item with ID 72102 and the
    /// amount rounded down by Mathf.FloorToInt, so 2.9 would show as x2.
    /// </summary>
    IEnumerator DoStamina()
    {
        if(response.lootTokensAdded > 0)
        {
            GSItem energy = DB.ItemDB.GetItem(72102);
            SetTextDescriptions(energy.localizedDisplayName, ScriptLocalization.TXT_SCRIPTS_Rewards_Resources.ToUpper(), energy.localizedDisplayDescription, new Color(1, 0.92f, 0.44f, 1f), true);
            SetItemData(rewardCardItem, energy, Mathf.FloorToInt(response.lootTokensAdded));

            RewardCardItem rci = InstatiateRewardItem();
            SetItemData(rci, energy, Mathf.FloorToInt(response.lootTokensAdded));

            finalRewards.Add(rci);
            if (!skipAll)
                yield return StartCoroutine(DisplayReward());

        }
    }

    /// <summary>
    /// With a side quest, builds an unsaved GSItem holding only an image name and the name "XP" and
    /// shows sideQuest.giveExp rounded down; isXP makes SetItemData use that image name directly
    /// instead of looking one up by item ID.
    /// </summary>
    IEnumerator DoXP()
    {
        if(sideQuest != null)
        {
            GSItem xpItem = new GSItem();
            xpItem.img = "xp_v3";
            xpItem.name = "XP";
            SetTextDescriptions("XP", ScriptLocalization.TXT_SCRIPTS_Rewards_Resources.ToUpper(), ScriptLocalization.TXT_SCRIPTS_Rewards_XPDescription, new Color(1, 0.92f, 0.44f, 1f), true);
            SetItemData(rewardCardItem, xpItem, Mathf.FloorToInt(sideQuest.giveExp), true);

            RewardCardItem rci = InstatiateRewardItem();
            SetItemData(rci, xpItem, Mathf.FloorToInt(sideQuest.giveExp),true);

            finalRewards.Add(rci);
            if (!skipAll)
                yield return StartCoroutine(DisplayReward());

        }
    }


    /// <summary>
    /// Clones the prefab under RewardCardItemSpawnPos at local (0, 160, 0), hidden until
    /// DoFinalSequence shows it. The Set*Data call that follows can change the glow, but the
    /// particle setting holds for all but items, since only SetItemData changes particles.
    /// </summary>
    RewardCardItem InstatiateRewardItem(bool showGlow = false, bool showParticles = false)
    {
        var go = Instantiate(rewardCardItemPrefab, RewardCardItemSpawnPos);
        go.transform.localScale = Vector3.one;
        go.transform.localPosition = new Vector3(0, 160, 0);
        var ri = go.GetComponent<RewardCardItem>();

        if (ri)
        { 
            ri.glowImage.enabled = showGlow;
            ri.particles.SetActive(showParticles);
            ri.gameObject.SetActive(false);
        }
        return ri;
    }

    /// <summary>
    /// Applies hero and animEnabled to the main card's hero object and animation; the reward steps
    /// call it with false, false to clear the hero frame after characters and hero tokens.
    /// </summary>
    public void RewardCardItemDisableHeroStuff(bool hero,bool animEnabled)
    {
        if (hero == true) {
            rewardCardItem.HeroGO.SetActive(hero);
            rewardCardItem.anim.gameObject.SetActive(animEnabled);
            rewardCardItem.anim.enabled = animEnabled;
        } else {

        rewardCardItem.HeroGO.SetActive(hero);
        rewardCardItem.anim.gameObject.SetActive(animEnabled);
        rewardCardItem.anim.enabled = animEnabled;
        }
    }

    /// <summary>
    /// Writes the character's name, rarity name and race into the shared labels and records the
    /// character and amount for the token fill.
    /// </summary>
    public void SetupHero(GSCharacter c, int qty)
    {
        SetTextDescriptions(c.localizedDisplayName.ToUpper() + " " + c.localizedName.ToUpper(), c.localizedRarityName, c.localizedRace, c.rarityColor, true);
        currentCharacter = c;
        currentTokenQty = qty;
    }

    /// <summary>
    /// Writes the shared text area, not a card, and sets only the type label's colour; with
    /// enableDescription false the description label is hidden but still receives the text.
    /// </summary>
    public void SetTextDescriptions(string title, string type, string description, Color typeColor, bool enableDescription)
    {
        titleText.text = title;
        typeText.text = type;
        typeText.color = typeColor;
        descriptionText.gameObject.SetActive(enableDescription);
        descriptionText.text = description;
    }

    /// <summary>
    /// Fills a card from an item: skin "default" (DisplayReward may swap it by rarity), rarity from
    /// the item, zoop text such as "x3" for qty 3, a rarity glow colour, and particles only for
    /// names containing "key". The image comes from DB.ItemDB.LoadSpriteImageName unless isXP,
    /// which uses itemData.img and lifts the image 8 units.
    /// </summary>
    void SetItemData(RewardCardItem item, GSItem itemData, int qty, bool isXP = false)
    {
        item.currentItem.gameObject.SetActive(true);
        cardAnim.initialSkinName = "default";
        item.rarityId = itemData.rarity;
        item.zoopText.text = "x" + qty;
        item.cardGlowColor = ColorConstants.RarityColor(itemData.rarity);
        item.glowImage.enabled = true;
        item.showParticles = itemData.name.ToLower().Contains("key");
        item.particles.SetActive(item.showParticles);
        item.currentItem.SetSprite(isXP? itemData.img : DB.ItemDB.LoadSpriteImageName(itemData.ID), false);
        TurnOffHeroFrame(item);
        if (isXP)
        {
            item.currentItem.myImg.transform.localPosition = new Vector3(0, 8, 0);
        }
    }

    /// <summary>
    /// Fills a card for a unit: skin and glow from the character's rarity, zoop text "x" + qty or
    /// empty for qty 0 (as DoCharacters passes), and the character image in the normal item slot,
    /// with the hero frame turned off at the end.
    /// </summary>
    void SetCharacterData(RewardCardItem item, GSCharacter c, int qty, bool small = false)
    {

        item.currentItem.gameObject.SetActive(true);
        cardAnim.initialSkinName = raritySkinNames[c.rarity];
        item.rarityId = c.rarity;
        item.glowImage.color = c.rarityColor;
        item.glowImage.enabled = true;

        if (qty > 0)
        {
            item.zoopText.text = "x" + qty;
        }
        else
        {
            item.zoopText.text = "";
        }

        if (small)
        {
            item.anim.gameObject.SetActive(true);
            item.anim.enabled = true;
            item.anim.Play("electric_current");
        }

        var tokenId = c.image;
        item.currentItem.SetSprite(tokenId);
        item.cardGlowColor = c.rarityColor;

        TurnOffHeroFrame(item);
    }

    /// <summary>
    /// Like SetCharacterData but shows the hero frame and its image instead of the item slot, and
    /// does not turn the hero frame off, so with small the electric_current animation stays on.
    /// </summary>
    void SetHeroData(RewardCardItem item, GSCharacter c, int qty, bool small = false)
    {
        item.currentItem.gameObject.SetActive(false);
        item.HeroGO.SetActive(true);

        cardAnim.initialSkinName = raritySkinNames[c.rarity];
        item.rarityId = c.rarity;
        item.glowImage.color = c.rarityColor;
        item.glowImage.enabled = true;

        if (qty > 0)
        {
            item.zoopText.text = "x" + qty;
        }
        else
        {
            item.zoopText.text = "";
        }

        if (small)
        {
            item.anim.gameObject.SetActive(true);
            item.anim.enabled = true;
            item.anim.Play("electric_current");
        }

        var tokenId = c.image;
        item.HeroImage.SetSprite(tokenId);
        item.cardGlowColor = c.rarityColor;
    }

    /// <summary>
    /// rarityId 0 has no skin name or scale entry, so the card keeps the default skin at scale 1.
    /// Type 2 shows coins and type 1 crowns; any other type logs an error and leaves the shared
    /// title empty.
    /// </summary>
    void SetCurrencyData(RewardCardItem item, currAddedObj currencies)
    {
        cardAnim.initialSkinName = "default";
        item.rarityId = 0;
        item.currentItem.gameObject.SetActive(true);
        item.zoopText.text = "x" + currencies.amount.ToString();
        item.glowImage.enabled = false;
        string currencyTitle = string.Empty;

        switch (currencies.currencyType) {
            case 2:
                item.currentItem.SetSprite("UI_Eco_Coin");
                currencyTitle = ScriptLocalization.TXT_UI_Shop_Coins;
                break;

            case 1:
                item.currentItem.SetSprite("UI_Eco_Crowns");
                currencyTitle = ScriptLocalization.TXT_UI_Shop_Crowns;
                break;

            default:
                Debug.LogError("trying to load an icon for an unknown currency: " + currencies.currencyType);
                break;
        }

        titleText.text = currencyTitle.ToUpper();

        TurnOffHeroFrame(item);
    }

    /// <summary>
    /// rarityId 0 keeps the default skin and scale 1; the zoop label shows the unlock text instead
    /// of an amount, and the glow uses the pet's rarity colour.
    /// </summary>
    void SetPetData(RewardCardItem item, GSPet petAdded)
    {
        item.currentItem.gameObject.SetActive(true);
        cardAnim.initialSkinName = "default";
        item.rarityId = 0;
        item.zoopText.text = ScriptLocalization.TXT_SCRIPTS_Rewards_Unlock;
        item.cardGlowColor = petAdded.rarityColor;
        item.currentItem.SetSprite(petAdded.image);
        item.glowImage.enabled = true;
        TurnOffHeroFrame(item);
    }

    void TurnOffHeroFrame(RewardCardItem item)
    {
        item.HeroGO.SetActive(false);
        item.anim.gameObject.SetActive(false);
        item.anim.enabled = false;
    }

    /// <summary>
    /// Shows or hides the main card: the Spine card renderer, its glow and UI canvases, and its
    /// particles, which turn on only when the card's showParticles is set.
    /// </summary>
    void EnableCardGFX(bool enable)
    {
        CardRenderer.enabled = enable;
        rewardCardItem.canvasGlow.enabled = enable;
        rewardCardItem.canvasUI.enabled = enable;
        if (rewardCardItem.showParticles)
        {
            rewardCardItem.particles.SetActive(enable);
        }
        else
        {
            rewardCardItem.particles.SetActive(false);
        }
    }

    IEnumerator DelayCanvasEnableTrue(bool enable)
    {
        if (!MousePressed)
        {
            yield return new WaitForSeconds(0.5f);
        }
        EnableCardGFX(enable);
    }

    /// <summary>
    /// Cuts the current card short and makes each later step skip DisplayReward; the summary still
    /// plays, since DoFinalSequence does not read skipAll.
    /// </summary>
    public void SkipButtonPressed()
    {
        MousePressed = true;
        skipAll = true;
    }

    /// <summary>
    /// Restores the canvases hidden by DisableOverlayCanvases and stops this screen's coroutines,
    /// such as a pending DelayCanvasEnableTrue. Then it calls closeCallback, raises
    /// OnRewardSquenceCompleted, lowers the input blocker and closes the menu, in that order.
    /// </summary>
    void DoCloseDown()
    {
        foreach (Canvas c in canvasesToDisable)
        {
            c.enabled = true;
        }

        StopAllCoroutines();

        if (closeCallback != null)
        {
            closeCallback();
        }

        if (OnRewardSquenceCompleted != null)
        {
            OnRewardSquenceCompleted();
        }

        LoadingManager.Instance.DisableInputBlocker();

        CloseMenu();
    }
}
