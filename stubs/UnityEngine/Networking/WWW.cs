// Stand-in for Unity's WWW (UnityEngine): a GET (or a POST with a form or bytes) over the same
// transfer as UnityWebRequest (see Networking/WebTransfer.cs). A coroutine can yield it: isDone is
// true from the frame after it was made, once the transfer has ended. text, bytes, error,
// assetBundle and texture wait for the transfer if it is still running. assetBundle is the bundle
// folder the URL names, or a zipped bundle that was downloaded; texture is a Texture2D given the bytes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly string m_Url;
        private WebTransfer m_Transfer;
        private WebTransfer.Result m_Result;
        private AssetBundle m_AssetBundle;
        private bool m_BundleLoaded;
        private Texture2D m_Texture;

        public WWW(string url) : this(url, null, null) { }

        public WWW(string url, WWWForm form) : this(url, form == null ? null : form.data, form == null ? null : form.headers) { }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Url = url;
            List<KeyValuePair<string, string>> list = new List<KeyValuePair<string, string>>();
            if (headers != null) list.AddRange(headers);
            if (postData != null && headers == null)
                list.Add(new KeyValuePair<string, string>("Content-Type", "application/x-www-form-urlencoded"));
            m_Transfer = WebTransfer.Start(url, postData != null ? "POST" : "GET", postData, list, 0, false);
        }

        public string url
        {
            get { return m_Url; }
        }

        public bool isDone
        {
            get
            {
                if (m_Result != null) return true;
                if (m_Transfer == null || !m_Transfer.FramePassed) return false;
                m_Result = m_Transfer.Wait();
                return true;
            }
        }

        public override bool keepWaiting
        {
            get { return !isDone; }
        }

        public float progress
        {
            get { return isDone ? 1f : 0f; }
        }

        private WebTransfer.Result Result
        {
            get
            {
                if (m_Result == null) m_Result = m_Transfer.Wait();
                return m_Result;
            }
        }

        // WWW's wording: null on success, else e.g. "404 Not Found" or "Cannot connect to destination host".
        public string error
        {
            get
            {
                WebTransfer.Result r = Result;
                if (r.networkError) return r.error;
                if (r.responseCode >= 400) return r.responseCode + " " + r.reason;
                return null;
            }
        }

        public byte[] bytes
        {
            get { return Result.data ?? new byte[0]; }
        }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public Dictionary<string, string> responseHeaders
        {
            get { return new Dictionary<string, string>(Result.headers, StringComparer.OrdinalIgnoreCase); }
        }

        public int bytesDownloaded
        {
            get { return isDone ? bytes.Length : 0; }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_BundleLoaded) return m_AssetBundle;
                m_BundleLoaded = true;
                WebTransfer.Result r = Result;
                string folder = r.bundleFolder ?? WebTransfer.BundleFolder(m_Url);
                if (folder != null) m_AssetBundle = AssetBundle.LoadFromFile(folder);
                else if (r.localFile != null && File.Exists(r.localFile)) m_AssetBundle = AssetBundle.LoadFromFile(r.localFile);
                else if (r.data != null && r.data.Length > 0) m_AssetBundle = AssetBundle.LoadFromMemory(r.data);
                return m_AssetBundle;
            }
        }

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null)
                {
                    m_Texture = new Texture2D(2, 2);
                    m_Texture.LoadImage(bytes);
                }
                return m_Texture;
            }
        }

        public void Dispose()
        {
            if (m_Result == null && m_Transfer != null) m_Transfer.Abort();
        }
    }
}
