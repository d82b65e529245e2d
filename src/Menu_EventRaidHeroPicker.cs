/*
 * Runs a raid-event team picker: the player chooses two owned heroes to fight next to up to three
 * guild ally heroes, and the raid's enemies and titan are shown alongside. Initialize looks up the
 * raid event, and RaidEventSetup then fills the enemy and ally panels, builds the scrolling list
 * of owned heroes and restores the heroes saved in PlayerPrefs from earlier visits. Heroes reach a
 * slot by a tap, which fills the first empty slot, or by a drag that Update tracks frame by frame
 * until UnitDroppedEvent resolves it. m_SelectedUnits, the m_HeroPanelData flags and the saved
 * PlayerPrefs keys are kept in step, and UpdateSelectedHeroes recomputes the list and start button
 * from m_SelectedUnits after each change. FightButton joins the chosen heroes with the allies and
 * starts the raid battle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using ServerObjects;

public partial class Menu_EventRaidHeroPicker : GameMenu, IGameMenu
{
    /// <summary>
    /// Owned-hero list; ScrollBoxFilter hides every entry whose data is marked selected.
    /// </summary>
    [SerializeField]
	private ScrollBox2 m_ScrollBox;
	[SerializeField]
	private MapHeroPanel m_UnitPanelPrefab;
	[SerializeField]
	private MapHeroPanel[] m_SelectedPanels;
	[SerializeField]
	private SimpleCharacterPortrait m_DraggableUnitTile;
	[SerializeField]
	private Button m_StartGameButton;
    [SerializeField]
    private Image m_LeftEdgeGradient;
    [SerializeField]
    private Image m_RightEdgeGradient;
    [SerializeField]
    private MapHeroPanel[] m_EnemyPanels;
    [SerializeField]
    private MapHeroPanel m_Titan;
    [SerializeField]
    private MapHeroPanel[] m_AllyPanels;
    [SerializeField]
    private Text m_TextAllyName;
    [SerializeField]
    private Text m_RefeshTimer;
    [SerializeField]
    private Text m_RaidTickets;
    [SerializeField]
    private SpriteSwapper m_RaidTicketImage;
    [SerializeField]
    private EventRaidRageBoostMeter m_RageMeter;
    [SerializeField]
    private submenu_BoostItems m_BoostItemsMenu;

    /// <summary>
    /// Format string for the PlayerPrefs key of a slot, with the slot index filled in, e.g. slot 1
    /// gives "RaidSelectUnitIDInSlot1"; it holds a unitID, or INVALID_ID after the slot is cleared.
    /// </summary>
    public static readonly string REMEMBER_SELECTED_UNIT_KEY = "RaidSelectUnitIDInSlot{0}";
    private static readonly int MAX_LOADED_UNITS = 2;
    /// <summary>
    /// Sentinel for "no unit": it marks no drag in progress and an empty saved slot.
    /// </summary>
    public static readonly int INVALID_ID = -1;

    /// <summary>
    /// FightButton refuses to start below this many chosen heroes, and UpdateSelectedHeroes greys
    /// the start button below it.
    /// </summary>
    public static readonly int MIN_UNITS = 2;
    public static readonly int MAX_UNITS = 2;
    /// <summary>
    /// Sets the length of m_SelectedUnits, the number of player slots.
    /// </summary>
    public static readonly int MAX_SELECTABLE_UNITS = 2;
    public static readonly int MAX_ALLY_UNITS = 3;

    /// <summary>
    /// Panel data per owned hero, keyed by unitID; InitHeroes only adds a key that is not yet
    /// present, so the first entry for an ID stays.
    /// </summary>
    private Dictionary<int, MapHeroPanelData> m_HeroPanelData = new Dictionary<int, MapHeroPanelData>();
	private Character[] m_SelectedUnits = new Character[MAX_SELECTABLE_UNITS];
    private Character[] m_AllyUnits = new Character[MAX_ALLY_UNITS];
    /// <summary>
    /// While this is not INVALID_ID, Update treats a hero as being dragged and moves the tile.
    /// </summary>
    private int m_DraggingUnitID = INVALID_ID;

	/// <summary>
	/// Touch state on a filled player slot, used by Update to notice when the player drags a hero
	/// back out of that slot.
	/// </summary>
	private bool m_InTouch = false;
	private int m_TouchedWindowIndex = 0;
	private Vector3 m_InitialTouchPosition = Vector3.zero;

	private bool m_Dragging = false;
    private RaidEventData m_RaidEventData;
    private RaidEvent m_RaidEvent;
    private ProgressionEventProgress m_EventProgress;
    /// <summary>
    /// Guard and timestamp that stop Update from sending another progress request while one is
    /// pending or more often than once a second.
    /// </summary>
    private bool m_RefreshingDailyActions = false;
    private float m_LastDailyActionsRefreshTime = 0;

    private void InitHeroes(List<UserSideQuest> userSideQuests, List<int> heroesInSideQuests)
    {
        m_ScrollBox.Clear();

        // List Owned Heroes
        int index = 0;
        // Sorted ascending by displayPower and walked backwards, so indices go from strongest to
        // weakest; e.g. powers 100, 300, 200 give 300 index 0, 200 index 1 and 100 index 2.
        List<Character> orderedUnits = BlitzHelper.currentUser.units.Values.OrderBy(x => x.displayPower).ToList();
        for (int i = orderedUnits.Count - 1; i >= 0; i--)
        {
            Character c = orderedUnits[i];
            int heroID = c.unitID;
            bool canSelect = false;

            // Each panel gets this menu's three handlers for its tap, drag and hold input.
            MapHeroPanelData data = new MapHeroPanelData(index, c, this.ButtonUnitSelected, this.UnitDragStartEvent, this.UnitHoldEvent);
            data.SetupType = MapHeroPanelData.SetupFunction.Advanced;

            if(!m_HeroPanelData.ContainsKey(c.unitID))
            {
                m_HeroPanelData.Add(c.unitID, data);
            }

            index++;

            // Mark heroes away on side quests with the quest itself
            int questHeroIndex = heroesInSideQuests.FindIndex(x => x == heroID);
            if (questHeroIndex > -1)
            {
                Debug.Log("Away in quest!!! " + heroID);

                UserSideQuest heroSideQuest = userSideQuests.FirstOrDefault(x => x != null && x.units != null && x.units.Contains(heroID));
                if (heroSideQuest != null)
                {
                    data.SetSideQuest(heroSideQuest);
                    Debug.Log("Got heroSideQuest");
                }
                else
                {
                    Debug.Log("Couldn't find userSideQuest where the hero is WTF");
                }
            }

            // Mark already selected heroes as used
            foreach (Character selectedCharacter in m_SelectedUnits)
            {
                if (selectedCharacter != null && selectedCharacter.unitID == c.unitID)
                {
                    data.SetSelected(true);
                    break;
                }
            }
        }

        m_ScrollBox.AddItems(m_HeroPanelData.Values.ToList(), m_UnitPanelPrefab.gameObject, false);

        // Resets the list view to its left end.
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0;
    }

    /// <summary>
    /// Tap handler: puts the hero into the first empty slot; with both slots full nothing happens.
    /// unitIndex is not used.
    /// </summary>
    private void ButtonUnitSelected(Character c, int unitIndex)
    {
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            Character oc = m_SelectedUnits[i];
            if (oc == null)
            {
                LoadUnit(i, c);
                AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
                AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
                UpdateUnitScrollRect();
                return;
            }
        }
    }

    /// <summary>
    /// Starts a drag: marks the hero selected so the filter takes it out of the list, and turns the
    /// scroll rect off so pointer movement does not scroll the list. Update is called at once so
    /// the tile jumps to the pointer on this frame.
    /// </summary>
    private void UnitDragStartEvent(Character character, int unitIndex)
    {
        m_HeroPanelData[character.unitID].SetSelected(true);
        m_ScrollBox.ApplyFilter(this.ScrollBoxFilter);
        m_ScrollBox.scrollRect.enabled = false;

        m_DraggableUnitTile.InitializeStaticCharacter(character, string.Empty);
        ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, true);

        m_DraggingUnitID = character.unitID;
        
        AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
        this.Update();
    }

    /// <summary>
    /// Hold on an owned or ally hero opens its hero info menu; a null character is ignored.
    /// </summary>
    private void UnitHoldEvent(Character character, int unitIndex)
    {
		if (character != null) 
		{
			VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, (Menu_HeroInfo menu) => {
				menu.Setup(character, false);
			});
		}
    }

    /// <summary>
    /// Puts a hero in a slot, replacing any occupant without clearing it directly; the closing
    /// UpdateSelectedHeroes call rebuilds every selected flag from m_SelectedUnits, so a replaced
    /// hero returns to the list. The slot's ScaleBounce target is hidden here and shown again by
    /// ButtonClearSlot.
    /// </summary>
    private void LoadUnit(int selectionIndex, Character c)
    {
        m_SelectedUnits[selectionIndex] = c;

        // Load Start Game Page
        this.GetComponent<ScaleBounce>().m_TargetTransforms[selectionIndex].gameObject.SetActive(false);
        m_SelectedPanels[selectionIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
        m_SelectedPanels[selectionIndex].AdvancedSetUp(selectionIndex, c, null, null, this.OnPlayerUnitHold);
        m_SelectedPanels[selectionIndex].m_HeroPower.transform.parent.gameObject.SetActive(true);
        m_SelectedPanels[selectionIndex].Unselect();
        m_SelectedPanels[selectionIndex].m_HeroPower.text = Mathf.RoundToInt(c.displayPower).ToString();

        // Save Loaded Unit
        string selectedUnitKey = REMEMBER_SELECTED_UNIT_KEY;
        // Saves the choice so RaidEventSetup can restore it on the next visit.
        PlayerPrefs.SetInt(string.Format(selectedUnitKey, selectionIndex), c.unitID);

        this.UpdateSelectedHeroes();
    }

    /// <summary>
    /// Recomputes all list flags from scratch: first every entry is cleared, then each slotted hero
    /// is marked, so stale marks from drags or replacements are removed.
    /// </summary>
    private void UpdateSelectedHeroes()
    {
        // Remove Used Heroes
        foreach (MapHeroPanelData data in m_HeroPanelData.Values)
        {
            data.SetSelected(false);
        }

        // Set Selected Heroes
        foreach (Character selectedHero in m_SelectedUnits)
        {
            if(selectedHero != null)
            { 
                MapHeroPanelData data = null;
                if (m_HeroPanelData.TryGetValue(selectedHero.unitID, out data))
                {
                    data.SetSelected(true);
                }
            }
        }

        m_ScrollBox.ApplyFilter(this.ScrollBoxFilter);

		int totalPower = 0;
		int loadedUnits = 0;
		for(int i = 0; i < m_SelectedUnits.Length; i++)
		{
			Character u = m_SelectedUnits[i];
			if(u != null)
			{
				int heroPower = Mathf.RoundToInt(u.displayPower);
				totalPower += heroPower;
				++loadedUnits;
			}
		}

        // Filtering can change the content width, so the scroll position is pulled back into the 0
        // to 1 range.
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);

        // Greys the button while fewer than MIN_UNITS slots are filled, e.g. one filled slot gives
        // 1 < 2 and it stays grey.
        bool greyStartButton = loadedUnits < MIN_UNITS;
        m_StartGameButton.GetComponent<UIDesaturater>().SetGreyscaled(greyStartButton);
    }

    private void UpdateUnitScrollRect()
    {
        m_ScrollBox.scrollRect.enabled = true;
        m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(m_ScrollBox.scrollRect.horizontalNormalizedPosition);
    }

    /// <summary>
    /// Keeps only MapHeroPanelData entries that are not selected; any other data source is hidden.
    /// </summary>
    private bool ScrollBoxFilter(ScrollBox2DataSource dataSource)
    {
        MapHeroPanelData data = dataSource as MapHeroPanelData;
        if (data == null)
            return false;

        return !data.Selected;
    }

    /// <summary>
    /// A hold on a slot or enemy panel clears m_InTouch, so the hold is not turned into a drag out
    /// of the slot.
    /// </summary>
    private void OnPlayerUnitHold(Character character, int index)
    {
		m_InTouch = false;
    }

	protected override void Update()
	{
		base.Update();
        
		// On press, records which player slot lies under the pointer and where the touch began.
		if(Input.GetMouseButtonDown(0))
		{
			for(int i = 0; i < m_SelectedPanels.Length; i++)
			{
				if(Util.ScreenRectForRectTransform(m_SelectedPanels[i].transform as RectTransform, null).Contains(Input.mousePosition))
				{
					m_InTouch = true;
					m_TouchedWindowIndex = i;
					m_InitialTouchPosition = Input.mousePosition;
					break;
				}
			}
		}

		if(m_InTouch)
		{
			// Releasing ends the touch; otherwise moving more than 1% of the screen width (10.8
			// pixels on a 1080-wide screen) or leaving the slot rect lifts the hero out of an
			// unlocked slot.
			if(!Input.GetMouseButton(0))
			{
				m_InTouch = false;
			}
			else if(Vector3.Distance(Input.mousePosition, m_InitialTouchPosition) > Screen.width * 0.01f ||
				    !Util.ScreenRectForRectTransform(m_SelectedPanels[m_TouchedWindowIndex].transform as RectTransform, null).Contains(Input.mousePosition))
			{
                if(!m_SelectedPanels[m_TouchedWindowIndex].isLocked)
                {
				    OnWindowDrag(m_TouchedWindowIndex);
                }
			}
		}

		// Following the mouse position for dragging
		if(m_DraggingUnitID != INVALID_ID)
		{
			// Screen pixels are divided by the canvas scale to get the tile's anchored position
			// under the pointer.
			m_DraggableUnitTile.GetRectTransform().anchoredPosition = Input.mousePosition / Util.GetCanvasScale(m_DraggableUnitTile.GetRectTransform());
			// Releasing the button ends the drag through UnitDroppedEvent, which resets
			// m_DraggingUnitID for the following frames.
			if(!Input.GetMouseButton(0))
			{
				this.UnitDroppedEvent();
			}

			m_Dragging = true;

			// While dragging, every slot is unselected and told a drag is active; the else branch
			// turns that state off again.
			for (int i = 0; i < m_SelectedPanels.Length; i++) 
			{
				m_SelectedPanels[i].Unselect();
				m_SelectedPanels[i].SetDragging(m_Dragging);
			}


		}
		else
		{
			m_Dragging = false;

			for (int i = 0; i < m_SelectedPanels.Length; i++) 
				m_SelectedPanels[i].SetDragging(m_Dragging);
		}
		
		// Last item in list showing vs hiding off to the right
		if(m_ScrollBox.scrollRect != null)
        {
            // When the content is narrower than the viewport both edge gradients are hidden;
            // otherwise the left one shows once scrolled past the start and the right one until
            // the end is reached.
            if(m_ScrollBox.scrollRect.viewport.rect.width > m_ScrollBox.scrollRect.content.rect.width)
            {
                m_LeftEdgeGradient.gameObject.SetActive(false);
                m_RightEdgeGradient.gameObject.SetActive(false);
            }
            else
            {
                m_LeftEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x > Util.SUPER_LOW_PRECISION_EPSILON);
                m_RightEdgeGradient.gameObject.SetActive(m_ScrollBox.scrollRect.normalizedPosition.x < 1f - Util.SUPER_LOW_PRECISION_EPSILON);
            }           
        }

        // Counts down to the daily action reset; after the reset time passes, a progress refresh
        // is sent at most once per second and never while one is pending. While m_EventProgress is
        // null, timeLeft stays 0 and the timer shows zero.
        float timeLeft = 0;
        if(m_EventProgress != null)
        {
            timeLeft = DBTimeHelper.SecondsUntilTimestamp(m_RaidEvent.DailyActionResetTimestamp);

            if (timeLeft <= 0 && !m_RefreshingDailyActions && Time.realtimeSinceStartup >= m_LastDailyActionsRefreshTime + 1)
            {
                RefreshDailyActions();
            }
        }
        m_RefeshTimer.text = TimeStringConverter.SecToString((int)(timeLeft), TimeStringConverter.timeFormat.dayHourMinSec_Letters);
	
	}

    /// <summary>
    /// Clears m_EventProgress, which pauses the countdown check in Update, and requests fresh
    /// progress for the linked progression event; the response clears the pending flag and stores
    /// the new progress.
    /// </summary>
    private void RefreshDailyActions()
    {
        if(m_RefreshingDailyActions)
        {
            return;
        }

        m_RefreshingDailyActions = true;
        m_LastDailyActionsRefreshTime = Time.realtimeSinceStartup;
        m_EventProgress = null;

        string progressionID = m_RaidEvent.GetLinkedProgressionEventID();
        if(!string.IsNullOrEmpty(progressionID))
        {
            ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(progressionID, (ProgressionEventProgress progress) =>
            {
                m_RefreshingDailyActions = false;
                m_EventProgress = progress;
            });
        }
    }

    //( Index = 0-1 )
    private void OnWindowDrag(int slotIndex)
    {
        // Lifts the hero in slotIndex out of its slot and into a drag. Select is called just
        // before ButtonClearSlot, whose clearing branch runs only while the panel's m_Selected
        // object is active. The 0 passed as unitIndex is not used.
        Character c = m_SelectedUnits[slotIndex];

        if (c == null)
            return;

        if (!m_HeroPanelData.ContainsKey(c.unitID))
        {
            Debug.LogError(string.Format("MapHeroPicker.OnWindowDrag: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", c.unitID));
            return;
        }

        AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
        m_SelectedPanels[slotIndex].Select();
        this.ButtonClearSlot(slotIndex);
        this.UnitDragStartEvent(c, 0);
    }

    

    /// <summary>
    /// Hit-tests the pointer against the player slots, then the enemy panels. Dropping on a slot
    /// loads the dragged hero there, replacing any occupant; dropping anywhere else unmarks it so
    /// it returns to the list, and dropping on an enemy panel also opens a tooltip.
    /// </summary>
    private void UnitDroppedEvent()
    {
        int slotIndex = Array.FindIndex(m_SelectedPanels, x => Util.ScreenRectForRectTransform(x.transform as RectTransform, null).Contains(Input.mousePosition));
        int enemySlotIndex = Array.FindIndex(m_EnemyPanels, x => Util.ScreenRectForRectTransform(x.transform as RectTransform, null).Contains(Input.mousePosition));

        if (slotIndex >= 0)
        {
            this.LoadUnit(slotIndex, m_HeroPanelData[m_DraggingUnitID].Character);
            AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
            AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
        }
        else
        {
            m_HeroPanelData[m_DraggingUnitID].SetSelected(false);
            m_ScrollBox.ApplyFilter(this.ScrollBoxFilter);
            AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");

            if(enemySlotIndex >= 0)
            {
                Tooltip.Get().OpenTooltip("PvpEnemies");
            }
        }

        // Every drop ends the same way: the tile zooms out, the drag ID is reset and list
        // scrolling is turned back on.
        ZoopAnimation.StartZoop(m_DraggableUnitTile.gameObject, false);
        m_DraggingUnitID = INVALID_ID;

        UpdateUnitScrollRect();
    }

    /// <summary>
    /// Two-step clear: tapping a filled slot that is not selected selects it and unselects the
    /// others; tapping it again while selected empties it, resets its visuals and writes INVALID_ID
    /// to its saved key. Tapping an empty slot does nothing.
    /// </summary>
    public void ButtonClearSlot(int slotIndex)
    {

        Character c = m_SelectedUnits[slotIndex];
        if(c == null)
        {
            return;
        }
        if(!m_HeroPanelData.ContainsKey(c.unitID))
        {
            Debug.LogError(string.Format("MapHeroPicker.ButtonClearSlot: Trying to clear slot filled by a unit with an ID({0}) which does not exist in the list of owned units.", c.unitID));
            return;
        }

        if(!m_SelectedPanels[slotIndex].m_Selected.activeSelf)
        {
            for(int i = 0; i < m_SelectedPanels.Length; i++)
            {
                m_SelectedPanels[i].Unselect();
            }
        
            m_SelectedPanels[slotIndex].Select();
            return;
        }
        else
        {
			AudioManager.Instance.PlaySoundAndForget("ui_loadout_hero_drop");

            this.GetComponent<ScaleBounce>().m_TargetTransforms[slotIndex].gameObject.SetActive(true);
            m_SelectedPanels[slotIndex].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
            m_SelectedPanels[slotIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
            m_SelectedPanels[slotIndex].m_HeroPower.transform.parent.gameObject.SetActive(false);
            m_SelectedPanels[slotIndex].m_MaxLevel.gameObject.SetActive(false);
            m_SelectedPanels[slotIndex].m_LevelText.SetActive(false);
            m_SelectedPanels[slotIndex].Unselect();
            m_SelectedPanels[slotIndex].InvalidateCharacter();

            m_SelectedUnits[slotIndex] = null;

			string selectedUnitKey = REMEMBER_SELECTED_UNIT_KEY;
			PlayerPrefs.SetInt(string.Format(selectedUnitKey, slotIndex), INVALID_ID);

            this.UpdateSelectedHeroes();
            return;
        }
    }

    /// <summary>
    /// Entry point: resolves the raid event from data.EventID; if none is found, the loading
    /// indicator is hidden and the menu closes without setup.
    /// </summary>
    public void Initialize(RaidEventData data)
    {
        m_RaidEvent = GSSchedule.GetSchedulableByItem<RaidEvent>(data.EventID);
        

        if (m_RaidEvent != null)
        {
            RaidEventSetup(data);
        }       
        else
        {
            LoadingManager.Instance.HideSmallLoad();
            CloseMenu();
        }
    }

    #region RaidEventData
    /// <summary>
    /// Fills the enemy display from the current phase's battle enemies: a boss goes to the titan
    /// panel, and each other enemy takes the next enemy panel until the panels run out.
    /// enemyPanelsPos starts at zero for each entry of battleEnemies, and panels left unused after
    /// an entry are hidden; e.g. a boss plus two enemies with four panels fills panels 0 and 1 and
    /// hides 2 and 3.
    /// </summary>
    private void SetRaidEnemies()
    {
        bool raidBossDone = false;
        if (m_RaidEvent != null)
        {
            GSRaidEventPhase phase = m_RaidEvent.GetCurrentPhase();
            if (phase != null)
            {                
                var battleEnemies = GSBattleEnemy.GetBattleEnemies(phase.BattleID);
                if (battleEnemies != null)
                {                    
                    foreach (var pair in battleEnemies)
                    {
                        int enemyPanelsPos = 0;
                        for (int i = 0; i < pair.Value.Count; i++)
                        {
                            if (i < pair.Value.Count)
                            {
                                if (pair.Value[i].isBoss)
                                {
                                    m_Titan.m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
                                    // Tap, drag and hold on the titan all open the titan tooltip.
                                    m_Titan.AdvancedSetUp(i, pair.Value[i], this.OpenTitanTooltip, this.OpenTitanTooltip, this.OpenTitanTooltip);
                                    m_Titan.m_HeroPower.transform.parent.gameObject.SetActive(false);
                                    m_Titan.m_HeroPower.text = Mathf.RoundToInt(pair.Value[i].power).ToString();
                                    m_Titan.Unselect();
                                    raidBossDone = true;
                                }
                                else
                                {
                                    if (enemyPanelsPos < m_EnemyPanels.Length)
                                    {                                        
                                        m_EnemyPanels[enemyPanelsPos].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
                                        m_EnemyPanels[enemyPanelsPos].AdvancedSetUp(i, pair.Value[i], null, null, this.OnPlayerUnitHold);
                                        m_EnemyPanels[enemyPanelsPos].m_HeroPower.transform.parent.gameObject.SetActive(true);
                                        m_EnemyPanels[enemyPanelsPos].Unselect();
                                        m_EnemyPanels[enemyPanelsPos].m_HeroPower.text = Mathf.RoundToInt(pair.Value[i].power).ToString();
                                        enemyPanelsPos++;
                                    }
                                }
                            }
                            else
                            {
                                if (raidBossDone)
                                {
                                    m_EnemyPanels[i].gameObject.SetActive(false);
                                }

                            }
                        }      
                        if(enemyPanelsPos < m_EnemyPanels.Length)
                        {
                            for(int i = enemyPanelsPos; i < m_EnemyPanels.Length; i++)
                            {
                                m_EnemyPanels[i].gameObject.SetActive(false);
                            }
                        }                        
                    }
                }
            }            
        }
    }

    /// <summary>
    /// Shows up to MAX_ALLY_UNITS guild allies, capped as well by the panel count; missing or null
    /// entries hide their panel. Converted allies are stored in m_AllyUnits, which FightButton adds
    /// to the team. An empty user name falls back to the generic unknown-user text.
    /// </summary>
    private void SetRaidAllies()
    {
        if(m_RaidEventData.NextAvailableTeam != null)
        {
            RaidEventUnitData[] guildUnits = m_RaidEventData.NextAvailableTeam;
            for (int i = 0; i < m_AllyPanels.Length && i < Menu_EventRaidHeroPicker.MAX_ALLY_UNITS; i++)
            {
                if (i < guildUnits.Length && guildUnits[i] != null)
                {
                    Character character = guildUnits[i].ToCharacter();

                    m_AllyPanels[i].Unselect();
                    m_AllyPanels[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
                    m_AllyPanels[i].AdvancedSetUp(i, character, this.UnitHoldEvent, this.UnitHoldEvent, this.UnitHoldEvent);
                    m_AllyPanels[i].m_HeroPower.transform.parent.gameObject.SetActive(true);
                    m_AllyPanels[i].Unselect();
                    m_AllyPanels[i].m_HeroPower.text = Mathf.RoundToInt(character.displayPower).ToString();
                    m_AllyUnits[i] = character;
                }
                else
                {
                    m_AllyPanels[i].gameObject.SetActive(false);
                }
            }
            if(m_TextAllyName != null)
            {
                string userName = m_RaidEventData.NextAvailableTeamUserName != Str.EMPTY ? m_RaidEventData.NextAvailableTeamUserName : ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
                m_TextAllyName.text = string.Format(ScriptLocalization.TXT_SCRIPTS_RaidEventHeroPicker_AllyHeroes, userName);
            }          
        }
        else
        {
            // With no ally team, every ally panel shows the empty-slot sprite and the
            // no-guild-heroes text is shown; m_AllyUnits is left as it is.
            m_TextAllyName.text = ScriptLocalization.TXT_SCRIPTS_RaidEventHeroPicker_NoGuildHeroesFound;
            for (int i = 0; i < m_AllyPanels.Length; i++)
            { 
                m_AllyPanels[i].m_HeroPower.transform.parent.gameObject.SetActive(false);
                m_AllyPanels[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
                m_AllyPanels[i].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
            }
        }
    }
    #endregion

    /// <summary>
    /// Full setup after the event is found. The hero list must be built before saved slots are
    /// restored, since restoring looks heroes up in m_HeroPanelData.
    /// </summary>
    private void RaidEventSetup(RaidEventData data)
    {
        m_RaidEventData = data;
        m_EventProgress = m_RaidEvent.GetCurrentProgressionEventProgress();
        int pvpPlacedKeyCount = 0;
        for (int i = 0; i < DB.PvpDB.s_PlacementMatchkeys.Length; i++)
        {
            if (BlitzHelper.currentUser.keys.ContainsKey(DB.PvpDB.s_PlacementMatchkeys[i]))
                ++pvpPlacedKeyCount;
        }

        this.SetRaidEnemies();
        this.SetRaidAllies();
        m_DraggableUnitTile.gameObject.SetActive(false);

        // Get The units away on sidequests 
        List<UserSideQuest> userSideQuests = SideQuestManager.Instance.GetCachedUserSideQuests();
        // Heroes count as away only on quests that are not complete and whose end timestamp is
        // still in the future; e.g. a quest ending 100 seconds from now with complete == 0 counts,
        // and an expired one does not.
        List<int> heroesInSideQuests = userSideQuests == null ? new List<int>() : userSideQuests.SelectMany(x => x != null && x.units != null && x.complete == 0 && x.endTS - DBTimeHelper.GetCurrentDBTimestamp() > 0 ? x.units : new int[] { }).ToList();
        
        InitHeroes(userSideQuests, heroesInSideQuests);

        // Get Already Selected Heroes
        for (int i = 0; i < m_SelectedUnits.Length; i++)
        {
            m_SelectedUnits[i] = null;

            string selectedUnitKey = REMEMBER_SELECTED_UNIT_KEY;
            int unitID = PlayerPrefs.GetInt(string.Format(selectedUnitKey, i), INVALID_ID);

            // do not load this unit since it's away and is invalid for this quest
            if (unitID == INVALID_ID || heroesInSideQuests.Contains(unitID))
                continue;

            // do not load the invalid unit
            Character unitToUpdate = null;
            if (!BlitzHelper.currentUser.units.TryGetValue(unitID, out unitToUpdate))
                continue;

            MapHeroPanelData panelData = null;
            if (m_HeroPanelData.TryGetValue(unitToUpdate.unitID, out panelData))
            {
                this.LoadUnit(i, panelData.Character);
                // Save Loaded Unit
                PlayerPrefs.SetInt(string.Format(selectedUnitKey, i), unitToUpdate.unitID);
            }
            else
            {
                if (m_SelectedUnits[i] != null)
                {
                    m_SelectedPanels[i].m_HeroPower.transform.parent.gameObject.SetActive(false);
                    this.GetComponent<ScaleBounce>().m_TargetTransforms[i].gameObject.SetActive(true);
                    m_SelectedPanels[i].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
                    m_SelectedPanels[i].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
                	m_SelectedPanels[i].UpdatePetDisplay();
                }
                
                m_SelectedPanels[i].Unselect();
            }
        }

        // Runs once after restoring so the list, filter and start button match the restored slots
        // even when no slot was loaded.
        this.UpdateSelectedHeroes();

        // For each linked progression event with a daily-actions tooltip, shows the owned count of
        // its daily action item over its maximum, e.g. 3 owned of 5 gives "3/5"; when several
        // match, the last one's values remain.
        if (m_RaidEvent != null && m_RaidEvent.schedule != null)
        {
            string linkingId = m_RaidEvent.schedule.linkingId;
            if (linkingId != null && linkingId != Str.EMPTY)
            {
                List<ProgressionEvent> listProgressionEvent = GSSchedule.GetLinkedEvents<ProgressionEvent>(linkingId);
                if (listProgressionEvent != null && listProgressionEvent.Count > 0)
                {
                    for (int i = 0; i < listProgressionEvent.Count; i++)
                    {
                        if (listProgressionEvent[i].dailyActionsTooltipID != null && listProgressionEvent[i].dailyActionsTooltipID != Str.EMPTY)
                        {
                            GSItem item = DB.ItemDB.GetItem(listProgressionEvent[i].dailyActionItemID);
                            int itemAmount = 0;
                            BlitzHelper.currentUser.items.TryGetValue(listProgressionEvent[i].dailyActionItemID, out itemAmount);
                            m_RaidTickets.text = itemAmount + "/" + listProgressionEvent[i].maxDailyActions;
                            
                            m_RefeshTimer.text = listProgressionEvent[i].dailyActionsTimerText;
                            m_RaidTicketImage.SetSprite(item.img);
                        }   
                    }
                    
                }
            }
        }

        m_RageMeter.Initialize(m_RaidEvent, m_RaidEvent.id);

        // Setup is complete, so the loading indicator and input blocker are taken down.
        LoadingManager.Instance.HideSmallLoad();

        LoadingManager.Instance.DisableInputBlocker();
    }

    /// <summary>
    /// Restores the top bar before closing; ChangeTopConfig sets the same bar with its first flag
    /// false.
    /// </summary>
    public override void CloseMenu()
    {
        VillageManager.Instance.SetTopVisible(true, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
        base.CloseMenu();
    }

    /// <summary>
    /// Builds the team from the filled slots, re-reading each hero from the user's current units by
    /// ID. With at least MIN_UNITS heroes the allies are appended, e.g. 2 heroes plus 3 allies
    /// gives 5 units, and the battle for the current phase starts; otherwise a not-enough-heroes
    /// tooltip opens.
    /// </summary>
    public void FightButton()
    {        
        if (m_SelectedUnits != null && m_AllyUnits != null)
        {
            IEnumerable<Character> nonNullUnits = m_SelectedUnits.Where(x => x != null && x.unitID != -1);
            List<Character> units = new List<Character>();
            foreach (Character unit in nonNullUnits)
            {
                if (unit != null)
                {
                    units.Add(BlitzHelper.currentUser.units[unit.unitID]);
                }
            }

            if (units.Count >= MIN_UNITS)
            {
                units.AddRange(m_AllyUnits.Where(x => x != null && x.unitID != -1));

                BattleInitData.areaName = ScriptLocalization.TXT_GuildRaid_PreHeader;
                BattleStart.StartBattle(m_RaidEvent.GetCurrentPhase().BattleID, units, GameMode.RaidEvent, m_RaidEventData.EventID);

            }
            else
            {
                Tooltip.Get().OpenTooltip("RaidEvent_NotEnoughHeroes");
            }            
        }
    }

    /// <summary>
    /// Handler for every input on the titan panel; its arguments are not used.
    /// </summary>
    public void OpenTitanTooltip(Character character, int unitIndex)
    {
        Tooltip.Get().OpenTooltip("RaidEvent_TitanPortrait");
    }

    /// <summary>
    /// Opens the daily-actions tooltip of each linked progression event that has one.
    /// </summary>
    public void OpenStaminaTooltip()
    {
        if(m_RaidEvent != null && m_RaidEvent.schedule != null)
        { 
            string linkingId = m_RaidEvent.schedule.linkingId;
            if (linkingId != null && linkingId != Str.EMPTY)
            {
                List<ProgressionEvent> listProgressionEvent = GSSchedule.GetLinkedEvents<ProgressionEvent>(linkingId);
                if (listProgressionEvent != null && listProgressionEvent.Count > 0)
                {
                    for (int i = 0; i < listProgressionEvent.Count; i++)
                    {
                        if (listProgressionEvent[i].dailyActionsTooltipID != null && listProgressionEvent[i].dailyActionsTooltipID != Str.EMPTY)
                        {
                            Tooltip.Get().OpenTooltip(listProgressionEvent[i].dailyActionsTooltipID);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Requests the raid boost and refreshes the rage meter when a non-null response arrives, while
    /// opening the boost items submenu with UseBoostItem as its callback.
    /// </summary>
    public void OnPotionButtonClicked()
    {
        Singleton<RaidEventManager>.Instance.GetBoost(m_RaidEvent.id, delegate (RaidEventBoostData resp)
        {
            if (resp != null)
            {
                m_RageMeter.Refresh();
            }
        });
        m_BoostItemsMenu.Setup(m_RaidEvent, UseBoostItem);
        m_BoostItemsMenu.gameObject.SetActive(true);
    }

    /// <summary>
    /// Spends a boost item on this raid event and refreshes the rage meter on a non-null response.
    /// </summary>
    public void UseBoostItem(int itemID)
    {
        Singleton<RaidEventManager>.Instance.UseBoostItem(m_RaidEvent.id, itemID, delegate (RaidEventBoostData resp)
        {
            if (resp != null)
            {
                m_RageMeter.Refresh();
            }
        });
    }

    /// <summary>
    /// Hides the left and bottom bars and sets the top bar with its first flag off, leaving every
    /// other flag as CloseMenu sets it.
    /// </summary>
    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
            VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
            VillageManager.Instance.SetLeftVisible(false);
            VillageManager.Instance.SetBottomVisible(false);
        }        
    }
}
