/*
 * A Silverlight user control that shows one photo in two images fed the same source (imgPhoto and
 * imgPhoto2), an optional title, a delayed loading spinner, a play box and a smooth-streaming
 * video player. Most dependency properties are fronts over child elements: their CLR accessors
 * read and write the child directly, and the Source, PhotoSize, PhotoBorder and PhotoBorderColor
 * change callbacks forward new values to those setters. Loaded configures both timers and picks
 * the appear storyboard, which the ImageOpened handler from SetImageSource plays the first time an
 * image opens. VideoSource only stores a URL; clicking the play box loads and toggles it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SLPhotos.Controls;
using Microsoft.Web.Media.SmoothStreaming;
using SLPhotos.Controls.Flickr;

namespace SLPhotos.Controls.UI
{
    public partial class PhotoIcon : UserControl
    {
        public static readonly DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(ImageSource), typeof(PhotoIcon), new PropertyMetadata(new PropertyChangedCallback(OnSourceChanged)));

        /// <summary>
        /// The setter calls SetImageSource without SetValue, and the getter reads imgPhoto, so
        /// GetValue(SourceProperty) can differ from what is shown.
        /// </summary>
        public ImageSource Source
        {
            get { return imgPhoto.Source; }
            set { this.SetImageSource(value); }
        }

        public static readonly DependencyProperty VideoSourceProperty =
            DependencyProperty.Register("VideoSource", typeof(string), typeof(PhotoIcon), new PropertyMetadata(null));
        /// <summary>
        /// Both accessors use _videoSrc, and the registration has no change callback, so a value
        /// given through SetValue alone never reaches SetVideoSource.
        /// </summary>
        public string VideoSource
        {
            get { return _videoSrc; }
            set { SetVideoSource(value); }
        }

        /// <summary>
        /// The visual change happens only in the CLR setter below; with no change callback,
        /// SetValue alone stores the flag without showing or collapsing boxReflection. IsVideo and
        /// ShowWaitIcon work the same way.
        /// </summary>
        public static readonly DependencyProperty ShowReflectionProperty =
            DependencyProperty.Register("ShowReflection", typeof(bool), typeof(PhotoIcon), new PropertyMetadata(true));
        public bool ShowReflection
        {
            get { return (bool)this.GetValue(ShowReflectionProperty); }
            set
            {
                this.SetValue(ShowReflectionProperty, value);
                if (value == false)
                {
                    boxReflection.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    boxReflection.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        public static readonly DependencyProperty IsVideoProperty =
            DependencyProperty.Register("IsVideo", typeof(bool), typeof(PhotoIcon), new PropertyMetadata(false));
        public bool IsVideo
        {
            get { return (bool)this.GetValue(IsVideoProperty); }
            set
            {
                this.SetValue(IsVideoProperty, value);
                if (value == false)
                {
                    boxPlay.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    boxPlay.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        public static readonly DependencyProperty ShowWaitIconProperty =
            DependencyProperty.Register("ShowWaitIcon", typeof(bool), typeof(PhotoIcon), new PropertyMetadata(true));

        public bool ShowWaitIcon
        {
            get { return (bool)this.GetValue(ShowWaitIconProperty); }
            set
            {
                this.SetValue(ShowWaitIconProperty, value);
                if (value == false)
                {
                    icoLoading.Visibility = System.Windows.Visibility.Collapsed;
                }
                else
                {
                    icoLoading.Visibility = System.Windows.Visibility.Visible;
                }
            }
        }

        public static readonly DependencyProperty PhotoSizeProperty =
            DependencyProperty.Register("PhotoSize", typeof(double), typeof(PhotoIcon), new PropertyMetadata(175.00, new PropertyChangedCallback(OnPhotoSizeChanged)));
        /// <summary>
        /// Width and height of photoContainer are set to the same value, keeping the photo area
        /// square, and the title gets that width: 200 gives a 200x200 box and a 200-wide title.
        /// </summary>
        public double PhotoSize
        {
            get { return photoContainer.Width; }
            set
            {
                photoContainer.Width = value;
                photoContainer.Height = value;
                txtTitle.Width = value;
            }
        }

        public static readonly DependencyProperty StretchProperty =
            DependencyProperty.Register("Stretch", typeof(Stretch), typeof(PhotoIcon), new PropertyMetadata(Stretch.Uniform));

        /// <summary>
        /// Both images share one stretch mode; the getter reports imgPhoto's.
        /// </summary>
        public Stretch Stretch
        {
            get
            {
                return imgPhoto.Stretch;
            }
            set
            {
                imgPhoto.Stretch = value;
                imgPhoto2.Stretch = value;
            }
        }

        public static readonly DependencyProperty PhotoTitleProperty =
            DependencyProperty.Register("PhotoTitle", typeof(string), typeof(PhotoIcon), null);

        public static readonly DependencyProperty TitleVisibilityProperty =
            DependencyProperty.Register("TitleVisibility", typeof(Visibility), typeof(PhotoIcon), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// A null or empty title collapses txtTitle, and a non-empty one makes it visible,
        /// overriding an earlier TitleVisibility of Collapsed.
        /// </summary>
        public string PhotoTitle
        {
            get { return txtTitle.Text; }
            set
            {
                txtTitle.Text = value;
                txtTitle.Visibility = string.IsNullOrEmpty(value) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public Visibility TitleVisibility
        {
            get { return txtTitle.Visibility; }
            set { txtTitle.Visibility = value; }
        }

        public static readonly DependencyProperty PhotoBorderProperty =
            DependencyProperty.Register("PhotoBorder", typeof(Thickness), typeof(PhotoIcon), new PropertyMetadata(new PropertyChangedCallback(OnPhotoBorderChanged)));
        /// <summary>
        /// Any non-zero thickness gives boxPhoto a 1-pixel border: Thickness(4) sets 4 on
        /// photoBorder and photoReflectionBorder but 1 on boxPhoto; only Thickness(0) removes it.
        /// </summary>
        public Thickness PhotoBorder
        {
            get { return photoBorder.BorderThickness; }
            set
            {
                photoBorder.BorderThickness = value;
                photoReflectionBorder.BorderThickness = value;

                if (value == new Thickness(0))
                {
                    boxPhoto.BorderThickness = new Thickness(0);
                }
                else
                {
                    boxPhoto.BorderThickness = new Thickness(1);
                }
            }
        }

        public static readonly DependencyProperty PhotoBorderColorProperty =
            DependencyProperty.Register("PhotoBorderColor", typeof(Brush), typeof(PhotoIcon), new PropertyMetadata(new PropertyChangedCallback(OnPhotoBorderColorChanged)));
        public Brush PhotoBorderColor
        {
            get { return photoBorder.BorderBrush; }
            set { photoBorder.BorderBrush = value; }
        }

        /// <summary>
        /// Delays the spinner: started when an image begins loading, it shows icoLoading only if
        /// ImageOpened has not stopped it within the interval set in Loaded, so fast loads never
        /// show the spinner.
        /// </summary>
        private DispatcherTimer _timerShowSpin = new DispatcherTimer();

        /// <summary>
        /// Read only in PhotoIcon_Loaded, so it must be set before the control loads to take
        /// effect.
        /// </summary>
        private PhotoIconAppearEffect _effect = PhotoIconAppearEffect.None;
        public PhotoIconAppearEffect IconAppearEffect
        {
            get { return this._effect; }
            set { this._effect = value; }
        }

        private Storyboard _selectedSB;
        /// <summary>
        /// Refreshes the time text each second while the video plays; stopped on every play-box
        /// click and restarted only when playback starts.
        /// </summary>
        private DispatcherTimer _videoTimer = new DispatcherTimer();
        /// <summary>
        /// Kept apart from videoSrc.Source, so the player only receives a source when the play box
        /// is clicked.
        /// </summary>
        private string _videoSrc = "";

        public PhotoIcon()
        {
            InitializeComponent();

            this.Loaded += PhotoIcon_Loaded;
        }

        /// <summary>
        /// Stores the FlickrPhoto in Tag and starts loading its small image at once, which starts
        /// the spinner timer before Loaded has given it an interval and Tick handler.
        /// </summary>
        public PhotoIcon(FlickrPhoto fp, double margin, double photoSize)
        {
            InitializeComponent();

            this.Loaded += PhotoIcon_Loaded;

            this.Tag = fp;

            this.Source = new BitmapImage(new Uri(fp.SourceSmallUrl, UriKind.Absolute));
            this.Margin = new Thickness(margin);
            this.PhotoTitle = fp.Title;
            this.PhotoSize = photoSize;
        }

        /// <summary>
        /// Starts the spinner timer regardless of ShowWaitIcon, then assigns Source.
        /// </summary>
        public void SetSourceWithLoadingIndicator(ImageSource src)
        {
            _timerShowSpin.Start();

            this.Source = src;
        }

        /// <summary>
        /// Clears both images directly, leaving _isInit and the dependency property value as they
        /// were, so the appear animation does not replay for a later image.
        /// </summary>
        public void ResetSource()
        {
            this.imgPhoto.Source = null;
            this.imgPhoto2.Source = null;
        }

        void PhotoIcon_Loaded(object sender, RoutedEventArgs e)
        {
            // following codes are for some pages that Background is not Trasparent
            this.boxPhoto.Background = this.Background;
            this.txtTitle.Foreground = this.Foreground;

            // Half a second before the spinner shows; the handler stops the timer, so each start
            // fires at most once.
            _timerShowSpin.Interval = TimeSpan.FromSeconds(.5d);
            _timerShowSpin.Tick += (a, b) =>
            {
                _timerShowSpin.Stop();

                this.icoLoading.Visibility = Visibility.Visible;
            };

            switch (_effect)
            {
                case PhotoIconAppearEffect.Fade:
                    // Fade starts from fully transparent so sbFadeIn has something to reveal, unless
                    // the first image already opened. Flip and Drop leave opacity as it is.
                    if (!_isInit)
                    {
                        this.photoContainer.Opacity = 0;
                    }
                    this._selectedSB = this.sbFadeIn;
                    break;
                case PhotoIconAppearEffect.Flip:
                    this._selectedSB = this.sbFlip;
                    break;
                case PhotoIconAppearEffect.Drop:
                    this._selectedSB = this.sbDrop;
                    break;
                default:
                    this._selectedSB = null;
                    break;
            }

            // Outside the Playing state the tick writes nothing, leaving videoSts as the state
            // handlers set it.
            this._videoTimer.Interval = TimeSpan.FromSeconds(1d);
            this._videoTimer.Tick += (a, b) =>
            {
                if (this.videoSrc.CurrentState == SmoothStreamingMediaElementState.Playing)
                {
                    // Formats mm:ss from the Minutes and Seconds components, so longer spans wrap:
                    // a position of 1:05:30 shows as 05:30.
                    this.videoSts.Text = this.videoSrc.CurrentState.ToString() + " > " + this.videoSrc.Position.Minutes.ToString("00") + ":" + this.videoSrc.Position.Seconds.ToString("00") + " / " + this.videoSrc.NaturalDuration.TimeSpan.Minutes.ToString("00") + ":" + this.videoSrc.NaturalDuration.TimeSpan.Seconds.ToString("00");
                }
            };
        }

        private static void OnPhotoSizeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            PhotoIcon photo = (PhotoIcon)obj;
            photo.PhotoSize = (double)e.NewValue;
        }

        private static void OnPhotoBorderChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            PhotoIcon photo = (PhotoIcon)obj;
            photo.PhotoBorder = (Thickness)e.NewValue;
        }

        private static void OnPhotoBorderColorChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            PhotoIcon photo = (PhotoIcon)obj;
            photo.PhotoBorderColor = (Brush)e.NewValue;
        }

        /// <summary>
        /// Becomes true when the first image opens and is never reset; it gates the one-time reveal
        /// and storyboard in SetImageSource and the zero starting opacity for Fade in Loaded.
        /// </summary>
        private bool _isInit = false;
        /// <summary>
        /// Forwards values set through the dependency property to the CLR setter and so to
        /// SetImageSource.
        /// </summary>
        private static void OnSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            PhotoIcon photo = (PhotoIcon)obj;

            photo.Source = (ImageSource)e.NewValue;
        }

        /// <summary>
        /// A non-null value must be a BitmapImage, since the cast throws for other ImageSource
        /// types; null clears both images without touching the spinner or its timer.
        /// </summary>
        private void SetImageSource(ImageSource value)
        {
            if (value != null)
            {
                if (this.ShowWaitIcon)
                {
                    _timerShowSpin.Start();
                }

                BitmapImage src = (BitmapImage)value;
                // Each image passed in gets its own handler; every open hides the spinner and
                // cancels the pending delay, while the _isInit block runs only for the first image
                // to open.
                src.ImageOpened += (sender, e) =>
                {
                    this.icoLoading.Visibility = Visibility.Collapsed;
                    this._timerShowSpin.Stop();

                    if (!_isInit)
                    {
                        _isInit = true;

                        // The photo and reflection boxes are made visible only once the first
                        // image has opened, the reflection only while ShowReflection is on.
                        this.boxPhoto.Visibility = Visibility.Visible;
                        this.boxReflection.Visibility = this.ShowReflection ? Visibility.Visible : Visibility.Collapsed;

                        // If the image opens before Loaded has chosen a storyboard, none plays,
                        // and with _isInit already true it never plays later.
                        if (this._selectedSB != null)
                        {
                            this._selectedSB.Begin();
                        }
                    }
                };
                this.imgPhoto.Source = src;
                this.imgPhoto2.Source = src;
            }
            else
            {
                this.imgPhoto.Source = value;
                this.imgPhoto2.Source = value;
            }
        }

        /// <summary>
        /// Changing the URL hides the video panel and unloads the player; the new URL reaches the
        /// player only on the next play-box click.
        /// </summary>
        private void SetVideoSource(string value)
        {
            this._videoSrc = value;

            this.sbHideVideo.Begin();

            if (this.videoSrc.CurrentState == SmoothStreamingMediaElementState.Playing)
            {
                this.videoSrc.Stop();
            }

            this.videoSrc.Source = null;
        }

        /// <summary>
        /// With no video URL the click is left unhandled so it can bubble; otherwise it is marked
        /// handled and toggles playback.
        /// </summary>
        private void boxPlay_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(this._videoSrc))
            {
                e.Handled = true;

                // The panel is shown and the player loaded only when it has no source or a
                // different one, so repeated clicks on the same video just toggle play and pause.
                if (this.videoSrc.Source == null || this.videoSrc.Source.ToString() != this._videoSrc)
                {
                    this.sbShowVideo.Begin();
                    this.videoSrc.Source = new Uri(this._videoSrc, UriKind.RelativeOrAbsolute);
                }

                // Stopping the timer first means a pause also freezes the time text.
                this._videoTimer.Stop();
                if (this.videoSrc.CurrentState != SmoothStreamingMediaElementState.Playing)
                {
                    this._videoTimer.Start();
                    this.videoSrc.Play();
                }
                else
                {
                    if (this.videoSrc.CurrentState == SmoothStreamingMediaElementState.Playing)
                    {
                        this.videoSrc.Pause();
                    }
                }
            }
        }

        private void videoSrc_CurrentStateChanged(object sender, RoutedEventArgs e)
        {
            this.videoSts.Text = this.videoSrc.CurrentState.ToString();
            // The photo spinner doubles as the video buffering indicator, shown while the player
            // is Opening or Buffering.
            this.icoLoading.Visibility = this.videoSrc.CurrentState == SmoothStreamingMediaElementState.Buffering || this.videoSrc.CurrentState == SmoothStreamingMediaElementState.Opening ? Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        private void videoSrc_MediaFailed(object sender, ExceptionRoutedEventArgs e)
        {
            this.videoSts.Text = e.ErrorException.Message;

            // With the source cleared, the next play-box click assigns it again and shows the
            // video panel, allowing a retry.
            this.videoSrc.Source = null;

            MessageBox.Show("Flickrlight cannot open the video file. Please try again.");
        }

        private void videoSrc_MediaEnded(object sender, RoutedEventArgs e)
        {
            this.videoSts.Text = this.videoSrc.CurrentState.ToString();
            // The one-second timer keeps running after the end but writes text only while Playing.
            this.videoSrc.Stop();
        }

        private void videoSrc_MediaOpened(object sender, RoutedEventArgs e)
        {
            this.videoSts.Text = "Opened";
        }
    }
}
