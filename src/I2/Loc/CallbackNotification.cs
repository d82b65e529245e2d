using UnityEngine;

namespace I2.Loc
{
	// This demonstrates how to modify the translation before it is used.
	// It replaces the {PLAYER_COLOR} tag in the translation with the Player's color
	public class CallbackNotification : MonoBehaviour
	{
		/// <summary>
		/// Every {PLAYER_COLOR} is replaced, always with the Color/Red term in the current
		/// language; a null or empty translation is left untouched.
		/// </summary>
		public void OnModifyLocalization()
		{
			if (string.IsNullOrEmpty(Localize.MainTranslation))
				return;

			// Get the word for the term 'Color/Red' for the current selected language
			string PlayerColor = LocalizationManager.GetTermTranslation("Color/Red");

			// Replace the word {PLAYER_COLOR} for the terms translation
			Localize.MainTranslation = Localize.MainTranslation.Replace ("{PLAYER_COLOR}", PlayerColor);
		}
	}
}
