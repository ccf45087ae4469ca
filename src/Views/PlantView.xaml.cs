/*
 * Dialog for creating or editing a Plant. The constructor binds the window to itself and starts
 * with a new Plant. Save validates the Plant, then inserts or updates it depending on its Id, and
 * closes with IsSaved true. A validation failure shows the message and keeps the window open.
 * Cancel closes with IsSaved false, and a left-button drag on the grid moves the window.
 * Exceptions in any handler are logged through HandleException and leave the window open.
 */
using Ixviro.Models;
using Ixviro.SoftwareLog;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for PlantView.xaml
    /// </summary>
    public partial class PlantView : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        bool _InitialFocused = true;
        public bool InitialFocused
        {
            get
            {
                return _InitialFocused;
            }
            set
            {
                // Assigning the current value still raises two notifications: the field is forced
                // to false and announced, then set to the value and announced again. For example,
                // with the field true, setting true emits false and then true, so a binding always
                // sees a transition. Setting false while it is false emits false twice. Assigning
                // a different value emits a single notification.
                if (_InitialFocused == value)
                {
                    _InitialFocused = false;
                    OnPropertyChanged("InitialFocused");
                }
                _InitialFocused = value;
                OnPropertyChanged("InitialFocused");
            }
        }

        bool _IsSaved;
        public bool IsSaved
        {
            get
            {
                return _IsSaved;
            }
            set
            {
                if (_IsSaved != value)
                {
                    _IsSaved = value;
                    OnPropertyChanged("IsSaved");
                }
            }
        }

        Plant _Plant;
        public Plant Plant
        {
            get
            {
                return _Plant;
            }
            set
            {
                if (_Plant != value)
                {
                    _Plant = value;
                    OnPropertyChanged("Plant");
                }
            }
        }

        public PlantView()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;

                Plant = new Plant();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, (new StackTrace()).GetFrame(0).GetMethod().Name);
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A null or whitespace result means the Plant passed validation; anything else is
                // the message to show.
                var validationError = Plant.ValidatePlant();

                if (!string.IsNullOrWhiteSpace(validationError))
                {
                    MessageBox.Show(validationError, "Validation error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    // An Id of 0 takes the Insert path; any other Id updates the existing record
                    // through Update.
                    if (Plant.Id == 0)
                    {
                        Plant.Insert();
                    }
                    else
                    {
                        Plant.Update();
                    }

                    // Reached only if Insert or Update returned without throwing; otherwise the
                    // catch logs the error and the window stays open.
                    IsSaved = true;
                    this.Close();
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, (new StackTrace()).GetFrame(0).GetMethod().Name);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                IsSaved = false;

                this.Close();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, (new StackTrace()).GetFrame(0).GetMethod().Name);
            }
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // The drag check runs synchronously on the application dispatcher at Normal priority,
            // and DragMove runs only while the left button is pressed.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                 (Action)(() =>
                 {
                     if (e.LeftButton == MouseButtonState.Pressed)
                         DragMove();
                 }));
        }
    }
}
