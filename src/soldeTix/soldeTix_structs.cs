/*
 * Defines the plain data carriers for LE packets and advertisements, classic services and SDP
 * profiles, GATT attributes and descriptors, virtual COM ports and Wii Remote state. It also
 * defines wclCODs, the constant table for splitting a Bluetooth Class of Device value into its
 * fields. The structs hold only public fields and no logic. Copying one copies its value fields,
 * but any array it holds stays shared between the copies, and default instances leave every array
 * and string null. The COD constants pair a mask with a bit offset: a field is read as (cod &
 * mask) >> offset and then compared against the matching value constants.
 */
using System;

namespace soldeTix
{
    public struct soldeTixLeAdvertisementFrame { public ushort CompanyId; public byte DataType; public byte[] Data; }
    /// <summary>
    /// Nests the full packet header, so the per-packet radio details sit under Header while this
    /// struct adds the PDU type and the ChSel, TxAdd and RxAdd bits.
    /// </summary>
    public struct soldeTixLeAdvertisingPduHeader { public soldeTixLePacketHeader Header; public soldeTixLeAdvertisingPduType PduType; public bool ChSel; public bool TxAdd; public bool RxAdd; }
    public struct soldeTixLeConnectionParameters { public ushort Interval; public ushort Latency; public ushort LinkTimeout; }
    public struct soldeTixLeConnectionParametersValue { public ushort MinInterval; public ushort MaxInterval; public ushort Latency; public ushort LinkTimeout; }
    /// <summary>
    /// Rssi is signed and limited to -128..127; Valid is stored beside the CRC and the other fields
    /// rather than being derived from them here.
    /// </summary>
    public struct soldeTixLePacketHeader { public uint AccessAddress; public byte Channel; public uint Crc; public sbyte Rssi; public uint Timestamp; public bool Valid; }
    public struct soldeTixService { public uint Handle; public Guid Uuid; public byte Channel; public string Name; public string Comment; }
    public struct soldeTixSdpProfile { public ushort Uuid; public ushort Version; }

    /// <summary>
    /// Layout constants for the 24-bit Class of Device value. For 0x5A020C, the major field is
    /// (0x5A020C &amp; 0x1F00) &gt;&gt; 8 = 2 (COD_MAJOR_PHONE) and the minor field is (0x0C &amp;
    /// 0xFC) &gt;&gt; 2 = 3 (COD_PHONE_MINOR_SMART). The service field is (0x5A020C &amp; 0xFFE000)
    /// &gt;&gt; 13 = 0x2D0, which is TELEPHONY | OBJECT_XFER | CAPTURING | NETWORKING.
    /// </summary>
    public static class wclCODs
    {
        /// <summary>
        /// Each offset is the shift applied after masking and equals the lowest set bit of its
        /// mask; for example, 0x001F00 starts at bit 8.
        /// </summary>
        public const byte COD_FORMAT_BIT_OFFSET = 0;
        public const byte COD_MINOR_BIT_OFFSET = 2;
        public const byte COD_MAJOR_BIT_OFFSET = 8;
        public const byte COD_SERVICE_BIT_OFFSET = 13;

        /// <summary>
        /// The four masks split the 24 bits without overlap: format bits 0-1, minor 2-7, major 8-12
        /// and service 13-23. After shifting, major yields 0..31, minor 0..63 and service 0..2047.
        /// </summary>
        public const uint COD_FORMAT_MASK = 0x000003;
        public const uint COD_MINOR_MASK = 0x0000FC;
        public const uint COD_MAJOR_MASK = 0x001F00;
        public const uint COD_SERVICE_MASK = 0xFFE000;

        /// <summary>
        /// Expected value of the format field, which is read as (cod &amp; COD_FORMAT_MASK)
        /// &gt;&gt; COD_FORMAT_BIT_OFFSET.
        /// </summary>
        public const byte COD_VERSION = 0;

        /// <summary>
        /// Service bits are relative to the shifted service field, so COD_SERVICE_LIMITED (0x0001)
        /// is raw bit 13; bits 0x0002 and 0x0004 have no constant.
        /// </summary>
        public const ushort COD_SERVICE_LIMITED = 0x0001;
        public const ushort COD_SERVICE_POSITIONING = 0x0008;
        public const ushort COD_SERVICE_NETWORKING = 0x0010;
        public const ushort COD_SERVICE_RENDERING = 0x0020;
        public const ushort COD_SERVICE_CAPTURING = 0x0040;
        public const ushort COD_SERVICE_OBJECT_XFER = 0x0080;
        public const ushort COD_SERVICE_AUDIO = 0x0100;
        public const ushort COD_SERVICE_TELEPHONY = 0x0200;
        public const ushort COD_SERVICE_INFORMATION = 0x0400;
        /// <summary>
        /// This mask is the OR of the nine service constants above, 0x0001 | 0x0008 | ... | 0x0400
        /// = 0x07F9, and COD_SERVICE_MAX_COUNT is that number of bits.
        /// </summary>
        public const uint COD_SERVICE_VALID_MASK = 0x07F9;
        public const byte COD_SERVICE_MAX_COUNT = 9;

        /// <summary>
        /// Major class numbers are compared against the shifted major field; COD_MAJOR_UNCLASSIFIED
        /// (31) has all five major bits set.
        /// </summary>
        public const byte COD_MAJOR_MISCELLANEOUS = 0;
        public const byte COD_MAJOR_COMPUTER = 1;
        public const byte COD_MAJOR_PHONE = 2;
        public const byte COD_MAJOR_LAN_ACCESS = 3;
        public const byte COD_MAJOR_AUDIO = 4;
        public const byte COD_MAJOR_PERIPHERAL = 5;
        public const byte COD_MAJOR_IMAGING = 6;
        public const byte COD_MAJOR_WEARABLE = 7;
        public const byte COD_MAJOR_TOY = 8;
        public const byte COD_MAJOR_HEALTH = 9;
        public const byte COD_MAJOR_UNCLASSIFIED = 31;

        /// <summary>
        /// Minor values are defined per major class, so the same number means different things
        /// under different majors: 3 is LAPTOP under computer and SMART under phone.
        /// </summary>
        public const byte COD_COMPUTER_MINOR_UNCLASSIFIED = 0;
        public const byte COD_COMPUTER_MINOR_DESKTOP = 1;
        public const byte COD_COMPUTER_MINOR_SERVER = 2;
        public const byte COD_COMPUTER_MINOR_LAPTOP = 3;
        public const byte COD_COMPUTER_MINOR_HANDHELD = 4;
        public const byte COD_COMPUTER_MINOR_PALM = 5;
        public const byte COD_COMPUTER_MINOR_WEARABLE = 6;

        public const byte COD_PHONE_MINOR_UNCLASSIFIED = 0;
        public const byte COD_PHONE_MINOR_CELLULAR = 1;
        public const byte COD_PHONE_MINOR_CORDLESS = 2;
        public const byte COD_PHONE_MINOR_SMART = 3;
        public const byte COD_PHONE_MINOR_WIRED_MODEM = 4;

        public const byte COD_AUDIO_MINOR_UNCLASSIFIED = 0;
        public const byte COD_AUDIO_MINOR_HEADSET = 1;
        public const byte COD_AUDIO_MINOR_HANDS_FREE = 2;
        public const byte COD_AUDIO_MINOR_HEADSET_HANDS_FREE = 3;
        public const byte COD_AUDIO_MINOR_MICROPHONE = 4;
        public const byte COD_AUDIO_MINOR_LOUDSPEAKER = 5;
        public const byte COD_AUDIO_MINOR_HEADPHONES = 6;
        public const byte COD_AUDIO_MINOR_PORTABLE_AUDIO = 7;
        public const byte COD_AUDIO_MINOR_CAR_AUDIO = 8;
        public const byte COD_AUDIO_MINOR_SET_TOP_BOX = 9;
        public const byte COD_AUDIO_MINOR_HIFI_AUDIO = 10;
        public const byte COD_AUDIO_MINOR_VCR = 11;
        public const byte COD_AUDIO_MINOR_VIDEO_CAMERA = 12;
        public const byte COD_AUDIO_MINOR_CAMCORDER = 13;
        public const byte COD_AUDIO_MINOR_VIDEO_MONITOR = 14;
        public const byte COD_AUDIO_MINOR_VIDEO_DISPLAY_LOUDSPEAKER = 15;
        public const byte COD_AUDIO_MINOR_VIDEO_DISPLAY_CONFERENCING = 16;
        public const byte COD_AUDIO_MINOR_GAMING_TOY = 18;

        /// <summary>
        /// Keyboard and pointer are separate single bits that may both be set, while the numbered
        /// subtypes 0-4 fit in the lower bits, so test the two masks with AND.
        /// </summary>
        public const byte COD_PERIPHERAL_MINOR_KEYBOARD_MASK = 0x10;
        public const byte COD_PERIPHERAL_MINOR_POINTER_MASK = 0x20;
        public const byte COD_PERIPHERAL_MINOR_NO_CATEGORY = 0;
        public const byte COD_PERIPHERAL_MINOR_JOYSTICK = 1;
        public const byte COD_PERIPHERAL_MINOR_GAMEPAD = 2;
        public const byte COD_PERIPHERAL_MINOR_REMOTE_CONTROL = 3;
        public const byte COD_PERIPHERAL_MINOR_SENSING = 4;

        /// <summary>
        /// Imaging minors are four single-bit masks rather than an enumeration, so one value can
        /// report several roles at once.
        /// </summary>
        public const byte COD_IMAGING_MINOR_DISPLAY_MASK = 0x04;
        public const byte COD_IMAGING_MINOR_CAMERA_MASK = 0x08;
        public const byte COD_IMAGING_MINOR_SCANNER_MASK = 0x10;
        public const byte COD_IMAGING_MINOR_PRINTER_MASK = 0x20;

        public const byte COD_WEARABLE_MINOR_WRIST_WATCH = 1;
        public const byte COD_WEARABLE_MINOR_PAGER = 2;
        public const byte COD_WEARABLE_MINOR_JACKET = 3;
        public const byte COD_WEARABLE_MINOR_HELMET = 4;
        public const byte COD_WEARABLE_MINOR_GLASSES = 5;

        public const byte COD_TOY_MINOR_ROBOT = 1;
        public const byte COD_TOY_MINOR_VEHICLE = 2;
        public const byte COD_TOY_MINOR_DOLL_ACTION_FIGURE = 3;
        public const byte COD_TOY_MINOR_CONTROLLER = 4;
        public const byte COD_TOY_MINOR_GAME = 5;

        public const byte COD_HEALTH_MINOR_BLOOD_PRESSURE_MONITOR = 1;
        public const byte COD_HEALTH_MINOR_THERMOMETER = 2;
        public const byte COD_HEALTH_MINOR_WEIGHING_SCALE = 3;
        public const byte COD_HEALTH_MINOR_GLUCOSE_METER = 4;
        public const byte COD_HEALTH_MINOR_PULSE_OXIMETER = 5;
        public const byte COD_HEALTH_MINOR_HEART_PULSE_MONITOR = 6;
        public const byte COD_HEALTH_MINOR_HEALTH_DATA_DISPLAY = 7;
        public const byte COD_HEALTH_MINOR_STEP_COUNTER = 8;

        /// <summary>
        /// These masks line up with the raw COD bits, since 0x1C | 0xE0 equals COD_MINOR_MASK. The
        /// access level is read as (cod &amp; COD_LAN_ACCESS_MASK) &gt;&gt; 5, giving 0..7 to match
        /// COD_LAN_ACCESS_0_USED through COD_LAN_ACCESS_FULL; for a low byte of 0x6C, this gives
        /// (0x6C &amp; 0xE0) &gt;&gt; 5 = 3, which is COD_LAN_ACCESS_50_USED.
        /// </summary>
        public const byte COD_LAN_ACCESS_BIT_OFFSET = 5;
        public const uint COD_LAN_MINOR_MASK = 0x1C;
        public const uint COD_LAN_ACCESS_MASK = 0xE0;
        public const byte COD_LAN_MINOR_UNCLASSIFIED = 0;
        public const byte COD_LAN_ACCESS_0_USED = 0;
        public const byte COD_LAN_ACCESS_17_USED = 1;
        public const byte COD_LAN_ACCESS_33_USED = 2;
        public const byte COD_LAN_ACCESS_50_USED = 3;
        public const byte COD_LAN_ACCESS_67_USED = 4;
        public const byte COD_LAN_ACCESS_83_USED = 5;
        public const byte COD_LAN_ACCESS_99_USED = 6;
        public const byte COD_LAN_ACCESS_FULL = 7;
    }

    /// <summary>
    /// Holds the declaration handle and the value handle separately, plus one bool for each
    /// characteristic property.
    /// </summary>
    public struct wclGattCharacteristic { public ushort ServiceHandle; public wclGattUuid Uuid; public ushort Handle; public ushort ValueHandle; public bool IsBroadcastable; public bool IsReadable; public bool IsWritable; public bool IsWritableWithoutResponse; public bool IsSignedWritable; public bool IsNotifiable; public bool IsIndicatable; public bool HasExtendedProperties; }
    /// <summary>
    /// Handles carries no separate count, so use the array length, and expect it to be null in a
    /// default instance.
    /// </summary>
    public struct wclGattCharacteristicAggregateFormat { public ushort[] Handles; }
    public struct wclGattCharacteristicExtendedProperties { public bool IsReliableWriteEnabled; public bool IsAuxiliariesWritable; }
    /// <summary>
    /// Format reuses the byte-backed wclGattPresentationFormat, so a raw format byte casts straight
    /// into it.
    /// </summary>
    public struct wclGattCharacteristicFormat { public wclGattPresentationFormat Format; public byte Exponent; public ushort AUnit; public byte NameSpace; public ushort Description; }
    public struct wclGattCharactertisticUserDescription { public string Description; }
    public struct wclGattClientCharacteristicConfiguration { public bool IsSubscribeToNotification; public bool IsSubscribeToIndication; }
    public struct wclGattDescriptor { public ushort ServiceHandle; public ushort CharacteristicHandle; public wclGattDescriptorType DescriptorType; public wclGattUuid Uuid; public ushort Handle; }
    /// <summary>
    /// Carries a field for every descriptor kind next to AType and the raw Data bytes, so one
    /// struct type can return the value of any descriptor.
    /// </summary>
    public struct wclGattDescriptorValue { public wclGattDescriptorType AType; public wclGattUuid Uuid; public wclGattCharacteristicExtendedProperties CharacteristicExtendedProperties; public wclGattClientCharacteristicConfiguration ClientCharacteristicConfiguration; public wclGattServerCharacteristicConfiguration ServerCharacteristicConfiguration; public wclGattCharacteristicFormat CharacteristicFormat; public wclGattCharacteristicAggregateFormat CharacteristicAggregateFormat; public wclGattCharactertisticUserDescription UserDescription; public byte[] Data; }
    /// <summary>
    /// Props combines wclGattLocalCharacteristicProperty bits, and read and write access get
    /// separate protection levels. Both arrays are null unless they are set.
    /// </summary>
    public struct wclGattLocalCharacteristicParameters { public wclGattLocalDescriptor[] Descriptors; public wclGattCharacteristicFormat[] PresentationFormats; public wclGattLocalCharacteristicProperty Props; public wclGattProtectionLevel ReadProtectionLevel; public string UserDescription; public wclGattProtectionLevel WriteProtectionLevel; }
    public struct wclGattLocalDescriptor { public ushort Uuid; public byte[] Data; }
    public struct wclGattServerCharacteristicConfiguration { public bool IsBroadcast; }
    public struct wclGattService { public wclGattUuid Uuid; public ushort Handle; }
    /// <summary>
    /// Both the 16-bit ShortUuid and the 128-bit LongUuid exist as fields, with IsShortUuid stored
    /// beside them; nothing in the struct keeps them consistent with each other.
    /// </summary>
    public struct wclGattUuid { public bool IsShortUuid; public ushort ShortUuid; public Guid LongUuid; }
    public struct wclVirtualComPort { public long Address; public Guid Service; public ushort Number; public bool Outgoing; }

    /// <summary>
    /// Points use ushort coordinates, 0..65535, so any reading up to 16 bits wide fits.
    /// </summary>
    public struct wclWiiRemote2D { public ushort X; public ushort Y; }
    public struct wclWiiRemote3D { public ushort X; public ushort Y; public ushort Z; }
    public struct wclWiiRemoteAccel { public wclWiiRemoteAccelCalibration Calibration; public wclWiiRemote3D Values; }
    /// <summary>
    /// Min and max per axis are ushort like wclWiiRemote3D, so calibration values and readings
    /// compare directly.
    /// </summary>
    public struct wclWiiRemoteAccelCalibration { public ushort MinX; public ushort MinY; public ushort MinZ; public ushort MaxX; public ushort MaxY; public ushort MaxZ; }
    /// <summary>
    /// Holds the raw sensor counts alongside per-sensor and total weights in both kilogram and
    /// pound fields and a CenterOfGravity; the struct stores these values without computing any of
    /// them.
    /// </summary>
    public struct wclWiiRemoteBalanceBoard { public wclWiiRemoteBalanceBoardCalibration Calibration; public wclWiiRemoteBalanceBoardSensors Sensors; public wclWiiRemoteBalanceBoardSensorsWeight SensorsKg; public wclWiiRemoteBalanceBoardSensorsWeight SensorsLb; public double WeightKg; public double WeightLb; public wclWiiRemoteBalanceBoardGC CenterOfGravity; }
    /// <summary>
    /// Three complete four-sensor sets, Kg0, Kg17 and Kg34, each the same type as the raw Sensors
    /// readings.
    /// </summary>
    public struct wclWiiRemoteBalanceBoardCalibration { public wclWiiRemoteBalanceBoardSensors Kg0; public wclWiiRemoteBalanceBoardSensors Kg17; public wclWiiRemoteBalanceBoardSensors Kg34; }
    public struct wclWiiRemoteBalanceBoardGC { public double X; public double Y; }
    public struct wclWiiRemoteBalanceBoardSensors { public ushort TopRight; public ushort TopLeft; public ushort BottomRight; public ushort BottomLeft; }
    public struct wclWiiRemoteBalanceBoardSensorsWeight { public double TopRight; public double TopLeft; public double BottomRight; public double BottomLeft; }
    public struct wclWiiRemoteButtons { public bool A; public bool B; public bool Plus; public bool Home; public bool Minus; public bool One; public bool Two; public bool Up; public bool Down; public bool Left; public bool Right; }
    /// <summary>
    /// Calibration is byte-sized, with min/mid/max per stick axis and min/max per trigger, while
    /// the two joysticks are ushort points; the bytes widen implicitly when compared with those
    /// coordinates.
    /// </summary>
    public struct wclWiiRemoteClassicController { public wclWiiRemoteClassicControllerCalibration Calibration; public wclWiiRemoteClassicControllerButtons Buttons; public wclWiiRemote2D LeftJoystick; public wclWiiRemote2D RightJoystick; public byte LeftTrigger; public byte RightTrigger; }
    public struct wclWiiRemoteClassicControllerButtons { public bool A; public bool B; public bool Plus; public bool Home; public bool Minus; public bool Up; public bool Down; public bool Left; public bool Right; public bool X; public bool Y; public bool ZL; public bool ZR; public bool L; public bool R; }
    public struct wclWiiRemoteClassicControllerCalibration { public byte LeftMinX; public byte LeftMidX; public byte LeftMaxX; public byte LeftMinY; public byte LeftMidY; public byte LeftMaxY; public byte RightMinX; public byte RightMidX; public byte RightMaxX; public byte RightMinY; public byte RightMidY; public byte RightMaxY; public byte LeftTriggerMin; public byte LeftTriggerMax; public byte RightTriggerMin; public byte RightTriggerMax; }
    public struct wclWiiRemoteDrums { public bool Red; public bool Green; public bool Blue; public bool Orange; public bool Yellow; public bool Pedal; public byte RedVelocity; public byte GreenVelocity; public byte BlueVelocity; public byte OrangeVelocity; public byte YellowVelocity; public byte PedalVelocity; public bool Plus; public bool Minus; public wclWiiRemote2D Joystick; }
    /// <summary>
    /// FretButtons and Touchbar share one struct type, so each reports the same five colours.
    /// </summary>
    public struct wclWiiRemoteGuitar { public wclWiiRemoteGuitarType GuitarType; public wclWiiRemoteGuitarButtons Buttons; public wclWiiRemoteGuitarFretButtons FretButtons; public wclWiiRemoteGuitarFretButtons Touchbar; public wclWiiRemote2D Joystick; public byte WhammyBar; }
    public struct wclWiiRemoteGuitarButtons { public bool StrumUp; public bool StrumDown; public bool Minus; public bool Plus; }
    public struct wclWiiRemoteGuitarFretButtons { public bool Green; public bool Red; public bool Yellow; public bool Blue; public bool Orange; }
    public struct wclWiiRemoteIrSensor { public wclWiiRemote2D Position; public byte Size; public bool Found; }
    /// <summary>
    /// Sensors has no fixed length set here and is null in a default instance.
    /// </summary>
    public struct wclWiiRemoteIrSensors { public wclWiiRemoteIrMode Mode; public wclWiiRemoteIrSensitivity Sensitivity; public wclWiiRemoteIrSensor[] Sensors; }
    public struct wclWiiRemoteLeds { public bool Led1; public bool Led2; public bool Led3; public bool Led4; }
    public struct wclWiiRemoteNunchuk { public wclWiiRemoteNunchukCalibration Calibration; public wclWiiRemoteAccel Accel; public wclWiiRemote2D Joystick; public bool C; public bool Z; }
    /// <summary>
    /// Nests a full accelerometer calibration and adds byte min/mid/max values for the two joystick
    /// axes.
    /// </summary>
    public struct wclWiiRemoteNunchukCalibration { public wclWiiRemoteAccelCalibration Accel; public byte MinX; public byte MidX; public byte MaxX; public byte MinY; public byte MidY; public byte MaxY; }
}
