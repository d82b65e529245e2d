namespace JWGame
{
	/// <summary>
	/// The item categories under the names the event tooltips use; each value is the GSItem
	/// category number (ItemCategory) it stands for.
	/// </summary>
	public static class GSItem
	{
		public enum Category
		{
			Pack = ItemCategory.Pack,
			Character = ItemCategory.Unit,
			Craft = ItemCategory.Craft,
			Currency = ItemCategory.GiveCurrency,
			Token = ItemCategory.UnitPiece,
			Switch = ItemCategory.MultipurposeItem,
		}
	}
}
