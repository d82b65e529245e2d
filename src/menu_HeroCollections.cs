using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hero's screen (the hero collection): the hero's name, class, rarity, rank, level, experience,
/// power and its hero pieces toward the next rank, and the panels it hosts: experience items
/// (menu_ExpItems, each use sent as villageUseExpItems), rank-up (villageRankUpUnit, then
/// subMenu_RankUpgrade), level-up (submenu_LevelUp), skills (subMenu_HeroSkills) and pets
/// (submenu_Pets, from its own prefab, with its pet info; and the previews of the hero's equipped
/// pets). The previous and next buttons go through the player's other heroes unless the screen is
/// locked to one.
/// </summary>
public class menu_HeroCollections : GameMenu, IGameMenu
{
	public enum MenuState
	{
		NONE = 0,
		PROFILE = 1,
		SKILLS = 2,
		PETS = 3,
		EXP = 4,
	}

	[SerializeField]
	private Text m_TxtHeroName;
	[SerializeField]
	private Text m_TxtHeroClass;
	[SerializeField]
	private Text m_TxtLevel;
	[SerializeField]
	private Text m_TxtExp;
	[SerializeField]
	private Text m_TxtPower;
	[SerializeField]
	private Text m_TxtRankUpCost;
	[SerializeField]
	private RarityBanner m_RarityBanner;
	[SerializeField]
	private RankStars m_RankStars;
	[SerializeField]
	private HeroTokenFillMenu m_TokenFill;
	[SerializeField]
	private GameObject m_HeroModel;

	public Button m_ButtonRankup;
	[SerializeField]
	private Button m_ButtonExp;
	[SerializeField]
	private Button m_ButtonSkills;
	[SerializeField]
	private Button m_ButtonPets;
	[SerializeField]
	private Button m_ButtonProfile;
	[SerializeField]
	private Button m_ButtonPrevious;
	[SerializeField]
	private Button m_ButtonNext;

	[SerializeField]
	private menu_ExpItems m_ExpItemsMenu;
	[SerializeField]
	private subMenu_RankUpgrade m_RankUpgradeMenu;
	[SerializeField]
	private submenu_LevelUp m_LevelUpMenu;
	[SerializeField]
	private subMenu_HeroSkills m_SkillsMenu;
	[SerializeField]
	private submenu_PetPreview m_PetPreview1;
	[SerializeField]
	private submenu_PetPreview m_PetPreview2;
	[SerializeField]
	private submenu_PetPreview m_PetPreview3;

	private static readonly string PETS_PREFAB_PATH = "UI/Menus/submenu_Pets";

	// The pets panel comes from its own prefab, made under the screen the first time it shows.
	private submenu_Pets m_PetsMenu;

	private Character m_Character;
	private bool m_LockedToHero;
	private MenuState m_State = MenuState.NONE;
	private bool m_RankupTutDone = false;
	private bool m_WaitingOnServer = false;
	private int m_ExpAtOpening;
	private int m_LevelAtOpening;

	/// <summary>
	/// A rank-up went through since the screen was set up.
	/// </summary>
	public bool rankupTutDone
	{
		get { return m_RankupTutDone; }
	}

	private void Awake()
	{
		// The hosted panels show only when asked for.
		m_ExpItemsMenu.gameObject.SetActive(false);
		m_RankUpgradeMenu.gameObject.SetActive(false);
		m_LevelUpMenu.gameObject.SetActive(false);
		m_SkillsMenu.gameObject.SetActive(false);
		ClosePetPreviews();

		m_ButtonRankup.onClick.AddListener(ButtonRankup);
		m_ButtonExp.onClick.AddListener(ButtonTemp_Exp);
		m_ButtonSkills.onClick.AddListener(() => SetMenuState((int)MenuState.SKILLS));
		m_ButtonPets.onClick.AddListener(() => SetMenuState((int)MenuState.PETS));
		m_ButtonProfile.onClick.AddListener(() => SetMenuState((int)MenuState.PROFILE));
		m_ButtonPrevious.onClick.AddListener(() => ShowOtherHero(-1));
		m_ButtonNext.onClick.AddListener(() => ShowOtherHero(1));
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		UnitManager.OnUnitsUpdate += OnUnitsUpdated;
		ItemManager.OnItemsUpdate += OnItemsUpdated;
	}

	protected override void OnDisable()
	{
		UnitManager.OnUnitsUpdate -= OnUnitsUpdated;
		ItemManager.OnItemsUpdate -= OnItemsUpdated;
		base.OnDisable();
	}

	/// <summary>
	/// Shows the player's hero with that unit ID; lockToHero keeps the screen on it.
	/// </summary>
	public void Setup(bool lockToHero, int unitID)
	{
		Character unit;
		if (BlitzHelper.currentUser == null || !BlitzHelper.currentUser.units.TryGetValue(unitID, out unit))
		{
			Debug.LogError("menu_HeroCollections.Setup: no unit " + unitID);
			return;
		}
		m_LockedToHero = lockToHero;
		m_RankupTutDone = false;
		m_ButtonPrevious.gameObject.SetActive(!lockToHero);
		m_ButtonNext.gameObject.SetActive(!lockToHero);
		ShowHero(unit);
		SetMenuState((int)MenuState.PROFILE);
	}

	public Character GetCharacter()
	{
		return m_Character;
	}

	public MenuState GetMenuState()
	{
		return m_State;
	}

	/// <summary>
	/// Shows one of the hero's panels (a MenuState value): profile, skills or pets; NONE hides them.
	/// </summary>
	public void SetMenuState(int state)
	{
		m_State = (MenuState)state;
		if (m_Character == null)
		{
			return;
		}
		if (m_State != MenuState.SKILLS)
		{
			m_SkillsMenu.gameObject.SetActive(false);
		}
		if (m_State != MenuState.PETS && m_PetsMenu != null)
		{
			m_PetsMenu.gameObject.SetActive(false);
			ClosePetPreviews();
		}
		switch (m_State)
		{
			case MenuState.SKILLS:
				m_SkillsMenu.Setup(m_Character);
				break;
			case MenuState.PETS:
				StartCoroutine(ShowPets());
				break;
			case MenuState.EXP:
				ButtonTemp_Exp();
				break;
		}
	}

	/// <summary>
	/// Shows the hero again as the player holds it now.
	/// </summary>
	public void ResetMenuState()
	{
		if (m_Character != null && BlitzHelper.currentUser.units.ContainsKey(m_Character.unitID))
		{
			ShowHero(BlitzHelper.currentUser.units[m_Character.unitID]);
		}
		if (m_State == MenuState.PETS)
		{
			OpenPetPreviews();
		}
	}

	public bool IsSkillMenuOpen()
	{
		return m_SkillsMenu.gameObject.activeInHierarchy;
	}

	public bool IsXPItemMenuOpen()
	{
		return m_ExpItemsMenu.gameObject.activeInHierarchy;
	}

	// ---- experience items ----

	/// <summary>
	/// Opens the experience items the hero can use; each use goes to the server.
	/// </summary>
	public void ButtonTemp_Exp()
	{
		if (m_Character == null)
		{
			return;
		}
		m_ExpAtOpening = m_Character.GetExperience();
		m_LevelAtOpening = m_Character.level;
		m_ExpItemsMenu.gameObject.SetActive(true);
		m_ExpItemsMenu.Setup(m_Character, UseExpItem);
	}

	/// <summary>
	/// One experience item used on the shown hero (menu_ExpItems' rows call it per item).
	/// </summary>
	public void UseExpItem(int itemID, int expAmount)
	{
		if (m_Character == null)
		{
			return;
		}
		ServerManager.Instance.SendMSG_villageUseExpItems(m_Character.unitID, itemID, 1, response =>
		{
			if (!response.success)
			{
				Debug.LogWarning("menu_HeroCollections.UseExpItem: refused: " + response.error);
			}
			else
			{
				QuestManager.Instance.PotionsConsumed(m_Character, 1);
			}
			ResetMenuState();
		});
	}

	/// <summary>
	/// A hosted panel closed (the experience items): the level-up shows when the hero rose a level.
	/// </summary>
	public void SubmenuClosed()
	{
		if (m_Character == null)
		{
			return;
		}
		ResetMenuState();
		if (m_Character.level > m_LevelAtOpening)
		{
			m_LevelUpMenu.ShowLevelUp(m_Character, m_HeroModel, m_ExpAtOpening, m_Character.GetExperience());
		}
		m_LevelAtOpening = m_Character.level;
		m_ExpAtOpening = m_Character.GetExperience();
	}

	// ---- rank-up ----

	/// <summary>
	/// Ranks the hero up when the player holds its pieces and coins (GSCharacterRankUp); short of
	/// coins, the menu that sells them opens.
	/// </summary>
	public void ButtonRankup()
	{
		if (m_Character == null || m_WaitingOnServer)
		{
			return;
		}
		GSCharacterRankUp cost = GSCharacterRankUp.GetRankUpCosts(m_Character);
		if (!m_Character.canRankUp || cost == null)
		{
			return;
		}
		if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, cost.coinCost, true))
		{
			return;
		}
		m_WaitingOnServer = true;
		int unitID = m_Character.unitID;
		ServerManager.Instance.SendMSG_villageRankUpUnit(unitID, response =>
		{
			m_WaitingOnServer = false;
			if (!response.success)
			{
				Debug.LogWarning("menu_HeroCollections.ButtonRankup: refused: " + response.error);
				return;
			}
			m_RankupTutDone = true;
			ResetMenuState();
			m_RankUpgradeMenu.gameObject.SetActive(true);
			m_RankUpgradeMenu.Setup(m_Character);
			m_RankUpgradeMenu.StartStatsAnim();
		});
	}

	// ---- pets ----

	/// <summary>
	/// The pets panel shows once the models of the player's pets are loaded (its pet info shows them).
	/// </summary>
	private IEnumerator ShowPets()
	{
		List<string> models = BlitzHelper.currentUser.pets.Values.Select(pet => pet.prefab).Distinct().Where(DMBundleUtil.AssetExists).ToList();
		foreach (string model in models.Where(model => !DMBundleUtil.IsAssetsBundleLoaded(model)))
		{
			DMBundleUtil.LoadBundleForAsset(model);
		}
		while (!models.All(DMBundleUtil.IsAssetsBundleLoaded))
		{
			yield return null;
		}
		if (m_State != MenuState.PETS)
		{
			yield break;
		}
		if (m_PetsMenu == null)
		{
			m_PetsMenu = Instantiate(Resources.Load<submenu_Pets>(PETS_PREFAB_PATH), transform, false);
			// The name the pet lesson finds it by.
			m_PetsMenu.name = "Submenu_Pets";
		}
		m_PetsMenu.gameObject.SetActive(true);
		m_PetsMenu.Setup(m_Character);
	}

	/// <summary>
	/// The pets panel, once shown.
	/// </summary>
	public submenu_Pets GetPetsMenu()
	{
		return m_PetsMenu;
	}

	public void OpenPetPreviews()
	{
		if (m_Character == null)
		{
			return;
		}
		Pet[] pets = m_Character.GetAllEquippedPets();
		submenu_PetPreview[] previews = PetPreviews();
		for (int i = 0; i < previews.Length; i++)
		{
			previews[i].gameObject.SetActive(true);
			previews[i].Setup(i < pets.Length ? pets[i] : null, PetPreviewSelected);
		}
	}

	public void ClosePetPreviews()
	{
		foreach (submenu_PetPreview preview in PetPreviews())
		{
			preview.gameObject.SetActive(false);
		}
	}

	public void ClosePetInfo()
	{
		if (m_PetsMenu != null && m_PetsMenu.petInfo != null && m_PetsMenu.petInfo.gameObject.activeSelf)
		{
			m_PetsMenu.petInfo.HidePanel();
		}
	}

	private submenu_PetPreview[] PetPreviews()
	{
		return new[] { m_PetPreview1, m_PetPreview2, m_PetPreview3 };
	}

	public void OnPetEquipped(Pet pet)
	{
		ResetMenuState();
	}

	public void OnPetUnequipped(Pet pet)
	{
		ResetMenuState();
	}

	private void PetPreviewSelected(submenu_PetPreview preview)
	{
		if (m_PetsMenu != null)
		{
			m_PetsMenu.petInfo.Setup(preview.pet, m_Character);
		}
	}

	// ---- the hero ----

	private void ShowHero(Character unit)
	{
		m_Character = unit;
		m_TxtHeroName.text = unit.localizedDisplayName.ToUpper();
		m_TxtHeroClass.text = unit.localizedName.ToUpper();
		m_TxtLevel.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + unit.level + "/" + unit.maxLevel;
		m_TxtExp.text = unit.experienceThisLevel + "/" + GSLevelExperience.toNext(unit.level, unit.rarity);
		m_TxtPower.text = Mathf.RoundToInt(unit.displayPower).ToString();
		m_RarityBanner.Initialize(unit);
		m_RankStars.SetStars(unit.rank, unit.maxRank);
		GSCharacterRankUp cost = GSCharacterRankUp.GetRankUpCosts(unit);
		m_TxtRankUpCost.text = cost == null ? string.Empty : cost.coinCost.ToString();
		m_ButtonRankup.interactable = unit.canRankUp;
		// The pieces toward the next rank show once the player holds some.
		bool pieces = !unit.isMaxRank && BlitzHelper.currentUser.items.ContainsKey(unit.tokenItemID);
		m_TokenFill.gameObject.SetActive(pieces);
		if (pieces)
		{
			m_TokenFill.Initialize(unit, 0, false);
		}
	}

	private void ShowOtherHero(int step)
	{
		if (m_LockedToHero || m_Character == null)
		{
			return;
		}
		List<Character> units = BlitzHelper.currentUser.units.Values.OrderByDescending(u => u.displayPower).ThenBy(u => u.classID).ToList();
		int index = units.FindIndex(u => u.unitID == m_Character.unitID);
		Character next = units[(index + step + units.Count) % units.Count];
		ShowHero(next);
		SetMenuState((int)m_State);
	}

	private void OnUnitsUpdated(Character[] units, string source)
	{
		if (m_Character != null && units.Any(u => u.unitID == m_Character.unitID))
		{
			ShowHero(BlitzHelper.currentUser.units[m_Character.unitID]);
		}
	}

	private void OnItemsUpdated(Dictionary<int, int> items, string source)
	{
		if (m_Character != null)
		{
			ShowHero(m_Character);
		}
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(false, false, true, true);
		}
	}
}
