/*
 * Shows a pending guild join request with accept and reject buttons. Init looks up the request by
 * the entry's id and greys out the buttons unless the current user is a guild member ranked
 * Officer or above. Each button checks the rank again when clicked, then sends the request to
 * GuildManager. The row reacts only when the server callback reports success.
 */
using System;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

public class GuildJoinRequestObject : GuildChatObject
{
    // --Variables--
    private JoinRequest m_Request = null;

    [SerializeField] private Button m_ButtonAccept = null;
    [SerializeField] private Button m_ButtonReject = null;
    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        base.Init(message, entry);
        m_Request = Singleton<GuildManager>.Instance.m_JoinRequests[entry.m_id];
        m_Body.text = LocUtil.Localize(message.bodyLoc);
        if (m_PlayerName != null)
        {
            m_PlayerName.text = m_Request.username;
        }

        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
        if(member!=null)
        {
            GuildRank memberRank = member.MemberRank;
            // This comparison depends on the GuildRank ordering, in which ranks from Officer
            // upward may handle requests.
            if(memberRank>=GuildRank.Officer)
            {
                UIDesaturater.SetDesaturated(m_ButtonAccept.gameObject, false);
                UIDesaturater.SetDesaturated(m_ButtonReject.gameObject, false);
            }
            else
            {
                UIDesaturater.SetDesaturated(m_ButtonAccept.gameObject, true);
                UIDesaturater.SetDesaturated(m_ButtonReject.gameObject, true);
            }
        }
        else
        {
            // A user missing from the member list is treated as having no rights.
            UIDesaturater.SetDesaturated(m_ButtonAccept.gameObject,true);
            UIDesaturater.SetDesaturated(m_ButtonReject.gameObject,true);
        }
    }

    public void RejectButtonClicked()
    {
        if(m_Request != null)
        {
            GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
            if (member != null)
            {
                GuildRank memberRank = member.MemberRank;

                // The rank is checked again here because the buttons are only greyed out, not
                // disabled, and so still fire clicks.
                if (memberRank >= GuildRank.Officer)
                {
                    Singleton<GuildManager>.Instance.RejectJoinRequest(m_Request.requestID,
                        (ServerObj_Response response) =>
                        {
                            // On failure the row stays visible.
                            if(response.success)
                            {
                                // Hide Object
                                gameObject.SetActive(false);
                            }
                        });
                }
            }
        }
    }

    public void JoinButtonClicked()
    {
        if(m_Request != null)
        {
            GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(BlitzHelper.currentUser.ID);
            if (member != null)
            {
                GuildRank memberRank = member.MemberRank;

                if (memberRank >= GuildRank.Officer)
                {
                    Singleton<GuildManager>.Instance.AcceptJoinRequest(m_Request.requestID,
                        (ServerObjects.ServerObj_Response response) =>
                        {
                            if (response.success)
                            {
                                // Hide Object
                                gameObject.SetActive(false);
                                // On success the row also records a guild join in analytics and
                                // drops the request from GuildManager's list. The row's game
                                // object is then destroyed, not just hidden.
                                Singleton<AnalyticsManager>.Instance.GuildJoined(true);
                                Singleton<GuildManager>.Instance.RemoveJoinRequest(m_Request.requestID);
                                Destroy(this.gameObject);
                            }
                        });
                }

            }
        }
    }
}
