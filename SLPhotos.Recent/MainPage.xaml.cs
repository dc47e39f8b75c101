/*
 * Shows a slideshow of a user's photos. When loaded with a user id, it builds a photo API request
 * from the mode, set id and count, parses the returned photo elements into photo records, and
 * hands them to the photo control to cycle at the configured interval. Building the request also
 * records which XML element wraps the photos and which page a click opens. GetUrl must therefore
 * run before the response callback reads that state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SLPhotos.Controls.Flickr;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;
using SLPhotos.Controls.UI;
using System.Windows.Browser;

namespace SLPhotos.Recent {
	public partial class MainPage : UserControl {
		public MainPage ()
		{
			InitializeComponent ();
			this.Loaded += new RoutedEventHandler (MainPage_Loaded);
		}

		#region properties
		public string UserID {
			get;
			set;
		}

		public string SetID {
			get;
			set;
		}

		public string Mode {
			get;
			set;
		}

		public int Border {
			get;
			set;
		}

		public int Second {
			get;
			set;
		}

		public int PhotoCount {
			get;
			set;
		}
	
		public TransitionImageEffect TransitionEffect {
			get {
				return _eff;
			}
			set {
				_eff = value;
			}
		}
		#endregion

		FlickrUtility _flickrUtil = new FlickrUtility ();
		List<FlickrPhoto> _photos = new List<FlickrPhoto> ();
		/// <summary>
		/// Flip is the effect used when the startup parameters give no eff value.
		/// </summary>
		private TransitionImageEffect _eff = TransitionImageEffect.Flip;
		/// <summary>
		/// Set by GetUrl to the response element that holds the photo list; photosets use a
		/// different wrapper than searches and favorites.
		/// </summary>
		private string _photoRootName = "";
		/// <summary>
		/// The page opened on click; it stays empty until GetUrl runs.
		/// </summary>
		private string _goURL = "";

		private void MainPage_Loaded (object sender, RoutedEventArgs e)
		{
			// Without a user id, no request is sent and the slideshow never starts.
			if (!string.IsNullOrEmpty (UserID)) {
				thePhoto.ImageBorder = new Thickness (Border);
				GetFlickrRecentPhotos ();
			}
		}

		private void GetFlickrRecentPhotos ()
		{
			// GetUrl is evaluated as the argument, so _photoRootName is already set when the
			// callback runs.
			_flickrUtil.InvokeFlickrAPI (GetUrl (), (fr) => {
				// A null response leaves the control without photos and the slideshow unstarted.
				if (fr != null) {
					var nodes = fr.ResponseElement
						.Element (_photoRootName)
						.Elements ("photo").ToList ();
					foreach (var node in nodes) {
						var pt = new FlickrPhoto ();
						pt.ID = FlickrResponse.GetVal (node.Attribute ("id"));
						pt.Secret = FlickrResponse.GetVal (node.Attribute ("secret"));
						pt.Farm = FlickrResponse.GetVal (node.Attribute ("farm"));
						pt.Server = FlickrResponse.GetVal (node.Attribute ("server"));
						// Photos are appended to the field list, so a repeated call would add to
						// the earlier ones.
						_photos.Add (pt);
					}
					thePhoto.TransitionEffect = TransitionEffect;
					thePhoto.FlickrPhotoList = _photos;
					// The interval is the clamped sec value from startup, at least 2 seconds.
					thePhoto.StartSlideShow (TimeSpan.FromSeconds (Second));
				}
			});
		}

		private string GetUrl ()
		{
			// These defaults hold for every mode except set, which overrides the root element
			// name.
			_photoRootName = "photos";
			_goURL = string.Format ("http://www.photo-viewer.example/#/photos/{0}", UserID);

			if (Mode == "recent") {
				_goURL = string.Format ("http://www.photo-viewer.example/#/photos/{0}", UserID);
				return _flickrUtil.GetMethod ("flickr.photos.search"
					, "user_id=" + UserID, "per_page=" + PhotoCount);
			} else if (Mode == "interest") {
				_goURL = string.Format ("http://www.photo-viewer.example/#/photos/{0}/interest", UserID);
				return _flickrUtil.GetMethod ("flickr.photos.search"
					, "user_id=" + UserID, "per_page=" + PhotoCount, "sort=interestingness-desc");
			} else if (Mode == "fav") {
				_goURL = string.Format ("http://www.photo-viewer.example/#/photos/{0}/favorites", UserID);
				return _flickrUtil.GetMethod ("flickr.favorites.getPublicList"
					, "user_id=" + UserID, "per_page=" + PhotoCount);
			} else if (Mode == "set" && !string.IsNullOrEmpty (SetID)) {
				_photoRootName = "photoset";
				_goURL = string.Format ("http://www.photo-viewer.example/#/photos/{0}/sets", UserID);
				return _flickrUtil.GetMethod ("flickr.photosets.getPhotos"
					, "photoset_id=" + SetID, "per_page=" + PhotoCount);
			} else {
				// Unknown or missing modes get the interestingness-sorted search, so a mode of
				// "abc" behaves like interest but links to the plain photos page.
				return _flickrUtil.GetMethod ("flickr.photos.search"
					, "user_id=" + UserID, "per_page=" + PhotoCount, "sort=interestingness-desc");
			}
		}

		private void thePhoto_MouseLeftButtonUp (object sender, MouseButtonEventArgs e)
		{
			// This is empty only if GetUrl never ran, for example when there was no user id; the
			// sets page is used then.
			if (string.IsNullOrEmpty (_goURL)) {
				_goURL = string.Format ("http://www.photo-viewer.example/#/photos/{0}/sets", UserID);
			}
			// Opens the link in a new browser window.
			HtmlPage.Window.Navigate (new Uri (_goURL, UriKind.Absolute), "_blank");
		}

	}
}
