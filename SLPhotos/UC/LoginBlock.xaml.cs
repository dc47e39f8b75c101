/*
 * Login status panel that restores a Flickr session from a cookie token when it loads, resolving
 * the user ID and then the user name through two chained Flickr calls. All login state lives in
 * AppSession. SetStatus shows either the login link or the user info, based only on whether
 * LoginUsername is empty. The buttons open the Flickr auth pages in the browser, clear the
 * session, or show the contacts panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SLPhotos.Codes;
using System.Windows.Browser;
using System;
using System.Xml.Linq;
using SLPhotos.Controls.Flickr;

namespace SLPhotos.UC
{
    public partial class LoginBlock : UserControl
    {
        private FlickrUtility _flickrUtil = new FlickrUtility();
        public LoginBlock()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(LoginBlock_Loaded);
        }
        void LoginBlock_Loaded(object sender, RoutedEventArgs e)
        {
            Init();
        }

        private void txtUsername_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((NavFramePage)Application.Current.RootVisual).ContentFrame.Navigate(AppSession.GetUserSetsUri(AppSession.LoginUserID));
        }

        private void txtLogin_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            HtmlPage.Window.Navigate(new Uri(_flickrUtil.GetFlickrAuthLoginUrl(), UriKind.Absolute));
        }

        /// <summary>
        /// Clears the session but keeps Cookie_Token, then leaves the page for a fresh Flickr
        /// login.
        /// </summary>
        private void btnSwitch_Click(object sender, RoutedEventArgs e)
        {
            AppSession.LoginUserID = "";
            AppSession.LoginUsername = "";
            AppSession.LoginUserToken = "";
            HtmlPage.Window.Navigate(new Uri(_flickrUtil.GetFlickrAuthFreshLoginUrl(), UriKind.Absolute));
        }

        /// <summary>
        /// Unlike switching, logging out also clears the cookie token and stays on the page, only
        /// swapping the user info for the login link.
        /// </summary>
        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            AppSession.LoginUserID = "";
            AppSession.LoginUsername = "";
            AppSession.LoginUserToken = "";
            AppSession.Cookie_Token = "";
            SetStatus();
        }
        #region Methods
        private void Init()
        {
            txtUsername.Text = AppSession.LoginUsername;
            // A user ID already in the session counts as logged in, so no Flickr call is made.
            if (!string.IsNullOrEmpty(AppSession.LoginUserID))
            {
                SetStatus();
                return;
            }
            string logintoken = AppSession.Cookie_Token;
            if (string.IsNullOrEmpty(logintoken))
            {
                SetStatus();
                return;
            }
            AppSession.LoginUserToken = logintoken;
            // FlickrHelper.TOKEN is set before CheckFlickrToken and read back into the session
            // when the check succeeds.
            FlickrHelper.TOKEN = logintoken;
            _flickrUtil.CheckFlickrToken((fr) =>
            {
                if (fr != null && fr.IsOK)
                {
                    AppSession.LoginUserToken = FlickrHelper.TOKEN;
                    // The user ID is the nsid attribute of auth/user in the check response;
                    // getting the name needs the second call.
                    AppSession.LoginUserID = FlickrResponse.GetVal(fr.ResponseElement.Element("auth").Element("user").Attribute("nsid"));
                    _flickrUtil.GetUserInfo(AppSession.LoginUserID, (fr2) =>
                    {
                        if (fr2 != null && fr2.IsOK)
                        {
                            XElement perele = fr2.ResponseElement.Element("person");
                            FlickrPerson fp = new FlickrPerson(perele);
                            AppSession.LoginUsername = fp.UserName;
                            txtUsername.Text = AppSession.LoginUsername;
                            ((NavFramePage)Application.Current.RootVisual).UCContacts.GetContactList();
                        }
                        // SetStatus runs whether or not the user info call succeeded; on failure
                        // the panel reflects whatever LoginUsername already held.
                        SetStatus();
                    });
                }
                else
                {
                    SetStatus();
                }
            });

        }
        private void SetStatus()
        {
            // Both visibilities come from LoginUsername, so exactly one of the login link and the
            // user info is visible.
            txtLogin.Visibility = string.IsNullOrEmpty(AppSession.LoginUsername) ? Visibility.Visible : Visibility.Collapsed;
            cntLoginInfo.Visibility = string.IsNullOrEmpty(AppSession.LoginUsername) ? Visibility.Collapsed : Visibility.Visible;
        }
        #endregion

        private void btnContact_Click(object sender, RoutedEventArgs e)
        {
            ((NavFramePage)Application.Current.RootVisual).UCContacts.Show();
        }
    }
}
