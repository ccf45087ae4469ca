// Stand-in for WPFCustomYesNoMessageBox (CustomYesNoMessageBox): hands on to WPF's MessageBox.
using System.Windows;

namespace WPFCustomYesNoMessageBox
{
    public static class CustomYesNoMessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return MessageBox.Show(messageBoxText, caption, button, icon);
        }
    }
}
