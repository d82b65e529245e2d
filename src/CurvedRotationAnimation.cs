using UnityEngine;

/// <summary>
/// Turns a transform from its rotation to another along an ActionControllerCurves curve, advanced
/// frame by frame (UpdateAnimation). It keeps the rotation the transform had when it was made, to
/// turn back to (StartAnimationFrom).
/// </summary>
public class CurvedRotationAnimation
{
	private readonly Transform m_Transform;
	private readonly ActionControllerCurves m_Curves;
	private readonly Quaternion m_Origin;

	private Quaternion m_From;
	private Quaternion m_To;
	private float m_Time;
	private bool m_Animating;

	public CurvedRotationAnimation(Transform transform, ActionControllerCurves curves)
	{
		m_Transform = transform;
		m_Curves = curves ?? new ActionControllerCurves();
		m_Origin = transform.rotation;
	}

	public Quaternion GetOriginRotation()
	{
		return m_Origin;
	}

	public bool IsAnimating()
	{
		return m_Animating;
	}

	public void StartAnimationTo(Quaternion rotation)
	{
		Start(rotation);
	}

	public void StartAnimationFrom()
	{
		Start(m_Origin);
	}

	public void UpdateAnimation()
	{
		if (!m_Animating)
		{
			return;
		}
		m_Time += Time.deltaTime;
		float duration = m_Curves.m_RotationDuration;
		float t = duration > Core.Util.EPSILON ? m_Time / duration : 1f;
		m_Transform.rotation = Quaternion.SlerpUnclamped(m_From, m_To, m_Curves.Evaluate(t));
		if (t >= 1f)
		{
			m_Transform.rotation = m_To;
			m_Animating = false;
		}
	}

	private void Start(Quaternion rotation)
	{
		m_From = m_Transform.rotation;
		m_To = rotation;
		m_Time = 0f;
		m_Animating = true;
	}
}
