/*
 * A window whose close request is cancelled and turned into hiding, so the same instance can be
 * shown again.
 */
using System.Windows;

namespace Ixviro.Controls
{
    /// <summary>
    /// Interaction logic for DashboardEditControl.xaml
    /// </summary>
    public partial class DashboardEditControl : Window
    {
        public DashboardEditControl()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling is needed because a closed WPF window cannot be reopened.
            e.Cancel = true;
            Hide();
        }
    }
}
