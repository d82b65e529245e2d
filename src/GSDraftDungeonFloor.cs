using System;

[Serializable]
public class GSDraftDungeonFloor : GSStaticData<GSDraftDungeonFloor>
{
    public string floorName;
    public string floorDesc;
    public int rewardItemID;    // for items only

    // building information
    // all the stuff necessary to build a dungeon floor
    public int mapID;
    public int testIndex;

    // flags
    public DraftDungeonRewardType rewardType;   // accounts for rewardItemID

    public GSDraftDungeonFloor() { }

    /// <summary>
    /// Intentionally empty: floor rows have no derived fields.
    /// </summary>
    public override void PostRuntimeFill ()
    {
    }
}
