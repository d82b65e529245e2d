/*
 * Makes a UI element hop over m_Duration seconds of unscaled time. m_HopCurve moves it from its
 * anchored position toward that position plus m_HopOffset. m_ScaleCurve scales it toward
 * m_SquashScale for negative values or m_StretchScale for positive ones. Origin position and scale
 * are captured in Awake, and with m_Loop set, hops repeat after m_LoopDelay.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UIHopAnimation : MonoBehaviour 
{
    public bool m_Loop = true;
    public float m_LoopDelay;
    public bool m_AnimateOnAwake = true;
    public float m_Duration = 1f;
    public Vector2 m_HopOffset = Vector3.zero;
    public Vector3 m_SquashScale = Vector3.one;
    public Vector3 m_StretchScale = Vector3.one;
    public AnimationCurve m_HopCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
    public AnimationCurve m_ScaleCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 0f));

    private RectTransform m_RectTransform = null;
	private float m_Timer = 0f;
    private Vector2 m_OriginPosition = Vector3.zero;
	private Vector3 m_OriginScale = Vector3.one;
	private bool m_IsAnimating = true;
    
    public void Hop()
    {
        m_IsAnimating = true;
        m_Timer = 0f;
    }

    private void OnValidate()
	{		
        m_HopCurve.keys[0].time = 0f;
        m_HopCurve.keys[0].value = 0f;
        m_HopCurve.keys[m_HopCurve.keys.Length - 1].time = 0f;
        m_HopCurve.keys[m_HopCurve.keys.Length - 1].value = 0f;

        m_ScaleCurve.keys[0].time = 0f;
        m_ScaleCurve.keys[0].value = 0f;
        m_ScaleCurve.keys[m_ScaleCurve.keys.Length - 1].time = 0f;
        m_ScaleCurve.keys[m_ScaleCurve.keys.Length - 1].value = 0f;
    }

	private void Awake()
	{
        m_RectTransform = GetComponent<RectTransform>();
        m_OriginPosition = m_RectTransform.anchoredPosition;
        m_OriginScale = m_RectTransform.localScale;
		// When the element doesn't animate on awake, m_Timer starts at 0, so a looping element
		// first hops after m_LoopDelay.
		m_IsAnimating = m_AnimateOnAwake;
	}
	
	private void Update()
	{
		if(!m_IsAnimating)
        {
            if (m_Loop)
            {
                // m_Timer isn't reset when a hop ends, so the delay counts from the start of the
                // last hop. With m_Duration 1 and m_LoopDelay 2, the gap between hops is about 1
                // s. A delay at or below the duration starts the next hop on the next frame.
                m_Timer += Time.unscaledDeltaTime;

                if (m_Timer > m_LoopDelay)
                {
                    Hop();
                }
            }

			return;
		}

		m_Timer += Time.unscaledDeltaTime;
		
		if(m_Timer > m_Duration)
		{
			// This frame still applies the curves at a time just past m_Duration before stopping.
			m_IsAnimating = false;
		}
				
		float hopPosScaleValue = m_HopCurve.Evaluate(m_Timer / m_Duration);
		// Lerp clamps its factor to 0–1, so curve values above 1 don't overshoot m_HopOffset.
		m_RectTransform.anchoredPosition = Vector2.Lerp(m_OriginPosition, m_OriginPosition + m_HopOffset, hopPosScaleValue);

        float hopScaleValue = m_ScaleCurve.Evaluate(m_Timer / m_Duration);
        if (hopScaleValue < 0f)
        {
            // Mathf.Abs turns a curve value of -0.5 into a scale halfway toward m_SquashScale.
            m_RectTransform.localScale = Vector3.Lerp(m_OriginScale, m_SquashScale, Mathf.Abs(hopScaleValue));
        }
        else
        {
            m_RectTransform.localScale = Vector3.Lerp(m_OriginScale, m_StretchScale, hopScaleValue);
        }
    }
}
