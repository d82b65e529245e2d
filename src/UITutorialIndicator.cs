using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The tutorial's pointers on the UI: a glow around a target and an arrow with text beside it, each
/// made from its prefab under Resources as a child of the target.
/// </summary>
public static class UITutorialIndicator
{
	private static readonly string GLOW_PREFAB_PATH = "UI/Tutorial/TutorialGlow";
	private static readonly string ARROW_PREFAB_PATH = "UI/Tutorial/TutorialArrow";

	/// <summary>
	/// A zero size keeps the glow's own size around the target; otherwise it grows by it.
	/// </summary>
	public static GameObject CreateGlowIndicator(Transform target, Vector2 offset, Vector2 extraSize)
	{
		GameObject glow = Create(GLOW_PREFAB_PATH, target, offset);
		((RectTransform)glow.transform).sizeDelta += extraSize;
		return glow;
	}

	/// <summary>
	/// The arrow shows the text localized; without text it shows none.
	/// </summary>
	public static GameObject CreateArrowIndicator(RectTransform target, Vector2 offset, string text)
	{
		GameObject arrow = Create(ARROW_PREFAB_PATH, target, offset);
		Text label = arrow.GetComponentInChildren<Text>(true);
		label.gameObject.SetActive(!string.IsNullOrEmpty(text));
		label.text = string.IsNullOrEmpty(text) ? string.Empty : LocUtil.Localize(text);
		return arrow;
	}

	private static GameObject Create(string prefabPath, Transform target, Vector2 offset)
	{
		GameObject indicator = Object.Instantiate(Resources.Load<GameObject>(prefabPath), target, false);
		RectTransform rectTransform = indicator.GetComponent<RectTransform>();
		rectTransform.anchoredPosition = offset;
		return indicator;
	}
}
