using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The summoner's result panel: the hero a summon brought, or the pieces of it. Its okay button
/// hides it and hands the summoner back its key list (menu_HeroSummoner.ResultMenuClosed).
/// </summary>
public class subMenu_SummonResult : MonoBehaviour
{
	[SerializeField]
	private Text m_TxtHeroName;
	[SerializeField]
	private Text m_TxtHeroClass;
	[SerializeField]
	private Text m_TxtPieces;
	[SerializeField]
	private RarityBanner m_RarityBanner;
	[SerializeField]
	private RankStars m_RankStars;
	[SerializeField]
	private Button m_ButtonOkay;

	[System.NonSerialized]
	public SummonPortalBehaviour m_SummonPortal;

	private Character m_Unit;
	private bool m_HeroPieces;
	private int m_Quantity;

	private void Awake()
	{
		m_ButtonOkay.onClick.AddListener(ButtonOkay);
	}

	public void Setup(Character unit, bool heroPieces, int quantity)
	{
		m_Unit = unit;
		m_HeroPieces = heroPieces;
		m_Quantity = quantity;
	}

	public Character GetUnit()
	{
		return m_Unit;
	}

	public void Show()
	{
		gameObject.SetActive(true);
		if (m_Unit == null)
		{
			return;
		}
		m_TxtHeroName.text = m_Unit.localizedDisplayName.ToUpper();
		m_TxtHeroClass.text = m_Unit.localizedName.ToUpper();
		m_TxtPieces.gameObject.SetActive(m_HeroPieces);
		m_TxtPieces.text = m_HeroPieces ? "x" + m_Quantity : string.Empty;
		m_RarityBanner.Initialize(m_Unit);
		m_RankStars.SetStars(m_Unit.rank, m_Unit.maxRank);
	}

	public void ButtonOkay()
	{
		gameObject.SetActive(false);
		menu_HeroSummoner summoner = GetComponentInParent<menu_HeroSummoner>();
		if (summoner != null)
		{
			summoner.ResultMenuClosed();
		}
	}
}
