using System;

/// Runtime representation of static data defined for a "GSGuildRanks".
[Serializable]
public class GSGuildRanks : GSStaticData<GSGuildRanks>
{
	// Data

	public string       name;
}
