/*
 * Tests for how a gauge handles its readings, for the change events of ControlState and for
 * equality of KeyFloatObject. Each gauge is built without running its constructor. The private
 * members its reading path uses are then set by reflection through ViewModelSupport.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using Ixviro.Common;
using Ixviro.Models;
using Windows_BLE;
using Xunit;

namespace Ixviro.Tests
{
    public class GaugeTests
    {
        /// <summary>
        /// GetUninitializedObject skips the Gauge constructor, so every field starts as null or
        /// zero. The collection, the "sync" lock object and the "buffer" list that these tests
        /// reach must therefore be set by hand before any reading goes in.
        /// </summary>
        private static Gauge NewGauge()
        {
            var gauge = (Gauge)FormatterServices.GetUninitializedObject(typeof(Gauge));
            gauge.CompleteGaugeDetails = new ObservableCollection<GaugeDetail>();
            ViewModelSupport.Set(gauge, "sync", new object());
            ViewModelSupport.Set(gauge, "buffer", new List<GaugeDetail>());
            return gauge;
        }

        [Fact]
        public void ZeroedGaugeTakesTheOffsetOffOnceWhenShownAndPlotted()
        {
            var gauge = NewGauge();
            // The device reports 10 bar and the zero error is 2. The expected 8 is 10 − 2 taken
            // off once. A 6 in either the shown reading or the plotted one would mean the offset
            // was applied twice.
            ViewModelSupport.Set(gauge, "_BLEDevice", new BLEDevice { deviceModel = "WiMER1", reading = 10f, unit = "bar" });
            gauge.ZeroErrorValue = 2f;

            gauge.SetInitials(false);
            // The private tick handler is invoked directly with a null sender, in place of a timer
            // firing. Its result lands in CompleteGaugeDetails.
            ViewModelSupport.Call(gauge, "realTimeGraph_Elapsed", null, EventArgs.Empty);

            Assert.Equal(8f, gauge.LastReading);
            Assert.Equal(8f, gauge.CompleteGaugeDetails.Last().Reading);
        }

        [Fact]
        public void AbsoluteReadingKeepsTheSignedPeaks()
        {
            var gauge = NewGauge();
            // The readings go in while absolute mode is on. Mode is switched off before the
            // assert, so the peaks must outlast the switch.
            gauge.IsAbsoluteReading = true;

            foreach (var reading in new[] { -5f, -3f, -10f })
                gauge.AddReading(reading, DateTime.Now, false);
            gauge.IsAbsoluteReading = false;

            // Signed peaks of -5, -3 and -10 give max -3 and min -10. Magnitudes would have given
            // 10 and 3 instead.
            Assert.Equal((-3f, -10f), (gauge.Max, gauge.Min));
        }

        [Fact]
        public void ControlStateAnnouncesTheDerivedHeightAndFontBrush()
        {
            var state = new ControlState();
            var changed = new List<string>();
            state.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            state.AspectRatio = AspectRatio.TwoByOne;
            state.FontColor = "#FF0000";

            // Each setter raises its own name first and then the property derived from it, in
            // exactly this order.
            Assert.Equal(new[] { "AspectRatio", "Height", "FontColor", "FontBrush" }, changed);
        }

        [Fact]
        public void KeyFloatObjectsWithEqualValuesAreEqual()
        {
            // Equality compares the value only. The same 1.5 with different labels is equal, while
            // 1.5 and 2 with the same label are not.
            Assert.True(new KeyFloatObject(1.5f, "Low") == new KeyFloatObject(1.5f, "Other"));
            Assert.False(new KeyFloatObject(1.5f, "Low") == new KeyFloatObject(2f, "Low"));
        }
    }
}
