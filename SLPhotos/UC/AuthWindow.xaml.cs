/*
 * Modal dialog whose OK and Cancel buttons set DialogResult to true or false, which closes the
 * ChildWindow and tells the caller which button was chosen.
 */
using System.Windows;
using System.Windows.Controls;

namespace SLPhotos.UC
{
    public partial class AuthWindow : ChildWindow
    {
        public AuthWindow()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
