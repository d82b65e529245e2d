/*
 * Fills the spacer row with a localized guild-teams description, passing the raid template's
 * TeamsPerGuild looked up by the event's ID.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_RaidEventTeamSpacer : MonoBehaviour
{
    [SerializeField] private Text m_Text;

    public void Setup(RaidEventData raidEventData)
    {
        GSRaidEvent template = GSStaticData<GSRaidEvent>.ByID(raidEventData.EventID);

        m_Text.text = LocUtil.Localize("TXT_UI_EventRaid_GuildTeamsDescription", template.TeamsPerGuild);
    }
}
