using System;
using System.Runtime.InteropServices;

namespace wclCommon
{
    /// <summary>
    /// Windows version information API (version.dll).
    /// </summary>
    public static class wclVerApi
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct VS_FIXEDFILEINFO
        {
            public uint dwSignature;
            public uint dwStrucVersion;
            public uint dwFileVersionMS;
            public uint dwFileVersionLS;
            public uint dwProductVersionMS;
            public uint dwProductVersionLS;
            public uint dwFileFlagsMask;
            public uint dwFileFlags;
            public uint dwFileOS;
            public uint dwFileType;
            public uint dwFileSubtype;
            public uint dwFileDateMS;
            public uint dwFileDateLS;
        }

        [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern uint GetFileVersionInfoSize(string lptstrFilename, ref uint lpdwHandle);

        [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetFileVersionInfo(string lptstrFilename, uint dwHandle, uint dwLen, IntPtr lpData);

        [DllImport("version.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool VerQueryValue(IntPtr pBlock, string lpSubBlock, ref IntPtr lplpBuffer, ref uint puLen);
    }
}
