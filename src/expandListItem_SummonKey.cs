using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A summon group's entry in the summoner's key list: its keys (key item ID -> quantity held), the
/// first key's image and the count held. Pressing it hands the entry to the summoner, which starts
/// dragging its key (menu_HeroSummoner.KeyItemSelected). The entry's object is named after its
/// first key ("SummonKey_&lt;item ID&gt;"), whose Button is the entry's own.
/// </summary>
[RequireComponent(typeof(Button))]
public class expandListItem_SummonKey : ExpandableListItem
{
	/// <summary>
	/// The key that star points buy; listed only while held.
	/// </summary>
	public static readonly int s_starKeyID = 203;

	private static readonly string PREFAB_PATH = "UI/ListItems/expandListItem_SummonKey";

	[SerializeField]
	private SpriteSwapper m_KeyImage;
	[SerializeField]
	private Text m_TxtName;
	[SerializeField]
	private Text m_TxtQuantity;

	private Dictionary<int, int> m_Items = new Dictionary<int, int>();
	private Action<expandListItem_SummonKey> m_OnSelected;

	public static expandListItem_SummonKey Instantiate(Dictionary<int, int> items, Action<expandListItem_SummonKey> onSelected)
	{
		expandListItem_SummonKey item = Instantiate(Resources.Load<expandListItem_SummonKey>(PREFAB_PATH));
		item.Setup(items, onSelected);
		return item;
	}

	public void Setup(Dictionary<int, int> items, Action<expandListItem_SummonKey> onSelected)
	{
		m_Items = items ?? new Dictionary<int, int>();
		m_OnSelected = onSelected;
		GSItem first = GetFirstItem();
		gameObject.name = "SummonKey_" + (first != null ? first.ID : 0);
		if (first != null)
		{
			m_KeyImage.SetSprite(first.img, false);
			m_TxtName.text = first.localizedDisplayName;
		}
		m_TxtQuantity.text = "x" + GetItemQuantity();
		Button button = GetComponent<Button>();
		button.onClick.RemoveAllListeners();
		button.onClick.AddListener(ButtonSelected);
	}

	/// <summary>
	/// The group's first key, held or not; null for an empty group.
	/// </summary>
	public GSItem GetFirstItem()
	{
		return m_Items.Count == 0 ? null : DB.ItemDB.GetItem(m_Items.Keys.First());
	}

	/// <summary>
	/// The first of the group's keys that the player holds, else the first key.
	/// </summary>
	public GSItem GetItemWithQuantity()
	{
		foreach (KeyValuePair<int, int> item in m_Items)
		{
			if (Held(item.Key) > 0)
			{
				return DB.ItemDB.GetItem(item.Key);
			}
		}
		return GetFirstItem();
	}

	/// <summary>
	/// How many keys of the group the player holds.
	/// </summary>
	public int GetItemQuantity()
	{
		return m_Items.Keys.Sum(itemID => Held(itemID));
	}

	public bool IsFreeKey()
	{
		return m_Items.ContainsKey(ResetTimerManager.DAILY_SUMMON_KEY_ID);
	}

	public bool IsStarKey()
	{
		return m_Items.ContainsKey(s_starKeyID);
	}

	public void ButtonSelected()
	{
		if (m_OnSelected != null)
		{
			m_OnSelected(this);
		}
	}

	private static int Held(int itemID)
	{
		int quantity;
		return BlitzHelper.currentUser != null && BlitzHelper.currentUser.items.TryGetValue(itemID, out quantity) ? quantity : 0;
	}
}
