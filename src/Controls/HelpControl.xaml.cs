/*
 * User control that loads its XAML content and fits its document viewer to page width once loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace Ixviro.Controls
{
    public partial class HelpControl : UserControl
    {
        public HelpControl()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree, refitting each
            // time.
            DocumentViewer.FitToWidth();
        }
    }
}
