/*
 * Holds static skill rows and resolves their effect ids into GSEffect records on demand. A static
 * index groups the row ids that share a skillID; it is rebuilt after OnClearStaticCache. Each
 * instance lazily caches its effect lists until ClearCache. The damage queries walk the caster
 * effect and the listed effects, together with their sequences.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System;
using Core;
using UnityEngine;

[Serializable]
public class GSSkill : GSStaticData<GSSkill>
{
	public string skillID;
	public string displayName;
	public string localizedDisplayName;
	public string upgradeDescription;
	public string localizedUpgradeDescription;
	public int awakenLevel;
	public int cooldown;
	public int numTargets;
	public SkillTargetType targetType;
	public bool isPassive;
	public int sameRaceRequired;
	public string effect1;
	public float fraction1;
	public string effect2;
	public float fraction2;
	public string effect3;
	public float fraction3;
	public string casterEffect1;
	public float casterFraction1;
	public string sequenceID;
	public string img;
	public string description;
	public string localizedDescription;
	public string controller;
	public bool aiUsable;


	[JsonIgnore]
	private List<GSEffect> _staticEffects = null;
	[JsonIgnore]
	private GSEffect _staticCasterEffect = null;
	[JsonIgnore]
	private List<GSEffect> _staticEffectsWithSequences = null;
    
    #region BySkillID


    /// <summary>
    /// Maps skillID to row ids, in data.Values order. init builds it, and it is null until then.
    /// </summary>
    static Dictionary<string, List<string>> idsBySkillID = null;

    /// <summary>
    /// Rebuilds the index from every loaded row. Rows with a null skillID are logged and left out.
    /// </summary>
    public static void init()
    {
        idsBySkillID = new Dictionary<string, List<string>>(GSStaticData<GSSkill>.data.Count);
        foreach (GSSkill skill in GSStaticData<GSSkill>.data.Values)
        {
            if (skill.skillID == null)
            {
                Debug.LogError("skillID for " + skill.id + " is null.  Skipping.");
                continue;
            }

            if (!idsBySkillID.ContainsKey(skill.skillID))
            {
                idsBySkillID[skill.skillID] = new List<string>();
            }
            idsBySkillID[skill.skillID].Add(skill.id);
        }
    }

    /// <summary>
    /// An unknown skillID returns null rather than an empty list. Each call builds a new list by
    /// looking up every row id.
    /// </summary>
    public static List<GSSkill> BySkillID(string skillID, bool overriden = false)
    {
        if (idsBySkillID == null)
            init();

        if (idsBySkillID.ContainsKey(skillID))
        {
            List<GSSkill> staticSkills = new List<GSSkill>();
            if (idsBySkillID[skillID] != null)
            {
                for (int i = 0; i < idsBySkillID[skillID].Count; ++i)
                {
                    staticSkills.Add( GSStaticData<GSSkill>.ByID(idsBySkillID[skillID][i]) );
                }
            }
            return staticSkills;
        }

        return null;
    }

    #endregion

    #region Effects

    public void CacheStaticEffects()
    {
        // The capacity counts non-null ids, but the adds below skip empty ids and ids with no
        // record. The list can therefore be shorter; it keeps the order effect1, effect2, effect3.
        int capacity = (effect1 == null ? 0 : 1) + (effect2 == null ? 0 : 1) + (effect3 == null ? 0 : 1);
        _staticEffects = new List<GSEffect>(capacity);
        if (!Str.IsEmpty(effect1))
        {
            GSEffect result = GSStaticData<GSEffect>.ByID(effect1);
            if (result != null)
                _staticEffects.Add(result);
        }
        if (!Str.IsEmpty(effect2))
        {
            GSEffect result = GSStaticData<GSEffect>.ByID(effect2);
            if (result != null)
                _staticEffects.Add(result);
        }
        if (!Str.IsEmpty(effect3))
        {
            GSEffect result = GSStaticData<GSEffect>.ByID(effect3);
            if (result != null)
                _staticEffects.Add(result);
        }
    }

    [JsonIgnore]
    public List<GSEffect> staticEffects
    {
        get
        {
            //load these lazily so effects can reference skills without error
            if (_staticEffects == null)
            {
                CacheStaticEffects();
            }
            return _staticEffects;
        }
    }

    [JsonIgnore]
    public GSEffect staticCasterEffect
    {
        // A missing record leaves the field null, so the lookup is repeated on every read.
        get
        {
            if (_staticCasterEffect == null && !Str.IsEmpty (casterEffect1)) {
				_staticCasterEffect = GSStaticData<GSEffect>.ByID(casterEffect1);
			}
			return _staticCasterEffect;
        }
    }

    /// <summary>
    /// The caster effect's expansion comes first, then each effect's expansion in order. Duplicates
    /// are kept.
    /// </summary>
    public List<GSEffect> FindAllPossibleStaticEffects()
    {
        List<GSEffect> list = new List<GSEffect>(10);
        if (staticCasterEffect != null)
        {
            list.AddRange(staticCasterEffect.FindAllPossibleStaticEffects());
        }

        for (int i = 0; i < staticEffects.Count; ++i)
        {
            list.AddRange(staticEffects[i].FindAllPossibleStaticEffects());
        }

        return list;
    }

	[JsonIgnore]
	public virtual GSSkill sequenceStaticSkill {
		get {
			// Looked up on every read, not cached.
			return sequenceID != null ? GSStaticData<GSSkill>.ByID (sequenceID) : null;
		}
	}
    #endregion

    #region useful functions

    [JsonIgnore]
	public bool doesDirectDamage
    {
        get
        {
            // True if the caster effect, any step of its sequence, any listed effect or any step
            // of that effect's sequence does direct damage. Nesting deeper than one sequence level
            // is not examined.
            if (staticCasterEffect != null) {
				
				if (staticCasterEffect.doesDirectDamage || staticCasterEffect.staticSequence.Any(y => y.doesDirectDamage)) {
					return true;
				}
			}
			return staticEffects.Any( x => x.doesDirectDamage || x.staticSequence.Any( y => y.doesDirectDamage));
		}
	}

    [JsonIgnore]
	public bool doesIndirectDamage
    {
        get
        {
			// Checks the same one level of sequences as doesDirectDamage, for indirect damage.
			if (staticCasterEffect != null) {
				
				if (staticCasterEffect.doesIndirectDamage || staticCasterEffect.staticSequence.Any(y => y.doesIndirectDamage)) {
					return true;
				}
			    for (int s = 0; s < staticCasterEffect.staticSequence.Count; ++s) {
					if (staticCasterEffect.staticSequence [s].doesIndirectDamage)
						return true;
				}
			}
			for (int x = 0; x < staticEffects.Count; x++) {
				if (staticEffects [x].doesIndirectDamage) {
					return true;
				}
				for (int s = 0; s < staticEffects [x].staticSequence.Count; ++s) {
					if (staticEffects [x].staticSequence [s].doesIndirectDamage)
						return true;
				}
			}

			return false;
        }
    }

    
    [JsonIgnore]
    public bool isAOE
    {
        get
        {
            // Any count other than 1, including 0, counts as area of effect.
            return (numTargets != 1);
        }
    }


    /// <summary>
    /// A list of the effects on this skill that contain sequences.
    /// </summary>
    [JsonIgnore]
    public List<GSEffect> staticEffectsWithSequences
    {
        get
        {
            // Holds the flattened staticSequence entries of each listed effect, not the effects
            // themselves, and leaves out the caster effect's sequence. It is cached until
            // ClearCache.
            if (_staticEffectsWithSequences == null)
            {
                _staticEffectsWithSequences = new List<GSEffect>();
                for (int i = 0; i < staticEffects.Count; ++i)
                {
                    _staticEffectsWithSequences.AddRange(staticEffects[i].staticSequence);
                }
            }
            return _staticEffectsWithSequences;
        }
    }
    #endregion


    protected override void OnClearStaticCache()
    {
        // Only the shared index is reset; per-instance effect caches survive until ClearCache.
        idsBySkillID = null;
    }

    /// <summary>
    /// Clears the three per-instance caches, so the next read resolves the effect ids again.
    /// </summary>
    public virtual void ClearCache()
    {
        _staticEffects = null;
        _staticCasterEffect = null;
        _staticEffectsWithSequences = null;
    }
    
    /// <summary>
    /// Each localized field is written only when its source key is non-empty, so otherwise it keeps
    /// whatever value it had.
    /// </summary>
    public override void PostRuntimeFill()
    {
        if(!Core.Str.IsEmpty(displayName))
            localizedDisplayName = LocUtil.Localize(displayName);

        if (!Core.Str.IsEmpty(upgradeDescription))
            localizedUpgradeDescription = LocUtil.Localize(upgradeDescription);

        if (!Core.Str.IsEmpty(description))
            localizedDescription = LocUtil.Localize(description);
    }

}
