using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Core;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The bundles that ship with the app, in StreamingAssets/Bundles (a folder a bundle; none ship at
/// present), so that the first battle needs no download. Start finds them while the start downloads
/// run; Finish loads them, after which their assets and scenes are served ahead of the ABMs'.
/// UnloadStreamingBundleBytes drops what Start found once it is no longer needed. Each callback
/// comes a frame later with true, or false when a bundle could not be loaded.
/// </summary>
public class StreamingBundlesManager : Singleton<StreamingBundlesManager>
{
    List<string> m_Found;
    readonly Dictionary<string, AssetBundle> m_Bundles = new Dictionary<string, AssetBundle>();
    readonly Dictionary<string, string> m_BundleOfAsset = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public void StartPreloadingStreamingAssetBundles(Action<bool> onDone)
    {
        string root = Path.Combine(Application.streamingAssetsPath, "Bundles");
        m_Found = Directory.Exists(root) ? new List<string>(Directory.GetDirectories(root)) : new List<string>();
        Debug.Log(Str.Build("StreamingBundlesManager: ", m_Found.Count.ToString(), " streaming bundles"));
        StartCoroutine(CallNextFrame(onDone, true));
    }

    public void FinishPreloadingStreamingAssetBundles(Action<bool> onDone)
    {
        bool loaded = true;
        foreach (string folder in m_Found ?? new List<string>())
        {
            AssetBundle bundle = AssetBundle.LoadFromFile(folder);
            if (bundle == null)
            {
                loaded = false;
                continue;
            }
            m_Bundles[bundle.name] = bundle;
            foreach (string asset in bundle.GetAllAssetNames())
                m_BundleOfAsset[Path.GetFileNameWithoutExtension(asset)] = bundle.name;
            foreach (string scene in bundle.GetAllScenePaths())
                m_BundleOfAsset[Path.GetFileNameWithoutExtension(scene)] = bundle.name;
        }
        m_Found = null;
        StartCoroutine(CallNextFrame(onDone, loaded));
    }

    IEnumerator CallNextFrame(Action<bool> onDone, bool result)
    {
        yield return null;
        onDone(result);
    }

    public void UnloadStreamingBundleBytes()
    {
        m_Found = null;
    }

    // Null when no loaded streaming bundle holds the asset.
    public string GetBundleNameForAsset(string assetName)
    {
        string bundleName;
        return assetName != null && m_BundleOfAsset.TryGetValue(assetName, out bundleName) ? bundleName : null;
    }

    public T LoadAsset<T>(string bundleName, string assetName) where T : UnityEngine.Object
    {
        AssetBundle bundle;
        return m_Bundles.TryGetValue(bundleName, out bundle) ? bundle.LoadAsset<T>(assetName) : null;
    }

    public BundleAssetHandle<T> LoadAssetAsync<T>(string bundleName, string assetName) where T : UnityEngine.Object
    {
        BundleAssetHandle<T> handle = new BundleAssetHandle<T>();
        handle.Complete(LoadAsset<T>(bundleName, assetName));
        return handle;
    }

    public BundleLevelHandle LoadSceneAsync(string bundleName, string sceneName)
    {
        BundleLevelHandle handle = new BundleLevelHandle();
        StartCoroutine(LoadSceneRoutine(handle, sceneName));
        return handle;
    }

    IEnumerator LoadSceneRoutine(BundleLevelHandle handle, string sceneName)
    {
        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneName);
        if (operation != null)
            yield return operation;
        handle.Complete();
    }

    // Unloads the streaming bundles and forgets them, for a restart of the game.
    public void Restart()
    {
        foreach (AssetBundle bundle in m_Bundles.Values)
            bundle.Unload(true);
        m_Bundles.Clear();
        m_BundleOfAsset.Clear();
        m_Found = null;
    }
}
