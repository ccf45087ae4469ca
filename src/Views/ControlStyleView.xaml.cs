/*
 * Dialog for editing a ControlState object that the window exposes as a bindable property, with
 * itself as DataContext. Save sets IsSaved to true and closes, while Cancel closes and leaves
 * IsSaved false, so the caller checks IsSaved before using ControlState. Dragging with the left
 * button held over the grid moves the window.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using Ixviro.Models;
using Ixviro.SoftwareLog;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for ControlStyleView.xaml
    /// </summary>
    public partial class ControlStyleView : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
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

        ControlState _ControlState;
        public ControlState ControlState
        {
            get
            {
                return _ControlState;
            }
            set
            {
                if (_ControlState != value)
                {
                    _ControlState = value;
                    OnPropertyChanged("ControlState");
                }
            }
        }

        public ControlStyleView()
        {
            try
            {

                InitializeComponent();
                this.DataContext = this;

                // The setter raises PropertyChanged, so bindings attached through the DataContext
                // pick up this new object. A caller can assign a different ControlState after
                // construction because the property is public.
                ControlState = new ControlState();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, (new StackTrace()).GetFrame(0).GetMethod().Name);
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            IsSaved = true;
            this.Close();
        }

        private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // DragMove is only valid while the left mouse button is down, so other mouse moves are
            // ignored.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                DragMove();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Leaves IsSaved unchanged, so it is still false from construction because only Save
            // sets it.
            this.Close();
        }
    }
}
