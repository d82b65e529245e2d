/*
 * Drives the progression-event menu: it fills the banner, main reward, resource tracker and
 * daily-action countdown from the event and the cached progress, then routes the action button to
 * the map, summoner or PvP screens based on the event's progression type. OnSetUp must run first,
 * because it caches m_EventProgress, which the FX, daily-action and click handlers read later.
 * When goals are waiting, a coroutine walks through each one: it shows the goal tooltip, waits for
 * a tap, sends the collect request, waits for the reply, and plays the reward screen. OnUpdate
 * ticks a once-per-second countdown to the daily-action reset; when that countdown passes zero it
 * fetches progress from the server again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class menu_EventProgression : EventMenu<ProgressionEvent>
{
    /// <summary>
    /// Cached progress for m_Event. OnSetUp sets it, and GetProgress replaces it when the server
    /// replies. The action button, FX and phase-change logic all read this copy.
    /// </summary>
    private ProgressionEventProgress m_EventProgress;

    // Title/Action Button
    [Header("Progression Event Specifics")]
    [SerializeField]
    private Image m_TitleBannerImage;
    [SerializeField]
    private Text m_ActionButtonText;
    [SerializeField]
    private GameObject m_ActionButtonFX = null;

    [SerializeField]
    private Text m_BelowTitleText;
    [SerializeField]
    private TooltipButton m_BelowTitleTooltipButton;

    [SerializeField]
    private Button[] m_CloseButtons;

    // Interaction Blocker
    [SerializeField]
    private GameObject m_TooltipInputBlocker;
    /// <summary>
    /// Seconds to wait between two reward reveals. No wait is added after the last reward.
    /// </summary>
    [SerializeField]
    private float m_PostRewardOpenDelay = 0.5f;

    // Progression Rewards
    [SerializeField]
    private SimpleCharacterPortrait m_MainRewardCharacterPortrait;
    [SerializeField]
    private Button m_MainRewardTooltipButton;
    /// <summary>
    /// Filled in by SetupMainRewardAsHero and read by OnMainRewardClicked. It stays null if the
    /// main reward has no Unit item, and then clicking the reward does nothing.
    /// </summary>
    private GSCharacter m_MainRewardCharacter = null;

    // Event Type Specifics
    [SerializeField]
    private EventProgressionDiceEventTracker m_DiceEventTracker;
    [SerializeField]
    private EventProgressionPersonalProgressTracker m_PersonalProgressTracker;
    [SerializeField]
    private EventProgressionSharedProgressTracker m_SharedProgressTracker;
    [SerializeField]
    private EventProgressionTootip m_Tooltip;
    [SerializeField]
    private SpriteSwapper[] m_CurrencySprites;

    [SerializeField]
    private Text m_TrackerTitle;
    [SerializeField]
    private TooltipButton[] m_TrackedItemTT;

    // Daily Actions
    [SerializeField]
    private TooltipButton m_DailyActionsTooltip;
    [SerializeField]
    private GameObject m_DailyActionsContainer;
    [SerializeField]
    private Text m_DailyActionsRemainingText;
    [SerializeField]
    private Text m_DailyActionsTimerText;

    /// <summary>
    /// Database timestamp that the daily-action countdown counts down to. It is copied from the
    /// progress in SetupDailyActions.
    /// </summary>
    private long m_DailyActionResetTimestamp = 0;
    /// <summary>
    /// Fraction of a second since the countdown text last refreshed, kept from 0 to 1. A null value
    /// means the countdown is stopped, so OnUpdate does no work.
    /// </summary>
    private float? m_DailyActionsTimer = null;

    private void Awake()
    {
        if (m_MainRewardTooltipButton != null)
        {
            m_MainRewardTooltipButton.onClick.AddListener(OnMainRewardClicked);
        }

        // Null entries in the close-button array are skipped, so empty inspector slots are
        // allowed. The array itself must be assigned.
        for (int i = 0; i < m_CloseButtons.Length; i++)
        {
            if (m_CloseButtons[i] != null)
            {
                m_CloseButtons[i].onClick.AddListener(OnCloseButtonClicked);
            }
        }
    }

    /// <summary>
    /// Builds a reward tooltip for one goal and opens it at that goal's tracker button. It does
    /// nothing if the goal is unknown, its event data is missing, or its reward item is missing.
    /// </summary>
    public void ShowRewardTooltip(string goalID, RectTransform target)
    {
        GSProgressionEventGoal goalData = m_Event.GetGoalDataByID(goalID);
        if (goalData == null)
        {
            return;
        }

        GSProgressionEvent eventData = GSStaticData<GSProgressionEvent>.ByID(goalData.progressionEventID);
        if (eventData != null)
        {
            // Stays empty for any progression type not handled below, so the title then carries
            // only the count.
            string displayName = string.Empty;
            switch (eventData.progressionType)
            {

                case GSProgressionEvent.ProgressionType.item:
                    GSItem progressionItem = DB.ItemDB.GetItem(eventData.progressionId);
                    if (progressionItem != null)
                    {
                        displayName = progressionItem.localizedDisplayName;
                    }
                    break;

                case GSProgressionEvent.ProgressionType.xp:
                    displayName = "XP";
                    break;

                case GSProgressionEvent.ProgressionType.summon:
                case GSProgressionEvent.ProgressionType.bounty:
                case GSProgressionEvent.ProgressionType.pvp_kills:
                        displayName = LocUtil.Localize(eventData.resourceName);
                    break;

                default:
                    Debug.LogWarningFormat("Unsupported progression type during tooltip setup: {0}", eventData.progressionType);
                    break;
            }

            GSTooltip tooltipData = GSStaticData<GSTooltip>.ByID(goalData.rewardTooltipID);
            // If a tooltip record exists, its header is localized with the required count and
            // display name as arguments. Otherwise the title falls back to plain concatenation,
            // for example 500 and "XP" give "500 XP".
            string title = tooltipData != null ? LocUtil.Localize(tooltipData.headerText, goalData.requiredCount, displayName) : goalData.requiredCount + " " + displayName;

            GSItem rewardItem = GSStaticData<GSItem>.ByID(goalData.rewardItemID.ToString());
            if (rewardItem != null)
            {
                // The reward is expanded into its contents, like items are merged, and the result
                // is ordered by category, so the tooltip lists grouped entries instead of raw pack
                // rows.
                List<DB.CraftingDB.QuantityChanceItem> flattenedRewards = DB.CraftingDB.FlattenItemQC(goalData.rewardItemID);
                List<DB.CraftingDB.QuantityChanceItem> sortedRewardsList = new List<DB.CraftingDB.QuantityChanceItem>(DB.CraftingDB.GroupLikeItems(flattenedRewards, true).Values);
                sortedRewardsList = DB.CraftingDB.SortItemsByCategory(sortedRewardsList);


                RewardTooltip.Get().OpenTooltip(sortedRewardsList, title, GetTooltipPosition(goalID));
            }
        }
    }

    public void OnLeaderboardClicked()
    {
        // The leaderboard opens only in the main and post phases. Clicks in any other phase are
        // ignored.
        if (m_Event.schedule.state == ScheduleState.MainPhase ||
            m_Event.schedule.state == ScheduleState.PostPhase)
        {
            VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard,
                (menu) =>
                {
                    // Users in a guild start on the guild board; everyone else starts on the
                    // personal board.
                    menu.Setup(m_Event,
                              (BlitzHelper.currentUser.guild != null ? "guild" : "personal"), 
                               0);
                });
        }
    }

    protected override void OnUpdate()
    {
        if (m_DailyActionsTimer != null)
        {
            // Adds frame time and clamps at 1, so the text below refreshes about once per second
            // rather than every frame.
            m_DailyActionsTimer = Mathf.Clamp01((float)m_DailyActionsTimer + Time.deltaTime);
            if (m_DailyActionsTimer != null && (float)m_DailyActionsTimer >= 1f)
            {
                m_DailyActionsTimer = 0f;

                // Seconds until the reset. For example, a reset at 1000 with the time now at 997
                // shows 3 seconds. At 1003 the value is -3, which goes to the else branch.
                long seconds = m_DailyActionResetTimestamp - DBTimeHelper.GetCurrentDBTimestamp();
                if (seconds >= 0)
                {
                    string time = TimeStringConverter.SecToString((int)seconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
                    m_DailyActionsTimerText.text = LocUtil.Localize(m_Event.dailyActionsTimerText, time);
                }
                else
                {
                    // The countdown stops once the reset time has passed. GetProgress restarts it
                    // through SetupDailyActions if the server returns a new reset inside the
                    // event's schedule.
                    m_DailyActionsTimer = null;
                    GetProgress();
                }
            }
        }
    }

    protected override void OnSetUp()
    {
        // Progress has to be cached before the setup calls below, because SetupActionButtonFX and
        // SetupDailyActions read m_EventProgress.
        m_EventProgress = m_Event.GetProgress();
        // The tooltip and input blocker are reset to hidden so the menu never opens looking as if
        // it is mid-collection; the collection coroutine turns them on again itself.
        m_Tooltip.gameObject.SetActive(false);
        m_TooltipInputBlocker.SetActive(false);

        SetupInfo();
        SetupActionButtonFX();
        SetupMainReward();
        SetupEventTypeInfo();
        SetupDailyActions();
        SetupOtherEvents();

        m_PersonalProgressTracker.Setup(m_Event);
        m_SharedProgressTracker.Setup(m_Event);

        List<GSProgressionEventGoal> goalsToCollect = m_Event.GetGoalsNeedingCollection();
        if (goalsToCollect.Count > 0)
        {
            // Pending rewards are played one after another in a coroutine while the rest of the
            // menu is already built.
            StartCoroutine(CollectRewardsSequence(goalsToCollect));
        }

        CheckForLeaderboardRewards();
    }

    protected override void OnPhaseChanged(ScheduleState state)
    {
        // The daily-action row is shown only in the main phase, and only when the progress has a
        // positive daily-action limit.
        m_DailyActionsContainer.SetActive(m_EventProgress != null && m_EventProgress.DailyActions != null && m_EventProgress.DailyActions.MaxDailyActions > 0 &&
            state == ScheduleState.MainPhase);
        SetupActionButtonFX();
    }

    protected override void OnActionButtonClicked()
    {
        // When the user has no actions left, the menu stays open and the over-limit tooltip is
        // shown instead.
        if (!m_EventProgress.DailyActions.HasActionsRemaining)
        {
            Tooltip.Get().OpenTooltip(m_Event.dailyActionsExceededTooltipID);
            return;
        }

        CloseMenu();

        // A linked invasion event takes priority. If its current phase has no note, is not
        // complete and names a known battle, the map opens on that battle.
        InvasionEvent linkedEvent = this.GetLinkedEvent<InvasionEvent>(GSSchedule.EventType.InvasionEvent);
        if (linkedEvent != null)
        {
            GSInvasionEventPhase currentPhase = GSInvasionEventPhase.GetCurrentPhase(linkedEvent);
            if (currentPhase != null && Core.Str.IsEmpty(currentPhase.note_id) && !linkedEvent.IsCurrentPhaseComplete(currentPhase))
            {
                DB.BattleDB.BattleDBItem battle = DB.BattleDB.GetBattleByName(currentPhase.battle_name);
                if (battle != null)
                {
                    PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_DIFFICULTY_PREFKEY, 0);
                    // The location pref holds a zero-based index, so zone ID 3 is stored as 2. The
                    // same offset is reversed in OnBountyActionButtonClicked.
                    PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, battle.zoneID - 1);
                    PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, 0);
                    VillageManager.Instance.ButtonMap();
                    return;
                }
            }
        }

        switch (m_Event.progressionType)
        {
            case GSProgressionEvent.ProgressionType.item:
            case GSProgressionEvent.ProgressionType.xp:
                VillageManager.Instance.ButtonMap();
                break;

            case GSProgressionEvent.ProgressionType.bounty:
                OnBountyActionButtonClicked();
                break;

            case GSProgressionEvent.ProgressionType.summon:
                VillageManager.Instance.ButtonSummoner();
                break;

            case GSProgressionEvent.ProgressionType.pvp_kills:
                int victoryCount = 0;
                for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++)
                {
                    if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i])) { victoryCount++; }
                }

                // For PvP, a fresh opponent is fetched first and the versus menu is opened in the
                // callback. Closing that menu reopens this one through OnPvpMenuClosed.
                Singleton<BrawlManager>.Instance.UpdateOpponent((resp) =>
                {
                    VillageManager.Instance.OpenMenu<menu_PvpVersusMenu>(VillageManager.MenuType.Menu_PvpVersusMenu, (menu) =>
                   {
                       menu.Setup(resp, null, true);
                       menu.SetOnCloseCallback(OnPvpMenuClosed);
                   });
                });
                break;

            default:
                Debug.LogWarningFormat("Invalid ProgressionType for event: {0}", m_Event.progressionType);
                break;
        }
    }

    /// <summary>
    /// Opens the map on a mission that earns event points when one can be found. It keeps the
    /// player's last selection if that still qualifies; otherwise it picks the first qualifying
    /// mission by zone order. If no rules exist or nothing matches, the map opens unchanged.
    /// </summary>
    private void OnBountyActionButtonClicked()
    {
        // Get the event's point rules
        List<GSEventPointRules> pointRules = GSEventPointRules.ByEventID(m_Event.id);
        if (pointRules == null)
        {
            VillageManager.Instance.ButtonMap();
            return;
        }

        // Do we still fit the point rules for the current selected zone/diff/mission?
        int diff = PlayerPrefs.GetInt(menu_Map.LAST_SELECTED_DIFFICULTY_PREFKEY);
        // The stored location is zero-based, so 1 is added to get the zone ID. For example, a pref
        // of 2 means zone 3.
        int zone = PlayerPrefs.GetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY) + 1;
        int mission = PlayerPrefs.GetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY);
        List<DB.BattleDB.BattleDBItem> battlesInZone = DB.BattleDB.GetBattlesInZone(zone, diff);
        // A stored mission index can be out of range for this zone and difficulty. In that case
        // the check is skipped and the scan below runs.
        if (battlesInZone.Count > mission)
        {
            if (GSEventPointRules.BattleMatchesRules(battlesInZone[mission].ID, pointRules))
            {
                VillageManager.Instance.ButtonMap();
                return;
            }
        }

        // Can we still fit the point rules for any other mission?
        Dictionary<int, DB.BattleDB.BattleZone> battleZones = DB.BattleDB.GetAllBattleZones();
        // Zone IDs are walked up from 1 and the scan stops at the first missing ID, so any zones
        // after a gap in the IDs are never checked.
        for (int i = 1; battleZones.ContainsKey(i); i++)
        {
            DB.BattleDB.BattleZone battleZone = battleZones[i];

            // Set the difficulty to 0 since ranking points are equal on all difficulties
            List<DB.BattleDB.BattleDBItem> battles = DB.BattleDB.GetBattlesInZone(battleZone.ID, 0);
            for (int j = 0; j < battles.Count; j++)
            {
                DB.BattleDB.BattleDBItem battle = battles[j];
                if (GSEventPointRules.BattleMatchesRules(battle.ID, pointRules))
                {
                    // Set the preferences that the map will grab
                    PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_DIFFICULTY_PREFKEY, 0);
                    PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, battle.zoneID - 1);
                    // j is the mission's position in the zone's list at difficulty 0, which
                    // matches how the pref is read above.
                    PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, j);

                    VillageManager.Instance.ButtonMap();
                    return;
                }
            }
        }

        // If we're here, there were no missions that NEED to be completed; open the map
        VillageManager.Instance.ButtonMap();
    }

    #region Setup
    private void SetupInfo()
    {
        m_TitleBannerImage.color = m_Event.TitleBannerColor;
        m_ActionButtonText.text = LocUtil.Localize(m_Event.actionButtonText);

        m_BelowTitleText.text = LocUtil.Localize(m_Event.belowTitleText);
        // If no tooltip ID is set, the button is disabled and its bloop animation turned off, so
        // the text does not look tappable.
        if (string.IsNullOrEmpty(m_Event.belowTitleTooltipID))
        {
            m_BelowTitleTooltipButton.m_Interactable = false;
            UIButtonBloop bloop = m_BelowTitleTooltipButton.GetComponent<UIButtonBloop>();
            if (bloop != null)
            {
                bloop.enabled = false;
            }
        }
        else
        {
            m_BelowTitleTooltipButton.m_Interactable = true;
            m_BelowTitleTooltipButton.SetTooltip(m_Event.belowTitleTooltipID);
            UIButtonBloop bloop = m_BelowTitleTooltipButton.GetComponent<UIButtonBloop>();
            if (bloop != null)
            {
                bloop.enabled = true;
            }
        }
    }

    /// <summary>
    /// The FX shows only when the event enables it, the user has actions left, the phase is main
    /// and the user meets the level requirement. This method runs again on phase changes and after
    /// progress is fetched again.
    /// </summary>
    private void SetupActionButtonFX()
    {
        if (m_ActionButtonFX != null)
        {
            bool showFX = m_EventProgress != null && m_EventProgress.DailyActions != null && m_EventProgress.DailyActions.HasActionsRemaining;
            m_ActionButtonFX.SetActive(m_Event.actionButtonHasFX && showFX && m_Event.schedule.state == ScheduleState.MainPhase && m_Event.schedule.UserMeetsLevelRequirements());
        }
    }

    private void SetupMainReward()
    {
        // Find the last personal goal and see what the item is
        List<GSProgressionEventGoal> personalGoals = m_Event.GetSortedPersonalGoals();
        // The last goal in the sorted personal list is treated as the headline reward shown in the
        // portrait.
        if (personalGoals != null && m_Event.goals.Count > 0 && personalGoals.Count > 0)
        {
            GSProgressionEventGoal lastGoal = personalGoals[personalGoals.Count - 1];

            GSItem reward = DB.ItemDB.GetItem(lastGoal.rewardItemID);
            if (reward != null)
            {
                switch ((ItemCategory)reward.category)
                {
                    case ItemCategory.Pack:
                        // For a pack, the first Unit item in its contents becomes the portrait. If
                        // there is no such unit, null is passed on and the portrait is left unset.
                        GSItem itemPackHeroItem = GetHeroItemFromItemPack(reward);
                        SetupMainRewardAsHero(itemPackHeroItem);
                        break;

                    case ItemCategory.Unit:
                        SetupMainRewardAsHero(reward);
                        break;

                    case ItemCategory.MultipurposeItem:
                        SetupMainRewardAsHero(reward);
                        break;

                    case ItemCategory.NONE:
                    case ItemCategory.Currency:
                    default:
                        Debug.LogErrorFormat("Non supported item category for reward: {0}", (ItemCategory)reward.category);
                        break;
                }
            }
            else
            {
                Debug.LogErrorFormat("Reward item is null with id: {0}", lastGoal.rewardItemID);
            }
        }
    }

    /// <summary>
    /// Only Unit items set the portrait. A null item or any other category leaves
    /// m_MainRewardCharacter as it was. The first item attribute's val1 is used as the character
    /// class ID.
    /// </summary>
    private void SetupMainRewardAsHero(GSItem item)
    {
        if (item != null && item.category == (int)ItemCategory.Unit)
        {
            List<GSItemAttributes> itemAttribs = DB.ItemDB.GetItemAttributes(item.ID);
            if (itemAttribs != null && itemAttribs.Count > 0)
            {
                m_MainRewardCharacter = GSCharacter.ByClassID(itemAttribs[0].val1);
                if (m_MainRewardCharacterPortrait != null)
                {
                    m_MainRewardCharacterPortrait.InitializeStaticCharacter(m_MainRewardCharacter, string.Empty);
                }
            }
        }
    }

    /// <summary>
    /// Returns the first Unit item in the flattened contents of a pack, in list order. It returns
    /// null for a pack with no units or for an item that is not a pack.
    /// </summary>
    private GSItem GetHeroItemFromItemPack(GSItem pack)
    {
        if (pack.category == (int)ItemCategory.Pack)
        {
            List<GSItem> grantedItems = DB.CraftingDB.FlattenItem(pack.ID);
            for (int i = 0; i < grantedItems.Count; i++)
            {
                if (grantedItems[i].category == (int)ItemCategory.Unit)
                {
                    return grantedItems[i];
                }
            }
        }

        return null;
    }

    private void SetupEventTypeInfo()
    {
        // Item, bounty and PvP events track an item resource, so that item's sprite, tooltip and
        // name are used. Summon events only get a tooltip ID, and XP events change nothing.
        switch (m_Event.progressionType)
        {
            case GSProgressionEvent.ProgressionType.item:
            case GSProgressionEvent.ProgressionType.bounty:
            case GSProgressionEvent.ProgressionType.pvp_kills:
                GSItem resourceItem = DB.ItemDB.GetItem(m_Event.progressionId);
                if (resourceItem != null)
                {
                    for (int i = 0; i < m_CurrencySprites.Length; i++)
                    {
                        SetCurrencySprite(m_CurrencySprites[i], resourceItem.img);
                    }

                    for (int i = 0; i < m_TrackedItemTT.Length; i++)
                    {
                        m_TrackedItemTT[i].GenerateFromItem(resourceItem);
                    }
                    m_TrackerTitle.text = resourceItem.localizedDisplayName;
                }
                break;

            case GSProgressionEvent.ProgressionType.summon:
                for (int i = 0; i < m_TrackedItemTT.Length; i++)
                {
                    m_TrackedItemTT[i].SetTooltip(m_Event.resourceTooltipID);
                }
                break;

            case GSProgressionEvent.ProgressionType.xp:
                break;

            default:
                Debug.LogWarningFormat("Unsupported event type during SetupTypeInfo(): {0}", m_Event.progressionType);
                break;
        }
    }

    private void SetCurrencySprite(SpriteSwapper image, string sprite)
    {
        if (image != null)
        {
            image.SetSprite(sprite);
            // Makes sure an AspectRatioFitter exists, adding one if needed, and sets it to ratio 1
            // with FitInParent. Each sprite is then drawn as the largest square that fits its
            // parent.
            if (m_Event.resourceSpritesFitInParent)
            {
                // Fit it to the image's parent
                AspectRatioFitter fitter = image.GetComponent<AspectRatioFitter>();
                if (fitter == null)
                {
                    fitter = image.gameObject.AddComponent<AspectRatioFitter>();
                }
                fitter.aspectRatio = 1f;
                fitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            }
        }
    }

    private void SetupDailyActions()
    {
        // m_LastState is the phase already known when setup runs, so the row is visible only in
        // the main phase with a positive daily limit.
        m_DailyActionsContainer.SetActive(m_LastState == ScheduleState.MainPhase && m_Event.maxDailyActions > 0);
        if (m_Event.maxDailyActions > 0)
        {
            m_DailyActionsTooltip.SetTooltip(m_Event.dailyActionsTooltipID);
            ProgressionEventDailyActions dailyActions = m_Event.GetProgress().DailyActions;

            int actionsRemaining = dailyActions.RemainingActions;
            m_DailyActionsRemainingText.text = LocUtil.Localize(m_Event.dailyActionsRemainingText, actionsRemaining, dailyActions.MaxDailyActions);
            m_DailyActionResetTimestamp = dailyActions.ResetTimestamp;

            if (m_LastState == ScheduleState.MainPhase)
            {
                UIDesaturater desaturater = m_ActionButton.image.GetComponent<UIDesaturater>();
                // The action button is greyed when no actions remain or the level requirement is
                // not met. This is visual only; OnActionButtonClicked does its own check.
                if (desaturater != null) { desaturater.SetGreyscaled(!m_EventProgress.DailyActions.HasActionsRemaining || !m_Event.schedule.UserMeetsLevelRequirements()); }
            }

            // Starting at 1 means the next tick is already past the threshold, so the countdown
            // text is filled in at once instead of one second later.
            m_DailyActionsTimer = 1f;
            Update();
        }
    }

    private void SetupOtherEvents()
    {
        SetupDiceEvent(DiceEvent.currentEvent);
    }

    private void SetupDiceEvent(DiceEvent eventData)
    {
        // Without a current dice event, the tracker is hidden. With one, it is labelled with this
        // event's localized resource name.
        if (eventData != null)
        {
            string linkedName = LocUtil.Localize(m_Event.resourceName);
            m_DiceEventTracker.Setup(eventData, linkedName);
        }
        else if (m_DiceEventTracker != null)
        {
            m_DiceEventTracker.gameObject.SetActive(false);
        }
    }
    #endregion

    /// <summary>
    /// Fetches progress again once the daily reset time has passed. The rebuild runs only when the
    /// new reset timestamp is no later than the event's end. For example, with the event ending at
    /// 5000, a reset at 4800 restarts the countdown but a reset at 5200 leaves it stopped.
    /// </summary>
    private void GetProgress()
    {
        ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(m_Event.id, (progress) =>
        {
            if (progress != null)
            {
                m_EventProgress = progress;
                if (m_EventProgress.DailyActions.ResetTimestamp <= DBTimeHelper.ConvertToTimestamp (m_Event.schedule.end))
                {
                    SetupDailyActions();
                    SetupActionButtonFX();
                }
            }
        });
    }

    private void OnMainRewardClicked()
    {
        if (m_MainRewardCharacter != null)
        {
            // Builds a displayable Character from the static reward character and opens the hero
            // info menu for it.
            Character character = Character.FromCharacter(m_MainRewardCharacter, 0, 0);
            VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo,
                (menu) =>
                {
                    menu.Setup(character, false);
                });
        }
    }

    private void OnCloseButtonClicked()
    {
        CloseMenu();
    }

    /// <summary>
    /// Reopens this menu for the same event after the PvP versus menu closes, so the player comes
    /// back here.
    /// </summary>
    private void OnPvpMenuClosed()
    {
        VillageManager.Instance.OpenMenu<menu_EventProgression>(VillageManager.MenuType.Menu_EventProgression,
            (menu) =>
            {
                menu.Setup(m_Event);
            });
    }

    /// <summary>
    /// Plays every pending reward in turn while input is blocked. The order is set by CompareGoals.
    /// After the loop, notifications are cleared, input is unblocked, and the leaderboard reward
    /// menu opens if a ranking reward is still uncollected.
    /// </summary>
    private IEnumerator CollectRewardsSequence(List<GSProgressionEventGoal> goalsToCollect)
    {
        m_CollectingRewards = true;
        m_TooltipInputBlocker.SetActive(true);
        goalsToCollect.Sort(CompareGoals);
        for (int i = 0; i < goalsToCollect.Count; i++)
        {
            // Show the tooltip and wait for player tap
            string goalID = goalsToCollect[i].id;
            yield return StartCoroutine(CollectRewardTooltipSequence(goalID));

            // Send the message after we click so that we're unblocked by the time we need the menu up
            ServerManager.Instance.SendMSG_eventCollectProgressionReward(m_Event.id, goalID, (response) =>
            {
                m_PendingRewardResponse = response;
            });
            yield return new WaitWhile(() => m_PendingRewardResponse == null);

            yield return StartCoroutine(CollectRewardMenuSequence(goalID));
            // Clearing the response is required: otherwise the next goal's WaitWhile would pass at
            // once using the previous reply.
            m_PendingRewardResponse = null;

            // Extra short beat between each
            if (i < goalsToCollect.Count - 1)
            {
                yield return new WaitForSeconds(m_PostRewardOpenDelay);
            }
        }
        AlertManager.Get().ClearNotifications(AlertManager.AlertType.ActionAvailable,
                                               AlertManager.AlertCategory.ProgressionEvent, true);
        m_TooltipInputBlocker.SetActive(false);
        if ((m_PersonalRanking != null && !m_PersonalRanking.Collected) || (m_GuildRanking != null && !m_GuildRanking.Collected))
        {
            OpenLeaderboardRewardMenu();
        }

        m_CollectingRewards = false;
    }

    /// <summary>
    /// Shows the goal tooltip at the goal's tracker button, with personal or shared progress
    /// depending on goal type, and ends on the next press of mouse button 0. If the goal is
    /// unknown, nothing is shown but the tap is still awaited.
    /// </summary>
    private IEnumerator CollectRewardTooltipSequence(string goalID)
    {
        RectTransform targetTransform = GetRectTransformForGoal(goalID);

        GSProgressionEventGoal goalData = m_Event.GetGoalDataByID(goalID);
        if (goalData != null)
        {
            bool isCollected = m_Event.GetProgress().IsGoalCollected(goalData.id);
            int progress = goalData.goalType == "personal" ? m_Event.personalProgress : m_Event.sharedProgress;
            m_Tooltip.Setup(goalData, progress, isCollected, targetTransform);
        }

        yield return new WaitUntil(() => { return Input.GetMouseButtonDown(0); });
    }

    /// <summary>
    /// Marks the goal as collected locally before the reward screen opens, so the trackers
    /// refreshed inside the open callback already show it. It then waits for the reward screen's
    /// close callback to set menuClosed.
    /// </summary>
    private IEnumerator CollectRewardMenuSequence(string goalID)
    {
        bool menuClosed = false;

        m_EventProgress.MarkGoalAsCollected(goalID);
        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence,
            (menu) =>
            {
                menu.Setup(m_PendingRewardResponse, RewardSequenceScreen.Skintype.Events, () =>
                {
                    menuClosed = true;
                });

                m_PersonalProgressTracker.UpdateDisplay();
                m_SharedProgressTracker.UpdateDisplay();
                m_Tooltip.gameObject.SetActive(false);
            });
        yield return new WaitUntil(() => menuClosed);
    }

    /// <summary>
    /// Converts the goal button's world position into a root-canvas position. Screen pixels are
    /// divided by the canvas scale factor, so a point at (800, 400) with scale 2 becomes (400,
    /// 200).
    /// </summary>
    private Vector3 GetTooltipPosition(string goalID)
    {
        RectTransform transform = GetRectTransformForGoal(goalID);

        Canvas canvas = GetComponentInParent<Canvas>().rootCanvas;
        return RectTransformUtility.WorldToScreenPoint(canvas.GetWorldCamera(), transform.position) / canvas.scaleFactor;
    }

    private RectTransform GetRectTransformForGoal(string goalID)
    {
        GSProgressionEventGoal progressGoal = m_Event.GetGoalDataByID(goalID);
        // Personal goals each have their own tracker button. Any other goal type uses the single
        // shared tracker button.
        if (progressGoal.goalType == "personal")
        {
            return m_PersonalProgressTracker.GetTooltipButtonTransform(goalID);
        }
        else
        {
            return m_SharedProgressTracker.GetTooltipButtonTransform();
        }
    }

    /// <summary>
    /// Goals of the same type are ordered by ascending required count, for example 100 before 250.
    /// When the first goal is personal and the other is not, the personal goal sorts first.
    /// </summary>
    private int CompareGoals(GSProgressionEventGoal x, GSProgressionEventGoal y)
    {
        if (x.goalType == y.goalType)
        {
            return x.requiredCount.CompareTo(y.requiredCount);
        }
        else if (x.goalType == "personal")
        {
            return -1;
        }
        else if (y.goalType == "shared")
        {
            return 1;
        }

        return 0;
    }

    public override void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }

    public override void OnEnterVillage()
    {
        // Queues the menu to open automatically when entering the village, outside the tutorial.
        // It is queued only when the current event's badge is visible and either the event has not
        // been seen today or it has rewards to collect.
        if (!IntroTutorialManager.isTutorial)
        {
            if (ProgressionEvent.currentEvent != null && ProgressionEvent.currentEvent.BadgeVisible())
            {
                if (!ProgressionEvent.currentEvent.SeenToday() ||
                     ProgressionEvent.currentEvent.HasGoalsNeedingCollection())
                {
                    VillageManager.MenuQueue.AddFunction(VillageManager.MenuType.Menu_EventProgression,
                        () =>
                        {
                            OpenMenu(ProgressionEvent.currentEvent);
                        });
                }
            }
        }
    }

    /// <summary>
    /// Blocks input and shows a small loader while it fetches fresh progress by the schedule's
    /// linking ID, then opens and sets up the menu. Both success and failure remove the blocker and
    /// loader, so input is never left locked.
    /// </summary>
    public static void OpenMenu(ProgressionEvent progressionEvent)
    {
        Singleton<LoadingManager>.Instance.EnableInputBlocker();
        Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f);

        // Make sure we have up-to-date progress
        string eventID = progressionEvent.schedule.linkingId;
        ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(eventID, (data) =>
        {
            if (data != null)
            {
                VillageManager.Instance.OpenMenu<menu_EventProgression>(VillageManager.MenuType.Menu_EventProgression, (menu) =>
                {
                    menu.Setup(progressionEvent);

                    Singleton<LoadingManager>.Instance.DisableInputBlocker();
                    Singleton<LoadingManager>.Instance.HideSmallLoad();
                });
            }
            else
            {
                Debug.LogWarning("Could not get progress for event: " + progressionEvent.id);
                Singleton<LoadingManager>.Instance.DisableInputBlocker();
                Singleton<LoadingManager>.Instance.HideSmallLoad();
            }
        });
    }
}
