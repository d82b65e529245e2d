using System.Collections.Generic;

/// <summary>
/// The units made from enemy rows, kept apart from GSBattleEnemy.cs because Character compiles only
/// with the battle layer; the table itself does not wait for it.
/// </summary>
public partial class GSBattleEnemy
{
	/// <summary>
	/// The battle's enemies as units, by wave (from 0, in order); empty for an unknown battle.
	/// </summary>
	public static Dictionary<int, List<Character>> GetBattleEnemies(int battleID)
	{
		SortedDictionary<int, List<Character>> waves = new SortedDictionary<int, List<Character>>();
		foreach (GSBattleEnemy enemy in ByBattleID(battleID))
		{
			Character character = enemy.CreateCharacter();
			if (character == null)
			{
				continue;
			}
			if (!waves.ContainsKey(enemy.wave))
			{
				waves.Add(enemy.wave, new List<Character>());
			}
			waves[enemy.wave].Add(character);
		}
		return new Dictionary<int, List<Character>>(waves);
	}

	/// <summary>
	/// The unit of one enemy row (a battle's bonus ally is one too); null for an unknown row or hero.
	/// </summary>
	public static Character CreateCharacter(string battleEnemyID)
	{
		GSBattleEnemy enemy = ByID(battleEnemyID);
		if (enemy == null)
		{
			UnityEngine.Debug.LogError("GSBattleEnemy.CreateCharacter: no enemy \"" + battleEnemyID + "\".");
			return null;
		}
		return enemy.CreateCharacter();
	}

	private Character CreateCharacter()
	{
		GSCharacter hero = GSStaticData<GSCharacter>.ByID(enemyID);
		if (hero == null)
		{
			UnityEngine.Debug.LogError("GSBattleEnemy: enemy \"" + id + "\" names no hero \"" + enemyID + "\".");
			return null;
		}
		Character character = Character.FromCharacter(hero, GSLevelExperience.total(level, hero.rarity), rank, -1, null, -1f, BossType(), wave);
		character.battleEnemyID = id;
		character.powerOverride = power;
		character.multiplier = statMultiplier;
		return character;
	}

	private BattleInitChar.BossType BossType()
	{
		switch (isBoss)
		{
			case 1: return BattleInitChar.BossType.Boss;
			case 2: return BattleInitChar.BossType.MiniBoss;
			case 3: return BattleInitChar.BossType.IntroBoss;
		}
		return BattleInitChar.BossType.NotBoss;
	}
}
