using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class GSChatMessages : GSStaticData<GSChatMessages> 
{ 
	static private Dictionary<ChatType, Dictionary<string, GSChatMessages>> s_ByChatTypeId = new Dictionary<ChatType, Dictionary<string, GSChatMessages>>();

	/// <summary>
	/// Feed lines that the client posts itself by kind (the raid event's boost,
	/// GSRaidEvent.CreatePhaseMessage): the ChatType of that kind, whose row gives its look.
	/// </summary>
	public enum MessageType
	{
		RaidEventBoostLost = ChatType.raidEventBoostLost,
	}

	public ChatType type;
	public string bodyLoc;
	public string headerLoc;
	public string subLoc;
	public string tickerLoc; // Localization string for ticker.
	public bool inTicker; // Display in ticker?
	public string headerColor; // Header colors.
	public string insideColor;
	public string outlineColor;
	public string gradientColor;
	public bool rank; // Display rank instead of avatar?
	public string image; // Image to use.
	public bool collapse; // Collapsable?
	public bool maxCollapsed; // Start maximized?
	public bool alert; // Use alert text (server down message, for example), instead of regular chat message format.
	public int priority; // Lower number sticks around longer.
	public string prefab; // Alternative prefab (not sure what this does yet)
	public VillageManager.MenuType buttonPopup;   // stat used to determine the button action on a message

	//return us one specific chat type
	//if we dont specify an id it will just grab the first one
	public static GSChatMessages ByChatTypeId(ChatType chatType, string id = null) 
	{
		if(data != null) 
		{
			// Built once from data; a duplicate id within one chat type would throw on Add.
			if (s_ByChatTypeId.Count <= 0)
			{
				//we need to build our internal dictionary
				foreach(GSChatMessages temp in data.Values) 
				{
					if (s_ByChatTypeId.ContainsKey(temp.type))
					{
						s_ByChatTypeId[temp.type].Add(temp.id, temp);
					}
					else
					{
						s_ByChatTypeId.Add(temp.type, new Dictionary<string, GSChatMessages>());
						s_ByChatTypeId[temp.type].Add(temp.id, temp);
					}
				}
			}

			if( s_ByChatTypeId.ContainsKey(chatType) )
			{
				//it was not specified so just get the first one!
				if (string.IsNullOrEmpty(id))
				{
					// Without an id, the first entry in dictionary enumeration order is returned,
					// which is not guaranteed to be stable.
					foreach (GSChatMessages message in s_ByChatTypeId[chatType].Values)
					{
						return message;
					}
				}
				else if (s_ByChatTypeId[chatType].ContainsKey(id))
				{	//look up using the id
					return s_ByChatTypeId[chatType][id];
				}
			}
			// Also logged when the type exists but the given id is not in it.
			Debug.LogError("chat type "+chatType+" was not found!");
		}
		return null;
	}

	/// <summary>
	/// Unlike the sibling classes, base.OnClearStaticCache is not called here.
	/// </summary>
	protected override void OnClearStaticCache() { s_ByChatTypeId.Clear(); }
}
