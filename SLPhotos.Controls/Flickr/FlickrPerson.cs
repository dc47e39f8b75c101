/*
 * Represents one Flickr member, built from a person XML element or left empty, and loads that
 * member's own photos or public favourites one page at a time into a single shared list. Both page
 * loaders first look in a small response cache keyed by the request's parameters; a hit refills
 * the list from the stored XML at once, and a miss calls the Flickr API and does the same refill
 * in the asynchronous callback. Photos and Pages are overwritten by whichever page loaded last, so
 * they describe the most recent list, not the member in general.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Xml.Linq;

namespace SLPhotos.Controls.Flickr
{
    public class FlickrPerson
    {
        /// <summary>
        /// Builds the API method strings and sends requests for both page loaders; each
        /// FlickrPerson has its own.
        /// </summary>
        private FlickrUtility _flickrUtil = new FlickrUtility();
        /// <summary>
        /// Holds at most ten pages of responses, keyed by the kind of list, its sort, page size and
        /// page, so search and favourites pages never stand in for each other.
        /// </summary>
        private int _cachePageSize= 10;
        private Dictionary<string, FlickrResponse> _cachePages = new Dictionary<string,FlickrResponse>();

        /// <summary>
        /// Always returns the same _lst instance, which every page load clears and refills in
        /// place, so a caller holding this reference sees each new page.
        /// </summary>
        public List<FlickrPhoto> PhotoList { get { return _lst; } }

        public string UserID { get; set; }
        public string UserName { get; set; }
        public string PathAlias { get; set; }
        public string RealName { get; set; }
        public string Location { get; set; }
        public string Farm { get; set; }
        public string Server { get; set; }
        /// <summary>
        /// Set from photos/count by the XML constructor, but replaced by the list's total attribute
        /// after any page load.
        /// </summary>
        public int Photos { get; set; }
        public bool IsPro { get; set; }
        /// <summary>
        /// Stays 0 until the first page load sets it.
        /// </summary>
        public int Pages { get; set; }

        /// <summary>
        /// Server must be numeric when it is not empty, or int.Parse throws; "0" or empty gives the
        /// default icon.
        /// </summary>
        public string BuddyIcon
        {
            get
            {
               
                // Example: Farm "3", Server "12" gives farm3.static.flickr.com/12/buddyicons/
                // followed by the user ID and ".jpg".
                if (!String.IsNullOrEmpty(Server) && int.Parse(Server) > 0)
                    return String.Format("http://farm{0}.static.flickr.com/{1}/buddyicons/{2}.jpg", Farm, Server, UserID);
                else
                    return "http://www.flickr.com/images/buddyicon.jpg";
            }
        }

        public string ProfileUrl
        {
            get
            {
                // With the parameterless constructor PathAlias stays null and the URL ends in
                // "people//".
                return String.Format("http://www.flickr.com/people/{0}/", PathAlias);
            }
        }

        public string PhotosUrl
        {
            get
            {
                return String.Format("http://www.flickr.com/photos/{0}/", PathAlias);
            }
        }

        /// <summary>
        /// Leaves every property unset; BuddyIcon then returns the default icon because Server is
        /// null.
        /// </summary>
        public FlickrPerson()
        {
        }

        /// <summary>
        /// A missing path_alias falls back to the user ID so that the profile and photo URLs still
        /// work.
        /// </summary>
        public FlickrPerson(XElement e)
        {
            UserID = FlickrResponse.GetVal(e.Attribute("nsid"));
            UserName = FlickrResponse.GetVal(e.Element("username"));
            RealName = FlickrResponse.GetVal(e.Element("realname"));
            Location = FlickrResponse.GetVal(e.Element("location"));
            Server = FlickrResponse.GetVal(e.Attribute("iconserver"));
            PathAlias = FlickrResponse.GetVal(e.Attribute("path_alias"));
            Farm = FlickrResponse.GetVal(e.Attribute("iconfarm"));
            // Only the exact value "1" counts as pro.
            IsPro = FlickrResponse.GetVal(e.Attribute("ispro")) == "1";
            // The photos element is optional; without it Photos stays 0.
            if (e.Element("photos") != null)
                Photos = FlickrResponse.GetIntVal(e.Element("photos").Element("count"));
            if (String.IsNullOrEmpty(PathAlias))
                PathAlias = UserID;
        }


        /// <summary>
        /// Owned by this object and exposed through PhotoList.
        /// </summary>
        private List<FlickrPhoto> _lst = new List<FlickrPhoto>();
        /// <summary>
        /// A cache hit rebuilds PhotoList, Photos and Pages from the stored XML without a request.
        /// </summary>
        public void SearchPhotoListByPage(int page, int pageSize, bool sortInteresting, Action<FlickrResponse> callback)
        {
            // The bool prints as "True" or "False", so page 3 of 20 by interestingness gives
            // "search|True|20|3".
            string key = "search|" + sortInteresting + "|" + pageSize + "|" + page;
            if (this._cachePages.ContainsKey(key))
            {
                this.PhotoList.Clear();
                var fr = this._cachePages[key];
                Photos = FlickrResponse.GetIntVal(fr.ResponseElement.Element("photos").Attribute("total"));
                Pages = FlickrResponse.GetIntVal(fr.ResponseElement.Element("photos").Attribute("pages"));
                // Passes this person as the owner of each photo, unlike the favourites loader.
                this._flickrUtil.PopulatePhotoList(this._lst, fr.ResponseElement.Element("photos"), this);

                if (callback != null)
                {
                    callback(fr);
                }
            }
            else
            {            
                // The two request strings differ only in the sort parameter.
                string method = this._flickrUtil.GetMethod("flickr.photos.search", new string[] { "user_id=" + UserID, "page=" + page, "per_page=" + pageSize, "extras=icon_server,date_upload,date_taken,original_format,description,views,media,owner_name" });
                if (sortInteresting)
                {
                   method= this._flickrUtil.GetMethod("flickr.photos.search", new string[] { "user_id=" + UserID, "page=" + page, "per_page=" + pageSize, "sort=interestingness-desc", "extras=icon_server,date_upload,date_taken,original_format,description,views,media,owner_name" });

                }
                // The callback runs later; key, page and callback are captured, so the response is
                // cached under the key of the request that started it.
                _flickrUtil.InvokeFlickrAPI(method, (fr) =>
                {
                    // A null or failed response leaves the list and cache alone, but the callback
                    // is still called with it.
                    if (fr != null && fr.IsOK)
                    {
                        Photos = FlickrResponse.GetIntVal(fr.ResponseElement.Element("photos").Attribute("total"));
                        Pages = FlickrResponse.GetIntVal(fr.ResponseElement.Element("photos").Attribute("pages"));
                        PhotoList.Clear();
                        _flickrUtil.PopulatePhotoList(_lst, fr.ResponseElement.Element("photos"), this);

                        

                        // A page cached by another call while this request was in flight is
                        // replaced.
                        this._cachePages[key] = fr;
                        // Checked after each insert, so the cache holds at most ten entries;
                        // replacing an existing key does not grow it.
                        if (this._cachePages.Count > this._cachePageSize)
                        {
                            // Removes whichever key the dictionary enumerates first, which may be
                            // a search or a favourites page.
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
        /// Same caching pattern as the search, under its own keys in the page cache; photos are
        /// filled with a null owner here.
        /// </summary>
        public void GetFavoritesByPage(int page, int pageSize, Action<FlickrResponse> callback)
        {
            // Favourites have no sort option, so page 3 of 20 gives "fav|20|3".
            string key = "fav|" + pageSize + "|" + page;
            if (this._cachePages.ContainsKey(key))
            {
                this.PhotoList.Clear();
                var fr = this._cachePages[key];
                Photos = FlickrResponse.GetIntVal(fr.ResponseElement.Element("photos").Attribute("total"));
                Pages = FlickrResponse.GetIntVal(fr.ResponseElement.Element("photos").Attribute("pages"));
                this._flickrUtil.PopulatePhotoList(this._lst, fr.ResponseElement.Element("photos"), null);

                if (callback != null)
                {
                    callback(fr);
                }
            }
            else
            {
                // Also asks for icon_farm, which the search request does not.
                string method = this._flickrUtil.GetMethod("flickr.favorites.getPublicList", new string[] { "user_id=" + UserID, "page=" + page, "per_page=" + pageSize, "extras=date_upload,date_taken,original_format,description,views,media,owner_name,icon_server,icon_farm" });
                _flickrUtil.InvokeFlickrAPI(method, (fr) =>
                {
                    if (fr != null && fr.IsOK)
                    {
                        Photos = FlickrResponse.GetIntVal(fr.ResponseElement.Element("photos").Attribute("total"));
                        Pages = FlickrResponse.GetIntVal(fr.ResponseElement.Element("photos").Attribute("pages"));
                        PhotoList.Clear();
                        _flickrUtil.PopulatePhotoList(_lst, fr.ResponseElement.Element("photos"), null);
                        // Favourites share the same ten-entry cache with the search pages.
                        this._cachePages[key] = fr;
                        if (this._cachePages.Count > this._cachePageSize)
                        {
                            this._cachePages.Remove(this._cachePages.Keys.First());
                        }
                    }

                    // A failed request still reaches the callback, and the list keeps the previous
                    // page.
                    if (callback != null)
                    {
                        callback(fr);
                    }
                });
            }
        }

 

    }
}
