/*
 * Decodes every attribute value that the Bluegiga ATT client reports and stores the result on the
 * matching connected device. The handler finds the device by connection number, then the service
 * whose handle range holds the attribute, then the characteristic by handle and UUID. It turns the
 * raw bytes into readings, units, battery levels or configuration fields. Class-wide settings such
 * as ReadingUnit, PressureUnit, AngleUnit and LaserUnit choose the conversions. Several streams
 * span many events, so per-device buffers and counters carry state between calls. Results go out
 * through UpdateValueCallback and related callbacks, and one-shot timers schedule follow-up reads
 * and writes.
 */
using Bluegiga.BLE.Events.ATTClient;
using Ixviro.Common;
using Ixviro.Helpers;
using Ixviro.SoftwareLog;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Windows_BLE
{
    public partial class BLEManager: BindableBase
    {
        /// <summary>
        /// Event handler for one incoming attribute value. Its work is nested matching: device by
        /// e.connection, service by handle range, characteristic by handle, then characteristic
        /// UUID. The UUID picks the decoder. Decoded values are written onto the BLEDevice object
        /// held in bleDevices, so the UI and the other BLEManager methods read the new state from
        /// there after the callbacks fire. Each decoder checks the payload length before indexing
        /// into e.value, except the raw-log and text-parsing branches.
        /// </summary>
        public void ATTClientAttributeValueEvent(object sender, AttributeValueEventArgs e)
        {
            // All decoding runs inside one try, so an exception from a bad payload or a callback
            // is logged by the catch at the end. It does not propagate back into the BGLib event
            // dispatch.
            try
            {
                // find the expected service
                if (bleDevices.Count > 0)
                {
                    // The index found here is what every callback receives, so the UI can find the
                    // device again in bleDevices.
                    int tempDeviceIndex = 0;
                    // Seeded with the first device so the variable is always assigned before the
                    // search loop.
                    BLEDevice tempDevice = bleDevices[0];

                    // Linear search for the device whose stored connectionIndex equals the BGLib
                    // connection handle in the event. The first match wins and the loop stops
                    // there.
                    for (int i1 = 0; i1 < bleDevices.Count; i1++)
                    {
                        tempDevice = bleDevices[i1];
                        if (tempDevice.connectionIndex == e.connection)
                        {
                            tempDeviceIndex = i1;
                            break;
                        }
                    }
                
                    // There is no break after a service matches. The loop keeps scanning, so every
                    // service whose range contains the handle is checked in list order.
                    for (int counter1 = 0; counter1 < tempDevice.services.Count; counter1++)
                    {
                        BLEService tempService = tempDevice.services[counter1];
                        // Service ranges are inclusive on both ends. An attribute at exactly start
                        // or end belongs to the service, which matches how the discovery range is
                        // recorded in start and end.
                        if (e.atthandle >= tempService.start && e.atthandle <= tempService.end)
                        {
                            // The Device Information service holds static strings. Each of its
                            // replies is a read result rather than a stream, so the branch marks
                            // the pending read as finished.
                            if (Enumerable.SequenceEqual(tempService.UUID, DeviceInfoServiceUUID))
                            {
                                // Each characteristic is tried in list order until one of the
                                // three string UUIDs matches inside the handle test below.
                                for (int counter2 = 0; counter2 < tempService.characteristics.Count; counter2++)
                                {
                                    BLECharacteristic tempCharacteristic = tempService.characteristics[counter2];
                                    // Device information replies are matched loosely: a difference
                                    // of up to one between the event handle and the stored
                                    // characteristic handle is accepted. This lets a value that
                                    // arrives on the handle just after the stored one still be
                                    // found.
                                    if (e.atthandle - tempCharacteristic.handle <= 1)
                                    {
                                        // The model string sets deviceModel. The BMD data branch
                                        // later tests deviceModel for model-specific unit
                                        // handling, so this read must complete before those
                                        // readings are interpreted.
                                        if (Enumerable.SequenceEqual(tempCharacteristic.UUID, ModelNumberCharUUID))
                                        {
                                            // isLastReadFinished is raised by the branches that
                                            // handle replies to single reads. Streaming data
                                            // branches leave it untouched, so the flag tracks read
                                            // completion only.
                                            isLastReadFinished = true;
                                            // The two helpers turn the raw bytes into the text
                                            // form stored on the device. The same pair is used for
                                            // the firmware and serial strings below.
                                            string model = ConvertHex(ByteArrayToHexString(e.value));
                                            tempDevice.deviceModel = model;
                                            // The advertised name overrides the model string. A
                                            // name containing "Uno" forces "Uno" whatever the
                                            // device reports.
                                            if (tempDevice.deviceName.Contains("Uno")) { tempDevice.deviceModel = "Uno"; }
                                            // A name containing "ndicator" combined with a
                                            // reported model containing "Bean" becomes
                                            // "BLEndicator". Both conditions must hold, so a Bean
                                            // module under another name keeps its reported model.
                                            if (tempDevice.deviceName.Contains("ndicator") && model.Contains("Bean")) { tempDevice.deviceModel = "BLEndicator"; }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, FirmwareNumberCharUUID))
                                        {
                                            // Firmware text is stored as received, with no parsing
                                            // or validation.
                                            isLastReadFinished = true;
                                            string firmware = ConvertHex(ByteArrayToHexString(e.value));
                                            tempDevice.firmwareString = firmware;
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, SerialNumberCharUUID))
                                        {
                                            // The serial number is stored the same way as
                                            // firmware, as the converted string with no length
                                            // check.
                                            isLastReadFinished = true;
                                            string serialNumber = ConvertHex(ByteArrayToHexString(e.value));
                                            tempDevice.serialNumberString = serialNumber;
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (Enumerable.SequenceEqual(tempService.UUID, BeanDataServiceUUID) || 
                                Enumerable.SequenceEqual(tempService.UUID, BMDDataServiceUUID) || 
                                Enumerable.SequenceEqual(tempService.UUID, BMDPressureDataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BMDPressureDataLogServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BMDProtractorServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, TESSDataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, RFDuinoDataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, HeartRateServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BMDW5DataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, VibeSenseServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BMDW9DataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, CrosbyDataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, CrosbyConfigServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, DigiPasDataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BoschGLMDataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BoschGLMDataServiceUUID2) ||
                                Enumerable.SequenceEqual(tempService.UUID, BMDTachDataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BMDThermoDataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BPRODataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, WiMERHF500DataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, SylvacDataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BluePotDataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BMDW11DataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BMDW10DataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BMDDataLogServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BMDW12DataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, BMDBLEndicatorDataServiceUUID) ||
                                Enumerable.SequenceEqual(tempService.UUID, SoundMeterServiceUUID)||
                                Enumerable.SequenceEqual(tempService.UUID, LeicaLaserDataServiceUUID))
                            {
                                // Data services need an exact handle match, unlike the looser
                                // device-information test above. This keeps a notification from
                                // being decoded by the characteristic next to it.
                                for (int counter2 = 0; counter2 < tempService.characteristics.Count; counter2++)
                                {
                                    BLECharacteristic tempCharacteristic = tempService.characteristics[counter2];
                                    // Only the characteristic whose stored handle equals the event
                                    // handle is decoded. The first match in list order wins,
                                    // because every UUID branch ends in break.
                                    if (e.atthandle == tempCharacteristic.handle)
                                    {
                                        // One Bean data characteristic carries three different
                                        // payload formats. The device name picks the format: "Uno"
                                        // gets a fixed 18-byte binary frame, "ndicator" a 15-byte
                                        // binary frame, and anything else a comma-separated text
                                        // record split across packets.
                                        if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BeanDataCharUUID))
                                        {
                                            // Uno frame. Packets of any length other than 18 are
                                            // ignored silently, so the device keeps its previous
                                            // reading.
                                            if (tempDevice.deviceName.Contains("Uno"))
                                            {
                                                // Layout used below: bytes 5–8 are the reading, 9–12
                                                // a voltage, 13–14 the unit flag and byte 15 a
                                                // character. Every multi-byte field is big-endian.
                                                if (e.value.Length == 18)
                                                {
                                                    // The bytes are copied in reverse order because
                                                    // BitConverter reads in host order. On a
                                                    // little-endian host this decodes a big-endian float
                                                    // from the wire.
                                                    byte[] byteArrayTemp = new byte[4] { e.value[8], e.value[7], e.value[6], e.value[5] };
                                                    float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                    byte[] byteArrayTemp1 = new byte[4] { e.value[12], e.value[11], e.value[10], e.value[9] };
                                                    float floatTemp1 = BitConverter.ToSingle(byteArrayTemp1, 0);
                                                    // A zero in this two-byte big-endian flag means
                                                    // millimetres in native mode; any other value means
                                                    // inches.
                                                    byte[] byteArrayTemp2 = new byte[2] { e.value[14], e.value[13]};
                                                    Int16 int16Temp2 = BitConverter.ToInt16(byteArrayTemp2, 0);
                                                    char charTemp3 = Convert.ToChar(e.value[15]);
                                                    // The voltage is mapped to a coarse battery
                                                    // percentage in steps. For example, 3.6 V fails the
                                                    // first test, passes the second and gives 70; 3.1 V
                                                    // falls through every test to 10.
                                                    if (floatTemp1 >= 3.7)
                                                    {
                                                        tempDevice.batteryLevel = 90; 
                                                    }
                                                    else if (floatTemp1 < 3.7 && floatTemp1 >= 3.54)
                                                    {
                                                        tempDevice.batteryLevel = 70;
                                                    }
                                                    else if (floatTemp1 < 3.54 && floatTemp1 >= 3.37)
                                                    {
                                                        tempDevice.batteryLevel = 50;
                                                    }
                                                    else if (floatTemp1 < 3.37 && floatTemp1 >= 3.2)
                                                    {
                                                        tempDevice.batteryLevel = 30;
                                                    }
                                                    else
                                                    {
                                                        tempDevice.batteryLevel = 10;
                                                    }
                                                    // readingRef is the zero offset that the zeroing
                                                    // logic stores. Subtracting it here means both
                                                    // reading and readingOriginal are already relative
                                                    // to the user's zero.
                                                    floatTemp -= tempDevice.readingRef;
                                                    tempDevice.reading = floatTemp;
                                                    tempDevice.readingOriginal = floatTemp;
                                                    // ReadingUnit only relabels the unit for this frame.
                                                    // The value itself is never scaled, so metric or
                                                    // imperial selection changes the label but not the
                                                    // number.
                                                    if (ReadingUnit == 0)//native
                                                    {
                                                        if (int16Temp2 == 0)
                                                        {
                                                            tempDevice.unit = "mm";
                                                        }
                                                        else
                                                        {
                                                            tempDevice.unit = "inch";
                                                        }
                                                    }
                                                    else if (ReadingUnit == 1)//metric
                                                    {
                                                        tempDevice.unit = "mm";
                                                    }
                                                    else if (ReadingUnit == 2)//imperial
                                                    {
                                                        tempDevice.unit = "inch";
                                                    }
                                                    // lastPressed is cleared and pressed is set on every
                                                    // frame. Each Uno frame therefore looks like a fresh
                                                    // button press to consumers that compare pressed
                                                    // with lastPressed.
                                                    tempDevice.lastPressed = 0;
                                                    tempDevice.pressed = 1;
                                                    // Notifies listeners with the device index found at
                                                    // the top. A null third argument is passed on every
                                                    // call in this handler.
                                                    UpdateValueCallback(tag, tempDeviceIndex, null);
                                                }
                                            }
                                            else if (tempDevice.deviceName.Contains("ndicator"))
                                            {
                                                // BLEndicator frame. Bytes 5–6 are a raw count,
                                                // bytes 7–8 a second count and bytes 11–12 a battery
                                                // value, all big-endian 16-bit.
                                                if (e.value.Length == 15)
                                                {
                                                    // Reversed byte order again turns a big-endian field
                                                    // into the host-order value that BitConverter
                                                    // expects.
                                                    byte[] byteArrayTemp = new byte[2] { e.value[6], e.value[5] };
                                                    Int16 int16Temp = BitConverter.ToInt16(byteArrayTemp, 0);
                                                    byte[] byteArrayTemp1 = new byte[2] { e.value[8], e.value[7] };
                                                    Int16 int16Temp1 = BitConverter.ToInt16(byteArrayTemp1, 0);
                                                    byte[] byteArrayTemp2 = new byte[2] { e.value[12], e.value[11] };
                                                    Int16 int16Temp2 = BitConverter.ToInt16(byteArrayTemp2, 0);

                                                    // The raw count selects one of three cases. Exactly
                                                    // 2040 gives zero. A count below 1800 is used
                                                    // directly. Anything else is rebuilt from refA/refB
                                                    // and the second count. The 2040 test must come
                                                    // first, because 2040 is at least 1800 and would
                                                    // otherwise take the rebuild path.
                                                    int value = 0;
                                                    if (int16Temp == 2040)
                                                    {
                                                        value = 0;
                                                    }
                                                    else if (int16Temp < 1800)
                                                    {
                                                        // In the direct range the count is the value. A
                                                        // count above 800 also records refA and refB, so
                                                        // later frames in the rebuild range have a starting
                                                        // point.
                                                        value = int16Temp;
                                                        // Example: a count of 1000 with a second count of 50
                                                        // stores refA = 1000 and refB = 50, and the value is
                                                        // 1000.
                                                        if (int16Temp > 800)
                                                        {
                                                            tempDevice.refA = int16Temp;
                                                            tempDevice.refB = int16Temp1;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Rebuild path: the change in the second count since
                                                        // the reference was stored is added to refA. With
                                                        // refA 1000, refB 50 and a new second count of 80,
                                                        // the value is 1030.
                                                        value = tempDevice.refA + int16Temp1 - tempDevice.refB;
                                                    }
                                                    // Counts are scaled into inches, which is the unit
                                                    // this branch labels by default. A value of 1000
                                                    // gives 1000 × 2.568 × 0.001 / 25.4 ≈ 0.1011023.
                                                    float floatTemp = (float)(value * 2.568 * 0.001 / 25.4);
                                                    // Rounds up to four decimal places: 0.1011023 ×
                                                    // 10000 = 1011.02, the ceiling is 1012, so the
                                                    // result is 0.1012. Negative values round toward
                                                    // zero, because the ceiling of a negative number
                                                    // moves up.
                                                    floatTemp = (float)Math.Ceiling(floatTemp * 10000) / 10000;

                                                    // The battery field gives three bands: above 589 is
                                                    // 90, below 555 is 10, and 555–589 inclusive is 50.
                                                    if (int16Temp2 > 589)
                                                    {
                                                        tempDevice.batteryLevel = 90;
                                                    }
                                                    else if (int16Temp2 < 555)
                                                    {
                                                        tempDevice.batteryLevel = 10;
                                                    }
                                                    else
                                                    {
                                                        tempDevice.batteryLevel = 50;
                                                    }

                                                    // Only metric changes the number, by multiplying
                                                    // inches by 25.4. Native and imperial both keep
                                                    // inches, so 0.1012 in becomes about 2.570 mm in
                                                    // metric mode.
                                                    if (ReadingUnit == 1)//metric
                                                    {
                                                        tempDevice.unit = "mm";
                                                        floatTemp *= (float)25.4;
                                                    }
                                                    else
                                                    {
                                                        tempDevice.unit = "inch";
                                                    }

                                                    // Unlike the Uno branch, the zero offset is
                                                    // subtracted after unit conversion. readingRef must
                                                    // therefore be stored in the currently selected
                                                    // unit.
                                                    floatTemp -= tempDevice.readingRef;
                                                    tempDevice.reading = floatTemp;
                                                    tempDevice.readingOriginal = floatTemp;
                                                    // Every well-formed 15-byte frame notifies, even
                                                    // when the value has not changed.
                                                    UpdateValueCallback(tag, tempDeviceIndex, null);
                                                }
                                            }
                                            else
                                            {
                                                // Text-record path. A record starts only with a
                                                // 20-byte packet while dataString is empty. Its
                                                // payload is bytes 5 to the end, and package = 2
                                                // marks that a continuation packet is expected next.
                                                if (e.value.Length == 20 && tempDevice.dataString == "")
                                                {
                                                    // The first five bytes of the opening packet are
                                                    // skipped, and the rest is converted to text and
                                                    // buffered.
                                                    string tempString = ConvertHex(PartialByteArrayToHexString(e.value, 5, e.value.Length - 1));
                                                    string tempString1 = "";
                                                    tempString1 += tempString;
                                                    tempDevice.dataString = tempString1;
                                                    // package is the reassembly state: 2 means waiting
                                                    // for the second packet, 3 the third, and 1 idle
                                                    // after a record has been handled.
                                                    tempDevice.package = 2;
                                                }
                                                else
                                                {
                                                    // flag becomes true once a full record has been
                                                    // buffered, either at a newline in packet two or at
                                                    // packet three.
                                                    bool flag = false;
                                                    // When package is 1 and the packet does not open a
                                                    // record, neither branch runs. The packet is
                                                    // dropped, so stray continuation packets cannot
                                                    // corrupt the next record.
                                                    if (tempDevice.package == 2)
                                                    {
                                                        // Continuation packets skip only their first byte.
                                                        string tempString = ConvertHex(PartialByteArrayToHexString(e.value, 1, e.value.Length - 1));
                                                        // If packet two has no newline, the record continues
                                                        // into a third packet. If it has one, the record
                                                        // ends there.
                                                        if (tempString.IndexOf("\n") == -1)
                                                        {
                                                            tempDevice.dataString += tempString;
                                                            tempDevice.package = 3;
                                                        }
                                                        else
                                                        {
                                                            // Text after the newline is discarded, and the
                                                            // newline itself is kept. The last field of the
                                                            // record therefore ends in "\n", which the "b\n"
                                                            // test below depends on.
                                                            int terminationIndex = tempString.IndexOf("\n");
                                                            string tempString1 = tempString.Substring(0, terminationIndex + 1);
                                                            tempDevice.dataString += tempString1;
                                                            flag = true;
                                                        }
                                                        
                                                    }
                                                    else if (tempDevice.package == 3)
                                                    {
                                                        // Packet three is taken from byte 1, with the end
                                                        // index passed as Length − 3, so its trailing bytes
                                                        // are dropped. The record is then treated as
                                                        // complete whatever it contains.
                                                        string tempString = ConvertHex(PartialByteArrayToHexString(e.value, 1, e.value.Length - 3));
                                                        tempDevice.dataString += tempString;
                                                        flag = true;
                                                    }

                                                    // The record is parsed, and the buffer is reset
                                                    // afterward whether or not parsing succeeds.
                                                    if (flag)
                                                    {
                                                        // A valid record must split into exactly nine
                                                        // comma-separated fields, none of them empty.
                                                        string[] dataStrings = tempDevice.dataString.Split(',');
                                                        bool validData = true;
                                                        // Field count is checked first, so the empty-field
                                                        // loop only ever sees a nine-element array.
                                                        validData = validData && (dataStrings.Length == 9);
                                                        if (validData)
                                                        {
                                                            // A single empty field, such as two commas in a row,
                                                            // rejects the whole record.
                                                            foreach (string s in dataStrings)
                                                            {
                                                                if (String.IsNullOrEmpty(s))
                                                                {
                                                                    validData = false;
                                                                    break;
                                                                }
                                                            }
                                                        }
                                                        // Fields used: [1] reading, [2] unit code, [3]
                                                        // button state, [7] battery voltage, [8] end marker.
                                                        // The other fields are not read.
                                                        if (validData)
                                                        {
                                                            float dataV = 0;
                                                            float dataV1 = 0;
                                                            string dataU = dataStrings[2];
                                                            string dataU1 = dataStrings[3];
                                                            string dataE = dataStrings[8];
                                                            // Invariant culture makes a dot the decimal
                                                            // separator whatever the PC locale. Both parses must
                                                            // succeed, since &= keeps validData false once
                                                            // either fails.
                                                            validData = float.TryParse(dataStrings[1], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dataV);
                                                            validData &= float.TryParse(dataStrings[7], System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dataV1);
                                                            // The unit code must be "0", "1" or "2". Any other
                                                            // text rejects the record.
                                                            if (!dataU.Equals("0") && !dataU.Equals("1") && !dataU.Equals("2"))
                                                            {
                                                                validData = false;
                                                            }
                                                            // The button field must be "0" or "1".
                                                            if (!dataU1.Equals("0") && !dataU1.Equals("1"))
                                                            {
                                                                validData = false;
                                                            }
                                                            if (validData)
                                                            {
                                                                // Records ending in "b" carry a value in a different
                                                                // scale. It is rescaled by the Resolution setting
                                                                // divided by 0.0001, so with Resolution 0.001 the
                                                                // value is multiplied by 10.
                                                                if (dataE.Equals("b\n"))
                                                                {
                                                                    dataV = dataV * Resolution / 0.0001F;
                                                                }
                                                                // In native mode unit code "0" labels mm and "1"
                                                                // labels inch. Code "2" passes validation but sets
                                                                // no label, so the previous unit text stays.
                                                                if (ReadingUnit == 0)//native
                                                                {
                                                                    if (dataU.Equals("0"))
                                                                    {
                                                                        tempDevice.unit = "mm";
                                                                    }
                                                                    else if (dataU.Equals("1"))
                                                                    {
                                                                        tempDevice.unit = "inch";
                                                                    }
                                                                }
                                                                else if (ReadingUnit == 1)//metric
                                                                {
                                                                    tempDevice.unit = "mm";
                                                                }
                                                                else if (ReadingUnit == 2)//imperial
                                                                {
                                                                    // Imperial divides by 25.4 only for "b" records.
                                                                    // Other records are relabelled inch without scaling.
                                                                    tempDevice.unit = "inch";
                                                                    if (dataE.Equals("b\n"))
                                                                    {
                                                                        dataV = dataV / (float)(25.4);
                                                                    }
                                                                }
                                                                // The same voltage bands as the Uno frame, here
                                                                // using field 7. For example, a voltage of 3.4 gives
                                                                // 50.
                                                                if (dataV1 >= 3.7)
                                                                {
                                                                    tempDevice.batteryLevel = 90;
                                                                }
                                                                else if (dataV1 < 3.7 && dataV1 >= 3.54)
                                                                {
                                                                    tempDevice.batteryLevel = 70;
                                                                }
                                                                else if (dataV1 < 3.54 && dataV1 >= 3.37)
                                                                {
                                                                    tempDevice.batteryLevel = 50;
                                                                }
                                                                else if (dataV1 < 3.37 && dataV1 >= 3.2)
                                                                {
                                                                    tempDevice.batteryLevel = 30;
                                                                }
                                                                else
                                                                {
                                                                    tempDevice.batteryLevel = 10;
                                                                }
                                                                // The button field becomes pressed (1 or 0). The old
                                                                // value moves to lastPressed first, so consumers can
                                                                // detect a 0→1 transition.
                                                                int tempFlag = 0;
                                                                if (dataU1.Equals("1"))
                                                                {
                                                                    tempFlag = 1;
                                                                }
                                                                // The order matters: copying pressed into
                                                                // lastPressed must happen before pressed is
                                                                // overwritten.
                                                                tempDevice.lastPressed = tempDevice.pressed;
                                                                tempDevice.pressed = tempFlag;
                                                                // The zero offset is applied after the unit scaling
                                                                // above, so readingRef is in the displayed unit.
                                                                dataV -= tempDevice.readingRef;
                                                                tempDevice.reading = dataV;
                                                                tempDevice.readingOriginal = dataV;
                                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                                            }
                                                        }
                                                        // Reset to idle after every completed record, valid
                                                        // or not. The next record must again start with a
                                                        // 20-byte packet into an empty buffer.
                                                        tempDevice.dataString = "";
                                                        tempDevice.package = 1;
                                                        
                                                        
                                                    }
                                                }
                                            }
                                            // Leaves the characteristic loop once the Bean branch
                                            // has run, whichever of the three formats applied.
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, RFDuinoDataCharUUID) &&
                                            (!tempDevice.deviceName.Contains("BlueAngle")))
                                        {       
                                            // RFDuino frame for any device whose name does not
                                            // contain "BlueAngle". Those devices use the same
                                            // characteristic UUID but are decoded by the branch
                                            // further down. The frame is 10 bytes, or 11 with a
                                            // trailing character.
                                            if (e.value.Length == 10 || e.value.Length == 11)
                                            {
                                                // Bytes 6–9 hold a big-endian float reading. It is
                                                // reversed for BitConverter, as in the other
                                                // big-endian frames.
                                                byte[] byteArrayTemp = new byte[4] { e.value[9], e.value[8], e.value[7], e.value[6] };
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                // Bytes 4–5 hold the battery count used in the bands
                                                // below.
                                                byte[] byteArrayTemp1 = new byte[2] { e.value[5], e.value[4] };
                                                Int16 int16Temp1 = BitConverter.ToInt16(byteArrayTemp1, 0);
                                                // Bytes 2–3 hold the unit flag. Zero means mm in
                                                // native mode.
                                                byte[] byteArrayTemp2 = new byte[2] { e.value[3], e.value[2] };
                                                Int16 int16Temp2 = BitConverter.ToInt16(byteArrayTemp2, 0);
                                                byte[] byteArrayTemp3 = new byte[2] { e.value[1], e.value[0] };
                                                Int16 int16Temp3 = BitConverter.ToInt16(byteArrayTemp3, 0);
                                                char tempChar = 'm';
                                                if (e.value.Length == 11)
                                                {
                                                    tempChar = Convert.ToChar(e.value[10]);
                                                }
                                                // Battery bands: exactly 1023 gives 90, below 800
                                                // gives 10, and everything else gives 50. A count of
                                                // 1022 therefore shows 50.
                                                if (int16Temp1 == 1023)
                                                {
                                                    tempDevice.batteryLevel = 90;
                                                }
                                                else if (int16Temp1 < 800)
                                                {
                                                    tempDevice.batteryLevel = 10;
                                                }
                                                else
                                                {
                                                    tempDevice.batteryLevel = 50;
                                                }
                                                // The offset is subtracted before the unit label is
                                                // set, and the number is never scaled here, so the
                                                // label alone follows ReadingUnit.
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.reading = floatTemp;
                                                tempDevice.readingOriginal = floatTemp;
                                                // Same labelling rules as the Uno frame, using this
                                                // frame's unit flag.
                                                if (ReadingUnit == 0)//native
                                                {
                                                    if (int16Temp2 == 0)
                                                    {
                                                        tempDevice.unit = "mm";
                                                    }
                                                    else
                                                    {
                                                        tempDevice.unit = "inch";
                                                    }
                                                }
                                                else if (ReadingUnit == 1)//metric
                                                {
                                                    tempDevice.unit = "mm";
                                                }
                                                else if (ReadingUnit == 2)//imperial
                                                {
                                                    tempDevice.unit = "inch";
                                                }
                                                // Notifies for every well-formed frame.
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }
                                            
                                            // Reached for any payload length. Lengths other than
                                            // 10 or 11 fall through without updating anything.
                                            break;
                                        }
                                        else if ((Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDDataCharUUID) || Enumerable.SequenceEqual(tempCharacteristic.UUID, BluePotDataCharUUID)) || Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDBLEndicatorDataCharUUID))
                                        {
                                            // Six-byte frame shared by BMD, BluePot and
                                            // BLEndicator data characteristics: a little-endian
                                            // float in bytes 0–3, a unit byte at 4 and a button
                                            // byte at 5.
                                            if (e.value.Length == 6)
                                            {
                                                // No byte reversal here. The float is sent in the
                                                // same byte order BitConverter uses on a
                                                // little-endian host.
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte byteTemp1 = e.value[4];
                                                byte byteTemp2 = e.value[5];
                                                // The device's own unit byte sets the default label.
                                                // The checks below override it only for specific
                                                // models.
                                                if (byteTemp1 == 0)
                                                {
                                                    tempDevice.unit = "mm";
                                                }
                                                else
                                                {
                                                    tempDevice.unit = "inch";
                                                }
                                                // Metric mode changes models only by substring of
                                                // deviceModel. WiMER2 is relabelled mm with no
                                                // scaling, while BPT-SP is relabelled and multiplied
                                                // by 25.4. Other models keep the device-reported
                                                // unit.
                                                if (ReadingUnit == 1)//metric
                                                {
                                                    // These model checks depend on the model-number read
                                                    // from the Device Information service having
                                                    // completed. Before that, deviceModel does not yet
                                                    // hold the reported model string.
                                                    if (tempDevice.deviceModel.Contains("WiMER2"))
                                                    {
                                                        tempDevice.unit = "mm";
                                                    }
                                                    // BPT-SP reports inches natively per this
                                                    // conversion: 1.0 becomes 25.4 mm.
                                                    if (tempDevice.deviceModel.Contains("BPT-SP"))
                                                    {
                                                        tempDevice.unit = "mm";
                                                        floatTemp *= (float)25.4;
                                                    }
                                                }
                                                else if (ReadingUnit == 2)//imperial
                                                {
                                                    // Imperial mode divides WiMER3 readings by 25.4 and
                                                    // labels them inch; 25.4 becomes 1.0. WiMER2 is only
                                                    // relabelled.
                                                    if (tempDevice.deviceModel.Contains("WiMER3"))
                                                    {
                                                        floatTemp /= (float)25.4;
                                                        tempDevice.unit = "inch";
                                                    }
                                                    if (tempDevice.deviceModel.Contains("WiMER2"))
                                                    {
                                                        tempDevice.unit = "inch";
                                                    }
                                                    
                                                }
                                                    // The offset is subtracted after unit conversion, so
                                                    // the change test below compares zero-relative
                                                    // values in the displayed unit.
                                                    floatTemp -= tempDevice.readingRef;
                                                // Readings are reported only when they move by more
                                                // than about 1e-6 from the last reported value, or
                                                // when the button byte is 1. A steady value with no
                                                // press produces no callback.
                                                if (Math.Abs(floatTemp - tempDevice.lastReading) > 0.0000009 || byteTemp2 == 1)
                                                {
                                                    tempDevice.reading = floatTemp;
                                                    tempDevice.readingOriginal = floatTemp;
                                                    tempDevice.lastPressed = tempDevice.pressed;
                                                    tempDevice.pressed = byteTemp2;
                                                    // lastReading is updated only inside this block, so
                                                    // the change threshold is measured from the last
                                                    // reported value, not the last received one.
                                                    tempDevice.lastReading = floatTemp;
                                                    UpdateValueCallback(tag, tempDeviceIndex, null);
                                                }
                                            }
                                            
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDPressureDataCharUUID))
                                        {
                                            // Pressure frame: little-endian float pressure in
                                            // bytes 0–3, a 16-bit temperature count in 4–5 and a
                                            // button byte at 6.
                                            if (e.value.Length == 7)
                                            {
                                                // The pressure float is taken as psi. PressureUnit 0
                                                // labels psi without scaling, and the other units
                                                // multiply from that base.
                                                byte[] byteArrayTemp = new byte[4] {e.value[0], e.value[1], e.value[2], e.value[3]};
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte[] byteArrayTemp1 = new byte[2] { e.value[4], e.value[5] };
                                                int intTemp1 = BitConverter.ToInt16(byteArrayTemp1, 0);
                                                // Temperature count to °C via count × 200 / 2048 −
                                                // 50. A count of 1024 gives 100 − 50 = 50 °C, and 0
                                                // gives −50 °C.
                                                float temperature = (float)intTemp1 * 200 / 2048 - 50;
                                                byte byteTemp = e.value[6];
                                                // readingOriginal keeps the zero-relative psi value
                                                // before any unit or load conversion. Zeroing logic
                                                // can therefore work in the native unit.
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = floatTemp;
                                                // Unit factors from psi: 1 → Pa (×6894.7), 2 → kPa,
                                                // 3 → MPa, 4 → bar. For example, 10 psi becomes
                                                // 68947 Pa or 0.68947 bar.
                                                if (PressureUnit == 1)
                                                {
                                                    floatTemp *= (float)6894.7;
                                                }
                                                if (PressureUnit == 2)
                                                {
                                                    floatTemp *= (float)6.8947;
                                                }
                                                if (PressureUnit == 3)
                                                {
                                                    floatTemp *= (float)0.0068947;
                                                }
                                                if (PressureUnit == 4)
                                                {
                                                    floatTemp *= (float)0.068947;
                                                }
                                                // Load mode applies the linear calibration
                                                // PressureFactor1 × value + PressureFactor2 to the
                                                // already converted pressure. The factors must match
                                                // the selected PressureUnit.
                                                if (PressureReading == 1)
                                                {
                                                    floatTemp = floatTemp * PressureFactor1 + PressureFactor2;
                                                }
                                                // Pressure mode labels by PressureUnit. A
                                                // PressureUnit outside 0–4 keeps the previous label
                                                // and leaves the value in psi.
                                                if (PressureReading == 0)
                                                {
                                                    if (PressureUnit == 0)
                                                    {
                                                        tempDevice.unit = "psi";
                                                    }
                                                    if (PressureUnit == 1)
                                                    {
                                                        tempDevice.unit = "Pa";
                                                    }
                                                    if (PressureUnit == 2)
                                                    {
                                                        tempDevice.unit = "kPa";
                                                    }
                                                    if (PressureUnit == 3)
                                                    {
                                                        tempDevice.unit = "MPa";
                                                    }
                                                    if (PressureUnit == 4)
                                                    {
                                                        tempDevice.unit = "bar";
                                                    }
                                                }
                                                // Load mode ignores the pressure labels and uses
                                                // LoadUnit instead. The value is not rescaled
                                                // between lbs, N and kN, so the factors must already
                                                // produce the chosen unit.
                                                if (PressureReading == 1)
                                                {
                                                    if (LoadUnit == 0)
                                                    {
                                                        tempDevice.unit = "lbs";
                                                    }
                                                    if (LoadUnit == 1)
                                                    {
                                                        tempDevice.unit = "N";
                                                    }
                                                    if (LoadUnit == 2)
                                                    {
                                                        tempDevice.unit = "kN";
                                                    }
                                                }
                                                // The second channel carries the temperature, with
                                                // its own offset readingRef1 and its own zero flag
                                                // isZeroed1.
                                                tempDevice.reading = floatTemp;
                                                // readingOriginal1 keeps the zero-relative °C value,
                                                // whatever display unit is chosen.
                                                temperature -= tempDevice.readingRef1;
                                                tempDevice.readingOriginal1 = temperature;
                                                // Fahrenheit conversion depends on zeroing. A zeroed
                                                // reading is a temperature difference, so only the
                                                // ×1.8 scale applies. An unzeroed one also adds 32.
                                                // For example, 10 becomes 18 when zeroed and 50
                                                // otherwise.
                                                if (TemperatureUnit == 1)
                                                {
                                                    if (tempDevice.isZeroed1)
                                                    {
                                                        temperature = (float)(temperature * 1.8);
                                                    }
                                                    else
                                                    {
                                                        temperature = (float)(temperature * 1.8 + 32);
                                                    }
                                                    tempDevice.unit1 = "°F";
                                                }
                                                else
                                                {
                                                    tempDevice.unit1 = "°C";
                                                }
                                                tempDevice.reading1 = temperature;
                                                // Button state is updated after lastPressed takes
                                                // the previous value, as in the other frames.
                                                tempDevice.lastPressed = tempDevice.pressed;
                                                tempDevice.pressed = byteTemp;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDPressureDataRateUUID))
                                        {
                                            // The data-rate reply for the pressure sensor is a
                                            // single byte, and other lengths are ignored.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.dataRate = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDPressureCalibrationUUID))
                                        {
                                            isLastReadFinished = true;
                                            // Calibration reply: two little-endian floats, factor
                                            // in bytes 0–3 and intercept in 4–7. They are only
                                            // stored here, not applied.
                                            if (e.value.Length == 8)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte[] byteArrayTemp1 = new byte[4] { e.value[4], e.value[5], e.value[6], e.value[7] };
                                                float floatTemp1 = BitConverter.ToSingle(byteArrayTemp1, 0);
                                                tempDevice.bpCalibrationFactor = floatTemp;
                                                tempDevice.bpCalibrationIntercept = floatTemp1;
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDPressureDataLogRawCharUUID))
                                        {
                                            // Pressure data-log download. Each packet holds a
                                            // little-endian 16-bit packet index in bytes 0–1 and
                                            // then up to nine 16-bit samples, so full packets are
                                            // 20 bytes. This branch does not check the payload
                                            // length, so a short packet throws and is logged by
                                            // the catch.
                                            int segLength = 9;
                                            int logLength = tempDevice.bpLogDataLength;
                                            // A log recording pressure and temperature stores two
                                            // values per entry, so the expected sample count
                                            // doubles.
                                            if(tempDevice.bpLogRecordType == BPDataLogRecordType.PressureAndTemperature) logLength *= 2;
                                            // records is the number of full nine-sample packets,
                                            // and remainings the size of the final partial one.
                                            // For example, 20 samples give records = 2 and
                                            // remainings = 2.
                                            int records = logLength / segLength;
                                            int remainings = logLength % segLength;
                                            // The packet index decides whether nine samples or the
                                            // remainder are read.
                                            byte[] byteArrayTemp0 = new byte[2] { e.value[0], e.value[1] };
                                            Int16 packageIndex = BitConverter.ToInt16(byteArrayTemp0, 0);
                                            // Once the expected count has been collected, any
                                            // further packets are ignored. bpLogRawData must be
                                            // cleared before a new download for this test to allow
                                            // it.
                                            if (tempDevice.bpLogRawData.Count < logLength)
                                            {
                                                // Packets with an index below records carry a full
                                                // nine samples.
                                                if (packageIndex < records)
                                                {
                                                    for (int i = 0; i < segLength; i++)
                                                    {
                                                        byte[] byteArrayTemp = new byte[2] { e.value[i * 2 + 2], e.value[i * 2 + 3] };
                                                        Int16 rawData = BitConverter.ToInt16(byteArrayTemp, 0);
                                                        tempDevice.bpLogRawData.Add(rawData);
                                                    }
                                                    // When the log divides evenly, for example 18
                                                    // samples giving records = 2 and remainings = 0,
                                                    // packet 1 is the last one. It triggers the
                                                    // completion callback here because no partial packet
                                                    // will follow.
                                                    if (packageIndex == (records - 1) && remainings == 0)
                                                    {
                                                        BPDataLogRawDataUpdatedCallback(tag, tempDeviceIndex);
                                                    }
                                                }
                                                else 
                                                {
                                                    // Any packet with index at or above records is
                                                    // treated as the final one. It carries the
                                                    // remainder, or nine samples when the remainder is
                                                    // zero. For 20 samples, packet 2 adds the last 2,
                                                    // bringing the count to 20.
                                                    int length = remainings > 0 ? remainings : segLength;
                                                    for (int i = 0; i < length; i++)
                                                    {
                                                        byte[] byteArrayTemp = new byte[2] { e.value[i * 2 + 2], e.value[i * 2 + 3] };
                                                        Int16 rawData = BitConverter.ToInt16(byteArrayTemp, 0);
                                                        tempDevice.bpLogRawData.Add(rawData);
                                                    }
                                                    // Completion callback after the final packet.
                                                    // Samples are appended in arrival order, so packets
                                                    // must arrive in index order for the list to match
                                                    // the log.
                                                    BPDataLogRawDataUpdatedCallback(tag, tempDeviceIndex);
                                                }
                                            }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDPressureDataLogStatusCharUUID))
                                        {
                                            // Log status reply. Storing it also drives the
                                            // follow-up sequence below: an optional start-time
                                            // write, then a read of the log length.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.bpLogStatus = (BPDataLogStatus)e.value[0];
                                                // The end time is refreshed from the new status
                                                // before any timer is scheduled.
                                                BPLogUpdateEndTime(tempDevice);
                                                // The follow-up delays are multiples of
                                                // connInterval, which Timer treats as milliseconds.
                                                // With connInterval 30 the length read fires after
                                                // 60 ms.
                                                int delay = (int)(tempDevice.connInterval * 2);
                                                // When a log is being started, the start time is
                                                // sent first at 2× the interval and the length read
                                                // is pushed back to 4×. The two requests therefore
                                                // do not overlap on the link.
                                                if (tempDevice.isStartingDataLog)
                                                {
                                                    Timer timer = null;
                                                    delay = (int)(tempDevice.connInterval * 4);
                                                    // One-shot timer, since a period of Timeout.Infinite
                                                    // means it never repeats. It disposes itself after
                                                    // running. The device index is looked up again when
                                                    // it fires, so list changes in the meantime are
                                                    // taken into account.
                                                    timer = new Timer((obj) =>
                                                    {
                                                        BPLogSetStartTime(bleDevices.IndexOf(tempDevice));
                                                        // isStartingDataLog is cleared only after the start
                                                        // time is sent, so a status reply arriving before
                                                        // then still takes the starting path.
                                                        tempDevice.isStartingDataLog = false;
                                                        timer.Dispose();
                                                    }, null, (int)(tempDevice.connInterval * 2), Timeout.Infinite);
                                                }
                                                // The length read runs on every valid status reply.
                                                // Its reply lands in the data-length branch below
                                                // and updates bpLogDataLength, which the
                                                // raw-download branch depends on.
                                                Timer timer1 = null;
                                                timer1 = new Timer((obj) =>
                                                {
                                                    // Reads the pressure log's length characteristic.
                                                    // The result comes back through this same handler.
                                                    BLEReadCharacteristic(bleDevices.IndexOf(tempDevice), BMDPressureDataLogDataLengthCharUUID);
                                                    timer1.Dispose();
                                                }, null, delay, Timeout.Infinite);
                                                
                                                
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDPressureDataLogDataLengthCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            // The length is a little-endian signed 16-bit count,
                                            // so the largest value it can hold is 32767.
                                            if (e.value.Length == 2)
                                            {
                                                byte[] byteArrayTemp = new byte[2] { e.value[0], e.value[1] };
                                                tempDevice.bpLogDataLength = BitConverter.ToInt16(byteArrayTemp, 0);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDPressureDataLogConfigCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            // Config reply: byte 0 rate, byte 1 record type, byte
                                            // 2 record mode.
                                            if (e.value.Length == 3)
                                            {
                                                tempDevice.bpLogRate = e.value[0];
                                                tempDevice.bpLogRecordType = (BPDataLogRecordType)e.value[1];
                                                tempDevice.bpLogRecordMode = (BPDataLogRecordMode)e.value[2];
                                                // The length limit depends on record type.
                                                // Pressure-only logs allow 16384 entries, while any
                                                // other type allows 8192, half as many, consistent
                                                // with two values per entry.
                                                if (tempDevice.bpLogRecordType == BPDataLogRecordType.Pressure)
                                                {
                                                    tempDevice.bpLogDataLengthLimit = 16384;
                                                }
                                                else
                                                {
                                                    tempDevice.bpLogDataLengthLimit = 8192;
                                                }
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDPressureDataLogPasscodeCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 3)
                                            {
                                                // Byte 0 is the enable flag, where any non-zero
                                                // value counts as true. Bytes 1–2 hold the passcode
                                                // as a little-endian 16-bit value.
                                                tempDevice.bpLogIsPasscodeEnabled = Convert.ToBoolean(e.value[0]);
                                                byte[] byteArrayTemp = new byte[2] { e.value[1], e.value[2] };
                                                tempDevice.bpLogPasscode = BitConverter.ToInt16(byteArrayTemp, 0);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDPressureDataLogStartTimeCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            // Start time arrives as eight bytes read as a double
                                            // in host byte order. It is stored without conversion.
                                            if (e.value.Length == 8)
                                            {
                                                byte[] byteArrayTemp = new byte[8];
                                                Array.Copy(e.value, 0, byteArrayTemp, 0, 8);
                                                tempDevice.bpLogStartTime = BitConverter.ToDouble(byteArrayTemp, 0);

                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDPressureDataLogEndTimeCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 8)
                                            {
                                                byte[] byteArrayTemp = new byte[8];
                                                Array.Copy(e.value, 0, byteArrayTemp, 0, 8);
                                                // End time uses the same eight-byte double layout as
                                                // the start time.
                                                tempDevice.bpLogEndTime = BitConverter.ToDouble(byteArrayTemp, 0);

                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDDataLogRawCharUUID))
                                        {
                                            // BMD displacement-log download. Each packet holds a
                                            // two-byte index and then up to six three-byte packed
                                            // values, so full packets are 20 bytes. It shares
                                            // bpLogDataLength and the completion callback with the
                                            // pressure log, but fills bmdLogRawData.
                                            int segLength = 6;
                                            int logLength = tempDevice.bpLogDataLength;
                                            // Example: 14 values give records = 2 and remainings =
                                            // 2, so packets 0 and 1 carry six values each and
                                            // packet 2 carries two.
                                            int records = logLength / segLength;
                                            int remainings = logLength % segLength;
                                            byte[] byteArrayTemp0 = new byte[2] { e.value[0], e.value[1] };
                                            Int16 packageIndex = BitConverter.ToInt16(byteArrayTemp0, 0);
                                            if (tempDevice.bmdLogRawData.Count < logLength)
                                            {
                                                if (packageIndex < records)
                                                {
                                                    for (int i = 0; i < segLength; i++)
                                                    {
                                                        // Packed value layout: bytes 0–1 are the low 16
                                                        // mantissa bits, little-endian. In byte 2, bit 7 is
                                                        // the sign, bit 6 the unit, bits 5–4 a decimal scale
                                                        // and bits 3–0 the top four mantissa bits.
                                                        byte[] byteArrayTemp = new byte[3] { e.value[i * 3 + 2], e.value[i * 3 + 3], e.value[i * 3 + 4] };
                                                        // Sign bit 1 makes the value negative through
                                                        // (−1)^sign.
                                                        int sign = byteArrayTemp[2] >> 7;
                                                        // The unit bit is decoded per value, but bmdLogUnit
                                                        // is a single field. The last value decoded sets the
                                                        // unit for the whole log.
                                                        int unit = (byteArrayTemp[2] & 0x40) >> 6;
                                                        if (unit == 0)
                                                        {
                                                            tempDevice.bmdLogUnit = "mm";
                                                        }
                                                        else
                                                        {
                                                            tempDevice.bmdLogUnit = "inch";
                                                        }
                                                        // The scale selects how many decimals to shift: the
                                                        // value is divided by 10^(scale + 2), so scale 0
                                                        // gives two decimals and scale 3 gives five.
                                                        int scale = (byteArrayTemp[2] & 0x30) >> 4;
                                                        // The low nibble is the top of a 20-bit mantissa, so
                                                        // the largest mantissa is 1048575.
                                                        byte mantissaHigh = (byte)(byteArrayTemp[2] & 0xF);
                                                        byte[] byteArrayTemp1 = new byte[4] { byteArrayTemp[0], byteArrayTemp[1], mantissaHigh, 0 };
                                                        // The fourth byte is zero, so the little-endian
                                                        // Int32 is always a non-negative 20-bit value.
                                                        int mantissa = BitConverter.ToInt32(byteArrayTemp1, 0);
                                                        // Worked example: bytes 0x10, 0x27, 0x10 give
                                                        // mantissa 0x2710 = 10000, sign 0, unit 0 (mm) and
                                                        // scale 1. The value is 10000 × 10^−3 = 10.0 mm.
                                                        float rawData = (float)(Math.Pow(-1, sign) * mantissa * Math.Pow(10, -(scale + 2)));
                                                        tempDevice.bmdLogRawData.Add(rawData);
                                                    }
                                                    // As in the pressure log, an evenly divided log
                                                    // completes on the last full packet.
                                                    if (packageIndex == (records - 1) && remainings == 0)
                                                    {
                                                        BPDataLogRawDataUpdatedCallback(tag, tempDeviceIndex);
                                                    }
                                                }
                                                else 
                                                {
                                                    // The final partial packet uses the same decoding as
                                                    // full packets. It adds remainings values, or six
                                                    // when the log divides evenly.
                                                    int length = remainings > 0 ? remainings : segLength;
                                                    for (int i = 0; i < length; i++)
                                                    {
                                                        byte[] byteArrayTemp = new byte[3] { e.value[i * 3 + 2], e.value[i * 3 + 3], e.value[i * 3 + 4] };
                                                        int sign = byteArrayTemp[2] >> 7;
                                                        int unit = (byteArrayTemp[2] & 0x40) >> 6;
                                                        if (unit == 0)
                                                        {
                                                            tempDevice.bmdLogUnit = "mm";
                                                        }
                                                        else
                                                        {
                                                            tempDevice.bmdLogUnit = "inch";
                                                        }
                                                        int scale = (byteArrayTemp[2] & 0x30) >> 4;
                                                        byte mantissaHigh = (byte)(byteArrayTemp[2] & 0xF);
                                                        byte[] byteArrayTemp1 = new byte[4] { byteArrayTemp[0], byteArrayTemp[1], mantissaHigh, 0 };
                                                        int mantissa = BitConverter.ToInt32(byteArrayTemp1, 0);
                                                        float rawData = (float)(Math.Pow(-1, sign) * mantissa * Math.Pow(10, -(scale + 2)));
                                                        tempDevice.bmdLogRawData.Add(rawData);
                                                    }
                                                    // Completion for the displacement log uses the same
                                                    // callback as the pressure log, so the receiver must
                                                    // tell them apart from the device type.
                                                    BPDataLogRawDataUpdatedCallback(tag, tempDeviceIndex);
                                                }
                                            }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDDataLogStatusCharUUID))
                                        {
                                            // Status handling for the BMD log follows the same
                                            // timed sequence as the pressure log: optional
                                            // start-time write at 2× connInterval, then a length
                                            // read at 2× or 4×. It reads the BMD length
                                            // characteristic instead.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.bpLogStatus = (BPDataLogStatus)e.value[0];
                                                BPLogUpdateEndTime(tempDevice);
                                                int delay = (int)(tempDevice.connInterval * 2);
                                                if (tempDevice.isStartingDataLog)
                                                {
                                                    Timer timer = null;
                                                    delay = (int)(tempDevice.connInterval * 4);
                                                    timer = new Timer((obj) =>
                                                    {
                                                        BPLogSetStartTime(bleDevices.IndexOf(tempDevice));
                                                        tempDevice.isStartingDataLog = false;
                                                        timer.Dispose();
                                                    }, null, (int)(tempDevice.connInterval * 2), Timeout.Infinite);
                                                }
                                                Timer timer1 = null;
                                                timer1 = new Timer((obj) =>
                                                {
                                                    BLEReadCharacteristic(bleDevices.IndexOf(tempDevice), BMDDataLogDataLengthCharUUID);
                                                    timer1.Dispose();
                                                }, null, delay, Timeout.Infinite);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDDataLogDataLengthCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 2)
                                            {
                                                byte[] byteArrayTemp = new byte[2] { e.value[0], e.value[1] };
                                                // The BMD log length is stored in the same
                                                // bpLogDataLength field the pressure log uses. Only
                                                // the most recent length read is kept.
                                                tempDevice.bpLogDataLength = BitConverter.ToInt16(byteArrayTemp, 0);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDDataLogConfigCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            // The BMD config has no record-type byte: byte 0 is
                                            // the rate and byte 1 the mode. The length limit is
                                            // fixed at 10000.
                                            if (e.value.Length == 2)
                                            {
                                                tempDevice.bpLogRate = e.value[0];
                                                tempDevice.bpLogRecordMode = (BPDataLogRecordMode)e.value[1];
                                                tempDevice.bpLogDataLengthLimit = 10000;
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDDataLogPasscodeCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 3)
                                            {
                                                // Same passcode layout as the pressure log: enable
                                                // byte, then a little-endian 16-bit code.
                                                tempDevice.bpLogIsPasscodeEnabled = Convert.ToBoolean(e.value[0]);
                                                byte[] byteArrayTemp = new byte[2] { e.value[1], e.value[2] };
                                                tempDevice.bpLogPasscode = BitConverter.ToInt16(byteArrayTemp, 0);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDDataLogStartTimeCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 8)
                                            {
                                                byte[] byteArrayTemp = new byte[8];
                                                Array.Copy(e.value, 0, byteArrayTemp, 0, 8);
                                                // Start and end times share the bpLog fields with
                                                // the pressure log.
                                                tempDevice.bpLogStartTime = BitConverter.ToDouble(byteArrayTemp, 0);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDDataLogEndTimeCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 8)
                                            {
                                                byte[] byteArrayTemp = new byte[8];
                                                Array.Copy(e.value, 0, byteArrayTemp, 0, 8);
                                                tempDevice.bpLogEndTime = BitConverter.ToDouble(byteArrayTemp, 0);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, VibeSenseRawDataCharUUID))
                                        {
                                            // Vibration raw-data download. Each packet holds a
                                            // two-byte index and up to nine 16-bit samples. When
                                            // complete, the buffer is converted and an FFT is
                                            // computed.
                                            int segLength = 9;
                                            // The expected count is three times dataLength.
                                            // dataLength comes from the data-length reply, so that
                                            // read must happen first.
                                            int logLength = 3 * tempDevice.fft.dataLength;
                                            // Example: dataLength 256 gives 768 samples, records =
                                            // 85 and remainings = 3. Packets 0–84 add 765 samples
                                            // and packet 85 adds the last 3.
                                            int records = logLength / segLength;
                                            int remainings = logLength % segLength;
                                            byte[] byteArrayTemp0 = new byte[2] { e.value[0], e.value[1] };
                                            Int16 packageIndex = BitConverter.ToInt16(byteArrayTemp0, 0);
                                            // Collection stops at the expected count. fft.rawData
                                            // must be emptied before another capture so this check
                                            // lets new packets in.
                                            if (tempDevice.fft.rawData.Count < logLength)
                                            {
                                                if (packageIndex < records)
                                                {
                                                    for (int i = 0; i < segLength; i++)
                                                    {
                                                        byte[] byteArrayTemp = new byte[2] { e.value[i * 2 + 2], e.value[i * 2 + 3] };
                                                        Int16 rawData = BitConverter.ToInt16(byteArrayTemp, 0);
                                                        tempDevice.fft.rawData.Add(rawData);
                                                    }
                                                    // An evenly divided capture finishes on the last
                                                    // full packet. The analysis runs here because no
                                                    // partial packet will follow.
                                                    if (packageIndex == (records - 1) && remainings == 0)
                                                    {
                                                        // ConvertRawData must run before CalculateFFT, since
                                                        // the calculation works on the converted data.
                                                        tempDevice.fft.ConvertRawData();
                                                        FFT fft1 = tempDevice.fft.CalculateFFT();
                                                        // The displayed reading is the rmsA value of the
                                                        // computed result, labelled in g.
                                                        tempDevice.reading = (float)fft1.rmsA;
                                                        tempDevice.unit = "g";
                                                        UpdateValueCallback(tag, tempDeviceIndex, null);
                                                        CalculateFFTCallback(tag, tempDeviceIndex);
                                                    }
                                                }
                                                else
                                                {
                                                    // The last partial packet completes the capture and
                                                    // runs the same conversion, FFT and two callbacks.
                                                    int length = remainings > 0 ? remainings : segLength;
                                                    for (int i = 0; i < length; i++)
                                                    {
                                                        byte[] byteArrayTemp = new byte[2] { e.value[i * 2 + 2], e.value[i * 2 + 3] };
                                                        Int16 rawData = BitConverter.ToInt16(byteArrayTemp, 0);
                                                        tempDevice.fft.rawData.Add(rawData);
                                                    }
                                                    tempDevice.fft.ConvertRawData();
                                                    FFT fft = tempDevice.fft.CalculateFFT();
                                                    tempDevice.reading = (float)fft.rmsA;
                                                    tempDevice.unit = "g";
                                                    UpdateValueCallback(tag, tempDeviceIndex, null);
                                                    CalculateFFTCallback(tag, tempDeviceIndex);
                                                }
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, VibeSenseDataLengthCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                // The length code is an exponent: dataLength = 256 ×
                                                // 2^code. Code 2 gives 1024. The code itself is kept
                                                // as dataLengthIndex.
                                                tempDevice.fft.dataLength = (int)(256 * Math.Pow(2, e.value[0]));
                                                tempDevice.fft.dataLengthIndex = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, VibeSenseDataRateCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                // The sampling rate uses the same exponent scheme:
                                                // 250 × 2^code, so code 3 gives 2000.
                                                tempDevice.fft.samplingRate = (int)(250 * Math.Pow(2, e.value[0]));
                                                tempDevice.fft.samplingRateIndex = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, VibeSenseCalibrationCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            // Twelve bytes hold three little-endian floats, the X,
                                            // Y and Z calibration factors, in that order.
                                            if (e.value.Length == 12)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float calibrationFactorX = BitConverter.ToSingle(byteArrayTemp, 0);
                                                tempDevice.fft.calibrationFactorX = calibrationFactorX;
                                                byte[] byteArrayTemp1 = new byte[4] { e.value[4], e.value[5], e.value[6], e.value[7]};
                                                float calibrationFactorY = BitConverter.ToSingle(byteArrayTemp1, 0);
                                                tempDevice.fft.calibrationFactorY = calibrationFactorY;
                                                byte[] byteArrayTemp2 = new byte[4] { e.value[8], e.value[9], e.value[10], e.value[11] };
                                                float calibrationFactorZ = BitConverter.ToSingle(byteArrayTemp2, 0);
                                                tempDevice.fft.calibrationFactorZ = calibrationFactorZ;
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, VibeSenseFrequencyFixCharUUID))
                                        {
                                            isLastReadFinished = true;
                                            // The frequency correction is stored in the backup
                                            // field only. This branch does not apply it.
                                            if (e.value.Length == 4)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float frequencyCorrectionB = BitConverter.ToSingle(byteArrayTemp, 0);
                                                tempDevice.fft.frequencyCorrectionBackup = frequencyCorrectionB;
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, TESSDataCharUUID))
                                        {
                                            // Fourteen-byte pressure frame. Bytes 2–5 hold a
                                            // signed little-endian Int32 pressure count.
                                            if (e.value.Length == 14)
                                            {
                                                //read battery level
                                                byte[] byteArrayTemp0 = new byte[2] { e.value[0], e.value[1] };
                                                Int16 battery = BitConverter.ToInt16(byteArrayTemp0, 0);
                                                //read pressure
                                                byte[] byteArrayTemp = new byte[4] { e.value[2], e.value[3], e.value[4], e.value[5] };
                                                // The count is divided by 10 and then by 6894.7 to
                                                // give psi, the base unit for the conversions below.
                                                // A count of 68947 gives 6894.7 and then 1.0 psi.
                                                int intTemp = BitConverter.ToInt32(byteArrayTemp, 0);
                                                // The integer is divided as a double before the
                                                // cast, so no integer truncation happens.
                                                float floatTemp = (float)(intTemp / 10.0 / 6894.7);
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = floatTemp;
                                                // From here on the conversion and labelling are the
                                                // same as the pressure frame above: unit factors
                                                // from psi, optional load calibration, then labels.
                                                if (PressureUnit == 1)
                                                {
                                                    floatTemp *= (float)6894.7;
                                                }
                                                if (PressureUnit == 2)
                                                {
                                                    floatTemp *= (float)6.8947;
                                                }
                                                if (PressureUnit == 3)
                                                {
                                                    floatTemp *= (float)0.0068947;
                                                }
                                                if (PressureUnit == 4)
                                                {
                                                    floatTemp *= (float)0.068947;
                                                }
                                                // Load calibration is applied after unit conversion,
                                                // so PressureFactor1/2 must be set for the chosen
                                                // PressureUnit.
                                                if (PressureReading == 1)
                                                {
                                                    floatTemp = floatTemp * PressureFactor1 + PressureFactor2;
                                                }
                                                if (PressureReading == 0)
                                                {
                                                    if (PressureUnit == 0)
                                                    {
                                                        tempDevice.unit = "psi";
                                                    }
                                                    if (PressureUnit == 1)
                                                    {
                                                        tempDevice.unit = "Pa";
                                                    }
                                                    if (PressureUnit == 2)
                                                    {
                                                        tempDevice.unit = "kPa";
                                                    }
                                                    if (PressureUnit == 3)
                                                    {
                                                        tempDevice.unit = "MPa";
                                                    }
                                                    if (PressureUnit == 4)
                                                    {
                                                        tempDevice.unit = "bar";
                                                    }
                                                }
                                                if (PressureReading == 1)
                                                {
                                                    if (LoadUnit == 0)
                                                    {
                                                        tempDevice.unit = "lbs";
                                                    }
                                                    if (LoadUnit == 1)
                                                    {
                                                        tempDevice.unit = "N";
                                                    }
                                                    if (LoadUnit == 2)
                                                    {
                                                        tempDevice.unit = "kN";
                                                    }
                                                }
                                                // This frame has no temperature channel and no
                                                // button byte, so only reading is set.
                                                tempDevice.reading = floatTemp;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDProtractorCharUUID))
                                        {
                                            // Protractor frame: little-endian float angle in
                                            // degrees in bytes 0–3 and a button byte at 4.
                                            if (e.value.Length == 5)
                                            {
                                                //read angle
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte byteTemp = e.value[4];
                                                tempDevice.unit = "deg";
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = floatTemp;
                                                // AngleUnit 0 keeps degrees, and 1–3 convert to a
                                                // slope. readingOriginal stays in degrees in every
                                                // case.
                                                if (AngleUnit == 1)
                                                {
                                                    // in/ft and mm/m use a fixed factor per degree, a
                                                    // straight-line scaling. Percent uses the exact
                                                    // tangent. For example, 2° gives about 0.419 in/ft
                                                    // or 34.9 mm/m.
                                                    floatTemp = floatTemp * 0.20944F;
                                                    tempDevice.unit = "in/ft";
                                                }
                                                else if (AngleUnit == 2)
                                                {
                                                    floatTemp = floatTemp * 17.4533F;
                                                    tempDevice.unit = "mm/m";
                                                }
                                                else if (AngleUnit == 3)
                                                {
                                                    // Percent grade is tan(angle) × 100, so 45° gives
                                                    // 100%. Near 90° the value grows without bound.
                                                    floatTemp = (float)(Math.Tan(floatTemp * Math.PI / 180) * 100);
                                                    tempDevice.unit = "%";
                                                }
                                                tempDevice.reading = floatTemp;
                                                tempDevice.lastPressed = tempDevice.pressed;
                                                tempDevice.pressed = byteTemp;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW5DataCharUUID))
                                        {
                                            // Encoder frame: a little-endian float in bytes 0–3.
                                            // The remaining four bytes of the eight are not read.
                                            if (e.value.Length == 8)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = floatTemp;
                                                // w5EncoderType comes from the encoder-type reply
                                                // below. Until it has been read, the frame is shown
                                                // as a linear mm value.
                                                if (tempDevice.w5EncoderType == 1)//angle
                                                {
                                                    tempDevice.unit = "deg";
                                                    // Wraps the angle into the 0–360 range: −10 becomes
                                                    // 350 and 370 becomes 10. A value below −360 stays
                                                    // negative, because C# % keeps the sign of the
                                                    // dividend.
                                                    floatTemp = (floatTemp + 360.0f) % 360.0f;
                                                }
                                                else
                                                {
                                                    tempDevice.unit = "mm";
                                                }
                                                tempDevice.reading = floatTemp;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW5ResolutionUUID))
                                        {
                                            // Resolution is stored as a little-endian float and is
                                            // not used by the data branch.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 4)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                tempDevice.w5Resolution = BitConverter.ToSingle(byteArrayTemp, 0);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW5EncoderTypeUUID))
                                        {
                                            isLastReadFinished = true;
                                            // Encoder type 1 switches the data branch into angle
                                            // mode.
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.w5EncoderType = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW5DataRateUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.dataRate = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BluePotCalibrationUUID))
                                        {
                                            // BluePot calibration: factor and intercept as
                                            // little-endian floats. They are only stored, not
                                            // applied to the BMD-format data frames.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 8)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float factor = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte[] byteArrayTemp1 = new byte[4] { e.value[4], e.value[5], e.value[6], e.value[7] };
                                                float intercept = BitConverter.ToSingle(byteArrayTemp1, 0);
                                                tempDevice.bluepotCalibrationFactor = factor;
                                                tempDevice.bluepotCalibrationIntercept = intercept;
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW9DataCharUUID) || Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW11DataCharUUID))
                                        {
                                            // Load-cell frame shared by W9 and W11: a float in
                                            // bytes 0–3 and a button byte at 5. Byte 4 is read but
                                            // not used.
                                            if (e.value.Length == 6)
                                            {
                                                //read load cell
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte byteTemp0 = e.value[4];
                                                byte byteTemp1 = e.value[5];
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = floatTemp;
                                                // The load value is treated as tonnes. The factor
                                                // converts it to the chosen LoadCellUnit, and an
                                                // unknown unit keeps factor 1 and the previous
                                                // label.
                                                float unitC = 1.0F;
                                                switch(LoadCellUnit)
                                                {
                                                    case 0:
                                                        tempDevice.unit = "T";
                                                        break;
                                                    case 1:
                                                        unitC = 9.8F;
                                                        tempDevice.unit = "kN";
                                                        break;
                                                    case 2:
                                                        unitC = 1000.0F;
                                                        tempDevice.unit = "kg";
                                                        break;
                                                    case 3:
                                                        unitC = 2204.6226F;
                                                        tempDevice.unit = "lbs";
                                                        break;
                                                }
                                                // Example: 2.5 T becomes 24.5 kN, 2500 kg or about
                                                // 5511.6 lbs. The offset was subtracted first, so
                                                // zeroing is done in tonnes.
                                                floatTemp *= unitC;
                                                tempDevice.reading = floatTemp;
                                                tempDevice.lastPressed = tempDevice.pressed;
                                                // Button state from byte 5, with the previous state
                                                // copied to lastPressed first.
                                                tempDevice.pressed = byteTemp1;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW9SensitivityUUID))
                                        {
                                            // Sensitivity and capacity replies are four-byte
                                            // little-endian floats, stored for use elsewhere.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 4)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                tempDevice.w9Sensitivity = BitConverter.ToSingle(byteArrayTemp, 0);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW9CapacityUUID))
                                        {
                                            // Capacity is stored the same way as sensitivity.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 4)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                tempDevice.w9Capacity = BitConverter.ToSingle(byteArrayTemp, 0);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW9DataRateUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.dataRate = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW10DataCharUUID))
                                        {
                                            // W10 frame: a float in bytes 0–3 and a button byte at
                                            // 4. The value is passed through with only the zero
                                            // offset.
                                            if (e.value.Length == 5)
                                            {
                                                //read load cell
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte byteTemp1 = e.value[4];
                                                // The unit is carried over from whatever was already
                                                // set on the device. This branch does not change it.
                                                string strUnit = tempDevice.unit;
                                                tempDevice.unit = strUnit;
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = floatTemp;
                                                tempDevice.reading = floatTemp;
                                                tempDevice.lastPressed = tempDevice.pressed;
                                                tempDevice.pressed = byteTemp1;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW10CalibrationUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 8)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float factor = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte[] byteArrayTemp1 = new byte[4] { e.value[4], e.value[5], e.value[6], e.value[7] };
                                                float intercept = BitConverter.ToSingle(byteArrayTemp1, 0);
                                                tempDevice.w10CalibrationFactor = factor;
                                                tempDevice.w10CalibrationIntercept = intercept;
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW10UnitUUID))
                                        {
                                            isLastReadFinished = true;
                                            // The unit reply must be 2–13 bytes long. The
                                            // converted text loses its first character before it
                                            // is stored in w10Unit.
                                            if (e.value.Length <= 13 && e.value.Length > 1)
                                            {
                                                string tmpstr = ConvertHex(ByteArrayToHexString(e.value));
                                                // Substring(1) drops one leading character, so a
                                                // two-byte reply yields a one-character unit.
                                                tmpstr = tmpstr.Substring(1);
                                                tempDevice.w10Unit = tmpstr;
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW10CapacityUUID))
                                        {
                                            isLastReadFinished = true;
                                            // Capacity range: min in bytes 0–3 and max in bytes
                                            // 4–7, both little-endian floats.
                                            if (e.value.Length == 8)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float min = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte[] byteArrayTemp1 = new byte[4] { e.value[4], e.value[5], e.value[6], e.value[7] };
                                                float max = BitConverter.ToSingle(byteArrayTemp1, 0);
                                                tempDevice.w10CapacityMin = min;
                                                tempDevice.w10CapacityMax = max;
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW10DataRateUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.dataRate = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW10SensorTypeUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                // The sensor type byte is cast straight to
                                                // SensorTypeEnum, so values without a named member
                                                // are kept as numbers.
                                                tempDevice.w10SensorType = (SensorTypeEnum)e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW12DataCharUUID))
                                        {
                                            // Temperature frame: a float in °C in bytes 0–3 and a
                                            // button byte at 4.
                                            if (e.value.Length == 5)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte byteTemp = e.value[4];
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = floatTemp;
                                                // Fahrenheit follows the same rule as the pressure
                                                // sensor's temperature channel, except that it tests
                                                // isZeroed because this is the primary reading.
                                                if (TemperatureUnit == 1)// fahrenheit
                                                {
                                                    // A zeroed reading is a difference, so 5 °C of
                                                    // change shows as 9 °F. An unzeroed 5 °C shows as 41
                                                    // °F.
                                                    if (tempDevice.isZeroed)
                                                    {
                                                        floatTemp = (float)(floatTemp * 1.8);
                                                    }
                                                    else
                                                    {
                                                        floatTemp = (float)(floatTemp * 1.8 + 32);
                                                    }
                                                    tempDevice.unit = "°F";
                                                }
                                                else// celsius
                                                {
                                                    tempDevice.unit = "°C";
                                                }
                                                tempDevice.reading = floatTemp;
                                                tempDevice.lastPressed = tempDevice.pressed;
                                                tempDevice.pressed = byteTemp;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW12CalibrationUUID))
                                        {
                                            // W12 calibration: factor and intercept floats, stored
                                            // but not applied in the data branch.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 8)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float factor = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte[] byteArrayTemp1 = new byte[4] { e.value[4], e.value[5], e.value[6], e.value[7] };
                                                float intercept = BitConverter.ToSingle(byteArrayTemp1, 0);
                                                tempDevice.w12CalibrationFactor = factor;
                                                tempDevice.w12CalibrationIntercept = intercept;
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW12ThermoTypeUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                // The thermocouple type byte is stored as is.
                                                tempDevice.w12ThermoType = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW12DataRateUUID))
                                        {
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.dataRate = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDBLEndicatorCalibrationUUID))
                                        {
                                            // BLEndicator calibration: factor and intercept as
                                            // little-endian floats. The values are also written to
                                            // the console.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 8)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float factor = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte[] byteArrayTemp1 = new byte[4] { e.value[4], e.value[5], e.value[6], e.value[7] };
                                                float intercept = BitConverter.ToSingle(byteArrayTemp1, 0);
                                                Console.WriteLine("update calibraion {0} {1}", factor, intercept);
                                                tempDevice.blendicatorCalibrationFactor = factor;
                                                tempDevice.blendicatorCalibrationIntercept = intercept;
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDBLEndicatorCosAngleUUID))
                                        {
                                            // A single little-endian float, stored in
                                            // blendicatorCosAngle.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 4)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float theta = BitConverter.ToSingle(byteArrayTemp, 0);
                                                tempDevice.blendicatorCosAngle = theta;
                                                Console.WriteLine("cos angle {0}", theta);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDDataRateUUID) || Enumerable.SequenceEqual(tempCharacteristic.UUID, BluePotDataRateUUID) || Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDBLEndicatorDataRateUUID))
                                        {
                                            // Data-rate replies for BMD, BluePot and BLEndicator
                                            // share one field, so only the last rate read is kept.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.dataRate = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDModeUUID))
                                        {
                                            // The mode byte is stored without interpretation.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.workingMode = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW2CommandUUID))
                                        {
                                            // The command byte reply is stored in w2Command.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.w2Command = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDW3ResoulutionUUID))
                                        {
                                            // The resolution byte reply is stored in w3Resolution.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.w3Resolution = e.value[0];
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, TESSDataRateUUID))
                                        {
                                            // The data-rate reply must be 12 bytes long. Only the
                                            // first four are decoded, as a little-endian Int32.
                                            isLastReadFinished = true;
                                            if (e.value.Length == 12)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                tempDevice.dataRate = BitConverter.ToInt32(byteArrayTemp, 0);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, HeartRateCharUUID))
                                        {
                                            // Heart-rate packets of 2 or 4 bytes are accepted.
                                            // Byte 1 is taken as the value in bpm, and the other
                                            // bytes are not inspected.
                                            if (e.value.Length == 2 || e.value.Length == 4)
                                            {
                                                // The byte is unsigned, so the value ranges from 0
                                                // to 255 before the offset is subtracted.
                                                float floatTemp = e.value[1];
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.reading = floatTemp;
                                                tempDevice.unit = "bpm";
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, CrosbyDataCharUUID))
                                        {
                                            // This data arrives as text. It is converted through
                                            // the hex helpers and parsed as an invariant-culture
                                            // number, and text that cannot be parsed is dropped
                                            // without notifying.
                                            string dataString = ConvertHex(ByteArrayToHexString(e.value));
                                            float dataValue = 0;
                                            if (float.TryParse(dataString, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dataValue))
                                            {
                                                // The offset is subtracted in tonnes, before scaling
                                                // into the chosen unit.
                                                dataValue = dataValue - tempDevice.readingRef;
                                                tempDevice.readingOriginal = dataValue;
                                                float unitC = 1.0F;
                                                // Same tonne-based factors as the W9 load frame. For
                                                // example, 1.2 T becomes 11.76 kN.
                                                switch (LoadCellUnit)
                                                {
                                                    case 0:
                                                        tempDevice.unit = "T";
                                                        break;
                                                    case 1:
                                                        unitC = 9.8F;
                                                        tempDevice.unit = "kN";
                                                        break;
                                                    case 2:
                                                        unitC = 1000.0F;
                                                        tempDevice.unit = "kg";
                                                        break;
                                                    case 3:
                                                        unitC = 2204.6226F;
                                                        tempDevice.unit = "lbs";
                                                        break;
                                                }
                                                dataValue = dataValue * unitC;
                                                tempDevice.reading = dataValue;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, CrosbyDataRateUUID))
                                        {
                                            isLastReadFinished = true;
                                            // The data-rate reply is text parsed as an integer.
                                            // Unparseable text leaves dataRate unchanged.
                                            string dataString = ConvertHex(ByteArrayToHexString(e.value));
                                            int dataValue = 0;
                                            if (int.TryParse(dataString, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dataValue))
                                            {
                                                tempDevice.dataRate = dataValue;
                                            }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, CrosbyBatteryCharUUID))
                                        {
                                            // The battery reply is a number in text form. It is
                                            // divided by 1000 and sorted into three bands.
                                            string dataString = ConvertHex(ByteArrayToHexString(e.value));
                                            float dataValue = 0;
                                            if (float.TryParse(dataString, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dataValue))
                                            {
                                                // Example: 2800 becomes 2.8, which gives 100. 2300
                                                // becomes 2.3, which gives 50. 1900 becomes 1.9,
                                                // which stays at 0.
                                                dataValue = (float)(dataValue / 1000.0);
                                                int batteryLevel = 0;
                                                if (dataValue > 2.6)
                                                {
                                                    batteryLevel = 100;
                                                }
                                                else if (dataValue > 2.0 && dataValue <= 2.6)
                                                {
                                                    batteryLevel = 50;
                                                }
                                                tempDevice.batteryLevel = batteryLevel;
                                                // Battery changes use their own callback instead of
                                                // UpdateValueCallback.
                                                BatteryUpdatedCallback(tag, tempDeviceIndex);
                                            }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, CrosbyKeepAliveUUID))
                                        {
                                            // Keep-alive reply: a non-zero parsed value makes the
                                            // handler write one byte back to the same
                                            // characteristic handle through BGLib.
                                            isLastReadFinished = true;
                                            string dataString = ConvertHex(ByteArrayToHexString(e.value));
                                            int dataValue = 0;
                                            if (int.TryParse(dataString, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dataValue))
                                            {
                                                if (dataValue != 0)
                                                {
                                                    byte[] value = { 48};
                                                    // The write command is built for this device's
                                                    // connection and the keep-alive handle, then sent on
                                                    // the shared port.
                                                    byte[] message = bglib.BLECommandATTClientAttributeWrite(tempDevice.connectionIndex, tempCharacteristic.handle, value);
                                                    SendCommandToBGLib(port, message);
                                                }
                                            }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, RFDuinoDataCharUUID) && tempDevice.deviceName.Contains("BlueAngle"))
                                        {
                                            // BlueAngle decoder. A 16-byte payload is decoded when
                                            // AngleSensor is 0, and an 18-byte payload also
                                            // updates the battery and, when AngleSensor is 1, the
                                            // angle. flag records whether an angle was computed.
                                            bool flag = false;
                                            double angleTemp = 0;
                                            // The 16-byte payload carries four big-endian floats,
                                            // q0–q3. RotationAngle chooses which of two atan2
                                            // formulas produces the angle in radians.
                                            if (e.value.Length == 16 && AngleSensor == 0)//quaternion
                                            {
                                                float[] floatTempArray = new float[4];
                                                for (int i1 = 0; i1 < 4; i1++)
                                                {
                                                    // Each four-byte group is reversed so BitConverter
                                                    // reads the big-endian float correctly on a
                                                    // little-endian host.
                                                    byte[] byteArrayTemp = new byte[4] { e.value[4 * i1 + 3], e.value[4 * i1 + 2], e.value[4 * i1 + 1], e.value[4 * i1] };
                                                    float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                    floatTempArray[i1] = floatTemp;
                                                }
                                                float q0 = floatTempArray[0];
                                                float q1 = floatTempArray[1];
                                                float q2 = floatTempArray[2];
                                                float q3 = floatTempArray[3];
                                                // The two formulas pick different rotation axes from
                                                // the same four values. Both return an angle between
                                                // −π and π.
                                                if (RotationAngle == 0)
                                                {
                                                    angleTemp = Math.Atan2(2 * q0 * q1 - 2 * q3 * q2, q3 * q3 - q2 * q2 - q1 * q1 + q0 * q0);
                                                }
                                                else
                                                {
                                                    angleTemp = Math.Atan2(2 * q1 * q2 - 2 * q0 * q3, q3 * q3 - q2 * q2 + q1 * q1 - q0 * q0);
                                                }
                                                flag = true;
                                            }
                                            // The 18-byte payload holds nine big-endian 16-bit
                                            // values. Indexes 1–3 are read as acceleration and
                                            // index 8 as the battery count. The battery updates
                                            // even when the angle from this payload is not used.
                                            if (e.value.Length == 18)//with magnitudes
                                            {
                                                short[] shortTemp = new short[9];
                                                for (int i1 = 0; i1 < 9; i1++)
                                                {
                                                    // The two bytes are swapped to read each big-endian
                                                    // short in host order.
                                                    byte[] byteArrayTemp = new byte[2] { e.value[2 * i1 + 1], e.value[2 * i1] };
                                                    short intTemp = BitConverter.ToInt16(byteArrayTemp, 0);
                                                    shortTemp[i1] = intTemp;
                                                }
                                                int accx = shortTemp[1];
                                                int accy = shortTemp[2];
                                                int accz = shortTemp[3];
                                                int battery = shortTemp[8];
                                                // Same battery bands as the RFDuino frame: exactly
                                                // 1023 gives 90, below 800 gives 10, and anything
                                                // else gives 50.
                                                if (battery == 1023)
                                                {
                                                    tempDevice.batteryLevel = 90;
                                                }
                                                else if (battery < 800)
                                                {
                                                    tempDevice.batteryLevel = 10;
                                                }
                                                else
                                                {
                                                    tempDevice.batteryLevel = 50;
                                                }
                                                // The angle from acceleration uses atan2 of one pair
                                                // of axes or the other, selected by RotationAngle.
                                                // The second form adds a fixed offset in radians
                                                // before conversion.
                                                if (RotationAngle == 0)
                                                {
                                                    angleTemp = Math.Atan2(-accx, accy);
                                                }
                                                else
                                                {
                                                    angleTemp = Math.Atan2(accz, accy) + 4.71238898038469;
                                                }
                                                // Only sensor-fusion mode uses this angle. With
                                                // AngleSensor 0 an 18-byte packet updates the
                                                // battery but not the reading.
                                                if (AngleSensor == 1)//sensor fusion
                                                {
                                                    flag = true;
                                                }
                                            }
                                            if (flag)
                                            {
                                                // From here on the angle is in degrees, and the
                                                // display rules are applied in this order: wrap,
                                                // direction, zero offset, wrap again, round.
                                                angleTemp = angleTemp * 180.0 / Math.PI;
                                                // Brings atan2's range of −180..180 into 0..360. For
                                                // example, −90 becomes 270.
                                                if (angleTemp < 0)
                                                {
                                                    angleTemp += 360.0;
                                                }
                                                // Direction 0 mirrors the angle: 270 becomes 90.
                                                if (RotationDirection == 0)
                                                {
                                                    angleTemp = 360 - angleTemp;
                                                }
                                                // The zero offset is subtracted in degrees and the
                                                // result is wrapped again. For example, 90 − 100 =
                                                // −10, then (−10 + 360) % 360 = 350.
                                                angleTemp -= tempDevice.readingRef;
                                                angleTemp = (angleTemp + 360.0) % 360.0;
                                                // Rounding to 0.1° happens before the change test,
                                                // so sensor noise below that step is never reported.
                                                angleTemp = Math.Round(angleTemp, 1);
                                                // A reading is reported only when it differs from
                                                // the last reported one by more than 0.09, which in
                                                // practice means at least one 0.1° step.
                                                if (Math.Abs(angleTemp - tempDevice.lastReading) > 0.09)
                                                {
                                                    tempDevice.reading = (float)angleTemp;
                                                    tempDevice.readingOriginal = (float)angleTemp;
                                                    tempDevice.unit = "deg";
                                                    tempDevice.lastReading = (float)angleTemp;
                                                    UpdateValueCallback(tag, tempDeviceIndex, null);
                                                }
                                                
                                            }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, DigiPasDataCharUUID))
                                        {
                                            // Dual-axis inclinometer frame of 14 bytes: two
                                            // little-endian Int32 counts at bytes 1–4 and 5–8.
                                            if (e.value.Length == 14)
                                            {
                                                byte[] byteArrayTemp0 = new byte[4] { e.value[1], e.value[2], e.value[3], e.value[4] };
                                                byte[] byteArrayTemp1 = new byte[4] { e.value[5], e.value[6], e.value[7], e.value[8] };
                                                int rawAngleX = BitConverter.ToInt32(byteArrayTemp0, 0);
                                                int rawAngleY = BitConverter.ToInt32(byteArrayTemp1, 0);
                                                // Count to degrees: (count − 30000000) / 1000000. A
                                                // count of 30500000 gives 0.5°, and 29000000 gives
                                                // −1.0°.
                                                float angleX = (float)((rawAngleX - 30000000) / 1000000.0);
                                                float angleY = (float)((rawAngleY - 30000000) / 1000000.0);
                                                tempDevice.unit = "deg";
                                                tempDevice.unit1 = "deg";
                                                // Each axis has its own zero offset. X uses
                                                // readingRef and Y uses readingRef1, and both
                                                // originals stay in degrees.
                                                angleX -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = angleX;
                                                angleY -= tempDevice.readingRef1;
                                                tempDevice.readingOriginal1 = angleY;
                                                // Both axes get the same slope conversion as the
                                                // protractor. For example, 1° gives 0.20944 in/ft,
                                                // 17.4533 mm/m or about 1.75%.
                                                if (AngleUnit == 1)
                                                {
                                                    angleX = angleX * 0.20944F;
                                                    tempDevice.unit = "in/ft";

                                                    angleY = angleY * 0.20944F;
                                                    tempDevice.unit1 = "in/ft";
                                                }
                                                else if (AngleUnit == 2)
                                                {
                                                    angleX = angleX * 17.4533F;
                                                    tempDevice.unit = "mm/m";

                                                    angleY = angleY * 17.4533F;
                                                    tempDevice.unit1 = "mm/m";
                                                }
                                                else if (AngleUnit == 3)
                                                {
                                                    angleX = (float)(Math.Tan(angleX * Math.PI / 180) * 100);
                                                    tempDevice.unit = "%";

                                                    angleY = (float)(Math.Tan(angleY * Math.PI / 180) * 100);
                                                    tempDevice.unit1 = "%";
                                                }
                                                tempDevice.reading = angleX;
                                                tempDevice.reading1 = angleY;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }
                                            
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BoschGLMDataCharUUID) || Enumerable.SequenceEqual(tempCharacteristic.UUID, BoschGLMDataCharUUID2))
                                        {
                                            // A three-byte packet is answered by writing a fixed
                                            // four-byte command back to the same handle. No
                                            // reading is taken from it.
                                            if (e.value.Length == 3)
                                            {
                                                // The command bytes are sent exactly as listed.
                                                byte[] value = { 0xC0, 0x40, 0x00, 0xEE};
                                                byte[] message = bglib.BLECommandATTClientAttributeWrite(tempDevice.connectionIndex, tempCharacteristic.handle, value);
                                                SendCommandToBGLib(port, message);
                                            }
                                            else
                                            {
                                                // A seven-byte packet carries a reading as a
                                                // little-endian Int32 in bytes 2–5.
                                                if(e.value.Length == 7)
                                                {
                                                    byte[] byteArrayTemp = new byte[4] { e.value[2], e.value[3], e.value[4], e.value[5] };
                                                    int tempIntValue = BitConverter.ToInt32(byteArrayTemp, 0);
                                                    // The count is scaled by 0.05 into the base unit,
                                                    // which the metre factor of 1e-3 below shows to be
                                                    // millimetres. A count of 20000 gives 1000 mm.
                                                    float tempFloatValue = (float)(tempIntValue * 0.05);
                                                    tempFloatValue -= tempDevice.readingRef;
                                                    tempDevice.readingOriginal = tempFloatValue;
                                                    // The factor starts at the metre value, so LaserUnit
                                                    // 0 or an unknown unit gives metres. Example: 1000
                                                    // mm is 1 m, 100 cm, about 3.28 ft or 39.37 in.
                                                    float unitCoef = 1E-3F;
                                                    switch (LaserUnit)
                                                    {
                                                        case 0:
                                                            tempDevice.unit = "m";
                                                            break;
                                                        case 1:
                                                            unitCoef = 1E-1F;
                                                            tempDevice.unit = "cm";
                                                            break;
                                                        case 2:
                                                            unitCoef = 3.28084E-3F;
                                                            tempDevice.unit = "ft";
                                                            break;
                                                        case 3:
                                                            unitCoef = 3.937008E-2F;
                                                            tempDevice.unit = "inch";
                                                            break;
                                                    }
                                                    // The offset was subtracted in millimetres, before
                                                    // this unit scaling, so readingRef and
                                                    // readingOriginal stay in millimetres.
                                                    tempFloatValue = tempFloatValue * unitCoef;
                                                    tempDevice.reading = tempFloatValue;
                                                    UpdateValueCallback(tag, tempDeviceIndex, null);
                                                }

                                                // While the laser is marked on, every packet other
                                                // than the three-byte reply schedules the next
                                                // measurement command. This keeps a polling loop
                                                // going at LaserDataRate milliseconds.
                                                if(tempDevice.isLaserOn)
                                                {
                                                    Timer timer1 = null;
                                                    // The one-shot timer sends the command to the same
                                                    // handle and then disposes itself. Turning isLaserOn
                                                    // off stops the loop after the command already
                                                    // scheduled.
                                                    timer1 = new Timer((obj) =>
                                                    {
                                                        byte[] value = { 0xC0, 0x41, 0x00, 0x96 };
                                                        byte[] message = bglib.BLECommandATTClientAttributeWrite(tempDevice.connectionIndex, tempCharacteristic.handle, value);
                                                        SendCommandToBGLib(port, message);
                                                        timer1.Dispose();
                                                    }, null, LaserDataRate, Timeout.Infinite);
                                                }
                                            }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, LeicaLaserDataCharUUID))
                                        {
                                            // Four-byte little-endian float reading, already in
                                            // metres, since LaserUnit 0 applies factor 1.
                                            if (e.value.Length == 4)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                // The offset is subtracted in metres, before unit
                                                // scaling.
                                                float tempFloatValue = BitConverter.ToSingle(byteArrayTemp, 0);
                                                tempFloatValue -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = tempFloatValue;
                                                // Example: 1.5 m becomes 150 cm, about 4.92 ft or
                                                // about 59.06 in. An unknown LaserUnit keeps metres
                                                // and the previous label.
                                                float unitCoef = 1.0f;
                                                switch (LaserUnit)
                                                {
                                                    case 0:
                                                        tempDevice.unit = "m";
                                                        break;
                                                    case 1:
                                                        unitCoef = 1e2f;
                                                        tempDevice.unit = "cm";
                                                        break;
                                                    case 2:
                                                        unitCoef = 3.28084f;
                                                        tempDevice.unit = "ft";
                                                        break;
                                                    case 3:
                                                        unitCoef = 39.37008f;
                                                        tempDevice.unit = "inch";
                                                        break;
                                                }
                                                tempFloatValue = tempFloatValue * unitCoef;
                                                tempDevice.reading = tempFloatValue;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                                
                                                // While the laser is on, the next measurement is
                                                // requested by writing to a separate control
                                                // characteristic, not the data handle.
                                                if (tempDevice.isLaserOn)
                                                {
                                                    // Searches every service for the control
                                                    // characteristic by UUID. The break below leaves
                                                    // only the inner loop, so a control characteristic
                                                    // listed in more than one service schedules one
                                                    // write per service.
                                                    foreach (BLEService tempService2 in tempDevice.services)
                                                    {
                                                        foreach (BLECharacteristic tempCharacteristic2 in tempService2.characteristics)
                                                        {
                                                            if (Enumerable.SequenceEqual(tempCharacteristic2.UUID, LeicaLaserControlCharUUID))
                                                            {
                                                                Timer timer1 = null;
                                                                // The one-shot write of a single control byte fires
                                                                // after LaserDataRate milliseconds. The closure
                                                                // captures the found characteristic's handle.
                                                                timer1 = new Timer((obj) =>
                                                                {
                                                                    byte[] value = { 0x67 };
                                                                    byte[] message = bglib.BLECommandATTClientAttributeWrite(tempDevice.connectionIndex, tempCharacteristic2.handle,value);
                                                                    SendCommandToBGLib(port, message);
                                                                    timer1.Dispose();
                                                                }, null, LaserDataRate, Timeout.Infinite);
                                                                break;
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDTachDataCharUUID))
                                        {
                                            // RPM frame: a float in bytes 0–3 and a button byte at
                                            // 4. No unit conversion is applied.
                                            if (e.value.Length == 5)
                                            {
                                                //read RPM
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte byteTemp = e.value[4];
                                                // Offset subtraction is the only transformation, so
                                                // reading and readingOriginal are equal.
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = floatTemp;
                                                tempDevice.reading = floatTemp;
                                                tempDevice.unit = "rpm";
                                                tempDevice.lastPressed = tempDevice.pressed;
                                                tempDevice.pressed = byteTemp;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BMDThermoDataCharUUID))
                                        {
                                            // Thermometer frame with the same layout and
                                            // Fahrenheit rules as the W12 frame. The button byte
                                            // is read after the conversion.
                                            if (e.value.Length == 5)
                                            {
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = floatTemp;
                                                if (TemperatureUnit == 1)// fahrenheit
                                                {
                                                    // Uses isZeroed to decide whether the value is a
                                                    // difference (×1.8 only) or an absolute temperature
                                                    // (×1.8 + 32).
                                                    if (tempDevice.isZeroed)
                                                    {
                                                        floatTemp = (float)(floatTemp * 1.8);
                                                    }
                                                    else
                                                    {
                                                        floatTemp = (float)(floatTemp * 1.8 + 32);
                                                    }
                                                    tempDevice.unit = "°F";
                                                }
                                                else// celsius
                                                {
                                                    tempDevice.unit = "°C";
                                                }
                                                // Byte 4 becomes the new pressed state.
                                                byte byteTemp2 = e.value[4];
                                                tempDevice.reading = floatTemp;
                                                tempDevice.lastPressed = tempDevice.pressed;
                                                tempDevice.pressed = byteTemp2;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BPRODataCharUUID))
                                        {
                                            // Six-byte frame: a float in bytes 0–3, a mode byte at
                                            // 4 and a button byte at 5.
                                            if (e.value.Length == 6)
                                            {
                                                //read angle
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte byteTemp1 = e.value[5];
                                                byte byteTemp3 = e.value[4];
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = floatTemp;
                                                // Mode 0 is an angle in degrees and gets the
                                                // AngleUnit slope conversions.
                                                if(byteTemp3 == 0)
                                                {
                                                    tempDevice.unit = "deg";
                                                    if (AngleUnit == 1)
                                                    {
                                                        floatTemp = floatTemp * 0.20944F;
                                                        tempDevice.unit = "in/ft";
                                                    }
                                                    else if (AngleUnit == 2)
                                                    {
                                                        floatTemp = floatTemp * 17.4533F;
                                                        tempDevice.unit = "mm/m";
                                                    }
                                                    else if (AngleUnit == 3)
                                                    {
                                                        floatTemp = (float)(Math.Tan(floatTemp * Math.PI / 180) * 100);
                                                        tempDevice.unit = "%";
                                                    }
                                                }
                                                // Mode 1 keeps the value unchanged and labels it
                                                // percent. Other mode values leave the previous unit
                                                // label.
                                                if (byteTemp3 == 1)
                                                {
                                                    tempDevice.unit = "%";
                                                }
                                                tempDevice.reading = floatTemp;
                                                tempDevice.lastPressed = tempDevice.pressed;
                                                tempDevice.pressed = byteTemp1;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, WiMERHF500DataCharUUID))
                                        {
                                            // Five-byte frame: a float in bytes 0–3, shown in
                                            // newtons with only the zero offset applied, and a
                                            // button byte at 4.
                                            if (e.value.Length == 5)
                                            {
                                                //read load cell
                                                byte[] byteArrayTemp = new byte[4] { e.value[0], e.value[1], e.value[2], e.value[3] };
                                                float floatTemp = BitConverter.ToSingle(byteArrayTemp, 0);
                                                byte byteTemp1 = e.value[4];
                                                tempDevice.unit = "N";
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = floatTemp;
                                                tempDevice.reading = floatTemp;
                                                tempDevice.lastPressed = tempDevice.pressed;
                                                tempDevice.pressed = byteTemp1;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                            }

                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, SoundMeterReadingCharUUID))
                                        {
                                            // Every byte of every packet is appended to
                                            // soundMeterData, and an 11-byte packet clears the
                                            // buffer again after it is processed. Packets of other
                                            // lengths therefore accumulate until the next 11-byte
                                            // packet.
                                            for (int i1 = 0; i1 < e.value.Length; i1++)
                                            {
                                                tempDevice.soundMeterData.Add(e.value[i1]);
                                            }
                                            // Only 11-byte packets produce a reading.
                                            if(e.value.Length == 11)
                                            {
                                                // Bytes 4–5 are a big-endian signed 16-bit value in
                                                // tenths of a decibel. For example, 0x02, 0x6C gives
                                                // 620, which is 62.0 dBA.
                                                byte[] byteArrayTemp = new byte[2] { e.value[5], e.value[4] };
                                                Int16 intTemp1 = BitConverter.ToInt16(byteArrayTemp, 0);
                                                float floatTemp = (float)(intTemp1 / 10.0);
                                                tempDevice.unit = "dBA";
                                                floatTemp -= tempDevice.readingRef;
                                                tempDevice.readingOriginal = floatTemp;
                                                tempDevice.reading = floatTemp;
                                                tempDevice.lastPressed = tempDevice.pressed;
                                                // pressed is forced to 0, so this device never
                                                // reports a button press.
                                                tempDevice.pressed = 0;
                                                UpdateValueCallback(tag, tempDeviceIndex, null);
                                                // The buffer is cleared after the callback, so
                                                // listeners can still read the full packet history
                                                // during UpdateValueCallback.
                                                tempDevice.soundMeterData.Clear();                                            
                                            }
                                            break;
                                        }
                                        else if (Enumerable.SequenceEqual(tempCharacteristic.UUID, SylvacDataCharRXUUID))
                                        {
                                            // Only packets whose first byte is one of two fixed
                                            // values are parsed. Any other first byte is ignored.
                                            if (e.value[0] == 0x2B || e.value[0] == 0x2D)
                                            {
                                                // The packet is converted to text and parsed with
                                                // invariant culture. If the parse fails, dataValue
                                                // stays 0 and result is false.
                                                string dataString = ConvertHex(ByteArrayToHexString(e.value));
                                                float dataValue = 0;
                                                bool result = float.TryParse(dataString, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out dataValue);
                                                // unitByte is fixed at 1 and referenceByte at 0, so
                                                // native mode labels inch and pressed is set to 0.
                                                byte unitByte = 1;
                                                byte referenceByte = 0;
                                                if (ReadingUnit == 0)//native
                                                {
                                                    if (unitByte == 0)
                                                    {
                                                        tempDevice.unit = "mm";
                                                    }
                                                    else
                                                    {
                                                        tempDevice.unit = "inch";
                                                    }
                                                }
                                                else if (ReadingUnit == 1)//metric
                                                {
                                                    tempDevice.unit = "mm";
                                                }
                                                else if (ReadingUnit == 2)//imperial
                                                {
                                                    tempDevice.unit = "inch";
                                                }
                                                // The offset is applied before the change test,
                                                // matching the BMD frame handling.
                                                dataValue -= tempDevice.readingRef;
                                                // The non-short-circuit & evaluates both sides. An
                                                // update needs a successful parse and a change of
                                                // more than about 1e-6 from the last reported value.
                                                if (Math.Abs(dataValue - tempDevice.lastReading) > 0.0000009 & result)
                                                {
                                                    tempDevice.reading = dataValue;
                                                    tempDevice.readingOriginal = dataValue;
                                                    tempDevice.lastPressed = tempDevice.pressed;
                                                    tempDevice.pressed = referenceByte;
                                                    tempDevice.lastReading = dataValue;
                                                    UpdateValueCallback(tag, tempDeviceIndex, null);
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (Enumerable.SequenceEqual(tempService.UUID, BatteryServiceUUID))
                            {
                                // Battery Level service: the value is stored only when the event
                                // handle matches the characteristic exactly and its UUID is the
                                // battery level.
                                for (int counter2 = 0; counter2 < tempService.characteristics.Count; counter2++)
                                {
                                    BLECharacteristic tempCharacteristic = tempService.characteristics[counter2];
                                    if (e.atthandle == tempCharacteristic.handle)
                                    {
                                        if (Enumerable.SequenceEqual(tempCharacteristic.UUID, BatteryCharUUID))
                                        {
                                            // A one-byte payload is stored unchanged as the
                                            // battery level. Other lengths are ignored.
                                            if (e.value.Length == 1)
                                            {
                                                tempDevice.batteryLevel = e.value[0];
                                                // Battery updates go through their own callback.
                                                BatteryUpdatedCallback(tag, tempDeviceIndex);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            else if (Enumerable.SequenceEqual(tempService.UUID, TESSBatteryServiceUUID))
                            {
                                // This battery service uses a two-byte payload. Only the first
                                // byte is taken as the level, and the second is not read.
                                for (int counter2 = 0; counter2 < tempService.characteristics.Count; counter2++)
                                {
                                    BLECharacteristic tempCharacteristic = tempService.characteristics[counter2];
                                    if (e.atthandle == tempCharacteristic.handle)
                                    {
                                        if (Enumerable.SequenceEqual(tempCharacteristic.UUID, TESSBatteryCharUUID))
                                        {
                                            if (e.value.Length == 2)
                                            {
                                                // The first byte is stored directly as batteryLevel
                                                // and announced through BatteryUpdatedCallback.
                                                tempDevice.batteryLevel = e.value[0];
                                                BatteryUpdatedCallback(tag, tempDeviceIndex);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception raised while decoding, such as an index past the end of a short
                // packet in a branch without a length check, is passed here with the declaring
                // type's full name and the current method name. The event is then dropped.
                HandleException.FoundException(exception, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace(0).GetFrame(0).GetMethod().Name, true, true);
            }
        }
    }
}
