using System;

/// <summary>
/// A checkpoint battle of a challenge event: the battle (a BattleDB id), its place in the event, the
/// item it rewards, and an enemy row (GSBattleEnemy id) that joins the player's team as an ally.
///
///   {"id":"1",
///    "challengeEventID":"1",
///    "battleIndex":1,
///    "floor":1,
///    "battleID":101,
///    "rewardItemID":110086,
///    "bonusAllyID":""}
/// </summary>
[Serializable]
public class GSChallengeEventBattle : GSStaticData<GSChallengeEventBattle>
{
	public string challengeEventID;
	/// <summary>
	/// The battle's number in its event, from 1.
	/// </summary>
	public int battleIndex;
	/// <summary>
	/// The ladder's floor the battle stands on; the menu shows one floor's battles at a time.
	/// </summary>
	public int floor;
	public int battleID;
	public int rewardItemID;
	public string bonusAllyID;
}
