// Stand-in for Utility of Unity's AssetBundleManager sample: the platform folder name of the bundles.
using UnityEngine;

namespace AssetBundles
{
    public static class Utility
    {
        public static string GetPlatformName()
        {
            return Application.platform == RuntimePlatform.IPhonePlayer ? "iOS" : "Android";
        }
    }
}
