// The server stand-in's battle rules, on its messages as the client sends them (the wire form of
// src/ServerManager.cs): a battle starts only unlocked, with the user's units and the stamina it costs;
// its end grants BattleDB's rewards on a win (the win key and first-win item once), nothing on a loss,
// and only for the battle that was started.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

public class BattleServerTests
{
	readonly Messages m_Server = new Messages(new GameData(GameServer.FindRepositoryRoot()));
	readonly JObject m_Battles = JObject.Parse(File.ReadAllText(Path.Combine(GameServer.FindRepositoryRoot(), "src", "Bundles", "bindata", "BattleDB.json")));
	int m_UserID;
	string m_Password;
	JObject m_User;

	public BattleServerTests()
	{
		JObject answer = m_Server.Handle(new JObject { ["msg"] = "newUser" }.ToString());
		m_UserID = (int)answer["userID"];
		m_Password = (string)answer["password"];
		m_User = (JObject)answer["user"];
	}

	JObject Send(string msg, JObject data)
	{
		return m_Server.Handle(new JObject { ["msg"] = msg, ["userID"] = m_UserID, ["password"] = m_Password, ["data"] = data }.ToString());
	}

	JObject Battle(int id)
	{
		return m_Battles["battles"].OfType<JObject>().Single(b => (int)b["ID"] == id);
	}

	// A new user's PvE stamina: the maximum of the user's level.
	float MaxStamina()
	{
		JObject levels = JObject.Parse(File.ReadAllText(Path.Combine(GameServer.FindRepositoryRoot(), "src", "Bundles", "bindata", "AccountLevelDB.json")));
		return (float)levels[m_User["level"].ToString()]["maxStamPVE"];
	}

	int[] Units()
	{
		return ((JObject)m_User["units"]).Properties().Select(p => int.Parse(p.Name)).ToArray();
	}

	JObject Start(int battleID, params int[] units)
	{
		return Send("battleStart", new JObject { ["battleID"] = battleID, ["unitIDs"] = new JArray(units) });
	}

	JObject Over(int battleID, bool win)
	{
		return Send("battleOver", new JObject { ["battleID"] = battleID, ["win"] = win, ["wave"] = 1 });
	}

	[Fact]
	public void AWinGivesTheBattlesRewardsAndTheFirstWinOnlyOnce()
	{
		JObject battle = Battle(101), reward = (JObject)battle["reward"];
		int[] team = Units().Take(2).ToArray();
		JObject started = Start(101, team);
		Assert.True((bool)started["success"], (string)started["error"]);
		Assert.Equal(MaxStamina() - (int)battle["staminaCost"], (float)started["stamina"]);

		JObject won = Over(101, true);
		Assert.True((bool)won["success"], (string)won["error"]);
		Assert.Equal(101, (int)won["battleID"]);
		Assert.Equal((int)battle["winKey"], (int)won["keysAdded"][0]["keyID"]);
		Assert.Contains(won["itemsAdded"], i => (int)i["itemID"] == (int)reward["firstWinItemID"]);
		int coins = (int)won["curAdded"][0]["amount"];
		Assert.InRange(coins, (int)reward["minCurrency"], (int)reward["maxCurrency"]);
		Assert.Equal((int)reward["currencyType"], (int)won["curAdded"][0]["currencyType"]);
		Assert.Equal((long)m_User["currency"][reward["currencyType"].ToString()] + coins, (long)won["cur"][reward["currencyType"].ToString()]);
		Assert.Equal((int)reward["userExp"], (int)won["userExpAdded"][0]);
		Assert.Equal(team, won["unitExp"].Select(u => (int)u["unitID"]));
		foreach (JToken unit in won["unitExp"])
		{
			// The running XP event multiplies it (Messages.Events.cs).
			double multiplier = (double?)won["xpMultipliersApplied"]?[unit["unitID"].ToString()] ?? 1;
			Assert.InRange((int)unit["exp"], (int)((int)reward["minExp"] * multiplier), (int)((int)reward["maxExp"] * multiplier));
		}

		// Won again: coins and experience again, but no second win key or first-win item.
		Assert.True((bool)Start(101, team)["success"]);
		JObject again = Over(101, true);
		Assert.Empty(again["keysAdded"]);
		Assert.DoesNotContain(again["itemsAdded"], i => (int)i["itemID"] == (int)reward["firstWinItemID"]);
		Assert.NotEmpty(again["curAdded"]);

		// The login carries what the battles gave.
		JObject user = (JObject)Send("login", new JObject())["user"];
		Assert.Equal(1, (int)user["keys"][battle["winKey"].ToString()]);
	}

	[Fact]
	public void ALossGivesNothingAndTheStaminaStaysSpent()
	{
		JObject battle = Battle(101);
		int cost = (int)battle["staminaCost"];
		Assert.Equal(MaxStamina() - cost, (float)Start(101, Units()[0])["stamina"]);
		JObject lost = Over(101, false);
		Assert.True((bool)lost["success"]);
		Assert.Null(lost["keysAdded"]);
		Assert.Null(lost["itemsAdded"]);
		Assert.Null(lost["curAdded"]);
		Assert.Equal(MaxStamina() - 2 * cost, (float)Start(101, Units()[0])["stamina"]);
	}

	[Fact]
	public void ALockedBattleAStrangersUnitsAnEndWithoutAStartAndAShortStaminaAreRefused()
	{
		JObject locked = Battle(402);
		Assert.Equal(Messages.BATTLE_LOCKED, (int)Start(402, Units()[0])["errorCode"]);
		Assert.Equal(Messages.UNKNOWN_ID, (int)Start(99999, Units()[0])["errorCode"]);
		Assert.Equal(Messages.BAD_REQUEST, (int)Start(101, 123456)["errorCode"]);
		Assert.Equal(Messages.BAD_REQUEST, (int)Start(101)["errorCode"]);
		Assert.Equal(Messages.BATTLE_NOT_STARTED, (int)Over(101, true)["errorCode"]);

		// The need key opens the battle; a started battle ends once.
		Send("addKey", new JObject { ["keyID"] = (int)locked["needKey"], ["unique"] = true });
		Assert.True((bool)Start(402, Units()[0])["success"]);
		Assert.Equal(Messages.BATTLE_NOT_STARTED, (int)Over(101, true)["errorCode"]);
		Assert.True((bool)Over(402, false)["success"]);
		Assert.Equal(Messages.BATTLE_NOT_STARTED, (int)Over(402, false)["errorCode"]);

		// Starts spend the stamina until what is left is short of the cost.
		int cost = (int)Battle(101)["staminaCost"];
		JObject answer;
		float left = float.MaxValue;
		while ((bool)(answer = Start(101, Units()[0]))["success"])
		{
			Assert.True((float)answer["stamina"] < left);
			left = (float)answer["stamina"];
		}
		Assert.Equal(Messages.NOT_ENOUGH_STAMINA, (int)answer["errorCode"]);
		Assert.True(left < cost);
	}
}
