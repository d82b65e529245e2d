/// <summary>
/// On death, applies the group effect through ApplyToGroup, with targets narrowed by IsValidTarget
/// (here any living character), and plays the triggered FX on the dying character only when that
/// succeeds. Outside preview, targets play a buff animation for beneficial or healing effects and a
/// hit animation for detrimental or indirect-damage ones.
/// </summary>
public class LastGasp2Effect : GroupApplicationEffect 
{
	public LastGasp2Effect() : base()
	{
	}

	
	public override bool OnDeath()
	{
		if (ApplyToGroup())
		{			
			InstantiateTriggeredFX(applyTo, true);
			return true;
		}
		return false;		
	}
	
	protected override bool IsValidTarget(BattleCharacter battleCharacter)
	{
		return !battleCharacter.character.isDead;
	}	
	
	protected override void OnEffectApplied(BattleCharacter battleCharacter, Effect effect)
	{
		if (!battleCharacter.character.InPreview())
		{
			if (effect.isBeneficial || effect.isHeal)
			{
				battleCharacter.battleChar.TriggerAnimatorBuff();
			}
			else if (effect.isDetrimental || effect.doesIndirectDamage)
			{
				battleCharacter.battleChar.TriggerAnimatorHit();
			}
		}
	}
}
