/*
 * Wraps static character data as a live unit with experience, rank, awakening keys, an equipped
 * pet and a list of battle effects, and derives its combat stats from these. FromCharacter builds
 * each instance by a JSON copy of a GSCharacter, assigns a unit ID and full or given HP, and hooks
 * the instance to PetManager events. Stats flow from power, which mixes level, awakening and rank
 * through configurable curves, into defense, attack, will, skill power and max HP. Each of these
 * passes through ApplyStatAdjustments, which folds in pet stats, buffs and debuffs, and several
 * results are cached and keyed on effectsHash. StartNewPreview and EndPreview bound a preview mode
 * that redirects effect, HP, shield and affinity override reads and writes to copies, so damage
 * and healing can be tried without touching the real state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ServerObjects;
using UnityEngine;

public class Character : GSCharacter
{
	public static readonly int TEMP_UNIT_ID = -1;

	/// <summary>
	/// Source of temporary unit IDs shared by all instances; FromCharacter hands out its current
	/// value and then decrements it, so temporary IDs are negative and cannot equal a passed-in ID
	/// of zero or more.
	/// </summary>
	private static int _tempUnitIDs = -1;

	public int unitID { get; set; }

	public int rank;

	/// <summary>
	/// This overrides power when it is a positive nonzero value.
	/// </summary>
	public float powerOverride;

	public float aiOverride = -1f;

	public float baseDamageMultiplier = 1f;

	public bool useSkillsInSequence;

	public string battleEnemyID;

	protected string affinityOverride;

	/// <summary>
	/// Maps key IDs to quantities; awakenedLevel derives the awakening level from it through
	/// DB.AwakenDB, and AddUnitKey and HasKey grow and read it.
	/// </summary>
	public Dictionary<int, int> unitKeys;

	public int entersOnWave;

	public BattleInitChar.BossType bossType { get; set; }

	public string currentAffinity
	{
		get
		{
			// Both the preview and the real override fall back to the base affinity when null, so
			// setting null clears an override.
			if (InPreview())
			{
				if (affinityOverridePreview == null)
				{
					return affinity;
				}
				return affinityOverridePreview;
			}
			if (affinityOverride == null)
			{
				return affinity;
			}
			return affinityOverride;
		}
		set
		{
			// Null skips validation so an override can be cleared; an unknown ID is logged and the
			// old value is kept.
			if (value != null && !GSStaticData<GSAffinity>.IDExists(value))
			{
				Debug.LogError(Core.Str.Build("GSCharacter.currentAffinity.set: Trying to set invalid affinity \"", value, "\"."));
				return;
			}
			// During a preview the write goes only to the preview slot, which StartNewPreview
			// seeds from the real override and which is no longer read once EndPreview runs.
			if (InPreview())
			{
				affinityOverridePreview = value;
			}
			else
			{
				affinityOverride = value;
			}
		}
	}

	/// <summary>
	/// Looks up a property whose ID is the lower-cased current affinity followed by " icon".
	/// </summary>
	public override string affinityImage => GSProperties.ByIdAsString(currentAffinity.ToLower() + " icon");

	public int displayExp
	{
		get
		{
			// Shows whichever is larger, so a display value set ahead of the real experience wins
			// until the real value catches up; SetExperience resets it to -1 so the real value
			// shows.
			if (displayExperience > experience)
			{
				return displayExperience;
			}
			return experience;
		}
		set
		{
			displayExperience = value;
		}
	}

	public bool isMaxRank => rank >= maxRank;

	public override Color rarityColor
	{
		get
		{
			// At max rank the colour of the next rarity tier is used, and the name and icon
			// members below follow the same rule.
			if (isMaxRank)
			{
				return ColorConstants.RarityColor(rarity + 1);
			}
			return ColorConstants.RarityColor(rarity);
		}
	}

	public string rarityNameWithRank => GSCharacter.rarityNameForNumber(isMaxRank ? (rarity + 1) : rarity);

	public string rarityNameForMaxRank => GSCharacter.rarityNameForNumber(rarity + 1);

	/// <summary>
	/// Title-cases the rarity name with the current thread culture and strips spaces, so a name
	/// "super rare" gives "Ico_Rarity_SuperRare".
	/// </summary>
	public override string rarityIcon => "Ico_Rarity_" + System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(rarityNameWithRank).Replace(" ", string.Empty);

	public string maxRarityIcon => "Ico_Rarity_" + System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(rarityNameForMaxRank).Replace(" ", string.Empty);

	public string localizedDisplayRarity
	{
		get
		{
			// At max rank only the next tier's name is shown; below it the tier name is followed
			// by the rank number, and a rarity with no localization entry is logged and falls back
			// to the unlocalized name.
			if (isMaxRank && GSCharacter.localizeRarityIDSuffix.ContainsKey(rarity + 1))
			{
				return LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[rarity + 1]);
			}
			if (GSCharacter.localizeRarityIDSuffix.ContainsKey(rarity))
			{
				return string.Format("{0} {1}", LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[rarity]), rank);
			}
			Debug.LogError("GSCharacter.localizedDisplayRarity: Failed to localized rarity " + rarity + " for character " + id + " of rank " + rank + ".");
			return rarityNameWithRank;
		}
	}

	public float multiplier
	{
		get
		{
			return _multiplier;
		}
		set
		{
			// Changing either multiplier changes maxHP, so HP is rescaled to keep the same
			// fraction of the new maximum.
			_multiplier = value;
			UpdateHPForMaxHPChange();
		}
	}

	/// <summary>
	/// Multiplier for health only.
	/// </summary>
	public float healthMultiplier
	{
		get
		{
			return _healthMultiplier;
		}
		set
		{
			_healthMultiplier = value;
			UpdateHPForMaxHPChange();
		}
	}

	protected float _multiplier = 1f;

	protected float _healthMultiplier = 1f;

	public static Character FromCharacter(GSCharacter character, int exp, int rank, int unitID = -1, Dictionary<int, int> unitKeys = null, float currentHp = -1f, BattleInitChar.BossType bossType = BattleInitChar.BossType.NotBoss, int entersOnWave = 0)
	{
		// A JSON round trip copies the serializable state of the static character into a new
		// Character; members of Character marked JsonIgnore are not filled from it.
		string json = Newtonsoft.Json.JsonConvert.SerializeObject(character);
		Character newCharacter = Newtonsoft.Json.JsonConvert.DeserializeObject<Character>(json);
		// Assigned directly rather than through the JSON copy.
		newCharacter.localizedRace = character.localizedRace;
		newCharacter.experience = exp;
		newCharacter.rank = rank;
		newCharacter.unitKeys = ((unitKeys != null) ? unitKeys : new Dictionary<int, int>());
		newCharacter.bossType = bossType;
		newCharacter.entersOnWave = entersOnWave;
		int newUnitID;
		// A non-negative ID is kept; otherwise a fresh temporary ID is taken, so the first two
		// calls without an ID get -1 and then -2.
		if (unitID >= 0)
		{
			newUnitID = unitID;
		}
		else
		{
			newUnitID = _tempUnitIDs;
			_tempUnitIDs = newUnitID - 1;
		}
		newCharacter.unitID = newUnitID;
		// Once the counter reaches int.MinValue it restarts at -1, so temporary IDs stay negative
		// without overflowing.
		if (_tempUnitIDs <= int.MinValue)
		{
			_tempUnitIDs = -1;
		}
		// Effects start empty and the hash is taken for that empty list before HP is set, so maxHP
		// here carries no battle effects; a currentHp of zero or more is rounded, and a negative
		// one means full HP.
		newCharacter.effects = new List<Effect>();
		newCharacter.effectsHash = newCharacter.GetEffectsHash();
		newCharacter.hp = ((currentHp >= 0f) ? Mathf.Round(currentHp) : newCharacter.maxHP);
		// Each instance subscribes to static PetManager events so its cached pet is dropped when
		// pets change. The handlers hold it weakly, so it can be collected; the finalizer removes them.
		WeakReference<Character> weakCharacter = new WeakReference<Character>(newCharacter);
		newCharacter._onAnyUpdate = delegate (List<Pet> pets, string source) { Character c; if (weakCharacter.TryGetTarget(out c)) c.PetsUpdated(pets, source); };
		newCharacter._onPetActivated = delegate (Pet pet, string source) { Character c; if (weakCharacter.TryGetTarget(out c)) c.PetActivated(pet, source); };
		PetManager.OnAnyUpdate += newCharacter._onAnyUpdate;
		PetManager.OnPetActivated += newCharacter._onPetActivated;
		return newCharacter;
	}

	public Character CreateCleanDuplicate()
	{
		// Rebuilds from the static data by id, so effects and preview state are dropped while
		// experience, rank, unit ID, keys, boss type and wave carry over; the current maxHP, with
		// any adjustments, becomes the new HP.
		Character character = FromCharacter(GSStaticData<GSCharacter>.ByID(id), experience, rank, unitID, unitKeys, maxHP, bossType, entersOnWave);
		if (overridePet != null)
		{
			character.OverridePet(overridePet);
		}
		return character;
	}

	public void SetExperience(int experience)
	{
		this.experience = experience;
		displayExperience = -1;
	}

	public int GetExperience()
	{
		return experience;
	}

	/// <summary>
	/// Unhooks the PetManager handlers added in FromCharacter once the weakly held instance is
	/// collected.
	/// </summary>
	~Character()
	{
		PetManager.OnAnyUpdate -= _onAnyUpdate;
		PetManager.OnPetActivated -= _onPetActivated;
	}

	public int level
	{
		get
		{
			// Recomputed when experience or the effects hash changes, or after ClearCache sets the
			// -1 sentinel; level effects can raise or lower the value before it is floored.
			if (effectsHash != _levelCacheEffectsHash || experience != _levelCacheForExp || _level < 1)
			{
				_level = GSLevelExperience.levelFromExperience(rarity, experience);
				_level = Mathf.FloorToInt(ApplyStatAdjustments(StatType.level, _level));
				_levelCacheForExp = experience;
				_levelCacheEffectsHash = effectsHash;
			}
			return _level;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public List<Skill> skills
	{
		get
		{
			// Rebuilt when ClearCache nulls the list or the awakening level differs from the one
			// the cache was built for.
			int currentAwakenLevel = awakenedLevel;
			if (_skills == null || currentAwakenLevel != skillCacheAwakenLevel)
			{
				_skills = new List<Skill>();
				foreach (KeyValuePair<string, List<GSSkill>> rawSkill in rawSkills)
				{
					List<GSSkill> skillLine = rawSkill.Value;
					// Each skill line keeps its version with the highest awakenLevel not above the
					// current level; for versions at 0, 2 and 4 and awakening 3, the level 2
					// version is used. A line whose lowest version is above the current level adds
					// nothing, unless skillsOverridden raises the level for that line to its
					// lowest version.
					int min = skillLine.Min((GSSkill x) => x.awakenLevel);
					int awakenToUse = currentAwakenLevel;
					if (skillsOverridden)
					{
						awakenToUse = Mathf.Max(currentAwakenLevel, min);
					}
					GSSkill staticSkill = skillLine.Where((GSSkill x) => x.awakenLevel <= awakenToUse).OrderByDescending((GSSkill x) => x.awakenLevel).FirstOrDefault();
					if (staticSkill != null)
					{
						_skills.Add(Skill.FromStaticSkill(staticSkill, this));
					}
				}
				skillCacheAwakenLevel = currentAwakenLevel;
			}
			return _skills;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public int maxAwakeningLevel
	{
		get
		{
			// Starts at -1 and becomes the highest awakenLevel across all skill versions; with no
			// skill versions it stays -1 and is rescanned on each call.
			if (_maxAwakenLevel < 0)
			{
				foreach (List<GSSkill> skillLine in rawSkills.Values)
				{
					foreach (GSSkill item in skillLine)
					{
						_maxAwakenLevel = Mathf.Max(_maxAwakenLevel, item.awakenLevel);
					}
				}
			}
			return _maxAwakenLevel;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public bool canAwaken
	{
		get
		{
			// Awakening needs a crafting recipe for the next level; only requirements of type 1
			// are checked, each against the current user's item count, and a missing recipe is
			// logged and blocks awakening.
			if (awakenedLevel >= maxAwakeningLevel)
			{
				return false;
			}
			int awakeningCraftingID = DB.AwakenDB.GetAwakeningCraftingID(classID, awakenedLevel + 1);
			List<GSCraftingRequirement> craftingRequirement = DB.CraftingDB.GetCraftingRequirement(awakeningCraftingID);
			if (craftingRequirement == null)
			{
				Debug.LogWarning(Core.Str.Build(name, " GSCharacter.canAwaken not crafting requirements for crafting id ", awakeningCraftingID.ToString()));
				return false;
			}
			foreach (GSCraftingRequirement item in craftingRequirement)
			{
				if (item.craftingReqType == 1 && (!BlitzHelper.currentUser.items.ContainsKey(item.reqKey) || BlitzHelper.currentUser.items[item.reqKey] < item.reqVal))
				{
					return false;
				}
			}
			return true;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public bool canRankUp
	{
		get
		{
			// Needs rank-up costs for this character and enough of its token item among the
			// current user's items.
			if (rank >= maxRank)
			{
				return false;
			}
			GSCharacterRankUp rankUpCosts = GSCharacterRankUp.GetRankUpCosts(this);
			if (rankUpCosts == null)
			{
				Debug.LogError(string.Concat("Character.canRankUp: Cannot find rank up costs for character with id \"", id, "\", rarity ", rarity, " and rank ", rank, "."));
				return false;
			}
			return BlitzHelper.currentUser.items.ContainsKey(tokenItemID) && BlitzHelper.currentUser.items[tokenItemID] >= rankUpCosts.tokenQuantity;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public Skill nextAwakeningSkill
	{
		get
		{
			// Returns the first skill version, across lines in dictionary order, that unlocks at
			// the next awakening level, or null if none does.
			foreach (List<GSSkill> skillLine in rawSkills.Values)
			{
				GSSkill staticSkill = skillLine.Find((GSSkill x) => x.awakenLevel == awakenedLevel + 1);
				if (staticSkill != null)
				{
					return Skill.FromStaticSkill(staticSkill, this);
				}
			}
			return null;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public Skill friendshipSkill
	{
		get
		{
			if (_friendshipSkill == null)
			{
				// Built once and kept until ClearCache; with no raw friendship skill it stays null
				// and the check repeats on each read.
				_friendshipSkill = ((rawFriendshipSkill != null) ? Skill.FromStaticSkill(rawFriendshipSkill, this) : null);
			}
			return _friendshipSkill;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public bool isGuildTitan => BattleInitData.isRaidEvent && isBoss;

	[Newtonsoft.Json.JsonIgnore]
	public bool isBoss => !(bossType == BattleInitChar.BossType.NotBoss);

	[Newtonsoft.Json.JsonIgnore]
	protected float powerFromLevel
	{
		get
		{
			// Uses only the level share of the power curve, without awakening, rank or stat
			// adjustments; Power below holds the full formula.
			float exponent = GSProperties.ByIdAsFloat("power graph " + GSCharacter.rarityNameForNumber(rarity) + " exponent");
			float scale = GSProperties.ByIdAsFloat("power graph " + GSCharacter.rarityNameForNumber(rarity) + " scale");
			float offset = GSProperties.ByIdAsFloat("power graph " + GSCharacter.rarityNameForNumber(rarity) + " offset");
			float levelFraction = GSProperties.ByIdAsFloat("power distribution level fraction");
			float levelProgress = (level - 1) / 59f * levelFraction;
			return (Mathf.Pow(levelProgress, exponent) * scale + offset) * multiplier;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public float power
	{
		get
		{
			// A positive override replaces the formula and skips stat adjustments, though
			// multiplier still scales it.
			if (powerOverride > 0f)
			{
				return powerOverride * multiplier;
			}
			// The cache is keyed on every input to the formula plus the effects hash; _power
			// starts at -1, so the first read always computes.
			if (level != _powerCacheForLevel || rank != _powerCacheForRank || awakenedLevel != _powerCacheForAwakenedLevel || effectsHash != _powerCacheEffectsHash || multiplier != _powerCacheForMultiplier || _power < 0f)
			{
				string log;
				// Reading level, awakenedLevel and maxAwakeningLevel here runs their own caches.
				float unbuffedPower = Power(level, rarity, awakenedLevel, maxAwakeningLevel, rank, multiplier, out log);
				_power = ApplyStatAdjustments(StatType.power, unbuffedPower);
				_powerCacheForLevel = level;
				_powerCacheForAwakenedLevel = awakenedLevel;
				_powerCacheForRank = rank;
				_powerCacheForMultiplier = multiplier;
				_powerCacheEffectsHash = effectsHash;
			}
			return _power;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public float displayPower => DisplayPower(power, awakenedLevel, maxAwakeningLevel, activePet);

	public static float Power(int level, int rarity, int awakenedLevel, int maxAwakenLevel, int rank, float multiplier, out string log)
	{
		float exponent = GSProperties.ByIdAsFloat("power graph " + GSCharacter.rarityNameForNumber(rarity) + " exponent");
		float scale = GSProperties.ByIdAsFloat("power graph " + GSCharacter.rarityNameForNumber(rarity) + " scale");
		float offset = GSProperties.ByIdAsFloat("power graph " + GSCharacter.rarityNameForNumber(rarity) + " offset");
		float levelFraction = GSProperties.ByIdAsFloat("power distribution level fraction");
		float rankFraction = GSProperties.ByIdAsFloat("power distribution rank fraction");
		float awakenFraction = GSProperties.ByIdAsFloat("power distribution awaken fraction");
		// Awakening progress is the awakened share of the maximum, clamped to 0..1, and counts as
		// full when there is no positive maximum.
		float awakenProgress = ((maxAwakenLevel > 0) ? Mathf.Clamp01((float)awakenedLevel / (float)maxAwakenLevel) : 1f);
		// Example: level 31 with levelFraction 0.5, awakening 2 of 4 with awakenFraction 0.3, and
		// rank 3 with rankFraction 0.2 give 30/59*0.5 + 0.5*0.3 + 3/6*0.2 = 0.254 + 0.15 + 0.1 =
		// 0.504, which is raised to the rarity exponent, scaled and offset.
		float weightedProgress = (level - 1) / 59f * levelFraction + awakenProgress * awakenFraction + rank / 6f * rankFraction;
		float calculated = Mathf.Pow(weightedProgress, exponent) * scale + offset;
		float power = calculated * multiplier;
		// The log string repeats every term, so a caller can print how the value was reached.
		log = "power = " + power + " = multiplier " + multiplier + " * calculated " + calculated + "\ncalculated = ((level " + level + " - 1) / 59 * levelFraction " + levelFraction + " + awakenProgress " + awakenProgress + " * awakenFraction " + awakenFraction + " + rank " + rank + " / 6 * rankFraction " + rankFraction + ") ^ exp " + exponent + " * scale " + scale + " + offset " + offset;
		
		return power;
	}

	public static float DisplayPower(int level, int rarity, int awakenedLevel, int maxAwakenLevel, int rank, float multiplier, Pet pet)
	{
		string log;
		float power = Power(level, rarity, awakenedLevel, maxAwakenLevel, rank, multiplier, out log);
		return DisplayPower(power, awakenedLevel, maxAwakenLevel, pet);
	}

	public static float DisplayPower(float power, int awakenedLevel, int maxAwakenLevel, Pet pet)
	{
		// Pet display power is added before weighting; without a pet it adds nothing.
		float petPower = ((pet != null) ? pet.displayPower : 0f);
		float skillUpgradeShare = GSProperties.ByIdAsFloat("display power skill upgrades");
		float awakenProgress = ((maxAwakenLevel != 0) ? Mathf.Clamp01((float)awakenedLevel / (float)maxAwakenLevel) : 1f);
		float totalPower = power + petPower;
		// A share of the total is gated by awakening progress. Example: power 1000, pet 200, share
		// 0.2 and awakening 2 of 4 give 1200*0.8 + 0.5*1200*0.2 = 960 + 120 = 1080; at full
		// awakening the result equals the total.
		float skillUpgradePower = awakenProgress * totalPower * skillUpgradeShare;
		return totalPower * (1f - skillUpgradeShare) + skillUpgradePower;
	}

	[Newtonsoft.Json.JsonIgnore]
	public float defensePower
	{
		get
		{
			// Cached on power and the effects hash; AdjustDefense forces a recompute by setting
			// the -1 sentinel.
			if (power != _defensePowerCachePower || effectsHash != _defensePowerCacheEffectsHash || _defensePower < 0f)
			{
				float unbuffedDefensePower = fractionDefense * power;
				_defensePower = ApplyStatAdjustments(StatType.defensePower, unbuffedDefensePower);
				_defensePowerCacheEffectsHash = effectsHash;
				_defensePowerCachePower = power;
			}
			return _defensePower;
		}
	}

	public void AdjustDefense(float pct)
	{
		// Scales the defense share of power, so a factor of 0.9 lowers defense power and, through
		// it, max HP.
		fractionDefense *= pct;
		_defensePower = -1f;
	}

	public void UpdateHPForMaxHPChange()
	{
		// A dead character keeps zero HP; the preview or the real death check is used depending on
		// the mode.
		if ((InPreview() && IsDeadPreview()) || (!InPreview() && isDead))
		{
			return;
		}
		// Keeps the same fraction of the new maximum. Example: 50 percent of a max rising from
		// 1000 to 1200 gives 600. The result is at least 1, so a living character is not killed by
		// a drop in max HP, and the hp setter then recomputes the fraction against the new
		// maximum.
		float keptHP = maxHP * percentHP;
		// Skipped when the kept value is already within low precision of hp, so repeated calls do
		// not drift through rounding.
		if (!Core.Util.ApproximatelyLowPrecision(hp, keptHP))
		{
			hp = Mathf.Clamp(Mathf.RoundToInt(keptHP), 1f, maxHP);
		}
	}

	public float percentHP => InPreview() ? percentHealthPreview : _percentHP;

	[Newtonsoft.Json.JsonIgnore]
	public float hp
	{
		get
		{
			if (InPreview())
			{
				return healthPreview;
			}
			return _hp;
		}
		set
		{
			// Writes go to the preview copy during a preview, and each write stores the fraction
			// of maxHP, clamped to 0..1, that UpdateHPForMaxHPChange later uses.
			if (InPreview())
			{
				healthPreview = value;
				percentHealthPreview = Mathf.Clamp01(healthPreview / maxHP);
			}
			else
			{
				_hp = value;
				_percentHP = Mathf.Clamp01(_hp / maxHP);
			}
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public float maxHPBase => maxHpBaseForPower(defensePower);

	[Newtonsoft.Json.JsonIgnore]
	public float maxHP => maxHpForPower(defensePower);

	[Newtonsoft.Json.JsonIgnore]
	public float maxHPUnscaled => maxHpForPower(defensePower, bossScaled: false);

	public float maxHPLevelOnly => maxHpForPower(fractionDefense * powerFromLevel);

	private float maxHpBaseForPower(float defPow, bool bossScaled = true)
	{
		float hpWeight = GSProperties.ByIdAsFloat("hp weight");
		// Scales defense power by the hp weight and by the share left after the defense stat, then
		// by the boss and health multipliers and the maxHpBase adjustments; the result is at least
		// 1 and rounded.
		float baseHP = defPow * hpWeight * (1f - defense);
		if (bossScaled)
		{
			baseHP *= bossMultiplier;
		}
		baseHP *= healthMultiplier;
		baseHP = ApplyStatAdjustments(StatType.maxHpBase, baseHP);
		baseHP = Mathf.Max(baseHP, 1f);
		return Mathf.RoundToInt(baseHP);
	}

	private float maxHpForPower(float defPow, bool bossScaled = true)
	{
		float baseAmount = maxHpBaseForPower(defPow, bossScaled);
		// maxHp adjustments are applied on top of the maxHpBase ones, so both kinds of effect act
		// on the final value.
		float adjustedHP = ApplyStatAdjustments(StatType.maxHp, baseAmount);
		adjustedHP = Mathf.Max(adjustedHP, 1f);
		return Mathf.RoundToInt(adjustedHP);
	}

	[Newtonsoft.Json.JsonIgnore]
	public float bossMultiplier
	{
		get
		{
			// Non-boss types keep 1; each boss type reads its own hp multiplier property.
			float result = 1f;
			if (bossType == BattleInitChar.BossType.MiniBoss)
			{
				result = GSProperties.ByIdAsFloat("miniboss hp multiplier");
			}
			else if (bossType == BattleInitChar.BossType.Boss)
			{
				result = GSProperties.ByIdAsFloat("boss hp multiplier");
			}
			else if (bossType == BattleInitChar.BossType.IntroBoss)
			{
				result = GSProperties.ByIdAsFloat("intro boss hp multiplier");
			}
			return result;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public float hpDescaled => hp / bossMultiplier;

	[Newtonsoft.Json.JsonIgnore]
	public Skill attackSkill
	{
		get
		{
			Skill skill = null;
			// Keeps the last skill that has a damage effect drawing on the caster's attack power;
			// if none has one, the skill with skillID1 is used only when it has no cooldown, and
			// otherwise the result is null.
			foreach (Skill candidate in skills)
			{
				if (candidate.staticEffects.Any((GSEffect x) => x != null && x.type == EffectType.Damage && x.statSourceTarget == EffectTargetType.Caster && x.statSource == StatType.attackPower))
				{
					skill = candidate;
				}
			}
			if (skill == null)
			{
				Skill fallback = skills.FirstOrDefault((Skill x) => x.skillID == skillID1);
				if (fallback != null && fallback.cooldown == 0)
				{
					skill = fallback;
				}
			}
			return skill;
		}
	}

	public float attackPower => attackPowerFromPower(fractionAttack * power);

	public float attackPowerUnbuffed => attackPowerFromPowerUnbuffed(fractionAttack * power);

	public float attackPowerFromLevel => attackPowerFromPower(fractionAttack * powerFromLevel);

	private float attackPowerFromPower(float pow)
	{
		float result = attackPowerFromPowerUnbuffed(pow);
		return ApplyStatAdjustments(StatType.attackPower, result);
	}

	private float attackPowerFromPowerUnbuffed(float pow)
	{
		float doubleChanceWeight = GSProperties.ByIdAsFloat("double chance weight");
		float speedWeight = GSProperties.ByIdAsFloat("speed weight");
		// Divides out the expected boost from double attacks and crits, then subtracts a
		// speed-based share. Example: power 100, double chance 0.1 with weight 1, crit 0.2 and
		// crit damage 1.5 give 100 / (1 + 0.1 + 0.1) = 83.3 before the speed term is taken off.
		float speedRatio = speed / speedWeight;
		float speedDamageReduction = speedRatio * GSProperties.ByIdAsFloat("speed power damage reduction fraction");
		return pow / (1f + doubleChance * doubleChanceWeight + crit * (critDamage - 1f)) - speedDamageReduction;
	}

	/// <summary>
	/// Starts from baseDamageMultiplier, 1 by default, and applies damage buffs and debuffs.
	/// </summary>
	public float damageMultiplier => ApplyStatAdjustments(StatType.damage, baseDamageMultiplier);

	[Newtonsoft.Json.JsonIgnore]
	public float attackDamageBasic => attackPower * GSProperties.ByIdAsFloat("damage weight");

	public float SimulateAttackDamage()
	{
		// Without an attack skill or a battle character only the basic damage is returned.
		Skill skill = attackSkill;
		float basicDamage = attackDamageBasic;
		if (skill == null)
		{
			return basicDamage;
		}
		if (battleCharacter == null)
		{
			return basicDamage;
		}
		// The battle character's defense is zeroed while the skill's effects are spawned with it
		// as both caster and target, so the damage preview is not reduced by defense; the value is
		// restored on both the normal and the exception path.
		float defense = battleCharacter.character.defense;
		battleCharacter.character.defense = 0f;
		float skillDamage = 0f;
		try
		{
			List<Effect> effects = skill.SpawnEffects(battleCharacter, battleCharacter);
			skillDamage = effects.Sum((Effect x) => x.damagePreviewWithoutSequence);
		}
		catch (Exception ex)
		{
			battleCharacter.character.defense = defense;
			throw ex;
		}
		battleCharacter.character.defense = defense;
		// The result is never below the basic attack damage.
		if (basicDamage > skillDamage)
		{
			skillDamage = basicDamage;
		}
		return skillDamage;
	}

	[Newtonsoft.Json.JsonIgnore]
	public float willPower
	{
		get
		{
			float result = willPowerUnbuffed;
			return ApplyStatAdjustments(StatType.willPower, result);
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public float willPowerUnbuffed => fractionWill * power;

	[Newtonsoft.Json.JsonIgnore]
	public float skillPower
	{
		get
		{
			float result = skillPowerUnbuffed;
			return ApplyStatAdjustments(StatType.skillPower, result);
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public float skillPowerUnbuffed
	{
		get
		{
			float willWeight = GSProperties.ByIdAsFloat("will power weight for skills");
			float attackWeight = GSProperties.ByIdAsFloat("attack power weight for skills");
			float meanWeight = (willWeight + attackWeight) * 0.5f;
			float attackBuffGain = attackPower - attackPowerUnbuffed;
			float willBuffGain = willPower - willPowerUnbuffed;
			// The share of power not given to defense, plus whatever buffs added to attack and
			// will, weighted by the mean of the two skill weights.
			float unweightedSkillPower = power - defensePower + attackBuffGain + willBuffGain;
			return unweightedSkillPower * meanWeight;
		}
	}

	public static bool IsStatValueZero(float value)
	{
		// A value whose ceiling, after subtracting the low precision epsilon, is zero or below
		// counts as zero, so zero, negatives and values within the epsilon above zero all qualify.
		return Mathf.CeilToInt(value - Core.Util.LOW_PRECISION_EPSILON) <= 0;
	}

	[Newtonsoft.Json.JsonIgnore]
	public bool isDead => IsStatValueZero(_hp);

	[Newtonsoft.Json.JsonIgnore]
	public float Speed
	{
		get
		{
			float result = ApplyStatAdjustments(StatType.speed, speed);
			return result;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public float Defense => ApplyStatAdjustments(StatType.defense, defense);

	[Newtonsoft.Json.JsonIgnore]
	public float Crit
	{
		get
		{
			// The speed-derived crit bonus is added after adjustments, so crit buffs do not scale
			// it, while speed buffs reach it through Speed.
			float speedRatio = Speed / GSProperties.ByIdAsFloat("speed weight");
			float unweightedCritBonus = speedRatio * GSProperties.ByIdAsFloat("speed power crit bonus fraction");
			float critBonus = unweightedCritBonus * GSProperties.ByIdAsFloat("crit weight");
			return ApplyStatAdjustments(StatType.crit, crit) + critBonus;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public float CritDamage => ApplyStatAdjustments(StatType.critDamage, critDamage);

	[Newtonsoft.Json.JsonIgnore]
	public int awakenedLevel
	{
		get
		{
			// A fake level set by SetFakeAwakenedLevel wins over the keys; zero or less means none
			// is set.
			if (fakeAwakenedLevel > 0)
			{
				return fakeAwakenedLevel;
			}
			if (unitKeys == null)
			{
				return 0;
			}
			// Recomputed from the keys only when the number of entries changes or nothing is
			// cached yet.
			if (unitKeys.Count != _awakenedLevelForKeyCount || _awakenedLevel < 0)
			{
				_awakenedLevel = DB.AwakenDB.GetAwakendLevel(unitKeys);
				_awakenedLevelForKeyCount = unitKeys.Count;
			}
			return _awakenedLevel;
		}
	}

	public void SetFakeAwakenedLevel(int level)
	{
		fakeAwakenedLevel = level;
	}

	[Newtonsoft.Json.JsonIgnore]
	public int maxLevel => rank * 10;

	[Newtonsoft.Json.JsonIgnore]
	public int experienceThisLevel => experience - GSLevelExperience.total(level, rarity);

	[Newtonsoft.Json.JsonIgnore]
	public int experienceToNextLevel => GSLevelExperience.toNext(level, rarity) - experienceThisLevel;

	/// <summary>
	/// Handlers for PetManager events; each makes the next activePet read rescan the pets.
	/// </summary>
	private void PetsUpdated(List<Pet> pets, string source)
	{
		_petCached = false;
	}

	private void PetActivated(Pet pet, string source)
	{
		_petCached = false;
	}

	[Newtonsoft.Json.JsonIgnore]
	public Pet activePet
	{
		get
		{
			// Without a current user no pet is returned. A found active pet is cached and its own
			// cache cleared; when none is active nothing is cached, so each later read scans
			// again.
			if (BlitzHelper.currentUser == null)
			{
				return null;
			}
			if (!_petCached)
			{
				Pet[] allEquippedPets = GetAllEquippedPets();
				_pet = allEquippedPets.FirstOrDefault((Pet match) => match.active);
				if (_pet != null)
				{
					_petCached = true;
					_pet.ClearCache();
				}
			}
			return _pet;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public Pet overridePet { get; private set; }

	/// <summary>
	/// Makes this pet the only equipped pet, marks it active and sets it as the cached pet.
	/// </summary>
	public void OverridePet(Pet pet)
	{
		overridePet = pet;
		if (overridePet != null)
		{
			overridePet.active = true;
		}
		_pet = overridePet;
	}

	public Pet[] GetAllEquippedPets()
	{
		// Collects pets of the current user, the PvP opponent, any potential opponents and the
		// player profile, keeps those bound to this unitID and, for duplicate petIDs, the first
		// one in that order.
		if (overridePet == null)
		{

			List<Pet> pets = BlitzHelper.currentUser.pets.Values.ToList();
			if (BattleInitData.pvpOpponentData != null && BattleInitData.pvpOpponentData.pets != null)
			{
				pets.AddRange(BattleInitData.pvpOpponentData.pets);
			}
			if (BattleInitData.potentialOpponentsData != null)
			{
				foreach (pvpOppData opponentData in BattleInitData.potentialOpponentsData)
				{
					if (opponentData.pets != null)
					{
						pets.AddRange(opponentData.pets);
					}
				}
			}
			pets.AddRange(PlayerProfile.GetPets());
			return (from match in pets
					where match.unitID == unitID
					group match by match.petID into pet
					select pet.First()).ToArray();
		}
		return new Pet[1] { overridePet };
	}

	public float GetAffinityDamageModifier(Character target)
	{
		// A null target or an affinity missing from the list is logged and treated as neutral,
		// returning 1.
		if (target == null)
		{
			Debug.LogError("GetDamageModifier: target passed in was null.");
			return 1f;
		}
		if (!GSCharacter.affinities.Contains(currentAffinity))
		{
			Debug.LogError(id + "'s affinity " + currentAffinity + " isn't a real affinity.");
			return 1f;
		}
		if (!GSCharacter.affinities.Contains(target.currentAffinity))
		{
			Debug.LogError(target.id + "'s affinity " + target.currentAffinity + " isn't a real affinity.");
			return 1f;
		}
		int ownIndex = GSCharacter.affinities.IndexOf(currentAffinity);
		int targetIndex = GSCharacter.affinities.IndexOf(target.currentAffinity);
		// Affinities form a cycle in list order: a target one index after ours, or index 0 when
		// ours is 4, is strong against; one index before, or 4 when ours is 0, is weak. Example:
		// own 1 against target 2 is strong, own 2 against target 1 is weak, and other pairs give
		// 1.
		if (targetIndex - ownIndex == 1 || (ownIndex == 4 && targetIndex == 0))
		{
			return GSProperties.ByIdAsFloat("strong affinity multiplier");
		}
		if (ownIndex - targetIndex == 1 || (targetIndex == 4 && ownIndex == 0))
		{
			return GSProperties.ByIdAsFloat("weak affinity multiplier");
		}
		return 1f;
	}

	public float RaceBonusAgainstRace(string race)
	{
		// Adds up setAmount of the enabled buffs aimed at this race; the three methods below do
		// the same for race defense and for affinity bonus and defense.
		return GetEffectsOfType(EffectType.Buff).Where((Effect x) => x.statAffected == StatType.raceBonus && x.property == race && x.isEnabled).Sum((Effect x) => x.setAmount);
	}

	public float RaceDefenseAgainstRace(string race)
	{
		return GetEffectsOfType(EffectType.Buff).Where((Effect x) => x.statAffected == StatType.raceDefense && x.property == race && x.isEnabled).Sum((Effect x) => x.setAmount);
	}

	public float AffinityBonusAgainstAffinity(string affinity)
	{
		return GetEffectsOfType(EffectType.Buff).Where((Effect x) => x.statAffected == StatType.affinityBonus && x.property == affinity && x.isEnabled).Sum((Effect x) => x.setAmount);
	}

	public float AffinityDefenseAgainstAffinity(string affinity)
	{
		return GetEffectsOfType(EffectType.Buff).Where((Effect x) => x.statAffected == StatType.affinityDefense && x.property == affinity && x.isEnabled).Sum((Effect x) => x.setAmount);
	}

	public float GetStatValue(StatType statType)
	{
		// Types that only make sense with a context, such as race or affinity bonuses, reach the
		// error below and return 0; defenseRating reads the same value as defense.
		switch (statType)
		{
			case StatType.none:
				return 0f;
			case StatType.maxHp:
				return maxHP;
			case StatType.speed:
				return Speed;
			case StatType.damage:
				return damageMultiplier;
			case StatType.defense:
				return Defense;
			case StatType.crit:
				return Crit;
			case StatType.critDamage:
				return CritDamage;
			case StatType.level:
				return level;
			case StatType.attackPower:
				return attackPower;
			case StatType.defensePower:
				return defensePower;
			case StatType.willPower:
				return willPower;
			case StatType.power:
				return power;
			case StatType.hp:
				return hp;
			case StatType.shield:
				return shield;
			case StatType.skillPower:
				return skillPower;
			case StatType.defenseUnbuffed:
				return defense;
			case StatType.attackPowerUnbuffed:
				return attackPowerUnbuffed;
			case StatType.willPowerUnbuffed:
				return willPowerUnbuffed;
			case StatType.raceBonus:
			case StatType.raceDefense:
			case StatType.affinityBonus:
			case StatType.affinityDefense:
			case StatType.result:
			case StatType.flatValue:
				break;
			case StatType.skillPowerUnbuffed:
				return skillPowerUnbuffed;
			case StatType.defenseRating:
				return Defense;
			case StatType.maxHpBase:
				return maxHPBase;
		}
		Debug.LogError("Character.GetStatValue: Trying to get context specific stat type \"" + statType.ToString() + "\"");
		return 0f;
	}

	private float ApplyStatAdjustments(StatType statType, float baseAmount)
	{
		// Pet stats mapped to this stat add a flat amount first.
		float flatBonus = 0f;
		if (activePet != null)
		{
			for (int i = 0; i < activePet.stats.Count; i++)
			{
				if (activePet.stats[i].statTypeForPetStatType == statType)
				{
					flatBonus += activePet.stats[i].amount;
				}
			}
		}
		float buffMultiplier = 1f;
		// Works on copies of the effect lists, so adding StatCopy effects here does not change the
		// stored list. Stored amounts add flat, other buffs add their fraction to a multiplier
		// that starts at 1, and cleaned-up effects are skipped.
		List<Effect> buffs = GetEffectsOfType(EffectType.Buff);
		buffs.AddRange(GetEffectsOfType(EffectType.StatCopy));
		for (int j = 0; j < buffs.Count; j++)
		{
			if (!buffs[j].isCleanedUp && buffs[j].statAffected == statType)
			{
				if (buffs[j].storesAmount)
				{
					flatBonus += buffs[j].setAmount;
				}
				else
				{
					buffMultiplier += buffs[j].statSourceFraction;
				}
			}
		}
		// The buff multiplier is held between 1 and the property named after the stat with " buff
		// min", and is unbounded above when that property is missing.
		float buffMax = (GSStaticData<GSProperties>.IDExists(statType.ToString() + " buff min") ? GSProperties.ByIdAsFloat(statType.ToString() + " buff min") : float.PositiveInfinity);
		buffMultiplier = Mathf.Clamp(buffMultiplier, 1f, buffMax);
		float debuffMultiplier = 1f;
		List<Effect> effectsOfType = GetEffectsOfType(EffectType.Debuff);
		for (int k = 0; k < effectsOfType.Count; k++)
		{
			if (!effectsOfType[k].isCleanedUp && effectsOfType[k].statAffected == statType)
			{
				if (effectsOfType[k].storesAmount)
				{
					flatBonus -= effectsOfType[k].setAmount;
				}
				else
				{
					debuffMultiplier -= effectsOfType[k].statSourceFraction;
				}
			}
		}
		// Chill lowers only the speed multiplier, by a fixed property amount.
		if (statType == StatType.speed && HasEffect(EffectType.Chill))
		{
			debuffMultiplier -= GSProperties.ByIdAsFloat("chill speed reduction");
		}
		// The debuff multiplier is held between the stat's " debuff min" property, or no floor
		// when it is missing, and 1.
		float debuffMin = (GSStaticData<GSProperties>.IDExists(statType.ToString() + " debuff min") ? GSProperties.ByIdAsFloat(statType.ToString() + " debuff min") : float.NegativeInfinity);
		debuffMultiplier = Mathf.Clamp(debuffMultiplier, debuffMin, 1f);
		// Example: base 100, pet +10, buffs of 0.2 and 0.1 and a debuff of 0.25 give (100 + 10) *
		// 1.3 * 0.75 = 107.25.
		float totalMultiplier = buffMultiplier * debuffMultiplier;
		return (baseAmount + flatBonus) * totalMultiplier;
	}

	public bool RollForEvasion()
	{
		List<Effect> effectsOfType = GetEffectsOfType(EffectType.Evasion);
		// Evasion is only rolled when at least one evasion effect exists.
		if (effectsOfType.Count > 0 && EvasionEffect.AttackEvaded(effectsOfType))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Battle-side counterpart; every effect and preview method below dereferences it, so it has to
	/// be set before they run.
	/// </summary>
	public BattleCharacter battleCharacter;

	/// <summary>
	/// Real effects; effectsPreview is non-null only during a preview and then takes over effect
	/// queries and additions.
	/// </summary>
	private List<Effect> effects = new List<Effect>(10);

	private List<Effect> effectsPreview;

	/// <summary>
	/// Order-sensitive hash of the active effect list, used as a cache key by level, power and
	/// defense power; each effect change recomputes it.
	/// </summary>
	private int effectsHash;

	private int experience;

	/// <summary>
	/// -1 means no display value, so displayExp shows the real experience.
	/// </summary>
	private int displayExperience = -1;

	/// <summary>
	/// Built by StripOutCharacter on its first call and reused afterwards.
	/// </summary>
	private StrippedDownCharacter sdc;

    /// <summary>
    /// The -1 sentinels here and below mark caches that are computed on the next read.
    /// </summary>
    private int _level = -1;

	private int _levelCacheForExp;

	private int _levelCacheEffectsHash;

    private List<Skill> _skills;

    private Skill _friendshipSkill;

	private int _powerCacheForLevel;

	private int _powerCacheForAwakenedLevel;

	private int _powerCacheForRank;

	private float _powerCacheForMultiplier;

	private int _powerCacheEffectsHash;

	private float _defensePowerCachePower;

	private int _defensePowerCacheEffectsHash;

	private float _percentHP;

	private float _hp;

	private int _awakenedLevelForKeyCount;

	private int skillCacheAwakenLevel = -1;

	private float _power = -1f;

	private float _defensePower = -1f;

	[Newtonsoft.Json.JsonIgnore]
	private int fakeAwakenedLevel;

	private int _awakenedLevel = -1;

    protected int _maxAwakenLevel = -1;

	private float _shield = -1f;

	private Pet _pet;

	/// <summary>
	/// False makes activePet rescan; ClearCache, ClearCachedPet and the PetManager handlers set it
	/// false.
	/// </summary>
	private bool _petCached;

	private PetManager.AnyUpdated _onAnyUpdate;

	private PetManager.PetActivated _onPetActivated;

	private bool reviveBlockedPreview;

	private float damagePreview;

	private float shieldPreview;

	private float healthPreview;

	private float percentHealthPreview;

	private string affinityOverridePreview;

	private int _shieldCacheEffectsHash;

	/// <summary>
	/// The preview mode flag is simply whether the preview effect list exists.
	/// </summary>
	public bool InPreview()
	{
		return effectsPreview != null;
	}

	public void StartNewPreview()
	{
		reviveBlockedPreview = false;
		// The preview list is a new list holding the same Effect objects, so adding or removing
		// preview effects leaves the real list alone. HP, its fraction, shield and affinity
		// override are copied, and the hash is taken from the preview list, which at this point
		// holds the same effects.
		effectsPreview = new List<Effect>(effects);
		effectsHash = GetEffectsHash();
		damagePreview = 0f;
		healthPreview = _hp;
		percentHealthPreview = _percentHP;
		shieldPreview = shield;
		affinityOverridePreview = affinityOverride;
		// Tells the battle character its shown values need refreshing, as every preview and effect
		// change here does.
		battleCharacter.SetValueUpdateRequired();
	}

	public bool IsDeadPreview()
	{
		return IsStatValueZero(healthPreview);
	}

	public bool IsRevivedBlockedPreview()
	{
		return reviveBlockedPreview;
	}

	public float GetShieldPreview()
	{
		return shieldPreview;
	}

	/// <summary>
	/// Returns the same value as GetShieldPreview.
	/// </summary>
	public float GetPreviewShieldAmount()
	{
		return shieldPreview;
	}

	public void AddPreviewShield(float amount)
	{
		// A dead character takes no preview shield, damage or healing, except healing that is a
		// revive.
		if (IsDeadPreview())
		{
			return;
		}
		shieldPreview += amount;
		battleCharacter.SetValueUpdateRequired();
	}

	public void RemovePreviewShield(float amount)
	{
		if (IsDeadPreview())
		{
			return;
		}
		// The shield never goes below zero.
		shieldPreview = Mathf.Max(shieldPreview - amount, 0f);
		battleCharacter.SetValueUpdateRequired();
	}

	public float GetDamagePreview()
	{
		return damagePreview;
	}

	public void ApplyDamagePreview(float damage)
	{
		if (IsDeadPreview())
		{
			return;
		}
		// Damage is rounded and absorbed by the shield first. Example: shield 30 and damage 50
		// leave shield 0 and 20 damage; damage of 30 or less is fully absorbed and changes nothing
		// else.
		damage = Mathf.Round(damage);
		float shieldBefore = shieldPreview;
		shieldPreview = Mathf.Max(shieldPreview - damage, 0f);
		damage -= shieldBefore;
		if (damage <= 0f)
		{
			return;
		}
		damagePreview += damage;
		// A guild titan's HP is not lowered, though the damage still adds to damagePreview.
		if (!isGuildTitan)
		{
			hp = Mathf.Clamp(hp - damage, 0f, maxHP);
		}
		battleCharacter.SetValueUpdateRequired();
	}

	public void ApplyHealPreview(float heal, bool revive = false)
	{
		// A revive heals a dead character unless it has ReviveBlock, which sets the blocked flag
		// instead.
		if (IsDeadPreview())
		{
			if (!revive)
			{
				return;
			}
			if (HasEffect(EffectType.ReviveBlock))
			{
				reviveBlockedPreview = true;
				return;
			}
		}
		reviveBlockedPreview = false;
		heal = Mathf.Round(heal);
		// The heal is rounded and HP is held between 0 and maxHP.
		healthPreview = Mathf.Clamp(healthPreview + heal, 0f, maxHP);
		battleCharacter.SetValueUpdateRequired();
	}

	public void EndPreview()
	{
		// Dropping the list ends the mode; the hash is recomputed from the real effects, so caches
		// built on preview effects are invalidated.
		effectsPreview = null;
		effectsHash = GetEffectsHash();
		battleCharacter.SetValueUpdateRequired();
	}

	public void StackEffect(Effect newEffect, int maxStacks)
	{
		battleCharacter.SetValueUpdateRequired();
		List<Effect> effectsOfType = GetEffectsOfType(newEffect.typeID);
		// Removes enough shortest-duration effects of the same type ID that adding the new one
		// stays within maxStacks. Example: 3 existing with maxStacks 3 removes 1; with fewer than
		// maxStacks the count is zero or negative and nothing is removed; it never exceeds the
		// number existing.
		int removeCount = Mathf.Min(effectsOfType.Count + 1 - maxStacks, effectsOfType.Count);
		for (int i = 0; i < removeCount; i++)
		{
			int shortestIndex = 0;
			for (int j = 1; j < effectsOfType.Count; j++)
			{
				if (effectsOfType[j].durationRemaining < effectsOfType[shortestIndex].durationRemaining)
				{
					shortestIndex = j;
				}
			}
			RemoveEffect(effectsOfType[shortestIndex]);
			effectsOfType.RemoveAt(shortestIndex);
		}
		if (InPreview())
		{
			// Effects added during a preview are flagged and go only to the preview list.
			newEffect.isPreview = true;
			effectsPreview.Add(newEffect);
		}
		else
		{
			effects.Add(newEffect);
		}
		effectsHash = GetEffectsHash();
	}

	public void StackEffect(Effect newEffect)
	{
		int maxStacks = newEffect.effectType.maxStacks;
		StackEffect(newEffect, maxStacks);
	}

	public void DumpAllEffects()
	{
		battleCharacter.SetValueUpdateRequired();
		// Clears the active list without calling CleanUp on the effects, unlike RemoveAllEffects.
		if (InPreview())
		{
			effectsPreview.Clear();
		}
		else
		{
			effects.Clear();
		}
		effectsHash = GetEffectsHash();
	}

	public void RemoveAllEffects()
	{
		battleCharacter.SetValueUpdateRequired();
		// CleanUp runs on each real effect, then the active list is cleared.
		for (int i = effects.Count - 1; i >= 0; i--)
		{
			effects[i].CleanUp(0f);
		}
		if (InPreview())
		{
			effectsPreview.Clear();
		}
		else
		{
			effects.Clear();
		}
		effectsHash = GetEffectsHash();
	}

	public void RemoveAllEffectsOnDeath()
	{
		battleCharacter.SetValueUpdateRequired();
		for (int i = effects.Count - 1; i >= 0; i--)
		{
			// Deathless and ReviveBlock survive death; every other real effect is removed from the
			// active list and cleaned up, walking backwards so removals do not skip entries.
			if (effects[i].type != EffectType.Deathless && effects[i].type != EffectType.ReviveBlock)
			{
				Effect effect = effects[i];
				if (InPreview())
				{
					effectsPreview.Remove(effect);
				}
				else
				{
					effects.Remove(effect);
				}
				effectsHash = GetEffectsHash();
				effect.CleanUp(0f);
			}
		}
	}

	public void RemoveEffectsWhere(Func<Effect, bool> predicate)
	{
		battleCharacter.SetValueUpdateRequired();
		// Matches are copied from the real list into a snapshot first, so removing inside the loop
		// is allowed.
		List<Effect> matching = effects.Where(predicate).ToList();
		foreach (Effect item in matching)
		{
			if (InPreview())
			{
				effectsPreview.Remove(item);
			}
			else
			{
				effects.Remove(item);
			}
			effectsHash = GetEffectsHash();
			item.CleanUp(0f);
		}
	}

	public void RemoveEffect(EffectType effectType, int count)
	{
		battleCharacter.SetValueUpdateRequired();
		List<Effect> effectsOfType = GetEffectsOfType(effectType);
		// Sorted by remaining duration so the effects closest to ending go first. Example:
		// durations 3, 1 and 5 with count 2 remove the ones at 1 and 3.
		effectsOfType.Sort((Effect first, Effect second) => first.durationRemaining.CompareTo(second.durationRemaining));
		for (int i = 0; i < Mathf.Min(effectsOfType.Count, count); i++)
		{
			Effect effect = effectsOfType[i];
			if (InPreview())
			{
				effectsPreview.Remove(effect);
			}
			else
			{
				effects.Remove(effect);
			}
			effectsHash = GetEffectsHash();
			effect.CleanUp(0f);
		}
	}

	public void RemoveEffect(string effectTypeID, int count)
	{
		battleCharacter.SetValueUpdateRequired();
		List<Effect> effectsOfType = GetEffectsOfType(effectTypeID);
		effectsOfType.Sort((Effect first, Effect second) => first.durationRemaining.CompareTo(second.durationRemaining));
		for (int i = 0; i < Mathf.Min(effectsOfType.Count, count); i++)
		{
			Effect effect = effectsOfType[i];
			if (InPreview())
			{
				effectsPreview.Remove(effect);
			}
			else
			{
				effects.Remove(effect);
			}
			effectsHash = GetEffectsHash();
			effect.CleanUp(0f);
		}
	}

	public void RemoveEffect(EffectType effectType)
	{
		battleCharacter.SetValueUpdateRequired();
		List<Effect> effectsOfType = GetEffectsOfType(effectType);
		// GetEffectsOfType returns a new list, so removing from the stored list while looping is
		// allowed.
		foreach (Effect item in effectsOfType)
		{
			if (InPreview())
			{
				effectsPreview.Remove(item);
			}
			else
			{
				effects.Remove(item);
			}
			effectsHash = GetEffectsHash();
			item.CleanUp(0f);
		}
	}

	public void RemoveEffect(Effect effect)
	{
		// A null effect is ignored.
		if (effect == null)
		{
			return;
		}
		battleCharacter.SetValueUpdateRequired();
		if (InPreview())
		{
			effectsPreview.Remove(effect);
		}
		else
		{
			effects.Remove(effect);
		}
		effectsHash = GetEffectsHash();
		effect.CleanUp(0f);
	}

	public bool IsRenderedInactive()
	{
		return HasEffectWhere((Effect effect) => effect.rendersInactive);
	}

	public void RemoveEndingEffects()
	{
		battleCharacter.SetValueUpdateRequired();
		// Walks the real list backwards and removes each effect that reports it should end,
		// cleaning it up after the hash is updated.
		for (int i = effects.Count - 1; i >= 0; i--)
		{
			Effect effect = effects[i];
			if (effect.ShouldBeRemoved())
			{
				effects.RemoveAt(i);
				effectsHash = GetEffectsHash();
				effect.CleanUp(0f);
			}
		}
	}

	/// <summary>
	/// These queries and GetEffectsOfType read the preview list while a preview runs.
	/// </summary>
	public bool HasEffect(EffectType effectType)
	{
		if (InPreview())
		{
			return effectsPreview.Any((Effect x) => x.type == effectType);
		}
		return effects.Any((Effect x) => x.type == effectType);
	}

	public bool HasEffect(Effect effect)
	{
		if (InPreview())
		{
			return effectsPreview.Contains(effect);
		}
		return effects.Contains(effect);
	}

	public bool HasEffectWhere(Predicate<Effect> predicate)
	{
		if (InPreview())
		{
			return effectsPreview.Any((Effect x) => predicate(x));
		}
		return effects.Any((Effect x) => predicate(x));
	}

	public List<Effect> GetEffectsOfType(EffectType effectType)
	{
		if (InPreview())
		{
			return effectsPreview.Where((Effect x) => x.type == effectType).ToList();
		}
		// A null list gives an empty result.
		if (effects != null)
		{
			return effects.Where((Effect x) => x.type == effectType).ToList();
		}
		return new List<Effect>();
	}

	public List<Effect> GetEffectsOfType(string effectTypeID)
	{
		if (InPreview())
		{
			return effectsPreview.Where((Effect x) => Core.Str.Equals(x.typeID, effectTypeID)).ToList();
		}
		if (effects != null)
		{
			return effects.Where((Effect x) => Core.Str.Equals(x.typeID, effectTypeID)).ToList();
		}
		return new List<Effect>();
	}

	/// <summary>
	/// Returns the stored list itself rather than a copy, so a caller's changes affect the
	/// character; excludePreview forces the real list.
	/// </summary>
	public List<Effect> GetAllEffects(bool excludePreview = false)
	{
		if (InPreview() && !excludePreview)
		{
			return effectsPreview;
		}
		return effects;
	}

	private int GetEffectsHash()
	{
		// Combines each effect's hash code in list order; an empty list gives 27.
		int hash = 27;
		foreach (Effect effect in GetAllEffects())
		{
			hash = 13 * hash + effect.GetHashCode();
		}
		return hash;
	}

	public void AddUnitKey(int kID, int q)
	{
		if (unitKeys == null)
		{
			unitKeys = new Dictionary<int, int>();
		}
		// Adds q to an existing key or creates it; a new key changes the entry count that
		// awakenedLevel watches.
		if (unitKeys.ContainsKey(kID))
		{
			unitKeys[kID] += q;
		}
		else
		{
			unitKeys.Add(kID, q);
		}
	}

	public bool HasKey(int i)
	{
		// True only for a key with a positive quantity.
		if (unitKeys == null)
		{
			return false;
		}
		if (!unitKeys.ContainsKey(i))
		{
			return false;
		}
		if (unitKeys[i] <= 0)
		{
			return false;
		}
		return true;
	}

	[Newtonsoft.Json.JsonIgnore]
	public float shield
	{
		get
		{
			float total = 0f;
			foreach (Effect item in GetEffectsOfType(EffectType.Shield))
			{
				// Sums the amounts of shield effects, treating negative ones as zero.
				total += Mathf.Max(item.setAmount, 0f);
			}
			return total;
		}
	}

	/// <summary>
	/// Drops the skill, friendship skill, level and pet caches; power and defense power recompute
	/// through their own keys.
	/// </summary>
	public override void ClearCache()
	{
		base.ClearCache();
		_skills = null;
		_friendshipSkill = null;
		_level = -1;
		_petCached = false;
	}

	public void ClearCachedPet()
	{
		_petCached = false;
	}

	public StrippedDownCharacter StripOutCharacter()
	{
		// Built once, so later changes to level, pet, rank or awakening are not reflected in the
		// returned snapshot.
		if (sdc == null)
		{
			sdc = new StrippedDownCharacter();
			sdc.classId = classID;
			sdc.lvl = level;

			if (activePet != null)
			{
				sdc.petId = activePet.itemID;
				sdc.petLvl = activePet.level;
				sdc.petPrimStat = (int)activePet.primaryStat;
				sdc.petSecStat = (int)activePet.secondaryStat;
				sdc.petTerStat = (int)activePet.tertiaryStat;
			}
			sdc.rank = rank;
			sdc.awakenedLevel = awakenedLevel;
		}
		return sdc;
	}

	/// <summary>
	/// Compact snapshot of the values needed to rebuild a comparable character.
	/// </summary>
	public class StrippedDownCharacter
	{
		public int classId;

		public int lvl;

		public int petId;

		public int petLvl;

		public int petPrimStat;

		public int petSecStat;

		public int petTerStat;

		public int rank;

		public int awakenedLevel;

		public Character MakeCharacter ()
		{
			GSCharacter character = GSCharacter.ByClassID(classId);
			// Experience is set to the total needed to reach the stored level, and no unit ID is
			// given, so a temporary negative one is assigned.
			Character newCharacter = FromCharacter(character, GSLevelExperience.total(lvl, character.rarity), rank);
			// The stored awakening is applied as a fake level, since the rebuilt character starts
			// with empty unit keys.
			newCharacter.SetFakeAwakenedLevel(awakenedLevel);
			// A pet ID of zero or less means no pet. The pet is assigned straight to overridePet,
			// so GetAllEquippedPets returns only it.
			if (petId > 0)
			{
				Pet pet = Pet.FromStatic(GSPet.ByItemID(petId), petId, 0, (PetStatType)petPrimStat, (PetStatType)petSecStat, (PetStatType)petTerStat, petLvl);
				if (pet != null)
				{
					newCharacter.overridePet = pet;
				}
			}
			return newCharacter;
		}
	}
}
