/*
 * Fills a chat row from a guild activity log found by the entry's id. The header and sub lines
 * show only when their localization keys are set. A button appears when the log carries an action.
 * Clicking it closes the guild menu, then opens the configured popup or, failing that, runs the
 * log's action.
 */
using ServerObjects;
using UnityEngine;

public class GuildEventObject : GuildChatObject
{
    private GuildActivityLog m_GuildPhaseLog = null;
    [SerializeField] private GameObject m_Button = null;

    public override void Init(GSChatMessages message, GuildManager.ChatEntry entry)
    {
        base.Init(message, entry);
        m_GuildPhaseLog = Singleton<GuildManager>.Instance.GetLog(entry.m_id);
        // The log's values are fed into the localized body text.
        m_Body.text = LocUtil.Localize(message.bodyLoc, m_GuildPhaseLog.vals);
        bool hasText = false;
        if (m_HeaderText != null)
        {
            hasText = !string.IsNullOrEmpty(message.headerLoc);
            m_HeaderText.gameObject.SetActive(hasText);
            if (hasText)
            {
                m_HeaderText.text = LocUtil.Localize(message.headerLoc);
            }
        }

        if (m_Sub != null)
        {
            hasText = !string.IsNullOrEmpty(message.subLoc);
            m_Sub.gameObject.SetActive(hasText);
            if (hasText)
            {
                m_Sub.text = LocUtil.Localize(message.subLoc);
            }
        }

        if (m_Button != null)
        {
            m_Button.SetActive(m_GuildPhaseLog.action != null);
        }
    }

    public void OnButtonClick()
    {
        VillageManager.Instance.CloseMenu(VillageManager.MenuType.Menu_Guild);

        // A configured popup takes priority over the log action, so only one of the two runs.
        if (m_Message.buttonPopup != VillageManager.MenuType.None)
        {
            VillageManager.Instance.OpenMenu(m_Message.buttonPopup);
        }
        else
        {
            if (m_GuildPhaseLog.action != null)
            {
                m_GuildPhaseLog.action();
            }
        }
    }
}
