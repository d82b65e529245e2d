using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The summon keys (GSSummonKey) grouped by the summon group they draw from, each group with the
/// quantity the player holds of each of its keys, as the summoner's key list shows them. The
/// quantities are the player's current ones: ItemManager hands over each answer's item changes.
/// </summary>
public class SummonItemsCache
{
	/// <summary>
	/// The keys of one summon group: key item ID -> quantity held; the group sorts by its keys'
	/// lowest sortOrder and is hidden (1) when all its keys are.
	/// </summary>
	public class GroupedSummonItem
	{
		public Dictionary<int, int> items;
		public int sortOrder;
		public int hidden;

		public GroupedSummonItem(Dictionary<int, int> items, int sortOrder, int hidden)
		{
			this.items = items;
			this.sortOrder = sortOrder;
			this.hidden = hidden;
		}

		public bool userHasAnItem()
		{
			return items != null && items.Values.Any(quantity => quantity > 0);
		}
	}

	private Dictionary<string, GroupedSummonItem> m_GroupedSummonItems;

	/// <summary>
	/// Summon group ID -> its keys, with the quantities the player holds now.
	/// </summary>
	public Dictionary<string, GroupedSummonItem> GroupedSummonItems
	{
		get
		{
			Rebuild();
			return m_GroupedSummonItems;
		}
	}

	/// <summary>
	/// The player's items have changed: the quantities are read again.
	/// </summary>
	public void UpdateItems(Dictionary<int, int> itemUpdates)
	{
		Rebuild();
	}

	private void Rebuild()
	{
		m_GroupedSummonItems = new Dictionary<string, GroupedSummonItem>();
		if (GSStaticData<GSSummonKey>.data == null)
		{
			return;
		}
		Dictionary<int, int> held = BlitzHelper.currentUser != null && BlitzHelper.currentUser.items != null ? BlitzHelper.currentUser.items : new Dictionary<int, int>();
		foreach (GSSummonKey key in GSStaticData<GSSummonKey>.data.Values.OrderBy(k => k.sortOrder))
		{
			GroupedSummonItem group;
			if (!m_GroupedSummonItems.TryGetValue(key.summonGroupID, out group))
			{
				group = new GroupedSummonItem(new Dictionary<int, int>(), key.sortOrder, 1);
				m_GroupedSummonItems[key.summonGroupID] = group;
			}
			int quantity;
			held.TryGetValue(key.itemID, out quantity);
			group.items[key.itemID] = quantity;
			if (key.hidden == 0)
			{
				group.hidden = 0;
			}
		}
	}
}
