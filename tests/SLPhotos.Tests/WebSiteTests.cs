/*
 * Runs the ASP.NET site as a Mono process on a free local port, with a FlickrReplacement server as
 * its HTTP proxy, then checks two of its endpoints over HttpClient. WebSiteHost is a class
 * fixture, so both tests share one started site and one Flickr server, and Dispose stops both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FlickrReplacement;
using Xunit;

namespace SLPhotos.Tests
{
    // Serves SLPhotos.Web with Mono (bin/Serve.exe, built with the solution), Flickr behind the proxy setting.
    public sealed class WebSiteHost : IDisposable
    {
        public readonly FlickrServer Flickr = FlickrServer.Start();
        public readonly HttpClient Http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(60) };
        readonly Process site;

        public WebSiteHost()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "SLPhotos.slnx"))) dir = Path.GetDirectoryName(dir);
            // Port 0 makes the system pick a free port, which is read and released for Serve.exe
            // to bind.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var psi = new ProcessStartInfo("mono", "bin/Serve.exe 127.0.0.1 " + port + " .") { WorkingDirectory = Path.Combine(dir, "SLPhotos.Web") };
            psi.Environment["http_proxy"] = Flickr.ProxyUrl;
            // Without no_proxy, every request the site makes, Flickr's included, goes through the
            // proxy.
            psi.Environment.Remove("no_proxy");
            psi.Environment.Remove("NO_PROXY");
            site = Process.Start(psi);
            Http.BaseAddress = new Uri("http://127.0.0.1:" + port + "/");
            // Polls Default.html every 250 ms; failures are swallowed only before the 60 second
            // limit and while the site runs, and after that the exception leaves the constructor.
            for (var end = DateTime.Now.AddSeconds(60); ; Thread.Sleep(250))
                try { Http.GetAsync("Default.html").Result.EnsureSuccessStatusCode(); break; }
                catch when (DateTime.Now < end && !site.HasExited) { }
        }

        public void Dispose() { site.Kill(true); Flickr.Dispose(); }
    }

    public class WebSiteTests : IClassFixture<WebSiteHost>
    {
        readonly WebSiteHost s;
        public WebSiteTests(WebSiteHost s) { this.s = s; }

        [Fact]
        public async Task WebForm1LoadsAfterAskingFlickrForAFrob()
        {
            var r = await s.Http.GetAsync("WebForm1.aspx");
            Assert.Equal(HttpStatusCode.OK, r.StatusCode);
            Assert.Contains("id=\"form1\"", await r.Content.ReadAsStringAsync());
            // Loading the form makes the site ask for a frob, found in the replacement server's
            // request list.
            Assert.Contains(s.Flickr.Requests, u => u.Contains("method=flickr.auth.getFrob"));
        }

        [Fact]
        public async Task GetMD5SumAnswersTheDigest()
        {
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["str"] = "abc" });
            var r = await s.Http.PostAsync("Services/WSUtil.asmx/GetMD5Sum", form);
            // The expected text is the standard MD5 digest of "abc".
            Assert.Contains("900150983cd24fb0d6963f7d28e17f72", await r.Content.ReadAsStringAsync());
        }
    }
}
