/*
 * Keeps a battle character's overhead UI (health bar, optional health text, status bar and
 * strength/weakness indicators) bound to one BattleCharacter, placed over it and faded in or out.
 * Initialize must run first: it moves those elements under their own parent transforms, records
 * them, gives each a UITintable and hides them. SetBattleCharacter links handler and character
 * both ways through character.currentUIHandler, and ClearBattleCharacter removes that link. Each
 * Update then works out visibility, moves the elements to the projected overhead point unless
 * m_DontReposition is set, and turns the select button on or off from the target selection state.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Character UI Handler for battle characters.
/// </summary>
public class DMCharacterUIHandler : MonoBehaviour
{
    /// <summary>
    /// Seconds used for both the fade-in and the fade-out of every handled element.
    /// </summary>
    private static readonly float FADE_DURATION = 0.25f;
    /// <summary>
    /// Uniform scale applied in raid events to each handled element and to the handler itself.
    /// </summary>
    private static readonly float RAID_EVENT_SCALE = 0.6f;

    [SerializeField]
    private DMHealthBar m_HealthBar;
    [SerializeField]
    private GameObject m_HealthText;
    [SerializeField]
    private Text m_NameText;
    [SerializeField]
    private DMStatusBar m_StatusBar;
    [SerializeField]
    private DMStrongWeakIndicators m_StrongWeakIndicators;
    public SpriteSwapper propertyImage;

    [SerializeField]
    private Transform m_HealthBarParent;
    [SerializeField]
    private Transform m_HealthTextParent;
    [SerializeField]
    private Transform m_StatusBarParent;
    [SerializeField]
    private Transform m_IndicatorParent;

    /// <summary>
    /// When set, the health text stays where the prefab puts it and PositionUI does nothing.
    /// </summary>
    [SerializeField]
    private bool m_DontReposition = false;
    // select character button
    [SerializeField]
    private Button m_SelectCharacterButton;
    /// <summary>
    /// Public flag read by SetVisible each frame; while true the elements fade out.
    /// </summary>
    [System.NonSerialized]
    public bool m_Hide;

    private RectTransform m_RectTransform;

    private BattleCharacter m_BattleCharacter;
    /// <summary>
    /// Cached result of the last CalculateBounds call, which GetBounds returns unchanged.
    /// </summary>
    private Rect m_ScreenRect = new Rect();
    /// <summary>
    /// Last visibility applied; a fade starts only when the newly computed visibility differs from
    /// this.
    /// </summary>
    private bool m_Visible = false;

    /// <summary>
    /// Filled in the same order as m_HandledTints, so index i in one list matches index i in the
    /// other.
    /// </summary>
    private List<Transform> m_HandledTransforms = new List<Transform>();
    private List<UITintable> m_HandledTints = new List<UITintable>();

    /// <summary>
    /// Called when loading the related battle scene, before instantiating this prefab.
    /// </summary>
    public void Initialize ()
    {
        SetSelectable(false);
        // Passing false to SetParent keeps each element's local layout under its new parent. The
        // elements no longer follow this transform, so PositionUI has to move them itself.
        m_HandledTransforms.Add(m_HealthBar.transform);
        m_HealthBar.transform.SetParent(m_HealthBarParent, false);

        // Health text is handled only when it exists and repositioning is allowed; otherwise it
        // stays a child of the handler and gets no tint or initial hide.
        if (m_HealthText != null && !m_DontReposition)
        {
            m_HandledTransforms.Add(m_HealthText.transform);
            m_HealthText.transform.SetParent(m_HealthTextParent, false);
        }

        m_HandledTransforms.Add(m_StatusBar.transform);
        m_StatusBar.transform.SetParent(m_StatusBarParent, false);

        m_HandledTransforms.Add(m_StrongWeakIndicators.transform);
        m_StrongWeakIndicators.transform.SetParent(m_IndicatorParent, false);

        for (int i = 0; i < m_HandledTransforms.Count; ++i)
        {
            // Reuses an existing UITintable or adds one, so that FadeIn and FadeOut can work on
            // every handled element.
            UITintable tint = m_HandledTransforms[i].GetComponent<UITintable>();
            if (tint == null)
                tint = m_HandledTransforms[i].gameObject.AddComponent<UITintable>();
            m_HandledTints.Add(tint);

            // Make sure the transform starts hidden
            m_HandledTransforms[i].gameObject.SetActive(false);

            // Raid match - override scale
            if (BattleInitData.isRaidEvent)
            {
                m_HandledTransforms[i].localScale = (Vector3.one * RAID_EVENT_SCALE);
            }
        }

        // Raid match - prefab can be scaled
        if (BattleInitData.isRaidEvent)
        {
            transform.localScale = (Vector3.one * RAID_EVENT_SCALE);
        }
    }

    /// <summary>
    /// Called to assign a battle character to this UI handler. Assigns character data to be displayed on UI elements.
    /// </summary>
    public void SetBattleCharacter(BattleCharacter battleCharacter)
    {
        // Check if character is null
        if (battleCharacter == null)
        {
            Debug.LogError("DMCharacterUIHandler.SetBattleCharacter: Null battleCharacter");
            return;
        }

        // Check if character is already assigned
        if (battleCharacter == m_BattleCharacter)
            return;

        // this ui handler was stolen...
        if (IsInUse())
        {
            Debug.LogError("DMCharacterUIHandler.SetBattleCharacter: Stealing a character UI handler that is already being used."
                + "\nCurrent character id: " + m_BattleCharacter.character.id + " unitID: " + m_BattleCharacter.character.unitID + " teamIndex: " + m_BattleCharacter.teamIndex
                + "\nNew character id: " + battleCharacter.character.id + " unitID: " + battleCharacter.character.unitID + " teamIndex: " + battleCharacter.teamIndex);
            // The previous owner's back-reference is cleared so it no longer points at this
            // handler; the new character then takes over.
            m_BattleCharacter.currentUIHandler = null;
        }

        // Apply mapping
        m_BattleCharacter = battleCharacter;
        // Back-reference used by the character to find its UI handler.
        m_BattleCharacter.currentUIHandler = this;

        // Assign values to UI elements
        m_HealthBar.SetBattleCharacter(battleCharacter);
        m_StatusBar.SetBattleCharacter(battleCharacter);
        // Removes indicators left over from the previous character.
        m_StrongWeakIndicators.ClearBonusDamageEffects();

        if(propertyImage != null)
        {
            propertyImage.SetSprite(battleCharacter.character.affinityImage, false);
        }

        if (m_NameText != null && battleCharacter != null && (battleCharacter.character != null))
        {
            m_NameText.text = battleCharacter.character.localizedDisplayName;
        }
    }

    /// <summary>
    /// Does nothing when no select button is assigned.
    /// </summary>
    public void SetSelectable(bool selectable)
    {
        if (m_SelectCharacterButton == null)
        {
            return;
        }

        m_SelectCharacterButton.interactable = selectable;
    }

    public void ButtonSelectCharacter()
    {
        // Passes the currently bound character, which is null after ClearBattleCharacter.
        BattleManager.Instance().charClicked(m_BattleCharacter);
    }

    public Vector2 GetTutorialAffinityAnchor()
    {
        return m_StrongWeakIndicators.GetTutorialAffinityAnchor();
    }

    /// <summary>
    /// Calculates the UI elements' combined screen rect, considers the facing of the BattleCharacter for overlap calculations.
    /// </summary>
    public Rect CalculateBounds()
    {
        // Ensure rect transform is available
        if (m_RectTransform == null)
        {
            m_RectTransform = transform as RectTransform;
        }

        // When this transform is not a RectTransform, the previously cached rect is returned.
        if (m_RectTransform == null)
            return m_ScreenRect;

        // Reads isHeroTeam of the bound character, so a character must be assigned. For example, a
        // rect spanning x 100 to 200 (width 100) becomes 100 to 300 for the hero team. For the
        // other side, xMin drops to 0, which makes the width 200, and xMax then grows by 40,
        // giving 0 to 240.
        m_ScreenRect = Core.Util.ScreenRectForRectTransform(m_RectTransform, null);

        if (GetBattleCharacter().isHeroTeam)
            m_ScreenRect.xMax += m_ScreenRect.width;
        else
        {
            m_ScreenRect.xMin -= m_ScreenRect.width;
            m_ScreenRect.xMax += (m_ScreenRect.width * 0.2f);
        }

        return m_ScreenRect;
    }

    public Rect GetBounds()
    {
        return m_ScreenRect;
    }

    /// <summary>
    /// Called when affinity icon is clicked, the character's current affinity will appear in a tooltip
    /// </summary>
    public void ClickProperty()
    {
        Tooltip.Get().OpenTooltip(m_BattleCharacter.character.currentAffinity);
    }

    /// <summary>
    /// Called when resetting this handler before instatiating a new prefab or loading a new battle scene.
    /// </summary>
    public void ClearBattleCharacter()
    {
        // The character's back-reference is cleared before the local reference is dropped; the
        // select button is disabled as well.
        if (IsInUse())
        {
            m_BattleCharacter.currentUIHandler = null;
        }

        m_BattleCharacter = null;
        m_HealthBar.ClearBattleCharacter();
        m_StatusBar.ClearBattleCharacter();
        m_StrongWeakIndicators.ClearBonusDamageEffects();
        SetSelectable(false);
    }

    /// <summary>
    /// Moves each handled element to the front of its parent's child list, so later siblings are
    /// drawn over it.
    /// </summary>
    public void SetAsFirstSibling()
    {
        foreach(var transf in m_HandledTransforms)
        {
            transf.transform.SetAsFirstSibling();
        }
    }

    public void ShowBonusDamageEffect(float damgeModifier)
    {
        m_StrongWeakIndicators.ShowBonusDamageEffect(damgeModifier);
    }

    public void EndPreview()
    {
        if (m_BattleCharacter != null)
        {
            m_BattleCharacter.character.EndPreview();
        }
    }

    public void StartNewPreview()
    {
        if (m_BattleCharacter != null)
        {
            m_BattleCharacter.character.StartNewPreview();
        }
    }

    public void ClearBonusDamageEffects()
    {
        m_StrongWeakIndicators.ClearBonusDamageEffects();
    }

    public BattleCharacter GetBattleCharacter()
    {
        return m_BattleCharacter;
    }

    public bool IsInUse()
    {
        return (m_BattleCharacter != null);
    }

    public void PositionUI()
    {
        if (m_DontReposition || m_BattleCharacter == null)
            return;

        // Without a canvas at the top of the hierarchy there is nothing to project onto, so
        // positioning is skipped.
        Canvas canvas = Core.Util.GetComponentInHighestParent<Canvas>(transform);
        if (canvas == null)
            return;

        // The overhead point is projected onto the canvas. The handler and every handled element
        // get the same position because the elements were reparented away from the handler.
        Vector3 targetPosition = m_BattleCharacter.battleChar.GetFixedOverheadPoint(0f);
        Vector3 newPosition = Core.Util.ProjectOntoCanvas(targetPosition, canvas, 0f);
        transform.position = newPosition;

        // Make sure all handled transforms are positioned at the top of the handler
        foreach (Transform handled in m_HandledTransforms)
        {
            handled.position = newPosition;
        }
    }

    private void FadeIn()
    {
        foreach(UITintable tint in m_HandledTints)
        {
            tint.gameObject.SetActive(true);

            // Alpha resets to 0 only when no fade is running, so a fade-out that is interrupted
            // reverses from its current alpha instead of jumping.
            if (!tint.IsFading())
                tint.SetAlpha(0.0f);

            tint.StartFadeIn(FADE_DURATION, null);
        }
    }

    private void FadeOut()
    {
        for (int i = 0; i < m_HandledTints.Count; ++i)
        {
            // The index is copied on each iteration so that each callback deactivates its own
            // element; the loop variable itself is shared by all the closures.
            int index = i;
            m_HandledTints[index].StartFadeOut(FADE_DURATION, () =>
                {
                    m_HandledTints[index].gameObject.SetActive(false);
                });
        }
    }

    private void SetVisible()
    {
        // The character counts as dead only when its data says dead, the death handler agrees, and
        // the health bar has finished animating, so the bar drains before the UI fades out.
        bool isDead = (m_BattleCharacter != null) && m_BattleCharacter.character != null && m_BattleCharacter.character.isDead &&
            m_BattleCharacter.deathHandler.IsDead() && !m_HealthBar.IsUpdating();

        // During a preview a dead character stays visible, unless the preview shows it dead and
        // its revive is not blocked.
        bool inPreview = (m_BattleCharacter != null) && m_BattleCharacter.character.InPreview() && (!m_BattleCharacter.character.IsDeadPreview() || m_BattleCharacter.character.IsRevivedBlockedPreview());
        isDead = isDead && !inPreview;

        bool visible = !m_Hide && (m_BattleCharacter != null) && !isDead; //fadeOut instead of instant hide when dead

        if (visible != m_Visible)
        {
            m_Visible = visible;

            if (m_Visible)
                FadeIn();
            else
                FadeOut();
        }
    }

    /// <summary>
    /// Each frame, visibility is updated first, then position, then whether the character can be
    /// selected.
    /// </summary>
    private void Update()
    {
        SetVisible();

        PositionUI();
        SetSelectable(TargetSelectionManager.AllowSelection() && (m_BattleCharacter != null) && m_BattleCharacter.isValidTarget);
    }
}
