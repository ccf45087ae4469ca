/*
 * Exercises BLEManager through Bled112Fixture: live readings from several sensor types, zeroing,
 * disconnecting, data-log download, FFT requests and settings writes. One zero-all check instead
 * runs on a bare view model. The fixture is shared by every test in the class, so Connect reuses a
 * sensor an earlier test connected, and the zero test toggles its device back. Readings are
 * checked with Step, which accepts any value on an arithmetic grid rather than one exact value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using Ixviro.Models;
using Ixviro.ViewModels;
using Windows_BLE;
using Xunit;

namespace Ixviro.Tests
{
    public class BluetoothJobTests : IClassFixture<Bled112Fixture>
    {
        private readonly Bled112Fixture dongle;
        private BLEManager Manager => dongle.Manager;

        public BluetoothJobTests(Bled112Fixture dongle)
        {
            this.dongle = dongle;
        }

        /// <summary>
        /// Checks that value equals first + step·k for a whole k from 0 to count - 1, within 0.001
        /// of a step, and returns k. For first 1.5, step 0.25 and value 2.0, j is 2 and 2 is
        /// returned; a value of 2.1 fails because j is 2.4.
        /// </summary>
        private static int Step(double value, double first, double step, int count)
        {
            double j = (value - first) / step;
            Assert.True(Math.Abs(j - Math.Round(j)) < 1e-3 && j > -0.5 && j < count - 0.5, value + " is not " + first + " + " + step + " k");
            return (int)Math.Round(j);
        }

        /// <summary>
        /// At each update for index, copies the device's readings and units, and waits up to the
        /// default 5 seconds for count of them. Extra updates can land before the handler is
        /// removed, so only the first count are returned.
        /// </summary>
        private List<(float Reading, string Unit, float Reading1, string Unit1)> Readings(int index, int count)
        {
            var got = new List<(float, string, float, string)>();
            BLEManager.UpdateValueHandler handler = (tag, i, d) =>
            {
                // Updates from other devices connected in the shared fixture are ignored.
                if (i != index) return;
                var device = Manager.bleDevices[i];
                lock (got) got.Add((device.reading, device.unit, device.reading1, device.unit1));
            };
            Manager.UpdateValueCallback += handler;
            try
            {
                Bled112Fixture.Wait(() => { lock (got) return got.Count >= count; }, count + " readings");
            }
            finally
            {
                Manager.UpdateValueCallback -= handler;
            }
            lock (got) return got.Take(count).ToList();
        }

        [Fact]
        public void DialSendsFloatReadingsWithUnit()
        {
            int index = dongle.Connect(1, "BlueDial 01");
            Assert.Equal("BlueDial-02", Manager.bleDevices[index].deviceModel);
            foreach (var r in Readings(index, 3))
            {
                Step(r.Reading, 1.5, 0.25, 20);
                Assert.Equal("mm", r.Unit);
            }
        }

        [Fact]
        public void PressureSensorSendsPressureWithTemperature()
        {
            int index = dongle.Connect(2, "BluePSI 02");
            foreach (var r in Readings(index, 3))
            {
                // Pressure and temperature step together: a pressure of 127.5 is step 11, so the
                // temperature must be step 1, which is 25.78125.
                Assert.Equal(Step(r.Reading, 100, 2.5, 20) % 10, Step(r.Reading1, 25, 0.78125, 10));
                Assert.Equal("psi", r.Unit);
                Assert.Equal("°C", r.Unit1);
            }
        }

        [Fact]
        public void TessSendsInt32PressureScaledToPsi()
        {
            int index = dongle.Connect(3, "BluePSI1103"); // a scan renames TESS-03
            foreach (var r in Readings(index, 3))
            {
                Step(r.Reading, 20, 0.5, 20);
                Assert.Equal("psi", r.Unit);
            }
        }

        [Fact]
        public void SylvacSendsAsciiReadingsAfterOut1()
        {
            int index = dongle.Connect(4, "SY3-04");
            foreach (var r in Readings(index, 3))
            {
                Step(r.Reading, 10, 0.125, 20);
                Assert.Equal("mm", r.Unit);
            }
        }

        [Fact]
        public void ZeroMakesReadingsRelativeUntilToggledBack()
        {
            // Reads once before zeroing so that the device holds a current reading to take as the
            // reference.
            int index = dongle.Connect(1, "BlueDial 01");
            var device = Manager.bleDevices[index];
            Readings(index, 1);
            // ZeroDevice toggles: this call zeroes, and the call in finally un-zeroes, leaving the
            // shared device absolute for other tests.
            Manager.ZeroDevice(index);
            try
            {
                Assert.True(device.isZeroed);
                Step(device.readingRef, 1.5, 0.25, 20);
                float relative = Readings(index, 2).Last().Reading;
                Assert.True(relative < 1.5, relative + " is relative"); // readings stay >= 1.5 unzeroed, and move 0.25 per 200 ms
                // The relative reading plus the reference must land back on the absolute grid.
                Step(relative + device.readingRef, 1.5, 0.25, 20);
            }
            finally
            {
                Manager.ZeroDevice(index);
            }
            Assert.False(device.isZeroed);
            Assert.Equal(0, device.readingRef);
            Step(Readings(index, 2).Last().Reading, 1.5, 0.25, 20);
        }

        [Fact]
        public void ZeroAllPassesOverAGaugeWhoseDeviceIsNotListed()
        {
            // One gauge's device is in bleDevices and one isn't; the command must get past the
            // unlisted one and still clear the listed device's zero and reference.
            var listed = new BLEDevice { isZeroed = true, readingRef = 2.5f };
            var main = (MainViewModel)FormatterServices.GetUninitializedObject(typeof(MainViewModel));
            main.bleDevices = new ObservableCollection<BLEDevice> { listed };
            main.GaugeRecord = new GaugeRecord();
            foreach (var device in new[] { new BLEDevice(), listed })
            {
                var gauge = (Gauge)FormatterServices.GetUninitializedObject(typeof(Gauge));
                ViewModelSupport.Set(gauge, "_BLEDevice", device);
                main.GaugeRecord.Gauges.Add(gauge);
            }
            // With AllGaugesZeroed true, the command is expected to clear zeroing rather than set
            // it.
            ViewModelSupport.Set(main, "AllGaugesZeroed", true);
            ViewModelSupport.Call(main, "ExecuteZeroAllGaugesCommand", (object)null);
            Assert.False(listed.isZeroed);
            Assert.Equal(0, listed.readingRef);
        }

        [Fact]
        public void DisconnectRemovesTheDevice()
        {
            int index = dongle.Connect(3, "BluePSI1103");
            // The mark is taken before disconnecting so that WaitPrinted matches only output
            // printed after this call; removed stays -1 until the callback reports an index.
            int mark = dongle.Mark, removed = -1;
            BLEManager.DeviceDisconnectedHandler handler = (tag, i) => removed = i;
            Manager.DeviceDisconnectCallback += handler;
            try
            {
                Manager.BLEDisconnect(index);
                Bled112Fixture.Wait(() => removed >= 0, "DeviceDisconnectCallback");
            }
            finally
            {
                Manager.DeviceDisconnectCallback -= handler;
            }
            Assert.Equal(index, removed);
            Assert.Equal(-1, dongle.Index("BluePSI1103"));
            // The process prints the name TESS-03, not the name the manager lists.
            dongle.WaitPrinted(mark, "disconnected TESS-03");
        }

        /// <summary>
        /// Sensor 2 logs 25 pressures from 50 in steps of 10, with temperatures from 25 in steps of
        /// 0.78125; sensor 1 logs 14 readings from -0.5 in steps of 0.125. Timestamps rise by one
        /// second per entry.
        /// </summary>
        [Theory]
        [InlineData(2, "BluePSI 02", 25, 50, 10)]
        [InlineData(1, "BlueDial 01", 14, -0.5, 0.125)]
        public void DataLogIsDownloadedAndDecoded(int sensor, string name, int count, double first, double step)
        {
            int index = dongle.Connect(sensor, name);
            // as ExecuteShowDataLogReadingsCommand does: the main view model decodes the downloaded log
            var main = (MainViewModel)FormatterServices.GetUninitializedObject(typeof(MainViewModel));
            main.bleManagers = new ObservableCollection<BLEManager> { Manager };
            // Binds the view model's private handler so the download is decoded by that method;
            // DataLogs turning non-null marks decoding as finished.
            var handler = (BLEManager.BPDataLogRawDataUpdatedHandler)Delegate.CreateDelegate(typeof(BLEManager.BPDataLogRawDataUpdatedHandler), main, "BLEManager_BPDataLogRawDataUpdatedCallback");
            Manager.BPDataLogRawDataUpdatedCallback += handler;
            try
            {
                // The raw list is cleared before the request so only this download is decoded.
                Manager.BPLogResetRawDataList(index);
                Manager.BPLogRequestData(index);
                Bled112Fixture.Wait(() => main.DataLogs != null, "data log");
            }
            finally
            {
                Manager.BPDataLogRawDataUpdatedCallback -= handler;
            }
            var log = main.DataLogs;
            Assert.Equal(count, log.Count);
            for (int i = 0; i < count; i++)
            {
                Assert.Equal(first + step * i, log[i].PressureReading.Value, 3);
                Assert.Equal(1700000001.0 + i, log[i].TimeStamp, 3);
                if (sensor == 2) Assert.Equal(25 + 0.78125 * i, log[i].TemperatureReading.Value, 3);
            }
        }

        [Fact]
        public void VibeSenseRequestGivesTheFFTReading()
        {
            int index = dongle.Connect(5, "VibeSense 05");
            var done = new ManualResetEventSlim();
            BLEManager.CalculateFFTHandler handler = (tag, i) => done.Set();
            Manager.CalculateFFTCallback += handler;
            try
            {
                Manager.VibeSenseResetRawDataList(index);
                Manager.VibeSenseRequestData(index);
                Assert.True(done.Wait(5000), "CalculateFFTCallback");
            }
            finally
            {
                Manager.CalculateFFTCallback -= handler;
            }
            var device = Manager.bleDevices[index];
            // The axis maxima are 1000, 500 and 250 counts at 2048 counts per g, the scale
            // FFTTests uses; the reported reading is rmsA, in g.
            Assert.Equal(125, device.fft.peakFrequency, 3);
            Assert.Equal(1000 / 2048.0, device.fft.maxValueDX, 2);
            Assert.Equal(500 / 2048.0, device.fft.maxValueDY, 2);
            Assert.Equal(250 / 2048.0, device.fft.maxValueDZ, 2);
            Assert.Equal(0.3956, device.reading, 3);
            Assert.Equal(device.fft.rmsA, device.reading, 5);
            Assert.Equal("g", device.unit);
        }

        [Fact]
        public void SettingsWriteReachesTheSensor()
        {
            int index = dongle.Connect(1, "BlueDial 01");
            int mark = dongle.Mark;
            // Picks a rate different from the current one (5 unless it is already 5) so the
            // read-back can only pass through this write.
            byte rate = (byte)(Manager.bleDevices[index].dataRate == 5 ? 4 : 5);
            Manager.BLEWriteToDevice(index, Manager.BMDDataRateUUID, new[] { rate });
            // For rate 4 the expected line ends in the UUID's hyphenated hex, then " 04".
            dongle.WaitPrinted(mark, "write BlueDial 01 " + BitConverter.ToString(Manager.BMDDataRateUUID) + " 0" + rate);
            Manager.BLEReadCharacteristic(index, Manager.BMDDataRateUUID);
            Bled112Fixture.Wait(() => Manager.bleDevices[index].dataRate == rate, "data rate read back");
        }
    }
}
