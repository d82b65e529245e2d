using UnityEngine;

/// <summary>
/// What submenu_LevelUp's prefab holds that the game's code does not make (the prefab files are not
/// here): the panels that slide off to the left, the right and down while the level-up shows.
/// </summary>
public partial class submenu_LevelUp
{
	private void Awake()
	{
		if (toSlideLeft.Count == 0)
		{
			toSlideLeft.Add(Panel("SlideLeft"));
			toSlideRight.Add(Panel("SlideRight"));
			toSlideDown.Add(Panel("SlideDown"));
		}
	}

	private RectTransform Panel(string name)
	{
		GameObject panel = new GameObject(name, typeof(RectTransform));
		panel.transform.SetParent(transform, false);
		return (RectTransform)panel.transform;
	}
}
