/*
 * Plays a scripted story as a sequence of dialogue entries over the battle screen. Setup resets
 * any running fade or open story, stores the story and an optional completion callback, and shows
 * the first entry. Each press of the screen-wide button then advances through Continue, which
 * fills the orientation panel chosen by the entry, the floating image, the background and a focus
 * marker. After the last entry it fades out any background and calls Close, which hides and
 * unloads everything and invokes the completion callback once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using I2.Loc;

using Core;
using DG.Tweening;
using DB;

public class StoryPopup : MonoBehaviour
{
    [SerializeField]
    private Orientation[] m_Orientations = new Orientation[System.Enum.GetValues(typeof(StoryDB.BattleStoryEntry.PopupOrientation)).Length];

    [SerializeField] private Button m_ContinueScreenwideButton;
    [SerializeField] private SpriteSwapper m_Background;
    [SerializeField] private Image m_FullBackground;
    [SerializeField] private GameObject m_DarkBackground;
    [SerializeField] private SpriteSwapper m_FloatingImage;
    [SerializeField] private RectTransform m_FocusObject;

    private UnityAction m_CompleteAction;
    private StoryDB.BattleStory m_ActiveStory;

    /// <summary>
    /// True while the end-of-story fade runs; Continue ignores presses until the fade ends.
    /// </summary>
    private bool m_IsFading = false;

    /// <summary>
    /// Index of the shown entry; -1 means none, so the first Continue moves to 0.
    /// </summary>
    private int m_CurrentStoryIndex = -1;

    private bool m_HideBattleUI = true;

    [System.Serializable]
    public class Orientation
    {
        public GameObject m_RootGameObject;
        public SpriteSwapper m_Avatar;
        public Text m_MessageText;
        public Text m_SpeakerNameText;
    }

    public void Setup(StoryDB.BattleStory story, bool closeManually, bool hideBattleUI, UnityAction completeCall = null)
    {
        // An interrupted end fade is stopped and its colors restored to opaque so its completion
        // cannot later close the new story.
        if (m_IsFading)
        {
            m_Background.myImg.DOKill();
            m_FullBackground.DOKill();
            m_FullBackground.color = new Color(0, 0, 0, 1);
            m_Background.myImg.color = new Color(1, 1, 1, 1);
            m_IsFading = false;
        }

        if (gameObject.activeSelf)
        {
            Close();
        }

        m_ActiveStory = story;

        // Stored before activation so OnEnable sees this story's choice about hiding the battle
        // UI.
        m_HideBattleUI = hideBattleUI;

        if (completeCall != null)
        {
            m_CompleteAction = completeCall;
        }

        // Send a hide key if one is specified
        if (m_ActiveStory != null && ServerManager.Instance != null && m_ActiveStory.hideKey > 0)
        {
            ServerManager.Instance.SendMSG_addKey(m_ActiveStory.hideKey, false);
        }

        // Runs before the object is activated so the first entry is already filled when it
        // appears. With closeManually the advance button stays hidden and the popup stays on that
        // entry until it is closed from outside.
        Continue();

        m_ContinueScreenwideButton.gameObject.SetActive(!closeManually);

        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);

        foreach (var orientation in m_Orientations)
        {
            orientation.m_RootGameObject.SetActive(false);

            if(orientation.m_Avatar != null)
                orientation.m_Avatar.UnloadSprite();
        }

        m_FloatingImage.gameObject.SetActive(false);
        m_FloatingImage.UnloadSprite();

        m_Background.gameObject.SetActive(false);
        m_Background.UnloadSprite();

        // The focus marker is pulled back under this popup so it does not stay attached to another
        // object's hierarchy.
        if (m_FocusObject != null)
        {
            m_FocusObject.gameObject.transform.SetParent(gameObject.transform);
        }

        m_ActiveStory = null;
        m_CurrentStoryIndex = -1;

        // The callback is cleared before it is invoked, so a Close reached from inside it does not
        // run it again, and a new story set up inside it keeps its own callback.
        if (m_CompleteAction != null)
        {
            UnityAction temp = m_CompleteAction;
            m_CompleteAction = null;

            temp();
        }
    }

    private void Continue()
    {
        if (m_IsFading)
        {
            return;
        }

        m_CurrentStoryIndex++;

        // Handles the step after the last entry. If that entry had a background, the background
        // fades to transparent over 1.9 s and then the black full background over 0.3 s; both
        // colors are reset to opaque for the next story before Close. Without a background the
        // popup closes at once.
        if (m_CurrentStoryIndex >= m_ActiveStory.storyEntry.Length)
        {
            Singleton<AudioManager>.Instance.StopStoryVoiceOver();

            if ((!string.IsNullOrEmpty(m_ActiveStory.storyEntry[m_ActiveStory.storyEntry.Length - 1].bgID)))
            {
                m_IsFading = true;

                m_Background.myImg.DOColor(new Color(1, 1, 1, 0), 1.9f).OnComplete(() => {

                    m_FullBackground.DOColor(new Color(0, 0, 0, 0), 0.3f).OnComplete(() => {

                        m_FullBackground.color = new Color(0, 0, 0, 1);
                        m_Background.myImg.color = new Color(1, 1, 1, 1);

                        m_IsFading = false;

                        Close();
                    });
                });
                return;
            }

            Close();
        }
        else
        {
            Singleton<AudioManager>.Instance.PlayStoryVoiceOver(m_ActiveStory.ID, m_CurrentStoryIndex);

            StoryDB.BattleStoryEntry currentEntry = m_ActiveStory.storyEntry[m_CurrentStoryIndex];

            // A non-negative numeric orientation overrides the enum field and is written into the
            // entry object itself.
            if (currentEntry.orientation >= 0)
                currentEntry.popupOrientation = (StoryDB.BattleStoryEntry.PopupOrientation)currentEntry.orientation;

            SetFloatingImage(currentEntry);
            SetBackground(currentEntry);

            if (!string.IsNullOrEmpty(currentEntry.focusObject))
            {
                // For these two names the marker is left as it was.
                if (currentEntry.focusObject == "Button_Summoner" || currentEntry.focusObject == "UI_Keys_Skeleton")
                {

                }
                else
                {
                    m_FocusObject.gameObject.SetActive(true);


                    // GameObject.Find only finds active objects; when nothing matches, the marker
                    // keeps its current parent but is still shown and scaled.
                    if (GameObject.Find(currentEntry.focusObject) != null)
                    {
                        GameObject foundObject = GameObject.Find(currentEntry.focusObject);

                        m_FocusObject.gameObject.transform.SetParent(foundObject.transform);
                        // As first sibling the marker is drawn before the target's other children,
                        // so it sits behind them, centered on the target.
                        m_FocusObject.gameObject.transform.SetAsFirstSibling();
                        m_FocusObject.gameObject.transform.position = Vector3.zero;
                        m_FocusObject.anchoredPosition = Vector2.zero;
                    }

                    m_FocusObject.localScale = new Vector3(currentEntry.focusScale, currentEntry.focusScale, 1);

                    if (currentEntry.focusObject == "Img_HP")
                    {
                        m_FocusObject.localScale = new Vector3(5, 5, 1);
                    }
                }
            }
            else
            {
                // Entries without a focus target return the marker under this popup and hide it.
                if (m_FocusObject != null)
                {
                    m_FocusObject.gameObject.transform.SetParent(gameObject.transform);
                    m_FocusObject.gameObject.SetActive(false);
                }
            }

            for (int i = 0; i < m_Orientations.Length; ++i)
            {
                if (i == (int)currentEntry.popupOrientation)
                {
                    // Empty text leaves the previous message in place.
                    if (!currentEntry.txt.IsEmpty())
                    {
                        LocUtil.LocalizeAndAssignText(m_Orientations[i].m_MessageText, currentEntry.txt);
                    }
                    
                    var avatarData = StoryAvatarDB.GetStoryAvatar(currentEntry.avatarID);

                    if (avatarData != null && m_Orientations[i].m_Avatar != null)
                    {
                        // Any texture already loaded is unloaded before the new avatar sprite is
                        // set, and the avatar is shifted along x by the avatar's offset.
                        if (m_Orientations[i].m_Avatar.myImg.mainTexture != null)
                        {
                            m_Orientations[i].m_Avatar.UnloadSprite();
                        }

                        m_Orientations[i].m_Avatar.SetSprite(avatarData.resourceName, true);
                        m_Orientations[i].m_Avatar.gameObject.SetActive(true);
                        m_Orientations[i].m_Avatar.GetComponent<RectTransform>().anchoredPosition = (Vector3.right * avatarData.offset); ;
                    }
                    else if (m_Orientations[i].m_Avatar != null)
                    {
                        m_Orientations[i].m_Avatar.gameObject.SetActive(false);
                    }


                    // Without a display name the earlier speaker name remains.
                    if (avatarData != null && !string.IsNullOrEmpty(avatarData.localizedDisplayName) && m_Orientations[i].m_SpeakerNameText != null)
                    {
                        m_Orientations[i].m_SpeakerNameText.text = avatarData.localizedDisplayName;
                    }

                    m_Orientations[i].m_RootGameObject.SetActive(true);
                }
                else
                {
                    // An active panel that has an avatar is hidden and its sprite unloaded.
                    if (m_Orientations[i].m_RootGameObject.activeSelf)
                    {
                        if (m_Orientations[i].m_Avatar != null)
                        {
                            m_Orientations[i].m_RootGameObject.SetActive(false);
                            m_Orientations[i].m_Avatar.UnloadSprite();
                        }
                    }
                }
            }
        }
    }

    private void SetFloatingImage(StoryDB.BattleStoryEntry currentEntry)
    {
        // Reset on every entry so a floating image never carries over; a new image is centered,
        // with fixed offsets for two named sprites.
        m_FloatingImage.gameObject.SetActive(false);
        m_FloatingImage.UnloadSprite();

        if (string.IsNullOrEmpty(currentEntry.floatingImage))
        {
            return;
        }

        m_FloatingImage.SetSprite(currentEntry.floatingImage,true);
        m_FloatingImage.gameObject.SetActive(true);

        RectTransform floatingRT = m_FloatingImage.myImg.GetComponent<RectTransform>();
        floatingRT.anchorMin = new Vector2(0.5f, 0.5f);
        floatingRT.anchorMax = new Vector2(0.5f, 0.5f);
        floatingRT.pivot = new Vector2(0.5f, 0.5f);

        if (m_FloatingImage.myImg.sprite.name == "Story_Img_Key")
        {
            floatingRT.anchoredPosition = new Vector2(0, 75);
        }
        else if (m_FloatingImage.myImg.sprite.name == "Story_Img_Cleaver")
        {
            floatingRT.anchoredPosition = new Vector2(75, 75);
        }
        else
        {
            floatingRT.anchoredPosition = new Vector2(0, 0);
        }
    }

    private void SetBackground(StoryDB.BattleStoryEntry currentEntry)
    {
        // Backgrounds are hidden and unloaded on every entry and shown again only when bgID is
        // set. Order 1 fades the image in from transparent over 3.5 s, and the fade's completion
        // clears m_IsFading.
        m_DarkBackground.SetActive((currentEntry.darkBGEnabled == 1) ? true : false);
        m_FullBackground.gameObject.SetActive(false);
        m_Background.gameObject.SetActive(false);
        m_Background.UnloadSprite();

        if (string.IsNullOrEmpty(currentEntry.bgID))
        {
            return;
        }

        m_Background.SetSprite(currentEntry.bgID, false);
        m_FullBackground.gameObject.SetActive(true);
        m_Background.gameObject.SetActive(true);

        if (currentEntry.order == 1)
        {
            m_Background.myImg.color = new Color(1, 1, 1, 0);

            m_Background.myImg.DOColor(new Color(1, 1, 1, 1), 3.5f).OnComplete(() => {

                m_IsFading = false;
            });
        }
    }

    private void OnEnable()
    {
        // Listeners are added on each activation and removed in OnDisable, so they never stack
        // across stories.
        m_ContinueScreenwideButton.onClick.AddListener(() => { Continue(); });
        m_ContinueScreenwideButton.onClick.AddListener(() => { Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.CONFIRM_DIALOGUE); });

        Canvas storyCanvas = GetComponent<Canvas>();

        if (storyCanvas != null)
        {
            // sortingOrder is set to 0 and then back to its earlier value, leaving the net order
            // unchanged.
            int tempOrder = storyCanvas.sortingOrder;
            storyCanvas.sortingOrder = 0;
            storyCanvas.sortingOrder = tempOrder;
        }

        // Battle UI is made invisible while the story shows and is restored to full alpha on
        // disable, both only when m_HideBattleUI is set.
        if (BattleUIManager.Instance() != null && m_HideBattleUI)
        {
            BattleUIManager.Instance().GetComponent<CanvasGroup>().alpha = 0;
        }
    }

    private void OnDisable()
    {
        m_ContinueScreenwideButton.onClick.RemoveAllListeners();

        if (BattleUIManager.Instance() != null && m_HideBattleUI)
        {
            BattleUIManager.Instance().GetComponent<CanvasGroup>().alpha = 1;
        }

        if (m_FocusObject != null)
        {
            m_FocusObject.gameObject.SetActive(false);
        }
    }
}
