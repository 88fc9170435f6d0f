/*
 * Declares the managed interface shapes used to call a group of Bluetooth runtime objects. They
 * cover LE preferred connection parameter sets and the factory that hands out preset ones, the
 * status of a request for those parameters, a writable vector of manufacturer data with its
 * read-only view, and an asynchronous raw SDP operation with its completion handler. Each
 * interface lists the three IInspectable slots first and then its own methods in vtable order,
 * because InterfaceIsIUnknown supplies only the IUnknown slots. PreserveSig keeps every HRESULT as
 * an int, so a caller tests for a negative value instead of catching an exception.
 */
using System;
using System.Runtime.InteropServices;

using wclCommon;
using static wclCommon.wclWinRT;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {
    /// <summary>
    /// The Guid is the interface id used by QueryInterface when a runtime object is cast to this
    /// type, so it must equal the Windows id of this interface. Method order fixes the vtable
    /// slots, so reordering or inserting a member makes every later call land on the wrong
    /// function.
    /// </summary>
    [ComImport]
    [Guid("f2f44344-7372-5f7b-9b34-29c944f5a715")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEPreferredConnectionParameters
    {
      /// <summary>
      /// The marshaler sizes the returned array from iidCount, which is why the count comes first
      /// and is named by SizeParamIndex 0.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      /// <summary>
      /// className receives an HSTRING handle that the caller owns and must release after reading
      /// it; leaving it as an IntPtr avoids any automatic string conversion.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// These four getters return the parameter set as raw 16-bit values in this fixed slot order,
      /// so swapping two declarations would silently read the other property.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_LinkTimeout([MarshalAs(UnmanagedType.U2)] out UInt16 value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ConnectionLatency([MarshalAs(UnmanagedType.U2)] out UInt16 value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_MinConnectionInterval([MarshalAs(UnmanagedType.U2)] out UInt16 value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_MaxConnectionInterval([MarshalAs(UnmanagedType.U2)] out UInt16 value);
    }

    /// <summary>
    /// This statics interface is reached through the runtime class's activation factory rather than
    /// through an instance, and it exposes only ready-made parameter sets.
    /// </summary>
    [ComImport]
    [Guid("0e3e8edc-2751-55aa-a838-8faeee818d72")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEPreferredConnectionParametersStatics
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
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// Each preset getter returns an object of the parameters interface above, so the caller
      /// reads the concrete numbers through its four getters afterwards.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Balanced([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEPreferredConnectionParameters value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ThroughputOptimized([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEPreferredConnectionParameters value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_PowerOptimized([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEPreferredConnectionParameters value);
    }

    /// <summary>
    /// Beyond the IInspectable slots, the request carries only a status; the enum crosses the
    /// boundary as a 32-bit value, hence U4.
    /// </summary>
    [ComImport]
    [Guid("8a375276-a528-5266-b661-cce6a5ff9739")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEPreferredConnectionParametersRequest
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
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Status([MarshalAs(UnmanagedType.U4)] out BluetoothLEPreferredConnectionParametersRequestStatus value);
    }

    /// <summary>
    /// The members follow the IVector slot order: GetAt, Size, GetView, IndexOf, SetAt, InsertAt,
    /// RemoveAt, Append, RemoveAtEnd, Clear, GetMany, ReplaceAll; that order must stay as it is.
    /// </summary>
    [ComImport]
    [Guid("52d75b45-1d24-5eeb-babb-65effae45e46")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEManufacturerDataVector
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
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// The valid indexes run from 0 to Size minus 1, so with Size 3 only 0, 1 and 2 succeed; any
      /// other index comes back as a failing HRESULT rather than an exception.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetAt(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 index,
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEManufacturerData item);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetView([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEManufacturerDataVectorView view);

      /// <summary>
      /// found is marshaled as U1 because a WinRT boolean is one byte; when found is false, index
      /// does not name a position.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int IndexOf(
        [In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEManufacturerData item,
        [MarshalAs(UnmanagedType.U4)] out UInt32 index,
        [MarshalAs(UnmanagedType.U1)] out Boolean found);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int SetAt(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 index,
        [In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEManufacturerData item);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int InsertAt(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 index,
        [In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEManufacturerData item);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int RemoveAt([In, MarshalAs(UnmanagedType.U4)] UInt32 index);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int Append([In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEManufacturerData item);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int RemoveAtEnd();

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int Clear();

      /// <summary>
      /// capacity is both the number of slots the caller's array offers and its SizeParamIndex, and
      /// actual reports how many were filled; for example, startIndex 2 with capacity 4 on a vector
      /// of Size 3 yields actual 1.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetMany(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 startIndex,
        [In, MarshalAs(UnmanagedType.U4)] UInt32 capacity,
        [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1, ArraySubType = UnmanagedType.Interface)] ref IBluetoothLEManufacturerData[] items,
        [MarshalAs(UnmanagedType.U4)] out UInt32 actual);

      /// <summary>
      /// count is SizeParamIndex 0, so it sets how many elements of value are marshaled, and the
      /// vector's whole content is replaced by them.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int ReplaceAll(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 count,
        [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0, ArraySubType = UnmanagedType.Interface)] IBluetoothLEManufacturerData[] value);
    }

    /// <summary>
    /// The read-only view keeps the IVector reading slots in the same relative order without the
    /// mutators, and it is the type that GetView on the vector above returns.
    /// </summary>
    [ComImport]
    [Guid("78ab070e-ad7e-5912-a4f1-7be33e4560af")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothLEManufacturerDataVectorView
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
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetAt(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 index,
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEManufacturerData item);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int IndexOf(
        [In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEManufacturerData item,
        [MarshalAs(UnmanagedType.U4)] out UInt32 index,
        [MarshalAs(UnmanagedType.U1)] out Boolean found);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetMany(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 startIndex,
        [In, MarshalAs(UnmanagedType.U4)] UInt32 capacity,
        [In, Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1, ArraySubType = UnmanagedType.Interface)] ref IBluetoothLEManufacturerData[] items,
        [MarshalAs(UnmanagedType.U4)] out UInt32 actual);
    }

    /// <summary>
    /// The caller implements this handler and passes it to put_Completed; the runtime then calls
    /// Invoke with the operation itself and its final status.
    /// </summary>
    [ComImport]
    [Guid("92c2e4d0-7c25-596b-9135-10d1472e6968")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothRawSdpAsyncOperationCompletedHandler
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke(
        [In, MarshalAs(UnmanagedType.Interface)] IBluetoothRawSdpAsyncOperation asyncInfo,
        [In, MarshalAs(UnmanagedType.U4)] AsyncStatus status);
    }

    /// <summary>
    /// Usage order: register a handler with put_Completed, wait for Invoke to report the Completed
    /// status, and only then call GetResults to obtain the map view.
    /// </summary>
    [ComImport]
    [Guid("d4904ded-bc1d-5933-aecf-e42c5d465bff")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IBluetoothRawSdpAsyncOperation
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
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// A WinRT asynchronous operation accepts its Completed handler only once, so a second
      /// assignment returns a failing HRESULT.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Completed(
        [In, MarshalAs(UnmanagedType.Interface)] IBluetoothRawSdpAsyncOperationCompletedHandler handler);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Completed(
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothRawSdpAsyncOperationCompletedHandler handler);

      /// <summary>
      /// Call GetResults only after the handler has reported the Completed status; results is an
      /// interface whose elements are read through that map view.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetResults([MarshalAs(UnmanagedType.Interface)] out IUInt32BufferMapView results);
    }
  }
}
