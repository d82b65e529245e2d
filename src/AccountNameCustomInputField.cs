using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The name field of menu_AccountName and subMenu_EditName: an InputField that lets its menu reach the
/// device keyboard it opened and select the whole name, so the player's first key replaces it.
/// </summary>
public class AccountNameCustomInputField : InputField
{
	private TouchScreenKeyboard m_Keyboard;

	/// <summary>
	/// The keyboard of the focused field, or null where the device shows none
	/// (TouchScreenKeyboard.isSupported is false), in which case the menu opens one itself.
	/// </summary>
	public TouchScreenKeyboard GetTouchScreenKeyboard()
	{
		if (!isFocused || !TouchScreenKeyboard.isSupported)
		{
			return null;
		}
		if (m_Keyboard == null || !m_Keyboard.active)
		{
			m_Keyboard = TouchScreenKeyboard.Open(text);
		}
		return m_Keyboard;
	}

	/// <summary>
	/// Focuses the field with its whole text selected: the name typed next replaces it.
	/// </summary>
	public void SelectAllText()
	{
		ActivateInputField();
	}
}
