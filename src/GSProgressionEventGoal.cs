/*
 * Groups progression event goal records by the event they belong to. Init rebuilds the map from
 * event id to goal ids over all loaded data, and logs and skips goals that have no event id.
 * ByProgressionEventID runs Init lazily while the map is empty, then resolves the ids through ByID
 * in the order they were collected. Clearing the static cache empties the map so the next lookup
 * rebuilds it.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GSProgressionEventGoal : GSStaticData<GSProgressionEventGoal>
{
	public string progressionEventID;
	public string goalType;
	public string property;
	public int goalIndex;
	public int requiredCount;
	public string requirementDescription;
	public string rewardDescription;
	public string rewardIcon;
	public string rewardTooltipID;
	public int rewardItemID;

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_IdsByProgressionEventIDs.Clear();
	}

	public static void Init()
	{
		s_IdsByProgressionEventIDs = new Dictionary<string, List<string>>(data.Count);
		foreach (GSProgressionEventGoal goal in data.Values)
		{
			// A null key would make the Dictionary throw ArgumentNullException, so these goals are
			// left out of every lookup.
			if (goal.progressionEventID == null)
			{
				Debug.LogError($"bountyEventID for {goal.id} is null. Skipping.");
				continue;
			}

			if (!s_IdsByProgressionEventIDs.ContainsKey(goal.progressionEventID))
			{
				s_IdsByProgressionEventIDs[goal.progressionEventID] = new List<string>();
			}

			s_IdsByProgressionEventIDs[goal.progressionEventID].Add(goal.id);
		}
	}

	public static List<GSProgressionEventGoal> ByProgressionEventID(string progressionEventID)
	{
		// If no goal has an event id, the map stays empty and Init reruns on every call.
		if (s_IdsByProgressionEventIDs.Count <= 0)
		{
			Init();
		}

		if (s_IdsByProgressionEventIDs.ContainsKey(progressionEventID))
		{
			List<GSProgressionEventGoal> goalList = new List<GSProgressionEventGoal>();
			if (s_IdsByProgressionEventIDs[progressionEventID] != null)
			{
				for (int i=0; i < s_IdsByProgressionEventIDs[progressionEventID].Count; ++i)
				{
					// Results go in without a null check, in the order the ids were gathered from
					// data.Values.
					goalList.Add(GSStaticData<GSProgressionEventGoal>.ByID(s_IdsByProgressionEventIDs[progressionEventID][i]));
				}
			}
			return goalList;
		}
		// An unknown event id yields a fresh empty list, never null.
		return new List<GSProgressionEventGoal>();
	}

	#region Private

	private static Dictionary<string, List<string>> s_IdsByProgressionEventIDs = new Dictionary<string, List<string>>();

	#endregion
}
