/*
 * Starts Bled112.exe under mono and takes the first line it prints as a device path. It opens that
 * path as the SerialPort that a BLEManager uses, so tests drive the manager through that process.
 * Every later line the process prints is collected for WaitPrinted. A pump thread raises the
 * port's data-received event whenever bytes are waiting. The constructor wires the manager and
 * returns only once it reports a connection limit of 8 with an empty command queue; after that,
 * Connect joins sensors by filling the scan lists and waiting for the all-connected callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;
using Ixviro.Common;
using Windows_BLE;
using Xunit;

namespace Ixviro.Tests
{
    public sealed class Bled112Fixture : IDisposable
    {
        /// <summary>
        /// Flags for the private instance fields and methods of Mono's SerialPort types and of
        /// BLEManager, all reached by reflection.
        /// </summary>
        private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
        private readonly Process standIn;
        /// <summary>
        /// Never opened through its own Open; Attach installs a stream and marks the port open
        /// through private fields.
        /// </summary>
        private readonly SerialPort port = new SerialPort();
        private Thread pump;
        /// <summary>
        /// Lines printed after the path, appended by a background reader thread, so every access
        /// locks the list.
        /// </summary>
        private readonly List<string> lines = new List<string>();
        /// <summary>
        /// Volatile because the pump loop reads it on another thread; Dispose clears it to end that
        /// loop.
        /// </summary>
        private volatile bool running = true;
        public readonly BLEManager Manager = new BLEManager();

        [DllImport("libc")] private static extern int open(string path, int flags);

        /// <summary>
        /// Bled112.exe is looked for five directories above the test output folder, under a bin
        /// folder named like that folder's parent. If reading the path or attaching throws, Dispose
        /// kills the process before the exception continues.
        /// </summary>
        public Bled112Fixture()
        {
            var dir = Path.GetDirectoryName(new Uri(typeof(Bled112Fixture).Assembly.CodeBase).LocalPath);
            var exe = Path.GetFullPath(Path.Combine(dir, "..", "..", "..", "..", "..", "stubs", "Bled112", "bin", new DirectoryInfo(dir).Parent.Name, "net48", "Bled112.exe"));
            // The path is quoted so one with spaces reaches mono as a single argument, and stdout
            // is redirected so the path line can be read here.
            standIn = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, RedirectStandardOutput = true });
            try
            {
                Attach(standIn.StandardOutput.ReadLine());
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        private void Attach(string path)
        {
            // Drains the rest of the process output into lines until the stream ends.
            new Thread(() => { string line; while ((line = standIn.StandardOutput.ReadLine()) != null) lock (lines) lines.Add(line); }) { IsBackground = true }.Start();
            // Mono's SerialPort.Open fails on a pty (DTR ioctl) and never raises DataReceived: open the path with libc and pump the event.
            var stream = FormatterServices.GetUninitializedObject(typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream"));
            stream.GetType().GetField("fd", Private).SetValue(stream, open(path, 0x102)); // O_RDWR | O_NOCTTY
            // A timeout of -1 lets reads and writes on the stream wait without limit.
            stream.GetType().GetField("read_timeout", Private).SetValue(stream, -1);
            stream.GetType().GetField("write_timeout", Private).SetValue(stream, -1);
            // Setting the stream and is_open makes the port usable without calling Open.
            typeof(SerialPort).GetField("stream", Private).SetValue(port, stream);
            typeof(SerialPort).GetField("is_open", Private).SetValue(port, true);
            var onData = typeof(SerialPort).GetMethod("OnDataReceived", Private, null, new[] { typeof(SerialDataReceivedEventArgs) }, null);
            // One event-args object for SerialData.Chars is built here and reused for every raised
            // event.
            var chars = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), Private, null, new object[] { SerialData.Chars }, null);
            // Polls every 2 ms and raises OnDataReceived whenever bytes are waiting, until running
            // goes false.
            pump = new Thread(() => { while (running) if (port.BytesToRead > 0) onData.Invoke(port, new[] { chars }); else Thread.Sleep(2); }) { IsBackground = true };
            pump.Start();

            // as ExecuteSearchComPortCommand does, with the settings' reading unit Metric
            Manager.port = port;
            Manager.SetupComPort();
            Manager.SetupBGLibCallbacks();
            // Empty handlers give each callback a subscriber before any event arrives; tests add
            // and remove their own handlers on top of these.
            Manager.DeviceConnectionCallback += (tag, index) => { };
            Manager.UpdateValueCallback += (tag, index, device) => { };
            Manager.CalculateFFTCallback += (tag, index) => { };
            Manager.DeviceDisconnectCallback += (tag, index) => { };
            Manager.RSSIUpdatedCallback += (tag, index) => { };
            Manager.BatteryUpdatedCallback += (tag, index) => { };
            Manager.ConnectionLimitUpdatedCallback += tag => { };
            Manager.AllDeviceConnectedCallback += () => { };
            // Fresh lists and counters, with the limit at 0 so that the wait below can only pass
            // on the limit the dongle reports.
            Manager.bleDevices = new List<BLEDevice>();
            Manager.tag = 1;
            Manager.connectedSensorCount = 0;
            Manager.connectionLimit = 0;
            Manager.BLEGetConnectionLimit();
            Manager.ReadingUnit = (int)ReadingUnitEnum.Metric;
            Manager.SetTimer();
            // Ready means the reported limit of 8 has arrived and the manager's command queue has
            // drained.
            Wait(() => Manager.connectionLimit == 8 && Manager.commands.IsEmpty, "dongle attached");
            Thread.Sleep(100);
        }

        /// <summary>
        /// Polls every 10 ms up to the timeout, then evaluates the condition once more for the
        /// assertion, so one that turns true right at the deadline still passes.
        /// </summary>
        public static void Wait(Func<bool> condition, string what, int milliseconds = 5000)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.ElapsedMilliseconds < milliseconds) Thread.Sleep(10);
            Assert.True(condition(), "timed out: " + what);
        }

        /// <summary>
        /// Count of lines collected so far; pass it to WaitPrinted to match only lines printed
        /// after this moment.
        /// </summary>
        public int Mark { get { lock (lines) return lines.Count; } }

        public void WaitPrinted(int mark, string line)
        {
            Wait(() => { lock (lines) return lines.Skip(mark).Contains(line); }, "stand-in printing " + line);
        }

        /// <summary>
        /// Gives -1 when no listed device has that name.
        /// </summary>
        public int Index(string name)
        {
            return Manager.bleDevices.FindIndex(d => d.deviceName == name);
        }

        /// <summary>
        /// Returns at once when the name is already listed, so tests sharing this fixture reuse one
        /// connection. Otherwise the address is added to the scan lists only if it is absent, and
        /// the method waits up to 8 seconds for AllDeviceConnectedCallback. The handler is removed
        /// in finally so that later connections don't signal this event.
        /// </summary>
        public int Connect(int sensor, string name)
        {
            if (Index(name) >= 0) return Index(name);
            // Sensor 3 gives "03 11 22 33 44 55 ", so each sensor number keeps its own address.
            var address = "0" + sensor + " 11 22 33 44 55 ";
            if (!Manager.addressList.Contains(address)) // as a scan fills its lists
            {
                // The four lists run in parallel, so each gets one entry at the same position.
                Manager.addressList.Add(address);
                Manager.loadCellList.Add(false);
                typeof(BLEManager).GetMethod("deviceListAddCallback", Private).Invoke(Manager, new object[] { name });
                Manager.addressTypeList.Add(0);
            }
            var connected = new ManualResetEventSlim();
            BLEManager.AllDeviceConnectedHandler done = () => connected.Set();
            Manager.AllDeviceConnectedCallback += done;
            try
            {
                Manager.BLEConnectToIndices(new[] { Manager.addressList.IndexOf(address) }, 1);
                Assert.True(connected.Wait(8000), name + " connected");
            }
            finally
            {
                Manager.AllDeviceConnectedCallback -= done;
            }
            return Index(name);
        }

        /// <summary>
        /// Stops the pump before killing the process and closing the port; pump is still null if
        /// construction failed before Attach started it.
        /// </summary>
        public void Dispose()
        {
            running = false;
            pump?.Join(1000);
            if (!standIn.HasExited) standIn.Kill();
            standIn.WaitForExit(2000);
            port.Close();
        }
    }
}
