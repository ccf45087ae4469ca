/*
 * Gauge models one measuring gauge on screen: it binds to a Bluetooth LE device, turns the
 * device's raw reading into a zero-corrected live value, tracks the running extremes and their
 * spread, and holds the layout of each of its on-screen controls. Readings enter through
 * AddReading, called from the BLEDevice setter, from SetInitials or from outside callers; it sets
 * LastReading, widens Max and Min and appends to CompleteGaugeDetails. A per-instance 500 ms timer
 * also samples LastReading into that same rolling list. Saved gauges come from a lazily cached
 * static list loaded from a SQL Server CE context, and Insert and Update drop that cache so the
 * next Get reloads. WriteBackup and WriteBackupDetail serialize snapshots of gauges and of single
 * readings to files through GaugeRecord.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Threading;
using Ixviro.Common;
using Ixviro.Common.MyExtensions;
using Ixviro.DataContext;
namespace Ixviro.Models
{
    using Newtonsoft.Json;
    using System.Threading.Tasks;
    using Windows_BLE;
    /// <summary>
    /// Changes are published through OnPropertyChanged from BindableBase so WPF bindings refresh.
    /// Many setters also raise the names of dependent properties, because computed values such as
    /// Tir, DisplayGaugeName and LimitColor cannot announce their own changes.
    /// </summary>
    public class Gauge : BindableBase
    {
        #region Properties
        #region Generated
        /// <summary>
        /// Number used to match backups: WriteBackup copies it into each BackupGauge, and
        /// WriteBackupDetail stamps a given value of the same kind onto each detail it writes.
        /// </summary>
        private int _TempGaugeId;
        /// <summary>
        /// [NotMapped] keeps a property out of the Entity Framework table, so it lives only in
        /// memory. Properties without it, such as BandColor, DeviceAddress and the limits, are
        /// stored by Insert and Update.
        /// </summary>
        [NotMapped]
        public int TempGaugeId
        {
            get => _TempGaugeId;
            set
            {
                if (_TempGaugeId != value)
                {
                    _TempGaugeId = value;
                    OnPropertyChanged();
                }
            }
        }
        private bool _IsCustomPanel;
        [NotMapped]
        public bool IsCustomPanel
        {
            get => _IsCustomPanel;
            set
            {
                if (_IsCustomPanel != value)
                {
                    _IsCustomPanel = value;
                    OnPropertyChanged();
                }
            }
        }
        public static int TempGeneratedId = 0;
        /// <summary>
        /// Chooses which channel of a dual-reading device SetInitials uses, pressure or
        /// temperature. It only matters while IsReadingModeVisible is true, and changing it does
        /// not re-run SetInitials by itself.
        /// </summary>
        private ReadingModeEnum _ReadingMode = ReadingModeEnum.Pressure;
        [NotMapped]
        public ReadingModeEnum ReadingMode
        {
            get => _ReadingMode;
            set
            {
                if (_ReadingMode != value)
                {
                    _ReadingMode = value;
                    OnPropertyChanged();
                }
            }
        }
        private PanelState _PanelState;
        [NotMapped]
        public PanelState PanelState
        {
            get => _PanelState;
            set
            {
                if (_PanelState != value)
                {
                    _PanelState = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Color code for the gauge's band; it is persisted. The constructor and the BLEDevice
        /// setter set it to the first palette entry unless a saved gauge with the same address has
        /// a non-blank color.
        /// </summary>
        private string _BandColor;
        public string BandColor
        {
            get => _BandColor;
            set
            {
                if (_BandColor != value)
                {
                    _BandColor = value;
                    OnPropertyChanged();
                }
            }
        }
        private bool _IsSettingsSelected;
        [NotMapped]
        public bool IsSettingsSelected
        {
            get => _IsSettingsSelected;
            set
            {
                if (_IsSettingsSelected != value)
                {
                    _IsSettingsSelected = value;
                    OnPropertyChanged();
                }
            }
        }
        private bool _IsSelected;
        [NotMapped]
        public bool IsSelected
        {
            get => _IsSelected;
            set
            {
                if (_IsSelected != value)
                {
                    _IsSelected = value;
                    OnPropertyChanged();
                }
            }
        }
        [NotMapped]
        private bool _IsRealPlotSelected;
        [NotMapped]
        public bool IsRealPlotSelected
        {
            get => _IsRealPlotSelected;
            set
            {
                if (_IsRealPlotSelected != value)
                {
                    _IsRealPlotSelected = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Persisted device address; the BLEDevice setter copies it from the device and uses it as
        /// the key to find a saved gauge in Get().
        /// </summary>
        private string _DeviceAddress;
        public string DeviceAddress
        {
            get => _DeviceAddress;
            set
            {
                if (_DeviceAddress != value)
                {
                    _DeviceAddress = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Derived from BLEDevice and has no backing field, so the BLEDevice setter raises its
        /// change notice.
        /// </summary>
        public bool IsDeviceSelected
        {
            get
            {
                return (BLEDevice != null);
            }
        }
        private BLEDevice _BLEDevice;
        [NotMapped]
        public BLEDevice BLEDevice
        {
            get => _BLEDevice;
            // Takes effect only when a different device object (or null) is assigned; reassigning
            // the same object does nothing.
            set
            {
                if (_BLEDevice != value)
                {
                    _BLEDevice = value;
                    // These notices and the BleDeviceChanged event go out before DeviceAddress,
                    // GaugeName and BandColor are updated below, so handlers see the new device
                    // next to the previous name, address and color.
                    OnPropertyChanged(nameof(BLEDevice));
                    OnPropertyChanged(nameof(IsDeviceSelected));
                    OnPropertyChanged(nameof(IsReadingModeVisible));
                    OnPropertyChanged(nameof(BandColor));
                    BleDevice_Changed(this);
                    // Assigning null only raises the notices above; name, address, color, readings
                    // and extremes keep their last values.
                    if (BLEDevice != null)
                    {
                        DeviceAddress = BLEDevice.deviceAddress;
                        // A name already set is kept here, but a saved gauge's non-blank name
                        // below still overrides it.
                        if (string.IsNullOrWhiteSpace(GaugeName))
                            GaugeName = BLEDevice.deviceName;
                        DeviceName = BLEDevice.deviceName;
                        // Looks for a saved gauge with the same address in the cached list from
                        // Get, which loads from the database on first use. FirstOrDefault takes
                        // the first match, or null when there is none.
                        Gauge gauge = Get().Where(x => x.DeviceAddress == DeviceAddress).FirstOrDefault();
                        if (gauge != null)
                        {
                            if (!string.IsNullOrWhiteSpace(gauge.GaugeName))
                                GaugeName = gauge.GaugeName;
                            // A saved gauge with a blank color falls back to the first palette
                            // color, just as an unknown device does.
                            if (!string.IsNullOrWhiteSpace(gauge.BandColor))
                                BandColor = gauge.BandColor;
                            else
                                BandColor = GaugeColorPalette.Get().FirstOrDefault().Code;
                        }
                        else
                        {
                            BandColor = GaugeColorPalette.Get().FirstOrDefault().Code;
                        }
                        // Seeds the live value from the device's primary reading, then resets both
                        // extremes to it so that Max, Min and Tir start from this device; Tir
                        // becomes 0. SetInitials then adds a second reading from the channel
                        // chosen by ReadingMode or DigiPasAxis and sets Unit and ReadingType, and
                        // that reading can move Max or Min away from the seed.
                        AddReading(BLEDevice.reading, DateTime.Now, false);
                        Max = LastReading;
                        Min = LastReading;
                        SetInitials(false);
                    }
                }
            }
        }
        /// <summary>
        /// True when the device's model string contains BP2 or BPLR; SetInitials then picks its
        /// channel from ReadingMode. It is false with no device.
        /// </summary>
        public bool IsReadingModeVisible
        {
            get
            {
                if (BLEDevice == null) return false;
                return BLEDevice.deviceModel.Contains("BP2") || BLEDevice.deviceModel.Contains("BPLR");
            }
        }
        /// <summary>
        /// True when the model string contains DWL1500XY; SetInitials then picks its channel from
        /// DigiPasAxis.
        /// </summary>
        public bool IsAxisVisible
        {
            get
            {
                if (BLEDevice == null) return false;
                return BLEDevice.deviceModel.Contains("DWL1500XY");
            }
        }
        /// <summary>
        /// Selects the channel for axis devices: 0 means the first reading and unit, 1 means the
        /// second. Any other value matches no case in SetInitials' switch, so the primary reading
        /// is used with an empty ReadingType.
        /// </summary>
        private int _DigiPasAxis;
        [NotMapped]
        public int DigiPasAxis
        {

            get => _DigiPasAxis;
            set
            {
                if (_DigiPasAxis != value)
                {
                    _DigiPasAxis = value;
                    OnPropertyChanged(nameof(DigiPasAxis));
                }
            }
        }
        public event Globals.GaugeChangedEventHandler BleDeviceChanged;
        /// <summary>
        /// Raised from the BLEDevice setter each time the device changes, with this gauge as the
        /// argument.
        /// </summary>
        private void BleDevice_Changed(Gauge p_Gauge)
        {
            if (BleDeviceChanged != null)
            {
                BleDeviceChanged(p_Gauge);
            }
        }
        private int _Id;
        public int Id
        {
            get => _Id;
            set
            {
                if (_Id != value)
                {
                    _Id = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Upper bound of the tolerance band that AddReading checks while IsLimitEnabled is true.
        /// Each change also raises UpperLimitChanged, which carries no arguments.
        /// </summary>
        private float _UpperLimit;
        public float UpperLimit
        {
            get => _UpperLimit;
            set
            {
                if (_UpperLimit != value)
                {
                    _UpperLimit = value;
                    OnPropertyChanged();
                    UpperLimit_Changed();
                }
            }
        }
        public event Globals.MyEventHandler UpperLimitChanged;

        private void UpperLimit_Changed()
        {
            if (UpperLimitChanged != null)
            {
                UpperLimitChanged();
            }
        }
        /// <summary>
        /// Lower bound of the same tolerance band; a change raises LowerLimitChanged.
        /// </summary>
        private float _LowerLimit;
        public float LowerLimit
        {
            get => _LowerLimit;
            set
            {
                if (_LowerLimit != value)
                {
                    _LowerLimit = value;
                    OnPropertyChanged();
                    LowerLimit_Changed();
                }
            }
        }
        public event Globals.MyEventHandler LowerLimitChanged;

        private void LowerLimit_Changed()
        {
            if (LowerLimitChanged != null)
            {
                LowerLimitChanged();
            }
        }
        /// <summary>
        /// Turns the out-of-tolerance check in AddReading on or off. The check only beeps when the
        /// application setting for the out-of-tolerance alarm is also on.
        /// </summary>
        private bool _IsLimitEnabled;
        public bool IsLimitEnabled
        {
            get => _IsLimitEnabled;
            set
            {
                if (_IsLimitEnabled != value)
                {
                    _IsLimitEnabled = value;
                    OnPropertyChanged();
                    IsLimitEnabled_Changed();
                }
            }
        }
        public event Globals.MyEventHandler IsLimitEnabledChanged;
        private void IsLimitEnabled_Changed()
        {
            if (IsLimitEnabledChanged != null)
            {
                IsLimitEnabledChanged();
            }
        }
        /// <summary>
        /// Persisted size of the gauge panel; the constructor sets both dimensions from the Globals
        /// defaults.
        /// </summary>
        private double _GaugeWidth;
        public double GaugeWidth
        {
            get => _GaugeWidth;
            set
            {
                if (_GaugeWidth != value)
                {
                    _GaugeWidth = value;
                    OnPropertyChanged();
                }
            }
        }
        private double _GaugeHeight;
        public double GaugeHeight
        {
            get => _GaugeHeight;
            set
            {
                if (_GaugeHeight != value)
                {
                    _GaugeHeight = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Persisted placement of the panel, together with TopPosition and ZIndex.
        /// </summary>
        private double _LeftPosition;
        public double LeftPosition
        {
            get => _LeftPosition;
            set
            {
                if (_LeftPosition != value)
                {
                    _LeftPosition = value;
                    OnPropertyChanged();
                }
            }
        }
        private double _TopPosition;
        public double TopPosition
        {
            get => _TopPosition;
            set
            {
                if (_TopPosition != value)
                {
                    _TopPosition = value;
                    OnPropertyChanged();
                }
            }
        }
        private int _ZIndex;
        public int ZIndex
        {
            get => _ZIndex;
            set
            {
                if (_ZIndex != value)
                {
                    _ZIndex = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Each ControlState holds the size and placement of one element on the gauge face. The
        /// constructor creates most of them and lays them out in columns.
        /// </summary>
        private ControlState _SettingsControlState;
        [NotMapped]
        public ControlState SettingsControlState
        {
            get => _SettingsControlState;
            set
            {
                if (_SettingsControlState != value)
                {
                    _SettingsControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _CustomGaugeControlState;
        [NotMapped]
        public ControlState CustomGaugeControlState
        {
            get => _CustomGaugeControlState;
            set
            {
                if (_CustomGaugeControlState != value)
                {
                    _CustomGaugeControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _ZeroControlState;
        [NotMapped]
        public ControlState ZeroControlState
        {
            get => _ZeroControlState;
            set
            {
                if (_ZeroControlState != value)
                {
                    _ZeroControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _CloseControlState;
        [NotMapped]
        public ControlState CloseControlState
        {
            get => _CloseControlState;
            set
            {
                if (_CloseControlState != value)
                {
                    _CloseControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _BatteryControlState;
        [NotMapped]
        public ControlState BatteryControlState
        {
            get => _BatteryControlState;
            set
            {
                if (_BatteryControlState != value)
                {
                    _BatteryControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _ReadingControlState;
        [NotMapped]
        public ControlState ReadingControlState
        {
            get => _ReadingControlState;
            set
            {
                if (_ReadingControlState != value)
                {
                    _ReadingControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _UnitControlState;
        [NotMapped]
        public ControlState UnitControlState
        {
            get => _UnitControlState;
            set
            {
                if (_UnitControlState != value)
                {
                    _UnitControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _GraphControlState;
        [NotMapped]
        public ControlState GraphControlState
        {
            get => _GraphControlState;
            set
            {
                if (_GraphControlState != value)
                {
                    _GraphControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _MinControlState;
        [NotMapped]
        public ControlState MinControlState
        {
            get => _MinControlState;
            set
            {
                if (_MinControlState != value)
                {
                    _MinControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _MaxControlState;
        [NotMapped]
        public ControlState MaxControlState
        {
            get => _MaxControlState;
            set
            {
                if (_MaxControlState != value)
                {
                    _MaxControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _TirControlState;
        [NotMapped]
        public ControlState TirControlState
        {
            get => _TirControlState;
            set
            {
                if (_TirControlState != value)
                {
                    _TirControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _ClearControlState;
        [NotMapped]
        public ControlState ClearControlState
        {
            get => _ClearControlState;
            set
            {
                if (_ClearControlState != value)
                {
                    _ClearControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _DisplayNameControlState;
        [NotMapped]
        public ControlState DisplayNameControlState
        {
            get => _DisplayNameControlState;
            set
            {
                if (_DisplayNameControlState != value)
                {
                    _DisplayNameControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _SignalControlState;
        [NotMapped]
        public ControlState SignalControlState
        {
            get => _SignalControlState;
            set
            {
                if (_SignalControlState != value)
                {
                    _SignalControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        private ControlState _PeakHoldControlState;
        [NotMapped]
        public ControlState PeakHoldControlState
        {
            get => _PeakHoldControlState;
            set
            {
                if (_PeakHoldControlState != value)
                {
                    _PeakHoldControlState = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// A change also refreshes DisplayGaugeName, which is built from this value.
        /// </summary>
        private string _GaugeName;
        public string GaugeName
        {
            get => _GaugeName;
            set
            {
                if (_GaugeName != value)
                {
                    _GaugeName = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(DisplayGaugeName));
                }
            }
        }
        /// <summary>
        /// Channel suffix set by SetInitials, such as -P, -T, -X or -Y, or empty for single-channel
        /// devices.
        /// </summary>
        private string _ReadingType;
        [NotMapped]
        public string ReadingType
        {
            get => _ReadingType;
            set
            {
                if (_ReadingType != value)
                {
                    _ReadingType = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(DisplayGaugeName));
                }
            }
        }
        /// <summary>
        /// Joins the name and the channel suffix: GaugeName "Pump" with ReadingType "-T" gives
        /// "Pump-T". A null name yields just the suffix, since C# concatenation treats null as
        /// empty.
        /// </summary>
        public string DisplayGaugeName
        {
            get => GaugeName + ReadingType;
        }
        private string _DeviceName;
        public string DeviceName
        {
            get => _DeviceName;
            set
            {
                if (_DeviceName != value)
                {
                    _DeviceName = value;
                    OnPropertyChanged();
                }
            }
        }
        private int _SignalStrength;
        public int SignalStrength
        {
            get => _SignalStrength;
            set
            {
                if (_SignalStrength != value)
                {
                    _SignalStrength = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Starts at 60 until something assigns a real level.
        /// </summary>
        private int _BatteryLevel = 60;
        public int BatteryLevel
        {
            get => _BatteryLevel;
            set
            {
                if (_BatteryLevel != value)
                {
                    _BatteryLevel = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Holds the signed running maximum. AddReading compares new readings against this field
        /// rather than the getter, so IsAbsoluteReading changes only how the value is shown.
        /// </summary>
        private float _Max;
        public float Max
        {
            get
            {
                // In absolute mode a stored maximum of -3.5 reads as 3.5.
                if (IsAbsoluteReading)
                {
                    return Math.Abs(_Max);
                }
                else
                {
                    return _Max;

                }
            }
            set
            {
                if (_Max != value)
                {
                    _Max = value;
                    OnPropertyChanged();
                    // Tir depends on Max, so it is refreshed with it.
                    OnPropertyChanged(nameof(Tir));
                }
            }
        }
        /// <summary>
        /// Signed running minimum, updated by AddReading in the same way as _Max.
        /// </summary>
        private float _Min;
        public float Min
        {
            get
            {
                if (IsAbsoluteReading)
                {
                    return Math.Abs(_Min);
                }
                else
                {
                    return _Min;
                }
            }
            set
            {
                if (_Min != value)
                {
                    _Min = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(Tir));
                }
            }
        }
        /// <summary>
        /// Spread between the shown extremes. With _Max -2 and _Min -8, normal mode gives -2 - (-8)
        /// = 6, and absolute mode first turns them into 2 and 8, giving |2 - 8| = 6. With _Max 3
        /// and _Min -5, normal mode gives 8 but absolute mode gives |3 - 5| = 2.
        /// </summary>
        public float Tir
        {
            get
            {
                if (IsAbsoluteReading)
                {
                    return Math.Abs(Max - Min);
                }
                return Max - Min;
            }
        }
        /// <summary>
        /// AddReading never changes RecordedMax or RecordedMin, and absolute mode does not affect
        /// them; RecordedTir is their plain difference.
        /// </summary>
        private float _RecordedMax;
        public float RecordedMax
        {
            get => _RecordedMax;
            set
            {
                if (_RecordedMax != value)
                {
                    _RecordedMax = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(RecordedTir));
                }
            }
        }
        private float _RecordedMin;
        public float RecordedMin
        {
            get => _RecordedMin;
            set
            {
                if (_RecordedMin != value)
                {
                    _RecordedMin = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(RecordedTir));
                }
            }
        }
        public float RecordedTir
        {
            get => (RecordedMax - RecordedMin);
        }
        /// <summary>
        /// Offset subtracted from every reading in AddReading: a raw 5.2 with ZeroErrorValue 0.2 is
        /// stored as 5.0. Changing it does not rewrite LastReading, the extremes or stored details;
        /// it applies from the next reading on.
        /// </summary>
        private float _ZeroErrorValue;
        public float ZeroErrorValue
        {
            get => _ZeroErrorValue;
            set
            {
                if (_ZeroErrorValue != value)
                {
                    _ZeroErrorValue = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Flag copied into backups; this class does not read it otherwise.
        /// </summary>
        private bool _IsZeroed;
        public bool IsZeroed
        {
            get => _IsZeroed;
            set
            {
                if (_IsZeroed != value)
                {
                    _IsZeroed = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Latest zero-corrected reading. A change also refreshes DisplayReading and LimitColor,
        /// which are derived from it; assigning the same value again raises nothing.
        /// </summary>
        private float _LastReading;
        public float LastReading
        {
            get => _LastReading;
            set
            {
                if (_LastReading != value)
                {
                    _LastReading = value;
                    OnPropertyChanged();
                    RaiseDisplayReadingChanged();
                    OnPropertyChanged(nameof(LimitColor));
                }
            }
        }

        private bool _IsAbsoluteReading;

        /// <summary>
        /// Toggling this changes the values that the Min, Max, Tir and DisplayReading getters
        /// return, so all of them are re-announced.
        /// </summary>
        public bool IsAbsoluteReading
        {
            get
            {
                return _IsAbsoluteReading;
            }
            set
            {
                if (_IsAbsoluteReading != value)
                {
                    _IsAbsoluteReading = value;
                    OnPropertyChanged(nameof(IsAbsoluteReading));
                    RaiseDisplayReadingChanged();
                    OnPropertyChanged(nameof(Min));
                    OnPropertyChanged(nameof(Max));
                    OnPropertyChanged(nameof(Tir));
                }
            }
        }
        /// <summary>
        /// The value shown on the gauge face, chosen by PeakHoldMode.
        /// </summary>
        public float DisplayReading
        {
            get
            {
                var l_Reading = LastReading;
                // PeakHoldMode.Real, and any value not listed, falls through and keeps
                // LastReading.
                switch (PeakHoldMode)
                {
                    case PeakHoldMode.Max:
                        l_Reading = Max;
                        break;
                    case PeakHoldMode.Min:
                        l_Reading = Min;
                        break;
                    case PeakHoldMode.TIR:
                        l_Reading = Tir;
                        break;
                }

                // The Max, Min and Tir getters already apply Math.Abs in absolute mode, so this
                // step changes only the LastReading case.
                if (IsAbsoluteReading)
                {
                    l_Reading = Math.Abs(l_Reading);
                }
                return l_Reading;
            }
            set
            {

            }
        }
        /// <summary>
        /// Lets callers force a color refresh when something other than LastReading that feeds
        /// Globals.ThresholdColor has changed; changes to LastReading already raise this notice.
        /// </summary>
        public void RaiseLimitColorChanged()
        {
            OnPropertyChanged(nameof(LimitColor));
        }
        /// <summary>
        /// Computed on every read from Globals.ThresholdColor with the current DisplayReading.
        /// JsonIgnore keeps the brush out of Newtonsoft serialization.
        /// </summary>
        [JsonIgnore()]
        public SolidColorBrush LimitColor
        {
            get => Globals.ThresholdColor(this, DisplayReading);
        }
        /// <summary>
        /// Selects live, Max, Min or TIR display; a change refreshes DisplayReading and
        /// IsPeakHoldModeSet.
        /// </summary>
        private PeakHoldMode _PeakHoldMode;
        public PeakHoldMode PeakHoldMode
        {
            get => _PeakHoldMode;
            set
            {
                if (_PeakHoldMode != value)
                {
                    _PeakHoldMode = value;
                    OnPropertyChanged();
                    RaiseDisplayReadingChanged();
                    OnPropertyChanged(nameof(IsPeakHoldModeSet));
                }
            }
        }
        public void RaiseDisplayReadingChanged()
        {
            OnPropertyChanged(nameof(DisplayReading));
        }
        /// <summary>
        /// False only in Real mode, when the live reading is shown.
        /// </summary>
        public bool IsPeakHoldModeSet
        {
            get => PeakHoldMode != PeakHoldMode.Real;
        }
        /// <summary>
        /// Rolling in-memory history fed by AddReading and by the real-time timer. JsonIgnore and
        /// NotMapped keep it out of JSON and out of the database.
        /// </summary>
        private ObservableCollection<GaugeDetail> _CompleteGaugeDetails;
        [JsonIgnore()]
        [NotMapped]
        public ObservableCollection<GaugeDetail> CompleteGaugeDetails
        {
            get => _CompleteGaugeDetails;
            set
            {
                if (_CompleteGaugeDetails != value)
                {
                    _CompleteGaugeDetails = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Lock object registered with WPF for GaugeDetails in the constructor. Code that changes
        /// GaugeDetails off the UI thread must hold it so that bound views read the collection
        /// consistently.
        /// </summary>
        public object _stocksLock = new object();
        /// <summary>
        /// Replacing the collection resets GaugeDetailsCount to 0, and with it the running counter
        /// used by AddRowCount.
        /// </summary>
        private ObservableCollectionExtension<GaugeDetail> _GaugeDetails;
        public ObservableCollectionExtension<GaugeDetail> GaugeDetails
        {
            get => _GaugeDetails;
            set
            {
                if (_GaugeDetails != value)
                {
                    _GaugeDetails = value;
                    OnPropertyChanged();
                    GaugeDetailsCount = 0;
                }
            }
        }
        private int _GaugeDetailsCount;
        /// <summary>
        /// The setter raises no PropertyChanged; the shared Timer announces this property every 500
        /// ms. Setting it to 0 also resets the counter behind AddRowCount, and any change stamps
        /// the static LastGaugeDetailCountTime, which all gauges share.
        /// </summary>
        public int GaugeDetailsCount
        {
            get => _GaugeDetailsCount;
            set
            {
                if (_GaugeDetailsCount != value)
                {
                    _GaugeDetailsCount = value;
                    if (GaugeDetailsCount == 0)
                    {
                        TempGaugeDetailsCount = 0;
                    }
                    LastGaugeDetailCountTime = DateTime.Now;
                }
            }
        }
        /// <summary>
        /// Running row counter: AddRowCount increments it and copies it into GaugeDetailsCount.
        /// </summary>
        int TempGaugeDetailsCount = 0;
        public int CurrentGaugeDetailID = 0;
        /// <summary>
        /// One DispatcherTimer shared by every gauge. Each constructor sets its 500 ms interval,
        /// adds that instance's Timer_Elapsed to Tick and starts it, so every constructed gauge
        /// gets a count notice on each tick.
        /// </summary>
        private static DispatcherTimer Timer = new DispatcherTimer(DispatcherPriority.Normal);
        public static DateTime LastGaugeDetailCountTime = DateTime.Now;
        /// <summary>
        /// Bindings therefore see at most one GaugeDetailsCount notice per tick, however often
        /// AddRowCount runs in between.
        /// </summary>
        private void Timer_Elapsed(object sender, EventArgs e)
        {
            OnPropertyChanged(nameof(GaugeDetailsCount));
        }
        private GaugeMode _GaugeMode;
        public GaugeMode GaugeMode
        {
            get => _GaugeMode;
            set
            {
                if (_GaugeMode != value)
                {
                    _GaugeMode = value;
                    OnPropertyChanged();
                }
            }
        }
        private float _UpperRange;
        /// <summary>
        /// The old value is captured before it is overwritten, so UpperRangeChanged handlers
        /// receive it as the argument and can read the new one from the property.
        /// </summary>
        public float UpperRange
        {
            get => _UpperRange;
            set
            {
                if (_UpperRange != value)
                {
                    var l_PreviousValue = _UpperRange;
                    _UpperRange = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(Min));
                    OnPropertyChanged(nameof(Max));
                    UpperRange_Changed(l_PreviousValue);
                }
            }
        }
        private string _Unit;
        public string Unit
        {
            get => _Unit;
            set
            {
                if (_Unit != value)
                {
                    _Unit = value;
                    OnPropertyChanged();
                }
            }
        }
        public event Globals.FloatEventHandler UpperRangeChanged;
        private void UpperRange_Changed(float p_PreviousValue)
        {
            if (UpperRangeChanged != null)
            {
                UpperRangeChanged(p_PreviousValue);

            }
        }
        private float _LowerRange;
        /// <summary>
        /// Same pattern as UpperRange: LowerRangeChanged handlers receive the value from before the
        /// change.
        /// </summary>
        public float LowerRange
        {
            get => _LowerRange;
            set
            {
                if (_LowerRange != value)
                {
                    var l_PreviousValue = _LowerRange;
                    _LowerRange = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(Min));
                    OnPropertyChanged(nameof(Max));
                    LowerRange_Changed(l_PreviousValue);
                }
            }
        }
        public event Globals.FloatEventHandler LowerRangeChanged;
        private void LowerRange_Changed(float p_PreviousValue)
        {
            if (LowerRangeChanged != null)
            {
                LowerRangeChanged(p_PreviousValue);
            }
        }
        /// <summary>
        /// In-memory flag that WriteBackup copies into each BackupGauge.
        /// </summary>
        private bool _IsSaved;
        [NotMapped]
        public bool IsSaved
        {
            get => _IsSaved;
            set
            {
                if (_IsSaved != value)
                {
                    _IsSaved = value;
                    OnPropertyChanged();
                }
            }
        }
        /// <summary>
        /// Set by SetInitials to Zero when the primary channel is used and to One for the second
        /// channel.
        /// </summary>
        private ReadingIndexEnum _ReadingIndex;
        [NotMapped]
        public ReadingIndexEnum ReadingIndex
        {
            get => _ReadingIndex;
            set
            {
                if (_ReadingIndex != value)
                {
                    _ReadingIndex = value;
                    OnPropertyChanged();
                }
            }
        }
        #endregion
        #region Not Generated
        /// <summary>
        /// Guards CompleteGaugeDetails while the real-time timer adds samples and AddReading
        /// flushes buffer.
        /// </summary>
        readonly object sync = new object();
        /// <summary>
        /// Details waiting here are appended to CompleteGaugeDetails on the next AddReading, and
        /// then the list is cleared.
        /// </summary>
        readonly List<GaugeDetail> buffer = new List<GaugeDetail>();
        DateTime LastCompleteGaugeDetailInsert = DateTime.Now;
        DateTime LastWriteTime = DateTime.Now;
        #endregion

        #endregion
        #region Constructor
        /// <summary>
        /// Both collections are created before any setter or timer runs, so the tick handlers and
        /// AddReading always find lists to add to.
        /// </summary>
        public Gauge()
        {
            CompleteGaugeDetails = new ObservableCollection<GaugeDetail>();
            GaugeDetails = new ObservableCollectionExtension<GaugeDetail>();
            // Lets WPF bind to GaugeDetails even when it changes on another thread, as long as
            // writers lock _stocksLock.
            BindingOperations.EnableCollectionSynchronization(GaugeDetails, _stocksLock);
            GaugeMode = GaugeMode.Digital;
            PanelState = new PanelState();
            // Default scale of -10 to 10 with both limits at 0. These go through the setters, so
            // the change events fire, but no handler can be attached yet inside the constructor.
            LowerRange = -10;
            UpperRange = 10;
            UpperLimit = 0;
            LowerLimit = 0;
            // The order in which states are added to this list fixes their position in the layout
            // loop below.
            var l_ControlStates = new List<ControlState>();
            SettingsControlState = new ControlState()
            {
                MinWidth = 40,
                Width = 65,
            };
            l_ControlStates.Add(SettingsControlState);
            BatteryControlState = new ControlState()
            {
                MinWidth = 40,
                Width = 65,
                AspectRatio = AspectRatio.TwoByOne
            };
            l_ControlStates.Add(BatteryControlState);
            ZeroControlState = new ControlState()
            {
                MinWidth = 40,
                Width = 65,
            };
            l_ControlStates.Add(ZeroControlState);
            SignalControlState = new ControlState()
            {
                MinWidth = 40,
                Width = 65,
                AspectRatio = AspectRatio.TwoByOne
            };
            l_ControlStates.Add(SignalControlState);
            ReadingControlState = new ControlState
            {
                Width = 110,
                AspectRatio = AspectRatio.ThreeByOne
            };
            l_ControlStates.Add(ReadingControlState);
            DisplayNameControlState = new ControlState()
            {
                Width = 110,
                AspectRatio = AspectRatio.ThreeByOne
            };
            l_ControlStates.Add(DisplayNameControlState);
            PeakHoldControlState = new ControlState()
            {
                Width = 110,
                AspectRatio = AspectRatio.ThreeByOne
            };
            l_ControlStates.Add(PeakHoldControlState);
            MinControlState = new ControlState()
            {
                Width = 110,
                AspectRatio = AspectRatio.ThreeByOne,
            };
            l_ControlStates.Add(MinControlState);
            MaxControlState = new ControlState()
            {
                Width = 110,
                AspectRatio = AspectRatio.ThreeByOne,
            };
            l_ControlStates.Add(MaxControlState);
            TirControlState = new ControlState()
            {
                Width = 110,
                AspectRatio = AspectRatio.ThreeByOne,
            };
            l_ControlStates.Add(TirControlState);
            ClearControlState = new ControlState()
            {
                Width = 110,
                AspectRatio = AspectRatio.ThreeByOne,
            };
            l_ControlStates.Add(ClearControlState);
            UnitControlState = new ControlState
            {
                Width = 75,
                MinWidth = 50,
                AspectRatio = AspectRatio.TwoByOne
            };
            l_ControlStates.Add(UnitControlState);
            CustomGaugeControlState = new ControlState()
            {
                Width = 110,
                AspectRatio = AspectRatio.TwoByOne
            };
            l_ControlStates.Add(CustomGaugeControlState);
            GraphControlState = new ControlState()
            {
                Width = 110,
                AspectRatio = AspectRatio.TwoByOne
            };
            l_ControlStates.Add(GraphControlState);
            // Places controls top to bottom in steps of 70 and starts a new column once the top
            // passes 250, so each column holds four: tops 0, 70, 140 and 210. The 14 states land
            // at lefts 0, 80, 195 and 310.
            var l_Top = 0;
            var l_Left = 0;
            var l_FirstFilled = true;
            foreach (var l_ControlState in l_ControlStates)
            {
                l_ControlState.Top = l_Top;
                l_ControlState.Left = l_Left;
                l_Top += 70;
                // The first column holds the 65-wide controls and moves right by 80; later columns
                // hold 110-wide controls and move right by 115.
                if (l_Top > 250)
                {
                    if (l_FirstFilled)
                    {
                        l_Left += 80;
                        l_FirstFilled = false;
                    }
                    else
                    {
                        l_Left += 115;
                    }
                    l_Top = 0;
                }
            }
            GaugeWidth = Globals.DefaultGaugeWidth;
            GaugeHeight = Globals.DefaultGaugeHeight;
            // Per-instance timer that samples LastReading into CompleteGaugeDetails twice a
            // second; it ticks on the dispatcher of the thread that built the gauge.
            realTimeGraphTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            realTimeGraphTimer.Tick += realTimeGraph_Elapsed;
            realTimeGraphTimer.Start();
            // Default band color; the BLEDevice setter may replace it with a saved gauge's color.
            BandColor = GaugeColorPalette.Get().FirstOrDefault().Code;
            Timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            Timer.Tick += Timer_Elapsed;
            Timer.Start();
        }
        #endregion
        #region DB Methods
        /// <summary>
        /// Cache shared by all callers of Get; null means the next Get reloads from the database.
        /// </summary>
        private static ObservableCollection<Gauge> Gauges = null;
        /// <summary>
        /// Loads every stored gauge once and then returns the same collection instance until Insert
        /// or Update clears the cache. The context is disposed after ToList, so the returned gauges
        /// are no longer tracked by it.
        /// </summary>
        public static ObservableCollection<Gauge> Get()
        {
            if (Gauges == null)
            {
                using (SqlServerCeContext l_SqlServerCeContext = new SqlServerCeContext())
                {
                    Gauges = l_SqlServerCeContext.Gauges.ToList().ToObservableCollection();
                    return Gauges;
                }
            }
            else
            {
                return Gauges;
            }
        }
        /// <summary>
        /// Adds this gauge as a new row and saves; the generated Id is assigned by Entity Framework
        /// during SaveChanges.
        /// </summary>
        public void Insert()
        {
            using (SqlServerCeContext l_SqlServerCeContext = new SqlServerCeContext())
            {
                // Emptying GaugeDetails first means Add(this) carries no detail rows into the
                // insert.
                GaugeDetails.Clear();
                l_SqlServerCeContext.Gauges.Add(this);
                l_SqlServerCeContext.SaveChanges();
            }
            // Drops the cache so the next Get includes the new row.
            Gauges = null;
        }
        /// <summary>
        /// Copies this gauge's mapped values onto the stored row with the same Id. If no row has
        /// that Id, nothing is saved, but the cache is still cleared.
        /// </summary>
        public void Update()
        {
            using (SqlServerCeContext l_SqlServerCeContext = new SqlServerCeContext())
            {
                var Gauge = l_SqlServerCeContext.Gauges.Find(Id);
                if (Gauge != null)
                {
                    l_SqlServerCeContext.Entry(Gauge).CurrentValues.SetValues(this);
                    l_SqlServerCeContext.SaveChanges();
                }
            }
            Gauges = null;
        }
        #endregion
        #region Instance Methods
        #region Generated
        /// <summary>
        /// Returns GaugeName, which may be null before a device or name is assigned.
        /// </summary>
        public override string ToString()
        {
            return GaugeName;
        }
        #endregion
        #region Not Generated
        DispatcherTimer realTimeGraphTimer = new DispatcherTimer(DispatcherPriority.Normal);
        /// <summary>
        /// Reads BLEDevice directly, so it requires a device to be set. The BLEDevice setter calls
        /// it with false after seeding the extremes.
        /// </summary>
        public void SetInitials(bool IsRecording)
        {
            var l_Reading = BLEDevice.reading;
            var l_ReadingType = "";
            Unit = BLEDevice.unit;
            // Dual-reading devices pick pressure or temperature here, and each choice sets the
            // reading, unit, name suffix and ReadingIndex together.
            if (IsReadingModeVisible)
            {
                switch (ReadingMode)
                {
                    case ReadingModeEnum.Pressure:
                        l_Reading = BLEDevice.reading;
                        Unit = BLEDevice.unit;
                        l_ReadingType = "-P";
                        ReadingIndex = ReadingIndexEnum.Zero;
                        break;
                    case ReadingModeEnum.Temperature:
                        l_Reading = BLEDevice.reading1;
                        Unit = BLEDevice.unit1;
                        l_ReadingType = "-T";
                        ReadingIndex = ReadingIndexEnum.One;
                        break;
                }
            }

            // Axis devices are checked after reading-mode devices, so if a model matched both, the
            // axis choice would overwrite the values set above.
            if (IsAxisVisible)
            {
                switch (DigiPasAxis)
                {
                    case 0:
                        l_Reading = BLEDevice.reading;
                        Unit = BLEDevice.unit;
                        l_ReadingType = "-X";
                        ReadingIndex = ReadingIndexEnum.Zero;
                        break;
                    case 1:
                        l_Reading = BLEDevice.reading1;
                        Unit = BLEDevice.unit1;
                        l_ReadingType = "-Y";
                        ReadingIndex = ReadingIndexEnum.One;
                        break;
                }
            }
            // Single-channel devices get an empty suffix, so DisplayGaugeName equals GaugeName.
            if (IsReadingModeVisible || IsAxisVisible)
            {
                ReadingType = l_ReadingType;
            }
            else
            {
                ReadingType = "";
            }
            AddReading(l_Reading, DateTime.Now, IsRecording);
        }
        /// <summary>
        /// Records LastReading on every tick even when no new reading has arrived, so the history
        /// keeps moving in time. Trimming from the front keeps only the newest 200 samples: at 201
        /// items, one RemoveAt(0) runs.
        /// </summary>
        private void realTimeGraph_Elapsed(object sender, EventArgs e)
        {
            lock (sync)
            {
                var l_GaugeDetail = new GaugeDetail
                {
                    Reading = LastReading,
                    CreationTime = DateTime.Now,
                    Gauge = this
                };
                CompleteGaugeDetails.Add(l_GaugeDetail);
                while (CompleteGaugeDetails.Count > 200)
                {
                    CompleteGaugeDetails.RemoveAt(0);
                }
            }
        }
        /// <summary>
        /// Stores one reading: applies the zero offset, publishes it as LastReading, checks the
        /// tolerance band, appends to the history and then widens the extremes.
        /// </summary>
        public void AddReading(float p_Reading, DateTime p_CreationTime, bool p_IsRecorded)
        {
            // The zero offset is applied here, so LastReading, Max, Min and the history all hold
            // corrected values.
            var l_GaugeDetail = new GaugeDetail
            {
                Reading = p_Reading - ZeroErrorValue,
                CreationTime = p_CreationTime,
                Gauge = this
            };
            LastReading = l_GaugeDetail.Reading;
            // The very first reading of an empty history sets both extremes, so Tir starts at 0
            // instead of spanning from the default 0.
            if (!CompleteGaugeDetails.Any())
            {
                Max = LastReading;
                Min = LastReading;
            }
            // DisplayReading already reflects the new LastReading, but Max and Min are updated
            // only at the end, so in a peak-hold mode the check sees the extremes from before this
            // reading.
            if (IsLimitEnabled)
            {
                if (!DisplayReading.IsBetween(LowerLimit, UpperLimit))
                {
                    if (Globals.MainViewModel.Settings.EnableOutOfToleranceAlarm)
                    {
                        Globals.PlayAudio("Beep.mp3", 0.5);
                    }
                }
            }
            CompleteGaugeDetails.Add(l_GaugeDetail);
            // Takes the same lock as the real-time timer while pending buffer entries are appended
            // and cleared.
            lock (sync)
            {
                foreach (var l_GaugeDEtail in buffer)
                    CompleteGaugeDetails.Add(l_GaugeDEtail);
                // Past 100 items, it removes as many items from the front as were flushed from
                // buffer.
                if (CompleteGaugeDetails.Count > 100)
                {
                    for (int i = 0; i < buffer.Count; i++)
                        CompleteGaugeDetails.RemoveAt(0);
                }
                buffer.Clear();
            }
            // Compares against the signed fields, so a reading of -7 with _Min -5 becomes the new
            // minimum even when absolute mode shows Min as 5.
            if (LastReading > _Max)
            {
                Max = LastReading;
            }
            if (LastReading < _Min)
            {
                Min = LastReading;
            }
        }
        /// <summary>
        /// Counter bumped once per WriteBackupDetail call and shared by all gauges.
        /// </summary>
        static int currentRow = 1;
        /// <summary>
        /// Stamps the detail with the given TempGaugeId, serializes it and hands it to
        /// GaugeRecord.WriteGaugeDetails, passing the force flag through and returning its result.
        /// </summary>
        public static async Task<bool> WriteBackupDetail(GaugeDetail gaugeDetail, int p_TempGaugeId, bool p_FroceWrite = false)
        {
            currentRow++;
            Console.WriteLine(gaugeDetail.Id);
            gaugeDetail.TempGaugeId = p_TempGaugeId;
            return await GaugeRecord.WriteGaugeDetails(gaugeDetail.SerializedObject(), p_FroceWrite);
        }
        private static int lastTempGaugeId = 0;
        /// <summary>
        /// Writes a JSON snapshot of every gauge to the BackupMain record, replacing the live
        /// BLEDevice with a small BackupBLEDevice holding model, unit and name.
        /// </summary>
        public static void WriteBackup(ObservableCollection<Gauge> p_Gauges)
        {
            try
            {
                var l_BackupGauges = new ObservableCollection<BackupGauge>();
                foreach (var Gauge in p_Gauges)
                {
                    // Max and Min are read through their getters, so a gauge in absolute mode
                    // backs up the absolute values rather than the signed ones.
                    var l_BackupGauge = new BackupGauge
                    {
                        TempGaugeId = Gauge.TempGaugeId,
                        UpperLimit = Gauge.UpperLimit,
                        LowerLimit = Gauge.LowerLimit,
                        IsLimitEnabled = Gauge.IsLimitEnabled,
                        GaugeName = Gauge.GaugeName,
                        DeviceName = Gauge.DeviceName,
                        Max = Gauge.Max,
                        Min = Gauge.Min,
                        RecordedMax = Gauge.RecordedMax,
                        RecordedMin = Gauge.RecordedMin,
                        ZeroErrorValue = Gauge.ZeroErrorValue,
                        IsZeroed = Gauge.IsZeroed,
                        PeakHoldMode = Gauge.PeakHoldMode,
                        GaugeDetailsCount = Gauge.GaugeDetailsCount,
                        GaugeMode = Gauge.GaugeMode,
                        Unit = Gauge.Unit,
                        IsSaved = Gauge.IsSaved
                    };

                    // Gauges without a device keep a null BLEDevice in the backup.
                    if (Gauge.BLEDevice != null)
                    {
                        l_BackupGauge.BLEDevice = new BackupBLEDevice
                        {
                            deviceModel = Gauge.BLEDevice.deviceModel,
                            unit = Gauge.BLEDevice.unit,
                            deviceName = Gauge.BLEDevice.deviceName,
                        };
                    }
                    l_BackupGauges.Add(l_BackupGauge);
                }
                new GaugeRecord().WriteToFile("BackupMain", JsonConvert.SerializeObject(l_BackupGauges), false);
            }
            catch (Exception l_Exception)
            {
                // Failures are logged through SoftwareLog and not rethrown, so callers cannot tell
                // whether the backup was written.
                SoftwareLog.HandleException.FoundException(l_Exception, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        private readonly object syncLastBackupTime = new object();
        DateTime LastBackupTime = DateTime.Now;
        #endregion
        #endregion
        /// <summary>
        /// Copies through JsonSerializeClass.DeepCopy.Clone, whereas ShallowCopy shares references.
        /// </summary>
        public Gauge DeepCopy()
        {
            return JsonSerializeClass.DeepCopy.Clone(this);
        }
        /// <summary>
        /// MemberwiseClone copies fields only: the copy shares the same collections, BLEDevice,
        /// PanelState and ControlState objects, and the same event subscribers, as the original.
        /// </summary>
        public Gauge ShallowCopy()
        {
            return (Gauge)this.MemberwiseClone();
        }
        /// <summary>
        /// Increments the running counter and publishes it; bindings pick up the new count on the
        /// next Timer tick.
        /// </summary>
        public void AddRowCount()
        {
            TempGaugeDetailsCount++;
            GaugeDetailsCount = TempGaugeDetailsCount;
        }
        /// <summary>
        /// Returns this gauge as JSON via JsonSerializeClass, the same helper family DeepCopy uses.
        /// </summary>
        public string SerializedObject()
        {
            return JsonSerializeClass.JsonSerialize(this);
        }
    }
}
