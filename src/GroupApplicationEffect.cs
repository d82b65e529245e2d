using System.Collections.Generic;
using Core;

/// <summary>
/// Applies the effect its effectID names to a group of the units in battle: each valid target
/// (IsValidTarget, by default every living unit) gets it, cast by this effect's holder, each step of
/// its sequence rolling its own chance. Subclasses choose the group and when it happens.
/// </summary>
public class GroupApplicationEffect : Effect
{
	public GroupApplicationEffect() : base()
	{
	}

	public override bool appliesNonSequenceEffects
	{
		get { return true; }
	}

	/// <summary>
	/// Returns whether anything was applied.
	/// </summary>
	protected bool ApplyToGroup()
	{
		GSEffect staticEffect = Str.IsEmpty(effectID) ? null : GSStaticData<GSEffect>.ByID(effectID);
		if (staticEffect == null)
		{
			UnityEngine.Debug.LogError(GetType().Name + ": effect \"" + id + "\" names no effect \"" + effectID + "\" to apply.");
			return false;
		}

		List<BattleCharacter> group = BattleManager.GetAllCurrentCharacters();
		if (group == null)
		{
			return false;
		}

		bool any = false;
		foreach (BattleCharacter member in group)
		{
			if (member == null || !IsValidTarget(member))
			{
				continue;
			}
			Effect applied = FromStaticEffect(staticEffect, sourceSkill, applyTo, member);
			foreach (Effect step in applied.sequence)
			{
				if (step.applyTo == null || !step.RollForChance())
				{
					continue;
				}
				step.Apply();
				OnEffectApplied(member, step);
				any = true;
			}
		}
		return any;
	}

	protected virtual bool IsValidTarget(BattleCharacter battleCharacter)
	{
		return !battleCharacter.character.isDead;
	}

	protected virtual void OnEffectApplied(BattleCharacter battleCharacter, Effect effect)
	{
	}
}
