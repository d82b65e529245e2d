/*
 * Lists the current user's pets for one character. It leaves out pets equipped to that character
 * and sold pets. Each listed pet has a PetItemData entry in the scroll box, keyed by petID, plus
 * its ID in a matching set. Pet manager events add, remove or refresh entries and then re-sort.
 * Sorting cycles through five comparisons whose index is saved in player prefs. Mass sell works in
 * steps: the first click turns it on, taps mark pets, a second click opens a confirmation, and
 * confirming credits soft currency locally, removes the items and sends the sell request to the
 * server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using ServerObjects;

public class submenu_Pets : GameMenu, IGameMenu
{
    [SerializeField]
    private RectTransform m_BackgroundRect = null;
    [SerializeField]
    private ScrollBox2 m_ScrollBox = null;
    [SerializeField]
    private submenu_PetInfo m_PetInfo = null;

    [Header("Sorting")]
    [SerializeField]
    private Button m_SortButton = null;
    [SerializeField]
    private Text m_SortButtonText = null;

    [Header("Mass Sell")]
    [SerializeField]
    private Button m_MassSellButton = null;
    [SerializeField]
    private GameObject[] m_MassSellInactiveObjects = null;
    [SerializeField]
    private GameObject[] m_MassSellActiveObjects = null;
    [SerializeField]
    private Text m_MassSellButtonText = null;
    [SerializeField]
    private Text m_MassSellPriceText = null;

    /// <summary>
    /// The order here is the cycle order of the sort button, and the saved index points into it.
    /// For example, index 4 (equipped) wraps back to 0 (level).
    /// </summary>
    PetSorting.SortingMethod[] m_SortingMethods = new PetSorting.SortingMethod[]{
        new PetSorting.SortingMethod(PetSorting.CompareByLevel, "TXT_SCRIPTS_Pets_SortByLevel"),
        new PetSorting.SortingMethod(PetSorting.CompareByRarity, "TXT_SCRIPTS_Pets_SortByRarity"),
        new PetSorting.SortingMethod(PetSorting.CompareByRace, "TXT_SCRIPTS_Pets_SortByRace"),
        new PetSorting.SortingMethod(PetSorting.CompareByNewest, "TXT_SCRIPTS_Pets_SortByNewest"),
        new PetSorting.SortingMethod(PetSorting.CompareByEquipped, "TXT_SCRIPTS_Pets_SortByEquipped")
    };

    private bool m_Initialized = false;
    /// <summary>
    /// True while mass-sell mode is on and taps mark pets for sale.
    /// </summary>
    private bool m_MassSellIsActive = false;
    /// <summary>
    /// True while the confirmation popup is open. It stops Update from cancelling mass sell on
    /// clicks outside the panel.
    /// </summary>
    private bool m_MassSellConfirmIsActive = false;
    /// <summary>
    /// Blocks the sort button while set, and is reset when an animated sort completes.
    /// </summary>
    private bool m_IsSorting = false;
    private Canvas m_Canvas = null;
    private listItem_CollectionPet m_ListItemPrefab = null;
    /// <summary>
    /// The entry whose pet is shown in the info panel and glows in the list. It is null when
    /// nothing is selected.
    /// </summary>
    private PetItemData m_SelectedItemData = null;
    /// <summary>
    /// Every listed pet's scroll-box data, keyed by petID. CreateListItem and RemoveListItems keep
    /// it in step with the ID set below.
    /// </summary>
    private Dictionary<int, PetItemData> m_ScrollBoxData = new Dictionary<int, PetItemData>();
    private HashSet<int> m_ListItemPetIDs = new HashSet<int>();
    /// <summary>
    /// Pets marked for the pending mass sell. Only unequipped pets are added.
    /// </summary>
    private HashSet<Pet> m_MassSellPets = new HashSet<Pet>();
    private Character m_Character = null;

    private const string SORTING_INDEX_KEY = "PetSortingIndex";

    public submenu_PetInfo petInfo { get { return m_PetInfo; } }

    public Character character { get { return m_Character; } }

    /// <summary>
    /// Saved in player prefs so the chosen order survives reopening the menu. It defaults to 0,
    /// sort by level.
    /// </summary>
    private int CurrentSortingIndex
    {
        get { return BlitzPlayerPrefs.GetInt(SORTING_INDEX_KEY, 0); }
        set { BlitzPlayerPrefs.SetInt(SORTING_INDEX_KEY, value); }
    }

    private void Awake()
    {
        // Used in Update to get the camera for the outside-click test.
        m_Canvas = GetComponentInParent<Canvas>();
    }

    protected override void OnEnable()
    {
        // NOTE: Events are setup here instead of Initialize since Pets can be given while this menu is closed (i.e. In Cinematics)
        PetManager.OnPetEquipped += OnPetEquipped;
        PetManager.OnPetUpgraded += OnPetUpgraded;
        PetManager.OnPetSold += OnPetSold;

        base.OnEnable();
    }

    protected override void OnDisable()
    {
        PetManager.OnPetEquipped -= OnPetEquipped;
        PetManager.OnPetUpgraded -= OnPetUpgraded;
        PetManager.OnPetSold -= OnPetSold;

        // Leaving the menu drops any mass-sell selection and restores the button state.
        CancelMassSell();

        // The parent menu may be absent, so the preview and info closing is guarded.
        menu_HeroCollections menu = GetComponentInParent<menu_HeroCollections>();
        if (menu != null)
        {
            menu.ClosePetPreviews();
            menu.ClosePetInfo();
        }

        base.OnDisable();
    }

    protected override void Update()
    {
        base.Update();

        // While mass sell is active and no confirmation is open, a press outside the background
        // rect cancels mass sell.
        if (m_MassSellIsActive && !m_MassSellConfirmIsActive && Input.GetMouseButtonDown(0))
        {
            if (!RectTransformUtility.RectangleContainsScreenPoint(m_BackgroundRect, Input.mousePosition, m_Canvas.GetWorldCamera()))
            {
                CancelMassSell();
            }
        }
    }

    #region Opening/Closing

    /// <summary>
    /// Setup this instance.
    /// </summary>
    /// <param name="character">Character.</param>
    public void Setup(Character character)
    {
        // initialize everything if this is the first setup
        if (!m_Initialized)
        {
            // The character must be stored before InitializeInternal, because SetupGridList reads
            // it to skip equipped pets.
            m_Character = character;
            InitializeInternal();
            UpdateMassSellState();
            // The first fill uses the instant sort, not the animated one.
            SnapPets(m_SortingMethods[CurrentSortingIndex].comparison);
            m_SortButtonText.text = m_SortingMethods[CurrentSortingIndex].localizedButtonText;
            DB.StoryDB.DoTutorialStoryIfNotDone("Hero Pets");
        }
        // only setup new listitems and remove unequipped listitems
        else if (m_Character != character)
        {
            // setup all the newly equipped pets
            var pets = m_Character.GetAllEquippedPets();
            // The pets read here are the previous character's equipped pets, which had no list
            // items while it was selected. For example, switching from a hero with pets 1 and 2 to
            // one with pet 3 adds 1 and 2 here, then removes 3 below.
            var listitemToAdd = new List<PetItemData>();
            for (int i = 0; i < pets.Length; i++)
            {
                PetItemData qPetItem = null;
                m_ScrollBoxData.TryGetValue(pets[i].petID, out qPetItem);
                if (qPetItem == null)
                {
                    // CreateListItem also records the data in m_ScrollBoxData, so the later
                    // removal and lookups see it.
                    listitemToAdd.Add(CreateListItem(pets[i]));
                }
            }
            // add the newly equipped pets as listitem
            m_ScrollBox.AddItems(listitemToAdd, GetListItemPrefab().gameObject);
            // remove the unequipped listitem
            m_Character = character;
            // Now reads the new character's equipped pets, which must leave the list.
            pets = m_Character.GetAllEquippedPets();
            RemoveListItems(pets);
            SnapPets(m_SortingMethods[CurrentSortingIndex].comparison);
            UpdatePetListDisplay();
        }
            
        // Runs on every Setup, including when the character hasn't changed.
        GetComponentInParent<menu_HeroCollections>().OpenPetPreviews();
    }

    /// <summary>
    /// Updates the pet list display.
    /// </summary>
    public void UpdatePetListDisplay()
    {
        // Only items currently visible in the scroll box are refreshed.
        m_ScrollBox.PerformActionOnEachVisibleData<listItem_CollectionPet>(item => item.UpdateDisplay());
    }

    public bool MassSellIsActive()
    {
        return m_MassSellIsActive;
    }

    /// <summary>
    /// Called when a pet is equipped
    /// </summary>
    /// <param name="pet">Pet.</param>
    public void OnPetEquipped(Pet pet)
    {
        // Forwards to the private handler with an empty source.
        OnPetEquipped(pet, string.Empty);
    }


    /// <summary>
    /// Called when a pet is unequipped.
    /// </summary>
    /// <param name="pet">Pet.</param>
    public void OnPetUnequipped(Pet pet)
    {
        // Passes false, so the handler clears the selection instead of selecting the pet.
        OnPetUnequipped(pet, false);
    }

    /// <summary>
    /// Called when a pet is sold.
    /// </summary>
    /// <param name="pet">Pet.</param>
    public void OnPetSold(Pet pet)
    {
        OnPetSold(pet, string.Empty);
    }

    public void DeselectSelectedPet()
    {
        if (m_SelectedItemData != null)
        {
            // Both the data's glow flag and the on-screen item are cleared, so they stay
            // consistent.
            m_SelectedItemData.GlowState = false;

            m_ScrollBox.PerformActionOnData<listItem_CollectionPet>(m_SelectedItemData, (item) =>
                {
                    item.SetGlowActive(false);
                });

            m_SelectedItemData = null;
        }
    }

    #endregion

    #region Setup methods

    private void InitializeInternal()
    {
        // Guards against adding the button listeners twice, which would run each handler twice per
        // click.
        if (!m_Initialized)
        {
            m_SortButton.onClick.AddListener(OnSortButtonClicked);
            m_MassSellButton.onClick.AddListener(OnMassSellButtonClicked);

            SetupGridList();

            m_Initialized = true;
        }
    }

    private void SetupGridList()
    {
        var equippedPets = new List<Pet>(m_Character.GetAllEquippedPets());
        foreach (var pet in BlitzHelper.currentUser.pets.Values)
        {
            // Pets are matched by petID, not by reference, against this character's equipped pets.
            if (equippedPets.Exists((Pet match) =>
                {
                    return (match.petID == pet.petID);
                }))
            {
                // equipped - skipping
            }
            else
            {
                // The return value is ignored because CreateListItem has already stored the data
                // in m_ScrollBoxData. It skips sold pets.
                CreateListItem(pet);
            }
        }

        // Adds everything collected above in one call.
        m_ScrollBox.AddItems(new List<PetItemData>(m_ScrollBoxData.Values), GetListItemPrefab().gameObject);
    }

    #endregion

    /// <summary>
    /// Gets the listitem prefab.
    /// </summary>
    /// <returns>The list item prefab.</returns>
    private listItem_CollectionPet GetListItemPrefab()
    {
        if (m_ListItemPrefab == null)
        {
            // Loaded once on first use and cached.
            m_ListItemPrefab = Resources.Load<listItem_CollectionPet>(ResourcePaths.LISTITEM_COLLECTIONPET_RESOURCES_PATH);
        }

        return m_ListItemPrefab;
    }

    /// <summary>
    /// Creates a new listitem for the given pet. If the pet is either sold or already has a listitem, it will return null.
    /// </summary>
    /// <returns>The list item, or <c>null</c>.</returns>
    /// <param name="pet">Pet.</param>

    private PetItemData CreateListItem(Pet pet)
    {
        // Both checks are needed: a sold pet must never reappear, and a second Add with the same
        // petID would make Dictionary.Add throw.
        if (!m_PetInfo.IsPetSold( pet.petID ) &&
            !m_ListItemPetIDs.Contains( pet.petID ) )
        {
            PetItemData data = new PetItemData(pet, this, OnPetTapped);
            m_ScrollBoxData.Add(pet.petID, data);

            m_ListItemPetIDs.Add(pet.petID);

            return data;
        }
        return null;
    }

    private void RemoveListItems(IEnumerable<Pet> pets)
    {
        // Collects all matching entries first, so the scroll box removes them in a single call.
        var scrollBox2m_DataList = new List<ScrollBox2DataSource>();
        foreach (Pet pet in pets)
        {
            PetItemData data = null;
            m_ScrollBoxData.TryGetValue(pet.petID, out data);

            if (data != null)
            {
                // The key is removed from both the dictionary and the ID set so the two stay in
                // step. Pets without an entry are skipped.
                m_ScrollBoxData.Remove(data.Pet.petID);
                m_ListItemPetIDs.Remove(pet.petID);
                scrollBox2m_DataList.Add(data);
            }
        }

        m_ScrollBox.RemoveMultiple(scrollBox2m_DataList);
    }

    #region Event handler

    private void OnPetEquipped(Pet pet, string source)
    {
        PetItemData data = null;
        m_ScrollBoxData.TryGetValue(pet.petID, out data);

        if (data != null)
        {
            // HashSet.Remove returns true only if the pet was marked, so the sell text is
            // refreshed only when its count changed.
            if (m_MassSellPets.Remove(data.Pet))
            {
                // if the pet that was just equipped was in our mass sell list, remove it and update the sell text
                UpdateMassSellButtonText();
            }

            // An equipped pet leaves the list, and the rest are re-sorted with the saved method.
            RemoveListItems(new Pet[]{ data.Pet });
            SnapPets(m_SortingMethods[CurrentSortingIndex].comparison);
        }
    }

    private void OnPetUnequipped(Pet pet, bool selectPet)
    {
        PetItemData data = null;
        m_ScrollBoxData.TryGetValue(pet.petID, out data);

        // A pet that isn't listed gets a new item and a re-sort. One that is listed only has its
        // display refreshed.
        if (data == null)
        {
            data = CreateListItem(pet);

            m_ScrollBox.AddItem(data, GetListItemPrefab().gameObject);
            
            SnapPets(m_SortingMethods[CurrentSortingIndex].comparison);
        }
        else
        {
            m_ScrollBox.PerformActionOnData<listItem_CollectionPet>(data, (item) =>
                {
                    item.UpdateDisplay();
                });
        }

        // The earlier selection loses its glow before the selection changes.
        if (m_SelectedItemData != null)
        {
            m_SelectedItemData.GlowState = false;

            m_ScrollBox.PerformActionOnData<listItem_CollectionPet>(m_SelectedItemData, (item) =>
                {
                    item.SetGlowActive(false);
                });
        }

        // Only the private call with true selects the pet. The public overload passes false, which
        // leaves nothing selected.
        if (selectPet)
        {
            m_SelectedItemData = data;
            m_SelectedItemData.GlowState = true;

            m_ScrollBox.PerformActionOnData<listItem_CollectionPet>(m_SelectedItemData, (item) =>
                {
                    item.SetGlowActive(true);
                });
        }
        else
        {
            m_SelectedItemData = null;
        }
    }

    private void OnPetUpgraded(Pet pet, string source)
    {
        PetItemData data = null;
        m_ScrollBoxData.TryGetValue(pet.petID, out data);

        if (data != null)
        {
            m_ScrollBox.PerformActionOnData<listItem_CollectionPet>(data, (item) =>
                {
                    item.UpdateDisplay();
                });
        }
    }

    private void OnPetSold(Pet pet, string source)
    {
        // Pets without a list item, such as ones equipped to this character, are ignored.
        if (m_ScrollBoxData.ContainsKey(pet.petID))
        {
            RemoveListItems(new Pet[]{ pet });
            SnapPets(m_SortingMethods[CurrentSortingIndex].comparison);
        }
    }

    #endregion

    #region Button handlers

    private void OnPetTapped(Pet pet)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.SELECT_PET);

        if ( m_SelectedItemData != null )
        {
            m_SelectedItemData.GlowState = false;

            m_ScrollBox.PerformActionOnData<listItem_CollectionPet>(m_SelectedItemData, (item) =>
                {
                    item.SetGlowActive(false);
                });
        }

        // TryGetValue writes null when the pet isn't listed, which clears the selection.
        m_ScrollBoxData.TryGetValue(pet.petID, out m_SelectedItemData);

        m_PetInfo.Setup(pet, m_Character);

        // In mass-sell mode a tap both opens the pet's info and toggles its mark.
        if (m_MassSellIsActive)
        {
            ToggleMassSellForItem(m_SelectedItemData);
        }
    }

    private void OnSortButtonClicked()
    {
        if (!m_IsSorting)
        {
            // Cycles the saved index: with five methods, 4 becomes 0. Unlike SnapPets, this sort
            // is animated.
            CurrentSortingIndex = (CurrentSortingIndex + 1) % m_SortingMethods.Length;
            SortPets(m_SortingMethods[CurrentSortingIndex].comparison);
            m_SortButtonText.text = m_SortingMethods[CurrentSortingIndex].localizedButtonText;
        }
    }

    #region MassSell Methods

    private void OnMassSellButtonClicked()
    {
        // There are three outcomes. If mass sell is off, it turns on. If it is on with marked
        // pets, a confirmation opens. If it is on with none marked, it turns off.
        if (!m_MassSellIsActive)
        {
            // Toggle mass sell.

            m_MassSellIsActive = true;

            // A pet already selected and equipped to no one is marked right away.
            if (m_SelectedItemData != null && m_SelectedItemData.Pet.equippedTo == null)
            {
                ToggleMassSellForItem(m_SelectedItemData);
            }
        }
        else if (m_MassSellPets.Count > 0)
        {
            // Confirm sell.

            m_MassSellConfirmIsActive = true;
            var title = ScriptLocalization.TXT_SCRIPTS_MassSellPetPopup_Title;
            var desc = LocUtil.Localize("TXT_SCRIPTS_MassSellPetPopup_Description", m_MassSellPets.Count);
            var confirmText = ScriptLocalization.TXT_SCRIPTS_Pets_Sell.ToUpper();
            var cancelText = ScriptLocalization.TXT_UI_Generic_Cancel;
            Color confirmColor = ColorConstants.buttonYellow;
            Color cancelColor = ColorConstants.buttonRed;
            PopupManager.Instance().NewConfirmationPopup(title, desc, confirmText, cancelText, OnMassSellConfirmed, OnMassSellCanceled, confirmColor, cancelColor);
        }
        else
        {
            // Cancel mass sell

            m_MassSellIsActive = false;
        }

        // Runs after every branch so the objects, button text and info panel match the new mode.
        UpdateMassSellState();
    }

    /// <summary>
    /// Confirms the mass sell.
    /// </summary>
    private void OnMassSellConfirmed()
    {
        m_MassSellConfirmIsActive = false;

        // The price is summed before the set is cleared and credited locally before the server
        // replies.
        var price = GetMassSellPrice();
        var currency = BlitzHelper.currentUser.currency;
        currency[CurrencyManager.SOFT_CURRENCY_TYPE] += price;
        CurrencyManager.updateCurrency(currency, "Mass Sell Pets");

        var ids = new List<int>();
        var removeionData = new List<Pet>();
        // Cleared before the final UpdateMassSellState so the button goes back to its inactive
        // look.
        m_MassSellIsActive = false;
        foreach (Pet pet in m_MassSellPets)
        {
            ids.Add(pet.petID);
            removeionData.Add(pet);
        }
        // Uses the collected list rather than the set itself, because the set is cleared right
        // after.
        RemoveListItems(removeionData);
        SnapPets(m_SortingMethods[CurrentSortingIndex].comparison);
        m_MassSellPets.Clear();

        ServerManager.Instance.SendMSG_villageSellPet(ids, (ServerObj_Response response) =>
            {
                // send pet removal to HeroInfo
                foreach (PetRemovedObj removalObj in response.petsRemoved)
                {
                    // If the info panel is showing a pet the server reports as removed, the panel
                    // is told about it.
                    if (m_PetInfo.GetPet().petID == removalObj.petID)
                    {
                        m_PetInfo.OnMassSellConfirmed();
                    }
                }
            });



        UpdateMassSellState();
    }

    /// <summary>
    /// Cancels the mass sell.
    /// </summary>
    private void OnMassSellCanceled()
    {
        // The flag is cleared first so the outside-click check works again.
        m_MassSellConfirmIsActive = false;

        CancelMassSell();
    }

    /// <summary>
    /// Cancels the mass sell.
    /// </summary>
    private void CancelMassSell()
    {
        // Does nothing when mass sell is off. Otherwise it clears the flag on every marked pet's
        // data and list item before emptying the set.
        if (m_MassSellIsActive)
        {
            m_MassSellIsActive = false;

            foreach (Pet pet in m_MassSellPets)
            {
                PetItemData data = null;
                m_ScrollBoxData.TryGetValue(pet.petID, out data);

                data.MassSellState = false;

                m_ScrollBox.PerformActionOnData<listItem_CollectionPet>(data, (item) => 
                    {
                        item.SetMassSellState(false);
                    });
            }

            m_MassSellPets.Clear();

            UpdateMassSellState();
        }
    }

    /// <summary>
    /// Updates the state of the mass sell button to reflect whether it's activated, and whether any cards are selected to be sold.
    /// </summary>
    private void UpdateMassSellState()
    {
        // Null entries in either array are skipped.
        for (int i = 0; i < m_MassSellActiveObjects.Length; i++)
        {
            if (m_MassSellActiveObjects[i] != null)
            {
                m_MassSellActiveObjects[i].SetActive(m_MassSellIsActive);
            }
        }

        for (int i = 0; i < m_MassSellInactiveObjects.Length; i++)
        {
            if (m_MassSellInactiveObjects[i] != null)
            {
                m_MassSellInactiveObjects[i].SetActive(!m_MassSellIsActive);
            }
        }

        UpdateMassSellButtonText();
        // Tells the info panel whether mass sell is active.
        m_PetInfo.OnMassSellActivated(m_MassSellIsActive);
    }

    /// <summary>
    /// Updates the mass sell button text.
    /// </summary>
    private void UpdateMassSellButtonText()
    {
        if (m_MassSellIsActive)
        {
            // Shows the number of marked pets and their rounded total price.
            m_MassSellButtonText.text = LocUtil.Localize("TXT_SCRIPTS_Pets_SellMultiple", m_MassSellPets.Count);
            m_MassSellPriceText.text = LocUtil.Localize("TXT_UI_HeroCollection_SellPet_Cost", GetMassSellPrice());
        }
        else
        {
            m_MassSellButtonText.text = LocUtil.Localize("TXT_SCRIPTS_Pets_Sell");
        }
    }

    /// <summary>
    /// Toggles whether or not the given pet data should be sold in the mass sell.
    /// </summary>
    /// <param name="data"></param>
    private void ToggleMassSellForItem(PetItemData data)
    {
        // Data is null when the tapped pet has no list item, and then nothing happens.
        if (data == null)
        {
            return;
        }

        // Any pet equipped to some character is refused with a tooltip instead of being marked.
        if (data.Pet.equippedTo == null)
        {
            // NOTE: No need to update the listitem display from this data because the big popup buttons overlay on top of it
            if (m_MassSellPets.Contains(data.Pet))
            {
                m_MassSellPets.Remove(data.Pet);
                data.MassSellState = false;

                m_ScrollBox.PerformActionOnData<listItem_CollectionPet>(data, (item) =>
                    {
                        item.SetMassSellState(false);
                    });
            }
            else
            {
                m_MassSellPets.Add(data.Pet);
                data.MassSellState = true;

                m_ScrollBox.PerformActionOnData<listItem_CollectionPet>(data, (item) =>
                    {
                        item.SetMassSellState(true);
                    });
            }

            UpdateMassSellButtonText();
        }
        else
        {
            Tooltip.Get().OpenTooltip("CantSellPet_EquippedPet", 3f);
        }
    }

    private int GetMassSellPrice()
    {
        float price = 0.0f;
        foreach (Pet pet in m_MassSellPets)
        {
            // Prices are summed as floats and rounded once. For example, 12.4 + 12.4 = 24.8 gives
            // 25, whereas rounding each price first would give 24.
            price += pet.sellPrice;
        }

        return Mathf.RoundToInt(price);
    }

    #endregion

    #endregion

    /// <summary>
    /// Sorts the pets using the given comparison, and performs the sorting through a conveyor belt animation.
    /// </summary>
    /// <param name="comparison">Comparison.</param>
    private void SortPets(Comparison<Pet> comparison)
    {
        // The completion callback resets m_IsSorting, which lets the sort button work again.
        m_ScrollBox.SortAnimated(
            (x, y) =>             
            {
                return ComparePets(x, y, comparison);
            },
            () =>
            {
                m_IsSorting = false;
            });
    }

    /// <summary>
    /// Sorts the pets using the given comparison instantaneously.
    /// </summary>
    /// <param name="comparison">Comparison.</param>
    private void SnapPets(Comparison<Pet> comparison)
    {
        // The same comparison as SortPets, applied at once with no animation.
        m_ScrollBox.Sort(
            (x, y) =>
            {
                return ComparePets(x, y, comparison);
            });
    }

    /// <summary>
    /// Compares two ScrollBox2DataSource that are actually PetItemData
    /// </summary>
    /// <returns>The comparison result.</returns>
    /// <param name="x">The first item.</param>
    /// <param name="y">The second item.</param>
    /// <param name="comparison">Comparison.</param>
    private int ComparePets(ScrollBox2DataSource x, ScrollBox2DataSource y, Comparison<Pet> comparison)
    {
        PetItemData dataX = x as PetItemData;
        PetItemData dataY = y as PetItemData;

        // An entry that isn't PetItemData compares equal to anything, so it doesn't move relative
        // to the pets.
        if (dataX == null || dataY == null)
        {
            return 0;
        }
        return comparison(dataX.Pet, dataY.Pet);
    }

    /// <summary>
    /// Changes the top config.
    /// </summary>
    public void ChangeTopConfig()
    {
    }
}
