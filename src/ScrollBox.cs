using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A scrolling list of ready-made items: each item added goes under the scroll rect's content, and
/// Sort lays the items out one below the other by their heights, sizing the content to hold them.
/// </summary>
public class ScrollBox : MonoBehaviour
{
	[SerializeField]
	private ScrollRect m_ScrollRect;
	[SerializeField]
	private float m_Spacing = 0f;

	private readonly List<RectTransform> m_Items = new List<RectTransform>();

	public void AddItem(RectTransform item)
	{
		item.SetParent(m_ScrollRect.content, false);
		m_Items.Add(item);
		Sort(false);
	}

	public int GetCount()
	{
		return m_Items.Count;
	}

	public RectTransform GetItem(int index)
	{
		return m_Items[index];
	}

	public void Clear()
	{
		foreach (RectTransform item in m_Items)
		{
			if (item != null)
			{
				Destroy(item.gameObject);
			}
		}
		m_Items.Clear();
		Sort(false);
	}

	/// <summary>
	/// Nothing moves on screen here, so animated or not the items land in place at once.
	/// </summary>
	public void Sort(bool animated)
	{
		float y = 0f;
		foreach (RectTransform item in m_Items)
		{
			if (item == null || !item.gameObject.activeSelf)
			{
				continue;
			}
			item.anchoredPosition = new Vector2(item.anchoredPosition.x, -y);
			y += item.rect.height + m_Spacing;
		}
		RectTransform content = m_ScrollRect.content;
		content.sizeDelta = new Vector2(content.sizeDelta.x, y);
	}
}
