/*
 * Shows one status icon whose tooltip sums up a group of effects, keyed on the first effect in the
 * group. Initialize stores the list before checking it, so GetStatusEffects returns whatever was
 * last passed. DMStatusBar compares that list with freshly grouped effects to decide whether to
 * keep the panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DMStatusPanel : MonoBehaviour
{
	#region Inspector public fields
	public SpriteSwapper m_SpriteSwapper;
	#endregion

	#region Inspector private fields
	[SerializeField] private TooltipButton m_TooltipButton;
	#endregion

	#region Private fields
	private List<Effect> m_StatusEffects;
	#endregion

	#region Public methods
	/// <summary>
	/// Pet effects show the caster's active pet, titan effects look up the titan of the team the
	/// effect applies to, and other groups use the first effect's type icon. On an empty group or
	/// an unknown titan it returns early and leaves the sprite and tooltip unchanged.
	/// </summary>
	public void Initialize(List<Effect> statusEffects)
	{
		m_StatusEffects = statusEffects;

		// This should never ever happen
		if (statusEffects == null || statusEffects.Count == 0)
		{
			Debug.LogError("No effects given");
			return;
		}

		Effect firstEffect = m_StatusEffects[0];

		// Pet special effect!
		if (firstEffect.isPetEffect)
		{
			Pet pet = firstEffect.caster.character.activePet;

			m_SpriteSwapper.SetSprite(pet.image);
			m_TooltipButton.SetCustomTooltipWithImage(pet.localizedName.ToUpper(), firstEffect.tooltipTitle + "\n" + firstEffect.tooltipDescription + "\n" + firstEffect.tooltipDurationText, pet.image);
		}
		// Guild Titan Skill
		else if (firstEffect.isTitanEffect)
		{
			GSGuildTitan guildTitan = null;

			if (firstEffect.applyTo.isHeroTeam)
			{
				// Get your titan id
				guildTitan = GSGuildTitan.ByID(BlitzHelper.currentUser.guild.guildInfo.guildTitanID);
			}
			else
			{
				// Get their titan id if they are a guild member
				guildTitan = GSGuildTitan.ByID(BattleInitData.opponentGuildTitanInfo.titanID);
			}

			if (guildTitan == null)
			{
				Debug.LogError("DMStatusPanel.Initialize: Cannot find guild titan with id \"" + BlitzHelper.currentUser.guild.guildInfo.guildTitanID + "\".");
				return;
			}

			m_SpriteSwapper.SetSprite(guildTitan.statusIcon);
			m_TooltipButton.SetCustomTooltipWithImage(
				guildTitan.localizedName.ToUpper(),
				firstEffect.sourceSkill.localizedDescription + "\n" + firstEffect.tooltipDurationText,
				guildTitan.statusIcon
			);
		}
		else
		{
			m_SpriteSwapper.SetSprite(firstEffect.effectType.iconImage);
			// When all effects share one duration text, it is written once at the end; otherwise
			// each description is followed by its own duration. E.g. descriptions A and B sharing
			// duration D give A, B, D on separate lines.
			bool isEffectDurationTextDifferent = m_StatusEffects.Any(x => x.tooltipDurationText != firstEffect.tooltipDurationText);

			string tooltipBody = string.Empty;
			foreach (Effect statusEffect in m_StatusEffects)
			{
				// A reference comparison: every entry other than the first effect instance starts
				// on a new line.
				if (statusEffect != firstEffect)
				{
					tooltipBody += "\n";
				}
				tooltipBody += statusEffect.tooltipDescription + (isEffectDurationTextDifferent ? "\n" + statusEffect.tooltipDurationText : string.Empty);
			}

			if (!isEffectDurationTextDifferent)
			{
				tooltipBody += "\n" + firstEffect.tooltipDurationText;
			}

			m_TooltipButton.SetCustomTooltipWithImage(
				firstEffect.tooltipTitle.ToUpper(),
				tooltipBody,
				firstEffect.effectType.iconImage
			);
		}
	}

	public List<Effect> GetStatusEffects()
	{
		return m_StatusEffects;
	}
	#endregion
}
