/*
 * Runs the screen where the player picks up to four of their own heroes to fight an arena or
 * tournament opponent. Initialize takes the server's opponent data and an optional tournament. It
 * fills the opponent side through SetOpponenent and UpdateEnemies, builds the hero list through
 * InitHeroes, and puts back the slot choices that OnDisable saved in PlayerPrefs. Update polls the
 * mouse each frame to turn a press on a filled slot into a drag and to move the floating tile
 * until release, when UnitDroppedEvent places or returns the unit. All slot changes go through
 * m_SelectedUnits, and after each one UpdateSelectedHeroes refilters the list, sums power and
 * gates the fight button.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;
using Core;
using DB;
using static DB.SideQuestDB;

public class SubMenu_PvpTeamSelect : MonoBehaviour, IGameMenu
{
  private static readonly int MAX_LOADED_UNITS = 4;
  /// <summary>
  /// Marks "no unit": an empty slot in PlayerPrefs, no drag in progress in m_DraggingUnitID, and an
  /// empty opponent entry in UpdateEnemies.
  /// </summary>
  public static readonly int INVALID_ID = -1;
  /// <summary>
  /// The fight button is enabled only once at least this many slots are filled.
  /// </summary>
  public static readonly int MIN_UNITS = 1;
  public static readonly int MAX_UNITS = 4;
  public static readonly int MAX_SELECTABLE_UNITS = 4;
  /// <summary>
  /// The {0} placeholder takes the slot index. Arena and tournament use separate keys, so the two
  /// loadouts are remembered independently.
  /// </summary>
  public static readonly string REMEMBER_SELECTED_UNIT_KEY = "PvpSelectUnitIDInSlot{0}";
  public static readonly string REMEMBER_TOURNAMENT_UNIT_KEY = "TournamentUnitIDInSlot{0}";
  public Text m_PlayerName;
  public Text m_PlayerGuild;
  public SpriteSwapper m_PlayerGuildFlag;
  public GameObject m_PlayerNoGuildIcon;
  public Text m_PlayerTrophyCount;
  public Text m_PlayerPowerTotal;
  public Text m_NewEnemyCost;
  public Button m_NewEnemyButton;
  public GameObject m_NewEnemyButtonFrame;
  [SerializeField] 
  private GameObject m_FightButtonEventFX;
  public Text m_OpponentName;
  public Text m_OpponentGuildName;
  public SpriteSwapper m_OpponentGuildFlag;
  public GameObject m_OpponentNoGuildIcon;
  public Text m_OpponentTrophyCount;
  public Text m_OpponentPowerTotal;
  public GameObject m_InYourBrawl;
  public Image m_LeftEdgeGradient;
  public Image m_RightEdgeGradient;
  public Button m_StartGameButton;
  [SerializeField] 
  private RectTransform m_PlayerAvatarContainer;
  [SerializeField] 
  private RectTransform m_OpponentAvatarContainer;
  public SimpleCharacterPortrait m_DraggableUnitTile;
  public MapHeroPanel m_UnitPanelPrefab;
  public MapHeroPanel[] m_SelectedPanels;
  public MapHeroPanel[] m_EnemyPanels;
  [SerializeField] 
  private ScrollBox2 m_ScrollBox;
  public Button m_InfoButton;
  public ZoopAnimation m_PropertyTooltipZoop;
  public GameObject m_DefendersBonusPanel;
  public Text m_DefendersBonusText;
  public SpriteSwapper m_PlayerTrophies;
  public TooltipButton m_PlayerTrophiesTooltip;
  public SpriteSwapper m_OpponentTrophies;
  public TooltipButton m_OpponentTrophiesTooltip;
  /// <summary>
  /// Keyed by the unitID of the character shown in each list panel. In tournament mode that
  /// character is the capped copy made in InitHeroes, not the owned unit.
  /// </summary>
  private Dictionary<int, MapHeroPanelData> m_HeroPanelData = new Dictionary<int, MapHeroPanelData>();
  /// <summary>
  /// One entry per slot, null when the slot is empty. Index i matches m_SelectedPanels[i] and the
  /// ScaleBounce target transform i.
  /// </summary>
  private Character[] m_SelectedUnits = new Character[MAX_SELECTABLE_UNITS];
  /// <summary>
  /// Press position, used to measure how far the pointer has moved before a slot press becomes a
  /// drag.
  /// </summary>
  private Vector3 m_InitialTouchPosition = Vector3.zero;
  private int m_TouchedWindowIndex;
  private bool m_InTouch;
  private bool m_Dragging;
  /// <summary>
  /// INVALID_ID when nothing is being dragged; otherwise a key into m_HeroPanelData for the unit
  /// under the pointer.
  /// </summary>
  private int m_DraggingUnitID = INVALID_ID;
  /// <summary>
  /// Only element 0 is treated as the current opponent. The whole array is also handed to
  /// BattleInitData in SetOpponenent.
  /// </summary>
  private ServerObjects.pvpOppData[] m_CachedOppData;
  /// <summary>
  /// Preview characters built by UpdateEnemies; entry i is shown in m_EnemyPanels[i].
  /// </summary>
  private List<Character> m_EnemyUnits = new List<Character>();
  /// <summary>
  /// Set by StartBattle before any server call, so repeated presses cannot start a second match.
  /// </summary>
  private bool m_MatchStarted;
  private int m_RefreshCost;
  /// <summary>
  /// Applied as the multiplier of every enemy unit at battle start. A value of 1.0 means no bonus
  /// and hides the bonus panel.
  /// </summary>
  private float m_DefendersBonus = 1.0f;
  /// <summary>
  /// Null means a normal arena match; most branches below switch on this.
  /// </summary>
  private GSTournamentEvent m_Tournament;

  private void Awake()
  {
    // The info button only reveals the property tooltip, which starts hidden.
    this.m_InfoButton.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnInfoButtonClicked));
    this.m_PropertyTooltipZoop.gameObject.SetActive(false);
  }

  private void OnEnable()
  {
    // Subscribed only while enabled, so pet changes refresh slot pet icons only while the screen
    // is showing.
    PetManager.OnPetActivated += this.OnPetActivated;
  }

  private void OnDisable()
  {
    PetManager.OnPetActivated -= this.OnPetActivated;
    // Saves the loadout so the next Initialize can restore it, one PlayerPrefs key per slot.
    for (int i = 0; i < this.m_SelectedUnits.Length; i++)
    {
      Character character = this.m_SelectedUnits[i];
      // In tournament mode the slot holds a capped copy, so the owned unit with the same classID
      // is looked up to store a real unitID.
      if (this.m_Tournament != null && character != null)
      {
        character = BlitzHelper.currentUser.GetUnitByClassID(character.classID);
      }
      string key = this.m_Tournament == null ? REMEMBER_SELECTED_UNIT_KEY : REMEMBER_TOURNAMENT_UNIT_KEY;
      // An empty slot, or a tournament class the user no longer owns, is stored as INVALID_ID,
      // which Initialize skips.
      PlayerPrefs.SetInt(string.Format(key, i), character == null ? INVALID_ID : character.unitID);
    }
  }

  private void Update()
  {
    // Rechecked every frame because the coin balance can change while the screen is open.
    if (!BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, Mathf.CeilToInt(this.m_RefreshCost)))
      this.m_NewEnemyCost.color = ColorConstants.outOfResources;
    else
      this.m_NewEnemyCost.color = Color.white;
    // A press only counts when it lands on a slot panel; the first panel containing the pointer
    // wins.
    if (Input.GetMouseButtonDown(0))
    {
      for (int index = 0; index < this.m_SelectedPanels.Length; ++index)
      {
        if (Util.ScreenRectForRectTransform(this.m_SelectedPanels[index].transform as RectTransform).Contains(Input.mousePosition))
        {
          this.m_InTouch = true;
          this.m_TouchedWindowIndex = index;
          this.m_InitialTouchPosition = Input.mousePosition;
          break;
        }
      }
    }
    if (this.m_InTouch)
    {
      // A drag starts once the pointer moves more than 1% of the screen width, for example about
      // 19 pixels on a 1920-wide screen, or leaves the slot, and the slot is not locked. Once
      // OnWindowDrag empties the slot, later frames return early from it.
      if (!Input.GetMouseButton(0))
        this.m_InTouch = false;
      else if ((Vector3.Distance(Input.mousePosition, this.m_InitialTouchPosition) > Screen.width * 0.00999999977648258 || !Util.ScreenRectForRectTransform(this.m_SelectedPanels[this.m_TouchedWindowIndex].transform as RectTransform).Contains(Input.mousePosition)) && !this.m_SelectedPanels[this.m_TouchedWindowIndex].isLocked)
        this.OnWindowDrag(this.m_TouchedWindowIndex);
    }
    if (this.m_DraggingUnitID != INVALID_ID)
    {
      // Dividing by the canvas scale turns screen pixels into anchored-position units, so the tile
      // stays under the pointer on scaled canvases.
      this.m_DraggableUnitTile.GetRectTransform().anchoredPosition = Input.mousePosition / this.m_DraggableUnitTile.GetRectTransform().GetCanvasScale();
      if (!Input.GetMouseButton(0))
        this.UnitDroppedEvent();
      this.m_Dragging = true;
      for (int index = 0; index < this.m_SelectedPanels.Length; ++index)
      {
        this.m_SelectedPanels[index].Unselect();
        this.m_SelectedPanels[index].SetDragging(this.m_Dragging);
      }
    }
    else
    {
      this.m_Dragging = false;
      for (int index = 0; index < this.m_SelectedPanels.Length; ++index)
        this.m_SelectedPanels[index].SetDragging(this.m_Dragging);
    }
    if (!(this.m_ScrollBox.scrollRect != null))
      return;
    // Gradients are hidden when the content fits. Otherwise each edge shows only while there is
    // more to scroll that way: at normalized x = 0 only the right gradient is on.
    if (this.m_ScrollBox.scrollRect.viewport.rect.width > this.m_ScrollBox.scrollRect.content.rect.width)
    {
      this.m_LeftEdgeGradient.gameObject.SetActive(false);
      this.m_RightEdgeGradient.gameObject.SetActive(false);
    }
    else
    {
      this.m_LeftEdgeGradient.gameObject.SetActive(this.m_ScrollBox.scrollRect.normalizedPosition.x > Util.SUPER_LOW_PRECISION_EPSILON);
      this.m_RightEdgeGradient.gameObject.SetActive(this.m_ScrollBox.scrollRect.normalizedPosition.x < 1.0 - Util.SUPER_LOW_PRECISION_EPSILON);
    }
  }

  public void ButtonNewOpponent()
  {
    // Refreshing is unavailable in tournaments and needs enough coins for the current cost.
    if (this.m_Tournament != null || !BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, Mathf.CeilToInt(this.m_RefreshCost), true))
      return;
    // Input is blocked and the button disabled until OnNewOpponent runs.
    LoadingManager.Instance.EnableInputBlocker();
    this.m_NewEnemyButton.interactable = false;
    BrawlManager.Instance.NewOpponent(new System.Action<ServerObjects.ServerObj_Response>(this.OnNewOpponent));
  }

  private void OnNewOpponent(ServerObjects.ServerObj_Response response)
  {
    // On failure the screen is unblocked and the old opponent stays.
    if (response == null || !response.success || response.oppData == null)
    {
      LoadingManager.Instance.DisableInputBlocker();
      this.m_NewEnemyButton.interactable = true;
    }
    else
    {
      this.SetOpponenent(response);
      // On success the refresh button is re-enabled inside the brawl callback, and only when a
      // brawl comes back.
      BrawlManager.Instance.GetBrawl(brawl =>
      {
        if (brawl == null)
          return;
        // Shows the marker when the new opponent is one of the users in the player's brawl.
        this.m_InYourBrawl.SetActive(System.Linq.Enumerable.Any(brawl.users, x => x.userID == this.m_CachedOppData[0].userID));
        this.m_NewEnemyButton.interactable = true;
      });
      LoadingManager.Instance.DisableInputBlocker();
    }
  }

  private void UpdateNewOppCost(int refreshCount)
  {
    // The cost grows with the server's refresh count and is rechecked against coins in Update and
    // ButtonNewOpponent.
    this.m_RefreshCost = BrawlManager.CalculateNewOpponentCost(refreshCount);
    this.m_NewEnemyCost.text = this.m_RefreshCost.ToString();
  }

  private void UpdateEnemies()
  {
    // All enemy panels are hidden first, so only those filled below show.
    for (int index = 0; index < this.m_EnemyPanels.Length; ++index)
      this.m_EnemyPanels[index].gameObject.SetActive(false);
    this.m_EnemyUnits.Clear();
    if (this.m_CachedOppData[0].units == null)
      return;
    int powerTotal = 0;
    // Panels are filled in order by m_EnemyUnits.Count, so skipped entries (null, INVALID_ID class
    // or unknown class) leave no gaps.
    foreach (pvpUnitObj pvpUnitObj in this.m_CachedOppData[0].units.Values)
    {
      if (pvpUnitObj != null && pvpUnitObj.classID != INVALID_ID)
      {
        GSCharacter gsCharacter = GSCharacter.ByClassID(pvpUnitObj.classID);
        if (gsCharacter != null)
        {
          int exp = pvpUnitObj.exp;
          int rank = pvpUnitObj.rank;
          // Tournament previews are capped like the player's heroes: rank to the tournament rank
          // for the rarity, exp to its cap. For example, exp 5000 with a cap of 3000 becomes 3000.
          if (this.m_Tournament != null)
          {
            rank = Mathf.Min(this.m_Tournament.GetRankForRarity(gsCharacter.rarity), rank);
            int expForRarity = this.m_Tournament.GetExpForRarity(gsCharacter.rarity);
            if (exp >= expForRarity)
            {
              exp = expForRarity;
            }
          }
          Character enemyPreview = Character.FromCharacter(gsCharacter, exp, rank, pvpUnitObj.unitID);
          if (pvpUnitObj.unitKeys != null)
            enemyPreview.unitKeys = pvpUnitObj.unitKeys;
          this.m_EnemyPanels[this.m_EnemyUnits.Count].gameObject.SetActive(true);
          // The rounded power is both shown and summed, so the total matches the panel figures.
          int roundedPower = Mathf.RoundToInt(enemyPreview.displayPower);
          this.m_EnemyPanels[this.m_EnemyUnits.Count].Setup(enemyPreview);
          this.m_EnemyPanels[this.m_EnemyUnits.Count].m_HeroPower.text = roundedPower.ToString();
          if (this.m_Tournament != null)
            this.m_EnemyPanels[this.m_EnemyUnits.Count].SetLevel(enemyPreview.rarity, enemyPreview.level, enemyPreview.level >= m_Tournament.GetLevelForRarity(enemyPreview.rarity));
          this.m_EnemyPanels[this.m_EnemyUnits.Count].Unselect();
          powerTotal += roundedPower;
          this.m_EnemyUnits.Add(enemyPreview);
        }
      }
    }
    this.m_OpponentPowerTotal.text = powerTotal.ToString();
  }

  /// <summary>
  /// Takes two taps. The first tap on an unhighlighted slot highlights it (and clears other
  /// highlights); a tap on the highlighted slot empties it.
  /// </summary>
  public void ButtonClearSlot(int slotIndex)
  {
    Character selectedUnit = this.m_SelectedUnits[slotIndex];
    if (selectedUnit == null)
      return;
    if (!this.m_HeroPanelData.ContainsKey(selectedUnit.unitID))
    {
      Debug.LogError("MapHeroPicker.ButtonClearSlot: Trying to clear slot filled by a unit with an ID(" + selectedUnit.unitID + ") which does not exist in the list of owned units.");
    }
    else
    {
      if (!this.m_SelectedPanels[slotIndex].m_Selected.activeSelf)
      {
        for (int index = 0; index < this.m_SelectedPanels.Length; ++index)
          this.m_SelectedPanels[index].Unselect();
        this.m_SelectedPanels[slotIndex].Select();
      }
      else
      {
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
        // These steps restore the empty-slot look: the bounce target, placeholder sprite, hidden
        // rarity, power and level.
        this.GetComponent<ScaleBounce>().m_TargetTransforms[slotIndex].gameObject.SetActive(true);
        this.m_SelectedPanels[slotIndex].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
        this.m_SelectedPanels[slotIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
        this.m_SelectedPanels[slotIndex].m_HeroPower.transform.parent.gameObject.SetActive(false);
        this.m_SelectedPanels[slotIndex].m_MaxLevel.gameObject.SetActive(false);
        this.m_SelectedPanels[slotIndex].m_LevelText.SetActive(false);
        this.m_SelectedPanels[slotIndex].Unselect();
        this.m_SelectedPanels[slotIndex].InvalidateCharacter();
        this.m_SelectedUnits[slotIndex] = null;
        // Clearing the slot here lets the filter show the unit in the list again.
        this.UpdateSelectedHeroes();
      }
    }
  }

  private void OnWindowDrag(int slotIndex)
  {
    Character selectedUnit = this.m_SelectedUnits[slotIndex];
    if (selectedUnit == null)
      return;
    if (!this.m_HeroPanelData.ContainsKey(selectedUnit.unitID))
    {
      Debug.LogError("MapHeroPicker.OnWindowDrag: Trying to clear slot filled by a unit with an ID(" + selectedUnit.unitID + ") which does not exist in the list of owned units.");
    }
    else
    {
      Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
      // Selecting first makes ButtonClearSlot take its clearing branch right away; without it the
      // call would only highlight the slot.
      this.m_SelectedPanels[slotIndex].Select();
      this.ButtonClearSlot(slotIndex);
      // The unit that was just removed is handed to the drag, so pulling it out of a slot works
      // like picking it from the list.
      this.UnitDragStartEvent(selectedUnit, 0);
    }
  }

  private void UnitDragStartEvent(Character character, int unitIndex)
  {
    // Marking the unit selected hides it from the list through ScrollBoxFilter while it is being
    // dragged.
    this.m_HeroPanelData[character.unitID].SetSelected(true);
    this.m_ScrollBox.ApplyFilter(new System.Func<ScrollBox2DataSource, bool>(this.ScrollBoxFilter));
    // Scrolling is off during the drag so the pointer moves the tile, not the list;
    // UpdateUnitScrollRect turns it back on.
    this.m_ScrollBox.scrollRect.enabled = false;
    this.m_DraggableUnitTile.InitializeStaticCharacter(character, string.Empty);
    ZoopAnimation.StartZoop(this.m_DraggableUnitTile.gameObject, true);
    this.m_DraggingUnitID = character.unitID;
    Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_pickup");
    // Running Update now puts the tile under the pointer in the same frame the drag starts.
    this.Update();
  }

  private void UnitHoldEvent(Character character, int unitIndex)
  {
    if (character == null)
      return;
    // Holding a list hero opens its info menu instead of dragging it.
    VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, menu => menu.Setup(character, false));
  }

  private void UnitDroppedEvent()
  {
    // Both lookups give -1 when the pointer is over no panel.
    int slotIndex = System.Array.FindIndex(this.m_SelectedPanels, x => Util.ScreenRectForRectTransform(x.transform as RectTransform).Contains(Input.mousePosition));
    int enemyPanelIndex = System.Array.FindIndex(this.m_EnemyPanels, x => Util.ScreenRectForRectTransform(x.transform as RectTransform).Contains(Input.mousePosition));
    if (slotIndex >= 0)
    {
      // Dropping on a filled slot overwrites it; UpdateSelectedHeroes then clears the replaced
      // unit's selected flag so it returns to the list.
      this.LoadUnit(slotIndex, this.m_HeroPanelData[this.m_DraggingUnitID].Character);
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
			Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
    }
    else
    {
      // A drop outside the slots returns the unit to the list; a drop on an enemy panel also
      // explains the enemy side with a tooltip.
      this.m_HeroPanelData[this.m_DraggingUnitID].SetSelected(false);
      this.m_ScrollBox.ApplyFilter(new System.Func<ScrollBox2DataSource, bool>(this.ScrollBoxFilter));
      Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
      if (enemyPanelIndex >= 0)
        Tooltip.Get().OpenTooltip("PvpEnemies");
    }
    ZoopAnimation.StartZoop(this.m_DraggableUnitTile.gameObject, false);
    this.m_DraggingUnitID = INVALID_ID;
    this.UpdateUnitScrollRect();
  }

  private void UpdateUnitScrollRect()
  {
    this.m_ScrollBox.scrollRect.enabled = true;
    // Filtering changes the content width, so the position is clamped back into 0..1.
    this.m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(this.m_ScrollBox.scrollRect.horizontalNormalizedPosition);
  }

  private void LoadUnit(int selectionIndex, Character c)
  {
    // Expects c to come from m_HeroPanelData so the selected flags in UpdateSelectedHeroes find it
    // by unitID.
    this.m_SelectedUnits[selectionIndex] = c;
    this.GetComponent<ScaleBounce>().m_TargetTransforms[selectionIndex].gameObject.SetActive(false);
    this.m_SelectedPanels[selectionIndex].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
    this.m_SelectedPanels[selectionIndex].AdvancedSetUp(selectionIndex, c, null, null, new System.Action<Character, int>(this.OnPlayerUnitHold));
    this.m_SelectedPanels[selectionIndex].m_HeroPower.transform.parent.gameObject.SetActive(true);
    this.m_SelectedPanels[selectionIndex].Unselect();
    this.m_SelectedPanels[selectionIndex].m_HeroPower.text = Mathf.RoundToInt(c.displayPower).ToString();
    if (this.m_Tournament != null)
      this.m_SelectedPanels[selectionIndex].SetLevel(c.rarity, c.level, c.level >= m_Tournament.GetLevelForRarity(c.rarity));
    this.UpdateSelectedHeroes();
  }

  public void Initialize(ServerObjects.ServerObj_Response opponentData, TournamentEvent tournament = null)
  {
    // Must be set before SetOpponenent, because UpdateEnemies caps enemy previews by the
    // tournament.
    this.m_Tournament = tournament;
    int completedTutorialPlacementMatches = 0;
    // Each placement-match key the user owns counts as one finished placement match.
    for (int i = 0; i < PvpDB.s_PlacementMatchkeys.Length; ++i)
    {
      if (BlitzHelper.currentUser.keys.ContainsKey(PvpDB.s_PlacementMatchkeys[i]))
        ++completedTutorialPlacementMatches;
    }
    // Outside tournaments, the player stays in placement until every key is owned. Placement
    // opponents are replaced with fakes chosen by the completed count, and refreshing is hidden.
    bool inPlacementMatches = this.m_Tournament == null && completedTutorialPlacementMatches < PvpDB.s_PlacementMatchkeys.Length;
    if (inPlacementMatches)
      PvpDB.ReplaceEnemiesWithFakes(ref opponentData.oppData, completedTutorialPlacementMatches);
    this.SetOpponenent(opponentData);
    this.m_NewEnemyButtonFrame.SetActive(this.m_Tournament == null && !inPlacementMatches);
    this.m_DraggableUnitTile.gameObject.SetActive(false);
    this.m_PlayerName.text = GameUtil.DecodeNonAsciiString(BlitzHelper.currentUser.GetUsername());
    this.m_PlayerGuild.text = this.GetPlayerGuildText();
    this.SetupPlayerGuildFlag();
    // Tournament personal trophies are used only when tournament state exists; otherwise arena
    // trophies are shown.
    this.m_PlayerTrophyCount.text = this.m_Tournament != null && TournamentEvent.currentState != null ? TournamentEvent.currentState.personalTrophies.ToString() : BlitzHelper.currentUser.pvpTrophies.ToString();
    if (this.m_PlayerAvatarContainer != null)
    {
      PlayerAvatar playerAvatar = PlayerAvatar.Instantiate(this.m_PlayerAvatarContainer);
      playerAvatar.SetupForLocalUser(true);
    }
    string pvpTrophyIcon = UI.Util.GetPVPTrophyIcon(this.m_Tournament != null);
    this.m_PlayerTrophies.SetSprite(pvpTrophyIcon);
    this.m_OpponentTrophies.SetSprite(pvpTrophyIcon);
    if (this.m_Tournament == null)
    {
      this.m_PlayerTrophiesTooltip.SetTooltip("ArenaTrophy");
      this.m_OpponentTrophiesTooltip.SetTooltip("ArenaTrophy");
    }
    else
    {
      this.m_PlayerTrophiesTooltip.SetTooltip("TournamentTrophies");
      this.m_OpponentTrophiesTooltip.SetTooltip("TournamentTrophies");
    }
    // For example, a multiplier of 1.25 shows the panel with "25%"; at 1.0 or below the panel is
    // hidden.
    this.m_DefendersBonus = this.m_Tournament == null ? GSProperties.ByIdAsFloat("pvp opponent power multiplier") : this.m_Tournament.powerMultiplier;
    this.m_DefendersBonusPanel.SetActive(this.m_DefendersBonus > 1.0);
    this.m_DefendersBonusText.text = Mathf.RoundToInt(100f * (this.m_DefendersBonus - 1f)).ToString() + "%";
    List<UserSideQuest> cachedUserSideQuests = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();
    // A hero counts as away when its side quest is not complete and its end time is still in the
    // future. Null quests or unit lists add nothing.
    List<int> heroesInSideQuests = cachedUserSideQuests == null ? new List<int>() : cachedUserSideQuests.SelectMany(x => x != null && x.units != null && x.complete == 0L && x.endTS - DBTimeHelper.GetCurrentDBTimestamp() > 0L ? x.units : new int[0]).ToList();
    // The hero list must exist before slots are restored, because restoring looks panels up in
    // m_HeroPanelData.
    this.InitHeroes(cachedUserSideQuests, heroesInSideQuests);
    for (int i = 0; i < this.m_SelectedUnits.Length; ++i)
    {
      this.m_SelectedUnits[i] = null;
      string key = this.m_Tournament == null ? REMEMBER_SELECTED_UNIT_KEY : REMEMBER_TOURNAMENT_UNIT_KEY;
      int rememberedUnitID = PlayerPrefs.GetInt(string.Format(key, i), INVALID_ID);
      // Remembered heroes that are away on a side quest, or no longer owned, are left out and the
      // slot stays empty.
      if (rememberedUnitID != INVALID_ID && !heroesInSideQuests.Contains(rememberedUnitID))
      {
        Character character = null;
        if (BlitzHelper.currentUser.units.TryGetValue(rememberedUnitID, out character))
        {
          // Arena panels are keyed by the owned unitID. Tournament panels hold capped copies, so
          // the first panel with the same classID is used.
          if (this.m_Tournament == null)
          {
            MapHeroPanelData mapHeroPanelData = null;
            if (this.m_HeroPanelData.TryGetValue(character.unitID, out mapHeroPanelData))
            {
              this.LoadUnit(i, mapHeroPanelData.Character);
            }
          }
          else
          {
            foreach (MapHeroPanelData mapHeroPanelData in this.m_HeroPanelData.Values)
            {
              if (mapHeroPanelData.Character.classID == character.classID)
              {
                this.LoadUnit(i, mapHeroPanelData.Character);
                break;
              }
            }
          }
        }
      }
    }
    for (int index = 0; index < this.m_SelectedUnits.Length; ++index)
    {
      // Empty slots get the placeholder look that ButtonClearSlot also sets up.
      if (this.m_SelectedUnits[index] == null)
      {
        this.m_SelectedPanels[index].m_HeroPower.transform.parent.gameObject.SetActive(false);
        this.GetComponent<ScaleBounce>().m_TargetTransforms[index].gameObject.SetActive(true);
        this.m_SelectedPanels[index].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
        this.m_SelectedPanels[index].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
        this.m_SelectedPanels[index].UpdatePetDisplay();
      }
      this.m_SelectedPanels[index].Unselect();
    }
    this.UpdateSelectedHeroes();
    LoadingManager.Instance.DisableInputBlocker();
    if (this.m_OpponentAvatarContainer != null)
    {
      PlayerAvatar playerAvatar = PlayerAvatar.Instantiate(this.m_OpponentAvatarContainer);
      playerAvatar.SetupForRemoteUser(this.m_CachedOppData[0].avatarClassID, new int?(this.m_CachedOppData[0].level), 86);
    }
    this.m_InYourBrawl.SetActive(false);
    // The brawl membership check is skipped in tournaments, so the marker stays hidden.
    if (this.m_Tournament != null)
      return;
    BrawlManager.Instance.GetBrawl(brawl => this.m_InYourBrawl.SetActive(brawl != null && brawl.users.Any(x => x.userID == this.m_CachedOppData[0].userID)));
  }

  private void SetOpponenent(ServerObjects.ServerObj_Response opponentData)
  {
    // Each opponent's pets list is replaced by the result of Pet.FromServer on each entry.
    foreach (ServerObjects.pvpOppData pvpOppData in opponentData.oppData)
    {
      if (pvpOppData.pets != null)
        pvpOppData.pets = pvpOppData.pets.Select(Pet.FromServer).ToList();
    }
    BattleInitData.potentialOpponentsData = opponentData.oppData.ToList();
    this.m_CachedOppData = opponentData.oppData;
    // An empty username falls back to the localized unknown-user text.
    if (Str.IsEmpty(this.m_CachedOppData[0].username))
      this.m_OpponentName.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_UnknownUser;
    else
      this.m_OpponentName.text = GameUtil.DecodeNonAsciiString(this.m_CachedOppData[0].username);
    this.m_OpponentGuildName.text = this.GetOpponentGuildText(this.m_CachedOppData[0]);
    this.m_OpponentTrophyCount.text = this.m_CachedOppData[0].numTrophies.ToString();
    this.SetupOpponentGuildFlag(this.m_CachedOppData[0]);
    this.UpdateEnemies();
    // The new-opponent cost comes from the same response as the opponent.
    this.UpdateNewOppCost(opponentData.refreshCount);
  }

  private void InitHeroes(List<UserSideQuest> userSideQuests, List<int> heroesInSideQuests)
  {
    this.m_ScrollBox.Clear();
    int panelIndex = 0;
    // Owned heroes are listed from highest to lowest displayPower.
    foreach (Character ownedCharacter in BlitzHelper.currentUser.units.Values.OrderBy(x => x.displayPower).ToList().Reverse<Character>())
    {
      Character character = ownedCharacter;
      int unitID = character.unitID;
      bool maxLevel = false;
      // In tournaments the listed hero is a fresh character with rank and exp capped for its
      // rarity. Awaken keys for levels 1 through the owned awakened level are re-added so
      // awakening carries over.
      if (this.m_Tournament != null)
      {
        int rank = System.Math.Min(this.m_Tournament.GetRankForRarity(character.rarity), character.rank);
        int expForRarity = this.m_Tournament.GetExpForRarity(character.rarity);
        // maxLevel is judged on the owned hero's uncapped exp reaching the cap.
        maxLevel = character.GetExperience() >= expForRarity;
        Character cappedCharacter = Character.FromCharacter(GSStaticData<GSCharacter>.ByID(character.id), Mathf.Min(character.GetExperience(), expForRarity), rank, -1);
        for (int level = 1; level <= character.awakenedLevel; ++level)
          cappedCharacter.AddUnitKey(AwakenDB.s_AwakenKeys[level], 1);
        character = cappedCharacter;
      }
      MapHeroPanelData data = new MapHeroPanelData(panelIndex, character, new System.Action<Character, int>(this.ButtonUnitSelected), new System.Action<Character, int>(this.UnitDragStartEvent), new System.Action<Character, int>(this.UnitHoldEvent));
      data.SetupType = MapHeroPanelData.SetupFunction.Advanced;
      this.m_HeroPanelData.Add(character.unitID, data);
      ++panelIndex;
      int heroID = unitID;
      // Away heroes still get a panel, with their side quest attached.
      int questIndex = heroesInSideQuests.FindIndex(x => x == heroID);
      if (questIndex > -1)
      {
        Debug.Log("Away in quest!!! " + heroID);
        UserSideQuest userSideQuest = userSideQuests.FirstOrDefault(x => x != null && x.units != null && x.units.Contains(heroID));
        if (userSideQuest != null)
        {
          data.SetSideQuest(userSideQuest);
          Debug.Log("Got heroSideQuest");
        }
        else
          Debug.Log("Couldn't find userSideQuest where the hero is WTF");
      }
      if (this.m_Tournament != null)
        data.SetPowerOverrides(character.rarity, character.level, maxLevel);
      // Panels for units already in a slot start marked selected, so the filter hides them.
      foreach (Character selectedUnit in this.m_SelectedUnits)
      {
        if (selectedUnit != null && selectedUnit.unitID == character.unitID)
        {
          data.SetSelected(true);
          break;
        }
      }
    }
    this.m_ScrollBox.ApplyFilter(new System.Func<ScrollBox2DataSource, bool>(this.ScrollBoxFilter));
    this.m_ScrollBox.AddItems(this.m_HeroPanelData.Values.ToList(), this.m_UnitPanelPrefab.gameObject);
    // The list starts scrolled to its beginning.
    this.m_ScrollBox.scrollRect.horizontalNormalizedPosition = 0.0f;
  }

  private void UpdateSelectedHeroes()
  {
    // Selected flags are rebuilt from the slots rather than toggled, so a replaced or cleared unit
    // always reappears in the list.
    foreach (MapHeroPanelData mapHeroPanelData in this.m_HeroPanelData.Values)
      mapHeroPanelData.SetSelected(false);
    foreach (Character selectedUnit in this.m_SelectedUnits)
    {
      if (selectedUnit != null)
      {
        MapHeroPanelData mapHeroPanelData = null;
        if (this.m_HeroPanelData.TryGetValue(selectedUnit.unitID, out mapHeroPanelData))
          mapHeroPanelData.SetSelected(true);
      }
    }
    this.m_ScrollBox.ApplyFilter(new System.Func<ScrollBox2DataSource, bool>(this.ScrollBoxFilter));
    int powerTotal = 0;
    int selectedCount = 0;
    for (int index = 0; index < this.m_SelectedUnits.Length; ++index)
    {
      Character selectedUnit = this.m_SelectedUnits[index];
      if (selectedUnit != null)
      {
        // Each unit's power is rounded before summing so the total matches the per-slot figures.
        int roundedPower = Mathf.RoundToInt(selectedUnit.displayPower);
        powerTotal += roundedPower;
        ++selectedCount;
      }
    }
    this.m_PlayerPowerTotal.text = powerTotal.ToString();
    this.m_ScrollBox.scrollRect.horizontalNormalizedPosition = Mathf.Clamp01(this.m_ScrollBox.scrollRect.horizontalNormalizedPosition);
    bool canFight = selectedCount >= MIN_UNITS;
    this.m_StartGameButton.enabled = canFight;
    this.m_StartGameButton.GetComponent<UIDesaturater>().SetGreyscaled(!canFight);
    // The effect is shown only when the team can fight and a main-phase pvp_kills progression
    // event with action-button FX still has daily actions left.
    if (!(this.m_FightButtonEventFX != null))
      return;
    this.m_FightButtonEventFX.SetActive(false);
    if (!canFight)
      return;
    List<ProgressionEvent> phaseAll = GSSchedule.GetPhaseAll<ProgressionEvent>(ScheduleState.MainPhase);
    for (int index = 0; index < phaseAll.Count; ++index)
    {
      if (phaseAll[index].progressionType == GSProgressionEvent.ProgressionType.pvp_kills && phaseAll[index].actionButtonHasFX && phaseAll[index].GetProgress().DailyActions.HasActionsRemaining)
      {
        this.m_FightButtonEventFX.SetActive(true);
        break;
      }
    }
  }

  private void ButtonUnitSelected(Character c, int unitIndex)
  {
    // A tap places the unit in the first empty slot; when all slots are full nothing happens.
    for (int index = 0; index < this.m_SelectedUnits.Length; ++index)
    {
      if (this.m_SelectedUnits[index] == null)
      {
        this.LoadUnit(index, c);
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_drop");
        Singleton<AudioManager>.Instance.PlaySoundAndForget("ui_loadout_hero_assign");
        this.UpdateUnitScrollRect();
        break;
      }
    }
  }

  private void OnPlayerUnitHold(Character character, int index)
  {
    // Cancels the pending slot press so holding a slot does not also start a drag.
    this.m_InTouch = false;
  }

  public void StartBattle()
  {
    // The button sound plays even when the press is ignored.
    Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
    if (this.m_MatchStarted)
      return;
    bool noUnitSelected = true;
    for (int index = 0; index < this.m_SelectedUnits.Length; ++index)
    {
      if (this.m_SelectedUnits[index] != null)
      {
        noUnitSelected = false;
        break;
      }
    }
    if (noUnitSelected)
      return;
    this.m_MatchStarted = true;
    foreach (Character enemyUnit in this.m_EnemyUnits)
      enemyUnit.multiplier = this.m_DefendersBonus;
    if (this.m_Tournament == null)
      this.StartPVP();
    else
      this.StartTournament();
  }

  private void StartPVP()
  {
    List<int> unitPowers = new List<int>();
    List<int> unitIDs = new List<int>();
    // unitIDs and unitPowers stay parallel: entry i of each belongs to the same hero.
    foreach (Character selectedUnit in this.m_SelectedUnits)
    {
      if (selectedUnit != null)
      {
        unitIDs.Add(selectedUnit.unitID);
        unitPowers.Add(Mathf.RoundToInt(selectedUnit.displayPower));
      }
    }
    // The chosen team is also sent as the player's defence before the match request for opponent
    // 0.
    ServerManager.Instance.SendMSG_pvpSetPVPDefender(unitIDs, unitPowers);
    ServerObjects.pvpOppData pvpOppData = this.m_CachedOppData[0];
    ServerManager.Instance.SendMSG_pvpStartMatch(pvpOppData.userID, new System.Action<ServerObjects.ServerObj_Response>(this.OnPVPStartMatch));
  }

  private void OnPVPStartMatch(ServerObjects.ServerObj_Response respObj)
  {
    // A pvpID of 0 means the server did not start the match, and nothing further happens.
    if (respObj.pvpID == 0)
      return;
    if (this.m_EnemyUnits == null || this.m_EnemyUnits.Count <= 0)
    {
      Debug.LogError("[menu_PvpMatchFound.cs]: ERROR! a server-confirmed battle is starting with an empty list of enemies.");
    }
    else
    {
      List<Character> characters = new List<Character>();
      List<int> unitIDs = new List<int>();
      foreach (Character selectedUnit in this.m_SelectedUnits)
      {
        if (selectedUnit != null)
        {
          characters.Add(selectedUnit);
          unitIDs.Add(selectedUnit.unitID);
        }
      }
      ServerObjects.pvpOppData pvpOppData = this.m_CachedOppData[0];
      Singleton<AnalyticsManager>.Instance.DoBattleStart(respObj, null, "pvp", pvpOppData.userID, unitIDs, 0);
      // The last argument is true while any placement key is still missing, that is, while the
      // player is still in placement matches.
      BattleStart.StartMultBattle(characters, this.m_EnemyUnits, respObj.stealTokenCounts, respObj.pvpID, pvpOppData, PvpDB.s_PlacementMatchkeys.Any(key => !BlitzHelper.currentUser.keys.ContainsKey(key)));
    }
  }

  private void StartTournament()
  {
    List<int> defenderIds = new List<int>();
    foreach (Character selectedUnit in this.m_SelectedUnits)
    {
      if (selectedUnit != null)
      {
        // Slots hold capped copies, so the owned unit with the same classID supplies the ID the
        // server expects; classes the user no longer owns are dropped.
        Character unitByClassId = BlitzHelper.currentUser.GetUnitByClassID(selectedUnit.classID);
        if (unitByClassId != null)
          defenderIds.Add(unitByClassId.unitID);
      }
    }
    ServerObjects.pvpOppData pvpOppData = this.m_CachedOppData[0];
    // defenderIds is captured so the start callback can report the real IDs to analytics.
    ServerManager.Instance.SendMSG_tournamentStartMatch(pvpOppData.userID, defenderIds, resp => this.OnTournamentStart(resp, defenderIds));
  }

  private void OnTournamentStart(ServerObjects.ServerObj_Response respObj, List<int> actualHeroIDs)
  {
    // An error text or a non-zero error code only logs, and the battle is not started.
    if (!Core.Str.IsEmpty(respObj.error) || respObj.errorCode != 0)
    {
      Debug.LogError("menu_PvpMatchFound.OnTournamentStart() Failed to start match " + respObj.error + " " + respObj.errorCode);
    }
    else
    {
      List<Character> characters = new List<Character>();
      foreach (Character selectedUnit in this.m_SelectedUnits)
      {
        if (selectedUnit != null)
          characters.Add(selectedUnit);
      }
      ServerObjects.pvpOppData pvpOppData = this.m_CachedOppData[0];
      Singleton<AnalyticsManager>.Instance.DoBattleStart(respObj, null, "tournament", pvpOppData.userID, actualHeroIDs, 0);
      BattleStart.StartTournamentBattle(characters, this.m_EnemyUnits, respObj.stealTokenCounts, respObj.pvpID, pvpOppData, this.m_Tournament.mapID);
    }
  }

  private string GetPlayerGuildText()
  {
    LocalUser currentUser = BlitzHelper.currentUser;
    // A guild ID of 0 is treated as having no guild, as in SetupPlayerGuildFlag.
    if (currentUser.guild != null && currentUser.guild.guildInfo != null && currentUser.guild.guildInfo.guildID != 0)
      return currentUser.guild.guildInfo.name;
    return LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
  }

  private void SetupPlayerGuildFlag()
  {
    LocalUser currentUser = BlitzHelper.currentUser;
    if (currentUser.guild != null && currentUser.guild.guildInfo != null && currentUser.guild.guildInfo.guildID != 0)
    {
      string guildFlag = VillageManager.Instance.GetGuildFlag(currentUser.guild.guildInfo.flag);
      this.m_PlayerGuildFlag.SetSprite(guildFlag);
      this.m_PlayerGuildFlag.gameObject.SetActive(true);
      this.m_PlayerNoGuildIcon.SetActive(false);
    }
    else
    {
      this.m_PlayerGuildFlag.gameObject.SetActive(false);
      this.m_PlayerNoGuildIcon.SetActive(true);
    }
  }

  private string GetOpponentGuildText(ServerObjects.pvpOppData opponent)
  {
    // The name needs a non-zero guild ID and a non-empty name, while the flag in
    // SetupOpponentGuildFlag checks only the ID.
    if (opponent.guildID != 0 && !string.IsNullOrEmpty(opponent.guildName))
      return opponent.guildName;
    return LocUtil.Localize("TXT_SCRIPTS_Generic_NoGuild");
  }

  private void SetupOpponentGuildFlag(ServerObjects.pvpOppData opponent)
  {
    if (opponent.guildID != 0)
    {
      string guildFlag = VillageManager.Instance.GetGuildFlag(opponent.guildFlag);
      this.m_OpponentGuildFlag.SetSprite(guildFlag);
      this.m_OpponentGuildFlag.gameObject.SetActive(true);
      this.m_OpponentNoGuildIcon.SetActive(false);
    }
    else
    {
      this.m_OpponentGuildFlag.gameObject.SetActive(false);
      this.m_OpponentNoGuildIcon.SetActive(true);
    }
  }

  private void OnInfoButtonClicked()
  {
    this.m_PropertyTooltipZoop.ZoopEvent(true);
  }

  private bool ScrollBoxFilter(ScrollBox2DataSource dataSource)
  {
    MapHeroPanelData mapHeroPanelData = dataSource as MapHeroPanelData;
    // The list shows only panels whose unit is not in a slot or being dragged; anything that is
    // not MapHeroPanelData is hidden.
    return mapHeroPanelData != null && !mapHeroPanelData.Selected;
  }

  private void OnPetActivated(Pet pet, string source)
  {
    // Only the first slot holding the pet's unit is refreshed.
    for (int index = 0; index < this.m_SelectedPanels.Length; ++index)
    {
      Character character = this.m_SelectedPanels[index].GetCharacter();
      if (character != null && pet.unitID == character.unitID)
      {
        this.m_SelectedPanels[index].UpdatePetDisplay();
        break;
      }
    }
  }

  public void ChangeTopConfig()
  {
    if (!(VillageManager.Instance != null))
      return;
    VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
  }
}
