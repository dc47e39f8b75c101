/*
 * Shows and hides an about panel by starting storyboards. The close button runs Hide, and a mail
 * action calls a browser-side script object through the HTML bridge.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Browser;

namespace SLPhotos.UC
{
    public partial class AboutBlock : UserControl
    {
        public AboutBlock()
        {
            InitializeComponent();
        }

        public void Show()
        {
            this.sbShowAboutBlock.Begin();
        }

        public void Hide()
        {
            this.sbHideAboutBlock.Begin();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void LaunchMailTo(object sender, RoutedEventArgs e)
        {
            // CreateInstance runs the hosting page's MailTo script with these three values, so
            // that script must exist in the page.
            HtmlPage.Window.CreateInstance("MailTo", new object[] { "feedback@photoviewer.example", "Comments for Flickrlight...", "" });
        }
    }
}
