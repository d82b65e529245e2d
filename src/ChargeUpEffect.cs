/// <summary>
/// Stays on its caster while it charges a skill (the skill its sequenceID names); on the caster's
/// next turn the battle fires that skill at the target (BattleManager.FinishChargedSkill), and the
/// charge ends. A stun breaks the charge.
/// </summary>
public class ChargeUpEffect : Effect
{
	private Skill m_ChargeUpSkill;

	public ChargeUpEffect() : base()
	{
	}

	public Skill chargeUpSkill
	{
		get
		{
			if (m_ChargeUpSkill == null)
			{
				GSSkill staticSkill = GSStaticData<GSSkill>.ByID(sequenceID);
				if (staticSkill == null)
				{
					UnityEngine.Debug.LogError("ChargeUpEffect: effect \"" + id + "\" names no skill \"" + sequenceID + "\" to charge.");
					return null;
				}
				m_ChargeUpSkill = Skill.FromStaticSkill(staticSkill, caster.character);
				m_ChargeUpSkill.isChargeUpHit = true;
			}
			return m_ChargeUpSkill;
		}
	}

	protected override void ApplyBuffOrDebuff(int hitNumber)
	{
		base.ApplyBuffOrDebuff(hitNumber);
		applyTo.battleChar.SetAnimatorChargingUp(true);
	}

	public override void GameCleanUp()
	{
		if (applyTo != null && applyTo.battleChar != null && !applyTo.character.InPreview())
		{
			applyTo.battleChar.SetAnimatorChargingUp(false);
		}
	}
}
