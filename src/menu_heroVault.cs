using System;
using Core;
using Core.UI;
using UnityEngine;

public class menu_HeroVault : GameMenu, IGameMenu
{
	[SerializeField]
	private ScrollBox		m_UnSafeScrollBox	= null;
	[SerializeField]
	private ScrollBox		m_SafeScrollBox		= null;
	[SerializeField]
	private ButtonRadioBehaviour	m_UnitSlots	= null;

	// Internal
	private	listItem_Unit[]	m_Units	= new listItem_Unit[0];
	private listItem_Unit[]	m_ProtectedUnits	= new listItem_Unit[0];

	public				void	Setup()
	{
		m_UnitSlots.DeSelect();

		m_UnSafeScrollBox.Clear();
		m_SafeScrollBox.Clear();

		// Create the units
		m_Units = new listItem_Unit[BlitzHelper.currentUser.units.Values.Count];
		int i			= 0;
		foreach(Character character in BlitzHelper.currentUser.units.Values)
		{
			var unitItem	= listItem_Unit.Instantiate(character);
			// The slot index is read at click time, so clicking a unit with no slot selected
			// (index below 0) does nothing.
			unitItem.GetComponent<ButtonBehaviour>().onClick.AddListener(()=>{ UnitSelected(m_UnitSlots.GetSelectedIndex(), unitItem.GetUnitInfo()); });
			m_UnSafeScrollBox.AddItem(unitItem.GetComponent<RectTransform>());
			m_Units[i] = unitItem;
			i++;
		}
	}
	// GameMenu Overrides
	/// <summary>
	/// Idea being this overrides the default. be it in two ways
	/// 1) the overrides should do the exact same as the default
	/// 2) the overrides should be opposite to the default
	/// </summary>
	public				void	ChangeTopConfig()
	{
		if(VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true);
		}
	}
	// MonoBehaviour Overrides
	private				void	Awake()
	{
		// One protected entry per radio slot; empty slots stay null.
		m_ProtectedUnits	= new listItem_Unit[m_UnitSlots.m_RadioGroup.Length];
	}
	private				void	Update()
	{
		for(int i = 0; i < m_Units.Length; ++i)
		{
			var item		= m_Units[i];
			var enabled		= true;

			// Check if the unit is already protected.
			// We should perhaps track this without having to check every frame
			for(int j = 0; j < m_ProtectedUnits.Length; ++j)
			{
				// Protected entries are fresh instances from Protect, so this compares the characters
				// they show rather than component references.
				if(m_ProtectedUnits[j] != null && item.GetUnitInfo() == m_ProtectedUnits[j].GetUnitInfo())
				{	
					enabled			= false;
					break;
				}
			}

			// disable if already active
			item.GetComponent<ButtonBehaviour>().interactable	= enabled;
		}
	}

	private		void	UnitSelected(int slotIndex, Character c)
	{
		// We have not selected a slot to look up. Just ignore
		if(slotIndex < 0)
		{
			return;
		}
		// We clicked on this unit. Protect it and deselect any selected
		Protect(slotIndex, c);
	}

	private		void	Protect(int slotIndex, Character c)
	{
		// if we have something in our protect slot. release it into the unprotected list
		Release(slotIndex);

		m_UnitSlots.DeSelect();
		m_ProtectedUnits[slotIndex]	= listItem_Unit.Instantiate(c);
		m_ProtectedUnits[slotIndex].GetComponent<RectTransform>().SetParent(m_UnitSlots.m_RadioGroup[slotIndex].transform, false);
		m_ProtectedUnits[slotIndex].GetComponent<RectTransform>().SetAsFirstSibling();
	}

	private		void	Release(int slotIndex)
	{
		if(m_ProtectedUnits[slotIndex] != null)
		{
			GameObject.Destroy(m_ProtectedUnits[slotIndex].gameObject);
		}
	}
}
