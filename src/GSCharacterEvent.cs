/*
 * Converts hero-state values to and from JSON text, and works out which HeroState a character
 * shows. GSCharacterEvent holds a pre, main and post state for each character. CharacterState
 * tries four sources in order: the character's own CharacterEvent schedule, then a parent schedule
 * named by its linking id, then whether the hero is won from a gacha box in today's store events,
 * and finally its post state. Lookups by class id, parent schedule and gacha heroes are cached in
 * static fields that are filled on first use. CharacterEvent is a schedulable copy of a static
 * row, and it takes its state from the phase of its own schedule.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using System;

// HeroState types.
// (declared in HeroState.cs, which has every value this file uses)

// ================================================================================================
public class HeroStateConverter : JsonConverter
{	//................................................................................
	/// <summary>
	/// Matches only the exact HeroState type, so it applies where the attributes below name it.
	/// </summary>
	public override bool CanConvert(Type objectType)
	{	return objectType == typeof(HeroState);
	}
	
	//................................................................................
	public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{	try
		{	return Enum.Parse(typeof(HeroState), reader.Value.ToString());
		}
		catch
		{	Debug.LogWarningFormat("Unable to convert HeroState {0} while deserializing GSCharacterEvent", reader.Value);
			// Enum.Parse accepts a name or a numeric string. Any failure, such as an unknown name,
			// an empty string or a null token value, logs a warning and yields Invalid rather than
			// aborting deserialization of the whole row.
			return HeroState.Invalid;
		}
	}
	
	//................................................................................
	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{	try
		{	HeroState enumValue = (HeroState)value;
			// Writes the enum name. A value that is not a HeroState writes an empty string, and
			// ReadJson later reads that back as Invalid.
			writer.WriteValue(enumValue.ToString());
		}
		catch
		{	writer.WriteValue(string.Empty);
		}
	}
}

// ================================================================================================
[System.Serializable]
public class GSCharacterEvent : GSEvent<GSCharacterEvent>
{
	/// <summary>
	/// The event id is appended to this prefix, so each event gets its own seen flag in
	/// PlayerPrefs.
	/// </summary>
	[JsonIgnore] static private string s_StaticID = "GSCharacterStatus_PlayerPrefs_Status_ID_";
	/// <summary>
	/// Maps a class id to the first event found for that class. It is built in one pass while it is
	/// empty.
	/// </summary>
	static private Dictionary<int, GSCharacterEvent> s_ByClassId = new Dictionary<int, GSCharacterEvent>();
	/// <summary>
	/// Maps a linking id to the schedule whose id equals it. It is filled one linking id at a time,
	/// as CharacterState needs them.
	/// </summary>
	static private Dictionary<string, GSSchedule> s_ParentEvents = new Dictionary<string, GSSchedule>();
	/// <summary>
	/// Holds the class ids of heroes won from gacha boxes. It stays null until first needed and is
	/// not rebuilt afterwards, so it reflects the store events current at that first build.
	/// </summary>
	static private List<int> s_GachaHeros;

	//................................................................................
	[JsonProperty("linkingId")] private string m_LinkingID		= string.Empty;
	[JsonProperty("characterID")] private string m_CharacterID	= string.Empty;
	/// <summary>
	/// These defaults apply when a row omits the state fields.
	/// </summary>
	[JsonProperty("preState")]	[JsonConverter(typeof(HeroStateConverter))] public HeroState m_PreState		= HeroState.ComingSoon;
	[JsonProperty("mainState")]	[JsonConverter(typeof(HeroStateConverter))] public HeroState m_MainState	= HeroState.LimitedTime;
	[JsonProperty("postState")]	[JsonConverter(typeof(HeroStateConverter))] public HeroState m_PostState	= HeroState.Locked;

	//................................................................................
	[JsonIgnore] public string CharacterID { get { return m_CharacterID; } }
	/// <summary>
	/// Returns 0 when the character id does not resolve to a GSCharacter.
	/// </summary>
	[JsonIgnore] public int ClassID
	{
		get
		{
			var charStat = GSCharacter.ByID(CharacterID);
			return (charStat != null) ? charStat.classID : 0;
		}
	}

	//................................................................................
	public static GSCharacterEvent ByClassId(int charactedId)
	{
		var structDataItem = data;
		if (structDataItem != null)
		{
			// If no event resolves to a character, the map stays empty and this scan repeats on
			// every call. When two events share a class id, the first one enumerated wins.
			if (s_ByClassId.Count <= 0)
				foreach (var cevent in structDataItem.Values)
				{
					var character = GSCharacter.ByID(cevent.m_CharacterID);
					if (character != null && !s_ByClassId.ContainsKey(character.classID)) s_ByClassId.Add(character.classID, cevent);
				}

			// Returns null for an unknown class id, and also when data is not loaded.
			if (s_ByClassId.ContainsKey(charactedId)) return s_ByClassId[charactedId];
		}
		return null;
	}

	//................................................................................
	public static HeroState CharacterState(int id)
	{
		// Starts from None, and each later step runs only if the state is still None. A class id
		// with no event returns None.
		var characterEvent = GSCharacterEvent.ByClassId(id);
		HeroState returnVal = HeroState.None;
		if (characterEvent != null)
		{
			if (string.IsNullOrEmpty(characterEvent.m_LinkingID))
			{
				// The character has no linking id, so its state is driven by its own schedule.
				var currentCharacterEvent = GSSchedule.GetSchedulableByItem<CharacterEvent>(characterEvent.id);
				if (null != currentCharacterEvent) returnVal = currentCharacterEvent.CurrentState;
			}
			// This is reached both when the character's own schedule gave no state and whenever a
			// linking id is set.
			if (HeroState.None == returnVal)
			{
				// Only a schedule whose own id equals the linking id is cached. If none matches,
				// nothing is stored and the search repeats on the next call.
				if (!s_ParentEvents.ContainsKey(characterEvent.m_LinkingID))
				{
					var schedulesWithTheseLinkIDs = GSSchedule.ByLinkID(characterEvent.m_LinkingID);
					for (int i = 0; i < schedulesWithTheseLinkIDs.Count; ++i)
						if (Core.Str.Equals(schedulesWithTheseLinkIDs[i].schedule.id, characterEvent.m_LinkingID))
						{
							s_ParentEvents.Add(characterEvent.m_LinkingID, schedulesWithTheseLinkIDs[i].schedule);
							break;
						}
				}
				if (s_ParentEvents.ContainsKey(characterEvent.m_LinkingID))
				{
					var parentEvent = s_ParentEvents[characterEvent.m_LinkingID];
					// Future and PrePhase map to the pre state, MainPhase to the main state, and
					// PostPhase and Ended to the post state. Any other state leaves None, so the
					// gacha check runs.
					switch (parentEvent.state)
					{
						case ScheduleState.Future:
						case ScheduleState.PrePhase:
							returnVal = characterEvent.m_PreState;
							break;
						case ScheduleState.MainPhase:
							returnVal = characterEvent.m_MainState;
							break;
						case ScheduleState.PostPhase:
						case ScheduleState.Ended:
							returnVal = characterEvent.m_PostState;
							break;
					}
				}
			}//end if (HeroState.None == returnVal)
			if (HeroState.None == returnVal)
			{
				if (null == s_GachaHeros)
				{
					s_GachaHeros = new List<int>();
					var tempStoreEvents = GSStoreEvent.GetSchedulablesForCurrentDate();
					var tempGachas = new List<GSGachaBox>(tempStoreEvents.Count);
					// Find all of the GSGachaBoxes, sorting them by tabSortOrder.
					for (int i = 0; i < tempStoreEvents.Count; ++i)
						for (int j = 0; j < tempStoreEvents[i].items.Count; ++j)
							if (GSGachaBox.IsGachaBox(tempStoreEvents[i].items[j].storeItemID))
							{
								var newItem = GSGachaBox.ByStoreItemID(tempStoreEvents[i].items[j].storeItemID);
								int insertIndex;
								// This is an insertion sort on tabSortOrder, and ties go after
								// existing entries. For example, inserting 2 into [1,3] stops at
								// index 1, giving [1,2,3], while inserting 3 goes to the end.
								for (insertIndex = 0; insertIndex < tempGachas.Count; ++insertIndex)
								{
									if (newItem.tabSortOrder < tempGachas[insertIndex].tabSortOrder) break;
								}
								tempGachas.Insert(insertIndex, newItem);
							}
					for (int i = 0; i < tempGachas.Count; ++i)
					{
						var gachaItems = GSGachaList.ByGachaBoxID(tempGachas[i].id);
						for (int j = 0; j < gachaItems.Count; ++j)
						{
							var flyballs = DB.CraftingDB.FlattenItemQC(gachaItems[j].ItemID);
							GSItem item = DB.ItemDB.GetItem(gachaItems[j].ItemID);
							int quantity = 1;
							// A crafting item that flattens to exactly one result is treated as
							// that result item.
							if (flyballs.Count == 1)
							{
								item = flyballs[0].item;
								quantity = flyballs[0].minQuantity;
							}
							if (item.category == (int)BattleInventoryItem.Category.Hero)
							{
								var itemAttributes = DB.ItemDB.GetItemAttributes(item.ID);
								// Only the first attribute is read; its val1 is looked up as a
								// class id.
								var character = (itemAttributes.Count != 0) ? GSCharacter.ByClassID(itemAttributes[0].val1) : null;
								if (character != null && !s_GachaHeros.Contains(character.classID)) s_GachaHeros.Add(character.classID);
							}
						}
					}
				}//end if (null == s_GachaHeroes)
				// A hero obtainable from a current gacha box shows its main state.
				if (s_GachaHeros.Contains(characterEvent.ClassID)) returnVal = characterEvent.m_MainState;
			}
			// When no source yields a state, the character falls back to its post state.
			if (HeroState.None == returnVal) returnVal = characterEvent.m_PostState;
		}
		return returnVal;
	}

	// ================================================================================================
	public static bool HasPlayerSeenThisStatus(string id)
	{
		// A missing key reads as 0, and any nonzero value counts as seen.
		if (PlayerPrefs.GetInt(s_StaticID + id, 0) != 0)
			return true;

		return false;
	}

	// ================================================================================================
	public static void PlayerHasSeenStatus(string id)
	{
		PlayerPrefs.SetInt(s_StaticID + id, 1);
	}
}

// ================================================================================================
public class CharacterEvent : GSCharacterEvent, ISchedulable
{
	//................................................................................
	public GSSchedule schedule { get; set; }

	//................................................................................
	public static CharacterEvent currentEvent { get { return GSSchedule.GetPhase<CharacterEvent>(ScheduleState.MainPhase); } }
	
	//........................................
	public static CharacterEvent FromStatic(string id, GSSchedule schedule)
	{
		// The JSON round trip builds a separate CharacterEvent from the static row's fields,
		// private JsonProperty fields included. The HeroStateConverter applies in both directions.
		var temp = GSStaticData<GSCharacterEvent>.ByID(id);
		var json = JsonConvert.SerializeObject(temp);
		var characterEvent = JsonConvert.DeserializeObject<CharacterEvent>(json);

		// Must be set before CurrentState is read, because CurrentState reads schedule.state.
		characterEvent.schedule = schedule;

		// Add a notification if they are a new hero, or if they are a limited time hero and have never seen them before.
		if(characterEvent.CurrentState == HeroState.New || characterEvent.CurrentState == HeroState.LimitedTime)
		if(!HasPlayerSeenThisStatus(temp.id))
		{
			// This only raises the alert. The seen flag is set elsewhere, through
			// PlayerHasSeenStatus.
			AlertManager.Notify(SubMenu_NewHeroes.s_STATICNOTIFICATIONINT, AlertManager.AlertType.New, AlertManager.AlertCategory.Hero);
		}

		return characterEvent;
	}

	//................................................................................
	public bool SeenToday
	{
		get
		{
			// This is a rolling 86400-second window, not a calendar day. For example, marked at
			// 1000 and checked at 50000 gives 49000 < 86400, so it returns true. A missing key
			// reads as 0.
			int lastSeenDT = BlitzPlayerPrefs.GetInt("CharacterEventSeen"+id, 0);
			return (DBTimeHelper.GetCurrentDBTimestamp() - lastSeenDT < 86400L);
		}
	}

	//................................................................................
	public void MarkSeen()
	{
		// The timestamp is stored truncated to int, under a key that differs from the s_StaticID
		// flag.
		BlitzPlayerPrefs.SetInt("CharacterEventSeen"+id, (int)DBTimeHelper.GetCurrentDBTimestamp());
	}

	//................................................................................
	public void BadgeClicked() { }
	/// <summary>
	/// The badge is never shown for character events.
	/// </summary>
	public bool BadgeVisible() { return false; }
	public void UpdateNotifications() { }
	public void CreatePhaseMessage() { }

	//................................................................................
	public HeroState CurrentState
	{
		get
		{
			// Locked is returned for any schedule state not listed below.
			var retVal = HeroState.Locked;
			switch (this.schedule.state)
			{
				case ScheduleState.Future:
				case ScheduleState.PrePhase:
					retVal = m_PreState;
					break;
				case ScheduleState.MainPhase:
					retVal = m_MainState;
					break;
				case ScheduleState.PostPhase:
				case ScheduleState.Ended:
					retVal = m_PostState;
					break;
			}
			return retVal;
		}
	}

	//................................................................................
	// Just explicitly implement our interface's properties, and redirect to the ones they're currently using:
	//
	string ISchedulable.Title					{ get { return Title; } }
	string ISchedulable.Desc 					{ get { return Desc; } }
	string ISchedulable.ActionButtonImage 		{ get { return ActionButtonImage; } }
	string ISchedulable.InfoTooltipID 			{ get { return InfoTooltipID; } }
	string ISchedulable.RulesTitleText			{ get { return RulesTitleText; } }
	string ISchedulable.RulesTooltipHeaderText	{ get { return RulesTooltipHeaderText; } }
	string ISchedulable.RulesTooltipInfoText	{ get { return RulesTooltipInfoText; } }
}
