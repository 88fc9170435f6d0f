using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace wclCommon
{
    /// <summary>
    /// WinRT helpers: loading the Windows Runtime for the calling thread and HSTRING handling.
    /// </summary>
    public static partial class wclWinRT
    {
        public const int S_OK = 0x00000000;
        public const int S_FALSE = 0x00000001;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        private const int RPC_E_CHANGED_MODE = unchecked((int)0x80010106);

        /// <summary>
        /// The runtime class name of the WinRT data writer.
        /// </summary>
        public const string cTWinRTDataWriter = "Windows.Storage.Streams.DataWriter";

        private const string WINRT_DLL = "combase.dll";
        private const uint RO_INIT_MULTITHREADED = 1;

        private static readonly object FLoadCS = new object();
        private static IntPtr FDll = IntPtr.Zero;
        private static int FLoadCount = 0;

        // For each Load on a thread: whether the thread must call RoUninitialize on Unload.
        [ThreadStatic]
        private static Stack<bool> FThreadInits;

        [DllImport(WINRT_DLL)]
        private static extern int RoInitialize(uint initType);

        [DllImport(WINRT_DLL)]
        private static extern void RoUninitialize();

        [DllImport(WINRT_DLL, CharSet = CharSet.Unicode)]
        private static extern int WindowsCreateString(string sourceString, uint length, out IntPtr hstring);

        [DllImport(WINRT_DLL)]
        private static extern int WindowsDeleteString(IntPtr hstring);

        [DllImport(WINRT_DLL)]
        private static extern IntPtr WindowsGetStringRawBuffer(IntPtr hstring, out uint length);

        /// <summary>
        /// Loads the Windows Runtime and initializes it (multithreaded) for the calling thread.
        /// Each successful call must be paired with Unload on the same thread.
        /// </summary>
        /// <returns>0 if success or an HRESULT error.</returns>
        public static int Load()
        {
            lock (FLoadCS)
            {
                if (FLoadCount == 0)
                {
                    FDll = wclWinAPI.LoadLibrary(WINRT_DLL);
                    if (FDll == IntPtr.Zero)
                        return wclHelpers.HResultFromWin32(Marshal.GetLastWin32Error());
                }
                FLoadCount++;
            }

            int Res = RoInitialize(RO_INIT_MULTITHREADED);
            if (Res != S_OK && Res != S_FALSE && Res != RPC_E_CHANGED_MODE)
            {
                ReleaseLibrary();
                return Res;
            }

            if (FThreadInits == null)
                FThreadInits = new Stack<bool>();
            // RPC_E_CHANGED_MODE: the thread is already initialized (single-threaded) by someone else.
            FThreadInits.Push(Res != RPC_E_CHANGED_MODE);
            return S_OK;
        }

        /// <summary>
        /// Uninitializes the Windows Runtime for the calling thread (pairs a successful Load).
        /// </summary>
        public static void Unload()
        {
            if (FThreadInits == null || FThreadInits.Count == 0)
                return;

            if (FThreadInits.Pop())
                RoUninitialize();
            ReleaseLibrary();
        }

        private static void ReleaseLibrary()
        {
            lock (FLoadCS)
            {
                if (FLoadCount == 0)
                    return;

                FLoadCount--;
                if (FLoadCount == 0)
                {
                    wclWinAPI.FreeLibrary(FDll);
                    FDll = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Creates an HSTRING from the string.
        /// </summary>
        /// <returns>0 if success or an HRESULT error.</returns>
        public static int StringToHString(string Str, out IntPtr HStr)
        {
            if (Str == null)
                Str = "";
            return WindowsCreateString(Str, (uint)Str.Length, out HStr);
        }

        /// <summary>
        /// Returns the text of the HSTRING (an empty string for a null HSTRING).
        /// </summary>
        public static string HStringToString(IntPtr HStr)
        {
            if (HStr == IntPtr.Zero)
                return "";

            uint Length;
            IntPtr Buffer = WindowsGetStringRawBuffer(HStr, out Length);
            if (Buffer == IntPtr.Zero)
                return "";
            return Marshal.PtrToStringUni(Buffer, (int)Length);
        }

        /// <summary>
        /// Deletes the HSTRING.
        /// </summary>
        public static void DeleteHString(IntPtr HStr)
        {
            if (HStr != IntPtr.Zero)
                WindowsDeleteString(HStr);
        }
    }
}
