using UnityEngine;

/// <summary>
/// What menu_EventTournament's prefab holds that the game's code does not make (the prefab files
/// are not here), made when the menu is made: the guild trophies' text stands in a panel of its own,
/// the one the menu hides while the player is unranked.
/// </summary>
public partial class menu_EventTournament
{
	public override void Initialize()
	{
		base.Initialize();
		if (m_GuildTrophies.transform.parent == transform)
		{
			GameObject panel = new GameObject("m_GuildTrophiesPanel", typeof(RectTransform));
			panel.transform.SetParent(transform, false);
			m_GuildTrophies.transform.SetParent(panel.transform, false);
		}
	}
}
