/*
 * Handles license activation and validation, USB dongle driver setup and detachment, gauge
 * zeroing, BLE manager settings, the export trigger key, dashboard layout export, recording reset
 * and ClickOnce update checks for the main view model. Activation reads a chosen .lic file into
 * License and copies its trimmed text to license.lic under the base path. ValidateLicense and
 * VerifyApplicationStatus then each reload the embedded certificate into Globals._certPubicKeyData
 * and parse that file again, so the file on disk decides the outcome once License is non-empty.
 * The update check runs on a BackgroundWorker whose completion handler turns an UpdateStatuses
 * result into IsUpdateAvailable. Export works on a copy built by CopyGaugeRecord, so resetting
 * values for the file leaves the live gauges unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using System.Diagnostics;
using static QLicense.LicenseHandler;
using WPFCustomMessageBox;
using System.IO;
using QLicense;
using DemoLicense;
using Ixviro.SoftwareLog;
using Windows_BLE;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using Ixviro.Models;
using Ixviro.Common;
using Ixviro.Views;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using Ixviro.Helpers;

namespace Ixviro.ViewModels
{
    public partial class MainViewModel : BindableBase
    {
        #region Member Variables

        /// <summary>
        /// License bound to the view; VerifyApplicationStatus assigns it only when the parsed
        /// status is IsValid, and the setter raises a change notice only when the reference
        /// actually differs.
        /// </summary>
        public MyLicense LicenseInfo
        {
            get
            {
                return _LicenseInfo;
            }
            set
            {
                if (_LicenseInfo != value)
                {
                    _LicenseInfo = value;
                    OnPropertyChanged("LicenseInfo");
                }
            }
        }

        /// <summary>
        /// Filled from Globals._certPubicKeyData in InitializeActivation; the validation methods
        /// below read the Globals field directly.
        /// </summary>
        private byte[] CertificatePublicKeyData { get; set; }
        /// <summary>
        /// When true, ValidateLicense shows the status message for invalid, wrong-device or expired
        /// results; InitializeActivation sets it before its first validation.
        /// </summary>
        private bool ShowMessageAfterValidation { get; set; }
        private Type LicenseObjectType { get; set; }

        /// <summary>
        /// Raw text of the most recently chosen license file; ValidateLicense only checks that it
        /// is not empty or whitespace before parsing license.lic from disk.
        /// </summary>
        private string License
        {
            get => _License;
            set
            {
                if (_License != value)
                {
                    _License = value;
                    OnPropertyChanged("License");
                }
            }
        }
        /// <summary>
        /// Computed by LicenseHandler.GenerateUID on every read; nothing is cached here.
        /// </summary>
        public string UID { get => LicenseHandler.GenerateUID("Multigage"); }
        /// <summary>
        /// Trimmed form of License that is written to license.lic, so surrounding whitespace in the
        /// chosen file never reaches the parser.
        /// </summary>
        string LicenseBASE64String { get => License.Trim(); }

        /// <summary>
        /// Created lazily on first read and then reused, so bindings always see the same
        /// RelayCommand instance.
        /// </summary>
        public ICommand ActivateSoftwareCommand
        {
            get
            {
                if (_ActivateSoftwareCommand == null)
                {
                    _ActivateSoftwareCommand = new RelayCommand((p) => ExecuteActivateSoftwareCommand(p));
                }
                return _ActivateSoftwareCommand;
            }
        }

        /// <summary>
        /// Lets the user pick a .lic file, stores its trimmed text as license.lic in
        /// Globals.BasePath and validates it; a failed check shows the expired message and deletes
        /// that file again.
        /// </summary>
        private void ExecuteActivateSoftwareCommand(object p)
        {
            try
            {
                System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
                openFileDialog1.Filter = "Multigage License files (*.lic)|*.lic";
                openFileDialog1.FilterIndex = 2;
                openFileDialog1.RestoreDirectory = true;

                // Cancelling the dialog, or a path that no longer exists, ends the method without
                // touching License or the license file.
                if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    if (File.Exists(openFileDialog1.FileName))
                    {
                        License = System.IO.File.ReadAllText(openFileDialog1.FileName);
                        // The file must be written before ValidateLicense runs, because validation
                        // parses license.lic from disk rather than the License text.
                        System.IO.File.WriteAllText(System.IO.Path.Combine(Ixviro.Common.Globals.BasePath, "license.lic"), LicenseBASE64String);
                        if (ValidateLicense())
                        {
                            WPFCustomMessageBox.CustomMessageBox.Show("You have activated the Custom Dashboard Panels feature", "Feature Activated", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        }
                        else
                        {
                            ShowLicenseExpiredMessage();
                            // Removing the rejected file sends later checks into the not-activated
                            // branch instead of re-reading a bad license.
                            File.Delete(System.IO.Path.Combine(Ixviro.Common.Globals.BasePath, "license.lic"));
                        }
                        // Runs after both outcomes so LicenseExpireInMessage and, for a valid
                        // file, LicenseInfo reflect what is now on disk.
                        VerifyApplicationStatus();
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors from the dialog, file I/O or validation are handed to HandleException
                // with the class and method name instead of propagating to the command caller.
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// Start-up step: enables messages for the first validation, records the certificate bytes
        /// and sets the license type used by this view model.
        /// </summary>
        private void InitializeActivation()
        {
            try
            {
                ShowMessageAfterValidation = true;
                CertificatePublicKeyData = Globals._certPubicKeyData;
                // The boolean result is discarded; any failure is reported to the user inside
                // ValidateLicense, which is why ShowMessageAfterValidation is set first.
                ValidateLicense();
                LicenseObjectType = typeof(MyLicense);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// Returns true only when license.lic parses as IsValid and either has no expiry date or
        /// has RemainingDays of zero or more; for example 0 remaining days passes while -1 fails.
        /// </summary>
        private bool ValidateLicense()
        {
            try
            {
                MyLicense License = null;
                // An empty License short-circuits to false before any certificate or file work,
                // even if license.lic exists on disk.
                if (String.IsNullOrWhiteSpace(this.License)) return false;

                string msg = string.Empty;
                LicenseStatus status = LicenseStatus.Invalid;
                Assembly assembly = Assembly.GetExecutingAssembly();

                // The embedded certificate stream is copied into a byte array that replaces
                // Globals._certPubicKeyData and serves as the verifying key for the parse below.
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    assembly.GetManifestResourceStream("Ixviro.LicenseVerify.cer").CopyTo(memoryStream);
                    Globals._certPubicKeyData = memoryStream.ToArray();
                }
                // Without license.lic the status is forced to InvalidDeviceId with a not-activated
                // message, so the invalid branch below reports it like any other rejected license.
                if (File.Exists(Globals.BasePath + @"\license.lic"))
                {
                    // ParseLicenseFromBASE64String checks the file text against the certificate
                    // bytes and reports the outcome through status and msg; the cast expects a
                    // MyLicense back.
                    License = (MyLicense)ParseLicenseFromBASE64String(typeof(MyLicense), File.ReadAllText(Globals.BasePath + @"\license.lic"), Globals._certPubicKeyData, out status, out msg);
                }
                else
                {
                    status = LicenseStatus.InvalidDeviceId;
                    msg = "Your copy of this application is not activated";
                }
                switch (status)
                {
                    case LicenseStatus.IsValid:
                        {
                            // DateTime.MinValue marks a license without an expiry date, which
                            // skips the remaining-days check and is accepted.
                            if (License.ExpirationDate != DateTime.MinValue)
                            {
                                if (License.RemainingDays < 0)
                                {
                                    return false;
                                }
                            }
                            return true;
                        }
                    case LicenseStatus.Invalid:
                    case LicenseStatus.InvalidDeviceId:
                    case LicenseStatus.Expired:
                        {
                            // Only these three statuses can show a message; any other status falls
                            // to default and returns false silently.
                            if (ShowMessageAfterValidation)
                            {
                                WPFCustomMessageBox.CustomMessageBox.Show(msg, "License is INVALID", MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                            return false;
                        }
                    default:
                        return false;
                }
            }
            catch (Exception ex)
            {
                // Any exception during validation is logged and treated as an invalid license.
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
                return false;
            }

        }
        /// <summary>
        /// Re-parses license.lic and, for a valid license, raises expiry warnings and assigns
        /// LicenseInfo; for every other status it leaves LicenseInfo as it was and only clears the
        /// expiry text.
        /// </summary>
        private void VerifyApplicationStatus()
        {
            try
            {
                // Cleared first so a license that is no longer close to expiry, or no longer
                // valid, drops the previous banner text.
                LicenseExpireInMessage = "";
                MyLicense License = null;

                string msg = string.Empty;
                LicenseStatus status = LicenseStatus.Invalid;
                Assembly assembly = Assembly.GetExecutingAssembly();

                using (MemoryStream memoryStream = new MemoryStream())
                {
                    assembly.GetManifestResourceStream("Ixviro.LicenseVerify.cer").CopyTo(memoryStream);
                    Globals._certPubicKeyData = memoryStream.ToArray();
                }
                if (File.Exists(Globals.BasePath + @"\license.lic"))
                {
                    License = (MyLicense)ParseLicenseFromBASE64String(typeof(MyLicense), File.ReadAllText(Globals.BasePath + @"\license.lic"), Globals._certPubicKeyData, out status, out msg);
                }
                else
                {
                    status = LicenseStatus.InvalidDeviceId;
                    msg = "Your copy of this application is not activated";
                }

                switch (status)
                {
                    case LicenseStatus.IsValid:
                        if (License.ExpirationDate != DateTime.MinValue)
                        {
                            // The contact dialog and banner appear for 1 to 14 remaining days; for
                            // example 14 shows them, 15 does not, and 0 triggers neither this nor
                            // the expired message.
                            if (License.RemainingDays <= 14 && License.RemainingDays > 0)
                            {
                                string message = String.Format("Custom Dashboard Panels feature license will expire in {0} days. Please renew your license in time", License.RemainingDays);
                                LicenseExpireInMessage = String.Format("License Expiring in {0} days", License.RemainingDays);
                                var contactWindow = new ContactUsView();
                                contactWindow.TitleMessage = "License Expiring Alert";
                                contactWindow.Message = message;
                                // ShowDialog blocks until the user closes the contact window, so
                                // LicenseInfo is assigned only after that.
                                contactWindow.ShowDialog();
                            }

                            // Negative remaining days show the expired message, but LicenseInfo is
                            // still assigned below.
                            if (License.RemainingDays < 0)
                            {
                                ShowLicenseExpiredMessage();
                            }
                        }
                        LicenseInfo = License;
                        break;
                    case LicenseStatus.Invalid:
                    case LicenseStatus.InvalidDeviceId:
                    case LicenseStatus.Expired:
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        #endregion
        /// <summary>
        /// Offers to install the USB dongle driver unless the registry flag
        /// IsDriverInstallAttemptMade already converts to true; a No answer leaves the flag unset,
        /// so the question is asked again on a later call.
        /// </summary>
        private static void DriverInstall()
        {
            bool installDriver;

            // An empty flag means no attempt yet; any non-empty value must convert with
            // Convert.ToBoolean, and only true skips the prompt.
            if (!String.IsNullOrWhiteSpace(Ixviro.Common.Globals.ReadRegistryPropertyValue("IsDriverInstallAttemptMade")) && Convert.ToBoolean(Ixviro.Common.Globals.ReadRegistryPropertyValue("IsDriverInstallAttemptMade")))
                return;
            installDriver = true;
            // The question is marshalled to the UI thread with a synchronous Invoke, so
            // installDriver already holds the answer when it is tested below.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
            {
                if (WPFCustomMessageBox.CustomMessageBox.Show("Would you like to install USB dongle driver?", "Install USB dongle?", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question) != MessageBoxResult.Yes)
                    installDriver = false;
            }));

            if (!installDriver)
                return;

            // InfDefaultInstall from the system directory receives the bundled .inf path in
            // quotes, so spaces in the start-up path stay part of one argument.
            var filename = System.Windows.Forms.Application.StartupPath + @"\Drivers\usbserial.inf";
            var command = Environment.SystemDirectory + @"\InfDefaultInstall.exe";
            string args = "\"" + filename + "\"";

            using (var myProcess = new System.Diagnostics.Process())
            {
                myProcess.StartInfo.FileName = command;
                myProcess.StartInfo.Arguments = args;

                myProcess.Start();

                // Waiting for the installer to exit means the flag is written only after the
                // install run has finished, whatever its result.
                myProcess.WaitForExit();
            }
            Ixviro.Common.Globals.WriteRegistryPropertyValue("IsDriverInstallAttemptMade", "True");
        }

        #region Other

        /// <summary>
        /// Sets or clears zeroing on the gauge's device in bleDevices; ReadingIndex Zero updates
        /// isZeroed and readingRef, One updates isZeroed1 and readingRef1, and other values change
        /// nothing. Zeroing copies the current original reading into the reference, and clearing
        /// resets the reference to 0.
        /// </summary>
        private void changeZero(Gauge gauge, bool p_ZeroValue)
        {
            if (gauge.BLEDevice == null)
                return;
            // IndexOf returns -1 for a device not in bleDevices, which the range check then skips.
            var i = bleDevices.IndexOf(gauge.BLEDevice);
            if (i >= 0 && i < bleDevices.Count)
                switch (gauge.ReadingIndex)
                {
                    case ReadingIndexEnum.Zero:
                        var device1 = bleDevices[i];
                        device1.isZeroed = p_ZeroValue;
                        if (!p_ZeroValue)
                        {
                            device1.readingRef = 0f;
                        }
                        else
                        {
                            device1.readingRef = device1.readingOriginal;
                            Console.WriteLine(device1.reading);
                        }
                        break;
                    case ReadingIndexEnum.One:
                        var device2 = bleDevices[i];
                        device2.isZeroed1 = p_ZeroValue;
                        if (!p_ZeroValue)
                        {
                            device2.readingRef1 = 0f;
                        }
                        else
                        {
                            device2.readingRef1 = device2.readingOriginal1;
                        }
                        break;
                    default:
                        break;
                }
        }
        #endregion

        /// <summary>
        /// Called from a BLE manager when its connection limit changes; the lookup by tag is run on
        /// the UI thread and any error is logged.
        /// </summary>
        public void ConnectionLimitUpdatedCallbackHandler(int ManagerTag)
        {
            try
            {
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                {
                    GetBLEManagerByTag(ManagerTag);
                }));
            }
            catch (Exception e)
            {
                HandleException.FoundException(e, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, false, false);
            }
        }

        /// <summary>
        /// Copies the unit, resolution, pressure, rotation, laser, angle, temperature, load and
        /// timeout settings into the manager, mostly via Convert.ToInt32, then shares the device
        /// list and activation codes with it.
        /// </summary>
        public void SetBLEManagerSettings(Windows_BLE.BLEManager p_BLEManager)
        {
            try
            {
                p_BLEManager.ReadingUnit = Convert.ToInt32(Settings.ReadingUnit);
                p_BLEManager.Resolution = Settings.Resolution;
                p_BLEManager.PressureUnit = Convert.ToInt32(Settings.PressureUnit);
                p_BLEManager.PressureFactor1 = Settings.PressureFactor1;
                p_BLEManager.PressureFactor2 = Settings.PressureFactor2;
                p_BLEManager.RotationAngle = Convert.ToInt32(Settings.RotationAngle);
                p_BLEManager.RotationDirection = Convert.ToInt32(Settings.RotationDirection);
                p_BLEManager.LaserDataRate = Convert.ToInt32(Settings.LaserDataRate);
                p_BLEManager.LoadCellUnit = Convert.ToInt32(Settings.LoadCellUnit);
                p_BLEManager.AngleSensor = Convert.ToInt32(Settings.AngleSensor);
                p_BLEManager.PressureReading = Convert.ToInt32(Settings.PressureReading);
                p_BLEManager.LaserUnit = Convert.ToInt32(Settings.LaserUnit);
                p_BLEManager.AngleUnit = Convert.ToInt32(Settings.AngleUnit);
                p_BLEManager.TemperatureUnit = Convert.ToInt32(Settings.TemperatureUnit);
                p_BLEManager.ConnectionTimeout = Settings.ConnectionTimeout;

                // The manager gets the same collection instance, so changes it makes to devices
                // are seen by this view model too.
                p_BLEManager.completeBleDevices = bleDevices;
                p_BLEManager.LoadUnit = Convert.ToInt32(Settings.LoadUnit);
                // Rebuilt on every call, so codes removed from Settings.Activations do not remain
                // in the manager.
                p_BLEManager.activationCodes = new List<string>();
                foreach (Activation obj in Settings.Activations)
                {
                    p_BLEManager.activationCodes.Add(obj.Code);
                }
            }
            catch (Exception e)
            {
                HandleException.FoundException(e, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, false, false);
            }
        }

        #region Export Trigger, Dashboard Export and Software Update

        /// <summary>
        /// Global key hook: Settings.ExportTriggerKey values 2 to 12 select F2 to F12, any other
        /// value falls back to F9, and pressing that key records a reading.
        /// </summary>
        private void KListener_KeyDown(object sender, Ownskit.Utils.RawKeyEventArgs args)
        {
            try
            {
                if (Settings == null)
                    return;

                Key triggerKey = Key.F9;
                switch (Settings.ExportTriggerKey)
                {
                    case 2:
                        triggerKey = Key.F2;
                        break;
                    case 3:
                        triggerKey = Key.F3;
                        break;
                    case 4:
                        triggerKey = Key.F4;
                        break;
                    case 5:
                        triggerKey = Key.F5;
                        break;
                    case 6:
                        triggerKey = Key.F6;
                        break;
                    case 7:
                        triggerKey = Key.F7;
                        break;
                    case 8:
                        triggerKey = Key.F8;
                        break;
                    case 9:
                        triggerKey = Key.F9;
                        break;
                    case 10:
                        triggerKey = Key.F10;
                        break;
                    case 11:
                        triggerKey = Key.F11;
                        break;
                    case 12:
                        triggerKey = Key.F12;
                        break;
                    default:
                        break;
                }

                if (args.Key == triggerKey)
                {
                    // Presses within 500 ms of the last accepted trigger are ignored; for example
                    // a second press after 300 ms does nothing, while one after 600 ms records
                    // again.
                    if ((DateTime.Now - lastTriggerTime).TotalMilliseconds > 500)
                    {
                        Console.WriteLine("trigger time difference {0}", (DateTime.Now - lastTriggerTime).TotalMilliseconds);
                        lastTriggerTime = DateTime.Now;
                        ExecuteRecordCommand(null);
                    }

                }
            }
            catch (Exception ex)
            {

                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, false, true);
            }
        }


        /// <summary>
        /// Sets CanWriteRealtimeLog to true when focus moves to another process and false when it
        /// lands in a process whose upper-cased name is IXVIRO.
        /// </summary>
        private void OnFocusChangedHandler(
            object src, System.Windows.Automation.AutomationFocusChangedEventArgs args)
        {
            try
            {
                System.Windows.Automation.AutomationElement el = src as System.Windows.Automation.AutomationElement;

                if (el != null)
                {
                    string name = el.Current.Name;
                    string id = el.Current.AutomationId;
                    int pid = el.Current.ProcessId;

                    // The Process object is disposed after the name check; failures such as a
                    // process that has already exited are swallowed by the empty catch.
                    using (Process p = Process.GetProcessById(pid))
                    {
                        if (p.ProcessName.ToUpper() != "IXVIRO")
                        {
                            CanWriteRealtimeLog = true;
                        }
                        else
                        {
                            CanWriteRealtimeLog = false;
                        }
                    }


                }
            }
            catch
            {
            }

        }

        void AddReadingWrapper(Gauge p_Gauge, float p_Reading, DateTime p_CreationTime, bool p_IsRecorded)
        {
            p_Gauge.AddReading(p_Reading, p_CreationTime, p_IsRecorded);
        }

        /// <summary>
        /// Exports a copy of the gauge record without readings, with recorded and live min, max and
        /// detail counts set to 0, together with panel mode, background image, canvas size and the
        /// read-only flag.
        /// </summary>
        public void ExportDashboardLayoutToFile(string p_FileLocation, bool p_IsReadonly = false)
        {
            try
            {
                var GaugeRecord = CopyGaugeRecord(this.GaugeRecord, false);
                foreach (Gauge gauge in GaugeRecord.Gauges)
                {
                    gauge.RecordedMin = 0;
                    gauge.RecordedMax = 0;
                    gauge.GaugeDetailsCount = 0;
                    gauge.Min = 0;
                    gauge.Max = 0;
                }
                DashboardConfiguration DashboardConfiguration = new DashboardConfiguration() { GaugeRecord = GaugeRecord, PanelMode = this.PanelMode, BackgroundImage = BackgroundImageArray, Width = FreeformCanvasWidth, Height = FreeformCanvasHeight, IsReadonly = p_IsReadonly };

                // Only the 2.0 layout sets Version explicitly; otherwise the configuration keeps
                // its default value.
                if (IsDashboardConfiguration2_0)
                {
                    DashboardConfiguration.Version = "2.0";
                }
                GaugeRecord.ExportDashboardLayout(p_FileLocation, DashboardConfiguration);
            }
            catch (Exception e)
            {
                HandleException.FoundException(e, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// Empties each gauge's readings and resets recorded extremes and counts; when
        /// p_SwitchRecordingMode is true it also flips IsRecording, and it always marks the
        /// recording as unsaved.
        /// </summary>
        private void ClearRecording(bool p_SwitchRecordingMode)
        {
            try
            {
                foreach (Gauge gauge in GaugeRecord.Gauges)
                {
                    gauge.GaugeDetails.Clear();
                    gauge.GaugeDetailsCount = 0;
                    gauge.RecordedMax = 0;
                    gauge.RecordedMin = 0;
                }
                if (p_SwitchRecordingMode)
                    IsRecording = !IsRecording;
                IsRecordingSaved = false;
            }
            catch (Exception e)
            {
                HandleException.FoundException(e, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// Builds new Gauge objects carrying layout, limits, reading summary and control-state
        /// values; when p_GaugeDetails is true each stored reading is also copied into a new
        /// GaugeDetail.
        /// </summary>
        private static GaugeRecord CopyGaugeRecord(GaugeRecord p_GaugeRecord, bool p_GaugeDetails = true)
        {
            GaugeRecord GaugeRecord = new GaugeRecord
            {
                Id = p_GaugeRecord.Id,
                Name = p_GaugeRecord.Name,
                CreationTime = p_GaugeRecord.CreationTime
            };
            GaugeRecord.Gauges = new ObservableCollection<Gauge>();
            foreach (Gauge gauge in p_GaugeRecord.Gauges)
            {
                Gauge gauge2 = new Gauge
                {
                    Id = gauge.Id,
                    UpperLimit = gauge.UpperLimit,
                    LowerLimit = gauge.LowerLimit,
                    IsLimitEnabled = gauge.IsLimitEnabled,
                    GaugeWidth = gauge.GaugeWidth,
                    GaugeHeight = gauge.GaugeHeight,
                    LeftPosition = gauge.LeftPosition,
                    TopPosition = gauge.TopPosition,
                    GaugeName = gauge.GaugeName,
                    SignalStrength = gauge.SignalStrength,
                    Unit = gauge.Unit,
                    BatteryLevel = gauge.BatteryLevel,
                    Max = gauge.Max,
                    Min = gauge.Min,
                    RecordedMax = gauge.RecordedMax,
                    RecordedMin = gauge.RecordedMin,
                    ZeroErrorValue = gauge.ZeroErrorValue,
                    LastReading = gauge.LastReading,
                    GaugeMode = gauge.GaugeMode,
                    UpperRange = gauge.UpperRange,
                    LowerRange = gauge.LowerRange,
                    PeakHoldMode = gauge.PeakHoldMode,
                    GaugeDetailsCount = gauge.GaugeDetailsCount,
                    DeviceName = gauge.DeviceName,
                    SettingsControlState = gauge.SettingsControlState,
                    BatteryControlState = gauge.BatteryControlState,
                    ReadingControlState = gauge.ReadingControlState,
                    SignalControlState = gauge.SignalControlState,
                    DisplayNameControlState = gauge.DisplayNameControlState,
                    PeakHoldControlState = gauge.PeakHoldControlState,
                    ZeroControlState = gauge.ZeroControlState,
                    CloseControlState = gauge.CloseControlState,
                    MinControlState = gauge.MinControlState,
                    MaxControlState = gauge.MaxControlState,
                    TirControlState = gauge.TirControlState,
                    ClearControlState = gauge.ClearControlState,
                    CustomGaugeControlState = gauge.CustomGaugeControlState,
                    UnitControlState = gauge.UnitControlState,
                    IsCustomPanel = gauge.IsCustomPanel,
                    GraphControlState = gauge.GraphControlState,
                    PanelState = gauge.PanelState,
                    DeviceAddress = gauge.DeviceAddress,
                    IsAbsoluteReading = gauge.IsAbsoluteReading
                };


                if (p_GaugeDetails)
                {
                    // The count is saved and restored around the new collection, so the copied
                    // GaugeDetailsCount survives even if assigning GaugeDetails resets it.
                    var i = gauge2.GaugeDetailsCount;
                    gauge2.GaugeDetails = new ObservableCollectionExtension<GaugeDetail>();
                    gauge2.GaugeDetailsCount = i;

                    foreach (GaugeDetail gaugeDetail in gauge.GaugeDetails)
                    {
                        GaugeDetail item = new GaugeDetail
                        {
                            Id = gaugeDetail.Id,
                            CreationTime = gaugeDetail.CreationTime,
                            Reading = gaugeDetail.Reading
                        };
                        gauge2.GaugeDetails.Add(item);
                    }
                }
                GaugeRecord.Gauges.Add(gauge2);
            }
            return GaugeRecord;
        }

        /// <summary>
        /// WMI event handler: lists the current serial ports, and each BLE manager whose port name
        /// is no longer present is reported, removed and has every device closed on the UI thread.
        /// </summary>
        void USBDeviceRemoved(object sender, EventArrivedEventArgs e)
        {
            ObservableCollection<ComPort> ports = new ObservableCollection<ComPort>();
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SerialPort"))
            using (var searcherPorts = searcher.Get())
            {
                foreach (var port in searcherPorts)
                {
                    ports.Add(new ComPort() { DeviceID = port["DeviceID"].ToString(), Caption = port["Caption"].ToString() });
                }
            }
            // Iterating a ToList snapshot lets managers be removed from bleManagers inside the
            // loop.
            foreach (var bleManager in bleManagers.ToList())
            {
                if (!ports.Any(x => x.DeviceID == bleManager.port.PortName))
                {
                    Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate
                    {
                        WPFCustomMessageBox.CustomMessageBox.Show("USB dongle at port number " + bleManager.port.PortName + " has been detached", "USB dongle detached", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        bleManagers.Remove(bleManager);
                        // Another snapshot, so closing devices cannot break enumeration of
                        // bleManager.bleDevices.
                        foreach (BLEDevice bLEDevice in bleManager.bleDevices.ToList())
                        {
                            ExecuteCloseDeviceCommand(bLEDevice, true, true, true);
                            Console.WriteLine(bLEDevice.deviceName + " Disconnected");
                        }
                    }));
                }
            }
        }

        /// <summary>
        /// Result codes passed from the worker's update check to its completion handler; the last
        /// four record why no update answer was obtained.
        /// </summary>
        private enum UpdateStatuses
        {
            NoUpdateAvailable,
            UpdateAvailable,
            UpdateRequired,

            NotDeployedViaClickOnce,
            DeploymentDownloadException,
            InvalidDeploymentException,
            InvalidOperationException
        }

        /// <summary>
        /// Starts the ClickOnce update check off the UI thread; when it finishes, the completion
        /// handler may change IsUpdateAvailable.
        /// </summary>
        public void CheckSoftwareUpdate()
        {
            try
            {
                var bgWorker = new BackgroundWorker();
                bgWorker.DoWork += bgWorker_DoWork;
                bgWorker.RunWorkerCompleted += bgWorder_RunWorkerCompleted;

                bgWorker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, false, true);
            }
        }
        /// <summary>
        /// Leaves e.Result null when there is no current deployment, no detail info or an
        /// unexpected error, which the completion handler treats as nothing to do.
        /// </summary>
        void bgWorker_DoWork(object sender, DoWorkEventArgs e)
        {

            try
            {
                System.Deployment.Application.UpdateCheckInfo info = null;
                if (!System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
                {
                    e.Result = UpdateStatuses.NotDeployedViaClickOnce;
                    return;
                }
                System.Deployment.Application.ApplicationDeployment ad = System.Deployment.Application.ApplicationDeployment.CurrentDeployment;
                if (ad == null)
                {
                    return;
                }
                try
                {
                    info = ad.CheckForDetailedUpdate();
                    if (info == null)
                    {
                        return;
                    }
                }
                catch (System.Deployment.Application.DeploymentDownloadException)
                {
                    e.Result = UpdateStatuses.DeploymentDownloadException;
                    return;
                }
                catch (System.Deployment.Application.InvalidDeploymentException)
                {
                    e.Result = UpdateStatuses.InvalidDeploymentException;
                    return;
                }
                catch (InvalidOperationException)
                {
                    e.Result = UpdateStatuses.InvalidOperationException;
                    return;
                }

                // UpdateRequired and UpdateAvailable are kept apart here but both set
                // IsUpdateAvailable to true on completion.
                if (info.UpdateAvailable)
                    if (info.IsUpdateRequired)
                        e.Result = UpdateStatuses.UpdateRequired;
                    else
                        e.Result = UpdateStatuses.UpdateAvailable;
                else
                    e.Result = UpdateStatuses.NoUpdateAvailable;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, false, true);
            }
        }
        void bgWorder_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {

            try
            {
                // A null result, or any of the error statuses, leaves IsUpdateAvailable unchanged.
                if (e == null || e.Result == null)
                    return;
                switch (((UpdateStatuses)e.Result))
                {
                    case UpdateStatuses.NoUpdateAvailable:
                        IsUpdateAvailable = false;
                        break;
                    case UpdateStatuses.UpdateRequired:
                    case UpdateStatuses.UpdateAvailable:
                        IsUpdateAvailable = true;
                        break;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, false, true);
            }
        }
        /// <summary>
        /// Applies the update synchronously and offers a restart; Restart starts a new instance and
        /// Shutdown closes this one. Only DeploymentDownloadException is caught and logged here.
        /// </summary>
        private void UpdateApplication()
        {
            try
            {
                // The busy state covers the blocking Update call.
                UIServices.SetBusyState();
                System.Deployment.Application.ApplicationDeployment ad = System.Deployment.Application.ApplicationDeployment.CurrentDeployment;
                ad.Update();
                if (
                    CustomMessageBox.Show(
                        "The application has been upgraded, do you want restart now?",
                        "Application upgraded",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    System.Windows.Forms.Application.Restart();
                    Application.Current.Shutdown();
                }
            }
            catch (System.Deployment.Application.DeploymentDownloadException dde)
            {
                HandleException.FoundException(dde, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, false, true);
            }
        }
        #endregion
    }
}
