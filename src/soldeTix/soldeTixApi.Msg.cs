/*
 * Defines the exception types and the message objects that carry Bluetooth events, each tagged
 * with a one-byte ID. The IDs are grouped into numbered bands (status, discovery, pairing, GATT
 * client, advertiser, watcher, GATT server, BLE pairing, BLED112, sniffer). A message class passes
 * its fixed ID and the owning soldeTixApi to its base, then stores its event data in read-only
 * fields. GATT server messages may own a connection-parameters object, which they dispose in Free.
 * The read message built with soldeTixApi.baMicrosoft also sets a ManualResetEvent in Free, so a
 * thread waiting on the event is released once the message is freed. The pairing-parameter classes
 * use a reference count and a one-shot signal so that several holders can share one answer object
 * and one event.
 */
namespace soldeTix;

using System;
using System.Threading;
using System.Collections.Concurrent;
using wclCommon;

#region Exceptions

/// <summary>
/// Server-side Bluetooth error, placed beside wclEBluetoothClient under wclEBluetooth; a catch for
/// this type also catches wclEGattServer, which derives from it.
/// </summary>
public class wclEBluetoothServer : wclEBluetooth
{
    public wclEBluetoothServer(string message) : base(message)
    {
    }
}

/// <summary>
/// GATT client error; it derives from wclEBluetoothClient, so handlers for general client errors
/// receive it too.
/// </summary>
public class wclEGattClient : wclEBluetoothClient
{
    public wclEGattClient(string message) : base(message)
    {
    }
}

/// <summary>
/// GATT server error, placed under wclEBluetoothServer rather than directly under wclEBluetooth.
/// </summary>
public class wclEGattServer : wclEBluetoothServer
{
    public wclEGattServer(string message) : base(message)
    {
    }
}

/// <summary>
/// LE beacon error, derived directly from wclEBluetooth, so neither client nor server handlers
/// catch it.
/// </summary>
public class wclEBluetoothLeBeacon : wclEBluetooth
{
    public wclEBluetoothLeBeacon(string message) : base(message)
    {
    }
}
#endregion

#region Messages

/// <summary>
/// Root of every Bluetooth message: it adds the owning soldeTixApi to the category message and
/// defines the byte IDs that subclasses pass to the base constructor. No two constants share a
/// value, and the highest, 108, fits in a byte.
/// </summary>
internal class soldeTixMessage : soldeTixCategoryMessage
{
    /// <summary>
    /// Base 0 is a band marker only: the first message in this band is base + 1, so IDs 1 and 2 are
    /// used and 0 is not.
    /// </summary>
    public const byte WCL_MSG_ID_BLUETOOTH_BASE = 0;
    public const byte WCL_MSG_ID_BLUETOOTH_STATUS_CHANGED = WCL_MSG_ID_BLUETOOTH_BASE + 1;
    public const byte WCL_MSG_ID_BLUETOOTH_RADIO_UNAVAILABLE = WCL_MSG_ID_BLUETOOTH_BASE + 2;

    /// <summary>
    /// Discovery band starting at 10, giving 10 for started, 11 for completed and 12 for device
    /// found.
    /// </summary>
    public const byte WCL_MSG_ID_BLUETOOTH_DISCOVERING_BASE = 10;
    public const byte WCL_MSG_ID_BLUETOOTH_DISCOVERING_STARTED = WCL_MSG_ID_BLUETOOTH_DISCOVERING_BASE + 0;
    public const byte WCL_MSG_ID_BLUETOOTH_DISCOVERING_COMPLETED = WCL_MSG_ID_BLUETOOTH_DISCOVERING_BASE + 1;
    public const byte WCL_MSG_ID_BLUETOOTH_DEVICE_FOUND = WCL_MSG_ID_BLUETOOTH_DISCOVERING_BASE + 2;

    /// <summary>
    /// Classic pairing band 20..28; for example AUTH_COMPLETED = 20 + 8 = 28.
    /// </summary>
    public const byte WCL_MSG_ID_BLUETOOTH_AUTH_BASE = 20;
    public const byte WCL_MSG_ID_BLUETOOTH_AUTH_IO_CAP_REQUEST = WCL_MSG_ID_BLUETOOTH_AUTH_BASE + 0;
    public const byte WCL_MSG_ID_BLUETOOTH_AUTH_PROTECTION_REQUEST = WCL_MSG_ID_BLUETOOTH_AUTH_BASE + 1;
    public const byte WCL_MSG_ID_BLUETOOTH_AUTH_PIN_REQUEST = WCL_MSG_ID_BLUETOOTH_AUTH_BASE + 2;
    public const byte WCL_MSG_ID_BLUETOOTH_AUTH_NUMERIC_COMPARISON = WCL_MSG_ID_BLUETOOTH_AUTH_BASE + 3;
    public const byte WCL_MSG_ID_BLUETOOTH_AUTH_PASSKEY_REQUEST = WCL_MSG_ID_BLUETOOTH_AUTH_BASE + 4;
    public const byte WCL_MSG_ID_BLUETOOTH_AUTH_PASSKEY_NOTIFICATION = WCL_MSG_ID_BLUETOOTH_AUTH_BASE + 5;
    public const byte WCL_MSG_ID_BLUETOOTH_AUTH_CONFIRM_ONLY = WCL_MSG_ID_BLUETOOTH_AUTH_BASE + 6;
    public const byte WCL_MSG_ID_BLUETOOTH_AUTH_OOB_DATA_REQUEST = WCL_MSG_ID_BLUETOOTH_AUTH_BASE + 7;
    public const byte WCL_MSG_ID_BLUETOOTH_AUTH_COMPLETED = WCL_MSG_ID_BLUETOOTH_AUTH_BASE + 8;

    /// <summary>
    /// GATT client band 30..33; the disconnected and max PDU size messages carry a device address,
    /// while the connection params message carries none.
    /// </summary>
    public const byte WCL_MSG_ID_BLUETOOTH_LE_GATT_CLIENT_BASE = 30;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_CHARACTERISTIC_CHANGE = WCL_MSG_ID_BLUETOOTH_LE_GATT_CLIENT_BASE + 0;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_DEVICE_DISCONNECTED = WCL_MSG_ID_BLUETOOTH_LE_GATT_CLIENT_BASE + 1;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_CONNECTION_PARAMS_CHANGED = WCL_MSG_ID_BLUETOOTH_LE_GATT_CLIENT_BASE + 2;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_MAX_PDU_SIZE_CHANGED = WCL_MSG_ID_BLUETOOTH_LE_GATT_CLIENT_BASE + 3;

    /// <summary>
    /// Advertiser band 40..42; these messages carry an advertisement index instead of an address.
    /// </summary>
    public const byte WCL_MSG_ID_BLUETOOTH_LE_ADVERTISER_BASE = 40;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_BEGIN_ADVERTISING = WCL_MSG_ID_BLUETOOTH_LE_ADVERTISER_BASE + 0;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_END_ADVERTISING = WCL_MSG_ID_BLUETOOTH_LE_ADVERTISER_BASE + 1;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_ADVERTISING_ERROR = WCL_MSG_ID_BLUETOOTH_LE_ADVERTISER_BASE + 2;

    /// <summary>
    /// Watcher band 50..61, the widest group: ADVERTISEMENT_RECEIVED = 50 + 11 = 61, which stays
    /// below the GATT server base of 70.
    /// </summary>
    public const byte WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE = 50;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_MANUFACTURER_RAW_FRAME = WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE + 0;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_ADVERTISEMENT_RAW_FRAME = WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE + 1;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_FRAME_INFORMATION = WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE + 2;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_UUID_FRAME = WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE + 3;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_EXT_FRAME_INFORMATION = WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE + 4;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SERVICE_16_DATA_FRAME = WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE + 5;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SERVICE_32_DATA_FRAME = WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE + 6;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SERVICE_128_DATA_FRAME = WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE + 7;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SERVICE_SOL_16_FRAME = WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE + 8;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SERVICE_SOL_32_FRAME = WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE + 9;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SERVICE_SOL_128_FRAME = WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE + 10;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_ADVERTISEMENT_RECEIVED = WCL_MSG_ID_BLUETOOTH_LE_WATCHER_BASE + 11;

    /// <summary>
    /// GATT server band 70..76; NOTIFY_SIZE_CHANGED = 70 + 6 = 76.
    /// </summary>
    public const byte WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_BASE = 70;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_WRITE = WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_BASE + 0;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_READ = WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_BASE + 1;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_CLIENT_SUBSCRIBED = WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_BASE + 2;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_CLIENT_UNSUBSCRIBED = WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_BASE + 3;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_CLIENT_CONNECTED = WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_BASE + 4;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_CLIENT_DISCONNECTED = WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_BASE + 5;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_NOTIFY_SIZE_CHANGED = WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_BASE + 6;

    /// <summary>
    /// BLE pairing band 80..86; its names mirror several IDs in the 20.. band but have their own
    /// values.
    /// </summary>
    public const byte WCL_MSG_ID_BLUETOOTH_MS_BASE = 80;
    public const byte WCL_MSG_ID_BLUETOOTH_MS_BLE_AUTH_PIN_REQUEST = WCL_MSG_ID_BLUETOOTH_MS_BASE + 0;
    public const byte WCL_MSG_ID_BLUETOOTH_MS_BLE_AUTH_NUMERIC_COMPARISON = WCL_MSG_ID_BLUETOOTH_MS_BASE + 1;
    public const byte WCL_MSG_ID_BLUETOOTH_MS_BLE_AUTH_PASSKEY_REQUEST = WCL_MSG_ID_BLUETOOTH_MS_BASE + 2;
    public const byte WCL_MSG_ID_BLUETOOTH_MS_BLE_AUTH_CONFIRM_ONLY = WCL_MSG_ID_BLUETOOTH_MS_BASE + 3;
    public const byte WCL_MSG_ID_BLUETOOTH_MS_AUTH_PROTECTION_REQUEST = WCL_MSG_ID_BLUETOOTH_MS_BASE + 4;
    public const byte WCL_MSG_ID_BLUETOOTH_MS_AUTH_IO_CAP_REQUEST = WCL_MSG_ID_BLUETOOTH_MS_BASE + 5;
    public const byte WCL_MSG_ID_BLUETOOTH_MS_AUTH_OOB_DATA = WCL_MSG_ID_BLUETOOTH_MS_BASE + 6;

    /// <summary>
    /// BLED112 band holds a single ID, 90.
    /// </summary>
    public const byte WCL_MSG_ID_BLUETOOTH_BLED112_BASE = 90;
    public const byte WCL_MSG_ID_BLUETOOTH_BLED112_DISCONNECT = WCL_MSG_ID_BLUETOOTH_BLED112_BASE + 0;
    
    /// <summary>
    /// Sniffer band 100..108; CONNECT_IND_RECEIVED = 100 + 8 = 108, the largest ID in the class.
    /// </summary>
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_BASE = 100;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_DEVICE_DISCONNECTED = WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_BASE + 0;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_RAW_PACKET_RECEIVED = WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_BASE + 1;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_ADV_IND_RECEIVED = WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_BASE + 2;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_ADV_DIRECT_IND_RECEIVED = WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_BASE + 3;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_ADV_NON_CONN_IND_RECEIVED = WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_BASE + 4;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_ADV_SCAN_IND_RECEIVED = WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_BASE + 5;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_SCAN_REQ_RECEIVED = WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_BASE + 6;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_SCAN_RSP_RECEIVED = WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_BASE + 7;
    public const byte WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_CONNECT_IND_RECEIVED = WCL_MSG_ID_BLUETOOTH_LE_SNIFFER_BASE + 8;    

    /// <summary>
    /// API instance the message belongs to, fixed when the message is built.
    /// </summary>
    private readonly soldeTixApi FApi;


    /// <summary>
    /// Passes the ID to the category base and keeps the Api reference; subclasses supply the ID
    /// from the constants above.
    /// </summary>
    public soldeTixMessage(byte Id, soldeTixApi Api) : base(Id)
    {
        this.FApi = Api;
    }

    public soldeTixApi Api { get { return this.FApi; } }
}

/// <summary>
/// Signals a status change; it holds only the Api and ID 1.
/// </summary>
internal class soldeTixStatusChangedMessage : soldeTixMessage
{
    public soldeTixStatusChangedMessage(soldeTixApi Api) : base(WCL_MSG_ID_BLUETOOTH_STATUS_CHANGED, Api)
    {
    }
}

/// <summary>
/// Carries ID 2 plus an integer reason code, stored as given with no check on its value.
/// </summary>
internal class soldeTixRadioUnavailableMessage : soldeTixMessage
{
    private readonly int FReason;

    public soldeTixRadioUnavailableMessage(soldeTixApi Api, int Reason) : base(WCL_MSG_ID_BLUETOOTH_RADIO_UNAVAILABLE, Api)
    {
        this.FReason = Reason;
    }

    public int Reason { get { return this.FReason; } }
}

internal class soldeTixDiscoveringStartedMessage : soldeTixMessage
{
    public soldeTixDiscoveringStartedMessage(soldeTixApi Api) : base(WCL_MSG_ID_BLUETOOTH_DISCOVERING_STARTED, Api)
    {
    }
}

/// <summary>
/// Shared base for events that report an error code; the ID comes from the subclass and Error is
/// stored as given.
/// </summary>
internal class soldeTixResultMessage : soldeTixMessage
{
    private readonly int FError;

    public soldeTixResultMessage(byte Id, soldeTixApi Api, int Error) : base(Id, Api)
    {
        this.FError = Error;
    }

    public int Error { get { return this.FError; } }
}

/// <summary>
/// Ends discovery with ID 11; the error from the run is kept in Error.
/// </summary>
internal class soldeTixDiscoveringCompletedMessage : soldeTixResultMessage
{
    public soldeTixDiscoveringCompletedMessage(soldeTixApi Api, int Error) : base(WCL_MSG_ID_BLUETOOTH_DISCOVERING_COMPLETED, Api, Error)
    {
    }
}

/// <summary>
/// Base for every message tied to a remote device; the address is a 64-bit integer copied as given.
/// </summary>
internal class soldeTixRemoteDeviceMessage : soldeTixMessage
{
    private readonly long FAddress;

    public soldeTixRemoteDeviceMessage(byte Id, soldeTixApi Api, long Address) : base(Id, Api)
    {
        this.FAddress = Address;
    }

    public long Address { get { return this.FAddress; } }
}

/// <summary>
/// Reports one found device with ID 12; the base supplies the address and no other data is added.
/// </summary>
internal class soldeTixDeviceFoundMessage : soldeTixRemoteDeviceMessage
{
    public soldeTixDeviceFoundMessage(soldeTixApi Api, long Address) : base(WCL_MSG_ID_BLUETOOTH_DEVICE_FOUND, Api, Address)
    {
    }

}

/// <summary>
/// The pairing request messages from here on carry only the device address plus, for some, one
/// number.
/// </summary>
internal class soldeTixIoCapRequestMessage : soldeTixRemoteDeviceMessage
{
    public soldeTixIoCapRequestMessage(soldeTixApi Api, long Address) : base(WCL_MSG_ID_BLUETOOTH_AUTH_IO_CAP_REQUEST, Api, Address)
    {
    }
}

internal class soldeTixProtectionRequestMessage : soldeTixRemoteDeviceMessage
{
    public soldeTixProtectionRequestMessage(soldeTixApi Api, long Address) : base(WCL_MSG_ID_BLUETOOTH_AUTH_PROTECTION_REQUEST, Api, Address)
    {
    }
}

internal class soldeTixPinRequestMessage : soldeTixRemoteDeviceMessage
{
    public soldeTixPinRequestMessage(soldeTixApi Api, long Address) : base(WCL_MSG_ID_BLUETOOTH_AUTH_PIN_REQUEST, Api, Address)
    {
    }
}

/// <summary>
/// The value to compare is held as an unsigned 32-bit number, separate from the address.
/// </summary>
internal class soldeTixNumericComparisonMessage : soldeTixRemoteDeviceMessage
{
    private readonly uint FNumber;

    public soldeTixNumericComparisonMessage(soldeTixApi Api, long Address, uint Number) :
        base(WCL_MSG_ID_BLUETOOTH_AUTH_NUMERIC_COMPARISON, Api, Address)
    {
        this.FNumber = Number;
    }

    public uint Number { get { return this.FNumber; } }
}

internal class soldeTixPasskeyRequestMessage : soldeTixRemoteDeviceMessage
{
    public soldeTixPasskeyRequestMessage(soldeTixApi Api, long Address) : base(WCL_MSG_ID_BLUETOOTH_AUTH_PASSKEY_REQUEST, Api, Address)
    {

    }
}

/// <summary>
/// Holds the passkey as a uint and the address in the base.
/// </summary>
internal class soldeTixPasskeyNotificationMessage : soldeTixRemoteDeviceMessage
{
    private readonly uint FPasskey;

    public soldeTixPasskeyNotificationMessage(soldeTixApi Api, long Address, uint Passkey) :
        base(WCL_MSG_ID_BLUETOOTH_AUTH_PASSKEY_NOTIFICATION, Api, Address)
    {
        this.FPasskey = Passkey;
    }

    public uint Passkey { get { return this.FPasskey; } }
}

internal class soldeTixConfirmOnlyMessage : soldeTixRemoteDeviceMessage
{
    public soldeTixConfirmOnlyMessage(soldeTixApi Api, long Address) : base(WCL_MSG_ID_BLUETOOTH_AUTH_CONFIRM_ONLY, Api, Address)
    {

    }
}

internal class soldeTixOobDataRequestMessage : soldeTixRemoteDeviceMessage
{
    public soldeTixOobDataRequestMessage(soldeTixApi Api, long Address) : base(WCL_MSG_ID_BLUETOOTH_AUTH_OOB_DATA_REQUEST, Api, Address)
    {

    }
}

/// <summary>
/// Combines a device address with an error code; pairing completion uses it with ID 28.
/// </summary>
internal class soldeTixRemoteResultMessage : soldeTixRemoteDeviceMessage
{
    private readonly int FError;

    public soldeTixRemoteResultMessage(byte Id, soldeTixApi Api, long Address, int Error) :
        base(Id, Api, Address)
    {
        this.FError = Error;
    }

    public int Error { get { return this.FError; } }
}

internal class soldeTixAuthenticationCompletedMessage : soldeTixRemoteResultMessage
{
    public soldeTixAuthenticationCompletedMessage(soldeTixApi Api, long Address, int Error) :
        base(WCL_MSG_ID_BLUETOOTH_AUTH_COMPLETED, Api, Address, Error)
    {
    }
}

/// <summary>
/// Carries a characteristic change with no device address: the handle and the value bytes.
/// </summary>
internal class soldeTixLeCharacteristicChangedMessage : soldeTixMessage
{
    private readonly ushort FHandle;
    /// <summary>
    /// Stores the caller's array reference, not a copy, so changes the caller makes to that array
    /// later show through Value.
    /// </summary>
    private readonly byte[] FValue;

    public soldeTixLeCharacteristicChangedMessage(soldeTixApi Api, ushort Handle, byte[] Value) :
        base(WCL_MSG_ID_BLUETOOTH_LE_CHARACTERISTIC_CHANGE, Api)
    {
        this.FHandle = Handle;
        this.FValue = Value;
    }

    public ushort Handle { get { return this.FHandle; } }

    public byte[] Value { get { return this.FValue; } }
}

/// <summary>
/// Reports changed connection parameters but carries no parameter values, only the Api and ID 32.
/// </summary>
internal class soldeTixLeConnectionParamsChangedMessage : soldeTixMessage
{
    public soldeTixLeConnectionParamsChangedMessage(soldeTixApi Api) :
        base(WCL_MSG_ID_BLUETOOTH_LE_CONNECTION_PARAMS_CHANGED, Api)
    {
    }
}

/// <summary>
/// Carries only the device address; the new size is not stored in the message.
/// </summary>
internal class soldeTixLeMaxPduSizeChangedMessage : soldeTixRemoteDeviceMessage
{
    public soldeTixLeMaxPduSizeChangedMessage(soldeTixApi Api, long Address) :
        base(WCL_MSG_ID_BLUETOOTH_LE_MAX_PDU_SIZE_CHANGED, Api, Address)
    {
    }
}


internal class soldeTixLeDeviceDisconnectedMessage : soldeTixRemoteDeviceMessage
{
    public soldeTixLeDeviceDisconnectedMessage(soldeTixApi Api, long Address) :
        base(WCL_MSG_ID_BLUETOOTH_LE_DEVICE_DISCONNECTED, Api, Address)
    {
    }
}

/// <summary>
/// Base for advertiser messages; Index is kept as given and lets a handler match begin, end and
/// error events for the same advertisement.
/// </summary>
internal class soldeTixLeAdvertisingMessage : soldeTixMessage
{
    private readonly int FIndex;

    public soldeTixLeAdvertisingMessage(byte Id, soldeTixApi Api, int Index) : base(Id, Api)
    {
        this.FIndex = Index;
    }

    public int Index { get { return this.FIndex; } }
}

internal class soldeTixLeAdvertisingBeginMessage : soldeTixLeAdvertisingMessage
{
    public soldeTixLeAdvertisingBeginMessage(soldeTixApi Api, int Index) : base(WCL_MSG_ID_BLUETOOTH_LE_BEGIN_ADVERTISING, Api, Index)
    {
    }
}

internal class soldeTixLeAdvertisingEndMessage : soldeTixLeAdvertisingMessage
{
    public soldeTixLeAdvertisingEndMessage(soldeTixApi Api, int Index) : base(WCL_MSG_ID_BLUETOOTH_LE_END_ADVERTISING, Api, Index)
    {
    }
}

/// <summary>
/// Adds an error code to the index; uses ID 42.
/// </summary>
internal class soldeTixLeAdvertisingErrorMessage : soldeTixLeAdvertisingMessage
{
    private readonly int FError;

    public soldeTixLeAdvertisingErrorMessage(soldeTixApi Api, int Index, int Error) : base(WCL_MSG_ID_BLUETOOTH_LE_ADVERTISING_ERROR, Api, Index)
    {
        this.FError = Error;
    }

    public int Error { get { return this.FError; } }
}

/// <summary>
/// Base for watcher frames: besides the address it stores a timestamp and a signed RSSI in the
/// sbyte range -128..127.
/// </summary>
internal class soldeTixLeAdvertisementFrameMessage : soldeTixRemoteDeviceMessage
{
    private readonly long FTimestamp;
    private readonly sbyte FRssi;

    public soldeTixLeAdvertisementFrameMessage(byte Id, soldeTixApi Api, long Address, long Timestamp, sbyte Rssi) :
        base(Id, Api, Address)
    {
        this.FTimestamp = Timestamp;
        this.FRssi = Rssi;
    }

    public long Timestamp { get { return this.FTimestamp; } }

    public sbyte Rssi { get { return this.FRssi; } }
}

/// <summary>
/// Adds a raw byte payload to the frame base; the array is stored by reference.
/// </summary>
internal class soldeTixLeAdvertisementDataFrameMessage : soldeTixLeAdvertisementFrameMessage
{
    private readonly byte[] FData;

    public soldeTixLeAdvertisementDataFrameMessage(byte Id, soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, byte[] Data) :
        base(Id, Api, Address, Timestamp, Rssi)
    {
        this.FData = Data;
    }

    public byte[] Data { get { return this.FData; } }
}

/// <summary>
/// Manufacturer frame: the 16-bit company ID sits beside the payload rather than inside Data.
/// </summary>
internal class soldeTixLeManufacturerRawFrameMessage : soldeTixLeAdvertisementDataFrameMessage
{
    private readonly ushort FCompanyId;

    public soldeTixLeManufacturerRawFrameMessage(soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, ushort CompanyId, byte[] Data) :
        base(WCL_MSG_ID_BLUETOOTH_LE_MANUFACTURER_RAW_FRAME, Api, Address, Timestamp, Rssi, Data)
    {
        this.FCompanyId = CompanyId;
    }

    public ushort CompanyId { get { return this.FCompanyId; } }
}

/// <summary>
/// Raw advertisement element: the one-byte DataType is kept separately from its payload.
/// </summary>
internal class soldeTixLeAdvertisementRawFrameMessage : soldeTixLeAdvertisementDataFrameMessage
{
    private readonly byte FDataType;

    public soldeTixLeAdvertisementRawFrameMessage(soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, byte DataType, byte[] Data) :
        base(WCL_MSG_ID_BLUETOOTH_LE_ADVERTISEMENT_RAW_FRAME, Api, Address, Timestamp, Rssi, Data)
    {
        this.FDataType = DataType;
    }

    public byte DataType { get { return this.FDataType; } }
}

/// <summary>
/// Frame summary with the device name, packet type and flags; it has no payload array.
/// </summary>
internal class soldeTixLeAdvertisementFrameInformationMessage : soldeTixLeAdvertisementFrameMessage
{
    private readonly string FName;
    private readonly soldeTixLeAdvertisementType FPacketType;
    private readonly soldeTixLeAdvertisementFlag FFlags;

    public soldeTixLeAdvertisementFrameInformationMessage(soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, string Name, soldeTixLeAdvertisementType PacketType, soldeTixLeAdvertisementFlag Flags) :
        base(WCL_MSG_ID_BLUETOOTH_LE_FRAME_INFORMATION, Api, Address, Timestamp, Rssi)
    {
        this.FName = Name;
        this.FPacketType = PacketType;
        this.FFlags = Flags;
    }

    public string Name { get { return this.FName; } }

    public soldeTixLeAdvertisementType PacketType { get { return this.FPacketType; } }

    public soldeTixLeAdvertisementFlag Flags { get { return this.FFlags; } }
}

/// <summary>
/// Reports one 128-bit UUID from a frame as a Guid.
/// </summary>
internal class soldeTixLeAdvertisementUuidFrameMessage : soldeTixLeAdvertisementFrameMessage
{
    private readonly Guid FUuid;

    public soldeTixLeAdvertisementUuidFrameMessage(soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, Guid Uuid) :
        base(WCL_MSG_ID_BLUETOOTH_LE_UUID_FRAME, Api, Address, Timestamp, Rssi)
    {
        this.FUuid = Uuid;
    }

    public Guid Uuid { get { return this.FUuid; } }
}

/// <summary>
/// Extended frame summary: address type, signed TX power and extended flags, with no payload.
/// </summary>
internal class soldeTixLeAdvertisementExtFrameInformationMessage : soldeTixLeAdvertisementFrameMessage
{
    private readonly soldeTixAddressType FAddressType;
    private readonly sbyte FTxPower;
    private readonly soldeTixLeExtendedFrameFlag FFlags;

    public soldeTixLeAdvertisementExtFrameInformationMessage(soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, soldeTixAddressType AddressType, sbyte TxPower, soldeTixLeExtendedFrameFlag Flags) :
        base(WCL_MSG_ID_BLUETOOTH_LE_EXT_FRAME_INFORMATION, Api, Address, Timestamp, Rssi)
    {
        this.FAddressType = AddressType;
        this.FTxPower = TxPower;
        this.FFlags = Flags;
    }

    public soldeTixAddressType AddressType { get { return this.FAddressType; } }

    public sbyte TxPower { get { return this.FTxPower; } }

    public soldeTixLeExtendedFrameFlag Flags { get { return this.FFlags; } }
}

/// <summary>
/// The three service-data frames differ only in the width of Uuid: ushort, uint or Guid, with the
/// payload held in Data.
/// </summary>
internal class soldeTixLeService16DataFrameMessage : soldeTixLeAdvertisementDataFrameMessage
{
    private readonly ushort FUuid;

    public soldeTixLeService16DataFrameMessage(soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, ushort Uuid, byte[] Data) :
        base(WCL_MSG_ID_BLUETOOTH_LE_SERVICE_16_DATA_FRAME, Api, Address, Timestamp, Rssi, Data)
    {
        this.FUuid = Uuid;
    }

    public ushort Uuid { get { return this.FUuid; } }
}

internal class soldeTixLeService32DataFrameMessage : soldeTixLeAdvertisementDataFrameMessage
{
    private readonly uint FUuid;

    public soldeTixLeService32DataFrameMessage(soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, uint Uuid, byte[] Data) :
        base(WCL_MSG_ID_BLUETOOTH_LE_SERVICE_32_DATA_FRAME, Api, Address, Timestamp, Rssi, Data)
    {
        this.FUuid = Uuid;
    }

    public uint Uuid { get { return this.FUuid; } }
}

internal class soldeTixLeService128DataFrameMessage : soldeTixLeAdvertisementDataFrameMessage
{
    private readonly Guid FUuid;

    public soldeTixLeService128DataFrameMessage(soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, Guid Uuid, byte[] Data) :
        base(WCL_MSG_ID_BLUETOOTH_LE_SERVICE_128_DATA_FRAME, Api, Address, Timestamp, Rssi, Data)
    {
        this.FUuid = Uuid;
    }

    public Guid Uuid { get { return this.FUuid; } }
}

/// <summary>
/// The three solicitation frames carry a UUID of 16, 32 or 128 bits but no payload.
/// </summary>
internal class soldeTixLeServiceSol16FrameMessage : soldeTixLeAdvertisementFrameMessage
{
    private readonly ushort FUuid;

    public soldeTixLeServiceSol16FrameMessage(soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, ushort Uuid) :
        base(WCL_MSG_ID_BLUETOOTH_LE_SERVICE_SOL_16_FRAME, Api, Address, Timestamp, Rssi)
    {
        this.FUuid = Uuid;
    }

    public ushort Uuid { get { return this.FUuid; } }
}

internal class soldeTixLeServiceSol32FrameMessage : soldeTixLeAdvertisementFrameMessage
{
    private readonly uint FUuid;

    public soldeTixLeServiceSol32FrameMessage(soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, uint Uuid) :
        base(WCL_MSG_ID_BLUETOOTH_LE_SERVICE_SOL_32_FRAME, Api, Address, Timestamp, Rssi)
    {
        this.FUuid = Uuid;
    }

    public uint Uuid { get { return this.FUuid; } }
}

internal class soldeTixLeServiceSol128FrameMessage : soldeTixLeAdvertisementFrameMessage
{
    private readonly Guid FUuid;

    public soldeTixLeServiceSol128FrameMessage(soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, Guid Uuid) :
        base(WCL_MSG_ID_BLUETOOTH_LE_SERVICE_SOL_128_FRAME, Api, Address, Timestamp, Rssi)
    {
        this.FUuid = Uuid;
    }

    public Guid Uuid { get { return this.FUuid; } }
}

/// <summary>
/// Whole-advertisement message with ID 61 that carries the full data bytes rather than one parsed
/// element.
/// </summary>
internal class soldeTixLeAdvertisementReceived : soldeTixLeAdvertisementDataFrameMessage
{
    public soldeTixLeAdvertisementReceived(soldeTixApi Api, long Address, long Timestamp, sbyte Rssi, byte[] Data) :
        base(WCL_MSG_ID_BLUETOOTH_LE_ADVERTISEMENT_RECEIVED, Api, Address, Timestamp, Rssi, Data)
    {
    }
}

/// <summary>
/// Abstract root of GATT server messages; it adds nothing beyond the remote address and lets
/// handlers tell server events apart from other messages.
/// </summary>
internal abstract class soldeTixGattServerMessage : soldeTixRemoteDeviceMessage
{
    public soldeTixGattServerMessage(byte Id, soldeTixApi Api, long Address) : base(Id, Api, Address)
    {
    }
}

/// <summary>
/// Adds optional ownership of a client connection-parameters object, which is released when the
/// message is freed.
/// </summary>
internal abstract class soldeTixGattServerParamsMessage : soldeTixGattServerMessage
{
    /// <summary>
    /// Not readonly, because Free clears it after disposing; it may be null, as the unsubscribed
    /// message passes null.
    /// </summary>
    private soldeTixGattServerClientConnectionParams FParams;

    /// <summary>
    /// Disposes the parameters at most once: the null check skips messages built without them, and
    /// clearing the field stops a second Free from disposing twice.
    /// </summary>
    protected override void Free()
    {
        if (this.FParams != null)
        {
            this.FParams.Dispose();
            this.FParams = null;
        }

        // Base cleanup runs after the parameters are released.
        base.Free();
    }

    public soldeTixGattServerParamsMessage(byte Id, soldeTixApi Api, long Address, soldeTixGattServerClientConnectionParams Params) :
        base(Id, Api, Address)
    {
        this.FParams = Params;
    }

    public soldeTixGattServerClientConnectionParams Params { get { return this.FParams; } }
}

/// <summary>
/// Adds the local characteristic that the event refers to; the characteristic is required.
/// </summary>
internal abstract class soldeTixGattServerCharMessage : soldeTixGattServerParamsMessage
{
    private readonly wclGattLocalCharacteristic FCharacteristic;

    public soldeTixGattServerCharMessage(byte Id, soldeTixApi Api, long Address, soldeTixGattServerClientConnectionParams Params,
        wclGattLocalCharacteristic Characteristic) : base(Id, Api, Address, Params)
    {
        // The base constructor has already stored Params before this check, and a null
        // characteristic raises wclECritical.
        if (Characteristic == null)
        {
            throw new wclECritical("Characteristic can not be nil.");
        }
        
        this.FCharacteristic = Characteristic;
    }

    public wclGattLocalCharacteristic Characteristic { get { return this.FCharacteristic; } }
}

/// <summary>
/// Write from a remote client; the data must be a non-null, non-empty array and is stored by
/// reference.
/// </summary>
internal class soldeTixLeGattServerWriteMessage : soldeTixGattServerCharMessage
{
    private readonly byte[] FData;

    public soldeTixLeGattServerWriteMessage(soldeTixApi Api, long Address,
        soldeTixGattServerClientConnectionParams Params, wclGattLocalCharacteristic Characteristic, byte[] Data) :
        base(soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_WRITE, Api, Address, Params, Characteristic)
    {
        // Null and zero-length data both raise wclEInvalidArgument, so Data always has at least
        // one byte.
        if (Data == null)
        {
            throw new wclEInvalidArgument("The Data parameter can not be nil.");
        }

        if (Data.Length == 0)
        {
            throw new wclEInvalidArgument("The Size parameter can not be 0.");
        }

        this.FData = Data;
    }

    public byte[] Data { get { return this.FData; } }
}

/// <summary>
/// Read request from a remote client; Value is the object the handler fills with the reply, and it
/// must not be null.
/// </summary>
internal class soldeTixLeGattServerReadMessage : soldeTixGattServerCharMessage
{
    private readonly wclGattLocalCharacteristicValue FValue;

    public soldeTixLeGattServerReadMessage(soldeTixApi Api, long Address,
        soldeTixGattServerClientConnectionParams Params, wclGattLocalCharacteristic Characteristic,
        wclGattLocalCharacteristicValue Value) : base(soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_READ, Api, Address,
        Params, Characteristic)
    {
        if (Value == null)
        {
            throw new wclECritical("Value object can not be nil.");
        }

        this.FValue = Value;
    }

    public wclGattLocalCharacteristicValue Value { get { return this.FValue; } }
}

/// <summary>
/// Read message that carries a ManualResetEvent, which lets another thread wait until the read has
/// been handled and the message freed.
/// </summary>
internal class wclMicrosoftGattServerReadMessage : soldeTixLeGattServerReadMessage
{
    /// <summary>
    /// This class sets the event but never closes or disposes it, so its lifetime stays with
    /// whoever supplied it.
    /// </summary>
    private readonly ManualResetEvent FEvent;

    /// <summary>
    /// Sets the event before base cleanup, so a waiter resumes when Free starts, while the
    /// parameters are disposed just after.
    /// </summary>
    protected override void Free()
    {
        this.FEvent.Set();
        base.Free();
    }

    /// <summary>
    /// The Api argument is fixed to soldeTixApi.baMicrosoft instead of being taken from the caller.
    /// </summary>
    public wclMicrosoftGattServerReadMessage(long Address, soldeTixGattServerClientConnectionParams Params,
        wclGattLocalCharacteristic Characteristic, wclGattLocalCharacteristicValue Value,
        ManualResetEvent Event) : base(soldeTixApi.baMicrosoft, Address, Params, Characteristic, Value)
    {
        // A null event raises wclECritical, so Free can always call Set.
        if (Event == null)
        {
            throw new wclECritical("The event object is required.");
        }

        this.FEvent = Event;
    }

    public ManualResetEvent Event { get { return this.FEvent; } }
}

/// <summary>
/// Subscription needs both the connection parameters and the characteristic.
/// </summary>
internal class soldeTixLeGattServerClientSubscribedMessage : soldeTixGattServerCharMessage
{
    public soldeTixLeGattServerClientSubscribedMessage(soldeTixApi Api, long Address, soldeTixGattServerClientConnectionParams Params,
        wclGattLocalCharacteristic Characteristic) :
        base(soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_CLIENT_SUBSCRIBED, Api, Address, Params, Characteristic)
    {
    }
}

/// <summary>
/// Unsubscribe has no connection-parameters argument: it passes null to the base, and the null
/// check in Free then skips the dispose.
/// </summary>
internal class soldeTixLeGattServerClientUnsubscribedMessage : soldeTixGattServerCharMessage
{
    public soldeTixLeGattServerClientUnsubscribedMessage(soldeTixApi Api, long Address,
        wclGattLocalCharacteristic Characteristic) :
        base(soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_CLIENT_UNSUBSCRIBED, Api, Address, null, Characteristic)
    {
    }
}

/// <summary>
/// Connect event carries the parameters but no characteristic, so it derives from the params class
/// rather than the char class.
/// </summary>
internal class soldeTixLeGattServerClientConnectedMessage : soldeTixGattServerParamsMessage
{
    public soldeTixLeGattServerClientConnectedMessage(soldeTixApi Api, long Address,
        soldeTixGattServerClientConnectionParams Params) :
        base(soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_CLIENT_CONNECTED, Api, Address, Params)
    {
    }
}

/// <summary>
/// Disconnect and notify-size messages carry only the address, so they have nothing to dispose.
/// </summary>
internal class soldeTixLeGattServerClientDisconnectedMessage : soldeTixGattServerMessage
{
    public soldeTixLeGattServerClientDisconnectedMessage(soldeTixApi Api, long Address) :
        base(soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_CLIENT_DISCONNECTED, Api, Address)
    {
    }
}

internal class soldeTixLeGattServerMaxNotifySizeChangedMessage : soldeTixGattServerMessage
{
    public soldeTixLeGattServerMaxNotifySizeChangedMessage(soldeTixApi Api, long Address) :
        base(soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_NOTIFY_SIZE_CHANGED, Api, Address)
    {
    }
}

/// <summary>
/// Shared answer object for BLE pairing prompts, holding a ManualResetEvent and a reference count.
/// A handler fills in the answer and calls Signal, which wakes the waiting side; each holder calls
/// Release, and the last one closes the event.
/// </summary>
internal abstract class soldeTixMsBlePairParams
{
    /// <summary>
    /// Owned by this object: Free closes it and clears the field.
    /// </summary>
    private ManualResetEvent FEvent;
    /// <summary>
    /// Starts at 1 for the creator; each AddRef must be matched by one Release.
    /// </summary>
    private int FRefCount;
    /// <summary>
    /// Makes Signal one-shot, so only the first call sets the event.
    /// </summary>
    private bool FProcessed;

    /// <summary>
    /// Runs once, when the count reaches zero; after it the event field is null, so Signal must
    /// come before the final Release.
    /// </summary>
    protected virtual void Free()
    {
        this.FEvent.Close();
        this.FEvent = null;
    }

    public soldeTixMsBlePairParams(ManualResetEvent Event)
    {
        if (Event == null)
        {
            throw new wclECritical("Event object required.");
        }

        this.FEvent = Event;
        // The creator holds the first reference: for example, one AddRef before passing the object
        // on gives a count of 2, and two Releases bring it back to 0 and call Free.
        this.FRefCount = 1;
        this.FProcessed = false;
    }

    /// <summary>
    /// Interlocked keeps the count correct when several threads take references at the same time.
    /// </summary>
    public void AddRef()
    {
        Interlocked.Increment(ref this.FRefCount);
    }

    /// <summary>
    /// Only the call that brings the count to exactly 0 frees the object, so Free cannot run twice
    /// from properly paired calls.
    /// </summary>
    public void Release()
    {
        if (Interlocked.Decrement(ref this.FRefCount) == 0)
        {
            Free();
        }
    }

    /// <summary>
    /// The first call sets the event and later calls do nothing; for example, if a handler and a
    /// cleanup path both call Signal, the event is set only once.
    /// </summary>
    public void Signal()
    {
        if (!this.FProcessed)
        {
            this.FProcessed = true;
            this.FEvent.Set();
        }
    }
}

/// <summary>
/// PIN answer; it starts as an empty string, which is the value read back if no handler assigns
/// one.
/// </summary>
internal class soldeTixMsBlePinRequestParams : soldeTixMsBlePairParams
{
    private string FPin;

    public soldeTixMsBlePinRequestParams(ManualResetEvent Event) : base(Event)
    {
        this.FPin = "";
    }

    public string Pin
    {
        get { return this.FPin; }
        set { this.FPin = value; }
    }
}

/// <summary>
/// Yes/no answer; it starts as false, so the answer is a refusal unless a handler sets it to true.
/// </summary>
internal class soldeTixMsBleConfirmParams : soldeTixMsBlePairParams
{
    private bool FConfirm;

    public soldeTixMsBleConfirmParams(ManualResetEvent Event) : base(Event)
    {
        this.FConfirm = false;
    }

    public bool Confirm
    {
        get { return this.FConfirm; }
        set { this.FConfirm = value; }
    }
}

/// <summary>
/// Passkey answer as a uint; it starts at 0 unless a handler assigns a value.
/// </summary>
internal class soldeTixMsBlePasskeyRequestParams : soldeTixMsBlePairParams
{
    private uint FPasskey;

    public soldeTixMsBlePasskeyRequestParams(ManualResetEvent Event) : base(Event)
    {
        this.FPasskey = 0;
    }

    public uint Passkey
    {
        get { return this.FPasskey; }
        set { this.FPasskey = value; }
    }
}

/// <summary>
/// Protection level answer; it starts at pplDefault.
/// </summary>
internal class soldeTixMsBleProtectionRequestParams : soldeTixMsBlePairParams
{
    private soldeTixLeProtectionLevel FProtection;

    public soldeTixMsBleProtectionRequestParams(ManualResetEvent Event) : base(Event)
    {
        this.FProtection = soldeTixLeProtectionLevel.pplDefault;
    }

    public soldeTixLeProtectionLevel Protection
    {
        get { return this.FProtection; }
        set { this.FProtection = value; }
    }
}

#endregion
