using ServerObjects;

/// <summary>
/// What the arena's and the tournament's answers change on the player (Apply): the trophies and the
/// day's kills of pvpGetBrawl and pvpEndMatch answers (the latter also outdates the cached brawl,
/// which is fetched anew for the match's ranks), and the tournament's state (TournamentEvent.currentState)
/// of any answer that carries it.
/// </summary>
public partial class ServerManager
{
	private static void ApplyPvp(ServerObj_Response response, string source)
	{
		LocalUser user = BlitzHelper.currentUser;
		if (source == "pvpGetBrawl" || source == "pvpEndMatch")
		{
			user.pvpTrophies = response.numTrophies;
			user.pvpDailyKills = response.pvpDayKills;
		}
		if (source == "pvpEndMatch")
		{
			Singleton<BrawlManager>.Instance.GetBrawl(null, null, true);
		}
		if (response.tournamentEvent != null)
		{
			TournamentEvent.currentState = response.tournamentEvent;
		}
	}
}
