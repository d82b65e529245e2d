using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The reticles under the units (CharIndicator): the acting unit's turn marker, and while a skill is
/// being aimed, a marker on each unit it may target, the picked one shown selected.
/// </summary>
public class TurnIndicatorManager : MonoBehaviour
{
	private readonly Dictionary<BattleCharacter, CharIndicator> m_Indicators = new Dictionary<BattleCharacter, CharIndicator>();
	private CharIndicator m_TurnIndicator;
	private readonly List<CharIndicator> m_TargetIndicators = new List<CharIndicator>();

	public void showTurnIndicator(BattleCharacter character)
	{
		hideTurnIndicator();
		if (character == null)
		{
			return;
		}
		m_TurnIndicator = GetIndicator(character);
		m_TurnIndicator.gameObject.SetActive(true);
		bool flipped = character.battleChar != null && character.battleChar.wasCharFlipped();
		if (character.isHeroTeam)
		{
			m_TurnIndicator.ShowHeroTurn(flipped);
		}
		else
		{
			m_TurnIndicator.ShowEnemyTurn(flipped);
		}
	}

	public void hideTurnIndicator()
	{
		if (m_TurnIndicator != null)
		{
			m_TurnIndicator.gameObject.SetActive(false);
			m_TurnIndicator = null;
		}
	}

	/// <summary>
	/// Marks each of targets for a skill of activeCharacter; targeted shows selected (every target
	/// does for a skill that hits more than one).
	/// </summary>
	public void addTargetIndicators(List<BattleCharacter> targets, Character activeCharacter, BattleCharacter targeted, bool multiTarget)
	{
		hideTargetIndicators();
		if (targets == null)
		{
			return;
		}
		foreach (BattleCharacter target in targets)
		{
			if (target == null)
			{
				continue;
			}
			CharIndicator indicator = GetIndicator(target);
			indicator.gameObject.SetActive(true);
			bool flipped = target.battleChar != null && target.battleChar.wasCharFlipped();
			bool selected = multiTarget || target == targeted;
			if (target.isHeroTeam)
			{
				if (selected) indicator.ShowHeroSelected(flipped); else indicator.ShowHeroUnselected(flipped);
			}
			else
			{
				if (selected) indicator.ShowEnemySelected(flipped); else indicator.ShowEnemyUnselected(flipped);
			}
			m_TargetIndicators.Add(indicator);
		}
	}

	public void hideTargetIndicators()
	{
		foreach (CharIndicator indicator in m_TargetIndicators)
		{
			if (indicator != null && indicator != m_TurnIndicator)
			{
				indicator.gameObject.SetActive(false);
			}
		}
		m_TargetIndicators.Clear();
	}

	private CharIndicator GetIndicator(BattleCharacter character)
	{
		CharIndicator indicator;
		if (!m_Indicators.TryGetValue(character, out indicator) || indicator == null)
		{
			GameObject go = new GameObject("CharIndicator");
			go.transform.SetParent(character.transform, false);
			indicator = go.AddComponent<CharIndicator>();
			m_Indicators[character] = indicator;
		}
		return indicator;
	}
}
