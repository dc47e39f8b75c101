/*
 * Covers signing in through Flickr's authorization page, the token cookie that keeps a member
 * signed in across starts, logout, the return route kept in Cookie_LastUri, the contacts panel and
 * the authorization window. SignIn walks the login round trip and returns the signed-in home view;
 * Cookies signs in once and hands the resulting cookies to tests that start already signed in.
 */
using System.Text.RegularExpressions;
using Browser;
using Xunit;

namespace SLPhotos.Tests
{
    [Collection("App")]
    public class SignInTests
    {
        readonly AppFixture f;
        public SignInTests(AppFixture f) { this.f = f; }

        /// <summary>
        /// Static because xUnit builds a new instance of the class for each test; null until
        /// Cookies first signs in.
        /// </summary>
        static string signedIn;

        // Signs in from Home through Flickr's page; answers what the app shows back at /home.
        static string SignIn(BrowserHost b)
        {
            b.WaitFor(v => v.Contains("txtLogin: Login"));
            string sent = b.Run("click txtLogin");
            // The click's output reports Flickr's auth page being opened and the app being
            // reopened at the #/auth route with a frob.
            Assert.Contains("page opened: http://api.flickr.com/services/auth/?", sent);
            Assert.Contains("app reopened at http://www.photo-viewer.example/#/auth?frob=", sent);
            return b.WaitFor(v => v.Contains("txtUsername: lakeside"));
        }

        // The cookies of a member who signed in once, for starts that are already signed in.
        string Cookies()
        {
            // Signs in with a browser of its own and keeps its cookies, so later calls skip the
            // round trip.
            if (signedIn == null) using (var b = f.App("/home")) { SignIn(b); signedIn = b.Cookies; }
            return signedIn;
        }

        [Fact]
        public void LoginComesBackFromFlickrSignedIn()
        {
            using (var b = f.App("/home"))
            {
                var view = SignIn(b);
                Assert.Contains("address: http://www.photo-viewer.example/#/home", view);
                Assert.DoesNotContain("txtLogin", view);
            }
        }

        [Fact]
        public void TheTokenCookieSignsInTheNextStartUntilLogout()
        {
            using (var b = f.App("/home"))
            {
                SignIn(b);
                // The token cookie holds digits, a dash and word characters.
                Assert.Matches(@"Cookie_Token=\d+-\w+", b.Cookies);
                // A second start given those cookies comes up signed in without any click.
                using (var next = f.App("/home", b.Cookies))
                {
                    next.WaitFor(v => v.Contains("txtUsername: lakeside"));
                    next.Run("click Contacts");
                    Assert.Contains("txtContactCount: 3 Contacts", next.WaitFor(v => v.Contains("3 Contacts")));
                    string sent = next.Run("click Switch");
                    // Switch goes through Flickr's "fresh" auth page and returns to #/auth again.
                    Assert.Contains("page opened: http://api.flickr.com/services/auth/fresh/?", sent);
                    Assert.Contains("app reopened at http://www.photo-viewer.example/#/auth?frob=", sent);
                    next.WaitFor(v => v.Contains("txtUsername: lakeside"));
                    next.Run("click Logout");
                    Assert.Contains("txtLogin: Login", next.WaitFor(v => v.Contains("txtLogin")));
                    // Logout empties the token; the appended ";" lets the match hold whether or
                    // not that cookie ends the string.
                    Assert.Contains("Cookie_Token=;", next.Cookies + ";");
                    using (var after = f.App("/home", next.Cookies))
                        Assert.DoesNotContain("txtUsername", after.WaitFor(v => v.Contains("txtLogin: Login")));
                    // Back at Flickr's return address: signed in again, and the contacts loaded again are listed once.
                    next.Run("go /auth?frob=" + Regex.Match(sent, @"frob=([\w-]+)").Groups[1].Value);
                    next.WaitFor(v => v.Contains("txtUsername: lakeside"));
                    next.Run("click Contacts");
                    Assert.Single(Regex.Matches(next.WaitFor(v => v.Contains("TextBlock: nightowl")), "TextBlock: nightowl"));
                }
            }
        }

        [Theory]
        [InlineData("/auth", null)]
        [InlineData("/auth?frob=123-notgranted", "message box: Authentication Error.  Please try to login again later.")]
        public void AuthReturnsToTheLastPageKeptInItsCookie(string auth, string message)
        {
            using (var b = f.App("/photos/birdwatch/sets"))
            {
                b.WaitFor(v => v.Contains("txtSetCount: 1 set"));
                // All output from the auth route onward is collected, to find any message box
                // shown on the way back.
                string all = b.Run("go " + auth);
                var view = b.WaitFor(v => (all += v).Contains("#/photos/birdwatch/sets") && all.Contains("Birds"));
                Assert.Contains("txtTitle: Birds", view);
                Assert.Equal(message != null, all.Contains("message box"));
                if (message != null) Assert.Contains(message, all);
                Assert.Contains("Cookie_LastUri=/photos/birdwatch/sets", b.Cookies);
                // No token starting with 7 was kept, so neither auth route signed in.
                Assert.DoesNotContain("Cookie_Token=7", b.Cookies);
            }
        }

        [Fact]
        public void ContactsListsTheMemberContactsAndOpensOne()
        {
            using (var b = f.App("/home", Cookies()))
            {
                b.WaitFor(v => v.Contains("txtUsername: lakeside"));
                b.Run("click Contacts");
                var view = b.WaitFor(v => v.Contains("3 Contacts") && v.Contains("nightowl"));
                Assert.Contains("TextBlock: birdwatch", view);
                Assert.Contains("TextBlock: Lisbon, Portugal", view);
                // Index 1 is birdwatch, the second contact; opening it shows that member's albums
                // and closes the panel.
                b.Run("select lstContacts 1");
                view = b.WaitFor(v => v.Contains("txtUserName: birdwatch"));
                Assert.Contains("#/photos/10003@N01/sets", view);
                Assert.DoesNotContain("txtContactCount", view);
            }
        }

        [Theory]
        [InlineData("BIRD", "birdwatch")]
        [InlineData("nia", "nightowl")]
        [InlineData("lisbon", "streetfan")]
        [InlineData(" ", "streetfan birdwatch nightowl")]
        public void ContactsFilterAsYouType(string key, string shown)
        {
            using (var b = f.App("/home", Cookies()))
            {
                b.WaitFor(v => v.Contains("txtUsername: lakeside"));
                b.Run("click Contacts");
                b.WaitFor(v => v.Contains("TextBlock: nightowl"));
                // The filter ignores case and matches more than the name: "lisbon" keeps
                // streetfan, whose name lacks it, and a single space keeps all three.
                b.Run("type txtFindKey " + key);
                var view = b.Run("show");
                foreach (var name in new[] { "streetfan", "birdwatch", "nightowl" })
                    Assert.Equal(shown.Contains(name), view.Contains("TextBlock: " + name));
                b.Run("click Close");
                Assert.DoesNotContain("txtFindKey", b.WaitFor(v => !v.Contains("txtFindKey")));
            }
        }

        [Fact]
        public void AuthWindowAuthorizesAtFlickrAndShowsTheToken()
        {
            using (var b = f.App("/photos/birdwatch/sets"))
            {
                b.WaitFor(v => v.Contains("txtSetCount: 1 set"));
                // Clicking Authorize opens Flickr's auth page with read permission and a frob, and
                // the wait lasts until a request is answered 200.
                Assert.Contains("window opened: Authorize", b.Run("click imgAuth"));
                string all = b.Run("click Authorize");
                b.WaitFor(v => (all += v).Contains("answered 200"));
                Assert.Contains("new window: http://api.flickr.com/services/auth/?api_key=&perms=read&frob=", all);
                b.Run("click btnToken");
                // The token is shown in brackets, in the same digits-dash-word form as the cookie.
                Assert.Matches(@"txtToken: \[\d+-\w+\]", b.WaitFor(v => v.Contains("txtToken: [7")));
                // OK closes the window with True and Cancel with False.
                Assert.Contains("window closed: Authorize (True)", b.Run("click OK"));
                b.Run("click imgAuth");
                Assert.Contains("window closed: Authorize (False)", b.Run("click Cancel"));
            }
        }
    }
}
