using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The map's quick loot panel of a beaten battle: the quick loot stamina held, and the start button
/// whose listeners the map (and the tutorial) add.
/// </summary>
public class SubMenu_QuickLoot : MonoBehaviour
{
	public Button m_ButtonStart;
	[SerializeField]
	private Text m_TxtStamina;

	private void OnEnable()
	{
		QuickLootStaminaManager stamina = Singleton<QuickLootStaminaManager>.Instance;
		float held = stamina.GetQuickLootStamina();
		m_TxtStamina.text = Mathf.FloorToInt(held) + "/" + Mathf.FloorToInt(stamina.GetQuickLootStaminaMax());
		m_ButtonStart.interactable = held >= 1f;
	}
}
