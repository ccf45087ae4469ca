/*
 * Holds the main window's bindable state and command entry points. Most properties follow one
 * pattern: compare the new value with the backing field, store it, then raise a change
 * notification, so assigning an equal value does nothing. Some setters also raise notifications
 * for derived read-only properties such as ShowDataLogReadings or IsSaveDashboardEnabled. Several
 * setters have side effects: they repopulate plots, reload machines or gauge records, configure
 * the shared timer and BLE managers, or send MVVM Light messages. Recording start and stop go
 * through the class's timer and stopTimer. Stopping leaves a five second grace period before the
 * recording timer is actually stopped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows.Input;
using Windows_BLE;
using Ixviro.Models;
using Ixviro.Views;
using Ixviro.Common;
using Ixviro.Helpers;
using GalaSoft.MvvmLight.Messaging;
using Gauge = Ixviro.Models.Gauge;
using Plant = Ixviro.Models.Plant;
using GaugeRecord = Ixviro.Models.GaugeRecord;

namespace Ixviro.ViewModels
{
    public partial class MainViewModel : BindableBase
    {
        #region PLOT
        /// <summary>
        /// Y-axis gauge currently chosen for the recorded-data plot.
        /// </summary>
        private Models.Gauge _SelectedPlotYGauge;
        /// <summary>
        /// Before storing a new choice, the setter asks ValidatePlotXAxisSelection about it against
        /// PlotYGauges. A rejected choice keeps the previous gauge, raises no notification and
        /// skips repopulating the plot.
        /// </summary>
        public Models.Gauge SelectedPlotYGauge
        {
            get { return _SelectedPlotYGauge; }
            set
            {
                if (_SelectedPlotYGauge != value)
                {
                    bool isValidToPlotSelection = ValidatePlotXAxisSelection(PlotYGauges, value);
                    if (isValidToPlotSelection == false)
                        return;
                    _SelectedPlotYGauge = value;
                    OnPropertyChanged("SelectedPlotYGauge");
                    // Rebuilds the plot for the new gauge with a null command parameter. This is
                    // the same method PopulatePlotCommand runs.
                    ExecutePopulatePlotCommand(null);
                }
            }
        }

        /// <summary>
        /// Returns true when the license is active, when the selection is null, or when the
        /// selection is the first entry of the list. Any other pick shows a modal subscription
        /// dialog and returns false. Example: unlicensed with list [A, B], choosing A returns true
        /// and choosing B shows the dialog and returns false. With an empty list FirstOrDefault is
        /// null, so every non-null pick is refused. The license flag is read through
        /// Common.Globals.MainViewModel, not through this instance.
        /// </summary>
        private bool ValidatePlotXAxisSelection(ObservableCollection<Gauge> p_PlotYGauges, Gauge p_SelectedPlotYGauge)
        {
            if (!Common.Globals.MainViewModel.IsLicenseActive)
            {
                if (p_SelectedPlotYGauge != null)
                {
                    if (p_SelectedPlotYGauge != p_PlotYGauges.FirstOrDefault())
                    {
                        ContactUsView contactUs = new ContactUsView();
                        contactUs.TitleMessage = "Subscription Required";
                        contactUs.Message = "Plotting gauge vs gauge is an advanced feature requiring active MultiGage Premium subscription.";
                        // ShowDialog blocks until the user closes the dialog, so the calling
                        // setter returns only afterwards.
                        contactUs.ShowDialog();
                        return false;
                    }
                }
            }

            return true;
        }


        /// <summary>
        /// Scale type for the argument axis of the real plot; it starts as Numerical.
        /// </summary>
        private DevExpress.Xpf.Charts.ScaleType _RealArgumentScaleType = DevExpress.Xpf.Charts.ScaleType.Numerical;
        public DevExpress.Xpf.Charts.ScaleType RealArgumentScaleType
        {
            get { return _RealArgumentScaleType; }
            set
            {
                if (_RealArgumentScaleType != value)
                {
                    _RealArgumentScaleType = value;
                    OnPropertyChanged("RealArgumentScaleType");
                }
            }
        }

        /// <summary>
        /// Argument axis scale type for the other plot; it starts as Qualitative.
        /// </summary>
        private DevExpress.Xpf.Charts.ScaleType _ArgumentScaleType = DevExpress.Xpf.Charts.ScaleType.Qualitative;
        public DevExpress.Xpf.Charts.ScaleType ArgumentScaleType
        {
            get { return _ArgumentScaleType; }
            set
            {
                if (_ArgumentScaleType != value)
                {
                    _ArgumentScaleType = value;
                    OnPropertyChanged("ArgumentScaleType");
                }
            }
        }


        /// <summary>
        /// Y-axis gauge for the real plot, kept apart from SelectedPlotYGauge.
        /// </summary>
        private Models.Gauge _SelectedRealPlotYGauge;
        /// <summary>
        /// Same checks as SelectedPlotYGauge, but validated against RealPlotYGauges and followed by
        /// ExecutePopulateRealPlotCommand instead of the recorded-plot rebuild.
        /// </summary>
        public Models.Gauge SelectedRealPlotYGauge
        {
            get { return _SelectedRealPlotYGauge; }
            set
            {
                if (_SelectedRealPlotYGauge != value)
                {
                    bool isValidToPlotSelection = ValidatePlotXAxisSelection(RealPlotYGauges, value);
                    if (isValidToPlotSelection == false)
                        return;

                    _SelectedRealPlotYGauge = value;
                    OnPropertyChanged("SelectedRealPlotYGauge");
                    ExecutePopulateRealPlotCommand(null);
                }
            }
        }
        #endregion PLOT

        #region DashboardConfiguration
        /// <summary>
        /// Plain flag with a notifying setter; nothing in this file reads it.
        /// </summary>
        private bool _IsDashboardConfiguration2_0;
        public bool IsDashboardConfiguration2_0
        {
            get { return _IsDashboardConfiguration2_0; }
            set
            {
                if (_IsDashboardConfiguration2_0 != value)
                {
                    _IsDashboardConfiguration2_0 = value;
                    OnPropertyChanged("IsDashboardConfiguration2_0");
                }
            }
        }

        #endregion DashboardConfiguration

        #region LICENSE

        /// <summary>
        /// Text for the license expiry notice; any string, including null, is stored as given.
        /// </summary>
        private string _LicenseExpireInMessage;
        public string LicenseExpireInMessage
        {
            get { return _LicenseExpireInMessage; }
            set
            {
                if (_LicenseExpireInMessage != value)
                {
                    _LicenseExpireInMessage = value;
                    OnPropertyChanged("LicenseExpireInMessage");
                }
            }
        }

        #endregion LICENSE


        #region DataLog

        /// <summary>
        /// Flag the view can bind to while data log readings are being fetched; only its setter
        /// appears here.
        /// </summary>
        private bool _IsRetrievingDataLog;
        public bool IsRetrievingDataLog
        {
            get { return _IsRetrievingDataLog; }
            set
            {
                if (_IsRetrievingDataLog != value)
                {
                    _IsRetrievingDataLog = value;
                    OnPropertyChanged("IsRetrievingDataLog");
                }
            }
        }


        /// <summary>
        /// The setter compares list references, so adding to or removing from the current list
        /// raises nothing. Assign a new list to notify bindings.
        /// </summary>
        private List<DataLogReading> _DataLogs;
        public List<DataLogReading> DataLogs
        {
            get { return _DataLogs; }
            set
            {
                if (_DataLogs != value)
                {
                    _DataLogs = value;
                    OnPropertyChanged("DataLogs");
                }
            }
        }

        /// <summary>
        /// Also raises ShowDataLogReadings, because that label is computed from this flag and has
        /// no setter of its own.
        /// </summary>
        private bool _IsDataLogListVisible;
        public bool IsDataLogListVisible
        {
            get { return _IsDataLogListVisible; }
            set
            {
                if (_IsDataLogListVisible != value)
                {
                    _IsDataLogListVisible = value;
                    OnPropertyChanged("IsDataLogListVisible");
                    OnPropertyChanged("ShowDataLogReadings");
                }
            }
        }
        /// <summary>
        /// Toggle label: "Hide Readings" while the list is visible, "Show Readings" otherwise.
        /// </summary>
        public string ShowDataLogReadings
        {
            get
            {
                return (IsDataLogListVisible ? "Hide Readings" : "Show Readings");
            }
        }

        /// <summary>
        /// Cleared by the SelectedGauge setter when a gauge without a BLE device is selected.
        /// </summary>
        private bool _IsDataLogVisible;
        public bool IsDataLogVisible
        {
            get { return _IsDataLogVisible; }
            set
            {
                if (_IsDataLogVisible != value)
                {
                    _IsDataLogVisible = value;
                    OnPropertyChanged("IsDataLogVisible");
                }
            }
        }

        /// <summary>
        /// Line and point modes are two independent flags; nothing here stops both from being true
        /// or both false.
        /// </summary>
        private bool _IsPlotLineMode;
        public bool IsPlotLineMode
        {
            get { return _IsPlotLineMode; }
            set
            {
                if (_IsPlotLineMode != value)
                {
                    _IsPlotLineMode = value;
                    OnPropertyChanged("IsPlotLineMode");
                }
            }
        }
        private bool _IsPlotPointMode;
        public bool IsPlotPointMode
        {
            get { return _IsPlotPointMode; }
            set
            {
                if (_IsPlotPointMode != value)
                {
                    _IsPlotPointMode = value;
                    OnPropertyChanged("IsPlotPointMode");
                }
            }
        }
        #endregion DataLog

        /// <summary>
        /// Applying Settings also updates the export flag, the recording timer interval and every
        /// BLE manager. The new value must not be null, because its members are read right after
        /// the assignment.
        /// </summary>
        private Settings _Settings;
        public Settings Settings
        {
            get { return _Settings; }
            set
            {
                if (_Settings != value)
                {
                    _Settings = value;
                    OnPropertyChanged("Settings");
                    // ExportOptionVisible becomes true only when one of the activations carries
                    // exactly this code.
                    ExportOptionVisible = Settings.Activations.Any(x => x.Code == "EV-4215611");

                    // The interval comes straight from Settings.RecordingRate, so a new Settings
                    // object changes the recording rate on the running timer.
                    timer.Interval = Settings.RecordingRate;
                    // Removing the handler before adding it keeps a single Timer_Elapsed
                    // subscription however many times Settings is replaced.
                    timer.Elapsed -= Timer_Elapsed;
                    timer.Elapsed += Timer_Elapsed;
                    // Every manager in bleManagers is reconfigured from the new Settings through
                    // SetBLEManagerSettings.
                    foreach (Windows_BLE.BLEManager manager in bleManagers)
                    {
                        SetBLEManagerSettings(manager);
                    }
                }
            }
        }

        /// <summary>
        /// The freeform canvas starts at 930 high by 859 wide; the setters accept any double.
        /// </summary>
        private double _FreeformCanvasHeight = 930;
        public double FreeformCanvasHeight
        {
            get { return _FreeformCanvasHeight; }
            set
            {
                if (_FreeformCanvasHeight != value)
                {
                    _FreeformCanvasHeight = value;
                    OnPropertyChanged("FreeformCanvasHeight");
                }
            }
        }

        private double _FreeformCanvasWidth = 859;
        public double FreeformCanvasWidth
        {
            get { return _FreeformCanvasWidth; }
            set
            {
                if (_FreeformCanvasWidth != value)
                {
                    _FreeformCanvasWidth = value;
                    OnPropertyChanged("FreeformCanvasWidth");
                }
            }
        }
        /// <summary>
        /// True whenever the byte array is non-null, including a zero-length array.
        /// </summary>
        public bool HasBackgroundImage
        {
            get
            {
                bool isBackgroundImage = false;
                if (BackgroundImageArray != null)
                    isBackgroundImage = true;
                return isBackgroundImage;
            }
        }

        /// <summary>
        /// Has no field of its own. Each read passes BackgroundImageArray to
        /// Globals.ByteArrayToImage.
        /// </summary>
        public System.Drawing.Image BackgroundImage
        {
            get { return Globals.ByteArrayToImage(BackgroundImageArray); }
        }

        /// <summary>
        /// A parameterless MaxLength places no specific length limit on the array. The setter also
        /// raises BackgroundImage and HasBackgroundImage, because both are derived from this array.
        /// </summary>
        [MaxLength]
        public byte[] BackgroundImageArray
        {
            get { return _BackgroundImageArray; }
            set
            {
                if (_BackgroundImageArray != value)
                {
                    _BackgroundImageArray = value;
                    OnPropertyChanged("BackgroundImageArray");
                    OnPropertyChanged("BackgroundImage");
                    OnPropertyChanged("HasBackgroundImage");
                }
            }
        }


        /// <summary>
        /// Set to false by SelectedMainTabIndex when the dashboard edit view is open during a tab
        /// change.
        /// </summary>
        private bool _IsDashboardEditable = false;
        public bool IsDashboardEditable
        {
            get { return _IsDashboardEditable; }
            set
            {
                if (_IsDashboardEditable != value)
                {
                    _IsDashboardEditable = value;
                    OnPropertyChanged("IsDashboardEditable");
                }
            }
        }
        /// <summary>
        /// Plain flag, false by default; nothing in this file reads it.
        /// </summary>
        private bool _IsRecordingSaved = false;
        public bool IsRecordingSaved
        {
            get { return _IsRecordingSaved; }
            set
            {
                if (_IsRecordingSaved != value)
                {
                    _IsRecordingSaved = value;
                    OnPropertyChanged("IsRecordingSaved");
                }
            }
        }
        /// <summary>
        /// Version text for display; stored as given.
        /// </summary>
        private string _SoftwareVersion;
        public string SoftwareVersion
        {
            get { return _SoftwareVersion; }
            set
            {
                if (_SoftwareVersion != value)
                {
                    _SoftwareVersion = value;
                    OnPropertyChanged("SoftwareVersion");
                }
            }
        }

        /// <summary>
        /// False until something sets it; the setter only notifies.
        /// </summary>
        private bool _IsUpdateAvailable = false;
        public bool IsUpdateAvailable
        {
            get { return _IsUpdateAvailable; }
            set
            {
                if (_IsUpdateAvailable != value)
                {
                    _IsUpdateAvailable = value;
                    OnPropertyChanged("IsUpdateAvailable");
                }
            }
        }

        /// <summary>
        /// Also raises IsSaveDashboardEnabled, because that flag is computed from this path.
        /// </summary>
        private string _CurrentDashboardLayoutFileLocation;
        public string CurrentDashboardLayoutFileLocation
        {
            get { return _CurrentDashboardLayoutFileLocation; }
            set
            {
                if (_CurrentDashboardLayoutFileLocation != value)
                {
                    _CurrentDashboardLayoutFileLocation = value;
                    OnPropertyChanged("CurrentDashboardLayoutFileLocation");
                    OnPropertyChanged("IsSaveDashboardEnabled");
                }
            }
        }
        /// <summary>
        /// False for a null, empty or whitespace-only path. Example: "" and "  " give false, any
        /// path with visible characters gives true.
        /// </summary>
        public bool IsSaveDashboardEnabled
        {
            get
            {
                return !string.IsNullOrWhiteSpace(CurrentDashboardLayoutFileLocation);
            }
        }

        /// <summary>
        /// Private flag with no change notification; only code inside the class can read or set it.
        /// </summary>
        private bool ReturnToMeasurementFromPlot { get; set; }

        /// <summary>
        /// Replacing the collection notifies. Adding or removing items relies on
        /// ObservableCollection's own events.
        /// </summary>
        private ObservableCollection<PeakHoldMode> _PeakHoldModes;
        public ObservableCollection<PeakHoldMode> PeakHoldModes
        {
            get { return _PeakHoldModes; }
            set
            {
                if (_PeakHoldModes != value)
                {
                    _PeakHoldModes = value;
                    OnPropertyChanged("PeakHoldModes");
                }
            }
        }

        /// <summary>
        /// Same replace-to-notify pattern as PeakHoldModes.
        /// </summary>
        private ObservableCollection<GaugeColorPalette> _GaugeColorPalettes;
        public ObservableCollection<GaugeColorPalette> GaugeColorPalettes
        {
            get { return _GaugeColorPalettes; }
            set
            {
                if (_GaugeColorPalettes != value)
                {
                    _GaugeColorPalettes = value;
                    OnPropertyChanged("GaugeColorPalettes");
                }
            }
        }

        /// <summary>
        /// Same replace-to-notify pattern as PeakHoldModes.
        /// </summary>
        private ObservableCollection<ReadingModeEnum> _ReadingModes;
        public ObservableCollection<ReadingModeEnum> ReadingModes
        {
            get { return _ReadingModes; }
            set
            {
                if (_ReadingModes != value)
                {
                    _ReadingModes = value;
                    OnPropertyChanged("ReadingModes");
                }
            }
        }


        /// <summary>
        /// Selected tab index of the settings view; any int is stored unchecked.
        /// </summary>
        private int _SettingsSelectedTabIndex;
        public int SettingsSelectedTabIndex
        {
            get { return _SettingsSelectedTabIndex; }
            set
            {
                if (_SettingsSelectedTabIndex != value)
                {
                    _SettingsSelectedTabIndex = value;
                    OnPropertyChanged("SettingsSelectedTabIndex");
                }
            }
        }

        /// <summary>
        /// Plain flag with a notifying setter for the device scan state.
        /// </summary>
        private bool _IsScanningDevices;
        public bool IsScanningDevices
        {
            get { return _IsScanningDevices; }
            set
            {
                if (_IsScanningDevices != value)
                {
                    _IsScanningDevices = value;
                    OnPropertyChanged("IsScanningDevices");
                }
            }
        }


        /// <summary>
        /// Child view model for help; replacing it raises a notification for bindings that go
        /// through it.
        /// </summary>
        private HelpViewModel _HelpViewModel;
        public HelpViewModel HelpViewModel
        {
            get { return _HelpViewModel; }
            set
            {
                if (_HelpViewModel != value)
                {
                    _HelpViewModel = value;
                    OnPropertyChanged("HelpViewModel");
                }
            }
        }

        /// <summary>
        /// Child view model for settings; replacing it raises a notification for bindings that go
        /// through it.
        /// </summary>
        private SettingsViewModel _SettingsViewModel;
        public SettingsViewModel SettingsViewModel
        {
            get { return _SettingsViewModel; }
            set
            {
                if (_SettingsViewModel != value)
                {
                    _SettingsViewModel = value;
                    OnPropertyChanged("SettingsViewModel");
                }
            }
        }

        /// <summary>
        /// Separate from IsSimulationModeSelected; neither setter updates the other.
        /// </summary>
        private bool _IsSimulationMode;
        public bool IsSimulationMode
        {
            get { return _IsSimulationMode; }
            set
            {
                if (_IsSimulationMode != value)
                {
                    _IsSimulationMode = value;
                    OnPropertyChanged("IsSimulationMode");

                }
            }
        }

        /// <summary>
        /// Kept independently of IsSimulationMode; setting one leaves the other as it was.
        /// </summary>
        private bool _IsSimulationModeSelected;
        public bool IsSimulationModeSelected
        {
            get { return _IsSimulationModeSelected; }
            set
            {
                if (_IsSimulationModeSelected != value)
                {
                    _IsSimulationModeSelected = value;
                    OnPropertyChanged("IsSimulationModeSelected");

                }
            }
        }

        /// <summary>
        /// After storing the manager, the setter marks each entry of bleDevices by whether its
        /// BLEManager equals the new selection.
        /// </summary>
        private BLEManager _SelectedBleManager;
        public BLEManager SelectedBleManager
        {
            get { return _SelectedBleManager; }
            set
            {
                if (_SelectedBleManager != value)
                {
                    _SelectedBleManager = value;
                    OnPropertyChanged("SelectedBleManager");

                    // Every device is set to true or false, so no stale mark survives. Example:
                    // two devices on manager M1 and one on M2, selecting M2 marks only the third.
                    // Setting null marks only devices whose BLEManager is null.
                    foreach (BLEDevice thisBleDevice in bleDevices)
                    {
                        if (thisBleDevice.BLEManager == SelectedBleManager)
                        {
                            thisBleDevice.isManagerSelected = true;
                        }
                        else
                        {
                            thisBleDevice.isManagerSelected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stored and notified only; no other logic here reads it.
        /// </summary>
        private TabInNew _TabInNew;
        public TabInNew TabInNew
        {
            get { return _TabInNew; }
            set
            {
                if (_TabInNew != value)
                {
                    _TabInNew = value;
                    OnPropertyChanged("TabInNew");
                }
            }
        }

        /// <summary>
        /// Starts at 0, unlike the freeform canvas dimensions, which have non-zero defaults.
        /// </summary>
        private double _CanvasHeight;
        public double CanvasHeight
        {
            get { return _CanvasHeight; }
            set
            {
                if (_CanvasHeight != value)
                {
                    _CanvasHeight = value;
                    OnPropertyChanged("CanvasHeight");
                }
            }
        }

        private double _CanvasWidth;
        public double CanvasWidth
        {
            get { return _CanvasWidth; }
            set
            {
                if (_CanvasWidth != value)
                {
                    _CanvasWidth = value;
                    OnPropertyChanged("CanvasWidth");
                }
            }
        }

        /// <summary>
        /// The equality check guards only the store and notification. The code after it runs on
        /// every assignment, so assigning the same gauge again repeats the highlighting and name
        /// lookup.
        /// </summary>
        private Gauge _SelectedGauge;
        public Gauge SelectedGauge
        {
            get { return _SelectedGauge; }
            set
            {
                if (_SelectedGauge != value)
                {
                    _SelectedGauge = value;
                    OnPropertyChanged("SelectedGauge");
                }
                // A non-null selection clears IsSettingsSelected on every gauge of the current
                // GaugeRecord, then sets it on the selected one. If the selected gauge is in that
                // list, it is then the only one marked. GaugeRecord must be set for this loop to
                // run.
                if (SelectedGauge != null)
                {
                    foreach (Gauge item in GaugeRecord.Gauges)
                    {
                        item.IsSettingsSelected = false;
                    }
                    SelectedGauge.IsSettingsSelected = true;

                    // If the gauge is connected then the get gauge name from device if no gauge name is saved and
                    // set the gauge name to the selected gauge
                    if (SelectedGauge.BLEDevice != null)
                    {
                        // For a connected gauge the name is resolved in this order: a non-blank
                        // GaugeName on the first Gauge.Get() entry with the same device address,
                        // otherwise the device's own name. Example: a stored entry named "Left"
                        // wins; a blank or missing entry falls back to BLEDevice.deviceName.
                        SelectedGauge.DeviceAddress = SelectedGauge.BLEDevice.deviceAddress;
                        Gauge _Gauge = Gauge.Get().FirstOrDefault(x => x.DeviceAddress == SelectedGauge.BLEDevice.deviceAddress);
                        if (_Gauge != null)
                        {
                            if (string.IsNullOrWhiteSpace(_Gauge.GaugeName))
                            {
                                SelectedGauge.GaugeName = SelectedGauge.BLEDevice.deviceName;
                            }
                            else
                            {
                                SelectedGauge.GaugeName = _Gauge.GaugeName;
                            }
                        }
                        else
                        {
                            SelectedGauge.GaugeName = SelectedGauge.BLEDevice.deviceName;
                        }
                    }
                    else
                    {
                        // A gauge without a BLE device hides the data log and broadcasts
                        // "HideGaugeSettingsPanel" to Messenger listeners.
                        IsDataLogVisible = false;

                        Messenger.Default.Send<string>("HideGaugeSettingsPanel");
                    }
                }
                else
                {
                    // Clearing the selection also drops the maximized gauge view before the same
                    // hide message is sent. MeasurementTreeSelection relies on this when it sets
                    // SelectedGauge to null.
                    IsGaugeControlMaximized = false;

                    Messenger.Default.Send<string>("HideGaugeSettingsPanel");
                }
            }
        }

        /// <summary>
        /// Changing tabs has two side effects, applied only when the index actually changes: index
        /// 2 clears the plant selection, and an open dashboard edit view is closed.
        /// </summary>
        private int _SelectedMainTabIndex;
        public int SelectedMainTabIndex
        {
            get { return _SelectedMainTabIndex; }
            set
            {
                if (_SelectedMainTabIndex != value)
                {
                    _SelectedMainTabIndex = value;
                    OnPropertyChanged("SelectedMainTabIndex");

                    if (SelectedMainTabIndex == 2)
                    {
                        // Clearing SelectedPlant raises IsPlantSelected through that property's
                        // setter but leaves the old plant's Machines untouched.
                        SelectedPlant = null;
                    }
                    // Leaves edit mode first, then hides the edit window, so any tab switch ends
                    // dashboard editing.
                    if (dashboardEditView.IsVisible)
                    {
                        IsDashboardEditable = false;
                        dashboardEditView.Hide();
                    }
                }
            }
        }

        /// <summary>
        /// true when recording is running
        /// </summary>
        private bool _IsRecording;
        /// <summary>
        /// Starting and stopping recording drive the shared timer. Stopping does not halt the timer
        /// at once: stopTimer fires once after five seconds and halts it only if recording has not
        /// resumed by then.
        /// </summary>
        public bool IsRecording
        {
            get { return _IsRecording; }
            set
            {
                if (_IsRecording != value)
                {
                    _IsRecording = value;
                    OnPropertyChanged("IsRecording");

                    if (IsRecording == false)
                    {
                        // The grace timer is armed only when the recording timer is running.
                        // Re-attaching its handler after removing it keeps a single StopTimer_Tick
                        // subscription. A grace timer that is already enabled is not started again
                        // here.
                        if (timer.IsRunning)
                        {
                            stopTimer.Interval = new TimeSpan(0, 0, 0, 5);
                            stopTimer.Tick -= StopTimer_Tick;
                            stopTimer.Tick += StopTimer_Tick;
                            if (!stopTimer.IsEnabled)
                            {
                                stopTimer.Start();
                            }
                        }
                    }
                    else
                    {
                        // Starting recording starts the timer only in Continuous mode and only if
                        // it is not already running. Example: stop and restart within five
                        // seconds; the timer is still running, so Start is skipped, and the
                        // pending tick sees IsRecording true and leaves the timer alone.
                        if (!timer.IsRunning)
                        {
                            if (RecordingMode == RecordingMode.Continuous)
                                timer.Start();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One-shot handler for the grace period. It stops the recording timer only if recording is
        /// still off, then always stops stopTimer so it does not fire again.
        /// </summary>
        private void StopTimer_Tick(object sender, EventArgs e)
        {
            if (IsRecording == false)
            {
                timer.Stop(true);
            }
            stopTimer.Stop();
        }


        /// <summary>
        /// Private flag with no change notification.
        /// </summary>
        private bool CanWriteRealtimeLog { get; set; }


        /// <summary>
        /// Consulted only when IsRecording turns true. Changing the mode during a recording neither
        /// starts nor stops the timer.
        /// </summary>
        private RecordingMode _RecordingMode;
        public RecordingMode RecordingMode
        {
            get { return _RecordingMode; }
            set
            {
                if (_RecordingMode != value)
                {
                    _RecordingMode = value;
                    OnPropertyChanged("RecordingMode");
                }
            }
        }
        /// <summary>
        /// Stored and notified only; nothing in this file branches on it.
        /// </summary>
        private MeasurementModeSetFrom _MeasurementModeSetFrom;
        public MeasurementModeSetFrom MeasurementModeSetFrom
        {
            get { return _MeasurementModeSetFrom; }
            set
            {
                if (_MeasurementModeSetFrom != value)
                {
                    _MeasurementModeSetFrom = value;
                    OnPropertyChanged("MeasurementModeSetFrom");
                }
            }
        }

        /// <summary>
        /// Also raises IsFreeformPanel, because that flag is computed from this value.
        /// </summary>
        private PanelMode _PanelMode;
        public PanelMode PanelMode
        {
            get { return _PanelMode; }
            set
            {
                if (_PanelMode != value)
                {
                    _PanelMode = value;
                    OnPropertyChanged("PanelMode");
                    OnPropertyChanged("IsFreeformPanel");
                }
            }
        }

        /// <summary>
        /// True only for PanelMode.Freeform; every other mode gives false.
        /// </summary>
        public bool IsFreeformPanel
        {
            get { return PanelMode == PanelMode.Freeform; }
        }

        /// <summary>
        /// Also raises RecordingSummaryButtonText so the button label follows this flag.
        /// </summary>
        private bool _IsRecordingSummaryVisible;
        public bool IsRecordingSummaryVisible
        {
            get { return _IsRecordingSummaryVisible; }
            set
            {
                if (_IsRecordingSummaryVisible != value)
                {
                    _IsRecordingSummaryVisible = value;
                    OnPropertyChanged("IsRecordingSummaryVisible");

                    OnPropertyChanged("RecordingSummaryButtonText");
                }
            }
        }
        /// <summary>
        /// The label names the view the button switches to: "Gage Panels" while the summary is
        /// shown, "Recording Summary" otherwise.
        /// </summary>
        public string RecordingSummaryButtonText
        {
            get
            {
                return (IsRecordingSummaryVisible ? "Gage Panels" : "Recording Summary");
            }
        }


        /// <summary>
        /// Replacing the collection notifies; changes inside it rely on ObservableCollection's
        /// events.
        /// </summary>
        private ObservableCollection<Plant> _Plants;
        public ObservableCollection<Plant> Plants
        {
            get { return _Plants; }
            set
            {
                if (_Plants != value)
                {
                    _Plants = value;
                    OnPropertyChanged("Plants");
                }
            }
        }

        /// <summary>
        /// Derived from SelectedPlant; the SelectedPlant setter raises its notification.
        /// </summary>
        public bool IsPlantSelected
        {
            get
            {
                return SelectedPlant != null;
            }
        }
        /// <summary>
        /// Selecting a plant replaces its Machines with a fresh collection built from
        /// Models.Machine.Get(). The list is filtered to machines whose Plant.Id equals the plant's
        /// Id, so every machine returned there needs a non-null Plant. Setting null only notifies.
        /// </summary>
        private Plant _SelectedPlant;
        public Plant SelectedPlant
        {
            get { return _SelectedPlant; }
            set
            {
                if (_SelectedPlant != value)
                {
                    _SelectedPlant = value;
                    OnPropertyChanged("SelectedPlant");
                    OnPropertyChanged("IsPlantSelected");
                    if (SelectedPlant != null)
                    {
                        SelectedPlant.Machines = Models.Machine.Get().Where(x => x.Plant.Id == SelectedPlant.Id).ToList().ToObservableCollection();
                    }
                }
            }
        }
        /// <summary>
        /// Selecting a machine loads its gauge records, newest CreationTime first, and replaces the
        /// machine's GaugeRecords with them.
        /// </summary>
        private Models.Machine _SelectedMachine;
        public Models.Machine SelectedMachine
        {
            get { return _SelectedMachine; }
            set
            {
                if (_SelectedMachine != value)
                {
                    _SelectedMachine = value;
                    OnPropertyChanged("SelectedMachine");
                    OnPropertyChanged("IsMachineSelected");
                    if (SelectedMachine != null)
                    {
                        SelectedMachine.GaugeRecords = GaugeRecord.Get().Where(x => x.Machine.Id == SelectedMachine.Id).OrderByDescending(x => x.CreationTime).ToList().ToObservableCollection();

                        // In New measurement mode the add-record command runs right after the
                        // records are loaded, with a null parameter.
                        if (MeasurementMode == MeasurementMode.New)
                        {
                            ExecuteAddGaugeRecordCommand(null);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Derived from SelectedMachine; that setter raises the notification.
        /// </summary>
        public bool IsMachineSelected
        {
            get
            {
                return SelectedMachine != null;
            }
        }

        /// <summary>
        /// Also raises IsGaugeRecordSelected. MeasurementTreeSelection assigns this when a gauge
        /// record node is chosen.
        /// </summary>
        private Models.GaugeRecord _SelectedGaugeRecord;
        public Models.GaugeRecord SelectedGaugeRecord
        {
            get { return _SelectedGaugeRecord; }
            set
            {
                if (_SelectedGaugeRecord != value)
                {
                    _SelectedGaugeRecord = value;
                    OnPropertyChanged("SelectedGaugeRecord");
                    OnPropertyChanged("IsGaugeRecordSelected");
                }
            }
        }

        /// <summary>
        /// Setting a recorded gauge points every GaugeDetail in its GaugeDetails back at it, so
        /// each detail's Gauge refers to this instance. A non-null value must have a non-null
        /// GaugeDetails.
        /// </summary>
        private Gauge _SelectedGaugeRecorded;
        public Gauge SelectedGaugeRecorded
        {
            get { return _SelectedGaugeRecorded; }
            set
            {
                if (_SelectedGaugeRecorded != value)
                {
                    _SelectedGaugeRecorded = value;
                    OnPropertyChanged("SelectedGaugeRecorded");

                    if (SelectedGaugeRecorded != null)
                    {
                        foreach (GaugeDetail item in SelectedGaugeRecorded.GaugeDetails)
                        {
                            item.Gauge = SelectedGaugeRecorded;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The new record must not be null, and its Gauges must not be null either, because the
        /// setter subscribes to Gauges right after storing it. Only the new record's Gauges gets
        /// this subscription, and it keeps IsCenterAddGaugeButtonVisible in step as gauges are
        /// added or removed.
        /// </summary>
        private Models.GaugeRecord _GaugeRecord;
        public Models.GaugeRecord GaugeRecord
        {
            get { return _GaugeRecord; }
            set
            {
                if (_GaugeRecord != value)
                {
                    _GaugeRecord = value;

                    OnPropertyChanged("GaugeRecord");
                    OnPropertyChanged("IsCenterAddGaugeButtonVisible");
                    GaugeRecord.Gauges.CollectionChanged += Gauges_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Re-evaluates the center add-gauge button on any add, remove, reset or move in the
        /// current record's gauges.
        /// </summary>
        private void Gauges_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            OnPropertyChanged("IsCenterAddGaugeButtonVisible");
        }

        /// <summary>
        /// True only when a record is set and it has no gauges. Example: a new record with zero
        /// gauges gives true, the first added gauge makes it false, and a null record gives false.
        /// </summary>
        public bool IsCenterAddGaugeButtonVisible
        {
            get
            {
                if (GaugeRecord != null)
                {
                    if (!GaugeRecord.Gauges.Any())
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// The node's name is edited in place before notification: "(" and ")" are removed, so
        /// "Press (A)" becomes "Press A". Choosing a plant or machine also empties
        /// SelectedGaugeRecord.Gauges, so SelectedGaugeRecord must be set at that point.
        /// </summary>
        private object _MeasurementTreeSelection;
        public object MeasurementTreeSelection
        {
            get { return _MeasurementTreeSelection; }
            set
            {
                if (_MeasurementTreeSelection != value)
                {
                    _MeasurementTreeSelection = value;

                    if (_MeasurementTreeSelection is Plant)
                    {
                        Plant _Plant = _MeasurementTreeSelection as Plant;
                        _Plant.Name = _Plant.Name.Replace("(", "").Replace(")", "");
                        SelectedGaugeRecord.Gauges.Clear();
                    }
                    else if (_MeasurementTreeSelection is Models.Machine)
                    {
                        Models.Machine _Machine = _MeasurementTreeSelection as Models.Machine;
                        _Machine.Name = _Machine.Name.Replace("(", "").Replace(")", "");
                        SelectedGaugeRecord.Gauges.Clear();
                    }
                    else if (_MeasurementTreeSelection is Models.GaugeRecord)
                    {
                        Models.GaugeRecord gaugeRecord = _MeasurementTreeSelection as Models.GaugeRecord;
                        gaugeRecord.Name = gaugeRecord.Name.Replace("(", "").Replace(")", "");
                    }

                    OnPropertyChanged("MeasurementTreeSelection");

                    // A gauge record node triggers a busy state, then the record is reloaded with
                    // Models.GaugeRecord.GetById. The loaded record takes the parenthesis-free
                    // name from the tree node.
                    if (MeasurementTreeSelection is Models.GaugeRecord)
                    {
                        Models.GaugeRecord gaugeRecord = MeasurementTreeSelection as Models.GaugeRecord;

                        UIServices.SetBusyState();
                        SelectedGaugeRecord = Models.GaugeRecord.GetById(gaugeRecord);
                        SelectedGaugeRecord.Name = gaugeRecord.Name;
                        // Clearing SelectedGauge runs its null branch, which un-maximizes the
                        // gauge control and sends "HideGaugeSettingsPanel".
                        SelectedGauge = null;

                    }
                }
                // These are raised outside the equality check, so they fire even when the same
                // node is assigned again.
                OnPropertyChanged("CanEdit");
                OnPropertyChanged("CanDelete");
            }
        }
        /// <summary>
        /// Plants and machines can be edited; gauge records, null or any other node type cannot.
        /// </summary>
        public bool CanEdit
        {
            get
            {
                if (MeasurementTreeSelection is Plant || MeasurementTreeSelection is Models.Machine)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Deletion covers plants, machines and gauge records; null or any other selection gives
        /// false.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                if (MeasurementTreeSelection is Plant || MeasurementTreeSelection is Models.Machine || MeasurementTreeSelection is Models.GaugeRecord)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// True while any gauge is selected.
        /// </summary>
        public bool IsPlotEnabled
        {
            get
            {
                return SelectedGauge != null;
            }
        }

        /// <summary>
        /// Stored and notified only; the enum value records which caller showed the save view.
        /// </summary>
        private SaveShownFrom _SaveShownFrom;
        public SaveShownFrom SaveShownFrom
        {
            get { return _SaveShownFrom; }
            set
            {
                if (_SaveShownFrom != value)
                {
                    _SaveShownFrom = value;
                    OnPropertyChanged("SaveShownFrom");
                }
            }
        }



        /// <summary>
        /// The SelectedMachine setter reads this. Only New mode makes selecting a machine also add
        /// a gauge record.
        /// </summary>
        private MeasurementMode _MeasurementMode;
        public MeasurementMode MeasurementMode
        {
            get { return _MeasurementMode; }
            set
            {
                if (_MeasurementMode != value)
                {
                    _MeasurementMode = value;
                    OnPropertyChanged("MeasurementMode");
                }
            }
        }

        /// <summary>
        /// Written by the Settings setter from the activation codes. It can also be set directly,
        /// but the next Settings assignment recomputes it.
        /// </summary>
        private bool _ExportOptionVisible;
        public bool ExportOptionVisible
        {
            get { return _ExportOptionVisible; }
            set
            {
                if (_ExportOptionVisible != value)
                {
                    _ExportOptionVisible = value;
                    OnPropertyChanged("ExportOptionVisible");
                }
            }
        }

        /// <summary>
        /// Forced to false when SelectedGauge is set to null.
        /// </summary>
        private bool _IsGaugeControlMaximized = false;
        public bool IsGaugeControlMaximized
        {
            get { return _IsGaugeControlMaximized; }
            set
            {
                if (_IsGaugeControlMaximized != value)
                {
                    _IsGaugeControlMaximized = value;
                    OnPropertyChanged("IsGaugeControlMaximized");
                }
            }
        }

        /// <summary>
        /// Commands in this file are built on first read and cached in their backing field, so
        /// every later read returns the same instance. Each wraps only an execute delegate that
        /// forwards its parameter unchanged to the matching Execute method.
        /// </summary>
        private ICommand _OpenLastRecentDashboardCommand;
        public ICommand OpenLastRecentDashboardCommand
        {
            get
            {
                if (_OpenLastRecentDashboardCommand == null)
                {
                    _OpenLastRecentDashboardCommand = new RelayCommand(p => ExecuteOpenLastRecentDashboardCommand(p));
                }
                return _OpenLastRecentDashboardCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern; forwards its parameter to ExecuteOpenNewDashboardCommand.
        /// </summary>
        private ICommand _OpenNewDashboardCommand;
        public ICommand OpenNewDashboardCommand
        {
            get
            {
                if (_OpenNewDashboardCommand == null)
                {
                    _OpenNewDashboardCommand = new RelayCommand(p => ExecuteOpenNewDashboardCommand(p));
                }
                return _OpenNewDashboardCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern; the parameter passes through unchanged.
        /// </summary>
        private ICommand _RecentDashboardFavoriteChangedCommand;
        public ICommand RecentDashboardFavoriteChangedCommand
        {
            get
            {
                if (_RecentDashboardFavoriteChangedCommand == null)
                {
                    _RecentDashboardFavoriteChangedCommand = new RelayCommand(p => ExecuteRecentDashboardFavoriteChangedCommand(p));
                }
                return _RecentDashboardFavoriteChangedCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern; forwards to ExecuteDataLogSettingsCommand.
        /// </summary>
        private ICommand _DataLogSettingsCommand;
        public ICommand DataLogSettingsCommand
        {
            get
            {
                if (_DataLogSettingsCommand == null)
                {
                    _DataLogSettingsCommand = new RelayCommand(p => ExecuteDataLogSettingsCommand(p));
                }
                return _DataLogSettingsCommand;
            }
        }
        /// <summary>
        /// Same lazy pattern; forwards to ExecuteStartStopDataLogCommand.
        /// </summary>
        private ICommand _StartStopDataLogCommand;
        public ICommand StartStopDataLogCommand
        {
            get
            {
                if (_StartStopDataLogCommand == null)
                {
                    _StartStopDataLogCommand = new RelayCommand(p => ExecuteStartStopDataLogCommand(p));
                }
                return _StartStopDataLogCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern; forwards to ExecuteRefreshDataLogCommand.
        /// </summary>
        private ICommand _RefreshDataLogCommand;
        public ICommand RefreshDataLogCommand
        {
            get
            {
                if (_RefreshDataLogCommand == null)
                {
                    _RefreshDataLogCommand = new RelayCommand(p => ExecuteRefreshDataLogCommand(p));
                }
                return _RefreshDataLogCommand;
            }
        }
        /// <summary>
        /// Same lazy pattern; forwards to ExecuteSaveRecordingModeCommand.
        /// </summary>
        private ICommand _SaveRecordingModeCommand;
        public ICommand SaveRecordingModeCommand
        {
            get
            {
                if (_SaveRecordingModeCommand == null)
                {
                    _SaveRecordingModeCommand = new RelayCommand(p => ExecuteSaveRecordingModeCommand(p));
                }
                return _SaveRecordingModeCommand;
            }
        }

        /// <summary>
        /// Runs the same method that the SelectedPlotYGauge setter calls with null after a valid
        /// change.
        /// </summary>
        private ICommand _PopulatePlotCommand;
        public ICommand PopulatePlotCommand
        {
            get
            {
                if (_PopulatePlotCommand == null)
                {
                    _PopulatePlotCommand = new RelayCommand(p => ExecutePopulatePlotCommand(p));
                }
                return _PopulatePlotCommand;
            }
        }

        /// <summary>
        /// Runs the same method that the SelectedRealPlotYGauge setter calls with null after a
        /// valid change.
        /// </summary>
        private ICommand _PopulateRealPlotCommand;
        public ICommand PopulateRealPlotCommand
        {
            get
            {
                if (_PopulateRealPlotCommand == null)
                {
                    _PopulateRealPlotCommand = new RelayCommand(p => ExecutePopulateRealPlotCommand(p));
                }
                return _PopulateRealPlotCommand;
            }
        }
        /// <summary>
        /// Same lazy pattern; forwards to ExecuteBackgroundImageCommand.
        /// </summary>
        private ICommand _BackgroundImageCommand;
        public ICommand BackgroundImageCommand
        {
            get
            {
                if (_BackgroundImageCommand == null)
                {
                    _BackgroundImageCommand = new RelayCommand(p => ExecuteBackgroundImageCommand(p));
                }
                return _BackgroundImageCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern; forwards to ExecuteRemoveBackgroundImageCommand.
        /// </summary>
        private ICommand _RemoveBackgroundImageCommand;
        public ICommand RemoveBackgroundImageCommand
        {
            get
            {
                if (_RemoveBackgroundImageCommand == null)
                {
                    _RemoveBackgroundImageCommand = new RelayCommand(p => ExecuteRemoveBackgroundImageCommand(p));
                }
                return _RemoveBackgroundImageCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern; forwards to ExecuteControlStyleCommand.
        /// </summary>
        private ICommand _ControlStyleCommand;
        public ICommand ControlStyleCommand
        {
            get
            {
                if (_ControlStyleCommand == null)
                {
                    _ControlStyleCommand = new RelayCommand(p => ExecuteControlStyleCommand(p));
                }
                return _ControlStyleCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern; forwards to ExecutePanelStyleCommand.
        /// </summary>
        private ICommand _PanelStyleCommand;
        public ICommand PanelStyleCommand
        {
            get
            {
                if (_PanelStyleCommand == null)
                {
                    _PanelStyleCommand = new RelayCommand(p => ExecutePanelStyleCommand(p));
                }
                return _PanelStyleCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern; forwards to ExecuteSaveDataLogCommand.
        /// </summary>
        private ICommand _SaveDataLogCommand;
        public ICommand SaveDataLogCommand
        {
            get
            {
                if (_SaveDataLogCommand == null)
                {
                    _SaveDataLogCommand = new RelayCommand(p => ExecuteSaveDataLogCommand(p));
                }
                return _SaveDataLogCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern; forwards to ExecuteSwitchPanelFormCommand.
        /// </summary>
        private ICommand _SwitchPanelFormCommand;
        public ICommand SwitchPanelFormCommand
        {
            get
            {
                if (_SwitchPanelFormCommand == null)
                {
                    _SwitchPanelFormCommand = new RelayCommand(p => ExecuteSwitchPanelFormCommand(p));
                }
                return _SwitchPanelFormCommand;
            }
        }

        /// <summary>
        /// Same lazy pattern; the parameter passes through to ExecuteSetSettingsTabCommand
        /// unchanged.
        /// </summary>
        private ICommand _SetSettingsTabCommand;
        public ICommand SetSettingsTabCommand
        {
            get
            {
                if (_SetSettingsTabCommand == null)
                {
                    _SetSettingsTabCommand = new RelayCommand(p => ExecuteSetSettingsTabCommand(p));
                }
                return _SetSettingsTabCommand;
            }
        }

        /// <summary>
        /// Unlike the others, this command property's name has no Command suffix; it forwards to
        /// ExecuteSwitchSimulationMode.
        /// </summary>
        private ICommand _SwitchSimulationMode;
        public ICommand SwitchSimulationMode
        {
            get
            {
                if (_SwitchSimulationMode == null)
                {
                    _SwitchSimulationMode = new RelayCommand(p => ExecuteSwitchSimulationMode(p));
                }
                return _SwitchSimulationMode;
            }
        }

    }
}
