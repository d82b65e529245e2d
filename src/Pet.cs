/*
 * Represents a player-owned pet: a copy of its GSPet definition plus per-instance level, slot
 * stats, owner unit and equip count. FromStatic clones the definition through JSON and attaches a
 * Stat for each slot that is not None. FromServer rebuilds a received pet from its static
 * definition. Upgrade cost, sell price and stat amounts come from GSProperties curves keyed by
 * rarity. Upgrade cost, sell price and the passive skill are cached against the level or unit they
 * were computed for, and ClearCache resets those markers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;

[System.Serializable]
public class Pet : GSPet
{
	/// <summary>
	/// Upper bound for level. It also supplies the 59-step denominator that maps levels 1..60 to
	/// 0..1 in every curve below.
	/// </summary>
	public static readonly int MAX_PET_LEVEL = 60;
	
	public int petID;
	public int unitID;
	public int level;
	public PetStatType primaryStat;
	public PetStatType secondaryStat;
	public PetStatType tertiaryStat;
	public int timesEquipped;
	public bool active;
	
	/// <summary>
	/// Not serialized; FromStatic fills it, so a Pet read straight from JSON starts with an empty
	/// list until it is rebuilt.
	/// </summary>
	[Newtonsoft.Json.JsonIgnore]
	public List<Stat> stats = new List<Stat>();
	
	#region UpgradeCost
	
	/// <summary>
	/// A cached level of 0 marks the value as not yet computed, so the first read at any level of 1
	/// or more recomputes it.
	/// </summary>
	private int _upgradeCost = -1;
	private int _upgradeCostCachedForLevel = 0;
	/// <summary>
	/// Returns the cumulative coins needed to go from level 1 to level. With a positive exponent,
	/// level 1 gives 0, and level 60 gives (scale - offset*59) + offset*59 = scale. So scale is the
	/// whole-curve total, and offset adds a linear per-level share on top of the curved part.
	/// </summary>
	public static float upgradeTotalForLevelAndRarity(int level, string rarity)
	{
		rarity = rarity.ToLower();
		float exponent = GSProperties.ByIdAsFloat("pet upgrade "+rarity+" exponent");
		float scale = GSProperties.ByIdAsFloat("pet upgrade "+rarity+" scale");
		float levelScale = GSProperties.ByIdAsFloat("pet upgrade "+rarity+" offset");
		return Mathf.Pow((level - 1) / (MAX_PET_LEVEL - 1.0f), exponent) * (scale - levelScale * (MAX_PET_LEVEL - 1.0f)) + levelScale * (level - 1);
	}
	[Newtonsoft.Json.JsonIgnore]
	public int upgradeCost
	{
		get
		{
			if (level != _upgradeCostCachedForLevel)
			{
				_upgradeCostCachedForLevel = level;
				// The next level's cost is the cumulative total at level+1 minus the total at
				// level, rounded to whole coins.
				float cur = upgradeTotalForLevelAndRarity(level+1, rarity);
				float prev = upgradeTotalForLevelAndRarity(level, rarity);
				_upgradeCost = Mathf.RoundToInt(cur - prev);
			}
			return _upgradeCost;
		}
	}
	
	public bool canUpgrade
	{
		get {
			// Returns false when the pet's unit is not among the current user's units.
			if (!BlitzHelper.currentUser.units.ContainsKey(unitID))
				return false;
			
			// The owning unit's level caps the pet's level, alongside MAX_PET_LEVEL and having the
			// coins for upgradeCost.
			int petLevelCap = BlitzHelper.currentUser.units[unitID].level;
			return level < Pet.MAX_PET_LEVEL
				&& level < petLevelCap
				&& BlitzHelper.currentUser.UserHasResources(LocalUser.UserResoureType.coins, upgradeCost, false);
		}
	}
	
	#endregion
	
	#region SellPrice
	
	private int _sellPrice = -1;
	private int _sellPriceCachedForLevel = 0;
	public float sellPrice
	{
		get
		{
			if (level != _sellPriceCachedForLevel)
			{
				_sellPriceCachedForLevel = level;

				float totalCoins = upgradeTotalForLevelAndRarity(level, rarity);
				float offsetFraction = GSProperties.ByIdAsFloat("pet sell upgrade total fraction");
				float flat = GSProperties.ByIdAsFloat("pet sell "+rarity.ToLower()+" offset");
				// Refunds a fraction of the coins spent plus a flat amount that fades linearly
				// with level. At level 1 the total spent is 0, so the price is just the flat
				// amount. At level 60 the flat term is gone and the price is scale times the
				// fraction.
				_sellPrice = Mathf.RoundToInt(totalCoins * offsetFraction + flat - (level - 1) / (MAX_PET_LEVEL - 1.0f) * flat);
			}
			return _sellPrice;
		}
	}
	
	#endregion
	/// <summary>
	/// One stat slot of a pet. Values are read live from the owning pet's level and rarity, so they
	/// follow level changes without being rebuilt.
	/// </summary>
	public class Stat
	{
		private Pet pet;
		public PetStatSlot slot;
		public PetStatType type;
		
		public Stat(Pet pet, PetStatSlot slot, PetStatType type)
		{
			this.pet = pet;
			this.slot = slot;
			this.type = type;
		}
		
		public string icon
		{
			get
			{
				return GSPet.iconForStatType(type);
			}
		}
		
		public float amount
		{
			get
			{
				// Gives the slot's share of total pet power: power at this level times this slot's
				// fraction, divided by the sum of all fractions for the rarity. The result is then
				// converted to stat units.
				float totalPower = powerForLevelAndRarity(pet.level, pet.rarity) * powerFractionForSlot / powerFractionTotalForRarity(pet.rarity);
				return amountForPower(totalPower);
			}
		}
		
		public float maxAmount
		{
			get
			{
				float totalPower = powerForLevelAndRarity(Pet.MAX_PET_LEVEL, pet.rarity) * powerFractionForSlot / powerFractionTotalForRarity(pet.rarity);
				return amountForPower(totalPower);
			}
		}
		
		public float maxAmountForLegendaryPrimary
		{
			get
			{
				float totalPower = powerForLevelAndRarity(Pet.MAX_PET_LEVEL, "legendary") * powerFractionForPrimary / powerFractionTotalForRarity("legendary");
				return amountForPower(totalPower);
			}
		}
		
		public float powerFractionForSlot
		{
			get
			{
				// The key is built from the slot name; e.g. slot Secondary on an Epic pet reads
				// "pet power fraction epic secondary".
				return GSProperties.ByIdAsFloat("pet power fraction "+pet.rarity.ToLower()+" "+slot.ToString().ToLower());
			}
		}
		
		public float powerFractionForPrimary
		{
			get
			{
				return GSProperties.ByIdAsFloat("pet power fraction "+pet.rarity.ToLower()+" primary");
			}
		}
		
		/// <summary>
		/// Attack and Skill use raw power, and the other types are scaled by their weight property.
		/// An unhandled type logs an error and yields 0.
		/// </summary>
		public float amountForPower(float power)
		{
			float amount = 0;
			switch(type)
			{
				case PetStatType.Attack:
					amount = power;
					break;
				case PetStatType.Crit:
					amount = power * GSProperties.ByIdAsFloat("crit weight");
					break;
				case PetStatType.CritDamage:
					amount = power * GSProperties.ByIdAsFloat("crit damage weight");
					break;
				case PetStatType.Defense:
					amount = power * GSProperties.ByIdAsFloat("defense weight");
					break;
				case PetStatType.Health:
					amount = power * GSProperties.ByIdAsFloat("hp weight");
					break;
				case PetStatType.Skill:
					amount = power;
					break;
				case PetStatType.Speed:
					amount = power * GSProperties.ByIdAsFloat("speed weight");
					break;
				default:
					Debug.LogError("Unimplemented pet stat type: "+type.ToString());
					break;
			}
			return amount;
		}
		
		public static float powerForLevelAndRarity(int level, string rarity)
		{
			if (string.IsNullOrEmpty(rarity))
			{
				Debug.LogWarning("Tried getting Pet power for level and rarity but received a null or empty rarity string");
				return 0;
			}
			
			rarity = rarity.ToLower();
			
			float exponent = GSProperties.ByIdAsFloat("power graph "+rarity+" exponent");
			float scale = GSProperties.ByIdAsFloat("power graph "+rarity+" scale");
			float offset = GSProperties.ByIdAsFloat("power graph "+rarity+" offset");
			// Pet Power = PowerGraph * PetFraction
			float petFraction = GSProperties.ByIdAsFloat("power distribution pet fraction");
			
			// Maps level to 0..1, then remaps it into startFraction..1 so that level 1 still has
			// power. For example, with a start fraction of 0.2, level 1 gives 0.2 and level 60
			// gives 1.
			float graphX = (level-1.0f) / (Pet.MAX_PET_LEVEL-1.0f);
			float startFraction = GSProperties.ByIdAsFloat("pet power start fraction");
			graphX = startFraction + graphX * (1.0f - startFraction);
			// The curve value is then scaled by the pet's share of the power distribution.
			return (Mathf.Pow(graphX, exponent) * scale + offset) * petFraction;
		}
		
		public StatType statTypeForPetStatType
		{
			get
			{
				switch (type)
				{
					case PetStatType.Attack: return StatType.attackPower;
					case PetStatType.Crit: return StatType.crit;
					case PetStatType.CritDamage: return StatType.critDamage;
					case PetStatType.Defense: return StatType.defense;
					case PetStatType.Health: return StatType.maxHp;
					case PetStatType.Skill: return StatType.skillPower;
					case PetStatType.Speed: return StatType.speed;
				}
				return StatType.none;
			}
		}
		
		public string tooltipIDForPetStatType
		{
			get
			{
				switch (type)
				{
					case PetStatType.Attack: return "StatAttack";
					case PetStatType.Crit: return "StatCrit";
					case PetStatType.CritDamage: return "StatCritDamage";
					case PetStatType.Defense: return "StatDefense";
					case PetStatType.Health: return "StatHP";
					case PetStatType.Skill: return "StatSkill";
					case PetStatType.Speed: return "StatSpeed";
				}
				return null;
			}
		}
		
		/// <summary>
		/// Stat types in this list are treated as percentages.
		/// </summary>
		private static readonly List<PetStatType> percentStats = new List<PetStatType>() { PetStatType.Crit, PetStatType.CritDamage, PetStatType.Defense };
		public bool isPercent
		{
			get { return percentStats.Contains(type); }
		}
		
		public string statBarName
		{
			get
			{
				switch (type)
				{
					case PetStatType.Attack: return ScriptLocalization.TXT_SCRIPTS_PetStatName_Attack;
					case PetStatType.Crit: return ScriptLocalization.TXT_SCRIPTS_PetStatName_Crit;
					case PetStatType.CritDamage: return ScriptLocalization.TXT_SCRIPTS_PetStatName_CritDamage;
					case PetStatType.Defense: return ScriptLocalization.TXT_SCRIPTS_PetStatName_Defense;
					case PetStatType.Health: return ScriptLocalization.TXT_SCRIPTS_PetStatName_Health;
					case PetStatType.Skill: return ScriptLocalization.TXT_SCRIPTS_PetStatName_Skill;
					case PetStatType.Speed: return ScriptLocalization.TXT_SCRIPTS_PetStatName_Speed;
				}
				return null;
			}
		}
	}
	
	public static Pet FromStatic(GSPet staticPet, int petID, int unitID, PetStatType primaryStat, PetStatType secondaryStat, PetStatType tertiaryStat, int level=1, int timesEquipped=0, bool active=false)
	{
		// Round-trips through JSON to copy the definition into a new Pet. Members marked
		// JsonIgnore, such as stats and the cached skill, are not carried over and start fresh.
		var json = Newtonsoft.Json.JsonConvert.SerializeObject(staticPet);
		var pet = Newtonsoft.Json.JsonConvert.DeserializeObject<Pet>(json);
		pet.petID = petID;
		pet.unitID = unitID;
		pet.level = level;
		pet.timesEquipped = timesEquipped;
		pet.primaryStat = primaryStat;
		pet.secondaryStat = secondaryStat;
		pet.tertiaryStat = tertiaryStat;
		pet.active = active;
		// Stats are added in slot order and slots set to None are skipped, so stats holds between
		// zero and three entries.
		if (primaryStat != PetStatType.None)
			pet.stats.Add(new Stat(pet, PetStatSlot.Primary, primaryStat));
		if (secondaryStat != PetStatType.None)
			pet.stats.Add(new Stat(pet, PetStatSlot.Secondary, secondaryStat));
		if (tertiaryStat != PetStatType.None)
			pet.stats.Add(new Stat(pet, PetStatSlot.Tertiary, tertiaryStat));
		return pet;
	}
	
	public static Pet FromServer(Pet pet)
	{
		// Only the instance fields of the received pet are kept; everything else comes from
		// current static data. Returns null when the id has no definition.
		var staticPet = GSPet.ByID(pet.id);
		if (staticPet != null)
		{
			return Pet.FromStatic(staticPet, pet.petID, pet.unitID, pet.primaryStat, pet.secondaryStat, pet.tertiaryStat, pet.level, pet.timesEquipped, pet.active);
		}
		else
		{
			return null;
		}
	}
	
	[Newtonsoft.Json.JsonIgnore]
	public Character equippedTo
	{
		get
		{
			// The pet is not equipped
			if (unitID == 0)
				return null;
			
			// Search order is the user's own units, then battle heroes, then enemy groups
			// flattened into one sequence, then pvp opponents.
			if (BlitzHelper.currentUser.units.ContainsKey(unitID))
				return BlitzHelper.currentUser.units[unitID];
			
			// Try looking through the BattleInitData for the pet's unitID
			if (BattleInitData.heroes != null)
			{
				for (int i = 0; i < BattleInitData.heroes.Count; i++)
				{
					if(BattleInitData.heroes[i] != null
					   && BattleInitData.heroes[i].unitID == unitID)
					{
						return BattleInitData.heroes[i];
					}
				}
			}
			
			if (BattleInitData.enemies != null)
			{
				var enemy = BattleInitData.enemies.SelectMany(x => x).FirstOrDefault(x => (x.unitID == unitID));
				if (enemy != null)
					return enemy;
			}
			
			if (BattleInitData.potentialOpponentsData != null)
			{
				foreach (ServerObjects.pvpOppData opponentData in BattleInitData.potentialOpponentsData)
				{
					// A unit that belongs to a potential pvp opponent is recognised but yields
					// null without logging an error.
					if (opponentData.units.Values.Any(x => x.unitID == unitID))
						return null;
				}
			}
			
			Debug.LogError("Pet "+this.name+" is equipped to unit ID "+unitID+", which you don't have and isn't in the battle.");
			return null;
		}
	}

	private int _skillCacheForUnitID = -1;
	private Skill _skill;
	public Skill passiveSkill
	{
		get
		{
			// Recomputed only when unitID changes. Moving the pet to another unit rebuilds the
			// skill against that unit, and an unequipped pet caches null.
			if (_skillCacheForUnitID != unitID)
			{
				_skillCacheForUnitID = unitID;
				if (equippedTo == null)
				{
					_skill = null;
				}
				else
				{
					_skill = Skill.FromStaticSkill(this.staticSkill, equippedTo);
				}
			}
			
			return _skill;
		}
	}

	public float displayPower
	{
		get
		{
			// Total pet power for the current level, before it is split among stat slots.
			return Pet.Stat.powerForLevelAndRarity(level, rarity);
		}
	}
	
	public void ClearCache()
	{
		// Resetting these markers makes upgradeCost, sellPrice and passiveSkill recompute on their
		// next read.
		_upgradeCostCachedForLevel = 0;
		_sellPriceCachedForLevel = 0;
		_skillCacheForUnitID = -1;
	}
}
