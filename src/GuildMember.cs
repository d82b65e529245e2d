/// <summary>
/// A member of a guild as the guild's screens show him, made from the server's GuildMemberEntry:
/// his rank, level, avatar, what he donated to the titan, his trophies and event score, and when he
/// was last active (a DB timestamp).
/// </summary>
public class GuildMember
{
	public int PlayerID;
	public string Username;
	public GuildRank MemberRank;
	public int? Level;
	public int avatarId;
	public long lastActiveTime;
	public int guildPointsDonated;
	public int trophies;
	public int eventScore;

	public void Populate(ServerObjects.GuildMemberEntry entry)
	{
		PlayerID = entry.userID;
		Username = entry.username;
		MemberRank = Guild.GetIntToRank(entry.rank);
		Level = entry.level;
		avatarId = entry.avatarClassID;
		lastActiveTime = DBTimeHelper.GetCurrentDBTimestamp() - entry.timeSinceActive;
		guildPointsDonated = entry.guildPointsDonated;
		trophies = entry.trophies;
		eventScore = entry.eventScore;
	}
}
