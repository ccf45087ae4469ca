using System.Windows;
using System.Windows.Controls;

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
            Closing += (sender, e) => { e.Cancel = true; Hide(); };
        }
    }
}
