using UnityEngine;

/// <summary>
/// What menu_SideQuests' prefab holds that the game's code does not make (the prefab files are not
/// here), made when the menu is made: the quest frame and quest list item prefabs, templates under
/// an inactive holder, each with its six hero panels (slotHero, slotData); the team select's six
/// team slots (m_PlayerUnits, UI objects in a row, where a dragged hero drops, each wired to clear its slot) and the hero panel its list
/// is made of; the frame's buttons wired, each under the state panel that shows it (pick: empty, speed-up
/// and the reward chest's info: in progress, failed, chest: ready); the in-progress panel starts hidden, as
/// SetState zoops it in; the list item's reward chest wired, and the tooltip of its greyed button (no free heroes meet the
/// quest's requirements).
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
			+ "wire failed/failedButton Button.onClick SideQuestFrame.FailedClicked\nwire ready/openChestButton Button.onClick SideQuestFrame.OpenChestClicked\n"
			+ "under rewardChestButton inProgress\nwire inProgress/rewardChestButton Button.onClick SideQuestFrame.RewardChestClicked\n"
			+ "under questTitleText inProgress\nunder speedUpCostText inProgress\nunder timeLeftText inProgress\nunder levelUnlockText locked");
		foreach (MapHeroPanel panel in frame.slotHero)
		{
			panel.transform.SetParent(frame.inProgress.transform, false);
		}
		questFramePrefab = frame.gameObject;

		SideQuestListItem listItem = new GameObject("SideQuestListItem").AddComponent<SideQuestListItem>();
		listItem.transform.SetParent(templates.transform, false);
		listItem.slotData = HeroPanels(listItem.transform);
		PrefabContent.Apply(listItem.gameObject, "wire rewardChestButton Button.onClick SideQuestListItem.RewardChestClicked\nset buttonGO TooltipButton.m_TooltipID SideQuestNoHeroes");
		QuestListItemPrefab = listItem.gameObject;

		submenu_sideQuestTeamSelect teamSelect = teamSelectGO.GetComponent<submenu_sideQuestTeamSelect>();
		if (teamSelect.m_PlayerUnits.Length == 0)
		{
			teamSelect.m_PlayerUnits = HeroPanels(teamSelect.transform);
			for (int i = 0; i < HERO_PANELS; i++)
			{
				((RectTransform)teamSelect.m_PlayerUnits[i].transform).anchoredPosition = new Vector2(120f * i, 0f);
				PrefabContent.Apply(teamSelect.gameObject, "wire HeroPanel" + i + " Button.onClick submenu_sideQuestTeamSelect.ButtonClearSlot " + i);
			}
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
		GameObject panel = new GameObject(name, typeof(RectTransform));
		panel.transform.SetParent(parent, false);
		MapHeroPanel heroPanel = panel.AddComponent<MapHeroPanel>();
		// The power's text stands in a box of its own, which a slot hides while empty; the marks start hidden.
		PrefabContent.Apply(panel, "nest m_HeroPower\ninactive m_Selected\ninactive m_Dragging\ninactive m_SideQuestAway");
		return heroPanel;
	}
}
