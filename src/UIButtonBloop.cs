/*
 * Shrinks a transform briefly when the pointer presses it and scales it back afterwards, using
 * unscaled time for the motion. A press runs a bloop-in over BLOOP_DURATION toward m_LocalScale
 * times the bloop scale and holds that scale while the pointer stays down. Releasing or leaving
 * only clears m_Hold, which lets the bloop-out back to m_LocalScale begin.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
[DisallowMultipleComponent]
public class UIButtonBloop : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler 
{	
	public Transform m_TransformToBloop = null;
	public Button m_InheritInteractableFrom = null;

    /// <summary>
    /// Seconds during which pointer presses are ignored. Update counts it down with scaled time.
    /// </summary>
    public float ignoreOnInstantiateTime;

	private static readonly float BLOOP_DURATION = 0.1f;
	private static readonly float BLOOP_SCALE = 0.95f;
	private static readonly float NOT_INTERACTABLE_BLOOP_SCALE = 0.995f;
	
	private bool m_Hold = false;
	private bool m_BloopIn = false;
	private bool m_BloopOut = false;
	private float m_Timer = 0f;
	private float m_BloopScale = 0f;
	private Vector3 m_LocalScale = Vector3.one;

	public static void StopBlooping(GameObject gameObject)
	{
		UIButtonBloop button = gameObject.GetComponent<UIButtonBloop>();
		
		if(button == null)
		{
			return;
		}
		
		button.EndCurrentBloop();
	}

	public void BloopEvent(float scale)
	{
		// Ignored while held or already shrinking, so repeated presses don't restart the motion.
		if(m_Hold || m_BloopIn)
		{
			return;
		}

		if(m_TransformToBloop == null)
		{
			m_TransformToBloop = transform;
		}

		BloopAnimation.StopBlooping(m_TransformToBloop.gameObject);
		ZoopAnimation.StopZooping(m_TransformToBloop.gameObject);

		if(m_BloopOut)
		{
			m_BloopOut = false;
			// Converts bloop-out progress to the matching bloop-in progress so the scale doesn't
			// jump. Being 0.03 s into a bloop-out is 70% pressed, and 0.1 − 0.03 = 0.07 s into a
			// bloop-in is also 70%. m_LocalScale keeps the rest scale captured earlier.
			m_Timer = Mathf.Max(0f, BLOOP_DURATION - m_Timer);
		}
		else
		{
			// Captured only when starting from rest, so a mid-bloop scale is never taken as the
			// rest scale.
			m_LocalScale = m_TransformToBloop.localScale;
			m_Timer = 0f;
		}
		
		m_BloopIn = true;
		m_BloopScale = scale;
	}

	public void BloopEvent()
	{
		if(m_InheritInteractableFrom == null || (m_InheritInteractableFrom.isActiveAndEnabled && m_InheritInteractableFrom.interactable))
		{
			BloopEvent(BLOOP_SCALE);
		}
		else
		{
			BloopEvent(NOT_INTERACTABLE_BLOOP_SCALE);
		}
	}

	public void OnPointerDown(PointerEventData eventData) 
	{
	    if(ignoreOnInstantiateTime > 0) return;
        // BloopEvent must run before m_Hold is set, because it returns early while m_Hold is true.
        BloopEvent();
		
		m_Hold = true;
	}

	public void OnPointerExit(PointerEventData eventData) 
	{
		m_Hold = false;
	}
	
	public void OnPointerUp(PointerEventData eventData) 
	{
		m_Hold = false;
	}

	private void OnDisable()
	{
		m_Hold = false;
		
		EndCurrentBloop();
	}

	private void Update()
	{	
	    if(ignoreOnInstantiateTime > 0) ignoreOnInstantiateTime -= Time.deltaTime;
        if(m_BloopIn)
		{
			m_Timer += Time.unscaledDeltaTime;
			
			m_TransformToBloop.localScale = Vector3.Lerp(m_LocalScale, m_LocalScale * m_BloopScale, m_Timer / BLOOP_DURATION);
			
			// Completing the bloop-in arms the bloop-out. The m_Hold branch then keeps the pressed
			// scale until release, after which the bloop-out runs.
			if(m_Timer > BLOOP_DURATION)
			{
				m_BloopIn = false;
				m_BloopOut = true;
				m_Timer = 0f;
			}
		}
		else if(m_Hold)
		{
			m_TransformToBloop.localScale = m_LocalScale * m_BloopScale;
		}
		else if(m_BloopOut)
		{
			m_Timer += Time.unscaledDeltaTime;
			
			m_TransformToBloop.localScale = Vector3.Lerp(m_LocalScale * m_BloopScale, m_LocalScale, m_Timer / BLOOP_DURATION);

			if(m_Timer > BLOOP_DURATION)
			{
				m_BloopOut = false;
				m_Timer = 0f;
			}
		}
	}
	
	private void EndCurrentBloop()
	{
		// Nothing to undo when idle. Returning here also avoids overwriting a scale that other
		// code has set.
		if (!m_BloopIn && !m_Hold && !m_BloopOut)
		{
			return;
		}
		
		m_BloopIn = false;
		m_BloopOut = false;
		m_Hold = false;
		
		m_TransformToBloop.localScale = m_LocalScale;
	}
}
