using System.Windows;
using System.Windows.Controls;

namespace SLPhotos.UC
{
	public partial class SepLine : UserControl
	{
		/// <summary>
		/// This control only loads its XAML and has no behaviour of its own.
		/// </summary>
		public SepLine()
		{
			// Required to initialize variables
			InitializeComponent();
		}
	}
}
