/*
 * Menu that hands out a leaderboard event's end rewards, personal and guild, one at a time. Setup
 * picks the guild view first when the guild is ranked and hasn't collected, otherwise the personal
 * view, and requests each uncollected leaderboard from the server. Replies are cached and shown
 * once their view is active. Collecting plays a chest despawn animation while the claim is sent,
 * and the reward sequence screen opens only after the animation has finished and a successful
 * reply has arrived. When that screen closes, the menu switches to the other view if it still has
 * a reward, or closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class Menu_LeaderboardEventRewards : GameMenu, IGameMenu
{
    /// <summary>
    /// Upper bound on the leaderboard rows listed per view.
    /// </summary>
    [SerializeField] private int m_MaxLeaderboardItems = 4;

    [Header("Tabs")]
    [SerializeField] private RectTransform m_ActiveTabParent = null;
    [SerializeField] private RectTransform m_InactiveTabParent = null;
    [SerializeField] private GameObject m_GuildsTab = null;
    [SerializeField] private Image m_GuildsTabImage = null;
    [SerializeField] private GameObject m_PersonalTab = null;
    [SerializeField] private Image m_PersonalTabImage = null;

    [Header("Ranking")]
    [SerializeField] private Text m_BannerText = null;
    [SerializeField] private Text m_RankTitleText = null;
    [SerializeField] private Text m_RankValueText = null;
    [SerializeField] private Text m_PointsTitleText = null;
    [SerializeField] private SpriteSwapper m_PointsImage = null;
    [SerializeField] private Text m_PointsValueText = null;
    [SerializeField] private Button m_CollectRewardsButton = null;

    [Header("Animation")]
    [SerializeField] private UIAnimationSequence m_ChestSpawnSequence = null;
    [SerializeField] private UIAnimationSequence m_ChestDespawnSequence = null;

    [Header("Leaderboards")]
    [SerializeField] private Button m_ViewLeaderboardsButton = null;
    [SerializeField] private GameObject m_LeaderboardItemPrefab = null;
    [SerializeField] private RectTransform m_LeaderboardItemParent = null;


    /// <summary>
    /// Holds PERSONAL_STATE or GUILD_STATE and selects which ranking, leaderboard and collect
    /// request are used. It stays null when neither ranking is both ranked and uncollected.
    /// </summary>
    private string m_State;

    private ISchedulable m_LinkedEvent;
    private LeaderboardEvent m_LeaderboardEvent;
    private ServerObjects.LeaderboardRanking m_PersonalRanking;
    private ServerObjects.LeaderboardRanking m_GuildRanking;
    private ServerObjects.ServerObj_Response m_PersonalLeaderboardResponse;
    private ServerObjects.ServerObj_Response m_GuildLeaderboardResponse;
    private ServerObjects.ServerObj_Response m_CollectRewardResponse;

    /// <summary>
    /// Together with m_CollectRewardResponse, this forms a two-way handshake: whichever of
    /// OnChestDespawned and OnRewardReceived comes second opens the reward sequence.
    /// </summary>
    private bool m_ChestIsDespawned;
    /// <summary>
    /// Blocks the collect and view-leaderboards buttons from the first collect click until the
    /// reward sequence closes.
    /// </summary>
    private bool m_InCollectSequence;

    private const string PERSONAL_STATE = "personal";
    private const string GUILD_STATE = "guild";


    private void Awake()
    {
        m_CollectRewardsButton.onClick.AddListener(OnCollectRewardsButtonClicked);
        m_ViewLeaderboardsButton.onClick.AddListener(OnViewLeaderboardsButtonClicked);
    }

    public void Setup(ISchedulable linkedEvent, LeaderboardEvent leaderboardEvent, ServerObjects.LeaderboardRanking userRanking, ServerObjects.LeaderboardRanking guildRanking)
    {
        m_LinkedEvent = linkedEvent;
        m_LeaderboardEvent = leaderboardEvent;
        m_PersonalRanking = userRanking;
        m_GuildRanking = guildRanking;

        // Both leaderboards may be requested. When both rankings are uncollected, the guild view
        // is set up here and the personal one waits until the guild reward is collected.
        if (m_GuildRanking.IsRanked && !m_GuildRanking.Collected)
        {
            SetupState(GUILD_STATE);
            GetGuildLeaderboard();
        }

        if (m_PersonalRanking.IsRanked && !m_PersonalRanking.Collected)
        {
            if (!m_GuildRanking.IsRanked || (m_GuildRanking.IsRanked && m_GuildRanking.Collected))
            {
                SetupState(PERSONAL_STATE);
            }

            GetUserLeaderboard();
        }
    }

    /// <summary>
    /// Signals that the despawn animation has finished. If the claim reply is already in, the
    /// reward sequence opens now; otherwise OnRewardReceived opens it.
    /// </summary>
    public void OnChestDespawned()
    {
        m_ChestIsDespawned = true;

        if (m_CollectRewardResponse != null)
        {
            OpenRewardSequence();
        }
    }


    private void SetupState(string state)
    {
        m_State = state;

        // The chest animation takes the event's chest skin and replays on every view switch.
        m_ChestSpawnSequence.SetSpineSkin(0, m_LeaderboardEvent.rewardChestSkin.ToString());
	    m_ChestSpawnSequence.Play();

        SetupTabs();

        if (m_State == PERSONAL_STATE)
        {
            m_BannerText.text = LocUtil.Localize("TXT_UI_TournamentEvent_YourResults");
            SetupRanking(m_PersonalRanking, true);
            // The leaderboard is filled here only if the server reply has already arrived.
            // Otherwise the received callback fills it when the state matches.
            if (m_PersonalLeaderboardResponse != null)
            {
                SetupPersonalLeaderboards();
            }
        }
        else if (m_State == GUILD_STATE)
        {
            m_BannerText.text = LocUtil.Localize("TXT_UI_TournamentEvent_GuildResults");
            SetupRanking(m_GuildRanking, false);
            if (m_GuildLeaderboardResponse != null)
            {
                SetupGuildLeaderboards();
            }
        }
        else
        {
            Debug.LogWarningFormat("Received invalid state for setup: {0}", m_State);
        }
    }

    private void SetupTabs()
    {
        // A tab is shown only for a ranked board. The active tab moves under the active parent,
        // keeping its world position, and is tinted white; the other is greyed.
        m_PersonalTab.SetActive(m_PersonalRanking.IsRanked);
        m_GuildsTab.SetActive(m_GuildRanking.IsRanked);

        if (m_State == PERSONAL_STATE)
        {
            m_PersonalTab.transform.SetParent(m_ActiveTabParent, true);
            m_GuildsTab.transform.SetParent(m_InactiveTabParent, true);

            m_PersonalTabImage.color = Color.white;
            m_GuildsTabImage.color = Color.grey;
        }
        else if (m_State == GUILD_STATE)
        {
            m_GuildsTab.transform.SetParent(m_ActiveTabParent, true);
            m_PersonalTab.transform.SetParent(m_InactiveTabParent, true);
            
            m_GuildsTabImage.color = Color.white;
            m_PersonalTabImage.color = Color.grey;
        }
    }

    private void SetupRanking(ServerObjects.LeaderboardRanking ranking, bool isUser)
    {
        string rankTitle = isUser ? "TXT_UI_Pvp_YourRank" : "TXT_UI_TournamentEvent_GuildRank";
        string pointsTitle = isUser ? "TXT_UI_Leaderboard_YourRecord" : "TXT_UI_Leaderboard_GuildRecord";

        m_RankTitleText.text = LocUtil.Localize(rankTitle);
        m_RankValueText.text = ranking.Rank.ToString();

        m_PointsTitleText.text = LocUtil.Localize(pointsTitle);
        m_PointsValueText.text = ranking.Points.ToString();

        m_PointsImage.SetSprite(m_LeaderboardEvent.pointsImage, false);
    }

    private void SetupPersonalLeaderboards()
    {
        if (m_PersonalLeaderboardResponse != null && m_PersonalLeaderboardResponse.users != null && m_PersonalLeaderboardResponse.users.Count > 0)
        {
	        ClearLeaderboard();

	        // Rows are sorted in place by ascending rank, and at most m_MaxLeaderboardItems are
	        // created. With the default of 4 and 10 users, ranks 1 to 4 are listed.
	        m_PersonalLeaderboardResponse.users.Sort((ServerObjects.LeaderboardUser x, ServerObjects.LeaderboardUser y) => { return x.rank.CompareTo(y.rank); });

	        int userCount = Mathf.Min(m_MaxLeaderboardItems, m_PersonalLeaderboardResponse.users.Count);
	        for (int i = 0; i < userCount; ++i)
	        {
                GameObject item = Instantiate(m_LeaderboardItemPrefab);
                item.transform.SetParent(m_LeaderboardItemParent, false);

				listItem_EventLeaderboard eventLeaderboardItem = item.GetComponent<listItem_EventLeaderboard>();

				EventRankedItemData data = new EventRankedItemData();
				data.user = m_PersonalLeaderboardResponse.users[i];
				data.eventID = m_LeaderboardEvent.id;
				data.showRewards = false;

				eventLeaderboardItem.Setup(data);
            }
        }
    }

    private void SetupGuildLeaderboards()
    {
        if (m_GuildLeaderboardResponse != null && m_GuildLeaderboardResponse.guilds != null && m_GuildLeaderboardResponse.guilds.Count > 0)
        {
        	m_GuildLeaderboardResponse.guilds.Sort((ServerObjects.LeaderboardGuild x, ServerObjects.LeaderboardGuild y) => { return x.rank.CompareTo(y.rank); });

        	int guildCount = Mathf.Min(m_MaxLeaderboardItems, m_GuildLeaderboardResponse.guilds.Count);
            for (int i = 0; i < guildCount; ++i)
            {
                GameObject item = Instantiate(m_LeaderboardItemPrefab);
                item.transform.SetParent(m_LeaderboardItemParent, false);

				listItem_EventLeaderboard eventLeaderboardItem = item.GetComponent<listItem_EventLeaderboard>();

				EventRankedItemData data = new EventRankedItemData();
				data.guild = m_GuildLeaderboardResponse.guilds[i];
				data.eventID = m_LeaderboardEvent.id;
				data.showRewards = false;

				eventLeaderboardItem.Setup(data);
            }
        }
    }

    private void ClearLeaderboard()
    {
        foreach (Transform item in m_LeaderboardItemParent)
        {
            Destroy(item.gameObject);
        }
    }
    

    private void GetGuildLeaderboard()
    {
        ServerManager.Instance.SendMSG_GetEventGuildLeaderboard(m_LeaderboardEvent.id, 0, OnGuildLeaderboardReceived);
    }

    private void GetUserLeaderboard()
    {
        ServerManager.Instance.SendMSG_GetEventPlayerLeaderboard(m_LeaderboardEvent.id, 0, OnUserLeaderboardReceived);
    }


    /// <summary>
    /// Failed or null replies are ignored. A successful reply is cached and drawn only if its view
    /// is active, so a reply for the other view waits for SetupState.
    /// </summary>
    private void OnGuildLeaderboardReceived(ServerObjects.ServerObj_Response response)
    {
        if (response != null && response.success == true)
        {
            m_GuildLeaderboardResponse = response;
            if (m_State == GUILD_STATE)
            {
                SetupGuildLeaderboards();
            }
        }
    }

    private void OnUserLeaderboardReceived(ServerObjects.ServerObj_Response response)
    {
        if (response != null && response.success == true)
        {
            m_PersonalLeaderboardResponse = response;
            if (m_State == PERSONAL_STATE)
            {
                SetupPersonalLeaderboards();
            }
        }
    }

    private void OnCollectRewardsButtonClicked()
    {
        // Ignored while a collect sequence is running, so a second click can't send a second
        // claim.
        if (!m_InCollectSequence)
        {
            if (m_State == PERSONAL_STATE)
            {
                CollectPersonalRewards();
            }
            else if (m_State == GUILD_STATE)
            {
                CollectGuildRewards();
            }
        }
    }

    private void OnViewLeaderboardsButtonClicked()
    {
        if (!m_InCollectSequence)
        {
            // Opens the event leaderboard menu for the linked event with the current view's state
            // string.
            VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, (menu_PvpLeaderboard menu) => 
            {
                menu.Setup(m_LinkedEvent, m_State, 0);
            });
        }
    }


    private void CollectPersonalRewards()
    {
        m_InCollectSequence = true;
        m_ChestDespawnSequence.Play();
        // Reset here so that the reward sequence waits for this despawn's OnChestDespawned.
        m_ChestIsDespawned = false;

        // The ranking is marked collected locally before the server replies;
        // OnRewardSequenceClosed checks this when choosing the next view.
        m_PersonalRanking.SetCollected();
        ServerManager.Instance.SendMSG_CollectPersonalLeaderboardReward(m_LeaderboardEvent.id, OnRewardReceived);
    }

    private void CollectGuildRewards()
    {
        m_InCollectSequence = true;
        m_ChestDespawnSequence.Play();
        m_ChestIsDespawned = false;

        m_GuildRanking.SetCollected();
        ServerManager.Instance.SendMSG_CollectGuildLeaderboardReward(m_LeaderboardEvent.id, OnRewardReceived);
    }

    private void OnRewardReceived(ServerObjects.ServerObj_Response response)
    {
        if (response != null && response.success == true)
        {
            // Only a successful reply is stored. The sequence opens now if the chest has already
            // despawned; otherwise OnChestDespawned opens it.
            m_CollectRewardResponse = response;
            if (m_ChestIsDespawned)
            {
                OpenRewardSequence();
            }
        }
    }

    private void OpenRewardSequence()
    {
        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (RewardSequenceScreen menu) =>
        {
            // The reward screen gets the stored reply and the chest skin, and calls
            // OnRewardSequenceClosed when dismissed.
            menu.Setup(m_CollectRewardResponse, m_LeaderboardEvent.rewardChestSkin, OnRewardSequenceClosed, null);
        });
    }

    private void OnRewardSequenceClosed()
    {
        // Clearing the handshake state lets the next collect start fresh.
        m_ChestIsDespawned = false;
        m_InCollectSequence = false;
        m_CollectRewardResponse = null;

        // Switches to the view whose reward is still uncollected. With both boards ranked, the
        // guild reward comes first, then personal, then the menu closes.
        if (m_State == GUILD_STATE && m_PersonalRanking.IsRanked && !m_PersonalRanking.Collected)
        {
            SetupState(PERSONAL_STATE);
        }
        else if (m_State == PERSONAL_STATE && m_GuildRanking.IsRanked && !m_GuildRanking.Collected)
        {
            SetupState(GUILD_STATE);
        }
        else
        {
            CloseMenu();
        }
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            // The top bar hides stamina and shows the other listed counters. Nothing happens when
            // no VillageManager instance exists.
            VillageManager.Instance.SetTopVisible(
                stamina: false, 
                accessories: true, 
                coins: true, 
                diamonds: true, 
                gear: true, 
                quests: true, 
                relicHunt: true
            );
        }
    }
}
