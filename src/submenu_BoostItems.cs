using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The raid event's boost items (rage potions): a row for each item of the RaidEventBoost category
/// with the player's count; a row's tap uses one (the menu's use action) or, with none left, opens
/// the resupply menu, which calls Refresh when it is done.
/// </summary>
public class submenu_BoostItems : MonoBehaviour
{
	[SerializeField] private Transform m_ItemParent;
	[SerializeField] private listItem_EventRaidRagePotion m_ItemPrefab;

	private RaidEvent m_Event;
	private Action<int> m_UseItem;
	private readonly List<listItem_EventRaidRagePotion> m_Items = new List<listItem_EventRaidRagePotion>();

	public void Setup(RaidEvent raidEvent, Action<int> useItem)
	{
		m_Event = raidEvent;
		m_UseItem = useItem;
		m_ItemPrefab.gameObject.SetActive(false);
		Refresh();
	}

	/// <summary>
	/// Makes the rows again, so that each shows the count the player holds now.
	/// </summary>
	public void Refresh()
	{
		foreach (listItem_EventRaidRagePotion item in m_Items)
		{
			Destroy(item.gameObject);
		}
		m_Items.Clear();

		foreach (GSItem boost in GSStaticData<GSItem>.data.Values)
		{
			if (boost.category != (int)ItemCategory.RaidEventBoost)
			{
				continue;
			}
			listItem_EventRaidRagePotion item = Instantiate(m_ItemPrefab, m_ItemParent, false);
			item.gameObject.SetActive(true);
			item.name = "BoostItem_" + boost.ID;
			item.Setup(m_Event.id, boost.ID, m_UseItem);
			m_Items.Add(item);
		}
	}

	public void Close()
	{
		gameObject.SetActive(false);
	}
}
