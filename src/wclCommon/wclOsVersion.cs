/*
 * Works out once per process whether the machine runs Windows IoT Core, and which Windows version
 * and build it runs. The static constructor calls ReadIsWinIot and then ReadOsVersion, and the
 * properties below only return what those two methods stored. ReadOsVersion takes the major and
 * minor version numbers from the file version of kernel32.dll. For Windows 8, 8.1 and 10 it calls
 * CheckWin10orAbove, which reads the registry and can correct the version and the build number.
 */
using System;
using System.Runtime.InteropServices;

namespace wclCommon
{
    /// <summary>
    /// Operation system version.
    /// </summary>
    public static class wclOsVersion
    {
        /// <summary>
        /// Stays false unless both registry checks in ReadIsWinIot succeed.
        /// </summary>
        private static bool FIsWinIot;
        /// <summary>
        /// Stays verUnknown when the kernel32.dll version cannot be read, or when its major or
        /// minor number matches none of the cases below.
        /// </summary>
        private static wclWinVer FOsVersion;
        /// <summary>
        /// The build taken from kernel32.dll; CheckWin10orAbove may overwrite it with the registry
        /// build.
        /// </summary>
        private static UInt16 FOsBuild;

        /// <summary>
        /// Sets FIsWinIot only when EditionID contains "IoTUAP" and InstallationType contains
        /// "IoTCore". Any failure to open, allocate or query leaves it false.
        /// </summary>
        private static void ReadIsWinIot()
        {
            nint key;
            if (wclWinReg.RegOpenKey(wclWinReg.HKEY_LOCAL_MACHINE, "Software\\Microsoft\\Windows NT\\CurrentVersion", out key) == (int)wclWinErrors.ERROR_SUCCESS)
            {
                // 510 bytes, which holds 255 UTF-16 characters.
                uint buffer_size = 255 * 2;

                nint p = wclHelpers.AllocHGlobal((int)buffer_size);
                if (p != IntPtr.Zero)
                {
                    int status = wclWinReg.RegQueryValueEx(key, "EditionID", IntPtr.Zero, IntPtr.Zero, p, ref buffer_size);
                    if ((status == wclWinErrors.ERROR_SUCCESS) && (Marshal.PtrToStringAuto(p).IndexOf("IoTUAP") > -1))
                    {
                        // RegQueryValueEx overwrote buffer_size with the byte count of EditionID,
                        // so the size is reset. The buffer is then zeroed so that a shorter
                        // InstallationType string still ends in a terminator, and no leftover
                        // EditionID text is read.
                        buffer_size = 255 * 2;
                        for (UInt16 i = 0; i < buffer_size; i++)
                            Marshal.WriteByte(p, i, 0);

                        status = wclWinReg.RegQueryValueEx(key, "InstallationType", IntPtr.Zero, IntPtr.Zero, p, ref buffer_size);
                        if (status == wclWinErrors.ERROR_SUCCESS)
                            FIsWinIot = Marshal.PtrToStringAuto(p).IndexOf("IoTCore") > -1;
                    }

                    // The memory is freed and the key is closed whether or not the queries
                    // succeeded.
                    Marshal.FreeHGlobal(p);
                }

                wclWinReg.RegCloseKey(key);
            }
        }

        /// <summary>
        /// Acts only when CurrentMajorVersionNumber is 10. It then sets verWin10 and replaces
        /// FOsBuild with the build string from the registry. Any other value, or a missing value,
        /// leaves both fields unchanged.
        /// </summary>
        private static void CheckWin10orAbove()
        {
            nint key;
            int status = wclWinReg.RegOpenKeyEx(wclWinReg.HKEY_LOCAL_MACHINE, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion", 0, wclWinReg.KEY_READ, out key);
            if(status == wclWinErrors.ERROR_SUCCESS)
            {
                uint dataSize = 4; // DWORD size = 4
                uint data = 0;

                status = wclWinReg.RegQueryValueEx(key, "CurrentMajorVersionNumber", IntPtr.Zero, IntPtr.Zero, ref data, ref dataSize);
                if (status == wclWinErrors.ERROR_SUCCESS) 
                {
                    if (data == 10)
                    {
                        FOsVersion = wclWinVer.verWin10;

                        // buffer for the build number string
                        dataSize = 128;

                        // 128 bytes for the build number string. If neither build value can be
                        // read, FOsBuild keeps the build taken from kernel32.dll.
                        nint p = wclHelpers.AllocHGlobal((int)dataSize);
                        if(p != IntPtr.Zero)
                        {
                            status = wclWinReg.RegQueryValueEx(key, "CurrentBuild", IntPtr.Zero, IntPtr.Zero, p, ref dataSize);
                            if (status != wclWinErrors.ERROR_SUCCESS)
                                status = wclWinReg.RegQueryValueEx(key, "CurrentBuildNumber", IntPtr.Zero, IntPtr.Zero, p, ref dataSize); // for older builds of Win10 there is other name

                            if(status == wclWinErrors.ERROR_SUCCESS)
                            {
                                // The registry stores the build as text, so the string is parsed
                                // into a number, for example "22631" becomes 22631.
                                FOsBuild = Convert.ToUInt16(Marshal.PtrToStringAuto(p));
                            }

                            Marshal.FreeHGlobal(p);
                        }

                    }
                }

                wclWinReg.RegCloseKey(key);
            }
        }
        /// <summary>
        /// Reads the fixed version block of kernel32.dll and maps its major.minor pair to a
        /// wclWinVer value. For example, 6.3 becomes verWin81, and 10.0 becomes verWin10 or
        /// verWin11 depending on the build.
        /// </summary>
        private static void ReadOsVersion()
        {
            uint info_size = 0;
            // The first call only reports how many bytes the version block needs. A result of 0
            // skips everything and leaves the defaults in place.
            uint versize = wclVerApi.GetFileVersionInfoSize("kernel32.dll", ref info_size);
            if(versize > 0)
            {
                nint p = wclHelpers.AllocHGlobal((int)versize);
                if(p != IntPtr.Zero)
                {
                    if (wclVerApi.GetFileVersionInfo("kernel32.dll", 0, versize, p))
                    {
                        uint vsize = (uint)Marshal.SizeOf(typeof(wclVerApi.VS_FIXEDFILEINFO));
                        nint fi = IntPtr.Zero;
                        // The root path "\\" makes fi point to the VS_FIXEDFILEINFO inside block
                        // p. The structure is therefore copied out before p is freed.
                        if (wclVerApi.VerQueryValue(p, "\\", ref fi, ref vsize))
                        {
                            wclVerApi.VS_FIXEDFILEINFO info = (wclVerApi.VS_FIXEDFILEINFO)Marshal.PtrToStructure(fi, typeof(wclVerApi.VS_FIXEDFILEINFO));
                            UInt16 major = wclHelpers.HiWord(info.dwFileVersionMS);
                            UInt16 minor = wclHelpers.LoWord(info.dwFileVersionMS);
                            FOsBuild = wclHelpers.HiWord(info.dwFileVersionLS);
                            switch(major)
                            {
                                case 5: // Windows XP
                                    FOsVersion = wclWinVer.verWinXP;
                                    break;

                                case 6: // Windows Vista or newest
                                    // A minor number outside 0 to 3 leaves FOsVersion unchanged.
                                    switch (minor)
                                    {
                                        case  0: // Windows Vista
                                            FOsVersion = wclWinVer.verWinVista;
                                            break;

                                        case 1: // Windows 7
                                            FOsVersion = wclWinVer.verWin7;
                                            break;

                                        case 2: // Windows 8
                                            FOsVersion = wclWinVer.verWin8;
                                            break;

                                        case 3: // Windows 8.1
                                            FOsVersion = wclWinVer.verWin81;
                                            break;
                                    }

                                    // A verWin8 or verWin81 value may be corrected to verWin10
                                    // here. This branch never gives verWin11.
                                    if((FOsVersion == wclWinVer.verWin8) || (FOsVersion == wclWinVer.verWin81))
                                    {
                                        // read more accurate OS version
                                        // on Win10 there will wrong info
                                        CheckWin10orAbove();
                                    }
                                    break;

                                case 10: // Windows 10 or 11
                                    // Example: kernel32.dll reports build 19045, so the registry
                                    // is read and CurrentBuild "22631" replaces it. Because 22631
                                    // is at least 20000, the result is verWin11.
                                    if (FOsBuild >= 19041)
                                    {
                                        // build numbers FOsBuild >= 19041 (Windows 10 version 2004) may not return correct OS version with respect to Windows 11
                                        // so the build number is read from the registry
                                        CheckWin10orAbove();
                                    }

                                    // build numbers under 20000 are Windows 10 and above are Windows 11
                                    if (FOsBuild >= 20000)
                                    {
                                        // This assignment overrides the verWin10 that
                                        // CheckWin10orAbove may have just set.
                                        FOsVersion = wclWinVer.verWin11;
                                    }
                                    else
                                    {
                                        FOsVersion = wclWinVer.verWin10;
                                    }
                                    break;
                            }
                        }
                    }

                    Marshal.FreeHGlobal(p);
                }
            }
        }

        /// <summary>
        /// Sets the defaults before reading, so any failed read leaves false, verUnknown and build
        /// 0.
        /// </summary>
        static wclOsVersion()
        {
            FIsWinIot = false;
            FOsBuild = 0;
            FOsVersion = wclWinVer.verUnknown;

            ReadIsWinIot();
            ReadOsVersion();
        }

        /// <summary>
        /// Is OS Windows IoT.
        /// </summary>
        public static bool IsWinIot { get { return FIsWinIot; } }

        /// <summary>
        /// Operation system version. 
        /// </summary>
        public static wclWinVer OsVersion { get { return FOsVersion; } }

        /// <summary>
        /// Operation system build number.
        /// </summary>
        public static UInt16 OsBuild { get { return FOsBuild; } }
    }
}
