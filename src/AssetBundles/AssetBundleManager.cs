/*
 * Each named instance is a MonoBehaviour on its own scene-persistent GameObject. It owns a
 * manifest, an asset-to-bundle map, a size map, a download queue capped at
 * m_MaxDownloadsInProgress, reference-counted loaded bundles and recorded download errors. The
 * setup order matters: createInstance, set the base URL, fetch the prefab and size maps, then
 * Initialize the manifest before any ordinary bundle load. LoadAssetBundle and LoadAssetAsync
 * queue work, LoadNext starts downloads and Update steps every operation. ProcessFinishedOperation
 * then moves results into the loaded or error tables and starts the next queued bundle. Static
 * methods search across all instances, using a bundle-to-manager cache built on first use and
 * cleared only by Reset.
 */
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace AssetBundles {
    public class AssetBundleManager : MonoBehaviour {
        /// <summary>
        /// Keyed by the name given to createInstance. It is null until the first createInstance and
        /// again after Reset.
        /// </summary>
        public static Dictionary<string, AssetBundleManager> instances = null;
        /// <summary>
        /// Lazy cache from bundle name to owning manager. It is built once from the prefab maps of
        /// the instances that exist at that moment and is cleared only by Reset.
        /// </summary>
        private static Dictionary<string, AssetBundleManager> assetBundleRefs = null;

        string abmName = null;
        public bool allowSimulation = false;

        AssetBundleManifest m_AssetBundleManifest = null;
        /// <summary>
        /// Filled by the AssetBundleManifestObject setter; WWWForAssetBundle refuses names missing
        /// from this list.
        /// </summary>
        List<string> m_AssetBundleNames = null;
        /// <summary>
        /// Filled by GetSizes; a bundle with no entry counts as 0 bytes.
        /// </summary>
        Dictionary<string, long> m_AssetBundleSizes = null;
        /// <summary>
        /// Maps asset names to bundle names. Filled by GetPrefabs and looked up with lowercased
        /// names.
        /// </summary>
        Dictionary<string, string> m_AssetBundlePrefabs = null;

        /// <summary>
        /// Bundle loads waiting for a free download slot. A repeat request for a queued name merges
        /// its onStart into the existing entry instead of queuing twice.
        /// </summary>
        public Queue<QueuedAssetBundle> m_QueuedAssetBundles = new Queue<QueuedAssetBundle>();
        /// <summary>
        /// LoadNext is only called while m_DownloadingBundles is below this count.
        /// SkipQueueAndDownloadImmediately ignores the cap but still adds to the count.
        /// </summary>
        public int m_MaxDownloadsInProgress = 5;
        /// <summary>
        /// Holds reference counts. An entry is removed when its count reaches 0 or when it is
        /// unloaded with forced.
        /// </summary>
        public Dictionary<string, LoadedAssetBundle> m_LoadedAssetBundles = new Dictionary<string, LoadedAssetBundle>();
        /// <summary>
        /// While a bundle has an entry here, GetInstanceLoadedAssetBundle returns null for it and
        /// for bundles that depend on it. BeginDownload and ClearDownloadError remove the entry.
        /// </summary>
        Dictionary<string, string> m_DownloadingErrors = new Dictionary<string, string>();
        /// <summary>
        /// Bundles whose download has started but whose finished operation hasn't been processed
        /// yet.
        /// </summary>
        public List<string> m_DownloadingBundles = new List<string>();
        /// <summary>
        /// Every operation stepped by Update: downloads, asset loads, the manifest load and level
        /// loads.
        /// </summary>
        public List<AssetBundleLoadOperation> m_InProgressOperations = new List<AssetBundleLoadOperation>();
        /// <summary>
        /// Dependency list recorded for each bundle when it is first loaded. It is used to check
        /// readiness and to unload dependencies.
        /// </summary>
        Dictionary<string, string[]> m_Dependencies = new Dictionary<string, string[]>();

        /// <summary>
        /// Idempotent per name: a second call returns the existing instance and creates no second
        /// GameObject.
        /// </summary>
        public static AssetBundleManager createInstance(string name) {
            if (instances == null)
                instances = new Dictionary<string, AssetBundleManager>();

            if (!instances.ContainsKey(name)) {
                var abm = new GameObject("AssetBundleManager - "+name).AddComponent<AssetBundleManager>() as AssetBundleManager;
                abm.abmName = name;
                DontDestroyOnLoad(abm.gameObject);
                instances[name] = abm;
            }

            return instances[name];
        }

        /// <summary>
        /// Requires createInstance to have run at least once, because instances starts null.
        /// Unknown names return null.
        /// </summary>
        public static AssetBundleManager getInstance(string name) {
            AssetBundleManager abm = null;
            instances.TryGetValue(name, out abm);
            return abm;
        }

        /// <summary>
        /// The first instance whose prefab map contains the asset wins, in dictionary enumeration
        /// order.
        /// </summary>
        public static string GetAssetBundleNameForAssetName(string assetName) {
            assetName = assetName.ToLower();
            if (instances == null)
                return null;
            foreach (var abm in instances.Values) {
                var ab = abm.GetInstanceAssetBundleNameForAssetName(assetName);
                if (ab != null)
                    return ab;
            }
            return null;
        }

        /// <summary>
        /// On the first call every instance must already have its prefab map, so GetPrefabs must
        /// have completed for all of them. For a duplicate bundle name the first manager seen is
        /// kept and the asset lists of both are logged. Managers created later aren't added to the
        /// cache until Reset clears it.
        /// </summary>
        public static AssetBundleManager GetABMForAssetBundle(string assetBundleName) {
            if (assetBundleRefs == null) {

                assetBundleRefs = new Dictionary<string, AssetBundleManager>();

                foreach (var abm in instances.Values) {
                    // Many assets map to the same bundle, so the HashSet reduces the values to
                    // distinct bundle names.
                    var allassets = new HashSet<string>(abm.m_AssetBundlePrefabs.Values).ToList();
                    foreach (var ab in allassets) {
                        if (assetBundleRefs.ContainsKey(ab)) {
                            Debug.LogError("Duplicate assetbundle name: \"" + ab + "\"!  One is in " + assetBundleRefs[ab].abmName + " and the other is in " + abm.abmName + ".  This can cause problems.  Using the "+ assetBundleRefs[ab].abmName + " version.  \n" +
                                "Assets in " + assetBundleRefs[ab].abmName + " - " + ab + ":  \n" +
                                assetBundleRefs[ab].m_AssetBundlePrefabs.Where(x => x.Value == ab).Select(x => x.Key).Aggregate((s, x) => s + "\n  " + x) + "  \n" +
                                "Assets in " + abm.abmName + " - " + ab + ":  \n" +
                                abm.m_AssetBundlePrefabs.Where(x => x.Value == ab).Select(x => x.Key).Aggregate((s, x) => s + "\n  " + x) 
                            );
                        } else
                            assetBundleRefs[ab] = abm;
                    }
                }
            }
            if (!assetBundleRefs.ContainsKey(assetBundleName)) {
                return null;
            }
            return assetBundleRefs[assetBundleName];
        }

        /// <summary>
        /// Returns 0 for a bundle that no manager owns, as well as for an unknown size.
        /// </summary>
        public static long GetAssetBundleSize(string assetBundle) {
            AssetBundleManager abm = GetABMForAssetBundle(assetBundle);
            if (abm == null) return 0;
            return abm.GetInstanceAssetBundleSize(assetBundle);
        }

        /// <summary>
        /// The asset name is lowercased, and the first instance that maps it starts an asset load.
        /// An unknown name is reported through onError, or logged when there is none, and null is
        /// returned.
        /// </summary>
        public static AssetBundleLoadAssetOperation GetAsset<T>(string assetName, System.Action<string> onError) where T : UnityEngine.Object {
            assetName = assetName.ToLower();
            foreach (var abm in instances.Values) {
                var ab = abm.GetInstanceAssetBundleNameForAssetName(assetName);
                if (ab != null)
                    return abm.LoadAssetAsync(ab, assetName, typeof(T), onError);
            }
            var errorMsg = "No asset named \"" + assetName + "\" is known.  Can't download.";
            if (onError != null)
                onError(errorMsg);
            else
                Debug.LogError(errorMsg);
            return null;
        }

        /// <summary>
        /// onStart follows LoadAssetBundleInternal: null when the bundle is already loaded, the
        /// running download when it is in progress, or the new download when a queued entry starts.
        /// An unknown bundle only logs, and onStart is never called.
        /// </summary>
        public static void GetAssetBundle(string assetBundleName, Action<AssetBundleLoadOperation> onStart = null) {
            AssetBundleManager abm = GetABMForAssetBundle(assetBundleName);
            if (abm == null) {
                Debug.LogError("No assetBundle named " + assetBundleName + " was found.  Can't download.");
                return;
            }
            abm.LoadAssetBundle(assetBundleName, onStart);
        }

        /// <summary>
        /// With ignoreDependencyRequirement false, null is also returned while any recorded
        /// dependency is missing or failed.
        /// </summary>
        public static LoadedAssetBundle GetLoadedAssetBundle (string assetBundleName, out string error, bool ignoreDependencyRequirement = false) {

            AssetBundleManager abm = GetABMForAssetBundle(assetBundleName);
            if (abm == null) {
                error = "No assetBundle named " + assetBundleName + " was found.  Can't get loaded assetBundle.";
                return null;
            }

            return abm.GetInstanceLoadedAssetBundle(assetBundleName, out error, ignoreDependencyRequirement);
        }

        /// <summary>
        /// Aborts every in-progress operation and clears the download lists. It then force-unloads
        /// all bundles and drops both static registries. The GameObjects aren't destroyed here.
        /// </summary>
        public static void Reset () {
            /// Stop downloads
            if (instances == null)
                return;

            if (instances.Count <= 0)
                return;

            foreach (var abm in instances.Values) {
                if (abm.m_InProgressOperations != null) {
                    foreach (var op in abm.m_InProgressOperations) {
                        op.Abort();
                    }
                    abm.m_InProgressOperations.Clear();
                    abm.m_DownloadingBundles.Clear();
                }
            }

            // Must run before instances is set to null, because UnloadAllAssetBundlesExcept
            // iterates instances.
            UnloadAllAssetBundles();

            assetBundleRefs = null;
            instances = null;
        }

        public static void UnloadAllAssetBundles () {
            UnloadAllAssetBundlesExcept(null, false);
        }

        /// <summary>
        /// Entries are parsed as "instance;bundle". For example "menus;bindata" keeps bindata
        /// loaded on the menus instance. Entries with fewer than two parts are skipped with a
        /// warning, and extra parts are ignored.
        /// </summary>
        public static void UnloadAllAssetBundlesExcept(List<string> exceptions, bool unloadAssets) {
            Dictionary<string, List<string>> exceptDict = null;

            if (exceptions != null) {
                exceptDict = new Dictionary<string, List<string>>();
                foreach (var except in exceptions) {

                    string[] split = except.Split(";".ToCharArray());
                    if (split.Length < 2) {
                        Debug.LogWarning("Unload assetbundle exceptions need to be in the format instance;assetBundleName, like menus;bindata");
                        continue;
                    }

                    var abName = split[0];
                    var exceptIndex = split[1];
                    if (!exceptDict.ContainsKey(abName))
                        exceptDict[abName] = new List<string>();

                    exceptDict[abName].Add(exceptIndex);

                }
            }

            foreach (var abm in instances.Values) {
                List<string> abmExceptions = null;
                if (exceptDict != null && exceptDict.ContainsKey(abm.abmName)) {
                    abmExceptions = exceptDict[abm.abmName];
                }
                abm.UnloadAllExcept(abmExceptions, unloadAssets);
            }
        }

        /// <summary>
        /// Keys are copied first because UnloadAssetBundle removes entries from the dictionary
        /// being iterated. Each unload is forced, so reference counts are ignored.
        /// </summary>
        public void UnloadAllExcept(List<string> exceptions, bool unloadAssets) {

            var keys = new List<string>(m_LoadedAssetBundles.Keys);
            foreach (var key in keys) {
                if (exceptions != null && exceptions.Contains(key))
                    continue;
                UnloadAssetBundle(key, unloadAssets, true, true);
            }
        }

        // Variants which is used to define the active variants.
        public string[] ActiveVariants {
            // Array order is the preference order used by RemapVariantName: a variant at a lower
            // index wins.
            get { return m_ActiveVariants; }
            set { m_ActiveVariants = value; }
        }

        // AssetBundleManifest object which can be used to load the dependancies and check suitable assetBundle variants.
        public AssetBundleManifest AssetBundleManifestObject {
            get {
                return m_AssetBundleManifest;
            }
            // Also caches the manifest's full bundle list, which WWWForAssetBundle checks before
            // it builds a request.
            set {
                m_AssetBundleManifest = value;
                m_AssetBundleNames = m_AssetBundleManifest.GetAllAssetBundles().ToList();
            }
        }
        
        public enum LogMode { All, JustErrors };

        public enum LogType { Info, Warning, Error };

        private LogMode m_LogMode = LogMode.JustErrors;
        public LogMode logMode {
            set {
                m_LogMode = value;
            }
            get {
                return m_LogMode;
            }
        }

        /// <summary>
        /// Errors are always logged; other messages are logged only in LogMode.All.
        /// </summary>
        void Log(LogType logType, string text) {
            if (logType == LogType.Error)
                Debug.LogError("[AssetBundleManager] " + text);
            else if (m_LogMode == LogMode.All)
                Debug.Log("[AssetBundleManager] " + text);
        }

        /// <summary>
        /// Handlers are tried in invocation order. The first non-null URL wins, otherwise the
        /// instance's base URL is used.
        /// </summary>
        public delegate string OverrideBaseDownloadingURLDelegate(string bundleName);
        public static event OverrideBaseDownloadingURLDelegate overrideBaseDownloadingURL;

        private string m_BaseDownloadingURL = String.Empty;
        public string BaseDownloadingURL {
            get { return m_BaseDownloadingURL; }
            set { m_BaseDownloadingURL = value;}
        }

        string[] m_ActiveVariants = new string[] {};

        public void SetSourceAssetBundleDirectory(string path) {
            BaseDownloadingURL = path;
        }

        /// <summary>
        /// Example: a root "root" becomes "root/" + platform name + "/".
        /// </summary>
        public void SetSourceAssetBundleURL (string absolutePath) {
            if (!absolutePath.EndsWith ("/")) {
                absolutePath += "/";
            }

            BaseDownloadingURL = absolutePath + Utility.GetPlatformName () + "/";
        }

        /// <summary>
        /// Reads the server URL from the AssetBundleServerURL text asset in Resources. A missing or
        /// blank file leaves the base URL unchanged and logs an error.
        /// </summary>
        public void SetDevelopmentAssetBundleServer () {
            TextAsset urlFile = Resources.Load ("AssetBundleServerURL") as TextAsset;
            string url = (urlFile != null) ? urlFile.text.Trim() : null;
            if (url == null || url.Length == 0) {
                Debug.LogError ("Development Server URL could not be found.");
            } else {
                SetSourceAssetBundleURL (url);
            }
        }

        public LoadedAssetBundle GetInstanceLoadedAssetBundle (string assetBundleName, out string error, bool ignoreDependencyRequirement = false) {
            // A recorded error wins over a loaded copy. Errors are logged unless the text is
            // "aborted", and error stays set for the caller.
            if (m_DownloadingErrors.TryGetValue(assetBundleName, out error)) {
                if (error != "aborted")
                    Debug.LogError(error);
                return null;
            }

            LoadedAssetBundle bundle = null;
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            if (bundle == null)
                return null;

            if (ignoreDependencyRequirement)
                return bundle;

            string[] dependencies = null;
            // Bundles with no recorded dependency list, including ones loaded through
            // SkipQueueAndDownloadImmediately, are returned as soon as they are loaded.
            if (!m_Dependencies.TryGetValue(assetBundleName, out dependencies))
                return bundle;

            foreach (var dependency in dependencies) {
                if (m_DownloadingErrors.TryGetValue(dependency, out error))
                    return null;

                // Wait all the dependent assetBundles being loaded.
                LoadedAssetBundle dependentBundle;
                m_LoadedAssetBundles.TryGetValue(dependency, out dependentBundle);
                if (dependentBundle == null)
                    return null;
            }

            return bundle;
        }

        public void ClearDownloadError (string assetBundleName) {
            if (m_DownloadingErrors.ContainsKey(assetBundleName))
                m_DownloadingErrors.Remove(assetBundleName);
        }

        public bool IsAssetBundleLoaded (string assetBundleName) {
            return m_LoadedAssetBundles.ContainsKey(assetBundleName);
        }

        /// <summary>
        /// Fetches the "sizes_" bundle for this instance from the base URL. On failure the previous
        /// size map is kept, and onComplete is called either way.
        /// </summary>
        public void GetSizes (Action onComplete) {
            Debug.Log("Attempting to get sizes: " + abmName + "\nfrom: " + BaseDownloadingURL + "prefabs_" + abmName);
            StartCoroutine(getAssetBundleSizes(BaseDownloadingURL + "sizes_" + abmName, (Dictionary<string, long> sizes) => {

                if (sizes != null) {
                    m_AssetBundleSizes = sizes;
                    Debug.Log(sizes.Aggregate("sizes:\n", (s, x) => s + x.Key + ": " + x.Value + "\n"));
                } else {
                    Debug.Log("null sizes");
                }
                if (onComplete != null)
                    onComplete();
            }));
        }

        /// <summary>
        /// Downloads a bundle that holds a "sizes" TextAsset and deserializes it into bundle sizes.
        /// It passes null to onComplete at any failed step.
        /// </summary>
        IEnumerator getAssetBundleSizes (string url, Action<Dictionary<string, long>> onComplete) {

            int retries = 0;
            UnityWebRequest www = null;
            // The first pass runs because www is null, and each retry builds a new request.
            // Example: three network failures followed by a success is four attempts. After five
            // failures the loop exits with isNetworkError still set.
            while ((www == null || www.isNetworkError) && retries < 5) {
                www = UnityWebRequestAssetBundle.GetAssetBundle(url);
                yield return www.SendWebRequest();
                retries++;
            }

            if (www.isNetworkError || www.downloadHandler == null) {
                if (onComplete != null)
                    onComplete(null);
                yield break;
            }

            AssetBundle asset = ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;

            if (asset == null) {
                if (onComplete != null)
                    onComplete(null);
                yield break;
            }

            AssetBundleRequest op = asset.LoadAssetAsync<TextAsset>("sizes");
            yield return op;

            TextAsset sizesAsset = op.asset as TextAsset;
            if (sizesAsset == null) {
                asset.Unload(false);
                www.Dispose();
                if (onComplete != null)
                    onComplete(null);
                yield break;
            }

            Dictionary<string, long> sizes = ObjectSerializer<Dictionary<string, long>>.Instance.GetSerializedObjectFromTextAsset(sizesAsset);

            // Unload(true) releases the bundle and its TextAsset; the sizes are already held in
            // the deserialized dictionary.
            asset.Unload(true);
            www.Dispose();

            if (sizes == null) {
                if (onComplete != null)
                    onComplete(null);
                yield break;
            }

            if (onComplete != null)
                onComplete(sizes);

        }

        /// <summary>
        /// Returns 0 when sizes were never fetched or the name has no entry. Batch progress and the
        /// download log both read this value.
        /// </summary>
        public long GetInstanceAssetBundleSize(string assetBundleName) {
            if (m_AssetBundleSizes == null)
                return 0;
            if (!m_AssetBundleSizes.ContainsKey(assetBundleName))
                return 0;
            return m_AssetBundleSizes[assetBundleName];
        }

        /// <summary>
        /// Same flow as GetSizes, but for the "prefabs_" bundle, which fills the asset-to-bundle
        /// map used by every name lookup.
        /// </summary>
        public void GetPrefabs (Action onComplete) {
            Debug.Log("Attempting to get prefab: " + abmName + "\nfrom: " + BaseDownloadingURL + "prefabs_" + abmName);
            StartCoroutine(getAssetBundlePrefabs(BaseDownloadingURL + "prefabs_" + abmName, (Dictionary<string, string> prefabs) => {

                if (prefabs != null) {
                    m_AssetBundlePrefabs = prefabs;
                    Debug.Log(prefabs.Aggregate("prefabs:\n", (s, x) => s + x.Key + ": " + x.Value + "\n"));
                } else { 
                    Debug.Log("null prefabs");
                }
                if (onComplete != null)
                    onComplete();
            }));
        }

        IEnumerator getAssetBundlePrefabs (string url, Action<Dictionary<string, string>> onComplete) {

            int retries = 0;
            UnityWebRequest www = null;
            while ((www == null || www.isNetworkError) && retries < 5) {
                www = UnityWebRequestAssetBundle.GetAssetBundle(url);
                yield return www.SendWebRequest();
                retries++;
            }

            if (www.isNetworkError || www.downloadHandler == null) {
                if (onComplete != null)
                    onComplete(null);
                yield break;
            }

            AssetBundle asset = ((DownloadHandlerAssetBundle)www.downloadHandler).assetBundle;
            
            if (asset == null) {
                if (onComplete != null)
                    onComplete(null);
                yield break;
            }

            AssetBundleRequest op = asset.LoadAssetAsync<TextAsset>("prefabs");
            yield return op;

            TextAsset prefabsAsset = op.asset as TextAsset;
            if (prefabsAsset == null) {
                asset.Unload(false);
                www.Dispose();
                if (onComplete != null)
                    onComplete(null);
                yield break;
            }

            Dictionary<string, string> prefabs = ObjectSerializer<Dictionary<string, string>>.Instance.GetSerializedObjectFromTextAsset(prefabsAsset);

            asset.Unload(true);
            www.Dispose();

            if (prefabs == null) {
                if (onComplete != null)
                    onComplete(null);
                yield break;
            }
                
            if (onComplete != null)
                onComplete(prefabs);
            
        }

        /// <summary>
        /// The lookup is an exact key match, so callers lowercase the name first.
        /// </summary>
        public string GetInstanceAssetBundleNameForAssetName(string assetName) {
            if (m_AssetBundlePrefabs == null)
                return null;
            if (!m_AssetBundlePrefabs.ContainsKey(assetName))
                return null;
            return m_AssetBundlePrefabs[assetName];
        }

        // Load AssetBundleManifest.
        public AssetBundleLoadManifestOperation Initialize(Action<string> errorCallback = null) {
            // The manifest bundle is named after the platform returned by Utility.GetPlatformName.
            return InitializeWithManifestName(Utility.GetPlatformName(), errorCallback);
        }

        // Load AssetBundleManifest with a custom manifest name
        public AssetBundleLoadManifestOperation InitializeWithManifestName(string manifestAssetBundleName, Action<string> errorCallback = null) {
            // Queued with isLoadingAssetBundleManifest true, which skips the manifest check and
            // the hash. The operation added next is stepped by Update like any other.
            LoadAssetBundle(manifestAssetBundleName, true);
            var operation = new AssetBundleLoadManifestOperation(manifestAssetBundleName, "AssetBundleManifest", typeof(AssetBundleManifest), this, errorCallback);
            m_InProgressOperations.Add(operation);
            return operation;
        }

        // Load AssetBundle and its dependencies.
        public void LoadAssetBundle (string assetBundleName, Action<AssetBundleLoadOperation> onStart = null) {
            LoadAssetBundle(assetBundleName, false, onStart);
        }

        // Load AssetBundle and its dependencies.
        public void LoadAssetBundle (string assetBundleName, bool isLoadingAssetBundleManifest, Action<AssetBundleLoadOperation> onStart = null) {
            // Ordinary loads need the manifest for hashes and dependency lists. Without it onStart
            // gets null and nothing is queued.
            if (!isLoadingAssetBundleManifest) {
                if (m_AssetBundleManifest == null) {
                    Debug.LogError("Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()");
                    if (onStart != null)
                        onStart(null);
                    return;
                }
            }

            // Check if the assetBundle has already been processed.
            bool isAlreadyProcessed = LoadAssetBundleInternal(assetBundleName, isLoadingAssetBundleManifest, onStart); // sets onStart

            // Load dependencies.
            if (!isAlreadyProcessed && !isLoadingAssetBundleManifest)
                LoadDependencies(assetBundleName);

        }

        /// <summary>
        /// Get the UnityWebRequest object to load the given asset bundle from the server. If a matching background
        /// download is already running, that request is taken over instead.
        /// </summary>
        /// <param name="assetBundleName">The name of the asset bundle.</param>
        /// <returns>The UnityWebRequest object required to load the given asset bundle, or null if the asset bundle does not exist.</returns>
        public UnityWebRequest WWWForAssetBundle(string assetBundleName, out AsyncOperation sendOperation) {
            // sendOperation is non-null only when a running background download is taken over.
            sendOperation = null;

            // Returns null when there is no manifest, or when the name isn't in the manifest.
            if (m_AssetBundleManifest == null || m_AssetBundleNames == null)
                return null;

            if (Singleton<BackgroundDownloadQueue>.Instance != null) {
                UnityWebRequest backgroundDownload = Singleton<BackgroundDownloadQueue>.Instance.currentDownload;
                if (backgroundDownload != null) {
                    GSDownloadQueue entry = Singleton<BackgroundDownloadQueue>.Instance.currentDownloadEntry;
                    // A background download is taken over only when both its directory equals this
                    // instance's name and its bundle name matches.
                    if (entry != null && entry.directory == abmName && entry.assetbundle == assetBundleName) {
                        return Singleton<BackgroundDownloadQueue>.Instance.TakeOverWWW(out sendOperation);
                    }
                }
            }

            string bundleBaseDownloadingURL = GetAssetBundleBaseDownloadingURL(assetBundleName);

            string url = bundleBaseDownloadingURL + assetBundleName;

            if (m_AssetBundleNames != null && !m_AssetBundleNames.Contains(assetBundleName)) {
                Debug.LogWarning(abmName + " does not contain assetbundle: " + assetBundleName);
                return null;
            } 

            // Passing the manifest hash with CRC 0 lets Unity reuse a cached copy when the hash
            // matches.
            var www = UnityWebRequestAssetBundle.GetAssetBundle(url, m_AssetBundleManifest.GetAssetBundleHash(assetBundleName), 0);
            return www;
        }

        protected string GetAssetBundleBaseDownloadingURL(string bundleName) {
            string url = null;

            if (overrideBaseDownloadingURL != null) {
                foreach (OverrideBaseDownloadingURLDelegate method in overrideBaseDownloadingURL.GetInvocationList()) {
                    url = method(bundleName);
                    if (url != null) {
                        break;
                    }
                }
            }

            if (url == null)
                url = m_BaseDownloadingURL;

            // A trailing slash is ensured so that appending the bundle name forms a path.
            if (!url.EndsWith("/")) {
                url += "/";
            }

            return url;
        }

        protected bool UsesExternalBundleVariantResolutionMechanism(string baseAssetBundleName) {
            // Returns false, so RemapVariantName always takes the manifest-based branch.
            var valid = false;
            return valid;
        }

        /// <summary>
        /// Example: for "ui", the manifest lists "ui.sd" and "ui.hd" and ActiveVariants is
        /// ["hd","sd"], so "ui.hd" at index 0 is chosen. A name with no variant bundle in the
        /// manifest is returned unchanged.
        /// </summary>
        protected string RemapVariantName(string assetBundleName) {
            string[] bundlesWithVariant = new string[] {};
            if (m_AssetBundleManifest != null) {
                bundlesWithVariant = m_AssetBundleManifest.GetAllAssetBundlesWithVariant();
            }

            string[] split = assetBundleName.Split('.');

            var baseName = split[0];

            // Check with the external asset bundle variant resolution mechanism first
            if (UsesExternalBundleVariantResolutionMechanism(baseName)) {
                // The external mechanism is used to determine the asset bundle name,
                // so disregard it with regard to the rest of the final name.
                return baseName;
            } else {

                int bestFit = int.MaxValue;
                int bestFitIndex = -1;
                // Loop on all the assetBundles with variant to find the best fit variant assetBundle.
                for (int i = 0; i < bundlesWithVariant.Length; i++) {
                    string[] curSplit = bundlesWithVariant[i].Split('.');
                    string curBaseName = curSplit[0];
                    // Names returned by GetAllAssetBundlesWithVariant carry a "base.variant" form,
                    // so index 1 holds the variant.
                    string curVariant = curSplit[1];

                    if (curBaseName != baseName)
                        continue;

                    int found = Array.IndexOf(m_ActiveVariants, curVariant);

                    // If there is no active variant found. We still want to use the first 
                    if (found == -1)
                        found = int.MaxValue - 1;

                    if (found < bestFit) {
                        bestFit = found;
                        bestFitIndex = i;
                    }
                }

                // bestFit stays at int.MaxValue - 1 only when some bundles matched the base name
                // but none had an active variant; the first of them is used.
                if (bestFit == int.MaxValue - 1) {
                    Debug.LogWarning("Ambigious asset bundle variant chosen because there was no matching active variant: " + bundlesWithVariant[bestFitIndex]);
                }

                if (bestFitIndex != -1) {
                    return bundlesWithVariant[bestFitIndex];
                } else {
                    return assetBundleName;
                }

            }
        }

        // Where we actuall call WWW to download the assetBundle.
        protected bool LoadAssetBundleInternal (string assetBundleName, bool isLoadingAssetBundleManifest, Action<AssetBundleLoadOperation> onStart = null) {
            // Already loaded.
            LoadedAssetBundle bundle = null;
            // There are four outcomes. If the bundle is loaded, the count goes up, onStart gets
            // null and the method returns true. If it is downloading, onStart gets the matching
            // download op (or null if none is found) and it returns true. If it is queued, onStart
            // is chained and it returns true. Otherwise it enqueues, starts at once if a slot is
            // free, and returns false, which is the only case that makes the caller load
            // dependencies.
            m_LoadedAssetBundles.TryGetValue(assetBundleName, out bundle);
            if (bundle != null) {
                bundle.m_ReferencedCount++;
                if (onStart != null)
                    onStart(null);
                return true;
            }

            if (m_DownloadingBundles.Contains(assetBundleName)) {
                if (onStart != null) {

                    AssetBundleDownloadFromWebOperation dlOp = null;

                    foreach (var op in m_InProgressOperations) {
                        // The exact type is compared, so subclasses such as the simulation
                        // download op aren't matched.
                        if (op.GetType() == typeof(AssetBundleDownloadFromWebOperation)) {
                            var dl = (op as AssetBundleDownloadFromWebOperation);
                            if (dl != null && dl.assetBundleName == assetBundleName) {
                                dlOp = dl;
                                break;
                            }
                        }
                    }

                    onStart(dlOp);
                }
                return true;
            }

            // Check if this particular assetBundle is already queued.  If so, just add to the queued op's on start.
            foreach (var queued in m_QueuedAssetBundles) {
                if (queued.assetBundleName == assetBundleName) {
                    // Combining delegates with += works even when one side is null.
                    queued.onStart += onStart;
                    return true;
                }
            }

            // Otherwise Enqueue
            var bundleToQueue = new QueuedAssetBundle();
            bundleToQueue.assetBundleName = assetBundleName;
            bundleToQueue.isLoadingAssetBundleManifest = isLoadingAssetBundleManifest;
            bundleToQueue.onStart = onStart;
            m_QueuedAssetBundles.Enqueue(bundleToQueue);
            // When every slot is busy the entry waits until Update frees one.
            if (m_DownloadingBundles.Count < m_MaxDownloadsInProgress)
                LoadNext();

            return false;
        }

        /// <summary>
        /// Dequeues one entry. If its download can't start, onStart still receives null and the
        /// next entry is tried recursively. So one call starts at most one download but may skip
        /// several entries that fail.
        /// </summary>
        protected void LoadNext() {
            if (m_QueuedAssetBundles.Count == 0)
                return;

            var nextBundle = m_QueuedAssetBundles.Dequeue();

            Debug.Log("Loading next asset bundle: " + nextBundle.assetBundleName);

            var dlOp = BeginDownload(nextBundle.assetBundleName, nextBundle.isLoadingAssetBundleManifest);

            if (nextBundle.onStart != null)
                nextBundle.onStart(dlOp);

            if (dlOp == null) {
                Debug.Log("BeginDownload returned null for asset bundle: " + nextBundle.assetBundleName);
                LoadNext();
            }

        }

        /// <summary>
        /// Doesn't consult the queue, the loaded set or the download cap, and loads no
        /// dependencies. The bundle still joins m_DownloadingBundles and is processed by Update.
        /// </summary>
        public AssetBundleDownloadFromWebOperation SkipQueueAndDownloadImmediately(string assetBundleName) {
            Debug.Log("Skipping Queue and Downloading asset bundle: " + assetBundleName + " immediately");
            return BeginDownload(assetBundleName);
        }

        protected AssetBundleDownloadFromWebOperation BeginDownload (string assetBundleName, bool isLoadingAssetBundleManifest = false) {

            Debug.Log("Beginning download of asset bundle: " + assetBundleName + "\n" + "LoadingAssetBundleManifest state is: " + isLoadingAssetBundleManifest);

            string bundleBaseDownloadingURL = GetAssetBundleBaseDownloadingURL(assetBundleName);

            if (bundleBaseDownloadingURL.ToLower().StartsWith("odr://")) {
                new ApplicationException("Can't load bundle " + assetBundleName + " through ODR: this Unity version or build target doesn't support it.");
            }
            if (bundleBaseDownloadingURL.ToLower().StartsWith("res://")) {
                new ApplicationException("Can't load bundle " + assetBundleName + " through asset catalog: this Unity version or build target doesn't support it.");
            }

            // For manifest assetbundle, always download it as we don't have hash for it.
            Debug.Log("Starting elog timer for asset bundle download");
            // The "dl." timer is ended in ProcessFinishedOperation when the download finishes.
            ELog.startTimer("dl."+assetBundleName);

            UnityWebRequest www = null;
            AsyncOperation wwwSendOperation = null;

            // The manifest has no hash of its own to pass, so it is requested by URL alone.
            if (isLoadingAssetBundleManifest) {
                www = UnityWebRequestAssetBundle.GetAssetBundle(bundleBaseDownloadingURL + assetBundleName);
            }
            else {
                www = WWWForAssetBundle(assetBundleName, out wwwSendOperation);
            }

            // A null request registers nothing and doesn't occupy a download slot.
            if (www == null)
                return null;

            long abSize = GetInstanceAssetBundleSize(assetBundleName);

            // The size is shown as bytes divided by 1000 with no decimals. Example: 2,500,000
            // bytes is shown as "2,500 KB".
            Debug.Log("<color='green'>downloading: " + abmName + " - " + assetBundleName + " (" + ((float)(abSize)/1000).ToString("N0") + " KB)</color>\n" +
                      "url:" + www.url + "\n" +
                      "is manifestFile: " + isLoadingAssetBundleManifest);

            // Clears an earlier failure so a retry isn't still reported as failed by
            // GetInstanceLoadedAssetBundle.
            ClearDownloadError(assetBundleName);

            AssetBundleDownloadFromWebOperation operation = new AssetBundleDownloadFromWebOperation(assetBundleName, www, abSize, this, wwwSendOperation);
            m_InProgressOperations.Add(operation);
            m_DownloadingBundles.Add(assetBundleName);

            // Pending full asset-load operations whose asset maps to this bundle are linked to the
            // new download.
            foreach (var op in m_InProgressOperations) {
                if (op.GetType() == typeof(AssetBundleLoadAssetOperationFull)) {
                    var assetOp = op as AssetBundleLoadAssetOperationFull;
                    if (GetAssetBundleNameForAssetName(assetOp.assetName) == assetBundleName) {
                        assetOp.m_downloadOp = operation;
                    }
                }
            }

            return operation;
        }

        public bool IsAssetBundleCached(string assetBundleName) {
            string bundleBaseDownloadingURL = GetAssetBundleBaseDownloadingURL(assetBundleName);
            string url = bundleBaseDownloadingURL + assetBundleName;

            // Returns false when there is no manifest to supply the hash.
            if (url != null && m_AssetBundleManifest != null && assetBundleName != null)
                return Caching.IsVersionCached(url, m_AssetBundleManifest.GetAssetBundleHash(assetBundleName));

            return false;
        }

        // This is called by LoadAssetBundle on the main assetbundle, and also recursively on all dependencies of each assetbundle
        protected void LoadDependencies(string assetBundleName, Action<AssetBundleLoadOperation> onStart = null) {
            if (m_AssetBundleManifest == null) {
                Debug.LogError("Please initialize AssetBundleManifest by calling AssetBundleManager.Initialize()");
                return;
            }

            // Find all the dependencies.
            string[] dependencies = AssetBundleDependenciesArray(assetBundleName);
            if (dependencies == null)
                return;


            // GetAllDependencies already returns the whole dependency tree, so this one loop
            // covers it. The list is recorded and requested only the first time, so a repeat load
            // doesn't request the dependencies again.
            if (!m_Dependencies.ContainsKey(assetBundleName)) {
                m_Dependencies[assetBundleName] = dependencies;

                for (int i = 0; i < dependencies.Length; i++) {
                    LoadAssetBundleInternal(dependencies[i], false, onStart); // sets onStart
                }
            }
        }

        protected string[] AssetBundleDependenciesArray(string assetBundleName) {
            // The array from the manifest is rewritten in place with variant-remapped names. An
            // empty list becomes null.
            string[] dependencies = m_AssetBundleManifest.GetAllDependencies(assetBundleName);
            if (dependencies.Length == 0) {
                return null;
            }

            for (int i = 0; i < dependencies.Length; i++) {
                dependencies[i] = RemapVariantName(dependencies[i]);
            }
            return dependencies;
        }

        public List<string> AssetBundleDependencies(string assetBundleName) {
            string[] dependencies = AssetBundleDependenciesArray(assetBundleName);
            if (dependencies == null)
                return null;

            return dependencies.ToList();
        }

        // Unload assetbundle and its dependencies.
        public void UnloadAssetBundle(string assetBundleName, bool unloadAssets, bool forced = false, bool unloadDependencies = true) {
            // UnloadDependencies is called without forced, so dependencies are always released
            // normally even when the bundle itself is forced. The dependency list is then dropped,
            // so a second unload of the bundle doesn't release its dependencies again.
            UnloadAssetBundleInternal(assetBundleName, unloadAssets, forced);
            if (unloadDependencies)
                UnloadDependencies(assetBundleName, unloadAssets);
        }

        protected void UnloadDependencies(string assetBundleName, bool unloadAssets, bool forced = false) {
            string[] dependencies = null;
            if (!m_Dependencies.TryGetValue(assetBundleName, out dependencies))
                return;

            // Loop dependencies.
            foreach (var dependency in dependencies) {
                UnloadAssetBundleInternal(dependency, unloadAssets, forced);
            }

            m_Dependencies.Remove(assetBundleName);
        }

        protected void UnloadAssetBundleInternal(string assetBundleName, bool unloadAssets, bool forced = false) {
            string error;
            // forced doubles as ignoreDependencyRequirement. A forced unload finds the bundle even
            // while its dependencies are missing, but a normal unload does nothing in that case.
            LoadedAssetBundle bundle = GetInstanceLoadedAssetBundle(assetBundleName, out error, forced );
            if (bundle == null) {
                return;
            }

            // Example: a count of 2 drops to 1 and the bundle stays loaded; a count of 1 drops to
            // 0 and it is unloaded. forced unloads at any count and leaves the count at 0.
            if (--bundle.m_ReferencedCount == 0 || forced) {
                bundle.OnUnload(unloadAssets);
                m_LoadedAssetBundles.Remove(assetBundleName);

                if (forced) {
                    bundle.m_ReferencedCount = 0;
                }
            }
        }

        void Update() {

            // Collect all the finished WWWs.
            int i = 0;
            // An operation whose Update returns false is finished. It is removed without advancing
            // i, so the next operation moves into the same index.
            while (i < m_InProgressOperations.Count) {
                var operation = m_InProgressOperations[i];
                if (operation.Update()) {
                    i++;
                } else {
                    m_InProgressOperations.RemoveAt(i);
                    ProcessFinishedOperation(operation);
                    // Each finished operation frees a slot, and one queued bundle is started if
                    // the cap allows.
                    if (m_QueuedAssetBundles.Count > 0 && m_DownloadingBundles.Count < m_MaxDownloadsInProgress) {
                        Debug.Log("Asset Bundles remaining: " + m_QueuedAssetBundles.Count);
                        LoadNext();
                    }
                }
            }
        }

        void ProcessFinishedOperation(AssetBundleLoadOperation operation) {

            // Only download operations change the tables; asset and level operations are simply
            // dropped here.
            AssetBundleDownloadOperation download = operation as AssetBundleDownloadOperation;

            if (download == null) {
                return;
            }

            if (download.error == null) {

                LoadedAssetBundle bundle = download.assetBundle;
                // A bundle that came back null with no error records either "aborted" or a
                // message, unless an error is already recorded. The early return skips the timer
                // end and the final removal below.
                if (bundle == null) {
                    // see if there's already a download error for this bundle
                    // This probably happens when a download gets started, 
                    // and then we cancelall because of a networkunreachable error,
                    // leaving the download to still finish and register a null bundle.
                    // We can safely ignore this, because its not the cause of the problem
                    if (m_DownloadingErrors != null && !m_DownloadingErrors.ContainsKey(download.assetBundleName)) {
                        var dlFromWeb = download as AssetBundleDownloadFromWebOperation;
                        var aborted = dlFromWeb != null && dlFromWeb.aborted;

                        m_DownloadingErrors[download.assetBundleName] = aborted ? "aborted" : "LoadedAssetBundle for " + abmName + " - " + download.assetBundleName + " was null";
                        if (m_DownloadingBundles.Contains(download.assetBundleName)) {
                            m_DownloadingBundles.Remove(download.assetBundleName);
                        }
                    }
                    return;
                }

                if (m_LoadedAssetBundles.ContainsKey(download.assetBundleName)) {
                    Debug.LogError("AssetBundleManager already contains " + abmName + " - " + download.assetBundleName + ". Replacing.");
                }
                m_LoadedAssetBundles[download.assetBundleName] = bundle;

            } else {
                // Add error to DownloadingErrors:
                if (m_DownloadingErrors != null && !m_DownloadingErrors.ContainsKey(download.assetBundleName)) { // if we don't remove these when we're done, then it'll fail on the second try
                    // The first recorded error for a bundle is kept, and later failures don't
                    // overwrite it until it is cleared.
                    m_DownloadingErrors[download.assetBundleName] = string.Format("Failed downloading bundle {0} from {1}: {2}", download.assetBundleName, download.GetSourceURL(), download.error);
                }
            }

            ELog.endTimer("dl." + download.assetBundleName);
            Debug.Log("finished: " + download.assetBundleName);
            // Removing the name frees its download slot for the LoadNext call in Update.
            m_DownloadingBundles.Remove(download.assetBundleName);
        }

        // Load asset from the given assetBundle.
        public AssetBundleLoadAssetOperation LoadAssetAsync (string assetBundleName, string assetName, Type type, Action<string> errorCallback) {
            Log(LogType.Info, "Loading " + assetName + " from " + assetBundleName + " bundle");

            AssetBundleLoadAssetOperation operation = null;
            assetBundleName = RemapVariantName(assetBundleName);
            // The operation is added before LoadAssetBundle runs, so if the download starts at
            // once BeginDownload can link it.
            operation = new AssetBundleLoadAssetOperationFull(assetBundleName, assetName, type, this, errorCallback);

            m_InProgressOperations.Add(operation);

            LoadAssetBundle(assetBundleName);

            return operation;
        }

        public List<AssetBundleLoadAssetOperationFull> GetAssetsInProgress(string assetName) {

            var ops = new List<AssetBundleLoadAssetOperationFull>();

            foreach (var op in m_InProgressOperations) {
                if (op is AssetBundleLoadAssetOperationFull) {
                    var o = (AssetBundleLoadAssetOperationFull)op;
                    // An exact name match, so the name must be given in the same case used when
                    // the load was started.
                    if (o.assetName == assetName)
                        ops.Add(o);
                }
            }

            return ops;
        }

        // Load level from the given assetBundle.
        public AssetBundleLoadOperation LoadLevelAsync (string assetBundleName, string levelName, bool isAdditive) {
            Log(LogType.Info, "Loading " + levelName + " from " + assetBundleName + " bundle");

            AssetBundleLoadOperation operation = null;
            assetBundleName = RemapVariantName(assetBundleName);
            LoadAssetBundle(assetBundleName);
            // The bundle is requested before the level operation is created.
            operation = new AssetBundleLoadLevelOperation(assetBundleName, levelName, isAdditive, this);

            m_InProgressOperations.Add(operation);

            return operation;
        }
    }
} // namespace AssetBundles
