/// <summary>
/// Game modes: story and event modes are positive, arena and tournament are negative.
/// </summary>
public enum GameMode
{
    None = 0,
    Story = 1,
    DraftDungeon = 2,
    ChallengeEvent = 3,
    RaidEvent = 4,
    Arena = -1,
    Tournament = -2,
}
