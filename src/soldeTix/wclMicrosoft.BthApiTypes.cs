/*
 * Declares marshaling layouts of Windows Bluetooth API structures and enumerations as nested
 * members of the partial class wclMicrosoft. The using aliases at the top let the fields keep
 * their Win32 type names while mapping them to .NET types, for example DWORD to UInt32 and HANDLE
 * to IntPtr. MarshalAs attributes fix each field's native width, so a one-byte BOOLEAN, a
 * four-byte BOOL and a pointer-sized handle each keep their native size. Enumeration values follow
 * their Win32 counterparts by order or by explicit value, so a member must not be inserted or
 * reordered.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;

namespace soldeTix
{
    using BOOL = Boolean;
    using BYTE = Byte;
    using DWORD = UInt32;
    using DWORD_PTR = UIntPtr;
    using HANDLE = IntPtr;
    using HBLUETOOTH_AUTHENTICATION_REGISTRATION = IntPtr;
    using HBLUETOOTH_CONTAINER_ELEMENT = IntPtr;
    using HBLUETOOTH_DEVICE_FIND = IntPtr;
    using HBLUETOOTH_RADIO_FIND = IntPtr;
    using LONG_PTR = IntPtr;
    using LPVOID = IntPtr;
    using SIZE_T = UInt32;
    using UCHAR = Byte;
    using ULONG = UInt32;
    using ULONG_PTR = UIntPtr;
    using USHORT = UInt16;

    internal static partial class wclMicrosoft
    {
        /// <summary>
        /// Explicit layout overlays the 64-bit address with its first six bytes; on a little-endian
        /// host ullLong 0x0000112233445566 gives rgBytes_0 = 0x66 and rgBytes_5 = 0x11, and the top
        /// two bytes have no named field.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct BLUETOOTH_ADDRESS
        {
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.I8)]
            public Int64 ullLong;

            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.U1)]
            public byte rgBytes_0;

            [FieldOffset(1)]
            [MarshalAs(UnmanagedType.U1)]
            public byte rgBytes_1;

            [FieldOffset(2)]
            [MarshalAs(UnmanagedType.U1)]
            public byte rgBytes_2;
            [FieldOffset(3)]
            [MarshalAs(UnmanagedType.U1)]
            public byte rgBytes_3;

            [FieldOffset(4)]
            [MarshalAs(UnmanagedType.U1)]
            public byte rgBytes_4;

            [FieldOffset(5)]
            [MarshalAs(UnmanagedType.U1)]
            public byte rgBytes_5;
        };
        // BLUETOOTH_ADDRESS

        private struct BLUETOOTH_AUTHENTICATE_RESPONSE_NUMERIC_COMPARISON
        {
            /// <summary>
            /// The remote address is marshaled as a plain 64-bit integer here, the same 8 bytes as
            /// BLUETOOTH_ADDRESS.
            /// </summary>
            [MarshalAs(UnmanagedType.I8)]
            public Int64 bthAddressRemote;
            [MarshalAs(UnmanagedType.U4)]
            public BLUETOOTH_AUTHENTICATION_METHOD authMethod;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 NumericValue;
            /// <summary>
            /// NumericValue (4 bytes) plus 28 padding bytes fill 32 bytes, the size of
            /// BLUETOOTH_OOB_DATA_INFO, so negativeResponse sits at the same offset in every
            /// response layout.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28, ArraySubType = UnmanagedType.U1)]
            public Byte[] dummy;
            [MarshalAs(UnmanagedType.U1)]
            public Byte negativeResponse;
        };
        // BLUETOOTH_AUTHENTICATE_RESPONSE_NUMERIC_COMPARISON

        private struct BLUETOOTH_AUTHENTICATE_RESPONSE_OOB_DATA
        {
            [MarshalAs(UnmanagedType.I8)]
            public Int64 bthAddressRemote;
            [MarshalAs(UnmanagedType.U4)]
            public BLUETOOTH_AUTHENTICATION_METHOD authMethod;
            /// <summary>
            /// C and R are 16 bytes each, 32 bytes in total, the block that the other response
            /// variants pad to.
            /// </summary>
            public BLUETOOTH_OOB_DATA_INFO oobInfo;
            [MarshalAs(UnmanagedType.U1)]
            public Byte negativeResponse;
        };
        // BLUETOOTH_AUTHENTICATE_RESPONSE_OOB_DATA

        private struct BLUETOOTH_AUTHENTICATE_RESPONSE_PASSKEY
        {
            [MarshalAs(UnmanagedType.I8)]
            public Int64 bthAddressRemote;
            [MarshalAs(UnmanagedType.U4)]
            public BLUETOOTH_AUTHENTICATION_METHOD authMethod;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 passkey;
            /// <summary>
            /// Same padding as the numeric-comparison response: 4-byte passkey plus 28 bytes makes
            /// 32.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28, ArraySubType = UnmanagedType.U1)]
            public Byte[] dummy;
            [MarshalAs(UnmanagedType.U1)]
            public Byte negativeResponse;
        };
        // BLUETOOTH_AUTHENTICATE_RESPONSE_PASSKEY

        private struct BLUETOOTH_AUTHENTICATE_RESPONSE_PIN
        {
            [MarshalAs(UnmanagedType.I8)]
            public Int64 bthAddressRemote;
            [MarshalAs(UnmanagedType.U4)]
            public BLUETOOTH_AUTHENTICATION_METHOD authMethod;
            /// <summary>
            /// The 16-byte PIN, its one-byte length and 15 padding bytes add up to the same 32
            /// bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
            public Byte[] pin;
            [MarshalAs(UnmanagedType.U1)]
            public Byte pinLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 15, ArraySubType = UnmanagedType.U1)]
            public Byte[] dummy;
            [MarshalAs(UnmanagedType.U1)]
            public Byte negativeResponse;
        };
        // BLUETOOTH_AUTHENTICATE_RESPONSE_PIN

        private struct BLUETOOTH_AUTHENTICATION_CALLBACK_PARAMS
        {
            /// <summary>
            /// The whole device-info structure is embedded inline, not referenced through a
            /// pointer.
            /// </summary>
            public BLUETOOTH_DEVICE_INFO deviceInfo;
            [MarshalAs(UnmanagedType.U4)]
            public BLUETOOTH_AUTHENTICATION_METHOD authenticationMethod;
            [MarshalAs(UnmanagedType.U4)]
            public BLUETOOTH_IO_CAPABILITY ioCapability;
            [MarshalAs(UnmanagedType.U4)]
            public BLUETOOTH_AUTHENTICATION_REQUIREMENTS authenticationRequirements;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 Numeric_Value;
        };
        // BLUETOOTH_AUTHENTICATION_CALLBACK_PARAMS

        private enum BLUETOOTH_AUTHENTICATION_METHOD : uint
        {
            /// <summary>
            /// The count starts at 1, so OOB is 2, numeric comparison 3, passkey notification 4 and
            /// passkey 5.
            /// </summary>
            BLUETOOTH_AUTHENTICATION_METHOD_LEGACY = 1,
            BLUETOOTH_AUTHENTICATION_METHOD_OOB,
            BLUETOOTH_AUTHENTICATION_METHOD_NUMERIC_COMPARISON,
            BLUETOOTH_AUTHENTICATION_METHOD_PASSKEY_NOTIFICATION,
            BLUETOOTH_AUTHENTICATION_METHOD_PASSKEY
        };
        // BLUETOOTH_AUTHENTICATION_METHOD

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BLUETOOTH_DEVICE_INFO
        {
            /// <summary>
            /// Win32 size field; Windows Bluetooth calls expect it to hold the size of the
            /// marshaled structure.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwSize;

            public BLUETOOTH_ADDRESS Address;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 ulClassofDevice;
            /// <summary>
            /// UnmanagedType.Bool marshals a 4-byte BOOL, unlike the one-byte U1 flags of the GATT
            /// structures below.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean fConnected;
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean fRemembered;
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean fAuthenticated;

            public SYSTEMTIME stLastSeen;
            public SYSTEMTIME stLastUsed;

            /// <summary>
            /// With CharSet.Unicode this is 248 UTF-16 characters inline, 496 bytes; ByValTStr
            /// truncates a longer string to 247 characters plus the terminator.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
            public String szName;
        };
        // BLUETOOTH_DEVICE_INFO

        private struct BLUETOOTH_DEVICE_SEARCH_PARAMS
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwSize;

            [MarshalAs(UnmanagedType.Bool)]
            public Boolean fReturnAuthenticated;
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean fReturnRemembered;
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean fReturnUnknown;
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean fReturnConnected;
            [MarshalAs(UnmanagedType.Bool)]
            public Boolean fIssueInquiry;

            /// <summary>
            /// One byte; the Windows inquiry timeout is counted in units of 1.28 seconds.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public Byte cTimeoutMultiplier;

            /// <summary>
            /// SysInt makes the radio handle pointer-sized, so the structure is larger in a 64-bit
            /// process than in a 32-bit one.
            /// </summary>
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr hRadio;
        };
        // BLUETOOTH_DEVICE_SEARCH_PARAMS

        private struct BLUETOOTH_FIND_RADIO_PARAMS
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwSize;
        };
        // BLUETOOTH_FIND_RADIO_PARAMS

        private struct BLUETOOTH_OOB_DATA_INFO
        {
            /// <summary>
            /// Each ByValArray is marshaled inline with exactly SizeConst elements.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
            public Byte[] C;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16, ArraySubType = UnmanagedType.U1)]
            public Byte[] R;
        };
        // BLUETOOTH_OOB_DATA_INFO

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct BLUETOOTH_RADIO_INFO
        {
            /// <summary>
            /// Unicode like BLUETOOTH_DEVICE_INFO, so szName again takes 496 bytes inline.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 dwSize;

            public BLUETOOTH_ADDRESS address;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
            public String szName;

            [MarshalAs(UnmanagedType.U4)]
            public UInt32 ulClassofDevice;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 lmpSubversion;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 manufacturer;
        };
        // BLUETOOTH_RADIO_INFO

        private struct BLUETOOTH_GATT_VALUE_CHANGED_EVENT
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 ChangedAttributeHandle;

            /// <summary>
            /// The size is pointer-sized like SIZE_T in native code, so it is read as an IntPtr
            /// rather than a fixed-width integer.
            /// </summary>
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr CharacteristicValueDataSize;

            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr CharacteristicValue;
        };
        // BLUETOOTH_GATT_VALUE_CHANGED_EVENT
        private struct BLUETOOTH_GATT_VALUE_CHANGED_EVENT_REGISTRATION
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 NumCharacteristics;
            /// <summary>
            /// Room for one characteristic is reserved inline; NumCharacteristics gives the count
            /// the native side reads.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
            public BTH_LE_GATT_CHARACTERISTIC[] Characteristics;
        };
        // BLUETOOTH_GATT_VALUE_CHANGED_EVENT_REGISTRATION

        [StructLayout(LayoutKind.Sequential)]
        private struct BTH_DEVICE_INFO
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 flags;
            [MarshalAs(UnmanagedType.I8)]
            public Int64 address;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 classOfDevice;
            /// <summary>
            /// No CharSet is given here, so C#'s default Ansi applies and the name takes 248
            /// single-byte characters, unlike the Unicode structures above.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 248)]
            public String name;
        };
        // BTH_DEVICE_INFO

        private struct BTH_HCI_EVENT_INFO
        {
            [MarshalAs(UnmanagedType.I8)]
            public Int64 bthAddress;

            /// <summary>
            /// Single bytes, read as numeric codes rather than bool.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public Byte connectionType;
            [MarshalAs(UnmanagedType.U1)]
            public Byte connected;
        };
        // BTH_HCI_EVENT_INFO

        private struct BTH_HCI_KEYPRESS_INFO
        {
            [MarshalAs(UnmanagedType.I8)]
            public Int64 bthAddress;

            [MarshalAs(UnmanagedType.U1)]
            public Byte NotificationType;
        };
        // BTH_HCI_KEYPRESS_INFO

        private enum BTH_KEYPRESS_NOTIFICATION_TYPE : uint
        {
            /// <summary>
            /// Values are explicit from 0 to 4, in the order of a passkey entry.
            /// </summary>
            BTH_KEYPRESS_NOTIFICATION_PASSKEY_STARTED = 0,
            BTH_KEYPRESS_NOTIFICATION_PASSKEY_DIGIT_ENTERED = 1,
            BTH_KEYPRESS_NOTIFICATION_PASSKEY_DIGIT_ERASED = 2,
            BTH_KEYPRESS_NOTIFICATION_PASSKEY_CLEARED = 3,
            BTH_KEYPRESS_NOTIFICATION_PASSKEY_ENTRY_COMPLETED = 4
        };
        // BTH_KEYPRESS_NOTIFICATION_TYPE

        private struct BTH_L2CAP_EVENT_INFO
        {
            [MarshalAs(UnmanagedType.I8)]
            public Int64 bthAddress;

            [MarshalAs(UnmanagedType.U2)]
            public UInt16 psm;
            [MarshalAs(UnmanagedType.U1)]
            public Byte connected;
            [MarshalAs(UnmanagedType.U2)]
            public Byte initiated;
        };
        // BTH_L2CAP_EVENT_INFO

        private enum BLUETOOTH_IO_CAPABILITY : uint
        {
            /// <summary>
            /// Counts from 0: display-only is 0 up to display-keyboard 4, with undefined set apart
            /// at 0xff.
            /// </summary>
            BLUETOOTH_IO_CAPABILITY_DISPLAYONLY,
            BLUETOOTH_IO_CAPABILITY_DISPLAYYESNO,
            BLUETOOTH_IO_CAPABILITY_KEYBOARDONLY,
            BLUETOOTH_IO_CAPABILITY_NOINPUTNOOUTPUT,
            BLUETOOTH_IO_CAPABILITY_DISPLAYKEYBOARD,
            BLUETOOTH_IO_CAPABILITY_UNDEFINED = 0xff
        };
        // BLUETOOTH_IO_CAPABILITY

        private enum BLUETOOTH_AUTHENTICATION_REQUIREMENTS : uint
        {
            /// <summary>
            /// Values 0 to 5 alternate between not required and required, and 0xff marks the
            /// undefined case.
            /// </summary>
            BLUETOOTH_MITM_ProtectionNotRequired = 0,
            BLUETOOTH_MITM_ProtectionRequired,
            BLUETOOTH_MITM_ProtectionNotRequiredBonding,
            BLUETOOTH_MITM_ProtectionRequiredBonding,
            BLUETOOTH_MITM_ProtectionNotRequiredGeneralBonding,
            BLUETOOTH_MITM_ProtectionRequiredGeneralBonding,
            BLUETOOTH_MITM_ProtectionNotDefined = 0xff
        };
        // BLUETOOTH_AUTHENTICATION_REQUIREMENTS

        private enum BTH_AUTH_METHOD : uint
        {
            /// <summary>
            /// Starts with undefined at 0, so legacy is 1 and passkey 5, the same numbers as
            /// BLUETOOTH_AUTHENTICATION_METHOD.
            /// </summary>
            BTH_AUTH_METHOD_UNDEFINED = 0,
            BTH_AUTH_METHOD_LEGACY,
            BTH_AUTH_METHOD_OOB,
            BTH_AUTH_METHOD_NUMERIC_COMPARISON,
            BTH_AUTH_METHOD_PASSKEY_NOTIFICATION,
            BTH_AUTH_METHOD_PASSKEY
        };
        // BTH_AUTH_METHOD

        [StructLayout(LayoutKind.Sequential)]
        private struct BTH_AUTHENTICATION_REQUEST
        {
            /// <summary>
            /// Embeds BTH_DEVICE_INFO inline, with its Ansi name.
            /// </summary>
            public BTH_DEVICE_INFO deviceInfo;
            [MarshalAs(UnmanagedType.U4)]
            public BTH_AUTH_METHOD authenticationMethod;
            [MarshalAs(UnmanagedType.U4)]
            public IO_CAPABILITY IoCapability;
            [MarshalAs(UnmanagedType.U4)]
            public BLUETOOTH_AUTHENTICATION_REQUIREMENTS AuthenticationRequirements;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 flag;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 Numeric_Value;
        };
        // BTH_AUTHENTICATION_REQUEST

        [StructLayout(LayoutKind.Sequential)]
        private struct BTH_LE_UUID
        {
            /// <summary>
            /// U1 makes this a one-byte BOOLEAN ahead of the UUID union.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public Boolean IsShortUuid;

            public WCL_BTH_LE_UUID Uuid;
        };

        private enum BTH_LE_GATT_DESCRIPTOR_TYPE : uint
        {
            /// <summary>
            /// Values run from 0 for extended properties to 6 for a custom descriptor, in declared
            /// order.
            /// </summary>
            CharacteristicExtendedProperties,
            CharacteristicUserDescription,
            ClientCharacteristicConfiguration,
            ServerCharacteristicConfiguration,
            CharacteristicFormat,
            CharacteristicAggregateFormat,
            CustomDescriptor
        };

        private enum BTH_LE_GATT_EVENT_TYPE : uint
        {
            /// <summary>
            /// The only event type declared, value 0.
            /// </summary>
            CharacteristicValueChangedEvent = 0
        };
        // BTH_LE_GATT_EVENT_TYPE

        [StructLayout(LayoutKind.Sequential)]
        private struct BTH_LE_GATT_CHARACTERISTIC
        {
            /// <summary>
            /// Handles are 16-bit, matching GATT attribute handles.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 ServiceHandle;
            public BTH_LE_UUID CharacteristicUuid;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 AttributeHandle;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 CharacteristicValueHandle;
            /// <summary>
            /// Each capability flag is a one-byte BOOLEAN through U1, so the eight flags take eight
            /// bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public Boolean IsBroadcastable;
            [MarshalAs(UnmanagedType.U1)]
            public Boolean IsReadable;
            [MarshalAs(UnmanagedType.U1)]
            public Boolean IsWritable;
            [MarshalAs(UnmanagedType.U1)]
            public Boolean IsWritableWithoutResponse;
            [MarshalAs(UnmanagedType.U1)]
            public Boolean IsSignedWritable;
            [MarshalAs(UnmanagedType.U1)]
            public Boolean IsNotifiable;
            [MarshalAs(UnmanagedType.U1)]
            public Boolean IsIndicatable;
            [MarshalAs(UnmanagedType.U1)]
            public Boolean HasExtendedProperties;
        };
        // BTH_LE_GATT_CHARACTERISTIC

        [StructLayout(LayoutKind.Sequential)]
        private struct BTH_LE_GATT_DESCRIPTOR
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 ServiceHandle;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 CharacteristicHandle;
            [MarshalAs(UnmanagedType.U4)]
            public BTH_LE_GATT_DESCRIPTOR_TYPE DescriptorType;
            /// <summary>
            /// The UUID is embedded inline by value.
            /// </summary>
            public BTH_LE_UUID DescriptorUuid;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 AttributeHandle;
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct BTH_LE_GATT_SERVICE
        {
            /// <summary>
            /// The service is identified by its UUID and its 16-bit attribute handle.
            /// </summary>
            public BTH_LE_UUID ServiceUuid;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 AttributeHandle;
        };
        // BTH_LE_GATT_SERVICE

        [StructLayout(LayoutKind.Sequential)]
        private struct BTH_LOCAL_RADIO_INFO
        {
            /// <summary>
            /// The local radio's device info is embedded inline, followed by the HCI details and
            /// the radio info.
            /// </summary>
            public BTH_DEVICE_INFO localInfo;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 flags;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 hciRevision;
            [MarshalAs(UnmanagedType.U1)]
            public Byte hciVersion;
            public BTH_RADIO_INFO radioInfo;
        };
        // BTH_LOCAL_RADIO_INFO

        [StructLayout(LayoutKind.Sequential)]
        private struct BTH_RADIO_INFO
        {
            /// <summary>
            /// 64-bit LMP feature bit mask.
            /// </summary>
            [MarshalAs(UnmanagedType.U8)]
            public UInt64 lmpSupportedFeatures;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 mfg;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 lmpSubversion;
            [MarshalAs(UnmanagedType.U1)]
            public Byte lmpVersion;
        };
        // BTH_RADIO_INFO

        private struct BTH_RADIO_IN_RANGE
        {
            /// <summary>
            /// Device info plus the flags it had before this change, so the two can be compared.
            /// </summary>
            public BTH_DEVICE_INFO deviceInfo;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 previousDeviceFlags;
        };
        // BTH_RADIO_IN_RANGE

        [StructLayout(LayoutKind.Sequential)]
        private struct BTH_SDP_CONNECT
        {
            [MarshalAs(UnmanagedType.I8)]
            public Int64 bthAddress;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 fSdpConnect;
            /// <summary>
            /// The connection handle is always 64 bits, whatever the process bitness.
            /// </summary>
            [MarshalAs(UnmanagedType.I8)]
            public Int64 hConnection;
            [MarshalAs(UnmanagedType.U1)]
            public Byte requestTimeout;
        };
        // BTH_SDP_CONNECT

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BTH_SDP_DISCONNECT
        {
            /// <summary>
            /// A single 8-byte field, so Pack = 1 adds no padding here.
            /// </summary>
            [MarshalAs(UnmanagedType.I8)]
            public Int64 hConnection;
        };
        // BTH_SDP_DISCONNECT

        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct BTH_SET_SERVICE
        {
            /// <summary>
            /// Pack = 1 removes padding: in a 64-bit process the size is 8 + 8 + 4 + 20 + 4 + 1 =
            /// 45 bytes, and 37 in a 32-bit one.
            /// </summary>
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr pSdpVersion;
            [MarshalAs(UnmanagedType.SysInt)]
            public IntPtr pRecordHandle;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 fCodService;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5, ArraySubType = UnmanagedType.U4)]
            public UInt32[] Reserved;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 ulRecordLength;
            /// <summary>
            /// A one-byte inline placeholder where the record starts; ulRecordLength gives its real
            /// length.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.U1)]
            public Byte[] pRecord;
        };
        // BTH_SET_SERVICE

        private enum BluetoothAddressType : uint
        {
            /// <summary>
            /// Values are explicit; unspecified is 2.
            /// </summary>
            BluetoothAddressType_Public = 0,
            BluetoothAddressType_Random = 1,
            BluetoothAddressType_Unspecified = 2
        };

        private enum BluetoothCacheMode : uint
        {
            BluetoothCacheMode_Cached = 0,
            BluetoothCacheMode_Uncached = 1
        };

        private enum BluetoothConnectionStatus : uint
        {
            BluetoothConnectionStatus_Disconnected = 0,
            BluetoothConnectionStatus_Connected = 1
        };

        private enum BluetoothError : uint
        {
            /// <summary>
            /// Success is 0, so any non-zero value is a failure kind.
            /// </summary>
            BluetoothError_Success = 0,
            BluetoothError_RadioNotAvailable = 1,
            BluetoothError_ResourceInUse = 2,
            BluetoothError_DeviceNotConnected = 3,
            BluetoothError_OtherError = 4,
            BluetoothError_DisabledByPolicy = 5,
            BluetoothError_NotSupported = 6,
            BluetoothError_DisabledByUser = 7
        };

        /// <summary>
        /// The only public enumeration in this group; the rest are private to wclMicrosoft.
        /// </summary>
        public enum BluetoothLEPreferredConnectionParametersRequestStatus : uint
        {
            BluetoothLEPreferredConnectionParametersRequestStatus_Unspecified = 0,
            BluetoothLEPreferredConnectionParametersRequestStatus_Success = 1,
            BluetoothLEPreferredConnectionParametersRequestStatus_DeviceNotAvailable = 2,
            BluetoothLEPreferredConnectionParametersRequestStatus_AccessDenied = 3
        };

        /// <summary>
        /// Flags are single bits, so they combine by OR; limited discoverable plus
        /// classic-not-supported gives 0x01 | 0x04 = 0x05.
        /// </summary>
        private enum BluetoothLEAdvertisementFlags : uint
        {
            BluetoothLEAdvertisementFlags_None = 0,
            BluetoothLEAdvertisementFlags_LimitedDiscoverableMode = 0x01,
            BluetoothLEAdvertisementFlags_GeneralDiscoverableMode = 0x02,
            BluetoothLEAdvertisementFlags_ClassicNotSupported = 0x04,
            BluetoothLEAdvertisementFlags_DualModeControllerCapable = 0x08,
            BluetoothLEAdvertisementFlags_DualModeHostCapable = 0x10
        };

        private enum BluetoothLEAdvertisementType : uint
        {
            /// <summary>
            /// Values are explicit from 0 to 5.
            /// </summary>
            BluetoothLEAdvertisementType_ConnectableUndirected = 0,
            BluetoothLEAdvertisementType_ConnectableDirected = 1,
            BluetoothLEAdvertisementType_ScannableUndirected = 2,
            BluetoothLEAdvertisementType_NonConnectableUndirected = 3,
            BluetoothLEAdvertisementType_ScanResponse = 4,
            BluetoothLEAdvertisementType_Extended = 5
        };

        private enum BluetoothLEAdvertisementWatcherStatus : uint
        {
            /// <summary>
            /// Watcher states in lifecycle order, from created 0 to aborted 4.
            /// </summary>
            BluetoothLEAdvertisementWatcherStatus_Created = 0,
            BluetoothLEAdvertisementWatcherStatus_Started = 1,
            BluetoothLEAdvertisementWatcherStatus_Stopping = 2,
            BluetoothLEAdvertisementWatcherStatus_Stopped = 3,
            BluetoothLEAdvertisementWatcherStatus_Aborted = 4
        };

        private enum BluetoothLEAdvertisementPublisherStatus : uint
        {
            /// <summary>
            /// The publisher adds a waiting state at 1, so its later values are one higher than the
            /// watcher's.
            /// </summary>
            BluetoothLEAdvertisementPublisherStatus_Created = 0,
            BluetoothLEAdvertisementPublisherStatus_Waiting = 1,
            BluetoothLEAdvertisementPublisherStatus_Started = 2,
            BluetoothLEAdvertisementPublisherStatus_Stopping = 3,
            BluetoothLEAdvertisementPublisherStatus_Stopped = 4,
            BluetoothLEAdvertisementPublisherStatus_Aborted = 5
        };

        private enum BluetoothLEScanningMode : uint
        {
            BluetoothLEScanningMode_Passive = 0,
            BluetoothLEScanningMode_Active = 1
        };

        private enum BluetoothMajorClass : uint
        {
            /// <summary>
            /// Explicit major class numbers from 0 to 9.
            /// </summary>
            BluetoothMajorClass_Miscellaneous = 0,
            BluetoothMajorClass_Computer = 1,
            BluetoothMajorClass_Phone = 2,
            BluetoothMajorClass_NetworkAccessPoint = 3,
            BluetoothMajorClass_AudioVideo = 4,
            BluetoothMajorClass_Peripheral = 5,
            BluetoothMajorClass_Imaging = 6,
            BluetoothMajorClass_Wearable = 7,
            BluetoothMajorClass_Toy = 8,
            BluetoothMajorClass_Health = 9
        };

        /// <summary>
        /// No underlying type or access modifier is given, so this is an int enumeration private to
        /// wclMicrosoft.
        /// </summary>
        enum BTH_RADIO_STATE
        {
            /// <summary>
            /// Explicit states from 0 to 5; the pending values sit between the settled on and off
            /// states.
            /// </summary>
            RADIO_STATE_UNKNOWN = 0,
            RADIO_ON_PENDING = 1,
            RADIO_ON = 2,
            RADIO_OFF_PENDING = 3,
            RADIO_OFF = 4,
            RADIO_DISABLED_BY_POLICY = 5
        };
    } // class wclMicrosoft
} // namespace soldeTix
