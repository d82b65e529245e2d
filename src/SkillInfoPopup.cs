using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A hero's skill shown in the hero menu, with the button that upgrades the hero's skills (its next
/// awakening, crafted from its awakening recipe). onHeroSkillLeveled tells the quests of each upgrade.
/// </summary>
public class SkillInfoPopup : MonoBehaviour
{
	public delegate void heroSkillLeveled(int count, Character character);

	public static event heroSkillLeveled onHeroSkillLeveled;

	public Text m_Title;
	public Text m_Description;
	public Button m_Button;

	/// <summary>
	/// Set once an upgrade has gone through (the tutorial waits on it).
	/// </summary>
	[NonSerialized]
	public bool tutSkillIsUpgraded;

	private Character m_Character;
	private Skill m_Skill;

	private void Awake()
	{
		m_Button.onClick.AddListener(Upgrade);
	}

	public void Setup(Character character, Skill skill)
	{
		m_Character = character;
		m_Skill = skill;
		tutSkillIsUpgraded = false;
		m_Title.text = skill != null ? skill.localizedDisplayName : string.Empty;
		m_Description.text = skill != null ? skill.localizedDescription : string.Empty;
		m_Button.interactable = TutorialCanAffordUpgrade();
	}

	/// <summary>
	/// Whether the player holds what the hero's next upgrade takes.
	/// </summary>
	public bool TutorialCanAffordUpgrade()
	{
		return m_Character != null && m_Character.canAwaken;
	}

	public void Upgrade()
	{
		if (!TutorialCanAffordUpgrade())
		{
			return;
		}
		Character character = m_Character;
		int craftingID = DB.AwakenDB.GetAwakeningCraftingID(character.classID, character.awakenedLevel + 1);
		m_Button.interactable = false;
		ServerManager.Instance.SendMSG_villageCraft(craftingID, "skillUpgrade", character.unitID, (response) =>
		{
			if (response == null || !response.success)
			{
				m_Button.interactable = TutorialCanAffordUpgrade();
				return;
			}
			character.ClearCache();
			tutSkillIsUpgraded = true;
			if (onHeroSkillLeveled != null)
			{
				onHeroSkillLeveled(1, character);
			}
			Setup(character, m_Skill);
		});
	}
}
