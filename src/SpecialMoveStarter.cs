/// <summary>
/// Starts friendship combos (a second hero joining an attack). The tutorial forces the roll that
/// decides whether one starts: tutorialFriendComboForceVal is the roll it uses, negative for none.
/// </summary>
public static class SpecialMoveStarter
{
	public static float tutorialFriendComboForceVal = -1f;
}
