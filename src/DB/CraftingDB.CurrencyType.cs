namespace DB
{
	/// <summary>
	/// The currency kinds a craft cost names (CraftCost.type), numbered as CurrencyManager numbers them.
	/// </summary>
	public partial class CraftingDB
	{
		public static class CurrencyType
		{
			public const int CROWNS = CurrencyManager.HARD_CURRENCY_TYPE;
			public const int COINS = CurrencyManager.SOFT_CURRENCY_TYPE;
		}
	}
}
