/*
 * Drives a horizontal shared-progress bar for a progression event: a slider, a floating "resource
 * earned" label that tracks the end of the fill, and one reward item cloned per shared goal. Setup
 * must run first. It caches the event and its sorted shared goals, then builds the reward items.
 * UpdateDisplay later recomputes the label and slider and refreshes the existing items without
 * recreating them. The bar is split into equal segments, one per goal, and the slider value and
 * the label position both come from GetAdjustedFractionalValue, so they always agree.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventRaidProgressTracker : MonoBehaviour
{
    [SerializeField] private Slider m_TargetSlider;
    [SerializeField] private Text m_ResourceNameText;
    [SerializeField] private RectTransform m_ResourceEarnedContainer;
    [SerializeField] private Text m_ResourceEarnedText;
    [SerializeField] private Text m_ResourceCountText;
    [SerializeField] private GameObject m_RewardItemPrefab;
    [SerializeField] private RectTransform m_RewardItemParent;

    private ProgressionEvent m_Event;
    /// <summary>
    /// Goal at index i owns the segment ending at (i+1)/Count of the bar; the interpolation between
    /// neighbours only yields a 0..1 position when requiredCount rises with the index.
    /// </summary>
    private List<GSProgressionEventGoal> m_Goals;
    private List<listItem_EventRaidReward> m_RewardItems;

    public void Setup(ProgressionEvent progressionEvent)
    {
        m_Event = progressionEvent;
        m_Goals = m_Event.GetSortedSharedGoals();
        m_RewardItems = new List<listItem_EventRaidReward>();

        m_ResourceNameText.text = LocUtil.Localize(m_Event.resourceName);

        SetupResourceEarnedContainer();
        SetupSlider();
        SetupGoals();
    }

    public void UpdateDisplay()
    {
        SetupResourceEarnedContainer();
        SetupSlider();
        UpdateGoals();
    }

    /// <summary>
    /// Linear search that returns the first reward item whose goal ID matches, or null when none
    /// does.
    /// </summary>
    public RectTransform GetTooltipButtonTransform(string goalID)
    {
        for (int i = 0; i < m_RewardItems.Count; ++i)
        {
            if (m_RewardItems[i].GetGoalID() == goalID)
            {
                return m_RewardItems[i].GetComponent<RectTransform>();
            }
        }

        return null;
    }

    private void SetupResourceEarnedContainer()
    {
        // The shown count is capped at the next goal's threshold; e.g. progress 130 with the next
        // goal at 100 shows "x100".
        int nextGoalThreshold = m_Event.GetNextSharedGoalRequiredCount();
        if (!m_Event.CanCollectSharedGoals())
        {
            // When goals can't be collected the cap becomes the progress itself, so the Min below
            // leaves the full progress, e.g. 130 shows "x130".
            nextGoalThreshold = m_Event.sharedProgress;
        }
        int amountEarned = Mathf.Min(m_Event.sharedProgress, nextGoalThreshold);
        string displayName = LocUtil.Localize(m_Event.resourceName);

        m_ResourceEarnedText.text = LocUtil.Localize("Data_GSProgressionEvent_ResourceEarned", displayName);
        m_ResourceCountText.text = "x" + amountEarned;

        float fractionalValue = GetAdjustedFractionalValue();
        // Maps the bar fraction onto the reward parent's width so the label sits over the fill
        // end; e.g. fraction 0.5 on a rect from -200 to 200 gives x = 0.
        float xPos = Mathf.Lerp(m_RewardItemParent.rect.xMin, m_RewardItemParent.rect.xMax, fractionalValue);
        m_ResourceEarnedContainer.anchoredPosition = new Vector2(xPos, 0);
    }

    private void SetupSlider()
    {
        m_TargetSlider.value = GetAdjustedFractionalValue();

        // The fill rect and its Image are both optional, so the colour is only applied when both
        // exist.
        if (m_TargetSlider.fillRect != null)
        {
            Image fillImage = m_TargetSlider.fillRect.GetComponent<Image>();
            if (fillImage != null)
            {
                fillImage.color = m_Event.SharedProgressBarColor;
            }
        }
    }

    private void SetupGoals()
    {
        // Item i lands at xMin + (i+1) * spacing, so the last item sits at xMax and every item
        // marks the end of its goal's segment; e.g. width 400 with 4 goals puts items at xMin+100,
        // +200, +300, +400. With no goals the loop doesn't run.
        float spacing = m_Goals.Count > 0 ? (m_RewardItemParent.rect.width / m_Goals.Count) : 0;
        // A single goal is placed straight at xMax, which is where the general formula would also
        // put it.
        float xPos = m_Goals.Count > 1 ? (m_RewardItemParent.rect.xMin + spacing) : m_RewardItemParent.rect.xMax;
        float yPos = 0;
        for (int i = 0; i < m_Goals.Count; ++i)
        {
            Vector2 anchoredPosition = new Vector2(xPos, yPos);
            CreateGoalItem(m_Goals[i], anchoredPosition);

            xPos += spacing;
        }

        // The template is hidden only after all clones are made, so the clones keep the active
        // state they were copied with.
        m_RewardItemPrefab.SetActive(false);
    }

    private void CreateGoalItem(GSProgressionEventGoal goalData, Vector2 anchoredPosition)
    {
        GameObject itemGO = Instantiate(m_RewardItemPrefab);
        RectTransform itemRect = itemGO.transform as RectTransform;
        // Passing false keeps the clone's local layout, so the anchoredPosition set next is
        // measured in the parent's space.
        itemRect.SetParent(m_RewardItemParent, false);
        itemRect.anchoredPosition = anchoredPosition;

        var eventData = itemGO.GetComponent<listItem_EventRaidReward>();
        eventData.Setup(m_Event, goalData);
        m_RewardItems.Add(eventData);
    }

    private void UpdateGoals()
    {
        for (int i = 0; i < m_RewardItems.Count; ++i)
        {
            m_RewardItems[i].UpdateDisplay();
        }
    }

    /// <summary>
    /// Walks the goals in order. A collected goal adds a full segment. A reached but uncollected
    /// goal adds a full segment and stops. Otherwise the progress between the previous threshold
    /// and this one adds a partial segment and stops. Example: goals at 100/200/300, progress 150,
    /// first goal collected: 1/3 + InverseLerp(100,200,150)=0.5 scaled to 1/6, giving 0.5. Null
    /// progress gives 0.
    /// </summary>
    private float GetAdjustedFractionalValue()
    {
        var progress = m_Event.GetProgress();
        if (progress == null)
        {
            return 0.0f;
        }

        if (!m_Event.CanCollectSharedGoals())
        {
            return GetCantCollectAdjustedValue();
        }

        // With zero goals this division gives infinity rather than throwing, and the loop below
        // never runs, so 0 is returned.
        float segmentValue = 1.0f / m_Goals.Count;
        float value = 0.0f;

        for (int i = 0; i < m_Goals.Count; ++i)
        {
            // Stopping at the first reached but unclaimed goal keeps the fill from passing a
            // reward that is still waiting to be collected.
            if (progress.SharedProgress >= m_Goals[i].requiredCount
                && !progress.IsGoalCollected(m_Goals[i].id)) // If we have reached this goals threshold and we haven't collected it, display lower threshold bar
            {
                value += segmentValue;
                break;
            }
            else if (progress.IsGoalCollected(m_Goals[i].id)) // If we have already collected this goal, just fill in the bar up to that point
            {
                value += segmentValue;
            }
            else // Our progress falls between two thresholds
            {
                if (i > 0) // Range is between the last reward goal and this one
                {
                    float prevThreshold = m_Goals[i - 1].requiredCount;
                    float interpValue = Mathf.InverseLerp(prevThreshold, m_Goals[i].requiredCount, progress.SharedProgress);
                    float convertedValue = ConvertRange(interpValue, 0, 1, 0, segmentValue);
                    value += convertedValue;
                }
                else // Range is between 0 and this goal
                {
                    float interpValue = Mathf.InverseLerp(0, m_Goals[i].requiredCount, progress.SharedProgress);
                    float convertedValue = ConvertRange(interpValue, 0, 1, 0, segmentValue);
                    value += convertedValue;
                }
                break;
            }
        }

        return value;
    }

    /// <summary>
    /// Same segment mapping, but collection state is ignored: every goal whose threshold is reached
    /// counts as a full segment. E.g. goals 100/200/300 with progress 250 give 2/3 + 0.5 * 1/3 =
    /// 0.833.
    /// </summary>
    float GetCantCollectAdjustedValue()
    {
        var progress = m_Event.GetProgress();
        if (progress == null)
        {
            return 0.0f;
        }

        float segmentValue = 1.0f / m_Goals.Count;
        float value = 0.0f;

        for (int i = 0; i < m_Goals.Count; ++i)
        {
            if (progress.SharedProgress >= m_Goals[i].requiredCount) // Complete
            {
                value += segmentValue;
            }
            else // Our progress falls between two thresholds
            {
                // The first goal interpolates from 0, and later goals interpolate from the
                // previous goal's threshold.
                float prevThreshold = i > 0 ? m_Goals[i - 1].requiredCount : 0;
                float interpValue = Mathf.InverseLerp(prevThreshold, m_Goals[i].requiredCount, progress.SharedProgress);
                float convertedValue = ConvertRange(interpValue, 0, 1, 0, segmentValue);
                value += convertedValue;
                break;
            }
        }

        return value;
    }

    /// <summary>
    /// Linear remap between ranges; with old range 0..1 and new range 0..segment it reduces to
    /// value * segment.
    /// </summary>
    private float ConvertRange(float value, float oldMin, float oldMax, float newMin, float newMax)
    {
        return (value - oldMin) * (newMax - newMin) / (oldMax - oldMin) + newMin;
    }
}
