#pragma warning disable 1591

namespace SLPhotos.Controls.UI {
    
    
    public partial class PhotoIcon : System.Windows.Controls.UserControl {
        
        internal System.Windows.Media.Animation.Storyboard sbDrop;
        
        internal System.Windows.Media.Animation.Storyboard sbFlip;
        
        internal System.Windows.Media.Animation.Storyboard sbFadeIn;
        
        internal System.Windows.Media.Animation.Storyboard sbShowVideo;
        
        internal System.Windows.Media.Animation.Storyboard sbHideVideo;
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.Grid photoContainer;
        
        internal System.Windows.Controls.Border boxReflection;
        
        internal System.Windows.Controls.Border photoReflectionBorder;
        
        internal System.Windows.Controls.Image imgPhoto2;
        
        internal System.Windows.Controls.MediaElement videoSrc2;
        
        internal System.Windows.Controls.Border boxPhoto;
        
        internal System.Windows.Controls.Border photoBorder;
        
        internal System.Windows.Controls.Image imgPhoto;
        
        internal System.Windows.Controls.Border boxPlay;
        
        internal System.Windows.Controls.Image imgPlay;
        
        internal System.Windows.Controls.Grid boxVideo;
        
        internal Microsoft.SilverlightMediaFramework.Player.CoreSmoothStreamingMediaElement videoSrc;
        
        internal System.Windows.Controls.TextBlock videoSts;
        
        internal System.Windows.Controls.TextBlock txtTitle;
        
        internal SpinIcon icoLoading;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SLPhotos.Controls;component/UI/PhotoIcon.xaml", System.UriKind.Relative));
            this.sbDrop = ((System.Windows.Media.Animation.Storyboard)(this.FindName("sbDrop")));
            this.sbFlip = ((System.Windows.Media.Animation.Storyboard)(this.FindName("sbFlip")));
            this.sbFadeIn = ((System.Windows.Media.Animation.Storyboard)(this.FindName("sbFadeIn")));
            this.sbShowVideo = ((System.Windows.Media.Animation.Storyboard)(this.FindName("sbShowVideo")));
            this.sbHideVideo = ((System.Windows.Media.Animation.Storyboard)(this.FindName("sbHideVideo")));
            this.LayoutRoot = ((System.Windows.Controls.Grid)(this.FindName("LayoutRoot")));
            this.photoContainer = ((System.Windows.Controls.Grid)(this.FindName("photoContainer")));
            this.boxReflection = ((System.Windows.Controls.Border)(this.FindName("boxReflection")));
            this.photoReflectionBorder = ((System.Windows.Controls.Border)(this.FindName("photoReflectionBorder")));
            this.imgPhoto2 = ((System.Windows.Controls.Image)(this.FindName("imgPhoto2")));
            this.videoSrc2 = ((System.Windows.Controls.MediaElement)(this.FindName("videoSrc2")));
            this.boxPhoto = ((System.Windows.Controls.Border)(this.FindName("boxPhoto")));
            this.photoBorder = ((System.Windows.Controls.Border)(this.FindName("photoBorder")));
            this.imgPhoto = ((System.Windows.Controls.Image)(this.FindName("imgPhoto")));
            this.boxPlay = ((System.Windows.Controls.Border)(this.FindName("boxPlay")));
            this.imgPlay = ((System.Windows.Controls.Image)(this.FindName("imgPlay")));
            this.boxVideo = ((System.Windows.Controls.Grid)(this.FindName("boxVideo")));
            this.videoSrc = ((Microsoft.SilverlightMediaFramework.Player.CoreSmoothStreamingMediaElement)(this.FindName("videoSrc")));
            this.videoSts = ((System.Windows.Controls.TextBlock)(this.FindName("videoSts")));
            this.txtTitle = ((System.Windows.Controls.TextBlock)(this.FindName("txtTitle")));
            this.icoLoading = ((SpinIcon)(this.FindName("icoLoading")));
        }
    }
}

#pragma warning restore 1591
