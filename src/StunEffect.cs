/// <summary>
/// Leaves its holder unable to act: the holder's turns pass without an action while it lasts, and a
/// skill it was charging up is lost.
/// </summary>
public class StunEffect : Effect
{
	public StunEffect() : base()
	{
	}

	public override bool rendersInactive
	{
		get { return true; }
	}
}
