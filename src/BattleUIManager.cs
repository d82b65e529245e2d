/*
 * Runs the battle screen's UI. A static instance is set in Awake. OnEnable subscribes to
 * battle-over, turn-update, draft-dungeon week and skill-selection events, and OnDisable removes
 * them. During combat, each turn update binds characters to their overhead panels; the panels are
 * then sorted by camera distance and nudged so they neither overlap nor run off the top of the
 * screen. Picking a skill chooses a default target and previews it through SetTarget. When the
 * battle ends, BattleOver clears shared state and routes to a draft-dungeon, raid, tournament, PvP
 * or PvE handler. That handler reports to the server, records rewards in BattleOverData, raises
 * onBattleComplete and starts the matching reward or defeat sequence.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DB;
using UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Core;
using ServerObjects;

public class BattleUIManager : MonoBehaviour
{
    /// <summary>
    /// Signature of onBattleComplete. Only the PvE path passes battleZoneID
    /// (BattleInitData.zoneID); every other mode leaves it at the default 0.
    /// </summary>
    public delegate void battleComplete(bool playerWin, QuestDB.BattleType battleType, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies, int battleZoneID = 0);
    /// <summary>
    /// Static, so subscribers outlive any single scene instance until OnDestroy sets it to null,
    /// which drops every subscriber at once.
    /// </summary>
    public static event battleComplete onBattleComplete;

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy or ClearInstance, so Instance() returns null
    /// before Awake or after teardown.
    /// </summary>
    private static BattleUIManager s_Singleton;

    /// <summary>
    /// Shared fade time in seconds for the combat tint and the battle options menu.
    /// </summary>
    public static readonly float FADE_DURATION = 0.25f;
    /// <summary>
    /// Extra screen pixels added whenever one overhead panel is pushed clear of another, so
    /// adjusted panels keep a small gap instead of touching.
    /// </summary>
    private static readonly float OVERHEADPANEL_OVERLAP_BUFFER = 3.0f;

    public RewardSequencePVE rewardSequencePVE;
    public DefeatSequence defeatSequence;
    public RewardSequencePVP2 rewardSequencePVP;
    public RewardSequenceRaidEvent rewardSequenceRaidEvent;
    public menu_DraftDungeonPostBattle draftDungeonPostBattle;
    public menu_DraftDungeonPostRun draftDungeonPostRun;
    public UITintable combatUITint;
    public RectTransform battleLostPanel;
    public Button battleLostPanelButton;

    public DMCharacterUIHandler[] playerCharacterUIHandlers;
    public DMCharacterUIHandler[] opponentCharacterUIHandlers;
    public DMCharacterUIHandler bossCharacterUIHandler;
    /// <summary>
    /// Player handlers followed by opponent handlers, filled in Awake. The boss handler is kept out
    /// of this list, so overlap correction only moves the regular panels.
    /// </summary>
    private List<DMCharacterUIHandler> characterUIHandlers = new List<DMCharacterUIHandler>(10);

    public SkillSelectionPanelBehaviour skillSelectionPanel;

    public BattleManager bm;

    public WaveIndicatorPanelBehaviour waveIndicatorPanel;
    public WaveIndicatorPanelBehaviour eventBannerPanel;

    public SkillActivationPanelBehaviour skillActivationPanel;
    public menu_BattleOptions battleOptionsMenu;
    public menu_DraftDungeonBattleSelect draftDungeonMenu;

    /// <summary>
    /// Last enemy chosen for a non-ally skill. skillSelected reuses it when it is still a valid
    /// target for the newly chosen skill.
    /// </summary>
    public BattleCharacter lastEnemyTarget;

    public Text combatInfoError;
    public TeamPanel bottomPanel;

    public GameObject tapoutsideDetector;

    public GameObject PvpEnemyInfo;
    public Text PvpEnemyLevel;

    [SerializeField] private SpriteSwapper m_PvpEnemyAvatar;
    public Text PvpEnemyName;
    public Text PvpEnemyTrophies;
    public SpriteSwapper PvpEnemyTrophyIcon;
    public GameObject defeatCanvas;
    /// <summary>
    /// Wave number most recently shown by ShowWaveIndicator.
    /// </summary>
    public int currentWave = 0;

    public Tooltip mapRulePanel;

    /// <summary>
    /// Set once a PvE win or raid battle-over response has been handled; nothing in this class sets
    /// it back to false.
    /// </summary>
    public bool BattleOverResponseReceived { get; private set; } = false;

    public static BattleUIManager Instance()
    {
        return s_Singleton;
    }

    public DamageCounter damageCounter;

    public static void ClearInstance()
    {
        s_Singleton = null;
    }

    public void FadeOutBattleOptions()
    {
        // The menu is deactivated only in the fade's completion callback, so it stays visible
        // while fading.
        battleOptionsMenu.m_Tintable.StartFadeOut(FADE_DURATION, () => battleOptionsMenu.gameObject.SetActive(false));
    }

    public void FadeInBattleOptions()
    {
        // Activated first so the fade-in runs on a visible object.
        battleOptionsMenu.gameObject.SetActive(true);
        battleOptionsMenu.m_Tintable.StartFadeIn(FADE_DURATION);
    }

    void OnEnable()
    {
        // Each subscription made here is removed again in OnDisable, so a disabled manager stops
        // receiving battle, turn and skill events.
        BattleManager.onBattleOver += BattleOver;
        QuestManager.Instance.WatchBattle();
        CharTurnManager.onCharTurnUpdate += charTurnUpdate;

        // DraftDungeonWeekEnded runs whenever the draft dungeon week state changes while this
        // component is enabled.
        Singleton<DraftDungeonManager>.Instance.AddWeekStateChangedAction(DraftDungeonWeekEnded);

        skillSelectionPanel.onSkillSelected += skillSelected;
    }

	/// <summary>
	/// Opens the map's rule tooltip and polls once per frame until the player closes it, then
	/// yields one more frame before the caller continues.
	/// </summary>
	public IEnumerator DisplayMapRule(MapDB.MapItem map)
    {
        mapRulePanel.OpenTooltip(map.ruleTooltipID);

        while (mapRulePanel.IsOpen())
            yield return null;

        yield return null;
    }

    /// <summary>
    /// Does nothing outside draft dungeon battles or while the dungeon is not locked. Otherwise it
    /// hides the battle-select and post-battle menus so the week change ends the run.
    /// </summary>
    private void DraftDungeonWeekEnded()
	{
        if (!BattleInitData.isDraftDungeon)
            return;

        if (!Singleton<DraftDungeonManager>.Instance.IsLocked())
            return;

        draftDungeonMenu.gameObject.SetActive(false);
        draftDungeonPostBattle.gameObject.SetActive(false);

        // If the battle has already ended, the run summary is shown directly; otherwise the
        // ongoing battle is ended as a loss.
        if (BattleManager.IsBattleOver())
		{
            draftDungeonPostRun.Initialize();
		}
        else
		{
            BattleManager.Instance().EndBattle(false);
		}
	}

    void OnDisable()
    {
        BattleManager.onBattleOver -= BattleOver;
        CharTurnManager.onCharTurnUpdate -= charTurnUpdate;

        // The singleton may already be gone during shutdown, so it is checked before removing the
        // callback.
        if (Singleton<DraftDungeonManager>.Instance != null)
            Singleton<DraftDungeonManager>.Instance.RemoveWeekStateChangedAction(DraftDungeonWeekEnded);

        skillSelectionPanel.onSkillSelected -= skillSelected;
    }

    /// <summary>
    /// Awake runs before any Start in the scene, so Instance() is usable from other components'
    /// Start methods. Each regular overhead handler is initialized exactly once here.
    /// </summary>
    void Awake()
    {
        s_Singleton = this;
        skillSelectionPanel.hide();
        hideBottomBar();
        // The boss bar stays hidden until a turn update reports a boss.
        bossCharacterUIHandler.gameObject.SetActive(false);
        // The order only decides iteration; CorrectOverheadPanelOverlap re-sorts these handlers by
        // camera distance.
        characterUIHandlers.AddRange(playerCharacterUIHandlers);
        characterUIHandlers.AddRange(opponentCharacterUIHandlers);
        for(int i = 0; i < characterUIHandlers.Count; i++)
        {
            characterUIHandlers[i].Initialize();
        }
    }

    /// <summary>
    /// Nulling the static event removes all listeners, so anything that wants the next battle's
    /// result must subscribe again.
    /// </summary>
    void OnDestroy()
    {
        rewardSequencePVE = null;
        rewardSequencePVP = null;
        onBattleComplete = null;
        s_Singleton = null;
    }

    /// <summary>
    /// The reward panels and the lost panel start hidden. The PvP header is filled only when a
    /// pvpID is set.
    /// </summary>
    void Start()
    {
        battleLostPanel.gameObject.SetActive(false);
        rewardSequencePVE.gameObject.SetActive(false);
        rewardSequencePVP.gameObject.SetActive(false);

        damageCounter.Initialize();
        if (PvpEnemyInfo != null)
        {
            if (BattleInitData.pvpID != 0)
            {
                PvpEnemyInfo.SetActive(true);
                PvpEnemyLevel.text = BattleInitData.pvpOpponentData.level.ToString();

                // Avatar setup is skipped when the sprite field is unassigned. If the opponent's
                // user ID is the current user's, the player's own avatar is shown.
                if (m_PvpEnemyAvatar != null)
                {
                    if (BattleInitData.pvpOpponentData.userID == BlitzHelper.currentUser.ID)
                        UI.Util.SetPlayerAvatarSprite(m_PvpEnemyAvatar);
                    else
                        UI.Util.SetAvatarSprite(m_PvpEnemyAvatar, BattleInitData.pvpOpponentData.avatarClassID, 86);
                }

                // An empty username falls back to the localized unknown-user label.
                if (BattleInitData.pvpOpponentData.username != string.Empty)
                {
                    PvpEnemyName.text = GameUtil.DecodeNonAsciiString(BattleInitData.pvpOpponentData.username);
                }
                else
                {
                    PvpEnemyName.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
                }

                PvpEnemyTrophies.text = GameUtil.FormatNumber(BattleInitData.pvpOpponentData.numTrophies).ToString();
            }
            else
            {
                PvpEnemyInfo.SetActive(false);
            }
        }
    }

    /// <summary>
    /// In PvP the trophy icon is picked by whether the match is a tournament. The wave and round
    /// text itself is shown by the battle options menu.
    /// </summary>
    public void updateProgressText(int currentWave, int currentRound)
    {
        if (BattleInitData.isPvP)
        {
            PvpEnemyTrophyIcon.SetSprite(UI.Util.GetPVPTrophyIcon(BattleInitData.isTournament));
        }

        battleOptionsMenu.UpdateProgressText(currentWave, currentRound);
    }

    public void TappedOutside()
    {
        skillSelectionPanel.dismissTooltip();
    }

    /// <summary>
    /// Shows a short-lived error line. A running animation is stopped first, including its zoop,
    /// and the text is deactivated so the new animation starts from the beginning. The new
    /// coroutine handle is stored so the next call can cancel it.
    /// </summary>
    public void ShowCombatInfoError(string message)
    {
        combatInfoError.text = message;
        combatInfoError.GetComponent<CanvasRenderer>().SetAlpha(1.0f);

        if (combatInfoErrorAnimationCoroutine != null)
        {
            StopCoroutine(combatInfoErrorAnimationCoroutine);
            combatInfoErrorAnimationCoroutine = null;

            if (combatInfoError.GetComponent<ZoopAnimation>().IsZooping())
                ZoopAnimation.StopZooping(combatInfoError.gameObject);

            combatInfoError.gameObject.SetActive(false);
        }

        combatInfoErrorAnimationCoroutine = StartCoroutine(CombatInfoErrorAnimation());
    }

    /// <summary>
    /// Zooms in, waits for the zoop to end, holds for 2 seconds, then fades over 0.5 seconds. Alpha
    /// comes from the time remaining: 0.2 s before fadeEnd gives 0.2 / 0.5 = 0.4, clamped at 0. The
    /// loop exits on the frame alpha reaches 0, and the text is then deactivated.
    /// </summary>
    public IEnumerator CombatInfoErrorAnimation()
    {
        SetCombatInfoErrorAlpha(1.0f);
        ZoopAnimation.StartZoop(combatInfoError.gameObject, true);

        while (combatInfoError.GetComponent<ZoopAnimation>().IsZooping())
            yield return null;

        yield return new WaitForSeconds(2.0f);

        float fadeDuration = 0.5f;
        float alpha = 1.0f;
        float fadeEnd = Time.time + fadeDuration;

        while (alpha > 0)
        {
            alpha = Mathf.Max(0, (fadeEnd - Time.time) / fadeDuration);
            SetCombatInfoErrorAlpha(alpha);
            yield return null;
        }

        combatInfoError.gameObject.SetActive(false);
    }

    /// <summary>
    /// Outline and shadow alpha are kept at half the text alpha, so they are 0.5 at full opacity.
    /// The text object needs both an Outline and a Shadow component for these lookups to succeed.
    /// </summary>
    public void SetCombatInfoErrorAlpha(float alpha)
    {
        combatInfoError.GetComponent<CanvasRenderer>().SetAlpha(alpha);
        Color outlineColor = combatInfoError.GetComponent<Outline>().effectColor;
        outlineColor.a = alpha * 0.5f;
        combatInfoError.GetComponent<Outline>().effectColor = outlineColor;
        Color shadowColor = combatInfoError.GetComponent<Shadow>().effectColor;
        shadowColor.a = alpha * 0.5f;
        combatInfoError.GetComponent<Shadow>().effectColor = shadowColor;
    }

    /// <summary>
    /// First step of BattleOver. It unbinds every overhead panel, resets the base time scale to 1
    /// and clears BattleOverData, which the mode-specific handler then refills from the server
    /// response.
    /// </summary>
    private void BattleCleanUp()
    {
        bossCharacterUIHandler.ClearBattleCharacter();
        for (int i = 0; i < playerCharacterUIHandlers.Length; i++)
            playerCharacterUIHandlers[i].ClearBattleCharacter();
        for (int i = 0; i < opponentCharacterUIHandlers.Length; i++)
            opponentCharacterUIHandlers[i].ClearBattleCharacter();
        TimeScaleManager.SetBaseTimeScale(1.0f);

        BattleOverData.Clear();

        //if any of these have been set, we need to clear them now, since the battle is over.
        if (PlayerPrefs.HasKey("BattleStartAuthenticationSaved"))
            PlayerPrefs.DeleteKey("BattleStartAuthenticationSaved");
    }

    /// <summary>
    /// The dungeon manager records the result only while it is not locked. A win with the dungeon
    /// incomplete and unlocked opens the post-battle menu. A loss, a completed dungeon or a locked
    /// dungeon opens the run summary.
    /// </summary>
    private void DraftDungeonBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        if (!Singleton<DraftDungeonManager>.Instance.IsLocked())
            Singleton<DraftDungeonManager>.Instance.CompleteBattle(BattleManager.Instance().characterManager.heroes, playerWin);

        if (onBattleComplete != null)
        {
            onBattleComplete(playerWin, QuestDB.BattleType.Draft, usedHeroes, defeatedEnemies);
        }

        if (playerWin && !Singleton<DraftDungeonManager>.Instance.IsDungeonComplete() && !Singleton<DraftDungeonManager>.Instance.IsLocked())
            draftDungeonPostBattle.Initialize();
        else
            draftDungeonPostRun.Initialize();
    }

    /// <summary>
    /// Builds anonymous summaries of each used hero and of every enemy in every series: hp
    /// fraction, rounded display power, summed damage and an area number equal to the entry's
    /// position. These go to the end-match message together with pet summaries. Each pet entry
    /// carries its owner's area number, which ties it to that owner's entry.
    /// </summary>
    private void PvPBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        List<object> heroes = new List<object>();
        List<object> enemies = new List<object>();
        List<object> heroPets = new List<object>();
        List<object> enemyPets = new List<object>();
        // true and false select the two sides' tables. Each outer key is matched by character id
        // below, and its inner values are summed.
        Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> heroDamageDealt = QuestManager.Instance.GetDamageDealt(true);
        Dictionary<BattleCharacter, Dictionary<BattleCharacter, int>> enemyDamageDealt = QuestManager.Instance.GetDamageDealt(false);

        // Counts positions. It is reset to 0 for enemies and keeps counting across all series, so
        // two series of three enemies are numbered 0 through 5.
        int heroDamageAreaCounter = 0;
        foreach (var heroBC in usedHeroes)
        {
            float hp = heroBC.character.hp / heroBC.character.maxHP;
            float damageDealt = 0;
            // Keys are matched by character id rather than by reference, and every per-target
            // value under a matching key is added in.
            foreach (var k in heroDamageDealt.Keys)
            {
                if (k.character.id == heroBC.character.id)
                {
                    foreach (var entry in heroDamageDealt[k])
                        damageDealt += entry.Value;
                }
            }

            heroes.Add(new { classID = heroBC.character.classID, level = heroBC.character.level, hpPer = hp, displayPower = Mathf.RoundToInt(heroBC.character.displayPower), initDmgDealt = damageDealt, rank = heroBC.character.rank, areaNum = heroDamageAreaCounter, ac = heroBC.character.awakenedLevel});
            var pet = heroBC.character.activePet;
            if (pet != null)
                heroPets.Add(new {iid = pet.itemID, uid = pet.unitID, lvl = pet.level, p = pet.primaryStat, s = pet.secondaryStat, t = pet.tertiaryStat, a = heroDamageAreaCounter});
            heroDamageAreaCounter++;
        }
        heroDamageAreaCounter = 0;
        // BattleInitData.enemies holds one array per enemy series; all of them are flattened into
        // one list.
        foreach (Character[] pvpseries in BattleInitData.enemies)
        {
            foreach (var enemy in pvpseries)
            {
                float damageTaken = 0;
                foreach (var k in enemyDamageDealt.Keys)
                {
                    if (k.character.id == enemy.id)
                    {
                        foreach (var entry in enemyDamageDealt[k])
                            damageTaken += entry.Value;
                    }
                }
                float hp = enemy.hp / enemy.maxHP;
                enemies.Add(new { classID = enemy.classID, level = enemy.level, hpPer = hp, displayPower = Mathf.RoundToInt(enemy.displayPower), initDmgDone = damageTaken, rank = enemy.rank, areaNum = heroDamageAreaCounter});
                var pet = enemy.activePet;
                if(pet != null)
                    enemyPets.Add(new {iid = pet.itemID, uid = pet.unitID, lvl = pet.level, p = pet.primaryStat, s = pet.secondaryStat, t = pet.tertiaryStat, a = heroDamageAreaCounter});
                heroDamageAreaCounter++;

            }
        }

        // The callback records rewards and saves the raw response when it holds non-battle-end
        // items, keys or currency. On a win it applies the rewards. It then updates daily kills
        // and, only if the player's level reaches the PvP unlock level, fetches the brawl needed
        // to play the reward sequence.
        ServerManager.Instance.SendMSG_pvpEndMatch(BattleInitData.pvpID, BattleInitData.pvpOpponentData.userID, playerWin ? true : false, heroes, enemies, defeatedEnemies, null, BattleInitData.pvpOpponentData.guildName, BattleInitData.pvpOpponentData.guildFlag, heroPets, enemyPets, (resp) =>
         {
            BattleOverData.AddRewardsFromResponse(resp);
            // Saved under the PvP menu's uncollected-rewards key, replacing any earlier value
            // stored there.
            if (RewardSequencePVP2.HasNonBattleEndItems(resp) || resp.keysAdded != null || resp.curAdded != null)
                PlayerPrefs.SetString(menu_Pvp.UNCOLLECTED_REWARDS_JSON_KEY, resp.rawJson);
            if (playerWin)
                BattleManager.RewardsReceived(resp, playerWin);

            //update daily kills
            BlitzHelper.currentUser.pvpDailyKills = resp.pvpDayKills;
            int pvpLevel = GSLevelUnlock.ByFeature("pvp");
            if(BlitzHelper.currentUser.GetLevel() >= pvpLevel)
            {
                // A null brawl skips both the fade and the reward sequence.
                Singleton<BrawlManager>.Instance.GetBrawl(
                (Brawl brawl) =>
                {
                    if (brawl == null)
                        return;
                    // A tint component is added if missing, so the battle UI can fade out before
                    // the reward sequence plays.
                    UITintable tintable = GetComponent<UITintable>();
                    if (tintable == null)
                        tintable = gameObject.AddComponent<UITintable>();
                    tintable.StartFadeOut(0.65f, () => tintable.gameObject.SetActive(false));
                    rewardSequencePVP.PlaySequence(resp, brawl, playerWin);
                },
                null,
                forced: false
                );
            }

            if (SocialManager.Instance.authenticationSuccessful)
                SocialManager.Instance.ReportPVPScore();

            if (onBattleComplete != null)
            {
                onBattleComplete(playerWin, QuestDB.BattleType.PVP, usedHeroes, defeatedEnemies);
            }

            Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin);

            // Call a server event that updates that user's placement match battles completed if this battle was a placement match battle
            if (BattleInitData.pvpFaked && playerWin)
            {
                // Adds only the first placement key the user does not hold yet, so each placement
                // win marks one more step.
                for (int i = 0; i < PvpDB.s_PlacementMatchkeys.Length; ++i)
                {
                    if (!BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[i]))
                    {
                        ServerManager.Instance.SendMSG_addKey(PvpDB.s_PlacementMatchkeys[i], true);
                        break;
                    }
                }
            }
        });

        // Cleared right after sending, without waiting for the server callback.
        BattleInitData.potentialOpponentsData = null;
    }

    /// <summary>
    /// Sends only the opponent, the result and the defeated-enemy count. Inside the response
    /// callback, rewards are recorded and onBattleComplete fires before the tournament reward
    /// sequence starts.
    /// </summary>
    private void TournamentBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        ServerManager.Instance.SendMSG_tournamentEndMatch(BattleInitData.pvpOpponentData.userID, playerWin, defeatedEnemies.Count, (resp) =>
        {
            BattleOverData.AddRewardsFromResponse(resp);
            if (playerWin)
                BattleManager.RewardsReceived(resp, playerWin);

            if (onBattleComplete != null)
            {
                onBattleComplete(playerWin, QuestDB.BattleType.Tournament, usedHeroes, defeatedEnemies);
            }
            Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin);

            UITintable tinatable = GetComponent<UITintable>();
            if (tinatable == null)
                tinatable = gameObject.AddComponent<UITintable>();
            tinatable.StartFadeOut(0.65f, () => tinatable.gameObject.SetActive(false));

            rewardSequencePVP.PlayTournamentSequence(resp, playerWin);
        });
    }

    /// <summary>
    /// Friendship experience is applied locally before the request. The boss damage total is passed
    /// as the final argument to the battle-over message. The callback marks the response as
    /// received, records rewards and raises onBattleComplete with the Raid type.
    /// </summary>
    private void RaidBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        playerWin = true; // raids are always wins for players

        List<FriendshipObj> uFriendList = ApplyFriendshipExperience();

        ServerManager.Instance.SendMSG_battleOver(playerWin, uFriendList.ToArray(), usedHeroes, defeatedEnemies, BattleManager.Instance().currentWave, (resp) =>
        {
            BattleOverResponseReceived = true;
            BattleOverData.AddRewardsFromResponse(resp);
            if (playerWin)
                BattleManager.RewardsReceived(resp, playerWin);

            if (onBattleComplete != null)
            {
                onBattleComplete(playerWin, QuestDB.BattleType.Raid, usedHeroes, defeatedEnemies);
            }
            Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin);


            // A CanvasGroup is added if missing and made non-interactive, so the battle UI ignores
            // input while the raid reward sequence plays.
            CanvasGroup canvas = GetComponent<CanvasGroup>();
            if (canvas == null)
            {
                canvas = gameObject.AddComponent<CanvasGroup>();
            }
            canvas.interactable = false;

            TimeScaleManager.Get().UnPause(); // unpause the game before showing the end sequence. Because it's never unpaused

            UITintable tinatable = GetComponent<UITintable>();
            if (tinatable == null)
                tinatable = gameObject.AddComponent<UITintable>();
            tinatable.StartFadeOut(0.65f, () => tinatable.gameObject.SetActive(false));


            rewardSequenceRaidEvent.PlaySequence(resp);
        }, BattleManager.Instance().GetBossDamageDealt());
    }

    /// <summary>
    /// Friendship experience is applied first. A win fades out the combat UI; a loss fades it and
    /// then starts DefeatedWait, which sends the loss to the server. Battle tests go straight to
    /// the village. Otherwise, with a nonzero battle ID, a win records the first-clear key and
    /// sends battle-over, while a loss only reports analytics here.
    /// </summary>
    private void PvEBattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        List<FriendshipObj> uFriendList = ApplyFriendshipExperience();

        if (playerWin)
        {
            // A battle tester's battle with no player logged in (from the dev start screen) counts for no invasion.
            if (BlitzHelper.currentUser != null)
                InvasionEvent.BattleComplete();
            combatUITint.StartFadeOut(FADE_DURATION, () => combatUITint.gameObject.SetActive(false));
        }
        else
        {
            combatUITint.StartFadeOut(FADE_DURATION, () =>
            {
                combatUITint.gameObject.SetActive(false);
                // DefeatedWait starts only once the fade completes, so the loss flow begins with
                // the combat UI already hidden.
                StartCoroutine(DefeatedWait(playerWin, uFriendList, usedHeroes, defeatedEnemies));
            });
        }

        if (BattleInitData.isBattleTest)
        {
            Singleton<PostBattleClearManager>.Instance.EnterVillage();
        }
        else if (BattleInitData.GetBattleID() != 0)
        {
            if (playerWin)
            {
                // The win key is stored only for a battle that exists in BattleDB and was not
                // beaten before, under the mission panel's recent-win key.
                if (BattleDB.s_Battles.ContainsKey(BattleInitData.GetBattleID()) && !BattleInitData.battleHasBeenBeatenBefore)
                {
                    PlayerPrefs.SetInt(MapMissionPanel.RECENT_BATTLE_WIN_KEY, BattleDB.s_Battles[BattleInitData.GetBattleID()].winKey);
                }

                ServerManager.Instance.SendMSG_battleOver(playerWin, uFriendList.ToArray(), usedHeroes, defeatedEnemies, BattleManager.Instance().currentWave, (resp) =>
                {
                    // The response is handed to a coroutine on this component, which finishes the
                    // PvE win.
                    StartCoroutine(BattleOverCoroutine(playerWin, usedHeroes, defeatedEnemies, resp));
                });
            }
            else
            {
                Singleton<AnalyticsManager>.Instance.DoBattleEnd(null, playerWin);
            }
        }
    }

    /// <summary>
    /// Handler for BattleManager.onBattleOver. Cleanup and lastBattleWon run first, and the intro
    /// tutorial battle stops there. Modes are tested in a fixed order: a draft dungeon takes
    /// precedence over a raid, a raid over a tournament, and a tournament over a positive pvpID.
    /// Everything else is PvE.
    /// </summary>
    private void BattleOver(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        BattleCleanUp();

        BattleInitData.lastBattleWon = playerWin;

        if (IntroTutorialManager.isIntroBattle)
        {
            return;
        }

        if (BattleInitData.isDraftDungeon)
        {
            DraftDungeonBattleOver(playerWin, usedHeroes, defeatedEnemies);
        }
        else
        if (BattleInitData.isRaidEvent)
        {
            RaidBattleOver(playerWin, usedHeroes, defeatedEnemies);
        }
        else if (BattleInitData.isTournament)
        {
            TournamentBattleOver(playerWin, usedHeroes, defeatedEnemies);
        }
        else
        if (BattleInitData.pvpID > 0)
        {
            PvPBattleOver(playerWin, usedHeroes, defeatedEnemies);
        }
        else
        {
            PvEBattleOver(playerWin, usedHeroes, defeatedEnemies);
        }
    }

    /// <summary>
    /// Creates one FriendshipObj per ordered pair of different heroes, so both directions are
    /// included. Three heroes give 3 × 2 = 6 entries, each worth 50 plus the dev boost. Outside
    /// battle tests the list is added to the user's stored friendships and to this battle's gained
    /// totals. The list is returned for the server message in every case.
    /// </summary>
    private List<ServerObjects.FriendshipObj> ApplyFriendshipExperience()
    {
        // Replaced on every call so the gained totals cover only this battle.
        BattleOverData.classFriendshipGained = new Dictionary<int, Dictionary<int, int>>();
        List<FriendshipObj> uFriendList = new List<FriendshipObj>();
        foreach (Character ch1 in BattleInitData.heroes)
        {
            foreach (Character ch2 in BattleInitData.heroes)
            {
                FriendshipObj fObj = new FriendshipObj();
                // Pairs are told apart by unit ID, so two different units of the same class still
                // form a pair.
                if (ch1.unitID != ch2.unitID)
                {
                    fObj.classID1 = ch1.classID;
                    fObj.classID2 = ch2.classID;
                    fObj.exp = 50 + DevCheats.devFriendBoost;
                    uFriendList.Add(fObj);
                }
            }
        }
        if (!BattleInitData.isBattleTest && uFriendList.Count > 0)
        {
            AddFriendshipExperience(ref BlitzHelper.currentUser.classFriendships, uFriendList);
            AddFriendshipExperience(ref BattleOverData.classFriendshipGained, uFriendList);
        }

        return uFriendList;
    }

    /// <summary>
    /// Adds each entry's exp into a map keyed by the first class ID, then the second, creating
    /// inner maps and entries as needed. Repeated pairs accumulate: two entries of 50 for the same
    /// classes give 100.
    /// </summary>
    private void AddFriendshipExperience(ref Dictionary<int, Dictionary<int, int>> classFriendships, List<ServerObjects.FriendshipObj> uFriendList)
    {
        for (int i = 0; i < uFriendList.Count; i++)
        {
            int classID1 = uFriendList[i].classID1;
            int classID2 = uFriendList[i].classID2;
            int exp = uFriendList[i].exp;

            if (classFriendships.ContainsKey(classID1))
            {
                if (classFriendships[classID1].ContainsKey(classID2))
                    classFriendships[classID1][classID2] += exp;
                else
                    classFriendships[classID1][classID2] = exp;
            }
            else
            {
                Dictionary<int, int> idDict = new Dictionary<int, int>()
                            {
                                { classID2, exp }
                            };

                classFriendships.Add(classID1, idDict);
            }
        }
    }

    /// <summary>
    /// Finishes a PvE win once the server answers. A null or unsuccessful response logs an error
    /// and shows a popup; its okay button flees through the options menu, or enters the village if
    /// the menu is gone. In that case nothing further runs and the received flag is not set. On
    /// success, rewards are recorded, the PvE reward sequence is set up, listeners receive the zone
    /// ID, and the flag is set last.
    /// </summary>
    private IEnumerator BattleOverCoroutine(bool playerWin, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies, ServerObj_Response resp = null)
    {
        if (resp == null || !resp.success)
        {
            Debug.LogError(resp == null ? "BattleUIManager.BattleOverCoroutine: Null battle over response." : "BattleUIManager.BattleOverCoroutine: Battle over server call returned success false.");

            PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_ErrorCompletingBattle, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_IssueFinalizingBattle, () =>
            {
                if (battleOptionsMenu != null)
                    battleOptionsMenu.FleeNoQuestionsAsked();
                else
                    Singleton<PostBattleClearManager>.Instance.EnterVillage();
            });
            yield break;
            
        }

        BattleOverData.AddRewardsFromResponse(resp);
        rewardSequencePVE.Setup(resp);

        if (onBattleComplete != null)
        {
            onBattleComplete(playerWin, QuestDB.BattleType.PVE, usedHeroes, defeatedEnemies, BattleInitData.zoneID);
        }
        Singleton<AnalyticsManager>.Instance.DoBattleEnd(resp, playerWin);

        BattleOverResponseReceived = true;
    }

    [SerializeField] private NotePanel m_NotePanel;
    /// <summary>
    /// Forwards an invasion-event note to the note panel.
    /// </summary>
    public void OpenNote(GSInvasionEventNotes note, InvasionEvent invasionEvent)
    {
        m_NotePanel.OpenNote(note, invasionEvent);
    }
    
    /// <summary>
    /// Every turn update refreshes all overhead panels.
    /// </summary>
    private void charTurnUpdate(List<TurnOrderData> data)
    {
        UpdateOverheadPanels(data, isTurnStart: true);
    }

    /// <summary>
    /// Unhides every panel and binds each turn entry's character to its panel; the boss goes to the
    /// boss bar, which is shown when first used. The progress panel is hidden whenever a boss is
    /// present. Panel overlap is then resolved.
    /// </summary>
    private void UpdateOverheadPanels(List<TurnOrderData> data, bool isTurnStart = false)
    {
        showAllOverheadPanels();

        bool shouldPositionBossBar = false;
        foreach (var d in data)
        {
            if (d == null)
                continue;

            if (d.isBoss)
            {
                bossCharacterUIHandler.gameObject.SetActive(true);
                bossCharacterUIHandler.SetBattleCharacter(d.battleCharacter);
                shouldPositionBossBar = true;
            }
            else
            {
                DMCharacterUIHandler menuToUpdate = FindCharacterUIHandler(d.battleCharacter);
                menuToUpdate.SetBattleCharacter(d.battleCharacter);
            }
        }
    
        if (!shouldPositionBossBar)
        {
            battleOptionsMenu.SetProgressPanelActive(true);
        }
        else
        {
            battleOptionsMenu.SetProgressPanelActive(false);
        }

        CorrectOverheadPanelOverlap(characterUIHandlers);
        
        // When a target has been set through SetTarget, the bottom panel selection is cleared.
        if (target != null)
        {
            bottomPanel.Deselect();
        }
    }

    /// <summary>
    /// Character last passed to SetTarget; it can be null.
    /// </summary>
    private BattleCharacter target;
    private BattleCharacter selectedTarget;

    /// <summary>
    /// Handle of the running error animation, kept so ShowCombatInfoError can stop it before
    /// starting another.
    /// </summary>
    private Coroutine combatInfoErrorAnimationCoroutine;

    /// <summary>
    /// Previews the active character's selected skill against the given target. Every panel resets
    /// its preview and bonus effect. If the skill does indirect damage, each affected character
    /// shows an affinity bonus, and finally the skill previews itself.
    /// </summary>
    public void SetTarget(BattleCharacter targetedCharacter, bool userInitiated = false)
    {
        target = targetedCharacter;
        var battleChar = bm.characterTurnManager.activeCharacter;
        var skill = battleChar.selectedSkill;

        // Ally skills leave lastEnemyTarget unchanged, so switching to an ally skill and back
        // restores the previous enemy.
        if (skill.targetType != SkillTargetType.Allies && skill.targetType != SkillTargetType.AlliesExclusive)
            lastEnemyTarget = BattleManager.Instance().skillManager.m_TargetedCharacter;

        // Returns the characters the skill would affect and sets up target indicators for them.
        List<BattleCharacter> setOfAffectedCharacters = bm.setupTargetIndicators(battleChar.character, skill);

        // The bottom panel only follows the target while the player is selecting a skill.
        if(BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION)
        {
            bottomPanel.Select(targetedCharacter);
        }

        for (int i = 0; i < playerCharacterUIHandlers.Length; i++)
        {
            playerCharacterUIHandlers[i].ClearBonusDamageEffects();
            playerCharacterUIHandlers[i].StartNewPreview();
        }
        for (int i = 0; i < opponentCharacterUIHandlers.Length; i++)
        {
            opponentCharacterUIHandlers[i].ClearBonusDamageEffects();
            opponentCharacterUIHandlers[i].StartNewPreview();
        }
        bossCharacterUIHandler.StartNewPreview();
        bossCharacterUIHandler.ClearBonusDamageEffects();
        for (int i = 0; i < setOfAffectedCharacters.Count; i++)
        {
            if(skill.doesIndirectDamage)
            {
                float affinityDamageModifier = 1.0f;
                //The active character's affinity against the affected character scales the damage shown
                affinityDamageModifier = battleChar.character.GetAffinityDamageModifier(setOfAffectedCharacters[i].character);
                setOfAffectedCharacters[i].currentUIHandler.ShowBonusDamageEffect(affinityDamageModifier);
            }
        }

        skill.PreviewSkill(setOfAffectedCharacters, target);
    }

    /// <summary>
    /// Bosses map to the boss bar; other characters map by team index into the player or opponent
    /// array. An index past the end logs an error and falls back to slot 0: team index 5 with five
    /// handlers reports "need 6" and returns the first handler.
    /// </summary>
    public DMCharacterUIHandler FindCharacterUIHandler(BattleCharacter battleCharacter)
    {
        if (battleCharacter.character.isBoss)
        {
            return bossCharacterUIHandler;
        }
        else if (battleCharacter.isHeroTeam)
        {
            if (battleCharacter.teamIndex < playerCharacterUIHandlers.Length)
                return playerCharacterUIHandlers[battleCharacter.teamIndex];
            else
            {
                Debug.LogError("BattleUIManager.GetCharacterUIHandler: Need more player character ui handlers. Have " + playerCharacterUIHandlers.Length + " need " + (battleCharacter.teamIndex + 1) + ".");
                return playerCharacterUIHandlers[0];
            }
        }
        else
        {
            if (battleCharacter.teamIndex < opponentCharacterUIHandlers.Length)
                return opponentCharacterUIHandlers[battleCharacter.teamIndex];
            else
            {
                Debug.LogError("BattleUIManager.GetCharacterUIHandler: Need more opponent character ui handlers. Have " + opponentCharacterUIHandlers.Length + " need " + (battleCharacter.teamIndex + 1) + ".");
                return opponentCharacterUIHandlers[0];
            }
        }
    }

    /// <summary>
    /// Turns a vertical screen shift into a world-height change on the character's overhead offset.
    /// Rays through the panel centre and through the shifted point hit a vertical plane through the
    /// character that faces the camera horizontally. The difference in hit heights is added to
    /// overheadOffset, so the panel moves by about the requested pixels at that character's depth.
    /// </summary>
    private void AdjustOverheadOffset(BattleChar battleChar, Vector2 center,
            float screenYOffset, bool adjustUpwards)
    {
        Ray currentCenterRay = Camera.main.ScreenPointToRay(center);
        Vector2 offsetVec = adjustUpwards ?
            Vector2.up * screenYOffset :
            Vector2.down * screenYOffset;
        Ray offsetTargetRay = Camera.main.ScreenPointToRay(
                center + offsetVec);
        Vector3 sightline = Camera.main.transform.position - battleChar.transform.position;
        // Zeroing y keeps the plane vertical, so the height difference is measured straight up the
        // character.
        sightline.y = 0;
        Plane charPlane = new Plane(sightline.normalized,
                                    battleChar.transform.position);
        float oldDistance = 0;
        charPlane.Raycast(currentCenterRay, out oldDistance);
        float newDistance = 0;
        charPlane.Raycast(offsetTargetRay, out newDistance);
        Vector3 battlePosOld = currentCenterRay.GetPoint(oldDistance);
        Vector3 battlePosNew = offsetTargetRay.GetPoint(newDistance);
        float worldOffset = battlePosNew.y - battlePosOld.y;
        battleChar.overheadOffset += worldOffset;
    }

    /// <summary>
    /// Orders panels by their character's distance to the main camera, nearest first.
    /// </summary>
    private bool SortsBefore(DMCharacterUIHandler panel, DMCharacterUIHandler otherPanel)
    {
        float panelZ = Vector3.Distance(panel.GetBattleCharacter().transform.position,
                Camera.main.transform.position);
        float otherPanelZ = Vector3.Distance(
                otherPanel.GetBattleCharacter().transform.position,
                Camera.main.transform.position);
        return panelZ < otherPanelZ;
    }

    /// <summary>
    /// Greedy pass over panels already sorted by camera distance. Moving upwards walks from nearest
    /// to farthest and lifts each panel above any earlier panel it overlaps. Moving downwards walks
    /// from farthest to nearest and drops each panel below. Each panel becomes the first sibling as
    /// it is handled, so the panel handled last sits first in the hierarchy.
    /// </summary>
    private void CorrectOverlap(List<DMCharacterUIHandler> panels,
            bool repositionUpwards)
    {
        for (int i = 0; i < panels.Count; ++i)
        {
            // With 4 panels, i = 0..3 maps to 0..3 upwards and to 3..0 downwards. The inner loop
            // uses the same mapping, so a panel is only compared with panels handled earlier in
            // this pass.
            int panelInd = repositionUpwards ? i : panels.Count - 1 - i;
            panels[panelInd].SetAsFirstSibling();

            Rect panelRect = panels[panelInd].CalculateBounds();

            bool correctedRect = false;
            for (int j = 0; j < i; ++j)
            {
                int otherInd = repositionUpwards ? j : panels.Count - 1 - j;
                Rect otherRect = panels[otherInd].GetBounds();

                if (!panelRect.Overlaps(otherRect))
                {
                    continue;
                }
                correctedRect = true;

                if (repositionUpwards)
                {
                    // Lift needed to bring this panel's bottom above the other's top, plus the
                    // buffer. Other yMax 120 and panel yMin 110 give 10 + 3 = 13 pixels.
                    float pixelOffset = otherRect.yMax - panelRect.yMin;
                    pixelOffset += OVERHEADPANEL_OVERLAP_BUFFER;

                    AdjustOverheadOffset(
                            panels[panelInd].GetBattleCharacter().battleChar,
                            panelRect.center,
                            pixelOffset, repositionUpwards);

                    panelRect.center += Vector2.up * pixelOffset;
                }
                else
                {
                    // Drop needed to bring this panel's top below the other's bottom, plus the
                    // buffer.
                    float pixelOffset = panelRect.yMax - otherRect.yMin;
                    pixelOffset += OVERHEADPANEL_OVERLAP_BUFFER;

                    AdjustOverheadOffset(
                            panels[panelInd].GetBattleCharacter().battleChar,
                            panelRect.center,
                            pixelOffset, repositionUpwards);

                    panelRect.center -= Vector2.up * pixelOffset;
                }

                // Restarts the inner scan after each move, because the shifted rect may now
                // overlap a panel already checked. The scan ends only after a full pass finds no
                // overlap.
                j = -1;
            }

            // Only moved panels are repositioned and have their bounds recalculated, so later
            // panels compare against the new position.
            if (correctedRect)
            {
                panels[panelInd].PositionUI();
                panels[panelInd].CalculateBounds();
            }
        }
    }

    /// <summary>
    /// Pushes panels down when their top passes a limit set below the top edge. The buffer property
    /// is in reference-resolution pixels and is scaled to the screen. A buffer of 100 on a 1080
    /// reference and a 2160-pixel screen gives 200, so a panel whose yMax exceeds 2160 − 200 = 1960
    /// moves down by the excess.
    /// </summary>
    private void CorrectOffScreen(List<DMCharacterUIHandler> panels)
    {
        CanvasScaler scaler = GetComponentInChildren<CanvasScaler>(true);
        float screenTopY = GSProperties.ByIdAsFloat("battle screen top buffer") / scaler.referenceResolution.y * Screen.height;
        float screenBottomY = Screen.height - screenTopY;

        for (int i = 0; i < panels.Count; ++i)
        {
            BattleCharacter battleCharacter = panels[i].GetBattleCharacter();
            BattleChar battleChar = battleCharacter.battleChar;
            panels[i].SetAsFirstSibling();

            Rect panelRect = panels[i].CalculateBounds();

            if (panelRect.yMax > screenBottomY)
            {
                float pixelOffset = panelRect.yMax - screenBottomY;
                AdjustOverheadOffset(battleChar,
                        panelRect.center,
                        pixelOffset, false);

                // Only the local rect copy changes here; the panel itself moves via its
                // character's overhead offset when PositionUI runs.
                panelRect.center -= Vector2.up * pixelOffset;
                panels[i].PositionUI();
            }
        }
    }

    /// <summary>
    /// Positions every in-use panel and insertion-sorts them by camera distance, nearest first.
    /// Overlaps are then pushed upward, panels are pulled below the top screen limit, and remaining
    /// overlaps are pushed downward. The final downward pass resolves overlaps that the off-screen
    /// step can create by moving panels down.
    /// </summary>
    private void CorrectOverheadPanelOverlap(List<DMCharacterUIHandler> panels)
    {
        List<DMCharacterUIHandler> sortedPanels =
            new List<DMCharacterUIHandler>(subMenu_HeroPicker.MAX_UNITS);
        for (int curPanel = 0; curPanel < panels.Count; ++curPanel)
        {
            if (!panels[curPanel].IsInUse())
            {
                continue;
            }
            // Each panel is positioned before its distance is compared, so the overlap passes
            // measure where it currently sits.
            panels[curPanel].PositionUI();

            bool placedInSort = false;
            for (int sortedPanel = 0;
                    sortedPanel < sortedPanels.Count;
                    ++sortedPanel)
            {
                if (SortsBefore(panels[curPanel], sortedPanels[sortedPanel]))
                {
                    placedInSort = true;
                    // Inserting before the first farther panel keeps the list ascending by
                    // distance. A panel at equal distance goes after the existing entries.
                    sortedPanels.Insert(sortedPanel, panels[curPanel]);
                    break;
                }
            }

            if (!placedInSort)
            {
                sortedPanels.Add(panels[curPanel]);
            }
        }

        CorrectOverlap(sortedPanels, true);
        CorrectOffScreen(sortedPanels);
        CorrectOverlap(sortedPanels, false);
    }

    /// <summary>
    /// Lets the tutorial select a skill as if the player had tapped it.
    /// </summary>
    public void tutorialSkillSelect(int skillIndex)
    {
        skillSelected(skillIndex, true);
    }

    /// <summary>
    /// Handles a skill button. A user tap on the skill that is already selected confirms it and
    /// acts on the current target; any other tap selects the skill and previews its target. If the
    /// current target is missing or invalid for this skill, a new one is chosen. Ally skills take
    /// the active character when valid or when there are no targets, else the first target. Other
    /// skills take the remembered enemy if still valid, else the highest-damage target for indirect
    /// damage, else a random target.
    /// </summary>
    private void skillSelected(int skillIndex, bool userInitiated)
    {
        var currentActive = bm.characterTurnManager.activeCharacter;
        // Out-of-range indices are logged and ignored, leaving the selection unchanged.
        if (skillIndex < 0 || skillIndex >= currentActive.activeSkills.Count)
        {
            Debug.LogError("BattleUIManager.skillSelected: Selected skill " + skillIndex + " index out of range.");
            return;
        }

        // Evaluated before the selection changes: tapping skill 2 twice previews on the first tap
        // and acts on the second.
        bool shouldSelectTarget = userInitiated && currentActive.selectedSkill == currentActive.activeSkills[skillIndex];
        currentActive.selectedSkill = currentActive.activeSkills[skillIndex];

        var skill = bm.characterTurnManager.activeCharacter.activeSkills[skillIndex];

        var currentTargets = SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(bm.characterTurnManager.activeCharacter, bm.characterTurnManager.activeCharacter.selectedSkill));

        // Comparing by unitID lets the existing target survive a skill change when the new skill
        // can still reach it.
        if (BattleManager.Instance().skillManager.m_TargetedCharacter == null
            || !currentTargets.Any(x => x.character.unitID == BattleManager.Instance().skillManager.m_TargetedCharacter.character.unitID))
        {
            if (skill.targetType == SkillTargetType.Allies)
            {
                if (currentTargets.Any(x => x == currentActive) || currentTargets.Count == 0)
                    BattleManager.Instance().skillManager.m_TargetedCharacter = currentActive;
                else
                    BattleManager.Instance().skillManager.m_TargetedCharacter = currentTargets.First();
            }
            else if (lastEnemyTarget != null && currentTargets.Any(x => x.character.unitID == lastEnemyTarget.character.unitID))
            {
                BattleManager.Instance().skillManager.m_TargetedCharacter = lastEnemyTarget;
            }
            else if (currentTargets.Count > 0)
            {
                if (skill.doesIndirectDamage)
                {
                    // Kill shots score as target hp times one plus the bonus property, so a
                    // finishing blow can beat bigger raw damage on a healthier target. With a 0.5
                    // bonus, 200 damage on a 100 hp target scores 150, which beats 140 damage on a
                    // 1000 hp target. Ties, and all-zero damage, keep the earlier target.
                    float bestDamage = 0f;
                    BattleCharacter bestTarget = currentTargets[0];
                    foreach ( BattleCharacter target in currentTargets)
                    {
                        List<Effect> effects = skill.SpawnEffects(currentActive, target);
                        float damage = effects.Sum(x => x.damagePreviewWithoutSequence);

                        // Target will die, avoid overkill damage.
                        if (damage >= target.character.hp)
                        {
                            damage = target.character.hp * (1f + GSProperties.ByIdAsFloat("kill shot default target bonus"));
                        }

                        if (damage > bestDamage)
                        {
                            bestDamage = damage;
                            bestTarget = target;
                        }
                    }
                    BattleManager.Instance().skillManager.m_TargetedCharacter = bestTarget;
                }
                else
                {
                    // Integer Random.Range excludes its upper bound, so any index from 0 to Count
                    // − 1 can be picked.
                    BattleManager.Instance().skillManager.m_TargetedCharacter = currentTargets[UnityEngine.Random.Range(0, currentTargets.Count)];
                }
            }
        }

        // we are picking the skill, so just pick a target
        if (shouldSelectTarget)
        {
            // With no targets or no chosen target, the confirm shows an error instead of acting.
            if (currentTargets.Count == 0 || BattleManager.Instance().skillManager.m_TargetedCharacter == null)
            {
                BattleUIManager.Instance().ShowCombatInfoError(I2.Loc.ScriptLocalization.TXT_SCRIPTS_CombatInfo_NoPossibleTargets);
            }
            else
            {
                BattleManager.Instance().charClicked(BattleManager.Instance().skillManager.m_TargetedCharacter);
            }
        }
        else
        {
            // first click just highlights the possible things.
            SetTarget(BattleManager.Instance().skillManager.m_TargetedCharacter, userInitiated);
        }
    }

    public void initSkillMenu(List<Skill> data, Character character)
    {
        skillSelectionPanel.init(data);
    }

    /// <summary>
    /// Hides the skill panel and ends every panel's preview and bonus effect, including the boss
    /// bar's, undoing what SetTarget started.
    /// </summary>
    public void hideSkillMenu()
    {
        skillSelectionPanel.hide();

        //removes bring forward on targeting if selected skill is deactivated
        for (int i = 0; i < playerCharacterUIHandlers.Length; i++)
        {
            playerCharacterUIHandlers[i].EndPreview();
            playerCharacterUIHandlers[i].ClearBonusDamageEffects();
        }
        for (int i = 0; i < opponentCharacterUIHandlers.Length; i++)
        {
            opponentCharacterUIHandlers[i].EndPreview();
            opponentCharacterUIHandlers[i].ClearBonusDamageEffects();
        }

        bossCharacterUIHandler.EndPreview();
        bossCharacterUIHandler.ClearBonusDamageEffects();
    }

    public void minimizeOverheadPanels()
    {

    }

    /// <summary>
    /// The bar is shown only while a character is bound. clearBottomBar hides it and also unbinds
    /// the character, while hideBottomBar only hides it.
    /// </summary>
    public void showBottomBar()
    {
        if (bottomPanel.battleCharacter != null)
            bottomPanel.mainPanel.gameObject.SetActive(true);
    }

    public void clearBottomBar()
    {
        bottomPanel.mainPanel.gameObject.SetActive(false);
        bottomPanel.battleCharacter = null;
    }

    public void hideBottomBar()
    {
        bottomPanel.mainPanel.gameObject.SetActive(false);
    }

    /// <summary>
    /// Only sets each handler's m_Hide flag, the boss handler's included.
    /// </summary>
    public void showAllOverheadPanels()
    {
        for (int i = 0; i < playerCharacterUIHandlers.Length; i++)
            playerCharacterUIHandlers[i].m_Hide = false;
        for (int i = 0; i < opponentCharacterUIHandlers.Length; i++)
            opponentCharacterUIHandlers[i].m_Hide = false;
        bossCharacterUIHandler.m_Hide = false;
    }

    public void hideAllOverheadPanels()
    {
        for (int i = 0; i < playerCharacterUIHandlers.Length; i++)
            playerCharacterUIHandlers[i].m_Hide = true;
        for (int i = 0; i < opponentCharacterUIHandlers.Length; i++)
            opponentCharacterUIHandlers[i].m_Hide = true;
        bossCharacterUIHandler.m_Hide = true;
    }

    /// <summary>
    /// Defeat flow. It shows the defeat canvas, waits for a partial battle cleanup to finish
    /// unloading, zooms in the lost panel and loads a 3D model using the main camera's transform.
    /// Battle-over is sent from inside the model-load callback. The defeat sequence is set up only
    /// on a successful response.
    /// </summary>
    private IEnumerator DefeatedWait(bool playerWin, List<FriendshipObj> uFriendList, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies)
    {
        //set the defeat canvas active
        if (defeatCanvas != null)
        {
            defeatCanvas.SetActive(true);
        }

        //unload the battle first
        AsyncOperation unloader = BattleManager.Instance().CleanUp(fullCleanUp: false);
        // Polled once per frame until the unload operation reports done.
        while (unloader.isDone == false)
        {
            yield return null;
        }

        ZoopAnimation.StartZoop(battleLostPanel.gameObject, true);

        MenuModelLoader.Load3DModel(1012, Camera.main.transform, new Vector3(0, -1.72f, 24.0f), Quaternion.Euler(new Vector3(0, 180, 0)), 1.0f, Camera.main, gameObject, (go) =>
        {
            if (go)
            {
                // The loaded object is checked before scaling, since the callback's argument may
                // be null.
                go.transform.localScale = new Vector3(0.27f, 0.27f, 0.27f);
            }

            ServerManager.Instance.SendMSG_battleOver(playerWin, uFriendList.ToArray(), usedHeroes, defeatedEnemies, BattleManager.Instance().currentWave, (resp) =>
            {
                if (resp != null)
                    Debug.Log(resp.ToString());
                if (resp != null && resp.success)
                {
                    defeatSequence.Setup(resp);
                }
            });
        }, unlit: false); //not unlit anymore, is a dragon now
    }
    
    /// <summary>
    /// A PvP flee reports a loss through the full PvP end-match path, using the current hero team
    /// and defeated enemies. Other modes skip the server, tell the draft dungeon about the flee
    /// when relevant, and return to the village.
    /// </summary>
    public void Flee()
    {
        if (BattleInitData.pvpID > 0)
        {
            PvPBattleOver(false, BattleManager.Instance().GetHeroTeam(), BattleManager.Instance().defeatedEnemies);
        }
        else
        {
            if (BattleInitData.isDraftDungeon)
                Singleton<DraftDungeonManager>.Instance.FleeBattle();

            Singleton<PostBattleClearManager>.Instance.EnterVillage();
        }
    }

    /// <summary>
    /// Waits until both the wave banner and the event banner sequences have finished.
    /// </summary>
    public IEnumerator ShowRoundIndicator(string areaName, string levelName, int roundNumber, int roundLimit)
    {
        waveIndicatorPanel.ShowRoundMessage(areaName, levelName, roundNumber, roundLimit);
        waveIndicatorPanel.gameObject.SetActive(true);
        while (waveIndicatorPanel.sequence.IsPlaying() || eventBannerPanel.sequence.IsPlaying())
        {
            yield return null;
        }
    }

    /// <summary>
    /// Shows one banner per wave: an event banner if the wave's flag is set, otherwise a
    /// round-limit message if the map has one, otherwise a wave count. The intro battle shows
    /// nothing and just waits 0.6 seconds.
    /// </summary>
    public IEnumerator ShowWaveIndicator(string areaName, string levelName, int wave, int maxWaves)
    {
        currentWave = wave; //update current wave in the ui

        if (!IntroTutorialManager.isIntroBattle)
        {
            // wave is 1-based, so wave 3 reads flag index 2. A wave beyond the flag list counts as
            // having no event.
            if (wave - 1 < BattleInitData.waveHasEventBanner.Count && BattleInitData.waveHasEventBanner[wave - 1])
            {
                eventBannerPanel.ShowEventBanner(BattleInitData.eventID);
                eventBannerPanel.gameObject.SetActive(true);
            }
            else if(BattleInitData.map.HasRoundLimit())
            {
                waveIndicatorPanel.ShowRoundMessage(areaName, levelName, wave, BattleInitData.map.roundLimit);
                waveIndicatorPanel.gameObject.SetActive(true);
            }
            else
            { 
                waveIndicatorPanel.ShowWaveMessage(areaName, levelName, wave, maxWaves);
                waveIndicatorPanel.gameObject.SetActive(true);
            }

            while(waveIndicatorPanel.sequence.IsPlaying() || eventBannerPanel.sequence.IsPlaying())
            {
                yield return null;
            }
        }
        else
        {
            yield return new WaitForSeconds(0.6f);
        }
    }

    public void ShowSkillActivation(GSSkill skill)
    {
        skillActivationPanel.ShowSkill(skill);
    }

    /// <summary>
    /// Debug helper that zeroes every hero skill cooldown, then rebuilds the skill menu for the
    /// active character so the change shows at once.
    /// </summary>
    public void DevResetCooldowns()
    {
        foreach (var heroBc in bm.characterManager.heroes.Values)
        {
            foreach (var skill in heroBc.activeSkills)
            {
                skill.currentCooldown = 0;
            }
        }
        var activeBattleChar = bm.characterTurnManager.activeCharacter;

        initSkillMenu(activeBattleChar.activeSkills, activeBattleChar.character);
    }

    public Image pauseBackground;
    public void EnableBlackBackground(bool enable)
    {
        pauseBackground.enabled = enable;
    }

    /// <summary>
    /// Countdown in unscaled seconds until the draft dungeon progress text refreshes. It starts
    /// negative so the first Update refreshes immediately.
    /// </summary>
    private float m_DDTextUpdateTimer = -1;

    /// <summary>
    /// In draft dungeons, rebuilds the progress text once per real second, using unscaled time so
    /// pauses and speed changes do not affect it. The remaining timer is prepended in a color tag
    /// only when it is under 600 seconds (ten minutes), followed by the localized floor name.
    /// </summary>
    private void Update()
    {
        if (BattleInitData.isDraftDungeon)
        {
            m_DDTextUpdateTimer -= Time.unscaledDeltaTime;
            if (m_DDTextUpdateTimer < 0.0f)
            {
                m_DDTextUpdateTimer = 1.0f;

                StringBuilder sb = new StringBuilder();
                if (Singleton<DraftDungeonManager>.Instance.GetTimer() < 600.0f)
                {
                    sb.Append("<color=#FFA8A8FF>");
                    sb.Append(TimeStringConverter.SecToString(Mathf.FloorToInt(Singleton<DraftDungeonManager>.Instance.GetTimer()), TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros));
                    sb.Append("</color>");
                    sb.Append("   ");
                }

                sb.Append(Singleton<DraftDungeonManager>.Instance.GetCurrentFloor().floorName.Localize());
                
                battleOptionsMenu.SetProgressText(sb.ToString());
            }
        }
    }
}
