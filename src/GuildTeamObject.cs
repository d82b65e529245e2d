/*
 * Fills a team-post chat row from the guild activity log found by the entry's id. It shows the
 * poster's name, localized text built from the log's first and second values, and one hero
 * portrait per listed character.
 */
using System.Collections.Generic;
using ServerObjects;
using UnityEngine;

public class GuildTeamObject : GuildChatObject
{
    private GuildActivityLog m_GuildActivityLog = null;

    // --Variables--
    [SerializeField]
    private List<listItem_FavoriteHero> m_Portraits = new List<listItem_FavoriteHero>();

    // --Functions--
    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        m_GuildActivityLog = Singleton<GuildManager>.Instance.m_GuildActivityLog[entry.m_id];

        base.Init(message, entry);

        m_PlayerName.text = m_GuildActivityLog.userName;
        // vals[0] feeds the body text and vals[1] feeds the sub line. The sub line is only filled
        // when the prefab has one and subLoc is set.
        m_Body.text = LocUtil.Localize(message.bodyLoc, m_GuildActivityLog.vals[0]);
        if (m_Sub != null && !string.IsNullOrEmpty(message.subLoc))
        {
            m_Sub.text = LocUtil.Localize(message.subLoc, m_GuildActivityLog.vals[1]);
        }

        // Portraits line up with characters by index, and extra slots are hidden. For example, 3
        // characters and 5 slots set up slots 0 to 2 and hide slots 3 and 4.
        for (int i = 0; i < m_Portraits.Count; i++)
        {
            bool isActive = m_GuildActivityLog.chars.Length > i;
            m_Portraits[i].gameObject.SetActive(isActive);

            if (isActive)
            {
              m_Portraits[i].Setup(m_GuildActivityLog.chars[i].MakeCharacter());
            }
        }
    }
}
