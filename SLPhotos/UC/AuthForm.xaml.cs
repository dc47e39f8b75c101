/*
 * Runs a two-step token request through FlickrUtility. The frob button fetches a frob, opens the
 * authorization URL in a new browser window and enables the token button, which fetches a token
 * and shows FlickrHelper.TOKEN.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Browser;
using SLPhotos.Controls.Flickr;

namespace SLPhotos.UC
{
    public partial class AuthForm : UserControl
    {
        FlickrUtility _flickrUtil = new FlickrUtility();
        public AuthForm()
        {
            InitializeComponent();
            // Stays disabled until the frob callback has opened the authorization page.
            btnToken.IsEnabled = false;
        }

        private void btnToken_Click(object sender, RoutedEventArgs e)
        {
            _flickrUtil.GetFlickrToken((fr) =>
            {
                txtToken.Text = FlickrHelper.TOKEN;
            });
        }

        private void btnFrob_Click(object sender, RoutedEventArgs e)
        {
            _flickrUtil.GetFlickrFrob((fr) =>
            {
                HtmlPage.Window.Navigate(new Uri(_flickrUtil.GetRedirectAuthUrl()), "_blank");
                btnToken.IsEnabled = true;
            });
        }
    }
}
