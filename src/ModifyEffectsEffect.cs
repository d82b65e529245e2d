/*
 * Base for effects that act on effects already present on characters. Subclasses decide which
 * effects qualify through ShouldModifyEffect and what happens to each one, both for real and in
 * preview. GetCharacterSet picks whose effects are scanned. Apply and ApplyEffectPreview mark
 * those characters for value updates, walk every effect each character holds, and call the
 * matching hook on each effect that qualifies.
 */
using UnityEngine;

using System.Collections.Generic;

public abstract class ModifyEffectsEffect : Effect
{
	protected ModifyEffectsEffect()
		: base()
	{
	}


	/// <summary>
	/// Counts qualifying effects across the character set without changing them; e.g. two
	/// characters holding 3 and 1 qualifying effects give 4.
	/// </summary>
	public int CalculateModificationCount()
	{
		int count = 0;
		List<BattleCharacter> characterList = GetCharacterSet();
		for (int i = 0; i < characterList.Count; i++)
		{
			List<Effect> allEffects = characterList[i].character.GetAllEffects();
			for (int j = 0; j < allEffects.Count; j++)
			{
				if (ShouldModifyEffect(allEffects[j]))
				{
					++count;
				}
			}
		}
		return count;
	}
	protected abstract bool ShouldModifyEffect(Effect effect);
	protected abstract void ModifyEffect(Effect effect, int hitNumber);
	protected abstract void ModifyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget, Effect effect);

	public override void Apply(int hitNumber = -1)
	{
		applyTo.SetValueUpdateRequired();

		PerformModifications(hitNumber);
	}

	public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		PreviewModifications(possibleTargets, primaryTarget);

		return base.ApplyEffectPreview(possibleTargets, primaryTarget);
	}


	/// <summary>
	/// Defaults to applyTo alone; overriding it widens the scan for counting, applying and
	/// previewing alike.
	/// </summary>
	protected virtual List<BattleCharacter> GetCharacterSet()
	{
		return new List<BattleCharacter> { applyTo };
	}

	private void PerformModifications(int hitNumber)
	{
		List<BattleCharacter> characterList = GetCharacterSet();
		for (int i = 0; i < characterList.Count; i++)
		{
			characterList[i].SetValueUpdateRequired();

            // Copies the list so ModifyEffect can remove effects, as removal subclasses do,
            // without shifting the indices being walked.
            List<Effect> allEffects = new List<Effect>(characterList[i].character.GetAllEffects());
			for (int j = 0; j < allEffects.Count; j++)
			{
				if (ShouldModifyEffect(allEffects[j]))
				{
					ModifyEffect(allEffects[j], hitNumber);
				}
			}
		}
	}

	private void PreviewModifications(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		List<BattleCharacter> characterList = GetCharacterSet();
		for (int i = 0; i < characterList.Count; i++)
		{
			characterList[i].SetValueUpdateRequired();

			List<Effect> allEffects = characterList[i].character.GetAllEffects();
			for (int j = 0; j < allEffects.Count; j++)
			{
				if (ShouldModifyEffect(allEffects[j]))
				{
					ModifyEffectPreview(possibleTargets, primaryTarget, allEffects[j]);
				}
			}
		}
	}
}
