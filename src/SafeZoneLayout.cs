using UnityEngine;

/// <summary>
/// Keeps its RectTransform inside the screen's safe area (clear of notches and rounded corners),
/// as anchors over its parent. ForceRebuildLayout fits every one under an object again at once.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class SafeZoneLayout : MonoBehaviour
{
	public static void ForceRebuildLayout(GameObject root)
	{
		foreach (SafeZoneLayout layout in root.GetComponentsInChildren<SafeZoneLayout>(true))
		{
			layout.Rebuild();
		}
	}

	private void OnEnable()
	{
		Rebuild();
	}

	private void Rebuild()
	{
		Rect safeArea = Screen.safeArea;
		if (Screen.width <= 0 || Screen.height <= 0)
		{
			return;
		}
		RectTransform rectTransform = (RectTransform)transform;
		rectTransform.anchorMin = new Vector2(safeArea.xMin / Screen.width, safeArea.yMin / Screen.height);
		rectTransform.anchorMax = new Vector2(safeArea.xMax / Screen.width, safeArea.yMax / Screen.height);
	}
}
