/*
 * Holds an asset bundle path and prefab name, and loads a prefab from a bundle file under the
 * project's data folder.
 */
using System.IO;
using UnityEngine;

[System.Serializable]
public class TestEnvironment
{
    public string   m_MapBundlePath     = string.Empty;
    public string   m_MapPrefabName     = string.Empty;

    public static GameObject LoadPrefab(string bundlePath, string prefabName)
    {
        string dataPath = Application.dataPath + "/" + bundlePath;
        if (!File.Exists(dataPath))
        {
            Debug.LogError("TestEnvironment.LoadPrefab: Could not find asset bundle at path " + dataPath + ".");
            return null;
        }
        // Loads the bundle synchronously from the local file; Unload(false) releases the bundle
        // but keeps the returned prefab loaded.
        var localAssetBundle = new WWW("file://" + dataPath);
        AssetBundle localBundle = localAssetBundle.assetBundle;
        GameObject prefabGo = localBundle.LoadAsset<GameObject>(prefabName);
        localBundle.Unload(false);
        return prefabGo;
    }
}
