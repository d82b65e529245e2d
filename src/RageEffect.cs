/*
 * Rage effects carried by a caster add extra damage on top of the caster's hits; the static
 * helpers sum that extra for real hits or for preview.
 */
using UnityEngine;

using System.Collections.Generic;

public class RageEffect : Effect
{
	public RageEffect()
		: base()
	{ }


	/// <summary>
	/// Each rage adds damage × (statSourceFraction − 1), always taken from the original damage so
	/// rages add rather than compound; e.g. 100 damage with fractions 1.5 and 1.2 deals extras of
	/// 50 and 20 through each rage's ApplyDamage and returns 170, a total that includes the 100
	/// this method does not deal.
	/// </summary>
	public static float ApplyRageDamage(BattleCharacter caster, BattleCharacter target, float damage, bool triggerHit, bool isCrit, bool isAttackDamage, int hitNumber = -1)
	{
		float rageDamage = damage;
		List<Effect> rageList = caster.character.GetEffectsOfType(EffectType.Rage);
		foreach (Effect rage in rageList)
		{
			RageEffect rageEffect = rage as RageEffect;
			if (rageEffect != null)
			{
				float additionalDamage = damage * (rageEffect.statSourceFraction - 1);
				rageDamage += additionalDamage;
				rageEffect.ApplyDamage(target, additionalDamage, triggerHit, isCrit, isAttackDamage, true, hitNumber);
			}
		}

		return rageDamage;
	}

	/// <summary>
	/// Same sum as ApplyRageDamage, but each extra is only recorded as preview damage on the
	/// target.
	/// </summary>
	public static float PreviewRageDamage(BattleCharacter caster, BattleCharacter target, float damage)
	{
		float rageDamage = damage;
		List<Effect> rageList = caster.character.GetEffectsOfType(EffectType.Rage);
		foreach (Effect rage in rageList)
		{
			RageEffect rageEffect = rage as RageEffect;
			if (rageEffect != null)
			{
				float additionalDamage = damage * (rageEffect.statSourceFraction - 1);
				rageDamage += additionalDamage;
				target.character.ApplyDamagePreview(additionalDamage);
			}
		}

		return rageDamage;
	}
}
