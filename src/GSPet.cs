/*
 * Static pet definition rows loaded through GSStaticData, with lookups and values derived for
 * display. The skill is resolved from GSSkill on first read and cached per instance. An item-ID
 * index is built on the first lookup and emptied whenever the base static cache is cleared. The
 * rarity text drives the color, the icon name, the localization term and the property keys used
 * for power fractions. PostRuntimeFill fills the localized strings from the raw name and rarity.
 */
using UnityEngine;
using System.Collections.Generic;
using I2.Loc;

[System.Serializable]
public class GSPet : GSStaticData<GSPet>
{
	public int itemID;
	public string name;
	public string race;
	public string rarity;
	public string skill;
	public string image;
	public string prefab;
	public float prefabYOffset = 0.0f;

	public string localizedName;
	public string localizedRarity;
	
	/// <summary>
	/// Per-instance cache of the resolved skill, excluded from both Unity and JSON serialization,
	/// so copies made through JSON resolve it again.
	/// </summary>
	[System.NonSerialized, Newtonsoft.Json.JsonIgnore]
	private GSSkill _staticSkill;
	[Newtonsoft.Json.JsonIgnore]
	public GSSkill staticSkill
	{
		get
		{
			// A failed lookup is not cached, so each later read repeats the search and logs the
			// error again.
			if (_staticSkill == null)
			{
				var skills = GSSkill.BySkillID(this.skill, false);
				if (skills == null || skills.Count < 1)
				{
					Debug.LogError("GSPet: no skill found for skillID: " + this.skill);
					return null;
				}
				else if (skills.Count > 1)
				{
					Debug.LogWarning("GSPet: skill " + this.skill + " has more than 1 awaken level, which pets can't use.");
				}
				
				// Only the first entry is used when several are returned.
				_staticSkill = skills[0];
			}
			
			return _staticSkill;
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public Color rarityColor
	{
		get
		{
		    // The rarity name is turned into the numeric tier shared with characters before the
		    // color is picked.
		    int rareNum = GSCharacter.rarityNumberForName(this.rarity);
            return ColorConstants.RarityColor(rareNum);
		}
	}

	[Newtonsoft.Json.JsonIgnore]
	public string rarityIcon
	{
		get
		{
			// Title-cases the rarity and strips its spaces, e.g. "very rare" becomes "VeryRare",
			// giving "Ico_Rarity_VeryRare".
			string rarName = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(rarity).Replace(" ", string.Empty);
			return "Ico_Rarity_" + rarName;
		}
	}

	public static string iconForStatType(PetStatType stat)
	{
		switch (stat)
		{
			case PetStatType.Attack: return "Ico_Stat_Attack";
			case PetStatType.Defense: return "Ico_Stat_Def";
			case PetStatType.Speed: return "Ico_Stat_Speed";
			case PetStatType.Health: return "Heart";
			case PetStatType.Crit: return "Ico_Stat_Crit";
			case PetStatType.CritDamage: return "Ico_Stat_CritDmg";
			case PetStatType.Skill: return "Ico_Tab_Skills";
		}
		return null;
	}
	
	// lookup table to speed up finding based off itemID
	[Newtonsoft.Json.JsonIgnore]
	static Dictionary<int, GSPet> s_ByItemID = new Dictionary<int, GSPet>();
	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_ByItemID.Clear();
	}
	public static GSPet ByItemID(int itemID)
	{
		// The index is built on the first call after a clear. If the data has no rows, the index
		// stays empty and is rebuilt on every call. Rows sharing an itemID overwrite earlier ones.
		if (s_ByItemID.Count <= 0)
		{
			if (GSStaticData<GSPet>.data == null)
				return null;
			
			s_ByItemID = new Dictionary<int, GSPet>(GSStaticData<GSPet>.data.Count);
			foreach (GSPet item in GSStaticData<GSPet>.data.Values)
				s_ByItemID[item.itemID] = item;
		}
		
		if (s_ByItemID.ContainsKey(itemID))
			return s_ByItemID[itemID];
		
		Debug.LogError("itemID "+itemID+" was not found!");
		return null;
	}

	/// <summary>
	/// Sums the signature fraction with one fraction for each stat slot the rarity allows. For
	/// example, a stat count of 2 adds primary and secondary but not tertiary. Rarity must be
	/// non-null, since it is lowercased to build the property keys.
	/// </summary>
	public static float powerFractionTotalForRarity(string rarity)
	{
		rarity = rarity.ToLower();
		int count = GSProperties.ByIdAsInt("pet power fraction "+rarity+" stat count");
		float result = GSProperties.ByIdAsFloat("pet power fraction "+rarity+" signature");
		if (count >= 1)
			result += GSProperties.ByIdAsFloat("pet power fraction "+rarity+" primary");
		if (count >= 2)
			result += GSProperties.ByIdAsFloat("pet power fraction "+rarity+" secondary");
		if (count >= 3)
			result += GSProperties.ByIdAsFloat("pet power fraction "+rarity+" tertiary");
		return result;
	}

	public override void PostRuntimeFill()
	{
		localizedName = LocUtil.Localize(name);
		localizedRarity = LocUtil.Localize(RarityLocalizer(rarity));
	}

	private string RarityLocalizer(string rarity)
	{
		// Matches the exact spellings stored in the data, so a different casing falls through to
		// the default.
		switch (rarity)
		{
		case "Common": return "Data_ENUM_Common";
		case "Legendary": return "Data_ENUM_Legendary";
		case "Epic": return "Data_ENUM_Epic";
		case "Rare": return "Data_ENUM_Rare";
		case "Very Rare": return "Data_ENUM_VeryRare";
		}
		return "";
	}
}
