/*
 * Tints a UI hierarchy by multiplying each Graphic, Shadow and Outline colour by a tint. Each
 * element's untinted base colour is stored by instance ID, so repeated tints do not compound.
 * Alpha is handled separately, through a CanvasGroup on this object. StartCrossFade and StartFade
 * animate tint and alpha in Update and call an optional action when they finish. Update also
 * reapplies m_Tint when it has been edited directly. Code that recolours a tinted Graphic should
 * call SetBaseColor, so that every enclosing UITintable stores the new base colour.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Core;

public class UITintable : MonoBehaviour
{
    public bool m_ApplyTintToChildren = true;
    public Color m_Tint = Color.white;

    private Color m_CurrentTint = Color.white;
    /// <summary>
    /// Maps the instance ID of a Graphic, Shadow or Outline to its untinted colour. Entries are
    /// also copied between nested tintables by AddOriginColors.
    /// </summary>
    private Dictionary<int, Color> m_BaseColors = new Dictionary<int, Color>();

    private CanvasGroup m_CanvasGroup;

    // cross fading
    private UnityAction m_CrossFadeCompleteAction;
    private bool m_CrossFading;
    private Color m_OriginTint = Color.black;
    private Color m_DestinationTint = Color.white;
    private float m_CrossFadeDuration;
    private float m_CrossFadeTimer;

    // fading
    private UnityAction m_FadeCompleteAction;
    private bool m_Fading;
    private float m_OriginAlpha;
    private float m_DestinationAlpha;
    private float m_FadeDuration;
    private float m_FadeTimer;

    /// <summary>
    /// Stores color as the graphic's base in every UITintable on the graphic or its parents,
    /// inactive ones included. The graphic then gets the plain colour, not a tinted one. While any
    /// of those tintables is cross-fading, the result of DivideColors on the graphic's previous
    /// colour and the new base is multiplied in.
    /// </summary>
    public static void SetBaseColor(Graphic graphic, Color color)
    {
        Color fadeColor = Color.white;
        UITintable[] tintables = graphic.GetComponentsInParent<UITintable>(true);
        foreach (UITintable tintable in tintables)
        {
            if (!tintable.m_BaseColors.ContainsKey(graphic.GetInstanceID()))
            {
                tintable.m_BaseColors.Add(graphic.GetInstanceID(), color);
            }
            else
            {
                tintable.m_BaseColors[graphic.GetInstanceID()] = color;
            }

            if (tintable.IsCrossFading())
            {
                fadeColor = graphic.color.DivideColors(tintable.m_BaseColors[graphic.GetInstanceID()]);
            }
        }
        graphic.color = color * fadeColor;
    }

    public static void SetTint(GameObject gameObject, Color color)
    {
        // Inactive objects are refused with a warning. Otherwise a UITintable is added when none
        // exists, so any object can be tinted with one call.
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogWarning(Str.Build(gameObject.name, ".UITintable.SetTint: This method does not work on inactive gameobjects."));
            return;
        }

        UITintable tintable = gameObject.GetComponent<UITintable>();
        if (tintable == null)
        {
            tintable = gameObject.AddComponent<UITintable>();
        }
        tintable.SetTint(color);
    }

    /// <summary>
    /// Restores stored base colours only for active child Graphics, because inactive ones are not
    /// searched. Shadows, Outlines, m_Tint and alpha are left as they are.
    /// </summary>
    public void Reset()
    {
        Graphic[] graphics = GetComponentsInChildren<Graphic>();
        foreach (Graphic graphic in graphics)
        {
            if (m_BaseColors.ContainsKey(graphic.GetInstanceID()))
            {
                graphic.color = m_BaseColors[graphic.GetInstanceID()];
            }
        }
    }

    /// <summary>
    /// Editing m_Tint directly makes it differ from m_CurrentTint, so Update reapplies it on the
    /// next frame.
    /// </summary>
    public void AddABitOfRandomColor()
    {
        m_Tint.r += Random.Range(-.1f, .1f);
        m_Tint.g += Random.Range(-.1f, .1f);
        m_Tint.b += Random.Range(-.1f, .1f);
    }

    /// <summary>
    /// Alpha goes through a CanvasGroup, so it scales the whole subtree without touching the stored
    /// base colours. The group is found or added on first use.
    /// </summary>
    public void SetAlpha(float alpha)
    {
        if (m_CanvasGroup == null)
        {
            m_CanvasGroup = gameObject.GetComponent<CanvasGroup>();
        }
        if (m_CanvasGroup == null)
        {
            m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        m_CanvasGroup.alpha = alpha;
    }

    public float GetAlpha()
    {
        if (m_CanvasGroup == null)
        {
            m_CanvasGroup = gameObject.GetComponent<CanvasGroup>();
        }
        if (m_CanvasGroup == null)
        {
            m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        return m_CanvasGroup.alpha;
    }

    /// <summary>
    /// Stops any alpha fade, applies the full RGBA as the tint, then also sets the CanvasGroup
    /// alpha to the colour's alpha. A running cross-fade is not stopped and overwrites the tint on
    /// its next frame.
    /// </summary>
    public void SetTint(Color tintColor)
    {
        m_Fading = false;
        ApplyTint(tintColor);
        SetAlpha(tintColor.a);
    }

    public void StartCrossFade(Color color, float duration, UnityAction completeAction = null)
    {
        // Applying m_Tint first makes m_CurrentTint match it, so the fade starts from the tint set
        // most recently, even one edited directly.
        ApplyTint(m_Tint);

        m_CrossFading = true;
        m_OriginTint = m_CurrentTint;
        m_DestinationTint = color;
        m_CrossFadeDuration = duration;
        m_CrossFadeTimer = 0;
        m_CrossFadeCompleteAction = completeAction;
    }

    public void StartFade(float alpha, float duration, UnityAction completeAction = null)
    {
        m_Fading = true;
        // The fade starts from the current CanvasGroup alpha, so it continues smoothly from
        // wherever a previous fade stopped.
        m_OriginAlpha = GetAlpha();
        m_DestinationAlpha = alpha;
        m_FadeDuration = duration;
        m_FadeTimer = 0;
        m_FadeCompleteAction = completeAction;
    }

    public void StartFadeOut(float duration, UnityAction completeAction = null)
    {
        StartFade(0, duration, completeAction);
    }

    public void StartFadeIn(float duration, UnityAction completeAction = null)
    {
        StartFade(1, duration, completeAction);
    }

    public bool IsCrossFading()
    {
        return m_CrossFading;
    }

    public bool IsFading()
    {
        return m_Fading;
    }

    /// <summary>
    /// The action is cleared before it is invoked, so a callback that starts a new fade keeps that
    /// fade's own completion action.
    /// </summary>
    public void ImmediatelyFinishFade()
    {
        if (m_Fading)
        {
            m_Fading = false;
            SetAlpha(m_DestinationAlpha);
            UnityAction fadeCompleteAction = m_FadeCompleteAction;
            m_FadeCompleteAction = null;
            if (fadeCompleteAction != null)
            {
                fadeCompleteAction();
            }
        }
    }

    /// <summary>
    /// Each element's colour becomes its stored base times tintColor; an element seen for the first
    /// time stores its current colour as its base. AddOriginColors runs first, so bases already
    /// recorded by nested or enclosing tintables are used instead of an element's current, possibly
    /// tinted, colour. For example, base (1, 0.5, 0.5, 1) tinted by (0.5, 1, 1, 1) gives (0.5, 0.5,
    /// 0.5, 1), and a later tint again starts from the base.
    /// </summary>
    private void ApplyTint(Color tintColor)
    {
        m_Tint = tintColor;
        m_CurrentTint = tintColor;

        // add all owners from parents
        AddOriginColors();

        // When m_ApplyTintToChildren is set, elements on inactive children are included; otherwise
        // only this object's own components are tinted.
        Graphic[] graphics = m_ApplyTintToChildren ? GetComponentsInChildren<Graphic>(true) : GetComponents<Graphic>();
        Shadow[] shadows = m_ApplyTintToChildren ? GetComponentsInChildren<Shadow>(true) : GetComponents<Shadow>();
        Outline[] outlines = m_ApplyTintToChildren ? GetComponentsInChildren<Outline>(true) : GetComponents<Outline>();

        // graphics
        foreach (Graphic graphic in graphics)
        {
            if (!m_BaseColors.ContainsKey(graphic.GetInstanceID()))
            {
                m_BaseColors.Add(graphic.GetInstanceID(), graphic.color);
            }
            graphic.color = m_BaseColors[graphic.GetInstanceID()] * tintColor;
        }

        // shadows
        foreach (Shadow shadow in shadows)
        {
            if (!m_BaseColors.ContainsKey(shadow.GetInstanceID()))
            {
                m_BaseColors.Add(shadow.GetInstanceID(), shadow.effectColor);
            }
            shadow.effectColor = m_BaseColors[shadow.GetInstanceID()] * tintColor;
        }

        // outlines
        foreach (Outline outline in outlines)
        {
            if (!m_BaseColors.ContainsKey(outline.GetInstanceID()))
            {
                m_BaseColors.Add(outline.GetInstanceID(), outline.effectColor);
            }
            outline.effectColor = m_BaseColors[outline.GetInstanceID()] * tintColor;
        }
    }

    /// <summary>
    /// Copies base colours this tintable lacks from every UITintable in its children and parents,
    /// this one included. Existing entries are never overwritten, so a base already stored here
    /// wins over another tintable's copy.
    /// </summary>
    private void AddOriginColors()
    {
        // add from my children
        UITintable[] tintables = GetComponentsInChildren<UITintable>(true);
        foreach (UITintable tintable in tintables)
        {
            foreach (int instanceId in tintable.m_BaseColors.Keys)
            {
                if (!m_BaseColors.ContainsKey(instanceId))
                {
                    m_BaseColors.Add(instanceId, tintable.m_BaseColors[instanceId]);
                }
            }
        }

        // add from parents
        UITintable[] parentTintables = GetComponentsInParent<UITintable>(true);
        foreach (UITintable tintable in parentTintables)
        {
            foreach (int instanceId in tintable.m_BaseColors.Keys)
            {
                if (!m_BaseColors.ContainsKey(instanceId))
                {
                    m_BaseColors.Add(instanceId, tintable.m_BaseColors[instanceId]);
                }
            }
        }
    }

    void Update()
    {
        if (m_CrossFading)
        {
            // Unscaled time keeps fades running while Time.timeScale is 0.
            m_CrossFadeTimer += Time.unscaledDeltaTime;
            // Color.Lerp clamps t to 0..1, so the overshoot on the final frame lands exactly on
            // the destination. For example, with a duration of 0.5 and a timer of 0.25, the tint
            // is halfway.
            Color color = Color.Lerp(m_OriginTint, m_DestinationTint, m_CrossFadeTimer / m_CrossFadeDuration);
            ApplyTint(color);
            // The action is cleared before it runs, so a callback that starts another cross-fade
            // keeps its new action.
            if (m_CrossFadeTimer > m_CrossFadeDuration)
            {
                UnityAction crossFadeCompleteAction = m_CrossFadeCompleteAction;
                m_CrossFadeCompleteAction = null;
                m_CrossFading = false;
                if (crossFadeCompleteAction != null)
                {
                    crossFadeCompleteAction();
                }
            }
        }
        if (m_Fading)
        {
            m_FadeTimer += Time.unscaledDeltaTime;
            // Mathf.Lerp also clamps, so the last frame sets the destination alpha before
            // ImmediatelyFinishFade sets it again.
            float alpha = Mathf.Lerp(m_OriginAlpha, m_DestinationAlpha, m_FadeTimer / m_FadeDuration);
            SetAlpha(alpha);
            if (m_FadeTimer > m_FadeDuration)
            {
                ImmediatelyFinishFade();
            }
        }
        // Picks up direct edits to m_Tint, such as inspector changes or AddABitOfRandomColor,
        // since ApplyTint sets both fields equal.
        if (m_Tint != m_CurrentTint)
        {
            ApplyTint(m_Tint);
        }
    }

}
