using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Direct damage (EffectType.Damage): the effect's amount, raised by a critical hit (by the caster's
/// crit chance, or always on a marked target or with true strike), cut by the target's defense and
/// scaled by affinity, then the caster's rages add theirs. Shields take it first.
/// </summary>
public class DamageEffect : Effect
{
	public DamageEffect() : base()
	{
	}

	public override bool countsAsActionControllerHit
	{
		get { return true; }
	}

	protected override float baseDamage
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
	/// A damage row the type table marks as harmful still lands at once rather than staying on the
	/// target.
	/// </summary>
	protected override void ApplyBuffOrDebuff(int hitNumber)
	{
		DealDamage(hitNumber);
	}

	public override IEnumerator ApplySpecial(int hitNumber = -1)
	{
		DealDamage(hitNumber);
		yield break;
	}

	private void DealDamage(int hitNumber)
	{
		if (applyTo == null || applyTo.character.isDead)
		{
			return;
		}

		bool guaranteedCrit = applyTo.character.HasEffect(EffectType.Mark) || caster.character.HasEffect(EffectType.TrueStrike) || IntroTutorialManager.tutorialTrueStrike;
		// damagePreviewWithoutSequence counts only sure crits; the caster's crit chance is rolled here.
		float damage = damagePreviewWithoutSequence;
		bool isCrit = canCrit && guaranteedCrit;
		if (canCrit && !guaranteedCrit && !caster.tutorialCantCrit && Random.value < caster.character.Crit)
		{
			isCrit = true;
			damage *= caster.character.CritDamage;
			breakdown += "critical hit: " + damage + "\n";
		}

		bool isAttackDamage = sourceSkill != null && sourceSkill == caster.character.attackSkill;
		// Outside an action (hitNumber -1) no controller plays the hit, so the damage does.
		bool triggerHit = hitNumber < 0;
		RageEffect.ApplyRageDamage(caster, applyTo, damage, triggerHit, isCrit, isAttackDamage, hitNumber);
		ApplyDamage(applyTo, damage, triggerHit, isCrit, isAttackDamage, hitNumber >= 0, hitNumber);
	}

	public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		float damage = damagePreviewWithoutSequence;
		float total = RageEffect.PreviewRageDamage(caster, applyTo, damage);
		applyTo.character.ApplyDamagePreview(damage);
		return total / GSProperties.ByIdAsFloat("damage weight");
	}
}
