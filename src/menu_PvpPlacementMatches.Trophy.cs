using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The other half of menu_PvpPlacementMatches: a checkmark that Setup tweens grows in from nothing.
/// </summary>
public partial class menu_PvpPlacementMatches
{
	private static readonly float TROPHY_TWEEN_DURATION = 0.4f;

	private void TweenTrophy(Image checkmark)
	{
		if (!checkmark.gameObject.activeSelf)
		{
			return;
		}
		checkmark.transform.localScale = Vector3.zero;
		checkmark.transform.DOScale(Vector3.one, TROPHY_TWEEN_DURATION);
	}
}
