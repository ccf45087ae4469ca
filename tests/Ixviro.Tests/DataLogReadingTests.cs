using System;
using Ixviro.Common;
using Windows_BLE;
using Xunit;

namespace Ixviro.Tests
{
    [Collection("BasePath")]
    public class DataLogReadingTests
    {
        [Fact]
        public void LogTimesAreUnixSecondsShownInLocalTimeAndADashWhenUnset()
        {
            var local = DateTimeOffset.FromUnixTimeMilliseconds(1700000000500).LocalDateTime;
            var reading = new DataLogReading { TimeStamp = 1700000000.5 };
            BLEDevice logger;
            using (new ErrorLog()) logger = new BLEDevice { bpLogStartTime = 1700000000.5 };

            Assert.Equal(local, reading.TimeStampDate);
            Assert.Equal(DateTimeKind.Local, reading.TimeStampDate.Kind);
            Assert.Equal(local.ToString(), reading.TimeStampString);
            Assert.Equal(local.ToString(), logger.DataLogStartTime);
            Assert.Equal("-", logger.DataLogEndTime);
        }
    }
}
