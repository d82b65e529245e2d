using I2.Loc;
using ServerObjects;
using Spine.Unity;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class submenu_PetInfo : MonoBehaviour
{
    [SerializeField]
    private menu_HeroCollections m_HeroMenu;
    [SerializeField]
    private submenu_Pets m_PetMenu;
    [SerializeField]
    private GameObject m_PetInfoContainer;
    [SerializeField]
    private GameObject m_NoPetInfoContainer;
    [SerializeField] private Button[]              m_HidePanelButtons;
    [SerializeField]
    private ContextualTooltip m_ContextualTooltip;
    [SerializeField]
    private SkillInfoPopup m_SkillPopupReference; // Used to check whether the hero models should be shown again when the panel hides.
    [Header("Pet Stats")]
    [SerializeField]
    private Text m_PassiveDescriptionText;
    [SerializeField]
    private Text m_LevelText;
    [SerializeField]
    private submenu_PetInfoStatBar m_Stat1;
    [SerializeField]
    private submenu_PetInfoStatBar m_Stat2;
    [SerializeField]
    private submenu_PetInfoStatBar m_Stat3;
    [Header("Pet Info")]
    [SerializeField]
    private GameObject m_EquippedHeroContainer;
    [SerializeField]
    private Text m_EquippedHeroText;
    [SerializeField]
    private Text m_PetNameText;
    [SerializeField]
    private Text m_RarityText;
    [SerializeField]
    private SpriteSwapper m_RarityGem;
    [SerializeField]
    private SpriteSwapper m_PetImage;
    [SerializeField]
    private Transform m_PetAnimationParent;
    [SerializeField]
    private Animator m_PetAnimator;
    [Header("Upgrade")]
    [SerializeField]
    private GameObject m_UpgradeButtonParent;
    [SerializeField]
    private Button m_UpgradeButton;
    [SerializeField]
    private GameObject m_UpgradeCostObject;
    [SerializeField]
    private Text m_UpgradeCostText;
    [SerializeField]
    private Image m_UpgradeCoinImage;
    [SerializeField]
    private Text m_UpgradeFullText;
    [SerializeField]
    private SkeletonGraphic m_PetUpgradeFX;
    [SerializeField]
    private SkeletonGraphic m_PetUpgradeButtonFX;
    [Header("Equip")]
    [SerializeField]
    private GameObject m_EquipButtonParent;
    [SerializeField]
    private Button m_EquipButton;
    [SerializeField]
    private UIDesaturater m_EquipButtonGreyscaler;
    [SerializeField]
    private Text m_EquipCostText;
    [SerializeField]
    private GameObject m_CoinImage;
    [Header("Unequip")]
    [SerializeField]
    private GameObject m_UnequipButtonParent;
    [SerializeField]
    private Button m_UnequipButton;
    [Header("Sell")]
    [SerializeField]
    private GameObject m_SellButtonParent;
    [SerializeField]
    private Button m_SellButton;
    [SerializeField]
    private UIDesaturater m_SellButtonDesaturator;
    [SerializeField]
    private Text m_SellPriceText;
    [Header("Tutorial")]
    [SerializeField]
    private GameObject m_TutorialTargetUpgrade;
    [SerializeField]
    private GameObject m_TutorialTargetEquip;

    public GameObject tutorialTargetUpgrade
    {
        get
        {
            return this.m_TutorialTargetUpgrade;
        }
    }

    public GameObject tutorialTargetEquip
    {
        get
        {
            return this.m_TutorialTargetEquip;
        }
    }

    private bool              m_Upgradable;
    private Pet               m_Pet;
    private Character          m_Character;
    private menu_HeroCollections m_HeroCollectionMenu;
    private List<int>           m_PetsToSell = new List<int>();
    private int                 m_NumUpgrades;
    public GameObject m_FX_UpgradeButton;

    #region Initialization

    private void Awake()
    {
        this.m_HeroCollectionMenu = base.GetComponentInParent<menu_HeroCollections>();
        // Add Listeners
        this.m_UpgradeButton.onClick.AddListener(new UnityAction(this.OnUpgradeButtonPressed));
        this.m_EquipButton.onClick.AddListener(new UnityAction(this.OnEquipButtonPressed));
        this.m_UnequipButton.onClick.AddListener(new UnityAction(this.OnUnequipButtonPressed));
        this.m_SellButton.onClick.AddListener(new UnityAction(this.OnSellButtonPressed));
        foreach (Button btn in this.m_HidePanelButtons)
        {
            // Check to make sure the button is here because some projects may not use it
            if (btn != null)
            {
                btn.onClick.AddListener(new UnityAction(this.OnHideButtonPressed));
            }
        }
    }

    private void OnEnable()
    {
        // Subscribed only while enabled, so a hidden panel does not rebuild itself on every pet or
        // currency change.
        PetManager.OnAnyUpdate += new PetManager.AnyUpdated(this.OnPetsUpdated);
        CurrencyManager.OnCurrencyUpdate += new CurrencyManager.currencyUpdated(this.OnCurrencyUpdated);
    }

    private void OnDisable()
    {
        PetManager.OnAnyUpdate -= new PetManager.AnyUpdated(this.OnPetsUpdated);
        CurrencyManager.OnCurrencyUpdate -= new CurrencyManager.currencyUpdated(this.OnCurrencyUpdated);
        // Cancels pending FX hide calls so they cannot fire after the panel is re-enabled for
        // another pet.
        base.CancelInvoke();
        this.HidePanel();
    }

    private void OnDestroy()
    {
        // Sales queued through the sell popup are only sent to the server here, when the panel is
        // destroyed; until then the coin gain exists only locally.
        if (this.m_PetsToSell != null && this.m_PetsToSell.Count > 0)
        {
            Singleton<LoadingManager>.Instance.EnableInputBlocker();
            ServerManager.Instance.SendMSG_villageSellPet(this.m_PetsToSell, delegate (ServerObj_Response resp)
            {
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_pets_sell", false);
                Singleton<LoadingManager>.Instance.DisableInputBlocker();
            });
        }
        // Upgrades still batched for the current pet would otherwise never reach the server.
        this.FinishUpgrades();
        this.HidePanel();
    }

    #endregion

    #region Public methods
    /// <summary>
    /// Sets up the info panel to show the selected pet's info. If the pet param is null, sets up
    /// the info panel to show the pet info for a new pet. If the character param is null, the
    /// selected pet is deemed unable to be equipped on any character on the map. Calls all setup
    /// functions for each section of the panel.
    /// </summary>
    /// <param name="pet">The selected pet.</param>
    /// <param name="character">The current character.</param>
    public void Setup(Pet pet, Character character)
    {
        // Batched upgrades belong to the previously shown pet, so they are flushed before m_Pet is
        // replaced; reselecting the same pet keeps the batch open.
        if (pet == null || m_Pet != null && m_Pet.petID != pet.petID)
        {
            FinishUpgrades();
        }
        m_Pet = pet;
        m_Character = character;
        if (m_Pet != null)
        {
            SetupWithPet();
        }
        else
        {
            SetupWithoutPet();
        }
        ShowPanel();
    }

    public bool IsPetSold(int id)
    {
        if (this.m_PetsToSell != null && m_PetsToSell.Count > 0)
        {
            return this.m_PetsToSell.Contains(id);
        }

        return false;
    }

    public void OnMassSellActivated(bool active)
    {
        m_SellButtonDesaturator.SetGreyscaled(active);
    }

    public Pet GetPet()
    {
        return this.m_Pet;
    }

    public void OnMassSellConfirmed()
    {
        this.SetupWithoutPet();
        this.HidePanel();
    }
    #endregion

    /// <summary>
    /// Hide the pet info panel and show the hero models again.
    /// </summary>
    public void HidePanel()
    {
        ZoopAnimation.StartZoop(base.gameObject, false, null);
        // The hero models are only restored when the skill popup or its parent is inactive, so
        // they never show through an open skill popup.
        if (!m_SkillPopupReference.gameObject.activeSelf || !m_SkillPopupReference.transform.parent.gameObject.activeSelf)
        {
            VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(true);
        }
    }

    #region Private methods that setup the pet

    /// <summary>
    /// Sets up the info panel to show the selected pet's info by calling all
    /// SetupXWithPet() functions.
    /// </summary>
    private void SetupWithPet()
    {
        // Show the pet info container, and hide the no pet info container
        m_PetInfoContainer.SetActive(true);
        m_NoPetInfoContainer.SetActive(false);

        SetupBasicInfoWithPet();
        SetupStatsWithPet();
        SetupButtonsWithPet();

        // Setup Equipped Hero
        this.m_EquippedHeroContainer.SetActive(this.m_Pet.equippedTo != null);
        if (this.m_Pet.equippedTo != null)
        {
            this.m_EquippedHeroText.text = this.m_Pet.equippedTo.localizedDisplayName + " " + this.m_Pet.equippedTo.localizedName;
        }
    }

    /// <summary>
    /// Sets up general information about the pet, such as name, image,
    /// passive, rarity, etc.
    /// </summary>
    private void SetupBasicInfoWithPet()
    {
        this.m_PetNameText.text = this.m_Pet.localizedName.ToUpper();
        this.m_PetImage.SetSprite(this.m_Pet.image, false);
        this.m_PetImage.gameObject.SetActive(true);

        // Setup the animated character for the pet
        GameObject prefab = DMBundleUtil.LoadAsset<GameObject>(this.m_Pet.prefab);
        // Clears the previous pet's animated model so that only one is parented here at a time.
        foreach (Transform t in this.m_PetAnimationParent)
        {
            Destroy(t.gameObject);
        }
        GameObject petPrefab = Instantiate(prefab);
        petPrefab.transform.SetParent(this.m_PetAnimationParent);
        petPrefab.transform.localScale = Vector3.one;
        petPrefab.transform.localPosition = new Vector3(0f, this.m_Pet.prefabYOffset, 0f);
        petPrefab.transform.rotation = Quaternion.identity;
        // The static image is hidden once the animated prefab exists; it only shows if
        // instantiation fails before this line.
        this.m_PetImage.gameObject.SetActive(false);

        this.m_PassiveDescriptionText.text = this.m_Pet.staticSkill.localizedDescription;
        this.m_RarityText.text = this.m_Pet.localizedRarity.ToUpper();
        this.m_RarityText.color = this.m_Pet.rarityColor;
        // Sprite names are built from the rarity number, e.g. rarity number 3 gives "Gem_Big_03";
        // this assumes a single digit.
        this.m_RarityGem.SetSprite("Gem_Big_0" + GSCharacter.rarityNumberForName(this.m_Pet.rarity), false);

        // The displayed maximum of 60 matches the cap checked in SetupUpgradeButtonWithPet.
        this.m_LevelText.text = this.m_Pet.level + "/60";
    }

    /// <summary>
    /// Sets up the pet info's stats with the selected pet's stats. If the pet does
    /// not have 3 stats, the un-needed stat bars are hidden.
    /// </summary>
    private void SetupStatsWithPet()
    {
        List<submenu_PetInfoStatBar> statBars = new List<submenu_PetInfoStatBar> { m_Stat1, m_Stat2, m_Stat3 };
        // There are always three bars; stats beyond the pet's count hide their bar, and any stats
        // past the third are not shown.
        for (int i = 0; i < 3; i++)
        {
            submenu_PetInfoStatBar statBar = statBars[i];
            if (i < m_Pet.stats.Count)
            {
                // Setup the stat bar with the stat
                statBar.Setup(m_Pet, m_Pet.stats[i]);
            }
            else
            {
                // Pet doesn't have these stats, so hide the stat bar
                statBar.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sets up the info pet's function buttons based on the details
    /// of the selected pet.
    /// </summary>
    private void SetupButtonsWithPet()
    {
        bool isEquipped = m_Pet.equippedTo != null;

        m_EquipButtonParent.SetActive(!isEquipped);
        m_SellButtonParent.SetActive(!isEquipped);
        // An equipped pet cannot be sold, so the sell button is greyed whenever the pet is
        // equipped.
        m_SellButtonDesaturator.SetGreyscaled(isEquipped);
        m_UpgradeButtonParent.SetActive(isEquipped);
        m_UnequipButtonParent.SetActive(isEquipped);
        m_UpgradeCostObject.SetActive(isEquipped);

        // If the pet is equipped, show the upgrade button's upgrade cost
        if (isEquipped)
        {
            SetupUpgradeButtonWithPet();
        }
        else
        {
            m_SellPriceText.text = LocUtil.Localize("TXT_UI_HeroCollection_SellPet_Cost", m_Pet.sellPrice.ToString("N0"));
        }

        SetupEquipButtonWithPet();
        m_ContextualTooltip.Setup(m_Pet.staticSkill);
    }

    /// <summary>
    /// Sets up the upgrade button based on the pet's level and if the
    /// player has enough coins to upgrade the pet.
    /// </summary>
    private void SetupUpgradeButtonWithPet()
    {
        // A pet can be upgraded only while its level is below the level of the hero it is equipped
        // to, e.g. a level 12 pet on a level 15 hero can take three more upgrades.
        if (this.m_Pet.equippedTo != null && this.m_Pet.level < this.m_Pet.equippedTo.level)
        {
            this.m_UpgradeCostText.text = this.m_Pet.upgradeCost.ToString("N0");
            // Show/dim the coins based on if the player has the necessary coins or not
            bool enoughCoins = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, this.m_Pet.upgradeCost, false);
            this.m_UpgradeCostText.gameObject.SetActive(true);
            UITintable.SetBaseColor(this.m_UpgradeCostText, enoughCoins ? Color.white : ColorConstants.outOfResources);

            UIDesaturater.SetDesaturated(this.m_UpgradeButton.gameObject, false);

            this.m_UpgradeCoinImage.gameObject.SetActive(true);
            this.m_UpgradeFullText.gameObject.SetActive(false);

            this.m_Upgradable = true;
            this.m_FX_UpgradeButton.SetActive(true);
        }
        else
        {
            // Hide/Dim the coins based on selected pet level
            if (this.m_Pet.level < 60)
            {
                LocUtil.AssignText(this.m_UpgradeFullText, ScriptLocalization.TXT_SCRIPTS_Pets_AtHeroLvl.ToUpper());
            }
            else
            {
                LocUtil.AssignText(this.m_UpgradeFullText, ScriptLocalization.TXT_SCRIPTS_Pets_Maxed.ToUpper());
            }

            this.m_UpgradeCostText.gameObject.SetActive(false);
            this.m_UpgradeCoinImage.gameObject.SetActive(false);
            this.m_UpgradeFullText.gameObject.SetActive(true);

            this.m_Upgradable = false;

            UIDesaturater.SetDesaturated(this.m_UpgradeButton.gameObject, true);
            this.m_FX_UpgradeButton.SetActive(false);
        }
    }

    /// <summary>
    /// Sets up the equip button based on the pet's level and if the
    /// player has enough coins to equip the pet.
    /// </summary>
    private void SetupEquipButtonWithPet()
    {
        // Dim the equip button if the selected pet's level is above the current character's level
        if (this.m_Character == null || this.m_Pet.level > this.m_Character.level)
        {
            this.m_EquipButton.enabled = false;
            this.m_EquipButtonGreyscaler.SetGreyscaled(true);
            this.m_CoinImage.SetActive(false);
            this.m_EquipCostText.text = ScriptLocalization.TXT_SCRIPTS_Pets_HeroLevelTooLow;
            this.m_EquipCostText.color = ColorConstants.invalidRed;
        }
        else
        {
            this.m_EquipButton.enabled = true;
            this.m_EquipButtonGreyscaler.SetGreyscaled(false);
            this.m_EquipCostText.color = BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, GSPetCosts.ByTimesEquipped(this.m_Pet.timesEquipped).cost, false) ? Color.white : ColorConstants.invalidRed;
            // The first equip is free, and the cost of later equips depends on how many times the
            // pet has been equipped before.
            if (this.m_Pet.timesEquipped > 0)
            {
                this.m_EquipCostText.text = GSPetCosts.ByTimesEquipped(this.m_Pet.timesEquipped).cost.ToString();
                this.m_CoinImage.SetActive(true);
            }
            else
            {
                this.m_EquipCostText.text = LocUtil.Localize("TXT_Equip_Free");
                this.m_CoinImage.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Sets up the pet info to display no pet info, due to a pet not being selected.
    /// </summary>
    private void SetupWithoutPet()
    {
        // Setup the pet info container
        m_PetInfoContainer.SetActive(false);
        m_NoPetInfoContainer.SetActive(true);

        // Setup the pet info screen to be empty
        this.m_PassiveDescriptionText.text = LocUtil.Localize("TXT_UI_PetMenu_PetBonuses");
        this.m_Stat1.gameObject.SetActive(true);
        this.m_Stat2.gameObject.SetActive(true);
        this.m_Stat3.gameObject.SetActive(true);
        // Placeholder stats with no pet show the three stat types with empty bars while nothing is
        // selected.
        this.m_Stat1.Setup(null, new Pet.Stat(null, PetStatSlot.Primary, PetStatType.Attack));
        this.m_Stat2.Setup(null, new Pet.Stat(null, PetStatSlot.Secondary, PetStatType.Defense));
        this.m_Stat3.Setup(null, new Pet.Stat(null, PetStatSlot.Tertiary, PetStatType.Skill));
        this.m_LevelText.text = "1/60";

        this.m_EquipButtonParent.SetActive(true);
        this.m_SellButtonParent.SetActive(true);
        this.m_UnequipButtonParent.SetActive(false);
        this.m_UpgradeButtonParent.SetActive(false);
        // With no pet selected the sell price always shows 0.
        this.m_SellPriceText.text = LocUtil.Localize("TXT_UI_HeroCollection_SellPet_Cost", 0.ToString());

        this.m_EquipButtonGreyscaler.SetGreyscaled(true);
        this.m_SellButtonDesaturator.SetGreyscaled(true);
    }

    #endregion

    #region Private helper methods
    
    // Shows the pet info panel and hides the hero models
    private void ShowPanel()
    {
        VillageManager.Instance.m_HeroModelAnchor.gameObject.SetActive(false);
        ZoopAnimation.StartZoop(base.gameObject, true, null);
    }

    // Sending of "villageUpgradePet" MSG to signal the finished upgrades currently applied to the
    // m_Pet member to the server to update the db.
    private void FinishUpgrades()
    {
        // Upgrades are applied locally one press at a time and sent to the server as a single
        // count; the count is reset only when the server responds.
        if (this.m_NumUpgrades > 0)
        {
            Singleton<LoadingManager>.Instance.EnableInputBlocker();
            ServerManager.Instance.SendMSG_villageUpgradePet(this.m_Pet.petID, this.m_NumUpgrades, delegate (ServerObj_Response resp)
            {
                Singleton<LoadingManager>.Instance.DisableInputBlocker();
                this.m_NumUpgrades = 0;
            });
        }
    }

    // Called delayed using Invoke() after the upgrade button animation starts to hide the button FX
    private void HidePetUpgradeButtonFX()
    {
        if (this.m_PetUpgradeButtonFX != null)
        {
            this.m_PetUpgradeButtonFX.gameObject.SetActive(false);
        }
    }

    // Called delayed using Invoke() after the upgrade animation starts to hide the upgrade FX
    private void HidePetUpgradeFX()
    {
        if (this.m_PetUpgradeFX != null)
        {
            this.m_PetUpgradeFX.gameObject.SetActive(false);
        }
    }

    #endregion

    #region Button event listeners

    // Called when either of the hide panel buttons are pressed
    private void OnHideButtonPressed()
    {
        this.HidePanel();
    }

    // Called when pet equip button is pressed
    private void OnEquipButtonPressed()
    {
        if (this.m_Pet == null)
        {
            return;
        }
        if (BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, GSPetCosts.ByTimesEquipped(this.m_Pet.timesEquipped).cost, true))
        {
            Pet[] allEquippedPets = this.m_Character.GetAllEquippedPets();
            // With more than two pets already equipped, the first attempt only shows a replacement
            // tooltip and records that it was seen; later attempts unequip the hero's active pet
            // first, then equip this one from the server callback.
            if (allEquippedPets.Length > 2)
            {
                int replacementShown = BlitzPlayerPrefs.GetInt("EquipPetReplacement", 0);
                if (replacementShown == 0)
                {
                    Tooltip.Get().OpenTooltip("ReplaceEquippedPet");
                    BlitzPlayerPrefs.SetInt("EquipPetReplacement", 1);
                }
                else
                {
                    Pet activePet = this.m_Character.activePet;
                    Singleton<LoadingManager>.Instance.ShowSmallLoad(0.6f, null, -1f);
                    // EquipPet runs only after the server confirms the unequip, so the hero never
                    // holds the extra pet on the server.
                    ServerManager.Instance.SendMSG_villageUnequipPet(activePet.petID, activePet.unitID, delegate (ServerObj_Response ret)
                    {
                        Singleton<LoadingManager>.Instance.HideSmallLoad(null);
                        this.EquipPet();
                        this.m_PetMenu.OnPetUnequipped(activePet);
                        PetManager.UnequipPet(activePet, "PetInfo");
                        PetManager.DeactivatePet(activePet, "PetInfo");
                    });
                }
            }
            else
            {
                this.EquipPet();
            }
        }
    }

    // Performs equipping pet
    private void EquipPet()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        Singleton<LoadingManager>.Instance.EnableInputBlocker();
        // Local state and menus are updated before the server replies so the UI responds
        // immediately; the server reply then corrects timesEquipped.
        this.m_Pet.unitID = this.m_Character.unitID;
        PetManager.ActivatePet(this.m_Pet, "PetInfo");
        PetManager.EquipPet(this.m_Pet, "PetInfo");
        this.m_PetMenu.OnPetEquipped(this.m_Pet);
        this.m_HeroCollectionMenu.OnPetEquipped(this.m_Pet);
        ServerManager.Instance.SendMSG_villageEquipPet(this.m_Pet.petID, this.m_Character.unitID, delegate (ServerObj_Response resp)
        {
            this.m_Pet.timesEquipped = resp.equips;
            BlitzHelper.currentUser.pets[this.m_Pet.petID].timesEquipped = resp.equips;
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_pets_equip", false);
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
            this.m_PetAnimator.SetTrigger("DelayPulse");
            this.m_HeroMenu.ResetMenuState();
            // Activation is sent only after the equip is confirmed, because the pet must be
            // equipped on the unit first.
            ServerManager.Instance.SendMSG_villageActivatePet(this.m_Pet.petID, this.m_Character.unitID, null);
        });
    }

    // Called when the sell pet button is pressed
    private void OnSellButtonPressed()
    {
        if (this.m_Pet == null)
        {
            return;
        }
        if (!this.m_PetMenu.MassSellIsActive())
        {
            Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
            PopupManager.Instance().NewConfirmationPopup(ScriptLocalization.TXT_SCRIPTS_SellPetPopup_Title.ToUpper(), string.Format(ScriptLocalization.TXT_SCRIPTS_SellPetPopup_Description, this.m_Pet.level, this.m_Pet.localizedRarity, this.m_Pet.localizedName), ScriptLocalization.TXT_SCRIPTS_Pets_Sell.ToUpper(), ScriptLocalization.TXT_UI_Generic_Cancel.ToUpper(), delegate ()
            {
                // The sale is queued rather than sent; the coins are credited locally right away,
                // and OnDestroy sends all queued ids in one message.
                this.m_PetsToSell.Add(this.m_Pet.petID);
                Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_pets_sell", false);
                Dictionary<int, long> currency = BlitzHelper.currentUser.currency;
                // Currency key 2 is the same key that upgrades deduct coins from.
                currency[CurrencyManager.SOFT_CURRENCY_TYPE] += (int)this.m_Pet.sellPrice;
                CurrencyManager.updateCurrency(currency, "sell pets fake");
                // The menu reference is looked up again if it has been lost, so the sold pet is
                // still removed from the list.
                if (this.m_PetMenu == null)
                {
                    this.m_PetMenu = FindObjectOfType<submenu_Pets>();
                }
                if (this.m_PetMenu != null)
                {
                    this.m_PetMenu.OnPetSold(this.m_Pet);
                }
                this.HidePanel();
            }, null, ColorConstants.buttonYellow, ColorConstants.buttonRed);
            return;
        }
        // Single sales are blocked while mass sell is active, so the two selling flows cannot
        // overlap.
        Tooltip.Get().OpenTooltip("CantSellPet_MassSell");
    }

    // Called when the pet upgrade button is pressed
    private void OnUpgradeButtonPressed()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        // The true argument lets the resource check react to a coin shortage, unlike the display
        // checks that pass false.
        if (this.m_Upgradable && BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, this.m_Pet.upgradeCost, true))
        {
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_skill_upgrade", false);
            m_FX_UpgradeButton.SetActive(false);
            this.m_PetUpgradeButtonFX.gameObject.SetActive(true);
            this.m_PetUpgradeButtonFX.AnimationState.SetAnimation(0, "Outro_Button_FX", false);
            // Update(0) applies the new animation immediately, so GetCurrent returns the new track
            // and its duration can schedule the hide.
            this.m_PetUpgradeButtonFX.AnimationState.Update(0f);
            Spine.TrackEntry buttonFXTrack = this.m_PetUpgradeButtonFX.AnimationState.GetCurrent(0);
            // The hide delay is the real playback time, e.g. a 1.2 s animation at timeScale 2
            // hides after 0.6 s.
            base.Invoke("HidePetUpgradeButtonFX", buttonFXTrack.animation.duration / buttonFXTrack.timeScale);

            this.m_PetUpgradeFX.gameObject.SetActive(true);
            this.m_PetUpgradeFX.AnimationState.SetAnimation(0, "Pet_Upgrade", false);
            this.m_PetUpgradeFX.AnimationState.Update(0f);
            Spine.TrackEntry upgradeFXTrack = this.m_PetUpgradeFX.AnimationState.GetCurrent(0);
            base.Invoke("HidePetUpgradeFX", upgradeFXTrack.animation.duration / upgradeFXTrack.timeScale);

            if (IntroTutorialManager.isTutorial)
            {
                IntroTutorialManager.tutorialStepPetUpgraded = true;
            }

            Dictionary<int, long> currency = BlitzHelper.currentUser.currency;
            // Coins are spent locally and the level is raised per press; the server is told only
            // in FinishUpgrades.
            currency[CurrencyManager.SOFT_CURRENCY_TYPE] -= this.m_Pet.upgradeCost;
            CurrencyManager.updateCurrency(currency, "upgrading pets");
            this.m_Pet.level++;
            PetManager.UpgradePet(this.m_Pet, "HeroMenu");
            this.m_NumUpgrades++;
        }
    }

    // Called when the pet unequip button is pressed
    private void OnUnequipButtonPressed()
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
        Singleton<LoadingManager>.Instance.EnableInputBlocker();
        // The unit is kept before unitID is cleared, so the server receives the hero's unit.
        var unequippedUnitID = this.m_Pet.unitID;
        this.m_Pet.unitID = 0;
        this.m_Pet.active = false;
        this.m_HeroCollectionMenu.OnPetUnequipped(this.m_Pet);
        this.m_PetMenu.OnPetUnequipped(this.m_Pet);
        ServerManager.Instance.SendMSG_villageUnequipPet(this.m_Pet.petID, unequippedUnitID, delegate (ServerObj_Response resp)
        {
            if (resp.pets != null)
            {
                BlitzHelper.currentUser.pets = resp.pets;
            }
            Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_pets_unequip", false);
            Singleton<LoadingManager>.Instance.DisableInputBlocker();
            this.m_HeroMenu.ResetMenuState();
        });
        // After unequipping, the panel falls back to the empty state.
        this.Setup(null, this.m_Character);
    }
    #endregion

    #region Listeners to Updates
    // Listens to updates of the user's currency
    private void OnCurrencyUpdated(long crownChange, long coinChange, string source)
    {
        if (m_Pet == null)
        {
            return;
        }

        // Rebuilding refreshes whether the pet is affordable, which changes the colours on the
        // upgrade and equip costs.
        Setup(m_Pet, m_Character);
    }

    // Listens to updates of the users pets
    private void OnPetsUpdated(List<Pet> pets, string source)
    {
        // Pets no longer in the user's collection, such as sold ones, are not rebuilt; the
        // matching instance from the update replaces the stored one.
        if (m_Pet != null && BlitzHelper.currentUser.pets.ContainsKey(m_Pet.petID))
        {
            foreach (Pet pet in pets)
            {
                if (pet.petID == this.m_Pet.petID)
                {
                    this.m_Pet = pet;
                }
            }
            Setup(this.m_Pet, this.m_Character);
        }
    }
    #endregion

    // Called by the skill info icon button
    public void OpenContextualTooltip()
    {
        // Displays the pet passive info in extended contextual tooltip mode.
        m_ContextualTooltip.DisplayTooltipsSimultaneously();
    }
}
