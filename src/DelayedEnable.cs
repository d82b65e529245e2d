/*
 * Hides m_Target each time this component is enabled, then activates it once, after the time
 * summed over frames exceeds m_Delay.
 */
using UnityEngine;

public class DelayedEnable : MonoBehaviour
{
	public GameObject m_Target;
	public float m_Delay;

	private bool m_PerformedEnable;
	private float m_Timer;

	private void OnEnable()
	{
		m_PerformedEnable = false;
		m_Timer = 0;

		if (m_Target != null)
		{
			m_Target.SetActive(false);
		}
	}

	void Update()
	{
		if (m_PerformedEnable == false)
		{
			m_Timer += Time.deltaTime;
			if (m_Timer > m_Delay)
			{
				m_Target.SetActive(true);
				m_PerformedEnable = true;
			}
		}
	}
}
