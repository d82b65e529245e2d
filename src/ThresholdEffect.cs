using Core;

/// <summary>
/// Waits on its holder until the holder's health falls to a share of its max HP
/// (statSourceFraction: 0.5 = half), then fires once the effect its effectID names, cast by the
/// holder on itself, and is used up.
/// </summary>
public class ThresholdEffect : Effect
{
	public ThresholdEffect() : base()
	{
	}

	public override bool appliesNonSequenceEffects
	{
		get { return true; }
	}

	/// <summary>
	/// Fires the thresholds of character that its health has reached; called whenever its health
	/// changes.
	/// </summary>
	public static void CheckThresholds(Character character, int hitNumber)
	{
		if (character == null || character.isDead || character.InPreview())
		{
			return;
		}
		foreach (Effect effect in character.GetEffectsOfType(EffectType.Threshold))
		{
			ThresholdEffect threshold = effect as ThresholdEffect;
			if (threshold != null && !threshold.isCleanedUp && character.percentHP <= threshold.statSourceFraction)
			{
				threshold.Trigger(hitNumber);
			}
		}
	}

	private void Trigger(int hitNumber)
	{
		BattleCharacter holder = applyTo;
		holder.character.RemoveEffect(this);

		GSEffect staticEffect = Str.IsEmpty(effectID) ? null : GSStaticData<GSEffect>.ByID(effectID);
		if (staticEffect == null)
		{
			UnityEngine.Debug.LogError("ThresholdEffect: effect \"" + id + "\" names no effect \"" + effectID + "\" to fire.");
			return;
		}

		Effect fired = FromStaticEffect(staticEffect, sourceSkill, holder, holder);
		bool any = false;
		foreach (Effect step in fired.sequence)
		{
			if (step.RollForChance(hitNumber))
			{
				step.Apply(hitNumber);
				any = true;
			}
		}
		if (any && BattleUIManager.Instance() != null)
		{
			BattleUIManager.Instance().ShowSkillActivation(sourceSkill);
		}
	}
}
