/*
 * Fills a player chat row from the guild message stored under the entry's id. It shows the body, a
 * sender name, an elapsed-time stamp and, when enabled, the sender's guild rank. UpdateRank lets
 * the owner refresh that rank label later.
 */
using UnityEngine;

public class GuildMessageObject : GuildChatObject
{
  private GuildChatMessage m_ChatMessage = null;

  public override void Init(GSChatMessages message, GuildManager.ChatEntry entry)
  {
    base.Init(message, entry);
    m_ChatMessage = Singleton<GuildManager>.Instance.m_Messages[entry.m_id];

    string name = m_ChatMessage.username;
    // A non-empty bodyLoc replaces the sender's username with a localized label.
    if(!string.IsNullOrEmpty(message.bodyLoc))
    {
      name = LocUtil.Localize(message.bodyLoc);
    }

    if (m_ChatMessage != null)
    {
      m_Body.text = m_ChatMessage.msg;
      m_PlayerName.text = GuildChatObject.GetSafeName(name);

      GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(m_ChatMessage.userID);
      // The rank label shows only when the sender is still a guild member and the message style
      // turns rank display on.
      m_Rank.gameObject.SetActive(member!=null && message.rank);
      if (member != null)
      {
        m_Rank.text = menu_Guild.GetRankStringForRank(member.MemberRank);

      }

      string timeStamp = TimeStringConverter.SecToString((int)(DBTimeHelper.GetCurrentDBTimestamp() - m_ChatMessage.ts), TimeStringConverter.timeFormat.dayHourMinSec_Letters);
      m_TimeStamp.text = timeStamp;
    }
  }

  public override void UpdateRank(string rank)
  {
    base.UpdateRank(rank);
    m_Rank.text = rank;
  }
}
