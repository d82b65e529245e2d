/*
 * Tooltip rows whose header and info text are localized on first read and then cached. A tooltip
 * can be set to show only once, which is stored in PlayerPrefs under a key for that tooltip.
 * MarkAsSeen writes the flag only for show-once tooltips, and CanBeShown reads it back.
 */
using PlayerPrefs = UnityEngine.PlayerPrefs;

[System.Serializable]
public class GSTooltip : GSStaticData<GSTooltip>
{
    private string m_LocalizedInfoText;

    private string m_LocalizedHeaderText;

    public string image;
    public string heroCard;
    public string heroToken;
    public bool onlyShowOnce;

    public string headerText = string.Empty;
    public string infoText = string.Empty;
    public string quantityText = string.Empty;

    public string localizedHeaderText
    {
        get
        {
            // The cache counts as missing while it is empty, so a key that localizes to an empty
            // string is localized again on every read. The setter can replace the cached text.
            if (string.IsNullOrEmpty(m_LocalizedHeaderText))
            {
                m_LocalizedHeaderText = LocUtil.Localize(headerText);
            }

            return m_LocalizedHeaderText;
        }
        set { m_LocalizedHeaderText = value; }
    }

    public string localizedInfoText
    {
        get
        {
            // Same lazy caching as the header; infoText is localized only when the cache is empty.
            if (string.IsNullOrEmpty(m_LocalizedInfoText)) { m_LocalizedInfoText = LocUtil.Localize(infoText); }

            return m_LocalizedInfoText;
        }
        set { m_LocalizedInfoText = value; }
    }

    private const string SEEN_TOOLTIP_PREFKEY = "SeenTooltipWithID_";

    public string seenTooltipPrefKey
    {
        // The key is the prefix followed by the row id, so each tooltip has its own flag.
        get { return Core.Str.Build(SEEN_TOOLTIP_PREFKEY, id); }
    }

    public static bool CanTooltipBeShown(string tooltipID)
    {
        GSTooltip tooltip = ByID(tooltipID);
        // An unknown tooltip id counts as not showable.
        if (tooltip == null) { return false; }
        return tooltip.CanBeShown();
    }

    public void MarkAsSeen()
    {
        // Tooltips that may show again store nothing.
        if (!onlyShowOnce) { return; }
        PlayerPrefs.SetInt(seenTooltipPrefKey, 1);
    }

    public bool CanBeShown()
    {
        // A missing key reads as 0, so a show-once tooltip stays showable until MarkAsSeen stores
        // 1.
        return onlyShowOnce ? PlayerPrefs.GetInt(seenTooltipPrefKey, 0) == 0 : true;
    }
}
