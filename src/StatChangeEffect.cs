/*
 * Changes one character stat as a buff or debuff. InitializeBuffOrDebuff decides whether the
 * change is a stored flat amount or a fraction. That choice sets storesAmount and how the tooltips
 * show the value. Applying, previewing and game cleanup each resync HP with max HP. For plain buff
 * and debuff types, the type table row is found by the affected stat.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;
using Core;

public class StatChangeEffect : Effect
{
	/// <summary>
	/// Stats tied to a race or affinity property; tooltips name the property for these.
	/// </summary>
	private static List<StatType> propertyStatAffected = new List<StatType> {
		StatType.raceBonus, StatType.raceDefense, StatType.affinityBonus, StatType.affinityDefense
	};

	/// <summary>
	/// Stats stored as fractions, so a stored amount is shown times 100; e.g. 0.15 crit reads 15.
	/// </summary>
	private static List<StatType> percentStats = new List<StatType>
	{
		StatType.affinityBonus, StatType.affinityDefense, StatType.crit, StatType.critDamage, StatType.defense, StatType.raceBonus, StatType.raceDefense
	};

	/// <summary>
	/// True once InitializeBuffOrDebuff stores a fixed setAmount; false leaves the change as a
	/// fraction.
	/// </summary>
	private bool flatValue;


	public StatChangeEffect()
		: base()
	{
	}


	public override bool storesAmount
	{
		get
		{
			return flatValue;
		}
	}

	public override string tooltipTitle
	{
		get
		{
			string title = base.tooltipTitle;

			if (propertyStatAffected.Contains(statAffected))
			{
				string propertyType = property;
				// With more than one visible property-based effect on the character, the title
				// names the category, races or affinities, instead of a single property.
				if (applyTo.character.GetAllEffects().Count(x => x.isVisible && propertyStatAffected.Contains(x.statAffected)) > 1)
				{
					if (statAffected == StatType.raceBonus || statAffected == StatType.raceDefense)
					{
						propertyType = "races";
					}
					else
					{
						propertyType = "affinities";
					}
				}
				
				title = title.Replace("{1}", propertyType);
			}

			return title;
		}
	}

	public override string tooltipDescription
	{
		get
		{
			string percentString = Str.EMPTY;
			float amountPreview = 0;

			if (storesAmount)
			{
				amountPreview = setAmount;
				if (percentStats.Contains(this.statAffected))
				{
					amountPreview *= 100;
				}
			}
			else
			{
				// Fraction changes show statSourceFraction times 100, and only maxHp adds a
				// percent sign; e.g. 0.2 on maxHp reads "20%".
				if (statAffected == StatType.maxHp)
				{
					percentString = "%";
				}

				amountPreview = statSourceFraction * 100;
			}

			string statText = null;
			if (propertyStatAffected.Contains(statAffected))
			{
				statText = string.Format(base.tooltipDescription, Str.Build(amountPreview.ToString(), percentString), property);
			}
			else
			{
				statText = string.Format(base.tooltipDescription, Str.Build(amountPreview.ToString(), percentString));
			}
			
			return statText;
		}
	}

	protected override GSEffectType LookupEffectType()
	{
		// Entries whose typeID differs from the type name use the base lookup; plain buffs and
		// debuffs match by statAffected instead.
		if (!Str.Equals(typeID, type.ToString()))
		{
			return base.LookupEffectType();
		}

		//basic buffs and debuffs store the entry based on the statAffected
		foreach (GSEffectType entry in GSEffectType.AllByType(type))
		{
			if (entry.statAffected == statAffected)
			{
				return entry;
			}
		}

		Debug.LogError("Could not find the " + (type == EffectType.Buff ? "Buff" : "Debuff") + " entry in the EffectType table with statAffected \"" + statAffected + "\".  Please add a row there for this.");
		return null;
	}

	protected override void ApplyBuffOrDebuff(int hitNumber)
	{
		base.ApplyBuffOrDebuff(hitNumber);

		applyTo.character.UpdateHPForMaxHPChange();
	}

	public override float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
	{
		applyTo.character.UpdateHPForMaxHPChange();
		return base.ApplyEffectPreview(possibleTargets, primaryTarget);
	}

	public override void GameCleanUp()
	{
		applyTo.character.UpdateHPForMaxHPChange();
	}

	public override void InitializeBuffOrDebuff()
	{
		// For flatValue, the fraction itself is the amount. For result, previousAmount × fraction
		// is added to setAmount; e.g. previous 40 at 0.5 adds 20. For fractionValue, the fraction
		// is kept. Any other source takes amount.
		if (statSource == StatType.flatValue)
		{
			setAmount = statSourceFraction;
			flatValue = true;
		}
		else if (statSource == StatType.result)
		{
			setAmount += previousAmount * statSourceFraction;
			flatValue = true;
		}
		else if (statSource != StatType.fractionValue)
		{
			setAmount = amount;
			flatValue = true;
		}
	}
}
