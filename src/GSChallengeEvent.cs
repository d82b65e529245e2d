using System;
using Newtonsoft.Json;

/// <summary>
/// A challenge event: a ladder of checkpoint battles (GSChallengeEventBattle rows naming this id),
/// each won once for its reward. Its schedule is a GSSchedule row of event_type ChallengeEvent.
///
///   {"id":"ch1",
///    "title":"Data_GSChallengeEvent_title_ch1",
///    "usesLeaderboard":false,
///    "allBattlesCompleteLoc":"Data_GSChallengeEvent_allBattlesComplete_ch1",
///    "useOnlyProperty":""}
/// </summary>
[Serializable]
public class GSChallengeEvent : GSEvent<GSChallengeEvent>
{
	public bool usesLeaderboard;
	public string allBattlesCompleteLoc;
	/// <summary>
	/// A hero property the hero picker restricts the team to; empty for any hero.
	/// </summary>
	public string useOnlyProperty;

	[JsonIgnore]
	public string allBattlesCompleteMessage
	{
		get { return LocUtil.Localize(allBattlesCompleteLoc); }
	}
}
