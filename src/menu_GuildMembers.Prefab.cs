using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What menu_GuildMembers' prefab holds that the game's code does not make, made when the menu is
/// made: the member popup prefab is a template rather than a live child, and the member row prefab a
/// template under an inactive holder (its clones show), the village's menu
/// canvas has the UI camera the popup places itself through (menu_Guild.GiveCanvasACamera), and
/// the rank info has a row for each rank, as the rank selector's rows (wired in the prefab content)
/// carry their Text.
/// </summary>
public partial class menu_GuildMembers
{
	public override void Initialize()
	{
		base.Initialize();
		guildMemberModifyPrefab.gameObject.SetActive(false);
		GameObject templates = new GameObject("Templates");
		templates.SetActive(false);
		templates.transform.SetParent(transform, false);
		guildMemberPrefab.transform.SetParent(templates.transform, false);
		menu_Guild.GiveCanvasACamera(transform);
		guildRankInfo.rankText = new Text[System.Enum.GetValues(typeof(GuildRank)).Length];
		GuildRankSelector selector = guildMemberModifyPrefab.rankSelector;
		selector.rankText = new Text[guildRankInfo.rankText.Length];
		for (int i = 0; i < guildRankInfo.rankText.Length; i++)
		{
			GameObject row = new GameObject("Rank" + (i + 1));
			row.transform.SetParent(guildRankInfo.transform, false);
			guildRankInfo.rankText[i] = row.AddComponent<Text>();
			selector.rankText[i] = selector.transform.Find("Rank_" + (i + 1)).gameObject.AddComponent<Text>();
		}
	}
}
