namespace DB
{
	/// <summary>
	/// Item categories as the store names them: id is the category of the multipurpose items, whose
	/// price is their multipurpose rows' (DB.StoreDB.CalculateCraftCosts).
	/// </summary>
	public enum inventoryItemType
	{
		id = global::ItemCategory.MultipurposeItem,
	}
}
