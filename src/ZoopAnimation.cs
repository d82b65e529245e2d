using UnityEngine;
using Core;

[DisallowMultipleComponent]
public class ZoopAnimation : MonoBehaviour 
{
	public static readonly float ZOOP_DURATION = 0.15f;
	public static readonly float ZOOP_SCALE = 0.95f;
	/// <summary>
	/// Overshoots to 1.7 at 88% of the time before settling at 1, giving a pop on show.
	/// </summary>
	public static readonly AnimationCurve DEFAULT_CURVE_IN = new AnimationCurve(new Keyframe(0, 0), new Keyframe(0.88f, 1.7f), new Keyframe(1, 1));
	public static readonly AnimationCurve DEFAULT_CURVE_OUT = AnimationCurve.Linear(0, 0, 1, 1);
	public bool m_LockXScale = false;
	public bool m_LockYScale = false;
	public UITintable m_Fade;
	public Transform m_ScaleTarget;
	public Vector3 m_LocalScale = Vector3.one;

	private bool m_ActiveAfterZoop = false;
	private bool m_IsZooping = false;
	private float m_ZoopTimer = 0f;
	private float m_ZoopDuration = ZOOP_DURATION;
	private AnimationCurve m_ZoopCurve;
	private System.Action m_OnComplete;
	private Vector3 m_OriginScale = Vector3.zero;
	private Vector3 m_DestinationScale = Vector3.zero;

	// Utility to be able to stop zoop against a GameObject that may have a ZoopAnimation on it or not
	public static void StopZooping(GameObject gameObject)
	{
		if(gameObject == null)
		{
			return;
		}

		ZoopAnimation zoop = gameObject.GetComponent<ZoopAnimation>();

		if(zoop == null)
		{
			return;
		}

		zoop.EndCurrentZoop(true);
	}

	// Zoops the GameObject to the other state: in when it is hidden, out when it shows.
	public static void StartZoop(GameObject gameObject)
	{
		if(gameObject != null)
		{
			StartZoop(gameObject, !gameObject.activeSelf);
		}
	}

	// Utility to be able to test for and return if a GameObject has a ZoopAnimation on it or not
	// If not it will just activate or deactivate the GameObject
	public static void StartZoop(GameObject gameObject, bool active, System.Action onComplete = null)
	{
		if(gameObject == null)
		{
			return;
		}

		ZoopAnimation zoop = gameObject.GetComponent<ZoopAnimation>();

		if(zoop == null)
		{
			if(onComplete != null)
			{
				onComplete();
			}

			gameObject.SetActive(active);
			return;
		}

		// Any earlier pending callback is replaced, not chained.
		zoop.m_OnComplete = onComplete;
		zoop.ZoopEvent(active);
	}

	// Utility to be able to test for and return if a GameObject has a ZoopAnimation on it or not
	// If not it will just activate or deactivate the GameObject
	// Remember: calling this function will always start the animation if an existing animation exists
	public static void ForceZoop(GameObject gameObject, bool active, System.Action onComplete = null)
	{
		ZoopAnimation zoop = gameObject.GetComponent<ZoopAnimation>();

		if(zoop == null)
		{
			if(onComplete != null)
			{
				onComplete();
			}

			gameObject.SetActive(active);
			return;
		}

		zoop.m_OnComplete = onComplete;
		zoop.ForcedZoopEvent(active);
	}

	public static bool CheckForZoop(GameObject gameObject)
	{
		// Includes this object and its parents, so a child counts as animating while an ancestor
		// is.
		ZoopAnimation[] zoopers = gameObject.GetComponentsInParent<ZoopAnimation>();
		for(int i = 0; i < zoopers.Length; ++i)
		{
			if(zoopers[i].IsZooping())
			{
				return true;
			}
		}

		return false;
	}

	public bool IsZooping()
	{
		return m_IsZooping;
	}

	public void ToggleZoopEvent()
	{
		bool newActive = !gameObject.activeSelf;
		ZoopEvent(newActive);
	}

	// When you call this function you will always start the animation if there is an animation queued.
	// Use this if you need to know the animation has started before you continue animating
	public void ForcedZoopEvent(bool active)
	{
		ZoopEvent(active, true);
	}

	public void ZoopEvent(bool active)
	{
		ZoopEvent(active, false);
	}

	public void ZoopEvent(bool active, bool forceReAnimate)
	{
		ZoopEvent(active, ZOOP_DURATION, ZOOP_SCALE, active ? DEFAULT_CURVE_IN : DEFAULT_CURVE_OUT, forceReAnimate);
	}

	public void ZoopEvent(bool active, float zoopDuration, float zoopScale, AnimationCurve curve, bool forceReAnimate)
	{
		// Skips when already animating toward the same state, or when already in that state and
		// not forced.
		if((m_IsZooping && m_ActiveAfterZoop == active) || (!forceReAnimate && !m_IsZooping && gameObject.activeSelf == active))
		{
			return;
		}

		// Interrupting ends the running animation without its callback and, if it was hiding,
		// deactivates the object before it is reactivated below.
		EndCurrentZoop(true);

		// Used to make UIButtons not do concurrent animations at the same time
		UIButtonBloop.StopBlooping(gameObject);
		BloopAnimation.StopBlooping(gameObject);

		// Make sure we have all the stuff we need
		if(m_Fade == null && GetComponent<RectTransform>() != null)
		{
			m_Fade = gameObject.GetComponent<UITintable>();
			if(m_Fade == null)
			{
				m_Fade = gameObject.AddComponent<UITintable>();
			}	
		}

		if(m_ScaleTarget == null)
		{
			m_ScaleTarget = transform;
		}
		

		// Must be active for Update to drive the hide animation; deactivation happens when it
		// ends.
		gameObject.SetActive(true);
		m_ActiveAfterZoop = active;
		m_IsZooping = true;
		m_ZoopTimer = 0;
		m_ZoopDuration = zoopDuration;
		m_ZoopCurve = curve;

		if(active)
		{
			m_OriginScale = Vector3.one * zoopScale;
			m_DestinationScale = m_LocalScale;

			if(m_Fade != null)
			{
				m_Fade.SetAlpha(0f);
				m_Fade.StartFadeIn(m_ZoopDuration, null);
			}
		}
		else
		{
			m_OriginScale = m_LocalScale;
			m_DestinationScale = Vector3.one * zoopScale;

			if(m_Fade != null)
			{
				m_Fade.SetAlpha(1f);
				m_Fade.StartFadeOut(m_ZoopDuration, null);
			}
		}
	}

	private void Update()
	{
		if(m_IsZooping)
		{
			// Uses unscaled time so a paused game still animates; each frame's step is capped at
			// Util.SPF30 so a hitch cannot skip the animation.
			m_ZoopTimer += Mathf.Min(Time.unscaledDeltaTime, Util.SPF30);
			if(m_ZoopTimer > m_ZoopDuration)
			{
				// Ends first, then still applies the final scale, overriding the reset to
				// m_LocalScale for this frame.
				EndCurrentZoop(false);
			}

			float t = Mathf.Clamp01(m_ZoopTimer / m_ZoopDuration);
			if(m_ZoopCurve != null)
			{
				t = m_ZoopCurve.Evaluate(t);
			}

			Vector3 newScale = Vector3.LerpUnclamped(m_OriginScale, m_DestinationScale, t);
			if(m_LockXScale)
			{
				newScale.x = m_LocalScale.x;
			}

			if(m_LockYScale)
			{
				newScale.y = m_LocalScale.y;
			}

			m_ScaleTarget.localScale = newScale;
		}
	}

	private void EndCurrentZoop(bool interrupted)
	{
		if(!m_IsZooping)
		{
			return;
		}

		m_IsZooping = false;

		if(!m_ActiveAfterZoop)
		{
			gameObject.SetActive(false);
		}

		m_ScaleTarget.localScale = m_LocalScale;

		if(m_Fade != null)
		{
			m_Fade.ImmediatelyFinishFade();
			m_Fade.SetAlpha(1f);
		}

		if(!interrupted && m_OnComplete != null)
		{
			System.Action onComplete = m_OnComplete;
			// Cleared before the call, so a callback that starts a new zoop keeps its own callback.
			m_OnComplete = null;
			onComplete();
		}
	}

	/// <summary>
	/// Disabling mid-animation snaps to the end state without invoking the callback.
	/// </summary>
	private void OnDisable()
	{
		EndCurrentZoop(true);
	}
}
