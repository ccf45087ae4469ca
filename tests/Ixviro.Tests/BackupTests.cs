using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Ixviro.Common;
using Ixviro.Models;
using Newtonsoft.Json;
using Xunit;

namespace Ixviro.Tests
{
    [Collection("BasePath")]
    public class BackupTests : IDisposable
    {
        private static readonly string Main = Globals.BasePath + @"\BackupMain.txt";
        private static readonly string Detail = Globals.BasePath + @"\Backup.txt";

        public BackupTests() => GaugeRecord.DeleteBackup();

        public void Dispose()
        {
            GaugeRecord.DeleteBackup();
            File.Delete(Main);
            File.Delete(Detail);
        }

        private static Gauge NewGauge(int id, string name)
        {
            var gauge = (Gauge)FormatterServices.GetUninitializedObject(typeof(Gauge));
            gauge.TempGaugeId = id;
            gauge.GaugeName = name;
            return gauge;
        }

        private static string[] DetailLines() => File.ReadAllLines(Detail).Where(l => l != "").ToArray();

        [Fact]
        public void WriteBackupReplacesBackupMainWithTheGaugesAsBackupGauges()
        {
            Gauge.WriteBackup(new ObservableCollection<Gauge> { NewGauge(1, "Old"), NewGauge(2, "Older") });
            var gauge = NewGauge(7, "Inlet");
            gauge.UpperLimit = 9.5f;
            gauge.LowerLimit = -2f;
            gauge.IsLimitEnabled = true;
            gauge.Max = 8f;
            gauge.Min = -1f;
            gauge.ZeroErrorValue = 0.25f;
            gauge.PeakHoldMode = PeakHoldMode.Max;
            gauge.Unit = "bar";
            gauge.IsSaved = true;

            Gauge.WriteBackup(new ObservableCollection<Gauge> { gauge });

            var saved = JsonConvert.DeserializeObject<List<BackupGauge>>(GaugeRecord.ReadFile("BackupMain")).Single();
            Assert.Equal((7, "Inlet", "bar", true), (saved.TempGaugeId, saved.GaugeName, saved.Unit, saved.IsSaved));
            Assert.Equal((9.5f, -2f, true), (saved.UpperLimit, saved.LowerLimit, saved.IsLimitEnabled));
            Assert.Equal((8f, -1f, 0.25f, PeakHoldMode.Max), (saved.Max, saved.Min, saved.ZeroErrorValue, saved.PeakHoldMode));
            Assert.Null(saved.BLEDevice);
        }

        [Fact]
        public async Task GaugeDetailsAreBufferedUntilForcedOrTenSecondsOld()
        {
            Assert.True(await GaugeRecord.WriteGaugeDetails("{\"Reading\":1}", true));
            Assert.True(await GaugeRecord.WriteGaugeDetails("{\"Reading\":2}"));
            Assert.Equal(new[] { "{\"Reading\":1}" }, DetailLines());

            typeof(GaugeRecord).GetField("LastWriteTime", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DateTime.Now.AddSeconds(-11));
            await GaugeRecord.WriteGaugeDetails("{\"Reading\":3}");

            Assert.Equal(new[] { "{\"Reading\":1}", "{\"Reading\":2}", "{\"Reading\":3}" }, DetailLines());
        }

        [Fact]
        public async Task LockedBackupFileRefusesTheWriteAndKeepsTheDetailsForTheNext()
        {
            using (new FileStream(Detail, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                Assert.False(await GaugeRecord.WriteGaugeDetails("{\"Reading\":1}", true));

            Assert.True(await GaugeRecord.WriteGaugeDetails("{\"Reading\":2}", true));

            Assert.Equal(new[] { "{\"Reading\":1}", "{\"Reading\":2}" }, DetailLines());
        }

        [Fact]
        public async Task MissingBackupFileIsCreatedByTheFirstWrite()
        {
            File.Delete(Detail);

            Assert.True(await GaugeRecord.WriteGaugeDetails("{\"Reading\":1}", true));

            Assert.Equal(new[] { "{\"Reading\":1}" }, DetailLines());
        }

        [Fact]
        public async Task DeleteBackupEmptiesBothFilesAndDropsBufferedDetails()
        {
            Gauge.WriteBackup(new ObservableCollection<Gauge> { NewGauge(1, "Inlet") });
            await GaugeRecord.WriteGaugeDetails("{\"Reading\":1}", true);
            await GaugeRecord.WriteGaugeDetails("{\"Reading\":2}");

            GaugeRecord.DeleteBackup();

            Assert.Equal("", File.ReadAllText(Main));
            Assert.Equal("", File.ReadAllText(Detail));
            Assert.Empty(GaugeRecord.LoadBackup().Gauges);
            await GaugeRecord.WriteGaugeDetails("{\"Reading\":3}", true);
            Assert.Equal(new[] { "{\"Reading\":3}" }, DetailLines());
        }
    }
}
