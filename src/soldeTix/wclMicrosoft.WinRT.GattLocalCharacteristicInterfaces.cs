/*
 * Declares the Windows Runtime ABI interfaces for a locally hosted GATT characteristic, for COM
 * interop. They cover the characteristic itself, the parameters it is built from, the result and
 * asynchronous operation that deliver it, the delegates that receive its events, and a read-only
 * vector of characteristics. Each is a private nested type of the partial static class, so the
 * other partial files of that class can reach it; those files supply the descriptor and service
 * interfaces referenced here. A characteristic is obtained in three steps: pass a filled
 * parameters object to the service's create call, wait for the returned operation's Completed
 * handler, then read the characteristic and the error from the result. Every method returns its
 * HRESULT as a plain int, so callers must test it themselves.
 */
namespace soldeTix {
  using System;
  using System.Runtime.InteropServices;
  using wclCommon;
  using static wclCommon.wclWinRT;
  using static wclCommon.wclUtils;
  internal static partial class wclMicrosoft {
    /// <summary>
    /// Slot order must follow the native vtable. Because the interface is declared IUnknown-based,
    /// the three IInspectable methods are written out first. Moving, adding or removing any member
    /// shifts every later slot and sends calls to the wrong native function.
    /// </summary>
    [ComImport()]
    [Guid("AEDE376D-5412-4D74-92A8-8DEB8526829C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattLocalCharacteristic {
      /// <summary>
      /// SizeParamIndex = 0 tells the marshaller that iidCount holds the length of iids, so a count
      /// of 3 produces a three-element Guid array.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([MarshalAs(UnmanagedType.U4)] out uint iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);
      /// <summary>
      /// The class name arrives as a raw pointer-sized handle rather than a managed string, so
      /// converting and releasing it is up to the caller.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out System.IntPtr className);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out wclCommon.wclWinRT.TrustLevel trust);
      /// <summary>
      /// Guid is a blittable struct, which is why this out parameter needs no MarshalAs attribute.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Uuid(out System.Guid value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_StaticValue([MarshalAs(UnmanagedType.Interface)] out wclCommon.wclWinRT.IBuffer value);
      /// <summary>
      /// The enum crosses the boundary as a 32-bit unsigned value, so the managed enum's numeric
      /// values must match the native ones exactly.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_CharacteristicProperties([MarshalAs(UnmanagedType.U4)] out wclMicrosoft.GattCharacteristicProperties value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ReadProtectionLevel([MarshalAs(UnmanagedType.U4)] out wclMicrosoft.GattProtectionLevel value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_WriteProtectionLevel([MarshalAs(UnmanagedType.U4)] out wclMicrosoft.GattProtectionLevel value);
      /// <summary>
      /// This call returns at once with an operation object. The new descriptor is only available
      /// later, through that operation's GetResults, after its Completed handler has reported the
      /// final status.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int CreateDescriptorAsync([In()] System.Guid descriptorUuid, [In()] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattLocalDescriptorParameters parameters, [MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattLocalDescriptorResultAsyncOperation operation);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Descriptors([MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattLocalDescriptorVectorView value);
      /// <summary>
      /// This uses the same raw-handle convention as GetRuntimeClassName, not a marshalled string.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_UserDescription([MarshalAs(UnmanagedType.SysInt)] out System.IntPtr value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_PresentationFormats([MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattPresentationFormatVectorView value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_SubscribedClients([MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattSubscribedClientVectorView value);
      /// <summary>
      /// The token written out is the only handle for remove_SubscribedClientsChanged, so it must
      /// be kept for as long as the handler stays registered.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int add_SubscribedClientsChanged([In()] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattLocalCharacteristicEventHandler handler, out wclCommon.wclWinRT.EventRegistrationToken token);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int remove_SubscribedClientsChanged([In()] wclCommon.wclWinRT.EventRegistrationToken token);
      /// <summary>
      /// As with the other add_ methods, the returned token must be stored and later passed to
      /// remove_ReadRequested to detach the handler.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int add_ReadRequested([In()] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattLocalCharacteristicReadRequestedEventHandler handler, out wclCommon.wclWinRT.EventRegistrationToken token);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int remove_ReadRequested([In()] wclCommon.wclWinRT.EventRegistrationToken token);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int add_WriteRequested([In()] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattLocalCharacteristicWriteRequestedEventHandler handler, out wclCommon.wclWinRT.EventRegistrationToken token);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int remove_WriteRequested([In()] wclCommon.wclWinRT.EventRegistrationToken token);
      /// <summary>
      /// Sends the value to the subscribed clients. The operation yields a vector of per-client
      /// notification results rather than a single status.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int NotifyValueAsync([In()] [MarshalAs(UnmanagedType.Interface)] wclCommon.wclWinRT.IBuffer value, [MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattClientNotificationVectorResultAsyncOperation operation);
      /// <summary>
      /// This is the single-client form of NotifyValueAsync; the target is an
      /// IGattSubscribedClient, such as one taken from get_SubscribedClients.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int NotifyValueForSubscribedClientAsync([In()] [MarshalAs(UnmanagedType.Interface)] wclCommon.wclWinRT.IBuffer value, [In()] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattSubscribedClient subscribedClient, [MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattClientNotificationResultAsyncOperation operation);
    }
    /// <summary>
    /// Windows Runtime delegate interfaces derive from IUnknown only, so no IInspectable slots
    /// appear here and Invoke sits directly after the IUnknown methods.
    /// </summary>
    [ComImport()]
    [Guid("8087acd6-aed7-53eb-9b23-4808bb910c17")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattLocalCharacteristicEventHandler {
      /// <summary>
      /// The event argument is typed only as IInspectable; any richer view of it has to be obtained
      /// by querying another interface.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke([In()] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattLocalCharacteristic sender, [In()] [MarshalAs(UnmanagedType.Interface)] wclCommon.wclWinRT.IInspectable e);
    }
    /// <summary>
    /// Settable description of a characteristic not yet created, passed to
    /// IGattLocalService.CreateCharacteristicAsync. Each put sits immediately before its matching
    /// get, which is the vtable order the native object expects.
    /// </summary>
    [ComImport()]
    [Guid("FAF73DB4-4CFF-44C7-8445-040E6EAD0063")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattLocalCharacteristicParameters {
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([MarshalAs(UnmanagedType.U4)] out uint iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out System.IntPtr className);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out wclCommon.wclWinRT.TrustLevel trust);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_StaticValue([In()] [MarshalAs(UnmanagedType.Interface)] wclCommon.wclWinRT.IBuffer value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_StaticValue([MarshalAs(UnmanagedType.Interface)] out wclCommon.wclWinRT.IBuffer value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_CharacteristicProperties([In()] [MarshalAs(UnmanagedType.U4)] wclMicrosoft.GattCharacteristicProperties value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_CharacteristicProperties([MarshalAs(UnmanagedType.U4)] out wclMicrosoft.GattCharacteristicProperties value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_ReadProtectionLevel([In()] [MarshalAs(UnmanagedType.U4)] wclMicrosoft.GattProtectionLevel value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ReadProtectionLevel([MarshalAs(UnmanagedType.U4)] out wclMicrosoft.GattProtectionLevel value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_WriteProtectionLevel([In()] [MarshalAs(UnmanagedType.U4)] wclMicrosoft.GattProtectionLevel value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_WriteProtectionLevel([MarshalAs(UnmanagedType.U4)] out wclMicrosoft.GattProtectionLevel value);
      /// <summary>
      /// The description is passed in as a raw string handle; under the ABI the caller keeps
      /// ownership of it after the call.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_UserDescription([In()] [MarshalAs(UnmanagedType.SysInt)] System.IntPtr value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_UserDescription([MarshalAs(UnmanagedType.SysInt)] out System.IntPtr value);
      /// <summary>
      /// Only a getter exists, so any change to the presentation formats has to go through the
      /// returned vector object.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_PresentationFormats([MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattPresentationFormatVector value);
    }
    /// <summary>
    /// This delegate is attached through IGattLocalCharacteristic.add_ReadRequested; e carries the
    /// individual read request.
    /// </summary>
    [ComImport()]
    [Guid("218a3e4a-aa9d-500e-bca7-047751bb10a3")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattLocalCharacteristicReadRequestedEventHandler {
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke([In()] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattLocalCharacteristic sender, [In()] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattReadRequestedEventArgs e);
    }
    /// <summary>
    /// Read get_Error before relying on get_Characteristic, since the characteristic is only
    /// meaningful when creation succeeded.
    /// </summary>
    [ComImport()]
    [Guid("7975DE9B-0170-4397-9666-92F863F12EE6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattLocalCharacteristicResult {
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([MarshalAs(UnmanagedType.U4)] out uint iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out System.IntPtr className);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out wclCommon.wclWinRT.TrustLevel trust);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Characteristic([MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattLocalCharacteristic value);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Error([MarshalAs(UnmanagedType.U4)] out wclMicrosoft.BluetoothError value);
    }
    [ComImport()]
    [Guid("1f97164e-88d5-567d-90f9-75d4f6455274")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattLocalCharacteristicResultAsyncOperation {
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([MarshalAs(UnmanagedType.U4)] out uint iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out System.IntPtr className);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out wclCommon.wclWinRT.TrustLevel trust);
      /// <summary>
      /// The handler is invoked with this operation and its final AsyncStatus; results should be
      /// fetched only after that.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Completed([In()] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattLocalCharacteristicResultAsyncOperationCompletedHandler handler);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Completed([MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattLocalCharacteristicResultAsyncOperationCompletedHandler handler);
      /// <summary>
      /// Call this only after the completion handler has reported a Completed status.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetResults([MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattLocalCharacteristicResult results);
    }
    [ComImport()]
    [Guid("85c70edd-d815-5284-8c84-58a8f769e388")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattLocalCharacteristicResultAsyncOperationCompletedHandler {
      /// <summary>
      /// The status arrives as a 32-bit value; any value other than Completed means GetResults
      /// should not be relied on.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke([In()] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattLocalCharacteristicResultAsyncOperation asyncInfo, [In()] [MarshalAs(UnmanagedType.U4)] wclCommon.wclWinRT.AsyncStatus status);
    }
    /// <summary>
    /// Read-only view produced by IGattLocalService.get_Characteristics.
    /// </summary>
    [ComImport()]
    [Guid("e4865eba-6de3-5a99-9a75-7efd8e3cb096")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattLocalCharacteristicVectorView {
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids([MarshalAs(UnmanagedType.U4)] out uint iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out System.IntPtr className);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out wclCommon.wclWinRT.TrustLevel trust);
      /// <summary>
      /// Valid indexes run from 0 to the size reported by get_Size minus 1.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetAt([In()] [MarshalAs(UnmanagedType.U4)] uint index, [MarshalAs(UnmanagedType.Interface)] out wclMicrosoft.IGattLocalCharacteristic item);
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Size([MarshalAs(UnmanagedType.U4)] out uint size);
      /// <summary>
      /// When found is false, the index written out carries no meaning.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int IndexOf([In()] [MarshalAs(UnmanagedType.Interface)] wclMicrosoft.IGattLocalCharacteristic item, [MarshalAs(UnmanagedType.U4)] out uint index, [MarshalAs(UnmanagedType.U1)] out bool found);
      /// <summary>
      /// SizeParamIndex = 1 sizes items from capacity, and actual counts the entries filled. For
      /// example, a view of 5 items read with startIndex 3 and capacity 4 gives actual = 2.
      /// </summary>
      [PreserveSig()]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetMany([In()] [MarshalAs(UnmanagedType.U4)] uint startIndex, [In()] [MarshalAs(UnmanagedType.U4)] uint capacity, [In()] [Out()] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] ref wclMicrosoft.IGattLocalCharacteristic[] items, [MarshalAs(UnmanagedType.U4)] out uint actual);
    }
  }
}
