/*
 * WPF user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;


namespace Ixviro.Controls
{
    public partial class MeasurementsControl : UserControl
    {
        public MeasurementsControl()
        {
            // Builds the XAML-declared elements; without it the control stays empty.
            InitializeComponent();
        }
    }
}
