/*
 * Builds copy-paste HTML for a user's photo slideshow (a logo link and a plugin embed tag) and a
 * live preview of it. InitPanelWithUID sets the user, resets the logo choice to large and loads
 * that user's photo sets into ddlSets asynchronously. Each selection change runs GetValue, which
 * copies the combo box choices into the fields and rebuilds the embed text. Preview runs GetValue
 * again, then builds a MainPage from the same fields into cntPlugin, so the preview and the embed
 * string share one set of settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using SLPhotos.Controls.Flickr;
using SLPhotos.Controls.UI;
using SLPhotos.Recent;

namespace SLPhotos.UC
{
    public partial class LinkEmbedPanel : UserControl
    {
        /// <summary>
        /// Builds and sends the photosets list request in LoadSetList.
        /// </summary>
        private FlickrUtility _flickrUtil = new FlickrUtility();
        /// <summary>
        /// The user ID is empty until InitPanelWithUID runs, and LoadSetList does nothing while it
        /// is empty.
        /// </summary>
        private string _uid = "";
        private string _sid = "";
        /// <summary>
        /// These defaults match the initParams keys eff, mode, border, sec and count until GetValue
        /// overwrites them from the combo boxes.
        /// </summary>
        private string _eff = "flip";
        private string _mode = "interest";
        private int _border = 2;
        private int _sec = 7;
        private int _count = 100;

        public LinkEmbedPanel()
        {
            InitializeComponent();
        }
        public void InitPanelWithUID(FlickrPerson owner)
        {
            // Opening the panel again for the same user is skipped, so the loaded set list and the
            // logo choice are kept.
            if (_uid != owner.UserID)
            {
                _uid = owner.UserID;
                rdoLarge.IsChecked = true;
                // Regenerates the link text because its href contains the new _uid. The null
                // arguments are harmless, since the handler reads only the radio buttons.
                rdoLogo_Click(null, null);
                LoadSetList(owner);
            }
        }
        public void Show()
        {
            sbShowBlock.Begin();
        }
        public void Hide()
        {
            sbHideBlock.Begin();
            // Drops the preview instance; the next Preview builds a fresh one.
            cntPlugin.Children.Clear();
        }
        private void rdoLogo_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a nullable bool and .Value reads it directly. If neither button is
            // checked, the text is left unchanged.
            if (rdoSmall.IsChecked.Value)
            {
                txtLinkText.Text = GetImageLinkString("http://www.photo-showcase.example/Images/flickrlight80x16.png", 80, 16);
            }
            else if (rdoLarge.IsChecked.Value)
            {
                txtLinkText.Text = GetImageLinkString("http://www.photo-showcase.example/Images/flickrlight120x32.png", 120, 32);
            }
        }
        private void txtLinkText_GotFocus(object sender, RoutedEventArgs e)
        {
            TextBox txt = sender as TextBox;
            txt.SelectAll();
        }
        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            // Refreshes the fields first so the preview reflects the current selections.
            GetValue();
            // The size tag makes a square preview, the same width and height the embed string
            // uses.
            int size = GetTagValue(ddlImgSize.SelectedItem);
            cntPlugin.Width = size;
            cntPlugin.Height = size;
            GeneratePlugin();
        }
        private void EmbedProp_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GetValue();
        }
        private void LoadSetList(FlickrPerson owner)
        {
            // Skips the request when no user is set or the sets combo box is not yet assigned.
            if (!string.IsNullOrEmpty(_uid) && ddlSets != null)
            {
                string method = _flickrUtil.GetMethod("flickr.photosets.getList", new string[] { "user_id=" + _uid });
                // The callback runs when the response arrives. A null or failed response leaves
                // the previous list in place.
                _flickrUtil.InvokeFlickrAPI(method, fr =>
                {
                    if (fr != null && fr.IsOK)
                    {
                        ddlSets.Items.Clear();
                        List<XElement> sets = fr.ResponseElement.Element("photosets").Elements("photoset").ToList();
                        foreach (XElement el in sets)
                        {
                            // Each photoset becomes an item showing its title, with the set ID in
                            // Tag, which GetValue later reads into _sid.
                            FlickrSet set = new FlickrSet(el, owner);
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = set.Title;
                            item.Tag = set.ID;
                            ddlSets.Items.Add(item);
                        }
                        if (ddlSets.Items.Count > 0)
                        {
                            ddlSets.SelectedIndex = 0;
                            // The first set is selected, but _sid takes its ID only if the mode is
                            // already "set".
                            _sid = _mode == "set" ? ((ComboBoxItem)ddlSets.SelectedItem).Tag.ToString() : "";
                        }
                    }
                });
            }
        }
        private void GetValue()
        {
            // Skips all work until the combo boxes are assigned, since a selection change can fire
            // before they exist.
            if (ddlImgSize != null)
            {
                _border = GetTagValue(ddlImgBorder.SelectedItem);
                _sec = GetTagValue(ddlSecond.SelectedItem);
                _count = GetTagValue(ddlPhotoCount.SelectedItem);
                // The mode comes from the item's Tag. "set" reveals the set picker and is the only
                // mode that fills _sid.
                _mode = ((ComboBoxItem)ddlPhotoMode.SelectedItem).Tag.ToString();
                pnlSets.Visibility = _mode == "set" ? Visibility.Visible : Visibility.Collapsed;
                // Cleared first, so a missing selection or a non-set mode leaves sid empty in the
                // embed string.
                _sid = "";
                if (ddlSets.SelectedItem != null)
                {
                    _sid = _mode == "set" ? ((ComboBoxItem)ddlSets.SelectedItem).Tag.ToString() : "";
                }
                // The effect is chosen by position: index 1 is fade, index 2 is none, and anything
                // else (including -1, no selection) is flip.
                if (ddlEffect.SelectedIndex == 1)
                {
                    _eff = "fade";
                }
                else if (ddlEffect.SelectedIndex == 2)
                {
                    _eff = "none";
                }
                else
                {
                    _eff = "flip";
                }
                int size = GetTagValue(ddlImgSize.SelectedItem);
                // The embed is square: a size tag of 240 gives width and height of 240.
                txtEmbedText.Text = GetEmbedString(size, size);
            }
        }
        private int GetTagValue(object obj)
        {
            // Each size, border, seconds and count item needs an integer Tag, e.g. Tag "7" gives
            // 7. A non-numeric tag throws FormatException.
            return int.Parse(((ComboBoxItem)obj).Tag.ToString());
        }
        private void GeneratePlugin()
        {
            // A new slideshow instance is made for each preview. It gets the same fields written
            // into initParams, so the preview and the embed agree.
            MainPage plugin = new MainPage();
            plugin.UserID = _uid;
            plugin.Border = _border;
            plugin.Mode = _mode;
            plugin.PhotoCount = _count;
            plugin.Second = _sec;
            plugin.SetID = _sid;
            // Maps the effect string back to the enum. Any value other than flip or fade gives
            // None.
            if (_eff == "flip")
            {
                plugin.TransitionEffect = TransitionImageEffect.Flip;
            }
            else if (_eff == "fade")
            {
                plugin.TransitionEffect = TransitionImageEffect.Fade;
            }
            else
            {
                plugin.TransitionEffect = TransitionImageEffect.None;
            }
            // Clearing first keeps a single preview in the container.
            cntPlugin.Children.Clear();
            cntPlugin.Children.Add(plugin);
        }
        private string GetImageLinkString(string imgsrc, int width, int height)
        {
            StringBuilder sb = new StringBuilder();
            // The badge link contains the user ID, so it leads to that user's sets page.
            sb.Append(string.Format("<a href=\"http://www.photo-showcase.example/#/photos/{0}/sets\">", _uid));
            sb.Append(string.Format("<img src=\"{0}\" width=\"{1}\" height=\"{2}\" alt=\"View photos on Flickrlight\" style=\"border-style:none\"/>", imgsrc, width, height));
            sb.Append("</a>");
            // Also shows the chosen logo in the panel, so this method updates the UI as well as
            // returning text.
            imgLinkLogo.Source = new BitmapImage(new Uri(imgsrc, UriKind.RelativeOrAbsolute));
            return sb.ToString();
        }
        private string GetEmbedString(int width, int height)
        {
            string xapUrl = "http://www.photo-showcase.example/ClientBin/SLPhotos.Recent.xap";
            StringBuilder sb = new StringBuilder();
            sb.Append(string.Format("<object data=\"data:application/x-silverlight-2,\" type=\"application/x-silverlight-2\" width=\"{0}\" height=\"{1}\">", width, height));
            sb.Append(string.Format("<param name=\"source\" value=\"{0}\"/>", xapUrl));
            sb.Append("<param name=\"windowless\" value=\"true\"/>");
            sb.Append("<param name=\"background\" value=\"transparent\" />");
            sb.Append("<param name=\"minRuntimeVersion\" value=\"3.0.40818.0\" />");
            // All settings are packed into initParams as comma-separated key=value pairs. With the
            // defaults this reads eff=flip,border=2,sec=7,count=100,mode=interest,sid= after the
            // uid, with sid empty outside set mode.
            sb.Append(string.Format("<param name=\"initParams\" value=\"uid={0},eff={1},border={2},sec={3},count={4},mode={5},sid={6}\" />", _uid, _eff, _border, _sec, _count, _mode, _sid));
            // Browsers show the content inside the object tag as the fallback when the plugin is
            // not installed.
            sb.Append("<a href=\"http://go.microsoft.com/fwlink/?LinkID=149156&v=3.0.40818.0\" style=\"text-decoration:none\">");
            sb.Append("<img src=\"http://go.microsoft.com/fwlink/?LinkId=161376\" alt=\"Get Microsoft Silverlight\" style=\"border-style:none\"/>");
            sb.Append("</a>");
            sb.Append("</object>");
            return sb.ToString();
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }
    }
}
