/*
 * Models one measuring device for a WPF user interface, whether it is found over Bluetooth LE or
 * fed from a Firebase realtime database node. It holds identity, signal strength, live readings,
 * per-model settings and data-logger state. Most setters act only when the value really changes.
 * They then raise PropertyChanged for themselves and for every computed property derived from
 * them, and some also raise a parameterless event for code that watches that setting. GetDataLog
 * and GetBMDDataLog combine the raw logged samples with the log's rate, length, start and end
 * times to produce timestamped readings. SubscribeToFirebase pushes remote updates into the same
 * properties on the UI thread.
 */
using Ixviro.Common;
using Ixviro.SoftwareLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace Windows_BLE
{
    /// <summary>
    /// Derives from BindableBase, whose OnPropertyChanged every notifying setter below calls;
    /// derived properties such as completeName, signalBars or DataLogPercentage have no backing
    /// field and are refreshed only by the extra notifications their source setters send.
    /// </summary>
    public class BLEDevice : BindableBase
    {
        /// <summary>
        /// Stays null until SubscribeToFirebase runs; each call of that method replaces it with a
        /// new client.
        /// </summary>
        private Firebase.Database.FirebaseClient firebase = null;
        #region Clone

        /// <summary>
        /// Builds an independent instance through the JSON-based clone helper, in contrast to
        /// ShallowCopy below.
        /// </summary>
        public BLEDevice DeepCopy()
        {
            return JsonSerializeClass.DeepCopy.Clone<BLEDevice>(this);
        }

        /// <summary>
        /// MemberwiseClone copies field values only, so the copy shares the same lists
        /// (bpLogRawData, services, recordingData and the others), the same fft object and the same
        /// event invocation lists as the original.
        /// </summary>
        public BLEDevice ShallowCopy()
        {
            return (BLEDevice)this.MemberwiseClone();
        }

        #endregion

        #region Firebase
        /// <summary>
        /// The Firebase subscription always raises this with ManagerTag 0, DeviceIndex 0 and the
        /// device itself.
        /// </summary>
        public delegate void UpdateFirebaseValueHandler(int ManagerTag, int DeviceIndex, BLEDevice p_BLEDevice = null);
        public event UpdateFirebaseValueHandler UpdateFirebaseValueCallback ;
        /// <summary>
        /// Opens a client on the fixed database root and observes the child named p_GaugeName; each
        /// change arrives as a key and string value. The handler runs later, so the surrounding try
        /// only covers building the subscription; an exception raised there is swallowed.
        /// </summary>
        public void SubscribeToFirebase(string p_GaugeName)
        {
            try
            {
                firebase = new Firebase.Database.FirebaseClient(
                 "https://device-feed.example/devicesFB"
                 );
                firebase
                .Child(p_GaugeName)
                .AsObservable<string>()
                .Subscribe(data =>
                {
                    // With no running WPF Application (for example during shutdown) the update is
                    // dropped rather than applied off the UI thread.
                    if (Application.Current != null)
                    {

                        // Invoke blocks the observable's thread until the UI thread has applied
                        // the value, so PropertyChanged is always raised on the dispatcher thread
                        // and updates are applied in arrival order.
                        Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(
                            delegate
                            {
                                // Both names receive the same text plus a trailing space, so they
                                // stay equal and completeName shows the name only once, e.g.
                                // "Gauge A " rather than "Gauge A  - Gauge A ".
                                if (data.Key == "deviceName")
                                {
                                    deviceName = data.Object + " ";
                                    displayName = data.Object + " ";
                                }
                                else if (data.Key == "reading")
                                {
                                    // Convert.ToSingle parses with the current culture; text it
                                    // cannot parse throws inside the dispatcher callback, outside
                                    // the reach of the outer try.
                                    reading = Convert.ToSingle(data.Object);
                                }
                                else if (data.Key == "readingUnit")
                                {
                                    unit = data.Object;
                                }
                                // Raised after every update, including keys other than the three
                                // handled above, so listeners see each change even when no
                                // property moved.
                                UpdateFirebaseValueCallback(0, 0, this);
                            }
                            ));
                    }
                });
            }
            catch (Exception ex)
            {
            }
        }
        public System.Threading.Timer reconnectTimer { get; set; }
        /// <summary>
        /// Notifies only on a real change; starts true through its backing field.
        /// </summary>
        public bool CanClose
        {
            get
            {
                return this._CanClose;
            }
            set
            {
                if (this._CanClose != value)
                {
                    this._CanClose = value;
                    this.OnPropertyChanged("CanClose");
                }
            }
        }
        private bool _CanClose = true;
        public bool IsDisconnectionMessageShown = false;
        #endregion
        #region Properties
        private bool _IsFirebaseDevice;
        /// <summary>
        /// Also notifies IsBatteryIconVisible, because that property is computed from this flag and
        /// has no notification of its own.
        /// </summary>
        public bool IsFirebaseDevice
        {
            get
            {
                return _IsFirebaseDevice;
            }
            set
            {
                if (this._IsFirebaseDevice != value)
                {
                    this._IsFirebaseDevice = value;
                    this.OnPropertyChanged("IsFirebaseDevice");
                    this.OnPropertyChanged("IsBatteryIconVisible");
                }
            }
        }
        private bool _IsBluetoothDevice;
        public bool IsBluetoothDevice
        {
            get
            {
                return _IsBluetoothDevice;
            }
            set
            {
                if (this._IsBluetoothDevice != value)
                {
                    this._IsBluetoothDevice = value;
                    this.OnPropertyChanged("IsBluetoothDevice");
                }
            }
        }
        /// <summary>
        /// Hidden only for Firebase-fed devices; IsBluetoothDevice plays no part in it.
        /// </summary>
        public bool IsBatteryIconVisible
        {
            get
            {
                return !IsFirebaseDevice;
            }
        }
        /// <summary>
        /// Manufacturer specific data
        /// </summary>
        public byte[] manufacturerData { get; set; }

        /// <summary>
        /// BLE Manager
        /// </summary>
        public BLEManager BLEManager { get; set; }

        private string _deviceName;
        /// <summary>
        /// Also notifies completeName, which is built from this value and displayName.
        /// </summary>
        public string deviceName
        {
            get
            {
                return this._deviceName;
            }
            set
            {
                if (this._deviceName != value)
                {
                    this._deviceName = value;
                    this.OnPropertyChanged("deviceName");
                    this.OnPropertyChanged("completeName");
                }
            }
        }
        private string _displayName;
        /// <summary>
        /// Also notifies completeName; nothing in the constructor sets it, so it starts null.
        /// </summary>
        public string displayName
        {
            get
            {
                return this._displayName;
            }
            set
            {
                if (this._displayName != value)
                {
                    this._displayName = value;
                    this.OnPropertyChanged("displayName");
                    this.OnPropertyChanged("completeName");
                }
            }
        }
        /// <summary>
        /// Shows one name when both are equal, otherwise "deviceName - displayName", e.g. "G1" and
        /// "Lab" give "G1 - Lab". With the constructor's deviceName "" and displayName still null
        /// the two differ, so the result is " - ".
        /// </summary>
        public string completeName
        {
            get
            {
                return (deviceName == displayName ? deviceName : deviceName + " - " + displayName );

            }
        }
        public string deviceAddress { get; set; }
        public double connInterval { get; set; }
        private string _deviceModel;
        /// <summary>
        /// Every model-based capability flag below is computed from this string, so the setter
        /// notifies all of them together with isSettingsVisible.
        /// </summary>
        public string deviceModel
        {
            get
            {
                return this._deviceModel;
            }
            set
            {
                if (this._deviceModel != value)
                {
                    this._deviceModel = value;
                    this.OnPropertyChanged("deviceModel");
                    this.OnPropertyChanged("isSettingsVisible");
                    this.OnPropertyChanged("HasDataLogging");
                    this.OnPropertyChanged("HasPressureLogging");
                    this.OnPropertyChanged("HasTemperatureLogging");
                }
            }
        }

        /// <summary>
        /// True only when the model ends exactly in "-02": "BP2-100-02" gives true, "BP2-02X" gives
        /// false, and null, blank or strings shorter than three characters give false.
        /// </summary>
        public bool HasDataLogging
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(deviceModel) && deviceModel.Length >= 3)
                {
                    var ending = deviceModel.Substring(deviceModel.Length - 3);
                    if (ending.Equals("-02"))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Plain substring tests anywhere in the model: "BPLR-100-02" gives true, "BP2-100" gives
        /// false, and "BP2-1020" gives true because it contains "02". The constructor sets
        /// deviceModel to "", so this stays false until a model is assigned.
        /// </summary>
        public bool HasTemperatureLogging
        {
            get
            {
                return (deviceModel.Contains("BP2") || deviceModel.Contains("BPLR")) && deviceModel.Contains("02");
            }
        }

        public bool HasPressureLogging
        {
            get
            {
                // Same test as HasTemperatureLogging, so the two flags always agree.
                return (deviceModel.Contains("BP2") || deviceModel.Contains("BPLR")) && deviceModel.Contains("02");
            }
        }

        private string _firmwareString;
        /// <summary>
        /// Also notifies isSettingsVisible; GetDataLog parses this string as a number to decide
        /// whether calibration applies.
        /// </summary>
        public string firmwareString
        {
            get
            {
                return this._firmwareString;
            }
            set
            {
                if (this._firmwareString != value)
                {
                    this._firmwareString = value;
                    this.OnPropertyChanged("firmwareString");
                    this.OnPropertyChanged("isSettingsVisible");
                }
            }
        }
        public string serialNumberString { get; set; }
        /// <summary>
        /// True as soon as any one of the Globals visibility checks passes; they are evaluated left
        /// to right and the rest are skipped after the first true. Only the deviceModel and
        /// firmwareString setters notify this property, so a bound view refreshes it only when one
        /// of those two changes.
        /// </summary>
        public bool isSettingsVisible
        {
            get
            {
                if (Globals.IsCosAngleTextVisible(this) ||
                   Globals.IsWorkingModeListVisible(this) ||
                   Globals.IsDataRequestListVisible(this) ||
                   Globals.IsEncoderTypeListVisible(this) ||
                   Globals.IsResolutionListVisible(this) ||
                   Globals.IsThermoTypeListVisible(this) ||
                   Globals.IsResolutionTextVisible(this) ||
                   Globals.IsCalibrationVisible(this) ||
                   Globals.IsW10CalibrationVisible(this) ||
                   Globals.IsW12CalibrationVisible(this) ||
                   Globals.IsW10CapacityVisible(this) ||
                   Globals.IsSensitivityTextVisible(this) ||
                   Globals.IsSensorTypeVisible(this) ||
                   Globals.IsCapacityTextVisible(this) ||
                   Globals.IsDataRateListVisible(this) ||
                   Globals.IsLaserVisible(this) ||
                   ((this != null) && Globals.IsDigiPasAxisVisible(this)) ||
                   Globals.IsSamplingRateListVisible(this) ||
                   Globals.IsDataLengthListVisible(this) ||
                   Globals.IsVibeSense2CalibrationVisible(this))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        public byte addressType { get; set; }
        public byte connectionIndex { get; set; }
        public int deviceType { get; set; }
        public int deviceState { get; set; }

        private int _batteryLevel;
        public int batteryLevel
        {
            get
            {
                return this._batteryLevel;
            }
            set
            {
                if (this._batteryLevel != value)
                {
                    this._batteryLevel = value;
                    this.OnPropertyChanged("batteryLevel");
                }
            }
        }

        private bool _isManagerSelected = true;
        /// <summary>
        /// Starts true through its backing field.
        /// </summary>
        public bool isManagerSelected
        {
            get
            {
                return this._isManagerSelected;
            }
            set
            {
                if (this._isManagerSelected != value)
                {
                    this._isManagerSelected = value;
                    this.OnPropertyChanged("isManagerSelected");
                }
            }
        }
        private int _digiPasAxis;
        public int digiPasAxis
        {
            get
            {
                return this._digiPasAxis;
            }
            set
            {
                if (this._digiPasAxis != value)
                {
                    this._digiPasAxis = value;
                    this.OnPropertyChanged("digiPasAxis");
                }
            }
        }

        private bool _isLaserOn = true;
        /// <summary>
        /// Starts true through its backing field; on a change, PropertyChanged is raised first and
        /// then isLaserOnChanged.
        /// </summary>
        public bool isLaserOn
        {
            get
            {
                return this._isLaserOn;
            }
            set
            {
                if (this._isLaserOn != value)
                {
                    this._isLaserOn = value;
                    this.OnPropertyChanged("isLaserOn");
                    isLaserOn_Changed();
                }
            }
        }

        public event Globals.MyEventHandler isLaserOnChanged;
        /// <summary>
        /// Raises the parameterless event only when someone has subscribed; the same pattern
        /// repeats for each *_Changed helper below.
        /// </summary>
        void isLaserOn_Changed()
        {
            if (isLaserOnChanged != null)
                isLaserOnChanged();
        }

        private int _dataRate;
        /// <summary>
        /// On a real change, notifies bindings and then dataRateChanged. The constructor sets 1
        /// before anyone can subscribe, so only PropertyChanged fires at that point.
        /// </summary>
        public int dataRate
        {
            get
            {
                return this._dataRate;
            }
            set
            {
                if (this._dataRate != value)
                {
                    this._dataRate = value;
                    this.OnPropertyChanged("dataRate");
                    dataRate_Changed();
                }
            }
        }

        public event Globals.MyEventHandler dataRateChanged;
        void dataRate_Changed()
        {
            if (dataRateChanged != null)
                dataRateChanged();
        }

        private int _workingMode;
        /// <summary>
        /// Raises workingModeChanged after PropertyChanged, only when the value differs.
        /// </summary>
        public int workingMode
        {
            get
            {
                return this._workingMode;
            }
            set
            {
                if (this._workingMode != value)
                {
                    this._workingMode = value;
                    this.OnPropertyChanged("workingMode");
                    workingMode_Changed();
                }
            }
        }

        public event Globals.MyEventHandler workingModeChanged;
        void workingMode_Changed()
        {
            if (workingModeChanged != null)
                workingModeChanged();
        }

        private int _w2Command;
        /// <summary>
        /// Raises w2CommandChanged after PropertyChanged, only when the value differs.
        /// </summary>
        public int w2Command
        {
            get
            {
                return this._w2Command;
            }
            set
            {
                if (this._w2Command != value)
                {
                    this._w2Command = value;
                    this.OnPropertyChanged("w2Command");
                    w2Command_Changed();
                }
            }
        }
        public event Globals.MyEventHandler w2CommandChanged;
        void w2Command_Changed()
        {
            if (w2CommandChanged != null)
                w2CommandChanged();
        }

        private int _w3Resolution;
        /// <summary>
        /// Raises w3ResolutionChanged after PropertyChanged, only when the value differs.
        /// </summary>
        public int w3Resolution
        {
            get
            {
                return this._w3Resolution;
            }
            set
            {
                if (this._w3Resolution != value)
                {
                    this._w3Resolution = value;
                    this.OnPropertyChanged("w3Resolution");
                    w3Resolution_Changed();
                }
            }
        }
        public event Globals.MyEventHandler w3ResolutionChanged;
        void w3Resolution_Changed()
        {
            if (w3ResolutionChanged != null)
                w3ResolutionChanged();
        }

        private int _w5EncoderType;
        /// <summary>
        /// Also notifies ResolutionLabel, whose text is chosen from this value, before raising
        /// w5EncoderTypeChanged.
        /// </summary>
        public int w5EncoderType
        {
            get
            {
                return this._w5EncoderType;
            }
            set
            {
                if (this._w5EncoderType != value)
                {
                    this._w5EncoderType = value;
                    this.OnPropertyChanged("w5EncoderType");
                    this.OnPropertyChanged("ResolutionLabel");
                    w5EncoderType_Changed();
                }
            }
        }
        public event Globals.MyEventHandler w5EncoderTypeChanged;
        void w5EncoderType_Changed()
        {
            if (w5EncoderTypeChanged != null)
                w5EncoderTypeChanged();
        }
        /// <summary>
        /// 0 selects the mm/count label and 1 the deg/count label; any other value gives an empty
        /// label. The constructor sets 1, so a new device shows deg/count.
        /// </summary>
        public string ResolutionLabel
        {
            get
            {
                switch (w5EncoderType)
                {
                    case 0: return "Resolution mm/count";
                    case 1: return "Resolution deg/count";
                }
                return "";
            }

        }

        private float _w5Resolution;
        /// <summary>
        /// Exact float comparison; a change raises w5ResolutionChanged, which is declared further
        /// down. The constructor's assignment of 0 matches the default, so it raises nothing.
        /// </summary>
        public float w5Resolution
        {
            get
            {
                return this._w5Resolution;
            }
            set
            {
                if ((this._w5Resolution != value))
                {
                    this._w5Resolution = value;
                    this.OnPropertyChanged("w5Resolution");
                    w5Resolution_Changed();
                }
            }
        }

        private float _w9Sensitivity;
        public float w9Sensitivity
        {
            get
            {
                return this._w9Sensitivity;
            }
            set
            {
                if (this._w9Sensitivity != value)
                {
                    this._w9Sensitivity = value;
                    this.OnPropertyChanged("w9Sensitivity");
                }
            }
        }

        private float _w9Capacity;
        public float w9Capacity
        {
            get
            {
                return this._w9Capacity;
            }
            set
            {
                if (this._w9Capacity != value)
                {
                    this._w9Capacity = value;
                    this.OnPropertyChanged("w9Capacity");
                }
            }
        }
        private string _w10Unit;
        public string w10Unit
        {
            get
            {
                return this._w10Unit;
            }
            set
            {
                if (this._w10Unit != value)
                {
                    this._w10Unit = value;
                    this.OnPropertyChanged("w10Unit");
                }
            }
        }
        private float _w10CapacityMax;
        public float w10CapacityMax
        {
            get
            {
                return this._w10CapacityMax;
            }
            set
            {
                if (this._w10CapacityMax != value)
                {
                    this._w10CapacityMax = value;
                    this.OnPropertyChanged("w10CapacityMax");
                }
            }
        }

        private float _w10CapacityMin;
        public float w10CapacityMin
        {
            get
            {
                return this._w10CapacityMin;
            }
            set
            {
                if (this._w10CapacityMin != value)
                {
                    this._w10CapacityMin = value;
                    this.OnPropertyChanged("w10CapacityMin");
                }
            }
        }



        private float _w10CalibrationIntercept;
        /// <summary>
        /// The calibration pairs below are plain notifying floats; nothing in this class combines
        /// them except the bp pair, which GetDataLog uses.
        /// </summary>
        public float w10CalibrationIntercept
        {
            get
            {
                return this._w10CalibrationIntercept;
            }
            set
            {
                if ((this._w10CalibrationIntercept != value))
                {
                    this._w10CalibrationIntercept = value;
                    this.OnPropertyChanged("w10CalibrationIntercept");
                }
            }
        }
        private float _w10CalibrationFactor;
        public float w10CalibrationFactor
        {
            get
            {
                return this._w10CalibrationFactor;
            }
            set
            {
                if ((this._w10CalibrationFactor != value))
                {
                    this._w10CalibrationFactor = value;
                    this.OnPropertyChanged("w10CalibrationFactor");
                }
            }
        }
        private SensorTypeEnum _w10SensorType;
        public SensorTypeEnum w10SensorType
        {
            get
            {
                return this._w10SensorType;
            }
            set
            {
                if ((this._w10SensorType != value))
                {
                    this._w10SensorType = value;
                    this.OnPropertyChanged("w10SensorType");
                }
            }
        }
        private float _w12CalibrationIntercept;
        public float w12CalibrationIntercept
        {
            get
            {
                return this._w12CalibrationIntercept;
            }
            set
            {
                if ((this._w12CalibrationIntercept != value))
                {
                    this._w12CalibrationIntercept = value;
                    this.OnPropertyChanged("w12CalibrationIntercept");
                }
            }
        }
        private float _w12CalibrationFactor;
        public float w12CalibrationFactor
        {
            get
            {
                return this._w12CalibrationFactor;
            }
            set
            {
                if ((this._w12CalibrationFactor != value))
                {
                    this._w12CalibrationFactor = value;
                    this.OnPropertyChanged("w12CalibrationFactor");
                }
            }
        }
        private int _w12ThermoType;
        public int w12ThermoType
        {
            get
            {
                return this._w12ThermoType;
            }
            set
            {
                if ((this._w12ThermoType != value))
                {
                    this._w12ThermoType = value;
                    this.OnPropertyChanged("w12ThermoType");
                }
            }
        }
        private float _blendicatorCalibrationIntercept;
        public float blendicatorCalibrationIntercept
        {
            get
            {
                return this._blendicatorCalibrationIntercept;
            }
            set
            {
                if ((this._blendicatorCalibrationIntercept != value))
                {
                    this._blendicatorCalibrationIntercept = value;
                    this.OnPropertyChanged("blendicatorCalibrationIntercept");
                }
            }
        }
        private float _blendicatorCalibrationFactor;
        public float blendicatorCalibrationFactor
        {
            get
            {
                return this._blendicatorCalibrationFactor;
            }
            set
            {
                if ((this._blendicatorCalibrationFactor != value))
                {
                    this._blendicatorCalibrationFactor = value;
                    this.OnPropertyChanged("blendicatorCalibrationFactor");
                }
            }
        }
        private float _blendicatorCosAngle;
        public float blendicatorCosAngle
        {
            get
            {
                return this._blendicatorCosAngle;
            }
            set
            {
                if ((this._blendicatorCosAngle != value))
                {
                    this._blendicatorCosAngle = value;
                    this.OnPropertyChanged("blendicatorCosAngle");
                }
            }
        }
        private float _bpCalibrationFactor;
        /// <summary>
        /// Applied in GetDataLog as a multiplier, together with bpCalibrationIntercept as an
        /// offset, but only when the firmware number passes that method's threshold.
        /// </summary>
        public float bpCalibrationFactor
        {
            get
            {
                return this._bpCalibrationFactor;
            }
            set
            {
                if ((this._bpCalibrationFactor != value))
                {
                    this._bpCalibrationFactor = value;
                    this.OnPropertyChanged("bpCalibrationFactor");
                }
            }
        }
        private float _bpCalibrationIntercept;
        public float bpCalibrationIntercept
        {
            get
            {
                return this._bpCalibrationIntercept;
            }
            set
            {
                if ((this._bpCalibrationIntercept != value))
                {
                    this._bpCalibrationIntercept = value;
                    this.OnPropertyChanged("bpCalibrationIntercept");
                }
            }
        }
        private float _bluepotCalibrationFactor;
        public float bluepotCalibrationFactor
        {
            get
            {
                return this._bluepotCalibrationFactor;
            }
            set
            {
                if ((this._bluepotCalibrationFactor != value))
                {
                    this._bluepotCalibrationFactor = value;
                    this.OnPropertyChanged("bluepotCalibrationFactor");
                }
            }
        }
        private float _bluepotCalibrationIntercept;
        public float bluepotCalibrationIntercept
        {
            get
            {
                return this._bluepotCalibrationIntercept;
            }
            set
            {
                if ((this._bluepotCalibrationIntercept != value))
                {
                    this._bluepotCalibrationIntercept = value;
                    this.OnPropertyChanged("bluepotCalibrationIntercept");
                }
            }
        }
        private BPDataLogStatus _bpLogStatus;
        /// <summary>
        /// Also notifies IsDataLogRecording, which is true only while the status is Recording.
        /// </summary>
        public BPDataLogStatus bpLogStatus
        {
            get
            {
                return this._bpLogStatus;
            }
            set
            {
                if ((this._bpLogStatus != value))
                {
                    this._bpLogStatus = value;
                    this.OnPropertyChanged("bpLogStatus");
                    this.OnPropertyChanged("IsDataLogRecording");
                }
            }
        }

        public bool IsDataLogRecording
        {
            get
            {
                return bpLogStatus == BPDataLogStatus.Recording;
            }
        }

        /// <summary>
        /// Plain field with no change notification.
        /// </summary>
        public bool isStartingDataLog = false;

        private int _bpLogRate;
        /// <summary>
        /// Index into the fixed rate tables, 0 to 13. It notifies IntervalString and
        /// DataLogRemainingTime but not BPLogInterval, which bindings therefore never see change.
        /// </summary>
        public int bpLogRate
        {
            get
            {
                return this._bpLogRate;
            }
            set
            {
                if ((this._bpLogRate != value))
                {
                    this._bpLogRate = value;
                    this.OnPropertyChanged("bpLogRate");
                    this.OnPropertyChanged("IntervalString");
                    this.OnPropertyChanged("DataLogRemainingTime");
                }
            }
        }

        /// <summary>
        /// Seconds between logged samples for each rate index, e.g. index 2 gives 0.5 s and index
        /// 10 gives 300 s. Any index outside 0 to 13 gives 0, so remaining time becomes zero and
        /// every timestamp in the log readers collapses onto timeStart.
        /// </summary>
        public float BPLogInterval
        {
            get
            {
                float interval = 0f;

                switch (bpLogRate)
                {
                    case 0:
                        interval = 0.1f;
                        break;
                    case 1:
                        interval = 0.2f;
                        break;
                    case 2:
                        interval = 0.5f;
                        break;
                    case 3:
                        interval = 1f;
                        break;
                    case 4:
                        interval = 2f;
                        break;
                    case 5:
                        interval = 5f;
                        break;
                    case 6:
                        interval = 10f;
                        break;
                    case 7:
                        interval = 15f;
                        break;
                    case 8:
                        interval = 30f;
                        break;
                    case 9:
                        interval = 60f;
                        break;
                    case 10:
                        interval = 5f * 60f;
                        break;
                    case 11:
                        interval = 10f * 60f;
                        break;
                    case 12:
                        interval = 30f * 60f;
                        break;
                    case 13:
                        interval = 60f * 60f;
                        break;
                }

                return interval;
            }
        }

        /// <summary>
        /// Reads the backing field directly and mirrors BPLogInterval: index 0 (0.1 s) is shown as
        /// 10 samples/sec and index 4 (2 s) as 2 secs/sample; unknown indices show "Undefined".
        /// </summary>
        public string IntervalString
        {
            get
            {
                switch (_bpLogRate)
                {
                    case 0:
                        return "10 samples/sec";
                    case 1:
                        return "5 samples/sec";
                    case 2:
                        return "2 samples/sec";
                    case 3:
                        return "1 sample/sec";
                    case 4:
                        return "2 secs/sample";
                    case 5:
                        return "5 secs/sample";
                    case 6:
                        return "10 secs/sample";
                    case 7:
                        return "15 secs/sample";
                    case 8:
                        return "30 secs/sample";
                    case 9:
                        return "60 secs/sample";
                    case 10:
                        return "5 mins/sample";
                    case 11:
                        return "10 mins/sample";
                    case 12:
                        return "30 mins/sample";
                    case 13:
                        return "60 mins/sample";
                    default:
                        return "Undefined";
                }
            }
        }

        private int _bpLogDataLength;
        /// <summary>
        /// Number of samples held by the device; both log readers use it as their loop count. It
        /// also drives the percentage and remaining-time texts, which it notifies.
        /// </summary>
        public int bpLogDataLength
        {
            get
            {
                return this._bpLogDataLength;
            }
            set
            {
                if ((this._bpLogDataLength != value))
                {
                    this._bpLogDataLength = value;
                    this.OnPropertyChanged("bpLogDataLength");
                    this.OnPropertyChanged("DataLogPercentage");
                    this.OnPropertyChanged("DataLogRemainingTime");
                }
            }
        }

        /// <summary>
        /// Free capacity times the interval, split into whole hours, minutes and seconds. Example:
        /// limit 8192, length 8000, rate 3 (1 s) gives 192 s, which is 0 Hrs 3 Mins 12 Secs.
        /// Convert.ToInt32 rounds the fractional seconds that sub-second rates produce, with ties
        /// going to even, so 0.5 s shows as 0 Secs.
        /// </summary>
        public string DataLogRemainingTime
        {
            get
            {
                var remainingSeconds = (bpLogDataLengthLimit - bpLogDataLength) * BPLogInterval;
                double hrs = Math.Floor(remainingSeconds / 3600d);
                double mins = Math.Floor((remainingSeconds % 3600) / 60d);
                double secs = remainingSeconds - hrs * 3600 - mins * 60;
                return Convert.ToInt32(hrs).ToString() + " Hrs " + Convert.ToInt32(mins).ToString() + " Mins " + Convert.ToInt32(secs).ToString() + " Secs";
            }
        }

        /// <summary>
        /// Rounded whole percent returned as a double, e.g. 4096 of 16384 gives 25. A limit of 0
        /// makes the float division infinite or NaN, and Convert.ToInt32 then throws
        /// OverflowException.
        /// </summary>
        public double DataLogPercentage
        {
            get
            {
                return Convert.ToInt32(100d * (float)bpLogDataLength / (float)bpLogDataLengthLimit);
            }
        }

        /// <summary>
        /// The record-type setter replaces this value, but only when the type actually changes.
        /// </summary>
        private int _bpLogDataLengthLimit = 8192;
        public int bpLogDataLengthLimit
        {
            get
            {
                return this._bpLogDataLengthLimit;
            }
            set
            {
                if ((this._bpLogDataLengthLimit != value))
                {
                    this._bpLogDataLengthLimit = value;
                    this.OnPropertyChanged("bpLogDataLengthLimit");
                    this.OnPropertyChanged("DataLogPercentage");
                    this.OnPropertyChanged("DataLogRemainingTime");
                }
            }
        }
        private BPDataLogRecordType _bpLogRecordType;
        /// <summary>
        /// Pressure-only logs get twice the sample limit because GetDataLog reads one raw value per
        /// pressure sample but two per sample otherwise; both limits therefore correspond to 16384
        /// entries in bpLogRawData. Setting the limit here also refreshes the percentage and
        /// remaining-time texts.
        /// </summary>
        public BPDataLogRecordType bpLogRecordType
        {
            get
            {
                return this._bpLogRecordType;
            }
            set
            {
                if ((this._bpLogRecordType != value))
                {
                    this._bpLogRecordType = value;
                    this.OnPropertyChanged("bpLogRecordType");

                    if (bpLogRecordType == BPDataLogRecordType.Pressure)
                    {
                        bpLogDataLengthLimit = (8192 * 2);
                    }
                    else
                    {
                        bpLogDataLengthLimit = 8192;
                    }
                }
            }
        }


        private BPDataLogRecordMode _bpLogRecordMode;
        /// <summary>
        /// GetDataLog and GetBMDDataLog check for FIFO when deciding whether to anchor timestamps
        /// to the current time.
        /// </summary>
        public BPDataLogRecordMode bpLogRecordMode
        {
            get
            {
                return this._bpLogRecordMode;
            }
            set
            {
                if ((this._bpLogRecordMode != value))
                {
                    this._bpLogRecordMode = value;
                    this.OnPropertyChanged("bpLogRecordMode");
                }
            }
        }

        private double _bpLogStartTime;
        /// <summary>
        /// Unix time in seconds; the constructor sets -1, and any value at or below 0 is shown as
        /// "-".
        /// </summary>
        public double bpLogStartTime
        {
            get
            {
                return this._bpLogStartTime;
            }
            set
            {
                if ((this._bpLogStartTime != value))
                {
                    this._bpLogStartTime = value;
                    this.OnPropertyChanged("bpLogStartTime");
                    this.OnPropertyChanged("DataLogStartTime");
                }
            }
        }

        public string DataLogStartTime
        {
            get
            {
                // Non-positive times display "-"; others go through the UnixTimeStampToDateTime
                // extension and the current culture's DateTime formatting.
                return bpLogStartTime <= 0 ? "-" : bpLogStartTime.UnixTimeStampToDateTime().ToString();
            }
        }

        private double _bpLogEndTime;
        public double bpLogEndTime
        {
            get
            {
                return this._bpLogEndTime;
            }
            set
            {
                if ((this._bpLogEndTime != value))
                {
                    this._bpLogEndTime = value;
                    this.OnPropertyChanged("bpLogEndTime");
                    this.OnPropertyChanged("DataLogEndTime");
                }
            }
        }

        public string DataLogEndTime
        {
            get
            {
                // Same rule as DataLogStartTime, applied to the end time.
                return bpLogEndTime <= 0 ? "-" : bpLogEndTime.UnixTimeStampToDateTime().ToString();
            }
        }

        private bool _bpLogIsPasscodeEnabled;
        public bool bpLogIsPasscodeEnabled
        {
            get
            {
                return this._bpLogIsPasscodeEnabled;
            }
            set
            {
                if ((this._bpLogIsPasscodeEnabled != value))
                {
                    this._bpLogIsPasscodeEnabled = value;
                    this.OnPropertyChanged("bpLogIsPasscodeEnabled");
                }
            }
        }

        private int _bpLogPasscode;
        public int bpLogPasscode
        {
            get
            {
                return this._bpLogPasscode;
            }
            set
            {
                if ((this._bpLogPasscode != value))
                {
                    this._bpLogPasscode = value;
                    this.OnPropertyChanged("bpLogPasscode");
                }
            }
        }

        /// <summary>
        /// Raw logger values. For pressure logs there is one entry per sample; for other record
        /// types the entries alternate pressure, temperature, so sample i uses indices 2i and 2i+1.
        /// </summary>
        public List<int> bpLogRawData { get; set; }

        /// <summary>
        /// Values that GetBMDDataLog copies unchanged into PressureReading.
        /// </summary>
        public List<float> bmdLogRawData { get; set; }

        public List<byte> soundMeterData { get; set; }
        private string _bmdLogUnit;
        public string bmdLogUnit
        {
            get
            {
                return this._bmdLogUnit;
            }
            set
            {
                if ((this._bmdLogUnit != value))
                {
                    this._bmdLogUnit = value;
                    this.OnPropertyChanged("bmdLogUnit");
                }
            }
        }

        /// <summary>
        /// Converts bpLogRawData into pressure readings, or pressure and temperature readings, each
        /// timestamped in Unix seconds. It returns an empty list when bpLogDataLength is 0 and null
        /// when any step throws.
        /// </summary>
        public System.Collections.Generic.List<DataLogReading> GetDataLog()
        {
            try
            {
                var result = new System.Collections.Generic.List<DataLogReading>();

                // The first matching substring wins, in this order; a model containing none of
                // them keeps 100. Because "100" is tested first, a model containing both "100" and
                // "10K" uses 100.
                var modelScaleFactor = 100f;
                if (deviceModel.Contains("100"))
                {
                    modelScaleFactor = 100f;
                }
                else if (deviceModel.Contains("01K"))
                {
                    modelScaleFactor = 1000;
                }
                else if (deviceModel.Contains("05K"))
                {
                    modelScaleFactor = 5000;
                }
                else if (deviceModel.Contains("10K"))
                {
                    modelScaleFactor = 10000;
                }
                else if (deviceModel.Contains("15K"))
                {
                    modelScaleFactor = 15000;
                }
                else if (deviceModel.Contains("350B"))
                {
                    modelScaleFactor = 5076;
                }

                var bpCalFactor = 1f;
                var bpCalIntercept = 0f;

                // Calibration is applied only when the firmware string, read as a number, is
                // strictly greater than the threshold; otherwise factor 1 and intercept 0 leave
                // the value unchanged. Convert.ToInt64 turns a null string into 0, while
                // non-numeric text throws and ends in the catch below.
                if (Convert.ToInt64(firmwareString) > 20211104000)
                {
                    bpCalFactor = bpCalibrationFactor;
                    bpCalIntercept = bpCalibrationIntercept;
                }

                var lastLogTime = bpLogEndTime;
                var timeStart = bpLogStartTime;

                // Works back from the end time so that the last sample lands exactly on it: end
                // 1000, interval 2 and length 5 give timeStart 990 and samples at 992 through
                // 1000. Any nonzero end time, including the constructor's -1, takes this branch.
                if (lastLogTime != 0)
                {
                    timeStart = bpLogEndTime - BPLogInterval * this.bpLogDataLength;
                }
                else
                {
                    // With no end time, a full FIFO log is anchored so that its newest sample
                    // falls at the current UTC time; in every other case timeStart stays at
                    // bpLogStartTime.
                    if (bpLogRecordMode == BPDataLogRecordMode.FIFO && bpLogDataLength == bpLogDataLengthLimit)
                    {
                        // Subtracting this epoch from DateTime.UtcNow gives the seconds since 1970
                        // as a double, on the same Unix-seconds scale as the log times.
                        System.DateTime unixEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
                        double nowUnixSeconds = (DateTime.UtcNow - unixEpoch).TotalSeconds;
                        timeStart = nowUnixSeconds - BPLogInterval * this.bpLogDataLength;
                    }
                }

                if (bpLogRecordType == BPDataLogRecordType.Pressure)
                {
                    for (int i = 0; i < bpLogDataLength; i++)
                    {
                        // Maps raw 1000 to 0 and raw 15000 to the full model scale, then applies
                        // calibration. Example with scale 100, factor 1 and intercept 0: raw 8000
                        // gives (8000 - 1000) * 100 / 14000 = 50.
                        var pressureValue = bpCalFactor * (bpLogRawData[i] - 1000f) * modelScaleFactor / (15000f - 1000f) + bpCalIntercept;
                        // Uses i + 1, so the first sample falls one interval after timeStart
                        // rather than on it.
                        var timestampValue = timeStart + (i + 1) * BPLogInterval;
                        result.Add(new DataLogReading() { PressureReading = pressureValue, TimeStamp = timestampValue });
                    }
                }
                else
                {
                    for (int i = 0; i < bpLogDataLength; i++)
                    {
                        // Reads the interleaved layout. bpLogRawData must hold at least twice
                        // bpLogDataLength entries; otherwise indexing throws and the method
                        // returns null.
                        var pressureValue = bpCalFactor * (bpLogRawData[i * 2] - 1000f) * modelScaleFactor / (15000f - 1000f) + bpCalIntercept; ;
                        // Linear map from raw 0 to 2048 onto -50 to 150: raw 1024 gives 1024 * 200
                        // / 2048 - 50 = 50.
                        var temperatureValue = bpLogRawData[1 + i * 2] * 200f / 2048f - 50f;
                        var timestampValue = timeStart + (i + 1) * BPLogInterval;

                        result.Add(new DataLogReading() { PressureReading = pressureValue, TemperatureReading = temperatureValue, TimeStamp = timestampValue });
                    }
                }

                return result;
            }
            catch (Exception e)
            {
                // Reports the exception together with this class's full name and the method name,
                // then returns null, which callers must tell apart from an empty list.
                HandleException.FoundException(e, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
                return null;
            }
        }

        /// <summary>
        /// Uses the same timestamp rules as GetDataLog but copies values from bmdLogRawData with no
        /// scaling, calibration or temperature. It needs at least bpLogDataLength entries there and
        /// returns null on any exception.
        /// </summary>
        public System.Collections.Generic.List<DataLogReading> GetBMDDataLog()
        {
            try
            {
                var result = new System.Collections.Generic.List<DataLogReading>();

                var lastLogTime = bpLogEndTime;
                var timeStart = bpLogStartTime;

                if (lastLogTime != 0)
                {
                    timeStart = bpLogEndTime - BPLogInterval * this.bpLogDataLength;
                }
                else
                {
                    if (bpLogRecordMode == BPDataLogRecordMode.FIFO && bpLogDataLength == bpLogDataLengthLimit)
                    {
                        System.DateTime unixEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0, 0);
                        double nowUnixSeconds = (DateTime.UtcNow - unixEpoch).TotalSeconds;
                        timeStart = nowUnixSeconds - BPLogInterval * this.bpLogDataLength;
                    }
                }

                for (int i = 0; i < bpLogDataLength; i++)
                {
                    var pressureValue = bmdLogRawData[i];
                    var timestampValue = timeStart + (i + 1) * BPLogInterval;

                    result.Add(new DataLogReading() { PressureReading = pressureValue, TimeStamp = timestampValue });
                }

                return result;
            }
            catch (Exception e)
            {
                HandleException.FoundException(e, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
                return null;
            }
        }

        /// <summary>
        /// Raised by the w5Resolution setter after its PropertyChanged.
        /// </summary>
        public event Globals.MyEventHandler w5ResolutionChanged;
        void w5Resolution_Changed()
        {
            if (w5ResolutionChanged != null)
                w5ResolutionChanged();
        }

        private int _rssi;
        /// <summary>
        /// Also notifies signalBars, which is derived from this value.
        /// </summary>
        public int rssi
        {
            get
            {
                return this._rssi;
            }
            set
            {
                if (this._rssi != value)
                {
                    this._rssi = value;
                    this.OnPropertyChanged("rssi");
                    this.OnPropertyChanged("signalBars");
                }
            }
        }
        /// <summary>
        /// Maps RSSI in dBm to 0 to 5 bars. Because rssi is an int, the fractional bounds act as
        /// whole numbers: -63 or above -63 gives 5 only when greater than -63, -69 gives 4, -70
        /// gives 3, -80 gives 2, and -84 gives 1. Every value at or below -91 falls through to 0,
        /// including the constructor's -100.
        /// </summary>
        public int signalBars
        {
            get
            {
                if (rssi > -63)
                {
                    return 5;
                }
                else if (rssi > -69.8 && rssi <= -63)
                {
                    return 4;
                }
                else if (rssi > -76.6 && rssi <= -69.8)
                {
                    return 3;
                }
                else if (rssi > -83.4 && rssi <= -76.6)
                {
                    return 2;
                }
                else if (rssi > -90.2 && rssi <= -83.4)
                {
                    return 1;
                }
                else if (rssi < -97)
                {
                    return 0;
                }
                return 0;
            }
        }
        public bool isFirst { get; set; }

        public bool isReconnected { get; set; }
        /// <summary>
        /// Starts true in the constructor.
        /// </summary>
        public bool isSignalLost { get; set; }
        private bool _isZeroed;
        public bool isZeroed
        {
            get
            {
                return this._isZeroed;
            }
            set
            {
                if ((this._isZeroed != value))
                {
                    this._isZeroed = value;
                    this.OnPropertyChanged("isZeroed");
                }
            }
        }
        private bool _isZeroed1;
        public bool isZeroed1
        {
            get
            {
                return this._isZeroed1;
            }
            set
            {
                if ((this._isZeroed1 != value))
                {
                    this._isZeroed1 = value;
                    this.OnPropertyChanged("isZeroed1");
                }
            }
        }

        public string dataString { get; set; }
        public int package { get; set; }
        public float readingRef { get; set; }
        private float _reading;
        /// <summary>
        /// Notifies only on an exact float change; the Firebase "reading" key writes here.
        /// </summary>
        public float reading
        {
            get
            {
                return this._reading;
            }
            set
            {
                if ((this._reading != value))
                {
                    this._reading = value;
                    this.OnPropertyChanged("reading");
                }
            }
        }
        public float lastReading { get; set; }
        public float maxVal { get; set; }
        public float minVal { get; set; }
        public float tirVal { get; set; }
        public float reading1 { get; set; }
        public string unit1 { get; set; }
        public float readingRef1 { get; set; }
        public float readingOriginal1 { get; set; }
        public float readingOriginal { get; set; }
        private string _unit;
        public string unit
        {
            get
            {
                return this._unit;
            }
            set
            {
                if (this._unit != value)
                {
                    this._unit = value;
                    this.OnPropertyChanged("unit");
                }
            }
        }
        public int pressed { get; set; }
        public int lastPressed { get; set; }
        public int refA { get; set; }
        public int refB { get; set; }
        public int recordingCount { get; set; }
        public List<decimal> recordingData { get; set; }

        public List<BLEService> services { get; set; }

        public bool isInfoChecked { get; set; }

        private Ixviro.Helpers.FFT _fft;
        /// <summary>
        /// Reference comparison, so assigning the same FFT instance again raises nothing.
        /// </summary>
        public Ixviro.Helpers.FFT fft
        {
            get
            {
                return this._fft;
            }
            set
            {
                if (this._fft != value)
                {
                    this._fft = value;
                    this.OnPropertyChanged("fft");
                }
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Assigns through the property setters, so change notifications fire, although no one can
        /// be listening yet. The address comes from Globals.GetDeviceId and the lists are allocated
        /// so that the log readers and callers start from empty collections. firmwareString and
        /// displayName are left null.
        /// </summary>
        public BLEDevice()
        {
            this.deviceName = "";
            this.deviceAddress = Globals.GetDeviceId();
            this.deviceModel = "";
            this.addressType = 0x00;
            this.connectionIndex = 0x00;
            this.deviceType = 0x00;
            this.deviceState = BLEManager.STATE_STANDBY;
            this.dataRate = 1;
            this.workingMode = 0;
            this.w2Command = 0;
            this.w3Resolution = 0;
            this.w5Resolution = 0;
            this.w5EncoderType = 1;
            this.digiPasAxis = 0;
            this.rssi = -100;
            this.isFirst = true;
            this.isReconnected = false;
            this.isSignalLost = true;
            this.isZeroed = false;
            this.dataString = "";
            this.package = 1;
            this.readingRef = 0;
            this.reading = 0;
            this.maxVal = 0;
            this.minVal = 0;
            this.tirVal = 0;
            this.unit = "";
            this.pressed = 0;
            this.lastPressed = 0;
            this.refA = 0;
            this.refB = 0;
            this.recordingCount = 0;
            this.lastReading = 1000000;
            this.isInfoChecked = false;
            this.recordingData = new List<decimal>();
            this.services = new List<BLEService>();
            // If Pressure differs from the current record type, the setter also moves
            // bpLogDataLengthLimit to 16384.
            this.bpLogRecordType = BPDataLogRecordType.Pressure;
            this.bpLogRecordMode = BPDataLogRecordMode.FillUntilFull;
            this.bpLogStatus = BPDataLogStatus.Idle;
            // -1 marks the time as unset: the display properties show "-" for it.
            this.bpLogStartTime = -1;
            this.bpLogEndTime = -1;
            this.bpLogRawData = new List<int>();
            this.bmdLogRawData = new List<float>();
            this.isStartingDataLog = false;
            this.serialNumberString = "10000";
            this.readingRef1 = 0;
            this.reading1 = 0;
            this.unit1 = "";
            this.fft = new Ixviro.Helpers.FFT();
            this.w10Unit = "";
            this.bmdLogUnit = "";
            this.soundMeterData = new List<byte>();
            this.w10SensorType = SensorTypeEnum.A4_20mA;
            this.readingOriginal = 0f;
            this.readingOriginal1 = 0f;
        }
        #endregion

        #region to String
        /// <summary>
        /// Returns the same text as completeName.
        /// </summary>
        public override string ToString()
        {
            return (deviceName == displayName ? deviceName : deviceName + " - " + displayName);
        }
        #endregion
    }
}
