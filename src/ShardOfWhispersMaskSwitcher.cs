using System.Collections;
using UnityEngine;

/// <summary>
/// A hero who changes masks before each action: the next of its masks is put on (the others hidden)
/// and the action waits m_SwitchTime for the change to show.
/// </summary>
public class ShardOfWhispersMaskSwitcher : MonoBehaviour
{
	public GameObject[] m_Masks = new GameObject[0];
	public float m_SwitchTime = 0.5f;

	private int m_CurrentMask;

	public IEnumerator PerformMaskSwitch(ActionController actionController)
	{
		if (m_Masks.Length > 1)
		{
			m_CurrentMask = (m_CurrentMask + 1) % m_Masks.Length;
			for (int i = 0; i < m_Masks.Length; i++)
			{
				if (m_Masks[i] != null)
				{
					m_Masks[i].SetActive(i == m_CurrentMask);
				}
			}
		}
		if (m_SwitchTime > Core.Util.SUPER_LOW_PRECISION_EPSILON)
		{
			yield return new WaitForSeconds(m_SwitchTime);
		}
	}
}
