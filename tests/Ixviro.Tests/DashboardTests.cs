/*
 * Round-trips a dashboard layout through GaugeRecord's export and import, using a unique temporary
 * .mff file that is deleted after each test.
 */
using System;
using System.IO;
using Ixviro.Common;
using Ixviro.Models;
using Xunit;

namespace Ixviro.Tests
{
    public class DashboardTests : IDisposable
    {
        private readonly string file = Path.Combine(Path.GetTempPath(), "ixviro-" + Guid.NewGuid() + ".mff");

        public void Dispose() => File.Delete(file);

        [Fact]
        public void ExportedLayoutReplacesTheFileAndImportsBack()
        {
            // A longer file is written first, so a layout that only overwrote the start would
            // leave trailing text and fail to import.
            File.WriteAllText(file, new string('x', 5000));

            GaugeRecord.ExportDashboardLayout(file, new DashboardConfiguration
            {
                PanelMode = PanelMode.Freeform, BackgroundImage = new byte[] { 1, 2, 3 }, Width = 1200, Height = 700, Version = "2.0", IsReadonly = true
            });
            var layout = GaugeRecord.ImportDashboardLayout(file);

            Assert.Equal(PanelMode.Freeform, layout.PanelMode);
            Assert.Equal(new byte[] { 1, 2, 3 }, layout.BackgroundImage);
            Assert.Equal(1200, layout.Width);
            Assert.Equal(700, layout.Height);
            Assert.Equal("2.0", layout.Version);
            Assert.True(layout.IsReadonly);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void MissingOrUnreadableFileImportsAsEmptyLayout(bool exists)
        {
            // Both a missing file and truncated JSON must import as a default layout with no
            // record, no version and zero width.
            if (exists)
                File.WriteAllText(file, "{\"Version\":\"2.0\",\"Width\":");

            var layout = GaugeRecord.ImportDashboardLayout(file);

            Assert.Null(layout.GaugeRecord);
            Assert.Null(layout.Version);
            Assert.Equal(0, layout.Width);
        }
    }
}
