/*
 * Static helpers shared across the application: a settable MainViewModel reference, the local data
 * folder, app-setting and license lookups, and per-user registry values. Also holds random
 * numbers, image and byte-array conversion, sound playback, and threshold colouring for gauge
 * readings. The region at the end decides which device-settings controls to show. Most checks
 * match substrings of the device model string; three test the numeric device type.
 */
using Ixviro.Common.MyExtensions;
using Ixviro.Models;
using Ixviro.ViewModels;
using Microsoft.Win32;
using System;
using System.Configuration;
using System.Drawing.Imaging;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Media;
using Windows_BLE;

namespace Ixviro.Common
{
    public static class Globals
    {
        public delegate void MyEventHandler();
        public delegate void FloatEventHandler(float p_Value);
        public delegate void GaugeChangedEventHandler(Gauge p_Gauge);

        /// <summary>
        /// Subkey under HKEY_CURRENT_USER. Reads open it without creating it; writes create it if
        /// needed.
        /// </summary>
        private const string RegistryPath = @"Software\Ixviro";
        private static readonly Random RandomGenerator = new Random();

        public static MainViewModel MainViewModel { get; set; }
        public static bool IsNetworkDeployed { get; set; }
        public static byte[] _certPubicKeyData;
        public const double DefaultGaugeWidth = 430;
        public const double DefaultGaugeHeight = 290;
        /// <summary>
        /// Matches one or more characters outside 0 to 9, so IsMatch is true for any string that
        /// contains a non-digit.
        /// </summary>
        public static readonly Regex NumberRegex = new Regex("[^0-9]+");

        public static string BasePath
        {
            get
            {
                string l_Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixviro");
                // Runs on every read. CreateDirectory does nothing if the folder already exists,
                // so callers can rely on the path being present.
                Directory.CreateDirectory(l_Path);
                return l_Path;
            }
        }

        public static string StripeSignupPage
        {
            // The AppSettings indexer returns null when the key is missing from the configuration
            // file.
            get { return ConfigurationManager.AppSettings["StripeSignupPage"]; }
        }

        public static string UID
        {
            get { return QLicense.LicenseHandler.GenerateUID("Multigage"); }
        }

        /// <summary>
        /// Black means no colouring. Both limits are inclusive, so a reading equal to UpperLimit is
        /// green.
        /// </summary>
        public static SolidColorBrush ThresholdColor(Gauge p_Gauge, float p_Reading)
        {
            if (p_Gauge == null || !p_Gauge.IsLimitEnabled)
                return new SolidColorBrush(Colors.Black);
            return new SolidColorBrush(p_Reading.IsBetween(p_Gauge.LowerLimit, p_Gauge.UpperLimit) ? Colors.Green : Colors.Red);
        }

        public static void PlayAudio(string p_File, double p_Volume)
        {
            // A new player is created on each call, and the file is resolved relative to the
            // application's base directory.
            MediaPlayer l_MediaPlayer = new MediaPlayer();
            l_MediaPlayer.Open(new Uri(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, p_File)));
            l_MediaPlayer.Volume = p_Volume;
            l_MediaPlayer.Play();
        }

        public static System.Drawing.Image ByteArrayToImage(byte[] p_Bytes)
        {
            // A null input gives null rather than an exception.
            if (p_Bytes == null)
                return null;
            return System.Drawing.Image.FromStream(new MemoryStream(p_Bytes));
        }

        public static byte[] imageToByteArray(System.Drawing.Image p_Image)
        {
            using (MemoryStream l_Stream = new MemoryStream())
            {
                // Always encodes as PNG, whatever format the image was loaded from.
                p_Image.Save(l_Stream, ImageFormat.Png);
                return l_Stream.ToArray();
            }
        }

        public static string GetDeviceId()
        {
            // Returns a new random GUID on each call. Nothing is stored, so two calls give
            // different ids.
            return Guid.NewGuid().ToString();
        }

        public static float RandomFloat(int p_Min, int p_Max)
        {
            // Scales NextDouble, which lies in [0, 1), onto [min, max). For example, (10, 20) with
            // 0.25 gives 12.5.
            return (float)(p_Min + RandomGenerator.NextDouble() * (p_Max - p_Min));
        }

        public static int RandomInt(int p_Min, int p_Max)
        {
            // The upper bound is exclusive: RandomInt(1, 6) yields 1 to 5.
            return RandomGenerator.Next(p_Min, p_Max);
        }

        public static string ReadRegistryPropertyValue(string p_Name)
        {
            using (RegistryKey l_Key = Registry.CurrentUser.OpenSubKey(RegistryPath))
            {
                // Returns null if the key or the value does not exist.
                return l_Key?.GetValue(p_Name)?.ToString();
            }
        }

        public static void WriteRegistryPropertyValue(string p_Name, string p_Value)
        {
            using (RegistryKey l_Key = Registry.CurrentUser.CreateSubKey(RegistryPath))
            {
                l_Key.SetValue(p_Name, p_Value);
            }
        }

        #region Device settings visibility
        /// <summary>
        /// The match is a case-sensitive substring test, so "WiMER1" also matches "WiMER10" and
        /// "WiMER12". Each entry covers every model name that contains it.
        /// </summary>
        private static bool IsModel(BLEDevice p_Device, params string[] p_Models)
        {
            foreach (string l_Model in p_Models)
            {
                if (p_Device.deviceModel.Contains(l_Model))
                    return true;
            }
            return false;
        }

        public static bool IsDataRateListVisible(BLEDevice p_Device)
        {
            // Exact equality catches the bare "WiMER1"; every other entry goes through the
            // substring test.
            return p_Device.deviceModel.Equals("WiMER1") || IsModel(p_Device, "BlueDial", "BDLT-302", "WLRF", "WiMER1-", "WiMER2", "WiMER9", "WiMER12", "WTI002", "BDLT-1", "BDLT-2", "5600", "Colt", "WiMER3", "WiMER5", "BP2-", "BPLR", "WiMER10");
        }

        public static bool IsWorkingModeListVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER2");
        }

        public static bool IsDataRequestListVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER2");
        }

        public static bool IsResolutionListVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER3");
        }

        public static bool IsEncoderTypeListVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER5");
        }

        public static bool IsResolutionTextVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER5");
        }

        public static bool IsSensitivityTextVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER9");
        }

        public static bool IsCapacityTextVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER9");
        }

        public static bool IsW10CalibrationVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER10");
        }

        public static bool IsW10CapacityVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER10");
        }

        public static bool IsUnitTextVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER10");
        }

        public static bool IsSensorTypeVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER10");
        }

        public static bool IsThermoTypeListVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER12");
        }

        public static bool IsW12CalibrationVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WiMER12");
        }

        public static bool IsCalibrationVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "BP2-", "BPLR");
        }

        public static bool IsBlendicatorCalibrationVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WTI002");
        }

        public static bool IsCosAngleTextVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "WTI002");
        }

        public static bool IsDigiPasAxisVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "DWL1500XY");
        }

        public static bool IsLaserVisible(BLEDevice p_Device)
        {
            // These checks use the numeric deviceType instead of the model name.
            return p_Device.deviceType == 4;
        }

        public static bool IsSamplingRateListVisible(BLEDevice p_Device)
        {
            return p_Device.deviceType == 7;
        }

        public static bool IsDataLengthListVisible(BLEDevice p_Device)
        {
            return p_Device.deviceType == 7;
        }

        public static bool IsVibeSense2CalibrationVisible(BLEDevice p_Device)
        {
            return IsModel(p_Device, "VibeSense2");
        }
        #endregion
    }
}
