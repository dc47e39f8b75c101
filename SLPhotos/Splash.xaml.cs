/*
 * Splash screen control whose constructor only loads its markup; its Loaded handler does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SLPhotos
{
	public partial class Splash : UserControl
	{
		public Splash()
		{
			// Required to initialize variables
			InitializeComponent();
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{

		}
	}
}
