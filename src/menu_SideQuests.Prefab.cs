using UnityEngine;

/// <summary>
/// What menu_SideQuests' prefab holds that the game's code does not make (the prefab files are not
/// here), made when the menu is made: the quest frame and quest list item prefabs, templates under
/// an inactive holder, each with its six hero panels (slotHero, slotData); the team select's six
/// team slots (m_PlayerUnits) and the hero panel its list is made of; the frame's buttons wired, each
/// under the state panel that shows it (pick: empty, speed-up: in progress, failed, chest: ready); the
/// in-progress panel starts hidden, as SetState zoops it in (which flips it).
/// </summary>
public partial class menu_SideQuests
{
	private static readonly int HERO_PANELS = 6;

	public override void Initialize()
	{
		base.Initialize();
		GameObject templates = new GameObject("Templates");
		templates.SetActive(false);
		templates.transform.SetParent(transform, false);

		SideQuestFrame frame = new GameObject("SideQuestFrame").AddComponent<SideQuestFrame>();
		frame.transform.SetParent(templates.transform, false);
		frame.slotHero = HeroPanels(frame.transform);
		PrefabContent.Apply(frame.gameObject, "inactive inProgress\nunder pickQuestButton empty\nunder speedUpButton inProgress\nunder failedButton failed\nunder openChestButton ready\n"
			+ "wire empty/pickQuestButton Button.onClick SideQuestFrame.PickQuestClicked\nwire inProgress/speedUpButton Button.onClick SideQuestFrame.SpeedUpClicked\n"
			+ "wire failed/failedButton Button.onClick SideQuestFrame.FailedClicked\nwire ready/openChestButton Button.onClick SideQuestFrame.OpenChestClicked");
		questFramePrefab = frame.gameObject;

		SideQuestListItem listItem = new GameObject("SideQuestListItem").AddComponent<SideQuestListItem>();
		listItem.transform.SetParent(templates.transform, false);
		listItem.slotData = HeroPanels(listItem.transform);
		QuestListItemPrefab = listItem.gameObject;

		submenu_sideQuestTeamSelect teamSelect = teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();
		if (teamSelect.m_PlayerUnits.Length == 0)
		{
			teamSelect.m_PlayerUnits = HeroPanels(teamSelect.transform);
		}
		teamSelect.m_UnitPanelPrefab = HeroPanel(templates.transform, "HeroPanel");
		teamSelectGO.SetActive(false);
	}

	private static MapHeroPanel[] HeroPanels(Transform parent)
	{
		MapHeroPanel[] panels = new MapHeroPanel[HERO_PANELS];
		for (int i = 0; i < panels.Length; i++)
		{
			panels[i] = HeroPanel(parent, "HeroPanel" + i);
		}
		return panels;
	}

	private static MapHeroPanel HeroPanel(Transform parent, string name)
	{
		GameObject panel = new GameObject(name);
		panel.transform.SetParent(parent, false);
		return panel.AddComponent<MapHeroPanel>();
	}
}
