using System.Collections.Generic;
using Newtonsoft.Json;
using System;

[Serializable]
public class GSCharacterRankUp : GSStaticData<GSCharacterRankUp>
{
	static private Dictionary<Signature, string> s_IdsBySignature = new Dictionary<Signature, string>();
	public string overrideCharacterID;
	public int rarity		= -1;
	public int nextRank		= -1;
	public int coinCost		= -1;
	public int tokenQuantity= -1;
	
	//................................................................................
	private struct Signature
	{
		private string overrideCharacterID;
		private int rarity, currentRank;
		public Signature(string overrideCharacterID, int rarity, int currentRank)
		{
			// Empty and null ids must hash the same so generic rows are found by the null-id
			// fallback.
			this.overrideCharacterID = Core.Str.IsEmpty(overrideCharacterID) ? null : overrideCharacterID;
			this.rarity = rarity;
			this.currentRank = currentRank;
		}
	};

	//................................................................................
	public static GSCharacterRankUp GetRankUpCosts(string characterID, int rarity, int rank)
	{
		// Rebuilt whenever the map is empty, including when the data holds no rows at all.
		if (s_IdsBySignature.Count <= 0) Init();

		// First, check for a match based on the character, rarity, and rank.
		var signature = new Signature(characterID, rarity, rank);
		// A character-specific row takes priority over the generic row for the same rarity and
		// rank.
		if (s_IdsBySignature.ContainsKey(signature)) return GSStaticData<GSCharacterRankUp>.ByID(s_IdsBySignature[signature]);

		// No match, so check for a rank-up struct that applies to all characters, and has the same stats.
		signature = new Signature(null, rarity, rank);
		if (s_IdsBySignature.ContainsKey(signature)) return GSStaticData<GSCharacterRankUp>.ByID(s_IdsBySignature[signature]);

		return null;
	}

	//................................................................................
	public static GSCharacterRankUp GetRankUpCosts(Character character)
	{
		if (character == null) return null;

		return GetRankUpCosts(character.id, character.rarity, character.rank);
	}

	//................................................................................
	private static void Init()
	{
		s_IdsBySignature = new Dictionary<Signature, string>();
		foreach (var rankUp in data.Values)
		{ // note that rank-up data structs replaces rank (rank is current level beffore ranking up)
			// Keyed by the rank before ranking up; for example, nextRank 4 is stored under
			// currentRank 3. Duplicate signatures keep the last row.
			s_IdsBySignature[new Signature(rankUp.overrideCharacterID, rankUp.rarity, rankUp.nextRank - 1)] = rankUp.id;
		}
	}

	/// <summary>
	/// Clearing empties the map so the next lookup calls Init again.
	/// </summary>
	protected override void OnClearStaticCache() { base.OnClearStaticCache(); s_IdsBySignature.Clear(); }
};
