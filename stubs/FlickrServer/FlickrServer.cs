// Stand-in for Flickr: an HTTP/1.1 server on 127.0.0.1, reached as the machine's HTTP proxy, answering as api.flickr.com, flickr.com, www.flickr.com and farm*.static.flickr.com.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace FlickrReplacement
{
    public sealed class FlickrServer : IDisposable
    {
        readonly TcpListener listener;
        readonly FlickrApi api;
        readonly List<string> requests = new();

        public int Port { get; }
        public string ProxyUrl => "http://127.0.0.1:" + Port;
        public IReadOnlyList<string> Requests { get { lock (requests) return requests.ToArray(); } }

        FlickrServer(int port)
        {
            api = new FlickrApi(FlickrData.Load(Path.Combine(AppContext.BaseDirectory, "flickr-data.xml")));
            // Listens on the loopback address only and speaks plain HTTP, with no TLS, whereas
            // Flickr's API is served over HTTPS.
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = Accept();
        }

        /// <summary>Starts serving on the port (0: a free one) from flickr-data.xml beside the assembly.</summary>
        public static FlickrServer Start(int port = 0) => new(port);

        public void Dispose() => listener.Stop();

        async Task Accept()
        {
            while (true)
            {
                TcpClient c;
                try { c = await listener.AcceptTcpClientAsync(); } catch { return; }
                _ = Task.Run(() => Serve(c));
            }
        }

        void Serve(TcpClient client)
        {
            // Each connection carries one request: only the header is read, the body is ignored,
            // and the reply sends Connection: close, whereas HTTP/1.1 keeps connections open by
            // default.
            using (client)
            try
            {
                client.ReceiveTimeout = client.SendTimeout = 15000;
                var s = client.GetStream();
                var head = new List<byte>();
                while (head.Count < 65536 && !(head.Count >= 4 && head[^4] == '\r' && head[^3] == '\n' && head[^2] == '\r' && head[^1] == '\n'))
                {
                    int b = s.ReadByte();
                    if (b < 0) return;
                    head.Add((byte)b);
                }
                var lines = Encoding.Latin1.GetString(head.ToArray()).Split("\r\n");
                var first = lines[0].Split(' ');
                string host = null;
                foreach (var l in lines[1..])
                {
                    int i = l.IndexOf(':');
                    if (i < 0) continue;
                    var (name, value) = (l[..i].Trim().ToLowerInvariant(), l[(i + 1)..].Trim());
                    if (name == "host") host = value;
                }
                if (first.Length < 3) { Send(s, 400, "text/plain", "Bad request"u8.ToArray(), null); return; }
                var target = first[1];
                var url = target.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ? target : "http://" + host + target;
                lock (requests) requests.Add(url);
                // Any method but GET gets 405 here, whereas Flickr's REST endpoint also takes
                // POST, which its write methods require.
                if (first[0] != "GET") { Send(s, 405, "text/plain", "Method not allowed"u8.ToArray(), null); return; }
                if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)) { Send(s, 400, "text/plain", "Bad request"u8.ToArray(), null); return; }
                int qi = url.IndexOf('?');
                var q = new Dictionary<string, string>();
                Parse(q, qi < 0 ? "" : url[(qi + 1)..]);
                (int, string, byte[], string) answer;
                try { answer = Route(uri.Host.ToLowerInvariant(), Uri.UnescapeDataString(uri.AbsolutePath), q); }
                catch (Exception e) { answer = (500, "text/plain", Encoding.UTF8.GetBytes(e.Message), null); }
                var (code, type, bytes, location) = answer;
                Send(s, code, type, bytes, location);
            }
            catch (Exception e) when (e is IOException or SocketException or ObjectDisposedException) { }
        }

        static void Parse(Dictionary<string, string> q, string query)
        {
            foreach (var part in query.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int i = part.IndexOf('=');
                string D(string x) => Uri.UnescapeDataString(x.Replace('+', ' '));
                q.TryAdd(D(i < 0 ? part : part[..i]), i < 0 ? "" : D(part[(i + 1)..]));
            }
        }

        (int, string, byte[], string) Route(string host, string path, Dictionary<string, string> q)
        {
            if (host is "api.flickr.com" or "flickr.com" or "www.flickr.com")
            {
                var p = path.TrimEnd('/');
                if (p == "/services/rest") return (200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(api.Rest(q)), null);
                if (p is "/services/auth" or "/services/auth/fresh") return api.SignIn(q);
            }
            return api.Media(host, path) is (string type, byte[] bytes) ? (200, type, bytes, null) : (404, "text/plain", "Not found"u8.ToArray(), null);
        }

        static void Send(Stream s, int code, string type, byte[] body, string location)
        {
            var reason = code switch { 200 => "OK", 302 => "Found", 404 => "Not Found", 500 => "Internal Server Error", 405 => "Method Not Allowed", _ => "Bad Request" };
            var head = $"HTTP/1.1 {code} {reason}\r\nContent-Type: {type}\r\nContent-Length: {body.Length}\r\n"
                + (location == null ? "" : "Location: " + location + "\r\n") + "Connection: close\r\n\r\n";
            s.Write(Encoding.ASCII.GetBytes(head));
            s.Write(body);
            s.Flush();
        }
    }

    static class Program
    {
        // dotnet run --project stubs/FlickrServer -- --port 8099
        static void Main(string[] args)
        {
            int port = 0;
            for (int i = 0; i + 1 < args.Length; i++)
                if (args[i] == "--port") port = int.Parse(args[++i]);
            using var server = FlickrServer.Start(port);
            Console.WriteLine("Flickr replacement on " + server.ProxyUrl);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
