/*
 * Pins this element to the leading edge of a filled Image every LateUpdate, in edit mode too. It
 * does this by parenting the element to the image and placing it along the fill axis. A segmented
 * fill bar, when set, replaces m_Target each frame with its active segment's fill image.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class UIPositionFromFillAmount : MonoBehaviour 
{
    public UISegmentedFillBar m_SegmentedTarget = null;
    public Image m_Target = null;
    private RectTransform m_RectTransform = null;

    private void LateUpdate()
    {
        if(m_SegmentedTarget != null && m_SegmentedTarget.GetActiveSegment() != null)
        {
            m_Target = m_SegmentedTarget.GetActiveSegment().m_FillImage;
        }
        
        if (m_Target == null)
        {
            return;
        }

        if(m_RectTransform == null)
        {
            m_RectTransform = transform as RectTransform;
        }

        if (m_RectTransform == null)
        {
            return;
        }

        // worldPositionStays false keeps the local anchors and offsets, which are then overwritten
        // below.
        transform.SetParent(m_Target.transform, false);

        RectTransform targetTransform = m_Target.transform as RectTransform;

        if(targetTransform == null)
        {
            return;
        }

        // fillOrigin, 0 or 1 for horizontal and vertical fills, becomes the anchor on the fill
        // axis. Any fill method other than horizontal is treated as vertical.
        m_RectTransform.anchorMin = (m_Target.fillMethod == Image.FillMethod.Horizontal) ? new Vector2(m_Target.fillOrigin, m_RectTransform.anchorMin.y) : new Vector2(m_RectTransform.anchorMin.x, m_Target.fillOrigin);
        m_RectTransform.anchorMax = (m_Target.fillMethod == Image.FillMethod.Horizontal) ? new Vector2(m_Target.fillOrigin, m_RectTransform.anchorMax.y) : new Vector2(m_RectTransform.anchorMax.x, m_Target.fillOrigin);

        // The offset is the filled length, pointing away from the origin. A 300-wide horizontal
        // bar filled from the left at fillAmount 0.4 gives x 120, and filled from the right gives
        // -120.
        m_RectTransform.anchoredPosition = (m_Target.fillMethod == Image.FillMethod.Horizontal) ? new Vector2(targetTransform.rect.width * m_Target.fillAmount * (m_Target.fillOrigin == 0 ? 1f : -1f), m_RectTransform.anchoredPosition.y) : new Vector2(m_RectTransform.anchoredPosition.x, targetTransform.rect.height * m_Target.fillAmount * (m_Target.fillOrigin == 0 ? 1f : -1f));
    }
}
