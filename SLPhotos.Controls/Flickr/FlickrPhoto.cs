/*
 * Models one Flickr photo or video and builds its image, page and buddy-icon URLs from the farm,
 * server, ID and secret fields the caller fills in. URL properties are recomputed on every read.
 * GetPhotoSize requests the size list once through FlickrUtility and caches the Large source,
 * three MP4 sources and the Original dimensions. SourceLargeUrl and SourceMostLargeUrl read that
 * cache and fall back to other URLs until it is filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SLPhotos.Controls.Flickr;

namespace SLPhotos.Controls.Flickr
{
    public class FlickrPhoto
    {
        private FlickrUtility _flickrUtil = new FlickrUtility();
        /// <summary>
        /// Set only after an OK getSizes response, so a failed or null response lets the next
        /// GetPhotoSize call try again.
        /// </summary>
        private bool _isGetPhotoSizeRan = false;
        private string _largeUrl = "";
        /// <summary>
        /// Original pixel size; both stay 0 until GetPhotoSize finds an Original entry, and 0x0
        /// makes SourceMostLargeUrl choose SourceLargeUrl.
        /// </summary>
        private int _orgWidth = 0, _orgHeight = 0;

        public string UserID { get; set; }
        public string UserName { get; set; }
        public string RealName { get; set; }
        public string ID { get; set; }
        public string Secret { get; set; }
        public string Server { get; set; }
        public string Farm { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string OSecret { get; set; }
        public string OFormat { get; set; }
        public bool IsPrimary { get; set; }
        public string DateTaken { get; set; }
        public string DateUpload { get; set; }
        public int Views { get; set; }
        public string Media { get; set; }
        public string IconServer { get; set; }
        public string IconFarm { get; set; }
        public string SourceSquareUrl
        {
            get { return string.Format("http://farm{0}.static.flickr.com/{1}/{2}_{3}_s.jpg", Farm, Server, ID, Secret); }
        }
        public string SourceThumbUrl
        {
            get { return string.Format("http://farm{0}.static.flickr.com/{1}/{2}_{3}_t.jpg", Farm, Server, ID, Secret); }
        }
        public string SourceSmallUrl
        {
            get { return string.Format("http://farm{0}.static.flickr.com/{1}/{2}_{3}_m.jpg", Farm, Server, ID, Secret); }
        }
        public string SourceMediumUrl
        {
            get { return string.Format("http://farm{0}.static.flickr.com/{1}/{2}_{3}.jpg", Farm, Server, ID, Secret); }
        }
        public string SourceOriginalUrl
        {
            get
            {
                // The original URL uses its own secret and file extension; with no OSecret the
                // medium URL is returned instead.
                if (!string.IsNullOrEmpty(this.OSecret))
                {
                    return string.Format("http://farm{0}.static.flickr.com/{1}/{2}_{3}_o.{4}", Farm, Server, ID, OSecret, OFormat);
                }
                else
                {
                    return SourceMediumUrl;
                }
            }
        }
        public string SourceLargeUrl
        {
            get
            {
                // Falls back in the order Large, Original, Medium, so before GetPhotoSize succeeds
                // this gives the original or the medium URL.
                if (!string.IsNullOrEmpty(this._largeUrl))
                {
                    return this._largeUrl;
                }
                else
                {
                    return SourceOriginalUrl;
                }
            }
        }
        public string SourceMostLargeUrl
        {
            get
            {
                // Both sides must be under 1024 to use the large URL: 800x600 gives
                // SourceLargeUrl, while 1600x900 gives SourceOriginalUrl.
                if (_orgWidth < 1024 && _orgHeight < 1024)
                {
                    return SourceLargeUrl;
                }
                else
                {
                    return SourceOriginalUrl;
                }
            }
        }
        public string PageUrl
        {
            get { return string.Format("http://www.flickr.com/photos/{0}/{1}", UserID, ID); }
        }
        public string SiteMP4 { get; set; }
        public string HDMP4 { get; set; }
        public string MobileMP4 { get; set; }

        public string BuddyIcon
        {
            get
            {
                // A non-empty IconServer must be numeric, since int.Parse throws on other text; an
                // empty or non-positive server gives the default icon URL.
                if (!string.IsNullOrEmpty(this.IconServer) && int.Parse(this.IconServer) > 0)
                {
                    return string.Format("http://farm{0}.static.flickr.com/{1}/buddyicons/{2}.jpg", this.IconFarm, this.IconServer, this.UserID);
                }
                else
                {
                    return "http://www.flickr.com/images/buddyicon.jpg";
                }
            }
        }

        public FlickrPhoto()
        {
        }

        public void LoadPhotoInfo(Action<FlickrResponse> callback)
        {
            // Hands the getInfo response to the callback unchanged, whether it is OK, failed or
            // null.
            this._flickrUtil.InvokeFlickrAPI(this._flickrUtil.GetMethod("flickr.photos.getInfo", "photo_id=" + this.ID, "secret=" + this.Secret), fr =>
            {
                if (fr != null && fr.IsOK)
                {
                    XElement pic = fr.ResponseElement.Element("photo");
                }

                if (callback != null)
                {
                    callback(fr);
                }
            });
        }

        public void GetPhotoSize(Action<FlickrResponse> callback)
        {
            // Only until a request succeeds does this query the service; after that the callback
            // runs at once with null, and the cached values are already set.
            if (!this._isGetPhotoSizeRan)
            {
                this._flickrUtil.InvokeFlickrAPI(this._flickrUtil.GetMethod("flickr.photos.getSizes", "photo_id=" + this.ID), (fr) =>
                {
                    if (fr != null && fr.IsOK)
                    {
                        // Each lookup takes the first size with exactly that label; a missing
                        // label yields an empty string, not null.
                        this._largeUrl = GetSizeSource(fr, "Large");
                        this.SiteMP4 = GetSizeSource(fr, "Site MP4");
                        this.MobileMP4 = GetSizeSource(fr, "Mobile MP4");
                        this.HDMP4 = GetSizeSource(fr, "HD MP4");

                        // Only the first Original entry is read, and its width and height
                        // attributes must parse as integers.
                        List<XElement> results = (from size in fr.ResponseElement.Element("sizes").Elements("size")
                                                  where size.Attribute("label").Value == "Original"
                                                  select size).ToList();

                        if (results.Count > 0)
                        {
                            this._orgWidth = int.Parse(results[0].Attribute("width").Value);
                            this._orgHeight = int.Parse(results[0].Attribute("height").Value);
                        }

                        this._isGetPhotoSizeRan = true;
                    }

                    if (callback != null)
                    {
                        callback(fr);
                    }
                });
            }
            else
            {
                if (callback != null)
                {
                    callback(null);
                }
            }
        }

        private string GetSizeSource(FlickrResponse fr, string lable)
        {
            List<XElement> results = (from size in fr.ResponseElement.Element("sizes").Elements("size")
                                      where size.Attribute("label").Value == lable
                                      select size).ToList();

            if (results.Count > 0)
            {
                return results[0].Attribute("source").Value;
            }
            else
            {
                // Empty rather than null, so the IsNullOrEmpty check in SourceLargeUrl falls
                // through to the original URL.
                return "";
            }
        }
    }
}
