/*
 * Slide-in profile panel for one Flickr user. Setting Person fills in the icon, names, location
 * and photo count. Its buttons send the main frame to that user's sets, photos, interesting photos
 * or favourite photos, open the Flickr profile in a new window, or open the embed panel. Show and
 * Hide play storyboards and record the state in _isShown, which Toggle uses to pick between them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using SLPhotos.Controls.Flickr;
using SLPhotos.Codes;
using System.Windows.Browser;
using System;
using System.Windows.Media.Imaging;

namespace SLPhotos.UC
{
    public partial class PersonInfo : UserControl
    {
        private NavFramePage MasterPage
        {
            get { return ((NavFramePage)Application.Current.RootVisual); }
        }
        /// <summary>
        /// Tracks which storyboard ran last; it is set only by Show, Hide and the close button.
        /// </summary>
        private bool _isShown = false;
        private FlickrPerson _person;
        public FlickrPerson Person
        {
            // Write-only; the value is kept in _person, which every navigation handler reads, so
            // Person must be set before those buttons are used.
            set { PopulatePerson(value); }
        }
        private FlickrUtility _flickrUtil = new FlickrUtility();

        public PersonInfo()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(PersonInfo_Loaded);
        }

        void PersonInfo_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void PopulatePerson(FlickrPerson person)
        {
            _person = person;
            imgBuddy.Source = new BitmapImage(new Uri(person.BuddyIcon, UriKind.RelativeOrAbsolute));
            txtUsername.Text = person.UserName;
            txtRealname.Text = person.RealName;
            txtLocation.Text = person.Location;
            // For a Photos value of 42 this shows "42 photos".
            txtItems.Text = person.Photos + " photos";
        }

        public void Toggle()
        {
            if (!_isShown)
            {
                Show();
                return;
            }
            Hide();
        }
        public void Show()
        {
            sbShow.Begin();
            _isShown = true;
        }
        public void Hide()
        {
            sbHide.Begin();
            _isShown = false;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            sbHide.Begin();
            _isShown = false;
        }
        private void SetHome_Click(object sender, RoutedEventArgs e)
        {
            // Each navigation handler hides the panel after starting navigation.
            MasterPage.ContentFrame.Navigate(AppSession.GetUserSetsUri(_person.UserID));
            Hide();
        }
        private void PhotoHome_Click(object sender, RoutedEventArgs e)
        {
            MasterPage.ContentFrame.Navigate(AppSession.GetUserPhotosUri(_person.UserID));
            Hide();
        }
        private void PhotoIntHome_Click(object sender, RoutedEventArgs e)
        {
            MasterPage.ContentFrame.Navigate(AppSession.GetUserInterestPhotosUri(_person.UserID));
            Hide();
        }
        private void PhotoFavHome_Click(object sender, RoutedEventArgs e)
        {
            MasterPage.ContentFrame.Navigate(AppSession.GetUserFavPhotosUri(_person.UserID));
            Hide();
        }
        private void FlickrHome_Click(object sender, RoutedEventArgs e)
        {
            // The "_blank" target opens the profile outside the Silverlight page.
            HtmlPage.Window.Navigate(new Uri(_person.ProfileUrl, UriKind.RelativeOrAbsolute), "_blank");
            Hide();
        }

        private void EmbedPnl_Click(object sender, RoutedEventArgs e)
        {
            MasterPage.embedCtrl.InitPanelWithUID(_person);
            MasterPage.embedCtrl.Show();
            Hide();
        }
	}
}
