// Stand-in for the AppsFlyer SDK's AppsFlyer class and AppsFlyerTrackerCallbacks: every call is
// recorded in AppsFlyer.Calls (method name and arguments) and nothing is sent. No conversion data
// ever arrives.
using System.Collections.Generic;
using UnityEngine;

public static class AppsFlyer
{
    public class Call
    {
        public string Method;
        public object[] Args;
    }

    public static readonly List<Call> Calls = new List<Call>();

    static AppsFlyer()
    {
        PlayerLoop.OnReset += Calls.Clear;
    }

    static void Record(string method, params object[] args)
    {
        Calls.Add(new Call { Method = method, Args = args });
    }

    public static void setIsDebug(bool shouldEnable) { Record("setIsDebug", shouldEnable); }
    public static void setAppsFlyerKey(string key) { Record("setAppsFlyerKey", key); }
    public static void setAppID(string appleAppId) { Record("setAppID", appleAppId); }
    public static void init(string devKey) { Record("init", devKey); }
    public static void loadConversionData(string callbackObject) { Record("loadConversionData", callbackObject); }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        Record("trackRichEvent", eventName, eventValues == null ? null : new Dictionary<string, string>(eventValues));
    }
}

public static class AppsFlyerTrackerCallbacks
{
    // The attribution data as JSON once the SDK has it; with no SDK it stays null.
    public static string conversionData;
}
