/// <summary>
/// Adds nothing to StatChangeEffect; all debuff behaviour comes from the base class.
/// </summary>
public class DebuffEffect : StatChangeEffect
{	
	public DebuffEffect()
		: base()
	{
	}
}
