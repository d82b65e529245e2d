/*
 * Maps how many times a pet has been equipped to a cost row. It does this through a times_equipped
 * index that is built on first use from GSStaticData and emptied when the static cache is cleared.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class GSPetCosts : GSStaticData<GSPetCosts>
{
	public int cost;
	public int times_equipped;
	
	// lookup table to speed up finding
	[Newtonsoft.Json.JsonIgnore]
	static Dictionary<int, GSPetCosts> s_ByTimesEquipped = new Dictionary<int, GSPetCosts>();
	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_ByTimesEquipped.Clear();
	}
	public static GSPetCosts ByTimesEquipped(int times)
	{
		// Rows with the same times_equipped overwrite earlier ones. An unknown count logs an error
		// and returns null.
		if (s_ByTimesEquipped.Count <= 0)
		{
			if (GSStaticData<GSPetCosts>.data == null)
				return null;
			
			s_ByTimesEquipped = new Dictionary<int, GSPetCosts>(GSStaticData<GSPetCosts>.data.Count);
			foreach (GSPetCosts petCost in GSStaticData<GSPetCosts>.data.Values)
				s_ByTimesEquipped[petCost.times_equipped] = petCost;
		}

		if (s_ByTimesEquipped.ContainsKey(times))
			return s_ByTimesEquipped[times];

		Debug.LogError("timesEquipped "+times+" was not found!");
		return null;
	}
}
