/*
 * Runs SLPhotos in a BrowserHost for each test, opened through the shared AppFixture at a page
 * fragment. Each test waits with WaitFor until the view text matches a predicate, then drives the
 * app with Run commands such as click, enter, go and wheel, and asserts on the text that WaitFor
 * or Run gives back. The expected counts, titles and member IDs are those served by the fixture's
 * Flickr replacement. The last test builds a Pager in this process and reads its visible children,
 * with no browser involved.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using SLPhotos.UC;
using Xunit;

namespace SLPhotos.Tests
{
    [Collection("App")]
    public class AlbumsTests
    {
        /// <summary>
        /// The address line in the view starts with this text. Tests append a path and "\n", so the
        /// match holds only when the fragment ends exactly there.
        /// </summary>
        const string Page = "address: http://www.photo-viewer.example/#";
        readonly AppFixture f;
        public AlbumsTests(AppFixture f) { this.f = f; }

        /// <summary>
        /// Counts literal, non-overlapping occurrences of text. Escape keeps characters such as ':'
        /// or '.' from acting as regex syntax, so "imgCover:" counts one per cover shown.
        /// </summary>
        static int Count(string view, string text) { return Regex.Matches(view, Regex.Escape(text)).Count; }

        [Fact]
        public void AlbumsPageShowsAMembersAlbumsSixtyAPage()
        {
            using (var b = f.App("/photos/streetfan/sets"))
            {
                // Album 60 is the last one on the first page. With 65 albums at 60 a page, page 1
                // holds 60 covers and page 2 holds 65 - 60 = 5.
                var view = b.WaitFor(v => v.Contains("Street album 60"));
                Assert.Contains("txtSetCount: 65 sets", view);
                Assert.Equal(60, Count(view, "imgCover:"));
                Assert.Contains("btnPageNext: [>]", view);
                // The first page shows no back button, and the last page (checked below) shows no
                // forward one.
                Assert.DoesNotContain("btnPagePrev", view);
                b.Run("click >");
                view = b.WaitFor(v => v.Contains("btnPagePrev: [<]"));
                Assert.Equal(5, Count(view, "imgCover:"));
                Assert.Contains("txtTitle: Street album 65", view);
                Assert.DoesNotContain("btnPageNext", view);
                b.Run("click Reload");
                // After Reload the view must again show 5 covers and the Reload button, and it
                // stays on page 2, with album 65 still in it.
                Assert.Contains("Street album 65", b.WaitFor(v => Count(v, "imgCover:") == 5 && v.Contains("btnReload")));
                b.Run("click imgCover");
                // The album opened is Street album 61, with 2 photos. The address then names the
                // member by NSID (10001@N01), not by the alias streetfan.
                Assert.Contains("txtAlbumName: Street album 61 (2)", b.WaitFor(v => v.Contains("Street album 61 (")));
                Assert.Contains(Page + "/photos/10001@N01/sets/73061\n", b.Run("show"));
            }
        }

        [Fact]
        public void ASecondMembersAlbumsShowEachCoverOnce()
        {
            using (var b = f.App("/photos/birdwatch/sets"))
            {
                b.WaitFor(v => v.Contains("txtTitle: Birds"));
                b.Run("go /photos/lakeside/sets");
                // This moves to a second member in the same host. Lake mornings must appear once
                // and only 2 covers may show, so no cover from the first member may remain.
                var view = b.WaitFor(v => v.Contains("txtTitle: Harbour"));
                Assert.Contains("txtSetCount: 2 sets", view);
                Assert.Equal(1, Count(view, "txtTitle: Lake mornings"));
                Assert.Equal(2, Count(view, "imgCover:"));
            }
        }

        /// <summary>
        /// Both an unknown alias and an unknown NSID end in Flickr's "User not found". Reload must
        /// still show no covers.
        /// </summary>
        [Theory]
        [InlineData("nobody")]
        [InlineData("99999@N01")]
        public void AnUnknownMemberShowsFlickrsMessageAndNoAlbums(string member)
        {
            using (var b = f.App("/photos/" + member + "/sets"))
            {
                var view = b.WaitFor(v => v.Contains("message box: User not found"));
                Assert.DoesNotContain("txtSetCount", view);
                b.Run("click Reload");
                Assert.DoesNotContain("imgCover", b.Run("show"));
            }
        }

        [Fact]
        public void MemberBoxOpensTheMembersPagesAndEmbedPanel()
        {
            using (var b = f.App("/photos/birdwatch/sets"))
            {
                b.WaitFor(v => v.Contains("txtSetCount: 1 set"));
                b.Run("enter person");
                Assert.Contains("txtLocation: Norfolk, England", b.WaitFor(v => v.Contains("txtLocation: Norfolk")));
                // Each tuple gives a link in the member box, the path it adds after the member's
                // NSID, and a text the opened page shows.
                foreach (var (link, path, shown) in new[] { ("Photostream", "", "Photostream (3)"), ("Interesting", "/interest", "Interesting (3)"),
                    ("Favorites", "/favorites", "Favorites (1)"), ("Albums", "/sets", "txtSetCount: 1 set") })
                {
                    // The box is entered again and its location awaited before every click, so
                    // each link is clicked from an open box.
                    b.Run("enter person");
                    b.WaitFor(v => v.Contains("txtLocation: Norfolk"));
                    b.Run("click " + link);
                    // The trailing "\n" makes the path exact. Photostream must leave the address
                    // at the bare member path, not one with a suffix.
                    Assert.Contains(shown, b.WaitFor(v => v.Contains(Page + "/photos/10003@N01" + path + "\n") && v.Contains(shown)));
                }
                b.Run("enter person");
                b.WaitFor(v => v.Contains("txtLocation: Norfolk"));
                b.Run("click lnkEmbed");
                // The embed code carries the member's NSID even though the page was opened by
                // alias.
                Assert.Contains("uid=10003@N01,", b.WaitFor(v => v.Contains("txtEmbedText")));
            }
        }

        /// <summary>
        /// The profile address uses the path alias when the member has one (birdwatch). For
        /// nightowl it falls back to the NSID 10004@N01.
        /// </summary>
        [Theory]
        [InlineData("birdwatch", "http://www.flickr.com/people/birdwatch/")]
        [InlineData("nightowl", "http://www.flickr.com/people/10004@N01/")]
        public void MemberBoxOpensTheProfileByPathAliasOrIdInANewWindow(string member, string profile)
        {
            using (var b = f.App("/photos/" + member + "/sets"))
            {
                b.WaitFor(v => v.Contains("txtSetCount"));
                b.Run("enter person");
                Assert.Contains("new window: " + profile + "\n", b.Run("click lnkProfile"));
            }
        }

        [Theory]
        [InlineData("10003@N01/sets/72201", "Birds (3)", "Garden and marsh birds, one on video.")]
        [InlineData("10002@N01/sets/72102", "Harbour (1)", null)]
        public void AlbumBoxShowsTheAlbumsDescriptionWhenItHasOne(string album, string header, string description)
        {
            using (var b = f.App("/photos/" + album))
            {
                b.WaitFor(v => v.Contains("txtAlbumName: " + header));
                // An album with no description gives no setInfo element to enter, so the command
                // is expected to throw and the test ends there.
                if (description == null) { Assert.ThrowsAny<Exception>(() => b.Run("enter setInfo")); return; }
                b.Run("enter setInfo");
                Assert.Contains("txtSetDesc: " + description, b.Run("show"));
                b.Run("leave setInfo");
                // Leaving the box must remove the description from the view.
                Assert.DoesNotContain("txtSetDesc", b.WaitFor(v => !v.Contains("txtSetDesc"), 5));
            }
        }

        [Fact]
        public void WheelScrollsTheAlbumAndPhotoAreas()
        {
            using (var b = f.App("/photos/streetfan/sets"))
            {
                // The album area starts at offset 0 with content 9000 high.
                Assert.Contains("scAlbums: offset 0 of 9000", b.WaitFor(v => v.Contains("Street album 60")));
                b.Run("wheel imgCover");
                b.Run("wheel scAlbums -120");
                // After a wheel over a cover and one -120 notch on scAlbums, the offset is 100.
                Assert.Contains("scAlbums: offset 100 of", b.Run("show"));
                for (int i = 0; i < 3; i++) b.Run("wheel scAlbums 120");
                // Three +120 notches from 100 bring the offset back to 0 and no lower.
                Assert.Contains("scAlbums: offset 0 of", b.Run("show"));
                b.Run("click imgCover");
                b.WaitFor(v => v.Contains("Street album 1 (130)"));
                b.Run("wheel scrollViewer");
                // The photo area of the opened album scrolls 50 for a wheel given with no delta.
                Assert.Contains("scrollViewer: offset 50 of", b.Run("show"));
            }
        }

        [Fact]
        public void WheelMovesTheContactsListOneContactANotchUpToItsEnds()
        {
            using (var b = f.App("/home"))
            {
                b.WaitFor(v => v.Contains("Login"));
                b.Run("click txtLogin");
                b.WaitFor(v => v.Contains("txtUsername: lakeside"));
                b.Run("click Contacts");
                Assert.Contains("first shown streetfan", b.WaitFor(v => v.Contains("3 Contacts")));
                // Each wheel notch is followed by reading the first contact shown. The list holds
                // streetfan, birdwatch and nightowl, so three -120 notches go to birdwatch, then
                // nightowl, then stay at nightowl. Three +120 notches go back to birdwatch, then
                // streetfan, then stay at streetfan.
                var shown = new[] { -120, -120, -120, 120, 120, 120 }.Select(d => { b.Run("wheel lstContacts " + d); return Regex.Match(b.Run("show"), "first shown (\\w+)").Groups[1].Value; }).ToArray();
                Assert.Equal(new[] { "birdwatch", "nightowl", "nightowl", "birdwatch", "streetfan", "streetfan" }, shown);
            }
        }

        // No data gives more than 7 pages, so the window is checked on the Pager itself, made in this process.
        [Theory]
        [InlineData(20, 1, "[1] 2 3 4 5 6 7 ...")]
        [InlineData(20, 4, "1 2 3 [4] 5 6 7 ...")]
        [InlineData(20, 10, "... 7 8 9 [10] 11 12 13 ...")]
        [InlineData(20, 17, "... 14 15 16 [17] 18 19 20")]
        [InlineData(5, 5, "1 2 3 4 [5]")]
        [InlineData(1, 1, "")]
        public void PagerShowsSevenPagesAroundTheCurrentOneWithMoreMarkers(int total, int page, string expected)
        {
            // Application.Current belongs to the whole process, so an App is created only when no
            // test has made one yet.
            if (Application.Current == null) new App();
            var pager = new Pager { TotalPages = total };
            pager.GeneratePager();
            pager.GotoPage(page);
            // Gathers the visible parts in order. Nested panels give their buttons' contents, with
            // the one that has an Effect (the current page) in brackets. TextBlocks give their
            // text, which is the "..." marker. For 20 pages at page 10 this gives "... 7 8 9 [10]
            // 11 12 13 ...", three pages either side.
            var parts = ((Panel)pager.Content).Children.Where(c => c.Visibility == Visibility.Visible).SelectMany(c => c is Panel p
                ? p.Children.Cast<ContentControl>().Select(t => t.Effect != null ? "[" + t.Content + "]" : "" + t.Content)
                : new[] { ((TextBlock)c).Text });
            // A hidden pager counts as empty text, which is the 1-page case.
            Assert.Equal(expected, pager.Content.Visibility == Visibility.Visible ? string.Join(" ", parts) : "");
            // Previous is open only past page 1, and Next only before the last page.
            Assert.Equal(page > 1, pager.CanGoPrevious);
            Assert.Equal(page < total, pager.CanGoNext);
        }
    }
}
