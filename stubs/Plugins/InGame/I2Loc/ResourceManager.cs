// Stand-in for I2 Localization's ResourceManager: finds an asset by name for the localization, asking
// the registered bundle managers (IResourceManager_Bundles) first, then the loaded asset bundles,
// then Resources.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public interface IResourceManager_Bundles
    {
        T LoadFromBundle<T>(string path) where T : UnityEngine.Object;
    }

    public class ResourceManager
    {
        static ResourceManager mInstance;

        public static ResourceManager pInstance
        {
            get
            {
                if (mInstance == null)
                    mInstance = new ResourceManager();
                return mInstance;
            }
        }

        public List<IResourceManager_Bundles> mBundleManagers = new List<IResourceManager_Bundles>();

        static ResourceManager()
        {
            PlayerLoop.OnReset += () => mInstance = null;
        }

        /// <summary>
        /// Nothing is cached, so every call searches again, whereas I2 keeps loaded assets in a
        /// cache and first checks its own Assets list.
        /// </summary>
        public T GetAsset<T>(string Name) where T : UnityEngine.Object
        {
            if (string.IsNullOrEmpty(Name))
                return null;
            foreach (IResourceManager_Bundles manager in mBundleManagers)
            {
                T asset = manager.LoadFromBundle<T>(Name);
                if (asset != null)
                    return asset;
            }
            foreach (AssetBundle bundle in AssetBundle.GetAllLoadedAssetBundles())
            {
                T asset = bundle.LoadAsset<T>(Name);
                if (asset != null)
                    return asset;
            }
            return Resources.Load<T>(Name);
        }
    }
}
