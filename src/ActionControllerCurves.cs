using UnityEngine;

/// <summary>
/// How an acting unit turns toward its target and back: the turn takes m_RotationDuration seconds
/// and follows m_RotationCurve (0 = where it started, 1 = where it ends; without keys, evenly).
/// </summary>
[System.Serializable]
public class ActionControllerCurves
{
	public float m_RotationDuration = 0.25f;
	public AnimationCurve m_RotationCurve = new AnimationCurve();

	/// <summary>
	/// How far along the turn is at fraction t (0..1) of its time.
	/// </summary>
	public float Evaluate(float t)
	{
		t = Mathf.Clamp01(t);
		if (m_RotationCurve == null || m_RotationCurve.length == 0)
		{
			return t;
		}
		return m_RotationCurve.Evaluate(t);
	}
}
