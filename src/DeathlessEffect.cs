using Core;

/// <summary>
/// Brings its holder back once when it falls: the holder rises with the effect's heal (its amount
/// when it affects hp) and the effect is used up. A revive block stops it. It outlasts the death
/// that clears the holder's other effects (Character.RemoveAllEffectsOnDeath).
/// </summary>
public class DeathlessEffect : Effect
{
	// BattleCharacter.Killed tells every effect of the death first (the last gasps, while the
	// effects are still on), then the holder reincarnates through this effect: it rises on the
	// second call of a death.
	private bool m_LastGaspsDone;

	public DeathlessEffect() : base()
	{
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

	public override bool OnDeath()
	{
		if (!m_LastGaspsDone)
		{
			m_LastGaspsDone = true;
			return false;
		}
		m_LastGaspsDone = false;

		if (applyTo == null || !applyTo.character.isDead)
		{
			return false;
		}

		BattleCharacter holder = applyTo;
		holder.character.RemoveEffect(this);

		if (holder.character.HasEffect(EffectType.ReviveBlock))
		{
			EffectFailed();
			return false;
		}

		holder.ShowReviveTextTargetingThis();
		holder.Revive(UnityEngine.Mathf.Max(1f, healPreviewWithoutSequence));
		return true;
	}
}
