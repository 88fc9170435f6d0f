/*
 * Declares the native pieces the Microsoft Bluetooth backend needs to reach the Windows stack:
 * fixed-layout structures, the radio manager COM interfaces, callback signatures and
 * function-pointer delegate types, plus the error codes its steps report. The only code that runs
 * is ConvertDescriptorType, which maps the library's descriptor enum onto the native one before a
 * descriptor reaches a GATT call. Each delegate type fixes calling convention and marshaling, so a
 * function pointer taken from a native DLL can be wrapped in it and called with managed arguments.
 * A second wclErrors partial adds public RFCOMM server socket codes to the shared error table.
 */
using System;
using System.Runtime.InteropServices;

using wclCommon;

namespace soldeTix
{
  // Win32 declarations of the Microsoft Bluetooth stack (BluetoothApis.h, bthdef.h, bthledef.h,
  // bluetoothleapis.h, minwinbase.h) as the wclMicrosoft pieces call them. The function pointer
  // types are resolved from bthprops.cpl / BluetoothAPIs.dll by wclMicrosoftRadio.HalGetFunctions.
  internal static partial class wclMicrosoft
  {
    /// <summary>
    /// Win32 error 87, typed uint so it compares directly with the DWORD results of the
    /// uint-returning Bluetooth delegates below without a cast.
    /// </summary>
    private const uint ERROR_INVALID_PARAMETER = 87;
    /// <summary>
    /// Win32 error 122, typed int so it compares with int values such as Marshal.GetLastWin32Error;
    /// the GATT delegates return HRESULTs, where this error arrives wrapped as 0x8007007A rather
    /// than 122.
    /// </summary>
    private const int ERROR_INSUFFICIENT_BUFFER = 122;

    #region Error codes
    // The radio code names these codes; the values are the ones the backend returns elsewhere for the
    // same step (see the README): LE WinRT async steps 331815..331818, events 327762, pairing thread
    // 327718, radio not available 327685, COM port not found yet 327734 (HalCreateComPort waits on it).
    private const int WCL_E_SUCCESS = wclErrors.WCL_E_SUCCESS;
    /// <summary>
    /// Aliases the shared out-of-memory code, so a result from either name compares equal.
    /// </summary>
    private const int WCL_E_ALLOCMEM_FAILED = wclErrors.WCL_E_OUT_OF_MEMORY;
    private const int WCL_E_CANNOT_CREATE_THREAD = 327718;
    /// <summary>
    /// Aliases the WinRT timeout code instead of defining a separate value.
    /// </summary>
    private const int WCL_E_WINRT_TIMEDOUT = wclWinRT.WCL_E_WINRT_TIMEDOUT;
    private const int WCL_E_BLUETOOTH_EVENT_NOT_CREATED = 327762;
    private const int WCL_E_BLUETOOTH_HARDWARE_NOT_SUPPORTED = 327685;
    private const int WCL_E_BLUETOOTH_COM_PORT_NOT_FOUND = 327734;
    private const int WCL_E_BLUETOOTH_CANNOT_CONNECT_SDP = 327800;
    private const int WCL_E_BLUETOOTH_CANNOT_SET_PAIRING_HANDLER = 331842;
    private const int WCL_E_BLUETOOTH_PAIRING_INVOKING_ERROR = 331816;
    private const int WCL_E_BLUETOOTH_CANNOT_GET_IASYNCINFO = 331817;
    private const int WCL_E_BLUETOOTH_PAIRING_TIMEOUT = 331815;
    private const int WCL_E_BLUETOOTH_PAIRING_OPERATION_ERROR = 331818;
    /// <summary>
    /// These five are named for the radio-switch steps through IMediaRadioManager: creating the
    /// manager, getting the instance collection, counting it, fetching one by index and setting its
    /// state.
    /// </summary>
    private const int WCL_E_WIN32_CREATE_RADIO_MAN_FAILED = 327850;
    private const int WCL_E_WIN32_GET_RADIO_INST_FAILED = 327851;
    private const int WCL_E_WIN32_GET_RADIO_INST_CNT_FAILED = 327852;
    private const int WCL_E_WIN32_GET_RADIO_INST_AT_FAILED = 327853;
    private const int WCL_E_WIN32_SET_RADIO_STATE_FAILED = 327854;
    #endregion

    #region Structures

    /// <summary>
    /// Win32 SYSTEMTIME: eight WORD fields, 16 bytes, in exactly this order; reordering them shifts
    /// every field of any structure that embeds it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct SYSTEMTIME
    {
      public UInt16 wYear;
      public UInt16 wMonth;
      public UInt16 wDayOfWeek;
      public UInt16 wDay;
      public UInt16 wHour;
      public UInt16 wMinute;
      public UInt16 wSecond;
      public UInt16 wMilliseconds;
    };
    // SYSTEMTIME

    // The union part of BTH_LE_UUID.
    [StructLayout(LayoutKind.Explicit)]
    private struct WCL_BTH_LE_UUID
    {
      /// <summary>
      /// Both fields start at offset 0, so the struct is 16 bytes, the size of Guid, and ShortUuid
      /// reads the first two bytes of the same storage; only one view is meaningful for a given
      /// UUID.
      /// </summary>
      [FieldOffset(0)]
      public UInt16 ShortUuid;
      [FieldOffset(0)]
      public Guid LongUuid;
    };
    // WCL_BTH_LE_UUID

    private enum IO_CAPABILITY : uint
    {
      /// <summary>
      /// Numeric values follow the Bluetooth IO capability codes 0 to 3, with 0xff for undefined;
      /// the uint base keeps the native 4-byte size.
      /// </summary>
      IoCaps_DisplayOnly = 0x00,
      IoCaps_DisplayYesNo = 0x01,
      IoCaps_KeyboardOnly = 0x02,
      IoCaps_NoInputNoOutput = 0x03,
      IoCaps_Undefined = 0xff
    };
    // IO_CAPABILITY

    // ws2bth.h declares it inside pshpack1.h.
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct SOCKADDR_BTH
    {
      /// <summary>
      /// Pack = 1 gives 2 + 8 + 16 + 4 = 30 bytes with btAddr at offset 2; default packing would
      /// move btAddr to offset 8 and grow the struct to 40, so the native side would read the wrong
      /// fields.
      /// </summary>
      public UInt16 addressFamily;
      public Int64 btAddr;
      public Guid serviceClassId;
      public UInt32 port;
    };
    // SOCKADDR_BTH

    // Input buffer of WCL_IOCTL_BTH_DISCONNECT_LE_DEVICE: a reserved value and the device address.
    [StructLayout(LayoutKind.Sequential)]
    private struct WCL_BTH_LE_ADDR
    {
      /// <summary>
      /// Default sequential packing inserts 4 padding bytes after Unk, so Address sits at offset 8
      /// and the buffer is 16 bytes.
      /// </summary>
      public UInt32 Unk;
      public Int64 Address;
    };
    // WCL_BTH_LE_ADDR

    // CM_NOTIFY_EVENT_DATA of a CM_NOTIFY_FILTER_TYPE_DEVICEHANDLE custom event carrying
    // GUID_BLUETOOTH_HCI_EVENT: the header followed by the BTH_HCI_EVENT_INFO data.
    [StructLayout(LayoutKind.Sequential)]
    private struct CM_NOTIFY_EVENT_DATA_HCI
    {
      /// <summary>
      /// These header fields must keep this order so HciInfo lands where the event data begins;
      /// DataSize tells how many of those data bytes are present, and EventGuid identifies what the
      /// data is.
      /// </summary>
      public wclCfgMgr.CM_NOTIFY_FILTER_TYPE FilterType;
      public UInt32 Reserved;
      public Guid EventGuid;
      public Int32 NameOffset;
      public UInt32 DataSize;
      public BTH_HCI_EVENT_INFO HciInfo;
    };
    // CM_NOTIFY_EVENT_DATA_HCI

    // A Bluetooth LE device found in the device manager (BTHLE\DEV_xxx instances).
    private struct wclMicrosoftBleDevice
    {
      /// <summary>
      /// Filled per device instance; Instance holds the device manager instance string the entry
      /// came from.
      /// </summary>
      public Int64 Address;
      public string Name;
      public string Instance;
    };

    // A GATT characteristic value changed subscription: the event handle returned by
    // BluetoothGATTRegisterEvent and the service handle it was registered on.
    private struct wclMsSubscriptions
    {
      /// <summary>
      /// The event handle is what PBluetoothGATTUnregisterEvent takes to end the subscription; the
      /// service handle records which hService was passed to PBluetoothGATTRegisterEvent.
      /// </summary>
      public IntPtr SubscriptionHandle;
      public IntPtr ServiceHandle;
    };

    #endregion

    #region Radio management (radiomgr.h), used to switch the radio on and off

    /// <summary>
    /// Values mirror radiomgr.h and must keep these numbers because they cross the COM boundary as
    /// a 32-bit value; the hardware and uncontrollable states reflect a hardware switch that
    /// software cannot override.
    /// </summary>
    private enum DEVICE_RADIO_STATE : uint
    {
      DRS_RADIO_ON = 0,
      DRS_SW_RADIO_OFF = 1,
      DRS_HW_RADIO_OFF = 2,
      DRS_SW_HW_RADIO_OFF = 3,
      DRS_HW_RADIO_ON_UNCONTROLLABLE = 4,
      DRS_RADIO_INVALID = 5,
      DRS_HW_RADIO_OFF_UNCONTROLLABLE = 6
    };

    /// <summary>
    /// Argument of IMediaRadioManager.OnSystemRadioStateChange; values mirror radiomgr.h.
    /// </summary>
    private enum SYSTEM_RADIO_STATE : uint
    {
      SRS_RADIO_ENABLED = 0,
      SRS_RADIO_DISABLED = 1
    };

    /// <summary>
    /// COM calls methods by vtable slot, so these methods must stay in the native interface order;
    /// PreserveSig returns each HRESULT as an int instead of throwing, and callers must test it for
    /// a negative value.
    /// </summary>
    [ComImport]
    [Guid("70AA1C9E-F2B4-4C61-86D3-6B9FB75FD1A2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IRadioInstance
    {
      [PreserveSig]
      int GetRadioManagerSignature(out Guid pguidSignature);
      [PreserveSig]
      int GetInstanceSignature([MarshalAs(UnmanagedType.BStr)] out string pbstrId);
      [PreserveSig]
      int GetFriendlyName(uint lcid, [MarshalAs(UnmanagedType.BStr)] out string pbstrName);
      [PreserveSig]
      int GetRadioState(out DEVICE_RADIO_STATE pRadioState);
      [PreserveSig]
      int SetRadioState(DEVICE_RADIO_STATE radioState, uint uTimeoutSec);
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.Bool)]
      bool IsMultiComm();
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.Bool)]
      bool IsAssociatingDevice();
    }

    /// <summary>
    /// Enumerate by calling GetCount first, then GetAt for each index from 0 to count minus 1.
    /// </summary>
    [ComImport]
    [Guid("E5791FAE-5665-4E0C-95BE-5FDE31644185")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IRadioInstanceCollection
    {
      [PreserveSig]
      int GetCount(out uint pcInstance);
      [PreserveSig]
      int GetAt(uint uIndex, out IRadioInstance ppRadioInstance);
    }

    /// <summary>
    /// The path to a radio is manager, then GetRadioInstances, then an instance by index, then
    /// SetRadioState with a timeout in seconds.
    /// </summary>
    [ComImport]
    [Guid("6CFDCAB5-FC47-42A5-9241-074B58830E73")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IMediaRadioManager
    {
      [PreserveSig]
      int GetRadioInstances(out IRadioInstanceCollection ppCollection);
      [PreserveSig]
      int OnSystemRadioStateChange(SYSTEM_RADIO_STATE sysRadioState, uint uTimeoutSec);
    }

    #endregion

    #region Descriptor type conversion (the two enums list the types in the same order)

    /// <summary>
    /// Each named library type maps to the native type of the same name, for example
    /// dtCharacteristicFormat to CharacteristicFormat; any other value falls into default and
    /// becomes CustomDescriptor, so a new named type needs its own case or it is sent as custom.
    /// </summary>
    private static BTH_LE_GATT_DESCRIPTOR_TYPE ConvertDescriptorType(wclGattDescriptorType DescriptorType)
    {
      switch (DescriptorType)
      {
        case wclGattDescriptorType.dtCharacteristicExtendedProperties:
          return BTH_LE_GATT_DESCRIPTOR_TYPE.CharacteristicExtendedProperties;
        case wclGattDescriptorType.dtCharacteristicUserDescription:
          return BTH_LE_GATT_DESCRIPTOR_TYPE.CharacteristicUserDescription;
        case wclGattDescriptorType.dtClientCharacteristicConfiguration:
          return BTH_LE_GATT_DESCRIPTOR_TYPE.ClientCharacteristicConfiguration;
        case wclGattDescriptorType.dtServerCharacteristicConfiguration:
          return BTH_LE_GATT_DESCRIPTOR_TYPE.ServerCharacteristicConfiguration;
        case wclGattDescriptorType.dtCharacteristicFormat:
          return BTH_LE_GATT_DESCRIPTOR_TYPE.CharacteristicFormat;
        case wclGattDescriptorType.dtCharacteristicAggregateFormat:
          return BTH_LE_GATT_DESCRIPTOR_TYPE.CharacteristicAggregateFormat;
        default:
          return BTH_LE_GATT_DESCRIPTOR_TYPE.CustomDescriptor;
      }
    }

    #endregion

    #region Callbacks

    /// <summary>
    /// Winapi selects the platform default convention, stdcall on x86, and the bool return is
    /// marshaled as a 4-byte BOOL; a delegate instance handed to native code must stay referenced
    /// while registered, or the garbage collector can free it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PFN_AUTHENTICATION_CALLBACK(IntPtr pvParam, ref BLUETOOTH_DEVICE_INFO pDevice);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PFN_AUTHENTICATION_CALLBACK_EX(IntPtr pvParam,
      ref BLUETOOTH_AUTHENTICATION_CALLBACK_PARAMS pAuthCallbackParams);

    /// <summary>
    /// Context comes back as the CallbackContext value given to PBluetoothGATTRegisterEvent.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate void PFNBLUETOOTH_GATT_EVENT_CALLBACK(BTH_LE_GATT_EVENT_TYPE EventType,
      ref BLUETOOTH_GATT_VALUE_CHANGED_EVENT EventOutParameter, IntPtr Context);

    #endregion

    #region Bluetooth API (bthprops.cpl / BluetoothAPIs.dll)

    /// <summary>
    /// SetLastError = true makes Marshal.GetLastWin32Error report the native error after a failed
    /// call; the return value is a find handle, zero on failure, and each radio handle returned
    /// through phRadio is a separate handle from the find handle.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    private delegate IntPtr PBluetoothFindFirstRadio(ref BLUETOOTH_FIND_RADIO_PARAMS pbtfrp, out IntPtr phRadio);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBluetoothFindRadioClose(IntPtr hFind);

    /// <summary>
    /// Returns a Win32 error code, 0 on success; as with the other Bluetooth info structures,
    /// dwSize must be set before the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    private delegate uint PBluetoothGetRadioInfo(IntPtr hRadio, ref BLUETOOTH_RADIO_INFO pRadioInfo);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBluetoothIsConnectable(IntPtr hRadio);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBluetoothIsDiscoverable(IntPtr hRadio);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBluetoothEnableIncomingConnections(IntPtr hRadio,
      [MarshalAs(UnmanagedType.Bool)] bool fEnabled);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBluetoothEnableDiscovery(IntPtr hRadio, [MarshalAs(UnmanagedType.Bool)] bool fEnabled);

    /// <summary>
    /// Enumeration is FindFirstDevice, then FindNextDevice until it returns false, then
    /// FindDeviceClose on the handle.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    private delegate IntPtr PBluetoothFindFirstDevice(ref BLUETOOTH_DEVICE_SEARCH_PARAMS pbtsp,
      ref BLUETOOTH_DEVICE_INFO pbtdi);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBluetoothFindNextDevice(IntPtr hFind, ref BLUETOOTH_DEVICE_INFO pbtdi);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBluetoothFindDeviceClose(IntPtr hFind);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    private delegate uint PBluetoothGetDeviceInfo(IntPtr hRadio, ref BLUETOOTH_DEVICE_INFO pbtdi);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    private delegate uint PBluetoothRemoveDevice(ref BLUETOOTH_ADDRESS pAddress);

    /// <summary>
    /// pbtdi is an IntPtr so IntPtr.Zero can be passed to register for every device; the callback
    /// delegate must stay referenced until PBluetoothUnregisterAuthentication is called with the
    /// returned handle.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    private delegate uint PBluetoothRegisterForAuthentication(IntPtr pbtdi, out IntPtr phRegHandle,
      PFN_AUTHENTICATION_CALLBACK pfnCallback, IntPtr pvParam);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    private delegate uint PBluetoothRegisterForAuthenticationEx(IntPtr pbtdiIn, out IntPtr phRegHandleOut,
      PFN_AUTHENTICATION_CALLBACK_EX pfnCallbackIn, IntPtr pvParam);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBluetoothUnregisterAuthentication(IntPtr hRegHandle);

    /// <summary>
    /// ulPasskeyLength counts characters of pszPasskey, not bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    private delegate uint PBluetoothAuthenticateDevice(IntPtr hwndParent, IntPtr hRadio,
      ref BLUETOOTH_DEVICE_INFO pbtbi, [MarshalAs(UnmanagedType.LPWStr)] string pszPasskey, uint ulPasskeyLength);

    /// <summary>
    /// pbtOobData is an IntPtr so IntPtr.Zero can be passed when no out-of-band data is used.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    private delegate uint PBluetoothAuthenticateDeviceEx(IntPtr hwndParentIn, IntPtr hRadioIn,
      ref BLUETOOTH_DEVICE_INFO pbtdiInout, IntPtr pbtOobData,
      BLUETOOTH_AUTHENTICATION_REQUIREMENTS authenticationRequirement);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    private delegate uint PBluetoothSendAuthenticationResponse(IntPtr hRadio, ref BLUETOOTH_DEVICE_INFO pbtdi,
      [MarshalAs(UnmanagedType.LPWStr)] string pszPasskey);

    /// <summary>
    /// The response is passed as a raw pointer, so the caller must marshal the response structure
    /// into unmanaged memory and keep it valid for the call.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    private delegate uint PBluetoothSendAuthenticationResponseEx(IntPtr hRadioIn, IntPtr pauthResponse);

    /// <summary>
    /// LPStruct passes the Guid by pointer, matching a native GUID pointer parameter.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    private delegate uint PBluetoothSetServiceState(IntPtr hRadio, ref BLUETOOTH_DEVICE_INFO pbtdi,
      [MarshalAs(UnmanagedType.LPStruct)] Guid pGuidService, uint dwServiceFlags);

    [UnmanagedFunctionPointer(CallingConvention.Winapi, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private delegate bool PBthpEnableConnectableAndDiscoverable(IntPtr hRadio,
      [MarshalAs(UnmanagedType.Bool)] bool Connectable, [MarshalAs(UnmanagedType.Bool)] bool Discoverable);

    #endregion

    #region Bluetooth LE GATT API (BluetoothAPIs.dll), HRESULT results

    /// <summary>
    /// The GATT functions report failure through their HRESULT return rather than the last error,
    /// so these delegates omit SetLastError and callers test the result for a negative value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTAbortReliableWrite(IntPtr hDevice, ulong ReliableWriteContext, uint Flags);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTBeginReliableWrite(IntPtr hDevice, out ulong ReliableWriteContext, uint Flags);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTEndReliableWrite(IntPtr hDevice, ulong ReliableWriteContext, uint Flags);

    /// <summary>
    /// [In, Out] copies what native code writes back into the managed array; the count parameters
    /// are ushort, so a buffer holds at most 65535 entries, and the Actual output gives the count
    /// needed or returned.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTGetCharacteristics(IntPtr hDevice, ref BTH_LE_GATT_SERVICE Service,
      ushort CharacteristicsBufferCount, [In, Out] BTH_LE_GATT_CHARACTERISTIC[] CharacteristicsBuffer,
      out ushort CharacteristicsBufferActual, uint Flags);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTGetServices(IntPtr hDevice, ushort ServicesBufferCount,
      [In, Out] BTH_LE_GATT_SERVICE[] ServicesBuffer, out ushort ServicesBufferActual, uint Flags);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTGetIncludedServices(IntPtr hDevice, ref BTH_LE_GATT_SERVICE ParentService,
      ushort IncludedServicesBufferCount, [In, Out] BTH_LE_GATT_SERVICE[] IncludedServicesBuffer,
      out ushort IncludedServicesBufferActual, uint Flags);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTGetDescriptors(IntPtr hDevice, ref BTH_LE_GATT_CHARACTERISTIC Characteristic,
      ushort DescriptorsBufferCount, [In, Out] BTH_LE_GATT_DESCRIPTOR[] DescriptorsBuffer,
      out ushort DescriptorsBufferActual, uint Flags);

    /// <summary>
    /// The value is passed as a raw pointer because the native value structure has a
    /// variable-length data tail; the SizeRequired output reports the size to allocate.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTGetCharacteristicValue(IntPtr hDevice,
      ref BTH_LE_GATT_CHARACTERISTIC Characteristic, uint CharacteristicValueDataSize, IntPtr CharacteristicValue,
      out ushort CharacteristicValueSizeRequired, uint Flags);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTGetDescriptorValue(IntPtr hDevice, ref BTH_LE_GATT_DESCRIPTOR Descriptor,
      uint DescriptorValueDataSize, IntPtr DescriptorValue, out ushort DescriptorValueSizeRequired, uint Flags);

    /// <summary>
    /// ReliableWriteContext is the value from PBluetoothGATTBeginReliableWrite when part of a
    /// reliable write, and zero otherwise.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTSetCharacteristicValue(IntPtr hDevice,
      ref BTH_LE_GATT_CHARACTERISTIC Characteristic, IntPtr CharacteristicValue, ulong ReliableWriteContext,
      uint Flags);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTSetDescriptorValue(IntPtr hDevice, ref BTH_LE_GATT_DESCRIPTOR Descriptor,
      IntPtr DescriptorValue, uint Flags);

    /// <summary>
    /// The callback delegate must stay referenced until PBluetoothGATTUnregisterEvent is called
    /// with the returned event handle.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTRegisterEvent(IntPtr hService, BTH_LE_GATT_EVENT_TYPE EventType,
      ref BLUETOOTH_GATT_VALUE_CHANGED_EVENT_REGISTRATION EventParameterIn, PFNBLUETOOTH_GATT_EVENT_CALLBACK Callback,
      IntPtr CallbackContext, out IntPtr pEventHandle, uint Flags);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PBluetoothGATTUnregisterEvent(IntPtr EventHandle, uint Flags);

    #endregion
  }
}

namespace wclCommon
{
  // RFCOMM server socket codes of the Microsoft backend (the RFCOMM client piece returns the same
  // values for the same steps: socket 0x50037, event 0x50039, event select 0x5003A).
  public static partial class wclErrors
  {
    /// <summary>
    /// Declared public in the shared wclErrors partial, so code outside this namespace can compare
    /// results against them.
    /// </summary>
    public const int WCL_E_SOCKET_CREATION_FAILED = 0x00050037;
    public const int WCL_E_RFCOMM_SERVER_EVENT_CREATION_FAILED = 0x00050039;
    public const int WCL_E_RFCOMM_SERVER_SOCKET_EVENT_REGISTRATION_FAILED = 0x0005003A;
  }
}
