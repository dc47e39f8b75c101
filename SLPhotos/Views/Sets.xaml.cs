/*
 * Shows a Flickr user's photosets as a paged grid of album icons. Navigation supplies a uid, and
 * on Loaded a new uid is loaded: a value containing "@" goes straight to GetUserInfo, and anything
 * else is first resolved by username to an id. Once the person is known, GetFlickrSets requests
 * the set list and GetFlickrSetDone fills _sets, builds the pager and fills the panel. A
 * BackgroundWorker walks the current page's slice of _sets and hands icon creation to the UI
 * thread. Choosing another page while a fill runs cancels it, and its completion restarts the fill
 * for the new page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using SLPhotos.Codes;
using SLPhotos.Controls.Flickr;
using SLPhotos.Controls.Util;
using SLPhotos.UC;
using SLPhotos;

using SLPhotos.Controls.UI;
namespace SLPhotos.Views
{
    public partial class Sets
    {
        /// <summary>
        /// Assigned only when a user-info response succeeds; GetFlickrSets and album clicks
        /// dereference it.
        /// </summary>
        private FlickrPerson _fperson;
        private BackgroundWorker backWorker = new BackgroundWorker();
        private FlickrUtility _flickrUtil = new FlickrUtility();
        private List<FlickrSet> _sets = new List<FlickrSet>();
        /// <summary>
        /// The uid last loaded, so a return to the cached page with the same uid does not fetch
        /// again.
        /// </summary>
        private string _cachedUID = "";
        /// <summary>
        /// Sets per page; used both for the pager's page count and for the worker's index slice.
        /// </summary>
        private int _pageSize = 60;
        /// <summary>
        /// Starts as the query-string uid and is replaced by the resolved nsid after a username
        /// lookup.
        /// </summary>
        private string _flickrUID = "";

        public Sets()
        {
            InitializeComponent();
            InitPhotosBGWorker();
            this.Loaded += new RoutedEventHandler(Sets_Loaded);
            this.SizeChanged += new SizeChangedEventHandler(Sets_SizeChanged);
            // Keeps this page instance across navigations, so _cachedUID, _sets and the panel
            // survive a return visit.
            this.NavigationCacheMode = System.Windows.Navigation.NavigationCacheMode.Enabled;
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Only records the uid; the fetch is started from Sets_Loaded.
            _flickrUID = AppSession.GetQueryString(this.NavigationContext, "uid");
        }

        private void Sets_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty uid is still recorded as cached but starts no request.
            if (_cachedUID != _flickrUID)
            {
                AlbumLoadingIndicator(false);
                _cachedUID = _flickrUID;
                if (!string.IsNullOrEmpty(_flickrUID))
                {
                    if (_flickrUID.Contains("@"))
                    {
                        GetUserInfoLoadSets();
                    }
                    else
                    {
                        GetUserNameInfoLoadSets();
                    }
                }
            }
        }

        private void GetUserInfoLoadSets()
        {
            _flickrUtil.GetUserInfo(_flickrUID,
                (fr) =>
                {
                    if (fr != null && fr.IsOK)
                    {
                        // GetFlickrSets reads _fperson, which is assigned a few lines below, so it
                        // is passed to DelayInvoke with a 10 ms span instead of being called
                        // inline.
                        Utility.DelayInvoke(TimeSpan.FromMilliseconds(10), GetFlickrSets);
                        var pe = fr.ResponseElement.Element("person");
                        _fperson = new FlickrPerson(pe);
                        person.Person = _fperson;
                        this.Title = "[Flickrlight] Photosets of " + _fperson.UserName;
                    }
                    else if (fr != null && !fr.IsOK)
                    {
                        // A null response is ignored; only a response that is not OK shows its
                        // error.
                        MessageBox.Show(fr.ErrorMessage);
                    }
                });
        }

        private void GetUserNameInfoLoadSets()
        {
            _flickrUtil.FindByUsername(
                    _flickrUID,
                    (fr) =>
                    {
                        if (fr != null && fr.IsOK)
                        {
                            // Swaps the username for the nsid from the user element and continues
                            // as if an id had been given; _cachedUID keeps the username.
                            _flickrUID = FlickrResponse.GetVal(fr.ResponseElement.Element("user").Attribute("nsid"));
                            GetUserInfoLoadSets();
                        }
                        else if (fr != null && !fr.IsOK)
                        {
                            MessageBox.Show(fr.ErrorMessage);
                        }
                    });
        }

        void Sets_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Casts every child to AlbumIcon, so wpAlbums must hold only album icons.
            foreach (AlbumIcon p in wpAlbums.Children)
            {
                p.RunShake();
            }
        }

        private void imgAuth_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AuthWindow aw = new AuthWindow();
            aw.Show();
        }

        private void btnFullscreen_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Host.Content.IsFullScreen = !Application.Current.Host.Content.IsFullScreen;
        }

        private void btnReload_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing until user info has arrived and _fperson is set.
            if (_fperson != null)
            {
                GetFlickrSets();
            }
        }

        private void AlbumIcon_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Expects each icon's Tag to hold its FlickrSet; the target uses the person's id and
            // the set id.
            FlickrSet set = (FlickrSet)((AlbumIcon)sender).Tag;
            this.NavigationService.Navigate(AppSession.GetUserSetPhotosUri(_fperson.UserID, set.ID));
        }

        private void imgLogo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.NavigationService.Navigate(AppSession.HomeUri);
        }

        private void pager_PagerClick(object sender, EventArgs e)
        {
            LoadPageAction();
        }

        private void btnPagePrev_Click(object sender, RoutedEventArgs e)
        {
            GotoPageAction(pager.CurrentPage - 1);
        }

        private void btnPageNext_Click(object sender, RoutedEventArgs e)
        {
            GotoPageAction(pager.CurrentPage + 1);
        }

        private void GotoPageAction(int goPage)
        {
            // Re-selecting the current page does nothing; other targets are left to
            // pager.GotoPage.
            if (pager.CurrentPage != goPage)
            {
                pager.GotoPage(goPage);
                LoadPageAction();
            }
        }

        private void LoadPageAction()
        {
            // The arrows stay hidden while the page fills; AdjustPageArrows shows them again only
            // after a fill that was not cancelled.
            btnPagePrev.Visibility = Visibility.Collapsed;
            btnPageNext.Visibility = Visibility.Collapsed;
            PopulateAlbumPanel();
        }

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

        private Visibility IsVisible(bool yes)
        {
            if (yes)
            {
                return Visibility.Visible;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        private void GetFlickrSets()
        {
            this.Cursor = Cursors.Wait;
            AlbumLoadingIndicator(true);

            // Dereferences _fperson, so this must only run after GetUserInfoLoadSets has set it;
            // Reload checks for null first. Its id stays resolved when _flickrUID is a name again.
            txtUserName.Text = _fperson.UserName;
            imgBuddy.Source = new BitmapImage(new Uri(_fperson.BuddyIcon, UriKind.RelativeOrAbsolute));
            // The parameter is passed as a name=value string; GetFlickrSetDone handles the
            // response.
            _flickrUtil.InvokeFlickrAPI(
                _flickrUtil.GetMethod("flickr.photosets.getList", new string[] { "user_id=" + _fperson.UserID }),
                GetFlickrSetDone);
        }

        private void GetFlickrSetDone(FlickrResponse fr)
        {
            if (fr != null && fr.IsOK)
            {
                // Cleared only on success, so a failed reload leaves the previous sets and counts
                // in place.
                _sets.Clear();
                var photoSets = fr.ResponseElement.Element("photosets").Elements("photoset").ToList();
                foreach (var set in photoSets)
                {
                    _sets.Add(new FlickrSet(set, _fperson));
                }
                // For example, 1 gives "1 set", 0 gives "0 sets" and 1234 gives "1,234 sets".
                String setMsg = _sets.Count != 1 ? " sets" : " set";
                txtSetCount.Text = _sets.Count.ToString("#,0") + setMsg;
                GeneratePager();
                PopulateAlbumPanel();
            }
            // Runs on failure too, bringing back the reload button and the normal cursor.
            AlbumLoadingIndicator(false);
            this.Cursor = Cursors.Arrow;
        }

        private void InitPhotosBGWorker()
        {
            backWorker.WorkerSupportsCancellation = true;
            backWorker.DoWork += (sender, e) =>
            {
                BackgroundWorker worker = sender as BackgroundWorker;
                // Pages are 1-based: with 60 per page and 130 sets, page 3 starts at 120 and
                // endIdx is clamped from 180 to 130, covering indexes 120 to 129.
                int startIdx = _pageSize * (pager.CurrentPage - 1);
                int endIdx = _pageSize * pager.CurrentPage;
                if(endIdx >= _sets.Count)
                {
                    endIdx = _sets.Count;
                }

                for (int x = startIdx; x < endIdx; x++)
                {
                    // Checked once per set, so a cancel stops at the next index; icons already
                    // queued to the Dispatcher still run.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        return;
                    }
                    // Copied into a per-iteration local so each queued lambda captures its own
                    // set.
                    FlickrSet fs = _sets[x];
                    // Icons are UI elements, so they are built and added on the UI thread; this
                    // worker thread only reads _sets and pager.
                    Dispatcher.BeginInvoke(() =>
                    {
                        var aic = new AlbumIcon(fs);
                        aic.Cursor = Cursors.Hand;
                        aic.MouseLeftButtonUp += AlbumIcon_MouseLeftButtonUp;
                        wpAlbums.Children.Add(aic);
                        aic.Cursor = Cursors.Hand;
                        aic.LoadCoverPhoto();
                    });
                }
            };
            backWorker.RunWorkerCompleted += (sender, e) =>
            {
                // A fill cancelled for a newer page starts over with the page now chosen.
                if (e.Cancelled)
                {
                    PopulateAlbumPanel();
                    return;
                }
                AdjustPageArrows();
            };
        }

        private void CancelBakgroundWorker()
        {
            // Avoids asking for cancellation again while one is already pending.
            if (backWorker.IsBusy && !backWorker.CancellationPending)
            {
                backWorker.CancelAsync();
            }
        }

        private void PopulateAlbumPanel()
        {
            icoCenterLoading.Visibility = Visibility.Visible;

            wpAlbums.Children.Clear();
            scAlbums.ScrollToTop();

            icoCenterLoading.Visibility = Visibility.Collapsed;

            // A previous fill still running is cancelled; its completion then fills the new page.
            if (!backWorker.IsBusy)
            {
                // The worker reads pager.CurrentPage when it starts, so the page must be chosen
                // before this call.
                backWorker.RunWorkerAsync();
            }
            else
            {
                CancelBakgroundWorker();
            }
        }

        private void GeneratePager()
        {
            // Rounds up: 130 sets at 60 per page gives 2, plus 1 for the remainder of 10, so 3
            // pages; 0 sets gives 0 pages.
            pager.TotalPages = _sets.Count / _pageSize;
            if (_sets.Count % _pageSize > 0)
            {
                pager.TotalPages += 1;
            }
            pager.GeneratePager();
        }

        private void AdjustPageArrows()
        {
            // Called from the worker's completion, after a page has been filled without being
            // cancelled.
            btnPagePrev.Visibility = pager.CanGoPrevious ? Visibility.Visible : Visibility.Collapsed;
            btnPageNext.Visibility = pager.CanGoNext ? Visibility.Visible : Visibility.Collapsed;
        }

        private void AlbumLoadingIndicator(bool isLoading)
        {
            icoAlbumLoading.Visibility = IsVisible(isLoading);
            // The loading icon and the reload button are never visible at the same time.
            btnReload.Visibility = IsVisible(!isLoading);
        }

        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            searchPnl.Toggle();
        }
    }
}
