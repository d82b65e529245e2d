/*
 * Looks up guild gift definitions by their name_id through a static map built from all rows on
 * first use.
 */
using System;
using System.Collections.Generic;

/// Runtime representation of static data defined for a "GSGuildGifts".
[Serializable]
public class GSGuildGifts : GSStaticData<GSGuildGifts>
{
    static Dictionary<string, GSGuildGifts> s_ByNameId = new Dictionary<string, GSGuildGifts>();

    // Data

    public string name_id;
    public string title;
    public string desc;
    public string img;
    public bool show_giver;
    public int reward_item_id;
    public int priority;
    /// <summary>
    /// Defaults to the GotachBox skin when the data sets no chest art.
    /// </summary>
    public RewardSequenceScreen.Skintype chestArt = RewardSequenceScreen.Skintype.GotachBox;

    // Access

    public static GSGuildGifts ByNameId(string nameid)
    {
        if (data != null)
        {
            // Built on first use; OnClearStaticCache empties it so the next call rebuilds it.
            if (s_ByNameId.Count <= 0)
            {
                foreach (var gs in data.Values)
                {
                    // Rows with a repeated name_id are ignored after the first one enumerated, so
                    // Add never sees a duplicate key.
                    if (!s_ByNameId.ContainsKey(gs.name_id))
                    {
                        s_ByNameId.Add(gs.name_id, gs);
                    }
                }
            }

            if (s_ByNameId.ContainsKey(nameid))
            {
                return s_ByNameId[nameid];
            }
        }

        // Null data or an unknown name_id returns null without logging.
        return null;
    }

    protected override void OnClearStaticCache() { base.OnClearStaticCache(); s_ByNameId.Clear(); }
}
