using System.Collections;
using UnityEngine;

/// <summary>
/// The summoning portal of the summoner menu (menu_HeroSummoner makes it from its prefab): a summon
/// spins the portal (StartSummonSequence) until the server's answer names the hero, then the hero
/// steps out (SpawnHero) and the results show. The spin and the hero's arrival take their time
/// unless skipped; models are placeholders, so only the objects' states change.
/// </summary>
public class SummonPortalBehaviour : MonoBehaviour
{
	private const float SPIN_SECONDS = 2f;
	private const float ARRIVAL_SECONDS = 1f;

	[SerializeField]
	private GameObject m_PortalFx;
	[SerializeField]
	private GameObject m_TutorialFx;
	[SerializeField]
	private Transform m_HeroAnchor;

	private GSSummonKey m_Key;
	private Character m_Hero;
	private bool m_Summoning;
	private bool m_Skip;
	private Coroutine m_Sequence;

	public bool IsSummoning()
	{
		return m_Summoning;
	}

	/// <summary>
	/// The key went into the portal: it spins until SpawnHero names the hero.
	/// </summary>
	public void StartSummonSequence(GSSummonKey key)
	{
		m_Key = key;
		m_Summoning = true;
		m_Skip = false;
		m_PortalFx.SetActive(true);
	}

	/// <summary>
	/// The hero (or its pieces) steps out: after the spin and the arrival, the result objects show
	/// and the menu shows the results.
	/// </summary>
	public void SpawnHero(Character unit, GameObject result, GameObject extraResult, subMenu_SummonResult resultMenu, int heroPieceQuantity, menu_HeroSummoner menu)
	{
		m_Hero = unit;
		m_Summoning = true;
		if (m_Sequence != null)
		{
			StopCoroutine(m_Sequence);
		}
		m_Sequence = StartCoroutine(SpawnRoutine(result, extraResult, heroPieceQuantity, menu));
	}

	/// <summary>
	/// Shortens what is left of the sequence; with skipSpin, the summon brought nothing and the
	/// portal stops at once.
	/// </summary>
	public void SkipSequence(bool skipSpin = false)
	{
		m_Skip = true;
		if (skipSpin)
		{
			if (m_Sequence != null)
			{
				StopCoroutine(m_Sequence);
				m_Sequence = null;
			}
			m_Summoning = false;
			m_PortalFx.SetActive(false);
		}
	}

	public void Activate()
	{
		gameObject.SetActive(true);
	}

	public void Deactivate()
	{
		SkipSequence(true);
		gameObject.SetActive(false);
	}

	public void HideModels()
	{
		foreach (Transform model in m_HeroAnchor)
		{
			Destroy(model.gameObject);
		}
	}

	public void TutorialShowFx()
	{
		m_TutorialFx.SetActive(true);
	}

	private IEnumerator SpawnRoutine(GameObject result, GameObject extraResult, int heroPieceQuantity, menu_HeroSummoner menu)
	{
		float spin = 0f;
		while (!m_Skip && spin < SPIN_SECONDS + ARRIVAL_SECONDS)
		{
			spin += Time.deltaTime;
			yield return null;
		}
		m_PortalFx.SetActive(false);
		HideModels();
		if (m_Hero != null)
		{
			GameObject model = new GameObject(m_Hero.resourceName);
			model.transform.SetParent(m_HeroAnchor, false);
		}
		if (result != null)
		{
			result.SetActive(true);
		}
		if (extraResult != null)
		{
			extraResult.SetActive(true);
		}
		m_Summoning = false;
		m_Sequence = null;
		menu.ShowResults(m_Skip, heroPieceQuantity > 0);
	}
}
