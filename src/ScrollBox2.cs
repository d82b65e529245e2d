using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A scrolling list driven by data: each ScrollBox2DataSource gets a list item made from the
/// prefab given with it, carrying the component the data names (ListItemType), under the scroll
/// rect's content, and that item's Setup receives the data. A filter hides the data it refuses
/// (their items are removed until the filter lets them back); sorting orders the data and items.
/// onScroll tells which data sits at the centre after a scroll.
/// </summary>
public class ScrollBox2 : MonoBehaviour
{
	private class Entry
	{
		public ScrollBox2DataSource m_Data;
		public GameObject m_Prefab;
		public Component m_Item;
	}

	[SerializeField]
	private ScrollRect m_ScrollRect;

	public event Action<ScrollBox2DataSource> onScroll;

	private readonly List<Entry> m_Entries = new List<Entry>();
	private Func<ScrollBox2DataSource, bool> m_Filter;

	public ScrollRect scrollRect
	{
		get { return m_ScrollRect; }
	}

	public Vector2 contentBoxSize
	{
		get { return m_ScrollRect.content.rect.size; }
	}

	public void AddItems<T>(List<T> items, GameObject prefab, bool selectInFront = true) where T : ScrollBox2DataSource
	{
		int first = m_Entries.Count;
		foreach (T data in items)
		{
			m_Entries.Add(NewEntry(data, prefab));
		}
		Rebuild();
		if (selectInFront && items.Count > 0)
		{
			ScrollToIndex(first);
		}
	}

	public void AddItem(ScrollBox2DataSource data, GameObject prefab)
	{
		Insert(m_Entries.Count, data, prefab, false);
	}

	/// <summary>
	/// Sets up and places the new data's item alone (when the filter lets it through); the other items stay as they are.
	/// </summary>
	public T Insert<T>(int index, T data, GameObject prefab, bool selectInFront = true) where T : ScrollBox2DataSource
	{
		int at = Mathf.Clamp(index, 0, m_Entries.Count);
		Entry entry = NewEntry(data, prefab);
		m_Entries.Insert(at, entry);
		if (m_Filter == null || m_Filter(data))
		{
			ShowItem(entry, m_Entries.GetRange(0, at).FindAll(e => e.m_Item != null).Count);
		}
		if (selectInFront)
		{
			ScrollToIndex(index);
		}
		return data;
	}

	public void RemoveMultiple(List<ScrollBox2DataSource> datas)
	{
		foreach (Entry entry in m_Entries.FindAll(e => datas.Contains(e.m_Data)))
		{
			RemoveItem(entry);
			m_Entries.Remove(entry);
		}
		Rebuild();
	}

	public void Clear()
	{
		foreach (Entry entry in m_Entries)
		{
			RemoveItem(entry);
		}
		m_Entries.Clear();
	}

	public void ApplyFilter(Func<ScrollBox2DataSource, bool> filter)
	{
		m_Filter = filter;
		Rebuild();
	}

	public void ClearFilter()
	{
		ApplyFilter(null);
	}

	public void Sort(Comparison<ScrollBox2DataSource> comparison)
	{
		m_Entries.Sort((x, y) => comparison(x.m_Data, y.m_Data));
		Rebuild();
	}

	/// <summary>
	/// Nothing moves on screen here, so the items land in their sorted places at once.
	/// </summary>
	public void SortAnimated(Comparison<ScrollBox2DataSource> comparison, Action onComplete)
	{
		Sort(comparison);
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Shows every data the filter lets through, in order, each with its item set up again.
	/// </summary>
	public void Rebuild()
	{
		int sibling = 0;
		foreach (Entry entry in m_Entries)
		{
			if (m_Filter != null && !m_Filter(entry.m_Data))
			{
				RemoveItem(entry);
				continue;
			}
			ShowItem(entry, sibling++);
		}
	}

	private void ShowItem(Entry entry, int sibling)
	{
		if (entry.m_Item == null)
		{
			GameObject itemObject = Instantiate(entry.m_Prefab, m_ScrollRect.content, false);
			itemObject.SetActive(true);
			entry.m_Item = itemObject.GetComponent(entry.m_Data.ListItemType());
		}
		entry.m_Item.transform.SetSiblingIndex(sibling);
		SetupItem(entry.m_Item, entry.m_Data);
	}

	public void ScrollToIndex(int index)
	{
		List<Entry> shown = Shown();
		if (shown.Count == 0)
		{
			return;
		}
		index = Mathf.Clamp(index, 0, shown.Count - 1);
		float position = shown.Count > 1 ? (float)index / (shown.Count - 1) : 0f;
		if (m_ScrollRect.horizontal)
		{
			m_ScrollRect.horizontalNormalizedPosition = position;
		}
		if (m_ScrollRect.vertical)
		{
			m_ScrollRect.verticalNormalizedPosition = 1f - position;
		}
		if (onScroll != null)
		{
			onScroll(shown[index].m_Data);
		}
	}

	public int FindIndex(Predicate<ScrollBox2DataSource> match)
	{
		return m_Entries.FindIndex(entry => match(entry.m_Data));
	}

	public T GetData<T>(int index) where T : class, ScrollBox2DataSource
	{
		return index >= 0 && index < m_Entries.Count ? m_Entries[index].m_Data as T : null;
	}

	public T Find<T>(Predicate<T> match) where T : class, ScrollBox2DataSource
	{
		foreach (Entry entry in m_Entries)
		{
			T data = entry.m_Data as T;
			if (data != null && match(data))
			{
				return data;
			}
		}
		return null;
	}

	/// <summary>
	/// The shown list item of that type that matches, or null.
	/// </summary>
	public T FindListItem<T>(Predicate<T> match) where T : Component
	{
		foreach (Entry entry in Shown())
		{
			T item = entry.m_Item as T;
			if (item != null && match(item))
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Runs the action on the item showing that data, when it is shown.
	/// </summary>
	public void PerformActionOnData<T>(ScrollBox2DataSource data, Action<T> action) where T : Component
	{
		Entry entry = m_Entries.Find(e => e.m_Data == data);
		if (entry != null && entry.m_Item is T)
		{
			action((T)entry.m_Item);
		}
	}

	public void PerformActionOnEachVisibleData<T>(Action<T> action) where T : Component
	{
		foreach (Entry entry in Shown())
		{
			if (entry.m_Item is T)
			{
				action((T)entry.m_Item);
			}
		}
	}

	private static Entry NewEntry(ScrollBox2DataSource data, GameObject prefab)
	{
		return new Entry() { m_Data = data, m_Prefab = prefab };
	}

	/// <summary>
	/// Calls the item's Setup of the ScrollBox2ListItem&lt;T&gt; that takes this data.
	/// </summary>
	private static void SetupItem(Component item, ScrollBox2DataSource data)
	{
		foreach (Type listItem in item.GetType().GetInterfaces())
		{
			if (listItem.IsGenericType && listItem.GetGenericTypeDefinition() == typeof(ScrollBox2ListItem<>) && listItem.GetGenericArguments()[0].IsInstanceOfType(data))
			{
				listItem.GetMethod("Setup").Invoke(item, new object[] { data });
				return;
			}
		}
	}

	private List<Entry> Shown()
	{
		return m_Entries.FindAll(entry => entry.m_Item != null);
	}

	private static void RemoveItem(Entry entry)
	{
		if (entry.m_Item != null)
		{
			Destroy(entry.m_Item.gameObject);
			entry.m_Item = null;
		}
	}
}
