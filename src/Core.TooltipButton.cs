using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Add to any UI object to get tooltip functionality.
/// Use in lieu of having the tooltip openener as a Button.
/// You can directly provide a tooltip string id, or you can provide a full GSTooltip object (ideal for dynamically generated tooltips for items or rewards)
/// </summary>
public class TooltipButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    /// <summary>
    /// The tooltip open path chooses, in order: a reward item id above 0, then a custom tooltip,
    /// then this id.
    /// </summary>
    [SerializeField] string m_TooltipID = string.Empty;                                 //< id of the GSTooltip to open
    [SerializeField] Tooltip m_UseSpecificTooltip;                                      //< override on which tooltip singleton object to use.  Defaults to Tooltip.Get()   
    [SerializeField] UnityEvent m_OnClick = new UnityEvent();                           //< user defined on click event
    [SerializeField] string m_RewardHeader = "TXT_SCRIPTS_Generic_Reward";              //< used exclusively when using the reward tool tip.
    [SerializeField] int m_RewardItemId = 0;
    GSTooltip m_CustomTooltip;
    bool m_InTouch;
    public bool m_JustCallback = false;
    public bool m_Interactable = true;

    /// <summary>
    /// OnClick 
    /// </summary>
    public UnityEvent OnClick
    {
        get { return m_OnClick; }
    }

    /// <summary>
    /// Sets this tooltip button to point towards a different Tooltip id.
    /// </summary>
    /// <param name="tooltipID">Tooltip I.</param>
    public void SetTooltip(string tooltipID)
    {
        m_TooltipID = tooltipID;
        // Clearing the custom tooltip makes the id take effect; the custom setters do not clear
        // the id, which only serves once the custom tooltip is cleared.
        m_CustomTooltip = null;
    }

    /// <summary>
    /// Sets this tooltip button to have a custom tooltip that's not preconfigured in the database.
    /// Example use is for reward sets or for consumable item tooltips.
    /// </summary>
    /// <param name="customTooltip">Custom tooltip.</param>
    public void SetCustomTooltip(GSTooltip customTooltip)
    {
        m_CustomTooltip = customTooltip;
    }

    /// <summary>
    /// Generates and sets up a custom tooltip using the provided information and format.
    /// </summary>
    /// <param name="localizedHeaderText">Localized header text.</param>
    /// <param name="localizedInfoText">Localized info text.</param>
    public void SetCustomTooltip(string localizedHeaderText, string localizedInfoText)
    {
        m_CustomTooltip = new GSTooltip();
        m_CustomTooltip.localizedHeaderText = localizedHeaderText;
        m_CustomTooltip.localizedInfoText = localizedInfoText;
    }

    /// <summary>
    /// Generates and sets up a custom tooltip with an image loaded from Resources/Icons using the provided information and format.
    /// </summary>
    /// <param name="localizedHeaderText">Localized header text.</param>
    /// <param name="localizedInfoText">Localized info text.</param>
    /// <param name="image">Filename of the image within Resources/Icons</param>
    public void SetCustomTooltipWithImage(string localizedHeaderText, string localizedInfoText, string image, string quantityText = null)
    {
        m_CustomTooltip = new GSTooltip();
        m_CustomTooltip.localizedHeaderText = localizedHeaderText;
        m_CustomTooltip.localizedInfoText = localizedInfoText;
        m_CustomTooltip.image = image;
        m_CustomTooltip.quantityText = quantityText;

    }

    /// <summary>
    /// A null or empty header keeps the previous one. An item id above 0 makes taps open the reward
    /// tooltip instead of this one.
    /// </summary>
    public void SetChanceTooltip(string header, int itemId)
    {
        if (!string.IsNullOrEmpty(header)) m_RewardHeader = header;
        m_RewardItemId = itemId;
    }

    /// <summary>
    /// Generates and sets up a custom tooltip with a hero token image for the provided character using the provided information and format.
    /// </summary>
    /// <param name="localizedHeaderText">Localized header text.</param>
    /// <param name="localizedInfoText">Localized info text.</param>
    /// <param name="characterID">Character identifier.</param>
    public void SetCustomTooltipWithHeroToken(string localizedHeaderText, string localizedInfoText, string characterID, string quantityText = null)
    {
        m_CustomTooltip = new GSTooltip();
        m_CustomTooltip.localizedHeaderText = localizedHeaderText;
        m_CustomTooltip.localizedInfoText = localizedInfoText;
        m_CustomTooltip.heroToken = characterID;
        m_CustomTooltip.quantityText = quantityText;
    }

    /// <summary>
    /// Generates and sets up a custom tooltip with a hero card image for the provided character using the provided information and format.
    /// </summary>
    /// <param name="localizedHeaderText">Localized header text.</param>
    /// <param name="localizedInfoText">Localized info text.</param>
    /// <param name="characterID">Character identifier.</param>
    public void SetCustomTooltipWithHeroCard(string localizedHeaderText, string localizedInfoText, string characterID)
    {
        m_CustomTooltip = new GSTooltip();
        m_CustomTooltip.localizedHeaderText = localizedHeaderText;
        m_CustomTooltip.localizedInfoText = localizedInfoText;
        m_CustomTooltip.heroCard = characterID;
    }

    #region IPointerDownHandler implementation
    public void OnPointerDown(PointerEventData eventData)
    {
        // A press on a non-interactable button is never tracked, so its release does nothing.
        m_InTouch = (true && m_Interactable);
    }

    #endregion

    #region IPointerExitHandler implementation
    public void OnPointerExit(PointerEventData eventData)
    {
        // Leaving the object cancels the press, so sliding off and releasing does not open
        // anything.
        m_InTouch = false;
    }
    public void ForceOff()
    {
        m_InTouch = false;
    } 

    #endregion
    #region IPointerUpHandler implementation
    public void OnPointerUp(PointerEventData eventData)
    {
        if (!m_InTouch)
        {
            return;
        }
        m_InTouch = false;

        if (!m_Interactable) return;

        // Releases that end a drag are ignored so scrolling a list does not open tooltips.
        if (!eventData.dragging)
        {
            if (m_JustCallback)
            {
                // In callback-only mode no tooltip opens, and this is the only path that still
                // needs no Tooltip instance.
                m_OnClick.Invoke();
                return;
            }

            // This check also applies to the reward path, which opens RewardTooltip rather than a
            // Tooltip.
            if (m_UseSpecificTooltip == null && null == Tooltip.Get())
            {
                Debug.LogError("TooltipButton.OnPointerUp: No tooltip to open.");
                return;
            }

            if (m_RewardItemId > 0)
            {
                RewardTooltip.Get().OpenTooltip(
                    DB.CraftingDB.FlattenItemQC(m_RewardItemId),
                    null,
                    m_RewardHeader);
            }
            else
            {
                Tooltip tooltip = (m_UseSpecificTooltip == null) ? Tooltip.Get() : m_UseSpecificTooltip;

                if (m_CustomTooltip == null)
                {
                    tooltip.OpenTooltip(m_TooltipID);
                }
                else
                {
                    tooltip.OpenTooltip(m_CustomTooltip);
                }

                // The click event fires after opening, but not on the reward path.
                m_OnClick.Invoke();
            }

        }
    }

    #endregion

    public void GenerateFromItem(GSItem item)
    {
        SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img, null);
    }

    public void GenerateFromCurrency(int currency)
    {
        switch (currency)
        {
            // Currency 1 maps to "Crowns"; every other value, including unknown ones, maps to
            // "Coins".
            case 1:
                SetTooltip("Crowns");
                break;
            default:
                SetTooltip("Coins");
                break;
        }
    }
}
