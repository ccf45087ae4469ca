using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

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
