/*
 * Lets the player choose the heroes for a raid event team. Setup must run first: it stores the
 * event and its data, wires the buttons, rebuilds the team slots from the saved team, and fills
 * the scroll box with every owned unit, strongest first. Tapping a hero in the scroll box puts it
 * in the first empty slot. Tapping a slot empties it. Holding either one opens the hero info menu.
 * The scroll box filter uses the current affinity and hides every hero already on the team, so
 * each change to the team rebuilds the list. Confirm works only when every slot is filled, and it
 * sends the unit IDs to RaidEventManager only if the team differs from the one that was loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class menu_EventRaidTeamSelect : GameMenu, IGameMenu
{
    private const string EMPTY_HEROES_TOOLTIP_KEY = "RAID_EVENT_EMPTY_HEROES_TOOLTIP_SEEN";

    [SerializeField]
    private SortHeroesButton[] m_SortButtons;

    [SerializeField]
    private Text m_ChooseHeroesDescriptionText;

    [SerializeField]
    private RectTransform m_SelectedHeroesParent;

    [SerializeField]
    private GameObject m_SelectedHeroPrefab;

    [SerializeField]
    private SpriteSwapper m_TitanImage;

    [SerializeField]
    private TooltipButton[] m_TitanTooltipButtons;

    [SerializeField]
    private GameObject m_HeroPrefab;

    [SerializeField]
    private ScrollBox2 m_ScrollBox;

    [SerializeField]
    private Button[] m_CloseButtons;

    [SerializeField]
    private Button m_ConfirmButton;

    private RaidEvent m_Event;

    private RaidEventData m_EventData;

    /// <summary>
    /// Receives the new unit ID array after a changed team is sent to the server.
    /// </summary>
    private Action<int[]> m_OnTeamUpdatedCallback;

    /// <summary>
    /// One entry per team slot, in slot order. A slot with a null Character is empty.
    /// </summary>
    private List<listItem_SelectedRaidEventHero> m_SelectedUserHeroes;

    /// <summary>
    /// Unit IDs of the team as loaded, in slot order, with -1 for an empty slot. TeamHasChanged
    /// compares against these values index by index.
    /// </summary>
    private List<int> m_OriginalTeamUnitIDs;

    /// <summary>
    /// This field is static, so the chosen affinity filter carries over to the next time the menu
    /// opens. An empty string means no filter.
    /// </summary>
    private static string s_SortAffinity = string.Empty;

    /// <summary>
    /// Stored per event by appending the event id to the key, with the value 1 meaning seen. The
    /// menu therefore shows the reminder once for each event.
    /// </summary>
    private bool HasSeenEmptyTeamTooltip
    {
		get
		{
			return BlitzPlayerPrefs.GetInt("RAID_EVENT_EMPTY_HEROES_TOOLTIP_SEEN" + m_Event.id, 0) == 1;
		}
		set
		{
			BlitzPlayerPrefs.SetInt("RAID_EVENT_EMPTY_HEROES_TOOLTIP_SEEN" + m_Event.id, (!value) ? 0 : 1);
		}
	}

    private menu_EventRaidTeamSelect()
    {
        m_SelectedUserHeroes = new List<listItem_SelectedRaidEventHero>();
        m_OriginalTeamUnitIDs = new List<int>();
    }

    public void Setup(RaidEvent raidEvent, RaidEventData raidEventData, Action<int[]> onUserTeamUpdated)
    {
        m_Event = raidEvent;
        m_EventData = raidEventData;
        m_OnTeamUpdatedCallback = onUserTeamUpdated;
        m_ChooseHeroesDescriptionText.text = LocUtil.Localize("TXT_UI_RaidEvent_ChooseYourHeroes", m_Event.UserDonatedHeroes);
        string format = GSProperties.ByIdAsString("titan sprite format");
        m_TitanImage.SetSprite(string.Format(format, m_Event.TitanAffinity), false);
        for (int i = 0; i < m_TitanTooltipButtons.Length; i++)
        {
            if (m_TitanTooltipButtons[i] != null)
            {
                m_TitanTooltipButtons[i].SetTooltip(m_Event.TitanInfoTooltipID);
            }
        }
        for (int j = 0; j < m_CloseButtons.Length; j++)
        {
            if (m_CloseButtons[j] != null)
            {
                // Each close button gets the same handler, which can refuse to close the first
                // time if the team is incomplete.
                m_CloseButtons[j].onClick.AddListener(OnCloseButtonClicked);
            }
        }
        m_ConfirmButton.onClick.AddListener(OnConfirmButtonClicked);
        // The order matters: the slots must exist before SetupScrollBox runs its filter, because
        // that filter hides heroes already on the team.
        SetupSortButtons();
        SetupUserHeroes();
        SetupScrollBox();
        UpdateConfirmButtonSaturation();
    }

    public void ChangeTopConfig()
    {
        VillageManager.Instance.SetTopVisible(false, true, true, true, true, true, true, false, false, false, ReadoutEvent.ReadoutCategory.defaulted);
    }

    private void SetupSortButtons()
    {
        for (int i = 0; i < m_SortButtons.Length; i++)
        {
            m_SortButtons[i].SetOnClickCallback(OnSortButtonClicked);
        }
    }

    private void SetupUserHeroes()
    {
        // Removes the slot objects built by an earlier setup but keeps the template, which is
        // itself a child of the same parent.
        for (int i = 0; i < m_SelectedHeroesParent.childCount; i++)
        {
            Transform child = m_SelectedHeroesParent.GetChild(i);
            if (!(child.gameObject == m_SelectedHeroPrefab))
            {
                UnityEngine.Object.Destroy(child.gameObject);
            }
        }
        m_SelectedUserHeroes.Clear();
        // The template is switched on only while the slots are cloned, so the clones come out
        // active while the template stays hidden.
        m_SelectedHeroPrefab.SetActive(true);
        RaidEventUnitData[] selectedUserTeam = m_EventData.GetSelectedUserTeam();
        for (int j = 0; j < selectedUserTeam.Length; j++)
        {
            CreateSelectedUserHero(selectedUserTeam[j]);
        }
        m_SelectedHeroPrefab.SetActive(false);
    }

    private void CreateSelectedUserHero(RaidEventUnitData unitData)
    {
        GameObject heroObject = UnityEngine.Object.Instantiate<GameObject>(m_SelectedHeroPrefab, m_SelectedHeroesParent, false);
        listItem_SelectedRaidEventHero selectedHero = heroObject.GetComponent<listItem_SelectedRaidEventHero>();
        if (unitData != null)
        {
            // Looks up the user's Character by the saved unit ID, so the slot shows the current
            // unit object rather than the raid data.
            Character character = BlitzHelper.currentUser.units[unitData.UnitID];
            selectedHero.Setup(character, true, new Action<Character>(OnSelectedCharacterClicked), new Action<Character>(OnCharacterHeld));
        }
        else
        {
            selectedHero.Setup(null, false, null, null);
        }
        m_SelectedUserHeroes.Add(selectedHero);
        // Records -1 for an empty saved slot so the original team list stays the same length as
        // the slot list.
        m_OriginalTeamUnitIDs.Add((unitData != null) ? unitData.UnitID : -1);
    }

    private void SetupScrollBox()
    {
        m_ScrollBox.Clear();
        List<RaidEventScrollBoxHeroData> list = new List<RaidEventScrollBoxHeroData>();
        foreach (Character value in BlitzHelper.currentUser.units.Values)
        {
            list.Add(new RaidEventScrollBoxHeroData(value, true, OnCharacterClicked, OnCharacterHeld));
        }
        // Sorts by displayPower in descending order. For example, powers 500, 900 and 700 are
        // listed as 900, 700, 500.
        list.Sort((RaidEventScrollBoxHeroData x, RaidEventScrollBoxHeroData y) => y.Character.displayPower.CompareTo(x.Character.displayPower));
        m_ScrollBox.AddItems<RaidEventScrollBoxHeroData>(list, m_HeroPrefab, selectInFront: false);
        // Applies the stored affinity again, so a filter chosen during an earlier visit is in
        // force from the start.
        ApplyFilter(s_SortAffinity);
        m_HeroPrefab.SetActive(false);
    }

    private void ApplyFilter(string affinity)
    {
        // Besides storing the affinity, lights the glow only on the sort button whose affinity
        // matches. An empty affinity therefore lights none of them.
        s_SortAffinity = affinity;
        for (int i = 0; i < m_SortButtons.Length; i++)
        {
            m_SortButtons[i].SetGlowActive(m_SortButtons[i].GetAffinity() == s_SortAffinity);
        }
        m_ScrollBox.ApplyFilter(CharacterIsVisible);
    }

    private void TryAddCharacterToTeam(Character character)
    {
        // When the team is full, the hero is not swapped in. The event's full-team tooltip opens
        // instead.
        if (TeamIsFull())
        {
            Tooltip.Get().OpenTooltip(m_Event.FullTeamTooltipID);
            return;
        }
        int nextEmptyTeamSlot = GetNextEmptyTeamSlot();
        if (nextEmptyTeamSlot != -1)
        {
            m_SelectedUserHeroes[nextEmptyTeamSlot].Setup(character, true, OnSelectedCharacterClicked, OnCharacterHeld);
            // Rebuild runs the filter again, so the newly added hero disappears from the scroll
            // box.
            m_ScrollBox.Rebuild();
            UpdateConfirmButtonSaturation();
        }
    }

    private void TryRemoveCharacterFromTeam(Character character)
    {
        for (int i = 0; i < m_SelectedUserHeroes.Count; i++)
        {
            // Matches by unitID, which differs from CharacterIsPartOfUserTeam, where characters
            // are compared by reference.
            if (m_SelectedUserHeroes[i].Character != null && m_SelectedUserHeroes[i].Character.unitID == character.unitID)
            {
                m_SelectedUserHeroes[i].Setup(null, false, null, null);
                // The removed hero passes the filter again and reappears in the scroll box after
                // the rebuild.
                m_ScrollBox.Rebuild();
                UpdateConfirmButtonSaturation();
                break;
            }
        }
    }

    private void UpdateConfirmButtonSaturation()
    {
        // The confirm button looks desaturated until every slot holds a hero. It can still be
        // clicked, and an incomplete team then gets a tooltip.
        UIDesaturater.SetDesaturated(m_ConfirmButton.gameObject, !TeamIsFull());
    }

    private bool TeamIsFull()
    {
        // With zero slots the loop never runs, so an empty slot list counts as full.
        for (int i = 0; i < m_SelectedUserHeroes.Count; i++)
        {
            if (m_SelectedUserHeroes[i].Character == null)
            {
                return false;
            }
        }
        return true;
    }

    private bool TeamHasChanged()
    {
        for (int i = 0; i < m_SelectedUserHeroes.Count; i++)
        {
            // Maps an empty slot to -1 so it compares equal to an empty slot in the original team.
            int unitID = (m_SelectedUserHeroes[i].Character == null) ? (-1) : m_SelectedUserHeroes[i].Character.unitID;
            if (unitID != m_OriginalTeamUnitIDs[i])
            {
                return true;
            }
        }
        return false;
    }

    private bool CharacterIsVisible(ScrollBox2DataSource dataSource)
    {
        RaidEventScrollBoxHeroData raidEventScrollBoxHeroData = dataSource as RaidEventScrollBoxHeroData;
        if (raidEventScrollBoxHeroData == null)
        {
            return false;
        }
        // A hero is shown when the affinity filter is empty or matches the hero's affinity, and
        // the hero is not already on the team. For example, with filter "fire", a fire hero that
        // is not on the team is shown, and the same hero is hidden once it is in a slot.
        return (string.IsNullOrEmpty(s_SortAffinity) || (raidEventScrollBoxHeroData.Character != null && raidEventScrollBoxHeroData.Character.affinity == s_SortAffinity)) && !CharacterIsPartOfUserTeam(raidEventScrollBoxHeroData.Character);
    }

    private bool CharacterIsPartOfUserTeam(Character character)
    {
        for (int i = 0; i < m_SelectedUserHeroes.Count; i++)
        {
            if (m_SelectedUserHeroes[i].Character != null)
            {
                if (m_SelectedUserHeroes[i].Character == character)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private int GetNextEmptyTeamSlot()
    {
        for (int i = 0; i < m_SelectedUserHeroes.Count; i++)
        {
            if (m_SelectedUserHeroes[i].Character == null)
            {
                return i;
            }
        }
        return -1;
    }

    private void OnCharacterClicked(Character character)
    {
        TryAddCharacterToTeam(character);
    }

    private void OnSelectedCharacterClicked(Character character)
    {
        TryRemoveCharacterFromTeam(character);
    }

    private void OnCharacterHeld(Character character)
    {
        Menu_HeroInfo menu_HeroInfo = VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, null);
        menu_HeroInfo.Setup(character, show_level_up_button: false);
    }

    private void OnSortButtonClicked(string affinity)
    {
        Singleton<AudioManager>.Instance.PlayButtonSound(AudioManager.ButtonType.TABSWITCH);
        // Tapping the sort button that is already active changes nothing beyond the sound.
        if (!(s_SortAffinity == affinity))
        {
            ApplyFilter(affinity);
        }
    }

    private void OnCloseButtonClicked()
    {
        // The first close attempt with an unfilled team shows a reminder and keeps the menu open.
        // Any later attempt closes it. Closing never saves the team.
        if (!TeamIsFull() && !HasSeenEmptyTeamTooltip)
        {
            HasSeenEmptyTeamTooltip = true;
            Tooltip.Get().OpenTooltip(m_Event.NotEnoughHeroesTooltipID);
        }
        else
        {
            CloseMenu();
        }
    }

    private void OnConfirmButtonClicked()
    {
        if (TeamIsFull())
        {
            // A full team that matches the loaded one closes without a server call.
            if (TeamHasChanged())
            {
                UpdateUserTeam();
            }
            else
            {
                CloseMenu();
            }
        }
        else
        {
            Tooltip.Get().OpenTooltip(m_Event.NotEnoughHeroesTooltipID);
        }
    }

    private void UpdateUserTeam()
    {
        int[] unitIDs = new int[m_SelectedUserHeroes.Count];
        for (int i = 0; i < unitIDs.Length; i++)
        {
            // Every slot's Character is non-null here, because the only caller reaches this point
            // after TeamIsFull returned true.
            unitIDs[i] = m_SelectedUserHeroes[i].Character.unitID;
        }
        // Sends the IDs in slot order, the same order the callback receives.
        Singleton<RaidEventManager>.Instance.UpdateUserTeam(m_Event.id, unitIDs, null);
        if (m_OnTeamUpdatedCallback != null)
        {
            m_OnTeamUpdatedCallback(unitIDs);
        }
        CloseMenu();
    }
}
