/*
 * Code-behind for a user control whose logout event handler hands the logout to the application's
 * main window.
 */
using System.Windows;
using System.Windows.Controls;

namespace PrinoLin
{
    /// <summary>
    /// Interaction logic for SessionControl.xaml
    /// </summary>
    public partial class SessionControl : UserControl
    {
        public SessionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Requires Application.Current.MainWindow to be a MainWindow, or the cast throws
        /// InvalidCastException.
        /// </summary>
        private void Logout(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).Logout();
        }
    }
}
