using System.Linq;
using UnityEngine;

public class ReflectEffect : Effect 
{
	public ReflectEffect() : base () {}	

	
	/// <summary>
	/// Returns damage times the fraction with a floor of 1; 40 damage at 0.25 reflects 10, and 2
	/// damage reflects 1.
	/// </summary>
	public float GetReflectedAmount(float damageAmount)
	{
		float damageFraction = statSourceFraction;
		float reflectedAmount = damageAmount * damageFraction;
		
		return Mathf.Max(1, reflectedAmount);
	}

	public override bool OnDamageEffectApplied(BattleCharacter attacker, float damageAmount, bool isAttackDamage, int hitNumber) 
	{
		// This effect should only apply for basic attacks
		if (!isAttackDamage)
		{
			return false;
		}

		float reflectedAmount = GetReflectedAmount(damageAmount);

        // Reflected damage is not attack damage, so it never triggers another reflect from this
        // method.
        ApplyDamage(attacker,reflectedAmount, false, false, false, false);  // this applies to the attacker, do NOT set isAttackDamage as you'll get  memory overflow on some castles

		// Always returns false, whether or not damage was reflected.
		return false;
	}
}
