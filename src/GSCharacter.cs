using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A hero class's static record: one row a hero, with its stats, skills, token and images. Character
/// builds a unit from a row by a JSON copy, so only the JSON-visible fields reach the unit; the
/// computed members below are left out of JSON.
///
///   {"id":"tim",
///    "classID":86,
///    "name":"Data_GSCharacter_name_tim",
///    "displayName":"Data_GSCharacter_displayName_tim",
///    "story":"Data_GSCharacter_story_tim",
///    "rarity":2,
///    "affinity":"Gaea",
///    "race":"human",
///    "tokenItemID":110086,
///    "maxRank":6,
///    "speed":100, "crit":0.05, "critDamage":1.5, "doubleChance":0.05, "defense":0.2,
///    "fractionAttack":0.4, "fractionDefense":0.4, "fractionWill":0.2,
///    "skillID1":"tim_attack", "skillID2":"tim_special", "skillID3":"",
///    "friendshipSkillID":"",
///    "image":"Portrait_Tim", "resourceName":"Hero_Tim",
///    "bossIcon":"", "bossBattleImage":null,
///    "villageSlot1":1, "villageSlot2":0, "villageSlot3":0,
///    "visible":true}
/// </summary>
[Serializable]
public partial class GSCharacter : GSStaticData<GSCharacter>
{
	public int classID;
	public string name;
	public string displayName;
	public string story;
	/// <summary>
	/// 1 common, 2 rare, 3 very rare, 4 epic, 5 legendary; a legendary hero at its top rank shows as
	/// 6, super legendary.
	/// </summary>
	public int rarity;
	public string affinity;
	public string race;
	public int tokenItemID;
	public int maxRank = 6;

	public float speed;
	public float crit;
	public float critDamage;
	public float doubleChance;
	public float defense;
	public float fractionAttack;
	public float fractionDefense;
	public float fractionWill;

	/// <summary>
	/// Skill lines (GSSkill.skillID); each line has one tier per awaken level.
	/// </summary>
	public string skillID1;
	public string skillID2;
	public string skillID3;
	public string friendshipSkillID;
	/// <summary>
	/// Set on a row whose skill lines stand in for the class's usual ones (a boss form): the lowest
	/// tier of each line is then usable at any awaken level.
	/// </summary>
	public bool skillsOverridden;

	public string image;
	public string resourceName;
	public string bossIcon;
	public string bossBattleImage;
	/// <summary>
	/// The village spots (from 1; 0 none) where the hero may idle, by preference.
	/// </summary>
	public int villageSlot1;
	public int villageSlot2;
	public int villageSlot3;
	public bool visible = true;

	/// <summary>
	/// Filled as the table loads; not JSON-visible, so a copy takes it by hand.
	/// </summary>
	[JsonIgnore]
	public string localizedRace;

	/// <summary>
	/// Rarity number -> name, as the properties and the level caps key them.
	/// </summary>
	public static readonly Dictionary<int, string> rarityNames = new Dictionary<int, string>
	{
		{ 1, "common" },
		{ 2, "rare" },
		{ 3, "very rare" },
		{ 4, "epic" },
		{ 5, "legendary" },
		{ 6, "super legendary" },
	};

	/// <summary>
	/// Rarity number -> the suffix of its localization term ("Data_ENUM_" + suffix) and of its
	/// store properties (suffix + "TokenCostMax").
	/// </summary>
	public static readonly Dictionary<int, string> localizeRarityIDSuffix = new Dictionary<int, string>
	{
		{ 1, "Common" },
		{ 2, "Rare" },
		{ 3, "VeryRare" },
		{ 4, "Epic" },
		{ 5, "Legendary" },
		{ 6, "SuperLegendary" },
	};

	/// <summary>
	/// The affinity cycle: each one is strong against the next and weak against the one before,
	/// the last wrapping round to the first.
	/// </summary>
	public static readonly List<string> affinities = new List<string> { "Gaea", "Mirror", "Elemental", "Wyld", "Dark" };

	private static Dictionary<int, GSCharacter> s_ByClassID;
	private static Dictionary<int, GSCharacter> s_ByTokenID;

	/// <summary>
	/// Null for an unknown class; with two rows of one class, the first read wins.
	/// </summary>
	public static GSCharacter ByClassID(int classID)
	{
		if (s_ByClassID == null)
		{
			s_ByClassID = new Dictionary<int, GSCharacter>();
			foreach (GSCharacter row in data.Values)
			{
				if (!s_ByClassID.ContainsKey(row.classID))
				{
					s_ByClassID.Add(row.classID, row);
				}
			}
		}
		GSCharacter character;
		s_ByClassID.TryGetValue(classID, out character);
		return character;
	}

	/// <summary>
	/// The hero whose token (hero piece) is the given item; null for any other item.
	/// </summary>
	public static GSCharacter ByTokenID(int tokenItemID)
	{
		if (s_ByTokenID == null)
		{
			s_ByTokenID = new Dictionary<int, GSCharacter>();
			foreach (GSCharacter row in data.Values)
			{
				if (row.tokenItemID > 0 && !s_ByTokenID.ContainsKey(row.tokenItemID))
				{
					s_ByTokenID.Add(row.tokenItemID, row);
				}
			}
		}
		GSCharacter character;
		s_ByTokenID.TryGetValue(tokenItemID, out character);
		return character;
	}

	/// <summary>
	/// The rarity's name, or an empty string for a number that has none.
	/// </summary>
	public static string rarityNameForNumber(int rarity)
	{
		string name;
		return rarityNames.TryGetValue(rarity, out name) ? name : string.Empty;
	}

	/// <summary>
	/// The number of a rarity name in any casing ("Very Rare", "very rare"); 0 for an unknown name.
	/// </summary>
	public static int rarityNumberForName(string name)
	{
		if (name != null)
		{
			foreach (KeyValuePair<int, string> pair in rarityNames)
			{
				if (string.Equals(pair.Value, name.Trim(), StringComparison.OrdinalIgnoreCase))
				{
					return pair.Key;
				}
			}
		}
		return 0;
	}

	[JsonIgnore]
	public string localizedName => LocUtil.Localize(name);

	[JsonIgnore]
	public string localizedDisplayName => LocUtil.Localize(displayName);

	[JsonIgnore]
	public string localizedStory => LocUtil.Localize(story);

	[JsonIgnore]
	public string rarityName => rarityNameForNumber(rarity);

	[JsonIgnore]
	public string localizedRarityName
	{
		get
		{
			string suffix;
			return localizeRarityIDSuffix.TryGetValue(rarity, out suffix) ? LocUtil.LocalizeEnum(suffix) : rarityName;
		}
	}

	[JsonIgnore]
	public virtual Color rarityColor => ColorConstants.RarityColor(rarity);

	[JsonIgnore]
	public virtual string rarityIcon => "Ico_Rarity_" + CultureInfo.InvariantCulture.TextInfo.ToTitleCase(rarityName).Replace(" ", string.Empty);

	/// <summary>
	/// The icon named by the property "&lt;affinity&gt; icon".
	/// </summary>
	[JsonIgnore]
	public virtual string affinityImage => affinity == null ? null : GSProperties.ByIdAsString(affinity.ToLower() + " icon");

	/// <summary>
	/// The experience that takes a hero of this rarity from level - 1 to level; 0 for level 1 and
	/// below.
	/// </summary>
	public int ExpRequiredForLevel(int level)
	{
		if (level <= 1)
		{
			return 0;
		}
		return GSLevelExperience.total(level, rarity) - GSLevelExperience.total(level - 1, rarity);
	}

	/// <summary>
	/// How far a total experience goes past the start of the level it reaches.
	/// </summary>
	public int ExpTowardsNextLevel(int totalExperience)
	{
		int level = GSLevelExperience.levelFromExperience(rarity, totalExperience);
		return totalExperience - GSLevelExperience.total(level, rarity);
	}

	/// <summary>
	/// Drops what a unit caches from its record; the record itself caches nothing.
	/// </summary>
	public virtual void ClearCache()
	{
	}

	public override void PostRuntimeFill()
	{
		localizedRace = Core.Str.IsEmpty(race) ? string.Empty : LocUtil.Localize("Data_GSCharacter_race_" + race);
	}

	protected override void OnClearStaticCache()
	{
		s_ByClassID = null;
		s_ByTokenID = null;
	}
}
