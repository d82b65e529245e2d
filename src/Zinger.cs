/*
 * Moves a transform from its starting pose toward a target along an arc after an optional delay. A
 * curve shapes the progress, rotation is blended if enabled, and scale follows a start-to-end
 * factor. The start pose is captured in Start, so ResetEvent and re-enabling only take effect
 * afterwards. ZingEvent restores that pose and lets Update drive the motion until it loops or
 * finishes.
 */
using UnityEngine;
using Core;
using UnityEngine.Events;

public class Zinger : MonoBehaviour
{
	public Transform m_Target;
	public bool m_ZingOnEnable = true;
	public bool m_Loop = false;
	public bool m_DestroyOnComplete = false;
	public float m_AnimationDuration = 1f;
	public float m_Delay = 0f;
	public float m_AnimationArc = 0f;
	public AnimationCurve m_AnimationCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public float m_StartScale = 1f;
	public float m_EndScale = 1f;
	public bool m_AnimateScale = false;
	public bool m_AnimateRotation = false;

	public UnityEvent m_OnComplete = new UnityEvent();

	private Vector3 m_OriginPosition = Vector3.zero;
	private Quaternion m_OriginRotation = Quaternion.identity;
	private Vector3 m_OriginScale = Vector3.zero;

	private bool m_Initialized = false;
	private bool m_Zinging = false;
	private float m_Timer = 0f;

	/// <summary>
	/// While a zing runs only the stored origin changes; the next reset or zing moves the object
	/// there.
	/// </summary>
	public void SetOriginPosition(Vector3 position)
	{
		if(!m_Zinging)
		{
			transform.position = position;
		}
		
		m_OriginPosition = position;
	}

	public void ResetEvent()
	{
		if(m_Initialized)
		{
			m_Timer = 0f;
			m_Zinging = false;

			transform.position = m_OriginPosition;
			transform.rotation = m_OriginRotation;
			transform.localScale = m_OriginScale;
		}	
	}

	public void ZingEvent()
	{
		ResetEvent();
		m_Zinging = true;
	}

	private void Initialize()
	{
		m_OriginPosition = transform.position;
		m_OriginRotation = transform.rotation;
		m_OriginScale = transform.localScale;
		m_Initialized = true;
	}

	private void Start()
	{
		Initialize();

		if(m_ZingOnEnable)
		{
			ZingEvent();
		}
	}

	private void OnEnable()
	{
		// We want to re-zing on re-enable
		// Update will be run if we get here so we need less lag when we start
		if(m_Initialized && m_ZingOnEnable)
		{
			ZingEvent();
			Update();
		}
	}

	private void Update()
	{
		if(!m_Zinging)
		{
			return;
		}

		m_Timer += Time.deltaTime;

		if(m_Timer < m_Delay)
		{
			return;
		}

		float timeSinceDelay = m_Timer - m_Delay;

		float curveTime = m_AnimationCurve.Evaluate(Mathf.Clamp01(timeSinceDelay/m_AnimationDuration));

		transform.position = Util.LerpArc2(m_OriginPosition, m_Target.position, m_AnimationArc, curveTime);

		if(m_AnimateRotation)
		{
			transform.rotation = Quaternion.Slerp(m_OriginRotation, m_Target.rotation, curveTime);
		}

		// Unclamped, so curve values above 1 overshoot the end scale.
		transform.localScale = m_OriginScale * Mathf.LerpUnclamped(m_StartScale, m_EndScale, curveTime);

		if(m_Loop)
		{
			// Wrapping by duration plus delay replays the delay each cycle, e.g. duration 1 and
			// delay 0.5 turn a timer of 1.6 into 0.1. During that delay the transform holds its
			// last pose.
			m_Timer = m_Timer % (m_AnimationDuration + m_Delay);
		}
		else if(timeSinceDelay > m_AnimationDuration)
		{
			// The end pose has already been applied this frame before completion fires.
			m_OnComplete.Invoke();
			if(m_DestroyOnComplete)
			{
				Destroy(gameObject);
			}
			else
			{
				m_Zinging = false;
			}
		}
	}
}
