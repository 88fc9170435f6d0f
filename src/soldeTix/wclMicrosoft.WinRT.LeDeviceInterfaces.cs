/*
 * Declares the private COM interop interfaces through which the wrapper calls the WinRT Bluetooth
 * LE device and manufacturer-data types. Each interface is bound by its GUID and laid out as
 * IUnknown-based, so the runtime supplies QueryInterface, AddRef and Release, and the declared
 * methods must follow in the exact native vtable order. Every method uses PreserveSig and returns
 * the raw HRESULT as Int32, which callers must check themselves. The statics interfaces start a
 * lookup by returning an async operation; a completed handler is set on that operation, and
 * GetResults then yields the device.
 */
using System;
using System.Runtime.InteropServices;
using TrustLevel = wclCommon.wclWinRT.TrustLevel;
using EventRegistrationToken = wclCommon.wclWinRT.EventRegistrationToken;
using AsyncStatus = wclCommon.wclWinRT.AsyncStatus;
using IInspectable = wclCommon.wclWinRT.IInspectable;
using IBuffer = wclCommon.wclWinRT.IBuffer;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {
    #region types

    /// <summary>
    /// The first three methods repeat IInspectable's slots so that later methods land at their
    /// native vtable positions; removing or reordering any of them shifts every call that follows
    /// onto the wrong function.
    /// </summary>
    [ComImport]
    [Guid("ca7190ef-0cae-573c-a1ca-e1fc5bfc39e2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEDevice6
    {
      /// <summary>
      /// SizeParamIndex = 0 makes the marshaler size the returned array from iidCount, so a count
      /// of 3 yields a three-element Guid array.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);

      /// <summary>
      /// The class name comes back as a raw HSTRING handle, not a managed string, so it has to be
      /// converted and released by the caller.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// Returns a new interface on success; when the HRESULT is negative, result should not be
      /// used.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetConnectionParameters([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEConnectionParameters result);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetConnectionPhy([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEConnectionPhy result);

      /// <summary>
      /// Sends a preferred-parameters object and gets back a request object that represents the
      /// outcome of that request.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 RequestPreferredConnectionParameters(
        [In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEPreferredConnectionParameters preferredConnectionParameters,
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEPreferredConnectionParametersRequest result);

      /// <summary>
      /// The returned token is the only way to unregister this handler, so it must be kept and
      /// passed to remove_ConnectionParametersChanged later.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 add_ConnectionParametersChanged(
        [In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEDeviceEventHandler handler,
        out EventRegistrationToken token);

      /// <summary>
      /// Pass the same token that add_ConnectionParametersChanged returned; the native side keeps a
      /// reference to the handler until it is removed.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 remove_ConnectionParametersChanged([In] EventRegistrationToken token);

      /// <summary>
      /// Same token contract as the connection-parameters event, but tokens from the two events are
      /// separate and cannot be swapped.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 add_ConnectionPhyChanged(
        [In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEDeviceEventHandler handler,
        out EventRegistrationToken token);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 remove_ConnectionPhyChanged([In] EventRegistrationToken token);
    }

    /// <summary>
    /// Implemented on the managed side and handed to put_Completed, so the native side calls it
    /// once the device lookup finishes.
    /// </summary>
    [ComImport]
    [Guid("9156b79f-c54a-5277-8f8b-d2cc43c7e004")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEDeviceAsyncOperationCompletedHandler
    {
      /// <summary>
      /// The status says whether the operation completed, failed or was canceled; GetResults is
      /// only meaningful when it reports completion.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 Invoke([In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEDeviceAsyncOperation asyncInfo, [In, MarshalAs(UnmanagedType.U4)] AsyncStatus status);
    }
    
    /// <summary>
    /// Represents a pending device lookup returned by the statics interfaces, with methods placed
    /// after the three IInspectable slots.
    /// </summary>
    [ComImport]
    [Guid("375f9d67-74a2-5f91-a11d-169093718d41")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEDeviceAsyncOperation
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// WinRT async operations accept a completed handler only once, so a second call is expected
      /// to fail with an error HRESULT.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 put_Completed([In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEDeviceAsyncOperationCompletedHandler handler);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Completed([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEDeviceAsyncOperationCompletedHandler handler);

      /// <summary>
      /// Yields the looked-up device object. It can be empty when no device matches, so a success
      /// HRESULT alone does not guarantee a usable device.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetResults([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEDevice results);
    }

    /// <summary>
    /// Shared callback shape for both device events; the event arguments arrive as a plain
    /// IInspectable.
    /// </summary>
    [ComImport]
    [Guid("a90661e2-372e-5d1e-bbbb-b8a2ce0e7c4d")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEDeviceEventHandler
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEDevice sender, [In][MarshalAs(UnmanagedType.Interface)] IInspectable e);
    }

    /// <summary>
    /// Activation-factory statics used to get a device by id or address, and to build selector
    /// strings for device enumeration.
    /// </summary>
    [ComImport]
    [Guid("C8CF1A19-F0B6-4BF0-8689-41303DE2D9F4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEDeviceStatics
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// deviceId is an HSTRING handle that the caller creates and keeps alive for the duration of
      /// the call.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 FromIdAsync(
        [In] [MarshalAs(UnmanagedType.SysInt)] IntPtr deviceId,
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEDeviceAsyncOperation operation);

      /// <summary>
      /// The 48-bit address sits in the low bits of the 64-bit value, so 11:22:33:44:55:66 is
      /// passed as 0x112233445566.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 FromBluetoothAddressAsync(
        [In] [MarshalAs(UnmanagedType.U8)] UInt64 bluetoothAddress,
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEDeviceAsyncOperation operation);

      /// <summary>
      /// Returns a caller-owned HSTRING holding a query string, not a device.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetDeviceSelector([MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);
    }

    /// <summary>
    /// Extra statics that narrow selectors by pairing state, connection status, name, address or
    /// appearance, plus an address lookup that also takes the address type.
    /// </summary>
    [ComImport]
    [Guid("5F12C06B-3BAC-43E8-AD16-563271BD41C2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEDeviceStatics2
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// WinRT booleans are one byte, so U1 is needed here; default COM bool marshaling would send
      /// a four-byte value and misalign the stack.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetDeviceSelectorFromPairingState(
        [In] [MarshalAs(UnmanagedType.U1)] bool pairingState,
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);

      /// <summary>
      /// The enum crosses as a 32-bit unsigned value, which matches the size of WinRT enums.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetDeviceSelectorFromConnectionStatus(
        [In] [MarshalAs(UnmanagedType.U4)] BluetoothConnectionStatus connectionStatus,
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetDeviceSelectorFromDeviceName(
        [In] [MarshalAs(UnmanagedType.SysInt)] IntPtr deviceName,
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetDeviceSelectorFromBluetoothAddress(
        [In] [MarshalAs(UnmanagedType.U8)] UInt64 bluetoothAddress,
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);

      /// <summary>
      /// Same address packing as FromBluetoothAddressAsync, and the address type picks between
      /// public and random addresses with the same value.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetDeviceSelectorFromBluetoothAddressWithBluetoothAddressType(
        [In] [MarshalAs(UnmanagedType.U8)] UInt64 bluetoothAddress,
        [In] [MarshalAs(UnmanagedType.U4)] BluetoothAddressType bluetoothAddressType,
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);    

      /// <summary>
      /// The appearance is passed as an interface pointer to an object the caller has already
      /// built.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetDeviceSelectorFromAppearance(
        [In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEAppearance appearance,
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr deviceSelector);

      /// <summary>
      /// Returns the same async operation type as FromBluetoothAddressAsync, so the same completed
      /// handler and GetResults flow applies.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 FromBluetoothAddressWithBluetoothAddressTypeAsync(
        [In] [MarshalAs(UnmanagedType.U8)] UInt64 bluetoothAddress,
        [In] [MarshalAs(UnmanagedType.U4)] BluetoothAddressType bluetoothAddressType,
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEDeviceAsyncOperation operation);
    }

    /// <summary>
    /// Read/write view of one manufacturer-specific advertisement section: a 16-bit company
    /// identifier plus a payload buffer.
    /// </summary>
    [ComImport]
    [Guid("912DBA18-6963-4533-B061-4694DAFB34E5")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEManufacturerData
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids(
        [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// The company identifier is unsigned 16-bit, so values run from 0 to 65535.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_CompanyId(
        [MarshalAs(UnmanagedType.U2)] out UInt16 value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 put_CompanyId(
        [In][MarshalAs(UnmanagedType.U2)] UInt16 value);

      /// <summary>
      /// The payload comes back as a WinRT IBuffer, which must be read through that interface
      /// rather than as a managed array.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 get_Data(
        [MarshalAs(UnmanagedType.Interface)] out IBuffer value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 put_Data(
        [In, MarshalAs(UnmanagedType.Interface)] IBuffer value);
    }

    /// <summary>
    /// Factory used to create a manufacturer-data object with its company id and payload set in one
    /// call, instead of constructing it and then calling both setters.
    /// </summary>
    [ComImport]
    [Guid("C09B39F8-319A-441E-8DE5-66A81E877A6C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEManufacturerDataFactory
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetIids(
        [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// The new object is returned through value and is valid only when the returned HRESULT
      /// indicates success.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      Int32 Create(
        [In] [MarshalAs(UnmanagedType.U2)] UInt16 companyId,
        [In] [MarshalAs(UnmanagedType.Interface)] IBuffer data,
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEManufacturerData value);
    }
    #endregion
  }
}
