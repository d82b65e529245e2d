/*
 * Dev-panel controls for the intro tutorial: a yes/no popup shows or hides the panel, and an input
 * field shows the current intro progress and writes edited values to the TUTORIAL_PROGRESS_KEY
 * player pref.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DevTutorialProgress : MonoBehaviour
{
    [SerializeField]
    private InputField m_DevProgressInputField;
    [SerializeField]
    private GameObject m_DevPanel;

    public void OpenDevPanel()
    {
        PopupManager.Instance().NewYesNoPopup("Are you dev?", "Don't lie to me! Do you work at TALDAVIO?", (bool value) =>
        {
            m_DevPanel.SetActive(value);
        });
    }
    // Start is called before the first frame update
    void Start()
    {
        int progress = PlayerPrefs.GetInt("TUTORIAL_PROGRESS_KEY", 0);
        m_DevProgressInputField.text = IntroTutorialManager.GetIntroTutorialProgress().ToString();

        // Runs when editing ends. Empty text counts as 0, and negatives clamp to 0, so "-3" stores
        // 0. Text that isn't an integer makes int.Parse throw before the pref is saved.
        m_DevProgressInputField.onEndEdit.AddListener((string value) =>
        {
            if (value == string.Empty)
                value = "0";
            
            // We don't want new user's state to be set again, so we disable it.
            FindObjectOfType<DevStartManager>().newUserToggle.isOn = false;

            int parsedInt = Mathf.Max(0, int.Parse(value));
            PlayerPrefs.SetInt("TUTORIAL_PROGRESS_KEY", parsedInt);
            m_DevProgressInputField.text = parsedInt.ToString();

            Debug.Log("Set Tutorial Progress");
        });
    }
}
