/*
 * Holds one application settings record as a bindable object and stores it through an Entity
 * Framework context. Every setter writes its backing field and raises a property-change
 * notification only when the new value differs, and the PressureReading setter also notifies the
 * derived IsPressureReadingLoad. The static Get loads all rows with their Activations eagerly.
 * Insert, Update and Delete each open and dispose their own SqlServerCeContext, so an instance
 * returned by Get is detached and can be edited before Update copies it back. Equality is by Id,
 * and DeepCopy hands cloning to a shared helper.
 */
using Ixviro.Common;
using Ixviro.DataContext;
using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;

namespace Ixviro.Models
{
    public class Settings : BindableBase
    {
        /// <summary>
        /// The first four flags start true, so a new Settings allows these features until a stored
        /// value or a setter turns them off.
        /// </summary>
        private bool _IsMeasurementTabVisible = true;
        private bool _CanOpenNewDashboard = true;
        private bool _CanOpenDeviceSettings = true;
        private bool _PromptForBackupRestore = true;
        /// <summary>
        /// Fields without an initializer start at the type default: false, null, zero, or the enum
        /// member whose value is zero.
        /// </summary>
        private bool _AutoLoadFavoriteDashboard;
        private string _CompanyName;
        private int _Id;
        private LaserUnitEnum _LaserUnit;
        private GaugeWorkingModeEnum _GaugeWorkingMode;
        private AngleUnitEnum _AngleUnit;
        private TemperatureUnitEnum _TemperatureUnit;
        /// <summary>
        /// Numeric defaults such as 5000 here and 100, 500, 9 and 4 below apply only to a freshly
        /// constructed instance; rows loaded by Get carry the values held in their stored columns.
        /// </summary>
        private int _ConnectionTimeout = 5000;
        private float _Resolution;
        /// <summary>
        /// Enum fields with an initializer start at that named member rather than at the zero
        /// value.
        /// </summary>
        private AngleSensorEnum _AngleSensor = AngleSensorEnum.Gyroscope;
        private LoadCellUnitEnum _LoadCellUnit = LoadCellUnitEnum.T;
        private bool _EnableOutOfToleranceAlarm;
        private bool _IsDeviceFilterOn;
        private string _DeviceFilterString;
        private ReadingUnitEnum _ReadingUnit = ReadingUnitEnum.FromDevice;
        private int _DecimalDigit = 4;
        private bool _DecimalDigitFromDevice;
        private int _RecordingRate = 100;
        private bool _ClearOnNewRecording;
        private string _FeatureCodes;
        private int _ExportTriggerKey = 9;
        private bool _TimeWithData;
        private bool _DeviceNameWithData;
        private CellSeparatorEnum _CellSeparator = CellSeparatorEnum.Enter;
        private LineEndSeparatorEnum _LineEndSeparator = LineEndSeparatorEnum.Enter;
        private bool _IsCloudStreaming;
        private PressureUnitEnum _PressureUnit = PressureUnitEnum.psi;
        private PressureReadingEnum _PressureReading = PressureReadingEnum.Pressure;
        private float _PressureFactor1;
        private float _PressureFactor2;
        private RotationAngleEnum _RotationAngle = RotationAngleEnum.AngleZ;
        private RotationDirectionEnum _RotationDirection = RotationDirectionEnum.Clock;
        private int _LaserDataRate = 500;
        private bool _AutoExcelExport;
        /// <summary>
        /// Backs the child rows that Update synchronizes; the constructor fills it, so it is not
        /// null on a new instance.
        /// </summary>
        private ObservableCollection<Activation> _Activations;
        private ExportOptionEnum _ExportOption;
        private LoadUnitEnum _LoadUnit = LoadUnitEnum.lbs;

        public Settings()
        {
            // Starting with an empty collection lets Insert and Update enumerate Activations and
            // call Any on a new instance without a null check.
            Activations = new ObservableCollection<Activation>();
        }

        /// <summary>
        /// Each property below follows the same pattern: the guard skips the write and the
        /// notification when the value is unchanged, so a binding that writes back the value it
        /// just read does not start another round of change events.
        /// </summary>
        public bool IsMeasurementTabVisible
        {
            get { return _IsMeasurementTabVisible; }
            set
            {
                if (_IsMeasurementTabVisible != value)
                {
                    _IsMeasurementTabVisible = value;
                    OnPropertyChanged(nameof(IsMeasurementTabVisible));
                }
            }
        }

        public bool CanOpenNewDashboard
        {
            get { return _CanOpenNewDashboard; }
            set
            {
                if (_CanOpenNewDashboard != value)
                {
                    _CanOpenNewDashboard = value;
                    OnPropertyChanged(nameof(CanOpenNewDashboard));
                }
            }
        }

        public bool CanOpenDeviceSettings
        {
            get { return _CanOpenDeviceSettings; }
            set
            {
                if (_CanOpenDeviceSettings != value)
                {
                    _CanOpenDeviceSettings = value;
                    OnPropertyChanged(nameof(CanOpenDeviceSettings));
                }
            }
        }
        public bool PromptForBackupRestore
        {
            get { return _PromptForBackupRestore; }
            set
            {
                if (_PromptForBackupRestore != value)
                {
                    _PromptForBackupRestore = value;
                    OnPropertyChanged(nameof(PromptForBackupRestore));
                }
            }
        }

        public bool AutoLoadFavoriteDashboard
        {
            get { return _AutoLoadFavoriteDashboard; }
            set
            {
                if (_AutoLoadFavoriteDashboard != value)
                {
                    _AutoLoadFavoriteDashboard = value;
                    OnPropertyChanged(nameof(AutoLoadFavoriteDashboard));
                }
            }
        }
        /// <summary>
        /// String != compares text, so assigning an equal string from another instance raises
        /// nothing, while switching between null and an empty string does notify.
        /// </summary>
        public string CompanyName
        {
            get { return _CompanyName; }
            set
            {
                if (_CompanyName != value)
                {
                    _CompanyName = value;
                    OnPropertyChanged(nameof(CompanyName));
                }
            }
        }
        /// <summary>
        /// Id is the key that Update and Delete use to find the stored row and that Equals
        /// compares; it holds 0 on a new instance.
        /// </summary>
        public int Id
        {
            get { return _Id; }
            set
            {
                if (_Id != value)
                {
                    _Id = value;
                    OnPropertyChanged(nameof(Id));
                }
            }
        }

        public LaserUnitEnum LaserUnit
        {
            get { return _LaserUnit; }
            set
            {
                if (_LaserUnit != value)
                {
                    _LaserUnit = value;
                    OnPropertyChanged(nameof(LaserUnit));
                }
            }
        }

        public GaugeWorkingModeEnum GaugeWorkingMode
        {
            get { return _GaugeWorkingMode; }
            set
            {
                if (_GaugeWorkingMode != value)
                {
                    _GaugeWorkingMode = value;
                    OnPropertyChanged(nameof(GaugeWorkingMode));
                }
            }
        }

        public AngleUnitEnum AngleUnit
        {
            get { return _AngleUnit; }
            set
            {
                if (_AngleUnit != value)
                {
                    _AngleUnit = value;
                    OnPropertyChanged(nameof(AngleUnit));
                }
            }
        }
        public TemperatureUnitEnum TemperatureUnit
        {
            get { return _TemperatureUnit; }
            set
            {
                if (_TemperatureUnit != value)
                {
                    _TemperatureUnit = value;
                    OnPropertyChanged(nameof(TemperatureUnit));
                }
            }
        }
        /// <summary>
        /// Any int is stored as given; nothing in this setter checks the range.
        /// </summary>
        public int ConnectionTimeout
        {
            get { return _ConnectionTimeout; }
            set
            {
                if (_ConnectionTimeout != value)
                {
                    _ConnectionTimeout = value;
                    OnPropertyChanged(nameof(ConnectionTimeout));
                }
            }
        }
        /// <summary>
        /// The float comparison is exact, so any change in value notifies; NaN never equals itself,
        /// so assigning NaN notifies on every set.
        /// </summary>
        public float Resolution
        {
            get { return _Resolution; }
            set
            {
                if (_Resolution != value)
                {
                    _Resolution = value;
                    OnPropertyChanged(nameof(Resolution));
                }
            }
        }
        public AngleSensorEnum AngleSensor
        {
            get { return _AngleSensor; }
            set
            {
                if (_AngleSensor != value)
                {
                    _AngleSensor = value;
                    OnPropertyChanged(nameof(AngleSensor));
                }
            }
        }
        public LoadCellUnitEnum LoadCellUnit
        {
            get { return _LoadCellUnit; }
            set
            {
                if (_LoadCellUnit != value)
                {
                    _LoadCellUnit = value;
                    OnPropertyChanged(nameof(LoadCellUnit));
                }
            }
        }
        public bool EnableOutOfToleranceAlarm
        {
            get { return _EnableOutOfToleranceAlarm; }
            set
            {
                if (_EnableOutOfToleranceAlarm != value)
                {
                    _EnableOutOfToleranceAlarm = value;
                    OnPropertyChanged(nameof(EnableOutOfToleranceAlarm));
                }
            }
        }
        public bool IsDeviceFilterOn
        {
            get { return _IsDeviceFilterOn; }
            set
            {
                if (_IsDeviceFilterOn != value)
                {
                    _IsDeviceFilterOn = value;
                    OnPropertyChanged(nameof(IsDeviceFilterOn));
                }
            }
        }
        /// <summary>
        /// Kept independent of IsDeviceFilterOn; the setter accepts any string, including null.
        /// </summary>
        public string DeviceFilterString
        {
            get { return _DeviceFilterString; }
            set
            {
                if (_DeviceFilterString != value)
                {
                    _DeviceFilterString = value;
                    OnPropertyChanged(nameof(DeviceFilterString));
                }
            }
        }
        public ReadingUnitEnum ReadingUnit
        {
            get { return _ReadingUnit; }
            set
            {
                if (_ReadingUnit != value)
                {
                    _ReadingUnit = value;
                    OnPropertyChanged(nameof(ReadingUnit));
                }
            }
        }

        /// <summary>
        /// The setter accepts any int with no range check; a new instance starts at 4.
        /// </summary>
        public int DecimalDigit
        {
            get { return _DecimalDigit; }
            set
            {
                if (_DecimalDigit != value)
                {
                    _DecimalDigit = value;
                    OnPropertyChanged(nameof(DecimalDigit));
                }
            }
        }
        public bool DecimalDigitFromDevice
        {
            get { return _DecimalDigitFromDevice; }
            set
            {
                if (_DecimalDigitFromDevice != value)
                {
                    _DecimalDigitFromDevice = value;
                    OnPropertyChanged(nameof(DecimalDigitFromDevice));
                }
            }
        }
        public int RecordingRate
        {
            get { return _RecordingRate; }
            set
            {
                if (_RecordingRate != value)
                {
                    _RecordingRate = value;
                    OnPropertyChanged(nameof(RecordingRate));
                }
            }
        }
        public bool ClearOnNewRecording
        {
            get { return _ClearOnNewRecording; }
            set
            {
                if (_ClearOnNewRecording != value)
                {
                    _ClearOnNewRecording = value;
                    OnPropertyChanged(nameof(ClearOnNewRecording));
                }
            }
        }
        public string FeatureCodes
        {
            get { return _FeatureCodes; }
            set
            {
                if (_FeatureCodes != value)
                {
                    _FeatureCodes = value;
                    OnPropertyChanged(nameof(FeatureCodes));
                }
            }
        }
        public int ExportTriggerKey
        {
            get { return _ExportTriggerKey; }
            set
            {
                if (_ExportTriggerKey != value)
                {
                    _ExportTriggerKey = value;
                    OnPropertyChanged(nameof(ExportTriggerKey));
                }
            }
        }
        public bool TimeWithData
        {
            get { return _TimeWithData; }
            set
            {
                if (_TimeWithData != value)
                {
                    _TimeWithData = value;
                    OnPropertyChanged(nameof(TimeWithData));
                }
            }
        }
        public bool DeviceNameWithData
        {
            get { return _DeviceNameWithData; }
            set
            {
                if (_DeviceNameWithData != value)
                {
                    _DeviceNameWithData = value;
                    OnPropertyChanged(nameof(DeviceNameWithData));
                }
            }
        }
        public CellSeparatorEnum CellSeparator
        {
            get { return _CellSeparator; }
            set
            {
                if (_CellSeparator != value)
                {
                    _CellSeparator = value;
                    OnPropertyChanged(nameof(CellSeparator));
                }
            }
        }
        public LineEndSeparatorEnum LineEndSeparator
        {
            get { return _LineEndSeparator; }
            set
            {
                if (_LineEndSeparator != value)
                {
                    _LineEndSeparator = value;
                    OnPropertyChanged(nameof(LineEndSeparator));
                }
            }
        }
        public bool IsCloudStreaming
        {
            get { return _IsCloudStreaming; }
            set
            {
                if (_IsCloudStreaming != value)
                {
                    _IsCloudStreaming = value;
                    OnPropertyChanged(nameof(IsCloudStreaming));
                }
            }
        }

        public PressureUnitEnum PressureUnit
        {
            get { return _PressureUnit; }
            set
            {
                if (_PressureUnit != value)
                {
                    _PressureUnit = value;
                    OnPropertyChanged(nameof(PressureUnit));
                }
            }
        }

        public PressureReadingEnum PressureReading
        {
            get { return _PressureReading; }
            set
            {
                if (_PressureReading != value)
                {
                    _PressureReading = value;
                    OnPropertyChanged(nameof(PressureReading));
                    // IsPressureReadingLoad has no setter and no field, so this extra notification
                    // is the only way bindings learn that it changed; without it they would keep
                    // showing the old value.
                    OnPropertyChanged(nameof(IsPressureReadingLoad));
                }
            }
        }
        /// <summary>
        /// True only while PressureReading is Load; it is computed on each read.
        /// </summary>
        public bool IsPressureReadingLoad
        {
            get
            {
                return PressureReading == PressureReadingEnum.Load;
            }
        }
        public float PressureFactor1
        {
            get { return _PressureFactor1; }
            set
            {
                if (_PressureFactor1 != value)
                {
                    _PressureFactor1 = value;
                    OnPropertyChanged(nameof(PressureFactor1));
                }
            }
        }
        public float PressureFactor2
        {
            get { return _PressureFactor2; }
            set
            {
                if (_PressureFactor2 != value)
                {
                    _PressureFactor2 = value;
                    OnPropertyChanged(nameof(PressureFactor2));
                }
            }
        }

        public RotationAngleEnum RotationAngle
        {
            get { return _RotationAngle; }
            set
            {
                if (_RotationAngle != value)
                {
                    _RotationAngle = value;
                    OnPropertyChanged(nameof(RotationAngle));
                }
            }
        }
        public RotationDirectionEnum RotationDirection
        {
            get { return _RotationDirection; }
            set
            {
                if (_RotationDirection != value)
                {
                    _RotationDirection = value;
                    OnPropertyChanged(nameof(RotationDirection));
                }
            }
        }
        public int LaserDataRate
        {
            get { return _LaserDataRate; }
            set
            {
                if (_LaserDataRate != value)
                {
                    _LaserDataRate = value;
                    OnPropertyChanged(nameof(LaserDataRate));
                }
            }
        }
        public bool AutoExcelExport
        {
            get
            {
                return _AutoExcelExport;
            }
            set
            {
                if (_AutoExcelExport != value)
                {
                    _AutoExcelExport = value;
                    OnPropertyChanged(nameof(AutoExcelExport));
                }
            }
        }

        /// <summary>
        /// Compared by reference: assigning a different collection notifies even if it holds the
        /// same items, while adding or removing items in the current collection raises no change
        /// for this property.
        /// </summary>
        public ObservableCollection<Activation> Activations
        {
            get
            {
                return _Activations;
            }
            set
            {
                if (_Activations != value)
                {
                    _Activations = value;
                    OnPropertyChanged(nameof(Activations));
                }

            }
        }

        public ExportOptionEnum ExportOption
        {
            get
            {
                return _ExportOption;
            }
            set
            {
                if (_ExportOption != value)
                {
                    _ExportOption = value;
                    OnPropertyChanged(nameof(ExportOption));
                }

            }
        }
        public LoadUnitEnum LoadUnit
        {
            get { return _LoadUnit; }
            set
            {
                if (_LoadUnit != value)
                {
                    _LoadUnit = value;
                    OnPropertyChanged(nameof(LoadUnit));
                }
            }
        }
        /// <summary>
        /// Returns every Settings row, each with its Activations filled. The Include is needed
        /// because the context is disposed before the caller reads the collection, so the children
        /// cannot be loaded later through this context.
        /// </summary>
        public static async Task<ObservableCollection<Settings>> Get()
        {
            using (var db = new SqlServerCeContext())
            {
                var dataQuery = db.Settings.Include(p => p.Activations);
                // Awaited inside the using block so the context stays alive until the query
                // completes.
                var data = await dataQuery.ToListAsync();
                return data.ToObservableCollection();
            }
        }
        /// <summary>
        /// Adds this very instance to a fresh context, so Entity Framework also treats the items in
        /// Activations as new rows and writes them in the same SaveChanges.
        /// </summary>
        public void Insert()
        {
            using (var db = new SqlServerCeContext())
            {
                db.Settings.Add(this);
                db.SaveChanges();
            }
        }
        /// <summary>
        /// Copies this detached instance onto the stored row with the same Id and brings the stored
        /// children in line with Activations. Example: stored children 1, 2 and 3 with local
        /// children 2, 3 and one of Id 0 lead to child 1 being deleted and the Id 0 child being
        /// inserted, while 2 and 3 keep their stored values.
        /// </summary>
        public void Update()
        {
            using (var db = new SqlServerCeContext())
            {
                // Include loads the stored children so the removal loop can compare them with the
                // local ones.
                Settings dbEntry = db.Settings.Include(p => p.Activations).Where(x => x.Id == Id).FirstOrDefault();
                // SetValues copies scalar property values by name from this object onto the
                // tracked entity; navigation collections such as Activations are left alone by it.
                db.Entry(dbEntry).CurrentValues.SetValues(this);
                // ToList takes a snapshot because removing a child can change dbEntry.Activations
                // while it is being enumerated.
                foreach (var existingChild in dbEntry.Activations.ToList())
                {
                    if (!Activations.Any(c => c.Id == existingChild.Id))
                        db.Activations.Remove(existingChild);
                }
                foreach (Activation childItem in Activations)
                {
                    // Id 0 marks a child that was never saved; adding it through dbEntry links it
                    // to this parent row.
                    if (childItem.Id == 0)
                    {
                        dbEntry.Activations.Add(childItem);
                    }
                }
                // One SaveChanges writes the parent update, the removals and the additions
                // together.
                db.SaveChanges();
            }
        }
        /// <summary>
        /// Only the Settings row is removed explicitly here; its Activations are not touched by
        /// this method.
        /// </summary>
        public void Delete()
        {
            using (var db = new SqlServerCeContext())
            {
                // Find gives Remove a tracked instance, because this detached object is not
                // attached to the new context and cannot be removed from it directly.
                Settings dbEntry = db.Settings.Find(Id);
                db.Settings.Remove(dbEntry);
                db.SaveChanges();
            }
        }


        /// <summary>
        /// Returns the same text for every instance, so any list that shows settings through
        /// ToString displays this label rather than field values.
        /// </summary>
        public override string ToString()
        {
            return "Settings";
        }
        /// <summary>
        /// Two Settings are equal when their Ids match, whatever their other values. Two unsaved
        /// instances, both with Id 0, therefore compare equal. Other object types fall back to the
        /// base class comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is Settings item)
            {
                return Id == item.Id;
            }
            else
                return base.Equals(obj);
        }
        /// <summary>
        /// All copying is delegated to JsonSerializeClass.DeepCopy.Clone, and its result is
        /// returned unchanged.
        /// </summary>
        public Settings DeepCopy()
        {
            return JsonSerializeClass.DeepCopy.Clone(this);
        }
    }
}
