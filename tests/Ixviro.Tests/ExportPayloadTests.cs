/*
 * Checks the realtime broadcast that MainViewModel sends over a named pipe. Each test opens a
 * server pipe under a unique name, points the view model's PipeClient at it, and calls the private
 * ExportRealtime. Received then reads back one message: a 4-byte network-order length, followed by
 * UTF-8 text made of MultigageRealtimeReadings| and JSON. Readings reduces that JSON to name,
 * value and decimal-digit strings so that whole broadcasts compare as arrays.
 */
using System;
using System.Globalization;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using H.Pipes;
using Ixviro.Common;
using Ixviro.Models;
using Ixviro.ViewModels;
using Newtonsoft.Json.Linq;
using Windows_BLE;
using Xunit;

namespace Ixviro.Tests
{
    [Collection("BasePath")]
    public class ExportPayloadTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID for each instance keeps separate tests from sharing a pipe.
        /// </summary>
        private readonly string pipeName = "Multigage" + Guid.NewGuid().ToString("N");
        private readonly NamedPipeServerStream receiver;
        private readonly ErrorLog log = new ErrorLog();
        private PipeClient<string> client;

        public ExportPayloadTests()
        {
            receiver = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        }

        public void Dispose()
        {
            client?.DisposeAsync();
            receiver.Dispose();
            log.Dispose();
        }

        private MainViewModel Broadcaster(params Gauge[] gauges)
        {
            // Broadcast export with CanWriteRealtimeLog set, so ExportRealtime is allowed to send.
            var main = ViewModelSupport.MainViewModel(new Settings { ExportOption = ExportOptionEnum.Broadcast, DecimalDigit = 100 });
            ViewModelSupport.Set(main, "CanWriteRealtimeLog", true);
            main.client = client = new PipeClient<string>(pipeName);
            main.GaugeRecord = new GaugeRecord();
            foreach (var gauge in gauges) main.GaugeRecord.Gauges.Add(gauge);
            return main;
        }

        private static Gauge Gauge(string name, string model, string unit, PeakHoldMode mode, float last = 0, float min = 0, float max = 0)
        {
            var gauge = (Gauge)FormatterServices.GetUninitializedObject(typeof(Gauge));
            gauge.GaugeName = name;
            gauge.PeakHoldMode = mode;
            gauge.LastReading = last;
            gauge.Min = min;
            gauge.Max = max;
            // A null model leaves the gauge without any device.
            ViewModelSupport.Set(gauge, "_BLEDevice", model == null ? null : new BLEDevice { deviceModel = model, unit = unit });
            return gauge;
        }

        private string Received()
        {
            // Loops because one ReadAsync can return fewer bytes than asked; each read must finish
            // within 5 seconds.
            byte[] Read(int count)
            {
                var data = new byte[count];
                for (int got = 0; got < count;)
                {
                    var read = receiver.ReadAsync(data, got, count - got);
                    Assert.True(read.Wait(5000), "nothing received");
                    got += read.Result;
                }
                return data;
            }
            if (!receiver.IsConnected) Assert.True(receiver.WaitForConnectionAsync().Wait(5000), "no connection");
            // Reads the 4-byte length, converts it from network order, then reads exactly that
            // many bytes of text.
            return Encoding.UTF8.GetString(Read(IPAddress.NetworkToHostOrder(BitConverter.ToInt32(Read(4), 0))));
        }

        private static string[] Readings(string message)
        {
            Assert.StartsWith("MultigageRealtimeReadings|", message);
            // Readings are formatted with the invariant culture so the comparison doesn't depend
            // on the thread culture.
            return JObject.Parse(message.Substring(message.IndexOf('|') + 1))["ReadingExportDetailWrappers"]
                .Select(d => $"{d["GaugeName"]} {((float)d["Reading"]).ToString(CultureInfo.InvariantCulture)} {d["DecimalDigits"]}").ToArray();
        }

        [Fact]
        public void BroadcastSendsEachSensorGaugesHeldReadingWithItsDecimals()
        {
            var main = Broadcaster(
                Gauge("Live", "WiMER1", "mm", PeakHoldMode.None, last: 1.25f, min: -1, max: 2),
                Gauge("High", "WiMER1", "in", PeakHoldMode.Max, last: 1.25f, min: -1, max: 2),
                Gauge("Low", "WiMER1", "in", PeakHoldMode.Min, last: 1.25f, min: -1, max: 2),
                Gauge("Span", "WiMER1", "in", PeakHoldMode.TIR, last: 1.25f, min: -1, max: 2),
                Gauge("Plain", "WiMER1", "in", PeakHoldMode.Real, last: 1.25f),
                Gauge("Vibration", "VibeSense2", "in", PeakHoldMode.None, last: 5),
                Gauge("Empty", null, null, PeakHoldMode.None, last: 5));

            ViewModelSupport.Call(main, "ExportRealtime");

            // With last 1.25, min -1 and max 2: Max sends 2, Min -1, TIR the span 3, and None and
            // Real the last reading. Digits follow the unit (3 for mm, 4 for in), not the setting
            // of 100. The VibeSense2 gauge and the gauge without a device are left out.
            Assert.Equal(new[] { "Live 1.25 3", "High 2 4", "Low -1 4", "Span 3 4", "Plain 1.25 4" }, Readings(Received()));
        }

        [Fact]
        public void BroadcastWaitsHalfASecondAndStaysQuietWhileIxviroHasFocus()
        {
            var gauge = Gauge("Live", "WiMER1", "mm", PeakHoldMode.None, last: 1);
            var main = Broadcaster(gauge);

            ViewModelSupport.Call(main, "ExportRealtime");
            Assert.Equal(new[] { "Live 1 3" }, Readings(Received()));
            gauge.LastReading = 2;
            // An export 400 ms after the previous one is skipped, and so is one while
            // CanWriteRealtimeLog is false; only the last export, with both conditions clear,
            // sends. Received reads messages in order, so getting 4 next shows that 2 and 3 were
            // never sent.
            ViewModelSupport.Set(main, "LastTriggerExport", DateTime.Now.AddMilliseconds(-400));
            ViewModelSupport.Call(main, "ExportRealtime");
            gauge.LastReading = 3;
            ViewModelSupport.Set(main, "LastTriggerExport", DateTime.MinValue);
            ViewModelSupport.Set(main, "CanWriteRealtimeLog", false);
            ViewModelSupport.Call(main, "ExportRealtime");
            gauge.LastReading = 4;
            ViewModelSupport.Set(main, "LastTriggerExport", DateTime.MinValue);
            ViewModelSupport.Set(main, "CanWriteRealtimeLog", true);
            ViewModelSupport.Call(main, "ExportRealtime");

            Assert.Equal(new[] { "Live 4 3" }, Readings(Received()));
        }
    }
}
