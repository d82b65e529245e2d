/*
 * Defines per-event point rules, each combining a rule type, an operator, an integer or string
 * parameter and a float value. They are read from JSON with converters that map unknown names to
 * an invalid value instead of failing. Rules are grouped by event id in a static map built on
 * first access and emptied when the static cache is cleared. Callers fetch rules per event or per
 * rule type, test whether a zone, battle or enemy matches the kill-based rules, and build a
 * percentage bonus label for the party-based rules.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using Newtonsoft.Json;
using System;

// Replaces GSEventCharacterBonuses, which was clumsy and overloaded to represent multiple rule types.
[Serializable]
public class GSEventPointRules : GSStaticData<GSEventPointRules>
{
	public enum Operator
	{
		invalid = -1,
		add,
		subtract,
		multiply,
		divide,
		pre_multiply,
		post_multiply,
	}

	public enum RuleType
	{
		Invalid = -1,
		EnemiesKilled,		// intVariable = min # enemies killed, value = multiplier per enemy killed over "intVariable", with no cap
		HeroSurvives,
		HasHero,			// { intVariable = class ID, value = flat multiplier
		AffinityKilled,		// { strVariable = affinity, value = multipler per enemy eith this affinity killed
		RarityKilled,		// { intVariable = rarity, value = multiplier per enemy with this rarity killed
		RaceKilled,
		BrawlTier,
        HasAffinity,       // { strVariable = affinity, value = flat multiplier if party has at least one hero with matching affinity
        HasRarity,         // { intVariable = rarityId, value = flat multiplier if party has at least one hero with matching rarity
        HasRace,           // { strVariable = race, value = flat multiplier if party has at least one hero with matching race
        BattleDifficulty,
        TrophyCountExponential, // { value = base trophy boost, min = boost per 1 trophy above 0 }
	}

	// ----------- LOCAL CACHING AND ACCESS -----------
	static Dictionary<string, List<GSEventPointRules>> s_ByEventID = new Dictionary<string, List<GSEventPointRules>>();

	[JsonProperty("event_id")]
	private string m_EventID = string.Empty;

	[JsonProperty("operation")]
	[JsonConverter(typeof(OperatorConverter))]
	private Operator m_Operation;

	[JsonProperty("rule")]
	[JsonConverter(typeof(RuleTypeConverter))]
	private RuleType m_Rule;

	[JsonProperty("variable")]
	private int m_IntVariable;

	[JsonProperty("strVar")]
	private string m_StringVariable = string.Empty;

	[JsonProperty("value")]
	private float m_Value;

	[JsonIgnore]
	public string EventID { get { return m_EventID; } }

	[JsonIgnore]
	public Operator Operation { get { return m_Operation; } }

	[JsonIgnore]
	public RuleType Rule { get { return m_Rule; } }
	
	[JsonIgnore]
	public int IntVariable { get { return m_IntVariable; } }

	[JsonIgnore]
	public string StringVariable { get { return m_StringVariable; } }

	[JsonIgnore]
	public float Value { get { return m_Value; } }

	protected override void OnClearStaticCache()
	{
		base.OnClearStaticCache();
		s_ByEventID.Clear();
	}

	private static Dictionary<string, List<GSEventPointRules>> GetEventIdMapping()
	{
		// An empty map marks it as unbuilt, so if no rules exist it is rebuilt on every access.
		if (s_ByEventID.Count <= 0)
		{
			CreateEventIdMapping();
		}
		return s_ByEventID;
	}

	private static void CreateEventIdMapping()
	{
		// A new dictionary replaces the old one, and rows are appended per event id in the
		// iteration order of data.
		s_ByEventID = new Dictionary<string, List<GSEventPointRules>>();

		foreach (var ruleDef in data)
		{
			List<GSEventPointRules> rulesForEvent = null;
			if (!s_ByEventID.TryGetValue(ruleDef.Value.EventID, out rulesForEvent))
			{
				rulesForEvent = new List<GSEventPointRules>();
				s_ByEventID[ruleDef.Value.EventID] = rulesForEvent;
			}
			rulesForEvent.Add(ruleDef.Value);
		}
	}

	public static List<GSEventPointRules> ByEventID(string eventID)
	{
		Dictionary<string, List<GSEventPointRules>> eventRules = GetEventIdMapping();

		List<GSEventPointRules> rules = null;
		// Returns the cached list itself for a known event and a new empty list otherwise; a null
		// eventID makes TryGetValue throw.
		if (eventRules.TryGetValue(eventID, out rules))
		{
			return rules;
		}

		return new List<GSEventPointRules>();
	}

	public class RuleTypeConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType) { return objectType == typeof(RuleType); }
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			try
			{
				// Enum.Parse matches enum names case-sensitively and also accepts numeric strings;
				// a missing value or an unknown name lands in the catch.
				return (RuleType)Enum.Parse(typeof(RuleType), reader.Value.ToString());
			}
			catch
			{
				Debug.LogWarningFormat("Unable to convert RuleType {0} while deserializing GSEventPointRules", reader.Value);
				// Invalid lets loading continue, so a rule with a bad type stays in the data but
				// matches none of the typed cases below.
				return RuleType.Invalid;
			}
		}
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			try
			{
				var operationObj = (RuleType)value;
				// Writes the enum name, which is the same form ReadJson parses back.
				writer.WriteValue(operationObj.ToString());
			}
			catch
			{
				writer.WriteValue(string.Empty);
			}
		}
	}
	public class OperatorConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType) { return objectType == typeof(Operator); }
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			try
			{
				// Uses the same name-based parsing as RuleTypeConverter, falling back to
				// Operator.invalid.
				return (Operator)Enum.Parse(typeof(Operator), reader.Value.ToString());
			}
			catch
			{
				Debug.LogWarningFormat("Unable to convert Operator {0} while deserializing GSEventPointRules", reader.Value);
				return Operator.invalid;
			}
		}
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			try
			{
				var operationObj = (Operator)value;
				writer.WriteValue(operationObj.ToString());
			}
			catch
			{
				writer.WriteValue(string.Empty);
			}
		}
	}

	/// <summary>
	/// This is a lazy iterator: the mapping is read only when enumeration starts. A rule is yielded
	/// once for each listed type it equals, so repeating a type in ruleTypes yields its rules
	/// twice. An unknown event yields nothing.
	/// </summary>
	public static IEnumerable<GSEventPointRules> GetEventRulesByType(string eventID, params RuleType[] ruleTypes)
	{
		Dictionary<string, List<GSEventPointRules>> mapping = GetEventIdMapping();
		List<GSEventPointRules> list = null;
		if (mapping.TryGetValue(eventID, out list))
		{
			foreach (var rule in list)
			{
				foreach (var ruleType in ruleTypes)
				{
					if (rule.Rule == ruleType)
					{
						yield return rule;
					}
				}
			}
		}

		yield break;
	}

	public static bool ZoneMatchesRule(int zoneID, List<GSEventPointRules> rules)
	{
		// Returns true as soon as any battle in the zone has an enemy that matches any rule.
		var battles = DB.BattleDB.GetBattlesInZone(zoneID);
		foreach (var battle in battles)
		{
			if (BattleMatchesRules(battle.ID, rules))
			{
				return true;
			}
		}
		return false;
	}

	public static bool BattleMatchesRules(int battleID, List<GSEventPointRules> rules)
	{
		int rulesCount = rules.Count;
		// An empty rule list matches nothing, so the enemy lookup is skipped.
		if (rulesCount == 0)
		{
			return false;
		}

		var battleEnemies = GSBattleEnemy.ByBattleID(battleID);
		int battleEnemiesCount = battleEnemies.Count;
		for (int i = 0; i < battleEnemiesCount; i++)
		{
			// Enemy ids that resolve to no character are skipped.
			var enemy = GSStaticData<GSCharacter>.ByID(battleEnemies[i].enemyID);
			if (enemy != null)
			{
				for (int ruleIndex = 0; ruleIndex < rulesCount; ruleIndex++)
				{
					if (EnemyMatchesRule(rules[ruleIndex], enemy))
                    {
						return true;
					}
				}
			}
		}

		return false;
	}

	public static bool EnemyMatchesRule(GSEventPointRules rule, GSCharacter enemy)
	{
		// Only the three kill-by-attribute rule types can match an enemy; every other type returns
		// false.
		switch (rule.m_Rule)
		{
			case RuleType.AffinityKilled:
				return Str.Equals(enemy.affinity, rule.m_StringVariable);
			case RuleType.RaceKilled:
				return Str.Equals(enemy.race, rule.m_StringVariable);
			case RuleType.RarityKilled:
				return enemy.rarity == rule.m_IntVariable;
        }
		return false;
	}

	public string GetBonusText()
    {
        // Value is a fraction, so 0.25 gives the label suffix +25%.
        float bonusValue = m_Value * 100.0f;

		switch (m_Rule)
		{
			case RuleType.HasHero:
				{
					GSCharacter char1 = GSCharacter.ByClassID(m_IntVariable);

					// The label joins the hero's localized display name and localized name with a
					// space, for the class id held in the integer parameter.
					string heroName = Str.Build(char1.localizedDisplayName, " ", char1.localizedName);
					return string.Format("{0} +{1}%", heroName, bonusValue);
				}
			case RuleType.HasAffinity:
				{
					// the strings are like "Data_GSCharacter_affinity_label_fire"
					string affinityName = LocUtil.LocalizeEnum(m_StringVariable);
					return string.Format("{0} +{1}%", affinityName, bonusValue);
				}
			case RuleType.HasRarity:
				{
					// The integer parameter indexes the rarity suffix table, so it must lie within
					// that table's range.
					string rarity = LocUtil.LocalizeEnum(GSCharacter.localizeRarityIDSuffix[m_IntVariable]);
					return string.Format("{0} +{1}%", rarity, bonusValue);
				}
			case RuleType.HasRace:
				{
					// The localization key is Data_GSCharacter_race_ followed by the string
					// parameter.
					string race = LocUtil.Localize("Data_GSCharacter_race_" + m_StringVariable);
					return string.Format("{0} +{1}%", race, bonusValue);
				}
			// These types produce no label but, unlike the default case, log nothing.
			case RuleType.TrophyCountExponential:
				return string.Empty;
            case RuleType.BrawlTier:
                return string.Empty;
			default:
				Debug.LogWarningFormat("Unsupported rule type for character bonus text: {0}", m_Rule);
				return string.Empty;
			
		}
    }
}
