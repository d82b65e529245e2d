/*
 * On start, adds a click listener to a Button on the same object, so each click plays the sound
 * for buttonType unless buttonType is NONE.
 */
using Core.UI;
using UnityEngine;
using UnityEngine.UI;

// A simple script for hooking up the sfx audio manager to ui buttons.
// It will play the correct sound automatically. Make sure to set the
// proper text dropdown for defining what kind of button you're playing
// a sound for, so the system can respond correctly.
public class PlaySFXButton : MonoBehaviour
{
	public AudioManager.ButtonType buttonType;
	public string description;

	private Button m_Button;
	private ButtonBehaviour m_ButtonBehaviour;

	private void Start ()
	{
		FindAndHookButton ();
	}

	// Response to the button press
	private void ButtonPressedHook ()
	{
		PlaySound ();
	}

	private void PlaySound ()
	{
		if (buttonType != AudioManager.ButtonType.NONE)
		{
			Singleton<AudioManager>.Instance.PlayButtonSound (buttonType);
		}
	}

	// Find the proper button to hook when the scene starts . . .
	private void FindAndHookButton ()
	{
		// Without a Button component no listener is added and the object never plays a sound.
		if (GetComponent<Button> () != null)
		{
			m_Button = GetComponent<Button> ();
			// The listener is added once from Start and never removed.
			m_Button.onClick.AddListener (delegate { ButtonPressedHook (); });
		}
		if (GetComponent<ButtonBehaviour> () != null)
		{
			m_ButtonBehaviour = GetComponent<ButtonBehaviour> ();
        }
	}
}
