using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One hero in the hero collection of a player's profile (subMenu_PlayerProfileHeroCollection): its
/// portrait, level and power. The list only shows; a hero of another player opens nothing.
/// </summary>
public class listItem_PlayerProfileCharacter : MonoBehaviour
{
	[SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
	[SerializeField] private Text m_LevelText;
	[SerializeField] private Text m_PowerText;

	private Character m_Character;

	public void Setup(Character character)
	{
		m_Character = character;
		m_CharacterPortrait.InitializeStaticCharacter(m_Character, string.Empty);
		m_LevelText.text = LocUtil.Localize("Text_LVL_Abreviated", m_Character.level);
		// The power is rounded to a whole number before formatting, as the favourite heroes show it.
		m_PowerText.text = GameUtil.FormatNumber(Mathf.RoundToInt(m_Character.displayPower));
	}
}
