// Part of the game server stand-in: the messages of the heroes, summons, gacha, shop and pets (the
// client's SendMSG_* of src/ServerManager.Messages.cs and src/ServerManager.Heroes.cs). Each answer is
// computed from the request, the user and the game's data:
//   villageSummon        spends the summon key (GSSummonKey.itemID) and draws a hero of the key's
//                        summon group (GSSummonGroup), a rarity drawn by the key's chances: a hero
//                        the user lacks joins whole (as the summoner reads it), an owned one gives
//                        its tokens (the row's pieces, else by rarity); each summon gives "star points
//                        per summon" (currency 4, the summoner's star bar), and each "star points per
//                        star key" of them turn into the "star key item" (GSProperties)
//   storeNonIAPPurchase  a store item (GSStoreItems) bought with currency or items: its crafting's
//                        requirements or its multipurpose item's consume rows; gives what they make
//                        (a stamina item, as the stamina refill's potion: its val0 of PvE stamina a
//                        piece, above the maximum too; the answer's stamina and staminaTimestamp)
//   storeIAPPurchase     a paid store item: the GSIAP row's item
//   villageCraft         a crafting (GSCraftingRequirement -> GSCraftingItem), quantity times; an
//                        awakening crafting (AwakenDB) gives the unit named by trackingValue its key
//   buyKitsuneChips      coins for crowns at "crowns per kitsune chip"
//   getUserGachaItems, BuyGacha, BuyTieredGacha
//                        a gacha box (GSGachaBox, GSGachaList): each list entry can be drawn as many
//                        times as its Quantity; a resettable box fills again once empty
//   villageUseExpItems   experience items (GSItemAttributes val1) on a hero, up to its rank's cap
//   villageRankUpUnit    spends the hero's tokens and coins of GSCharacterRankUp
//   villageEquipPet, villageUnequipPet, villageActivatePet, villageUpgradePet, villageSellPet
// The login answer's user holds the pets (Login_Heroes). The free summon's key comes with the reset
// timer's message (doResetableAction, Messages.Quests.cs).
// Refusals: NOT_ENOUGH_CURRENCY when short of currency, items or tokens; UNKNOWN_ID for an id the
// data or the user lacks; BAD_REQUEST for a request the rules forbid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class Messages
{
	private const int COIN_TYPE = 2;
	private const int STAR_POINTS = 4;
	private const int MAX_PET_LEVEL = 60;

	// GSItem categories (src/ItemCategory.cs).
	private const int ITEM_PACK = 2;
	private const int ITEM_UNIT = 3;
	private const int ITEM_GIVE_CURRENCY = 10;
	private const int ITEM_SPIRIT_PET = 12;
	private const int ITEM_STAMINA = 18;

	// CraftingDB's requirement types.
	private const int REQ_ITEM = 1;
	private const int REQ_KEY = 2;
	private const int REQ_CURRENCY = 3;

	// GSCrafting's type of an awakening.
	private const int CRAFTING_AWAKEN = 3;

	private static readonly string[] RARITY_NAMES = { "", "common", "rare", "very rare", "epic", "legendary" };

	private partial class User
	{
		public int nextPetID = 1;
		public Dictionary<int, JObject> pets = new Dictionary<int, JObject>();
		// gacha box -> list entry -> draws left
		public Dictionary<string, Dictionary<string, int>> gachaLeft = new Dictionary<string, Dictionary<string, int>>();
	}

	// The costs and gains of one message, written into its answer by ChangesAnswer().
	private sealed class Changes
	{
		public readonly User user;
		public readonly JArray itemsAdded = new JArray();
		public readonly JArray removedItems = new JArray();
		public readonly JArray curAdded = new JArray();
		public readonly JObject unitsAdded = new JObject();
		public readonly JArray petAdded = new JArray();
		public bool currencyChanged;
		public bool staminaChanged;

		public Changes(User user)
		{
			this.user = user;
		}
	}

	// The login answer's "user" holds the user's pets: petID -> pet.
	private void Login_Heroes(User user, JObject answer)
	{
		answer["user"]["pets"] = new JObject(user.pets.Select(p => new JProperty(p.Key.ToString(), p.Value.DeepClone())));
	}

	// ---- summons ----

	private JObject Msg_villageSummon(User user, JObject data)
	{
		JObject key = m_Data.Row("GSSummonKey", (string)data["summonKeyID"]);
		if (key == null) return Error(UNKNOWN_ID, "no summon key " + data["summonKeyID"]);
		int quantity = Math.Max(1, (int?)data["quantity"] ?? 1);
		int keyItem = (int)key["itemID"];
		if (ItemsHeld(user, keyItem) < quantity) return Error(NOT_ENOUGH_CURRENCY, "no summon key " + keyItem + " held");
		List<JObject> group = m_Data.Table("GSSummonGroup").OfType<JObject>().Where(row => (string)row["summonGroupID"] == (string)key["summonGroupID"]).ToList();
		if (group.Count == 0) return Error(UNKNOWN_ID, "summon group " + key["summonGroupID"] + " is empty");

		Changes changes = new Changes(user);
		TakeItem(changes, keyItem, quantity);
		for (int i = 0; i < quantity; i++)
		{
			JObject row = DrawFromGroup(key, group);
			JObject hero = m_Data.Row("GSCharacter", (string)row["characterID"]);
			int classID = (int)hero["classID"];
			int? piecesMin = (int?)row["heroPiecesMin"];
			bool owned = user.units.Values.Any(u => (int)u["classID"] == classID);
			if (!owned)
			{
				AddUnit(changes, classID);
			}
			else
			{
				int pieces = piecesMin ?? DuplicatePieces((int)hero["rarity"]);
				int piecesMax = Math.Max(pieces, (int?)row["heroPiecesMax"] ?? pieces);
				GiveItem(changes, (int)hero["tokenItemID"], m_Random.Next(pieces, piecesMax + 1));
			}
		}
		GiveCurrency(changes, STAR_POINTS, quantity * m_Data.PropertyInt("star points per summon"));
		int perStarKey = m_Data.PropertyInt("star points per star key");
		if (perStarKey > 0 && SpendCurrency(changes, STAR_POINTS, perStarKey))
		{
			GiveItem(changes, m_Data.PropertyInt("star key item"), 1);
		}
		return ChangesAnswer(changes);
	}

	// A rarity drawn by the key's chances among the rarities the group holds, then one of the
	// group's heroes of that rarity; with no chance left for any of them, any hero of the group.
	private JObject DrawFromGroup(JObject key, List<JObject> group)
	{
		string[] chanceFields = { null, "commonChance", "rareChance", "veryRareChance", "epicChance", "legendaryChance" };
		Dictionary<int, List<JObject>> byRarity = new Dictionary<int, List<JObject>>();
		foreach (JObject row in group)
		{
			JObject hero = m_Data.Row("GSCharacter", (string)row["characterID"]);
			int rarity = hero == null ? 0 : (int)hero["rarity"];
			if (rarity < 1 || rarity > 5) continue;
			if (!byRarity.ContainsKey(rarity)) byRarity[rarity] = new List<JObject>();
			byRarity[rarity].Add(row);
		}
		double total = byRarity.Keys.Sum(r => (double?)key[chanceFields[r]] ?? 0);
		if (total <= 0) return group[m_Random.Next(group.Count)];
		double roll = m_Random.NextDouble() * total;
		foreach (int rarity in byRarity.Keys.OrderBy(r => r))
		{
			roll -= (double?)key[chanceFields[rarity]] ?? 0;
			if (roll < 0) return byRarity[rarity][m_Random.Next(byRarity[rarity].Count)];
		}
		List<JObject> last = byRarity[byRarity.Keys.Max()];
		return last[m_Random.Next(last.Count)];
	}

	// The pieces an owned hero of a whole-hero row turns into: "<Rarity>TokenCostBase".
	private int DuplicatePieces(int rarity)
	{
		string[] names = { "", "Common", "Rare", "VeryRare", "Epic", "Legendary" };
		return Math.Max(1, m_Data.PropertyInt(names[Math.Max(0, Math.Min(5, rarity))] + "TokenCostBase"));
	}

	// ---- the shop ----

	private JObject Msg_storeNonIAPPurchase(User user, JObject data)
	{
		JObject storeItem = m_Data.Row("GSStoreItems", (string)data["storeItemID"]);
		if (storeItem == null) return Error(UNKNOWN_ID, "no store item " + data["storeItemID"]);
		if ((int?)storeItem["IAPID"] > 0) return Error(BAD_REQUEST, "store item " + data["storeItemID"] + " is paid for in the app store");
		JObject gachaBox = m_Data.Table("GSGachaBox").OfType<JObject>().FirstOrDefault(b => (int?)b["StoreItem"] == (int)storeItem["id"]);
		if (gachaBox != null) return BuyFromBox(user, gachaBox, 1, null);

		Changes changes = new Changes(user);
		int craftingID = (int?)storeItem["craftingID"] ?? 0;
		string mpNameID = (string)storeItem["mpNameID"];
		if (craftingID > 0)
		{
			string refused = Craft(changes, craftingID, 1);
			if (refused != null) return Error(NOT_ENOUGH_CURRENCY, refused);
		}
		else if (!string.IsNullOrEmpty(mpNameID))
		{
			string refused = UseMultipurpose(changes, mpNameID);
			if (refused != null) return Error(NOT_ENOUGH_CURRENCY, refused);
		}
		else
		{
			return Error(BAD_REQUEST, "store item " + data["storeItemID"] + " has no price");
		}
		return ChangesAnswer(changes);
	}

	// A paid purchase that the app store took: the GSIAP row's item.
	private JObject Msg_storeIAPPurchase(User user, JObject data)
	{
		JObject storeItem = m_Data.Row("GSStoreItems", (string)data["storeItemID"]);
		JObject iap = storeItem == null ? null : m_Data.Row("GSIAP", (string)storeItem["IAPID"]);
		if (iap == null) return Error(UNKNOWN_ID, "no paid store item " + data["storeItemID"]);
		if (string.IsNullOrEmpty((string)data["receipt"])) return Error(BAD_REQUEST, "no receipt");
		Changes changes = new Changes(user);
		GiveItem(changes, (int)iap["giveItemID"], 1);
		return ChangesAnswer(changes);
	}

	private JObject Msg_villageCraft(User user, JObject data)
	{
		int craftingID = (int)data["craftingID"];
		JObject crafting = m_Data.Row("GSCrafting", craftingID.ToString());
		if (crafting == null) return Error(UNKNOWN_ID, "no crafting " + craftingID);
		if ((int)crafting["craftingType"] == CRAFTING_AWAKEN) return Awaken(user, craftingID, (int?)data["trackingValue"] ?? 0);
		Changes changes = new Changes(user);
		string refused = Craft(changes, craftingID, Math.Max(1, (int?)data["quantity"] ?? 1));
		if (refused != null) return Error(NOT_ENOUGH_CURRENCY, refused);
		return ChangesAnswer(changes);
	}

	// An awakening crafting (AwakenDB names its class and level) on the unit the tracking value
	// names: its requirements are spent and the unit gets the awaken level's key (100 + level).
	private JObject Awaken(User user, int craftingID, int unitID)
	{
		JObject unit;
		if (!user.units.TryGetValue(unitID, out unit)) return Error(UNKNOWN_ID, "no unit " + unitID);
		string path = Path.Combine(GameServer.FindRepositoryRoot(), "src", "Bundles", "bindata", "AwakenDB.json");
		JArray rows = File.Exists(path) ? JArray.Parse(File.ReadAllText(path)) : new JArray();
		JObject awaken = rows.OfType<JObject>().FirstOrDefault(r => (int)r["craftingID"] == craftingID && (int)r["classID"] == (int)unit["classID"]);
		if (awaken == null) return Error(BAD_REQUEST, "crafting " + craftingID + " does not awaken unit " + unitID);
		int keyID = 100 + (int)awaken["awakeLvl"];
		JObject keys = (JObject)unit["unitKeys"];
		if (keys[keyID.ToString()] != null) return Error(BAD_REQUEST, "unit " + unitID + " is awakened to level " + awaken["awakeLvl"] + " already");
		Changes changes = new Changes(user);
		string refused = Craft(changes, craftingID, 1);
		if (refused != null) return Error(NOT_ENOUGH_CURRENCY, refused);
		keys[keyID.ToString()] = 1;
		JObject answer = ChangesAnswer(changes);
		answer["unitKeysAdded"] = new JArray(new JObject { ["keyID"] = keyID, ["quantity"] = 1, ["unitID"] = unitID });
		return answer;
	}

	private JObject Msg_buyKitsuneChips(User user, JObject data)
	{
		int amount = (int)data["amount"];
		if (amount <= 0) return Error(BAD_REQUEST, "no kitsune chips asked for");
		double rate = PropertyDouble("crowns per kitsune chip");
		int crowns = (int)Math.Ceiling(amount * rate);
		Changes changes = new Changes(user);
		if (!SpendCurrency(changes, CROWNS, crowns)) return Error(NOT_ENOUGH_CURRENCY, "not enough crowns: " + crowns + " needed");
		GiveCurrency(changes, COIN_TYPE, amount);
		return ChangesAnswer(changes);
	}

	// Checks every requirement of the crafting (times quantity), spends them, then gives one draw of
	// its items (weighted) per crafting. Null when done, else why it was refused (nothing spent).
	private string Craft(Changes changes, int craftingID, int quantity)
	{
		List<JObject> requirements = m_Data.Table("GSCraftingRequirement").OfType<JObject>().Where(r => (int)r["craftingID"] == craftingID).ToList();
		foreach (JObject req in requirements)
		{
			int type = (int)req["craftingReqType"], key = (int)req["reqKey"], value = (int)req["reqVal"] * quantity;
			if (type == REQ_ITEM && ItemsHeld(changes.user, key) < value) return "not enough of item " + key + ": " + value + " needed";
			if (type == REQ_KEY && !changes.user.keys.ContainsKey(key)) return "key " + key + " needed";
			if (type == REQ_CURRENCY && CurrencyHeld(changes.user, key) < value) return "not enough currency " + key + ": " + value + " needed";
		}
		foreach (JObject req in requirements)
		{
			int type = (int)req["craftingReqType"], key = (int)req["reqKey"], value = (int)req["reqVal"] * quantity;
			if (type == REQ_ITEM) TakeItem(changes, key, value);
			if (type == REQ_CURRENCY) SpendCurrency(changes, key, value);
		}
		List<JObject> outputs = m_Data.Table("GSCraftingItem").OfType<JObject>().Where(r => (int)r["craftingID"] == craftingID).ToList();
		for (int i = 0; i < quantity && outputs.Count > 0; i++)
		{
			JObject output = RollWeighted(outputs, "weight");
			GiveItem(changes, (int)output["itemID"], RollBetween((int?)output["min"] ?? 1, (int?)output["max"] ?? 1));
		}
		return null;
	}

	// A multipurpose item (GSItemMultipurpose rows of one name_id): the consume rows are its price,
	// the give rows what it gives, and each chance group gives one of its rows by weight.
	private string UseMultipurpose(Changes changes, string nameID)
	{
		List<JObject> rows = m_Data.Table("GSItemMultipurpose").OfType<JObject>().Where(r => (string)r["name_id"] == nameID).ToList();
		List<JObject> consume = rows.Where(r => (int)r["action_type"] == 1).ToList();
		foreach (JObject row in consume)
		{
			int amount = (int?)row["max_value"] ?? 0;
			if (row["currency_type"].Type != JTokenType.Null && CurrencyHeld(changes.user, (int)row["currency_type"]) < amount) return "not enough currency " + row["currency_type"] + ": " + amount + " needed";
			int item = ItemByNameID((string)row["item_nameid"]);
			if (item != 0 && ItemsHeld(changes.user, item) < amount) return "not enough of item " + item + ": " + amount + " needed";
		}
		foreach (JObject row in consume)
		{
			int amount = (int?)row["max_value"] ?? 0;
			if (row["currency_type"].Type != JTokenType.Null) SpendCurrency(changes, (int)row["currency_type"], amount);
			int item = ItemByNameID((string)row["item_nameid"]);
			if (item != 0) TakeItem(changes, item, amount);
		}
		List<JObject> gains = rows.Where(r => (int)r["action_type"] == 2).ToList();
		foreach (IGrouping<int?, JObject> chance in rows.Where(r => (int)r["action_type"] == 3).GroupBy(r => (int?)r["chance_group"]))
		{
			gains.Add(RollWeighted(chance.ToList(), "weight"));
		}
		foreach (JObject row in gains)
		{
			int amount = RollBetween((int?)row["min_value"] ?? 1, (int?)row["max_value"] ?? 1);
			if (row["currency_type"].Type != JTokenType.Null) GiveCurrency(changes, (int)row["currency_type"], amount);
			int item = ItemByNameID((string)row["item_nameid"]);
			if (item != 0) GiveItem(changes, item, amount);
		}
		return null;
	}

	private int ItemByNameID(string nameID)
	{
		if (string.IsNullOrEmpty(nameID)) return 0;
		JObject item = m_Data.Table("GSItem").OfType<JObject>().FirstOrDefault(r => (string)r["name_id"] == nameID);
		return item == null ? 0 : int.Parse((string)item["id"]);
	}

	// ---- gacha boxes ----

	private JObject Msg_getUserGachaItems(User user, JObject data)
	{
		JObject box = m_Data.Row("GSGachaBox", (string)data["gachaBoxID"]);
		if (box == null) return Error(UNKNOWN_ID, "no gacha box " + data["gachaBoxID"]);
		JObject answer = Ok();
		answer["gachaItems"] = GachaItems(GachaLeft(user, box));
		return answer;
	}

	// The draws made of each entry, as the box's tiles read them (listItem_GachaBoxReward.Initialize).
	private JObject GachaItems(Dictionary<string, int> left)
	{
		return new JObject(left.Select(e => new JProperty(e.Key, new JObject { ["quantity"] = (int)m_Data.Row("GSGachaList", e.Key)["Quantity"] - e.Value, ["listItemID"] = e.Key })));
	}

	private JObject Msg_BuyGacha(User user, JObject data)
	{
		JObject box = m_Data.Row("GSGachaBox", (string)data["gachaBoxID"]);
		if (box == null) return Error(UNKNOWN_ID, "no gacha box " + data["gachaBoxID"]);
		return BuyFromBox(user, box, 1, null);
	}

	// A tier of a tiered gacha (GSTieredGachaItems): its price once, then quantity draws of its box.
	private JObject Msg_BuyTieredGacha(User user, JObject data)
	{
		JObject tier = m_Data.Row("GSTieredGachaItems", (string)data["tierID"]);
		JObject box = tier == null ? null : m_Data.Row("GSGachaBox", (string)tier["gacha_id"]);
		if (box == null) return Error(UNKNOWN_ID, "no tiered gacha " + data["tierID"]);
		return BuyFromBox(user, box, Math.Max(1, (int)tier["quantity"]), tier);
	}

	// Draws from a box: the price (the tier's, else the box's Cost in its currency or CostItem, else
	// its store item's crafting), then one draw a time among the entries left, weighted by what is
	// left of each. A draw gives its entry's item multiplier times, as its tile shows (Quantity is
	// the entry's number of draws).
	private JObject BuyFromBox(User user, JObject box, int draws, JObject tier)
	{
		Dictionary<string, int> left = GachaLeft(user, box);
		if (left.Values.Sum() < draws && (int?)box["Resettable"] <= 0) return Error(BAD_REQUEST, "gacha box " + box["id"] + " is empty");

		Changes changes = new Changes(user);
		string refused = PayForBox(changes, box, tier);
		if (refused != null) return Error(NOT_ENOUGH_CURRENCY, refused);

		JObject lastDraw = null;
		for (int i = 0; i < draws; i++)
		{
			if (left.Values.Sum() <= 0)
			{
				if ((int?)box["Resettable"] <= 0) break;
				user.gachaLeft.Remove((string)box["id"]);
				left = GachaLeft(user, box);
			}
			string entryID = RollLeft(left);
			left[entryID]--;
			JObject entry = m_Data.Row("GSGachaList", entryID);
			GiveItem(changes, (int)entry["ItemID"], Math.Max(1, (int?)entry["multiplier"] ?? 1));
			lastDraw = new JObject { ["gachaItemsLeft"] = left.Values.Sum(), ["gachaBoxID"] = box["id"], ["gachaItemListID"] = entryID };
		}
		JObject answer = ChangesAnswer(changes);
		answer["gacha"] = lastDraw;
		answer["gachaItems"] = GachaItems(left);
		return answer;
	}

	private string PayForBox(Changes changes, JObject box, JObject tier)
	{
		if (tier != null)
		{
			int item = (int)tier["item_required_id"], itemQty = (int)tier["item_required_qty"];
			if (item > 0 && itemQty > 0)
			{
				if (ItemsHeld(changes.user, item) < itemQty) return "not enough of item " + item + ": " + itemQty + " needed";
				TakeItem(changes, item, itemQty);
				return null;
			}
			if ((int)tier["crown_cost"] > 0) return SpendCurrency(changes, CROWNS, (int)tier["crown_cost"]) ? null : "not enough crowns: " + tier["crown_cost"] + " needed";
			if ((int)tier["coin_cost"] > 0) return SpendCurrency(changes, COIN_TYPE, (int)tier["coin_cost"]) ? null : "not enough coins: " + tier["coin_cost"] + " needed";
			return null;
		}
		int cost = (int?)box["Cost"] ?? 0;
		if (cost > 0 && box["CurrencyType"] != null && box["CurrencyType"].Type != JTokenType.Null)
		{
			return SpendCurrency(changes, (int)box["CurrencyType"], cost) ? null : "not enough currency " + box["CurrencyType"] + ": " + cost + " needed";
		}
		if (cost > 0 && (int?)box["CostItem"] > 0)
		{
			int item = (int)box["CostItem"];
			if (ItemsHeld(changes.user, item) < cost) return "not enough of item " + item + ": " + cost + " needed";
			TakeItem(changes, item, cost);
			return null;
		}
		JObject storeItem = m_Data.Row("GSStoreItems", (string)box["StoreItem"]);
		int craftingID = storeItem == null ? 0 : (int?)storeItem["craftingID"] ?? 0;
		if (craftingID <= 0) return null;
		// The crafting is the price only: its requirements, not its items.
		foreach (JObject req in m_Data.Table("GSCraftingRequirement").OfType<JObject>().Where(r => (int)r["craftingID"] == craftingID))
		{
			int type = (int)req["craftingReqType"], key = (int)req["reqKey"], value = (int)req["reqVal"];
			if (type == REQ_ITEM && ItemsHeld(changes.user, key) < value) return "not enough of item " + key + ": " + value + " needed";
			if (type == REQ_CURRENCY && CurrencyHeld(changes.user, key) < value) return "not enough currency " + key + ": " + value + " needed";
		}
		foreach (JObject req in m_Data.Table("GSCraftingRequirement").OfType<JObject>().Where(r => (int)r["craftingID"] == craftingID))
		{
			if ((int)req["craftingReqType"] == REQ_ITEM) TakeItem(changes, (int)req["reqKey"], (int)req["reqVal"]);
			if ((int)req["craftingReqType"] == REQ_CURRENCY) SpendCurrency(changes, (int)req["reqKey"], (int)req["reqVal"]);
		}
		return null;
	}

	// What is left of each entry of the box for this user: each entry's Quantity until drawn.
	private Dictionary<string, int> GachaLeft(User user, JObject box)
	{
		string boxID = (string)box["id"];
		Dictionary<string, int> left;
		if (!user.gachaLeft.TryGetValue(boxID, out left))
		{
			left = m_Data.Table("GSGachaList").OfType<JObject>().Where(e => (string)e["BoxID"] == boxID).ToDictionary(e => (string)e["id"], e => (int)e["Quantity"]);
			user.gachaLeft[boxID] = left;
		}
		return left;
	}

	// ---- heroes ----

	private JObject Msg_villageUseExpItems(User user, JObject data)
	{
		JObject unit;
		if (!user.units.TryGetValue((int)data["unitID"], out unit)) return Error(UNKNOWN_ID, "no unit " + data["unitID"]);
		int itemID = (int)data["itemID"], quantity = Math.Max(1, (int?)data["quantity"] ?? 1);
		JObject item = m_Data.Item(itemID);
		if (item == null || (int)item["category"] != 9) return Error(BAD_REQUEST, "item " + itemID + " gives no experience");
		if (ItemsHeld(user, itemID) < quantity) return Error(NOT_ENOUGH_CURRENCY, "not enough of item " + itemID + ": " + quantity + " needed");
		int rarity = (int)m_Data.Character((int)unit["classID"])["rarity"];
		int maxExp = LevelTotal(Math.Max(1, (int)unit["rank"]) * 10, rarity);
		int exp = (int)unit["exp"];
		if (exp >= maxExp) return Error(BAD_REQUEST, "unit " + unit["unitID"] + " is at its rank's highest level");
		int gain = m_Data.Table("GSItemAttributes").OfType<JObject>().Where(a => (int)a["itemID"] == itemID).Sum(a => (int)a["val1"]) * quantity;

		Changes changes = new Changes(user);
		TakeItem(changes, itemID, quantity);
		unit["exp"] = Math.Min(maxExp, exp + gain);
		JObject answer = ChangesAnswer(changes);
		answer["unitExp"] = new JArray(new JObject { ["unitID"] = unit["unitID"], ["exp"] = unit["exp"], ["level"] = LevelOf((int)unit["exp"], rarity) });
		return answer;
	}

	private JObject Msg_villageRankUpUnit(User user, JObject data)
	{
		JObject unit;
		if (!user.units.TryGetValue((int)data["unitID"], out unit)) return Error(UNKNOWN_ID, "no unit " + data["unitID"]);
		JObject hero = m_Data.Character((int)unit["classID"]);
		int rank = (int)unit["rank"];
		if (rank >= ((int?)hero["maxRank"] ?? 1)) return Error(BAD_REQUEST, "unit " + unit["unitID"] + " is at its highest rank");
		JObject cost = RankUpCost(hero, rank + 1);
		if (cost == null) return Error(UNKNOWN_ID, "no rank-up cost for " + hero["id"] + " to rank " + (rank + 1));
		int tokens = (int)cost["tokenQuantity"], coins = (int)cost["coinCost"], token = (int)hero["tokenItemID"];
		if (ItemsHeld(user, token) < tokens) return Error(NOT_ENOUGH_CURRENCY, "not enough hero pieces: " + tokens + " needed");
		if (CurrencyHeld(user, COIN_TYPE) < coins) return Error(NOT_ENOUGH_CURRENCY, "not enough coins: " + coins + " needed");

		Changes changes = new Changes(user);
		TakeItem(changes, token, tokens);
		SpendCurrency(changes, COIN_TYPE, coins);
		unit["rank"] = rank + 1;
		JObject answer = ChangesAnswer(changes);
		answer["unitData"] = unit.DeepClone();
		return answer;
	}

	// The GSCharacterRankUp row to the rank: the hero's own (overrideCharacterID), else its rarity's.
	private JObject RankUpCost(JObject hero, int nextRank)
	{
		List<JObject> rows = m_Data.Table("GSCharacterRankUp").OfType<JObject>().Where(r => (int)r["nextRank"] == nextRank).ToList();
		return rows.FirstOrDefault(r => (string)r["overrideCharacterID"] == (string)hero["id"])
			?? rows.FirstOrDefault(r => r["overrideCharacterID"].Type == JTokenType.Null && (int)r["rarity"] == (int)hero["rarity"]);
	}

	// GSLevelExperience: the total experience of a level for a rarity (past the last row, the last).
	private int LevelTotal(int level, int rarity)
	{
		string[] fields = { "", "common", "rare", "veryRare", "epic", "legendary" };
		int total = 0;
		foreach (JObject row in m_Data.Table("GSLevelExperience").OfType<JObject>().OrderBy(r => (int)r["level"]))
		{
			if ((int)row["level"] > level) break;
			total = (int)row["level"] <= 1 ? 0 : (int)row[fields[rarity]];
		}
		return total;
	}

	private int LevelOf(int exp, int rarity)
	{
		string[] fields = { "", "common", "rare", "veryRare", "epic", "legendary" };
		int level = 1;
		foreach (JObject row in m_Data.Table("GSLevelExperience").OfType<JObject>().OrderBy(r => (int)r["level"]))
		{
			if ((int)row["level"] > 1 && (int)row[fields[rarity]] > exp) break;
			level = Math.Max(level, (int)row["level"]);
		}
		return level;
	}

	// ---- pets ----

	// Equips the pet on the unit, for GSPetCosts' price of its times equipped (the first is free);
	// the answer's "equips" is the new count.
	private JObject Msg_villageEquipPet(User user, JObject data)
	{
		JObject pet;
		if (!user.pets.TryGetValue((int)data["petID"], out pet)) return Error(UNKNOWN_ID, "no pet " + data["petID"]);
		JObject unit;
		if (!user.units.TryGetValue((int)data["unitID"], out unit)) return Error(UNKNOWN_ID, "no unit " + data["unitID"]);
		if ((int)pet["unitID"] == (int)unit["unitID"]) return Error(BAD_REQUEST, "pet " + pet["petID"] + " is on that unit already");
		int times = (int)pet["timesEquipped"];
		JObject costRow = m_Data.Table("GSPetCosts").OfType<JObject>().Where(r => (int)r["times_equipped"] <= times).OrderBy(r => (int)r["times_equipped"]).LastOrDefault();
		int cost = costRow == null ? 0 : (int)costRow["cost"];
		Changes changes = new Changes(user);
		if (!SpendCurrency(changes, COIN_TYPE, cost)) return Error(NOT_ENOUGH_CURRENCY, "not enough coins: " + cost + " needed");
		pet["unitID"] = unit["unitID"];
		pet["timesEquipped"] = times + 1;
		JObject answer = ChangesAnswer(changes);
		answer["equips"] = times + 1;
		answer["petEquipped"] = pet.DeepClone();
		return answer;
	}

	private JObject Msg_villageUnequipPet(User user, JObject data)
	{
		JObject pet;
		if (!user.pets.TryGetValue((int)data["petID"], out pet)) return Error(UNKNOWN_ID, "no pet " + data["petID"]);
		int unitID = (int)pet["unitID"];
		if (unitID == 0) return Error(BAD_REQUEST, "pet " + pet["petID"] + " is not equipped");
		pet["unitID"] = 0;
		pet["active"] = false;
		JObject answer = Ok();
		answer["petsUnequipped"] = new JArray(new JObject { ["petID"] = pet["petID"], ["unitID"] = unitID, ["cost"] = 0 });
		return answer;
	}

	// The pet becomes its unit's active one; the unit's other pets are no longer active.
	private JObject Msg_villageActivatePet(User user, JObject data)
	{
		JObject pet;
		if (!user.pets.TryGetValue((int)data["petID"], out pet)) return Error(UNKNOWN_ID, "no pet " + data["petID"]);
		if ((int)pet["unitID"] == 0 || (int)pet["unitID"] != (int)data["unitID"]) return Error(BAD_REQUEST, "pet " + pet["petID"] + " is not on unit " + data["unitID"]);
		foreach (JObject other in user.pets.Values.Where(p => (int)p["unitID"] == (int)pet["unitID"]))
		{
			other["active"] = false;
		}
		pet["active"] = true;
		return Ok();
	}

	// The client raises the level and spends the coins a press at a time, then sends the count: the
	// same costs are spent here, one level at a time, up to the unit's level. The count of a pet just
	// unequipped comes after the unequip (the panel sends it as it empties): up to the player's highest
	// hero's level.
	private JObject Msg_villageUpgradePet(User user, JObject data)
	{
		JObject pet;
		if (!user.pets.TryGetValue((int)data["petID"], out pet)) return Error(UNKNOWN_ID, "no pet " + data["petID"]);
		List<JObject> holders = user.units.Values.Where(u => (int)pet["unitID"] == 0 || (int)u["unitID"] == (int)pet["unitID"]).ToList();
		if (holders.Count == 0) return Error(BAD_REQUEST, "pet " + pet["petID"] + " is on no unit");
		int upgrades = (int)data["upgrades"];
		int level = (int)pet["level"];
		int cap = Math.Min(MAX_PET_LEVEL, holders.Max(u => LevelOf((int)u["exp"], (int)m_Data.Character((int)u["classID"])["rarity"])));
		if (upgrades <= 0 || level + upgrades > cap) return Error(BAD_REQUEST, "pet " + pet["petID"] + " cannot pass level " + cap);
		string rarity = (string)m_Data.Row("GSPet", (string)pet["id"])["rarity"];
		long cost = 0;
		for (int l = level; l < level + upgrades; l++)
		{
			cost += (long)Math.Round(PetUpgradeTotal(l + 1, rarity) - PetUpgradeTotal(l, rarity), MidpointRounding.AwayFromZero);
		}
		Changes changes = new Changes(user);
		if (!SpendCurrency(changes, COIN_TYPE, cost)) return Error(NOT_ENOUGH_CURRENCY, "not enough coins: " + cost + " needed");
		pet["level"] = level + upgrades;
		JObject answer = ChangesAnswer(changes);
		answer["petUpgraded"] = pet.DeepClone();
		return answer;
	}

	// Sells unequipped pets for their sell price (Pet.sellPrice's formula).
	private JObject Msg_villageSellPet(User user, JObject data)
	{
		List<int> petIDs = data["petIDs"].ToObject<List<int>>();
		foreach (int petID in petIDs)
		{
			JObject pet;
			if (!user.pets.TryGetValue(petID, out pet)) return Error(UNKNOWN_ID, "no pet " + petID);
			if ((int)pet["unitID"] != 0) return Error(BAD_REQUEST, "pet " + petID + " is equipped");
		}
		Changes changes = new Changes(user);
		JArray removed = new JArray();
		foreach (int petID in petIDs)
		{
			JObject pet = user.pets[petID];
			string rarity = (string)m_Data.Row("GSPet", (string)pet["id"])["rarity"];
			int level = (int)pet["level"];
			double flat = PropertyDouble("pet sell " + rarity.ToLower() + " offset");
			int price = (int)Math.Round(PetUpgradeTotal(level, rarity) * PropertyDouble("pet sell upgrade total fraction") + flat - (level - 1) / (MAX_PET_LEVEL - 1.0) * flat, MidpointRounding.AwayFromZero);
			user.pets.Remove(petID);
			GiveCurrency(changes, COIN_TYPE, price);
			removed.Add(new JObject { ["petID"] = petID, ["unitID"] = 0, ["sellValue"] = price });
		}
		JObject answer = ChangesAnswer(changes);
		answer["petsRemoved"] = removed;
		return answer;
	}

	// Pet.upgradeTotalForLevelAndRarity: the coins from level 1 to the level.
	private double PetUpgradeTotal(int level, string rarity)
	{
		rarity = rarity.ToLower();
		double exponent = PropertyDouble("pet upgrade " + rarity + " exponent");
		double scale = PropertyDouble("pet upgrade " + rarity + " scale");
		double offset = PropertyDouble("pet upgrade " + rarity + " offset");
		return Math.Pow((level - 1) / (MAX_PET_LEVEL - 1.0), exponent) * (scale - offset * (MAX_PET_LEVEL - 1.0)) + offset * (level - 1);
	}

	// A new pet of the GSPet row, level 1, with as many rolled stats as its rarity's "stat count".
	private JObject NewPet(User user, JObject gsPet)
	{
		string rarity = ((string)gsPet["rarity"]).ToLower();
		int count = (int)PropertyDouble("pet power fraction " + rarity + " stat count");
		List<int> stats = Enumerable.Range(1, 7).OrderBy(_ => m_Random.Next()).Take(Math.Max(0, Math.Min(3, count))).ToList();
		JObject pet = new JObject
		{
			["id"] = gsPet["id"],
			["petID"] = user.nextPetID++,
			["unitID"] = 0,
			["level"] = 1,
			["primaryStat"] = stats.Count > 0 ? stats[0] : 0,
			["secondaryStat"] = stats.Count > 1 ? stats[1] : 0,
			["tertiaryStat"] = stats.Count > 2 ? stats[2] : 0,
			["timesEquipped"] = 0,
			["active"] = false,
		};
		user.pets[(int)pet["petID"]] = pet;
		return pet;
	}

	// ---- what a message gives and takes ----

	// An item as the game's data makes it: a currency item gives its currency (val1, val2 a piece),
	// a pack its contents, a hero item its hero (its pieces when owned), a pet item a pet; any other
	// is held.
	private void GiveItem(Changes changes, int itemID, int quantity)
	{
		JObject item = m_Data.Item(itemID);
		int category = item == null ? 0 : (int)item["category"];
		List<JObject> attributes = m_Data.Table("GSItemAttributes").OfType<JObject>().Where(a => (int)a["itemID"] == itemID).ToList();
		if (category == ITEM_GIVE_CURRENCY && attributes.Count > 0)
		{
			GiveCurrency(changes, (int)attributes[0]["val1"], (int)attributes[0]["val2"] * quantity);
			return;
		}
		if (category == ITEM_PACK && attributes.Count > 0)
		{
			for (int i = 0; i < quantity; i++)
			{
				foreach (JObject a in attributes) GiveItem(changes, (int)a["val1"], RollBetween((int)a["val2"], (int)a["val3"]));
			}
			return;
		}
		if (category == ITEM_UNIT && attributes.Count > 0)
		{
			JObject hero = m_Data.Character((int)attributes[0]["val1"]);
			for (int i = 0; i < quantity && hero != null; i++)
			{
				if (changes.user.units.Values.Any(u => (int)u["classID"] == (int)hero["classID"])) GiveItem(changes, (int)hero["tokenItemID"], DuplicatePieces((int)hero["rarity"]));
				else AddUnit(changes, (int)hero["classID"]);
			}
			return;
		}
		if (category == ITEM_SPIRIT_PET)
		{
			JObject gsPet = m_Data.Table("GSPet").OfType<JObject>().FirstOrDefault(p => (int)p["itemID"] == itemID);
			for (int i = 0; i < quantity && gsPet != null; i++) changes.petAdded.Add(NewPet(changes.user, gsPet).DeepClone());
			if (gsPet != null) return;
		}
		if (category == ITEM_STAMINA)
		{
			SpendStamina(changes.user, -(int)item["val0"] * quantity);
			changes.staminaChanged = true;
			return;
		}
		changes.user.items[itemID] = ItemsHeld(changes.user, itemID) + quantity;
		changes.itemsAdded.Add(new JObject { ["itemID"] = itemID, ["quantity"] = quantity });
	}

	private void TakeItem(Changes changes, int itemID, int quantity)
	{
		int left = ItemsHeld(changes.user, itemID) - quantity;
		if (left > 0) changes.user.items[itemID] = left;
		else changes.user.items.Remove(itemID);
		changes.removedItems.Add(new JObject { ["itemID"] = itemID, ["quantity"] = quantity });
	}

	private void AddUnit(Changes changes, int classID)
	{
		User user = changes.user;
		int unitID = user.nextUnitID++;
		JObject unit = new JObject { ["unitID"] = unitID, ["classID"] = classID, ["exp"] = 0, ["rank"] = 1, ["unitKeys"] = new JObject() };
		user.units[unitID] = unit;
		changes.unitsAdded[unitID.ToString()] = unit.DeepClone();
	}

	private static bool SpendCurrency(Changes changes, int type, long amount)
	{
		if (amount <= 0) return true;
		if (CurrencyHeld(changes.user, type) < amount) return false;
		changes.user.currency[type] = CurrencyHeld(changes.user, type) - amount;
		changes.curAdded.Add(new JObject { ["amount"] = -amount, ["currencyType"] = type });
		changes.currencyChanged = true;
		return true;
	}

	private static void GiveCurrency(Changes changes, int type, long amount)
	{
		changes.user.currency[type] = CurrencyHeld(changes.user, type) + amount;
		changes.curAdded.Add(new JObject { ["amount"] = amount, ["currencyType"] = type });
		changes.currencyChanged = true;
	}

	private JObject ChangesAnswer(Changes changes)
	{
		JObject answer = Ok();
		if (changes.itemsAdded.Count > 0) answer["itemsAdded"] = changes.itemsAdded;
		if (changes.removedItems.Count > 0) answer["removedItems"] = changes.removedItems;
		if (changes.unitsAdded.Count > 0) answer["unitsAdded"] = changes.unitsAdded;
		if (changes.petAdded.Count > 0) answer["petAdded"] = changes.petAdded;
		if (changes.currencyChanged)
		{
			answer["cur"] = JObject.FromObject(changes.user.currency);
			answer["curAdded"] = changes.curAdded;
		}
		if (changes.staminaChanged)
		{
			answer["stamina"] = Stamina(changes.user);
			answer["staminaTimestamp"] = changes.user.pveStaminaTime;
		}
		return answer;
	}

	private static int ItemsHeld(User user, int itemID)
	{
		return user.items.TryGetValue(itemID, out int n) ? n : 0;
	}

	private static long CurrencyHeld(User user, int type)
	{
		return user.currency.TryGetValue(type, out long n) ? n : 0;
	}

	private int RollBetween(int min, int max)
	{
		return max > min ? m_Random.Next(min, max + 1) : min;
	}

	private JObject RollWeighted(List<JObject> rows, string field)
	{
		int total = rows.Sum(r => Math.Max(0, (int?)r[field] ?? 1));
		if (total <= 0) return rows[m_Random.Next(rows.Count)];
		int roll = m_Random.Next(total);
		foreach (JObject row in rows)
		{
			roll -= Math.Max(0, (int?)row[field] ?? 1);
			if (roll < 0) return row;
		}
		return rows[rows.Count - 1];
	}

	private string RollLeft(Dictionary<string, int> left)
	{
		int roll = m_Random.Next(left.Values.Sum());
		foreach (KeyValuePair<string, int> entry in left.OrderBy(e => e.Key, StringComparer.Ordinal))
		{
			roll -= entry.Value;
			if (roll < 0) return entry.Key;
		}
		return left.Keys.First();
	}

	private double PropertyDouble(string id)
	{
		JObject row = m_Data.Row("GSProperties", id);
		JToken value = row == null ? null : row["value"];
		return value == null || value.Type == JTokenType.Null ? 0 : Convert.ToDouble((object)((JValue)value).Value);
	}
}
