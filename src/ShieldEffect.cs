/*
 * Shield that stores its amount and counts as an action-controller hit only while visible. Its
 * preview adds setAmount as a preview shield and returns that amount.
 */
using UnityEngine;


public class ShieldEffect : Effect
{
	public ShieldEffect()
		: base()
	{
	}


	public override bool storesAmount
	{
		get
		{
			return true;
		}
	}

	public override bool countsAsActionControllerHit
	{
		get
		{
			return isVisible;
		}
	}

	public override float ApplyEffectPreview(System.Collections.Generic.List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		applyTo.character.AddPreviewShield(setAmount);

		return setAmount;
	}
}
