/*
 * Builds a ranked list of the player's guild raid teams inside a scroll view. Setup fills the
 * header, description and guild badge, then sorts the teams by total power from highest down and
 * marks the top TeamsPerGuild as rewarded. Each team becomes a team prefab instance under the
 * scroll content, with one spacer between rewarded teams and the rest. m_EventData is set first
 * because CreateSpacer reads it.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class menu_EventRaidGuildTeams : GameMenu, IGameMenu
{
	// Inspector fields
	[SerializeField] private Text m_HeaderText;
	[SerializeField] private SpriteSwapper m_GuildBadgeImage;
	[SerializeField] private Text m_DescriptionText;
	[SerializeField] private ScrollRect m_ScrollRect;
	[SerializeField] private GameObject m_TeamPrefab;
	[SerializeField] private GameObject m_SpacerPrefab;

	// Setup
	private RaidEventData m_EventData;

	public void Setup(RaidEventData raidEventData)
	{
		m_EventData = raidEventData;

		// Setup header
		m_HeaderText.text = LocUtil.Localize("TXT_UI_EventRaid_GuildTeamsTitle");

		GSRaidEvent eventInfo = GSStaticData<GSRaidEvent>.ByID(m_EventData.EventID);
		m_DescriptionText.text = LocUtil.Localize("TXT_UI_EventRaid_GuildTeamsDescription", eventInfo.TeamsPerGuild);

		int guildFlag = GetGuildFlag();

		if (guildFlag != -1)
		{
			m_GuildBadgeImage.gameObject.SetActive(true);
			m_GuildBadgeImage.SetSprite(VillageManager.Instance.GetGuildFlag(guildFlag));
		}
		else
		{
			m_GuildBadgeImage.gameObject.SetActive(false);
		}

		List<RaidEventScrollBoxTeamData> teams = new List<RaidEventScrollBoxTeamData>();
		foreach (KeyValuePair<int, RaidEventUnitData[]> kvp in m_EventData.GetAllGuildTeams())
		{
			teams.Add(new RaidEventScrollBoxTeamData(kvp.Value));
		}
		// "teams" contains the data for all the team objects 
		// to show, both the rewarded ones and the reserve teams.

		// Sort list of GuildTeamData by total power
		teams.Sort((x, y) => { return y.TotalPower.CompareTo(x.TotalPower); });

		bool hasPlacedSpacer = false;
		// Because the sort compares y to x, the order is by descending power, so i is the team's
		// rank counted from zero.
		for (int i = 0; i < teams.Count; i++)
		{
			// The flag is true only for ranks below TeamsPerGuild, so with TeamsPerGuild 3, ranks
			// 0 to 2 are rewarded.
			teams[i].SetPlacement(i, i < eventInfo.TeamsPerGuild);

			CreateTeamObject(teams[i]);

			// Place spacers to split rewarded teams from other teams
			if (!hasPlacedSpacer && i >= eventInfo.TeamsPerGuild - 1 && i < teams.Count - 1)
			{
				// The spacer goes after rank TeamsPerGuild - 1, and only if another team follows.
				// With TeamsPerGuild 3 and 5 teams it comes after the third team; with exactly 3
				// teams there is none.
				CreateSpacer();
				hasPlacedSpacer = true;
			}
		}
	}

	public void ChangeTopConfig()
	{
		VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true);
	}

	private void CreateTeamObject(RaidEventScrollBoxTeamData data)
	{
		GameObject teamObject = GameObject.Instantiate(m_TeamPrefab, m_ScrollRect.content);
		listItem_RaidEventTeam listItem = teamObject.GetComponent<listItem_RaidEventTeam>();

		listItem.Setup(data);
	}

	private void CreateSpacer()
	{
		GameObject spacerObject = GameObject.Instantiate(m_SpacerPrefab, m_ScrollRect.content);
		listItem_RaidEventTeamSpacer listItem = spacerObject.GetComponent<listItem_RaidEventTeamSpacer>();
		listItem.Setup(m_EventData);
	}

	/// <summary>
	/// Returns 0 when the user has no guild or the guild has no info.
	/// </summary>
	private int GetGuildFlag()
	{
		if (BlitzHelper.currentUser.guild != null && BlitzHelper.currentUser.guild.guildInfo != null)
		{
			return BlitzHelper.currentUser.guild.guildInfo.flag;
		}
		else
		{
			return 0;
		}
	}
}
