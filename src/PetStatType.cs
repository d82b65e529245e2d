/// <summary>
/// Pet stat kinds numbered 1 to 7, with None as zero.
/// </summary>
[System.Serializable]
public enum PetStatType
{
    None = 0,
    Attack = 1,
    Defense = 2,
    Speed = 3,
    Health = 4,
    Crit = 5,
    CritDamage = 6,
    Skill = 7,
}
