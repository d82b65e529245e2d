/// <summary>
/// The raid event of a raid battle, kept apart from BattleInitData.cs because the event classes
/// compile only with the event layer; the rest of the battle set-up does not wait for them.
/// </summary>
public static partial class BattleInitData
{
	public static RaidEvent raidEvent;
	public static string eventID;

	static partial void ResetEvent()
	{
		raidEvent = null;
		eventID = null;
	}
}
