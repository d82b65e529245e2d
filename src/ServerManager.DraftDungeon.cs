using System;
using ServerObjects;

/// <summary>
/// The draft dungeon's messages, which only DraftDungeonManager sends (wire form at the top of
/// ServerManager.cs). Each answer carries the dungeon as the server then holds it (dungeonInfo); the
/// reward claims add what they gave (cur, curAdded, itemsAdded).
/// </summary>
public partial class ServerManager
{
	public void SendMSG_dungeonGetInfo(Action<ServerObj_Response> callback)
	{
		Send("dungeonGetInfo", null, callback);
	}

	public void SendMSG_dungeonStartBattle(Action<ServerObj_Response> callback)
	{
		Send("dungeonStartBattle", null, callback);
	}

	public void SendMSG_dungeonDraftUnit(int unitID, Action<ServerObj_Response> callback)
	{
		Send("dungeonDraftUnit", new { unitID }, callback);
	}

	public void SendMSG_dungeonDiscardUnit(int unitID, Action<ServerObj_Response> callback)
	{
		Send("dungeonDiscardUnit", new { unitID }, callback);
	}

	/// <summary>
	/// units: the heroes of the battle as it left them (health share, fallen, skill cooldowns).
	/// </summary>
	public void SendMSG_dungeonCompleteBattle(bool win, DungeonUnit[] units, Action<ServerObj_Response> callback)
	{
		Send("dungeonCompleteBattle", new { win, units }, callback);
	}

	public void SendMSG_dungeonFleeBattle(Action<ServerObj_Response> callback)
	{
		Send("dungeonFleeBattle", null, callback);
	}

	public void SendMSG_dungeonClaimFloorReward(Action<ServerObj_Response> callback)
	{
		Send("dungeonClaimFloorReward", null, callback);
	}

	public void SendMSG_dungeonClaimWeeklyReward(Action<ServerObj_Response> callback)
	{
		Send("dungeonClaimWeeklyReward", null, callback);
	}

	public void SendMSG_dungeonStartOver(Action<ServerObj_Response> callback)
	{
		Send("dungeonStartOver", null, callback);
	}

	public void SendMSG_dungeonSetEndTime(int secs, Action<ServerObj_Response> callback)
	{
		Send("dungeonSetEndTime", new { secs }, callback);
	}
}
