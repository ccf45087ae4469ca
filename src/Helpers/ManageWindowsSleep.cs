/*
 * Wraps the Win32 SetThreadExecutionState call. PreventSleep asks the system to stay awake until
 * the flags are changed again. AllowSleep passes ES_CONTINUOUS alone, which clears that request.
 */
using System.Runtime.InteropServices;

namespace Ixviro.Helpers
{
    public static class ManageWindowsSleep
    {
        private const uint ES_CONTINUOUS = 0x80000000;
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        public static void PreventSleep()
        {
            SetThreadExecutionState(ES_CONTINUOUS | ES_SYSTEM_REQUIRED);
        }

        public static void AllowSleep()
        {
            SetThreadExecutionState(ES_CONTINUOUS);
        }
    }
}
