using UnityEngine;

/// <summary>
/// A boss's entrance: the boss (SetupBoss, as it joins the battle) plays its intro when its wave
/// starts (StartIntro), and the wave goes on once the intro has run its time (IsFinished).
/// </summary>
public class IntroManager : MonoBehaviour
{
	private static IntroManager s_Instance;

	public GameObject m_Boss;

	private float m_TimeLeft;
	private bool m_Playing;

	/// <summary>
	/// The battle's intro manager, made when first asked for.
	/// </summary>
	public static IntroManager Get()
	{
		if (s_Instance == null)
		{
			s_Instance = FindObjectOfType<IntroManager>();
			if (s_Instance == null)
			{
				s_Instance = new GameObject("IntroManager").AddComponent<IntroManager>();
			}
		}
		return s_Instance;
	}

	public static bool IsFinished()
	{
		return s_Instance == null || !s_Instance.m_Playing;
	}

	public void SetupBoss(BattleCharacter boss)
	{
		m_Boss = boss.gameObject;
	}

	public void StartIntro(float duration)
	{
		m_TimeLeft = duration;
		m_Playing = true;
		BattleChar bossChar = m_Boss != null ? m_Boss.GetComponentInChildren<BattleChar>(true) : null;
		if (bossChar != null && bossChar.GetAnimator() != null)
		{
			bossChar.TriggerAnimatorIntro();
		}
	}

	private void Update()
	{
		if (!m_Playing)
		{
			return;
		}
		m_TimeLeft -= Time.deltaTime;
		if (m_TimeLeft <= 0f)
		{
			m_Playing = false;
			BattleChar bossChar = m_Boss != null ? m_Boss.GetComponentInChildren<BattleChar>(true) : null;
			if (bossChar != null && bossChar.GetAnimator() != null)
			{
				bossChar.TriggerAnimatorExitIntro();
			}
		}
	}
}
