/*
 * Header bar with two content slots and buttons for full screen and an about panel.
 * LeftSideContent and RightSideContent read and write the Content of leftContent and rightContent
 * directly rather than going through GetValue and SetValue. The full-screen button flips the
 * plug-in's full-screen state, and clicking the logo toggles the about panel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SLPhotos.UC
{
    public partial class HeadToolBar : UserControl
    {
        public static readonly DependencyProperty LeftSideContentProperty =
            DependencyProperty.Register("LeftSideContent", typeof(FrameworkElement),
            typeof(HeadToolBar), null);

        public static readonly DependencyProperty RightSideContentProperty =
            DependencyProperty.Register("RightSideContent", typeof(FrameworkElement),
            typeof(HeadToolBar), null);

        /// <summary>
        /// The setter needs leftContent, which exists only after InitializeComponent has run in the
        /// constructor.
        /// </summary>
        public FrameworkElement LeftSideContent
        {
            get
            {
                return (FrameworkElement)(leftContent.Content);
            }
            set
            {
                leftContent.Content = value;
            }
        }

        public FrameworkElement RightSideContent
        {
            get
            {
                return (FrameworkElement)(rightContent.Content);
            }

            set
            {
                rightContent.Content = value;
            }
        }

        public HeadToolBar()
        {
            this.InitializeComponent();
            this.Loaded += new RoutedEventHandler(HeadToolBar_Loaded);
        }
        void HeadToolBar_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btnFullscreen_Click(object sender, RoutedEventArgs e)
        {
            // Silverlight only allows entering full screen from a user-initiated event such as
            // this click.
            Application.Current.Host.Content.IsFullScreen = !(Application.Current.Host.Content.IsFullScreen);            
        }


        private void imgLogo_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled keeps parent elements from also reacting to the logo
            // click.
            e.Handled = true;
            about.Toggle(); 
        }              
    }
}
