using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// What menu_PvpPlacementMatches' prefab holds that the game's code does not make (the prefab files
/// are not here): a checkmark for each placement match (PvpDB.s_PlacementMatchkeys), children
/// Checkmark_&lt;n&gt;.
/// </summary>
public partial class menu_PvpPlacementMatches
{
	private void Awake()
	{
		if (Checkmarks.Length > 0)
		{
			return;
		}
		Checkmarks = new Image[DB.PvpDB.s_PlacementMatchkeys.Length];
		for (int i = 0; i < Checkmarks.Length; i++)
		{
			GameObject checkmark = new GameObject("Checkmark_" + i);
			checkmark.transform.SetParent(transform, false);
			Checkmarks[i] = checkmark.AddComponent<Image>();
		}
	}
}
