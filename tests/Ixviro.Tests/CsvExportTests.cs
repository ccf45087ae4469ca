/*
 * Calls MainViewModel's private ExportToCSV by reflection on an uninitialized view model and
 * compares the written CSV line by line. Each test gets its own temporary folder and may switch
 * the thread culture; Dispose undoes both. The BasePath collection keeps these tests from running
 * alongside others in that collection, which matters because the constructor sets the shared
 * Globals.MainViewModel. Gauges carry readings one second apart from Start, and the settings fix
 * two decimal digits.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using Ixviro.Common;
using Ixviro.Models;
using Ixviro.ViewModels;
using Windows_BLE;
using Xunit;

namespace Ixviro.Tests
{
    [Collection("BasePath")]
    public class CsvExportTests : IDisposable
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        /// <summary>
        /// Time of each gauge's first reading; NewGauge adds one second for each further reading.
        /// </summary>
        private static readonly DateTime Start = new DateTime(2024, 1, 2, 3, 4, 5, 6);
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ixviro-csv-" + Guid.NewGuid());
        /// <summary>
        /// Captured so that Dispose can restore whatever culture a test sets.
        /// </summary>
        private readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        private readonly MainViewModel viewModel = (MainViewModel)FormatterServices.GetUninitializedObject(typeof(MainViewModel));

        public CsvExportTests()
        {
            Directory.CreateDirectory(folder);
            Globals.MainViewModel = viewModel;
            viewModel.bleManagers = new ObservableCollection<BLEManager>();
            // The uninitialized view model has no timer, so one is placed in its private field.
            typeof(MainViewModel).GetField("timer", Private).SetValue(viewModel, new HighResolutionTimer());
            viewModel.Settings = new Settings { DecimalDigit = 2 };
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = culture;
            Directory.Delete(folder, true);
        }

        private static Gauge NewGauge(string name, string unit, params float[] readings)
        {
            var gauge = (Gauge)FormatterServices.GetUninitializedObject(typeof(Gauge));
            gauge.GaugeName = name;
            gauge.Unit = unit;
            gauge.GaugeDetails = new ObservableCollectionExtension<GaugeDetail>();
            for (int i = 0; i < readings.Length; i++)
                gauge.GaugeDetails.Add(new GaugeDetail { Reading = readings[i], CreationTime = Start.AddSeconds(i) });
            return gauge;
        }

        private static GaugeRecord NewRecord(params Gauge[] gauges) => new GaugeRecord
        {
            Name = "Run 1", Machine = new Machine { Name = "Press", Plant = new Plant { Name = "North" } }, Gauges = new ObservableCollection<Gauge>(gauges)
        };

        /// <summary>
        /// The record's own gauge list is passed as the gauges to export.
        /// </summary>
        private void ExportToCSV(GaugeRecord record, RecordingMode mode, string path) =>
            typeof(MainViewModel).GetMethod("ExportToCSV", Private).Invoke(viewModel, new object[] { record, record.Gauges, mode, path });

        /// <summary>
        /// The culture sets both the field separator and the decimal mark: 1.255 is written as 1.26
        /// in en-US, and as 1,26 with ';' between fields in de-DE.
        /// </summary>
        [Theory]
        [InlineData("en-US", ",", "Recording Mode:,Continuous|Threshold:,Flow,|Upper Limit,2.50,|Lower Limit,-1.00,|Flow Time Stamp,Flow Reading (bar),|01/02/2024 03:04:05.006,1.26,|01/02/2024 03:04:06.006,3.00,")]
        [InlineData("de-DE", ";", "Recording Mode:;Continuous|Threshold:;Flow;|Upper Limit;2,50;|Lower Limit;-1,00;|Flow Time Stamp;Flow Reading (bar);|01.02.2024 03:04:05.006;1,26;|01.02.2024 03:04:06.006;3,00;")]
        public void LiveRecordingExportsWithTheCultureSeparators(string cultureName, string separator, string expected)
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo(cultureName);
            var gauge = NewGauge("Flow", "bar", 1.255f, 3f);
            gauge.IsLimitEnabled = true;
            gauge.UpperLimit = 2.5f;
            gauge.LowerLimit = -1f;
            string path = Path.Combine(folder, "live.csv");

            ExportToCSV(NewRecord(gauge), RecordingMode.Continuous, path);

            var lines = File.ReadAllLines(path);
            // Only the first line's prefix, up to the separator after Date:, is checked; the
            // expected lines start from the second.
            Assert.StartsWith("Date:" + separator, lines[0]);
            Assert.Equal(expected.Split('|'), lines.Skip(1));
        }

        [Fact]
        public void SavedRecordExportNamesPlantAndMachineAndPadsShorterGauges()
        {
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
            // Tab 1 gives the saved-record form, whose header adds Plant and Machine lines.
            typeof(MainViewModel).GetField("_SelectedMainTabIndex", Private).SetValue(viewModel, 1);
            var second = NewGauge("B", "psi", 2f, 4f);
            second.IsLimitEnabled = true;
            second.UpperLimit = 5f;

            string path = Path.Combine(folder, "saved.csv");

            // Gauge A has one reading and no limits; B has two readings and an upper limit of 5.
            // A's limit cells stay empty, B's unset lower limit prints as 0.00, and A's missing
            // second row is padded with two empty cells.
            ExportToCSV(NewRecord(NewGauge("A", "psi", 1f), second), RecordingMode.Single, path);

            Assert.Equal(new[]
            {
                "Recording Mode:,Single", "Plant:,North", "Machine:,Press", "Threshold:,A,B,", "Upper Limit,,5.00,", "Lower Limit,,0.00,",
                "A Time Stamp,A Reading (psi),B Time Stamp,B Reading (psi),",
                "01/02/2024 03:04:05.006,1.00,01/02/2024 03:04:05.006,2.00,", ",,01/02/2024 03:04:06.006,4.00,"
            }, File.ReadAllLines(path).Skip(1));
        }

        [Fact]
        public void RecordWithoutGaugesWritesNoFile()
        {
            string path = Path.Combine(folder, "empty.csv");

            // A record with no gauges must produce no file at all, not an empty one.
            ExportToCSV(NewRecord(), RecordingMode.Single, path);

            Assert.False(File.Exists(path));
        }
    }
}
