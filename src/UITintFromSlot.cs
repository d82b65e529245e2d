/*
 * Copies the colour of one named Spine skeleton slot onto this object's UITintable every frame, so
 * the UI follows slot colour and visibility as animated in Spine. OnEnable adds Initialize to the
 * skeleton's OnRebuild and also runs it once, so the slot is looked up again after every rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

using Spine;
using Spine.Unity;
using Core;

[RequireComponent(typeof(UITintable))]
public class UITintFromSlot : MonoBehaviour
{
    [SerializeField]
    private bool m_AlphaOnly;
    [SerializeField]
    [SpineSlot]
    private string m_SlotName = Str.EMPTY;
    [SerializeField]
    private SkeletonAnimation m_SkeletonAnimation;

    private UITintable m_TintHandler;
    private Slot m_Slot;

    public SkeletonAnimation GetSkeletonAnimation()
    {
        return m_SkeletonAnimation;
    }

    private void Initialize(SkeletonRenderer skeletonRenderer)
    {
        if (skeletonRenderer == null) { return; }
        m_TintHandler = GetComponent<UITintable>();
        // The renderer is initialized before its skeleton is read, and the skeleton is checked for
        // null in case it is still missing.
        skeletonRenderer.Initialize(false);
        if (skeletonRenderer.skeleton != null)
        {
            m_Slot = skeletonRenderer.skeleton.FindSlot(m_SlotName);
            // If the slot is not found, m_Slot stays null and Update does nothing.
            if (m_Slot == null)
            {
                Debug.LogError(DebugUtil.GetScenePath(gameObject) + ".UITintFromSlot.Start: Could not find slot " + m_SlotName + ".", gameObject);
            }
        }
    }

    private void OnEnable()
    {
        m_SkeletonAnimation.OnRebuild += Initialize;
        Initialize(m_SkeletonAnimation);
    }

    private void OnDisable()
    {
        m_SkeletonAnimation.OnRebuild -= Initialize;
    }

    private void Update()
    {
        if (m_Slot == null) { return; }
        // A slot with no attachment draws nothing, so the UI is hidden with alpha 0. In alpha-only
        // mode just the slot alpha is copied. Otherwise the full RGBA goes through SetTint, which
        // sets both the tint and the CanvasGroup alpha.
        if (m_Slot.Attachment == null)
        {
            m_TintHandler.SetAlpha(0);
        }
        else if (m_AlphaOnly)
        {
            m_TintHandler.SetAlpha(m_Slot.A);
        }
        else
        {
            m_TintHandler.SetTint(new Color(m_Slot.R, m_Slot.G, m_Slot.B, m_Slot.A));
        }
    }
}
