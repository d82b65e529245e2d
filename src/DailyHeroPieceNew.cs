/// <summary>
/// A battle's daily hero piece reward: the battle (bID) and the timestamp when it comes back
/// (resetTS), as the server sends them in LocalUser.dailyHeroPiecesNew.
/// </summary>
public class DailyHeroPieceNew
{
	public int bID;
	public int resetTS;
}
