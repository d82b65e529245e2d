// Stand-in for AssetBundleLoadAssetOperationFull and AssetBundleLoadManifestOperation of Unity's
// AssetBundleManager sample (src/AssetBundles holds the manager, not these): loads one asset from a
// bundle once the manager has the bundle (and its dependencies) loaded. When the bundle failed, or
// nothing of the manager is still downloading or queued, the operation ends without the asset and
// the error goes to the error callback (else to the log). The manifest operation then hands the
// loaded AssetBundleManifest to its manager.
using System;
using UnityEngine;

namespace AssetBundles
{
    public class AssetBundleLoadAssetOperationFull : AssetBundleLoadAssetOperation
    {
        protected readonly string m_AssetBundleName;
        public readonly string assetName;
        protected readonly Type m_Type;
        protected readonly AssetBundleManager m_Manager;
        readonly Action<string> m_ErrorCallback;
        AssetBundleRequest m_Request;
        bool m_Failed;

        // The download of the asset's bundle, when the manager started one (for Progress).
        public AssetBundleDownloadFromWebOperation m_downloadOp;

        public AssetBundleLoadAssetOperationFull(string assetBundleName, string assetName, Type type, AssetBundleManager manager, Action<string> errorCallback)
        {
            m_AssetBundleName = assetBundleName;
            this.assetName = assetName;
            m_Type = type;
            m_Manager = manager;
            m_ErrorCallback = errorCallback;
        }

        public override bool Update()
        {
            if (m_Request == null && !m_Failed)
            {
                string error;
                LoadedAssetBundle bundle = m_Manager.GetInstanceLoadedAssetBundle(m_AssetBundleName, out error);
                if (bundle != null)
                {
                    m_Request = bundle.m_AssetBundle.LoadAssetAsync(assetName, m_Type);
                }
                else if (error != null || (m_Manager.m_DownloadingBundles.Count == 0 && m_Manager.m_QueuedAssetBundles.Count == 0))
                {
                    m_Failed = true;
                    error = error ?? "AssetBundle " + m_AssetBundleName + " is not loaded, so " + assetName + " can't be loaded";
                    if (m_ErrorCallback != null)
                        m_ErrorCallback(error);
                    else
                        Debug.LogError(error);
                }
            }
            return !LoadDone();
        }

        bool LoadDone()
        {
            return m_Failed || (m_Request != null && m_Request.isDone);
        }

        public override bool IsDone()
        {
            return LoadDone();
        }

        public override float Progress()
        {
            if (m_Request != null)
                return m_Request.progress;
            return m_downloadOp != null ? m_downloadOp.Progress() : 0f;
        }

        public override void Abort()
        {
            m_Failed = true;
        }

        public override T GetAsset<T>()
        {
            return m_Request == null ? null : m_Request.asset as T;
        }
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadAssetOperationFull
    {
        bool m_Finished;

        public AssetBundleLoadManifestOperation(string assetBundleName, string assetName, Type type, AssetBundleManager manager, Action<string> errorCallback)
            : base(assetBundleName, assetName, type, manager, errorCallback)
        {
        }

        public override bool Update()
        {
            if (base.Update())
                return true;
            AssetBundleManifest manifest = GetAsset<AssetBundleManifest>();
            if (manifest != null)
                m_Manager.AssetBundleManifestObject = manifest;
            m_Finished = true;
            return false;
        }

        // Done once the manager holds the manifest (or the load failed).
        public override bool IsDone()
        {
            return m_Finished;
        }
    }
}
