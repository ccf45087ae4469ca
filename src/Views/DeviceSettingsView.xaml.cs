/*
 * A WPF settings window for one Bluetooth LE measuring device that also acts as its own binding
 * source and turns the user's edits into writes to device characteristics. Assigning BLEDevice
 * recomputes which controls are visible from Globals predicates and fills DataRateList from the
 * model string. PreviousBLEDevice holds the values to compare against. When the close button is
 * pressed, each setting that differs between the two objects is sent by its Update method on a
 * one-shot thread-pool timer, with the timers staggered by twice the connection interval, and then
 * the window closes with IsSaved set. A separate command runs the VibeSense2 shaker calibration:
 * it asks the device for data and writes back three calibration factors once the BLE manager
 * reports an FFT result. Outside simulation mode, every write looks up the device's index in
 * BLEManager.bleDevices by address and packs its values with Buffer.BlockCopy.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Ixviro.Common;
using Ixviro.Models;
using Ixviro.SoftwareLog;
using WPFCustomMessageBox;
using Windows_BLE;

namespace Ixviro.Views
{
    /// <summary>
    /// Interaction logic for DeviceSettingsView.xaml
    /// </summary>
    public partial class DeviceSettingsView : Window, INotifyPropertyChanged
    {
        #region Public Operations
        /// <summary>
        /// Raised by every public property setter below, and only when the new value differs from
        /// the stored one, so bindings refresh without redundant notifications.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips raising the event when no binding has subscribed yet. The string
        /// passed must match the property name exactly, or WPF bindings to that property will not
        /// refresh.
        /// </summary>
        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        /// <summary>
        /// Stays false unless BtnClose_Click runs to its end. Button_Click_1 closes the window
        /// without setting it, so the code that opened the window can tell a save from a plain
        /// close.
        /// </summary>
        public bool IsSaved = false;
        BLEDevice VibeSenseDevice = null;
        bool _IsVibeSense2Calibrating = false;
        /// <summary>
        /// Set true just before a VibeSense2 calibration request is sent. It is cleared when
        /// BLEManager_CalculateFFTCallback has written the factors, or in the command's catch block
        /// if the request throws.
        /// </summary>
        public bool IsVibeSense2Calibrating
        {
            set
            {
                if (_IsVibeSense2Calibrating != value)
                {
                    _IsVibeSense2Calibrating = value;
                    this.OnPropertyChanged("IsVibeSense2Calibrating");
                }
            }
            get
            {
                return this._IsVibeSense2Calibrating;
            }
        }

        /// <summary>
        /// Selected calibration factor mode; its integer value is what
        /// BLEManager_CalculateFFTCallback passes to fft.Calibration. It starts as SHAKER.
        /// </summary>
        VibeSense2CalibrationFactorEnum _VibeSense2CalibrationFactorEnum = VibeSense2CalibrationFactorEnum.SHAKER;
        public VibeSense2CalibrationFactorEnum VibeSense2CalibrationFactorEnum
        {
            set
            {
                if (_VibeSense2CalibrationFactorEnum != value)
                {
                    _VibeSense2CalibrationFactorEnum = value;
                    this.OnPropertyChanged("VibeSense2CalibrationFactorEnum");
                }
            }
            get
            {
                return this._VibeSense2CalibrationFactorEnum;
            }
        }

        bool _IsSensorTypeVisible = false;
        public bool IsSensorTypeVisible
        {
            set
            {
                if (_IsSensorTypeVisible != value)
                {
                    _IsSensorTypeVisible = value;
                    this.OnPropertyChanged("IsSensorTypeVisible");
                }
            }
            get
            {
                return this._IsSensorTypeVisible;
            }
        }
        BLEDevice _PreviousBLEDevice = null;
        /// <summary>
        /// Snapshot of the device's settings before editing. BtnClose_Click, UpdateResolution and
        /// UpdateThermoType compare fields of BLEDevice against it. It must be assigned before the
        /// close button is used, and it must be a different object from BLEDevice, or no field
        /// could ever differ and nothing would be written.
        /// </summary>
        public BLEDevice PreviousBLEDevice
        {
            set
            {
                if (_PreviousBLEDevice != value)
                {
                    _PreviousBLEDevice = value;
                    this.OnPropertyChanged("PreviousBLEDevice");
                }
            }
            get
            {
                return this._PreviousBLEDevice;
            }
        }
        BLEDevice _BLEDevice = null;
        /// <summary>
        /// The device being edited. Unlike the other setters, this one also calls
        /// SetBluetoothSettings, so visibility flags, data-rate choices and event subscriptions are
        /// rebuilt only when a different instance is assigned. Assigning the same instance again
        /// does nothing.
        /// </summary>
        public BLEDevice BLEDevice
        {
            set
            {
                if (_BLEDevice != value)
                {
                    _BLEDevice = value;
                    this.OnPropertyChanged("BLEDevice");
                    SetBluetoothSettings();
                }
            }
            get
            {
                return this._BLEDevice;
            }
        }

        /// <summary>
        /// Option lists used as combo-box sources. DataRateList is rebuilt per model in
        /// SetBluetoothSettings; the others are filled once in the constructor and not replaced
        /// afterwards.
        /// </summary>
        ObservableCollection<KeyValueObject> _DataRateList = null;
        ObservableCollection<KeyValueObject> _WorkingModeList = null;
        ObservableCollection<KeyValueObject> _DataRequestList = null;
        ObservableCollection<KeyValueObject> _EncoderTypeList = null;
        ObservableCollection<KeyValueObject> _ResolutionList = null;
        ObservableCollection<KeyValueObject> _ThermoTypeList = null;

        ObservableCollection<KeyValueObject> _SamplingRateList;
        ObservableCollection<KeyValueObject> _DataLengthList;
        /// <summary>
        /// Replacing the list instance notifies the binding through PropertyChanged. Items added
        /// later notify through the ObservableCollection itself, so SetBluetoothSettings can assign
        /// an empty list and then add to it.
        /// </summary>
        public ObservableCollection<KeyValueObject> DataRateList
        {
            set
            {
                if (_DataRateList != value)
                {
                    _DataRateList = value;
                    this.OnPropertyChanged("DataRateList");
                }
            }
            get
            {
                return this._DataRateList;
            }
        }
        public ObservableCollection<KeyValueObject> WorkingModeList
        {
            set
            {
                if (_WorkingModeList != value)
                {
                    _WorkingModeList = value;
                    this.OnPropertyChanged("WorkingModeList");
                }
            }
            get
            {
                return this._WorkingModeList;
            }
        }

        public ObservableCollection<KeyValueObject> DataRequestList
        {
            set
            {
                if (_DataRequestList != value)
                {
                    _DataRequestList = value;
                    this.OnPropertyChanged("DataRequestList");
                }
            }
            get
            {
                return this._DataRequestList;
            }
        }

        public ObservableCollection<KeyValueObject> EncoderTypeList
        {
            set
            {
                if (_EncoderTypeList != value)
                {
                    _EncoderTypeList = value;
                    this.OnPropertyChanged("EncoderTypeList");
                }
            }
            get
            {
                return this._EncoderTypeList;
            }
        }

        public ObservableCollection<KeyValueObject> ResolutionList
        {
            set
            {
                if (_ResolutionList != value)
                {
                    _ResolutionList = value;
                    this.OnPropertyChanged("ResolutionList");
                }
            }
            get
            {
                return this._ResolutionList;
            }
        }

        public ObservableCollection<KeyValueObject> ThermoTypeList
        {
            set
            {
                if (_ThermoTypeList != value)
                {
                    _ThermoTypeList = value;
                    this.OnPropertyChanged("ThermoTypeList");
                }
            }
            get
            {
                return this._ThermoTypeList;
            }
        }

        public ObservableCollection<KeyValueObject> SamplingRateList
        {
            set
            {
                if (_SamplingRateList != value)
                {
                    _SamplingRateList = value;
                    this.OnPropertyChanged("SamplingRateList");
                }
            }
            get
            {
                return this._SamplingRateList;
            }
        }

        public ObservableCollection<KeyValueObject> DataLengthList
        {
            set
            {
                if (_DataLengthList != value)
                {
                    _DataLengthList = value;
                    this.OnPropertyChanged("DataLengthList");
                }
            }
            get
            {
                return this._DataLengthList;
            }
        }

        /// <summary>
        /// Visibility flags for optional text fields. Each is recomputed from a Globals predicate
        /// whenever BLEDevice changes. All start false, so no optional field shows before a device
        /// is assigned.
        /// </summary>
        bool _IsResolutionTextVisible = false;
        bool _IsSensitivityTextVisible = false;
        bool _IsCapacityTextVisible = false;
        bool _IsCosAngleTextVisible = false;
        bool _IsUnitTextVisible = false;
        public bool IsResolutionTextVisible
        {
            set
            {
                if (_IsResolutionTextVisible != value)
                {
                    _IsResolutionTextVisible = value;
                    this.OnPropertyChanged("IsResolutionTextVisible");
                }
            }
            get
            {
                return this._IsResolutionTextVisible;
            }
        }
        public bool IsSensitivityTextVisible
        {
            set
            {
                if (_IsSensitivityTextVisible != value)
                {
                    _IsSensitivityTextVisible = value;
                    this.OnPropertyChanged("IsSensitivityTextVisible");
                }
            }
            get
            {
                return this._IsSensitivityTextVisible;
            }
        }

        public bool IsCapacityTextVisible
        {
            set
            {
                if (_IsCapacityTextVisible != value)
                {
                    _IsCapacityTextVisible = value;
                    this.OnPropertyChanged("IsCapacityTextVisible");
                }
            }
            get
            {
                return this._IsCapacityTextVisible;
            }
        }
        public bool IsCosAngleTextVisible
        {
            set
            {
                if (_IsCosAngleTextVisible != value)
                {
                    _IsCosAngleTextVisible = value;
                    this.OnPropertyChanged("IsCosAngleTextVisible");
                }
            }
            get
            {
                return this._IsCosAngleTextVisible;
            }
        }
        public bool IsUnitTextVisible
        {
            set
            {
                if (_IsUnitTextVisible != value)
                {
                    _IsUnitTextVisible = value;
                    this.OnPropertyChanged("IsUnitTextVisible");
                }
            }
            get
            {
                return this._IsUnitTextVisible;
            }
        }
        /// <summary>
        /// Visibility flags for the lists and calibration panels, set in SetBluetoothSettings
        /// together with the text flags. The last three have no initializer and so also default to
        /// false.
        /// </summary>
        bool _IsResolutionListVisible = false;
        bool _IsThermoTypeListVisible = false;
        bool _IsCalibrationVisible = false;
        bool _IsBlendicatorCalibrationVisible = false;
        bool _IsW10CalibrationVisible = false;
        bool _IsW12CalibrationVisible = false;
        bool _IsW10CapacityVisible = false;
        bool _IsDataRateListVisible = false;
        bool _IsLaserVisible = false;
        bool _IsDigiPasAxisVisible = false;
        bool _IsDataRequestListVisible = false;
        bool _IsEncoderTypeListVisible = false;
        bool _IsWorkingModeListVisible = false;
        bool _IsSamplingRateVisible;
        bool _IsDataLengthVisible;
        bool _IsVibeSense2CalibrationVisible;
        public bool IsResolutionListVisible
        {
            set
            {
                if (_IsResolutionListVisible != value)
                {
                    _IsResolutionListVisible = value;
                    this.OnPropertyChanged("IsResolutionListVisible");
                }
            }
            get
            {
                return this._IsResolutionListVisible;
            }
        }

        public bool IsThermoTypeListVisible
        {
            set
            {
                if (_IsThermoTypeListVisible != value)
                {
                    _IsThermoTypeListVisible = value;
                    this.OnPropertyChanged("IsThermoTypeListVisible");
                }
            }
            get
            {
                return this._IsThermoTypeListVisible;
            }
        }

        public bool IsCalibrationVisible
        {
            set
            {
                if (_IsCalibrationVisible != value)
                {
                    _IsCalibrationVisible = value;
                    this.OnPropertyChanged("IsCalibrationVisible");
                }
            }
            get
            {
                return this._IsCalibrationVisible;
            }
        }

        public bool IsBlendicatorCalibrationVisible
        {
            set
            {
                if (_IsBlendicatorCalibrationVisible != value)
                {
                    _IsBlendicatorCalibrationVisible = value;
                    this.OnPropertyChanged("IsBlendicatorCalibrationVisible");
                }
            }
            get
            {
                return this._IsBlendicatorCalibrationVisible;
            }
        }

        public bool IsW10CalibrationVisible
        {
            set
            {
                if (_IsW10CalibrationVisible != value)
                {
                    _IsW10CalibrationVisible = value;
                    this.OnPropertyChanged("IsW10CalibrationVisible");
                }
            }
            get
            {
                return this._IsW10CalibrationVisible;
            }
        }

        public bool IsW12CalibrationVisible
        {
            set
            {
                if (_IsW12CalibrationVisible != value)
                {
                    _IsW12CalibrationVisible = value;
                    this.OnPropertyChanged("IsW12CalibrationVisible");
                }
            }
            get
            {
                return this._IsW12CalibrationVisible;
            }
        }

        public bool IsW10CapacityVisible
        {
            set
            {
                if (_IsW10CapacityVisible != value)
                {
                    _IsW10CapacityVisible = value;
                    this.OnPropertyChanged("IsW10CapacityVisible");
                }
            }
            get
            {
                return this._IsW10CapacityVisible;
            }
        }
        public bool IsDataRateListVisible
        {
            set
            {
                if (_IsDataRateListVisible != value)
                {
                    _IsDataRateListVisible = value;
                    this.OnPropertyChanged("IsDataRateListVisible");
                }
            }
            get
            {
                return this._IsDataRateListVisible;
            }
        }
        public bool IsLaserVisible
        {
            set
            {
                if (_IsLaserVisible != value)
                {
                    _IsLaserVisible = value;
                    this.OnPropertyChanged("IsLaserVisible");
                }
            }
            get
            {
                return this._IsLaserVisible;
            }
        }
        public bool IsDigiPasAxisVisible
        {
            set
            {
                if (_IsDigiPasAxisVisible != value)
                {
                    _IsDigiPasAxisVisible = value;
                    this.OnPropertyChanged("IsDigiPasAxisVisible");
                }
            }
            get
            {
                return this._IsDigiPasAxisVisible;
            }
        }
        public bool IsDataRequestListVisible
        {
            set
            {
                if (_IsDataRequestListVisible != value)
                {
                    _IsDataRequestListVisible = value;
                    this.OnPropertyChanged("IsDataRequestListVisible");
                }
            }
            get
            {
                return this._IsDataRequestListVisible;
            }
        }
        public bool IsEncoderTypeListVisible
        {
            set
            {
                if (_IsEncoderTypeListVisible != value)
                {
                    _IsEncoderTypeListVisible = value;
                    this.OnPropertyChanged("IsEncoderTypeListVisible");
                }
            }
            get
            {
                return this._IsEncoderTypeListVisible;
            }
        }
        public bool IsWorkingModeListVisible
        {
            set
            {
                if (_IsWorkingModeListVisible != value)
                {
                    _IsWorkingModeListVisible = value;
                    this.OnPropertyChanged("IsWorkingModeListVisible");
                }
            }
            get
            {
                return this._IsWorkingModeListVisible;
            }
        }
        public bool IsSamplingRateVisible
        {
            set
            {
                if (_IsSamplingRateVisible != value)
                {
                    _IsSamplingRateVisible = value;
                    this.OnPropertyChanged("IsSamplingRateVisible");
                }
            }
            get
            {
                return this._IsSamplingRateVisible;
            }
        }
        public bool IsDataLengthVisible
        {
            set
            {
                if (_IsDataLengthVisible != value)
                {
                    _IsDataLengthVisible = value;
                    this.OnPropertyChanged("IsDataLengthVisible");
                }
            }
            get
            {
                return this._IsDataLengthVisible;
            }
        }
        public bool IsVibeSense2CalibrationVisible
        {
            set
            {
                if (_IsVibeSense2CalibrationVisible != value)
                {
                    _IsVibeSense2CalibrationVisible = value;
                    this.OnPropertyChanged("IsVibeSense2CalibrationVisible");
                }
            }
            get
            {
                return this._IsVibeSense2CalibrationVisible;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Makes the window its own DataContext before the lists are filled, so each list
        /// assignment raises PropertyChanged to a live binding. An exception is reported through
        /// HandleException and the window is still constructed, possibly with some lists still
        /// null.
        /// </summary>
        public DeviceSettingsView()
        {
            try
            {
                InitializeComponent();
                DataContext = this;
                ResolutionList = new ObservableCollection<KeyValueObject>();
                // Keys 0 to 3 are plain indices; the labels are the step values shown to the user.
                ResolutionList.Add(new KeyValueObject(0, "0.0001"));
                ResolutionList.Add(new KeyValueObject(1, "0.0005"));
                ResolutionList.Add(new KeyValueObject(2, "0.001"));
                ResolutionList.Add(new KeyValueObject(3, "0.005"));

                DataRequestList = new ObservableCollection<KeyValueObject>();
                // Labels are the request strings offered for selection, keyed 0 to 3. A w2Command
                // in this range fits the single byte that UpdateDataRequest writes.
                DataRequestList.Add(new KeyValueObject(0, "?"));
                DataRequestList.Add(new KeyValueObject(1, "PRI"));
                DataRequestList.Add(new KeyValueObject(2, "CEN?"));
                DataRequestList.Add(new KeyValueObject(3, "DIA?"));

                WorkingModeList = new ObservableCollection<KeyValueObject>();
                // Two modes keyed 0 and 1; UpdateWorkingMode sends the workingMode value as one
                // byte.
                WorkingModeList.Add(new KeyValueObject(0, "Continous"));
                WorkingModeList.Add(new KeyValueObject(1, "Single"));

                EncoderTypeList = new ObservableCollection<KeyValueObject>();
                // Keyed 0 and 1; Updatew5EncoderType sends the w5EncoderType value as one byte.
                EncoderTypeList.Add(new KeyValueObject(0, "Linear Encoder"));
                EncoderTypeList.Add(new KeyValueObject(1, "Rotary Encoder"));

                SamplingRateList = new ObservableCollection<KeyValueObject>();
                // The labels double from 250 Hz to 4000 Hz while the keys count 0 to 4.
                // UpdateSamplingRate writes fft.samplingRateIndex as one byte, so an index of 2
                // goes out as the byte 0x02.
                SamplingRateList.Add(new KeyValueObject(0, "250 Hz"));
                SamplingRateList.Add(new KeyValueObject(1, "500 Hz"));
                SamplingRateList.Add(new KeyValueObject(2, "1000 Hz"));
                SamplingRateList.Add(new KeyValueObject(3, "2000 Hz"));
                SamplingRateList.Add(new KeyValueObject(4, "4000 Hz"));


                DataLengthList = new ObservableCollection<KeyValueObject>();
                // Same scheme for sample counts: 256 doubling to 4096 over keys 0 to 4.
                // UpdateDataLength sends fft.dataLengthIndex as one byte.
                DataLengthList.Add(new KeyValueObject(0, "256"));
                DataLengthList.Add(new KeyValueObject(1, "512"));
                DataLengthList.Add(new KeyValueObject(2, "1024"));
                DataLengthList.Add(new KeyValueObject(3, "2048"));
                DataLengthList.Add(new KeyValueObject(4, "4096"));



                ThermoTypeList = new ObservableCollection<KeyValueObject>();
                // Eight types keyed 0 to 7. UpdateThermoType sends w12ThermoType's low byte only
                // when it differs from PreviousBLEDevice.
                ThermoTypeList.Add(new KeyValueObject(0, "Type K"));
                ThermoTypeList.Add(new KeyValueObject(1, "Type J"));
                ThermoTypeList.Add(new KeyValueObject(2, "Type T"));
                ThermoTypeList.Add(new KeyValueObject(3, "Type N"));
                ThermoTypeList.Add(new KeyValueObject(4, "Type S"));
                ThermoTypeList.Add(new KeyValueObject(5, "Type E"));
                ThermoTypeList.Add(new KeyValueObject(6, "Type B"));
                ThermoTypeList.Add(new KeyValueObject(7, "Type R"));
            }
            catch (Exception ex)
            {
                // Reports the exception with this class's full name and the name of the method
                // read from the current stack frame. The two trailing flags are passed through to
                // HandleException unchanged.
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        #endregion

        #region RelayCommand
        /// <summary>
        /// Each command is created on the first get and then cached, so every binding to the same
        /// command property shares one RelayCommand instance.
        /// </summary>
        RelayCommand _SetResolutionCommand = null;
        RelayCommand _SetVibeSense2CalibrationCommand = null;
        RelayCommand _SetCalibrationCommand = null;
        RelayCommand _SetSensitivityCommand = null;
        RelayCommand _SetCapacityCommand = null;
        public ICommand SetResolutionCommand
        {
            get
            {
                if (_SetResolutionCommand == null) { _SetResolutionCommand = new RelayCommand(p => this.ExecuteSetResolutionCommand(p)); }
                return _SetResolutionCommand;
            }
        }

        public ICommand SetVibeSense2CalibrationCommand
        {
            get
            {
                // Delegates to ExecuteSetVibeSense2CalibrationCommand, passing the command
                // parameter through.
                if (_SetVibeSense2CalibrationCommand == null) { _SetVibeSense2CalibrationCommand = new RelayCommand(p => this.ExecuteSetVibeSense2CalibrationCommand(p)); }
                return _SetVibeSense2CalibrationCommand;
            }
        }

        public ICommand SetCalibrationCommand
        {
            get
            {
                if (_SetCalibrationCommand == null) { _SetCalibrationCommand = new RelayCommand(p => this.ExecuteSetCalibrationCommand(p)); }
                return _SetCalibrationCommand;
            }
        }

        public ICommand SetSensitivityCommand
        {
            get
            {
                if (_SetSensitivityCommand == null) { _SetSensitivityCommand = new RelayCommand(p => this.ExecuteSetSensitivityCommand(p)); }
                return _SetSensitivityCommand;
            }
        }

        public ICommand SetCapacityCommand
        {
            get
            {
                if (_SetCapacityCommand == null) { _SetCapacityCommand = new RelayCommand(p => this.ExecuteSetCapacityCommand(p)); }
                return _SetCapacityCommand;
            }
        }
        private void ExecuteSetResolutionCommand(object p)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Starts a VibeSense2 calibration after the user confirms. The result arrives later in
        /// BLEManager_CalculateFFTCallback, not in this method. In simulation mode nothing is
        /// requested and the busy flag is never raised.
        /// </summary>
        private void ExecuteSetVibeSense2CalibrationCommand(object p)
        {
            try
            {
                // Only a Yes result continues; any other answer returns without touching the
                // device or the busy flag.
                if (CustomMessageBox.Show("Attach accelerometer to 1G RMS 159Hz shaker calibrator. Align selected direction with the calibrator. Tap 'Confirm' to calibrate.", "Calibration Instruction", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    if (Globals.MainViewModel.IsSimulationMode == false)
                    {
                        // Raised before any request goes out, so the window shows that calibration
                        // is running for the whole wait for the FFT result.
                        IsVibeSense2Calibrating = true;

                        // The manager addresses devices by list position, so the position is found
                        // by matching deviceAddress. If several entries share the address, the
                        // first one's index is used.
                        var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                        int DeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                        // Clears the device's raw-data list first, then requests fresh data, so
                        // the next FFT is computed from data gathered after the request.
                        BLEDevice.BLEManager.VibeSenseResetRawDataList(DeviceIndex);
                        BLEDevice.BLEManager.VibeSenseRequestData(DeviceIndex);
                        // Attached after the request is issued. The handler detaches itself on its
                        // first call, so one confirmed calibration consumes one FFT result.
                        // Running the command again before a result arrives attaches a second
                        // copy, because += adds a delegate each time and -= removes only one.
                        BLEDevice.BLEManager.CalculateFFTCallback += BLEManager_CalculateFFTCallback;
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears the busy flag so the window does not stay in the calibrating state after
                // a failed request.
                IsVibeSense2Calibrating = false;
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// Handles the first FFT result after a calibration request. It does not use its ManagerTag
        /// or DeviceIndex arguments. It finds the device again by BLEDevice's address, has
        /// device.fft compute factors for the selected factor mode, and writes them to the
        /// VibeSense calibration characteristic before clearing the busy flag.
        /// </summary>
        private void BLEManager_CalculateFFTCallback(int ManagerTag, int DeviceIndex)
        {
            // Detached first, so later FFT results during normal measurement do not trigger
            // another calibration write.
            BLEDevice.BLEManager.CalculateFFTCallback -= BLEManager_CalculateFFTCallback;
            var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
            int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
            device.fft.Calibration((int)VibeSense2CalibrationFactorEnum);
            byte[] UUID = BLEDevice.BLEManager.VibeSenseCalibrationCharUUID;
            // The X, Y and Z factors are packed in that order as three consecutive 4-byte floats
            // in the machine's byte order, 12 bytes in all.
            float[] fData = { device.fft.calibrationFactorX, device.fft.calibrationFactorY, device.fft.calibrationFactorZ };
            byte[] byteArray = new byte[fData.Length * 4];
            Buffer.BlockCopy(fData, 0, byteArray, 0, byteArray.Length);
            BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
            IsVibeSense2Calibrating = false;
            // Invoke runs the message box on the application's UI dispatcher and waits until it is
            // dismissed, because WPF windows must be shown from the dispatcher thread.
            System.Windows.Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(
                    delegate ()
                    {
                        CustomMessageBox.Show("Device is successfully calibrated", "Calibration Done", MessageBoxButton.OK, MessageBoxImage.Information);
                    }));
        }

        private void ExecuteSetCalibrationCommand(object p)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        private void ExecuteSetSensitivityCommand(object p)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        private void ExecuteSetCapacityCommand(object p)
        {
            try
            {
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Closes without writing anything to the device and without setting IsSaved.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        #endregion
        #region Private Operations
        /// <summary>
        /// Rebuilds the window's state for the current BLEDevice. Every visibility flag comes from
        /// the matching Globals predicate, the device's change events are subscribed, and
        /// DataRateList is replaced with the choices for its model family. A null BLEDevice leaves
        /// all existing state as it was.
        /// </summary>
        private void SetBluetoothSettings()
        {
            if (BLEDevice != null)
            {
                if (BLEDevice != null)
                {
                    // Each flag setter raises PropertyChanged only if its value actually changes,
                    // so controls that keep the same visibility are not refreshed.
                    IsWorkingModeListVisible = Ixviro.Common.Globals.IsWorkingModeListVisible(BLEDevice);
                    IsDataRequestListVisible = Ixviro.Common.Globals.IsDataRequestListVisible(BLEDevice);
                    IsEncoderTypeListVisible = Ixviro.Common.Globals.IsEncoderTypeListVisible(BLEDevice);
                    IsResolutionListVisible = Ixviro.Common.Globals.IsResolutionListVisible(BLEDevice);
                    IsThermoTypeListVisible = Ixviro.Common.Globals.IsThermoTypeListVisible(BLEDevice);
                    IsCalibrationVisible = Common.Globals.IsCalibrationVisible(BLEDevice);
                    IsBlendicatorCalibrationVisible = Common.Globals.IsBlendicatorCalibrationVisible(BLEDevice);
                    IsW10CalibrationVisible = Common.Globals.IsW10CalibrationVisible(BLEDevice);
                    IsW12CalibrationVisible = Common.Globals.IsW12CalibrationVisible(BLEDevice);
                    IsW10CapacityVisible = Common.Globals.IsW10CapacityVisible(BLEDevice);
                    IsResolutionTextVisible = Common.Globals.IsResolutionTextVisible(BLEDevice);
                    IsSensitivityTextVisible = Common.Globals.IsSensitivityTextVisible(BLEDevice);
                    IsSensorTypeVisible = Common.Globals.IsSensorTypeVisible(BLEDevice);
                    IsCapacityTextVisible = Common.Globals.IsCapacityTextVisible(BLEDevice);
                    IsCosAngleTextVisible = Common.Globals.IsCosAngleTextVisible(BLEDevice);
                    IsUnitTextVisible = Common.Globals.IsUnitTextVisible(BLEDevice);
                    IsDataRateListVisible = Common.Globals.IsDataRateListVisible(BLEDevice);
                    IsLaserVisible = Common.Globals.IsLaserVisible(BLEDevice);
                    IsDigiPasAxisVisible = Common.Globals.IsDigiPasAxisVisible(BLEDevice);
                    IsSamplingRateVisible = Common.Globals.IsSamplingRateListVisible(BLEDevice);
                    IsDataLengthVisible = Common.Globals.IsDataLengthListVisible(BLEDevice);
                    IsVibeSense2CalibrationVisible = Common.Globals.IsVibeSense2CalibrationVisible(BLEDevice);
                    // Each handler is removed before it is added, so this window holds at most one
                    // subscription per event on a device. For example, if BLEDevice is switched
                    // from one device to another and back, the first device does not end up with a
                    // second copy of each handler.
                    BLEDevice.dataRateChanged -= BLEDevice_dataRateChanged;
                    BLEDevice.dataRateChanged += BLEDevice_dataRateChanged;
                    BLEDevice.isLaserOnChanged -= BLEDevice_isLaserOnChanged;
                    BLEDevice.isLaserOnChanged += BLEDevice_isLaserOnChanged;

                    BLEDevice.w3ResolutionChanged -= BLEDevice_w3ResolutionChanged;
                    BLEDevice.w3ResolutionChanged += BLEDevice_w3ResolutionChanged;
                    BLEDevice.w2CommandChanged -= BLEDevice_w2CommandChanged;
                    BLEDevice.w2CommandChanged += BLEDevice_w2CommandChanged;
                    BLEDevice.workingModeChanged -= BLEDevice_workingModeChanged;
                    BLEDevice.workingModeChanged += BLEDevice_workingModeChanged;
                    BLEDevice.w5EncoderTypeChanged -= BLEDevice_w5EncoderTypeChanged;
                    BLEDevice.w5EncoderTypeChanged += BLEDevice_w5EncoderTypeChanged;
                    // Models are matched by substring in this order, and the first matching branch
                    // wins. WiMER1 is tested with Equals and the "WiMER1-" prefix because
                    // Contains("WiMER1") would also match "WiMER10" and "WiMER12". WiMER12 has its
                    // own test here, while WiMER10 falls through to the last branch. A model
                    // matching no branch keeps whatever DataRateList already held, which is null
                    // for a fresh window.
                    if (BLEDevice.deviceModel.Contains("BlueDial") || BLEDevice.deviceModel.Contains("BDLT-302") || BLEDevice.deviceModel.Contains("WLRF") || BLEDevice.deviceModel.Equals("WiMER1") || BLEDevice.deviceModel.Contains("WiMER1-") || BLEDevice.deviceModel.Contains("WiMER2") || BLEDevice.deviceModel.Contains("WiMER9") || BLEDevice.deviceModel.Contains("WiMER12") || BLEDevice.deviceModel.Contains("WTI002"))
                    {
                        // Keys are device codes, not the rates in the labels; for example, 10 Hz
                        // is keyed 16. For these models UpdateDataRate writes only the low byte of
                        // dataRate, and every key here fits in one byte.
                        DataRateList = new ObservableCollection<KeyValueObject>();
                        DataRateList.Add(new KeyValueObject(16, "10 Hz"));
                        DataRateList.Add(new KeyValueObject(5, "5 Hz"));
                        DataRateList.Add(new KeyValueObject(2, "2 Hz"));
                        DataRateList.Add(new KeyValueObject(1, "1 Hz"));
                    }
                    else if (BLEDevice.deviceModel.Contains("BDLT-1") || BLEDevice.deviceModel.Contains("BDLT-2"))
                    {
                        // Same single-byte scheme, but the top rate here is 8 Hz, keyed 8.
                        DataRateList = new ObservableCollection<KeyValueObject>();
                        DataRateList.Add(new KeyValueObject(8, "8 Hz"));
                        DataRateList.Add(new KeyValueObject(5, "5 Hz"));
                        DataRateList.Add(new KeyValueObject(2, "2 Hz"));
                        DataRateList.Add(new KeyValueObject(1, "1 Hz"));
                    }
                    else if (BLEDevice.deviceModel.Contains("5600") || BLEDevice.deviceModel.Contains("Colt"))
                    {
                        // These keys exceed one byte; for example, 5 secs/sample is keyed 5000.
                        // UpdateDataRate handles these two families separately: 5600 rates go out
                        // as three 4-byte uints and Colt rates as ASCII digits.
                        DataRateList = new ObservableCollection<KeyValueObject>();
                        DataRateList.Add(new KeyValueObject(100, "10 samples/sec"));
                        DataRateList.Add(new KeyValueObject(200, "5 samples/sec"));
                        DataRateList.Add(new KeyValueObject(1000, "1 sample/sec"));
                        DataRateList.Add(new KeyValueObject(2000, "2 secs/sample"));
                        DataRateList.Add(new KeyValueObject(5000, "5 secs/sample"));
                    }
                    else if (BLEDevice.deviceModel.Contains("WiMER3") || BLEDevice.deviceModel.Contains("WiMER5"))
                    {
                        // WiMER3 and WiMER5 add a 30 Hz entry keyed 48 on top of the first
                        // branch's codes.
                        DataRateList = new ObservableCollection<KeyValueObject>();
                        DataRateList.Add(new KeyValueObject(48, "30 Hz"));
                        DataRateList.Add(new KeyValueObject(16, "10 Hz"));
                        DataRateList.Add(new KeyValueObject(5, "5 Hz"));
                        DataRateList.Add(new KeyValueObject(2, "2 Hz"));
                        DataRateList.Add(new KeyValueObject(1, "1 Hz"));
                    }
                    else if (BLEDevice.deviceModel.Contains("BP2-") || BLEDevice.deviceModel.Contains("BPLR") || BLEDevice.deviceModel.Contains("WiMER10"))
                    {
                        // Here the keys are plain indices 0 to 5 in label order, not the rate
                        // codes used by the other families.
                        DataRateList = new ObservableCollection<KeyValueObject>();
                        DataRateList.Add(new KeyValueObject(0, "10 samples/sec"));
                        DataRateList.Add(new KeyValueObject(1, "5 samples/sec"));
                        DataRateList.Add(new KeyValueObject(2, "2 samples/sec"));
                        DataRateList.Add(new KeyValueObject(3, "1 sample/sec"));
                        DataRateList.Add(new KeyValueObject(4, "2 secs/sample"));
                        DataRateList.Add(new KeyValueObject(5, "5 secs/sample"));
                    }
                }
            }
        }
        private void BLEDevice_workingModeChanged()
        {
        }
        private void BLEDevice_w5EncoderTypeChanged()
        {
        }
        private void BLEDevice_w2CommandChanged()
        {
        }
        private void BLEDevice_w3ResolutionChanged()
        {
        }
        private void BLEDevice_dataRateChanged()
        {
        }
        private void BLEDevice_isLaserOnChanged()
        {
        }
        /// <summary>
        /// Asks the manager to switch the laser for this device, passing only the device index and
        /// no on/off value. Unlike the other Update methods, it does not check simulation mode and
        /// has no try block of its own.
        /// </summary>
        public void UpdateIsLaserOn()
        {
            var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
            int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
            BLEDevice.BLEManager.SwitchLaser(bleDeviceIndex);
        }
        /// <summary>
        /// Writes BLEDevice.dataRate to the data-rate characteristic chosen for the model; the byte
        /// layout also depends on the model.
        /// </summary>
        public void UpdateDataRate()
        {
            try
            {
                // In simulation mode nothing is sent, but BtnClose_Click still sets IsSaved, so
                // edited values then exist only on the BLEDevice object.
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    // Looked up again on every write instead of stored, since the manager takes a
                    // list position rather than a device object.
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDDataRateUUID;
                    uint dataRate = (uint)BLEDevice.dataRate;
                    byte[] byteArray = null;
                    uint[] Data = null;
                    // The UUID defaults to the generic data-rate characteristic and is replaced by
                    // the first matching model below. Models not listed, such as BlueDial, BDLT,
                    // WLRF, WiMER1, WiMER2 and WiMER3, keep the default.
                    if (BLEDevice.deviceModel.Contains("WiMER5"))
                    {
                        UUID = BLEDevice.BLEManager.BMDW5DataRateUUID;
                    }
                    else if (BLEDevice.deviceModel.Contains("WiMER9"))
                    {
                        UUID = BLEDevice.BLEManager.BMDW9DataRateUUID;
                    }
                    else if (BLEDevice.deviceModel.Contains("5600"))
                    {
                        UUID = BLEDevice.BLEManager.TESSDataRateUUID;
                    }
                    else if (BLEDevice.deviceModel.Contains("Colt"))
                    {
                        UUID = BLEDevice.BLEManager.CrosbyDataRateUUID;
                    }
                    else if (BLEDevice.deviceModel.Contains("BP2-") || BLEDevice.deviceModel.Contains("BPLR"))
                    {
                        UUID = BLEDevice.BLEManager.BMDPressureDataRateUUID;
                    }
                    else if (BLEDevice.deviceModel.Contains("WiMER10"))
                    {
                        UUID = BLEDevice.BLEManager.BMDW10DataRateUUID;
                    }
                    else if (BLEDevice.deviceModel.Contains("WiMER12"))
                    {
                        UUID = BLEDevice.BLEManager.BMDW12DataRateUUID;
                    }
                    else if (BLEDevice.deviceModel.Contains("WTI002"))
                    {
                        UUID = BLEDevice.BLEManager.BMDBLEndicatorDataRateUUID;
                    }
                    // A 5600 model gets three uints, 12 bytes in the machine's byte order: the
                    // chosen rate followed by the fixed values 100 and 5000, which are also the
                    // smallest and largest keys in its DataRateList. The write is delayed a
                    // further 2000 ms by its own one-shot timer, on top of any delay
                    // BtnClose_Click already applied.
                    if (BLEDevice.deviceModel.Contains("5600"))
                    {
                        uint p1 = 5000;
                        uint p2 = 100;
                        Data = new uint[] { dataRate, p2, p1 };
                        byteArray = new byte[Data.Length * 4];
                        Buffer.BlockCopy(Data, 0, byteArray, 0, byteArray.Length);
                        // The lambda captures the timer variable so that the callback can dispose
                        // its own timer after its single run; a period of -1 means it never
                        // repeats.
                        System.Threading.Timer timer = null;
                        timer = new System.Threading.Timer((obj) =>
                        {
                            BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                            timer.Dispose();
                        },
                        null, 2000, -1);
                    }
                    else if (BLEDevice.deviceModel.Contains("Colt"))
                    {
                        // Colt models receive the rate as decimal ASCII text with no terminator or
                        // length prefix; for example, 1000 is sent as the four bytes of "1000".
                        byteArray = Encoding.ASCII.GetBytes(dataRate.ToString());
                        BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                    }
                    else
                    {
                        // All other models get one byte. BlockCopy of 1 byte from a uint takes its
                        // least significant byte on little-endian hardware, so 16 is sent as 0x10,
                        // and a value such as 300 (0x12C) would go out as 0x2C, that is 44.
                        Data = new uint[] { dataRate };
                        byteArray = new byte[1];
                        Buffer.BlockCopy(Data, 0, byteArray, 0, 1);
                        BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Writes a changed resolution for WiMER3 or WiMER5 only. BtnClose_Click schedules this
        /// call when either resolution field differs, but nothing is sent for other models or when
        /// the model's own field is unchanged.
        /// </summary>
        public void UpdateResolution()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDDataRateUUID;
                    uint resolution = 0;
                    // A WiMER3 resolution is an integer sent as its low byte; a WiMER5 resolution
                    // is a float sent as four bytes.
                    if (BLEDevice.deviceModel.Contains("WiMER3"))
                    {
                        // PreviousBLEDevice must be set here, since this comparison reads it
                        // directly.
                        if (BLEDevice.w3Resolution != PreviousBLEDevice.w3Resolution)
                        {
                            UUID = BLEDevice.BLEManager.BMDW3ResoulutionUUID;
                            resolution = (uint)BLEDevice.w3Resolution;
                            uint[] Data = { resolution };
                            byte[] byteArray = new byte[1];
                            Buffer.BlockCopy(Data, 0, byteArray, 0, 1);
                            BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                        }
                    }
                    else if (BLEDevice.deviceModel.Contains("WiMER5"))
                    {
                        if (BLEDevice.w5Resolution != PreviousBLEDevice.w5Resolution)
                        {
                            UUID = BLEDevice.BLEManager.BMDW5ResolutionUUID;
                            // The float is copied raw into four bytes in the machine's byte order,
                            // not converted to text or to an integer.
                            float[] w5ResolutionData = { BLEDevice.w5Resolution };
                            byte[] byteArray = new byte[4];
                            Buffer.BlockCopy(w5ResolutionData, 0, byteArray, 0, byteArray.Length);
                            BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Writes w12ThermoType to the thermo-type characteristic, but only for WiMER12 models and
        /// only when it differs from PreviousBLEDevice. For example, a value of 3 goes out as the
        /// single byte 0x03.
        /// </summary>
        public void UpdateThermoType()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDDataRateUUID;
                    uint thermoType = 0;
                    if (BLEDevice.deviceModel.Contains("WiMER12"))
                    {
                        if (BLEDevice.w12ThermoType != PreviousBLEDevice.w12ThermoType)
                        {
                            UUID = BLEDevice.BLEManager.BMDW12ThermoTypeUUID;
                            thermoType = (uint)BLEDevice.w12ThermoType;
                            uint[] Data = { thermoType };
                            byte[] byteArray = new byte[1];
                            Buffer.BlockCopy(Data, 0, byteArray, 0, 1);
                            BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Sends the pressure calibration as two 4-byte floats, factor then intercept, 8 bytes in
        /// total. It does not compare against PreviousBLEDevice itself; BtnClose_Click decides
        /// whether to call it, and it runs if either value changed.
        /// </summary>
        public void UpdateCalibration()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDPressureCalibrationUUID;
                    float[] fData = { BLEDevice.bpCalibrationFactor, BLEDevice.bpCalibrationIntercept };
                    byte[] byteArray = new byte[fData.Length * 4];
                    Buffer.BlockCopy(fData, 0, byteArray, 0, byteArray.Length);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Same 8-byte factor-then-intercept layout, written to the BLEndicator calibration
        /// characteristic.
        /// </summary>
        public void UpdateBlendicatorCalibration()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDBLEndicatorCalibrationUUID;
                    float[] fData = { BLEDevice.blendicatorCalibrationFactor, BLEDevice.blendicatorCalibrationIntercept };
                    byte[] byteArray = new byte[fData.Length * 4];
                    Buffer.BlockCopy(fData, 0, byteArray, 0, byteArray.Length);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Same 8-byte factor-then-intercept layout, written to the W10 calibration characteristic.
        /// </summary>
        public void UpdateW10Calibration()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDW10CalibrationUUID;
                    float[] fData = { BLEDevice.w10CalibrationFactor, BLEDevice.w10CalibrationIntercept };
                    byte[] byteArray = new byte[fData.Length * 4];
                    Buffer.BlockCopy(fData, 0, byteArray, 0, byteArray.Length);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Same 8-byte factor-then-intercept layout, written to the W12 calibration characteristic.
        /// </summary>
        public void UpdateW12Calibration()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDW12CalibrationUUID;
                    float[] fData = { BLEDevice.w12CalibrationFactor, BLEDevice.w12CalibrationIntercept };
                    byte[] byteArray = new byte[fData.Length * 4];
                    Buffer.BlockCopy(fData, 0, byteArray, 0, byteArray.Length);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Sends the capacity minimum then the maximum as two floats, so the device receives both
        /// bounds even when only one of them changed.
        /// </summary>
        public void UpdateW10Capacity()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDW10CapacityUUID;
                    float[] fData = { BLEDevice.w10CapacityMin, BLEDevice.w10CapacityMax };
                    byte[] byteArray = new byte[fData.Length * 4];
                    Buffer.BlockCopy(fData, 0, byteArray, 0, byteArray.Length);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }


        /// <summary>
        /// Sends the W9 sensitivity as a single 4-byte float.
        /// </summary>
        public void UpdateSensitivity()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDW9SensitivityUUID;
                    float[] fData = { BLEDevice.w9Sensitivity };
                    byte[] byteArray = new byte[fData.Length * 4];
                    Buffer.BlockCopy(fData, 0, byteArray, 0, byteArray.Length);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Sends the W9 capacity as a single 4-byte float.
        /// </summary>
        public void UpdateCapacity()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDW9CapacityUUID;
                    float[] fData = { BLEDevice.w9Capacity };
                    byte[] byteArray = new byte[fData.Length * 4];
                    Buffer.BlockCopy(fData, 0, byteArray, 0, byteArray.Length);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Sends the BLEndicator cos-angle value as a single 4-byte float.
        /// </summary>
        public void UpdateCosAngle()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDBLEndicatorCosAngleUUID;
                    float[] fData = { BLEDevice.blendicatorCosAngle };
                    byte[] byteArray = new byte[fData.Length * 4];
                    Buffer.BlockCopy(fData, 0, byteArray, 0, byteArray.Length);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Sends the w10Unit string as UTF-8 bytes behind a one-byte length prefix; for example,
        /// "kg" becomes 0x02, 'k', 'g'. The prefix counts bytes, not characters, so a multi-byte
        /// character adds more than one. A null unit throws before anything is sent and is reported
        /// through HandleException.
        /// </summary>
        public void UpdateUnit()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDW10UnitUUID;
                    char[] array = BLEDevice.w10Unit.ToCharArray();
                    byte[] data = Encoding.UTF8.GetBytes(BLEDevice.w10Unit);
                    // The cast keeps only the low 8 bits of the length, so the prefix is correct
                    // only for encodings up to 255 bytes.
                    data = AddByteToArray(data, (byte)data.Length);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, data);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// Returns a new array one element longer than bArray, with newByte first and bArray's
        /// bytes shifted up by one; bArray itself is not modified. An empty input gives a
        /// one-element array holding newByte, and a null input throws.
        /// </summary>
        public byte[] AddByteToArray(byte[] bArray, byte newByte)
        {
            byte[] newArray = new byte[bArray.Length + 1];
            // Copying at offset 1 leaves slot 0 free for the prefix byte.
            bArray.CopyTo(newArray, 1);
            newArray[0] = newByte;
            return newArray;
        }

        /// <summary>
        /// Sends w2Command's low byte to the W2 command characteristic, for example 2 as 0x02.
        /// </summary>
        public void UpdateDataRequest()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDW2CommandUUID;
                    uint w2Command = (uint)BLEDevice.w2Command;
                    uint[] Data = { w2Command };
                    byte[] byteArray = new byte[1];
                    Buffer.BlockCopy(Data, 0, byteArray, 0, 1);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Sends workingMode's low byte to the mode characteristic.
        /// </summary>
        public void UpdateWorkingMode()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDModeUUID;
                    uint workingMode = (uint)BLEDevice.workingMode;
                    uint[] Data = { workingMode };
                    byte[] byteArray = new byte[1];
                    Buffer.BlockCopy(Data, 0, byteArray, 0, 1);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// Sends w10SensorType's low byte to the W10 sensor-type characteristic.
        /// </summary>
        public void UpdateSensorType()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDW10SensorTypeUUID;
                    uint sensorType = (uint)BLEDevice.w10SensorType;
                    uint[] Data = { sensorType };
                    byte[] byteArray = new byte[1];
                    Buffer.BlockCopy(Data, 0, byteArray, 0, 1);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Sends w5EncoderType's low byte to the W5 encoder-type characteristic.
        /// </summary>
        public void Updatew5EncoderType()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.BMDW5EncoderTypeUUID;
                    uint w5EncoderType = (uint)BLEDevice.w5EncoderType;
                    uint[] Data = { w5EncoderType };
                    byte[] byteArray = new byte[1];
                    Buffer.BlockCopy(Data, 0, byteArray, 0, 1);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Sends the FFT sampling-rate index as one byte to the VibeSense data-rate characteristic.
        /// </summary>
        public void UpdateSamplingRate()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.VibeSenseDataRateCharUUID;
                    uint samplingRateIndex = (uint)BLEDevice.fft.samplingRateIndex;
                    uint[] Data = { samplingRateIndex };
                    byte[] byteArray = new byte[1];
                    Buffer.BlockCopy(Data, 0, byteArray, 0, 1);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        /// <summary>
        /// Sends the FFT data-length index as one byte to the VibeSense data-length characteristic.
        /// </summary>
        public void UpdateDataLength()
        {
            try
            {
                if (Ixviro.Common.Globals.MainViewModel.IsSimulationMode == false)
                {
                    var device = BLEDevice.BLEManager.bleDevices.FirstOrDefault(x => x.deviceAddress == BLEDevice.deviceAddress);
                    int bleDeviceIndex = BLEDevice.BLEManager.bleDevices.IndexOf(device);
                    byte[] UUID = BLEDevice.BLEManager.VibeSenseDataLengthCharUUID;
                    uint dataLengthIndex = (uint)BLEDevice.fft.dataLengthIndex;
                    uint[] Data = { dataLengthIndex };
                    byte[] byteArray = new byte[1];
                    Buffer.BlockCopy(Data, 0, byteArray, 0, 1);
                    BLEDevice.BLEManager.BLEWriteToDevice(bleDeviceIndex, UUID, byteArray);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        #endregion

        /// <summary>
        /// Sends every setting that differs from PreviousBLEDevice to the device, then closes the
        /// window with IsSaved set. Each write is scheduled on its own one-shot
        /// System.Threading.Timer instead of running directly, so the handler returns at once and
        /// the writes run on thread-pool threads, in the order the checks appear below.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Start offset in milliseconds for the next scheduled write. Each scheduled write
            // moves it on by twice BLEDevice.connInterval, so successive writes do not start at
            // the same moment. With connInterval 30 and three changed settings, the writes start
            // at 0, 60 and 120 ms.
            double delay = 0;
            // BLEDevice and PreviousBLEDevice must both be non-null here, since every comparison
            // below dereferences both; the fft comparisons also need fft set on each.
            if ((BLEDevice.isLaserOn != PreviousBLEDevice.isLaserOn))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateIsLaserOn();
                timer.Dispose();
            },
                null, (int)delay, -1);
                // The offset grows only when a write was actually scheduled, so unchanged settings
                // add no waiting time to the ones after them.
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if (!(BLEDevice.dataRate == PreviousBLEDevice.dataRate))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateDataRate();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            // Scheduled if either resolution field changed; UpdateResolution then writes only the
            // one that belongs to the device's model.
            if ((BLEDevice.w5Resolution != PreviousBLEDevice.w5Resolution) || (BLEDevice.w3Resolution != PreviousBLEDevice.w3Resolution))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateResolution();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if (!(BLEDevice.w12ThermoType == PreviousBLEDevice.w12ThermoType))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateThermoType();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if (!(BLEDevice.w9Sensitivity == PreviousBLEDevice.w9Sensitivity))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateSensitivity();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            // VibeSense settings live on the fft object, so the sampling rate and data length are
            // compared through BLEDevice.fft and PreviousBLEDevice.fft.
            if (!(BLEDevice.fft.samplingRateIndex == PreviousBLEDevice.fft.samplingRateIndex))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
                {
                    UpdateSamplingRate();
                    timer.Dispose();
                },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if (!(BLEDevice.fft.dataLengthIndex == PreviousBLEDevice.fft.dataLengthIndex))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
                {
                    UpdateDataLength();
                    timer.Dispose();
                },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }


            if (!(BLEDevice.w9Capacity == PreviousBLEDevice.w9Capacity))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateCapacity();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if (!(BLEDevice.blendicatorCosAngle == PreviousBLEDevice.blendicatorCosAngle))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateCosAngle();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            // != on strings compares their content, so a unit retyped to the same text schedules
            // nothing.
            if ((BLEDevice.w10Unit != PreviousBLEDevice.w10Unit))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateUnit();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if (!(BLEDevice.w2Command == PreviousBLEDevice.w2Command))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateDataRequest();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if (!(BLEDevice.workingMode == PreviousBLEDevice.workingMode))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateWorkingMode();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if (!(BLEDevice.w10SensorType == PreviousBLEDevice.w10SensorType))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateSensorType();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if (!(BLEDevice.w5EncoderType == PreviousBLEDevice.w5EncoderType))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                Updatew5EncoderType();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            // Paired values are combined with ||, and the matching Update method sends both
            // values, so a change to either one sends the whole pair again.
            if ((BLEDevice.bpCalibrationFactor != PreviousBLEDevice.bpCalibrationFactor) || (BLEDevice.bpCalibrationIntercept != PreviousBLEDevice.bpCalibrationIntercept))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateCalibration();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if ((BLEDevice.blendicatorCalibrationFactor != PreviousBLEDevice.blendicatorCalibrationFactor) || (BLEDevice.blendicatorCalibrationIntercept != PreviousBLEDevice.blendicatorCalibrationIntercept))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateBlendicatorCalibration();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if ((BLEDevice.w10CalibrationFactor != PreviousBLEDevice.w10CalibrationFactor) || (BLEDevice.w10CalibrationIntercept != PreviousBLEDevice.w10CalibrationIntercept))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateW10Calibration();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if ((BLEDevice.w12CalibrationFactor != PreviousBLEDevice.w12CalibrationFactor) || (BLEDevice.w12CalibrationIntercept != PreviousBLEDevice.w12CalibrationIntercept))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateW12Calibration();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }
            if ((BLEDevice.w10CapacityMin != PreviousBLEDevice.w10CapacityMin) || (BLEDevice.w10CapacityMax != PreviousBLEDevice.w10CapacityMax))
            {
                System.Threading.Timer timer = null;
                timer = new System.Threading.Timer((obj) =>
            {
                UpdateW10Capacity();
                timer.Dispose();
            },
                null, (int)delay, -1);
                delay += BLEDevice.connInterval * 2.0;
                Console.WriteLine("new delay {0}", delay);
            }

            // IsSaved is set and the window closed immediately, before any scheduled write has
            // run. The timers still fire afterwards and read BLEDevice from this instance when
            // they do.
            IsSaved = true;
            this.Close();
        }
    }
}
