/*
 * Holds Bluetooth identifiers in one static class that has no methods and no mutable state. The
 * numbers cover protocols, service classes, L2CAP PSMs, LE GATT types, GAP appearance codes,
 * advertising data type bytes and beacon frame identifiers. Each protocol and service-class UUID16
 * constant has a 128-bit Guid twin further down, built by writing the short value into the first
 * group of Bluetooth_Base_UUID. Callers read members directly and need no call order. The only
 * run-time work is the one-time construction of the static readonly Guids when the class is first
 * used.
 */
using System;

namespace soldeTix
{
	/// <summary>
	/// Numeric members are const, so the compiler copies their values into every assembly that uses
	/// them, and changing a value here only reaches a caller once that caller is recompiled. The
	/// Guid members cannot be const in C#, so they are static readonly fields parsed from strings
	/// by the static initializer.
	/// </summary>
	public static class wclUUIDs
	{
		/// <summary>
		/// Protocol numbers are not contiguous: 0x0007, 0x000B, 0x000D, 0x0013, 0x0015, 0x0018,
		/// 0x001A and 0x001C have no constant. Code that walks a numeric range must not assume
		/// every number maps to a member. Each value here equals the first group of the matching
		/// *_PROTOCOL_UUID Guid below; for example, 0x0003 pairs with
		/// 00000003-0000-1000-8000-00805F9B34FB.
		/// </summary>
		public const System.UInt16 SDP_PROTOCOL_UUID16 = 0x0001;
		public const System.UInt16 UDP_PROTOCOL_UUID16 = 0x0002;
		public const System.UInt16 RFCOMM_PROTOCOL_UUID16 = 0x0003;
		public const System.UInt16 TCP_PROTOCOL_UUID16 = 0x0004;
		public const System.UInt16 TCSBIN_PROTOCOL_UUID16 = 0x0005;
		public const System.UInt16 TCSAT_PROTOCOL_UUID16 = 0x0006;
		public const System.UInt16 OBEX_PROTOCOL_UUID16 = 0x0008;
		public const System.UInt16 IP_PROTOCOL_UUID16 = 0x0009;
		public const System.UInt16 FTP_PROTOCOL_UUID16 = 0x000A;
		public const System.UInt16 HTTP_PROTOCOL_UUID16 = 0x000C;
		public const System.UInt16 WSP_PROTOCOL_UUID16 = 0x000E;
		public const System.UInt16 BNEP_PROTOCOL_UUID16 = 0x000F;
		public const System.UInt16 UPNP_PROTOCOL_UUID16 = 0x0010;
		public const System.UInt16 HID_PROTOCOL_UUID16 = 0x0011;
		public const System.UInt16 HCCC_PROTOCOL_UUID16 = 0x0012;
		public const System.UInt16 HCDC_PROTOCOL_UUID16 = 0x0014;
		public const System.UInt16 HN_PROTOCOL_UUID16 = 0x0016;
		public const System.UInt16 AVCTP_PROTOCOL_UUID16 = 0x0017;
		public const System.UInt16 AVDTP_PROTOCOL_UUID16 = 0x0019;
		public const System.UInt16 CMPT_PROTOCOL_UUID16 = 0x001B;
		public const System.UInt16 UDI_C_PLANE_PROTOCOL_UUID16 = 0x001D;
		/// <summary>
		/// This value stands apart from the 0x00xx run above it but still fits in UInt16. Its Guid
		/// twin is 00000100-0000-1000-8000-00805F9B34FB, with the 0x0100 carried in the low half of
		/// the first group.
		/// </summary>
		public const System.UInt16 L2CAP_PROTOCOL_UUID16 = 0x0100;
		/// <summary>
		/// These three values sit in the 0x10xx block, apart from the 0x11xx profile classes that
		/// follow. Like the protocol numbers, each one expands to a Guid by placing it in the first
		/// group of the base UUID.
		/// </summary>
		public const System.UInt16 ServiceDiscoveryServerServiceClassID_UUID16 = 0x1000;
		public const System.UInt16 BrowseGroupDescriptorServiceClassID_UUID16 = 0x1001;
		public const System.UInt16 PublicBrowseGroupServiceClass_UUID16 = 0x1002;
		/// <summary>
		/// The 0x11xx service classes run from 0x1101 to 0x1130 without a hole. As a worked case,
		/// 0x1101 written into the base UUID gives 00001101-0000-1000-8000-00805F9B34FB, which is
		/// exactly SerialPortServiceClass_UUID below. Every name here maps to a twin by swapping
		/// the _UUID16 suffix for _UUID.
		/// </summary>
		public const System.UInt16 SerialPortServiceClass_UUID16 = 0x1101;
		public const System.UInt16 LANAccessUsingPPPServiceClass_UUID16 = 0x1102;
		public const System.UInt16 DialupNetworkingServiceClass_UUID16 = 0x1103;
		public const System.UInt16 IrMCSyncServiceClass_UUID16 = 0x1104;
		public const System.UInt16 OBEXObjectPushServiceClass_UUID16 = 0x1105;
		public const System.UInt16 OBEXFileTransferServiceClass_UUID16 = 0x1106;
		public const System.UInt16 IrMCSyncCommandServiceClass_UUID16 = 0x1107;
		public const System.UInt16 HeadsetServiceClass_UUID16 = 0x1108;
		public const System.UInt16 CordlessTelephonyServiceClass_UUID16 = 0x1109;
		public const System.UInt16 AudioSourceServiceClass_UUID16 = 0x110A;
		public const System.UInt16 AudioSinkServiceClass_UUID16 = 0x110B;
		public const System.UInt16 AVRemoteControlTargetServiceClass_UUID16 = 0x110C;
		public const System.UInt16 AdvancedAudioDistributionServiceClass_UUID16 = 0x110D;
		public const System.UInt16 AVRemoteControlServiceClass_UUID16 = 0x110E;
		public const System.UInt16 VideoConferencingServiceClass_UUID16 = 0x110F;
		public const System.UInt16 IntercomServiceClass_UUID16 = 0x1110;
		public const System.UInt16 FaxServiceClass_UUID16 = 0x1111;
		public const System.UInt16 HeadsetAudioGatewayServiceClass_UUID16 = 0x1112;
		public const System.UInt16 WAPServiceClass_UUID16 = 0x1113;
		public const System.UInt16 WAPClientServiceClass_UUID16 = 0x1114;
		public const System.UInt16 PANUServiceClass_UUID16 = 0x1115;
		public const System.UInt16 NAPServiceClass_UUID16 = 0x1116;
		public const System.UInt16 GNServiceClass_UUID16 = 0x1117;
		public const System.UInt16 DirectPrintingServiceClass_UUID16 = 0x1118;
		public const System.UInt16 ReferencePrintingServiceClass_UUID16 = 0x1119;
		public const System.UInt16 ImagingServiceClass_UUID16 = 0x111A;
		public const System.UInt16 ImagingResponderServiceClass_UUID16 = 0x111B;
		public const System.UInt16 ImagingAutomaticArchiveServiceClass_UUID16 = 0x111C;
		public const System.UInt16 ImagingReferenceObjectsServiceClass_UUID16 = 0x111D;
		public const System.UInt16 HandsfreeServiceClass_UUID16 = 0x111E;
		public const System.UInt16 HandsfreeAudioGatewayServiceClass_UUID16 = 0x111F;
		public const System.UInt16 DirectPrintingReferenceObjectsServiceClass_UUID16 = 0x1120;
		public const System.UInt16 ReflectedUIServiceClass_UUID16 = 0x1121;
		public const System.UInt16 BasicPrintingServiceClass_UUID16 = 0x1122;
		public const System.UInt16 PrintingStatusServiceClass_UUID16 = 0x1123;
		public const System.UInt16 HumanInterfaceDeviceServiceClass_UUID16 = 0x1124;
		public const System.UInt16 HardcopyCableReplacementServiceClass_UUID16 = 0x1125;
		public const System.UInt16 HCRPrintServiceClass_UUID16 = 0x1126;
		public const System.UInt16 HCRScanServiceClass_UUID16 = 0x1127;
		public const System.UInt16 CommonISDNAccessServiceClass_UUID16 = 0x1128;
		public const System.UInt16 VideoConferencingGWServiceClass_UUID16 = 0x1129;
		public const System.UInt16 UDIMTServiceClass_UUID16 = 0x112A;
		public const System.UInt16 UDITAServiceClass_UUID16 = 0x112B;
		public const System.UInt16 AudioVideoServiceClass_UUID16 = 0x112C;
		public const System.UInt16 SimAccessServiceClass_UUID16 = 0x112D;
		public const System.UInt16 PhonebookClientEquipmentServiceClass_UUID16 = 0x112E;
		public const System.UInt16 PhonebookServerEquipmentServiceClass_UUID16 = 0x112F;
		public const System.UInt16 PhonebookServiceClass_UUID16 = 0x1130;
		/// <summary>
		/// No member carries 0x1131, so this run resumes at 0x1132. A lookup keyed by value returns
		/// nothing for 0x1131.
		/// </summary>
		public const System.UInt16 MessageAccessServerServiceClass_UUID16 = 0x1132;
		public const System.UInt16 MessageNotificationServerServiceClass_UUID16 = 0x1133;
		public const System.UInt16 MessageAccessProfileServiceClass_UUID16 = 0x1134;
		/// <summary>
		/// The 0x12xx block runs from 0x1200 to 0x1206 with no gaps, and each value has a Guid twin
		/// of the same name ending in _UUID.
		/// </summary>
		public const System.UInt16 PnPInformationServiceClass_UUID16 = 0x1200;
		public const System.UInt16 GenericNetworkingServiceClass_UUID16 = 0x1201;
		public const System.UInt16 GenericFileTransferServiceClass_UUID16 = 0x1202;
		public const System.UInt16 GenericAudioServiceClass_UUID16 = 0x1203;
		public const System.UInt16 GenericTelephonyServiceClass_UUID16 = 0x1204;
		public const System.UInt16 UPnpServiceClass_UUID16 = 0x1205;
		public const System.UInt16 UPnpIpServiceClass_UUID16 = 0x1206;
		/// <summary>
		/// The 0x13xx block runs from 0x1300 to 0x1305. It is the last group of 16-bit service
		/// classes with Guid twins.
		/// </summary>
		public const System.UInt16 ESdpUpnpIpPanServiceClass_UUID16 = 0x1300;
		public const System.UInt16 ESdpUpnpIpLapServiceClass_UUID16 = 0x1301;
		public const System.UInt16 ESdpUpnpL2capServiceClass_UUID16 = 0x1302;
		public const System.UInt16 VideoSourceServiceClass_UUID16 = 0x1303;
		public const System.UInt16 VideoSinkServiceClass_UUID16 = 0x1304;
		public const System.UInt16 VideoDistributionServiceClass_UUID16 = 0x1305;

		// L2CAP protocol/service multiplexers
		public const System.UInt16 PSM_SDP = 0x0001;
		/// <summary>
		/// PSMs are L2CAP channel selectors, a different kind of number from the protocol UUID16
		/// values above, even though several are numerically equal. PSM_SDP, PSM_RFCOMM, PSM_BNEP,
		/// PSM_AVCTP, PSM_AVDTP and PSM_UDI_C_PLANE each match the UUID16 of the same protocol.
		/// Picking the wrong constant still compiles and still yields the same number, which hides
		/// the mix-up. Every value in this group is odd.
		/// </summary>
		public const System.UInt16 PSM_RFCOMM = 0x0003;
		public const System.UInt16 PSM_TCS_BIN = 0x0005;
		public const System.UInt16 PSM_TCS_BIN_CORDLESS = 0x0007;
		public const System.UInt16 PSM_BNEP = 0x000F;
		/// <summary>
		/// PSM_HID_CONTROL is numerically equal to HID_PROTOCOL_UUID16 (0x0011), while
		/// PSM_HID_INTERRUPT (0x0013) has no UUID16 counterpart. The two HID channels are therefore
		/// told apart by PSM, not by protocol UUID.
		/// </summary>
		public const System.UInt16 PSM_HID_CONTROL = 0x0011;
		public const System.UInt16 PSM_HID_INTERRUPT = 0x0013;
		public const System.UInt16 PSM_UPNP = 0x0015;
		public const System.UInt16 PSM_AVCTP = 0x0017;
		public const System.UInt16 PSM_AVDTP = 0x0019;
		/// <summary>
		/// 0x001B is also the value of CMPT_PROTOCOL_UUID16. The match is only numeric, so a
		/// value-to-name lookup that merges PSMs and protocol UUIDs would report two names for the
		/// same number.
		/// </summary>
		public const System.UInt16 PSM_AVCTP_BROWSE = 0x001B;
		public const System.UInt16 PSM_UDI_C_PLANE = 0x001D;
		public const System.UInt16 PSM_ATT = 0x001f;
		public const System.UInt16 PSM_3DSP = 0x0021;
		public const System.UInt16 PSM_LE_IPSP = 0x0023;


		// Assigned Protocols
		public const System.UInt16 LE_SERVICE_GAP = 0x1800;
		public const System.UInt16 LE_SERVICE_GATT = 0x1801;

		// GATT Attribute Types
		public const System.UInt16 LE_GATT_ATTRIBUTE_TYPE_PRIMARY_SERVICE = 0x2800;
		public const System.UInt16 LE_GATT_ATTRIBUTE_TYPE_SECONDARY_SERVICE = 0x2801;
		public const System.UInt16 LE_GATT_ATTRIBUTE_TYPE_INCLUDE = 0x2802; // Inlcude Service
		public const System.UInt16 LE_GATT_ATTRIBUTE_TYPE_CHARACTERISTIC = 0x2803;

		// GATT Characteristic Descriptors
		public const System.UInt16 LE_GATT_CHARACTERISTIC_DESCRIPTOR_EXTENDED_PROPERTIES = 0x2900;
		public const System.UInt16 LE_GATT_CHARACTERISTIC_DESCRIPTOR_USER_DESCRIPTION = 0x2901;
		public const System.UInt16 LE_GATT_CHARACTERISTIC_DESCRIPTOR_CLIENT_CONFIGURATION = 0x2902;
		public const System.UInt16 LE_GATT_CHARACTERISTIC_DESCRIPTOR_SERVER_CONFIGURATION = 0x2903;
		public const System.UInt16 LE_GATT_CHARACTERISTIC_DESCRIPTOR_FORMAT = 0x2904;
		public const System.UInt16 LE_GATT_CHARACTERISTIC_DESCRIPTOR_AGGREGATE_FORMAT = 0x2905;

		// GATT Characteristic Types
		public const System.UInt16 LE_GATT_CHARACTERISTIC_TYPE_DEVICE_NAME = 0x2A00;
		public const System.UInt16 LE_GATT_CHARACTERISTIC_TYPE_APPEARANCE = 0x2A01;
		public const System.UInt16 LE_GATT_CHARACTERISTIC_TYPE_PERIPHERAL_PRIVACY_FLAG = 0x2A02;
		public const System.UInt16 LE_GATT_CHARACTERISTIC_TYPE_RECONNECTION_ADDRESS = 0x2A03;
		public const System.UInt16 LE_GATT_CHARACTERISTIC_TYPE_PERIPHERAL_PREFERED_CONNECTION_PARAMETER = 0x2A04;
		public const System.UInt16 LE_GATT_CHARACTERISTIC_TYPE_SERVICE_CHANGED = 0x2A05;

		// GAP Appearance Values
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_OFFSET = 6;
		/// <summary>
		/// 0x3FF is ten one-bits, applied after shifting right by six. 0x3F is six one-bits,
		/// applied to the unshifted value. The two fields together cover 10 + 6 = 16 bits, the
		/// whole UInt16, so any category up to 0x3FF can be stored without overflow.
		/// </summary>
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_MASK = 0x3FF;
		public const System.UInt16 LE_GAP_APPEARANCE_SUB_CATEGORY_MASK = 0x3F;

		/// <summary>
		/// Uncategorized combined with the generic subcategory packs to 0. Category numbers jump
		/// after 18 to 49, 50 and 81, so the categories are not a dense range and cannot be treated
		/// as array indexes.
		/// </summary>
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_UNCATEGORIZED = 0;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_PHONE = 1;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_COMPUTER = 2;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_WATCH = 3;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_CLOCK = 4;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_DISPLAY = 5;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_REMOTE_CONTROL = 6;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_EYE_GLASSES = 7;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_TAG = 8;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_KEYRING = 9;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_MEDIA_PLAYER = 10;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_BARCODE_SCANNER = 11;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_THERMOMETER = 12;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_HEART_RATE = 13;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_BLOOD_PRESSURE = 14;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_HID = 15;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_GLUCOSE_METER = 16;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_RUNNING_WALKING_SENSOR = 17;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_CYCLING = 18;
		/// <summary>
		/// Larger category numbers push into the upper bits. For example, 49 &lt;&lt; 6 = 3136 =
		/// 0xC40 and 50 &lt;&lt; 6 = 3200 = 0xC80, both still well inside the ten-bit category
		/// field.
		/// </summary>
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_PLUSE_OXIMETER = 49;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_WEIGHT_SCALE = 50;
		public const System.UInt16 LE_GAP_APPEARANCE_CATEGORY_OUTDOOR_SPORTS_ACTIVITY = 81;

		/// <summary>
		/// Subcategory 0 carries no category of its own and can be combined with any category.
		/// Generic HID, for instance, is (15 &lt;&lt; 6) | 0 = 960 = 0x3C0, which is the same as
		/// the bare shifted category.
		/// </summary>
		public const System.UInt16 LE_GAP_APPEARANCE_SUBCATEGORY_GENERIC = 0;
		/// <summary>
		/// Subcategory numbers restart at 1 under each category, so the same small number means
		/// different things depending on the category it is paired with. Sports watch is (3
		/// &lt;&lt; 6) | 1 = 193, while ear thermometer is (12 &lt;&lt; 6) | 1 = 769.
		/// </summary>
		public const System.UInt16 LE_GAP_APPEARANCE_WATCH_SUBCATEGORY_SPORTS_WATCH = 1;

		public const System.UInt16 LE_GAP_APPEARANCE_THERMOMETER_SUBCATEGORY_EAR = 1;
		public const System.UInt16 LE_GAP_APPEARANCE_HEART_RATE_SUBCATEGORY_HEART_RATE_BELT = 1;
		public const System.UInt16 LE_GAP_APPEARANCE_BLOOD_PRESSURE_SUBCATEGORY_ARM = 1;
		public const System.UInt16 LE_GAP_APPEARANCE_BLOOD_PRESSURE_SUBCATEGORY_WRIST = 2;
		/// <summary>
		/// The HID subcategories run from 1 to 8. Keyboard packs to (15 &lt;&lt; 6) | 1 = 961 =
		/// 0x3C1, and barcode scanner packs to 960 + 8 = 968 = 0x3C8. All eight values fit inside
		/// the six-bit subcategory mask 0x3F.
		/// </summary>
		public const System.UInt16 LE_GAP_APPEARANCE_HID_SUBCATEGORY_KEYBOARD = 1;
		public const System.UInt16 LE_GAP_APPEARANCE_HID_SUBCATEGORY_MOUSE = 2;
		public const System.UInt16 LE_GAP_APPEARANCE_HID_SUBCATEGORY_JOYSTICK = 3;
		public const System.UInt16 LE_GAP_APPEARANCE_HID_SUBCATEGORY_GAMEPAD = 4;
		public const System.UInt16 LE_GAP_APPEARANCE_HID_SUBCATEGORY_DIGITIZER_TABLET = 5;
		public const System.UInt16 LE_GAP_APPEARANCE_HID_SUBCATEGORY_CARD_READER = 6;
		public const System.UInt16 LE_GAP_APPEARANCE_HID_SUBCATEGORY_DIGITAL_PEN = 7;
		public const System.UInt16 LE_GAP_APPEARANCE_HID_SUBCATEGORY_BARCODE_SCANNER = 8;

		public const System.UInt16 LE_GAP_APPEARANCE_RUNNING_WALKING_SENSOR_SUBCATEGORY_IN_SHOE = 1;
		public const System.UInt16 LE_GAP_APPEARANCE_RUNNING_WALKING_SENSOR_SUBCATEGORY_ON_SHOE = 2;
		public const System.UInt16 LE_GAP_APPEARANCE_RUNNING_WALKING_SENSOR_SUBCATEGORY_ON_HIP = 3;
		/// <summary>
		/// Cycling is category 18, so its shifted base is 18 &lt;&lt; 6 = 1152. Speed sensor
		/// therefore packs to 1152 + 2 = 1154 = 0x482, and speed-and-cadence sensor packs to 1152 +
		/// 5 = 1157.
		/// </summary>
		public const System.UInt16 LE_GAP_APPEARANCE_CYCLING_SUBCATEGORY_CYCLING_COMPUTER = 1;
		public const System.UInt16 LE_GAP_APPEARANCE_CYCLING_SUBCATEGORY_SPEED_SENSOR = 2;
		public const System.UInt16 LE_GAP_APPEARANCE_CYCLING_SUBCATEGORY_CADENCE_SENSOR = 3;
		public const System.UInt16 LE_GAP_APPEARANCE_CYCLING_SUBCATEGORY_POWER_SENSOR = 4;
		public const System.UInt16 LE_GAP_APPEARANCE_CYCLING_SUBCATEGORY_SPEED_AND_CADENCE_SENSOR = 5;
		/// <summary>
		/// These subcategories belong with category 49 (LE_GAP_APPEARANCE_CATEGORY_PLUSE_OXIMETER).
		/// Fingertip packs to 3136 + 1 = 3137 = 0xC41, and wrist-worn packs to 3138.
		/// </summary>
		public const System.UInt16 LE_GAP_APPEARANCE_PULSE_OXIMETER_SUBCATEGORY_FINGERTIP = 1;
		public const System.UInt16 LE_GAP_APPEARANCE_PULSE_OXIMETER_SUBCATEGORY_WRIST_WORN = 2;

		/// <summary>
		/// These subcategories belong with category 81, whose shifted base is 81 &lt;&lt; 6 = 5184
		/// = 0x1440. Location pod therefore packs to 5184 + 3 = 5187 = 0x1443, the largest packed
		/// value among the categories and subcategories defined here.
		/// </summary>
		public const System.UInt16 LE_GAP_APPEARANCE_OUTDOOR_SPORTS_ACTIVITY_SUBCATEGORY_LOCATION_DISPLAY_DEVICE = 1;
		public const System.UInt16 LE_GAP_APPEARANCE_OUTDOOR_SPORTS_ACTIVITY_SUBCATEGORY_LOCATION_NAVIGATION_DISPLAY_DEVICE = 2;
		public const System.UInt16 LE_GAP_APPEARANCE_OUTDOOR_SPORTS_ACTIVITY_SUBCATEGORY_LOCATION_POD = 3;
		public const System.UInt16 LE_GAP_APPEARANCE_OUTDOOR_SPORTS_ACTIVITY_SUBCATEGORY_LOCATION_NAVIGATION_POD = 4;

		// LE_ AD Types
		public const System.Byte LE_GAP_AD_TYPE_NONE = 0x00;
		public const System.Byte LE_GAP_AD_TYPE_FLAGS = 0x01;
		/// <summary>
		/// The 16-, 32- and 128-bit service UUID lists each come as a pair of adjacent numbers,
		/// _MORE then _ALL. A parser collecting advertised services has to accept both members of a
		/// pair for the width it handles.
		/// </summary>
		public const System.Byte LE_GAP_AD_TYPE_SERVICES_16_MORE = 0x02;
		public const System.Byte LE_GAP_AD_TYPE_SERVICES_16_ALL = 0x03;
		public const System.Byte LE_GAP_AD_TYPE_SERVICES_32_MORE = 0x04;
		public const System.Byte LE_GAP_AD_TYPE_SERVICES_32_ALL = 0x05;
		public const System.Byte LE_GAP_AD_TYPE_SERVICES_128_MORE = 0x06;
		public const System.Byte LE_GAP_AD_TYPE_SERVICES_128_ALL = 0x07;
		public const System.Byte LE_GAP_AD_TYPE_LOCAL_NAME_SHORT = 0x08;
		public const System.Byte LE_GAP_AD_TYPE_LOCAL_NAME_COMPLETE = 0x09;
		public const System.Byte LE_GAP_AD_TYPE_TXPOWER = 0x0A;
		public const System.Byte LE_GAP_AD_TYPE_COD = 0x0D;
		public const System.Byte LE_GAP_AD_TYPE_PAIRING_HASH_C = 0x0E;
		public const System.Byte LE_GAP_AD_TYPE_PAIRING_RAND_R = 0x0F;
		public const System.Byte LE_GAP_AD_TYPE_DEVICE_ID = 0x10;
		public const System.Byte LE_GAP_AD_TYPE_SM_OOB_FLAGS = 0x11;
		public const System.Byte LE_GAP_AD_TYPE_CON_INTERVALS = 0x12;
		public const System.Byte LE_GAP_AD_TYPE_SERVICE_SOL_UUIDS_16 = 0x14;
		public const System.Byte LE_GAP_AD_TYPE_SERVICE_SOL_UUIDS_128 = 0x15;
		/// <summary>
		/// Service data types exist for 16-bit (0x16), 32-bit (0x20) and 128-bit (0x21) UUIDs. The
		/// width of the leading UUID therefore follows from which of the three types a structure
		/// carries.
		/// </summary>
		public const System.Byte LE_GAP_AD_TYPE_SERVICE_DATA_16 = 0x16;
		public const System.Byte LE_GAP_AD_TYPE_PUBLIC_TARGET_ADDRESS = 0x17;
		public const System.Byte LE_GAP_AD_TYPE_RANDOM_TARGET_ADDRESS = 0x18;
		public const System.Byte LE_GAP_AD_TYPE_APPEARANCE = 0x19;
		public const System.Byte LE_GAP_AD_TYPE_ADV_INTERVAL = 0x1A;
		public const System.Byte LE_GAP_AD_TYPE_ADDRESS = 0x1B;
		public const System.Byte LE_GAP_AD_TYPE_ROLE = 0x1C;
		public const System.Byte LE_GAP_AD_TYPE_PAIRING_HASH_C_256 = 0x1D;
		public const System.Byte LE_GAP_AD_TYPE_PAIRING_RAND_R_256 = 0x1E;
		public const System.Byte LE_GAP_AD_TYPE_SERVICE_SOL_UUIDS_32 = 0x1F;
		public const System.Byte LE_GAP_AD_TYPE_SERVICE_DATA_32 = 0x20;
		public const System.Byte LE_GAP_AD_TYPE_SERVICE_DATA_128 = 0x21;
		public const System.Byte LE_GAP_AD_TYPE_SECURE_CONFIRM = 0x22;
		public const System.Byte LE_GAP_AD_TYPE_SECURE_RAND = 0x23;
		public const System.Byte LE_GAP_AD_TYPE_URI = 0x24;
		public const System.Byte LE_GAP_AD_TYPE_INDOOR_POS = 0x25;
		public const System.Byte LE_GAP_AD_TYPE_TRANS_DISC_DATA = 0x26;
		public const System.Byte LE_GAP_AD_TYPE_FEATURES = 0x27;
		public const System.Byte LE_GAP_AD_TYPE_CH_MAP = 0x28;
		public const System.Byte LE_GAP_AD_TYPE_PB_ADV = 0x29; // Generic: PB_ADV
		public const System.Byte LE_GAP_AD_TYPE_MESH_MSG = 0x2A; // Generic: MESH_MESSAGE
		public const System.Byte LE_GAP_AD_TYPE_MESH_BEACON = 0x2B; // Generic: MESH_BEACON
		public const System.Byte LE_GAP_AD_TYPE_BIG_INGO = 0x2C;
		public const System.Byte LE_GAP_AD_TYPE_BROADCAST_CODE = 0x2D;
		/// <summary>
		/// The AD type numbers skip from 0x2D to 0x3D, and the last entry, the manufacturer type,
		/// uses 0xFF, the top of the Byte range. No member lies between 0x3D and 0xFF.
		/// </summary>
		public const System.Byte LE_GAP_AD_TYPE_3D_INFO = 0x3D;
		public const System.Byte LE_GAP_AD_TYPE_MANUFACTURER = 0xFF;

		// Eddystone Beacon UUIDs
		public const System.UInt16 EDDYSTONE_BEACON_UUID_16 = 0xFEAA;
		public const System.Byte EDDYSTONE_UID_FRAME_ID = 0x00; // Eddystone UID frame type ID
		public const System.Byte EDDYSTONE_URL_FRAME_ID = 0x10; // Eddystone URL frame type ID
		public const System.Byte EDDYSTONE_TLM_FRAME_ID = 0x20; // Eddystone TLM frame type ID

		/// <summary>
		/// The base from which every 16-bit UUID above expands: replacing the first group's low 16
		/// bits with the short value yields the full Guid. Note that Guid.ToByteArray writes the
		/// first three groups in little-endian order, so any comparison against raw 16-byte data
		/// must account for that layout.
		/// </summary>
		public static readonly System.Guid Bluetooth_Base_UUID = new System.Guid("{00000000-0000-1000-8000-00805F9B34FB}");

		/// <summary>
		/// Each Guid in this run equals Bluetooth_Base_UUID with the matching *_PROTOCOL_UUID16
		/// value in its first group, and each keeps the same name without the 16 suffix. A changed
		/// short value needs its twin changed to match, since nothing ties the two together at
		/// compile time.
		/// </summary>
		public static readonly System.Guid SDP_PROTOCOL_UUID = new System.Guid("{00000001-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid UDP_PROTOCOL_UUID = new System.Guid("{00000002-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid RFCOMM_PROTOCOL_UUID = new System.Guid("{00000003-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid TCP_PROTOCOL_UUID = new System.Guid("{00000004-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid TCSBIN_PROTOCOL_UUID = new System.Guid("{00000005-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid TCSAT_PROTOCOL_UUID = new System.Guid("{00000006-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid OBEX_PROTOCOL_UUID = new System.Guid("{00000008-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid IP_PROTOCOL_UUID = new System.Guid("{00000009-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid FTP_PROTOCOL_UUID = new System.Guid("{0000000A-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HTTP_PROTOCOL_UUID = new System.Guid("{0000000C-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid WSP_PROTOCOL_UUID = new System.Guid("{0000000E-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid BNEP_PROTOCOL_UUID = new System.Guid("{0000000F-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid UPNP_PROTOCOL_UUID = new System.Guid("{00000010-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HID_PROTOCOL_UUID = new System.Guid("{00000011-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HCCC_PROTOCOL_UUID = new System.Guid("{00000012-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HCDC_PROTOCOL_UUID = new System.Guid("{00000014-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HN_PROTOCOL_UUID = new System.Guid("{00000016-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid AVCTP_PROTOCOL_UUID = new System.Guid("{00000017-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid AVDTP_PROTOCOL_UUID = new System.Guid("{00000019-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid CMPT_PROTOCOL_UUID = new System.Guid("{0000001B-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid UDI_C_PLANE_PROTOCOL_UUID = new System.Guid("{0000001D-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid L2CAP_PROTOCOL_UUID = new System.Guid("{00000100-0000-1000-8000-00805F9B34FB}");

		/// <summary>
		/// The service-class Guids follow the same expansion rule and naming as the protocol Guids.
		/// Their first groups equal the _UUID16 constants of the same name.
		/// </summary>
		public static readonly System.Guid ServiceDiscoveryServerServiceClassID_UUID = new System.Guid("{00001000-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid BrowseGroupDescriptorServiceClassID_UUID = new System.Guid("{00001001-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid PublicBrowseGroupServiceClass_UUID = new System.Guid("{00001002-0000-1000-8000-00805F9B34FB}");

		public static readonly System.Guid SerialPortServiceClass_UUID = new System.Guid("{00001101-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid LANAccessUsingPPPServiceClass_UUID = new System.Guid("{00001102-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid DialupNetworkingServiceClass_UUID = new System.Guid("{00001103-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid IrMCSyncServiceClass_UUID = new System.Guid("{00001104-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid OBEXObjectPushServiceClass_UUID = new System.Guid("{00001105-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid OBEXFileTransferServiceClass_UUID = new System.Guid("{00001106-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid IrMCSyncCommandServiceClass_UUID = new System.Guid("{00001107-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HeadsetServiceClass_UUID = new System.Guid("{00001108-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid CordlessTelephonyServiceClass_UUID = new System.Guid("{00001109-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid AudioSourceServiceClass_UUID = new System.Guid("{0000110A-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid AudioSinkServiceClass_UUID = new System.Guid("{0000110B-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid AVRemoteControlTargetServiceClass_UUID = new System.Guid("{0000110C-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid AdvancedAudioDistributionServiceClass_UUID = new System.Guid("{0000110D-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid AVRemoteControlServiceClass_UUID = new System.Guid("{0000110E-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid VideoConferencingServiceClass_UUID = new System.Guid("{0000110F-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid IntercomServiceClass_UUID = new System.Guid("{00001110-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid FaxServiceClass_UUID = new System.Guid("{00001111-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HeadsetAudioGatewayServiceClass_UUID = new System.Guid("{00001112-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid WAPServiceClass_UUID = new System.Guid("{00001113-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid WAPClientServiceClass_UUID = new System.Guid("{00001114-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid PANUServiceClass_UUID = new System.Guid("{00001115-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid NAPServiceClass_UUID = new System.Guid("{00001116-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid GNServiceClass_UUID = new System.Guid("{00001117-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid DirectPrintingServiceClass_UUID = new System.Guid("{00001118-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid ReferencePrintingServiceClass_UUID = new System.Guid("{00001119-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid ImagingServiceClass_UUID = new System.Guid("{0000111A-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid ImagingResponderServiceClass_UUID = new System.Guid("{0000111B-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid ImagingAutomaticArchiveServiceClass_UUID = new System.Guid("{0000111C-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid ImagingReferenceObjectsServiceClass_UUID = new System.Guid("{0000111D-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HandsfreeServiceClass_UUID = new System.Guid("{0000111E-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HandsfreeAudioGatewayServiceClass_UUID = new System.Guid("{0000111F-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid DirectPrintingReferenceObjectsServiceClass_UUID = new System.Guid("{00001120-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid ReflectedUIServiceClass_UUID = new System.Guid("{00001121-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid BasicPrintingServiceClass_UUID = new System.Guid("{00001122-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid PrintingStatusServiceClass_UUID = new System.Guid("{00001123-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HumanInterfaceDeviceServiceClass_UUID = new System.Guid("{00001124-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HardcopyCableReplacementServiceClass_UUID = new System.Guid("{00001125-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HCRPrintServiceClass_UUID = new System.Guid("{00001126-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid HCRScanServiceClass_UUID = new System.Guid("{00001127-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid CommonISDNAccessServiceClass_UUID = new System.Guid("{00001128-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid VideoConferencingGWServiceClass_UUID = new System.Guid("{00001129-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid UDIMTServiceClass_UUID = new System.Guid("{0000112A-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid UDITAServiceClass_UUID = new System.Guid("{0000112B-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid AudioVideoServiceClass_UUID = new System.Guid("{0000112C-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid SimAccessServiceClass_UUID = new System.Guid("{0000112D-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid PhonebookClientEquipmentServiceClass_UUID = new System.Guid("{0000112E-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid PhonebookServerEquipmentServiceClass_UUID = new System.Guid("{0000112F-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid PhonebookServiceClass_UUID = new System.Guid("{00001130-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid MessageAccessServerServiceClass_UUID = new System.Guid("{00001132-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid MessageNotificationServerServiceClass_UUID = new System.Guid("{00001133-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid MessageAccessProfileServiceClass_UUID = new System.Guid("{00001134-0000-1000-8000-00805F9B34FB}");

		public static readonly System.Guid PnPInformationServiceClass_UUID = new System.Guid("{00001200-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid GenericNetworkingServiceClass_UUID = new System.Guid("{00001201-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid GenericFileTransferServiceClass_UUID = new System.Guid("{00001202-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid GenericAudioServiceClass_UUID = new System.Guid("{00001203-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid GenericTelephonyServiceClass_UUID = new System.Guid("{00001204-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid UPnpServiceClass_UUID = new System.Guid("{00001205-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid UPnpIpServiceClass_UUID = new System.Guid("{00001206-0000-1000-8000-00805F9B34FB}");

		public static readonly System.Guid ESdpUpnpIpPanServiceClass_UUID = new System.Guid("{00001300-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid ESdpUpnpIpLapServiceClass_UUID = new System.Guid("{00001301-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid ESdpUpnpL2capServiceClass_UUID = new System.Guid("{00001302-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid VideoSourceServiceClass_UUID = new System.Guid("{00001303-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid VideoSinkServiceClass_UUID = new System.Guid("{00001304-0000-1000-8000-00805F9B34FB}");
		public static readonly System.Guid VideoDistributionServiceClass_UUID = new System.Guid("{00001305-0000-1000-8000-00805F9B34FB}");

		/// <summary>
		/// This Guid and the two after it do not end in the base UUID's last group 00805F9B34FB.
		/// They therefore cannot be produced by expanding a 16-bit value, and their first group is
		/// not a short UUID on its own.
		/// </summary>
		public static readonly System.Guid SyncMLServerServiceClass_UUID = new System.Guid("{00000001-0000-1000-8000-0002EE000002}");
		public static readonly System.Guid SyncMLClientServiceClass_UUID = new System.Guid("{00000002-0000-1000-8000-0002EE000002}");
		public static readonly System.Guid NokiaOBEXPCSuiteServiceClass_UUID = new System.Guid("{00005005-0000-1000-8000-0002EE000001}");

		/// <summary>
		/// Holds the same value as Bluetooth_Base_UUID. Guid is a value type, so the two compare
		/// equal under == and Equals, and either one works for expanding LE 16-bit numbers such as
		/// LE_SERVICE_GATT.
		/// </summary>
		public static readonly System.Guid LE_ATT_BLUETOOTH_BASE_GUID = new System.Guid("{00000000-0000-1000-8000-00805F9B34FB}");
	}
}
