/*
 * Holds one effect-type definition loaded from JSON, with its enums read through EnumJsonConverter
 * and its display text localized after load. AllByType and FirstByType find definitions by effect
 * type through a static map from type to ids. That map is built from all loaded rows on first use
 * and discarded when the static cache is cleared, so the next lookup rebuilds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using Core;

/// Runtime representation of static data defined for a "GSEffectType".
[Serializable]
public class GSEffectType : GSStaticData<GSEffectType>
{
    [JsonConverter(typeof(EnumJsonConverter<EffectType>))]
    public EffectType type;
    [JsonConverter(typeof(EnumJsonConverter<StatType>))]
    public StatType  statAffected;
    public bool      isBeneficial;
    public bool      isDetrimental;
    public bool      isCleansable;
    public bool      isTransferable;
    public bool      canCrit;
    public string    displayName;
    public string    applyFloatingText;
    public string    description;
    public string    iconImage;
    public string    prefab;
    public string    prefab2d;
    public string    animationIn;
    public string    animationTick;
    public string    animationOut;
    public string    animationFail;
    public string    prefabTriggered;
    public string    procEffect;
    [JsonConverter(typeof(EnumJsonConverter<PrefabPosition>))]
    public PrefabPosition  prefabTriggeredPosition;
    public string    material;
    [JsonConverter(typeof(EnumJsonConverter<PrefabPosition>))]
    public PrefabPosition prefabPosition;
    public bool      canCallOutFailedChances;
    public bool useUnscaledBossHp;

    public int       maxStacks = -1;

    // LocalizedStrings

    public string    localizedDescription;
    public string    localizedDisplayName;
    public string    localizedApplyFloatingText;

    /// <summary>
    /// Null means the map is not built yet; a type with no rows has no key at all.
    /// </summary>
    [JsonIgnore]
    static Dictionary<EffectType, List<string>> idsByEffectType = null;

    [Serializable]
    public enum PrefabPosition
    {
        Transform,
        Overhead,
        MidMarker,
        MidMarkerCameraFacing
    }

    // Access

    public static List<GSEffectType> AllByType(EffectType type)
    {
        if (idsByEffectType == null)
        {
            // Sized to the row count and filled in the iteration order of data, which fixes the
            // order FirstByType sees.
            idsByEffectType = new Dictionary<EffectType, List<string>>(data.Count);

            foreach (var gs in data.Values)
            {
                if (!idsByEffectType.ContainsKey(gs.type))
                {
                    idsByEffectType[gs.type] = new List<string>();
                }

                idsByEffectType[gs.type].Add(gs.id);
            }
        }

        // A type with no rows returns null rather than an empty list, so callers must check for
        // both.
        if (!idsByEffectType.ContainsKey(type))
        {
            return null;
        }

        var list = new List<GSEffectType>();

        for (int i = 0; i < idsByEffectType[type].Count; i++)
        {
            // Ids are resolved again through ByID on every call, and an id that no longer resolves
            // is skipped rather than added as null.
            var gs = ByID(idsByEffectType[type][i]);

            if (gs != null)
            {
                list.Add(gs);
            }
        }

        return list;
    }

    public static GSEffectType FirstByType(EffectType type)
    {
        var list = AllByType(type);

        // Covers both the null returned for an unknown type and a list left empty by unresolved
        // ids.
        if (list != null && list.Count > 0)
        {
            return list[0];
        }

        return null;
    }

    // Runtime

    protected override void OnClearStaticCache()
    {
        // Dropping the map makes the next AllByType rebuild it from the reloaded data.
        idsByEffectType = null;
    }

    public override void PostRuntimeFill()
    {
        // Only non-empty keys are localized; otherwise the localized field keeps whatever it
        // already held.
        if (!Str.IsEmpty(displayName))
        {
            localizedDisplayName = LocUtil.Localize(displayName);
        }

        if (!Str.IsEmpty(description))
        {
            localizedDescription = LocUtil.Localize(description);
        }
    }
}
