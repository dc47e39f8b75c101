using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using SLPhotos.Controls.Flickr;

namespace SLPhotos.Controls.UI
{
    /// <summary>
    /// An album cover with its title; the album is kept in Tag.
    /// </summary>
    public partial class AlbumIcon : UserControl
    {
        public AlbumIcon(FlickrSet set)
        {
            InitializeComponent();
            this.Tag = set;
            txtTitle.Text = set.Title;
        }

        public void LoadCoverPhoto()
        {
            imgCover.Source = new BitmapImage(new Uri(((FlickrSet)this.Tag).PrimaryPhoto.SourceSmallUrl, UriKind.Absolute));
        }

        public void RunShake()
        {
            sbShake.Begin();
        }
    }
}
