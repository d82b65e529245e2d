/*
 * Developer start screen. Start restores toggles, server and bundle choices and saved credentials
 * from preferences, and wires listeners that write each change back. The new-user toggle moves the
 * credentials to backup keys and restores them when switched off. Button handlers then start the
 * game behind the big loading screen, open the test battle through StartScene in custom-settings
 * mode, open the battle tester, load a test scene, force a quality level, add an FPS counter or
 * clear the bundle cache.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

public class DevStartManager : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs keys that keep the server and bundle dropdown indices between runs.
	/// </summary>
	public static readonly string DEV_START_SERVER_INDEX = "DevStartServerIndex";
    public static readonly string DEV_START_BUNDLE_SOURCE_INDEX = "DevStartBundleSourceIndex";
    
	/// <summary>
	/// Plain holder for four location strings: asset bundle location, game server, JSON location
	/// and analytics server.
	/// </summary>
	public class servListObj
	{
		public string assetBundleLocation, gameServer, jsonLocation, analyticsServer;
	}

	public Text selectedLanguageText;
	public Text selectedEnvironment;
	public Toggle newUserToggle;
	public Toggle doIntroToggle;
	public Toggle forceTutorialOptions;
	public Toggle useSocialLinker;
	public Toggle tutDebugger;
	public GameObject introTutorialPrefab;
	public Kender.uGUI.ComboBox qualityComboBox;
	public GameObject loadingManager;

	public InputField userIDInputField;
	public InputField passwordInputField;

	public Dropdown serverSelector;
    public Dropdown bundleSelector;

	/// <summary>
	/// Sets the global language and updates the label only when one is assigned.
	/// </summary>
	public void langaugeChanged(string newLanguage)
	{
		Settings.language = newLanguage;

		if(selectedLanguageText != null)
		{
			selectedLanguageText.text = "Selected Language: " + newLanguage;
		}
	}

	/// <summary>
	/// For example, UI index 3 forces quality level 2, and index 0 stores -1.
	/// </summary>
	public void ButtonForceQuality(int quality)
	{
		GSQuality.s_ForcedQuality = quality - 1; // We add 1 to the index so that 0 represents "unforced", it really is just the quality index.
	}

	/// <summary>
	/// Adds a counter only when none exists; DMDebugFPSCounter's Awake would destroy a duplicate
	/// anyway.
	/// </summary>
	public void ButtonFrameRateCounter() {
		if (GameObject.FindObjectOfType<DMDebugFPSCounter>() == null) {
			GameObject fpsd = new GameObject("FPSCounter");
			fpsd.AddComponent<DMDebugFPSCounter>();
		}
	}

	/// <summary>
	/// Written as a coroutine, but it never yields before the end, so all setup finishes in the
	/// first frame.
	/// </summary>
	IEnumerator Start()
	{
		ELog.initAndSetAutoInit("http://tools.example/phpTools/elog_log.php");
		ELog.startTimer("devstart");

        UnityEngine.Profiling.Profiler.maxNumberOfSamplesPerFrame = 8388608;

		Input.multiTouchEnabled = false;

		// The new-user toggle always starts off, while intro and social default to on (1) when no
		// value is saved.
		newUserToggle.isOn = false;
		doIntroToggle.isOn = (1 == PlayerPrefs.GetInt("devStart_doIntro", 1));
        useSocialLinker.isOn = (1 == PlayerPrefs.GetInt("devStart_useSocial", 1));

		// The game mode is fixed to Stable, and the platform string is used only for the label.
		BlitzPlayerPrefs.GameMode gameMode = BlitzPlayerPrefs.GameMode.Stable;
		string platform = "android";
		BlitzPlayerPrefs.setupGameMode(gameMode);

		selectedEnvironment.text = "Platform: " + gameMode.ToString() + " " + platform;

		serverSelector.ClearOptions();
		// The option order sets the saved index (0 Automatic through 5 Live), so reordering
		// changes the meaning of saved values.
		serverSelector.AddOptions(new List<Dropdown.OptionData>{ new Dropdown.OptionData("Automatic"), new Dropdown.OptionData("Dev"), new Dropdown.OptionData("Stable 1"), new Dropdown.OptionData("Stable 2"), new Dropdown.OptionData("Test Live"), new Dropdown.OptionData("Live") } );
        // The saved index is applied before the listener is added, so restoring it does not
        // trigger a write.
        serverSelector.value = PlayerPrefs.GetInt(DEV_START_SERVER_INDEX, 0);
        serverSelector.onValueChanged.AddListener(OnServerSelected);

        bundleSelector.ClearOptions();
        var options = new List<Dropdown.OptionData> { new Dropdown.OptionData("Latest") };
        if (!Application.isEditor)
        {
            options.Add(new Dropdown.OptionData("Versioned"));
        }
        bundleSelector.AddOptions(options);
        // "Versioned" exists only outside the editor, which is why the default index is 0 in the
        // editor and 1 on devices.
        bundleSelector.value = PlayerPrefs.GetInt(DEV_START_BUNDLE_SOURCE_INDEX, Application.isEditor ? 0 : 1);
        bundleSelector.onValueChanged.AddListener(OnBundleSelected);

		if(BlitzPlayerPrefs.HasKey("userID"))
		{
			userIDInputField.text = BlitzPlayerPrefs.GetInt("userID", 0).ToString();
		}
		
		// Returning '\0' rejects the typed character, so the field accepts digits only; the
		// password field below accepts only lowercase hex digits.
		userIDInputField.onValidateInput += (input, charIndex, addedChar) => "0123456789".Contains(addedChar) ? addedChar : '\0';
		userIDInputField.onValueChanged.AddListener((value) =>
		{
			// Clearing the field removes the saved user ID instead of storing 0.
			if(value == null || value.Length == 0)
			{
				BlitzPlayerPrefs.DeleteKey("userID");
				return;
			}

			// Only digits reach here, but a value above int.MaxValue makes Convert.ToInt32 throw
			// an OverflowException.
			int userID = System.Convert.ToInt32(value);

			if(userID < 0)
			{
				return;
			}

			// If the new-user toggle was on, this runs its "off" branch below, which fills the
			// fields from saved or backup values.
			newUserToggle.isOn = false;
			BlitzPlayerPrefs.SetInt("userID", userID);
		});

		if(BlitzPlayerPrefs.HasKey("userPass"))
		{
			passwordInputField.text = BlitzPlayerPrefs.GetString("userPass");
		}
		
		passwordInputField.onValidateInput += (input, charIndex, addedChar) => "0123456789abcdef".Contains(addedChar) ? addedChar : '\0';
		passwordInputField.onValueChanged.AddListener((value) =>
		{
			if(value == null || value.Length == 0)
			{
				BlitzPlayerPrefs.DeleteKey("userPass");
				return;
			}

			string thePassword = value;

			newUserToggle.isOn = false;
			BlitzPlayerPrefs.SetString("userPass", thePassword);
		});

		// Turning it on backs up both fields and clears them; clearing runs the field listeners,
		// which delete the live userID and userPass keys. Turning it off prefers the live keys and
		// falls back to the backups.
		newUserToggle.onValueChanged.AddListener((on) =>
		{
			if(on)
			{
				BlitzPlayerPrefs.SetString("userIDBackup", userIDInputField.text);
				userIDInputField.text = null;
				BlitzPlayerPrefs.SetString("userPassBackup", passwordInputField.text);
				passwordInputField.text = null;
			}
			else
			{
				if(BlitzPlayerPrefs.HasKey("userID"))
				{
					userIDInputField.text = BlitzPlayerPrefs.GetInt("userID", 0).ToString();
				}
				else if(BlitzPlayerPrefs.HasKey("userIDBackup"))
				{
					userIDInputField.text = BlitzPlayerPrefs.GetString("userIDBackup");
				}

				if(BlitzPlayerPrefs.HasKey("userPass"))
				{
					passwordInputField.text = BlitzPlayerPrefs.GetString("userPass");
				}
				else if(BlitzPlayerPrefs.HasKey("userPassBackup"))
				{
					passwordInputField.text = BlitzPlayerPrefs.GetString("userPassBackup");
				}
			}
		});

		ELog.endTimer("devstart");

		yield break;
	}

    private void OnServerSelected(int serverIndex)
    {
        PlayerPrefs.SetInt(DEV_START_SERVER_INDEX, serverIndex);
    }

    private void OnBundleSelected(int bundleIndex)
    {
        PlayerPrefs.SetInt(DEV_START_BUNDLE_SOURCE_INDEX, bundleIndex);
    }

	public void AndroidTestScene()
	{
		SceneManager.LoadScene("Example");
	}

	public void startGame()
	{
		// The game, not the custom settings that the test battle and the battle tester start into.
		Settings.loadCustomSettingsScene = false;
		if(newUserToggle.isOn)
		{
			// Wipes every PlayerPrefs key; the writes that follow run afterwards, so the dev start
			// choices survive a new-user start.
			PlayerPrefs.DeleteAll();
		}

		if(!useSocialLinker.isOn)
		{
			// Only ever set to true here, so a true value set earlier stays when the toggle is on.
			DevCheats.ignoreSocialLinks = true;
		}
			
        // Written again because DeleteAll above may have removed the value saved by the dropdown
        // listener.
        PlayerPrefs.SetInt(DEV_START_SERVER_INDEX, serverSelector.value);

		PlayerPrefs.SetInt("devStart_newUser", (newUserToggle.isOn) ? 1 : 0);
		
	    	if(forceTutorialOptions.isOn)
		{
			PlayerPrefs.SetInt("devStart_forceTutOptionsOn", 1);
		}
		else
		{
			PlayerPrefs.SetInt("devStart_forceTutOptionsOn", 0);
		}

		PlayerPrefs.SetInt("devStart_doIntro", (doIntroToggle.isOn) ? 1 : 0);
        PlayerPrefs.SetInt("devStart_useSocial", (useSocialLinker.isOn) ? 1 : 0);

		// The prefab is instantiated only when no LoadingManager is in the scene, and the copy is
		// kept across scene loads.
		LoadingManager loadManager = FindObjectOfType<LoadingManager>();

		if(loadManager == null)
		{
			GameObject loadingManagerInstance = Instantiate(loadingManager) as GameObject;
			DontDestroyOnLoad(loadingManagerInstance);
		}

		// StartScene is loaded from the callback passed to the loading screen, not directly.
		LoadingManager.Instance.ShowBigLoad( 
			()=>
			{
				SceneManager.LoadScene("StartScene");
			}
		);
	}

	public void testBattlePressed()
	{
		// Unlike startGame, this loads StartScene at once, without the loading screen or saving
		// the dev options.
		Settings.loadCustomSettingsScene = true;
		
		SceneManager.LoadScene("StartScene");
	}

	public void BattleTesterButton()
	{
		LoadingManager loadManager = FindObjectOfType<LoadingManager>();

		if(loadManager == null)
		{
			GameObject loadingManagerInstance = Instantiate(loadingManager) as GameObject;
			DontDestroyOnLoad(loadingManagerInstance);
		}

		// Uses the longer ShowBigLoad overload with the scene load as its callback and
		// GameState.None and GameMode.None.
		LoadingManager.Instance.ShowBigLoad( null, -1.0f,
			()=>
			{
				SceneManager.LoadScene("BattleTester");
			},
			GameState.None, GameMode.None
		);
	}

	public void NukeCache()
	{
		// Deletes Unity's cache of downloaded asset bundles.
		Caching.ClearCache();
	}
}
