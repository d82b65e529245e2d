// Stand-in for AssetBundleDownloadOperation and AssetBundleDownloadFromWebOperation of Unity's
// AssetBundleManager sample (src/AssetBundles holds the manager, not these): one bundle download that
// the manager updates each frame. The web one sends its UnityWebRequest (unless a send is already
// running) and, once the request is done, holds the bundle it received or the request's error.
using UnityEngine;
using UnityEngine.Networking;

namespace AssetBundles
{
    public abstract class AssetBundleDownloadOperation : AssetBundleLoadOperation
    {
        bool m_Done;

        protected AssetBundleDownloadOperation(string assetBundleName)
        {
            this.assetBundleName = assetBundleName;
        }

        public string assetBundleName { get; private set; }

        // Null until the download ends, and also when it failed or was aborted.
        public LoadedAssetBundle assetBundle { get; protected set; }

        public string error { get; protected set; }

        protected abstract bool downloadIsDone { get; }

        protected abstract void FinishDownload();

        public abstract string GetSourceURL();

        // True while more Update calls are needed.
        public override bool Update()
        {
            if (!m_Done && downloadIsDone)
            {
                FinishDownload();
                m_Done = true;
            }
            return !m_Done;
        }

        public override bool IsDone()
        {
            return m_Done;
        }
    }

    public class AssetBundleDownloadFromWebOperation : AssetBundleDownloadOperation
    {
        readonly UnityWebRequest m_Request;

        // sendOperation: the send of a request that is already running (one taken over from the
        // background download queue); without it the request is sent here.
        public AssetBundleDownloadFromWebOperation(string assetBundleName, UnityWebRequest request, long size, MonoBehaviour coroutineSpawner, AsyncOperation sendOperation = null)
            : base(assetBundleName)
        {
            m_Request = request;
            if (request != null && sendOperation == null)
                request.SendWebRequest();
        }

        // Set by Abort: the download then ends with neither a bundle nor an error.
        public bool aborted { get; private set; }

        protected override bool downloadIsDone
        {
            get { return m_Request == null || m_Request.isDone; }
        }

        protected override void FinishDownload()
        {
            if (!aborted)
            {
                error = m_Request.error;
                if (error == null)
                {
                    AssetBundle bundle = DownloadHandlerAssetBundle.GetContent(m_Request);
                    if (bundle == null)
                        error = "The download of " + assetBundleName + " holds no AssetBundle";
                    else
                        assetBundle = new LoadedAssetBundle(bundle);
                }
            }
            m_Request.Dispose();
        }

        public override float Progress()
        {
            return m_Request == null || IsDone() ? 1f : Mathf.Max(0f, m_Request.downloadProgress);
        }

        public override void Abort()
        {
            aborted = true;
            if (m_Request != null)
                m_Request.Abort();
        }

        public override string GetSourceURL()
        {
            return m_Request == null ? null : m_Request.url;
        }
    }
}
