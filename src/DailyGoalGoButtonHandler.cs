/*
 * Sends the player from a daily quest's "GO!" button to the screen where that quest can be worked
 * on. OnGoButtonClicked switches on the quest's goal type. Hero goals use
 * GetCharacterUnitIdForQuest with a predicate to pick a unit from the current user's roster, then
 * open the hero collection on a chosen tab, or the hero grid when no unit fits. Battle and
 * quick-loot goals search the battle database for a matching battle and store its zone, difficulty
 * and map index in PlayerPrefs, so the map menu opens with it preselected. Other goals open a
 * fixed menu, and the class keeps no state between calls.
 */
using UnityEngine;
using System.Collections.Generic;

using static DB.BattleDB;
using static DB.QuestDB;

public class DailyGoalGoButtonHandler
{
	public void OnGoButtonClicked(QuestDaily questData)
	{
		// The stored integer is cast straight to GoalType, so any value without a case here,
		// LevelCharacter included, reaches the default branch and only logs a warning.
		GoalType goalType = (GoalType)questData.goalType;
		switch (goalType)
		{
		case GoalType.Summon:
			VillageManager.Instance.ButtonSummoner();
			break;
		case GoalType.UseExp:
			OpenMenuForPotionQuest(questData);
			break;
		case GoalType.LevelPet:
			OpenMenuForLevelPetQuest(questData);
			break;
		case GoalType.EquipPet:
			OpenMenuForEquipPetQuest(questData);
			break;
		case GoalType.RankupHero:
			OpenMenuForRankUpHeroQuest(questData);
			break;
		case GoalType.LevelSkill:
			OpenMenuForLevelUpSkillQuest(questData);
			break;
		case GoalType.KillMonsters:
		case GoalType.TypeHunt:
		case GoalType.WinBattle:
		case GoalType.FriendshipCombo:
		case GoalType.DealDamage:
			OpenMenuForBattleQuest(questData);
			break;
		case GoalType.BrawlComplete:
		case GoalType.BrawlChampion:
			VillageManager.Instance.OpenMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, (menu_Pvp menu) => { menu.Setup(); });
			break;
		case GoalType.QuickLoot:
			OpenMenuForQuickLootQuest(questData);
			break;
		case GoalType.CreateOrJoinGuild:
			OpenMenuForCreateOrJoinGuild(questData);
			break;
		case GoalType.CompleteOtherGoals:
			// The Go button should never be clicked for the CompleteOtherGoals type, because the animating progress bar should block the press
			Debug.LogErrorFormat("'GO!' button was clicked for quest with type CompleteOtherGoals. This should not be possible. Quest ID: {0}", questData.ID);
			break;
		case GoalType.CompleteSideQuest:
			VillageManager.Instance.ButtonQuests();
			break;
		case GoalType.CompleteDungeonFloor:
			VillageManager.Instance.OpenMenu<menu_DraftDungeon>(VillageManager.MenuType.Menu_DraftDungeon, (menu_DraftDungeon menu) => { menu.Setup(); });
			break;
		default:
			Debug.LogWarningFormat("'GO!' button was clicked for goal type without handler: {0}", goalType);
			break;
		}
	}

	private void OpenMenuForPotionQuest(QuestDaily questData)
	{
		// A unit qualifies for an experience-potion quest only while its level is still below its
		// maximum level.
		int unitID = GetCharacterUnitIdForQuest(questData, (Character character) => { return character.level < character.maxLevel; });
		OpenCharacterMenuForQuest(unitID, questData, menu_HeroCollections.MenuState.NONE, (menu_HeroCollections menu) =>
		{
			menu.ButtonTemp_Exp();
		});
	}

	private void OpenMenuForLevelPetQuest(QuestDaily questData)
	{
		int unitID = GetCharacterUnitIdForQuest(questData, CharacterHasPetToLevelUp);
		OpenCharacterMenuForQuest(unitID, questData, menu_HeroCollections.MenuState.PETS);
	}

	private void OpenMenuForEquipPetQuest(QuestDaily questData)
	{
		// GetCharacterUnitIdForQuest returns 0 when nothing matches. A unit with no pets at all is
		// preferred, then any unit with a free slot, and if both searches give 0 the hero grid
		// opens.
		int unitID = GetCharacterUnitIdForQuest(questData, CharacterHasNoPetEquipped);
		if (unitID == 0)
		{
			unitID = GetCharacterUnitIdForQuest(questData, CharacterHasEmptyPetSlot);
		}
		OpenCharacterMenuForQuest(unitID, questData, menu_HeroCollections.MenuState.PETS);
	}

	private void OpenMenuForRankUpHeroQuest(QuestDaily questData)
	{
		int unitID = GetCharacterUnitIdForQuest(questData, (Character character) =>
		{
			return character.canRankUp;
		});
		OpenCharacterMenuForQuest(unitID, questData, menu_HeroCollections.MenuState.PROFILE);
	}

	private void OpenMenuForLevelUpSkillQuest(QuestDaily questData)
	{
		int unitID = GetCharacterUnitIdForQuest(questData, CharacterHasSkillToLevelUp);
		OpenCharacterMenuForQuest(unitID, questData, menu_HeroCollections.MenuState.SKILLS);
	}

	private void OpenMenuForQuickLootQuest(QuestDaily questData)
	{
		// We want to find a battle that can be quicklooted right now that meets the requirements for the quest.
		// If we don't find any battle which meets the requirements, we'll still open the map menu, but there is a chance the quest won't be possible at the moment.
		BattleDBItem battleToQuickLoot = null;
		// The first qualifying battle in the dictionary's enumeration order is taken, and no sort
		// is applied.
		foreach (BattleDBItem battle in DB.BattleDB.GetAllBattles().Values)
		{
			if (this.BattleCanBeQuickLooted(battle) && this.BattleMeetsQuickLootQuestRequirements(battle, questData))
			{
				battleToQuickLoot = battle;
				break;
			}
		}

		if (battleToQuickLoot != null)
		{
			int mapIndex = GetMapIndexForBattle(battleToQuickLoot);
			// If the battle can't be found in its zone list (-1), the stored selection is left as
			// it was.
			if (mapIndex >= 0)
			{
				// The location preference is written as zoneID minus one, so a battle in zone 3 is
				// stored as location 2.
				PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, battleToQuickLoot.zoneID - 1);
				PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_DIFFICULTY_PREFKEY, battleToQuickLoot.difficulty);
				PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, mapIndex);
			}
		}
		else
		{
			// With no candidate battle only the difficulty is set, and location and mission keep
			// whatever was stored before.
			PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_DIFFICULTY_PREFKEY, questData.reqBattleDifficulty);
		}
		VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Map);
	}

	private void OpenMenuForCreateOrJoinGuild(QuestDaily questData)
	{
		VillageManager.Instance.ButtonGuilds();
	}

	private void OpenCharacterMenuForQuest(int unitID, QuestDaily questData, menu_HeroCollections.MenuState menuState, System.Action<menu_HeroCollections> onMenuOpened = null)
	{
		// 0 is the "no unit" result of GetCharacterUnitIdForQuest.
		if (unitID != 0) // A unit was found to work with
		{
			VillageManager.Instance.SetBottomVisible(false);
			VillageManager.Instance.SetTopVisible(true, false, true, false, false, false, false, true);
			VillageManager.Instance.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, (menu_HeroCollections menu) =>
{
				// Setup and SetMenuState run before the optional callback, so a callback such as
				// ButtonTemp_Exp acts on a menu already showing the chosen unit and tab.
				menu.Setup(true, unitID);
				menu.SetMenuState((int)menuState);
				if (onMenuOpened != null)
				{
					onMenuOpened(menu);
				}
			});
		}
		else // No unit was found to work with, take player to the hero grid so they can pick one
		{
			VillageManager.Instance.OpenMenu<menu_HeroGrid>(VillageManager.MenuType.Menu_HeroGrid, (menu_HeroGrid menu) => { menu.Setup(); });
		}
	}

	

	/// <summary>
	/// Returns the unitID of the strongest suitable unit, or 0 if none qualifies.
	/// </summary>
	private int GetCharacterUnitIdForQuest(QuestDaily questData, System.Predicate<Character> predicate)
	{
		List<Character> characters = new List<Character>(BlitzHelper.currentUser.units.Values);
		// The copy is sorted by displayPower descending, so with powers 500, 800 and 650 the units
		// are checked in the order 800, 650, 500.
		characters.Sort((Character x, Character y) => { return y.displayPower.CompareTo(x.displayPower); });
		foreach (Character character in characters)
		{
			if (CharacterIsValidForQuest(character, questData) && predicate(character)) // Found character
			{
				return character.unitID;
			}
			// For LevelCharacter goals a unit of the required class is returned even when the
			// property check or predicate fails, and reqClass 0 matches the first, strongest unit.
			if (questData.goalType == (int)GoalType.LevelCharacter)
			{
				if (CharacterHasClassID(character, questData.reqClass))
				{
					return character.unitID;
				}
			}
		}

		return 0;
	}

	private bool CharacterIsValidForQuest(Character character, QuestDaily questData)
	{
		return CharacterHasReqProperty(character, questData.reqProperty) && CharacterHasClassID(character, questData.reqClass);
	}

	private bool CharacterHasReqProperty(Character character, string property)
	{
		// An empty requirement matches every unit; otherwise a case-insensitive match on rarity,
		// affinity or race is enough.
		return string.IsNullOrEmpty(property) ||
			string.Compare(property, character.rarityName, true) == 0 ||
			string.Compare(property, character.affinity, true) == 0 ||
			string.Compare(property, character.race, true) == 0;
	}

	private bool CharacterHasClassID(Character character, int classID)
	{
		// classID 0 means no class requirement.
		return classID == 0 || character.classID == classID;
	}

	private bool CharacterHasPetToLevelUp(Character character)
	{
		Pet[] equippedPets = character.GetAllEquippedPets();
		foreach (Pet pet in equippedPets)
		{
			// A pet whose level is below its owner's can still be levelled, for example a level 18
			// pet on a level 20 hero.
			if (pet.level < character.level)
			{
				return true;
			}
		}
		return false;
	}

	private bool CharacterHasNoPetEquipped(Character character)
	{
		return character == null ? false : character.GetAllEquippedPets().Length == 0;
	}

	private bool CharacterHasEmptyPetSlot(Character character)
	{
		// Fewer than three equipped pets counts as having a free slot.
		return character == null ? false : character.GetAllEquippedPets().Length < 3;
	}

	private bool CharacterHasSkillToLevelUp(Character character)
	{
		GSSkillUpgrade upgrade = GSSkillUpgrade.GetNextSkillUpgrade(character);
		// With no next upgrade the skill can't be levelled, so the unit is rejected.
		if (upgrade != null)
		{
			int cost = upgrade.coins;
			int quantity = upgrade.quantity;
			GSItem gems = DB.ItemDB.GetItem(upgrade.gemItemID);
			int gemCount = 0;
			// gemCount stays 0 when the user holds none of the upgrade's gem item, which fails the
			// quantity check.
			BlitzHelper.currentUser.items.TryGetValue(gems.ID, out gemCount);
			return gemCount >= quantity && BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, cost);
		}
		return false;
	}

	private void OpenMenuForBattleQuest(QuestDaily questData)
	{
		// The quest's type field is read as a BattleType. Tournament and any unlisted value open
		// no menu.
		BattleType reqBattleType = (BattleType)questData.type;
		switch (reqBattleType)
		{
		case BattleType.Any:
		case BattleType.PVE:
			OpenPveMenuForQuest(questData);
			break;
		case BattleType.PVP:
			VillageManager.Instance.OpenMenu<menu_Pvp>(VillageManager.MenuType.Menu_Pvp, (menu_Pvp menu) => { menu.Setup(); });
			break;
		case BattleType.Draft:
			VillageManager.Instance.OpenMenu<menu_DraftDungeon>(VillageManager.MenuType.Menu_DraftDungeon, (menu_DraftDungeon menu) => { menu.Setup(); });
			break;
		case BattleType.Tournament:
			break;
		}
	}

	private void OpenPveMenuForQuest(QuestDaily questData, System.Predicate<BattleDBItem> predicate = null)
	{
		// OpenMenuForBattleQuest passes no predicate, so only the quest's own fields filter
		// battles.
		BattleDBItem battleForQuest = GetBattleForQuest(questData, predicate);
		if (battleForQuest != null)
		{
			int mapIndex = GetMapIndexForBattle(battleForQuest);
			if (mapIndex >= 0)
			{
				PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_LOCATION_PREFKEY, battleForQuest.zoneID - 1);
				PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_DIFFICULTY_PREFKEY, battleForQuest.difficulty);
				PlayerPrefs.SetInt(MapMissionPicker.LAST_SELECTED_MISSION_PREFKEY, mapIndex);
			}
		}
		else
		{
			PlayerPrefs.SetInt(menu_Map.LAST_SELECTED_DIFFICULTY_PREFKEY, questData.reqBattleDifficulty);
		}
		VillageManager.Instance.OpenMenu(VillageManager.MenuType.Menu_Map);
	}

	private BattleDBItem GetBattleForQuest(QuestDaily questData, System.Predicate<BattleDBItem> predicate = null)
	{
		// A quest with no property, class or zone requirement gets no battle, and only its
		// difficulty is stored at the caller.
		if (QuestHasBattleRequirements(questData))
		{
			foreach (BattleDBItem battle in DB.BattleDB.GetAllBattles().Values)
			{
				// The battle's difficulty must be at least the required one, and a zone of 0
				// allows any zone while otherwise the zones must match. The required class must be
				// among the battle's units, and the required property must match one unit's
				// character definition.
				if (questData.reqBattleDifficulty <= battle.difficulty &&
					(questData.battleZoneID == 0 || (battle.zoneID > 0 && questData.battleZoneID == battle.zoneID)) &&
					(questData.reqClass == 0 || BattleContainsClassID(battle, questData.reqClass)) &&
					(string.IsNullOrEmpty(questData.reqProperty) || BattleContainsProperty(battle, questData.reqProperty)) &&
					(predicate == null || predicate(battle)))
				{
					return battle;
				}
			}
		}
		return null;
	}

	private bool QuestHasBattleRequirements(QuestDaily questData)
	{
		return !string.IsNullOrEmpty(questData.reqProperty) || questData.reqClass != 0 || questData.battleZoneID != 0;
	}

	private bool BattleContainsClassID(BattleDBItem battle, int classID)
	{
		if (battle != null && battle.units != null)
		{
			foreach (BattleUnitDBItem battleUnit in battle.units)
			{
				if (battleUnit != null && battleUnit.classID == classID)
				{
					return true;
				}
			}
		}
		return false;
	}

	private bool BattleContainsProperty(BattleDBItem battle, string property)
	{
		if (battle != null && battle.units != null)
		{
			foreach (BattleUnitDBItem battleUnit in battle.units)
			{
				if (battleUnit != null)
				{
					GSCharacter character = GSCharacter.ByClassID(battleUnit.classID);
					if (character != null)
					{
						// Each unit's class is looked up as a GSCharacter, and its affinity,
						// rarity or race is compared to the property without regard to case.
						if (character.affinity.Equals(property, System.StringComparison.OrdinalIgnoreCase) ||
							character.rarityName.Equals(property, System.StringComparison.OrdinalIgnoreCase) ||
							character.race.Equals(property, System.StringComparison.OrdinalIgnoreCase))
						{
							return true;
						}
					}
				}
			}
		}
		return false;
	}

	private bool BattleCanBeQuickLooted(BattleDBItem battle)
	{
		if (battle != null)
		{
			int resetTime = DB.BattleDB.GetBattlePieceResetTime(battle.ID);
			// A battle is quick-lootable when it names a nonzero quick-loot key, the user holds
			// that key, and its piece reset timestamp is now or past.
			return (battle.needKeyQuickLoot != 0 &&
				BlitzHelper.currentUser.keys.ContainsKey(battle.needKeyQuickLoot) &&
				DBTimeHelper.SecondsUntilTimestamp(resetTime) <= 0);
		}
		return false;
	}

	private bool BattleMeetsQuickLootQuestRequirements(BattleDBItem battle, QuestDaily questData)
	{
		if (battle != null && questData != null)
		{
			// Only difficulty and zone are checked here; class and property requirements are
			// ignored for quick loot.
			return questData.reqBattleDifficulty <= battle.difficulty && (questData.battleZoneID == 0 || questData.battleZoneID == battle.zoneID);
		}
		return false;
	}

	private int GetMapIndexForBattle(BattleDBItem battle)
	{
		// The map index is the battle's position among same-zone, same-difficulty battles sorted
		// by ID ascending. IDs 12, 5 and 9 sort to 5, 9, 12, so battle 9 gets index 1, and -1
		// means not found.
		List<BattleDBItem> battlesInZone = DB.BattleDB.GetBattlesInZone(battle.zoneID, battle.difficulty);
		battlesInZone.Sort((BattleDBItem x, BattleDBItem y) => { return x.ID.CompareTo(y.ID); });
		for (int i = 0; i < battlesInZone.Count; i++)
		{
			if (battlesInZone[i].ID == battle.ID)
			{
				return i;
			}
		}
		return -1;
	}
}
