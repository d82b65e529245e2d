/// <summary>
/// Which part of the game is running: the village or a battle set it when their scene starts,
/// and leaving it (or restarting the game) sets it back to None.
/// </summary>
public static class GameStateManager
{
	private static GameState s_GameState = GameState.None;

	public static GameState GetGameState()
	{
		return s_GameState;
	}

	public static void SetGameState(GameState gameState)
	{
		s_GameState = gameState;
	}

	public static void Reset()
	{
		s_GameState = GameState.None;
	}
}
