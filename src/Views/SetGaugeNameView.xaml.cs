/*
 * Lets the user edit a Gauge passed in through the Gauge property and saves it as an upsert keyed
 * on DeviceAddress. Save looks the address up among the gauges returned by Get, then updates or
 * inserts, sets IsSaved true and closes. Cancel sets IsSaved false and closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;

using Ixviro.Models;

using System.Windows.Input;


namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for SetGaugeNameView.xaml
    /// </summary>
    public partial class SetGaugeNameView : Window, INotifyPropertyChanged
    {
        public bool IsSaved { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public SetGaugeNameView()
        {
            this.InitializeComponent();
            DataContext = this;

        }

        private Gauge _Gauge;
        public Gauge Gauge
        {
            set
            {
                if (_Gauge != value)
                {
                    _Gauge = value;
                    OnPropertyChanged("Gauge");
                }
            }
            get
            {
                return _Gauge;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

            // Gauge must be set before Save is clicked. Copying the stored Id onto this instance
            // makes Update target the existing record for that address instead of adding a
            // duplicate.
            var gauge = Gauge.Get().FirstOrDefault(x => x.DeviceAddress == Gauge.DeviceAddress);

            if (gauge != null)
            {
                Gauge.Id = gauge.Id;
                Gauge.Update();
            }
            else
            {
                Gauge.Insert();
            }

            IsSaved = true;
            this.Close();
        }


        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            IsSaved = false;
            this.Close();
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
delegate ()
{
  if (e.LeftButton == MouseButtonState.Pressed)
      this.DragMove();
}
));
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            // Clears the name text box and returns focus to it so typing can start again at once.
            txtGaugeName.Clear();
            txtGaugeName.Focus();
        }
    }
}
