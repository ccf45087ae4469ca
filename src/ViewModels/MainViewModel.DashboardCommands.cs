/*
 * Implements the main window's command handlers for dashboards, dongles, simulation mode, gauge
 * panels, plot tabs and the plant/machine/recording tree. Dashboard files are chosen through file
 * dialogs, loaded into GaugeRecord and the canvas properties, and logged in the recent-dashboard
 * list. Gauges added by import, by the add command or by duplication all take a temporary id from
 * the shared static Gauge.TempGeneratedId counter. Connected devices live in bleDevices and serial
 * dongles in bleManagers; simulation mode and the dongle search check both lists before acting.
 * Almost every handler passes unexpected exceptions to HandleException.FoundException with the
 * declaring type name and the current method name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Windows;
using Ixviro.Common;
using Ixviro.Helpers;
using Ixviro.Models;
using Ixviro.Views;
using Windows_BLE;
using System.Windows.Forms;
using Cryptlex;
using GalaSoft.MvvmLight.Messaging;
using Stripe;
using MessageBox = WPFCustomMessageBox.CustomMessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxResult = System.Windows.MessageBoxResult;
using Ixviro.SoftwareLog;

namespace Ixviro.ViewModels
{
    public partial class MainViewModel : BindableBase
    {
        /// <summary>
        /// Saves the current dashboard layout to a file the user picks. The user is also asked
        /// whether the exported dashboard should stay editable after import. Cancelling the save
        /// dialog does nothing.
        /// </summary>
        private void ExecuteExportDashboardLayoutCommand(object p)
        {
            try
            {
                // The file dialog comes from Windows Forms, so its result is compared with
                // System.Windows.Forms.DialogResult and not with the WPF result type.
                var saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = "Ixviro files (*.mff)|*.mff";
                saveFileDialog.FilterIndex = 2;
                saveFileDialog.RestoreDirectory = true;
                if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The layout is read-only unless the user answers Yes. Closing the prompt any
                    // other way keeps it read-only.
                    bool isReadonly = true;
                    if (WPFCustomYesNoMessageBox.CustomYesNoMessageBox.Show($"Would you like to keep dashboard editable after import?", "Keep editable", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        isReadonly = false;
                    }
                    ExportDashboardLayoutToFile(saveFileDialog.FileName, isReadonly);
                    // The path is stored only after the export call returns. If that call throws,
                    // the catch block runs and the previous location stays.
                    CurrentDashboardLayoutFileLocation = saveFileDialog.FileName;
                    
                }
            }
            catch (Exception ex)
            {
                // StackTrace().GetFrame(0) is the frame of this method, so the handler receives
                // this command's name. The same pattern repeats in every handler below.
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Opens a dashboard from a file dialog when p is null, or from a RecentDashboard passed as
        /// the command parameter. Only the recent-dashboard path needs an active license.
        /// </summary>
        private void ExecuteImportDashboardLayoutCommand(object p)
        {
            try
            {
                // A dashboard cannot be replaced while a recording is running. This returns before
                // any dialog is shown.
                if (IsRecording)
                {
                    MessageBox.Show($"Stop recording before opening dashboard", "Continuous Recording in Progress", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "Ixviro files (*.mff)|*.mff";
                openFileDialog.FilterIndex = 2;
                openFileDialog.RestoreDirectory = true;
                if (p == null)
                {
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        OpenDashbaord(openFileDialog.FileName);
                        
                    }
                }
                else
                {
                    // The license gate applies only to favorite or recent entries. The file-dialog
                    // branch above has no such check.
                    if (!Ixviro.Common.Globals.MainViewModel.IsLicenseActive)
                    {
                        ContactUsView contactUsView = new ContactUsView();
                        contactUsView.TitleMessage = "Subscription Required";
                        contactUsView.Message = "Open favorite dashboard requires active MultiGage Premium subscription.";
                        contactUsView.ShowDialog();
                        return;
                    }
                    // The recent entry's stored path goes through the same loader as a path picked
                    // in the dialog. The loader then refreshes that entry's LastOpened time.
                    OpenDashbaord((p as RecentDashboard).FilePath);
                    
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Loads a dashboard file and applies it to the view model. Gauges get fresh temporary ids,
        /// known devices are bound to matching panels, and the recent list records the file unless
        /// p_WriteToRecent is false.
        /// </summary>
        private void OpenDashbaord(string p_FilePath, bool p_WriteToRecent = true)
        {
            try
            {
                // The configuration is kept in a field, so the imported values outlive this call.
                dashboardConfiguration = GaugeRecord.ImportDashboardLayout(p_FilePath);
                // When the import yields no GaugeRecord, none of the layout properties change. The
                // steps below then run against the GaugeRecord that was already loaded.
                if (dashboardConfiguration.GaugeRecord != null)
                {
                    GaugeRecord = dashboardConfiguration.GaugeRecord;
                    PanelMode = dashboardConfiguration.PanelMode;
                    IsReadonlyDashboard = dashboardConfiguration.IsReadonly;
                    // The version string must equal "2.0" exactly to carry the canvas size. Any
                    // other value, including a missing one, takes the older-format branch.
                    if (dashboardConfiguration.Version == "2.0")
                    {
                        FreeformCanvasHeight = dashboardConfiguration.Height;
                        FreeformCanvasWidth = dashboardConfiguration.Width;
                        IsDashboardConfiguration2_0 = true;
                    }
                    else
                    {
                        //we are not setting the FreeformCanvasHeight and FreeformCanvasWidth here because we want the values to be same as the previous dashboard for smooth transition.
                        IsDashboardConfiguration2_0 = false;
                    }

                    BackgroundImageArray = dashboardConfiguration.BackgroundImage;
                    CurrentDashboardLayoutFileLocation = p_FilePath;
                }

                // Gauge.TempGeneratedId is static and increases before each assignment, so ids
                // keep rising across imports and added gauges. For example, with the counter at 7
                // and three gauges, they get ids 8, 9 and 10 and the counter ends at 10.
                foreach (Gauge gauge in GaugeRecord.Gauges)
                {
                    //assign temporary id and increment by 1 to all the gauges.
                    Gauge.TempGeneratedId++;
                    gauge.TempGaugeId = Gauge.TempGeneratedId;
                }

                //Add the device panels wherever they match.
                foreach (BLEDevice bleDevice in bleDevices)
                {
                    // Runs once for every device currently in bleDevices, so devices that are
                    // already connected are matched to panels of the newly loaded layout.
                    AutoConnectDeviceToPanel(bleDevice);
                }

                if(p_WriteToRecent)
                {
                    // Entries are matched with string ==, which is an ordinal and case-sensitive
                    // comparison. The same file reached by a path with different casing becomes a
                    // new entry.
                    var item = RecentDashboards.FirstOrDefault(x => x.FilePath == p_FilePath);
                    if(item!=null)
                    {
                        item.LastOpened = DateTime.Now;
                        // For an existing entry only LastOpened changes before it is saved. A new
                        // entry takes its display name from Path.GetFileName, for example
                        // "Line3.mff" from "C:\\Dash\\Line3.mff".
                        item.Update();
                    }
                    else
                    {
                        RecentDashboard recentDashboard = new RecentDashboard { FileName = Path.GetFileName(p_FilePath), FilePath = p_FilePath, LastOpened = DateTime.Now };
                        recentDashboard.Insert();
                    }
                }

                

                // The loaded flag is set and the recent list reloaded even when the import
                // returned no GaugeRecord, as long as nothing threw.
                IsDashboardLoaded = true;
                LoadRecentDashboards();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Lets the user pick COM ports and turns each valid selection into a BLEManager. Each one
        /// is opened, wired to the view model's callbacks, tagged and added to bleManagers.
        /// </summary>
        private void ExecuteSearchComPortCommand(object p)
        {
            try
            {
                #region Search Wmi  

                try
                {
                    // Ports already held by existing managers are passed to the list dialog to be
                    // excluded. This stops one port from being offered twice.
                    List<SerialPort> exceptPorts = new List<SerialPort>();
                    if (bleManagers != null)
                    {
                        foreach (BLEManager bleManager in bleManagers)
                        {
                            if (bleManager.port != null)
                            {
                                exceptPorts.Add(bleManager.port);
                            }
                        }
                    }

                    UIServices.SetBusyState();
                    var comPortListView = new ComPortList(exceptPorts);
                    comPortListView.ShowDialog();
                    // The scanning flag is cleared once the dialog closes, whether the user saved
                    // or cancelled.
                    IsScanningDevices = false;
                    if (comPortListView.IsSaved)
                    {
                        // Each selected port is handled on its own. A port that fails the caption
                        // check or cannot be opened shows a message, and the loop moves on to the
                        // next one.
                        foreach (var selectedPort in comPortListView.list.SelectedItems)
                        {
                            var port = selectedPort as ComPort;
                            BLEManager tempCom = new BLEManager();
                            var testPort = new SerialPort();
                            testPort.PortName = port.DeviceID;
                            var caption = port.Caption;
                            // Only ports whose caption contains this text are accepted. All others
                            // get the invalid-port message and are never opened.
                            if (caption.Contains("Bluegiga"))
                            {
                                bool portInUse = false;
                                try
                                {
                                    // Opens at 115200 baud, no parity, one stop bit and no
                                    // handshake. DataBits is left at the SerialPort default of 8.
                                    testPort.BaudRate = 115200;
                                    testPort.Parity = System.IO.Ports.Parity.None;
                                    testPort.StopBits = System.IO.Ports.StopBits.One;
                                    testPort.Handshake = System.IO.Ports.Handshake.None;
                                    testPort.Open();
                                }
                                catch
                                {
                                    // Any exception from the settings or from Open is treated as
                                    // the port being in use. The manager for that port is then not
                                    // created.
                                    portInUse = true;
                                    MessageBox.Show("This port is already in use, please select another one.", "Error", MessageBoxButton.OK, MessageBoxImage.Information);
                                }

                                if (!portInUse)
                                {
                                    tempCom.port = testPort;
                                    tempCom.SetupComPort();
                                    tempCom.SetupBGLibCallbacks();
                                    // Each manager's events feed the same view-model handlers, so
                                    // values, FFT results, disconnects, RSSI, battery and
                                    // connection limits from all dongles arrive in one place.
                                    tempCom.DeviceConnectionCallback += DeviceConnectionCallbackHandler;
                                    tempCom.UpdateValueCallback += UpdateValueCallbackHandler;
                                    tempCom.CalculateFFTCallback += CalculateFFTCallbackHandler;
                                    tempCom.DeviceDisconnectCallback += DeviceDisconnectCallbackHandler;
                                    tempCom.RSSIUpdatedCallback += RSSIUpdatedCallbackHandler;
                                    tempCom.BatteryUpdatedCallback += BatteryUpdatedCallbackHandler;
                                    tempCom.ConnectionLimitUpdatedCallback += ConnectionLimitUpdatedCallbackHandler;
                                    tempCom.bleDevices = new List<BLEDevice>();
                                    // Each manager takes the current UniqueManagerTag and the
                                    // counter then increases. Managers added in one pass therefore
                                    // get consecutive tags, such as 4 and 5.
                                    tempCom.tag = UniqueManagerTag;
                                    UniqueManagerTag++;
                                    tempCom.connectedSensorCount = 0;
                                    tempCom.connectionLimit = 0;
                                    // The sensor count and connection limit are set to zero before
                                    // the connection limit is requested from the dongle.
                                    tempCom.BLEGetConnectionLimit();
                                    SetBLEManagerSettings(tempCom);
                                    bleManagers.Add(tempCom);
                                    // The manager is in bleManagers before its timer starts.
                                    tempCom.SetTimer();
                                    // Scanning starts right away only in Advertising working mode.
                                    // In other modes, no scan is started here.
                                    if (Settings.GaugeWorkingMode == GaugeWorkingModeEnum.Advertising)
                                    {
                                        tempCom.BLEScan();
                                    }
                                }
                            }
                            else
                            {
                                MessageBox.Show("Invalid port, please select BLED112 dongle", "Invalid port", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                }
                catch (ManagementException ex)
                {
                    // Only ManagementException is shown in a message box here. Other exceptions go
                    // to the outer handler.
                    MessageBox.Show(ex.Message, "COM search error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                #endregion
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
            
        }

        /// <summary>
        /// Adds a device whose values come from a Firebase subscription instead of a dongle, after
        /// the connect dialog is saved.
        /// </summary>
        private void ExecuteAddFirebaseDeviceCommand(object p)
        {
            try
            {
                ConnectFirebaseDeviceView connectFirebaseDeviceView = new ConnectFirebaseDeviceView();
                connectFirebaseDeviceView.ShowDialog();
                if(connectFirebaseDeviceView.IsSaved)
                {
                    BLEDevice bleDevice = new BLEDevice();
                    bleDevice.IsFirebaseDevice = true;
                    // The device name typed in the dialog is the only input to the subscription.
                    bleDevice.SubscribeToFirebase(connectFirebaseDeviceView.DeviceName);
                    bleDevices.Add(bleDevice);
                    // The remote update event uses the same UpdateValueCallbackHandler as BLE
                    // managers, so panels treat both kinds of device alike.
                    bleDevice.UpdateFirebaseValueCallback += UpdateValueCallbackHandler;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        #region Simulation Mode

        /// <summary>
        /// Toggles simulation mode. Turning it off closes every device after confirmation. Turning
        /// it on is refused while dongles are attached and creates five simulated devices when none
        /// exist.
        /// </summary>
        private void ExecuteSwitchSimulationMode(object p)
        {
            try
            {
                // The selection property is first reset to the actual mode. If the user cancels or
                // the switch is refused, the bound selection falls back to the current state.
                IsSimulationModeSelected = IsSimulationMode;
                //to turn off simulation mode, ask for confirmation it he bledevices are more than 0
                if (IsSimulationMode)
                {
                    if (bleDevices.Any())
                    {
                        if (MessageBox.Show($"Are you sure you want to turn off simulation mode?", "Turn off simulation mode?", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                        {
                            return;
                        }
                    }

                    // Always closes the last device. The loop relies on each close call removing
                    // that device from bleDevices; otherwise it would not end.
                    while (bleDevices.Any())
                    {
                        ExecuteCloseDeviceCommand(bleDevices.Last(), true, true, true);
                    }
                }
                else
                {
                    // Entering simulation mode needs an empty bleManagers list. One attached
                    // dongle is enough to block it.
                    if (bleManagers.Any())
                    {
                        MessageBox.Show($"Detach all dongles before switching mode.", "Detach all dongles", MessageBoxButton.OK, MessageBoxImage.Error);
                        return;
                    }
                }
                IsSimulationMode = !IsSimulationMode;
                IsSimulationModeSelected = IsSimulationMode;

                //Generate Simulated Devices
                if (IsSimulationMode)
                {
                    // Generates exactly five simulated devices through the normal add-device
                    // command. This runs only when entering simulation mode with no devices
                    // present.
                    if (!bleDevices.Any())
                    {
                        for (int i = 0; i < 5; i++)
                        {
                            ExecuteAddDeviceCommand(null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            };
        }


        #endregion

        /// <summary>
        /// Selects a settings tab from the command parameter. Convert.ToInt32 turns a null
        /// parameter into tab 0, and a non-numeric string throws into the catch block.
        /// </summary>
        private void ExecuteSetSettingsTabCommand(object p)
        {
            try
            {
                SettingsSelectedTabIndex = Convert.ToInt32(p);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Switches between panel layout modes. Selecting the current mode does nothing.
        /// </summary>
        private void ExecuteSwitchPanelFormCommand(object p)
        {
            try
            {
                // The parameter must be a boxed PanelMode; this cast is an unboxing conversion.
                var panelMode = (PanelMode)p;
                if (PanelMode == panelMode)
                {
                    return;
                }

                // Any custom panel blocks the switch whatever the target mode, even though the
                // message names only the Aligned Dashboard.
                if (GaugeRecord.Gauges.Any(x => x.IsCustomPanel))
                {
                    MessageBox.Show($"Remove all custom panels before switching to Aligned Dashboard", "Remove custom panels", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                PanelMode = panelMode;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Deletes a plant, machine or recording selected in the measurement tree after a Yes/No
        /// prompt. It removes the item from storage first and then from the in-memory tree. Any
        /// other parameter type does nothing.
        /// </summary>
        private void ExecuteDeleteCommand(object p)
        {
            try
            {
                object measurementTreeSelection = p;
                if (measurementTreeSelection is Plant)
                {
                    // Only an explicit No cancels. Any other result continues with the delete.
                    if (MessageBox.Show($"Are you sure you want to delete this plant?{Environment.NewLine + Environment.NewLine}Note: All the machines and recordings under this plant will also be deleted.", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                    Plant plant =  (measurementTreeSelection as Plant);
                    plant.Delete();
                    Plants.Remove(plant);
                }
                else if (measurementTreeSelection is Machine)
                {
                    if (MessageBox.Show($"Are you sure you want to delete this Machine?{Environment.NewLine + Environment.NewLine}Note: All the recordings under this Machine will also be deleted.", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                    Machine machine = (measurementTreeSelection as Machine);
                    machine.Delete();
                    // The machine is removed from every plant's collection. Remove does nothing on
                    // plants that do not hold it, so the owner need not be known.
                    foreach (Plant plant in Plants)
                    {
                        plant.Machines.Remove(machine);
                    }
                }
                else if(measurementTreeSelection is GaugeRecord)
                {
                    if (MessageBox.Show($"Are you sure you want to delete this Recording?", "Confirm", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                    GaugeRecord gaugeRecord = (measurementTreeSelection as GaugeRecord);

                    gaugeRecord.Delete();
                    // Every machine under every plant is searched, so the recording is removed
                    // wherever it appears in the tree.
                    foreach (Plant plant in Plants)
                    {
                        foreach (Machine machine in plant.Machines)
                        {
                            machine.GaugeRecords.Remove(gaugeRecord);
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
        /// Opens the data-saving view marked as coming from Measurement.
        /// ExecuteBackFromSavingCommand later uses that mark to return to main tab 2.
        /// </summary>
        private void ExecuteShowEditCommand(object p)
        {
            try
            {
                ExecuteSelectDataSavingInNewCommand(null, SaveShownFrom.Measurement);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Edits the selected tree item in its dialog. A non-null p becomes the new selection
        /// first; otherwise the existing MeasurementTreeSelection is edited.
        /// </summary>
        private void ExecuteEditCommand(object p)
        {
            try
            {
                if (p != null)
                {
                    MeasurementTreeSelection = p;
                }
                if (MeasurementTreeSelection is Plant)
                {
                    PlantView plantView = new PlantView();
                    // The dialog works on a deep copy, so cancelling leaves the original object
                    // unchanged.
                    plantView.Plant = (MeasurementTreeSelection as Plant).DeepCopy();
                    plantView.ShowDialog();
                    if (plantView.IsSaved)
                    {
                        // The original is found by Equals against the edited copy. It is then
                        // replaced at the same index, keeping the tree order and swapping in the
                        // edited object.
                        Plant plant = Plants.FirstOrDefault(x => x.Equals(plantView.Plant));
                        var index = Plants.IndexOf(plant);
                        Plants.Remove(plant);
                        Plants.Insert(index, plantView.Plant);
                    }
                }
                else if (MeasurementTreeSelection is Machine)
                {
                    MachineView machineView = new MachineView();
                    machineView.Machine = (MeasurementTreeSelection as Machine).DeepCopy();
                    machineView.ShowDialog();
                    if (machineView.IsSaved)
                    {
                        Machine machine = null;
                        Plant ownerPlant = null;
                        foreach (Plant plant in Plants)
                        {
                            // Plants are searched in order, and the first plant whose Machines
                            // holds an equal machine becomes the owner.
                            machine = plant.Machines.FirstOrDefault(x => x.Equals(machineView.Machine));
                            if (machine != null)
                            {
                                ownerPlant = plant;
                                break;
                            }
                        }
                        var index = ownerPlant.Machines.IndexOf(machine);
                        ownerPlant.Machines.Remove(machine);
                        ownerPlant.Machines.Insert(index, machineView.Machine);
                    }
                }
                else if (MeasurementTreeSelection is GaugeRecord)
                {
                    GaugeRecordView gaugeRecordView = new GaugeRecordView();
                    gaugeRecordView.GaugeRecord = (MeasurementTreeSelection as GaugeRecord).DeepCopy();
                    gaugeRecordView.ShowDialog();
                    if (gaugeRecordView.IsSaved)
                    {
                        GaugeRecord gaugeRecord = null;
                        Machine ownerMachine = null;
                        foreach (Plant plant in Plants)
                        {
                            // Stops the outer plant loop once the inner loop has found the
                            // recording. The inner break only leaves the machine loop.
                            if (gaugeRecord != null)
                            {
                                break;
                            }
                            foreach (Machine machine in plant.Machines)
                            {
                                gaugeRecord = machine.GaugeRecords.FirstOrDefault(x => x.Equals(gaugeRecordView.GaugeRecord));
                                if (gaugeRecord != null)
                                {
                                    ownerMachine = machine;
                                    break;
                                }
                            }
                        }
                        // Same index swap as above: the saved copy replaces the original recording
                        // in its owning machine's list.
                        var index = ownerMachine.GaugeRecords.IndexOf(gaugeRecord);
                        ownerMachine.GaugeRecords.Remove(gaugeRecord);
                        ownerMachine.GaugeRecords.Insert(index, gaugeRecordView.GaugeRecord);
                    }
                }
                
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        #region Channel Related
        /// <summary>
        /// Adds a new gauge panel. The parameter is a string array: element 0 is the panel kind and
        /// element 1 the target layout. Custom panels need an active license or show a subscription
        /// or expiry dialog instead.
        /// </summary>
        private void ExecuteAddGaugeCommand(object p)
        {
            try
            {
                if (IsRecording)
                {
                    MessageBox.Show($"Stop recording before adding panel to dashboard", "Continuous Recording in Progress", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                var option = ((string[]) p);
                // In freeform mode, dashboard panels are added from the edit menu. The
                // "ShowDashboardEditMenu" message is broadcast through the MVVM Light messenger so
                // a listener can open that menu.
                if (IsFreeformPanel && option[1] == GaugeTypeEnum.Dashboard.ToString())
                {
                    MessageBox.Show($"Freeform dashboard, gage panel should be added by tapping ... button on bottom right corner and tapping Edit Dashboard", "Add from Edit Dashboard", MessageBoxButton.OK, MessageBoxImage.Information);
                    Messenger.Default.Send<string>("ShowDashboardEditMenu");
                  
                    return;
                }
                Gauge gauge = new Gauge();
                switch (option[0])
                {
                    case "Custom":
                        {
                            gauge.IsCustomPanel = true;
                            // The gauge already has IsCustomPanel set, but on either return below
                            // it is discarded without being added.
                            if (!Ixviro.Common.Globals.MainViewModel.IsLicenseActive)
                            {
                                bool valueExist = false;
                                bool expired = false;
                                if (LicenseInfo != null)
                                {
                                    valueExist = LicenseInfo.EnableCustomPanels;
                                    // A minimum-value expiration date counts as no expiry.
                                    // Otherwise the license is expired when RemainingDays is
                                    // negative, for example -1 the day after it ends.
                                    if (LicenseInfo.ExpirationDate != DateTime.MinValue)
                                    {
                                        expired = LicenseInfo.RemainingDays < 0;
                                    }
                                }
                                if (expired)
                                {
                                    ShowLicenseExpiredMessage();
                                    return;
                                }
                                else
                                {
                                    ContactUsView contactUsView = new ContactUsView();
                                    contactUsView.TitleMessage = "Subscription Required";
                                    contactUsView.Message = "Create custom dashboard with the flexibility to show/hide and resize individual components on a panel, or change the style of individual elements on the gage panel and the panel itself by altering their color, border, margin, and corner radius. This is an advanced feature requiring active MultiGage Premium subscription.";
                                    contactUsView.ShowDialog();
                                    return;
                                }
                            }
                            break;
                        }
                    default:
                        break;
                }
                // New panels start at a fixed position of 300 by 150.
                gauge.LeftPosition = 300;
                gauge.TopPosition = 150;
                AddGauge(gauge);
                // Unsubscribing before subscribing makes sure the handler is attached only once,
                // even if this gauge was subscribed earlier.
                gauge.BleDeviceChanged -= Gauge_BleDeviceChanged;
                gauge.BleDeviceChanged += Gauge_BleDeviceChanged;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Disconnects every device after confirmation. It is refused while recording.
        /// </summary>
        private void ExecuteDisconnectAllDevicesCommand(object p)
        {
            try
            {
                if (IsRecording)
                {
                    MessageBox.Show($"Stop recording before disconnecting device", "Continuous Recording in Progress", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                if (MessageBox.Show($"Are you sure you want to disconnect all devices?", "Disconnect all", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }
                // ToList takes a snapshot, so close calls that change bleDevices do not break the
                // enumeration.
                foreach (BLEDevice bleDevice in bleDevices.ToList())
                {
                    ExecuteCloseDeviceCommand(bleDevice, false, false, true);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }


        /// <summary>
        /// Shows the license-expired dialog and turns off custom panels in LicenseInfo. The change
        /// notification lets bound controls update before the dialog blocks.
        /// </summary>
        private void ShowLicenseExpiredMessage()
        {
            ContactUsView contactUsView = new ContactUsView();
            contactUsView.TitleMessage = "License Expired";
            contactUsView.Message = "Create custom dashboard with the flexibility to show/hide and resize individual components on a panel, or change the style of individual elements on the gage panel and the panel itself by altering their color, border, margin, and corner radius. Contact us for more details.";
            if (LicenseInfo != null)
            {
                LicenseInfo.EnableCustomPanels = false;
                OnPropertyChanged(nameof(LicenseInfo));
            }
            contactUsView.ShowDialog();
        }
        /// <summary>
        /// Duplicates a gauge as an unbound copy offset by 30 on both axes. The copy gets a new
        /// temporary id and becomes the selected gauge.
        /// </summary>
        private void ExecuteDuplicateGaugeCommand(object p)
        {
            try
            {
                Gauge gauge = (p as Gauge).DeepCopy();
                //make it selected
                ExecuteSetGaugeSelectedCommand(gauge);
                // The copy is cleared of its device and address, so it does not show the same
                // device as the source until it is bound again.
                gauge.BLEDevice = null;
                gauge.DeviceAddress = "";
                // The offset puts the copy 30 right and 30 down from the source, for example from
                // 300,150 to 330,180, so both panels stay visible.
                gauge.LeftPosition += 30;
                gauge.TopPosition += 30;
                AddGauge(gauge);
                gauge.BleDeviceChanged -= Gauge_BleDeviceChanged;
                gauge.BleDeviceChanged += Gauge_BleDeviceChanged;
                SelectedGauge = gauge;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Gives a gauge the next temporary id and appends it to the current GaugeRecord. The id is
        /// assigned before the add, and an exception from the add is ignored, so the counter moves
        /// on either way.
        /// </summary>
        private void AddGauge(Gauge p_Gauge)
        {
            Gauge.TempGeneratedId++;
            p_Gauge.TempGaugeId = Gauge.TempGeneratedId;
            try
            {
                GaugeRecord.Gauges.Add(p_Gauge);
            }
            catch { }
        }

        /// <summary>
        /// Selects the gauge passed in and ignores any other parameter type, including null.
        /// </summary>
        private void ExecuteSetGaugeSelectedCommand(object p)
        {
            if (p is Gauge)
            {
                SelectedGauge = (p as Gauge);
            }
        }

        /// <summary>
        /// Handles a gauge's device change by making that gauge the selection.
        /// </summary>
        private void Gauge_BleDeviceChanged(Gauge p_Gauge)
        {
            SelectedGauge = p_Gauge;
        }

        /// <summary>
        /// Raises a change only when a different collection instance is assigned. Changes to items
        /// inside the collection rely on the collection's own notifications.
        /// </summary>
        public ObservableCollection<XYGraphLegend> RealtimeXYGraphLegends
        {
            get => _RealtimeXYGraphLegends;
            set
            {
                if (_RealtimeXYGraphLegends != value)
                {
                    _RealtimeXYGraphLegends = value;
                    OnPropertyChanged(nameof(RealtimeXYGraphLegends));
                }
            }
        }

        /// <summary>
        /// Prepares the real-time plot tab. The Y-axis choices are a Timestamp entry with Id 0,
        /// selected by default, followed by the gauges of the current GaugeRecord.
        /// </summary>
        private void ExecuteSelectPlotInNewCommand(object p, bool p_FromMeasurement = false)
        {
            try
            {
                RealPlotYGauges = new ObservableCollection<Gauge>();
                RealPlotYGauges.Add(new Gauge() { Id = 0, GaugeName = "Timestamp" });
                SelectedRealPlotYGauge = RealPlotYGauges.FirstOrDefault();
                foreach (Gauge g in GaugeRecord.Gauges)
                {
                    RealPlotYGauges.Add(g);
                }
                ExecutePopulateRealPlotCommand(null);
                // Remembers whether the plot was opened from the measurement tab, so
                // ExecuteSelectMainInNewCommand can return there.
                ReturnToMeasurementFromPlot = p_FromMeasurement;
                TabInNew = TabInNew.RecordingPlot;
                SelectedMainTabIndex = 0;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// Prepares the static plot tab from the gauges of SelectedGaugeRecord. A non-null p also
        /// becomes the selected gauge.
        /// </summary>
        private void ExecuteSelectStaticPlotInNewCommand(object p, bool p_FromMeasurement = false)
        {
            try
            {
                if (p != null)
                {
                    SelectedGauge = p as Gauge;
                }

                PlotYGauges = new ObservableCollection<Gauge>();
                PlotYGauges.Add(new Gauge() { Id = 0, GaugeName = "Timestamp" });
                SelectedPlotYGauge = PlotYGauges.FirstOrDefault();
                // With no selected recording, only the Timestamp entry remains and the tab does
                // not change.
                if (SelectedGaugeRecord == null)
                {
                    return;
                }
                foreach (Gauge g in SelectedGaugeRecord.Gauges)
                {
                    PlotYGauges.Add(g);
                }
                ExecutePopulatePlotCommand(null);
                ReturnToMeasurementFromPlot = p_FromMeasurement;
                TabInNew = TabInNew.StaticPlot;
                SelectedMainTabIndex = 0;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        /// <summary>
        /// A plain List gives no item notifications, so consumers see new legends only when a new
        /// list instance is assigned.
        /// </summary>
        public List<XYGraphLegend> XYGraphLegends
        {
            get => _XYGraphLegends;
            set
            {
                if (_XYGraphLegends != value)
                {
                    _XYGraphLegends = value;
                    OnPropertyChanged(nameof(XYGraphLegends));
                }
            }
        }

        /// <summary>
        /// Clears the selected gauge. Nothing else changes here.
        /// </summary>
        private void ExecuteShowHideRecordingSummaryCommand(object p)
        {
            try
            {
                SelectedGauge = null;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion
        #region Common
        /// <summary>
        /// Returns to the main view. If the plot was opened from measurement, it first switches to
        /// main tab 2 and clears that flag, so the jump happens only once.
        /// </summary>
        private void ExecuteSelectMainInNewCommand(object p)
        {
            try
            {
                if (ReturnToMeasurementFromPlot)
                {
                    SelectedMainTabIndex = 2;
                    ReturnToMeasurementFromPlot = false;
                }
                TabInNew = TabInNew.Main;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Leaves the saving view through the main-view handler, then forces main tab 2 when saving
        /// was opened from Measurement, whatever the plot flag was.
        /// </summary>
        private void ExecuteBackFromSavingCommand(object p)
        {
            try
            {
                ExecuteSelectMainInNewCommand(null);
                if (SaveShownFrom == SaveShownFrom.Measurement)
                {
                    SelectedMainTabIndex = 2;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion
        #region Plant Machine and Recordings
        /// <summary>
        /// Adds the plant from a saved PlantView to Plants and selects it. A cancelled dialog
        /// changes nothing.
        /// </summary>
        private void ExecuteAddPlantCommand(object p)
        {
            try
            {
                PlantView plantView = new PlantView();
                plantView.ShowDialog();
                if (plantView.IsSaved)
                {
                    Plants.Add(plantView.Plant);
                    SelectedPlant = plantView.Plant;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }
        #endregion


    }
}
