/// <summary>
/// Adds nothing to StatChangeEffect; all buff behaviour comes from the base class.
/// </summary>
public class BuffEffect : StatChangeEffect
{	
	public BuffEffect()
		: base()
	{
	}
}
