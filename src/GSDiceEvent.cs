/*
 * Defines dice event data whose items are looked up by its id, plus DiceEvent, a schedulable copy
 * of that data with a schedule attached. DiceEvent always reports its badge as visible, and its
 * other notification hooks do nothing.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using System;

[Serializable]
public class GSDiceEvent : GSEvent<GSDiceEvent>
{
	/// <summary>
	/// The item list is looked up on every access rather than stored, and it is excluded from JSON
	/// so that the round trip in FromStatic skips it.
	/// </summary>
	[JsonIgnore] public List<GSDiceEventItem> items { get { return GSDiceEventItem.ByDiceEventID(id); } }
};

// ================================================================================================
public class DiceEvent : GSDiceEvent, ISchedulable
{
	//................................................................................
	public GSSchedule schedule { get; set; }

	//................................................................................
	public static DiceEvent FromStatic(string id, GSSchedule schedule)
	{
		var temp = GSStaticData<GSDiceEvent>.ByID(id);
		var json = JsonConvert.SerializeObject(temp);
		// The serialize and deserialize pass turns the static GSDiceEvent row into a DiceEvent
		// instance that can carry a schedule.
		var diceEvent = JsonConvert.DeserializeObject<DiceEvent>(json);
		
		diceEvent.schedule = schedule;
		
		return diceEvent;
	}
	
	//................................................................................
	public static DiceEvent currentEvent
	{
		get
		{
			// Returns whichever DiceEvent GSSchedule reports as being in its main phase.
			return GSSchedule.GetPhase<DiceEvent>(ScheduleState.MainPhase);
		}
	}

	//................................................................................
	public void BadgeClicked() { }
	/// <summary>
	/// Unlike CharacterEvent, the badge is always shown.
	/// </summary>
	public bool BadgeVisible() { return true; }
	public void UpdateNotifications() { }
	public void CreatePhaseMessage() { }
	public void MarkSeen() { }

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
