/*
 * Slide-in panel listing the signed-in user's Flickr contacts. GetContactList requests one page at
 * a time and, from each page's callback, requests the next page until it reaches the page count
 * read from page 1, appending every contact to _contacts. After each page the text filter rebuilds
 * _viewContacts, the collection bound to the list box. Typing in the find box filters by user
 * name, real name or location. Picking a contact hides the panel and sends the main frame to that
 * contact's sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using SLPhotos.Controls;
using SLPhotos.Codes;
using System.Xml.Linq;
using SLPhotos.Controls.UI;
using SLPhotos.Controls.Flickr;

namespace SLPhotos.UC
{
    public partial class Contacts : UserControl
    {
        public Contacts()
        {
            InitializeComponent();
             
            this.Loaded += new RoutedEventHandler(Contacts_Loaded);

        }
        FlickrUtility _flickrUtil = new FlickrUtility();
        /// <summary>
        /// The full, unfiltered list; only _viewContacts is shown.
        /// </summary>
        List<FlickrPerson> _contacts = new List<FlickrPerson>();

        public void Show()
        {
            sbShow.Begin();
        }
        public void Hide()
        {
            sbHide.Begin();
        }
        void Contacts_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// _loadingPage is the 1-based page to request next; _totalPage is replaced by the "pages"
        /// attribute of page 1.
        /// </summary>
        int _loadingPage = 1;
        int _totalPage = 1;

        public void GetContactList()
        {
            // Nothing is requested while there is no token.
            if (!string.IsNullOrEmpty(FlickrHelper.TOKEN))
            {
                _flickrUtil.InvokeFlickrAPI(_flickrUtil.GetMethod("flickr.contacts.getList", "page=" + _loadingPage), (fr) =>
                    {
                        // A null or failed response ends the page chain at that page without
                        // collapsing the loading icon.
                        if (fr != null && fr.IsOK)
                        {
                            // Only the first page clears the list, reads the totals and binds the
                            // list box to the filtered view.
                            if (_loadingPage <= 1)
                            {
                                _contacts.Clear();
                                _totalPage = FlickrResponse.GetIntVal(fr.ResponseElement.Element("contacts").Attribute("pages"));
                                this.txtContactCount.Text = FlickrResponse.GetIntVal(fr.ResponseElement.Element("contacts").Attribute("total")) + " Contacts";
                                this.lstContacts.ItemsSource = _viewContacts;
                            }
                            IEnumerable<XElement> contacts = fr.ResponseElement.Element("contacts").Elements("contact");
                            FlickrPerson user = null;
                            foreach (var item in contacts)
                            {
                                user = new FlickrPerson();
                                user.UserID = FlickrResponse.GetVal(item.Attribute("nsid"));
                                user.UserName = FlickrResponse.GetVal(item.Attribute("username"));
                                user.RealName = FlickrResponse.GetVal(item.Attribute("realname"));
                                user.Location = FlickrResponse.GetVal(item.Attribute("location"));
                                user.Server = FlickrResponse.GetVal(item.Attribute("iconserver"));
                                user.PathAlias = FlickrResponse.GetVal(item.Attribute("path_alias"));
                                user.Farm = FlickrResponse.GetVal(item.Attribute("iconfarm"));
                                _contacts.Add(user);

                            }
                            // The bound view is rebuilt with the typed filter, so it fills in
                            // while pages arrive and a reload from page 1 replaces it.
                            TextBox_KeyUp(null, null);

                            // Example with pages="3": page 1 requests page 2, page 2 requests page
                            // 3, and page 3 collapses the loading icon.
                            if (_totalPage > _loadingPage)
                            {
                                _loadingPage += 1;
                                GetContactList();
                            }
                            else
                            {
                                icoCenterLoading.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// The panel hides on any selection change, but navigation only happens when an item was
        /// added.
        /// </summary>
        private void lstContacts_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Hide();
            if (e.AddedItems.Count > 0)
            {
                FlickrPerson user = e.AddedItems[0] as FlickrPerson;
                (Application.Current.RootVisual as NavFramePage).ContentFrame.Navigate(AppSession.GetUserSetsUri(user.UserID));
            }
        }

        /// <summary>
        /// Visibility is decided once when the item loads, hiding the line when the contact has no
        /// real name.
        /// </summary>
        private void txtRealname_Loaded(object sender, RoutedEventArgs e)
        {
            var txt = (sender as TextBlock);
            var person = (sender as TextBlock).DataContext as FlickrPerson;
            txt.Visibility = string.IsNullOrEmpty(person.RealName) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        private void txtLocation_Loaded(object sender, RoutedEventArgs e)
        {
            var txt = (sender as TextBlock);
            var person = (sender as TextBlock).DataContext as FlickrPerson;
            txt.Visibility = string.IsNullOrEmpty(person.Location) ? System.Windows.Visibility.Collapsed : System.Windows.Visibility.Visible;
        }

        ObservableCollection<FlickrPerson> _viewContacts = new ObservableCollection<FlickrPerson>();
         /// <summary>
         /// Clears and refills the bound view on every key-up; it reads only txtFindKey, so
         /// GetContactList can call it with null arguments.
         /// </summary>
         private void TextBox_KeyUp(object sender, KeyEventArgs e)
        {
             _viewContacts.Clear();

             // Trimmed and lowercased, so matching is a case-insensitive substring test: "par"
             // matches the location "Paris".
             var term = txtFindKey.Text.Trim().ToLower();
             if (!string.IsNullOrEmpty(term))
             {
                 var query = from d in _contacts where d.UserName.ToLower().Contains(term) || d.RealName.ToLower().Contains(term) || d.Location.ToLower().Contains(term) select d;                

                 foreach (FlickrPerson people in query)
                 {
                     _viewContacts.Add(people);
                 }
             }
             else
             {
                 // An empty term shows every loaded contact in load order.
                 foreach (FlickrPerson p in _contacts)
                 {
                     _viewContacts.Add(p);
                 }
             }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
