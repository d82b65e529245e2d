// Stand-in for Unity's DownloadHandler, DownloadHandlerBuffer and DownloadHandlerAssetBundle
// (UnityEngine.Networking): what a finished UnityWebRequest received. A buffer keeps the bytes
// (data, text as UTF-8); the asset bundle handler loads the bundle folder the URL names (or a zipped
// bundle the server sent) with AssetBundle.LoadFromFile/LoadFromMemory.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_Data;

        internal DownloadHandler() { }

        public bool isDone { get; internal set; }

        public byte[] data
        {
            get { return GetData(); }
        }

        public string text
        {
            get { return GetText(); }
        }

        protected virtual byte[] GetData()
        {
            return m_Data;
        }

        protected virtual string GetText()
        {
            byte[] bytes = GetData();
            if (bytes == null) return null;
            string s = Encoding.UTF8.GetString(bytes);
            return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
        }

        // Called on the main thread when the request ends; false with an error message if the
        // content can't be used.
        internal virtual bool Receive(WebTransfer.Result result, out string error)
        {
            error = null;
            m_Data = result.data;
            isDone = true;
            return true;
        }

        public virtual void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }

        public static string GetContent(UnityWebRequest www)
        {
            return www.downloadHandler == null ? null : www.downloadHandler.text;
        }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        private AssetBundle m_AssetBundle;

        public DownloadHandlerAssetBundle(string url, uint crc) { }

        public DownloadHandlerAssetBundle(string url, uint version, uint crc) { }

        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) { }

        public AssetBundle assetBundle
        {
            get { return m_AssetBundle; }
        }

        public static AssetBundle GetContent(UnityWebRequest www)
        {
            DownloadHandlerAssetBundle handler = www.downloadHandler as DownloadHandlerAssetBundle;
            return handler == null ? null : handler.assetBundle;
        }

        protected override byte[] GetData()
        {
            return null;
        }

        protected override string GetText()
        {
            return null;
        }

        internal override bool Receive(WebTransfer.Result result, out string error)
        {
            error = null;
            isDone = true;
            if (result.bundleFolder != null) m_AssetBundle = AssetBundle.LoadFromFile(result.bundleFolder);
            else if (result.data != null && result.data.Length > 0) m_AssetBundle = AssetBundle.LoadFromMemory(result.data);
            if (m_AssetBundle != null) return true;
            error = "The AssetBundle could not be loaded";
            return false;
        }

        public override void Dispose()
        {
            m_AssetBundle = null;
        }
    }
}
