/// <summary>
/// Item constants for reward displays.
/// </summary>
public class ItemConstants
{
	/// <summary>
	/// Item categories (GSItem.category) that reward lists treat apart.
	/// </summary>
	public enum Category
	{
		HERO_PIECE = (int)ItemCategory.UnitPiece,
		XP = (int)ItemCategory.Xp,
	}
}
