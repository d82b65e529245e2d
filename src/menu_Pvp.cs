using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DB;
using Newtonsoft.Json;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The arena (VillageManager.MenuType.Menu_Pvp): the player's league, trophies and place in the
/// week's brawl (BrawlManager.GetBrawl), the time left in the brawl, the day's kill chests of the
/// league and the placement matches still to play. Fight asks for opponents (BrawlManager) and opens
/// the team select against the first (menu_PvpVersusMenu); the leaderboard (menu_PvpLeaderboard),
/// the season's rewards (submenu_PvpSeasonRewards) and the league's chest (submenu_GauntletInfo)
/// open from its buttons. Each opening shows it anew: an ended brawl or season shows its results and
/// rewards first (BrawlManager.GetEndedBrawl: subMenu_SeasonsLeaderboard, or subMenu_TournamentEnd
/// for a brawl alone), else the rewards of the last match kept for later (UNCOLLECTED_REWARDS_JSON_KEY,
/// RewardSequenceScreen); a league reached since the last look is announced (submenu_PvpLeagueChange)
/// and kills made since the last look fill their bar (PvpTokenFillMenu).
/// </summary>
public class menu_Pvp : GameMenu, IGameMenu
{
	public static readonly string UNCOLLECTED_REWARDS_JSON_KEY = "PvpUncollectedRewards";
	private static readonly string LAST_LEAGUE_KEY = "PvpLastLeague";
	private static readonly string LAST_KILLS_KEY = "PvpLastDayKills";
	private static readonly string PLACEMENT_SHOWN_KEY = "PvpPlacementMatchesShown";

	public Button fightButton;
	public Button m_LeaderboardButton;
	public Button m_SeasonRewardsButton;
	public Button m_ChestInfoButton;
	public Button m_LeagueChangeCloseButton;

	public Text m_LeagueNameText;
	public SpriteSwapper m_LeagueIcon;
	public Text m_TrophyText;
	public Text m_RankText;
	public Text m_BrawlTimerText;
	public Text m_SeasonText;
	public Text m_DailyKillsText;

	public RectTransform m_ChestParent;
	public listitem_GauntletChest m_ChestTemplate;
	public menu_PvpPlacementMatches m_PlacementMatches;
	public PvpTokenFillMenu m_KillsFill;
	public submenu_PvpLeagueChange m_LeagueChange;
	public submenu_PvpSeasonRewards m_SeasonRewards;
	public submenu_GauntletInfo m_ChestInfo;
	public subMenu_SeasonsLeaderboard m_SeasonResults;
	public subMenu_TournamentEnd m_BrawlResults;

	private readonly List<listitem_GauntletChest> m_Chests = new List<listitem_GauntletChest>();
	private long m_BrawlEnd;
	private bool m_Matchmaking;
	private bool m_ResultsAsked;
	private bool m_SeasonRewardsSetUp;

	private void Awake()
	{
		fightButton.onClick.AddListener(ButtonFight);
		m_LeaderboardButton.onClick.AddListener(() => ShowLeaderboard(menu_PvpLeaderboard.BRAWL));
		m_SeasonRewardsButton.onClick.AddListener(ShowTournamentRewards);
		m_ChestInfoButton.onClick.AddListener(() => m_ChestInfo.Open());
		m_LeagueChangeCloseButton.onClick.AddListener(() => m_LeagueChange.gameObject.SetActive(false));
	}

	/// <summary>
	/// The parts that show only when asked for start hidden; the chest template is not one of the
	/// chests.
	/// </summary>
	public override void Initialize()
	{
		base.Initialize();
		foreach (Component part in new Component[] { m_ChestTemplate, m_KillsFill, m_LeagueChange, m_SeasonRewards, m_ChestInfo, m_SeasonResults, m_BrawlResults })
		{
			part.gameObject.SetActive(false);
		}
	}

	public override void OpenMenu()
	{
		base.OpenMenu();
		Setup();
	}

	/// <summary>
	/// Shows the arena anew from the server's brawl.
	/// </summary>
	public void Setup()
	{
		Singleton<BrawlManager>.Instance.GetBrawl(ShowBrawl, null, true);
	}

	public void ShowLeaderboard(string state)
	{
		Brawl brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
		int seasonID = brawl != null && brawl.season != null ? brawl.season.ID : 0;
		VillageManager.Instance.OpenMenu<menu_PvpLeaderboard>(VillageManager.MenuType.Menu_PvpLeaderboard, menu => menu.Setup(null, state, seasonID));
	}

	/// <summary>
	/// The running season's rewards by rank.
	/// </summary>
	public void ShowTournamentRewards()
	{
		if (Singleton<BrawlManager>.Instance.GetBrawlCache() == null)
		{
			return;
		}
		if (!m_SeasonRewardsSetUp)
		{
			m_SeasonRewards.Setup(this);
			m_SeasonRewardsSetUp = true;
		}
		m_SeasonRewards.OpenMenu();
	}

	public void ButtonFight()
	{
		if (m_Matchmaking)
		{
			return;
		}
		m_Matchmaking = true;
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, -1f);
		Singleton<BrawlManager>.Instance.ClearCachedOpponent();
		Singleton<BrawlManager>.Instance.UpdateOpponent(OnOpponents);
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(true, false, true);
		}
	}

	protected override void Update()
	{
		base.Update();
		if (m_BrawlEnd > 0)
		{
			long secondsLeft = m_BrawlEnd - DBTimeHelper.GetCurrentDBTimestamp();
			if (secondsLeft >= 0)
			{
				LocUtil.LocalizeAndAssignText(m_BrawlTimerText, "TXT_SCRIPTS_Brawl_BrawlEnds", TimeStringConverter.SecToString((int)secondsLeft, TimeStringConverter.timeFormat.dayHourMinSec_Letters));
			}
			else
			{
				m_BrawlTimerText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Brawl_BrawlEnded;
			}
		}
	}

	/// <summary>
	/// The first opponent is fought; the ranks before the match are kept for the match's end
	/// (RewardSequencePVP2).
	/// </summary>
	private void OnOpponents(ServerObj_Response response)
	{
		m_Matchmaking = false;
		if (response == null || !response.success || response.oppData == null || response.oppData.Length == 0)
		{
			Singleton<LoadingManager>.Instance.HideSmallLoad(null);
			PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_ArenaIssue, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Connection_NoOpponent);
			return;
		}
		Brawl brawl = Singleton<BrawlManager>.Instance.GetBrawlCache();
		BrawlUser player = brawl != null ? brawl.UserByID(BlitzHelper.currentUser.ID) : null;
		BrawlUser opponent = brawl != null ? brawl.UserByID(response.oppData[0].userID) : null;
		BattleInitData.playerTrophies = BlitzHelper.currentUser.pvpTrophies;
		BattleInitData.playerBrawlRank = player != null ? player.rank : 0;
		BattleInitData.opponentBrawlRank = opponent != null ? opponent.rank : 0;
		VillageManager.Instance.OpenMenu<menu_PvpVersusMenu>(VillageManager.MenuType.Menu_PvpVersusMenu, menu => menu.Setup(response, null, false));
	}

	private void ShowBrawl(Brawl brawl)
	{
		if (brawl == null || this == null)
		{
			return;
		}
		LocalUser user = BlitzHelper.currentUser;
		PvpDB.pvpTier tier = PvpDB.GetPVPTier(brawl.tier);
		m_LeagueNameText.text = tier != null ? tier.localizedName : string.Empty;
		m_LeagueIcon.SetSprite(PvpDB.GetLeagueAccountIcon(brawl.tier));
		m_TrophyText.text = user.pvpTrophies.ToString();
		BrawlUser player = brawl.UserByID(user.ID);
		m_RankText.text = player != null ? player.rank.ToString() : "-";
		m_BrawlEnd = brawl.end;
		m_SeasonText.text = brawl.season != null ? LocUtil.Localize("TXT_UI_ArenaSeason_Title", brawl.season.ID) : string.Empty;
		m_DailyKillsText.text = user.pvpDailyKills.ToString();

		List<int> thresholds = KillThresholds(brawl.tier);
		ShowChests(brawl.tier, thresholds);
		ShowPlacementMatches();
		ShowLeagueChange(brawl.tier);
		ShowKills(brawl.tier, thresholds);

		BrawlManager brawls = Singleton<BrawlManager>.Instance;
		if (!m_ResultsAsked && (brawls.AreBrawlRewardsReady() || brawls.AreSeasonRewardsReady()))
		{
			m_ResultsAsked = true;
			brawls.GetEndedBrawl(ShowResults);
		}
		else if (!m_ResultsAsked)
		{
			ShowUncollectedRewards();
		}
	}

	/// <summary>
	/// The day's kills that open each chest of the league (PvpDB's win rewards of the tier, in order).
	/// </summary>
	private static List<int> KillThresholds(int league)
	{
		List<int> thresholds = new List<int>();
		int kills = 0;
		while (true)
		{
			KeyValuePair<int, int> next = PvpDB.GetNextWinsRewardsValues(kills, league);
			if (next.Value <= 0)
			{
				return thresholds;
			}
			kills = kills - next.Key + next.Value;
			thresholds.Add(kills);
		}
	}

	private void ShowChests(int league, List<int> thresholds)
	{
		foreach (listitem_GauntletChest chest in m_Chests)
		{
			Destroy(chest.gameObject);
		}
		m_Chests.Clear();
		List<GSPVPKillsReward> chests = GSPVPKillsReward.ChestsByLeague(league) ?? new List<GSPVPKillsReward>();
		int kills = BlitzHelper.currentUser.pvpDailyKills;
		for (int i = 0; i < chests.Count && i < thresholds.Count; i++)
		{
			listitem_GauntletChest chest = Instantiate(m_ChestTemplate, m_ChestParent, false);
			chest.name = "Chest_" + chests[i].chestNum;
			chest.gameObject.SetActive(true);
			chest.Initialize(chests[i].chestNum, Mathf.Max(0, thresholds[i] - kills), kills >= thresholds[i]);
			m_Chests.Add(chest);
		}
	}

	/// <summary>
	/// The placement matches (PvpDB.s_PlacementMatchkeys) show until all are won; those won since
	/// the last look are marked anew.
	/// </summary>
	private void ShowPlacementMatches()
	{
		int won = PvpDB.s_PlacementMatchkeys.Count(key => BlitzHelper.currentUser.keys.ContainsKey(key));
		bool placing = won < PvpDB.s_PlacementMatchkeys.Length;
		m_PlacementMatches.gameObject.SetActive(placing);
		if (placing)
		{
			m_PlacementMatches.Setup(won, PlayerPrefs.GetInt(PLACEMENT_SHOWN_KEY, 0));
			PlayerPrefs.SetInt(PLACEMENT_SHOWN_KEY, won);
		}
	}

	private void ShowLeagueChange(int league)
	{
		int last = PlayerPrefs.GetInt(LAST_LEAGUE_KEY, 0);
		if (last != 0 && last != league)
		{
			m_LeagueChange.gameObject.SetActive(true);
		}
		PlayerPrefs.SetInt(LAST_LEAGUE_KEY, league);
	}

	/// <summary>
	/// Kills made since the last look fill the bar towards the next chest; reaching a chest fills it.
	/// </summary>
	private void ShowKills(int league, List<int> thresholds)
	{
		int kills = BlitzHelper.currentUser.pvpDailyKills;
		int last = PlayerPrefs.GetInt(LAST_KILLS_KEY, 0);
		PlayerPrefs.SetInt(LAST_KILLS_KEY, kills);
		if (kills > last)
		{
			bool chestReached = thresholds.Any(needed => last < needed && needed <= kills);
			StartCoroutine(FillKills(chestReached, league));
		}
	}

	private IEnumerator FillKills(bool chestReached, int league)
	{
		yield return m_KillsFill.DoFill(chestReached, league);
		m_KillsFill.gameObject.SetActive(false);
	}

	/// <summary>
	/// An ended season (with or without its last brawl) shows both results with their rewards; a
	/// brawl alone shows its standing.
	/// </summary>
	private void ShowResults(ServerObj_Response response)
	{
		if (this == null)
		{
			return;
		}
		if (response.season != null)
		{
			m_SeasonResults.Setup(response);
		}
		else if (response.endedBrawl != null)
		{
			m_BrawlResults.Setup(response, null);
		}
	}

	/// <summary>
	/// Rewards of the last match that its end screen did not show (BattleUIManager keeps the answer).
	/// </summary>
	private void ShowUncollectedRewards()
	{
		string json = PlayerPrefs.GetString(UNCOLLECTED_REWARDS_JSON_KEY, string.Empty);
		if (string.IsNullOrEmpty(json))
		{
			return;
		}
		PlayerPrefs.DeleteKey(UNCOLLECTED_REWARDS_JSON_KEY);
		ServerObj_Response rewards = JsonConvert.DeserializeObject<ServerObj_Response>(json);
		VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, menu => menu.Setup(rewards, RewardSequenceScreen.Skintype.PVP));
	}
}
