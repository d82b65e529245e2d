/*
 * Reward rows that give an item to a rank range in a tournament, for personal or guild standings.
 * On first lookup they are grouped by tournament ID and type into a cached dictionary, which
 * OnClearStaticCache empties.
 */
using System.Collections.Generic;
using System.Linq;

[System.Serializable]
public class GSTournamentEventReward : GSStaticData<GSTournamentEventReward>
{
    public string tournamentEventID;
    public TournamentType type;
    public int startRank;
    public int endRank;
    public int itemID;

    private static Dictionary<string, List<GSTournamentEventReward>> s_ByTournamentEventIDAndType = new Dictionary<string, List<GSTournamentEventReward>>();

    public static List<GSTournamentEventReward> ByTournamentEventIDAndType(string tournamentEventID, TournamentType type)
    {
        if (s_ByTournamentEventIDAndType.Count <= 0)
        {
            // The grouping runs only while the dictionary is empty. With no reward rows it stays
            // empty, so the grouping runs again on every call.
            s_ByTournamentEventIDAndType = GSStaticData<GSTournamentEventReward>.data
                .GroupBy(x => { return x.Value.tournamentEventID + "_" + x.Value.type; }, x => { return x.Value; })
                .ToDictionary(x => { return x.Key; }, x => { return x.ToList(); });

        }

        // The key joins the tournament ID and the enum member name with an underscore; for
        // example, tournament "t1" with type guild gives "t1_guild".
        string key = tournamentEventID + "_" + type;
        // A missing group returns null with a warning; the GSTournamentEvent reward getters turn
        // that into an empty list.
        if (s_ByTournamentEventIDAndType.Count <= 0 || !s_ByTournamentEventIDAndType.ContainsKey(key)) {
            UnityEngine.Debug.LogWarning("couldn't load the battles for " + tournamentEventID + " and type " + type);
            return null;
        }


        // The cached list itself is returned, so callers should copy it before changing it.
        return s_ByTournamentEventIDAndType[key];
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByTournamentEventIDAndType.Clear();
    }
}
