/*
 * Backs the settings screen: the constructor fills the option lists used by the drop-downs, takes
 * a deep copy of Globals.MainViewModel.Settings for editing and starts an hourly license check.
 * Most edits, including activation codes added or removed, change only that copy until Save stores
 * it, writes a fresh copy back to the main view model and closes devices on the ble managers when
 * the gauge working mode switches into or out of Advertising. Cancel throws the copy away by
 * copying again. License commands call CryptlexWrapper and keep
 * Globals.MainViewModel.IsLicenseActive in step with the result, while the remaining commands open
 * dialogs or web pages.
 */
using Ixviro.Common;
using Ixviro.Models;
using Ixviro.SoftwareLog;
using Ixviro.Views;
using Ixviro.Wrappers;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace Ixviro.ViewModels
{
    public class SettingsViewModel : BindableBase
    {
        /// <summary>
        /// Kept in a field so the hourly license check keeps running for the life of this view
        /// model.
        /// </summary>
        System.Threading.Timer ValidateLicenseTimer;
        private bool _IsActivationCodeFocused = false;
        public bool IsActivationCodeFocused
        {
            get
            {
                return _IsActivationCodeFocused;
            }

            // When the value is unchanged it first raises a notification with false, then sets the
            // value and notifies again. Assigning true while it is already true therefore still
            // gives a binding a false-to-true change, so two failed activations in a row both
            // signal focus again.
            set
            {
                if (_IsActivationCodeFocused == value)
                {
                    _IsActivationCodeFocused = false;
                    OnPropertyChanged("IsActivationCodeFocused");
                }
                _IsActivationCodeFocused = value;
                OnPropertyChanged("IsActivationCodeFocused");
            }
        }

        private string _ActivateCode;
        public string ActivateCode
        {
            get
            {
                return _ActivateCode;
            }

            set
            {
                if (_ActivateCode != value)
                {
                    _ActivateCode = value;
                    OnPropertyChanged("ActivateCode");
                }
            }
        }
        /// <summary>
        /// Bound to the add-activation input; ExecuteAddActivationCommand replaces it with a new
        /// instance after each successful add.
        /// </summary>
        private Activation _Activation;
        public Activation Activation
        {
            get
            {
                return _Activation;
            }

            set
            {
                if (_Activation != value)
                {
                    _Activation = value;
                    OnPropertyChanged("Activation");
                }
            }
        }

        /// <summary>
        /// Working copy of the application settings; the view edits this object, not
        /// Globals.MainViewModel.Settings, until Save.
        /// </summary>
        private Settings _Settings;
        public Settings Settings
        {
            get
            {
                return _Settings;
            }

            set
            {
                if (_Settings != value)
                {
                    _Settings = value;
                    OnPropertyChanged("Settings");
                }
            }
        }

        private ObservableCollection<KeyValueObject> _LaserDataRates;
        public ObservableCollection<KeyValueObject> LaserDataRates
        {
            get { return _LaserDataRates; }
            set
            {
                if (_LaserDataRates != value)
                {
                    _LaserDataRates = value;
                    OnPropertyChanged("LaserDataRates");
                }
            }
        }

        private ObservableCollection<KeyValueObject> _ExportTriggerKeys;
        public ObservableCollection<KeyValueObject> ExportTriggerKeys
        {
            get { return _ExportTriggerKeys; }
            set
            {
                if (_ExportTriggerKeys != value)
                {
                    _ExportTriggerKeys = value;
                    OnPropertyChanged("ExportTriggerKeys");
                }
            }
        }

        private ObservableCollection<KeyValueObject> _DecimalDigits;
        public ObservableCollection<KeyValueObject> DecimalDigits
        {
            get { return _DecimalDigits; }
            set
            {
                if (_DecimalDigits != value)
                {
                    _DecimalDigits = value;
                    OnPropertyChanged("DecimalDigits");
                }
            }
        }

        private ObservableCollection<KeyValueObject> _RecordingRates;
        public ObservableCollection<KeyValueObject> RecordingRates
        {
            get { return _RecordingRates; }
            set
            {
                if (_RecordingRates != value)
                {
                    _RecordingRates = value;
                    OnPropertyChanged("RecordingRates");
                }
            }
        }

        private ObservableCollection<KeyValueObject> _ConnectionTimeouts;
        public ObservableCollection<KeyValueObject> ConnectionTimeouts
        {
            get { return _ConnectionTimeouts; }
            set
            {
                if (_ConnectionTimeouts != value)
                {
                    _ConnectionTimeouts = value;
                    OnPropertyChanged("ConnectionTimeouts");
                }
            }
        }

        public SettingsViewModel()
        {
            RecordingRates = new ObservableCollection<KeyValueObject>();

            // Each key is the sampling interval in milliseconds, matching its label: 100 gives 10
            // samples/sec, 60000 gives one sample a minute, and 33 approximates 30 per second.
            RecordingRates.Add(new KeyValueObject(33, "30 samples/sec (WiMER3 only)"));
            RecordingRates.Add(new KeyValueObject(100, "10 samples/sec"));
            RecordingRates.Add(new KeyValueObject(125, "8 samples/sec"));
            RecordingRates.Add(new KeyValueObject(200, "5 samples/sec"));
            RecordingRates.Add(new KeyValueObject(500, "2 samples/sec"));
            RecordingRates.Add(new KeyValueObject(1000, "1 sample/sec"));
            RecordingRates.Add(new KeyValueObject(5000, "5 secs/sample"));
            RecordingRates.Add(new KeyValueObject(10000, "10 secs/sample"));
            RecordingRates.Add(new KeyValueObject(30000, "30 secs/sample"));
            RecordingRates.Add(new KeyValueObject(60000, "1 min/sample"));
            RecordingRates.Add(new KeyValueObject(300000, "5 min/sample"));
            RecordingRates.Add(new KeyValueObject(600000, "10 min/sample"));
            RecordingRates.Add(new KeyValueObject(1800000, "30 min/sample"));
            RecordingRates.Add(new KeyValueObject(3600000, "60 min/sample"));

            DecimalDigits = new ObservableCollection<KeyValueObject>();

            // Each key is the number of decimal places its label shows; 100 is a separate choice
            // labelled From Device, and the special activation code below selects it.
            DecimalDigits.Add(new KeyValueObject(2, ".00"));
            DecimalDigits.Add(new KeyValueObject(3, ".000"));
            DecimalDigits.Add(new KeyValueObject(4, ".0000"));
            DecimalDigits.Add(new KeyValueObject(5, ".00000"));
            DecimalDigits.Add(new KeyValueObject(100, "From Device"));

            ExportTriggerKeys = new ObservableCollection<KeyValueObject>();

            // Key n stands for function key Fn, so the value 9 set by the special activation code
            // means F9.
            ExportTriggerKeys.Add(new KeyValueObject(2, "F2"));
            ExportTriggerKeys.Add(new KeyValueObject(3, "F3"));
            ExportTriggerKeys.Add(new KeyValueObject(4, "F4"));
            ExportTriggerKeys.Add(new KeyValueObject(5, "F5"));
            ExportTriggerKeys.Add(new KeyValueObject(6, "F6"));
            ExportTriggerKeys.Add(new KeyValueObject(7, "F7"));
            ExportTriggerKeys.Add(new KeyValueObject(8, "F8"));
            ExportTriggerKeys.Add(new KeyValueObject(9, "F9"));
            ExportTriggerKeys.Add(new KeyValueObject(10, "F10"));
            ExportTriggerKeys.Add(new KeyValueObject(11, "F11"));
            ExportTriggerKeys.Add(new KeyValueObject(12, "F12"));


            LaserDataRates = new ObservableCollection<KeyValueObject>();

            // Unlike RecordingRates, these keys are not the period named in the label (0 pairs
            // with 2 samples/sec), so keys from the two lists are not interchangeable.
            LaserDataRates.Add(new KeyValueObject(0, "2 samples/sec"));
            LaserDataRates.Add(new KeyValueObject(500, "1 sample/sec"));
            LaserDataRates.Add(new KeyValueObject(1500, "2 secs/sample"));
            LaserDataRates.Add(new KeyValueObject(4500, "5 secs/sample"));

            ConnectionTimeouts = new ObservableCollection<KeyValueObject>();

            // Keys are milliseconds, e.g. 5000 is 5 s.
            ConnectionTimeouts.Add(new KeyValueObject(5000, "5s"));
            ConnectionTimeouts.Add(new KeyValueObject(10000, "10s"));
            ConnectionTimeouts.Add(new KeyValueObject(20000, "20s"));
            ConnectionTimeouts.Add(new KeyValueObject(30000, "30s"));
            ConnectionTimeouts.Add(new KeyValueObject(60000, "60s"));


            // Edits stay on this copy until Save; Globals.MainViewModel must already exist when
            // this view model is constructed.
            Settings = Globals.MainViewModel.Settings.DeepCopy();
            Activation = new Activation();


            // A due time of zero fires the first tick at once on a thread-pool thread, then once
            // an hour. The direct ValidateLicense call below covers start-up whatever the current
            // flag is, because a tick only validates when IsLicenseActive is already true.
            ValidateLicenseTimer = new Timer(ValidateLicenseTimer_Tick, null, TimeSpan.Zero, new TimeSpan(1, 0, 0));
            ValidateLicense();
        }

        /// <summary>
        /// Runs on a thread-pool thread and re-checks only while the license is active, so it can
        /// switch an active license off but never turns an inactive one on.
        /// </summary>
        private void ValidateLicenseTimer_Tick(object state)
        {
            if (Globals.MainViewModel.IsLicenseActive)
            {
                ValidateLicense();
            }
        }
        /// <summary>
        /// Re-initialises the licensing wrapper and copies the first item of its returned tuple
        /// into IsLicenseActive; any other tuple items are ignored.
        /// </summary>
        private void ValidateLicense()
        {
            var validateresp = CryptlexWrapper.InitializeLexActivator();
            Globals.MainViewModel.IsLicenseActive = validateresp.Item1;
        }

        #region Commands

        /// <summary>
        /// Each command property creates its RelayCommand on first read and returns that cached
        /// instance afterwards; every command passes its parameter straight to the matching Execute
        /// method.
        /// </summary>
        private RelayCommand _SignupCommand;
        public ICommand SignupCommand
        {
            get
            {
                if (this._SignupCommand == null)
                {
                    this._SignupCommand = new RelayCommand(p => this.ExecuteSignupCommand(p));
                }
                return this._SignupCommand;
            }
        }

        private RelayCommand _SignupCardCommand;
        public ICommand SignupCardCommand
        {
            get
            {
                if (this._SignupCardCommand == null)
                {
                    this._SignupCardCommand = new RelayCommand(p => this.ExecuteSignupCardCommand(p));
                }
                return this._SignupCardCommand;
            }
        }

        private RelayCommand _ActivateLicenseCommand;
        public ICommand ActivateLicenseCommand
        {
            get
            {
                if (this._ActivateLicenseCommand == null)
                {
                    this._ActivateLicenseCommand = new RelayCommand(p => this.ExecuteActivateLicenseCommand(p));
                }
                return this._ActivateLicenseCommand;
            }
        }

        private RelayCommand _ActivateLicenseLoginCommand;
        public ICommand ActivateLicenseLoginCommand
        {
            get
            {
                if (this._ActivateLicenseLoginCommand == null)
                {
                    this._ActivateLicenseLoginCommand = new RelayCommand(p => this.ExecuteActivateLicenseLoginCommand(p));
                }
                return this._ActivateLicenseLoginCommand;
            }
        }

        private RelayCommand _BillingDetailsCommand;
        public ICommand BillingDetailsCommand
        {
            get
            {
                if (this._BillingDetailsCommand == null)
                {
                    this._BillingDetailsCommand = new RelayCommand(p => this.ExecuteBillingDetailsCommand(p));
                }
                return this._BillingDetailsCommand;
            }
        }

        private RelayCommand _LicenseDetailsCommand;
        public ICommand LicenseDetailsCommand
        {
            get
            {
                if (this._LicenseDetailsCommand == null)
                {
                    this._LicenseDetailsCommand = new RelayCommand(p => this.ExecuteLicenseDetailsCommand(p));
                }
                return this._LicenseDetailsCommand;
            }
        }

        private RelayCommand _DeactivateLicenseCommand;
        public ICommand DeactivateLicenseCommand
        {
            get
            {
                if (this._DeactivateLicenseCommand == null)
                {
                    this._DeactivateLicenseCommand = new RelayCommand(p => this.ExecuteDeactivateLicenseCommand(p));
                }
                return this._DeactivateLicenseCommand;
            }
        }

        private RelayCommand _SaveCommand;
        public ICommand SaveCommand
        {
            get
            {
                if (this._SaveCommand == null)
                {
                    this._SaveCommand = new RelayCommand(p => this.ExecuteSaveCommand(p));
                }
                return this._SaveCommand;
            }
        }

        private RelayCommand _CancelCommand;
        public ICommand CancelCommand
        {
            get
            {
                if (this._CancelCommand == null)
                {
                    this._CancelCommand = new RelayCommand(p => this.ExecuteCancelCommand(p));
                }
                return this._CancelCommand;
            }
        }

        private RelayCommand _AddActivationCommand;
        public ICommand AddActivationCommand
        {
            get
            {
                if (this._AddActivationCommand == null)
                {
                    this._AddActivationCommand = new RelayCommand(p => this.ExecuteAddActivationCommand(p));
                }
                return this._AddActivationCommand;
            }
        }

        private RelayCommand _RemoveActivationCommand;
        public ICommand RemoveActivationCommand
        {
            get
            {
                if (this._RemoveActivationCommand == null)
                {
                    this._RemoveActivationCommand = new RelayCommand(p => this.ExecuteRemoveActivationCommand(p));
                }
                return this._RemoveActivationCommand;
            }
        }

        private RelayCommand _AutoOpenFavoriteDashboardChangedCommand;
        public ICommand AutoOpenFavoriteDashboardChangedCommand
        {
            get
            {
                if (this._AutoOpenFavoriteDashboardChangedCommand == null)
                {
                    this._AutoOpenFavoriteDashboardChangedCommand = new RelayCommand(p => this.ExecuteAutoOpenFavoriteDashboardChangedCommand(p));
                }
                return this._AutoOpenFavoriteDashboardChangedCommand;
            }
        }

        #endregion

        #region Command Functions


        /// <summary>
        /// Without an active license it switches the option back off and shows a subscription
        /// prompt; with one the user's change is left as it is.
        /// </summary>
        private void ExecuteAutoOpenFavoriteDashboardChangedCommand(object p)
        {
            try
            {
                if (!Globals.MainViewModel.IsLicenseActive)
                {
                    Settings.AutoLoadFavoriteDashboard = false;
                    ContactUsView contactUsView = new ContactUsView();
                    contactUsView.TitleMessage = "Subscription Required";
                    contactUsView.Message = "Setting dashboard to favorite requires active MultiGage Premium subscription.";
                    contactUsView.ShowDialog();
                    return;
                }
            }
            catch (Exception ex)
            {
                ex.FoundException(MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        private void ExecuteAddActivationCommand(object p)
        {
            try
            {
                // Codes are compared with exact string equality, so a code that differs only in
                // case or spacing is not caught as a duplicate.
                if (Settings.Activations.Any(x => x.Code == Activation.Code))
                {
                    WPFCustomMessageBox.CustomMessageBox.Show("You have entered duplicate activation code.", "Duplicate code", MessageBoxButton.OK, MessageBoxImage.Stop);
                    return;
                }
                else if (Activation.Code == "EV-4215611")
                {
                    // One hard-coded code applies a preset to the working copy: broadcast export
                    // with device names, Enter for both separators, F9 as trigger, decimals taken
                    // from the device, the backup prompt turned off and three screens or actions
                    // disabled.
                    Settings.ExportOption = ExportOptionEnum.Broadcast;
                    Settings.DeviceNameWithData = true;
                    Settings.CellSeparator = CellSeparatorEnum.Enter;
                    Settings.LineEndSeparator = LineEndSeparatorEnum.Enter;
                    Settings.ExportTriggerKey = 9;
                    // Unlike the rest of the preset, this changes the main view model at once
                    // rather than the copy, so Cancel does not undo it.
                    Globals.MainViewModel.RecordingMode = RecordingMode.Single;
                    Settings.DecimalDigit = 100;
                    Settings.PromptForBackupRestore = false;
                    Settings.IsMeasurementTabVisible = false;
                    Settings.CanOpenNewDashboard = false;
                    Settings.CanOpenDeviceSettings = false;
                }
                    // Reached for every code that is not a duplicate, the special one included.
                    Activation.CreationDate = DateTime.Now;
                Settings.Activations.Add(Activation);

                // The new instance clears the bound input, so later typing cannot edit the entry
                // that was just added.
                Activation = new Activation();
            }
            catch (Exception ex)
            {
                ex.FoundException(MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        private void ExecuteRemoveActivationCommand(object p)
        {
            try
            {
                // p should be the Activation from the clicked row; a null or different type fails
                // at activation.Code and is reported through FoundException.
                Activation activation = p as Activation;
                if (WPFCustomMessageBox.CustomMessageBox.Show("Are you sure you want to remove this activation code?" + Environment.NewLine + Environment.NewLine + activation.Code, "Remove activation code", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Removing the special code turns back on only the three restrictions it set;
                    // the export, separator, trigger, decimal and backup-prompt values stay as the
                    // preset left them.
                    if (activation.Code == "EV-4215611")
                    {
                        Settings.IsMeasurementTabVisible = true;
                        Settings.CanOpenNewDashboard = true;
                        Settings.CanOpenDeviceSettings = true;
                    }
                    Settings.Activations.Remove(activation);
                }
            }
            catch (Exception ex)
            {
                ex.FoundException(MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        private void ExecuteSaveCommand(object p)
        {
            try
            {



                // An Id of 0 is treated as not yet stored, so the copy is inserted; any other Id
                // updates the existing record.
                if (Settings.Id == 0)
                {
                    Settings.Insert();
                }
                else
                {
                    Settings.Update();
                }

                // Globals.MainViewModel.Settings still holds the old values at this point, because
                // the copy is written back only at the end; comparing old and new modes this way
                // detects a switch out of Advertising.
                if (Globals.MainViewModel.Settings.GaugeWorkingMode == GaugeWorkingModeEnum.Advertising)
                {
                    if (Settings.GaugeWorkingMode != GaugeWorkingModeEnum.Advertising)
                    {
                        // Loops over snapshots because devices are removed from these lists inside
                        // the loop.
                        foreach (var b in Globals.MainViewModel.bleManagers.ToList())
                        {
                            // Invoke is synchronous, so every device of this manager has been
                            // passed to ExecuteCloseDeviceCommand on the UI thread before the
                            // count is reset.
                            App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                foreach (var item in b.bleDevices.ToList())
                                {
                                    Globals.MainViewModel.ExecuteCloseDeviceCommand(item, true, false, false);
                                }
                            }));
                            
                            b.connectedSensorCount = 0;
                            App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                // Only devices whose CanClose is false are removed, from both the
                                // manager's list and the main list; all other devices stay listed.
                                foreach (var item in b.bleDevices.ToList())
                                {
                                    if (!item.CanClose)
                                    {
                                        b.bleDevices.Remove(item);
                                    }
                                }

                                foreach (var item in Globals.MainViewModel.bleDevices.ToList())
                                {
                                    if (!item.CanClose)
                                    {
                                        Globals.MainViewModel.bleDevices.Remove(item);
                                    }
                                }
                            }));
                        }
                    }
                }
                // The reverse case: switching into Advertising closes each manager's devices with
                // false as the first argument instead of true, then starts a new scan on that
                // manager.
                if (Globals.MainViewModel.Settings.GaugeWorkingMode != GaugeWorkingModeEnum.Advertising)
                {
                    if (Settings.GaugeWorkingMode == GaugeWorkingModeEnum.Advertising)
                    {
                        foreach (var b in Globals.MainViewModel.bleManagers.ToList())
                        {
                            App.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                foreach (var item in b.bleDevices.ToList())
                                {
                                    Globals.MainViewModel.ExecuteCloseDeviceCommand(item, false, false, false);
                                }
                            }));

                            // Runs outside the dispatcher, after the synchronous close pass for
                            // this manager has finished.
                            b.BLEScan();
                        }
                    }
                }

                // Written back as a separate copy, so further edits on this screen leave the live
                // settings alone until the next Save.
                Globals.MainViewModel.Settings = Settings.DeepCopy();
                WPFCustomMessageBox.CustomMessageBox.Show("Settings saved successfully", "Settings saved", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                ex.FoundException(MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        private void ExecuteSignupCommand(object p)
        {
            try
            {
                // Opens the configured signup address with the system's default handler.
                Process.Start(Globals.StripeSignupPage);
            }
            catch (Exception ex)
            {
                ex.FoundException(MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        private void ExecuteActivateLicenseCommand(object p)
        {
            try
            {
                // Empty or whitespace-only input is rejected before the wrapper is called;
                // otherwise the code is trimmed before activation, so pasted spaces do not matter.
                if (string.IsNullOrWhiteSpace(ActivateCode))
                {
                    WPFCustomMessageBox.CustomMessageBox.Show("You must enter activation code", "Validate", MessageBoxButton.OK, MessageBoxImage.Warning);
                    IsActivationCodeFocused = true;
                    return;
                }
                var isActivated = CryptlexWrapper.ActivateLicense(ActivateCode.Trim());
                if (isActivated)
                {
                    Globals.MainViewModel.IsLicenseActive = true;
                    // Clearing the field after success leaves the input empty for the next code.
                    ActivateCode = "";
                }
                else
                {
                    // On failure the entered code stays in place and focus is signalled back to
                    // it.
                    IsActivationCodeFocused = true;
                }
            }
            catch (Exception ex)
            {
                // This handler shows the error text to the user directly, and passes false as the
                // third FoundException argument where the other handlers pass true.
                WPFCustomMessageBox.CustomMessageBox.Show(ex.Message, "Alert!", MessageBoxButton.OK, MessageBoxImage.Warning);
                ex.FoundException(MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, false, true);
            }
        }

        private void ExecuteSignupCardCommand(object p)
        {
            try
            {
                new SignupView().ShowDialog();
            }
            catch (Exception ex)
            {
                ex.FoundException(MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        private void ExecuteActivateLicenseLoginCommand(object p)
        {
            try
            {
                var activateLicenseView = new ActivateLicenseView();
                activateLicenseView.ShowDialog();
                if (activateLicenseView.IsSaved)
                {
                    // The license is checked again only when the dialog reports it saved; closing
                    // it any other way leaves the license state as it was.
                    ValidateLicense();
                }
            }
            catch (Exception ex)
            {
                ex.FoundException(MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        private void ExecuteBillingDetailsCommand(object p)
        {
            try
            {
                // Opens a fixed billing portal address with the system's default handler.
                Process.Start("https://billing.stripe.com/p/login/BILLING_PORTAL_ID");
            }
            catch (Exception ex)
            {
                ex.FoundException(MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        private void ExecuteLicenseDetailsCommand(object p)
        {
            try
            {
                // Opens a fixed license portal address with the system's default handler.
                Process.Start("https://license-portal.example/");
            }
            catch (Exception ex)
            {
                ex.FoundException(MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        private void ExecuteDeactivateLicenseCommand(object p)
        {
            try
            {
                if (WPFCustomMessageBox.CustomMessageBox.Show("Are you sure you want to deactivate license on this machine? \n\nNote: Deactivating license does not cancel your subscription.", "Deactivate License?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Item1 tells whether deactivation succeeded, and Item2 is the text shown to
                    // the user in either outcome.
                    var deactivateResponse = CryptlexWrapper.DeactivateLicense();
                    if (deactivateResponse.Item1)
                    {
                        Globals.MainViewModel.IsLicenseActive = false;
                        WPFCustomMessageBox.CustomMessageBox.Show(deactivateResponse.Item2, "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    else
                    {
                        WPFCustomMessageBox.CustomMessageBox.Show(deactivateResponse.Item2, "Alert!", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                // An error whose message contains this text is treated as an already removed
                // activation and only clears the flag; other errors are shown. Errors here are
                // never passed to FoundException.
                if (ex.Message.Contains("activation was deleted"))
                {
                    Globals.MainViewModel.IsLicenseActive = false;
                }
                else
                {
                    WPFCustomMessageBox.CustomMessageBox.Show(ex.Message, "Alert!", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
        }

        private void ExecuteCancelCommand(object p)
        {
            try
            {
                if (WPFCustomMessageBox.CustomMessageBox.Show("Are you sure you want to discard changes?", "Discard changes?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // Replaces the whole working copy, which raises the Settings notification so
                    // bound controls reload; activation codes added or removed since the last Save
                    // are discarded as well.
                    Settings = Globals.MainViewModel.Settings.DeepCopy();
                }
            }
            catch (Exception ex)
            {
                ex.FoundException(MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        #endregion Command Functions
    }
}
