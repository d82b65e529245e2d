/*
 * Shows the end-of-period results screen with score, rank, a top-players list and a reward chest,
 * in one of two modes. SetUp fills it from the draft dungeon's last-week data.
 * SetUpAsTournamentEventRewards fills it from tournament responses and shows the guild results
 * first, then the personal ones. Collecting a reward starts a chest despawn animation and a server
 * claim at the same time. Two flags hold their results, and whichever finishes second opens the
 * reward sequence screen. WeeklyRewardsDone then moves from guild to personal, or hides this menu
 * and calls the completion callback once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class subMenu_DraftDungeonWeekEnd : SubMenu
{
	public Text	m_ScoreText;
	public Text m_RankText;
	public SpriteSwapper m_LeagueBorder;
	public SpriteSwapper m_LeagueIcon;
	public Button m_LeadersButton;
	public Button m_RewardsButton;
	public UIAnimationSequence m_ChestSpawnSequence;
	public UIAnimationSequence	m_ChestDespawnSequence;
	public GameObject m_TitleBanner;
	public GameObject m_BattleText;
	public Text m_YourRank;
	public Text m_YourRecord;
	public ServerObjects.ServerObj_Response m_GetEventInfo;
	public ServerObjects.ServerObj_Response m_PersonalLeaderboard;
	public ServerObjects.ServerObj_Response m_GuildLeaderboard;
	public GameObject m_PersonalNotification;
	public GameObject m_PersonalTab;
	public GameObject m_GuildTab;
	public GameObject m_TournamentTitleBanner;
	public GameObject m_RecordTrophyIcon;
	public GameObject m_LeagueBorderTournament;
	public Text m_TournamentTitleText;
	public Text m_RankTextTournament;
	public GameObject m_TournamentListItemPrefab;

	[NonSerialized] public bool m_IsTournamentEventGuild;
	[NonSerialized] public bool m_IsTournamentEventPersonal;

	public Transform	m_LeaderPanelParent;
	public GameObject	m_LeaderPanelPrefab;
	private List<ListItem_DDLeaderboardPanel> m_LeaderPanels = new List<ListItem_DDLeaderboardPanel>(3);

	/// <summary>
	/// These two flags join the server reply and the chest despawn animation. StartRewardsSequence
	/// runs only once both are set, and it clears both so the next claim starts fresh.
	/// </summary>
	private bool		m_RewardsCallReturned = false;
	private bool		m_ChestDespawnComplete = false;

	private ServerObjects.ServerObj_Response m_Reward;
	private Action m_onComplete;

	/// <summary>
	/// Entry point for the draft dungeon weekly rewards. The tournament flags are never set here,
	/// so a button press takes the ClaimWeeklyReward path.
	/// </summary>
	public void SetUp(Action onComplete = null)
	{
		m_onComplete = onComplete;
        ZoopAnimation.StartZoop(gameObject, true);
		DraftDungeonManager ddm = DraftDungeonManager.Instance;
		m_ScoreText.text = ddm.GetLastWeeksScore().ToString();
		m_RankText.text = ddm.GetLastWeeksRank().ToString();
		m_LeagueIcon.SetSprite(DB.PvpDB.GetLeagueAccountBadge(ddm.GetLastWeeksPvPTier()));
		m_LeagueBorder.SetSprite(DB.PvpDB.GetLeagueAccountIcon(ddm.GetLastWeeksPvPTier()));

		LocUtil.LocalizeAndAssignText(m_YourRank, "TXT_UI_Pvp_YourRank");
		LocUtil.LocalizeAndAssignText(m_YourRecord, "TXT_UI_DraftDungeon_YourRecord");

		InitializeChestButton(ddm.GetLastWeeksPvPTier());
		// Panels from an earlier SetUp call are destroyed so that repeated calls do not stack
		// lists.
		foreach (ListItem_DDLeaderboardPanel ldp in m_LeaderPanels)
		{
			if (ldp != null)
			{
				Destroy(ldp.gameObject);
			}
		}
		m_LeaderPanels.Clear();

		List<DraftDungeonManager.RankList> ranks = DraftDungeonManager.Instance.GetLastWeeksRanks();

        // At most three panels are built across all rank groups. With groups of 2 and 4 players,
        // both from the first group and one from the second are shown. The inner break leaves only
        // the player loop, so the outer check is needed to stop the group loop.
        foreach (var r in ranks)
        {
            foreach (var p in r.m_Players)
            {
                var leaderPanelGO = Instantiate(m_LeaderPanelPrefab);
                var leaderPanelPanel = leaderPanelGO.GetComponent<ListItem_DDLeaderboardPanel>();
                leaderPanelPanel.transform.SetParent(m_LeaderPanelParent, false);
                leaderPanelPanel.gameObject.SetActive(true);

                var commanderCached = new DraftDungeonPlayerRanking();
                commanderCached.rank = r;
                commanderCached.user = p;

                leaderPanelPanel.Setup(commanderCached);
                m_LeaderPanels.Add(leaderPanelPanel);
                if (m_LeaderPanels.Count == 3)
                {
                    break;
                }
            }
			if (m_LeaderPanels.Count == 3){
                break;
            }
        }
        // The template is hidden after cloning. Clones were activated one by one above, so they
        // stay visible.
        m_LeaderPanelPrefab.gameObject.SetActive(false);
    }


	/// <summary>
	/// Stores the three responses because the personal view is built later from the same data,
	/// after the guild reward is claimed.
	/// </summary>
	public void SetUpAsTournamentEventRewards(ServerObjects.ServerObj_Response getEventInfoResp,
	ServerObjects.ServerObj_Response personalResp,
	ServerObjects.ServerObj_Response guildResp,
	Action onComplete = null)
	{
		m_GetEventInfo = getEventInfoResp;
		m_PersonalLeaderboard = personalResp;
		m_GuildLeaderboard = guildResp;
		m_onComplete = onComplete;
		SetUpAsTournamentEventGuild();

	}

	/// <summary>
	/// Shared by the guild and personal views: it swaps the weekly-only objects for the tournament
	/// ones and arms the chest. The chest always uses the TOC skin, whatever the league tier.
	/// </summary>
	private void SetUpAsTournamentEventShared(int trophies, int rank)
	{
		ZoopAnimation.StartZoop(gameObject, true);
		List<GameObject> gameObjsToEnable = new List<GameObject>
		{
			m_TournamentTitleBanner,
			m_GuildTab,
			m_PersonalTab,
			m_RecordTrophyIcon,
			m_LeagueBorderTournament
		};
        foreach (var going in gameObjsToEnable)
        {
			going.SetActive(true);
        }
		
		List<GameObject> gameObjsToDisable = new List<GameObject>();
		gameObjsToDisable.Add(m_TitleBanner);
		gameObjsToDisable.Add(m_BattleText);
		gameObjsToDisable.Add(m_LeagueBorder.gameObject);
        foreach (var going in gameObjsToDisable)
        {
            going.SetActive(false);
        }

		m_ScoreText.text = GameUtil.FormatNumber(trophies);
		m_RankTextTournament.text = GameUtil.FormatNumber(rank);

        m_RewardsButton.interactable = true;
        m_RewardsButton.gameObject.SetActive(true);
		m_ChestSpawnSequence.SetSpineSkin(0, RewardSequenceScreen.Skintype.TOC.ToString());
		m_ChestSpawnSequence.Play();
    }

	/// <summary>
	/// Destroy is deferred to the end of the frame, so removing children while iterating the parent
	/// transform does not skip any.
	/// </summary>
	private void ClearLeaderboard()
	{
		foreach (Transform panel in m_LeaderPanelParent)
        {
			Destroy(panel.gameObject);
        }
    }

	/// <summary>
	/// The guild tab is moved last among its siblings so it draws on top, marking it as the active
	/// tab. The personal view reverses this order.
	/// </summary>
	private void SetUpAsTournamentEventGuild()
	{
		SetUpAsTournamentEventShared(m_GetEventInfo.tournamentEvent.guildTrophies, m_GetEventInfo.tournamentEvent.guildRank);
		m_GuildTab.transform.SetAsLastSibling();
		m_PersonalTab.transform.SetAsFirstSibling();

		// These flags route ButtonCollectWeeklyRewards and WeeklyRewardsDone. Setting guild here
		// is what makes the personal view follow.
		m_IsTournamentEventGuild = true;
		m_IsTournamentEventPersonal = false;
		LocUtil.LocalizeAndAssignText(m_TournamentTitleText, "TXT_UI_TournamentEvent_GuildResults");
		LocUtil.LocalizeAndAssignText(m_YourRank, "TXT_UI_TournamentEvent_GuildRank");
		LocUtil.LocalizeAndAssignText(m_YourRecord, "TXT_UI_TournamentEvent_GuildTrophies");

		ClearLeaderboard();
        foreach (ServerObjects.LeaderboardGuild guild in m_GuildLeaderboard.guilds)
        {
			EventRankedItemData itemData = new EventRankedItemData();
			itemData.guild = guild;
			GameObject go = Instantiate(m_TournamentListItemPrefab);
			go.transform.SetParent(m_LeaderPanelParent, false);
			listItem_EventLeaderboard ele = go.GetComponent<listItem_EventLeaderboard>();
			ele.Setup(itemData);
        }
    }

	private void SetUpAsTournamentEventPersonal()
	{
		SetUpAsTournamentEventShared(m_GetEventInfo.tournamentEvent.personalTrophies, m_GetEventInfo.tournamentEvent.personalRank);
		m_PersonalNotification.SetActive(false);
        m_GuildTab.transform.SetAsFirstSibling();
        m_PersonalTab.transform.SetAsLastSibling();

        m_IsTournamentEventGuild = false;
		m_IsTournamentEventPersonal = true;
        LocUtil.LocalizeAndAssignText(m_TournamentTitleText, "TXT_UI_TournamentEvent_YourResults");
        LocUtil.LocalizeAndAssignText(m_YourRank, "TXT_UI_Pvp_YourRank");
		LocUtil.LocalizeAndAssignText(m_YourRecord, "TXT_UI_TournamentEvent_YourTrophies");
        ClearLeaderboard();
        foreach (ServerObjects.LeaderboardUser user in m_PersonalLeaderboard.users)
        {
            EventRankedItemData itemData = new EventRankedItemData();
			itemData.user = user;
            GameObject go = Instantiate(m_TournamentListItemPrefab);
            go.transform.SetParent(m_LeaderPanelParent, false);
			listItem_EventLeaderboard ele = go.GetComponent<listItem_EventLeaderboard>();
            ele.Setup(itemData);
        }
    }

    /// <summary>
    /// The despawn animation and the server claim run at the same time. OnChestDespawn and
    /// OnRewardClaimed meet through the two flags.
    /// </summary>
    private void ClaimTournamentEventGuildReward()
	{
		m_ChestDespawnSequence.Play();
		ServerManager.Instance.SendMSG_TournamentCollectGuildReward(OnRewardClaimed);
    }

	private void ClaimTournamentEventPersonalReward()
	{
		m_ChestDespawnSequence.Play();
		ServerManager.Instance.SendMSG_TournamentCollectPersonalReward(OnRewardClaimed);
	}

	/// <summary>
	/// Called on success from RewardsSequenceSetup and on failure from the claim paths. In guild
	/// mode it rebuilds the screen as the personal view instead of closing. Otherwise it hides the
	/// menu and clears the callback so it fires only once.
	/// </summary>
	private void WeeklyRewardsDone() {
		m_ChestDespawnSequence.EndSequence();
		LoadingManager.Instance.HideSmallLoad();
		if (m_IsTournamentEventGuild) {
			SetUpAsTournamentEventPersonal();
        } else {
			gameObject.SetActive(false);
			if (m_onComplete != null) {
				m_onComplete();
				m_onComplete = null;
				}
        }
    }


	public void ButtonCollectWeeklyRewards()
	{
		if (m_IsTournamentEventGuild) {
			ClaimTournamentEventGuildReward();
		} else if (m_IsTournamentEventPersonal) {
			ClaimTournamentEventPersonalReward();
        } else {
			// A null return means there is nothing to claim. The chest is then not animated and
			// the screen closes at once.
			var rewards = DraftDungeonManager.Instance.ClaimWeeklyReward(OnRewardClaimed);
			if (rewards != null)
			{
				m_ChestDespawnSequence.Play();
			}
			else
			{
				WeeklyRewardsDone();
				Debug.LogError("subMenu_DraftDungeonWeekEnd.ButtonCollectWeeklyRewards() " +
					"No weekly rewards found");
			}
		}

    }

	/// <summary>
	/// Public so the despawn sequence can call it when it ends. If the server has not answered yet,
	/// a small loading indicator covers the wait until OnRewardClaimed arrives.
	/// </summary>
	public void OnChestDespawn()
	{
		m_ChestDespawnComplete = true;
		if(m_RewardsCallReturned)
			StartRewardsSequence();
		else
			LoadingManager.Instance.ShowSmallLoad(0.6f);
	}

	private void StartRewardsSequence()
	{
		LoadingManager.Instance.HideSmallLoad();
		m_RewardsCallReturned = false;
		m_ChestDespawnComplete = false;
		// RewardsSequenceSetup runs as the open callback, and the stored m_Reward is consumed
		// there.
		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, RewardsSequenceSetup);
	}

	/// <summary>
	/// A reply with no items counts as a failure and ends the flow without a reward screen. For a
	/// guild claim, that still moves on to the personal view.
	/// </summary>
	private void OnRewardClaimed(ServerObjects.ServerObj_Response response){
		if(response.itemsAdded != null && response.itemsAdded.Length > 0){
			m_Reward = response;
			m_RewardsCallReturned = true;
			if (m_ChestDespawnComplete)
				StartRewardsSequence();
		}
		else
		{
			WeeklyRewardsDone();
			Debug.LogError("subMenu_DraftDungeonWeekEnd.OnRewardClaimed() " +
				"Server did not give weekly rewards");
		}
	}

	private void InitializeChestButton(int tier)
	{
		m_RewardsButton.interactable = true;
        m_RewardsButton.gameObject.SetActive(true);
		// The chest skin follows the league tier of last week.
		RewardSequenceScreen.Skintype skinColor = RewardSequenceScreen.GetSkinForPvpTier(tier);
		m_ChestSpawnSequence.SetSpineSkin(0, skinColor.ToString());
		m_ChestSpawnSequence.Play();
	}

	/// <summary>
	/// WeeklyRewardsDone runs before the skin check. After a guild claim it switches to personal
	/// mode, and since either flag selects TOC, the event skin is kept in both cases.
	/// </summary>
	private void RewardsSequenceSetup(RewardSequenceScreen rewardSequenceScreen)
	{
		WeeklyRewardsDone();
		RewardSequenceScreen.Skintype skinColor = RewardSequenceScreen.GetSkinForPvpTier(DraftDungeonManager.Instance.GetLastWeeksPvPTier());
		if (m_IsTournamentEventPersonal || m_IsTournamentEventGuild) { skinColor = RewardSequenceScreen.Skintype.TOC; } //event reward bucket - diff sprite & particles
		rewardSequenceScreen.Setup(m_Reward, skinColor, EndRewardSequence);
		// Cleared so a later claim cannot show a stale reply.
		m_Reward = null;
	}

	private void EndRewardSequence()
	{

	}

    public void OnLeaderboardTapped()
    {
		if (m_IsTournamentEventGuild)
		{
			VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, delegate (menu_PvpLeaderboard menu)
			{
                    menu.Setup(null, BlitzHelper.currentUser.guild == null ?
					"personal" : "guild");
				});
		}
		else if (m_IsTournamentEventPersonal)
		{
			VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_EventLeaderboard, delegate (menu_PvpLeaderboard menu)
			{
				menu.Setup(null, BlitzHelper.currentUser.guild == null ?
					"personal" : "guild");
			});
		}
    }

    public override void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false);
		}
	}
}
