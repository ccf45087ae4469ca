/*
 * Holds one gauge's settings and readings: name and device, the Max and Min range, upper and lower
 * limits with an on/off flag, recorded extremes, zero offset, modes and unit, plus a
 * BackupBLEDevice with model, unit and name. Every BackupGauge property follows one pattern. The
 * setter stores the value and raises a change notice through BindableBase only when it differs
 * from the old one, so repeating an assignment is silent. SerializedObject passes the whole gauge
 * to JsonSerializeClass.JsonSerialize and returns that text.
 */
using Ixviro.Common;

namespace Ixviro.Models
{
    public class BackupGauge : BindableBase
    {
        /// <summary>
        /// The constructor sets nothing, so a new gauge starts with zero numbers, false flags, null
        /// strings, a null BLEDevice and each enum at its zero value.
        /// </summary>
        public BackupGauge() { }

        /// <summary>
        /// Backing fields are written only through their properties in this class, and the
        /// properties are where change notices come from.
        /// </summary>
        private int _TempGaugeId;
        private float _UpperLimit;
        private float _LowerLimit;
        private bool _IsLimitEnabled;
        private string _GaugeName;
        private string _DeviceName;
        private float _Max;
        private float _Min;
        private float _RecordedMax;
        private float _RecordedMin;
        private float _ZeroErrorValue;
        private bool _IsZeroed;
        private PeakHoldMode _PeakHoldMode;
        private int _GaugeDetailsCount;
        private GaugeMode _GaugeMode;
        private string _Unit;
        private bool _IsSaved;
        private BackupBLEDevice _BLEDevice;

        public int TempGaugeId
        {
            get { return _TempGaugeId; }
            set
            {
                if (_TempGaugeId != value)
                {
                    _TempGaugeId = value;
                    OnPropertyChanged(nameof(TempGaugeId));
                }
            }
        }
        /// <summary>
        /// No check ties UpperLimit to LowerLimit or to Max and Min, and any float is stored;
        /// IsLimitEnabled is a separate flag that no setter here consults.
        /// </summary>
        public float UpperLimit
        {
            get { return _UpperLimit; }
            set
            {
                if (_UpperLimit != value)
                {
                    _UpperLimit = value;
                    OnPropertyChanged(nameof(UpperLimit));
                }
            }
        }
        public float LowerLimit
        {
            get { return _LowerLimit; }
            set
            {
                if (_LowerLimit != value)
                {
                    _LowerLimit = value;
                    OnPropertyChanged(nameof(LowerLimit));
                }
            }
        }
        public bool IsLimitEnabled
        {
            get { return _IsLimitEnabled; }
            set
            {
                if (_IsLimitEnabled != value)
                {
                    _IsLimitEnabled = value;
                    OnPropertyChanged(nameof(IsLimitEnabled));
                }
            }
        }
        /// <summary>
        /// Strings compare by text, so assigning equal text held in another instance raises
        /// nothing, while null and empty count as different values.
        /// </summary>
        public string GaugeName
        {
            get { return _GaugeName; }
            set
            {
                if (_GaugeName != value)
                {
                    _GaugeName = value;
                    OnPropertyChanged(nameof(GaugeName));
                }
            }
        }
        public string DeviceName
        {
            get { return _DeviceName; }
            set
            {
                if (_DeviceName != value)
                {
                    _DeviceName = value;
                    OnPropertyChanged(nameof(DeviceName));
                }
            }
        }
        /// <summary>
        /// Float comparison decides the notice. Assigning NaN raises it every time, since NaN never
        /// equals itself. Assigning -0 over 0 counts as equal, so nothing is stored or raised.
        /// </summary>
        public float Max
        {
            get { return _Max; }
            set
            {
                if (_Max != value)
                {
                    _Max = value;
                    OnPropertyChanged(nameof(Max));
                }
            }
        }
        public float Min
        {
            get { return _Min; }
            set
            {
                if (_Min != value)
                {
                    _Min = value;
                    OnPropertyChanged(nameof(Min));
                }
            }
        }
        /// <summary>
        /// RecordedMax and RecordedMin are stored like Max and Min; nothing here updates them from
        /// readings or keeps one below the other.
        /// </summary>
        public float RecordedMax
        {
            get { return _RecordedMax; }
            set
            {
                if (_RecordedMax != value)
                {
                    _RecordedMax = value;
                    OnPropertyChanged(nameof(RecordedMax));
                }
            }
        }
        public float RecordedMin
        {
            get { return _RecordedMin; }
            set
            {
                if (_RecordedMin != value)
                {
                    _RecordedMin = value;
                    OnPropertyChanged(nameof(RecordedMin));
                }
            }
        }
        /// <summary>
        /// ZeroErrorValue and IsZeroed are independent; setting one neither changes nor notifies
        /// the other.
        /// </summary>
        public float ZeroErrorValue
        {
            get { return _ZeroErrorValue; }
            set
            {
                if (_ZeroErrorValue != value)
                {
                    _ZeroErrorValue = value;
                    OnPropertyChanged(nameof(ZeroErrorValue));
                }
            }
        }
        public bool IsZeroed
        {
            get { return _IsZeroed; }
            set
            {
                if (_IsZeroed != value)
                {
                    _IsZeroed = value;
                    OnPropertyChanged(nameof(IsZeroed));
                }
            }
        }
        public PeakHoldMode PeakHoldMode
        {
            get { return _PeakHoldMode; }
            set
            {
                if (_PeakHoldMode != value)
                {
                    _PeakHoldMode = value;
                    OnPropertyChanged(nameof(PeakHoldMode));
                }
            }
        }
        /// <summary>
        /// A plain stored count, not computed from any collection in this class.
        /// </summary>
        public int GaugeDetailsCount
        {
            get { return _GaugeDetailsCount; }
            set
            {
                if (_GaugeDetailsCount != value)
                {
                    _GaugeDetailsCount = value;
                    OnPropertyChanged(nameof(GaugeDetailsCount));
                }
            }
        }
        public GaugeMode GaugeMode
        {
            get { return _GaugeMode; }
            set
            {
                if (_GaugeMode != value)
                {
                    _GaugeMode = value;
                    OnPropertyChanged(nameof(GaugeMode));
                }
            }
        }
        public string Unit
        {
            get { return _Unit; }
            set
            {
                if (_Unit != value)
                {
                    _Unit = value;
                    OnPropertyChanged(nameof(Unit));
                }
            }
        }
        public bool IsSaved
        {
            get { return _IsSaved; }
            set
            {
                if (_IsSaved != value)
                {
                    _IsSaved = value;
                    OnPropertyChanged(nameof(IsSaved));
                }
            }
        }
        /// <summary>
        /// BackupBLEDevice defines no equality of its own, so this check compares references. A new
        /// instance with identical contents still raises BLEDevice, and edits inside the current
        /// device raise nothing here.
        /// </summary>
        public BackupBLEDevice BLEDevice
        {
            get { return _BLEDevice; }
            set
            {
                if (_BLEDevice != value)
                {
                    _BLEDevice = value;
                    OnPropertyChanged(nameof(BLEDevice));
                }
            }
        }

        /// <summary>
        /// Hands this gauge, BLEDevice reference included, to JsonSerializeClass.JsonSerialize and
        /// returns the string it gives back.
        /// </summary>
        public string SerializedObject()
        {
            return JsonSerializeClass.JsonSerialize(this);
        }
    }

    /// <summary>
    /// Plain auto-properties with lower-case names and no change notices, unlike the gauge that
    /// holds it.
    /// </summary>
    public class BackupBLEDevice
    {
        public BackupBLEDevice() { }

        public string deviceModel { get; set; }
        public string unit { get; set; }
        public string deviceName { get; set; }
    }
}
