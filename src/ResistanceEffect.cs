/*
 * Gives a chance to resist one effect type. A chance within a small epsilon of 1 counts as full
 * resistance. With full resistance, the tooltip reads as immunity, and applying the effect strips
 * every effect of that type already present, showing a text for each removal. Otherwise the
 * tooltip shows the chance as a percentage.
 */
using UnityEngine;

public class ResistanceEffect : Effect
{
	public ResistanceEffect()
		: base()
	{ }


	public override string tooltipDescription
	{
		get
		{
			if (chanceToResist >= 1.0f - Core.Util.LOW_PRECISION_EPSILON)
			{
				if (resistanceType == EffectType.Debuff)
				{
					return "Immune to STAT Debuffs!";
				}

				return "Immune to " + GSEffectType.FirstByType(resistanceType).localizedDisplayName;
			}

			// The chance is shown times 100 with at most one decimal; e.g. 0.25 reads "25" and
			// 0.125 reads "12.5".
			return string.Format(base.tooltipDescription, Mathf.Abs(chanceToResist * 100.0f).ToString("0.#"), GSEffectType.FirstByType(resistanceType).localizedDisplayName);
		}
	}

	protected override void ApplyBuffOrDebuff(int hitNumber)
	{
		base.ApplyBuffOrDebuff(hitNumber);

		if (chanceToResist >= 1.0f - Core.Util.LOW_PRECISION_EPSILON)
		{
			//going to guarantee that the type applied is removed even if it was there before the resist came into play
			var effectsOfType = applyTo.character.GetEffectsOfType(resistanceType);

			for (int index = 0; index < effectsOfType.Count; index++)
			{
				applyTo.character.RemoveEffect(effectsOfType[index]);
				PlayTextWhenApplied(effectsOfType[index].effectType.iconImage, hitNumber);
			}			
		}
	}

	protected override void PlayTextWhenApplied(string icon, int hitNumber = -1)
    {

        BattleChar battlechar = applyTo.GetComponent<BattleChar>();
 
		var position = battlechar.GetFixedMidPoint(0);
    
        string textType = "status";
        bool enemyCaster = caster.isHeroTeam != applyTo.isHeroTeam;
        // The text reads as purge when caster and holder are on opposite teams, otherwise as the
        // effect's own name.
        string text = enemyCaster ? I2.Loc.ScriptLocalization.Data_GSEffectType_displayName_purge : effectType.localizedDisplayName;
		
		// A negative hitNumber shows the text at once; otherwise it is queued under that hit.
		if (hitNumber < 0)
		{
			BattleTextManager.StartWorldText(position, textType, text, icon, applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
		}
		else
		{
			BattleTextManager.QueueWorldText(position, textType, text, icon, applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
		}
	}
}
