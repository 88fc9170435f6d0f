/*
 * Declares advapi32 registry functions, along with the access-right, value-type and notification
 * constants they take and the two predefined root handles. A caller opens or creates a key with
 * RegOpenKeyEx or RegCreateKeyEx, or their older forms. It then reads, writes or deletes values
 * through the returned handle, and can wait for changes with RegNotifyChangeKeyValue. Each opened
 * handle must then be closed with RegCloseKey.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace wclCommon
{
  // This class exposes basic Windows Registry functions.
  public static class wclWinReg
  {
    #region Registry key type definitions

    /// <summary>
    /// Specific access rights, combined with bitwise OR into samDesired.
    /// </summary>
    public const UInt32 KEY_QUERY_VALUE = 0x1;
    public const UInt32 KEY_SET_VALUE = 0x2;
    public const UInt32 KEY_CREATE_SUB_KEY = 0x4;
    public const UInt32 KEY_ENUMERATE_SUB_KEYS = 0x8;
    public const UInt32 KEY_NOTIFY = 0x10;
    public const UInt32 KEY_CREATE_LINK = 0x20;
    /// <summary>
    /// Selects the 64-bit registry view, so a 32-bit process reaches keys that WOW64 would
    /// otherwise redirect; OR it with the other rights.
    /// </summary>
    public const UInt32 KEY_WOW64_64KEY = 0x100;
    /// <summary>
    /// 0x20019 is the standard read rights 0x20000 plus KEY_QUERY_VALUE 0x1, KEY_ENUMERATE_SUB_KEYS
    /// 0x8 and KEY_NOTIFY 0x10; KEY_WRITE 0x20006 is the same base plus KEY_SET_VALUE 0x2 and
    /// KEY_CREATE_SUB_KEY 0x4.
    /// </summary>
    public const UInt32 KEY_READ = 0x20019;
    public const UInt32 KEY_WRITE = 0x20006;
    /// <summary>
    /// 0xF003F is the full standard rights 0xF0000 plus all six specific rights above:
    /// 0x1+0x2+0x4+0x8+0x10+0x20 = 0x3F.
    /// </summary>
    public const UInt32 KEY_ALL_ACCESS = 0xF003F;

    public const UInt32 REG_OPTION_NON_VOLATILE = 0x0;
    public const UInt32 REG_SZ = 1u;
    public const UInt32 REG_BINARY = 3u;
    public const UInt32 REG_DWORD = 4u;
    public const UInt32 REG_MULTI_SZ = 7u;

    /// <summary>
    /// Filter for RegNotifyChangeKeyValue that reports added, deleted or changed values of the key.
    /// </summary>
    public const UInt32 REG_NOTIFY_CHANGE_LAST_SET = 0x00000004;

    /// <summary>
    /// The registry functions return their Win32 error code directly, so results are compared with
    /// this value rather than read through GetLastError.
    /// </summary>
    public const Int32 ERROR_SUCCESS = 0;

    /// <summary>
    /// Enum forms of KEY_QUERY_VALUE and REG_DWORD; their values are taken from the constants, so
    /// the two stay equal.
    /// </summary>
    public enum REG_SAM_FLAGS : uint
    {
      KEY_QUERY_VALUE = wclWinReg.KEY_QUERY_VALUE
    }

    public enum REG_VALUE_TYPE : uint
    {
      REG_DWORD = wclWinReg.REG_DWORD
    }

    #endregion Registry key type definitions

    #region Function imports

    /// <summary>
    /// CharSet.Auto binds the Unicode entry point on current Windows. ulOptions is reserved and
    /// passed as 0, and on success phkResult holds a handle to close with RegCloseKey.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegOpenKeyEx(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey,
      [In, MarshalAs(UnmanagedType.LPTStr)] string lpSubKey,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 ulOptions,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 samDesired,
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr phkResult);

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegOpenKey(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey,
      [In, MarshalAs(UnmanagedType.LPTStr)] string lpSubKey,
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr phkResult);

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegCreateKey(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey,
      [In, MarshalAs(UnmanagedType.LPTStr)] string lpSubKey,
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr phkResult);

    /// <summary>
    /// lpSecurityAttributes and lpdwDisposition are IntPtr so that IntPtr.Zero can be passed for
    /// default security and when it does not matter whether the key was created or opened.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegCreateKeyEx(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey,
      [In, MarshalAs(UnmanagedType.LPTStr)] string lpSubKey,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 Reserved,
      [In, MarshalAs(UnmanagedType.LPTStr)] string lpClass,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 dwOptions,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 samDesired,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpSecurityAttributes,
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr phkResult,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpdwDisposition);

    /// <summary>
    /// DWORD overload: lpData is passed as a four-byte value, so cbData is 4.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegSetValueEx(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey,
      [In, MarshalAs(UnmanagedType.LPTStr)] string lpValueName,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 Reserved,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 dwType,
      [In, Out, MarshalAs(UnmanagedType.U4)] ref UInt32 lpData,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 cbData);

    /// <summary>
    /// Byte-array overload for binary or encoded string data; cbData is the byte count written and
    /// must not exceed the array length.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegSetValueEx(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey,
      [In, MarshalAs(UnmanagedType.LPTStr)] string lpValueName,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 Reserved,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 dwType,
      [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.U1, SizeParamIndex = 5)] byte[] lpData,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 cbData);

    /// <summary>
    /// Raw-buffer overload: with lpData as IntPtr.Zero the call stores the value's size in bytes in
    /// lpcbData, so a caller can allocate that much and call again.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegQueryValueEx(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey,
      [In, MarshalAs(UnmanagedType.LPTStr)] string lpValueName,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpReserved,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpType,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpData,
      [In, Out, MarshalAs(UnmanagedType.U4)] ref UInt32 lpcbData);

    /// <summary>
    /// DWORD overload: set lpcbData to 4 before the call; a larger stored value returns
    /// ERROR_MORE_DATA.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegQueryValueEx(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey,
      [In, MarshalAs(UnmanagedType.LPTStr)] string lpValueName,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpReserved,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpType,
      [In, Out, MarshalAs(UnmanagedType.U4)] ref UInt32 lpData,
      [In, Out, MarshalAs(UnmanagedType.U4)] ref UInt32 lpcbData);

    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegDeleteValue(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey,
      [In, MarshalAs(UnmanagedType.LPTStr)] string lpValueName);

    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegCloseKey(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey);

    /// <summary>
    /// With fAsynchronous true the call returns at once and hEvent is signaled on the first
    /// matching change. The request fires only once, so it must be made again to keep watching, and
    /// the key needs KEY_NOTIFY access.
    /// </summary>
    [DllImport("advapi32.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegNotifyChangeKeyValue(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey,
      [In, MarshalAs(UnmanagedType.Bool)] bool bWatchSubtree,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 dwNotifyFilter,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hEvent,
      [In, MarshalAs(UnmanagedType.Bool)] bool fAsynchronous);

    /// <summary>
    /// Fails for a key that still has subkeys.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegDeleteKey(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey,
      [In, MarshalAs(UnmanagedType.LPTStr)] string lpSubKey);

    /// <summary>
    /// Call with dwIndex 0, 1, 2 and so on until ERROR_NO_MORE_ITEMS. Before each call, set
    /// lpcchName to the StringBuilder capacity in characters; on return it holds the name length
    /// without the terminating null.
    /// </summary>
    [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 RegEnumKeyEx(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hKey,
      [In, MarshalAs(UnmanagedType.U4)] UInt32 dwIndex,
      [Out, MarshalAs(UnmanagedType.LPTStr)] StringBuilder lpName,
      [In, Out, MarshalAs(UnmanagedType.U4)] ref UInt32 lpcchName,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpReserved,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpClass,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpcchClass,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lpftLastWriteTime);

    #endregion Function imports

    #region Predefined keys

    // Registry key HKEY_LOCAL_MACHINE definition
    public static IntPtr HKEY_LOCAL_MACHINE = new IntPtr(unchecked((Int32)0x80000002));
    // Registry key HKEY_CURRENT_USER definition
    public static IntPtr HKEY_CURRENT_USER = new IntPtr(unchecked((Int32)0x80000001));

    #endregion Predefined keys
  }
}
