/*
 * A dialog that edits one GaugeRecord and saves it, reporting through IsSaved whether the user
 * saved or cancelled before the window closed. A new record (Id 0) gets a timestamp name when it
 * is assigned. On save, a new record first has its gauges marked as saved, backed up and written
 * out, and is then inserted; an existing record is updated instead. Validation errors are shown
 * and leave the dialog open.
 */
using Ixviro.Helpers;
using Ixviro.Models;
using Ixviro.SoftwareLog;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for GaugeRecordView.xaml
    /// </summary>
    public partial class GaugeRecordView : Window, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string info)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(info));
        }

        public GaugeRecordView()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                // Assigning through the property, not the field, is what runs the default-name
                // logic for this new record.
                GaugeRecord = new GaugeRecord();
            }
            catch (Exception ex)
            {
                ex.FoundException(
                    System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        bool _IsSaved;
        /// <summary>
        /// Gets or sets the value of _IsSaved
        /// </summary>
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

        GaugeRecord _GaugeRecord;
        /// <summary>
        /// Gets or sets the value of _GaugeRecord
        /// </summary>
        public GaugeRecord GaugeRecord
        {
            get
            {
                return _GaugeRecord;
            }
            set
            {
                // Runs only when a different object is assigned, so the default name is applied
                // once per assigned record.
                if (_GaugeRecord != value)
                {
                    _GaugeRecord = value;
                    OnPropertyChanged("GaugeRecord");

                    if (GaugeRecord != null)
                    {
                        if (GaugeRecord.Id == 0)
                        {
                            // Only unsaved records (Id 0) are named here. The format is year,
                            // month, day, a dash, then hour, minute, second, which gives a
                            // 15-character name.
                            GaugeRecord.Name = DateTime.Now.ToString("yyyyMMdd-HHmmss");
                        }
                    }
                }
            }
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
				// Shows a busy cursor while validating and saving.
				UIServices.SetBusyState();

				string validationResult = GaugeRecord.ValidateGaugeRecord();
                if (!String.IsNullOrWhiteSpace(validationResult))
                {
                    WPFCustomMessageBox.CustomMessageBox.Show(validationResult, "Validation error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }
                // For a new record the order is: mark each gauge as saved, write the backup, await
                // WriteGaugeDetails, then Insert. The insert therefore waits until the details
                // have been written.
                if (GaugeRecord.Id == 0)
                {
                    //BackUp Data for Save

                    foreach (var gauge in GaugeRecord.Gauges)
                    {
                        gauge.IsSaved = true;
                    }
                    Gauge.WriteBackup(GaugeRecord.Gauges);
                    await GaugeRecord.WriteGaugeDetails(String.Empty, true);
                    GaugeRecord.Insert();

                }
                else
                {
                    GaugeRecord.Update();
                }

                // IsSaved is set only once the save path has finished without an exception, so a
                // failed save leaves it false and the window open.
                this.IsSaved = true;
                this.Close();
            }
            catch (Exception ex)
            {
                ex.FoundException(
                   System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                   new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Cancelling sets IsSaved to false before closing, so the caller can tell a cancel
                // from a save.
                this.IsSaved = false;
                this.Close();
            }
            catch (Exception ex)
            {
                ex.FoundException(
                   System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName,
                   new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            // The window is dragged only while the left button is held as the mouse moves over the
            // grid.
            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, 
                                                  new Action(
            () =>
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                    DragMove();
            }));
        }
    }
}
