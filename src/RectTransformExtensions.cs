/*
 * Returns a RectTransform's bottom edge height above its parent's bottom, parent height ×
 * anchorMin.y + offsetMin.y (800×0.25+10=210), or 0 without a RectTransform parent.
 */
using UnityEngine;
using UnityEngine.UI;

public static class RectTransformExtensions
{
	public static float GetDistanceFromBottom(this RectTransform rectTransform)
	{
		if (rectTransform == null)
		{
			return 0;
		}

		RectTransform parent = rectTransform.parent as RectTransform;
		if (parent == null)
		{
			return 0;
		}

		return parent.rect.height * rectTransform.anchorMin.y + rectTransform.offsetMin.y;
	}
}
