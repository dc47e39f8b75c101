/*
 * Checks the photo viewer's modes, paging and views through the rendered text: Thumbs counts
 * thumbnail image lines by their size letter, Big tells which photo is shown large, and Step sends
 * one command and waits for a given photo to become large. Most tests first wait for both the
 * strip and the large photo before sending any command.
 */
using System.Text.RegularExpressions;
using Browser;
using Xunit;

namespace SLPhotos.Tests
{
    [Collection("App")]
    public class PhotosTests
    {
        readonly AppFixture f;
        public PhotosTests(AppFixture f) { this.f = f; }

        // Thumbnails of that size letter (s: square in the strip, m: small in the grid).
        static int Thumbs(string v, string size = "s") { return Regex.Matches(v, @"imgPhoto: \S+_" + size + @"\.jpg").Count; }
        // The photo shown large.
        static bool Big(string v, string id) { return Regex.IsMatch(v, @"imgPhoto: \S+/" + id + @"_\w+_o\.jpg"); }

        /// <summary>
        /// Returns the first view in which the photo is large; if that photo is already large, the
        /// wait ends at once.
        /// </summary>
        static string Step(BrowserHost b, string command, string id)
        {
            b.Run(command);
            return b.WaitFor(v => Big(v, id));
        }

        [Fact]
        public void PhotostreamShowsItsCountAndPagesOf90()
        {
            using (var b = f.App("/photos/streetfan"))
            {
                // The stream holds 130 photos, newest id 60130 first, and a page takes 90 of them.
                var v = b.WaitFor(x => Thumbs(x) == 90 && Big(x, "60130"));
                Assert.Contains("txtAlbumName: Photostream (130)", v);
                Assert.Contains("btnPageNext: [>]", v);
                Assert.Contains("ToggleButton: [2]", v);
                b.Run("click btnPageNext");
                // The second page holds the remaining 130 - 90 = 40, starting at 60040, and shows
                // no next button since it is the last.
                v = b.WaitFor(x => Thumbs(x) == 40 && Big(x, "60040"));
                Assert.Contains("btnPagePrev: [<]", v);
                Assert.DoesNotContain("btnPageNext", v);
            }
        }

        [Fact]
        public void StepsAcrossPagesBothWays()
        {
            using (var b = f.App("/photos/streetfan"))
            {
                b.WaitFor(x => Thumbs(x) == 90 && Big(x, "60130"));
                b.Run("click 2");
                b.WaitFor(x => Thumbs(x) == 40 && Big(x, "60040"));
                // Left from the first photo of page 2 crosses back to page 1 and its last photo:
                // page 1 runs from 60130 down to 60041, which is 90 photos.
                b.Run("key thePhoto Left");
                Assert.True(Big(b.WaitFor(x => Thumbs(x) == 90 && Big(x, "60041")), "60041"));
                // Right from that last photo crosses forward again to 60040 on page 2.
                b.Run("key thePhoto Right");
                Assert.True(Big(b.WaitFor(x => Thumbs(x) == 40 && Big(x, "60040")), "60040"));
            }
        }

        [Theory]
        [InlineData("/photos/streetfan/sets/73001", "Street album 1 (130)", "icoAlbum", true)]
        [InlineData("/photos/birdwatch", "Photostream (3)", "icoPhotos", false)]
        [InlineData("/photos/10001@N01/interest", "Interesting (130)", "icoPhotoInt", false)]
        [InlineData("/photos/lakeside/favorites", "Favorites (4)", "icoPhotoFav", false)]
        [InlineData("/search/street", "Search: street (131)", "icoSearch", false)]
        public void EachModeHeadsItsPhotosWithTheirCount(string fragment, string header, string icon, bool album)
        {
            using (var b = f.App(fragment))
            {
                // The header is matched up to its newline, so "Photostream (3)" cannot pass on a
                // longer count such as "(30)".
                var v = b.WaitFor(x => x.Contains("txtAlbumName: " + header + "\n") && Thumbs(x) > 0);
                Assert.Contains("Images/" + icon + ".png", v);
                // Only the album route offers the button back to the album list.
                Assert.Equal(album, v.Contains("btnBackToAlbum: [Albums]"));
            }
        }

        [Fact]
        public void AnEmptyListSaysNoPhotosFound()
        {
            using (var b = f.App("/search/nosuchthing"))
            {
                b.WaitFor(x => x.Contains("message box: No photos found."));
                // The view is read again after the message to check that no thumbnails were
                // rendered.
                var v = b.Run("show");
                Assert.Contains("txtAlbumName: Search: nosuchthing (0)", v);
                Assert.Equal(0, Thumbs(v));
            }
        }

        [Fact]
        public void AnUnknownMemberShowsFlickrsMessage()
        {
            using (var b = f.App("/photos/nobody"))
                Assert.Contains("message box: User not found", b.WaitFor(x => x.Contains("message box")));
        }

        [Fact]
        public void AnAlbumOfAnotherMemberOpensItsOwnersAlbums()
        {
            // The album opens under its owner's id, 10003@N01, not under the member named in the
            // route.
            using (var b = f.App("/photos/streetfan/sets/72201"))
                Assert.Contains("txtSetCount: 1 set", b.WaitFor(x => x.Contains("#/photos/10003@N01/sets\n") && x.Contains("txtSetCount")));
        }

        [Fact]
        public void ViewsChangeByButtonsChoiceAndWheel()
        {
            using (var b = f.App("/photos/birdwatch"))
            {
                b.WaitFor(x => Thumbs(x) == 3 && Big(x, "30003"));
                Step(b, "key thePhoto Right", "30002");
                b.Run("click Thumbnails");
                // The grid shows small "m" thumbnails and no photo is large.
                var v = b.WaitFor(x => Thumbs(x, "m") == 3 && !Big(x, "30002"));
                Assert.Contains("txtTitle: Heron at the reeds", v);
                b.Run("slide iconSlider 300");
                // Sliding the size to 300 gives the three grid images addresses without a size
                // letter.
                Assert.Equal(3, Regex.Matches(b.Run("show"), @"imgPhoto: \S+/300\d\d_[0-9a-f]+\.jpg").Count);
                Step(b, "click imgPhoto", "30003");
                // With the pointer over the large photo, the close button shows and the view
                // buttons are hidden.
                b.Run("enter thePhotoBox");
                v = b.Run("show");
                Assert.Contains("btnClosePhotoBox: [X]", v);
                Assert.DoesNotContain("btnThumbView", v);
                b.Run("click X");
                b.WaitFor(x => x.Contains("btnThumbView") && !Big(x, "30003"));
                Step(b, "click Strip", "30003");
                // The wheel upward hides the view buttons and downward brings them back, with
                // 30003 large both times.
                b.Run("wheel thePhoto 120");
                Assert.True(Big(b.WaitFor(x => !x.Contains("btnThumbView")), "30003"));
                b.Run("wheel thePhoto -120");
                Assert.True(Big(b.WaitFor(x => x.Contains("btnThumbView")), "30003"));
            }
        }

        [Fact]
        public void TitleFlickrPageSlideshowAndBackToAlbums()
        {
            using (var b = f.App("/photos/birdwatch/sets/72201"))
            {
                b.WaitFor(x => Thumbs(x) == 3 && Big(x, "30002"));
                b.Run("key thePhoto I");
                var v = b.WaitFor(x => x.Contains("txtThePhotoTitle"));
                Assert.Contains("txtThePhotoTitle: Robin\nA robin on a fence post.", v);
                Assert.Contains("lnkPhotoUserName: birdwatch -> /photos/10003@N01/sets", v);
                Assert.Contains("new window: http://www.flickr.com/photos/10003@N01/30002", b.Run("click Flickr"));
                b.Run("enter thePhotoBox");
                // Space starts the slideshow, shown by the pause icon.
                b.Run("key thePhoto Space");
                Assert.Contains("iconPlayPause: /SLPhotos;Component/Images/pause.png", b.Run("show"));
                b.Run("slide sliderTimer 1");
                // The show goes from 30002 to 30001 and then wraps around to 30003.
                b.WaitFor(x => Big(x, "30001"), 3);
                Assert.Contains("txtThePhotoTitle: Geese in flight", b.WaitFor(x => Big(x, "30003"), 3));
                b.Run("key thePhoto Space");
                Assert.Contains("iconPlayPause: /SLPhotos;Component/Images/play.png", b.Run("show"));
                b.Run("click Albums");
                Assert.Contains("txtSetCount: 1 set", b.WaitFor(x => x.Contains("txtSetCount")));
            }
        }

        [Fact]
        public void AVideoPlaysPausesAndStopsWhenLeft()
        {
            using (var b = f.App("/photos/birdwatch"))
            {
                b.WaitFor(x => Thumbs(x) == 3 && Big(x, "30003"));
                Step(b, "key thePhoto Right", "30002");
                Step(b, "key thePhoto Right", "30001");
                // 30001 is a video: each release on its play box toggles between playing and
                // paused.
                b.Run("up thePhoto/boxPlay");
                b.WaitFor(x => x.Contains("videoSts: Playing >"));
                b.Run("up thePhoto/boxPlay");
                Assert.Contains("videoSts: Paused", b.Run("show"));
                b.Run("up thePhoto/boxPlay");
                b.WaitFor(x => x.Contains("videoSts: Playing >"));
                // Stepping away to 30002 removes the video status from the view.
                Assert.DoesNotContain("videoSts", Step(b, "key thePhoto Left", "30002"));
            }
        }
    }
}
