/*
 * Declares the Windows Bluetooth constants this partial class works with, a set of guarded
 * wrappers over Bluetooth API delegates, and a translator from Windows error codes to the
 * library's own error numbers. Each wrapper checks whether its matching underscore-prefixed
 * delegate field is set. If it is, the wrapper passes every argument through unchanged and returns
 * the callee's result. If not, it zeroes any out parameter and reports failure in the shape its
 * return type needs. Handle and most bool wrappers give IntPtr.Zero or false and put error 1
 * through wclWinAPI.SetLastError, uint wrappers return 1, and int (HRESULT) GATT wrappers return
 * wclHelpers.HResultFromWin32(1).
 */
using System;
using System.Runtime.InteropServices;


using wclCommon;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {
    /// <summary>
    /// Fully namespace-qualified Windows Runtime class names for the advertisement, device, adapter
    /// and GATT server types; the string must match the runtime class name exactly, so any typo
    /// makes the name-based lookup fail.
    /// </summary>
    private const string BluetoothLEAdvertisementWatcherName = "Windows.Devices.Bluetooth.Advertisement.BluetoothLEAdvertisementWatcher";

    private const string BluetoothLEDeviceName = "Windows.Devices.Bluetooth.BluetoothLEDevice";

    private const string BluetoothLEAdvertisementPublisherName = "Windows.Devices.Bluetooth.Advertisement.BluetoothLEAdvertisementPublisher";

    private const string BluetoothLEManufacturerDataName = "Windows.Devices.Bluetooth.Advertisement.BluetoothLEManufacturerData";

    private const string BluetoothLEAdvertisementDataSectionName = "Windows.Devices.Bluetooth.Advertisement.BluetoothLEAdvertisementDataSection";

    private const string BluetoothDeviceName = "Windows.Devices.Bluetooth.BluetoothDevice";

    private const string BluetoothAdapterName = "Windows.Devices.Bluetooth.BluetoothAdapter";

    private const string GattServiceProviderName = "Windows.Devices.Bluetooth.GenericAttributeProfile.GattServiceProvider";

    private const string GattServiceProviderAdvertisingParametersName = "Windows.Devices.Bluetooth.GenericAttributeProfile.GattServiceProviderAdvertisingParameters";

    private const string GattLocalCharacteristicParametersName = "Windows.Devices.Bluetooth.GenericAttributeProfile.GattLocalCharacteristicParameters";

    private const string GattPresentationFormatName = "Windows.Devices.Bluetooth.GenericAttributeProfile.GattPresentationFormat";

    private const string GattLocalDescriptorParametersName = "Windows.Devices.Bluetooth.GenericAttributeProfile.GattLocalDescriptorParameters";

    private const string GattProtocolErrorName = "Windows.Devices.Bluetooth.GenericAttributeProfile.GattProtocolError";

    private const string GattReliableWriteTransactionName = "Windows.Devices.Bluetooth.GenericAttributeProfile.GattReliableWriteTransaction";

    private const string BluetoothLEPreferredConnectionParametersName = "Windows.Devices.Bluetooth.BluetoothLEPreferredConnectionParameters";

    /// <summary>
    /// Bluetooth device names are at most 248 bytes, so both name-size limits hold the same value
    /// and a byte type is enough for them.
    /// </summary>
    private const byte BLUETOOTH_MAX_NAME_SIZE = 248;
    private const byte BTH_MAX_NAME_SIZE = 248;
    private const byte BTH_MAX_PIN_SIZE = 16;

    /// <summary>
    /// The Bluetooth address family and protocol family share the value 32, as in Winsock, so
    /// either may be passed where a socket family is expected.
    /// </summary>
    private const byte AF_BTH = 32;
    private const byte PF_BTH = 32;
    private const byte NS_BTH = 16;

    /// <summary>
    /// RFCOMM uses 3 both as the socket protocol number and as the option level for socket options.
    /// </summary>
    private const ushort BTHPROTO_RFCOMM = 3;
    private const ushort SOL_RFCOMM = 3;

    /// <summary>
    /// The option is written as a signed int; -2147483647 is the two's-complement form of
    /// 0x80000001, which keeps the high bit set while fitting the int parameter of socket option
    /// calls.
    /// </summary>
    private const int SO_BTH_AUTHENTICATE = -2147483647;
    private const int SO_BTH_ENCRYPT = 2;

    /// <summary>
    /// Single-bit Winsock lookup control flags; callers combine them with bitwise OR, so each must
    /// stay a distinct power of two.
    /// </summary>
    private const uint LUP_CONTAINERS = 0x0002;
    private const uint LUP_RETURN_NAME = 0x0010;
    private const uint LUP_RETURN_TYPE = 0x0020;
    private const uint LUP_RETURN_COMMENT = 0x0080;
    private const uint LUP_RETURN_ADDR = 0x0100;
    private const uint LUP_RETURN_BLOB = 0x0200;
    private const uint LUP_FLUSHCACHE = 0x1000;
    private const uint LUP_RES_SERVICE = 0x8000;

    /// <summary>
    /// These follow the Windows CTL_CODE layout with device type 0x41 in the upper word and the
    /// function number shifted left by two; for example 0x00410004 is function 1 and 0x00410014 is
    /// function 5.
    /// </summary>
    private const uint IOCTL_BTH_GET_LOCAL_INFO = 0x00410000;
    private const uint IOCTL_BTH_GET_RADIO_INFO = 0x00410004;
    private const uint IOCTL_BTH_GET_DEVICE_INFO = 0x00410008;
    private const uint IOCTL_BTH_DISCONNECT_DEVICE = 0x0041000C;
    private const uint IOCTL_BTH_GET_DEVICE_RSSI = 0x00410014;

    /// <summary>
    /// Extended inquiry response record controls and the vendor HCI command continue the same
    /// layout, with functions 0x10 to 0x14 giving 0x00410040 through 0x00410050.
    /// </summary>
    private const uint IOCTL_BTH_EIR_GET_RECORDS = 0x00410040;
    private const uint IOCTL_BTH_EIR_SUBMIT_RECORD = 0x00410044;
    private const uint IOCTL_BTH_EIR_UPDATE_RECORD = 0x00410048;
    private const uint IOCTL_BTH_EIR_REMOVE_RECORD = 0x0041004C;
    private const uint IOCTL_BTH_HCI_VENDOR_COMMAND = 0x00410050;

    /// <summary>
    /// The SDP controls use a separate function range starting at 0x80, so 0x00410200 is function
    /// 0x80 and each next control adds 4.
    /// </summary>
    private const uint IOCTL_BTH_SDP_CONNECT = 0x00410200;
    private const uint IOCTL_BTH_SDP_DISCONNECT = 0x00410204;
    private const uint IOCTL_BTH_SDP_SERVICE_SEARCH = 0x00410208;
    private const uint IOCTL_BTH_SDP_ATTRIBUTE_SEARCH = 0x0041020C;
    private const uint IOCTL_BTH_SDP_SERVICE_ATTRIBUTE_SEARCH = 0x00410210;
    private const uint IOCTL_BTH_SDP_SUBMIT_RECORD = 0x00410214;
    private const uint IOCTL_BTH_SDP_REMOVE_RECORD = 0x00410218;

    /// <summary>
    /// Codes with the WCL_ prefix are defined locally rather than taken from the standard names
    /// above; they share the 0x0041 upper word, but their function numbers lie outside the ranges
    /// above.
    /// </summary>
    private const uint WCL_IOCTL_BTH_SET_LOCAL_NAME = 0x00411008;
    private const uint WCL_IOCTL_BTH_SET_CONNECTABLE_DISCOVERABLE = 0x00411020;
    private const uint WCL_IOCTL_BTH_DISCONNECT_LE_DEVICE = 0x004100D8;
    private const uint WCL_IOCTL_BTH_SET_RADIO_STATE = 0x00411184;

    /// <summary>
    /// These two codes carry 0x0022 in the upper word instead of 0x0041, so they target a different
    /// device type from every other control code here.
    /// </summary>
    private const uint WCL_IOCTL_BTH_SET_LOCAL_NAME_XP = 0x00220FD4;
    private const uint WCL_IOCTL_BTH_GET_LOCAL_INFO_XP = 0x00220FD8;

    /// <summary>
    /// Bit flags for an SDP connect request; they can be combined, as 0x0003 for both.
    /// </summary>
    private const uint SDP_CONNECT_CACHE = 0x0001;
    private const uint SDP_CONNECT_ALLOW_PIN = 0x0002;

    /// <summary>
    /// SDP request timeouts in seconds: 0 selects the default, otherwise a value should lie between
    /// 10 and 45.
    /// </summary>
    private const byte SDP_REQUEST_TO_DEFAULT = 0;
    private const byte SDP_REQUEST_TO_MIN = 10;
    private const byte SDP_REQUEST_TO_MAX = 45;

    /// <summary>
    /// Single-bit device flags that may appear together in one flags word; BR is bit 14 and the LE
    /// flags run from bit 15 to bit 20 in order.
    /// </summary>
    private const uint BDIF_BR = 0x00004000;
    private const uint BDIF_LE = 0x00008000;
    private const uint BDIF_LE_PAIRED = 0x00010000;
    private const uint BDIF_LE_PERSONAL = 0x00020000;
    private const uint BDIF_LE_MITM_PROTECTED = 0x00040000;
    private const uint BDIF_LE_PRIVACY_ENABLED = 0x00080000;
    private const uint BDIF_LE_RANDOM_ADDRESS_TYPE = 0x00100000;

    /// <summary>
    /// All bits set marks the "any port" value, asking the stack to choose a channel instead of a
    /// fixed one.
    /// </summary>
    private const uint BT_PORT_ANY = 0xFFFFFFFF;

    /// <summary>
    /// Values for the dwServiceFlags argument of BluetoothSetServiceState below: 0 turns a service
    /// off and 1 turns it on.
    /// </summary>
    private const uint BLUETOOTH_SERVICE_DISABLE = 0x00000000;
    private const uint BLUETOOTH_SERVICE_ENABLE = 0x00000001;

    /// <summary>
    /// GATT call flags, each a separate bit so they can be combined into the Flags argument of the
    /// GATT wrappers; NONE is the zero value meaning no options.
    /// </summary>
    private const uint BLUETOOTH_GATT_FLAG_NONE = 0x00000000;
    private const uint BLUETOOTH_GATT_FLAG_CONNECTION_ENCRYPTED = 0x00000001;
    private const uint BLUETOOTH_GATT_FLAG_CONNECTION_AUTHENTICATED = 0x00000002;
    private const uint BLUETOOTH_GATT_FLAG_FORCE_READ_FROM_DEVICE = 0x00000004;
    private const uint BLUETOOTH_GATT_FLAG_FORCE_READ_FROM_CACHE = 0x00000008;
    private const uint BLUETOOTH_GATT_FLAG_SIGNED_WRITE = 0x00000010;
    private const uint BLUETOOTH_GATT_FLAG_WRITE_WITHOUT_RESPONSE = 0x00000020;
    private const uint BLUETOOTH_GATT_FLAG_RETURN_ALL = 0x00000040;

    /// <summary>
    /// Base value for ATT protocol errors; OR-ing in a Bluetooth ATT error code gives the full
    /// value, for example base | 0x01 = 0x80650001 for an invalid handle.
    /// </summary>
    private const uint WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE = 0x80650000;

    private const uint E_BLUETOOTH_ATT_INVALID_HANDLE = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x01;
    private const uint E_BLUETOOTH_ATT_READ_NOT_PERMITTED = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x02;
    private const uint E_BLUETOOTH_ATT_WRITE_NOT_PERMITTED = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x03;
    private const uint E_BLUETOOTH_ATT_INVALID_PDU = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x04;
    private const uint E_BLUETOOTH_ATT_INSUFFICIENT_AUTHENTICATION = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x05;
    private const uint E_BLUETOOTH_ATT_REQUEST_NOT_SUPPORTED = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x06;
    private const uint E_BLUETOOTH_ATT_INVALID_OFFSET = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x07;
    private const uint E_BLUETOOTH_ATT_INSUFFICIENT_AUTHORIZATION = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x08;
    private const uint E_BLUETOOTH_ATT_PREPARE_QUEUE_FULL = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x09;
    private const uint E_BLUETOOTH_ATT_ATTRIBUTE_NOT_FOUND = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x0A;
    private const uint E_BLUETOOTH_ATT_ATTRIBUTE_NOT_LONG = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x0B;
    private const uint E_BLUETOOTH_ATT_INSUFFICIENT_ENCRYPTION_KEY_SIZE = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x0C;
    private const uint E_BLUETOOTH_ATT_INVALID_ATTRIBUTE_VALUE_LENGTH = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x0D;
    private const uint E_BLUETOOTH_ATT_UNLIKELY = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x0E;
    private const uint E_BLUETOOTH_ATT_INSUFFICIENT_ENCRYPTION = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x0F;
    private const uint E_BLUETOOTH_ATT_UNSUPPORTED_GROUP_TYPE = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x10;
    private const uint E_BLUETOOTH_ATT_INSUFFICIENT_RESOURCES = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x11;
    /// <summary>
    /// 0x81 and 0x1000 fall outside the ATT codes listed above and mark a generic protocol error
    /// and an unknown error.
    /// </summary>
    private const uint E_BLUETOOTH_ATT_PROTOCOL_ERROR = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x81;
    private const uint E_BLUETOOTH_ATT_UNKNOWN_ERROR = WCL_E_BLUETOOTH_ATT_PROTOCOL_ERROR_BASE | 0x1000;

    /// <summary>
    /// HCI link types: ACL for data links and SCO for synchronous voice links.
    /// </summary>
    private const byte HCI_CONNECTION_TYPE_ACL = 0x1;
    private const byte HCI_CONNECTION_TYPE_SCO = 0x2;

    /// <summary>
    /// Name reported for this Bluetooth API back end.
    /// </summary>
    private const string WCL_MICROSOFT_API_NAME = "Microsoft";

    /// <summary>
    /// SDP data element size indexes as defined by the Bluetooth SDP format: 0 to 4 give fixed
    /// sizes of 1 to 16 bytes, while 5 to 7 mean the element carries its own length in 1, 2 or 4
    /// following bytes.
    /// </summary>
    private const byte WCL_SDP_SIZE_INDEX_1_BYTE = 0;
    private const byte WCL_SDP_SIZE_INDEX_2_BYTES = 1;
    private const byte WCL_SDP_SIZE_INDEX_4_BYTES = 2;
    private const byte WCL_SDP_SIZE_INDEX_8_BYTES = 3;
    private const byte WCL_SDP_SIZE_INDEX_16_BYTES = 4;
    private const byte WCL_SDP_SIZE_INDEX_ADD_1_BYTE = 5;
    private const byte WCL_SDP_SIZE_INDEX_ADD_2_BYTES = 6;
    private const byte WCL_SDP_SIZE_INDEX_ADD_4_BYTES = 7;
    /// <summary>
    /// An SDP element header byte keeps the size index in the low three bits and the type in the
    /// upper five bits, so these two masks split it apart.
    /// </summary>
    private const byte WCL_SDP_SIZE_INDEX_MASK = 0x07;
    private const byte WCL_SDP_TYPE_MASK = 0xF8;
    private const byte WCL_SDP_TYPE_UINT = 1;
    private const byte WCL_SDP_TYPE_SEQUENCE = 6;
    /// <summary>
    /// 0x09 is type 1 (unsigned integer) shifted left by three, OR size index 1 (2 bytes): 0x08 |
    /// 0x01, the header of a 16-bit attribute ID.
    /// </summary>
    private const byte WCL_SDP_ATTRIBUTE_BYTE = 0x09;
    /// <summary>
    /// Sequence headers: type 6 shifted left by three is 0x30; with size index 5 this gives 0x35 (a
    /// 1-byte length follows) and with 6 it gives 0x36 (a 2-byte length follows).
    /// </summary>
    private const byte WCL_SDP_SEQUENCE_35_BYTE = 0x35;
    private const byte WCL_SDP_SEQUENCE_36_BYTE = 0x36;
    /// <summary>
    /// Base attribute ID for the default language; the language-dependent string attributes are
    /// found at this base plus a fixed offset.
    /// </summary>
    private const ushort WCL_SDP_DEFAULT_BASE_LANGUAGE = 0x100;

    /// <summary>
    /// Offsets from a language base for the service name, the description and the provider name
    /// strings.
    /// </summary>
    private const ushort WCL_STRING_NAME_OFFSET = 0;
    private const ushort WCL_STRING_DESCRIPTION_OFFSET = 1;
    private const ushort WCL_STRING_PROVIDER_NAME_OFFSET = 2;
    /// <summary>
    /// English is packed as the two ASCII letters of its ISO 639 code in one 16-bit value, and 106
    /// is the IANA character set number for UTF-8.
    /// </summary>
    private const ushort WCL_SDP_LANGUAGE_EN_US = 0x656e;
    private const ushort WCL_SDP_ENCODING_UTF_8 = 106;

    /// <summary>
    /// With the default base 0x100, the name, description and provider name attribute IDs come to
    /// 0x0100, 0x0101 and 0x0102.
    /// </summary>
    private const ushort WCL_SDP_ATTRIB_SERVICE_NAME = WCL_SDP_DEFAULT_BASE_LANGUAGE + WCL_STRING_NAME_OFFSET;
    private const ushort WCL_SDP_ATTRIB_SERVICE_DESCRIPTION = WCL_SDP_DEFAULT_BASE_LANGUAGE + WCL_STRING_DESCRIPTION_OFFSET;
    private const ushort WCL_SDP_ATTRIB_PROVIDER_NAME = WCL_SDP_DEFAULT_BASE_LANGUAGE + WCL_STRING_PROVIDER_NAME_OFFSET;

    /// <summary>
    /// Universal SDP attribute IDs for the record handle, the class ID list, the protocol
    /// descriptor list, the language base list and the profile descriptor list.
    /// </summary>
    private const ushort WCL_SDP_ATTRIB_RECORD_HANDLE = 0x0000;
    private const ushort WCL_SDP_ATTRIB_CLASS_ID_LIST = 0x0001;
    private const ushort WCL_SDP_ATTRIB_PROTOCOL_DESCRIPTOR_LIST = 0x0004;
    private const ushort WCL_SDP_ATTRIB_LANG_BASE_ATTRIB_ID_LIST = 0x0006;
    private const ushort WCL_SDP_ATTRIB_PROFILE_DESCRIPTOR_LIST = 0x0009;

    /// <summary>
    /// Distinct command codes from 0 to 15, where 0 means no command; any new command needs a value
    /// not already used here.
    /// </summary>
    private const byte WCL_WRT_GATT_CMD_NONE = 0;
    private const byte WCL_WRT_GATT_CMD_TERMINATE = 1;
    private const byte WCL_WRT_GATT_CMD_READ_SERVICES = 2;
    private const byte WCL_WRT_GATT_CMD_READ_INCLUDED_SERVICES = 3;
    private const byte WCL_WRT_GATT_CMD_READ_CHARACTERISITCS = 4;
    private const byte WCL_WRT_GATT_CMD_READ_CHARACTERISTIC_VALUE = 5;
    private const byte WCL_WRT_GATT_CMD_WRITE_CHARACTERISTIC_VALUE = 6;
    private const byte WCL_WRT_GATT_CMD_SUBSCRIBE = 7;
    private const byte WCL_WRT_GATT_CMD_UNSUBSCRIBE = 8;
    private const byte WCL_WRT_GATT_CMD_READ_DESCRIPTORS = 9;
    private const byte WCL_WRT_GATT_CMD_READ_DESCRIPTOR_VALUE = 10;
    private const byte WCL_WRT_GATT_CMD_WRITE_DESCRIPTOR_VALUE = 11;
    private const byte WCL_WRT_GATT_CMD_GET_CONNECTION_PARAMS = 12;
    private const byte WCL_WRT_GATT_CMD_SET_CONNECTION_PARAMS_BY_TYPE = 13;
    private const byte WCL_WRT_GATT_CMD_SET_CONNECTION_PARAMS_BY_VALUE = 14;
    private const byte WCL_WRT_GATT_CMD_GET_MAX_PDU_SIZE = 15;

    #region Library helpers

    /// <summary>
    /// Returns a radio search handle from the delegate, or IntPtr.Zero when the delegate is null.
    /// </summary>
    private static nint BluetoothFindFirstRadio(ref BLUETOOTH_FIND_RADIO_PARAMS pbtfrp, out nint phRadio )
    {
      if ( _BluetoothFindFirstRadio != null )
      {
        return _BluetoothFindFirstRadio( ref pbtfrp, out phRadio );
      }
      else
      {
        // The out handle must be assigned on every path, so it is zeroed to keep callers from
        // closing a garbage handle.
        phRadio = IntPtr.Zero;
        // not implemented 
        wclWinAPI.SetLastError( 1 ); 
        return IntPtr.Zero;
      }
    }

    /// <summary>
    /// A null delegate gives false together with error 1, matching how the native call reports
    /// failure.
    /// </summary>
    private static bool BluetoothFindRadioClose( nint hFind )
    {
      if ( _BluetoothFindRadioClose != null )
      {
        return _BluetoothFindRadioClose( hFind );
      }
      else
      {
        // not implemented 
        wclWinAPI.SetLastError( 1 );
        return false;
      }
    }

    /// <summary>
    /// The uint wrappers report failure by returning 1, the value that wclDecodeMicrosoftError maps
    /// through its ERROR_INVALID_FUNCTION case, rather than by setting the last error.
    /// </summary>
    private static uint BluetoothGetRadioInfo( nint hRadio, ref BLUETOOTH_RADIO_INFO pRadioInfo )
    {
      if ( _BluetoothGetRadioInfo != null ) 
      {
        return _BluetoothGetRadioInfo( hRadio, ref pRadioInfo );
      }
      else
      {
        // not implemented 
        return 1;
      }
    }

    /// <summary>
    /// Unlike most bool wrappers, this one does not set the last error when the delegate is null,
    /// so false alone cannot tell "not connectable" apart from "no delegate".
    /// </summary>
    private static bool BluetoothIsConnectable( nint hRadio )
    {
      if ( _BluetoothIsConnectable != null ) 
      {
        return _BluetoothIsConnectable( hRadio );
      }
      else
      {
        // not implemented 
        return false;
      }
    }

    /// <summary>
    /// Same as the connectable check: false from a null delegate leaves the last error untouched.
    /// </summary>
    private static bool BluetoothIsDiscoverable( nint hRadio )
    {
      if ( _BluetoothIsDiscoverable != null ) 
      {
        return _BluetoothIsDiscoverable( hRadio );
      }
      else
      {
        // not implemented 
        return false;
      }
    }

    /// <summary>
    /// Failure sets error 1, so the caller can tell the call failed from the last error and not
    /// just from the false result.
    /// </summary>
    private static bool BluetoothEnableIncomingConnections( nint hRadio, bool fEnabled )
    {
      if ( _BluetoothEnableIncomingConnections != null ) 
      {
        return _BluetoothEnableIncomingConnections( hRadio, fEnabled );
      }
      else
      {
        // not implemented 
        wclWinAPI.SetLastError( 1 );
        return false;
      }
    }

    /// <summary>
    /// Same failure pattern as the incoming-connections wrapper above.
    /// </summary>
    private static bool BluetoothEnableDiscovery( nint hRadio, bool fEnabled )
    {
      if ( _BluetoothEnableDiscovery != null )
      {
        return _BluetoothEnableDiscovery( hRadio, fEnabled );
      }
      else
      {
        wclWinAPI.SetLastError( 1 );
        return false;
      }
    }

    /// <summary>
    /// The device info structure is passed by ref so the first found device is written into the
    /// caller's copy; a zero handle means no search was started.
    /// </summary>
    private static nint BluetoothFindFirstDevice( ref BLUETOOTH_DEVICE_SEARCH_PARAMS pbtsp,
      ref BLUETOOTH_DEVICE_INFO pbtdi )
    {
      if ( _BluetoothFindFirstDevice != null )
      {
        return _BluetoothFindFirstDevice( ref pbtsp, ref pbtdi );
      }
      else
      {
        wclWinAPI.SetLastError( 1 );
        return IntPtr.Zero;
      }
    }

    /// <summary>
    /// Fills pbtdi with the next device; false means either the end of the list or a failure, and
    /// the last error tells which.
    /// </summary>
    private static bool BluetoothFindNextDevice( nint hFind, ref BLUETOOTH_DEVICE_INFO pbtdi )
    {
      if ( _BluetoothFindNextDevice != null )
      {
        return _BluetoothFindNextDevice( hFind, ref pbtdi );
      }
      else
      {
        wclWinAPI.SetLastError( 1 );
        return false;
      }
    }

    /// <summary>
    /// Closes the handle from BluetoothFindFirstDevice; the null-delegate path reports failure with
    /// error 1.
    /// </summary>
    private static bool BluetoothFindDeviceClose( nint hFind )
    {
      if ( _BluetoothFindDeviceClose != null )
      {
        return _BluetoothFindDeviceClose( hFind );
      }
      else
      {
        wclWinAPI.SetLastError( 1 );
        return false;
      }
    }

    /// <summary>
    /// The device info is passed by ref so the callee can fill it in; on a null delegate the
    /// structure is left unchanged and 1 is returned.
    /// </summary>
    private static uint BluetoothGetDeviceInfo( nint hRadio, ref BLUETOOTH_DEVICE_INFO pbtdi )
    {
      if ( _BluetoothGetDeviceInfo != null )
      {
        return _BluetoothGetDeviceInfo( hRadio, ref pbtdi );
      }
      else
      {
        // not implemented 
        return 1;
      }
    }

    /// <summary>
    /// The address goes by ref to match the native pointer parameter; nothing is written back on
    /// the null-delegate path.
    /// </summary>
    private static uint BluetoothRemoveDevice( ref BLUETOOTH_ADDRESS pAddress )
    {
      if ( _BluetoothRemoveDevice != null )
      {
        return _BluetoothRemoveDevice( ref pAddress );
      }
      else
      {
        // not implemented 
        return 1;
      }
    }

    /// <summary>
    /// The device info pointer is passed raw; the returned registration handle is needed later by
    /// BluetoothUnregisterAuthentication, and it is zero whenever 1 is returned because the
    /// delegate is null.
    /// </summary>
    private static uint BluetoothRegisterForAuthentication( nint pbtdi, out nint phRegHandle,
      PFN_AUTHENTICATION_CALLBACK pfnCallback, nint pvParam )
    {
      if ( _BluetoothRegisterForAuthentication != null )
      {
        return _BluetoothRegisterForAuthentication( pbtdi, out phRegHandle, pfnCallback, pvParam );
      }
      else
      {
        phRegHandle = IntPtr.Zero;
        // not implemented 
        return 1;
      }
    }

    /// <summary>
    /// Extended form with the Ex callback type; on the null-delegate path its out handle is zeroed
    /// the same way.
    /// </summary>
    private static uint BluetoothRegisterForAuthenticationEx( nint pbtdiIn, out nint phRegHandleOut,
      PFN_AUTHENTICATION_CALLBACK_EX pfnCallbackIn, nint pvParam )
    {
      if ( _BluetoothRegisterForAuthenticationEx != null )
      {
        return _BluetoothRegisterForAuthenticationEx( pbtdiIn, out phRegHandleOut, pfnCallbackIn, pvParam );
      }
      else
      {
        phRegHandleOut = IntPtr.Zero;
        // not implemented
        return 1;
      }
    }

    /// <summary>
    /// Releases a handle from either registration wrapper; a null delegate gives false with error
    /// 1.
    /// </summary>
    private static bool BluetoothUnregisterAuthentication( nint hRegHandle )
    {
      if ( _BluetoothUnregisterAuthentication != null )
      {
        return _BluetoothUnregisterAuthentication( hRegHandle );
      }
      else
      {
        // not implemented
        wclWinAPI.SetLastError( 1 );
        return false;
      }
    }

    /// <summary>
    /// The passkey is sent as a string together with an explicit length; a null delegate gives 1
    /// without touching the device info.
    /// </summary>
    private static uint BluetoothAuthenticateDevice( nint hwndParent, nint hRadio, ref BLUETOOTH_DEVICE_INFO pbtbi,
      string pszPasskey, uint ulPasskeyLength )
    {
      if ( _BluetoothAuthenticateDevice != null )
      {
        return _BluetoothAuthenticateDevice( hwndParent, hRadio, ref pbtbi, pszPasskey, ulPasskeyLength );
      }
      else
      {
        return 1;
      }
    }

    /// <summary>
    /// Takes an authentication requirement value and a raw out-of-band data pointer instead of a
    /// passkey.
    /// </summary>
    private static uint BluetoothAuthenticateDeviceEx( nint hwndParentIn, nint hRadioIn,
      ref BLUETOOTH_DEVICE_INFO pbtdiInout, nint pbtOobData, BLUETOOTH_AUTHENTICATION_REQUIREMENTS authenticationRequirement )
    {
      if ( _BluetoothAuthenticateDeviceEx != null )
      {
        return _BluetoothAuthenticateDeviceEx( hwndParentIn, hRadioIn, ref pbtdiInout, pbtOobData, authenticationRequirement );
      }
      else
      {
        // not implemented
        return 1;
      }
    }

    /// <summary>
    /// Answers a pending authentication request with a passkey for the given device.
    /// </summary>
    private static uint BluetoothSendAuthenticationResponse( nint hRadio, ref BLUETOOTH_DEVICE_INFO pbtdi,
      string pszPasskey )
    {
      if ( _BluetoothSendAuthenticationResponse != null )
      {
        return _BluetoothSendAuthenticationResponse( hRadio, ref pbtdi, pszPasskey );
      }
      else
      {
        // not implemented
        return 1;
      }
    }

    /// <summary>
    /// Extended response form that takes a pointer to a prepared response structure.
    /// </summary>
    private static uint BluetoothSendAuthenticationResponseEx( nint hRadioIn, nint pauthResponse )
    {
      if ( _BluetoothSendAuthenticationResponseEx != null )
      {
        return _BluetoothSendAuthenticationResponseEx( hRadioIn, pauthResponse );
      }
      else
      {
        // not implemented
        return 1;
      }
    }

    /// <summary>
    /// dwServiceFlags should be one of the service disable or enable values declared above.
    /// </summary>
    private static uint BluetoothSetServiceState( nint hRadio, ref BLUETOOTH_DEVICE_INFO pbtdi,
      Guid pGuidService, uint dwServiceFlags )
    {
      if ( _BluetoothSetServiceState != null )
      {
        return _BluetoothSetServiceState( hRadio, ref pbtdi, pGuidService, dwServiceFlags );
      }
      else
      {
        // not implemented
        return 1;
      }
    }

    /// <summary>
    /// Sets connectable and discoverable in one call; like the query wrappers, the null path
    /// returns false without setting the last error.
    /// </summary>
    private static bool BthpEnableConnectableAndDiscoverable( nint hRadio, bool Connectable, bool Discoverable )
    {
      if ( _BthpEnableConnectableAndDiscoverable != null )
      {
        return _BthpEnableConnectableAndDiscoverable( hRadio, Connectable, Discoverable );
      }
      else
      {
        // not implemented
        return false;
      }
    }

    /// <summary>
    /// GATT wrappers return an int HRESULT, so their null-delegate path wraps Win32 error 1 through
    /// wclHelpers.HResultFromWin32 instead of returning a bare 1.
    /// </summary>
    private static int BluetoothGATTAbortReliableWrite( nint hDevice, ulong ReliableWriteContext, uint Flags )
    {
      if ( _BluetoothGATTAbortReliableWrite != null )
      {
        return _BluetoothGATTAbortReliableWrite( hDevice, ReliableWriteContext, Flags );
      }
      else
      {
        return wclHelpers.HResultFromWin32( 1 ); 
      }
    }

    /// <summary>
    /// A zero context is written on failure so a caller never passes an uninitialized context to
    /// the end or abort wrappers.
    /// </summary>
    private static int BluetoothGATTBeginReliableWrite( nint hDevice, out ulong ReliableWriteContext, uint Flags )
    {
      if ( _BluetoothGATTBeginReliableWrite != null )
      {
        return _BluetoothGATTBeginReliableWrite( hDevice, out ReliableWriteContext, Flags );
      }
      else
      {
        ReliableWriteContext = 0;
        return wclHelpers.HResultFromWin32( 1 );
      }
    }

    /// <summary>
    /// Commits the writes queued under the context obtained from BluetoothGATTBeginReliableWrite.
    /// </summary>
    private static int BluetoothGATTEndReliableWrite( nint hDevice, ulong ReliableWriteContext, uint Flags )
    {
      if ( _BluetoothGATTEndReliableWrite != null )
      {
        return _BluetoothGATTEndReliableWrite( hDevice, ReliableWriteContext, Flags );
      }
      else
      {
        return wclHelpers.HResultFromWin32( 1 );
      }
    }

    /// <summary>
    /// The caller supplies the array and its capacity; on the null-delegate path the actual count
    /// is 0, so a loop over the returned entries does nothing.
    /// </summary>
    private static int BluetoothGATTGetCharacteristics( nint hDevice, ref BTH_LE_GATT_SERVICE Service, ushort CharacteristicsBufferCount,
      BTH_LE_GATT_CHARACTERISTIC[] CharacteristicsBuffer, out ushort CharacteristicsBufferActual, uint Flags )
    {
      if ( _BluetoothGATTGetCharacteristics != null )
      {
        return _BluetoothGATTGetCharacteristics( hDevice, ref Service, CharacteristicsBufferCount, 
          CharacteristicsBuffer, out CharacteristicsBufferActual, Flags );
      }
      else
      {
        CharacteristicsBufferActual = 0;
        return wclHelpers.HResultFromWin32( 1 );
      }
    }

    /// <summary>
    /// Same buffer, capacity and actual-count contract as the characteristic wrapper, with 0
    /// returned on failure.
    /// </summary>
    private static int BluetoothGATTGetServices( nint hDevice, ushort ServicesBufferCount, BTH_LE_GATT_SERVICE[] ServicesBuffer,
      out ushort ServicesBufferActual, uint Flags )
    {
      if ( _BluetoothGATTGetServices != null )
      {
        return _BluetoothGATTGetServices( hDevice, ServicesBufferCount, ServicesBuffer, out ServicesBufferActual, Flags );
      }
      else
      {
        ServicesBufferActual = 0;
        return wclHelpers.HResultFromWin32( 1 );
      }
    }

    /// <summary>
    /// Lists services included by ParentService, with the same zero-count failure path.
    /// </summary>
    private static int BluetoothGATTGetIncludedServices( nint hDevice, ref BTH_LE_GATT_SERVICE ParentService,
      ushort IncludedServicesBufferCount, BTH_LE_GATT_SERVICE[] IncludedServicesBuffer, out ushort IncludedServicesBufferActual,
      uint Flags )
    {
      if ( _BluetoothGATTGetIncludedServices != null )
      {
        return _BluetoothGATTGetIncludedServices( hDevice, ref ParentService, IncludedServicesBufferCount,
          IncludedServicesBuffer, out IncludedServicesBufferActual, Flags );
      }
      else
      {
        IncludedServicesBufferActual = 0;
        return wclHelpers.HResultFromWin32( 1 );
      }
    }

    /// <summary>
    /// Lists descriptors of one characteristic into the caller's array, reporting 0 entries on the
    /// null-delegate path.
    /// </summary>
    private static int BluetoothGATTGetDescriptors( nint hDevice, ref BTH_LE_GATT_CHARACTERISTIC Characteristic,
      ushort DescriptorsBufferCount, BTH_LE_GATT_DESCRIPTOR[] DescriptorsBuffer, out ushort DescriptorsBufferActual, uint Flags )
    {
      if ( _BluetoothGATTGetDescriptors != null )
      {
        return _BluetoothGATTGetDescriptors( hDevice, ref Characteristic,
          DescriptorsBufferCount, DescriptorsBuffer, out DescriptorsBufferActual, Flags );
      }
      else
      {
        DescriptorsBufferActual = 0;
        return wclHelpers.HResultFromWin32( 1 );
      }
    }

    /// <summary>
    /// The value buffer is an unmanaged pointer sized by CharacteristicValueDataSize; the required
    /// size comes back in the out parameter and is 0 on the null-delegate path.
    /// </summary>
    private static int BluetoothGATTGetCharacteristicValue( nint hDevice, ref BTH_LE_GATT_CHARACTERISTIC Characteristic,
      uint CharacteristicValueDataSize, nint CharacteristicValue, out ushort CharacteristicValueSizeRequired, uint Flags )
    {
      if ( _BluetoothGATTGetCharacteristicValue != null )
      {
        return _BluetoothGATTGetCharacteristicValue( hDevice, ref Characteristic, CharacteristicValueDataSize,
          CharacteristicValue, out CharacteristicValueSizeRequired, Flags );
      }
      else
      {
        CharacteristicValueSizeRequired = 0;
        return wclHelpers.HResultFromWin32( 1 );
      }
    }

    /// <summary>
    /// Same sized-buffer contract as the characteristic value read, applied to a descriptor.
    /// </summary>
    private static int BluetoothGATTGetDescriptorValue( nint hDevice, ref BTH_LE_GATT_DESCRIPTOR Descriptor,
      uint DescriptorValueDataSize, nint DescriptorValue, out ushort DescriptorValueSizeRequired, uint Flags )
    {
      if ( _BluetoothGATTGetDescriptorValue != null )
      {
        return _BluetoothGATTGetDescriptorValue( hDevice, ref Descriptor, DescriptorValueDataSize,
          DescriptorValue, out DescriptorValueSizeRequired, Flags );
      }
      else
      {
        DescriptorValueSizeRequired = 0;
        return wclHelpers.HResultFromWin32( 1 );
      }
    }

    /// <summary>
    /// ReliableWriteContext ties the write to a transaction from BluetoothGATTBeginReliableWrite.
    /// </summary>
    private static int BluetoothGATTSetCharacteristicValue( nint hDevice, ref BTH_LE_GATT_CHARACTERISTIC Characteristic,
      nint CharacteristicValue, ulong ReliableWriteContext, uint Flags )
    {
      if ( _BluetoothGATTSetCharacteristicValue != null )
      {
        return _BluetoothGATTSetCharacteristicValue( hDevice, ref Characteristic,
          CharacteristicValue, ReliableWriteContext, Flags );
      }
      else
      {
        return wclHelpers.HResultFromWin32( 1 );
      }
    }

    /// <summary>
    /// Writes a descriptor value from an unmanaged buffer.
    /// </summary>
    private static int BluetoothGATTSetDescriptorValue( nint hDevice, ref BTH_LE_GATT_DESCRIPTOR Descriptor,
      nint DescriptorValue, uint Flags )
    {
      if ( _BluetoothGATTSetDescriptorValue != null )
      {
        return _BluetoothGATTSetDescriptorValue( hDevice, ref Descriptor, DescriptorValue, Flags );
      }
      else
      {
        return wclHelpers.HResultFromWin32( 1 );
      }
    }

    /// <summary>
    /// The returned event handle is the one BluetoothGATTUnregisterEvent takes; it is zero when the
    /// delegate is null.
    /// </summary>
    private static int BluetoothGATTRegisterEvent( nint hService, BTH_LE_GATT_EVENT_TYPE EventType,
      ref BLUETOOTH_GATT_VALUE_CHANGED_EVENT_REGISTRATION EventParameterIn, PFNBLUETOOTH_GATT_EVENT_CALLBACK Callback,
      nint CallbackContext, out nint pEventHandle, uint Flags )
    {
      if ( _BluetoothGATTRegisterEvent != null )
      {
        return _BluetoothGATTRegisterEvent( hService, EventType, ref EventParameterIn, Callback, CallbackContext,
          out pEventHandle, Flags );
      }
      else
      {
        pEventHandle = IntPtr.Zero;
        return wclHelpers.HResultFromWin32( 1 );
      }
    }

    /// <summary>
    /// Ends a registration made by BluetoothGATTRegisterEvent.
    /// </summary>
    private static int BluetoothGATTUnregisterEvent( nint EventHandle, uint Flags )
    {
      if ( _BluetoothGATTUnregisterEvent != null )
      {
        return _BluetoothGATTUnregisterEvent( EventHandle, Flags );
      }
      else
      {
        return wclHelpers.HResultFromWin32( 1 );
      }
    }

    /// <summary>
    /// Maps a Windows error value to a library error number; the value may be a plain Win32 code, a
    /// Winsock code, or an HRESULT that wraps a Win32 code.
    /// </summary>
    private static int wclDecodeMicrosoftError( uint Error )
    {
      // An HRESULT in the 0x8007 range carries a Win32 code in its low word, so it is stripped to
      // that word before the switch: 0x80070005 becomes 5 and returns 327721. Other high words,
      // such as the 0x8065 ATT range, are not stripped and fall to the default.
      if ( ( Error & 0xFFFF0000 ) == 0x80070000 )
        Error &= 0xFFFF;

      switch ( Error )
      {
        // Success stays zero, so a zero input always maps to zero.
        case 0: return 0;

        case 0x00000001: return 331785;  // ERROR_INVALID_FUNCTION
        case 0x00000005: return 327721;  // ERROR_ACCESS_DENIED
        case 0x00000016: return 331806;
        case 0x0000001F: return 327847;  // ERROR_GEN_FAILURE
        case 0x00000032: return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;  // ERROR_NOT_SUPPORTED
        case 0x0000003A: return 331807;
        case 0x00000057: return 65536;   // ERROR_INVALID_PARAMETER
        case 0x00000079: return 331795;  // ERROR_SEM_TIMEOUT
        case 0x00000102: return 327712;  // WAIT_TIMEOUT
        case 0x00000103: return 327719;  // ERROR_NO_MORE_ITEMS
        case 0x0000013C: return 327804;
        case 0x0000048F: return 327819;  // ERROR_DEVICE_NOT_CONNECTED
        case 0x00000490: return 327720;  // ERROR_NOT_FOUND
        case 0x000004C7: return 327711;  // ERROR_CANCELLED
        case 0x000004DC: return 327722;  // ERROR_NOT_AUTHENTICATED
        case 0x00000522: return 331808;  // ERROR_PRIVILEGE_NOT_HELD
        case 0x000005AA: return 327808;  // ERROR_NO_SYSTEM_RESOURCES
        case 0x000006F8: return 331805;  // ERROR_INVALID_USER_BUFFER
        // Several Win32 and Winsock codes share one result: 0x5, 0x271D and 0x2726 all give
        // 327721, and 0x102 and 0x274C both give 327712.
        case 0x0000271D: return 327721;  // WSAEACCES
        case 0x00002726: return 327721;  // WSAEINVAL
        case 0x00002740: return 327732;  // WSAEADDRINUSE
        case 0x00002741: return 327733;  // WSAEADDRNOTAVAIL
        case 0x00002742: return 327701;  // WSAENETDOWN
        case 0x00002743: return 327702;  // WSAENETUNREACH
        case 0x00002745: return 327711;  // WSAECONNABORTED
        case 0x00002746: return 327744;  // WSAECONNRESET
        case 0x00002747: return wclErrors.WCL_E_OUT_OF_MEMORY;   // WSAENOBUFS
        case 0x00002748: return 327728;  // WSAEISCONN
        case 0x0000274A: return 327730;  // WSAESHUTDOWN
        case 0x0000274C: return 327712;  // WSAETIMEDOUT
        case 0x0000274D: return 327723;  // WSAECONNREFUSED
        case 0x00002750: return 327745;  // WSAEHOSTDOWN
        case 0x00002775: return 327746;  // WSAEDISCON
        case 0x0000277C: return 327734;  // WSASERVICE_NOT_FOUND

        // Any code not listed, including every value left unstripped above, maps to 327701, the
        // same value returned for WSAENETDOWN.
        default: return 327701;
      }
    }

    #endregion Library helpers
  }
}
