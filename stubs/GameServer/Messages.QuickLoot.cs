// Part of the game server stand-in: quick loot, a beaten battle's rewards without fighting it, from the
// battle tables (src/Bundles/bindata BattleDB.json: each battle's needKeyQuickLoot and quickLootCost) and
// the account levels (maxStamQuickLoot).
//   quickLoot  a battle the user holds the quick loot key of: spends its quickLootCost of quick loot
//              stamina (one point fills every GSProperties "quick loot stamina regen seconds" up to the
//              level's maxStamQuickLoot) and grants what battleOver grants a won battle with no units sent,
//              less the first win's key and item; answers quickLootStamina and quickLootStaminaTimestamp,
//              as the login does.
using Newtonsoft.Json.Linq;

public partial class Messages
{
	public const int QUICK_LOOT_LOCKED = 33;    // the user lacks the battle's quick loot key

	private const string QUICK_LOOT_REGEN_PROPERTY = "quick loot stamina regen seconds";

	private partial class User
	{
		// Quick loot stamina as of quickLootStaminaTime; below 0: full.
		public float quickLootStamina = -1f;
		public long quickLootStaminaTime;
	}

	private JObject Msg_quickLoot(User user, JObject data)
	{
		int battleID = (int)data["battleID"];
		JObject battle = Battle(battleID);
		if (battle == null) return Error(UNKNOWN_ID, "no battle " + battleID);
		int needKey = (int?)battle["needKeyQuickLoot"] ?? 0;
		if (needKey == 0 || !user.keys.ContainsKey(needKey)) return Error(QUICK_LOOT_LOCKED, "battle " + battleID + " needs quick loot key " + needKey);
		int cost = (int?)battle["quickLootCost"] ?? 0;
		float max = QuickLootStaminaMax(user);
		float held = Points(user.quickLootStamina, user.quickLootStaminaTime, max, QUICK_LOOT_REGEN_PROPERTY);
		if (held < cost) return Error(NOT_ENOUGH_STAMINA, "battle " + battleID + " costs " + cost + " quick loot stamina, " + held + " left");
		SpendPoints(ref user.quickLootStamina, ref user.quickLootStaminaTime, max, QUICK_LOOT_REGEN_PROPERTY, cost);

		user.openBattleID = battleID;
		user.openBattleUnits = new int[0];
		JObject answer = Msg_battleOver(user, new JObject { ["battleID"] = battleID, ["win"] = true, ["quickLoot"] = true });
		Login_QuickLoot(user, answer);
		return answer;
	}

	// What was held as of its time, which the client fills on from there as Points does (full, once
	// named: the maximum now).
	private void Login_QuickLoot(User user, JObject answer)
	{
		if (user.quickLootStamina < 0f)
		{
			user.quickLootStamina = QuickLootStaminaMax(user);
			user.quickLootStaminaTime = Now();
		}
		answer["quickLootStamina"] = user.quickLootStamina;
		answer["quickLootStaminaTimestamp"] = user.quickLootStaminaTime;
	}

	private float QuickLootStaminaMax(User user)
	{
		JToken level = m_Data.AccountLevels[user.level.ToString()];
		return level == null ? 0f : (float?)level["maxStamQuickLoot"] ?? 0f;
	}
}
