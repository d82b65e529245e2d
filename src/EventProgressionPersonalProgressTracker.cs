/*
 * Draws a player's personal progress toward a sorted list of event goals: a slider, a marker with
 * the capped resource count that moves with it, and one reward item per goal spaced evenly across
 * a container. Setup builds the goal list and the reward items once. UpdateDisplay then refreshes
 * the slider, marker and existing items without creating new ones, so Setup must run first. The
 * bar is not linear in the resource count: each goal owns an equal share of it, and
 * GetAdjustedFractionalValue converts progress into that piecewise scale for both the slider and
 * the marker.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class EventProgressionPersonalProgressTracker : MonoBehaviour
{
    [SerializeField] private Slider m_TargetSlider = null;
    [SerializeField] private Text m_ResourceNameText = null;
    [SerializeField] private RectTransform m_ResourceEarnedContainer = null;
    [SerializeField] private Text m_ResourceEarnedText = null;
    [SerializeField] private Text m_ResourceCountText = null;
    [SerializeField] private GameObject m_RewardItemPrefab = null;
    [SerializeField] private RectTransform m_RewardItemParent = null;

    private ProgressionEvent m_Event;
    private List<GSProgressionEventGoal> m_Goals;
    private List<listItem_EventProgressionPersonalReward> m_RewardItems;

    public void Setup(ProgressionEvent progressionEvent)
    {
        m_Event = progressionEvent;
        m_Goals = m_Event.GetSortedPersonalGoals();
        m_RewardItems = new List<listItem_EventProgressionPersonalReward>();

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
    /// Finds the reward item created for the given goal ID, or returns null when no item matches.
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
        int nextGoalRequiredCount = m_Event.GetNextPersonalGoalRequiredCount();
        // The shown count is capped at the next goal's requirement, so 120 earned toward a goal of
        // 100 reads "x100".
        int resourceCount = Mathf.Min(m_Event.personalProgress, nextGoalRequiredCount);
        string resourceName = LocUtil.Localize(m_Event.resourceName);

        m_ResourceEarnedText.text = LocUtil.Localize("Data_GSProgressionEvent_ResourceEarned", resourceName);
        m_ResourceCountText.text = "x" + resourceCount;

        float adjustedFractionalValue = GetAdjustedFractionalValue();
        // The marker is placed at the same fraction across the reward container as the slider
        // value, so it sits at the slider fill's relative position.
        float sliderContainerLerp = Mathf.Lerp(m_RewardItemParent.rect.xMin, m_RewardItemParent.rect.xMax, adjustedFractionalValue);
        m_ResourceEarnedContainer.anchoredPosition = new Vector2(sliderContainerLerp, 0f);
    }

    private void SetupSlider()
    {
        m_TargetSlider.value = GetAdjustedFractionalValue();

        if (m_TargetSlider.fillRect != null)
        {
            Image sliderImage = m_TargetSlider.fillRect.GetComponent<Image>();
            if (sliderImage != null)
            {
                sliderImage.color = m_Event.PersonalProgressBarColor;
            }
        }
    }

    private void SetupGoals()
    {
        // Goals are spaced by an equal share of the container width, the first one share in from
        // the left edge. For example, width 300 and three goals give a spacing of 100 and
        // positions xMin+100, xMin+200 and xMin+300, the last on the right edge. A single goal is
        // placed directly at the right edge.
        float adjustmentPerGoal = m_Goals.Count > 0 ? m_RewardItemParent.rect.width / m_Goals.Count : 0f;
        float startX = m_Goals.Count > 1 ? m_RewardItemParent.rect.xMin + adjustmentPerGoal : m_RewardItemParent.rect.xMax;
        float y = 0f;

        for (int i = 0; i < m_Goals.Count; ++i)
        {
            Vector2 itemPosition = new Vector2(startX, y);

            CreateGoalItem(m_Goals[i], itemPosition);

            startX += adjustmentPerGoal;
        }

        // The template is hidden after cloning so that the clones, which copy its active state,
        // stay visible.
        m_RewardItemPrefab.SetActive(false);
    }

    private void CreateGoalItem(GSProgressionEventGoal goalData, Vector2 anchoredPosition)
    {
        GameObject item = Instantiate(m_RewardItemPrefab);
        RectTransform itemTrans = item.transform as RectTransform;
        itemTrans.SetParent(m_RewardItemParent, false);
        itemTrans.anchoredPosition = anchoredPosition;

        listItem_EventProgressionPersonalReward eventItem = item.GetComponent<listItem_EventProgressionPersonalReward>();
        eventItem.Setup(m_Event, goalData);
        m_RewardItems.Add(eventItem);
    }

    private void UpdateGoals()
    {
        for (int i = 0; i < m_RewardItems.Count; ++i)
        {
            m_RewardItems[i].UpdateDisplay();
        }
    }

    /// <summary>
    /// Each goal gets an equal 1/n share of the bar, whatever its required count. Collected goals
    /// fill their whole share. The first goal that is reached but not collected fills its share and
    /// ends the loop. The first goal not yet reached adds part of its share, based on where
    /// progress lies between the previous goal's requirement (or 0) and its own, then ends the
    /// loop. Example: goals 100 and 300, the first collected, 200 earned gives 0.5 + 0.5 ×
    /// InverseLerp(100, 300, 200) = 0.75. With no goals the loop doesn't run and 0 is returned.
    /// </summary>
    private float GetAdjustedFractionalValue()
    {
        float setting = 1f / m_Goals.Count;
        float value = 0f;

        for (int i = 0; i < m_Goals.Count; ++i)
        {
            ProgressionEventProgress progress = m_Event.GetProgress();

            // We've reached this goal but haven't collected it yet
            if (progress.PersonalProgress >= m_Goals[i].requiredCount && !progress.IsGoalCollected(m_Goals[i].id))
            {
                value += setting;
                break;
            }
            // We've collected this goal
            else if (progress.IsGoalCollected(m_Goals[i].id))
            {
                value += setting;
            }
            // This is the goal we're currently working towards
            else
            {
                // We're not on the first goal, so converting has to process the goal index earlier just to determine the lower limit which is the last goals required count
                if (i > 0)
                {
                    float minValue = m_Goals[i - 1].requiredCount;
                    float inverseLerp = Mathf.InverseLerp(minValue, m_Goals[i].requiredCount, progress.PersonalProgress);
                    float convertedValue = ConvertRange(inverseLerp, 0f, 1f, 0f, setting);

                    value += convertedValue;
                }
                else
                {
                    float inverseLerp = Mathf.InverseLerp(0, m_Goals[i].requiredCount, progress.PersonalProgress);
                    float convertedValue = ConvertRange(inverseLerp, 0f, 1f, 0f, setting);

                    value += convertedValue;
                }

                break;
            }
        }

        return value;
    }

    // Ref: https://stackoverflow.com/questions/929104/how-to-calculate-the-ratio-of-two-numbers-depending-on-a-sliding-scale
    private float ConvertRange(float value, float oldMin, float oldMax, float newMin, float newMax)
    {
        // Maps value linearly from one range to another. With the 0..1 to 0..setting call above,
        // it reduces to value × setting.
        return ((value - oldMin) * (newMax - newMin)) / (oldMax - oldMin) + newMin;
    }
}
