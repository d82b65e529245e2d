/*
 * Drives the end-of-season results screen, which has a brawl tab and a world tab, each showing a
 * rank, points, a top-players list and a reward chest. Setup takes the server response once,
 * stores both rankings and calls SetupState for each ranking present. The brawl state is set up
 * last, so it is shown first when both exist. Collecting plays the chest despawn, gets a reward
 * response and opens the reward sequence screen. For brawl that response is the stored one; for
 * world it comes from a server claim. When that screen closes, OnRewardSequenceClosed switches to
 * the other tab if it is ranked and not yet collected, and otherwise closes the menu.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class subMenu_SeasonsLeaderboard : SubMenu, IGameMenu
{
    [Header("Tabs")]
    [SerializeField] private RectTransform m_ActiveTabParent;
    [SerializeField] private RectTransform m_InactiveTabParent;
    [SerializeField] private GameObject m_BrawlTab;
    [SerializeField] private Image m_BrawlTabImage;
    [SerializeField] private GameObject m_WorldTab;
    [SerializeField] private Image m_WorldTabImage;

    [Header("Ranking")]
    [SerializeField] private Text m_BannerText;
    [SerializeField] private Text m_RankTitleText;
    [SerializeField] private Text m_RankValueText;
    [SerializeField] private GameObject m_GoldOverlay;
    [SerializeField] private Text m_PointsTitleText;
    [SerializeField] private SpriteSwapper m_PointsImage;
    [SerializeField] private Text m_PointsValueText;
    [SerializeField] private Button m_CollectRewardsButton;
    
    [Header("Animation")]
    [SerializeField] private UIAnimationSequence m_ChestSpawnSequence;
    [SerializeField] private UIAnimationSequence m_ChestDespawnSequence;

    [Header("Leaderboards")]
    [SerializeField] private Button m_ViewLeaderboardsButton;
    [SerializeField] private GameObject m_LeaderboardItemPrefab;
    [SerializeField] private RectTransform m_LeaderboardItemParent;
    [SerializeField] private int m_MaxLeaderboardItems = 4;

    /// <summary>
    /// Holds BRAWL_STATE or WORLD_STATE once a tab has been set up; while it is empty, Setup still
    /// accepts a response.
    /// </summary>
    private string m_State;
    private ServerObjects.LeaderboardRanking m_BrawlRanking;
    private ServerObjects.LeaderboardRanking m_WorldRanking;
    /// <summary>
    /// The response passed to Setup; it also supplies the season ID and the ended brawl's tier and
    /// users.
    /// </summary>
    private ServerObjects.ServerObj_Response m_BrawlLeaderboardResponse;
    /// <summary>
    /// Cached world top-players list, so going back to the world tab reuses it instead of asking
    /// the server again.
    /// </summary>
    private ServerObjects.ServerObj_Response m_WorldLeaderboardResponse;
    private ServerObjects.ServerObj_Response m_CollectRewardResponse;
    /// <summary>
    /// Record which tab's reward has been taken, so OnRewardSequenceClosed does not offer that tab
    /// again.
    /// </summary>
    private bool m_WorldRewardCollected;
    private bool m_BrawlRewardCollected;

    private ServerObjects.ServerObj_Response m_BrawlRewards;
    private ServerObjects.ServerObj_Response m_WorldRewards;

    private bool m_ChestIsDespawned;
    /// <summary>
    /// While set, the collect and view-leaderboards buttons do nothing, until the reward screen
    /// closes or the claim fails.
    /// </summary>
    private bool m_InCollectSequence;

    private const string BRAWL_STATE = "brawl";
    private const string WORLD_STATE = "world";

    /// <summary>
    /// World trophies, taken from the world ranking's Points in Setup and shown as the world tab's
    /// points.
    /// </summary>
    private int m_Trophies = 0;

    /// <summary>
    /// Listeners are added once here, so repeated Setup calls do not add more handlers.
    /// </summary>
    private void Awake()
    {
        m_CollectRewardsButton.onClick.AddListener( OnCollectRewardsButtonClicked );
        m_ViewLeaderboardsButton.onClick.AddListener( OnViewLeaderboardsButtonClicked );
    }

    public void Setup(ServerObjects.ServerObj_Response resp)
    {
        // Only the first response that has a season is used; once SetupState has set m_State,
        // later calls return at once.
        if (resp.season == null || !string.IsNullOrEmpty(m_State))
        {
            return;
        }

        m_BrawlLeaderboardResponse = resp;
        m_BrawlRanking = resp.rank_info;
        m_WorldRanking = resp.season.RankInfo;

        if (m_WorldRanking != null)
        {
            // World Brawl: Trophies are the rank, which we store in Points on the game
            // The leaderboard uses raw Points for WorldBrawl, so we have to use the Trophies and Rank property
            m_Trophies = m_WorldRanking.Points;
            m_PointsValueText.text = m_Trophies.ToString();
            SetupState(WORLD_STATE);
        }

        // Set up after the world state, so the brawl tab ends up active when both rankings exist;
        // the world leaderboard request started above still caches its reply for later.
        if (m_BrawlRanking != null)
        {
            SetupState(BRAWL_STATE);
        }
        
        gameObject.SetActive(true);
    }

    private void SetupState(string state)
    {
        m_State = state;
        // World results use the PVP chest skin; brawl results take the skin from the ended brawl's
        // tier.
        RewardSequenceScreen.Skintype skinType = RewardSequenceScreen.Skintype.PVP;
        if (state == BRAWL_STATE)
        {
            skinType = RewardSequenceScreen.GetSkinForPvpTier(m_BrawlLeaderboardResponse.endedBrawl.tier);
        }
        m_ChestSpawnSequence.SetSpineSkin(0, skinType.ToString());
        m_ChestSpawnSequence.Play();

        SetUpTabs();

        if (m_State == BRAWL_STATE)
        {
            m_BannerText.text = LocUtil.Localize( "TXT_UI_ArenaSeason_BrawlResults" );
            m_GoldOverlay.SetActive(false);
            SetUpRanking(m_BrawlRanking, true);

            if (m_BrawlLeaderboardResponse != null)
            {
                SetUpBrawlLeaderboards();
            }
        }
        else if (m_State == WORLD_STATE)
        {
            m_BannerText.text = LocUtil.Localize( "TXT_UI_ArenaSeason_SeasonResults" );
            m_GoldOverlay.SetActive(true);
            SetUpRanking(m_WorldRanking, false);

            if (m_WorldLeaderboardResponse != null)
            {
                SetUpWorldLeaderboards();
            }
            else
            {
                // The reply arrives later through OnWorldLeaderboardReceived, which builds the
                // list only if the world tab is still the active one.
                GetWorldLeaderboard();
            }
        }
        else
        {
            Debug.LogWarningFormat("Received invalid state for setup: {0}", m_State);
        }
    }

    /// <summary>
    /// The brawl tab shows only when a brawl ranking exists. The active tab is moved under
    /// m_ActiveTabParent and drawn white, and the other tab goes under m_InactiveTabParent and is
    /// greyed.
    /// </summary>
    private void SetUpTabs()
    {
        m_BrawlTab.SetActive(m_BrawlRanking != null);
        m_WorldTab.SetActive(true);

        if (m_State == BRAWL_STATE)
        {
            m_BrawlTab.transform.SetParent(m_ActiveTabParent, true);
            m_WorldTab.transform.SetParent(m_InactiveTabParent, true);
            m_BrawlTabImage.color = Color.white;
            m_WorldTabImage.color = Color.grey;
        }
        else if (m_State == WORLD_STATE)
        {
            m_WorldTab.transform.SetParent(m_ActiveTabParent, true);
            m_BrawlTab.transform.SetParent(m_InactiveTabParent, true);
            m_WorldTabImage.color = Color.white;
            m_BrawlTabImage.color = Color.grey;
        }
    }

    private void SetUpRanking(ServerObjects.LeaderboardRanking ranking, bool isBrawl)
    {
        if (ranking == null)
        {
            return;
        }
        // Set Rank
        string title = isBrawl ? "TXT_UI_Pvp_YourRank" : "TXT_UI_ArenaSeason_BrawlRank";
        string banner = isBrawl ? "TXT_UI_ArenaSeason_BrawlRecord" : "TXT_UI_ArenaSeason_SeasonRecord";
        m_RankTitleText.text = LocUtil.Localize( title );
        m_RankValueText.text = ranking.Rank.ToString();
        // On the world tab, the points text shows m_Trophies rather than the ranking's Points.
        m_PointsValueText.text = isBrawl ? ranking.Points.ToString() : m_Trophies.ToString();
    }

    private void SetUpBrawlLeaderboards()
    {
        // With no users the old rows stay as they were, because the list is cleared only when
        // there is data to replace it.
        if (m_BrawlLeaderboardResponse != null &&
            m_BrawlLeaderboardResponse.endedBrawl != null &&
            m_BrawlLeaderboardResponse.endedBrawl.users != null &&
            m_BrawlLeaderboardResponse.endedBrawl.users.Count > 0)
        {
            ClearLeaderboard();

            // Sorts the stored list in place by ascending rank and shows the first
            // m_MaxLeaderboardItems; for example, 10 users with the default of 4 shows ranks 1 to
            // 4.
            m_BrawlLeaderboardResponse.endedBrawl.users.Sort((x, y) => { return x.rank.CompareTo(y.rank); });
            for (int i = 0, maxCount = Mathf.Min(m_MaxLeaderboardItems, m_BrawlLeaderboardResponse.endedBrawl.users.Count); i < maxCount; i++)
            {
                GameObject listItemGO = Instantiate(m_LeaderboardItemPrefab);
                listItemGO.transform.SetParent(m_LeaderboardItemParent, false);
                listItem_SeasonsLeaderboard listItem = listItemGO.GetComponent<listItem_SeasonsLeaderboard>();
                SeasonRankedItemData data = new SeasonRankedItemData();
                data.user = m_BrawlLeaderboardResponse.endedBrawl.users[i];
                listItem.Setup(data);
            }
        }
    }

    private void SetUpWorldLeaderboards()
    {
        if (m_WorldLeaderboardResponse != null && m_WorldLeaderboardResponse.leaderboardUsers != null && m_WorldLeaderboardResponse.leaderboardUsers.Count > 0)
        {
            ClearLeaderboard();

            m_WorldLeaderboardResponse.leaderboardUsers.Sort((x, y) => { return x.user.rank.CompareTo(y.user.rank); });
            for (int i = 0, maxCount = Mathf.Min(m_MaxLeaderboardItems, m_WorldLeaderboardResponse.leaderboardUsers.Count); i < maxCount; i++)
            {
                GameObject listItemGO = Instantiate(m_LeaderboardItemPrefab);
                listItemGO.transform.SetParent(m_LeaderboardItemParent, false);
                listItem_SeasonsLeaderboard listItem = listItemGO.GetComponent<listItem_SeasonsLeaderboard>();
                SeasonRankedItemData data = new SeasonRankedItemData();
                data.user = m_WorldLeaderboardResponse.leaderboardUsers[i].user;
                listItem.Setup(data);
            }
        }
    }

    private void ClearLeaderboard()
    {
        // Destroying children inside this loop works because Unity destroys objects at the end of
        // the frame; the prefab is skipped if it is itself a child of the parent.
        foreach (Transform child in m_LeaderboardItemParent)
        {
            GameObject go = child.gameObject;
            if (go != m_LeaderboardItemPrefab)
            {
                Destroy(child.gameObject);
            }
        }
    }

    private void GetBrawlLeaderboard()
    {
        ServerManager.Instance.SendMSG_pvpGetBrawl( OnBrawlLeaderboardReceived);
    }

    private void GetWorldLeaderboard()
    {
        ServerManager.Instance.SendMSG_getBigBrawlRankings( m_BrawlLeaderboardResponse.season.ID, 0, 5, OnWorldLeaderboardReceived );
    }

    private void OnBrawlLeaderboardReceived(ServerObjects.ServerObj_Response response)
    {
        if (response != null && response.success)
        {
            m_BrawlLeaderboardResponse = response;
            if (m_State == BRAWL_STATE)
            {
                SetUpBrawlLeaderboards();
            }
        }
    }

    /// <summary>
    /// Failed replies and replies without users are ignored, leaving any cached list in place.
    /// </summary>
    private void OnWorldLeaderboardReceived(ServerObjects.ServerObj_Response response)
    {
        if (response != null && response.success && response.leaderboardUsers != null)
        {
            m_WorldLeaderboardResponse = response;
            if (m_State == WORLD_STATE)
            {
                SetUpWorldLeaderboards();
            }
        }
    }

    public void OnCollectRewardsButtonClicked()
    {
        if (!m_InCollectSequence)
        {
            if (m_State == BRAWL_STATE)
            {
                CollectBrawlRewards();
            }
            else if (m_State == WORLD_STATE)
            {
                CollectWorldRewards();
                // BrawlManager is told right after the claim is sent, before the server's reply
                // arrives.
                BrawlManager.Instance.OnSeasonRewardsCollected();
            }
        }
    }

    public void OnViewLeaderboardsButtonClicked()
    {
        if (!m_InCollectSequence)
        {
            VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_PvpLeaderboard, delegate(menu_PvpLeaderboard menu)
            {
                // The season ID comes from the stored brawl response, which Setup only accepts
                // when it has a season.
                menu.Setup(null, m_State, m_BrawlLeaderboardResponse.season.ID);
            });
        }
    }

    /// <summary>
    /// Brawl rewards need no server call: the stored brawl response itself is passed on as the
    /// reward response, so it must have success set for the reward screen to open.
    /// </summary>
    private void CollectBrawlRewards()
    {
        m_InCollectSequence = true;
        m_ChestDespawnSequence.Play();
        m_ChestIsDespawned = false;

        m_ChestIsDespawned = true;
        m_BrawlRewardCollected = true;
        OnRewardReceived(m_BrawlLeaderboardResponse);
    }

    private void CollectWorldRewards()
    {
        m_InCollectSequence = true;
        m_ChestDespawnSequence.Play();
        m_ChestIsDespawned = false;

        m_ChestIsDespawned = true;
        m_WorldRewardCollected = true;
        // If the claim fails or the response is null, the reward screen does not open and the
        // collect sequence is cleared so the claim can be tried again.
        ServerManager.Instance.SendMSG_claimBigBrawlRewards(OnRewardReceived);
    }

    private void OnRewardReceived(ServerObjects.ServerObj_Response response)
    {
        // On success the response is kept for OpenRewardSequence; both collect paths set
        // m_ChestIsDespawned before this runs, so the screen opens straight away.
        if (response != null && response.success)
        {
            m_CollectRewardResponse = response;
            if (m_ChestIsDespawned)
            {
                OpenRewardSequence();
            }
        }
        else
        {
            m_ChestIsDespawned = false;
            m_InCollectSequence = false;
            if (m_State == WORLD_STATE)
            {
                m_WorldRewardCollected = false;
            }
        }
    }

    private void OpenRewardSequence()
    {
        // Picks the chest skin by the same rule as SetupState, so the reward screen matches the
        // chest that was shown.
        RewardSequenceScreen.Skintype skinType = RewardSequenceScreen.Skintype.PVP;
        if (m_State == BRAWL_STATE)
        {
            skinType = RewardSequenceScreen.GetSkinForPvpTier(m_BrawlLeaderboardResponse.endedBrawl.tier);
        }
        
        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, delegate( RewardSequenceScreen menu )
            {
                menu.Setup(m_CollectRewardResponse, skinType, OnRewardSequenceClosed);
            });
    }

    /// <summary>
    /// Clears the collect flags, then moves to the other tab if that tab is ranked and its reward
    /// has not been taken. For example, after brawl rewards, a ranked world season with
    /// m_WorldRewardCollected false switches to the world tab; otherwise the menu closes.
    /// </summary>
    private void OnRewardSequenceClosed()
    {
        m_ChestIsDespawned = false;
        m_InCollectSequence = false;

        if (m_State == WORLD_STATE && m_BrawlRanking != null && m_BrawlRanking.IsRanked && !m_BrawlRewardCollected)
        {
            SetupState(BRAWL_STATE);
        }
        else if (m_State == BRAWL_STATE && m_WorldRanking != null && m_WorldRanking.IsRanked && !m_WorldRewardCollected)
        {
            SetupState(WORLD_STATE);
        }
        else
        {
            CloseMenu();
        }
    }
    #region SubMenu overrides
    public override void ChangeTopConfig()
    {
        // Top bar visibility is set only when a VillageManager instance exists.
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible( false, true, true, true, true, true, true, false, false, false );
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();
    }
    #endregion
}
