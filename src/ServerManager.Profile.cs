using System;
using ServerObjects;

/// <summary>
/// The profile's message: a player's profile (found, stats, heroes, favourite heroes, pets), which
/// VillageManager.OpenPlayerProfile builds into a ServerObjects.PlayerProfile. Renaming and the
/// avatar are in ServerManager.Messages.cs.
/// </summary>
public partial class ServerManager
{
	public void SendMSG_getPlayerProfile(int playerID, Action<ServerObj_Response> callback)
	{
		Send("getPlayerProfile", new { playerID }, callback);
	}
}
