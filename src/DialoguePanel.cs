/*
 * Shows a speech panel beside a battle character for a set time. It fades in after a response
 * delay and fades out when the time runs out, when EndDialogue is called, or when the character's
 * BattleChar is missing. DisplayDialogue starts one dialogue at a time, sizes the panel to its
 * text and mirrors it by team. Update then follows the character each frame and drives both fades
 * through the shared m_FadeTimer. m_IsActive stays true until the fade-out completes, so a new
 * dialogue can start only after that.
 */
using UnityEngine;
using UnityEngine.UI;

public class DialoguePanel : MonoBehaviour
{
    /// <summary>
    /// Width limit used when measuring the text's preferred width.
    /// </summary>
    private static readonly float IDEAL_WIDTH = 220.0f;

    private static readonly float FADE_IN_DURATION = 0.5f;
    private static readonly float FADE_OUT_DURATION = 0.5f;

    [SerializeField] private UITintable m_Tint = null;
    [SerializeField] private Text m_Text = null;
    [SerializeField] private Transform m_Image = null;

    private Canvas m_Canvas = null;
    private RectTransform m_RectTransform = null;

    private BattleChar m_BattleChar = null;

    private bool m_IsActive = false;
    private bool m_FadingIn = false;
    private bool m_FadingOut = false;

    private float m_Duration = 0.0f;
    private float m_ResponseDelay = 0.0f;

    private float m_Timer = 0.0f;
    private float m_FadeTimer = 0.0f;

    /// <summary>
    /// +1 for the player team and -1 otherwise; it sets which side of the character the panel sits
    /// on.
    /// </summary>
    private float m_TeamMultiplyer = 1.0f;

    public bool IsActive() { return m_IsActive; }

    public void DisplayDialogue(BattleCharacter character, string text, float duration, float responseDelay)
    {
        if(m_IsActive)
        {
            Debug.LogError("DialoguePanel.DisplayDialogue: Cannot display new dialogue while panel is already active.");
            return;
        }

        m_IsActive = true;

        m_Timer = 0.0f;

        m_FadingIn = true;
        m_FadingOut = false;

        m_FadeTimer = 0.0f;

        // If no BattleChar is found, the error is logged but setup continues, and the next Update
        // ends the dialogue because m_BattleChar is null.
        m_BattleChar = character.GetComponentInChildren<BattleChar>();
        if(m_BattleChar == null)
        {
            Debug.LogError("DialoguePanel.DisplayDialogue: Could not find battle character in heirarchy of character " + character.gameObject.name + ".");
        }

        m_Text.text = text;

        m_Duration = duration;
        m_ResponseDelay = responseDelay;

        // Set team info
        SetTeam(character.isHeroTeam);

        // Size panel to text
        TextGenerator generator = new TextGenerator();
        // Text is measured at screen scale and then divided back. For example, a scale of 2 and a
        // preferred width of 300 give 150 canvas units.
        float scale = Core.Util.GetCanvasScale(m_Text.rectTransform);
        TextGenerationSettings settings = m_Text.GetGenerationSettings(m_Text.rectTransform.sizeDelta * scale);
        settings.generationExtents = new Vector2(IDEAL_WIDTH, m_RectTransform.sizeDelta.y);

        float idealWidth = generator.GetPreferredWidth(text, settings) / scale;

        // The width becomes the larger of the panel's height and the measured width, so the panel
        // is never narrower than it is tall; the height is unchanged.
        m_RectTransform.sizeDelta = new Vector2(Mathf.Max(m_RectTransform.sizeDelta.y, idealWidth), m_RectTransform.sizeDelta.y);
    }

    public void EndDialogue()
    {
        if(!m_IsActive) { return; }

        m_FadingIn = false;
        m_FadingOut = true;

        // When fade-in has finished (timer at or past 0.5 s), this yields 0, so the fade-out runs
        // its full duration starting from alpha 1.
        m_FadeTimer = 1.0f - Mathf.Clamp01(m_FadeTimer / FADE_OUT_DURATION);
    }

    private void SetTeam(bool playerTeam)
    {
        m_TeamMultiplyer = playerTeam ? 1.0f : -1.0f;

        if(playerTeam)
        {
            // The player-team panel pivots on its left edge, and the image and text get a -1 x
            // scale to mirror them horizontally.
            m_RectTransform.pivot = new Vector2(0.0f, 0.5f);
            m_Image.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
            m_Text.rectTransform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        }
        else
        {
            m_RectTransform.pivot = new Vector2(1.0f, 0.5f);
            m_Image.localScale = Vector3.one;
            m_Text.rectTransform.localScale = Vector3.one;
        }
    }

    private void Awake()
    {
        if(m_Tint)
        {
            // Starts fully transparent until a fade-in raises the alpha.
            m_Tint.SetAlpha(0.0f);
        }

        m_Canvas = GetComponentInParent<Canvas>();
        m_RectTransform = GetComponent<RectTransform>();
    }

    private void PositionPanel()
    {
        if(m_BattleChar != null)
        {
            // The panel is offset sideways along the camera's right vector by the collider radius,
            // with the direction flipped by the team multiplier.
            Vector3 position = m_BattleChar.GetFixedOverheadPoint() + (m_Canvas.worldCamera.transform.right * (m_BattleChar.characterCollider.radius * m_TeamMultiplyer));
            transform.position = Core.Util.ProjectOntoCanvas(position, m_Canvas);
        }
    }

    private void FadeOut()
    {
        m_FadeTimer += Time.deltaTime;

        if(m_Tint)
        {
            m_Tint.SetAlpha(Mathf.Clamp01(1.0f - (m_FadeTimer / FADE_OUT_DURATION)));
        }

        // Only when the fade-out has passed its full duration does the panel become inactive and
        // hide its image.
        if(m_FadeTimer > FADE_OUT_DURATION)
        {
            m_IsActive = false;
            m_Image.gameObject.SetActive(false);
        }
    }

    private void FadeIn()
    {
        m_Image.gameObject.SetActive(true);

        m_FadeTimer += Time.deltaTime;

        if(m_Tint)
        {
            m_Tint.SetAlpha(Mathf.Clamp01(m_FadeTimer / FADE_IN_DURATION));
        }
    }

    private void Update()
    {
        // A missing character triggers EndDialogue once; after that m_FadingOut prevents repeat
        // calls.
        if(m_BattleChar == null && !m_FadingOut)
        {
            // Character was removed from battle
            EndDialogue();
        }

        if(!m_IsActive) { return; }

        // Ensure panel is above the battle character in world space
        PositionPanel();
        
        // Fade-out takes priority, and the dialogue timer stops advancing while it runs.
        if(m_FadingOut && m_FadeTimer <= FADE_OUT_DURATION)
        {
            // Fade out has preempted fade in
            FadeOut();
            return;
        }

        // Start if timer exceeds response delay
        m_Timer += Time.deltaTime;
        // Nothing fades in until the response delay has passed.
        if(m_Timer <= m_ResponseDelay) { return; }

        // End if timer exceeds response delay + duration
        if(m_Timer > (m_Duration + m_ResponseDelay)) { EndDialogue(); }

        // Fade-in continues until its timer exceeds FADE_IN_DURATION.
        if(m_FadingIn && m_FadeTimer <= FADE_IN_DURATION)
        {
            FadeIn();
        }
    }
}
