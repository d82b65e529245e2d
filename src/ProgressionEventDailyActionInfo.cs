/*
 * Shows how many daily actions remain for a progression event, or a countdown to their reset when
 * none remain, plus a tooltip that can open automatically once. Setup must be given the event. If
 * its progress isn't loaded yet, the object hides itself and requests progress from the server,
 * and the callback reactivates it and runs SetupInternal. Update drives two nullable timers: null
 * means inactive. One ticks the countdown each second and the other opens the auto tooltip after
 * half a second. Update also closes the tooltip on a click outside it.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProgressionEventDailyActionInfo : MonoBehaviour
{
    [SerializeField] private Text m_Text;
	[SerializeField] private Button m_InfoButton;
    [SerializeField] private GameObject m_TooltipContainer;
    [SerializeField] private Text m_TooltipHeaderText;
    [SerializeField] private Text m_TooltipBodyText;

    private RectTransform m_TooltipTransform;
    private ProgressionEvent m_EventData;
    private ProgressionEventProgress m_EventProgress;
    /// <summary>
    /// Null when no countdown runs; otherwise climbs from 0 to 1 second, then ticks and restarts.
    /// </summary>
    private float? m_RefreshTimer;
    /// <summary>
    /// Null unless an auto tooltip is pending; it fires when this reaches 0.5 seconds.
    /// </summary>
    private float? m_TooltipTimer;
    /// <summary>
    /// Database-time timestamp at which daily actions reset, compared against the current DB
    /// timestamp each tick.
    /// </summary>
    private int m_ResetTimestamp;

    private void Start()
    {
		m_InfoButton.onClick.AddListener(OnInfoButtonClicked);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.R))
        {
			// Pressing R deletes this event's auto-tooltip key from PlayerPrefs.
			PlayerPrefs.DeleteKey("ProgressionEventDailyActionAutoTooltip" + m_EventData.id);
        }

        if (m_RefreshTimer != null)
        {
            // Clamping means a long frame still yields exactly one tick.
            m_RefreshTimer = Mathf.Clamp01(m_RefreshTimer.Value + Time.deltaTime);
            if (m_RefreshTimer >= 1.0f)
            {
                m_RefreshTimer = 0f;

                // Goes negative once the reset time has passed; the countdown then stops and fresh
                // progress is fetched, whose callback rebuilds the display.
                long secondsUntilReset = m_ResetTimestamp - DBTimeHelper.GetCurrentDBTimestamp();
                if (secondsUntilReset >= 0)
                {
                    string resetTimeStr = TimeStringConverter.SecToString((int)secondsUntilReset, TimeStringConverter.timeFormat.dayHourMinSec_Letters_ShowZeros);
                    m_Text.text = LocUtil.Localize(m_EventData.dailyActionsTimerText, resetTimeStr).Replace("\n", " ");
                }
                else
                {
                    m_RefreshTimer = null;
                    GetProgress();
                }
            }
        }

        if (m_TooltipTimer != null)
        {
            m_TooltipTimer = Mathf.Clamp(m_TooltipTimer.Value + Time.deltaTime, 0f, 0.5f);
            if (m_TooltipTimer >= 0.5f)
            {
                m_TooltipTimer = null;
                ShowTooltip();
            }
        }

        // Only a click outside the tooltip's rect closes it, with the animated hide; clicks inside
        // are ignored.
        if (m_TooltipContainer.activeInHierarchy && m_TooltipTransform != null && Input.GetMouseButtonDown(0))
        {
            if (!RectTransformUtility.RectangleContainsScreenPoint(m_TooltipTransform, Input.mousePosition))
            {
                HideToolTip(false);
            }
        }
    }

    public void Setup(ProgressionEvent eventData)
    {
        m_TooltipTransform = m_TooltipContainer.transform as RectTransform;
        m_EventData = eventData;
        m_EventProgress = m_EventData.GetProgress();
        // Without progress nothing can be shown yet, so the view stays hidden until the fetch
        // below succeeds.
        if (m_EventProgress == null)
        {
            gameObject.SetActive(false);
            GetProgress();
            return;
        }

        SetupInternal();
    }

    private void SetupInternal()
    {
        if (m_EventProgress.DailyActions.HasActionsRemaining)
        {
            var dailyActions = m_EventData.GetProgress().DailyActions;
            var remaining = dailyActions.RemainingActions;
            m_Text.text = LocUtil.Localize(m_EventData.dailyActionsRemainingText, remaining, dailyActions.MaxDailyActions).Replace("\n", " ");
        }
        else
        {
            // Starting at 1.0 makes the Update call below tick at once, so the countdown text
            // appears immediately instead of a second later.
            m_RefreshTimer = 1.0f;
            m_ResetTimestamp = m_EventData.GetProgress().DailyActions.ResetTimestamp;
            Update();
        }

        SetupTooltip();
        // The tooltip text and position are laid out first and then hidden instantly, so it starts
        // closed.
        HideToolTip(true);

		if (!string.IsNullOrEmpty(m_EventData.dailyActionsAutoTooltipID) && !m_EventData.DidShowDailyActionAutoTooltip())
		{
			m_TooltipTimer = 0f;
			// The tooltip is marked seen when its timer starts, not when it opens.
			m_EventData.MarkDailyActionAutoTooltipSeen();
		}
    }

    private void SetupTooltip()
    {
        GSTooltip tooltipData = GSStaticData<GSTooltip>.ByID(m_EventData.dailyActionsAutoTooltipID);
        if (tooltipData != null)
        {
            m_TooltipHeaderText.text = tooltipData.localizedHeaderText;
            m_TooltipBodyText.text = tooltipData.localizedInfoText;
        }

        // Forcing the layout rebuild gives the rect its height for the new text before that height
        // is used to offset it; e.g. a 120-high tooltip is raised to y = 60.
        LayoutRebuilder.ForceRebuildLayoutImmediate(m_TooltipTransform);
        float height = m_TooltipTransform.rect.height / 2;
        m_TooltipTransform.anchoredPosition = new Vector2(0, height);
    }

    private void HideToolTip(bool instant)
    {
        if (instant)
        {
			m_TooltipContainer.SetActive(false);
        }
        else
        {
			ZoopAnimation.StartZoop(m_TooltipContainer, false, null);
        }
    }

    private void ShowTooltip()
    {
        ZoopAnimation.StartZoop(m_TooltipContainer, true, null);
    }

	private void OnInfoButtonClicked()
	{
		ShowTooltip();
	}

    private void GetProgress()
    {
        ServerManager.Instance.SendMSG_eventGetProgressionEventProgress(m_EventData.id, 
            delegate (ProgressionEventProgress progress) 
            {
                if (progress != null)
                {
                    m_EventProgress = progress;

                    // Handle a little bit of race condition. This Get Progress call might've been initiated, the event gets over, the next round's progress starts,
                    // and this callback won't get called until the new progress fetch is done.
                    if (m_EventProgress.DailyActions.ResetTimestamp <= DBTimeHelper.ConvertToTimestamp(m_EventData.schedule.end))
                    {
                        gameObject.SetActive(true);
                        SetupInternal();
                    }
                }
            });
    }
}
