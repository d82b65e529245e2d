// Stand-in for LoadedAssetBundle and QueuedAssetBundle of Unity's AssetBundleManager sample (src/AssetBundles
// holds the manager, not these): a loaded bundle with the count of its users, and a bundle waiting for a
// download slot with the callbacks to call when its download starts.
using System;
using UnityEngine;

namespace AssetBundles
{
    public class LoadedAssetBundle
    {
        public AssetBundle m_AssetBundle;
        public int m_ReferencedCount;

        public LoadedAssetBundle(AssetBundle assetBundle)
        {
            m_AssetBundle = assetBundle;
            m_ReferencedCount = 1;
        }

        // unloadAllLoadedObjects: the assets loaded from the bundle are destroyed too.
        public void OnUnload(bool unloadAllLoadedObjects)
        {
            m_AssetBundle.Unload(unloadAllLoadedObjects);
        }
    }

    public class QueuedAssetBundle
    {
        public string assetBundleName;
        public bool isLoadingAssetBundleManifest;
        // Receives the download operation, or null when the download could not start.
        public Action<AssetBundleLoadOperation> onStart;
    }
}
