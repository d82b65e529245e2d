using System.Collections;
using System.Collections.Generic;

/// <summary>
/// An immediate heal (EffectType.Heal): the effect's amount, at least 1, up to the target's max HP;
/// nothing on a target whose effects prevent healing, and nothing on the dead (revives raise them).
/// </summary>
public class HealEffect : Effect
{
	public HealEffect() : base()
	{
	}

	public override bool countsAsActionControllerHit
	{
		get { return isVisible; }
	}

	protected override float baseHeal
	{
		get
		{
			if (statAffected == StatType.hp)
			{
				return amount;
			}
			return 0;
		}
	}

	/// <summary>
	/// A heal the type table marks as beneficial still lands at once rather than staying on the
	/// target.
	/// </summary>
	protected override void ApplyBuffOrDebuff(int hitNumber)
	{
		Heal(hitNumber);
	}

	public override IEnumerator ApplySpecial(int hitNumber = -1)
	{
		Heal(hitNumber);
		yield break;
	}

	private void Heal(int hitNumber)
	{
		if (applyTo == null || applyTo.character.isDead)
		{
			return;
		}
		if (applyTo.character.HasEffectWhere(effect => effect.preventsHealing))
		{
			breakdown += "heal blocked.  heal not applied\n";
			return;
		}

		float heal = healPreviewWithoutSequence;
		if (sequenceEffect != null)
		{
			_sequenceEffect.previousAmount = heal / GSProperties.ByIdAsFloat("heal weight");
		}
		ApplyHeal(applyTo, heal, hitNumber < 0, hitNumber);
	}

	public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		float heal = healPreviewWithoutSequence;
		applyTo.character.ApplyHealPreview(heal);
		return heal / GSProperties.ByIdAsFloat("heal weight");
	}
}
