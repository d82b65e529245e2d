using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One battle of a floor in the floor's enemy tooltip (toolTip_DDFloorEnemies): its number in the
/// dungeon and a portrait of each enemy, cloned from a hidden template.
/// </summary>
public class listItem_DDFloorBattleEnemies : MonoBehaviour
{
	public Text m_BattleNumberText;
	public SimpleCharacterPortrait m_SourcePortrait;

	private List<SimpleCharacterPortrait> m_Portraits = new List<SimpleCharacterPortrait>(4);

	public void Initialize(int battleID, List<Character> enemies)
	{
		LocUtil.AssignText(m_BattleNumberText, string.Format(ScriptLocalization.TXT_SCRIPTS_DraftDungeon_BattleNumber, GameUtil.FormatNumber(battleID)));

		m_SourcePortrait.gameObject.SetActive(false);
		foreach (SimpleCharacterPortrait portrait in m_Portraits)
		{
			Destroy(portrait.gameObject);
		}
		m_Portraits.Clear();

		foreach (Character enemy in enemies)
		{
			SimpleCharacterPortrait portrait = Instantiate(m_SourcePortrait);
			portrait.transform.SetParent(m_SourcePortrait.transform.parent, false);
			portrait.gameObject.SetActive(true);
			portrait.InitializeCharacter(enemy);
			m_Portraits.Add(portrait);
		}
	}
}
