using System;
using System.Runtime.InteropServices;

namespace wclCommon
{
    /// <summary>
    /// COM library functions (ole32.dll) used by the framework.
    /// </summary>
    public static class wclOle
    {
        public const int S_OK = 0x00000000;
        public const int S_FALSE = 0x00000001;

        public const uint COINIT_MULTITHREADED = 0x0;

        public const uint RPC_C_AUTHN_LEVEL_DEFAULT = 0;
        public const uint RPC_C_IMP_LEVEL_IDENTIFY = 2;

        [Flags]
        public enum CLSCTX : uint
        {
            CLSCTX_INPROC_SERVER = 0x1
        }

        [DllImport("ole32.dll")]
        public static extern int CoInitializeEx(IntPtr pvReserved, uint dwCoInit);

        [DllImport("ole32.dll")]
        public static extern void CoUninitialize();

        [DllImport("ole32.dll")]
        public static extern int CoInitializeSecurity(IntPtr pSecDesc, int cAuthSvc, IntPtr asAuthSvc,
            IntPtr pReserved1, uint dwAuthnLevel, uint dwImpLevel, IntPtr pAuthList, uint dwCapabilities,
            IntPtr pReserved3);

        [DllImport("ole32.dll")]
        public static extern int CoCreateInstance([MarshalAs(UnmanagedType.LPStruct)] Guid rclsid, IntPtr pUnkOuter,
            uint dwClsContext, [MarshalAs(UnmanagedType.LPStruct)] Guid riid,
            [MarshalAs(UnmanagedType.IUnknown)] out object ppv);
    }
}
