/*
 * Runs the rename popup. Setup puts the profile's current name in the input field and shows the
 * crown cost, and every edit goes through GetValidationError to recolour the text and greyscale
 * the buy button. Each frame, Update closes the on-screen keyboard when the player taps outside
 * it, and AdjustWindowPosition lifts the window above the keyboard and restores it once the
 * keyboard hides. Update and the background close button share m_KeyboardClosing, so the tap that
 * dismisses the keyboard does not also close the menu. A valid purchase sends the rename to the
 * server, updates the local profile, user and village display at once, and closes the menu.
 */
using UnityEngine;
using System;
using ServerObjects;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Text.RegularExpressions;

public class subMenu_EditName : GameMenu, IGameMenu 
{
    [SerializeField] private Text m_CrownsText;
    [SerializeField] private Button m_CrownsButton;
    [SerializeField] private Button m_BackgroundCloseButton;
    [SerializeField] private RectTransform m_WindowTransform;
    [SerializeField] private AccountNameCustomInputField m_InputField;
    [SerializeField] private Button m_BuyButton;
    [SerializeField] private Text m_BuyCostText;
    [SerializeField] private UIDesaturater[] m_DesaturateTargets;

    /// <summary>
    /// World position captured in Awake, before any keyboard offset, so hiding the keyboard can put
    /// the window back exactly.
    /// </summary>
    private Vector3 m_WindowStartPosition;
    private Vector3[] m_WindowWorldCorners;      
    private RectTransform m_RectTransform;
    private Canvas m_ParentCanvas;
    private ServerObjects.PlayerProfile m_Profile;
    private Rect m_ZeroRect;
    private int m_RenameCost;
    /// <summary>
    /// Set when a rename request is sent and cleared only in its response callback, so clicks in
    /// between cannot send a second request.
    /// </summary>
    private bool m_RenameInProgress;
    /// <summary>
    /// True from the mouse-down that dismissed the keyboard until the first mouse-up seen after the
    /// keyboard is no longer visible.
    /// </summary>
    private bool m_KeyboardClosing;

    void Awake()
    {
        m_CrownsButton.onClick.AddListener(OnCrownsButtonClicked);
        m_BuyButton.onClick.AddListener(OnBuyButtonClicked);
        m_BackgroundCloseButton.onClick.AddListener(OnBackgroundCloseButtonClicked);
        m_InputField.onValueChanged.AddListener(OnInputFieldValueChanged);
        // Taken here, before Update has ever moved the window.
        m_WindowStartPosition = m_WindowTransform.position;
        m_WindowWorldCorners = new Vector3[4];
        m_RectTransform  = transform as RectTransform;
        m_ZeroRect = new Rect();
    }

    void Start()
    {
        // GetKeyboardWorldTopLeft needs this canvas's camera to turn keyboard screen coordinates
        // into world space.
        m_ParentCanvas = GetComponentInParent<Canvas>();
    }

    protected override void Update()
    {
        base.Update();
        if (KeyboardIsVisible())
        {
            if (Input.GetMouseButtonDown(0))
            {
                //we intentionally set this only in the down case and clear it
                //on the up for just this frame - this avoids reactivating (and reopening the keyboard) on the same frame
                if (!GetKeyboardArea().Contains(Input.mousePosition))
                {
                    m_InputField.DeactivateInputField();
                    m_KeyboardClosing = true;
                }
            }
        }
        else if (Input.GetMouseButtonUp(0) && m_KeyboardClosing)
        {
            m_KeyboardClosing = false;
        }
        // Runs every frame, whether or not the keyboard is shown.
        AdjustWindowPosition();
    }

    public override void OnMenuClose()
    {
        base.OnMenuClose();
        m_InputField.DeactivateInputField();
    }

    public void Setup(ServerObjects.PlayerProfile profile)
    {
        m_Profile = profile;
        // The cost comes from a server property; hasEnoughCrowns only colours the price here, and
        // the purchase checks the crowns again.
        m_RenameCost = GSProperties.ByIdAsInt("rename player cost crowns");

        long currentCrowns = CurrencyManager.getCurrency((int)LocalUser.UserResoureType.gold);
        bool hasEnoughCrowns = currentCrowns >= m_RenameCost;
		m_CrownsText.text = GameUtil.FormatNumber(currentCrowns);
        m_BuyCostText.text = GameUtil.FormatNumber(m_RenameCost);
        m_BuyCostText.color = hasEnoughCrowns ? Color.white : Color.red;
        // The field starts with the current name, which GetValidationError rejects as unchanged,
        // so the menu opens with red text and a greyscaled buy button until the player edits it.
        m_InputField.text = m_Profile.GetUserName();

        TryActivateInputField();
	    // Called directly so the colours match the starting text even if setting the text raised
	    // no change event.
	    OnInputFieldValueChanged(m_InputField.text);
    }

    private void TryActivateInputField()
    {
	    m_InputField.ActivateInputField();
	    // If activating the field produced no keyboard object, a keyboard is opened directly with
	    // the current text.
	    TouchScreenKeyboard keyboard = m_InputField.GetTouchScreenKeyboard();
	    if (keyboard == null)
	    {
			Debug.Log("Input field did not open mobile keyboard, forcing it open...");
		    TouchScreenKeyboard.Open(m_InputField.text);
	    }
    }

    private void AdjustWindowPosition()
    {
	    if (KeyboardIsVisible())
        {
            //get the new window corners
            m_WindowWorldCorners = new Vector3[4];
		    // GetWorldCorners fills the corners starting at bottom-left, so index 0 holds the
		    // window's lowest y.
		    m_WindowTransform.GetWorldCorners(m_WindowWorldCorners);

            Vector3 keyboardTopLeft = GetKeyboardWorldTopLeft();
            if (m_WindowWorldCorners[0].y < keyboardTopLeft.y)
            {
                // Only an overlap moves the window: x is kept, y becomes the keyboard's top and z
                // is set to 0.
                m_WindowTransform.position = new Vector3(m_WindowTransform.position.x, keyboardTopLeft.y, 0f);
            }
        }
        else
        {
            m_WindowTransform.position = m_WindowStartPosition;
        }
    }

    private bool KeyboardIsVisible()
    {
	    // The visible flag alone is not enough; a keyboard area whose width and height are both 0
	    // counts as hidden.
	    return TouchScreenKeyboard.visible && TouchScreenKeyboard.area.size.sqrMagnitude > 0f;
    }

    private Vector3 GetKeyboardWorldTopLeft()
    {
        Rect area = GetKeyboardArea();
        Vector3 worldPoint;
        // area.min of the flipped rectangle is (x, Screen.height - area.y), projected onto this
        // menu's plane with the parent canvas camera.
        RectTransformUtility.ScreenPointToWorldPointInRectangle(m_RectTransform, area.min, m_ParentCanvas.GetWorldCamera(), out worldPoint);
        return worldPoint;
    }
    
    private Rect GetKeyboardArea()
    {
        //Note - Unity gives the area as the coords relative to bottom left, but windows uses relative to top left, so flip Y coord
	    Rect area = TouchScreenKeyboard.area;
        // For example, with Screen.height 1920 and area.y 700, the returned rectangle has y 1220.
        return new Rect(area.x, Screen.height - area.y, area.width, area.height);
    }

    private void OnBuyButtonClicked()
    {
        // Validates again here instead of relying on the greyscale state.
        string error = GetValidationError(m_InputField.text);
        if (string.IsNullOrEmpty(error))
        {    
            // If a request is pending or the player lacks the crowns, the click does nothing and
            // shows no message.
            if (!m_RenameInProgress && BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.gold, m_RenameCost))
            {   
                m_RenameInProgress = true;
                ServerManager.Instance.SendMSG_changeUserNameWithCost(m_InputField.text, (response) =>
                {
                    Debug.Log("Changed name: " + response.success);
                    
                    //if success is false, something went wrong
                    m_RenameInProgress = false;
                });

                // The profile and current user get the encoded name straight after sending,
                // without waiting for the server's answer; the callback only logs and clears the
                // pending flag.
                m_Profile.EditUserName(GameUtil.EncodeNonAsciiString(m_InputField.text));
                BlitzHelper.currentUser.SetUsername(GameUtil.EncodeNonAsciiString(m_InputField.text));
                
                //update the village username area
                VillageManager.Instance.m_villageMain.UsernameChanged();
                //update the profile username
                GetComponentInParent<menu_PlayerProfile>().UpdateUserName();

                CloseMenu();            
            }
        }
        else
        {
            //invalid name in some way
            PopupManager.Instance().NewOkayPopup(I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_InvalidName, error);
        }
    }

    private void OnCrownsButtonClicked()
    {
        VillageManager.Instance.ButtonShopCurrencies(LocalUser.UserResoureType.gold);
    }

    private void OnBackgroundCloseButtonClicked()
    {
        //the second condition prevents closing if the background was clicked the same frame as the keyboard closed
        if (!KeyboardIsVisible() && !m_KeyboardClosing)
        {
            CloseMenu();
        }
    }

    private void OnInputFieldValueChanged(string input)
    {
        //white if valid, red if invalid
        var error = GetValidationError(input);
        bool isValid = string.IsNullOrEmpty(error);
        m_InputField.textComponent.color = isValid ? Color.white : Color.red;
        
        //flip rename button between greyscaled or not greyscaled
        foreach (UIDesaturater desaturater in m_DesaturateTargets)
        {
            // Null entries in the array are skipped.
            if (desaturater != null)
            {
	            desaturater.SetGreyscaled(!isValid);
            }
        }
    }

    private string GetValidationError(string text)
    {
        // Checks run in order and the first failure is returned: "abc" (3 characters) is too short
        // and 13 characters is too long, so only names of 4 to 12 characters reach the regex,
        // profanity and same-name checks.
        if (string.IsNullOrEmpty(text) || text.Length < 4)
        {
            return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameTooShort;
        }
        if (string.IsNullOrEmpty(text) || text.Length > 12)
        {
            return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameTooLong;
        }
        if (!ValidateInput(text))
        {
            return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameHasInvalid;
        }
        if (BadwordsFilter.ContainsBadWords(text))
        {
            return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameContainsProfanity;
        }
        if (text == m_Profile.GetUserName())
        {
            return I2.Loc.ScriptLocalization.TXT_SCRIPTS_AccountName_NameIsTheSame;
        }

        // An empty string means valid; both callers test it with IsNullOrEmpty.
        return string.Empty;
    }

    //checks a name to see if it has valid characters
    private bool ValidateInput(string input)
    {
        // The pattern comes from a server property and is rebuilt on every call. Any single match
        // passes, so the whole name is constrained only if the pattern itself is anchored.
        Regex regex = new Regex(GSProperties.ByIdAsString("name validation regex"));
        return regex.Matches(input).Count > 0;
    }

    public void RandomizeName()
    {
        m_InputField.text = GameUtil.GenerateName();
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}
