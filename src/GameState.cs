/// <summary>
/// Top-level game states, village or battle, with None as the zero default.
/// </summary>
public enum GameState
{
    None = 0,
    Village = 1,
    Battle = 2,
}
