/// <summary>
/// Tournament type, either guild (0) or personal (1).
/// </summary>
[System.Serializable]
public enum TournamentType
{
    guild = 0,
    personal = 1,
}
