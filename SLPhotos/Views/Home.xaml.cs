/*
 * Home page that shows Flickr's interestingness list for a chosen day as a slideshow, using a
 * foreground and a background photo control that move in step. GetFlickrRecentPhotos stops the
 * slideshow, loads up to 500 photos into _photos, hands the list to both controls and restarts the
 * show from the first photo. A DispatcherTimer advances every eight seconds through
 * ShowPhotoBoxAndTitle, which also serves the previous and next buttons and refreshes the title,
 * owner link, buddy icon and position text. The date picker reloads the list, and an ext query
 * parameter sends the browser to that address.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using SLPhotos.Codes;
using SLPhotos.Controls.Flickr;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Linq;
using System.Windows.Browser;
using System;
using System.Windows.Media.Imaging;
using System.Windows.Input;

namespace SLPhotos.Views
{
    public partial class Home : Page
    {
        private FlickrUtility _flickrUtil = new FlickrUtility();
        private List<FlickrPhoto> _photos = new List<FlickrPhoto>();
        private DispatcherTimer _slidershowTimer = new DispatcherTimer();
        /// <summary>
        /// True after each load, so the next forward step starts at index 0 instead of continuing
        /// from the old position.
        /// </summary>
        private bool _restartSlideShow = true;

        public Home()
        {
            InitializeComponent();
            this.Loaded += new RoutedEventHandler(Home_Loaded);
            // With navigation caching on, the frame can reuse this instance, so the constructor
            // and its initial photo load need not repeat on each return to the page.
            this.NavigationCacheMode = NavigationCacheMode.Enabled;
            GetFlickrRecentPhotos(DateTime.Today);
            InitSliderShowTimer();
            // Keeps the picker from offering days after today.
            dtePicker.DisplayDateEnd = DateTime.Today;
        }
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            string linkext = AppSession.GetQueryString(NavigationContext, "ext");
            Uri target;
            // Only a relative URI or an absolute http or https URI is navigated to; anything else,
            // or a missing ext, leaves the page as it is.
            if (!string.IsNullOrEmpty(linkext)
                && Uri.TryCreate(linkext, UriKind.RelativeOrAbsolute, out target)
                && (!target.IsAbsoluteUri
                    || string.Equals(target.Scheme, "http", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(target.Scheme, "https", StringComparison.OrdinalIgnoreCase)))
            {
                HtmlPage.Window.Navigate(target);
            }
        }
        void Home_Loaded(object sender, RoutedEventArgs e)
        {
            this.Title = "[Flickrlight] Flickr ♥ Silverlight !";
        }
        /// <summary>
        /// interestingness - 1k max 500/per_page 
        /// </summary>
        private void GetFlickrRecentPhotos(DateTime date)
        {
            // Stopping first disables the timer, so the StartSlideShow call in the callback, which
            // acts only when the timer is off, actually restarts the show.
            StopSlideShow();
            icoCenterLoading.Visibility = Visibility.Visible;
            string url = _flickrUtil.GetMethod("flickr.interestingness.getList", new string[] { "per_page=500", "extras=owner_name,media,icon_server,icon_farm" });
            // Today's list is requested without a date; any other day adds date in yyyy-MM-dd
            // form.
            if (date!=DateTime.Today)
            {
                url = _flickrUtil.GetMethod("flickr.interestingness.getList", new string[] { "per_page=500", "extras=owner_name,media,icon_server,icon_farm","date="+date.ToString("yyyy-MM-dd") });
            }
            _flickrUtil.InvokeFlickrAPI(url, (fr) =>
            {
                // On a null or failed response nothing changes: the old photos stay, the loading
                // icon stays visible and the slideshow stays stopped.
                if (fr != null && fr.IsOK)
                {
                    _photos.Clear();
                    List<XElement> photoEles = fr.ResponseElement.Element("photos").Elements("photo").ToList();
                    foreach (XElement rsp in photoEles)
                    {
                        FlickrPhoto fp = new FlickrPhoto();
                        fp.ID = FlickrResponse.GetVal(rsp.Attribute("id"));
                        fp.Secret = FlickrResponse.GetVal(rsp.Attribute("secret"));
                        fp.Server = FlickrResponse.GetVal(rsp.Attribute("server"));
                        fp.Title = FlickrResponse.GetVal(rsp.Attribute("title"));
                        fp.UserID = FlickrResponse.GetVal(rsp.Attribute("owner"));
                        fp.UserName = FlickrResponse.GetVal(rsp.Attribute("ownername"));
                        fp.IconFarm = FlickrResponse.GetVal(rsp.Attribute("iconfarm"));
                        fp.IconServer = FlickrResponse.GetVal(rsp.Attribute("iconserver"));
                        fp.Media = FlickrResponse.GetVal(rsp.Attribute("media"));
                        fp.Farm = FlickrResponse.GetVal(rsp.Attribute("farm"));
                        fp.OSecret = FlickrResponse.GetVal(rsp.Attribute("originalsecret"));
                        fp.OFormat = FlickrResponse.GetVal(rsp.Attribute("originalformat"));
                        _photos.Add(fp);
                    }
                    // Both controls receive the same list instance as _photos, so their indexes
                    // line up with it.
                    thePhoto.FlickrPhotoList = _photos;
                    thePhotoBG.FlickrPhotoList = _photos;
                    _restartSlideShow = true;
                    sbChangeBackground.Begin();
                    StartSlideShow();
                    icoCenterLoading.Visibility = Visibility.Collapsed;
                }
            });
        }

        private void btnFullscreen_Click(object sender, RoutedEventArgs e)
        {
            // Flips the whole plug-in between fullscreen and windowed mode.
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }

        private void btnPagePrev_Click(object sender, RoutedEventArgs e)
        {
            ShowPhotoBoxAndTitle(false);
        }

        private void btnPageNext_Click(object sender, RoutedEventArgs e)
        {
            ShowPhotoBoxAndTitle(true);
        }

        private void InitSliderShowTimer()
        {
            _slidershowTimer.Interval = TimeSpan.FromSeconds(8);
            _slidershowTimer.Tick += (s, ev) =>
            {
                ShowPhotoBoxAndTitle(true);
            };
        }

        private void StartSlideShow()
        {
            if (!_slidershowTimer.IsEnabled)
            {
                // Starting shows a photo at once rather than waiting eight seconds for the first
                // tick.
                ShowPhotoBoxAndTitle(true);
                _slidershowTimer.Start();
                imgPlayPause.Source = new BitmapImage(new Uri("/SLPhotos;Component/Images/pause.png", UriKind.Relative));
                ToolTipService.SetToolTip(btnPlayPause, "Pause");
            }
        }
        private void StopSlideShow()
        {
            if (_slidershowTimer.IsEnabled)
            {
                _slidershowTimer.Stop();
                imgPlayPause.Source = new BitmapImage(new Uri("/SLPhotos;Component/Images/play.png", UriKind.Relative));
                ToolTipService.SetToolTip(btnPlayPause, "Play");
            }
        }

        private void ShowPhotoBoxAndTitle(bool forward)
        {
            // Nothing is loaded yet, so there is nothing to index.
            if (_photos.Count == 0)
            {
                return;
            }
            // A step requested mid-transition is dropped, not queued, for the timer and the
            // buttons alike.
            if (!thePhoto.IsInTransition)
            {
                int index = 0;
                if (forward)
                {
                    if (_restartSlideShow)
                    {
                        index = 0;
                        thePhoto.TransitionToIndex(0);
                        thePhotoBG.TransitionToIndex(0);
                        _restartSlideShow = false;
                    }
                    else
                    {
                        // Only the foreground control's returned index is used; the background
                        // control is moved in step without its result being read.
                        index = thePhoto.TransitionToNext();
                        thePhotoBG.TransitionToNext();
                    }
                }
                else
                {
                    index = thePhoto.TransitionToPrev();
                    thePhotoBG.TransitionToPrev();
                }

                txtPhotoTitle.Text = _photos[index].Title + " by ";
                lnkPhotoUser.NavigateUri = AppSession.GetUserSetsUri(_photos[index].UserID);
                lnkPhotoUser.Content = _photos[index].UserName;
                imgPhotoBuddy.Source = new BitmapImage(new Uri(_photos[index].BuddyIcon, UriKind.RelativeOrAbsolute));
                // The position is one-based: index 4 in a list of 500 shows " (5 of 500) ".
                txtPhotoCount.Text = " (" + (index + 1) + " of " + _photos.Count + ") ";
            }
        }

        private void dtePicker_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtePicker.SelectedDate != null)
            {
                DateTime sd = dtePicker.SelectedDate.Value;
                // The label shows "Today" for the current day and the short date otherwise, and
                // then the list for that day is loaded.
                if (sd==DateTime.Today)
                {
                    txtDate.Text = "Today";
                }
                else
                {
                    txtDate.Text = sd.ToShortDateString();
                }
                GetFlickrRecentPhotos(sd);
            }
        }

        private void logoPnl_MouseEnter(object sender, MouseEventArgs e)
        {
            about.Show();
        }

        private void logoPnl_MouseLeave(object sender, MouseEventArgs e)
        {
            about.Hide();
        }

        private void btnPlayPause_Click(object sender, RoutedEventArgs e)
        {
            // The timer's enabled state is the play/pause state, so one click toggles it.
            if (_slidershowTimer.IsEnabled)
            {
                StopSlideShow();
                return;
            }
            StartSlideShow();
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            searchPnl.Toggle();
        }
   }
}
