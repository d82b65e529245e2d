using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One hero that subMenu_EditAvatar offers as the player's avatar. A tap hands the item to the menu,
/// which shows the selection widget (listItem_SelectedAvatar) over it.
/// </summary>
[RequireComponent(typeof(Button))]
public class listItem_Avatar : MonoBehaviour
{
	[SerializeField] private SimpleCharacterPortrait m_CharacterPortrait;

	private Button m_Button;
	private Character m_Character;
	private Action<listItem_Avatar> m_OnClick;

	private void Awake()
	{
		m_Button = GetComponent<Button>();
		m_Button.onClick.AddListener(OnButtonClicked);
	}

	public void Setup(Character character, Action<listItem_Avatar> onClick)
	{
		m_Character = character;
		m_OnClick = onClick;
		// Named after the hero, so a tap on one hero of the list can be told from the others.
		gameObject.name = "Avatar_" + m_Character.id;
		m_CharacterPortrait.InitializeStaticCharacter(m_Character, string.Empty);
	}

	private void OnButtonClicked()
	{
		if (m_OnClick != null)
		{
			m_OnClick(this);
		}
	}
}
