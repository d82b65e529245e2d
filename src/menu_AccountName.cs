/*
 * An account-name entry menu that validates the typed name and sends it to the server. Setup fills
 * the field, opens the on-screen keyboard and runs InputChanged, so the Save button starts in the
 * right state. InputChanged and InputDone both rely on GetNameErrors to decide whether Save is
 * enabled; InputDone also shows the error in a popup. ButtonSave sends one request at a time,
 * guarded by nameSaved. On success it stores the encoded name locally, notifies the village and
 * the callback, and closes the menu.
 */
using I2.Loc;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class menu_AccountName : GameMenu, IGameMenu
{
	public AccountNameCustomInputField txtInputName;

	public Button buttSave;

	public Button buttClose;
	private System.Action<bool> nameChangeCallBack;

	private TouchScreenKeyboard keyboard;

	private bool nameSaved;

	/// <summary>
	/// True when the pattern from the game properties matches anywhere in the name. A pattern
	/// without anchors passes any name that has one allowed character, so the whole-name rule lives
	/// in the stored pattern.
	/// </summary>
	public static bool validate(string name)
	{
		Regex regex = new Regex(GSProperties.ByIdAsString("name validation regex"));
		MatchCollection matches = regex.Matches(name);
		return matches.Count > 0;
	}

	public void InputDone()
	{
		string nameErrors = GetNameErrors();
		if (nameErrors == null)
		{
			buttSave.interactable = true;
		}
		else
		{
			buttSave.interactable = false;
			PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName, nameErrors);
		}
	}

	public void InputChanged()
	{
		// The text colour reflects only the pattern check. Length and profanity affect only the
		// Save button.
		txtInputName.textComponent.color = (validate(txtInputName.text) ? Color.white : Color.red);
		string nameErrors = GetNameErrors();
		if (nameErrors == null)
		{
			buttSave.interactable = true;
		}
		else
		{
			buttSave.interactable = false;
		}
	}

	public void SetNameChangeCallback(System.Action<bool> nameChangeCallBack)
	{
		this.nameChangeCallBack = nameChangeCallBack;
	}

	/// <summary>
	/// When the menu is not closable, the field is prefilled with a generated name. Otherwise it
	/// holds the current user's stored name, decoded for display.
	/// </summary>
	public void Setup(bool isClosable = true)
	{
		nameSaved = false;
		if (!isClosable)
		{
			if (SingletonWithoutMonoBehaviour<SocialManager>.Instance.authenticationSuccessful && !string.IsNullOrEmpty(SingletonWithoutMonoBehaviour<SocialManager>.Instance.Alias()))
			{
				txtInputName.text = GameUtil.DecodeNonAsciiString(SingletonWithoutMonoBehaviour<SocialManager>.Instance.Alias());
			}
			else
			{
				txtInputName.text = ScriptLocalization.TXT_SCRIPTS_DefaultPlayerName;
			}
			txtInputName.text = GameUtil.GenerateName();
		}
		else
		{
			txtInputName.text = GameUtil.DecodeNonAsciiString(BlitzHelper.currentUser.GetUsername());
		}
		txtInputName.SelectAllText();
		keyboard = TouchScreenKeyboard.Open(txtInputName.text);
		Debug.Log("Name is now: " + txtInputName.text);
		// Runs the validation so Save is enabled or disabled to match the prefilled text before
		// the user types.
		InputChanged();
		buttClose.interactable = isClosable;
		if (nameChangeCallBack != null)
		{
			nameChangeCallBack(obj: true);
		}
		txtInputName.ActivateInputField();
	}

	public void ButtonSave()
	{
		if (!nameSaved)
		{
			// Set before the request, so repeated taps during the round trip are ignored. It is
			// reset only on an error, which lets the user retry.
			nameSaved = true;
			Singleton<LoadingManager>.Instance.EnableInputBlocker();
			ServerManager.Instance.SendMSG_changeAccountName(txtInputName.text, delegate(ServerObjects.ServerObj_Response resp)
			{
				Singleton<LoadingManager>.Instance.DisableInputBlocker();
				if (resp.error != null)
				{
					nameSaved = false;
					PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName, ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName);
				}
				else
				{
					// Stored with the same encoding that Setup decodes when it prefills the field.
					BlitzHelper.currentUser.SetUsername(GameUtil.EncodeNonAsciiString(txtInputName.text));
					VillageManager.Instance.m_villageMain.UsernameChanged();
					if (nameChangeCallBack != null)
					{
						nameChangeCallBack(obj: true);
					}
					CloseMenu();
				}
			});
		}
	}

	/// <summary>
	/// Returns the first failing check in order, or null when the name is acceptable. For example,
	/// "ab" reports too short even if it also has invalid characters, and a 13-character name
	/// reports too long before the pattern is tried.
	/// </summary>
	private string GetNameErrors()
	{
		if (string.IsNullOrEmpty(txtInputName.text) || txtInputName.text.Length < 4)
		{
			return ScriptLocalization.TXT_SCRIPTS_AccountName_NameTooShort;
		}
		if (string.IsNullOrEmpty(txtInputName.text) || txtInputName.text.Length > 12)
		{
			return ScriptLocalization.TXT_SCRIPTS_AccountName_NameTooLong;
		}
		if (!validate(txtInputName.text))
		{
			return ScriptLocalization.TXT_SCRIPTS_AccountName_NameHasInvalid;
		}
		if (BadwordsFilter.ContainsBadWords(txtInputName.text))
		{
			return ScriptLocalization.TXT_SCRIPTS_AccountName_NameContainsProfanity;
		}
		return null;
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
		}
	}
}
