// Stand-in for AssetBundleLoadLevelOperation of Unity's AssetBundleManager sample (src/AssetBundles holds
// the manager, not this): once the manager has the scene's bundle loaded, loads the scene (through the
// engine's scene registry); ends without loading when the bundle failed or is not coming.
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        readonly string m_AssetBundleName;
        readonly string m_LevelName;
        readonly bool m_IsAdditive;
        readonly AssetBundleManager m_Manager;
        AsyncOperation m_Request;
        bool m_Failed;

        public AssetBundleLoadLevelOperation(string assetBundleName, string levelName, bool isAdditive, AssetBundleManager manager)
        {
            m_AssetBundleName = assetBundleName;
            m_LevelName = levelName;
            m_IsAdditive = isAdditive;
            m_Manager = manager;
        }

        public override bool Update()
        {
            if (m_Request == null && !m_Failed)
            {
                string error;
                if (m_Manager.GetInstanceLoadedAssetBundle(m_AssetBundleName, out error) != null)
                {
                    m_Request = SceneManager.LoadSceneAsync(m_LevelName, m_IsAdditive ? LoadSceneMode.Additive : LoadSceneMode.Single);
                    m_Failed = m_Request == null;
                }
                else if (error != null || (m_Manager.m_DownloadingBundles.Count == 0 && m_Manager.m_QueuedAssetBundles.Count == 0))
                {
                    Debug.LogError("Scene " + m_LevelName + " can't be loaded: AssetBundle " + m_AssetBundleName + " is not loaded. " + error);
                    m_Failed = true;
                }
            }
            return !IsDone();
        }

        public override bool IsDone()
        {
            return m_Failed || (m_Request != null && m_Request.isDone);
        }

        public override float Progress()
        {
            return m_Request == null ? 0f : m_Request.progress;
        }

        public override void Abort()
        {
            m_Failed = true;
        }
    }
}
