using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One panel that shows either full text or a sectional layout (hero card, hero token or image
/// beside header and info text). Non-embedded instances register as the shared singleton; embedded
/// ones are placed by their own layout.
/// </summary>
public class Tooltip : MonoBehaviour
{
    public bool m_EmbeddedTooltip;
    public ZoopAnimation m_MainPanel;
    public Text m_FullHeaderText;
    public Text m_FullInfoText;
    public Text m_SectionalHeaderText;
    public Text m_SectionalInfoText;
    public Text m_QuantityText;
    public SpriteSwapper m_Image;
    public SimpleCharacterPortrait m_HeroCard;
    public GameObject m_HeroToken;
    public SpriteSwapper m_HeroTokenImage;
    public bool m_CloseOnTap = true;
    public VerticalLayoutGroup m_VerticalLayoutGroup;

    /// RectTransform of this tooltip
    RectTransform m_TooltipRectTransform;

    /// RectTransform of the main panel (which is resized on tooltip open)
    RectTransform m_MainPanelRectTransform;

    /// GSTooltip of the tooltip which is currently being displayed
    GSTooltip m_CurrentTooltip;

    /// Positional override of the tooltip on open call.  Default behaviour is to follow the mouse.
    Vector2 m_PositionOverride = Vector2.one * -1f;

    /// If non-null the tooltip will be auto closed after the number of seconds elapses.
    float? m_TooltipTimer;

    /// <summary>
    /// Returns the last non-embedded Tooltip that ran Awake, or null once that Tooltip has been
    /// destroyed.
    /// </summary>
    public static Tooltip Get()
    {
        return s_Singleton;
    }

    /// <summary>
    /// Causes the tooltip to open with the provided id.
    /// </summary>
    /// <param name="tooltipID">Tooltip identifier.</param>
    public void OpenTooltip(string tooltipID)
    {
        GSTooltip tooltip = GSStaticData<GSTooltip>.ByID(tooltipID);
        if (tooltip == null)
        {
            // An unknown id only logs; any tooltip already open stays open because CloseTooltip is
            // not reached.
            Debug.LogError("Tooltip.OpenTooltip: Tooltip id \"" + tooltipID + "\" on GameObject " + gameObject.name + " does not exist in the tooltip database.", gameObject);
        }
        else
        {
            OpenTooltip(tooltip);
        }
    }

    /// <summary>
    /// Causes the tooltip to open with the provided GSTooltip.
    /// </summary>
    /// <param name="tooltip">Tooltip.</param>
    public void OpenTooltip(GSTooltip tooltip)
    {
        // A tooltip that may not be shown leaves the current one open and keeps any pending timer
        // or position override for the next open call.
        if (tooltip.CanBeShown() == false)
        {
            return;
        }

        // Closing first marks the previous tooltip as seen and clears the timer, so the duration
        // overloads must set m_TooltipTimer only after this point, which they do by setting it
        // after calling in here.
        CloseTooltip();
        DisplayTooltip(tooltip);
    }

    /// <summary>
    /// Causes the tooltip to open at a specific point (usually world space).
    /// </summary>
    /// <param name="tooltipId">Tooltip identifier.</param>
    /// <param name="position">Position (convertible to screen space).</param>
    public void OpenTooltip(string tooltipId, Vector3 position)
    {
        Canvas cachedCanvas = GetComponent<Canvas>();
        // The position is divided by the canvas scale factor because it is written straight to
        // anchoredPosition, which is in canvas units; with scale 2, a point at (800, 400) becomes
        // (400, 200).
        m_PositionOverride = position / cachedCanvas.scaleFactor;
        OpenTooltip(tooltipId);
    }

    /// <summary>
    /// Causes the tooltip to open with the provided id and auto close after the duration elapses.
    /// </summary>
    /// <param name="tooltipID">Tooltip identifier.</param>
    /// <param name="duration">Duration (seconds).</param>
    public void OpenTooltip(string tooltipID, float duration)
    {
        // Stored after opening, since CloseTooltip inside OpenTooltip(GSTooltip) resets it.
        OpenTooltip(tooltipID);
        if (m_CurrentTooltip != null && m_CurrentTooltip.id == tooltipID)
        {
            m_TooltipTimer = duration;
        }
    }

    /// <summary>
    /// Causes the tooltip to open with the provided GSTooltip and auto close after the duration elapses.
    /// </summary>
    /// <param name="tooltip">Tooltip.</param>
    /// <param name="duration">Duration (seconds).</param>
    public void OpenTooltip(GSTooltip tooltip, float duration)
    {
        OpenTooltip(tooltip);
        if (m_CurrentTooltip == tooltip)
        {
            m_TooltipTimer = duration;
        }
    }

    /// <summary>
    /// Causes the tooltip to close.
    /// </summary>
    public void CloseTooltip()
    {
        // Only a tooltip that was actually displayed is marked as seen.
        if (m_CurrentTooltip != null)
        {
            m_CurrentTooltip.MarkAsSeen();
        }

        m_TooltipTimer = null;
        m_CurrentTooltip = null;

        // The closing animation can only run on an active object; when inactive the panel is
        // hidden at once instead.
        if (gameObject.activeInHierarchy)
        {
            m_MainPanel.ZoopEvent(false);
        }
        else
        {
            m_MainPanel.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Determines if the tooltip is currently open.
    /// </summary>
    /// <returns>true if the tooltip is currently open.</returns>
    public bool IsOpen()
    {
        // Open means a tooltip is assigned, even while the panel is still animating in or out.
        return (m_CurrentTooltip != null);
    }

    /// <summary>
    /// Sets up the tooltip to display contents from the GSTooltip argument.
    /// </summary>
    /// <param name="tooltip">Tooltip.</param>
    void DisplayTooltip(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }

        m_CurrentTooltip = tooltip;

        // The first non-empty of hero card, hero token and image wins; the others are ignored.
        // With none, the full-text style is used.
        if (!Core.Str.IsEmpty(m_CurrentTooltip.heroCard))
        {
            InitializeSectionalText(m_CurrentTooltip);
            SetHeroCard(m_CurrentTooltip);
        }
        else if (!Core.Str.IsEmpty(m_CurrentTooltip.heroToken))
        {
            InitializeSectionalText(m_CurrentTooltip);
            SetHeroToken(m_CurrentTooltip);
        }
        else if (!Core.Str.IsEmpty(m_CurrentTooltip.image))
        {
            InitializeSectionalText(m_CurrentTooltip);
            SetImage(m_CurrentTooltip);
        }
        else
        {
            InitializeFullText(m_CurrentTooltip);
        }

        // Calculate layout
        m_MainPanel.gameObject.SetActive(true);
        // The panel is briefly enabled and canvases rebuilt so its rect has the new content size
        // before positioning, then hidden again so the open animation starts from hidden.
        Canvas.ForceUpdateCanvases();
        m_MainPanel.gameObject.SetActive(false);

        // Position back at the mouse
        if(!m_EmbeddedTooltip)
            PositionTooltipAtTap();
        
        m_MainPanel.ZoopEvent(true);
    }

    /// <summary>
    /// Moves the tooltip such that it follows the mouse.  Adapts the position such that it will remain entirely onscreen.
    /// </summary>
    void PositionTooltipAtTap()
    {
        if (m_TooltipRectTransform == null)
        {
            m_TooltipRectTransform = GetComponent<RectTransform>();
        }

        if (m_MainPanelRectTransform == null)
        {
            m_MainPanelRectTransform = m_MainPanel.GetComponent<RectTransform>();
        }

        // Mouse and screen values are in pixels, so they are divided by the canvas scale to match
        // anchoredPosition units.
        float canvasScale = Core.Util.GetCanvasScale(m_TooltipRectTransform);

        // (-1, -1) marks "no override"; an override exactly at (-1, -1) would be treated as none.
        if (m_PositionOverride == Vector2.one * -1f)
        {
            // Clamps keep the panel on screen with a 2-unit margin: x never drops below the panel
            // width, as the panel extends left of its anchor, and y never exceeds screen height
            // minus panel height, as it extends upward. If the panel is larger than the screen the
            // bounds cross and Mathf.Clamp returns the lower one.
            m_TooltipRectTransform.anchoredPosition = new Vector2(Mathf.Clamp(Input.mousePosition.x / canvasScale - 5f, m_MainPanelRectTransform.rect.width + 2f, Screen.width / canvasScale - 2f),
                                                                  Mathf.Clamp(Input.mousePosition.y / canvasScale + 5f, 2f, Screen.height / canvasScale - m_MainPanelRectTransform.rect.height - 2f));
        }
        else
        {
            m_TooltipRectTransform.anchoredPosition = m_PositionOverride;
            // The override applies to one open only and is reset afterwards.
            m_PositionOverride = Vector2.one * -1f;
        }
    }

    /// <summary>
    /// Sets up the tooltip for "Full info text" style.
    /// </summary>
    /// <param name="tooltip">Tooltip.</param>
    void InitializeFullText(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }

        m_FullHeaderText.gameObject.SetActive(true);
        m_FullInfoText.gameObject.SetActive(true);
        m_SectionalHeaderText.gameObject.SetActive(false);
        m_SectionalInfoText.gameObject.SetActive(false);
        m_Image.gameObject.SetActive(false);
        m_QuantityText.gameObject.SetActive(false);
        m_HeroCard.gameObject.SetActive(false);
        m_HeroToken.gameObject.SetActive(false);

        if (m_VerticalLayoutGroup != null)
        {
            m_VerticalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
            // Full text is centred with narrow left padding; the sectional style uses 120 to leave
            // room for the picture on the left.
            m_VerticalLayoutGroup.padding.left = 16;
        }

        LocUtil.AssignText(m_FullHeaderText, tooltip.localizedHeaderText);
        LocUtil.AssignText(m_FullInfoText, tooltip.localizedInfoText);
    }

    /// <summary>
    /// Sets up the tooltip for "Sectional" style.  Sectional styles may have:
    /// Hero Card, Hero Token, Image, Header and/or information text.
    /// </summary>
    /// <param name="tooltip">Tooltip.</param>
    void InitializeSectionalText(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }

        m_FullHeaderText.gameObject.SetActive(false);
        m_FullInfoText.gameObject.SetActive(false);
        m_SectionalHeaderText.gameObject.SetActive(true);
        m_SectionalInfoText.gameObject.SetActive(true);
        m_QuantityText.gameObject.SetActive(false);
        m_Image.gameObject.SetActive(false);
        m_HeroCard.gameObject.SetActive(false);
        m_HeroToken.gameObject.SetActive(false);

        if (m_VerticalLayoutGroup != null)
        {
            m_VerticalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
            m_VerticalLayoutGroup.padding.left = 120;
        }

        LocUtil.AssignText(m_SectionalHeaderText, tooltip.localizedHeaderText);
        LocUtil.AssignText(m_SectionalInfoText, tooltip.localizedInfoText);
    }

    /// <summary>
    /// Sets up the tooltip sectional to display an image.
    /// </summary>
    /// <param name="tooltip">Tooltip.</param>
    void SetImage(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }

        // The quantity label only shows when quantity text is set.
        m_QuantityText.gameObject.SetActive(!Core.Str.IsEmpty(tooltip.quantityText));
        m_QuantityText.text = tooltip.quantityText;
        m_Image.gameObject.SetActive(true);
        m_Image.SetSprite( tooltip.image );
    }

    /// <summary>
    /// Sets up the tooltip sectional to display a hero token.
    /// </summary>
    /// <param name="tooltip">Tooltip.</param>
    void SetHeroToken(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }

        m_QuantityText.gameObject.SetActive(!Core.Str.IsEmpty(tooltip.quantityText));
        m_QuantityText.text = tooltip.quantityText;
        m_HeroToken.gameObject.SetActive(true);

        GSCharacter character = GSStaticData<GSCharacter>.ByID(tooltip.heroToken);
        if (character == null)
        {
            // With an unknown id the token frame stays visible with whatever sprite it had before.
            Debug.LogError("Tooltip.InitializeWithHeroToken: Invalid character id \"" + tooltip.heroToken + "\" for hero token on tooltip with id \"" + tooltip.id + "\"");
        }
        else
        {
            m_HeroTokenImage.SetSprite( character.image );
        }
    }

    /// <summary>
    /// Sets up the tooltip sectional to display a hero card.
    /// </summary>
    /// <param name="tooltip">Tooltip.</param>
    void SetHeroCard(GSTooltip tooltip)
    {
        if (tooltip == null)
        {
            return;
        }

        m_HeroCard.gameObject.SetActive(true);

        GSCharacter character = GSStaticData<GSCharacter>.ByID(tooltip.heroCard);
        if (character == null)
        {
            Debug.LogError("Tooltip.InitializeWithHeroToken: Invalid character id \"" + tooltip.heroCard + "\" for hero card on tooltip with id \"" + tooltip.id + "\"");
        }
        else
        {
            m_HeroCard.InitializeStaticCharacter(character, string.Empty);
        }
    }

    static Tooltip s_Singleton = null;
    /// <summary>
    /// The panel starts hidden so nothing shows until a tooltip is opened.
    /// </summary>
    void Awake()
    {
        if(!m_EmbeddedTooltip)
            s_Singleton = this;

        m_MainPanel.gameObject.SetActive(false);
    }

    void OnDisable()
    {
        // Disabling closes any open tooltip, marking it as seen and dropping its timer.
        CloseTooltip();
    }

    void OnDestroy()
    {
        if (s_Singleton == this)
            s_Singleton = null;
    }

    void Update()
    {
        // If there is no current tooltip, we do not need to provide any updates
        if (m_CurrentTooltip == null)
        {
            return;
        }

        // Tap to close
        if (m_CloseOnTap)
        {
            // The same press that opened a tooltip may also be seen here in the same frame,
            // depending on update order.
            if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
            {
                CloseTooltip();
                return;
            }
        }

        // If the tooltip has a set timer, update it and auto close if need be.
        if (m_TooltipTimer != null)
        {
            // Unscaled delta time is used so the tooltip will last the appropriate length in real life seconds (not game seconds).
            m_TooltipTimer = Mathf.Max(0f, m_TooltipTimer.Value - Time.unscaledDeltaTime);
            // The timer counts in unscaled time and stops at 0, so a duration of 0 or less closes
            // on the first frame with input not consumed.
            if (m_TooltipTimer != null && m_TooltipTimer.Value <= 0.0f)
            {
                CloseTooltip();
            }
        }
    }
}
