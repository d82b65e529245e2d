using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// The ABMs by name (DMBundleUtil.ABM_NAMES), each on its own GameObject that outlives scene
    /// loads, and the switches that their background downloads obey: background downloading (off
    /// while the loading screen shows) and random downloading (the rest of each manifest, once the
    /// tutorial is over).
    /// </summary>
    public static class ABMs
    {
        static readonly Dictionary<string, ABM> s_ABMs = new Dictionary<string, ABM>();
        internal static bool s_BackgroundDownloadingAllowed = true;
        internal static bool s_RandomDownloadingAllowed;

        // A destroyed ABM (an engine reset) no longer exists.
        public static bool Exists(string name)
        {
            ABM abm;
            return s_ABMs.TryGetValue(name, out abm) && abm != null;
        }

        public static ABM Get(string name)
        {
            ABM abm;
            s_ABMs.TryGetValue(name, out abm);
            return abm;
        }

        public static void Create(string name)
        {
            GameObject go = new GameObject(Str.Build("ABM - ", name));
            Object.DontDestroyOnLoad(go);
            ABM abm = go.AddComponent<ABM>();
            abm.m_Name = name;
            s_ABMs[name] = abm;
        }

        public static bool Initialized()
        {
            return s_ABMs.Values.All(abm => abm != null && abm.IsInitialized());
        }

        // Adds the sizes of the bundles that every ABM was asked for, and of those already downloaded.
        public static void GetBytes(ref long currentBytes, ref long totalBytes)
        {
            foreach (ABM abm in s_ABMs.Values)
            {
                if (abm != null)
                    abm.GetBytes(ref currentBytes, ref totalBytes);
            }
        }

        public static void SetBackgroundDownloadingAllowed(bool allowed)
        {
            s_BackgroundDownloadingAllowed = allowed;
        }

        public static void SetRandomDownloadingAllowed(bool allowed)
        {
            s_RandomDownloadingAllowed = allowed;
        }

        /// <summary>
        /// Stops the downloads, unloads every bundle and forgets the ABMs (their objects are
        /// destroyed), so that the next start makes and initializes them again.
        /// </summary>
        public static void Reset()
        {
            AssetBundleManager.Reset();
            foreach (ABM abm in s_ABMs.Values)
            {
                if (abm != null)
                    Object.Destroy(abm.gameObject);
            }
            s_ABMs.Clear();
            s_BackgroundDownloadingAllowed = true;
            s_RandomDownloadingAllowed = false;
        }
    }
}
