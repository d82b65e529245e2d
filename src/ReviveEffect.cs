/*
 * Brings a dead character back to life. Apply does nothing on a living target and fails on a
 * target holding ReviveBlock. Otherwise it revives the target with the healPreview amount and then
 * applies each step of the effect named by effectID to the revived character. The preview, for a
 * dead target, previews both the heal and those follow-up steps one level deep.
 */
using System.Collections.Generic;
using UnityEngine;
using Core;

public class ReviveEffect : Effect 
{
	public ReviveEffect() : base() {}

    protected override float baseHeal
    {
        get
        {
            // Only an hp revive has a base heal; any other stat gives 0.
            if (statAffected == StatType.hp)
                return amount;
            return 0;
        }
    }
    
    public override void Apply(int hitNumber)
	{
		if (!applyTo.character.isDead)
		{
			return;
		}
		
		if (applyTo.character.HasEffect(EffectType.ReviveBlock))
		{			
			EffectFailed(hitNumber);
			return;
		}

		applyTo.SetValueUpdateRequired();

		float healAmount = healPreview;
        applyTo.ShowReviveTextTargetingThis(hitNumber);
        applyTo.Revive(healAmount, hitNumber);
		// Follow-up steps run only after Revive, so they land on the now-living character.
		ApplyEffects();
	}

	public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		if (applyTo.character.isDead)
		{
			applyTo.character.ApplyHealPreview(healPreview, true);

			// We will do a preview of 1 level deep
			if (!Str.IsEmpty(effectID))
			{
				GSEffect staticEffect = GSStaticData<GSEffect>.ByID(effectID);
				if(staticEffect == null)
				{
					Debug.LogError("ReviveEffect.ApplyEffectPreview: Invalid application effect id \"" + effectID + "\" on revive with effect id \"" + id + "\".");
				}
				else
				{
					Effect previewEffect = Effect.FromStaticEffect(staticEffect, sourceSkill, caster, applyTo);

					for (int i = 0; i < previewEffect.sequence.Count; i++)
		            {
		                previewEffect.sequence[i].PreviewEffect(possibleTargets, primaryTarget);
		            }
				}
			}
		}

		// The base preview runs for dead and living targets alike.
		return base.ApplyEffectPreview(possibleTargets, primaryTarget);
	}

	private void ApplyEffects()
	{
		if (Str.IsEmpty(effectID))
			return;
		
		GSEffect staticEffect = GSStaticData<GSEffect>.ByID(effectID);
		if(staticEffect == null)
		{
			Debug.LogError("ReviveEffect.ApplyEffects: Invalid application effect id \"" + effectID + "\" on revive with effect id \"" + id + "\".");
			return;
		}

		// The original caster stays the caster, and the revived character becomes the target.
		Effect sourceApplicationEffect = Effect.FromStaticEffect(staticEffect, sourceSkill, caster, applyTo);

		for (int i = 0; i < sourceApplicationEffect.sequence.Count; i++)
		{
			sourceApplicationEffect.sequence[i].Apply();
		}
	}
}
