/*
 * Declares private COM interop views of the Windows Runtime GATT presentation-format types, the
 * GATT protocol-error constants, a vector of presentation formats with its read-only view, and a
 * completion callback for an open operation, all nested in the partial wclMicrosoft class. Each
 * interface is bound by its Guid to one native interface ID. Each lists its methods in native
 * vtable order, starting with the three IInspectable methods, while the runtime supplies the
 * IUnknown slots itself. Every method returns its HRESULT as an int instead of throwing, so
 * callers must test it. Presentation-format objects come from FromParts or from the vector, whose
 * GetView hands out the view interface.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using static wclCommon.wclWinRT;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {
    /// <summary>
    /// Statics interface whose only own member returns the Bluetooth SIG namespace byte, which has
    /// the same width as the namespaceId argument that FromParts in IGattPresentationFormatStatics2
    /// accepts.
    /// </summary>
    [ComImport]
    [Guid("196D0020-FAAD-45DC-AE5B-2AC3184E84DB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattPresentationFormatStatics
    {
      /// <summary>
      /// First IInspectable slot. SizeParamIndex 0 makes the marshaler size the returned Guid array
      /// from iidCount, so the two out parameters must stay in this order.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)]
        out UInt32 iidCount,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
        out Guid[] iids);

      /// <summary>
      /// The class name comes back as a raw HSTRING handle in an IntPtr. No string conversion
      /// happens here, and releasing the handle is left to the caller.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)]
        out IntPtr className);

      /// <summary>
      /// TrustLevel is marshaled as a 32-bit unsigned value to match the width of the native enum.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      /// <summary>
      /// Property getter in ABI form: the value arrives through the out byte, and the int return
      /// only reports success or failure.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_BluetoothSigAssignedNumbers(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

    }

    /// <summary>
    /// Second statics interface with its own IID. A caller has to query for it separately from
    /// IGattPresentationFormatStatics, and its only own member is FromParts.
    /// </summary>
    [ComImport]
    [Guid("A9C21713-B82F-435E-B634-21FD85A43C07")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattPresentationFormatStatics2
    {
      /// <summary>
      /// Same IInspectable prefix as the other interfaces here. Moving or dropping it would shift
      /// every later slot and call the wrong native method.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)]
        out UInt32 iidCount,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
        out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)]
        out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      /// <summary>
      /// Builds one presentation format from five fields. The MarshalAs widths U1, I4, U2, U1, U2
      /// must match the native parameters one for one, and they equal the widths of the five
      /// IGattPresentationFormat getters. On a failing HRESULT, do not use result.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int FromParts(
        [MarshalAs(UnmanagedType.U1)]
        [In] byte formatType,
        [MarshalAs(UnmanagedType.I4)]
        [In] int exponent,
        [MarshalAs(UnmanagedType.U2)]
        [In] ushort unit,
        [MarshalAs(UnmanagedType.U1)]
        [In] byte namespaceId,
        [MarshalAs(UnmanagedType.U2)]
        [In] ushort description,
        [MarshalAs(UnmanagedType.Interface)]
        out IGattPresentationFormat result);
    }

    /// <summary>
    /// Per-descriptor interface with five getters after the IInspectable prefix, in the same order
    /// and with the same widths as the FromParts arguments.
    /// </summary>
    [ComImport]
    [Guid("196D0021-FAAD-45DC-AE5B-2AC3184E84DB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattPresentationFormat
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)]
        out UInt32 iidCount,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
        out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)]
        out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      /// <summary>
      /// The format type is a single byte, the same width FromParts takes as formatType.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_FormatType(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      /// <summary>
      /// Exponent is the only signed field. It is marshaled as a 32-bit int, so a negative exponent
      /// keeps its sign.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Exponent(
        [MarshalAs(UnmanagedType.I4)]
        out int value);

      /// <summary>
      /// Unit is a 16-bit unsigned value. The marshaler passes it through unchanged as ushort.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Unit(
        [MarshalAs(UnmanagedType.U2)]
        out ushort value);

      /// <summary>
      /// Namespace is one byte and can be compared with the value from
      /// get_BluetoothSigAssignedNumbers, which has the same width.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Namespace(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      /// <summary>
      /// Description is a 16-bit unsigned value whose meaning depends on the namespace byte read
      /// alongside it.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Description(
        [MarshalAs(UnmanagedType.U2)]
        out ushort value);

    }

    /// <summary>
    /// Statics interface with seventeen getters, each returning one protocol error code as a byte.
    /// That is the width RespondWithProtocolError in IGattReadRequest accepts. The getter order
    /// fixes the vtable slots, so inserting or sorting members breaks every call after the change.
    /// </summary>
    [ComImport]
    [Guid("CA46C5C5-0ECC-4809-BEA3-CF79BC991E37")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattProtocolErrorStatics
    {
      /// <summary>
      /// IInspectable prefix, required ahead of the seventeen getters.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)]
        out UInt32 iidCount,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
        out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)]
        out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      /// <summary>
      /// The codes are read from the runtime through these getters and are not hard-coded anywhere
      /// shown.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_InvalidHandle(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ReadNotPermitted(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_WriteNotPermitted(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_InvalidPdu(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_InsufficientAuthentication(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_RequestNotSupported(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_InvalidOffset(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_InsufficientAuthorization(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_PrepareQueueFull(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_AttributeNotFound(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_AttributeNotLong(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_InsufficientEncryptionKeySize(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_InvalidAttributeValueLength(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_UnlikelyError(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_InsufficientEncryption(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_UnsupportedGroupType(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);

      /// <summary>
      /// Last slot of this interface. Any new member can only be appended after it without
      /// disturbing the slots above.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_InsufficientResources(
        [MarshalAs(UnmanagedType.U1)]
        out byte value);
    }

    /// <summary>
    /// Mutable vector of presentation formats with the WinRT IVector layout: read members first,
    /// then single-item mutators, then the bulk GetMany and ReplaceAll. Indexes are zero-based uint
    /// values.
    /// </summary>
    [ComImport]
    [Guid("CBA635EF-1C70-5412-8EDE-7316276B9EE4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattPresentationFormatVector
    {
      /// <summary>
      /// IInspectable prefix, required ahead of the vector members.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)]
        out UInt32 iidCount,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
        out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)]
        out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      /// <summary>
      /// Reads the item at index. An index at or past get_Size gives a failure HRESULT and no
      /// usable item.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetAt(
        [MarshalAs(UnmanagedType.U4)]
        [In] uint index,
        [MarshalAs(UnmanagedType.Interface)]
        out IGattPresentationFormat item);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Size(
        [MarshalAs(UnmanagedType.U4)]
        out uint size);

      /// <summary>
      /// Returns the read-only IGattPresentationFormatVectorView over this vector's items.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetView(
        [MarshalAs(UnmanagedType.Interface)]
        out IGattPresentationFormatVectorView view);

      /// <summary>
      /// found is marshaled as a single byte (U1) to match the one-byte WinRT boolean. Read index
      /// only when found is true.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int IndexOf(
        [MarshalAs(UnmanagedType.Interface)]
        [In] IGattPresentationFormat item,
        [MarshalAs(UnmanagedType.U4)]
        out uint index,
        [MarshalAs(UnmanagedType.U1)]
        out bool found);

      /// <summary>
      /// Replaces the item at an existing index. The count, read through get_Size, is unchanged.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int SetAt(
        [MarshalAs(UnmanagedType.U4)]
        [In] uint index,
        [MarshalAs(UnmanagedType.Interface)]
        [In] IGattPresentationFormat item);

      /// <summary>
      /// Inserts at index and shifts later items up by one. For example, inserting at 1 into three
      /// items moves the old items 1 and 2 to 2 and 3.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int InsertAt(
        [MarshalAs(UnmanagedType.U4)]
        [In] uint index,
        [MarshalAs(UnmanagedType.Interface)]
        [In] IGattPresentationFormat item);

      /// <summary>
      /// Removes the item at index and shifts later items down by one.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int RemoveAt(
        [MarshalAs(UnmanagedType.U4)]
        [In] uint index);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Append(
        [MarshalAs(UnmanagedType.Interface)]
        [In] IGattPresentationFormat item);

      /// <summary>
      /// Drops the last item. The int return still has to be checked, as with every other member.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int RemoveAtEnd();

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Clear();

      /// <summary>
      /// Copies up to capacity items starting at startIndex into items. SizeParamIndex 1 ties the
      /// native array length to capacity, so the managed array needs at least that many slots, and
      /// actual reports how many were filled. Example: size 5, startIndex 3, capacity 4 gives
      /// actual 2.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetMany(
        [MarshalAs(UnmanagedType.U4)]
        [In] uint startIndex,
        [MarshalAs(UnmanagedType.U4)]
        [In] uint capacity,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)]
        [In] [Out] ref IGattPresentationFormat[] items,
        [MarshalAs(UnmanagedType.U4)]
        out uint actual);

      /// <summary>
      /// SizeParamIndex 0 takes the array length from count, so count must equal value.Length. The
      /// array's items replace the vector's previous contents.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int ReplaceAll(
        [MarshalAs(UnmanagedType.U4)]
        [In] uint count,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)]
        [In] IGattPresentationFormat[] value);
    }

    /// <summary>
    /// Read-only counterpart returned by GetView. It has the same read members in the same order
    /// but no mutators.
    /// </summary>
    [ComImport]
    [Guid("0EA2C154-22B8-5C8E-925D-D47E1AAD31BB")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattPresentationFormatVectorView
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
        [MarshalAs(UnmanagedType.U4)]
        out UInt32 iidCount,
        [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)]
        out Guid[] iids);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
        [MarshalAs(UnmanagedType.SysInt)]
        out IntPtr className);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
        [MarshalAs(UnmanagedType.U4)]
        out TrustLevel trust);

      /// <summary>
      /// Same bounds rule as GetAt on the vector: the index must be below get_Size.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetAt(
        [MarshalAs(UnmanagedType.U4)]
        [In] uint index,
        [MarshalAs(UnmanagedType.Interface)]
        out IGattPresentationFormat item);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Size(
        [MarshalAs(UnmanagedType.U4)]
        out uint size);

      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int IndexOf(
        [MarshalAs(UnmanagedType.Interface)]
        [In] IGattPresentationFormat item,
        [MarshalAs(UnmanagedType.U4)]
        out uint index,
        [MarshalAs(UnmanagedType.U1)]
        out bool found);

      /// <summary>
      /// Works like the vector's GetMany: capacity sizes the native array through SizeParamIndex 1,
      /// and actual gives the count filled.
      /// </summary>
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetMany(
        [MarshalAs(UnmanagedType.U4)]
        [In] uint startIndex,
        [MarshalAs(UnmanagedType.U4)]
        [In] uint capacity,
        [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)]
        [In] [Out]
        ref IGattPresentationFormat[] items,
        [MarshalAs(UnmanagedType.U4)]
        out uint actual);
    }

    /// <summary>
    /// Callback the runtime invokes when an open operation finishes. It receives the operation and
    /// its 32-bit AsyncStatus, and its int return is the HRESULT it hands back.
    /// </summary>
    [ComImport]
    [Guid("548B3CD0-DCE8-5D3D-98AB-6948DD7F90B8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattOpenAsyncOperationCompletedHandler
    {
      [MethodImpl(MethodImplOptions.PreserveSig)]
      [return: MarshalAs(UnmanagedType.I4)]
      int Invoke(
        [MarshalAs(UnmanagedType.Interface)]
        [In] IGattOpenAsyncOperation asyncInfo,
        [MarshalAs(UnmanagedType.U4)]
        [In] AsyncStatus status);
    }
  }
}
