/*
 * A circle control whose Show and Hide start storyboards. Clicking its border finds the root
 * NavFramePage and opens the about block there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using SLPhotos.Codes;

namespace SLPhotos.UC
{
    public partial class AboutCircle : UserControl
    {
        public AboutCircle()
        {
            InitializeComponent();
        }

        public void Show()
        {
            sbCircleShow.Begin();
        }

        public void Hide()
        {
            sbCircleHide.Begin();
        }

        private void Border_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The cast throws if the application's root visual is not a NavFramePage.
            NavFramePage pg = (NavFramePage)Application.Current.RootVisual;
            pg.ShowAboutBlock();
        }
    }
}
