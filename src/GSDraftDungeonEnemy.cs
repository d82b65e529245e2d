using System;

/// <summary>
/// An enemy in a Dungeon.
/// </summary>
[Serializable]
public class GSDraftDungeonEnemy : GSStaticData<GSDraftDungeonEnemy>
{
    public string floorID;
    /// <summary>
    /// Rows sharing a floorID are told apart and ordered by this value.
    /// </summary>
    public int group; // ordering position within a floor
    public string name;
    public int classID;
    public float powerMultiplier;

    /// <summary>
    /// Intentionally empty: enemy rows need no derived fields after loading.
    /// </summary>
    public override void PostRuntimeFill()
    {
    }
}
