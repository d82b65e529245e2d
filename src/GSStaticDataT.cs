using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A static data table: its rows by id. The table loads the first time it is read, from
/// Resources/json/&lt;row class name&gt;.json, a JSON array of rows; RuntimeFill replaces it with rows
/// that the server sent, and GSStaticDataManager.Reset drops it so that it loads again.
/// </summary>
[Serializable]
public abstract class GSStaticData<T> : GSStaticData where T : GSStaticData
{
	private const string JSON_FOLDER = "json/";

	private static readonly JsonSerializerSettings s_JsonSettings = new JsonSerializerSettings
	{
		// A value in the file replaces a field's initial list or dictionary instead of adding to it.
		ObjectCreationHandling = ObjectCreationHandling.Replace
	};

	private static Dictionary<string, T> s_Data;

	public static Dictionary<string, T> data
	{
		get
		{
			EnsureLoadedFromBinary();
			return s_Data;
		}
	}

	/// <summary>
	/// Null for an id that is not in the table.
	/// </summary>
	public static T ByID(string id)
	{
		T row;
		if (id != null && data.TryGetValue(id, out row))
		{
			return row;
		}
		return null;
	}

	public static bool IDExists(string id)
	{
		return id != null && data.ContainsKey(id);
	}

	public static void EnsureLoadedFromBinary()
	{
		if (s_Data != null)
		{
			return;
		}

		string name = typeof(T).Name;
		Dictionary<string, T> table = new Dictionary<string, T>();
		TextAsset file = Resources.Load<TextAsset>(JSON_FOLDER + name);
		if (file == null)
		{
			Debug.LogWarning("GSStaticData: no data file " + JSON_FOLDER + name + ", the table is empty.");
		}
		else
		{
			List<T> rows = JsonConvert.DeserializeObject<List<T>>(file.text, s_JsonSettings);
			if (rows != null)
			{
				foreach (T row in rows)
				{
					if (row == null || row.id == null)
					{
						Debug.LogError("GSStaticData: a row of " + name + " has no id; it is left out.");
						continue;
					}
					// A later row with the same id replaces the earlier one.
					table[row.id] = row;
				}
			}
		}
		Fill(table);
	}

	/// <summary>
	/// Replaces the table with the given rows, keyed by id; a row without an id takes its key.
	/// </summary>
	public static void RuntimeFill(Dictionary<string, T> rows)
	{
		Dictionary<string, T> table = new Dictionary<string, T>();
		if (rows != null)
		{
			foreach (KeyValuePair<string, T> pair in rows)
			{
				if (pair.Value == null)
				{
					continue;
				}
				if (pair.Value.id == null)
				{
					pair.Value.id = pair.Key;
				}
				table[pair.Key] = pair.Value;
			}
		}
		Fill(table);
	}

	private static void Fill(Dictionary<string, T> table)
	{
		ClearCaches();
		foreach (T row in table.Values)
		{
			row.PostEditorFill();
		}
		// The table is in place before PostRuntimeFill, which may read it.
		s_Data = table;
		GSStaticDataManager.Register(typeof(T), Unload);
		foreach (T row in table.Values)
		{
			row.PostRuntimeFill();
		}
	}

	/// <summary>
	/// Drops the table; the next read loads it again.
	/// </summary>
	private static void Unload()
	{
		ClearCaches();
		s_Data = null;
	}

	/// <summary>
	/// Runs ClearStaticCache on each row of the current table, or on a blank row when it has none,
	/// so that both the class's statics and the rows' own caches are dropped.
	/// </summary>
	private static void ClearCaches()
	{
		if (s_Data == null)
		{
			return;
		}
		if (s_Data.Count > 0)
		{
			foreach (T row in s_Data.Values)
			{
				row.ClearStaticCache();
			}
		}
		else if (!typeof(T).IsAbstract)
		{
			((T)Activator.CreateInstance(typeof(T), true)).ClearStaticCache();
		}
	}
}
