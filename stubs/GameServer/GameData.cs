// Part of the game server stand-in: the game's own data files, read as they lie in the repository
// (src/Resources/json/<Table>.json arrays of rows, src/Bundles/bindata/<Table>.json sources), and
// newuser.json beside this file for what a new user starts with. A missing file reads as empty.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

public class GameData
{
	private readonly string m_Root;
	private readonly Dictionary<string, JArray> m_Tables = new Dictionary<string, JArray>();

	public GameData(string repositoryRoot)
	{
		m_Root = repositoryRoot;
		NewUser = Read(Path.Combine(m_Root, "stubs", "GameServer", "newuser.json")) as JObject ?? new JObject();
		AccountLevels = Read(Path.Combine(m_Root, "src", "Bundles", "bindata", "AccountLevelDB.json")) as JObject ?? new JObject();
	}

	public JObject NewUser { get; private set; }

	// DB.AccountLevelDB's source: level -> {level, exp, ...}.
	public JObject AccountLevels { get; private set; }

	// A file of the stand-in's own beside this one (e.g. guilds.json), or null.
	public JToken ServerFile(string name)
	{
		return Read(Path.Combine(m_Root, "stubs", "GameServer", name));
	}

	// The rows of a GS table (Resources/json/<name>.json).
	public JArray Table(string name)
	{
		JArray rows;
		if (!m_Tables.TryGetValue(name, out rows))
		{
			rows = Read(Path.Combine(m_Root, "src", "Resources", "json", name + ".json")) as JArray ?? new JArray();
			m_Tables[name] = rows;
		}
		return rows;
	}

	// The row of a GS table with this id, or null.
	public JObject Row(string table, string id)
	{
		foreach (JToken row in Table(table))
		{
			if (row is JObject o && (string)o["id"] == id) return o;
		}
		return null;
	}

	// A hero class: the GSCharacter row whose classID (or id) is classID.
	public JObject Character(int classID)
	{
		foreach (JToken row in Table("GSCharacter"))
		{
			if (row is JObject o && ((int?)o["classID"] == classID || (string)o["id"] == classID.ToString())) return o;
		}
		return null;
	}

	public JObject Item(int itemID)
	{
		return Row("GSItem", itemID.ToString());
	}

	// A GSProperties value as an int (0 when absent), as GSProperties.ByIdAsInt reads it.
	public int PropertyInt(string id)
	{
		JObject row = Row("GSProperties", id);
		JToken value = row == null ? null : row["value"];
		return value == null || value.Type == JTokenType.Null ? 0 : Convert.ToInt32((object)((JValue)value).Value);
	}

	// The highest level whose exp threshold the given exp reaches (1 without level data).
	public int LevelForExp(long exp)
	{
		int level = 1;
		foreach (KeyValuePair<string, JToken> entry in AccountLevels)
		{
			int lvl = (int?)entry.Value["level"] ?? int.Parse(entry.Key);
			if ((long?)entry.Value["exp"] <= exp && lvl > level) level = lvl;
		}
		return level;
	}

	private static JToken Read(string path)
	{
		return File.Exists(path) ? JToken.Parse(File.ReadAllText(path)) : null;
	}
}
