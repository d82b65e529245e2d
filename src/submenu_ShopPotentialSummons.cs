using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What a summon key can bring: the heroes of its summon group (GSSummonGroup), each with the
/// pieces a summon gives of it, or the whole hero.
/// </summary>
public class submenu_ShopPotentialSummons : MonoBehaviour
{
	[SerializeField]
	private Text m_TxtKeyName;
	[SerializeField]
	private Text m_TxtHeroes;
	[SerializeField]
	private Button m_ButtonClose;

	private readonly List<GSSummonGroup> m_Summons = new List<GSSummonGroup>();

	private void Awake()
	{
		m_ButtonClose.onClick.AddListener(() => gameObject.SetActive(false));
	}

	public void Setup(GSItem key)
	{
		gameObject.SetActive(true);
		m_Summons.Clear();
		GSSummonKey summonKey = key == null ? null : GSSummonKey.ByItemID(key.ID);
		if (summonKey == null)
		{
			m_TxtKeyName.text = string.Empty;
			m_TxtHeroes.text = string.Empty;
			return;
		}
		m_TxtKeyName.text = key.localizedDisplayName;
		m_Summons.AddRange(GSSummonGroup.data.Values.Where(row => Core.Str.Equals(row.summonGroupID, summonKey.summonGroupID)).OrderBy(row => row.id));
		m_TxtHeroes.text = string.Join("\n", m_Summons.Select(Describe));
	}

	/// <summary>
	/// The heroes the key can bring, in the group's order.
	/// </summary>
	public List<GSSummonGroup> GetPotentialSummons()
	{
		return new List<GSSummonGroup>(m_Summons);
	}

	private static string Describe(GSSummonGroup row)
	{
		GSCharacter hero = GSStaticData<GSCharacter>.ByID(row.characterID);
		string name = hero != null ? hero.localizedDisplayName : row.characterID;
		if (!row.heroPiecesMin.HasValue)
		{
			return name;
		}
		int max = row.heroPiecesMax.HasValue ? row.heroPiecesMax.Value : row.heroPiecesMin.Value;
		return name + " x" + row.heroPiecesMin.Value + (max > row.heroPiecesMin.Value ? "-" + max : string.Empty);
	}
}
