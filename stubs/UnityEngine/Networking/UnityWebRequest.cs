// Stand-in for Unity's UnityWebRequest (UnityEngine.Networking): an HTTP or file request. Get, Post
// and Put build one (Post(url, string) sends the string as UTF-8, form content type; Post(url, string,
// contentType) sends it with that type); SendWebRequest/Send start it (see WebTransfer) and return
// the UnityWebRequestAsyncOperation that a coroutine can yield. From the frame after the send on,
// isDone is true once the transfer ends, and then downloadHandler, responseCode, error,
// isNetworkError and isHttpError hold the outcome.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        private static readonly List<UnityWebRequest> s_Pending = new List<UnityWebRequest>();
        private static bool s_Hooked;

        private readonly List<KeyValuePair<string, string>> m_RequestHeaders = new List<KeyValuePair<string, string>>();
        private WebTransfer m_Transfer;
        private WebTransfer.Result m_Result;
        private UnityWebRequestAsyncOperation m_Operation;
        private string m_Error;
        private bool m_Disposed;

        public UnityWebRequest() : this(null, kHttpVerbGET) { }

        public UnityWebRequest(string url) : this(url, kHttpVerbGET) { }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public Uri uri
        {
            get { return new Uri(url); }
            set { url = value == null ? null : value.AbsoluteUri; }
        }

        public string method { get; set; }

        // Seconds; 0 = no limit of its own.
        public int timeout { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public bool disposeDownloadHandlerOnDispose { get; set; } = true;

        public bool disposeUploadHandlerOnDispose { get; set; } = true;

        public void SetRequestHeader(string name, string value)
        {
            m_RequestHeaders.RemoveAll(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase));
            m_RequestHeaders.Add(new KeyValuePair<string, string>(name, value));
        }

        public string GetRequestHeader(string name)
        {
            foreach (KeyValuePair<string, string> h in m_RequestHeaders)
                if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)) return h.Value;
            return null;
        }

        public string GetResponseHeader(string name)
        {
            string value;
            return isDone && m_Result.headers.TryGetValue(name, out value) ? value : null;
        }

        public Dictionary<string, string> GetResponseHeaders()
        {
            return isDone ? new Dictionary<string, string>(m_Result.headers, StringComparer.OrdinalIgnoreCase) : null;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Disposed) throw new InvalidOperationException("UnityWebRequest has already been disposed");
            if (m_Transfer != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be sent again");
            List<KeyValuePair<string, string>> headers = new List<KeyValuePair<string, string>>(m_RequestHeaders);
            byte[] body = uploadHandler == null ? null : uploadHandler.data;
            if (uploadHandler != null && uploadHandler.contentType != null && GetRequestHeader("Content-Type") == null)
                headers.Add(new KeyValuePair<string, string>("Content-Type", uploadHandler.contentType));
            m_Transfer = WebTransfer.Start(url, method, body, headers, timeout, downloadHandler is DownloadHandlerAssetBundle);
            m_Operation = new UnityWebRequestAsyncOperation(this);
            Hook();
            s_Pending.Add(this);
            return m_Operation;
        }

        public UnityWebRequestAsyncOperation Send()
        {
            return SendWebRequest();
        }

        public bool isDone
        {
            get { return CheckDone(); }
        }

        public bool isNetworkError
        {
            get { return isDone && m_Result.networkError; }
        }

        public bool isHttpError
        {
            get { return isDone && !m_Result.networkError && m_Result.responseCode >= 400; }
        }

        public string error
        {
            get { return isDone ? m_Error : null; }
        }

        public long responseCode
        {
            get { return isDone ? m_Result.responseCode : -1; }
        }

        public float downloadProgress
        {
            // Never reports a fraction between 0 and 1 while the transfer runs, unlike Unity,
            // which reports partial progress; it is -1 before the send, 0 until done and 1 after.
            get { return isDone ? 1f : (m_Transfer == null ? -1f : 0f); }
        }

        public float uploadProgress
        {
            // As with downloadProgress, no partial upload progress is ever reported, unlike Unity.
            get { return isDone ? 1f : (m_Transfer == null ? -1f : 0f); }
        }

        public ulong downloadedBytes
        {
            get { return isDone && m_Result.data != null ? (ulong)m_Result.data.Length : 0UL; }
        }

        public void Abort()
        {
            if (m_Transfer != null && m_Result == null) m_Transfer.Abort();
        }

        public void Dispose()
        {
            if (m_Disposed) return;
            Abort();
            m_Disposed = true;
            s_Pending.Remove(this);
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }

        // Done once a frame has passed since the send and the transfer has ended (waited for).
        internal bool CheckDone()
        {
            if (m_Result != null) return true;
            if (m_Transfer == null || !m_Transfer.FramePassed) return false;
            Finish(m_Transfer.Wait());
            return true;
        }

        private void Finish(WebTransfer.Result result)
        {
            m_Result = result;
            m_Error = result.error;
            s_Pending.Remove(this);
            if (downloadHandler != null && !result.networkError && result.responseCode < 400)
            {
                string handlerError;
                if (!downloadHandler.Receive(result, out handlerError) && m_Error == null) m_Error = handlerError;
            }
            m_Operation.SetDone();
        }

        private static void Hook()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            PlayerLoop.OnFrame += () =>
            {
                foreach (UnityWebRequest r in s_Pending.ToArray()) r.CheckDone();
            };
            PlayerLoop.OnReset += () =>
            {
                foreach (UnityWebRequest r in s_Pending.ToArray()) r.Abort();
                s_Pending.Clear();
            };
        }

        // ---- the request builders ----

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Delete(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbDELETE);
        }

        /// <summary>
        /// The string is sent as its plain UTF-8 bytes, not escaped first, unlike this overload in
        /// Unity, which escapes postData before encoding it.
        /// </summary>
        public static UnityWebRequest Post(string uri, string postData)
        {
            return Post(uri, postData, "application/x-www-form-urlencoded");
        }

        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            byte[] body = string.IsNullOrEmpty(postData) ? null : Encoding.UTF8.GetBytes(postData);
            UploadHandlerRaw upload = new UploadHandlerRaw(body);
            upload.contentType = contentType;
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), upload);
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            UnityWebRequest request = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                UploadHandlerRaw upload = new UploadHandlerRaw(formData.data);
                upload.contentType = formData.headers["Content-Type"];
                request.uploadHandler = upload;
            }
            return request;
        }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData)
        {
            return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        }

        public static string EscapeURL(string s)
        {
            return s == null ? null : Uri.EscapeDataString(s);
        }

        public static string UnEscapeURL(string s)
        {
            return s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));
        }
    }
}
