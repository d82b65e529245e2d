/*
 * Shows a pop-up panel that lists reward items near the mouse or at a given position, and hides it
 * on the next left click or Escape. Each OpenTooltip overload destroys the entries spawned for the
 * previous opening, rebuilds rewardItems, and then calls DisplayTooltip. DisplayTooltip creates
 * one list entry per reward, places the panel and plays its open animation. Other code reaches the
 * panel through the static Get, which Awake sets. currentSideQuest is set from outside, adds an
 * experience entry to quantity-range rewards, and is cleared when the panel closes.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using static DB.SideQuestDB;

public class RewardTooltip : MonoBehaviour
{
    /// <summary>
    /// One reward row. DisplayTooltip reads only item, minquantity and maxquantity, so the
    /// two-argument constructor leaves the displayed range at 0 to 0.
    /// </summary>
    public class RewardTTItem
    {
        public GSItem item;
        public int quantity;
        public int minquantity;
        public int maxquantity;

        public RewardTTItem(GSItem item, int quantity)
        {
            this.item = item;
            this.quantity = quantity;
        }

        public RewardTTItem(GSItem item, int minquantity, int maxquantity)
        {
            this.item = item;
            this.minquantity = minquantity;
            this.maxquantity = maxquantity;
        }
    }

    public ZoopAnimation m_MainPanel;
    RectTransform m_RectTransform;
    public Transform rewardSpawnPoint;

    [System.NonSerialized] public SideQuest currentSideQuest = null;

    public Text headerText;

    private Vector2? m_OverridePosition = null;


    /// <summary>
    /// Rebuilt on every OpenTooltip call and read by DisplayTooltip.
    /// </summary>
    List<RewardTTItem> rewardItems = new List<RewardTTItem>();
    /// <summary>
    /// Holds the GameObjects spawned by DisplayTooltip so the next opening can destroy them;
    /// entries already destroyed elsewhere are skipped by the null check.
    /// </summary>
    List<GameObject> currentRewards = new List<GameObject>();

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy, so Get returns null before Awake runs and after
    /// the panel is destroyed.
    /// </summary>
    static RewardTooltip s_Singleton = null;
    public static RewardTooltip Get()
    {
        return s_Singleton;
    }

    public enum InMenu { SideQuests, Map, Titan }

    /// <summary>
    /// Each item is shown with a fixed range of 1 to 1.
    /// </summary>
    public void OpenTooltip(List<GSItem> items, InMenu menu = InMenu.Titan, Vector2? overridePosition = null)
    {
        m_OverridePosition = null;

        rewardItems.Clear();

        foreach (var t in currentRewards)
        {
            if (t != null)
                Destroy(t);
        }
        currentRewards.Clear();

        for (int i = 0; i < items.Count; i++)
        {
            RewardTTItem tempItem = new RewardTTItem(items[i], 1, 1);
            rewardItems.Add(tempItem);
        }

        DisplayTooltip();
    }

    /// <summary>
    /// Localizes the header key, then passes the result to the string overload.
    /// </summary>
    public void OpenTooltip(List<DB.CraftingDB.QuantityChanceItem> qcItems, Vector2? overridePosition = null, string header = "TXT_SCRIPTS_Generic_Reward")
    {
        m_OverridePosition = overridePosition;
        var localizedHeaderText = LocUtil.Localize(header);
        OpenTooltip(qcItems, localizedHeaderText, overridePosition);
    }

    public void OpenTooltip(List<DB.CraftingDB.QuantityChanceItem> qcItems, string localizedHeaderText, Vector2? overridePosition = null)
    {
        m_OverridePosition = overridePosition;
        headerText.text = localizedHeaderText;

        rewardItems.Clear();

        foreach (var t in currentRewards)
        {
            if (t != null)
                Destroy(t);
        }
        currentRewards.Clear();

        // With a side quest active, the item rows are followed by a synthetic experience row. Its
        // GSItem carries only the ExperienceEvent category, and its min and max are both the
        // quest's giveExp.
        if (currentSideQuest != null)
        {
            foreach (var qcItem in qcItems)
            {
                rewardItems.Add(new RewardTTItem(qcItem.item, qcItem.minQuantity, qcItem.maxQuantity));
            }

            var expRewardItem = new RewardTTItem(new GSItem { category = (int)ItemCategoryDB.ItemCategories.ExperienceEvent }, currentSideQuest.giveExp, currentSideQuest.giveExp);
            rewardItems.Add(expRewardItem);
        }
        else
        {
            foreach (var qcItem in qcItems)
            {
                rewardItems.Add(new RewardTTItem(qcItem.item, qcItem.minQuantity, qcItem.maxQuantity));
            }
        }

        DisplayTooltip();
    }

    /// <summary>
    /// Entries are added to currentRewards as they are created, which is how the next OpenTooltip
    /// finds them to destroy.
    /// </summary>
    void DisplayTooltip()
    {
        listItem_PvpMainHorizontalReward tempScript = null;
        // Instantiate items
        foreach (RewardTTItem r in rewardItems)
        {
            tempScript = listItem_PvpMainHorizontalReward.InstantiateAsQCItem(r.item, r.minquantity, r.maxquantity);
            currentRewards.Add(tempScript.gameObject);
            tempScript.transform.SetParent(rewardSpawnPoint, false);
            tempScript.transform.localScale = Vector3.one;
            tempScript.transform.rotation = Quaternion.identity;
            // A fixed 80 by 100 preferred size for each row, for the parent's layout group.
            var layoutComponent = tempScript.gameObject.AddComponent<LayoutElement>();
            layoutComponent.preferredWidth = 80;
            layoutComponent.preferredHeight = 100;
        }

        // Position panel
        if (m_RectTransform == null) m_RectTransform = GetComponent<RectTransform>();
        // Converts between screen pixels and canvas units; the mouse and screen sizes below are
        // divided by it.
        float scale = Core.Util.GetCanvasScale(m_RectTransform);

        // The panel is enabled briefly and the canvases are forced to update, so mpRT.rect holds
        // the laid-out size for the new rows before the clamp reads it.
        m_MainPanel.gameObject.SetActive(true);
        Canvas.ForceUpdateCanvases();
        m_MainPanel.gameObject.SetActive(false);

        RectTransform mpRT = m_MainPanel.GetComponent<RectTransform>();

        // Position relative to mouse
        Vector2 targetPosition;
        // Without an override, x sits 5 units left of the mouse and y sits 5 units above it, each
        // clamped to keep a 2 unit margin. Example at scale 1, screen 1920 wide, panel 300 wide: a
        // mouse x of 100 gives 95, which is raised to 302.
        if (m_OverridePosition != null)
            targetPosition = m_OverridePosition.Value;
        else
            targetPosition = new Vector2(Mathf.Clamp(Input.mousePosition.x / scale - 5, mpRT.rect.width + 2, Screen.width / scale - 2),
                                            Mathf.Clamp(Input.mousePosition.y / scale + 5, 2, (Screen.height / scale) - mpRT.rect.height - 2));

        m_RectTransform.anchoredPosition = targetPosition;

        // Open
        m_MainPanel.ZoopEvent(true);
    }

    /// <summary>
    /// Hides the panel at startup; it becomes visible only through ZoopEvent(true).
    /// </summary>
    void Awake()
    {
        s_Singleton = this;
        m_MainPanel.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        s_Singleton = null;
    }

    /// <summary>
    /// Any left click closes the panel, including one that lands on the panel itself.
    /// </summary>
    void Update()
    {
        if (Input.GetMouseButtonDown(0) ||
            Input.GetKeyUp(KeyCode.Escape))
        {
            currentSideQuest = null;
            m_MainPanel.ZoopEvent(false);
        }
    }
}
