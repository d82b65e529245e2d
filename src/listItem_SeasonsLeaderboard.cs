/*
 * Supplies the data type and row view for a seasonal leaderboard in a ScrollBox2 list.
 * SeasonRankedItemData wraps one BrawlUser, uses the user's rank as its index and names
 * listItem_SeasonsLeaderboard as the row type. Setup copies that user into the row: name, avatar,
 * guild name and banner, trophies, rank text and top-three icons. It also marks the row when the
 * user is the signed-in player. The avatar is created once per row and reused on later Setup
 * calls, and tapping it opens the user's profile.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

[Serializable]
public class SeasonRankedItemData : ScrollBox2DataSource
{
	public BrawlUser user;
	public bool showRewards = true;

	/// <summary>
	/// The index is read from user, so user must be set before the list asks for it.
	/// </summary>
	public int index => user.rank;

	public Type ListItemType()
	{
		return typeof(listItem_SeasonsLeaderboard);
	}
}

public class listItem_SeasonsLeaderboard : MonoBehaviour, ScrollBox2ListItem<SeasonRankedItemData>
{
	[SerializeField,FormerlySerializedAs("rankingText")] private Text m_RankingText;
	[SerializeField,FormerlySerializedAs("txtRankingChange")] private Text m_RankingChangeText;
	[SerializeField,FormerlySerializedAs("username")] private Text m_UsernameText;

	[SerializeField] private SpriteSwapper m_TrophyImage;

	[SerializeField,FormerlySerializedAs("trophyCount")] private Text m_TrophyCountText;
	[SerializeField] private TooltipButton m_TrophyTooltip;
	[SerializeField,FormerlySerializedAs("rowBackground")] private Image m_RowBackground;

	[SerializeField,FormerlySerializedAs("rankIconGold")] private Image m_RankIconGold;
	[SerializeField,FormerlySerializedAs("rankIconSilver")] private Image m_RankIconSilver;
	[SerializeField,FormerlySerializedAs("rankIconBronze")] private Image m_RankIconBronze;
	[SerializeField,FormerlySerializedAs("playerBackground")] private Image m_PlayerBackground;
	[SerializeField,FormerlySerializedAs("rankChangeArrowUp")] private Image m_RankChangeArrowUp;
	[SerializeField,FormerlySerializedAs("rankChangeArrowDown")] private Image m_RankChangeArrowDown;
	[SerializeField,FormerlySerializedAs("rankNoChange")] private Image m_RankNoChange;
	
	[SerializeField,FormerlySerializedAs("userPvpTierIcon")] private SpriteSwapper m_UserPvpTierIcon;
	[SerializeField,FormerlySerializedAs("trophyDeltaImage")] private GameObject m_TrophyDeltaImage;

	[SerializeField, FormerlySerializedAs("rewardList")] private Transform m_RewardList;
	
	[SerializeField] private SpriteSwapper m_GuildBanner;
	[SerializeField] private SpriteSwapper m_UserGuildBanner;
	
	[SerializeField] private Text m_GuildName;
	[SerializeField] private Text m_UserGuildName;
	[SerializeField] private Text m_GuildLevel;
	
	[SerializeField] private RectTransform m_PlayerAvatarParent;
	[SerializeField, FormerlySerializedAs("userIcon")] private GameObject m_UserIcon;
	[SerializeField, FormerlySerializedAs("userInfo")] private GameObject m_UserInfo;
	[SerializeField, FormerlySerializedAs("guildIcon")] private GameObject m_GuildIcon;
	[SerializeField, FormerlySerializedAs("guildInfo")] private GameObject m_GuildInfo;

	private SeasonRankedItemData m_SeasonRankedData;
	private BrawlUser m_User;
	private PlayerAvatar m_PlayerAvatar;

	/// <summary>
	/// A null user only logs a warning and returns, so the row keeps whatever it showed before.
	/// </summary>
	public void Setup(SeasonRankedItemData data)
	{
		if(data.user == null)
		{
			Debug.LogWarning("No user found when setting up Season Leaderboard item.");
			return;
		}

		m_SeasonRankedData = data;
		m_User = data.user;

		string name = m_User.username;
		// An empty or null username falls back to the localized unknown-user text before it is
		// decoded for display.
		if (string.IsNullOrEmpty(name))
			name = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;

		// The avatar is created under m_PlayerAvatarParent only on the first Setup; later calls
		// reuse it and only reconfigure it below.
		if (m_PlayerAvatar == null)
		{
			m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarParent);
		}
		
		m_UserIcon.SetActive(true);
		m_UserInfo.SetActive(true);

		m_UsernameText.text = GameUtil.DecodeNonAsciiString(name);

		// The signed-in player's avatar is set up from local data. Other users get theirs from
		// avatarId and level. Both pass ButtonShowPlayerProfile as the tap handler.
		if (m_User.userID == BlitzHelper.currentUser.ID)
		{
			m_PlayerAvatar.SetupForLocalUser(true, ButtonShowPlayerProfile);
		}
		else
		{
			m_PlayerAvatar.SetupForRemoteUser(m_User.avatarId, m_User.level, 86, ButtonShowPlayerProfile);
		}
		
		
		// With no guild name, the row shows the localized no-guild text and the No_Guild_Icon
		// sprite. Otherwise the banner sprite is looked up from guildFlag.
		m_UserGuildName.text = !string.IsNullOrEmpty(m_User.guildname) ? m_User.guildname : LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");

		if (!string.IsNullOrEmpty(m_User.guildname))
		{
			m_UserGuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(m_User.guildFlag), false);
		}
		else
		{
			m_UserGuildBanner.SetSprite("No_Guild_Icon", false);
		}

		m_TrophyCountText.text = GameUtil.FormatNumber(m_User.trophies);
		m_TrophyDeltaImage.SetActive(false);

		m_RankingText.text = string.Format("{0}", m_User.rank);

		// Ranks 1, 2 and 3 each turn on exactly one of the gold, silver and bronze icons; any
		// other rank hides all three.
		int rank = (int)m_User.rank;
		m_RankIconGold.gameObject.SetActive(rank == (int)1);
		m_RankIconSilver.gameObject.SetActive(rank == (int)2);
		m_RankIconBronze.gameObject.SetActive(rank == (int)3);

		var isLocalUser = m_User.userID == BlitzHelper.currentUser.ID;
		m_PlayerBackground.gameObject.SetActive(isLocalUser);

		var userRank = m_User.rank;
		// Other users on even ranks get the translucent color, while odd ranks and the local
		// user's row use white. Example: rank 4 for another player is translucent, but rank 4 for
		// the local player stays white.
		if (userRank % 2 == 0 && !isLocalUser)
		{
			m_RowBackground.color = new Color(255, 255, 255, 0.65f);
		}
		else
		{
			m_RowBackground.color = Color.white;
		}

		// The LayoutElement sits on this row, so this switches the row's own GameObject on.
		GetComponent<LayoutElement>().gameObject.SetActive(true);
	}

	/// <summary>
	/// Destroys every child of m_RewardList, then adds the item for the reward ID that the season
	/// maps this rank to. If there is no season data, or the reward ID is 0 or less, the list stays
	/// empty.
	/// </summary>
	private void FillRewardList(int rank, int seasonID)
	{
		// clean children first
		for(int i=0; i < m_RewardList.childCount; ++i)
		{
			// Destroy is deferred to the end of the frame, so childCount stays fixed during the
			// loop and every child is visited.
			Destroy(m_RewardList.GetChild(i).gameObject);
		}

		GSBigTournamentWeekReward.SeasonRewards seasonReward = GSBigTournamentWeekReward.GetRewardsForSeason(seasonID);
		if (seasonReward != null)
		{
			int rewardID = seasonReward.GetRewardIDForRank(rank);
			if (rewardID > 0)
			{
				GSItem item = DB.ItemDB.GetItem(rewardID);
				listItem_HorizontalReward.CreateRewardItems(item, 1, m_RewardList);
			}
		}
	}

	public void ButtonShowPlayerProfile()
	{
		// m_User is still null until Setup succeeds, so before that a tap does nothing.
		if (m_User != null)
		{
			VillageManager.Instance.OpenPlayerProfile(m_User.userID);
		}
	}
}
