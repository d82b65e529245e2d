/*
 * Builds one entry of the side-quest pick list. Initialize loads the quest definition, fills in
 * the name, description and full duration, and wires the button. LoadSlots then lays out the hero
 * slots and tooltips and ends by calling SetDifficulty to grade the quest. Heroes tied up in
 * cached side quests that are still running and incomplete count as unavailable throughout.
 * Clicking stores this entry's difficulty in menu_SideQuests.slotDifficulty for the current slot
 * before the callback runs; SideQuestFrame reads the same table for its chest sprite.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using DB;
using Core;
using ServerObjects;

public class SideQuestListItem : MonoBehaviour
{
  public Text questName;
  public Text questDescription;
  public Text timeLeft;
  public Text difficultyText;
  /// <summary>
  /// Set by SetDifficulty to "Hard", "Medium" or "Easy".
  /// </summary>
  public string difficulty;
  public Button button;
  public MapHeroPanel[] slotData;
  /// <summary>
  /// Free heroes per affinity, counted in LoadSlots and decremented by each affinity requirement; a
  /// hero whose affinity is not one of these five keys makes the increment throw.
  /// </summary>
  public Dictionary<string, int> unitCounter = new Dictionary<string, int> { { "Dark", 0 }, { "Wyld", 0 }, { "Gaea", 0 }, { "Elemental", 0 }, { "Mirror", 0 } };
  /// <summary>
  /// Number of slots that demand each affinity; only used to build the tips text.
  /// </summary>
  public Dictionary<string, int> affinityCounter = new Dictionary<string, int> { { "Dark", 0 }, { "Wyld", 0 }, { "Gaea", 0 }, { "Elemental", 0 }, { "Mirror", 0 } };
  public int sideQuestID;
  Image buttonImage;
  public System.Action<UserSideQuest> buttonClickCb;
  SideQuestDB.SideQuest currentSideQuest;
  private UserSideQuest currentUserQuest;
  public SpriteSwapper difficultyBanner;
  public SpriteSwapper chestImage;
  /// <summary>
  /// Set by LoadSlots when the quest can't be started; this class never clears it.
  /// </summary>
  private bool greyButton;
  public TooltipButton buttonGO;
  public TooltipButton infoButton;

  public SideQuestDB.SideQuest GetCurrentSideQuest()
  {
    return currentSideQuest;
  }

  public void Initialize(UserSideQuest userSidequest)
  {
    buttonImage = button.GetComponent<Image>();
    buttonGO.enabled = false;
    currentSideQuest = SideQuestDB.GetSideQuestById(userSidequest.sideQuestID);
    currentUserQuest = userSidequest;

    if (currentSideQuest == null)
    {
      Debug.LogError("quest is null userSideQuest.ID" + userSidequest.ID + " userSidequest.sideQuestID" + userSidequest.sideQuestID);
    }
    sideQuestID = userSidequest.sideQuestID;
    questName.text = currentSideQuest.localizedName;
    questDescription.text = currentSideQuest.localizedDescription;
    // Hours to seconds; this shows the full quest length, not time left.
    float duration = currentSideQuest.duration * 60 * 60;
    timeLeft.text = TimeStringConverter.SecToString((int)duration, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
    // The lambda captures userSidequest, so clicks report the quest passed to this call.
    button.onClick.AddListener(() => { ButtonClicked(userSidequest); });
    LoadSlots();
  }

  void ButtonClicked(UserSideQuest userSideQuest)
  {
    Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.GENERIC);
    if (buttonClickCb != null)
    {
      // SetDifficulty runs at the end of LoadSlots, so the stored value is the grade computed at
      // Initialize.
      menu_SideQuests.slotDifficulty[menu_SideQuests.currentSlot] = difficulty;
      buttonClickCb(userSideQuest);
    }
  }

  public void LoadSlots()
  {
    List<UserSideQuest> cachedUserSideQuests = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();
    // Unit IDs from cached quests that are not complete and whose endTS is still in the future; a
    // null cache gives an empty list.
    List<int> heroesInSideQuests = cachedUserSideQuests != null ? cachedUserSideQuests.SelectMany(x => (x != null && x.units != null && x.complete == 0 && x.endTS - DBTimeHelper.GetCurrentDBTimestamp() > 0) ? x.units : new int[] { }).ToList() : new List<int>();

    List<Character> availableHeroesList = BlitzHelper.currentUser.units.Values.Where(x => !heroesInSideQuests.Contains(x.unitID)).ToList();
    // Greyed when every quest slot is taken, a required character is missing, or no hero is free.
    if(menu_SideQuests.AreQuestSlotsFull() || !menu_SideQuests.HasRequiredCharactersForSideQuest(currentUserQuest, availableHeroesList) ||
      availableHeroesList.Count == 0)
    {
      greyButton = true;
    }
    if (menu_SideQuests.AreQuestSlotsFull())
      buttonGO.SetTooltip("SideQuestsFull");
    foreach (Character charac in availableHeroesList)
    {
      unitCounter[charac.affinity]++;
    }
    string tips = I2.Loc.ScriptLocalization.TXT_UI_Generic_Required + ": ";
    string proccesedStringClasses = string.Empty;
    string proccesedStringAffinities = string.Empty;
    int countEmpty = 0;
    bool classIDFound = false;
    int lastSlot = 0;

    // Requirement i applies to slot i; slots past the end of the requirement list, or with an
    // unknown type, are free choice.
    for (int i = 0; i < currentSideQuest.heroCount; i++)
    {
      lastSlot = i;
      slotData[i].gameObject.SetActive(true);
      TooltipButton heroButton = slotData[i].GetComponentInChildren<TooltipButton>();
      if (currentSideQuest.reqs != null && currentSideQuest.reqs.Count > 0 && i < currentSideQuest.reqs.Count)
      {
        if (currentSideQuest.reqs[i].type == "classID")
        {
          GSCharacter gsChar = GSCharacter.ByClassID(currentSideQuest.reqs[i].valueAsInt);
          // The first free hero of that class, or null, which desaturates the slot.
          Character userChar = availableHeroesList.FirstOrDefault(x => x.classID == currentSideQuest.reqs[i].valueAsInt);

          if (heroButton != null && userChar != null)
          {
            heroButton.SetCustomTooltipWithImage(userChar.localizedDisplayName + " " + userChar.localizedName,
              userChar.localizedStory, userChar.image);
          }

          if (gsChar != null)
          {
            // A comma goes in only when the previous slot was also a class requirement.
            string comma = classIDFound ? ", " : string.Empty;
            proccesedStringClasses += comma + gsChar.localizedDisplayName;
          }
          SetCharacterSlot(currentSideQuest.reqs[i].valueAsInt, i, userChar == null);
          classIDFound = true;
        }
        else if (currentSideQuest.reqs[i].type == "affinity")
        {
          affinityCounter[currentSideQuest.reqs[i].valueAsString]++;
          // The pre-decrement uses up one free hero of that affinity; e.g. two Dark slots with one
          // free Dark hero give 0 then -1, so the second slot is desaturated and the button
          // greyed.
          int size = --unitCounter[currentSideQuest.reqs[i].valueAsString];
          if (size < 0)
          {
            greyButton = true;
          }
          if (heroButton != null)
          {
            heroButton.SetCustomTooltipWithImage(I2.Loc.ScriptLocalization.TXT_SCRIPTS_SideQuests_Affinity.ToUpper(), LocUtil.LocalizeEnum(currentSideQuest.reqs[i].valueAsString), "Frame_" + currentSideQuest.reqs[i].valueAsString);
          }
          SetCharacterSlot(currentSideQuest.reqs[i].valueAsString, i, i, size < 0);
          classIDFound = false;
        }
        else
        {
          if (heroButton != null)
          {
            heroButton.SetCustomTooltipWithImage(I2.Loc.ScriptLocalization.TXT_SCRIPTS_SideQuests_EmptySlot.ToUpper(), I2.Loc.ScriptLocalization.TXT_SCRIPTS_SideQuests_SlotAnyType, "PvP_Empty_Slot");
          }
          classIDFound = false;
          countEmpty++;
          SetCharacterSlot(i);
        }
      }
      else
      {
        if (heroButton != null)
        {
          heroButton.SetCustomTooltipWithImage(I2.Loc.ScriptLocalization.TXT_SCRIPTS_SideQuests_EmptySlot.ToUpper(), I2.Loc.ScriptLocalization.TXT_SCRIPTS_SideQuests_PutAnyType, "PvP_Empty_Slot");
        }
        classIDFound = false;
        countEmpty++;
        SetCharacterSlot(i);
      }
    }
    tips += proccesedStringClasses;
    int count = 0;
    foreach (KeyValuePair<string, int> pair in affinityCounter)
    {
      // Lists only affinities with a positive count, such as "2 Dark, ". Here count is the key's
      // position among the five, so keys at a position at or past heroCount get a trailing space
      // instead of a comma.
      string comma = count >= currentSideQuest.heroCount ? " " : ", ";
      if (pair.Value > 0)
        proccesedStringAffinities += pair.Value + " " + LocUtil.LocalizeEnum(pair.Key) + comma;
      ++count;
    }
    if (count > 0)
    {
      tips += "\n";
    }
    tips += proccesedStringAffinities;
    if (countEmpty > 0)
    {
      // Singular or plural word depending on the number of free-choice slots.
      string s = countEmpty > 1 ? I2.Loc.ScriptLocalization.TXT_SCRIPTS_SideQuests_Heroes.ToLower() : I2.Loc.ScriptLocalization.TXT_SCRIPTS_SideQuests_Hero.ToLower();
      tips += I2.Loc.ScriptLocalization.TXT_SCRIPTS_SideQuests_YourChoice + ": " + countEmpty + " " + s;
    }
    infoButton.SetCustomTooltip(currentSideQuest.localizedName, tips);
    // Hides the panels after the last used slot, up to index 5.
    for (int i = lastSlot + 1; i < 6; i++)
    {
      slotData[i].gameObject.SetActive(false);
    }
    // Removing every listener makes the entry unclickable, and enabling buttonGO turns on its
    // tooltip, e.g. "SideQuestsFull".
    if (greyButton)
    {
      Image bg = button.GetComponent<Image>();
      bg.color = ColorConstants.buttonGrey;
      button.onClick.RemoveAllListeners();
      buttonGO.enabled = true;
    }
    SetDifficulty(availableHeroesList, heroesInSideQuests);
  }
  /// <summary>
  /// Class requirement: that class's portrait with its rarity frame, no plus icon and the power
  /// label hidden.
  /// </summary>
  public void SetCharacterSlot(int classID, int slot, bool desaturate = false)
	{
		slotData[slot].SimpleSetUp(classID, 0);
		slotData[slot].m_HeroPower.transform.parent.gameObject.SetActive(false);
    slotData[slot].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(true);
    slotData[slot].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
    slotData[slot].m_CharacterPortrait.Desaturate(desaturate);
    slotData[slot].Unselect();
  }
  /// <summary>
  /// Affinity requirement: affinity art with no rarity frame; reqIndex is not read here.
  /// </summary>
  public void SetCharacterSlot(string affinity, int slot, int reqIndex, bool desaturate = false)
  {
    slotData[slot].AffinitySetUp(affinity);
		slotData[slot].m_HeroPower.transform.parent.gameObject.SetActive(false);
		slotData[slot].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
    slotData[slot].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(false);
    slotData[slot].m_CharacterPortrait.Desaturate(desaturate);
    slotData[slot].Unselect();
  }
  /// <summary>
  /// Free-choice slot: the empty-slot sprite with the plus icon.
  /// </summary>
  public void SetCharacterSlot(int slot, bool desaturate = false)
	{
		slotData[slot].m_HeroPower.transform.parent.gameObject.SetActive(false);
    slotData[slot].m_CharacterPortrait.m_RarityImage.gameObject.SetActive(false);
    slotData[slot].m_CharacterPortrait.m_CharacterImage.SetSprite("PvP_Empty_Slot");
    slotData[slot].m_CharacterPortrait.m_iconPlus.gameObject.SetActive(true);
    slotData[slot].m_CharacterPortrait.Desaturate(desaturate);
    slotData[slot].Unselect();
	}

  public void RewardChestClicked()
  {
    SideQuestDB.SideQuest sideQuest = SideQuestDB.GetSideQuestById(currentUserQuest.sideQuestID);
    menu_SideQuests.RewardChestClicked(sideQuest);
  }

  /// <summary>
  /// Estimates the strongest team available. Each requirement takes the highest-displayPower free
  /// hero that matches it, and the remaining heroCount - reqs.Count places go to the strongest
  /// heroes left. A requirement no hero can meet adds nothing, which lowers team power.
  /// </summary>
  public void SetDifficulty(List<Character> availableHeroes, List<int> heroesInSideQuests)
  {
    availableHeroes = availableHeroes.OrderByDescending(x => x.displayPower).ToList();
    int heroesToPickCount = currentSideQuest.heroCount - currentSideQuest.reqs.Count;
    List<UserSideQuest> cachedUserSideQuests = Singleton<SideQuestManager>.Instance.GetCachedUserSideQuests();

    List<Character> teamHeroes = new List<Character>();
    foreach (SideQuestDB.SideQuestRequirements req in currentSideQuest.reqs)
    {
      Character hero = null;

      switch (req.type)
      {
        case "classID":
          int classID = req.valueAsInt;
          if (classID > 0)
          {
            hero = availableHeroes.FirstOrDefault(x => x.classID == classID);
          }
          else
          {
            Debug.LogError("Invalid side quest classID requirement: " + req.valueAsString);
          }
          break;
        case "affinity":
          string temp = req.valueAsString;
          hero = availableHeroes.FirstOrDefault(x => x.affinity == temp);
          break;
        default:
          Debug.LogError("Unsupported side quest hero requirement type: " + req.type);
          break;
      }

      if (hero != null)
      {
        teamHeroes.Add(hero);
        availableHeroes.Remove(hero);
      }
      else
      {
        Debug.Log("Character is null and couldn't add to team");
      }
      
    }

    // The list is sorted strongest first, so FirstOrDefault takes the strongest remaining hero;
    // the loop stops early when heroes run out.
    for (int i = 0; i < heroesToPickCount && availableHeroes.Count > 0; i++)
    {
      Character hero = availableHeroes.FirstOrDefault();
      teamHeroes.Add(hero);
      availableHeroes.Remove(hero);
    }

    var teamPower = teamHeroes.Sum(x => x.displayPower);
    // Team power over quest power, times a configured modifier; a score of 0.4 or less is Hard,
    // 0.7 or less is Medium, anything above is Easy.
    var difficultyScore = (teamPower / currentSideQuest.power) * GSProperties.ByIdAsFloat("side quests difficulty modifier");

    // The internal names differ from the labels shown: "Hard" displays the Doom text and "Medium"
    // displays the Hard text.
    if (difficultyScore <= 0.4f)
    {
      chestImage.SetSprite("Chest_Corbie_Hard");
      difficultyBanner.myImg.color = ColorConstants.difficultyDoom;
      difficultyText.text = I2.Loc.ScriptLocalization.TXT_UI_Map_Doom;
      difficulty = "Hard";
    }
    else if (difficultyScore <= 0.7f)
    {
      chestImage.SetSprite("Chest_Corbie_Medium");
      difficultyBanner.myImg.color = ColorConstants.difficultyHard;
      difficultyText.text = I2.Loc.ScriptLocalization.TXT_UI_Map_Hard;
      difficulty = "Medium";
    }
    else
    {
      chestImage.SetSprite("Chest_Corbie");
      difficultyBanner.myImg.color = ColorConstants.difficultyEasy;
      difficultyText.text = I2.Loc.ScriptLocalization.TXT_UI_Map_Easy;
      difficulty = "Easy";
    }
  }
}
