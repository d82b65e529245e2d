using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map's quick loot panel of a beaten battle: the quick loot stamina held and the battle's cost, and
/// the start button whose listeners the map (and the tutorial) add, not interactable while too little is held.
/// </summary>
public class SubMenu_QuickLoot : MonoBehaviour
{
	public Button m_ButtonStart;
	[SerializeField]
	private Text m_TxtStamina;
	[SerializeField]
	private Text m_TxtCost;

	public void Show(int cost)
	{
		QuickLootStaminaManager stamina = Singleton<QuickLootStaminaManager>.Instance;
		float held = stamina.GetQuickLootStamina();
		m_TxtStamina.text = Mathf.FloorToInt(held) + "/" + Mathf.FloorToInt(stamina.GetQuickLootStaminaMax());
		m_TxtCost.text = cost.ToString();
		m_ButtonStart.interactable = held >= cost;
		gameObject.SetActive(true);
	}
}
