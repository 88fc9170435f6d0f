/*
 * Holds the fixed numbers used to talk to the dongle: buffer and packet sizes, sentinel values,
 * default advertising, scanning and connection timings with three alternative connection profiles,
 * security defaults, and the 16-bit message ids of every command class. Because the class is
 * partial, these private constants are visible to every other part of it. Each message id puts its
 * class in the high byte and its per-class number in the low byte, and the mask constants split
 * the two apart. Command, response and event ids reuse the same numbers, so an id alone never
 * tells the three kinds apart. Error codes follow the same layout, with the high byte naming the
 * error space and the low byte carrying the code.
 */
using System;

namespace soldeTix
{
    internal static partial class wclBled112
    {
        /// <summary>
        /// A Bluetooth device address is 48 bits, which takes 6 bytes.
        /// </summary>
        private const byte WCL_BLED112_ADDRESS_LEN = 6;
        /// <summary>
        /// 255 is the largest value a byte can hold, so an array or string whose length fits in one
        /// byte can never pass these limits. Both constants are typed byte, which holds them to
        /// that range.
        /// </summary>
        private const byte WCL_BLED112_BYTE_ARRAY_LEN = 255;
        private const byte WCL_BLED112_STRING_LEN = 255;

        /// <summary>
        /// The packet size below is derived from this value, so changing it also resizes every full
        /// packet.
        /// </summary>
        private const ushort WCL_BLED112_PAYLOAD_SIZE = 2048;
        /// <summary>
        /// The number of bytes reserved ahead of the payload for the message header.
        /// </summary>
        private const ushort WCL_BLED112_HEADER_SIZE = 4;
        /// <summary>
        /// A whole packet is header plus payload: 4 + 2048 = 2052. The constant is a ushort, so the
        /// sum must stay at or below 65535 or the constant expression will not compile.
        /// </summary>
        private const ushort WCL_BLED112_PACKET_SIZE = WCL_BLED112_PAYLOAD_SIZE + WCL_BLED112_HEADER_SIZE;
        /// <summary>
        /// 20 is the attribute payload that fits the default ATT MTU of 23 bytes once its 3-byte
        /// header is taken off. A value up to this length fits in a single write or notification
        /// without a long or prepared write.
        /// </summary>
        private const byte WCL_BLED112_MAX_VALUE_LEN = 20;

        /// <summary>
        /// The constant is typed ushort, so any timeout kept here is capped at 65535.
        /// </summary>
        private const ushort WCL_BLED112_DEFAULT_TIMEOUT = 2000;

        /// <summary>
        /// Sentinel for "no command". Its class byte 0xFF is above every class defined here (the
        /// highest is DFU at 0x0900), so it can never equal a real command, response or event id.
        /// </summary>
        private const ushort WCL_BLED112_NO_COMMAND = 0xFFFF;

        /// <summary>
        /// Byte-sized sentinel for "no connection", using the highest value a byte can hold.
        /// </summary>
        private const byte WCL_BLED112_NO_CONNECTION = 0xFF;
        /// <summary>
        /// Uses the same 0xFF sentinel for "no bonding". Unlike its neighbours it is public, so
        /// code outside this class can compare against it.
        /// </summary>
        public const byte WCL_BLED112_NO_BONDING = 0xFF;

        /// <summary>
        /// Three 32-bit sentinels: "any handle", "no handle" and "no operation". They differ only
        /// in the top nibble (F, E, D) and all sit near the top of the uint range. Each therefore
        /// stays distinct from the other two and from small handle values.
        /// </summary>
        private const uint WCL_BLED112_ASYNC_ANY_HANDLE = 0xFFFFFFFF;
        private const uint WCL_BLED112_ASYNC_NO_HANDLE = 0xEFFFFFFF;
        private const uint WCL_BLED112_ASYNC_NO_OPERATION = 0xDFFFFFFF;

        /// <summary>
        /// Default advertising interval. The scan interval and scan window defaults below use the
        /// same number, 200.
        /// </summary>
        private const UInt16 WCL_BLED112_DEFAULT_ADV_INTERVAL = 200;
        /// <summary>
        /// 0x07 sets the three low bits. Read as a channel bitmask, it selects three channels at
        /// once, and clearing one bit would drop one channel.
        /// </summary>
        private const Byte WCL_BLED112_DEFAULT_ADV_CHANNELS = 0x07;
        private const UInt16 WCL_BLED112_DEFAULT_SCAN_INTERVAL = 200;
        /// <summary>
        /// The scan window equals the scan interval, so the radio listens for the whole of every
        /// interval, which means continuous scanning. A window must never be larger than its
        /// interval, so raising this value alone would give an invalid pair.
        /// </summary>
        private const UInt16 WCL_BLED112_DEFAULT_SCAN_WINDOW = 200;
        /// <summary>
        /// Default connection profile. In this profile and the three below, the minimum interval
        /// never exceeds the maximum. Latency is 0, so the peripheral answers every connection
        /// event. Here the maximum is twice the minimum: 20 and 40.
        /// </summary>
        private const UInt16 WCL_BLED112_DEFAULT_MIN_CONNECTION_INTERVAL = 20;
        private const UInt16 WCL_BLED112_DEFAULT_MAX_CONNECTION_INTERVAL = 40;
        /// <summary>
        /// Supervision timeout of the default profile. At 960 it is the largest timeout of the four
        /// profiles, so a lost link takes longest to be noticed with these settings.
        /// </summary>
        private const UInt16 WCL_BLED112_DEFAULT_CONNECTION_TIMEOUT = 960;
        private const UInt16 WCL_BLED112_DEFAULT_CONNECTION_LATENCY = 0;
        /// <summary>
        /// Balanced profile. Its range of 24 to 48 again doubles the minimum, sits just above the
        /// default range and has a shorter timeout of 400.
        /// </summary>
        private const UInt16 WCL_BLED112_BALANCED_MIN_CONNECTION_INTERVAL = 24;
        private const UInt16 WCL_BLED112_BALANCED_MAX_CONNECTION_INTERVAL = 48;
        private const UInt16 WCL_BLED112_BALANCED_CONNECTION_TIMEOUT = 400;
        private const UInt16 WCL_BLED112_BALANCED_CONNECTION_LATENCY = 0;
        /// <summary>
        /// Power-optimized profile. It has the widest and slowest range, so the link wakes least
        /// often. The range is three times the balanced one: 24 × 3 = 72 and 48 × 3 = 144.
        /// </summary>
        private const UInt16 WCL_BLED112_POWER_OPTIMIZED_MIN_CONNECTION_INTERVAL = 72;
        private const UInt16 WCL_BLED112_POWER_OPTIMIZED_MAX_CONNECTION_INTERVAL = 144;
        /// <summary>
        /// With the longest intervals of any profile, this timeout of 600 leaves fewer connection
        /// events per timeout than the other profiles with similar numbers.
        /// </summary>
        private const UInt16 WCL_BLED112_POWER_OPTIMIZED_CONNECTION_TIMEOUT = 600;
        private const UInt16 WCL_BLED112_POWER_OPTIMIZED_CONNECTION_LATENCY = 0;
        /// <summary>
        /// Throughput-optimized profile. The minimum and maximum are both 12, which pins one
        /// interval, the shortest of all profiles.
        /// </summary>
        private const UInt16 WCL_BLED112_THROUGHPUT_OPTIMIZED_MIN_CONNECTION_INTERVAL = 12;
        private const UInt16 WCL_BLED112_THROUGHPUT_OPTIMIZED_MAX_CONNECTION_INTERVAL = 12;
        /// <summary>
        /// The shortest timeout of the four profiles, matching the shortest interval.
        /// </summary>
        private const UInt16 WCL_BLED112_THROUGHPUT_OPTIMIZED_CONNECTION_TIMEOUT = 200;
        private const UInt16 WCL_BLED112_THROUGHPUT_OPTIMIZED_CONNECTION_LATENCY = 0;

        /// <summary>
        /// MITM protection is off by default, which agrees with the default NoInputNoOutput
        /// capability below. With no input or output, LE pairing falls back to Just Works, which
        /// cannot provide MITM protection.
        /// </summary>
        private const bool WCL_BLED112_SECURITY_DEFAULT_MITM = false;
        /// <summary>
        /// LE security allows encryption key sizes from 7 to 16 bytes, so 7 sets the floor as low
        /// as the standard permits.
        /// </summary>
        private const Byte WCL_BLED112_SECURITY_DEFAULT_KEY_SIZE = 7;
        /// <summary>
        /// Typed as the library's capability enum, while the sm_io_capability constants further
        /// down are raw bytes. Moving a value between the two needs an explicit cast.
        /// </summary>
        private const soldeTixIoCapability WCL_BLED112_SECURITY_DEFAULT_IO = soldeTixIoCapability.iocapNoInputNoOutput;

        /// <summary>
        /// A verbatim string, so the backslash stays a literal character. The text follows the USB
        /// hardware-ID form, with its vendor and product ID fields fixed.
        /// </summary>
        private const string WCL_BLED112_PATH = @"USB\VID_2458&PID_0001";

        /// <summary>
        /// ANDing a message id with this mask leaves its class. For example, 0x0405 &amp; 0xFF00 =
        /// 0x0400, the attclient class.
        /// </summary>
        private const ushort ble_cls_mask                           = 0xFF00;
        /// <summary>
        /// ANDing with this mask leaves the number within the class. For example, 0x0405 &amp;
        /// 0x00FF = 0x05, attribute write within attclient.
        /// </summary>
        private const ushort ble_cmd_mask                           = 0x00FF;
        /// <summary>
        /// The response and event masks equal the command mask, because all three kinds number
        /// their messages in the same low byte.
        /// </summary>
        private const ushort ble_rsp_mask                           = 0x00FF;
        private const ushort ble_evt_mask                           = 0x00FF;
        /// <summary>
        /// This is bit 7 of the low byte. Every per-class number defined here stays below 0x80 (the
        /// largest is 0x16), so setting this bit never collides with a listed id.
        /// </summary>
        private const ushort ble_evt_bit                            = 0x0080;

        //--------------------------------------------------------
        // BLE Classes
        private const ushort ble_cls_system = 0x0000; // System
        /// <summary>
        /// Class values step by 0x0100, one high-byte value each, from system at 0x0000 up to DFU
        /// at 0x0900. Every id below equals its class value plus its per-class number.
        /// </summary>
        private const ushort ble_cls_flash = 0x0100; // Flash
        private const ushort ble_cls_attributes = 0x0200; // Attributes
        private const ushort ble_cls_connection = 0x0300; // Connection
        private const ushort ble_cls_attclient = 0x0400; // AttClient
        private const ushort ble_cls_sm = 0x0500; // SM
        private const ushort ble_cls_gap = 0x0600; // GAP
        private const ushort ble_cls_hardware = 0x0700; // Hardware
        private const ushort ble_cls_test = 0x0800; // Test
        private const ushort ble_cls_dfu = 0x0900; // DFU

        /// <summary>
        /// System ids carry class 0x0000, so each id equals its bare per-class number and the class
        /// mask yields zero for them.
        /// </summary>
        private const ushort ble_cmd_system_reset_id = 0x0000; // Reset
        private const ushort ble_cmd_system_hello_id = 0x0001; // Ping message
        private const ushort ble_cmd_system_address_get_id = 0x0002; // BT address
        private const ushort ble_cmd_system_reg_write_id = 0x0003; // Write register
        private const ushort ble_cmd_system_reg_read_id = 0x0004; // Read register
        private const ushort ble_cmd_system_get_counters_id = 0x0005; // Get counters
        private const ushort ble_cmd_system_get_connections_id = 0x0006; // Get active connections
        private const ushort ble_cmd_system_read_memory_id = 0x0007; // Read memory
        private const ushort ble_cmd_system_get_info_id = 0x0008; // Get system information
        private const ushort ble_cmd_system_endpoint_tx_id = 0x0009; // Write data to endpoint
        private const ushort ble_cmd_system_whitelist_append_id = 0x000a; // Whitelist Bluetooth address
        private const ushort ble_cmd_system_whitelist_remove_id = 0x000b; // Remove Bluetooth address
        private const ushort ble_cmd_system_whitelist_clear_id = 0x000c; // Clear whitelist
        private const ushort ble_cmd_system_endpoint_rx_id = 0x000d; // Read from endpoint
        private const ushort ble_cmd_system_endpoint_set_watermarks_id = 0x000e; // Configure endpoint watermarks
        private const ushort ble_cmd_system_aes_setkey_id = 0x000f; // AES setkey
        private const ushort ble_cmd_system_aes_encrypt_id = 0x0010; // AES encrypt
        private const ushort ble_cmd_system_aes_decrypt_id = 0x0011; // AES decrypt
        private const ushort ble_cmd_system_usb_enumeration_status_get_id = 0x0012; // USB powered status
        private const ushort ble_cmd_system_get_bootloader_crc_id = 0x0013; // Check bootloader CRC
        private const ushort ble_cmd_system_delay_reset_id = 0x0014; // Explicit restart

        /// <summary>
        /// Each response id equals the id of the command it answers, so a reply can be paired with
        /// its request by plain equality.
        /// </summary>
        private const ushort ble_rsp_system_reset_id = 0x0000;
        private const ushort ble_rsp_system_hello_id = 0x0001;
        private const ushort ble_rsp_system_address_get_id = 0x0002;
        private const ushort ble_rsp_system_reg_write_id = 0x0003;
        private const ushort ble_rsp_system_reg_read_id = 0x0004;
        private const ushort ble_rsp_system_get_counters_id = 0x0005;
        private const ushort ble_rsp_system_get_connections_id = 0x0006;
        private const ushort ble_rsp_system_read_memory_id = 0x0007;
        private const ushort ble_rsp_system_get_info_id = 0x0008;
        private const ushort ble_rsp_system_endpoint_tx_id = 0x0009;
        private const ushort ble_rsp_system_whitelist_append_id = 0x000a;
        private const ushort ble_rsp_system_whitelist_remove_id = 0x000b;
        private const ushort ble_rsp_system_whitelist_clear_id = 0x000c;
        private const ushort ble_rsp_system_endpoint_rx_id = 0x000d;
        private const ushort ble_rsp_system_endpoint_set_watermarks_id = 0x000e;
        private const ushort ble_rsp_system_aes_setkey_id = 0x000f;
        private const ushort ble_rsp_system_aes_encrypt_id = 0x0010;
        private const ushort ble_rsp_system_aes_decrypt_id = 0x0011;
        private const ushort ble_rsp_system_usb_enumeration_status_get_id = 0x0012;
        private const ushort ble_rsp_system_get_bootloader_crc_id = 0x0013;
        private const ushort ble_rsp_system_delay_reset_id = 0x0014;

        /// <summary>
        /// Event numbers restart at zero and overlap command numbers. For example, boot 0x0000
        /// equals the reset command id, so the kind of message must be known before its id is
        /// looked up.
        /// </summary>
        private const ushort ble_evt_system_boot_id = 0x0000;
        private const ushort ble_evt_system_debug_id = 0x0001;
        private const ushort ble_evt_system_endpoint_watermark_rx_id = 0x0002;
        private const ushort ble_evt_system_endpoint_watermark_tx_id = 0x0003;
        private const ushort ble_evt_system_script_failure_id = 0x0004;
        private const ushort ble_evt_system_no_license_key_id = 0x0005;
        private const ushort ble_evt_system_protocol_error_id = 0x0006;
        private const ushort ble_evt_system_usb_enumerated_id = 0x0007;


        // Endpoints
        private const ushort system_endpoint_api = 0; // Buffered API traffic
        /// <summary>
        /// Endpoints are plain indexes from 0 to 5 rather than class-prefixed message ids. Each
        /// value would fit in a byte even though the constants are typed ushort.
        /// </summary>
        private const ushort system_endpoint_test = 1; // Buffered Test traffic
        private const ushort system_endpoint_script = 2; // Event handling scripts
        private const ushort system_endpoint_usb = 3; // USB HID endpoint 0
        private const ushort system_endpoint_uart0 = 4; // UART0
        private const ushort system_endpoint_uart1 = 5; // UART1

        //--------------------------------------------------------
        // BLE Commands (class flash)

        private const ushort ble_cmd_flash_ps_defrag_id = 0x0100; // Defragment PS store
        /// <summary>
        /// Flash commands take class 0x0100 with numbers 0x00 to 0x08. The first six work on PS
        /// keys and the last three on raw flash.
        /// </summary>
        private const ushort ble_cmd_flash_ps_dump_id = 0x0101; // Dump PS store
        private const ushort ble_cmd_flash_ps_erase_all_id = 0x0102; // Erase PS store
        private const ushort ble_cmd_flash_ps_save_id = 0x0103; // Save a PS key
        private const ushort ble_cmd_flash_ps_load_id = 0x0104; // Load a PS key
        private const ushort ble_cmd_flash_ps_erase_id = 0x0105; // Erase a PS key
        private const ushort ble_cmd_flash_erase_page_id = 0x0106; // Erase flash page
        private const ushort ble_cmd_flash_write_data_id = 0x0107; // Write data to flash
        private const ushort ble_cmd_flash_read_data_id = 0x0108; // Read data from flash

        //--------------------------------------------------------
        // BLE Responses (class flash)

        private const ushort ble_rsp_flash_ps_defrag_id = 0x0100;
        /// <summary>
        /// Flash responses mirror the command ids one for one, from 0x0100 to 0x0108.
        /// </summary>
        private const ushort ble_rsp_flash_ps_dump_id = 0x0101;
        private const ushort ble_rsp_flash_ps_erase_all_id = 0x0102;
        private const ushort ble_rsp_flash_ps_save_id = 0x0103;
        private const ushort ble_rsp_flash_ps_load_id = 0x0104;
        private const ushort ble_rsp_flash_ps_erase_id = 0x0105;
        private const ushort ble_rsp_flash_erase_page_id = 0x0106;
        private const ushort ble_rsp_flash_write_data_id = 0x0107;
        private const ushort ble_rsp_flash_read_data_id = 0x0108;

        //--------------------------------------------------------
        // BLE Events (class flash)

        private const ushort ble_evt_flash_ps_key_id = 0x0100;

        //--------------------------------------------------------
        // BLE Commands (class attributes)

        private const ushort ble_cmd_attributes_write_id = 0x0200; // Set attribute value
        /// <summary>
        /// Attribute commands in class 0x0200. The user read response (0x03) is the answer to the
        /// user read request event 0x0201 further down.
        /// </summary>
        private const ushort ble_cmd_attributes_read_id = 0x0201; // Read attribute value
        private const ushort ble_cmd_attributes_read_type_id = 0x0202; // Read attribute type
        private const ushort ble_cmd_attributes_user_read_response_id = 0x0203; // Send response to user_read_request
        private const ushort ble_cmd_attributes_user_write_response_id = 0x0204; // Send response to user_write_request
        private const ushort ble_cmd_attributes_send_id = 0x0205; // Send an indication or notification

        //--------------------------------------------------------
        // BLE Responses (class attributes)

        private const ushort ble_rsp_attributes_write_id = 0x0200;
        /// <summary>
        /// Attribute responses repeat the command numbers 0x0200 to 0x0205.
        /// </summary>
        private const ushort ble_rsp_attributes_read_id = 0x0201;
        private const ushort ble_rsp_attributes_read_type_id = 0x0202;
        private const ushort ble_rsp_attributes_user_read_response_id = 0x0203;
        private const ushort ble_rsp_attributes_user_write_response_id = 0x0204;
        private const ushort ble_rsp_attributes_send_id = 0x0205;

        //--------------------------------------------------------
        // BLE Events (class attributes)

        private const ushort ble_evt_attributes_value_id = 0x0200;
        /// <summary>
        /// This event shares 0x0201 with the attribute read command, and the value event shares
        /// 0x0200 with the write command. These attribute ids show the overlap once more.
        /// </summary>
        private const ushort ble_evt_attributes_user_read_request_id = 0x0201;
        private const ushort ble_evt_attributes_status_id = 0x0202;

        /// <summary>
        /// Reasons an attribute value changed. They form an enumeration, not flags: the reason 0
        /// cannot be found with a bit test, so compare these values by equality.
        /// </summary>
        private const byte attributes_attribute_change_reason_write_request = 0;
        private const byte attributes_attribute_change_reason_write_command = 1;
        private const byte attributes_attribute_change_reason_write_request_user = 2;

        /// <summary>
        /// Status flags are single bits and can be combined. For example, notify | indicate = 3
        /// means both are enabled at once.
        /// </summary>
        private const byte attributes_attribute_status_flag_notify = 1;
        private const byte attributes_attribute_status_flag_indicate = 2;

        //--------------------------------------------------------
        // BLE Commands (class connection)

        private const ushort ble_cmd_connection_disconnect_id = 0x0300; // Disconnect
        /// <summary>
        /// Connection commands take class 0x0300 with numbers 0x00 to 0x09.
        /// </summary>
        private const ushort ble_cmd_connection_get_rssi_id = 0x0301; // Get connection RSSI
        private const ushort ble_cmd_connection_update_id = 0x0302; // Update Connection Parameters
        private const ushort ble_cmd_connection_version_update_id = 0x0303; // Send LL version update request
        private const ushort ble_cmd_connection_channel_map_get_id = 0x0304; // Get connection channel map
        private const ushort ble_cmd_connection_channel_map_set_id = 0x0305; // Set connection channel map
        private const ushort ble_cmd_connection_features_get_id = 0x0306; // Get connection features
        private const ushort ble_cmd_connection_get_status_id = 0x0307; // Get status of connection
        private const ushort ble_cmd_connection_raw_tx_id = 0x0308; // Write in raw format to data channel
        private const ushort ble_cmd_connection_slave_latency_disable_id = 0x0309; // Forces connection slave latency to 0

        //--------------------------------------------------------
        // BLE Responses (class connection)

        private const ushort ble_rsp_connection_disconnect_id = 0x0300;
        private const ushort ble_rsp_connection_get_rssi_id = 0x0301;
        private const ushort ble_rsp_connection_update_id = 0x0302;
        private const ushort ble_rsp_connection_version_update_id = 0x0303;
        private const ushort ble_rsp_connection_channel_map_get_id = 0x0304;
        private const ushort ble_rsp_connection_channel_map_set_id = 0x0305;
        private const ushort ble_rsp_connection_features_get_id = 0x0306;
        private const ushort ble_rsp_connection_get_status_id = 0x0307;
        private const ushort ble_rsp_connection_raw_tx_id = 0x0308;
        private const ushort ble_rsp_connection_slave_latency_disable_id = 0x0309;

        //--------------------------------------------------------
        // BLE Events (class connection)

        private const ushort ble_evt_connection_status_id = 0x0300;
        /// <summary>
        /// Connection events run from 0x0300 to 0x0304, each again sharing its number with a
        /// connection command.
        /// </summary>
        private const ushort ble_evt_connection_version_ind_id = 0x0301;
        private const ushort ble_evt_connection_feature_ind_id = 0x0302;
        private const ushort ble_evt_connection_raw_rx_id = 0x0303;
        private const ushort ble_evt_connection_disconnected_id = 0x0304;

        /// <summary>
        /// Connection status bits that combine in one byte. For example, a flags byte of 0x7 =
        /// connected | encrypted | completed, with no parameter change. Test each bit with (flags
        /// &amp; bit) != 0.
        /// </summary>
        private const byte connection_connected = 0x1;
        private const byte connection_encrypted = 0x2;
        private const byte connection_completed = 0x4;
        private const byte connection_parameters_change = 0x8;

        //--------------------------------------------------------
        // BLE Commands (class attclient)

        private const ushort ble_cmd_attclient_find_by_type_value_id = 0x0400; // Find by Type Value
        /// <summary>
        /// Attclient commands take class 0x0400 with numbers 0x00 to 0x0b, twelve in all.
        /// </summary>
        private const ushort ble_cmd_attclient_read_by_group_type_id = 0x0401; // Read By Group Type
        private const ushort ble_cmd_attclient_read_by_type_id = 0x0402; // Read By Type
        private const ushort ble_cmd_attclient_find_information_id = 0x0403; // Find Information
        private const ushort ble_cmd_attclient_read_by_handle_id = 0x0404; // Read By Handle
        private const ushort ble_cmd_attclient_attribute_write_id = 0x0405; // Attribute Write
        private const ushort ble_cmd_attclient_write_command_id = 0x0406; // Write Command
        private const ushort ble_cmd_attclient_indicate_confirm_id = 0x0407; // Confirm Indication
        private const ushort ble_cmd_attclient_read_long_id = 0x0408; // Read Long
        private const ushort ble_cmd_attclient_prepare_write_id = 0x0409; // Prepare Write
        private const ushort ble_cmd_attclient_execute_write_id = 0x040a; // Execute Write
        private const ushort ble_cmd_attclient_read_multiple_id = 0x040b; // Read Multiple

        //--------------------------------------------------------
        // BLE Responses (class attclient)

        private const ushort ble_rsp_attclient_find_by_type_value_id = 0x0400;
        /// <summary>
        /// Attclient responses mirror the twelve command ids.
        /// </summary>
        private const ushort ble_rsp_attclient_read_by_group_type_id = 0x0401;
        private const ushort ble_rsp_attclient_read_by_type_id = 0x0402;
        private const ushort ble_rsp_attclient_find_information_id = 0x0403;
        private const ushort ble_rsp_attclient_read_by_handle_id = 0x0404;
        private const ushort ble_rsp_attclient_attribute_write_id = 0x0405;
        private const ushort ble_rsp_attclient_write_command_id = 0x0406;
        private const ushort ble_rsp_attclient_indicate_confirm_id = 0x0407;
        private const ushort ble_rsp_attclient_read_long_id = 0x0408;
        private const ushort ble_rsp_attclient_prepare_write_id = 0x0409;
        private const ushort ble_rsp_attclient_execute_write_id = 0x040a;
        private const ushort ble_rsp_attclient_read_multiple_id = 0x040b;

        //--------------------------------------------------------
        // BLE Events (class attclient)

        private const ushort ble_evt_attclient_indicated_id = 0x0400;
        /// <summary>
        /// Attclient events run from 0x0400 to 0x0406.
        /// </summary>
        private const ushort ble_evt_attclient_procedure_completed_id = 0x0401;
        private const ushort ble_evt_attclient_group_found_id = 0x0402;
        private const ushort ble_evt_attclient_attribute_found_id = 0x0403;
        private const ushort ble_evt_attclient_find_information_found_id = 0x0404;
        private const ushort ble_evt_attclient_attribute_value_id = 0x0405;
        private const ushort ble_evt_attclient_read_multiple_response_id = 0x0406;

        /// <summary>
        /// How an attribute value arrived, numbered 0 to 5. These values are not meant to be ORed:
        /// 3 means read by type, not notify | indicate.
        /// </summary>
        private const byte attclient_attribute_value_type_read = 0;
        private const byte attclient_attribute_value_type_notify = 1;
        private const byte attclient_attribute_value_type_indicate = 2;
        private const byte attclient_attribute_value_type_read_by_type = 3;
        private const byte attclient_attribute_value_type_read_blob = 4;
        private const byte attclient_attribute_value_type_indicate_rsp_req = 5;

        //--------------------------------------------------------
        // BLE Commands (class sm)

        private const ushort ble_cmd_sm_encrypt_start_id = 0x0500; // Start Encryption
        /// <summary>
        /// Security manager commands take class 0x0500 with numbers 0x00 to 0x08.
        /// </summary>
        private const ushort ble_cmd_sm_set_bondable_mode_id = 0x0501; // Set Bondable Mode
        private const ushort ble_cmd_sm_delete_bonding_id = 0x0502; // Delete Bonding/SMP data
        private const ushort ble_cmd_sm_set_parameters_id = 0x0503; // Set SMP Parameters
        private const ushort ble_cmd_sm_passkey_entry_id = 0x0504; // Enter Passkey
        private const ushort ble_cmd_sm_get_bonds_id = 0x0505; // Get Bonding information
        private const ushort ble_cmd_sm_set_oob_data_id = 0x0506; // Set OOB Encryption data
        private const ushort ble_cmd_sm_whitelist_bonds_id = 0x0507; // Add Bonds to whitelist
        private const ushort ble_cmd_sm_set_pairing_distribution_keys_id = 0x0508; // Store distribution flags

        //--------------------------------------------------------
        // BLE Responses (class sm)

        private const ushort ble_rsp_sm_encrypt_start_id = 0x0500;
        /// <summary>
        /// Security manager responses mirror the command ids.
        /// </summary>
        private const ushort ble_rsp_sm_set_bondable_mode_id = 0x0501;
        private const ushort ble_rsp_sm_delete_bonding_id = 0x0502;
        private const ushort ble_rsp_sm_set_parameters_id = 0x0503;
        private const ushort ble_rsp_sm_passkey_entry_id = 0x0504;
        private const ushort ble_rsp_sm_get_bonds_id = 0x0505;
        private const ushort ble_rsp_sm_set_oob_data_id = 0x0506;
        private const ushort ble_rsp_sm_whitelist_bonds_id = 0x0507;
        private const ushort ble_rsp_sm_set_pairing_distribution_keys_id = 0x0508;

        //--------------------------------------------------------
        // BLE Events (class sm)

        private const ushort ble_evt_sm_smp_data_id = 0x0500;
        /// <summary>
        /// Security manager events run from 0x0500 to 0x0504.
        /// </summary>
        private const ushort ble_evt_sm_bonding_fail_id = 0x0501;
        private const ushort ble_evt_sm_passkey_display_id = 0x0502;
        private const ushort ble_evt_sm_passkey_request_id = 0x0503;
        private const ushort ble_evt_sm_bond_status_id = 0x0504;

        /// <summary>
        /// Bonding key bits, one per kind of key, from 0x01 to 0x40. For example, a mask of 0x09 =
        /// LTK | IRK. Bit 0x80 is the only bit left unassigned.
        /// </summary>
        private const byte sm_bonding_key_ltk = 0x01;
        private const byte sm_bonding_key_addr_public = 0x02;
        private const byte sm_bonding_key_addr_static = 0x04;
        private const byte sm_bonding_key_irk = 0x08;
        private const byte sm_bonding_key_edivrand = 0x10;
        private const byte sm_bonding_key_csrk = 0x20;
        private const byte sm_bonding_key_masterid = 0x40;

        /// <summary>
        /// IO capability codes 0 to 4 follow the Security Manager numbering: display only, display
        /// yes/no, keyboard only, no input no output, and keyboard with display.
        /// </summary>
        private const byte sm_io_capability_displayonly = 0;
        private const byte sm_io_capability_displayyesno = 1;
        private const byte sm_io_capability_keyboardonly = 2;
        private const byte sm_io_capability_noinputnooutput = 3;
        private const byte sm_io_capability_keyboarddisplay = 4;

        //--------------------------------------------------------
        // BLE Commands (class gap)

        private const ushort ble_cmd_gap_set_privacy_flags_id = 0x0600; // Set advertising privacy flags
        /// <summary>
        /// GAP commands take class 0x0600 with numbers 0x00 to 0x0c.
        /// </summary>
        private const ushort ble_cmd_gap_set_mode_id = 0x0601; // Set Adv and Scan Response data
        private const ushort ble_cmd_gap_discover_id = 0x0602; // Discover nearby devices
        private const ushort ble_cmd_gap_connect_direct_id = 0x0603; // Connect to known device
        private const ushort ble_cmd_gap_end_procedure_id = 0x0604; // Cancel current procedure
        private const ushort ble_cmd_gap_connect_selective_id = 0x0605; // Connect using White List
        private const ushort ble_cmd_gap_set_filtering_id = 0x0606; // Set Filtering for Discoverable and Connectable modes
        private const ushort ble_cmd_gap_set_scan_parameters_id = 0x0607; // Configure Scanning
        private const ushort ble_cmd_gap_set_adv_parameters_id = 0x0608; // Configure Advertisements
        private const ushort ble_cmd_gap_set_adv_data_id = 0x0609;
        private const ushort ble_cmd_gap_set_directed_connectable_mode_id = 0x060a; // Put Radio into directed connectable mode
        private const ushort ble_cmd_gap_set_initiating_con_parameters_id = 0x060b; // Configure initiated connection
        private const ushort ble_cmd_gap_set_nonresolvable_address_id = 0x060c;

        //--------------------------------------------------------
        // BLE Responses (class gap)

        private const ushort ble_rsp_gap_set_privacy_flags_id = 0x0600;
        /// <summary>
        /// GAP responses mirror the command ids.
        /// </summary>
        private const ushort ble_rsp_gap_set_mode_id = 0x0601;
        private const ushort ble_rsp_gap_discover_id = 0x0602;
        private const ushort ble_rsp_gap_connect_direct_id = 0x0603;
        private const ushort ble_rsp_gap_end_procedure_id = 0x0604;
        private const ushort ble_rsp_gap_connect_selective_id = 0x0605;
        private const ushort ble_rsp_gap_set_filtering_id = 0x0606;
        private const ushort ble_rsp_gap_set_scan_parameters_id = 0x0607;
        private const ushort ble_rsp_gap_set_adv_parameters_id = 0x0608;
        private const ushort ble_rsp_gap_set_adv_data_id = 0x0609;
        private const ushort ble_rsp_gap_set_directed_connectable_mode_id = 0x060a;
        private const ushort ble_rsp_gap_set_initiating_con_parameters_id = 0x060b;
        private const ushort ble_rsp_gap_set_nonresolvable_address_id = 0x060c;

        //--------------------------------------------------------
        // BLE Events (class gap)

        private const ushort ble_evt_gap_scan_response_id = 0x0600;
        /// <summary>
        /// Only two GAP events are defined: scan response at 0x0600 and mode changed at 0x0601.
        /// </summary>
        private const ushort ble_evt_gap_mode_changed_id = 0x0601;

        /// <summary>
        /// Advertising flag bits 0x01, 0x02, 0x04, 0x10 and 0x20 each stand alone, and 0x08 is left
        /// unassigned in this set.
        /// </summary>
        private const byte GAP_AD_FLAG_LIMITED_DISCOVERABLE = 0x01;
        private const byte GAP_AD_FLAG_GENERAL_DISCOVERABLE = 0x02;
        private const byte GAP_AD_FLAG_BREDR_NOT_SUPPORTED = 0x04;
        private const byte GAP_AD_FLAG_SIMULTANEOUS_LEBREDR_CTRL = 0x10;
        private const byte GAP_AD_FLAG_SIMULTANEOUS_LEBREDR_HOST = 0x20;
        /// <summary>
        /// ANDing with 0x1F keeps bits 0 to 4 of a flags byte. For example, 0x86 &amp; 0x1F = 0x06.
        /// </summary>
        private const byte GAP_AD_FLAG_MASK = 0x1F;

        /// <summary>
        /// Advertising filter policy. Values 1 and 2 each limit one kind of request to the
        /// whitelist, and 3 limits both, matching 1 | 2 = 3. Value 0 filters nothing.
        /// </summary>
        private const byte gap_adv_policy_all = 0;
        private const byte gap_adv_policy_whitelist_scan = 1;
        private const byte gap_adv_policy_whitelist_connect = 2;
        private const byte gap_adv_policy_whitelist_all = 3;

        /// <summary>
        /// Types 0 (public) and 1 (random) match the Bluetooth address type field. Value 2 is a
        /// sentinel outside that pair.
        /// </summary>
        private const byte gap_address_type_public = 0;
        private const byte gap_address_type_random = 1;
        private const byte gap_address_type_invalid = 2;

        /// <summary>
        /// Connectable modes 0 to 3 are chosen one at a time, not combined as flags.
        /// </summary>
        private const byte gap_non_connectable = 0;
        private const byte gap_directed_connectable = 1;
        private const byte gap_undirected_connectable = 2;
        private const byte gap_scannable_non_connectable = 3;

        /// <summary>
        /// Discoverable modes 0 to 4 are an enumeration, so exactly one value is selected at a
        /// time.
        /// </summary>
        private const byte gap_non_discoverable = 0;
        private const byte gap_limited_discoverable = 1;
        private const byte gap_general_discoverable = 2;
        private const byte gap_broadcast = 3;
        private const byte gap_user_data = 4;

        /// <summary>
        /// Discovery modes 0 to 2, one of which is chosen per discovery.
        /// </summary>
        private const byte gap_discover_limited = 0;
        private const byte gap_discover_generic = 1;
        private const byte gap_discover_observation = 2;

        /// <summary>
        /// Values 0 to 6 follow the link-layer advertising PDU type numbering: ADV_IND,
        /// ADV_DIRECT_IND, ADV_NONCONN_IND, SCAN_REQ, SCAN_RSP, CONNECT_REQ and ADV_SCAN_IND.
        /// </summary>
        private const byte GAP_SCAN_HEADER_ADV = 0;
        private const byte GAP_SCAN_HEADER_ADV_DIRECT_IND = 1;
        private const byte GAP_SCAN_HEADER_ADV_NONCONN_IND = 2;
        private const byte GAP_SCAN_HEADER_SCAN_REQ = 3;
        private const byte GAP_SCAN_HEADER_SCAN_RSP = 4;
        private const byte GAP_SCAN_HEADER_CONNECT_REQ = 5;
        private const byte GAP_SCAN_HEADER_ADV_DISCOVER_IND = 6;

        /// <summary>
        /// Scan filter policy: 0 takes every advertiser, and 1 takes only whitelisted ones.
        /// </summary>
        private const byte gap_scan_policy_all = 0;
        private const byte gap_scan_policy_whitelist = 1;

        //--------------------------------------------------------
        // BLE Commands (class hardware)

        private const ushort ble_cmd_hardware_io_port_config_irq_id = 0x0700; // IRQ
        /// <summary>
        /// Hardware commands take class 0x0700 with numbers 0x00 to 0x16. That top number, 0x16, is
        /// the largest per-class number of any class and still stays clear of bit 0x80.
        /// </summary>
        private const ushort ble_cmd_hardware_set_soft_timer_id = 0x0701; // Soft Timer
        private const ushort ble_cmd_hardware_adc_read_id = 0x0702; // ADC Read
        private const ushort ble_cmd_hardware_io_port_config_direction_id = 0x0703; // GPIO Direction
        private const ushort ble_cmd_hardware_io_port_config_function_id = 0x0704; // GPIO Function
        private const ushort ble_cmd_hardware_io_port_config_pull_id = 0x0705; // GPIO Pull Mode
        private const ushort ble_cmd_hardware_io_port_write_id = 0x0706; // GPIO Write
        private const ushort ble_cmd_hardware_io_port_read_id = 0x0707; // GPIO Read
        private const ushort ble_cmd_hardware_spi_config_id = 0x0708; // SPI Config
        private const ushort ble_cmd_hardware_spi_transfer_id = 0x0709; // SPI Data
        private const ushort ble_cmd_hardware_i2c_read_id = 0x070a; // I2C Read
        private const ushort ble_cmd_hardware_i2c_write_id = 0x070b; // I2C Write
        private const ushort ble_cmd_hardware_set_txpower_id = 0x070c; // Set TX power
        private const ushort ble_cmd_hardware_timer_comparator_id = 0x070d; // Comparator
        private const ushort ble_cmd_hardware_io_port_irq_enable_id = 0x070e; // GPIO Enable
        private const ushort ble_cmd_hardware_io_port_irq_direction_id = 0x070f; // GPIO Direction
        private const ushort ble_cmd_hardware_analog_comparator_enable_id = 0x0710; // Analog Comparator Enable
        private const ushort ble_cmd_hardware_analog_comparator_read_id = 0x0711; // Analog Comparator Output
        private const ushort ble_cmd_hardware_analog_comparator_config_irq_id = 0x0712; // Analog Comparator IRQ
        private const ushort ble_cmd_hardware_set_rxgain_id = 0x0713; // Enable/Disable boosted RX gain
        private const ushort ble_cmd_hardware_usb_enable_id = 0x0714; // Enable/Disable USB pull-up hack
        private const ushort ble_cmd_hardware_sleep_enable_id = 0x0715; // Enable/Disable sleep control
        private const ushort ble_cmd_hardware_get_timestamp_id = 0x0716; // Power Analysis

        //--------------------------------------------------------
        // BLE Responses (class hardware)

        private const ushort ble_rsp_hardware_io_port_config_irq_id = 0x0700;
        /// <summary>
        /// Hardware responses mirror the command ids from 0x0700 to 0x0716.
        /// </summary>
        private const ushort ble_rsp_hardware_set_soft_timer_id = 0x0701;
        private const ushort ble_rsp_hardware_adc_read_id = 0x0702;
        private const ushort ble_rsp_hardware_io_port_config_direction_id = 0x0703;
        private const ushort ble_rsp_hardware_io_port_config_function_id = 0x0704;
        private const ushort ble_rsp_hardware_io_port_config_pull_id = 0x0705;
        private const ushort ble_rsp_hardware_io_port_write_id = 0x0706;
        private const ushort ble_rsp_hardware_io_port_read_id = 0x0707;
        private const ushort ble_rsp_hardware_spi_config_id = 0x0708;
        private const ushort ble_rsp_hardware_spi_transfer_id = 0x0709;
        private const ushort ble_rsp_hardware_i2c_read_id = 0x070a;
        private const ushort ble_rsp_hardware_i2c_write_id = 0x070b;
        private const ushort ble_rsp_hardware_set_txpower_id = 0x070c;
        private const ushort ble_rsp_hardware_timer_comparator_id = 0x070d;
        private const ushort ble_rsp_hardware_io_port_irq_enable_id = 0x070e;
        private const ushort ble_rsp_hardware_io_port_irq_direction_id = 0x070f;
        private const ushort ble_rsp_hardware_analog_comparator_enable_id = 0x0710;
        private const ushort ble_rsp_hardware_analog_comparator_read_id = 0x0711;
        private const ushort ble_rsp_hardware_analog_comparator_config_irq_id = 0x0712;
        private const ushort ble_rsp_hardware_set_rxgain_id = 0x0713;
        private const ushort ble_rsp_hardware_usb_enable_id = 0x0714;
        private const ushort ble_rsp_hardware_sleep_enable_id = 0x0715;
        private const ushort ble_rsp_hardware_get_timestamp_id = 0x0716;

        //--------------------------------------------------------
        // BLE Events (class hardware)

        private const ushort ble_evt_hardware_io_port_status_id = 0x0700;
        /// <summary>
        /// Hardware events run from 0x0700 to 0x0704.
        /// </summary>
        private const ushort ble_evt_hardware_soft_timer_id = 0x0701;
        private const ushort ble_evt_hardware_adc_result_id = 0x0702;
        private const ushort ble_evt_hardware_analog_comparator_status_id = 0x0703;
        private const ushort ble_evt_hardware_radio_error_id = 0x0704;

        //--------------------------------------------------------
        // BLE Commands (class test)

        private const ushort ble_cmd_test_phy_tx_id = 0x0800; // Start a transmitter
        /// <summary>
        /// Test commands take class 0x0800 with numbers 0x00 to 0x06.
        /// </summary>
        private const ushort ble_cmd_test_phy_rx_id = 0x0801; // Start a receiver
        private const ushort ble_cmd_test_phy_end_id = 0x0802; // End TX/RX
        private const ushort ble_cmd_test_phy_reset_id = 0x0803; // Reset radio
        private const ushort ble_cmd_test_get_channel_map_id = 0x0804; // Generate PRBS
        private const ushort ble_cmd_test_debug_id = 0x0805; // TEST Debug Commands
        private const ushort ble_cmd_test_channel_mode_id = 0x0806; // Set Hopping or non hopping mode

        //--------------------------------------------------------
        // BLE Responses (class test)

        private const ushort ble_rsp_test_phy_tx_id = 0x0800;
        /// <summary>
        /// Test responses mirror the commands, and no test-class events are defined alongside them.
        /// </summary>
        private const ushort ble_rsp_test_phy_rx_id = 0x0801;
        private const ushort ble_rsp_test_phy_end_id = 0x0802;
        private const ushort ble_rsp_test_phy_reset_id = 0x0803;
        private const ushort ble_rsp_test_get_channel_map_id = 0x0804;
        private const ushort ble_rsp_test_debug_id = 0x0805;
        private const ushort ble_rsp_test_channel_mode_id = 0x0806;

        //--------------------------------------------------------
        // BLE Commands (class DFU)

        private const ushort ble_cmd_dfu_reset_id = 0x0900; // Reset
        /// <summary>
        /// DFU commands take class 0x0900, the highest class value, with numbers 0x00 to 0x03.
        /// </summary>
        private const ushort ble_cmd_dfu_flash_set_address_id = 0x0901; // Set DFU address
        private const ushort ble_cmd_dfu_flash_upload_id = 0x0902; // Upload firmware data
        private const ushort ble_cmd_dfu_flash_upload_finish_id = 0x0903; // Upload completed

        //--------------------------------------------------------
        // BLE Responses (class DFU)

        private const ushort ble_rsp_dfu_reset_id = 0x0900;
        /// <summary>
        /// DFU responses mirror the four command ids. The single DFU event, boot, shares 0x0900
        /// with the DFU reset command.
        /// </summary>
        private const ushort ble_rsp_dfu_flash_set_address_id = 0x0901;
        private const ushort ble_rsp_dfu_flash_upload_id = 0x0902;
        private const ushort ble_rsp_dfu_flash_upload_finish_id = 0x0903;

        //--------------------------------------------------------
        // BLE Events (class DFU)

        private const ushort ble_evt_dfu_boot_id = 0x0900;

        //--------------------------------------------------------
        // Constants

        private const ushort ble_errspc_bg = 0x100; // error code contains bluegiga error
        /// <summary>
        /// Error spaces use the same layout as message ids: the high byte names the space and the
        /// low byte carries that protocol's own code. For example, 0x405 &amp; 0xFF00 = 0x400
        /// (ATT), and 0x405 &amp; 0x00FF = 0x05, the ATT code for insufficient authentication.
        /// </summary>
        private const ushort ble_errspc_bt = 0x200; // error code contains Bluetooth stack error
        private const ushort ble_errspc_smp = 0x300; // error code contains Bluetooth SMP error
        private const ushort ble_errspc_att = 0x400; // error code contains Bluetooth ATT error
        /// <summary>
        /// Zero means success outside any space. The stack space also has its own success value,
        /// 0x200, whose low byte is likewise zero.
        /// </summary>
        private const ushort ble_err_success = 0x000; // No error
        /// <summary>
        /// Dongle-specific errors run from 0x180 to 0x18c in the 0x100 space. Each of them has bit
        /// 7 set in the low byte.
        /// </summary>
        private const ushort ble_err_invalid_param = 0x180; // Command contained invalid parameter
        private const ushort ble_err_wrong_state = 0x181; // Device is in wrong state for command
        private const ushort ble_err_out_of_memory = 0x182; // Device has run out of memory
        private const ushort ble_err_not_implemented = 0x183; // Feature is not implemented
        private const ushort ble_err_invalid_command = 0x184; // Command was not recognized
        private const ushort ble_err_timeout = 0x185; // Command or procedure failed due to timeout
        private const ushort ble_err_not_connected = 0x186; // Connection handle passed is to command is not a valid handle
        private const ushort ble_err_flow = 0x187; // Command would cause either underflow or overflow error
        private const ushort ble_err_user_attribute = 0x188; // User attribute was accessed through API which is not supported
        private const ushort ble_err_invalid_license_key = 0x189; // No valid license key found
        private const ushort ble_err_command_too_long = 0x18a; // Command maximum length exceeded
        private const ushort ble_err_out_of_bonds = 0x18b; // Bonding procedure can't be started because device has no space left for bond.
        private const ushort ble_err_script_overflow = 0x18c; // Script instruction entry operation caused buffer overflow
        /// <summary>
        /// Stack errors carry the HCI error code in the low byte. For example, 0x208 = 0x200 +
        /// 0x08, the HCI connection timeout code.
        /// </summary>
        private const ushort ble_err_bt_error_success = 0x200; // Success
        private const ushort ble_err_bt_bt_error_authentication_failure = 0x205; // Authentication Failure
        private const ushort ble_err_bt_pin_or_key_missing = 0x206; // PIN or Key Missing
        private const ushort ble_err_bt_bt_error_memory_capacity_exceeded = 0x207; // Memory Capacity Exceeded
        private const ushort ble_err_bt_connection_timeout = 0x208; // Connection TimeoutConnection Failed to be Established
        private const ushort ble_err_bt_connection_limit_exceeded = 0x209; // Connection Limit Exceeded
        private const ushort ble_err_bt_bt_error_command_disallowed = 0x20c; // Command DisallowedConnection Rejected due to Limited Resources
        private const ushort ble_err_bt_bt_error_invalid_command_parameters = 0x212; // Invalid Command Parameters
        private const ushort ble_err_bt_bt_error_remote_user_terminated = 0x213; // Remote User Terminated ConnectionConnection Rejected Due To Security Reasons
        private const ushort ble_err_bt_bt_error_connection_terminated_by_local_host = 0x216; // Connection Terminated By Local HostConnection Rejected due to Unacceptable BD_ADDR
        private const ushort ble_err_bt_bt_error_ll_response_timeout = 0x222; // LL Response Timeout
        private const ushort ble_err_bt_bt_error_ll_instant_passed = 0x228; // LL Procedure Collision
        private const ushort ble_err_bt_bt_error_controller_busy = 0x23a; // Controller Busy
        private const ushort ble_err_bt_bt_error_unacceptable_connection_interval = 0x23b; // Unacceptable Connection Interval
        private const ushort ble_err_bt_bt_error_directed_advertising_timeout = 0x23c; // Directed Advertising Timeout
        private const ushort ble_err_bt_bt_error_connection_terminated_due_to_mic_failure = 0x23d; // Connection Terminated Due To MIC Failure
        private const ushort ble_err_bt_bt_error_connection_failed_to_be_established = 0x23e; // Connection Failed to be Established
        /// <summary>
        /// SMP errors 0x301 to 0x30a carry the Security Manager pairing-failed reason in the low
        /// byte. For example, 0x306 is reason 0x06, encryption key size.
        /// </summary>
        private const ushort ble_err_smp_passkey_entry_failed = 0x301; // SMP Passkey Entry Failed
        private const ushort ble_err_smp_oob_not_available = 0x302; // SMP OOB Not Available
        private const ushort ble_err_smp_authentication_requirements = 0x303; // SMP Authentication Requirements
        private const ushort ble_err_smp_confirm_value_failed = 0x304; // SMP Confirm Value Failed
        private const ushort ble_err_smp_pairing_not_supported = 0x305; // SMP Pairing Not Supported
        private const ushort ble_err_smp_encryption_key_size = 0x306; // SMP Encryption Key Size
        private const ushort ble_err_smp_command_not_supported = 0x307; // SMP Command Not Supported
        private const ushort ble_err_smp_unspecified_reason = 0x308; // SMP Unspecified Reason
        private const ushort ble_err_smp_repeated_attempts = 0x309; // SMP Repeated Attempts
        private const ushort ble_err_smp_invalid_parameters = 0x30a; // SMP Invalid Parameters
        /// <summary>
        /// ATT errors 0x401 to 0x411 carry the ATT error code in the low byte, so subtracting 0x400
        /// gives the raw ATT code.
        /// </summary>
        private const ushort ble_err_att_invalid_handle = 0x401; // Invalid Handle
        private const ushort ble_err_att_read_not_permitted = 0x402; // Read Not Permitted
        private const ushort ble_err_att_write_not_permitted = 0x403; // Write Not Permitted
        private const ushort ble_err_att_invalid_pdu = 0x404; // Invalid PDU
        private const ushort ble_err_att_insufficient_authentication = 0x405; // Insufficient Authentication
        private const ushort ble_err_att_request_not_supported = 0x406; // Request Not Supported
        private const ushort ble_err_att_invalid_offset = 0x407; // Invalid Offset
        private const ushort ble_err_att_insufficient_authorization = 0x408; // Insufficient Authorization
        private const ushort ble_err_att_prepare_queue_full = 0x409; // Prepare Queue Full
        private const ushort ble_err_att_att_not_found = 0x40a; // Attribute Not Found
        private const ushort ble_err_att_att_not_long = 0x40b; // Attribute Not Long
        private const ushort ble_err_att_insufficient_enc_key_size = 0x40c; // Insufficient Encryption Key Size
        private const ushort ble_err_att_invalid_att_length = 0x40d; // Invalid Attribute Value Length
        private const ushort ble_err_att_unlikely_error = 0x40e; // Unlikely Error
        private const ushort ble_err_att_insufficient_encryption = 0x40f; // Insufficient Encryption
        private const ushort ble_err_att_unsupported_group_type = 0x410; // Unsupported Group Type
        private const ushort ble_err_att_insufficient_resources = 0x411; // Insufficient Resources
        /// <summary>
        /// 0x480 = 0x400 + 0x80, the first of the ATT codes reserved for errors defined by the
        /// application.
        /// </summary>
        private const ushort ble_err_att_application = 0x480; // Error code for Application
    }
}
