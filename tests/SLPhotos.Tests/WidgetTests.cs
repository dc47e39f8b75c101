/*
 * Tests the widget end to end: each test opens it through the shared fixture with initParams,
 * waits on what the page shows, may click the photo, and checks the addresses the Flickr
 * replacement received. Open stores the request count first, so Log returns only requests made
 * since that opening. Tests run one at a time, so no other test adds to that log meanwhile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Browser;
using Xunit;

namespace SLPhotos.Tests
{
    [Collection("App")]
    public class WidgetTests
    {
        readonly AppFixture f;
        public WidgetTests(AppFixture f) { this.f = f; }

        const string Site = "new window: http://www.photo-viewer.example/#/photos/";

        int n;

        // The widget opened with initParams; Log() lists the addresses Flickr has received since.
        BrowserHost Open(string initParams)
        {
            // Taken before the widget opens, so requests made while it loads are counted in Log.
            n = f.Flickr.Requests.Count;
            return f.Widget(initParams);
        }

        List<string> Log() { return f.Flickr.Requests.Skip(n).ToList(); }

        [Fact]
        public void RecentModeShowsTheMembersNewestPhotosInTurn()
        {
            using (var b = Open("uid=10001@N01,mode=recent,sec=2"))
            {
                Assert.Contains("Image imgPhoto: http://farm2.static.flickr.com/1004/60130_4e56581a3b.jpg", b.WaitFor(v => v.Contains("/60130_")));
                Assert.Contains("/60129_", b.WaitFor(v => v.Contains("/60129_")));
                // No count is given here, so per_page comes out as 100.
                Assert.Contains(Log(), u => u.Contains("flickr.photos.search") && u.EndsWith("&user_id=10001@N01&per_page=100"));
            }
        }

        [Fact]
        public void AClickOpensTheMembersPhotostreamInANewWindow()
        {
            using (var b = Open("uid=10001@N01,mode=recent"))
            {
                b.WaitFor(v => v.Contains("/60130_"));
                // In recent mode the click opens the member's photostream, an address ending in
                // the uid.
                Assert.Contains(Site + "10001@N01\n", b.Run("click thePhoto"));
            }
        }

        [Fact]
        public void WithoutAMemberNothingLoads()
        {
            using (var b = Open("mode=recent,sec=2"))
            {
                // The click comes after the widget has loaded; its fallback address shows no request was made.
                Assert.Contains(Site + "/sets\n", b.Run("click thePhoto"));
                Assert.DoesNotContain("Image", b.Run("show"));
                // Every photo list request carries per_page, so its absence shows no list was
                // asked for.
                Assert.DoesNotContain(Log(), u => u.Contains("per_page="));
            }
        }

        /// <summary>
        /// mode=SET matches set regardless of case; a set mode with no sid falls back to the
        /// interestingness search and links to the member's page.
        /// </summary>
        [Theory]
        [InlineData("10002@N01,mode=interest", "flickr.photos.search&api_key=", "&sort=interestingness-desc", "/20003_", "10002@N01/interest")]
        [InlineData("10002@N01,mode=fav", "flickr.favorites.getPublicList", "&user_id=10002@N01", "/30001_", "10002@N01/favorites")]
        [InlineData("10001@N01,mode=SET,sid=73002", "flickr.photosets.getPhotos", "&photoset_id=73002", "/60001_", "10001@N01/sets")]
        [InlineData("10001@N01,mode=set", "flickr.photos.search&api_key=", "&sort=interestingness-desc", "/60027_", "10001@N01")]
        public void EachModeAsksForItsPhotosAndLinksToItsPage(string init, string method, string param, string first, string page)
        {
            using (var b = Open("uid=" + init))
            {
                Assert.Contains(first, b.WaitFor(v => v.Contains(first)));
                Assert.Contains(Log(), u => u.Contains(method) && u.Contains(param));
                Assert.Contains(Site + page + "\n", b.Run("click thePhoto"));
            }
        }

        // count is kept in 1..500 (per_page); sec below 2 becomes 2: image requests come in bursts, one a slide, 2 s
        // apart. Flip and fade load a photo behind, then in front (a slide of one photo: it twice, and it as the next),
        // other effects show it at once (it, and the next preloaded).
        [Theory]
        [InlineData("count=0,sec=0,eff=flip", 1, 3)]
        [InlineData("count=x,sec=x,eff=FADE", 1, 3)]
        [InlineData("count=900,sec=1,eff=none", 500, 2)]
        public void InitParamsAreKeptInBounds(string init, int perPage, int imagesASlide)
        {
            using (var b = Open("uid=10001@N01,mode=recent," + init))
            {
                var at = new List<DateTime>();
                // Polls every 20 ms for up to 20 s and stamps a time for each new image request
                // after the first photo list request, until 2k+1 are stamped. Stamps are poll
                // times, so they trail the requests by up to 20 ms.
                for (var end = DateTime.Now.AddSeconds(20); at.Count <= 2 * imagesASlide && DateTime.Now < end; Thread.Sleep(20))
                    for (int c = Log().SkipWhile(u => !u.Contains("per_page=")).Count(u => u.Contains(".static.flickr.com/")); at.Count < c;) at.Add(DateTime.Now);
                int k = imagesASlide;
                // k=3 (flip): at[3] to at[5] form the second burst and lie within 1 s; at[6] opens
                // the third, at least 1.2 s later, so sec=0 did not stay 0.
                Assert.InRange((at[2 * k - 1] - at[k]).TotalSeconds, 0, 1);
                Assert.InRange((at[2 * k] - at[2 * k - 1]).TotalSeconds, 1.2, 10);
                // count=0 and count=x both give 1; 900 gives 500.
                Assert.Contains(Log(), u => u.EndsWith("&per_page=" + perPage));
            }
        }
    }
}
