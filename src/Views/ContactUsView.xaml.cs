/*
 * Backs a contact window that binds to itself, with TitleMessage and Message raising
 * PropertyChanged only when their value really changes. Dragging the grid with the left button
 * moves the window. One button sends the shared main view model to another tab before closing, and
 * the other button just closes.
 */
using System;
using System.Windows;
using System.ComponentModel;

using System.Windows.Input;


namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for ContactUsView.xaml
    /// </summary>
    public partial class ContactUsView : Window, INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public ContactUsView()
        {
            this.InitializeComponent();
            // Setting DataContext after InitializeComponent lets the bindings declared in XAML
            // resolve against this window's own properties.
            DataContext = this;
        }

        private string _TitleMessage;
        public string TitleMessage
        {
            set
            {
                if (_TitleMessage != value)
                {
                    _TitleMessage = value;
                    OnPropertyChanged("TitleMessage");
                }
            }
            get
            {
                return _TitleMessage;
            }
        }

        private string _Message;
        public string Message
        {
            set
            {
                if (_Message != value)
                {
                    _Message = value;
                    OnPropertyChanged("Message");
                }
            }
            get
            {
                return _Message;
            }
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove throws unless the left button is down, so the check inside guards it; the
            // call is marshalled through the application dispatcher at Normal priority.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
delegate ()
{
  if (e.LeftButton == MouseButtonState.Pressed)
      this.DragMove();
}
));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Both indices are set on the shared main view model before Close, so the main window
            // already shows tab 3 and settings sub-tab 4 when this window goes away.
            Common.Globals.MainViewModel.SelectedMainTabIndex = 3;
            Common.Globals.MainViewModel.SettingsSelectedTabIndex = 4;
            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

            this.Close();

        }
    }
}
