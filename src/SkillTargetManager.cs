using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Who a skill may be aimed at. Enemies are the living units of the other side; allies the living
/// units of the caster's side (AlliesExclusive leaves the caster out); Any both sides. A skill that
/// revives aims at fallen allies. A taunting enemy draws every single-target skill aimed at its side.
/// </summary>
public static class SkillTargetManager
{
	public class SkillTarget
	{
		private readonly BattleCharacter m_Character;

		public SkillTarget(BattleCharacter character)
		{
			m_Character = character;
		}

		public BattleCharacter GetCharacter()
		{
			return m_Character;
		}

		public static List<BattleCharacter> ToCharacterList(List<SkillTarget> targets)
		{
			List<BattleCharacter> characters = new List<BattleCharacter>(targets.Count);
			foreach (SkillTarget target in targets)
			{
				characters.Add(target.GetCharacter());
			}
			return characters;
		}
	}

	public static List<SkillTarget> GetAllPossibleTargets(BattleCharacter caster, Skill skill)
	{
		return GetAllPossibleTargets(caster, skill, skill.staticEffects);
	}

	/// <summary>
	/// The targets of skill for the effects it would apply (a last gasp passes the effects it fires).
	/// </summary>
	public static List<SkillTarget> GetAllPossibleTargets(BattleCharacter caster, Skill skill, List<GSEffect> effects)
	{
		List<BattleCharacter> candidates = GetCandidates(caster, skill, effects);
		// A taunting enemy must be the target of a single-target skill aimed at its side.
		if (skill.numTargets == 1 && skill.targetType == SkillTargetType.Enemies)
		{
			List<BattleCharacter> taunting = candidates.Where(x => x.character.HasEffect(EffectType.Taunt)).ToList();
			if (taunting.Count > 0)
			{
				candidates = taunting;
			}
		}
		return candidates.Select(x => new SkillTarget(x)).ToList();
	}

	/// <summary>
	/// Every unit the skill could reach, taunts left aside: what an area skill hits.
	/// </summary>
	public static List<BattleCharacter> GetCandidates(BattleCharacter caster, Skill skill, List<GSEffect> effects)
	{
		List<BattleCharacter> result = new List<BattleCharacter>();
		if (caster == null || skill == null)
		{
			return result;
		}

		bool revives = effects != null && effects.Count > 0 && effects.All(x => x != null && x.isRevive);
		switch (skill.targetType)
		{
			case SkillTargetType.Caster:
				result.Add(caster);
				return result;
			case SkillTargetType.Enemies:
				result.AddRange(GetOpponents(caster));
				break;
			case SkillTargetType.Allies:
			case SkillTargetType.AlliesExclusive:
				result.AddRange(GetTeam(caster));
				break;
			case SkillTargetType.Any:
			case SkillTargetType.AnyExclusive:
				result.AddRange(GetTeam(caster));
				result.AddRange(GetOpponents(caster));
				break;
		}

		if (skill.targetType == SkillTargetType.AlliesExclusive || skill.targetType == SkillTargetType.AnyExclusive)
		{
			result.Remove(caster);
		}

		// Revives aim at the fallen; every other skill at the living.
		return result.Where(x => x != null && x.character != null && x.gameObject.activeInHierarchy && x.character.isDead == revives).ToList();
	}

	private static List<BattleCharacter> GetTeam(BattleCharacter caster)
	{
		List<BattleCharacter> team = caster.GetAllies();
		if (team == null || team.Count == 0)
		{
			return new List<BattleCharacter> { caster };
		}
		return team;
	}

	private static List<BattleCharacter> GetOpponents(BattleCharacter caster)
	{
		BattleManager manager = BattleManager.Instance();
		if (manager == null || manager.characterManager == null)
		{
			return new List<BattleCharacter>();
		}
		if (caster.isHeroTeam)
		{
			return manager.GetEnemyTeam();
		}
		return manager.GetHeroTeam();
	}
}
