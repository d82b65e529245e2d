using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// An enemy of a battle: which hero record it is (enemyID, a GSCharacter id), the wave it fights
/// in, its level and rank, whether it is a boss, and its power. One row an enemy.
///
///   {"id":"101_1",
///    "battleID":101,
///    "wave":0,
///    "enemyID":"grub",
///    "level":3,
///    "rank":1,
///    "isBoss":0,
///    "power":120,
///    "statMultiplier":1}
/// </summary>
[Serializable]
public partial class GSBattleEnemy : GSStaticData<GSBattleEnemy>
{
	public int battleID;
	/// <summary>
	/// The wave, from 0.
	/// </summary>
	public int wave;
	public string enemyID;
	public int level = 1;
	public int rank = 1;
	/// <summary>
	/// 0 not a boss, 1 boss, 2 mini boss, 3 the intro's boss.
	/// </summary>
	public int isBoss;
	/// <summary>
	/// The enemy's power before statMultiplier; 0 leaves it to the hero's own power formula.
	/// </summary>
	public float power;
	public float statMultiplier = 1f;

	private static Dictionary<int, List<GSBattleEnemy>> s_ByBattleID;

	/// <summary>
	/// The battle's enemies by wave and in table order; empty for an unknown battle.
	/// </summary>
	public static List<GSBattleEnemy> ByBattleID(int battleID)
	{
		if (s_ByBattleID == null)
		{
			s_ByBattleID = data.Values.GroupBy(x => x.battleID).ToDictionary(x => x.Key, x => x.OrderBy(y => y.wave).ToList());
		}
		List<GSBattleEnemy> enemies;
		return s_ByBattleID.TryGetValue(battleID, out enemies) ? new List<GSBattleEnemy>(enemies) : new List<GSBattleEnemy>();
	}

	protected override void OnClearStaticCache()
	{
		s_ByBattleID = null;
	}
}
