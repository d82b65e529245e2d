/*
 * Shows or hides four optional edge objects, one per direction, each frame. An edge is active
 * while its ScrollRect can still scroll that way. OnEnable runs the same check at once, so the
 * edges are right before the first Update.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIScrollRectEdges : MonoBehaviour
{
    [SerializeField]
    private ScrollRect m_ScrollRect;

    [SerializeField]
    private GameObject m_LeftEdge;
    [SerializeField]
    private GameObject m_RightEdge;
    [SerializeField]
    private GameObject m_TopEdge;
    [SerializeField]
    private GameObject m_BottomEdge;

    [SerializeField]
    private bool m_IgnoreContentSize;

    void OnEnable()
    {
        Update();
    }

    void Update()
    {
        if (m_ScrollRect == null || m_ScrollRect.viewport == null || m_ScrollRect.content == null)
        {
            return;
        }

        // Horizontal edges count only when the content is wider than the viewport, or always when
        // m_IgnoreContentSize is set; doFancyHeight does the same for height.
        bool doFancy = m_IgnoreContentSize || m_ScrollRect.viewport.rect.width < m_ScrollRect.content.rect.width;
        bool doFancyHeight = m_IgnoreContentSize || m_ScrollRect.viewport.rect.height < m_ScrollRect.content.rect.height;

        if (m_LeftEdge != null)
        {
            // normalizedPosition.x runs from 0 at the left end to 1 at the right end. The left
            // edge shows once the view is more than the epsilon away from 0, and the right edge
            // shows until it is within the epsilon of 1.
            m_LeftEdge.SetActive(doFancy && m_ScrollRect.normalizedPosition.x > Core.Util.SUPER_LOW_PRECISION_EPSILON);
        }

        if (m_RightEdge != null)
        {
            m_RightEdge.SetActive(doFancy && m_ScrollRect.normalizedPosition.x < 1 - Core.Util.SUPER_LOW_PRECISION_EPSILON);
        }

        if (m_TopEdge != null)
        {
            // Vertically, 1 is the top. The top edge shows while y is below 1 and the bottom edge
            // while y is above 0.
            m_TopEdge.SetActive(doFancyHeight && m_ScrollRect.normalizedPosition.y < 1 - Core.Util.SUPER_LOW_PRECISION_EPSILON);
        }

        if (m_BottomEdge != null)
        {
            m_BottomEdge.SetActive(doFancyHeight && m_ScrollRect.normalizedPosition.y > Core.Util.SUPER_LOW_PRECISION_EPSILON);
        }
    }
}
