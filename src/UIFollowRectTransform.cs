using UnityEngine;

/// <summary>
/// Keeps this RectTransform over a target RectTransform that may change: each frame it takes the
/// target's position and size (the daily rewards' hero window over the calendar's hero frame).
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class UIFollowRectTransform : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_Target;

	public void SetTargetRectTransform(RectTransform target)
	{
		m_Target = target;
		Follow();
	}

	private void LateUpdate()
	{
		Follow();
	}

	private void Follow()
	{
		RectTransform rectTransform = transform as RectTransform;
		if (m_Target == null || rectTransform == null)
		{
			return;
		}
		rectTransform.position = m_Target.position;
		rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_Target.rect.width);
		rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, m_Target.rect.height);
	}
}
