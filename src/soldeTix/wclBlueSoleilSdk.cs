/*
 * Declares the interop surface the BlueSoleil backend uses to talk to the native stack. Typed
 * enums and constant classes give SDK values readable names. Sequential structs mirror the native
 * memory layouts the SDK reads and fills. Cdecl delegate types describe both the callbacks the SDK
 * invokes and the SDK entry points, which are called through delegate instances. None of this
 * holds state or runs on its own; each delegate type must match its native signature exactly, or
 * calls through it corrupt the stack or misread arguments.
 */
namespace soldeTix
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    ///   The kind of the discovering started on the BlueSoleil radio
    ///   (classic or Bluetooth LE).
    /// </summary>
    internal enum soldeTixDiscoverKind
    {
        /// <summary>
        /// No explicit values are given, so dkClassic is 0 and dkBle is 1; a default-initialized
        /// variable of this type is therefore dkClassic.
        /// </summary>
        dkClassic,
        dkBle
    }

    internal static partial class wclBlueSoleil
    {
        // BlueSoleil SDK declarations: the structures the SDK functions take and
        // fill, the callbacks the backend gives to the SDK and the delegates of
        // the functions resolved from the stack's libraries (bssdk.dll and
        // btfunc.dll) in HalGetFunctions.

        private const int WCL_BT_BLUESOLEIL_BD_ADDR_SIZE = BTSDK_BDADDR_LEN;

        /// <summary>
        /// Local alias of the shared success code, so checks in this partial class can use the
        /// short name; being const, the value is bound at compile time.
        /// </summary>
        private const int WCL_E_SUCCESS = wclCommon.wclErrors.WCL_E_SUCCESS;
        /// <summary>
        /// Declared uint, so the compiler accepts the shared value here only if it is a constant
        /// that fits the unsigned 32-bit range.
        /// </summary>
        private const uint WCL_INFINITE = wclCommon.wclCommonClasses.WCL_INFINITE;

        #region SDK enumerations

        /// <summary>
        /// The single member takes the class's BTSDK_OK value, so an int result from any delegate
        /// below can be cast to this enum and compared with BTSDK_RES_CODE.BTSDK_OK.
        /// </summary>
        private enum BTSDK_RES_CODE : int
        {
            BTSDK_OK = wclBlueSoleil.BTSDK_OK
        }

        // Values returned by Btsdk_GetRemoteDeviceType. A dual mode device is
        // always reported, an LE only (GATT) device by the LE discovering and a
        // BR/EDR only device by the classic one.
        private enum BtSdkRemDevTypeEnum : int
        {
            /// <summary>
            /// When matching a result of PBtsdk_GetRemoteDeviceType, go by the values, not the
            /// member names: _GATT holds the LE-only value, _EDR the BR/EDR-only value and _LE the
            /// combined BR/EDR plus LE value.
            /// </summary>
            BTSDK_REMOTE_DEVICE_TYPE_GATT = BTSDK_DEV_TYPE_LE_ONLY,
            BTSDK_REMOTE_DEVICE_TYPE_EDR = BTSDK_DEV_TYPE_BREDR_ONLY,
            BTSDK_REMOTE_DEVICE_TYPE_LE = BTSDK_DEV_TYPE_BREDR_LE
        }

        // Callback types of BtSdkCallbackStru.type_.
        private enum BtSdkCallBackTypeEnum : int
        {
            /// <summary>
            /// Same values as the two inquiry constants of BT_SDK_CALLBACK_TYPE, but typed as int
            /// for code that handles the callback type as an enum.
            /// </summary>
            BTSDK_INQUIRY_RESULT_CB = BTSDK_INQUIRY_RESULT_IND,
            BTSDK_INQUIRY_COMPLETE_CB = BTSDK_INQUIRY_COMPLETE_IND
        }

        // Callback types of BtSdkCallbackStru.type_ (UInt16 values).
        private static class BT_SDK_CALLBACK_TYPE
        {
            /// <summary>
            /// Each member is a const UInt16, so every source constant must fit 0 to 65535 or the
            /// assignment fails to compile; the members compare with a UInt16 field without a cast.
            /// </summary>
            public const UInt16 BT_SDK_CALLBACK_TYPE_PIN_REQUEST = BTSDK_PIN_CODE_IND;
            public const UInt16 BT_SDK_CALLBACK_TYPE_INQUIRY_RESULT = BTSDK_INQUIRY_RESULT_IND;
            public const UInt16 BT_SDK_CALLBACK_TYPE_INQUIRY_COMPLETE = BTSDK_INQUIRY_COMPLETE_IND;
            public const UInt16 BT_SDK_CALLBACK_TYPE_CONNECTION_EVENT = BTSDK_CONNECTION_EVENT_IND;
            public const UInt16 BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_IO_CAPABILITY_REQ = BTSDK_IOCAP_REQ_IND;
            public const UInt16 BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_USER_CONF_REQUEST = BTSDK_USR_CFM_REQ_IND;
            public const UInt16 BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_PASSKEY_REQUEST = BTSDK_PASSKEY_REQ_IND;
            public const UInt16 BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_OOB_DATA_REQUEST = BTSDK_REM_OOBDATA_REQ_IND;
            public const UInt16 BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_PASSKEY_NOTIFICATION = BTSDK_PASSKEY_NOTIF_IND;
            /// <summary>
            /// Completion of authentication is reported through the simple pairing complete
            /// indication value, not a separate authentication code.
            /// </summary>
            public const UInt16 BT_SDK_CALLBACK_TYPE_AUTHENTICATE_COMPLETE = BTSDK_SIMPLE_PAIR_COMPLETE_IND;
            public const UInt16 BT_SDK_CALLBACK_TYPE_DISCONNECTION_COMPLETE_EVENT = BTSDK_DISCONNECTION_COMPLETE_IND;
        }

        // The priority argument of Btsdk_RegisterCallbackEx: a callback is set
        // with the high client priority; when that fails it is set with the
        // medium one.
        private enum BLUESOLEIL_CALLBACK : uint
        {
            /// <summary>
            /// The enum is uint to match the UInt32 priority parameter of
            /// PBtsdk_RegisterCallbackEx; BTSDK_SET_CALLBACK carries the high priority value and
            /// BTSDK_CLEAR_CALLBACK the medium one, so cast the member to UInt32 at the call.
            /// </summary>
            BTSDK_SET_CALLBACK = BTSDK_CLIENTCBK_PRIORITY_HIGH,
            BTSDK_CLEAR_CALLBACK = BTSDK_CLIENTCBK_PRIORITY_MEDIUM
        }

        // Connection events passed to the connection event callback: a remote
        // device connected to a local server, a connection was closed by the
        // remote side.
        private enum BtTcmEvtCode : ushort
        {
            /// <summary>
            /// The members take the application event values: the CONNECT_CNF member carries
            /// BTSDK_APP_EV_CONN_IND and the DISCONNECT_IND member carries BTSDK_APP_EV_DISC_IND;
            /// both must fit a ushort.
            /// </summary>
            BTTCM_EVTID_L2CAP_CONNECT_CNF = BTSDK_APP_EV_CONN_IND,
            BTTCM_EVTID_L2CAP_DISCONNECT_IND = BTSDK_APP_EV_DISC_IND
        }

        #endregion SDK enumerations

        #region SDK structures

        // 128 bits UUID.
        [StructLayout(LayoutKind.Sequential)]
        private struct BtSdkUUIDStru
        {
            /// <summary>
            /// Layout is 4 + 2 + 2 + 8 = 16 bytes with no padding, the same field order and sizes
            /// as the parts taken by Guid's (uint, ushort, ushort, eight bytes) constructor.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 Data1;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 Data2;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 Data3;
            /// <summary>
            /// The eight bytes sit inline in the native struct, not behind a pointer; a default
            /// instance leaves this managed array null, so give it eight elements before the struct
            /// is passed in.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Data4;
        }       // END OF BtSdkUUIDStru

        // GATT UUID: 16 bits or 128 bits.
        [StructLayout(LayoutKind.Sequential)]
        private struct BtsdkGATTUUIDStru
        {
            /// <summary>
            /// An Int32 flag rather than bool keeps the native field 4 bytes. Layout: IsShortUuid
            /// at 0..3, ShortUuid at 4..5, 2 bytes of padding, LongUuid at 8..23, 24 bytes in all;
            /// both UUID forms are always present in memory.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsShortUuid;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 ShortUuid;
            public BtSdkUUIDStru LongUuid;
        }       // END OF BtsdkGATTUUIDStru

        // GATT service.
        [StructLayout(LayoutKind.Sequential)]
        private struct BtsdkGATTServiceStru
        {
            /// <summary>
            /// The 24-byte UUID comes first, AttributeHandle sits at offset 24, and the 4-byte
            /// alignment of the UUID pads the struct to 28 bytes.
            /// </summary>
            public BtsdkGATTUUIDStru ServiceUuid;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 AttributeHandle;
        }       // END OF BtsdkGATTServiceStru

        // GATT characteristic.
        [StructLayout(LayoutKind.Sequential)]
        private struct BtsdkGATTCharacteristicStru
        {
            /// <summary>
            /// Layout trace: ServiceHandle at 0, 2 bytes of padding, the UUID at 4..27,
            /// AttributeHandle at 28, CharacteristicValueHandle at 30, then the eight Int32
            /// property members at 32..63, 64 bytes in all.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 ServiceHandle;
            public BtsdkGATTUUIDStru CharacteristicUuid;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 AttributeHandle;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 CharacteristicValueHandle;
            /// <summary>
            /// Each property is a 4-byte integer rather than a bool, so the native side sees eight
            /// consecutive 32-bit fields; a change of any of them to bool or byte would shift every
            /// later offset.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsBroadcastable;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsReadable;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsWritable;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsWritableWithoutResponse;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsSignedWritable;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsNotifiable;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 IsIndicatable;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 HasExtendedProperties;
        }       // END OF BtsdkGATTCharacteristicStru

        // GATT descriptor.
        [StructLayout(LayoutKind.Sequential)]
        private struct BtsdkGATTDescriptorStru
        {
            /// <summary>
            /// Layout: ServiceHandle at 0, CharacteristicHandle at 2, DescriptorType at 4, the UUID
            /// at 8..31, AttributeHandle at 32, padded to 36 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 ServiceHandle;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 CharacteristicHandle;
            /// <summary>
            /// The enum field is marshaled as a signed 4-byte integer whatever its underlying type,
            /// which keeps the UUID at offset 8.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public BTSDK_GATT_DESCRIPTOR_TYPE DescriptorType;
            public BtsdkGATTUUIDStru DescriptorUuid;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 AttributeHandle;
        }       // END OF BtsdkGATTDescriptorStru

        // Permissions of a local GATT descriptor.
        [StructLayout(LayoutKind.Sequential)]
        private struct BtsdkGATTDescriptorPermissionStru
        {
            /// <summary>
            /// Two unsigned 4-byte fields, 8 bytes in all, with each permission enum written as its
            /// 32-bit value.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public BTSDK_GATT_READ_PERMISSION ReadPermission;
            [MarshalAs(UnmanagedType.U4)]
            public BTSDK_GATT_WRITE_PERMISSION WritePermission;
        }       // END OF BtsdkGATTDescriptorPermissionStru

        // Shortcut properties. The mask selects the members to get
        // (BTSDK_SCPM_XXX); by_dev_hdl or by_svc_hdl tells which handle
        // identifies the shortcut.
        [StructLayout(LayoutKind.Sequential)]
        private struct BtSdkShortCutPropertyStru
        {
            /// <summary>
            /// mask is 2 bytes at offset 0, so 2 bytes of padding precede shc_hdl at offset 4.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 mask;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 shc_hdl;
            /// <summary>
            /// The three name members are inline byte buffers of their SizeConst lengths; the text
            /// is raw bytes, so callers decode and terminate it themselves.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = BTSDK_SHORTCUT_NAME_LEN)]
            public byte[] shc_name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = BTSDK_DEVNAME_LEN)]
            public byte[] dev_name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = BTSDK_SERVICENAME_MAXLENGTH)]
            public byte[] svc_name;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dev_class;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 svc_class;
            /// <summary>
            /// by_dev_hdl and by_svc_hdl are single bytes placed back to back, followed by padding
            /// before the 4-byte dev_hdl.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte by_dev_hdl;
            [MarshalAs(UnmanagedType.U1)]
            public byte by_svc_hdl;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dev_hdl;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 svc_hdl;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 sec_level;
            [MarshalAs(UnmanagedType.U1)]
            public byte is_default;
            /// <summary>
            /// shc_attrib_len and pshc_attrib describe a block the struct only points to;
            /// pshc_attrib is pointer-sized, so its width (4 or 8 bytes) and the struct's total
            /// size follow the process bitness.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 shc_attrib_len;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr pshc_attrib;
        }       // END OF BtSdkShortCutPropertyStru

        // PnP information of a remote HID device passed to Btsdk_ConnectEx.
        [StructLayout(LayoutKind.Sequential)]
        private struct BtSdk_SDAP_PNPINFO
        {
            /// <summary>
            /// Layout: size at 0, mask at 2, svc_hdl at 4, then the five UInt16 identifiers at
            /// 8..17, padded to 20 bytes by the 4-byte svc_hdl.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 size;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 mask;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 svc_hdl;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 spec_id;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 vendor_id;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 product_id;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 version_value;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 vendor_id_src;
        }       // END OF BtSdk_SDAP_PNPINFO

        // SPP server service information (btfunc.dll).
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct SPPEX_SERVICE_INFO
        {
            /// <summary>
            /// Layout starts with dwSize at 0, dwSDAPRecordHanlde at 4 and the 16-byte Guid at
            /// 8..23, with the name buffer after it.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwSize;
            /// <summary>
            /// Because PBT_StartSPPExService takes this struct as [In, Out] ref, values the native
            /// side writes here and in the later members are copied back to the caller.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwSDAPRecordHanlde;
            public Guid serviceClassUuid128;
            /// <summary>
            /// With CharSet.Ansi and ByValTStr, the name is a fixed ANSI buffer of
            /// MAX_SERVICE_NAME_LENGTH bytes inside the struct; a longer string is cut so the
            /// terminating zero still fits.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_SERVICE_NAME_LENGTH)]
            public String szServiceName;
            /// <summary>
            /// Channel and COM index are one byte each, so both range over 0 to 255.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte ucServiceChannel;
            [MarshalAs(UnmanagedType.U1)]
            public byte ucComIndex;
        }       // END OF SPPEX_SERVICE_INFO

        // Virtual COM port created by HalCreateComPort.
        private struct wclBlueSoleilVirtualCom
        {
            /// <summary>
            /// Pairs the one-byte port number (0 to 255) with the 32-bit connection handle the port
            /// belongs to.
            /// </summary>
            public byte Number;
            public UInt32 ConHdl;
        }       // END OF wclBlueSoleilVirtualCom

        // Parameters of an accepted RFCOMM connection the server passes to
        // its new server client connection.
        private class wclBlueSoleilServerClientConnectionParams
        {
            /// <summary>
            /// A class rather than a struct, so handing one instance to the new connection shares
            /// these fields with it instead of copying them.
            /// </summary>
            public UInt32 ConHdl;
            /// <summary>
            /// DiscEvent and ComPort are pointer-sized native handles, while ConHdl is the same
            /// 32-bit handle type the connection delegates use.
            /// </summary>
            public IntPtr DiscEvent;
            public IntPtr ComPort;
        }       // END OF wclBlueSoleilServerClientConnectionParams

        #endregion SDK structures

        #region Callbacks

        /// <summary>
        /// Any delegate instance handed to the SDK as a function pointer must stay referenced from
        /// managed code for as long as the SDK may call it; otherwise the garbage collector can
        /// reclaim it and a later native call lands on freed code. All four arguments are plain
        /// 32-bit or pointer-sized values, so nothing is dereferenced by the marshaler.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void Func_ReceiveBluetoothStatusInfo(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 usMsgType,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 pulData,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 param,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr arg);

        /// <summary>
        /// The value arrives as a raw pointer plus a byte count, so the handler copies
        /// CharacteristicValueDataSize bytes out itself; Context carries the IntPtr passed as
        /// CallbackContext to PBtsdk_GATTRegisterEvent.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void FNBLUETOOTH_GATT_NOTIFICATION_CALLBACK(
            [In, MarshalAs(UnmanagedType.U2)] UInt16 ChangedAttributeHandle,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 CharacteristicValueDataSize,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr CharacteristicValue,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr Context);

        /// <summary>
        /// EventType is marshaled as an unsigned 32-bit value, and EventParameter is an untyped
        /// pointer whose contents the handler must interpret according to that event type.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void FNBLUETOOTH_GATT_SERVER_CALLBACK(
            [In, MarshalAs(UnmanagedType.U4)] BTSDK_GATT_EVENT_TYPE EventType,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr EventParameter,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr Context);

        #endregion Callbacks

        #region SDK functions

        // SDK management

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_Init();

        /// <summary>
        /// Returns an int status that is compared with BTSDK_OK.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_Done();

        /// <summary>
        /// One-byte boolean results: the marshaler reads a single byte, so any nonzero value counts
        /// as true when it is tested.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate byte PBtsdk_IsSDKInitialized();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate byte PBtsdk_IsBluetoothReady();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate byte PBtsdk_IsBluetoothHardwareExisted();

        /// <summary>
        /// The delegate is marshaled as a function pointer, so the same keep-alive rule as for the
        /// callback types applies after this call returns.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_RegisterGetStatusInfoCB4ThirdParty(
            [In, MarshalAs(UnmanagedType.FunctionPtr)] Func_ReceiveBluetoothStatusInfo statusCBK);

        /// <summary>
        /// The message type is passed as UInt16 here, while the status callback receives it as
        /// UInt32.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_SetStatusInfoFlag(
            [In, MarshalAs(UnmanagedType.U2)] UInt16 usMsgType);

        /// <summary>
        /// A ref struct marked [In] passes the structure's address, but changes made by native code
        /// are not copied back.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_RegisterCallback4ThirdParty(
            [In] ref BtSdkCallbackStru call_back);

        /// <summary>
        /// priority takes a BLUESOLEIL_CALLBACK member cast to UInt32.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_RegisterCallbackEx(
            [In] ref BtSdkCallbackStru call_back,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 priority);

        /// <summary>
        /// The result is pointer-sized, so it holds a full address in both 32- and 64-bit
        /// processes; size is 32-bit, so one request cannot exceed 4294967295 bytes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.SysInt)]
        private delegate IntPtr PBtsdk_MallocMemory(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 size);

        /// <summary>
        /// Takes the block as a raw pointer; after this call the IntPtr still holds the old address
        /// and must not be used again.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void PBtsdk_FreeMemory(
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr memblock);

        // Local device management

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetLocalDeviceAddress(
            [In, Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 6)] byte[] bd_addr);

        /// <summary>
        /// A ref parameter must be assigned by the caller before the call, even when only the
        /// result matters.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetDiscoveryMode(
            [In, Out] ref UInt16 mode);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_SetDiscoveryMode(
            [In, MarshalAs(UnmanagedType.U2)] UInt16 mode);

        /// <summary>
        /// The LMP information struct is passed by reference in both directions so the SDK can fill
        /// it in.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetLocalLMPInfo(
            [In, Out] ref BtSdkLocalLMPInfoStru lmp_info);

        /// <summary>
        /// Because len is [In, Out] ref, the value set before the call reaches the SDK and the
        /// SDK's value comes back; keep the input no larger than the name array's length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetLocalName(
            [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] name,
            [In, Out] ref UInt16 len);

        /// <summary>
        /// The length is a separate UInt16, so at most 65535 bytes can be described, and it should
        /// not exceed the array's length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_SetLocalName(
            [In, MarshalAs(UnmanagedType.LPArray)] byte[] name,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 len);

        /// <summary>
        /// The I/O capability is passed as a single byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_SetIOCapability(
            [In, MarshalAs(UnmanagedType.U1)] byte io_cap);

        /// <summary>
        /// An out parameter needs no initialization, unlike the ref class parameter of
        /// PBtsdk_GetRemoteDeviceClass.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetLocalDeviceClass(
            [Out] out UInt32 pdevice_class);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_SetLocalDeviceClass(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 device_class);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_StartBluetooth();

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_StopBluetooth();

        /// <summary>
        /// Command parameters and the event reply travel as raw pointers with explicit lengths, so
        /// the caller allocates both buffers and keeps them valid for the duration of the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_ExecuteHCICommandEx(
            [In, MarshalAs(UnmanagedType.U1)] byte cmd_idx,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 cmd_len,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr cmd_param,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 ev_len,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr ev_param);

        /// <summary>
        /// Scan and advertising enable share one shape: a mode byte and a speed byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_LESetScanEnable(
            [In, MarshalAs(UnmanagedType.U1)] byte le_discovery_mode,
            [In, MarshalAs(UnmanagedType.U1)] byte speed);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_LESetAdvertisingEnable(
            [In, MarshalAs(UnmanagedType.U1)] byte le_discovery_mode,
            [In, MarshalAs(UnmanagedType.U1)] byte speed);

        // Remote device management

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_StartEnumRemoteDevice(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 flag,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_class);

        /// <summary>
        /// The property record is passed as a raw pointer rather than a ref struct, so the caller
        /// prepares unmanaged memory for it and reads the result out afterwards.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_EnumRemoteDevice(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 enum_handle,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr rmt_dev_prop);

        /// <summary>
        /// Closes the enumeration identified by the handle the start call returned.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_EndEnumRemoteDevice(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 enum_handle);

        /// <summary>
        /// max_num and max_seconds are 16-bit, so each is capped at 65535; device_class is a 32-bit
        /// class filter.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_StartDeviceDiscovery(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 device_class,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 max_num,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 max_seconds);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_StopDeviceDiscovery();

        /// <summary>
        /// Takes a 6-byte address and returns a 32-bit device handle, the type every dev_hdl
        /// parameter below expects.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_AddRemoteDevice(
            [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 6)] byte[] bd_addr);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_GetRemoteDeviceHandle(
            [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 6)] byte[] bd_addr);

        /// <summary>
        /// The array is [In, Out], so the SDK writes the six address bytes into the caller's array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetRemoteDeviceAddress(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 6)] byte[] bd_addr);

        /// <summary>
        /// A ref class parameter must be initialized by the caller, unlike the out parameter of
        /// PBtsdk_GetLocalDeviceClass.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetRemoteDeviceClass(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, Out] ref UInt32 pdevice_class);

        /// <summary>
        /// The int result is compared with the BtSdkRemDevTypeEnum values.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetRemoteDeviceType(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl);

        /// <summary>
        /// The name buffer and its length follow the same in/out pattern as PBtsdk_GetLocalName,
        /// here for a remote device handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetRemoteDeviceName(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] name,
            [In, Out] ref UInt16 plen);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_UpdateRemoteDeviceName(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] byte[] name,
            [In, Out] ref UInt16 plen);

        /// <summary>
        /// RSSI is a signed byte, so readings range from -128 to 127; as a ref parameter it needs
        /// an initial value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetRemoteRSSI(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 device_handle,
            [In, Out] ref SByte prssi);

        /// <summary>
        /// Marshaled as a signed one-byte result rather than as a status code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        private delegate sbyte PBtsdk_GetRemoteDeviceAddressType(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl);

        /// <summary>
        /// The paired flag comes back through the byte parameter, while the int result is only the
        /// call status; both need checking.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_IsDevicePaired(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, Out] ref byte pis_paired);

        /// <summary>
        /// Unlike PBtsdk_IsDevicePaired, the answer is the return value itself, with no separate
        /// status.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate byte PBtsdk_IsDeviceConnected(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl);

        /// <summary>
        /// Identifies the device by its 6-byte address rather than by a handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_Hid_ClntUnPluggedDev(
            [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 6)] byte[] bdaddr);

        // Security management

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_PairDevice(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl);

        /// <summary>
        /// Takes the same 32-bit device handle as PBtsdk_PairDevice.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_UnPairDevice(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl);

        /// <summary>
        /// Capability, OOB presence and authentication requirement are each passed as one byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_IOCapReqReply(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, MarshalAs(UnmanagedType.U1)] byte io_cap,
            [In, MarshalAs(UnmanagedType.U1)] byte oob_data_present,
            [In, MarshalAs(UnmanagedType.U1)] byte authen_req);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_IOCapReqReject(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl);

        /// <summary>
        /// accepted is a one-byte flag, so zero declines and any other value accepts.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_UsrCfmReqReply(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, MarshalAs(UnmanagedType.U1)] byte accepted);

        /// <summary>
        /// A Bluetooth passkey ranges from 0 to 999999, which fits easily in the UInt32.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_PasskeyReqReply(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 num_value);

        /// <summary>
        /// The PIN is marshaled as an ANSI zero-terminated string, with its length passed
        /// separately as a UInt16.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_PinCodeReply(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, MarshalAs(UnmanagedType.LPStr)] String pin_code,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 size);

        /// <summary>
        /// Both OOB values are 128-bit, so each array must hold 16 bytes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_RemOOBDataReqReply(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] byte[] c_val,
            [In, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] byte[] r_val);

        // Remote service management

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_SearchAppExtSPPService(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, Out] ref BtSdkAppExtSPPAttrStru psvc);

        /// <summary>
        /// The pattern array and the handle array are marshaled as pointers to their first
        /// elements; svc_count goes in and comes back, so set it to the capacity of svc_hdl before
        /// the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_BrowseRemoteServicesEx(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, MarshalAs(UnmanagedType.LPArray)] BtSdkSDPSearchPatternStru[] psch_ptn,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 ptn_num,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] UInt32[] svc_hdl,
            [In, Out] ref UInt32 svc_count);

        /// <summary>
        /// Here the handle buffer is a raw pointer the caller allocates, and the count comes back
        /// through an out parameter.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_BrowseRemoteServices(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr svc_hdl,
            [Out] out UInt32 svc_count);

        /// <summary>
        /// The attribute struct is filled in place through the [In, Out] ref.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_RefreshRemoteServiceAttributes(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 svc_hdl,
            [In, Out] ref BtSdkRemoteServiceAttrStru attribute);

        /// <summary>
        /// Returns the enumeration handle the matching Enum and End delegates take.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_StartEnumRemoteService(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl);

        /// <summary>
        /// Each call fills the attribute struct for one service of the enumeration.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_EnumRemoteService(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 enum_handle,
            [In, Out] ref BtSdkRemoteServiceAttrStru attribute);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_EndEnumRemoteService(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 enum_handle);

        // Connection management

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_ConnectAppExtSPPService(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, Out] ref BtSdkAppExtSPPAttrStru psvc,
            [In, Out] ref UInt32 conn_hdl);

        /// <summary>
        /// Returns the port number as a byte, so ports are limited to 0 to 255.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate byte PBtsdk_GetAvailableExtSPPCOMPort(
            [In, MarshalAs(UnmanagedType.U1)] byte bIsForLocalSPPService);

        /// <summary>
        /// lParam is marshaled as a 32-bit value even in a 64-bit process, so it cannot carry a
        /// pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_ConnectEx(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 device_handle,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 service_class,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 lParam,
            [Out] out UInt32 pconnection_handle);

        // Btsdk_ConnectEx with the PnP information of a HID device as lParam.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_ConnectEx2(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 device_handle,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 service_class,
            [In] ref BtSdk_SDAP_PNPINFO lParam,
            [Out] out UInt32 pconnection_handle);

        /// <summary>
        /// A single 32-bit handle is the only argument.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_Disconnect(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 handle);

        /// <summary>
        /// Starts the connection enumeration that PBtsdk_EnumConnection and
        /// PBtsdk_EndEnumConnection continue with the returned handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_StartEnumConnection();

        /// <summary>
        /// Each call fills one connection property struct in place.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_EnumConnection(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 enum_handle,
            [In, Out] ref BtSdkConnectionPropertyStru conn_prop);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_EndEnumConnection(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 enum_handle);

        /// <summary>
        /// Fills the same property struct for one known connection handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetConnectionProperty(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 conn_hdl,
            [In, Out] ref BtSdkConnectionPropertyStru conn_prop);

        /// <summary>
        /// pshc_hdl is a raw buffer the caller supplies; max_shc_num bounds how many entries the
        /// SDK may write, so the buffer must be big enough for that many handles.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_GetShortCutByDeviceHandle(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 service_class,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pshc_hdl,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 max_shc_num);

        /// <summary>
        /// Reads and writes the shortcut struct through one [In, Out] ref, so the mask and handle
        /// set beforehand travel in with it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetShortCutProperty(
            [In, Out] ref BtSdkShortCutPropertyStru pshc_prop);

        // Local service management

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_StartEnumLocalServer();

        /// <summary>
        /// Each call fills one local server attribute struct in place.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBtsdk_EnumLocalServer(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 enum_handle,
            [In, Out] ref BtSdkLocalServerAttrStru attribute);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_EndEnumLocalServer(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 enum_handle);

        /// <summary>
        /// The status is a UInt16 returned through a ref, so it needs an initial value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetServerStatus(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 svc_hdl,
            [In, Out] ref UInt16 status);

        /// <summary>
        /// Start and stop take the same 32-bit handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_StartServer(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 handle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_StopServer(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 handle);

        /// <summary>
        /// Update and get share the same in/out attribute struct shape.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_UpdateServerAttributes(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 handle,
            [In, Out] ref BtSdkLocalServerAttrStru attribute);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GetServerAttributes(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 handle,
            [In, Out] ref BtSdkLocalServerAttrStru attribute);

        // GATT client

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTCloseSession(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// ServicesBufferCount gives the array capacity, and ServicesBufferActual reports how many
        /// entries were written; read only that many.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTGetServices(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 ServicesBufferCount,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] BtsdkGATTServiceStru[] ServicesBuffer,
            [In, Out] ref UInt16 ServicesBufferActual,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// Same capacity and actual-count pattern, scoped to one parent service passed by
        /// reference.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTGetIncludedServices(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In] ref BtsdkGATTServiceStru ParentService,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 IncludedServicesBufferCount,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] BtsdkGATTServiceStru[] IncludedServicesBuffer,
            [In, Out] ref UInt16 IncludedServicesBufferActual,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// The service struct selects which service's characteristics are listed, with the same
        /// count pattern.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTGetCharacteristics(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In] ref BtsdkGATTServiceStru Service,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 CharacteristicsBufferCount,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] BtsdkGATTCharacteristicStru[] CharacteristicsBuffer,
            [In, Out] ref UInt16 CharacteristicsBufferActual,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// The characteristic struct selects which descriptors are listed.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTGetDescriptors(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In] ref BtsdkGATTCharacteristicStru Characteristic,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 DescriptorsBufferCount,
            [In, Out, MarshalAs(UnmanagedType.LPArray)] BtsdkGATTDescriptorStru[] DescriptorsBuffer,
            [In, Out] ref UInt16 DescriptorsBufferActual,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// The value goes into a raw buffer of CharacteristicValueDataSize bytes, and the required
        /// size comes back through the ref so the caller can size the buffer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTGetCharacteristicValue(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In] ref BtsdkGATTCharacteristicStru Characteristic,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 CharacteristicValueDataSize,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr CharacteristicValue,
            [In, Out] ref UInt16 CharacteristicValueSizeRequired,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// Same buffer and required-size pattern as the characteristic value read.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTGetDescriptorValue(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In] ref BtsdkGATTDescriptorStru Descriptor,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 DescriptorValueDataSize,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr DescriptorValue,
            [In, Out] ref UInt16 DescriptorValueSizeRequired,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// The value is a raw pointer, so the caller builds and frees the native buffer;
        /// ReliableWriteContext ties the write to a reliable write session.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTSetCharacteristicValue(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In] ref BtsdkGATTCharacteristicStru Characteristic,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr CharacteristicValue,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 ReliableWriteContext,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// The descriptor value is likewise passed as a raw pointer owned by the caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTSetDescriptorValue(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In] ref BtsdkGATTDescriptorStru Descriptor,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr DescriptorValue,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// The session context comes back through the ref and is then passed by value to the End or
        /// Abort call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTBeginReliableWrite(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In, Out] ref UInt32 ReliableWriteContext,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// Commits the writes made under the context.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTEndReliableWrite(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 ReliableWriteContext,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// Discards them instead.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTAbortReliableWrite(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 ReliableWriteContext,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// The callback delegate must stay referenced while the registration lasts; pEventHandle
        /// returns the handle that PBtsdk_GATTUnregisterEvent later takes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTRegisterEvent(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In, MarshalAs(UnmanagedType.U4)] BTSDK_GATT_EVENT_TYPE EventType,
            [In] ref BtsdkGATTCharacteristicStru EventParameter,
            [In, MarshalAs(UnmanagedType.FunctionPtr)] FNBLUETOOTH_GATT_NOTIFICATION_CALLBACK Callback,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr CallbackContext,
            [In, Out] ref UInt32 pEventHandle,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        /// <summary>
        /// Takes only the event handle, not the device.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTUnregisterEvent(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 EventHandle,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Flags);

        // GATT server

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTRegisterServerEx(
            [In, MarshalAs(UnmanagedType.FunctionPtr)] FNBLUETOOTH_GATT_SERVER_CALLBACK Callback,
            [In, MarshalAs(UnmanagedType.SysInt)] IntPtr CallbackContext,
            [In, MarshalAs(UnmanagedType.LPStr)] String mutext_name,
            [Out] out UInt32 hServer);

        /// <summary>
        /// Takes the server handle returned by PBtsdk_GATTRegisterServerEx.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTUnregisterServer(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hServer);

        /// <summary>
        /// ServiceID comes back through out and is the ID the add-characteristic, add-include and
        /// add-service calls take.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTCreateService(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hServer,
            [In] ref BtsdkGATTUUIDStru ServiceUuid,
            [In, MarshalAs(UnmanagedType.U4)] BTSDK_GATT_SERVICE_TYPE ServiceType,
            [Out] out UInt32 ServiceID);

        /// <summary>
        /// CharacteristicID comes back through out for use with PBtsdk_GATTAddDescriptor.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTAddCharacteristic(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 ServiceID,
            [In] ref BtsdkGATTCharacteristicStru CharacteristicProperties,
            [In] ref BtsdkGATTCharacteristicValueStru CharacteristicValue,
            [Out] out UInt32 CharacteristicID);

        /// <summary>
        /// Adds a descriptor to a characteristic by its ID, together with the descriptor's value
        /// and permission structs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTAddDescriptor(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 CharacteristicID,
            [In] ref BtsdkGATTDescriptorValueStru DescriptorValue,
            [In] ref BtsdkGATTDescriptorPermissionStru Permissions);

        /// <summary>
        /// Adds an include to a service by its ID.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTAddInclude(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 ServiceID,
            [In] ref BtsdkGATTServiceStru Include);

        /// <summary>
        /// Takes only the service ID.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTAddService(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 ServiceID);

        /// <summary>
        /// FindByUuid is a one-byte flag passed with the service struct.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTRemoveService(
            [In, MarshalAs(UnmanagedType.U1)] byte FindByUuid,
            [In] ref BtsdkGATTServiceStru Service);

        /// <summary>
        /// Data and DataSize travel separately, so DataSize should not exceed the array length;
        /// Status is a signed 32-bit value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTSendResponse(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 RequestID,
            [In, MarshalAs(UnmanagedType.I4)] Int32 Status,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 Offset,
            [In, MarshalAs(UnmanagedType.LPArray)] byte[] Data,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 DataSize);

        /// <summary>
        /// The descriptor is identified by its 16-bit attribute handle rather than by a struct.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTChangeDescriptorValue(
            [In, MarshalAs(UnmanagedType.U2)] UInt16 AttributeHandle,
            [In] ref BtsdkGATTDescriptorValueStru DescriptorValue);

        /// <summary>
        /// Same array and length pair as PBtsdk_GATTSendResponse, addressed by a 16-bit attribute
        /// handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate int PBtsdk_GATTNotifyCharacteristicChanged(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 hDevice,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 AttributeHandle,
            [In, MarshalAs(UnmanagedType.LPArray)] byte[] Data,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 DataSize);

        // SPP server (btfunc.dll)

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBT_StartSPPExService(
            [In, Out] ref SPPEX_SERVICE_INFO pServiceInfo,
            [In, Out] ref UInt32 lpServerHandle);

        /// <summary>
        /// Takes the handle returned through lpServerHandle by PBT_StartSPPExService.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U4)]
        private delegate UInt32 PBT_StopSPPExService(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dwServerHandle);

        #endregion SDK functions
    }
}
