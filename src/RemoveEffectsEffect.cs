using System.Collections.Generic;

using UnityEngine;
using Core;


public class RemoveEffectsEffect : ModifyEffectsEffect
{
	public RemoveEffectsEffect()
		: base()
	{
	}


	/// <summary>
	/// Built once and cached; when the sequence is IfEffectRemoved it is told whether anything
	/// would be removed.
	/// </summary>
	public override Effect sequenceEffect
	{
		get
		{
			if (_sequenceEffect == null && sequenceStaticEffect != null)
			{
				// The sequenceStaticEffect may or may not have targeted a valid effect to remove. If it doesn't target an effect to check, sequenceEffect will be null.
				// If we regenerate this field, it may override the previously existing sequenceEffect, even if it has already been used since there won't be a target to check.
				_sequenceEffect = Effect.FromStaticEffect(sequenceStaticEffect, sourceSkill, caster, target);

				if (_sequenceEffect != null && _sequenceEffect.type == EffectType.IfEffectRemoved)
				{
					IfEffectRemovedEffect ifEffectRemovedSequenceEffect = _sequenceEffect as IfEffectRemovedEffect;
					if (ifEffectRemovedSequenceEffect == null)
                    {
                        Debug.LogError(Str.Build("RemoveEffectsEffect.sequenceEffect: IfEffectRemoved effect with id ",
                            base.sequenceEffect.id, " cannot be cast to IfEffectRemovedEffect type."));
                    }
                    else
                    {
                        // Counted before removal, since calculation after Apply would find nothing
                        // left.
                        ifEffectRemovedSequenceEffect.m_EffectRemoved = (CalculateModificationCount() > 0);
                    }
				}
			}
			
			return _sequenceEffect;
		}
	}

	protected override bool ShouldModifyEffect(Effect effect)
	{
		// When resistanceType is set, only effects of that type qualify; all must also be
		// cleansable.
		if (resistanceType != EffectType.Empty && effect.type != resistanceType)
		{
			return false;
		}
		
		return effect.isCleansable;
	}

	protected override void ModifyEffect(Effect effect, int hitNumber)
	{
		effect.applyTo.character.RemoveEffect(effect);

		if (DoText && (effectType == null || effectType.prefab2d == null))
		{
			// Text for characters other than the target and the caster is shown at once rather
			// than queued on the hit.
			if (target != effect.applyTo && caster != effect.applyTo)
			{
				hitNumber = -1;
			}

			effect.PlayRemovedText(effectType != null ? effectType.localizedDisplayName : effect.effectType.localizedDisplayName, hitNumber);
		}
	}

	protected override void ModifyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget, Effect effect)
	{
		// A removed shield also withdraws its amount from the preview so the predicted damage
		// stays consistent.
		if (effect.type == EffectType.Shield)
		{
			effect.applyTo.character.RemovePreviewShield(effect.setAmount);
		}

		effect.applyTo.character.RemoveEffect(effect);
	}
}
