/*
 * Declares six Windows Runtime Bluetooth LE interfaces as COM imports, so managed code can call
 * advertisements, byte patterns, data sections, their vectors and a data-section factory through
 * raw interface tables. Each interface is marked as IUnknown-based, so the three IInspectable
 * methods are declared by hand as its first members. Every method keeps PreserveSig and returns
 * the HRESULT as an int for the caller to test, so failures do not raise exceptions. The
 * interfaces are private to the partial class and reach each other through out parameters: an
 * advertisement hands out vectors and views, a byte-pattern vector hands out a read-only view and
 * pattern items, and the factory builds sections from a type byte and an IBuffer.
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
    /// The Guid is the interface id that the runtime matches when an object is cast to this type,
    /// so a wrong value makes the cast fail.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("066FB2B7-33D1-4E7D-8367-CF81D0F79653")]
    private interface IBluetoothLEAdvertisement
    {
      /// <summary>
      /// Members must stay in this exact order because calls go by slot position, not by name, and
      /// reordering shifts every later slot. The length of iids comes from iidCount, which is
      /// parameter 0.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
          [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);

      /// <summary>
      /// The class name comes back as a raw HSTRING handle, not a managed string, so the caller
      /// must convert it and delete it.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
          [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
          [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// The getter yields an untyped object, while the setter takes the typed reference interface,
      /// so a reader must cast or query the result before use.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Flags(
        [MarshalAs(UnmanagedType.Interface)] out Object value
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Flags(
        [In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementFlagsReference value
      );

      /// <summary>
      /// LocalName crosses as a raw HSTRING handle in both directions. For put_LocalName the caller
      /// creates the handle and stays its owner.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_LocalName(
        [MarshalAs(UnmanagedType.SysInt)] out IntPtr value
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_LocalName(
        [In, MarshalAs(UnmanagedType.SysInt)] IntPtr value
      );

      /// <summary>
      /// These three collections have getters only, so their items are changed through the returned
      /// vector interfaces.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ServiceUuids(
        [MarshalAs(UnmanagedType.Interface)] out IGUIDVector value
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_ManufacturerData(
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEManufacturerDataVector value
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_DataSections(
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisementDataSectionVector value
      );

      /// <summary>
      /// companyId crosses as an unsigned 16-bit value (U2). The matches come back as a view
      /// interface, not the vector type that get_ManufacturerData returns.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetManufacturerDataByCompanyId(
        [In, MarshalAs(UnmanagedType.U2)] UInt16 companyId,
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEManufacturerDataVectorView dataList
      );

      /// <summary>
      /// The section type is one unsigned byte, and the matching sections come back as a view.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetSectionsByType(
        [In, MarshalAs(UnmanagedType.U1)] byte type,
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisementDataSectionVectorView sectionList
      );
    }

    /// <summary>
    /// A byte pattern has three properties, a data type byte, a signed 16-bit offset and an IBuffer
    /// of data, and each has a getter and setter pair.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("FBFAD7F2-B9C5-4A08-BC51-502F8EF68A79")]
    private interface IBluetoothLEAdvertisementBytePattern
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
          [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);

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
      int get_DataType(
        [MarshalAs(UnmanagedType.U1)] out byte value
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_DataType(
        [In, MarshalAs(UnmanagedType.U1)] byte value
      );

      /// <summary>
      /// Offset is marshaled as signed 16-bit (I2), so it only holds values from -32768 to 32767.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Offset(
        [MarshalAs(UnmanagedType.I2)] out Int16 value
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Offset(
        [In, MarshalAs(UnmanagedType.I2)] Int16 value
      );

      /// <summary>
      /// The data crosses as an IBuffer COM interface, so plain bytes must be wrapped in a buffer
      /// object before put_Data.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Data(
        [MarshalAs(UnmanagedType.Interface)] out IBuffer value
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Data(
        [In, MarshalAs(UnmanagedType.Interface)] IBuffer value
      );
    }

    /// <summary>
    /// This is the mutable vector of byte patterns. Besides the element methods, it gives a
    /// read-only view through GetView.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("8dd461b7-9775-5e82-a0a6-6627abd0d010")]
    private interface IBluetoothLEAdvertisementBytePatternVector
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
          [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
          [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
          [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// index is zero-based and unsigned, and an index at or past get_Size is reported through a
      /// failing HRESULT.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetAt(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 index,
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisementBytePattern item
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Size(
        [MarshalAs(UnmanagedType.U4)] out UInt32 size
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetView(
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisementBytePatternVectorView view
      );

      /// <summary>
      /// found is marshaled as one byte (U1), the width of a Windows Runtime boolean, and index is
      /// meaningful only when found is true.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int IndexOf(
        [In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementBytePattern item,
        [MarshalAs(UnmanagedType.U4)] out UInt32 index,
        [MarshalAs(UnmanagedType.U1)] out bool found
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int SetAt(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 index,
        [In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementBytePattern item
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int InsertAt(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 index,
        [In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementBytePattern item
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int RemoveAt(
          [In, MarshalAs(UnmanagedType.U4)] UInt32 index
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int Append(
        [In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementBytePattern item
      );

      /// <summary>
      /// RemoveAtEnd and Clear take no arguments, so their only result is the HRESULT.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int RemoveAtEnd();

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int Clear();

      /// <summary>
      /// SizeParamIndex = 1 makes the marshaler size items by capacity, not by actual. The caller
      /// passes an array with room for capacity entries and reads only the first actual ones. For
      /// example, startIndex 2 with capacity 4 on a five-item vector gives actual 3.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetMany(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 startIndex,
        [In, MarshalAs(UnmanagedType.U4)] UInt32 capacity,
        [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] ref IBluetoothLEAdvertisementBytePattern[] items,
        [MarshalAs(UnmanagedType.U4)] out UInt32 actual
      );

      /// <summary>
      /// count (parameter 0) sets how many entries of value are marshaled, so a count below
      /// value.Length passes only the first count patterns.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int ReplaceAll(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 count,
        [In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IBluetoothLEAdvertisementBytePattern[] value
      );
    }

    /// <summary>
    /// This is the read-only counterpart of the byte-pattern vector. It keeps GetAt, get_Size,
    /// IndexOf and GetMany, with the same index and sizing rules, and has no method that changes
    /// its contents.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("a7d9983a-a11f-572e-89fb-683ea429bcbc")]
    private interface IBluetoothLEAdvertisementBytePatternVectorView
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
          [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);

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
      int GetAt(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 index,
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisementBytePattern item
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Size(
        [MarshalAs(UnmanagedType.U4)] out UInt32 size
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int IndexOf(
        [In, MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementBytePattern item,
        [MarshalAs(UnmanagedType.U4)] out UInt32 index,
        [MarshalAs(UnmanagedType.U1)] out bool found
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetMany(
        [In, MarshalAs(UnmanagedType.U4)] UInt32 startIndex,
        [In, MarshalAs(UnmanagedType.U4)] UInt32 capacity,
        [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] ref IBluetoothLEAdvertisementBytePattern[] items,
        [MarshalAs(UnmanagedType.U4)] out UInt32 actual
      );
    }

    /// <summary>
    /// A data section is a type byte plus an IBuffer payload, and both can be read and written.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("D7213314-3A43-40F9-B6F0-92BFEFC34AE3")]
    private interface IBluetoothLEAdvertisementDataSection
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
          [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);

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
      int get_DataType(
        [MarshalAs(UnmanagedType.U1)] out byte value
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_DataType(
        [In, MarshalAs(UnmanagedType.U1)] byte value
      );

      /// <summary>
      /// The payload is exchanged as an IBuffer interface, as in the byte pattern, not as a managed
      /// array.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int get_Data(
        [MarshalAs(UnmanagedType.Interface)] out IBuffer value
      );

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int put_Data(
        [In, MarshalAs(UnmanagedType.Interface)] IBuffer value
      );
    }

    /// <summary>
    /// Through Create, this factory builds a section in one call instead of setting DataType and
    /// Data one at a time.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("E7A40942-A845-4045-BF7E-3E9971DB8A6B")]
    private interface IBluetoothLEAdvertisementDataSectionFactory
    {
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetIids(
          [MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
          [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out System.Guid[] iids);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetRuntimeClassName(
          [MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int GetTrustLevel(
          [MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

      /// <summary>
      /// The new section comes back through value, which should only be used when the returned
      /// HRESULT signals success.
      /// </summary>
      [PreserveSig]
      [return: MarshalAs(UnmanagedType.I4)]
      int Create(
        [In, MarshalAs(UnmanagedType.U1)] byte dataType,
        [In, MarshalAs(UnmanagedType.Interface)] IBuffer data,
        [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisementDataSection value
      );
    }
  }
}
