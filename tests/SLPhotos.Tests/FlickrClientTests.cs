/*
 * Tests the Flickr client classes directly. It checks the MD5 helper against .NET's MD5 and the
 * request addresses FlickrUtility builds with and without a token. It checks how FlickrResponse
 * reads replies, and how FlickrPerson and FlickrUtility page their results through the fixture's
 * Flickr replacement. Static FlickrHelper values are set inside try blocks and cleared in finally,
 * so every test starts from empty ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using SLPhotos.Controls.Flickr;
using Xunit;

namespace SLPhotos.Tests
{
    // In the App collection: its Flickr replacement answers the paging test, and FlickrHelper's token is set by one test at a time.
    [Collection("App")]
    public class FlickrClientTests
    {
        /// <summary>
        /// The fixture is taken but not kept. Requests reach its Flickr replacement through the
        /// proxy it sets.
        /// </summary>
        public FlickrClientTests(AppFixture f) { }

        static string Md5(string s)
        {
            // Gives the 32-character lowercase hex MD5 of the string's UTF-8 bytes, as the
            // expected value for the tests.
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
        }

        static string Param(string url, string name)
        {
            // Takes the query after the first '?' and returns the first value whose name matches,
            // or null when none does. Values stay escaped as they appear in the address.
            return url.Split('?')[1].Split('&').Select(p => p.Split('=')).Where(p => p[0] == name).Select(p => p[1]).FirstOrDefault();
        }

        /// <summary>
        /// The ASCII case has a fixed digest. The non-ASCII case gets its expected value from
        /// .NET's MD5, so multi-byte UTF-8 characters are covered.
        /// </summary>
        [Theory]
        [InlineData("12345678901234567890123456789012345678901234567890123456789012345678901234567890", "57edf4a22be3c955ac49da2e2107b67a")]
        [InlineData("héllo wörld ♥", null)]
        public void Md5GivesTheDigestOfTheUtf8Bytes(string value, string digest)
        {
            var md5 = new SLPhotos.Controls.Util.MD5 { Value = value };
            // FingerPrint is lowered before comparing, so its letter case is not tested.
            Assert.Equal(digest ?? Md5(value), md5.FingerPrint.ToLower());
        }

        [Fact]
        public void GetMethodIsUnsignedWithoutATokenAndSignedWithOne()
        {
            var util = new FlickrUtility();
            try
            {
                FlickrHelper.TOKEN = "";
                // With an empty token the address has no auth_token and no api_sig, and it keeps
                // the parameters in the order given.
                Assert.Equal("http://api.flickr.com/services/rest/?method=flickr.people.getInfo&api_key=" + FlickrHelper.APIKEY + "&user_id=10001@N01",
                    util.GetMethod("flickr.people.getInfo", "user_id=10001@N01"));

                FlickrHelper.TOKEN = "72157-tok";
                FlickrHelper.SECRET = "s3cret";
                string url = util.GetMethod("flickr.contacts.getList", "page=2");
                Assert.Equal("72157-tok", Param(url, "auth_token"));
                // The signature is the MD5 of the secret followed by each name and value, sorted
                // by name: api_key, auth_token, method, page.
                Assert.Equal(Md5("s3cretapi_key" + FlickrHelper.APIKEY + "auth_token72157-tokmethodflickr.contacts.getListpage2"), Param(url, "api_sig"));
                url = util.GetMethod("flickr.photos.search", "text=" + Uri.EscapeDataString("night & stars"));
                // The parameter is sent escaped, but it is signed unescaped, as "textnight &
                // stars".
                Assert.Equal(Md5("s3cretapi_key" + FlickrHelper.APIKEY + "auth_token72157-tokmethodflickr.photos.searchtextnight & stars"), Param(url, "api_sig"));
            }
            finally
            {
                FlickrHelper.TOKEN = "";
                FlickrHelper.SECRET = "";
            }
        }

        [Fact]
        public void FrobAndSignInAddressesAreSignedOverTheirSortedParameters()
        {
            var util = new FlickrUtility();
            try
            {
                FlickrHelper.SECRET = "s3cret";
                FlickrHelper.FROB = "frob-1";
                // The frob request signs only api_key and method.
                Assert.Equal(Md5("s3cretapi_key" + FlickrHelper.APIKEY + "methodflickr.auth.getFrob"), Param(util.GetFrobMethod(), "api_sig"));
                string auth = util.GetRedirectAuthUrl();
                Assert.StartsWith("http://api.flickr.com/services/auth/?", auth);
                // The sign-in address signs api_key, frob and perms=read, in that sorted order.
                Assert.Equal(Md5("s3cretapi_key" + FlickrHelper.APIKEY + "frobfrob-1permsread"), Param(auth, "api_sig"));
            }
            finally
            {
                FlickrHelper.SECRET = "";
                FlickrHelper.FROB = "";
            }
        }

        [Fact]
        public void FlickrResponseReadsOkAndFailRepliesAndMissingValues()
        {
            var ok = new FlickrResponse("<rsp stat=\"ok\"><user nsid=\"10001@N01\"><username>streetfan</username></user></rsp>");
            Assert.True(ok.IsOK);
            Assert.Equal("10001@N01", FlickrResponse.GetVal(ok.ResponseElement.Element("user").Attribute("nsid")));
            // GetVal gives "" for a missing element, and GetIntVal gives 0 for a missing
            // attribute.
            Assert.Equal("", FlickrResponse.GetVal(ok.ResponseElement.Element("user").Element("realname")));
            Assert.Equal(0, FlickrResponse.GetIntVal(ok.ResponseElement.Element("user").Attribute("ispro")));

            var fail = new FlickrResponse("<rsp stat=\"fail\"><err code=\"1\" msg=\"User not found\" /></rsp>");
            Assert.False(fail.IsOK);
            Assert.Equal("User not found", fail.ErrorMessage);

            // A reply that is not XML gives IsOK false, and the constructor does not throw.
            Assert.False(new FlickrResponse("\x89PNG not xml").IsOK);
        }

        /// <summary>
        /// Turns a callback-style call into a wait of at most 10 seconds. A second callback on the
        /// same call would throw, since SetResult may run only once.
        /// </summary>
        static FlickrResponse Answer(Action<Action<FlickrResponse>> call)
        {
            var answer = new TaskCompletionSource<FlickrResponse>();
            call(answer.SetResult);
            Assert.True(answer.Task.Wait(10000), "no answer");
            return answer.Task.Result;
        }

        static string Ids(List<FlickrPhoto> list) { return string.Join(" ", list.Select(p => p.ID)); }

        [Fact]
        public void PagesAreCachedByWhatWasAskedAndFailuresReachTheCaller()
        {
            var person = new FlickrPerson { UserID = "10003@N01" };
            // The two searches differ only in their bool argument. After both, PhotoList holds the
            // three photos in the order asserted below.
            Answer(c => person.SearchPhotoListByPage(1, 90, false, c));
            Answer(c => person.SearchPhotoListByPage(1, 90, true, c));
            Assert.Equal("30003 30001 30002", Ids(person.PhotoList));
            // Favorites replaces PhotoList. Asking for the first search again afterwards must give
            // a Photos count of 3.
            Answer(c => person.GetFavoritesByPage(1, 90, c));
            Assert.Equal("20003", Ids(person.PhotoList));
            Answer(c => person.SearchPhotoListByPage(1, 90, false, c));
            Assert.Equal(3, person.Photos);

            // The same page asked twice before the first answer: both answers come.
            var first = new TaskCompletionSource<FlickrResponse>();
            // Page 2 of size 1 is asked for twice before the first answer arrives. Both callbacks
            // must still be called.
            person.SearchPhotoListByPage(2, 1, false, first.SetResult);
            Answer(c => person.SearchPhotoListByPage(2, 1, false, c));
            Assert.True(first.Task.Wait(10000));

            var nobody = new FlickrPerson { UserID = "nobody" };
            // A failed reply reaches the caller with Flickr's message, both for searches and for
            // favorites.
            Assert.Equal("User not found", Answer(c => nobody.SearchPhotoListByPage(1, 90, false, c)).ErrorMessage);
            Assert.Equal("User not found", Answer(c => nobody.GetFavoritesByPage(1, 90, c)).ErrorMessage);

            var util = new FlickrUtility();
            Answer(c => util.QueryPhotoListByPage("night", 1, 90, true, c));
            Assert.Equal("40001 40003 40002 20002", Ids(util.PhotoList));
            // "night" matches four photos, and "night & stars" matches only 40002.
            Answer(c => util.QueryPhotoListByPage("night & stars", 1, 90, true, c));
            Assert.Equal("40002", Ids(util.PhotoList));
            try
            {
                FlickrHelper.TOKEN = "72157-unknown";
                // An unknown token makes the reply fail with Flickr's "Invalid auth token".
                Assert.Equal("Invalid auth token", Answer(c => util.QueryPhotoListByPage("moon", 1, 90, true, c)).ErrorMessage);
            }
            finally
            {
                FlickrHelper.TOKEN = "";
            }
        }
    }
}
