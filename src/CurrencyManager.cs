/*
 * Replaces the current user's currency dictionary with a new one and reports the hard and soft
 * currency changes to listeners. updateCurrency reads both balances through getCurrency before and
 * after the swap, so a missing user, dictionary or type counts as 0 on either side. It then
 * refreshes upgrade notifications and raises OnCurrencyUpdate with both deltas and the caller's
 * source string.
 */
using System.Collections.Generic;
using Core;
using DB;

public class CurrencyManager
{
    public const int HARD_CURRENCY_TYPE = 1;
    public const int SOFT_CURRENCY_TYPE = 2;
    public const int STAR_POINTS_TYPE = 4;

    /// <summary>
    /// Invoked every time a change in currency occurs. 
    /// [Hard Change][Soft Change]
    /// </summary>
    public static event currencyUpdated OnCurrencyUpdate;
    public delegate void currencyUpdated(long crownChange, long coinChange, string source);
    public static void updateCurrency(Dictionary<int, long> cur, string source)    
    {
        if (BlitzHelper.currentUser == null)
            return;

        // Baselines are read before the swap. With no prior dictionary or key the baseline is 0,
        // so a first update reports the whole new amount as the change.
        long lastCrowns = getCurrency(HARD_CURRENCY_TYPE);
        long lastCoins = getCurrency(SOFT_CURRENCY_TYPE);

        if (BlitzHelper.currentUser.currency == null)
            BlitzHelper.currentUser.currency = new Dictionary<int, long>();

        // cur is stored by reference, so later edits to the caller's dictionary change the user's
        // balances. A null cur makes getCurrency return 0 for every type.
        BlitzHelper.currentUser.currency = cur;
        
        // For example, 100 coins before and 80 after gives coinChange -20.
        long crownChange = getCurrency(HARD_CURRENCY_TYPE) - lastCrowns;
        long coinChange = getCurrency(SOFT_CURRENCY_TYPE) - lastCoins;

        AlertManager.UpdateUpgradeNotifications();

        if (OnCurrencyUpdate != null)
        {
            OnCurrencyUpdate(crownChange, coinChange, source);
        }
    }

    /// <summary>
    /// Get the current currency based on a type.
    /// </summary>
    /// <returns>The currency.</returns>
    /// <param name="type">Type.</param>
    public static long getCurrency(int type)
    {
        if (BlitzHelper.currentUser == null)
            return 0;

        if (BlitzHelper.currentUser.currency == null)
            return 0;

        if (!BlitzHelper.currentUser.currency.ContainsKey(type))
            return 0;

        return BlitzHelper.currentUser.currency[type];
    }

}
