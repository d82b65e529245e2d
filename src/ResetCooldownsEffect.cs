/*
 * Sets the cooldown of each active skill of applyTo to zero. Skills whose possible static effects
 * include a ResetCooldowns effect are skipped. The applied text shows only if at least one skill
 * was reset.
 */
using System.Collections.Generic;

using UnityEngine;


public class ResetCooldownsEffect : Effect
{
	public ResetCooldownsEffect()
		: base()
	{
	}


	public override void Apply(int hitNumber = -1)
	{
		applyTo.SetValueUpdateRequired();

		bool restored = false;
		for (int i = 0; i < applyTo.activeSkills.Count; i++)
		{
			bool skipThisSkill = false;
			
			// we also don't refresh skills that contain reset cooldown
			List<GSEffect> staticEffects = applyTo.activeSkills[i].FindAllPossibleStaticEffects();
			for (int j = 0; j < staticEffects.Count; j++)
			{
				if (staticEffects[j].type == EffectType.ResetCooldowns)
				{
					skipThisSkill = true;
					break;
				}
			}
			
			if (skipThisSkill)
			{
				continue;
			}
			
			restored = true;
			applyTo.activeSkills[i].currentCooldown = 0;
		}
		
		if (restored == true)
		{
			PlayTextWhenApplied(-1);
		}
	}


}
