/*
 * Answers feature-unlock questions from the shared static level-unlock table: the level a feature
 * unlocks at, its level-up image and text, and the visible features for a level. Each per-feature
 * getter builds its own dictionary from the table on first use, and OnClearStaticCache empties all
 * three so they rebuild. GetUnlocksForLevel scans the table on every call.
 */
using System.Collections.Generic;
using System.Linq;
using Core;

[System.Serializable]
public class GSLevelUnlock : GSStaticData<GSLevelUnlock>
{
	public int level;
	public string feature;
	public string levelUpSequenceImg;
	public string levelUpSequenceText;
	public int isVisible;
    
    // Create a lookup dictionary for each field requested at runtime to reduce order n operations.
    static Dictionary<string, int> s_ByFeature = new Dictionary<string, int>();
    static Dictionary<string, string> s_ImgByFeature = new Dictionary<string, string>();
    static Dictionary<string, string> s_LocStringByFeature = new Dictionary<string, string>();
    
    public static int ByFeature(string featureRequested)
    {
        if (s_ByFeature.Count <= 0)
        {
            // Rows with the same feature overwrite one another, so the last row in table order
            // wins.
            s_ByFeature = new Dictionary<string, int>(data.Count);
            foreach (var lvlUnlock in data.Values)
            {
                s_ByFeature[lvlUnlock.feature] = lvlUnlock.level;
            }
        }
        if (s_ByFeature.ContainsKey(featureRequested))
        {
            return s_ByFeature[featureRequested];
        }
        // An unknown feature returns 0, which a caller cannot tell apart from a row whose level is
        // 0.
        return 0;
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByFeature.Clear();
        s_ImgByFeature.Clear();
        s_LocStringByFeature.Clear();
    }

    public static string SpriteNameForFeature(string featureRequested)
    {
        if (s_ImgByFeature.Count <= 0)
        {
            s_ImgByFeature = new Dictionary<string, string>(data.Count);
            foreach (var lvlUnlock in data.Values)
            {
                s_ImgByFeature[lvlUnlock.feature] = lvlUnlock.levelUpSequenceImg;
            }
        }
        if (s_ImgByFeature.ContainsKey(featureRequested))
        {
            return s_ImgByFeature[featureRequested];
        }
        // An unknown feature gives an empty string rather than null.
        return string.Empty;
    }

    public static string LocStringForFeature(string featureRequested)
    {
        if (s_LocStringByFeature.Count <= 0)
        {
            s_LocStringByFeature = new Dictionary<string, string>(data.Count);
            foreach (var lvlUnlock in data.Values)
            {
                s_LocStringByFeature[lvlUnlock.feature] = lvlUnlock.levelUpSequenceText;
            }
        }
        if (s_LocStringByFeature.ContainsKey(featureRequested))
        {
            return s_LocStringByFeature[featureRequested];
        }
        return string.Empty;
    }
    
    public static List<string> GetUnlocksForLevel(int level)
    {
        List<string> features = new List<string>();
        foreach (var lvlUnlock in data.Values)
        {
            // Only rows whose isVisible is exactly 1 are listed. The list follows table order and
            // may be empty.
            if (lvlUnlock.level == level && lvlUnlock.isVisible == 1)
                features.Add(lvlUnlock.feature);
        }

        return features;
    }
}
