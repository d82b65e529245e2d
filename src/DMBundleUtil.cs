/*
 * Resolves asset names to the asset bundle and bundle manager that hold them, and loads assets and
 * scenes from there. Initialize starts loading one prefabs bundle per manager; IsInitialized is
 * then polled and, as each of those bundles becomes loaded, turns its "prefabs" text asset into an
 * asset-to-bundle map stored in s_AssetBundlePrefabs under the manager's name. The load and lookup
 * methods consult StreamingBundlesManager and those maps, resolving through
 * GetManagerAndBundleName, which searches the managers in ABM_NAMES order. Failed lookups are
 * logged as errors, except in AssetExists, and answered with false, null or Str.EMPTY.
 */
using UnityEngine;
using System.Collections.Generic;
using AssetBundles;
using Core;

public static class DMBundleUtil
{
    // Asset bundle names
    public static readonly string ABM_MENUS = "menus";
    public static readonly string ABM_MENUS_BUNDLE = "prefabs_menus";
    public static readonly string ABM_ENV = "environments";
    public static readonly string ABM_ENV_BUNDLE = "prefabs_environments";
    public static readonly string ABM_CHAR = "characters";
    public static readonly string ABM_CHAR_BUNDLE = "prefabs_characters";

    /// <summary>
    /// Parallel to ABM_PREFABS_BUNDLE: index i of both arrays names one manager and its prefabs
    /// bundle, so the two must keep the same length and order. This order is also the search order
    /// of GetManagerAndBundleName.
    /// </summary>
    public static readonly string[] ABM_NAMES = new [] { ABM_MENUS, ABM_ENV, ABM_CHAR };
    public static readonly string[] ABM_PREFABS_BUNDLE = new[] { ABM_MENUS_BUNDLE, ABM_ENV_BUNDLE, ABM_CHAR_BUNDLE };


    // 
    // Public API 
    // 

    public static void Initialize()
    {
        // Dropping the cached maps makes IsInitialized reread each manager's manifest once the
        // bundles requested below are loaded.
        s_AssetBundlePrefabs.Clear();

        for (int i = 0; i < ABM_NAMES.Length; i++)
        {
            string managerName = ABM_NAMES[i];

            ABM manager = ABMs.Get(managerName);
            // Relies on every manager in ABM_NAMES having been created in Core.ABMs, which
            // MenusABM, EnvABM and CharABM.Create do.
            manager.LoadBundle(ABM_PREFABS_BUNDLE[i], true, true);
        }
    }

    /// <summary>
    /// Meant to be polled after Initialize until it returns true. Managers already cached are
    /// skipped; for the others it returns false at the first whose prefabs bundle is not loaded
    /// yet, keeping the ones cached before it. Example: menus cached, environments loaded,
    /// characters not: environments is read and cached, false is returned, and the next call after
    /// characters loads reads only characters and returns true.
    /// </summary>
    public static bool IsInitialized()
    {
        for (int i = 0; i < ABM_NAMES.Length; i++)
        {
            string managerName = ABM_NAMES[i];
            if (s_AssetBundlePrefabs.ContainsKey(managerName))
                continue;

            string prefabBundleName = ABM_PREFABS_BUNDLE[i];
            if (!Core.ABMs.Get(managerName).IsAssetBundleLoaded(prefabBundleName))
                return false;

            TextAsset prefabsManifest = Core.ABMs.Get(managerName).LoadAsset<TextAsset>(prefabBundleName, "prefabs");
            // Without a manifest the manager stays uncached and is retried on the next call,
            // though this call can still end with true.
            if (prefabsManifest != null)
            {
                // Asset name to bundle name, the shape GetManagerAndBundleName looks up.
                Dictionary<string, string> prefabs = AssetBundleUtil.Deserialize<Dictionary<string, string>>(prefabsManifest);
                s_AssetBundlePrefabs.Add(managerName, prefabs);
            }
        }

        return true;
    }

    /// <summary>
    /// Checks the manager maps before the streaming bundles and logs nothing. It indexes
    /// s_AssetBundlePrefabs directly, so every manager must already be cached by IsInitialized;
    /// otherwise the indexer throws KeyNotFoundException.
    /// </summary>
    public static bool AssetExists(string assetName)
    {
        for (int i = 0; i < ABM_NAMES.Length; i++)
        {
            string managerName = ABM_NAMES[i];

            string bundleName = null;
            if (s_AssetBundlePrefabs[managerName].TryGetValue(assetName, out bundleName))
                return true;
        }

        if (!string.IsNullOrEmpty(StreamingBundlesManager.Instance.GetBundleNameForAsset(assetName)))
            return true;

        return false;
    }

    /// <summary>
    /// A streaming bundle takes precedence over the manager maps; when neither lists the asset the
    /// error is logged and the Str.EMPTY written by GetManagerAndBundleName is returned.
    /// </summary>
    public static string GetBundleNameForAsset(string assetName)
    {
        string bundleName = StreamingBundlesManager.Instance.GetBundleNameForAsset(assetName);
        if (!string.IsNullOrEmpty(bundleName))
            return bundleName;

        string managerName = Str.EMPTY;
        string assetBundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out assetBundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.GetBundleNameForAsset() Could not find bundle name for asset ", assetName));
        }

        return assetBundleName;
    }

    /// <summary>
    /// An asset found in a streaming bundle counts as loaded without any load-state check.
    /// </summary>
    public static bool IsAssetsBundleLoaded(string assetName)
    {
        string bundleName = StreamingBundlesManager.Instance.GetBundleNameForAsset(assetName);
        if (!string.IsNullOrEmpty(bundleName))
            return true;

        string managerName = Str.EMPTY;
        string assetBundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out assetBundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.IsAssetsBundleLoaded() Could not find bundle name for asset ", assetName));
            return false;
        }

        return Core.ABMs.Get(managerName).IsAssetBundleLoaded(assetBundleName);
    }

    /// <summary>
    /// Only the manager maps are searched, so an asset served solely by a streaming bundle is
    /// logged as not found. True means just that a bundle name was found and LoadBundle was called.
    /// </summary>
    public static bool LoadBundleForAsset(string assetName)
    {
        string managerName = Str.EMPTY;
        string assetBundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out assetBundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadBundleForAsset() Could not find bundle name for asset ", assetName));
            return false;
        }

        Core.ABMs.Get(managerName).LoadBundle(assetBundleName, false, true);
        return true;
    }

    public static T LoadAsset<T>(string assetName) where T : UnityEngine.Object
    {
        if (s_AssetBundlePrefabs == null)
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadAsset() Not initialized"));
            return null;
        }

        string streamingBundleName = StreamingBundlesManager.Instance.GetBundleNameForAsset(assetName);
        if (!string.IsNullOrEmpty(streamingBundleName))
        {
            Debug.LogFormat("<color=maroon>Loading asset from streaming bundle {0}: {1}</color>", streamingBundleName, assetName);
            return StreamingBundlesManager.Instance.LoadAsset<T>(streamingBundleName, assetName);
        }

        string managerName = Str.EMPTY;
        string assetBundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out assetBundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadAsset() Could not find bundle name for asset ", assetName));
            return null;
        }

        // The assert only reports a failed load; a null asset is still returned.
        T asset = Core.ABMs.Get(managerName).LoadAsset<T>(assetBundleName, assetName);
        Debug.Assert(asset != null, Str.Build("DMBundleUtil.LoadAsset() Failed to load ", assetName, " from ", assetBundleName));
        return asset;
    }

    public static Core.BundleAssetHandle<T> LoadAssetAsync<T>(string assetName) where T : UnityEngine.Object
    {
        if (s_AssetBundlePrefabs == null)
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadAssetAsync() Not initialized"));
            return null;
        }

        string streamingBundleName = StreamingBundlesManager.Instance.GetBundleNameForAsset(assetName);
        if (!string.IsNullOrEmpty(streamingBundleName))
        {
            Debug.LogFormat("<color=maroon>Loading asset from streaming bundle {0}: {1}</color>", streamingBundleName, assetName);
            return StreamingBundlesManager.Instance.LoadAssetAsync<T>(streamingBundleName, assetName);
        }

        string managerName = Str.EMPTY;
        string assetBundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out assetBundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadAssetAsync() Could not find bundle name for asset ", assetName));
            return null;
        }

        return Core.ABMs.Get(managerName).LoadAssetAsync<T>(assetBundleName, assetName, string.Empty, false);
    }

    /// <summary>
    /// Unlike LoadAsset and LoadAssetAsync this skips the streaming bundle lookup, so only assets
    /// listed in the manager maps load this way.
    /// </summary>
    public static Core.BundleAssetHandleAsync<T> LoadAssetAsyncSlow<T>(string assetName) where T : UnityEngine.Object
    {
        if (s_AssetBundlePrefabs == null)
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadAssetAsyncSlow() Not initialized"));
            return null;
        }

        string managerName = Str.EMPTY;
        string assetBundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out assetBundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadAssetAsyncSlow() Could not find bundle name for asset ", assetName));
            return null;
        }

        return Core.ABMs.Get(managerName).LoadAssetAsyncSlow<T>(assetBundleName, assetName, false);
    }

    public static Core.BundleLevelHandle LoadLevelAsync(string assetName)
    {
        if (s_AssetBundlePrefabs == null)
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadLevelAsync() Not initialized"));
            return null;
        }

        string streamingBundleName = StreamingBundlesManager.Instance.GetBundleNameForAsset(assetName);
        if (!string.IsNullOrEmpty(streamingBundleName))
        {
            return StreamingBundlesManager.Instance.LoadSceneAsync(streamingBundleName, assetName);
        }

        string managerName = Str.EMPTY;
        string assetBundleName = Str.EMPTY;
        if (!GetManagerAndBundleName(assetName, out assetBundleName, out managerName))
        {
            Debug.LogError(Str.Build("DMBundleUtil.LoadLevelAsync() Could not find bundle name for asset ", assetName));
            return null;
        }

        return Core.ABMs.Get(managerName).LoadSceneAsync(assetBundleName, assetName);
    }

    // 
    // Private implementation
    // 

    private static Dictionary<string, Dictionary<string, string>> s_AssetBundlePrefabs = new Dictionary<string, Dictionary<string, string>>(ABM_NAMES.Length);

    /// <summary>
    /// Checks the cached maps in ABM_NAMES order and stops at the first manager listing the asset,
    /// so a name in both menus and characters resolves to menus. Managers not cached yet are
    /// skipped. Note the out order: bundle name before manager name. On a miss both get Str.EMPTY.
    /// </summary>
    private static bool GetManagerAndBundleName(string assetName, out string bundleName, out string managerName)
    {
        for (int i = 0; i < ABM_NAMES.Length; i++)
        {
            string realManagerName = ABM_NAMES[i];

            Dictionary<string, string> bundles = null;
            if (s_AssetBundlePrefabs.TryGetValue(realManagerName, out bundles))
            {
                string realBundleName = null;
                if (bundles.TryGetValue(assetName, out realBundleName))
                {
                    managerName = realManagerName;
                    bundleName = realBundleName;
                    return true;
                }
            }
        }

        managerName = Str.EMPTY;
        bundleName = Str.EMPTY;
        return false;
    }
}
