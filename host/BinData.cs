// Builds the "bindata" bundle's blobs, as Unity's editor builds bundles: each <Name>.json of the
// bundle folder (the JSON form of the type the game's DB class reads) becomes <Name>.bytes beside it,
// written by the game's own ObjectSerializer<T>. Tables lists blob name -> that type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

public static class BinData
{
	// Blob name -> the type its DB class deserializes, written as in the DB class. Named, not
	// typeof'd, so that a DB class that does not compile yet leaves only its own blob unbuilt.
	public static readonly Dictionary<string, string> Tables = new Dictionary<string, string>
	{
		{ "AccountLevelDB", "Dictionary<int, DB.AccountLevelObj>" },
		{ "AwakenDB", "List<DB.AwakenObj>" },
		{ "BattleDB", "DB.BattleDB+BattleImport" },
		{ "ClassDB_UnitClasses", "Dictionary<int, DB.ClassDB+UnitClass>" },
		{ "ClassDB_DefaultClassKeys", "List<DB.ClassDB+DefaultUnitKey>" },
		{ "ItemDB_DailyRewards", "List<DB.ItemDB+DailyItemReward>" },
		{ "LocTextDB", "Dictionary<string, Dictionary<string, string>>" },
		{ "MapDB", "Dictionary<int, DB.MapDB+MapItem>" },
		{ "PvpDB", "DB.PvpDB+pvpObj" },
		{ "QuestDB_DailyQuests", "Dictionary<int, DB.QuestDB+QuestDaily>" },
		{ "QuestDB_QuestTypes", "DB.QuestDB+QuestType[]" },
		{ "QuestDB_QuestGoalTypes", "DB.QuestDB+QuestGoalType[]" },
		{ "ResetTimeDB", "List<DB.ResetTimeDB+ResetTime>" },
		{ "SideQuestDB", "Dictionary<int, DB.SideQuestDB+SideQuest>" },
		{ "StaminaDB", "List<DB.StaminaDB+StaminaCostObj>" },
		{ "StoryAvatarDB", "List<DB.StoryAvatarDB+StoryAvatarObj>" },
		{ "StoryDB", "List<DB.StoryDB+BattleStory>" },
	};

	public const string Bundle = "bindata";

	// bundlesFolder: the folder of the bundles (src/Bundles). Returns the names of the blobs built.
	public static List<string> Build(string bundlesFolder)
	{
		List<string> built = new List<string>();
		string folder = Path.Combine(bundlesFolder, Bundle);
		foreach (KeyValuePair<string, string> table in Tables)
		{
			string source = Path.Combine(folder, table.Key + ".json");
			if (!File.Exists(source))
			{
				Debug.LogWarning("BinData: no source " + source);
				continue;
			}
			Type type = TypeOf(table.Value);
			if (type == null)
			{
				Debug.LogWarning("BinData: " + table.Key + " left unbuilt, its type " + table.Value + " is not in the game");
				continue;
			}
			object value = JsonConvert.DeserializeObject(File.ReadAllText(source), type);
			Type serializer = typeof(ObjectSerializer<>).MakeGenericType(type);
			object instance = Activator.CreateInstance(serializer);
			serializer.GetMethod("SaveSerializedObjectToPath").Invoke(instance, new object[] { value, Path.Combine(folder, table.Key + ".bytes") });
			built.Add(table.Key);
		}
		return built;
	}

	// The type a name in Tables stands for, or null: int, string, List<T>, Dictionary<K, V>, T[],
	// and the game's own types by full name (nested types after '+').
	public static Type TypeOf(string name)
	{
		name = name.Trim();
		if (name.EndsWith("[]"))
		{
			Type element = TypeOf(name.Substring(0, name.Length - 2));
			return element == null ? null : element.MakeArrayType();
		}
		int open = name.IndexOf('<');
		if (open >= 0)
		{
			List<string> args = SplitArguments(name.Substring(open + 1, name.LastIndexOf('>') - open - 1));
			Type definition = name.StartsWith("List<") ? typeof(List<>) : name.StartsWith("Dictionary<") ? typeof(Dictionary<,>) : null;
			Type[] types = args.ConvertAll(TypeOf).ToArray();
			if (definition == null || Array.IndexOf(types, null) >= 0) return null;
			return definition.MakeGenericType(types);
		}
		switch (name)
		{
			case "int": return typeof(int);
			case "long": return typeof(long);
			case "float": return typeof(float);
			case "bool": return typeof(bool);
			case "string": return typeof(string);
		}
		return GameAssembly.GetType(name);
	}

	static Assembly GameAssembly
	{
		get { return typeof(GSStaticData).Assembly; }
	}

	// "int, Dictionary<string, string>" -> ["int", "Dictionary<string, string>"]
	static List<string> SplitArguments(string args)
	{
		List<string> parts = new List<string>();
		int depth = 0, start = 0;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == '<') depth++;
			else if (args[i] == '>') depth--;
			else if (args[i] == ',' && depth == 0)
			{
				parts.Add(args.Substring(start, i - start));
				start = i + 1;
			}
		}
		parts.Add(args.Substring(start));
		return parts;
	}
}
