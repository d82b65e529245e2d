using UnityEngine;
using ServerObjects;

public class GuildActivityObject : GuildChatObject {

	GuildActivityLog m_GuildActivityLog;

	public override void Init (GSChatMessages message, GuildManager.ChatEntry entry)
	{
		// The log must hold entry.m_id, or the indexer throws before the base Init runs.
		m_GuildActivityLog = GuildManager.Instance.m_GuildActivityLog [entry.m_id];
		base.Init (message, entry);

		if (m_TimeStamp != null)
			m_TimeStamp.text = TimeStringConverter.SecToString ((int)m_GuildActivityLog.elapsedTime, TimeStringConverter.timeFormat.dayHourMinSec_Letters);

		m_Body.text = LocUtil.Localize (message.bodyLoc, m_GuildActivityLog.vals);

		string playerName = m_GuildActivityLog.userName;
		if (m_PlayerName != null)
			m_PlayerName.text = playerName;

		if( m_Rank != null ){
			m_Rank.gameObject.SetActive( message.rank );
			// The rank text is looked up even when the label is hidden; an author no longer in the
			// guild makes GetGuildMemberByID's result null, and the rank text is then left empty.
			var member = BlitzHelper.currentUser.guild.GetGuildMemberByID (m_GuildActivityLog.userID);
			m_Rank.text = member != null ? menu_Guild.GetRankStringForRank (member.MemberRank) : string.Empty;
		}

		if (m_Sprite != null && !string.IsNullOrEmpty (message.image)) {
			m_Sprite.SetSprite (message.image);
		}
	}

}
