/*
 * Renders one guild team row from RaidEventScrollBoxTeamData: background, placement badge, the
 * owner's avatar, name and guild rank, total power, and a portrait per unit. The first unit
 * identifies the owner. Setup returns early for a team with no units, leaving whatever the row
 * showed before. Otherwise it destroys and rebuilds the avatar and portraits, so a reused row
 * shows no stale content. Unqualified teams are desaturated and their placement number is drawn in
 * red.
 */
using UnityEngine;
using UnityEngine.UI;

public class listItem_RaidEventTeam : MonoBehaviour, ScrollBox2ListItem<RaidEventScrollBoxTeamData>
{
    /// <summary>
    /// {0} is filled with a suffix from 1 to 4.
    /// </summary>
    private const string PLACEMENT_IMAGE_FORMAT = "guild-member-rank-list-icon-0{0}";

    [SerializeField] private SpriteSwapper m_BackgroundImage;
    [SerializeField] private SpriteSwapper m_PlacementImage;
    [SerializeField] private Text m_PlacementText;
    [SerializeField] private RectTransform m_AvatarParent;
    [SerializeField] private Text m_NameText;
    [SerializeField] private Text m_RankText;
    [SerializeField] private Text m_PowerText;
    [SerializeField] private RectTransform m_HeroPortraitParent;
    [SerializeField] private GameObject m_HeroPortraitPrefab;

    private RaidEventScrollBoxTeamData m_TeamData;
    private PlayerAvatar m_PlayerAvatar;

    public void Setup(RaidEventScrollBoxTeamData teamData)
    {
        if (teamData.Units == null || teamData.Units.Length == 0)
        {
            return;
        }

        m_TeamData = teamData;

        m_BackgroundImage.SetSprite(m_TeamData.BackgroundSpriteName);
        SetupPowerText();
        SetupPlacement();
        SetupAvatar();
        SetupUserInfo();
        SetupTeam();
    }

    private void SetupPowerText()
    {
        m_PowerText.text = m_TeamData.TotalPower.ToString();
        // Only unqualified teams force the text white; qualified teams keep the prefab's colour.
        if (!m_TeamData.QualifiedForEvent)
        {
            m_PowerText.color = Color.white;
        }
    }

    private void SetupPlacement()
    {
        // Placement is zero-based and the badge suffix is capped at 4: placement 0 gives "…-01",
        // and placement 5 gives "…-04" while the text shows 6.
        int spriteSuffix = Mathf.Min(4, m_TeamData.Placement + 1);
        string sprite = string.Format(PLACEMENT_IMAGE_FORMAT, spriteSuffix);
        m_PlacementImage.SetSprite(sprite);
        m_PlacementText.text = (m_TeamData.Placement + 1).ToString();
        m_PlacementText.color = m_TeamData.QualifiedForEvent ? Color.white : ColorConstants.textRed;
    }

    private void SetupAvatar()
    {
        if (m_PlayerAvatar != null)
        {
            GameObject.Destroy(m_PlayerAvatar.gameObject);
        }

        m_PlayerAvatar = PlayerAvatar.Instantiate(m_AvatarParent);

        // The owner's own row uses the local-user avatar setup; other owners use the avatar ID and
        // level stored on their first unit.
        if (m_TeamData.Units[0].UserID == BlitzHelper.currentUser.ID)
        {
            m_PlayerAvatar.SetupForLocalUser(true, OnAvatarClicked);
        }
        else
        {
            m_PlayerAvatar.SetupForRemoteUser(m_TeamData.Units[0].AvatarID, m_TeamData.Units[0].UserLevel, 86, OnAvatarClicked);
        }

        if (!m_TeamData.QualifiedForEvent)
        {
            UIDesaturater.SetDesaturated(m_PlayerAvatar.gameObject, true);
        }
    }

    private void SetupUserInfo()
    {
        m_NameText.text = GameUtil.DecodeNonAsciiString(m_TeamData.Units[0].UserName);
        // Rank comes from the current user's guild; an owner no longer in it is labelled as a
        // former member.
        GuildMember member = BlitzHelper.currentUser.guild.GetGuildMemberByID(m_TeamData.Units[0].UserID);
        if (member != null)
        {
            m_RankText.text = Guild.GetRankNameForRank((int)member.MemberRank);
        }
        else
        {
            m_RankText.text = LocUtil.Localize("TXT_SCRIPTS_UI_FormerGuildMember");
        }
    }

    private void SetupTeam()
    {
        // Destroy is deferred to the end of the frame, so childCount and indices stay stable
        // during this loop, and the template child is skipped so it survives.
        for (int i = 0; i < m_HeroPortraitParent.childCount; ++i)
        {
            Transform child = m_HeroPortraitParent.GetChild(i);

            if (child.gameObject == m_HeroPortraitPrefab)
            {
                continue;
            }

            GameObject.Destroy(child.gameObject);
        }

        // The template is activated while cloning so each clone starts active, then it is hidden
        // again.
        m_HeroPortraitPrefab.SetActive(true);
        for (int i = 0; i < m_TeamData.Units.Length; ++i)
        {
            GameObject characterGO = GameObject.Instantiate(m_HeroPortraitPrefab, m_HeroPortraitParent, false);

            Character character = m_TeamData.Units[i].ToCharacter();

            SimpleCharacterPortrait portrait = characterGO.GetComponent<SimpleCharacterPortrait>();
            portrait.InitializeCharacter(character);

            Button button = characterGO.GetComponent<Button>();
            button.onClick.RemoveAllListeners();
            // character is declared inside the loop, so each button's lambda opens its own hero
            // rather than the last one.
            button.onClick.AddListener(() => OnPortraitClicked(character));

            if (!m_TeamData.QualifiedForEvent)
            {
                UIDesaturater.SetDesaturated(characterGO, true);
            }
        }
        m_HeroPortraitPrefab.SetActive(false);
    }

    private void OnPortraitClicked(Character character)
    {
        VillageManager.Instance.OpenMenu<Menu_HeroInfo>(VillageManager.MenuType.Menu_HeroInfo, delegate (Menu_HeroInfo menu)
        {
            menu.Setup(character, false);
        });
    }

    private void OnAvatarClicked()
    {
        // The profile opened is the owner of the first unit, the same user the row's avatar
        // represents.
        VillageManager.Instance.OpenPlayerProfile(m_TeamData.Units[0].UserID);
    }
}
