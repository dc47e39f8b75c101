using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using SLPhotos.Controls.Flickr;
using Xunit;

namespace SLPhotos.Tests
{
    public class FlickrClientTests
    {
        static string Md5(string s)
        {
            return Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
        }

        static string Param(string url, string name)
        {
            return url.Split('?')[1].Split('&').Select(p => p.Split('=')).Where(p => p[0] == name).Select(p => p[1]).FirstOrDefault();
        }

        [Theory]
        [InlineData("12345678901234567890123456789012345678901234567890123456789012345678901234567890", "57edf4a22be3c955ac49da2e2107b67a")]
        [InlineData("héllo wörld ♥", null)]
        public void Md5GivesTheDigestOfTheUtf8Bytes(string value, string digest)
        {
            var md5 = new SLPhotos.Controls.Util.MD5 { Value = value };
            Assert.Equal(digest ?? Md5(value), md5.FingerPrint.ToLower());
        }

        [Fact]
        public void GetMethodIsUnsignedWithoutATokenAndSignedWithOne()
        {
            var util = new FlickrUtility();
            try
            {
                FlickrHelper.TOKEN = "";
                Assert.Equal("http://api.flickr.com/services/rest/?method=flickr.people.getInfo&api_key=" + FlickrHelper.APIKEY + "&user_id=10001@N01",
                    util.GetMethod("flickr.people.getInfo", "user_id=10001@N01"));

                FlickrHelper.TOKEN = "72157-tok";
                FlickrHelper.SECRET = "s3cret";
                string url = util.GetMethod("flickr.contacts.getList", "page=2");
                Assert.Equal("72157-tok", Param(url, "auth_token"));
                Assert.Equal(Md5("s3cretapi_key" + FlickrHelper.APIKEY + "auth_token72157-tokmethodflickr.contacts.getListpage2"), Param(url, "api_sig"));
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
                Assert.Equal(Md5("s3cretapi_key" + FlickrHelper.APIKEY + "methodflickr.auth.getFrob"), Param(util.GetFrobMethod(), "api_sig"));
                string auth = util.GetRedirectAuthUrl();
                Assert.StartsWith("http://api.flickr.com/services/auth/?", auth);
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
            Assert.Equal("", FlickrResponse.GetVal(ok.ResponseElement.Element("user").Element("realname")));
            Assert.Equal(0, FlickrResponse.GetIntVal(ok.ResponseElement.Element("user").Attribute("ispro")));

            var fail = new FlickrResponse("<rsp stat=\"fail\"><err code=\"1\" msg=\"User not found\" /></rsp>");
            Assert.False(fail.IsOK);
            Assert.Equal("User not found", fail.ErrorMessage);

            Assert.False(new FlickrResponse("\x89PNG not xml").IsOK);
        }
    }
}
