// The battle's rules on units built as a battle builds them (CharSetup): the turn order and what each
// family of effects does to a unit's stats or health, run through the game's own skills and effects.
// The tables the rules read are filled by the test, so each number follows from the rows here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test builds its units through CharSetup and casts through SkillManager, so these asserts
/// exercise the game's own battle code on the small tables filled below.
/// </summary>
public class BattleRulesTests : GameTest
{
	/// <summary>
	/// The static tables are reset and then refilled with this file's rows, so every test starts
	/// from the same known rows whatever ran before.
	/// </summary>
	public BattleRulesTests()
	{
		GSStaticDataManager.Reset();
		FillTables();
	}

	/// <summary>
	/// The reset runs before base.Dispose so that these hand-made rows do not stay in the static
	/// tables for other test classes.
	/// </summary>
	public override void Dispose()
	{
		GSStaticDataManager.Reset();
		base.Dispose();
	}

	// ---- the tables ----

	static GSEffectType Type(string id, EffectType type, StatType stat, bool beneficial = false, bool detrimental = false, int maxStacks = -1)
	{
		// An effect type tags an effect with its family and the stat it touches; the stack limit
		// of 3 is set only on buffs, debuffs and poison.
		return new GSEffectType { id = id, type = type, statAffected = stat, isBeneficial = beneficial, isDetrimental = detrimental, maxStacks = maxStacks };
	}

	/// <summary>
	/// With StatType.flatValue as source the fraction is the raw amount, and with fractionValue it
	/// is a share of the stat; duration 0 means an instant effect.
	/// </summary>
	static GSEffect Eff(string id, string typeID, StatType affected, StatType source, float fraction, int duration = 0, EffectTargetType to = EffectTargetType.Target)
	{
		return new GSEffect { id = id, typeID = typeID, statAffected = affected, statSource = source, statSourceFraction = fraction, duration = duration, statAffectedTarget = to };
	}

	static GSSkill Row(string id, string effect, SkillTargetType target = SkillTargetType.Enemies, int cooldown = 0)
	{
		// Every row made here is single-target with its one effect at full weight, and its skillID
		// equals its id so the Hero rows can name it.
		return new GSSkill { id = id, skillID = id, effect1 = effect, fraction1 = 1f, numTargets = 1, targetType = target, cooldown = cooldown, aiUsable = true };
	}

	static void FillTables()
	{
		// ToDictionary keys each row by id and throws on a duplicate id, so a repeated row fails
		// the constructor.
		GSStaticData<GSEffectType>.RuntimeFill(new[]
		{
			Type("Damage", EffectType.Damage, StatType.hp),
			Type("Heal", EffectType.Heal, StatType.hp, beneficial: true),
			Type("Buff", EffectType.Buff, StatType.damage, beneficial: true, maxStacks: 3),
			Type("BuffSpeed", EffectType.Buff, StatType.speed, beneficial: true, maxStacks: 3),
			Type("Debuff", EffectType.Debuff, StatType.defense, detrimental: true, maxStacks: 3),
			Type("Poison", EffectType.Poison, StatType.hp, detrimental: true, maxStacks: 3),
			Type("Shield", EffectType.Shield, StatType.shield, beneficial: true),
			Type("Regenerate", EffectType.Regenerate, StatType.hp, beneficial: true),
			Type("Revive", EffectType.Revive, StatType.hp, beneficial: true),
			Type("Stun", EffectType.Stun, StatType.none, detrimental: true),
			Type("Silence", EffectType.Silence, StatType.none, detrimental: true),
		}.ToDictionary(x => x.id));

		// These ids are what the skill rows below name in effect1.
		GSStaticData<GSEffect>.RuntimeFill(new[]
		{
			// Flat values: the amount is the fraction itself, so the numbers below are exact.
			Eff("hit", "Damage", StatType.hp, StatType.flatValue, 100f),
			Eff("mend", "Heal", StatType.hp, StatType.flatValue, 150f),
			Eff("rage", "Buff", StatType.damage, StatType.fractionValue, 0.5f, 2),
			Eff("haste", "Buff", StatType.speed, StatType.fractionValue, 0.75f, 2),
			Eff("sunder", "Debuff", StatType.defense, StatType.fractionValue, 0.5f, 2),
			Eff("venom", "Poison", StatType.hp, StatType.flatValue, 40f, 2),
			Eff("ward", "Shield", StatType.shield, StatType.flatValue, 50f, 2),
			Eff("renew", "Regenerate", StatType.hp, StatType.flatValue, 30f, 2),
			Eff("rise", "Revive", StatType.hp, StatType.maxHp, 0.5f),
			Eff("daze", "Stun", StatType.none, StatType.none, 0f, 1),
			Eff("hush", "Silence", StatType.none, StatType.none, 0f, 1),
		}.ToDictionary(x => x.id));

		// mend4 is written out in full because Row always sets numTargets to 1.
		GSStaticData<GSSkill>.RuntimeFill(new[]
		{
			Row("strike", "hit"),
			Row("mend", "mend", SkillTargetType.Allies, 2),
			new GSSkill { id = "mend4", skillID = "mend4", effect1 = "mend", fraction1 = 1f, numTargets = 4, targetType = SkillTargetType.Allies, cooldown = 2, aiUsable = true },
			Row("rage", "rage", SkillTargetType.Allies, 2),
			Row("haste", "haste", SkillTargetType.Allies, 2),
			Row("sunder", "sunder", SkillTargetType.Enemies, 2),
			Row("venom", "venom", SkillTargetType.Enemies, 2),
			Row("ward", "ward", SkillTargetType.Allies, 2),
			Row("renew", "renew", SkillTargetType.Allies, 2),
			Row("rise", "rise", SkillTargetType.Allies, 3),
			Row("daze", "daze", SkillTargetType.Enemies, 3),
			Row("hush", "hush", SkillTargetType.Enemies, 3),
		}.ToDictionary(x => x.id));

		// Only speed differs in a way the tests depend on: 150, 120, 100 and 80 decide the turn
		// order, and all four share defense 0.2.
		GSStaticData<GSCharacter>.RuntimeFill(new[]
		{
			Hero("knight", 1, 120f, 0.2f, "strike", "rage"),
			Hero("archer", 2, 150f, 0.2f, "strike", "venom"),
			Hero("priest", 3, 100f, 0.2f, "strike", "mend"),
			Hero("brute", 4, 80f, 0.2f, "strike", "sunder"),
		}.ToDictionary(x => x.id));
	}

	static GSCharacter Hero(string id, int classID, float speed, float defense, string skill1, string skill2)
	{
		// Crit is 0, so the exact health figures the tests assert do not depend on a critical
		// roll.
		return new GSCharacter
		{
			id = id, classID = classID, name = id, rarity = 1, affinity = "Gaea", race = "human",
			speed = speed, crit = 0f, critDamage = 1.5f, defense = defense,
			fractionAttack = 0.4f, fractionDefense = 0.3f, fractionWill = 0.3f,
			skillID1 = skill1, skillID2 = skill2,
		};
	}

	// A skill with a cooldown is stronger by the property of its cooldown.
	static float Cooldown(int turns)
	{
		// The multiplier is read from the game's properties under a key built from the turn count,
		// so Cooldown(2) reads "cooldown 2 multiplier". The tests' own figures take it as 1.5, for
		// example ward's 50 becoming 75.
		return GSProperties.ByIdAsFloat("cooldown " + turns + " multiplier");
	}

	// ---- units and their turns ----

	static BattleCharacter Unit(string heroID, bool heroTeam, int slot = 0)
	{
		// The Character is made from the table row and then placed on a team and slot the way a
		// battle places it.
		Character character = Character.FromCharacter(GSStaticData<GSCharacter>.ByID(heroID), 0, 1);
		return new CharSetup().CreateBattleCharacter(character, heroTeam, slot);
	}

	// The unit's own skill, or the skill as cast by the unit.
	static Skill SkillOf(BattleCharacter unit, string skillID)
	{
		// Falling back to the table lets a unit cast a skill it does not own, such as the brute's
		// haste, with its own character as the caster.
		Skill own = unit.activeSkills.FirstOrDefault(x => x.skillID == skillID);
		return own ?? Skill.FromStaticSkill(GSStaticData<GSSkill>.ByID(skillID), unit.character);
	}

	// Uses skill as a battle turn does, and runs the frames it takes.
	static void Use(BattleCharacter caster, BattleCharacter target, Skill skill)
	{
		// The coroutine is wrapped so that the flag flips only after startSkill has finished.
		// Frames then run until that happens or 300 frames pass, and the assert makes a stuck
		// skill fail here rather than let later asserts read a half-applied state.
		bool done = false;
		caster.StartCoroutine(Then(new SkillManager().startSkill(caster, target, skill, null, true), () => done = true));
		PlayerLoop.RunUntil(() => done, 300);
		Assert.True(done, "the skill's action ended");
	}

	static IEnumerator Then(IEnumerator routine, Action after)
	{
		// Yielding the inner routine waits for it to run to its end, so after() marks the end of
		// the whole action.
		yield return routine;
		after();
	}

	// A whole turn of unit: its effects count down as it starts, and tick as it ends.
	static void PassTurn(BattleCharacter unit)
	{
		// The order matters: durations count down at the turn's start, and poison or regeneration
		// ticks in the ending coroutine.
		unit.newTurnStarting(unit);
		bool done = false;
		unit.StartCoroutine(Then(unit.currentTurnEnding(unit), () => done = true));
		PlayerLoop.RunUntil(() => done, 300);
		Assert.True(done, "the turn ended");
	}

	// A unit made for a battle and dropped after it is not kept alive by its pet listeners.
	[Fact]
	public void AUnitNoLongerHeldIsCollected()
	{
		// The Character is made in a separate non-inlined method so no local here still holds it.
		// Collecting, waiting for finalizers, and collecting again also frees anything only a
		// finalizer was keeping.
		WeakReference<Character> unit = MadeAndDropped();
		GC.Collect();
		GC.WaitForPendingFinalizers();
		GC.Collect();
		Assert.False(unit.TryGetTarget(out _));
	}

	/// <summary>
	/// NoInlining stops the JIT from merging this frame into the caller, where the object could
	/// stay reachable.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	static WeakReference<Character> MadeAndDropped()
	{
		return new WeakReference<Character>(Character.FromCharacter(GSStaticData<GSCharacter>.ByID("knight"), 0, 1));
	}

	[Fact]
	public void TheFastestActsFirstAndSpeedChangesReorderTheNextRound()
	{
		BattleCharacter knight = Unit("knight", true, 0);   // speed 120
		BattleCharacter archer = Unit("archer", false, 0);  // speed 150
		BattleCharacter priest = Unit("priest", true, 1);   // speed 100
		BattleCharacter brute = Unit("brute", false, 1);    // speed 80

		CharTurnManager turns = new GameObject("turns").AddComponent<CharTurnManager>();
		// The list is passed in no particular order, and OnWaveStart sorts it by speed, fastest
		// first: 150, 120, 100, 80.
		turns.OnWaveStart(new List<BattleCharacter> { brute, priest, knight, archer });
		Assert.Equal(new[] { archer, knight, priest, brute }, turns.sortedCharacters);

		// The brute hastes itself during the round: the order of the next round follows.
		Use(brute, brute, SkillOf(brute, "haste"));
		// Haste's 0.75 share raises 80 to 140. Note that the assert expects no cooldown scaling on
		// this fractional buff.
		Assert.Equal(140f, brute.character.Speed, 3);                      // 80 * 1.75
		// The sorted list for the round already under way is left as it was.
		Assert.Equal(brute, turns.sortedCharacters.Last());                // this round stays as it was
		// Moving to the next round re-sorts by the new speeds: 150, 140, 120, 100.
		turns.currentRound++;
		Assert.Equal(new[] { archer, brute, knight, priest }, turns.sortedCharacters);
	}

	[Fact]
	public void AHeroActsBeforeAnEnemyAlikeInSpeedAndRarity()
	{
		// Both units use the knight row, so speed and rarity tie and only the team can decide the
		// order.
		BattleCharacter enemy = Unit("knight", false, 0);
		BattleCharacter hero = Unit("knight", true, 0);

		CharTurnManager turns = new GameObject("turns").AddComponent<CharTurnManager>();
		turns.OnWaveStart(new List<BattleCharacter> { enemy, hero });
		Assert.Equal(new[] { true, false }, turns.sortedCharacters.Select(x => x.isHeroTeam));
	}

	[Fact]
	public void DirectDamageIsCutByTheTargetsDefense()
	{
		BattleCharacter knight = Unit("knight", true);
		BattleCharacter brute = Unit("brute", false);
		float full = brute.character.hp;
		// A new unit starts at full health.
		Assert.Equal(brute.character.maxHP, full);

		// Strike has no cooldown, so its flat 100 is cut only by defense 0.2, leaving 80.
		Use(knight, brute, SkillOf(knight, "strike"));
		// 100 damage, defense 0.2
		Assert.Equal(full - 80f, brute.character.hp);
	}

	[Fact]
	public void ABuffRaisesAStatAndADebuffLowersOneUntilTheyWearOff()
	{
		BattleCharacter knight = Unit("knight", true);
		BattleCharacter brute = Unit("brute", false);

		// Rage's 0.5 share lifts the damage multiplier from 1 to 1.5.
		Use(knight, knight, SkillOf(knight, "rage"));
		Assert.Equal(1.5f, knight.character.damageMultiplier, 3);
		// Sunder halves defense, from 0.2 to 0.1.
		Use(brute, knight, SkillOf(brute, "sunder"));
		Assert.Equal(0.1f, knight.character.Defense, 3);

		// Both last two of the knight's turns.
		PassTurn(knight);
		Assert.Equal(1.5f, knight.character.damageMultiplier, 3);
		PassTurn(knight);
		Assert.Equal(1f, knight.character.damageMultiplier, 3);
		Assert.Equal(0.2f, knight.character.Defense, 3);
		Assert.Empty(knight.character.GetAllEffects());
	}

	[Fact]
	public void AStatusBarKeepsAnEffectsPanelWhileTheEffectStays()
	{
		BattleCharacter knight = Unit("knight", true);
		BattleCharacter brute = Unit("brute", false);
		DMStatusBar bar = new GameObject("status").AddComponent<DMStatusBar>();
		bar.SetBattleCharacter(knight);
		// Panels are looked up under the bar's status-panel child, inactive ones included, so a
		// hidden leftover panel would still be counted.
		Func<DMStatusPanel[]> panels = () => bar.transform.Find("m_StatusPanelParent").GetComponentsInChildren<DMStatusPanel>(true);

		Use(knight, knight, SkillOf(knight, "rage"));
		// A few frames are run so the bar can catch up with the effect that was just added.
		PlayerLoop.RunFrames(30);
		DMStatusPanel rage = panels().Single();

		// Hurt, and a turn of the rage gone: the same panel shows it.
		Use(brute, knight, SkillOf(brute, "strike"));
		PassTurn(knight);
		PlayerLoop.RunFrames(30);
		Assert.Same(rage, panels().Single());
	}

	[Fact]
	public void PoisonHurtsItsHolderAtTheEndOfEachOfItsTurns()
	{
		BattleCharacter archer = Unit("archer", false);
		BattleCharacter knight = Unit("knight", true);
		float full = knight.character.hp;

		Use(archer, knight, SkillOf(archer, "venom"));
		Assert.Equal(full, knight.character.hp);          // nothing until the knight's turn ends

		// 40 × 1.5 for venom's cooldown is 60, and defense 0.2 leaves 48 a tick.
		float tick = 40f * Cooldown(2) * 0.8f;               // 48, less defense 0.2
		// Poison ticks only when its holder's turn ends, not the caster's.
		PassTurn(archer);                                    // not the holder's turn
		Assert.Equal(full, knight.character.hp);
		PassTurn(knight);
		Assert.Equal(full - tick, knight.character.hp);
		PassTurn(knight);
		Assert.Equal(full - 2 * tick, knight.character.hp);
		// With its duration of 2 used up, the third turn deals nothing and removes the poison.
		PassTurn(knight);                                    // two turns, then gone
		Assert.Equal(full - 2 * tick, knight.character.hp);
		Assert.False(knight.character.HasEffect(EffectType.Poison));
	}

	[Fact]
	public void AShieldTakesDamageBeforeHealth()
	{
		BattleCharacter priest = Unit("priest", true);
		BattleCharacter brute = Unit("brute", false);
		float full = priest.character.hp;

		Use(priest, priest, SkillOf(priest, "ward"));
		// Ward's flat 50 scaled by 1.5.
		float shield = 50f * Cooldown(2);                     // 75
		Assert.Equal(shield, priest.character.shield);

		// The 80 of damage empties the 75 of shield and removes the effect, so only 5 reaches
		// health.
		Use(brute, priest, SkillOf(brute, "strike"));        // 80 after defense: 75 to the shield
		Assert.False(priest.character.HasEffect(EffectType.Shield));
		Assert.Equal(full - (80f - shield), priest.character.hp);
	}

	[Fact]
	public void HealsRestoreHealthUpToTheMaximumAndRegenerationTicks()
	{
		BattleCharacter priest = Unit("priest", true);
		BattleCharacter knight = Unit("knight", true, 1);
		float full = knight.character.hp;
		// 150 × 1.5; starting 300 below full, the first mend leaves the knight 75 short, and the
		// second is capped at maxHP.
		float heal = 150f * Cooldown(2);                      // 225
		knight.character.hp = full - 300f;

		Use(priest, knight, SkillOf(priest, "mend"));
		Assert.Equal(full - 300f + heal, knight.character.hp);
		Use(priest, knight, SkillOf(priest, "mend"));
		Assert.Equal(full, knight.character.hp);              // no more than its max

		// 30 × 1.5; regeneration is not reduced by defense, and like poison it ticks at the
		// holder's turn end for 2 turns.
		float tick = 30f * Cooldown(2);                       // 45 a turn
		knight.character.hp = full - 100f;
		Use(priest, knight, SkillOf(priest, "renew"));
		PassTurn(knight);
		Assert.Equal(full - 100f + tick, knight.character.hp);
		PassTurn(knight);
		Assert.Equal(full - 100f + 2 * tick, knight.character.hp);
		PassTurn(knight);
		Assert.Equal(full - 100f + 2 * tick, knight.character.hp);
	}

	[Fact]
	public void AFourTargetSpecialHealsByTheMultiRandomShare()
	{
		BattleCharacter priest = Unit("priest", true);
		BattleCharacter knight = Unit("knight", true, 1);
		float full = knight.character.hp;
		knight.character.hp = full - 300f;

		Use(priest, knight, SkillOf(priest, "mend4"));
		// The 225 a single-target mend gives is scaled by 0.6 for a four-target special, so 135 is
		// restored.
		Assert.Equal(full - 300f + 150f * Cooldown(2) * 0.6f, knight.character.hp, 3);   // 225, at "multi-random 4 multiplier"
	}

	[Fact]
	public void AReviveRaisesTheFallenWithAShareOfTheirHealth()
	{
		BattleCharacter priest = Unit("priest", true);
		BattleCharacter knight = Unit("knight", true, 1);
		Skill rise = SkillOf(priest, "rise");

		// Revive does nothing to a living unit, which stays at full health.
		Use(priest, knight, rise);                            // the living are left alone
		Assert.Equal(knight.character.maxHP, knight.character.hp);

		// Setting hp to 0 is enough to make the unit count as dead.
		knight.character.hp = 0f;
		Assert.True(knight.character.isDead);
		Use(priest, knight, rise);
		Assert.False(knight.character.isDead);
		// Half of maxHP, scaled by the 3-turn cooldown multiplier and rounded to a whole number.
		Assert.Equal(Mathf.Round(knight.character.maxHP * 0.5f * Cooldown(3)), knight.character.hp);
	}

	[Fact]
	public void AStunLeavesItsHolderInactiveAndSilenceLocksItsSkills()
	{
		BattleCharacter brute = Unit("brute", false);
		BattleCharacter knight = Unit("knight", true);

		Use(brute, knight, SkillOf(brute, "daze"));
		// Daze lasts 1 turn, so one whole turn of the knight clears it.
		Assert.True(knight.character.IsRenderedInactive());
		PassTurn(knight);
		Assert.False(knight.character.IsRenderedInactive());

		Use(brute, knight, SkillOf(brute, "hush"));
		// Only the start of a turn is run here, so the silence from hush is still on when the
		// skills are checked.
		knight.newTurnStarting(knight);
		// The basic attack stays usable; the other skills are silenced.
		Assert.True(knight.activeSkills[0].IsUseable());
		Assert.True(knight.activeSkills[1].IsSilenced());
		Assert.False(knight.activeSkills[1].IsUseable());
	}
}
