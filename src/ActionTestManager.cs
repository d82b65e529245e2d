/*
 * Runs a Unity test scene for battle actions: Start fills the dropdowns and toggles, restores
 * earlier choices from PlayerPrefs and wires callbacks, after which the UI drives everything.
 * Characters picked per tester slot are spawned into m_Testers; the first GetAllyCount() slots
 * stand on the player side and the rest on the opponent side. Slots are placed in rail formations,
 * and skills are spawned as action instances run by the main tester against the recipient. Start
 * must run before any callback, because it sizes m_Testers and m_StatusIDs from the number of
 * character dropdowns. Update replays looped skills and LateUpdate moves the overhead panels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

public class ActionTestManager : MonoBehaviour {
	/// <summary>
	/// PlayerPrefs keys. CHAR_KEY has the tester index appended, so slot 2 reads "SelectedChar2".
	/// MAP_KEY stores the environment dropdown index and FORMATION_KEY stores the map dropdown
	/// index.
	/// </summary>
	public static readonly string MAP_KEY = "MapFormation";
	public static readonly string FORMATION_KEY = "SelectedFormation";
	public static readonly string CHAR_KEY = "SelectedChar";
	public static readonly string MAIN_TESTER_KEY = "MainTester";
	public static readonly string RECIPIENT_TESTER_KEY = "RecipientTester";
	public static readonly string OVERRIDE_TESTER_KEY = "OverrideTester";
	public static readonly string AUDIO_KEY = "Audio";
	public static readonly string VOLUME_KEY = "Volume";

	/// <summary>
	/// Set only by the first instance to run Awake; later instances leave it unchanged.
	/// </summary>
	private static ActionTestManager s_Singleton;

	//
	//	Constructs
	//
	[Serializable]
	public class TestCharacter: IComparable
	{
		/// <summary>
		/// Prefab spawned by SwitchCharacters. Its name also labels the character dropdown option
		/// and orders CompareTo.
		/// </summary>
		public GameObject m_CharacterPrefab;
		public ACOverride m_OverridePrefab;
		public ActionController[] m_ActionPrefabs = new ActionController[0];
		/// <summary>
		/// The live instance spawned for a tester slot. It is not serialized, so it exists only at
		/// runtime.
		/// </summary>
		[NonSerialized]
		public GameObject m_ActiveCharacter;
		[HideInInspector]
		public string m_Name = string.Empty;

		/// <summary>
		/// Copies the three prefab references only. The m_ActionPrefabs array is shared by
		/// reference, and m_ActiveCharacter and m_Name start fresh on the copy.
		/// </summary>
		public TestCharacter Clone()
		{
			TestCharacter temp = new TestCharacter();
			temp.m_CharacterPrefab = m_CharacterPrefab;
			temp.m_OverridePrefab = m_OverridePrefab;
			temp.m_ActionPrefabs = m_ActionPrefabs;

			return temp;
		}

		// compare just the name
		public int CompareTo(System.Object obj)
		{
			// Orders entries by prefab name; the cast throws if obj is not a TestCharacter.
			TestCharacter temp = (TestCharacter)obj;
			return m_CharacterPrefab.gameObject.name.CompareTo(temp.m_CharacterPrefab.gameObject.name);
		}
	}

	/// <summary>
	/// PlayStatus reads status dropdown value n as m_Statuses[n - 1], with 0 meaning end. The
	/// material is optional and null FX entries are skipped.
	/// </summary>
	[Serializable]
	public class TestStatus
	{
		public Material m_Material;
		public GameObject[] m_FXPrefabs = new GameObject[0];
		public string m_Name = string.Empty;
	}

	//
	//	Public members
	//

	public TestCharacter[] m_Characters = new TestCharacter[0];
	public TestStatus[] m_Statuses = new TestStatus[0];
	public AudioClip[] m_AudioClips = new AudioClip[0];

	// overhead UI
	public RectTransform[] m_OverheadPanels = new RectTransform[0];

	// formation selection
	public Dropdown m_MapDropdown;
	/// <summary>
	/// Chooses boss variants of camera and formation in UpdateCharacterPositions; toggling it
	/// re-places everyone.
	/// </summary>
	public Toggle m_BossToggle;

	public Toggle m_AutoStartToggle; // whether the action will start immediately after being spawned
	public Toggle m_LoopToggle; // whether to keep spawning the action
	public Toggle m_OverrideToggle; // whether to enable overridecontroller

	// actions
	public Dropdown[] m_CharacterDropdowns = new Dropdown[0];
	/// <summary>
	/// Indexed by the same tester index as m_CharacterDropdowns. Because m_Testers is sized from
	/// the dropdown count, LateUpdate (m_OverheadPanels) and PlaySkill (m_OverrideTesterSelector)
	/// need at least that many entries in their arrays.
	/// </summary>
	public Toggle[] m_MainTesterSelector = new Toggle[0];
	public Toggle[] m_RecipientTesterSelector = new Toggle[0];
	public Toggle[] m_OverrideTesterSelector = new Toggle[0];
	public Button[] m_DeathButtons = new Button[0];

	/// <summary>
	/// Button a plays m_ActionPrefabs[a] of the main tester's character; SetupSkillButtons rebinds
	/// these buttons.
	/// </summary>
	public Button[] m_SkillButtons = new Button[0];
	/// <summary>
	/// Template cloned once per animator trigger by SetupTriggers.
	/// </summary>
	public Button m_TriggerButtonDefault;
	public RectTransform m_TriggerSection;

	// statuses
	public Dropdown m_StatusDropdown;
	public Button m_ApplyButton;
	public Button m_PulseButton;
	public Button m_EndButton;

	// audio
	public Dropdown m_AudioDropdown;
	public InputField m_Volume;
	public Scrollbar m_VolumeBar;

	// visualizations
	public Dropdown m_EnvironmentDropdown;
	/// <summary>
	/// Parent for ally instances; formation placements and camera offsets are in its local space.
	/// </summary>
	public Transform m_PlayerCharacterParent;
	public Transform m_OpponentCharacterParent;
	public Transform m_ControllerParent;
	public Transform m_StatusParent;

	/// <summary>
	/// Environment dropdown option i loads m_Environments[i - 1]; option 0 is the scene's default
	/// environment.
	/// </summary>
	public TestEnvironment[] m_Environments = new TestEnvironment[0];
	public GameObject m_DefaultEnvironment;

	//
	//	Private members
	//

	private RailMovementSettings2 m_RailMovementSettings;
	/// <summary>
	/// Runs parallel to the map dropdown options: index 0 holds -1 for "Default", and each later
	/// entry holds that option's map ID.
	/// </summary>
	private List<int> m_MapIDs = new List<int>();
	/// <summary>
	/// Per tester, the ID last returned by StatusEffects.ApplyEffect, later handed to EndEffect and
	/// PulseEffect.
	/// </summary>
	private int[] m_StatusIDs = new int[0];
	private int m_MapID = -1;

	/// <summary>
	/// A null entry means the slot has no character.
	/// </summary>
	private TestCharacter[] m_Testers = new TestCharacter[0];
	private int m_MainTesterIndex;
	private int m_RecipientTesterIndex;
	/// <summary>
	/// Number of non-null slots in each half, kept by SwitchCharacters. It picks the formation size
	/// and where placement counting starts.
	/// </summary>
	private int m_ActiveAllyTesterCount;
	private int m_ActiveOpponentTesterCount;
	/// <summary>
	/// Running action instance. A non-null value blocks new skills and character switches. Nothing
	/// here clears it, so those checks rely on Unity's == null becoming true once the instance is
	/// destroyed.
	/// </summary>
	private ActionController m_CurrentAction;
	/// <summary>
	/// Last requested skill prefab, which Update respawns while the loop toggle is on.
	/// </summary>
	private ActionController m_CurrentActionPrefab;
	/// <summary>
	/// Instantiated map; stays null while the default environment is shown.
	/// </summary>
	private RailManager m_CurrentEnvironment;

	/// <summary>
	/// Returns null until some instance's Awake has run.
	/// </summary>
	public static ActionTestManager Get()
	{
		return s_Singleton;
	}

	public ActionController GetCurrentAction()
	{
		return m_CurrentAction;
	}

	public void SelectCharacterPrefab(string characterName)
	{
		foreach (TestCharacter c in m_Characters)
		{
			if (characterName.Contains(c.m_CharacterPrefab.name))
			{
			}
		}
	}

	//
	//	MonoBehaviour functions
	//

	void Awake ()
	{
		if (s_Singleton == null)
		{
			s_Singleton = this;
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Loaded first because the map dropdown setup and UpdateCharacterPositions both read these
		// settings.
		m_RailMovementSettings = RailManager.LoadRailMovementSettings();
		m_Testers = new TestCharacter[m_CharacterDropdowns.Length];
		m_StatusIDs = new int[m_CharacterDropdowns.Length];

		// set system sounds
		if (m_AudioDropdown != null)
		{
			// Filled with the first two GroundType names, and the index is cast straight back to
			// GroundType, so option order must follow enum order.
			m_AudioDropdown.options.Clear();
			m_AudioDropdown.onValueChanged.AddListener((int index) =>
			{
				Singleton<AudioManager>.Instance.SetGroundType((AudioManager.GroundType) index);
			});

			for (int a = 0; a < 2; a++)
			{
				m_AudioDropdown.options.Add(new Dropdown.OptionData(((AudioManager.GroundType) a).ToString()));
			}

			// float.Parse uses the current culture and throws on text that is not a number.
			m_Volume.onEndEdit.AddListener((string value) =>
			{
				ChangeVolume(float.Parse(value));
			});
			m_VolumeBar.onValueChanged.AddListener((float value) =>
			{
				ChangeVolume(value);
			});

			// Dropdown only raises onValueChanged when the value actually changes, so a saved 0 on
			// a dropdown already at 0 calls no SetGroundType.
			m_AudioDropdown.value = PlayerPrefs.GetInt(AUDIO_KEY, 0);
			// ChangeVolume sets the scrollbar, whose listener calls ChangeVolume again with the
			// same value. That second call sets no new value, so the recursion stops there.
			ChangeVolume(PlayerPrefs.GetFloat(VOLUME_KEY, 0.5f));
		}

		// setup characters
		for (int a = 0; a < m_CharacterDropdowns.Length; a++)
		{
			int testerIndex = a; // copy it so that it doesn't change

			// The listener is attached before value is restored below, so a saved nonzero index
			// spawns the character through SwitchCharacters. A saved 0 fires nothing and leaves
			// the slot empty.
			m_CharacterDropdowns[testerIndex].onValueChanged.AddListener((int characterIndex) =>
			{
				SwitchCharacters(testerIndex, characterIndex);
			});

			for (int b = 0; b < m_Characters.Length; b++)
			{
				// SwitchCharacters reads value v as m_Characters[v - 1]. These appended entries
				// line up only if the dropdown already holds one preset option for no character.
				m_CharacterDropdowns[testerIndex].options.Add(new Dropdown.OptionData(m_Characters[b].m_CharacterPrefab.name));
			}

			int charIndex = PlayerPrefs.GetInt(CHAR_KEY + testerIndex, 0);
			Debug.Log("loading previously selected " + charIndex);
			m_CharacterDropdowns[testerIndex].value = charIndex;
		}

		// setup testers
		int mainTester = PlayerPrefs.GetInt(MAIN_TESTER_KEY, 0);
		for (int a = 0; a < m_MainTesterSelector.Length; a++)
		{
			int testerIndex = a;

			m_MainTesterSelector[testerIndex].isOn = (testerIndex == mainTester);
			SelectMainTester(m_MainTesterSelector[testerIndex].isOn, testerIndex);

			m_MainTesterSelector[testerIndex].onValueChanged.AddListener((bool selected) =>
			{
				SelectMainTester(selected, testerIndex);
			});
		}

		// Defaults to the first opponent slot; with 4 testers GetAllyCount() is 2, so slot 2.
		int recipientTester = PlayerPrefs.GetInt(RECIPIENT_TESTER_KEY, GetAllyCount());
		for (int a = 0; a < m_RecipientTesterSelector.Length; a++)
		{
			int testerIndex = a;

			m_RecipientTesterSelector[testerIndex].isOn = (testerIndex == recipientTester);
			SelectRecipientTester(m_RecipientTesterSelector[testerIndex].isOn, testerIndex);

			m_RecipientTesterSelector[testerIndex].onValueChanged.AddListener((bool selected) =>
			{
				SelectRecipientTester(selected, testerIndex);
			});
		}

		// These toggles only persist their state here; PlaySkill reads isOn when building
		// overrides.
		for (int a = 0; a < m_OverrideTesterSelector.Length; a++)
		{
			string prefKey = Core.Str.Build(OVERRIDE_TESTER_KEY, a.ToString());
			m_OverrideTesterSelector[a].isOn = PlayerPrefs.GetInt(prefKey, 0) == 1;

			m_OverrideTesterSelector[a].onValueChanged.AddListener((bool selected) => {
				PlayerPrefs.SetInt(prefKey, selected? 1: 0);
			});
		}

		for (int a = 0; a < m_DeathButtons.Length; a++)
		{
			int index = a;
			m_DeathButtons[index].onClick.AddListener(() => {
				SetDeath(index);
			});
		}

		// rails
		{
			// Builds "Default" (ID -1) plus one option per distinct map ID, where the first entry
			// for an ID supplies the label. Settings IDs 3, 3, 5 give options Default, Map 3, Map
			// 5 and m_MapIDs [-1, 3, 5].
			List<string> options = new List<string>();
			options.Add("Default");

			m_MapIDs.Add(-1);
			foreach (RailMovementSettings2.MapSettings s in m_RailMovementSettings.m_MapSpecificSettings)
			{
				if (m_MapIDs.Contains(s.m_MapID) == false)
				{
					if (Core.Str.IsEmpty(s.m_Name))
					{
						options.Add("Map " + s.m_MapID);
					}
					else
					{
						options.Add(s.m_Name);
					}
					m_MapIDs.Add(s.m_MapID);
				}
			}

			m_MapDropdown.ClearOptions();
			m_MapDropdown.AddOptions(options);
			m_MapDropdown.onValueChanged.AddListener((int x) =>
			{
				m_MapID = m_MapIDs[x];
				UpdateCharacterPositions();

				// Save formation preference
				PlayerPrefs.SetInt(FORMATION_KEY, x);
			});
			// If the saved index equals the current value no event fires, hence the explicit
			// UpdateCharacterPositions call that follows.
			m_MapDropdown.value = PlayerPrefs.GetInt(FORMATION_KEY, 0);
			m_BossToggle.onValueChanged.AddListener((bool x) => { UpdateCharacterPositions(); } );
			UpdateCharacterPositions();
		}

		// status
		{
			// Apply uses the dropdown value, where 0 ends the status; End always passes 0.
			m_ApplyButton.onClick.AddListener(() =>
			{
				PlayStatus(m_StatusDropdown.value);
			});
			m_PulseButton.onClick.AddListener(() =>
			{
				PulseStatus();
			});
			m_EndButton.onClick.AddListener(() =>
			{
				PlayStatus(0);
			});

			for (int a = 0; a < m_Statuses.Length; a++)
			{
				m_StatusDropdown.options.Add(new Dropdown.OptionData(m_Statuses[a].m_Name));
			}
		}

		// environments
		{
			List<string> options = new List<string>();
			options.Add("Default");
			foreach (TestEnvironment e in m_Environments)
			{
				options.Add(e.m_MapPrefabName);
			}
			m_EnvironmentDropdown.ClearOptions();
			m_EnvironmentDropdown.AddOptions(options);
			m_EnvironmentDropdown.onValueChanged.AddListener(LoadEnvironment);
			// A saved 0 on a dropdown already at 0 fires nothing, leaving the default environment
			// as the scene has it.
			m_EnvironmentDropdown.value = PlayerPrefs.GetInt(MAP_KEY, 0);
		}

		AudioManager audio = Singleton<AudioManager>.Instance;
		audio.SetGameState(AudioManager.GameState.TEST, string.Empty, false);
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (m_CurrentAction != null && m_CurrentAction.character != null)
		{
			TimeScaleFX[] fxList = GameObject.FindObjectsOfType<TimeScaleFX>();
			foreach (TimeScaleFX fx in fxList)
			{
			}
		}

		// Once the previous action instance is gone, the last requested skill is spawned again.
		if (m_LoopToggle.isOn && m_CurrentAction == null && m_CurrentActionPrefab != null)
		{
			PlaySkill(m_CurrentActionPrefab);
		}

		// Skill buttons and character dropdowns lock while an action runs unless looping is on.
		for (int a = 0; a < m_SkillButtons.Length; a++)
		{
			m_SkillButtons[a].interactable = (m_CurrentAction == null || m_LoopToggle.isOn);
		}

		for (int a = 0; a < m_CharacterDropdowns.Length; a++)
		{
			m_CharacterDropdowns[a].interactable = (m_CurrentAction == null || m_LoopToggle.isOn);
		}
	}

	void LateUpdate()
	{
		// overhead UI position
		for (int a = 0; a < m_Testers.Length; a++)
		{
			// Panels follow tester indices; empty slots hide theirs.
			if (m_Testers[a] == null || m_Testers[a].m_ActiveCharacter == null)
			{
				m_OverheadPanels[a].gameObject.SetActive(false);
				continue;
			}

			// Without a canvas above the panel it is skipped and keeps whatever active state it
			// had.
			Canvas c = Core.Util.GetComponentInHighestParent<Canvas>(m_OverheadPanels[a].transform);
			if (c == null)
			{
				continue;
			}

			m_OverheadPanels[a].gameObject.SetActive(true);
			// The overhead point is projected onto the canvas, and the panel is placed there.
			Vector3 screenPos = m_Testers[a].m_ActiveCharacter.GetComponent<BattleChar>().GetFixedOverheadPoint(0f);
			Vector3 canvasPos = Core.Util.ProjectOntoCanvas(screenPos, c, 0f);
			m_OverheadPanels[a].transform.position = canvasPos;
		}
	}

	//
	//	Private functions
	//

	void LoadEnvironment(int index)
	{
		// Saved first so a failed load is still remembered. The previous map's Destroy is deferred
		// until the end of the frame.
		PlayerPrefs.SetInt(MAP_KEY, index);
		if (m_CurrentEnvironment != null)
		{
			GameObject.Destroy(m_CurrentEnvironment.gameObject);
		}

		// default
		if (index == 0)
		{
			m_DefaultEnvironment.SetActive(true);
			return;
		}

		m_DefaultEnvironment.SetActive(false);

		// instantiate the map, align it to the relative position and rotation
		GameObject prefab = TestEnvironment.LoadPrefab(m_Environments[index - 1].m_MapBundlePath, m_Environments[index - 1].m_MapPrefabName);
		// A failed load falls back to the default environment.
		if (prefab == null)
		{
			m_DefaultEnvironment.SetActive(true);
			return;
		}
		m_CurrentEnvironment = GameObject.Instantiate(prefab).GetComponent<RailManager>();
		// Disabling the RailManager stops its per-frame callbacks; the map is only aligned below.
		m_CurrentEnvironment.enabled = false;

		// align the environment
		Transform relativePos = m_CurrentEnvironment.m_PlayerRail.GetSegments()[0].mWaypoints[0].transform;

		// Rotation is set before position, so relativePos.position read next already reflects the
		// new rotation. A waypoint yawed 90 degrees under a default yawed 0 gives the map root a
		// yaw of -90.
		m_CurrentEnvironment.transform.rotation =  m_DefaultEnvironment.transform.rotation * Quaternion.Inverse(relativePos.rotation);
		m_CurrentEnvironment.transform.position = m_DefaultEnvironment.transform.position - relativePos.position;
	}

	// Updates character formation
	void UpdateCharacterPositions()
	{
		// Camera offsets are stored relative to the player parent and are converted to world space
		// before the transition.
		CameraOrientation2 camera = m_RailMovementSettings.FindCameraOrientation(m_MapID, m_BossToggle.isOn);
		Vector3 cameraPos = m_PlayerCharacterParent.transform.localToWorldMatrix.MultiplyPoint(camera.m_CameraPositionOffset);
		Vector3 cameraLookPos = m_PlayerCharacterParent.transform.localToWorldMatrix.MultiplyPoint(camera.m_CameraLookPointOffset);

		CameraMovementController.Instance().StartTransition(new Core.SimpleTransform(cameraPos, Quaternion.LookRotation(cameraLookPos - cameraPos, Vector3.up)), 0f, null);
		CameraMovementController.Get().BlendFOV(camera.m_FieldOfView, 0f, false, null);

		// Placement indices count down from the active count minus one. For allies in slots 0, 1,
		// 2 that gives placements 2, 1, 0, and each SetAsFirstSibling leaves the last one placed
		// first among siblings.
		if (m_ActiveAllyTesterCount > 0)
		{
			Formation2 f = m_RailMovementSettings.FindFormation(m_MapID, true, m_BossToggle.isOn, m_ActiveAllyTesterCount);
			int placementIndex = m_ActiveAllyTesterCount - 1;   // reverse order allows depth toward the front

			for (int a = 0; a < GetAllyCount(); a++)
			{
				if (m_Testers[a] == null)
				{
					continue;
				}

				// With 3 active allies and a 2-placement formation, slot 0 gets index 2 and is
				// moved to y 100 with an error, while slots 1 and 2 take placements 1 and 0.
				if (placementIndex >= f.GetPlacementCount())
				{
					// move it out of the way
					m_Testers[a].m_ActiveCharacter.transform.position = new Vector3(0, 100, 0);
					Debug.LogError("ActionTestManager.UpdateCharacterPositions: Cannot fit " + m_Testers[a].m_CharacterPrefab.name + " into the formation " + f.name + " as it only supports " + f.GetPlacementCount() + " placements.");
					--placementIndex;
					continue;
				}

				LocalTransform t = f.GetPlacement(placementIndex);
				m_Testers[a].m_ActiveCharacter.transform.localPosition = t.mPosition;
				m_Testers[a].m_ActiveCharacter.transform.localRotation = t.mRotation;
				m_Testers[a].m_ActiveCharacter.transform.SetAsFirstSibling();
				--placementIndex;
			}
		}

		// Same placement as allies, over the opponent slots from GetAllyCount() to the end.
		if (m_ActiveOpponentTesterCount > 0)
		{
			Formation2 f = m_RailMovementSettings.FindFormation(m_MapID, false, m_BossToggle.isOn, m_ActiveOpponentTesterCount);
			int placementIndex = m_ActiveOpponentTesterCount - 1;   // reverse order allows depth toward the front

			for (int a = GetAllyCount(); a < m_Testers.Length; a++)
			{
				if (m_Testers[a] == null)
				{
					continue;
				}

				if (placementIndex >= f.GetPlacementCount())
				{
					// move it out of the way
					m_Testers[a].m_ActiveCharacter.transform.position = new Vector3(0, 100, 0);
					Debug.LogError("ActionTestManager.UpdateCharacterPositions: Cannot fit " + m_Testers[a].m_CharacterPrefab.name + " into the formation " + f.name + " as it only supports " + f.GetPlacementCount() + " placements.");
					--placementIndex;
					continue;
				}

				LocalTransform t = f.GetPlacement(placementIndex);
				m_Testers[a].m_ActiveCharacter.transform.localPosition = t.mPosition;
				m_Testers[a].m_ActiveCharacter.transform.localRotation = t.mRotation;
				m_Testers[a].m_ActiveCharacter.transform.SetAsFirstSibling();
				--placementIndex;
			}
		}
	}

	/// <summary>
	/// Does nothing for an empty slot or a character without an Animator.
	/// </summary>
	void GetHit(int index)
	{
		if (m_Testers[index] == null)
		{
			return;
		}

		Animator animator = m_Testers[index].m_ActiveCharacter.GetComponentInChildren<Animator>();
		if (animator == null)
		{
			return;
		}
		animator.SetTrigger(BattleChar.ANIMATOR_TRIGGER_GETHIT);
	}

	/// <summary>
	/// The button label shows the next action. Nothing happens without a BattleChar that has an
	/// animator, or without a label Text.
	/// </summary>
	void SetDeath(int index)
	{
		if (m_Testers[index] == null)
		{
			return;
		}

		BattleChar battleChar = m_Testers[index].m_ActiveCharacter.GetComponentInChildren<BattleChar>();
		DeathEffects2 deathEffect = m_Testers[index].m_ActiveCharacter.GetComponentInChildren<DeathEffects2>();
		Text buttonText = m_DeathButtons[index].GetComponentInChildren<Text>();
		if (battleChar == null || battleChar.GetAnimator() == null || buttonText == null)
		{
			return;
		}

		// The search includes inactive children. It is checked before DeathEffects2, so this
		// handler wins when both are present.
		KoschaDeathHandler kosha = m_Testers[index].m_ActiveCharacter.GetComponentInChildren<KoschaDeathHandler>(true);
		if (kosha != null)
		{
			// A dead second stage is undone. Otherwise death is applied again, and the label reads
			// "revive" only if IsDead already reported true before this press.
			if (kosha.m_SecondStageAnimator.GetBool(BattleChar.ANIMATOR_BOOL_DEAD))
			{
				kosha.UndoDeath();
				buttonText.text = "kill";
			}
			else
			{
				if (kosha.IsDead())
				{
					buttonText.text = "revive";
				}
				else
				{
					buttonText.text = "kill";
				}
				
				battleChar.SetAnimatorDead(true);
				battleChar.TriggerAnimatorHit();
			}
		}
		else if (deathEffect != null)
		{
			// undo the death
			if (deathEffect.IsDead())
			{
				deathEffect.UndoDeath();
				buttonText.text = "kill";
			}
			else
			{
				buttonText.text = "revive";
				battleChar.SetAnimatorDead(true);
				// On a character with neither handler, nothing happens.
				battleChar.TriggerAnimatorHit();	// allows the animator to flush, setting it immediately does not appear to work
			}
		}
	}


	/// <summary>
	/// Colors: green for main, red for recipient, yellow when one slot is both.
	/// </summary>
	void SelectRecipientTester(bool selected, int testerIndex)
	{
		if (selected)
		{
			m_RecipientTesterIndex = testerIndex;
			Graphic g = m_CharacterDropdowns[testerIndex].targetGraphic;
			g.color = (m_RecipientTesterIndex == m_MainTesterIndex)? Color.yellow: Color.red;

			PlayerPrefs.SetInt(RECIPIENT_TESTER_KEY, testerIndex);
		}
		else
		{
			if (testerIndex == m_MainTesterIndex)
			{
				m_CharacterDropdowns[testerIndex].targetGraphic.color = Color.green;
			}
			else
			{
				m_CharacterDropdowns[testerIndex].targetGraphic.color = Color.white;
			}
		}
	}

	/// <summary>
	/// Runs SetupTriggers in both branches. A main slot with no character passes -1 to
	/// SetupSkillButtons, which labels every button "No Skill".
	/// </summary>
	void SelectMainTester(bool selected, int testerIndex)
	{
		if (selected)
		{
			m_MainTesterIndex = testerIndex;
			m_CharacterDropdowns[testerIndex].targetGraphic.color = (m_MainTesterIndex == m_RecipientTesterIndex) ? Color.yellow : Color.green;
			SetupSkillButtons(m_CharacterDropdowns[testerIndex].value - 1);

			PlayerPrefs.SetInt(MAIN_TESTER_KEY, testerIndex);
			
			if (m_Testers[testerIndex] != null && m_Testers[testerIndex].m_ActiveCharacter != null)
			{
				m_Testers[testerIndex].m_ActiveCharacter.GetComponentInChildren<Animator>().SetTrigger("select");
			}
		}
		else
		{
			if (m_Testers[testerIndex] != null && m_Testers[testerIndex].m_ActiveCharacter != null)
			{
				m_Testers[testerIndex].m_ActiveCharacter.GetComponentInChildren<Animator>().SetTrigger("passiveGetHit");
			}
			if (testerIndex == m_RecipientTesterIndex)
			{
				m_CharacterDropdowns[testerIndex].targetGraphic.color = Color.red;
			}
			else
			{
				m_CharacterDropdowns[testerIndex].targetGraphic.color = Color.white;
			}
		}
		SetupTriggers();
	}

	/// <summary>
	/// Switching is refused mid-action because the action references the current instances.
	/// </summary>
	void SwitchCharacters(int testerIndex, int characterIndex)
	{
		if (m_CurrentAction != null)
		{
			Debug.LogError("ActionTester.SwitchCharacters: Cannot switch characters mid action.");
			return;
		}

		// clean up
		if (m_Testers[testerIndex] != null)
		{
			// Count updates follow the slot's half, keeping the formation counts equal to the
			// non-null slots on each side.
			if (testerIndex < GetAllyCount())
			{
				m_ActiveAllyTesterCount--;
			}
			else
			{
				m_ActiveOpponentTesterCount--;
			}

			GameObject.Destroy(m_Testers[testerIndex].m_ActiveCharacter);
			m_Testers[testerIndex] = null;
		}
		// Loop and prefab are cleared so Update does not respawn a skill that belongs to the old
		// character.
		m_LoopToggle.isOn = false;
		m_CurrentActionPrefab = null;

		// The raw dropdown value is saved before the -1 shift, matching what Start restores.
		PlayerPrefs.SetInt(CHAR_KEY + testerIndex, characterIndex);

		// none selected, "No Character"
		characterIndex = characterIndex - 1;
		if (characterIndex < 0)
		{
			UpdateCharacterPositions();
			return;
		}

		m_Testers[testerIndex] = m_Characters[characterIndex].Clone();
		m_Testers[testerIndex].m_ActiveCharacter = GameObject.Instantiate(m_Characters[characterIndex].m_CharacterPrefab);

		if (testerIndex < GetAllyCount())
		{
			m_ActiveAllyTesterCount++;
			m_Testers[testerIndex].m_ActiveCharacter.transform.SetParent(m_PlayerCharacterParent);
		}
		else
		{
			m_ActiveOpponentTesterCount++;
			m_Testers[testerIndex].m_ActiveCharacter.transform.SetParent(m_OpponentCharacterParent);
			// Opponents are flipped after being parented under the opponent side.
			m_Testers[testerIndex].m_ActiveCharacter.GetComponent<BattleChar>().flip();
		}

		// if this is the main tester, then update the triggers and skills
		if (testerIndex == m_MainTesterIndex)
		{
			m_Testers[testerIndex].m_ActiveCharacter.GetComponentInChildren<Animator>().SetTrigger("select");
			SetupTriggers();
			SetupSkillButtons(characterIndex);
		}
		// Always re-placed, because the active count on one side changed.
		UpdateCharacterPositions();
	}

	void SetupTriggers()
	{
		// populate our triggers
		if (m_Testers[m_MainTesterIndex] == null)
		{
			return;
		}

		int count = m_TriggerSection.childCount;
		// Destroy is deferred until the end of the frame, so children are counted once and each
		// index still refers to its original child. The old buttons stay in the hierarchy until then.
		for (int a = 0; a < count; a++)
		{
			GameObject.Destroy(m_TriggerSection.GetChild(a).gameObject);
		}
		Animator animator = m_Testers[m_MainTesterIndex].m_ActiveCharacter.GetComponentInChildren<Animator>();
		// Only Trigger parameters get buttons, laid left to right at one button width each. Three
		// triggers with an 80-wide template sit at x 0, 80, 160, and the section grows to 240.
		int trueCount = 0;
		for (int a = 0; a < animator.parameters.Length; a++)
		{
			if (animator.parameters[a].type == AnimatorControllerParameterType.Trigger)
			{
				Button button = GameObject.Instantiate(m_TriggerButtonDefault);
				button.gameObject.SetActive(true);
				int index = a;
				// The closure captures the animator and index, so the name is read at click time.
				button.onClick.AddListener(() => { PlayTrigger(animator.parameters[index].name); });
				button.GetComponentInChildren<Text>().text = animator.parameters[index].name;

				RectTransform t = button.GetComponent<RectTransform>();
				t.SetParent(m_TriggerSection, false);
				t.anchoredPosition = new Vector3(trueCount * t.sizeDelta.x, 0);
				trueCount++;
				m_TriggerSection.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, m_TriggerButtonDefault.GetComponent<RectTransform>().sizeDelta.x * trueCount);
			}
		}
	}

	/// <summary>
	/// Old listeners are removed first so a button never plays the previous character's skill. With
	/// 2 prefabs and 4 buttons, buttons 2 and 3 read "No Skill". A null entry logs an error and
	/// keeps its old text with no listener.
	/// </summary>
	void SetupSkillButtons(int characterIndex)
	{
		for (int a = 0; a < m_SkillButtons.Length; a++)
		{
			Text t = m_SkillButtons[a].GetComponentInChildren<Text>();
			m_SkillButtons[a].onClick.RemoveAllListeners();

			if (characterIndex >= 0 && a < m_Characters[characterIndex].m_ActionPrefabs.Length)
			{
				if (m_Characters[characterIndex].m_ActionPrefabs[a] != null)
				{
					ActionController action = m_Characters[characterIndex].m_ActionPrefabs[a];

					m_SkillButtons[a].onClick.AddListener(() =>
					{
						PlaySkill(action);
					});

					t.text = action.name;
				}
				else
				{
					Debug.LogError("Character has " + m_Characters[characterIndex].m_ActionPrefabs.Length + " ActionPrefabs, but one of it is null (" + a + ")");
				}
				
			}
			else
			{
				t.text = "No Skill";
			}
		}
	}

	/// <summary>
	/// Looks up the current main tester's animator at call time; SetupTriggers rebuilds the buttons
	/// whenever the main tester changes.
	/// </summary>
	void PlayTrigger(string name)
	{
		if (m_Testers[m_MainTesterIndex] == null)
		{
			return;
		}
		Animator animator = m_Testers[m_MainTesterIndex].m_ActiveCharacter.GetComponentInChildren<Animator>();
		animator.SetTrigger(name);
	}

	void PlayStatus(int statusIndex)
	{
		if (m_Testers[m_MainTesterIndex] == null)
		{
			return;
		}

		// Value 0 removes only FX lying within EPSILON of the tester's position, so FX that have
		// moved stay. It then ends the last stored effect ID. Destroy is deferred, so child
		// indices stay valid during the loop.
		if (statusIndex == 0)
		{
			for (int a = 0; a < m_StatusParent.childCount; a++)
			{
				if (Vector3.Distance(m_Testers[m_MainTesterIndex].m_ActiveCharacter.transform.position, m_StatusParent.GetChild(a).position) < Core.Util.EPSILON)
				{
					GameObject.Destroy(m_StatusParent.GetChild(a).gameObject);
				}
			}
			StatusEffects.EndEffect(m_Testers[m_MainTesterIndex].m_ActiveCharacter, m_StatusIDs[m_MainTesterIndex]);
			return;
		}

		// apply effect
		statusIndex = statusIndex - 1;
		// Only the most recent ApplyEffect ID is kept per tester. A status without a material
		// leaves the earlier ID in place.
		if (m_Statuses[statusIndex].m_Material != null)
		{
			m_StatusIDs[m_MainTesterIndex] = StatusEffects.ApplyEffect(m_Testers[m_MainTesterIndex].m_ActiveCharacter, m_Statuses[statusIndex].m_Material);
		}

		for (int a = 0; a < m_Statuses[statusIndex].m_FXPrefabs.Length; a++)
		{
			if (m_Statuses[statusIndex].m_FXPrefabs[a] == null)
			{
				continue;
			}

			// FX spawn at the tester's pose. SetParent keeps world position by default, which the
			// distance check in the end branch depends on.
			GameObject fx = GameObject.Instantiate(m_Statuses[statusIndex].m_FXPrefabs[a], m_Testers[m_MainTesterIndex].m_ActiveCharacter.transform.position, m_Testers[m_MainTesterIndex].m_ActiveCharacter.transform.rotation);
			fx.transform.SetParent(m_StatusParent);
		}
	}

	void PulseStatus()
	{
		if (m_Testers[m_MainTesterIndex] == null)
		{
			return;
		}

		StatusEffects.PulseEffect(m_Testers[m_MainTesterIndex].m_ActiveCharacter, m_StatusIDs[m_MainTesterIndex]);
	}

	/// <summary>
	/// The prefab is recorded before the guards, so with looping on Update keeps retrying until
	/// both slots are filled and nothing is running. Main and recipient may be the same slot.
	/// </summary>
	void PlaySkill(ActionController actionPrefab)
	{
		m_CurrentActionPrefab = actionPrefab;

		if (m_CurrentAction != null)
		{
			return;
		}

		if (m_Testers[m_MainTesterIndex] == null || m_Testers[m_RecipientTesterIndex] == null)
		{
			return;
		}

		m_CurrentAction = GameObject.Instantiate(actionPrefab);
		m_CurrentAction.character = m_Testers[m_MainTesterIndex].m_ActiveCharacter;
		m_CurrentAction.transform.SetParent(m_ControllerParent);
		AddTargetsToCurrentAction();

		// add in any overrides
		ActionController parent = m_CurrentAction;
		// Walks slots in index order. Each selected override attaches to parent, but only an
		// AdditionalAttackOverride moves parent down to its own controller to allow another. Any
		// other override ends the chain after one. setAC always receives the root action.
		if (m_OverrideToggle.isOn)
		{
			for (int a = 0; a < m_Testers.Length; a++)
			{
				if (m_OverrideTesterSelector[a].isOn == false || m_Testers[a] == null || m_Testers[a].m_OverridePrefab == null)
				{
					continue;
				}

				parent.acOverride = GameObject.Instantiate(m_Testers[a].m_OverridePrefab);
				parent.acOverride.transform.SetParent(m_ControllerParent);
				
				parent.acOverride.setAC(m_CurrentAction);
				parent.acOverride.character = m_Testers[a].m_ActiveCharacter;

				// setup targets
				// ignore DotActionController
				if (parent.acOverride.overrideActionController != null)
				{
					parent.acOverride.overrideActionController.targetChars = parent.targetChars;
				}

				// can only add more overrides if it is addition attack override
				if (parent.acOverride is AdditionalAttackOverride)
				{
					parent = (parent.acOverride as AdditionalAttackOverride).overrideActionController;
					if (parent == null)
					{
						break;
					}
				}
				else
				{
					break;
				}
			}
		}

		// With auto start off, the instance is left inactive after setup.
		m_CurrentAction.gameObject.SetActive(m_AutoStartToggle.isOn);
	}

	void AddTargetsToCurrentAction()
	{
		// Projectile and get-hit counts are compared only as a warning; setup continues either
		// way.
		if (m_CurrentAction.projectileSettings.Length > 0 && m_CurrentAction.addons.getHitAddons.Length != m_CurrentAction.projectileSettings.Length)
		{
			Debug.LogWarning("ActionTestManager.AddTargetsToCurrentAction: The number of hits does not equal the number of projectiles. This is not wrong but it's weird.");
		}

		// ignore duplicates
		m_CurrentAction.targetChars.Clear();

		// add main recipient
		m_CurrentAction.targetChars.Add(m_Testers[m_RecipientTesterIndex].m_ActiveCharacter);

		// The recipient is target 0. For grouped or random-projectile skills, every other filled
		// slot on the recipient's side is added too, which can include the main tester.
		if (m_CurrentAction.actionSetup.individualTargetActions == false || m_CurrentAction.actionSetup.multipleRandomProjectileTargets == true)
		{
			// The rest are "friendly" characters, just add them all in for testing.
			// If it is an enemy-type skill I'll let the game designer to set teams accordingly.
			if (m_RecipientTesterIndex < GetAllyCount())
			{
				// friendly is player
				for (int a = 0; a < GetAllyCount(); a++)
				{
					if (a != m_RecipientTesterIndex && m_Testers[a] != null && m_Testers[a].m_ActiveCharacter != null)
					{
						m_CurrentAction.targetChars.Add(m_Testers[a].m_ActiveCharacter);
					}
				}
			}
			else
			{
				// friendly is enemy
				for (int a = 0; a < m_Testers.Length - GetAllyCount(); a++)
				{
					int index = a + GetAllyCount();
					if (index != m_RecipientTesterIndex && m_Testers[index] != null && m_Testers[index].m_ActiveCharacter != null)
					{
						m_CurrentAction.targetChars.Add(m_Testers[index].m_ActiveCharacter);
					}
				}
			}
		}

		// randomize projectiles
		if (m_CurrentAction.actionSetup.multipleRandomProjectileTargets)
		{
			// normally we want the first projectile to be the targeted one
			m_CurrentAction.projectileSettings[0].targetIndex = 0;
			for (int a = 1; a < m_CurrentAction.projectileSettings.Length; a++)
			{
				m_CurrentAction.projectileSettings[a].targetIndex = UnityEngine.Random.Range(0, m_CurrentAction.targetChars.Count);
			}
		}
	}

	void ChangeVolume(float value)
	{
		// The raw value is saved before clamping: typing 1.5 stores 1.5 but applies 1, and the
		// next start clamps it again.
		PlayerPrefs.SetFloat(VOLUME_KEY, value);
		value = Mathf.Clamp01(value);

		m_Volume.text = value.ToString();
		m_VolumeBar.value = value;
		Camera.main.GetComponent<AudioSource>().volume = value;
	}

	int GetAllyCount()
	{
		// Allies fill the first half, rounded up: 4 testers give 2, 5 give 3, and 0 give 0.
		return Mathf.CeilToInt(m_Testers.Length / 2f);
	}
}
