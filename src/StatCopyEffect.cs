/*
 * Moves a stat toward a scaled copy of another character's stat. The difference is the source stat
 * × statSourceFraction minus the affected stat's current value. For hp it heals when positive and
 * damages when negative. For any other stat it is stored as setAmount and applied as an ordinary
 * stat change.
 */
using UnityEngine;

using System.Collections.Generic;
using Core;

public class StatCopyEffect : StatChangeEffect
{	
	public StatCopyEffect()
		: base()
	{
	}


	public override bool storesAmount
	{
		get
		{
			return true;
		}
	}

	public override void Apply(int hitNumber = -1)
	{
		if (statAffected == StatType.hp)
		{
			// The hp path needs both target and caster; it logs and applies nothing when either is
			// null.
			if (target == null)
			{
				Debug.LogError(Str.Build("StatCopyEffect.Apply: Cannot apply effect with id \"", id, "\" because its target is null."));
				return;
			}

			if (caster == null)
			{
				Debug.LogError(Str.Build("StatCopyEffect.Apply: Cannot apply effect with id \"", id, "\" because its caster is null."));
				return;
			}

			applyTo.SetValueUpdateRequired();

			float difference = CalculateStatDifference ();
			// A difference of zero counts as a heal of 0; e.g. source 300 × 0.5 = 150 against a
			// current 200 gives −50, dealt as 50 self-damage labelled "Copy hp".
			if(difference >= 0)
				ApplyHeal(applyTo, difference, false, hitNumber);
			else
                applyTo.ApplyDamage(applyTo, Mathf.Abs(difference), false, "Copy hp", hitNumber);
		}
		else
		{
			base.Apply(hitNumber);
		}
	}

	public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		if (statAffected == StatType.hp)
		{
			float difference = CalculateStatDifference ();

			if (difference >= 0)
				applyTo.character.ApplyHealPreview(difference, false);
			else
                applyTo.character.ApplyDamagePreview(Mathf.Abs(difference));
		}
		// The base preview still runs after the hp heal or damage preview.
		return base.ApplyEffectPreview(possibleTargets, primaryTarget);		
	}

	public override void InitializeBuffOrDebuff()
	{
		setAmount = CalculateStatDifference ();
	}

	private float CalculateStatDifference ()
	{
		if (target == null)
		{
			Debug.LogError(Str.Build("StatCopy.InitializeBuffOrDebuff: Cannot calculate utility value for effect with id \"", id, "\" because its target is null."));
			return 0;
		}

		if (caster == null)
		{
			Debug.LogError(Str.Build("StatCopy.InitializeBuffOrDebuff: Cannot calculate utility value for effect with id \"", id, "\" because its caster is null."));
			return 0;
		}

		// The source stat comes from the target when statSourceTarget is Target, else from the
		// caster. The affected stat comes from the caster only when statAffectedTarget is Caster,
		// else from the target.
		Character statSourceCharacter = statSourceTarget == EffectTargetType.Target ? target.character : caster.character;
		Character statAffectedCharacter = statAffectedTarget == EffectTargetType.Caster ? caster.character : target.character;
		return statSourceCharacter.GetStatValue(statSource) * statSourceFraction - statAffectedCharacter.GetStatValue(statAffected);
	}
}
