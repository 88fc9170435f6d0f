/*
 * Declares the constants, byte-packed marshaling structures and stdcall delegate types used to
 * call a native Bluetooth stack through function pointers, plus one alias error code. Almost every
 * delegate returns a marshaled Win32 BOOL as bool and reports the stack's own status through
 * plStatus. Synchronous calls take plStatus and their results as out parameters, which the
 * marshaler writes back when the call returns. Calls that finish later take a window handle, a
 * message id and an lParam, so completion arrives as a window message; their status and result
 * slots are plain IntPtr, because an out parameter is only written back when the call returns.
 */
using System;
using System.Runtime.InteropServices;

using FILETIME = System.Runtime.InteropServices.ComTypes.FILETIME;


namespace soldeTix
{
  //
  // Toshiba stack API: the functions the radio resolves from TosBtAPI.dll
  // (HalGetFunctions), the structures they fill and helper declarations.
  // Signatures follow the wrappers in wclToshiba.cs and wclToshiba.ApiWrappers.cs.
  //

  internal static partial class wclToshiba
  {
    //
    // Values the backend passes to the stack.
    //

    // Connectability / discoverability mode values.
    private const ushort WCL_BT_MODE_OFF = TOSBTAPI_NONCONNECTABLE;
    /// <summary>
    /// Both mode constants are 16-bit words, matching the ushort mode parameters of the
    /// connectability and discoverability delegates below.
    /// </summary>
    private const ushort WCL_BT_MODE_ON = TOSBTAPI_CONNECTABLE;

    // Power switch values (BtSetPowerSwitch).
    private const ushort WCL_BT_VALUE_OFF = 0x0000;
    /// <summary>
    /// Passed as the ushort bSwitch of PBtSetPowerSwitch; the parameter is a 16-bit word, not a
    /// BOOL, so the values are ushort constants rather than bool.
    /// </summary>
    private const ushort WCL_BT_VALUE_ON = 0x0001;

    // Discovery option: devices are reported with their friendly names.
    private const uint WCL_BT_CLS_BOTH = TOSBTAPI_DD_NORMAL;
    // Remote device list condition: devices paired later than the condition
    // time (zero), that is the paired devices, not every device the stack knows.
    private const uint BTDI_PAIRED = TOSBTAPI_DEVCOND_PAIRINGTIME | TOSBTAPI_DEVCOND_NEW;
    // lParam of the discovery notifications: the window procedure
    // treats lParam 1 as the discovering message.
    private const int BTS_NUMBER_OF_RETRY = WCL_TOSHIBA_LPARAM_DISCOVERY;

    // Local names are up to 248 bytes (UTF-8), the stack buffers are 250.
    private static class soldeTixLocal
    {
      /// <summary>
      /// The limit counts UTF-8 bytes, not characters: 248 ASCII letters fit exactly, but a name
      /// made of two-byte characters reaches the limit at 124 characters.
      /// </summary>
      public const int WCL_MAX_BT_NAME_LEN = 248;
    }

    //
    // Structures.
    //

    /// <summary>
    /// Bluetooth address passed by pointer (BDADDR).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private class HlpBdAdd
    {
      /// <summary>
      /// ByValArray with SizeConst 6 makes the marshaler lay the address out inline as exactly six
      /// bytes. HlpBdAdd is a class, so passing it by value still passes a pointer to those six
      /// bytes, which is what the BdAddr parameters of the auto-reply PIN delegates need.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.U1)]
      public byte[] BdAddr;
    }

    /// <summary>
    /// BTUUIDINFO structure: UUID type (16, 32 or 128) and the UUID bytes
    /// in network order (a 16 bit UUID is in bytes 2 and 3).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTUUIDINFO
    {
      /// <summary>
      /// With Pack = 1 the struct is 18 bytes: the 2-byte type word followed directly by the 16
      /// UUID bytes, with no padding between them.
      /// </summary>
      [MarshalAs(UnmanagedType.U2)]
      public ushort wUUIDType;
      /// <summary>
      /// The array is always 16 bytes regardless of wUUIDType; for a 16-bit UUID 0xABCD, byte 2
      /// holds 0xAB and byte 3 holds 0xCD, and the other bytes are not part of the UUID.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
      public byte[] BtUUID;
    }

    /// <summary>
    /// BTVER structure: a version word, or its minor and major bytes.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Pack = 1)]
    private struct BTVER
    {
      /// <summary>
      /// Explicit layout with both fields at offset 0 makes them overlay the same two bytes, so a
      /// version can be read as one word or as two separate bytes without conversion.
      /// </summary>
      [FieldOffset(0)]
      public ushort wVer;
      /// <summary>
      /// On a little-endian platform, wVer = 0x0102 puts 0x02 in the byte at offset 0 and 0x01 in
      /// the byte at offset 1 of BtByteVer.
      /// </summary>
      [FieldOffset(0)]
      public BTBYTEVER BtByteVer;
    }

    /// <summary>
    /// BTSTRING structure: a string attribute of a service record.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTSTRING
    {
      /// <summary>
      /// dwSize is the length of the string data in bytes; it does not imply a terminating zero, so
      /// readers copy exactly dwSize bytes.
      /// </summary>
      [MarshalAs(UnmanagedType.U4)]
      public uint dwSize;
      /// <summary>
      /// A raw pointer: the marshaler does not copy the string, so its bytes live in the unmanaged
      /// block that holds the attribute and are valid only while that block is allocated.
      /// </summary>
      [MarshalAs(UnmanagedType.SysInt)]
      public IntPtr pbString;
    }

    /// <summary>
    /// BTPROTOCOL2 structure: one protocol descriptor (the protocol UUID and
    /// its parameters block).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTPROTOCOL2
    {
      /// <summary>
      /// Embedded by value, so the UUID's 18 bytes sit inline at the start of the descriptor, not
      /// behind a pointer.
      /// </summary>
      public BTUUIDINFO BtUUIDInfo;
      /// <summary>
      /// Size in bytes of the parameter block that pMemParam points to; with Pack = 1 this field
      /// sits at offset 18.
      /// </summary>
      [MarshalAs(UnmanagedType.U4)]
      public uint dwParamSize;
      /// <summary>
      /// Ends at offset 22, so the whole descriptor is 26 bytes in a 32-bit process and 30 bytes in
      /// a 64-bit one.
      /// </summary>
      [MarshalAs(UnmanagedType.SysInt)]
      public IntPtr pMemParam;
    }

    /// <summary>
    /// BTPROTOCOLPARAM structure filled by BtAnalyzeProtocolParameter2.
    /// dwSize is set by the caller; dwEnableParam tells which parameters
    /// hold values (0x00000008: bSCN).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTPROTOCOLPARAM
    {
      /// <summary>
      /// Because of Pack = 1, bSCN sits at offset 8 and pMemBNEPParam at offset 9, so the struct is
      /// 13 bytes in a 32-bit process and 17 in a 64-bit one; the size given here has to match the
      /// process bitness.
      /// </summary>
      [MarshalAs(UnmanagedType.U4)]
      public uint dwSize;
      /// <summary>
      /// A bit set of the parameters the stack filled; a field whose bit is clear holds no value,
      /// so bSCN is only meaningful when bit 0x00000008 is set.
      /// </summary>
      [MarshalAs(UnmanagedType.U4)]
      public uint dwEnableParam;
      /// <summary>
      /// The server channel number read from an RFCOMM protocol descriptor, a single byte that fits
      /// the bSCN and bServerChannelNum parameters of the serial-port delegates.
      /// </summary>
      [MarshalAs(UnmanagedType.U1)]
      public byte bSCN;
      /// <summary>
      /// Kept as a raw pointer; nothing in these declarations reads the block it points to.
      /// </summary>
      [MarshalAs(UnmanagedType.SysInt)]
      public IntPtr pMemBNEPParam;
    }

    //
    // Window procedure handler of wclToshibaWnd. Returns true when the
    // message was processed.
    //

    private delegate bool wclToshibaWndProcHandle(uint uMsg, IntPtr wParam, IntPtr lParam);

    //
    // Stack API functions.
    //

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtOpenAPI([In, MarshalAs(UnmanagedType.SysInt)] IntPtr hWndApl,
      [In, MarshalAs(UnmanagedType.LPStr)] string pszAplName, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Takes only the status out parameter, so it carries no window handle or name of its own.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtCloseAPI([MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Has no input at all; the result is the BOOL plus plStatus.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtExecBtMng([MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// dwMask selects the stack events to report; each selected event is posted as message uMessage
    /// to window hWndApp, so that window must exist before this call and stay alive while
    /// notifications are wanted.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtNotifyEvent([In, MarshalAs(UnmanagedType.U4)] uint dwMask,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hWndApp,
      [In, MarshalAs(UnmanagedType.U4)] uint uMessage);

    /// <summary>
    /// The marshaler fills the whole BTLOCALDEVINFO2 on return, so its managed layout has to match
    /// the native one byte for byte.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetLocalInfo2([Out()] out BTLOCALDEVINFO2 pBtLocalDeviceInfo2,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// The mode comes back as a 16-bit word, the same width as the values set through
    /// PBtSetConnectabilityMode.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetConnectabilityMode([MarshalAs(UnmanagedType.U2), Out()] out ushort pwConnectabilityMode,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtSetConnectabilityMode([In, MarshalAs(UnmanagedType.U2)] ushort wConnectabilityMode,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Discoverability is read and set separately from connectability, each through its own get and
    /// set pair with a 16-bit mode word.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetDiscoverabilityMode([MarshalAs(UnmanagedType.U2), Out()] out ushort pwDiscoverabilityMode,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtSetDiscoverabilityMode([In, MarshalAs(UnmanagedType.U2)] ushort wDiscoverabilityMode,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// There is no buffer-length parameter, so the stack writes into the array without knowing its
    /// size; the caller must pass an array at least as large as the stack's name buffer. In/Out
    /// copies the written bytes back into the managed array.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetLocalDeviceName([In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] pFriendlyName,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// The name goes in as raw bytes, not a string, so encoding and the terminating zero are
    /// handled by the caller.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtSetLocalDeviceName([In, MarshalAs(UnmanagedType.LPArray)] byte[] pFriendlyName,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Class of device is one 32-bit value for the local radio, read and written as a whole.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetClassOfDevice([MarshalAs(UnmanagedType.U4), Out()] out uint pClassOfDevice,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtSetClassOfDevice([In, MarshalAs(UnmanagedType.U4)] uint ClassOfDevice,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Asynchronous: the device list pointer, the status slot and lParam are all plain pointers,
    /// because the stack fills them after the call has returned and reports the end of discovery as
    /// uMessage to hWndApp.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtDiscoverRemoteDevice2([In, MarshalAs(UnmanagedType.SysInt)] IntPtr pMemDevInfoList,
      [In, MarshalAs(UnmanagedType.U4)] uint dwOption, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr plStatus,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hWndApp, [In, MarshalAs(UnmanagedType.U4)] uint uMessage,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lParam);

    /// <summary>
    /// Ends a discovery started through PBtDiscoverRemoteDevice2; only the status is reported.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtCancelDiscoverRemoteDevice([MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Synchronous: returns a pointer to a list the stack allocates, with pdwDevListNum giving the
    /// entry count. ftConditionTime is passed by value and filters the devices together with
    /// dwDeviceInformationFlag.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetRemoteDeviceList2([In, MarshalAs(UnmanagedType.U4)] uint dwDeviceInformationFlag,
      [In] FILETIME ftConditionTime, [MarshalAs(UnmanagedType.U4), Out()] out uint pdwDevListNum,
      [MarshalAs(UnmanagedType.SysInt), Out()] out IntPtr pMemDevInfoList, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// pBdAddr is a plain byte array marshaled as a pointer, so it must hold the six address bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetRemoteClassOfDevice([In, MarshalAs(UnmanagedType.LPArray)] byte[] pBdAddr,
      [MarshalAs(UnmanagedType.U4), Out()] out uint pClassOfDevice, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Reads a name the stack already has, synchronously; PBtDiscoverRemoteName below asks the
    /// remote device and reports through a window message instead.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetRemoteName([In, MarshalAs(UnmanagedType.LPArray)] byte[] pBdAddr,
      [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] pFriendlyName, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Takes the same address and name buffer as PBtGetRemoteName plus the window handle, message
    /// id and lParam used for asynchronous completion.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtDiscoverRemoteName([In, MarshalAs(UnmanagedType.LPArray)] byte[] pBdAddr,
      [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] pFriendlyName, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hWndApp, [In, MarshalAs(UnmanagedType.U4)] uint uMessage,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lParam);

    /// <summary>
    /// Both list calls return a pointer to stack-owned memory rather than a marshaled array, so the
    /// entries are read from that block by offset.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetConnectedDeviceList2([MarshalAs(UnmanagedType.SysInt), Out()] out IntPtr pMemConnectDevList,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetCIDList2([MarshalAs(UnmanagedType.SysInt), Out()] out IntPtr pMemCIDList,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// RSSI is a signed byte, so it is marshaled as I1 into an sbyte; values below zero arrive
    /// negative rather than as values above 127.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetRSSI([In, MarshalAs(UnmanagedType.U2)] ushort wConnectHandle,
      [MarshalAs(UnmanagedType.I1), Out()] out sbyte pchRSSI, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Maps an L2CAP channel id to the connection handle that PBtGetRSSI needs, so reading the
    /// signal of a channel takes this call first and PBtGetRSSI second.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetConnectionHandle([In, MarshalAs(UnmanagedType.U2)] ushort wCID,
      [MarshalAs(UnmanagedType.U2), Out()] out ushort pwConnectHandle, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// The device list is passed by reference, so the marshaler hands the stack a pointer to a copy
    /// of the struct.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtDeleteLinkKey([In] ref BTDEVICELIST pDeviceList,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// The flag is marshaled as a 4-byte Win32 BOOL, not a one-byte value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtSetSimplePairingMode([In, MarshalAs(UnmanagedType.Bool)] bool fSimplePairingMode,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetSimplePairingMode([MarshalAs(UnmanagedType.Bool), Out()] out bool pfSimplePairingMode,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Unlike the local flag, the remote simple pairing mode comes back as a 16-bit word.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetRemoteSimplePairingMode([In, MarshalAs(UnmanagedType.LPArray)] byte[] pBdAddr,
      [MarshalAs(UnmanagedType.U2), Out()] out ushort pwSimplePairingMode, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Three single-byte values form the reply for the device at pBdAddr.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtSetIOCapabilityResponse([In, MarshalAs(UnmanagedType.LPArray)] byte[] pBdAddr,
      [In, MarshalAs(UnmanagedType.U1)] byte IOCapability, [In, MarshalAs(UnmanagedType.U1)] byte OOBDataPresent,
      [In, MarshalAs(UnmanagedType.U1)] byte AuthenticationRequirements, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// The PIN is raw bytes with an explicit length and no terminator: a PIN of four ASCII digits
    /// is a 4-byte array with wSizeOfPinCode 4.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtSetAutoReplyPinCode([In] HlpBdAdd BdAddr, [In, MarshalAs(UnmanagedType.LPArray)] byte[] pPinCode,
      [In, MarshalAs(UnmanagedType.U2)] ushort wSizeOfPinCode, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Clears the PIN set by PBtSetAutoReplyPinCode for the same address, passed the same way
    /// through HlpBdAdd.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtClearAutoReplyPinCode([In] HlpBdAdd BdAddr, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Asynchronous L2CAP connect to the given PSM. It takes two window/message/lParam triples: one
    /// reports the end of the connect, the other reports received data, so both windows must stay
    /// alive for the life of the channel.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtConnect([In, MarshalAs(UnmanagedType.LPArray)] byte[] pBdAddr,
      [In, MarshalAs(UnmanagedType.U2)] ushort wPSM, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pBtLocalConfig,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pwCID, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pBtRemoteConfig,
      [In, MarshalAs(UnmanagedType.U4)] uint dwOption, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr plStatus,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hWndAppConnect, [In, MarshalAs(UnmanagedType.U4)] uint uMessageConnect,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lParamConnect, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hWndAppRecv,
      [In, MarshalAs(UnmanagedType.U4)] uint uMessageRecv, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lParamRecv);

    /// <summary>
    /// wCID is the channel id the stack reported through pwCID when the channel was opened.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtDisconnect([In, MarshalAs(UnmanagedType.U2)] ushort wCID,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// pdwProcSize reports how many bytes the stack processed, separately from the requested
    /// dwWriteSize.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtSendData([In, MarshalAs(UnmanagedType.U2)] ushort wCID,
      [In, MarshalAs(UnmanagedType.LPArray)] byte[] pbBuffer, [In, MarshalAs(UnmanagedType.U4)] uint dwWriteSize,
      [MarshalAs(UnmanagedType.U4), Out()] out uint pdwProcSize, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Unlike PBtSendData the buffer is a raw pointer, so the caller supplies unmanaged or pinned
    /// memory of dwBufferSize bytes and reads pdwReadSize bytes back from it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtRecvData([In, MarshalAs(UnmanagedType.U2)] ushort wCID,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pbBuffer, [In, MarshalAs(UnmanagedType.U4)] uint dwBufferSize,
      [MarshalAs(UnmanagedType.U4), Out()] out uint pdwReadSize, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Registers per-channel notifications delivered as uMessage to hWndApp; PBtCancelNotify
    /// removes them for the same wCID.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtNotify([In, MarshalAs(UnmanagedType.U2)] ushort wCID,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pBtNotifyInfo, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr plStatus,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hWndApp, [In, MarshalAs(UnmanagedType.U4)] uint uMessage,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lParam);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtCancelNotify([In, MarshalAs(UnmanagedType.U2)] ushort wCID,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Builds the service search pattern as a size and pointer pair, which fit the
    /// dwServiceSearchPatternSize and pbServiceSearchPattern parameters of
    /// PBtServiceSearchAttribute2.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtMakeServiceSearchPattern2([In] ref BTUUIDLIST pBtServClassUUIDs,
      [MarshalAs(UnmanagedType.U4), Out()] out uint pdwServiceSearchPatternSize,
      [MarshalAs(UnmanagedType.SysInt), Out()] out IntPtr pMemServiceSearchPattern, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Builds the attribute id list for BtUnivAttribute as a size and pointer pair, which fit the
    /// attribute list parameters of PBtServiceSearchAttribute2.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtMakeAttributeIDList2([In, MarshalAs(UnmanagedType.U4)] uint BtUnivAttribute,
      [MarshalAs(UnmanagedType.U4), Out()] out uint pdwAttributeIDListSize,
      [MarshalAs(UnmanagedType.SysInt), Out()] out IntPtr pMemAttributeIDList, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Opens an SDP channel asynchronously; the channel id written through pwCID is the wCID that
    /// the search and PBtDisconnectSDP take.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtConnectSDP([In, MarshalAs(UnmanagedType.LPArray)] byte[] pBdAddr,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pwCID, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr plStatus,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hWndApp, [In, MarshalAs(UnmanagedType.U4)] uint uMessage,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lParam);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtDisconnectSDP([In, MarshalAs(UnmanagedType.U2)] ushort wCID,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Runs the search on an open SDP channel; the result block, the status and the completion
    /// message all arrive after the call has returned, so every output is a plain pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtServiceSearchAttribute2([In, MarshalAs(UnmanagedType.U2)] ushort wCID,
      [In, MarshalAs(UnmanagedType.U4)] uint dwServiceSearchPatternSize, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pbServiceSearchPattern,
      [In, MarshalAs(UnmanagedType.U4)] uint dwAttributeIDListSize, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pbAttributeIDList,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pMemSDP_SSA_Result, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr plStatus,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hWndApp, [In, MarshalAs(UnmanagedType.U4)] uint uMessage,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lParam);

    /// <summary>
    /// Turns a raw search result into an attribute list allocated by the stack; that list is
    /// released through PBtFreePBTANALYZEDATTRLIST2.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtAnalyzeServiceAttributeLists2([In, MarshalAs(UnmanagedType.U4)] uint BtUnivAttribute,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pBtSDPSSAResult,
      [MarshalAs(UnmanagedType.SysInt), Out()] out IntPtr pMemAnalyzedAttributeList, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Takes the list pointer by reference, so the stack can change the caller's pointer when it
    /// frees the list.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtFreePBTANALYZEDATTRLIST2([In, Out, MarshalAs(UnmanagedType.SysInt)] ref IntPtr pMemAnalyzedAttributeList,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Reads protocol parameters such as the server channel from a protocol list into a
    /// BTPROTOCOLPARAM; the struct is passed by reference so dwSize goes in and the filled fields
    /// come back.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtAnalyzeProtocolParameter2([In, MarshalAs(UnmanagedType.SysInt)] IntPtr pBtProtocolList,
      [In, Out] ref BTPROTOCOLPARAM pBtProtocolParam, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Creates a named serial port bound to server channel bSCN and wPSM; the port name is the key
    /// that the connect, disconnect, notify and destroy calls below take.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtCreateCOMM([In, MarshalAs(UnmanagedType.LPStr)] string pszPortName,
      [In, MarshalAs(UnmanagedType.U1)] byte bSCN, [In, MarshalAs(UnmanagedType.U2)] ushort wPSM,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr plStatus);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtDestroyCOMM([In, MarshalAs(UnmanagedType.LPStr)] string pszPortName,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Asynchronous connect of a named port to a remote server channel; the address and channel id
    /// are plain pointers because the call returns before the connection is made.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtConnectCOMM2([In, MarshalAs(UnmanagedType.LPStr)] string pszPortName,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pBdAddr, [In, MarshalAs(UnmanagedType.U1)] byte bServerChannelNum,
      [In, MarshalAs(UnmanagedType.U2)] ushort wPSM, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pwCID,
      [In, MarshalAs(UnmanagedType.U4)] uint dwOption, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr plStatus,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hWndApp, [In, MarshalAs(UnmanagedType.U4)] uint uMessage,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lParam);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtDisconnectCOMM([In, MarshalAs(UnmanagedType.LPStr)] string pszPortName,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// wEventMask selects the port events to report; each is posted as uMessage to hWndApp.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtNotifyCOMM([In, MarshalAs(UnmanagedType.LPStr)] string pszPortName,
      [In, MarshalAs(UnmanagedType.U2)] ushort wEventMask, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pBdAddr,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pwCID, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr plStatus,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr hWndApp, [In, MarshalAs(UnmanagedType.U4)] uint uMessage,
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr lParam);

    /// <summary>
    /// Allocates a local server channel number; PBtFreeSCN releases the same number.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtAssignSCN([MarshalAs(UnmanagedType.U1), Out()] out byte pbSCN,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtFreeSCN([In, MarshalAs(UnmanagedType.U1)] byte bSCN,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Registers a raw service record and returns its handle in pulRecHandle;
    /// PBtRemoveServiceRecord needs that handle to remove the record later.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtAddServiceRecord([In, MarshalAs(UnmanagedType.LPArray)] byte[] pBdAddr,
      [In, MarshalAs(UnmanagedType.U4)] uint dwRecordSize, [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pbSDRecord,
      [MarshalAs(UnmanagedType.U4), Out()] out uint pulRecHandle, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtRemoveServiceRecord([In, MarshalAs(UnmanagedType.LPArray)] byte[] pBdAddr,
      [In, MarshalAs(UnmanagedType.U4)] uint ulRecHandle, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Allocates memory from the stack itself, returned as a raw pointer; PBtMemFree is the
    /// matching release.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.SysInt)]
    private delegate IntPtr PBtMemAlloc([In, MarshalAs(UnmanagedType.U4)] uint dwBytes,
      [In, MarshalAs(UnmanagedType.U4)] uint dwFlags);

    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    private delegate void PBtMemFree([In, MarshalAs(UnmanagedType.SysInt)] IntPtr pMem);

    /// <summary>
    /// bSwitch takes WCL_BT_VALUE_OFF or WCL_BT_VALUE_ON.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtSetPowerSwitch([In, MarshalAs(UnmanagedType.U2)] ushort bSwitch,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// The auto-connect information is passed by reference, so the stack receives a pointer to a
    /// copy of the struct.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtSetAutoConnectCOMMInfo([In] ref BTAUTOCONNECTCOMMINFO pBtAutoConnectCOMMInfo,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// The list pointer is passed by reference in both directions, so the stack can replace the
    /// caller's pointer with the block it fills.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetAutoConnectCOMMInfoList([In, Out, MarshalAs(UnmanagedType.SysInt)] ref IntPtr pMemCOMMInfoList,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Switches auto-connect for one named port through a 16-bit value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtSetAutoConnectCOMMState([In, MarshalAs(UnmanagedType.LPStr)] string pszPortName,
      [In, MarshalAs(UnmanagedType.U2)] ushort wAutoConnect, [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);

    /// <summary>
    /// Same pointer-by-reference pattern as the auto-connect list: the stack writes the address of
    /// the port information list into the caller's variable.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBtGetCOMMInfoList2([In, Out, MarshalAs(UnmanagedType.SysInt)] ref IntPtr pMemCOMMInfoList,
      [MarshalAs(UnmanagedType.I4), Out()] out int plStatus);
  }
}

namespace wclCommon
{
  public static partial class wclErrors
  {
    /// <summary>
    /// The value given to a property is invalid (the Toshiba radio's name is too long).
    /// </summary>
    public const int WCL_E_INVALID_PROPERTY_VALUE = WCL_E_INVALID_ARGUMENT;
  }
}
