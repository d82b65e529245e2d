/*
 * Holds lifetime award rows read from JSON and picks the award tier for a rank within a linked
 * group. Both static lookups share a lazily built dictionary that groups rows by linking ID, and
 * OnClearStaticCache drops it so the next access regroups the current table. The instance getters
 * expose the private JSON fields, localize text and parse the hex colour on every read, and load
 * the effect prefab from a bundle.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class GSLifetimeAward : GSStaticData<GSLifetimeAward>
{
    [JsonProperty("linkingID")]
    private string m_LinkingID = string.Empty;
    [JsonProperty("iconImage")]
    private string m_IconImage = string.Empty;
    [JsonProperty("backgroundImage")] 
    private string m_BackgroundImage = string.Empty;
    [JsonProperty("minRank")]
    private int m_MinRank = 0;
    [JsonProperty("fxPrefab")] 
    private string m_FxPrefab = string.Empty;
    [JsonProperty("rankTextColor")] 
    private string m_RankTextColor = string.Empty;
    [JsonProperty("shortText")] 
    private string m_ShortText = string.Empty;
    [JsonProperty("nameText")]
    private string m_NameText = string.Empty;
    [JsonProperty("descriptionText")]
    private string m_DescriptionText = string.Empty;
    
    [System.NonSerialized]
    private GameObject m_FxPrefabObject = null;
    
#region Static data by linking id
    /// <summary>
    /// Maps each linking ID to its rows in table order. A null value means the dictionary has not
    /// been built yet.
    /// </summary>
    private static Dictionary<string, List<GSLifetimeAward>> s_ByLinkingID;
    private static Dictionary<string, List<GSLifetimeAward>> ByLinkingID
    {
        get
        {
            // Built once on first access; OnClearStaticCache drops it so the next access rebuilds it.
            if (s_ByLinkingID == null)
            {
                s_ByLinkingID = new Dictionary<string, List<GSLifetimeAward>>();
                foreach (var kvp in data)
                {
                    List<GSLifetimeAward> awards = null;
                    if (!s_ByLinkingID.TryGetValue(kvp.Value.LinkingID, out awards))
                    {
                        awards = new List<GSLifetimeAward>();
                        s_ByLinkingID.Add(kvp.Value.LinkingID, awards);
                    }
                    awards.Add(kvp.Value);
                }
            }
            return s_ByLinkingID;
        }
    }

    /// <summary>
    /// Yields nothing for an unknown linking ID. The awards come back typed as the non-generic
    /// static data base.
    /// </summary>
    public static IEnumerable<GSStaticData> GetAwardsByLinkingID(string linkingID)
    {
        List<GSLifetimeAward> awards = null;
        if (ByLinkingID.TryGetValue(linkingID, out awards))
        {
            for(int i = 0; i < awards.Count; ++i)
            {
                yield return awards[i];
            }
        }
        yield break;
    }

    /// <summary>
    /// MinRank works as an upper rank bound: among the awards with rank &lt;= MinRank, the one with
    /// the smallest MinRank wins. With MinRank values 10, 50 and 100, rank 7 gets the 10 award,
    /// rank 60 gets the 100 award, and rank 150 gets null.
    /// </summary>
    public static GSLifetimeAward GetAwardForRank(string linkingID, int rank)
    {
        List<GSLifetimeAward> awards = null;
        GSLifetimeAward award = null;
        if (ByLinkingID.TryGetValue(linkingID, out awards))
        {
            for (int i = 0; i < awards.Count; ++i)
            {
                if (rank <= awards[i].MinRank)
                {
                    // The strict < keeps the earlier award in list order when two awards share a
                    // MinRank.
                    if (award == null || awards[i].MinRank < award.MinRank)
                    {
                        award = awards[i];
                    }
                }
            }
        }
        return award;
    }

    protected override void OnClearStaticCache() { base.OnClearStaticCache(); s_ByLinkingID = null; }
    
#endregion

#region static data Getters

    public string LinkingID
    {
        get { return m_LinkingID; }
    }

    public string IconImage
    {
        get { return m_IconImage; }
    }

    public string BackgroundImage
    {
        get { return m_BackgroundImage; }
    }

    public Color RankTextColor
    {
        get { return ColorConstants.FromHex(m_RankTextColor); }
    }

    public int MinRank
    {
        get { return m_MinRank; }
    }

    public string LocalizedShortText
    {
        get { return LocUtil.Localize(m_ShortText); }
    }

    public string LocalizedName
    {
        get { return LocUtil.Localize(m_NameText); }
    }

    public string LocalizedDescription
    {
        get { return LocUtil.Localize(m_DescriptionText); }
    }

    public GameObject FxPrefab
    {
        get
        {
            // The loaded prefab is kept in the non-serialized field. An empty path or a null load
            // leaves the field null, so the next read evaluates this again.
            if (m_FxPrefabObject == null)
                m_FxPrefabObject = string.IsNullOrEmpty(m_FxPrefab) ? null : DMBundleUtil.LoadAsset<GameObject>(m_FxPrefab);
            return m_FxPrefabObject;
        }
    }

#endregion
    
}
