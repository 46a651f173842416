// Stand-in for Unity's web requests (UnityEngine.Networking.UnityWebRequest, download handlers, UnityEngine.WWW): written from what
// this game's scripts call, not the engine's source. Requests are real, through HttpClient (file:// URLs read the file); results are
// handed to the request on the main thread at the next fixed step, so isDone flips there and a yielding coroutine resumes after it.
// Setting: the environment variable UNITY_STUB_WEB_BASE (default http://127.0.0.1:8080) replaces the scheme, host and port of every
// http(s) URL requested, so requests reach a server on this machine and never the host the code names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class WebResponse
    {
        public long code;
        public string status;
        public byte[] data = new byte[0];
        public string error;
    }

    internal static class WebRequests
    {
        static readonly HttpClient client = new HttpClient();
        static readonly List<(Task<WebResponse> task, Action<WebResponse> done)> pending = new List<(Task<WebResponse>, Action<WebResponse>)>();

        static WebRequests()
        {
            Host.FixedStepped += Step;
        }

        internal static string Route(string url)
        {
            string b = Environment.GetEnvironmentVariable("UNITY_STUB_WEB_BASE") ?? "http://127.0.0.1:8080";
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u) || (u.Scheme != "http" && u.Scheme != "https")) {
                return url;
            }
            return b.TrimEnd('/') + u.PathAndQuery;
        }

        internal static void Start(string url, CancellationToken cancel, Action<WebResponse> done)
        {
            pending.Add((Task.Run(() => Fetch(Route(url), cancel)), done));
        }

        static async Task<WebResponse> Fetch(string url, CancellationToken cancel)
        {
            var r = new WebResponse();
            try {
                var uri = new Uri(url);
                if (uri.IsFile) {
                    r.data = await File.ReadAllBytesAsync(uri.LocalPath, cancel);
                    r.code = 200;
                    return r;
                }
                using (var resp = await client.GetAsync(uri, cancel)) {
                    r.code = (int)resp.StatusCode;
                    r.status = r.code + " " + resp.ReasonPhrase;
                    r.data = await resp.Content.ReadAsByteArrayAsync(cancel);
                }
            } catch (OperationCanceledException) {
                r.error = cancel.IsCancellationRequested ? "Request aborted" : "Request timeout";
            } catch (HttpRequestException e) {
                r.error = e.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host" : "Cannot connect to destination host";
            } catch (Exception e) {
                r.error = e.Message;
            }
            return r;
        }

        static void Step()
        {
            for (int i = 0; i < pending.Count; i++) {
                if (pending[i].task.IsCompleted) {
                    var p = pending[i];
                    pending.RemoveAt(i--);
                    p.done(p.task.Result);
                }
            }
        }

        internal static string Text(byte[] data)
        {
            using (var reader = new StreamReader(new MemoryStream(data), System.Text.Encoding.UTF8, true)) {
                return reader.ReadToEnd();
            }
        }

        internal static Texture2D Image(byte[] data)
        {
            var tex = new Texture2D(2, 2);
            return tex.LoadImage(data) ? tex : null;
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; }

        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }

        internal void Finish() => SetDone();
    }

    public class UnityWebRequest : IDisposable
    {
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        UnityWebRequestAsyncOperation operation;

        /// <summary>
        /// url and method can both still be set after SendWebRequest here, with no effect on the
        /// request already started; Unity throws once the request has been sent.
        /// </summary>
        public string url { get; set; }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isError => isNetworkError;
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest GetTexture(string uri) => UnityWebRequestTexture.GetTexture(uri);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (operation != null) {
                throw new InvalidOperationException("UnityWebRequest has already been sent; its request cannot be changed");
            }
            operation = new UnityWebRequestAsyncOperation(this);
            // Only the url reaches the fetch: method is ignored and every request goes out as a
            // GET with no body or extra headers, unlike Unity, which sends the method set on the
            // request.
            WebRequests.Start(url, cancel.Token, r => {
                responseCode = r.code;
                if (r.error != null) {
                    isNetworkError = true;
                    error = r.error;
                } else if (r.code >= 400) {
                    error = "HTTP/1.1 " + r.status;
                }
                downloadHandler?.Receive(r.data);
                isDone = true;
                operation.Finish();
            });
            return operation;
        }

        public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        /// <summary>
        /// Dispose only cancels the fetch: the object stays usable and, once its task ends, still
        /// gets its result (error "Request aborted") at the next fixed step, unlike Unity, where
        /// members of a disposed request throw.
        /// </summary>
        public void Dispose() => cancel.Cancel();
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerTexture() };
    }

    public class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text => data == null ? null : WebRequests.Text(data);

        internal virtual void Receive(byte[] bytes) { data = bytes; }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D tex;

        public Texture2D texture => tex ?? (data == null ? null : tex = WebRequests.Image(data));

        public static Texture2D GetContent(UnityWebRequest www) => ((DownloadHandlerTexture)www.downloadHandler).texture;
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly CancellationTokenSource cancel = new CancellationTokenSource();

        public string url { get; }
        public bool isDone { get; private set; }
        public string error { get; private set; }
        public byte[] bytes { get; private set; } = new byte[0];
        public string text => WebRequests.Text(bytes);
        public Texture2D texture => WebRequests.Image(bytes) ?? new Texture2D(8, 8);
        public override bool keepWaiting => !isDone;

        public WWW(string url)
        {
            this.url = url;
            WebRequests.Start(url, cancel.Token, r => {
                bytes = r.data;
                error = r.error ?? (r.code >= 400 ? r.status : null);
                isDone = true;
            });
        }

        public void LoadImageIntoTexture(Texture2D tex) => tex.LoadImage(bytes);

        public static string EscapeURL(string s) => WebUtility.UrlEncode(s);

        public void Dispose() => cancel.Cancel();
    }
}
