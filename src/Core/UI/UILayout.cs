using UnityEngine;

namespace Core.UI
{
	/// <summary>
	/// Lays the active children out in a row (or a column), each after the one before with spacing
	/// between them, starting at the parent's left (top) edge.
	/// </summary>
	public class UILayout : MonoBehaviour
	{
		[SerializeField]
		private bool m_Vertical = false;
		[SerializeField]
		private float m_Spacing = 0f;

		public void ApplyLayout()
		{
			RectTransform parent = transform as RectTransform;
			float offset = 0f;
			if (parent != null)
			{
				offset = m_Vertical ? parent.rect.height * (1f - parent.pivot.y) : -parent.rect.width * parent.pivot.x;
			}

			for (int i = 0; i < transform.childCount; i++)
			{
				RectTransform child = transform.GetChild(i) as RectTransform;
				if (child == null || !child.gameObject.activeSelf)
				{
					continue;
				}

				if (m_Vertical)
				{
					float height = child.rect.height;
					child.anchoredPosition = new Vector2(child.anchoredPosition.x, offset - height * (1f - child.pivot.y));
					offset -= height + m_Spacing;
				}
				else
				{
					float width = child.rect.width;
					child.anchoredPosition = new Vector2(offset + width * child.pivot.x, child.anchoredPosition.y);
					offset += width + m_Spacing;
				}
			}
		}
	}
}
