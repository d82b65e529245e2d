using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using System.Linq;

public class submenu_sideQuestTeamSelect : SubMenu 
{
	public static readonly int INVALID_ID = -1;
	public static readonly int MIN_UNITS = 1;
	public static readonly int MAX_UNITS = 6;
	public static readonly int MAX_SELECTABLE_UNITS = 6;
	
	// this array holds the UserCharacter record IDs for the characters in the player's party
	// -1 indicates an open slot (represents a null in the array)
	public int[] m_SelectedUnits = new int[MAX_SELECTABLE_UNITS];
	
	public Button m_StartGameButton;
	
	public SimpleCharacterPortrait m_DraggableUnitTile;	// the portrait that gets created when S2 start dragging
	[SerializeField] private ScrollBox2 m_ScrollBox;
	public MapHeroPanel m_UnitPanelPrefab;				// the prefab to be reused for each character row
	public MapHeroPanel[] m_PlayerUnits;	// these map heros panel for the S1 selection

	public Image m_LeftEdgeGradient;
	public Image m_RightEdgeGradient;

	public Text m_PowerText;
	public Text m_SuccessRateText;
	public Gradient successGradient;

	public Text m_StoryText;
	public Text m_QuestTitleText;
	public GameObject m_Background;

	public TooltipButton storyInfoButton;
	
	private MapHeroPanel[] m_HeroPanels = new MapHeroPanel[0];
	private List<MapHeroPanelData> m_HeroPanelData = new List<MapHeroPanelData>();
	private bool m_Init = false;
	private bool m_Dragging;
	private int m_SelectedUnitCount;
	private int m_TutorialUnitID;
	
	// dragning
	private int m_DraggingUnitIndex = -1;
	private bool m_InTouch;
	private int m_TouchedWindowIndex;
	private bool tutorialLock;
	
	private Vector3 m_InitialTouchPosition = Vector3.zero;


	public Action<ServerObjects.UserSideQuest> fightButtonCb;
	private DB.SideQuestDB.SideQuest sideQuest;
	private ServerObjects.UserSideQuest currentQuest;
	private Func<ScrollBox2DataSource, bool> m_Filter;

	#region UI_Functions
	public MapHeroPanel[] GetHeroPanels()
	{
		return m_HeroPanels;
	}

	public bool IsInitialized()
	{
		return m_Init;
	}

	public void ButtonClearSlot(int slotIndex)
	{
		//  clear out the unit if the they are already loaded in the slot
		if (m_SelectedUnits[slotIndex] == INVALID_ID)
		{
			return;
		}

		int unitIndex = m_HeroPanelData.FindIndex(match => match.GetUnitID() == m_SelectedUnits[slotIndex]);
		if (unitIndex == -1)
		{
			Debug.LogError(string.Format("MapHeroPicker.ButtonClearSlot: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
			return;
		}

		// if the platform is for mobile, then we have two states, selected and pressed
		if (m_PlayerUnits[slotIndex].m_Selected.activeSelf == false && m_SelectedUnits[slotIndex] != INVALID_ID) // not even selected, so we should select it and end here
		{
			// unselect everything before selecting the current unit
			for (int ulIndex = 0; ulIndex < m_PlayerUnits.Length; ulIndex++)
			{
				m_PlayerUnits[ulIndex].Unselect();
			}	
			
			m_PlayerUnits[slotIndex].Select();
			return;
		}
		
		// clear out the unit if the they are already loaded in the slot
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
		RefreshSlot(slotIndex);
		m_SelectedUnits[slotIndex] = INVALID_ID;
		m_SelectedUnitCount--;

		// set it to invalid on the list so that the forced init can be called
		m_Init = false;
		
		MapHeroPanelData enhanceEquip = null;
		// The scroll list entry flagged here is the hero that was held in the slot.
		enhanceEquip = m_HeroPanelData[unitIndex];
		
		if (enhanceEquip != null)
		{
			enhanceEquip.SetSelected(false);
			ApplyFilter();
		}
		
		UpdateCount();
		
		m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0;

		int powerTotal = 0;
		m_SelectedUnitCount = 0;
		// Update power number
		for (int i = 0; i < m_SelectedUnits.Length; i++)
		{
			if (m_SelectedUnits[i] != INVALID_ID)
			{
				int heroPower = Mathf.RoundToInt(BlitzHelper.currentUser.units[m_SelectedUnits[i]].displayPower);
				powerTotal += heroPower;
				m_SelectedUnitCount++;
			}
		}
					
		m_PowerText.text = powerTotal.ToString();

		float questPower = DB.SideQuestDB.GetSideQuestById(currentQuest.sideQuestID).power;
		
		// This is the same success formula as in LoadUnit. For example, 450 against 600 shows 75%.
		float percentage = Mathf.Min(100f, (((float)powerTotal / questPower) * 100));
		int success = (int)percentage;
		m_SuccessRateText.text = success.ToString() + "%";
		m_SuccessRateText.color = successGradient.Evaluate(((float)powerTotal / questPower));
	}

	void UnLoadUnit(int unitIndex, int selectionIndex, int unitId)
	{
		m_SelectedUnits[selectionIndex] = INVALID_ID;
		m_SelectedUnitCount = m_SelectedUnits.Count(id => id != INVALID_ID);
		Character character = BlitzHelper.currentUser.units[unitId];
		m_HeroPanelData[unitIndex].SetSelected(false);
		ApplyFilter();
		UpdateCount();
	}

	void UpdateCount()
	{
		// Any overscroll left after the list shrinks is clamped back into 0..1.
		m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);
		bool enableStartButton = m_SelectedUnitCount >= MIN_UNITS;
		// At least MIN_UNITS heroes are needed, and the required characters must be present,
		// before the start button turns on.
		enableStartButton &= menu_SideQuests.HasRequiredCharactersForTeamSelect(currentQuest);

		m_StartGameButton.enabled = enableStartButton;
		if (!IntroTutorialManager.isTutorial)
			m_StartGameButton.GetComponent<UIDesaturater>().SetGreyscaled(!enableStartButton);
	}

	void OnWindowDrag(int slotIndex)
	{
		// While the tutorial lock is on, only slot 0 can be dragged.
		if (tutorialLock == true && slotIndex != 0)
		{
			return;
		}
		
		//  unload the unit if they are already loaded in the slot
		if (m_SelectedUnits[slotIndex] == INVALID_ID)
		{
			return;
		}
		
		int unitIndex = m_HeroPanelData.FindIndex(match => match.GetUnitID() == m_SelectedUnits[slotIndex]);
		if (unitIndex == -1)
		{
			Debug.LogError(string.Format("MapHeroPicker.OnWindowDrag: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", m_SelectedUnits[slotIndex]));
			return;
		}
		
		// we have a valid unit index..drag them out and show their character
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
		int unitID = m_SelectedUnits[slotIndex];
		m_PlayerUnits[slotIndex].Select();
		m_PlayerUnits[slotIndex].InvalidateCharacter();
		// The slot is cleared and the hero returned to the list first. UnitDragStartEvent then
		// marks the hero selected again, so they stay hidden from the list while being dragged.
		ButtonClearSlot(slotIndex);
		UnLoadUnit(unitIndex, slotIndex, unitID);

		var character = BlitzHelper.currentUser.units[unitID];
		UnitDragStartEvent(character, unitIndex);
	}

	void UnitDragStartEvent(Character character, int unitIndex)
	{
		// Marking the hero selected makes the filter hide them from the list during the drag.
		// Scrolling is disabled so the drag does not also scroll the list.
		m_HeroPanelData[unitIndex].SetSelected(true);
		ApplyFilter();
		m_ScrollBox.scrollRect.enabled = false;
		m_DraggableUnitTile.InitializeStaticCharacter(character, string.Empty);
		ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject);
		m_DraggingUnitIndex = unitIndex;
		Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
		Update(); // manually update the position so there is no frame lag
	}

	void UnitHoldEvent(Character character, int unitIndex)
	{
		if (character != null)
			VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, menu => menu.Setup(character, false));
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		m_PowerText.text = "0";
		m_Background.SetActive( false );
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		m_Background.SetActive( true );
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0)) // detect clicking a window
		{
			for (int i = 0; i < m_PlayerUnits.Length; i++)
			{
				if (Core.Util.ScreenRectForRectTransform(m_PlayerUnits[i].transform as RectTransform, null).Contains(Input.mousePosition))
				{
					m_InTouch = true;
					m_TouchedWindowIndex = i;
					
					m_InitialTouchPosition = Input.mousePosition;
					break;
				}
			}
		}
		
		if (m_InTouch)
		{
			if (Input.GetMouseButton(0) == false)
			{
				m_InTouch = false;
			}
			else if (Vector3.Distance(Input.mousePosition, m_InitialTouchPosition) > Screen.width * 0.01f || 
			         !Core.Util.ScreenRectForRectTransform(m_PlayerUnits[m_TouchedWindowIndex].transform as RectTransform, null).Contains(Input.mousePosition))
			{
				if (m_PlayerUnits[m_TouchedWindowIndex].isLocked == false)
				{
					OnWindowDrag(m_TouchedWindowIndex);
				}
			}
		}
		
		if (m_DraggingUnitIndex >= 0)
		{
			// Mouse position is in screen pixels. Dividing by the canvas scale converts it to
			// canvas units for anchoredPosition.
			m_DraggableUnitTile.GetRectTransform().anchoredPosition = Input.mousePosition / Core.Util.GetCanvasScale(m_DraggableUnitTile.GetRectTransform());
			// Releasing the button ends the drag even if no drop event came through the UI.
			if (!Input.GetMouseButton(0))
			{
				// simulate an event as if a normal drag event was triggered
				UnitDroppedEvent();
			}
			
			m_Dragging = true;
			for (var i = 0; i < m_PlayerUnits.Length; i++)
			{
				m_PlayerUnits[i].Unselect();
				m_PlayerUnits[i].SetDragging(m_Dragging);
			}
		}
		else
		{
			m_Dragging = false;
			for (var i = 0; i < m_PlayerUnits.Length; i++)
			{
				m_PlayerUnits[i].SetDragging(m_Dragging);
			}
		}
		
		
		if (m_ScrollBox.scrollRect != null)
		{
			// When all of the content fits inside the viewport, neither edge gradient is shown.
			if (m_ScrollBox.scrollRect.viewport.rect.width > m_ScrollBox.scrollRect.content.rect.width)
			{
				m_LeftEdgeGradient.gameObject.SetActive(false);
				m_RightEdgeGradient.gameObject.SetActive(false);
			}
			else
			{
				// Each edge gradient shows only while there is more content to scroll toward that
				// side. The epsilon stops it flickering at the ends.
				m_LeftEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x > Core.Util.SUPER_LOW_PRECISION_EPSILON);
				m_RightEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x < 1 - Core.Util.SUPER_LOW_PRECISION_EPSILON);
			}
		}
	}

	void UnitDroppedEvent()
	{
		// FindIndex returns -1 when the pointer is over no slot, which equals INVALID_ID, so a
		// miss skips the requirement checks and falls through to the return-to-list branch.
		int selectionIndex = Array.FindIndex(m_PlayerUnits, x => Core.Util.ScreenRectForRectTransform(x.transform as RectTransform, null).Contains(Input.mousePosition));

		if (selectionIndex != INVALID_ID)
		{
			if (m_PlayerUnits[selectionIndex].requirement != null) // reqs here
			{
				int requiredClass = m_PlayerUnits[selectionIndex].m_ClassID;

                if (m_PlayerUnits[selectionIndex].requirement.type == "affinity") // required affinity 
				{
					Character tempHero = null;
					// Affinity is read from the user's unit record by ID. If the ID is not found,
					// tempHero stays null and the drop is allowed.
					BlitzHelper.currentUser.units.TryGetValue(m_HeroPanelData[m_DraggingUnitIndex].GetUnitID(), out tempHero);
					if (tempHero != null && tempHero.affinity != m_PlayerUnits[selectionIndex].requirement.valueAsString)
						selectionIndex = -1;
			    }
				else if (requiredClass != 0 && m_HeroPanelData[m_DraggingUnitIndex].Character.classID != requiredClass) // required class, but wrong class used
				{
                	selectionIndex = -1;
			    }
			}

			// Slots past the quest's heroCount are hidden but still hit-tested, so drops on them
			// are rejected here.
			if (selectionIndex >= sideQuest.heroCount) // if selection index is more than size of allowed heroes, no drop
				selectionIndex = -1;
		}

		if (selectionIndex >= 0) 
		{
			// set up the target slot. CASE: if the unit loaded has already been loaded but is in a different slot.
			if (m_SelectedUnits[selectionIndex] != INVALID_ID)
			{
				int unitIndex = m_HeroPanelData.FindIndex(match => match.GetUnitID() == m_SelectedUnits[selectionIndex]);
				if (unitIndex == -1)
				{
					Debug.LogError(string.Format("MapHeroPicker.UnitDroppedEvent: Cannot find index of map hero panel with id {0}.", m_SelectedUnits[selectionIndex]));
					return;
				}
				
				UnLoadUnit(unitIndex, selectionIndex, m_SelectedUnits[selectionIndex]);
			}
			
			LoadUnit(m_DraggingUnitIndex, selectionIndex, m_HeroPanelData[m_DraggingUnitIndex].GetUnitID());
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
		}
		else 
		{
			m_HeroPanelData[m_DraggingUnitIndex].SetSelected(false);
			ApplyFilter();
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
		}
		
		ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, false);
		// Resetting the drag index to -1 stops Update from moving the tile or dropping again.
		m_DraggingUnitIndex = -1;
		UpdateUnitScrollRect();
	}

	void UpdateUnitScrollRect()
	{
		// This re-enables the scrolling that was turned off when the drag started, and clamps any
		// overscroll.
		m_ScrollBox.scrollRect.enabled = true; 
		m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);
	}
	
	void LoadUnit(int unitIndex, int selectionIndex, int unitId)
	{
		m_SelectedUnits[selectionIndex] = unitId;
		m_SelectedUnitCount = 0;
		
		int powerTotal = 0;
		for (int i = 0; i < m_SelectedUnits.Length; i++)
		{
			// All slots are redrawn and the power is summed again from scratch. Slot IDs missing
			// from the user's units are skipped.
			if (m_SelectedUnits[i] != INVALID_ID && BlitzHelper.currentUser.units.ContainsKey(m_SelectedUnits[i]))
			{
				int heroPower = Mathf.RoundToInt(BlitzHelper.currentUser.units[m_SelectedUnits[i]].displayPower);
				m_PlayerUnits[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
				m_PlayerUnits[i].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
				m_PlayerUnits[i].AdvancedSetUp(i, BlitzHelper.currentUser.units[m_SelectedUnits[i]], null, null, OnUnitHold);
				m_PlayerUnits[i].m_HeroPower.transform.parent.gameObject.SetActive(true);
				m_PlayerUnits[i].Unselect();
				m_PlayerUnits[i].m_HeroPower.text = heroPower.ToString();
				powerTotal += heroPower;
				m_SelectedUnitCount++;
			}
		}
					
		m_PowerText.text = powerTotal.ToString(); 

		float questPower = DB.SideQuestDB.GetSideQuestById(currentQuest.sideQuestID).power;
		// Success is team power over quest power as a percentage, capped at 100 and truncated. For
		// example, 450 against 600 gives 75%, and 900 against 600 gives 100%.
		float percentage = Mathf.Min(100f, (((float)powerTotal / questPower) * 100));

		int success = (int)percentage;
		m_SuccessRateText.text = success.ToString() + "%";
		// The colour uses the same ratio without the 100 cap.
		m_SuccessRateText.color = successGradient.Evaluate(((float)powerTotal / questPower));

		m_HeroPanelData[unitIndex].SetSelected(true);
		ApplyFilter();
		UpdateCount();
	}

	//since we are reusing the scroll box, we need to clear out the portraits before establishing new ones or they get duplicated.
	void ClearHeroPanels()
	{
		// this will force the initization portion of the start function to run
		m_Init = false;

		if (m_HeroPanelData == null)
			return;
		
		m_HeroPanelData.Clear();
		m_ScrollBox.Clear();
	}
	
	#endregion
	//This function sets the menu to its default state. It should only be called once so we don't generate new heroes every time we access the menu
	public void Initialize(ServerObjects.UserSideQuest selectedUserSideQuest) {
		m_Filter = ScrollBoxFilter;
		currentQuest = selectedUserSideQuest;
		
		for (int i = 0; i < m_SelectedUnits.Length; i++)
		{
			m_SelectedUnits[i] = INVALID_ID;
		}

		// The drag tile stays hidden until the first drag starts.
		m_DraggableUnitTile.gameObject.SetActive(false); //get rid of a (nearly) empty X that shows up when a character is dragged

		//get quest requirements (classes and element limits)
		sideQuest = DB.SideQuestDB.GetSideQuestById(selectedUserSideQuest.sideQuestID);

		if(sideQuest != null && sideQuest.reqs != null) {

			//sort Requirements by type
			sideQuest.reqs = sideQuest.reqs.OrderByDescending(x => x.type).ToList();
		}

		storyInfoButton.SetCustomTooltip("<color=#55FFEAFF>" + sideQuest.localizedName + "</color>", sideQuest.localizedDescription + " <color=#FFFF80FF>" + I2.Loc.ScriptLocalization.TXT_SCRIPTS_SideQuests_HeroesOnQuestsCantBeUsed + "</color>");

		//before grabbing description rect size, force the canvases to update
		Canvas.ForceUpdateCanvases();
		
		//trim down the description
		m_StoryText.text = StoryTextForString(sideQuest.localizedDescription);
		m_QuestTitleText.text = sideQuest.localizedName;

		m_SuccessRateText.color = successGradient.Evaluate(0f);

		m_SuccessRateText.text = "0%";
		m_PowerText.text = "0";

		//Add display the appropriate game objects
		for (int i = 0; i < m_PlayerUnits.Length; i++) {

			if (i < sideQuest.heroCount) {
				m_PlayerUnits[i].gameObject.SetActive(true);
				if (sideQuest.reqs != null && sideQuest.reqs.Count > 0 && i < sideQuest.reqs.Count) {
					SetCharacterSlot(sideQuest.reqs[i], i);
				}
				else {
					SetCharacterSlot(i);
				}
			}
			else {
				m_PlayerUnits[i].gameObject.SetActive(false);
			}


		}

		InitHeroes();
		Singleton<LoadingManager>.Instance.DisableInputBlocker();

		// InitHeroes sets m_Init to true. Resetting it here lets the next InitHeroes call rebuild
		// the list instead of returning early.
		m_Init = false; //only initialize after heroes have been created
	}

	///<summary>
	///Creates the inital pool of heroes to be displayed in the menu
	///</summary>
	public void InitHeroes() {
		if (m_Init)
		{
			return;
		}

		m_Init = true;
		ClearHeroPanels();

		// reset the lock
		for (int i = 0; i < m_PlayerUnits.Length; i++)
		{
			m_PlayerUnits[i].isLocked = false;
		}

		int unitIndex = 0;

        List<ServerObjects.UserSideQuest> sideQuests = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();
        // A hero counts as busy only on a quest with complete == 0 whose end timestamp is still in
        // the future. Null quests or null unit lists contribute nothing, and a null cache gives an
        // empty list.
        List<int> heroesInSideQuests = sideQuests?.SelectMany(x => x != null &&
                                                                    x.units != null &&
                                                                    x.complete == 0 &&
                                                                    ((x.endTS - DBTimeHelper.GetCurrentDBTimestamp()) > 0)
                                                                        ? x.units
                                                                        : new int[0]).ToList()
                                                  ?? new List<int>();

		//order characters by power level, greatest to lowest
        List<Character> availableHeroes = BlitzHelper.currentUser.units.Values.OrderBy(x => x.displayPower).ToList();

		m_HeroPanelData = new List<MapHeroPanelData>(availableHeroes.Count);

		// Create items for the scroll box
		for (int i = availableHeroes.Count - 1; i >= 0; --i) 
		{
			MapHeroPanelData data = new MapHeroPanelData(unitIndex, availableHeroes[i], ButtonUnitSelected, UnitDragStartEvent, UnitHoldEvent);
			data.SetupType = MapHeroPanelData.SetupFunction.Advanced;

            var sideQuestIndex = heroesInSideQuests.FindIndex(x => x == availableHeroes[i].unitID);
			if (sideQuestIndex > -1)
			{
                var heroID = heroesInSideQuests[sideQuestIndex];

                // The panel is tagged with the first ongoing cached quest whose units contain this
                // hero. That quest is not filtered by the completion and time rules above.
                ServerObjects.UserSideQuest userOngoingSideQuest = sideQuests.FirstOrDefault(x => x != null && x.units != null && x.units.Contains(heroID));
				if (userOngoingSideQuest != null)
				{
					data.SetSideQuest(userOngoingSideQuest);
				}
			}

            m_HeroPanelData.Add(data);
			unitIndex++;
		}

		ApplyFilter();
		
		m_ScrollBox.AddItems(m_HeroPanelData, m_UnitPanelPrefab.gameObject);
		
		// Each slot whose m_ClassID matches a listed hero's class gets that hero loaded through
		// the normal select path.
		for (int i = 0; i < m_PlayerUnits.Length; ++i) // for each slot, see if we need to load in the unit at that index
		{
			int index = m_HeroPanelData.FindIndex(match => match.Character.classID == m_PlayerUnits[i].m_ClassID);
			if (index != -1)
			{
				ButtonUnitSelected(m_HeroPanelData[index].Character, index);
			}
		}

		//lock classSlots
		for (int i = 0; i < m_PlayerUnits.Length; ++i) 
		{
			if(m_PlayerUnits[i].m_ClassID > 0)
			{
				m_PlayerUnits[i].isLocked = true;
		}
		}

		UpdateCount();

		m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0;
	}

	public void ButtonUnitSelected(Character character, int unitIndex)
	{
		int characterId = m_HeroPanelData[unitIndex].GetUnitID();

		// an existing unit was selected..either deploy into hangar or lobby

		// CASE: if the unit loaded has already been loaded into a slot
		for (int i = 0; i < m_SelectedUnits.Length; ++i)
		{
			// Selecting a hero who is already in a slot toggles them out of it.
			if (m_SelectedUnits[i] == characterId)
			{
				UnLoadUnit(unitIndex, i, characterId);
				Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
				UpdateUnitScrollRect();
				return;
			}
		}
		
		// CASE: if the unit loaded has not been loaded in yet. It contains a reference to an available unit id
		// find next available slot
		bool success = true;
		// Only the first empty slot inside heroCount is tried. If the hero fails that slot's
		// requirement, nothing is loaded and the method returns without trying later slots.
		for (int i = 0; i < m_SelectedUnits.Length && i < sideQuest.heroCount; i++) //Make sure i doesn't go out of bounds
		{
			if (m_SelectedUnits[i] == INVALID_ID) // INVALID_ID is when the loadout can take a unit
			{
				// requirements check here

				if (m_PlayerUnits[i].requirement != null) // reqs here
				{
					int requiredClass = m_PlayerUnits[i].m_ClassID;

					if (m_PlayerUnits[i].requirement.type == "affinity") // required affinity 
					{
						Character tempHero = null;
						BlitzHelper.currentUser.units.TryGetValue(characterId, out tempHero);
						if (tempHero != null && tempHero.affinity != m_PlayerUnits[i].requirement.valueAsString)
							success = false;
					}
					else if (requiredClass != 0 && m_HeroPanelData[unitIndex].Character.classID != requiredClass) // required class, but wrong class used
					{
						success = false;
					}
				}

				if (success) // load them into current loadout
				{
					LoadUnit(unitIndex, i, characterId);
					Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
					Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
					UpdateUnitScrollRect();
				}

				return; // we found the first empty field and tried to add them in
			}
		}
	}

	public void ButtonAutoTeam()
	{
		if (currentQuest == null)
		{
			return;
		}

		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);

        // Determine the number of heroes that can be auto-assigned given class reqs
        int availableSlots = sideQuest.heroCount - (sideQuest.reqs != null ? sideQuest.reqs.Count : 0);

        List<ServerObjects.UserSideQuest> sideQuests = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();
        List<int> heroesInSideQuests = sideQuests?.SelectMany(x => x != null &&
                                                                   x.units != null &&
                                                                   x.complete == 0 &&
                                                                   ((x.endTS - DBTimeHelper.GetCurrentDBTimestamp()) > 0)
                                                                       ? x.units
                                                                       : new int[0]).ToList()
                                                 ?? new List<int>();

		// Busy heroes are excluded, and the rest are ordered strongest first. Each requirement
		// therefore takes the strongest matching hero, and filling takes the strongest remaining
		// one.
		List<Character> selectableCharacters = BlitzHelper.currentUser.units.Values
			.Where(x => heroesInSideQuests.Contains(x.unitID) == false)
			.OrderByDescending(x => x.displayPower)
			.ToList();

        // This is all just to find the max heroes that can be assigned given class reqs
        List<Character> selectedCharacters = new List<Character>(sideQuest.heroCount);
		// Requirements are satisfied before any free slot is filled, so a strong hero who matches
		// a requirement is not used up as filler. An unmatched requirement leaves its slot empty.
		foreach (var requirement in sideQuest.reqs ?? Enumerable.Empty<DB.SideQuestDB.SideQuestRequirements>())
		{
			Character heroToAdd = null;

			switch (requirement.type)
			{
				case "classID":
					int classID = requirement.valueAsInt;
					if (classID > 0)
					{
						heroToAdd = selectableCharacters.FirstOrDefault(x => x.classID == classID);
					}
					else
					{
						Debug.LogError("Invalid side quest classID requirement: " + requirement.valueAsString);
					}
					break;
				case "affinity":
					string affinity = requirement.valueAsString;
					heroToAdd = selectableCharacters.FirstOrDefault(x => x.affinity == affinity);
					break;
				default:
					Debug.LogError("Unsupported side quest hero requirement type: " + requirement.type);
					break;
			}

			if (heroToAdd != null)
			{
				selectedCharacters.Add(heroToAdd);
				selectableCharacters.Remove(heroToAdd);
			}
			else
			{
				Debug.Log("Character is null and couldn't add to team");
			}
		}

        // Fill out team if needed
		for (int i = 0; i < availableSlots && selectableCharacters.Count > 0; ++i)
		{
            float currentPower = selectedCharacters.Sum(character => character.displayPower);
            float deltaPower = currentPower - sideQuest.power;

            // stop looking for more heros if team power is already enough to complete quest
            if (deltaPower >= 1)
			{
                break;
			}

			Character bestAvailbleCharacter = selectableCharacters.FirstOrDefault();

			selectedCharacters.Add(bestAvailbleCharacter);
			selectableCharacters.Remove(bestAvailbleCharacter);
		}

		// Assemble team
		ClearSelectedUnits();

		foreach (Character character in selectedCharacters)
		{
			int selectionIndex = m_HeroPanelData.FindIndex(match => match.GetUnitID() == character.unitID);
			if (selectionIndex != -1)
			{
				ButtonUnitSelected(m_HeroPanelData[selectionIndex].Character, selectionIndex);
			}
        }
	}

	public void ClearSelectedUnits() 
	{
		// CASE: if the unit loaded has already been loaded into a slot
		int slotIndex = 0;
		foreach(int slotUnitId in m_SelectedUnits)
		{
			int unitIndex = m_HeroPanelData.FindIndex(match => match.GetUnitID() == slotUnitId);
			if (unitIndex != -1) 
			{
				RefreshSlot(slotIndex);
				// Slots whose ID matches no listed hero, including empty slots at -1, are left as
				// they are.
				UnLoadUnit(unitIndex, slotIndex, slotUnitId);
			}
			slotIndex++;
		}
		m_SuccessRateText.text = "0%";
	}

	public void ApplyTutorialFilter(int unitID)
	{
		m_TutorialUnitID = unitID;
		m_Filter = TutorialScrollBoxFilter;
		ApplyFilter();
	}

	void RefreshSlot(int slotIndex)
	{
		if (m_PlayerUnits[slotIndex].requirement != null)
		{
			switch (m_PlayerUnits[slotIndex].requirement.type)
			{
				case "classID":
					m_PlayerUnits[slotIndex].RequiredTextEnable(true);
					m_PlayerUnits[slotIndex].SimpleSetUp(m_PlayerUnits[slotIndex].requirement.valueAsInt, 0);
					break;
				case "affinity":
					m_PlayerUnits[slotIndex].RequiredTextEnable(true);
					m_PlayerUnits[slotIndex].AffinitySetUp(m_PlayerUnits[slotIndex].requirement.valueAsString);
					break;
			}
			m_PlayerUnits[slotIndex].m_HeroPower.transform.parent.gameObject.SetActive(false);
			m_PlayerUnits[slotIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
			m_PlayerUnits[slotIndex].Unselect();
			// Unit ID 0 marks the slot as empty for GetHeroIDsForQuest, separately from
			// m_SelectedUnits.
			m_PlayerUnits[slotIndex].m_UnitID = 0;
			
		}
		else
		{
			m_PlayerUnits[slotIndex].RequiredTextEnable(false);
			m_PlayerUnits[slotIndex].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot", false);
			m_PlayerUnits[slotIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
			m_PlayerUnits[slotIndex].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(true);
			m_PlayerUnits[slotIndex].m_HeroPower.transform.parent.gameObject.SetActive(false);
			m_PlayerUnits[slotIndex].Unselect();
			m_PlayerUnits[slotIndex].m_UnitID = 0;        
		}
	}

	/// <summary>
	/// Only visible slots holding a nonzero unit ID are returned. The result is null, not an empty
	/// list, when no hero is assigned.
	/// </summary>
	public List<int> GetHeroIDsForQuest()
	{
		List<int> heroIDsForQuest = new List<int>();
		foreach (MapHeroPanel mapHero in m_PlayerUnits)
		{
			if (mapHero.gameObject.activeSelf == true && mapHero.GetUnitID() != 0)
			{
				heroIDsForQuest.Add(mapHero.GetUnitID());
			}
		}
		if (heroIDsForQuest.Count > 0)
			return heroIDsForQuest;

		print( "ERROR: No Ids for SideQuest!" );
		return null;
	}

	/// <summary>
	/// This wipes unit, class and requirement data from every slot, so Initialize must set the
	/// slots up again before reuse.
	/// </summary>
	public void ClearUnitIDs()
	{
		foreach (MapHeroPanel mapHero in m_PlayerUnits)
		{
			mapHero.m_UnitID = 0;
			mapHero.m_ClassID = 0;
		}

		foreach (MapHeroPanel hero in m_PlayerUnits)
		{
			hero.requirement = null;
		}
	}

	public void FightButtonClicked() {
		Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);


		if (fightButtonCb != null) {
			fightButtonCb( currentQuest );
		}
	}

	//set the require units when its set up and filled in
	public void SetCharacterSlot(DB.SideQuestDB.SideQuestRequirements req, int slot) {
		m_PlayerUnits[slot].requirement = req;
		if (req.type == "classID") {
			m_PlayerUnits[slot].RequiredTextEnable(true);
			m_PlayerUnits[slot].SimpleSetUp(req.valueAsInt, 0);
		} else if (req.type == "affinity") {
			m_PlayerUnits[slot].RequiredTextEnable(true);
			//get affinity sprite
			m_PlayerUnits[slot].AffinitySetUp(req.valueAsString);
		}
		m_PlayerUnits[slot].m_HeroPower.transform.parent.gameObject.SetActive(false);
		m_PlayerUnits[slot].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
		m_PlayerUnits[slot].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
		m_PlayerUnits[slot].Unselect();
	}

	//if there is no requirement, then we should still use this functionality to unset the greyscale and required text.
	public void SetCharacterSlot(int slot) {
		m_PlayerUnits[slot].requirement = null;
		m_PlayerUnits[slot].RequiredTextEnable(false);
		m_PlayerUnits[slot].m_HeroPower.transform.parent.gameObject.SetActive(false);
		m_PlayerUnits[slot].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
		m_PlayerUnits[slot].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot", false);
		m_PlayerUnits[slot].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(true);
		m_PlayerUnits[slot].Unselect();
	}

	/// <summary>
	/// The text is cut at the last whitespace before the visible character count and "..." is
	/// added. For example, with a count of 10, "the quick brown fox" becomes "the quick...". Text
	/// with no whitespace is cut at the count itself.
	/// </summary>
	public string StoryTextForString(string str) {

		//get visible character count to work with
		int rectCount = m_StoryText.cachedTextGenerator.characterCountVisible;

		//trim
		if (str.Length > rectCount) {
			//make list of whitespace indexes for chars
			List<int> whiteList = new List<int>();
			for (int i = 0; i < str.Length; i++) {
				if (char.IsWhiteSpace(str[i])) {
					whiteList.Add(i);
				}
			}

			int trimIndex = 0;

			//compare against index of rect count to cut off at a whitespace
			for (int i = 0; i < whiteList.Count; i++) {
				// Whitespace indexes rise, so the last one below the count wins.
				if (whiteList[i] < rectCount) {
					trimIndex = i; //the index of the whitespace (whiteList[i])
				}
			}

			//without any whitespace, cut off at the visible character count
			int cutIndex = whiteList.Count > 0 ? whiteList[trimIndex] : Mathf.Max(0, rectCount);

			//trim off all whitespaces and characters after whitespace
			str = str.Remove(cutIndex, str.Length - cutIndex);

			//add ellipses for trimming
			str += "...";
		}

		return str;
	}

	public void RewardInfoClicked() {
		DB.SideQuestDB.SideQuest reward = DB.SideQuestDB.GetSideQuestById(currentQuest.sideQuestID);

		menu_SideQuests.RewardChestClicked(reward);
	}

	/// <summary>
	/// A long press opens hero info. Ending the touch here keeps that press from also starting a
	/// drag.
	/// </summary>
	void OnUnitHold(Character character, int index)
	{ 
		m_InTouch = false;
	}

	void ApplyFilter()
	{
		m_ScrollBox.ApplyFilter(m_Filter);
	}

    private bool ScrollBoxFilter(ScrollBox2DataSource dataSource)
    {
        MapHeroPanelData characterDataSource = dataSource as MapHeroPanelData;

        if (characterDataSource == null)
        {
            return false;
        }

        // The normal list shows every hero not currently placed in a slot.
        return !characterDataSource.Selected;
    }

    private bool TutorialScrollBoxFilter(ScrollBox2DataSource dataSource)
    {
        MapHeroPanelData characterDataSource = dataSource as MapHeroPanelData;

        if (characterDataSource == null)
        {
            return false;
        }

        // The tutorial list shows only the tutorial hero, and only while that hero is unplaced.
        return ((characterDataSource.GetUnitID() == m_TutorialUnitID) && !characterDataSource.Selected);
    }

    public override void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, false, false, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
        }
    }
}
