/*
 * A slide-in search panel. Pressing Enter in the search box starts either a user lookup or a photo
 * search, chosen by the selected item's Tag. A user lookup runs asynchronously and, on success,
 * sends the root frame to that user's sets. A photo search goes straight to a search URI. Both
 * hide the panel and clear the flag so the next Toggle shows it again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SLPhotos.Codes;
using SLPhotos.Controls.Flickr;

namespace SLPhotos.UC
{
    public partial class SearchPanel : UserControl
    {
        /// <summary>
        /// Toggle, the close handler and a search that hides the panel update this flag. Show and
        /// Hide called directly leave it unchanged.
        /// </summary>
        private bool _isShow = false;
        private FlickrUtility _flickrUtil = new FlickrUtility();

        public SearchPanel()
        {
            InitializeComponent();
        }

        public void Show()
        {
            this.sbShow.Begin();
        }

        public void Hide()
        {
            this.sbHide.Begin();
        }

        public void Toggle()
        {
            if (!_isShow)
            {
                Show();
            }
            else
            {
                Hide();
            }

            // The flag flips after the animation starts, so it records the state just requested.
            _isShow = !_isShow;
        }

        private void txtSearchTerm_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Any Tag other than "user" runs a photo search. A null selection makes the Tag
                // access throw.
                if ((((ComboBoxItem)searchType.SelectedItem).Tag).ToString() == "user")
                {
                    this.FindUser();
                }
                else
                {
                    this.FindPhoto();
                }
            }
        }

        private void FindUser()
        {
            // Whitespace-only input is ignored, and only the trimmed text is searched.
            if (!string.IsNullOrEmpty(txtSearchTerm.Text.Trim()))
            {
                _flickrUtil.FindByUsername(txtSearchTerm.Text.Trim(), fr =>
                {
                    // A null response does nothing. Only a non-null failed response shows its
                    // error message.
                    if (fr != null && fr.IsOK)
                    {
                        Hide();
                        _isShow = false;
                        // Reads the nsid attribute of the response's user element and uses it to
                        // build the sets URI.
                        string nsid = FlickrResponse.GetVal(fr.ResponseElement.Element("user").Attribute("nsid"));
                        NavFramePage pg = (NavFramePage)Application.Current.RootVisual;
                        pg.ContentFrame.Navigate(AppSession.GetUserSetsUri(nsid));
                    }
                    else if (fr != null && !fr.IsOK)
                    {
                        MessageBox.Show(fr.ErrorMessage);
                    }
                });
            }
        }

        private void FindPhoto()
        {
            if (!string.IsNullOrEmpty(txtSearchTerm.Text.Trim()))
            {
                Hide();
                _isShow = false;
                NavFramePage pg = (NavFramePage)Application.Current.RootVisual;
                pg.ContentFrame.Navigate(AppSession.GetPhotoSearchUri(txtSearchTerm.Text.Trim()));
            }
        }

        private void imgHide_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Hide();
            _isShow = false;
        }
    }
}
