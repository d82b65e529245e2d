using UnityEngine;

/// <summary>
/// Level cap per rarity, keyed by rarity name; levelID links it to GSLevelExperience.
/// </summary>
[System.Serializable]
public class GSToCLevelCaps : GSStaticData<GSToCLevelCaps>
{
    public int level;
    public string levelID;

    public override void PostEditorFill()
    {
        // Builds the "level N" ID format that GSLevelExperience lookups expect.
        levelID = "level " + level;
    }

    public override void PostEditorFillComplete()
    {
        // Check that every rarity has a level cap entry and that every level cap entry refers to a valid level id
        foreach (string rarityName in GSCharacter.rarityNames.Values)
        {
            if (!GSStaticData<GSToCLevelCaps>.data.ContainsKey(rarityName))
            {
                Debug.LogError("GSToCLevelCaps: No level cap for rarity " + rarityName);
            }
        }

        foreach (GSToCLevelCaps data in GSStaticData<GSToCLevelCaps>.data.Values)
        {
            // check the level id's
            if (GSStaticData<GSLevelExperience>.ByID(data.levelID) == null)
            {
                Debug.LogError("GSToCLevelCaps: Invalid level " + data.levelID);
            }
        }
    }
}
