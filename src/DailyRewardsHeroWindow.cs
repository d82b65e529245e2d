using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The village's window beside the daily rewards calendar: the hero that the calendar's summon key
/// can give, the calendar's progress (days claimed of the days shown) and, on the standard
/// calendar, the time until it resets. It sits outside the menus, so the menus show and hide it.
/// </summary>
public class DailyRewardsHeroWindow : MonoBehaviour
{
	public UIFollowRectTransform m_HeroWindow;
	public GameObject m_ResetPanel;
	public Text m_ResetTimeText;
	public Text m_ProgressText;
	public Image m_ProgressBar;
	public Text m_HeroNameText;

	/// <summary>
	/// Shows the hero in the window.
	/// </summary>
	public void LoadHero(GSCharacter hero)
	{
		m_HeroNameText.text = hero.localizedDisplayName;
	}
}
