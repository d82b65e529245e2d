/*
 * Damage over time whose power gets no area-of-effect scaling (multiplier 1).
 */
using UnityEngine;


public class PoisonEffect : DamageOverTimeEffect
{
	public PoisonEffect() : base () {}
	
	
	protected override float effectPowerAOEMultiplier
	{
		get
		{
			return 1.0f;
		}
	}
}
