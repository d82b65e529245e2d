/// <summary>
/// Pet stat slots, with None at 0, then primary, secondary and tertiary as 1 to 3.
/// </summary>
[System.Serializable]
public enum PetStatSlot
{
    None = 0,
    Primary = 1,
    Secondary = 2,
    Tertiary = 3,
}
