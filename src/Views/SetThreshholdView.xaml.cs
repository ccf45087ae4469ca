/*
 * Edits a Gauge passed in through the Gauge property, with the same save flow as the gauge-name
 * window. Save updates the stored gauge with the same DeviceAddress or inserts a new one, sets
 * IsSaved true and closes. Cancel sets IsSaved false and closes. Dragging the grid moves the
 * window, and IsFormLoaded separates text changes during start-up from later ones.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using Ixviro.Models;

using System.Windows.Input;


namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for SetThreshholdView.xaml
    /// </summary>
    public partial class SetThreshholdView : Window, INotifyPropertyChanged
    {

        private bool _IsSaved;
        public bool IsSaved
        {
            set
            {
                if (_IsSaved != value)
                {
                    _IsSaved = value;
                    OnPropertyChanged("IsSaved");

                }
            }
            get
            {
                return _IsSaved;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Stays false until the Loaded event, so TextChanged events raised while XAML bindings
        /// first fill the text boxes can be told apart from user edits.
        /// </summary>
        private bool IsFormLoaded = false;

        public SetThreshholdView()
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
            // If a gauge with this DeviceAddress is already stored, its Id is copied so Update
            // changes that record; otherwise the gauge is inserted as new.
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

        private void ThresholdValueChanged(object sender, TextChangedEventArgs e)
        {
            if (IsFormLoaded)
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IsFormLoaded = true;
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // The left-button check matters because DragMove throws when the button is not
            // pressed.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
delegate ()
{
  if (e.LeftButton == MouseButtonState.Pressed)
      this.DragMove();
}
));
        }
    }
}
