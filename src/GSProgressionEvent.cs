/*
 * Configuration for progression events, read from JSON on top of GSEvent. Raw JSON values are
 * exposed through typed properties. Integer flags read as true only when equal to 1, and hex
 * strings are converted to colors on every read. Goals are fetched from GSProgressionEventGoal by
 * this event's id each time. They are filtered into personal or shared lists sorted by
 * requiredCount, and indexed by goal id on the first id lookup.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

[System.Serializable]
public class GSProgressionEvent : GSEvent<GSProgressionEvent>
{
	public enum ProgressionType
	{
		invalid,
		xp,
		item,
		summon,
		bounty,
		pvp_kills,
		titan_raid
	}
	
	public enum SharedProgressionType
	{
		guild,
		world
	}

	/// <summary>
	/// A custom converter reads this enum from its JSON value.
	/// </summary>
	[Newtonsoft.Json.JsonConverter(typeof(EnumJsonConverter<ProgressionType>))]
	public ProgressionType progressionType;
	public SharedProgressionType sharedProgressionType;
	public int maxDailyActions;
	public float dailyActionPeriod;
	public int dailyActionItemID;
	public int progressionId;
	public int progressionAltId;
	public string resourceName;
	public string sharedRewardTitle;
	public string belowTitleText;
	public string belowTitleTooltipID;
	public string sharedRewardTooltipID;
	public string actionButtonText;
	public string dailyActionsRemainingText;
	public string dailyActionsTimerText;
	public string dailyActionsTooltipID;
	public string dailyActionsExceededTooltipID;
	public string dailyActionsAutoTooltipID;
	public string resourceTooltipID;
	
	[Newtonsoft.Json.JsonPropertyAttribute("titleBannerColor")]
	private string m_TitleBannerColor = ""; // Icon, banner, and Title Header
	[Newtonsoft.Json.JsonPropertyAttribute("personalProgressBarColor")]
	private string m_PersonalProgressBarColor = ""; // Personal Goal bar
	[Newtonsoft.Json.JsonPropertyAttribute("sharedProgressBarColor")]
	private string m_SharedProgressBarColor = ""; // Shared Goal bar
	/// <summary>
	/// Filled on demand by GetGoalDataByID and emptied by OnClearStaticCache, so the first lookup
	/// after a clear rebuilds it.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	private Dictionary<string, GSProgressionEventGoal> s_GoalsByID = new Dictionary<string, GSProgressionEventGoal>();

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_GoalsByID.Clear();
	}

	[Newtonsoft.Json.JsonProperty("resourceSpritesFitInParent")]
	private int m_ResourceSpritesFitInParent;
	[Newtonsoft.Json.JsonIgnore]
	public bool resourceSpritesFitInParent
	{
		// Any value other than 1, including a missing field left at 0, reads as false.
		get { return m_ResourceSpritesFitInParent == 1; }
	}

	[Newtonsoft.Json.JsonProperty("actionButtonHasFX")]
	private int m_ActionButtonHasFX;
	[Newtonsoft.Json.JsonIgnore]
	public bool actionButtonHasFX
	{
		get { return m_ActionButtonHasFX == 1; }
	}

	[Newtonsoft.Json.JsonIgnore]
	public Color TitleBannerColor
	{
		// Parsed from hex on every access rather than stored as a Color.
		get { return ColorConstants.FromHex(m_TitleBannerColor); }
	}
	
	[Newtonsoft.Json.JsonIgnore]
	public Color PersonalProgressBarColor
	{
		get { return ColorConstants.FromHex(m_PersonalProgressBarColor); }
	}
	
	[Newtonsoft.Json.JsonIgnore]
	public Color SharedProgressBarColor
	{
		get { return ColorConstants.FromHex(m_SharedProgressBarColor); }
	}
	
	[Newtonsoft.Json.JsonIgnore]
	public List<GSProgressionEventGoal> goals
	{
		// Queried again on each access; nothing is cached at this level.
		get { return GSProgressionEventGoal.ByProgressionEventID(id); }
	}

	public List<GSProgressionEventGoal> GetSortedPersonalGoals()
	{
		// FindAll returns a new list, so sorting it leaves the list from goals untouched. The
		// smallest requiredCount comes first.
		var goalsList = goals.FindAll(goal => goal.goalType == "personal");
		goalsList.Sort((x,y) => x.requiredCount.CompareTo(y.requiredCount));
		return goalsList;
	}
	
	public List<GSProgressionEventGoal> GetSortedSharedGoals()
	{
		var goalsList = goals.FindAll(goal => goal.goalType == "shared");
		goalsList.Sort((x,y) => x.requiredCount.CompareTo(y.requiredCount));
		return goalsList;
	}
	
	public GSProgressionEventGoal GetGoalDataByID(string goalID)
	{
		if (s_GoalsByID.Count <= 0)
		{
			// No cached goals, need to create dictionary
			CreateGoalDictionary();
			// An event with no goals leaves the dictionary empty, so it is rebuilt on every call.
			if (s_GoalsByID.Count <= 0)
			{
				// No goals exist for this event
				return null;
			}
		}

		GSProgressionEventGoal result = null;
		// An unknown goalID leaves result null.
		s_GoalsByID.TryGetValue(goalID, out result);
		return result;
	}
	
	private void CreateGoalDictionary()
	{
		s_GoalsByID = new Dictionary<string, GSProgressionEventGoal>();
		foreach (GSProgressionEventGoal goal in goals)
		{
			// Add throws on a duplicate key, so goal ids must be unique within an event.
			s_GoalsByID.Add(goal.id, goal);
		}
	}
}
