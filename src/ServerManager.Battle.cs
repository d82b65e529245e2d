using System;
using System.Collections.Generic;
using ServerObjects;

/// <summary>
/// The battle's start message (BattleStart.BattleStartAuthentication): the server agrees to the battle
/// and the units, spends the battle's stamina and answers the stamina left (stamina, staminaTimestamp).
/// The battle's end (battleOver) is in ServerManager.Messages.cs. A quick loot (the map's SubMenu_QuickLoot)
/// takes a beaten battle's rewards for its quick loot stamina cost and answers the quick loot stamina left.
/// </summary>
public partial class ServerManager
{
	public void SendMSG_battleStart(int battleID, List<int> unitIDs, Action<ServerObj_Response> callback)
	{
		Send("battleStart", new { battleID, unitIDs }, callback);
	}

	public void SendMSG_quickLoot(int battleID, Action<ServerObj_Response> callback)
	{
		Send("quickLoot", new { battleID }, callback);
	}
}
