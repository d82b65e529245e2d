using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The Battle Tester's view of the hero last chosen in a slot: its name, level and battle stats.
/// </summary>
public class submenu_BattleTesterHeroInfo : MonoBehaviour
{
	public Text nameText;
	public Text statsText;

	public void Setup(Character character, listItem_BattleTesterHeroSelect listItem)
	{
		gameObject.SetActive(character != null);
		if (character == null)
		{
			return;
		}
		nameText.text = character.localizedDisplayName + " " + LocUtil.Localize("Text_LVL_Abreviated", character.level);
		statsText.text = string.Format("HP {0}  ATK {1}  WILL {2}  SPD {3}", Mathf.RoundToInt(character.maxHP), Mathf.RoundToInt(character.attackPower), Mathf.RoundToInt(character.willPower), Mathf.RoundToInt(character.Speed));
	}
}
