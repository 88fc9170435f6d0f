/*
 * Declares COM views of the Windows Runtime Bluetooth LE advertisement types: a mutable vector of
 * data sections and its read-only view, a watcher filter, a boxed flags value, and the publisher
 * with its extended settings and factory. A publisher is created by passing an advertisement to
 * the factory's Create, then started and stopped, with state changes delivered through a
 * registered handler whose token later removes it. Extra options such as transmit power, anonymous
 * and extended advertising live on a second interface of the same publisher object. All methods
 * return HRESULTs unchanged because of PreserveSig, and each interface lists the three
 * IInspectable methods first so later members line up with the native vtable.
 */
namespace soldeTix
{
    using System;
    using System.Collections.Concurrent;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    using wclCommon;
    using static wclCommon.wclWinRT;
    
    internal static partial class wclMicrosoft 
    {
        /// <summary>
        /// Mutable vector of advertisement data sections; members follow the Windows Runtime vector
        /// order, GetAt through ReplaceAll, and that order must stay as it is because calls are
        /// dispatched by slot position, not by name.
        /// </summary>
        [ComImport]
        [Guid("b6f71ad2-e2cf-5d54-b6f1-90964ee5d4da")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IBluetoothLEAdvertisementDataSectionVector 
        {
            /// <summary>
            /// As in every interface here, the count comes back first and sizes the returned GUID
            /// array.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            /// <summary>
            /// Indexes are zero-based and unsigned; an index at or past get_Size comes back as a
            /// failing HRESULT and leaves item unusable.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetAt([In] [MarshalAs(UnmanagedType.U4)] UInt32 index, [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisementDataSection item);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);

            /// <summary>
            /// Returns a read-only view interface over the same sections.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetView([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisementDataSectionVectorView view);

            /// <summary>
            /// When found is false the returned index carries no position, so found is checked
            /// before index is used; for example, looking up a section that is not among three
            /// stored ones gives found false.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 IndexOf([In] [MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementDataSection item, [MarshalAs(UnmanagedType.U4)] out UInt32 index, [MarshalAs(UnmanagedType.U1)] out Boolean found);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 SetAt([In] [MarshalAs(UnmanagedType.U4)] UInt32 index, [In] [MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementDataSection item);

            /// <summary>
            /// An index equal to get_Size inserts at the end, the same as Append; a larger index
            /// fails.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 InsertAt([In] [MarshalAs(UnmanagedType.U4)] UInt32 index, [In] [MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementDataSection item);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 RemoveAt([In] [MarshalAs(UnmanagedType.U4)] UInt32 index);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 Append([In] [MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementDataSection item);

            /// <summary>
            /// Removes the last element; on an empty vector it returns a failing HRESULT.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 RemoveAtEnd();

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 Clear();

            /// <summary>
            /// The caller allocates items with at least capacity slots before the call; the runtime
            /// fills from startIndex and reports the filled count in actual. For example, with 5
            /// sections, startIndex 3 and capacity 4 give actual 2, so only the first 2 entries of
            /// the array hold sections.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetMany([In] [MarshalAs(UnmanagedType.U4)] UInt32 startIndex, [In] [MarshalAs(UnmanagedType.U4)] UInt32 capacity, [In] [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] ref IBluetoothLEAdvertisementDataSection[] items, [MarshalAs(UnmanagedType.U4)] out UInt32 actual);

            /// <summary>
            /// Replaces the whole content with value; count is parameter 0 and tells the marshaller
            /// how many elements to pass, so giving value.Length keeps the two in step.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 ReplaceAll([In] [MarshalAs(UnmanagedType.U4)] UInt32 count, [In] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 0)] IBluetoothLEAdvertisementDataSection[] value);
        }
        
        /// <summary>
        /// Read-only counterpart of the vector, keeping only the lookup members GetAt, get_Size,
        /// IndexOf and GetMany in that slot order, with the same index and found rules as the
        /// mutable vector.
        /// </summary>
        [ComImport]
        [Guid("c4f2b8ea-11a8-5109-9013-4047e12c72e8")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IBluetoothLEAdvertisementDataSectionVectorView 
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetAt([In] [MarshalAs(UnmanagedType.U4)] UInt32 index, [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisementDataSection item);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 IndexOf([In] [MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementDataSection item, [MarshalAs(UnmanagedType.U4)] out UInt32 index, [MarshalAs(UnmanagedType.U1)] out Boolean found);
        
            /// <summary>
            /// Same caller-allocated buffer rule as the vector's GetMany: only the first actual
            /// entries are filled.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetMany([In] [MarshalAs(UnmanagedType.U4)] UInt32 startIndex, [In] [MarshalAs(UnmanagedType.U4)] UInt32 capacity, [In] [Out] [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)]ref IBluetoothLEAdvertisementDataSection[] items, [MarshalAs(UnmanagedType.U4)] out UInt32 actual);
        }
        
        /// <summary>
        /// Filter for received advertisements: the advertisement pattern is replaced through
        /// put_Advertisement, while byte patterns have no setter and are edited in place on the
        /// vector returned by get_BytePatterns.
        /// </summary>
        [ComImport]
        [Guid("131EB0D3-D04E-47B1-837E-49405BF6F80F")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IBluetoothLEAdvertisementFilter 
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
            
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_Advertisement([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisement value);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 put_Advertisement([In] [MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisement value);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_BytePatterns([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisementBytePatternVector value);
        }

        /// <summary>
        /// Windows Runtime reference wrapper around an advertisement flags value; get_Value unwraps
        /// it as a 32-bit flag set, so the wrapper interface itself is checked for null before that
        /// call.
        /// </summary>
        [ComImport]
        [Guid("91c0ba96-9e69-5b82-bf1d-83ab2a509c53")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IBluetoothLEAdvertisementFlagsReference 
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
            
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_Value([MarshalAs(UnmanagedType.U4)] out BluetoothLEAdvertisementFlags value);
        }
        
        /// <summary>
        /// The publisher sends the advertisement it was created with, read back through
        /// get_Advertisement. Start and Stop request a change, get_Status reads the current state,
        /// and the StatusChanged handler reports transitions as they happen.
        /// </summary>
        [ComImport]
        [Guid("CDE820F9-D9FA-43D6-A264-DDD8B7DA8B78")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IBluetoothLEAdvertisementPublisher 
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
            
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_Status([MarshalAs(UnmanagedType.U4)] out BluetoothLEAdvertisementPublisherStatus value);
            
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_Advertisement([MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisement value);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 Start();

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 Stop();

            /// <summary>
            /// The returned token is the only handle for unregistering and must be kept for
            /// remove_StatusChanged.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 add_StatusChanged([In] [MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisementPublisherStatusChangedEventHandler handler, [Out] out EventRegistrationToken token);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 remove_StatusChanged([In] EventRegistrationToken token);
        }
        
        /// <summary>
        /// Extra publisher settings reached by casting the same publisher object; each is a get/put
        /// pair read and written separately from Start.
        /// </summary>
        [ComImport]
        [Guid("fbdb545e-56f1-510f-a434-217fbd9e7bd2")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IBluetoothLEAdvertisementPublisher2 
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
            
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
            
            /// <summary>
            /// Transmit power is wrapped in a short reference interface, so the getter can return a
            /// null interface rather than a number when no preference is set.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_PreferredTransmitPowerLevelInDBm([MarshalAs(UnmanagedType.Interface)] out IShortReference value);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 put_PreferredTransmitPowerLevelInDBm([In] [MarshalAs(UnmanagedType.Interface)] IShortReference value);
 
            /// <summary>
            /// Booleans on this interface are single-byte Windows Runtime values, hence U1 on every
            /// getter and setter.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_UseExtendedAdvertisement([MarshalAs(UnmanagedType.U1)] out Boolean value);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 put_UseExtendedAdvertisement([In] [MarshalAs(UnmanagedType.U1)] Boolean value);
            
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_IsAnonymous([MarshalAs(UnmanagedType.U1)] out Boolean value);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 put_IsAnonymous([In] [MarshalAs(UnmanagedType.U1)] Boolean value);
            
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_IncludeTransmitPowerLevel([MarshalAs(UnmanagedType.U1)] out Boolean value);
            
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 put_IncludeTransmitPowerLevel([In] [MarshalAs(UnmanagedType.U1)] Boolean value);
        }

        /// <summary>
        /// Factory for publishers: Create takes the advertisement to publish and returns a new
        /// publisher bound to it.
        /// </summary>
        [ComImport]
        [Guid("5C5F065E-B863-4981-A1AF-1C544D8B0C0D")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IBluetoothLEAdvertisementPublisherFactory 
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
            
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            /// <summary>
            /// The advertisement travels as an interface pointer; when the HRESULT is a failure the
            /// out publisher is not to be used.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 Create([In] [MarshalAs(UnmanagedType.Interface)] IBluetoothLEAdvertisement advertisement, [MarshalAs(UnmanagedType.Interface)] out IBluetoothLEAdvertisementPublisher value);
        }
    }
}
