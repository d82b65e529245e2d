using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using ServerObjects;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The guild hub. Create: a player without a guild names one, says who may join (anyone, or by
/// request), picks its titan among the titan cards and founds it. Search: the guilds whose name
/// holds the searched text, one row each (named after the guild); a row opens the guild's page
/// (menu_GuildMembers), where the player joins it or asks to. Edit: the guild's leaders change its
/// description and who may join, unlock titans on the titan cards and switch to one. The prefab's
/// buttons are wired here in code; the titan card shows one titan at a time (previous/next).
/// </summary>
public class menu_GuildHub : GameMenu, IGameMenu
{
	public enum GuildHubType
	{
		Create,
		Search,
		Edit,
	}

	// The server's refusal of a guild name that another guild has.
	private const int ERROR_NAME_IN_USE = 62;
	private const int NAME_MIN_LENGTH = 3;
	private const int NAME_MAX_LENGTH = 20;

	[Header("Tabs")]
	public Text m_Title;
	public Button m_CreateTab;
	public Button m_SearchTab;
	public GameObject m_CreatePanel;
	public GameObject m_SearchPanel;

	[Header("Create and edit")]
	public InputField m_NameInput;
	public InputField m_DescriptionInput;
	public Toggle m_PrivateToggle;
	public Text m_GuildTypeText;
	public GodListItem m_TitanCard;
	public Button m_PreviousTitan;
	public Button m_NextTitan;
	public Button m_CreateButton;

	[Header("Search")]
	public InputField m_SearchInput;
	public Button m_SearchButton;
	public Transform m_GuildList;
	public GameObject m_GuildListItem;

	private GuildHubType m_HubType;
	private List<int> m_Titans = new List<int>();
	private int m_TitanIndex;
	private readonly List<GameObject> m_GuildRows = new List<GameObject>();

	private void Awake()
	{
		m_GuildListItem.SetActive(false);
		m_CreateTab.onClick.AddListener(() => Setup(GuildHubType.Create));
		m_SearchTab.onClick.AddListener(() => Setup(GuildHubType.Search));
		m_PreviousTitan.onClick.AddListener(() => ShowTitan(m_TitanIndex - 1));
		m_NextTitan.onClick.AddListener(() => ShowTitan(m_TitanIndex + 1));
		m_CreateButton.onClick.AddListener(CreateClicked);
		m_SearchButton.onClick.AddListener(SearchClicked);
		m_PrivateToggle.onValueChanged.AddListener(ShowGuildType);
	}

	public void Setup(GuildHubType hubType)
	{
		m_HubType = hubType;
		LoadingManager.Instance.HideSmallLoad();

		bool form = hubType != GuildHubType.Search;
		m_CreatePanel.SetActive(form);
		m_SearchPanel.SetActive(!form);
		m_CreateTab.gameObject.SetActive(hubType != GuildHubType.Edit);
		m_SearchTab.gameObject.SetActive(hubType != GuildHubType.Edit);
		switch (hubType)
		{
			case GuildHubType.Create:
				m_Title.text = ScriptLocalization.TXT_UI_Guilds_Create_Title;
				break;
			case GuildHubType.Search:
				m_Title.text = ScriptLocalization.TXT_UI_Guilds_Search_Title;
				break;
			case GuildHubType.Edit:
				m_Title.text = ScriptLocalization.TXT_UI_Guilds_Edit_Title;
				break;
		}

		m_Titans = GSStaticData<GSGuildTitan>.data.Values.Select(titan => int.Parse(titan.id)).OrderBy(id => id).ToList();
		Guild guild = BlitzHelper.currentUser.guild;
		bool edit = hubType == GuildHubType.Edit && guild != null && guild.guildInfo != null;
		m_NameInput.interactable = !edit;
		if (edit)
		{
			m_NameInput.text = guild.guildInfo.name;
			m_DescriptionInput.text = guild.guildInfo.description;
			m_PrivateToggle.isOn = guild.guildInfo.guildType == 1;
			m_TitanIndex = Math.Max(0, m_Titans.IndexOf(guild.guildInfo.guildTitanID));
		}
		ShowGuildType(m_PrivateToggle.isOn);
		if (form)
		{
			ShowTitan(m_TitanIndex);
		}
		else
		{
			Search(m_SearchInput.text);
		}
	}

	public void ChangeTopConfig()
	{
		VillageManager.Instance.SetTopVisible(false, false, true, true);
	}

	/// <summary>
	/// Create: founds the guild and opens it. Edit: saves the guild's settings.
	/// </summary>
	public void CreateClicked()
	{
		if (m_HubType == GuildHubType.Edit)
		{
			SaveSettings();
			return;
		}

		string name = m_NameInput.text.Trim();
		if (name.Length < NAME_MIN_LENGTH)
		{
			PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorTooShortTitle, ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorTooShortMessage);
			return;
		}
		if (name.Length > NAME_MAX_LENGTH)
		{
			PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorTooLongTitle, ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorTooLongMessage);
			return;
		}
		if (BadwordsFilter.ContainsBadWords(name))
		{
			PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildHub_InvalidGuildNameTitle, ScriptLocalization.TXT_SCRIPTS_GuildHub_InvalidGuildNameMessage);
			return;
		}

		m_CreateButton.interactable = false;
		ServerManager.Instance.SendMSG_GuildCreate(name, m_DescriptionInput.text, m_PrivateToggle.isOn ? 1 : 0, CurrentLanguage(), 1, 1, m_Titans[m_TitanIndex], resp =>
		{
			m_CreateButton.interactable = true;
			if (!resp.success || resp.guildInfo == null)
			{
				if (resp.errorCode == ERROR_NAME_IN_USE)
				{
					PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildNameAlreadyInUseTitle, ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildNameAlreadyInUseMessage);
				}
				else
				{
					PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorGenericTitle, ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorGenericMessage);
				}
				return;
			}

			Guild guild = new Guild();
			guild.PopulateFromGuildInfo(resp.guildInfo);
			guild.SetMembers(resp.guildMembers ?? new GuildMemberEntry[0]);
			BlitzHelper.currentUser.guild = guild;
			BlitzHelper.currentUser.guildId = resp.guildInfo.guildID;
			QuestManager.Instance.OnGuildJoinedOrCreated();

			VillageManager.Instance.OpenMenu<menu_Guild>(VillageManager.MenuType.Menu_Guild, menu => menu.Setup());
			CloseMenu();
		});
	}

	public void SearchClicked()
	{
		Search(m_SearchInput.text);
	}

	/// <summary>
	/// A guild's page, from its search row.
	/// </summary>
	public void OpenGuild(GuildInfo info)
	{
		Guild guild = new Guild();
		guild.PopulateFromGuildInfo(info);
		VillageManager.Instance.OpenMenu<menu_GuildMembers>(VillageManager.MenuType.Menu_GuildMembers, menu => menu.Setup(guild));
	}

	private void Search(string text)
	{
		ServerManager.Instance.SendMSG_GuildSearch(text ?? string.Empty, resp =>
		{
			foreach (GameObject row in m_GuildRows)
			{
				Destroy(row);
			}
			m_GuildRows.Clear();
			if (!resp.success || resp.guildList == null)
			{
				return;
			}

			int maxMembers = GSProperties.ByIdAsInt("guild max members");
			foreach (GuildInfo info in resp.guildList)
			{
				GuildInfo guild = info;
				GameObject row = Instantiate(m_GuildListItem, m_GuildList, false);
				row.name = guild.name;
				row.SetActive(true);
				row.GetComponent<GuildSelectItem>().Initialize(guild.guildID);
				row.GetComponentInChildren<Text>().text = string.Format("{0}  {1}/{2}  {3}", guild.name, guild.numMembers, maxMembers,
					guild.numMembers >= maxMembers ? ScriptLocalization.TXT_SCRIPTS_GuildListItem_Full : guild.guildType == 0 ? ScriptLocalization.TXT_SCRIPTS_GuildListItem_Open : ScriptLocalization.TXT_SCRIPTS_GuildMembers_Private);
				row.GetComponent<Button>().onClick.AddListener(() => OpenGuild(guild));
				m_GuildRows.Add(row);
			}
		});
	}

	/// <summary>
	/// The titan card shows the titan at that place in GSGuildTitan (wrapping round): to choose,
	/// when creating; to unlock, when editing.
	/// </summary>
	private void ShowTitan(int index)
	{
		if (m_Titans.Count == 0)
		{
			Debug.LogError(ScriptLocalization.TXT_SCRIPTS_GuildHub_NullTitanData);
			return;
		}
		m_TitanIndex = (index % m_Titans.Count + m_Titans.Count) % m_Titans.Count;

		// Leaving the card inactive drops its currency subscription before it shows another titan.
		GodListItem card = m_TitanCard;
		card.gameObject.SetActive(false);
		card.chooseButton.SetActive(false);
		card.selectedButton.SetActive(false);
		card.switchButton.SetActive(false);
		card.unlockButton.SetActive(false);
		card.lockImage.SetActive(false);
		card.titanId = m_Titans[m_TitanIndex];
		card.gameObject.SetActive(true);

		Guild guild = BlitzHelper.currentUser.guild;
		if (m_HubType == GuildHubType.Edit && guild != null && guild.guildInfo != null)
		{
			card.Initialize(guild.guildInfo.guildTitanID, GodListItem.State.selectTitan);
		}
		else
		{
			card.Initialize(card.titanId, GodListItem.State.chooseTitan);
		}
	}

	private void ShowGuildType(bool isPrivate)
	{
		m_GuildTypeText.text = isPrivate ? ScriptLocalization.TXT_SCRIPTS_Guilds_Create_Private : ScriptLocalization.TXT_SCRIPTS_Guilds_Create_AnyoneCanJoin;
	}

	private void SaveSettings()
	{
		Guild guild = BlitzHelper.currentUser.guild;
		if (guild == null || guild.guildInfo == null)
		{
			return;
		}

		m_CreateButton.interactable = false;
		ServerManager.Instance.SendMSG_GuildEdit(m_DescriptionInput.text, m_PrivateToggle.isOn ? 1 : 0, guild.guildInfo.language, guild.guildInfo.flag, guild.guildInfo.minPlayerLevel, guild.guildInfo.guildTitanID, resp =>
		{
			m_CreateButton.interactable = true;
			if (!resp.success || resp.guildInfo == null)
			{
				PopupManager.Instance().NewOkayPopup(ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorGenericTitle, ScriptLocalization.TXT_SCRIPTS_GuildHub_GuildCreateErrorGenericMessage);
				return;
			}
			guild.PopulateFromGuildInfo(resp.guildInfo);
			CloseMenu();
		});
	}

	// The titan card's switch button: the shown unlocked titan becomes the guild's.
	public void SwitchTitan()
	{
		Guild guild = BlitzHelper.currentUser.guild;
		ServerManager.Instance.SendMSG_GuildEdit(guild.guildInfo.description, guild.guildInfo.guildType, guild.guildInfo.language, guild.guildInfo.flag, guild.guildInfo.minPlayerLevel, m_Titans[m_TitanIndex], resp =>
		{
			if (!resp.success || resp.guildInfo == null)
			{
				return;
			}
			guild.PopulateFromGuildInfo(resp.guildInfo);
			ShowTitan(m_TitanIndex);
			VillageManager.TryGetMenu<menu_Guild>()?.RefreshGuildInfo(true);
		});
	}

	// The guild's language: the player's, as an index into the enabled languages.
	private static int CurrentLanguage()
	{
		return Math.Max(0, Array.IndexOf(VillageManager.Instance.languages, LocalizationManager.CurrentLanguage));
	}
}
