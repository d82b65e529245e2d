/*
 * Avatar widget showing a player's portrait, an optional level badge and an optional click
 * callback. Each SetupFor method picks where the sprite comes from, then the shared Setup applies
 * the level and click state. Avatars set up for the local user also redraw when the avatar-changed
 * event fires.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerAvatar : MonoBehaviour
{
    [SerializeField]
    Button m_Button;

    [SerializeField]
    SpriteSwapper m_AvatarSprite;

    [SerializeField]
    GameObject m_LevelContainer;

    [SerializeField]
    Text m_LevelText;

    [SerializeField]
    GameObject m_Outline;

    bool m_IsLocalUser = false;
    UIButtonBloop m_Bloop;
    System.Action m_OnClickCallback;

    /// <summary>
    /// Loads the prefab, parents it without keeping its world position and stretches it to fill the
    /// parent exactly.
    /// </summary>
    public static PlayerAvatar Instantiate( Transform parent )
    {
        var obj = Instantiate(Resources.Load<GameObject>(ResourcePaths.LISTITEM_PATH_PLAYER_AVATAR));
        RectTransform rect = obj.transform as RectTransform;
        rect.SetParent(parent, false);
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.sizeDelta = Vector2.zero;

        return obj.GetComponent<PlayerAvatar>();
    }

    private void Awake()
    {
        m_Bloop = m_Button.GetComponent<UIButtonBloop>();
        m_Button.onClick.AddListener(OnButtonClick);
        subMenu_EditAvatar.OnAvatarChanged += OnPlayerAvatarChanged;
    }

    private void OnDestroy()
    {
        // Unsubscribing keeps the event from calling into an avatar that has been destroyed.
        subMenu_EditAvatar.OnAvatarChanged -= OnPlayerAvatarChanged;
    }

    public void SetupForLocalUser( bool showLevelText = true, System.Action onClickCallback = null )
    {
        m_IsLocalUser = true;
        UI.Util.SetPlayerAvatarSprite(m_AvatarSprite);

        int? level = null;
        if(showLevelText)
            level = BlitzHelper.currentUser.GetLevel();

        Setup(level, onClickCallback);
    }

    public void SetupForRemoteUser( int avatarClassID, int? playerLevel, int fallbackID = 86, System.Action onClickCallback = null )
    {
        m_IsLocalUser = false;
        UI.Util.SetAvatarSprite(m_AvatarSprite, avatarClassID, fallbackID);
        Setup(playerLevel, onClickCallback);
    }

    public void SetOutlineActive( bool active )
    {
        m_Outline.SetActive(active);
    }

    /// <summary>
    /// A null level hides the badge, although the text is still filled using 0. A null callback
    /// disables both the bloop effect and the button, so the avatar ignores clicks.
    /// </summary>
    void Setup( int? playerLevel, System.Action onClickCallback )
    {
        m_LevelText.text = LocUtil.Localize("Text_LVL_Abreviated", playerLevel ?? 0);

        m_LevelContainer.SetActive(playerLevel != null);

        m_OnClickCallback = onClickCallback;
        m_Bloop.enabled = m_OnClickCallback != null;
        m_Button.enabled = m_Bloop.enabled;
    }

    void OnButtonClick()
    {
        m_OnClickCallback?.Invoke();
    }

    void OnPlayerAvatarChanged()
    {
        if (m_IsLocalUser)
        {
            UI.Util.SetPlayerAvatarSprite(m_AvatarSprite);
        }
    }
}
