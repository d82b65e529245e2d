/// <summary>
/// The kinds of line in the guild's feed (GuildManager's chat stack): the players' messages (the
/// player's own and the others'), the developers' messages, join requests, the activities the
/// server logs, an event's phase line (a schedule row's phase chat, GSRaidEvent) and the raid's boost
/// line (GSRaidEvent posts it with GSChatMessages.MessageType.RaidEventBoostLost). GSChatMessages
/// rows name their kind in their "type" field, and each kind has its look there (the chat object
/// prefab, colours, texts).
/// </summary>
public enum ChatType
{
	messageOwn,
	messageOther,
	devMessage,
	joinRequested,
	memberJoined,
	memberPromoted,
	memberDemoted,
	memberKicked,
	titanUnlocked,
	titanLevelUp,
	eventPhase,
	raidEventBoostLost = 100,
}
