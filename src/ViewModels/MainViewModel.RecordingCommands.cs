/*
 * Handles the dashboard's user commands on the main view model: adding machines, saving a gauge
 * recording through a save dialog, moving between the data-saving and edit-measurement tabs,
 * exporting records to CSV, removing, zeroing and clearing gauges, and starting or stopping
 * recording. The handlers share view-model state such as GaugeRecord, SelectedPlant,
 * SelectedMachine, SaveShownFrom, TabInNew and SelectedMainTabIndex, so call order matters. For
 * example, ExecuteSelectDataSavingInNewCommand sets SaveShownFrom, and
 * ExecuteAddGaugeRecordCommand later branches on it. Every Execute handler wraps its body in
 * try/catch and reports failures to HandleException.FoundException with the type and method name.
 * The three timer handlers at the end, and ExecuteRecordCommand in single-reading mode, all call
 * RecordReading.
 */
using GalaSoft.MvvmLight.Messaging;
using Ixviro.Common;
using Ixviro.Helpers;
using Ixviro.Models;
using Ixviro.SoftwareLog;
using Ixviro.Views;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using WPFCustomMessageBox;
using System.Windows;
using Windows_BLE;

namespace Ixviro.ViewModels
{
    public partial class MainViewModel : BindableBase
    {
        #region Commands
        #region Add Machine        
        /// <summary>
        /// Opens a MachineView dialog whose new machine is already linked to SelectedPlant. The
        /// machine is added to the plant's Machines and made current only when the dialog reports
        /// IsSaved. Cancelling the dialog leaves the plant and the selection unchanged.
        /// </summary>
        private void ExecuteAddMachineCommand(object p)
        {
            try
            {
                // Without a selected plant there is nothing to attach the machine to, so the
                // dialog is never opened.
                if (SelectedPlant == null)
                {
                    CustomMessageBox.Show("Select a plant to add machine for.", "Plant not selected", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                MachineView machineView = new MachineView();
                machineView.Machine.Plant = SelectedPlant;
                machineView.ShowDialog();

                if (machineView.IsSaved)
                {
                    SelectedPlant.Machines.Add(machineView.Machine);
                    SelectedMachine = machineView.Machine;
                }
            }
            catch (Exception ex)
            {
                // The method name comes from frame 0 of a fresh StackTrace, which is this method
                // itself. The same reporting pattern is repeated in every catch block below.
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        #endregion
        #region Add Gage Recording

        /// <summary>
        /// This is async void, so callers cannot await it. Because the try block encloses the
        /// awaits, exceptions thrown after an await still reach the catch below. There are three
        /// outcomes by SaveShownFrom. DataLog builds a separate record from DataLogs. Measurement
        /// does nothing beyond the Id reset. Any other value opens the save dialog for the current
        /// GaugeRecord.
        /// </summary>
        private async void ExecuteAddGaugeRecordCommand(object p)
        {
            // Below code just adds new id so saved details doesn't replaced by old records.
            try
            {
                // The Id reset runs on the current GaugeRecord in every branch. This includes
                // DataLog, which then saves a different record, and Measurement, which stops here.
                GaugeRecord.Id = 0;
                foreach (Gauge gauge in GaugeRecord.Gauges)
                {
                    gauge.Id = 0;
                    foreach (GaugeDetail gaugeDetail in gauge.GaugeDetails)
                    {
                        gaugeDetail.Id = 0;
                    }
                }

                if (SaveShownFrom == SaveShownFrom.DataLog)
                {
                    // Prepare record
                    GaugeRecord.DeleteBackup();
                    GaugeRecord gaugeRecord = new GaugeRecord();
                    string deviceNameConcatenation = "";
                    // The suffix keeps the two gauge names distinct for BP2- models. For example,
                    // device "Gage A" becomes "Gage A Pressure" and "Gage A Temperature". Other
                    // models give "Gage A" and "Gage A Temperature". Only the pressure gauge takes
                    // the device's log unit.
                    if (SelectedGauge.BLEDevice.deviceModel.Contains("BP2-"))
                    {
                        deviceNameConcatenation = " Pressure";
                    }
                    // TempGaugeId 1 and 2 tag the two gauges. Each value is copied onto that
                    // gauge's details before they are written below.
                    Gauge pressureGauge = new Gauge() { GaugeName = SelectedGauge.DeviceName + deviceNameConcatenation, TempGaugeId = 1, Unit = SelectedGauge.BLEDevice.bmdLogUnit };
                    Gauge temperatureGauge = new Gauge() { GaugeName = SelectedGauge.DeviceName + " Temperature", TempGaugeId = 2 };
                    gaugeRecord.Machine = SelectedMachine;
                    // The loop runs over a ToList snapshot of DataLogs. PressureReading is read
                    // with .Value for every entry, while a temperature reading is added only when
                    // present.
                    foreach (DataLogReading dataLog in DataLogs.ToList())
                    {
                        pressureGauge.AddReading(dataLog.PressureReading.Value, dataLog.TimeStampDate, true);

                        if (dataLog.TemperatureReading.HasValue)
                        {
                            temperatureGauge.AddReading(dataLog.TemperatureReading.Value, dataLog.TimeStampDate, true);
                        }
                    }

                    // Only gauges that received readings join the record. A log with no
                    // temperature values therefore produces a record holding just the pressure
                    // gauge. The count and the Min and Max at this point are frozen into the
                    // Recorded fields.
                    if (pressureGauge.CompleteGaugeDetails.Any())
                    {
                        pressureGauge.GaugeDetailsCount = pressureGauge.CompleteGaugeDetails.Count;
                        pressureGauge.RecordedMin = pressureGauge.Min;
                        pressureGauge.RecordedMax = pressureGauge.Max;
                        gaugeRecord.Gauges.Add(pressureGauge);
                    }
                    if (temperatureGauge.CompleteGaugeDetails.Any())
                    {
                        temperatureGauge.GaugeDetailsCount = temperatureGauge.CompleteGaugeDetails.Count;
                        temperatureGauge.RecordedMin = temperatureGauge.Min;
                        temperatureGauge.RecordedMax = temperatureGauge.Max;
                        gaugeRecord.Gauges.Add(temperatureGauge);
                    }




                    // Save record
                    GaugeRecordView saveView = new GaugeRecordView();
                    // The record header is written under its current Id before the dialog opens.
                    // The details are then written one at a time. Each write is awaited, so the
                    // order is kept. The last detail of each gauge passes true and the others pass
                    // false. For a gauge with three details the flags are false, false, true.
                    gaugeRecord.WriteToFile(gaugeRecord.Id.ToString(), gaugeRecord.SerializedObject(), false);
                    foreach (Gauge gauge in gaugeRecord.Gauges)
                    {
                        foreach (GaugeDetail gaugeDetail in gauge.CompleteGaugeDetails.ToList())
                        {
                            gaugeDetail.TempGaugeId = gauge.TempGaugeId;
                            // Last() is read from the live CompleteGaugeDetails on every pass,
                            // while the loop walks a ToList copy.
                            if (gaugeDetail == gauge.CompleteGaugeDetails.Last())
                            {
                                await GaugeRecord.WriteGaugeDetails(gaugeDetail.SerializedObject(), true);
                            }
                            else
                            {
                                await GaugeRecord.WriteGaugeDetails(gaugeDetail.SerializedObject(), false);

                            }
                        }
                    }

                    // The dialog edits the built record. Only when it is saved is a confirmation
                    // shown, the gauges backed up, and the record inserted at index 0 so the
                    // machine's newest record is listed first.
                    saveView.GaugeRecord = gaugeRecord;
                    saveView.ShowDialog();

                    if (saveView.IsSaved)
                    {
                        AutoCloseMessageView messageView = new AutoCloseMessageView();
                        messageView.Message = "Recording saved successfully!";
                        messageView.ShowDialog();

                        Gauge.WriteBackup(gaugeRecord.Gauges);
                        SelectedMachine.GaugeRecords.Insert(0, saveView.GaugeRecord);
                        IsRecordingSaved = true;
                    }

                }
                else if (SaveShownFrom != SaveShownFrom.Measurement)
                {
                    // This branch covers every SaveShownFrom other than DataLog and Measurement,
                    // such as NewRecording. The live GaugeRecord is bound to SelectedMachine and
                    // handed to the dialog directly.
                    GaugeRecord.Machine = SelectedMachine;
                    GaugeRecordView saveView = new GaugeRecordView();
                    saveView.GaugeRecord = GaugeRecord;
                    saveView.ShowDialog();

                    if (saveView.IsSaved)
                    {
                        AutoCloseMessageView messageView = new AutoCloseMessageView();
                        messageView.Message = "Recording saved successfully!";
                        messageView.ShowDialog();

                        SelectedMachine.GaugeRecords.Insert(0, saveView.GaugeRecord);

                        // Only a save started from a new recording, and only with
                        // ClearOnNewRecording enabled, clears the dashboard's readings.
                        if (SaveShownFrom == SaveShownFrom.NewRecording)
                        {
                            if (Settings.ClearOnNewRecording)
                            {
                                ClearRecording(true);
                            }
                        }
                        // The loop works on a ToList copy because ExecuteRemoveGaugeCommand
                        // removes from GaugeRecord.Gauges, and changing a collection while
                        // enumerating it throws. Gauges without a device are removed there without
                        // a prompt.
                        foreach (Gauge gauge in GaugeRecord.Gauges.ToList())
                        {
                            if (gauge.BLEDevice == null)
                            {
                                ExecuteRemoveGaugeCommand(gauge);
                            }
                        }

                        // Mark record was saved
                        IsRecordingSaved = true;
                    }
                    else // If record is not saved then reset "SelectedPlant" and "SelectedMachine" from footer.
                    {
                        SelectedMachine = null;
                        SelectedPlant = null;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        #endregion
        #region Select Data Saving in New

        /// <summary>
        /// This is public and is also called from ExecuteRecordCommand with a null p. SaveShownFrom
        /// is stored first, so an early return still leaves it changed. DataLog skips both checks.
        /// Measurement only resets the tab. Any other value requires at least one gauge. Every path
        /// that passes then opens the DataSaving tab in New mode with no plant selected.
        /// </summary>
        public void ExecuteSelectDataSavingInNewCommand(object p, SaveShownFrom p_SaveShownFrom)
        {
            try
            {
                SaveShownFrom = p_SaveShownFrom;
                if (SaveShownFrom != SaveShownFrom.DataLog)
                {
                    if (SaveShownFrom == SaveShownFrom.Measurement)
                    {
                        // Opening main tab incase user is in measurement tab already.
                        SelectedMainTabIndex = 0;
                    }
                    else
                    {
                        // Example: NewRecording with an empty Gauges list shows the error and
                        // returns, and the tabs are left as they were.
                        bool canOpenSaveTab = GaugeRecord.Gauges.Any();
                        if (!canOpenSaveTab)
                        {
                            CustomMessageBox.Show("There are no gage recordings to save", "No record to save", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                        }
                    }
                }
                MeasurementMode = MeasurementMode.New;
                SelectedPlant = null;
                TabInNew = TabInNew.DataSaving;
                SelectedMainTabIndex = 0;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion
        #region Select Edit Measures in View

        /// <summary>
        /// Recording View as the origin lets the back command return to main tab 2 instead of the
        /// data-saving tab.
        /// </summary>
        private void ExecuteSelectEditMeasurementsFromViewCommand(object p)
        {
            try
            {
                MeasurementModeSetFrom = MeasurementModeSetFrom.View;
                MeasurementMode = MeasurementMode.Edit;
                SelectedPlant = null;
                TabInNew = TabInNew.EditMeasurements;
                SelectedMainTabIndex = 0;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion
        #region BackFromEditMeasurementsCommand

        private void ExecuteBackFromEditMessurementsCommand(object p)
        {
            try
            {
                // The switch covers View and New only, so any other origin makes back do nothing.
                // View returns to the Main sub-tab on main tab 2. New reopens DataSaving in New
                // mode with the plant selection cleared.
                switch (MeasurementModeSetFrom)
                {
                    case MeasurementModeSetFrom.View:
                        TabInNew = TabInNew.Main;
                        SelectedMainTabIndex = 2;
                        break;

                    case MeasurementModeSetFrom.New:
                        SelectedPlant = null;
                        MeasurementMode = MeasurementMode.New;
                        TabInNew = TabInNew.DataSaving;
                        break;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }

        }
        #endregion
        #region Select Edit Measures in New

        /// <summary>
        /// Recording New as the origin makes the back command reopen the data-saving tab with a
        /// fresh plant choice.
        /// </summary>
        private void ExecuteSelectEditMeasurementsFromNewCommand(object p)
        {
            try
            {
                MeasurementModeSetFrom = MeasurementModeSetFrom.New;
                MeasurementMode = MeasurementMode.Edit;
                SelectedPlant = null;
                TabInNew = TabInNew.EditMeasurements;
                SelectedMainTabIndex = 0;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion
        #region Export Data

        /// <summary>
        /// The number of files exported decides whether the success box appears. Cancelling a
        /// dialog, declining every overwrite, or a selection that is neither a record, machine nor
        /// plant (outside tab 0) shows nothing.
        /// </summary>
        private void ExecuteExportDataCommand(object p)
        {
            try
            {
                int exportedFilesCount = 0;

                ObservableCollection<Gauge> gauges = null;

                // Get data reference from chart or data selected from "MeasurementViewControl"
                if (p != null)
                {
                    gauges = (ObservableCollection<Gauge>)p;
                }
                else
                {
                    gauges = GaugeRecord.Gauges;
                }

                // If selected tree item is a record file or tab selected is record-new then export data of one file only.
                if (MeasurementTreeSelection is GaugeRecord || SelectedMainTabIndex == 0)
                {
                    System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                    saveFileDialog.Filter = "CSV file (*.csv)|*.csv";
                    saveFileDialog.FilterIndex = 2;
                    saveFileDialog.RestoreDirectory = true;

                    if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        if (ExportRecordData(SelectedMainTabIndex == 0 ? GaugeRecord : SelectedGaugeRecord, saveFileDialog.FileName, true))
                        {
                            exportedFilesCount = 1;
                        }
                    }
                }
                else if (MeasurementTreeSelection is Machine)
                {
                    using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        dialog.SelectedPath = Properties.Settings.Default.DefaultFolderLocation;
                        // The one-shot timer fires 500 ms after creation. Period -1 means it does
                        // not repeat. It sends a Right-arrow keystroke to whatever has focus while
                        // the modal folder dialog is open. Storing it in dialogTimer keeps the
                        // timer reachable until it fires.
                        dialogTimer = new System.Threading.Timer((obj) =>
                        {
                            System.Windows.Forms.SendKeys.SendWait("{RIGHT}");
                        },
                        null, 500, -1);

                        System.Windows.Forms.DialogResult folderOpen = dialog.ShowDialog();

                        if (folderOpen == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                        {
                            // The chosen folder becomes the starting folder for the next export
                            // dialog.
                            Properties.Settings.Default.DefaultFolderLocation = dialog.SelectedPath;
                            var machine = MeasurementTreeSelection as Machine;

                            // Each listed record is reloaded through GetById before export, and
                            // the listed instance's Name is copied onto it because
                            // ExportRecordData builds the file name from Name. The count rises
                            // only for files actually written.
                            foreach (GaugeRecord gaugeRecordInstance in machine.GaugeRecords)
                            {
                                var gaugeRecord = GaugeRecord.GetById(gaugeRecordInstance);
                                gaugeRecord.Name = gaugeRecordInstance.Name;
                                if (ExportRecordData(gaugeRecord, dialog.SelectedPath))
                                {
                                    exportedFilesCount++;
                                }
                            }
                        }
                    }
                }
                else if (MeasurementTreeSelection is Plant) // If select measurement tree item is plant then export all files of plant
                {
                    using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog())
                    {
                        dialog.SelectedPath = Properties.Settings.Default.DefaultFolderLocation;
                        // This is the same one-shot 500 ms Right-arrow keystroke as in the machine
                        // branch.
                        dialogTimer = new System.Threading.Timer((obj) =>
                        {
                            System.Windows.Forms.SendKeys.SendWait("{RIGHT}");
                        },
                        null, 500, -1);

                        System.Windows.Forms.DialogResult folderOpen = dialog.ShowDialog();

                        if (folderOpen == System.Windows.Forms.DialogResult.OK && !string.IsNullOrWhiteSpace(dialog.SelectedPath))
                        {
                            Properties.Settings.Default.DefaultFolderLocation = dialog.SelectedPath;
                            var plant = MeasurementTreeSelection as Plant;

                            // Every record of every machine in the plant is exported to the same
                            // folder. Each overwrite is confirmed separately.
                            foreach (Machine machine in plant.Machines)
                            {
                                foreach (GaugeRecord gaugeRecordInstance in machine.GaugeRecords)
                                {
                                    var gaugeRecord = GaugeRecord.GetById(gaugeRecordInstance);
                                    gaugeRecord.Name = gaugeRecordInstance.Name;
                                    if (ExportRecordData(gaugeRecord, dialog.SelectedPath))
                                    {
                                        exportedFilesCount++;
                                    }
                                }
                            }
                        }
                    }
                }

                if (exportedFilesCount > 0)
                {
                    CustomMessageBox.Show("Export completed.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Builds "Plant-Machine-Record.csv" and replaces each character that is invalid in a file
        /// name with "_" through Split and Join. For example, "North", "Press 1" and "Test:3" give
        /// "North-Press 1-Test_3.csv". A missing machine or plant leaves empty parts, as in
        /// "--Run1.csv". For a single file, p_SelectedPath is already the full path and fileName is
        /// ignored. The method returns false only when the user declines an overwrite. Errors from
        /// ExportToCSV reach the caller's catch.
        /// </summary>
        private bool ExportRecordData(GaugeRecord p_GaugeRecord, string p_SelectedPath, bool p_IsSingleFile = false)
        {
            string filePath = "";
            string fileName = string.Join("_", (p_GaugeRecord.Machine?.Plant?.Name + "-" + p_GaugeRecord.Machine?.Name + "-" + p_GaugeRecord.Name + ".csv").Split(Path.GetInvalidFileNameChars()));
            if (p_IsSingleFile)
            {
                filePath = p_SelectedPath;
            }
            else
            {
                filePath = p_SelectedPath + "\\" + fileName;
            }

            if (File.Exists(filePath))
            {
                if (CustomMessageBox.Show(Path.GetFileName(filePath) + " already exists on selected path. Do you want to replace the file?", "File already exists", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return false;
                }
            }

            // The view model's current RecordingMode is passed, not a mode stored on the record.
            ExportToCSV(p_GaugeRecord, p_GaugeRecord.Gauges, RecordingMode, filePath);
            return true;
        }

        #endregion
        #region Remove Gauge

        /// <summary>
        /// A gauge with a device attached can be removed only while not recording, and only after
        /// confirmation. A gauge without a device is removed at once, which the save flow relies
        /// on. A non-Gauge argument leaves gauge null, and the property access throws into the
        /// catch.
        /// </summary>
        private void ExecuteRemoveGaugeCommand(object p)
        {
            try
            {
                var gauge = p as Gauge;

                if (gauge.BLEDevice != null)
                {
                    if (IsRecording)
                    {
                        CustomMessageBox.Show("Stop recording before removing panel from dashboard", "Continuous Recording in Progress", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    if (CustomMessageBox.Show("Are you sure you want to remove " + gauge.GaugeName + " from dashboard?", "Remove panel", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                GaugeRecord.Gauges.Remove(gauge);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion
        #region Remove All Gauges
        /// <summary>
        /// The prompt appears only when at least one gauge has a device. Assigning a new
        /// GaugeRecord drops the record-level data along with the gauges, and the background image
        /// and dashboard flags are reset to an empty, editable dashboard.
        /// </summary>
        private void ExecuteRemoveAllGaugesCommand(object p)
        {
            try
            {
                var hasAnyDeviceAttached = GaugeRecord.Gauges.Any(x => x.BLEDevice != null);
                if (hasAnyDeviceAttached)
                {
                    if (IsRecording)
                    {
                        CustomMessageBox.Show("Stop recording before removing panel from dashboard", "Continuous Recording in Progress", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    if (CustomMessageBox.Show("Are you sure you want to remove all gage panels from dashboard?", "Remove panel", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }

                GaugeRecord = new GaugeRecord();
                BackgroundImageArray = null;
                IsDashboardLoaded = false;
                IsReadonlyDashboard = false;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion
        #region Zero Gauge

        /// <summary>
        /// In simulation the zero is a software offset that toggles. ZeroErrorValue takes
        /// LastReading when it is 0 and goes back to 0 otherwise. For example, with LastReading 2.5
        /// the first press stores 2.5 and the next press stores 0. With a real device, its index in
        /// BLEManager.bleDevices is sent to ZeroDevice or ZeroDevice1 according to ReadingIndex.
        /// </summary>
        private void ExecuteZeroGaugeCommand(object p)
        {
            try
            {
                var gauge = p as Gauge;
                if (IsSimulationMode)
                {
                    if (gauge.ZeroErrorValue == 0)
                    {
                        gauge.ZeroErrorValue = gauge.LastReading;
                    }
                    else
                    {
                        gauge.ZeroErrorValue = 0;
                    }
                }
                else
                {
                    if (gauge.BLEDevice != null)
                    {
                        switch (gauge.ReadingIndex)
                        {
                            case ReadingIndexEnum.Zero:
                                gauge.BLEDevice.BLEManager.ZeroDevice(gauge.BLEDevice.BLEManager.bleDevices.IndexOf(gauge.BLEDevice));
                                break;
                            case ReadingIndexEnum.One:
                                gauge.BLEDevice.BLEManager.ZeroDevice1(gauge.BLEDevice.BLEManager.bleDevices.IndexOf(gauge.BLEDevice));
                                break;
                        }
                    }
                }
                // A gauge with no device outside simulation is left with IsZeroed unchanged. Note
                // that if LastReading is 0, the simulated offset stays 0 even though IsZeroed
                // flips.
                if (IsSimulationMode || gauge.BLEDevice != null)
                    gauge.IsZeroed = !gauge.IsZeroed;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        #endregion
        #region Zero All Gauges
        /// <summary>
        /// In simulation each gauge toggles on its own, so gauges in mixed states each flip
        /// individually. With devices, AllGaugesZeroed is the shared state, and it is flipped at
        /// the end in both modes.
        /// </summary>
        private void ExecuteZeroAllGaugesCommand(object p)
        {
            try
            {
                if (IsSimulationMode)
                {
                    foreach (Gauge gauge in GaugeRecord.Gauges)
                    {
                        if (gauge.ZeroErrorValue == 0)
                        {
                            gauge.ZeroErrorValue = gauge.LastReading;
                        }
                        else
                        {
                            gauge.ZeroErrorValue = 0;
                        }
                        gauge.IsZeroed = !gauge.IsZeroed;
                    }
                }
                else
                {
                    // Before zeroing all gauges, any device that is already zeroed on its reading
                    // index is first passed to changeZero with false, so every gauge starts from
                    // the same state.
                    if (!AllGaugesZeroed)
                    {
                        foreach (Gauge gauge in GaugeRecord.Gauges)
                        {
                            if (gauge.BLEDevice != null)
                            {
                                switch (gauge.ReadingIndex)
                                {
                                    case ReadingIndexEnum.Zero:
                                        if (gauge.BLEDevice.isZeroed)
                                        {
                                            changeZero(gauge, false);
                                        }
                                        break;
                                    case ReadingIndexEnum.One:
                                        if (gauge.BLEDevice.isZeroed1)
                                        {
                                            changeZero(gauge, false);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                    // When all gauges are already zeroed, changeZero receives false for every
                    // gauge at once, and the flag then becomes false.
                    if (AllGaugesZeroed)
                    {
                        foreach (Gauge gauge in GaugeRecord.Gauges)
                        {
                            changeZero(gauge, !AllGaugesZeroed);
                        }
                    }
                    else
                    {
                        // The callback runs on a thread-pool thread about 500 ms later, after
                        // AllGaugesZeroed has been flipped below. In the usual sequence it reads
                        // true and applies changeZero(gauge, true) to each gauge in a ToList copy.
                        // Storing the timer in zeroTimer keeps it reachable until it fires.
                        zeroTimer = new System.Threading.Timer((obj) =>
                        {
                            foreach (Gauge gauge in GaugeRecord.Gauges.ToList())
                            {
                                changeZero(gauge, AllGaugesZeroed);
                            }

                        },
                         null, 500, -1);
                    }
                }
                AllGaugesZeroed = !AllGaugesZeroed;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion
        #region Clear Gauge Details

        /// <summary>
        /// A null or non-Gauge parameter returns silently. Otherwise the user confirms before the
        /// gauge's readings are cleared.
        /// </summary>
        private void ExecuteClearGaugeDetailsCommand(object p)
        {
            try
            {
                var gauge = p as Gauge;

                if (gauge == null)
                {
                    return;
                }

                if (CustomMessageBox.Show("Are you sure you want to clear recording for " + gauge.GaugeName + "?", "Clear recording", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                ClearGaugeDetails(gauge);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Empties the gauge's GaugeDetails and sets the recorded count, minimum and maximum to 0.
        /// The live Min and Max are left alone, since ResetGaugeMinMax handles those. Its own catch
        /// block reports failures instead of passing them to the caller.
        /// </summary>
        private void ClearGaugeDetails(Gauge p_Guage)
        {
            try
            {
                p_Guage.GaugeDetails.Clear();
                p_Guage.RecordedMax = 0;
                p_Guage.RecordedMin = 0;
                p_Guage.GaugeDetailsCount = 0;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        #endregion
        #region Reset MinMax
        /// <summary>
        /// There is no null check here, unlike the clear command. A non-Gauge parameter throws on
        /// GaugeName and is reported by the catch.
        /// </summary>
        private void ExecuteResetMinMaxCommand(object p)
        {
            try
            {
                var gauge = p as Gauge;

                if (CustomMessageBox.Show("Are you sure you want to reset TIR for " + gauge.GaugeName + "?", "Reset TIR", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                ResetGaugeMinMax(gauge);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Both Min and Max start again from the current reading. For example, with LastReading 4.2
        /// both become 4.2.
        /// </summary>
        private void ResetGaugeMinMax(Gauge p_Gauge)
        {
            p_Gauge.Min = p_Gauge.LastReading;
            p_Gauge.Max = p_Gauge.LastReading;
            p_Gauge.RaiseDisplayReadingChanged();
        }
        #endregion
        #region Record

        /// <summary>
        /// Toggles recording. Starting requires at least one gauge, and every gauge must have a
        /// device. Stopping skips these checks and allows sleep again. The capture sound plays on
        /// both start and stop unless an early return happens first.
        /// </summary>
        private void ExecuteRecordCommand(object p)
        {
            try
            {
                if (!IsRecording)
                {
                    if (!GaugeRecord.Gauges.Any())
                    {
                        CustomMessageBox.Show("Add some gage before starting recording", "No gage to record", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                    if (GaugeRecord.Gauges.Where(x => x.BLEDevice == null).Any())
                    {
                        CustomMessageBox.Show("All the gage panels should have device attached to them before starting recording", "Attach device to gage panel", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }

                if (IsRecording == false) // If this is first time recording from "New" tab.
                {
                    // Prevent sleep while recording
                    ManageWindowsSleep.PreventSleep();

                    // Mark readings are not saved.
                    foreach (var gauge in GaugeRecord.Gauges)
                    {
                        gauge.IsSaved = false;
                    }

                    // A total of zero details across all gauges marks a fresh session, so the old
                    // backup is removed and CreationTime is set to now.
                    if (GaugeRecord.Gauges.Sum(x => x.GaugeDetails.Count) == 0)
                    {
                        GaugeRecord.DeleteBackup();
                        GaugeRecord.CreationTime = DateTime.Now;
                    }

                    // In continuous mode with ClearOnNewRecording enabled, only the first gauge's
                    // details decide whether earlier readings exist. If they do, this press never
                    // starts recording. It either opens the save tab (when the user says yes to an
                    // unsaved recording) or clears the readings, and then returns before
                    // IsRecording flips. The user must press Record again to start.
                    if (RecordingMode == RecordingMode.Continuous)
                    {
                        if (Settings.ClearOnNewRecording)
                        {
                            GaugeRecord.DeleteBackup();
                            // If there is gage in dashboard and reading is also recorded then ask user to save it. If user select no then reset session.
                            if (GaugeRecord.Gauges.Any())
                            {
                                if (GaugeRecord.Gauges.FirstOrDefault().GaugeDetails.Any())
                                {
                                    if (!IsRecordingSaved)
                                    {
                                        if (CustomMessageBox.Show("Do you want to save this recording?", "Save recording?", MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                                            MessageBoxResult.Yes)
                                        {
                                            ExecuteSelectDataSavingInNewCommand(null, SaveShownFrom.NewRecording);
                                            return;
                                        }
                                        ClearRecording(true);
                                        return;
                                    }
                                    ClearRecording(true);
                                    return;
                                }
                            }
                        }
                    }
                }
                else // If not first time recording from "new" tab.
                {
                    ManageWindowsSleep.AllowSleep();
                }

                // Toggle recording
                IsRecording = !IsRecording;

                // If single reading then record reading on click only else continuous recording will take reading on timer tick.
                if (IsRecording)
                {
                    // Single mode takes one reading on this press. Continuous mode leaves the
                    // readings to the timer handlers below.
                    if (RecordingMode == RecordingMode.Single)
                    {
                        RecordReading(true);
                    }

                }

                Globals.PlayAudio("Capture.mp3", 0.5);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }


        #endregion
        #region ClearRecording

        /// <summary>
        /// Passes false to ClearRecording, while the save and record flows pass true.
        /// </summary>
        private void ExecuteClearRecordingCommand(object p)
        {
            try
            {
                if (CustomMessageBox.Show("Are you sure you want to clear recording for all the gages?", "Clear all gages", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    ClearRecording(false);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion
        #region Switch Mode

        /// <summary>
        /// Convert.ToInt32 accepts either a boxed number or a numeric string such as "1". The enum
        /// cast does not check the range, so any integer becomes a GaugeMode value. A null
        /// SelectedGauge throws into the catch.
        /// </summary>
        private void ExecuteSwitchModeCommand(object p_Parameter)
        {
            try
            {
                var mode = (GaugeMode)Convert.ToInt32(p_Parameter);
                this.SelectedGauge.GaugeMode = mode;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion
        #region Gauge Settings
        /// <summary>
        /// A non-Gauge parameter sets SelectedGauge to null but still toggles the maximized state.
        /// </summary>
        private void ExecuteGaugeSlideCommand(object p_Parameter)
        {
            try
            {
                SelectedGauge = p_Parameter as Gauge;
                this.IsGaugeControlMaximized = !IsGaugeControlMaximized;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Settings open only for a gauge that has a device. The gauge is selected first, and then
        /// the "GaugeSettingsAnimation" string is broadcast through the MVVM Light messenger to any
        /// recipient registered for string messages.
        /// </summary>
        private void ExecuteGaugeSettingsCommand(object p_Parameter)
        {
            try
            {
                SelectedGauge = p_Parameter as Gauge;
                if (SelectedGauge.BLEDevice == null)
                {
                    string messageBoxText = "Please select a gage to proceed";
                    string caption = "Gage not selected";
                    System.Windows.MessageBoxButton button1 = MessageBoxButton.OK;
                    System.Windows.MessageBoxImage icon = MessageBoxImage.Warning;
                    System.Windows.MessageBoxResult result;

                    result = CustomMessageBox.Show(messageBoxText, caption, button1, icon);
                    return;
                }
                ExecuteSetGaugeSelectedCommand(SelectedGauge);
                Messenger.Default.Send<string>("GaugeSettingsAnimation");
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion
        #endregion
        #region Private Methods
        /// <summary>
        /// All three timer handlers do the same thing. Each records one reading, using the
        /// AutoExcelExport setting as the argument that ExecuteRecordCommand's single-reading path
        /// sets to true.
        /// </summary>
        private void MmTimer_Tick(object sender, EventArgs e)
        {
            RecordReading(Settings.AutoExcelExport);
        }

        private void Timer_Elapsed(object sender, HighResolutionTimerElapsedEventArgs e)
        {
            RecordReading(Settings.AutoExcelExport);
        }

        private void Recording_Elapsed(object sender, EventArgs e)
        {
            RecordReading(Settings.AutoExcelExport);
        }
        #endregion
    }
}
