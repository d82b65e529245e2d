/// <summary>
/// Stays on its holder and answers each direct attack of an enemy with the skill its sequenceID
/// names, aimed at the attacker (BattleCharacter.Attacked). Counters never answer counters.
/// </summary>
public class CounterEffect : Effect
{
	private Skill m_CounterSkill;

	public CounterEffect() : base()
	{
	}

	public Skill counterSkill
	{
		get
		{
			if (m_CounterSkill == null)
			{
				GSSkill staticSkill = GSStaticData<GSSkill>.ByID(sequenceID);
				if (staticSkill == null)
				{
					UnityEngine.Debug.LogError("CounterEffect: effect \"" + id + "\" names no skill \"" + sequenceID + "\" to counter with.");
					return null;
				}
				m_CounterSkill = Skill.FromStaticSkill(staticSkill, applyTo.character);
				m_CounterSkill.isCounter = true;
			}
			return m_CounterSkill;
		}
	}
}
