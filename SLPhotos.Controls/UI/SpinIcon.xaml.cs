using System.Windows.Controls;

namespace SLPhotos.Controls.UI
{
    /// <summary>
    /// The busy indicator shown while something loads.
    /// </summary>
    public partial class SpinIcon : UserControl
    {
        public SpinIcon()
        {
            InitializeComponent();
        }
    }
}
