using System;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A player's row on the draft dungeon's leaderboards (this week's in subMenu_DraftDungeonLeaderBoard,
/// last week's leaders in subMenu_DraftDungeonWeekEnd): rank, name, level, guild and how deep he got.
/// A tap selects the row in the leaderboard and opens the player's context menu.
/// </summary>
public class ListItem_DDLeaderboardPanel : MonoBehaviour, ScrollBox2ListItem<DraftDungeonPlayerRanking>
{
	public Text m_RankText;
	public Text m_NameText;
	public Text m_LevelText;
	public Text m_GuildText;
	public Text m_FloorText;
	public Text m_BattleText;
	public GameObject m_LocalPlayerHighlight;
	public Button m_Button;

	[NonSerialized]
	public DungeonPlayer m_Player;

	private DraftDungeonPlayerRanking m_Data;

	private void Awake()
	{
		m_Button.onClick.AddListener(ButtonPlayer);
	}

	public void Setup(DraftDungeonPlayerRanking data)
	{
		m_Data = data;
		m_Player = data.user;

		m_RankText.text = data.rank.m_Rank.ToString();
		m_NameText.text = string.IsNullOrEmpty(data.user.username) ? ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser : GameUtil.DecodeNonAsciiString(data.user.username);
		m_LevelText.text = data.user.level.ToString();
		m_GuildText.text = data.user.guildname ?? string.Empty;
		LocUtil.AssignText(m_FloorText, string.Format(ScriptLocalization.TXT_SCRIPTS_DraftDungeon_FloorNumber, GameUtil.FormatNumber(data.rank.m_FloorIndex + 1)));
		LocUtil.AssignText(m_BattleText, string.Format(ScriptLocalization.TXT_SCRIPTS_DraftDungeon_BattleNumber, GameUtil.FormatNumber(data.rank.m_Score)));
		m_LocalPlayerHighlight.SetActive(BlitzHelper.currentUser != null && data.user.userID == BlitzHelper.currentUser.ID);
	}

	public void ButtonPlayer()
	{
		if (m_Data == null)
		{
			return;
		}
		if (m_Data.DDBRef != null)
		{
			m_Data.DDBRef.currentSelected = this;
		}
		if (m_Data.clickCallback != null)
		{
			m_Data.clickCallback(transform.position, true);
		}
	}
}
