/*
 * Chooses and performs one skill for a computer-controlled battle character each time startCPUTurn
 * is called, ending in at most one BattleManager.UseSkill call or a logged error. One tutorial
 * battle first tries to aim at a fixed character; characters flagged to use skills in sequence
 * then rotate through their skill list, with sequenceIndex kept between turns. Other characters
 * roll against a smart-decision chance taken from overrides or GSProperties settings: a failed
 * roll takes the first usable skill on a random target, a passed roll scores every usable skill
 * and target pair and uses the best. A score is a cooldown penalty plus per-character scores built
 * from the effects a skill would spawn, with all tuning weights read from GSProperties.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Core;

using Random = UnityEngine.Random;

public class CPUController
{
	/// <summary>
	/// The character this controller acts for; its activeSkills are read and its selectedSkill is
	/// written on every turn.
	/// </summary>
	private BattleCharacter m_Character;
	/// <summary>
	/// Position in activeSkills where the next sequential search starts; it persists between turns,
	/// so sequence-mode characters rotate through their skills.
	/// </summary>
	private int sequenceIndex = 0;

	public CPUController(BattleCharacter c)
	{
		m_Character = c;
	}

	public void startCPUTurn()
	{
		// With no skills there is nothing to choose, so the turn ends without any skill being
		// used.
		if (m_Character.activeSkills.Count <= 0)
		{
			Debug.LogWarning(m_Character.character.id + ": CPUController.startCPUTurn: " + m_Character.character.id + " has no skills.");
			return;
		}
		// Cleared first so that a skill chosen on an earlier turn does not carry into this one.
		m_Character.selectedSkill = null;
		// Tutorial case: if a usable skill can reach the character whose id is checked below, it
		// is used on that character; otherwise the normal choice below runs.
		if (BattleInitData.GetBattleID() == 106 &&
			IntroTutorialManager.isTutorial && BattleManager.Instance().currentWave == 0)
		{
			// ChooseAndSetSelectedSkill also leaves selectedSkill set to the skill it found, which
			// the UseSkill call below relies on.
			List<SkillTargetManager.SkillTarget> possibleTargets2 = ChooseAndSetSelectedSkill();
			if (possibleTargets2 != null)
			{
				foreach (SkillTargetManager.SkillTarget target in possibleTargets2)
				{
					if (Str.Equals(target.GetCharacter().character.id, "Natalia"))
					{
						BattleManager.Instance().UseSkill(m_Character, target.GetCharacter(), m_Character.selectedSkill);
						return;
					}
				}
			}
		}
		if (m_Character.character.useSkillsInSequence)
		{
			// The search wraps around the list and stops once it is back where it started, so each
			// skill is tried at most once per turn.
			int startingIndex = sequenceIndex;
			List<SkillTargetManager.SkillTarget> possibleTargets = null;
			m_Character.selectedSkill = null;
			// Example with three skills and sequenceIndex 1: skill 1 is unusable and the index
			// moves to 2; skill 2 is usable and selected, the index moves to 0, and the next turn
			// starts its search at skill 0.
			while(m_Character.selectedSkill == null) {
				Skill possibleSkill = m_Character.activeSkills[sequenceIndex];
				// possibleTargets is overwritten on every attempt, but the loop ends right after a
				// skill is selected, so it holds that skill's targets when used below.
				if (IsSkillUsable(possibleSkill, out possibleTargets))
				{
					m_Character.selectedSkill = possibleSkill;
				}
				sequenceIndex = (sequenceIndex + 1) % m_Character.activeSkills.Count;
				if (sequenceIndex == startingIndex) {
					break;
				}
			}
			if (m_Character.selectedSkill == null) {
				Debug.LogError(m_Character.character.id + "'s CPUController: No usable skill found.");
				return;
			}
			// The target is drawn uniformly at random from the selected skill's targets.
			BattleManager.Instance().UseSkill(m_Character, possibleTargets[UnityEngine.Random.Range(0, possibleTargets.Count)].GetCharacter(), m_Character.selectedSkill);
		}
		else
		{
			// Stays 1 when fullAIOverride is set, which makes every decision smart.
			float smartDecisionChance = 1f;
			if (!BattleInitData.fullAIOverride)
			{
				float aiOverride = m_Character.character.aiOverride;
				// A per-character override only counts inside 0 to 1; any other value falls back
				// to the setting for the character's side and battle type.
				if (aiOverride >= 0f && aiOverride <= 1f)
				{
					smartDecisionChance = aiOverride;
				}
				else if (m_Character.isHeroTeam)
				{
					smartDecisionChance = GSProperties.ByIdAsFloat("ai smart decision chance player autoplay");
				}
				else if (BattleInitData.pvpID != 0)
				{
					// Which of the two PvP settings applies depends on whether the current user
					// has key 13.
					if (BlitzHelper.currentUser != null && !BlitzHelper.currentUser.HasKey(13))
					{
						smartDecisionChance = GSProperties.ByIdAsFloat("ai smart decision chance pvp tutorial");
					}
					else
					{
						smartDecisionChance = GSProperties.ByIdAsFloat("ai smart decision chance pvp");
					}
				}
				else
				{
					int difficulty = 0;
					// Battle ids missing from the battle database fall back to difficulty 0.
					if (DB.BattleDB.GetAllBattles().ContainsKey(BattleInitData.GetBattleID()))
					{
						difficulty = DB.BattleDB.GetAllBattles()[BattleInitData.GetBattleID()].difficulty;
					}
					// Only difficulties 0, 1 and 2 have a name here to build the settings key
					// from.
					string difficultyString = new Dictionary<int, string>()
					{
						{ 0, "normal" },
						{ 1, "hard" },
						{ 2, "eclipse" }
					}[difficulty];
					smartDecisionChance = GSProperties.ByIdAsFloat("ai smart decision chance " + difficultyString);
				}
			}

			// Random.value lies in 0 to 1 inclusive, so a chance of 1 gives a smart decision every
			// turn and 0.3 gives one on roughly 30% of turns.
			bool isSmartDecision = Random.value <= smartDecisionChance;
			// Non-smart turn: the first usable skill in list order is used on a random target from
			// its targets, without any scoring.
			if (!isSmartDecision)
			{
				// Stupid decision
				foreach (Skill skill in m_Character.activeSkills)
				{
					List<SkillTargetManager.SkillTarget> possibleTargets2 = null;
					if (IsSkillUsable(skill, out possibleTargets2))
					{
						m_Character.selectedSkill = skill;
						BattleCharacter target = possibleTargets2[Random.Range(0, possibleTargets2.Count)].GetCharacter();
						Debug.Log("AI " + m_Character.character.id + " - stupidly using " + skill.id + " on " + target.character.id);
						BattleManager.Instance().UseSkill(m_Character, target, m_Character.selectedSkill);
						return;
					}
				}
				// Reached only when no active skill is usable.
				Debug.LogError(m_Character.character.id + "'s CPUController: No usable skill found.");
			}
			else
			{
				// Smart decision
				Skill bestSkill = null;
				// Starting at float.MinValue lets the first scored pair win; an equal later score
				// does not replace the pair found first.
				float bestScore = float.MinValue;
				BattleCharacter bestTarget = null;
				foreach (Skill skill in m_Character.activeSkills)
				{
					List<SkillTargetManager.SkillTarget> allPossibleTargets = null;
					if (!IsSkillUsable(skill, out allPossibleTargets))
					{
						continue;
					}
					List<BattleCharacter> possibleTargets = new List<BattleCharacter>(allPossibleTargets.Select(x => x.GetCharacter()));
					foreach (BattleCharacter target in possibleTargets)
					{
						// Each target is scored together with every character the skill would hit
						// when aimed at it.
						float score = GetScoreAllTargets(skill, target);
						if (score > bestScore)
						{
							bestScore = score;
							bestSkill = skill;
							bestTarget = target;
						}
					}
				}
				if (bestSkill == null || bestTarget == null)
				{
					Debug.LogError(m_Character.character.id + "'s CPUController: No usable skill found.");
					return;
				}
				m_Character.selectedSkill = bestSkill;
				Debug.Log("AI " + m_Character.character.id + " - using " + bestSkill.id + " on " + bestTarget.character.id + ". Score: " + bestScore);
				BattleManager.Instance().UseSkill(m_Character, bestTarget, m_Character.selectedSkill);
				return;
			}
		}
	}

	/// <summary>
	/// Scores a skill aimed at one target as the sum of GetScoreOneTarget over the characters
	/// SkillManager.GetSkillHitTargets returns, plus a negative cooldown penalty; a null skill or
	/// target scores 0.
	/// </summary>
	private float GetScoreAllTargets(Skill skill, BattleCharacter target)
	{
		if (skill == null || target == null)
		{
			return 0;
		}
		float cooldownPenalty = 0;
		float cooldownPenaltyWeight = GSProperties.ByIdAsFloat("ai cooldown score weight");
		float cooldownPenaltyMax = 7;
		// Longer cooldowns lower the score linearly: with weight 2, a cooldown of 3.5 subtracts
		// 3.5 / 7 * 2 = 1.
		cooldownPenalty -= skill.cooldown / cooldownPenaltyMax * cooldownPenaltyWeight;

		List<BattleCharacter> hitTargets = SkillManager.GetSkillHitTargets(skill, m_Character, target);
		float skillScore = hitTargets.Sum(x => GetScoreOneTarget(skill, x));
		return skillScore + cooldownPenalty;
	}

	/// <summary>
	/// Scores one character by simulating the effects the skill spawns on it and adding heal,
	/// damage, buff, debuff, control and charge-up parts; helping the own team and hurting the
	/// other side add, the reverse subtracts.
	/// </summary>
	private float GetScoreOneTarget(Skill skill, BattleCharacter target)
	{
		List<Effect> effects = skill.SpawnEffects(m_Character, target);
		float damageScore = 0;
		float damageWeight = GSProperties.ByIdAsFloat("ai damage score weight");
		float killShotBonus = GSProperties.ByIdAsFloat("ai kill shot damage score bonus");

		float healScore = 0;
		float healWeight = GSProperties.ByIdAsFloat("ai heal score weight");
		float overhealPenaltyMax = GSProperties.ByIdAsFloat("ai overheal max detriment");
		float lowHealthHealWeightMax = GSProperties.ByIdAsFloat("ai low health heal score max bonus");

		float buffScore = 0;
		float buffWeight = GSProperties.ByIdAsFloat("ai buff score weight");
		float debuffScore = 0;
		float debuffWeight = GSProperties.ByIdAsFloat("ai debuff score weight");
		float controlScore = 0;
		float controlWeight = GSProperties.ByIdAsFloat("ai control score weight");

		float chargeupScore = 0;
		float chargeupWeight = GSProperties.ByIdAsFloat("ai charge up score weight");

		bool isKillShot = false;

		// Health left after earlier effects in this list, keyed by unitID, so several effects on
		// one character build on each other instead of each starting from current hp.
		Dictionary<int, float> projectedHealths = new Dictionary<int, float>();
		foreach (Effect effect in effects)
		{
			BattleCharacter effectTarget = effect.applyTo;
			int key = effectTarget.character.unitID;
			float currentHealth = projectedHealths.ContainsKey(key)
				? projectedHealths[key] : effectTarget.character.hp;
			float effectHeal = effect.healPreviewWithoutSequence;
			// Heal and damage each count as at least 1, so an effect with neither leaves health
			// unchanged. Example: hp 50 of 100, heal 0, damage 30 gives 50 + 1 - 30 = 21; damage
			// 60 gives -9, clamped to 0, a kill shot.
			float possibleHealth = currentHealth + Mathf.Max(1, effectHeal) - Mathf.Max(1, effect.damagePreviewWithoutSequence);
			float overheal = Mathf.Max(0, possibleHealth - effectTarget.character.maxHP);
			// Share of the heal lost above maxHP. Example: hp 90 of 100, heal 40, no damage gives
			// 129, overheal 29, ratio 0.725.
			float overhealRatio = effectHeal != 0 ? overheal / effectHeal : 0;
			float projectedHealth = Mathf.Clamp(possibleHealth, 0, effectTarget.character.maxHP);
			projectedHealths[key] = projectedHealth;
			bool isSameTeam = effectTarget.isHeroTeam == m_Character.isHeroTeam;

			float healthChange = projectedHealth - currentHealth;
			float currentScaled = currentHealth / effectTarget.character.maxHP;
			float projectedHealthScaled = projectedHealth / effectTarget.character.maxHP;
			float scaledHealthChange = projectedHealthScaled - currentScaled;

			// True only when the effect would newly disable a target not already disabled; such
			// effects score as control below rather than as debuffs.
			bool effectRenderInactive = !effectTarget.character.IsRenderedInactive() && effect.rendersInactive;
			bool isChargingUp = effectTarget.character.HasEffect(EffectType.ChargeUp) || effectTarget.character.HasEffect(EffectType.Counter);

			// Healing an ally adds and healing an enemy subtracts; the bonus grows as the target's
			// health before the effect falls, and overheal is penalised only on allies.
			if (scaledHealthChange > 0)
			{
				/************** Heals and Overheal **************/
				float lowHealthHealBonus = (1 - currentScaled) * lowHealthHealWeightMax;
				healScore += (isSameTeam ? 1 : -1) * (scaledHealthChange + lowHealthHealBonus) * healWeight * effect.chance;
				healScore += (isSameTeam ? -1 : 0) * overhealRatio * overhealPenaltyMax * effect.chance;
			}

			// isKillShot is reassigned by every damaging effect, so after the loop it reflects
			// only the last one.
			if (scaledHealthChange < 0)
			{
				/************** Damage and Kill Shots **************/
				isKillShot = projectedHealth == 0;
				float killShotBonus2 = isKillShot ? killShotBonus : 0;
				damageScore += (isSameTeam ? -1 : 1) * (-scaledHealthChange + killShotBonus2) * damageWeight * effect.chance;
			}

			List<BattleCharacter> teamToBuffOrDebuff = null;
			float teamPowerMax = 0;
			// The wave ratio is the mean of both teams' average health fractions, clamped to 0..1,
			// so buffs and debuffs score higher while both teams are healthy.
			if (effect.isBeneficial || (effect.isDetrimental && !effectRenderInactive))
			{
				/************** Buffs and Debuffs **************/
				List<BattleCharacter> playerTeam = BattleManager.Instance().GetHeroTeam();
				List<BattleCharacter> enemyTeam = BattleManager.Instance().GetEnemyTeam();
				float playerTeamHealthAverage = playerTeam.Sum(x => x.character.hp / x.character.maxHP) / playerTeam.Count;
				float enemyTeamHealthAverage = enemyTeam.Sum(x => x.character.hp / x.character.maxHP) / enemyTeam.Count;
				float teamWaveStartRatio = Mathf.Clamp01((playerTeamHealthAverage + enemyTeamHealthAverage) * 0.5f);

				teamToBuffOrDebuff = effectTarget.isHeroTeam ? playerTeam : enemyTeam;
				// Kept at least 1 so the power ratios below never divide by zero; the strongest
				// character on its team gets the full highest-power bonus.
				teamPowerMax = teamToBuffOrDebuff != null ? Mathf.Max(1, teamToBuffOrDebuff.Max(x => x.character.displayPower)) : 1;

				if (effect.isBeneficial)
				{
					float highestPowerRatio = Mathf.Clamp01(effectTarget.character.displayPower / teamPowerMax);
					float highestPowerBonus = highestPowerRatio * GSProperties.ByIdAsFloat("ai buff highest power max bonus");
					float waveStartBonus = teamWaveStartRatio * GSProperties.ByIdAsFloat("ai buff wave start max bonus");
					float tauntBonus = 0;
					if (effect.type == EffectType.Taunt && isSameTeam)
					{
						if (teamToBuffOrDebuff.Count(x => x.character.isDead == false) > 1)
						{
							tauntBonus = GSProperties.ByIdAsFloat("ai taunt bonus");
						}
					}
					buffScore += (isSameTeam ? 1 : -1) * (1 + highestPowerBonus + waveStartBonus) * buffWeight * effect.chance;
				}
				if (effect.isDetrimental)
				{
					float highestPowerRatio = Mathf.Clamp01(effectTarget.character.displayPower / teamPowerMax);
					float highestPowerBonus = highestPowerRatio * GSProperties.ByIdAsFloat("ai debuff highest power max bonus");
					float waveStartBonus = teamWaveStartRatio * GSProperties.ByIdAsFloat("ai debuff wave start max bonus");

					debuffScore += (isSameTeam ? -1 : 1) * (1 + highestPowerBonus + waveStartBonus) * debuffWeight * effect.chance;
				}
			}

			// Disabling an enemy adds and disabling an ally subtracts; the bonus is larger when
			// the target has a ChargeUp or Counter effect.
			if (effectRenderInactive)
			{
				/************** Control **************/
				float chargeupBonus = isChargingUp ? GSProperties.ByIdAsFloat("ai cancel charge up bonus") : 0;
				float controlBonus = 1 + chargeupBonus;
				controlScore += (isSameTeam ? -1 : 1) * controlBonus * controlWeight * effect.chance;
			}
			// The skill a charge-up will release is scored recursively against the same target,
			// then weighted.
			if (effect.type == EffectType.ChargeUp)
			{
				/************** Charge up **************/
				ChargeUpEffect chargeUpEffect = (ChargeUpEffect)effect;
				float chargeupSkillScore = GetScoreAllTargets(chargeUpEffect.chargeUpSkill, target);

				chargeupScore += chargeupSkillScore * chargeupWeight;
			}
		}

		// A target that dies gains nothing from debuffs or control, so those parts are dropped.
		if (isKillShot)
		{
			debuffScore = 0;
			controlScore = 0;
		}

		float finalScore = healScore + damageScore + buffScore + debuffScore + controlScore + chargeupScore;

		Debug.Log("AI " + m_Character.character.id + " - " + skill.id + " on " + target.character.id + ": " + finalScore +
			"\nheal: " + healScore + "  damage: " + damageScore + "  buff: " + buffScore + "  debuff: " + debuffScore + "  control: " + controlScore + "  charge up: " + chargeupScore);
		return finalScore;
	}

	/// <summary>
	/// A skill counts as usable only if aiUsable, IsUseable and at least one target all hold;
	/// possibleTargets is null when either flag check fails and an empty list when only the target
	/// check fails.
	/// </summary>
	private bool IsSkillUsable(Skill skill, out List<SkillTargetManager.SkillTarget> possibleTargets)
	{
		possibleTargets = null;

		if (!skill.aiUsable)
		{
			return false;
		}
		if (!skill.IsUseable())
		{
			return false;
		}
		possibleTargets = SkillTargetManager.GetAllPossibleTargets(m_Character, skill);
		return possibleTargets.Count > 0;
	}

	/// <summary>
	/// Scans activeSkills from last to first, leaves the first usable one in selectedSkill and
	/// returns its targets; returns null with selectedSkill cleared when none is usable.
	/// </summary>
	private List<SkillTargetManager.SkillTarget> ChooseAndSetSelectedSkill()
	{
		m_Character.selectedSkill = null;
		List<SkillTargetManager.SkillTarget> possibleTargets = new List<SkillTargetManager.SkillTarget>();
		for (int i = m_Character.activeSkills.Count -1; i >= 0 ; i--)
		{
			m_Character.selectedSkill = m_Character.activeSkills[i];
			if (IsSkillUsable(m_Character.selectedSkill, out possibleTargets))
			{
				return possibleTargets;
			}
		}
		m_Character.selectedSkill = null;
		return null;
	}
}
