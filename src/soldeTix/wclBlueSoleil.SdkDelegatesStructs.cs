/*
 * Describes, for platform invoke, the native callback signatures and data records that the
 * BlueSoleil SDK exchanges with this class. Every delegate here carries UnmanagedFunctionPointer
 * with Cdecl, so native code can call it through a function pointer using the C calling
 * convention. The structs use the default sequential layout, so field order and each MarshalAs
 * size must match the native record byte for byte. Fixed-length buffers are marshaled inline as
 * ByValArray. The enums fix GATT service, permission, write, descriptor and event codes as
 * explicit integer values. The class-level SecurityPermission demand requires unmanaged-code
 * permission from callers.
 */
namespace soldeTix
{
    using System;
    using System.Security.Permissions;
    using System.Runtime.InteropServices;

    using wclCommon;

    [SecurityPermission(SecurityAction.Demand, UnmanagedCode = true)]
    internal static partial class wclBlueSoleil
    {
        // BlueSoleil functions

        // SDK Management Functions
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void BlueSoleilInquiryResult(
            [In, MarshalAs(UnmanagedType.U4)] uint dev_hdl);

        // Callback Table
        private struct BtSdkCallbackStru
        {
            /// <summary>
            /// A 16-bit tag stored ahead of the pointer; with sequential layout, padding may follow
            /// it so that func keeps its natural alignment.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 type_;
            /// <summary>
            /// Marshaled as a raw function pointer. The delegate object must stay referenced from
            /// managed code for as long as native code may call it, or the garbage collector can
            /// reclaim it and leave the pointer dangling.
            /// </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public Delegate func;
        }

        // Connection Call Back Event Result
        private struct BtSdkConnectionPropertyStru
        {
            /// <summary>
            /// All fields are 32-bit except service_class, which is 16-bit; the marshaler pads
            /// after it so that duration keeps 4-byte alignment.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 result;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 device_handle;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 service_handle;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 service_class;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 duration;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 received_bytes;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 sent_bytes;
        }       // END OF BtSdkConnectionPropertyStru

        /// <summary>
        /// The ref parameter with In and Out passes the record both ways, so changes the handler
        /// makes are visible to the native caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void BlueSoleilConnectionEvent(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 connection_handle,
            [In, MarshalAs(UnmanagedType.U2)] UInt16 event_,
            [In, Out]ref BtSdkConnectionPropertyStru arg);

        /// <summary>
        /// Takes no arguments and returns nothing, so the call itself is the only signal.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void BlueSoleilInquiryComplete();

        // Local Device Management Functions

        // the Bluetooth local device version and features information 
        private struct BtSdkLocalLMPInfoStru
        {
            /// <summary>
            /// Occupies exactly 8 bytes inline in the native record rather than a pointer to an
            /// array.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] lmp_feature;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 manuf_name;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 lmp_subversion;
            [MarshalAs(UnmanagedType.U1)]
            public byte lmp_version;
            [MarshalAs(UnmanagedType.U1)]
            public byte hci_version;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 hci_revision;
            [MarshalAs(UnmanagedType.U1)]
            public byte country_code;
        }       // END OF BtSdkLocalLMPInfoStru


        /// <summary>
        /// A status byte followed by two 16-byte inline buffers gives 33 bytes of data, with no
        /// padding because every field is byte-sized.
        /// </summary>
        private struct BtSdkLocalOOBDataOutStru
        {
            [MarshalAs(UnmanagedType.U1)]
            public byte status;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] c_value;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] r_value;
        }       // END OF BtSdkLocalOOBDataOutStru


        // Local Service Management Functions


        // additional SPP server attribute
        private struct BtSdkAppExtSPPAttrStru
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 size;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 sdp_record_handle;
            /// <summary>
            /// Embedded inline, not by pointer, so its full size sits between sdp_record_handle and
            /// svc_name.
            /// </summary>
            public BtSdkUUIDStru service_class_128;
            /// <summary>
            /// A fixed 80-byte raw buffer rather than a string, so any text must be encoded into
            /// bytes by the caller.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public byte[] svc_name;
            [MarshalAs(UnmanagedType.U1)]
            public byte rf_svr_chnl;
            [MarshalAs(UnmanagedType.U1)]
            public byte com_index;
        }       // END OF BtSdkAppExtSPPAttrStru


        // additional SPP server attribute passed to BTSDK_SPPServerRegisterServiceAdvance()
        private struct BtSdkLocalSPPServerAttrStru
        {
            /// <summary>
            /// Fields of 4, 2 and 1 bytes give 7 data bytes, which sequential layout pads to an
            /// 8-byte struct to keep 4-byte alignment.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 size;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 mask;
            [MarshalAs(UnmanagedType.U1)]
            public byte com_index;		// COM port number for SPP server 
        }       //END OF BtSdkLocalSPPServerAttrStru


        // Local Server Attribute

        private enum BTSDK_GATT_SERVICE_TYPE : uint
        {
            /// <summary>
            /// Explicit values 0 and 1 on a 32-bit base, so they can be passed where native code
            /// expects a 32-bit code.
            /// </summary>
            BTSDK_GATT_SERVICE_TYPE_PRIMARY = 0x00000000,
            BTSDK_GATT_SERVICE_TYPE_SECONDARY = 0x00000001
        }

        /// <summary>
        /// Levels run from 0, not readable, to 3, encryption required.
        /// </summary>
        private enum BTSDK_GATT_READ_PERMISSION : uint
        {
            BTSDK_GATT_NOT_READABLE = 0x00000000,
            BTSDK_GATT_READABLE_WITHOUT_SECURITY = 0x00000001,
            BTSDK_GATT_READABLE_WITH_AUTHENTICATION = 0x00000002,
            BTSDK_GATT_READABLE_WITH_ENCRYPTION = 0x00000003
        }

        /// <summary>
        /// Mirrors the read permission levels: 0 means not writable and 3 means encryption is
        /// required.
        /// </summary>
        private enum BTSDK_GATT_WRITE_PERMISSION : uint
        {
            BTSDK_GATT_NOT_WRITABLE = 0x00000000,
            BTSDK_GATT_WRITABLE_WITHOUT_SECURITY = 0x00000001,
            BTSDK_GATT_WRITABLE_WITH_AUTHENTICATION = 0x00000002,
            BTSDK_GATT_WRITABLE_WITH_ENCRYPTION = 0x00000003
        }

        private enum BTSDK_GATT_WRITE_TYPE : uint
        {
            BTSDK_GATT_WRITE_WITH_RESPONSE = 0x00000000,
            BTSDK_GATT_WRITE_WITHOUT_RESPONSE = 0x00000001,
            BTSDK_GATT_WRITE_PREPARE = 0x00000002 // For Reliable Writes
        }
        /// <summary>
        /// Members take implicit values 0 through 6 in declaration order, so
        /// CharacteristicExtendedProperties is 0 and CharacteristicFormat is 4. Inserting or
        /// reordering members shifts every later value.
        /// </summary>
        private enum BTSDK_GATT_DESCRIPTOR_TYPE : int
        {
            CharacteristicExtendedProperties,   // as 0x2900                               
            CharacteristicUserDescription,      // as 0x2901                            
            ClientCharacteristicConfiguration,  // as 0x2902
            ServerCharacteristicConfiguration,  // as 0x2903
            CharacteristicFormat,               // as 0x2904
            CharacteristicAggregateFormat,      // as 0x2905
            CustomDescriptor                    // Any UUID
        }

        /// <summary>
        /// Values are explicit, from 0 to 6, so reordering members does not change what is passed.
        /// </summary>
        private enum BTSDK_GATT_EVENT_TYPE : uint
        {
            CharacteristicValueChangedEvent = 0x00000000,           // mostly used for Client side
            AddServiceCompleteEvent = 0x00000001,
            ReadCharacteristicRequestEvent = 0x00000002,            // mostly used for Server side
            WriteCharacteristicRequestEvent = 0x00000003,           // mostly used for Server side
            ReadDescriptorRequestEvent = 0x00000004,                // mostly used for Server side
            WriteDescriptorRequestEvent = 0x00000005,               // mostly used for Server side
            ExecuteWriteRequestEvent = 0x00000006,                  // mostly used for Server side
        }       // END OF BTSDK_GATT_EVENT_TYPE

        private struct BtSdkLocalServerAttrStru
        {
            [MarshalAs(UnmanagedType.U2)]
            public ushort mask;
            [MarshalAs(UnmanagedType.U2)]
            public ushort service_class;
            /// <summary>
            /// An 80-byte inline name buffer, the same width as svc_name in BtSdkAppExtSPPAttrStru.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public byte[] svc_name;
            [MarshalAs(UnmanagedType.U2)]
            public ushort security_level;
            [MarshalAs(UnmanagedType.U2)]
            public ushort author_method;
            /// <summary>
            /// SysInt makes this field pointer-sized: 4 bytes in a 32-bit process and 8 in a 64-bit
            /// one, which changes the struct size and the offset of app_param.
            /// </summary>
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr ext_attributes;		// Reserved field, must be set to 0
            [MarshalAs(UnmanagedType.U4)]
            public uint app_param;				// can be SPP server Port index, 
            // also can be connection handle for GATT Server connection (now not support)
            // also can be instance handle for HF service
        }		// END OF BtSdkLocalServerAttrStru

        private struct BtSdkSDPSearchPatternStru
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint mask;
            /// <summary>
            /// Private but still part of the marshaled layout; the marshaler copies private fields
            /// like public ones, placing uuid after mask.
            /// </summary>
            private BtSdkUUIDStru uuid;
        }

        // Remote Device Management Functions

        // remote connected device properties

        private struct BtSdkRemoteLMPInfoStru
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] lmp_feature;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 manuf_name;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 lmp_subversion;
            [MarshalAs(UnmanagedType.U1)]
            public byte lmp_version;
        }       // END OF BtSdkRemoteLMPInfoStru

        /// <summary>
        /// Copied wholly by value: a 6-byte address, a 64-byte name, the nested LMP record and a
        /// 16-byte key all sit inline.
        /// </summary>
        private struct BtSdkRemoteDevicePropertyStru
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 mask;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dev_hdl;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public Byte[] bd_addr;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public Byte[] name;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dev_class;
            /// <summary>
            /// The nested struct is embedded inline, so its 8-byte array and 16-bit fields follow
            /// dev_class directly.
            /// </summary>
            public BtSdkRemoteLMPInfoStru lmp_info;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] link_key;
        }       // END OF BtSdkRemoteDevicePropertyStru

#pragma warning disable 0219, 0414

        private struct BtSdkRemoteServiceAttrStru
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 mask;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 service_class;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dev_hdl;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 80)]
            public Byte[] svc_name;			// service name
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr ext_attributes;	// additional attributes
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 status;			// pairing status
        }       // END OF BtSdkRemoteServiceAttrStru

        /// <summary>
        /// Takes two 32-bit arguments and returns nothing to the native caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate void BlueSoleilDisconnectionCompleteEvent(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 reason);

        // Security Management Functions
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate byte BlueSoleilIoCapabilityRequest(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl);

        /// <summary>
        /// The return value goes back to the native caller as a single unsigned byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate byte BlueSoleilOobDataRequest(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate byte BlueSoleilPasskeyRequest(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl);

        /// <summary>
        /// num_value carries a 32-bit number alongside the device handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate byte BlueSoleilPasskeyNotification(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 num_value);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate byte BlueSoleilUserConfirmationRequest(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, MarshalAs(UnmanagedType.U4)] UInt32 num_value);

        /// <summary>
        /// res arrives from native code as a single byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        private delegate byte BlueSoleilAutheticationComplete(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl,
            [In, MarshalAs(UnmanagedType.U1)] byte res);

        /// <summary>
        /// With no return MarshalAs, the byte return is still blittable and crosses as one byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate byte BlueSoleilPinRequest(
            [In, MarshalAs(UnmanagedType.U4)] UInt32 dev_hdl);

    }      // END OF CLASS wclBlueSoleil
}		// END OF NAMESPACE soldeTix
