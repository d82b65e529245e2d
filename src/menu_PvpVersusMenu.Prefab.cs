using System.Linq;
using UnityEngine;

/// <summary>
/// What menu_PvpVersusMenu's prefab holds that the game's code does not make (the prefab files are
/// not here), made when the menu is made: the team select's team slots and enemy panels
/// (SubMenu_PvpTeamSelect.MAX_UNITS MapHeroPanels each, TeamSlot_&lt;i&gt; and EnemyPanel_&lt;i&gt;),
/// the new-opponents button (its cost on it) in its frame and the empty-slot marks its ScaleBounce bounces (EmptySlot_&lt;i&gt;); the heroes' list entry is a
/// prefab asset (UI/ListItems/MapHeroPanel) rather than a part of the menu, and so is the hero card
/// that follows a drag.
/// </summary>
public partial class menu_PvpVersusMenu
{
	public override void Initialize()
	{
		base.Initialize();
		if (m_TeamSelect.m_UnitPanelPrefab.transform.parent != null)
		{
			Destroy(m_TeamSelect.m_UnitPanelPrefab.gameObject);
			m_TeamSelect.m_UnitPanelPrefab = Resources.Load<MapHeroPanel>("UI/ListItems/MapHeroPanel");
		}
		if (m_TeamSelect.m_DraggableUnitTile.transform.parent == m_TeamSelect.transform)
		{
			Destroy(m_TeamSelect.m_DraggableUnitTile.gameObject);
			m_TeamSelect.m_DraggableUnitTile = Child("m_DraggableUnitTile").AddComponent<SimpleCharacterPortrait>();
		}
		if (m_TeamSelect.m_SelectedPanels.Length == 0)
		{
			m_TeamSelect.m_SelectedPanels = Panels("TeamSlot_");
		}
		if (m_TeamSelect.m_EnemyPanels.Length == 0)
		{
			m_TeamSelect.m_EnemyPanels = Panels("EnemyPanel_");
		}
		// The new-opponents button, its cost on it, sits in its frame, which hides it in placement matches and tournaments.
		m_TeamSelect.m_NewEnemyButton.transform.SetParent(m_TeamSelect.m_NewEnemyButtonFrame.transform, false);
		m_TeamSelect.m_NewEnemyCost.transform.SetParent(m_TeamSelect.m_NewEnemyButton.transform, false);
		ScaleBounce bounce = m_TeamSelect.GetComponent<ScaleBounce>();
		if (bounce == null)
		{
			bounce = m_TeamSelect.gameObject.AddComponent<ScaleBounce>();
		}
		if (bounce.m_TargetTransforms.Length == 0)
		{
			bounce.m_TargetTransforms = Enumerable.Range(0, SubMenu_PvpTeamSelect.MAX_UNITS).Select(i => Child("EmptySlot_" + i).transform).ToArray();
		}
	}

	private MapHeroPanel[] Panels(string name)
	{
		return Enumerable.Range(0, SubMenu_PvpTeamSelect.MAX_UNITS).Select(i => Child(name + i).AddComponent<MapHeroPanel>()).ToArray();
	}

	private GameObject Child(string name)
	{
		// A slot the prefab file wires is there already.
		Transform wired = m_TeamSelect.transform.Find(name);
		if (wired != null)
		{
			return wired.gameObject;
		}
		GameObject child = new GameObject(name);
		child.AddComponent<RectTransform>();
		child.transform.SetParent(m_TeamSelect.transform, false);
		return child;
	}
}
