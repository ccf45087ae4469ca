/*
 * Window that shows text supplied by its caller through SetRichTextBoxText. The user can drag the
 * window by its grid and close it with a button.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for WhatsNewView.xaml
    /// </summary>
    public partial class WhatsNewView : Window
    {
        public WhatsNewView()
        {
            InitializeComponent();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // Runs synchronously on the application dispatcher, and DragMove runs only while the
            // left button is held down.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                (Action)(() =>
                {
                    if (e.LeftButton == MouseButtonState.Pressed)
                        DragMove();
                }));
        }

        /// <summary>
        /// Builds a new document on each call, so earlier content is discarded. The whole string
        /// goes into one Run inside one Paragraph.
        /// </summary>
        public void SetRichTextBoxText(string text)
        {
            FlowDocument flowDocument = new FlowDocument();
            Paragraph paragraph = new Paragraph(new Run(text));

            flowDocument.Blocks.Add(paragraph);

            richTextBox.Document = flowDocument;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
