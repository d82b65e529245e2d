using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A skill description with its contextual tooltips: the tooltips (GSContextualTooltip) of the
/// skill's effects, found by effect ID, which the description can open one at a time or all at once
/// within m_ParentRect.
/// </summary>
public class ContextualTooltip : MonoBehaviour
{
	[System.NonSerialized]
	public RectTransform m_ParentRect;

	[SerializeField]
	private Text m_TxtTooltips;

	private readonly List<string> m_TooltipIDs = new List<string>();

	public void Setup(GSSkill skill)
	{
		m_TooltipIDs.Clear();
		if (skill != null)
		{
			foreach (string effect in new[] { skill.effect1, skill.effect2, skill.effect3 })
			{
				GSContextualTooltip tooltip = GSContextualTooltip.GetContextualTooltipByID(effect);
				if (tooltip != null && !m_TooltipIDs.Contains(tooltip.tooltipID))
				{
					m_TooltipIDs.Add(tooltip.tooltipID);
				}
			}
		}
		m_TxtTooltips.gameObject.SetActive(false);
	}

	/// <summary>
	/// The tooltip IDs of the skill's effects.
	/// </summary>
	public List<string> GetTooltipIDs()
	{
		return new List<string>(m_TooltipIDs);
	}

	/// <summary>
	/// Shows every tooltip of the skill together.
	/// </summary>
	public void DisplayTooltipsSimultaneously()
	{
		m_TxtTooltips.text = string.Join("\n", m_TooltipIDs.Select(id => GSStaticData<GSTooltip>.ByID(id)).Where(t => t != null).Select(t => t.localizedHeaderText + ": " + t.localizedInfoText));
		m_TxtTooltips.gameObject.SetActive(m_TooltipIDs.Count > 0);
	}
}
