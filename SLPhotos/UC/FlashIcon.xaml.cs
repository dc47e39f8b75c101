/*
 * Plays the sbFlash storyboard on the icoFlash image. One overload swaps in a new image source
 * first; the other replays the current one.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SLPhotos.UC
{
    public partial class FlashIcon : UserControl
    {
        public FlashIcon()
        {
            InitializeComponent();
        }
        public void Flash(ImageSource src)
        {
            this.icoFlash.Source = src;
            this.sbFlash.Begin();
        }
        public void Flash()
        {
            this.sbFlash.Begin();
        }
    }
}
