/*
 * Command handlers behind the main view model's device, data log, plot, styling and dashboard
 * actions. Most editing commands follow one pattern: they give a modal view a copy of the target
 * object, show the view, and copy fields back only when the view's IsSaved is true. Data log
 * commands work on SelectedGauge, which ExecuteShowDataLogCommand sets. They reach the device
 * through its BLEManager, passing the device's index in that manager's bleDevices list. Retrieved
 * logs come back through a callback that fills DataLogs. Plot commands turn gauge readings into
 * XYGraphLegend series, and the realtime plot keeps its series growing through collection-change
 * events. Most handlers report failures to HandleException instead of letting them propagate.
 */
using DevExpress.Xpf.Charts;
using Ixviro.Common;
using Ixviro.Models;
using Ixviro.SoftwareLog;
using Ixviro.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Windows_BLE;
using WPFCustomMessageBox;

using Timer = System.Threading.Timer;
namespace Ixviro.ViewModels
{
    public partial class MainViewModel : BindableBase
    {
        #region ExecuteCommands
        /// <summary>
        /// Opens the device settings dialog on copies, so bleDevice stays untouched unless the user
        /// saves. PreviousBLEDevice holds a second copy of the values as they were when the dialog
        /// opened. The nested fft object gets its own copy in both cases. On save, only the fields
        /// listed below are written back to bleDevice, one by one. Any other field the dialog may
        /// have changed on its copy is dropped.
        /// </summary>
        private void ExecuteDeviceSettingsCommand(object p, bool p_IsDisconnected = false)
        {
            try
            {
                // p is expected to be a BLEDevice. If it is anything else, the cast yields null
                // and the next dereference throws into the catch below.
                BLEDevice bleDevice = p as BLEDevice;
                DeviceSettingsView deviceSettingsView = new DeviceSettingsView();
                deviceSettingsView.BLEDevice = bleDevice.ShallowCopy();
                deviceSettingsView.BLEDevice.fft = bleDevice.fft.ShallowCopy();
                deviceSettingsView.PreviousBLEDevice = bleDevice.ShallowCopy();
                deviceSettingsView.PreviousBLEDevice.fft = bleDevice.fft.ShallowCopy();


                deviceSettingsView.ShowDialog();

                if (deviceSettingsView.IsSaved)
                {
                    bleDevice.dataRate = deviceSettingsView.BLEDevice.dataRate;
                    bleDevice.isLaserOn = deviceSettingsView.BLEDevice.isLaserOn;
                    bleDevice.w3Resolution = deviceSettingsView.BLEDevice.w3Resolution;
                    bleDevice.w9Sensitivity = deviceSettingsView.BLEDevice.w9Sensitivity;
                    bleDevice.w9Capacity = deviceSettingsView.BLEDevice.w9Capacity;
                    bleDevice.w2Command = deviceSettingsView.BLEDevice.w2Command;
                    bleDevice.workingMode = deviceSettingsView.BLEDevice.workingMode;
                    bleDevice.w5EncoderType = deviceSettingsView.BLEDevice.w5EncoderType;
                    bleDevice.bpCalibrationFactor = deviceSettingsView.BLEDevice.bpCalibrationFactor;
                    bleDevice.bpCalibrationIntercept = deviceSettingsView.BLEDevice.bpCalibrationIntercept;
                    bleDevice.blendicatorCalibrationFactor = deviceSettingsView.BLEDevice.blendicatorCalibrationFactor;
                    bleDevice.blendicatorCalibrationIntercept = deviceSettingsView.BLEDevice.blendicatorCalibrationIntercept;
                    bleDevice.blendicatorCosAngle = deviceSettingsView.BLEDevice.blendicatorCosAngle;
                    bleDevice.w10CapacityMin = deviceSettingsView.BLEDevice.w10CapacityMin;
                    bleDevice.w10CapacityMax = deviceSettingsView.BLEDevice.w10CapacityMax;
                    bleDevice.w10CalibrationFactor = deviceSettingsView.BLEDevice.w10CalibrationFactor;
                    bleDevice.w10CalibrationIntercept = deviceSettingsView.BLEDevice.w10CalibrationIntercept;
                    bleDevice.w10Unit = deviceSettingsView.BLEDevice.w10Unit;
                    bleDevice.w10SensorType = deviceSettingsView.BLEDevice.w10SensorType;

                    // Only the two index fields come back from the dialog. The actual sampling
                    // rate and data length are recomputed from those indexes, not copied.
                    bleDevice.fft.samplingRateIndex = deviceSettingsView.BLEDevice.fft.samplingRateIndex;
                    bleDevice.fft.dataLengthIndex = deviceSettingsView.BLEDevice.fft.dataLengthIndex;
                    // Each index step doubles the base value. For example, samplingRateIndex 2
                    // gives 250 * 2^2 = 1000, and dataLengthIndex 3 gives 256 * 2^3 = 2048.
                    bleDevice.fft.samplingRate = (int)(250 * Math.Pow(2, deviceSettingsView.BLEDevice.fft.samplingRateIndex));
                    bleDevice.fft.dataLength = (int)(256 * Math.Pow(2, deviceSettingsView.BLEDevice.fft.dataLengthIndex));
                }
            }
            catch (Exception ex)
            {
                // This catch pattern repeats across the file. It reports the exception together
                // with the declaring class's full name and the name of the method in the current
                // stack frame, then swallows it so the command returns normally.
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Creates a new device, named from its own address, and adds it to bleDevices. It then
        /// binds the device at once to any gauge that is waiting for that address.
        /// </summary>
        private void ExecuteAddDeviceCommand(object p)
        {
            try
            {
                BLEDevice device = new BLEDevice();
                device.deviceName = "Gage " + device.deviceAddress;
                device.displayName = device.deviceName;
                // In simulation mode there is no real radio, so battery level and signal strength
                // get random values in plausible ranges. The unit is fixed to millimetres.
                if (IsSimulationMode)
                {
                    device.batteryLevel = Globals.RandomInt(10, 100);
                    device.rssi = Globals.RandomInt(-80, -60);
                    device.unit = "mm";
                    device.isManagerSelected = false;
                }
                bleDevices.Add(device);
                AutoConnectDeviceToPanel(device);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Runs after the gauge source selection changes. Without an active license, the Remote
        /// source is reverted to USBDongle and a subscription dialog explains why. Any other source
        /// is left as chosen.
        /// </summary>
        private void ExecuteGaugeSourceChangedCommand(object p)
        {
            try
            {
                if (Globals.MainViewModel.IsLicenseActive == false)
                {
                    if (SelectedGaugeSource == GaugeSourceEnum.Remote)
                    {
                        SelectedGaugeSource = GaugeSourceEnum.USBDongle;
                        ContactUsView contactUsView = new ContactUsView();
                        contactUsView.TitleMessage = "Subscription Required";
                        contactUsView.Message = "Connecting remote devices is an advanced feature requiring active MultiGage Premium subscription.";
                        contactUsView.ShowDialog();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Asks the selected gauge's device for its stored data log. The passcode check comes
        /// first, and a cancelled or failed check leaves every flag unchanged. IsRetrievingDataLog
        /// stays true until the raw-data callback reports completion.
        /// </summary>
        private void ExecuteShowDataLogReadingsCommand(object p)
        {
            try
            {
                if (ValidatePasscode() == false)
                {
                    return;
                }
                IsRetrievingDataLog = true;
                IsDataLogListVisible = true;
                if (SelectedGauge.BLEDevice.BLEManager != null)
                {
                    // Removing the handler before adding it keeps exactly one subscription,
                    // however often this command runs. Without this, each repeated request would
                    // fire the callback once more per earlier call.
                    SelectedGauge.BLEDevice.BLEManager.BPDataLogRawDataUpdatedCallback -= BLEManager_BPDataLogRawDataUpdatedCallback;
                    SelectedGauge.BLEDevice.BLEManager.BPDataLogRawDataUpdatedCallback += BLEManager_BPDataLogRawDataUpdatedCallback;
                    int DeviceIndex = SelectedGauge.BLEDevice.BLEManager.bleDevices.IndexOf(SelectedGauge.BLEDevice);
                    // The raw data list is reset before the request is sent, so the callback
                    // builds DataLogs only from the new transfer.
                    SelectedGauge.BLEDevice.BLEManager.BPLogResetRawDataList(DeviceIndex);
                    SelectedGauge.BLEDevice.BLEManager.BPLogRequestData(DeviceIndex);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Invoked by a BLEManager once a data log transfer has arrived. The manager is found by
        /// its tag and the device by its index in that manager's list. The model name decides the
        /// parser: models containing "BP2-" or "BPLR" use GetDataLog, and every other model uses
        /// GetBMDDataLog.
        /// </summary>
        private void BLEManager_BPDataLogRawDataUpdatedCallback(int ManagerTag, int DeviceIndex)
        {
            BLEManager BLEManager = GetBLEManagerByTag(ManagerTag);
            BLEDevice BLEDevice = BLEManager.bleDevices[DeviceIndex];

            if (BLEDevice.deviceModel.Contains("BP2-") || BLEDevice.deviceModel.Contains("BPLR"))
            {
                DataLogs = BLEDevice.GetDataLog();
            }
            else
            {
                DataLogs = BLEDevice.GetBMDDataLog();
            }

            IsRetrievingDataLog = false;
        }
        /// <summary>
        /// Makes the data log panel visible for the gauge passed in. It also sets SelectedGauge,
        /// which the passcode, start/stop, settings, refresh and retrieval commands all read. Logs
        /// from a previously shown gauge are cleared so they are not shown against this one.
        /// </summary>
        private void ExecuteShowDataLogCommand(object p)
        {
            try
            {
                SelectedGauge = p as Gauge;
                IsDataLogVisible = true;
                if (DataLogs != null)
                {
                    DataLogs.Clear();
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Hides both the data log panel and its reading list. DataLogs and SelectedGauge are left
        /// as they are.
        /// </summary>
        private void ExecuteHideDataLogCommand(object p)
        {
            try
            {
                IsDataLogVisible = false;
                IsDataLogListVisible = false;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Rebuilds the realtime plot series from GaugeRecord, using every gauge with
        /// IsRealPlotSelected set. If the Y gauge has no readings, each reading is plotted against
        /// its creation time. Otherwise, readings are paired by index with the Y gauge's readings.
        /// </summary>
        private void ExecutePopulateRealPlotCommand(object p)
        {
            try
            {
                if (SelectedRealPlotYGauge == null)
                {
                    return;
                }

                List<XYGraphLegend> xyGraphLegends = new List<XYGraphLegend>();
                // In time mode each selected gauge contributes all of its readings. The chart
                // switches to a DateTime argument scale, and the crosshair label shows time and
                // reading to five decimals.
                if (SelectedRealPlotYGauge.GaugeDetailsCount == 0)
                {
                    RealArgumentScaleType = ScaleType.DateTime;
                    RealPlotCrosshairLabel = "Time: {A}; Reading: {V:N5}";

                    foreach (Gauge gauge in GaugeRecord.Gauges)
                    {
                        if (gauge.IsRealPlotSelected == true)
                        {
                            XYGraphLegend xYGraphLegend = new XYGraphLegend() { LegendName = gauge.GaugeName };
                            xYGraphLegend.XYGraphPoints = new ObservableCollection<XYGraphPoint>();

                            foreach (GaugeDetail GaugeDetail in gauge.GaugeDetails)
                            {
                                XYGraphPoint xYGraphPoint = new XYGraphPoint();
                                
                                xYGraphPoint.ReadingX = GaugeDetail.Reading;
                                xYGraphPoint.ReadingY = GaugeDetail.CreationTime;
                                xYGraphLegend.XYGraphPoints.Add(xYGraphPoint);
                            }
                            xyGraphLegends.Add(xYGraphLegend);
                        }
                    }
                }
                else
                {
                    RealArgumentScaleType = ScaleType.Numerical;
                    RealPlotCrosshairLabel = SelectedRealPlotYGauge.DisplayGaugeName + ": {A}; Reading: {V:N5}";

                    // Pairing by index needs every series to have the i-th reading. The loop
                    // length is therefore the smallest detail count among the selected gauges and
                    // the Y gauge. For example, selected gauges with 5 and 3 readings and a Y
                    // gauge with 4 give a length of 3.
                    Gauge shortestGauge = null;

                    foreach (Gauge gauge in GaugeRecord.Gauges)
                    {
                        if (gauge.IsRealPlotSelected == true)
                        {
                            if (shortestGauge == null || gauge.GaugeDetails.Count < shortestGauge.GaugeDetails.Count)
                            {
                                shortestGauge = gauge;
                            }
                        }
                    }

                    if (shortestGauge != null && SelectedRealPlotYGauge != null)
                    {
                        if (SelectedRealPlotYGauge.GaugeDetails.Count < shortestGauge.GaugeDetails.Count)
                        {
                            shortestGauge = SelectedRealPlotYGauge;
                        }
                    }

                    // If no gauge is selected for the realtime plot, shortestGauge stays null and
                    // an empty series list is published.
                    if (shortestGauge != null)
                    {
                        foreach (Gauge gauge in GaugeRecord.Gauges)
                        {
                            if (gauge.IsRealPlotSelected == true)
                            {
                                XYGraphLegend xYGraphLegend = new XYGraphLegend() { LegendName = gauge.GaugeName };
                                xYGraphLegend.XYGraphPoints = new ObservableCollection<XYGraphPoint>();

                                // Walking i downwards while inserting at position 0 leaves the
                                // points in ascending index order. Point k pairs the gauge's
                                // reading k with the Y gauge's reading k.
                                for (int i = shortestGauge.GaugeDetails.Count - 1; i >= 0; i--)
                                {
                                    GaugeDetail GaugeDetail = gauge.GaugeDetails[i];
                                    XYGraphPoint xYGraphPoint = new XYGraphPoint();
                                    xYGraphPoint.ReadingX = GaugeDetail.Reading;
                                    xYGraphPoint.ReadingY = SelectedRealPlotYGauge.GaugeDetails[i].Reading;
                                    xYGraphLegend.XYGraphPoints.Insert(0, xYGraphPoint);
                                }
                                xyGraphLegends.Add(xYGraphLegend);
                            }
                        }
                    }
                }


                // The series are published as an observable collection.
                // GaugeDetails_CollectionChanged later finds legends in it by name and appends
                // points as new readings arrive.
                RealtimeXYGraphLegends = xyGraphLegends.ToObservableCollection();

                // Every gauge is subscribed, not only the plotted ones. The handler ignores
                // readings whose gauge has no legend of the same name. The remove-then-add pair
                // keeps one subscription per gauge across rebuilds.
                foreach (Gauge gauge in GaugeRecord.Gauges)
                {
                    gauge.GaugeDetails.CollectionChanged -= GaugeDetails_CollectionChanged;
                    gauge.GaugeDetails.CollectionChanged += GaugeDetails_CollectionChanged;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Extends the realtime plot as readings are added. Each new GaugeDetail goes to the legend
        /// named after its gauge. The Y value follows the same mode rule as the full rebuild.
        /// Removals and resets are ignored because only NewItems is read.
        /// </summary>
        private void GaugeDetails_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is GaugeDetail gaugeDetail)
                    {
                        XYGraphLegend graphLegend = RealtimeXYGraphLegends.FirstOrDefault(x => x.LegendName == gaugeDetail.Gauge.GaugeName);
                        if (graphLegend != null)
                        {
                            XYGraphPoint xYGraphPoint = new XYGraphPoint();
                            xYGraphPoint.ReadingX = gaugeDetail.Reading;
                            // In numeric mode the new reading is paired with the Y gauge's most
                            // recent reading, not with the reading at the same index.
                            if (SelectedRealPlotYGauge.GaugeDetailsCount == 0)
                            {
                                xYGraphPoint.ReadingY = gaugeDetail.CreationTime;
                            }
                            else
                            {
                                xYGraphPoint.ReadingY = SelectedRealPlotYGauge.GaugeDetails.Last().Reading;
                            }
                            graphLegend.XYGraphPoints.Add(xYGraphPoint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the series for the recorded-data plot from SelectedGaugeRecord, using gauges with
        /// IsSelected set. It applies the same time-or-index pairing as the realtime plot, but it
        /// subscribes to nothing. If no Y gauge is chosen, it falls back to the first entry of
        /// PlotYGauges. With no Y gauge or no record, it returns and leaves XYGraphLegends
        /// unchanged.
        /// </summary>
        private void ExecutePopulatePlotCommand(object p)
        {
            try
            {
                if (SelectedPlotYGauge == null)
                {
                    SelectedPlotYGauge = PlotYGauges.FirstOrDefault();
                }
                if (SelectedPlotYGauge == null)
                {
                    return;
                }
                if (SelectedGaugeRecord == null)
                {
                    return;
                }
                List<XYGraphLegend> xyGraphLegends = new List<XYGraphLegend>();
                // A Y gauge with no readings means time mode: every reading of each selected gauge
                // is plotted against its creation time.
                if (SelectedPlotYGauge.GaugeDetailsCount == 0)
                {
                    ArgumentScaleType = ScaleType.DateTime;

                    foreach (Gauge gauge in SelectedGaugeRecord?.Gauges)
                    {
                        if (gauge.IsSelected == true)
                        {
                            XYGraphLegend xYGraphLegend = new XYGraphLegend() { LegendName = gauge.GaugeName };
                            xYGraphLegend.XYGraphPoints = new ObservableCollection<XYGraphPoint>();

                            foreach (GaugeDetail GaugeDetail in gauge.GaugeDetails)
                            {
                                XYGraphPoint xYGraphPoint = new XYGraphPoint();
                                
                                xYGraphPoint.ReadingX = GaugeDetail.Reading;
                                xYGraphPoint.ReadingY = GaugeDetail.CreationTime;
                                xYGraphLegend.XYGraphPoints.Add(xYGraphPoint);
                            }
                            xyGraphLegends.Add(xYGraphLegend);
                        }
                    }
                }
                else
                {
                    ArgumentScaleType = ScaleType.Numerical;

                    // As in the realtime plot, the pair count is the smallest reading count among
                    // the selected gauges and the Y gauge. This keeps both index lookups below it
                    // in range.
                    Gauge shortestGauge = null;

                    foreach (Gauge gauge in SelectedGaugeRecord?.Gauges)
                    {
                        if (gauge.IsSelected == true)
                        {
                            if (shortestGauge == null || gauge.GaugeDetails.Count < shortestGauge.GaugeDetails.Count)
                            {
                                shortestGauge = gauge;
                            }
                        }
                    }

                    if (shortestGauge != null && SelectedPlotYGauge != null)
                    {
                        if (SelectedPlotYGauge.GaugeDetails.Count < shortestGauge.GaugeDetails.Count)
                        {
                            shortestGauge = SelectedPlotYGauge;
                        }
                    }

                    if (shortestGauge != null)
                    {
                        foreach (Gauge gauge in SelectedGaugeRecord?.Gauges)
                        {
                            if (gauge.IsSelected == true)
                            {
                                XYGraphLegend xYGraphLegend = new XYGraphLegend() { LegendName = gauge.GaugeName };
                                xYGraphLegend.XYGraphPoints = new ObservableCollection<XYGraphPoint>();

                                for (int i = shortestGauge.GaugeDetails.Count - 1; i >= 0; i--)
                                {
                                    GaugeDetail GaugeDetail = gauge.GaugeDetails[i];
                                    XYGraphPoint xYGraphPoint = new XYGraphPoint();
                                    xYGraphPoint.ReadingX = GaugeDetail.Reading;
                                    xYGraphPoint.ReadingY = SelectedPlotYGauge.GaugeDetails[i].Reading;
                                    xYGraphLegend.XYGraphPoints.Insert(0, xYGraphPoint);
                                }
                                xyGraphLegends.Add(xYGraphLegend);
                            }
                        }
                    }
                }


                // A plain list is assigned here. Unlike the realtime series, this plot is rebuilt
                // as a whole each time the command runs.
                XYGraphLegends = xyGraphLegends;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }


        /// <summary>
        /// Links a device to every gauge that has no device yet and whose stored DeviceAddress
        /// matches the device's address. Gauges that are already bound keep their device. Several
        /// unbound gauges with the same address all receive the same device.
        /// </summary>
        public void AutoConnectDeviceToPanel(BLEDevice p_BLEDevice)
        {
            try
            {
                foreach (Gauge gauge in GaugeRecord.Gauges)
                {
                    if (gauge.BLEDevice == null)
                    {
                        if (gauge.DeviceAddress == p_BLEDevice.deviceAddress)
                        {
                            gauge.BLEDevice = p_BLEDevice;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Lets the user restyle a control through a deep copy, so cancelling leaves the original
        /// untouched. On save, only the six appearance properties below are copied back.
        /// </summary>
        private void ExecuteControlStyleCommand(object p)
        {
            try
            {
                ControlState controlState = p as ControlState;
                ControlStyleView controlStyleView = new ControlStyleView();
                controlStyleView.ControlState = controlState.DeepCopy();
                controlStyleView.ShowDialog();
                if (controlStyleView.IsSaved)
                {
                    controlState.Background = controlStyleView.ControlState.Background;
                    controlState.FontColor = controlStyleView.ControlState.FontColor;
                    controlState.Padding = controlStyleView.ControlState.Padding;
                    controlState.BorderColor = controlStyleView.ControlState.BorderColor;
                    controlState.BorderThickness = controlStyleView.ControlState.BorderThickness;
                    controlState.CornerRadius = controlStyleView.ControlState.CornerRadius;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Starts or stops logging on the selected gauge's device, depending on whether its log
        /// status is Idle. Both directions pass the passcode check and then ask for confirmation.
        /// Starting first clears the data already stored on the device.
        /// </summary>
        private void ExecuteStartStopDataLogCommand(object p)
        {
            try
            {
                int DeviceIndex = SelectedGauge.BLEDevice.BLEManager.bleDevices.IndexOf(SelectedGauge.BLEDevice);
                if (ValidatePasscode() == false)
                {
                    return;
                }
                if (SelectedGauge.BLEDevice.bpLogStatus == BPDataLogStatus.Idle)
                {
                    if (CustomMessageBox.Show("Starting new data logging session will erase previously recorded data. Do you want to continue?", "Confirm", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                    {
                        return;
                    }
                    SelectedGauge.BLEDevice.BLEManager.BPLogClearData(DeviceIndex);
                    // The reset of the end time and the start of logging run on thread-pool
                    // timers, not inline. They are delayed by two and four connection intervals,
                    // so the reset reaches the device before logging starts. With connInterval 30,
                    // for example, they fire after 60 ms and 120 ms.
                    SelectedGauge.BLEDevice.isStartingDataLog = true;
                    // The timer variable is declared before it is assigned so the callback can
                    // capture it. The one-shot timer then disposes itself after its single run,
                    // since Timeout.Infinite disables any repeat.
                    Timer timer = null;
                    timer = new Timer((obj) =>
                    {
                        SelectedGauge.BLEDevice.BLEManager.BPLogResetEndTime(DeviceIndex);
                        timer.Dispose();
                    }, null, (int)(SelectedGauge.BLEDevice.connInterval * 2), Timeout.Infinite);


                    Timer timer1 = null;
                    timer1 = new Timer((obj) =>
                    {
                        SelectedGauge.BLEDevice.BLEManager.BPLogStartLogging(DeviceIndex);
                        timer1.Dispose();
                    }, null, (int)(SelectedGauge.BLEDevice.connInterval * 4), Timeout.Infinite);
                }
                else
                {
                    if (CustomMessageBox.Show("Do you want to stop data logging?", "Confirm", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                    {
                        return;
                    }
                    SelectedGauge.BLEDevice.BLEManager.BPLogStopLogging(DeviceIndex);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Returns true at once when the device has no passcode enabled, unless
        /// p_BypassPasscodeState forces the prompt. Otherwise it keeps showing the passcode dialog
        /// until the entry matches bpLogPasscode, which returns true, or the user cancels, which
        /// returns false. Each wrong entry brings a warning and a fresh dialog.
        /// </summary>
        public bool ValidatePasscode(bool p_BypassPasscodeState = false)
        {
            if (SelectedGauge.BLEDevice.bpLogIsPasscodeEnabled || p_BypassPasscodeState)
            {
                while (true)
                {
                    ValidateDataLogPasscodeView validateDataLogPasscodeView = new ValidateDataLogPasscodeView();
                    validateDataLogPasscodeView.ShowDialog();
                    if (validateDataLogPasscodeView.IsSaved == false)
                    {
                        return false;
                    }
                    // The entry is compared as an integer. Text that does not parse makes
                    // Convert.ToInt32 throw, and the exception reaches the calling command's
                    // catch.
                    if (Convert.ToInt32(validateDataLogPasscodeView.EnteredPassword) != SelectedGauge.BLEDevice.bpLogPasscode)
                    {
                        CustomMessageBox.Show("You have entered invalid Passcode", "Invalid Passcode", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    }
                    else
                    {
                        break;
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Edits the log rate, record type and record mode on a throwaway BLEDevice that carries
        /// only those fields and the model. The real device object is never handed to the dialog.
        /// </summary>
        private void ExecuteDataLogSettingsCommand(object p)
        {
            try
            {
                DataLogSettingsView dataLogSettingsView = new DataLogSettingsView();
                dataLogSettingsView.BLEDevice = new BLEDevice() { bpLogRate = SelectedGauge.BLEDevice.bpLogRate, bpLogRecordType = SelectedGauge.BLEDevice.bpLogRecordType, bpLogRecordMode = SelectedGauge.BLEDevice.bpLogRecordMode, deviceModel = SelectedGauge.BLEDevice.deviceModel };
                dataLogSettingsView.skipSetPassword = true;
                dataLogSettingsView.ShowDialog();
                if (dataLogSettingsView.IsSaved)
                {
                    int DeviceIndex = SelectedGauge.BLEDevice.BLEManager.bleDevices.IndexOf(SelectedGauge.BLEDevice);
                    // The new configuration is sent to the device before the local fields are
                    // updated. If the byte conversions or the send throw, the local values keep
                    // the old settings. Convert.ToByte throws for values outside 0 to 255.
                    SelectedGauge.BLEDevice.BLEManager.BPLogUpdateConfig(DeviceIndex, Convert.ToByte(dataLogSettingsView.BLEDevice.bpLogRate), Convert.ToByte(dataLogSettingsView.BLEDevice.bpLogRecordType), Convert.ToByte(dataLogSettingsView.BLEDevice.bpLogRecordMode));
                    SelectedGauge.BLEDevice.bpLogRate = dataLogSettingsView.BLEDevice.bpLogRate;
                    SelectedGauge.BLEDevice.bpLogRecordType = dataLogSettingsView.BLEDevice.bpLogRecordType;
                    SelectedGauge.BLEDevice.bpLogRecordMode = dataLogSettingsView.BLEDevice.bpLogRecordMode;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }



        /// <summary>
        /// Reopens the layout saved as LastDashboardLayout.mff under Globals.BasePath. If
        /// Settings.Activations holds an entry with the code tested here, the license check is
        /// skipped. Otherwise an inactive license shows the subscription dialog and returns.
        /// </summary>
        private void ExecuteOpenLastRecentDashboardCommand(object p)
        {
            try
            {
                if (Settings.Activations.Any(x => x.Code == "EV-4215611") == false)
                {
                    if (Globals.MainViewModel.IsLicenseActive == false)
                    {
                        ContactUsView contactUsView = new ContactUsView();
                        contactUsView.TitleMessage = "Subscription Required";
                        contactUsView.Message = "Open last dashboard requires active MultiGage Premium subscription.";
                        contactUsView.ShowDialog();
                        return;
                    }
                }

                OpenDashbaord(Globals.BasePath + "\\LastDashboardLayout.mff");
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Runs after a recent dashboard's favorite flag is toggled. Without an active license, the
        /// flag is forced back to false. Otherwise at most one dashboard stays favorite, because
        /// marking one clears the flag on every other dashboard and saves each change through
        /// Update.
        /// </summary>
        private void ExecuteRecentDashboardFavoriteChangedCommand(object p)
        {
            try
            {
                RecentDashboard CurrentDashboard = p as RecentDashboard;


                if (Globals.MainViewModel.IsLicenseActive == false)
                {
                    CurrentDashboard.IsFavorite = false;
                    ContactUsView contactUsView = new ContactUsView();
                    contactUsView.TitleMessage = "Subscription Required";
                    contactUsView.Message = "Setting dashboard to favorite requires active MultiGage Premium subscription.";
                    contactUsView.ShowDialog();
                    return;
                }

                if (CurrentDashboard.IsFavorite == true)
                {
                    foreach (RecentDashboard recentDashboard in RecentDashboards)
                    {
                        if (recentDashboard.Equals(CurrentDashboard) == false)
                        {
                            if (recentDashboard.IsFavorite == true)
                            {
                                recentDashboard.IsFavorite = false;
                                recentDashboard.Update();
                            }
                        }
                    }
                }

                CurrentDashboard.Update();
                // Duplicate entries for a file path collapse to the last one in the list. The
                // result is sorted by LastOpened and then re-sorted by IsFavorite. Because LINQ
                // ordering is stable, the favorite comes first and the rest keep newest-first
                // order. For example, A(Mon), B(Wed, favorite) and C(Tue) become B, C, A.
                RecentDashboards = RecentDashboards.GroupBy(d => d.FilePath).Select(y => y.Last()).OrderByDescending(z => z.LastOpened).OrderByDescending(x => x.IsFavorite).ToList().ToObservableCollection();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Only sets IsDashboardLoaded. Whatever reacts to that property is responsible for showing
        /// the new dashboard.
        /// </summary>
        private void ExecuteOpenNewDashboardCommand(object p)
        {
            try
            {
                IsDashboardLoaded = true;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }





        /// <summary>
        /// Asks the selected gauge's manager to refresh the stored log length for this device. It
        /// does not check the passcode or show a dialog.
        /// </summary>
        private void ExecuteRefreshDataLogCommand(object p)
        {
            try
            {
                int DeviceIndex = SelectedGauge.BLEDevice.BLEManager.bleDevices.IndexOf(SelectedGauge.BLEDevice);
                SelectedGauge.BLEDevice.BLEManager.BPLogUpdateDataLength(DeviceIndex);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Panel counterpart of the control style command. A deep copy is edited, and the six panel
        /// appearance properties are copied back only on save.
        /// </summary>
        private void ExecutePanelStyleCommand(object p)
        {
            try
            {
                PanelState panelState = p as PanelState;
                PanelStyleView panelStyleView = new PanelStyleView();
                panelStyleView.PanelState = panelState.DeepCopy();
                panelStyleView.ShowDialog();
                if (panelStyleView.IsSaved)
                {
                    panelState.Background = panelStyleView.PanelState.Background;
                    panelState.Margin = panelStyleView.PanelState.Margin;
                    panelState.BorderColor = panelStyleView.PanelState.BorderColor;
                    panelState.BorderThickness = panelStyleView.PanelState.BorderThickness;
                    panelState.CornerRadius = panelStyleView.PanelState.CornerRadius;
                    panelState.HasShadow = panelStyleView.PanelState.HasShadow;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Warns and stops when DataLogs is null or empty. Otherwise it hands off to the shared
        /// save flow, marked as coming from the data log.
        /// </summary>
        private void ExecuteSaveDataLogCommand(object p)
        {
            try
            {
                if (DataLogs == null || DataLogs.Any() == false)
                {
                    CustomMessageBox.Show("There are no Data Logs to save", "Empty Logs", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                    return;
                }
                ExecuteSelectDataSavingInNewCommand(null, SaveShownFrom.DataLog);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Saves the recording mode under the "RecordingMode" registry value as the decimal text of
        /// its enum number.
        /// </summary>
        private void ExecuteSaveRecordingModeCommand(object p)
        {
            try
            {
                RecordingMode RecordingMode = (RecordingMode)p;
                Globals.WriteRegistryPropertyValue("RecordingMode", Convert.ToInt32(RecordingMode).ToString());
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Lets the user pick a JPG or PNG file and stores it as bytes in BackgroundImageArray.
        /// Cancelling the dialog leaves the current background as it is.
        /// </summary>
        private void ExecuteBackgroundImageCommand(object p)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
                OpenFileDialog.Filter = "Image files (*.jpg, *.jpeg, *.png)|*.jpg; *.jpeg; *.png";
                OpenFileDialog.FilterIndex = 2;
                OpenFileDialog.RestoreDirectory = true;
                if (OpenFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The image is disposed once converted. System.Drawing keeps a file opened
                    // with FromFile locked until the image is disposed, so this releases the file.
                    using (System.Drawing.Image BackgroundImage = System.Drawing.Image.FromFile(OpenFileDialog.FileName))
                        BackgroundImageArray = Globals.imageToByteArray(BackgroundImage);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Clears the background image only after a Yes answer. Any other answer leaves
        /// BackgroundImageArray as it is.
        /// </summary>
        private void ExecuteRemoveBackgroundImageCommand(object p)
        {
            try
            {
                if (CustomMessageBox.Show("Are you sure you want to remove background image?", "Remvoe background?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != System.Windows.MessageBoxResult.Yes)
                {
                    return;
                }
                BackgroundImageArray = null;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Writes the current dashboard layout back to the file at
        /// CurrentDashboardLayoutFileLocation.
        /// </summary>
        private void ExecuteExportDashboardToCurrentLayoutCommand(object p)
        {
            try
            {
                ExportDashboardLayoutToFile(CurrentDashboardLayoutFileLocation);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion
    }
}
