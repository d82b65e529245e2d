using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The formations and camera presets of the maps: each map may have its own (m_MapSpecificSettings),
/// the defaults serve the rest. A formation is found by side, boss battle and team size.
/// </summary>
public class RailMovementSettings2 : ScriptableObject
{
	[System.Serializable]
	public class MapSettings
	{
		public int m_MapID;
		public string m_Name = string.Empty;
		public List<Formation2> m_Formations = new List<Formation2>();
		public CameraOrientation2 m_Camera;
		public CameraOrientation2 m_BossCamera;
	}

	public List<MapSettings> m_MapSpecificSettings = new List<MapSettings>();
	public List<Formation2> m_DefaultFormations = new List<Formation2>();
	public CameraOrientation2 m_DefaultCamera;
	public CameraOrientation2 m_DefaultBossCamera;

	public CameraOrientation2 FindCameraOrientation(int mapID, bool boss)
	{
		MapSettings settings = FindMapSettings(mapID);
		CameraOrientation2 found = settings == null ? null : (boss ? settings.m_BossCamera : settings.m_Camera);
		if (found == null)
		{
			found = boss ? m_DefaultBossCamera : m_DefaultCamera;
		}
		if (found == null)
		{
			found = CreateInstance<CameraOrientation2>();
			found.name = boss ? "DefaultBossCamera" : "DefaultCamera";
		}
		return found;
	}

	/// <summary>
	/// The map's formation for the side and team size, else a default one, else a line.
	/// </summary>
	public Formation2 FindFormation(int mapID, bool isPlayer, bool boss, int unitCount)
	{
		MapSettings settings = FindMapSettings(mapID);
		Formation2 found = settings == null ? null : Find(settings.m_Formations, isPlayer, boss, unitCount);
		if (found == null)
		{
			found = Find(m_DefaultFormations, isPlayer, boss, unitCount);
		}
		return found ?? Formation2.CreateLine(unitCount, isPlayer, boss);
	}

	private MapSettings FindMapSettings(int mapID)
	{
		return m_MapSpecificSettings.Find(x => x != null && x.m_MapID == mapID);
	}

	private static Formation2 Find(List<Formation2> formations, bool isPlayer, bool boss, int unitCount)
	{
		return formations.Find(x => x != null && x.m_IsPlayer == isPlayer && x.m_IsBoss == boss && x.m_UnitCount == unitCount && x.GetPlacementCount() >= unitCount);
	}
}
