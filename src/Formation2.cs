using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where the units of one side stand, relative to their group's origin: one placement a unit, for a
/// team of m_UnitCount. A side faces along +Z.
/// </summary>
public class Formation2 : ScriptableObject
{
	/// <summary>
	/// Spacing of the placements of a formation made up when the settings have none.
	/// </summary>
	public static readonly float DEFAULT_SPACING = 1.5f;

	public bool m_IsPlayer = true;
	public bool m_IsBoss;
	public int m_UnitCount;
	public List<LocalTransform> m_Placements = new List<LocalTransform>();

	public int GetPlacementCount()
	{
		return m_Placements.Count;
	}

	public LocalTransform GetPlacement(int index)
	{
		return m_Placements[index];
	}

	/// <summary>
	/// count units in a row across the group's origin, the first at the centre's left.
	/// </summary>
	public static Formation2 CreateLine(int count, bool isPlayer, bool isBoss)
	{
		Formation2 formation = CreateInstance<Formation2>();
		formation.name = (isPlayer ? "Player" : "Opponent") + (isBoss ? "Boss" : string.Empty) + "Line" + count;
		formation.m_IsPlayer = isPlayer;
		formation.m_IsBoss = isBoss;
		formation.m_UnitCount = count;
		for (int i = 0; i < count; i++)
		{
			float x = (i - (count - 1) * 0.5f) * DEFAULT_SPACING;
			formation.m_Placements.Add(new LocalTransform(new Vector3(x, 0f, 0f), Quaternion.identity));
		}
		return formation;
	}
}
