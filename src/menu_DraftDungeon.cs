/*
 * Runs the Draft Dungeon screen: it lays out one panel per dungeon floor, places player and rival
 * markers on the anchors of those panels, scrolls to the current battle, and shows rank, weekly
 * rewards and the week timers. Data comes from DraftDungeonManager.Instance. The manager's
 * dungeon-changed and week-state-changed callbacks call the private Update methods to rebuild the
 * screen. Floor, player and reward panels are cloned from hidden template objects. Each list is
 * fully destroyed and rebuilt on every refresh. Anchor lookups depend on m_FloorPanels, so
 * UpdateMain must run before UpdatePlayers. Floor reward claims go through a server callback and
 * then the reward sequence screen.
 */
using I2.Loc;
using ServerObjects;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class menu_DraftDungeon : GameMenu, IGameMenu
{
    public UnityEngine.UI.Text m_RankText;
    public UnityEngine.UI.Text m_ScoreText;
    public UnityEngine.UI.Text m_TimerText;
    public UnityEngine.UI.Text m_HeroesAvailableText;
    public UnityEngine.UI.Text m_NoRewardsText;
    public SpriteSwapper m_LeagueIcon;

    public UnityEngine.GameObject m_RootObject;
    public UnityEngine.GameObject m_LoadingSpinner;

    public UnityEngine.GameObject m_WeekEndPending;
    public SpriteSwapper m_WeekEndLeagueIcon;
    public UnityEngine.UI.Text m_WeekEndPendingText;
    public UnityEngine.UI.Button m_ResetButton;
    public UnityEngine.UI.Button m_FightButton;

    public subMenu_DraftDungeonWeekEnd m_WeekEndPefab;
    public subMenu_DraftDungeonLeaderBoard m_LeaderBoardPrefab;

    public UnityEngine.RectTransform m_ScrollRect;
    public UnityEngine.RectTransform m_ScrollTarget;

    public listItem_DraftDungeonPanel m_SourcePanel;
    public DraftDungeonPlayerPanel m_SourcePlayerPanel;
    public listItem_DailyQuestReward m_SourceRewardPanel;

    public GameObject m_RewardsOverlay;
    public UnityEngine.RectTransform m_RewardsIcon;
    public UnityEngine.UI.Text m_RewardsFloorNumberText;
    public SpriteSwapper m_RewardsChest;
    public SpriteSwapper m_RewardsChestSmall;

    public toolTip_DDHeroesAvailable m_HeroesAvailableToolTip;

    private subMenu_DraftDungeonWeekEnd m_WeekEndMenu;
    private subMenu_DraftDungeonLeaderBoard m_LeaderBoard;

    private ServerObjects.ServerObj_Response m_Reward;


    /// <summary>
    /// Each of these lists holds only live clones made from a template, so every rebuild destroys
    /// all entries before clearing. The constructor capacities only presize the lists and set no
    /// limit.
    /// </summary>
    private List<listItem_DraftDungeonPanel> m_FloorPanels = new List<listItem_DraftDungeonPanel>(20);
    private List<DraftDungeonPlayerPanel> m_PlayerPanels = new List<DraftDungeonPlayerPanel>(100);
    private List<listItem_DailyQuestReward> m_RewardPanels = new List<listItem_DailyQuestReward>(3);

    /// <summary>
    /// Seconds until the timer texts are refreshed again. A negative value makes the next Update
    /// refresh them at once.
    /// </summary>
    private float m_Timer = -1f;
    /// <summary>
    /// Scroll distance still to animate in Update. Its sign is the direction, and it decays toward
    /// zero.
    /// </summary>
    private float m_ScrollDelta = 0f;
    /// <summary>
    /// Set by OnApplicationQuit so that OnDisable skips unregistering from the manager during
    /// shutdown.
    /// </summary>
    private bool m_Qutting;

    private void Awake()
    {
        // The week-end and leaderboard sub-menus are created once, as hidden children of this
        // menu, and reused. The week-end leaderboard button opens last week's board.
        m_WeekEndMenu = Instantiate<subMenu_DraftDungeonWeekEnd>(m_WeekEndPefab);
        m_WeekEndMenu.transform.SetParent(transform, false);
        m_WeekEndMenu.gameObject.SetActive(false);
        m_WeekEndMenu.m_LeadersButton.onClick.AddListener(ButtonLastLeaderBoard);

        m_LeaderBoard = Instantiate<subMenu_DraftDungeonLeaderBoard>(m_LeaderBoardPrefab);
        m_LeaderBoard.transform.SetParent(transform, false);
        m_LeaderBoard.gameObject.SetActive(false);

        // The templates stay hidden so that only their clones show. Each clone is activated after
        // it is instantiated.
        m_SourcePanel.gameObject.SetActive(false);
        m_SourcePlayerPanel.gameObject.SetActive(false);
        m_SourceRewardPanel.gameObject.SetActive(false);

        m_WeekEndPending.SetActive(false);

        m_NoRewardsText.gameObject.SetActive(false);
    }

    public void Setup()
    {
        DraftDungeonManager DraftDungeonManager = DraftDungeonManager.Instance;

        // While the manager is disabled, only the spinner shows and Enable is requested. Nothing
        // else is built until a later call reaches UpdateMain, which turns the root object back
        // on.
        if (DraftDungeonManager.IsDisabled())
        {
            m_RootObject.gameObject.SetActive(false);
            m_LoadingSpinner.gameObject.SetActive(true);

            DraftDungeonManager.Enable();

            return;
        }

        UpdateWeekState();
        UpdateMain();
        UpdateRankAndRewards();

        // Rankings are requested again, and the old player markers are removed at once.
        // UpdatePlayers creates new ones when it next runs, for example from OnDungeonUpdate.
        if (!DraftDungeonManager.IsLocked() && !DraftDungeonManager.IsDisabled())
        {
            DraftDungeonManager.UpdateRankings();
            foreach (DraftDungeonPlayerPanel p in m_PlayerPanels)
            {
                if (p != null)
                {
                    Destroy(p.gameObject);
                }
            }
            m_PlayerPanels.Clear();
        }
    }

    private void UpdateMain()
    {
        m_RootObject.gameObject.SetActive(true);
        m_LoadingSpinner.gameObject.SetActive(false);

        DraftDungeonManager draftDungeonManager = DraftDungeonManager.Instance;

        m_ScoreText.text = draftDungeonManager.GetHighScore().ToString();

        m_LeagueIcon.SetSprite(DB.PvpDB.GetLeagueAccountBadge(draftDungeonManager.GetPvPTier()));
        m_WeekEndLeagueIcon.SetSprite(DB.PvpDB.GetLeagueAccountBadge(draftDungeonManager.GetPvPTier()));
        
        int heroesAvailableCount = 0;
        // A stuck run counts as having zero usable heroes. That turns the count red below and
        // makes the reset button appear further down.
        if (!draftDungeonManager.IsStuck())
        {
            heroesAvailableCount = draftDungeonManager.GetAvailableHeroCount();
        }
        m_HeroesAvailableText.text = string.Format("<size=28>{0}</size><color=#ffffff>/{1}</color>", heroesAvailableCount, BlitzHelper.currentUser.units.Count);
        m_HeroesAvailableText.color = (heroesAvailableCount == 0) ? ColorConstants.pvpTextRed : ColorConstants.rankTeal;

        foreach (listItem_DraftDungeonPanel panel in m_FloorPanels)
        {
            Destroy(panel.gameObject);
        }
        m_FloorPanels.Clear();

        // Floor panels are recreated in floor order, so m_FloorPanels[i] always matches floor
        // index i. GetAnchor, UpdatePlayers, Update and FloorRewardsDone all rely on that.
        List<GSDraftDungeonFloor> floors = draftDungeonManager.GetFloors();
        for (int i = 0; i < floors.Count; ++i)
        {
            listItem_DraftDungeonPanel panel = Instantiate<listItem_DraftDungeonPanel>(m_SourcePanel);
            panel.transform.SetParent(m_SourcePanel.transform.parent, false);
            panel.gameObject.SetActive(true);
            panel.Initialize(floors[i], i);
            m_FloorPanels.Add(panel);
        }

        // The layout is rebuilt right away so that the anchor positions read below reflect the new
        // panels and not the previous frame's layout.
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_SourcePanel.transform.parent as RectTransform);
        SafeZoneLayout.ForceRebuildLayout(this.gameObject);

        LayoutRebuilder.ForceRebuildLayoutImmediate(m_ScrollRect);
        RectTransform anchor = GetAnchor(draftDungeonManager.GetFloorIndex(), draftDungeonManager.GetBattleIndex());
        // m_ScrollTarget is moved to the anchor's world position, then read back as an anchored
        // position. This turns the anchor's location into a local offset inside the scroll
        // content.
        m_ScrollTarget.position = anchor.position;
        float offset = -m_ScrollTarget.anchoredPosition.y;

        float headerOffset = ((RectTransform)m_ScrollRect.parent).rect.height;
        // The current anchor is centred by subtracting half the viewport height, then clamped so
        // the content never scrolls past its ends. Example: anchor at y -900, viewport 600,
        // content 2000 gives 900 - 300 = 600, which lies within [0, 1400].
        offset -= 0.5f * headerOffset;
        offset = Mathf.Clamp(offset, 0f, m_ScrollRect.rect.height - headerOffset);

        m_ScrollRect.anchoredPosition = offset * Vector2.up;

        // The overlay is forced on whenever a floor reward is waiting. Update keeps its icon
        // pinned over that floor's reward icon.
        if (draftDungeonManager.IsRewardAvailable())
        {
            m_RewardsChest.SetSprite(DB.PvpDB.GetSmallLeagueChest(draftDungeonManager.GetPvPTier()));
            m_RewardsChestSmall.SetSprite(DB.PvpDB.GetSmallLeagueChest(draftDungeonManager.GetPvPTier()));

            GSDraftDungeonFloor floor = DraftDungeonManager.Instance.GetRewardsFloor();
            if (floor != null)
            {
                LocUtil.LocalizeAndAssignText(m_RewardsFloorNumberText, floor.floorName);
            }
            else
            {
                m_RewardsFloorNumberText.text = Core.Str.EMPTY;
            }
            ZoopAnimation.ForceZoop(m_RewardsOverlay, true);
        }
        else
        {
            m_RewardsOverlay.SetActive(false);
        }

        // A floor index at or past the floor count means the run is finished. Like a stuck run,
        // only a reset is then offered.
        if (draftDungeonManager.IsStuck() || draftDungeonManager.GetFloorIndex() >= draftDungeonManager.GetFloors().Count)
        {
            m_FightButton.gameObject.SetActive(false);
            m_ResetButton.gameObject.SetActive(true);
        }
        else
        {
            m_FightButton.gameObject.SetActive(true);
            m_ResetButton.gameObject.SetActive(false);
        }
    }

    private void UpdateWeekState()
    {
        // Resetting the timer makes the next Update redraw the timer texts for the new week state.
        m_Timer = -1f;
        DraftDungeonManager draftDungeonManager = DraftDungeonManager.Instance;

        // Three states are handled: locked shows the pending banner and hides every overlay,
        // unclaimed last-week rewards open the week-end menu, and otherwise both sub-menus are
        // hidden.
        if (draftDungeonManager.IsLocked())
        {
            ZoopAnimation.StartZoop(m_WeekEndPending, true);
            m_WeekEndMenu.gameObject.SetActive(false);
            m_LeaderBoard.gameObject.SetActive(false);
            m_RewardsOverlay.gameObject.SetActive(false);
        }
        else if (draftDungeonManager.IsLastWeeksRewardAvailable())
        {
            ZoopAnimation.StartZoop(m_WeekEndPending, false);
            m_WeekEndMenu.SetUp();
            m_LeaderBoard.gameObject.SetActive(false);
            m_RewardsOverlay.gameObject.SetActive(false);
        }
        else
        {
            ZoopAnimation.StartZoop(m_WeekEndPending, false);
            m_WeekEndMenu.gameObject.SetActive(false);
            m_LeaderBoard.gameObject.SetActive(false);
        }
    }

    public void ButtonPreBattle()
    {
        // The fight button first claims any pending floor reward. A battle can start only when no
        // reward is waiting.
        if (DraftDungeonManager.Instance.IsRewardAvailable())
        {
            ButtonClaimFloorReward();
        }
        else
        {
            ButtonStartBattle();
        }
    }

    public void ButtonStartBattle()
    {
        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.START_BATTLE);

        List<Character> unitsEquipped = new List<Character>(subMenu_HeroPicker.MAX_UNITS);

        // Only add units if we did an inter-battle draft, else empty means choose whatever team you want.
        if (DraftDungeonManager.Instance.IsInitialDraftDone())
        {
            foreach (DungeonUnit u in DraftDungeonManager.Instance.GetUsedCharacters())
            {
                // Dead and discarded draft units are skipped. At most four remaining units are
                // taken, and any extra units are logged and dropped.
                if (u.died || u.discarded)
                {
                    continue;
                }

                if (unitsEquipped.Count >= 4)
                {
                    Debug.LogWarning("menu_DraftDungeon.ButtonStartBattle() More than 4 units equipped " + u.unitID + " " + u.hpPct, null);
                    continue;
                }

                Character c = null;
                // Units are looked up in the current user's collection by ID. Units missing from
                // it are logged and left out, so the team can end up with fewer than four.
                if (BlitzHelper.currentUser.units.TryGetValue(u.unitID, out c))
                {
                    unitsEquipped.Add(c);
                }
                else
                {
                    Debug.LogWarning("menu_DraftDungeon.ButtonStartBattle() Invalid used unit " + u.unitID, null);
                }
            }
        }
        // The manager is told about the battle before the battle scene is launched with the team,
        // the enemy groups and the current floor's map.
        DraftDungeonManager.Instance.StartBattle();

        BattleStart.StartDraftDungeonBattle(unitsEquipped, DraftDungeonManager.Instance.GetEnemyGroups(), DraftDungeonManager.Instance.GetCurrentFloor().mapID);
    }

    public void ButtonLeaderBoard()
    {
        m_LeaderBoard.gameObject.SetActive(true);
        m_LeaderBoard.SetUp(false);
    }
    public void ButtonLastLeaderBoard()
    {
        m_LeaderBoard.gameObject.SetActive(true);
        m_LeaderBoard.SetUp(true);
    }

    public void ButtonReset()
    {
        // After StartOver, the screen is rebuilt at once instead of waiting for a manager
        // callback.
        DraftDungeonManager.Instance.StartOver();

        UpdateMain();
        UpdatePlayers();

        // The reset button is shown and then zoomed out. When that animation ends, DoneResetZoop
        // zooms the fight button in, so the two buttons swap.
        m_FightButton.gameObject.SetActive(false);
        m_ResetButton.gameObject.SetActive(true);
        ZoopAnimation.StartZoop(m_ResetButton.gameObject, false, DoneResetZoop);

        // This sets up a scroll back to the top. Example: at y 600 the delta is -600, and Update
        // then closes it by about 2·dt of the remaining distance each frame.
        m_ScrollDelta = -m_ScrollRect.anchoredPosition.y;
    }

    private void DoneResetZoop()
    {
        ZoopAnimation.StartZoop(m_FightButton.gameObject, true);
    }

    public void ButtonBackToVillage()
    {
        this.CloseMenu();
    }

    public override void OnMenuClose()
    {
        VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_HeroCollection);
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false);
        }
    }

    void Update()
    {
        // The index is range-checked against m_FloorPanels, so a reward index with no matching
        // panel, such as a negative one, only leaves the icon where it was.
        if (m_RewardsOverlay.activeInHierarchy && DraftDungeonManager.Instance.GetFloorRewardsIndex() >= 0 && DraftDungeonManager.Instance.GetFloorRewardsIndex() < m_FloorPanels.Count)
        {
            listItem_DraftDungeonPanel floorPanel = m_FloorPanels[DraftDungeonManager.Instance.GetFloorRewardsIndex()];
            m_RewardsIcon.position = floorPanel.m_RewardIcon.transform.position;
        }

        m_Timer -= Time.deltaTime;
        // Timer texts are refreshed about once a second instead of every frame. The pending-week
        // text is formatted only while its banner is visible.
        if (m_Timer < 0f)
        {
            m_TimerText.text = TimeStringConverter.SecToString(Mathf.FloorToInt(DraftDungeonManager.Instance.GetTimer()), TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
            if (m_WeekEndPending.activeInHierarchy)
            {
                m_WeekEndPendingText.text = string.Format(ScriptLocalization.TXT_UI_DraftDungeon_NewWeekIn, TimeStringConverter.SecToString(Mathf.FloorToInt(DraftDungeonManager.Instance.GetLockedTimer()), TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros));
            }
            m_Timer = 1f;
        }

        if (!Core.Util.Approximately(m_ScrollDelta, 0f))
        {
            // Each frame moves the content by a share of the remaining distance, which gives an
            // ease-out. The Max/Min clamp stops the remaining delta from crossing zero when a
            // large frame time overshoots it.
            float delta = 2f * Time.deltaTime * m_ScrollDelta;
            m_ScrollRect.anchoredPosition += delta * Vector2.up;
            m_ScrollDelta = (m_ScrollDelta > 0f) ? Mathf.Max(m_ScrollDelta - delta, 0f) : Mathf.Min(m_ScrollDelta - delta, 0f);
        }
    }

    void OnEnable()
    {
        // These registrations are paired with the removals in OnDisable, so re-enabling the menu
        // does not register the handlers twice.
        DraftDungeonManager.Instance.AddDungeonChangedAction(OnDungeonUpdate);
        DraftDungeonManager.Instance.AddWeekStateChangedAction(OnWeekStateChanged);
    }

    private void OnApplicationQuit()
    {
        m_Qutting = true;
    }

    void OnDisable()
    {
        // Unity calls OnApplicationQuit before objects are disabled at shutdown, so the flag is
        // already set when quitting.
        if (!m_Qutting)
        {
            DraftDungeonManager.Instance.RemoveDungeonChangedAction(OnDungeonUpdate);
            DraftDungeonManager.Instance.RemoveWeekStateChangedAction(OnWeekStateChanged);
        }
    }

    private void OnDungeonUpdate()
    {
        UpdatePlayers();
        UpdateRankAndRewards();
    }

    private void OnWeekStateChanged()
    {
        // Week-state changes are ignored while disabled. Under a lock only the week state is
        // refreshed, because the floors and players are hidden behind the pending banner.
        if (DraftDungeonManager.Instance.IsDisabled())
        {
            return;
        }

        UpdateWeekState();
        if (!DraftDungeonManager.Instance.IsLocked())
        {
            UpdateMain();
            UpdateRankAndRewards();
            UpdatePlayers();
        }
    }

    /// <summary>
    /// Returns the marker anchor for a floor and battle. A battle index past the floor's anchors
    /// uses the last one, so with three anchors, battle 5 gives index 2. A floor index past the
    /// last panel uses the end anchor of the last floor, which requires at least one floor panel.
    /// </summary>
    private RectTransform GetAnchor(int floorIndex, int battleIndex)
    {
        RectTransform result = null;
        if (floorIndex < m_FloorPanels.Count)
        {
            listItem_DraftDungeonPanel floorPanel = m_FloorPanels[floorIndex];
            int battleIndexTrim = Mathf.Min(battleIndex, floorPanel.m_PlayerPanelAnchors.Length - 1);
            result = floorPanel.m_PlayerPanelAnchors[battleIndexTrim];
        }
        else
        {
            result = m_FloorPanels[m_FloorPanels.Count - 1].m_PlayerEndAnchor;
        }
        return result;
    }

    private void UpdatePlayers()
    {
        DraftDungeonManager draftDungeonManager = DraftDungeonManager.Instance;

        foreach (DraftDungeonPlayerPanel p in m_PlayerPanels)
        {
            if (p != null)
            {
                Destroy(p.gameObject);
            }
        }
        m_PlayerPanels.Clear();

        List<DraftDungeonManager.RankList> rankings = draftDungeonManager.GetRanks();
        bool localShown = false;
        for (int i = 0; i < rankings.Count; ++i)
        {
            DraftDungeonManager.RankList rankData = rankings[i];

            // Entries with no score have no place on the map and get no marker.
            if (rankData.m_Score <= 0)
            {
                continue;
            }

            DraftDungeonPlayerPanel panel = Instantiate<DraftDungeonPlayerPanel>(m_SourcePlayerPanel);
            panel.gameObject.SetActive(true);
            panel.transform.SetParent(m_SourcePlayerPanel.transform.parent, false);

            // The local and best markers are found by matching scores, not player identity. Every
            // entry whose score equals the current or high score is flagged.
            bool isLocal = draftDungeonManager.GetCurrentScore() == rankData.m_Score;
            bool isBest = draftDungeonManager.GetHighScore() == rankData.m_Score;

            if (isLocal)
            {
                localShown = true;
            }

            panel.Initialize(rankData.m_Rank, isLocal, isBest, rankData.m_Players, GetAnchor(rankData.m_FloorIndex, rankData.m_BattleIndex), m_LeaderBoard);
            m_PlayerPanels.Add(panel);
        }

        // If no ranked entry matched the local score, a local marker is added by itself. It goes
        // on the floor's start anchor when the score is zero, and otherwise on the current
        // battle's anchor. A battle index beyond the anchors shows no marker.
        if (!localShown && draftDungeonManager.GetFloorIndex() < m_FloorPanels.Count)
        {
            listItem_DraftDungeonPanel floorPanel = m_FloorPanels[draftDungeonManager.GetFloorIndex()];
            if (draftDungeonManager.GetBattleIndex() < floorPanel.m_PlayerPanelAnchors.Length)
            {
                DraftDungeonPlayerPanel panel = Instantiate<DraftDungeonPlayerPanel>(m_SourcePlayerPanel);
                panel.gameObject.SetActive(true);
                panel.transform.SetParent(m_SourcePlayerPanel.transform.parent, false);

                panel.Initialize(draftDungeonManager.GetCurrentScore() == 0 ? floorPanel.m_PlayerStartAnchor : floorPanel.m_PlayerPanelAnchors[draftDungeonManager.GetBattleIndex()], m_LeaderBoard);
                m_PlayerPanels.Add(panel);
            }
        }
    }

    private void UpdateRankAndRewards()
    {
        DraftDungeonManager draftDungeonManager = DraftDungeonManager.Instance;

        foreach (listItem_DailyQuestReward p in m_RewardPanels)
        {
            Destroy(p.gameObject);
        }
        m_RewardPanels.Clear();

        // A high score of zero or less means no rank and no reward panels. The old panels were
        // already cleared above.
        if (draftDungeonManager.GetHighScore() <= 0)
        {
            m_RankText.text = "-";
            m_NoRewardsText.gameObject.SetActive(true);

            return;
        }

        m_RankText.text = draftDungeonManager.GetCurrentRank().ToString();

        m_NoRewardsText.gameObject.SetActive(false);

        GSDraftDungeonWeeklyReward weeklyRewards = draftDungeonManager.GetCurrentWeeklyRewards();
        if (weeklyRewards != null)
        {
            // Coins and crowns always get a panel, even when the amount is zero. They are passed
            // currency types 2 and 1.
            AddCurrencyPanel(m_SourceRewardPanel, m_RewardPanels, weeklyRewards.coins, 2);
            AddCurrencyPanel(m_SourceRewardPanel, m_RewardPanels, weeklyRewards.crowns, 1);

            // The reward item is expanded into its component items, and one panel is shown per
            // distinct ID with its total count. Example: a flattened list A, A, B gives panels A
            // x2 and B x1.
            List<GSItem> gsItems = DB.CraftingDB.FlattenItem(weeklyRewards.itemID);
            Dictionary<int, int> gsItemCounts = DB.ItemDB.ItemCounts(gsItems);
            HashSet<int> shownItemIDs = new HashSet<int>();
            foreach (GSItem gsItem in gsItems)
            {
                if (!shownItemIDs.Add(gsItem.ID))
                {
                    continue;
                }
                AddItemPanel(m_SourceRewardPanel, m_RewardPanels, gsItem, gsItemCounts[gsItem.ID]);
            }
        }
    }

    /// <summary>
    /// Shared helper. It clones the template next to it, labels the count as "x" plus the amount,
    /// builds the title from the type (for example "currency2"), and adds the clone to the caller's
    /// list so the caller can destroy it later.
    /// </summary>
    public static listItem_DailyQuestReward AddCurrencyPanel(listItem_DailyQuestReward sourcePanel, List<listItem_DailyQuestReward> panelList, int amount, int currencyType)
    {
        listItem_DailyQuestReward reward = Instantiate<listItem_DailyQuestReward>(sourcePanel);
        reward.transform.SetParent(sourcePanel.transform.parent, false);
        reward.gameObject.SetActive(true);
        string spriteImageName = UI.Util.GetCurrencyIconPath(currencyType);
        string count = string.Format("x{0}", amount);
        string title = "currency" + currencyType;
        reward.Setup(spriteImageName, count, title);
        panelList.Add(reward);

        return reward;
    }

    public static listItem_DailyQuestReward AddItemPanel(listItem_DailyQuestReward sourcePanel, List<listItem_DailyQuestReward> panelList, GSItem rewardItem, int count)
    {
        // Items with no image get no panel and return null. Callers must allow for a null result
        // and for a list that did not grow.
        if (Core.Str.IsEmpty(rewardItem.img))
        {
            return null;
        }

        listItem_DailyQuestReward reward = Instantiate<listItem_DailyQuestReward>(sourcePanel);
        reward.transform.SetParent(sourcePanel.transform.parent, false);
        reward.gameObject.SetActive(true);
        string spriteImageName = DB.ItemDB.LoadSpriteImageName(rewardItem.ID, false);
        string countStr = string.Format("x{0}", count);
        string nameStr = rewardItem.localizedDisplayName;
        string descriptionStr = rewardItem.localizedDisplayDescription;
        string imageKey = rewardItem.img;
        reward.Setup(spriteImageName, countStr, nameStr, descriptionStr, imageKey);
        panelList.Add(reward);
        return reward;
    }

    /// <summary>
    /// Runs whether the claim succeeded, failed or showed nothing. It hides the spinner and the
    /// overlay, then shows the claimed icon on every floor below the current floor index.
    /// </summary>
    private void FloorRewardsDone()
    {
        LoadingManager.Instance.HideSmallLoad();
        m_RewardsOverlay.SetActive(false);

        for (int i=0; i<DraftDungeonManager.Instance.GetFloorIndex() && i < m_FloorPanels.Count; ++i)
        {
            ZoopAnimation.ForceZoop(m_FloorPanels[i].m_ClaimedIcon.gameObject, true);
        }
    }

    public void ButtonClaimFloorReward()
    {
        // A non-null result means a claim request is in progress, and the spinner stays up until
        // OnRewardClaimed runs. A null result means there was nothing to claim.
        if (DraftDungeonManager.Instance.ClaimFloorReward(OnRewardClaimed) != null)
        {
            LoadingManager.Instance.ShowSmallLoad(0.6f, null, -1f);
        }
        else
        {
            FloorRewardsDone();
            Debug.LogError("menu_DraftDungeon.ButtonClaimFloorReward() No rewards for floor");
        }
    }

    private void OnRewardClaimed(ServerObjects.ServerObj_Response response)
    {
        // The reward sequence opens only if the response added currency or items. Otherwise the
        // overlay is closed with nothing to show.
        if ((response.curAdded != null && response.curAdded.Length > 0) || (response.itemsAdded != null && response.itemsAdded.Length > 0))
        {
            // The response is held until the menu-open callback delivers the screen, because
            // OpenMenu does not pass it along.
            m_Reward = response;

            VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, StartRewardSequence);
        }
        else
        {
            FloorRewardsDone();
            Debug.LogError("menu_DraftDungeon.OnRewardClaimed() Server did not give weekly rewards");
        }
    }

    private void StartRewardSequence(RewardSequenceScreen rewardSequenceScreen)
    {
        rewardSequenceScreen.Setup(m_Reward, RewardSequenceScreen.GetSkinForPvpTier(DraftDungeonManager.Instance.GetPvPTier()), EndRewardSequence);
        // The stored response is cleared once it has been handed over, so a later claim cannot
        // replay it.
        m_Reward = null;
    }

    void EndRewardSequence()
    {
        FloorRewardsDone();
    }

    public void ButtonHeroesAvailableToolTip()
    {
        // The tooltip gets the same text, rich-text size and colour tags included, that the count
        // label shows.
        m_HeroesAvailableToolTip.Initialize(m_HeroesAvailableText.text);
    }

    // Test only
    public void ButtonEndWeekTest()
    {
        DraftDungeonManager.Instance.SetEndTime(30);
    }
}
