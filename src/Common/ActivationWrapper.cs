using DeviceId;
using Ixviro.SoftwareLog;
using System;
using System.Diagnostics;
using System.Reflection;


namespace Ixviro.Common
{
    /// <summary>
    /// Wrapper class for device activation.
    /// </summary>
    public static class ActivationWrapper
    {
        /// <summary>
        /// Builds a device id from the user machine and returns an empty string.
        /// </summary>
        /// <returns></returns>
        public static string GetDeviceId()
        {
            try
            {
                DeviceIdBuilder Deviceid = new DeviceIdBuilder()
                    .AddMachineName()
                    .AddMacAddress(false, false)
                    .AddProcessorId()
                    .AddMotherboardSerialNumber();
                return "";
            }
            catch (Exception ex)
            {
                HandleException.FoundException(ex, MethodBase.GetCurrentMethod().DeclaringType.FullName, new StackTrace().GetFrame(0).GetMethod().Name);
                return null;
            }
        }
    }
}
