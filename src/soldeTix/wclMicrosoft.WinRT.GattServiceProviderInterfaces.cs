/*
 * Declares COM views of the Windows Runtime types used to host a Bluetooth LE GATT server and to
 * run reliable writes, so the rest of the partial class can call them through runtime-callable
 * wrappers. The statics interface's CreateAsync starts the path: its async operation reports
 * through a completed handler, GetResults yields a result object, and that result hands out the
 * service provider. The provider is then advertised, with or without a parameters object, and
 * watched through a status-changed event. Every method keeps PreserveSig, so failures come back as
 * HRESULT integers the caller must check instead of as exceptions.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using static wclCommon.wclWinRT;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {

    /// <summary>
    /// Reliable-write transaction: WriteValue queues a buffer for a characteristic, and the queued
    /// writes are settled only when CommitAsync is called, with the outcome arriving through the
    /// returned async operation. Because the interface is declared as IUnknown-based, the three
    /// IInspectable methods are listed first by hand so that WriteValue and CommitAsync land in the
    /// right vtable slots. Reordering any member here shifts every later call to the wrong native
    /// function.
    /// </summary>
    [ComImport]
    [Guid("63a66f07-1aea-4c4c-a50f-97bae474b348")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattReliableWriteTransaction
    {
      /// <summary>
      /// IInspectable slot: on success the marshaller builds the managed array from the native
      /// buffer, taking its length from iidCount (parameter 0), so a count of 0 gives an empty
      /// array.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      /// <summary>
      /// Returns a raw HSTRING handle rather than a managed string; the caller owns it and has to
      /// read and release it through the Windows string functions.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      /// <summary>
      /// Reports the trust level as a 32-bit value; the slot has to stay in this third position
      /// even when nothing calls it.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// Both arguments travel as COM interface pointers; the call only stages the write, and a
      /// failing HRESULT means the value was not added to the transaction.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int WriteValue(
        [In][MarshalAs(UnmanagedType.Interface)] IGattCharacteristic characteristic,
        [In][MarshalAs(UnmanagedType.Interface)] IBuffer value);

      /// <summary>
      /// The returned operation is the only way this interface reports how the commit ended, so its
      /// result has to be read through that operation.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int CommitAsync(
        [MarshalAs(UnmanagedType.Interface)] out IGattCommunicationStatusAsyncOperation asyncOp);
    }

    /// <summary>
    /// Second interface on the same transaction object, reached by casting the wrapper so the
    /// runtime queries for this GUID; it repeats the IInspectable slots and adds a commit that
    /// reports through a write operation instead of a bare status.
    /// </summary>
    [ComImport]
    [Guid("51113987-ef12-462f-9fb2-a1a43a679416")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattReliableWriteTransaction2
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// Alternative to CommitAsync whose async operation is typed as a write operation rather than
      /// a communication-status operation; the out value is only usable when the HRESULT is a
      /// success.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int CommitWithResultAsync(
        [MarshalAs(UnmanagedType.Interface)] out IGattWriteAsyncOperation operation);
    }

    /// <summary>
    /// Event arguments for a request's state change; each value is read through its getter, and the
    /// out value is only meaningful when that getter's HRESULT is a success.
    /// </summary>
    [ComImport]
    [Guid("E834D92C-27BE-44B3-9D0D-4FC6E808DD3F")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattRequestStateChangedEventArgs
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// U4 marshalling matches the 32-bit Windows Runtime enum size; the same rule applies to
      /// get_Error below.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_State(
        [MarshalAs(UnmanagedType.U4)] out GattRequestState value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Error(
        [MarshalAs(UnmanagedType.U4)] out BluetoothError value);
    }

    /// <summary>
    /// The local GATT server object: get_Service exposes the local service, and the advertising
    /// methods publish it. A workable order is to register a status handler, start advertising,
    /// later stop, then remove the handler with the token from registration.
    /// </summary>
    [ComImport]
    [Guid("7822B3CD-2889-4F86-A051-3F0AED1C2760")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattServiceProvider
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Service(
        [MarshalAs(UnmanagedType.Interface)] out IGattLocalService value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_AdvertisementStatus(
        [MarshalAs(UnmanagedType.U4)] out GattServiceProviderAdvertisementStatus value);

      /// <summary>
      /// The token written here is the only handle for unregistering; it must be stored and later
      /// passed to remove_AdvertisementStatusChanged.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int add_AdvertisementStatusChanged(
        [In][MarshalAs(UnmanagedType.Interface)] IGattServiceProviderAdvertisementStatusChangedEventHandler handler,
        out EventRegistrationToken token);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int remove_AdvertisementStatusChanged(
        [In] EventRegistrationToken token);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int StartAdvertising();

      /// <summary>
      /// Same as StartAdvertising but takes a parameters object carrying the connectable and
      /// discoverable flags and, through that object's second interface, service data.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int StartAdvertisingWithParameters(
        [In][MarshalAs(UnmanagedType.Interface)] IGattServiceProviderAdvertisingParameters parameters);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int StopAdvertising();
    }

    /// <summary>
    /// Arguments delivered with each advertisement status change: Status carries the new state and
    /// Error the Bluetooth error reported with it, both as 32-bit enums.
    /// </summary>
    [ComImport]
    [Guid("59A5AA65-FA21-4FFC-B155-04D928012686")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattServiceProviderAdvertisementStatusChangedEventArgs
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Error(
        [MarshalAs(UnmanagedType.U4)] out BluetoothError value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Status(
        [MarshalAs(UnmanagedType.U4)] out GattServiceProviderAdvertisementStatus value);
    }

    /// <summary>
    /// Delegate interface the native side calls on each advertisement status change; a managed
    /// implementation is passed to add_AdvertisementStatusChanged, and its Invoke reports back
    /// through an HRESULT, 0 for success, rather than by throwing.
    /// </summary>
    [ComImport]
    [Guid("56ce41b0-2570-50d3-a1b1-7e4167e1fde7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattServiceProviderAdvertisementStatusChangedEventHandler
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke(
        [In][MarshalAs(UnmanagedType.Interface)] IGattServiceProvider sender,
        [In][MarshalAs(UnmanagedType.Interface)] IGattServiceProviderAdvertisementStatusChangedEventArgs e);
    }

    /// <summary>
    /// Parameters for StartAdvertisingWithParameters; each flag is a put/get pair of a one-byte
    /// Windows Runtime boolean, which is why every bool is marshalled as U1 instead of the default
    /// four-byte Win32 BOOL.
    /// </summary>
    [ComImport]
    [Guid("E2CE31AB-6315-4C22-9BD7-781DBC3D8D82")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattServiceProviderAdvertisingParameters
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_IsConnectable(
        [In][MarshalAs(UnmanagedType.U1)] bool value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_IsConnectable(
        [MarshalAs(UnmanagedType.U1)] out bool value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_IsDiscoverable(
        [In][MarshalAs(UnmanagedType.U1)] bool value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_IsDiscoverable(
        [MarshalAs(UnmanagedType.U1)] out bool value);
    }

    /// <summary>
    /// Adds the service data buffer to the same parameters object; it is obtained by casting that
    /// object, not created on its own.
    /// </summary>
    [ComImport]
    [Guid("FF68468D-CA92-4434-9743-0E90988AD879")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattServiceProviderAdvertisingParameters2
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_ServiceData(
        [In][MarshalAs(UnmanagedType.Interface)] IBuffer value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ServiceData(
        [MarshalAs(UnmanagedType.Interface)] out IBuffer value);
    }

    /// <summary>
    /// Async operation returned by CreateAsync. A handler is set through put_Completed, and when it
    /// fires with a completed status, GetResults returns the result object; GetResults is meant to
    /// be called only after that.
    /// </summary>
    [ComImport]
    [Guid("21781028-f5a2-5d99-a5ab-bce6554fbc02")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattServiceProviderAsyncOperation
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// The Windows Runtime lets the completed handler be assigned once per operation, so a second
      /// assignment comes back as a failing HRESULT.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Completed(
        [In][MarshalAs(UnmanagedType.Interface)] IGattServiceProviderResultAsyncOperationCompletedHandler handler);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Completed(
        [MarshalAs(UnmanagedType.Interface)] out IGattServiceProviderResultAsyncOperationCompletedHandler handler);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetResults(
        [MarshalAs(UnmanagedType.Interface)] out IGattServiceProviderResult results);
    }

    /// <summary>
    /// Outcome of CreateAsync: get_Error tells whether creation worked, and get_ServiceProvider
    /// gives the provider the caller then advertises.
    /// </summary>
    [ComImport]
    [Guid("764696D8-C53E-428C-8A48-67AFE02C3AE6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattServiceProviderResult
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)] out uint iidCount,
        [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Error(
        [MarshalAs(UnmanagedType.U4)] out BluetoothError value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ServiceProvider(
        [MarshalAs(UnmanagedType.Interface)] out IGattServiceProvider value);
    }

    /// <summary>
    /// Callback the runtime invokes when the CreateAsync operation finishes; status distinguishes
    /// completed, canceled and error, and only the completed case leads on to GetResults.
    /// </summary>
    [ComImport]
    [Guid("f992789a-e981-597a-9197-1fbd986f74c7")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattServiceProviderResultAsyncOperationCompletedHandler
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke(
        [In][MarshalAs(UnmanagedType.Interface)] IGattServiceProviderAsyncOperation asyncInfo,
        [In][MarshalAs(UnmanagedType.U4)] AsyncStatus status);
    }

    /// <summary>
    /// Static members of the service provider class, obtained from the runtime's activation
    /// factory; within these declarations CreateAsync is how a provider is produced.
    /// </summary>
    [ComImport]
    [Guid("31794063-5256-4054-A4F4-7BBE7755A57E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattServiceProviderStatics
    {
      #region Standard COM methods

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
        [Out][MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      #endregion

      /// <summary>
      /// The service UUID is passed by value as a 16-byte GUID; the provider itself arrives later,
      /// through the returned operation.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int CreateAsync(
        [In] Guid serviceUuid,
        [MarshalAs(UnmanagedType.Interface)] out IGattServiceProviderAsyncOperation operation);
    }

  }

}
