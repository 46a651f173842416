using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

// A small web server on this machine for the tests, listening on 127.0.0.1 only: answers each path with the body a
// test gives it (404 for the rest, or the status given) and counts the requests. Start points the web stand-in
// (UNITY_STUB_WEB_BASE) and .NET's default proxy (what System.Net.WebClient uses) at it, so no request leaves the
// machine. Without a server the proxy is a closed port here (set by Scenes), so the code's online check finds no
// network. A plain socket, as HttpListener bound to 127.0.0.1 turns away the proxied requests, which name other hosts.
sealed class LocalServer : IDisposable {
    public static readonly IWebProxy Nowhere = new WebProxy("http://127.0.0.1:9");
    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly Dictionary<string, (int status, string body)> routes = new Dictionary<string, (int, string)>();
    public readonly List<string> Requests = new List<string>();
    public readonly string Base;

    public LocalServer() {
        // Scenes' first use points the proxy nowhere: it comes before this server's, not after
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(Scenes).TypeHandle);
        listener.Start();
        Base = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
        Environment.SetEnvironmentVariable("UNITY_STUB_WEB_BASE", Base);
        WebRequest.DefaultWebProxy = new WebProxy(Base);
        Task.Run(Serve);
    }

    public void Answer(string path, string body, int status = 200) { lock (routes) routes[path] = (status, body); }

    async Task Serve() {
        while (true) {
            TcpClient client;
            try { client = await listener.AcceptTcpClientAsync(); } catch { return; }
            _ = Task.Run(() => Reply(client));
        }
    }

    // one GET request per connection: its line and headers read, the answer written, the connection closed
    void Reply(TcpClient client) {
        using (client) {
            var stream = client.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            string line = reader.ReadLine();
            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
            if (line == null) return;
            // a proxied request names the whole URL; the path is what the routes key on
            string path = new Uri(new Uri(Base), line.Split(' ')[1]).AbsolutePath;
            (int status, string body) answer;
            lock (routes) {
                Requests.Add(path);
                if (!routes.TryGetValue(path, out answer)) answer = (404, "");
            }
            var bytes = Encoding.UTF8.GetBytes(answer.body);
            string reason = new System.Net.Http.HttpResponseMessage((HttpStatusCode)answer.status).ReasonPhrase;
            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 " + answer.status + " " + reason + "\r\nContent-Length: " + bytes.Length +
                "\r\nConnection: close\r\n\r\n"));
            stream.Write(bytes, 0, bytes.Length);
        }
    }

    public void Dispose() {
        listener.Stop();
        Environment.SetEnvironmentVariable("UNITY_STUB_WEB_BASE", null);
        WebRequest.DefaultWebProxy = Nowhere;
    }
}
