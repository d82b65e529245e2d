/// <summary>
/// Whose stat an effect reads (GSEffect.statSourceTarget) and whom it changes (statAffectedTarget).
/// PreviousEffect reads the result of the effect before it in the sequence.
/// </summary>
public enum EffectTargetType
{
	None,
	Caster,
	Target,
	PreviousEffect,
}
