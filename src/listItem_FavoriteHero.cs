/*
 * Shows a favourite hero's portrait and rounded power, and opens the hero info menu for that
 * character when clicked. The click listener is attached once in Awake, so Setup can rebind the
 * row to another character.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class listItem_FavoriteHero : MonoBehaviour {

	[SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;
	[SerializeField] private Text m_PowerText;

	private Button m_Button;
	private Character m_Character;

	private void Awake() {
		m_Button = GetComponent<Button>();
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void Setup(Character character) {
		m_Character = character;
		m_CharacterPortrait.InitializeStaticCharacter(m_Character, string.Empty);
		// Power is rounded to the nearest integer before formatting, so 1234.6 is shown as 1235.
		m_PowerText.text = GameUtil.FormatNumber(Mathf.RoundToInt(m_Character.displayPower));
	}

	private void OnButtonClicked() {
		VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) => {
			menu.Setup(m_Character, false);
		});
	}
}
