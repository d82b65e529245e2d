/*
 * When the buff or debuff is applied, sets the affected character's current affinity. On game
 * cleanup, clears it back to null.
 */
using UnityEngine;

using Core;

public class OverrideAffinityEffect : Effect
{
	public OverrideAffinityEffect()
		: base()
	{
	}


	protected override void ApplyBuffOrDebuff(int hitNumber)
	{
		base.ApplyBuffOrDebuff(hitNumber);

		SetAffinity();
	}

	private void SetAffinity()
	{
		// With no property set, the affinity is copied from the target when statSourceTarget is
		// Target, otherwise from the caster.
		if (Str.IsEmpty(property))
		{
			applyTo.character.currentAffinity = statSourceTarget == EffectTargetType.Target ? target.character.currentAffinity : caster.character.currentAffinity;
		}
		else
		{
			applyTo.character.currentAffinity = property;
		}
	}

	public override void GameCleanUp()
	{
		applyTo.character.currentAffinity = null;
	}
}
