/*
 * Code-behind for a user control that only loads its XAML layout and adds no properties or
 * behavior.
 */
using System.Windows.Controls;

namespace Ixviro.Controls
{
    /// <summary>
    /// Interaction logic for SignalStrengthControl.xaml
    /// </summary>
    public partial class SignalStrengthControl : UserControl
    {
        #region Constructor

        public SignalStrengthControl()
        {
            InitializeComponent();
        }

        #endregion
    }
}
