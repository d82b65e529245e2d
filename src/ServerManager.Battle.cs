using System;
using System.Collections.Generic;
using ServerObjects;

/// <summary>
/// The battle's start message (BattleStart.BattleStartAuthentication): the server agrees to the battle
/// and the units, spends the battle's stamina and answers the stamina left (stamina, staminaTimestamp).
/// The battle's end (battleOver) is in ServerManager.Messages.cs.
/// </summary>
public partial class ServerManager
{
	public void SendMSG_battleStart(int battleID, List<int> unitIDs, Action<ServerObj_Response> callback)
	{
		Send("battleStart", new { battleID, unitIDs }, callback);
	}
}
