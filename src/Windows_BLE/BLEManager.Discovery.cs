/*
 * Builds a per-connection picture of a BLE peripheral's GATT layout from BGLib ATT client events
 * and then drives that connection through its setup stages. Group-found events add services with
 * their handle ranges and set the device's deviceType. Find-information events file each found
 * attribute under the service whose range covers its handle. Procedure-completed events advance a
 * per-device stage kept in deviceState: one find-information request per service, then
 * subscription and start-up writes to recognised characteristics, then a device-information
 * request on a background thread. Every handler matches devices by comparing connectionIndex with
 * the event's connection, and logs exceptions through HandleException instead of rethrowing them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Bluegiga.BLE.Events.ATTClient;
using Ixviro.Common;
using Ixviro.SoftwareLog;

namespace Windows_BLE 
{
    public partial class BLEManager:BindableBase
    {
        /// <summary>
        /// Records one discovered service for each device whose connectionIndex equals the event's
        /// connection, and classifies that device by the service UUID. The blocks below are
        /// independent ifs, so when a device reports services from different groups, the service
        /// reported last decides deviceType. A UUID that is in no list leaves deviceType unchanged.
        /// Example: a Bosch service sets 4, and a later VibeSense service on the same connection
        /// changes it to 7.
        /// </summary>
        public void ATTClientGroupFoundEvent(object sender, GroupFoundEventArgs e)
        {
            try
            {
                string responseString = string.Format("service found: connection={0}, start={1}, end={2}" + Environment.NewLine,
                    e.connection, e.start, e.end);

                // There is no break after a match, so every device entry sharing this connection
                // index gets its own copy of the service.
                for (int i = 0; i < bleDevices.Count; i++)
                {
                    BLEDevice tempDevice = bleDevices[i];
                    if (tempDevice.connectionIndex != e.connection)
                        continue;

                    // start and end bound the handle range that ATTClientFindInformationFoundEvent
                    // uses to place attributes and that the find-information request in
                    // ATTClientProcedureCompletedEvent searches. Services are appended in event
                    // order, which is also the order in which both later steps walk them.
                    BLEService tempService = new BLEService();
                    tempService.UUID = e.uuid;
                    tempService.start = e.start;
                    tempService.end = e.end;
                    tempDevice.services.Add(tempService);

                    // SequenceEqual compares the UUID arrays by content; plain equality on arrays
                    // would only compare references.
                    if (
                        e.uuid.SequenceEqual(BeanDataServiceUUID) ||
                        e.uuid.SequenceEqual(RFDuinoDataServiceUUID)
                        )
                    {
                        tempDevice.deviceType = 0;
                    }

                    if (
                        e.uuid.SequenceEqual(BMDDataServiceUUID) ||
                        e.uuid.SequenceEqual(BMDProtractorServiceUUID) ||
                        e.uuid.SequenceEqual(BMDPressureDataServiceUUID) ||
                        e.uuid.SequenceEqual(BMDPressureDataLogServiceUUID) ||
                        e.uuid.SequenceEqual(BMDW5DataServiceUUID) ||
                        e.uuid.SequenceEqual(BMDW9DataServiceUUID) ||
                        e.uuid.SequenceEqual(BMDTachDataServiceUUID) ||
                        e.uuid.SequenceEqual(BMDThermoDataServiceUUID) ||
                        e.uuid.SequenceEqual(BPRODataServiceUUID) ||
                        e.uuid.SequenceEqual(WiMERHF500DataServiceUUID) ||
                        e.uuid.SequenceEqual(BluePotDataServiceUUID) ||
                        e.uuid.SequenceEqual(BMDW11DataServiceUUID) ||
                        e.uuid.SequenceEqual(BMDW10DataServiceUUID) ||
                        e.uuid.SequenceEqual(BMDDataLogServiceUUID) ||
                        e.uuid.SequenceEqual(BMDW12DataServiceUUID) ||
                        e.uuid.SequenceEqual(BMDBLEndicatorDataServiceUUID) ||
                        e.uuid.SequenceEqual(SoundMeterServiceUUID)
                        )
                    {
                        tempDevice.deviceType = 1;
                    }

                    if (e.uuid.SequenceEqual(TESSDataServiceUUID))
                    {
                        tempDevice.deviceType = 2;
                    }

                    if (e.uuid.SequenceEqual(CrosbyDataServiceUUID))
                    {
                        tempDevice.deviceType = 3;
                    }

                    if (e.uuid.SequenceEqual(BoschGLMDataServiceUUID) ||
                        e.uuid.SequenceEqual(BoschGLMDataServiceUUID2) ||
                        e.uuid.SequenceEqual(LeicaLaserDataServiceUUID)
                        )
                    {
                        tempDevice.deviceType = 4;
                    }

                    if (e.uuid.SequenceEqual(DigiPasDataServiceUUID))
                    {
                        tempDevice.deviceType = 5;
                    }

                    if (e.uuid.SequenceEqual(SylvacDataServiceUUID))
                    {
                        tempDevice.deviceType = 6;
                    }

                    if (e.uuid.SequenceEqual(VibeSenseServiceUUID))
                    {
                        tempDevice.deviceType = 7;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the declaring type's full name and this method's
                // name rather than propagated to whoever raised the event.
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }

        /// <summary>
        /// Attaches each found attribute to a service of the device on the same connection. It
        /// picks the first service, in list order, whose inclusive start..end range holds the
        /// attribute handle. Example: with services 1..5 and 6..12, handle 8 fails the first range
        /// and lands in the second. An attribute whose UUID is none of the four two-byte values
        /// below becomes a new characteristic. The 0x02,0x29 one instead supplies handle_ccc, and
        /// the other three are dropped.
        /// </summary>
        public void ATTClientFindInformationFoundEvent(object sender, FindInformationFoundEventArgs e)
        {
            try
            {
                string responseString = string.Format("characteristics found: connection={0}, handle={1},uuid=[{2}]" + Environment.NewLine,
                    e.connection, e.chrhandle, ByteArrayToHexString(e.uuid));

                // Every device entry with this connection is processed, each against its own
                // service list.
                for (int i = 0; i < bleDevices.Count; i++)
                {
                    BLEDevice tempDevice = bleDevices[i];
                    if (tempDevice.connectionIndex == e.connection)
                    {
                        for (int j = 0; j < tempDevice.services.Count; j++)
                        {
                            BLEService tempService = tempDevice.services[j];

                            // Both bounds are inclusive, so an attribute at exactly start or end
                            // still belongs to the service.
                            if ((e.chrhandle >= tempService.start) && (e.chrhandle <= tempService.end))
                            {
                                if (
                                    !e.uuid.SequenceEqual(new byte[] { 0x02, 0x29 }) &&
                                    !e.uuid.SequenceEqual(new byte[] { 0x03, 0x28 }) &&
                                    !e.uuid.SequenceEqual(new byte[] { 0x00, 0x28 }) &&
                                    !e.uuid.SequenceEqual(new byte[] { 0x01, 0x29 })
                                    )
                                {
                                    BLECharacteristic tempCharacteristic = new BLECharacteristic();
                                    tempCharacteristic.UUID = e.uuid;
                                    tempCharacteristic.handle = e.chrhandle;
                                    tempService.characteristics.Add(tempCharacteristic);
                                    // The break stops after the first matching service, so within
                                    // one device the attribute is filed in only one service.
                                    break;
                                }
                                else if (e.uuid.SequenceEqual(new byte[] { 0x02, 0x29 }))
                                {
                                    // Takes the most recently added characteristic of this service
                                    // as the owner of this descriptor. handle_ccc is the handle
                                    // that ATTClientProcedureCompletedEvent later writes
                                    // subscription values to.
                                    BLECharacteristic tempCharacteristic = tempService.characteristics.Last();
                                    tempCharacteristic.handle_ccc = e.chrhandle;
                                    break;
                                }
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

        /// <summary>
        /// Advances the setup of the device on the finished procedure's connection by one stage per
        /// completion event, using deviceState as the stage marker. Each stage sends further
        /// commands, and the stage only moves on when another completion event for this connection
        /// arrives. Example with three services: completions one to three send find-information for
        /// services 0, 1 and 2, and the third also switches to STATE_FINDING_ATTRIBUTES. Completion
        /// four writes the subscriptions and moves to STATE_UPDATING_INFORMATION. Completion five
        /// starts the information request and moves to STATE_LISTENING_MEASUREMENTS.
        /// </summary>
        public void ATTClientProcedureCompletedEvent(object sender, ProcedureCompletedEventArgs e)
        {
            try
            {
                string responseString = string.Format("ATTClientProcedureCompletedEvent: connection={0}, handle={1}" + Environment.NewLine,
                    e.connection, e.chrhandle);

                int tempDeviceIndex = -1;

                // Returns early on an empty list, because reading bleDevices[0] below would throw.
                if (!bleDevices.Any())
                    return;
                BLEDevice tempDevice = bleDevices[0];
                for (int i = 0; i < bleDevices.Count; i++)
                {
                    tempDevice = bleDevices[i];
                    if (tempDevice.connectionIndex == e.connection)
                    {
                        tempDeviceIndex = i;
                        break;
                    }
                }

                // tempDevice holds the last entry checked even when none matched, so this index
                // check is what stops events for unknown connections from being processed.
                if (tempDeviceIndex == -1)
                    return;

                // Any other state, including STATE_LISTENING_MEASUREMENTS, falls through every
                // branch and the event is ignored.
                if (tempDevice.deviceState == STATE_FINDING_SERVICES)
                {
                    for (int i = 0; i < tempDevice.services.Count; i++)
                    {
                        BLEService tempService = tempDevice.services[i];
                        if (!tempService.discoveryCompleted)
                        {
                            // Only the first service not yet flagged is queried per event, so
                            // find-information requests go out one at a time.
                            byte[] cmd = bglib.BLECommandATTClientFindInformation(e.connection, tempService.start, tempService.end);
                            SendCommandToBGLib(port, cmd);
                            // The flag is set when the request is sent, not when its results
                            // arrive, so discoveryCompleted means the query has been issued.
                            tempService.discoveryCompleted = true;
                            break;
                        }
                    }
                    // The re-scan runs after the flag update, so the event that queries the last
                    // service also switches the state. With no services at all, the state moves on
                    // at once and no query is sent.
                    bool allServicesDiscovered = true;

                    for (int i = 0; i < tempDevice.services.Count; i++)
                    {
                        BLEService tempService = tempDevice.services[i];
                        if (!tempService.discoveryCompleted)
                        {
                            allServicesDiscovered = false;
                            break;
                        }
                    }
                    if (allServicesDiscovered)
                        tempDevice.deviceState = STATE_FINDING_ATTRIBUTES;
                }
                else if (tempDevice.deviceState == STATE_FINDING_ATTRIBUTES)
                {
                    // Only services whose UUID is in this list are examined; characteristics of
                    // any other service get no writes.
                    for (int i = 0; i < tempDevice.services.Count; i++)
                    {
                        BLEService tempService = tempDevice.services[i];
                        if (tempService.UUID.SequenceEqual(BeanDataServiceUUID) ||
                            tempService.UUID.SequenceEqual(BMDDataServiceUUID) ||
                            tempService.UUID.SequenceEqual(TESSDataServiceUUID) ||
                            tempService.UUID.SequenceEqual(RFDuinoDataServiceUUID) ||
                            tempService.UUID.SequenceEqual(HeartRateServiceUUID) ||
                            tempService.UUID.SequenceEqual(BMDW9DataServiceUUID) ||
                            tempService.UUID.SequenceEqual(BMDW5DataServiceUUID) ||
                            tempService.UUID.SequenceEqual(CrosbyDataServiceUUID) ||
                            tempService.UUID.SequenceEqual(DigiPasDataServiceUUID) ||
                            tempService.UUID.SequenceEqual(BoschGLMDataServiceUUID) ||
                            tempService.UUID.SequenceEqual(BoschGLMDataServiceUUID2) ||
                             tempService.UUID.SequenceEqual(LeicaLaserDataServiceUUID) ||
                            tempService.UUID.SequenceEqual(BMDProtractorServiceUUID) ||
                            tempService.UUID.SequenceEqual(BMDPressureDataServiceUUID) ||
                            tempService.UUID.SequenceEqual(VibeSenseServiceUUID) ||
                            tempService.UUID.SequenceEqual(BMDTachDataServiceUUID) ||
                            tempService.UUID.SequenceEqual(BMDThermoDataServiceUUID) ||
                            tempService.UUID.SequenceEqual(BPRODataServiceUUID) ||
                            tempService.UUID.SequenceEqual(WiMERHF500DataServiceUUID) ||
                            tempService.UUID.SequenceEqual(SylvacDataServiceUUID) ||
                            tempService.UUID.SequenceEqual(BluePotDataServiceUUID) ||
                             tempService.UUID.SequenceEqual(BMDPressureDataLogServiceUUID) ||
                             tempService.UUID.SequenceEqual(BMDW11DataServiceUUID) ||
                             tempService.UUID.SequenceEqual(BMDW10DataServiceUUID) ||
                             tempService.UUID.SequenceEqual(BMDDataLogServiceUUID)||
                             tempService.UUID.SequenceEqual(BMDW12DataServiceUUID)||
                             tempService.UUID.SequenceEqual(BMDBLEndicatorDataServiceUUID)||
                             tempService.UUID.SequenceEqual(SoundMeterServiceUUID)
                            )
                        {
                            // Characteristics are handled in the order
                            // ATTClientFindInformationFoundEvent added them, and one
                            // characteristic can match several of the checks below.
                            for (int j = 0; j < tempService.characteristics.Count; j++)
                            {
                                BLECharacteristic tempCharacteristic = tempService.characteristics[j];
                                    // For these data characteristics, 01 00 is written to the
                                    // descriptor handle recorded in handle_ccc. Under the GATT
                                    // client characteristic configuration rules, that value turns
                                    // notifications on.
                                    if (tempCharacteristic.UUID.SequenceEqual(BeanDataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDDataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDPressureDataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDPressureDataLogRawCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDPressureDataLogStatusCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDProtractorCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(TESSDataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(RFDuinoDataCharUUID) ||
                                         tempCharacteristic.UUID.SequenceEqual(HeartRateCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDW5DataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDW9DataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(CrosbyDataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(DigiPasDataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(VibeSenseRawDataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDTachDataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDThermoDataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BPRODataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(WiMERHF500DataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(SylvacDataCharRXUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BluePotDataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDW11DataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDW10DataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDDataLogRawCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDDataLogStatusCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDW12DataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(BMDBLEndicatorDataCharUUID) ||
                                        tempCharacteristic.UUID.SequenceEqual(SoundMeterReadingCharUUID) 
                                        )
                                    {
                                        byte[] cmd = bglib.BLECommandATTClientAttributeWrite(e.connection, tempCharacteristic.handle_ccc, new byte[] { 0x01, 0x00 });
                                        SendCommandToBGLib(port, cmd);
                                    }
                                    // Added for reading measurement data of Laser
                                    if (tempCharacteristic.UUID.SequenceEqual(BoschGLMDataCharUUID)||
                                        tempCharacteristic.UUID.SequenceEqual(BoschGLMDataCharUUID2))
                                    {
                                        // The Bosch characteristics get 02 00 instead, the
                                        // configuration value that turns indications on rather
                                        // than notifications.
                                        byte[] cmd = bglib.BLECommandATTClientAttributeWrite(e.connection, tempCharacteristic.handle_ccc, new byte[] { 0x02, 0x00 });
                                        SendCommandToBGLib(port, cmd);
                                        // When the device's isLaserOn flag is set, a one-shot
                                        // timer writes a fixed byte sequence to the
                                        // characteristic's value handle 500 ms after the
                                        // configuration write was sent.
                                        if (tempDevice.isLaserOn)
                                        {
                                            Timer timerOff = null;
                                            // A period of -1 makes the timer fire once, on a
                                            // thread-pool thread. The callback disposes it through
                                            // the captured variable, and the null-conditional
                                            // covers a callback that runs before timerOff is
                                            // assigned. This lambda also reassigns the outer cmd
                                            // variable.
                                            timerOff = new Timer((obj) =>
                                            {
                                                byte[] send = new byte[] { 0xC0, 0x41, 0x00, 0x96 }; // Stop Condition
                                                cmd = bglib.BLECommandATTClientAttributeWrite(tempDevice.connectionIndex, tempCharacteristic.handle, send);
                                                SendCommandToBGLib(port, cmd);
                                                timerOff?.Dispose();
                                            }, null, 500, -1);
                                        }
                                    }
                                // The Leica data characteristic is configured with 02 00 like the
                                // Bosch ones, but has no timed write.
                                if (tempCharacteristic.UUID.SequenceEqual(LeicaLaserDataCharUUID))
                                {
                                    byte[] cmd = bglib.BLECommandATTClientAttributeWrite(e.connection, tempCharacteristic.handle_ccc, new byte[] { 0x02, 0x00 });
                                    SendCommandToBGLib(port, cmd);
                                }
                                // Nothing is written to the control characteristic straight away.
                                // Only the delayed single-byte write happens, and only when
                                // isLaserOn is set.
                                if (tempCharacteristic.UUID.SequenceEqual(LeicaLaserControlCharUUID))
                                {
                                    if (tempDevice.isLaserOn)
                                    {
                                        Timer timerOff = null;
                                        timerOff = new Timer((obj) =>
                                        {
                                            byte[] send = new byte[] { 0x67 }; // Stop Condition
                                            byte[] cmd = bglib.BLECommandATTClientAttributeWrite(tempDevice.connectionIndex, tempCharacteristic.handle, send);
                                            SendCommandToBGLib(port, cmd);
                                            timerOff?.Dispose();
                                        }, null, 500, -1);
                                    }
                                }
                                    // Added for reading measurement data of Sylvac Dial
                                    if (tempCharacteristic.UUID.SequenceEqual(SylvacDataCharTXUUID))
                                    {
                                        // Uses the write-command builder on the value handle
                                        // itself, not on handle_ccc, and sends a fixed five-byte
                                        // sequence.
                                        byte[] cmd = bglib.BLECommandATTClientWriteCommand(e.connection, tempCharacteristic.handle, new byte[] { 0x4f,0x55,0x54,0x31,0x0D });
                                        SendCommandToBGLib(port, cmd);
                                    }
                                    // Added for request measurement of BMD SoundMeter
                                    if (tempCharacteristic.UUID.SequenceEqual(SoundMeterControlCharUUID))
                                    {
                                        // Same pattern as the Sylvac case, with a fixed four-byte
                                        // sequence written to the control characteristic's value
                                        // handle.
                                        byte[] cmd = bglib.BLECommandATTClientWriteCommand(e.connection, tempCharacteristic.handle, new byte[] { 0xd5, 0xfc,0x11, 0x0D });
                                        SendCommandToBGLib(port, cmd);
                                    }
                            }
                        }
                    }
                    // Set unconditionally after the loop, even if no service matched, so the next
                    // completion event on this connection runs the information stage.
                    tempDevice.deviceState = STATE_UPDATING_INFORMATION;
                }
                else if (tempDevice.deviceState == STATE_UPDATING_INFORMATION)
                {
                    // RequestDeviceInformation runs on a new thread, so this event handler returns
                    // without waiting for it.
                    Thread thread = new Thread(() =>
                     {
                         RequestDeviceInformation(tempDevice);
                     });
                    thread.Start();
                    // The state changes right after Start without waiting for the thread, so later
                    // completion events on this connection match no branch.
                    tempDevice.deviceState = STATE_LISTENING_MEASUREMENTS;
                }
            }
            catch (Exception ex)
            {
                // Same logging path as the other two handlers; a failure part-way leaves
                // deviceState at whatever it was last set to.
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name, true, true);
            }
        }
    }
}
