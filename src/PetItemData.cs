using System;

/// <summary>
/// A pet of the pet list (submenu_Pets' ScrollBox2): the pet, whether its card glows (selected) and
/// whether it is marked for a mass sell; a tap on its card (listItem_CollectionPet) goes to the list.
/// </summary>
public class PetItemData : ScrollBox2DataSource
{
	private readonly Pet m_Pet;
	private readonly submenu_Pets m_Menu;
	private readonly Action<Pet> m_OnTapped;

	public bool GlowState;
	public bool MassSellState;

	public PetItemData(Pet pet, submenu_Pets menu, Action<Pet> onTapped)
	{
		m_Pet = pet;
		m_Menu = menu;
		m_OnTapped = onTapped;
	}

	public Pet Pet
	{
		get { return m_Pet; }
	}

	public submenu_Pets Menu
	{
		get { return m_Menu; }
	}

	public void Tapped()
	{
		if (m_OnTapped != null)
		{
			m_OnTapped(m_Pet);
		}
	}

	public Type ListItemType()
	{
		return typeof(listItem_CollectionPet);
	}
}
