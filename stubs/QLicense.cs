// Stand-in for QLicense (licence file checker): makes the machine UID, but no licence is ever valid.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace QLicense
{
    public enum LicenseStatus
    {
        Invalid,
        InvalidDeviceId,
        Expired,
        IsValid
    }

    public abstract class LicenseEntity
    {
    }

    public static class LicenseHandler
    {
        public static string GenerateUID(string appName)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(appName + Environment.MachineName));
                return string.Join("-", Enumerable.Range(0, 4).Select(i => BitConverter.ToUInt32(hash, i * 4).ToString("X8")));
            }
        }

        public static LicenseEntity ParseLicenseFromBASE64String(Type licenseObjType, string licenseString, byte[] certPubKeyData, out LicenseStatus licStatus, out string validationMsg)
        {
            licStatus = LicenseStatus.Invalid;
            validationMsg = "The license is invalid.";
            return null;
        }
    }
}
