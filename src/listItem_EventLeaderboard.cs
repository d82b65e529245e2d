/*
 * Renders one row of an event leaderboard for either a player or a guild, depending on whether the
 * row data carries a user. Setup stores the data and switches between the player-only and
 * guild-only UI groups. It then fills the name, the avatar or banner, points, rank, the
 * rank-change indicator, top-three medals and the row background, and optionally rebuilds the
 * reward strip through FillRewardList. ButtonShowPlayerProfile and ButtonShowGuildPopup read the
 * stored user, guild ID and event data later, so they act on whatever Setup last stored.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using ServerObjects;

public class listItem_EventLeaderboard : MonoBehaviour, ScrollBox2ListItem<EventRankedItemData> {
	[SerializeField][FormerlySerializedAs("rankingText")] private Text m_RankingText = null;
	[SerializeField][FormerlySerializedAs("txtRankingChange")] private Text m_RankingChangeText = null;
	[SerializeField][FormerlySerializedAs("username")] private Text m_UsernameText = null;
	[SerializeField] private SpriteSwapper m_TrophyImage = null;
	[SerializeField][FormerlySerializedAs("trophyCount")] private Text m_TrophyCountText = null;
	[SerializeField] private TooltipButton m_TrophyTooltip = null;
	[SerializeField][FormerlySerializedAs("rowBackground")] private Image m_RowBackground = null;
	[SerializeField][FormerlySerializedAs("rankIconGold")] private Image m_RankIconGold = null;
	[SerializeField][FormerlySerializedAs("rankIconSilver")] private Image m_RankIconSilver = null;
	[SerializeField][FormerlySerializedAs("rankIconBronze")] private Image m_RankIconBronze = null;
	[SerializeField][FormerlySerializedAs("playerBackground")] private Image m_PlayerBackground = null;
	[SerializeField][FormerlySerializedAs("rankChangeArrowUp")] private Image m_RankChangeArrowUp = null;
	[SerializeField][FormerlySerializedAs("rankChangeArrowDown")] private Image m_RankChangeArrowDown = null;
	[SerializeField][FormerlySerializedAs("rankNoChange")] private Image m_RankNoChange = null;
	[SerializeField][FormerlySerializedAs("userPvpTierIcon")] private SpriteSwapper m_UserPvpTierIcon = null;
	[SerializeField][FormerlySerializedAs("trophyDeltaImage")] private GameObject m_TrophyDeltaImage = null;
	[SerializeField][FormerlySerializedAs("rewardList")] private Transform m_RewardList = null;
	[SerializeField] private SpriteSwapper m_GuildBanner;
	[SerializeField] private SpriteSwapper m_UserGuildBanner;
	[SerializeField] private Text m_GuildName;
	[SerializeField] private Text m_UserGuildName;
	[SerializeField] private Text m_GuildLevel;
	[SerializeField] private RectTransform m_PlayerAvatarParent;
	[SerializeField][FormerlySerializedAs("userIcon")] private GameObject m_UserIcon;
	[SerializeField][FormerlySerializedAs("userInfo")] private GameObject m_UserInfo;
	[SerializeField][FormerlySerializedAs("guildIcon")] private GameObject m_GuildIcon;
	[SerializeField][FormerlySerializedAs("guildInfo")] private GameObject m_GuildInfo;
	
	/// <summary>
	/// Kept after Setup returns so FillRewardList and ButtonShowGuildPopup can read its user and
	/// eventID.
	/// </summary>
	private EventRankedItemData m_EventRankedData;
	private LeaderboardUser m_User;
	/// <summary>
	/// Guild to fetch in ButtonShowGuildPopup; it is assigned only when the row data has a guild.
	/// </summary>
	private int m_GuildID;

	/// <summary>
	/// Created in Setup on the first player row and reused by every later Setup of this row.
	/// </summary>
	private PlayerAvatar m_PlayerAvatar;

	public void Setup(EventRankedItemData data) {
		// A row with neither a user nor a guild returns before any state is stored, so the
		// previous content stays on screen.
		if (data.user == null && data.guild == null) {
			Debug.LogWarning("No user or guild found when setting up Event Leaderboard item.");
			return;
		}
		m_EventRankedData = data;
		//determine what info we have so we can set stuff accordingly
		bool isPlayer = !(data.user == null);
		LeaderboardUser user = data.user;
		if (user != null) {
			m_User = data.user;
		}
		if (data.guild != null) {
			m_GuildID = data.guild.guildID;
		}
		LeaderboardGuild guild = data.guild;
		//determine the name to display
		string name = isPlayer ? user.username : guild.name;
		if (string.IsNullOrEmpty(name)) {
			name = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
		}

		// Guild rows never create an avatar; only a player row needs one.
		if (m_PlayerAvatar == null && isPlayer) {
			m_PlayerAvatar = PlayerAvatar.Instantiate(m_PlayerAvatarParent);
		}

		m_UserIcon.SetActive(isPlayer);
		m_UserInfo.SetActive(isPlayer);
		m_GuildIcon.SetActive(!isPlayer);
		m_GuildInfo.SetActive(!isPlayer);
		//load and set the user's guild flag (if applicable)
		int flagID = isPlayer ? user.guildFlagID : guild.flag;
		if (isPlayer) {
			//user
			m_UsernameText.text = GameUtil.DecodeNonAsciiString(name);
			// The local user's avatar uses the local setup; anyone else is built from the avatar
			// ID and level in the row data.
			if (user.userID == BlitzHelper.currentUser.ID) {
				m_PlayerAvatar.SetupForLocalUser(true, ButtonShowPlayerProfile);
			}
			else {
				m_PlayerAvatar.SetupForRemoteUser(user.avatarID, user.level, 86, ButtonShowPlayerProfile);
			}
			m_UserGuildName.text = !string.IsNullOrEmpty(user.guildName) ? user.guildName : LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
			// The guild banner is used only when the user has a guild name and a non-negative
			// flag; otherwise the placeholder sprite is shown.
			if (!string.IsNullOrEmpty(user.guildName) && flagID >= 0) {
				m_UserGuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(flagID));
			}
			else {
				m_UserGuildBanner.SetSprite("No_Guild_Icon");
			}
		}
		else {
			//guild
			m_GuildName.text = name;
			// A guild with a negative flag leaves the banner sprite unchanged.
			if (flagID >= 0) {
				m_GuildBanner.SetSprite(VillageManager.Instance.GetGuildFlag(flagID));
			}
		}
		m_TrophyCountText.text = GameUtil.FormatNumber(isPlayer ? user.points : guild.points);
		// The event lookup may return null, so the trophy image and tooltip are set only when both
		// the event and the widget exist.
		GSLeaderboardEvent leaderboardEvent = GSStaticData<GSLeaderboardEvent>.ByID(data.eventID);
		if (m_TrophyImage != null && leaderboardEvent != null) {
			m_TrophyImage.SetSprite(leaderboardEvent.pointsImage);
		}
		if (m_TrophyTooltip != null && leaderboardEvent != null) {
			m_TrophyTooltip.SetTooltip(leaderboardEvent.pointsTooltip);
		}
		m_TrophyDeltaImage.SetActive(false);

		m_RankingText.text = string.Format("{0}", isPlayer ? user.rank : guild.rank);
		if (!isPlayer) {
			LocUtil.LocalizeAndAssignText(m_GuildLevel, "TXT_SCRIPTS_Level_LevelAndNumber", guild.level.ToString());
		}
		// All three indicators are hidden first, so only the one matching the delta below is
		// shown.
		m_RankChangeArrowUp.gameObject.SetActive(false);
		m_RankChangeArrowDown.gameObject.SetActive(false);
		m_RankNoChange.gameObject.SetActive(false);
		int rankChange = isPlayer ? user.rankDelta : guild.rankDelta;
		// The stored delta is negated before display. A rankDelta of -3 becomes +3 and shows "3"
		// in green with the up arrow. A rankDelta of +2 shows "2" in red with the down arrow. A
		// delta of 0 hides the number and shows the no-change icon.
		rankChange *= -1;
		if (rankChange != 0) {
			m_RankingChangeText.text = Math.Abs(rankChange).ToString();
			m_RankingChangeText.gameObject.SetActive(true);
		}
		else {
			m_RankingChangeText.gameObject.SetActive(false);
			m_RankNoChange.gameObject.SetActive(true);
		}
		if (rankChange > 0) {
			m_RankingChangeText.color = Color.green;
			m_RankChangeArrowUp.gameObject.SetActive(true);
		}
		else if (rankChange < 0) {
			m_RankingChangeText.color = Color.red;
			m_RankChangeArrowDown.gameObject.SetActive(true);
		}
		//show the rank icon if rank is 1, 2 or 3
		int rank = isPlayer ? user.rank : guild.rank;
		// Ranks outside 1 to 3 hide all three medals.
		m_RankIconGold.gameObject.SetActive(rank == 1);
		m_RankIconSilver.gameObject.SetActive(rank == 2);
		m_RankIconBronze.gameObject.SetActive(rank == 3);
		//if this is the player's guild, display a different background
		bool isUser = isPlayer ? user.userID == BlitzHelper.currentUser.ID : guild.guildID == BlitzHelper.currentUser.guildId;
		m_PlayerBackground.gameObject.SetActive(isUser);
		int index = isPlayer ? user.index : guild.index;
		// Even-indexed rows that are not the current user's get the 0.65 alpha background; odd
		// rows and the highlighted row use plain white.
		if (index % 2 == 0 && !isUser) {
			m_RowBackground.color = new Color(255f, 255f, 255f, 0.65f);
		}
		else {
			m_RowBackground.color = Color.white;
		}

		if (data.showRewards) {
			FillRewardList(rank, 1);
		}
	}

	/// <summary>
	/// Clears the container, then looks up the reward by event, row type ("personal" when the data
	/// has a user, "guild" otherwise) and rank. A rank with no reward leaves the container empty.
	/// </summary>
	private void FillRewardList(int rank, int tier) {
		// Destroy is deferred until the end of the frame, so childCount stays the same while the
		// loop indexes through the children.
		for (int i = 0; i < m_RewardList.childCount; i++) {
			Destroy(m_RewardList.GetChild(i).gameObject);
		}
		string type = m_EventRankedData.user != null ? "personal" : "guild";
		GSLeaderboardEventReward reward = GSLeaderboardEventReward.ByEventIdTypeAndRank(m_EventRankedData.eventID, type, rank);
		if (reward != null) {
			GSItem item = DB.ItemDB.GetItem(reward.itemID);
			listItem_HorizontalReward.CreateRewardItems(item, 1, m_RewardList);
		}
	}

	/// <summary>
	/// Does nothing until a player row has stored a user.
	/// </summary>
	public void ButtonShowPlayerProfile() {
		if (m_User != null) {
			VillageManager.Instance.OpenPlayerProfile(m_User.userID);
		}
	}

	/// <summary>
	/// Shows a short loading indicator, then requests the stored guild's info from the server. A
	/// response with guild info is turned into a Guild and opens the guild members menu with this
	/// row's event as the override. A null response, or one without guild info, opens nothing.
	/// </summary>
	public void ButtonShowGuildPopup() {
		Singleton<LoadingManager>.Instance.ShowSmallLoad (0.6f, delegate() {
			ServerManager.Instance.SendMSG_GuildGetOtherGuildInfo(m_GuildID, true, (ServerObj_Response resp) => {
				if (resp != null && resp.guildInfo != null) {
					Guild guild = new Guild();
					guild.PopulateFromGuildInfo(resp.guildInfo);
					GSLeaderboardEvent overrideEvent = GSStaticData<GSLeaderboardEvent>.ByID(m_EventRankedData.eventID);
					VillageManager.Instance.OpenMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers, (menu_GuildMembers menu) => {
						menu.Setup(guild, null, overrideEvent);
						});
				}
			});
		});

	}
}
