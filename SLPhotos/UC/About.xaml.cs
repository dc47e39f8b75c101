/*
 * Slides an info panel in and out by starting the sbShow or sbHide storyboard. _isShown records
 * which was last requested, so Toggle picks the opposite. The close button hides the panel the
 * same way.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SLPhotos.UC
{
	public partial class About : UserControl
	{
        /// <summary>
        /// This is the last requested state, not whether an animation has finished. It starts
        /// false, so the first Toggle shows the panel.
        /// </summary>
        private bool _isShown = false;
        public About()
		{
			this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(Page_Loaded);
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
        }
        public void Toggle()
        {
            if (!this._isShown)
            {
                this.Show();
            }
            else
            {
                this.Hide();
            }
        }
        public void Show()
        {
            this.sbShow.Begin();
            this._isShown = true;
        }
        public void Hide()
        {
            this.sbHide.Begin();
            this._isShown = false;
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.sbHide.Begin();
            this._isShown = false;
        }
	}
}
