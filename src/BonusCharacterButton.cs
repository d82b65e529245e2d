using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One button of an event menu's character rules (EventMenu): the hero or the trait that the rule
/// rewards, the bonus it gives, and a tooltip holding the event's whole rule text.
/// </summary>
public class BonusCharacterButton : MonoBehaviour
{
	[SerializeField]
	private SimpleCharacterPortrait m_Portrait;
	[SerializeField]
	private Text m_BonusText;
	[SerializeField]
	private TooltipButton m_TooltipButton;

	/// <summary>
	/// A HasHero rule shows the hero's portrait; the other rules show their bonus text only.
	/// </summary>
	public void Setup(GSEventPointRules rule, string tooltipHeader, string tooltipText)
	{
		GSCharacter hero = rule.Rule == GSEventPointRules.RuleType.HasHero ? GSCharacter.ByClassID(rule.IntVariable) : null;
		m_Portrait.gameObject.SetActive(hero != null);
		if (hero != null)
		{
			m_Portrait.InitializeStaticCharacter(hero, string.Empty);
		}
		m_BonusText.text = rule.GetBonusText();
		m_TooltipButton.SetCustomTooltip(tooltipHeader, tooltipText);
	}

	/// <summary>
	/// One button for all the brawl tier rules: the tooltip lists each tier's bonus.
	/// </summary>
	public void SetupAsBrawlTier(List<GSEventPointRules> rules)
	{
		m_Portrait.gameObject.SetActive(false);
		System.Text.StringBuilder tiers = new System.Text.StringBuilder();
		for (int i = 0; i < rules.Count; i++)
		{
			if (i > 0)
			{
				tiers.Append('\n');
			}
			tiers.Append(LocUtil.Localize("TXT_UI_EventBrawlTierBonus", rules[i].IntVariable, rules[i].Value * 100f));
		}
		m_BonusText.text = LocUtil.Localize("TXT_UI_EventBrawlTier");
		m_TooltipButton.SetCustomTooltip(LocUtil.Localize("TXT_UI_EventBrawlTier"), tiers.ToString());
	}
}
