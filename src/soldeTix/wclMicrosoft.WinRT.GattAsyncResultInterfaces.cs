/*
 * Declares COM views of the Windows Runtime asynchronous GATT operations, their completion
 * callbacks and the result objects they yield, so managed code can call them through
 * runtime-callable wrappers. A service or characteristic call hands back an operation object. The
 * caller passes a handler to put_Completed, and the runtime calls that handler's Invoke with the
 * final AsyncStatus; only then is GetResults called to fetch the result interface or status value.
 * Each interface lists its methods in exact vtable order after IUnknown, with the three
 * IInspectable methods first. Because of PreserveSig, every method returns its HRESULT as an int
 * instead of throwing, so callers must check it.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using wclCommon;
using static wclCommon.wclWinRT;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {

    /// <summary>
    /// Callback for a characteristics lookup: a managed object implementing it is given to
    /// put_Completed, and the runtime calls Invoke with the operation and its terminal status, so
    /// results should be read only when that status reports completion.
    /// </summary>
    [ComImport]
    [Guid("d6a15475-1e72-5c56-98e8-88f4bc3e0313")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IGattCharacteristicsAsyncOperationCompletedHandler
    {
      /// <summary>
      /// Returning 0 (S_OK) tells the runtime the callback succeeded; asyncInfo is the same
      /// operation object the handler was registered on, so GetResults can be called on it
      /// directly.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke([In, MarshalAs(UnmanagedType.Interface)] IGattCharacteristicsAsyncOperation asyncInfo, [In, MarshalAs(UnmanagedType.U4)] AsyncStatus status);
    }

    /// <summary>
    /// Pending characteristics query; GetResults gives a failing HRESULT if it is called before the
    /// operation has completed.
    /// </summary>
    [ComImport]
    [Guid("0972194a-ac1c-5536-9886-27e58a18f273")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IGattCharacteristicsAsyncOperation
    {
      /// <summary>
      /// IInspectable slots, declared explicitly because InterfaceIsIUnknown supplies only the
      /// IUnknown methods; removing or reordering them shifts every later vtable slot and calls the
      /// wrong native method. The marshaller sizes the returned Guid array from iidCount.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
      /// <summary>
      /// The class name comes back as a raw HSTRING handle that the caller owns and must release.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
      /// <summary>
      /// Registers the completion handler; the Windows Runtime accepts this once per operation, and
      /// a handler set after the operation has finished runs right away.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Completed([In, MarshalAs(UnmanagedType.Interface)] IGattCharacteristicsAsyncOperationCompletedHandler handler);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Completed([MarshalAs(UnmanagedType.Interface)] out IGattCharacteristicsAsyncOperationCompletedHandler handler);
      /// <summary>
      /// Yields the result object carrying the status, an optional protocol error and the
      /// characteristic list.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetResults([MarshalAs(UnmanagedType.Interface)] out IGattCharacteristicsResult results);
    }

    /// <summary>
    /// Pending notify or indicate to a single subscribed client, following the same
    /// register-then-GetResults order as the other operations here.
    /// </summary>
    [ComImport]
    [Guid("de27c5cf-6227-5829-b997-88e575ad0680")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IGattClientNotificationResultAsyncOperation
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Completed([In, MarshalAs(UnmanagedType.Interface)] IGattClientNotificationResultAsyncOperationCompletedHandler handler);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Completed([MarshalAs(UnmanagedType.Interface)] out IGattClientNotificationResultAsyncOperationCompletedHandler handler);
      /// <summary>
      /// Gives one notification result, unlike the vector operation further down that returns one
      /// result per client.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetResults([MarshalAs(UnmanagedType.Interface)] out IGattClientNotificationResult results);
    }

    /// <summary>
    /// Completion callback paired with the single-client notification operation; the declared type
    /// of asyncInfo must match that operation so the marshaller hands over the right wrapper.
    /// </summary>
    [ComImport]
    [Guid("9783fef1-1b62-5418-9898-933138c2bd14")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IGattClientNotificationResultAsyncOperationCompletedHandler
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke([In, MarshalAs(UnmanagedType.Interface)] IGattClientNotificationResultAsyncOperation asyncInfo, [In, MarshalAs(UnmanagedType.U4)] AsyncStatus status);
    }

    /// <summary>
    /// Read-only vector of per-client notification results, using the same IVectorView slot order
    /// as the other vector views in this class.
    /// </summary>
    [ComImport]
    [Guid("c886eb62-ec71-586b-a158-66dc62a378b7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IGattClientNotificationResultVectorView
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
      /// <summary>
      /// An index at or beyond get_Size returns a failing HRESULT instead of throwing, since
      /// PreserveSig keeps the code.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetAt([In, MarshalAs(UnmanagedType.U4)] UInt32 index, [MarshalAs(UnmanagedType.Interface)] out IGattClientNotificationResult item);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);
      /// <summary>
      /// found is marshalled as a one-byte boolean; index is meaningful only when found is true.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int IndexOf([In, MarshalAs(UnmanagedType.Interface)] IGattClientNotificationResult item, [MarshalAs(UnmanagedType.U4)] out UInt32 index, [MarshalAs(UnmanagedType.U1)] out Boolean found);
      /// <summary>
      /// Copies up to capacity items starting at startIndex into items and reports the count in
      /// actual; with 5 results, startIndex 3 and capacity 4, actual is 2. SizeParamIndex = 1 makes
      /// the marshaller treat capacity as the array length, so the array must hold at least that
      /// many slots.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetMany([In, MarshalAs(UnmanagedType.U4)] UInt32 startIndex, [In, MarshalAs(UnmanagedType.U4)] UInt32 capacity, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1), In, Out] ref IGattClientNotificationResult[] items, [MarshalAs(UnmanagedType.U4)] out UInt32 actual);
    }

    /// <summary>
    /// Outcome of notifying one client: which client it was, the communication status and any
    /// protocol error.
    /// </summary>
    [ComImport]
    [Guid("506D5599-0112-419A-8E3B-AE21AFABD2C2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IGattClientNotificationResult
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_SubscribedClient([MarshalAs(UnmanagedType.Interface)] out IGattSubscribedClient value);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Status([MarshalAs(UnmanagedType.U4)] out GattCommunicationStatus value);
      /// <summary>
      /// The protocol error is handed back as an untyped interface pointer and may be null when the
      /// runtime reports no error byte.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ProtocolError([MarshalAs(UnmanagedType.Interface)] out object value);
    }

    /// <summary>
    /// Pending notification to all subscribed clients at once; its results are the notification
    /// result vector view declared above.
    /// </summary>
    [ComImport]
    [Guid("b6fa5848-accd-536b-a37e-2444d86f2c1f")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IGattClientNotificationVectorResultAsyncOperation
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Completed([In, MarshalAs(UnmanagedType.Interface)] IGattClientNotificationVectorResultAsyncOperationCompletedHandler handler);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Completed([MarshalAs(UnmanagedType.Interface)] out IGattClientNotificationVectorResultAsyncOperationCompletedHandler handler);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetResults([MarshalAs(UnmanagedType.Interface)] out IGattClientNotificationResultVectorView results);
    }

    /// <summary>
    /// Completion callback for the all-clients notification operation; Invoke receives that
    /// operation so the handler can fetch the vector of results.
    /// </summary>
    [ComImport]
    [Guid("2f6c4343-667f-5d74-8ee7-b39de335a960")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IGattClientNotificationVectorResultAsyncOperationCompletedHandler
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke([In, MarshalAs(UnmanagedType.Interface)] IGattClientNotificationVectorResultAsyncOperation asyncInfo, [In, MarshalAs(UnmanagedType.U4)] AsyncStatus status);
    }

    /// <summary>
    /// Result of a characteristics query: status, protocol error and a vector view of the
    /// characteristics found.
    /// </summary>
    [ComImport]
    [Guid("1194945C-B257-4F3E-9DB7-F68BC9A9AEF2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IGattCharacteristicsResult
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Status([MarshalAs(UnmanagedType.U4)] out GattCommunicationStatus value);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ProtocolError([MarshalAs(UnmanagedType.Interface)] out object value);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Characteristics([MarshalAs(UnmanagedType.Interface)] out IGattCharacteristicVectorView value);
    }

    /// <summary>
    /// Completion callback for operations whose only result is a communication status, such as
    /// plain writes and descriptor configuration writes.
    /// </summary>
    [ComImport]
    [Guid("2154117a-978d-59db-99cf-6b690cb3389b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IGattCommunicationAsyncOperationCompletedHandler
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke([In, MarshalAs(UnmanagedType.Interface)] IGattCommunicationStatusAsyncOperation asyncInfo, [In, MarshalAs(UnmanagedType.U4)] AsyncStatus status);
    }

    /// <summary>
    /// Operation returned by writes that report only success or failure.
    /// </summary>
    [ComImport]
    [Guid("3ff69516-1bfb-52e9-9ee6-e5cdb78e1683")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IGattCommunicationStatusAsyncOperation
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Completed([In, MarshalAs(UnmanagedType.Interface)] IGattCommunicationAsyncOperationCompletedHandler handler);
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Completed([MarshalAs(UnmanagedType.Interface)] out IGattCommunicationAsyncOperationCompletedHandler handler);
      /// <summary>
      /// Unlike the other operations, the result here is the enum itself, marshalled as a 32-bit
      /// value, so there is no result object to release.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetResults([MarshalAs(UnmanagedType.U4)] out GattCommunicationStatus results);
    }

  }
}
