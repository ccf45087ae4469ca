/*
 * Sends commands to connected BLE devices through a Bluegiga BGLib dongle on a serial port, and
 * holds the byte and hex-string helpers used when parsing advertisements. Each command finds its
 * target by walking the device's services and characteristics for a matching UUID, builds a BGLib
 * packet and hands it to SendCommandToBGLib, which only queues it. Replies arrive later as BGLib
 * events. Incoming serial bytes go from DataReceivedHandler into bglib.Parse, which raises the
 * events wired in SetupBGLibCallbacks, so SetupComPort and SetupBGLibCallbacks must each run once
 * before traffic is expected.
 */
using Bluegiga.BLE.Events.Connection;
using Bluegiga.BLE.Events.GAP;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Text;
using Ixviro.Common;
using System.Linq;
using Ixviro.SoftwareLog;

namespace Windows_BLE
{
    public partial class BLEManager : BindableBase
    {
        // event delegates and event callbacks (to notify whoever uses this class)

        public delegate void AllDeviceConnectedHandler();
        public event AllDeviceConnectedHandler AllDeviceConnectedCallback;

        public delegate void DeviceConnectedHandler(int tag, int deviceIndex);
        /// <summary>
        /// Raised with bleDevices.Count - 1, the index of the device just appended, both from the
        /// advertising path and from a new connection in ConnectionStatusEvent. It is invoked
        /// without a null check, so a handler must be attached before any device can be added.
        /// </summary>
        public event DeviceConnectedHandler DeviceConnectionCallback;

        public delegate void UpdateValueHandler(int tag, int deviceIndex, BLEDevice device);
        /// <summary>
        /// In advertising mode this is raised with a null device after each new reading, so a
        /// handler cannot rely on the third argument being set.
        /// </summary>
        public event UpdateValueHandler UpdateValueCallback;

        public delegate void DeviceDisconnectedHandler(int tag, int deviceIndex);
        public event DeviceDisconnectedHandler DeviceDisconnectCallback;

        public delegate void RSSIUpdatedHandler(int tag, int deviceIndex);
        public event RSSIUpdatedHandler RSSIUpdatedCallback;

        public delegate void BatteryUpdatedHandler(int tag, int deviceIndex);
        /// <summary>
        /// BLEUpdateBattery raises this at once for deviceType 0, because no read is needed; other
        /// device types get a queued battery read instead.
        /// </summary>
        public event BatteryUpdatedHandler BatteryUpdatedCallback;

        public delegate void ConnectionLimitUpdatedHandler(int tag);
        /// <summary>
        /// Takes no device index because the limit is a system query to the dongle;
        /// BLEGetConnectionLimit requests it.
        /// </summary>
        public event ConnectionLimitUpdatedHandler ConnectionLimitUpdatedCallback;

        public delegate void BPDataLogRawDataUpdatedHandler(int tag, int deviceIndex);
        public event BPDataLogRawDataUpdatedHandler BPDataLogRawDataUpdatedCallback;

        public delegate void BPDataLogStatusUpdatedHandler(int tag, int deviceIndex);
        public event BPDataLogStatusUpdatedHandler BPDataLogStatusUpdatedCallback;

        public delegate void BPDataLogInfoUpdatedHandler(int tag, int deviceIndex);
        public event BPDataLogInfoUpdatedHandler BPDataLogInfoUpdatedCallback;

        public delegate void CalculateFFTHandler(int tag, int deviceIndex);
        public event CalculateFFTHandler CalculateFFTCallback;

        /// <summary>
        /// Either reports the battery at once or queues reads. For deviceType 0 it raises
        /// BatteryUpdatedCallback without contacting the device. Otherwise it scans every service
        /// and queues a read-by-handle for each battery characteristic found under
        /// BatteryServiceUUID, TESSBatteryServiceUUID or CrosbyDataServiceUUID. The read results
        /// come back later as attribute-value events, not from this method.
        /// </summary>
        public void BLEUpdateBattery(int deviceIndex)
        {
            //queries the selected BLE device to get battery voltage
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];

                    if (tempDevice.deviceType == 0) //this is a direct feed device, so just use the latest transmitter battery voltage (as received in the advertisement packet)
                    {
                        BatteryUpdatedCallback(tag, deviceIndex);
                    }
                    else
                    {
                        // The three service checks are separate ifs, not else-ifs, and each
                        // matching characteristic queues its own read, so a device exposing more
                        // than one of these services gets several reads.
                        for (int i = 0; i < tempDevice.services.Count; i++)
                        {
                            BLEService tempService = tempDevice.services[i];

                            if (tempService.UUID.SequenceEqual(BatteryServiceUUID))
                            {
                                for (int j = 0; j < tempService.characteristics.Count; j++)
                                {
                                    BLECharacteristic tempCharacteristic = tempService.characteristics[j];

                                    if (tempCharacteristic.UUID.SequenceEqual(BatteryCharUUID))
                                    {
                                        byte[] queryData = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempCharacteristic.handle);
                                        SendCommandToBGLib(port, queryData);
                                    }
                                }
                            }
                            if (tempService.UUID.SequenceEqual(TESSBatteryServiceUUID))
                            {
                                for (int j = 0; j < tempService.characteristics.Count; j++)
                                {
                                    BLECharacteristic tempCharacteristic = tempService.characteristics[j];

                                    if (tempCharacteristic.UUID.SequenceEqual(TESSBatteryCharUUID))
                                    {
                                        byte[] queryData = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempCharacteristic.handle);
                                        SendCommandToBGLib(port, queryData);
                                    }
                                }
                            }
                            if (tempService.UUID.SequenceEqual(CrosbyDataServiceUUID))
                            {
                                for (int j = 0; j < tempService.characteristics.Count; j++)
                                {
                                    BLECharacteristic tempCharacteristic = tempService.characteristics[j];

                                    if (tempCharacteristic.UUID.SequenceEqual(CrosbyBatteryCharUUID))
                                    {
                                        byte[] queryData = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempCharacteristic.handle);
                                        SendCommandToBGLib(port, queryData);
                                    }
                                }
                            }
                        }
                    }                    
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Toggles a tare offset. Zeroing stores the current readingOriginal in readingRef, and
        /// GAPScanResponseEvent subtracts readingRef from each new raw value. Example: a raw 12.5
        /// with readingRef 0 gives readingOriginal 12.5; zeroing sets readingRef to 12.5, so a
        /// later raw 13.0 yields 0.5. A second call sets readingRef back to 0, and raw values show
        /// unchanged again.
        /// </summary>
        public void ZeroDevice(int deviceIndex)
        {
            //zeroes out a BLE device's readings (very useful when using the TESS force sensors), so that one can take a real weight measurement
            try
            {
                if (deviceIndex >= 0 && deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];

                    // isZeroed records which half of the toggle ran last. It flips only after the
                    // offset is changed, so this branch sees the state from before the call.
                    if (tempDevice.isZeroed)
                    {
                        tempDevice.readingRef = 0;
                    }
                    else
                    {
                        tempDevice.readingRef = tempDevice.readingOriginal;
                    }

                    tempDevice.isZeroed = !tempDevice.isZeroed;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }


        /// <summary>
        /// Same toggle as ZeroDevice, applied to the second channel's fields readingRef1,
        /// readingOriginal1 and isZeroed1, so the two channels are tared independently.
        /// </summary>
        public void ZeroDevice1(int deviceIndex)
        {
            //zeroes out a BLE device's readings (very useful when using the TESS force sensors), so that one can take a real weight measurement
            try
            {
                if (deviceIndex >= 0 && deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];

                    if (tempDevice.isZeroed1)
                    {
                        tempDevice.readingRef1 = 0;
                    }
                    else
                    {
                        tempDevice.readingRef1 = tempDevice.readingOriginal1;
                    }

                    tempDevice.isZeroed1 = !tempDevice.isZeroed1;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Queues a write of data to every characteristic whose UUID matches, across all services
        /// of the device. If nothing matches, nothing is queued and no error is reported. Matching
        /// needs the device's services to be discovered already, because an empty services list
        /// finds nothing. All data-log and VibeSense commands here go through this method.
        /// </summary>
        public void BLEWriteToDevice(int deviceIndex, byte[] UUID, byte[] data)
        {
            //searches a BLE device for a characteristic matching the UUID, and writes the supplied data to the characteristic
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];

                    for (int i = 0; i < tempDevice.services.Count; i++)
                    {
                        BLEService tempService = tempDevice.services[i];

                        for (int j = 0; j < tempService.characteristics.Count; j++)
                        {
                            BLECharacteristic tempCharacteristic = tempService.characteristics[j];

                            // The search does not stop at the first hit, so a UUID present in two
                            // services receives two writes, queued in service order.
                            if (tempCharacteristic.UUID.SequenceEqual(UUID))
                            {
                                byte[] q = bglib.BLECommandATTClientAttributeWrite(tempDevice.connectionIndex, tempCharacteristic.handle, data);
                                SendCommandToBGLib(port, q);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Queues a read of each characteristic matching UUID. The value arrives later through the
        /// attribute-value event registered in SetupBGLibCallbacks, so the result reaches the
        /// caller along that event path, not as a return value.
        /// </summary>
        public void BLEReadCharacteristic(int deviceIndex, byte[] UUID)
        {
            //searches a BLE device for a characteristic matching the UUID, and queries for a value
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];

                    for (int i = 0; i < tempDevice.services.Count; i++)
                    {
                        BLEService tempService = tempDevice.services[i];

                        for (int j = 0; j < tempService.characteristics.Count; j++)
                        {
                            BLECharacteristic tempCharacteristic = tempService.characteristics[j];

                            if (tempCharacteristic.UUID.SequenceEqual(UUID))
                            {
                                byte[] queryData = bglib.BLECommandATTClientReadByHandle(tempDevice.connectionIndex, tempCharacteristic.handle);
                                SendCommandToBGLib(port, queryData);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Flips isLaserOn and, only when it turns on, schedules the measure command for every
        /// Bosch or Leica laser characteristic found; turning the laser off sends nothing. The
        /// command is sent from a one-shot timer after 1500 ms rather than queued now.
        /// ConnectionStatusEvent repeats the same command with a 500 ms delay after a reconnection
        /// while isLaserOn is still true.
        /// </summary>
        public void SwitchLaser(int deviceIndex)
        {
            //switches the BLE device's laser distance meter (to work with a Bosch or Leica laser module)
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];
                    tempDevice.isLaserOn = !tempDevice.isLaserOn; //toggle the laser on/off (using the class variable)

                    if (tempDevice.isLaserOn) //time to perform a laser measurement (shared command amongst both)
                    {
                        for (int i = 0; i < tempDevice.services.Count; i++)
                        {
                            BLEService tempService = tempDevice.services[i];

                            if (tempService.UUID.SequenceEqual(BoschGLMDataServiceUUID) || tempService.UUID.SequenceEqual(BoschGLMDataServiceUUID2)) //write to the Bosch branded laser module
                            {
                                for (int j = 0; j < tempService.characteristics.Count; j++)
                                {
                                    BLECharacteristic tempCharacteristic = tempService.characteristics[j];

                                    if (tempCharacteristic.UUID.SequenceEqual(BoschGLMDataCharUUID) || tempCharacteristic.UUID.SequenceEqual(BoschGLMDataCharUUID2))
                                    {
                                        // The timer variable is declared before it is assigned so
                                        // that the callback can capture it and dispose its own
                                        // timer. A period of Infinite makes it fire only once.
                                        System.Threading.Timer timer = null;

                                        timer = new System.Threading.Timer(obj =>
                                        {
                                            byte[] q = { 0xC0, 0x41, 0x00, 0x96 }; //perform the measurement, and store the result (using the deprecated function for offline recording)
                                            byte[] d = bglib.BLECommandATTClientAttributeWrite(tempDevice.connectionIndex, tempCharacteristic.handle, q);
                                            // The write still passes through the command queue, so
                                            // it goes out on the first queue tick after the 1500
                                            // ms delay, not exactly at it.
                                            SendCommandToBGLib(port, d);
                                            timer.Dispose();

                                        }, null, 1500, System.Threading.Timeout.Infinite); //need to wait a bit for the first command to complete         
                                    }
                                }
                            }

                            // Leica modules take a one-byte command on their control
                            // characteristic instead of the Bosch frame, with the same 1500 ms
                            // delay.
                            if (tempService.UUID.SequenceEqual(LeicaLaserDataServiceUUID)) //write to the Leica branded laser module
                            {
                                for (int j = 0; j < tempService.characteristics.Count; j++)
                                {
                                    BLECharacteristic tempCharacteristic = tempService.characteristics[j];

                                    if (tempCharacteristic.UUID.SequenceEqual(LeicaLaserControlCharUUID))
                                    {
                                        System.Threading.Timer timer = null;

                                        timer = new System.Threading.Timer(obj =>
                                        {
                                            byte[] q = { 0x67 };
                                            byte[] d = bglib.BLECommandATTClientAttributeWrite(tempDevice.connectionIndex, tempCharacteristic.handle, q);
                                            SendCommandToBGLib(port, d);
                                            timer.Dispose();

                                        }, null, 1500, System.Threading.Timeout.Infinite);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Sends a system-level query to the dongle rather than to a device, so no device index is
        /// needed. The answer is delivered to UpdatedConnectionLimitEvent, which
        /// SetupBGLibCallbacks registers.
        /// </summary>
        public void BLEGetConnectionLimit()
        {
            //query the BLE stick to determine how many devices can simultaneously connect
            try
            {
                byte[] queryData = bglib.BLECommandSystemGetConnections();
                SendCommandToBGLib(port, queryData);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Walks the advertisement as a chain of length-prefixed structures: byte index holds a
        /// length L, byte index+1 holds the type, the next L-1 bytes hold the payload, and then
        /// index moves on by L+1. Example: data {3, 9, 0x41, 0x42, 2, 255, 0x07} gives a two-byte
        /// name payload, then the manufacturer payload {0x07}, and ends at index 7. Types other
        /// than 9, 6 and 255 are skipped, and a later structure of the same type overwrites an
        /// earlier one. On any exception it logs and returns null.
        /// </summary>
        GAPScanResponse ParseScanResponse(byte[] data)
        {
            //parses the response from a GAP scan (initial advertisement), for device name and service UUIDs
            try
            {
                GAPScanResponse gsr = new GAPScanResponse();
                int index = 0;

                while (index < data.Length)
                {
                    int tempLength = data[index];
                    // A zero length byte is treated as padding: no type is read, and index
                    // advances by one.
                    if (tempLength > 0)
                    {
                        byte tempTag = data[index + 1];

                        if (tempTag == 9) //BLE long name
                        {
                            //get the device name
                            String name = ConvertHex(PartialByteArrayToHexString(data, index + 2, index + tempLength));
                            gsr.deviceName = name;
                        }


                        if (tempTag == 6) //service UUID, we don't want the standard ones
                        {
                            //get the service UUID
                            gsr.UUID = new byte[(tempLength - 1)];
                            Array.Copy(data, index + 2, gsr.UUID, 0, (tempLength - 1));
                        }

                        if (tempTag == 255) //manufacturer data
                        {
                            // The manufacturer payload is copied raw. GAPScanResponseEvent later
                            // reads a float from its bytes 2 to 5 and reads further fields at
                            // fixed offsets.
                            gsr.manufacturerData = new byte[(tempLength - 1)];
                            Array.Copy(data, index + 2, gsr.manufacturerData, 0, (tempLength - 1));
                        }
                    }
                    index += (tempLength + 1);
                }

                return gsr;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
                return null;
            }
        }

        /// <summary>
        /// Writes the log end time only once per stopped, non-empty log. The guard needs status 0,
        /// at least one sample and bpLogEndTime still 0. The method then stores the value it wrote
        /// in bpLogEndTime, so later calls do nothing until BPLogResetEndTime sets it back to 0.
        /// Times are Unix seconds held as a double.
        /// </summary>
        void BPLogUpdateEndTime(BLEDevice tempDevice)
        {
            //updates the device using the class variable for the host's current time in seconds (for looping logging mode such as the BP2 and BPhalo)
            try
            {
                if (tempDevice.bpLogStatus == 0 && tempDevice.bpLogDataLength > 0 && tempDevice.bpLogEndTime == 0) //device is not logging, but not empty, and did not manually restart end time
                {
                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    //calculate the current unix time
                    double temp = (DateTime.UtcNow - epoch).TotalSeconds;

                    // When record mode 0 has filled the buffer to its limit, the end time comes
                    // from the log rather than the clock: start time plus length times interval.
                    // Example: bpLogStartTime 1000000, bpLogDataLength 500 and BPLogInterval 2.0
                    // give 1001000.
                    if (tempDevice.bpLogRecordMode == 0 && tempDevice.bpLogDataLength == tempDevice.bpLogDataLengthLimit) //overwrite enabled, but overflowed so it is offset
                    {
                        double sampleInterval = tempDevice.BPLogInterval;
                        temp = tempDevice.bpLogStartTime + (tempDevice.bpLogDataLength * sampleInterval);
                    }

                    //convert the current unix time to bytes (as nRF uses little-endian)
                    byte[] time = BitConverter.GetBytes(temp);

                    // Model names containing BP2- or BPLR select the pressure data-log
                    // characteristics; every other model uses the BMDDataLog set. The same test
                    // recurs in each data-log method below.
                    if (tempDevice.deviceModel.Contains("BP2-") || tempDevice.deviceModel.Contains("BPLR")) //use pressure if it is BP2/BP2w
                    {
                        // BLEWriteToDevice takes an index, so the device's position is recovered
                        // with IndexOf.
                        BLEWriteToDevice(bleDevices.IndexOf(tempDevice), BMDPressureDataLogEndTimeCharUUID, time);
                    }
                    else
                    {
                        BLEWriteToDevice(bleDevices.IndexOf(tempDevice), BMDDataLogEndTimeCharUUID, time);
                    }

                    tempDevice.bpLogEndTime = temp;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Writes the host's current Unix time, as an 8-byte double, to the start-time
        /// characteristic. The same value is kept in bpLogStartTime, which BPLogUpdateEndTime uses
        /// to derive the end time of an overflowed log. The local copy is updated even though the
        /// write is only queued.
        /// </summary>
        public void BPLogSetStartTime(int deviceIndex)
        {
            //updates the device using the class variable for the host's current time in seconds (for resetting start time in all modes)
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];
                    DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    //calculate the current unix time
                    double temp = (DateTime.UtcNow - epoch).TotalSeconds;
                    //convert the current unix time to bytes (as nRF uses little-endian)
                    byte[] time = BitConverter.GetBytes(temp);

                    if (tempDevice.deviceModel.Contains("BP2-") || tempDevice.deviceModel.Contains("BPLR")) //BP2/BP2w
                    {
                        BLEWriteToDevice(deviceIndex, BMDPressureDataLogStartTimeCharUUID, time);
                    }
                    else
                    {
                        BLEWriteToDevice(deviceIndex, BMDDataLogStartTimeCharUUID, time);
                    }

                    tempDevice.bpLogStartTime = temp;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Only queues a read of the stored sample count; this method does not change
        /// bpLogDataLength itself.
        /// </summary>
        public void BPLogUpdateDataLength(int deviceIndex)
        {
            //queries the selected BP logging device to get the current amount of logged data
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];

                    if (tempDevice.deviceModel.Contains("BP2-") || tempDevice.deviceModel.Contains("BPLR"))
                    {
                        BLEReadCharacteristic(deviceIndex, BMDPressureDataLogDataLengthCharUUID);
                    }
                    else
                    {
                        BLEReadCharacteristic(deviceIndex, BMDDataLogDataLengthCharUUID);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Queues a status read. As with the data length, the status is not returned or stored
        /// here.
        /// </summary>
        public void BPLogUpdateLogStatus(int deviceIndex)
        {
            //queries the selected BP logging device to get the current status (i.e idle, logging, full, interrupted, corrupt)
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];

                    if (tempDevice.deviceModel.Contains("BP2-") || tempDevice.deviceModel.Contains("BPLR"))
                    {
                        BLEReadCharacteristic(deviceIndex, BMDPressureDataLogStatusCharUUID);
                    }
                    else
                    {
                        BLEReadCharacteristic(deviceIndex, BMDDataLogStatusCharUUID);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// The control characteristic takes one command byte: across these methods clear is 0x04,
        /// start is 0x01, stop is 0x02 and request is 0x03. Each of them replaces bpLogRawData with
        /// a fresh list before queuing its command, so samples buffered so far are dropped.
        /// </summary>
        public void BPLogClearData(int deviceIndex)
        {
            //sends the command to clear any logged data on the device
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];
                    // A new list is assigned rather than Clear being called, so any code still
                    // holding the old list keeps its contents.
                    tempDevice.bpLogRawData = new List<int>(); //clear any existing buffered data

                    byte[] clearData = { 0x04 };

                    if (tempDevice.deviceModel.Contains("BP2-") || tempDevice.deviceModel.Contains("BPLR")) //clear pressure data
                    {
                        BLEWriteToDevice(deviceIndex, BMDPressureDataLogControlCharUUID, clearData);
                    }
                    else //clear legacy data
                    {
                        BLEWriteToDevice(deviceIndex, BMDDataLogControlCharUUID, clearData);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Starts logging with whatever configuration the device already holds. The queue sends
        /// commands in the order they were added, so calling BPLogUpdateConfig first makes its
        /// change go out before the start.
        /// </summary>
        public void BPLogStartLogging(int deviceIndex)
        {
            //sends the command to start logging on the device, based on the latest configuration
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];
                    tempDevice.bpLogRawData = new List<int>(); //clear any existing buffered data

                    byte[] startData = { 0x01 };

                    if (tempDevice.deviceModel.Contains("BP2-") || tempDevice.deviceModel.Contains("BPLR")) //start logging pressure data
                    {
                        BLEWriteToDevice(deviceIndex, BMDPressureDataLogControlCharUUID, startData);
                    }
                    else //start logging legacy data
                    {
                        BLEWriteToDevice(deviceIndex, BMDDataLogControlCharUUID, startData);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        public void BPLogStopLogging(int deviceIndex)
        {
            //sends the command to stop logging on the device
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];
                    tempDevice.bpLogRawData = new List<int>(); //clear any existing buffered data

                    byte[] stopData = { 0x02 };

                    if (tempDevice.deviceModel.Contains("BP2-") || tempDevice.deviceModel.Contains("BPLR")) //stop logging pressure data
                    {
                        BLEWriteToDevice(deviceIndex, BMDPressureDataLogControlCharUUID, stopData);
                    }
                    else //stop logging legacy data
                    {
                        BLEWriteToDevice(deviceIndex, BMDDataLogControlCharUUID, stopData);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// The buffer is emptied before the request so that the reply starts from an empty list.
        /// </summary>
        public void BPLogRequestData(int deviceIndex)
        {
            //sends the command to retrieve the entire logged data buffer, from time index zero to the end
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];
                    tempDevice.bpLogRawData = new List<int>(); //clear any existing buffered data

                    byte[] requestData = { 0x03 };

                    if (tempDevice.deviceModel.Contains("BP2-") || tempDevice.deviceModel.Contains("BPLR")) //request pressure data
                    {
                        BLEWriteToDevice(deviceIndex, BMDPressureDataLogControlCharUUID, requestData);
                    }
                    else //request legacy data
                    {
                        BLEWriteToDevice(deviceIndex, BMDDataLogControlCharUUID, requestData);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Writes eight zero bytes, the same width as the double used for times, and sets
        /// bpLogEndTime to 0. That reopens the guard in BPLogUpdateEndTime, so the next stopped log
        /// gets a new end time.
        /// </summary>
        public void BPLogResetEndTime(int deviceIndex)
        {
            //clears out and resets the device end time
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];

                    byte[] resetData = new byte[8];

                    if (tempDevice.deviceModel.Contains("BP2-") || tempDevice.deviceModel.Contains("BPLR"))
                    {
                        BLEWriteToDevice(deviceIndex, BMDPressureDataLogEndTimeCharUUID, resetData);
                    }
                    else
                    {
                        BLEWriteToDevice(deviceIndex, BMDDataLogEndTimeCharUUID, resetData);
                    }

                    tempDevice.bpLogEndTime = 0;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Clear empties the existing lists in place, unlike the control commands above that swap
        /// in a new list, so every holder of these references sees them empty. Both the bpLog and
        /// bmdLog buffers are emptied.
        /// </summary>
        public void BPLogResetRawDataList(int deviceIndex)
        {
            //clears the class variable for the buffered raw logged data
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];
                    tempDevice.bpLogRawData.Clear();
                    tempDevice.bmdLogRawData.Clear();
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Builds a three-byte payload: the enable flag followed by the 16-bit passcode. Example:
        /// passcode 1234 (0x04D2) with isEnabled 1 becomes {0x01, 0xD2, 0x04} on a little-endian
        /// host. A read of the same characteristic is queued after the write, so the read goes out
        /// after it.
        /// </summary>
        public void BPLogUpdatePasscode(int deviceIndex, Int16 passcode, byte isEnabled)
        {
            //sets the device's logging passcode and whether or not it is required
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];

                    Int16[] tempPasscode = new Int16[] { passcode };
                    byte[] passcodeBytes = new byte[2];
                    // Buffer.BlockCopy copies the raw memory of the Int16, which is why the byte
                    // order follows the host.
                    Buffer.BlockCopy(tempPasscode, 0, passcodeBytes, 0, 2);
                    byte[] passcodeData = { isEnabled, passcodeBytes[0], passcodeBytes[1] };

                    if (tempDevice.deviceModel.Contains("BP2-") || tempDevice.deviceModel.Contains("BPLR"))
                    {
                        BLEWriteToDevice(deviceIndex, BMDPressureDataLogPasscodeCharUUID, passcodeData);
                        BLEReadCharacteristic(deviceIndex, BMDPressureDataLogPasscodeCharUUID);
                    }
                    else
                    {
                        BLEWriteToDevice(deviceIndex, BMDDataLogPasscodeCharUUID, passcodeData);
                        BLEReadCharacteristic(deviceIndex, BMDDataLogPasscodeCharUUID);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Pressure models take three bytes: rate, record type and record mode. Legacy models take
        /// two bytes, rate and record mode, so newRecordType is never sent to them. Each write is
        /// followed by a queued read of the same config characteristic.
        /// </summary>
        public void BPLogUpdateConfig(int deviceIndex, byte newDataRate, byte newRecordType, byte newRecordMode)
        {
            //sets the device's logging data rate, data recording style, and logging time for overflow
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];

                    if (tempDevice.deviceModel.Contains("BP2-") || tempDevice.deviceModel.Contains("BPLR"))
                    {
                        byte[] configData = { newDataRate, newRecordType, newRecordMode };
                        BLEWriteToDevice(deviceIndex, BMDPressureDataLogConfigCharUUID, configData);
                        BLEReadCharacteristic(deviceIndex, BMDPressureDataLogConfigCharUUID);
                    }
                    else
                    {
                        byte[] configData = { newDataRate, newRecordMode };
                        BLEWriteToDevice(deviceIndex, BMDDataLogConfigCharUUID, configData);
                        BLEReadCharacteristic(deviceIndex, BMDDataLogConfigCharUUID);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Writes a single 0x01 to the VibeSense control characteristic. Its only index check is
        /// inside BLEWriteToDevice, which returns quietly when the index is past the end of the
        /// list.
        /// </summary>
        public void VibeSenseRequestData(int deviceIndex)
        {
            //sends the command to retrieve the latest measured vibration packet
            try
            {
                byte[] requestData = { 0x01 };
                BLEWriteToDevice(deviceIndex, VibeSenseControlCharUUID, requestData);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Clears the device's FFT sample buffer in place.
        /// </summary>
        public void VibeSenseResetRawDataList(int deviceIndex)
        {
            //clears the data in the FFT buffer
            try
            {
                if (deviceIndex < bleDevices.Count)
                {
                    BLEDevice tempDevice = bleDevices[deviceIndex];
                    tempDevice.fft.rawData.Clear();
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Accepts only the ASCII digits '0' to '9', so other Unicode digits fail. An empty string
        /// has no characters to reject and returns true.
        /// </summary>
        private static bool IsDigitsOnly(string str)
        {
            //checks to see if the supplied string only contains digits
            try
            {
                foreach (char c in str)
                {
                    if (c < '0' || c > '9')
                        return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
                return false;
            }
        }

        /// <summary>
        /// Produces two lowercase hex digits per byte, each followed by a space, including after
        /// the last byte: {0x0A, 0xFF} gives "0a ff ". Device addresses are stored and compared as
        /// strings in this format, so changing the format changes every address match.
        /// </summary>
        public string ByteArrayToHexString(byte[] ba) //this converts a complete byte array to a hex string
        {
            try
            {
                // The capacity is only a starting size. With the spaces the result is 3 characters
                // per byte, and the builder grows as needed.
                StringBuilder hex = new StringBuilder(ba.Length * 2);
                foreach (byte b in ba)
                    hex.AppendFormat("{0:x2} ", b);
                return hex.ToString();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
                return "";
            }

        }

        /// <summary>
        /// Reverses ByteArrayToHexString: it strips all spaces and parses each pair of hex digits,
        /// so "0a ff " gives {0x0A, 0xFF}. With an odd number of digits, the last Substring(i, 2)
        /// throws, and the catch logs and returns null; a non-hex pair ends the same way.
        /// </summary>
        public static byte[] StrToByteArray(String str)
        {
            try
            {
                str = str.Replace(" ", "");

                byte[] ba = new byte[str.Length / 2];

                for (int i = 0; i < str.Length; i = i + 2)
                {
                    ba[i / 2] = Convert.ToByte(str.Substring(i, 2), 16);
                }
                return ba;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
                return null;
            }

        }

        /// <summary>
        /// endIndex is inclusive, so start 2 and end 5 give four bytes as "xx xx xx xx ", with the
        /// same trailing space as ByteArrayToHexString. An index beyond the array throws, and the
        /// method returns null.
        /// </summary>
        public string PartialByteArrayToHexString(byte[] ba, int startIndex, int endIndex) //this converts part of a byte array to a hex string (used for getting a string from received data)
        {
            try
            {
                StringBuilder hex = new StringBuilder((endIndex - startIndex + 1) * 2);
                for (int i = startIndex; i <= endIndex; i++)
                {
                    byte b = ba[i];
                    hex.AppendFormat("{0:x2} ", b);
                }
                return hex.ToString();
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
                return null;
            }

        }

        /// <summary>
        /// Expects the spaced output of the hex-string helpers. Each byte's two digits sit together
        /// and bytes are separated by spaces, so removing "00" deletes exactly the zero bytes. The
        /// spaces are then removed, and each remaining pair becomes one character whose code is
        /// that byte's value. Example: "41 00 42 " becomes "4142", then two characters with codes
        /// 0x41 and 0x42.
        /// </summary>
        public static string ConvertHex(String hexString)
        {
            try
            {
                hexString = hexString.Replace("00", ""); //bandaid fix for nullbytes, does not permit 0x00 as a valid character (used for getting a string from received data)
                hexString = hexString.Replace(" ", "");

                // A malformed pair, such as an odd leftover digit or non-hex text, is swallowed by
                // this inner catch and turns the whole result into an empty string. Only failures
                // outside this block reach the logging catch, which returns null.
                try
                {
                    string ascii = string.Empty;

                    for (int i = 0; i < hexString.Length; i += 2)
                    {
                        String hs = string.Empty;

                        hs = hexString.Substring(i, 2);
                        if (hs != "00")
                        {
                            uint decval = System.Convert.ToUInt32(hs, 16);
                            char character = System.Convert.ToChar(decval);
                            ascii += character;
                        }

                    }

                    return ascii;
                }
                catch (Exception)
                {

                }

                return string.Empty;
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
                return null;
            }

        }

        /// <summary>
        /// Attaches DataReceivedHandler to port, so port must be assigned before this runs. Each
        /// call adds one more subscription.
        /// </summary>
        public void SetupComPort()
        {
            //initializes the COM port with a callback function for received data events 
            try
            {
                port.DataReceived += new SerialDataReceivedEventHandler(DataReceivedHandler);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// SerialPort raises DataReceived on a worker thread, not the UI thread, so every BGLib
        /// handler triggered from bglib.Parse runs there too. That is why GAPScanResponseEvent
        /// reaches the UI through the dispatcher. Only the bytes available at this moment are read.
        /// </summary>
        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            //describes how to handle data through the COM port
            try
            {
                SerialPort sp = (SerialPort)sender;

                int numBytes = sp.BytesToRead;
                byte[] buffer = new byte[numBytes];

                sp.Read(buffer, 0, numBytes);

                //puts each read byte (from a more generic handler) into BGLib, which then parses the data and uses a callback function when it has been decoded
                for (int i = 0; i < buffer.Length; i++)
                {
                    bglib.Parse(buffer[i]);
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

        /// <summary>
        /// Subscribes this class's handlers to BGLib scan responses, connection status, group and
        /// information discovery, procedure completion, attribute values, disconnects, RSSI replies
        /// and the connection-limit reply. Each call adds another set of subscriptions, so it
        /// should run once, before scanning or connecting starts.
        /// </summary>
        public void SetupBGLibCallbacks()
        {
            //prepares the bglib interface with various callback functions, such as when events happen 
            try
            {
                bglib.BLEEventGAPScanResponse += new ScanResponseEventHandler(GAPScanResponseEvent);
                bglib.BLEEventConnectionStatus += new StatusEventHandler(ConnectionStatusEvent);
                bglib.BLEEventATTClientGroupFound += new Bluegiga.BLE.Events.ATTClient.GroupFoundEventHandler(ATTClientGroupFoundEvent);
                bglib.BLEEventATTClientFindInformationFound += new Bluegiga.BLE.Events.ATTClient.FindInformationFoundEventHandler(ATTClientFindInformationFoundEvent);
                bglib.BLEEventATTClientProcedureCompleted += new Bluegiga.BLE.Events.ATTClient.ProcedureCompletedEventHandler(ATTClientProcedureCompletedEvent);
                bglib.BLEEventATTClientAttributeValue += new Bluegiga.BLE.Events.ATTClient.AttributeValueEventHandler(ATTClientAttributeValueEvent);
                bglib.BLEEventConnectionDisconnected += new DisconnectedEventHandler(DisconnectedStatusEvent);
                bglib.BLEResponseConnectionGetRssi += new Bluegiga.BLE.Responses.Connection.GetRssiEventHandler(UpdatedRSSIEvent);
                bglib.BLEResponseSystemGetConnections += new Bluegiga.BLE.Responses.System.GetConnectionsEventHandler(UpdatedConnectionLimitEvent);
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name);
            }
        }

    }
}
