using System;
using System.Collections.Generic;

/// <summary>
/// Keeps the static data tables that have been loaded, so that Reset can drop them all; each
/// loads again when it is next read.
/// </summary>
public static class GSStaticDataManager
{
	private static readonly Dictionary<Type, Action> s_Unloads = new Dictionary<Type, Action>();

	public static void Register(Type table, Action unload)
	{
		s_Unloads[table] = unload;
	}

	public static void Reset()
	{
		List<Action> unloads = new List<Action>(s_Unloads.Values);
		s_Unloads.Clear();
		foreach (Action unload in unloads)
		{
			unload();
		}
	}
}
