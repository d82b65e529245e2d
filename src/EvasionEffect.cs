using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives its holder a chance to evade direct hits: its statSourceFraction (0.25 = one hit in four).
/// Several evasions add up.
/// </summary>
public class EvasionEffect : Effect
{
	public EvasionEffect() : base()
	{
	}

	public float evasionChance
	{
		get { return statSourceFraction; }
	}

	/// <summary>
	/// Rolls the holder's evasions against one hit.
	/// </summary>
	public static bool AttackEvaded(List<Effect> evasions)
	{
		float chance = 0f;
		foreach (Effect effect in evasions)
		{
			if (effect.isCleanedUp || !effect.isEnabled)
			{
				continue;
			}
			EvasionEffect evasion = effect as EvasionEffect;
			chance += evasion != null ? evasion.evasionChance : effect.statSourceFraction;
		}
		return chance > 0f && Random.value < chance;
	}
}
