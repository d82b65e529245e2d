using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's row of an arena leaderboard (the world and brawl boards of menu_PvpLeaderboard, an
/// ended brawl's standing in subMenu_TournamentEnd): rank, name, guild, trophies and league icon;
/// the local player's row is highlighted.
/// </summary>
public class listItem_PvpLeaderboardUser : MonoBehaviour, ScrollBox2ListItem<LeaderboardUserDataFull>, ScrollBox2ListItem<LeaderboardUserDataEnd>
{
	[SerializeField] private Text m_RankText;
	[SerializeField] private Text m_UsernameText;
	[SerializeField] private Text m_GuildNameText;
	[SerializeField] private Text m_TrophyCountText;
	[SerializeField] private SpriteSwapper m_TierIcon;
	[SerializeField] private GameObject m_PlayerBackground;

	private BrawlUser m_User;

	public BrawlUser User
	{
		get { return m_User; }
	}

	public void Setup(LeaderboardUserDataFull data)
	{
		Show(data.user, data.tier);
	}

	public void Setup(LeaderboardUserDataEnd data)
	{
		Show(data.user, data.tier);
	}

	private void Show(BrawlUser user, int tier)
	{
		if (user == null)
		{
			return;
		}
		m_User = user;
		name = "Rank_" + user.rank;
		m_RankText.text = user.rank.ToString();
		m_UsernameText.text = string.IsNullOrEmpty(user.username) ? I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser : GameUtil.DecodeNonAsciiString(user.username);
		m_GuildNameText.text = string.IsNullOrEmpty(user.guildname) ? LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild") : user.guildname;
		m_TrophyCountText.text = GameUtil.FormatNumber(user.trophies);
		m_TierIcon.SetSprite(DB.PvpDB.GetLeagueAccountIcon(tier));
		m_PlayerBackground.SetActive(BlitzHelper.currentUser != null && user.userID == BlitzHelper.currentUser.ID);
	}
}
