using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The player's heroes: the owned ones by power, then the visible heroes not got yet (locked). An
/// affinity button (SortHeroesButton) shows only that affinity's heroes, pressed again all of them.
/// An owned hero opens its hero screen (menu_HeroCollections), a locked one its info (Menu_HeroInfo).
/// It fills itself whenever it shows, so the village's heroes button needs no Setup.
/// </summary>
public class menu_HeroGrid : GameMenu, IGameMenu
{
	[SerializeField]
	private ScrollBox m_HeroList;
	[SerializeField]
	private SortHeroesButton[] m_SortButtons = new SortHeroesButton[0];
	[SerializeField]
	private SubMenu_NewHeroes m_NewHeroes;

	private string m_Affinity = string.Empty;
	private readonly List<listItem_Character> m_Items = new List<listItem_Character>();

	protected override void OnEnable()
	{
		base.OnEnable();
		UnitManager.OnUnitsUpdate += OnUnitsUpdated;
		foreach (SortHeroesButton button in m_SortButtons)
		{
			button.SetOnClickCallback(SortByAffinity);
		}
		Setup();
	}

	protected override void OnDisable()
	{
		UnitManager.OnUnitsUpdate -= OnUnitsUpdated;
		base.OnDisable();
	}

	/// <summary>
	/// The running events' new heroes not got yet show over the grid once, marked seen.
	/// </summary>
	public override void OpenMenu()
	{
		base.OpenMenu();
		m_NewHeroes.CheckIfMenuShouldOpen();
	}

	public void Setup()
	{
		m_HeroList.Clear();
		m_Items.Clear();
		if (BlitzHelper.currentUser == null)
		{
			return;
		}
		foreach (Character unit in BlitzHelper.currentUser.units.Values.Where(Shown).OrderByDescending(u => u.displayPower).ThenBy(u => u.classID))
		{
			Add(listItem_Character.Instantiate(unit, UnitSelected));
		}
		HashSet<int> owned = new HashSet<int>(BlitzHelper.currentUser.units.Values.Select(u => u.classID));
		foreach (GSCharacter hero in GSCharacter.data.Values.Where(h => h.tokenItemID > 0 && h.visible && !owned.Contains(h.classID) && Shown(h)).OrderBy(h => h.rarity).ThenBy(h => h.classID))
		{
			Add(listItem_Character.InstantiateLocked(hero, LockedUnitSelected));
		}
	}

	/// <summary>
	/// The heroes the grid shows, owned ones first.
	/// </summary>
	public List<listItem_Character> GetItems()
	{
		return new List<listItem_Character>(m_Items);
	}

	public void UnitSelected(Character unit)
	{
		VillageManager.Instance.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, menu => menu.Setup(false, unit.unitID));
	}

	/// <summary>
	/// Opens the hero screen of the owned hero of that class.
	/// </summary>
	public void SelectHero(int classID)
	{
		Character unit = BlitzHelper.currentUser.GetUnitByClassID(classID);
		if (unit != null)
		{
			UnitSelected(unit);
		}
	}

	/// <summary>
	/// A hero not got yet: its info, as a level-one hero.
	/// </summary>
	public void LockedUnitSelected(GSCharacter hero)
	{
		Character preview = Character.FromCharacter(hero, 0, 1);
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, menu => menu.SetupFromStatic(preview, false));
	}

	public void SortByAffinity(string affinity)
	{
		m_Affinity = m_Affinity == affinity ? string.Empty : affinity;
		foreach (SortHeroesButton button in m_SortButtons)
		{
			button.SetGlowActive(!string.IsNullOrEmpty(m_Affinity) && button.GetAffinity() == m_Affinity);
		}
		Setup();
	}

	private bool Shown(GSCharacter hero)
	{
		return string.IsNullOrEmpty(m_Affinity) || hero.affinity == m_Affinity;
	}

	private void Add(listItem_Character item)
	{
		m_Items.Add(item);
		m_HeroList.AddItem(item.GetComponent<RectTransform>());
	}

	private void OnUnitsUpdated(Character[] units, string source)
	{
		Setup();
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(false, true, true, true);
		}
	}
}
