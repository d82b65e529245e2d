/*
 * Data record for a unit: ids, level, rank, experience, name and a map from key id to quantity.
 * Static helpers give the experience needed per level and the level cap per rank. Key bookkeeping
 * copes with a null map, and a lookup finds the current user's pets tied to this unit.
 */
using UnityEngine;
using System.Collections.Generic;


public class Unit
{
	public int unitID;
	public int classID;
	public int level;
	public int rank;
	public int exp;
	public string name;
	public Dictionary<int, int> unitKeys = new Dictionary<int, int> ();


	public Unit (int unitID, int classID, int exp, int level, int rank, string name, Dictionary<int, int> unitKeys)
	{
		this.unitID = unitID;
		this.classID = classID;
		this.level = level;
		this.exp = exp;
		this.rank = rank;
		this.name = name;
		this.unitKeys = unitKeys;
		// A null map is replaced by an empty one; a non-null map is stored as the same reference
		// the caller passed.
		if (unitKeys == null) {
			this.unitKeys = new Dictionary<int, int> ();
		}

	}
	
	public static int GetExpTillNextLevel (int curentLevel, int classID)
	{
        string keyName = "experience rarity " + GSCharacter.ByClassID(classID).rarity + " fraction";
		// Level is divided by 59 and multiplied by a fraction chosen by the class's rarity, then
		// raised to the experience exponent and scaled. Example: level 59, fraction 1, exponent 2
		// and scale 100 give 100.
		float levelFraction = curentLevel / (float)(59) * GSProperties.ByIdAsFloat(keyName);
		float expForNextLevel = Mathf.Pow (levelFraction, GSProperties.ByIdAsFloat ("experience exponent")) * GSProperties.ByIdAsFloat ("experience scale");
		
		// The rounded result is clamped to be at least 0.
		return Mathf.Clamp (Mathf.RoundToInt (expForNextLevel), 0, int.MaxValue);
	}
	
	public static int GetMaxLevel (int rank)
	{
		// Example: rank 3 caps level at 30.
		return rank * 10;
	}

	public void AddUnitKey (int kID, int q)
	{
		if (unitKeys == null) {
			unitKeys = new Dictionary<int, int> ();	//fail-safe!
		}

		if (unitKeys.ContainsKey (kID)) {
			// Quantities accumulate, so a negative q lowers an existing key's count.
			unitKeys [kID] += q;
		} else {
			unitKeys.Add (kID, q);
		}
	}

	public bool HasKey (int i)
	{
		if (unitKeys == null) {
			return false;
		}

		if (!unitKeys.ContainsKey (i)) {
			return false;
		}

		// A key counts as held only while its quantity is positive.
		if (unitKeys [i] <= 0) {
			return false;
		}

		return true;
	}

	public List<Pet> GetPets()
	{
		List<Pet> tempList = new List<Pet>();
		if(BlitzHelper.currentUser.pets != null)
		{
			// Scans every pet of the current user and keeps those whose unitID matches this unit;
			// the list is empty when none match or pets is null.
			foreach(int key in BlitzHelper.currentUser.pets.Keys)
			{
				if(unitID == BlitzHelper.currentUser.pets[key].unitID)
				{
					tempList.Add(BlitzHelper.currentUser.pets[key]);
				}
			}
		}
		return tempList;
	}

	public void DebugPrint ()
	{
		Debug.Log ("--- unit info: " + unitID + ", classID: " + classID + ", rank: " + rank + ", level: " + level + ", exp: " + exp);
		if (unitKeys != null) {
			foreach (int aKey in unitKeys.Keys) {
				Debug.Log ("k: " + aKey + " q: " + unitKeys [aKey]);
			}
		}
	}

}
