/*
 * Wraps each guild request in its own method. Each method packs its arguments into an anonymous
 * object and passes it to Send with the message name. Send posts it, applies any state changes
 * from a successful answer, and then calls back. The anonymous object's member names come from the
 * parameter names and become the field names on the wire, so renaming a parameter changes what the
 * server receives.
 */
using System;
using ServerObjects;

/// <summary>
/// The guild's messages that only GuildManager and menu_GuildHub send (wire form at the top of
/// ServerManager.cs; the messages the game's other files send are in ServerManager.Messages.cs).
/// </summary>
public partial class ServerManager
{
	public void SendMSG_GuildCreate(string name, string description, int guildType, int language, int flag, int minPlayerLevel, int titanID, Action<ServerObj_Response> callback)
	{
		// Of these two methods, only GuildCreate carries a name. GuildEdit below takes the same
		// fields without it, so these methods never send a new name for an existing guild.
		Send("GuildCreate", new { name, description, guildType, language, flag, minPlayerLevel, titanID }, callback);
	}

	public void SendMSG_GuildEdit(string description, int guildType, int language, int flag, int minPlayerLevel, int titanID, Action<ServerObj_Response> callback)
	{
		Send("GuildEdit", new { description, guildType, language, flag, minPlayerLevel, titanID }, callback);
	}

	public void SendMSG_GuildSearch(string name, Action<ServerObj_Response> callback)
	{
		Send("GuildSearch", new { name }, callback);
	}

	public void SendMSG_GuildGetInfo(bool withMessages, bool withMembers, bool withActivityLog, bool withChests, bool withTrophies, Action<ServerObj_Response> callback)
	{
		Send("GuildGetInfo", new { withMessages, withMembers, withActivityLog, withChests, withTrophies }, callback);
	}

	public void SendMSG_GuildJoinOpen(int guildID, Action<ServerObj_Response> callback)
	{
		Send("GuildJoinOpen", new { guildID }, callback);
	}

	public void SendMSG_GuildJoinRequest(int guildID, Action<ServerObj_Response> callback)
	{
		Send("GuildJoinRequest", new { guildID }, callback);
	}

	public void SendMSG_GuildAcceptJoinRequest(long requestID, Action<ServerObj_Response> callback)
	{
		Send("GuildAcceptJoinRequest", new { requestID }, callback);
	}

	public void SendMSG_GuildRejectJoinRequest(long requestID, Action<ServerObj_Response> callback)
	{
		Send("GuildRejectJoinRequest", new { requestID }, callback);
	}

	public void SendMSG_GuildAdjustRank(int memberID, int rank, Action<ServerObj_Response> callback)
	{
		Send("GuildAdjustRank", new { memberID, rank }, callback);
	}

	public void SendMSG_GuildKickMember(int memberID, Action<ServerObj_Response> callback)
	{
		Send("GuildKickMember", new { memberID }, callback);
	}

	public void SendMSG_GuildTransferLeadership(Action<ServerObj_Response> callback)
	{
		// The data is null, so the request carries only the message name: no guild, member or
		// target is named.
		Send("GuildTransferLeadership", null, callback);
	}

	public void SendMSG_GuildLeave(Action<ServerObj_Response> callback)
	{
		Send("GuildLeave", null, callback);
	}

	public void SendMSG_GuildSendChatMessage(string message, Action<ServerObj_Response> callback)
	{
		Send("GuildSendChatMessage", new { message }, callback);
	}

	public void SendMSG_GuildGetChatMessages(long sinceID, Action<ServerObj_Response> callback)
	{
		Send("GuildGetChatMessages", new { sinceID }, callback);
	}

	/// <summary>
	/// A chest is named by the pair of titan ID and the titan exp it was reached at, not by an ID
	/// of its own.
	/// </summary>
	public void SendMSG_GuildOpenChest(int titanExp, int titanID, Action<ServerObj_Response> callback)
	{
		Send("GuildOpenChest", new { titanExp, titanID }, callback);
	}

	public void SendMSG_GuildUnlockTitan(int titanID, Action<ServerObj_Response> callback)
	{
		Send("GuildUnlockTitan", new { titanID }, callback);
	}
}
