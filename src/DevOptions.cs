/*
 * Two static dev purchase options; their setters write 1 or 0 to PlayerPrefs, while both getters
 * return false whatever is stored.
 */
using UnityEngine;

public class DevOptions
{
	private const string PURCHASE_FLOW_KEY = "USE_DEV_PURCHASE_FLOW";
	private const string FAIL_PURCHASES_KEY = "FAIL_DEV_PURCHASES";

	public static bool UseDevPurchaseFlow
	{
		get
		{
			return false;
		}
		set
		{
			PlayerPrefs.SetInt(PURCHASE_FLOW_KEY, value ? 1 : 0);
		}
	}

	public static bool FailDevPurchases
	{
		get
		{
			return false;
		}
		set
		{
			PlayerPrefs.SetInt(FAIL_PURCHASES_KEY, value ? 1 : 0);
		}
	}
}
