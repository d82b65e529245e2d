using UnityEngine;
using UnityEngine.UI;

namespace Core.UI
{
	/// <summary>
	/// Sizes its RectTransform to the width the text needs on one line, plus padding.
	/// </summary>
	public class UISizeFromText : MonoBehaviour
	{
		[SerializeField]
		private Text m_Text;
		[SerializeField]
		private float m_Padding = 0f;

		public void SetSizeFromText()
		{
			Text text = m_Text != null ? m_Text : GetComponentInChildren<Text>(true);
			RectTransform rectTransform = transform as RectTransform;
			if (text == null || rectTransform == null)
			{
				return;
			}
			TextGenerationSettings settings = text.GetGenerationSettings(Vector2.zero);
			float width = new TextGenerator().GetPreferredWidth(text.text, settings);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width + m_Padding);
		}
	}
}
