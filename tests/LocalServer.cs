using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

// A small web server on this machine for the tests: answers each path with the body a test gives it (404 for the
// rest, or the status given) and counts the requests. Start points the web stand-in (UNITY_STUB_WEB_BASE) and .NET's
// default proxy (what System.Net.WebClient uses) at it, so no request leaves the machine. Without a server the proxy
// is a closed port here (set by Scenes), so the code's online check finds no network.
sealed class LocalServer : IDisposable {
    public static readonly IWebProxy Nowhere = new WebProxy("http://127.0.0.1:9");
    readonly HttpListener listener = new HttpListener();
    readonly Dictionary<string, (int status, string body)> routes = new Dictionary<string, (int, string)>();
    public readonly List<string> Requests = new List<string>();
    public readonly string Base;

    public LocalServer() {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Base = "http://127.0.0.1:" + port + "/";
        listener.Prefixes.Add("http://+:" + port + "/");
        listener.Start();
        Environment.SetEnvironmentVariable("UNITY_STUB_WEB_BASE", Base);
        WebRequest.DefaultWebProxy = new WebProxy(Base);
        Task.Run(Serve);
    }

    public void Answer(string path, string body, int status = 200) { lock (routes) routes[path] = (status, body); }

    async Task Serve() {
        while (listener.IsListening) {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); } catch { return; }
            // a proxied request names the whole URL; the path is what the routes key on
            string path = context.Request.Url.AbsolutePath;
            (int status, string body) answer;
            lock (routes) {
                Requests.Add(path);
                if (!routes.TryGetValue(path, out answer)) answer = (404, "");
            }
            var bytes = Encoding.UTF8.GetBytes(answer.body);
            context.Response.StatusCode = answer.status;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }

    public void Dispose() {
        listener.Stop();
        Environment.SetEnvironmentVariable("UNITY_STUB_WEB_BASE", null);
        WebRequest.DefaultWebProxy = Nowhere;
    }
}
