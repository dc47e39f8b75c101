using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using SLPhotos.Codes;

using SLPhotos.Controls.Flickr;

namespace SLPhotos.Views
{
    public partial class Auth : Page
    {
        private FlickrUtility _flickrUtil = new FlickrUtility();

        public Auth()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            //Auth process after redirected Flickr page back to here and the user has authorized the Flickrlight
            //Create a Flickr Auth object using the Frob provided.  Then get the token and store it in cookie for session
            string frob = (NavigationContext.QueryString.ContainsKey("frob")) ? NavigationContext.QueryString["frob"] : "";
            // With no frob in the query, there is no authorization to finish, so the page just
            // goes back.
            if (!string.IsNullOrEmpty(frob))
            {
                // The trimmed frob is stored on FlickrHelper before the token request starts.
                FlickrHelper.FROB = frob.Trim();
                _flickrUtil.GetFlickrToken(fr =>
                {
                    if (fr != null && fr.IsOK)
                    {
                        // Only a successful response persists the token to the cookie.
                        AppSession.Cookie_Token = FlickrHelper.TOKEN;
                        NavigateLast();
                    }
                    else
                    {
                        MessageBox.Show("Authentication Error.  Please try to login again later.");
                        // Both outcomes leave this spinner page, so the user is never left here.
                        NavigateLast();
                    }
                });
            }
            else
            {
                NavigateLast();
            }
        }

        private void NavigateLast()
        {
            // NavFramePage never records /auth URIs as the last page, which keeps this from
            // re-entering Auth.
            NavigationService.Navigate(new Uri(AppSession.Cookie_LastUri, UriKind.Relative));
        }
    }
}
