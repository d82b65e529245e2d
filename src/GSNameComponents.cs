/*
 * Returns a random name component row for a given name segment from the shared static table. The
 * rows are grouped by segment into a cache on the first call, and OnClearStaticCache empties it so
 * the next call regroups the current table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GSNameComponents : GSStaticData<GSNameComponents>
{
	/// <summary>
	/// Each list keeps table order.
	/// </summary>
	static Dictionary<NameSegment, List<GSNameComponents>> s_BySegment = new Dictionary<NameSegment, List<GSNameComponents>>();

	public int charCount;
	public NameSegment segment = NameSegment.body;

	public static GSNameComponents BySegment(NameSegment seg)
	{
	    if (data != null)
	    {
            // Grouped on first use; OnClearStaticCache empties it so the next call groups again.
            if (s_BySegment.Count <= 0)
            {
                foreach (GSNameComponents gsBit in data.Values)
                {
                    if (s_BySegment.ContainsKey(gsBit.segment))
                    {
                        s_BySegment[gsBit.segment].Add(gsBit);
                    }
                    else
                    {
                        s_BySegment.Add(gsBit.segment, new List<GSNameComponents>());
                        s_BySegment[gsBit.segment].Add(gsBit);
                    }
                }
            }
            if (s_BySegment.ContainsKey(seg))
            {
                int count = s_BySegment[seg].Count;
                if (count > 0)
                {
                    // The integer Random.Range excludes its upper bound, so the index runs from 0
                    // to count-1.
                    return s_BySegment[seg][UnityEngine.Random.Range(0, count)];
                }
            }
        }
        // Returns null when the table isn't loaded or no row has the segment.
        return null;
	}

	protected override void OnClearStaticCache() { base.OnClearStaticCache(); s_BySegment.Clear(); }
}
