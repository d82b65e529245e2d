/*
 * Sets up the install-attribution SDK when the object wakes and receives its conversion and
 * app-open callbacks by method name. It keeps the parsed media source and campaign in
 * conversionData. Static helpers send rich events: offerwall events when a configured battle count
 * or player level is reached exactly, and day-0 store purchase events. Those helpers read the
 * current user and the server clock, and the level check is wired to LevelManager.OnLevelUpdate
 * for the object's lifetime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

public class AppsFlyerManager : Singleton<AppsFlyerManager> {
    bool tokenSent = false;

    /// <summary>
    /// Only media_source and campaign are mapped from the conversion JSON; Json.NET ignores other
    /// keys by default.
    /// </summary>
    public class ConversionData {
        public string media_source;
        public string campaign;
    }

	/// <summary>
	/// Property keys read through GSProperties.ByIdAsInt. They give the battle count and the player
	/// level that trigger the short and long offerwall events.
	/// </summary>
	public static string S_APPSFLYER_OFFERWALL_SHORT="af offerwall short battle to complete";
	public static string S_APSSFLYER_OFFERWALL_TALL="af offerwall long player level to reach";

    /// <summary>
    /// Stays null until a conversion payload parses successfully.
    /// </summary>
    public ConversionData conversionData = null;

    public AppsFlyerManager() {
    }

    #region ios_receiver
    /// <summary>
    /// Reads the conversion string cached by AppsFlyerTrackerCallbacks. A null value becomes an
    /// empty string so the Contains check in didReceiveConversionData can run.
    /// </summary>
    public void ios_receiver() {
        string cdString = AppsFlyerTrackerCallbacks.conversionData;
        if (cdString == null)
            cdString = String.Empty;
        didReceiveConversionData(cdString);
    }
    #endregion

    /// <summary>
    /// runInBackground keeps the player updating while unfocused. DontDestroyOnLoad keeps this
    /// object, and its static event subscription, alive across scene loads.
    /// </summary>
    void Awake () {
		Application.runInBackground = true;
        
        DontDestroyOnLoad (this);

        AppsFlyer.setIsDebug (true);
        AppsFlyer.setAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");

        // Paired with the unsubscribe in OnDestroy, so the static event doesn't keep calling a
        // destroyed instance.
        LevelManager.OnLevelUpdate += CheckTallOfferwall;

        AppsFlyer.setAppID ("YOUR_APPSFLYER_APP_ID");
        AppsFlyer.init ("YOUR_APPSFLYER_DEV_KEY");
        // The argument names the GameObject that receives the callback methods below, so this
        // object's name must match it.
        AppsFlyer.loadConversionData("AppsFlyerManager");
    }

	void OnDestroy() {
		LevelManager.OnLevelUpdate -= CheckTallOfferwall;
	}
	
	/// <summary>
	/// Acts only in the frame Escape goes down. It calls the Android activity's
	/// moveTaskToBack(true), which sends the app to the background instead of closing it. It is
	/// Android-only, and because Update is empty it must be called each frame from elsewhere.
	/// </summary>
	public void back_button_pressed_send_to_background() {
	    if( Input.GetKeyDown(KeyCode.Escape) ) {
            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		    AndroidJavaObject javaObject = jc.GetStatic<AndroidJavaObject>("currentActivity");
		    javaObject.Call<bool>("moveTaskToBack", true);
	    }
	}

    void Update() {
    }

    #region IAppsFlyerConversionData
    // Marks AppsFlyer CallBacks
    public void didReceiveConversionData (string conversionDataJson) {
        Debug.Log("AppsFlyerTrackerCallbacks:: got conversion data = " + conversionDataJson);

        // Organic versus non-organic is decided by a substring check on the raw JSON ("Non"
        // anywhere in it), and the result is only logged.
        if (conversionDataJson.Contains("Non")) {
            Debug.Log("Non-Organic Install");
        }
        else {
            Debug.Log("Organic Install");
        }

        JsonSerializerSettings settings = new JsonSerializerSettings {
            NullValueHandling = NullValueHandling.Ignore
        };

        // A parse failure is logged and leaves any earlier conversionData unchanged.
        try {
            conversionData = JsonConvert.DeserializeObject<ConversionData>(conversionDataJson, settings);
        }
        catch (Exception exception) {
            Debug.LogWarning("Couldn't parse the conversion data into an object: " + exception.Message);
        }
    }
    #endregion
    #region IAppsFlyerConversionData
    public void didReceiveConversionDataWithError (string error) {
        Debug.Log("AppsFlyerTrackerCallbacks:: got conversion data error = " + error);
    }
    #endregion
    #region IAppsFlyerConversionData
    public void onAppOpenAttribution (string validateResult) {
        Debug.Log("AppsFlyerTrackerCallbacks:: got onAppOpenAttribution  = " + validateResult);
    }
    #endregion
    #region IAppsFlyerConversionData
    public void onAppOpenAttributionFailure (string error) {
        Debug.Log("AppsFlyerTrackerCallbacks:: got onAppOpenAttributionFailure error = " + error);
    }

	public static void SendRichEvent(string eventName, Dictionary<string, string> eventInfo)
	{
		AppsFlyer.trackRichEvent(eventName, eventInfo);
	}
	
	/// <summary>
	/// Fires only for a win on a battle not beaten before, and only when battleCompleted equals the
	/// configured count exactly. A count that skips past the value never fires the event.
	/// </summary>
	public static void CheckShortOfferwall(bool playerWin, int battleCompleted)
	{
		if(playerWin && !BattleInitData.battleHasBeenBeatenBefore)
		{
			int shortBattleCount = GSProperties.ByIdAsInt(S_APPSFLYER_OFFERWALL_SHORT);
			
			if(battleCompleted == shortBattleCount) {
				Dictionary<string, string> eventInfo = new Dictionary<string, string>();
				
				AddGenericPlayerInfoToEvent(ref eventInfo);
				
				SendRichEvent("af_offerwall_short", eventInfo);
				Debug.Log(Core.Str.Build("af_offerwall_short", eventInfo.ToString()));
			}
		}
	}
	
	/// <summary>
	/// Runs as the LevelManager.OnLevelUpdate handler. It sends the long offerwall event only when
	/// the newly reached level equals the configured level exactly.
	/// </summary>
	public static void CheckTallOfferwall(bool newPlayerLevelReached)
	{
		if(newPlayerLevelReached)
		{
			int playerLevel = BlitzHelper.currentUser.GetLevel();
			int playerLevelToReach = GSProperties.ByIdAsInt(S_APSSFLYER_OFFERWALL_TALL);
			
			if(playerLevel == playerLevelToReach) {
				Dictionary<string, string> eventInfo = new Dictionary<string, string>();
				
				AddGenericPlayerInfoToEvent(ref eventInfo);
				
				SendRichEvent("af_offerwall_long", eventInfo);
				Debug.Log(Core.Str.Build("af_offerwall_long", eventInfo.ToString()));
			}
		}
	}
	
	public static void CheckForStoreActivityOnDay(int dayToCheckFor, GSStoreItems itemBought, ServerObjects.ServerObj_Response respObj)
	{
		DateTime now = DBTimeHelper.GetCurrentDBDateTime();
        // creationTimestamp is taken as Unix seconds in UTC and compared with the server clock.
        DateTime creationDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(BlitzHelper.currentUser.creationTimestamp);
		// Floor of elapsed days. Example: created 30 hours ago gives 1.25 days, so the value is 1.
		int daysSinceInstall = Mathf.FloorToInt((float)(now - creationDate).TotalDays);

		if (daysSinceInstall - dayToCheckFor == 0)
        {
			Dictionary<string, string> eventInfo = new Dictionary<string, string>();
				
			AddGenericPlayerInfoToEvent(ref eventInfo);
			
			eventInfo.Add("item_name", itemBought.name);
			
			var prices = DB.StoreDB.CalculateCraftCosts(itemBought);

			// Only a check for day 0 sends anything; other days pass the day test but send no
			// event.
			if(dayToCheckFor == 0) {
				// A crown purchase with a positive cost sends both the crowns and the any event,
				// then returns so no other cost key is added. A zero crown cost falls through to
				// the generic branch below.
				if(prices.firstCurrencyCost.type == DB.CraftingDB.CurrencyType.CROWNS) {
					if(prices.firstCurrencyCost.amount > 0) {
						eventInfo.Add("cost_crowns", prices.firstCurrencyCost.amount.ToString());
						
						SendRichEvent("day0_shop_crowns", eventInfo);
						SendRichEvent("day0_shop_any", eventInfo);
						return;
					}
				} 
			
				// Coins take priority over the IAP test. Any other currency that has no IAPID is
				// recorded by type name.
				if(prices.firstCurrencyCost.type == DB.CraftingDB.CurrencyType.COINS) {
					eventInfo.Add("cost_coins", prices.firstCurrencyCost.amount.ToString());
				} else if(itemBought.IAPID != 0) {
					eventInfo.Add("cost_iap", prices.firstCurrencyCost.amount.ToString());
				} else {
					eventInfo.Add("currency_other", prices.firstCurrencyCost.type.ToString());
					eventInfo.Add("cost_other", prices.firstCurrencyCost.amount.ToString());
				}
				
				SendRichEvent("day0_shop_any", eventInfo);
			}
		}
	}
	
	/// <summary>
	/// Adds user_id and seconds_since_install. Dictionary.Add throws on a duplicate key, so this
	/// must run once per dictionary, before any other entry with those names.
	/// </summary>
	public static void AddGenericPlayerInfoToEvent(ref Dictionary<string, string> Dict)
	{
		DateTime now = DBTimeHelper.GetCurrentDBDateTime();
        DateTime creationDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(BlitzHelper.currentUser.creationTimestamp);
		int secondsSinceInstall = Mathf.FloorToInt((float)(now - creationDate).TotalSeconds);
		
		Dict.Add("user_id", BlitzHelper.currentUser.ID.ToString());
		Dict.Add("seconds_since_install", secondsSinceInstall.ToString());
	}
    #endregion
}
