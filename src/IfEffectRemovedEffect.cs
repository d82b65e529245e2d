/// <summary>
/// A branch in a sequence after a RemoveEffects effect: the sequence goes on through its sequenceID
/// when the removal found something to remove, and through its elseSequenceID when it did not. It
/// does nothing itself.
/// </summary>
public class IfEffectRemovedEffect : Effect
{
	/// <summary>
	/// Set by the RemoveEffects effect before it applies.
	/// </summary>
	public bool m_EffectRemoved;

	public IfEffectRemovedEffect() : base()
	{
	}

	public override bool hasNoDirectEffect
	{
		get { return true; }
	}

	public override GSEffect sequenceStaticEffect
	{
		get { return m_EffectRemoved ? base.sequenceStaticEffect : sequenceElseStaticEffect; }
	}

	public override void Apply(int hitNumber = -1)
	{
	}
}
