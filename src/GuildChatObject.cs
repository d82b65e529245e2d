/*
 * Serves as the base row for every guild chat feed entry, such as messages, events, join requests,
 * developer notes and team posts. InstantiateObject picks a prefab, parents a copy under the feed
 * container and calls the virtual Init. Init stores the entry and message style, then colors
 * whichever optional visuals the prefab has assigned. Subclasses override Init to fill in text.
 * Row clicks share the static menu_Guild.currentSelectedUserID with all rows, and report to a
 * callback that the owner must assign through ClickCallback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GuildChatObject : MonoBehaviour
{
    // --vars--
    [SerializeField] protected Text m_Body = null;
    [SerializeField] protected Text m_HeaderText = null;
    [SerializeField] protected Text m_Sub = null;
    [SerializeField] protected Text m_PlayerName = null;
    [SerializeField] protected Text m_TimeStamp = null;
    [SerializeField] protected Text m_Rank = null;
    [SerializeField] protected SpriteSwapper m_Bg = null;
    [SerializeField] protected Image m_Header = null;
    [SerializeField] protected Outline m_Outline = null;
    [SerializeField] protected Image m_Gradient = null;
    [SerializeField] protected SpriteSwapper m_Sprite = null;

    [SerializeField]
    private Transform m_ModifyAnchor = null;

    // --Variables--
    protected GuildManager.ChatEntry m_Entry = null;

    private Action<Vector3, int, string, bool> m_ClickCallback = null;
    protected GSChatMessages m_Message = null;


    // --Accessors
    public ChatType Type { get { return m_Entry.m_ChatType; } }
    public int UserID { get { return m_Entry.m_UserId; } }

    /// <summary>
    /// Does nothing here. Rows that show a rank override it.
    /// </summary>
    public virtual void UpdateRank(string rank)
    {
    }

    public Action<Vector3, int, string, bool> ClickCallback
    {
        set { m_ClickCallback = value; }
    }

    // --Functions--
    public virtual void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        m_Entry = entry;
        m_Message = message;
        // Each visual is optional. An unassigned field is skipped, so prefabs can leave out any of
        // these parts.
        if (m_Bg != null)
        {
            m_Bg.myImg.color = ColorConstants.FromHex(message.insideColor);
        }

        if (m_Header != null)
        {
            m_Header.color = ColorConstants.FromHex(message.headerColor);
        }

        if (m_Gradient != null)
        {
            m_Gradient.color = ColorConstants.FromHex(message.gradientColor);
        }

        if (m_Outline != null)
        {
            m_Outline.effectColor = ColorConstants.FromHex(message.outlineColor);
        }

        // The sprite is only swapped when the message names an image, and the prefab's own sprite
        // is kept otherwise.
        if (m_Sprite != null && !string.IsNullOrEmpty(message.image))
        {
            m_Sprite.SetSprite(message.image);
        }

        gameObject.SetActive(true);
    }

    public static GuildChatObject InstantiateObject(ChatType type, GuildManager.ChatEntry entry, Transform container, GSChatMessages message,GuildChatObject obj=null)
    {
        GuildChatObject newChat = null;

        GuildChatObject prefab = null;
        // A passed-in object is copied as the template. Otherwise the prefab is loaded from
        // Resources under "UI/ListItems/" plus the message's prefab name.
        if (obj != null)
        {
            prefab = obj;
        }
        else
        {
            prefab = Resources.Load<GuildChatObject>("UI/ListItems/" + message.prefab);
        }
        

        // A missing prefab yields null, and an error is logged only when chat logging is switched
        // on.
        if(prefab == null)
        {
            if(DebugLogSettings.ChatLogs)
            {
                Debug.LogError("Failed to find prefab " + message.prefab + " in UI/ListItems/ and on menu_Guild or GuildChatObjectScript was not attatched");
            }
            
            return null;
        }

        newChat = GameObject.Instantiate(prefab);
        // Passing false keeps the prefab's local layout instead of keeping its world position. The
        // scale is then reset to 1 so the row is not shrunk or stretched by the container.
        newChat.gameObject.transform.SetParent(container, false);
        newChat.gameObject.transform.localScale = Vector3.one;
        // Init runs after parenting. Being virtual, it runs the subclass version for the prefab's
        // actual type.
        newChat.Init(message, entry);

        return newChat;
    }

    /// <summary>
    /// Works as a toggle. Clicking a row whose user is not selected selects that user and reports
    /// true. Clicking the selected user again, or a join request or system row (user 0), clears the
    /// selection and reports false.
    /// </summary>
    public void OnItemClicked()
    {
        if (m_Entry != null)
        {
            if (m_Entry.m_ChatType != ChatType.joinRequested && m_Entry.m_UserId != 0)
            {
                if (menu_Guild.currentSelectedUserID != m_Entry.m_UserId || menu_Guild.currentSelectedUserID == 0)
                {
                    menu_Guild.currentSelectedUserID = m_Entry.m_UserId;
                    GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(m_Entry.m_UserId);
                    if (member != null)
                    {
                        // If the user is not in the guild member list, the ID stays selected but
                        // the callback is not called.
                        m_ClickCallback(m_ModifyAnchor.position, m_Entry.m_UserId, member.Username, true);
                    }
                    return;
                }
            }

            menu_Guild.currentSelectedUserID = 0;
            m_ClickCallback(m_ModifyAnchor.position, 0, null, false);
        }
    }

    public void ProfileButtonClicked()
    {
        if (m_Entry != null)
        {
            // The open selection is cleared before the profile opens.
            m_ClickCallback(m_ModifyAnchor.position, 0, null, false);
            menu_Guild.currentSelectedUserID = 0;
            VillageManager.Instance.OpenPlayerProfile(m_Entry.m_UserId);
        }
    }

    /// <summary>
    /// Returns the placeholder text "~UNKNOWNNAME~" for null or empty names. Any other name is
    /// passed through GameUtil.DecodeNonAsciiString.
    /// </summary>
    public static string GetSafeName(string rawName)
    {
        if (string.IsNullOrEmpty(rawName))
        {
            return "~UNKNOWNNAME~";
        }

        return GameUtil.DecodeNonAsciiString(rawName);
    }
}
