/*
 * Draws one tab in a row of gacha-box tabs and opens the chosen box's menu when a different tab is
 * clicked. Initialize applies either the selected look (white tint, visible label, canvas sorting
 * override on) or the unselected look (grey, label hidden, override off). A static flag shared by
 * every tab blocks further clicks from the moment a switch starts until the opened menu's setup
 * callback runs or any tab is initialized again.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class listItem_GachaTab : MonoBehaviour
{
    private static bool s_SwitchingTabs;
    [SerializeField]
    private Canvas m_OverrideSortingCanvas;
    [SerializeField]
    private UITintable m_Tint;
    [SerializeField]
    private SpriteSwapper m_TabIcon;
    [SerializeField]
    private Text m_TabText;
    [SerializeField]
    private Button m_TabButton;
    private GSGachaBox m_GachaBox;
    private bool m_CurrentlySelected;

    static listItem_GachaTab()
    {
        s_SwitchingTabs = false;
    }

    public void ButtonTab()
    {
        // Clicks are ignored on the selected tab, while another switch is pending, or before a box
        // is set.
        if (this.m_CurrentlySelected || s_SwitchingTabs || this.m_GachaBox == null)
        {
            return;
        }
        GSStoreItems storeItem = DB.StoreDB.GetStoreItemFaster(this.m_GachaBox.StoreItem);
        // Returns before setting the flag, so a failed lookup does not block later clicks.
        if (storeItem == null)
        {
            return;
        }
        s_SwitchingTabs = true;
        VillageManager.Instance.OpenMenu<menu_GachaBox>(VillageManager.MenuType.Menu_EventGachaBox, delegate (menu_GachaBox menu)
        {
            s_SwitchingTabs = false;
            menu.Setup(storeItem);
        }, null, null, false, true, null);
    }

    private void OnEnable()
    {
        // Re-applies the sorting flag each time the object becomes active, so the selected tab
        // keeps the layering Initialize gave it.
        this.m_OverrideSortingCanvas.overrideSorting = this.m_CurrentlySelected;
    }

    public void Initialize(GSGachaBox gachaBox, bool currentlySelected)
    {
        if (gachaBox == null)
        {
            return;
        }
        // Clears any pending switch, since rebuilding the tabs means the earlier menu setup has
        // finished or been replaced.
        s_SwitchingTabs = false;
        base.gameObject.SetActive(true);
        this.m_GachaBox = gachaBox;
        this.m_CurrentlySelected = currentlySelected;
        this.m_OverrideSortingCanvas.overrideSorting = this.m_CurrentlySelected;
        if (this.m_CurrentlySelected)
        {
            this.m_Tint.SetTint(Color.white);
        }
        else
        {
            this.m_Tint.SetTint(Color.gray);
        }
        this.m_TabIcon.SetSprite(this.m_GachaBox.tabIcon, false);
        this.m_TabText.gameObject.SetActive(this.m_CurrentlySelected);
        LocUtil.LocalizeAndAssignText(this.m_TabText, this.m_GachaBox.tabName);
    }
}
