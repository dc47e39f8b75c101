/*
 * Shows pages of Flickr photos for a user's set, photostream, interesting photos or favorites, or
 * for a search, in three layouts: a thumbnail grid, a narrow strip beside a large photo, and a
 * single full-width photo. OnNavigatedTo reads the mode and target from the query string.
 * Photos_Loaded then resolves the user, turning a username into an nsid when needed, and continues
 * through AfterLoadUser; with no user but a search term it goes straight to LoadPhotosByPage, with
 * ReadyLoadPhotos as the callback. ReadyLoadPhotos gives the fetched list to thePhoto and starts a
 * BackgroundWorker that queues one PhotoIcon per photo onto wpPhotos on the UI thread.
 * _currentPhotoIdx is shared by the strip, the large photo, keys, mouse wheel and slideshow timer,
 * and indexes both wpPhotos.Children and the photo list. The chosen view, slider value and title
 * visibility are kept in AppSession between navigations.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Windows.Browser;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Xml.Linq;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.ComponentModel;

using SLPhotos.Codes;
using SLPhotos.Controls.Flickr;
using SLPhotos.Controls.UI;
using SLPhotos.UC;

namespace SLPhotos.Views
{
    public partial class Photos : Page
    {   
        /// <summary>
        /// Setup that needs the named XAML elements waits for Loaded, after InitializeComponent has
        /// created them.
        /// </summary>
        public Photos()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(Photos_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(Photos_SizeChanged);
        }

        #region "  Properties..."
        /// <summary>
        /// Does the username lookup, user info, set info and search calls; in PhotoAll mode its
        /// PhotoList, Photos and Pages also feed ReadyLoadPhotos.
        /// </summary>
        private FlickrUtility _flickrUtil = new FlickrUtility();
        /// <summary>
        /// Builds the thumbnail icons off the UI thread; it is configured in InitPhotosBGWorker and
        /// started by BeginLoadPhotos only when it is not already busy.
        /// </summary>
        private BackgroundWorker backWorker = new BackgroundWorker();
        /// <summary>
        /// Each tick advances one photo through PhotoBoxGoNext; IsEnabled on this timer is the
        /// on/off state of the slideshow that ToggleSlideShow reads.
        /// </summary>
        private DispatcherTimer _slidershowTimer = new DispatcherTimer();
        /// <summary>
        /// Hides the photo box controls once the pointer has been still for the interval; every
        /// mouse move over the box restarts it.
        /// </summary>
        private DispatcherTimer _mouseMoveTimer = new DispatcherTimer();

        /// <summary>
        /// When true, going past the last photo of the last page wraps back to the first page
        /// instead of stopping the slideshow.
        /// </summary>
        private bool _isSlideShowForever = true;
        /// <summary>
        /// Set and cleared by the BoxCtrl enter and leave handlers, so the hide timer leaves the
        /// controls visible while the pointer is on them.
        /// </summary>
        private bool _isMouseOverBoxCtrl = false;

        /// <summary>
        /// The view that closing the single-photo box returns to; it is set when switching to
        /// Thumbnail or Parallel and when an icon is clicked, but entering Single leaves it as it
        /// was.
        /// </summary>
        private PhotoPageView _previousView = PhotoPageView.Parallel;
        private string _setID = "";
        /// <summary>
        /// Either a Flickr nsid, which contains "@", or a username that Photos_Loaded first
        /// resolves to an nsid and writes back here.
        /// </summary>
        private string _flickrUID = "";
        private string _queryTerm = "";
        /// <summary>
        /// Chosen from the "mode" query value; a missing or unlisted value leaves it at the enum's
        /// default value.
        /// </summary>
        private PhotoLoadMode _photoLoadMode;
        private PhotoPageView _photoView = PhotoPageView.Parallel;
        private FlickrSet _theSet;
        private FlickrPerson _fperson;
        /// <summary>
        /// Width of the icon strip in Parallel view; the photo box gets the rest, so a 1200 px wide
        /// layout gives a 960 px box.
        /// </summary>
        private double _photoPnlShrinkValue = 240;
        /// <summary>
        /// Icon size in Parallel view; 64 is in the up-to-75 band, so these icons load square
        /// thumbnails.
        /// </summary>
        private double _photoShrinkSize = 64;
        private bool _showPhotoTitle = false;
        /// <summary>
        /// Photos requested for each page, also used as the index of the last photo when paging
        /// backward, so a full page ends at index 89.
        /// </summary>
        private int _pageSize = 90;
        /// <summary>
        /// Used as the hide interval of the mouse-move timer (7 seconds); the slideshow timer
        /// starts at 5 seconds and then follows sliderTimer.
        /// </summary>
        private double _slideShowSecond = 7;
        /// <summary>
        /// Zero-based position of the selected photo, valid both for wpPhotos.Children and for
        /// thePhoto.FlickrPhotoList because the worker adds icons in list order.
        /// </summary>
        private int _currentPhotoIdx = 0;
        /// <summary>
        /// Size band the icons last loaded: 1 square, 2 small, 3 medium, 0 before any icon.
        /// AdjustPhotoSource compares against it so it can skip reloading when the band has not
        /// changed.
        /// </summary>
        private int _currentSizeLevel = 0;
        #endregion

        #region "  Page's Event Handler..."
        /// <summary>
        /// Stores the query values in fields that Photos_Loaded uses to decide what to fetch, and
        /// starts the appear storyboard.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            sbAppear.Begin();
            String mode = AppSession.GetQueryString(NavigationContext, "mode");
            if (mode == "set") { _photoLoadMode = PhotoLoadMode.PersonSet; }
            else if (mode == "person") { _photoLoadMode = PhotoLoadMode.PersonRecent; }
            else if (mode == "personint") { _photoLoadMode = PhotoLoadMode.PersonInterest; }
            else if (mode == "personfav") { _photoLoadMode = PhotoLoadMode.PersonFav; }
            else if (mode == "photoall") { _photoLoadMode = PhotoLoadMode.PhotoAll; }

            _flickrUID = AppSession.GetQueryString(NavigationContext, "uid");
            _setID = AppSession.GetQueryString(NavigationContext, "sid");
            _queryTerm = AppSession.GetQueryString(NavigationContext, "q");
        }

        /// <summary>
        /// Returns "" for a missing key, so callers never hit the dictionary indexer with a key it
        /// does not hold.
        /// </summary>
        private string GetQueryString(string key)
        {
            if (!NavigationContext.QueryString.ContainsKey(key))
            {
                return "";
            }
            else
            {
                return NavigationContext.QueryString[key];
            }
        }

        /// <summary>
        /// Restores saved settings, puts the photo box into its hidden starting state, wires up the
        /// worker and timers, and then starts loading. The uid branch takes priority: when a uid is
        /// present the search term is not used, and a search runs only when there is no uid.
        /// </summary>
        private void Photos_Loaded(object sender, RoutedEventArgs e)
        {
            #region "  Init UI..."
            // The wait cursor and spinner stay on until the worker completes or ReadyLoadPhotos
            // finds no photos.
            PhotoLoadingIndicator(true);

            // AppSession returns object, so these casts rely on the same keys having been stored
            // by this class with PhotoPageView, double and bool values.
            if (AppSession.GetValue("PhotoView") != null)
                _photoView = (PhotoPageView)AppSession.GetValue("PhotoView");

            // Setting the slider can raise iconSlider_ValueChanged, which stores the value back;
            // no icons exist yet, so nothing is reloaded.
            if (AppSession.GetValue("SliderValue") != null)
                iconSlider.Value = (double)AppSession.GetValue("SliderValue");

            if (AppSession.GetValue("ShowPhotoTitle") != null)
                _showPhotoTitle = (bool)AppSession.GetValue("ShowPhotoTitle");

            scPhotoShrinkValue.Value = _photoPnlShrinkValue;

            // The box starts collapsed and transparent, so AdjustElementsByView's visibility
            // checks run sbShowPhotoBox when the first view is Parallel or Single.
            thePhotoBox.Visibility = Visibility.Collapsed;
            thePhotoBox.Opacity = 0;
            boxCtrls.Opacity = 0;
            boxTitle.Opacity = 0;
            thePhoto.Focus();

            // The worker and timers are configured before any fetch starts, because the fetch
            // callbacks start the worker.
            InitPhotosBGWorker();
            InitSliderShowTimer();
            InitMouseMoveTimer();

            // Hide user info box
            tbAreaUser.Visibility = Visibility.Collapsed;
            // These stay hidden until AfterLoadUser has user data to show in them.
            person.Visibility = Visibility.Collapsed;
            setInfo.Visibility = Visibility.Collapsed;

            btnBackToAlbum.Visibility = Visibility.Collapsed;

            if (!String.IsNullOrEmpty(_flickrUID))
            {
                // Load person's properties
                if (!_flickrUID.Contains("@"))
                {
                    // A uid without "@" is taken as a username and resolved first; the resolved
                    // nsid replaces _flickrUID, so later links such as the back-to-album button
                    // use it.
                    _flickrUtil.FindByUsername(_flickrUID, (FlickrResponse fr) =>
                    {
                        if (fr != null && fr.IsOK)
                        {
                            _flickrUID = FlickrResponse.GetVal(fr.ResponseElement.Element("user").Attribute("nsid"));
                            _flickrUtil.GetUserInfo(_flickrUID, (FlickrResponse frr) =>
                            {
                                if (frr != null && frr.IsOK)
                                {
                                    AfterLoadUser(frr);
                                }
                            });
                        }
                        else if (fr != null)
                        {
                            // An error text is shown only when a response came back and was not
                            // OK; a null response ends the chain without any message.
                            MessageBox.Show(fr.ErrorMessage);
                        }
                    });
                }
                else
                {
                    // A uid containing "@" is already an nsid and goes straight to the user info
                    // request.
                    _flickrUtil.GetUserInfo(_flickrUID, (FlickrResponse fr) =>
                    {
                        if (fr != null && fr.IsOK == true)
                        {
                            AfterLoadUser(fr);
                        }
                    });
                }
            }
            #endregion
            #region "  Load page's data..."
            else if (!String.IsNullOrEmpty(_queryTerm.Trim()))
            {
                // Search mode: the photos come from _flickrUtil's query, starting at page 1.
                this.Title = "[Flickrlight] Search: " + _queryTerm;
                LoadPhotosByPage(1, ReadyLoadPhotos);
            }
            #endregion
        }
        #endregion
        #region "  MainCnt's Event Handler..."
        /// <summary>
        /// In Thumbnail view the scroll viewer stretches to the full layout width, while the other
        /// views keep the strip width. ChangePhotoBoxWidth then reruns the scale storyboard so the
        /// box fits the new width.
        /// </summary>
        private void Photos_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_photoView == PhotoPageView.Thumbnail)
                this.scrollViewer.Width = this.LayoutRoot.ActualWidth;

            scPhotoBackValue.Value = this.LayoutRoot.ActualWidth;
            ChangePhotoBoxWidth();
        }
        #endregion

        #region "  Tools..."
        /// <summary>
        /// Toggles browser full screen; the resulting resize reaches the layout through
        /// Photos_SizeChanged.
        /// </summary>
        private void btnFullscreen_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }

        /// <summary>
        /// Reloads the pager's current page; forward is true, so the selection goes back to the
        /// first photo.
        /// </summary>
        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            LoadPageAction(true);
        }

        /// <summary>
        /// Leaves for the set list of _flickrUID, which by now holds the nsid even when the URL
        /// gave a username.
        /// </summary>
        private void btnBackToAlbum_Click(object sender, RoutedEventArgs e)
        {
            OnLeavingAnimation(AppSession.GetUserSetsUri(_flickrUID));
        }

        /// <summary>
        /// Switches to the grid view. _photoView is set before AdjustElementsByView so the photo
        /// box gets hidden. Icons take the slider size, titles and a 2 px border; AdjustPhotoSource
        /// loads the size band for that slider value; ResetSource clears the large photo.
        /// </summary>
        private void btnThumbView_Click(object sender, RoutedEventArgs e)
        {
            if (_photoView != PhotoPageView.Thumbnail)
            {
                _photoView = PhotoPageView.Thumbnail;
                _previousView = _photoView;
                StopSlideShow();

                AdjustElementsByView();

                // The handler removes itself, so each switch scrolls once.
                EventHandler shifted = null;
                shifted = delegate(object s, EventArgs a)
                {
                    sbShiftBackWrapPnl.Completed -= shifted;
                    // The scroll waits for sbShiftBackWrapPnl to complete, so it runs once the
                    // panel has finished its shift.
                    ScrollPhotoIntoToView((PhotoIcon)wpPhotos.Children[_currentPhotoIdx]);
                };
                sbShiftBackWrapPnl.Completed += shifted;
                sbShiftBackWrapPnl.Begin();

                // The glow is cleared because SetPhotoIconSelection draws it only in Parallel
                // view.
                ClearPhotoIconSelection(_currentPhotoIdx);
                foreach (PhotoIcon icon in wpPhotos.Children)
                {
                    icon.PhotoSize = iconSlider.Value;
                    icon.TitleVisibility = Visibility.Visible;
                    icon.PhotoBorder = new Thickness(2);
                }
                // With the slider at 150 this picks band 2 and small images; if band 2 is already
                // loaded nothing is fetched again.
                AdjustPhotoSource(iconSlider.Value);

                thePhoto.ResetSource();

                AppSession.SetValue("PhotoView", _photoView);
            }
        }

        /// <summary>
        /// Switches to strip-plus-photo view; the close button, mouse wheel and end-of-list cases
        /// in the single view also land here. ChangePhotoBoxWidth runs at once with the new view,
        /// so the box narrows to the layout width minus 240 while the strip shrinks.
        /// </summary>
        private void btnPhotoView_Click(object sender, RoutedEventArgs e)
        {
            if (_photoView != PhotoPageView.Parallel)
            {
                _photoView = PhotoPageView.Parallel;
                _previousView = _photoView;

                // The view change and selection are applied after the strip finishes shrinking, so
                // the glow lands on the narrowed layout. The handler removes itself, so it runs
                // once for each switch.
                EventHandler shifted = null;
                shifted = delegate(object s, EventArgs a)
                {
                    sbShiftWrapPnl.Completed -= shifted;
                    AdjustElementsByView();
                    
                    // Only a collapsed box is given the current photo here; a box that is still
                    // showing, as when coming back from Single view, keeps the photo it displays.
                    if (thePhotoBox.Visibility == Visibility.Collapsed)
                    {
                        thePhoto.TransitionToIndex(_currentPhotoIdx);
                    }
                    SetPhotoIconSelection(_currentPhotoIdx);
                };
                sbShiftWrapPnl.Completed += shifted;
                sbShiftWrapPnl.Begin();

                ChangePhotoBoxWidth();

                foreach (PhotoIcon icon in wpPhotos.Children)
                {
                    icon.PhotoSize = _photoShrinkSize;
                    icon.TitleVisibility = Visibility.Collapsed;
                    icon.PhotoBorder = new Thickness(0);
                }

                // 64 falls in the up-to-75 band, so the icons switch to square images with 3 px
                // margins unless that band is already loaded.
                AdjustPhotoSource(_photoShrinkSize);

                AppSession.SetValue("PhotoView", _photoView);
            }
        }

        /// <summary>
        /// Full-width single photo. _previousView is left alone, so the close button returns to
        /// whichever of Thumbnail or Parallel last set it.
        /// </summary>
        private void btnBigView_Click(object sender, RoutedEventArgs e)
        {
            if (_photoView != PhotoPageView.Single)
            {
                _photoView = PhotoPageView.Single;

                AdjustElementsByView();

                if (thePhotoBox.Visibility == Visibility.Collapsed)
                {
                    thePhoto.TransitionToIndex(_currentPhotoIdx);
                }
            }
        }

        /// <summary>
        /// A click stops the slideshow and is ignored while thePhoto is mid-transition, so the
        /// index and the shown photo stay in step. _previousView is recorded before the view
        /// changes, so closing returns to the view the click came from; a click in Thumbnail view
        /// opens Single view instead of changing the large photo.
        /// </summary>
        private void PhotoIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            StopSlideShow();
            if (!thePhoto.IsInTransition)
            {
                ClearPhotoIconSelection(_currentPhotoIdx);

                PhotoIcon pi = (PhotoIcon)sender;
                // Clicking the fourth icon gives index 3; an icon not found in wpPhotos gives 0.
                _currentPhotoIdx = FindPhotoIndex(pi);
                SetPhotoIconSelection(_currentPhotoIdx);

                _previousView = _photoView;

                if (_photoView == PhotoPageView.Thumbnail)
                {
                    btnBigView_Click(null, null);
                    return;
                }

                if (_photoView == PhotoPageView.Parallel)
                {
                    thePhoto.TransitionToIndex(_currentPhotoIdx);
                }
            }
        }

        /// <summary>
        /// The null check covers ValueChanged arriving while InitializeComponent sets up the
        /// slider, before the field is assigned.
        /// </summary>
        private void iconSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (iconSlider != null)
            {
                AdjustPhotoSource(iconSlider.Value);
                AppSession.SetValue("SliderValue", iconSlider.Value);
            }
        }

        private void imgLogo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Home is reached through the fade-out, which navigates only when the fade completes.
            OnLeavingAnimation(AppSession.HomeUri);
        }
        #endregion
        #region "  Person's Event Handler..."
        /// <summary>
        /// These hover panels show while the pointer is over them and hide when it leaves.
        /// </summary>
        private void person_MouseEnter(object sender, MouseEventArgs e)
        {
            person.Show();
        }

        private void person_MouseLeave(object sender, MouseEventArgs e)
        {
            person.Hide();
        }

        private void logoPnl_MouseEnter(object sender, MouseEventArgs e)
        {
            about.Show();
        }

        private void logoPnl_MouseLeave(object sender, MouseEventArgs e)
        {
            about.Hide();
        }

        private void setInfo_MouseEnter(object sender, MouseEventArgs e)
        {
            setInfo.Show();
        }

        private void setInfo_MouseLeave(object sender, MouseEventArgs e)
        {
            setInfo.Hide();
        }
        #endregion
        #region "  Pager's Event Handler..."
        /// <summary>
        /// Reloads whatever page pager.CurrentPage holds after the pager's own click.
        /// </summary>
        private void pager_PagerClick(object sender, EventArgs e)
        {
            LoadPageAction(true);
        }

        private void btnPagePrev_Click(object sender, RoutedEventArgs e)
        {
            // forward is true here, so a page reached with the arrow starts at its first photo,
            // unlike PhotoBoxGoPrev, which lands on the last one.
            GotoPageAction(pager.CurrentPage - 1, true);
        }

        private void btnPageNext_Click(object sender, RoutedEventArgs e)
        {
            GotoPageAction(pager.CurrentPage + 1, true);
        }
        #endregion
        #region "  PhotoBox's Event Handler..."
        private void btnPhotoPrev_Click(object sender, RoutedEventArgs e)
        {
            PhotoBoxGoPrev();
        }

        private void btnPhotoPlay_Click(object sender, RoutedEventArgs e)
        {
            ToggleSlideShow();
        }

        private void btnPhotoNext_Click(object sender, RoutedEventArgs e)
        {
            PhotoBoxGoNext();
        }

        /// <summary>
        /// Only the sign of Delta counts: scrolling up grows Parallel into Single and scrolling
        /// down shrinks Single back to Parallel; Thumbnail view ignores the wheel.
        /// </summary>
        private void thePhoto_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delta: -120 / 120
            if (e.Delta > 0)
            {
                if (_photoView == PhotoPageView.Parallel)
                {
                    btnBigView_Click(null, null);
                }
            }
            else
            {
                if (_photoView == PhotoPageView.Single)
                {
                    btnPhotoView_Click(null, null);
                }
            }
        }

        private void thePhoto_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        private void thePhoto_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            
        }

        private void thePhotoBox_MouseEnter(object sender, MouseEventArgs e)
        {
            // Show and hide of the box controls are storyboards; the mouse-move timer can also
            // hide them.
            sbShowPhotoBoxCtrl.Begin();
        }

        private void thePhotoBox_MouseLeave(object sender, MouseEventArgs e)
        {
            sbHidePhotoBoxCtrl.Begin();
        }

        private void thePhotoBox_MouseMove(object sender, MouseEventArgs e)
        {
            // Stop followed by Start resets the countdown, so the controls hide only after a full
            // interval with no movement.
            _mouseMoveTimer.Stop();
            _mouseMoveTimer.Start();
            sbShowPhotoBoxCtrl.Begin();
        }

        /// <summary>
        /// Keys arrive only while thePhoto has focus, which the navigation and slideshow methods
        /// restore by calling thePhoto.Focus().
        /// </summary>
        private void thePhoto_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                PhotoBoxGoNext();
            }
            else if (e.Key == Key.Left)
            {
                PhotoBoxGoPrev();
            }
            else if (e.Key == Key.Space)
            {
                ToggleSlideShow();
            }
            else if (e.Key == Key.I)
            {
                btnTitleInfo_Click(null, null);
            }
        }

        private void btnTitleInfo_Click(object sender, RoutedEventArgs e)
        {
            // Exactly 1 counts as shown; any other opacity, including one partway through a
            // storyboard, is treated as hidden and starts the show storyboard.
            if (boxTitle.Opacity == 1)
            {
                sbHidePhotoBoxTitle.Begin();
                _showPhotoTitle = false;
            }
            else
            {
                sbShowPhotoBoxTitle.Begin();
                _showPhotoTitle = true;
            }
            // The choice is saved so ReadyLoadPhotos can reapply it when the next page or visit
            // loads.
            AppSession.SetValue("ShowPhotoTitle", _showPhotoTitle);
        }

        private void btnClosePhotoBox_Click(object sender, RoutedEventArgs e)
        {
            // Returns to the view saved in _previousView; when it holds Single, neither branch
            // runs.
            if (_previousView == PhotoPageView.Thumbnail)
            {
                btnThumbView_Click(null, null);
            }
            else if (_previousView == PhotoPageView.Parallel)
            {
                btnPhotoView_Click(null, null);
            }
        }

        private void BoxCtrl_MouseEnter(object sender, MouseEventArgs e)
        {
            // Read by the mouse-move timer's tick.
            _isMouseOverBoxCtrl = true;
        }

        private void BoxCtrl_MouseLeave(object sender, MouseEventArgs e)
        {
            _isMouseOverBoxCtrl = false;
        }

        private void PhotoFlickrHome_Click(object sender, RoutedEventArgs e)
        {
            // The FlickrPhoto of the selected photo lives in the Tag of the icon at
            // _currentPhotoIdx; its page opens in a new browser window.
            PhotoIcon pi = (PhotoIcon)wpPhotos.Children[_currentPhotoIdx];
            FlickrPhoto fp = (FlickrPhoto)pi.Tag;
            HtmlPage.Window.Navigate(new Uri(fp.PageUrl, UriKind.RelativeOrAbsolute), "_blank");
        }

        private void sliderTimer_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sliderTimer != null)
            {
                // Changing the interval of a running timer takes effect for the next tick, so the
                // slideshow speed follows the slider at once.
                _slidershowTimer.Interval = TimeSpan.FromSeconds(sliderTimer.Value);
            }
        }
        #endregion

        #region "  Private Function..."

        /// <summary>
        /// Stops loading, the slideshow and the controls' hide timer and hides the content, then
        /// fades out. Navigation happens only when the fade completes, so the animation always
        /// finishes before the page changes.
        /// </summary>
        private void OnLeavingAnimation(Uri gotoUri)
        {
            // Cancelling the worker stops any further icons from being queued once it next checks
            // for cancellation.
            StopLoadPhotos();
            StopSlideShow();
            _mouseMoveTimer.Stop();
            wpPhotos.Visibility = Visibility.Collapsed;
            thePhotoBox.Visibility = Visibility.Collapsed;
            about.Hide();

            sbDisappear.Completed += delegate(object e, EventArgs p)
            {
                this.NavigationService.Navigate(gotoUri);
            };
            sbDisappear.Begin();
        }

        /// <summary>
        /// Nothing happens when the target is already the current page. For example, on page 3 the
        /// next arrow moves the pager to 4 and then loads it; forward decides whether selection
        /// starts at the first or last photo.
        /// </summary>
        private void GotoPageAction(int goPage, bool forward)
        {
            if (pager.CurrentPage != goPage)
            {
                pager.GotoPage(goPage);
                LoadPageAction(forward);
            }
        }

        /// <summary>
        /// Fetches pager.CurrentPage and, in the callback, hides both page arrows, which the
        /// worker's completion handler shows again through AdjustPageArrows, and then starts the
        /// icon build. BeginLoadPhotos does nothing while an earlier build is still running.
        /// </summary>
        private void LoadPageAction(bool forward)
        {
            PhotoLoadingIndicator(true);

            LoadPhotosByPage(pager.CurrentPage, (FlickrResponse e) =>
            {
                btnPagePrev.Visibility = Visibility.Collapsed;
                btnPageNext.Visibility = Visibility.Collapsed;

                BeginLoadPhotos(null);
                // Going back from page 3 to page 2 with a page size of 90 selects index 89, the
                // last photo of a full page.
                _currentPhotoIdx = forward ? 0 : _pageSize - 1;
                thePhoto.TransitionToIndex(_currentPhotoIdx);

                // Scroll up to top
                scrollViewer.ScrollToTop();
            });
        }

        private void AdjustPageArrows()
        {
            // Each arrow is shown only when the pager can move that way, so the buttons never ask
            // for a page before the first or after the last.
            btnPagePrev.Visibility = pager.CanGoPrevious ? Visibility.Visible : Visibility.Collapsed;
            btnPageNext.Visibility = pager.CanGoNext ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Advances one photo, or moves to another page at the end of the current one; it does
        /// nothing while a transition is running. On page 2 of 3 at index 89, page 3 loads starting
        /// at index 0. The last page can hold fewer than 90 photos, so its end is found from
        /// FlickrPhotoList.Count rather than _pageSize.
        /// </summary>
        private void PhotoBoxGoNext()
        {
            thePhoto.Focus();
            if (thePhoto.IsInTransition)
            {
                return;
            }
            else
            {
                if (!pager.IsLastPage && _currentPhotoIdx == _pageSize - 1)
                {
                    GotoPageAction(pager.CurrentPage + 1, true);
                }
                else if (pager.IsLastPage && _currentPhotoIdx == thePhoto.FlickrPhotoList.Count - 1)
                {
                    if (_isSlideShowForever)
                    {   // Goto First Page
                        // With more than one page the wrap reloads page 1; with only one page the
                        // index comes from TransitionToNext within the same list.
                        if (!pager.IsFirstPage)
                        {
                            GotoPageAction(1, true);
                        }
                        else
                        {
                            ClearPhotoIconSelection(_currentPhotoIdx);
                            _currentPhotoIdx = thePhoto.TransitionToNext();
                            SetPhotoIconSelection(_currentPhotoIdx);
                        }
                    }
                    else
                    {   // Stop
                        // Without wrapping, the slideshow stops at the end and a Single view
                        // closes back to Parallel.
                        StopSlideShow();
                        if (_photoView != PhotoPageView.Parallel)
                        {   // Close the Photo box
                            btnPhotoView_Click(null, null);
                        }
                    }
                }
                else
                {
                    ClearPhotoIconSelection(_currentPhotoIdx);
                    // TransitionToNext returns the new index, so the selection glow follows the
                    // photo actually shown.
                    _currentPhotoIdx = thePhoto.TransitionToNext();
                    SetPhotoIconSelection(_currentPhotoIdx);
                }
            }
        }

        /// <summary>
        /// Steps back one photo; it does nothing during a transition. At index 0 with an earlier
        /// page, that page loads with forward false and selection on its last photo; at index 0 on
        /// page 1 the slideshow stops and a Single view returns to Parallel.
        /// </summary>
        private void PhotoBoxGoPrev()
        {
            thePhoto.Focus();
            if (thePhoto.IsInTransition)
            {
                return;
            }
            else
            {
                if (_currentPhotoIdx == 0 && pager.CurrentPage > 1)
                {
                    GotoPageAction(pager.CurrentPage - 1, false);
                }
                else if (_currentPhotoIdx == 0 && pager.CurrentPage == 1)
                {   // Stop
                    StopSlideShow();
                    if (_photoView != PhotoPageView.Parallel)
                    {   // Close the Photo box
                        btnPhotoView_Click(null, null);
                    }
                }
                else
                {
                    ClearPhotoIconSelection(_currentPhotoIdx);
                    _currentPhotoIdx = thePhoto.TransitionToPrev();
                    SetPhotoIconSelection(_currentPhotoIdx);
                }
            }
        }

        private void ToggleSlideShow()
        {
            // The timer's IsEnabled is the only slideshow state, so this toggle and the play
            // button always agree with it.
            if (_slidershowTimer.IsEnabled)
            {
                StopSlideShow();
            }
            else
            {
                StartSlideShow();
            }
        }

        /// <summary>
        /// Only acts when the timer is stopped: the button switches to the pause image, the play
        /// image flashes, and the interval controls appear.
        /// </summary>
        private void StartSlideShow()
        {
            thePhoto.Focus();
            if (!_slidershowTimer.IsEnabled)
            {
                _slidershowTimer.Start();
                iconPlayPause.Source = new BitmapImage(new Uri("/SLPhotos;Component/Images/pause.png", UriKind.Relative));
                icoFlashing.Flash(new BitmapImage(new Uri("/SLPhotos;Component/Images/play.png", UriKind.Relative)));
                boxSlideShowTimeCtrls.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Safe to call when no slideshow is running because of the IsEnabled guard, which is why
        /// many navigation paths call it freely.
        /// </summary>
        private void StopSlideShow()
        {
            thePhoto.Focus();
            if (_slidershowTimer.IsEnabled)
            {
                _slidershowTimer.Stop();
                iconPlayPause.Source = new BitmapImage(new Uri("/SLPhotos;Component/Images/play.png", UriKind.Relative));
                icoFlashing.Flash(new BitmapImage(new Uri("/SLPhotos;Component/Images/pause.png", UriKind.Relative)));
                boxSlideShowTimeCtrls.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// idx must be a valid index into wpPhotos.Children; the icon loses its glow and border.
        /// </summary>
        private void ClearPhotoIconSelection(int idx)
        {
            PhotoIcon pi = (PhotoIcon)wpPhotos.Children[idx];
            pi.Effect = null;
            pi.PhotoBorder = new Thickness(0);
            pi.PhotoBorderColor = new SolidColorBrush(Colors.White);
        }

        /// <summary>
        /// Always scrolls the icon into view, but draws the yellow glow and 4 px border only in
        /// Parallel view. When the title panel is visible it fills it from the photo's Tag,
        /// HTML-decoding the title and the trimmed description, which goes on a line of its own
        /// only when it is non-empty.
        /// </summary>
        private void SetPhotoIconSelection(int idx)
        {
            PhotoIcon pi = (PhotoIcon)wpPhotos.Children[idx];
            ScrollPhotoIntoToView(pi);
            if (_photoView == PhotoPageView.Parallel)
            {
                pi.Effect = UIUtil.NewGlowEffect(Colors.Yellow, 10);
                pi.PhotoBorder = new Thickness(4);
                pi.PhotoBorderColor = new SolidColorBrush(Colors.Yellow);
            }

            if (boxTitle.Visibility == Visibility.Visible)
            {
                FlickrPhoto fp = (FlickrPhoto)pi.Tag;
                txtThePhotoTitle.Inlines.Clear();
                txtThePhotoTitle.Inlines.Add(new Run { Text = HttpUtility.HtmlDecode(fp.Title) });
                if (!String.IsNullOrEmpty(fp.Description))
                {
                    txtThePhotoTitle.Inlines.Add(new LineBreak());
                    txtThePhotoTitle.Inlines.Add(new Run { Text = HttpUtility.HtmlDecode(fp.Description.Trim()) });
                }
                imgPhotoBuddy.Source = new BitmapImage(new Uri(fp.BuddyIcon, UriKind.RelativeOrAbsolute));
                lnkPhotoUserName.Content = fp.UserName;
                // The owner's name links to that user's set list page.
                lnkPhotoUserName.NavigateUri = AppSession.GetUserSetsUri(fp.UserID);
            }
        }

        private void ScrollPhotoIntoToView(PhotoIcon pi)
        {
            // The scroll is animated over one second.
            scrollViewer.ScrollIntoView(pi, 0, 5, new Duration(TimeSpan.FromSeconds(1)));
        }

        private Visibility IsVisible(bool yes)
        {
            // Maps true to Visible and false to Collapsed, for the loading indicator and reload
            // button.
            return (yes == false) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void InitSliderShowTimer()
        {
            // Starts at 5 seconds until sliderTimer changes it. Each tick goes through
            // PhotoBoxGoNext, so the same page-change, wrap and stop rules apply to the slideshow.
            _slidershowTimer.Interval = TimeSpan.FromSeconds(5);
            _slidershowTimer.Tick +=
                new EventHandler(delegate(object e, EventArgs p)
                {
                    PhotoBoxGoNext();
                });
        }

        private void InitMouseMoveTimer()
        {
            this._mouseMoveTimer.Interval = TimeSpan.FromSeconds(_slideShowSecond);
            // The timer runs from Loaded on, and each tick hides the box controls unless the
            // pointer is on them.
            this._mouseMoveTimer.Tick +=
                new EventHandler(delegate(object e, EventArgs p)
                {
                    if (!_isMouseOverBoxCtrl)
                    {
                        sbHidePhotoBoxCtrl.Begin();
                    }
                });
            _mouseMoveTimer.Start();
        }

        /// <summary>
        /// DoWork runs on a worker thread, so every UI change is posted through
        /// Dispatcher.BeginInvoke: first clearing the panel, then one icon per photo in list order.
        /// Cancellation is checked before each photo. The completion handler switches the loading
        /// indicator off, marks the selected icon and sets the page arrows.
        /// </summary>
        private void InitPhotosBGWorker()
        {
            backWorker.WorkerSupportsCancellation = true;
            backWorker.DoWork += new DoWorkEventHandler(delegate(object sender, DoWorkEventArgs e)
            {
                BackgroundWorker cancelWorker = sender as BackgroundWorker;
                if (thePhoto.FlickrPhotoList != null)
                {
                    base.Dispatcher.BeginInvoke(() =>
                    {
                        // Scroll Panel Up And Clear Photos
                        scrollViewer.ScrollToTop();
                        wpPhotos.Children.Clear();
                        icoCenterLoading.Visibility = Visibility.Collapsed;
                    });

                    for (int i = 0; i < thePhoto.FlickrPhotoList.Count; i++)
                    {
                        // fp is a new local on each pass, so each queued action builds the icon
                        // for its own photo instead of sharing a loop variable.
                        FlickrPhoto fp = thePhoto.FlickrPhotoList[i];
                        if (cancelWorker.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        else
                        {
                            base.Dispatcher.BeginInvoke(() =>
                            {
                                #region "  Gen thumbnail..."
                                PhotoIcon pi = new PhotoIcon();
                                pi.PhotoTitle = fp.Title;
                                pi.Tag = fp;
                                // The Media value is compared in lower case, so "Video" and
                                // "video" both mark the icon as a video.
                                pi.IsVideo = (fp.Media.ToLower() == "video") ? true : false;
                                pi.Foreground = new SolidColorBrush(Colors.White);
                                pi.IconAppearEffect = PhotoIconAppearEffect.Flip;
                                pi.Cursor = Cursors.Hand;
                                // Bind thumbnail's size with the slider...
                                Binding bind = new Binding("Value");
                                bind.Mode = BindingMode.OneWay;
                                bind.Source = iconSlider;
                                pi.SetBinding(PhotoIcon.PhotoSizeProperty, bind);
                                #endregion

                                #region "  Adjust thumbnail display by view..."
                                // Set thumbnail size...
                                if (_photoView == PhotoPageView.Thumbnail)
                                {
                                    pi.PhotoSize = iconSlider.Value;
                                    pi.Margin = new Thickness(12);
                                    pi.PhotoBorder = new Thickness(2);
                                }
                                else if (_photoView == PhotoPageView.Parallel)
                                {
                                    pi.TitleVisibility = Visibility.Collapsed;
                                    pi.PhotoSize = _photoShrinkSize;
                                    pi.Margin = new Thickness(3);
                                    pi.PhotoBorder = new Thickness(0);
                                }
                                // SetPhotoIconSource also sets the margin by size band, so a
                                // Thumbnail icon at 150 ends with 12 and a Parallel icon at 64
                                // with 3.
                                SetPhotoIconSource(pi, pi.PhotoSize);
                                #endregion

                                pi.MouseLeftButtonUp += new MouseButtonEventHandler(PhotoIcon_MouseLeftButtonUp);

                                // Icons are added in list order, so wpPhotos.Children[i] matches
                                // FlickrPhotoList[i].
                                wpPhotos.Children.Add(pi);
                            });
                            // The pause paces the posting on the worker thread: 90 photos take at
                            // least about 0.9 seconds, and the icons appear one after another.
                            System.Threading.Thread.Sleep(10);
                        }
                    }
                }
            });
            backWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                // This also runs after a cancelled build, so the indicator is switched off and
                // _currentPhotoIdx must still be a valid index into the icons that exist.
                PhotoLoadingIndicator(false);
                SetPhotoIconSelection(_currentPhotoIdx);
                AdjustPageArrows();
            });
        }

        private int FindPhotoIndex(PhotoIcon pi)
        {
            // Linear search by reference; returns 0 when the icon is not in the panel.
            for (int i = 0; i < wpPhotos.Children.Count; i++)
            {
                if (pi == wpPhotos.Children[i])
                {
                    return i;
                }
            }
            return 0;
        }

        private void PhotoLoadingIndicator(bool isLoading)
        {
            // While loading, the page shows the wait cursor and spinner and hides the reload
            // button.
            this.Cursor = (isLoading == true) ? Cursors.Wait : Cursors.Arrow;
            icoPhotoLoading.Visibility = IsVisible(isLoading);
            btnReload.Visibility = IsVisible(!isLoading);
        }

        private void InitPhotoView()
        {
            // Strip width first, then elements, then the current photo goes into the box.
            scrollViewer.Width = _photoPnlShrinkValue;
            AdjustElementsByView();
            thePhoto.TransitionToIndex(_currentPhotoIdx);
        }
        private void InitThumbView()
        {
            // The grid takes the full width, and the large photo is cleared because it is hidden
            // in this view.
            scrollViewer.Width = this.LayoutRoot.ActualWidth;
            thePhoto.ResetSource();
            AdjustElementsByView();
        }
        private void InitSingleView()
        {
            AdjustElementsByView();
            // Single view shows the current photo at full width.
            thePhoto.TransitionToIndex(_currentPhotoIdx);
        }

        /// <summary>
        /// Runs ChangePhotoBoxWidth first, then clears the glow on all three view buttons and puts
        /// it back on the active one. The photo box storyboards start only when its visibility must
        /// change. The size slider is enabled only in Thumbnail view, at 0.7 opacity, and dimmed to
        /// 0.1 otherwise.
        /// </summary>
        private void AdjustElementsByView()
        {
            btnPhotoView.Effect = null;
            btnThumbView.Effect = null;
            btnBigView.Effect = null;

            ChangePhotoBoxWidth();

            if (_photoView == PhotoPageView.Thumbnail)
            {
                if (thePhotoBox.Visibility == Visibility.Visible)
                {
                    sbHidePhotoBox.Begin();
                }
                btnThumbView.Effect = UIUtil.NewGlowEffect(Colors.Yellow, 10);
                iconSlider.IsEnabled = true;
                iconSlider.Opacity = 0.7;
            }
            else if (_photoView == PhotoPageView.Parallel)
            {
                if (thePhotoBox.Visibility == Visibility.Collapsed)
                {
                    sbShowPhotoBox.Begin();
                }
                btnPhotoView.Effect = UIUtil.NewGlowEffect(Colors.Yellow, 10);
                iconSlider.IsEnabled = false;
                iconSlider.Opacity = 0.1;
            }
            else if (_photoView == PhotoPageView.Single)
            {
                if (thePhotoBox.Visibility == Visibility.Collapsed)
                {
                    sbShowPhotoBox.Begin();
                }
                btnBigView.Effect = UIUtil.NewGlowEffect(Colors.Yellow, 10);
                iconSlider.IsEnabled = false;
                iconSlider.Opacity = 0.1;
            }
        }

        /// <summary>
        /// Sets the box's target width and starts the scale storyboard: the layout width minus 240
        /// in Parallel view, so 1000 gives 760, and the full width otherwise. Single view also
        /// removes margins, darkens the background, hides the toolbar, dims and disables the logo
        /// and shows the close button; the other two views undo these.
        /// </summary>
        private void ChangePhotoBoxWidth()
        {
            if (_photoView == PhotoPageView.Parallel)
            {
                sbScalePhotoBoxWidth.Value = this.LayoutRoot.ActualWidth - _photoPnlShrinkValue;
                sbScalePhotoBox.Begin();
                thePhotoContainer.Margin = new Thickness(15);
                sbRestorePhotoBoxBackground.Begin();
                thePhotoBox.Margin = new Thickness(0, 40, 0, 0);
                cntToolbar.Visibility = Visibility.Visible;
                imgLogo.Opacity = 1;
                imgLogo.IsHitTestVisible = true;
                btnClosePhotoBox.Visibility = Visibility.Collapsed;
            }
            else if (_photoView == PhotoPageView.Single)
            {
                sbScalePhotoBoxWidth.Value = this.LayoutRoot.ActualWidth;
                sbScalePhotoBox.Begin();
                thePhotoContainer.Margin = new Thickness(0);
                sbDarkenPhotoBoxBackground.Begin();
                thePhotoBox.Margin = new Thickness(0);
                cntToolbar.Visibility = Visibility.Collapsed;
                imgLogo.Opacity = 0.4;
                imgLogo.IsHitTestVisible = false;
                btnClosePhotoBox.Visibility = Visibility.Visible;
            }
            else if (_photoView == PhotoPageView.Thumbnail)
            {
                sbScalePhotoBoxWidth.Value = this.LayoutRoot.ActualWidth;
                sbScalePhotoBox.Begin();
                thePhotoContainer.Margin = new Thickness(0);
                sbRestorePhotoBoxBackground.Begin();
                thePhotoBox.Margin = new Thickness(0, 40, 0, 0);
                cntToolbar.Visibility = Visibility.Visible;
                imgLogo.Opacity = 1;
                imgLogo.IsHitTestVisible = true;
                btnClosePhotoBox.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows the user area and builds a FlickrPerson from the response's person element for the
        /// name and buddy icon. Set mode first fetches the set's info, because the set's title,
        /// owner and page count are needed before its photos load; the other modes load page 1 at
        /// once.
        /// </summary>
        private void AfterLoadUser(FlickrResponse fr)
        {
            tbAreaUser.Visibility = Visibility.Visible;
            person.Visibility = Visibility.Visible;

            XElement element = fr.ResponseElement.Element("person");
            _fperson = new FlickrPerson(element);

            person.Person = _fperson;

            txtUserName.Text = _fperson.UserName;
            imgBuddy.Source = new BitmapImage(new Uri(_fperson.BuddyIcon, UriKind.RelativeOrAbsolute));

            if (_photoLoadMode == PhotoLoadMode.PersonSet)
            {
                // The set id goes to the photosets info call as a "photoset_id=" parameter.
                _flickrUtil.InvokeFlickrAPI((_flickrUtil.GetMethod("flickr.photosets.getInfo",
                new String[] { "photoset_id=" + _setID })),
                AfterLoadPhotoSetInfo);
            }
            else
            {
                this.Title = "[Flickrlight] Photos by " + _fperson.UserName;
                LoadPhotosByPage(1, ReadyLoadPhotos);
            }
        }

        private void AfterLoadPhotoSetInfo(FlickrResponse fr)
        {
            // A null or failed response ends here, so nothing is loaded.
            if (fr == null || fr.IsOK == false) { return; }

            XElement element = fr.ResponseElement.Element("photoset");

            // If the set belongs to someone other than the user in the URL, the page moves to the
            // owner's sets page. Execution still continues below with this set.
            if (_fperson.UserID != element.Attribute("owner").Value)
            {
                // Change to view the right person
                this.NavigationService.Navigate(AppSession.GetUserSetsUri(element.Attribute("owner").Value));
            }

            // The set is built from the photoset element together with the person already loaded.
            _theSet = new FlickrSet(element, _fperson);
            this.Title = "[Flickrlight] " + _theSet.Title.Trim() + " by " + _fperson.UserName;

            if (!String.IsNullOrEmpty(_theSet.Description))
            {
                this.setInfo.SetDesc = _theSet.Description;
                this.setInfo.Visibility = Visibility.Visible;
                // The description box sits 230 px plus the user name's rendered width from the
                // left, so a name 100 px wide puts it at 330.
                this.setInfo.Margin = new Thickness(230 + this.txtUserName.ActualWidth, 30, 0, 0);
            }
            else
            {
                this.setInfo.Visibility = Visibility.Collapsed;
            }
            // The back-to-album button appears only in set mode, once the set info has loaded.
            btnBackToAlbum.Visibility = Visibility.Visible;

            LoadPhotosByPage(1, ReadyLoadPhotos);
        }

        /// <summary>
        /// Calls the source that matches _photoLoadMode with the same page size; pg is 1-based, as
        /// callers start at page 1. Recent and interesting photos differ only by the bool flag. A
        /// mode outside the listed cases sends no request and the callback is never called.
        /// </summary>
        private void LoadPhotosByPage(int pg, Action<FlickrResponse> callback)
        {
            PhotoLoadingIndicator(true);

            switch (_photoLoadMode)
            {
                case PhotoLoadMode.PersonSet:
                    _theSet.LoadPhotoListByPage(pg, _pageSize, callback);
                    break;
                case PhotoLoadMode.PersonRecent:
                    _fperson.SearchPhotoListByPage(pg, _pageSize, false, callback);
                    break;
                case PhotoLoadMode.PersonInterest:
                    _fperson.SearchPhotoListByPage(pg, _pageSize, true, callback);
                    break;
                case PhotoLoadMode.PersonFav:
                    _fperson.GetFavoritesByPage(pg, _pageSize, callback);
                    break;
                case PhotoLoadMode.PhotoAll:
                    _flickrUtil.QueryPhotoListByPage(_queryTerm, pg, _pageSize, true, callback);
                    break;
            }
        }

        /// <summary>
        /// For the current mode, points thePhoto at the source object's list and sets the header
        /// text, mode icon, total and page count before GeneratePager rebuilds the pager. With any
        /// photos, the icon build starts, the saved view is set up and the saved title state is
        /// reapplied; with none, the indicator goes off and a message is shown.
        /// </summary>
        private void ReadyLoadPhotos(FlickrResponse fr)
        {
            int totalPhotos = 0;
            switch (_photoLoadMode)
            {
                case PhotoLoadMode.PersonSet:
                    thePhoto.FlickrPhotoList = _theSet.PhotoList;
                    // The "#,0" format groups thousands, so 1234 is shown as "1,234".
                    txtAlbumName.Text = _theSet.Title.Trim() + " (" + _theSet.Photos.ToString("#,0") + ")";
                    imgMode.Source = new BitmapImage(new Uri("/SLPhotos;Component/Images/icoAlbum.png", UriKind.Relative));
                    totalPhotos = _theSet.Photos;
                    pager.TotalPages = _theSet.Pages;
                    break;
                case PhotoLoadMode.PersonRecent:
                    thePhoto.FlickrPhotoList = _fperson.PhotoList;
                    txtAlbumName.Text = "Photostream (" + _fperson.Photos.ToString("#,0") + ")";
                    imgMode.Source = new BitmapImage(new Uri("/SLPhotos;Component/Images/icoPhotos.png", UriKind.Relative));
                    totalPhotos = _fperson.Photos;
                    pager.TotalPages = _fperson.Pages;
                    break;
                case PhotoLoadMode.PersonInterest:
                    thePhoto.FlickrPhotoList = _fperson.PhotoList;
                    txtAlbumName.Text = "Interesting (" + _fperson.Photos.ToString("#,0") + ")";
                    imgMode.Source = new BitmapImage(new Uri("/SLPhotos;Component/Images/icoPhotoInt.png", UriKind.Relative));
                    totalPhotos = _fperson.Photos;
                    pager.TotalPages = _fperson.Pages;
                    break;
                case PhotoLoadMode.PersonFav:
                    thePhoto.FlickrPhotoList = _fperson.PhotoList;
                    txtAlbumName.Text = "Favorites (" + _fperson.Photos.ToString("#,0") + ")";
                    imgMode.Source = new BitmapImage(new Uri("/SLPhotos;Component/Images/icoPhotoFav.png", UriKind.Relative));
                    totalPhotos = _fperson.Photos;
                    pager.TotalPages = _fperson.Pages;
                    break;
                case PhotoLoadMode.PhotoAll:
                    thePhoto.FlickrPhotoList = _flickrUtil.PhotoList;
                    txtAlbumName.Text = "Search: " + _queryTerm + " (" + _flickrUtil.Photos.ToString("#,0") + ")";
                    imgMode.Source = new BitmapImage(new Uri("/SLPhotos;Component/Images/icoSearch.png", UriKind.Relative));
                    totalPhotos = _flickrUtil.Photos;
                    pager.TotalPages = _flickrUtil.Pages;
                    break;
            }
            pager.GeneratePager();

            if (totalPhotos > 0)
            {
                BeginLoadPhotos(fr);

                if (_photoView == PhotoPageView.Thumbnail)
                {
                    InitThumbView();
                }
                else if (_photoView == PhotoPageView.Parallel)
                {
                    InitPhotoView();
                }
                else
                {
                    InitSingleView();
                }

                if (_showPhotoTitle)
                {
                    sbShowPhotoBoxTitle.Begin();
                }
                else
                {
                    sbHidePhotoBoxTitle.Begin();
                }
            }
            else
            {
                PhotoLoadingIndicator(false);
                MessageBox.Show("No photos found.");
            }
        }

        private void BeginLoadPhotos(FlickrResponse fr)
        {
            // While an earlier build is still running, no new one is started.
            if (!backWorker.IsBusy)
            {
                PhotoLoadingIndicator(true);
                backWorker.RunWorkerAsync();
            }
        }

        private void StopLoadPhotos()
        {
            // CancelAsync is requested only once; DoWork sees it before its next photo and ends
            // with e.Cancel set.
            if (backWorker.IsBusy && !backWorker.CancellationPending)
            {
                backWorker.CancelAsync();
            }
        }

        /// <summary>
        /// Reloads every icon's image for a size band: up to 75 uses square images with 3 px
        /// margins, above 75 up to 240 small images, above 240 up to 500 medium images, the last
        /// two with 12 px margins. It returns early when the band equals _currentSizeLevel, so
        /// moving the slider from 120 to 200 reloads nothing. A size above 500 matches no band and
        /// leaves the icons as they are.
        /// </summary>
        private void AdjustPhotoSource(double size)
        {
            #region "  Size 75px LOD1"
            if (size <= 75)
            {
                if (_currentSizeLevel == 1) { return; }
                _currentSizeLevel = 1;
                foreach (PhotoIcon pi in wpPhotos.Children)
                {
                    FlickrPhoto fp = (FlickrPhoto)pi.Tag;
                    pi.Margin = new Thickness(3);
                    pi.Source = new BitmapImage(new Uri(fp.SourceSquareUrl, UriKind.Absolute));
                }
            }
            #endregion
            #region "  Size 240px LOD2"
            if (size > 75 && size <= 240)
            {
                if (_currentSizeLevel == 2) { return; }
                _currentSizeLevel = 2;
                foreach (PhotoIcon pi in wpPhotos.Children)
                {
                    FlickrPhoto fp = (FlickrPhoto)pi.Tag;
                    pi.Margin = new Thickness(12);
                    pi.Source = new BitmapImage(new Uri(fp.SourceSmallUrl, UriKind.Absolute));
                }
            }
            #endregion
            #region "  Size 500px LOD3"
            else if (size > 240 && size <= 500)
            {
                if (_currentSizeLevel == 3) { return; }
                _currentSizeLevel = 3;
                foreach (PhotoIcon pi in wpPhotos.Children)
                {
                    FlickrPhoto fp = (FlickrPhoto)pi.Tag;
                    pi.Margin = new Thickness(12);
                    pi.Source = new BitmapImage(new Uri(fp.SourceMediumUrl, UriKind.Absolute));
                }
            }
            #endregion
        }

        /// <summary>
        /// The same bands as AdjustPhotoSource for a single new icon, without the early return. It
        /// records the band in _currentSizeLevel so a later AdjustPhotoSource call skips a band the
        /// icons already use.
        /// </summary>
        private void SetPhotoIconSource(PhotoIcon pi, double size)
        {
            #region "  Size 75px LOD1"
            if (size <= 75)
            {
                _currentSizeLevel = 1;
                FlickrPhoto fp = (FlickrPhoto)pi.Tag;
                pi.Margin = new Thickness(3);
                pi.Source = new BitmapImage(new Uri(fp.SourceSquareUrl, UriKind.Absolute));
            }
            #endregion
            #region "  Size 240px LOD2"
            if (size > 75 && size <= 240)
            {
                _currentSizeLevel = 2;
                FlickrPhoto fp = (FlickrPhoto)pi.Tag;
                pi.Margin = new Thickness(12);
                pi.Source = new BitmapImage(new Uri(fp.SourceSmallUrl, UriKind.Absolute));
            }
            #endregion
            #region "  Size 500px LOD3"
            else if (size > 240 && size <= 500)
            {
                _currentSizeLevel = 3;
                FlickrPhoto fp = (FlickrPhoto)pi.Tag;
                pi.Margin = new Thickness(12);
                pi.Source = new BitmapImage(new Uri(fp.SourceMediumUrl, UriKind.Absolute));
            }
            #endregion
        }

        #endregion

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Shows or hides the search panel.
            searchPnl.Toggle();
        }
    }
}
