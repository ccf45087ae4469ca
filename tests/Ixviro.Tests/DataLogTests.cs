/*
 * Feeds data-log notifications byte by byte into a BLEManager's bglib parser, with no dongle, and
 * checks how a legacy logger's raw samples are collected and decoded. Logger builds a manager with
 * one device on connection 0, whose data-log service holds the raw characteristic at RawHandle.
 * Notify frames a packet index plus sample bytes as an event for that handle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixviro.Common;
using Windows_BLE;
using Xunit;

namespace Ixviro.Tests
{
    public class DataLogTests
    {
        private const byte RawHandle = 0x21;

        private static (BLEManager, BLEDevice) Logger(string model)
        {
            var manager = new BLEManager();
            manager.SetupBGLibCallbacks();
            var device = new BLEDevice { deviceModel = model, connectionIndex = 0, bpLogRate = 3, bpLogEndTime = 1000 };
            // The service's handle range covers RawHandle, which its raw characteristic uses.
            var service = new BLEService { UUID = manager.BMDDataLogServiceUUID, start = 0x20, end = 0x2F };
            service.characteristics.Add(new BLECharacteristic { UUID = manager.BMDDataLogRawCharUUID, handle = RawHandle });
            device.services.Add(service);
            manager.bleDevices.Add(device);
            return (manager, device);
        }

        private static void Notify(BLEManager manager, short packetIndex, byte[] samples)
        {
            // The packet index comes first, as two bytes in BitConverter's machine byte order,
            // followed by the samples.
            var value = BitConverter.GetBytes(packetIndex).Concat(samples).ToArray();
            // The second byte counts the value plus five fixed bytes; the last header byte is the
            // value length.
            var evt = new byte[] { 0x80, (byte)(5 + value.Length), 0x04, 0x05, 0x00, RawHandle, 0x00, 0x01, (byte)value.Length };
            foreach (var b in evt.Concat(value)) manager.bglib.Parse(b);
        }

        [Fact]
        public void LegacyLoggerLogIsDecodedOnceAndExtraPacketsAreIgnored()
        {
            var (manager, device) = Logger("BDLT-1");
            // Seven samples are expected. Packet 0 carries six 3-byte samples (18 bytes); packet 1
            // carries one sample plus 15 zero bytes, also 18. Packet 1 is sent twice, yet the log
            // must be decoded once, keep 7 raw entries, and read -12.345 for every sample, in mm.
            device.bpLogDataLength = 7;
            var logs = new List<List<DataLogReading>>();
            manager.BPDataLogRawDataUpdatedCallback += (tag, index) => logs.Add(manager.bleDevices[index].GetBMDDataLog());

            byte[] sample = { 0x39, 0x30, 0x90 };
            Notify(manager, 0, Enumerable.Repeat(sample, 6).SelectMany(s => s).ToArray());
            Notify(manager, 1, sample.Concat(new byte[15]).ToArray());
            Notify(manager, 1, sample.Concat(new byte[15]).ToArray());

            Assert.Single(logs);
            Assert.Equal(7, device.bmdLogRawData.Count);
            Assert.All(logs[0], r => Assert.Equal(-12.345f, r.PressureReading.Value, 4));
            Assert.Equal("mm", device.bmdLogUnit);
        }
    }
}
