/// <summary>
/// Game constants for code that compares raw data values.
/// </summary>
public class Constants
{
	/// <summary>
	/// Item category values (GSItem.category) as plain ints.
	/// </summary>
	public static class ItemCategory
	{
		public const int UnitPiece = (int)global::ItemCategory.UnitPiece;
	}
}
