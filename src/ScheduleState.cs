/// <summary>
/// Schedule phases numbered in sequence, from Future (0) to Ended (4).
/// </summary>
public enum ScheduleState
{
    Future = 0,
    PrePhase = 1,
    MainPhase = 2,
    PostPhase = 3,
    Ended = 4,
}
