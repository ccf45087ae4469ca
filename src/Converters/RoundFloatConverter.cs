/*
 * Chooses how many decimal digits to show for a device reading.
 */
using Ixviro.Common;
using System;
using Windows_BLE;

namespace Ixviro.Converters
{
    public class RoundFloatConverter
    {
        private const int DecimalDigitFromDevice = 100;
        private static readonly float[] W3Resolutions = { 0.0001f, 0.0005f, 0.001f, 0.005f };

        public static int CalculateDecimalDigits(BLEDevice p_BLEDevice)
        {
            int l_DecimalDigit = Globals.MainViewModel.Settings.DecimalDigit;
            // A DecimalDigit setting of 100 means the digits should follow the device; any other
            // value is used as is.
            if (l_DecimalDigit != DecimalDigitFromDevice)
                return l_DecimalDigit;
            // The number of digits is ceil(-log10(resolution)). For example, 0.0005 gives 3.30,
            // which rounds up to 4. The small subtraction stops float error from pushing an exact
            // power such as 0.001 from 3 up to 4.
            return (int)Math.Ceiling(-Math.Log10(DeviceResolution(p_BLEDevice)) - 1e-6);
        }

        private static float DeviceResolution(BLEDevice p_BLEDevice)
        {
            if (p_BLEDevice != null)
            {
                if (p_BLEDevice.deviceModel.Contains("WiMER3"))
                    return W3Resolutions[p_BLEDevice.w3Resolution];
                if (p_BLEDevice.deviceModel.Contains("WiMER5") && p_BLEDevice.w5Resolution > 0)
                    return p_BLEDevice.w5Resolution;
                if (p_BLEDevice.unit == "mm")
                    return 0.001f;
            }
            return 0.0001f;
        }
    }
}
