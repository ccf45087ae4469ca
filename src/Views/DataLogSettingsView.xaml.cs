/*
 * Hosts a modal settings window that binds to itself and edits the data-log options of the gauge
 * currently selected in the main view model. The passcode checkbox drives two handlers: checking
 * it asks for a new passcode in a nested dialog and sends it to the device, while unchecking it
 * runs the main view model's passcode check and sends the disabled state. Both handlers write the
 * device's passcode-enabled flag while the skipSetPassword field is set, so any nested call into
 * either handler returns at once. Saving needs the main view model's passcode check to pass, and
 * IsSaved tells whether the window closed through a save.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

using System.Reflection;
using System.Windows;
using System.Windows.Input;
using Ixviro.Common;
using Ixviro.Models;
using Ixviro.SoftwareLog;
using Windows_BLE;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for DataLogSettingsView.xaml
    /// </summary>
    public partial class DataLogSettingsView : Window, INotifyPropertyChanged
    {
        #region Property: BLEDevice (member: _BLEDevice)
        /// <summary>
        /// The methods in this window use ActualBLEDevice rather than this property; a set raises
        /// PropertyChanged only when the reference differs.
        /// </summary>
        private BLEDevice _BLEDevice;
        public BLEDevice BLEDevice
        {
            get
            {
                return _BLEDevice;
            }
            set
            {
                if (_BLEDevice != value)
                {
                    _BLEDevice = value;
                    OnPropertyChanged("BLEDevice");
                }
            }
        }
        #endregion

        #region Property: ActualBLEDevice
        /// <summary>
        /// Looked up again on every read, so it follows the main view model's current gauge rather
        /// than one taken when the window opened; a null SelectedGauge makes each read throw, which
        /// the command handlers catch and report.
        /// </summary>
        public BLEDevice ActualBLEDevice
        {
            get
            {
                return Globals.MainViewModel.SelectedGauge.BLEDevice;
            }
        }
        #endregion

        #region Property: DataIntervalList (member: _DataIntervalList)
        private ObservableCollection<KeyValueObject> _DataIntervalList;
        public ObservableCollection<KeyValueObject> DataIntervalList
        {
            get
            {
                return _DataIntervalList;
            }
            set
            {
                if (_DataIntervalList != value)
                {
                    _DataIntervalList = value;
                    OnPropertyChanged("DataIntervalList");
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

        public DataLogSettingsView()
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;

                // Keys 0 to 13 run from the fastest rate to the slowest, each paired with its
                // display text; for example key 3 is one sample per second and key 10 one per five
                // minutes.
                DataIntervalList = new ObservableCollection<KeyValueObject>();
                DataIntervalList.Add(new KeyValueObject(0, "10 samples/sec"));
                DataIntervalList.Add(new KeyValueObject(1, "5 samples/sec"));
                DataIntervalList.Add(new KeyValueObject(2, "2 samples/sec"));
                DataIntervalList.Add(new KeyValueObject(3, "1 sample/sec"));
                DataIntervalList.Add(new KeyValueObject(4, "2 secs/sample"));
                DataIntervalList.Add(new KeyValueObject(5, "5 secs/sample"));
                DataIntervalList.Add(new KeyValueObject(6, "10 secs/sample"));
                DataIntervalList.Add(new KeyValueObject(7, "15 secs/sample"));
                DataIntervalList.Add(new KeyValueObject(8, "30 secs/sample"));
                DataIntervalList.Add(new KeyValueObject(9, "60 secs/sample"));
                DataIntervalList.Add(new KeyValueObject(10, "5 mins/sample"));
                DataIntervalList.Add(new KeyValueObject(11, "10 mins/sample"));
                DataIntervalList.Add(new KeyValueObject(12, "30 mins/sample"));
                DataIntervalList.Add(new KeyValueObject(13, "60 mins/sample"));
            }
            catch (Exception ex)
            {
                // Reports with the class's full name and the name from stack frame zero, which
                // here is the constructor's name; every handler in these windows passes the same
                // two trailing flags.
                HandleException.FoundException(
                    ex,
                    MethodBase.GetCurrentMethod().DeclaringType.FullName,
                    new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name,
                    true, true);
            }
        }

        #region Property: SetPasswordCommand
        RelayCommand _SetPasswordCommand;
        public ICommand SetPasswordCommand
        {
            get
            {
                if (_SetPasswordCommand == null)
                {
                    // Built on first read and reused after that, so every binding gets the same
                    // command instance.
                    _SetPasswordCommand = new RelayCommand(p => this.ExecuteSetPasswordCommand(p));
                }

                return _SetPasswordCommand;
            }
        }
        #endregion

        #region Property: RemovePasswordCommand
        RelayCommand _RemovePasswordCommand;
        public ICommand RemovePasswordCommand
        {
            get
            {
                if (_RemovePasswordCommand == null)
                {
                    _RemovePasswordCommand = new RelayCommand(p => this.ExecuteRemovePasswordCommand(p));
                }

                return _RemovePasswordCommand;
            }
        }
        #endregion

        #region Property: SaveCommand
        RelayCommand _SaveCommand;
        public ICommand SaveCommand
        {
            get
            {
                if (_SaveCommand == null)
                {
                    _SaveCommand = new RelayCommand(p => this.ExecuteSaveCommand(p));
                }

                return _SaveCommand;
            }
        }
        #endregion

        /// <summary>
        /// Set to true only by ExecuteSaveCommand just before closing; it stays false when the
        /// window is closed any other way.
        /// </summary>
        public bool IsSaved = false;
        private bool _CanTogglePassword = true;

        public bool CanTogglePassword
        {
            get
            {
                return _CanTogglePassword;
            }

            set
            {
                if (_CanTogglePassword != value)
                {
                    _CanTogglePassword = value;
                    OnPropertyChanged("CanTogglePassword");
                }
            }
        }

        /// <summary>
        /// Re-entry guard, true only around writes to bpLogIsPasscodeEnabled; both passcode
        /// handlers return at once while it is set, and Window_Loaded clears it.
        /// </summary>
        public bool skipSetPassword = false;

        private void ExecuteSetPasswordCommand(object p)
        {
            try
            {
                if (skipSetPassword) return;

                SetDataLogPasscodeView setDataLogPasscodeView = new SetDataLogPasscodeView();
                // Blocks until the passcode dialog closes; that dialog's IsSaved decides between
                // sending the new passcode and clearing the enabled flag.
                setDataLogPasscodeView.ShowDialog();

                if (setDataLogPasscodeView.IsSaved)
                {
                    int pswd = 0;
                    // A blank or non-numeric entry fails the parse and leaves the passcode at 0
                    // without any message.
                    int.TryParse(setDataLogPasscodeView.EnteredPassword, out pswd);

                    ActualBLEDevice.bpLogPasscode = pswd;

                    // Writing the enabled flag can re-raise the checkbox events; the guard makes
                    // such a nested call return instead of showing the dialog again.
                    skipSetPassword = true;
                    ActualBLEDevice.bpLogIsPasscodeEnabled = true;
                    skipSetPassword = false;

                    // Sends the device's index in the manager's list, the passcode cut to 16 bits
                    // and the enabled flag as byte 1 or 0; a passcode above 32767 wraps, so 40000
                    // goes out as -25536.
                    ActualBLEDevice.BLEManager.BPLogUpdatePasscode(
                        ActualBLEDevice.BLEManager.bleDevices.IndexOf(ActualBLEDevice),
                        (short)ActualBLEDevice.bpLogPasscode,
                        Convert.ToByte(ActualBLEDevice.bpLogIsPasscodeEnabled));
                }
                else
                {
                    // A cancelled dialog leaves passcode protection off and sends nothing to the
                    // device.
                    skipSetPassword = true;
                    ActualBLEDevice.bpLogIsPasscodeEnabled = false;
                    skipSetPassword = false;
                }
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

        private void ExecuteRemovePasswordCommand(object p)
        {
            try
            {
                if (skipSetPassword) return;

                // Acts only once the device flag already reads disabled; while it still reads
                // enabled, the handler does nothing.
                if (!ActualBLEDevice.bpLogIsPasscodeEnabled)
                {
                    // A failed check puts the flag back to enabled under the guard, undoing the
                    // uncheck, and sends nothing.
                    if (!Globals.MainViewModel.ValidatePasscode(true))
                    {
                        skipSetPassword = true;
                        ActualBLEDevice.bpLogIsPasscodeEnabled = true;
                        skipSetPassword = false;

                        return;
                    }

                    // Sends the stored passcode unchanged alongside enabled byte 0.
                    ActualBLEDevice.BLEManager.BPLogUpdatePasscode(
                                        ActualBLEDevice.BLEManager.bleDevices.IndexOf(ActualBLEDevice),
                                        (short)ActualBLEDevice.bpLogPasscode,
                                        Convert.ToByte(ActualBLEDevice.bpLogIsPasscodeEnabled));
                }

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

        private void ExecuteSaveCommand(object p)
        {
            try
            {
                // A failed check keeps the window open with IsSaved still false.
                if (!Globals.MainViewModel.ValidatePasscode(false))
                {
                    return;
                }

                this.IsSaved = true;
                this.Close();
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

        /// <summary>
        /// Closes without touching IsSaved, so it keeps its false start value.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Detaching the checkbox handlers stops a checkbox change raised during or after
            // closing from opening the passcode dialog or sending to the device.
            this.chkEnablePasscode.Checked -= CheckBox_Checked;
            this.chkEnablePasscode.Unchecked -= CheckBox_Unchecked;
        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            ExecuteSetPasswordCommand(null);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            ExecuteRemovePasswordCommand(null);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clears the guard on load, since a guard left set would make both checkbox handlers
            // do nothing.
            skipSetPassword = false;
        }
    }
}
