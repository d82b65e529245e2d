using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Damage that stays on its holder and hurts it at the end of each of the holder's turns while it
/// lasts (poison, burning). The damage of a tick is fixed when it lands: the effect's amount, cut by
/// the holder's defense and scaled by affinity as a hit is, at least 1. Shields take it first.
/// </summary>
public class DamageOverTimeEffect : Effect
{
	public DamageOverTimeEffect() : base()
	{
	}

	/// <summary>
	/// setAmount holds the damage of one tick.
	/// </summary>
	public override bool storesAmount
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

	public override void InitializeBuffOrDebuff()
	{
		setAmount = Mathf.Max(1f, Mathf.Round(damagePreviewWithoutSequence));
	}

	public override float WaitForEndOfTurnAction(BattleCharacter activeCharacter)
	{
		// Ticks only at the end of the holder's own turn, and never on a dead holder.
		if (applyTo == null || activeCharacter.character.unitID != applyTo.character.unitID || applyTo.character.isDead)
		{
			return 0f;
		}

		if (DoFX)
		{
			Singleton<AudioManager>.Instance.PlayStatusEffectIn(type);
			applyTo.StartCoroutine(PlayTickAnimation());
			PlayParticleSystem();
		}

		ApplyDamage(applyTo, setAmount, true, false, false, false);
		return DOT_TICK_SPACING;
	}

	public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		return setAmount / GSProperties.ByIdAsFloat("damage weight");
	}
}
