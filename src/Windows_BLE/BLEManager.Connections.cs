/*
 * Handles connection events from a Bluegiga BGLib adapter and provides commands for scanning,
 * connecting, disconnecting and reading signal strength of BLE sensors. Connections are made one
 * at a time. BLEConnectToIndices builds deviceConnectionList from the scan results and connects to
 * its head. When RequestDeviceInformation finishes with a device, or CheckReconnection gives up on
 * one that is at the head, that entry is removed and the next is connected;
 * AllDeviceConnectedCallback fires once the queue is empty. Connected devices sit in bleDevices
 * and are matched to events by connectionIndex, and callbacks report their list position. Every
 * method here passes exceptions to HandleException instead of letting them escape.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Bluegiga.BLE.Events.Connection;
using Bluegiga.BLE.Responses.Connection;
using Bluegiga.BLE.Responses.System;
using Ixviro.Common;
using Ixviro.SoftwareLog;

namespace Windows_BLE
{
    public partial class BLEManager : BindableBase
    {
        #region UpdatedRSSIEvent
        /// <summary>
        ///     Callback for RSSI update from sensor.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UpdatedRSSIEvent(object sender, GetRssiEventArgs e)
        {
            // Any exception in the scan or callback below is caught so the BGLib event that called
            // this method does not see it.
            try
            {
                // The loop does not stop at the first match, so every device holding this
                // connection handle gets the new value and its own callback.
                for (var i = 0; i < bleDevices.Count; i++)
                {
                    var tempDevice = bleDevices[i];
                    // Events identify a link only by the adapter's connection handle, so the
                    // handle is compared against each device's stored connectionIndex.
                    if (tempDevice.connectionIndex == e.connection)
                    {
                        tempDevice.rssi = e.rssi;
                        // The callback gets the list position, not the handle. For example, if the
                        // device with handle 3 sits at position 1, the listener receives 1 and
                        // reads the rssi value from bleDevices[1].
                        RSSIUpdatedCallback(tag, i);
                    }
                }
            }
            catch (Exception exception)
            {
                // Frame 0 of a fresh StackTrace is the current method, so the report names both
                // this class and this handler.
                HandleException.FoundException(exception,
                    MethodBase.GetCurrentMethod().DeclaringType?.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        #endregion

        #region UpdatedConnectionLimitEvent
        /// <summary>
        /// Callback for connection limit update. Disconnects every connection slot up to the limit.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void UpdatedConnectionLimitEvent(object sender, GetConnectionsEventArgs e)
        {
            try
            {
                // The reported limit is stored before the callback so that listeners already see
                // the new connectionLimit.
                connectionLimit = e.maxconn;
                // The callback runs before any disconnect command is sent.
                ConnectionLimitUpdatedCallback(tag);
                // One disconnect is sent for each handle from 0 up to one below the limit. With
                // maxconn = 3, handles 0, 1 and 2 are disconnected in that order. A limit of 0
                // sends nothing.
                for (byte connection = 0; connection < e.maxconn; connection++)
                {
                    // The byte loop counter is passed straight through as the connection handle.
                    var cmdConnectionDisconnect = bglib.BLECommandConnectionDisconnect(connection);
                    SendCommandToBGLib(port, cmdConnectionDisconnect);
                }
            }
            catch (Exception exception)
            {
                HandleException.FoundException(exception,
                        MethodBase.GetCurrentMethod().DeclaringType?.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }            
        }
        #endregion

        #region Reconnection management
        /// <summary>
        /// Callback for disconnection. If the signal lost property is true, start the reconnection.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void DisconnectedStatusEvent(object sender, DisconnectedEventArgs e)
        {
            try
            {
                // The value stays at -1 when no device owns the handle, and the range check below
                // then skips all handling.
                var deviceIndex = -1;
                for (var i = 0; i < bleDevices.Count; i++)
                {
                    var device = bleDevices[i];
                    if (device.connectionIndex == e.connection)
                    {
                        // Only the first device with this handle is handled.
                        deviceIndex = i;
                        break;
                    }                    
                }

                var allowReconnection = true;
                
                // This check covers both the not-found case (-1) and the upper bound before
                // indexing.
                if (deviceIndex >= 0 && deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];
                    // isSignalLost chooses between a reconnect attempt and dropping the device.
                    // BLEDisconnect clears this flag before it disconnects, so a disconnect the
                    // user asked for always takes the removal branch.
                    if (allowReconnection && tempDevice.isSignalLost)
                    {
                        // The flag is cleared before the connect command is sent, so
                        // CheckReconnection treats the device as not yet back until some other
                        // path sets it true again.
                        tempDevice.isReconnected = false;
                        // The device's stored address string is converted to bytes and sent with
                        // its stored address type. The four numeric arguments differ from the ones
                        // used when connecting from the queue.
                        var cmdConnectDirect = bglib.BLECommandGAPConnectDirect(StrToByteArray(tempDevice.deviceAddress), tempDevice.addressType,
                            32, 48, 100, 0);
                        SendCommandToBGLib(port, cmdConnectDirect);
                        tempDevice.reconnectTimer = null;
                        // The local is declared before the timer is built so the lambda captures
                        // the variable itself. By the time the callback runs, the variable holds
                        // the timer, and the callback can dispose its own timer.
                        System.Threading.Timer reconnectTimer = null;
                        // The timer is also stored on the device. A period of -1 means it fires
                        // only once, ConnectionTimeout milliseconds after creation.
                        reconnectTimer = tempDevice.reconnectTimer = new System.Threading.Timer(obj =>
                        {
                            // The original connection handle and event arguments are passed on, so
                            // the later check looks for the same handle even though the device may
                            // have been removed or renumbered in the meantime.
                            CheckReconnection(e.connection, sender, e);
                            if (reconnectTimer != null) reconnectTimer.Dispose();
                        }, null, ConnectionTimeout, -1);
                    }
                    else
                    {
                        // The device is removed and the count of connected sensors lowered
                        // together, so the two stay in step.
                        bleDevices.RemoveAt(deviceIndex);
                        connectedSensorCount--;
                        // deviceIndex is the position the device held before removal. Listeners
                        // should drop their entry at that position, and entries after it shift
                        // down by one.
                        DeviceDisconnectCallback(tag, deviceIndex);
                    }
                }
            }
            catch (Exception exception)
            {
                HandleException.FoundException(exception,
                    MethodBase.GetCurrentMethod().DeclaringType?.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// Start to check if the sensor has been reconnected.
        /// </summary>
        /// <param name="connectionIndex"></param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void CheckReconnection(byte connectionIndex, object sender, EventArgs e)
        {
            try
            {
                // The loop runs when the reconnect timer fires. It finds devices that still hold
                // the old handle and have not been marked as reconnected.
                for (int i = 0; i < bleDevices.Count; i++)
                {
                    var device = bleDevices[i];
                    if ((device.connectionIndex == connectionIndex) && (!device.isReconnected))
                    {
                        // Ending the GAP procedure stops the pending direct-connect attempt before
                        // the device is given up.
                        var cmdEndConnect = bglib.BLECommandGAPEndProcedure();
                        SendCommandToBGLib(port, cmdEndConnect);
                        // The guard re-checks the bound before removal. The count of connected
                        // sensors and the disconnect callback follow whether or not the removal
                        // happened.
                        if(i < bleDevices.Count) bleDevices.RemoveAt(i);
                        connectedSensorCount--;
                        // As in DisconnectedStatusEvent, the callback receives the position the
                        // device held before removal.
                        DeviceDisconnectCallback(tag, i);                        
                        // If the device that failed was also the head of the connection queue, the
                        // queue would stall without this step, so the head is removed and the next
                        // entry is started.
                        if(deviceConnectionList.Any())
                            if (deviceConnectionList.First().deviceAddress == device.deviceAddress)
                            {
                                // The match is done by address string, because queue entries are
                                // separate BLEDevice objects created in BLEConnectToIndices.
                                deviceConnectionList.RemoveAt(0);
                                if (deviceConnectionList.Any())
                                {
                                    // The next queued device is connected with the same parameters
                                    // that BLEConnectToIndices and RequestDeviceInformation use.
                                    cmdEndConnect = bglib.BLECommandGAPConnectDirect(StrToByteArray(deviceConnectionList.First().deviceAddress),
                                        deviceConnectionList.First().addressType, 16, 64, 100, 0);
                                    SendCommandToBGLib(port, cmdEndConnect);
                                }
                                else
                                {
                                    // Reaching an empty queue here means the last pending entry
                                    // was the device that failed.
                                    AllDeviceConnectedCallback();
                                }
                            }                       
                    }
                }
            }
            catch (Exception exception)
            {
                HandleException.FoundException(exception,
                    MethodBase.GetCurrentMethod().DeclaringType?.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        #endregion

        #region RequestDeviceInformation
        /// <summary>
        ///     Function to reqeust additional information about a sensor.
        /// </summary>
        /// <param name="tempDevice"></param>
        private void RequestDeviceInformation(BLEDevice tempDevice)
        {
            try
            {
                // isInfoChecked makes the whole routine run once per device. A second call for the
                // same device does nothing, including no change to the connection queue.
                if (!tempDevice.isInfoChecked)
                {
                    // Services are walked in their stored order. Each service is compared against
                    // every known service UUID, and only the listed characteristics of a matching
                    // service are read.
                    for (int i = 0; i < tempDevice.services.Count; i++)
                    {
                        var tempService = tempDevice.services[i];
                        // UUIDs are byte arrays, so SequenceEqual compares their contents rather
                        // than their references.
                        if (tempService.UUID.SequenceEqual(DeviceInfoServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];

                                if (tempChar.UUID.SequenceEqual(ModelNumberCharUUID) ||
                                    tempChar.UUID.SequenceEqual(FirmwareNumberCharUUID) ||
                                    tempChar.UUID.SequenceEqual(SerialNumberCharUUID))
                                {
                                    // Each read follows the same pattern: clear
                                    // isLastReadFinished, send a read-by-handle for this
                                    // connection, then spin until the flag is true again. Nothing
                                    // in this method sets the flag, so each loop ends only when
                                    // another path sets it. Reads therefore go out strictly one at
                                    // a time.
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    // The loop blocks the calling thread until the flag changes.
                                    // It has no timeout.
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }

                            }
                        }

                        // This service's data rate, mode, W2 command and W3 resolution
                        // characteristics are read with the same one-at-a-time wait.
                        if (tempService.UUID.SequenceEqual(BMDDataServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(BMDDataRateUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDModeUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDW2CommandUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDW3ResoulutionUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }
                            }
                        }

                        // For this pressure service, only the data rate and calibration
                        // characteristics are read.
                        if (tempService.UUID.SequenceEqual(BMDPressureDataServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(BMDPressureDataRateUUID) ||
                                tempChar.UUID.SequenceEqual(BMDPressureCalibrationUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }
                            }
                        }

                        // For the pressure data log service, status, data length, config, start
                        // time, end time and passcode are read, each waiting for the previous read
                        // to finish.
                        if (tempService.UUID.SequenceEqual(BMDPressureDataLogServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(BMDPressureDataLogStatusCharUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDPressureDataLogDataLengthCharUUID) ||
                                                    tempChar.UUID.SequenceEqual(BMDPressureDataLogConfigCharUUID) ||
                                                    tempChar.UUID.SequenceEqual(BMDPressureDataLogStartTimeCharUUID) ||
                                                    tempChar.UUID.SequenceEqual(BMDPressureDataLogEndTimeCharUUID) ||
                                                    tempChar.UUID.SequenceEqual(BMDPressureDataLogPasscodeCharUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }
                            }
                        }
                        // The general data log service is read with the same six characteristic
                        // kinds as the pressure log, using its own UUIDs.
                        if (tempService.UUID.SequenceEqual(BMDDataLogServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(BMDDataLogStatusCharUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDDataLogDataLengthCharUUID) ||
                                                    tempChar.UUID.SequenceEqual(BMDDataLogConfigCharUUID) ||
                                                    tempChar.UUID.SequenceEqual(BMDDataLogStartTimeCharUUID) ||
                                                    tempChar.UUID.SequenceEqual(BMDDataLogEndTimeCharUUID) ||
                                                    tempChar.UUID.SequenceEqual(BMDDataLogPasscodeCharUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }
                            }
                        }
                        // For this service, resolution, encoder type and data rate are read.
                        if (tempService.UUID.SequenceEqual(BMDW5DataServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(BMDW5ResolutionUUID) ||

                                    tempChar.UUID.SequenceEqual(BMDW5EncoderTypeUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDW5DataRateUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }
                            }
                        }

                        // For this service, data rate and calibration are read.
                        if (tempService.UUID.SequenceEqual(BluePotDataServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(BluePotDataRateUUID) ||
                                    tempChar.UUID.SequenceEqual(BluePotCalibrationUUID) )
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }

                            }
                        }

                        // For this service, data rate, calibration and the cos angle
                        // characteristic are read.
                        if (tempService.UUID.SequenceEqual(BMDBLEndicatorDataServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(BMDBLEndicatorDataRateUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDBLEndicatorCalibrationUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDBLEndicatorCosAngleUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }
                            }
                        }

                        // For this service, calibration, data length, data rate and the frequency
                        // fix characteristic are read.
                        if (tempService.UUID.SequenceEqual(VibeSenseServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(VibeSenseCalibrationCharUUID) ||
                                    tempChar.UUID.SequenceEqual(VibeSenseDataLengthCharUUID) ||
                                    tempChar.UUID.SequenceEqual(VibeSenseDataRateCharUUID) ||
                                    tempChar.UUID.SequenceEqual(VibeSenseFrequencyFixCharUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }
                            }
                        }

                        // For this service, sensitivity, capacity and data rate are read.
                        if (tempService.UUID.SequenceEqual(BMDW9DataServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(BMDW9SensitivityUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDW9CapacityUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDW9DataRateUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }
                            }
                        }

                        // For this service, calibration, capacity, data rate, unit and sensor type
                        // are read.
                        if (tempService.UUID.SequenceEqual(BMDW10DataServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(BMDW10CalibrationUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDW10CapacityUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDW10DataRateUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDW10UnitUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDW10SensorTypeUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }
                            }
                        }

                        // For this service, calibration, data rate and thermo type are read.
                        if (tempService.UUID.SequenceEqual(BMDW12DataServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(BMDW12CalibrationUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDW12DataRateUUID) ||
                                    tempChar.UUID.SequenceEqual(BMDW12ThermoTypeUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }
                            }
                        }

                        // Only the data rate characteristic is read from this service.
                        if (tempService.UUID.SequenceEqual(TESSDataServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(TESSDataRateUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }
                            }
                        }

                        // Data rate and keep-alive are tested in two separate ifs. A
                        // characteristic matches at most one of them, so the effect is one waited
                        // read for each.
                        if (tempService.UUID.SequenceEqual(LanmenexConfigServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(LanmenexDataRateUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }
                                if (tempChar.UUID.SequenceEqual(LanmenexKeepAliveUUID))
                                {
                                    this.isLastReadFinished = false;
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                    while (!(this.isLastReadFinished))
                                    {
                                    }
                                }

                            }
                        }

                        // This read is sent without clearing isLastReadFinished and without
                        // waiting, so the method can move on before the response arrives.
                        if (tempService.UUID.SequenceEqual(SoundMeterServiceUUID))
                        {
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                var tempChar = tempService.characteristics[j];
                                if (tempChar.UUID.SequenceEqual(SoundMeterControlCharUUID))
                                {
                                    var cmd = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempChar.handle);
                                    SendCommandToBGLib(port, cmd);
                                }
                            }
                        }


                    }
                    // The device is marked checked before the queue moves on, so a repeat call
                    // cannot remove a second queue entry for it.
                    tempDevice.isInfoChecked = true;
                    // The head of the connection queue is removed without checking that it is this
                    // device.
                    deviceConnectionList.RemoveAt(0);
                    // Connecting the next queued device only after every read above has been sent
                    // keeps the adapter working on one device at a time.
                    if (deviceConnectionList.Any())
                    {
                        var cmdConnectDirect = bglib.BLECommandGAPConnectDirect(StrToByteArray(deviceConnectionList.First().deviceAddress),
                            deviceConnectionList.First().addressType, 16, 64, 100, 0);
                        SendCommandToBGLib(port, cmdConnectDirect);
                    }
                    else
                    {
                        // This fires once the queue has been drained by this path.
                        AllDeviceConnectedCallback();
                    }
                }
            }
            catch (Exception e)
            {
                HandleException.FoundException(e,
                    MethodBase.GetCurrentMethod().DeclaringType?.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        #endregion

        #region BLE Management API
        /// <summary>
        /// Sends a system reset command to the adapter through the same port as all other commands.
        /// The argument 0 is passed as is.
        /// </summary>
        public void BLEReset()
        {
            try
            {
                var cmdReset = bglib.BLECommandSystemReset(0);
                SendCommandToBGLib(port, cmdReset);
            }
            catch (Exception e)
            {
                HandleException.FoundException(e,
                    MethodBase.GetCurrentMethod().DeclaringType?.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        public void BLEScan()
        {
            try
            {
                // The four scan-result lists are replaced with new empty ones. Their positions
                // line up with each other and are the indices that BLEConnectToIndices later uses.
                // Any earlier results are discarded.
                addressList = new List<string>();
                deviceNameList = new ObservableCollection<ScanedDevice>();
                addressTypeList = new List<byte>();
                loadCellList = new List<bool>();
                
                // Scan parameters are sent first and discovery second, so discovery runs with
                // these settings. The same local variable is reused for the second command.
                var cmdSetScanParameters = bglib.BLECommandGAPSetScanParameters(200, 200, 1);
                SendCommandToBGLib(port, cmdSetScanParameters);
                // The discover command is sent with mode argument 1.
                cmdSetScanParameters = bglib.BLECommandGAPDiscover(1);
                SendCommandToBGLib(port, cmdSetScanParameters);
            }
            catch (Exception e)
            {
                HandleException.FoundException(e,
                    MethodBase.GetCurrentMethod().DeclaringType?.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        public void BLEScanStop()
        {
            try
            {
                
                // Ending the current GAP procedure stops discovery. The same command is used in
                // CheckReconnection to cancel a pending connect.
                var cmdEndConnect = bglib.BLECommandGAPEndProcedure();
                SendCommandToBGLib(port, cmdEndConnect);
            }
            catch (Exception e)
            {
                HandleException.FoundException(e,
                    MethodBase.GetCurrentMethod().DeclaringType?.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// indices are positions in the current scan-result lists. Only the first numCount entries
        /// are used, so numCount must not exceed indices.Length or the number of scan results.
        /// </summary>
        public void BLEConnectToIndices(int[] indices, int numCount)
        {
            try
            {
                // These two lists are reset to new empty lists each time.
                addressToConnect = new List<string>();
                nameToConnect = new List<string>();
                
                // A new queue replaces any previous one, so entries from an earlier request that
                // were not yet connected are dropped.
                deviceConnectionList = new List<BLEDevice>();
                
                // Queue order follows the order of indices. For example, indices {4, 1} with
                // numCount 2 queue scan result 4 first and then 1, and only result 4 is connected
                // now.
                for (var i = 0; i < numCount; i++)
                {
                    var tempIndex = indices[i];
                    // Each entry takes its name, address and address type from the same position
                    // in the three parallel scan lists.
                    deviceConnectionList.Add(new BLEDevice
                    {
                        deviceName = deviceNameList[tempIndex].Name,
                        deviceAddress = addressList[tempIndex],
                        addressType = addressTypeList[tempIndex]
                    });
                }
                
                // With numCount 0 the queue is empty, nothing is sent and no completion callback
                // fires.
                if (deviceConnectionList.Any())
                {
                    // Only the head is connected here. The rest of the queue is driven from
                    // RequestDeviceInformation and CheckReconnection.
                    var cmdConnectDirect = bglib.BLECommandGAPConnectDirect(StrToByteArray(deviceConnectionList.First().deviceAddress),
                        deviceConnectionList.First().addressType, 16, 64, 100, 0);
                    SendCommandToBGLib(port, cmdConnectDirect);
                }

            }
            catch (Exception e)
            {
                HandleException.FoundException(e,
                    MethodBase.GetCurrentMethod().DeclaringType?.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        public void BLEDisconnect(int deviceIndex)
        {
            try
            {
                // Only the upper bound is checked. An index past the end does nothing, while a
                // negative index reaches the indexer and any exception goes to the handler.
                if (deviceIndex < bleDevices.Count)
                {
                    var tempDevice = bleDevices[deviceIndex];
                    // Clearing isSignalLost first makes the resulting disconnect event remove the
                    // device instead of starting a reconnect.
                    tempDevice.isSignalLost = false;
                    // The device is not removed here. Removal and the disconnect callback happen
                    // later, when DisconnectedStatusEvent handles the adapter's event.
                    var cmdDisconnect = bglib.BLECommandConnectionDisconnect(tempDevice.connectionIndex);
                    SendCommandToBGLib(port, cmdDisconnect);
                }
            }
            catch (Exception e)
            {
                HandleException.FoundException(e,
                    MethodBase.GetCurrentMethod().DeclaringType?.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        public void BLEUpdateRSSI(int deviceIndex)
        {
            try
            {
                // Same bounds rule as BLEDisconnect: only indices below the count are acted on.
                if (deviceIndex < bleDevices.Count)
                {
                    var tempDevice = bleDevices[deviceIndex];
                    // Only the request is sent here. The value arrives later through
                    // UpdatedRSSIEvent, which matches it back to the device by connection handle.
                    var cmdConnectionGetRSSI = bglib.BLECommandConnectionGetRssi(tempDevice.connectionIndex);
                    SendCommandToBGLib(port, cmdConnectionGetRSSI);
                }
            }
            catch (Exception e)
            {
                HandleException.FoundException(e,
                    MethodBase.GetCurrentMethod().DeclaringType?.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
        #endregion
    }
}
