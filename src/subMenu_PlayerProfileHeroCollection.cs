/*
 * Shows another player's hero collection. Setup clears any list items from an earlier call, writes
 * the player's name, and spawns one list item per hero, strongest first. It records which item
 * shows which hero so that the sort buttons can filter the items by affinity. Update switches the
 * top and bottom scroll gradients on or off to match the scroll position.
 */
using I2.Loc;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using ServerObjects;

public class subMenu_PlayerProfileHeroCollection : GameMenu, IGameMenu
{
    [SerializeField]
    private Text                m_PlayerNameText = null;
    [SerializeField]
    private GameObject          m_HeroPrefab = null;
    [SerializeField]
    private RectTransform       m_HeroParent = null;
    [SerializeField]
    private ScrollRect          m_ScrollRect = null;
    [SerializeField]
    private GameObject          m_TopGradient = null;
    [SerializeField]
    private GameObject          m_BottomGradient = null;

    [SerializeField]
    private SortHeroesButton[]  m_SortButtons = null;

    private PlayerProfile m_Profile = null;
    /// <summary>
    /// Maps each spawned list item to the hero it shows. Setup rebuilds it and the sort-button
    /// handler reads it.
    /// </summary>
    private Dictionary<listItem_PlayerProfileCharacter, Character> m_Characters = null;

    private void Awake()
    {
        foreach (SortHeroesButton button in m_SortButtons)
        {
            button.SetOnClickCallback(OnSortButtonClicked);
        }
    }

    protected override void Update()
    {
        base.Update();

        // When the content is shorter than the viewport nothing can scroll, so both gradients stay
        // hidden.
        bool contentSmallerThanViewport = m_ScrollRect.content.rect.height < m_ScrollRect.viewport.rect.height;
        // A normalized position of 1 is the top, so the top gradient shows whenever the list is
        // scrolled down at all.
        m_TopGradient.SetActive(!contentSmallerThanViewport && m_ScrollRect.verticalNormalizedPosition < 1.0f);
        m_BottomGradient.SetActive(!contentSmallerThanViewport && m_ScrollRect.verticalNormalizedPosition > 0.0f);
    }

    public void Setup(PlayerProfile profile)
    {
        m_Profile = profile;

        // The child is unparented before Destroy because Destroy only takes effect at the end of
        // the frame. Without this, childCount would never drop and the loop would not end.
        while (m_HeroParent.childCount > 0)
        {
            var child = m_HeroParent.GetChild(0);
            child.SetParent(null);
            Destroy(child.gameObject);
        }

        m_PlayerNameText.text = m_Profile.GetUserName();

        m_Characters = new Dictionary<listItem_PlayerProfileCharacter, Character>();

        var heroes = new List<Character>(m_Profile.GetAllHeroes());
        heroes.Sort((x, y) =>
        {
            // The arguments are swapped to sort in descending order: heroes with power 100 and 250
            // end up as 250 first.
            return y.displayPower.CompareTo(x.displayPower);
        });

        foreach (Character hero in heroes)
        {
            var go = Instantiate(m_HeroPrefab);
            go.transform.SetParent(m_HeroParent, false);

            var item = go.GetComponent<listItem_PlayerProfileCharacter>();
            item.Setup(hero);

            m_Characters.Add(item, hero);
        }

        // Runs the gradient logic at once so it is correct for the new content before the next
        // frame.
        this.Update();
    }

    private void OnSortButtonClicked(string affinity)
    {
        foreach (var kvp in m_Characters)
        {
            // An empty or null affinity shows every hero. Otherwise only heroes whose affinity
            // matches exactly stay active.
            var show = string.IsNullOrEmpty(affinity) || kvp.Value.affinity == affinity;

            kvp.Key.gameObject.SetActive(show);
        }

        foreach (var sortButton in m_SortButtons)
        {
            // Lights only the button whose affinity equals the one clicked.
            sortButton.SetGlowActive(sortButton.GetAffinity() == affinity);
        }
    }

    public void ChangeTopConfig()
    {
        if (VillageManager.Instance != null)
        {
        }
    }
}
