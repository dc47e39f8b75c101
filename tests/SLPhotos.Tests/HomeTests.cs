/*
 * Drives the home slideshow through a BrowserHost opened by the shared AppFixture: each test
 * starts the app at a route, waits for text in the rendered view, sends commands such as click,
 * date and go, and asserts on the text that comes back. See and Step wrap BrowserHost.WaitFor so
 * that checks run only once the page shows what is expected, and the navigation tests reuse See.
 */
using System;
using Browser;
using Xunit;

namespace SLPhotos.Tests
{
    [Collection("App")]
    public class HomeTests
    {
        readonly AppFixture f;
        public HomeTests(AppFixture f) { this.f = f; }

        /// <summary>
        /// Waits until the view contains every given text and returns that view; with no texts the
        /// condition holds at once.
        /// </summary>
        internal static string See(BrowserHost b, params string[] texts) { return b.WaitFor(v => Array.TrueForAll(texts, v.Contains)); }

        // Clicks until the count shows: a click during a transition is dropped, as on the page.
        static string Step(BrowserHost b, string button, string count)
        {
            // The check comes before the click, so no further click is sent once the count is on
            // screen.
            return b.WaitFor(v => { if (v.Contains(count)) return true; b.Run("click " + button); return false; });
        }

        [Fact]
        public void HomeShowsTheNewestInterestingPhotosAsASlideshow()
        {
            using (var b = f.App(""))
            {
                // The show starts at the first of five photos; the wait for "(2 of 5)" below
                // relies on it moving on by itself.
                var view = See(b, "(1 of 5)");
                Assert.Contains("address: http://www.photo-viewer.example/#/home", view);
                Assert.Contains("txtPhotoTitle: Morning mist by", view);
                Assert.Contains("lnkPhotoUser: lakeside -> /photos/10002@N01/sets", view);
                Assert.Contains("imgPhotoBuddy: http://farm1.static.flickr.com/1002/buddyicons/10002@N01.jpg", view);
                Assert.Contains("lnkPhotoUser: birdwatch", See(b, "(2 of 5)"));
                // Pauses the show; while paused the button shows the play icon and the arrows step
                // one photo at a time.
                b.Run("click btnPlayPause");
                Assert.Contains("Images/play.png", Step(b, ">", "(3 of 5)"));
                Assert.Contains("Heron at the reeds by", Step(b, "<", "(2 of 5)"));
                // Resuming brings back the pause icon and the show moves on from photo 2 to photo
                // 3.
                b.Run("click btnPlayPause");
                See(b, "Images/pause.png", "(3 of 5)");
            }
        }

        [Fact]
        public void PickingAnEarlierDateLoadsThatDay()
        {
            using (var b = f.App("/home"))
            {
                See(b, "(1 of 5)");
                b.Run("date dtePicker 2026-12-12");
                // That day has four photos, and its date is shown in the current culture's short
                // date format.
                Assert.Contains("txtPhotoTitle: Northern lights by", See(b, "(1 of 4)", "txtDate: " + new DateTime(2026, 12, 12).ToShortDateString()));
                b.Run("date dtePicker " + DateTime.Today.ToString("yyyy-MM-dd"));
                Assert.Contains("Morning mist by", See(b, "(1 of 5)", "txtDate: Today"));
                // A date after today is refused: Run is expected to throw.
                Assert.Throws<InvalidOperationException>(() => b.Run("date dtePicker " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd")));
            }
        }

        [Fact]
        public void HomeOpensTheExtAddressInTheBrowser()
        {
            using (var b = f.App("/home?ext=http://www.flickr.com/photos/streetfan"))
            {
                var seen = "";
                // Every view seen while waiting is appended, because the line about the opened
                // page may come in an earlier view than the one holding the count.
                b.WaitFor(v => (seen += v).Contains("(1 of 5)"));
                Assert.Contains("page opened: http://www.flickr.com/photos/streetfan\n", seen);
            }
        }

        [Theory]
        [InlineData("https://www.flickr.com/x", true)]
        [InlineData("/photos/streetfan/sets", true)]
        [InlineData("javascript:alert(1)", false)]
        public void ExtFollowsOnlyHttpHttpsAndRelativeAddresses(string ext, bool followed)
        {
            using (var b = f.App("/home"))
            {
                // Joins both outputs so the address line and any "page opened" line are searched
                // together; the javascript: address stays in the address but is not opened.
                var seen = b.Run("go /home?ext=" + ext) + b.Run("show");
                Assert.Contains("#/home?ext=" + ext + "\n", seen);
                Assert.Equal(followed, seen.Contains("page opened: " + ext + "\n"));
            }
        }

        [Fact]
        public void AboutBoxLogoAboutAndFullScreen()
        {
            using (var b = f.App("/home"))
            {
                See(b, "(1 of 5)");
                b.Run("click ?");
                See(b, "Send comments");
                Assert.Contains("script call: MailTo(\"feedback@photoviewer.example\", \"Comments for ", b.Run("click Send comments"));
                b.Run("click Close");
                Assert.DoesNotContain("Send comments", b.WaitFor(v => !v.Contains("Send comments")));
                // The logo toggles a caption: one click shows it, the next hides it.
                b.Run("click SLPhotos");
                See(b, "SLPhotos: Flickr photos in Silverlight");
                b.Run("click SLPhotos");
                Assert.DoesNotContain("Flickr photos in", b.WaitFor(v => !v.Contains("Flickr photos in")));
                b.Run("click [ ]");
                See(b, "full screen");
                b.Run("click btnFullscreen");
                Assert.DoesNotContain("full screen", b.Run("show"));
            }
        }
    }
}
