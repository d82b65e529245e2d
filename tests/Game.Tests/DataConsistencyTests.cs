// The data's links: every id a table names is a row of the table it points to, found through the
// game's own GSStaticData<T> (IDExists, or its rows for a link by another field). A link whose
// table class is not in the build yet is passed over; it is checked once the class compiles.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class DataConsistencyTests : GameTest
{
	// { table, field, target[, "field=value" filter] }: the target is a table (its ids), a
	// "Table.field" (the values of that field), or BattleDB (the battles of the bindata's BattleDB.json).
	static readonly string[][] Links =
	{
		new[] { "GSCharacter", "skillID1", "GSSkill.skillID" },
		new[] { "GSCharacter", "skillID2", "GSSkill.skillID" },
		new[] { "GSCharacter", "skillID3", "GSSkill.skillID" },
		new[] { "GSCharacter", "tokenItemID", "GSItem" },
		new[] { "GSCharacter", "affinity", "GSAffinity" },
		new[] { "GSSkill", "effect1", "GSEffect" },
		new[] { "GSSkill", "effect2", "GSEffect" },
		new[] { "GSSkill", "effect3", "GSEffect" },
		new[] { "GSEffect", "typeID", "GSEffectType" },
		new[] { "GSBattleEnemy", "enemyID", "GSCharacter" },
		new[] { "GSBattleEnemy", "battleID", "BattleDB" },
		new[] { "GSItem", "id", "GSCharacter.tokenItemID", "category=11" },
		new[] { "GSSummonGroup", "characterID", "GSCharacter" },
		new[] { "GSSummonKey", "summonGroupID", "GSSummonGroup.summonGroupID" },
		new[] { "GSSummonKey", "itemID", "GSItem" },
		new[] { "GSSummonKey", "storeItem", "GSStoreItems" },
		new[] { "GSStoreItems", "craftingID", "GSCrafting" },
		new[] { "GSStoreItems", "mpNameID", "GSItem.name_id" },
		new[] { "GSStoreItems", "IAPID", "GSIAP" },
		new[] { "GSStoreItems", "reqKey", "GSKeys" },
		new[] { "GSStoreItems", "hideKey", "GSKeys" },
		new[] { "GSCraftingItem", "itemID", "GSItem" },
		new[] { "GSToCLevelCaps", "levelID", "GSLevelExperience" },
		new[] { "GSChallengeEventBattle", "battleID", "BattleDB" },
		new[] { "GSChallengeEventBattle", "bonusAllyID", "GSBattleEnemy" },
		new[] { "GSInvasionEventWave", "enemy_id", "GSBattleEnemy" },
		new[] { "GSDraftDungeonEnemy", "classID", "GSCharacter.classID" },
		new[] { "GSGuildTitan", "id", "GSCharacter.classID" },
		new[] { "GSGuildTitanPassiveBonus", "titanID", "GSGuildTitan" },
		new[] { "GSGuildTitanPassiveBonus", "skillID", "GSSkill.skillID" },
		new[] { "GSGuildTitanReward", "titanID", "GSGuildTitan" },
		new[] { "GSGuildTitanReward", "itemID_1", "GSItem" },
		new[] { "GSGuildTitanReward", "itemID_2", "GSItem" },
		new[] { "GSGuildGifts", "reward_item_id", "GSItem" },
		new[] { "GSGuildGifts", "name_id", "GSItem.name_id" },
	};

	public DataConsistencyTests()
	{
		GSStaticDataManager.Reset();
	}

	public override void Dispose()
	{
		GSStaticDataManager.Reset();
		base.Dispose();
	}

	[Fact]
	public void EveryIdATableNamesIsARowOfTheTableItPointsTo()
	{
		HashSet<string> battles = new HashSet<string>(JObject.Parse(File.ReadAllText(Path.Combine(Application.dataPath, "Bundles", "bindata", "BattleDB.json")))["battles"].Select(b => (string)b["ID"]));
		List<string> missing = new List<string>();
		int checkedLinks = 0;
		foreach (string[] link in Links)
		{
			string[] target = link[2].Split('.');
			ICollection rows = Rows(link[0]);
			ICollection targetRows = target[0] == "BattleDB" ? battles.ToList() : Rows(target[0]);
			if (rows == null || targetRows == null) continue;
			checkedLinks++;
			HashSet<string> values = target[0] == "BattleDB" ? battles : target.Length == 1 ? null
				: new HashSet<string>(targetRows.Cast<object>().Select(r => Field(r, target[1])));
			foreach (object row in rows)
			{
				if (link.Length > 3 && Field(row, link[3].Split('=')[0]) != link[3].Split('=')[1]) continue;
				string id = Field(row, link[1]);
				if (id == null || id == "" || id == "0") continue;
				if (values != null ? !values.Contains(id) : !IDExists(target[0], id)) missing.Add(link[0] + "." + link[1] + " " + id + " -> " + link[2]);
			}
		}
		Assert.True(checkedLinks >= 15, checkedLinks + " links checked");
		Assert.Empty(missing);
		// The ids the code names: the intro's and the default heroes, the placement fakes, the tutorial's classes.
		foreach (int classID in new[] { 86, 183, 41, 89, 278, 33, 275, 274, 155, 276, 30, 193, 180, 277, 35 })
		{
			Assert.NotNull(GSCharacter.ByClassID(classID));
		}
		Assert.True(GSStaticData<GSStoreItems>.IDExists("90301"));
		Assert.Subset(battles, new HashSet<string> { "107", "203", "207", "303", "402", "115" });
	}

	// The table's rows, or null when its class is not in the build.
	static ICollection Rows(string table)
	{
		Type type = typeof(GSStaticData).Assembly.GetType(table);
		return type == null ? null : ((IDictionary)typeof(GSStaticData<>).MakeGenericType(type).GetProperty("data").GetValue(null)).Values;
	}

	static bool IDExists(string table, string id)
	{
		Type type = typeof(GSStaticData).Assembly.GetType(table);
		return (bool)typeof(GSStaticData<>).MakeGenericType(type).GetMethod("IDExists").Invoke(null, new object[] { id });
	}

	static string Field(object row, string field)
	{
		return Convert.ToString(row.GetType().GetField(field, BindingFlags.Public | BindingFlags.Instance).GetValue(row), CultureInfo.InvariantCulture);
	}
}
