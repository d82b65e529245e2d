/*
 * Turns a titan's id and level into its passive battle skill. ByTitanIDLevel scans a map of all
 * bonus rows for the matching titan and level, and GetGuildTitanPassiveSkill resolves that row's
 * skillID into a Skill for the given battle character.
 */
using System;
using System.Collections.Generic;
using System.Linq;

/// Runtime representation of static data defined for a "GSGuildTitanPassiveBonus".
[Serializable]
public class GSGuildTitanPassiveBonus : GSStaticData<GSGuildTitanPassiveBonus>
{
	/// <summary>
	/// Keyed by each row's id, not by its titanID; lookups scan the map's values.
	/// </summary>
	static Dictionary<string, GSGuildTitanPassiveBonus> s_ByTitanID = new Dictionary<string, GSGuildTitanPassiveBonus>();
	
	// Data
	
	public int        titanID;
	
	public int       level;
	
	public string   skillID;

    // Access

    public static Skill GetGuildTitanPassiveSkill(BattleCharacter battleCharacter, int titanID, int titanLevel)
    {
        var guildTitanPassiveBonus = ByTitanIDLevel(titanID, titanLevel);

        if (guildTitanPassiveBonus == null)
        {
            // No bonus row for this titan and level means no passive, returned as null without
            // logging.
            return null;
        }

        var skills = GSSkill.BySkillID(guildTitanPassiveBonus.skillID, false);

        if (skills == null
            || skills.Count <= 0)
        {
            UnityEngine.Debug.LogError("BattleCharacter.ApplyPassives: No skill exists with id \"" + guildTitanPassiveBonus.skillID +
                "\", from titan passive bonus with id \"" + guildTitanPassiveBonus.id + "\", for level " + guildTitanPassiveBonus.level +
                " titan with id \"" + guildTitanPassiveBonus.titanID + "\".");

            return null;
        }

        // Only the first static skill found for the id is used.
        return Skill.FromStaticSkill(skills[0], battleCharacter.character, -1);
    }

    public static GSGuildTitanPassiveBonus ByTitanIDLevel(int id, int level)
    {
        if (data != null
            && s_ByTitanID.Count <= 0)
        {
            foreach (var gs in data.Values)
            {
                s_ByTitanID.Add(gs.id, gs);
            }
        }

        // A linear scan returns the first row matching both titanID and level, or null. If data is
        // null the map stays empty and the result is null.
        return s_ByTitanID.Values.Where(x => x.titanID == id && x.level == level).FirstOrDefault();
    }

    protected override void OnClearStaticCache()
    {
        base.OnClearStaticCache();
        s_ByTitanID.Clear();
    }
}
