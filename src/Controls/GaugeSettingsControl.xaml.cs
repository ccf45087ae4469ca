/*
 * Code-behind user control that only loads its XAML-defined content through InitializeComponent.
 */
using System.Windows.Controls;

namespace Ixviro.Controls
{
    public partial class GaugeSettingsControl : UserControl
    {
        public GaugeSettingsControl()
        {
            InitializeComponent();            
        }
    }
}
