/*
 * Shows one of seven reticle objects for a battle character, hides the rest, and records which
 * kind was shown. Flipping sets particle start rotation to π radians. Enabling the object plays a
 * pulse unless the enemy-turn reticle was the last one shown.
 */
using UnityEngine;

public class CharIndicator: MonoBehaviour
{
	enum ReticleShown { None, CharacterUnselected, EnemySelected, EnemyUnselected, EnemyTurn, HeroSelected, HeroUnselected, HeroTurn}

	public GameObject m_CharacterUnselected;
	public GameObject m_EnemySelected;
	public GameObject m_EnemyUnselected;
	public GameObject m_EnemyTurn;
	public GameObject m_HeroSelected;
	public GameObject m_HeroUnselected;
	public GameObject m_HeroTurn;

	public Animator animator;

	/// <summary>
	/// Built on the first ShowReticle call from the serialized references.
	/// </summary>
	private GameObject[] m_Indicators;
	private ReticleShown currentReticle = ReticleShown.None;

	public void ShowCharacterUnselected(bool flipped)
	{
		ShowReticle(m_CharacterUnselected, flipped);
		currentReticle = ReticleShown.CharacterUnselected;
	}

	public void ShowEnemySelected(bool flipped)
	{
		ShowReticle(m_EnemySelected, flipped);
		currentReticle = ReticleShown.EnemySelected;
	}

	public void ShowEnemyUnselected(bool flipped)
	{
		ShowReticle(m_EnemyUnselected, flipped);
		currentReticle = ReticleShown.CharacterUnselected;
	}

	public void ShowEnemyTurn(bool flipped)
	{
		ShowReticle(m_EnemyTurn, flipped);
		currentReticle = ReticleShown.EnemyTurn;
	}

	public void ShowHeroSelected(bool flipped)
	{
		ShowReticle(m_HeroSelected, flipped);
		currentReticle = ReticleShown.HeroSelected;
	}

	public void ShowHeroUnselected(bool flipped)
	{
		ShowReticle(m_HeroUnselected, flipped);
		currentReticle = ReticleShown.CharacterUnselected;
	}

	public void ShowHeroTurn(bool flipped)
	{
		ShowReticle(m_HeroTurn, flipped);
		currentReticle = ReticleShown.HeroTurn;
	}

	private void ShowReticle(GameObject reticle, bool flipped)
	{
		if (m_Indicators == null)
			m_Indicators = new GameObject[] {
				m_CharacterUnselected, m_EnemySelected, m_EnemyUnselected, m_EnemyTurn, m_HeroSelected, m_HeroUnselected, m_HeroTurn
			};
		SetRotation(flipped ? Mathf.PI : 0f);
		// Only the requested reticle stays active; passing one not in the list hides them all.
		foreach(GameObject indicator in m_Indicators)
			indicator.SetActive(indicator == reticle);
	}

	/// <summary>
	/// Applies only to particle systems on active child objects; flipped reticles use π, half a
	/// turn.
	/// </summary>
	public void SetRotation(float radians)
	{
		// We have to manually control the rotation because we can't use transform.rotation
		// because this object is under the UI parent.
		foreach(ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
			ps.startRotation = radians;
	}

	private void OnEnable()
	{
		// Skips the pulse while the enemy-turn reticle was the last one shown.
		if (currentReticle != ReticleShown.EnemyTurn)
			animator.SetTrigger("Pulse");
	}
}
