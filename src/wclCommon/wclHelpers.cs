using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;

namespace wclCommon
{
    /// <summary>
    /// This class contains useful soldeTixFramework helpers.
    /// </summary>
    public static class wclHelpers
    {
        private const Int16 FACILITY_WIN32 = 7;

        /// <summary>
        /// Creates or opens a named mutex object and returns a handle to the mutex object. (CreateMutex from Windows API)
        /// </summary>
        /// <param name="Name">The name of the mutex object.</param>
        /// <param name="Unique"> When true an unique name is generated from the name parameter.</param>
        /// <param name="Own">If this value is TRUE and the caller created the mutex, the calling thread obtains initial ownership of the mutex object.
        /// Otherwise, the calling thread does not obtain ownership of the mutex.</param>
        /// @note If Unique is TRUE, the generated name is a concatenation of the base name specified in the name parameter and
        /// the string representation of the current process ID in the format: "nameXXXXXXXX" where XXXXXXXX is the hexadecimal representation of the current process ID.
        public static nint CreateMutex(string Name, bool Unique, bool Own = false)
        {
            string name;
            if (Unique)
                name = Name + System.Diagnostics.Process.GetCurrentProcess().Id.ToString("X8");
            else
                name = Name;

            return wclWinAPI.CreateMutex(IntPtr.Zero, Own, name);
        }

        /// <summary>
        /// Gets an error info from the errors.xml file located on the site. Raw function call without checking of the errors.xml file
        /// presence is the site.
        /// </summary>
        /// <param name="Error">An error that should be automatically recognized and some text info returned.</param>
        /// <param name="Framework">The name of the wclFramework/BluetoothFramework owned the returned error Error.</param>
        /// <param name="Category">The name of the category the error Error should be placed to.</param>
        /// <param name="Constant">The constant name that represents the Error in the source code.</param>
        /// <param name="Description">The error description.</param>
        /// <returns>Returns true if the information about the Error was found, false otherwise.</returns>
        /// @see GetErrorInfo(string FileName, int Error, out Framework, out Category, out Constant, out Description)
        public static bool GetErrorInfo(Int32 Error, out string Framework, out string Category, out string Constant, out string Description)
        {
            return GetErrorInfo("https://www.btframework.com/errors.xml", Error, out Framework, out Category, out Constant, out Description);
        }

        /// <summary>
        /// Gets an error info from an errors.xml file presented on any site.
        /// </summary>
        /// <param name="FileName">Location of the errors.xml file placed on any site.</param>
        /// <param name="Error">An error that should be automatically recognized and some text info returned.</param>
        /// <param name="Framework">The name of the wclFramework/BluetoothFramework owned the returned error Error.</param>
        /// <param name="Category">The name of the category the error Error should be placed to.</param>
        /// <param name="Constant">The constant name that represents the Error in the source code.</param>
        /// <param name="Description">The error description.</param>
        /// <returns>Returns true if the information about the Error was found, false otherwise.</returns>
        public static bool GetErrorInfo(string FileName, Int32 Error, out string Framework, out string Category, out string Constant,
            out string Description)
        {
            Framework = "";
            Category = "";
            Constant = "";
            Description = "";

            if (FileName == "")
                return false;

            Boolean found = false;
            XmlDocument xml = new XmlDocument();
            try
            {
                xml.XmlResolver = null;
                xml.Load(FileName);

                XmlElement root = xml.DocumentElement;
                if (root != null)
                {
                    if (root.LocalName == "errors")
                    {
                        foreach (XmlNode child in root.ChildNodes)
                        {
                            if (child.LocalName == "framework")
                            {
                                foreach (XmlNode cat in child.ChildNodes)
                                {
                                    if (cat.LocalName == "category")
                                    {
                                        foreach (XmlNode err in cat.ChildNodes)
                                        {
                                            if ((err.LocalName == "error") && (Convert.ToInt32(err.Attributes["value"].Value, 16) == Error))
                                            {
                                                Framework = child.Attributes["name"].Value;
                                                Category = cat.Attributes["name"].Value;
                                                Constant = err.Attributes["const"].Value;
                                                Description = err.InnerText;

                                                found = true;
                                            }

                                            if (found)
                                                break;
                                        }
                                    }

                                    if (found)
                                        break;
                                }
                            }

                            if (found)
                                break;
                        }
                    }
                }
            }
            catch { }

            return found;
        }

        /// <summary>
        /// Returns a pointer offset by Increment bytes from the P.. Works like IntPtr + Integer.
        /// </summary>
        /// <param name="p">The pointer.</param>
        /// <param name="off">Number of bytes to increment.</param>
        /// <returns>Returns value of p incremented in value of Increment bytes.</returns>
        /// <remarks>Why we could not do "p + increment" ? if IntPtr represents a pointer or a handle that is 32 bits (4 bytes) in size,
        /// the binary code representations are the same for signed and unsigned integers. For example, 0xFFFFFFFF
        /// is -1 as a signed 32-bit integer, but it is also 4294967295 as an unsigned 32-bit integer.
        /// So, if IntPtr contains 0xFFFFFFFF, then IntPtr + 1 does not mean 4294967296. It is out of the range of 32-bit
        /// unsigned values, so it is undefined.
        /// The IncPtr function fixes that problem.</remarks>
        public static nint IncPtr(nint p, int off)
        {
            if (IntPtr.Size == 8)
                return new IntPtr((long)p + off);
            
            return new IntPtr((int)p + off);
        }

        /// <summary>
        /// Clears data in memory block. (ZeroMemory from Windows API)
        /// </summary>
        /// <param name="p">Destination memory block pointer.</param>
        /// <param name="Size">Size in bytes of memory block to clear.</param>
        /// <see cref="http://www.pinvoke.net/default.aspx/kernel32.zeromemory"  />
        public static void ZeroHGlobal(nint p, int Size)
        {
            wclWinAPI.ZeroMemory(p, Size);
        }

        /// <summary>
        /// Allocates a block of memory of specified size.
        /// </summary>
        /// <param name="Size">The size, in bytes, of the block of memory to allocate</param>
        /// <returns>
        /// If the function succeeds, the return value is a handle to the newly allocated memory object
        /// If the function fails, the return value is NULL.
        /// </returns>
        public static nint AllocHGlobal(int Size)
        {
            nint p;
            try
            {
                p = Marshal.AllocHGlobal(new IntPtr(Size));
            }
            catch
            {
                p = IntPtr.Zero;
            }

            if(p != IntPtr.Zero)
                wclHelpers.ZeroHGlobal(p, Size);

            return p;
        }

        /// <summary>
        /// Creates an HRESULT value from Win32 error code (HRESULT_FROM_WIN32 macro).
        /// </summary>
        /// <param name="Win32Error">As Integer Win32 Error code</param>
        /// <returns>Returns an HRESULT value.</returns>
        public static Int32 HResultFromWin32(Int32 Win32Error)
        {
            if (Win32Error <= 0)
                return Win32Error;

           return (Int32)((Win32Error & 65535) | (FACILITY_WIN32 << 16) | 2147483648L);
        }

        /// <summary>
        /// Determines is the HRESULT value is success (Check on bit 31 of EAX is 0).
        /// </summary>
        /// <param name="Status">As Integer HRESULT value</param>
        /// <returns>true if the HRESULT value is success</returns>
        public static bool Succeeded(Int32 Status)
        {
            return (Status & 2147483648L) == 0;
        }

        /// <summary>
        /// Determines is the HRESULT value is fail (Check on bit 31 of EAX is 1).
        /// </summary>
        /// <param name="Status">As Integer HRESULT value</param>
        /// <returns>true if the HRESULT value is fail</returns>
        public static bool Failed(Int32 Status)
        {
            return (Status & 2147483648L) != 0;
        }

        /// <summary>
        /// Extracts the low-order word from a specified value.
        /// </summary>
        /// <param name="nValue">The value to be converted.</param>
        /// <returns>The return value is the low-order word of the specified value.</returns>
        /// http://www.pinvoke.net/default.aspx/Structures/UNION_EXAMPLE.html
        public static UInt16 LoWord(UInt32 nValue)
        {
            return (UInt16)(nValue & 65535);
        }

        /// <summary>
        /// Extracts the high-order word from a specified value.
        /// </summary>
        /// <param name="nValue">The value to be converted.</param>
        /// <returns>The return value is the high-order word of the specified value.</returns>
        /// http://www.pinvoke.net/default.aspx/Structures/UNION_EXAMPLE.html
        public static UInt16 HiWord(UInt32 nValue)
        {
            return (UInt16)(nValue >> 16);
        }

        /// <summary>
        /// Extracts the low-order byte from a specified value.
        /// </summary>
        /// <param name="nValue">The value to be converted.</param>
        /// <returns>The return value is the low-order byte of the specified value.</returns>
        /// http://www.pinvoke.net/default.aspx/Structures/UNION_EXAMPLE.html
        public static byte LoByte(UInt16 nValue)
        {
            return (byte)(nValue & 255);
        }

        /// <summary>
        /// Extracts the high-order byte from a specified value.
        /// </summary>
        /// <param name="nValue">The value to be converted.</param>
        /// <returns>The return value is the high-order byte of the specified value.</returns>
        /// http://www.pinvoke.net/default.aspx/Structures/UNION_EXAMPLE.html
        public static byte HiByte(UInt16 nValue)
        {
            return (byte)(nValue >> 8);
        }

        /// <summary>
        /// Waits until one of the specified objects is in the signaled state, an I/O completion
        /// routine or asynchronous procedure call (APC) is queued for execution, or the time-out interval elapses. (WaitForMultipleObjectsEx from Windows API)
        /// </summary>
        /// <param name="Handles">An array of pointers to the object handles.
        /// The handles must have the SYNCHRONIZE access right. The return value minus
        /// WAIT_OBJECT_0 indicates the Handles array index of the object that satisfied the wait.
        /// If more than one object became signaled during the call, this is the array index of the signaled
        /// object with the smallest index value of all the signaled objects.
        /// </param>
        /// <param name="Milliseconds">The time-out interval, in milliseconds.
        /// If a nonzero value is specified, the function waits until the specified objects are signaled or the interval elapses.
        /// If dwMilliseconds is zero, the function does not enter a wait state if the specified objects are not signaled; it always returns immediately.
        /// If dwMilliseconds is INFINITE, the function will return only when the specified objects are signaled.
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value indicates the event that caused the function to return.
        /// If the function fails, the return value is 0xFFFFFFFF.
        /// </returns>
        public static uint WaitEx(nint[] Handles, uint Milliseconds)
        {
            if (Handles == null)
                return wclWinErrors.WAIT_FAILED;

            if (Handles.Length == 0)
                return wclWinErrors.WAIT_FAILED;

            return wclWinAPI.WaitForMultipleObjectsEx((uint)Handles.Length, Handles, false, Milliseconds, true);
        }

        /// <summary>
        /// Waits until one of the specified objects is in the signaled state, an I/O completion
        /// routine or asynchronous procedure call (APC) is queued for execution, or the time-out interval elapses. (WaitForMultipleObjectsEx from Windows API)
        /// </summary>
        /// <param name="Handles">An array to the WaitHandle objects.
        /// The return value minus
        /// WAIT_OBJECT_0 indicates the Handles array index of the object that satisfied the wait.
        /// If more than one object became signaled during the call, this is the array index of the signaled
        /// object with the smallest index value of all the signaled objects.
        /// </param>
        /// <param name="Milliseconds">The time-out interval, in milliseconds.
        /// If a nonzero value is specified, the function waits until the specified objects are signaled or the interval elapses.
        /// If dwMilliseconds is zero, the function does not enter a wait state if the specified objects are not signaled; it always returns immediately.
        /// If dwMilliseconds is INFINITE, the function will return only when the specified objects are signaled.
        /// </param>
        /// <returns>
        /// If the function succeeds, the return value indicates the event that caused the function to return.
        /// If the function fails, the return value is 0xFFFFFFFF.
        /// </returns>
        public static uint WaitEx(WaitHandle[] Handles, uint Milliseconds)
        {
            if (Handles == null)
                return wclWinErrors.WAIT_FAILED;

            if (Handles.Length == 0)
                return wclWinErrors.WAIT_FAILED;

            nint[] h = new nint[Handles.Length];
            for (int i = 0; i < Handles.Length; i++)
                h[i] = Handles[i].SafeWaitHandle.DangerousGetHandle();

            return wclWinAPI.WaitForMultipleObjectsEx((uint)h.Length, h, false, Milliseconds, true);
        }
    }
}
