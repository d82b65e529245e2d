/*
 * Fires a configured effect when its holder dies. OnDeath gets targets from the skill target
 * manager for the caster and source skill, caps them at the skill's target count, and builds a
 * fresh sequence from effectID for each target. Each step in a sequence that wins its chance roll
 * is applied. If any step applied, the skill activation banner and the triggered FX play. Once
 * targets exist, the effect removes itself from the caster whether or not anything fired.
 */
using System.Collections.Generic;

using System.Linq;
using UnityEngine;
using Core;


public class LastGaspEffect : Effect
{
	public LastGaspEffect() : base()
	{
	}


	public override bool appliesNonSequenceEffects
	{
		get
		{
			return true;
		}
	}


	public override bool SanityCheck()
	{
		if (Str.IsEmpty(effectID))
		{
			Debug.LogError("LastGaspEffect \"{0}\" has no effect ID to proc");
			return false;
		}

		return true;
	}


	public override bool OnDeath()
	{
		if (Str.IsEmpty(effectID))
		{
			Debug.LogError("effectID is empty for last gasp effect " + id);
			return false;
		}

		GSEffect staticEffect = GSStaticData<GSEffect>.ByID(effectID);                
        GSEffect staticSequence = GSStaticData<GSEffect>.ByID(effectID);
        bool isRevive = staticSequence.type == EffectType.Revive;

        List<BattleCharacter> possibleTargets =
                SkillTargetManager.SkillTarget.ToCharacterList(SkillTargetManager.GetAllPossibleTargets(caster, sourceSkill, staticSequence.staticSequence));
        // A numTargets of 0 means no cap; e.g. with 5 possible targets and numTargets 2, only the
        // first 2 in list order are kept.
        List<BattleCharacter> targets = sourceSkill.numTargets == 0 ? possibleTargets : possibleTargets.Take(sourceSkill.numTargets).ToList();

		if (targets.Count == 0)
		{
            Debug.LogError("No targets found for last gasp effect " + id);
			return false;
		}

		bool anyTriggered = false;
		foreach (BattleCharacter target in targets) 
		{
            List<Effect> sequence = Effect.FromStaticEffect(GSStaticData<GSEffect>.ByID(effectID), sourceSkill, caster, target, 1).sequence;            
			
			foreach(var effect in sequence)
			{
				// A step that would revive the character that just died is skipped with a warning,
				// and the remaining steps still run.
				if (effect.isRevive && effect.applyTo == applyTo)
				{
					Debug.LogWarning(Str.Build("LastGaspEffect.OnDeath: Last gasp with id \"",
						id, "\" is trying to revive the character which just died, this is not allowed."));
					continue;
				}

				// Each step rolls its own chance, so some steps of one sequence can apply while
				// others do not.
				if (effect.RollForChance())
				{
					anyTriggered = true;
					effect.Apply();
				}
			}
		}

		if (anyTriggered)
		{
			BattleUIManager.Instance().ShowSkillActivation(sourceSkill);

			InstantiateTriggeredFX(applyTo, true);
		}

        caster.character.RemoveEffect(this);

        return anyTriggered;
	}

    protected override bool ShouldPlayFXAfterCleanUp()
    {
        return true;
    }
}
