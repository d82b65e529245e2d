/// <summary>
/// A unit as a battle's set-up lists it. Its boss kind scales its health (Character.bossMultiplier)
/// and decides whether it gets a boss intro.
/// </summary>
public class BattleInitChar
{
	/// <summary>
	/// The numbers are those the battle tables store (GSBattleEnemy.isBoss, BattleDB).
	/// </summary>
	public enum BossType
	{
		NotBoss = 0,
		Boss = 1,
		MiniBoss = 2,
		IntroBoss = 3,
	}
}
