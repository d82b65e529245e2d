/// <summary>
/// Group last gasp that targets only living characters on the team opposing the dying character.
/// </summary>
public class EnemiesLastGaspEffect : LastGasp2Effect
{
	public EnemiesLastGaspEffect() : base()
	{
	}


	protected override bool IsValidTarget(BattleCharacter battleCharacter)
	{
		return !battleCharacter.character.isDead && battleCharacter.isHeroTeam != applyTo.isHeroTeam;
	}
}
