/*
 * Shows a modal dialog that binds to itself and edits a PanelState created in its constructor.
 * Save sets IsSaved and closes, cancel closes with IsSaved left false, and holding the left button
 * while moving over the grid drags the window.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Ixviro.Models;
using Ixviro.SoftwareLog;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for PanelStyleView.xaml
    /// </summary>
    public partial class PanelStyleView : Window, INotifyPropertyChanged
    {
        #region Property: IsSaved (member: _IsSaved)
        private bool _IsSaved;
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
        #endregion

        #region Property: PanelState (member: _PanelState)
        /// <summary>
        /// Replacing the object raises PropertyChanged so bindings move to the new instance;
        /// changes inside the object are not reported here.
        /// </summary>
        private PanelState _PanelState;
        public PanelState PanelState
        {
            get
            {
                return _PanelState;
            }
            set
            {
                if (_PanelState != value)
                {
                    _PanelState = value;
                    OnPropertyChanged("PanelState");
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public PanelStyleView()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;

                // A fresh default state, so the dialog has something to bind to even if no caller
                // ever sets one.
                this.PanelState = new PanelState();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(
                    ex,
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name,
                    true, true);
            }
        }

        #region UI Handled Events
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            IsSaved = true;
            this.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // IsSaved keeps its false start value; nothing here undoes changes already written
            // into PanelState.
            this.Close();
        }

        private void Grid_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // DragMove is valid only while the left button is down and throws otherwise, so the
            // check must come first.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
                this.DragMove();
        }
        #endregion
    }
}
