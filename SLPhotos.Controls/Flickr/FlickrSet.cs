/*
 * Holds one album read from a photoset element and loads its photos a page at a time. The
 * constructor takes the id, title, description and photo count from the element, and builds
 * PrimaryPhoto from the element's primary, secret, server and farm attributes, so the cover can be
 * shown before any page is loaded. LoadPhotoListByPage asks for flickr.photosets.getPhotos through
 * the shared utility. On an OK reply it overwrites Photos and Pages with the reply's totals and
 * refills PhotoList in place.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SLPhotos.Controls.Flickr
{
    /// <summary>
    /// An album, built from a photoset element; its photos are loaded one page at a time.
    /// </summary>
    public class FlickrSet
    {
        private FlickrUtility _flickrUtil = new FlickrUtility();
        /// <summary>
        /// PhotoList hands out this same list object, so a caller holding it sees each loaded page
        /// replace the previous one.
        /// </summary>
        private List<FlickrPhoto> _lst = new List<FlickrPhoto>();

        public string ID { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int Photos { get; set; }
        public int Pages { get; set; }
        public FlickrPerson Owner { get; set; }
        public List<FlickrPhoto> PhotoList { get { return _lst; } }

        /// <summary>
        /// The album's primary photo, whose image is the cover.
        /// </summary>
        public FlickrPhoto PrimaryPhoto { get; set; }

        public FlickrSet(XElement e, FlickrPerson owner)
        {
            Owner = owner;
            ID = FlickrResponse.GetVal(e.Attribute("id"));
            Title = FlickrResponse.GetVal(e.Element("title"));
            Description = FlickrResponse.GetVal(e.Element("description"));
            // A missing or non-numeric count gives 0 here; a successful page load later replaces
            // it with the reply's total.
            Photos = FlickrResponse.GetIntVal(e.Attribute("photos"));
            PrimaryPhoto = new FlickrPhoto();
            PrimaryPhoto.ID = FlickrResponse.GetVal(e.Attribute("primary"));
            PrimaryPhoto.Secret = FlickrResponse.GetVal(e.Attribute("secret"));
            PrimaryPhoto.Server = FlickrResponse.GetVal(e.Attribute("server"));
            PrimaryPhoto.Farm = FlickrResponse.GetVal(e.Attribute("farm"));
        }

        public void LoadPhotoListByPage(int page, int pageSize, Action<FlickrResponse> callback)
        {
            string method = _flickrUtil.GetMethod("flickr.photosets.getPhotos", "photoset_id=" + ID, "page=" + page, "per_page=" + pageSize, "extras=icon_server,date_upload,date_taken,original_format,description,views,media,owner_name");
            _flickrUtil.InvokeFlickrAPI(method, (fr) =>
            {
                if (fr != null && fr.IsOK)
                {
                    XElement photoset = fr.ResponseElement.Element("photoset");
                    Photos = FlickrResponse.GetIntVal(photoset.Attribute("total"));
                    Pages = FlickrResponse.GetIntVal(photoset.Attribute("pages"));
                    // The list is cleared before filling, so PhotoList holds only the latest page
                    // rather than pages appended. When the reply is null or not OK, the list,
                    // Photos and Pages are left as they were.
                    PhotoList.Clear();
                    _flickrUtil.PopulatePhotoList(_lst, photoset, Owner);
                }

                // The callback runs whether or not the load worked and gets the reply as is,
                // possibly null, so it must check IsOK itself.
                if (callback != null)
                {
                    callback(fr);
                }
            });
        }
    }
}
