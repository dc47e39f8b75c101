/*
 * Hosts the app's navigation frame, exposes the contacts block and can show the about block. After
 * each navigation it saves the target URI so the app can return to it later, skipping auth routes.
 * A failed navigation goes to the home page instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using SLPhotos.Codes;

using SLPhotos.UC;

namespace SLPhotos
{
    public partial class NavFramePage : UserControl
    {
        public NavFramePage()
        {
            InitializeComponent();
        }

        public Contacts UCContacts
        {
            get
            {
                return contactBlock;
            }
        }

        private void ContentFrame_Navigated(object sender, NavigationEventArgs e)
        {
            //Save the current page uri for reference later
            string currentUri = e.Uri.ToString();
            // Auth URIs are not saved because the auth page itself navigates back to the saved
            // URI, and saving its own address would send it back to itself.
            if (!currentUri.Contains("/auth"))
                AppSession.Cookie_LastUri = currentUri;
        }

        private void ContentFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Marking the event handled stops the failure from being raised as an unhandled error
            // before the home redirect.
            e.Handled = true;
            ContentFrame.Navigate(new Uri("/home", UriKind.RelativeOrAbsolute));
        }

        private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        public void ShowAboutBlock()
        {
            aboutBlock.Show();
        }
    }
}
