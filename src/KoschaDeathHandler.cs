/*
 * Swaps a two-stage character between its main model and a second-stage model when it dies and
 * when it is revived. StartDeath points BattleChar and ActionStateHandler at the second-stage
 * Animator and restarts a burn timer; Update then burns or fades the main renderer out while the
 * second-stage renderer fades in after m_StageTwoIntroDelay, and finally moves status effects
 * across and hides the main model. UndoDeath runs the reverse blend, using m_StageTwoOutroDelay
 * for the second stage. Death and revive particle prefabs spawn from timers in Update, and the
 * parent components cached in Start are needed before StartDeath or UndoDeath run.
 */
using UnityEngine;


using Core;

public class KoschaDeathHandler : MonoBehaviour
{
	public Animator m_MainAnimator;
	public Animator m_SecondStageAnimator;

	public SkinnedMeshRenderer m_MainRenderer;
	public SkinnedMeshRenderer m_SecondStageRenderer;

	public GameObject m_DeathFXPrefab = null;
	public GameObject m_ReviveFXPrefab = null;

	public Transform m_DeathFXParent = null;
	public Transform m_ReviveFXParent = null;

	public float m_DeathFXDelay = 0.0f;
	public float m_ReviveFXDelay = 0.0f;

	[Frames] public float m_StageTwoIntroDelay;
	[Frames] public float m_StageTwoOutroDelay;

	/// <summary>
	/// Found on a parent in Start and switched between the two Animators on death and revival.
	/// </summary>
	private BattleChar m_BattleChar;
	private ActionStateHandler m_ActionStateHandler;

	private bool m_Dead = false;
	/// <summary>
	/// Set by UndoDeath and cleared by Update when the revive prefab spawns.
	/// </summary>
	private bool m_Reviving = false;
	private GameObject m_DeathFX = null;
	private GameObject m_ReviveFX = null;

	/* The death timer is simeply here to make sure the fx is in time with the fading animation
	 */
	private float m_DeathTimer = 0.0f;
	private float m_ReviveTimer = 0.0f;
	private bool m_TriggeredDeathFX = false;
	public float m_BurnDuration = 2;
	/// <summary>
	/// Starts at positive infinity so neither burn phase in Update runs and IsDying reports false
	/// until StartDeath or UndoDeath resets it to 0.
	/// </summary>
	private float m_BurnTimer = float.PositiveInfinity;

	/// <summary>
	/// True while the burn or fade is running or any particle under the death prefab still plays.
	/// </summary>
	public bool IsDying()
	{
		bool particlesDying = false;
		if (m_DeathFX != null)
		{
			foreach (ParticleSystem particle in m_DeathFX.GetComponentsInChildren<ParticleSystem>())
			{
				particlesDying |= particle.isPlaying;
			}
		}
		return particlesDying || m_BurnTimer <= m_BurnDuration;
	}

	public bool IsDead() { return m_Dead; }

	public void StartDeath()
	{
		m_Dead = true;
		m_TriggeredDeathFX = false;
		m_BurnTimer = 0;
		m_DeathTimer = 0;
		// From here the battle logic drives the second-stage Animator.
		m_BattleChar.SetAnimator(m_SecondStageAnimator);
		m_ActionStateHandler.SetAnimator(m_SecondStageAnimator);

		// Reset these two so that in the event they don't change, the old value won't persist into the object-pooled object
		StatusEffects.HideEffects(m_MainAnimator.gameObject);
		m_MainAnimator.SetBool(BattleChar.ANIMATOR_BOOL_CHARGINGUP, false);

		if (m_ReviveFX != null)
		{
			Destroy(m_ReviveFX);
		}

		// Turn off particle effects
		foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
		{
			particle.Stop();
		}
	}

	public void UndoDeath()
	{
		// This function happens in the same frame as the avatar's MainStateB's CommonBuff, which calls IsDying right after.
		// So, we don't actually set the animator to idle yet to give it enough time to be set to false.
		if (!m_Dead)
		{
			return;
		}
		// m_Reviving starts the revive timer in Update, and resetting the burn timer runs the
		// reverse blend because m_Dead is now false.
		m_Reviving = true;
		m_Dead = false;
		m_BurnTimer = 0;
		m_BattleChar.SetAnimator(m_MainAnimator);
		m_ActionStateHandler.SetAnimator(m_MainAnimator);

		StatusEffects.HideEffects(m_SecondStageAnimator.gameObject);
		
		// The main model is hidden at the end of the death burn, so it is shown again before its
		// animator is used.
		m_MainAnimator.gameObject.SetActive(true);
		m_BattleChar.SetAnimatorDead(false);
		m_BattleChar.TriggerAnimatorBuff();
		m_SecondStageAnimator.SetBool(BattleChar.ANIMATOR_BOOL_DEAD, false);

		if (m_DeathFX != null)
		{
			Destroy(m_DeathFX);
		}

		foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
		{
			particle.Play();
		}
	}

	private void Start()
	{
		// Both components are used by StartDeath and UndoDeath.
		m_BattleChar = GetComponentInParent<BattleChar>();
		m_ActionStateHandler = GetComponentInParent<ActionStateHandler>();
	}

	private void TriggerDeathFX()
	{
		m_TriggeredDeathFX = true;
		if (m_DeathFXPrefab == null)
		{
			return;
		}
		if (m_DeathFX != null)
		{
			Destroy(m_DeathFX);
		}

		Singleton<AudioManager>.Instance.PlaySoundAndForget("cx_vanish");

		m_DeathFX = Instantiate(m_DeathFXPrefab);
		float deathFXDuration = 0;
		// The instance lives as long as the longest startLifetime among its particle systems.
		foreach (ParticleSystem particle in m_DeathFX.GetComponentsInChildren<ParticleSystem>())
		{
			deathFXDuration = Mathf.Max(particle.startLifetime, deathFXDuration);
		}
		Destroy(m_DeathFX, deathFXDuration);
		if (m_DeathFXParent != null)
		{
			m_DeathFX.transform.position = m_DeathFXParent.position;
		}
		else
		{
			m_DeathFX.transform.position = transform.position;
		}

		m_DeathFX.transform.rotation = transform.rotation;
	}

	/// <summary>
	/// Sets no flag of its own; Update clears m_Reviving before calling it, so it runs once per
	/// revive.
	/// </summary>
	private void TriggerReviveFX()
	{
		if (m_ReviveFXPrefab == null)
		{
			return;
		}
		if (m_ReviveFX != null)
		{
			Destroy(m_ReviveFX);
		}

		m_ReviveFX = Instantiate(m_ReviveFXPrefab);
		float deathFXDuration = 0;
		foreach (ParticleSystem particle in m_ReviveFX.GetComponentsInChildren<ParticleSystem>())
		{
			deathFXDuration = Mathf.Max(particle.startLifetime, deathFXDuration);
		}
		Destroy(m_ReviveFX, deathFXDuration);
		if (m_ReviveFXParent != null)
		{
			m_ReviveFX.transform.position = m_ReviveFXParent.position;
		}
		else
		{
			m_ReviveFX.transform.position = transform.position;
		}

		m_ReviveFX.transform.rotation = transform.rotation;
	}

	/// <summary>
	/// f is visibility: 1 leaves the mesh fully shown (_Burn 0) and 0 fully burnt (_Burn 1).
	/// </summary>
	private void BurnOrFade(SkinnedMeshRenderer skinnedMeshRenderer, float f)
	{
		//Check if the mesh has a shader that has burn, if it doesn't then just fade the mesh's alpha instead.
		Material[] materials = skinnedMeshRenderer.materials;
		foreach (Material material in materials)
		{
			if (material.HasProperty("_Burn"))
			{
				material.SetFloat("_Burn", 1 - f);
			}
			else
			{
				material.color = Util.NewColor(material.color, f);
			}
		}
	}

	void Update()
	{
		// Death phase. The guard is checked before the increment, so the last tick pushes the
		// timer past m_BurnDuration and runs the handover below once.
		if (m_Dead && m_BurnTimer <= m_BurnDuration)
		{
			m_BurnTimer += Time.deltaTime;
			// Example with duration 2 and intro delay 0.5: at timer 1.25 the main model shows at
			// 0.375 and the second stage at (1.25 - 0.5) / 1.5 = 0.5.
			BurnOrFade(m_MainRenderer, 1 - Mathf.Clamp01(m_BurnTimer / m_BurnDuration));
			BurnOrFade(m_SecondStageRenderer, Mathf.Clamp01((m_BurnTimer - m_StageTwoIntroDelay) / (m_BurnDuration - m_StageTwoIntroDelay)));

			if (m_BurnTimer > m_StageTwoIntroDelay && !m_SecondStageAnimator.gameObject.activeSelf)
			{
				m_SecondStageAnimator.gameObject.SetActive(true);
				m_SecondStageAnimator.SetTrigger(BattleChar.ANIMATOR_TRIGGER_GETBUFF);
			}

			// Status effects move to the second stage before the main model is hidden.
			if (m_BurnTimer > m_BurnDuration)
			{
				StatusEffects.TransferEffects(m_MainAnimator.gameObject, m_SecondStageAnimator.gameObject);
				m_MainAnimator.gameObject.SetActive(false);
			}
		}

		// This is a mess. I've tried my best to factor out the common parts but it's still pretty horrible to read.
		if (!m_Dead && m_BurnTimer <= m_BurnDuration)
		{
			// Revive phase: the main model returns over m_BurnDuration while the second stage
			// vanishes by m_StageTwoOutroDelay; with duration 2 and outro delay 1, at timer 0.5
			// they show at 0.25 and 0.5.
			m_BurnTimer += Time.deltaTime;
			BurnOrFade(m_MainRenderer, Mathf.Clamp01(m_BurnTimer / m_BurnDuration));
			BurnOrFade(m_SecondStageRenderer, 1 - Mathf.Clamp01(m_BurnTimer / m_StageTwoOutroDelay));

			if (m_BurnTimer > m_StageTwoOutroDelay)
			{
				// Checking activeSelf limits the transfer back to the main model to one time.
				if (m_SecondStageAnimator.gameObject.activeSelf)
				{
					StatusEffects.TransferEffects(m_SecondStageAnimator.gameObject, m_MainAnimator.gameObject);
					m_SecondStageAnimator.gameObject.SetActive(false);
				}
			}
		}

		if (m_Dead && !m_TriggeredDeathFX)
		{
			// The death prefab spawns once, after m_DeathFXDelay.
			m_DeathTimer += Time.deltaTime;
			if (m_DeathTimer > m_DeathFXDelay)
			{
				TriggerDeathFX();
			}
		}

		if (m_Reviving)
		{
			m_ReviveTimer += Time.deltaTime;
			if (m_ReviveTimer > m_ReviveFXDelay)
			{
				m_Reviving = false;
				TriggerReviveFX();
			}
		}
	}
}
