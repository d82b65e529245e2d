/*
 * Shows one gacha box and lets the user buy pulls from it. Setup asks the server for the user's
 * remaining gacha items, and the reply drives Initialize. Initialize builds the cost, artwork,
 * texts, tabs for other tab-visible gacha boxes in current store events, and one reward row per
 * gacha list. A purchase goes through an IAP, a dedicated gacha buy message or a plain item buy,
 * and a success plays a reward sequence before the pull count and rows are refreshed. From the
 * button press until a callback clears it, m_WaitingOnPurchase and the input blocker stay set, and
 * CloseMenu is ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class menu_GachaBox : GameMenu, IGameMenu
{
    [SerializeField]
    private Image m_HeaderBanner = null;
    [SerializeField]
    private Image m_InsetBackground = null;
    [SerializeField]
    private SpriteSwapper m_Backsplash = null;
    [SerializeField]
    private SpriteSwapper m_ChestImage = null;
    [SerializeField]
    private Text m_HeaderText = null;
    [SerializeField]
    private Text m_InfoText = null;
    [SerializeField]
    private Text m_PurchaseText = null;
    [SerializeField]
    private Text m_PullsRemainingText = null;
    [SerializeField]
    private Text m_TimerText = null;
    [SerializeField]
    private GameObject m_TimerPanel = null;
    [SerializeField]
    private Text m_CostText = null;
    [SerializeField]
    private SpriteSwapper m_CostIcon = null;
    [SerializeField]
    private Button m_PurchaseButton = null;
    [SerializeField]
    private ScrollRect m_RewardsScrollRect = null;
    [SerializeField]
    private listItem_GachaBoxReward m_GachaRewardSample = null;
    [SerializeField]
    private GameObject m_MainPanel = null;
    [SerializeField]
    private GameObject m_ExpendedTooltip = null;
    [SerializeField]
    private listItem_GachaTab m_SampleTab = null;

    /// <summary>
    /// Event whose countdown Update shows; null hides the timer panel. Initialize may overwrite it
    /// several times, so the last matching event it meets wins.
    /// </summary>
    private StoreEvent m_StoreEvent = null;
    private GSStoreItems m_StoreObject = null;
    private GSGachaBox m_GachaBox = null;
    /// <summary>
    /// Built in Initialize from the box or its store object; ButtonPurchase and OnCurrencyUpdated
    /// both read it.
    /// </summary>
    private DB.CraftingDB.CraftCosts m_Cost = null;
    /// <summary>
    /// Total pulls left across the reward rows, summed in InitializeGachaRewards, decremented
    /// locally after each opened box, then replaced by the server's count in SetPullsRemaining.
    /// </summary>
    private int m_PullsRemaining = 0;
    /// <summary>
    /// Set from the button press until a completion, failure or reward-sequence callback; it blocks
    /// a second purchase and closing the menu.
    /// </summary>
    private bool m_WaitingOnPurchase = false;
    /// <summary>
    /// True while the server reply to Setup is pending, so repeated Setup calls in that window are
    /// ignored.
    /// </summary>
    private bool m_SettingUp = false;

    /// <summary>
    /// Pooled tab and reward-row instances reused across setups; the pools only grow, and surplus
    /// entries are hidden instead of destroyed.
    /// </summary>
    private List<listItem_GachaTab> m_Tabs = new List<listItem_GachaTab>(5);
    private List<listItem_GachaBoxReward> m_GachaBoxRewards = new List<listItem_GachaBoxReward>(100);

    public override void CloseMenu()
    {
        // Closing is refused mid-purchase so the pending callbacks still find the store object and
        // gacha box set.
        if (m_WaitingOnPurchase)
        {
            return;
        }

        // Clearing m_StoreObject lets a later Setup with the same store item pass the duplicate-ID
        // check.
        m_StoreObject = null;
        m_GachaBox = null;
        m_StoreEvent = null;

        base.CloseMenu();
    }

    public override void OpenMenu()
    {
        // Only blocks input here; the base OpenMenu runs at the end of Initialize once the server
        // reply has filled the UI.
        LoadingManager.Instance.EnableInputBlocker();
    }

    public void Setup(GSStoreItems storeObject)
    {
        // Skips when a setup is already in flight or when this store object is already the one
        // shown.
        if (m_SettingUp || (m_StoreObject != null && storeObject.ID == m_StoreObject.ID))
        {
            return;
        }

        m_StoreObject = storeObject;

        m_GachaBox = GSGachaBox.ByStoreItemID(m_StoreObject.ID);

        // Cleared so Initialize chooses the timer event again from the current schedule.
        m_StoreEvent = null;

        if (m_GachaBox == null)
        {
            Debug.LogError("menu_GachaBox.Setup: Store object \"" + m_StoreObject.name + "\" with id \"" + m_StoreObject.ID + "\" is not a gacha box.");
            return;
        }

        m_SettingUp = true;

        // Initialize receives the reply, whose gachaItems map gives remaining pulls per gacha
        // list.
        ServerManager.Instance.SendMSG_getUserGachaItems(m_GachaBox.id, Initialize);
    }

    public void ButtonPurchase()
    {
        // A non-IAP item the user cannot afford opens Resupply for the shortfall of the first item
        // cost. For example, a cost of 5 with 2 owned gives dif = 3, and owning none gives the
        // full 5. A cost with no item entries just returns without buying.
        if (m_StoreObject.IAPID <= 0 && !DB.StoreDB.CanAfford(m_Cost, true))
        {
            if (m_Cost.m_ItemCosts != null && m_Cost.m_ItemCosts.Count > 0)
            {
                GSItem reqItem = DB.ItemDB.GetItem(m_Cost.m_ItemCosts[0].type);

                int dif = m_Cost.m_ItemCosts[0].amount;
                if (BlitzHelper.currentUser.items.ContainsKey(m_Cost.m_ItemCosts[0].type))
                {
                    dif -= BlitzHelper.currentUser.items[m_Cost.m_ItemCosts[0].type];
                }

                VillageManager.Instance.OpenMenu<Menu_Resupply>(VillageManager.MenuType.Menu_Resupply, (Menu_Resupply menu) =>
                {
                    menu.Setup(reqItem, menu_Shop.StoreCategory.currencies, dif, true, this, true, null);
                });
            }

            return;
        }

        AudioManager.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Guards against a second tap while a purchase is pending.
        if (!m_WaitingOnPurchase)
        {
            m_PurchaseButton.interactable = false;
            m_WaitingOnPurchase = true;
            LoadingManager.Instance.EnableInputBlocker();

            // For the IAP route only the bool PurchaseCompleted is passed, and it clears the
            // waiting flag and the blocker.
            if (m_StoreObject.IAPID > 0)
            {
                ShopPurchaseManager.Instance.BuyIAP(m_StoreObject, PurchaseCompleted);
            }
            else
            {
                // A positive Cost on the box uses the gacha buy message, and BoxBought routes its
                // response to the success or failure handler. Otherwise the store object is bought
                // as a normal item.
                if (m_GachaBox.Cost > 0)
                {
                    ServerManager.Instance.SendMSG_BuyGacha(m_GachaBox.id, (resp) =>
                    {
                        ShopPurchaseManager.Instance.BoxBought(m_GachaBox, resp, menu_Shop.StoreCategory.packs, PurchaseSucceeded, PurchaseFailed, PurchaseCompleted);
                    });
                }
                else
                {
                    ShopPurchaseManager.Instance.BuyItem(m_StoreObject, menu_Shop.StoreCategory.packs, PurchaseSucceeded, PurchaseFailed, PurchaseCompleted);
                }
            }
        }
    }

    /// <summary>
    /// At zero pulls on a resettable box, every row is reset and the count becomes the sum of their
    /// refreshed pulls, so rows holding 2, 1 and 1 give 4. A count of zero or less greys the button
    /// and shows the expended tooltip.
    /// </summary>
    private void SetPullsRemaining(int pullsRemaining)
    {
        if (pullsRemaining == 0 && m_GachaBox.Resettable > 0)
        {
            for (int i = 0; i < m_GachaBoxRewards.Count; ++i)
            {
                m_GachaBoxRewards[i].Reset();
                pullsRemaining += m_GachaBoxRewards[i].GetPullsRemaining();
            }
        }

        m_PullsRemaining = pullsRemaining;

        LocUtil.AssignText(m_PullsRemainingText, GameUtil.FormatNumber(pullsRemaining));
        UIDesaturater.SetDesaturated(m_PurchaseButton.gameObject, pullsRemaining <= 0);
        m_ExpendedTooltip.SetActive(pullsRemaining <= 0);
    }

    /// <summary>
    /// Redraws the cost display after any currency change using the already built m_Cost.
    /// </summary>
    private void OnCurrencyUpdated(long crownChange, long coinChange, string source)
    {
        DB.StoreDB.DisplayCost(m_Cost, m_CostIcon, m_CostText);
    }

    private void Initialize(ServerObjects.ServerObj_Response response)
    {
        List<StoreEvent> currentEvents = GSStoreEvent.GetSchedulablesForCurrentDate();

        List<GSGachaBox> currentGachaBoxes = new List<GSGachaBox>(currentEvents.Count);

        for (int i = 0; i < currentEvents.Count; ++i)
        {
            // The first event for this store item drives the timer, and Update runs at once to
            // fill the timer text before the next frame.
            if (m_StoreEvent == null && currentEvents[i].storeItemID == m_StoreObject.ID)
            {
                m_StoreEvent = currentEvents[i];
                Update();
            }

            for (int j = 0; j < currentEvents[i].items.Count; ++j)
            {
                if (GSGachaBox.IsGachaBox(currentEvents[i].items[j].storeItemID))
                {
                    GSGachaBox gachaBox = GSGachaBox.ByStoreItemID(currentEvents[i].items[j].storeItemID);

                    // Tab-visible boxes are insertion-sorted by tabSortOrder, and equal orders
                    // keep encounter order because the scan breaks only on a strictly smaller
                    // value. With orders [1,3], a new 2 lands at index 1; a new 3 lands at index
                    // 2, after the existing 3.
                    if (gachaBox.tabVisible)
                    {
                        m_StoreEvent = currentEvents[i];

                        int index = 0;
                        for (; index < currentGachaBoxes.Count; ++index)
                        {
                            if (gachaBox.tabSortOrder < currentGachaBoxes[index].tabSortOrder)
                            {
                                break;
                            }
                        }

                        currentGachaBoxes.Insert(index, gachaBox);
                    }
                }
            }
        }

        // A box with no cost, currency type or cost item falls back to the store object's craft
        // costs. Otherwise the single cost is Cost units of the currency, or of CostItem when no
        // currency type is set.
        if (m_GachaBox.Cost <= 0 && !m_GachaBox.CurrencyType.HasValue && m_GachaBox.CostItem <= 0)
        {
            m_Cost = DB.StoreDB.CalculateCraftCosts(m_StoreObject);
        }
        else
        {
            m_Cost = new DB.CraftingDB.CraftCosts();

            if (!m_GachaBox.CurrencyType.HasValue)
            {
                m_Cost.AddItemCost(m_GachaBox.CostItem, m_GachaBox.Cost);
            }
            else
            {
                m_Cost.AddCurrencyCost((int) m_GachaBox.CurrencyType.Value, m_GachaBox.Cost);
            }
        }

        DB.StoreDB.DisplayCost(m_Cost, m_CostIcon, m_CostText);

        // Images are hidden when the box names no sprite.
        m_Backsplash.gameObject.SetActive(!m_GachaBox.backgroundImage.IsEmpty());
        m_Backsplash.SetSprite(m_GachaBox.backgroundImage, false);

        m_ChestImage.gameObject.SetActive(!m_GachaBox.Chest.IsEmpty());
        m_ChestImage.SetSprite(m_GachaBox.Chest, false);

        LocUtil.LocalizeAndAssignText(m_HeaderText, m_GachaBox.GachaHeaderText);
        LocUtil.LocalizeAndAssignText(m_InfoText, m_GachaBox.BelowChestText);
        LocUtil.LocalizeAndAssignText(m_PurchaseText, m_GachaBox.AboveButtonText);

        // Empty hex strings fall back to fixed default colors.
        UITintable.SetBaseColor(m_HeaderBanner, m_GachaBox.bannerColorHex.IsEmpty() ?
            ColorConstants.rankTeal : ColorConstants.FromHex(m_GachaBox.bannerColorHex));
        UITintable.SetBaseColor(m_InsetBackground, m_GachaBox.backgroundColorHex.IsEmpty() ?
            ColorConstants.storeLightBlue : ColorConstants.FromHex(m_GachaBox.backgroundColorHex));

        InitializeTabs(currentGachaBoxes);
        InitializeGachaRewards(response);

        base.OpenMenu();

        m_SettingUp = false;
        LoadingManager.Instance.DisableInputBlocker();
    }

    /// <summary>
    /// Tabs are created only when more than one box qualifies. With exactly one box or none, every
    /// pooled tab is hidden; otherwise tab i shows box i and is marked selected when its id matches
    /// the current box.
    /// </summary>
    private void InitializeTabs(List<GSGachaBox> currentGachaBoxes)
    {
        // The sample tab is optional; without it no tabs are managed.
        if (m_SampleTab == null)
        {
            return;
        }

        m_SampleTab.gameObject.SetActive(false);

        if (currentGachaBoxes.Count > 1)
        {
            for (int i = m_Tabs.Count; i < currentGachaBoxes.Count; ++i)
            {
                listItem_GachaTab newTab = GameObject.Instantiate(m_SampleTab);
                newTab.transform.SetParent(m_SampleTab.transform.parent, false);
                m_Tabs.Add(newTab);
            }
        }

        for (int i = 0; i < m_Tabs.Count; ++i)
        {
            if (currentGachaBoxes.Count == 1 || i >= currentGachaBoxes.Count)
            {
                m_Tabs[i].gameObject.SetActive(false);
            }
            else
            {
                m_Tabs[i].Initialize(currentGachaBoxes[i], Core.Str.Equals(currentGachaBoxes[i].id, m_GachaBox.id));
            }
        }
    }

    private void InitializeGachaRewards(ServerObjects.ServerObj_Response response)
    {
        m_GachaRewardSample.gameObject.SetActive(false);

        List<GSGachaList> gachaLists = GSGachaList.ByGachaBoxID(m_GachaBox.id);

        // Grows the row pool to the number of gacha lists for this box.
        for (int i = m_GachaBoxRewards.Count; i < gachaLists.Count; ++i)
        {
            listItem_GachaBoxReward newCardSlot = GameObject.Instantiate(m_GachaRewardSample);
            newCardSlot.transform.SetParent(m_GachaRewardSample.transform.parent, false);
            m_GachaBoxRewards.Add(newCardSlot);
        }

        m_PullsRemaining = 0;

        for (int i = 0; i < m_GachaBoxRewards.Count; ++i)
        {
            if (i >= gachaLists.Count)
            {
                m_GachaBoxRewards[i].Clear();
                m_GachaBoxRewards[i].gameObject.SetActive(false);
            }
            else
            {
                // A list with no entry in the server's gachaItems map, or a null map, gets 0
                // pulls.
                int pullsRemaining = (response.gachaItems != null && response.gachaItems.ContainsKey(gachaLists[i].id) ? 
                    response.gachaItems[gachaLists[i].id].quantity : 0);

                m_GachaBoxRewards[i].Initialize(gachaLists[i], pullsRemaining, gachaLists[i].Quantity);

                // The total comes from each row's own count after Initialize, not from the raw
                // server quantity.
                m_PullsRemaining += m_GachaBoxRewards[i].GetPullsRemaining();
            }
        }

        SetPullsRemaining(m_PullsRemaining);

        // Resets the scroll rect back to the top, as well as velocity so it doesn't continue moving.
        m_RewardsScrollRect.verticalNormalizedPosition = 1;
        m_RewardsScrollRect.StopMovement();
    }

    /// <summary>
    /// Marks each active row whose list id matches the pulled list. The server's gachaItemsLeft
    /// then replaces the locally decremented total.
    /// </summary>
    private void UpdateGachaRewardBox(ServerObjects.ServerObj_Response respObj)
    {
        for (int i = 0; i < m_GachaBoxRewards.Count; ++i)
        {
            if (!m_GachaBoxRewards[i].gameObject.activeSelf)
            {
                continue;
            }

            if (m_GachaBoxRewards[i].GetGachaListItem().id == respObj.gacha.gachaItemListID)
            {
                m_GachaBoxRewards[i].Pulled();
            }
        }

        SetPullsRemaining(respObj.gacha.gachaItemsLeft);
    }

    /// <summary>
    /// Ends the purchase state for the IAP route and for the BoxBought and BuyItem calls.
    /// </summary>
    private void PurchaseCompleted(bool success)
    {
        m_WaitingOnPurchase = false;
        LoadingManager.Instance.DisableInputBlocker();
    }

    private void PurchaseCompleted(GSStoreItems selectedItem, ServerObjects.ServerObj_Response respObj)
    {
    }

    private void PurchaseCompleted(ServerObjects.ServerObj_Response respObj)
    {
    }

    /// <summary>
    /// A null response is logged and skips the reward sequence, but currency is still pushed to
    /// listeners either way.
    /// </summary>
    private void PurchaseSucceeded(GSStoreItems selectedItem, ServerObjects.ServerObj_Response respObj)
    {
        if (respObj == null)
        {
            Debug.LogError("menu_GachaBox.PurchaseSucceeded: Null server response object for craft with id \"" + m_StoreObject.craftingID +
                "\", on store object with id \"" + m_StoreObject.ID + "\" from gacha box with id \"" + m_GachaBox.id);
        }
        else
        {
            OpenBox(respObj);
        }

        CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "GachaBox");
    }

    /// <summary>
    /// Same handling as the overload above, for callbacks that carry no store item.
    /// </summary>
    private void PurchaseSucceeded(ServerObjects.ServerObj_Response respObj)
    {
        if (respObj == null)
        {
            Debug.LogError("menu_GachaBox.PurchaseSucceeded: Null server response object for craft with id \"" + m_StoreObject.craftingID +
                "\", on store object with id \"" + m_StoreObject.ID + "\" from gacha box with id \"" + m_GachaBox.id);
        }
        else
        {
            OpenBox(respObj);
        }

        CurrencyManager.updateCurrency(BlitzHelper.currentUser.currency, "GachaBox");
    }

    /// <summary>
    /// The pulled rewards play first. The purchase state is cleared and the button is re-enabled
    /// only when pulls remain. The count is then decremented and the rows are refreshed from the
    /// response's gacha data.
    /// </summary>
    private void OpenBox(ServerObjects.ServerObj_Response respObj)
    {
        VillageManager.Instance.OpenMenu<RewardSequenceScreen>(VillageManager.MenuType.Menu_RewardSequence, (RewardSequenceScreen menu) =>
        {
            menu.Setup(respObj, RewardSequenceScreen.Skintype.GotachBox, () =>
            {
                m_WaitingOnPurchase = false;
                LoadingManager.Instance.DisableInputBlocker();
                m_PurchaseButton.interactable = m_PullsRemaining > 0;

                if (respObj.gacha == null)
                {
                    Debug.LogError("menu_GachaBox.PurchaseSucceeded: Null gacha object on server response object for craft with id \"" + m_StoreObject.craftingID +
                        "\", on store object with id \"" + m_StoreObject.ID + "\" from gacha box with id \"" + m_GachaBox.id);
                }
                else
                {
                    --m_PullsRemaining;
                    UpdateGachaRewardBox(respObj);
                }
            }, null);
        });
    }

    /// <summary>
    /// The purchase state is restored inside the failure menu's setup callback, so input stays
    /// blocked until that menu has opened.
    /// </summary>
    private void PurchaseFailed(GSStoreItems selectedItem, ServerObjects.ServerObj_Response respObj)
    {
        VillageManager.Instance.OpenMenu<menu_ShopBuyFailed>(VillageManager.MenuType.Menu_ShopBuyFailed, (menu_ShopBuyFailed menu) =>
        {
            menu.Setup();
            m_WaitingOnPurchase = false;
            LoadingManager.Instance.DisableInputBlocker();
            m_PurchaseButton.interactable = m_PullsRemaining > 0;
        });
    }

    /// <summary>
    /// Same handling as the overload above, for callbacks that carry no store item.
    /// </summary>
    private void PurchaseFailed(ServerObjects.ServerObj_Response respObj)
    {
        VillageManager.Instance.OpenMenu<menu_ShopBuyFailed>(VillageManager.MenuType.Menu_ShopBuyFailed, (menu_ShopBuyFailed menu) =>
        {
            menu.Setup();
            m_WaitingOnPurchase = false;
            LoadingManager.Instance.DisableInputBlocker();
            m_PurchaseButton.interactable = m_PullsRemaining > 0;
        });
    }

    /// <summary>
    /// The currency listener is attached only while the menu is enabled, so hidden menus do not
    /// redraw costs.
    /// </summary>
    private void OnEnable()
    {
        CurrencyManager.OnCurrencyUpdate += OnCurrencyUpdated;
    }

    private void OnDisable()
    {
        CurrencyManager.OnCurrencyUpdate -= OnCurrencyUpdated;
    }

    /// <summary>
    /// Runs every frame and truncates the event's remaining time to whole seconds for the countdown
    /// text.
    /// </summary>
    private void Update()
    {
        if (m_StoreEvent != null)
        {
            m_TimerPanel.SetActive(true);
            LocUtil.AssignText(m_TimerText, TimeStringConverter.SecToString((int) m_StoreEvent.schedule.timeRemaining.TotalSeconds,
                TimeStringConverter.timeFormat.dayHourMinSec_Letters));
        }
        else
        {
            m_TimerPanel.SetActive(false);
        }
    }

    public override void UpdateAfterRessuply()
    {
        // Re-runs Setup with the current store object once a resupply finishes.
        Setup(m_StoreObject);
    }

    public void ChangeTopConfig()
    {
        // Does nothing when no VillageManager instance exists.
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, true, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }
}
