/*
 * Exposes the main window's actions as command properties and implements the threshold,
 * gauge-name, dongle-scan, dongle-detach and device-close handlers. Each property builds its
 * RelayCommand on first read and forwards the binding's parameter to an Execute method. The
 * threshold and name handlers hand the dialog a copy or a temporary Gauge, show it modally, and
 * copy values back only when the dialog reports IsSaved. Detaching a dongle runs
 * ExecuteCloseDeviceCommand for each of its devices, which in turn removes the matching gauge
 * through ExecuteRemoveGaugeCommand. The handlers share view-model state such as SelectedGauge,
 * SelectedBleManager, bleDevices, bleManagers, GaugeRecord and IsRecording, and each command
 * method reports caught exceptions through HandleException.FoundException.
 */
using Ixviro.Common;
using Ixviro.Helpers;
using Ixviro.Models;
using Ixviro.SoftwareLog;
using Ixviro.Views;
using Windows_BLE;
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Reflection;

namespace Ixviro.ViewModels
{
    public partial class MainViewModel : BindableBase
    {

        #region SearchComPortCommand

        /// <summary>
        /// Backing field for the lazily built command; it stays null until the property below is
        /// first read.
        /// </summary>
        private ICommand _SearchComPortCommand;
        public ICommand SearchComPortCommand
        {
            get
            {
                // Every command property in this class has this shape: the RelayCommand is created
                // on the first read, and that same instance is returned on every later read, so
                // all bindings to the property share one command object.
                if (_SearchComPortCommand == null)
                {
                    // The lambda passes the binding's CommandParameter through unchanged as p; the
                    // Execute method decides how to interpret it.
                    _SearchComPortCommand = new RelayCommand(p => ExecuteSearchComPortCommand(p));
                }

                return _SearchComPortCommand;
            }
        }


        #endregion SearchComPortCommand

        #region AddFirebaseDeviceCommand

        private ICommand _AddFirebaseDeviceCommand;
        public ICommand AddFirebaseDeviceCommand
        {
            get
            {
                if (_AddFirebaseDeviceCommand == null)
                {
                    _AddFirebaseDeviceCommand = new RelayCommand(p => ExecuteAddFirebaseDeviceCommand(p));
                }

                return _AddFirebaseDeviceCommand;
            }
        }
        #endregion AddFirebaseDeviceCommand
        #region AddDeviceCommand

        private ICommand _AddDeviceCommand;
        public ICommand AddDeviceCommand
        {
            get
            {
                if (_AddDeviceCommand == null)
                {
                    _AddDeviceCommand = new RelayCommand(p => ExecuteAddDeviceCommand(p));
                }

                return _AddDeviceCommand;
            }
        }

        #endregion AddDeviceCommand

        #region GaugeSourceChangedCommand

        private ICommand _GaugeSourceChangedCommand;
        public ICommand GaugeSourceChangedCommand
        {
            get
            {
                if (_GaugeSourceChangedCommand == null)
                {
                    _GaugeSourceChangedCommand = new RelayCommand(p => ExecuteGaugeSourceChangedCommand(p));
                }

                return _GaugeSourceChangedCommand;
            }
        }

        #endregion GaugeSourceChangedCommand

        #region ShowDataLogReadingsCommand

        private ICommand _ShowDataLogReadingsCommand;
        public ICommand ShowDataLogReadingsCommand
        {
            get
            {
                if (_ShowDataLogReadingsCommand == null)
                {
                    _ShowDataLogReadingsCommand = new RelayCommand(p => ExecuteShowDataLogReadingsCommand(p));
                }

                return _ShowDataLogReadingsCommand;
            }
        }

        #endregion ShowDataLogReadingsCommand

        #region ShowDataLogCommand

        private ICommand _ShowDataLogCommand;
        public ICommand ShowDataLogCommand
        {
            get
            {
                if (_ShowDataLogCommand == null)
                {
                    _ShowDataLogCommand = new RelayCommand(p => ExecuteShowDataLogCommand(p));
                }

                return _ShowDataLogCommand;
            }
        }

        #endregion ShowDataLogCommand

        #region HideDataLogCommand

        private ICommand _HideDataLogCommand;
        public ICommand HideDataLogCommand
        {
            get
            {
                if (_HideDataLogCommand == null)
                {
                    _HideDataLogCommand = new RelayCommand(p => ExecuteHideDataLogCommand(p));
                }

                return _HideDataLogCommand;
            }
        }

        #endregion HideDataLogCommand

        #region ExportDashboardLayoutCommand

        private ICommand _ExportDashboardLayoutCommand;
        public ICommand ExportDashboardLayoutCommand
        {
            get
            {
                if (_ExportDashboardLayoutCommand == null)
                {
                    _ExportDashboardLayoutCommand = new RelayCommand(p => ExecuteExportDashboardLayoutCommand(p));
                }

                return _ExportDashboardLayoutCommand;
            }
        }

        #endregion ExportDashboardLayoutCommand

        #region ExportDashboardToCurrentLayoutCommand

        private ICommand _ExportDashboardToCurrentLayoutCommand;
        public ICommand ExportDashboardToCurrentLayoutCommand
        {
            get
            {
                if (_ExportDashboardToCurrentLayoutCommand == null)
                {
                    _ExportDashboardToCurrentLayoutCommand = new RelayCommand(p => ExecuteExportDashboardToCurrentLayoutCommand(p));
                }

                return _ExportDashboardToCurrentLayoutCommand;
            }
        }

        #endregion ExportDashboardToCurrentLayoutCommand

        #region ImportDashboardLayoutCommand

        private ICommand _ImportDashboardLayoutCommand;
        public ICommand ImportDashboardLayoutCommand
        {
            get
            {
                if (_ImportDashboardLayoutCommand == null)
                {
                    _ImportDashboardLayoutCommand = new RelayCommand(p => ExecuteImportDashboardLayoutCommand(p));
                }

                return _ImportDashboardLayoutCommand;
            }
        }

        #endregion ImportDashboardLayoutCommand

        #region SetThreshholdCommand

        private ICommand _SetThreshholdCommand;

        public ICommand SetThreshholdCommand
        {
            get
            {
                if (_SetThreshholdCommand == null)
                {
                    // Opens the threshold dialog for SelectedGauge; the parameter is passed along
                    // but ExecuteSetThreshholdCommand does not read it.
                    _SetThreshholdCommand = new RelayCommand(p => ExecuteSetThreshholdCommand(p));
                }

                return _SetThreshholdCommand;
            }
        }

        #endregion SetThreshholdCommand

        #region SetStaticThreshholdCommand

        private ICommand _SetStaticThreshholdCommand;

        public ICommand SetStaticThreshholdCommand
        {
            get
            {
                if (_SetStaticThreshholdCommand == null)
                {
                    // Edits the StaticUpperLimit, StaticLowerLimit and IsStaticLimitEnabled values
                    // rather than a single gauge's limits.
                    _SetStaticThreshholdCommand = new RelayCommand(p => ExecuteSetStaticThreshholdCommand(p));
                }

                return _SetStaticThreshholdCommand;
            }
        }

        #endregion SetStaticThreshholdCommand

        #region SetRealThreshholdCommand

        private ICommand _SetRealThreshholdCommand;

        public ICommand SetRealThreshholdCommand
        {
            get
            {
                if (_SetRealThreshholdCommand == null)
                {
                    // Same dialog flow as the static variant, but reads and writes the
                    // RealUpperLimit, RealLowerLimit and IsRealLimitEnabled values.
                    _SetRealThreshholdCommand = new RelayCommand(p => ExecuteSetRealThreshholdCommand(p));
                }

                return _SetRealThreshholdCommand;
            }
        }

        #endregion SetRealThreshholdCommand

        #region UpdateApplicationCommand

        private ICommand _UpdateApplicationCommand;

        public ICommand UpdateApplicationCommand
        {
            get
            {
                if (_UpdateApplicationCommand == null)
                {
                    _UpdateApplicationCommand = new RelayCommand(p => ExecuteUpdateApplicationCommand(p));
                }

                return _UpdateApplicationCommand;
            }
        }
        /// <summary>
        /// Wraps UpdateApplication so that any exception it throws is reported through
        /// HandleException and does not escape the command.
        /// </summary>
        private void ExecuteUpdateApplicationCommand(object p)
        {
            try
            {
                UpdateApplication();
            }
            catch (Exception ex)
            {
                // The first argument is the full name of the declaring type of the running method,
                // here MainViewModel. Frame 0 of a StackTrace built inside this method is this
                // method itself, so its name is passed as the source of the error.
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        #endregion UpdateApplicationCommand

        #region SetGaugeNameCommand

        private ICommand _SetGaugeNameCommand;

        public ICommand SetGaugeNameCommand
        {
            get
            {
                if (_SetGaugeNameCommand == null)
                {
                    // Opens the rename dialog for SelectedGauge; a blank result falls back to the
                    // device name, as traced in ExecuteSetGaugeNameCommand.
                    _SetGaugeNameCommand = new RelayCommand(p => ExecuteSetGaugeNameCommand(p));
                }

                return _SetGaugeNameCommand;
            }
        }

        #endregion SetGaugeNameCommand

        #region ScanDevicesCommand

        private ICommand _ScanDevicesCommand;

        public ICommand ScanDevicesCommand
        {
            get
            {
                if (_ScanDevicesCommand == null)
                {
                    // The binding must pass the dongle's BLEManager as the parameter, because
                    // ExecuteScanDevicesCommand casts p to that type.
                    _ScanDevicesCommand = new RelayCommand(p => ExecuteScanDevicesCommand(p));
                }

                return _ScanDevicesCommand;
            }
        }

        #endregion ScanDevicesCommand

        #region CloseManagerCommand

        private ICommand _CloseManagerCommand;


        public ICommand CloseManagerCommand
        {
            get
            {
                if (_CloseManagerCommand == null)
                {
                    // Expects a Windows_BLE.BLEManager as the parameter; the handler refuses to
                    // act while a recording is running.
                    _CloseManagerCommand = new RelayCommand(p => ExecuteCloseManagerCommand(p));
                }

                return _CloseManagerCommand;
            }
        }

        #endregion CloseManagerCommand

        #region CloseDeviceCommand

        private ICommand _CloseDeviceCommand;


        public ICommand CloseDeviceCommand
        {
            get
            {
                if (_CloseDeviceCommand == null)
                {
                    // Only p is supplied, so the defaults apply: p_IsDisconnected is false and
                    // both message flags are true. A close started from the UI therefore checks
                    // for a running recording, asks for confirmation and actively disconnects the
                    // device.
                    _CloseDeviceCommand = new RelayCommand(p => ExecuteCloseDeviceCommand(p));
                }

                return _CloseDeviceCommand;
            }
        }

        #endregion CloseDeviceCommand

        #region DeviceSettingsCommand

        private ICommand _DeviceSettingsCommand;

        public ICommand DeviceSettingsCommand
        {
            get
            {
                if (_DeviceSettingsCommand == null)
                {
                    _DeviceSettingsCommand = new RelayCommand(p => ExecuteDeviceSettingsCommand(p));
                }

                return _DeviceSettingsCommand;
            }
        }

        #endregion DeviceSettingsCommand

        #region DeleteCommand

        private ICommand _DeleteCommand;

        public ICommand DeleteCommand
        {
            get
            {
                if (_DeleteCommand == null)
                {
                    _DeleteCommand = new RelayCommand(p => ExecuteDeleteCommand(p));
                }

                return _DeleteCommand;
            }
        }

        #endregion DeleteCommand

        #region EditCommand

        private ICommand _EditCommand;

        public ICommand EditCommand
        {
            get
            {
                if (_EditCommand == null)
                {
                    _EditCommand = new RelayCommand(p => ExecuteEditCommand(p));
                }

                return _EditCommand;
            }
        }

        #endregion EditCommand

        #region ShowEditCommand

        private ICommand _ShowEditCommand;

        public ICommand ShowEditCommand
        {
            get
            {
                if (_ShowEditCommand == null)
                {
                    _ShowEditCommand = new RelayCommand(p => ExecuteShowEditCommand(p));
                }

                return _ShowEditCommand;
            }
        }

        #endregion ShowEditCommand

        #region SelectPlotInNewCommand

        private ICommand _SelectPlotInNewCommand;

        public ICommand SelectPlotInNewCommand
        {
            get
            {
                if (_SelectPlotInNewCommand == null)
                {
                    _SelectPlotInNewCommand = new RelayCommand(p => ExecuteSelectPlotInNewCommand(p));
                }

                return _SelectPlotInNewCommand;
            }
        }

        #endregion SelectPlotInNewCommand

        #region SelectPlotFromMeasurementCommand

        private ICommand _SelectPlotFromMeasurementCommand;

        public ICommand SelectPlotFromMeasurementCommand
        {
            get
            {
                if (_SelectPlotFromMeasurementCommand == null)
                {
                    // Unlike the other view-switch commands, this one calls
                    // ExecuteSelectStaticPlotInNewCommand and passes true as a second argument
                    // together with the parameter.
                    _SelectPlotFromMeasurementCommand = new RelayCommand(p => ExecuteSelectStaticPlotInNewCommand(p, true));
                }

                return _SelectPlotFromMeasurementCommand;
            }
        }

        #endregion SelectPlotFromMeasurementCommand

        #region ShowHideRecordingSummaryCommand

        private ICommand _ShowHideRecordingSummaryCommand;

        public ICommand ShowHideRecordingSummaryCommand
        {
            get
            {
                if (_ShowHideRecordingSummaryCommand == null)
                {
                    _ShowHideRecordingSummaryCommand = new RelayCommand(p => ExecuteShowHideRecordingSummaryCommand(p));
                }

                return _ShowHideRecordingSummaryCommand;
            }
        }

        #endregion ShowHideRecordingSummaryCommand

        #region SelectMainInNewCommand
        private ICommand _SelectMainInNewCommand;

        public ICommand SelectMainInNewCommand
        {
            get
            {
                if (_SelectMainInNewCommand == null)
                {
                    _SelectMainInNewCommand = new RelayCommand(p => ExecuteSelectMainInNewCommand(p));
                }

                return _SelectMainInNewCommand;
            }
        }

        #endregion SelectMainInNewCommand

        #region BackFromSavingCommand

        private ICommand _BackFromSavingCommand;

        public ICommand BackFromSavingCommand
        {
            get
            {
                if (_BackFromSavingCommand == null)
                {
                    _BackFromSavingCommand = new RelayCommand(p => ExecuteBackFromSavingCommand(p));
                }

                return _BackFromSavingCommand;
            }
        }

        #endregion BackFromSavingCommand

        #region AddPlantCommand

        private ICommand _AddPlantCommand;

        public ICommand AddPlantCommand
        {
            get
            {
                if (_AddPlantCommand == null)
                {
                    _AddPlantCommand = new RelayCommand(p => ExecuteAddPlantCommand(p));
                }

                return _AddPlantCommand;
            }
        }

        #endregion AddPlantCommand

        #region AddMachineCommand

        private ICommand _AddMachineCommand;

        public ICommand AddMachineCommand
        {
            get
            {
                if (_AddMachineCommand == null)
                {
                    // Reading this property for the first time sets SaveShownFrom to ButtonSave as
                    // a side effect. Later reads find the command already built and skip this
                    // assignment.
                    SaveShownFrom = Models.SaveShownFrom.ButtonSave;
                    _AddMachineCommand = new RelayCommand(p => ExecuteAddMachineCommand(p));
                }

                return _AddMachineCommand;
            }
        }

        #endregion AddMachineCommand

        #region AddGaugeRecordCommand

        private ICommand _AddGaugeRecordCommand;

        public ICommand AddGaugeRecordCommand
        {
            get
            {
                if (_AddGaugeRecordCommand == null)
                {
                    _AddGaugeRecordCommand = new RelayCommand(p => ExecuteAddGaugeRecordCommand(p));
                }

                return _AddGaugeRecordCommand;
            }
        }

        #endregion AddGaugeRecordCommand

        #region SelectDataSavingInNewCommand

        private ICommand _SelectDataSavingInNewCommand;

        public ICommand SelectDataSavingInNewCommand
        {
            get
            {
                if (_SelectDataSavingInNewCommand == null)
                {
                    // Passes SaveShownFrom.ButtonSave to ExecuteSelectDataSavingInNewCommand on
                    // every execution, together with the parameter.
                    _SelectDataSavingInNewCommand = new RelayCommand(p => ExecuteSelectDataSavingInNewCommand(p, Models.SaveShownFrom.ButtonSave));
                }

                return _SelectDataSavingInNewCommand;
            }
        }

        #endregion SelectDataSavingInNewCommand

        #region SelectEditMeasurementsFromNewCommand

        private ICommand _SelectEditMeasurementsFromNewCommand;

        public ICommand SelectEditMeasurementsFromNewCommand
        {
            get
            {
                if (_SelectEditMeasurementsFromNewCommand == null)
                {
                    _SelectEditMeasurementsFromNewCommand = new RelayCommand(p => ExecuteSelectEditMeasurementsFromNewCommand(p));
                }

                return _SelectEditMeasurementsFromNewCommand;
            }
        }

        #endregion SelectEditMeasurementsFromNewCommand

        #region SelectEditMeasurementsFromViewCommand

        private ICommand _SelectEditMeasurementsFromViewCommand;

        public ICommand SelectEditMeasurementsFromViewCommand
        {
            get
            {
                if (_SelectEditMeasurementsFromViewCommand == null)
                {
                    _SelectEditMeasurementsFromViewCommand = new RelayCommand(p => ExecuteSelectEditMeasurementsFromViewCommand(p));
                }

                return _SelectEditMeasurementsFromViewCommand;
            }
        }

        #endregion SelectEditMeasurementsFromViewCommand

        #region BackFromEditMessurementsCommand

        private ICommand _BackFromEditMessurementsCommand;

        /// <summary>
        /// To Back from edit measurement view to data saving view.
        /// </summary>
        public ICommand BackFromEditMessurementsCommand
        {
            get
            {
                if (_BackFromEditMessurementsCommand == null)
                {
                    _BackFromEditMessurementsCommand = new RelayCommand(p => ExecuteBackFromEditMessurementsCommand(p));
                }

                return _BackFromEditMessurementsCommand;
            }
        }

        #endregion BackFromEditMessurementsCommand

        #region AddGaugeCommand

        private ICommand _AddGaugeCommand;

        public ICommand AddGaugeCommand
        {
            get
            {
                if (_AddGaugeCommand == null)
                {
                    _AddGaugeCommand = new RelayCommand(p => ExecuteAddGaugeCommand(p));
                }

                return _AddGaugeCommand;
            }
        }

        #endregion AddGaugeCommand

        #region DisconnectAllDevicesCommand

        private ICommand _DisconnectAllDevicesCommand;

        public ICommand DisconnectAllDevicesCommand
        {
            get
            {
                if (_DisconnectAllDevicesCommand == null)
                {
                    _DisconnectAllDevicesCommand = new RelayCommand(p => ExecuteDisconnectAllDevicesCommand(p));
                }

                return _DisconnectAllDevicesCommand;
            }
        }

        #endregion DisconnectAllDevicesCommand

        #region DuplicateGaugeCommand

        private ICommand _DuplicateGaugeCommand;

        public ICommand DuplicateGaugeCommand
        {
            get
            {
                if (_DuplicateGaugeCommand == null)
                {
                    _DuplicateGaugeCommand = new RelayCommand(p => ExecuteDuplicateGaugeCommand(p));
                }

                return _DuplicateGaugeCommand;
            }
        }

        #endregion DuplicateGaugeCommand

        #region SetGaugeSelectedCommand

        private ICommand _SetGaugeSelectedCommand;

        public ICommand SetGaugeSelectedCommand
        {
            get
            {
                if (_SetGaugeSelectedCommand == null)
                {
                    _SetGaugeSelectedCommand = new RelayCommand(p => ExecuteSetGaugeSelectedCommand(p));
                }

                return _SetGaugeSelectedCommand;
            }
        }

        #endregion SetGaugeSelectedCommand

        #region ExportDataCommand

        private ICommand _ExportDataCommand;

        public ICommand ExportDataCommand
        {
            get
            {
                if (_ExportDataCommand == null)
                {
                    _ExportDataCommand = new RelayCommand(p => ExecuteExportDataCommand(p));
                }

                return _ExportDataCommand;
            }
        }

        #endregion ExportDataCommand

        #region RemoveGaugeCommand

        private ICommand _RemoveGaugeCommand;

        public ICommand RemoveGaugeCommand
        {
            get
            {
                if (_RemoveGaugeCommand == null)
                {
                    // ExecuteCloseDeviceCommand also calls ExecuteRemoveGaugeCommand directly with
                    // the gauge bound to a closed device, so this command and the disconnect path
                    // share one removal routine.
                    _RemoveGaugeCommand = new RelayCommand(p => ExecuteRemoveGaugeCommand(p));
                }

                return _RemoveGaugeCommand;
            }
        }

        #endregion RemoveGaugeCommand

        #region RemoveAllGaugesCommand

        private ICommand _RemoveAllGaugesCommand;

        public ICommand RemoveAllGaugesCommand
        {
            get
            {
                if (_RemoveAllGaugesCommand == null)
                {
                    _RemoveAllGaugesCommand = new RelayCommand(p => ExecuteRemoveAllGaugesCommand(p));
                }

                return _RemoveAllGaugesCommand;
            }
        }

        #endregion RemoveAllGaugesCommand

        #region ZeroGaugeCommand

        private ICommand _ZeroGaugeCommand;

        public ICommand ZeroGaugeCommand
        {
            get
            {
                if (_ZeroGaugeCommand == null)
                {
                    _ZeroGaugeCommand = new RelayCommand(p => ExecuteZeroGaugeCommand(p));
                }

                return _ZeroGaugeCommand;
            }
        }

        #endregion ZeroGaugeCommand

        #region ZeroAllGaugesCommand

        private ICommand _ZeroAllGaugesCommand;

        public ICommand ZeroAllGaugesCommand
        {
            get
            {
                if (_ZeroAllGaugesCommand == null)
                {
                    _ZeroAllGaugesCommand = new RelayCommand(p => ExecuteZeroAllGaugesCommand(p));
                }

                return _ZeroAllGaugesCommand;
            }
        }

        #endregion ZeroAllGaugesCommand

        #region ClearGaugeDetailsCommand

        private ICommand _ClearGaugeDetailsCommand;

        public ICommand ClearGaugeDetailsCommand
        {
            get
            {
                if (_ClearGaugeDetailsCommand == null)
                {
                    _ClearGaugeDetailsCommand = new RelayCommand(p => ExecuteClearGaugeDetailsCommand(p));
                }

                return _ClearGaugeDetailsCommand;
            }
        }

        #endregion ClearGaugeDetailsCommand

        #region ResetMinMaxCommand

        private ICommand _ResetMinMaxCommand;

        public ICommand ResetMinMaxCommand
        {
            get
            {
                if (_ResetMinMaxCommand == null)
                {
                    _ResetMinMaxCommand = new RelayCommand(p => ExecuteResetMinMaxCommand(p));
                }

                return _ResetMinMaxCommand;
            }
        }

        #endregion ResetMinMaxCommand

        #region RecordCommand

        private ICommand _RecordCommand;
        public ICommand RecordCommand
        {
            get
            {
                if (_RecordCommand == null)
                {
                    _RecordCommand = new RelayCommand(p => ExecuteRecordCommand(p));
                }

                return _RecordCommand;
            }
        }

        #endregion RecordCommand

        #region ClearRecordingCommand

        private ICommand _ClearRecordingCommand;

        public ICommand ClearRecordingCommand
        {
            get
            {
                if (_ClearRecordingCommand == null)
                {
                    _ClearRecordingCommand = new RelayCommand(p => ExecuteClearRecordingCommand(p));
                }

                return _ClearRecordingCommand;
            }
        }

        #endregion ClearRecordingCommand

        #region SwitchModeCommand

        private ICommand _SwitchModeCommand;

        public ICommand SwitchModeCommand
        {
            get
            {
                if (_SwitchModeCommand == null)
                {
                    _SwitchModeCommand = new RelayCommand(p => ExecuteSwitchModeCommand(p));
                }

                return _SwitchModeCommand;
            }
        }

        #endregion SwitchModeCommand

        #region GaugeSlideCommand Executes when value of gauge change

        private ICommand _GaugeSlideCommand;

        public ICommand GaugeSlideCommand
        {
            get
            {
                if (_GaugeSlideCommand == null)
                {
                    _GaugeSlideCommand = new RelayCommand(p => ExecuteGaugeSlideCommand(p));
                }

                return _GaugeSlideCommand;
            }
        }

        #endregion GaugeSlideCommand

        #region GaugeSettingsCommand

        private ICommand _GaugeSettingsCommand;

        public ICommand GaugeSettingsCommand
        {
            get
            {
                if (_GaugeSettingsCommand == null)
                {
                    _GaugeSettingsCommand = new RelayCommand(p => ExecuteGaugeSettingsCommand(p));
                }

                return _GaugeSettingsCommand;
            }
        }

        #endregion GaugeSettingsCommand

        /// <summary>
        /// This command to show up the dialog window for setting threshold value for dashboard.
        /// </summary>
        /// <param name="p"></param>
        private void ExecuteSetThreshholdCommand(object p)
        {
            try
            {
                // SetThreshholdView is modal: ShowDialog blocks until the user closes it. The
                // dialog edits the copy from ShallowCopy, and its values reach SelectedGauge only
                // through the IsSaved branch below.
                SetThreshholdView setThreshholdView = new SetThreshholdView();
                setThreshholdView.Gauge = SelectedGauge.ShallowCopy();
                setThreshholdView.ShowDialog();

                // On cancel nothing is copied back, so SelectedGauge keeps its previous limits.
                if (setThreshholdView.IsSaved)
                {
                    // The three limit values are written through the application dispatcher, so
                    // the property changes happen on the UI thread that owns the bound gauge view.
                    Application.Current.Dispatcher.Invoke(
                        DispatcherPriority.Normal,
                        (Action)delegate ()
                        {
                            // Only UpperLimit, LowerLimit and IsLimitEnabled are taken from the
                            // dialog's gauge. Any other field the user could have changed on the
                            // copy is not copied back.
                            SelectedGauge.UpperLimit = setThreshholdView.Gauge.UpperLimit;
                            SelectedGauge.LowerLimit = setThreshholdView.Gauge.LowerLimit;
                            SelectedGauge.IsLimitEnabled = setThreshholdView.Gauge.IsLimitEnabled;
                        });
                }
                // Runs whether or not the dialog was saved, so the gauge's limit colour is
                // re-raised after every use of the dialog. If SelectedGauge is null, the first
                // dereference above throws, and the catch below reports it.
                SelectedGauge.RaiseLimitColorChanged();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        private void ExecuteSetStaticThreshholdCommand(object p)
        {
            try
            {
                // The same threshold dialog is reused for the static limits. It needs a Gauge, so
                // a throwaway Gauge is built only to carry the three values in and out.
                SetThreshholdView setThreshholdView = new SetThreshholdView();
                // Example: with StaticUpperLimit 10, StaticLowerLimit 2 and limits enabled, the
                // dialog opens showing 10, 2 and enabled. If the user saves with an upper limit of
                // 12, StaticUpperLimit becomes 12 and the other two stay as they were.
                var gauge = new Gauge() { UpperLimit = StaticUpperLimit, LowerLimit = StaticLowerLimit, IsLimitEnabled = IsStaticLimitEnabled };
                setThreshholdView.Gauge = gauge;
                setThreshholdView.ShowDialog();
                // Cancelling leaves all three static values untouched. Unlike the per-gauge
                // variant, no limit-colour notification is raised afterwards.
                if (setThreshholdView.IsSaved)
                {
                    Application.Current.Dispatcher.Invoke(
                        DispatcherPriority.Normal,
                        (Action)delegate ()
                        {
                            // Assigned through the view-model properties on the UI thread, so
                            // bindings to the static limits refresh.
                            StaticUpperLimit = setThreshholdView.Gauge.UpperLimit;
                            StaticLowerLimit = setThreshholdView.Gauge.LowerLimit;
                            IsStaticLimitEnabled = setThreshholdView.Gauge.IsLimitEnabled;
                        });
                }

            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        private void ExecuteSetRealThreshholdCommand(object p)
        {
            try
            {
                // Same throwaway-Gauge approach as the static variant, applied to the Real limit
                // properties.
                SetThreshholdView setThreshholdView = new SetThreshholdView();
                var gauge = new Gauge() { UpperLimit = RealUpperLimit, LowerLimit = RealLowerLimit, IsLimitEnabled = IsRealLimitEnabled };
                setThreshholdView.Gauge = gauge;
                setThreshholdView.ShowDialog();
                // RealUpperLimit, RealLowerLimit and IsRealLimitEnabled change only on save; a
                // cancel keeps the old values.
                if (setThreshholdView.IsSaved)
                {
                    Application.Current.Dispatcher.Invoke(
                        DispatcherPriority.Normal,
                        (Action)delegate ()
                        {
                            RealUpperLimit = setThreshholdView.Gauge.UpperLimit;
                            RealLowerLimit = setThreshholdView.Gauge.LowerLimit;
                            IsRealLimitEnabled = setThreshholdView.Gauge.IsLimitEnabled;
                        });
                }

            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// This command to show up the dialog window for setting name value for dashboard.
        /// </summary>
        /// <param name="p"></param>
        private void ExecuteSetGaugeNameCommand(object p)
        {
            try
            {
                // The dialog edits a shallow copy, so the gauge's name changes only through the
                // IsSaved branch below.
                SetGaugeNameView setGaugeNameView = new SetGaugeNameView();
                setGaugeNameView.Gauge = SelectedGauge.ShallowCopy();
                setGaugeNameView.ShowDialog();
                if (setGaugeNameView.IsSaved)
                {
                    // An empty or whitespace-only name is not stored. For example, saving "   "
                    // sets GaugeName to BLEDevice.deviceName, so the gauge falls back to the name
                    // the device reported. A null BLEDevice throws here, and the catch below
                    // reports it.
                    if (string.IsNullOrWhiteSpace(setGaugeNameView.Gauge.GaugeName))
                    {
                        SelectedGauge.GaugeName = SelectedGauge.BLEDevice.deviceName;
                    }
                    else
                    {
                        SelectedGauge.GaugeName = setGaugeNameView.Gauge.GaugeName;
                    }
                    // Devices with no address are skipped: the new name stays on the gauge and no
                    // bleDevices entry is renamed.
                    if (SelectedGauge.BLEDevice.deviceAddress is not null)
                    {
                        // The name is copied to every entry in bleDevices whose deviceAddress
                        // matches, so each device listing for the same address shows the gauge's
                        // new name as its displayName.
                        foreach (var device in bleDevices)
                        {
                            if (device.deviceAddress == SelectedGauge.BLEDevice.deviceAddress)
                            {
                                device.displayName = SelectedGauge.GaugeName;
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        #region All command functions

        #region Dongle and device commands

        private void ExecuteScanDevicesCommand(object p)
        {
            try
            {
                // The busy state is set before the scan begins, so the UI shows it is working
                // while BLEScan and the scan window start.
                UIServices.SetBusyState();
                // If p is not a BLEManager, the cast yields null and the port check throws, which
                // the catch reports. Either way SelectedBleManager is overwritten before the port
                // check.
                SelectedBleManager = p as BLEManager;
                // When the dongle's port is closed, no scan starts and no window opens; the only
                // lasting effect is the new SelectedBleManager.
                if (SelectedBleManager.port.IsOpen)
                {
                    SelectedBleManager.BLEScan();
                    FormScanWPF fsw = new FormScanWPF(this);
                    // The scan window is given the manager's own deviceNameList rather than a
                    // copy, so devices found while the dialog is open appear in it.
                    fsw.deviceNameList = SelectedBleManager.deviceNameList;
                    // Subscribing before ShowDialog lets the handler set display names for devices
                    // added while the modal window is open.
                    SelectedBleManager.deviceNameList.CollectionChanged += DeviceNameList_CollectionChanged;
                    fsw.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        private void DeviceNameList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only changes that carry NewItems, such as Add or Replace, are processed; removals
            // and resets leave NewItems null and are skipped.
            if (e.NewItems is not null)
            {

                // The stored gauges are loaded once per event and searched by MAC address for
                // every new item in it.
                var addedDevices = Gauge.Get();
                
                foreach (var newItem in e.NewItems)
                {
                    // Items that are not ScanedDevice instances are ignored.
                    if (newItem is ScanedDevice scanedItem)
                    {
                        Gauge addedDevice = null;

                        // When a dashboard configuration is loaded, the dashboard's name for this
                        // MAC address takes priority and is written to the store.
                        if (Common.Globals.MainViewModel.dashboardConfiguration is not null)
                        {
                            addedDevice = addedDevices.Where(x => x.DeviceAddress == scanedItem.macAddress).FirstOrDefault();
                            var dashGauge = Common.Globals.MainViewModel.dashboardConfiguration.GaugeRecord.Gauges.Where(x => x.DeviceAddress == scanedItem.macAddress).FirstOrDefault();
                            // If the dashboard has no gauge for this address, addedDevice keeps
                            // whatever the store lookup above returned, and the store is not
                            // changed.
                            if (dashGauge is not null)
                            {
                                if (addedDevice is null)
                                {
                                    // Example: a scanned device with address M has no stored
                                    // gauge, but the dashboard lists M as "Press 1". A Gauge named
                                    // "Press 1" with address M is inserted, and the scanned entry
                                    // below shows "Press 1".
                                    addedDevice = new Gauge()
                                    {
                                        GaugeName = dashGauge.GaugeName,
                                        DeviceAddress = scanedItem.macAddress
                                    };
                                    addedDevice.Insert();
                                }
                                else
                                {
                                    // An existing stored gauge is renamed to the dashboard's name
                                    // and saved with Update, so the stored name follows the
                                    // dashboard.
                                    addedDevice.GaugeName = dashGauge.GaugeName;

                                    addedDevice.Update();
                                }
                            }
                        }

                        // addedDevice is still null here either because no dashboard configuration
                        // is loaded or because no stored gauge matched. In the first case the
                        // store is searched now; in the second this lookup finds nothing again.
                        if (addedDevice is null)
                        {
                            addedDevice = addedDevices.Where(x => x.DeviceAddress == scanedItem.macAddress).FirstOrDefault();
                        }

                        if (addedDevice is not null)
                        {
                            // A blank stored name does not replace the name the scan reported.
                            // This handler has no try/catch, so an exception from Get, Insert or
                            // Update propagates to whatever added the item to deviceNameList.
                            if (!string.IsNullOrWhiteSpace(addedDevice.GaugeName))
                            {
                                scanedItem.displayName = addedDevice.GaugeName;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Execute when user wants to detach the dongle.
        /// </summary>
        /// <param name="p">BLE manager of the dongle</param>
        private void ExecuteCloseManagerCommand(object p)
        {
            try
            {
                // Detaching is refused during a recording; the manager, its port and its devices
                // are left untouched.
                if (IsRecording)
                {
                    WPFCustomMessageBox.CustomMessageBox.Show("Stop recording before detaching the dongle.", "Stop recording", MessageBoxButton.OK, MessageBoxImage.Hand);
                    return;
                }

                // If p is not a BLEManager, thisManager is null and the next line throws into the
                // catch.
                var thisManager = p as Windows_BLE.BLEManager;

                // The manager is marked as detached before any device is closed or its port is
                // shut.
                thisManager.isAttached = false;

                if (Settings.GaugeWorkingMode == GaugeWorkingModeEnum.Connection)
                {
                    var bleDeviceCount = thisManager.bleDevices.Count;

                    // In connection mode the port is closed and the manager removed right away
                    // only when no sensor is connected. Otherwise this method leaves the port open
                    // and the manager in bleManagers.
                    if (thisManager.connectedSensorCount == 0)
                    {
                        thisManager.port.Close();
                        Console.WriteLine("Port Closed");
                        // bleManagers is changed through the dispatcher so that the removal
                        // happens on the UI thread that owns the bound collection.
                        Application.Current.Dispatcher.Invoke(
                            DispatcherPriority.Normal,
                            (Action)delegate ()
                            {
                                bleManagers.Remove(thisManager);
                            });
                        Console.WriteLine("BLEManager removed");
                    }
                    // ToList iterates over a snapshot, so the loop is not affected if the
                    // manager's device list changes while its devices are being closed.
                    foreach (var device in thisManager.bleDevices.ToList())
                    {
                        // The arguments are p_IsDisconnected false, p_ShowStopRecordingMessage
                        // false and p_ShowDisconnectMessage true. The recording check and the
                        // per-device confirmation are skipped, and each device is actively
                        // disconnected unless the app is in simulation mode or the device is a
                        // Firebase device.
                        ExecuteCloseDeviceCommand(device, false, true, true);
                        Console.WriteLine($"{device.deviceName} Disconnected");
                    }
                }
                else if (Settings.GaugeWorkingMode == GaugeWorkingModeEnum.Advertising)
                {
                    // Advertising mode closes every device with the same flags as connection mode,
                    // without checking connectedSensorCount.
                    foreach (var device in thisManager.bleDevices.ToList())
                    {
                        ExecuteCloseDeviceCommand(device, false, false, true);
                    }

                    // System.Threading.Timer with a 100 ms due time and a period of -1
                    // (Timeout.Infinite) fires its callback once, on a thread-pool thread. Storing
                    // it in dongleDisconnectTimer keeps a reference to the timer until it fires.
                    dongleDisconnectTimer = new Timer(
                        new TimerCallback(delegate (object obj)
                        {
                            // The scan is stopped before the port is closed, and only then is the
                            // manager removed through the dispatcher, because this callback is not
                            // on the UI thread.
                            thisManager.BLEScanStop();
                            thisManager.port.Close();
                            Console.WriteLine("Port Closed");
                            Application.Current.Dispatcher.Invoke(
                                DispatcherPriority.Normal,
                                (Action)delegate ()
                                {
                                    bleManagers.Remove(thisManager);
                                });
                            Console.WriteLine("BLEManager removed");
                        }), null, 100, -1);

                }

            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        public void ExecuteCloseDeviceCommand(object p, bool p_IsDisconnected = false, bool p_ShowStopRecordingMessage = true, bool p_ShowDisconnectMessage = true)
        {
            try
            {
                // The same flag controls both the recording guard and the confirmation prompt
                // below, so callers that pass false bypass both.
                if (p_ShowStopRecordingMessage)
                {
                    if (IsRecording)
                    {
                        WPFCustomMessageBox.CustomMessageBox.Show("Stop recording before disconnecting device", "Continuous Recording in Progress", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        return;
                    }
                }

                // p must be a BLEDevice; any other value becomes null, and the later dereferences
                // throw into the catch.
                var device = p as BLEDevice;

                // p_IsDisconnected false means the link is still up and this method has to drop
                // it; true means the device is already gone and only the cleanup below runs.
                if (!p_IsDisconnected)
                {
                    if (p_ShowStopRecordingMessage)
                    {
                        MessageBoxResult result = WPFCustomMessageBox.CustomMessageBox.Show("Are you sure you want to disconnect " + device.deviceName + "?", "Disconnect Gage", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        // Any answer other than Yes returns before anything is disconnected or
                        // removed.
                        if (result != MessageBoxResult.Yes)
                            return;
                    }

                    // Simulation devices and Firebase devices have no dongle link to drop, so
                    // BLEDisconnect is skipped for them but the list and gauge cleanup still run.
                    if (!IsSimulationMode && !device.IsFirebaseDevice)
                    {
                        // The manager disconnects by position, so the device's index in its own
                        // manager's bleDevices list is looked up right before the call.
                        device.BLEManager.BLEDisconnect(device.BLEManager.bleDevices.IndexOf(device));
                    }
                }
                else
                {
                    if (!IsSimulationMode)
                    {
                        // An already-disconnected device produces a timestamped notice unless the
                        // app is in simulation mode or the caller passed false for
                        // p_ShowDisconnectMessage.
                        if (p_ShowDisconnectMessage)
                            WPFCustomMessageBox.CustomMessageBox.Show(device.deviceName + " was disconnected at: " + DateTime.Now.ToString(), "Disconnected", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                }

                // Removes the device from the view model's bleDevices, which is a separate
                // collection from the manager's bleDevices used for the index above.
                bleDevices.Remove(device);

                // The gauge is matched by deviceAddress, and gauges without a BLEDevice are
                // skipped. FirstOrDefault means at most one gauge is removed per call.
                var gauge = GaugeRecord.Gauges.FirstOrDefault(x => x.BLEDevice is not null && x.BLEDevice.deviceAddress == device.deviceAddress);

                if (gauge is not null)
                {
                    // Gauge removal goes through the same routine as RemoveGaugeCommand, so
                    // closing a device also takes its gauge off the dashboard.
                    ExecuteRemoveGaugeCommand(gauge);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        #endregion Dongle and device commands
        #endregion All command functions
    }
}
