using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DMStatusBar : MonoBehaviour
{
	#region Static public fields
	public static bool s_FilterStatusEffects = true;
	/// <summary>
	/// Only these types, plus pet effects, are shown while filtering is on. Titan effects are
	/// always hidden in that case.
	/// </summary>
	private static readonly List<EffectType> SHOWN_EFFECTS = new List<EffectType>() { EffectType.Buff, EffectType.Debuff, EffectType.Rage };
	/// <summary>
	/// Effects of these types that share an effectType are merged into one panel. All other effects
	/// get a panel each.
	/// </summary>
	private static readonly List<EffectType> COMBINED_EFFECTS = new List<EffectType>() { EffectType.Buff, EffectType.Debuff, EffectType.Resistance, EffectType.Shield };
	#endregion

	#region Inspector private fields
	[SerializeField] private DMStatusPanel m_StatusPanelPrefab;
	[SerializeField] private Transform m_StatusPanelParent;
	[SerializeField] private bool m_DontFilter;
	#endregion

	#region Private fields
	private BattleCharacter m_BattleCharacter;
	private List<DMStatusPanel> m_ActiveStatusPanels = new List<DMStatusPanel>(10);

	private bool m_FilteringStatusEffects = true;
	#endregion

	#region Public methods
	public void SetBattleCharacter(BattleCharacter battleCharacter)
	{
		ClearStatusEffects();
		gameObject.SetActive(true);

		m_BattleCharacter = battleCharacter;

		UpdateStatusEffects();
	}

	public void ClearBattleCharacter()
	{
		ClearStatusEffects();
		gameObject.SetActive(false);

		m_BattleCharacter = null;
	}

	public void DisplayPotentialCleanse(List<Effect> potentiallyRemovedEffects)
	{
		foreach (DMStatusPanel statusPanel in m_ActiveStatusPanels)
		{
			List<Effect> effects = statusPanel.GetStatusEffects();
			statusPanel.m_SpriteSwapper.myImg.color = Color.white;

			// Red marks a panel where none of its effects can be cleansed. Green overrides red
			// when the cleanse would remove any of them.
			if (!effects.Any(x => x.isCleansable))
			{
				statusPanel.m_SpriteSwapper.myImg.color = Color.red;
			}

			if (effects.Any(x => potentiallyRemovedEffects.Contains(x)))
			{
				statusPanel.m_SpriteSwapper.myImg.color = Color.green;
			}
		}
	}

	public void ClearPotentialCleanse()
	{
		foreach (DMStatusPanel statusPanel in m_ActiveStatusPanels)
		{
			statusPanel.m_SpriteSwapper.myImg.color = Color.white;
		}
	}
	#endregion

	#region Private methods
	private void ClearStatusEffects()
	{
		foreach (DMStatusPanel statusPanel in m_ActiveStatusPanels)
		{
			Destroy(statusPanel.gameObject);
		}

		m_ActiveStatusPanels.Clear();
	}

	private List<Effect> FilterStatusEffects(List<Effect> activeStatusEffects)
	{
		List<Effect> filteredStatusEffects = new List<Effect>(activeStatusEffects.Count);

		for (int i = 0; i < activeStatusEffects.Count; i++)
		{
			// Not a visible status effect, continue filtering
			if (!activeStatusEffects[i].isVisible)
			{
				continue;
			}

			bool showFiltered = !m_DontFilter && m_FilteringStatusEffects;
			bool shownType = (SHOWN_EFFECTS.Contains(activeStatusEffects[i].type) || activeStatusEffects[i].isPetEffect) && !activeStatusEffects[i].isTitanEffect;

			// Effect type isn't viable for visible, skip
			if (showFiltered && !shownType)
			{
				continue;
			}

			// Passed! Add to the displayed status effects
			filteredStatusEffects.Add(activeStatusEffects[i]);
		}

		return filteredStatusEffects;
	}

	/// <summary>
	/// Groups are built in effect order. The titan group is then inserted at the front, and the pet
	/// group in front of that.
	/// </summary>
	private List<List<Effect>> GroupStatusEffects(List<Effect> activeStatusEffects)
	{
		List<List<Effect>> groupedStatusEffects = new List<List<Effect>>(20);
		List<Effect> petSpecialEffects = new List<Effect>(5);
		List<Effect> titanEffects = new List<Effect>(5);

		for (int i = 0; i < activeStatusEffects.Count; i++)
		{
			// Pets go in their own group
			if (activeStatusEffects[i].isPetEffect)
			{
				petSpecialEffects.Add(activeStatusEffects[i]);
				continue;
			}

			// Titans go in their own group
			if (activeStatusEffects[i].isTitanEffect)
			{
				titanEffects.Add(activeStatusEffects[i]);
				continue;
			}

			// Condensing is alright
			if (COMBINED_EFFECTS.Contains(activeStatusEffects[i].type))
			{
				bool hasEffectType = false;

				for (int j = 0; j < groupedStatusEffects.Count; j++)
				{
					// Found the matching effect type, add it to the list
					if (activeStatusEffects[i].effectType == groupedStatusEffects[j][0].effectType)
					{
						hasEffectType = true;
						groupedStatusEffects[j].Add(activeStatusEffects[i]);
					}
				}

				// No matching effect type, start a new group for this
				if (!hasEffectType)
				{
					groupedStatusEffects.Add(new List<Effect>(5) { activeStatusEffects[i] });
				}
			}
			// List it separately
			else
			{
				groupedStatusEffects.Add(new List<Effect>(5) { activeStatusEffects[i] });
			}
		}

		// Put titan first, pet second but before all the other presented effects
		if (titanEffects.Count > 0)
		{
			groupedStatusEffects.Insert(0, titanEffects);
		}

		if (petSpecialEffects.Count > 0)
		{
			groupedStatusEffects.Insert(0, petSpecialEffects);
		}

		return groupedStatusEffects;
	}

	private void UpdateStatusEffects()
	{
		if (m_BattleCharacter == null)
		{
			Debug.LogError("DMStatusBar.UpdateStatusEffects: Trying to update status effects on a null battle character.");
			return;
		}

		if (m_BattleCharacter.character == null)
		{
			Debug.LogError("DMStatusBar.UpdateStatusEffects: Null character on battle character " + m_BattleCharacter.name + ".", m_BattleCharacter);
			return;
		}

		List<Effect> filteredStatusEffects = FilterStatusEffects(m_BattleCharacter.character.GetAllEffects(true));
		List<List<Effect>> groupedStatusEffects = GroupStatusEffects(filteredStatusEffects);

		// Update the existing status effect panels
		for (int i = 0; i < m_ActiveStatusPanels.Count; i++)
		{
			DMStatusPanel statusPanel = m_ActiveStatusPanels[i];
			List<Effect> statusEffects = statusPanel.GetStatusEffects();
			List<Effect> matchingGroup = groupedStatusEffects.FirstOrDefault(x => x.SequenceEqual(statusEffects));

			// If the groups no longer contain these effects, remove the panel
			if (matchingGroup == null)
			{
				if (gameObject.activeInHierarchy)
				{
					// The panel is destroyed only after its exit animation finishes. Inactive bars
					// cannot run that animation, so there it is destroyed at once.
					ZoopAnimation.StartZoop(statusPanel.gameObject, false, delegate { Destroy(statusPanel.gameObject); });
				}
				else
				{
					Destroy(statusPanel.gameObject);
				}
				m_ActiveStatusPanels.RemoveAt(i);
				// Steps back so the element shifted into this index is not skipped.
				i--;
			}
			// If we find the group, refresh the panel from it and remove it
			else
			{
				statusPanel.Initialize(matchingGroup);
				groupedStatusEffects.Remove(matchingGroup);
			}
		}

		// Add the rest
		foreach (List<Effect> statusEffects in groupedStatusEffects)
		{
			DMStatusPanel statusPanel = Instantiate(m_StatusPanelPrefab);
			m_ActiveStatusPanels.Add(statusPanel);

			// Setup status effect behaviour
			statusPanel.Initialize(statusEffects);

			// Set up parent UI layout and transform
			statusPanel.transform.SetParent(m_StatusPanelParent, false);

			// Gotta make the pet icon slide in when they are summoned.
			if (gameObject.activeInHierarchy)
			{
				statusPanel.gameObject.SetActive(false);
				ZoopAnimation.StartZoop(statusPanel.gameObject, true, null);
			}
			//if the bar is inactive, we can put the status panel active immediately because it will not be displayed anyway.
			// This is needed because when you swap out the pet, it would go inactive before animating out
			else
			{
				statusPanel.gameObject.SetActive(true);
			}
		}

		if (m_StatusPanelParent != null)
		{
			// This assumes the parent has a UILayout whenever it is assigned, and runs after all
			// panels are added.
			m_StatusPanelParent.GetComponent<Core.UI.UILayout>().ApplyLayout();
		}
	}
	#endregion

	#region Unity methods
	private void OnEnable()
	{
		if (m_BattleCharacter != null)
		{
			UpdateStatusEffects();
		}
	}

	private void Update()
	{
		if (m_BattleCharacter == null)
		{
			return;
		}

		// A global filter toggle forces a rebuild on every bar the next frame.
		if (m_FilteringStatusEffects != s_FilterStatusEffects)
		{
			m_FilteringStatusEffects = s_FilterStatusEffects;
			UpdateStatusEffects();
		}

		if (m_BattleCharacter.IsValueUpdateRequired())
		{
			UpdateStatusEffects();
		}
	}
	#endregion
}
