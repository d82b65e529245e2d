/*
 * Shows a blinking glow over part of a health bar to preview an incoming heal or damage. Awake
 * builds an endlessly looping fade of the canvas group and deactivates the object. SetRange places
 * the glow span as fractions of the container, and SetHeal and SetDamage pick the active glow
 * images. The object is then shown while either stored amount is above the epsilon.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HealthBarGlowBehaviour : MonoBehaviour
{
    public enum GlowState
    {
        PotentialHeal,
        PotentialDamage,
        Deathblow,
    }


    public    Image                       healGlowImage           = null;
    public    Image                       damageGlowImage         = null;
    public    Image                       iconGlowImage           = null;

    public    RectTransform               container               = null;
    public    RectTransform               bounds                  = null;

    public    CanvasGroup                 canvasGroup             = null;

    private   GlowState                   glowState               = GlowState.PotentialHeal;
    private   float                       damageAmount            = 0.0f;
    private   float                       healAmount              = 0.0f;


    public void Awake()
    {
        // Replaces any canvasGroup assigned in the inspector with this object's own component and
        // starts it transparent.
        canvasGroup = GetComponent<CanvasGroup>();
        canvasGroup.alpha = 0.0f;

        Sequence blink      = DOTween.Sequence();

        blink.Append(canvasGroup.DOFade(0.5f, 0.5f));
        blink.AppendInterval(0.25f);
        blink.Append(canvasGroup.DOFade(0.0f, 0.5f));
        // -1 loops the fade forever. SetUpdate(true) runs it on unscaled time, so it keeps
        // blinking while the time scale is zero. Each cycle takes 1.25 s.
        blink.SetLoops(-1);
        blink.SetUpdate(true);

        gameObject.SetActive(false);
    }


    public void SetRange(float lowerBound, float upperBound)
    {
        // Both bounds are fractions clamped to 0..1. With 0.25 to 0.6 on a 400-wide container, the
        // left inset is 100 and the right inset is 160. Vertical offsets are kept.
        lowerBound = Mathf.Max(lowerBound, 0.0f);
        upperBound = Mathf.Min(upperBound, 1.0f);

        bounds.offsetMin = new Vector2(lowerBound * container.rect.width, bounds.offsetMin.y);
        bounds.offsetMax = new Vector2(-1.0f * (1.0f - upperBound) * container.rect.width, bounds.offsetMax.y);
    }


    public void SetHeal(float amount)
    {
        healAmount = amount;

        // An amount at or below the epsilon leaves the images as they are; only UpdateVisibility
        // reacts to it.
        if (healAmount > Core.Util.LOW_PRECISION_EPSILON)
        {
            healGlowImage.color = new Color(119.0f / 255.0f, 1.0f, 47.0f / 255.0f);

            healGlowImage.gameObject.SetActive(true);
            damageGlowImage.gameObject.SetActive(false);
            iconGlowImage.gameObject.SetActive(false);
        }

        UpdateVisibility();
    }


    public void SetDamage(float amount, bool isDeathblow)
    {
        damageAmount = amount;

        // A damage preview takes over from a heal preview: the heal glow is turned off and the
        // damage glow is turned on.
        if (damageAmount > Core.Util.LOW_PRECISION_EPSILON)
        {
            damageGlowImage.color = new Color(1.0f, 49.0f / 255.0f, 49.0f / 255.0f);

            healGlowImage.gameObject.SetActive(false);
            damageGlowImage.gameObject.SetActive(true);

            // On a deathblow the icon glow is recolored and activated.
            if (isDeathblow)
            {
                iconGlowImage.color = damageGlowImage.color;
                iconGlowImage.gameObject.SetActive(true);
            }
            else
            {
                iconGlowImage.gameObject.SetActive(false);
            }
        }

        UpdateVisibility();
    }


    private void UpdateVisibility()
    {
        // Clearing one amount with zero keeps the other preview showing, so both must be cleared
        // for this call to hide the object.
        bool visible =
            damageAmount > Core.Util.LOW_PRECISION_EPSILON ||
            healAmount > Core.Util.LOW_PRECISION_EPSILON;

        gameObject.SetActive(visible);
    }


    /// <summary>
    /// Hides without clearing the stored amounts, so a later SetHeal or SetDamage can show the glow
    /// again because of them.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
