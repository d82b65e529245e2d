/// <summary>
/// Guild ranks numbered from Goblin at 100 up to GuildLeader at 1000, with gaps between values.
/// </summary>
public enum GuildRank
{
    Goblin = 100,
    Scholar = 500,
    Lancer = 510,
    Mercenary = 520,
    Scaleguard = 530,
    Reaper = 540,
    KeyMaster = 550,
    Officer = 800,
    ViceLeader = 900,
    GuildLeader = 1000,
}
