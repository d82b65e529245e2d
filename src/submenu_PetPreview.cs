/*
 * Shows one pet slot. Setup shows either the pet's image, rarity, level and active glow, or an
 * empty container when the pet is null. A click passes this slot to the callback given in Setup.
 * While enabled, the slot listens for pet upgrades to refresh its level text. TweenTo starts a
 * curve-eased move and scale that Update advances every frame until it finishes, and SnapTo jumps
 * straight to the target.
 */
using UnityEngine;
using UnityEngine.UI;

public class submenu_PetPreview : MonoBehaviour
{
    [SerializeField]
    private GameObject m_EquippedContainer = null;
    [SerializeField]
    private GameObject m_NotEquippedContainer = null;
    [SerializeField]
    private SpriteSwapper m_PetImage = null;
    [SerializeField]
    private Text m_LevelText = null;
    [SerializeField]
    private SpriteSwapper m_RarityImage = null;
    [SerializeField]
    private GameObject m_ActiveGlow = null;
    [SerializeField]
    private Button m_Button = null;

    /// <summary>
    /// Set in Awake, so the tween and snap methods need Awake to have run first.
    /// </summary>
    private RectTransform m_RectTransform = null;
    private Pet m_Pet = null;
    private int m_PositionIndex = 0;
    private System.Action<submenu_PetPreview> m_OnClickCallback = null;

    private Vector2 m_TweenFromPosition;
    private Vector2 m_TweenToPosition;
    private Vector3 m_TweenFromScale;
    private Vector3 m_TweenToScale;
    /// <summary>
    /// Tween progress from 0 to 1. Null means no tween is running, and Update then does nothing.
    /// </summary>
    private float? m_TweenValue = null;
    /// <summary>
    /// Progress added per second: 1 divided by the duration.
    /// </summary>
    private float m_TweenIncrement = 0.0f;

    [SerializeField]
    private AnimationCurve m_TweenCurve = AnimationCurve.EaseInOut(0.0f, 0.0f, 1.0f, 1.0f);

    public Pet pet { get { return m_Pet; } }

	private void Awake()
    {
        m_RectTransform = this.transform as RectTransform;

        m_Button.onClick.AddListener(OnButtonClicked);
    }

    private void OnEnable()
    {
        // Subscribes only while enabled, so disabled slots don't react and the static event holds
        // no handler for them.
        PetManager.OnPetUpgraded += OnPetUpgraded;
    }

    private void OnDisable()
    {
        PetManager.OnPetUpgraded -= OnPetUpgraded;
    }

    private void Update()
    {
        if (m_TweenValue != null)
        {
            // Clamp01 stops progress exactly at 1. For example, a 0.5 s duration gives an
            // increment of 2, so at 60 fps each frame adds about 0.033 and the tween ends after
            // about 30 frames.
            m_TweenValue = Mathf.Clamp01(m_TweenValue.Value + (m_TweenIncrement * Time.deltaTime));

            // The curve reshapes linear progress, by default easing in and out. Its output drives
            // both the position and the scale lerp.
            var value = m_TweenCurve.Evaluate(m_TweenValue.Value);

            m_RectTransform.anchoredPosition = Vector2.Lerp(m_TweenFromPosition, m_TweenToPosition, value);

            m_RectTransform.localScale = Vector3.Lerp(m_TweenFromScale, m_TweenToScale, value);

            // The exact comparison holds because Clamp01 returns exactly 1 once the sum passes 1.
            // Setting the value to null ends the tween.
            if (m_TweenValue == 1.0f)
            {
                m_TweenValue = null;
            }
        }
    }

	public void Setup(Pet pet, System.Action<submenu_PetPreview> onClickCallback)
    {
        m_Pet = pet;

        // Stored even when the pet is null, so empty slots stay clickable.
        m_OnClickCallback = onClickCallback;

        if (m_Pet != null)
        {
            SetupWithPet();
        }
        else
        {
            SetupWithoutPet();
        }
    }

    public void UpdateActiveGlow()
    {
        if (m_Pet != null)
        {
            m_ActiveGlow.SetActive(m_Pet.active);
        }
        else
        {
            m_ActiveGlow.SetActive(false);
        }
    }

    public void SetGlowActive(bool active)
    {
        m_ActiveGlow.SetActive(active);
    }

    /// <summary>
    /// Tweens to the given position.
    /// </summary>
    /// <param name="anchoredPosition">Anchored position.</param>
    /// <param name="scale">Scale.</param>
    /// <param name="duration">Duration in seconds. Use 0 to tween instantly.</param>
    public void TweenTo(Vector2 anchoredPosition, Vector3 scale, float duration)
    {
        m_TweenFromPosition = m_RectTransform.anchoredPosition;
        m_TweenToPosition = anchoredPosition;

        m_TweenFromScale = m_RectTransform.localScale;
        m_TweenToScale = scale;

        m_TweenValue = 0.0f;
        // A duration of 0 or less gives 1000 per second, so progress reaches 1 within the first
        // frame whose deltaTime is at least 0.001 s.
        m_TweenIncrement = duration > 0.0f ? 1.0f / duration : 1000.0f;
    }

    /// <summary>
    /// Snaps to the given position.
    /// </summary>
    /// <param name="anchoredPosition">Anchored position.</param>
    public void SnapTo(Vector2 anchoredPosition, Vector3 scale)
    {
        // Leaves the tween state untouched, so a tween still running keeps writing position and
        // scale on later frames.
        m_RectTransform.anchoredPosition = anchoredPosition;
        m_RectTransform.localScale = scale;
    }

    /// <summary>
    /// Sets up the display with the current pet.
    /// </summary>
    private void SetupWithPet()
    {
        m_EquippedContainer.SetActive(true);
        m_NotEquippedContainer.SetActive(false);

        m_PetImage.SetSprite(m_Pet.image, false);
        m_RarityImage.SetSprite(m_Pet.rarityIcon, false);

        m_ActiveGlow.SetActive(m_Pet.active);

        UpdateLevelText();

        // Ties this slot to the pet's ID for pet alerts. Without a pet, -1 is used.
        NotificationHandler.SetAssociatedID(gameObject, AlertManager.AlertCategory.Pet, m_Pet.petID);
    }

    /// <summary>
    /// Sets up the display with an empty pet.
    /// </summary>
    private void SetupWithoutPet()
    {
        m_ActiveGlow.SetActive(false);
        m_EquippedContainer.SetActive(false);
        m_NotEquippedContainer.SetActive(true);

        NotificationHandler.SetAssociatedID(gameObject, AlertManager.AlertCategory.Pet, -1);
    }

    /// <summary>
    /// Updates the level text.
    /// </summary>
    private void UpdateLevelText()
    {
        // Builds the text from the localized level prefix, a space and the level number.
        m_LevelText.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + m_Pet.level;
    }

    private void OnPetUpgraded(Pet pet, string source)
    {
        // Compares by petID instead of by reference, so the upgraded Pet object may be a different
        // instance of the same pet.
        if (m_Pet != null && m_Pet.petID == pet.petID)
        {
            UpdateLevelText();
        }
    }

    private void OnButtonClicked()
    {
        if (m_OnClickCallback != null)
        {
            m_OnClickCallback(this);
        }
    }
}
