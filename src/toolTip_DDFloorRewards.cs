/*
 * Same toggle tooltip pattern, used for a floor's rewards. It is placed at the target's position
 * and shows a coin panel plus one panel per distinct item, built through menu_DraftDungeon helpers
 * from a hidden template.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ZoopAnimation))]
public class toolTip_DDFloorRewards : MonoBehaviour
{
    public listItem_DailyQuestReward m_SourceRewardPanel = null;

    private ZoopAnimation m_Animation;
    private bool m_Init = false;
    private List<listItem_DailyQuestReward> m_RewardPanels = new List<listItem_DailyQuestReward>(3);

    private void Awake()
    {
        if (!m_Init)
        {
            gameObject.SetActive(false);
        }
    }

    private void Init()
    {
        if (m_Init)
        {
            return;
        }
        m_Init = true;

        m_Animation = GetComponent<ZoopAnimation>();
        // Unlike the enemies tooltip, the template is hidden only once, here.
        m_SourceRewardPanel.gameObject.SetActive(false);
    }

    public void Initialize(RectTransform target, GSDraftDungeonReward floorReward)
    {
        Init();

        if (gameObject.activeSelf)
        {
            Close();
        }
        else
        {
            transform.position = target.position;
            m_Animation.ZoopEvent(true);

            foreach (listItem_DailyQuestReward rewardPanel in m_RewardPanels)
            {
                Destroy(rewardPanel.gameObject);
            }
            m_RewardPanels.Clear();

            // A null reward still opens the tooltip, just with no panels.
            if (floorReward != null)
            {
                menu_DraftDungeon.AddCurrencyPanel(m_SourceRewardPanel, m_RewardPanels, floorReward.coins, 2);
                // Example: a flattened list [A, A, B] gives counts {A: 2, B: 1}, so two panels are
                // built, A with 2 and B with 1.
                List<GSItem> itemData = DB.CraftingDB.FlattenItem(floorReward.itemID);
                Dictionary<int, int> itemCount = DB.ItemDB.ItemCounts(itemData);
                // Each item ID gets one panel, showing the total count
                // for that ID.
                HashSet<int> shownItemIDs = new HashSet<int>();
                foreach (GSItem item in itemData)
                {
                    if (shownItemIDs.Add(item.ID))
                    {
                        menu_DraftDungeon.AddItemPanel(m_SourceRewardPanel, m_RewardPanels, item, itemCount[item.ID]);
                    }
                }
            }
        }
    }

    private void Close()
    {
        if (!m_Animation.IsZooping())
        {
            m_Animation.ZoopEvent(false);
        }
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            Close();
        }
    }
}
