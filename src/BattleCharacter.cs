/*
 * Holds one combatant's battle state on top of its Character data and drives its per-turn rules.
 * init links the Character back to this component, resets hp and effects, and builds the active
 * skill list. ApplyPassives and PlayPassives then apply passive skills, either directly through
 * EffectProcessor or as played actions. During battle, newTurnStarting and currentTurnEnding tick
 * effects and skill timers, and Attacked runs reactions and counters. ApplyDamage, ApplyHeal,
 * Revive and Killed change hp and life state, and notify BattleManager, thresholds and quests.
 * LateUpdate clears the value-update flag two frames after it is raised, and hides the animator
 * once death effects have finished.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;
using I2.Loc;

public class BattleCharacter : MonoBehaviour, IComparable<BattleCharacter> {
	public delegate void bossCreated(BattleCharacter c, int hp, int maxHP);

	public static event bossCreated onBossCreated;

	public delegate void bossHPUpdated(float hp);

	/// <summary>
	/// Raised from ApplyDamage with the boss's hp after each hit, only when the character is a boss
	/// and a listener is attached.
	/// </summary>
	public static event bossHPUpdated onBossHPUpdate;

	#region Variables

	public static readonly float WOUNDED_AMOUNT = 0.3f;

	public Transform startingPos;
	public int teamIndex;

	public Character character;
	public CPUController cpuController;

	public List<Skill> activeSkills;
	public Skill selectedSkill;

	public bool isHeroTeam;
	public bool isFirstTurn;
	public bool isValidTarget = false;
	public bool revived = false;

	[System.NonSerialized]
	public DMCharacterUIHandler currentUIHandler;
	[System.NonSerialized]
	public DeathEffects2 deathHandler;
	[System.NonSerialized]
	public BattleChar battleChar;
	[System.NonSerialized]
	public bool tutorialCantCrit = false;
	[System.NonSerialized]
	public Skill titanPassiveBonusSkill = null;
	[System.NonSerialized]
	public Skill raidEventBoostSkill = null;
	[System.NonSerialized]
	public ActionUseData lastUsedSkill; //< last skill used by this character

	public Color targettingColor = Color.blue;

	/// <summary>
	/// Set by SetValueUpdateRequired and cleared by the second LateUpdate after that;
	/// m_ValueUpdateFrame marks that the first of those LateUpdates has passed.
	/// </summary>
	private bool m_ValueUpdateRequired = false;
	private bool m_ValueUpdateFrame = false;

	#endregion

	#region callbacks

	/// <summary>
	/// Ordering keys, in turn: GoFirst effect, higher speed, higher rarity, hero side, then higher
	/// displayPower.
	/// </summary>
	public int CompareTo(BattleCharacter other) //< used to determine the turn order, the character that should go first sorts first
	{
		// A null other counts as equal rather than throwing.
		if (other == null)
			return 0;

		bool aGoesFirst = character.HasEffect(EffectType.GoFirst);
		bool bGoesFirst = other.character.HasEffect(EffectType.GoFirst);

		// bool sorts false before true, so comparing b to a puts the GoFirst holder earlier: a
		// true and b false gives false.CompareTo(true) = -1.
		if (aGoesFirst != bGoesFirst)
			return bGoesFirst.CompareTo(aGoesFirst);

		// Speeds within low-precision tolerance count as equal and fall through to rarity;
		// otherwise higher speed sorts first, e.g. 120 here against 100 gives 100.CompareTo(120) =
		// -1.
		if (!Core.Util.ApproximatelyLowPrecision(other.character.Speed, character.Speed))
			return other.character.Speed.CompareTo(character.Speed);

		if (other.character.rarity != character.rarity)
			return other.character.rarity.CompareTo(character.rarity);

		// Comparing b to a so that the hero side sorts first when everything above ties.
		if (other.isHeroTeam != isHeroTeam)
			return other.isHeroTeam.CompareTo(isHeroTeam);

		// Final tie-break is higher displayPower first; equal power returns 0 and leaves the order
		// to the sort.
		return other.character.displayPower.CompareTo(character.displayPower);
	}

	public void init (bool isHeroTeam)
	{
		this.isHeroTeam = isHeroTeam;           //< sets up if character is hero team
		character.battleCharacter = this;       //< character now has a refference to its battlecharacter

		if (character.isBoss)
		{
			if (IntroManager.Get() != null)
			{
				IntroManager.Get().SetupBoss(this);
			}

		}

		character.hp = character.maxHP;
		character.DumpAllEffects();                             //< removes all effects on that character
		name = "char " + character.id;                          //< sets name to char and id
		initSkills();                                           //< gives char all its skills
		// Set again after initSkills so hp matches maxHP as it stands once skills are set up.
		character.hp = character.maxHP;

		// Draft-dungeon heroes carry hp over as a fraction: hpPct 0.4 with maxHP 2500 gives 1000
		// hp. A unit that is not found keeps full hp.
		if (isHeroTeam && BattleInitData.isDraftDungeon) {
			ServerObjects.DungeonUnit unit = DraftDungeonManager.Instance.GetCharacter(character.unitID);
			if (unit != null)
				character.hp = unit.hpPct * character.maxHP;
		}
	}

	/// <summary>
	/// Get the queue ID with which battle text created by this BattleCharacter should be queued.
	/// </summary>
	/// <param name="hitNumber">Hit number to append to the ID. Use -1 for the "no hit" queue.</param>
	/// <returns>The queue ID with which battle text created by this BattleCharacter should be queued.</returns>
	public int GetBattleTextQueueID(int hitNumber = -1)
	{
		// Each unitID and hit number maps to its own hashed string, so text for separate hits
		// queues separately, and the same inputs always give the same ID.
		if (hitNumber < 0)
			return Animator.StringToHash(character.unitID + " no hit");
		else
			return Animator.StringToHash(character.unitID + " hit " + hitNumber);
	}

	private void RemoveAllNonPermanentEffects(List<Effect> effects)
	{
		// Walks backwards so RemoveAt does not shift entries not yet visited; null entries are
		// dropped along with non-permanent ones.
		for (int i = effects.Count - 1; i >= 0; --i)
		{
			if ((effects[i] == null) || (!effects[i].isPermanent))
				effects.RemoveAt(i);
		}
	}
	
	/// <summary>
	/// Spawns the skill's effects and processes them at once, with no action or animation.
	/// Self-targeted skills put both caster and target effects on this character. Other skills pick
	/// a random valid primary target and spread target effects over the skill's hit targets. With
	/// onlyPermanent, non-permanent effects are filtered out before processing.
	/// </summary>
	public void ApplyPassive(Skill skill, bool onlyPermanent = false)
	{
		if (skill.targetType == SkillTargetType.Caster)
		{
			List<Effect> casterEffects = skill.SpawnCasterEffects(this, this);
			List<Effect> effects = skill.SpawnEffects(this, this);

			if (onlyPermanent)
			{
				RemoveAllNonPermanentEffects(casterEffects);
				RemoveAllNonPermanentEffects(effects);
			}

			EffectProcessor processor1 = new EffectProcessor(casterEffects, true);
			EffectProcessor processor2 = new EffectProcessor(effects, true);

			processor1.processEverything(this, this, true);
			processor2.processEverything(this, this, true);

			// Debug output lists the effects held in the skill's own spawned collections.
			if (DebugLogSettings.BattleCharacterGeneralLogs)
			{
				foreach (Effect effect in skill.spawnedCasterEffects)
				{
					Core.Str.AddLine(new string[] { "      applying passive effect: \"", effect.id, "\"" });
				}
				foreach (Effect effect in skill.spawnedEffects)
				{
					Core.Str.AddLine(new string[] { "      applying passive effect: \"", effect.id, "\"" });
				}
			}
		}
		else
		{
			List<SkillTargetManager.SkillTarget> possibleTargets = SkillTargetManager.GetAllPossibleTargets(this, skill);

			// With no valid target nothing is applied, not even caster effects.
			if (possibleTargets.Count == 0)
				return;

			List<Effect> casterEffects = skill.SpawnCasterEffects(this, this);

			if (onlyPermanent)
				RemoveAllNonPermanentEffects(casterEffects);

			EffectProcessor casterProcessor = new EffectProcessor(casterEffects, true);
			BattleCharacter primaryTarget = possibleTargets[UnityEngine.Random.Range(0, possibleTargets.Count)].GetCharacter();
			// The hit targets depend on the primary target chosen at random above.
			List<BattleCharacter> targets = SkillManager.GetSkillHitTargets(skill, this, primaryTarget);

			// All target lists are spawned before any processing; caster effects then run against
			// the primary target, followed by each target's own list in hit-target order.
			List<EffectProcessor> processors = new List<EffectProcessor>(targets.Count);
			for (int i = 0; i < targets.Count; ++i)
			{
				List<Effect> effects = skill.SpawnEffects(this, targets[i]);

				if (onlyPermanent)
					RemoveAllNonPermanentEffects(effects);

				EffectProcessor processor = new EffectProcessor(effects, true);

				processors.Add(processor);
			}

			casterProcessor.processEverything(this, primaryTarget, true);

			for (int i = 0; i < targets.Count; ++i)
				processors[i].processEverything(this, targets[i], true);
		}
	}

	/// <summary>
	/// On revive, only the permanent effects of the pet passive are reapplied.
	/// </summary>
	private void ApplyPetEffects(bool revive)
	{
		if (character.activePet != null && character.activePet.passiveSkill != null)
			ApplyPassive(character.activePet.passiveSkill, revive);
	}

	/// <summary>
	/// Hero and opponent sides read their own guild titan data. The resulting skill is kept in
	/// titanPassiveBonusSkill and applied like any passive, without the permanent-only filter.
	/// </summary>
	private void ApplyTitanEffects()
	{
		if (isHeroTeam && BattleInitData.playerGuildTitanInfo != null)
		{
			titanPassiveBonusSkill = GSGuildTitanPassiveBonus.GetGuildTitanPassiveSkill(this, BattleInitData.playerGuildTitanInfo.guildTitanID, BattleInitData.playerGuildTitanInfo.currentTitanLvl);
			if (titanPassiveBonusSkill != null)
				ApplyPassive(titanPassiveBonusSkill);
		}
		else if (!isHeroTeam && BattleInitData.opponentGuildTitanInfo != null)
		{
			titanPassiveBonusSkill = GSGuildTitanPassiveBonus.GetGuildTitanPassiveSkill(this, BattleInitData.opponentGuildTitanInfo.titanID, BattleInitData.opponentGuildTitanInfo.level);
			if (titanPassiveBonusSkill != null)
				ApplyPassive(titanPassiveBonusSkill);
		}
	}

	/// <summary>
	/// Only the hero side gets the raid boost; the built skill is kept in raidEventBoostSkill
	/// before being applied.
	/// </summary>
	private void ApplyRaidEventBoost()
	{
		if(isHeroTeam && BattleInitData.rageBoostTier != null && BattleInitData.rageBoostTier.BoostStaticSkill != null)
		{
			raidEventBoostSkill = Skill.FromStaticSkill(BattleInitData.rageBoostTier.BoostStaticSkill, character, -1);
			if (raidEventBoostSkill != null)
				ApplyPassive(raidEventBoostSkill);
		}
	}

	/// <summary>
	/// Order is pet, guild titan, raid boost, then the character's own passive skills. With
	/// applyAll false, passives that have a controller are skipped here and played later by
	/// PlayPassives; Revive passes true so every passive is applied directly. revive only affects
	/// the pet passive.
	/// </summary>
	public void ApplyPassives(bool applyAll, bool revive)
	{
		if (DebugLogSettings.BattleCharacterGeneralLogs)
		{
			Core.Str.AddLine(new string[] { "DEBUG.BattleCharacter.GeneralLogs: Character: \"", character.id,  "\"" });
			Core.Str.AddLine(new string[] { "   maxHP before passives: ", character.maxHP.ToString() });
		}

		ApplyPetEffects(revive);
		ApplyTitanEffects();
		ApplyRaidEventBoost();

		foreach (Skill skill in character.skills)
		{
			if(!skill.isPassive || (!applyAll && skill.controller != null))
				continue;

			ApplyPassive(skill);
		}

		if (DebugLogSettings.BattleCharacterGeneralLogs)
		{
			Core.Str.AddLine(new string[] { "   maxHP after passives: ", character.maxHP.ToString() });
			foreach (Effect effect in character.GetAllEffects(true))
				Core.Str.AddLine(new string[] { "      applied passive effect: \"", effect.id, "\" for duration ", effect.duration.ToString() });

			Debug.Log(Core.Str.Finish());
		}
	}

	/// <summary>
	/// Coroutine which plays the passives for this character.
	/// </summary>
	/// <returns></returns>
	public IEnumerator PlayPassives()
	{
		// Only passives with a controller are played here, each as a full action through
		// BattleManager, one after another.
		foreach (Skill skill in character.skills)
		{
			if(!skill.isPassive || skill.controller == null)
				continue;

			List<SkillTargetManager.SkillTarget> possibleTargets = SkillTargetManager.GetAllPossibleTargets(this, skill);
			if (possibleTargets.Count == 0)
			{
				Debug.LogWarning(Core.Str.Build("Passive skill, with id \"", skill.id, "\" on character with id \"", character.id, "\", has no valid targets so it will not be played."));
				continue;
			}

			// Store max hp at beginning.
			float prevMaxHp = character.maxHP;

			// Set potential target.
			BattleCharacter target = possibleTargets[UnityEngine.Random.Range(0, possibleTargets.Count)].GetCharacter();

			// Start action coroutine.
			yield return BattleManager.Instance().StartAction(new ActionUseData(this, target, skill, false));

			// Adjust health to the new max hp value.
			// Use floating point calculations to determine scale factor, only for applying to health.
			// This will allow for more accurate health calculations.
			float percentChange = (float)character.maxHP / (float)prevMaxHp;
			// Scales hp with the maxHP change and keeps at least 1: maxHP going from 1000 to 1200
			// with 500 hp gives factor 1.2 and 600 hp; a drop to 800 gives 400.
			character.hp = Mathf.Max((float)Mathf.RoundToInt(character.hp * percentChange), 1f);
		}
	}

	/// <summary>
	/// Raising the flag again restarts the two-LateUpdate countdown, so IsValueUpdateRequired stays
	/// true until two LateUpdates pass with no new request.
	/// </summary>
	public void SetValueUpdateRequired ()
	{
		m_ValueUpdateRequired = true;
		m_ValueUpdateFrame = false;
	}

	public bool IsValueUpdateRequired ()
	{
		return m_ValueUpdateRequired;
	}

	/// <summary>
	/// Called when a turn begins. The first active skill is reset to always usable. Every other
	/// skill gets silence and lockout timers from the longest matching effect, and only the active
	/// character's cooldowns tick. Effects then tick, and their durations count down only on this
	/// character's own turn.
	/// </summary>
	public void newTurnStarting(BattleCharacter activeCharacter)
	{
		// Characters are matched by unitID, not by reference.
		bool activeIsSelf = (activeCharacter.character.unitID == character.unitID);

		if (activeSkills.Count > 0)
		{
			// Index 0 is also the default selectedSkill from initSkills; it is cleared of silence,
			// lockout and cooldown every turn.
			activeSkills[0].silenceDurationRemaining = 0;
			activeSkills[0].lockDurationRemaining = 0;
			activeSkills[0].currentCooldown = 0;

			for (int i = 1; i < activeSkills.Count; i++)
			{
				activeSkills[i].silenceDurationRemaining = 0;

				// Silence applies to all non-first skills alike and takes the longest remaining
				// duration: effects with 1 and 3 turns left give 3.
				List<Effect> effectsOfSameType = character.GetEffectsOfType(EffectType.Silence);
				for (int cIndex = 0; cIndex < effectsOfSameType.Count; ++cIndex)
					activeSkills[i].silenceDurationRemaining = Mathf.Max(activeSkills[i].silenceDurationRemaining, effectsOfSameType[cIndex].durationRemaining);

				activeSkills[i].lockDurationRemaining = 0;
				List<Effect> skillLock = character.GetEffectsOfType(EffectType.SkillLockout);
				for (int cIndex = 0; cIndex < skillLock.Count; ++cIndex)
				{
					// Unlike silence, a lockout only counts for the skills it locks.
					if(skillLock[cIndex].LocksSkill(activeSkills[i]))
						activeSkills[i].lockDurationRemaining = Mathf.Max(activeSkills[i].lockDurationRemaining, skillLock[cIndex].durationRemaining);
				}

			}
			
			if (activeIsSelf)
			{
				// Cooldowns fall by one only at the start of this character's own turn; the first
				// skill is skipped since it was zeroed above.
				for (int i = 1; i < activeSkills.Count; i++)
					activeSkills[i].currentCooldown--;
			}
		}
		
		// Effects are visited grouped by EffectType in enum order, which fixes the order in which
		// their OnTurnStart handlers run.
		foreach (EffectType effectType in Enum.GetValues(typeof(EffectType)).Cast<EffectType>())
		{
			List<Effect> effectsOfSameType = character.GetEffectsOfType(effectType);
			if (effectsOfSameType.Count > 0)
			{
				foreach(Effect effect in effectsOfSameType)
				{
					// Once the character dies, this loop and the loop for every later type break
					// before touching an effect, so no further effects tick.
					if (character.isDead)
						break;
	
					// Permanent effects never count down; non-permanent ones lose one turn on the
					// owner's turn and raise the value-update flag.
					if ((activeCharacter.character.unitID == character.unitID) && !effect.isPermanent)
					{
						--effect.durationRemaining;

						SetValueUpdateRequired();
					}

					effect.OnTurnStart(activeCharacter);
				}
			}
		}
	}

	/// <summary>
	/// Coroutine that lets each effect, grouped by type in enum order, play its end-of-turn action,
	/// and waits for the time it reports; waits at or below the epsilon are skipped. Effects stop
	/// once the character dies, and ending effects are removed afterwards.
	/// </summary>
	public IEnumerator currentTurnEnding(BattleCharacter activeCharacter)
	{
		foreach (EffectType effectType in Enum.GetValues(typeof(EffectType)).Cast<EffectType>())
		{
			List<Effect> effectsOfSameType = character.GetEffectsOfType(effectType);

			if (effectsOfSameType.Count > 0)
			{
				foreach (Effect effect in effectsOfSameType)
				{
					if (character.isDead)
						break;

					float waitTime = effect.WaitForEndOfTurnAction(activeCharacter);
					if (waitTime > Core.Util.SUPER_LOW_PRECISION_EPSILON)
						yield return new WaitForSeconds(waitTime);
				}
			}
		}

		List<Effect> toCleanUp = character.GetAllEffects(false).Where(x => x.ShouldBeRemoved()).ToList();

		character.RemoveEndingEffects();
	}

	/// <summary>
	/// True only when a last skill exists, the character is active and not charging up, and that
	/// skill still has a valid target.
	/// </summary>
	public bool CanReuseLastSkill()
	{
		if (lastUsedSkill == null)
			return false;
		if (character.IsRenderedInactive())
			return false;
		if (character.HasEffect(EffectType.ChargeUp))
			return false;

		List<SkillTargetManager.SkillTarget> possibleTargets = SkillTargetManager.GetAllPossibleTargets(this, lastUsedSkill.skill);

		return ((possibleTargets != null) && possibleTargets.Count > 0);
	}

	/// <summary>
	/// Runs the death sequence: every effect's OnDeath through TryLastGasp, then removal of
	/// effects, then a Deathless check. Returns 1 if a last-gasp effect or reincarnation applied,
	/// else 0.
	/// </summary>
	public float Killed()
	{
		// Runs before effects are removed so every effect present at death gets its OnDeath call.
		bool diedFromLastGasp = TryLastGasp();
		character.RemoveAllEffectsOnDeath();
		// Checked after removal, so only a Deathless effect still present at this point counts.
		bool reincarnated = TryReincarnate();
		// If the character stayed dead and no killing hit set the death animation, it is played
		// here; the flag is then reset for the next death.
		if (!reincarnated && character.isDead && !battleChar.recievedKillingHit)
		{
			Debug.Log(Core.Str.Build(character.id, ".BattleCharacter.Killed: Delayed death completed."));
			battleChar.SetAnimatorDead(true);
			battleChar.TriggerAnimatorHit();
		}
		battleChar.recievedKillingHit = false;
		return (reincarnated || (diedFromLastGasp)) ? 1f : 0f;
	}

	/// <summary>
	/// Coroutine run when this character is hit. Counter effects start their counter skill against
	/// the attacker. Other effects report a wait from WaitForAttackedAction, and the longest wait
	/// per effect type is waited once.
	/// </summary>
	public IEnumerator Attacked(BattleCharacter attacker, Skill skill)
	{
		foreach (EffectType effectType in Enum.GetValues(typeof(EffectType)).Cast<EffectType>()) {
			List<Effect> effectsOfSameType = character.GetEffectsOfType(effectType);
			
			if (effectsOfSameType.Count > 0) {
				bool firstStack = true;
				float waitTime = 0;

				foreach (Effect effect in effectsOfSameType) {
					if (effectType == EffectType.Counter)
					{
						// Counters need a living, active target and a direct-damage attacking
						// skill that is neither passive nor itself a counter.
						if (!character.isDead && !character.IsRenderedInactive() && !skill.isCounter  && !skill.isPassive && skill.doesDirectDamage)
						{
							CounterEffect counter = effect as CounterEffect;
							// A Counter-type effect that is not a CounterEffect is skipped.
							if (counter == null)
								continue;

							BattleManager manager = BattleManager.Instance();
							// Recorded before starting so the counter becomes this character's
							// last used skill.
							lastUsedSkill = new ActionUseData(this, attacker, counter.counterSkill, false);
							yield return manager.skillManager.startSkill(this, attacker, counter.counterSkill, manager, true);
						}
					}
					else
					{
						// firstStack is true only for the first non-counter effect of this type.
						// The wait is the longest reported across the stack: 0.5 and 1.2 give one
						// 1.2-second wait.
						waitTime = Mathf.Max(waitTime, effect.WaitForAttackedAction(attacker, skill, firstStack));
						firstStack = false;
					}
				}

				if (waitTime > Core.Util.SUPER_LOW_PRECISION_EPSILON)
					yield return new WaitForSeconds(waitTime);
			}
		}
	}
	
	/// <summary>
	/// Returns the whole side containing this character, itself included: heroes are checked first,
	/// then each enemy group. With no BattleManager it returns an empty list; with no match it logs
	/// an error and returns null.
	/// </summary>
	public List<BattleCharacter> GetAllies()
	{
		if (BattleManager.Instance() == null)
		{
			return new List<BattleCharacter>();
		}
		List<BattleCharacter> returnVar = BattleManager.Instance().characterManager.heroes.Values.ToList();

		foreach (BattleCharacter battleCharacter in returnVar)
		{
			if (this == battleCharacter)
				return returnVar;
		}

		foreach (Dictionary<int, BattleCharacter> dic in BattleManager.Instance().characterManager.enemies.Values) {
			returnVar = dic.Values.ToList();
			foreach (BattleCharacter battleCharacter in returnVar)
			{
				if (this == battleCharacter)
					return returnVar;
			}
		}
		
		Debug.LogError("Could not find the allies for Character " + name + " and unitID " + character.unitID);
		return null;
	}

	public int GetSameRaceCount()
	{
		// Counts living same-race allies minus one for this character, which matches the filter
		// while alive: three living same-race members including self give 2.
		return GetAllies().Where(x => !x.character.isDead && x.character.race == character.race).Count() - 1;
	}

	/// <summary>
	/// Same-team or null opponents get 0, so race and affinity modifiers only apply across teams; f
	/// is evaluated only otherwise.
	/// </summary>
	private float ifOtherTeam(BattleCharacter battleCharacter, Func<float> f)
	{
		if (battleCharacter == null || battleCharacter.isHeroTeam == this.isHeroTeam)
			return 0;
		return f();
	}

	public float RaceBonusAgainst(BattleCharacter battleCharacter)
	{
		return ifOtherTeam(battleCharacter, () => character.RaceBonusAgainstRace(battleCharacter.character.race));
	}

	public float RaceDefenseAgainst(BattleCharacter battleCharacter)
	{
		return ifOtherTeam(battleCharacter, () => character.RaceDefenseAgainstRace(battleCharacter.character.race));
	}

	public float AffinityBonusAgainst(BattleCharacter battleCharacter)
	{
		return ifOtherTeam(battleCharacter, () => character.AffinityBonusAgainstAffinity(battleCharacter.character.currentAffinity));
	}

	public float AffinityDefenseAgainst(BattleCharacter battleCharacter)
	{
		return ifOtherTeam(battleCharacter, () => character.AffinityDefenseAgainstAffinity(battleCharacter.character.currentAffinity));
	}

	//BattleCharacter interface methods

	private void initSkills()
	{
		// Passives are excluded; active skills keep their order from character.skills and start
		// off cooldown. The first becomes selectedSkill and is the slot newTurnStarting keeps free
		// of timers.
		activeSkills = new List<Skill>();
		foreach (Skill skill in character.skills)
		{
			if (skill.isPassive)
				continue;
			Skill instantiatedSkill = skill;
			instantiatedSkill.CacheStaticEffects();
			instantiatedSkill.currentCooldown = 0;
			activeSkills.Add(instantiatedSkill);
		}

		if (activeSkills.Count > 0)
		{
			selectedSkill = activeSkills [0];
		}
	}

	public void ShowReflectedTextTargetingThis (string iconImage, int hitNumber = -1)
	{
		// Reflected text is queued with an icon, while the text helpers below start their text
		// directly; all of them use the per-hit queue ID from GetBattleTextQueueID.
		BattleTextManager.QueueWorldText (battleChar.GetFixedMidPoint (0), "status", ScriptLocalization.TXT_SCRIPTS_BattleUI_Reflected, iconImage, GetBattleTextQueueID(hitNumber), hitNumber);
	}

	public void ShowInvulnerableTextTargetingThis (int hitNumber = -1)
	{
		BattleTextManager.StartWorldText(battleChar.GetFixedMidPoint(0), "status", ScriptLocalization.TXT_SCRIPTS_BattleUI_Invulnerable, GetBattleTextQueueID(hitNumber), hitNumber);
	}

	public void ShowMissTextTargetingThis (int hitNumber = -1)
	{
		BattleTextManager.StartWorldText(battleChar.GetFixedMidPoint(0), "evasion", ScriptLocalization.TXT_SCRIPTS_BattleUI_Miss, GetBattleTextQueueID(hitNumber), hitNumber);
	}

	public void ShowReviveTextTargetingThis(int hitNumber = -1)
	{
		BattleTextManager.StartWorldText(battleChar.GetFixedMidPoint(0), "heal", ScriptLocalization.TXT_SCRIPTS_BattleUI_Revive, GetBattleTextQueueID(hitNumber), hitNumber);
	}

	/// <summary>
	/// Rounds the amount and lowers hp, though guild titans keep their hp. hp is floored at 0, or
	/// at 1 for heroes in a tutorial battle that is neither the intro nor PvP. Listeners are then
	/// notified and the hit plays. Example: 50 hp taking 80.4 damage rounds to 80 and ends at 0, or
	/// at 1 under tutorial protection.
	/// </summary>
	public void ApplyDamage(BattleCharacter caster, float amount, bool triggerHit, string breakdown, int hitNumber = -1)
	{
		bool wasDead = character.isDead;
		// wasWounded means hp was at 1 before this hit; under tutorial protection such a hit shows
		// a miss.
		bool wasWounded = Mathf.Approximately(character.hp, 1);

		float roundedDamage = Mathf.Round(amount);

		breakdown += "rounded: " + roundedDamage + "\n";

		if (!character.isGuildTitan)
			character.hp -= roundedDamage;
		bool invuln = isHeroTeam && IntroTutorialManager.isTutorial && !IntroTutorialManager.isIntroBattle && (BattleInitData.pvpID <= 0);
		character.hp = Math.Max(character.hp, invuln ? 1.0f: 0);

		Debug.Log("Damage breakdown: \n" + breakdown + "\n final health of target character " + character.hp);

		if(menu_BattleOptions.s_FullDamageBreakdownOn)
		{
			PopupManager.Instance().NewOkayPopup("Full Damage Breakdown", breakdown);
		}

		// Kill bookkeeping runs only on the alive-to-dead transition, so further hits on a dead
		// character are not counted again.
		if (!wasDead && character.isDead)
		{
			BattleManager.Instance().charactersKilledThisTurn.Add(this);
			BattleManager.Instance().OnCharacterKilled(this);
		}

		if (invuln && wasWounded)
		{
			ShowMissTextTargetingThis();
		}

		if (character.isBoss && onBossHPUpdate != null)
		{
			onBossHPUpdate(character.hp);
		}

		// Thresholds are checked once hp is final, guild titans included even though their hp did
		// not change.
		ThresholdEffect.CheckThresholds(character, hitNumber);

		// Listeners receive the rounded damage as an int even when hp was floored or left
		// unchanged.
		BattleManager.OnDamageApplied(caster, this, (int)roundedDamage);
		QuestManager.Instance.OnDamageApplied(caster, this, (int)roundedDamage);
		
		// trigger hit animation
		if (triggerHit)
		{
			// A fatal hit switches the animator to dead before the hit trigger fires.
			if (character.isDead)
				battleChar.SetAnimatorDead(true);

			battleChar.TriggerAnimatorHit();
		}
	}

	/// <summary>
	/// Does nothing for dead characters, which Revive handles. The heal is rounded and hp clamped
	/// to maxHP: 900 of 1000 hp plus 250.6 gives 251 and ends at 1000.
	/// </summary>
	public void ApplyHeal(float amount, bool triggerBuff, string breakdown, int hitNumber)
	{
		if (character.isDead)
			return;
		
		float roundedHeal = Mathf.Round(amount);

		breakdown += "rounded: " + roundedHeal + "\n";

		character.hp += roundedHeal;
		character.hp = Mathf.Clamp(character.hp, 0, character.maxHP);

		breakdown += "(character hp clamped to maxHP)\n";

		Debug.Log("Heal amount breakdown:\n" + breakdown);

		if (menu_BattleOptions.s_FullDamageBreakdownOn)
		{
			PopupManager.Instance().NewOkayPopup("Full Heal Breakdown", breakdown);
		}

		ThresholdEffect.CheckThresholds(character, hitNumber);

		// trigger buff animation
		if (triggerBuff)
		{
			battleChar.TriggerAnimatorBuff();
		}
	}

	/// <summary>
	/// Acts only on dead characters. It re-enables the animator object that LateUpdate hides, and
	/// adds the rounded amount clamped to maxHP. It then undoes death effects and reapplies all
	/// passives, with only the permanent pet passive effects.
	/// </summary>
	public void Revive(float amount, int hitNumber = -1)
	{
		if (!character.isDead)
		{
			Debug.Log(gameObject.name + "." + GetType().Name + ".Revive: Trying to revive a character that is not dead.");
			return;
		}

		revived = true;

		battleChar.GetAnimator().gameObject.SetActive(true);

		character.hp += Mathf.Round(amount);
		character.hp = Mathf.Clamp(character.hp, 0, character.maxHP);
		
		deathHandler.UndoDeath();
		ApplyPassives(true, true);
		
		ThresholdEffect.CheckThresholds(character, hitNumber);
	}

	public bool TryLastGasp()
	{
		// Iterates an array copy, so changes to the effect list during OnDeath do not change which
		// effects are visited.
		Effect[] effects = character.GetAllEffects(false).ToArray();
		bool tryLastGasp = false;
		for (int i = 0; i < effects.Length; i++)
		{
			// OnDeath is evaluated before the OR, so it runs for every effect even after one has
			// returned true.
			tryLastGasp = effects[i].OnDeath() || tryLastGasp;
		}
		return tryLastGasp;
	}

	/// <summary>
	/// Logs but continues when the character is alive. Only the first Deathless effect is
	/// triggered, and its presence alone returns true.
	/// </summary>
	public bool TryReincarnate()
	{
		if (!character.isDead)
			Debug.LogError("BattleCharacter.TryReincarnate: Trying to reincarnate a character which is not dead.");

		List<Effect> effects = character.GetEffectsOfType(EffectType.Deathless);
		if (effects.Count > 0)
		{
			DeathlessEffect deathless = (DeathlessEffect)effects[0];

			deathless.OnDeath();
			
			return true;
		}
		
		return false;
	}

	private void Awake()
	{
		// Searches inactive children too; BattleChar below is found only on active objects.
		deathHandler = GetComponentInChildren<DeathEffects2>(true);
		if (deathHandler == null)
		{
			Debug.LogError(string.Format("BattleCharacter.Awake: Cannot find DeathEffects2 component on character {0}.", name), gameObject);
		}
		
		battleChar = GetComponentInChildren<BattleChar>();
		if (battleChar == null)
		{
			Debug.LogError(string.Format("BattleCharacter.Awake: Cannot find BattleChar component on character {0}.", name), gameObject);
			return;
		}
		// Links the BattleChar back to this component; this is skipped when it is missing.
		battleChar.battleCharacter = this;
	}

	/// <summary>
	/// Also hides the animator object once death effects finish: when the character is missing, or
	/// dead with the death handler reporting dead and no longer dying.
	/// </summary>
	private void LateUpdate()
	{
		if (m_ValueUpdateRequired)
		{
			if (m_ValueUpdateFrame)
			{
				m_ValueUpdateRequired = false;
				m_ValueUpdateFrame = false;
			}
			else
				m_ValueUpdateFrame = true;
		}

		if (character == null || character.isDead)
		{
			if (character == null || (deathHandler != null && character.isDead && deathHandler.IsDead() && !deathHandler.IsDying()))
			{
				battleChar.GetAnimator().gameObject.SetActive(false);
			}
		}
	}

	#endregion

	public override string ToString()
	{
		// Wraps the base string in braces and appends the character id, or the object name when no
		// character is set.
		return String.Format("{{{0}}} {1}", base.ToString(), character != null ? character.id : name);
	}
}
