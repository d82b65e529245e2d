/*
 * Heal-over-time effect that heals its holder at the end of the holder's own turn, unless some
 * effect on the holder prevents healing.
 */
using UnityEngine;

using System.Linq;

public class RegenerateEffect : Effect
{
	public RegenerateEffect()
		: base()
	{
	}


	public override bool isHeal
	{
		get
		{
			return true;
		}
	}

	protected override float baseHeal
	{
		get
		{
			// Base heal is amount times the "regenerate multiplier" property, floored at 1.
			return Mathf.Max(1.0f, amount * GSProperties.ByIdAsFloat("regenerate multiplier"));
		}
	}

	protected override float durationFactor
	{
		get
		{
			return 1.0f;
		}
	}

	public override float WaitForEndOfTurnAction(BattleCharacter activeCharacter)
	{ 
		if (activeCharacter.character.unitID != applyTo.character.unitID || applyTo.character.isDead)
		{
			//not our turn, or character is dead
			return 0.0f;
		}
		
		if (DoFX)
		{
			//play FX
			Singleton<AudioManager>.Instance.PlayStatusEffectIn(type);
			StatusEffects.PulseEffect(target.gameObject, effectFXMaterialID);
			applyTo.StartCoroutine(PlayTickAnimation());
			PlayParticleSystem();
		}

		// The heal excludes sequence contributions; a following sequence effect receives it as
		// previousAmount divided by the "heal weight" property.
		float healAmount = healPreviewWithoutSequence;

		if (sequenceEffect != null)
		{
			_sequenceEffect.previousAmount = healAmount / GSProperties.ByIdAsFloat("heal weight");
		}

		// Any healing-preventing effect blocks the tick; the breakdown records it, yet the tick
		// still returns DOT_TICK_SPACING.
		if (applyTo.character.HasEffectWhere(effect => effect.preventsHealing))
		{
			if (DoFX)
				PlayEffectSpineAnimation(ANIMATION_IN_NAME);

			breakdown += "heal blocked.  heal not applied\n";
		}
		else
		{            
			ApplyHeal(applyTo, healAmount, true);
		}
		
		return DOT_TICK_SPACING;
	}
}
