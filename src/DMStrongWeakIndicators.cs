/*
 * Shows a strong or a weak marker from a damage multiplier and restarts the marker's Spine
 * intro-then-loop animation whenever it is shown. Both markers start hidden on Awake.
 */
using Spine.Unity;
using UnityEngine;

public class DMStrongWeakIndicators : MonoBehaviour
{
	#region Inspector private fields
	[SerializeField] private GameObject m_StrongIndicator;
	[SerializeField] private GameObject m_WeakIndicator;
	#endregion

	#region Public methods
	public void ShowBonusDamageEffect(float damgeModifier)
	{
		// A multiplier above 1 by more than epsilon shows strong and one below by more than
		// epsilon shows weak; within epsilon of 1 both are hidden. E.g. 1.5 shows strong only.
		bool showStrength = damgeModifier > 1f + Core.Util.EPSILON;
		bool showWeakness = damgeModifier < 1f - Core.Util.EPSILON;

		if (m_StrongIndicator != null)
		{
			m_StrongIndicator.SetActive(showStrength);

			if (m_StrongIndicator.activeSelf)
			{
				SkeletonGraphic strongSpine = m_StrongIndicator.GetComponentInChildren<SkeletonGraphic>(true);
				if (strongSpine != null && strongSpine.AnimationState != null)
				{
					// Setting the intro on track 0 replaces whatever was playing, and the loop is
					// queued to follow it, so each call replays the intro.
					strongSpine.AnimationState.SetAnimation(0, "Green_In", false);
					strongSpine.AnimationState.AddAnimation(0, "Green_Loop", true, 0.0f);
				}
			}
		}

		if (m_WeakIndicator != null)
		{
			m_WeakIndicator.SetActive(showWeakness);

			if (m_WeakIndicator.activeSelf)
			{
				SkeletonGraphic weakSpine = m_WeakIndicator.GetComponentInChildren<SkeletonGraphic>(true);
				if (weakSpine != null && weakSpine.AnimationState != null)
				{
					weakSpine.AnimationState.SetAnimation(0, "Red_In", false);
					weakSpine.AnimationState.AddAnimation(0, "Red_Loop", true, 0.0f);
				}
			}
		}
	}

	public void ClearBonusDamageEffects()
	{
		if (m_StrongIndicator != null)
		{
			m_StrongIndicator.SetActive(false);
		}

		if (m_WeakIndicator != null)
		{
			m_WeakIndicator.SetActive(false);
		}
	}

	/// <summary>
	/// Converts the strong marker's screen-space centre into canvas units by scaling each axis by
	/// the canvas resolution over the screen size.
	/// </summary>
	public Vector2 GetTutorialAffinityAnchor()
	{
		RectTransform bar = m_StrongIndicator.transform as RectTransform;
		Rect screenRect = Core.Util.ScreenRectForRectTransform(bar);
		Vector2 canvasResolution = Core.Util.GetCanvasResolution(bar);

		return new Vector3(screenRect.center.x / Screen.width * canvasResolution.x, screenRect.center.y / Screen.height * canvasResolution.y);
	}
	#endregion

	#region Unity methods
	private void Awake()
	{
		ClearBonusDamageEffects();
	}
	#endregion
}
