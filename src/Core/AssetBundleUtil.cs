using Newtonsoft.Json;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Reads the tables that bundles carry as JSON text assets: a prefabs manifest (asset name ->
    /// bundle name), a sizes table (bundle name -> bytes). A missing asset gives the default.
    /// </summary>
    public static class AssetBundleUtil
    {
        public static T Deserialize<T>(TextAsset asset)
        {
            return asset == null ? default(T) : JsonConvert.DeserializeObject<T>(asset.text);
        }
    }
}
