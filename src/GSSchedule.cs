/*
 * Holds the static schedule rows that give each game event a time window, phases and player gates.
 * Each row is turned into a live ISchedulable object by reflection on its event_type name, which
 * calls the type's static IDExists and FromStatic. The resulting object is cached per schedule row
 * id. ReadoutEvent and RewardEvent are two such types: each deep-copies its static record through
 * a JSON round trip and attaches the schedule. Date-range queries filter rows by level, key, A/B
 * group and extended time window, then sort the results by descending priority. The lookup caches
 * live in static dictionaries that OnClearStaticCache empties.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;
using Core;
using Newtonsoft.Json;

public partial class GSReadoutEvent {
	public string readoutEventID;
	public string backgroundImage;
	public string localizedTitle;
    public string localizedDesc;
	public string buttonImage;
	public int category;
	public int minPlayerLevel;
	public int maxPlayerLevel;
	
}

/// <summary>
/// GetSchedulable reaches this class by reflection when a schedule's event_type is ReadoutEvent, so
/// the class name and its static FromStatic must stay as they are.
/// </summary>
public class ReadoutEvent : GSReadoutEvent, ISchedulable {

		public enum ReadoutCategory {
			Null = -1,
			defaulted = 0,
			tournamentTeamSelect = 1,
		}

	public GSSchedule schedule { get; set; }

	/// <summary>
	/// Each read runs the full current-date query, which also rebuilds the guild chat stack. It
	/// returns the highest-priority ReadoutEvent in its main phase, or null if there is none.
	/// </summary>
	public static ReadoutEvent currentEvent {
		get {
			return GSSchedule.GetPhase<ReadoutEvent> (ScheduleState.MainPhase);
		}
	}

	/// <summary>
	/// GetSchedulable invokes this by reflection with the arguments (item id, schedule), and only
	/// after IDExists returned true for the id. The round trip yields a separate instance, so
	/// setting schedule on it never touches the shared static record.
	/// </summary>
	public static ReadoutEvent FromStatic(string id, GSSchedule schedule) {
		var readoutEvent = GSStaticData<GSReadoutEvent>.ByID(id);

		// Deep copy the GSEvent into a ReadoutEvent pointing to the given schedule.
		var json = JsonConvert.SerializeObject(readoutEvent);
		var result = JsonConvert.DeserializeObject<ReadoutEvent>(json);
		result.schedule = schedule;

		return result;
	}

	/// <summary>
	/// The window is a rolling 86400 seconds, not a calendar day. For example, marked at 5000, a
	/// read at 91399 gives true and a read at 91400 gives false. With no stored key the default of
	/// 0 is used, so a current timestamp of a day or more past the epoch gives false.
	/// </summary>
	public bool SeenToday {
		get {
			const long ONE_DAY = 3600 * 24;
			//if a seen timestamp exists
			int timestamp = BlitzPlayerPrefs.GetInt("ReadoutEventSeen" + id, 0);
			//check if this was this seen in the past 24 hours
			if (DBTimeHelper.GetCurrentDBTimestamp() - timestamp < ONE_DAY) {
				return true;
			}
			return false;
		}
	}

	public void MarkSeen () {
		// The timestamp is stored as an int, per event id, and SeenToday reads it back with the
		// same key.
		BlitzPlayerPrefs.SetInt("ReadoutEventSeen" + id, (int)DBTimeHelper.GetCurrentDBTimestamp());	
	}

	public void BadgeClicked() {
	}

	public void CreatePhaseMessage() {
	}

	public bool BadgeVisible() {
		return true;
	}

	public void UpdateNotifications() {
	}

	/// <summary>
	/// These explicit ISchedulable members forward to the same-named members inherited from the
	/// base type.
	/// </summary>
	string ISchedulable.Title {
		get { return Title; }
	}

	string ISchedulable.Desc {
		get { return Desc; }
	}

	string ISchedulable.ActionButtonImage {
		get { return ActionButtonImage; }
	}

	string ISchedulable.InfoTooltipID {
		get { return InfoTooltipID; }
	}

	string ISchedulable.RulesTitleText {
		get { return RulesTitleText; }
	}

	string ISchedulable.RulesTooltipHeaderText {
		get { return RulesTooltipHeaderText; }
	}

	string ISchedulable.RulesTooltipInfoText {
		get { return RulesTooltipInfoText; }
	}
}

[Serializable]
public class GSRewardEvent : GSEvent<GSRewardEvent>
{

	/// <summary>
	/// The property is computed from another table, and JsonIgnore keeps it out of the JSON round
	/// trip done by FromStatic.
	/// </summary>
	[JsonIgnore]
	public List<GSRewardEventBattle> battles {
		get {
			return GSRewardEventBattle.ByRewardEventID (id);
		}
	}
}

/// <summary>
/// GetSchedulable builds this class by reflection for schedules whose event_type is RewardEvent, as
/// it does for ReadoutEvent.
/// </summary>
public class RewardEvent : GSRewardEvent, ISchedulable
{
    public GSSchedule schedule { get; set; }

	/// <summary>
	/// Same deep copy as ReadoutEvent.FromStatic: the copy is a RewardEvent, and the static
	/// GSRewardEvent is left unmodified.
	/// </summary>
	public static RewardEvent FromStatic (string id, GSSchedule schedule) {
		var rewardEvent = GSStaticData<GSRewardEvent>.ByID(id);
		
		// Deep copy the GSEvent into a RewardEvent pointing to the given schedule.
		var json = JsonConvert.SerializeObject(rewardEvent);
		var result = JsonConvert.DeserializeObject<RewardEvent>(json);
		result.schedule = schedule;

		return result;
	}

	public static RewardEvent currentEvent {
		get {
			return GSSchedule.GetPhase<RewardEvent> (ScheduleState.MainPhase);
		}
	}

    public void BadgeClicked()
    {
    }

    public bool BadgeVisible()
    {
        return true;
    }

    public void UpdateNotifications()
    {
    }

    /// <summary>
    /// RewardEvent keeps no seen state, so this does nothing.
    /// </summary>
    public void MarkSeen()
    {
    }

    public void CreatePhaseMessage()
    {
    }

    string ISchedulable.Title
    {
        get { return Title; }
    }

    string ISchedulable.Desc
    {
        get { return Desc; }
    }

    string ISchedulable.ActionButtonImage
    {
        get { return ActionButtonImage; }
    }

    string ISchedulable.InfoTooltipID
    {
        get { return InfoTooltipID; }
    }

    string ISchedulable.RulesTitleText
    {
        get { return RulesTitleText; }
    }

    string ISchedulable.RulesTooltipHeaderText
    {
        get { return RulesTooltipHeaderText; }
    }

    string ISchedulable.RulesTooltipInfoText
    {
        get { return RulesTooltipInfoText; }
    }
}

[Serializable]
public class GSRewardEventBattle : GSStaticData<GSRewardEventBattle> {
	public string rewardEventID;
	public int battleID;
	public int zoneID;
	public int difficulty;
	public int craftingID;

	/// <summary>
	/// Groups the battle rows by their reward event id. It is built on first use and reset by
	/// OnClearStaticCache.
	/// </summary>
	static Dictionary<string, List<GSRewardEventBattle>> _byRewardEventID = null;
	/// <summary>
	/// An unknown id returns null, not an empty list. A known id returns the cached list itself, so
	/// a caller that changes it changes the cache.
	/// </summary>
	public static List<GSRewardEventBattle> ByRewardEventID(string diceEventID) {
		if (_byRewardEventID == null)
			_byRewardEventID = data.Values.GroupBy (x => x.rewardEventID).ToDictionary (x => x.Key, x => x.ToList ());

		return _byRewardEventID.ContainsKey (diceEventID) ? _byRewardEventID [diceEventID] : null;
	}

	protected override void OnClearStaticCache() {
		_byRewardEventID = null;
	}
}

[Serializable]
public class GSSchedule : GSStaticData<GSSchedule> {
        /// <summary>
        /// GetSchedulable passes the member name to Type.GetType, so each member that should
        /// produce an event must match a class name exactly. Invalid is what EventTypeConverter
        /// returns for unreadable names.
        /// </summary>
        public enum EventType
        {
            Invalid,
            misc,
            ChallengeEvent,
            InvasionEvent,
            BountyEvent,
            ProgressionEvent,
            StoreEvent,
            News,
            ArenaChallengeEvent,
            Mail,
            ReadoutEvent,
            LeaderboardEvent,
            RewardEvent,
            DiceEvent,
            TieredGacha,
            TournamentEvent,
            SharedRewardEvent,
            ExpEvent,
            CharacterEvent,
            RaidEvent,
        }

    /// <summary>
    /// Filled on first read of LowLevelSuffix. OnClearStaticCache does not reset it, so it keeps
    /// its first value.
    /// </summary>
    static string s_LowLevelSuffix;

    public string scheduleItemID;
    [JsonProperty("event_type")]
    [JsonConverter(typeof(EventTypeConverter))]
    public EventType event_type;
    public DateTime start;
    public DateTime end;
    /// <summary>
    /// These hours extend the active window before start and after end. isDateWithin and state both
    /// use them.
    /// </summary>
    public float prePhaseHours;
    public float postPhaseHours;
    
    // don't show the badge at all if your level is below this
    public int hudBadgeVisibleLevel;

    // if level is above this, the event will not show up
    public int maxPlayerLevel = -1;

    /// <summary>
    /// A flag rather than a bool: PostRuntimeFill localizes the hud strings only when it equals 1.
    /// </summary>
    public int showsHudBadge = 1; 
    public string badgeLoc;
    public string badgeColor;

    /// <summary>
    /// StoryId picks one of these three by phase; -1 is the default when none is set.
    /// </summary>
    public int prePhaseStoryId = -1; 
    public int storyId = -1; 
    public int postPhaseStoryId = -1; 
    public string hudBefore;
    public string localizedHudBefore;
    public string hudDuring;
    public string hudAfter;
    public string localizedHudAfter;
    public string hudIcon;
    public string region;
    public string abTestGroup;
    public int keyRequired;

    public bool isPersonal;
    public float personalHoursAfterInstall;
    public float personalDurationHours;

    public int pvpTierRequired;

    public string hasCharacter;
    public string doesNotHaveCharacter;

    public int minPlayerLevel = -1;
    /// <summary>
    /// Higher values come first in query results.
    /// </summary>
    public float priority;

    public bool enabled;

    //Chat message string IDs
    public string prePhaseChat;
    public string mainPhaseChat;
    public string postPhaseChat;

    public string linkingId; // Groups multiple schedulable events together, for combined logic

    public static string LowLevelSuffix
    {
        get
        {
            if (s_LowLevelSuffix == null)
            {
                s_LowLevelSuffix = GSProperties.ByIdAsString("schedule low level suffix");
            }
            return s_LowLevelSuffix;
        }
    }

	/// <summary>
	/// Maps item id to schedule, built all at once by ByScheduleItemID. s_ByItemID holds the same
	/// mapping but fills one id at a time in ByItemID.
	/// </summary>
	static Dictionary<string, GSSchedule> byScheduleItemID = new Dictionary<string, GSSchedule> ();

	/// <summary>
	/// Keyed by the schedule row id, not the item id, so two rows that share an item id get
	/// separate event objects.
	/// </summary>
	static Dictionary<string, ISchedulable> s_CachedSchedulables = new Dictionary<string, ISchedulable>();
	static Dictionary<string, List<ISchedulable>> s_ByLinkID = new Dictionary<string, List<ISchedulable>>();
	static Dictionary<string, GSSchedule> s_ByItemID = new Dictionary<string, GSSchedule>();

	/// <summary>
	/// Retrieves messages for the current date.
	/// </summary>
	public static List<T> GetSchedulablesForCurrentDate<T>() where T : class, ISchedulable
    {
        DateTime now = DBTimeHelper.GetCurrentDBDateTime ();
		// Passing the same instant as start and end reduces the window test to "is now inside the
		// extended window".
		return GetSchedulablesForDateRange<T> (now, now);
	}

	public static List<ISchedulable> GetSchedulablesForTrackerBadges () {
		DateTime now = DBTimeHelper.GetCurrentDBDateTime ();
		// With includeEarlyHudBadges set, the player level is checked against hudBadgeVisibleLevel
		// instead of minPlayerLevel, so badges can show before the event can be entered.
		return GetSchedulablesForDateRange<ISchedulable> (now, now, true);
	}

    public static List<ISchedulable> GetSchedulablesForCurrentDate()
    {
        return GetSchedulablesForCurrentDate<ISchedulable>();
    }
    
	public static List<T> GetSchedulablesForDateRange<T>(DateTime start, DateTime end) where T : class, ISchedulable
    {
		return GetSchedulablesForDateRange<T>( start, end, false );
    }

	public static List<T> GetSchedulablesForDateRange<T>(DateTime start, DateTime end, bool includeEarlyHudBadges) where T : class, ISchedulable {
		List<T> schedules = new List<T>();
        // Returns an empty list until the schedule data is loaded.
        if (data == null)
        {
            //The first time that GetSchedulablesForCurrentDate is run, we may not be done loading static schedule data
            return schedules;
        }

		// Cache some stuff we'll use over and over
		int playerLevel = BlitzHelper.currentUser != null ? BlitzHelper.currentUser.GetLevel() : 1;
		string abTestGroup = BlitzPlayerPrefs.GetString("abTest", null);
        
        // Loop through all schedule events, enact their instructions if approriate
        foreach (GSSchedule schedule in data.Values) {

			// Example: hudBadgeVisibleLevel 5 and minPlayerLevel 10 for a level 8 player. The
			// badge query keeps the row; the normal query drops it on the minPlayerLevel test.
			if (includeEarlyHudBadges && schedule.hudBadgeVisibleLevel > playerLevel) continue;

			// Skip if conditions don't apply
			if (
				(!includeEarlyHudBadges && schedule.minPlayerLevel > 0 && playerLevel < schedule.minPlayerLevel) ||
				(schedule.maxPlayerLevel > 0 && playerLevel > schedule.maxPlayerLevel) ||
				(schedule.keyRequired > 0 && (BlitzHelper.currentUser == null || !BlitzHelper.currentUser.HasKey (schedule.keyRequired))) ||
				(schedule.abTestGroup != null && abTestGroup != schedule.abTestGroup) ||
				(!schedule.isDateWithin (start) && !schedule.isDateWithin (end)))
					continue;
			
			// Create an ISchedulable from the schedule
            T upcoming = GetSchedulable(schedule) as T;
            if (upcoming == null)
            {
                continue;
            }
			
            // Every ISchedulable should implement this, but it doesn't necessarily do anything
            upcoming.CreatePhaseMessage();
            schedules.Add(upcoming);
        }

        // Sorting by negative priority gives descending order. OrderBy is stable, so equal
        // priorities keep the order of data.Values.
        schedules = schedules.OrderBy((x) => -x.schedule.priority).ToList();

		// Every date-range query, including currentEvent and GetPhase, triggers this rebuild as a
		// side effect.
		Singleton<GuildManager>.Instance.RebuildChatStack();
        
        return schedules;
    }

	public static List<ISchedulable> GetSchedulablesForDateRange(DateTime start, DateTime end) {
		return GetSchedulablesForDateRange<ISchedulable>(start,end);
	}

	/// <summary>
	/// Returns null before data is loaded and logs a warning for an unknown id. When item ids
	/// repeat, the first row enumerated wins. If data has no rows the map stays empty and is
	/// rebuilt on every call.
	/// </summary>
	public static GSSchedule ByScheduleItemID(string itemID)
    {
		if (data != null)
        {
            if (byScheduleItemID.Count <= 0)
            { //Create a cache on first load, we probably won't have an item id set on any other schedules while the game is running.
                foreach (GSSchedule schedule in data.Values)
                {
                    if (!byScheduleItemID.ContainsKey(schedule.scheduleItemID))
                    {
                        byScheduleItemID.Add(schedule.scheduleItemID, schedule);
                    }
                }
            }
			if (byScheduleItemID.ContainsKey (itemID)) {
				return byScheduleItemID [itemID];
			} else {
                Debug.LogWarning("schedule item " + itemID + " was not found!");
            }
		}
		return null;
	}

    /// <summary>
    /// The type test is exact, so subclasses of T do not match. The first match in priority order
    /// is returned, or default(T) if there is none.
    /// </summary>
    public static T GetPhase<T>(ScheduleState state) where T : ISchedulable
    {
        foreach (ISchedulable schedulable in GetSchedulablesForCurrentDate())
        {
            if (schedulable.GetType() == typeof(T) && schedulable.schedule.state == state)
            {
                return (T)schedulable;
            }
        }

        return default(T);
    }

    /// <summary>
    /// Same exact-type test as GetPhase, but collects every match in priority order.
    /// </summary>
    public static List<T> GetPhaseAll<T>(ScheduleState state) where T : ISchedulable {
        List<T> results = new List<T> ();
        foreach (ISchedulable schedulable in GetSchedulablesForCurrentDate()) {
            if (schedulable.GetType() == typeof(T) && schedulable.schedule.state == state) {
                results.Add ((T)schedulable);
            }
        }
        return results;
    }

    /// <summary>
    /// Example: start 12:00 with prePhaseHours 2, and end 18:00 with postPhaseHours 1, gives a
    /// window of 10:00 to 19:00. Boundary handling is left to GameUtil.isDateWithin.
    /// </summary>
    public bool isDateWithin(DateTime dateTime)
    {
        DateTime eventStart = start.AddHours(-prePhaseHours);
        DateTime eventEnd = end.AddHours(postPhaseHours);
        
        return GameUtil.isDateWithin(dateTime, eventStart, eventEnd);
    }
	
    /// <summary>
    /// The cached event objects are dropped too, so the next query builds fresh instances from the
    /// reloaded data.
    /// </summary>
    protected override void OnClearStaticCache()
    {
		byScheduleItemID.Clear ();

		s_CachedSchedulables.Clear();
		s_ByLinkID.Clear ();
		s_ByItemID.Clear ();
    }

	/// <summary>
	/// Reflects on T rather than on event_type, so it can build a T from any row. If the row id is
	/// already cached as another type, the cached object is returned and the cast yields null.
	/// </summary>
	public static T GetSchedulable<T>(GSSchedule schedulable) where T : class, ISchedulable {
		var reslt = GetSchedulable (schedulable, typeof(T));
		return reslt as T;
	}
    
	public static T GetSchedulableByItem<T>(string scheduleID) where T : class, ISchedulable
	{
		GSSchedule schedule = ByItemID(scheduleID);
		if( schedule != null ) {
			return GetSchedulable<T>(schedule);
		}

		return null;
	}
	
	public static ISchedulable GetSchedulable(GSSchedule schedulable)
	{
		string scheduleType = schedulable.event_type.ToString();
		// A bare type name resolves only against the calling assembly and mscorlib, so event
		// classes must live there with no namespace. An unresolved name logs an error and returns
		// null.
		Type type = Type.GetType(scheduleType);
		if( type == null )
		{
			Debug.LogError("GSSchedule.GetSchedulable() " + schedulable.id + " has invalid type " + scheduleType);
			return null;
		}
		return GetSchedulable(schedulable, type);
	}

	public static ISchedulable GetSchedulableByItem(string scheduleID)
	{
		GSSchedule schedule = GSSchedule.ByItemID(scheduleID);
		if( schedule != null ) {
			return GetSchedulable(schedule);
		}

		Debug.LogError("GSSchedule.GetSchedulable() Could not find schedulable for id " + scheduleID);
		return null;
	}

	/// <summary>
	/// On a cache miss, IDExists and FromStatic are looked up as public statics. FlattenHierarchy
	/// lets them be inherited from a base class. Both are called with the item id; FromStatic also
	/// receives the schedule. Only successful results are cached, so a missing id is retried on
	/// every call.
	/// </summary>
	public static ISchedulable GetSchedulable(GSSchedule schedulable, Type eventType ) {
		string id = schedulable.scheduleItemID;
		if( !s_CachedSchedulables.ContainsKey(schedulable.id) )
		{
			MethodInfo idExistsMethod = eventType.GetMethod("IDExists", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy );
			Debug.Assert( idExistsMethod != null, "GSSchedule.GetSchedulable() " + schedulable.id + " of type " + eventType + " does not contain a definition for IDExists()" );
			if(idExistsMethod != null && (bool)idExistsMethod.Invoke(null, new object[]{id}) ) {
				MethodInfo fromStaticMethod = eventType.GetMethod("FromStatic", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy );
				Debug.Assert( fromStaticMethod != null, "GSSchedule.GetSchedulable() " + schedulable.id + " of type " + eventType + " does not contain a definition for FromStatic()" );
				if( fromStaticMethod != null ) {
					ISchedulable newData = (ISchedulable)fromStaticMethod.Invoke(null, new object[]{id, schedulable});
					s_CachedSchedulables.Add(schedulable.id, newData);
					return newData;
				}
			}
		}
		else {
			return s_CachedSchedulables[schedulable.id];
		}
		return null;
	}

	/// <summary>
	/// An empty id returns a new uncached list. Otherwise the list is cached before it is filled
	/// and is never extended later, so rows that fail to resolve now stay missing until
	/// OnClearStaticCache runs.
	/// </summary>
	public static List<ISchedulable> ByLinkID(string linkID)
	{
		if( Str.IsEmpty(linkID) ) {
			return new List<ISchedulable>();
		}

		List<ISchedulable> schedules;
		if( s_ByLinkID.TryGetValue (linkID, out schedules)) {
			return schedules;
		}

		schedules = new List<ISchedulable>();
		s_ByLinkID.Add (linkID, schedules);

		foreach (GSSchedule schedule in GSStaticData<GSSchedule>.data.Values)
		{
			if (Str.Equals (schedule.linkingId, linkID))
			{
				 ISchedulable obj = GetSchedulable(schedule);
				if (obj != null) {
					schedules.Add (obj);
				}
            }
		}

		return schedules;
	}

	/// <summary>
	/// Keeps only the linked events that are a T, preserving link order.
	/// </summary>
	public static List<T> GetLinkedEvents<T>(string linkID) where T : class, ISchedulable
	{
		List<ISchedulable> schedules = ByLinkID (linkID);
		List<T> output = new List<T> ();

		for (int i = 0; i < schedules.Count; i++) {
			T match = schedules[i] as T;
			if (match != null) {
				output.Add (match);
			}
		}

		return output;
	}

	/// <summary>
	/// Found ids are cached one at a time. A miss is not cached, so repeated misses rescan every
	/// row.
	/// </summary>
	public static GSSchedule ByItemID( string itemID ) {
		if( Str.IsEmpty (itemID) ) {
			return null;
		}

		GSSchedule result = null;
		if( s_ByItemID.TryGetValue(itemID, out result))
		{
			return result;
		}

		foreach (GSSchedule schedule in GSStaticData<GSSchedule>.data.Values)
		{
			if (Str.Equals (schedule.scheduleItemID, itemID))
			{
				s_ByItemID.Add (itemID, schedule);
				return schedule;
			}
        }

		return null;
	}
    /// <summary>
    /// Example: start 12:00, prePhaseHours 2, end 18:00, postPhaseHours 1. At 09:00 the state is
    /// Future, at 11:00 PrePhase, at exactly 12:00 MainPhase, at 18:30 PostPhase, and at 19:00
    /// Ended. Each lower boundary belongs to the later phase.
    /// </summary>
    public ScheduleState state
    {
        get
        {
            DateTime now = DBTimeHelper.GetCurrentDBDateTime();
            DateTime preStart = start.AddHours(-prePhaseHours);
            DateTime mainStart = start;
            DateTime mainEnd = end;
            DateTime postEnd = end.AddHours(postPhaseHours);

            if (now < preStart)
            {
                return ScheduleState.Future;
            }
            else if(now < mainStart)
            {
                return ScheduleState.PrePhase;
            }
            else if(now < mainEnd)
            {
                return ScheduleState.MainPhase;
            }
            else if (now < postEnd)
            {
                return ScheduleState.PostPhase;
            }
            else
            {
                return ScheduleState.Ended;
            }
        }
    }

    /// <summary>
    /// Zero outside the main phase, so it is never negative.
    /// </summary>
    public TimeSpan timeRemaining
    {
        get
        {
            if (state != ScheduleState.MainPhase) 
                return TimeSpan.Zero;

            return end - DBTimeHelper.GetCurrentDBDateTime();
        }
    }

    /// <summary>
    /// Zero outside the pre-phase, so it is never negative.
    /// </summary>
    public TimeSpan timeTillStart
    {
        get
        {
            if (state != ScheduleState.PrePhase) 
                return TimeSpan.Zero;

            return start - DBTimeHelper.GetCurrentDBDateTime();
        }
    }

    /// <summary>
    /// The value is computed once per instance using a -1 sentinel, so later changes to start or
    /// prePhaseHours are not reflected.
    /// </summary>
    public long MainPhaseStartTimestamp {
        get {
            if (mainPhaseStartTimestamp < 0) {
                mainPhaseStartTimestamp = DBTimeHelper.ConvertToTimestamp (start);
            }
            return mainPhaseStartTimestamp;
        }
    }

    public long PrePhaseStartTimestamp {
        get {
            if(prePhaseStartTimestamp < 0) {
                prePhaseStartTimestamp = DBTimeHelper.ConvertToTimestamp(start.AddHours(-prePhaseHours));
            }
            return prePhaseStartTimestamp;
        }
    }

    /// <summary>
    /// The post phase starts at end, so this converts end.
    /// </summary>
    public long postPhaseStartTimestamp {
        get {
            if(postStartTimestamp < 0) {
                postStartTimestamp = DBTimeHelper.ConvertToTimestamp(end);
            }
            return postStartTimestamp;
        }
    }

    /// <summary>
    /// Example: start 12:00, end 18:00, now 14:00. The result is 6h minus 4h remaining, which is
    /// 2h.
    /// </summary>
    public TimeSpan TimeElapsed
    {
        get
        {
            if (state != ScheduleState.MainPhase) 
                return TimeSpan.Zero;

            return (end - start) - timeRemaining;
        }
    }

    long mainPhaseStartTimestamp = -1;
    long prePhaseStartTimestamp = -1;
    long postStartTimestamp = -1;

	/// <summary>
	/// Both bounds must be set above 0, so the default of -1 on either makes this false. For
	/// example, min 5, max 20 and level 10 gives true. It needs a current user.
	/// </summary>
	public bool UserMeetsLevelRequirements ()
	{
		int playerLevel = BlitzHelper.currentUser.GetLevel();
		return minPlayerLevel > 0 && playerLevel >= minPlayerLevel && 
			maxPlayerLevel > 0 && playerLevel <= maxPlayerLevel;
	}

    /// <summary>
    /// The pre-phase and post-phase texts are the localized fields. PostRuntimeFill sets them only
    /// when showsHudBadge is 1, so otherwise they are null. Future and Ended return null.
    /// </summary>
    public string iconText
    {
        get
        {
            switch(state)
            {
                case ScheduleState.PrePhase: 
                {
                    return localizedHudBefore;
                }
                    
                case ScheduleState.MainPhase: 
                {
                    // Replaces the {timeRemaining} placeholder with the main-phase time left,
                    // truncated to whole seconds.
                    return hudDuring != null ? hudDuring.Replace("{timeRemaining}", TimeStringConverter.SecToString((int)timeRemaining.TotalSeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters)) : null;
                }

                case ScheduleState.PostPhase: 
                {
                    return localizedHudAfter;
                }
            }
            return null;
        }
    }

	public int StoryId
	{
		get 
		{ 
			switch (state) {
			
			case ScheduleState.PrePhase: 
				return prePhaseStoryId;
			case ScheduleState.MainPhase: 
				return storyId;
			case ScheduleState.PostPhase: 
				return postPhaseStoryId;
			// Future and Ended fall back to the main story id.
			default:
				return storyId;
			
			}
		}
	}

	public string DescSuffix
	{
		get 
		{ 
			switch (state) {
			
			case ScheduleState.PrePhase: 
				return "_Pre";
			case ScheduleState.MainPhase: 
				return string.Empty;
			case ScheduleState.PostPhase: 
				return "_Post";
			default:
				return string.Empty;
			
			}
		}
	}

    public override void PostRuntimeFill()
    {
        // Only badge-showing schedules get localized hud texts; hudDuring is used unlocalized in
        // iconText.
        if(showsHudBadge == 1)
        {
            localizedHudBefore = LocUtil.Localize(hudBefore);
            localizedHudAfter = LocUtil.Localize(hudAfter);
        }
    }
}
