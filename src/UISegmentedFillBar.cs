/*
 * Drives a bar of Image segments that fill one after another. The overall m_FillAmount in 0..1 is
 * split among segments by their fill weights, while m_Width is split into segment widths by their
 * size weights. SumWeights must run before ResizeSegments and FillSegments, because both divide by
 * its cached totals; OnEnable and the weight setters call them in that order. FillOverTime starts
 * a one-second linear animation that Update advances. In edit mode Update also re-sums and resizes
 * every frame, so inspector edits show.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UISegmentedFillBar : MonoBehaviour
{
    [Serializable]
    public class Segment
    {
        public Image m_FillImage;
        public RectTransform m_SegmentTransform;
        public float m_SizeWeight = 1;
        public float m_FillWeight = 1;
    }

    [SerializeField]
    private Segment[] m_Segments = new Segment[0];
    [SerializeField]
    private float m_Width;
    [Range(0, 1f)]
    public float m_FillAmount;

    /// <summary>
    /// -1 lies outside the clamped 0..1 range, so an unforced fill never treats it as unchanged.
    /// </summary>
    private float m_CurrentFillAmount = -1;
    private float m_SummedSizeWeight;
    private float m_SummedFillWeight;

    private float m_PreSequenceDelay = 1;
    private float m_ProgressDuration;
    private float m_PostSequenceDelay;
    private float m_MidSequenceDelay;
    private float m_Delta = 1000;

    private float m_Timer;
    private float m_StartingValue;
    private float m_EndingValue;
    private float m_MaxValue;
    private float m_CurrentValue;
    private Segment m_ActiveSegment;
    private bool m_UsingCoroutine;

    public int GetSegmentCount()
    {
        return m_Segments.Length;
    }

    /// <summary>
    /// Out-of-range indices are ignored. The refill is forced because the same fill amount now maps
    /// to different per-segment fills.
    /// </summary>
    public void SetSegmentFillWeight(int segmentIndex, float fillWeight)
    {
        if (segmentIndex < 0 || segmentIndex >= m_Segments.Length)
        {
            return;
        }

        m_Segments[segmentIndex].m_FillWeight = fillWeight;

        SumWeights();
        FillSegments(true);
    }

    /// <summary>
    /// Only widths depend on size weights, so no refill is needed.
    /// </summary>
    public void SetSegmentSizeWeight(int segmentIndex, float sizeWeight)
    {
        if (segmentIndex < 0 || segmentIndex >= m_Segments.Length)
        {
            return;
        }

        m_Segments[segmentIndex].m_SizeWeight = sizeWeight;

        SumWeights();
        ResizeSegments();
    }

    public float GetSummedFillWeight()
    {
        return m_SummedFillWeight;
    }

    /// <summary>
    /// m_ActiveSegment is only set by FillSegments. The unforced call returns early and leaves it
    /// null if the fill amount already equals m_CurrentFillAmount or the fill weights sum to about
    /// zero.
    /// </summary>
    public Segment GetActiveSegment()
    {
        if (m_ActiveSegment == null)
        {
            SumWeights();
            FillSegments(false);
        }
        return m_ActiveSegment;
    }

    private void SumWeights()
    {
        m_SummedSizeWeight = 0;
        m_SummedFillWeight = 0;

        for (int i = 0; i < m_Segments.Length; i++)
        {
            m_SummedSizeWeight += m_Segments[i].m_SizeWeight;
            m_SummedFillWeight += m_Segments[i].m_FillWeight;
        }
    }

    void ResizeSegments()
    {
        // A zero total would divide by zero, so the current widths are kept.
        if (Core.Util.Approximately(m_SummedSizeWeight, 0))
        {
            return;
        }

        for (int i = 0; i < m_Segments.Length; i++)
        {
            if (m_Segments[i].m_SegmentTransform == null)
            {
                continue;
            }

            // For example, size weights 1, 1 and 2 with m_Width 400 give widths of 100, 100 and
            // 200.
            float percent = m_Segments[i].m_SizeWeight / m_SummedSizeWeight;
            float size = m_Width * percent;
            m_Segments[i].m_SegmentTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, size);
        }
    }

    void FillSegments(bool forced)
    {
        if ((Core.Util.Approximately(m_SummedFillWeight, 0)))
        {
            return;
        }

        // Clamping writes back into the public field, so an out-of-range value set from code is
        // corrected in place.
        m_FillAmount = Mathf.Clamp01(m_FillAmount);

        if (!forced && Core.Util.Approximately(m_CurrentFillAmount, m_FillAmount))
        {
            return;
        }

        m_CurrentFillAmount = m_FillAmount;

        // The active segment ends up as the last segment whose start offset is at or below the
        // fill amount, within EPSILON. Segments with no image or zero weight are skipped: they
        // never become active and do not advance the offset.
        m_ActiveSegment = null;
        float previousFillWeight = 0;
        for (int i = 0; i < m_Segments.Length; i++)
        {
            if (m_Segments[i].m_FillImage == null || Core.Util.Approximately(m_Segments[i].m_FillWeight, 0))
            {
                continue;
            }

            if (m_FillAmount >= previousFillWeight - Core.Util.EPSILON)
            {
                m_ActiveSegment = m_Segments[i];
            }

            float weightPercentage = m_Segments[i].m_FillWeight / m_SummedFillWeight;
            // For example, fill weights 1 and 3 give shares of 0.25 and 0.75. A fill of 0.5 gives
            // 0.5/0.25 = 2 for the first segment and (0.5-0.25)/0.75 ≈ 0.33 for the second. Image
            // clamps fillAmount to 0..1, so the first segment shows full.
            float percentageFromSegment = (m_FillAmount - previousFillWeight) / weightPercentage;
            m_Segments[i].m_FillImage.fillAmount = percentageFromSegment;
            previousFillWeight += weightPercentage;
        }
    }

    /// <summary>
    /// start and end are in fill-weight units, because Update divides the animated value by the
    /// summed fill weight. With weights summing to 4, FillOverTime(1, 3, …) moves the fill from
    /// 0.25 to 0.75.
    /// </summary>
    public void FillOverTime(int start, int end, int max)
    {
        m_UsingCoroutine = true;
        m_Timer = 0;
        m_StartingValue = m_CurrentValue = start;
        m_EndingValue = end;
        m_MaxValue = max;
    }

    private void OnEnable()
    {
        SumWeights();
        ResizeSegments();
        FillSegments(true);
    }

    void Update()
    {
        // The animation does not advance while ZoopAnimation.CheckForZoop reports true for this
        // object, and it stops once the timer reaches 1.
        if (m_UsingCoroutine && !ZoopAnimation.CheckForZoop(gameObject) && m_Timer < 1)
        {
            // The timer counts seconds and is clamped at 1, so the animation always lasts one
            // second, whatever the distance.
            m_Timer = Mathf.Clamp01(m_Timer + Time.deltaTime);

            float difference = m_EndingValue - m_StartingValue;
            m_CurrentValue = m_StartingValue + (difference * (m_Timer));

            // On the last step the value snaps to the end value and the animation is switched off.
            if (m_Timer >= 1)
            {
                m_CurrentValue = m_EndingValue;
                m_UsingCoroutine = false;
            }

            m_FillAmount = m_CurrentValue / GetSummedFillWeight();
        }

        // In play mode weights only change through the setters, which re-sum themselves.
        if (!Application.isPlaying)
        {
            SumWeights();
            ResizeSegments();
        }

        FillSegments(false);
    }

    float ConvertValue(float value, float oldMin, float oldMax, float newMin, float newMax)
    {
        return (((value - oldMin) / (oldMax - oldMin)) * (newMax - newMin)) + newMin;
    }
}
