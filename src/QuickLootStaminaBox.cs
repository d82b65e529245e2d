using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The reward screen's box of quick loot stamina: how many points the player holds of the most.
/// </summary>
public class QuickLootStaminaBox : MonoBehaviour
{
	[SerializeField]
	private Text m_TxtStamina;

	private void OnEnable()
	{
		Refresh();
	}

	public void Refresh()
	{
		QuickLootStaminaManager stamina = Singleton<QuickLootStaminaManager>.Instance;
		m_TxtStamina.text = Mathf.FloorToInt(stamina.GetQuickLootStamina()) + "/" + Mathf.FloorToInt(stamina.GetQuickLootStaminaMax());
	}
}
