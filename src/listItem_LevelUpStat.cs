using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the level-up screen: a level the hero reached and, for the level it is partway through,
/// the experience toward the next.
/// </summary>
public class listItem_LevelUpStat : MonoBehaviour
{
	[SerializeField]
	private Text m_TxtLevel;
	[SerializeField]
	private Text m_TxtExp;

	private int m_Level;
	private int m_ExpTowardsNext;

	public void SetStats(int level, int expTowardsNext)
	{
		m_Level = level;
		m_ExpTowardsNext = expTowardsNext;
		m_TxtLevel.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + level;
		m_TxtExp.text = expTowardsNext > 0 ? "+" + expTowardsNext : string.Empty;
	}

	public int GetLevel()
	{
		return m_Level;
	}
}
