using UnityEngine;

/// <summary>
/// A rail the party walks along through a map: one segment from each stop to the next (the first
/// segment's first waypoint is where the battle starts). A boss rail ends at the boss.
/// </summary>
public class RailPath : MonoBehaviour
{
	[System.Serializable]
	public class Segment
	{
		public Waypoint[] mWaypoints = new Waypoint[0];
		public float distance;
	}

	public bool mBossRail;
	public Segment[] m_Segments = new Segment[0];

	public int GetSegmentCount()
	{
		return m_Segments.Length;
	}

	public Segment[] GetSegments()
	{
		return m_Segments;
	}

	public Segment GetActiveSegment(int index)
	{
		return m_Segments[Mathf.Clamp(index, 0, m_Segments.Length - 1)];
	}
}
