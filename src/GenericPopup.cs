/*
 * Reusable dialog with a title, a message and either one okay button or a yes/no pair. Callers
 * first run a Setup overload, and every overload ends in the eight-argument one, which resets the
 * popup, fills texts and colors and wires every button to Close. An Open overload then shows the
 * needed buttons, adds caller callbacks after those Close listeners, activates the object and
 * selects a button. Showing and hiding the object pauses and unpauses the time scale manager
 * through OnEnable and OnDisable.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;

public class GenericPopup : MonoBehaviour
{
	public Text m_TitleText;
	public Text m_MessageText;
	public Button m_OkayButton;
	public Button m_YesButton;
	public Button m_NoButton;
	public GameObject m_OkayButtonParent;
	public GameObject m_YesButtonParent;
	public GameObject m_NoButtonParent;
	public Text m_YesText;
	public Text m_NoText;
	public Text m_OkayText;
	public Image m_YesImage;
	public Image m_NoImage;
	public Image m_OkayImage;
	
	
	public void Setup( string title, string message )
    {
        Setup(title, message, I2.Loc.ScriptLocalization.TXT_UI_Generic_Yes, I2.Loc.ScriptLocalization.TXT_UI_Generic_No, I2.Loc.ScriptLocalization.TXT_UI_Generic_OKAY, ColorConstants.buttonBlue, ColorConstants.buttonBlue, ColorConstants.buttonBlue);

    }
	
	public void Setup( string title, string message, string yesButtonTitle, string noButtonTitle, Color yesColor, Color noColor 
	)
	{
		Setup( title, message, yesButtonTitle, noButtonTitle, null, yesColor, noColor, ColorConstants.buttonBlue);
	}

    public void Setup(string title, string message, string okayButtonTitle, Color okayColor)
    {
        Setup(title, message, null, null, okayButtonTitle, ColorConstants.buttonBlue, ColorConstants.buttonBlue, okayColor);
    }

    /// <summary>
    /// Close runs first so listeners and button visibility left by an earlier popup are dropped
    /// before new ones are added; the popup is inactive afterwards, so an Open call must follow to
    /// show it.
    /// </summary>
    public void Setup(string title, string message, string yesButtonTitle, string noButtonTitle, string okayButtonTitle,  Color yesColor, Color noColor, Color okayColor)
	{
		Close();
		
		Debug.LogWarning( "Popup shown.  Title: \"" + title + "\"  Message: \"" + message + "\"" );
		
		m_TitleText.text = title;
		m_MessageText.text = message;
        LocUtil.AssignText(m_YesText, yesButtonTitle);
        LocUtil.AssignText(m_NoText, noButtonTitle);
        LocUtil.AssignText(m_OkayText, okayButtonTitle);

        m_OkayButton.onClick.AddListener(()=>{ Close(); });
		m_YesButton.onClick.AddListener(()=>{ Close(); });
		m_NoButton.onClick.AddListener(()=>{ Close(); });

		m_YesImage.color = yesColor;
		m_NoImage.color = noColor;
		m_OkayImage.color = okayColor;
	}
	
	/// <summary>
	/// Shows only the okay button, because Close, reached through Setup, has already hidden the yes
	/// and no parents.
	/// </summary>
	public void Open()
	{
		m_OkayButtonParent.SetActive( true );
		gameObject.SetActive( true );
		m_OkayButton.Select();
	}
	
	public void Open( UnityAction okayButtonCall )
	{
		m_OkayButtonParent.SetActive( true );

		if (okayButtonCall != null)
		{
			m_OkayButton.onClick.AddListener(okayButtonCall);
		}

		gameObject.SetActive( true );
		m_OkayButton.Select();
	}
	
	/// <summary>
	/// The single callback receives true from Yes and false from No; a null callback leaves both
	/// buttons only closing the popup.
	/// </summary>
	public void Open( UnityAction<bool> boolCall )
	{
		m_YesButtonParent.SetActive( true );
		m_NoButtonParent.SetActive( true );
		
		if ( boolCall != null )
		{
			m_YesButton.onClick.AddListener( ()=> { boolCall.Invoke( true ); } );
			m_NoButton.onClick.AddListener( ()=> { boolCall.Invoke( false ); } );
		}

		gameObject.SetActive( true );
		m_YesButton.Select();
	}
	
	public void Open( UnityAction yesCall, UnityAction noCall )
	{
		m_YesButtonParent.SetActive( true );
		m_NoButtonParent.SetActive( true );
		
		if ( yesCall != null )
		{
			m_YesButton.onClick.AddListener( yesCall );
		}
		
		if ( noCall != null )
		{
			m_NoButton.onClick.AddListener( noCall );
		}

		gameObject.SetActive( true );
		m_YesButton.Select();
	}
	
	/// <summary>
	/// Deactivating first triggers OnDisable, which unpauses time if the popup was showing; the
	/// texts, button parents and all button listeners are then reset for the next Setup.
	/// </summary>
	public void Close()
	{
		gameObject.SetActive( false );
		
		m_MessageText.text = string.Empty;
		m_TitleText.text = string.Empty;
		
		m_OkayButtonParent.SetActive( false );
		m_YesButtonParent.SetActive( false );
		m_NoButtonParent.SetActive( false );
		
		m_OkayButton.onClick.RemoveAllListeners();
		m_YesButton.onClick.RemoveAllListeners();
		m_NoButton.onClick.RemoveAllListeners();
	}
	
	private void OnEnable()
	{
       // Pause runs each time the popup becomes active and is skipped when no time scale manager
       // exists.
       if(Core.TimeScaleManager.Get() != null)
            Core.TimeScaleManager.Get().Pause();
	}

    private void OnDisable()
    {        
        if (Core.TimeScaleManager.Get() != null)
            Core.TimeScaleManager.Get().UnPause();
    }
}
