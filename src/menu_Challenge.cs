/*
 * A challenge menu holding world and personal progress bars and texts, whose Setup only hides the
 * small loading indicator.
 */
using UnityEngine;

public class menu_Challenge : GameMenu
{
	public RectTransform worldProgressBar;
	public UnityEngine.UI.Text worldProgress;
	public UnityEngine.UI.Text worldPercent;

	public RectTransform personalProgressBar;
	public UnityEngine.UI.Text personalProgress;
	public UnityEngine.UI.Text personalPercent;

	public void Setup()
	{
		Singleton<LoadingManager>.Instance.HideSmallLoad(null);
	}
}
