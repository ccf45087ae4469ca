/*
 * Code-behind for a WPF settings control that copies the UID text box to the clipboard and shows a
 * popup when the pointer enters a checkbox. The popup's button closes it and opens a mailto
 * message that carries the computer ID from Common.Globals.UID.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ixviro.Controls
{
    /// <summary>
    /// Interaction logic for SoftwareSettingsControl.xaml
    /// </summary>
    public partial class SoftwareSettingsControl : UserControl
    {
        #region Constructor

        public SoftwareSettingsControl()
        {
            InitializeComponent();
        }

        #endregion

        private void LnkCopy_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(this.txtUID.Text);
        }

        private void PCheckBox_MouseEnter(object sender, MouseEventArgs e)
        {
            // Closing first makes an already open popup open again rather than stay as it is.
            this.customerDashboardPopup.IsOpen = false;
            this.customerDashboardPopup.IsOpen = true;            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The popup is closed before the mail handler takes focus.
            this.customerDashboardPopup.IsOpen = false;

            string strComputerID = Common.Globals.UID;
            string mailToLink = "mailto:info@vendor.example";
            // Spaces in the subject and body are written as %20, as a mailto URI needs.
            mailToLink += "?subject=Information%20about%20Custom%20Dashboard%20Panels";
            mailToLink += "&body=ComputerID:%20" + strComputerID;

            // The mailto URI is passed to the shell, which opens whatever mail handler is
            // registered.
            System.Diagnostics.Process.Start(mailToLink);
        }
    }  
}
