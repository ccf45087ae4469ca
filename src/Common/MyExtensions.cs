/*
 * Small extension methods. IsBetween includes both bounds. The Unix timestamp is in seconds from
 * the UTC epoch and is returned as local time. IsNumeric is true only for a non-empty string of
 * ASCII digits, so "-1" and "1.5" give false.
 */
using System;
using System.Linq;

namespace Ixviro.Common.MyExtensions
{
    public static class FloatExtensions
    {
        public static bool IsBetween(this float p_Value, float p_Lower, float p_Upper)
        {
            return p_Value >= p_Lower && p_Value <= p_Upper;
        }
    }
}

namespace Ixviro.Common
{
    public static class Extensions
    {
        public static DateTime UnixTimeStampToDateTime(this double p_UnixTimeStamp)
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(p_UnixTimeStamp).ToLocalTime();
        }

        public static bool IsNumeric(this string p_Value)
        {
            return p_Value.Length > 0 && p_Value.All(c => c >= '0' && c <= '9');
        }
    }
}
