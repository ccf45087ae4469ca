using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Cryptlex;
using WindowsInput.Native;
using Ixviro.Common;
using Ixviro.DataContext;
using Ixviro.Models;
using Ixviro.SoftwareLog;
using Ixviro.Views;
using Windows_BLE;
using Ixviro.Converters;

namespace Ixviro.ViewModels
{
    public partial class MainViewModel : BindableBase
    {

        #region Manipulate Gauges/BLE_Devices

        private void RecordReading(bool p_ExportReading)
        {
            if (IsRecording)
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    Gauge pressedGauge = GaugeRecord.Gauges.Where(x => x.BLEDevice != null && x.BLEDevice.pressed == 1)?.FirstOrDefault();

                    if (pressedGauge == null)
                    {
                        GaugeRecord.Gauges
                            .ToList()
                            .ForEach(x =>
                            {
                                if (x.BLEDevice != null)
                                {
                                    if (!x.BLEDevice.deviceModel.Contains("VibeSense2"))
                                    {
                                        RecordGaugeReading(x);
                                    }
                                    else
                                    {
                                        if (CanWriteRealtimeLog)
                                        {
                                            client.WriteAsync($"CheckVibrationTabSelected|{x.DisplayGaugeName}");
                                        }
                                        else
                                        {
                                            if (!fftInProgress)
                                            {
                                                x.BLEDevice.BLEManager.VibeSenseResetRawDataList(x.BLEDevice.BLEManager.bleDevices.IndexOf(x.BLEDevice));
                                                fftInProgress = true;
                                                x.BLEDevice.BLEManager.VibeSenseRequestData(x.BLEDevice.BLEManager.bleDevices.IndexOf(x.BLEDevice));
                                            }
                                        }
                                    }
                                }
                            });
                    }
                    else
                    {
                        RecordGaugeReading(pressedGauge);
                    }

                    if (p_ExportReading)
                    {
                        if (IsRecording)
                        {
                            if (this.RecordingMode == RecordingMode.Single || Settings.RecordingRate > 999)
                            {
                                ExportRealtime();
                            }
                        }
                    }

                    if (RecordingMode == RecordingMode.Single)
                    {
                        IsRecording = false;
                    }
                }));
            }
        }


        private async void RecordGaugeReading(Gauge gauge)
        {
            float recordedValue = gauge.DisplayReading;

            if (!gauge.GaugeDetails.Any())
            {
                gauge.RecordedMax = recordedValue;
                gauge.RecordedMin = recordedValue;
            }

            GaugeDetail gaugeDetail = new GaugeDetail()
            {
                Reading = recordedValue,
                CreationTime = DateTime.Now,
                Gauge = gauge
            };

            lock (gauge._stocksLock)
            {
                gauge.GaugeDetails.Add(gaugeDetail);
            }
            gaugeDetail.Id = gauge.CurrentGaugeDetailID++;


            await Gauge.WriteBackupDetail(gaugeDetail, gauge.TempGaugeId
                , RecordingMode == RecordingMode.Single);



            gauge.AddRowCount();

            //Update RecordedMax

            if (recordedValue > gauge.RecordedMax)
            {
                gauge.RecordedMax = recordedValue;
            }

            //Update RecordedMin

            if (recordedValue < gauge.RecordedMin)
            {
                gauge.RecordedMin = recordedValue;
            }
        }

        private float GenerateRandomNumberForWaveGraph(int height, int width)
        {
            if (isXIncrementing)
            {
                x++;
                if (x == 100)
                {
                    isXIncrementing = false;
                }
            }
            else
            {
                x--;
                if (x == -90)
                {
                    isXIncrementing = true;
                }
            }

            double amplitude = 100;
            double frequency = 0.1f;
            double phase = 0;
            double y = amplitude * Math.Sin(2 * Math.PI * frequency * x / width + phase);

            return (float)y;
        }

        private void Simulation_Elapsed(object sender, EventArgs e)
        {
            if (!IsSimulationMode)
            {
                return;
            }

            System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
            {
                var timeNow = DateTime.Now;

                for (int i = 0; i < bleDevices.Count; i++)
                {
                    bleDevices[i].reading = GenerateRandomNumberForWaveGraph((i + 1) * 200, (i + 1) * 500);
                }

                for (int i = 0; i < GaugeRecord.Gauges.Count; i++)
                {
                    var device = bleDevices.Where(x => x.deviceAddress == GaugeRecord.Gauges[i].DeviceAddress)?.FirstOrDefault();
                    if (device != null)
                    {
                        AddReadingWrapper(GaugeRecord.Gauges[i], device.reading, timeNow, IsRecording);
                    }
                }
            }));
        }

        private void randomNumberTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (IsSimulationMode)
                {
                    randomNumber = Globals.RandomFloat(0, GaugeRecord.Gauges.Count + 1);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                            new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        private void backupTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if (IsRecording || RecordingMode == RecordingMode.Single)
                {
                    Gauge.WriteBackup(GaugeRecord.Gauges);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        private void applicationUpdateCheckTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                CheckSoftwareUpdate();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                            new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        private void updateRSSITimer_Tick(object sender, EventArgs e)
        {
            try
            {
                foreach (BLEManager bleManager in this.bleManagers)
                {
                    for (int j = 0; j < bleManager.bleDevices.Count; j++)
                    {
                        bleManager.BLEUpdateRSSI(j);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                    new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        private void updateBatteryTimer_Tick(Object state)
        {
            try
            {
           foreach (BLEManager bleManager in this.bleManagers.ToList())
           {
               for (int j = 0; j < bleManager.bleDevices.Count; j++)
               {
                   bleManager.BLEUpdateBattery(j);
               }
           
           }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                    new StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        #region Realtime Export

        private void ExportRealtime()
        {
            if ((DateTime.Now - LastTriggerExport).TotalMilliseconds > 500)
            {
                LastTriggerExport = DateTime.Now;

                if (CanWriteRealtimeLog)
                {
                    switch (Settings.ExportOption)
                    {
                        case ExportOptionEnum.SendKeysSimulated:

                            VirtualKeyCode lineEndSeperator = VirtualKeyCode.RETURN;
                            VirtualKeyCode cellSeperator = VirtualKeyCode.TAB;


                            switch (Settings.CellSeparator)
                            {
                                case CellSeparatorEnum.Enter:
                                    cellSeperator = VirtualKeyCode.RETURN;
                                    break;
                                case CellSeparatorEnum.Tab:
                                    cellSeperator = VirtualKeyCode.TAB;
                                    break;
                            }

                            switch (Settings.LineEndSeparator)
                            {
                                case LineEndSeparatorEnum.Enter:
                                    lineEndSeperator = VirtualKeyCode.RETURN;
                                    break;
                                case LineEndSeparatorEnum.Tab:
                                    lineEndSeperator = VirtualKeyCode.TAB;
                                    break;
                            }

                            //Time With Data
                            if (Settings.TimeWithData)
                            {
                                var timeValue = DateTime.Now.ToString("MM/dd/yyyy h:mm tt");
                                simulator.Keyboard.TextEntry(timeValue);
                                switch (cellSeperator)
                                {
                                    case VirtualKeyCode.RETURN:
                                        SendKeys.SendWait(returnKey);
                                        break;
                                    case VirtualKeyCode.TAB:
                                        SendKeys.SendWait(tabKey);
                                        break;
                                }
                            }

                            var lastGauge = GaugeRecord.Gauges.Last();

                            Gauge pressedGauge = GaugeRecord.Gauges.Where(x => x.BLEDevice != null && x.BLEDevice.pressed == 1)?.FirstOrDefault();

                            if (pressedGauge == null)
                            {
                                foreach (var gauge in GaugeRecord.Gauges)
                                {
                                    ExportRealTimeGauge(gauge, cellSeperator, false);

                                    if (!gauge.Equals(lastGauge))
                                    {
                                        switch (cellSeperator)
                                        {
                                            case VirtualKeyCode.RETURN:
                                                SendKeys.SendWait(returnKey);
                                                break;
                                            case VirtualKeyCode.TAB:
                                                SendKeys.SendWait(tabKey);
                                                break;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                ExportRealTimeGauge(pressedGauge, cellSeperator, true);
                            }

                            switch (lineEndSeperator)
                            {
                                case VirtualKeyCode.RETURN:
                                    SendKeys.SendWait(returnKey);
                                    break;
                                case VirtualKeyCode.TAB:
                                    SendKeys.SendWait(tabKey);
                                    break;
                            }
                            break;
                        case ExportOptionEnum.Broadcast:

                            ReadingExportWrapper readingExportWrapper = new ReadingExportWrapper();

                            foreach (var gauge in GaugeRecord.Gauges)
                            {
                                if (gauge.BLEDevice != null)
                                {
                                    if (!gauge.BLEDevice.deviceModel.Contains("VibeSense2"))
                                    {

                                        float recordedValue = 0;

                                        switch (gauge.PeakHoldMode)
                                        {
                                            case PeakHoldMode.Real:
                                            case PeakHoldMode.None:
                                                recordedValue = gauge.LastReading;
                                                break;
                                            case PeakHoldMode.Max:
                                                recordedValue = gauge.Max;
                                                break;
                                            case PeakHoldMode.Min:
                                                recordedValue = gauge.Min;
                                                break;
                                            case PeakHoldMode.TIR:
                                                recordedValue = gauge.Tir;
                                                break;
                                            default:
                                                break;
                                        }

                                        readingExportWrapper.ReadingExportDetailWrappers
                                            .Add(
                                            new ReadingExportDetailWrapper()
                                            {
                                                GaugeName = gauge.GaugeName,
                                                Reading = recordedValue,
                                                DecimalDigits = RoundFloatConverter.CalculateDecimalDigits(gauge.BLEDevice)
                                            });
                                    }
                                }
                            }

                            client.WriteAsync($"MultigageRealtimeReadings|{readingExportWrapper.SerializedObject()}");
                            break;
                    }
                }
            }

        }

        private void ExportRealTimeGauge(Gauge gauge, VirtualKeyCode cellSeparator, bool p_IsPressedDevice)
        {
            try
            {
                if (RecordingMode == RecordingMode.Single)
                {
                    if (Settings.DeviceNameWithData)
                    {
                        if (p_IsPressedDevice)
                        {
                            simulator.Keyboard.TextEntry(gauge.GaugeName);
                            switch (cellSeparator)
                            {
                                case VirtualKeyCode.RETURN:
                                    SendKeys.SendWait(returnKey);
                                    break;
                                case VirtualKeyCode.TAB:
                                    SendKeys.SendWait(tabKey);
                                    break;
                            }
                        }
                    }
                }

                simulator.Keyboard.TextEntry(FormatFloatToString(gauge.DisplayReading));
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                       new StackTrace().GetFrame(0).GetMethod().Name, true);

            }
        }

        #endregion



        #endregion


        #region Excel Export

        private void ExportToCSV(GaugeRecord p_GaugeRecord, ObservableCollection<Gauge> p_Gauges, RecordingMode p_RecordingMode, string p_FilePath)
        {
            try
            {
                if (!p_Gauges.Any())
                    return;

                string dataSeparator = ",";


                if (Thread.CurrentThread.CurrentCulture.NumberFormat.NumberDecimalSeparator.Equals(","))
                {
                    dataSeparator = ";";
                }

                var csv = new StringBuilder();

                var newLine = "";
                newLine = "Date:" + dataSeparator + DateTime.Now.ToString();
                csv.AppendLine(string.Join(dataSeparator, newLine));


                newLine = "Recording Mode:" + dataSeparator + p_RecordingMode.ToString();
                csv.AppendLine(string.Join(dataSeparator, newLine));

                if (p_GaugeRecord != null)
                {
                    if (SelectedMainTabIndex != 0)
                    {
                        if (p_GaugeRecord.Machine != null)
                        {
                            if (p_GaugeRecord.Machine.Plant != null)
                            {
                                newLine = "Plant:" + dataSeparator + p_GaugeRecord.Machine.Plant?.ToString();
                                csv.AppendLine(string.Join(dataSeparator, newLine));
                            }

                            newLine = "Machine:" + dataSeparator + p_GaugeRecord.Machine?.ToString();
                            csv.AppendLine(string.Join(dataSeparator, newLine));
                        }
                    }
                }


                newLine = "Threshold:" + dataSeparator;

                var newLine1 = "Upper Limit" + dataSeparator;
                var newLine2 = "Lower Limit" + dataSeparator;

                foreach (var gauge in p_Gauges)
                {
                    newLine = newLine + gauge.GaugeName + dataSeparator;
                    if (gauge.IsLimitEnabled)
                    {
                        int decimalForData = RoundFloatConverter.CalculateDecimalDigits(gauge.BLEDevice);

                        newLine1 = newLine1 + FormatFloatToString(gauge.UpperLimit, decimalForData) + dataSeparator;
                        newLine2 = newLine2 + FormatFloatToString(gauge.LowerLimit, decimalForData) + dataSeparator;
                    }
                    else
                    {
                        newLine1 = newLine1 + dataSeparator;
                        newLine2 = newLine2 + dataSeparator;
                    }
                }

                csv.AppendLine(string.Join(dataSeparator, newLine));

                csv.AppendLine(string.Join(dataSeparator, newLine1));
                csv.AppendLine(string.Join(dataSeparator, newLine2));

                var newLine3 = "";
                foreach (var gauge in p_Gauges)
                {
                    newLine3 = newLine3 + gauge.GaugeName + " Time Stamp" + dataSeparator + gauge.GaugeName + " Reading (" + gauge.Unit + ")" + dataSeparator;
                }

                csv.AppendLine(string.Join(dataSeparator, newLine3));


                //Find gauge with most reading
                Gauge gaugeWithMostReading = null;
                foreach (var gauge in p_Gauges)
                {
                    if (gaugeWithMostReading == null)
                    {
                        gaugeWithMostReading = gauge;
                    }
                    else
                    {
                        if (gauge.GaugeDetails.Count > gaugeWithMostReading.GaugeDetails.Count)
                        {
                            gaugeWithMostReading = gauge;
                        }
                    }
                }

                for (int rowIndex = 0; rowIndex < gaugeWithMostReading.GaugeDetails.Count; rowIndex++)
                {
                    string newLineOfReading = "";

                    foreach (var gauge in p_Gauges)
                    {
                        //Fill data
                        if (rowIndex < gauge.GaugeDetails.Count)
                        {
                            GaugeDetail gaugeDetail = gauge.GaugeDetails[rowIndex];
                            //# of digits to show after point
                            int digitsAfterPoint = RoundFloatConverter.CalculateDecimalDigits(gauge.BLEDevice);
                            string stringDigit = $"{{0:0.";
                            for (int i = 0; i < digitsAfterPoint; i++)
                            {
                                stringDigit = stringDigit + "0";
                            }
                            stringDigit = stringDigit + "#}";
                            string sResult = string.Format(stringDigit, Math.Round(Convert.ToDecimal(gaugeDetail.Reading), digitsAfterPoint, MidpointRounding.AwayFromZero));
                            newLineOfReading = newLineOfReading + gaugeDetail.CreationTime.ToString("MM/dd/yyyy HH:mm:ss.fff") + dataSeparator + (sResult) + dataSeparator;
                        }
                        else //Empty space
                        {
                            newLineOfReading = newLineOfReading + dataSeparator + dataSeparator;
                        }
                    }

                    csv.AppendLine(string.Join(dataSeparator, newLineOfReading));
                }


                File.WriteAllText(p_FilePath, csv.ToString(), Encoding.UTF8);

            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                   new StackTrace().GetFrame(0).GetMethod().Name, true);
            }


        }

        #endregion


        #region BLE Functions


        private void timerScan_Tick(object sender, EventArgs e)
        {
            try
            {
                IsScanningDevices = false;
                Console.WriteLine($"timer stop");
                timerScan.Stop();

                BLEManager bleManager = this.SelectedBleManager;
                bleManager.BLEScanStop();

                if (bleManager.deviceNameList.Count > 0)
                {
                    if (bleManager.deviceNameList.Any(x => x.Name.Contains("BlueDial1187")))
                    {
                        WPFCustomMessageBox.CustomMessageBox.Show($"Your device is not supported on this software. Please contact support@gaugevendor.example for support.", "Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    }
                    else
                    {
                        try
                        {
                            FormScanWPF formScan = new FormScanWPF(this);
                            formScan.deviceNameList = bleManager.deviceNameList;
                            formScan.ShowDialog();
                        }
                        catch (Exception ex)
                        {
                            HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                    new StackTrace().GetFrame(0).GetMethod().Name, true);
                        }
                    }
                }
                else
                {
                    WPFCustomMessageBox.CustomMessageBox.Show("No Device Found! Try Again!", "Warning", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                    new StackTrace().GetFrame(0).GetMethod().Name, false, false);

            }
        }

        private BLEManager GetBLEManagerByTag(int ManagerTag)
        {
            try
            {
                foreach (var bleManager in bleManagers)
                {
                    if (bleManager.tag == ManagerTag)
                    {
                        return bleManager;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                    new StackTrace().GetFrame(0).GetMethod().Name, false, false);
                return null;
            }
        }

        public void ConnectToIndices(int[] indices, int numCount)
        {
            try
            {
                SelectedBleManager.BLEConnectToIndices(indices, numCount);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        new StackTrace().GetFrame(0).GetMethod().Name, true);
            }
        }

        public void DeviceConnectionCallbackHandler(int ManagerTag, int DeviceIndex)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                {

                    BLEManager bleManager = GetBLEManagerByTag(ManagerTag);
                    var bleDevice = bleManager.bleDevices[DeviceIndex];

                    bleDevice.BLEManager = bleManager;
                    bleDevice.IsBluetoothDevice = true;
                    this.bleDevices.Add(bleDevice);
                    bleManager.BLEUpdateBattery(DeviceIndex);
                    UpdateValueCallbackHandler(ManagerTag, DeviceIndex);
                    updateBatteryTimer?.Dispose();
                    updateBatteryTimer = new System.Threading.Timer(updateBatteryTimer_Tick, null, new TimeSpan(0, 0, 5), new TimeSpan(0, 0, 60));
                }));
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        new StackTrace().GetFrame(0).GetMethod().Name, true);
            }


        }

        public void UpdateValueCallbackHandler(int ManagerTag, int DeviceIndex, BLEDevice p_BLEDevice = null)
        {
            try
            {
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    BLEManager bleManager = GetBLEManagerByTag(ManagerTag);

                    BLEDevice thisDevice = null;

                    if (p_BLEDevice == null)
                    {
                        thisDevice = bleManager.bleDevices[DeviceIndex];
                    }
                    else
                    {
                        thisDevice = p_BLEDevice;
                    }

                    if (!thisDevice.IsFirebaseDevice)
                        FirebaseContext.UploadGaugeReading(thisDevice);

                    var gauges = GaugeRecord.Gauges.Where(x => x.BLEDevice != null && x.BLEDevice.deviceAddress == thisDevice.deviceAddress)
                                                      .ToList();


                    foreach (var gauge in gauges)
                    {
                        if (gauge != null)
                        {

                            if (gauge.LastReading != thisDevice.reading || thisDevice.pressed == 1)
                            {
                                gauge.SetInitials(IsRecording);
                                //one measure per cycle
                                if (this.RecordingMode == RecordingMode.Single)
                                {
                                    if (thisDevice.pressed == 1)
                                    {
                                        //Next Cycle
                                        ExecuteRecordCommand(null);
                                    }
                                }

                            }
                        }

                    }

                }));
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        new StackTrace().GetFrame(0).GetMethod().Name, false, false);
            }


        }

        private bool fftInProgress { get; set; }

        public void CalculateFFTCallbackHandler(int ManagerTag, int DeviceIndex)
        {
            try
            {
                BLEManager bleManager = GetBLEManagerByTag(ManagerTag);
                var bleDevice = bleManager.bleDevices[DeviceIndex];

                VibeSenseData VibeSenseData = new VibeSenseData()
                {
                    peakFrequency = bleDevice.fft.peakFrequency,
                    maxValueDX = bleDevice.fft.maxValueDX,
                    maxValueDY = bleDevice.fft.maxValueDY,
                    maxValueDZ = bleDevice.fft.maxValueDZ,
                    DecimalDigits = RoundFloatConverter.CalculateDecimalDigits(bleDevice)
                };

                if (this.CanWriteRealtimeLog)
                {
                    System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                    {
                        client.WriteAsync($"MultigageVibeSenseReadings|{VibeSenseData.SerializedObject()}");
                    }));
                }
                fftInProgress = false;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                   new StackTrace().GetFrame(0).GetMethod().Name, false, false);
            }
        }

        public void DeviceDisconnectCallbackHandler(int ManagerTag, int DeviceIndex)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    try
                    {
                        if (this.bleManagers.Any())
                        {
                            BLEManager thisManager = GetBLEManagerByTag(ManagerTag);
                            var thisManagerDevices = bleDevices.Where(x => x.BLEManager != null &&
                                                                          x.BLEManager.Equals(thisManager)).ToList();

                            System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                            {
                                foreach (var device in thisManagerDevices)
                                {
                                    var eq = thisManager.bleDevices.Where(x => x.deviceAddress == device.deviceAddress)?.FirstOrDefault();

                                    if (eq == null)
                                    {

                                        if (!device.IsDisconnectionMessageShown)
                                        {
                                            ExecuteCloseDeviceCommand(device, true, true, true);
                                        }
                                        device.IsDisconnectionMessageShown = true;
                                    }
                                }
                            }));

                            if (thisManager.connectedSensorCount == 0)
                            {
                                if (!thisManager.isAttached)
                                {
                                    thisManager.port.Close();
                                    Console.WriteLine("Port Closed");
                                    this.bleManagers.Remove(thisManager);
                                    Console.WriteLine("BLEManager removed");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                                                               new StackTrace().GetFrame(0).GetMethod().Name, true);
                    }
                }));
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        new StackTrace().GetFrame(0).GetMethod().Name, true);
            }
        }

        public void RSSIUpdatedCallbackHandler(int ManagerTag, int DeviceIndex)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    BLEManager bleManager = GetBLEManagerByTag(ManagerTag);
                    var thisDevice = bleManager.bleDevices[DeviceIndex];
                    var gauges = GaugeRecord.Gauges.Where(x => x.BLEDevice != null &&
                                                                   x.BLEDevice.deviceAddress == thisDevice.deviceAddress)
                                                          .ToList();

                    foreach (var gauge in gauges)
                    {
                        gauge.SignalStrength = thisDevice.rssi;
                    }

                }));
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        new StackTrace().GetFrame(0).GetMethod().Name, false, false);
            }
        }

        public void BatteryUpdatedCallbackHandler(int ManagerTag, int DeviceIndex)
        {
            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal, new Action(delegate ()
                {
                    BLEManager bleManager = GetBLEManagerByTag(ManagerTag);
                    var thisDevice = bleManager.bleDevices[DeviceIndex];
                    var gauges = GaugeRecord.Gauges.Where(x => x.BLEDevice != null &&
                                                                    x.BLEDevice.deviceAddress == thisDevice.deviceAddress)
                                                    .ToList();

                    foreach (var gauge in gauges)
                    {
                        gauge.BatteryLevel = thisDevice.batteryLevel;
                    }

                }));
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName,
                                        new StackTrace().GetFrame(0).GetMethod().Name, false, false);
            }
        }

        #endregion
    }



}
