/*
 * Every request goes through Send. Send posts a named message and turns the answer into a
 * ServerObj_Response, whether or not it parses. On success it runs Apply before the caller's
 * callback, so callbacks already see updated managers. Apply spreads one answer over the currency,
 * item, key, level, unit, pet, event, stamina and guild holders, tagging each change with the
 * message name. OnLoggedIn takes the login answer by a separate path and applies only its session
 * parts. Most SendMSG_* methods only forward data. A few add their own answer handling: keys, the
 * daily reward and progression events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ServerObjects;
using UnityEngine;

/// <summary>
/// The game's messages (wire form at the top of ServerManager.cs). Each SendMSG_* posts its
/// parameters by name and calls back with the answer as a ServerObj_Response; a successful answer's
/// state changes are handed to the managers (Apply) before the callback runs.
/// </summary>
public partial class ServerManager
{
	/// <summary>
	/// Posts msg with data; turns the answer into a ServerObj_Response (rawJson = the answer's text),
	/// applies it when it succeeded, then calls back.
	/// </summary>
	private void Send(string msg, object data, Action<ServerObj_Response> callback)
	{
		// Post's callback receives the parsed answer and its raw text. Everything below runs once
		// per answer, inside that callback.
		Post(msg, data, (answer, text) =>
		{
			ServerObj_Response response;
			try
			{
				// A malformed answer shows up here as a JsonException. It becomes a failed
				// response instead of leaving the callback, so the caller's callback still runs
				// exactly once.
				response = answer.ToObject<ServerObj_Response>();
			}
			catch (JsonException e)
			{
				response = new ServerObj_Response { success = false, errorCode = ERROR_BAD_ANSWER, error = e.Message };
			}
			// This is set after either branch, so rawJson holds the answer text for failed and
			// unparsable answers too.
			response.rawJson = text;
			// Apply reads BlitzHelper.currentUser and writes into it. Before a user is logged in,
			// a successful answer's state changes are therefore dropped. Failed answers never
			// change state.
			if (response.success && BlitzHelper.currentUser != null)
			{
				Apply(response, msg);
			}
			// A null callback makes the message fire-and-forget. Its state changes still reach the
			// managers through Apply above.
			if (callback != null)
			{
				callback(response);
			}
		});
	}

	/// <summary>
	/// Hands each state change an answer carries to the manager that keeps it.
	/// </summary>
	private static void Apply(ServerObj_Response response, string source)
	{
		// This is never null here, because Send calls Apply only after checking currentUser.
		LocalUser user = BlitzHelper.currentUser;
		if (response.cur != null)
		{
			CurrencyManager.updateCurrency(response.cur, source);
		}
		// Added and removed quantities are netted per item before one UpdateItems call. For
		// example, itemsAdded {5:3, 5:2} and removedItems {5:1} give {5: 4}. An item added and
		// removed in equal amounts stays in the map with 0, so the call still happens.
		Dictionary<int, int> itemChanges = new Dictionary<int, int>();
		// A missing list counts as empty. The same ?? pattern guards the other arrays below.
		foreach (itemsAddedObj item in response.itemsAdded ?? new itemsAddedObj[0])
		{
			itemChanges[item.itemID] = (itemChanges.TryGetValue(item.itemID, out int n) ? n : 0) + item.quantity;
		}
		foreach (itemsRemovedObj item in response.removedItems ?? new itemsRemovedObj[0])
		{
			itemChanges[item.itemID] = (itemChanges.TryGetValue(item.itemID, out int n) ? n : 0) - item.quantity;
		}
		if (itemChanges.Count > 0)
		{
			ItemManager.UpdateItems(itemChanges, source);
		}
		if (response.keysAdded != null)
		{
			KeyManager.addKeys(response.keysAdded, source);
		}
		// Every entry is summed as a long, so [100, 250] adds 350 in one AddExp call. An empty
		// array adds nothing.
		if (response.userExpAdded != null && response.userExpAdded.Length > 0)
		{
			LevelManager.AddExp(response.userExpAdded.Sum(exp => (long)exp));
		}
		// Only the dictionary's values are used; its keys are ignored. ToCharacter builds each
		// unitDataObj into a Character, and UnitManager receives them all in one call.
		if (response.unitsAdded != null && response.unitsAdded.Count > 0)
		{
			UnitManager.addUnits(response.unitsAdded.Values.Select(ToCharacter).ToArray(), source);
		}
		if (response.unitData != null)
		{
			UnitManager.UnitsAltered(response.unitData, source);
		}
		if (response.unitExp != null)
		{
			UnitManager.UnitsExpAdded(response.unitExp, source);
		}
		// Unit keys go in one call per entry, unlike items. The same unit and key listed twice are
		// added twice, not merged.
		foreach (unitKeyAddObj key in response.unitKeysAdded ?? new unitKeyAddObj[0])
		{
			UnitManager.addUnitKey(key.unitID, key.keyID, key.quantity, source);
		}
		if (response.petAdded != null && response.petAdded.Length > 0)
		{
			PetManager.addPets(response.petAdded, source);
		}
		foreach (PetRemovedObj pet in response.petsRemoved ?? new PetRemovedObj[0])
		{
			PetManager.RemovePet(pet, source);
		}
		foreach (PetUnequippedObj pet in response.petsUnequipped ?? new PetUnequippedObj[0])
		{
			PetManager.UnequipPet(pet, source);
		}
		if (response.petEquipped != null)
		{
			PetManager.EquipPet(response.petEquipped, source);
		}
		if (response.petUpgraded != null)
		{
			PetManager.UpgradePet(response.petUpgraded, source);
		}
		if (response.progressionEventProgress != null)
		{
			user.SetProgressionEventProgress(response.progressionEventProgress);
		}
		// Each entry goes through the same setter as the single progressionEventProgress above,
		// and after it.
		foreach (ProgressionEventProgress progress in (response.allProgressionEventProgress ?? new Dictionary<string, ProgressionEventProgress>()).Values)
		{
			user.SetProgressionEventProgress(progress);
		}
		if (response.eventProgress != null)
		{
			user.SetEventProgress(response.eventProgress);
		}
		if (response.eventData != null)
		{
			DataManager.OverrideEventData(response.eventData);
		}
		if (response.raidEventData != null)
		{
			Singleton<RaidEventManager>.Instance.UpdateCachedDataFromServer(response.raidEventData);
		}
		// When present, dailyShopHero and dailyHeroPiecesNew replace the user's values outright.
		// When absent, the values stay as they were.
		if (response.dailyShopHero != null)
		{
			user.dailyShopHero = response.dailyShopHero;
		}
		if (response.dailyHeroPiecesNew != null)
		{
			user.dailyHeroPiecesNew = response.dailyHeroPiecesNew;
		}
		if (response.gGifts != null)
		{
			user.SetGuildGifts(response.gGifts);
		}
		// Only a stamina of 0 or more is applied. A negative value leaves StaminaManager
		// unchanged. The quick-loot stamina follows the same rule in ApplyQuickLootStamina.
		if (response.stamina >= 0f)
		{
			Singleton<StaminaManager>.Instance.SetStamina(response.stamina, response.staminaTimestamp);
		}
		ApplyQuickLootStamina(response);
		// Only the DonateTokens answer sets the chest list here. An unopenedChests list in any
		// other message's answer is left to that caller's callback.
		if (response.unopenedChests != null && source == "DonateTokens")
		{
			// The chests before the one that the donation's data tells of (DonationsPopup adds that one).
			GuildManager.Instance.SetChests(response.unopenedChests);
		}
		// The PvP and quest parts are handed on last, with the same message name as source.
		ApplyPvp(response, source);
		ApplyQuests(response, source);
	}

	private static Character ToCharacter(unitDataObj data)
	{
		// FromCharacter gets the class's row, found by classID, plus the unit's exp, rank, ID and
		// keys.
		Character unit = Character.FromCharacter(GSCharacter.ByClassID(data.classID), data.exp, data.rank, data.unitID, data.unitKeys);
		// The rank is assigned again after construction, so the returned unit carries data.rank
		// whatever FromCharacter did with it.
		unit.rank = data.rank;
		return unit;
	}

	/// <summary>
	/// The login answer's session data: the server's clock, the event schedule and raid data, the
	/// daily reward, the PvE stamina; then the quest manager starts.
	/// </summary>
	partial void OnLoggedIn(JObject answer)
	{
		// This method parses the login answer itself and applies only the parts below. It never
		// calls Apply.
		ServerObj_Response response = answer.ToObject<ServerObj_Response>();
		// A currentTime of 0 or less leaves the login time unset.
		if (response.currentTime > 0)
		{
			DBTimeHelper.SetLoginTime(response.currentTime);
		}
		// The exp always comes from the user object, not from the response.
		LevelManager.SetExp(BlitzHelper.currentUser.exp);
		// The level from the level table of the bindata bundle, which this loads for the start
		// (AccountLevelDB.ExpToLevel); a login before the start's downloads keeps the server's level.
		if (MenusABM.Exists() && MenusABM.Get().IsAssetBundleLoaded("bindata"))
		{
			// GetAccountLevel converts the same exp that SetExp was just given.
			LevelManager.SetLevel(DB.AccountLevelDB.GetAccountLevel(BlitzHelper.currentUser.exp));
		}
		if (response.eventData != null)
		{
			DataManager.OverrideEventData(response.eventData);
		}
		// The user's event progress, once the running invasions it names are scheduled.
		BlitzHelper.currentUser.SetEventProgress(answer["user"]["eventProgress"]?.ToObject<EventProgress>());
		if (response.raidEventData != null)
		{
			Singleton<RaidEventManager>.Instance.UpdateCachedDataFromServer(response.raidEventData);
		}
		// An empty or missing dailyRewardJson leaves menu_DailyRewards without a login response.
		// SendMSG_getDailyReward can set one later.
		if (!string.IsNullOrEmpty(response.dailyRewardJson))
		{
			menu_DailyRewards.SetDailyRewardsResponse(response);
		}
		// The same quick-loot rule as in Apply applies: a negative value is ignored.
		ApplyQuickLootStamina(response);
		if (response.stamina >= 0f)
		{
			Singleton<StaminaManager>.Instance.SetStamina(response.stamina, response.staminaTimestamp);
		}
		// The quest manager starts last, after time, exp, level, events and stamina are set.
		QuestManager.Instance.Init();
		// The side quests under way: their heroes are away from the start, a quest to collect badged.
		Singleton<SideQuestManager>.Instance.GetSideQuests();
	}

	private static void ApplyQuickLootStamina(ServerObj_Response response)
	{
		if (response.quickLootStamina >= 0f)
		{
			Singleton<QuickLootStaminaManager>.Instance.SetQuickLootStamina(response.quickLootStamina, response.quickLootStaminaTimestamp);
		}
	}

	/// <summary>
	/// A null list gives an empty array, so the message always carries an array, never null. For
	/// example, heroes with unit IDs 12 and 40 give [12, 40].
	/// </summary>
	private static int[] UnitIDs(IEnumerable<BattleCharacter> characters)
	{
		return characters == null ? new int[0] : characters.Select(c => c.character.unitID).ToArray();
	}

	/// <summary>
	/// Enemies are sent by class, not by unit ID. Two defeated enemies of the same class give that
	/// class ID twice.
	/// </summary>
	private static int[] ClassIDs(IEnumerable<BattleCharacter> characters)
	{
		return characters == null ? new int[0] : characters.Select(c => c.character.classID).ToArray();
	}

	// ---- the player ----

	public void SendMSG_villageGetTime(Action<ServerObj_Response> callback)
	{
		Send("villageGetTime", null, callback);
	}

	public void SendMSG_addKey(int keyID, bool unique)
	{
		// The single key is sent as keyID, but SendKeys counts it as the one-element list [keyID].
		SendKeys("addKey", new { keyID, unique }, new[] { keyID });
	}

	public void SendMSG_addKeys(int[] keyIDs, bool unique)
	{
		SendKeys("addKeys", new { keyIDs, unique }, keyIDs);
	}

	/// <summary>
	/// A key sent is counted once, as the server counts it: its count when sent plus what the answer
	/// added, whether or not the caller (the tutorials) counted it itself meanwhile.
	/// </summary>
	private void SendKeys(string msg, object data, int[] keyIDs)
	{
		// keys is the live dictionary of the user who is current at send time. The callback later
		// writes into that same dictionary.
		Dictionary<int, int> keys = BlitzHelper.currentUser.keys;
		// Distinct keeps ToDictionary from throwing on a repeated ID. A key the user does not hold
		// starts at 0.
		Dictionary<int, int> before = keyIDs.Distinct().ToDictionary(k => k, k => keys.TryGetValue(k, out int n) ? n : 0);
		Send(msg, data, response =>
		{
			// A failed answer gives no entries, which leaves whatever the caller counted locally.
			// Several entries for one key are grouped and summed.
			foreach (IGrouping<int, keyObj> added in ((response.success ? response.keysAdded : null) ?? new keyObj[0]).GroupBy(k => k.keyID))
			{
				// Trace: key 7 was held twice when sent, and the tutorial bumps it to 3 locally.
				// The answer adds one key 7, so the result is 2 + 1 = 3, not 4. This runs as
				// Send's callback, after Apply has passed the same keysAdded to KeyManager, and it
				// sets the count outright.
				keys[added.Key] = before[added.Key] + added.Sum(k => k.quantity);
			}
		});
	}

	/// <summary>
	/// quantity defaults to 1 and unique to false, and the callback may be left out.
	/// </summary>
	public void SendMSG_addItem(int itemID, int quantity = 1, bool unique = false, Action<ServerObj_Response> callback = null)
	{
		Send("addItem", new { itemID, quantity, unique }, callback);
	}

	public void SendMSG_giveUserExp(long exp)
	{
		// There is no callback, so the answer's changes reach the managers only through Apply.
		Send("giveUserExp", new { exp }, null);
	}

	public void SendMSG_changeAccountName(string name, Action<ServerObj_Response> callback)
	{
		Send("changeAccountName", new { name }, callback);
	}

	public void SendMSG_changeUserNameWithCost(string name, Action<ServerObj_Response> callback)
	{
		Send("changeUserNameWithCost", new { name }, callback);
	}

	public void SendMSG_changeAvatar(int classID, Action<ServerObj_Response> callback)
	{
		Send("changeAvatar", new { classID }, callback);
	}

	public void SendMSG_doResetableAction(ResetTimerManager.ResetType type, Action<ServerObj_Response> callback)
	{
		// The enum is sent as its int value.
		Send("doResetableAction", new { type = (int)type }, callback);
	}

	/// <summary>
	/// The answer is the day's reward state; it goes to menu_DailyRewards.
	/// </summary>
	public void SendMSG_getDailyReward(bool collect)
	{
		// Only a successful answer reaches menu_DailyRewards. A failed one is dropped, and no
		// caller is told.
		Send("getDailyReward", new { collect }, response =>
		{
			if (response.success)
			{
				menu_DailyRewards.SetDailyRewardsResponse(response);
			}
		});
	}

	// ---- quests ----

	public void SendMSG_getDailyQuests(Action<ServerObj_Response> callback)
	{
		Send("getDailyQuests", null, callback);
	}

	/// <summary>
	/// activeQuestID: the ActiveQuest's ID (the goal given), not its questID (the goal's row).
	/// </summary>
	public void SendMSG_claimQuestReward(int activeQuestID, Action<ServerObj_Response> callback)
	{
		Send("claimQuestReward", new { activeQuestID }, callback);
	}

	public void SendMSG_setDailyGoalProgress(GoalProgressObj[] goals, Action<ServerObj_Response> callback)
	{
		Send("setDailyGoalProgress", new { goals }, callback);
	}

	public void SendMSG_getSideQuests(Action<ServerObj_Response> callback)
	{
		Send("getSideQuests", null, callback);
	}

	public void SendMSG_getSideQuestsToPickFrom(Action<ServerObj_Response> callback)
	{
		Send("getSideQuestsToPickFrom", null, callback);
	}

	public void SendMSG_refreshQuestsToPickFrom(Action<ServerObj_Response> callback)
	{
		Send("refreshQuestsToPickFrom", null, callback);
	}

	/// <summary>
	/// userSideQuestID: the UserSideQuest's ID (the quest offered or taken), not its sideQuestID (the
	/// quest's row); the same for hurry, complete and collect.
	/// </summary>
	public void SendMSG_acceptSideQuest(int userSideQuestID, int[] unitIDs, float displayPower, int slot, Action<ServerObj_Response> callback)
	{
		Send("acceptSideQuest", new { userSideQuestID, unitIDs, displayPower, slot }, callback);
	}

	public void SendMSG_hurrySideQuest(int userSideQuestID, Action<ServerObj_Response> callback)
	{
		Send("hurrySideQuest", new { userSideQuestID }, callback);
	}

	public void SendMSG_completeSideQuest(int userSideQuestID, Action<ServerObj_Response> callback)
	{
		Send("completeSideQuest", new { userSideQuestID }, callback);
	}

	public void SendMSG_collectSideQuest(int userSideQuestID, Action<ServerObj_Response> callback)
	{
		Send("collectSideQuest", new { userSideQuestID }, callback);
	}

	// ---- battles ----

	public void SendMSG_battleOver(bool win, FriendshipObj[] friendships, List<BattleCharacter> usedHeroes, List<BattleCharacter> defeatedEnemies, int wave, Action<ServerObj_Response> callback, int bossDamage = 0)
	{
		// battleID and eventID are read from BattleInitData when this is called, so the call must
		// come before that data is set up for another battle. Heroes go as unit IDs and enemies as
		// class IDs. bossDamage defaults to 0.
		Send("battleOver", new
		{
			battleID = BattleInitData.GetBattleID(),
			win,
			friendships,
			unitIDs = UnitIDs(usedHeroes),
			defeatedClassIDs = ClassIDs(defeatedEnemies),
			wave,
			bossDamage,
			eventID = BattleInitData.eventID,
		}, callback);
	}

	// ---- summons, shop, crafting ----

	public void SendMSG_villageSummon(string summonKeyID, int quantity, Action<ServerObj_Response> callback)
	{
		Send("villageSummon", new { summonKeyID, quantity }, callback);
	}

	public void SendMSG_villageCraft(int craftingID, string source, int trackingValue, Action<ServerObj_Response> callback, int quantity = 1)
	{
		// quantity comes last, after the callback, and defaults to 1.
		Send("villageCraft", new { craftingID, source, trackingValue, quantity }, callback);
	}

	public void SendMSG_storeNonIAPPurchase(string storeItemID, string source, Action<ServerObj_Response> callback)
	{
		Send("storeNonIAPPurchase", new { storeItemID, source }, callback);
	}

	public void SendMSG_buyKitsuneChips(int amount, Action<ServerObj_Response> callback)
	{
		Send("buyKitsuneChips", new { amount }, callback);
	}

	public void SendMSG_getUserGachaItems(string gachaBoxID, Action<ServerObj_Response> callback)
	{
		Send("getUserGachaItems", new { gachaBoxID }, callback);
	}

	public void SendMSG_BuyGacha(string gachaBoxID, Action<ServerObj_Response> callback)
	{
		Send("BuyGacha", new { gachaBoxID }, callback);
	}

	// ---- pets ----

	public void SendMSG_villageSellPet(List<int> petIDs, Action<ServerObj_Response> callback)
	{
		Send("villageSellPet", new { petIDs }, callback);
	}

	public void SendMSG_villageUpgradePet(int petID, int upgrades, Action<ServerObj_Response> callback)
	{
		Send("villageUpgradePet", new { petID, upgrades }, callback);
	}

	public void SendMSG_villageEquipPet(int petID, int unitID, Action<ServerObj_Response> callback)
	{
		Send("villageEquipPet", new { petID, unitID }, callback);
	}

	public void SendMSG_villageUnequipPet(int petID, int unitID, Action<ServerObj_Response> callback)
	{
		Send("villageUnequipPet", new { petID, unitID }, callback);
	}

	public void SendMSG_villageActivatePet(int petID, int unitID, Action<ServerObj_Response> callback)
	{
		Send("villageActivatePet", new { petID, unitID }, callback);
	}

	// ---- PvP, brawl, tournament ----

	public void SendMSG_pvpGetBrawl(Action<ServerObj_Response> callback)
	{
		Send("pvpGetBrawl", null, callback);
	}

	public void SendMSG_getEndedBrawl(Action<ServerObj_Response> callback)
	{
		Send("getEndedBrawl", null, callback);
	}

	public void SendMSG_pvpGetOpponents(Action<ServerObj_Response> callback)
	{
		Send("pvpGetOpponents", null, callback);
	}

	public void SendMSG_pvpRefreshOpponents(Action<ServerObj_Response> callback)
	{
		Send("pvpRefreshOpponents", null, callback);
	}

	public void SendMSG_pvpSetPVPDefender(List<int> unitIDs, List<int> unitPowers)
	{
		// The defender data is sent without a callback. A successful answer still runs Apply.
		Send("pvpSetPVPDefender", new { unitIDs, unitPowers }, null);
	}

	public void SendMSG_pvpStartMatch(int opponentID, Action<ServerObj_Response> callback)
	{
		Send("pvpStartMatch", new { opponentID }, callback);
	}

	public void SendMSG_pvpEndMatch(int pvpID, int opponentID, bool win, List<object> heroes, List<object> enemies, List<BattleCharacter> defeatedEnemies, Dictionary<int, int> stealTokenCounts, string opponentGuildName, int opponentGuildFlag, List<object> heroPets, List<object> enemyPets, Action<ServerObj_Response> callback)
	{
		// heroes, enemies and both pet lists go as given. Only defeatedEnemies is reduced to class
		// IDs.
		Send("pvpEndMatch", new
		{
			pvpID,
			opponentID,
			win,
			heroes,
			enemies,
			defeatedClassIDs = ClassIDs(defeatedEnemies),
			stealTokenCounts,
			opponentGuildName,
			opponentGuildFlag,
			heroPets,
			enemyPets,
		}, callback);
	}

	public void SendMSG_getWorldPVPRankings(int minRank, int maxRank, Action<ServerObj_Response> callback)
	{
		Send("getWorldPVPRankings", new { minRank, maxRank }, callback);
	}

	public void SendMSG_getBigBrawlRankings(int seasonID, int minRank, int maxRank, Action<ServerObj_Response> callback)
	{
		Send("getBigBrawlRankings", new { seasonID, minRank, maxRank }, callback);
	}

	public void SendMSG_claimBigBrawlRewards(Action<ServerObj_Response> callback)
	{
		Send("claimBigBrawlRewards", null, callback);
	}

	public void SendMSG_GetTournamentEventInfo(Action<ServerObj_Response> callback)
	{
		Send("GetTournamentEventInfo", null, callback);
	}

	public void SendMSG_tournamentGetOpponent(Action<ServerObj_Response> callback)
	{
		Send("tournamentGetOpponent", null, callback);
	}

	public void SendMSG_tournamentStartMatch(int opponentID, List<int> unitIDs, Action<ServerObj_Response> callback)
	{
		Send("tournamentStartMatch", new { opponentID, unitIDs }, callback);
	}

	public void SendMSG_tournamentEndMatch(int opponentID, bool win, int kills, Action<ServerObj_Response> callback)
	{
		Send("tournamentEndMatch", new { opponentID, win, kills }, callback);
	}

	public void SendMSG_TournamentCollectGuildReward(Action<ServerObj_Response> callback)
	{
		Send("TournamentCollectGuildReward", null, callback);
	}

	public void SendMSG_TournamentCollectPersonalReward(Action<ServerObj_Response> callback)
	{
		Send("TournamentCollectPersonalReward", null, callback);
	}

	// ---- guild ----

	public void SendMSG_GuildGetOtherGuildInfo(int guildID, bool withMembers, Action<ServerObj_Response> callback)
	{
		Send("GuildGetOtherGuildInfo", new { guildID, withMembers }, callback);
	}

	public void SendMSG_getGuildItem(Action<ServerObj_Response> callback)
	{
		Send("getGuildItem", null, callback);
	}

	public void SendMSG_redeemGuildItem(int guildGiftID, int count, Action<ServerObj_Response> callback)
	{
		Send("redeemGuildItem", new { guildGiftID, count }, callback);
	}

	public void SendMSG_DonateTokens(int tokenItemID, int amount, int titanID, Action<ServerObj_Response> callback)
	{
		Send("DonateTokens", new { tokenItemID, amount, titanID }, callback);
	}

	// ---- events and leaderboards ----

	public void SendMSG_GetLeaderboardRanking(string scheduleItemID, Action<ServerObj_Response> callback)
	{
		Send("GetLeaderboardRanking", new { scheduleItemID }, callback);
	}

	public void SendMSG_GetLeaderboardUserAndGuildPoints(string scheduleItemID, Action<ServerObj_Response> callback)
	{
		Send("GetLeaderboardUserAndGuildPoints", new { scheduleItemID }, callback);
	}

	public void SendMSG_GetEventPlayerLeaderboard(string eventID, int fromRank, Action<ServerObj_Response> callback)
	{
		Send("GetEventPlayerLeaderboard", new { eventID, fromRank }, callback);
	}

	public void SendMSG_GetEventGuildLeaderboard(string eventID, int fromRank, Action<ServerObj_Response> callback)
	{
		Send("GetEventGuildLeaderboard", new { eventID, fromRank }, callback);
	}

	public void SendMSG_GetEventPlayerLeaderboardAtUserRange(string eventID, Action<ServerObj_Response> callback)
	{
		Send("GetEventPlayerLeaderboardAtUserRange", new { eventID }, callback);
	}

	public void SendMSG_GetEventGuildLeaderboardAtUserRange(string eventID, Action<ServerObj_Response> callback)
	{
		Send("GetEventGuildLeaderboardAtUserRange", new { eventID }, callback);
	}

	public void SendMSG_GetEventPointsForGuildUsers(string eventID, int guildID, Action<ServerObj_Response> callback)
	{
		Send("GetEventPointsForGuildUsers", new { eventID, guildID }, callback);
	}

	public void SendMSG_CollectPersonalLeaderboardReward(string eventID, Action<ServerObj_Response> callback)
	{
		Send("CollectPersonalLeaderboardReward", new { eventID }, callback);
	}

	public void SendMSG_CollectGuildLeaderboardReward(string eventID, Action<ServerObj_Response> callback)
	{
		Send("CollectGuildLeaderboardReward", new { eventID }, callback);
	}

	public void SendMSG_GetPersonalEventSchedule(string eventID, Action<ServerObj_Response> callback)
	{
		Send("GetPersonalEventSchedule", new { eventID }, callback);
	}

	/// <summary>
	/// Calls back with the event's progress, or null when the answer has none.
	/// </summary>
	public void SendMSG_eventGetProgressionEventProgress(string eventID, Action<ProgressionEventProgress> callback)
	{
		// The ServerObj_Response is reduced to its progress for the caller. On success, Apply has
		// already passed that progress to the user by then.
		Send("eventGetProgressionEventProgress", new { eventID }, response =>
		{
			if (callback != null)
			{
				// A failed answer gives null, the same as a successful answer without progress, so
				// the caller cannot tell the two apart.
				callback(response.success ? response.progressionEventProgress : null);
			}
		});
	}

	public void SendMSG_eventCollectProgressionReward(string eventID, string goalID, Action<ServerObj_Response> callback)
	{
		Send("eventCollectProgressionReward", new { eventID, goalID }, callback);
	}

	public void SendMSG_eventCollectChallengeEventBattleRewards(string battleID, Action<ServerObj_Response> callback)
	{
		Send("eventCollectChallengeEventBattleRewards", new { battleID }, callback);
	}

	public void SendMSG_GetRaidEventData(string eventID, Action<ServerObj_Response> callback)
	{
		Send("GetRaidEventData", new { eventID }, callback);
	}

	public void SendMSG_GetRaidEventTeams(string eventID, Action<ServerObj_Response> callback)
	{
		Send("GetRaidEventTeams", new { eventID }, callback);
	}

	public void SendMSG_GetRaidEventBoost(string eventID, Action<ServerObj_Response> callback)
	{
		Send("GetRaidEventBoost", new { eventID }, callback);
	}

	public void SendMSG_UseRaidEventBoostItem(string eventID, int itemID, Action<ServerObj_Response> callback)
	{
		Send("UseRaidEventBoostItem", new { eventID, itemID }, callback);
	}

	public void SendMSG_UpdateRaidEventTeam(string eventID, int[] unitIDs, Action<ServerObj_Response> callback)
	{
		Send("UpdateRaidEventTeam", new { eventID, unitIDs }, callback);
	}

	public void SendMsg_TeamShareRaid(int damage, string teamUserName, BattleCharacter[] heroes, Action<ServerObj_Response> callback)
	{
		// The heroes are reduced to unit IDs, and a null array sends an empty array.
		Send("TeamShareRaid", new { damage, teamUserName, unitIDs = UnitIDs(heroes) }, callback);
	}

	// ---- news and notifications ----

	public void SendMSG_GetNews(string language, Action<ServerObj_Response> callback)
	{
		Send("GetNews", new { language }, callback);
	}

	public void SendMSG_NewsRead(string[] newsIDs, Action<ServerObj_Response> callback)
	{
		Send("NewsRead", new { newsIDs }, callback);
	}

	public void SendMSG_scheduleRichIOSNotification(string notificationType, int periodSeconds, string message, string image, Action<ServerObj_Response> callback)
	{
		// periodSeconds is a whole number of seconds.
		Send("scheduleRichIOSNotification", new { notificationType, periodSeconds, message, image }, callback);
	}

	public void SendMSG_cancelRichIOSNotification(string notificationID, Action<ServerObj_Response> callback)
	{
		Send("cancelRichIOSNotification", new { notificationID }, callback);
	}
}
