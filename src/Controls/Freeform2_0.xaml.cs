using System.Windows.Controls;

namespace Ixviro.Controls
{
    /// <summary>
    /// Interaction logic for Freeform2_0.xaml
    /// </summary>
    public partial class Freeform2_0 : UserControl
    {
        public Freeform2_0()
        {
            InitializeComponent();
        }
    }
}
