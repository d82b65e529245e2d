using UnityEngine;
using UnityEngine.UI;
using Core;

// **********listItem_GenericItemNamed is exactly the same as listItem_GenericItem, but it displays text instead of a number.*********
public class listItem_GenericItemNamed : MonoBehaviour {
    public static readonly float ANIMATION_WAIT_TIME = 0.075f;
    private static readonly float TOTAL_ANIMATION_DURATION = 0.3f;
    private static readonly float ALPHA_ANIMATION_DURATION = 0.05f;

#pragma warning disable 649
    [SerializeField] protected SpriteSwapper m_Img;
    [SerializeField] protected Text m_TxtQuantity;
    [SerializeField] protected Image m_BackgroundImage;
    [SerializeField] protected UITintable m_Tint;

    [SerializeField] protected GameObject m_AnimationHitFX; // Hit fx at the end of the animation.
    [SerializeField] protected Image m_AlternateBackground; // An image component displaying an alternate background. Useful for when the background depends on the rarity of the element.  
#pragma warning restore 649

    private bool m_Animating;
    private float m_Timer;
    private AnimationCurve m_AnimationCurve;

    /// <summary>
    /// Same sprite fallback and background rules as the generic entry's Setup.
    /// </summary>
    public void Setup(GSItem item, int minAmount, int maxAmount, bool showBackground = true, bool useAlternateBG = false) {
        m_Img.SetSprite(DB.ItemDB.LoadSpriteImageName(item.ID), false);

        //Load is a failsafe. If it cannot find object by its proper naming convention it checks to see what is set in its img field
        if (m_Img.myImg.sprite == null) {
            m_Img.SetSprite(item.img, false);
        }

        // A missing background is left untouched.
        if (!showBackground && m_BackgroundImage != null) {
            m_BackgroundImage.enabled = false;
        }

        // Alternative background - it will cover the normal background if active.
        if (m_AlternateBackground != null) {
            if (useAlternateBG) {
                m_AlternateBackground.enabled = true;
                m_BackgroundImage.enabled = false;
            } else {
                m_AlternateBackground.enabled = false;
            }
        }

        // Amount
        if (minAmount == maxAmount) {
            m_TxtQuantity.text = "x" + minAmount.ToString();
        } else {
            m_TxtQuantity.text = (minAmount + "-" + maxAmount);
        }

        TooltipButton item_tt = GetComponentInChildren<TooltipButton>();
        if (item_tt != null) {
            item_tt.SetCustomTooltipWithImage(item.localizedDisplayName, item.localizedDisplayDescription, item.img);
        }
    }

    /// <summary>
    /// This is the main difference between this "GenericItem" and "GenericItemNamed" -------> It displays string text instead of a number.
    /// </summary>
    public static listItem_GenericItemNamed InstantiateWithSpriteAndName(string spritePath, string name, bool showBackground = true, bool useAlternateBG = false) {
        // The name is taken as a localization key and passed through LocUtil.Localize before it is
        // shown.
        listItem_GenericItemNamed newItem = Instantiate<listItem_GenericItemNamed>(Resources.Load<listItem_GenericItemNamed>(ResourcePaths.LISTITEM_GENERICNAMED_RESOURCES_PATH));
        newItem.m_Img.SetSprite(spritePath, false);

        if (!showBackground && newItem.m_BackgroundImage != null) {
            newItem.m_BackgroundImage.enabled = false;
        }

        // Alternate background - it will cover the normal background if active.
        if (newItem.m_AlternateBackground != null) {
            if (useAlternateBG) {
                newItem.m_AlternateBackground.enabled = true;
                newItem.m_BackgroundImage.enabled = false;
            } else {
                newItem.m_AlternateBackground.enabled = false;
            }
        }
        newItem.m_TxtQuantity.text = LocUtil.Localize(name);

        return newItem;
    }

    #region animation
    /// <summary>
    /// Restarts the pop-in each call; objects without this component are ignored.
    /// </summary>
    public static void Animate(Transform transform, AnimationCurve animationCurve) {
        listItem_GenericItemNamed item = transform.GetComponent<listItem_GenericItemNamed>();
        if (item == null) {
            return;
        }
        if (transform.GetComponent<UIButtonBloop>() != null) {
            transform.GetComponent<UIButtonBloop>().ignoreOnInstantiateTime = 5f;
        }
        item.m_Animating = true;
        item.m_Timer = 0;
        item.m_AnimationCurve = animationCurve;
    }

    private void Update() {
        if (m_Animating) {
            m_Timer += Time.deltaTime;
            float percentage = m_AnimationCurve.Evaluate(m_Timer / TOTAL_ANIMATION_DURATION);

            // Scale runs from 3 down to 1 along the unclamped curve, while alpha fades in over the
            // first 0.05 s.
            transform.localScale = Vector3.LerpUnclamped(Vector3.one * 3, Vector3.one, percentage);
            m_Tint.SetAlpha(Mathf.Clamp01(m_Timer / ALPHA_ANIMATION_DURATION));

            // Snaps to scale 1 and full alpha once 0.3 s have passed, then fires the hit effect.
            if (m_Timer > TOTAL_ANIMATION_DURATION) {
                transform.localScale = Vector3.one;
                m_Tint.SetAlpha(1.0f);

                // HitFX.
                if (m_AnimationHitFX != null) {
                    m_AnimationHitFX.SetActive(true);
                }

                m_Animating = false;
            }
        }
    }
    #endregion
}
