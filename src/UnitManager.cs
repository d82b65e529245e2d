/*
 * Static hub that changes the current user's unit dictionary and informs listeners through static
 * events. Adding units, granting keys, server-driven replacement, experience gains and removal
 * each act on BlitzHelper.currentUser.units. Each then raises OnUnitsUpdate, plus the new-unit,
 * level-up, rank-up or awaken event where that applies. The source string is passed unchanged to
 * every event.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class UnitManager
{
	public delegate void UnitsUpdated (Character[] updatedUnits, string source);
	public delegate void NewUnitsAdded (Character[] newUnits, string source);
	public delegate void UnitLevelUp(Character c, string source);
	public delegate void UnitRankUp(Character c, string source);
	public delegate void UnitAwakenUp(Character c, string source);
	public static event UnitsUpdated OnUnitsUpdate;
	public static event NewUnitsAdded OnNewUnitsAdded;
	public static event UnitLevelUp OnUnitLevelUp;
	public static event UnitRankUp OnUnitRankUp;
	public static event UnitAwakenUp OnUnitAwakenUp;

	public static void addUnit(Character unit, string source){
		
		// A duplicate id is logged and dropped without raising any event.
		if (BlitzHelper.currentUser.units.ContainsKey(unit.unitID)) {
			Debug.LogError("Unit ID " + unit.unitID + " already exists!");
			return;
		}
		
		BlitzHelper.currentUser.units.Add (unit.unitID, unit);
		
		if(OnUnitsUpdate != null) {
			OnUnitsUpdate.Invoke(new Character[]{unit}, source);
		}
		if (OnNewUnitsAdded != null) {
			OnNewUnitsAdded.Invoke(new Character[] {unit}, source);
		}
	}

	public static void addUnits(Character[] units, string source)
	{
		// Duplicates are skipped one by one, and each added unit gets a New hero alert. Events
		// still fire once with just the added units, which may be an empty array.
		List<Character> added = new List<Character>(units.Length);
		foreach(Character c in units)
		{
			if (BlitzHelper.currentUser.units.ContainsKey(c.unitID))
			{
				Debug.LogError("Unit ID " + c.unitID + " already exists!");
				continue;
			}

			BlitzHelper.currentUser.units.Add(c.unitID, c);
			added.Add(c);
			AlertManager.Notify(c.unitID, AlertManager.AlertType.New, AlertManager.AlertCategory.Hero);
		}
		
		if(OnUnitsUpdate != null) {
			OnUnitsUpdate.Invoke(added.ToArray(), source);
		}
		if (OnNewUnitsAdded != null) {
			OnNewUnitsAdded.Invoke(added.ToArray(), source);
		}
	}


	public static void addUnitKey (int unitID, int kID, int q, string source)
	{
		// An unknown unit id is ignored: no event is raised and notifications are not updated.
		if (BlitzHelper.currentUser.units.ContainsKey (unitID)) {
      
			BlitzHelper.currentUser.units [unitID].AddUnitKey (kID, q);

			if(OnUnitsUpdate != null) {
				OnUnitsUpdate.Invoke(new Character[]{BlitzHelper.currentUser.units[unitID]}, source);
			}

			AlertManager.UpdateUpgradeNotifications();
		}
	}

	// tillfälligt!, tar emot unit_data + unit_keys i en och samma klass
	public static void UnitsAltered (ServerObjects.unitDataObj uData, string source)
	{
		if (BlitzHelper.currentUser.units.ContainsKey (uData.unitID)) {
			var old     = BlitzHelper.currentUser.units[uData.unitID];
			// Builds a fresh Character from class data and server values and replaces the stored
			// one, so old still holds the previous values for the comparisons below.
			var current = Character.FromCharacter(GSCharacter.ByClassID(uData.classID), uData.exp, uData.rank, uData.unitID, uData.unitKeys);
			current.rank = uData.rank;
			BlitzHelper.currentUser.units[uData.unitID] = current;

			// Level, rank and awaken rises are checked separately, so one update can raise several
			// events in that order, all before OnUnitsUpdate.
			if (current.level > old.level)
			{
				OnUnitLevelUp?.Invoke(current, source);
			}
			if (current.rank > old.rank)
			{
				OnUnitRankUp?.Invoke(current, source);
			}
      if (current.awakenedLevel > old.awakenedLevel) {
        OnUnitAwakenUp?.Invoke(current, source);
      }
			if (OnUnitsUpdate != null) {
				OnUnitsUpdate.Invoke(new Character[]{BlitzHelper.currentUser.units[uData.unitID]}, source);
			}
		}
	}

	public static void UnitsExpAdded (ServerObjects.unitexpResponseObj[] unitExp, string source)
	{
		if (unitExp == null || BlitzHelper.currentUser.units == null) {
			return;
		}

		List<Character> updated = new List<Character>(unitExp.Length);
		for (int i = 0; i < unitExp.Length; i++) {

			if (BlitzHelper.currentUser.units.ContainsKey (unitExp[i].unitID)) {

				Character u = BlitzHelper.currentUser.units[unitExp[i].unitID];
				updated.Add (u);
				// The level is read before SetExperience so a rise can be detected; one level-up
				// event fires per unit however many levels were gained.
				int oldLevel = u.level;

				int expdiff = unitExp[i].exp - u.GetExperience();
				u.SetExperience(unitExp[i].exp);

				if (u.level > oldLevel) {
					if (OnUnitLevelUp != null) {
						OnUnitLevelUp.Invoke(u, source);
					}
				}
			}
		}
		// Fires once for the whole batch, including units whose experience did not change; unknown
		// ids are left out.
		if (OnUnitsUpdate != null) {
			OnUnitsUpdate.Invoke (updated.ToArray(), source);
		}
	}

	public static void removeUnit (int uID, string source)
	{
		for (int i = 0; i < BlitzHelper.currentUser.units.Count; i++) {
			if (BlitzHelper.currentUser.units.ContainsKey(uID)) {
				// Listeners are told while the unit is still in the dictionary; an absent id
				// raises nothing.
				if(OnUnitsUpdate != null) {
					OnUnitsUpdate.Invoke(new Character[]{BlitzHelper.currentUser.units[uID]}, source);
				}

				BlitzHelper.currentUser.units.Remove (uID);
				break;
			}
		}
	}
}
