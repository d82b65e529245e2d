namespace JWGame
{
	/// <summary>
	/// The item categories (GSItem.category) that reward tooltips tell apart, by the numbers the item
	/// table uses (ItemCategory): a pack, a hero, a crafted item, a currency, a hero's token and a
	/// multipurpose (switch) item.
	/// </summary>
	public static class GSItem
	{
		public enum Category
		{
			Pack = (int)global::ItemCategory.Pack,
			Character = (int)global::ItemCategory.Unit,
			Craft = (int)global::ItemCategory.Craft,
			Currency = (int)global::ItemCategory.GiveCurrency,
			Token = (int)global::ItemCategory.UnitPiece,
			Switch = (int)global::ItemCategory.MultipurposeItem,
		}
	}
}
