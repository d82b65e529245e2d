using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// An effect on a character, summon, or enemy.
/// </summary>
[System.Serializable]
public class GSEffect : GSStaticData<GSEffect>
{
    public string typeID;

    /// <summary>
    /// Stat that is affected. This allows the effect resovler to apply the proper stat changes. It tells us WHICH stat changes. It stacks with other effects affecting the same stat.
    /// use 'hp' for heal or damage (for example, use this while typeID is 'Damage').
    /// </summary>
    [JsonConverter(typeof(EnumJsonConverter<StatType>))]
    public StatType statAffected;
    [JsonConverter(typeof(EnumJsonConverter<StatType>))]
    public StatType statSource;
    public int duration;
    public string sequenceID;
    public string effectID;     // secondary effect ID, used to apply any secondary effects (ie, stuns, aura buffs, etc).
    // also used by skills to select the effect table used by random effects.
    public int stacksRequired; // number of stacked stat effects required for this applicaiton.
    [JsonConverter(typeof(EnumJsonConverter<EffectType>))]
    public EffectType resistanceType;

    /// <summary>
    /// To collect extra information about an effect, some display-only effects store their unique information here.
    /// </summary>
    public string property;     // used by special effects (e.g., SneaKapow, TimeSpiral, OnScreenMessage, etc.). For example SneaKapow's ID is stored in this variable.
    public string elseSequenceID;       // alternative to 'sequenceID', used by sequenceElseStaticEffect.
    public bool overrideFactors;

    [System.NonSerialized, JsonIgnore]
    public Effect sourceAura;

    // calculated fields
    [System.NonSerialized, JsonIgnore]
    protected GSEffectType _effectType = null;
    [JsonIgnore]
    public EffectType type
    {
        get
        {
            // Looks the type up by typeID on each access rather than using the cached effectType;
            // an unknown typeID yields EffectType.None.
            if (GSStaticData<GSEffectType>.ByID(typeID) != null)
                return GSStaticData<GSEffectType>.ByID(typeID).type;
            return EffectType.None;
        }
    }

    [JsonIgnore]
    public virtual bool doesDirectDamage
    {
        get
        {
            return statAffected == StatType.hp && type == EffectType.Damage;
        }
    }

    [JsonIgnore]
    public virtual bool doesIndirectDamage
    {
        get
        {
            // charge up and counter still do damage, despite producing an effect and nothing else
            if (type == EffectType.ChargeUp || type == EffectType.Counter)
            {
                GSSkill sequenceSkill = GSStaticData<GSSkill>.ByID(sequenceID);
                if (sequenceSkill != null)
                    return sequenceSkill.doesDirectDamage;
            }
            return statAffected == StatType.hp && type == EffectType.Damage;
        }
    }

    [JsonIgnore]
    public virtual bool hasNoDirectEffect
    {
        get
        {
            return false;
        }
    }

    [JsonIgnore]
    public virtual bool appliesNonSequenceEffects
    {
        get
        {
            return false;
        }
    }

    [JsonIgnore]
    public virtual bool canCrit
    {
        get
        {
            return effectType != null && effectType.canCrit;
        }
    }

    [JsonIgnore]
    public virtual bool isHeal
    {
        get
        {
            return statAffected == StatType.hp && type == EffectType.Heal;
        }
    }

    [JsonIgnore]
    public virtual bool isImmediateHeal
    {
        get
        {
            return isHeal && duration == 0;
        }
    }

    [JsonIgnore]
    public virtual bool isRevive
    {
        get
        {
            return type == EffectType.Revive || type == EffectType.Deathless;
        }
    }

    [JsonIgnore]
    public bool isBuffOrDebuff {
        get {
            return isBeneficial || isDetrimental;
        }
    }

    [JsonIgnore]
    public bool isBeneficial
    {
        get
        {
            return effectType != null && effectType.isBeneficial;
        }
    }

    [JsonIgnore]
    public bool isDetrimental
    {
        get
        {
            return effectType != null && effectType.isDetrimental;
        }
    }

    [JsonIgnore]
    public virtual bool isCleansable
    {
        get
        {
            // Effects applied by an aura can never be cleansed individually, whatever the effect
            // type allows.
            return effectType != null && effectType.isCleansable && !isAuraApplication;
        }
    }

    [JsonIgnore]
    public virtual bool isTransferable
    {
        get
        {
            // Likewise, aura-applied effects are never transferable.
            return effectType != null && effectType.isTransferable && !isAuraApplication;
        }
    }

    [JsonIgnore]
    public virtual bool rendersInactive
    {
        get
        {
            return false;
        }
    }

    [JsonIgnore]
    public virtual bool preventsHealing
    {
        get
        {
            return false;
        }
    }

    [JsonIgnore]
    public virtual bool preventsDamage
    {
        get
        {
            return false;
        }
    }

    [JsonIgnore]
    public virtual bool isPermanent
    {
        get
        {
            // A negative duration means permanent; zero is treated as immediate, as in
            // isImmediateHeal.
            return duration < 0;
        }
    }

    [JsonIgnore]
    public virtual bool isAura
    {
        get
        {
            return (type == EffectType.EnemiesAura || type == EffectType.AlliesInclusiveAura || type == EffectType.AlliesExclusiveAura || type == EffectType.IndividualAura);
        }
    }

    [JsonIgnore]
    public virtual bool isAuraApplication
    {
        get
        {
            return sourceAura != null;
        }
    }

    [JsonIgnore]
    public virtual bool storesAmount
    {
        get
        {
            return false;
        }
    }

    [JsonIgnore]
    public virtual GSEffect sequenceStaticEffect
    {
        get
        {
            // For ChargeUp and Counter, sequenceID names a skill, not an effect, so it is not
            // followed as an effect chain here.
            return type != EffectType.ChargeUp && type != EffectType.Counter && sequenceID != null ? GSStaticData<GSEffect>.ByID(sequenceID) : null;
        }
    }

    [JsonIgnore]
    public virtual GSEffect sequenceElseStaticEffect
    {
        get
        {
            return type != EffectType.ChargeUp && type != EffectType.Counter && elseSequenceID != null ? GSStaticData<GSEffect>.ByID(elseSequenceID) : null;
        }
    }

    [JsonIgnore]
    public virtual bool countsAsActionControllerHit
    {
        get
        {
            return false;
        }
    }

    [JsonIgnore]
    public GSEffectType effectType
    {
        get
        {
            // Cached on first read; if the type is missing, the null result is not cached and the
            // lookup is retried each time.
            if (_effectType == null)
            {
                _effectType = LookupEffectType();
            }
            return _effectType;
        }
    }

    public GSEffect()
    {
    }

    /// <summary>
    /// Share of the source stat used, e.g. 0.5 of a 200 defense gives 100.
    /// </summary>
    public float statSourceFraction = 1f; // how much of the stat calculation do we use? (ie, a buff may be based off of defense (source), and may take up 50% (or 25%) of that defense.
    [JsonConverter(typeof(EnumJsonConverter<EffectTargetType>))]
    public EffectTargetType statAffectedTarget = EffectTargetType.Target;
    [JsonConverter(typeof(EnumJsonConverter<EffectTargetType>))]
    public EffectTargetType statSourceTarget = EffectTargetType.Caster;
    /// <summary>
    /// 1 means the effect always procs.
    /// </summary>
    public float chance = 1f; // odds that this effect will proc (if false, actions applying this effect will score a miss)
    public float sequenceFraction = 1f;
    public float chanceToResist = 1f;
    public bool isVisible = true;



    [System.NonSerialized, JsonIgnore]
    private List<GSEffect> _staticSequence;
    [JsonIgnore]
    public List<GSEffect> staticSequence
    {
        get
        {
            // Built once per instance and kept until ClearCache; the first entry is always this
            // effect.
            if (_staticSequence == null)
            {
                _staticSequence = new List<GSEffect>() { this };
                GSEffect cur = sequenceStaticEffect;

                while (cur != null)
                {
                    // A repeated ID means the chain loops; the list is cut before the repeat so it
                    // stays finite.
                    if (_staticSequence.Any(x => x.id == cur.id))
                    {
                        Debug.LogError("infinite sequence loop detected.  while determining " + id + "'s sequence, found that " + cur.id + " is already part of the sequence.");
                        break;
                    }
                    _staticSequence.Add (cur);
                    cur = cur.sequenceStaticEffect;
                }
            }

            return _staticSequence;
        }
    }

    /// <summary>
    /// Collects this effect's chain plus effects reached through ChargeUp/Counter skills and
    /// through effectID on effects that apply non-sequence effects, recursing into each.
    /// </summary>
    public List<GSEffect> FindAllPossibleStaticEffects ()
    {
        List<GSEffect> possibilities = new List<GSEffect>(staticSequence);
        // The bound is the chain length, so only the chain entries are expanded; appended results
        // are not revisited, though they were already expanded by the recursive call.
        for (int i = 0; i < staticSequence.Count; i++)
        {
            // charge up and counter still do damage in the original action, despite producing an effect and nothing else
            // we need to track down the sequence skill that was executed by the ChargeUp/Counter to figure out what effects were applied
            if (possibilities[i].type == EffectType.ChargeUp || possibilities[i].type == EffectType.Counter)
            {
                GSSkill sequenceSkill = GSStaticData<GSSkill>.ByID(possibilities[i].sequenceID);
                if (sequenceSkill != null)
                    possibilities.AddRange(sequenceSkill.FindAllPossibleStaticEffects());
            }

            // Some effects apply further effects through their effectID rather than their sequence.
            if (possibilities[i].appliesNonSequenceEffects)
            {
                // Recursion here has no loop guard beyond staticSequence, so effectID cycles
                // between effects would recurse without end.
                GSEffect appliedEffect = GSStaticData<GSEffect>.ByID(possibilities[i].effectID);
                if (appliedEffect != null)
                    possibilities.AddRange(appliedEffect.FindAllPossibleStaticEffects());
            }
        }

        return possibilities;
    }

    protected virtual GSEffectType LookupEffectType()
    {
        return GSStaticData<GSEffectType>.ByID(typeID);
    }

    /// <summary>
    /// Clears both derived caches so they are rebuilt after static data reloads.
    /// </summary>
    public virtual void ClearCache()
    {
        _effectType = null;
        _staticSequence = null;
    }
}
