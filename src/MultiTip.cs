/*
 * Shows a tooltip from the tooltip table at a position built from caller offsets and a stacking
 * spacing. The string overload looks up the ID, logs an error for unknown IDs, and passes the
 * found entry on. The GSTooltip overload stores it and runs DisplayTooltip. Entries with an image
 * use the left-aligned sectional layout with the picture, and the rest use the centered full
 * layout. The panel zooms in, and a click or an Escape release zooms it out.
 */
using Core;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class MultiTip : MonoBehaviour
{		
	public ZoopAnimation m_MainPanel;
	public Text m_FullHeaderText;
	public Text m_FullInfoText;
	public Text m_SectionalHeaderText;
	public Text m_SectionalInfoText;
	public SpriteSwapper m_Image;
	public VerticalLayoutGroup m_VerticalLayoutGroup;
	
	public RectTransform m_RectTransform;
	GSTooltip m_TooltipToDisplay;
	
	private float f_XOffset;
	private float f_YOffset;
	private float f_Spacing;

	private int m_NumberOfTooltips;
	
	public void OpenTooltip ( string tooltipID, float xoffset, float yoffset, float spacing, float previousTipSizeY, int numberoftooltips )
	{
		if( m_RectTransform == null )
			m_RectTransform = GetComponent<RectTransform>();
		
		m_NumberOfTooltips = numberoftooltips;
		f_XOffset = xoffset; 
		f_YOffset = yoffset;
		// Adding the previous tip's height stacks tips downward: spacing 10 with a previous height
		// of 40 gives 50.
		f_Spacing = spacing + previousTipSizeY;
		
		GSTooltip tooltip = GSStaticData<GSTooltip>.ByID( tooltipID );
		if( tooltip == null ) {
			Debug.LogError( string.Format( "Tooltip.OpenTooltip: Tooltip id \"{0}\" on GameObject {1} does not exist in the tooltip database.", tooltipID, gameObject.name), gameObject );
			return;
		}
		
		OpenTooltip( tooltip );
	}
	
	public void OpenTooltip( GSTooltip tooltip ) 
	{
		m_TooltipToDisplay = tooltip;		
		if( m_TooltipToDisplay != null) { 
			DisplayTooltip();
		}
	}
	
	/// <summary>
	/// Relies on m_TooltipToDisplay, which OpenTooltip sets and this method clears at the end.
	/// </summary>
	public void DisplayTooltip() 
	{	
		if( !Str.IsEmpty( m_TooltipToDisplay.image ) ) {
			InitializeSectionalText();
			SetImage();
		}		
		else {
			InitializeFullText();
		}

		float canvasScale = Util.GetCanvasScale( m_RectTransform );
		
		m_MainPanel.gameObject.SetActive( true );
		// Forces layout so the texts set above are measured before the panel is shown.
		Canvas.ForceUpdateCanvases();
		m_MainPanel.gameObject.SetActive( false );

		RectTransform panelRect = m_MainPanel.GetComponent<RectTransform>();

		// Subtracts the spacing, e.g. a y offset of 0 with spacing 50 places the tip at y = -50.
		m_RectTransform.anchoredPosition = new Vector2( f_XOffset, f_YOffset + ( f_Spacing * -1 ) );
		m_MainPanel.ZoopEvent( true );

		m_TooltipToDisplay = null;
	}
	
	private void InitializeFullText() 
	{
		m_FullHeaderText.gameObject.SetActive( true );
		m_FullInfoText.gameObject.SetActive( true );
		
		m_SectionalHeaderText.gameObject.SetActive( false );
		m_SectionalInfoText.gameObject.SetActive( false );
		m_Image.gameObject.SetActive( false );
		
		m_VerticalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
		m_VerticalLayoutGroup.padding.left = 16;
		
		LocUtil.AssignText( m_FullHeaderText, m_TooltipToDisplay.localizedHeaderText );
		LocUtil.AssignText( m_FullInfoText, m_TooltipToDisplay.localizedInfoText );
	}
	
	private void InitializeSectionalText() 
	{
		m_FullHeaderText.gameObject.SetActive( false );
		m_FullInfoText.gameObject.SetActive( false );
		
		m_SectionalHeaderText.gameObject.SetActive( true );
		m_SectionalInfoText.gameObject.SetActive( true );
		m_Image.gameObject.SetActive( false );
		
		m_VerticalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
		// The wide left padding leaves room for the image, against 16 in the full layout.
		m_VerticalLayoutGroup.padding.left = 120;
		
		LocUtil.AssignText( m_SectionalHeaderText, m_TooltipToDisplay.localizedHeaderText );
		LocUtil.AssignText( m_SectionalInfoText, m_TooltipToDisplay.localizedInfoText );
	}
	
	private void SetImage()
	{
		// InitializeSectionalText hides the image, so the image is switched on after it.
		InitializeSectionalText();
		m_Image.gameObject.SetActive( true );
		m_Image.SetSprite( m_TooltipToDisplay.image, false );
	}
	
	void Update()
	{
		if( Input.GetMouseButtonDown(0) || Input.GetKeyUp( KeyCode.Escape ) ) {
			m_MainPanel.ZoopEvent( false );
		}
	}
}
