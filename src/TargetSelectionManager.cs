/// <summary>
/// Whether the player may pick targets now: while the battle waits for the player's skill and no
/// menu (the battle options) has taken the input.
/// </summary>
public static class TargetSelectionManager
{
	public static bool s_AcceptInput = true;

	public static bool AllowSelection()
	{
		return s_AcceptInput && BattleManager.GetCurrentState() == BattleManager.BattleState.PLAYER_SKILL_SELECTION;
	}
}
