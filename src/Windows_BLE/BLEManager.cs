/*
 * Holds the manager's public state and turns BGLib events into device records and outgoing
 * traffic. Most members are settings that raise a change notification only when their value
 * actually changes. GAPScanResponseEvent handles advertisements two ways: in advertising mode it
 * reads BluePSI and BlueDial values straight from manufacturer data, and it adds newly seen,
 * name-matched devices to the scan lists passed to deviceListAddCallback. ConnectionStatusEvent
 * either starts discovery on a fresh connection or re-enables notifications after a reconnect.
 * Commands are queued, and a 50 ms timer sends one per tick.
 */
using Bluegiga.BLE.Events.Connection;
using Bluegiga.BLE.Events.GAP;
using Ixviro.Common;
using Ixviro.SoftwareLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace Windows_BLE
{
    public partial class BLEManager : Ixviro.Common.BindableBase
    {
        public List<string> activationCodes { get; set; }
        /// <summary>
        /// ExecuteCommand sends on this port and SetupComPort subscribes to its incoming data, so
        /// it must be set before either runs.
        /// </summary>
        public SerialPort port { get; set; }
				
		/// <summary>
		/// Passed unchanged as the first argument of every event this class raises.
		/// </summary>
		public int tag;

        /// <summary>
        /// Values for BLEDevice.deviceState. A new connection starts at STATE_FINDING_SERVICES. A
        /// reconnect only re-enables notifications when the device had reached
        /// STATE_LISTENING_MEASUREMENTS; otherwise discovery restarts.
        /// </summary>
        public const int STATE_STANDBY = 0;
        public const int STATE_SCANNING = 1;
        public const int STATE_CONNECTING = 2;
        public const int STATE_FINDING_SERVICES = 3;
        public const int STATE_FINDING_ATTRIBUTES = 4;
        public const int STATE_UPDATING_INFORMATION = 5;
        public const int STATE_LISTENING_MEASUREMENTS = 6;

        /// <summary>
        /// As with the other properties here, the setter raises OnPropertyChanged only when the
        /// value differs, so assigning the same value again refreshes nothing.
        /// </summary>
        public bool isAttached
        {
            get
            {
                return _isAttached;
            }

            set
            {
                if (_isAttached != value)
                {
                    _isAttached = value;
                    OnPropertyChanged("isAttached");
                }
            }
        }

        int _connectedSensorCount = 0;
        /// <summary>
        /// Incremented whenever a device is appended to bleDevices here. The ++ goes through the
        /// setter, so each increment also raises a notification.
        /// </summary>
        public int connectedSensorCount
        {
            get
            {
                return _connectedSensorCount;
            }

            set
            {
                if (_connectedSensorCount != value)
                {
                    _connectedSensorCount = value;
                    OnPropertyChanged("connectedSensorCount");
                }
            }
        }

        /// <summary>
        /// Starts at 9999 and is a plain field, so changing it raises no notification.
        /// BLEGetConnectionLimit asks the dongle for its actual count.
        /// </summary>
        public int connectionLimit = 9999;

        int _ReadingUnit;
        public int ReadingUnit
        {
            get
            {
                return _ReadingUnit;
            }

            set
            {
                if (_ReadingUnit != value)
                {
                    _ReadingUnit = value;
                    OnPropertyChanged("ReadingUnit");
                }
            }
        }

        float _Resolution;
        /// <summary>
        /// The setter compares floats for exact equality, and assigning NaN always counts as a
        /// change because NaN never equals itself.
        /// </summary>
        public float Resolution
        {
            get
            {
                return _Resolution;
            }

            set
            {
                if (_Resolution != value)
                {
                    _Resolution = value;
                    OnPropertyChanged("Resolution");
                }
            }
        }

        int _PressureUnit;
        public int PressureUnit
        {
            get
            {
                return _PressureUnit;
            }

            set
            {
                if (_PressureUnit != value)
                {
                    _PressureUnit = value;
                    OnPropertyChanged("PressureUnit");
                }
            }
        }

        float _PressureFactor1;
        public float PressureFactor1
        {
            get
            {
                return _PressureFactor1;
            }

            set
            {
                if (_PressureFactor1 != value)
                {
                    _PressureFactor1 = value;
                    OnPropertyChanged("PressureFactor1");
                }
            }
        }

        float _PressureFactor2;
        public float PressureFactor2
        {
            get
            {
                return _PressureFactor2;
            }

            set
            {
                if (_PressureFactor2 != value)
                {
                    _PressureFactor2 = value;
                    OnPropertyChanged("PressureFactor2");
                }
            }
        }

        int _RotationAngle;
        public int RotationAngle
        {
            get
            {
                return _RotationAngle;
            }

            set
            {
                if (_RotationAngle != value)
                {
                    _RotationAngle = value;
                    OnPropertyChanged("RotationAngle");
                }
            }
        }

        int _RotationDirection;
        public int RotationDirection
        {
            get
            {
                return _RotationDirection;
            }

            set
            {
                if (_RotationDirection != value)
                {
                    _RotationDirection = value;
                    OnPropertyChanged("RotationDirection");
                }
            }
        }

        int _LaserDataRate;
        public int LaserDataRate
        {
            get
            {
                return _LaserDataRate;
            }

            set
            {
                if (_LaserDataRate != value)
                {
                    _LaserDataRate = value;
                    OnPropertyChanged("LaserDataRate");
                }
            }
        }

        int _LoadCellUnit;
        public int LoadCellUnit
        {
            get
            {
                return _LoadCellUnit;
            }

            set
            {
                if (_LoadCellUnit != value)
                {
                    _LoadCellUnit = value;
                    OnPropertyChanged("LoadCellUnit");
                }
            }
        }

        int _LoadUnit;
        public int LoadUnit
        {
            get
            {
                return _LoadUnit;
            }

            set
            {
                if (_LoadUnit != value)
                {
                    _LoadUnit = value;
                    OnPropertyChanged("LoadUnit");
                }
            }
        }

        int _AngleSensor;
        public int AngleSensor
        {
            get
            {
                return _AngleSensor;
            }

            set
            {
                if (_AngleSensor != value)
                {
                    _AngleSensor = value;
                    OnPropertyChanged("AngleSensor");
                }
            }
        }

        int _PressureReading;
        public int PressureReading
        {
            get
            {
                return _PressureReading;
            }

            set
            {
                if (_PressureReading != value)
                {
                    _PressureReading = value;
                    OnPropertyChanged("PressureReading");
                }
            }
        }

        int _LaserUnit;
        public int LaserUnit
        {
            get
            {
                return _LaserUnit;
            }

            set
            {
                if (_LaserUnit != value)
                {
                    _LaserUnit = value;
                    OnPropertyChanged("LaserUnit");
                }
            }
        }

        int _AngleUnit;
        public int AngleUnit
        {
            get
            {
                return _AngleUnit;
            }

            set
            {
                if (_AngleUnit != value)
                {
                    _AngleUnit = value;
                    OnPropertyChanged("AngleUnit");
                }
            }
        }

        int _TemperatureUnit;
        public int TemperatureUnit
        {
            get
            {
                return _TemperatureUnit;
            }

            set
            {
                if (_TemperatureUnit != value)
                {
                    _TemperatureUnit = value;
                    OnPropertyChanged("TemperatureUnit");
                }
            }
        }

        int _ConnectionTimeout;
        public int ConnectionTimeout
        {
            get
            {
                return _ConnectionTimeout;
            }

            set
            {
                if (_ConnectionTimeout != value)
                {
                    _ConnectionTimeout = value;
                    OnPropertyChanged("ConnectionTimeout");
                }
            }
        }

        public void GAPScanResponseEvent(object sender, ScanResponseEventArgs e)
        {
            // The sender becomes the spaced lowercase hex string from ByteArrayToHexString. That
            // string is the key compared against deviceAddress and addressList.
            String address = ByteArrayToHexString(e.sender);
            // In advertising mode, values come from the advertisements alone, and gauges are
            // created here the first time they are seen.
            if (Globals.MainViewModel.Settings.GaugeWorkingMode == GaugeWorkingModeEnum.Advertising)
            {
                // Payloads of three bytes or fewer are ignored.
                if (e.data.Length > 3)
                {
                    GAPScanResponse tempScanResponse = ParseScanResponse(e.data);
                    BLEDevice temp = bleDevices.FirstOrDefault(dt => dt.deviceAddress == address);

                    if (temp == null)
                    {
                        // A new entry is created only when the parsed name contains BluePSI or
                        // BlueDial. The device is then appended, announced with its new index and
                        // counted.
                        if (tempScanResponse.deviceName.Length > 0)   //add only unique devices with device name
                        {
                            if (tempScanResponse.deviceName.Contains("BluePSI") || tempScanResponse.deviceName.Contains("BlueDial"))
                            {
                                temp = new BLEDevice();
                                temp.CanClose = false;
                                temp.deviceName = tempScanResponse.deviceName;
                                temp.deviceAddress = address;
                                bleDevices.Add(temp);
                                DeviceConnectionCallback(tag, bleDevices.Count - 1);
                                connectedSensorCount++;
                            }
                        }
                    }
                    // This return ends the whole handler. In advertising mode, unknown senders
                    // therefore never reach the scan-list block, while known ones continue to it
                    // after updating.
                    if (temp == null) return;

                    // At least six bytes are needed for the float in bytes 2 to 5. Example: with
                    // readingRef 0.5 and a decoded 3.0, readingOriginal and reading both become
                    // 2.5.
                    if (tempScanResponse.manufacturerData.Length > 5)
                    {
                        temp.manufacturerData = tempScanResponse.manufacturerData;
                        // BitConverter.ToSingle reads the four bytes in host byte order.
                        byte[] tempArray = { temp.manufacturerData[2], temp.manufacturerData[3], temp.manufacturerData[4], temp.manufacturerData[5] };
                        float tempValue = BitConverter.ToSingle(tempArray, 0);
                        temp.readingOriginal = tempValue - temp.readingRef;
                        temp.reading = temp.readingOriginal;
                        temp.rssi = e.rssi;
                        // Offsets depend on the model. BluePSI always shows psi and has its
                        // battery at byte 8. BlueDial has a unit flag at byte 6, where 0 means mm
                        // and any other value means inch, and its battery at byte 7. Each field is
                        // read only when the array is long enough.
                        if (temp.deviceName.Contains("BluePSI"))
                        {
                            temp.unit = "psi";
                            if (temp.manufacturerData.Length > 8)
                            {
                                temp.batteryLevel = temp.manufacturerData[8];
                            }
                        }
                        else if (temp.deviceName.Contains("BlueDial"))
                        {
                            if (temp.manufacturerData.Length > 7)
                            {
                                temp.unit = (temp.manufacturerData[6] == 0) ? "mm" : "inch";
                                temp.batteryLevel = temp.manufacturerData[7];
                            }
                        }
                        // IndexOf recovers the position by which the callbacks and the RSSI and
                        // battery requests identify the device. UpdateValueCallback is given a
                        // null device.
                        int deviceIndex = bleDevices.IndexOf(temp);
                        UpdateValueCallback(tag, deviceIndex, null);
                        BLEUpdateRSSI(deviceIndex);
                        BLEUpdateBattery(deviceIndex);
                    }
                }
            }
            // && binds tighter than ||, so this accepts exactly three pairs of packet type and
            // address type: (0, 0), (4, 0) and (0, 1).
            if (e.packet_type == 0x00 && e.address_type == 0x00 || e.packet_type == 4 && e.address_type == 0x00 || e.packet_type == 0x00 && e.address_type == 0x01)
            {
                // addressList also serves as a seen set. Once an address is added, its later
                // advertisements skip this block, so a later name or filter change does not list
                // it again.
                if (!addressList.Contains(address))
                {
                    if (e.data.Length > 3)
                    {
                        GAPScanResponse newScanResponse = ParseScanResponse(e.data);
                        string deviceName = newScanResponse.deviceName;

                        // Manufacturer data is turned into text with the same hex helpers used for
                        // names. When the text contains either ten-character marker, the name
                        // becomes a fixed model label plus the last four characters of that text;
                        // the marker's length guarantees Substring has four characters to take.
                        if (newScanResponse.manufacturerData.Length > 0)
                        {
                            string MFData = ByteArrayToHexString(newScanResponse.manufacturerData);
                            String res = ConvertHex(MFData);
                            if (res.Contains("01T27K1063"))
                            {
                                deviceName = "GLM165-27C x" + res.Substring(res.Length - 4);
                            }
                            if (res.Contains("01U27K1063"))
                            {
                                deviceName = "GLM165-27CG x" + res.Substring(res.Length - 4);
                            }
                        }

                        // TESS devices are renamed from their address: characters 0-1 and 3-4 of
                        // the spaced hex are the first two bytes. Example: address "1a 2b 3c ..."
                        // gives "BluePSI2B1A".
                        if (deviceName.Contains("TESS"))
                        {
                            string hw = address.Substring(3, 2);
                            string id = address.Substring(0, 2);
                            hw = hw.ToUpper();
                            id = id.ToUpper();
                            deviceName = "BluePSI" + hw + id;
                        }

                        // Only names containing one of these fragments, or devices advertising
                        // CrosbyDataServiceUUID, are offered. The renaming above runs first, so
                        // renamed Bosch and TESS devices can match.
                        if (deviceName.Contains("Uno") || deviceName.Contains("Bean") || deviceName.Contains("WiMER")
                            || deviceName.Contains("BlueDial") || deviceName.Contains("BluePSI") || deviceName.Contains("ndicator")
                            || deviceName.Contains("Heart") || deviceName.Contains("Galaxy") || deviceName.Contains("Moto")
                            || deviceName.Contains("BPRO") || deviceName.Contains("BlueAngle") || deviceName.Contains("DWL")
                            || deviceName.Contains("Bosch") || deviceName.Contains("BlueTak") || deviceName.Contains("BlueTP")
                            || deviceName.Contains("GLM") || deviceName.Contains("SY3") || deviceName.Contains("VibeSense")
                            || deviceName.Contains("BluePot") || deviceName.Contains("SY2") || newScanResponse.UUID.SequenceEqual(CrosbyDataServiceUUID)
                            || deviceName.Contains("850019")|| deviceName.Contains("DISTO"))
                        {
                            // enableFilter true means the device is listed. It becomes false only
                            // when the device filter is on and the name is not exactly one of its
                            // lines.
                            bool enableFilter = true;
                            if (Globals.MainViewModel.Settings.IsDeviceFilterOn)
                            {
                                // Splitting on the characters of Environment.NewLine treats '\r'
                                // and '\n' separately, so CRLF text yields empty entries between
                                // lines. Those can never match a name that reached this point, and
                                // matching is exact and case-sensitive.
                                string[] deviceFilterLines = Globals.MainViewModel.Settings.DeviceFilterString.Split(Environment.NewLine.ToCharArray());
                                if (!deviceFilterLines.Contains(deviceName))
                                {
                                    enableFilter = false;
                                }
                            }
                            if (enableFilter)
                            {
                                // addressList, loadCellList and addressTypeList are appended
                                // together, so one index refers to the same device in all three.
                                // loadCellList records whether the Crosby service UUID was
                                // advertised.
                                addressList.Add(address);
                                loadCellList.Add(newScanResponse.UUID.SequenceEqual(CrosbyDataServiceUUID));
                                // Dispatcher.Invoke runs deviceListAddCallback on the
                                // application's UI thread and waits for it, because this handler
                                // is reached from the serial port's worker thread.
                                Application.Current.Dispatcher.Invoke(
                          DispatcherPriority.Normal,
                          new Action(
                           () => deviceListAddCallback(deviceName)));
                                addressTypeList.Add(e.address_type);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Matches devices by BGLib connection handle, not by address. A flags value of exactly
        /// 0x09 only records the connection interval. Any flags with bits 0x01 and 0x04 both set,
        /// such as 0x05 or 0x07, mark a usable connection. An unknown handle starts discovery and,
        /// if its address is in deviceConnectionList, adds a BLEDevice; a known handle is treated
        /// as a reconnection.
        /// </summary>
        public void ConnectionStatusEvent(object sender, StatusEventArgs e)
        {
            try
            {
                string display_str = String.Format("ble_evt_connection_status: connection=" + e.connection + ", flags=" + e.flags +
                   ", address=[ " + ByteArrayToHexString(e.address)
                    + "], address_type=" + e.address_type + ", conn_interval=" + e.conn_interval +
                   ", timeout=" + e.timeout + ", latency=" + e.latency + ", bonding=" + e.bonding + "\r\n");

                if (e.flags == 0x09)
                {
                    for (int i = 0; i < bleDevices.Count; i++)
                    {
                        BLEDevice tempDevice = bleDevices[i];
                        if (tempDevice.connectionIndex == e.connection)
                        {
                            // conn_interval counts 1.25 ms units, so 40 becomes 50.0.
                            tempDevice.connInterval = (e.conn_interval * 1.25);
                            break;
                        }
                    }
                }
                if ((e.flags & 0x05) == 0x05)
                {
                    bool isnew = true;
                    int existingDeviceIndex = -1;
                    for (int i = 0; i < bleDevices.Count; i++)
                    {
                        BLEDevice tempDevice = bleDevices[i];
                        if (tempDevice.connectionIndex == e.connection)
                        {
                            isnew = false;
                            existingDeviceIndex = i;
                            break;
                        }
                    }

                    if (isnew)
                    {
                        // Starts discovery over the full handle range 0x0001 to 0xFFFF. Results
                        // arrive through the group-found event registered in SetupBGLibCallbacks.
                        byte[] cmd = bglib.BLECommandATTClientReadByGroupType(e.connection, 0x0001, 0xFFFF, new byte[] { 0x00, 0x28 });
                        SendCommandToBGLib(port, cmd);

                        int index = -1;
                        for (int i = 0; i < deviceConnectionList.Count; i++)
                        {
                            // The device name comes from deviceConnectionList, matched by the same
                            // spaced hex address string. A connection whose address is not listed
                            // gets no BLEDevice.
                            if (deviceConnectionList[i].deviceAddress.Equals(ByteArrayToHexString(e.address)))
                            {
                                index = i;
                                break;
                            }
                        }
                        if (index >= 0)
                        {
                            BLEDevice temp = new BLEDevice();
                            temp.deviceName = deviceConnectionList[index].deviceName;
                            temp.connectionIndex = e.connection;
                            temp.deviceAddress = ByteArrayToHexString(e.address);
                            temp.addressType = e.address_type;
                            temp.deviceState = STATE_FINDING_SERVICES;
                            bleDevices.Add(temp);
                            DeviceConnectionCallback(tag, bleDevices.Count - 1);
                            connectedSensorCount++;
                        }
                    }
                    else
                    {
                        // A known handle means the link came back, so the device's reconnect timer
                        // is disposed before the device is reused.
                        BLEDevice tempDevice = bleDevices[existingDeviceIndex];
                        tempDevice.isReconnected = true;
                        if (tempDevice.isReconnected)
                        {
                            tempDevice.reconnectTimer.Dispose();
                        }
                        // A device that had finished setup keeps its discovered services, so only
                        // the configuration descriptors and control writes below are sent again.
                        if (tempDevice.deviceState == STATE_LISTENING_MEASUREMENTS)
                        {
                            for (int i = 0; i < tempDevice.services.Count; i++)
                            {
                                BLEService tempService = tempDevice.services[i];
                                if (tempService.UUID.SequenceEqual(BeanDataServiceUUID) || tempService.UUID.SequenceEqual(BMDDataServiceUUID)
                                    || tempService.UUID.SequenceEqual(BMDPressureDataServiceUUID) || tempService.UUID.SequenceEqual(BMDPressureDataLogServiceUUID)
                                    || tempService.UUID.SequenceEqual(BMDProtractorServiceUUID) || tempService.UUID.SequenceEqual(TESSDataServiceUUID)
                                    || tempService.UUID.SequenceEqual(RFDuinoDataServiceUUID) || tempService.UUID.SequenceEqual(HeartRateServiceUUID)
                                    || tempService.UUID.SequenceEqual(BMDW5DataServiceUUID) || tempService.UUID.SequenceEqual(BMDW9DataServiceUUID)
                                    || tempService.UUID.SequenceEqual(CrosbyDataServiceUUID) || tempService.UUID.SequenceEqual(DigiPasDataServiceUUID)
                                    || tempService.UUID.SequenceEqual(BoschGLMDataServiceUUID) || tempService.UUID.SequenceEqual(BoschGLMDataServiceUUID2)
                                    || tempService.UUID.SequenceEqual(BMDTachDataServiceUUID) || tempService.UUID.SequenceEqual(BMDThermoDataServiceUUID)
                                    || tempService.UUID.SequenceEqual(BPRODataServiceUUID) || tempService.UUID.SequenceEqual(SylvacDataServiceUUID)
                                    || tempService.UUID.SequenceEqual(WiMERHF500DataServiceUUID) || tempService.UUID.SequenceEqual(VibeSenseServiceUUID)
                                    || tempService.UUID.SequenceEqual(BluePotDataServiceUUID) || tempService.UUID.SequenceEqual(BMDW11DataServiceUUID)
                                    || tempService.UUID.SequenceEqual(BMDW10DataServiceUUID) || tempService.UUID.SequenceEqual(BMDDataLogServiceUUID)
                                    || tempService.UUID.SequenceEqual(BMDW12DataServiceUUID) || tempService.UUID.SequenceEqual(BMDBLEndicatorDataServiceUUID)
                                    || tempService.UUID.SequenceEqual(SoundMeterServiceUUID) || tempService.UUID.SequenceEqual(LeicaLaserDataServiceUUID))
                                {
                                    for (int j = 0; j < tempService.characteristics.Count; j++)
                                    {
                                        BLECharacteristic tempCharacteristic = tempService.characteristics[j];
                                        if (tempCharacteristic.UUID.SequenceEqual(BeanDataCharUUID) || tempCharacteristic.UUID.SequenceEqual(BMDDataCharUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(BMDPressureDataCharUUID) || tempCharacteristic.UUID.SequenceEqual(BMDPressureDataLogRawCharUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(BMDPressureDataLogStatusCharUUID) || tempCharacteristic.UUID.SequenceEqual(BMDProtractorCharUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(TESSDataCharUUID) || tempCharacteristic.UUID.SequenceEqual(RFDuinoDataCharUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(HeartRateCharUUID) || tempCharacteristic.UUID.SequenceEqual(BMDW5DataCharUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(BMDW9DataCharUUID) || tempCharacteristic.UUID.SequenceEqual(CrosbyDataCharUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(DigiPasDataCharUUID) || tempCharacteristic.UUID.SequenceEqual(VibeSenseRawDataCharUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(BMDTachDataCharUUID) || tempCharacteristic.UUID.SequenceEqual(BMDThermoDataCharUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(BPRODataCharUUID) || tempCharacteristic.UUID.SequenceEqual(SylvacDataCharRXUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(WiMERHF500DataCharUUID) || tempCharacteristic.UUID.SequenceEqual(BluePotDataCharUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(BMDW11DataCharUUID) || tempCharacteristic.UUID.SequenceEqual(BMDW10DataCharUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(BMDDataLogRawCharUUID) || tempCharacteristic.UUID.SequenceEqual(BMDDataLogStatusCharUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(BMDW12DataCharUUID) || tempCharacteristic.UUID.SequenceEqual(BMDBLEndicatorDataCharUUID)
                                            || tempCharacteristic.UUID.SequenceEqual(SoundMeterReadingCharUUID))
                                        {
                                            // Writing 0x0001 to a characteristic's client
                                            // configuration descriptor, handle_ccc, enables
                                            // notifications for the data and status
                                            // characteristics listed above.
                                            byte[] cmd = bglib.BLECommandATTClientAttributeWrite(e.connection, tempCharacteristic.handle_ccc, new byte[] { 0x01, 0x00 });
                                            SendCommandToBGLib(port, cmd);
                                        }
                                        // Bosch data characteristics get 0x0002, which enables
                                        // indications. If the laser was on when the link dropped,
                                        // the measure command is sent again from a one-shot timer
                                        // after 500 ms.
                                        if (tempCharacteristic.UUID.SequenceEqual(BoschGLMDataCharUUID) || tempCharacteristic.UUID.SequenceEqual(BoschGLMDataCharUUID2))
                                        {
                                            byte[] cmd = bglib.BLECommandATTClientAttributeWrite(e.connection, tempCharacteristic.handle_ccc, new byte[] { 0x02, 0x00 });
                                            SendCommandToBGLib(port, cmd);
                                            if (tempDevice.isLaserOn)
                                            {
                                                System.Threading.Timer timer = null;
                                                timer = new System.Threading.Timer((obj) =>
                                                {
                                                    byte[] buff = { 0xc0, 0x41, 0x00, 0x96 };
                                                    // This assigns the cmd variable of the enclosing
                                                    // block; the callback overwrites it when the timer
                                                    // fires.
                                                    cmd = bglib.BLECommandATTClientAttributeWrite(tempDevice.connectionIndex, tempCharacteristic.handle, buff);
                                                    SendCommandToBGLib(port, cmd);
                                                    timer.Dispose();
                                                }, null, 500, System.Threading.Timeout.Infinite);
                                            }
                                        }
                                        if (tempCharacteristic.UUID.SequenceEqual(LeicaLaserDataCharUUID))
                                        {
                                            byte[] cmd = bglib.BLECommandATTClientAttributeWrite(e.connection, tempCharacteristic.handle_ccc, new byte[] { 0x02, 0x00 });//Indications
                                            SendCommandToBGLib(port, cmd);
                                        }
                                        // The Leica control characteristic gets no descriptor
                                        // write, only the delayed command when isLaserOn is set,
                                        // the same command SwitchLaser sends.
                                        if (tempCharacteristic.UUID.SequenceEqual(LeicaLaserControlCharUUID))
                                        {
                                            if (tempDevice.isLaserOn)
                                            {
                                                System.Threading.Timer timer = null;
                                                timer = new System.Threading.Timer((obj) =>
                                                {
                                                    byte[] buff = { 0x67 };
                                                    byte[] cmd = bglib.BLECommandATTClientAttributeWrite(tempDevice.connectionIndex, tempCharacteristic.handle, buff);
                                                    SendCommandToBGLib(port, cmd);
                                                    timer.Dispose();
                                                }, null, 500, System.Threading.Timeout.Infinite);
                                            }
                                        }
                                        // The Sylvac and sound-meter control characteristics
                                        // receive write commands without response, and their byte
                                        // sequences are sent exactly as given.
                                        if (tempCharacteristic.UUID.SequenceEqual(SylvacDataCharTXUUID))
                                        {
                                            byte[] cmd = bglib.BLECommandATTClientWriteCommand(e.connection, tempCharacteristic.handle, new byte[] { 0x4F, 0x55, 0x54, 0x31, 0x0D });
                                            SendCommandToBGLib(port, cmd);
                                        }
                                        if (tempCharacteristic.UUID.SequenceEqual(SoundMeterControlCharUUID))
                                        {
                                            byte[] cmd = bglib.BLECommandATTClientWriteCommand(e.connection, tempCharacteristic.handle, new byte[] { 0xD5,0xFC , 0x11, 0x0D });
                                            SendCommandToBGLib(port, cmd);
                                        }
                                    }
                                }

                            }
                        }
                        else
                        {
                            // A device that never finished setup discards whatever services were
                            // found and repeats discovery from the start.
                            tempDevice.services.Clear();
                            byte[] cmd = bglib.BLECommandATTClientReadByGroupType(e.connection, 0x0001, 0xFFFF, new byte[] { 0x00, 0x28 });
                            SendCommandToBGLib(port, cmd);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// Starts a System.Timers.Timer that drains the command queue every 50 ms; nothing queued
        /// by SendCommandToBGLib is sent until this has run. The timer is held only in a local
        /// variable, and each further call starts another timer that also drains the queue.
        /// </summary>
        public void SetTimer()
        {
            Timer _timer = new Timer();
            _timer.Elapsed += new ElapsedEventHandler(OnCommandTimerElapsed);
            // A TimeSpan of 50 ms converts to 50.0 for Interval.
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 50).TotalMilliseconds;
            _timer.Enabled = true;
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so ExecuteCommand runs off
        /// the UI thread.
        /// </summary>
        private void OnCommandTimerElapsed(object source, ElapsedEventArgs e)
        {
            ExecuteCommand();
        }

        /// <summary>
        /// Sends at most one queued command per call, so one timer allows about 20 commands per
        /// second. An empty queue leaves nextCommand null, and nothing happens. If SendCommand
        /// throws, the dequeued command is logged but not requeued, and commandsExecuted is not
        /// incremented.
        /// </summary>
        public void ExecuteCommand()
        {
            try
            {
                CommandBuffer nextCommand = null;
                commands.TryDequeue(out nextCommand);
                if (nextCommand != null)
                {
                    bglib.SendCommand(port, nextCommand.Cmd);
                    commandsExecuted++;
                }
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
		
        static bool CommandsExecuting = false;

        /// <summary>
        /// BLEManager's command methods queue through here. The packet is only queued, and the
        /// return value is always 0. Example: BPLogUpdatePasscode queues a write and then a read,
        /// which go out on two successive ticks about 50 ms apart when one timer is running.
        /// </summary>
        public ushort SendCommandToBGLib(SerialPort port, byte[] cmd)
        {
            commands.Enqueue(new CommandBuffer() { Cmd = cmd });
            commandsAdded++;
            return 0;
        }
    }
}
