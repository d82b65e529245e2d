using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One reward of a goal (or of a dungeon floor): its icon, its "x3" count, and a tooltip naming
/// it. The panels are clones of a template that sits, inactive, in the list it fills.
/// </summary>
public class listItem_DailyQuestReward : MonoBehaviour
{
	[SerializeField]
	private SpriteSwapper m_Icon;
	[SerializeField]
	private Text m_CountText;
	[SerializeField]
	private TooltipButton m_Tooltip;

	/// <summary>
	/// spriteImageName: the icon's sprite; count: the count as shown; title and description: the
	/// tooltip's header and text (no description: the header alone); imageKey: the tooltip's image
	/// (none: the icon's sprite).
	/// </summary>
	public void Setup(string spriteImageName, string count, string title, string description = null, string imageKey = null)
	{
		m_Icon.SetSprite(spriteImageName);
		m_CountText.text = count;
		if (m_Tooltip != null)
		{
			m_Tooltip.SetCustomTooltipWithImage(title, description ?? string.Empty, imageKey ?? spriteImageName, count);
		}
	}
}
