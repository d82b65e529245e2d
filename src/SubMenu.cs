using UnityEngine;

/// <summary>
/// A menu that a parent menu shows and hides itself (rather than VillageManager.OpenMenu): while
/// active it stands on the village's menu stack, so its ChangeTopConfig sets the top bar, and
/// closing it only hides it again.
/// </summary>
public class SubMenu : GameMenu, IGameMenu
{
	public override void CloseMenu()
	{
		ZoopAnimation.StartZoop(gameObject, false, OnMenuClose);
	}

	public virtual void ChangeTopConfig()
	{
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.RegisterMenuToStack(this);
		}
	}

	protected override void OnDisable()
	{
		if (VillageManager.Instance != null)
		{
			VillageManager.Instance.DeregisterMenuToStack(this);
		}
		base.OnDisable();
	}
}
