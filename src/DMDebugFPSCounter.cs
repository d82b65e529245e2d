/*
 * Persistent single-instance FPS reporter built on a base counter that supplies the timing fields.
 * Each LateUpdate works out whether the game is loading, in a village menu or in battle. On each
 * change it saves a text summary of the state being left at the front of a history list and resets
 * the counters. The transcript joins a device header, the live state and that history, and is
 * logged whenever the app loses focus.
 */
using UnityEngine;
using System.Collections.Generic;

public class DMDebugFPSCounter : Core.DebugFPSCounter {

	/// <summary>
	/// Set by the first Awake; Get returns null until then.
	/// </summary>
	private static DMDebugFPSCounter s_Singleton = null;
	
	public static DMDebugFPSCounter Get() {
		return s_Singleton;
	}

	/// <summary>
	/// Village menus that get their own FPS section; when several are open, the last match in this
	/// order wins.
	/// </summary>
	private static readonly VillageManager.MenuType[] MENUS = new VillageManager.MenuType[] {
		VillageManager.MenuType.Menu_HeroCollection,
		VillageManager.MenuType.Menu_HeroGrid,
		VillageManager.MenuType.Menu_HeroSummoner,
		VillageManager.MenuType.Menu_Map,
		VillageManager.MenuType.Menu_Pvp,
		VillageManager.MenuType.Menu_Shop,
		VillageManager.MenuType.Menu_PvpVersusMenu,
	};

	private bool m_CurrentlyLoading = false;
	private bool m_CurrentlyInVillage = false;
	private bool m_CurrentlyInBattle = false;

	private VillageManager.MenuType m_CurrentMenu = VillageManager.MenuType.Menu_None;

	/// <summary>
	/// Newest summary first, because StateChange inserts at index 0.
	/// </summary>
	private List<string> m_DebugInformation = new List<string>(100);

	/// <summary>
	/// The live state comes first, then past states from newest to oldest, and the quality, device
	/// and GPU header is added in front after that.
	/// </summary>
	public string GenerateFPSTranscript() {
		string str = CurrentState();
		for (int i = 0; i < m_DebugInformation.Count; i++) {
			str += m_DebugInformation[i];
		}
		str = "\n\rQuality Level: " + QualitySettings.GetQualityLevel() + "\n\r" + 
			"Model Name: \"" + SystemInfo.deviceModel + "\"\n\r" +
			"GPU Name: \""+ SystemInfo.graphicsDeviceName +"\"\n\r\n\r" +
			"FPS Transcript\n\r" + str;
		return str;
	}

	public void LogFPSTranscript() {
		Debug.Log(GenerateFPSTranscript());
	}

	/// <summary>
	/// Losing focus logs the whole transcript, which is the only logging this class does on its
	/// own.
	/// </summary>
	void OnApplicationFocus(bool focused) {
		if (!focused) {
			LogFPSTranscript();
		}
	}

	/// <summary>
	/// Returns an empty string when none of the three states is active, so such periods add nothing
	/// to the transcript.
	/// </summary>
	string CurrentState() {
		string debugName = "";
		if (m_CurrentlyLoading) {
			debugName = "LoadingScreen";
		} else if (m_CurrentlyInVillage) {
			debugName = "Village." + ((VillageManager.MenuType)m_CurrentMenu).ToString();
		} else if (m_CurrentlyInBattle) {
			debugName = "Battle." + BattleInitData.areaName + "." + BattleInitData.levelName;
		} else {
			return "";
		}
		// High and Low are printed as reciprocals, so the reset values 0.1 and 0.01 print as 10
		// and 100. Each percentage is time above the threshold over time in state, e.g. 45 of 60 s
		// prints "75".
		return
			"\n\r State: " + debugName +
			"\n\r   Time in state:" + m_TimeSinceStart.ToString("0.00") +
			"\n\r   High: "+ (1.0f/m_High).ToString("0") +
			"\n\r   Low: "+ (1.0f/m_Low).ToString("0") +
			"\n\r   %Time spent above 5 FPS: "+((m_TimeSpentAbove5FPS/m_TimeSinceStart)*100).ToString("00")+
			"\n\r   %Time spent above 10 FPS: "+((m_TimeSpentAbove10FPS/m_TimeSinceStart)*100).ToString("00")+
			"\n\r   %Time spent above 15 FPS: "+((m_TimeSpentAbove15FPS/m_TimeSinceStart)*100).ToString("00")+
			"\n\r   %Time spent above 30 FPS: "+((m_TimeSpentAbove30FPS/m_TimeSinceStart)*100).ToString("00");
	}

	/// <summary>
	/// Must run before LateUpdate changes the flags and the menu, so the saved summary describes
	/// the state being left.
	/// </summary>
	void StateChange() {
		//At the moment we make no report on instances where the game is NOT in any of these states so I'm
		//choosing to not report then
		if (!m_CurrentlyLoading && !m_CurrentlyInVillage && !m_CurrentlyInBattle) {
			return;
		}

		m_DebugInformation.Insert(0,CurrentState());
		m_Low = 0.01f;
		m_High = 0.1f;
		m_TimeSinceStart = 0;
		m_TimeSpentAbove5FPS = 0;
		m_TimeSpentAbove10FPS = 0;
		m_TimeSpentAbove15FPS = 0;
		m_TimeSpentAbove30FPS = 0;
	}

	void LateUpdate () {
		// Loading is checked before village and village before battle; if none of the three
		// managers exists, all flags keep their previous values.
		if (LoadingManager.Instance != null && LoadingManager.Instance.IsLoading()) {
			if (!m_CurrentlyLoading) {
				StateChange();
				m_CurrentMenu = VillageManager.MenuType.Menu_None;
			}

			m_CurrentlyLoading = true;
			m_CurrentlyInVillage = false;
			m_CurrentlyInBattle = false;
		} else if (VillageManager.Instance != null) {
			VillageManager.MenuType curMenu = VillageManager.MenuType.Menu_None;

			// Menus are checked again every frame, so opening or closing one counts as a state
			// change.
			for (int i = 0; i < MENUS.Length; i++) {
				if (VillageManager.Instance.IsMenuOpen(MENUS[i])) {
					curMenu = MENUS[i];
				}
			}

			// A new section starts when entering the village or when the open menu differs from
			// the one recorded.
			if (!m_CurrentlyInVillage || m_CurrentMenu != curMenu) {
				StateChange();
				m_CurrentMenu = curMenu;
			}

			m_CurrentlyLoading = false;
			m_CurrentlyInVillage = true;
			m_CurrentlyInBattle = false;
		} else if (BattleManager.Instance() != null) {
			if (!m_CurrentlyInBattle) {
				StateChange();
				m_CurrentMenu = VillageManager.MenuType.Menu_None;
			}

			m_CurrentlyLoading = false;
			m_CurrentlyInVillage = false;
			m_CurrentlyInBattle = true;
		}
	}

	/// <summary>
	/// A second instance destroys its own GameObject, so only the first one survives scene loads.
	/// </summary>
	void Awake() {
		if (s_Singleton == null) {
			s_Singleton = this;
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy(gameObject);
		}
	}
}
