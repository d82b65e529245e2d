/*
 * Lazily created owner of one shared GenericPopup and one StoryPopup, which live on a popup canvas
 * loaded from Resources and kept across scene loads. On first use, Instance() instantiates the
 * canvas prefab and relies on this component's Awake, run during instantiation, to fill the static
 * field it returns. Each New*Popup method reconfigures the same GenericPopup, so opening one
 * replaces whatever it showed before, and returns that popup to the caller.
 */
using UnityEngine;
using System;
using UnityEngine.Events;
using DB;

public class PopupManager : MonoBehaviour
{
    private static PopupManager s_Singleton;
    private static readonly string CANVAS_RESOURCES_PATH = "UI/PopupCanvas";

    [SerializeField]
    GenericPopup m_GenericPopup;

    [SerializeField]
    StoryPopup m_StoryPopup;

    /// <summary>
    /// Returns null after logging when the prefab is missing. It also returns null when the
    /// instantiated prefab holds no PopupManager to set s_Singleton.
    /// </summary>
    public static PopupManager Instance()
    {
        if ( s_Singleton == null )
        {
            UnityEngine.Object canvasPrefab = Resources.Load( CANVAS_RESOURCES_PATH );
            
            if ( canvasPrefab == null )
            {
                Debug.LogError( "PopupManager.Get: Popup canvas prefab does not exist at path " + CANVAS_RESOURCES_PATH + "." );
                return null;
            }
            
            UnityEngine.Object.Instantiate( canvasPrefab );
        }
        
        return s_Singleton;
    }

    public bool IsPopupActive()
    {
        return m_GenericPopup.gameObject.activeSelf || m_StoryPopup.gameObject.activeSelf;
    }

    public GenericPopup NewOkayPopup( string title, string message )
    {
        m_GenericPopup.Setup( title, message );
        m_GenericPopup.Open();
        return m_GenericPopup;
    }
    
    public GenericPopup NewOkayPopup( string title, string message, UnityAction okayButtonCall )
    {
        m_GenericPopup.Setup( title, message );
        m_GenericPopup.Open( okayButtonCall );
        return m_GenericPopup;
    }

    public GenericPopup NewOkayPopup( string title, string message, string okayButtonTitle, UnityAction okayButtonCall, Color okayButtonColor )
    {
        m_GenericPopup.Setup( title, message, okayButtonTitle, okayButtonColor );
        m_GenericPopup.Open( okayButtonCall );
        return m_GenericPopup;
    }

    public GenericPopup NewYesNoPopup( string title, string message, UnityAction<bool> boolButtonCall )
    {
        m_GenericPopup.Setup( title, message );
        m_GenericPopup.Open( boolButtonCall );
        return m_GenericPopup;
    }

    public GenericPopup NewYesNoPopup( string title, string message, UnityAction yesButtonCall, UnityAction noButtonCall )
    {
        m_GenericPopup.Setup( title, message );
        m_GenericPopup.Open( yesButtonCall, noButtonCall );
        return m_GenericPopup;
    }

    /// <summary>
    /// Uses custom titles and colors for Yes and No; the okay title is passed as null because only
    /// the yes/no pair is opened.
    /// </summary>
    public GenericPopup NewConfirmationPopup( string title, string message, string yesButtonTitle, string noButtonTitle, UnityAction yesButtonCall, UnityAction noButtonCall, Color yesColor, Color noColor )
    {
        m_GenericPopup.Setup( title, message, yesButtonTitle, noButtonTitle, yesColor, noColor );
        m_GenericPopup.Open( yesButtonCall, noButtonCall );
        return m_GenericPopup;
    }

    public void NewStoryPopup( StoryDB.BattleStory story, bool closeManually = false, bool hideBattleUI = true )
    {
        // Prevents issues with storypopup running multiple times
        CloseStoryPopup();

        m_StoryPopup.Setup( story, closeManually, hideBattleUI );
    }

    /// <summary>
    /// Closing first also runs any completion callback still held from a previous story. A story
    /// with no entries never opens the popup; its completion callback is invoked at once instead,
    /// so callers still move on.
    /// </summary>
    public void NewStoryPopup( StoryDB.BattleStory story, UnityAction completeCall, bool hideBattleUI = true )
    {
        // Prevents issues with storypopup running multiple times
        CloseStoryPopup();

        if (story.storyEntry.Length > 0)
        {
            m_StoryPopup.Setup(story ,false, hideBattleUI, completeCall );
        }
        else
        {
            Debug.LogError($"PopupManager.NewStoryPopup: Story with ID {story.ID} has no story entries.");
            completeCall.Invoke();
        }
    }

    public void CloseStoryPopup()
    {
        m_StoryPopup.Close();
    }

    /// <summary>
    /// Only the first instance claims the static field. The parent canvas, not just this object, is
    /// marked to survive scene loads so the popups keep their canvas.
    /// </summary>
    private void Awake()
    {
        if (s_Singleton == null)
        {
            s_Singleton = this;
        }

        Canvas cnvs = GetComponentInParent<Canvas>();

        if (cnvs != null)
        {
            DontDestroyOnLoad(cnvs.gameObject);
        }
    }

    /// <summary>
    /// Any destroyed instance clears the field, so the next Instance() call creates a new canvas.
    /// </summary>
    private void OnDestroy()
    {
        s_Singleton = null;
    }
}
