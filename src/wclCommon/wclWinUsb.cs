using System;
using System.Runtime.InteropServices;

namespace wclCommon
{
    /// <summary>
    /// Windows WinUSB API (winusb.dll). Load and Unload keep the library loaded while devices use it.
    /// </summary>
    public static class wclWinUsb
    {
        private const string WINUSB_DLL = "winusb.dll";
        // Returned by Load when winusb.dll can not be loaded.
        private const int WCL_E_WINUSB_LIBRARY_NOT_FOUND = 0x00014001;

        private static readonly object FCS = new object();
        private static IntPtr FDll = IntPtr.Zero;
        private static int FRefCount = 0;

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct WINUSB_SETUP_PACKET
        {
            public byte RequestType;
            public byte Request;
            public UInt16 Value;
            public UInt16 Index;
            public UInt16 Length;
        }

        /// <summary>
        /// Loads winusb.dll (or adds a reference to the loaded library).
        /// </summary>
        /// <returns>0 if success or an error code.</returns>
        public static int Load()
        {
            lock (FCS)
            {
                if (FRefCount == 0)
                {
                    FDll = wclWinAPI.LoadLibrary(WINUSB_DLL);
                    if (FDll == IntPtr.Zero)
                        return WCL_E_WINUSB_LIBRARY_NOT_FOUND;
                }
                FRefCount++;
                return wclCommonErrors.WCL_E_OPERATION_SUCCEEDED;
            }
        }

        /// <summary>
        /// Releases a reference to winusb.dll and unloads it when no reference is left.
        /// </summary>
        /// <returns>0 if success.</returns>
        public static int Unload()
        {
            lock (FCS)
            {
                if (FRefCount > 0)
                {
                    FRefCount--;
                    if (FRefCount == 0)
                    {
                        wclWinAPI.FreeLibrary(FDll);
                        FDll = IntPtr.Zero;
                    }
                }
                return wclCommonErrors.WCL_E_OPERATION_SUCCEEDED;
            }
        }

        [DllImport(WINUSB_DLL, EntryPoint = "WinUsb_Initialize", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool Initialize(IntPtr DeviceHandle, out IntPtr InterfaceHandle);

        [DllImport(WINUSB_DLL, EntryPoint = "WinUsb_Free", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool Free(IntPtr InterfaceHandle);

        [DllImport(WINUSB_DLL, EntryPoint = "WinUsb_ControlTransfer", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ControlTransfer(IntPtr InterfaceHandle, WINUSB_SETUP_PACKET SetupPacket,
            byte[] Buffer, uint BufferLength, out uint LengthTransferred, IntPtr Overlapped);

        [DllImport(WINUSB_DLL, EntryPoint = "WinUsb_ReadPipe", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool ReadPipe(IntPtr InterfaceHandle, byte PipeID, IntPtr Buffer,
            uint BufferLength, out uint LengthTransferred, IntPtr Overlapped);
    }
}
