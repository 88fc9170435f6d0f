/*
 * Declares the COM vtables through which managed code reaches WinRT objects for Bluetooth GATT
 * descriptors, descriptor lookups and device services, with no implementation code of its own.
 * Each interface is IUnknown-based, so its methods are listed in exact vtable order, starting with
 * the three IInspectable slots. Calls flow from a device service to a descriptor lookup, an async
 * operation and its completion handler, then to a result holding a vector view of descriptors.
 * Every method keeps PreserveSig, so failures come back as HRESULT integers instead of exceptions.
 */
using System;
using System.Runtime.InteropServices;
using wclCommon;

namespace soldeTix
{
  static partial class wclMicrosoft
  {
    #region interface md

    /// <summary>
    /// The Guid attribute is the interface ID used when the runtime casts a COM object to this
    /// interface. Declaration order maps directly to vtable slots, so adding, removing or
    /// reordering any method shifts every later call to the wrong native function.
    /// </summary>
    [ComImport]
    [Guid("92055F2B-8084-4344-B4C2-284DE19A8506")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattDescriptor
    {
        /// <summary>
        /// PreserveSig returns the native HRESULT as an int instead of throwing. Callers must test
        /// it themselves; a negative value means failure and leaves the out values unusable.
        /// SizeParamIndex 0 tells the marshaler to size the returned Guid array from iidCount.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
        
        /// <summary>
        /// The class name comes back as a raw SysInt handle, not a string, because the marshaler
        /// does no conversion here.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
        
        /// <summary>
        /// The enum crosses as a four-byte unsigned value (U4), matching the native enum size.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out wclWinRT.TrustLevel trust);
        
        /// <summary>
        /// The getter and the setter that follows occupy two separate vtable slots. Both marshal
        /// the enum as U4.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_ProtectionLevel([MarshalAs(UnmanagedType.U4)] out GattProtectionLevel value);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int put_ProtectionLevel([In, MarshalAs(UnmanagedType.U4)] GattProtectionLevel value);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_Uuid(out Guid value);
        
        /// <summary>
        /// U2 marshals the handle as a two-byte unsigned value, matching the UInt16 field.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_AttributeHandle([MarshalAs(UnmanagedType.U2)] out UInt16 value);
        
        /// <summary>
        /// Returns an async operation object rather than the data itself. The read value is
        /// obtained later from that operation.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int ReadValueAsync([MarshalAs(UnmanagedType.Interface)] out IGattReadAsyncOperation value);
        
        /// <summary>
        /// Same as the previous slot, but passes a BluetoothCacheMode, marshalled as U4, to choose
        /// how the read uses cached values.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int ReadValueWithCacheModeAsync([In, MarshalAs(UnmanagedType.U4)] BluetoothCacheMode cacheMode, [MarshalAs(UnmanagedType.Interface)] out IGattReadAsyncOperation value);
        
        /// <summary>
        /// The payload is passed as a wclWinRT.IBuffer interface. The out value is an operation
        /// that reports a communication status, not the written data.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int WriteValueAsync([In, MarshalAs(UnmanagedType.Interface)] wclWinRT.IBuffer value, [MarshalAs(UnmanagedType.Interface)] out IGattCommunicationStatusAsyncOperation action);
    }

    /// <summary>
    /// Separate interface with its own ID, reached only by casting a descriptor object to it. Its
    /// vtable repeats the three IInspectable slots before its single extra method.
    /// </summary>
    [ComImport]
    [Guid("8F563D39-D630-406C-BA11-10CDD16B0E5E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattDescriptor2
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out wclWinRT.TrustLevel trust);
        
        /// <summary>
        /// Like WriteValueAsync, but the returned operation type is IGattWriteAsyncOperation
        /// instead of a status-only operation.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int WriteValueWithResultAsync([In, MarshalAs(UnmanagedType.Interface)] wclWinRT.IBuffer value, [MarshalAs(UnmanagedType.Interface)] out IGattWriteAsyncOperation operation);
    }

    /// <summary>
    /// Read-only indexed collection of descriptors. It is the container handed back by
    /// IGattDescriptorsResult.get_Descriptors.
    /// </summary>
    [ComImport]
    [Guid("19605ea8-73d6-5760-849b-fe5f8a2bd05c")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattDescriptorVectorView
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out wclWinRT.TrustLevel trust);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetAt([In, MarshalAs(UnmanagedType.U4)] UInt32 index, [MarshalAs(UnmanagedType.Interface)] out IGattDescriptor item);
        
        /// <summary>
        /// Gives the element count that bounds the indices passed to GetAt and GetMany.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);
        
        /// <summary>
        /// Found crosses as a single byte (U1) because the native boolean is one byte wide; the
        /// default four-byte bool marshalling would read the wrong size.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int IndexOf([In, MarshalAs(UnmanagedType.Interface)] IGattDescriptor item, [MarshalAs(UnmanagedType.U4)] out UInt32 index, [MarshalAs(UnmanagedType.U1)] out bool found);
        
        /// <summary>
        /// Bulk copy into a caller-supplied array. SizeParamIndex 1 ties the array length to
        /// capacity, and actual reports how many entries were written. For example, startIndex 0
        /// and capacity 8 on a view of 3 descriptors gives actual 3.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetMany(
             [In, MarshalAs(UnmanagedType.U4)] UInt32 startIndex,
             [In, MarshalAs(UnmanagedType.U4)] UInt32 capacity,
             [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] ref IGattDescriptor[] items,
             [MarshalAs(UnmanagedType.U4)] out UInt32 actual);
    }

    /// <summary>
    /// Pending descriptor lookup. The caller can register a completion handler or fetch results
    /// once the operation has finished.
    /// </summary>
    [ComImport]
    [Guid("ceaf40c7-be37-52a5-9a1b-63398513e597")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattDescriptorsAsyncOperation
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out wclWinRT.TrustLevel trust);
        
        /// <summary>
        /// Registers the callback that receives this operation and its final AsyncStatus.
        /// get_Completed in the next slot reads that callback back.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int put_Completed([In, MarshalAs(UnmanagedType.Interface)] IGattDescriptorsAsyncOperationCompletedHandler handler);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_Completed([MarshalAs(UnmanagedType.Interface)] out IGattDescriptorsAsyncOperationCompletedHandler handler);
        
        /// <summary>
        /// Yields the lookup result object. Status and descriptors are read from that object, not
        /// from the operation.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetResults([MarshalAs(UnmanagedType.Interface)] out IGattDescriptorsResult results);
    }

    /// <summary>
    /// Callback interface implemented on the managed side and handed to put_Completed.
    /// </summary>
    [ComImport]
    [Guid("df09ae77-f606-53e4-8ba6-799f5992c85e")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattDescriptorsAsyncOperationCompletedHandler
    {
        /// <summary>
        /// Receives the finished operation and its AsyncStatus, marshalled as U4. The handler can
        /// then call GetResults on asyncInfo.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int Invoke([In, MarshalAs(UnmanagedType.Interface)] IGattDescriptorsAsyncOperation asyncInfo, [In, MarshalAs(UnmanagedType.U4)] wclWinRT.AsyncStatus status);
    }

    [ComImport]
    [Guid("9BC091F3-95E7-4489-8D25-FF81955A57B9")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattDescriptorsResult
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out wclWinRT.TrustLevel trust);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_Status([MarshalAs(UnmanagedType.U4)] out GattCommunicationStatus value);
        
        /// <summary>
        /// The protocol error arrives as an untyped interface object, so its content must be
        /// unwrapped separately.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_ProtocolError([MarshalAs(UnmanagedType.Interface)] out object value);
        
        /// <summary>
        /// Descriptors found by the lookup, returned as the vector view declared above.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_Descriptors([MarshalAs(UnmanagedType.Interface)] out IGattDescriptorVectorView value);
    }

    [ComImport]
    [Guid("AC7B7C05-B33C-47CF-990F-6B8F5577DF71")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattDeviceService
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out wclWinRT.TrustLevel trust);
        
        /// <summary>
        /// Returns the characteristics that match the given UUID as a vector view.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetCharacteristics([In] Guid characteristicUuid, [MarshalAs(UnmanagedType.Interface)] out IGattCharacteristicVectorView value);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetIncludedServices([In] Guid serviceUuid, [MarshalAs(UnmanagedType.Interface)] out IGattDeviceServiceVectorView value);
        
        /// <summary>
        /// Like GetRuntimeClassName, the device ID is returned as a raw SysInt handle rather than a
        /// managed string.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_DeviceId([MarshalAs(UnmanagedType.SysInt)] out IntPtr value);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_Uuid(out Guid value);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_AttributeHandle([MarshalAs(UnmanagedType.U2)] out UInt16 value);
    }

    /// <summary>
    /// Second service interface, reached by casting a service object. It adds navigation to the
    /// owning device, parent services and unfiltered collections.
    /// </summary>
    [ComImport]
    [Guid("FC54520B-0B0D-4708-BAE0-9FFD9489BC59")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IGattDeviceService2
    {
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out wclWinRT.TrustLevel trust);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_Device([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEDevice value);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int get_ParentServices([MarshalAs(UnmanagedType.Interface)] out IGattDeviceServiceVectorView value);
        
        /// <summary>
        /// Unlike GetCharacteristics on IGattDeviceService, this takes no UUID and returns the
        /// whole set.
        /// </summary>
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetAllCharacteristics([MarshalAs(UnmanagedType.Interface)] out IGattCharacteristicVectorView characteristics);
        
        [PreserveSig]
        [return: MarshalAs(UnmanagedType.I4)]
        int GetAllIncludedServices([MarshalAs(UnmanagedType.Interface)] out IGattDeviceServiceVectorView includedServices);
    }
    #endregion
   }
}
