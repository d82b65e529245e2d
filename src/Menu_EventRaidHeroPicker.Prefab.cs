using System.Linq;
using UnityEngine;

/// <summary>
/// What Menu_EventRaidHeroPicker's prefab holds that the game's code does not make (the prefab files
/// are not here), made when the menu is made: the team slots (MAX_SELECTABLE_UNITS MapHeroPanels,
/// TeamSlot_&lt;i&gt;, a tap on one calling ButtonClearSlot(i)), the guild allies' panels (MAX_ALLY_UNITS,
/// AllyPanel_&lt;i&gt;), the enemies' panels (EnemyPanel_&lt;i&gt;, one a fighter of a wave) and the empty-slot marks its ScaleBounce
/// bounces (EmptySlot_&lt;i&gt;); the heroes' list entry is a prefab asset (UI/ListItems/MapHeroPanel),
/// as menu_PvpVersusMenu's is, and so is the hero card that follows a drag.
/// </summary>
public partial class Menu_EventRaidHeroPicker
{
	private const int ENEMY_PANELS = 4;

	public override void Initialize()
	{
		base.Initialize();
		if (m_UnitPanelPrefab.transform.parent != null)
		{
			Destroy(m_UnitPanelPrefab.gameObject);
			m_UnitPanelPrefab = Resources.Load<MapHeroPanel>("UI/ListItems/MapHeroPanel");
		}
		if (m_DraggableUnitTile.transform.parent == transform)
		{
			Destroy(m_DraggableUnitTile.gameObject);
			m_DraggableUnitTile = Child("m_DraggableUnitTile").AddComponent<SimpleCharacterPortrait>();
		}
		if (m_SelectedPanels.Length == 0)
		{
			m_SelectedPanels = Panels("TeamSlot_", MAX_SELECTABLE_UNITS);
			for (int i = 0; i < MAX_SELECTABLE_UNITS; i++)
			{
				PrefabContent.Apply(gameObject, "wire TeamSlot_" + i + " Button.onClick Menu_EventRaidHeroPicker.ButtonClearSlot " + i);
			}
		}
		if (m_AllyPanels.Length == 0)
		{
			m_AllyPanels = Panels("AllyPanel_", MAX_ALLY_UNITS);
		}
		if (m_EnemyPanels.Length == 0)
		{
			m_EnemyPanels = Panels("EnemyPanel_", ENEMY_PANELS);
		}
		ScaleBounce bounce = GetComponent<ScaleBounce>();
		if (bounce.m_TargetTransforms.Length == 0)
		{
			bounce.m_TargetTransforms = Enumerable.Range(0, MAX_SELECTABLE_UNITS).Select(i => Child("EmptySlot_" + i).transform).ToArray();
		}
	}

	private MapHeroPanel[] Panels(string name, int count)
	{
		return Enumerable.Range(0, count).Select(i => Child(name + i).AddComponent<MapHeroPanel>()).ToArray();
	}

	private GameObject Child(string name)
	{
		GameObject child = new GameObject(name);
		child.AddComponent<RectTransform>();
		child.transform.SetParent(transform, false);
		return child;
	}
}
