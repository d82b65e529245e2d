// Stand-in helper (no Unity counterpart): the transfer behind UnityWebRequest and WWW. http(s):// runs
// over System.Net.Http.HttpClient, file:// reads the file; an asset bundle URL is answered by the bundle
// folder it names (see BundleFolder) without a download. The transfer starts at once; its owner reports
// it done from the next frame on, and then waits for it to end, so the time a transfer takes never
// shows in the game's frame-based time and every run sees it end in the same frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class WebTransfer
    {
        internal sealed class Result
        {
            public long responseCode;
            public byte[] data = new byte[0];
            public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            public bool networkError;
            public string error;             // Unity's wording, e.g. "HTTP/1.1 404 Not Found"
            public string reason;            // the status text, e.g. "Not Found"
            public string bundleFolder;      // a bundle folder the URL names
            public string localFile;         // the file a file:// URL read
        }

        private const int DefaultTimeoutSeconds = 100;
        private static readonly HttpClient s_Client = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        private readonly Task<Result> m_Task;
        private readonly CancellationTokenSource m_Cancel;
        private readonly int m_StartFrame;
        private bool m_Aborted;

        private WebTransfer(Task<Result> task, CancellationTokenSource cancel)
        {
            m_Task = task;
            m_Cancel = cancel;
            m_StartFrame = Time.frameCount;
        }

        // True from the frame after the one it started in.
        internal bool FramePassed
        {
            get { return Time.frameCount > m_StartFrame; }
        }

        internal Result Wait()
        {
            Result r;
            try
            {
                r = m_Task.GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                r = NetworkError(e.Message);
            }
            return m_Aborted ? NetworkError("Request aborted") : r;
        }

        internal void Abort()
        {
            m_Aborted = true;
            try { m_Cancel.Cancel(); } catch (ObjectDisposedException) { }
        }

        internal static WebTransfer Start(string url, string method, byte[] body, List<KeyValuePair<string, string>> headers,
            int timeoutSeconds, bool bundleRequest)
        {
            CancellationTokenSource cancel = new CancellationTokenSource();
            Uri uri;
            if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out uri))
                return new WebTransfer(Task.FromResult(NetworkError("Cannot resolve destination host")), cancel);

            if (bundleRequest)
            {
                string folder = BundleFolder(url);
                if (folder != null)
                {
                    Result found = new Result { responseCode = 200, bundleFolder = folder };
                    return new WebTransfer(Task.FromResult(found), cancel);
                }
            }

            if (uri.IsFile) return new WebTransfer(Task.FromResult(ReadFile(uri.LocalPath)), cancel);
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
                return new WebTransfer(Task.FromResult(NetworkError("Unsupported protocol")), cancel);

            cancel.CancelAfter(TimeSpan.FromSeconds(timeoutSeconds > 0 ? timeoutSeconds : DefaultTimeoutSeconds));
            HttpRequestMessage request = BuildRequest(uri, method, body, headers);
            Task<Result> task = Task.Run(() => Send(request, cancel.Token));
            return new WebTransfer(task, cancel);
        }

        private static HttpRequestMessage BuildRequest(Uri uri, string method, byte[] body, List<KeyValuePair<string, string>> headers)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(string.IsNullOrEmpty(method) ? "GET" : method), uri);
            if (body != null) request.Content = new ByteArrayContent(body);
            if (headers != null)
            {
                foreach (KeyValuePair<string, string> h in headers)
                {
                    if (request.Headers.TryAddWithoutValidation(h.Key, h.Value)) continue;
                    if (request.Content == null) request.Content = new ByteArrayContent(new byte[0]);
                    request.Content.Headers.Remove(h.Key);
                    request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                }
            }
            return request;
        }

        private static async Task<Result> Send(HttpRequestMessage request, CancellationToken token)
        {
            try
            {
                using (request)
                using (HttpResponseMessage response = await s_Client.SendAsync(request, token).ConfigureAwait(false))
                {
                    Result r = new Result();
                    r.responseCode = (long)response.StatusCode;
                    r.reason = response.ReasonPhrase ?? response.StatusCode.ToString();
                    r.data = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers) r.headers[h.Key] = string.Join(", ", h.Value);
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers) r.headers[h.Key] = string.Join(", ", h.Value);
                    if (r.responseCode >= 400) r.error = "HTTP/1.1 " + r.responseCode + " " + r.reason;
                    return r;
                }
            }
            catch (OperationCanceledException)
            {
                return NetworkError("Request timeout");
            }
            catch (HttpRequestException)
            {
                return NetworkError("Cannot connect to destination host");
            }
        }

        private static Result ReadFile(string path)
        {
            try
            {
                if (Directory.Exists(path)) return new Result { responseCode = 200, bundleFolder = path, localFile = path };
                return new Result { responseCode = 200, data = File.ReadAllBytes(path), localFile = path };
            }
            catch (Exception)
            {
                return NetworkError("Cannot connect to destination host");
            }
        }

        private static Result NetworkError(string message)
        {
            return new Result { networkError = true, error = message };
        }

        // The bundle folder a URL names: a file:// URL's own folder, else src/Bundles/<last path
        // segment of the URL> (bundles are folders here, whatever server the URL names); null if none.
        internal static string BundleFolder(string url)
        {
            Uri uri;
            if (url == null || !Uri.TryCreate(url, UriKind.Absolute, out uri)) return null;
            if (uri.IsFile && Directory.Exists(uri.LocalPath)) return uri.LocalPath;
            string name = Uri.UnescapeDataString(uri.AbsolutePath.TrimEnd('/'));
            name = name.Substring(name.LastIndexOf('/') + 1);
            if (name.Length == 0) return null;
            string folder = Path.Combine(Application.dataPath, "Bundles", name);
            return Directory.Exists(folder) ? folder : null;
        }
    }
}
