/*
 * Panel showing a set's description, decoded from HTML entities when SetDesc is assigned. Each
 * assignment also moves the panel's start and hide positions up by the text height plus 50. Toggle
 * chooses Show or Hide from _isShown, which Show, Hide and the close button keep in step with the
 * storyboard last started.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Browser;
using System.Windows.Threading;

namespace SLPhotos.UC
{
    public partial class SetInfo : UserControl
    {
        public SetInfo()
        {
            InitializeComponent();
        }

        public string SetDesc
        {
            set
            {
                PopulateSetInfo(value);
            }
        }

        private DispatcherTimer _delayRun = new DispatcherTimer();

        private void PopulateSetInfo(string value)
        {
            txtSetDesc.Text = HttpUtility.HtmlDecode(value);
            // Example: a text height of 120 places the hidden panel at Y = -170.
            initYValue.Y = - (txtSetDesc.ActualHeight + 50);
            sbHideYValue.To = - (txtSetDesc.ActualHeight + 50);
        }
        private bool _isShown = false;
        public void Toggle()
        {
            if (!_isShown)
            {
                Show();
            }
            else
            {
                Hide();
            }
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

        /// <summary>
        /// Does the same as Hide, so Toggle shows the panel on the next call.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            sbHide.Begin();
            _isShown = false;
        }
    }
}
