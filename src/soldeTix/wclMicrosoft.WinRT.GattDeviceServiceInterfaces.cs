/*
 * Declares COM views of the Windows Runtime GATT device service interface, version 3, and of the
 * objects its service queries return. A service object cast to IGattDeviceService3 offers access
 * requests, opening with a sharing mode, and characteristic and included-service queries.
 * Characteristic queries return the characteristics operation declared with the other async
 * interfaces, whose results hold a characteristic vector view. Included-service queries return
 * IGattDeviceServicesAsyncOperation; once its handler fires, GetResults yields
 * IGattDeviceServicesResult, whose get_Services gives a vector view that returns individual
 * services through GetAt. Every declaration keeps native vtable order and returns raw HRESULTs.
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
        #region  IGattDeviceService3 COM interface

        /// <summary>
        /// Third interface version of a device service, obtained by casting the service object; the
        /// IInspectable block must stay first for the vtable to line up.
        /// </summary>
        [ComImport]
        [Guid("B293A950-0C53-437C-A9B3-5C3210C6E569")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattDeviceService3
        {
            // IInspectable
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            /// <summary>
            /// Class name returned as an HSTRING handle that the caller must release.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            // IGattDeviceService3
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int get_DeviceAccessInformation([MarshalAs(UnmanagedType.Interface)] out IDeviceAccessInformation value);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int get_Session([MarshalAs(UnmanagedType.Interface)] out IGattSession value);

            /// <summary>
            /// Reports the sharing mode in effect, as a 32-bit enum.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int get_SharingMode([MarshalAs(UnmanagedType.U4)] out GattSharingMode value);

            /// <summary>
            /// Requests permission to use the device; the operation type comes from the wclWinRT
            /// namespace and is written fully qualified.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int RequestAccessAsync([MarshalAs(UnmanagedType.Interface)] out wclCommon.wclWinRT.IDeviceAccessStatusAsyncOperation value);

            /// <summary>
            /// Opens the service in the given sharing mode; the outcome arrives through the open
            /// operation's results.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int OpenAsync([In, MarshalAs(UnmanagedType.U4)] GattSharingMode sharingMode,
                [MarshalAs(UnmanagedType.Interface)] out IGattOpenAsyncOperation operation);

            /// <summary>
            /// Starts a characteristics query; the variants below add a cache mode, a UUID filter,
            /// or both.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetCharacteristicsAsync(
                [MarshalAs(UnmanagedType.Interface)] out IGattCharacteristicsAsyncOperation operation);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetCharacteristicsWithCacheModeAsync([In, MarshalAs(UnmanagedType.U4)] BluetoothCacheMode cacheMode,
                [MarshalAs(UnmanagedType.Interface)] out IGattCharacteristicsAsyncOperation operation);

            /// <summary>
            /// Returns only characteristics whose UUID equals characteristicUuid; the Guid is
            /// passed by value.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetCharacteristicsForUuidAsync([In] Guid characteristicUuid,
                [MarshalAs(UnmanagedType.Interface)] out IGattCharacteristicsAsyncOperation operation);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetCharacteristicsForUuidWithCacheModeAsync([In] Guid characteristicUuid,
                [In, MarshalAs(UnmanagedType.U4)] BluetoothCacheMode cacheMode,
                [MarshalAs(UnmanagedType.Interface)] out IGattCharacteristicsAsyncOperation operation);

            /// <summary>
            /// Included services can be queried the same four ways, with results coming back
            /// through IGattDeviceServicesAsyncOperation.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetIncludedServicesAsync(
                [MarshalAs(UnmanagedType.Interface)] out IGattDeviceServicesAsyncOperation operation);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetIncludedServicesWithCacheModeAsync([In, MarshalAs(UnmanagedType.U4)] BluetoothCacheMode cacheMode,
                [MarshalAs(UnmanagedType.Interface)] out IGattDeviceServicesAsyncOperation operation);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetIncludedServicesForUuidAsync([In] Guid serviceUuid,
                [MarshalAs(UnmanagedType.Interface)] out IGattDeviceServicesAsyncOperation operation);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetIncludedServicesForUuidWithCacheModeAsync([In] Guid serviceUuid,
                [In, MarshalAs(UnmanagedType.U4)] BluetoothCacheMode cacheMode,
                [MarshalAs(UnmanagedType.Interface)] out IGattDeviceServicesAsyncOperation operation);
        }

        #endregion
        #region  IGattDeviceServiceVectorView COM interface

        /// <summary>
        /// Read-only vector of device services using the standard IVectorView slot order: GetAt,
        /// get_Size, IndexOf, GetMany.
        /// </summary>
        [ComImport]
        [Guid("7c8e7fdd-a1a1-528a-81d1-296769227a08")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattDeviceServiceVectorView
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            /// <summary>
            /// An index that is not below get_Size yields a failing HRESULT instead of an
            /// exception.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetAt([In, MarshalAs(UnmanagedType.U4)] uint index,
                [MarshalAs(UnmanagedType.Interface)] out IGattDeviceService item);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int get_Size([MarshalAs(UnmanagedType.U4)] out uint size);

            /// <summary>
            /// found is marshalled as a single byte; ignore index when found is false.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int IndexOf([In, MarshalAs(UnmanagedType.Interface)] IGattDeviceService item,
                [MarshalAs(UnmanagedType.U4)] out uint index, [MarshalAs(UnmanagedType.U1)] out bool found);

            /// <summary>
            /// Copies at most capacity services starting at startIndex; for a size of 3, startIndex
            /// 1 and capacity 10, actual becomes 2. SizeParamIndex = 1 makes the marshaller use
            /// capacity as the array length, so the array passed in must be at least that long.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetMany([In, MarshalAs(UnmanagedType.U4)] uint startIndex, [In, MarshalAs(UnmanagedType.U4)] uint capacity,
                [In, Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)]
                ref IGattDeviceService[] items, [MarshalAs(UnmanagedType.U4)] out uint actual);
        }

        #endregion
        #region  IGattDeviceServicesAsyncOperation COM interface

        /// <summary>
        /// Pending included-services query; set the handler with put_Completed and call GetResults
        /// only after the handler reports completion.
        /// </summary>
        [ComImport]
        [Guid("e7c667f6-e874-500f-86ff-760ca6f07a58")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattDeviceServicesAsyncOperation
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            /// <summary>
            /// The runtime accepts a single handler per operation, and a handler set after
            /// completion is invoked immediately.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int put_Completed([In, MarshalAs(UnmanagedType.Interface)] IGattDeviceServicesAsyncOperationCompletedHandler handler);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int get_Completed(
                [MarshalAs(UnmanagedType.Interface)] out IGattDeviceServicesAsyncOperationCompletedHandler handler);

            /// <summary>
            /// Returns the result object holding the status, protocol error and service vector
            /// view.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetResults([MarshalAs(UnmanagedType.Interface)] out IGattDeviceServicesResult results);
        }

        #endregion
        #region  IGattDeviceServicesAsyncOperationCompletedHandler COM interface

        /// <summary>
        /// Completion callback for the services query; Invoke receives the operation itself so the
        /// handler can call GetResults on it.
        /// </summary>
        [ComImport]
        [Guid("74ab0892-a631-5d6c-b1b4-bd2e1a741a9b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattDeviceServicesAsyncOperationCompletedHandler
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int Invoke([In, MarshalAs(UnmanagedType.Interface)] IGattDeviceServicesAsyncOperation asyncInfo,
                [In, MarshalAs(UnmanagedType.U4)] AsyncStatus status);
        }
        #endregion
        #region  IGattDeviceServicesResult

        /// <summary>
        /// Outcome of a services query, read after the operation completes.
        /// </summary>
        [ComImport]
        [Guid("171DD3EE-016D-419D-838A-576CF475A3D8")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattDeviceServicesResult
        {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount,
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);

            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);

            /// <summary>
            /// Status comes back as a 32-bit enum value.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int get_Status([MarshalAs(UnmanagedType.U4)] out GattCommunicationStatus value);

            /// <summary>
            /// The protocol error arrives as an untyped interface pointer and may be null.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int get_ProtocolError([MarshalAs(UnmanagedType.Interface)] out object value);

            /// <summary>
            /// Vector view of the services found; read get_Status to learn whether the query
            /// succeeded.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.I4)]
            int get_Services([MarshalAs(UnmanagedType.Interface)] out IGattDeviceServiceVectorView value);
        }

        #endregion
    }
}
