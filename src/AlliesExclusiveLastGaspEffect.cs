/// <summary>
/// Group last gasp that targets only living teammates of the dying character, never the dying
/// character itself.
/// </summary>
public class AlliesExclusiveLastGaspEffect : LastGasp2Effect
{
	public AlliesExclusiveLastGaspEffect() : base()
	{
	}


	protected override bool IsValidTarget(BattleCharacter battleCharacter)
	{
		return !battleCharacter.character.isDead && battleCharacter.isHeroTeam == applyTo.isHeroTeam
			&& battleCharacter != applyTo;
	}
}
