/*
 * Dialog that collects a device name and reports through IsSaved whether the user confirmed or
 * cancelled. The confirm and cancel buttons each set IsSaved before closing, and a third button
 * empties the name box and puts focus back in it.
 */
using System.ComponentModel;
using System.Windows;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for ConnectFirebaseDeviceView.xaml
    /// </summary>
    public partial class ConnectFirebaseDeviceView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Unlike DeviceName, this raises no PropertyChanged; the caller reads it after the window
        /// has closed.
        /// </summary>
        public bool IsSaved { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        string _DeviceName;
        public string DeviceName
        {
            get
            {
                return _DeviceName;
            }
            set
            {
                if (_DeviceName != value)
                {
                    _DeviceName = value;
                    OnPropertyChanged("DeviceName");
                }
            }
        }

        public ConnectFirebaseDeviceView()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            IsSaved = true;

            this.Close();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            IsSaved = false;

            this.Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            txtGaugeName.Clear();

            txtGaugeName.Focus();
        }
    }
}
