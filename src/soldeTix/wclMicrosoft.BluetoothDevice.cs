/*
 * Declares the managed COM views of the Windows Runtime Bluetooth device class, along with its
 * version-specific extension interfaces, its static factories and the async and event callback
 * shapes they use. Because of PreserveSig, every method hands back the native HRESULT as its int
 * result instead of throwing, so callers must check it. Strings cross as raw HSTRING handles in
 * IntPtr. A device is obtained by calling a factory on the statics interface, waiting for the
 * returned async operation to finish and then calling GetResults. The result is the instance
 * interface, where properties are read and events are registered. The declarations only describe
 * vtable layouts and hold no state.
 */
using System;
using System.Runtime.InteropServices;

using wclCommon;
using TrustLevel = wclCommon.wclWinRT.TrustLevel;
using IHostName = wclCommon.wclWinRT.IHostName;
using IBufferVectorView = wclCommon.wclWinRT.IBufferVectorView;
using EventRegistrationToken = wclCommon.wclWinRT.EventRegistrationToken;
using IDeviceInformation = wclCommon.wclWinRT.IDeviceInformation;
using AsyncStatus = wclCommon.wclWinRT.AsyncStatus;
using IInspectable = wclCommon.wclWinRT.IInspectable;

namespace soldeTix
{
internal static partial class wclMicrosoft
{
  /// <summary>
  /// Instance interface of a device object. The runtime maps members to vtable slots purely by
  /// position after the three IUnknown slots, so inserting, removing or reordering a method here
  /// would make calls land on the wrong native function.
  /// </summary>
  [ComImport]
  [Guid("2335B156-90D2-4A04-AEF5-0E20B9E6B707")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  private interface IBluetoothDevice
  {
    /// <summary>
    /// InterfaceIsIUnknown supplies only the IUnknown slots, so the three IInspectable methods are
    /// declared by hand first. Dropping them would shift every later member down by three slots.
    /// The same layout rule applies to each interface in this file that starts with them.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetIids(
      [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetRuntimeClassName(
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetTrustLevel(
      [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
    /// <summary>
    /// Under the WinRT ABI the returned HSTRING belongs to the caller, which must copy the text and
    /// then release the handle with WindowsDeleteString, or the string leaks.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_DeviceId(
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr value);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_HostName(
      [MarshalAs(UnmanagedType.Interface)] out IHostName value);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_Name(
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr value);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_ClassOfDevice(
      [MarshalAs(UnmanagedType.Interface)] out IBluetoothClassOfDevice value);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_SdpRecords(
      [MarshalAs(UnmanagedType.Interface)] out IBufferVectorView value);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_RfcommServices(
      [MarshalAs(UnmanagedType.Interface)] out IRfcommDeviceServiceVectorView value);
    /// <summary>
    /// The enum is marshaled as U4 because WinRT enums are 32-bit values.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_ConnectionStatus(
      [MarshalAs(UnmanagedType.U4)] out BluetoothConnectionStatus value);
    /// <summary>
    /// The 48-bit Bluetooth address sits in the low bits of the 64-bit value, so the address
    /// 00:11:22:33:44:55 reads as 0x001122334455.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_BluetoothAddress(
      [MarshalAs(UnmanagedType.U8)] out UInt64 value);
    /// <summary>
    /// The token written here is the only handle for unregistering. The same token must later be
    /// passed to remove_NameChanged, or the handler stays attached and keeps the managed callback
    /// object alive.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int add_NameChanged(
      [In, MarshalAs(UnmanagedType.Interface)]
      IBluetoothDeviceEventHandler handler,
      out EventRegistrationToken token);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int remove_NameChanged(
      [In]
      EventRegistrationToken token);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int add_SdpRecordsChanged(
      [In, MarshalAs(UnmanagedType.Interface)]
      IBluetoothDeviceEventHandler handler,
      out EventRegistrationToken token);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int remove_SdpRecordsChanged(
      [In]
      EventRegistrationToken token);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int add_ConnectionStatusChanged(
      [In, MarshalAs(UnmanagedType.Interface)]
      IBluetoothDeviceEventHandler handler,
      out EventRegistrationToken token);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int remove_ConnectionStatusChanged(
      [In]
      EventRegistrationToken token);
  }
  
  /// <summary>
  /// Extension interface on the same device object. A cast to it succeeds only if the runtime
  /// object implements it, so the query's failure has to be handled rather than assumed away.
  /// </summary>
  [ComImport]
  [Guid("0133F954-B156-4DD0-B1F5-C11BC31A5163")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  private interface IBluetoothDevice2
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetIids(
      [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetRuntimeClassName(
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetTrustLevel(
      [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_DeviceInformation(
      [MarshalAs(UnmanagedType.Interface)] out IDeviceInformation value);
  }

  /// <summary>
  /// Further extension interface on the device object, reached the same way as IBluetoothDevice2.
  /// It yields an identity object instead of a string.
  /// </summary>
  [ComImport]
  [Guid("817C34AD-0E9C-42B2-A8DC-3E8094940D12")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  private interface IBluetoothDevice4
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetIids(
      [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetRuntimeClassName(
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetTrustLevel(
      [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_BluetoothDeviceId(
      [MarshalAs(UnmanagedType.Interface)] out IBluetoothDeviceId value);
  }
  
  /// <summary>
  /// Async operation returned by the static factories. Its GetResults hands back the instance
  /// interface declared above.
  /// </summary>
  [ComImport]
  [Guid("b58d8d19-44bd-5ac0-a0d6-1b50800f3181")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  private interface IBluetoothDeviceAsyncOperation
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetIids(
      [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetRuntimeClassName(
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetTrustLevel(
      [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
    /// <summary>
    /// Under the WinRT async pattern the Completed handler may be assigned only once. If the
    /// operation has already finished, the handler can be invoked at once, possibly before
    /// put_Completed returns.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int put_Completed(
      [In, MarshalAs(UnmanagedType.Interface)]
      IBluetoothDeviceAsyncOperationCompletedHandler handler);

    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_Completed(
      [MarshalAs(UnmanagedType.Interface)] out IBluetoothDeviceAsyncOperationCompletedHandler handler);
    /// <summary>
    /// Valid only after completion with status Completed. Calling it while the operation is still
    /// running or after an error returns a failure HRESULT instead of a device.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetResults(
      [MarshalAs(UnmanagedType.Interface)] out IBluetoothDevice results);
  }

  /// <summary>
  /// Callback implemented on the managed side and passed to put_Completed. Invoke receives the same
  /// operation and its final status, and GetResults should be called only when that status is
  /// Completed.
  /// </summary>
  [ComImport]
  [Guid("b2e8cdd1-66aa-5892-85a3-8f0b165e43fc")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  private interface IBluetoothDeviceAsyncOperationCompletedHandler
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int Invoke(
      [In, MarshalAs(UnmanagedType.Interface)] IBluetoothDeviceAsyncOperation asyncInfo,
      [In, MarshalAs(UnmanagedType.U4)] AsyncStatus status);
  }
  
  /// <summary>
  /// Single handler shape shared by the name, SDP record and connection status events. Because the
  /// event argument is typed only as IInspectable, a handler registered for several events cannot
  /// tell them apart from its arguments alone.
  /// </summary>
  [ComImport]
  [Guid("db56ce1c-5e9f-5138-9227-b1a66d60bc1b")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  private interface IBluetoothDeviceEventHandler
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int Invoke(
      [In, MarshalAs(UnmanagedType.Interface)]
      IBluetoothDevice sender,
      [In, MarshalAs(UnmanagedType.Interface)]
      IInspectable e);
  }

  [ComImport]
  [Guid("C17949AF-57C1-4642-BCCE-E6C06B20AE76")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  private interface IBluetoothDeviceId
  {
    /// <summary>
    /// Identity object exposing the device id string and which radio technologies the device uses.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetIids(
      [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetRuntimeClassName(
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetTrustLevel(
      [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_Id(
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr value);
    /// <summary>
    /// WinRT booleans are one byte, so U1 is required. Default bool marshaling would read a
    /// four-byte BOOL and pick up adjacent memory.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_IsClassicDevice(
      [MarshalAs(UnmanagedType.U1)] out bool value);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int get_IsLowEnergyDevice(
      [MarshalAs(UnmanagedType.U1)] out bool value);
  }

  /// <summary>
  /// Static factory interface. It is obtained from the runtime class's activation factory, not by
  /// casting a device instance.
  /// </summary>
  [ComImport]
  [Guid("0991DF51-57DB-4725-BBD7-84F64327EC2C")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  private interface IBluetoothDeviceStatics
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetIids(
      [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetRuntimeClassName(
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetTrustLevel(
      [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
    /// <summary>
    /// The device id is an HSTRING created by the caller. The callee does not take ownership, so
    /// the caller releases it after the call returns. No device is produced synchronously; only an
    /// async operation is returned.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int FromIdAsync(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr deviceId,
      [MarshalAs(UnmanagedType.Interface)] out IBluetoothDeviceAsyncOperation operation);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int FromHostNameAsync(
      [In, MarshalAs(UnmanagedType.Interface)] IHostName hostName,
      [MarshalAs(UnmanagedType.Interface)] out IBluetoothDeviceAsyncOperation operation);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int FromBluetoothAddressAsync(
      [In, MarshalAs(UnmanagedType.U8)] UInt64 address,
      [MarshalAs(UnmanagedType.Interface)] out IBluetoothDeviceAsyncOperation operation);
    /// <summary>
    /// Returns a selector query string, as an HSTRING owned by the caller, that device enumeration
    /// can use to list Bluetooth devices.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetDeviceSelector(
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);
  }
  
  /// <summary>
  /// Second static interface on the same activation factory. Each method returns a caller-owned
  /// HSTRING selector narrowed by one criterion.
  /// </summary>
  [ComImport]
  [Guid("C29E8E2F-4E14-4477-AA1B-B8B47E5B7ECE")]
  [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
  private interface IBluetoothDeviceStatics2
  {
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetIids(
      [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
      [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetRuntimeClassName(
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetTrustLevel(
      [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
    /// <summary>
    /// The pairing flag is a one-byte WinRT boolean, for the same reason as the U1 getters.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetDeviceSelectorFromPairingState(
      [In, MarshalAs(UnmanagedType.U1)] bool pairingState,
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetDeviceSelectorFromConnectionStatus(
      [In, MarshalAs(UnmanagedType.U4)] BluetoothConnectionStatus connectionStatus,
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetDeviceSelectorFromDeviceName(
      [In, MarshalAs(UnmanagedType.SysInt)] IntPtr deviceName,
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);
    /// <summary>
    /// Takes the address in the same 64-bit layout that get_BluetoothAddress returns.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetDeviceSelectorFromBluetoothAddress(
      [In, MarshalAs(UnmanagedType.U8)] UInt64 bluetoothAddress,
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);
    /// <summary>
    /// Takes a class-of-device object like the one get_ClassOfDevice returns. The selector then
    /// matches devices reporting that class.
    /// </summary>
    [PreserveSig]
    [return: MarshalAs(UnmanagedType.I4)]
    int GetDeviceSelectorFromClassOfDevice(
      [In, MarshalAs(UnmanagedType.Interface)] IBluetoothClassOfDevice classOfDevice,
      [MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);
  }
}
}
