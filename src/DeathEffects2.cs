/*
 * Plays a character's death and revival visuals: material fades, _Burn dissolves and a spawned
 * particle prefab. StartDeath starts the fades and forward dissolves only once the Animator's dead
 * bool is already set, and arms a timer that makes Update spawn the death prefab after
 * mDeathFXDelay. UndoDeath clears that bool, destroys the spawned prefab and runs the fades and
 * dissolves backwards. IsDying and CalculateDeathDuration let callers wait for these visuals to
 * finish.
 */
using UnityEngine;


using Core;

public class DeathEffects2 : MonoBehaviour
{
	/// <summary>
	/// Pairs a fade target with the fade details that StartDeath hands to it.
	/// </summary>
	[System.Serializable]
	public class Fade
	{
		public FadeBehaviour.FadeTarget m_Target = new FadeBehaviour.FadeTarget(null, -1, FadeBehaviour.DEFAULT_FADE_SHADER);
		public FadeBehaviour.FadeDetails m_Details = new FadeBehaviour.FadeDetails(new Color(0f, 0f, 0f, 1f), new Color(0f, 0f, 0f, 0f), 0f, 1f, 1f);
	}

	/// <summary>
	/// Drives a renderer's _Burn value from its own timer: 0 to 1 forwards or 1 to 0 in reverse,
	/// starting after m_Delay and lasting m_Duration.
	/// </summary>
	[System.Serializable]
	public class Dissolve
	{
		[SerializeField] private Renderer m_Renderer; // Should contain a dissolve shader subscribing to the _Burn property
		[SerializeField] [Frames] private float m_Duration;
		[SerializeField] [Frames] private float m_Delay;

		private bool m_IsDissolving;
		private bool m_Reverse;
		private float m_Timer;

		public bool IsDissolving() { return m_IsDissolving; }
		public float GetDuration() { return m_Duration; }

		public void StartDissolve(bool reverse)
		{
			m_IsDissolving = true;
			m_Reverse = reverse;
			m_Timer = 0;
		}

		public void Update()
		{
			if (!m_IsDissolving) { return; }

			m_Timer += Time.deltaTime;
			// Example: delay 0.5, duration 2 and timer 1.5 give burn 0.5; before the delay the
			// value clamps to 0.
			float burnHeight = Mathf.Clamp01((m_Timer - m_Delay) / m_Duration);
			if (m_Reverse)
			{
				burnHeight = 1 - burnHeight; // Remove burn height over time if reversed.
			}

			m_Renderer.material.SetFloat("_Burn", burnHeight);
			// Stops on the frame the clamped value reaches its end, after writing that end value.
			if (m_Timer - m_Delay > m_Duration)
			{
				m_IsDissolving = false;
			}
		}
	}

	public Fade[] m_Fades = new Fade[0];
	public Dissolve[] m_Dissolves = new Dissolve[0];

	public GameObject mDeathFXPrefab = null;
	public Transform mDeathFXParent = null;
	public Vector3 mDeathFXOffset = Vector3.zero;

	public float mDeathFXDelay = 0.0f;

	private bool mDead = false;
	/// <summary>
	/// Instance of mDeathFXPrefab from the latest death; IsDying watches its particles and
	/// UndoDeath destroys it.
	/// </summary>
	private GameObject mDeathFX = null;
	/* The death timer is simeply here to make sure the fx is in time with the fading animation
	 */
	[Frames] private float mDeathTimer = 0.0f;
	/// <summary>
	/// Makes the prefab spawn only once per StartDeath.
	/// </summary>
	private bool mTriggeredDeathFX = false;

	/// <summary>
	/// True while any fade or dissolve runs or any particle system under the spawned prefab still
	/// plays.
	/// </summary>
	public bool IsDying()
	{
		// Fades
		bool fadeDying = false;
		foreach (Fade fade in m_Fades)
		{
			if (fade.m_Target.IsFading())
			{
				fadeDying = true;
				break;
			}
		}
		// Dissolves
		bool dissolveDying = false;
		foreach (Dissolve dissolve in m_Dissolves)
		{
			if (dissolve.IsDissolving())
			{
				dissolveDying = true;
				break;
			}
		}
		// Particles
		bool particlesDying = false;
		if (mDeathFX != null)
		{
			foreach (ParticleSystem particle in mDeathFX.GetComponentsInChildren<ParticleSystem>())
			{
				if (particle.isPlaying)
				{
					particlesDying = true;
					break;
				}
			}
		}
		return fadeDying || particlesDying || dissolveDying;
	}

	/// <summary>
	/// Longest of each fade's delay plus both durations, each dissolve's duration without its
	/// delay, and the spawned prefab's effect lifetime.
	/// </summary>
	public float CalculateDeathDuration()
	{
		float deathFXduration = 0;

		// Fades
		foreach (Fade fade in m_Fades)
		{
			deathFXduration = Mathf.Max(
				deathFXduration, 
				fade.m_Details.GetDelay() + fade.m_Details.GetDuration1() + fade.m_Details.GetDuration2());
		}
		// Dissolves
		foreach (Dissolve dissolve in m_Dissolves)
		{
			deathFXduration = Mathf.Max(deathFXduration, dissolve.GetDuration());
		}
		// Particles
		deathFXduration = Mathf.Max(deathFXduration, GameUtil.CalculateEffectLifetime(mDeathFX));

		return deathFXduration;
	}

	public bool IsDead() { return mDead; }

	public void StartDeath()
	{
		Animator anim = GetComponent<Animator>();
		// Callers must set the Animator's dead bool before calling; otherwise nothing starts.
		if (anim.GetBool(BattleChar.ANIMATOR_BOOL_DEAD) == false)
		{
			return;
		}

		mDead = true;
		mTriggeredDeathFX = false;
		mDeathTimer = 0.0f;

		// Reset this so that in the event it doesn't change, the old value won't persist into the object-pooled object
		anim.SetBool("chargingUp", false);

		StatusEffects.ClearEffects(gameObject);

		// Turn off particle effects
		foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
		{
			particle.Stop();
		}

		// Start fade.
		for (int i = 0; i < m_Fades.Length; ++i)
		{
			// Ignore this fade if the renderer doesn't have the material.
			if (m_Fades[i].m_Target.GetMaterial() == null) { continue; }

			bool fadeOut = m_Fades[i].m_Target.GetMaterial().color.grayscale <= m_Fades[i].m_Details.GetEndColor().grayscale + Util.EPSILON;
			m_Fades[i].m_Target.StartFade(m_Fades[i].m_Details, true, fadeOut);
		}
		foreach (Dissolve dissolve in m_Dissolves)
		{
			dissolve.StartDissolve(false); // Dissolve forwards (0 to 1)
		}
	}

	public void UndoDeath()
	{
		mDead = false;

		Animator anim = GetComponent<Animator>();
		anim.SetBool(BattleChar.ANIMATOR_BOOL_DEAD, false);
		anim.SetTrigger(BattleChar.ANIMATOR_TRIGGER_GETBUFF);

		if (mDeathFX != null)
		{
			Destroy(mDeathFX);
		}

		foreach (ParticleSystem particle in GetComponentsInChildren<ParticleSystem>())
		{
			particle.Play();
		}

		// Reverse fade.
		if (!mDead)
		{
			for (int i = 0; i < m_Fades.Length; ++i)
			{
				// Each fade runs backwards using the details InstantiateReverseFade derives from
				// the death fade.
				FadeBehaviour.FadeDetails reverseDetails = m_Fades[i].m_Target.InstantiateReverseFade(m_Fades[i].m_Details);
				m_Fades[i].m_Target.StartFade(reverseDetails, true, false);
			}
			foreach (Dissolve dissolve in m_Dissolves)
			{
				dissolve.StartDissolve(true); // Dissolve backwards (1 to 0)
			}
		}

		Renderer[] meshes = GetComponentsInChildren<Renderer>();
		foreach (Renderer r in meshes)
		{
			// Restores the shadows that TriggerDeathFX turned off.
			r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
		}
	}

	private void TriggerDeathFX()
	{
		// Set before the prefab check so Update stops counting even when no prefab is assigned.
		mTriggeredDeathFX = true;
		if (mDeathFXPrefab == null)
		{
			return;
		}
		if (mDeathFX != null)
		{
			Destroy(mDeathFX);
		}
		mDeathFX = Instantiate(mDeathFXPrefab);
		// The instance destroys itself once its effect lifetime ends.
		Destroy(mDeathFX, GameUtil.CalculateEffectLifetime(mDeathFX));
		if (mDeathFXParent != null)
		{
			// The offset is rotated with the character, so it stays relative to the way it faces.
			mDeathFX.transform.position = mDeathFXParent.position + transform.rotation * mDeathFXOffset;
		}
		else
		{
			mDeathFX.transform.position = transform.position + transform.rotation * mDeathFXOffset;
		}

		mDeathFX.transform.rotation = transform.rotation;

		Renderer[] meshes = GetComponentsInChildren<Renderer>();
		foreach (Renderer r in meshes)
		{
			r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
		}
	}

	void Update()
	{
		// Dissolves advance every frame, not only while dead, so the reverse dissolve started by
		// UndoDeath also plays out.
		foreach (Dissolve dissolve in m_Dissolves)
		{
			dissolve.Update();
		}

		if (!mDead)
		{
			return;
		}
		if (!mTriggeredDeathFX)
		{
			mDeathTimer += Time.deltaTime;
			if (mDeathTimer > mDeathFXDelay)
			{
				TriggerDeathFX();
			}
		}
	}
}
