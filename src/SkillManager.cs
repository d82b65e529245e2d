using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Carries out skills in battle: picks who a skill hits, spawns its effects on them and runs its
/// action controller, which hands the effects out hit by hit; then lets the targets react (counters,
/// procs on hit). It also holds the target the player has picked.
/// </summary>
public class SkillManager
{
	/// <summary>
	/// When a skill's controller comes without its prefab's settings (no hit set up), the one hit it
	/// delivers lands this long after the action starts.
	/// </summary>
	public static readonly float DEFAULT_HIT_DELAY = 0.5f;

	/// <summary>
	/// The target the player has picked (or the default one the battle UI picks for the skill).
	/// </summary>
	public BattleCharacter m_TargetedCharacter;

	public static SkillManager createSkillManager()
	{
		return new SkillManager();
	}

	/// <summary>
	/// Everyone a use of skill on primaryTarget hits: the primary target alone for a single-target
	/// skill, the caster for a self skill, every possible target for numTargets 0, and otherwise
	/// the primary target plus others picked at random up to numTargets.
	/// </summary>
	public static List<BattleCharacter> GetSkillHitTargets(Skill skill, BattleCharacter caster, BattleCharacter primaryTarget)
	{
		List<BattleCharacter> targets = new List<BattleCharacter>();
		if (skill == null || caster == null)
		{
			return targets;
		}
		if (skill.targetType == SkillTargetType.Caster)
		{
			targets.Add(caster);
			return targets;
		}
		if (primaryTarget != null)
		{
			targets.Add(primaryTarget);
		}
		if (skill.numTargets == 1)
		{
			return targets;
		}

		List<BattleCharacter> others = SkillTargetManager.GetCandidates(caster, skill, skill.staticEffects).Where(x => x != primaryTarget).ToList();
		if (skill.numTargets == 0)
		{
			targets.AddRange(others);
			return targets;
		}
		while (targets.Count < skill.numTargets && others.Count > 0)
		{
			int index = Random.Range(0, others.Count);
			targets.Add(others[index]);
			others.RemoveAt(index);
		}
		return targets;
	}

	/// <summary>
	/// Uses skill on target: its cooldown starts, its action plays and delivers the effects, and the
	/// targets then react to the attack. playCutScene: the action may play its cutscene.
	/// </summary>
	public IEnumerator startSkill(BattleCharacter attacker, BattleCharacter target, Skill skill, BattleManager manager, bool playCutScene)
	{
		if (attacker == null || target == null || skill == null)
		{
			yield break;
		}

		// Counters and charged hits are answers to something else, and leave the skill's cooldown
		// alone.
		if (!skill.isCounter && !skill.isChargeUpHit)
		{
			skill.currentCooldown = skill.cooldown;
		}

		List<BattleCharacter> targets = GetSkillHitTargets(skill, attacker, target);
		if (targets.Count == 0)
		{
			yield break;
		}
		if (DialogueManager.Get() != null)
		{
			DialogueManager.Get().ActionStarting();
		}
		float targetHP = target.character.hp;

		EffectProcessor casterProcessor = new EffectProcessor(skill.SpawnCasterEffects(attacker, target), false);
		List<EffectProcessor> processors = new List<EffectProcessor>(targets.Count);
		foreach (BattleCharacter hitTarget in targets)
		{
			processors.Add(new EffectProcessor(skill.SpawnEffects(attacker, hitTarget), false));
		}

		ActionController controller = CreateController(skill, attacker, targets, processors, casterProcessor, playCutScene);
		if (controller != null)
		{
			yield return controller.startAction();
			while (controller != null && !controller.IsFinished())
			{
				yield return null;
			}
		}

		// Whatever the action's hits left (or all of it, without an action) lands now.
		casterProcessor.processEverything(attacker, target, true);
		for (int i = 0; i < targets.Count; i++)
		{
			processors[i].processEverything(attacker, targets[i], true);
		}
		ActionFinished(attacker, target, target.character.hp < targetHP);

		// The targets answer the attack: counters strike back, procs on hit fire.
		foreach (BattleCharacter hitTarget in targets.Distinct())
		{
			if (hitTarget == attacker || hitTarget.isHeroTeam == attacker.isHeroTeam || hitTarget.character.isDead)
			{
				continue;
			}
			yield return hitTarget.Attacked(attacker, skill);
		}
	}

	/// <summary>
	/// The fighters remark on the action: a target that lost health is wounded, an enemy taunted, an
	/// ally thanks the giver.
	/// </summary>
	private static void ActionFinished(BattleCharacter attacker, BattleCharacter target, bool wounded)
	{
		DialogueManager dialogue = DialogueManager.Get();
		if (dialogue == null)
		{
			return;
		}
		if (wounded)
		{
			dialogue.CharacterWounded(target);
		}
		if (target.isHeroTeam == attacker.isHeroTeam)
		{
			dialogue.DefensiveActionFinished(attacker, target);
		}
		else
		{
			dialogue.OffensiveActionFinished(attacker, target);
		}
	}

	private static ActionController CreateController(Skill skill, BattleCharacter attacker, List<BattleCharacter> targets, List<EffectProcessor> processors, EffectProcessor casterProcessor, bool playCutScene)
	{
		// Without the bundles (a battle set up by hand) the skill has no action: its effects land at once.
		GameObject prefab = Core.Str.IsEmpty(skill.controller) || !DMBundleUtil.IsInitialized() ? null : DMBundleUtil.LoadAsset<GameObject>(skill.controller);
		if (prefab == null)
		{
			return null;
		}

		GameObject instance = Object.Instantiate(prefab);
		ActionController controller = instance.GetComponent<ActionController>();
		if (controller == null)
		{
			Debug.LogError("SkillManager: the controller \"" + skill.controller + "\" of skill \"" + skill.id + "\" has no ActionController.");
			Object.Destroy(instance);
			return null;
		}

		// The controller reads its action's name from its own, "AC_<action>".
		if (instance.name.Replace("(Clone)", string.Empty).Split('_').Length != 2)
		{
			instance.name = "AC_" + skill.id.Replace("_", string.Empty);
		}

		controller.character = attacker.gameObject;
		controller.targetChars = targets.Select(x => x.gameObject).ToList();
		controller.processors = processors;
		controller.casterProcessor = casterProcessor;
		controller.playCutScene = playCutScene;
		CompleteSettings(controller);
		controller.autoStart = false;
		return controller;
	}

	/// <summary>
	/// A controller whose prefab settings did not come with it (no hit, no walk speed) stays where it
	/// is, plays no cutscene and delivers one hit, so that its effects still land and the action ends.
	/// </summary>
	private static void CompleteSettings(ActionController controller)
	{
		if (controller.addons.getHitAddons == null || (controller.addons.getHitAddons.Length == 0 && controller.projectileSettings.Length == 0))
		{
			controller.addons.getHitAddons = new ActionController.ActionSingleAddon[] { new ActionController.ActionSingleAddon { delay = DEFAULT_HIT_DELAY } };
			controller.playCutScene = false;
		}
		if (controller.actionSetup.movementType == ActionController.IntroType.Walk && controller.actionSetup.walkSpeed <= 0f)
		{
			controller.actionSetup.movementType = ActionController.IntroType.None;
		}
	}
}
