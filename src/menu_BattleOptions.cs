/*
 * The in-battle pause and options menu. One live instance is reachable through static getters:
 * Awake registers it and OnDestroy clears it. Start wires the buttons and restores the saved speed
 * index and auto-battle choice from PlayerPrefs, but the speed is only applied when InitGameSpeed
 * is called. OpenMenu pauses time and sound effects, hides dialogue and the skill panels, and
 * blocks target input. CloseMenu reverses each of these steps. OnMenuButtonTapped switches between
 * the two using m_IsMenuOpen.
 */
using Core;
using UnityEngine;
using UnityEngine.UI;

public class menu_BattleOptions : MonoBehaviour
{
	private static readonly string DEFAULT_GAME_SPEED_PROPERTY_ID = "default game speed";

	private static readonly string CUT_SCENES_KEY = "BattleOptions_CutScenes";

	private static readonly string GAME_SPEED_KEY = "BattleOptions_GameSpeed";

	public static readonly string GAME_MUSICVOLUME_KEY = "GameOptions_MusicVolume";

	public static readonly string GAME_SFXVOLUME_KEY = "GameOptions_SFXVolume";

	public static readonly string GAME_AUTOBATTLE_KEY = "BattleOptions_AutoBattle";

	public static readonly string ROUND_LIMIT_TOOLTIP_ID = "RoundLimit";

	/// <summary>
	/// Base time scales the speed button cycles through. Index 0 can be replaced by the "default
	/// game speed" property.
	/// </summary>
	private static readonly float[] GAME_SPEEDS = new float[3]
	{
		1f,
		2f,
		4f
	};

	public GameObject[] m_DevObjects;

	public UITintable m_Tintable;

	public BattleUIManager m_BattleUIManager;

	public Canvas m_StatusBarCanvas;

	public GameObject m_DevMenuPanel;

	public Button m_OpenMenuButton;

	public Image m_OpenMenuButtonIcon;

	public SpriteSwapper m_OpenMenuIcon;

	public Button m_CloseMenuButton;

	public Button m_InfoButton;

	public Button m_QuitButton;

	public Button m_AutoBattleButton;

	public Image m_AutoBattleIcon;

	public Button m_GameSpeedButton;

	public Text m_GameSpeedText;

	public Button m_MusicButton;

	public Text m_MusicButtonTitle;

	public Image m_MusicMenuIcon;

	public Button m_SFXButton;

	public Text m_SFXButtonTitle;

	public Image m_SFXMenuIcon;

	public CanvasGroup m_Overlay;

	public Color m_ActiveMenuButtonColor;

	/// <summary>
	/// Shown only while the menu is open.
	/// </summary>
	public GameObject[] m_HiddenButtons;

	public StatusEffectsHelpPopup statusEffectsHelpPopup;

	public GameObject m_ProgressPanel;

	public Text m_ProgressText;

	public TooltipButton m_ProgressTooltip;

	private bool m_AutoBattleOn;

	/// <summary>
	/// Index into GAME_SPEEDS, saved under GAME_SPEED_KEY.
	/// </summary>
	private int m_GameSpeedIndex;

	private bool m_IsMenuOpen;

	// DEV STUFF
	public Button m_DEVCloseDebugOptionsButton;

	public Button m_DEVFleeButton;

	public Toggle m_DEVTestModeToggle;

	public Toggle m_DEVFullDamageBreakdownToggle;

	public Toggle m_DEVCutSceneToggle;

	private bool m_CutScenesOn = true;

	private static menu_BattleOptions s_Singleton = null;

	/// <summary>
	/// Static, so the debug setting outlives the menu instance.
	/// </summary>
	public static bool s_FullDamageBreakdownOn = false;

	private DebugFPSCounter m_FPSCounter;

	public static menu_BattleOptions Get()
	{
		return s_Singleton;
	}

	/// <summary>
	/// With no live menu, auto-battle reads as off and cut scenes read as on.
	/// </summary>
	public static bool IsAutoBattleOn()
	{
		if (s_Singleton == null)
		{
			return false;
		}
		return s_Singleton.m_AutoBattleOn;
	}

	public static bool AreCutScenesOn()
	{
		if (s_Singleton == null)
		{
			return true;
		}
		return s_Singleton.m_CutScenesOn;
	}

	public void SetGraphicsTestMode(int mode)
	{
		if (mode >= 1 && mode <= 4)
		{
		}
	}

	public void ToggleCutScenes(bool on)
	{
		m_CutScenesOn = on;
		// Saved as 1 or 0.
		PlayerPrefs.SetInt(CUT_SCENES_KEY, (!m_CutScenesOn) ? 0 : 1);
	}

	/// <summary>
	/// Static, so battle code can call it without a menu instance. A sleepTimeout of -1 keeps the
	/// screen awake during auto-battle, and -2 returns to the system setting. The choice is not
	/// saved in PvP or raid battles, so those modes do not overwrite the normal preference.
	/// </summary>
	public static void ToggleAutoBattle(bool on)
	{
		Screen.sleepTimeout = ((!on) ? (-2) : (-1));
		if (!BattleInitData.isPvP && !BattleInitData.isRaidEvent)
		{
			PlayerPrefs.SetInt(GAME_AUTOBATTLE_KEY, (!on) ? 0 : 1);
		}
		if (s_Singleton != null)
		{
			s_Singleton.m_AutoBattleOn = on;
			s_Singleton.m_AutoBattleIcon.color = ((!on) ? Color.white : Color.cyan);
		}
		// Only switching auto-battle on notifies the battle manager.
		if (on && BattleManager.Instance() != null)
		{
			BattleManager.Instance().AutoBattleActivated();
		}
	}

	public void ChangeGameSpeed(int index)
	{
		// The intro battle is forced to 1x, and neither the index nor the preference is changed.
		if (IntroTutorialManager.isIntroBattle)
		{
			TimeScaleManager.SetBaseTimeScale(1f);
		}
		else
		{
			if (index < 0 || index >= GAME_SPEEDS.Length)
			{
				return;
			}
			m_GameSpeedIndex = index;
			// With index 0 and the property present, the time scale comes from the property. The
			// label still shows the table entry, "x1".
			if (m_GameSpeedIndex == 0 && GSStaticData<GSProperties>.IDExists(DEFAULT_GAME_SPEED_PROPERTY_ID))
			{
				TimeScaleManager.SetBaseTimeScale(GSProperties.ByIdAsFloat(DEFAULT_GAME_SPEED_PROPERTY_ID));
			}
			else
			{
				TimeScaleManager.SetBaseTimeScale(GAME_SPEEDS[m_GameSpeedIndex]);
			}
			PlayerPrefs.SetInt(GAME_SPEED_KEY, m_GameSpeedIndex);
			m_GameSpeedText.text = "x" + GAME_SPEEDS[index];
			// Any speed above the first entry is highlighted in cyan.
			m_GameSpeedText.color = ((m_GameSpeedIndex <= 0) ? Color.white : Color.cyan);
		}
	}

	/// <summary>
	/// Returns the stored index, not the multiplier, and 0 when nothing is saved.
	/// </summary>
	public int GetGameSpeed()
	{
		return PlayerPrefs.GetInt(GAME_SPEED_KEY);
	}

	public void ChangeMusicVolume(int index)
	{
		if (index >= 0 && index < AudioManager.VOLUMES.Length)
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
			Singleton<AudioManager>.Instance.SetMusicVolume(index);
			m_MusicButtonTitle.text = Singleton<AudioManager>.Instance.CurrentMusicLevel();
			// Reads the saved index after SetMusicVolume, so the highlight follows the stored
			// level: white at index 0 and the active colour above it.
			int musicVolumeIndex = PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY);
			m_MusicButtonTitle.color = ((musicVolumeIndex <= 0) ? Color.white : m_ActiveMenuButtonColor);
			m_MusicMenuIcon.color = ((musicVolumeIndex <= 0) ? Color.white : m_ActiveMenuButtonColor);
		}
	}

	public void ChangeSFXVolume(int index)
	{
		if (index >= 0 && index < AudioManager.VOLUMES.Length)
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
			Singleton<AudioManager>.Instance.SetSFXVolume(index);
			m_SFXButtonTitle.text = Singleton<AudioManager>.Instance.CurrentSFXLevel();
			int sfxVolumeIndex = PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY);
			m_SFXMenuIcon.color = ((sfxVolumeIndex <= 0) ? Color.white : m_ActiveMenuButtonColor);
			m_SFXButtonTitle.color = ((sfxVolumeIndex <= 0) ? Color.white : m_ActiveMenuButtonColor);
		}
	}

	public void ShowInfo()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		statusEffectsHelpPopup.Show();
	}

	/// <summary>
	/// Confirming plays the flee audio state and leaves the battle. Cancelling calls OpenMenu so
	/// the paused menu state is applied again.
	/// </summary>
	public void Flee()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
		PopupManager.Instance().NewConfirmationPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_Flee_QuitBattle, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Flee_Confirm, I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_Quit, I2.Loc.ScriptLocalization.TXT_UI_Generic_Cancel, delegate
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			Singleton<AudioManager>.Instance.SetGameState(AudioManager.GameState.BATTLE_FLEE, string.Empty, false);
			FleeNoQuestionsAsked();
		}, delegate
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
			OpenMenu();
		}, ColorConstants.buttonBlue, ColorConstants.buttonBlue);
	}

	public void FleeNoQuestionsAsked()
	{
		// Clears the saved battle-start flag before leaving the battle.
		if (PlayerPrefs.HasKey("BattleStartAuthenticationSaved"))
		{
			PlayerPrefs.DeleteKey("BattleStartAuthenticationSaved");
		}
		m_BattleUIManager.Flee();
	}

	public void SetProgressPanelActive(bool active)
	{
		m_ProgressPanel.SetActive(active);
	}

	/// <summary>
	/// Draft dungeons only hide the tooltip and leave the text as it is. Maps with a round limit
	/// show the round against the limit. Other battles show the wave 1-based against the enemy list
	/// count, so wave 0 with 3 entries reads 1 of 3.
	/// </summary>
	public void UpdateProgressText(int currentWave, int currentRound)
	{
		m_ProgressPanel.SetActive(true);
		if (BattleInitData.isDraftDungeon)
		{
			m_ProgressTooltip.gameObject.SetActive(false);
		}
		else if (BattleInitData.map.HasRoundLimit())
		{
			LocUtil.LocalizeAndAssignText(m_ProgressText, "TXT_SCRIPTS_BattleUI_Round", currentRound, BattleInitData.map.roundLimit);
			m_ProgressTooltip.gameObject.SetActive(true);
			m_ProgressTooltip.SetTooltip(ROUND_LIMIT_TOOLTIP_ID);
		}
		else
		{
			LocUtil.LocalizeAndAssignText(m_ProgressText, "TXT_SCRIPTS_BattleUI_Wave", currentWave + 1, BattleInitData.enemies.Count);
			m_ProgressTooltip.gameObject.SetActive(false);
		}
	}

	public void SetProgressText(string text)
	{
		LocUtil.AssignText(m_ProgressText, text);
	}

	/// <summary>
	/// Registered in Awake so other scripts can query the static getters from their own Start.
	/// </summary>
	private void Awake()
	{
		s_Singleton = this;
		m_ProgressPanel.SetActive(false);
	}

	private void Start()
	{
		// Developer objects are hidden, and the developer panel is destroyed when the battle
		// starts.
		if (m_DevObjects != null)
		{
			for (int i = 0; i < m_DevObjects.Length; i++)
			{
				m_DevObjects[i].SetActive(false);
			}
		}
		if (m_DevMenuPanel != null)
		{
			UnityEngine.Object.Destroy(m_DevMenuPanel);
			m_DevMenuPanel = null;
		}
		m_OpenMenuButton.onClick.AddListener(delegate
		{
			OnMenuButtonTapped();
		});
		m_CloseMenuButton.onClick.AddListener(delegate
		{
			CloseMenu();
		});
		m_InfoButton.onClick.AddListener(delegate
		{
		});
		m_QuitButton.onClick.AddListener(delegate
		{
			Flee();
		});
		// Two listeners run on the same tap: the first toggles auto-battle and the second plays
		// the toggle sound.
		m_AutoBattleButton.onClick.AddListener(delegate
		{
			ToggleAutoBattle(!m_AutoBattleOn);
		});
		m_AutoBattleButton.onClick.AddListener(delegate
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
		});
		m_GameSpeedButton.onClick.AddListener(delegate
		{
			Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
			// Cycles the index 0, 1, 2, 0, which is x1, x2, x4 and back to x1.
			ChangeGameSpeed((m_GameSpeedIndex + 1) % GAME_SPEEDS.Length);
		});
		m_MusicButton.onClick.AddListener(delegate
		{
			// Steps to the next volume index and wraps to 0 after the last one.
			ChangeMusicVolume((PlayerPrefs.GetInt(AudioManager.GAME_MUSICVOLUME_KEY) + 1) % AudioManager.VOLUMES.Length);
		});
		m_SFXButton.onClick.AddListener(delegate
		{
			ChangeSFXVolume((PlayerPrefs.GetInt(AudioManager.GAME_SFXVOLUME_KEY) + 1) % AudioManager.VOLUMES.Length);
		});
		m_SFXButtonTitle.text = Singleton<AudioManager>.Instance.CurrentSFXLevel();
		m_MusicButtonTitle.text = Singleton<AudioManager>.Instance.CurrentMusicLevel();
		m_InfoButton.onClick.AddListener(delegate
		{
			ShowInfo();
		});
		if (m_DevMenuPanel != null)
		{
			m_DEVCloseDebugOptionsButton.onClick.AddListener(delegate
			{
				CloseDebugOptions();
			});
			m_DEVFleeButton.onClick.AddListener(delegate
			{
				Flee();
			});
			m_DEVCutSceneToggle.onValueChanged.AddListener(delegate(bool on)
			{
				ToggleCutScenes(on);
			});
			m_DEVCutSceneToggle.isOn = (PlayerPrefs.GetInt(CUT_SCENES_KEY, 1) == 1);
			m_DEVFullDamageBreakdownToggle.isOn = s_FullDamageBreakdownOn;
			m_DEVFullDamageBreakdownToggle.onValueChanged.AddListener(delegate(bool x)
			{
				s_FullDamageBreakdownOn = x;
			});
		}
		// Only the index is restored here. The time scale is applied when InitGameSpeed runs.
		m_GameSpeedIndex = PlayerPrefs.GetInt(GAME_SPEED_KEY, 0);
		// PvP and raid battles always start with auto-battle off, whatever preference is saved.
		if (!BattleInitData.isPvP && !BattleInitData.isRaidEvent)
		{
			ToggleAutoBattle(PlayerPrefs.GetInt(GAME_AUTOBATTLE_KEY, 0) == 1);
		}
		else
		{
			ToggleAutoBattle(on: false);
		}
		if (m_BattleUIManager == null)
		{
			// Falls back to finding the battle UI in the scene when none is assigned.
			m_BattleUIManager = UnityEngine.Object.FindObjectOfType<BattleUIManager>().GetComponent<BattleUIManager>();
		}
		m_Overlay.gameObject.SetActive(false);
		statusEffectsHelpPopup.gameObject.SetActive(false);
		GameObject[] hiddenButtons = m_HiddenButtons;
		foreach (GameObject gameObject in hiddenButtons)
		{
			gameObject.SetActive(false);
		}
	}

	public void InitGameSpeed()
	{
		ChangeGameSpeed(m_GameSpeedIndex);
	}

	public void OnMenuButtonTapped()
	{
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TOGGLE);
		// Refreshes the volume highlights from the saved indexes before opening or closing.
		int sfxVolumeIndex = PlayerPrefs.GetInt(GAME_SFXVOLUME_KEY);
		int musicVolumeIndex = PlayerPrefs.GetInt(GAME_MUSICVOLUME_KEY);
		m_SFXMenuIcon.color = ((sfxVolumeIndex <= 0) ? Color.white : m_ActiveMenuButtonColor);
		m_MusicMenuIcon.color = ((musicVolumeIndex <= 0) ? Color.white : m_ActiveMenuButtonColor);
		m_SFXButtonTitle.color = ((sfxVolumeIndex <= 0) ? Color.white : m_ActiveMenuButtonColor);
		m_MusicButtonTitle.color = ((musicVolumeIndex <= 0) ? Color.white : m_ActiveMenuButtonColor);
		if (m_IsMenuOpen)
		{
			EnableProperites(b: false);
			BattleUIManager.Instance().EnableBlackBackground(enable: false);
			CloseMenu();
		}
		else
		{
			EnableProperites(b: true);
			BattleUIManager.Instance().EnableBlackBackground(enable: true);
			OpenMenu();
		}
	}

	/// <summary>
	/// Shows or hides the property icon on every player and opponent character while the menu is
	/// open.
	/// </summary>
	private static void EnableProperites(bool b)
	{
		foreach (DMCharacterUIHandler playerCharacterUIHandler in BattleUIManager.Instance().playerCharacterUIHandlers)
		{
			playerCharacterUIHandler.propertyImage.gameObject.SetActive(b);
		}
		foreach (DMCharacterUIHandler opponentCharacterUIHandler in BattleUIManager.Instance().opponentCharacterUIHandlers)
		{
			opponentCharacterUIHandler.propertyImage.gameObject.SetActive(b);
		}
	}

	/// <summary>
	/// Restores the sleep setting, target input and status-effect filtering, so they do not stay
	/// changed if the object is disabled while the menu is open.
	/// </summary>
	private void OnDisable()
	{
		Screen.sleepTimeout = -2;
		TargetSelectionManager.s_AcceptInput = true;
		DMStatusBar.s_FilterStatusEffects = true;
	}

	public void OpenMenu()
	{
		TargetSelectionManager.s_AcceptInput = false;
		DMStatusBar.s_FilterStatusEffects = false;
		m_StatusBarCanvas.overrideSorting = true;
		TimeScaleManager.Get().Pause();
		Singleton<AudioManager>.Instance.PauseSFX();
		DialogueManager.Get().Hide();
		m_IsMenuOpen = true;
		if (m_DevMenuPanel != null)
		{
			m_DevMenuPanel.SetActive(true);
		}
		m_Overlay.gameObject.SetActive(true);
		m_OpenMenuButtonIcon.GetComponentInChildren<Image>().color = m_ActiveMenuButtonColor;
		m_OpenMenuIcon.SetSprite("Ico_Pause", false);
		GameObject[] hiddenButtons = m_HiddenButtons;
		foreach (GameObject gameObject in hiddenButtons)
		{
			gameObject.SetActive(true);
		}
		// The skill panels are made transparent and stop taking raycasts, so taps do not reach
		// them while paused.
		m_BattleUIManager.skillSelectionPanel.SetAlpha(0f);
		m_BattleUIManager.skillSelectionPanel.GetComponent<CanvasGroup>().blocksRaycasts = false;
		m_BattleUIManager.skillActivationPanel.GetComponent<CanvasGroup>().alpha = 0f;
		m_BattleUIManager.hideBottomBar();
	}

	/// <summary>
	/// Mirrors OpenMenu step by step. Time and sound effects resume only after the UI has been
	/// restored.
	/// </summary>
	public void CloseMenu()
	{
		TargetSelectionManager.s_AcceptInput = true;
		DMStatusBar.s_FilterStatusEffects = true;
		m_StatusBarCanvas.overrideSorting = false;
		m_IsMenuOpen = false;
		if (m_DevMenuPanel != null)
		{
			m_DevMenuPanel.SetActive(false);
		}
		m_Overlay.gameObject.SetActive(false);
		m_OpenMenuButtonIcon.GetComponentInChildren<Image>().color = Color.white;
		m_OpenMenuIcon.SetSprite("Ico_Gear", false);
		BattleUIManager.Instance().EnableBlackBackground(enable: false);
		EnableProperites(b: false);
		GameObject[] hiddenButtons = m_HiddenButtons;
		foreach (GameObject gameObject in hiddenButtons)
		{
			gameObject.SetActive(false);
		}
		m_BattleUIManager.skillSelectionPanel.SetAlpha(1f);
		m_BattleUIManager.skillSelectionPanel.GetComponent<CanvasGroup>().blocksRaycasts = true;
		m_BattleUIManager.skillActivationPanel.GetComponent<CanvasGroup>().alpha = 1f;
		m_BattleUIManager.showBottomBar();
		TimeScaleManager.Get().UnPause();
		Singleton<AudioManager>.Instance.UnPauseSFX();
		DialogueManager.Get().UnHide();
	}

	public void CloseDebugOptions()
	{
		if (m_DevMenuPanel != null)
		{
			m_DevMenuPanel.SetActive(false);
		}
	}

	/// <summary>
	/// Clears the static reference so the static getters fall back to their defaults.
	/// </summary>
	private void OnDestroy()
	{
		s_Singleton = null;
	}
}
