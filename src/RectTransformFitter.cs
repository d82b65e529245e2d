/*
 * Keeps this RectTransform sized to a fixed fraction of a target's rect, the parent by default, in
 * edit mode and play. Awake resolves the target and sizes once. Update resizes when the target's
 * size changes, and every frame while running in the editor. Reset captures the current ratio as
 * the fraction.
 */
using UnityEngine;

[DisallowMultipleComponent]
[RequireComponent(typeof(RectTransform))]
[ExecuteInEditMode]
public class RectTransformFitter : MonoBehaviour {

    [SerializeField]
    private RectTransform m_Target;
    [SerializeField]
    private bool m_TargetParent = true;
    [SerializeField]
    private Vector2 m_SizeFraction = Vector2.zero;

    private Vector2 m_LastTargetSize;
    private RectTransform m_RectTransform;

    private void Awake() {
        m_RectTransform = transform as RectTransform;

        UpdateTarget();
        Update();
    }

    private void Update() {
        if (m_Target != null) {
            if (m_LastTargetSize != m_Target.rect.size || Application.isEditor) {
                m_LastTargetSize = m_Target.rect.size;
                float xRate = m_LastTargetSize.x * m_SizeFraction.x;
                float yRate = m_LastTargetSize.y * m_SizeFraction.y;

                m_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, xRate);
                m_RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, yRate);

            }
        }
    }

    private void Reset() {
        UpdateTarget();
        m_SizeFraction = GetTargetSizeDifference();
        Update();
    }

    private void UpdateTarget() {
        if (m_TargetParent)
            m_Target = transform.parent as RectTransform;
    }

    /// <summary>
    /// Example: self 100x50 in a 400x200 target gives (0.25, 0.25). Without both transforms it
    /// returns (1, 1).
    /// </summary>
    private Vector2 GetTargetSizeDifference() {
        if (m_Target != null && m_RectTransform != null) {
            Vector2 targetSize = m_Target.rect.size;
            Vector2 selfSize = m_RectTransform.rect.size;
            float xDiff = selfSize.x / targetSize.x;
            float yDiff = selfSize.y / targetSize.y;

            return new Vector2(xDiff, yDiff);
        }

        return Vector2.one;
    }
}
