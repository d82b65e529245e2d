using System;
using System.Collections.Generic;
using System.Linq;
using Core.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using Core;

/// Runtime representation of static data defined for a "GSExpEventPeriod".
[Serializable]
public class GSExpEventPeriod : GSStaticData<GSExpEventPeriod>
{
    public string periodID;

    public int timeOn;

    public int timeOff;
    // Access

    public static List<GSExpEventPeriod> GetAllOfPeriodID(string id)
    {
        // Scans every row on each call with no cache. Matching uses string equality, so a null id
        // matches rows with a null periodID.
        return data.Values.Where(x => x.periodID == id).ToList();
    }
}
