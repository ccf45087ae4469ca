using System.Windows.Controls;

namespace Ixviro.Controls
{
    /// <summary>
    /// Interaction logic for DataLogInfoControl.xaml
    /// </summary>
    public partial class DataLogInfoControl : UserControl
    {
        public DataLogInfoControl()
        {
            // Loads the XAML markup; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
