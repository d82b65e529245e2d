/// <summary>
/// Removes only effects that pass the base removal rule and are detrimental.
/// </summary>
public class CleanseEffect : RemoveEffectsEffect
{
	public CleanseEffect()
		: base()
	{
		
	}

	protected override bool ShouldModifyEffect(Effect effect)
	{
		return base.ShouldModifyEffect(effect) && effect.isDetrimental;
	}
}
