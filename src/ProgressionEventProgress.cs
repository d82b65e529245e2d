/*
 * Holds the JSON-mapped progress of one player for one progression event. It carries personal and
 * shared counters, per-goal collected flags keyed by goal id, and daily action limits. After
 * deserialization the event id is pushed into the daily actions object so its properties can look
 * up the static event record. MarkGoalAsCollected changes only goals already in the map.
 */
using Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

[Serializable]
public class ProgressionEventProgress
{
	/// <summary>
	/// Yields pairs lazily, so callers cannot replace entries of the underlying dictionary through
	/// this property.
	/// </summary>
	public IEnumerable<KeyValuePair<string, ProgressionEventGoal>> Goals
	{
		get
		{
			foreach (var kvp in m_Goals)
			{
				yield return kvp;
			}
		}
	}

	[JsonProperty("eventID")]
	private string m_EventID = string.Empty;

	[JsonProperty("personalProgress")]
	private int m_PersonalProgress;

	[JsonProperty("sharedProgress")]
	public int m_SharedProgress;

	[JsonProperty("goals")]
	private Dictionary<string, ProgressionEventGoal> m_Goals;

	[JsonProperty("dailyActions")]
	private ProgressionEventDailyActions m_DailyActions;

	public string EventID
	{
		get { return m_EventID; }
	}

	public int PersonalProgress
	{
		get { return m_PersonalProgress; }
	}

	public int SharedProgress
	{
		get { return m_SharedProgress; }
	}

	public ProgressionEventDailyActions DailyActions
	{
		get { return m_DailyActions; }
	}

	public bool IsGoalCollected(string goalID)
	{
		ProgressionEventGoal progressionEventGoal = null;
		// A missing map or an unknown goal id reads as not collected.
		if (m_Goals != null && m_Goals.TryGetValue(goalID, out progressionEventGoal))
		{
			return progressionEventGoal.Collected;
		}
		return false;
	}

	public void MarkGoalAsCollected(string goalID)
	{
		ProgressionEventGoal goal = null;
		// Ids not already in the map are ignored; no entry is added.
		if (m_Goals != null && m_Goals.TryGetValue(goalID, out goal))
		{
			goal.SetCollected();
		}
	}

	/// <summary>
	/// Json.NET calls this after populating the fields, so m_EventID is already set when it is
	/// passed on.
	/// </summary>
	[OnDeserialized]
	void OnDeserialized(StreamingContext context)
	{
		if (m_DailyActions != null)
		{
			m_DailyActions.SetEventID(m_EventID);
		}
	}
}

[Serializable]
public class ProgressionEventGoal
{
	[JsonProperty("collected")]
	private bool m_Collected;

	public bool Collected
	{
		get { return m_Collected; }
	}

	public void SetCollected()
	{
		m_Collected = true;
	}
}

[Serializable]
public class ProgressionEventDailyActions
{
	[JsonProperty("actions")]
	private int m_Actions;

	[JsonProperty("resetTimestamp")]
	private int m_ResetTimestamp;

	[JsonProperty("maxDailyActions")]
	private int m_MaxDailyActions;

	/// <summary>
	/// Set only through SetEventID, which OnDeserialized calls. Until then the ByID lookups below
	/// receive null.
	/// </summary>
	[NonSerialized]
	private string m_EventID;

	public int ResetTimestamp
	{
		get { return m_ResetTimestamp; }
	}

	public int MaxDailyActions
	{
		get { return m_MaxDailyActions; }
	}

	/// <summary>
	/// If the event defines dailyActionItemID, availability comes from the user's count of that
	/// item, and a missing item reads as 0, giving false. Otherwise a maximum of 0 means unlimited.
	/// </summary>
	public bool HasActionsRemaining
	{
		get
		{
			var progressionEvent = GSStaticData<GSProgressionEvent>.ByID(m_EventID);

			// Use the item if set
			if (progressionEvent.dailyActionItemID > 0)
			{
				int action;
				BlitzHelper.currentUser.items.TryGetValue(progressionEvent.dailyActionItemID, out action);
				return action > 0;
			}

			return m_MaxDailyActions == 0 || m_Actions < m_MaxDailyActions;
		}
	}

	/// <summary>
	/// With an item id set, returns the item count. Otherwise returns the maximum minus the actions
	/// used; for example, a maximum of 5 with 2 used gives 3.
	/// </summary>
	public int RemainingActions
	{
		get
		{
			var progressionEvent = GSStaticData<GSProgressionEvent>.ByID(m_EventID);

			// Use the item if set
			if (progressionEvent.dailyActionItemID > 0)
			{
				int action;
				BlitzHelper.currentUser.items.TryGetValue(progressionEvent.dailyActionItemID, out action);
				return action;
			}

			return m_MaxDailyActions - m_Actions;
		}
	}

	public void SetEventID(string eventID)
	{
		m_EventID = eventID;
	}
}
