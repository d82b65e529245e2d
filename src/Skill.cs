using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A skill as a unit carries it in battle: the GSSkill row copied for one owner, with its cooldown,
/// silence and lock counters, and the effects it spawns on a target.
/// </summary>
public class Skill : GSSkill
{
	/// <summary>
	/// FromStaticSkill's sameRaceRequired when the row's own value applies.
	/// </summary>
	public const int ROW_SAME_RACE_REQUIRED = int.MinValue;

	[JsonIgnore]
	public Character character;

	[JsonIgnore]
	public int currentCooldown;

	[JsonIgnore]
	public int silenceDurationRemaining;

	[JsonIgnore]
	public int lockDurationRemaining;

	/// <summary>
	/// Set on the skill a ChargeUp effect fires once charged, and on the one a Counter effect answers
	/// with.
	/// </summary>
	[JsonIgnore]
	public bool isChargeUpHit;

	[JsonIgnore]
	public bool isCounter;

	/// <summary>
	/// The effects of the last SpawnEffects and SpawnCasterEffects calls.
	/// </summary>
	[JsonIgnore]
	public List<Effect> spawnedEffects = new List<Effect>();

	[JsonIgnore]
	public List<Effect> spawnedCasterEffects = new List<Effect>();

	[JsonIgnore]
	private List<Skill> _sequence;

	/// <summary>
	/// sameRaceRequired: how many living allies of the owner's race the skill needs to be enabled;
	/// left out, the row's value. Skills that come from outside the team (weather, guild titan and
	/// raid boosts) pass -1: they need none.
	/// </summary>
	public static Skill FromStaticSkill(GSSkill staticSkill, Character character, int sameRaceRequired = ROW_SAME_RACE_REQUIRED)
	{
		if (staticSkill == null)
		{
			Debug.LogError("Skill.FromStaticSkill: Null static skill" + (character != null ? " on character with id \"" + character.id + "\"." : "."));
			return null;
		}

		// A JSON round trip copies the row's fields, so the skill owns its own copy, as
		// Character.FromCharacter does for heroes.
		Skill skill = JsonConvert.DeserializeObject<Skill>(JsonConvert.SerializeObject(staticSkill));
		skill.id = staticSkill.id;
		skill.character = character;
		if (sameRaceRequired != ROW_SAME_RACE_REQUIRED)
		{
			skill.sameRaceRequired = Mathf.Max(0, sameRaceRequired);
		}
		return skill;
	}

	[JsonIgnore]
	public bool isFriendshipSkill
	{
		get
		{
			if (character == null)
			{
				return false;
			}
			GSSkill friendship = character.rawFriendshipSkill;
			return friendship != null && friendship.skillID == skillID;
		}
	}

	/// <summary>
	/// A skill that needs allies of its owner's race is off while too few of them are alive.
	/// </summary>
	[JsonIgnore]
	public bool isEnabled
	{
		get
		{
			if (sameRaceRequired <= 0 || character == null || character.battleCharacter == null)
			{
				return true;
			}
			return character.battleCharacter.GetSameRaceCount() >= sameRaceRequired;
		}
	}

	/// <summary>
	/// This skill, then the skills its sequenceID chain names, each used in turn by one action.
	/// </summary>
	[JsonIgnore]
	public List<Skill> sequence
	{
		get
		{
			if (_sequence == null)
			{
				_sequence = new List<Skill> { this };
				GSSkill next = sequenceStaticSkill;
				while (next != null && !_sequence.Exists(x => x.id == next.id))
				{
					Skill skill = FromStaticSkill(next, character);
					skill.isChargeUpHit = isChargeUpHit;
					skill.isCounter = isCounter;
					_sequence.Add(skill);
					next = next.sequenceStaticSkill;
				}
			}
			return _sequence;
		}
	}

	public bool IsOnCooldown()
	{
		return currentCooldown > 0;
	}

	public bool IsSilenced()
	{
		return silenceDurationRemaining > 0;
	}

	public bool IsLocked()
	{
		return lockDurationRemaining > 0;
	}

	public bool IsUseable()
	{
		return !IsOnCooldown() && !IsSilenced() && !IsLocked() && isEnabled;
	}

	/// <summary>
	/// The effects this skill puts on one target: each of its effects (with its fraction) followed by
	/// the effects of its sequence, in the order they are applied.
	/// </summary>
	public List<Effect> SpawnEffects(BattleCharacter caster, BattleCharacter target)
	{
		List<Effect> effects = new List<Effect>();
		string[] ids = { effect1, effect2, effect3 };
		float[] fractions = { fraction1, fraction2, fraction3 };
		for (int i = 0; i < ids.Length; i++)
		{
			if (Core.Str.IsEmpty(ids[i]))
			{
				continue;
			}
			AddSpawned(effects, GSStaticData<GSEffect>.ByID(ids[i]), fractions[i], caster, target);
		}
		spawnedEffects = effects;
		return effects;
	}

	/// <summary>
	/// The effects this skill puts on its caster, once an action, whatever the number of targets.
	/// </summary>
	public List<Effect> SpawnCasterEffects(BattleCharacter caster, BattleCharacter target)
	{
		List<Effect> effects = new List<Effect>();
		if (!Core.Str.IsEmpty(casterEffect1))
		{
			AddSpawned(effects, staticCasterEffect, casterFraction1, caster, target);
		}
		spawnedCasterEffects = effects;
		return effects;
	}

	private void AddSpawned(List<Effect> effects, GSEffect staticEffect, float fraction, BattleCharacter caster, BattleCharacter target)
	{
		// A fraction left at 0 in the table means the whole effect.
		Effect effect = Effect.FromStaticEffect(staticEffect, this, caster, target, fraction > 0f ? fraction : 1f);
		if (effect == null)
		{
			return;
		}
		effect.isPassive = isPassive;
		foreach (Effect link in effect.sequence)
		{
			link.isPassive = isPassive;
			effects.Add(link);
		}
	}

	/// <summary>
	/// Previews on the characters (whose previews the battle UI has started) what using the skill on
	/// target would do: each effect's own preview, as the action would apply them.
	/// </summary>
	public void PreviewSkill(List<BattleCharacter> affectedCharacters, BattleCharacter target)
	{
		BattleCharacter caster = character != null ? character.battleCharacter : null;
		if (caster == null || target == null)
		{
			return;
		}
		foreach (Effect effect in SpawnCasterEffects(caster, target))
		{
			effect.PreviewEffect(affectedCharacters, target);
		}
		foreach (BattleCharacter hitTarget in SkillManager.GetSkillHitTargets(this, caster, target))
		{
			foreach (Effect effect in SpawnEffects(caster, hitTarget))
			{
				if (effect.applyTo != null)
				{
					effect.PreviewEffect(affectedCharacters, target);
				}
			}
		}
	}

	public GSTooltip GenerateTooltip()
	{
		GSTooltip tooltip = new GSTooltip();
		tooltip.id = id;
		tooltip.image = img;
		tooltip.localizedHeaderText = localizedDisplayName;
		tooltip.localizedInfoText = localizedDescription;
		return tooltip;
	}
}
