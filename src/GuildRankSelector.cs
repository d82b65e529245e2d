/*
 * Shows a numbered list of guild ranks for promoting or demoting one member and greys out the
 * ranks the local player may not pick. When a rank is picked, it stores the chosen rank and runs
 * the callback given to Initialize.
 */
using UnityEngine;
using UnityEngine.UI;

public class GuildRankSelector : MonoBehaviour {

	public Text titleText;
	public Text nameText;
	public Text[] rankText;
	
	GuildMember target;
	
	UnityEngine.Events.UnityAction changeRankCallback;
	
	GuildRank selectedRank;
		
	public GuildRank GetSelectedRank()
	{
		return selectedRank;
	}
	
	public void Initialize(bool promote, GuildMember member, UnityEngine.Events.UnityAction changeRank)
	{
		target = member;
		
		if (promote)
		{
			titleText.text = I2.Loc.ScriptLocalization.TXT_UI_GuildMembers_Promote.ToUpper();
		}
		else
		{
			titleText.text = I2.Loc.ScriptLocalization.TXT_UI_GuildMembers_Demote.ToUpper();
		}
		
		nameText.text = GameUtil.DecodeNonAsciiString(member.Username);
		
		GuildMember localmember = BlitzHelper.currentUser.guild.GetGuildMemberByID((int)BlitzHelper.currentUser.ID);
		// Without a local member record, the callback isn't replaced and the selector isn't shown.
		if(localmember == null)
		{
			return;
		}
		GuildRank currentRank = localmember.MemberRank; 
		GuildRank targetRank = member.MemberRank;
		
		GuildRank[] roles = (GuildRank[])System.Enum.GetValues(typeof(GuildRank));
		for (int i = 0; i < rankText.Length; i++)
		{
			// Enum.GetValues sorts by value, so label i shows the (i+1)-th largest rank;
			// OnSelectRank reverses the same mapping.
			int index = roles.Length - (i + 1);
			string text = menu_Guild.GetRankStringForRank(roles[index]);
			rankText[i].text = string.Format(I2.Loc.ScriptLocalization.TXT_Info_RankLocalized, i+1, text);
			
			rankText[i].color = Color.white;
			rankText[i].GetComponent<UnityEngine.UI.Button>().interactable = true;
			
			// The target's current rank is tinted first so that the greying below overrides it.
			if (roles[index] == targetRank)
			{
				rankText[i].color = new Color(1f, 0.922f, 0.439f);
			}
			
			if (promote)
			{
				// Promote allows ranks from the target's own up to, but not including, the local
				// player's. For example, a target at 550 and a local player at 800 leave ranks
				// valued from 550 up to just below 800.
				if ((int)roles[index] >= (int)currentRank)
				{
					rankText[i].color = Color.grey;
					rankText[i].GetComponent<UnityEngine.UI.Button>().interactable = false;
				}
				
				if ((int)roles[index] < (int)targetRank)
				{
					rankText[i].color = Color.grey;
					rankText[i].GetComponent<UnityEngine.UI.Button>().interactable = false;
				}
			}
			
			if (!promote)
			{
				// Demote allows the target's rank and any rank below it.
				if ((int)roles[index] > (int)targetRank)
				{
					rankText[i].color = Color.grey;
					rankText[i].GetComponent<UnityEngine.UI.Button>().interactable = false;
				}
			}
		}
		
		changeRankCallback = changeRank;
		
		this.gameObject.SetActive(true);
	}
	
	public void OnSelectRank(int rank)
	{
		GuildRank[] roles = (GuildRank[])System.Enum.GetValues(typeof(GuildRank));
		// rank counts from 1 at the top, so 1 picks the largest value, matching the label
		// numbering in Initialize.
		GuildRank chosenRank = roles[roles.Length - rank];
		selectedRank = chosenRank; 
		
		changeRankCallback();
	}
}
