using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using SLPhotos.Controls.Flickr;

namespace SLPhotos.Controls.UI
{
    public partial class TransitionImage : UserControl
    {               
      
        /// <summary>
        /// The getter and setter below go straight to the two photo icons; values set through the
        /// dependency system reach them through OnImageBorderChanged.
        /// </summary>
        public static readonly DependencyProperty ImageBorderProperty =
            DependencyProperty.Register("ImageBorder", typeof(Thickness), typeof(TransitionImage), new PropertyMetadata(new PropertyChangedCallback(OnImageBorderChanged)));
        public List<FlickrPhoto> FlickrPhotoList { get; set; }
         
        
        /// <summary>
        /// True from the moment TransitionToIndex accepts a request until TransFinishStatus runs,
        /// or until the image fails to load.
        /// </summary>
        public bool IsInTransition
        {
            get { return this._isIntransition; }
        }
        /// <summary>
        /// Clearing the flag also makes a pending GetPhotoSize callback in TransitionToIndex do
        /// nothing, so a request that is still loading is dropped rather than shown.
        /// </summary>
        public void CancelTransition()
        {
            this._isIntransition = false;
        }
        public Thickness ImageBorder
        {
            get { return this.imgFrom.PhotoBorder; }
            set 
            { 
                this.imgFrom.PhotoBorder = value;
                this.imgTo.PhotoBorder = value;
            }
        }   

        private static void OnImageBorderChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            TransitionImage image = (TransitionImage)obj;
            image.ImageBorder = (Thickness)e.NewValue;
        }

        public static readonly DependencyProperty ImageStretchProperty =
       DependencyProperty.Register("ImageStretch", typeof(Stretch), typeof(TransitionImage), new PropertyMetadata(Stretch.Uniform));
         

        public Stretch ImageStretch
        {
            get { return this.imgFrom.Stretch; }
            set
            {
                this.imgFrom.Stretch = value;
                this.imgTo.Stretch = value;
            }
        }

        public static readonly DependencyProperty ShowReflectionProperty =
         DependencyProperty.Register("ShowReflection", typeof(bool), typeof(TransitionImage), new PropertyMetadata(true));

      
        /// <summary>
        /// The setter stores the value for the getter and forwards it to the icons.
        /// </summary>
        public bool ShowReflection
        {
            get { return (bool)this.GetValue(ShowReflectionProperty); }
            set
            {                
                this.SetValue(ShowReflectionProperty, value);
                this.imgFrom.ShowReflection = value;
                this.imgTo.ShowReflection = value;
            }
        }

        public static readonly DependencyProperty LoadingIconSizeProperty =
         DependencyProperty.Register("LoadingIconSize", typeof(double), typeof(TransitionImage), new PropertyMetadata(20.0));
        
        /// <summary>
        /// As with ShowReflection, the setter stores the value (default 20.0) and resizes the
        /// spinner.
        /// </summary>
        public double LoadingIconSize
        {
            get { return (double)this.GetValue(LoadingIconSizeProperty); }
            set
            {
                this.SetValue(LoadingIconSizeProperty, value);
                this.icoLoading.Width = value;
                this.icoLoading.Height = value;
            }
        }

        private FlickrUtility _flickrUtil = new FlickrUtility();
        private TransitionImageEffect _effect;
        private Storyboard _selectedSB;
        private int _currentIdx=-1;
        private TransitionImageSize _imgSize = TransitionImageSize.Original;
        private DispatcherTimer _timerShowSpin = new DispatcherTimer();
        private DispatcherTimer _timerSlideShow = new DispatcherTimer();
        private bool _isIntransition = false;

        public TransitionImageEffect TransitionEffect
        {
            get { return _effect; }
            set { _effect = value; }
        }

        public TransitionImageSize ImageSize
        {
            get { return _imgSize; }
            set { _imgSize = value; }
        }
        public bool ShowTitle { get; set; }

        public TransitionImage()
        {
            InitializeComponent();

            Loaded+= new RoutedEventHandler(TransitionImage_Loaded);

            // Handlers are attached once here, as Loaded runs again each time the control
            // re-enters the tree.
            this._timerShowSpin.Tick += (a, b) =>
            {
                this._timerShowSpin.Stop(); 
                this.icoLoading.Visibility = Visibility.Visible;
            };
            this._timerSlideShow.Tick += (a, b) =>
                {
                    this.TransitionToNext();
                };

            // Every storyboard shares one completion handler, which moves the new picture into
            // imgFrom and ends the transition.
            this.sbFade.Completed += new EventHandler(StoryBoard_Completed);
            this.sbFlip.Completed += new EventHandler(StoryBoard_Completed);
            this.sbFlipBack.Completed += new EventHandler(StoryBoard_Completed);
            this.sbFlipFront.Completed += new EventHandler(StoryBoard_Completed);
            this.sbFlipFrontBack.Completed += new EventHandler(StoryBoard_Completed);     
        }

        /// <summary>
        /// The effect is read here, so the initial storyboard follows TransitionEffect as it was
        /// when the control loaded; the Prev/Next methods pick the storyboard again for the flip
        /// effects, and a Fade transition picks its own.
        /// </summary>
        void TransitionImage_Loaded(object sender, RoutedEventArgs e)
        { 
            // The spinner appears only if loading takes longer than 0.3 s, so fast loads never
            // flash it.
            this._timerShowSpin.Interval = TimeSpan.FromSeconds(0.3);
     
            switch (this._effect)
            {
                case TransitionImageEffect.Fade:
                    this._selectedSB = sbFade;
                    break;
                case TransitionImageEffect.Flip:
                    this._selectedSB = sbFlip;
                    break;
                case TransitionImageEffect.FlipFront:
                    this._selectedSB = sbFlipFront;
                    break;
                default:
                    this._selectedSB = null;
                    break;
            }                      
        }

        public void ResetSource()
        {
            this.imgFrom.Source = null;
            this.imgTo.Source = null; 
        }

        /// <summary>
        /// The timer's Tick handler is attached once, in the constructor, so each tick advances
        /// once however often the show is started.
        /// </summary>
        public void StartSlideShow(TimeSpan interval)
        {
            this.TransitionToNext();
            this._timerSlideShow.Interval = interval;

            this._timerSlideShow.Start();
        }

        public void StopSlideShow()
        {
            this._timerSlideShow.Stop(); 
        }

        #region transition
        /// <summary>
        /// The flip effects use a reverse storyboard when going backwards; Fade and None keep the
        /// current one.
        /// </summary>
        public int TransitionToPrev()
        {
            // A request during a transition is ignored and leaves the index as it is.
            if (this._isIntransition)
            {
                return this._currentIdx;
            }
            if (TransitionEffect == TransitionImageEffect.Flip)
            {
                _selectedSB = this.sbFlipBack;
            }
            else if (TransitionEffect == TransitionImageEffect.FlipFront)
            {
                _selectedSB = this.sbFlipFrontBack;
            }

            // Wraps to the last photo: with 5 photos, index 0 goes to 4. An empty list gives -1
            // and the indexer then throws.
            this._currentIdx--;
            if (this._currentIdx < 0)
            {
                this._currentIdx = FlickrPhotoList.Count-1;
            }
            this.TransitionToIndex(this._currentIdx);
            return this._currentIdx;
        }
        public int TransitionToNext()
        {
            if (this._isIntransition)
            {
                return this._currentIdx;
            }
            if (TransitionEffect == TransitionImageEffect.Flip)
            {
                _selectedSB = this.sbFlip;
            }
            else if (TransitionEffect == TransitionImageEffect.FlipFront)
            {
                _selectedSB = this.sbFlipFront;
            }

            // Wraps to the first photo: with 5 photos, index 4 goes to 0.
            this._currentIdx++;
            if (this._currentIdx >= FlickrPhotoList.Count)
            {
                this._currentIdx = 0;
            }
            this.TransitionToIndex(this._currentIdx);
            return this._currentIdx;
        }

        /// <summary>
        /// transition to target image by index
        /// </summary>
        /// <param name="idx"></param>
        public void TransitionToIndex(int idx)
        {
            // A request made during a transition is ignored; Prev/Next return before changing
            // _currentIdx then.
            if (this._isIntransition == false)
            {
                this._isIntransition = true;
                var fp = this.FlickrPhotoList[idx];
                fp.GetPhotoSize((fr) =>
                {
                    // Re-checked because CancelTransition may have run while the size lookup was
                    // pending.
                    if (this._isIntransition)
                    { 
                        this._currentIdx = idx;               
                        this._timerShowSpin.Start();

                        this.LoadComingImage();
                    }
                });                
            }
        }

        /// <summary>
        /// With no effect, the image goes straight into imgFrom; otherwise it loads into imgTo and
        /// the storyboard starts only once the bitmap has opened, so the animation never shows a
        /// blank frame.
        /// </summary>
        private void LoadComingImage()
        {
            var fp = this.FlickrPhotoList[this._currentIdx];

            BitmapImage bi = new BitmapImage(new Uri(GetImageUrl(fp), UriKind.Absolute));
            if (this.TransitionEffect == TransitionImageEffect.None)
            {
                bi.ImageOpened += (sender, e) =>
                {
                    this._timerShowSpin.Stop();
                    this.icoLoading.Visibility = Visibility.Collapsed;
                    this.TransFinishStatus();
                };
                bi.ImageFailed += (sender, e) =>
                {
                    this._timerShowSpin.Stop();
                    this.icoLoading.Visibility = Visibility.Collapsed;
                    this._isIntransition = false;
                };
                this.imgFrom.Source = bi;
                this.imgFrom.IsVideo = fp.Media == "video";
                this.imgFrom.VideoSource = GetVideoUrl(fp);
            }
            else
            {
                // Stopping all storyboards first resets any animated values before
                // InitTransitionSB hides imgTo's box.
                this.StopAllStoryBoard();
                this.InitTransitionSB();
           
               
                bi.ImageOpened += (a, b) =>
                {
                    this._timerShowSpin.Stop(); 
                    this._selectedSB.Begin(); 
                    this.icoLoading.Visibility = Visibility.Collapsed;
                    this.txtTitle.Visibility = Visibility.Collapsed;             
                };
                // On failure the spinner stops and hides, and the old picture stays shown.
                bi.ImageFailed += (a, b) =>
                {
                    this._timerShowSpin.Stop();
                    this.icoLoading.Visibility = Visibility.Collapsed;
                    this._isIntransition = false;
                };

                this.imgTo.Source = bi;
                this.imgTo.IsVideo = fp.Media == "video";
                this.imgTo.VideoSource = GetVideoUrl(fp);
            }

            //preload next image 
            this.PreloadNextImage();
        }

        /// <summary>
        /// imgFrom is reloaded from the same URL, which is expected to be cached by now, and the
        /// storyboards are stopped only after it opens so the old front frame never shows through.
        /// </summary>
        private void StoryBoard_Completed(object sender, EventArgs e)
        {
            FlickrPhoto fp = this.FlickrPhotoList[this._currentIdx];

            BitmapImage bi = new BitmapImage(new Uri(GetImageUrl(fp), UriKind.Absolute));           
            bi.ImageOpened += (a, b) =>
            {
                this.StopAllStoryBoard();
            };
            imgFrom.Source = bi;
            this.imgFrom.IsVideo = fp.Media == "video";
            this.imgFrom.VideoSource = GetVideoUrl(fp);
            this.TransFinishStatus();

            // Returns to the forward flip after a backward flip finished; FlipFront is not reset
            // here.
            if (this.TransitionEffect == TransitionImageEffect.Flip)
            {
                _selectedSB = sbFlip;
            }
        }
        private void StopAllStoryBoard()
        {
            this.sbFlip.Stop();
            this.sbFlipBack.Stop();
            this.sbFade.Stop();
            this.sbFlipFront.Stop();
            this.sbFlipFrontBack.Stop();
        }

        private void InitTransitionSB()
        {
            switch (this.TransitionEffect)
            { 
                case TransitionImageEffect.Fade: 
                    this.boxImgTo.Opacity = 0;
                    this._selectedSB = this.sbFade;
                    break;
                case TransitionImageEffect.Flip:
                    this.boxImgTo.Visibility = Visibility.Collapsed;
                    break;
                case TransitionImageEffect.FlipFront:
                    this.boxImgTo.Opacity = 0;
                    break;
                default:
                    break; 
            }
        }

        private void TransFinishStatus()
        {
            FlickrPhoto fp = this.FlickrPhotoList[this._currentIdx];
            if (this.ShowTitle)
            {
                this.txtTitle.Text = fp.Title;
                this.txtTitle.Visibility = Visibility.Visible;
            }
            this._isIntransition = false; 
        }
        #endregion

        /// <summary>
        /// Fetches the next photo's URL and discards the result so that the next transition can
        /// load from cache; the index wraps in the same way as TransitionToNext.
        /// </summary>
        private void PreloadNextImage()
        {
            var nextIdx = this._currentIdx + 1 >= this.FlickrPhotoList.Count ? 0 : this._currentIdx + 1;
            var fp = this.FlickrPhotoList[nextIdx];
            fp.GetPhotoSize((fr) =>
            {
                string url = GetImageUrl(fp);
                this._flickrUtil.InvokeFlickrAPI(url, null);
            });
        }
        
        /// <summary>
        /// An unknown size falls back to the medium URL.
        /// </summary>
        private string GetImageUrl(FlickrPhoto fp)
        {
            switch (this._imgSize)
            {
                case TransitionImageSize.Small:
                    return fp.SourceSmallUrl;
                case TransitionImageSize.Medium:
                    return fp.SourceMediumUrl;
                case TransitionImageSize.Large:
                    return fp.SourceLargeUrl;
                case TransitionImageSize.Original:
                    return fp.SourceOriginalUrl; 
            }
            return fp.SourceMediumUrl;
        }

        /// <summary>
        /// Prefers the HD MP4 and falls back to the site MP4 when the HD one is null or empty.
        /// </summary>
        private string GetVideoUrl(FlickrPhoto fp)
        {
            if (string.IsNullOrEmpty(fp.HDMP4) == false)
            {
                return fp.HDMP4;
            }
            return fp.SiteMP4;
        }
        
    }
}
