/*
 * Shows a vertical rage-boost meter for a raid event. It loads the event's boost tiers and places
 * a marker at each tier boundary above the bottom one. It fills a slider from the cached boost
 * level and shows the current tier's multiplier and a decay countdown. Initialize must run first,
 * because it sets the event, the tiers and the Spine graphics used later. OnSliderChanged compares
 * the new slider value with the previous one to pick effect animations. Update counts the decay
 * text down locally once per second and calls Refresh when its update timer passes
 * s_UpdateInterval.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;

public class EventRaidRageBoostMeter : MonoBehaviour
{
    [SerializeField] private Slider m_BoostSlider;
    [SerializeField] private RectTransform m_MultiplierTracker;
    [SerializeField] private Text m_Multiplier;
    [SerializeField] private Text m_DecayTimer;
    [SerializeField] private GameObject m_MarkerPrefab;
    [SerializeField] private RectTransform m_MarkerParent;
    [SerializeField] private Button m_InfoButton;
    [SerializeField] private SkeletonGraphic m_SkeletonGraphic;
    [SerializeField] private SkeletonGraphic m_LoopingGraphic;

    /// <summary>
    /// Threshold that the accumulated m_UpdateTimer must exceed before Update calls Refresh.
    /// </summary>
    private static readonly float s_UpdateInterval = 10f;
    private RaidEvent m_Event;
    private List<GSRaidEventBoostTier> m_BoostTiers = new List<GSRaidEventBoostTier>();
    private List<listItem_EventRaidBoostMarker> m_Markers = new List<listItem_EventRaidBoostMarker>();
    /// <summary>
    /// Accumulates frame time toward the next one-second decrement of the countdown.
    /// </summary>
    private float m_DisplayTimer = 0;
    /// <summary>
    /// Local countdown, reloaded from the cached boost whenever a tier matches in
    /// GetInterpolatedValue, and decremented in Update between reloads.
    /// </summary>
    private int m_DecaySeconds = 0;
    private float m_UpdateTimer = 0;
    /// <summary>
    /// Slider value seen by the previous OnSliderChanged, used to detect an increase.
    /// </summary>
    private float m_OldSliderValue = 0;

    public void Initialize(RaidEvent raidEvent, string eventID)
    {
        m_Event = raidEvent;
        // Tier order sets segment order: index 0 is the bottom segment of the meter.
        m_BoostTiers.AddRange(GSRaidEventBoostTier.ByEventID(eventID));

        // Prepares both Spine graphics so that their AnimationState can be driven in
        // OnSliderChanged.
        m_SkeletonGraphic.Initialize(false);
        m_LoopingGraphic.Initialize(false);
        SetTierMarkers();
        Refresh();
    }

    public void Refresh()
    {
        SetupSlider();
    }

    private void SetTierMarkers()
    {
        if (m_BoostTiers.Count == 0)
        {
            return;
        }

        // Marker i sits at yMin + i * spacing, the bottom of tier i's segment, which matches a
        // slider value of i/Count; e.g. height 300 with 3 tiers puts markers at yMin+100 and
        // yMin+200.
        float spacing = m_MarkerParent.rect.height / m_BoostTiers.Count;
        float yPos = m_MarkerParent.rect.yMin;
        float xPos = 0f;

        // Skip the first marker because a meter at 0 is pointless 
        for (int i = 0; i < m_BoostTiers.Count; ++i)
        {
            Vector2 markerPosition = new Vector2(xPos, yPos);
            // Index 0 would sit at yMin, the empty end of the meter, so no marker is made for it.
            if (i > 0)
            {
                CreateMarker(m_BoostTiers[i], markerPosition);
            }

            yPos += spacing;
        }
    }

    private void CreateMarker(GSRaidEventBoostTier tier, Vector2 position)
    {
        GameObject markerGO = GameObject.Instantiate(m_MarkerPrefab);
        if (markerGO != null)
        {
            RectTransform markerRect = markerGO.transform as RectTransform;
            markerRect.SetParent(m_MarkerParent, false);
            markerRect.anchoredPosition = position;

            listItem_EventRaidBoostMarker marker = markerGO.GetComponent<listItem_EventRaidBoostMarker>();
            marker.Setup(m_Event, tier);
            // The clone is activated explicitly, so the prefab itself can stay inactive.
            markerGO.SetActive(true);
            m_Markers.Add(marker);
        }
    }

    void SetupSlider()
    {
        m_BoostSlider.value = GetInterpolatedValue();
        // The multiplier tracker follows the fill: its y is set to twice the fill rect's top edge
        // while its x is kept.
        float currValue = m_BoostSlider.fillRect.rect.yMax * 2;
        m_MultiplierTracker.anchoredPosition = new Vector2(m_MultiplierTracker.anchoredPosition.x, currValue);
    }

    /// <summary>
    /// Needs at least one tier and a cached boost for this event. The looping effect stays on while
    /// the level is at or above the top tier's MinLevel. A one-shot effect plays only when the
    /// slider rose: the full-bar effect at or above the top tier's MaxLevel, otherwise the
    /// small-increase effect.
    /// </summary>
    public void OnSliderChanged()
    {
        var maxIndex = m_BoostTiers.Count - 1;
        var boostValue = Singleton<RaidEventManager>.Instance.GetCachedBoost(m_Event.id).GetCurrentLevel();
        if (boostValue >= m_BoostTiers[maxIndex].MinLevel)
        {
            m_LoopingGraphic.gameObject.SetActive(true);
            m_LoopingGraphic.AnimationState.SetAnimation(0, "Rage_Meter_Bar_Full_FX_Loop", true);
            // Update(0) applies the new animation's first pose in the same frame, without waiting
            // for the next tick.
            m_LoopingGraphic.AnimationState.Update(0);
        }
        else 
        {
            m_LoopingGraphic.gameObject.SetActive(false);
        }

        if (m_BoostSlider.value > m_OldSliderValue)
        {
            m_SkeletonGraphic.gameObject.SetActive(true);
            if (boostValue >= m_BoostTiers[maxIndex].MaxLevel)
            {
                m_SkeletonGraphic.AnimationState.SetAnimation(0, "Rage_Meter_Bar_Full_FX", false);
            }
            else
            {
                m_SkeletonGraphic.AnimationState.SetAnimation(0, "Rage_Meter_Small_Increase_FX", false);
            }

            m_SkeletonGraphic.AnimationState.Update(0);
        }

        m_OldSliderValue = m_BoostSlider.value;
    }

    /// <summary>
    /// Tiers entirely below the level add full segments, and the tier containing the level adds a
    /// partial segment, sets the multiplier text and reloads the countdown. Example: tiers 0-9 and
    /// 10-19 out of 4 give segments of 0.25; level 15 yields 0.25 + (5/9)*0.25 ≈ 0.389. A level
    /// that falls in no tier leaves both texts unchanged.
    /// </summary>
    float GetInterpolatedValue()
    {
        float segmentValue = 1.0f / m_BoostTiers.Count;
        float value = 0.0f;
        RaidEventBoostData cachedBoost = Singleton<RaidEventManager>.Instance.GetCachedBoost(m_Event.id);
        int currentBoostValue = cachedBoost != null ? cachedBoost.GetCurrentLevel() : 0;

        for (int i = 0; i < m_BoostTiers.Count; ++i)
        {
            // Ranges are inclusive at both ends, so a level shared by two tiers is assigned to the
            // earlier one.
            if (currentBoostValue >= m_BoostTiers[i].MinLevel && currentBoostValue <= m_BoostTiers[i].MaxLevel)
            {
                float prevThreshold = m_BoostTiers[i].MinLevel;
                float interpValue = Mathf.InverseLerp(prevThreshold, m_BoostTiers[i].MaxLevel, currentBoostValue);
                float convertedValue = ConvertRange(interpValue, 0, 1, 0, segmentValue);
                value += convertedValue;
                m_Multiplier.text = string.Format("{0}x", m_BoostTiers[i].Multiplier.ToString());
                m_DecaySeconds = cachedBoost != null ? cachedBoost.GetSecondsUntilMultiplierDecay() : 0;
                m_DecayTimer.text = TimeStringConverter.SecToString(m_DecaySeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
                m_UpdateTimer = s_UpdateInterval;
                break;
            }
            else if (currentBoostValue > m_BoostTiers[i].MaxLevel)
            {
                value += segmentValue;
            }
        }

        return value;
    }

    private float ConvertRange(float value, float oldMin, float oldMax, float newMin, float newMax)
    {
        return (value - oldMin) * (newMax - newMin) / (oldMax - oldMin) + newMin;
    }

    public void OnInfoButtonClicked()
    {
        Tooltip.Get().OpenTooltip("RageMeter");
    }

    private void Update()
    {
        m_DisplayTimer += Time.deltaTime;
        m_UpdateTimer += Time.deltaTime;

        if(m_DisplayTimer > 1)
        {
            // Subtracting one rather than zeroing keeps the leftover fraction, so the per-second
            // ticks don't drift.
            m_DisplayTimer -= 1;
            m_DecaySeconds -= 1;
            m_DecayTimer.text = TimeStringConverter.SecToString(m_DecaySeconds, TimeStringConverter.timeFormat.dayHourMinSec_Letters);
        }

        if(m_UpdateTimer > s_UpdateInterval)
        {
            Refresh();
        }
    }
}
