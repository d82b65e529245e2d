/*
 * Shows a single tooltip panel near the mouse, looked up by ID or passed in directly, with an
 * image, header, info and footer. OpenTooltip only stores the request; the next Update fills the
 * texts, measures the panel, positions it and then clears the request. A left click or releasing
 * Escape hides the panel through its ZoopEvent.
 */
using UnityEngine;
using UnityEngine.UI;



public class StatTooltip : MonoBehaviour
{
	#region Singleton
	private static StatTooltip s_Singleton = null;
	#endregion

	#region Editor

	#pragma warning disable 0649
	[SerializeField] private ZoopAnimation m_MainPanel;
	[SerializeField] private SpriteSwapper m_Image;
	[SerializeField] private Text m_HeaderText;
	[SerializeField] private Text m_InfoText;
	[SerializeField] private Text m_FooterText;
	#pragma warning restore 0649

	#endregion

	private RectTransform m_RectTransform;
	private string m_LocalizedFooterText = string.Empty;

	private GSTooltip m_TooltipToDisplay;

	#region Accessors
	public static StatTooltip Get() { return s_Singleton; }
	#endregion

	public void OpenTooltip(string tooltipID, string localizedFooterText)
	{
		// An unknown ID is logged and leaves any pending request in place.
		GSTooltip tooltip = GSStaticData<GSTooltip>.ByID(tooltipID);

		if (tooltip == null)
		{
			Debug.LogError(string.Format("StatTooltip.OpenTooltip: Tooltip id \"{0}\" on GameObject {1} does not exist in the tooltip database.", tooltipID, gameObject.name), gameObject);
			return;
		}

		OpenTooltip(tooltip, localizedFooterText);
	}

    public void OpenTooltip(GSTooltip tooltip, string localizedFooterText)
    {
        m_TooltipToDisplay = tooltip;
        m_LocalizedFooterText = localizedFooterText;
    }

    private void DisplayTooltip()
    {
        m_Image.SetSprite(m_TooltipToDisplay.image);
        LocUtil.AssignText(m_HeaderText, m_TooltipToDisplay.localizedHeaderText);
        LocUtil.AssignText(m_InfoText, m_TooltipToDisplay.localizedInfoText);
        m_FooterText.text = m_LocalizedFooterText;

        if (m_RectTransform == null)
            m_RectTransform = GetComponent<RectTransform>();

        // Mouse coordinates are divided by the canvas scale. With scale 2, mouse (1000, 500), a
        // 1920x1080 screen and a 300x200 panel, x = 495 clamped to 302..958 and y = 255 clamped to
        // 2..338, which keeps a 2 unit margin.
        float scale = Core.Util.GetCanvasScale(m_RectTransform);

        // force a rebuild of the tooltip's layout
        m_MainPanel.gameObject.SetActive(true);
		LayoutRebuilder.ForceRebuildLayoutImmediate(m_RectTransform);
        Canvas.ForceUpdateCanvases();
        // The panel is deactivated right after measuring so it appears only through
        // ZoopEvent(true) below.
        m_MainPanel.gameObject.SetActive(false);

        // get the size of the tooltip now that it's layout is updated 
        RectTransform mainPanellRectTransform = m_MainPanel.GetComponent<RectTransform>();
		
        // move the transform to the mouse position and clamp it to stay within the screen area
        m_RectTransform.anchoredPosition = new Vector2(Mathf.Clamp(Input.mousePosition.x / scale - 5f, mainPanellRectTransform.rect.width + 2f, (Screen.width / scale) - 2f),
                                                       Mathf.Clamp(Input.mousePosition.y / scale + 5f, 2f, (Screen.height / scale) - mainPanellRectTransform.rect.height - 2f));

        m_MainPanel.ZoopEvent(true);

        m_TooltipToDisplay = null;
    }

	#region Unity
	void Awake()
    {
		// The last instance to wake becomes the one Get returns, and its panel starts hidden.
		s_Singleton = this;
        m_MainPanel.gameObject.SetActive(false);
    }

    void OnDestroy()
    {
		s_Singleton = null;
    }

    void Update()
    {
        // Hiding is checked before display, so a request still pending on a clicked frame is shown
        // anyway.
        if (Input.GetMouseButtonDown(0) || Input.GetKeyUp(KeyCode.Escape))
            m_MainPanel.ZoopEvent(false);

        if (m_TooltipToDisplay != null)
            DisplayTooltip();
    }
	#endregion
}
