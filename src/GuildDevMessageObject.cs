/*
 * Fills a chat row with a developer message, looked up in GuildManager by the entry's id. It shows
 * the localized text, a time-since stamp and a localized sender label taken from the message's
 * bodyLoc.
 */
using ServerObjects;
using UnityEngine;

public class GuildDevMessageObject : GuildChatObject
{
    // --Variables--
    private DeveloperMessages m_DevMessage = null;

    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        m_DevMessage = Singleton<GuildManager>.Instance.m_DeveloperMessages[entry.m_id];
        base.Init(message, entry);
        if(m_TimeStamp != null)
        {
            // The stamp is the seconds elapsed since the message time, shown as days, hours,
            // minutes and seconds.
            string timeStamp = TimeStringConverter.SecToString((int)(DBTimeHelper.GetCurrentDBTimestamp() - m_DevMessage.ts), TimeStringConverter.timeFormat.dayHourMinSec_Letters);
            m_TimeStamp.text = timeStamp;
        }
        m_Body.text = LocUtil.Localize(m_DevMessage.message);

        string name = LocUtil.Localize(message.bodyLoc);

        if (m_PlayerName != null)
        {
            m_PlayerName.text = name;
        }
    }
}
