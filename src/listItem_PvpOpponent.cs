using System.Linq;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One opponent of menu_PvpMatchFound's list: the player's name, level and trophies and the power of
/// the team he would field; its button picks him (menu_PvpMatchFound.ShowHeroSelect). Made from the
/// prefab under Resources, named Opponent_&lt;index&gt;.
/// </summary>
public class listItem_PvpOpponent : MonoBehaviour
{
	private static readonly string PREFAB_PATH = "UI/ListItems/listItem_PvpOpponent";

	public Text m_NameText;
	public Text m_LevelText;
	public Text m_TrophyText;
	public Text m_PowerText;
	public Button m_Button;

	private pvpOppData m_Opponent;
	private menu_PvpMatchFound m_Menu;

	public static listItem_PvpOpponent Instantiate(pvpOppData opponent, menu_PvpMatchFound menu, int index)
	{
		listItem_PvpOpponent item = Instantiate(Resources.Load<listItem_PvpOpponent>(PREFAB_PATH));
		item.name = "Opponent_" + index;
		item.Setup(opponent, menu);
		return item;
	}

	private void Awake()
	{
		m_Button.onClick.AddListener(ButtonSelect);
	}

	private void Setup(pvpOppData opponent, menu_PvpMatchFound menu)
	{
		m_Opponent = opponent;
		m_Menu = menu;
		m_NameText.text = string.IsNullOrEmpty(opponent.username) ? I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser : GameUtil.DecodeNonAsciiString(opponent.username);
		m_LevelText.text = opponent.level.ToString();
		m_TrophyText.text = opponent.numTrophies.ToString();
		m_PowerText.text = menu_PvpMatchFound.GetOpponentTeam(opponent).Sum(unit => Mathf.RoundToInt(unit.displayPower)).ToString();
	}

	public void ButtonSelect()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		m_Menu.ShowHeroSelect(m_Opponent);
	}
}
