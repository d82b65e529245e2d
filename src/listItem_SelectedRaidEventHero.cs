/*
 * Fills one slot of a selected-hero list with a character portrait and, if requested, that
 * character's active pet, or with an empty placeholder when the character is null. Both Setup
 * overloads store the character and callbacks, which the button's click and hold handlers read
 * later, and a shown character keeps the item listening for pet activation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hero portraits for "selected heroes" UI
/// </summary>
public class listItem_SelectedRaidEventHero : MonoBehaviour, ScrollBox2ListItem<RaidEventScrollBoxHeroData>
{
    [SerializeField] private GameObject m_PortraitContainer;
    [SerializeField] private SimpleCharacterPortrait m_Portrait;

    [SerializeField] private GameObject m_PetContainer;
    [SerializeField] private SpriteSwapper m_PetImage;
    [SerializeField] private GameObject m_EmptyContainer;

    [SerializeField] private Core.UI.ButtonBehaviour m_Button;

    // Public Variables
    public Character Character { get { return m_Character; } }

    [NonSerialized] private Character m_Character;

    private RaidEventScrollBoxHeroData m_ScrollBoxData;
    private Action<Character> m_OnClickCallback;
    private Action<Character> m_OnHoldCallback;
    private bool m_ShowPet;

    // Functions
    public void Setup(RaidEventScrollBoxHeroData scrollBoxData)
    {
        m_ScrollBoxData = scrollBoxData;

        // Unpacks the scroll-box data into the explicit overload.
        Setup(m_ScrollBoxData.Character, m_ScrollBoxData.ShowPet,m_ScrollBoxData.OnClick, m_ScrollBoxData.OnHold);
    }

    public void Setup(Character character, bool showPet , Action<Character> onClick, Action<Character> onHold = null)
    {
        m_Character = character;
        m_ShowPet = showPet;

        // Portrait
        m_PortraitContainer.SetActive(m_Character != null);

        if (m_EmptyContainer != null)
            m_EmptyContainer.SetActive(m_Character == null);

        if (m_Character != null)
        {
            m_Portrait.InitializeCharacter(m_Character);
            // Removing before adding keeps repeated Setup calls on a reused item from stacking
            // duplicate handlers on the static event.
            PetManager.OnPetActivated -= OnPetActivated;
            PetManager.OnPetActivated += OnPetActivated;
        }

        SetupPet();

        if (m_Button != null)
        {
            // Clearing first makes a reused item fire one handler per press.
            m_Button.onClick.RemoveAllListeners();
            m_Button.onClick.AddListener(OnButtonClicked);

            m_Button.onHold.RemoveAllListeners();
            m_Button.onHold.AddListener(OnButtonHeld);
        }
        m_OnClickCallback = onClick;
        m_OnHoldCallback = onHold;
    }

    private void SetupPet()
    {
        //Pet Component
        var pet = m_Character != null ? m_Character.activePet : null;

        if (m_PetContainer != null)
        {
            // Hidden when pets are off or there is no active pet.
            m_PetContainer.SetActive(m_ShowPet && pet != null);
        }

        // The sprite is set only while visible, so a hidden image keeps its previous sprite.
        if (m_PetImage != null && m_ShowPet && pet != null)
        {
            m_PetImage.SetSprite(pet.image);
        }
    }

    private void OnButtonClicked()
    {
        if (m_OnClickCallback != null)
            m_OnClickCallback(m_Character);
    }

    private void OnButtonHeld()
    {
        if (m_OnHoldCallback != null)
            m_OnHoldCallback(m_Character);
    }

    private void OnPetActivated(Pet pet, string source)
    {
        // Refreshes from the character's current active pet, ignoring the event's arguments.
        SetupPet();
    }
}
