/*
 * Backs an about panel: on load it fills a text block from a resource string, an image click and
 * one button share a helper that opens the website, and another button shows a modal what's-new
 * window with the current version and release notes.
 */
using Ixviro.Common;
using Ixviro.Views;
using System.Diagnostics;
using System.Windows;

namespace Ixviro.Controls
{
    /// <summary>
    /// Interaction logic for AboutControl.xaml
    /// </summary>
    public partial class AboutControl : System.Windows.Controls.UserControl
    {
        public AboutControl()
        {
            InitializeComponent();
        }

        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            OpenWebsite();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtAboutUs.Text = Ixviro.Properties.Resources.AboutUs;
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            OpenWebsite();
        }

        /// <summary>
        /// Both click handlers call this, so the address lives in one place.
        /// </summary>
        private void OpenWebsite()
        {
            Process.Start("https://www.ixviro.example/");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The version and notes are set before ShowDialog, which blocks until the window
            // closes.
            WhatsNewView wnV = new WhatsNewView();
            wnV.lblSoftwareVersion.Text = Globals.MainViewModel.SoftwareVersion;
            wnV.SetRichTextBoxText(Ixviro.Properties.Resources.WhatsNewInVersion);
            wnV.ShowDialog();
        }
    }
}
