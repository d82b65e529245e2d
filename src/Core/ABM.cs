using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using UnityEngine;
using UnityEngine.Networking;

namespace Core
{
    /// <summary>
    /// The part of an ABM that the start and DMBundleUtil use: one named set of bundles (menus,
    /// environments, characters), made by ABMs.Create and set up by Initialize. Its
    /// AssetBundleManager of the same name holds the manifest (the bundle named after the set, under
    /// the base URL), the download slots and the loaded bundles. Bundles are asked for only after
    /// Initialize has finished (ABMs.Initialized). A required bundle goes ahead of those waiting for a
    /// slot; the download queue is fetched one bundle at a time while nothing else downloads and
    /// background downloading is allowed, followed, once random downloading is allowed, by the rest of
    /// the manifest.
    /// </summary>
    public partial class ABM
    {
        internal string m_Name;
        AssetBundleManager m_Manager;
        bool m_Initialized;
        Dictionary<string, long> m_Sizes = new Dictionary<string, long>();
        readonly List<string> m_Queue = new List<string>();
        readonly HashSet<string> m_Requested = new HashSet<string>();
        bool m_ManifestQueued;

        /// <summary>
        /// baseURL ends with "/". The sizes table (bundle name -> bytes) is the text asset
        /// sizesAssetName of the bundle sizesBundleName; without one every size counts as 0.
        /// logAllLoads makes the manager log each asset and scene load, not only errors.
        /// </summary>
        public void Initialize(string baseURL, string sizesBundleName, string sizesAssetName, bool logAllLoads)
        {
            m_Initialized = false;
            // A manager destroyed with the scene objects (an engine reset) is made again.
            if (AssetBundleManager.instances != null && AssetBundleManager.instances.ContainsKey(m_Name) && AssetBundleManager.instances[m_Name] == null)
                AssetBundleManager.instances.Remove(m_Name);
            m_Manager = AssetBundleManager.createInstance(m_Name);
            m_Manager.BaseDownloadingURL = baseURL;
            m_Manager.logMode = logAllLoads ? AssetBundleManager.LogMode.All : AssetBundleManager.LogMode.JustErrors;
            StartCoroutine(InitializeRoutine(sizesBundleName, sizesAssetName));
        }

        IEnumerator InitializeRoutine(string sizesBundleName, string sizesAssetName)
        {
            // As Unity names the manifest bundle after the build folder, it bears the set's name.
            yield return m_Manager.InitializeWithManifestName(m_Name, error => Debug.LogError(Str.Build("ABM ", m_Name, ": no manifest: ", error)));

            UnityWebRequest www = UnityWebRequestAssetBundle.GetAssetBundle(m_Manager.BaseDownloadingURL + sizesBundleName);
            yield return www.SendWebRequest();
            AssetBundle sizesBundle = DownloadHandlerAssetBundle.GetContent(www);
            m_Sizes = sizesBundle == null ? null : AssetBundleUtil.Deserialize<Dictionary<string, long>>(sizesBundle.LoadAsset<TextAsset>(sizesAssetName));
            if (m_Sizes == null)
            {
                Debug.Log(Str.Build("ABM ", m_Name, ": no sizes table in ", sizesBundleName, ", bundle sizes count as 0"));
                m_Sizes = new Dictionary<string, long>();
            }
            if (sizesBundle != null)
                sizesBundle.Unload(true);
            www.Dispose();

            m_Initialized = true;
            Debug.Log(Str.Build("ABM ", m_Name, " initialized from ", m_Manager.BaseDownloadingURL));
        }

        internal bool IsInitialized()
        {
            return m_Initialized;
        }

        public void SetDownloadSlotCount(int count)
        {
            // 0 (no such property) keeps the manager's default.
            if (count > 0)
                m_Manager.m_MaxDownloadsInProgress = count;
        }

        /// <summary>
        /// load false only queues the bundle for a background download.
        /// </summary>
        public void LoadBundle(string assetBundleName, bool required, bool load)
        {
            if (!load)
            {
                AddBundleToDownloadQueue(assetBundleName);
                return;
            }
            m_Queue.Remove(assetBundleName);
            m_Requested.Add(assetBundleName);
            m_Manager.LoadAssetBundle(assetBundleName);

            if (required && m_Manager.m_QueuedAssetBundles.Any(q => q.assetBundleName == assetBundleName))
            {
                List<QueuedAssetBundle> waiting = m_Manager.m_QueuedAssetBundles.OrderBy(q => q.assetBundleName == assetBundleName ? 0 : 1).ToList();
                m_Manager.m_QueuedAssetBundles.Clear();
                foreach (QueuedAssetBundle q in waiting)
                    m_Manager.m_QueuedAssetBundles.Enqueue(q);
            }
        }

        public BundleListHandle LoadBundleList(List<string> assetBundleNames, bool required)
        {
            foreach (string assetBundleName in assetBundleNames)
                LoadBundle(assetBundleName, required, true);
            return new BundleListHandle(this, assetBundleNames);
        }

        public void SetBundleRequired(string assetBundleName)
        {
            LoadBundle(assetBundleName, true, true);
        }

        public void SetBundlesRequired(List<string> assetBundleNames)
        {
            foreach (string assetBundleName in assetBundleNames)
                SetBundleRequired(assetBundleName);
        }

        public void AddBundleToDownloadQueue(string assetBundleName)
        {
            if (!m_Queue.Contains(assetBundleName) && !m_Requested.Contains(assetBundleName))
                m_Queue.Add(assetBundleName);
        }

        public void AddBundlesToDownloadQueue(List<string> assetBundleNames)
        {
            foreach (string assetBundleName in assetBundleNames)
                AddBundleToDownloadQueue(assetBundleName);
        }

        public bool IsAssetBundleLoaded(string assetBundleName)
        {
            return m_Manager.IsAssetBundleLoaded(assetBundleName);
        }

        // True until initialized, and while any bundle downloads or waits for a slot.
        public bool IsLoading()
        {
            return !m_Initialized || m_Manager.m_DownloadingBundles.Count > 0 || m_Manager.m_QueuedAssetBundles.Count > 0;
        }

        // Neither the bundle nor any of its dependencies downloads or waits for a slot (loaded, or failed).
        internal bool IsSettled(string assetBundleName)
        {
            List<string> names = new List<string> { assetBundleName };
            if (m_Manager.AssetBundleManifestObject != null)
                names.AddRange(m_Manager.AssetBundleManifestObject.GetAllDependencies(assetBundleName));
            return !names.Any(n => m_Manager.m_DownloadingBundles.Contains(n) || m_Manager.m_QueuedAssetBundles.Any(q => q.assetBundleName == n));
        }

        /// <summary>
        /// Null, with an error logged, when the bundle is not loaded; null when it lacks the asset.
        /// </summary>
        public T LoadAsset<T>(string assetBundleName, string assetName) where T : UnityEngine.Object
        {
            string error;
            LoadedAssetBundle bundle = m_Manager.GetInstanceLoadedAssetBundle(assetBundleName, out error);
            if (bundle == null)
            {
                Debug.LogError(Str.Build("ABM ", m_Name, ": AssetBundle ", assetBundleName, " is not loaded, so ", assetName, " can't be loaded"));
                return null;
            }
            return bundle.m_AssetBundle.LoadAsset<T>(assetName);
        }

        /// <summary>
        /// Loads the bundle if needed, then the asset at once; fallbackAssetName (when not empty) is
        /// loaded in place of a missing asset.
        /// </summary>
        public BundleAssetHandle<T> LoadAssetAsync<T>(string assetBundleName, string assetName, string fallbackAssetName, bool required) where T : UnityEngine.Object
        {
            BundleAssetHandle<T> handle = new BundleAssetHandle<T>();
            LoadBundle(assetBundleName, required, true);
            StartCoroutine(LoadAssetRoutine(handle, assetBundleName, assetName, fallbackAssetName));
            return handle;
        }

        IEnumerator LoadAssetRoutine<T>(BundleAssetHandle<T> handle, string assetBundleName, string assetName, string fallbackAssetName) where T : UnityEngine.Object
        {
            while (!IsSettled(assetBundleName))
                yield return null;
            T asset = LoadAsset<T>(assetBundleName, assetName);
            if (asset == null && !string.IsNullOrEmpty(fallbackAssetName) && IsAssetBundleLoaded(assetBundleName))
                asset = LoadAsset<T>(assetBundleName, fallbackAssetName);
            handle.Complete(asset);
        }

        /// <summary>
        /// Loads the bundle if needed, then the asset over frames, through the manager's operation.
        /// </summary>
        public BundleAssetHandleAsync<T> LoadAssetAsyncSlow<T>(string assetBundleName, string assetName, bool required) where T : UnityEngine.Object
        {
            BundleAssetHandleAsync<T> handle = new BundleAssetHandleAsync<T>();
            LoadBundle(assetBundleName, required, true);
            StartCoroutine(LoadAssetSlowRoutine(handle, m_Manager.LoadAssetAsync(assetBundleName, assetName, typeof(T), null)));
            return handle;
        }

        IEnumerator LoadAssetSlowRoutine<T>(BundleAssetHandleAsync<T> handle, AssetBundleLoadAssetOperation operation) where T : UnityEngine.Object
        {
            yield return operation;
            handle.Complete(operation.GetAsset<T>());
        }

        public BundleLevelHandle LoadSceneAsync(string assetBundleName, string sceneName)
        {
            BundleLevelHandle handle = new BundleLevelHandle();
            LoadBundle(assetBundleName, true, true);
            StartCoroutine(LoadSceneRoutine(handle, m_Manager.LoadLevelAsync(assetBundleName, sceneName, false)));
            return handle;
        }

        IEnumerator LoadSceneRoutine(BundleLevelHandle handle, AssetBundleLoadOperation operation)
        {
            yield return operation;
            handle.Complete();
        }

        // Sizes of the bundles asked for: all of them (total), and those no longer downloading (current).
        internal void GetBytes(ref long currentBytes, ref long totalBytes)
        {
            foreach (string assetBundleName in m_Requested)
            {
                long size;
                if (!m_Sizes.TryGetValue(assetBundleName, out size))
                    continue;
                totalBytes += size;
                if (IsSettled(assetBundleName))
                    currentBytes += size;
            }
        }

        void Update()
        {
            if (!m_Initialized || !ABMs.s_BackgroundDownloadingAllowed || IsLoading())
                return;
            if (m_Queue.Count == 0 && ABMs.s_RandomDownloadingAllowed && !m_ManifestQueued && m_Manager.AssetBundleManifestObject != null)
            {
                m_ManifestQueued = true;
                foreach (string assetBundleName in m_Manager.AssetBundleManifestObject.GetAllAssetBundles())
                    AddBundleToDownloadQueue(assetBundleName);
            }
            if (m_Queue.Count > 0)
                LoadBundle(m_Queue[0], false, true);
        }
    }
}
