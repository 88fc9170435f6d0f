using System;
using System.Runtime.InteropServices;

namespace wclCommon
{
    /// <summary>
    /// Common declarations that classes import with "using static wclCommon.wclCommonClasses".
    /// </summary>
    public static class wclCommonClasses
    {
        /// <summary>
        /// Infinite wait timeout (INFINITE from Windows API).
        /// </summary>
        public const uint WCL_INFINITE = 0xFFFFFFFF;

        /// <summary>
        /// Waits until one or all of the specified objects are in the signaled state or the time-out
        /// interval elapses (WaitForMultipleObjects from Windows API).
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern uint WaitForMultipleObjects(uint nCount, IntPtr[] lpHandles,
            [MarshalAs(UnmanagedType.Bool)] bool bWaitAll, uint dwMilliseconds);
    }
}
