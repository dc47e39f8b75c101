/*
 * Checks routing from the search panel and from addresses: member searches open the member's
 * albums, photo searches open a search route with the term escaped, and unknown routes fall back
 * to home while the cookie Cookie_LastUri follows the last route. See comes from HomeTests through
 * the static using.
 */
using System.Text.RegularExpressions;
using Xunit;
using static SLPhotos.Tests.HomeTests;

namespace SLPhotos.Tests
{
    [Collection("App")]
    public class NavigationTests
    {
        readonly AppFixture f;
        public NavigationTests(AppFixture f) { this.f = f; }

        [Fact]
        public void SearchPanelFindsMembersAndPhotosOnEachPage()
        {
            using (var b = f.App("/home"))
            {
                See(b, "(1 of 5)");
                // Search toggles the panel: the first click shows the term box, the second hides
                // it.
                b.Run("click Search");
                See(b, "txtSearchTerm");
                b.Run("click Search");
                b.WaitFor(v => !v.Contains("txtSearchTerm"));
                b.Run("click Search");
                b.Run("select searchType Users");
                var seen = "";
                // The empty term, an unknown name and a differently cased name are entered in
                // turn, and every output is kept for the checks below.
                foreach (var name in new[] { "", "nobody", "Birdwatch" })
                    seen += b.Run("type txtSearchTerm " + name) + b.Run("key txtSearchTerm Enter");
                b.WaitFor(v => (seen += v).Contains("txtSetCount: 1 set"));
                Assert.Contains("#/photos/10003@N01/sets\n", seen);
                // Only "nobody" gives a message box, so the empty term shows none and "Birdwatch"
                // still finds member 10003@N01.
                Assert.Single(Regex.Matches(seen, "message box: (.*)"), m => m.Groups[1].Value == "User not found");
                b.Run("click btnSearch");
                b.Run("type txtSearchTerm heron");
                b.Run("key txtSearchTerm Enter");
                Assert.Contains("#/search/heron\n", See(b, "txtAlbumName: Search: heron ("));
                b.Run("click btnSearch");
                b.Run("select searchType Users");
                b.Run("type txtSearchTerm streetfan");
                b.Run("key txtSearchTerm Enter");
                Assert.Contains("#/photos/10001@N01/sets\n", See(b, "txtSetCount: 65 sets"));
                // This page's panel was closed by its own photo search, so one click opens it again.
                b.Run("click btnSearch");
                Assert.Contains("txtSearchTerm", See(b, "txtSearchTerm"));
                b.Run("type txtSearchTerm night & stars");
                b.Run("key txtSearchTerm Enter");
                // The term goes into the route escaped: each space becomes %20 and the ampersand
                // %26.
                Assert.Contains("#/search/night%20%26%20stars\n", See(b, "txtAlbumName: Search: night & stars (1)"));
            }
        }

        [Fact]
        public void AnUnknownRouteGoesHomeAndTheLastPageIsKeptInACookie()
        {
            using (var b = f.App("/no/such/page"))
            {
                // An unknown route is replaced by #/home, and the cookie then holds /home.
                Assert.Contains("#/home\n", See(b, "(1 of 5)"));
                Assert.Contains("Cookie_LastUri=/home", b.Cookies);
                b.Run("go /search/heron");
                See(b, "Search: heron (");
                Assert.Contains("Cookie_LastUri=/search/heron", b.Cookies);
                b.Run("go /nowhere");
                See(b, "#/home\n");
                Assert.Contains("Cookie_LastUri=/home", b.Cookies);
            }
        }
    }
}
