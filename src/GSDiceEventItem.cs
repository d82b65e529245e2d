/*
 * Groups dice event item rows by diceEventID on the first lookup, then answers later lookups from
 * that dictionary until the static cache is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class GSDiceEventItem : GSStaticData<GSDiceEventItem>
{
    public string diceEventID;
    public int itemID;
    public float xpMultiplier;

    private static Dictionary<string, List<GSDiceEventItem>> _byDiceEventID = null;
    public static List<GSDiceEventItem> ByDiceEventID (string diceEventID)
    {
        if (_byDiceEventID == null)    
        {
            _byDiceEventID = GSStaticData<GSDiceEventItem>.data.Values.GroupBy(x => x.diceEventID)
                                                                      .ToDictionary(x => x.Key, x => x.ToList());
        }
        // An ID with no rows gives null rather than an empty list, so callers must check before
        // iterating.
        return _byDiceEventID.ContainsKey(diceEventID) ? _byDiceEventID[diceEventID] : null;
    }


    protected override void OnClearStaticCache()
    {
        _byDiceEventID = null;
    }
}
