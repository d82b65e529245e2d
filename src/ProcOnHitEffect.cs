/*
 * Passive effect that reacts when its holder is hit by a non-passive, direct-damage skill. It then
 * builds the effect named by effectID, and if that effect wins its chance roll, applies it to the
 * attacker with the holder as caster. SanityCheck rejects a configuration with no effectID.
 */
using UnityEngine;

using Core;

public class ProcOnHitEffect : Effect
{
	public ProcOnHitEffect()
		: base()
	{
	}

	public override bool appliesNonSequenceEffects
	{
		get
		{
			return true;
		}
	}

	public GSEffect procEffectStatic
	{
		get
		{
			return !Str.IsEmpty(effectID) ? GSStaticData<GSEffect>.ByID(effectID) : null;
		}
	}

	/// <summary>
	/// Builds a new effect instance on every read, so each hit gets a fresh proc with its own
	/// chance roll.
	/// </summary>
	public Effect procEffect
	{
		get
		{
			return Effect.FromStaticEffect(procEffectStatic, sourceSkill, caster, target);
		}
	}

	/// <summary>
	/// Returns the first entry of this type whose procEffect matches effectID, or logs and returns
	/// null.
	/// </summary>
	protected override GSEffectType LookupEffectType()
	{
		//with proc on hit effects we have to look up the proc effect instead
		foreach (GSEffectType entry in GSEffectType.AllByType(type))
		{
			if (entry.procEffect == effectID)
			{
				return entry;
			}
		}

		Debug.LogError("Could not find the ProcOnHit entry in the EffectType table with procEffect \"" + effectID + "\".  Please add a row there for this.");
		return null;
	}

	public override bool SanityCheck()
	{
		if (Str.IsEmpty(effectID))
		{
			Debug.LogError("ProcOnHitEffect \"{0}\" has no effect ID to proc");
			return false;
		}

		return true;
	}

	public override float WaitForAttackedAction(BattleCharacter attacker, Skill skill, bool firstStack)
	{
		if (skill.doesDirectDamage && !skill.isPassive)
		{
			Effect procOnHitEffect = procEffect;

			if (procOnHitEffect.RollForChance())
			{
				BattleUIManager.Instance().ShowSkillActivation(sourceSkill);
				procOnHitEffect.caster = applyTo;
				procOnHitEffect.target = attacker;
				procOnHitEffect.Apply();
				// A successful proc returns 0.5 as the wait value; no proc returns 0.
				return 0.5f;
			}
		}
		
		return 0.0f;
	}
}
