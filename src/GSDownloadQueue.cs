using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;


[System.Serializable]
public class GSDownloadQueue : GSStaticData<GSDownloadQueue>
{
    public string assetbundle;
    public string directory;

    public bool required;
    public bool waitForTutorial;

    public bool wifiOnly;


    /// <summary>
    /// An empty list doubles as the "not yet built" marker, so an empty data table is re-sorted on
    /// every call.
    /// </summary>
    private static List<GSDownloadQueue> s_SortedCache = new List<GSDownloadQueue>();

    /// <summary>
    /// Returns rows ordered by key with each digit run padded to 10 digits, so numeric parts
    /// compare as numbers; the same list instance is returned each time.
    /// </summary>
    public static List<GSDownloadQueue> sortedDownloadQueue()
    {
        if (s_SortedCache.Count <= 0)
        {
            // Without padding, "plasma_bundle_10" would be listed before "plasma_bundle_1".
            // Every number in the key is padded to 10 digits for sorting (plasma_bundle_10 becomes plasma_bundle_0000000010,
            // which always comes after plasma_bundle_0000000001), and the original entries are ordered by those padded keys.
            var ordered = GSStaticData<GSDownloadQueue>.data.Keys.ToList().OrderBy(x => Regex.Replace(x, "[0-9]+", match => match.Value.PadLeft(10, '0'))).ToList();
            s_SortedCache = new List<GSDownloadQueue>(ordered.Count);
            foreach (var text in ordered)
                s_SortedCache.Add(data[text]);
        }

        return s_SortedCache;
    }

    /// <summary>
    /// Same padding rule as the sort key: "a2b15" becomes "a0000000002b0000000015".
    /// </summary>
    public static string PadNumbers (string input)
    {
        return Regex.Replace(input, "[0-9]+", match => match.Value.PadLeft(10, '0'));
    }


    protected override void OnClearStaticCache ()
    {
        base.OnClearStaticCache();
        // Clears in place rather than replacing, so callers still holding the list see it empty
        // until the next sortedDownloadQueue call refills it.
        s_SortedCache.Clear();
    }
}
