// Part of the game server stand-in: the story battles, from the battle tables (src/Bundles/bindata
// BattleDB.json: each battle's need key, win key, stamina cost and rewards; GSCrafting/GSCraftingItem for
// the loot rolls) and the account levels (maxStamPVE).
//   battleStart  an unlocked battle (the user holds its need key) and the user's units: spends its
//                stamina (PvE stamina fills one point every GSProperties "stamina regen seconds" up to
//                the level's maxStamPVE) and opens the battle; answers stamina and staminaTimestamp
//   battleOver   the open battle of that ID ends. A win grants the battle's rewards: its currency
//                (minCurrency..maxCurrency of currencyType), user exp, unit exp to each unit sent
//                (minExp..maxExp each), the hero piece roll (heroPieceCraftingID, heroPieceDropPct) and
//                the loot rolls (craftingID2, craftingID3); the first win also its win key and first-win
//                item (not a quick loot's, Messages.QuickLoot.cs). A loss grants nothing (the stamina stays spent). The running events count a win
//                (Messages.Events.cs): the XP event's multiplier, the invasion's, the challenge's (the
//                battle's eventID) and the progression events' progress; a raid's battle (its eventID)
//                pays its damage to the raid instead.
// The login answers the PvE stamina as battleStart does (stamina and staminaTimestamp).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class Messages
{
	// errorCode values of this part's refusals.
	public const int BATTLE_LOCKED = 30;        // the user lacks the battle's need key
	public const int NOT_ENOUGH_STAMINA = 31;
	public const int BATTLE_NOT_STARTED = 32;   // battleOver for a battle that battleStart did not open

	private const string STAMINA_REGEN_PROPERTY = "stamina regen seconds";

	private partial class User
	{
		// PvE stamina as of pveStaminaTime; below 0: full.
		public float pveStamina = -1f;
		public long pveStaminaTime;
		// The battle battleStart opened (0: none) and the units sent into it.
		public int openBattleID;
		public int[] openBattleUnits = new int[0];
	}

	private JObject m_Battles;

	// A running raid's battle (GSRaidEventPhase) is open to a guild's members whatever their map's keys.
	private bool RaidBattleOpen(User user, int battleID)
	{
		return GuildOf(user) != null && RunningRaids().Any(raid => m_Data.Table("GSRaidEventPhase").OfType<JObject>()
			.Any(phase => (string)phase["eventID"] == raid && (int)phase["battleID"] == battleID));
	}

	private JObject Msg_battleStart(User user, JObject data)
	{
		int battleID = (int)data["battleID"];
		JObject battle = Battle(battleID);
		if (battle == null) return Error(UNKNOWN_ID, "no battle " + battleID);
		int needKey = (int?)battle["needKey"] ?? 0;
		if (needKey != 0 && !user.keys.ContainsKey(needKey) && !RaidBattleOpen(user, battleID)) return Error(BATTLE_LOCKED, "battle " + battleID + " needs key " + needKey);
		int[] unitIDs = data["unitIDs"] is JArray units ? units.Select(u => (int)u).ToArray() : new int[0];
		if (unitIDs.Length == 0 || unitIDs.Any(id => !user.units.ContainsKey(id))) return Error(BAD_REQUEST, "battle " + battleID + ": units not the user's");

		int cost = (int?)battle["staminaCost"] ?? 0;
		float stamina = Stamina(user);
		if (stamina < cost) return Error(NOT_ENOUGH_STAMINA, "battle " + battleID + " costs " + cost + " stamina, " + stamina + " left");
		SpendStamina(user, cost);
		user.openBattleID = battleID;
		user.openBattleUnits = unitIDs;

		JObject answer = Ok();
		answer["battleID"] = battleID;
		answer["stamina"] = Stamina(user);
		answer["staminaTimestamp"] = user.pveStaminaTime;
		return answer;
	}

	private JObject Msg_battleOver(User user, JObject data)
	{
		int battleID = (int)data["battleID"];
		JObject battle = Battle(battleID);
		if (battle == null) return Error(UNKNOWN_ID, "no battle " + battleID);
		// The intro's scripted battles (the intro map, 2000) are started by the client's tutorial, not by battleStart.
		if (user.openBattleID != battleID && ((int?)battle["mapID"] ?? 0) != 2000) return Error(BATTLE_NOT_STARTED, "battle " + battleID + " was not started");
		int[] unitIDs = user.openBattleUnits;
		user.openBattleID = 0;
		user.openBattleUnits = new int[0];

		JObject answer = Ok();
		answer["battleID"] = battleID;
		string eventID = (string)data["eventID"];
		if (eventID != null && m_Data.Row("GSRaidEvent", eventID) != null) return RaidBattleOver(user, eventID, data, answer);
		if (!((bool?)data["win"] ?? false)) return answer;
		float xpMultiplier = BattleXpMultiplier(user);

		JObject reward = battle["reward"] as JObject ?? new JObject();
		JArray keysAdded = new JArray();
		Dictionary<int, int> items = new Dictionary<int, int>();
		int winKey = (int?)battle["winKey"] ?? 0;
		if (winKey != 0 && !user.keys.ContainsKey(winKey) && !((bool?)data["quickLoot"] ?? false))
		{
			user.keys[winKey] = 1;
			keysAdded.Add(new JObject { ["keyID"] = winKey, ["quantity"] = 1 });
			AddLoot(items, (int?)reward["firstWinItemID"] ?? 0, 1);
		}

		int currencyType = (int?)reward["currencyType"] ?? 2;
		int currency = Roll((int?)reward["minCurrency"] ?? 0, (int?)reward["maxCurrency"] ?? 0);
		JArray curAdded = new JArray();
		if (currency > 0)
		{
			user.currency[currencyType] = (user.currency.TryGetValue(currencyType, out long held) ? held : 0) + currency;
			curAdded.Add(new JObject { ["amount"] = currency, ["currencyType"] = currencyType });
		}

		int userExp = (int?)reward["userExp"] ?? 0;
		user.exp += userExp;
		user.level = m_Data.LevelForExp(user.exp);

		JArray unitExp = new JArray();
		foreach (int unitID in unitIDs)
		{
			JObject unit = user.units[unitID];
			unit["exp"] = (int)unit["exp"] + (int)(Roll((int?)reward["minExp"] ?? 0, (int?)reward["maxExp"] ?? 0) * xpMultiplier);
			unitExp.Add(new JObject { ["unitID"] = unitID, ["exp"] = unit["exp"] });
		}

		if (m_Random.NextDouble() < ((double?)reward["heroPieceDropPct"] ?? 1.0))
		{
			RollLoot(items, (int?)reward["heroPieceCraftingID"] ?? 0);
		}
		RollLoot(items, (int?)reward["craftingID2"] ?? 0);
		RollLoot(items, (int?)reward["craftingID3"] ?? 0);
		List<string> tokenEvents = ProgressionTokens(user, battle, unitIDs, data["defeatedClassIDs"]?.ToObject<int[]>() ?? new int[0], items);
		JArray itemsAdded = new JArray();
		foreach (KeyValuePair<int, int> item in items)
		{
			user.items[item.Key] = (user.items.TryGetValue(item.Key, out int n) ? n : 0) + item.Value;
			itemsAdded.Add(new JObject { ["itemID"] = item.Key, ["quantity"] = item.Value });
		}

		answer["keysAdded"] = keysAdded;
		answer["itemsAdded"] = itemsAdded;
		answer["cur"] = JObject.FromObject(user.currency);
		answer["curAdded"] = curAdded;
		answer["userExpAdded"] = new JArray(userExp);
		answer["unitExp"] = unitExp;
		answer["allProgressionEventProgress"] = new JObject(tokenEvents.Select(id => new JProperty(id, ProgressionProgress(user, id))));
		if (xpMultiplier != 1f) answer["xpMultipliersApplied"] = new JObject(unitIDs.Select(id => new JProperty(id.ToString(), xpMultiplier)));
		JObject eventProgress = new JObject { ["invasionEventProgress"] = InvasionProgress(user, battleID) };
		ChallengeBattleWon(user, eventID, battleID, eventProgress);
		answer["eventProgress"] = eventProgress;
		return answer;
	}

	// The battle of that ID in BattleDB.json, or null.
	private JObject Battle(int battleID)
	{
		if (m_Battles == null)
		{
			string path = Path.Combine(GameServer.FindRepositoryRoot(), "src", "Bundles", "bindata", "BattleDB.json");
			m_Battles = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
		}
		return (m_Battles["battles"] as JArray ?? new JArray()).OfType<JObject>().FirstOrDefault(b => (int?)b["ID"] == battleID);
	}

	private float StaminaMax(User user)
	{
		JToken level = m_Data.AccountLevels[user.level.ToString()];
		return level == null ? 0f : (float?)level["maxStamPVE"] ?? 0f;
	}

	// What was held as of its time, which the client fills on from there as Points does (full: the maximum now).
	private void Login_Battle(User user, JObject answer)
	{
		answer["stamina"] = user.pveStamina < 0f ? StaminaMax(user) : user.pveStamina;
		answer["staminaTimestamp"] = user.pveStamina < 0f ? Now() : user.pveStaminaTime;
	}

	private float Stamina(User user)
	{
		return Points(user.pveStamina, user.pveStaminaTime, StaminaMax(user), STAMINA_REGEN_PROPERTY);
	}

	private void SpendStamina(User user, int cost)
	{
		SpendPoints(ref user.pveStamina, ref user.pveStaminaTime, StaminaMax(user), STAMINA_REGEN_PROPERTY, cost);
	}

	// What the user holds now of a stamina: what was held at its time (below 0: full) plus a point a
	// regen period since, up to the maximum.
	private float Points(float held, long time, float max, string regenProperty)
	{
		if (held < 0f || held >= max) return held < 0f ? max : held;
		int regen = m_Data.PropertyInt(regenProperty);
		long filled = regen > 0 ? (Now() - time) / regen : long.MaxValue;
		return (float)Math.Min(max, held + filled);
	}

	// The points filled so far are kept; the time of the point filling now goes on.
	private void SpendPoints(ref float held, ref long time, float max, string regenProperty, int cost)
	{
		float now = Points(held, time, max, regenProperty);
		int regen = m_Data.PropertyInt(regenProperty);
		if (held < 0f || held >= max || now >= max || regen <= 0) time = Now();
		else time += (long)(now - held) * regen;
		held = now - cost;
	}

	private int Roll(int min, int max)
	{
		return max <= min ? min : m_Random.Next(min, max + 1);
	}

	// One item of the crafting's list, picked by weight, in a quantity between its min and max.
	private void RollLoot(Dictionary<int, int> items, int craftingID)
	{
		if (craftingID == 0) return;
		List<JObject> entries = m_Data.Table("GSCraftingItem").OfType<JObject>().Where(e => (int?)e["craftingID"] == craftingID).ToList();
		int total = entries.Sum(e => (int?)e["weight"] ?? 1);
		if (total <= 0) return;
		int pick = m_Random.Next(total);
		foreach (JObject entry in entries)
		{
			pick -= (int?)entry["weight"] ?? 1;
			if (pick < 0)
			{
				AddLoot(items, (int)entry["itemID"], Roll((int?)entry["min"] ?? 1, (int?)entry["max"] ?? 1));
				return;
			}
		}
	}

	// Items the game's data does not hold are left out.
	private void AddLoot(Dictionary<int, int> items, int itemID, int quantity)
	{
		if (itemID == 0 || quantity <= 0 || m_Data.Item(itemID) == null) return;
		items[itemID] = (items.TryGetValue(itemID, out int n) ? n : 0) + quantity;
	}
}
