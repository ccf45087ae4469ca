// Stand-in for Cryptlex LexActivator (licence server client): it always refuses, so no licence is ever activated.
using System;
using System.Collections.Generic;

namespace Cryptlex
{
    public static class LexStatusCodes
    {
        public const int LA_OK = 0;
        public const int LA_FAIL = 1;
        public const int LA_E_LICENSE_KEY = 54;
        public const int LA_E_AUTHENTICATION_FAILED = 92;
    }

    public class LexActivatorException : Exception
    {
        public LexActivatorException(int code) : base(code == LexStatusCodes.LA_E_LICENSE_KEY ? "Invalid license key." : "Incorrect email or password.")
        {
            Code = code;
        }

        public int Code { get; }
    }

    public class UserLicense
    {
        public string key;
    }

    public static class LexActivator
    {
        public enum PermissionFlags : uint
        {
            LA_USER = 1
        }

        public static void SetProductData(string productData)
        {
        }

        public static void SetProductId(string productId, PermissionFlags flags)
        {
        }

        public static void SetLicenseKey(string licenseKey)
        {
        }

        public static int ActivateLicense()
        {
            throw new LexActivatorException(LexStatusCodes.LA_E_LICENSE_KEY);
        }

        public static int IsLicenseGenuine()
        {
            return LexStatusCodes.LA_FAIL;
        }

        public static int DeactivateLicense()
        {
            return LexStatusCodes.LA_FAIL;
        }

        public static int AuthenticateUser(string email, string password)
        {
            throw new LexActivatorException(LexStatusCodes.LA_E_AUTHENTICATION_FAILED);
        }

        public static List<UserLicense> GetUserLicenses()
        {
            return new List<UserLicense>();
        }
    }
}
