/// <summary>
/// Removes only effects that pass the base removal rule and are beneficial.
/// </summary>
public class PurgeEffect : RemoveEffectsEffect
{
	public PurgeEffect()
		: base()
	{
		
	}


	protected override bool ShouldModifyEffect(Effect effect)
	{
		return base.ShouldModifyEffect(effect) && effect.isBeneficial;
	}
}
