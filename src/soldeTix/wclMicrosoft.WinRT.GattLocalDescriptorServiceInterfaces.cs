/*
 * Declares the remaining Windows Runtime ABI interfaces that the local GATT server path needs.
 * These are the local descriptor with its parameters, result, asynchronous operation, completion
 * handler, read and write delegates and read-only vector; the local service; the write delegate of
 * a local characteristic; and an asynchronous operation whose result is a GattOpenStatus. They are
 * private nested types of the same partial static class as the characteristic declarations. This
 * lets IGattLocalService hand out characteristic parameters, operations and vectors, and lets the
 * characteristic hand out the descriptor ones declared here. Creation follows one pattern at both
 * levels: pass a uuid and a parameters object to a Create...Async method, attach a handler with
 * put_Completed, then read a result that carries the new object and a BluetoothError. Every method
 * keeps the native HRESULT as its int return.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Xml.Serialization;

using wclCommon;
using static wclCommon.wclWinRT;

namespace soldeTix
{
  #region wclMicrosoft

  internal static partial class wclMicrosoft
  {

    /// <summary>
    /// Outcome of IGattLocalCharacteristic.CreateDescriptorAsync, obtained from
    /// IGattLocalDescriptorResultAsyncOperation.GetResults. Only the attributes above the
    /// declaration affect code analysis; interop depends on the ComImport, Guid and InterfaceType
    /// attributes.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "The solution doesn't worth the code computition that will be added to workaround the warning.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Collection is used to supply a WinRT COM object.")]
    [ComImport, Guid("375791be-321f-4366-bfc1-3bc6b82c79f8"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Microsoft's API defined in documantation as described.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "It must implement defined interface in Microsoft's API documentation.")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "The same signature as Microsoft's interface documentation required.")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "GetResults", Justification = "The same signature as Microsoft's interface documentation required.")]
    private interface IGattLocalDescriptorResult
    {
      /// <summary>
      /// This and the next two methods stand in for IInspectable. They must remain the first three
      /// declared members, because IUnknown-based declarations do not add them automatically.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [Out, MarshalAs(UnmanagedType.U4)] 
        out uint iidCount,
        [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] 
        out Guid[] iids);

      /// <summary>
      /// Writes a raw string handle, not a managed string; any conversion or release is the
      /// caller's job.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [Out, MarshalAs(UnmanagedType.SysInt)] 
        out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [Out, MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      /// <summary>
      /// Read this only after get_Error shows success, since a failed creation gives no usable
      /// descriptor.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Descriptor(
        [Out, MarshalAs(UnmanagedType.Interface)]
        out IGattLocalDescriptor value);

      /// <summary>
      /// BluetoothError is marshalled as an unsigned 32-bit value, so the managed enum must use the
      /// same numbering as the native one.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Error(
        [Out, MarshalAs(UnmanagedType.U4)]
        out BluetoothError value);
    }

    /// <summary>
    /// Operation returned by CreateDescriptorAsync. Its three result members follow IInspectable in
    /// the order put_Completed, get_Completed, GetResults, and that order is part of the binary
    /// contract.
    /// </summary>
    [ComImport, Guid("3ef6d808-754f-5040-97ac-0703309c574f"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressMessage("Microsoft.Performance", "CA1813:AvoidUnsealedAttributes", Justification = ".Net COM interop interface must be declared as in Microsoft API documentation.")]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "The solution doesn't worth the code computition that will be added to workaround the warning.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Collection is used to supply a WinRT COM object.")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "The same signature as Microsoft's interface documentation required.")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "GetResults", Justification = "The same signature as Microsoft's interface documentation required.")]
    private interface IGattLocalDescriptorResultAsyncOperation
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [Out, MarshalAs(UnmanagedType.U4)] 
        out uint iidCount,
        [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] 
        out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [Out, MarshalAs(UnmanagedType.SysInt)] 
        out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [Out, MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      /// <summary>
      /// Attach the handler once. The native side calls it with this operation and the final
      /// AsyncStatus, and only then is GetResults meaningful.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Completed(
        [In, MarshalAs(UnmanagedType.Interface)] 
        IGattLocalDescriptorResultAsyncOperationCompletedHandler handler);

      /// <summary>
      /// Returns the handler currently attached, if any, not the result of the operation.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Completed(
        [Out, MarshalAs(UnmanagedType.Interface)] 
        out IGattLocalDescriptorResultAsyncOperationCompletedHandler handler);

      /// <summary>
      /// Writes an IGattLocalDescriptorResult; the success or failure of the creation itself is
      /// read from that object's get_Error, not from this HRESULT alone.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetResults(
        [Out, MarshalAs(UnmanagedType.Interface)]
        out IGattLocalDescriptorResult results);
    }

    /// <summary>
    /// Delegate passed to IGattLocalDescriptor.add_ReadRequested. Because delegates are
    /// IUnknown-based, Invoke is its only declared slot and no IInspectable methods precede it.
    /// </summary>
    [ComImport, Guid("252dca5c-86e7-5be1-aeed-f78c6ed466ab"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "The solution doesn't worth the code computition that will be added to workaround the warning.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Collection is used to supply a WinRT COM object.")]
    [SuppressMessage("Microsoft.Performance", "CA1813:AvoidUnsealedAttributes", Justification = ".Net COM interop interface must be declared as in Microsoft API documentation.")]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Microsoft's API defined in documantation as described.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "It must implement defined interface in Microsoft's API documentation.")]
    [SuppressMessage("Microsoft.Naming", "CA1713:EventsShouldNotHaveBeforeOrAfterPrefix", Justification = "Microsoft's API signature required (get_ReadRequested).")]
    private interface IGattLocalDescriptorReadRequestedEventHandler
    {
      /// <summary>
      /// sender is the descriptor being read and e describes the request; the returned HRESULT goes
      /// back to the native caller.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke(
        [In, MarshalAs(UnmanagedType.Interface)] IGattLocalDescriptor sender,
        [In, MarshalAs(UnmanagedType.Interface)] IGattReadRequestedEventArgs e);
    }

    /// <summary>
    /// Delegate passed to IGattLocalDescriptor.add_WriteRequested; like the read delegate, it
    /// declares only Invoke.
    /// </summary>
    [ComImport, Guid("6cf5b169-3731-591b-ae7c-d939faaa8a71"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "The solution doesn't worth the code computition that will be added to workaround the warning.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Collection is used to supply a WinRT COM object.")]
    [SuppressMessage("Microsoft.Performance", "CA1813:AvoidUnsealedAttributes", Justification = ".Net COM interop interface must be declared as in Microsoft API documentation.")]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Microsoft's API defined in documantation as described.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "It must implement defined interface in Microsoft's API documentation.")]
    [SuppressMessage("Microsoft.Naming", "CA1713:EventsShouldNotHaveBeforeOrAfterPrefix", Justification = "Microsoft's API signature required (get_WriteRequested).")]
    private interface IGattLocalDescriptorWriteRequestedEventHandler
    {
      /// <summary>
      /// e holds the write request for the descriptor given in sender.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke(
        [In, MarshalAs(UnmanagedType.Interface)] IGattLocalDescriptor sender,
        [In, MarshalAs(UnmanagedType.Interface)] IGattWriteRequestedEventArgs e);
    }

    /// <summary>
    /// Completion callback for IGattLocalDescriptorResultAsyncOperation, set through its
    /// put_Completed.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "The solution doesn't worth the code computition that will be added to workaround the warning.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Collection is used to supply a WinRT COM object.")]
    [ComImport, Guid("f2927eec-47d9-5338-9ba5-5be8461ad410"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Microsoft's API defined in documantation as described.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "It must implement defined interface in Microsoft's API documentation.")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "GetResults", Justification = "The same signature as Microsoft's interface documentation required.")]
    private interface IGattLocalDescriptorResultAsyncOperationCompletedHandler
    {
      /// <summary>
      /// status is marshalled as a 32-bit value. A value other than Completed means GetResults on
      /// asyncInfo should not be relied on.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke(
        [In, MarshalAs(UnmanagedType.Interface)] IGattLocalDescriptorResultAsyncOperation asyncInfo,
        [In, MarshalAs(UnmanagedType.U4)] AsyncStatus status);
    }

    /// <summary>
    /// Read-only descriptor collection returned by IGattLocalCharacteristic.get_Descriptors; it has
    /// the same slot layout as the characteristic vector view.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "The solution doesn't worth the code computition that will be added to workaround the warning.")]
    [ComImport, Guid("7f4688cc-0bbc-5070-8974-19fcb1acbf6c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Microsoft's API defined in documantation as described.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "It must implement defined interface in Microsoft's API documentation.")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "The same signature as Microsoft's interface documentation required.")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "GetResults", Justification = "The same signature as Microsoft's interface documentation required.")]
    private interface IGattLocalDescriptorVectorView
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [Out, MarshalAs(UnmanagedType.U4)] 
        out uint iidCount,
        [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] 
        out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [Out, MarshalAs(UnmanagedType.SysInt)] 
        out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [Out, MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      /// <summary>
      /// index must be below the count from get_Size; items are addressed from 0.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetAt(
        [In, MarshalAs(UnmanagedType.U4)] uint index,
        [Out, MarshalAs(UnmanagedType.Interface)] out IGattLocalDescriptor item);

      /// <summary>
      /// The element count is the upper bound for GetAt and GetMany.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Size(
        [Out, MarshalAs(UnmanagedType.U4)] out uint size);

      /// <summary>
      /// index is meaningful only when found is true; found is marshalled as a single byte.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int IndexOf(
        [In, MarshalAs(UnmanagedType.Interface)] IGattLocalDescriptor item,
        [Out, MarshalAs(UnmanagedType.U4)] out uint index,
        [Out, MarshalAs(UnmanagedType.U1)] out bool found);

      /// <summary>
      /// capacity sets both the array length the marshaller expects, through SizeParamIndex = 1,
      /// and the maximum read. For example, a view of 2 descriptors read with startIndex 0 and
      /// capacity 8 gives actual = 2, and only the first two entries are filled.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetMany(
        [In, MarshalAs(UnmanagedType.U4)] uint startIndex,
        [In, MarshalAs(UnmanagedType.U4)] uint capacity,
        [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] ref IGattLocalDescriptor[] items,
        [Out, MarshalAs(UnmanagedType.U4)] out uint actual);
    }

    /// <summary>
    /// A created local descriptor as the service exposes it. It offers read-only properties plus
    /// two event pairs, each add_ writing a token that its matching remove_ takes back.
    /// </summary>
    [ComImport, Guid("F48EBE06-789D-4A4B-8652-BD017B5D2FC6"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressMessage("Microsoft.Performance", "CA1813:AvoidUnsealedAttributes", Justification = ".Net COM interop interface must be declared as in Microsoft API documentation.")]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "The solution doesn't worth the code computition that will be added to workaround the warning.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Collection is used to supply a WinRT COM object.")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "The same signature as Microsoft's interface documentation required.")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "GetResults", Justification = "The same signature as Microsoft's interface documentation required.")]
    private interface IGattLocalDescriptor
    {
      // IInspectable methods

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [Out, MarshalAs(UnmanagedType.U4)]
        out uint iidCount,
        [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
        out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [Out, MarshalAs(UnmanagedType.SysInt)] 
        out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [Out, MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      // IGattLocalDescriptor methods

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Uuid(out Guid value);

      /// <summary>
      /// The static value comes back as an IBuffer interface reference.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_StaticValue(
        [Out, MarshalAs(UnmanagedType.Interface)] out IBuffer value);

      /// <summary>
      /// Protection levels are marshalled as unsigned 32-bit values and share the
      /// GattProtectionLevel enum with the characteristic interfaces.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ReadProtectionLevel(
        [Out, MarshalAs(UnmanagedType.U4)] out GattProtectionLevel value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_WriteProtectionLevel(
        [Out, MarshalAs(UnmanagedType.U4)] out GattProtectionLevel value);

      /// <summary>
      /// Keep the token written here; it is the only way to detach the handler through
      /// remove_ReadRequested.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int add_ReadRequested(
        [In, MarshalAs(UnmanagedType.Interface)] 
        IGattLocalDescriptorReadRequestedEventHandler handler,
        out EventRegistrationToken token);

      /// <summary>
      /// The token must be one returned earlier by add_ReadRequested on this same descriptor.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int remove_ReadRequested(
        [In] EventRegistrationToken token);

      /// <summary>
      /// Works like add_ReadRequested, but with the write delegate; store the token for
      /// remove_WriteRequested.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int add_WriteRequested(
        [In, MarshalAs(UnmanagedType.Interface)] 
        IGattLocalDescriptorWriteRequestedEventHandler handler,
        out EventRegistrationToken token);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int remove_WriteRequested(
        [In] EventRegistrationToken token);
    }

    /// <summary>
    /// Settable description passed to IGattLocalCharacteristic.CreateDescriptorAsync. Unlike
    /// IGattLocalCharacteristicParameters, it carries only the static value and the two protection
    /// levels, with each put placed directly before its get.
    /// </summary>
    [ComImport, Guid("5FDEDE6A-F3C1-4B66-8C4B-E3D2293B40E9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "The solution doesn't worth the code computition that will be added to workaround the warning.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Collection is used to supply a WinRT COM object.")]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Microsoft's API defined in documantation as described.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "It must implement defined interface in Microsoft's API documentation.")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "The same signature as Microsoft's interface documentation required.")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "GetResults", Justification = "The same signature as Microsoft's interface documentation required.")]
    private interface IGattLocalDescriptorParameters
    {
      // IInspectable methods

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [Out, MarshalAs(UnmanagedType.U4)]
        out uint iidCount,
        [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
        out Guid[] iids);

      /// <summary>
      /// Same raw-handle convention for the class name as the other IInspectable declarations here.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [Out, MarshalAs(UnmanagedType.SysInt)] 
        out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [Out, MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      // IGattLocalDescriptorParameters methods

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_StaticValue(
        [In, MarshalAs(UnmanagedType.Interface)] IBuffer value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_StaticValue(
        [Out, MarshalAs(UnmanagedType.Interface)] out IBuffer value);

      /// <summary>
      /// Sets the level required before the descriptor can be read; the value crosses as an
      /// unsigned 32-bit integer.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_ReadProtectionLevel(
        [In, MarshalAs(UnmanagedType.U4)] GattProtectionLevel value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ReadProtectionLevel(
        [Out, MarshalAs(UnmanagedType.U4)] out GattProtectionLevel value);

      /// <summary>
      /// Sets the level required for writes, using the same 32-bit enum marshalling as the read
      /// level.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_WriteProtectionLevel(
        [In, MarshalAs(UnmanagedType.U4)] GattProtectionLevel value);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_WriteProtectionLevel(
        [Out, MarshalAs(UnmanagedType.U4)] out GattProtectionLevel value);
    }

    /// <summary>
    /// Characteristic write delegate, declared in this file but used by
    /// IGattLocalCharacteristic.add_WriteRequested; being part of the same partial class makes that
    /// possible.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Collection is used to supply a WinRT COM object.")]
    [ComImport, Guid("ed61a2fb-7d2a-5ba3-8ebf-8ad878e539a9"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Microsoft's API defined in documantation as described.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "It must implement defined interface in Microsoft's API documentation.")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "GetResults", Justification = "The same signature as Microsoft's interface documentation required.")]
    private interface IGattLocalCharacteristicWriteRequestedEventHandler
    {
      /// <summary>
      /// sender is the characteristic being written and e carries the write request.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke(
        [In, MarshalAs(UnmanagedType.Interface)] IGattLocalCharacteristic sender,
        [In, MarshalAs(UnmanagedType.Interface)] IGattWriteRequestedEventArgs e);
    }

    /// <summary>
    /// A local GATT service, the entry point for building characteristics; the characteristic
    /// interfaces it returns come from the other partial file.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("F513E258-F7F7-4902-B803-57FCC7D6FE83")]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "The solution doesn't worth the code computition that will be added to workaround the warning.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Collection is used to supply a WinRT COM object.")]
    [SuppressMessage("Microsoft.Performance", "CA1813:AvoidUnsealedAttributes", Justification = ".Net COM interop interface must be declared as in Microsoft API documentation.")]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "Microsoft's API defined in documantation as described.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "It must implement defined interface in Microsoft's API documentation.")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "The same signature as Microsoft's interface documentation required.")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "GetResults", Justification = "The same signature as Microsoft's interface documentation required.")]
    private interface IGattLocalService
    {
      // IInspectable methods

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [Out, MarshalAs(UnmanagedType.U4)]
        out uint iidCount,
        [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
        out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [Out, MarshalAs(UnmanagedType.SysInt)] 
        out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [Out, MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      // IGattLocalService methods

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Uuid(
        out Guid value);

      /// <summary>
      /// Returns immediately with an operation. The new characteristic and any BluetoothError are
      /// read from IGattLocalCharacteristicResult after the operation's completion handler runs.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int CreateCharacteristicAsync(
        [In] Guid characteristicUuid,
        [In, MarshalAs(UnmanagedType.Interface)] IGattLocalCharacteristicParameters parameters,
        [Out, MarshalAs(UnmanagedType.Interface)] out IGattLocalCharacteristicResultAsyncOperation operation);

      /// <summary>
      /// Returns a read-only view of this service's characteristics, read with GetAt, GetMany or
      /// IndexOf.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Characteristics(
        [Out, MarshalAs(UnmanagedType.Interface)] out IGattLocalCharacteristicVectorView value);
    }

    /// <summary>
    /// Asynchronous operation whose result is a plain status value rather than a result object. It
    /// has the same slot order as the other operations here.
    /// </summary>
    [ComImport, Guid("983201ac-8777-53e8-86e0-63fa684be1bd"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible", Justification = "The solution doesn't worth the code computition that will be added to workaround the warning.")]
    [SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface", Justification = "Collection is used to supply a WinRT COM object.")]
    [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "The same signature as Microsoft's interface documentation required.")]
    [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "GetResults", Justification = "The same signature as Microsoft's interface documentation required.")]
    private interface IGattOpenAsyncOperation
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [Out, MarshalAs(UnmanagedType.U4)] 
        out uint iidCount,
        [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] 
        out Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [Out, MarshalAs(UnmanagedType.SysInt)] 
        out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [Out, MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Completed(
        [In, MarshalAs(UnmanagedType.Interface)] 
        IGattOpenAsyncOperationCompletedHandler handler);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Completed(
        [Out, MarshalAs(UnmanagedType.Interface)] 
        out IGattOpenAsyncOperationCompletedHandler handler);

      /// <summary>
      /// Unlike the descriptor and characteristic operations, GetResults writes the GattOpenStatus
      /// directly as an unsigned 32-bit value, so there is no intermediate result interface to
      /// query.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetResults(
        [Out, MarshalAs(UnmanagedType.U4)]
        out GattOpenStatus results);
    }
  }

  #endregion
}
