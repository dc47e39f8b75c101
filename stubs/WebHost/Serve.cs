// Stand-in for Debian's xsp4 (its 4.2 cannot start on Mono 6.8): serves an ASP.NET site with Mono's System.Web over HttpListener.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

public class Serve : MarshalByRefObject
{
    // mono Serve.exe ADDRESS PORT ROOT; Serve.exe must sit in ROOT/bin.
    static void Main(string[] a)
    {
        var host = (Serve)ApplicationHost.CreateApplicationHost(typeof(Serve), "/", Path.GetFullPath(a[2]));
        host.Run("http://" + a[0] + ":" + a[1] + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    public override object InitializeLifetimeService() { return null; }

    public void Run(string prefix)
    {
        var l = new HttpListener();
        l.Prefixes.Add(prefix);
        l.Start();
        Console.WriteLine("Listening on " + prefix);
        new Thread(() => { while (true) { var c = l.GetContext(); ThreadPool.QueueUserWorkItem(_ => HttpRuntime.ProcessRequest(new Request(c))); } }).Start();
    }
}

class Request : SimpleWorkerRequest
{
    readonly HttpListenerContext c;
    readonly string file, info;
    readonly byte[] body;

    public Request(HttpListenerContext c) : base("", c.Request.Url.Query.TrimStart('?'), TextWriter.Null)
    {
        this.c = c;
        // The path info follows the first segment with a dot; "/" ends in the default page.
        string p = c.Request.Url.AbsolutePath, d = p.EndsWith("/") ? p + "Default.html" : p;
        int i = d.IndexOf('.'), j = i < 0 ? -1 : d.IndexOf('/', i);
        file = j < 0 ? d : d.Substring(0, j);
        info = j < 0 ? "" : d.Substring(j);
        var m = new MemoryStream();
        c.Request.InputStream.CopyTo(m);
        body = m.ToArray();
    }

    public override string GetUriPath() { return file + info; }
    public override string GetFilePath() { return file; }
    public override string GetPathInfo() { return info; }
    public override string GetFilePathTranslated() { return MapPath(file); }
    public override string GetHttpVerbName() { return c.Request.HttpMethod; }
    public override string GetRawUrl() { return c.Request.RawUrl; }
    public override string GetKnownRequestHeader(int i) { return c.Request.Headers[GetKnownRequestHeaderName(i)]; }
    public override string GetUnknownRequestHeader(string n) { return c.Request.Headers[n]; }
    public override string[][] GetUnknownRequestHeaders()
    {
        return c.Request.Headers.AllKeys.Where(k => GetKnownRequestHeaderIndex(k) < 0).Select(k => new[] { k, c.Request.Headers[k] }).ToArray();
    }
    public override byte[] GetPreloadedEntityBody() { return body; }
    public override bool IsEntireEntityBodyIsPreloaded() { return true; }
    public override void SendStatus(int code, string text) { c.Response.StatusCode = code; c.Response.StatusDescription = text; }
    public override void SendKnownResponseHeader(int i, string v) { SendUnknownResponseHeader(GetKnownResponseHeaderName(i), v); }
    public override void SendUnknownResponseHeader(string n, string v)
    {
        if (n == "Content-Length") c.Response.ContentLength64 = long.Parse(v);
        else if (n == "Content-Type") c.Response.ContentType = v;
        else if (n != "Transfer-Encoding" && n != "Server" && n != "Date") c.Response.AddHeader(n, v);
    }
    public override void SendResponseFromMemory(byte[] d, int n) { c.Response.OutputStream.Write(d, 0, n); }
    public override void SendResponseFromFile(string f, long o, long n)
    {
        c.Response.OutputStream.Write(File.ReadAllBytes(f), (int)o, (int)n);
    }
    public override void FlushResponse(bool final) { c.Response.OutputStream.Flush(); }
    public override void EndOfRequest() { c.Response.Close(); }
}
