/*
 * Shows a map's rule tooltip in a zoop-animated panel. DisplayMapRule looks the tooltip up by the
 * map's ruleTooltipID, if it may be shown, and zooms the panel in. ButtonClose marks it seen,
 * clears it and zooms the panel out.
 */
using UnityEngine;
using UnityEngine.UI;


public class MapRulePanel : MonoBehaviour
{
    public Text                 m_FullHeaderText                    = null;
    public Text                 m_FullInfoText                      = null;
    public Text                 m_SectionalHeaderText               = null;
    public Text                 m_SectionalInfoText                 = null;
    public Text                 m_QuantityText                      = null;
    public SpriteSwapper        m_Image                             = null;
    public SimpleCharacterPortrait m_HeroCard                       = null;
    public GameObject           m_HeroToken                         = null;
    public SpriteSwapper        m_HeroTokenImage                    = null;

    private GSTooltip            m_DisplayedMapRule                  = null;
    
    
    public void DisplayMapRule( DB.MapDB.MapItem map)
    {
        // Returns without storing anything, so IsDisplayingRule stays false.
        if(!GSTooltip.CanTooltipBeShown(map.ruleTooltipID))
        {
            return;
        }

        m_DisplayedMapRule = GSStaticData<GSTooltip>.ByID(map.ruleTooltipID);

        ZoopAnimation.StartZoop(gameObject, true);
    }

    public bool IsDisplayingRule()
    {
        return m_DisplayedMapRule != null;
    }

    public void ButtonClose()
    {
        // Expects a rule to be stored. IsDisplayingRule reports false once the field is cleared.
        m_DisplayedMapRule.MarkAsSeen();
        m_DisplayedMapRule = null;

        ZoopAnimation.StartZoop(gameObject, false);
    }


    void Awake()
    {
        // Starts hidden unless a rule was stored before Awake ran.
        if (!IsDisplayingRule())
        {
            gameObject.SetActive(false);
        }
    }
}
