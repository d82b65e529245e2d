/// <summary>
/// A message a guild member wrote in the guild chat, as the server sends it: its id in the guild's
/// feed, the writer, the text and when it was written (a DB timestamp, in seconds).
/// </summary>
public class GuildChatMessage
{
	public long id;
	public int userID;
	public string username;
	public string msg;
	public long ts;
}
