/*
 * Counts seconds since the component was last enabled and sets two one-shot flags: m_MusicFaded
 * once m_LeadIn has passed, and m_TestFaded once m_LeadIn + m_FadeDuration − m_Overlap has passed
 * (2 s and 3 s with the defaults).
 */
using UnityEngine;

public class AudioTestManager : MonoBehaviour
{
	public AudioClip m_StartMusicClip = null;
	public AudioClip m_StingClip = null;
	public AudioClip m_EndMusicClip = null;
	public float m_FadeDuration = 1.0f;
	public float m_LeadIn = 2.0f;
	public float m_Overlap = 0.0f;

	private bool m_MusicFaded = false;
	private bool m_TestFaded = false;
	private float m_Timer = 0.0f;

	private void OnEnable()
	{
		// Only the timer is reset here; flags set during an earlier enable stay true.
		m_Timer = 0.0f;
	}

	private void Update()
	{
		m_Timer += Time.deltaTime;
		float fTimer = m_Timer - m_LeadIn;

		if(!m_MusicFaded && fTimer > 0.0f)
		{
			m_MusicFaded = true;
		}

		if(!m_TestFaded && fTimer > m_FadeDuration - m_Overlap)
		{
			m_TestFaded = true;
		}	
	}
}
