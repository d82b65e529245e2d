using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hero's info: name, class, rarity, rank, level, power and story, its stats and its skills
/// (listItem_HeroInfoSkill). Setup shows a hero as it is, with a button to its hero screen when
/// asked for and the hero is the player's; SetupFromStatic shows a hero not got yet (a reward, a
/// shop hero), with the pieces the player holds toward it in token mode.
/// </summary>
public class Menu_HeroInfo : GameMenu, IGameMenu
{
	[SerializeField]
	private Text m_TxtHeroName;
	[SerializeField]
	private Text m_TxtHeroClass;
	[SerializeField]
	private Text m_TxtLevel;
	[SerializeField]
	private Text m_TxtPower;
	[SerializeField]
	private Text m_TxtStory;
	[SerializeField]
	private Text m_TxtStats;
	[SerializeField]
	private RarityBanner m_RarityBanner;
	[SerializeField]
	private RankStars m_RankStars;
	[SerializeField]
	private ScrollBox m_SkillList;
	[SerializeField]
	private GameObject m_SkillSample;
	[SerializeField]
	private HeroTokenFillMenu m_TokenFill;
	[SerializeField]
	private Button m_ButtonLevelUp;

	private Character m_Character;
	private bool m_Static;

	private void Awake()
	{
		m_ButtonLevelUp.onClick.AddListener(ButtonLevelUp);
	}

	public Character GetCharacter()
	{
		return m_Character;
	}

	public void Setup(Character character, bool show_level_up_button)
	{
		m_Static = false;
		Show(character);
		bool owned = BlitzHelper.currentUser != null && BlitzHelper.currentUser.units.ContainsKey(character.unitID);
		m_ButtonLevelUp.gameObject.SetActive(show_level_up_button && owned);
		m_TokenFill.gameObject.SetActive(false);
	}

	public void SetupFromStatic(Character character, bool tokenMode)
	{
		m_Static = true;
		Show(character);
		m_ButtonLevelUp.gameObject.SetActive(false);
		m_TxtLevel.text = string.Empty;
		// The pieces held toward the hero show once the player holds some.
		tokenMode = tokenMode && BlitzHelper.currentUser != null && BlitzHelper.currentUser.items.ContainsKey(character.tokenItemID);
		m_TokenFill.gameObject.SetActive(tokenMode);
		if (tokenMode)
		{
			m_TokenFill.Initialize(character, 0, false);
		}
	}

	/// <summary>
	/// To the hero screen of the shown hero.
	/// </summary>
	public void ButtonLevelUp()
	{
		if (m_Character == null || m_Static)
		{
			return;
		}
		int unitID = m_Character.unitID;
		CloseMenu();
		VillageManager.Instance.OpenMenu<menu_HeroCollections>(VillageManager.MenuType.Menu_HeroCollection, menu => menu.Setup(false, unitID));
	}

	private void Show(Character character)
	{
		m_Character = character;
		m_TxtHeroName.text = character.localizedDisplayName.ToUpper();
		m_TxtHeroClass.text = character.localizedName.ToUpper();
		m_TxtLevel.text = I2.Loc.ScriptLocalization.TXT_SCRIPTS_Generic_LV + " " + character.level;
		m_TxtPower.text = Mathf.RoundToInt(character.displayPower).ToString();
		m_TxtStory.text = LocUtil.Localize(character.story);
		m_TxtStats.text = string.Join("\n",
			I2.Loc.ScriptLocalization.TXT_SCRIPTS_PetStatName_Health + " " + Mathf.RoundToInt(character.maxHP),
			I2.Loc.ScriptLocalization.TXT_SCRIPTS_PetStatName_Attack + " " + Mathf.RoundToInt(character.attackDamageBasic),
			I2.Loc.ScriptLocalization.TXT_SCRIPTS_PetStatName_Defense + " " + Mathf.RoundToInt(character.Defense * 100f) + "%",
			I2.Loc.ScriptLocalization.TXT_SCRIPTS_PetStatName_Skill + " " + Mathf.RoundToInt(character.skillPower),
			I2.Loc.ScriptLocalization.TXT_SCRIPTS_PetStatName_Speed + " " + Mathf.RoundToInt(character.Speed));
		m_RarityBanner.Initialize(character);
		m_RankStars.SetStars(character.rank, character.maxRank);

		m_SkillSample.SetActive(false);
		m_SkillList.Clear();
		foreach (Skill skill in character.skills)
		{
			GameObject entry = Instantiate(m_SkillSample);
			entry.name = "Skill_" + skill.id;
			entry.SetActive(true);
			m_SkillList.AddItem(entry.GetComponent<RectTransform>());
			entry.GetComponent<listItem_HeroInfoSkill>().Setup(character, skill);
		}
	}

	public void ChangeTopConfig()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.SetTopVisible(false);
		}
	}
}
