using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The hero picker's team slots (windows), one a hero, and the lock shown on the fourth while the
/// player's level has not opened it (GSLevelUnlock "fourth slot").
/// </summary>
public class MapHeroWindows : MonoBehaviour
{
	public MapHeroPanel m_FirstWindow;
	public MapHeroPanel m_SecondWindow;
	public MapHeroPanel m_ThirdWindow;
	public MapHeroPanel m_FourthWindow;
	public GameObject m_FourthWindowLockIcon;
	public Text m_FourthWindowLockText;

	public MapHeroPanel[] GetWindows()
	{
		return new[] { m_FirstWindow, m_SecondWindow, m_ThirdWindow, m_FourthWindow };
	}
}
