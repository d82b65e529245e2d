/// <summary>
/// The server's daily hero piece offer, as a login answer carries it (ServerObj_Response.dailyHeroPieces).
/// </summary>
public class DailyHeroPiece
{
}
