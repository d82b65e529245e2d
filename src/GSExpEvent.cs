using System;
using System.Collections.Generic;
using Core.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using Core;

/// Runtime representation of static data defined for a "GSExpEvent".
[Serializable]
public class GSExpEvent : GSEvent<GSExpEvent>
{
    public float BattleXP;

    public float PotionXP;

    public float QuestXP;
    
    public string periodID;

    // Access

    public static List<ExpEvent> GetSchedulablesForCurrentDate()
    {
        // Returns the ExpEvent instances whose schedule applies to the current date.
        return GSSchedule.GetSchedulablesForCurrentDate<ExpEvent>();
    }
}
