/*
 * Shows a collapsible banner describing the player's next daily tip quest, with a button that
 * passes that quest's data to a go-button handler. Setup decides from the player's keys and the
 * quest lookup whether the banner is visible, and resets it only when the quest changes. Clicking
 * the toggle, or clicking outside the open banner, plays the Open animation forward or backward. A
 * Spine sheen effect replays every m_ShineDelay seconds.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DailyGoalTipBanner : MonoBehaviour
{
    [SerializeField]
    private Animator m_Animator;
    [SerializeField]
    private Button m_ToggleButton;
    [SerializeField]
    private Button m_GoButton;
    [SerializeField]
    private Text m_TitleText;
    [SerializeField]
    private Text m_DescriptionText;
    [SerializeField]
    private RectTransform m_BannerTransform;

    private bool m_BannerIsOpen = false;
    private Canvas m_ParentCanvas = null;

    private ActiveQuest m_ActiveQuest = null;
    private DB.QuestDB.QuestDaily m_QuestData = null;

    private DailyGoalGoButtonHandler m_GoButtonHandler;

    public Spine.Unity.SkeletonGraphic m_ShineFX;
    public float m_ShineDelay;
    private float m_Timer;

    /// <summary>
    /// The handler is created when the component object is constructed, so it exists before any
    /// button click.
    /// </summary>
    private DailyGoalTipBanner()
    {
        m_GoButtonHandler = new DailyGoalGoButtonHandler();
    }

    private void Start()
    {
        m_ParentCanvas = GetComponentInParent<Canvas>();
        m_ToggleButton.onClick.AddListener(OnToggleButtonClicked);
        m_GoButton.onClick.AddListener(OnGoButtonClicked);
    }

    private void Update()
    {
        // While the banner is open, a left click outside its rectangle closes it; the hit test
        // uses the parent canvas's camera.
        if (m_BannerIsOpen && Input.GetMouseButtonDown(0) && !RectTransformUtility.RectangleContainsScreenPoint(m_BannerTransform, Input.mousePosition, m_ParentCanvas.GetWorldCamera()))
        {
            ToggleOpenState();
        }

        ShineTimer();
    }

    public void Setup()
    {
        int showKey = GSProperties.ByIdAsInt("start showing goal tips key");
        int hideKey = GSProperties.ByIdAsInt("stop showing goal tips key");
        Dictionary<int, int> playerKeys = BlitzHelper.currentUser.keys;

        // The banner stays hidden unless the player holds the start key. It is also hidden when
        // the player holds the stop key, unless that key's id is 0, which is ignored.
        if (!playerKeys.ContainsKey(showKey) || (hideKey != 0 && playerKeys.ContainsKey(hideKey)))
        {
            gameObject.SetActive(false);
            return;
        }

        ActiveQuest nextQuest = QuestManager.Instance.GetNextDailyTipQuest();

        if (nextQuest == null)
        {
            gameObject.SetActive(false);
            return;
        }

        gameObject.SetActive(true);

        // For the same quest, the open state and texts are left untouched, so repeated Setup calls
        // do not collapse the banner.
        if (m_ActiveQuest != null && m_ActiveQuest.ID == nextQuest.ID)
        {
            return;
        }

        m_BannerIsOpen = false;
        m_Animator.Play("Idle");

        m_ActiveQuest = nextQuest;
        m_QuestData = m_ActiveQuest.GetQuestData();

        SetupDisplay();
    }

    private void SetupDisplay()
    {
        m_TitleText.text = m_QuestData.localizedName.ToUpper();
        m_DescriptionText.text = m_QuestData.localizedDescription;
    }

    private void ToggleOpenState()
    {
        // Opening plays Open from its start with Direction 1; closing plays it from its end with
        // Direction -1.
        if (m_BannerIsOpen)
        {
            m_Animator.SetFloat("Direction", -1f);
            m_Animator.Play("Open", -1, 1f);
        }
        else
        {
            m_Animator.SetFloat("Direction", 1f);
            m_Animator.Play("Open", -1, 0f);
        }

        m_BannerIsOpen = !m_BannerIsOpen;
    }

    private void OnToggleButtonClicked()
    {
        ToggleOpenState();
    }

    private void OnGoButtonClicked()
    {
        m_GoButtonHandler.OnGoButtonClicked(m_QuestData);
    }

    private void ShineTimer()
    {
        m_Timer += Time.deltaTime;

        // The timer resets on each play, so the non-looping sheen on track 0 repeats about every
        // m_ShineDelay seconds.
        if (m_Timer > m_ShineDelay)
        {
            m_Timer = 0;
            m_ShineFX.AnimationState.SetAnimation(0, "Sheen_FX_V2", false);
        }
    }
}
