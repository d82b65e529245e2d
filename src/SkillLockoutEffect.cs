/*
 * Locks one randomly chosen active skill of its holder. Apply records the chosen skill's id and
 * icon. LocksSkill compares skills against that id, and the applied text shows that icon. When no
 * eligible skill exists, it shows an immune text instead and does not call the base Apply.
 */
using UnityEngine;


public class SkillLockoutEffect : Effect
{
	/// <summary>
	/// Set only by Apply; LocksSkill matches a skill by this id alone.
	/// </summary>
	public string lockedSkillID;
	public string lockedSkillIcon;


	public SkillLockoutEffect()
		: base()
	{
	}

    public override bool LocksSkill(Skill skill)
    {
        return lockedSkillID == skill.id;
    }

    public override void Apply(int hitNumber)
    {
        //Getting a list of skills that is greater than 1 since we forced the player to have a "Skip" skill that is always the first skill in the list
        int playerShadowCount = target.activeSkills.Count;

        if (playerShadowCount > 1)
        {
			// Integer Random.Range excludes its maximum and starts at 1, so index 0 is never
			// chosen; e.g. 4 skills give 1, 2 or 3.
			int targetSkillIndex = UnityEngine.Random.Range(1, playerShadowCount);

			lockedSkillID = applyTo.activeSkills[targetSkillIndex].id;
			lockedSkillIcon = applyTo.activeSkills[targetSkillIndex].img;

            base.Apply(hitNumber);
        }
        else
        {
            // A negative hitNumber shows the immune text at once; otherwise it is queued under
            // that hit.
            if (hitNumber < 0)
            {
				BattleTextManager.StartWorldText(applyTo.battleChar.GetFixedMidPoint(),
					"status", effectType.localizedDisplayName + " " + I2.Loc.ScriptLocalization.TXT_SCRIPTS_BattleUI_Immune,
					applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
            }
            else
            {
				BattleTextManager.QueueWorldText(applyTo.battleChar.GetFixedMidPoint(),
					"status", effectType.localizedDisplayName + " " + I2.Loc.ScriptLocalization.TXT_SCRIPTS_BattleUI_Immune,
					applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
            }


        }
    }

	protected override void PlayTextWhenApplied(string text = null, int hitNumber = -1)
	{
        // With no text given, shows the effect's display name, always next to the locked skill's
        // icon.
        if (text == null)
        {
            text = effectType.localizedDisplayName;
        }
		if (hitNumber < 0)
		{
			BattleTextManager.StartWorldText(applyTo.battleChar.GetFixedMidPoint(),
				"status", text, lockedSkillIcon, applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
		}
		else
		{
			BattleTextManager.QueueWorldText(applyTo.battleChar.GetFixedMidPoint(),
				"status", text, lockedSkillIcon, applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
		}
	}
}
