using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hero screen's skills: each skill line of the hero at its awaken level (listItem_HeroInfoSkill,
/// locked until the hero's awakening reaches it), and the skill the next awakening brings. A skill's tap
/// also opens its SkillInfoPopup, whose button crafts the hero's next awakening.
/// </summary>
public class subMenu_HeroSkills : SubMenu
{
	[SerializeField]
	private ScrollBox m_SkillList;
	[SerializeField]
	private GameObject m_SkillSample;
	[SerializeField]
	private Text m_TxtNextAwakening;
	[SerializeField]
	private SkillInfoPopup m_SkillInfoPopup;

	private Character m_Character;
	private readonly List<listItem_HeroInfoSkill> m_Items = new List<listItem_HeroInfoSkill>();
	private readonly Dictionary<listItem_HeroInfoSkill, Skill> m_Skills = new Dictionary<listItem_HeroInfoSkill, Skill>();

	public void Setup(Character character)
	{
		m_Character = character;
		gameObject.SetActive(true);
		m_SkillSample.SetActive(false);
		m_SkillInfoPopup.gameObject.SetActive(false);
		FillList(character);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		SkillInfoPopup.onHeroSkillLeveled += OnHeroSkillLeveled;
	}

	protected override void OnDisable()
	{
		SkillInfoPopup.onHeroSkillLeveled -= OnHeroSkillLeveled;
		base.OnDisable();
	}

	// An awakening from the popup: the list shows the hero's skills at its new awaken level.
	private void OnHeroSkillLeveled(int count, Character character)
	{
		if (character == m_Character)
		{
			FillList(character);
		}
	}

	private void FillList(Character character)
	{
		m_SkillList.Clear();
		m_Items.Clear();
		m_Skills.Clear();
		List<Skill> skills = new List<Skill>(character.skills);
		Skill next = character.nextAwakeningSkill;
		if (next != null)
		{
			skills.Add(next);
		}
		foreach (Skill skill in skills)
		{
			GameObject entry = Instantiate(m_SkillSample);
			entry.name = "Skill_" + skill.id;
			entry.SetActive(true);
			m_SkillList.AddItem(entry.GetComponent<RectTransform>());
			listItem_HeroInfoSkill item = entry.GetComponent<listItem_HeroInfoSkill>();
			item.Setup(character, skill);
			entry.GetComponent<Button>().onClick.AddListener(() => ShowSkillInfo(skill));
			m_Items.Add(item);
			m_Skills[item] = skill;
		}
		m_TxtNextAwakening.text = next != null ? next.localizedDisplayName : string.Empty;
	}

	/// <summary>
	/// The entry of the skill the next awakening unlocks, else the first entry.
	/// </summary>
	public listItem_HeroInfoSkill GetLevelableSkillListItem()
	{
		foreach (listItem_HeroInfoSkill item in m_Items)
		{
			if (m_Character != null && m_Skills[item].awakenLevel > m_Character.awakenedLevel)
			{
				return item;
			}
		}
		return m_Items.Count > 0 ? m_Items[0] : null;
	}

	/// <summary>
	/// The tutorial shows that skill unlocked on this hero.
	/// </summary>
	public void TutorialUnlockSpecificSkill(string skillID)
	{
		foreach (listItem_HeroInfoSkill item in m_Items)
		{
			Skill skill = m_Skills[item];
			if (skill.id == skillID || skill.skillID == skillID)
			{
				m_Character.SetFakeAwakenedLevel(skill.awakenLevel);
				item.Setup(m_Character, skill);
			}
		}
	}

	private void ShowSkillInfo(Skill skill)
	{
		m_SkillInfoPopup.gameObject.SetActive(true);
		m_SkillInfoPopup.Setup(m_Character, skill);
	}

	public override void ChangeTopConfig()
	{
	}
}
