/*
 * Checks how many decimal digits RoundFloatConverter picks from the DecimalDigit setting and the
 * device model, unit and resolution.
 */
using Ixviro.Converters;
using Ixviro.Models;
using Windows_BLE;
using Xunit;

namespace Ixviro.Tests
{
    [Collection("BasePath")]
    public class RoundFloatConverterTests
    {
        /// <summary>
        /// With setting 100, the digits come from the device: WiMER3 resolution 3 gives 3, WiMER5
        /// 0.01 gives 2, WiMER5 0 gives 3, WiMER1 in inches gives 4, and no device gives 4. Setting
        /// 2 with WiMER3 resolution 3 gives 2.
        /// </summary>
        [Theory]
        [InlineData(2, "WiMER3", "mm", 3, 0f, 2)]
        [InlineData(100, "WiMER3", "mm", 3, 0f, 3)]
        [InlineData(100, "WiMER5", "mm", 0, 0.01f, 2)]
        [InlineData(100, "WiMER5", "mm", 0, 0f, 3)]
        [InlineData(100, "WiMER1", "in", 0, 0f, 4)]
        [InlineData(100, null, null, 0, 0f, 4)]
        public void DecimalsComeFromTheSettingOrFromTheDeviceResolution(int setting, string model, string unit, int w3Resolution, float w5Resolution, int expected)
        {
            // Any error-log lines written while the digits are worked out are rolled back when
            // ErrorLog is disposed.
            using (new ErrorLog())
            {
                ViewModelSupport.MainViewModel(new Settings { DecimalDigit = setting });
                var device = model == null ? null : new BLEDevice { deviceModel = model, unit = unit, w3Resolution = w3Resolution, w5Resolution = w5Resolution };

                Assert.Equal(expected, RoundFloatConverter.CalculateDecimalDigits(device));
            }
        }
    }
}
