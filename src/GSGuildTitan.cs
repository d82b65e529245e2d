using System;
using System.Collections.Generic;
using I2.Loc;

/// Runtime representation of static data defined for a "GSGuildTitan".
[Serializable]
public class GSGuildTitan : GSStaticData<GSGuildTitan>
{
    static Dictionary<string, GSGuildTitan> byID = new Dictionary<string, GSGuildTitan>();

    // Data

    public long     unlock_cost_coins;

	public string   name;
	
	// LocalizedStrings

	public string   localizedName;

    public string statusIcon;

    // Access

    /// Returns named item or null if not found.
    public static GSGuildTitan ByID(int id)
    {
        // Titans are looked up by their decimal string id, so 5 looks up "5".
        return ByID(id.ToString());
    }

    // Runtime

    public override void PostRuntimeFill()
    {
        // Until the post-intro localization source has loaded, localizedName stays unset.
        if (LocalizationManager.postIntroSourceLoaded)
        {
            localizedName = LocUtil.Localize(name);
        }

        base.PostRuntimeFill();
    }
}
