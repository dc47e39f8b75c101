/*
 * Builds Flickr REST and authentication URLs, sends them with WebClient, and hands each parsed
 * FlickrResponse to the caller's callback, or null when the download failed. Signed calls hash
 * FlickrHelper.SECRET followed by the sorted parameter names and values through one static _md5
 * that every instance shares. Login runs through shared static state: GetFlickrFrob stores
 * FlickrHelper.FROB, which GetRedirectAuthUrl and GetFlickrToken then read, and a token stored in
 * FlickrHelper.TOKEN makes GetMethod add auth_token and api_sig to later calls. Photo searches
 * fill PhotoList, Photos and Pages from a response and keep recent responses in a small page
 * cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using SLPhotos.Controls.Util;

namespace SLPhotos.Controls.Flickr
{
    public class FlickrUtility
    {
        /// <summary>
        /// Static, so all instances hash through this one object by setting Value and then reading
        /// FingerPrint.
        /// </summary>
        private static MD5 _md5 = new MD5();

        /// <summary>
        /// Upper bound on cached search pages; inserting an eleventh page evicts one entry.
        /// </summary>
        private int _cachePageSize = 10;
        /// <summary>
        /// Cached responses by search term, sort, page size and page; at most _cachePageSize
        /// entries are kept after each insert.
        /// </summary>
        private Dictionary<string, FlickrResponse> _cachePages = new Dictionary<string, FlickrResponse>();
        /// <summary>
        /// Backs PhotoList; each search clears and refills this same list, so callers holding the
        /// reference see the new page.
        /// </summary>
        private List<FlickrPhoto> _lst = new List<FlickrPhoto>();
        public List<FlickrPhoto> PhotoList
        {
            get
            {
                return this._lst;
            }
        }

        /// <summary>
        /// Total matches and page count, read from the "photos" element of the last page loaded,
        /// cached or fresh.
        /// </summary>
        public int Photos { get; set; }
        public int Pages { get; set; }

        public FlickrUtility()
        {
        }

        public void InvokeFlickrAPI(string url, Action<FlickrResponse> callback)
        {
            WebClient client = new WebClient();
            client.DownloadStringCompleted += (sender, e) =>
            {
                if (callback != null)
                {
                    // GetFlickrResponse yields null on a download error, so callbacks must check
                    // for null before reading IsOK.
                    callback(GetFlickrResponse(e));
                }
            };

            client.DownloadStringAsync(new Uri(url));
        }

        public void GetFlickrFrob(Action<FlickrResponse> callback)
        {
            this.InvokeFlickrAPI(this.GetFrobMethod(), fr =>
            {
                if (fr != null && fr.IsOK)
                {
                    // The frob goes into static FlickrHelper state because GetTokenMethod and
                    // GetRedirectAuthUrl read it from there, so this call must finish before
                    // either is used.
                    FlickrHelper.FROB = FlickrResponse.GetVal(fr.ResponseElement.Element("frob"));
                }

                if (callback != null)
                {
                    callback(fr);
                }
            });
        }

        public void GetFlickrToken(Action<FlickrResponse> callback)
        {
            this.InvokeFlickrAPI(this.GetTokenMethod(), fr =>
            {
                if (fr != null && fr.IsOK)
                {
                    // Once TOKEN is non-empty, GetMethod adds auth_token and api_sig to every call
                    // it builds.
                    FlickrHelper.TOKEN = FlickrResponse.GetVal(fr.ResponseElement.Element("auth").Element("token"));
                }

                if (callback != null)
                {
                    callback(fr);
                }
            });
        }

        public void CheckFlickrToken(Action<FlickrResponse> callback)
        {
            string method = "flickr.auth.checkToken";
            // Passing auth_token explicitly stops GetMethod from appending it a second time, but
            // the value is still signed.
            this.InvokeFlickrAPI(this.GetMethod(method, "auth_token=" + FlickrHelper.TOKEN), fr =>
            {
                if (fr != null && fr.IsOK)
                {
                    // The token in the reply replaces the stored one.
                    FlickrHelper.TOKEN = FlickrResponse.GetVal(fr.ResponseElement.Element("auth").Element("token"));
                }

                if (callback != null)
                {
                    callback(fr);
                }
            });
        }

        public void GetUserInfo(string uid, Action<FlickrResponse> callback)
        {
            string method = "flickr.people.getInfo";
            this.InvokeFlickrAPI(this.GetMethod(method, "user_id=" + uid), fr =>
            {
                if (callback != null)
                {
                    callback(fr);
                }
            });
        }

        public void FindByUsername(string username, Action<FlickrResponse> callback)
        {
            string method = "flickr.people.findByUsername";
            // Sent without api_sig or token, with the username escaped for the address.
            this.InvokeFlickrAPI(this.GetUnsignedMethod(method, "username=" + Uri.EscapeDataString(username)), fr =>
            {
                if (callback != null)
                {
                    callback(fr);
                }
            });
        }

        private void SetUserToken(XElement e)
        {
            FlickrHelper.TOKEN = FlickrResponse.GetVal(e.Element("token"));
        }

        public string GetMethod(string method, params string[] extParams)
        {
            List<string> keys = new List<string>();
            Dictionary<string, string> keyVals = new Dictionary<string, string>();
            string url = string.Format("http://api.flickr.com/services/rest/?method={0}&api_key={1}", method, FlickrHelper.APIKEY);
            keys.Add("method");
            keyVals.Add("method", method);
            keys.Add("api_key");
            keyVals.Add("api_key", FlickrHelper.APIKEY);
            // Names go into keys, and values into keyVals, so the signature can be built over the
            // sorted names after the URL is complete.
            if (extParams != null && extParams.Length > 0)
            {
                foreach (string param in extParams)
                {
                    url += "&" + param;
                    // Each parameter must be "name=value" with a unique name: a missing '=' throws
                    // on values[1], and a repeated name throws in keyVals.Add. An escaped value is
                    // signed as its plain text, as the service reads it.
                    string[] values = param.Split('=');
                    keys.Add(values[0]);
                    keyVals.Add(values[0], Uri.UnescapeDataString(values[1]));
                }
            }
            // Without a token the URL carries no api_sig at all.
            if (!string.IsNullOrEmpty(FlickrHelper.TOKEN))
            {
                if (!keys.Contains("auth_token"))
                {
                    url += "&auth_token=" + FlickrHelper.TOKEN;
                    keys.Add("auth_token");
                    keyVals.Add("auth_token", FlickrHelper.TOKEN);
                }
                // The signature covers the sorted pairs. For example, the pairs method=M,
                // api_key=K and auth_token=T hash SECRET + "api_key" + K + "auth_token" + T +
                // "method" + M.
                url += "&api_sig=" + GetMD5Sum(FlickrHelper.SECRET + GetOriginalSignString(keys, keyVals));
            }
            return url;
        }

        /// <summary>
        /// Appends parameters exactly as given, with no signature and no auth_token, even when a
        /// token is stored.
        /// </summary>
        public string GetUnsignedMethod(string method, params string[] extParams)
        {
            string url = string.Format("http://api.flickr.com/services/rest/?method={0}&api_key={1}", method, FlickrHelper.APIKEY);
            if (extParams != null && extParams.Length > 0)
            {
                foreach (string param in extParams)
                {
                    url += "&" + param;
                }
            }
            return url;
        }

        public string GetRedirectAuthUrl()
        {
            // The signed string lists api_key, frob and perms by hand in alphabetical order,
            // matching the sorting that GetOriginalSignString does.
            string url = string.Format("http://api.flickr.com/services/auth/?api_key={0}&perms={1}&frob={2}&api_sig={3}"
                , FlickrHelper.APIKEY
                , FlickrHelper.PERMS
                , FlickrHelper.FROB
                , GetMD5Sum(FlickrHelper.SECRET + "api_key" + FlickrHelper.APIKEY + "frob" + FlickrHelper.FROB + "perms" + FlickrHelper.PERMS));
            return url;
        }

        public string GetFlickrAuthLoginUrl()
        {
            // Same as GetRedirectAuthUrl but without a frob, so only api_key and perms are signed.
            string url = string.Format("http://api.flickr.com/services/auth/?api_key={0}&perms={1}&api_sig={2}"
                , FlickrHelper.APIKEY
                , FlickrHelper.PERMS
                , GetMD5Sum(FlickrHelper.SECRET + "api_key" + FlickrHelper.APIKEY + "perms" + FlickrHelper.PERMS));
            return url;
        }

        public string GetFlickrAuthFreshLoginUrl()
        {
            // Differs from GetFlickrAuthLoginUrl only in the auth/fresh path; the signature is
            // identical.
            string url = string.Format("http://api.flickr.com/services/auth/fresh/?api_key={0}&perms={1}&api_sig={2}"
                , FlickrHelper.APIKEY
                , FlickrHelper.PERMS
                , GetMD5Sum(FlickrHelper.SECRET + "api_key" + FlickrHelper.APIKEY + "perms" + FlickrHelper.PERMS));
            return url;
        }

        public string GetMD5Sum(string str)
        {
            _md5.Value = str;
            // Reads the shared hasher's fingerprint and lowercases it before it is used as
            // api_sig.
            return _md5.FingerPrint.ToLower();
        }

        public string GetFrobMethod()
        {
            string method = "flickr.auth.getFrob";
            // Signed without a token, since none exists yet at this step; the names api_key and
            // method are given in sorted order.
            return string.Format("http://api.flickr.com/services/rest/?method={0}&api_key={1}&api_sig={2}"
                , method
                , FlickrHelper.APIKEY
                , GetMD5Sum(FlickrHelper.SECRET + "api_key" + FlickrHelper.APIKEY + "method" + method));
        }

        public string GetTokenMethod()
        {
            string method = "flickr.auth.getToken";
            // Needs FROB from GetFlickrFrob; api_key, frob and method are signed in sorted order.
            return string.Format("http://api.flickr.com/services/rest/?method={0}&api_key={1}&frob={2}&api_sig={3}"
                , method
                , FlickrHelper.APIKEY
                , FlickrHelper.FROB
                , GetMD5Sum(FlickrHelper.SECRET + "api_key" + FlickrHelper.APIKEY + "frob" + FlickrHelper.FROB + "method" + method));
        }

        public FlickrResponse GetFlickrResponse(DownloadStringCompletedEventArgs e)
        {
            // A failed download is reported as null rather than as a FlickrResponse, so it can't
            // be told apart from other failures by the callback.
            if (e.Error != null)
            {
                return null;
            }
            FlickrResponse rsp = new FlickrResponse(e.Result);
            return rsp;
        }


        #region private methods

        private string GetOriginalSignString(List<string> keys, Dictionary<string, string> keyVals)
        {
            // Sorts the caller's list in place; the URL is already built at this point, so only
            // the signature order changes.
            keys.Sort();
            string str = "";
            foreach (string key in keys)
            {
                str += key + keyVals[key];
            }
            return str;
        }
        #endregion

        #region flickr api
        public void QueryPhotoListByPage(string term, int page, int pageSize, bool sortInteresting, Action<FlickrResponse> callback)
        {
            // A cached page fills PhotoList, Photos and Pages again without a request.
            string key = term + "|" + sortInteresting + "|" + pageSize + "|" + page;
            if (this._cachePages.ContainsKey(key))
            {
                this.PhotoList.Clear();
                FlickrResponse lstRes = this._cachePages[key];
                this.Photos = FlickrResponse.GetIntVal(lstRes.ResponseElement.Element("photos").Attribute("total"));
                this.Pages = FlickrResponse.GetIntVal(lstRes.ResponseElement.Element("photos").Attribute("pages"));
                this.PopulatePhotoList(this._lst, lstRes.ResponseElement.Element("photos"), null);
                if (callback != null)
                {
                    callback(lstRes);
                }
            }
            else
            {
                // The text is escaped for the address; GetMethod signs it as the plain text.
                string url = this.GetMethod("flickr.photos.search"
                    , "text=" + Uri.EscapeDataString(term)
                    , "page=" + page
                    , "per_page=" + pageSize
                    , sortInteresting ? "sort=interestingness-desc" : "sort=relevance"
                    , "extras=icon_server,date_upload,date_taken,original_format,description,views,media,owner_name");
                this.InvokeFlickrAPI(url, fr =>
                {
                    // On failure PhotoList, Photos and Pages keep their previous values and
                    // nothing is cached, but the callback still runs with fr, which may be null.
                    if (fr != null && fr.IsOK)
                    {
                        this.Photos = FlickrResponse.GetIntVal(fr.ResponseElement.Element("photos").Attribute("total"));
                        this.Pages = FlickrResponse.GetIntVal(fr.ResponseElement.Element("photos").Attribute("pages"));
                        this.PhotoList.Clear();
                        this.PopulatePhotoList(this._lst, fr.ResponseElement.Element("photos"), null);
                        // A second request for the same page, started before the first
                        // completed, replaces its entry.
                        this._cachePages[key] = fr;
                        if (this._cachePages.Count > this._cachePageSize)
                        {
                            // Removes whichever key the dictionary enumerates first, keeping at
                            // most _cachePageSize pages.
                            this._cachePages.Remove(this._cachePages.Keys.First());
                        }
                    }
                    if (callback != null)
                    {
                        callback(fr);
                    }
                });
            }
        }

        /// <summary>
        /// Appends to list without clearing it, so callers clear it first when they replace a page.
        /// </summary>
        public void PopulatePhotoList(List<FlickrPhoto> list, XElement photos, FlickrPerson person)
        {
            var p = photos.Elements("photo");
            foreach (XElement e in p)
            {
                FlickrPhoto photo = new FlickrPhoto();
                photo.ID = FlickrResponse.GetVal(e.Attribute("id"));
                photo.Secret = FlickrResponse.GetVal(e.Attribute("secret"));
                photo.Server = FlickrResponse.GetVal(e.Attribute("server"));
                photo.Title = FlickrResponse.GetVal(e.Attribute("title"));
                photo.DateTaken = FlickrResponse.GetVal(e.Attribute("datetaken"));
                photo.DateUpload = FlickrResponse.GetVal(e.Attribute("dateupload"));
                // True only when the attribute is exactly "1".
                photo.IsPrimary = FlickrResponse.GetVal(e.Attribute("isprimary")) == "1";
                photo.Farm = FlickrResponse.GetVal(e.Attribute("farm"));
                photo.Media = FlickrResponse.GetVal(e.Attribute("media"));
                photo.Views = FlickrResponse.GetIntVal(e.Attribute("views"));
                photo.OSecret = FlickrResponse.GetVal(e.Attribute("originalsecret"));
                photo.OFormat = FlickrResponse.GetVal(e.Attribute("originalformat"));
                // Description is read from a child element, while the other fields come from
                // attributes.
                photo.Description = FlickrResponse.GetVal(e.Element("description"));
                // With no person, the owner fields come from each photo's attributes; otherwise
                // every photo gets the same owner values from person.
                if (person == null)
                {
                    photo.UserID = FlickrResponse.GetVal(e.Attribute("owner"));
                    photo.UserName = FlickrResponse.GetVal(e.Attribute("ownername"));
                    photo.IconFarm = FlickrResponse.GetVal(e.Attribute("iconfarm"));
                    photo.IconServer = FlickrResponse.GetVal(e.Attribute("iconserver"));
                }
                else
                {
                    photo.UserID = person.UserID;
                    photo.UserName = person.UserName;
                    photo.IconFarm = person.Farm;
                    photo.IconServer = person.Server;
                }
                list.Add(photo);
            }
        }
        #endregion
    }
}
