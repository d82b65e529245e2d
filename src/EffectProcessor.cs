using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Applies the effects a skill spawned on one target (or on its caster), in their order. An action
/// controller hands them out hit by hit: each hit applies the queue up to and including the next
/// effect that counts as a hit (damage, a visible shield...), and the action's final hit applies the
/// rest. Passives, weather and other effects without an action apply them all at once.
///
/// Each effect rolls its chance: a failed roll drops the rest of its sequence and starts its else
/// sequence instead. A direct hit that the target evades misses with its whole sequence. A harmful
/// effect aimed at a target that reflects it lands on its caster instead.
/// </summary>
public class EffectProcessor
{
	private readonly List<Effect> m_Queue;
	private readonly HashSet<Effect> m_Dropped = new HashSet<Effect>();
	private readonly bool m_ShowTextAtOnce;
	private int m_HitCount;

	/// <summary>
	/// showTextAtOnce: the effects' battle text shows as each applies, rather than queued by hit
	/// number to play in order with the action's hits.
	/// </summary>
	public EffectProcessor(List<Effect> effects, bool showTextAtOnce)
	{
		m_Queue = effects != null ? new List<Effect>(effects) : new List<Effect>();
		m_ShowTextAtOnce = showTextAtOnce;
		foreach (Effect effect in m_Queue)
		{
			effect.OnQueue();
		}
	}

	public bool IsEmpty()
	{
		return m_Queue.Count == 0;
	}

	/// <summary>
	/// Applies everything still queued: the last hit of an action, or all of a passive at once.
	/// finalHit says it ends the target's hits; the effects play their own reactions.
	/// </summary>
	public void processEverything(BattleCharacter caster, BattleCharacter target, bool finalHit)
	{
		int hitNumber = m_ShowTextAtOnce ? -1 : m_HitCount++;
		while (m_Queue.Count > 0)
		{
			ProcessNext(caster, target, hitNumber);
		}
	}

	/// <summary>
	/// One hit of an action: the queue up to the next effect that counts as a hit, or all of it on
	/// the action's final hit.
	/// </summary>
	public void processActionQueue(BattleCharacter caster, BattleCharacter target, bool finalActionHit, bool finalSequenceHit)
	{
		if (finalActionHit)
		{
			processEverything(caster, target, finalSequenceHit);
			return;
		}

		int hitNumber = m_ShowTextAtOnce ? -1 : m_HitCount++;
		while (m_Queue.Count > 0)
		{
			Effect effect = ProcessNext(caster, target, hitNumber);
			if (effect != null && (effect.countsAsActionControllerHit || effect.doesDirectDamage))
			{
				break;
			}
		}
	}

	/// <summary>
	/// Applies the next queued effect and returns it; null when it was dropped.
	/// </summary>
	private Effect ProcessNext(BattleCharacter caster, BattleCharacter target, int hitNumber)
	{
		Effect effect = m_Queue[0];
		m_Queue.RemoveAt(0);

		if (m_Dropped.Contains(effect) || effect.applyTo == null)
		{
			return null;
		}

		// The dead take nothing but revives.
		if (effect.applyTo.character.isDead && !effect.isRevive)
		{
			Drop(effect);
			return null;
		}

		// An evaded hit misses, and so does all that follows from it.
		if (effect.doesDirectDamage && effect.applyTo != caster && effect.applyTo.character.RollForEvasion())
		{
			effect.applyTo.ShowMissTextTargetingThis(hitNumber);
			Drop(effect);
			return effect;
		}

		if (!effect.RollForChance(hitNumber))
		{
			Drop(effect);
			QueueElseSequence(effect);
			return null;
		}

		if (effect.isReflectable && effect.applyTo.character.HasEffect(EffectType.ReflectDetrimentalEffects))
		{
			Reflect(effect, hitNumber);
			return effect;
		}

		effect.Apply(hitNumber);
		return effect;
	}

	private void Drop(Effect effect)
	{
		for (int i = 1; i < effect.sequence.Count; i++)
		{
			m_Dropped.Add(effect.sequence[i]);
		}
	}

	private void QueueElseSequence(Effect effect)
	{
		GSEffect staticElse = effect.sequenceElseStaticEffect;
		if (staticElse == null)
		{
			return;
		}
		Effect elseEffect = Effect.FromStaticEffect(staticElse, effect.sourceSkill, effect.caster, effect.target, effect.effectFraction);
		if (elseEffect == null)
		{
			return;
		}
		elseEffect.isPassive = effect.isPassive;
		List<Effect> elseSequence = elseEffect.sequence;
		for (int i = elseSequence.Count - 1; i >= 0; i--)
		{
			elseSequence[i].isPassive = effect.isPassive;
			elseSequence[i].OnQueue();
			m_Queue.Insert(0, elseSequence[i]);
		}
	}

	/// <summary>
	/// The reflected copy is cast by the target on the caster.
	/// </summary>
	private void Reflect(Effect effect, int hitNumber)
	{
		BattleCharacter from = effect.applyTo;
		Effect reflected = Effect.FromEffect(effect);
		reflected.reflectedFromTarget = from;
		reflected.target = effect.caster;
		reflected.caster = from;
		from.ShowReflectedTextTargetingThis(effect.effectType != null ? effect.effectType.iconImage : null, hitNumber);
		if (reflected.applyTo != null && !reflected.applyTo.character.isDead)
		{
			reflected.Apply(hitNumber);
		}
	}
}
