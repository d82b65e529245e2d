using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// A store event: a timed offer in the store (its schedule is a GSSchedule row of event_type
/// StoreEvent whose scheduleItemID is this row's id). storeItemID is the store item that the event
/// features; items are the store items it sells while it runs.
///
///   {"id":"1",
///    "title":"Data_GSStoreEvent_title_1",
///    "storeItemID":3,
///    "items":[{"storeItemID":3},{"storeItemID":4}]}
/// </summary>
[Serializable]
public class GSStoreEvent : GSEvent<GSStoreEvent>
{
	[Serializable]
	public class Item
	{
		public int storeItemID;
	}

	public int storeItemID;
	public List<Item> items = new List<Item>();

	/// <summary>
	/// The store events whose schedule takes in the current date.
	/// </summary>
	public static List<StoreEvent> GetSchedulablesForCurrentDate()
	{
		return GSSchedule.GetSchedulablesForCurrentDate<StoreEvent>();
	}
}
