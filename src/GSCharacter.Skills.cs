using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// The skills of a hero's record, kept apart from GSCharacter.cs because GSSkill compiles only with
/// the battle layer (GSSkill -> GSEffect -> Effect); the rest of GSCharacter does not wait for it.
/// </summary>
public partial class GSCharacter
{
	/// <summary>
	/// Skill line -> its tiers, for each of skillID1..3 that names a known line.
	/// </summary>
	[JsonIgnore]
	public Dictionary<string, List<GSSkill>> rawSkills
	{
		get
		{
			Dictionary<string, List<GSSkill>> lines = new Dictionary<string, List<GSSkill>>();
			foreach (string skillID in new string[] { skillID1, skillID2, skillID3 })
			{
				if (Core.Str.IsEmpty(skillID) || lines.ContainsKey(skillID))
				{
					continue;
				}
				List<GSSkill> tiers = GSSkill.BySkillID(skillID, skillsOverridden);
				if (tiers != null && tiers.Count > 0)
				{
					lines.Add(skillID, tiers);
				}
			}
			return lines;
		}
	}

	/// <summary>
	/// The lowest tier of the friendship skill line; null when the hero has none.
	/// </summary>
	[JsonIgnore]
	public GSSkill rawFriendshipSkill
	{
		get
		{
			if (Core.Str.IsEmpty(friendshipSkillID))
			{
				return null;
			}
			List<GSSkill> tiers = GSSkill.BySkillID(friendshipSkillID, skillsOverridden);
			return tiers == null ? null : tiers.OrderBy(x => x.awakenLevel).FirstOrDefault();
		}
	}
}
