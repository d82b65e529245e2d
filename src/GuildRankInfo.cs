/*
 * Fills each rank label with a numbered, localized rank name. Enum.GetValues returns ranks sorted
 * by value, so label 1 shows the largest-valued rank.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuildRankInfo : MonoBehaviour {

	public Text[] rankText;
	
	public void Initialize()
	{
		GuildRank[] roles = (GuildRank[])System.Enum.GetValues(typeof(GuildRank));
		for (int i = 0; i < rankText.Length; i++)
		{
			int index = roles.Length - (i + 1);
			string text = menu_Guild.GetRankStringForRank(roles[index]);
			rankText[i].text = string.Format(I2.Loc.ScriptLocalization.TXT_Info_RankLocalized, i+1, text);
		}
	}
}
