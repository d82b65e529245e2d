/*
 * Turns a static effect definition into a live battle effect and runs it from creation to
 * teardown. FromStaticEffect picks a class by type name and copies the definition's fields. The
 * power, amount and preview getters then turn a source character's stat into a value through
 * configurable weights and multipliers, and log each step to breakdown. Apply sends buffs and
 * debuffs through immunity and resistance checks and then stacks them on the affected character;
 * other effects run ApplySpecial as a task. Effects can chain: sequenceEffect lazily builds the
 * next link and passes it this effect's result through previousAmount, and CleanUp tears visuals
 * down once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core;
using I2.Loc;

public class Effect : GSEffect
{
    protected static readonly string ANIMATION_IN_NAME = "In";
    protected static readonly string ANIMATION_OUT_NAME = "Out";
    /// <summary>
    /// Scales raw animation and particle lengths into wait times in PlaySpineAnimation and
    /// PlayParticleSystem. For example, a 1.5 second Spine animation gives a wait of about 1.0
    /// second.
    /// </summary>
    protected static readonly float FX_WAIT_TIME_MULTIPLIER = 0.667f;
    protected static readonly float DOT_TICK_SPACING = 0.25f;

    /// <summary>
    /// Handle returned by StatusEffects.ApplyEffect when a material is applied. It stays -1 until
    /// InstantiateEffectFXMaterial succeeds, and VFXCleanUp passes it back to end that material
    /// effect.
    /// </summary>
    public int                  effectFXMaterialID = -1;
    /// <summary>
    /// Persistent prefab instance made by InstantiateEffectFXPrefab and destroyed in VFXCleanUp.
    /// One-shot triggered FX are not stored here.
    /// </summary>
    public GameObject           effectFXGameObject;
    /// <summary>
    /// Spine overlay made on demand by InstantiateEffect2dFX and reused by every later 2d animation
    /// on this effect.
    /// </summary>
    public GameObject           effect2dFXGameObject;
    /// <summary>
    /// When set, PlayTextWhenApplied queues battle text under this character's queue ID instead of
    /// applyTo's, so the text of a reflected effect lines up with the original target's hits.
    /// </summary>
    public BattleCharacter      reflectedFromTarget;    // who this was reflected from
    public BattleCharacter      caster;
    public BattleCharacter      target;
    public Skill                sourceSkill;
    /// <summary>
    /// Starts equal to duration in FromStaticEffect. ShouldBeRemoved reports removal once this
    /// reaches zero or less, unless the effect is permanent.
    /// </summary>
    public int                  durationRemaining;
    /// <summary>
    /// Value handed down from the previous link of a sequence. Effects whose statSource is result
    /// use it as their raw power, and sequenceEffect, ApplyDamage and PreviewEffect all write it on
    /// the next link.
    /// </summary>
    public float                previousAmount;
    /// <summary>
    /// Rounded amount captured by InitializeBuffOrDebuff. For shields it is the remaining absorb
    /// pool, which ApplyDamage reduces.
    /// </summary>
    public float                setAmount;
    /// <summary>
    /// Multiplies effectPower unless overrideFactors is set. Sequence links built by sequenceEffect
    /// always get 1.
    /// </summary>
    public float                effectFraction = 1.0f;
    public bool                 isPassive;
    public bool                 isPreview;
    /// <summary>
    /// Set only by CleanUp, and it guards repeat teardown. FX creation checks it so visuals are not
    /// spawned after teardown, and InstantiateEffect2dFX reports null instead.
    /// </summary>
    protected bool              cleanedUp;
    /// <summary>
    /// Holds the TaskManager task that runs ApplySpecial for effects that are neither buff nor
    /// debuff.
    /// </summary>
    protected TaskManager.Task  specialApplicationTask;

    /// <summary>
    /// Builds a runtime effect from its definition. The class is found by appending "Effect" to the
    /// definition's type name, so a type of Poison would pick a PoisonEffect class if Type.GetType
    /// can resolve that name, and otherwise the base Effect. The class needs a public parameterless
    /// constructor. A null definition only logs (naming the skill if it exists, otherwise the
    /// caster's character) and returns null, so callers must check the result.
    /// </summary>
    static public Effect FromStaticEffect(GSEffect staticEffect, Skill sourceSkill, BattleCharacter caster, BattleCharacter target, float effectFraction = 1.0f)
    {
        if (staticEffect == null)
        {
            if (sourceSkill == null)
            {
                Debug.LogError(string.Format("GSEffect.FromStaticEffect: Null skill on character with id {0}.", caster.character.id), caster.gameObject);
            }
            else
            {
                Debug.LogError(string.Format("GSEffect.FromStaticEffect: Null effect on skill with ID {0}.", sourceSkill.id), caster.gameObject);
            }
            return null;
        }

        // Type.GetType with an unqualified name only searches the calling assembly and the core
        // library. A missing class quietly falls back to the base behaviour.
        Type effectType = Type.GetType(staticEffect.type + "Effect") ?? typeof(Effect);
        Effect effect = (Effect)effectType.GetConstructor(Type.EmptyTypes).Invoke(new object[] { });

        // fill in GSEffect fields
        effect.id = staticEffect.id;
        effect.typeID = staticEffect.typeID;
        effect.statAffectedTarget = staticEffect.statAffectedTarget;
        effect.statAffected = staticEffect.statAffected;
        effect.statSourceTarget = staticEffect.statSourceTarget;
        effect.statSource = staticEffect.statSource;
        effect.statSourceFraction = staticEffect.statSourceFraction;
        effect.chance = staticEffect.chance;
        effect.duration = staticEffect.duration;
        effect.sequenceID = staticEffect.sequenceID;
        effect.effectID = staticEffect.effectID;
        effect.sequenceFraction = staticEffect.sequenceFraction;
        effect.stacksRequired = staticEffect.stacksRequired;
        effect.resistanceType = staticEffect.resistanceType;
        effect.chanceToResist = staticEffect.chanceToResist;
        effect.isVisible = staticEffect.isVisible;
        effect.property = staticEffect.property;
        effect.elseSequenceID = staticEffect.elseSequenceID;
        effect.overrideFactors = staticEffect.overrideFactors;

        // fill in non GSEffect fields
        effect.sourceSkill = sourceSkill;
        effect.caster = caster;
        effect.target = target;
        // Each new instance starts with a full countdown copied from the definition's duration.
        effect.durationRemaining = effect.duration;
        effect.effectFraction = effectFraction;

        // Lets a subclass validate its copied configuration. The base version accepts everything,
        // and its return value is ignored here.
        effect.SanityCheck();

        return effect;
    }

    /// <summary>
    /// Makes a shallow copy, so caster, target, sourceSkill and any FX GameObjects are shared with
    /// the source. ClearCache drops the copied sequence caches so the clone rebuilds its own chain
    /// instead of reusing the source's list and next-link instance.
    /// </summary>
    static public Effect FromEffect(Effect effect)
    {
        Effect clone = (Effect)effect.MemberwiseClone();
        clone.ClearCache();
        return clone;
    }

    public bool isCleanedUp { get { return cleanedUp; } }

    /// <summary>
    /// True only for passive effects that never expire. Such effects are excluded from cleansing
    /// and transfer, and self-applied ones are exempt from resistance in CanBeResisted.
    /// </summary>
    public bool isPermanentPassive { get { return isPassive && isPermanent; } }

    public override bool isCleansable { get { return base.isCleansable && !isPermanentPassive; } }

    public override bool isTransferable { get { return base.isTransferable && !isPermanentPassive; } }

    /// <summary>
    /// Only harmful, non-passive effects aimed at the skill's target qualify. Effects redirected to
    /// the caster (ChargeUp, Counter or Caster-targeted) do not.
    /// </summary>
    public bool isReflectable { get { return isDetrimental && applyTo == target && !isPassive; } }

    /// <summary>
    /// Crits are blocked when the caster has CantCrit, when the affected character has CantBeCrit,
    /// or when the effect lands on its own caster.
    /// </summary>
    public override bool canCrit { get { return base.canCrit && !caster.character.HasEffect(EffectType.CantCrit) && !applyTo.character.HasEffect(EffectType.CantBeCrit) && (applyTo == null || applyTo != caster); } }

    /// <summary>
    /// Plain-text trace of how the last value was computed. amount and baseDamage reset it, and the
    /// power, damage, heal and shield steps append one line per factor. It is passed to
    /// BattleCharacter with heals and damage.
    /// </summary>
    public string breakdown;

    /// <summary>
    /// Hook called at the end of FromStaticEffect. Its result is not checked there.
    /// </summary>
    public virtual bool SanityCheck()
    {
        return true;
    }

    public virtual bool DoFX { get { return isVisible; } }

    /// <summary>
    /// Shows battle text for visible, non-aura effects, except when a passive skill's effect lands
    /// on the caster itself. This keeps self-buffs from passives silent.
    /// </summary>
    public virtual bool DoText { get { return isVisible && !isAuraApplication && (!sourceSkill.isPassive || applyTo != caster); } }

    // the following are a bit convoluted - ideally sequences would be linked lists formed from the effect ids, but old design made this difficult.

    protected List<Effect> _sequence;

    /// <summary>
    /// Lazily builds the ordered chain that starts with this effect and follows sequenceEffect. For
    /// example, A to B to C gives [A, B, C], which damagePreview and healPreview sum. A repeated id
    /// ends the walk with an error, so a cycle A to B to A yields [A, B] instead of looping
    /// forever. ClearCache resets it.
    /// </summary>
    public virtual List<Effect> sequence
    {
        get
        {
            if (_sequence == null)
            {
                _sequence = new List<Effect>() { this };

                Effect cur = sequenceEffect;
                while (cur != null)
                {
                    if (_sequence.Any(x => x.id == cur.id))
                    {
                        Debug.LogError("infinite sequence loop detected.  while determining " + id + "'s sequence, found that " + cur.id + " is already part of the sequence.");
                        break;
                    }

                    _sequence.Add(cur);
                    cur = cur.sequenceEffect;
                }
            }

            return _sequence;
        }
    }

    protected Effect _sequenceEffect;

    /// <summary>
    /// Lazily builds the next link from sequenceStaticEffect with the same skill, caster and target
    /// and an effect fraction of 1. It seeds that link's previousAmount with this effect's power,
    /// or forwards this effect's own previousAmount when its power is about zero, so a zero-power
    /// link passes the upstream value along. Reading effectPower here also appends to breakdown.
    /// </summary>
    public virtual Effect sequenceEffect
    {
        get
        {
            if (_sequenceEffect == null && sequenceStaticEffect != null)
            {
                _sequenceEffect = FromStaticEffect(sequenceStaticEffect, sourceSkill, caster, target, 1);
                if (Util.Approximately(effectPower, 0))
                {
                    _sequenceEffect.previousAmount = previousAmount;
                }
                else
                {
                    _sequenceEffect.previousAmount = effectPower;
                }
            }
            return _sequenceEffect;
        }
    }

    /// <summary>
    /// Predicted shield value for previews. The base version is 0.
    /// </summary>
    public virtual float shieldPreview
    {
        get
        {
            return 0;
        }
    }

    /// <summary>
    /// Raw damage before crit, defense and affinity. Reading it resets breakdown, so
    /// damagePreviewWithoutSequence must read it first, before adding its own lines.
    /// </summary>
    protected virtual float baseDamage
    {
        get
        {
            breakdown = string.Empty;
            return 0;
        }
    }

    public float damagePreview
    {
        get
        {
            // Sums the per-link preview over the whole chain from sequence. Each link applies its
            // own crit, defense and affinity adjustments.
            return sequence.Sum(x => x.damagePreviewWithoutSequence);
        }
    }

    /// <summary>
    /// Preview damage for this link alone. A crit is counted only when it is certain (the tutorial
    /// flag, or Mark on the affected character, or TrueStrike on the caster) and canCrit allows it.
    /// Then defense, clamped to the configured min and max, is applied unless pierced, then the
    /// affinity modifier. overrideFactors skips defense and affinity. For example, base 100 with
    /// defense 0.3 inside the clamp and affinity 1.5 gives 100 × 0.7 × 1.5 = 105.
    /// </summary>
    public float damagePreviewWithoutSequence
    {
        get
        {
            float result = baseDamage;

            bool guaranteedCrit = applyTo.character.HasEffect(EffectType.Mark) || caster.character.HasEffect(EffectType.TrueStrike);
            bool defensePierce = caster.character.HasEffect(EffectType.PierceDefense);
            float defense = applyTo.character.Defense;

            float affinityDamageModifier = caster.character.GetAffinityDamageModifier(applyTo.character);

            if (!canCrit)
            {
                breakdown += "effect can't crit\n";
            }
            else if (IntroTutorialManager.tutorialTrueStrike)
            {
                result *= caster.character.CritDamage;
                breakdown += "guaranteed crit from tutorialTrueStrike: " + result + "\n";
            }
            else if (guaranteedCrit)
            {
                result *= caster.character.CritDamage;
                breakdown += "guaranteed crit from Mark or TrueStrike: " + result + "\n";
            }

            if (overrideFactors)
            {
                breakdown += "factors overridden\n";
                return result;
            }

            if (defensePierce)
            {
                breakdown += "defense ignored from pierce defense\n";
            }
            else
            {
                // The clamp keeps the factor within the configured bounds. If defense max is below
                // 1, armour can never cancel damage completely.
                float defenseFactor = 1 - Mathf.Clamp(defense, GSProperties.ByIdAsFloat("defense min"), GSProperties.ByIdAsFloat("defense max"));
                result *= defenseFactor;
                breakdown += "target's defense(" + defense.ToString("0.00000") + ") applied: " + result + "\n";
            }

            result *= affinityDamageModifier;
            breakdown += "target's affinity bonus/detriment: " + result + "\n";

            return result;
        }
    }

    protected virtual float baseHeal
    {
        get
        {
            return 0;
        }
    }

    public float healPreview
    {
        get
        {
            return sequence.Sum(x => x.healPreviewWithoutSequence);
        }
    }

    /// <summary>
    /// Gives zero when any effect on the affected character prevents healing; otherwise the
    /// subclass's baseHeal.
    /// </summary>
    public float healPreviewWithoutSequence
    {
        get
        {
            // healing is a little different, since it's a named effect, we have to know about it. in other cases, we don't know how much damage we're going to do, since it depends on the mechanics that are calculated within the effect.
            if (applyTo.character.HasEffectWhere(effect => effect.preventsHealing))
            {
                return 0f;
            }
            else
            {
                return baseHeal;
            }
        }
    }

    /// <summary>
    /// For area skills, picks the property by target count. A numTargets of 0 reads "aoe
    /// multiplier", and 3 reads "multi-random 3 multiplier". Single-target skills use 1.
    /// </summary>
    protected virtual float effectPowerAOEMultiplier
    {
        get
        {
            if (sourceSkill.isAOE)
            {
                if (sourceSkill.numTargets == 0)
                {
                    return GSProperties.ByIdAsFloat("aoe multiplier");
                }
                else
                {
                    return GSProperties.ByIdAsFloat("multi-random " + sourceSkill.numTargets + " multiplier");
                }
            }
            return 1;
        }
    }

    /// <summary>
    /// Converts one stat of the chosen source character into a power value by dividing by that
    /// stat's configured weight, then scales it through a fixed chain of multipliers and logs each
    /// step to breakdown. StatType.none returns 0 at once and skips every factor. With
    /// overrideFactors, only statSourceFraction applies.
    /// </summary>
    public float effectPower
    {
        get
        {
            BattleCharacter statSourceBattleCharacter = null;

            float powerResult = 0;

            switch (statSourceTarget)
            {
                case EffectTargetType.None:
                    statSourceBattleCharacter = caster;
                    break;
                // PreviousEffect still resolves to the caster so that the later race, affinity and
                // cooldown steps have a character. The value itself comes from previousAmount via
                // the result case.
                case EffectTargetType.PreviousEffect:
                    if (statSource != StatType.result)
                    {
                        Debug.LogError("Effect " + id + " trying to use something from PreviousEffect that isn't \"result\".  This is not supported.  result will be used.");
                    }
                    statSourceBattleCharacter = caster;
                    break;
                case EffectTargetType.Caster:
                    statSourceBattleCharacter = caster;
                    break;
                case EffectTargetType.Target:
                    statSourceBattleCharacter = target;
                    break;
                default:
                    Debug.LogError("while looking at the effect " + id + "'s source, found an unimplemented EffectTargetType: " + statSourceTarget);
                    break;
            }

            if (statSourceBattleCharacter != null)
            {
                switch (statSource)
                {
                    case StatType.none:
                        return 0;
                    case StatType.crit:
                        breakdown += "buffed crit: " + statSourceBattleCharacter.character.Crit + "\n";
                        powerResult = statSourceBattleCharacter.character.Crit / GSProperties.ByIdAsFloat("crit weight");
                        breakdown += "divided by crit weight: " + powerResult + "\n";
                        break;
                    case StatType.critDamage:
                        breakdown += "buffed crit damage: " + statSourceBattleCharacter.character.CritDamage + "\n";
                        powerResult = statSourceBattleCharacter.character.CritDamage / GSProperties.ByIdAsFloat("crit damage weight");
                        breakdown += "divided by crit damage weight: " + powerResult + "\n";
                        break;
                    case StatType.damage:
                        breakdown += "base damage multiplier: " + statSourceBattleCharacter.character.baseDamageMultiplier + "\n";
                        powerResult = statSourceBattleCharacter.character.damageMultiplier / GSProperties.ByIdAsFloat("damage weight");
                        breakdown += "divided by damage weight: " + powerResult + "\n";
                        break;
                    case StatType.defense:
                        breakdown += "buffed defense: " + statSourceBattleCharacter.character.Defense + "\n";
                        powerResult = statSourceBattleCharacter.character.Defense / GSProperties.ByIdAsFloat("defense weight");
                        breakdown += "divided by defense weight: " + powerResult + "\n";
                        break;
                    case StatType.defenseUnbuffed:
                        breakdown += "unbuffed defense: " + statSourceBattleCharacter.character.defense + "\n";
                        powerResult = statSourceBattleCharacter.character.defense / GSProperties.ByIdAsFloat("defense weight");
                        breakdown += "divided by defense weight: " + powerResult + "\n";
                        break;
                    case StatType.defensePower:
                        powerResult = statSourceBattleCharacter.character.defensePower;
                        breakdown += "buffed defensePower: " + powerResult + "\n";
                        break;
                    case StatType.defenseRating:
                        breakdown += "buffed defenseRating: " + statSourceBattleCharacter.character.Defense + "\n";
                        powerResult = statSourceBattleCharacter.character.Defense / GSProperties.ByIdAsFloat("defense weight");
                        breakdown += "divided by defense weight: " + powerResult + "\n";
                        break;
                    case StatType.hp:
                        float hpResult = 0;
                        // Effect types flagged useUnscaledBossHp read the descaled hp, so boss
                        // stat scaling does not inflate the power.
                        if (effectType != null && effectType.useUnscaledBossHp)
                        {
                            hpResult = statSourceBattleCharacter.character.hpDescaled;
                            breakdown += "boss unscaled hp: " + hpResult + "\n";
                        }
                        else
                        {
                            hpResult = statSourceBattleCharacter.character.hp;
                            breakdown += "hp: " + hpResult + "\n";
                        }

                        // The weight follows what the effect does: heals divide by heal weight,
                        // direct damage by damage weight, and anything else by hp weight.
                        // amountForPower multiplies by the matching weight, so the two steps
                        // cancel for like-for-like effects.
                        if (isHeal)
                        {
                            powerResult = hpResult / GSProperties.ByIdAsFloat("heal weight");
                            breakdown += "divided by heal weight: " + powerResult + "\n";
                        }
                        else if (doesDirectDamage)
                        {
                            powerResult = hpResult / GSProperties.ByIdAsFloat("damage weight");
                            breakdown += "divided by damage weight: " + powerResult + "\n";
                        }
                        else
                        {
                            powerResult = hpResult / GSProperties.ByIdAsFloat("hp weight");
                            breakdown += "divided by hp weight: " + powerResult + "\n";
                        }
                        break;
                    case StatType.level:
                        breakdown += "level: " + statSourceBattleCharacter.character.level + "\n";
                        powerResult = statSourceBattleCharacter.character.level / GSProperties.ByIdAsFloat("level weight");
                        breakdown += "divided by level weight: " + powerResult + "\n";
                        break;
                    case StatType.maxHp:
                        float maxHPResult = 0;
                        if (effectType != null && effectType.useUnscaledBossHp)
                        {
                            maxHPResult = statSourceBattleCharacter.character.maxHPUnscaled;
                            breakdown += (statSourceBattleCharacter.character.isBoss ? "boss unscaled " : "") + "maxHP: " + maxHPResult + "\n";
                        }
                        else
                        {
                            maxHPResult = statSourceBattleCharacter.character.maxHP;
                            breakdown += (statSourceBattleCharacter.character.isBoss ? "boss scaled " : "") + "maxHP: " + maxHPResult + "\n";
                        }

                        if (isHeal)
                        {
                            powerResult = maxHPResult / GSProperties.ByIdAsFloat("heal weight");
                            breakdown += "divided by heal weight: " + powerResult + "\n";
                        }
                        else if (doesDirectDamage)
                        {
                            powerResult = maxHPResult / GSProperties.ByIdAsFloat("damage weight");
                            breakdown += "divided by damage weight: " + powerResult + "\n";
                        }
                        else
                        {
                            powerResult = maxHPResult / GSProperties.ByIdAsFloat("hp weight");
                            breakdown += "divided by hp weight: " + powerResult + "\n";
                        }
                        break;
                    case StatType.maxHpBase:
                        powerResult = statSourceBattleCharacter.character.maxHPBase / GSProperties.ByIdAsFloat("hp weight");
                        breakdown += "unbuffed maxHp: " + powerResult + "\n";
                        break;
                    case StatType.power:
                        powerResult = statSourceBattleCharacter.character.power;
                        breakdown += "buffed power: " + powerResult + "\n";
                        break;
                    case StatType.speed:
                        breakdown += "buffed speed: " + statSourceBattleCharacter.character.speed + "\n";
                        powerResult = statSourceBattleCharacter.character.Speed / GSProperties.ByIdAsFloat("speed weight");
                        breakdown += "divided by speed weight: " + powerResult + "\n";
                        break;
                    case StatType.shield:
                        breakdown += "shield: " + statSourceBattleCharacter.character.shield + "\n";
                        powerResult = statSourceBattleCharacter.character.shield / GSProperties.ByIdAsFloat("shield weight");
                        breakdown += "divided by shield weight: " + powerResult + "\n";
                        break;
                    case StatType.attackPower:
                        powerResult = statSourceBattleCharacter.character.attackPower;
                        breakdown += "buffed attackPower: " + powerResult + "\n";
                        break;
                    case StatType.attackPowerUnbuffed:
                        powerResult = statSourceBattleCharacter.character.attackPowerUnbuffed;
                        breakdown += "unbuffed attackPower: " + powerResult + "\n";
                        break;
                    case StatType.willPower:
                        powerResult = statSourceBattleCharacter.character.willPower;
                        breakdown += "buffed willPower: " + powerResult + "\n";
                        break;
                    case StatType.willPowerUnbuffed:
                        powerResult = statSourceBattleCharacter.character.willPowerUnbuffed;
                        breakdown += "unbuffed willPower: " + powerResult + "\n";
                        break;
                    case StatType.skillPower:
                        powerResult = statSourceBattleCharacter.character.skillPower;
                        breakdown += "buffed skillPower: " + powerResult + "\n";
                        break;
                    case StatType.skillPowerUnbuffed:
                        powerResult = statSourceBattleCharacter.character.skillPowerUnbuffed;
                        breakdown += "unbuffed skillPower: " + powerResult + "\n";
                        break;
                    case StatType.raceBonus:
                        breakdown += "total race bonus versus " + property + ": " + statSourceBattleCharacter.character.RaceBonusAgainstRace(property) + "\n";
                        powerResult = statSourceBattleCharacter.character.RaceBonusAgainstRace(property) / GSProperties.ByIdAsFloat("race bonus weight");
                        breakdown += "divided by race bonus weight: " + powerResult + "\n";
                        break;
                    case StatType.raceDefense:
                        breakdown += "total race defense versus " + property + ": " + statSourceBattleCharacter.character.RaceDefenseAgainstRace(property) + "\n";
                        powerResult = statSourceBattleCharacter.character.RaceDefenseAgainstRace(property) / GSProperties.ByIdAsFloat("race defense weight");
                        breakdown += "divided by race defense weight: " + powerResult + "\n";
                        break;
                    case StatType.affinityBonus:
                        breakdown += "total affinity bonus versus " + property + ": " + statSourceBattleCharacter.character.AffinityBonusAgainstAffinity(property) + "\n";
                        powerResult = statSourceBattleCharacter.character.AffinityBonusAgainstAffinity(property) / GSProperties.ByIdAsFloat("affinity bonus weight");
                        breakdown += "divided by affinity bonus weight: " + powerResult + "\n";
                        break;
                    case StatType.affinityDefense:
                        breakdown += "total affinity defense versus " + property + ": " + statSourceBattleCharacter.character.AffinityDefenseAgainstAffinity(property) + "\n";
                        powerResult = statSourceBattleCharacter.character.AffinityDefenseAgainstAffinity(property) / GSProperties.ByIdAsFloat("affinity defense weight");
                        breakdown += "divided by affinity defense weight: " + powerResult + "\n";
                        break;
                    // Reads the value handed down by the previous sequence link, in units of power
                    // rather than amount.
                    case StatType.result:
                        powerResult = previousAmount;
                        breakdown += "previousAmount: " + powerResult + "\n";
                        break;
                    // Flat and fraction sources start at 1, so the final value comes from the
                    // fraction and multiplier chain that follows.
                    case StatType.flatValue:
                        powerResult = 1;
                        breakdown += "flatValue: " + powerResult + "\n";

                        break;
                    case StatType.fractionValue:
                        powerResult = 1;
                        breakdown += "fractionValue: " + powerResult + "\n";
                        break;
                    default:
                        Debug.LogError("while determining effect " + id + "'s power, found an unimplemented statSource StatType: " + statSource);
                        powerResult = 0;
                        breakdown += "unimplemented statSource: " + powerResult + "\n";
                        break;
                }
            }

            // statSourceFraction is the per-effect scale from the definition. It is applied even
            // when overrideFactors skips everything after it.
            powerResult *= statSourceFraction;

            breakdown += "stat source fraction: " + powerResult + "\n";

            if (overrideFactors)
            {
                breakdown += "factors overridden\n";
                return powerResult;
            }

            powerResult *= effectFraction;
            breakdown += "effect fraction: " + powerResult + "\n";

            powerResult *= sequenceFraction;
            breakdown += "sequence fraction: " + powerResult + "\n";

            // Basic attacks and passive skills skip the cooldown scaling. Other skills look up
            // "cooldown N multiplier", for example cooldown 2 reads "cooldown 2 multiplier". A
            // missing key only logs, and the power is left unscaled.
            if (sourceSkill != statSourceBattleCharacter.character.attackSkill && !sourceSkill.isPassive)
            {
                string cooldownMultiplierId = "cooldown " + sourceSkill.cooldown + " multiplier";
                if (GSProperties.data.ContainsKey(cooldownMultiplierId))
                {
                    float multiplier = GSProperties.ByIdAsFloat(cooldownMultiplierId);
                    powerResult *= multiplier;
                    breakdown += "cooldown multiplier: " + powerResult + "\n";
                }
                else
                {
                    Debug.LogError("While determining effect " + id + "'s power, encountered a cooldown multiplier not listed in Properties: " + sourceSkill.cooldown);
                }
            }
            else
            {
                breakdown += "cooldown multiplier doesn't apply: " + powerResult + "\n";
            }

            // factor race bonus
            powerResult *= 1 + statSourceBattleCharacter.RaceBonusAgainst(applyTo);
            breakdown += "race bonus against " + applyTo.character.race + ": " + powerResult + "\n";

            powerResult *= Mathf.Max(0, 1 - applyTo.RaceDefenseAgainst(statSourceBattleCharacter));
            breakdown += "target's race defense against " + statSourceBattleCharacter.character.race + ": " + powerResult + "\n";

            // factor affinity bonus
            powerResult *= 1 + statSourceBattleCharacter.AffinityBonusAgainst(applyTo);
            breakdown += "affinity bonus against " + applyTo.character.currentAffinity + ": " + powerResult + "\n";

            powerResult *= Mathf.Max(0, 1 - applyTo.AffinityDefenseAgainst(statSourceBattleCharacter));
            breakdown += "target's affinity defense against " + statSourceBattleCharacter.character.currentAffinity + ": " + powerResult + "\n";

            // factor aoe
            powerResult *= effectPowerAOEMultiplier;
            breakdown += "aoe multiplier: " + powerResult + "\n";

            // Low-chance effects get more power: (1 / chance − 1) × the bonus fraction + 1. For
            // chance 1 the factor is exactly 1. For chance 0.25 with a fraction of 0.5 it is 3 ×
            // 0.5 + 1 = 2.5.
            powerResult *= (1 / chance - 1) * GSProperties.ByIdAsFloat("low chance bonus fraction") + 1;
            breakdown += "chance multiplier: " + powerResult + "\n";

            if (sourceSkill.isChargeUpHit)
            {
                powerResult *= GSProperties.ByIdAsFloat("charge up hit multiplier");
                breakdown += "charge up hit multiplier: " + powerResult + "\n";
            }

            if (sourceSkill.isPassive)
            {
                powerResult *= GSProperties.ByIdAsFloat("passive multiplier");
                breakdown += "passive multiplier: " + powerResult + "\n";
            }

            if (sourceSkill.isFriendshipSkill)
            {
                powerResult *= GSProperties.ByIdAsFloat("friendship skill power scale");
                breakdown += "friendship skill power scale: " + powerResult + "\n";
            }

            if (type == EffectType.Buff)
            {
                powerResult *= GSProperties.ByIdAsFloat("buff multiplier");
                breakdown += "buff multiplier: " + powerResult + "\n";
            }

            if (type == EffectType.Debuff)
            {
                powerResult *= GSProperties.ByIdAsFloat("debuff multiplier");
                breakdown += "debuff multiplier: " + powerResult + "\n";
            }

            return powerResult;
        }
    }

    /// <summary>
    /// Extra power factor applied in amount after effectPower. The base version is 1.
    /// </summary>
    protected virtual float durationFactor
    {
        get
        {
            return 1f;
        }
    }

    /// <summary>
    /// Final stat change for this effect. It resets breakdown, writes a header naming the caster's
    /// character, the skill, the effect and the affected character, then takes effectPower ×
    /// durationFactor and converts it back to stat units in amountForPower.
    /// </summary>
    public float amount
    {
        get
        {
            breakdown = string.Empty;

            // first we are constructing the value used based on the stat source
            Character sourceCharacter = caster.character;
            Character targetCharacter = applyTo.character;
            breakdown += sourceCharacter.id + "'s " + sourceSkill.id + " (" + id + ") on " + targetCharacter.id + "\n";

            float power = effectPower * durationFactor;
            breakdown += "duration factor: " + power + "\n";
            return amountForPower(power);
        }
    }

    /// <summary>
    /// Multiplies power by the weight of the affected stat, which turns it back into stat units.
    /// For example, a power of 100 on hp with a heal weight of 2 gives 200. Flat-value sources
    /// return the power unchanged, and power-type stats and none use no weight.
    /// </summary>
    float amountForPower(float power)
    {
        if (statSource == StatType.flatValue)
        {
            breakdown += "flatValue source pass-through:" + power + "\n";
            return power;
        }

        // after the cases in which we bypass adjusting the power, we don't need to call it power
        float amount = 0;
        switch (statAffected)
        {
            case StatType.crit:
                amount = power * GSProperties.ByIdAsFloat("crit weight");
                breakdown += "times crit weight:" + amount + "\n";
                break;
            case StatType.critDamage:
                amount = power * GSProperties.ByIdAsFloat("crit damage weight");
                breakdown += "times crit damage weight:" + amount + "\n";
                break;
            case StatType.damage:
                amount = power * GSProperties.ByIdAsFloat("damage weight");
                breakdown += "times damage weight:" + amount + "\n";
                break;
            case StatType.defense:
                amount = power * GSProperties.ByIdAsFloat("defense weight");
                breakdown += "times defense weight:" + amount + "\n";
                break;
            case StatType.defenseRating:
                amount = power * GSProperties.ByIdAsFloat("defense weight");
                breakdown += "times defense weight:" + amount + "\n";
                break;
            case StatType.maxHp:
            case StatType.hp:
                if (isHeal)
                {
                    amount = power * GSProperties.ByIdAsFloat("heal weight");
                    breakdown += "times heal weight:" + amount + "\n";
                }
                else if (doesDirectDamage)
                {
                    amount = power * GSProperties.ByIdAsFloat("damage weight");
                    breakdown += "times damage weight:" + amount + "\n";
                }
                else
                {
                    amount = power * GSProperties.ByIdAsFloat("hp weight");
                    breakdown += "times hp weight:" + amount + "\n";
                }
                break;
            case StatType.maxHpBase:
                amount = power * GSProperties.ByIdAsFloat("hp weight");
                breakdown += "time hp weight: " + amount + "\n";
                break;
            case StatType.level:
                amount = power * GSProperties.ByIdAsFloat("level weight");
                breakdown += "times level weight:" + amount + "\n";
                break;
            case StatType.speed:
                amount = power * GSProperties.ByIdAsFloat("speed weight");
                breakdown += "times speed weight:" + amount + "\n";
                break;
            case StatType.shield:
                amount = power * GSProperties.ByIdAsFloat("shield weight");
                breakdown += "times shield weight:" + amount + "\n";
                break;
            case StatType.attackPower:
            case StatType.defensePower:
            case StatType.willPower:
            case StatType.power:
            case StatType.skillPower:
                amount = power;
                breakdown += "affecting a power, so no weight needed:" + amount + "\n";
                break;
            case StatType.raceBonus:
                amount = power * GSProperties.ByIdAsFloat("race bonus weight");
                breakdown += "times race bonus weight:" + amount + "\n";
                break;
            case StatType.raceDefense:
                amount = power * GSProperties.ByIdAsFloat("race defense weight");
                breakdown += "times defense weight:" + amount + "\n";
                break;
            case StatType.affinityBonus:
                amount = power * GSProperties.ByIdAsFloat("affinity bonus weight");
                breakdown += "times affinity bonus weight:" + amount + "\n";
                break;
            case StatType.affinityDefense:
                amount = power * GSProperties.ByIdAsFloat("affinity defense weight");
                breakdown += "times affinity defense weight:" + amount + "\n";
                break;
            case StatType.evasion:
                amount = power * GSProperties.ByIdAsFloat("evasion weight");
                breakdown += "times evasion weight:" + amount + "\n";
                break;
            case StatType.none:
                amount = power;
                breakdown += "no stat affected:" + amount + "\n";
                break;
            default:
                Debug.LogError("while determining effect's amount, found an unimplemented statAffected StatType: " + statAffected);
                amount = 0;
                breakdown += "unimplemented stat affected:" + amount + "\n";
                break;
        }

        return amount;
    }

    /// <summary>
    /// Character that receives the effect. ChargeUp and Counter always resolve to the caster.
    /// Otherwise statAffectedTarget decides, and None, PreviousEffect and unknown values give null.
    /// Many callers dereference this result directly.
    /// </summary>
    public BattleCharacter applyTo
    {
        get
        {
            if (type == EffectType.ChargeUp || type == EffectType.Counter)
            {
                return caster;
            }

            switch (statAffectedTarget)
            {
                case EffectTargetType.None:
                    return null;
                case EffectTargetType.Caster:
                    return caster;
                case EffectTargetType.PreviousEffect:
                    Debug.LogError("effect " + id + " is set to affect the previous effect, which doesn't make sense");
                    return null;
                case EffectTargetType.Target:
                    return target;
                default:
                    Debug.LogError("statAffectedTarget is set to something unimplemented: " + statAffectedTarget);
                    return null;
            }
        }
    }

    /// <summary>
    /// Falls back to Str.EMPTY when the effect type has no localized name, so tooltip UI always
    /// gets a string.
    /// </summary>
    public virtual string tooltipTitle
    {
        get
        {
            if (effectType.localizedDisplayName == null) return Str.EMPTY;
            return effectType.localizedDisplayName;
        }
    }

    public virtual string tooltipDescription
    {
        get
        {
            if (effectType.localizedDescription == null) return Str.EMPTY;
            return effectType.localizedDescription;
        }
    }

    /// <summary>
    /// Permanent effects show the localized permanent label. Others show the remaining turn count.
    /// Both are wrapped in the same rich-text colour tag.
    /// </summary>
    public virtual string tooltipDurationText
    {
        get
        {
            string orangeColor = "FFD05CFF";

            if (isPermanent) return string.Format("<color=#{0}>{1}</color>", orangeColor, ScriptLocalization.TXT_SCRIPTS_EffectTooltip_Permanent);
            else return string.Format("<color=#{0}>Turns Left: {1}</color>", orangeColor, durationRemaining);
        }
    }

    /// <summary>
    /// True when this effect came from the passive skill of the active pet on the affected
    /// character, matched by skill id. A missing caster or caster character returns false early.
    /// </summary>
    public bool isPetEffect
    {
        get
        {
            if (caster == null) return false;
            if (caster.character == null) return false;

            Pet activePet = applyTo.character.activePet;
            return activePet != null && sourceSkill.id == activePet.passiveSkill.id;// if the member has a pet (applyTo.character.activePet) and (the pet has this effect applied from the pet's skill) set this to true
        }
    }

    /// <summary>
    /// True when the source skill is the caster's titan passive bonus skill, matched by id. If any
    /// link in that lookup is null it returns false.
    /// </summary>
    public bool isTitanEffect
    {
        get
        {
            if (caster == null) return false;
            if (caster.character == null) return false;
            if (caster.titanPassiveBonusSkill == null) return false;

            return sourceSkill.id == caster.titanPassiveBonusSkill.id;
        }
    }

    /// <summary>
    /// Expiry test for the turn system. A permanent effect is never removed by this check, whatever
    /// its countdown.
    /// </summary>
    public bool ShouldBeRemoved()
    {
        return durationRemaining <= 0 && !isPermanent;
    }

    /// <summary>
    /// Per-turn hook. The base version does nothing, and subclasses override it to react when a
    /// character's turn starts.
    /// </summary>
    public virtual void OnTurnStart(BattleCharacter activeCharacter) { }

    //Callbacks
    public virtual float WaitForAttackedAction(BattleCharacter attacker, Skill skill, bool firstStack)
    {
        return 0;
    }

    /// <summary>
    /// Called by ApplyDamage for each effect on the damaged character. Returning true marks this
    /// effect for removal once all notifications have run.
    /// </summary>
    public virtual bool OnDamageEffectApplied(BattleCharacter attacker, float damageAmount, bool isAttackDamage, int hitNumber)
    {
        return false;
    }

    /// <summary>
    /// End-of-turn hook returning a float for the caller. The base version returns 0.
    /// </summary>
    public virtual float WaitForEndOfTurnAction(BattleCharacter activeCharacter)
    {
        return 0;
    }

    /// <summary>
    /// Death hook. The base version returns false.
    /// </summary>
    public virtual bool OnDeath()
    {
        return false;
    }

    /// <summary>
    /// Gameplay-side teardown run by CleanUp before any preview check. The base version does
    /// nothing.
    /// </summary>
    public virtual void GameCleanUp() { }

    /// <summary>
    /// Ends the status material using the stored handle and plays the effect type's out sound. It
    /// then destroys both FX objects, after the given delay when it is above epsilon and otherwise
    /// right away. Triggered one-shot FX are not tracked, so they expire on their own timers.
    /// </summary>
    public virtual void VFXCleanUp(float delay = 0)
    {
        if (applyTo != null)
        {
            StatusEffects.EndEffect(applyTo.gameObject, effectFXMaterialID);
        }
        Singleton<AudioManager>.Instance.PlayStatusEffectOut(type);
        if (delay > Util.EPSILON)
        {
            if (effectFXGameObject != null)
            {
                UnityEngine.Object.Destroy(effectFXGameObject, delay);
            }

            if (effect2dFXGameObject != null)
            {
                UnityEngine.Object.Destroy(effect2dFXGameObject, delay);
            }
        }
        else
        {
            if (effectFXGameObject != null)
            {
                UnityEngine.Object.Destroy(effectFXGameObject);
            }

            if (effect2dFXGameObject != null)
            {
                UnityEngine.Object.Destroy(effect2dFXGameObject);
            }
        }
    }

    /// <summary>
    /// Runs at most once per effect because of cleanedUp. GameCleanUp always runs first. In preview
    /// mode the method returns before setting cleanedUp, so visuals stay in place and a later call
    /// runs GameCleanUp again before tearing them down.
    /// </summary>
    public void CleanUp(float delay = 0)
    {
        if (cleanedUp) return;

        GameCleanUp();

        if ((applyTo != null) && (applyTo.character.InPreview()))
        {
            return;
        }

        cleanedUp = true;
        VFXCleanUp(delay);
    }

    public virtual bool LocksSkill(Skill skill)
    {
        return false;
    }

    /// <summary>
    /// Announces that a chance roll failed and plays the fail animation. A negative hitNumber
    /// starts the text at once; otherwise it is queued with that hit. The caster hosts the
    /// coroutine.
    /// </summary>
    public virtual void EffectFailed(int hitNumber = -1)
    {
        if (hitNumber < 0)
        {
            BattleTextManager.StartWorldText(applyTo.battleChar.GetFixedMidPoint(0.0f), "status", effectType.localizedDisplayName + " " + ScriptLocalization.Data_GSEffect_BattleText_Failed.ToLower(), applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
        }
        else
        {
            BattleTextManager.QueueWorldText(applyTo.battleChar.GetFixedMidPoint(0.0f), "status", effectType.localizedDisplayName + " " + ScriptLocalization.Data_GSEffect_BattleText_Failed.ToLower(), applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
        }

        caster.StartCoroutine(PlayFailAnimation());
    }

    /// <summary>
    /// Rolls only when chance lies strictly between about 0 and 1. For example, chance 0.3 succeeds
    /// when Random.value is 0.3 or less, while a chance of 1 or more always succeeds. The failure
    /// is announced only when the effect type allows it and both effectFraction and chance meet the
    /// configured minimums, so small or near-certain misses stay silent.
    /// </summary>
    public bool RollForChance(int hitNumber = -1)
    {
        if (chance > -Util.EPSILON && chance < 1f - Util.EPSILON)
        {
            if (UnityEngine.Random.value <= chance)
            {
                return true;
            }
            else
            {
                if (effectType.canCallOutFailedChances && effectFraction >= GSProperties.ByIdAsFloat("chance miss effectFraction minimum") && chance >= GSProperties.ByIdAsFloat("chance miss chance minimum"))
                {
                    EffectFailed(hitNumber);
                }
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Entry point for landing the effect. It needs both target and caster. Buffs and debuffs may
    /// be blocked by immunity or a resistance roll, with a battle callout unless they come from an
    /// aura; otherwise they are stacked through ApplyBuffOrDebuff. Other effects spawn their
    /// triggered FX and start ApplySpecial as a task, so their work runs over time.
    /// </summary>
    public virtual void Apply(int hitNumber = -1)
    {
        if (target == null)
        {
            Debug.LogError("Effect.Apply: Cannot apply effect with id \"" + id + "\" because its target is null.");
            return;
        }

        if (caster == null)
        {
            Debug.LogError("Effect.Apply: Cannot apply effect with id \"" + id + "\" because its caster is null.");
            return;
        }

        // Marks the affected character's derived values as stale before anything changes, whether
        // or not the effect later lands.
        applyTo.SetValueUpdateRequired();

        if (isBuffOrDebuff)
        {
            if (CanBeResisted())
            {
                // Immunity is checked before the random roll, so an immune target never consumes a
                // roll. Immunity is checked again for the message to tell immune from resisted.
                if (ImmuneToApplication() || RollToResistApplication())
                {
                    if (!isAuraApplication)
                    {
                        string resultString = ImmuneToApplication() ? "immune!" : "resisted!";
                        if (hitNumber < 0)
                        {
                            BattleTextManager.StartWorldText(applyTo.battleChar.GetFixedMidPoint(0.0f), "status", effectType.localizedDisplayName + " " + resultString, applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
                        }
                        else
                        {
                            BattleTextManager.QueueWorldText(applyTo.battleChar.GetFixedMidPoint(0.0f), "status", effectType.localizedDisplayName + " " + resultString, applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
                        }

                        caster.StartCoroutine(PlayFailAnimation());
                    }

                    return;
                }
            }

            if (DoFX)
            {
                Singleton<AudioManager>.Instance.PlayStatusEffectIn(type);
            }

            ApplyBuffOrDebuff(hitNumber);
        }

        else
        {
            if (DoFX)
            {
                InstantiateTriggeredFX(applyTo);
                Singleton<AudioManager>.Instance.PlayStatusEffectIn(type);
            }

            specialApplicationTask = TaskManager.Instance.CreateTask(ApplySpecial(hitNumber));
        }
    }

    /// <summary>
    /// Coroutine for effects that are not buffs or debuffs, run by TaskManager from Apply. The base
    /// version ends at once.
    /// </summary>
    public virtual IEnumerator ApplySpecial(int hitNumber = -1)
    {
        yield break;
    }

    /// <summary>
    /// Effects that store an amount snapshot it here, rounded, before stacking. Mathf.Round sends
    /// halves to the even integer, so 12.5 becomes 12 and 13.5 becomes 14.
    /// </summary>
    public virtual void InitializeBuffOrDebuff()
    {
        if (storesAmount)
        {
            setAmount = Mathf.Round(amount);
        }
    }

    /// <summary>
    /// Self-applied permanent passive debuffs (traits) bypass immunity and resistance entirely.
    /// </summary>
    protected bool CanBeResisted()
    {
        // Trait Buffs/Debuffs should always apply
        if (isPermanentPassive && type == EffectType.Debuff && applyTo == caster)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Beneficial effects check BeneficialEffectImmune. Detrimental ones check
    /// DetrimentalEffectImmune or ReflectDetrimentalEffects. Any other type is immune only when one
    /// Resistance effect of the matching type has a chance of about 1 or more, so partial
    /// resistances are left to the roll.
    /// </summary>
    protected bool ImmuneToApplication()
    {
        if (isBeneficial)
        {
            return applyTo.character.HasEffect(EffectType.BeneficialEffectImmune);
        }
        else if (isDetrimental)
        {
            return (applyTo.character.HasEffect(EffectType.DetrimentalEffectImmune) || applyTo.character.HasEffect(EffectType.ReflectDetrimentalEffects));
        }
        else // it's an apply and forget
        {
            List<Effect> resistEffects = applyTo.character.GetEffectsOfType(EffectType.Resistance);

            for (int i = 0; i < resistEffects.Count; i++)
            {
                if (resistEffects[i].resistanceType == type && resistEffects[i].chanceToResist >= 1f - Util.EPSILON)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Adds up every matching resistance chance and rolls once. For example, 0.3 and 0.4 give a 0.7
    /// chance to resist, and a total of 1 or more always resists.
    /// </summary>
    protected bool RollToResistApplication()
    {
        float resistanceChance = 0f;

        List<Effect> resistances = applyTo.character.GetEffectsOfType(EffectType.Resistance);

        for (int i = 0; i < resistances.Count; i++)
        {
            if (resistances[i].resistanceType == type)
            {
                resistanceChance += resistances[i].chanceToResist;
            }
        }

        return (UnityEngine.Random.value <= resistanceChance);
    }

    /// <summary>
    /// Effects that render a character inactive first strip ChargeUp. The amount is then
    /// snapshotted before the effect stacks so the stacked copy carries setAmount. After that it
    /// spawns FX and plays the in animation. Text is shown here only when the effect type has no 2d
    /// prefab.
    /// </summary>
    protected virtual void ApplyBuffOrDebuff(int hitNumber)
    {
        if (rendersInactive)
        {
            if (applyTo.character.HasEffect(EffectType.ChargeUp))
            {
                applyTo.character.RemoveEffect(EffectType.ChargeUp);
            }

            if (applyTo.character.HasEffect(EffectType.Counter))
            {
                applyTo.character.RemoveEffect(EffectType.ChargeUp);// this is intentional, as it needs to know when the counter is ready to read
            }
        }

        InitializeBuffOrDebuff();

        applyTo.character.StackEffect(this);

        InstantiateEffectFX();

        caster.StartCoroutine(PlayInAnimation());

        if (DoText)
        {
            if (effectType == null || effectType.prefab2d == null)
            {
                PlayTextWhenApplied(hitNumber);
            }
        }
    }

    /// <summary>
    /// Clamps the heal to at least 1 and shows "+N" text, rounded, when FX are on. It then passes
    /// the value and the breakdown trace to the character.
    /// </summary>
    protected void ApplyHeal(BattleCharacter battleCharacter, float heal, bool triggerBuff, int hitNumber = -1)
    {
        battleCharacter.SetValueUpdateRequired();

        heal = Mathf.Max(1, heal);
        breakdown += "minimum heal 1: " + heal + "\n";

        string battleTextCategory = "heal";
        string battleText = "+" + Mathf.RoundToInt(heal).ToString();

        // handle text notification
        if (DoFX)
        {
            BattleTextManager.StartWorldText(battleCharacter.battleChar.GetFixedMidPoint(0.0f), battleTextCategory, battleText, effectType.iconImage, battleCharacter.GetBattleTextQueueID(hitNumber), hitNumber);
        }

        // do heal
        battleCharacter.ApplyHeal(heal, triggerBuff, breakdown, hitNumber);
    }

    /// <summary>
    /// Sets the next sequence link's previousAmount from the raw damage converted back to power
    /// units, before rounding and shields. If the affected character prevents damage, only
    /// ConvertDamage effects are notified and no damage is dealt. Otherwise every effect is
    /// notified, text is shown, shields absorb the damage in list order and the rest is applied.
    /// Effects that ask for removal are removed only after all loops, so no list changes during
    /// iteration.
    /// </summary>
    protected void ApplyDamage(BattleCharacter battleCharacter, float damage, bool triggerHit, bool isCrit, bool isAttackDamage, bool queueText, int hitNumber = -1)
    {
        battleCharacter.SetValueUpdateRequired();

        if (sequenceEffect != null)
        {
            _sequenceEffect.previousAmount = damage / GSProperties.ByIdAsFloat("damage weight");
        }

        damage = Mathf.Round(damage);

        List<Effect> removals = new List<Effect>();

        if (applyTo.character.HasEffectWhere(x => x.preventsDamage))
        {
            // call out on any effects that convert damage

            List<Effect> convertDamageEffects = battleCharacter.character.GetEffectsOfType(EffectType.ConvertDamage);

            for (int i = 0; i < convertDamageEffects.Count; i++)
            {
                if (convertDamageEffects[i].OnDamageEffectApplied(caster, damage, isAttackDamage, hitNumber))
                {
                    removals.Add(convertDamageEffects[i]);
                }
            }

            applyTo.ShowInvulnerableTextTargetingThis(hitNumber);
        }

        else
        {
            List<Effect> effects = battleCharacter.character.GetAllEffects();
            for (int i = 0; i < effects.Count; i++)
            {
                if (effects[i].OnDamageEffectApplied(caster, damage, isAttackDamage, hitNumber))
                {
                    removals.Add(effects[i]);
                }
            }

            if (DoFX)
            {
                float affinityModifier = caster.character.GetAffinityDamageModifier(battleCharacter.character);
                string battleTextCategory = isCrit ? "critical damage" : "damage";
                string battleText = damage.ToString("0");

                // handle world space text
                if (queueText)
                {
                    BattleTextManager.InsertQueueWorldText(battleCharacter.battleChar.GetFixedMidPoint(0.0f), battleTextCategory, battleText, effectType.iconImage, battleCharacter.GetBattleTextQueueID(hitNumber), Mathf.Max(hitNumber, 0));
                }
                else
                {
                    BattleTextManager.StartWorldText(battleCharacter.battleChar.GetFixedMidPoint(0.0f), battleTextCategory, battleText, effectType.iconImage, battleCharacter.GetBattleTextQueueID(hitNumber), Mathf.Max(hitNumber, 0));
                }

                // Strong and weak affinity callouts appear only when the modifier differs from 1
                // by more than epsilon, and never in the intro battle.
                if (IntroTutorialManager.isIntroBattle == false)
                {
                    if (affinityModifier > 1f + Util.EPSILON)
                    {
                        BattleTextManager.StartWorldText(battleCharacter.battleChar.GetFixedMidPoint(0.0f), "strong damage", ScriptLocalization.Data_GSEffect_BattleText_Strong.ToUpper(), caster.character.affinityImage, 2);
                    }
                    else if (affinityModifier < 1f - Util.EPSILON)
                    {
                        BattleTextManager.StartWorldText(battleCharacter.battleChar.GetFixedMidPoint(0.0f), "weak damage", ScriptLocalization.Data_GSEffect_BattleText_Weak.ToUpper(), caster.character.affinityImage, 2);
                    }
                }
            }

            // apply to shield
            var shields = battleCharacter.character.GetEffectsOfType(EffectType.Shield);
            foreach (var shield in shields)
            {
                if (damage > shield.setAmount)
                {
                    damage -= shield.setAmount;
                    breakdown += "target's shield overwhelmed: " + damage + "\n";
                    // remove this shield, we're overwhelming it
                    removals.Add(shield);
                }
                else
                {
                    shield.setAmount -= damage;
                    damage = 0;
                    breakdown += "target's shield fully absorbed the damage: " + damage + "\n";
                    break;
                }
            }

            battleCharacter.ApplyDamage(caster, damage, triggerHit, breakdown, hitNumber);
        }

        // remove all applicable effects from the character
        foreach (var removal in removals)
        {
            battleCharacter.character.RemoveEffect(removal);
        }
    }

    /// <summary>
    /// Plays the type's in animation on the 2d overlay. The caster runs it as a coroutine.
    /// </summary>
    public virtual IEnumerator PlayInAnimation(bool loopOverride = false)
    {
        yield return Play2dAnimation(effectType.animationIn, loopOverride);
    }

    /// <summary>
    /// Despite the name, this destroys the whole 2d overlay, but only when it has a
    /// SkeletonAnimation child.
    /// </summary>
    public void StopInAnimation()
    {
        StopSpineAnimation(effect2dFXGameObject, effectType.animationIn);
    }

    public virtual IEnumerator PlayTickAnimation()
    {
        yield return Play2dAnimation(effectType.animationTick);
    }

    public virtual IEnumerator PlayFailAnimation()
    {
        Singleton<AudioManager>.Instance.PlayStatusEffectFail(type);
        yield return Play2dAnimation(effectType.animationFail);
    }

    /// <summary>
    /// Uses -1 as a "not ready" marker. The creation callback sets the wait, either the animation
    /// length or 0 when no overlay exists, and the coroutine polls each frame until it is set and
    /// then waits that long. Without FX, a 2d prefab or an animation name it ends at once.
    /// </summary>
    protected virtual IEnumerator Play2dAnimation(string animationName, bool loopOverride = false)
    {
        if (DoFX && effectType != null && effectType.prefab2d != null && animationName != null)
        {
            float duration = -1;
            InstantiateEffect2dFX(
                (GameObject go) =>
                {
                    if (go == null)
                    {
                        duration = 0f;
                    }
                    else
                    {
                        duration = PlayEffect2dSpineAnimation(animationName, loopOverride);
                    }
                });

            while (duration == -1)
            {
                yield return null;
            }

            yield return new WaitForSeconds(duration);
        }
        else
        {
            yield break;
        }
    }

    /// <summary>
    /// Plays on track 0 of a UI skeleton and returns the animation's full length, with no
    /// FX_WAIT_TIME_MULTIPLIER scaling.
    /// </summary>
    protected virtual float PlaySkeletonGraphicAnimation(Spine.Unity.SkeletonGraphic graphic, string animationName, bool loop = false)
    {
        Spine.Animation spineAnimation = graphic.AnimationState.Data.SkeletonData.FindAnimation(animationName);
        graphic.AnimationState.SetAnimation(0, spineAnimation, loop);

        return spineAnimation.duration;
    }

    /// <summary>
    /// Always reports through onComplete when one is given: the existing overlay, the new one, or
    /// null when the prefab fails to load or the effect is already cleaned up. A new overlay sits
    /// above the affected character's overhead panel, facing along the camera's forward direction
    /// flattened to the horizontal so it stays upright.
    /// </summary>
    protected virtual void InstantiateEffect2dFX(System.Action<GameObject> onComplete)
    {
        if (effect2dFXGameObject == null)
        {
            GameObject effect2dPrefab = DMBundleUtil.LoadAsset<GameObject>(effectType.prefab2d);
            if (effect2dPrefab != null)
            {
                if (cleanedUp)
                {
                    onComplete(null);
                }
                else
                {
                    effect2dFXGameObject = GameObject.Instantiate(effect2dPrefab);
                    BattleChar targetBattleChar = applyTo.GetComponent<BattleChar>();
                    effect2dFXGameObject.transform.SetParent(targetBattleChar.transform);
                    effect2dFXGameObject.transform.position = targetBattleChar.GetFixedOverheadPoint(BattleChar.OVER_OVERHEADPANEL_OFFSET);

                    Vector3 forward = Camera.main.transform.forward;
                    forward.y = 0f;
                    effect2dFXGameObject.transform.rotation = Quaternion.LookRotation(forward);
                    effect2dFXGameObject.transform.localScale = Vector3.one;

                    if (onComplete != null)
                    {
                        onComplete(effect2dFXGameObject);
                    }
                }
            }
            else
            {
                Debug.LogError("Could not instantiate 2d fx prefab: " + effectType.prefab2d);
                if (onComplete != null)
                {
                    onComplete(null);
                }
            }
        }
        else if (onComplete != null)
        {
            onComplete(effect2dFXGameObject);
        }
    }

    protected virtual void InstantiateEffectFX(bool isVisibleOverride = false)
    {
        if (DoFX || isVisibleOverride)
        {
            InstantiateEffectFXPrefab();
            InstantiateEffectFXMaterial();
        }
    }

    /// <summary>
    /// Applies the effect type's material to the affected character and keeps the returned handle
    /// for VFXCleanUp. With no material name it does nothing. A failed load only logs, and nothing
    /// is applied after cleanup.
    /// </summary>
    protected void InstantiateEffectFXMaterial()
    {
        // handle material
        string materialName = effectType.material;
        if (materialName == null) return;
        Material effectMaterial = DMBundleUtil.LoadAsset<Material>(materialName);
        if (effectMaterial == null)
        {
            Debug.LogError("Effect.InstantiateEffectFXMaterial: When applying the effect with id \"" + id + "\", the material \"" + effectType.material + "\" could not be loaded.");
            return;
        }

        if (!cleanedUp)
        {
            effectFXMaterialID = StatusEffects.ApplyEffect(applyTo.gameObject, effectMaterial);
        }
    }

    /// <summary>
    /// Spawns the persistent FX prefab and positions it. After cleanup this happens only if the
    /// subclass allows it through ShouldPlayFXAfterCleanUp.
    /// </summary>
    protected void InstantiateEffectFXPrefab()
    {
        // handle prefab
        if (effectType != null)
        {
            if (!string.IsNullOrEmpty(effectType.prefab))
            {
                GameObject effectPrefab = DMBundleUtil.LoadAsset<GameObject>(effectType.prefab);
                if (effectPrefab != null)
                {
                    if (!cleanedUp || ShouldPlayFXAfterCleanUp())
                    {
                        effectFXGameObject = GameObject.Instantiate(effectPrefab);
                        PositionEffectFXGameObject(applyTo, effectFXGameObject, effectType.prefabPosition);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Spawns a one-shot FX at the given character and schedules its destruction after its computed
    /// lifetime. It is not stored, so VFXCleanUp does not need to remove it.
    /// </summary>
    protected void InstantiateTriggeredFX(BattleCharacter battleCharacter, bool isVisibleOverride = false)
    {
        if (DoFX || isVisibleOverride)
        {
            if (effectType != null)
            {
                if (!string.IsNullOrEmpty(effectType.prefabTriggered))
                {
                    GameObject triggeredPrefab = DMBundleUtil.LoadAsset<GameObject>(effectType.prefabTriggered);
                    if (triggeredPrefab != null)
                    {
                        if (!cleanedUp || ShouldPlayFXAfterCleanUp())
                        {
                            GameObject clone = GameObject.Instantiate(triggeredPrefab);
                            UnityEngine.Object.Destroy(clone, GameUtil.CalculateEffectLifetime(clone));
                            PositionEffectFXGameObject(battleCharacter, clone, effectType.prefabTriggeredPosition);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Subclasses return true to keep FX spawning possible after CleanUp. The base version returns
    /// false.
    /// </summary>
    protected virtual bool ShouldPlayFXAfterCleanUp()
    {
        return false;
    }

    /// <summary>
    /// Parents the FX to the character and resets its local transform. Overhead puts it at the
    /// overhead panel point, Transform at the character root, MidMarkerCameraFacing at the
    /// camera-facing mid marker, and any other value at the mid marker.
    /// </summary>
    protected virtual void PositionEffectFXGameObject(BattleCharacter battleCharacter, GameObject fxGameObject, GSEffectType.PrefabPosition positioning)
    {
        if (battleCharacter == null) return;
        BattleChar targetBattleChar = battleCharacter.battleChar;
        switch (positioning)
        {
            case GSEffectType.PrefabPosition.Overhead:
                fxGameObject.transform.SetParent(targetBattleChar.transform);
                fxGameObject.transform.position = targetBattleChar.GetFixedOverheadPoint(BattleChar.OVER_OVERHEADPANEL_OFFSET);
                fxGameObject.transform.localRotation = Quaternion.identity;
                fxGameObject.transform.localScale = Vector3.one;
                break;
            case GSEffectType.PrefabPosition.Transform:
                fxGameObject.transform.SetParent(targetBattleChar.transform);
                fxGameObject.transform.localPosition = Vector3.zero;
                fxGameObject.transform.localRotation = Quaternion.identity;
                fxGameObject.transform.localScale = Vector3.one;
                break;
            case GSEffectType.PrefabPosition.MidMarkerCameraFacing:
                fxGameObject.transform.SetParent(targetBattleChar.cameraFacingMidmarker);
                fxGameObject.transform.localPosition = Vector3.zero;
                fxGameObject.transform.localRotation = Quaternion.identity;
                fxGameObject.transform.localScale = Vector3.one;
                break;
            default:
                fxGameObject.transform.SetParent(targetBattleChar.midMarker);
                fxGameObject.transform.localPosition = Vector3.zero;
                fxGameObject.transform.localRotation = Quaternion.identity;
                fxGameObject.transform.localScale = Vector3.one;
                break;
        }
    }

    protected float PlayEffectSpineAnimation(string animationName)
    {
        return PlaySpineAnimation(effectFXGameObject, animationName, false);
    }

    protected float PlayEffect2dSpineAnimation(string animationName, bool loopOverride = false)
    {
        return PlaySpineAnimation(effect2dFXGameObject, animationName, loopOverride);
    }

    /// <summary>
    /// Restarts track 0 with the named animation. It returns the animation's length scaled by
    /// FX_WAIT_TIME_MULTIPLIER, or 0 when the object, the SkeletonAnimation or the animation is
    /// missing, or when FX are off, so callers can always wait on the result.
    /// </summary>
    protected float PlaySpineAnimation(GameObject gameObject, string animationName, bool loopOverride = false)
    {
        if (gameObject == null)
        {
            Debug.LogError(GetType().Name + ".PlaySpineAnimation: Null effect.");
            return 0;
        }

        if (!DoFX) return 0f;

        Spine.Unity.SkeletonAnimation skeletonAnimation = gameObject.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();

        if (skeletonAnimation == null)
        {
            Debug.LogError(GetType().Name + ".PlaySpineAnimation: There is no SkeletonAnimation component on " + gameObject.name + ".  Does this have a SkeletonGraphic instead?");
            return 0;
        }

        skeletonAnimation.state.ClearTrack(0);
        skeletonAnimation.state.SetAnimation(0, animationName, loopOverride);

        var animationStateData = skeletonAnimation.skeletonDataAsset.GetAnimationStateData();
        var animation = animationStateData.skeletonData.FindAnimation(animationName);
        if (animation == null)
        {
            Debug.LogError(GetType().Name + ".PlaySpineAnimation: Could not find an animation named " + animationName + ".");
            return 0;
        }
        
        return animation.Duration * FX_WAIT_TIME_MULTIPLIER;
    }

    protected void StopSpineAnimation(GameObject gameObject, string animationName)
    {
        if (gameObject == null) return;

        Spine.Unity.SkeletonAnimation skeletonAnimation = gameObject.GetComponentInChildren<Spine.Unity.SkeletonAnimation>();

        if (skeletonAnimation == null)
        {
            return;
        }

        GameObject.Destroy(gameObject);
    }

    /// <summary>
    /// Starts every child particle system and returns the longest start lifetime, scaled. For
    /// example, lifetimes of 1.2 and 3 give about 2.0. It returns 0 without an FX object or when FX
    /// are off.
    /// </summary>
    protected float PlayParticleSystem()
    {
        if (effectFXGameObject == null)
        {
            return 0f;
        }

        if (!DoFX) return 0f;

        float result = 0;

        foreach (ParticleSystem eachParticleSystem in effectFXGameObject.GetComponentsInChildren<ParticleSystem>())
        {
            eachParticleSystem.Play();
            result = Mathf.Max(result, eachParticleSystem.startLifetime);
        }

        return result * FX_WAIT_TIME_MULTIPLIER;
    }

    protected void PlayTextWhenApplied(int hitNumber = -1)
    {
        PlayTextWhenApplied(null, hitNumber);
    }

    /// <summary>
    /// A null text falls back to the effect type's display name. A negative hitNumber starts the
    /// text immediately; otherwise it is queued with that hit.
    /// </summary>
    protected virtual void PlayTextWhenApplied(string text = null, int hitNumber = -1)
    {
        BattleChar targetBattleChar = applyTo.GetComponent<BattleChar>();
        Vector3 position = targetBattleChar.GetFixedMidPoint();
        string category = "status";
        if (text == null) text = effectType.localizedDisplayName;
        int battleTextQueueID = (reflectedFromTarget == null ? applyTo.GetBattleTextQueueID(hitNumber) : reflectedFromTarget.GetBattleTextQueueID(hitNumber));

        if (hitNumber < 0)
        {
            BattleTextManager.StartWorldText(position, category, text, effectType.iconImage, battleTextQueueID, hitNumber);
        }
        else
        {
            BattleTextManager.QueueWorldText(position, category, text, effectType.iconImage, battleTextQueueID, hitNumber);
        }
    }

    public void PlayRemovedText(string text, int hitNumber = -1)
    {
        BattleChar targetBattleChar = applyTo.GetComponent<BattleChar>();
        Vector3 position = targetBattleChar.GetFixedMidPoint();
        string category = "status";

        if (hitNumber < 0)
        {
            BattleTextManager.StartWorldText(position, category, text, effectType.iconImage, applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
        }
        else
        {
            BattleTextManager.QueueWorldText(position, category, text, effectType.iconImage, applyTo.GetBattleTextQueueID(hitNumber), hitNumber);
        }
    }

    /// <summary>
    /// Off when the source skill is disabled. Effects without a positive duration also switch off
    /// once the skill's owner is dead.
    /// </summary>
    public virtual bool isEnabled
    {
        get
        {
            if (!sourceSkill.isEnabled)
            {
                return false;
            }

            if (duration <= 0)
            {
                if (sourceSkill.character.isDead) return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Previews only effects that are certain to land, with a chance of about 1 or more. Buffs and
    /// debuffs are snapshotted and stacked onto the affected character, so later previews see them.
    /// A result other than -1 from ApplyEffectPreview becomes the next link's previousAmount.
    /// </summary>
    public void PreviewEffect(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
    {
        if (chance < 1f - Util.EPSILON) return;

        if (isBuffOrDebuff)
        {
            InitializeBuffOrDebuff();

            applyTo.character.StackEffect(this);
        }

        float result = ApplyEffectPreview(possibleTargets, primaryTarget);
        if (sequenceEffect != null && !Util.Approximately(result, -1))
        {
            sequenceEffect.previousAmount = result;
        }

        applyTo.SetValueUpdateRequired();
    }

    /// <summary>
    /// Returns -1 to mean the effect has no preview value, and PreviewEffect then leaves the
    /// sequence untouched.
    /// </summary>
    public virtual float ApplyEffectPreview(List<BattleCharacter> possibleTargets, BattleCharacter primaryTarget)
    {
        return -1;
    }

    public virtual void OnQueue() { }

    /// <summary>
    /// Also drops both sequence caches, so the chain and its first link are rebuilt from current
    /// data on next access.
    /// </summary>
    public override void ClearCache()
    {
        base.ClearCache();
        _sequence = null;
        _sequenceEffect = null;
    }
}
