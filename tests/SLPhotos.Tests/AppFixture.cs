using System;
using System.Net;
using System.Net.Http;
using Browser;
using FlickrReplacement;
using Xunit;

namespace SLPhotos.Tests
{
    // One Flickr replacement for the app tests, reached as the apps reach Flickr: through the proxy setting.
    public sealed class AppFixture : IDisposable
    {
        public readonly FlickrServer Flickr = FlickrServer.Start();

        public AppFixture()
        {
            var proxy = new WebProxy(Flickr.ProxyUrl);
            HttpClient.DefaultProxy = proxy;
            WebRequest.DefaultWebProxy = proxy;
        }

        // SLPhotos opened at a #fragment of its page, with the page's cookies if given.
        public BrowserHost App(string fragment, string cookies = "")
        {
            return new BrowserHost("SLPhotos", "http://www.photo-viewer.example/#" + fragment, "", cookies);
        }

        // The widget opened with its initParams.
        public BrowserHost Widget(string initParams)
        {
            return new BrowserHost("SLPhotos.Recent", "http://www.photo-viewer.example/widget.html", initParams);
        }

        public void Dispose() { Flickr.Dispose(); }
    }

    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture> { }
}
