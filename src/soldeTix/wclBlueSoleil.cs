/*
 * Defines the numeric error codes, flags, sizes and names used with the Bluetooth SDK, the static
 * delegate fields that hold its entry points, and the first guarded wrappers over those fields.
 * Error codes are built as a band base plus an offset, so each family of errors occupies its own
 * numeric range. Each wrapper reads its delegate field and calls it only when the field is
 * non-null; otherwise it returns a fixed failure value, so a call made before the entry point is
 * set fails quietly instead of throwing. All state is static and shared by every part of the
 * partial class, including the radio instance field.
 */
using System.Collections.Concurrent;
using System.Timers;

namespace soldeTix {
  static partial class wclBlueSoleil {
		#region BTSDK error return values type define

		/// <summary>
		/// Zero means success. BTSDK_ER_APPEXTEND_INDEX is also 0, so it works only as a base for
		/// offsets, and every error code derived below from a base is greater than zero.
		/// </summary>
		private const int BTSDK_OK = 0;

		/* Application extend error code */
		private const int BTSDK_ER_APPEXTEND_INDEX				            = 0;
		/// <summary>
		/// Evaluates to 0 + 0x06 = 6. The wrappers at the end of the class return this value when
		/// their entry point is unset, so the caller sees the same code as a failed initialisation.
		/// </summary>
		private const int BTSDK_ER_FAIL_INITIALIZE_BTSDK			        = (BTSDK_ER_APPEXTEND_INDEX + 0x06);

		/* Service Discovery Protocol error */
		private const int BTSDK_ER_SDP_INDEX					              = 192;
		/// <summary>
		/// The SDP codes are 192, 193 and 194. BTSDK_ER_SERVER_IS_ACTIVE has offset 0x00 and
		/// therefore equals the base itself.
		/// </summary>
		private const int BTSDK_ER_SERVER_IS_ACTIVE					        = (BTSDK_ER_SDP_INDEX + 0x00);
		private const int BTSDK_ER_NO_SERVICE						            = (BTSDK_ER_SDP_INDEX + 0x01);
		private const int BTSDK_ER_SERVICE_RECORD_NOT_EXIST			    	= (BTSDK_ER_SDP_INDEX + 0x02);
		
		/* BTSDK general error */
		private const int BTSDK_ER_GENERAL_INDEX								    = 768;
		/// <summary>
		/// The general codes run without gaps from 768 + 0x01 = 769 up to 768 + 0x0F = 783. Offset
		/// 0x00 gets no separate name here.
		/// </summary>
		private const int BTSDK_ER_HANDLE_NOT_EXIST		                = (BTSDK_ER_GENERAL_INDEX+0x01);
		private const int BTSDK_ER_OPERATION_FAILURE	                = (BTSDK_ER_GENERAL_INDEX+0x02);
		private const int BTSDK_ER_SDK_UNINIT			                    = (BTSDK_ER_GENERAL_INDEX+0x03);
		private const int BTSDK_ER_INVALID_PARAMETER	                = (BTSDK_ER_GENERAL_INDEX+0x04);
		private const int BTSDK_ER_NULL_POINTER			                  = (BTSDK_ER_GENERAL_INDEX+0x05);
		private const int BTSDK_ER_NO_MEMORY			                    = (BTSDK_ER_GENERAL_INDEX+0x06);
		private const int BTSDK_ER_BUFFER_NOT_ENOUGH	                = (BTSDK_ER_GENERAL_INDEX+0x07);
		private const int BTSDK_ER_FUNCTION_NOTSUPPORT	              = (BTSDK_ER_GENERAL_INDEX+0x08);
		private const int BTSDK_ER_NO_FIXED_PIN_CODE	                = (BTSDK_ER_GENERAL_INDEX+0x09);
		private const int BTSDK_ER_CONNECTION_EXIST		                = (BTSDK_ER_GENERAL_INDEX+0x0A);
		private const int BTSDK_ER_OPERATION_CONFLICT	                = (BTSDK_ER_GENERAL_INDEX+0x0B);
		private const int BTSDK_ER_NO_MORE_CONNECTION_ALLOWED		      = (BTSDK_ER_GENERAL_INDEX+0x0C);
		private const int BTSDK_ER_ITEM_EXIST							            = (BTSDK_ER_GENERAL_INDEX+0x0D);
		private const int BTSDK_ER_ITEM_INUSE							            = (BTSDK_ER_GENERAL_INDEX+0x0E);
    private const int BTSDK_ER_DEVICE_UNPAIRED                    = (BTSDK_ER_GENERAL_INDEX+0x0F);

		/* HCI return status */
		private const int BTSDK_ER_HCI_INDEX							            = 1024;
		/// <summary>
		/// The HCI band starts at 1024 and runs from 1024 + 0x01 = 1025 up to 1024 + 0x35 = 1077.
		/// </summary>
		private const int BTSDK_ER_UNKNOWN_HCI_COMMAND					      = (BTSDK_ER_HCI_INDEX+0x01);
		private const int BTSDK_ER_NO_CONNECTION						          = (BTSDK_ER_HCI_INDEX+0x02);
		private const int BTSDK_ER_HARDWARE_FAILURE    					      = (BTSDK_ER_HCI_INDEX+0x03);
		private const int BTSDK_ER_PAGE_TIMEOUT							          = (BTSDK_ER_HCI_INDEX+0x04);
		private const int BTSDK_ER_AUTHENTICATION_FAILURE				      = (BTSDK_ER_HCI_INDEX+0x05);
		private const int BTSDK_ER_KEY_MISSING							          = (BTSDK_ER_HCI_INDEX+0x06);
		private const int BTSDK_ER_MEMORY_FULL							          = (BTSDK_ER_HCI_INDEX+0x07);
		private const int BTSDK_ER_CONNECTION_TIMEOUT					        = (BTSDK_ER_HCI_INDEX+0x08);
		private const int BTSDK_ER_MAX_NUMBER_OF_CONNECTIONS			      = (BTSDK_ER_HCI_INDEX+0x09);
		private const int BTSDK_ER_MAX_NUMBER_OF_SCO_CONNECTIONS		    = (BTSDK_ER_HCI_INDEX+0x0A);
		private const int BTSDK_ER_ACL_CONNECTION_ALREADY_EXISTS		    = (BTSDK_ER_HCI_INDEX+0x0B);
		private const int BTSDK_ER_COMMAND_DISALLOWED					        = (BTSDK_ER_HCI_INDEX+0x0C);
		private const int BTSDK_ER_HOST_REJECTED_LIMITED_RESOURCES		  = (BTSDK_ER_HCI_INDEX+0x0D);
		private const int BTSDK_ER_HOST_REJECTED_SECURITY_REASONS		    = (BTSDK_ER_HCI_INDEX+0x0E);
		private const int BTSDK_ER_HOST_REJECTED_PERSONAL_DEVICE		    = (BTSDK_ER_HCI_INDEX+0x0F);
		private const int BTSDK_ER_HOST_TIMEOUT							          = (BTSDK_ER_HCI_INDEX+0x10);
		private const int BTSDK_ER_UNSUPPORTED_FEATURE					        = (BTSDK_ER_HCI_INDEX+0x11);
		private const int BTSDK_ER_INVALID_HCI_COMMAND_PARAMETERS		    = (BTSDK_ER_HCI_INDEX+0x12);
		private const int BTSDK_ER_PEER_DISCONNECTION_USER_END			    = (BTSDK_ER_HCI_INDEX+0x13);
		private const int BTSDK_ER_PEER_DISCONNECTION_LOW_RESOURCES		  = (BTSDK_ER_HCI_INDEX+0x14);
		private const int BTSDK_ER_PEER_DISCONNECTION_TO_POWER_OFF		  = (BTSDK_ER_HCI_INDEX+0x15);
		private const int BTSDK_ER_LOCAL_DISCONNECTION					        = (BTSDK_ER_HCI_INDEX+0x16);
		private const int BTSDK_ER_REPEATED_ATTEMPTS					          = (BTSDK_ER_HCI_INDEX+0x17);
		private const int BTSDK_ER_PAIRING_NOT_ALLOWED					        = (BTSDK_ER_HCI_INDEX+0x18);
		private const int BTSDK_ER_UNKNOWN_LMP_PDU						        = (BTSDK_ER_HCI_INDEX+0x19);
		private const int BTSDK_ER_UNSUPPORTED_REMOTE_FEATURE			      = (BTSDK_ER_HCI_INDEX+0x1A);
		private const int BTSDK_ER_SCO_OFFSET_REJECTED					        = (BTSDK_ER_HCI_INDEX+0x1B);
		private const int BTSDK_ER_SCO_INTERVAL_REJECTED				        = (BTSDK_ER_HCI_INDEX+0x1C);
		private const int BTSDK_ER_SCO_AIR_MODE_REJECTED				        = (BTSDK_ER_HCI_INDEX+0x1D);
		private const int BTSDK_ER_INVALID_LMP_PARAMETERS				        = (BTSDK_ER_HCI_INDEX+0x1E);
		private const int BTSDK_ER_UNSPECIFIED_ERROR					          = (BTSDK_ER_HCI_INDEX+0x1F);
		private const int BTSDK_ER_UNSUPPORTED_LMP_PARAMETER_VALUE		  = (BTSDK_ER_HCI_INDEX+0x20);
		private const int BTSDK_ER_ROLE_CHANGE_NOT_ALLOWED				      = (BTSDK_ER_HCI_INDEX+0x21);
		private const int BTSDK_ER_LMP_RESPONSE_TIMEOUT					        = (BTSDK_ER_HCI_INDEX+0x22);
		private const int BTSDK_ER_LMP_ERROR_TRANSACTION_COLLISION		  = (BTSDK_ER_HCI_INDEX+0x23);
		private const int BTSDK_ER_LMP_PDU_NOT_ALLOWED					        = (BTSDK_ER_HCI_INDEX+0x24);
		private const int BTSDK_ER_ENCRYPTION_MODE_NOT_ACCEPTABLE		    = (BTSDK_ER_HCI_INDEX+0x25);
		private const int BTSDK_ER_UNIT_KEY_USED						          = (BTSDK_ER_HCI_INDEX+0x26);
		private const int BTSDK_ER_QOS_IS_NOT_SUPPORTED					        = (BTSDK_ER_HCI_INDEX+0x27);
		private const int BTSDK_ER_INSTANT_PASSED						          = (BTSDK_ER_HCI_INDEX+0x28);
		private const int BTSDK_ER_PAIRING_WITH_UNIT_KEY_NOT_SUPPORTED	      = (BTSDK_ER_HCI_INDEX+0x29);
		private const int BTSDK_ER_DIFFERENT_TRANSACTION_COLLISION		  = (BTSDK_ER_HCI_INDEX+0x2A);
		/// <summary>
		/// The offsets are not contiguous: 0x2A is followed by 0x2C, and later 0x30, 0x32 and 0x34
		/// appear, so 1067, 1073 and 1075 have no name. Mapping a code to a name by position in a
		/// list instead of by value would therefore shift every later entry.
		/// </summary>
		private const int BTSDK_ER_QOS_UNACCEPTABLE_PARAMETER			      = (BTSDK_ER_HCI_INDEX+0x2C);
		private const int BTSDK_ER_QOS_REJECTED							          = (BTSDK_ER_HCI_INDEX+0x2D);
		private const int BTSDK_ER_CHANNEL_CLASS_NOT_SUPPORTED			      = (BTSDK_ER_HCI_INDEX+0x2E);
		private const int BTSDK_ER_INSUFFICIENT_SECURITY				          = (BTSDK_ER_HCI_INDEX+0x2F);
		private const int BTSDK_ER_PARAMETER_OUT_OF_RANGE				          = (BTSDK_ER_HCI_INDEX+0x30);
		private const int BTSDK_ER_ROLE_SWITCH_PENDING					          = (BTSDK_ER_HCI_INDEX+0x32);
		private const int BTSDK_ER_RESERVED_SLOT_VIOLATION				        = (BTSDK_ER_HCI_INDEX+0x34);
		private const int BTSDK_ER_ROLE_SWITCH_FAILED					          = (BTSDK_ER_HCI_INDEX+0x35);

		/* CTP GW index table */
		private const int BTSDK_ER_CTP_GW_EXIST							          = (1280+0x00);
		/// <summary>
		/// The CTP codes use the literal 1280 instead of a named base and run from 1280 to 1283.
		/// The code on the line above has offset 0x00 and equals 1280 itself.
		/// </summary>
		private const int BTSDK_ER_CTP_GW_NONEXIST						        = (1280+0x01);
		private const int BTSDK_ER_USER_HANGUP							          = (1280+0x02);
		private const int BTSDK_ER_REMOTE_HANGUP						          = (1280+0x03);
	
		/* Serial wrapper */
		private const int BTSDK_ER_SWRAPINDX							            = 1792;
		/// <summary>
		/// The serial wrapper codes use four-digit hex offsets, but the arithmetic is the same:
		/// 1792 + 0x0001 = 1793 and 1792 + 0x0002 = 1794.
		/// </summary>
		private const int BTSDK_ER_COM_INUSED							            = (BTSDK_ER_SWRAPINDX+0x0001);
		private const int BTSDK_ER_COM_OPENNOTCOMPLETED					      = (BTSDK_ER_SWRAPINDX+0x0002);

		/* BLE attribute protocol error index table */
		private const int BTSDK_ER_BLE_INDEX							            = 2048;
		/// <summary>
		/// The first three ATT codes are written as offset plus base and the rest as base plus
		/// offset; both forms give the same sum. The sequence runs from 2049 to 2048 + 0x11 = 2065.
		/// </summary>
		private const int BTSDK_ER_ATT_INVALID_HANDLE					        = (1+BTSDK_ER_BLE_INDEX);
		private const int BTSDK_ER_ATT_READ_NOT_PERMITTED				        = (2+BTSDK_ER_BLE_INDEX);
		private const int BTSDK_ER_ATT_WRITE_NOT_PERMITTED				      = (3+BTSDK_ER_BLE_INDEX);
		private const int BTSDK_ER_ATT_INVALID_PDU						          = (BTSDK_ER_BLE_INDEX + 0x04);
		private const int BTSDK_ER_ATT_INSUFFICIENT_AUTHENTICATION		    = (BTSDK_ER_BLE_INDEX + 0x05);
		private const int BTSDK_ER_ATT_REQUEST_NOT_SUPPORTED			        = (BTSDK_ER_BLE_INDEX + 0x06);
		private const int BTSDK_ER_ATT_INVALID_OFFSET					          = (BTSDK_ER_BLE_INDEX + 0x07);
		private const int BTSDK_ER_ATT_INSUFFICIENT_AUTHORIZATION		    = (BTSDK_ER_BLE_INDEX + 0x08);
		private const int BTSDK_ER_ATT_PREPARE_QUEUE_FULL				        = (BTSDK_ER_BLE_INDEX + 0x09);
		private const int BTSDK_ER_ATT_ATTRIBUTE_NOT_FOUND				      = (BTSDK_ER_BLE_INDEX + 0x0A);
		private const int BTSDK_ER_ATT_ATTRIBUTE_NOT_LONG				        = (BTSDK_ER_BLE_INDEX + 0x0B);
		private const int BTSDK_ER_ATT_INSUFFICIENT_ENCRYPTION_KEYSIZE	    = (BTSDK_ER_BLE_INDEX + 0x0C);
		private const int BTSDK_ER_ATT_INVALID_ATTRIBUTE_VALUE_LENGTH	      = (BTSDK_ER_BLE_INDEX + 0x0D);
		private const int BTSDK_ER_ATT_UNLIKELY_ERROR					          = (BTSDK_ER_BLE_INDEX + 0x0E);
		private const int BTSDK_ER_ATT_INSUFFICIENT_ENCRYPTION			    = (BTSDK_ER_BLE_INDEX + 0x0F);
		private const int BTSDK_ER_ATT_UNSUPPORTED_GROUPTYPE			        = (BTSDK_ER_BLE_INDEX + 0x10);
		private const int BTSDK_ER_ATT_INSUFFICIENT_RESOURCES			        = (BTSDK_ER_BLE_INDEX + 0x11);

		/// <summary>
		/// These are written as hex literals rather than as base plus offset. 0x08FD = 2048 + 0xFD
		/// = 2301, and 0x08FF = 2303 is the last value below 2048 + 0x100. A range test from
		/// BTSDK_ER_BLE_INDEX up to 0x08FF therefore covers them together with the sequential ATT
		/// codes.
		/// </summary>
		private const int BTSDK_ER_ATT_CCC_IMPROPERLY_CONFIGURED		      = 0x08FD;
		private const int BTSDK_ER_ATT_PROCEDURE_ALREADY_IN_PROGRESS	      = 0x08FE;
		private const int BTSDK_ER_ATT_OUT_OF_RANGE						            = 0x08FF;

		/// <summary>
		/// These are also literals: 0x08E9 = 2281 through 0x08EE = 2286. They fall between the last
		/// sequential code (2065) and the group above (2301), and 0x08EA has no name in this list.
		/// </summary>
		private const int BTSDK_ER_ATT_SMP_FAILED						              = 0x08E9;
		private const int BTSDK_ER_ATT_TASK_CANCEL						            = 0x08EB;
		private const int BTSDK_ER_ATT_BTSTACK_RELEASED					          = 0x08EC;
		private const int BTSDK_ER_ATT_TL_CONNECT_FAILED				          = 0x08ED;
		private const int BTSDK_ER_ATT_RESPONSE_TIMEOUT					          = 0x08EE;

		#endregion

		#region type flag define
		/// <summary>
		/// SDK booleans are bytes. A test against BTSDK_TRUE treats any value other than 1 as
		/// false, while a test against BTSDK_FALSE treats it as true. For example, a returned 2
		/// reads differently under the two tests, so callers of one function should use one form
		/// consistently.
		/// </summary>
		private const byte BTSDK_TRUE = 1;
		private const byte BTSDK_FALSE = 0;

		/* BTSDK_StatusInfo flags */
		private const ushort BTSDK_BLUETOOTH_STATUS_FLAG = 2;

		/* BTSDK_Bluetooth status information */
		private const ushort BTSDK_BTSTATUS_TURNON = 1;
		/// <summary>
		/// The Bluetooth status values run from 1 to 4 and are whole values rather than bits. None
		/// of them is zero, so a zero-initialised status matches no named state.
		/// </summary>
		private const ushort BTSDK_BTSTATUS_TURNOFF = 2;
		private const ushort BTSDK_BTSTATUS_HWPLUGGED = 3;
		private const ushort BTSDK_BTSTATUS_HWPULLED = 4;

		/* discoverable mode */
		private const byte BTSDK_GENERAL_DISCOVERABLE = 1;
		/// <summary>
		/// BTSDK_DISCOVERABLE and BTSDK_GENERAL_DISCOVERABLE both equal 1, so a mode value cannot
		/// tell them apart. BTSDK_CONNECTABLE is 4, a bit separate from 1, so OR-ing the two gives
		/// 5 with no overlap.
		/// </summary>
		private const byte BTSDK_DISCOVERABLE = 1;
		private const byte BTSDK_CONNECTABLE = 4;

		/* device name length */
		private const byte BTSDK_DEVNAME_LEN = 64;

		/* device address length */
		private const byte BTSDK_BDADDR_LEN = 6;

		/* linkkey length */
		private const byte BTSDK_LINKKEY_LEN = 16;

		/* shortcut name length */
		private const byte BTSDK_SHORTCUT_NAME_LEN = 100;

		/* service name length */
		private const byte BTSDK_SERVICENAME_MAXLENGTH = 80;


		/* BTSDK_RemoteServiceAttribute flags */
		private const ushort BTSDK_RSAM_SERVICENAME = 0x0001;
		/* Present in ulistSDPAttribID------------*/
		private const ushort BTSDK_RSAM_EXTATTRIBUTES = 0x0002;

		/* for ulSDPPatternCount */
		private const ushort BTSDK_MAX_SEARCH_PATTERNS =12;
		/* invalid handle, keep same as windows SDK value */
		private const uint BTSDK_INVALID_HANDLE = 0;

		/* remote device enumeration flags */
		private const uint BTSDK_ERD_FLAG_NOLIMIT = 0;
		/// <summary>
		/// BTSDK_ERD_FLAG_NOLIMIT is 0 and sets no bit, so OR-ing it with BTSDK_ERD_FLAG_PAIRED
		/// still gives 1.
		/// </summary>
		private const uint BTSDK_ERD_FLAG_PAIRED = 1;
		
		/* remote device type */
		private const byte BTSDK_DEV_TYPE_LE_ONLY = 1;
		/// <summary>
		/// 0x11 equals 0x10 | 0x01, the BR/EDR-only value OR-ed with the LE-only value. A bit test
		/// for 0x01 matches both LE_ONLY and BREDR_LE, a bit test for 0x10 matches both BREDR_ONLY
		/// and BREDR_LE, and only an equality test separates all three.
		/// </summary>
		private const byte BTSDK_DEV_TYPE_BREDR_ONLY = 0x10;
		private const byte BTSDK_DEV_TYPE_BREDR_LE = 0x11;


		/* event type */
		private const byte BTSDK_PIN_CODE_IND = 0;
		/// <summary>
		/// The event type values have gaps: 7, 10, 19 to 22 and 24 have no name here. Code that
		/// indexes a dense array by event type must size the array to 26 entries and allow for
		/// unnamed slots.
		/// </summary>
		private const byte BTSDK_LINK_KEY_REQ_IND = 1;
		private const byte BTSDK_LINK_KEY_NOTIF_IND = 2;
		private const byte BTSDK_AUTHENTICATION_FAIL_IND = 3;
		private const byte BTSDK_INQUIRY_RESULT_IND = 4;
		private const byte BTSDK_INQUIRY_COMPLETE_IND = 5;
		private const byte BTSDK_AUTHORIZATION_IND = 6;
		private const byte BTSDK_CONNECTION_COMPLETE_IND = 8;
		private const byte BTSDK_CONNECTION_EVENT_IND = 9;
		private const byte BTSDK_VENDOR_EVENT_IND = 11;
		private const byte BTSDK_IOCAP_REQ_IND = 12;
		private const byte BTSDK_USR_CFM_REQ_IND = 13;
		private const byte BTSDK_PASSKEY_REQ_IND = 14;
		private const byte BTSDK_REM_OOBDATA_REQ_IND = 15;
		private const byte BTSDK_PASSKEY_NOTIF_IND = 16;
		private const byte BTSDK_SIMPLE_PAIR_COMPLETE_IND = 17;
		private const byte BTSDK_OBEX_AUTHEN_REQ_IND = 18;
		private const byte BTSDK_DISCONNECTION_COMPLETE_IND = 23;
		private const byte BTSDK_DEVICE_FOUND_IND = 25;

		/* IO capability request reply */
		private const byte BTSDK_IOCAP_DISPLAY_ONLY = 0;
		/// <summary>
		/// The IO capability values 0 through 4 are consecutive. BTSDK_IOCAP_UNDEFINED is 0xFF =
		/// 255, outside that range, so it never collides with a named capability.
		/// </summary>
		private const byte BTSDK_IOCAP_DISPLAY_YESNO = 1;
		private const byte BTSDK_IOCAP_KB_ONLY = 2;
		private const byte BTSDK_IOCAP_NOIO = 3;
		private const byte BTSDK_IOCAP_DISPLAY_KB = 4;
		private const byte BTSDK_IOCAP_UNDEFINED = 0xFF;

		/* MITM protection */
		private const byte BTSDK_NO_MITM_PROTECTION = 0;
		/// <summary>
		/// The MITM setting is a two-value byte: 0 means without protection and 1 means with
		/// protection.
		/// </summary>
		private const byte BTSDK_WITH_MITM_PROTECTION = 1; 
	
		/* configure SP mode */
		private const byte IDX_WRITE_SP_MODE_CMD = 131;
		private const byte IDX_READ_LOCAL_OOBDATA_CMD = 132;

		/* client callback flag */
		private const byte BTSDK_CLIENTCBK_HANDLED = 1;
		/// <summary>
		/// BTSDK_CLIENTCBK_HANDLED and BTSDK_CLIENTCBK_PRIORITY_LOW share the value 1. A stored 1
		/// therefore cannot show which of the two sets it came from, so the two sets have to be
		/// kept in separate values.
		/// </summary>
		private const byte BTSDK_CLIENTCBK_NOTHANDLED = 0;
		private const byte BTSDK_CLIENTCBK_PRIORITY_HIGH = 3;
		private const byte BTSDK_CLIENTCBK_PRIORITY_MEDIUM = 2;
		private const byte BTSDK_CLIENTCBK_PRIORITY_LOW = 1;

		/* GATT client operation flags */
		private const uint BTSDK_GATT_FLAG_NONE = 1;
		/// <summary>
		/// The GATT flags are single bits: 1, 2, 4, 8 and 0x10. FLAG_NONE is 1, not 0, so OR-ing it
		/// with FORCE_READ_FROM_DEVICE gives 9 rather than 8. The two FORCE_READ flags are separate
		/// bits, and nothing in their values prevents both from being set at once (0x18).
		/// </summary>
		private const uint BTSDK_GATT_FLAG_CONNECTION_ENCRYPTED = 2;
		private const uint BTSDK_GATT_FLAG_CONNECTION_AUTHENTICATED = 4;
		private const uint BTSDK_GATT_FLAG_FORCE_READ_FROM_DEVICE = 8;
		private const uint BTSDK_GATT_FLAG_FORCE_READ_FROM_CACHE = 0x10;

		/* connection event type */
		private const byte BTSDK_APP_EV_CONN_IND = 1;
		/// <summary>
		/// The connection event codes are 1, 2, 7 and 8; values 3 through 6 have no name here.
		/// </summary>
		private const byte BTSDK_APP_EV_DISC_IND = 2;
		private const byte BTSDK_APP_EV_CONN_CFM = 7;
		private const byte BTSDK_APP_EV_DISC_CFM = 8;

		/* BTSDK_LocalServiceAttribute flags */
		private const ushort BTSDK_LSAM_SERVICENAME = 0x0001;
		/// <summary>
		/// The local service attribute flags are the distinct bits 1, 2, 4, 8 and 0x10. All five
		/// OR-ed together give 0x1F, so each flag can be tested on its own.
		/// </summary>
		private const ushort BTSDK_LSAM_SECURITYLEVEL = 0x0002;
		private const ushort BTSDK_LSAM_AUTHORMETHOD = 0x0004;
		private const ushort BTSDK_LSAM_EXTATTRIBUTES = 0x0008;
		private const ushort BTSDK_LSAM_APPPARAM = 0x0010;

		/* service class */
		private const ushort BTSDK_CLS_SERIAL_PORT = 0x1101;
		/// <summary>
		/// The service class identifiers are 16-bit values. All of them except BTSDK_CLS_PNP_INFO
		/// (0x1200) lie between 0x1101 and 0x1124.
		/// </summary>
		private const ushort BTSDK_CLS_OBEX_OBJ_PUSH = 0x1105;
		private const ushort BTSDK_CLS_OBEX_FILE_TRANS = 0x1106;
		private const ushort BTSDK_CLS_IMAGING = 0x111a;
		private const ushort BTSDK_CLS_BASIC_PRINT = 0x1122;
		private const ushort BTSDK_CLS_HID = 0x1124;
		private const ushort BTSDK_CLS_PNP_INFO = 0x1200;

		/* server status */
		private const byte BTSDK_SERVER_STARTED = 1;
		/// <summary>
		/// The server status values run from 1 to 3. Zero matches none of them, just as with the
		/// Bluetooth status values.
		/// </summary>
		private const byte BTSDK_SERVER_STOPPED = 2;
		private const byte BTSDK_SERVER_CONNECTED = 3;

		/* security level */
		private const byte BTSDK_SSL_NO_SECURITY = 0;
		/// <summary>
		/// BTSDK_SSL_AUTHENTICATION_MITM is 0x09 = 0x08 | 0x01, so it contains the authentication
		/// bit. A test (level &amp; BTSDK_SSL_AUTHENTICATION) != 0 is true for both levels, while
		/// 0x08 alone has no name. BTSDK_SSL_NO_SECURITY is 0 and sets no bit.
		/// </summary>
		private const byte BTSDK_SSL_AUTHENTICATION = 0x01;
		private const byte BTSDK_SSL_AUTHORIZATION = 0x02;
		private const byte BTSDK_SSL_ENCRYPTION = 0x04;
		private const byte BTSDK_SSL_AUTHENTICATION_MITM = 0x09;

		/* BLE operation type */
		private const byte BTSDK_LE_NONE_DISCOVERABLE = 0;
		/// <summary>
		/// The LE discoverability values 0 to 2 are consecutive, and 0 means not discoverable.
		/// </summary>
		private const byte BTSDK_LE_LIMITED_DISCOVERABLE = 1;
		private const byte BTSDK_LE_GENERAL_DISCOVERABLE = 2;

		private const byte BTSDK_LE_ADV_SCAN_FAST = 0;
		/// <summary>
		/// The scan speed values also run from 0 to 2. BTSDK_LE_ADV_SCAN_FAST shares 0 with
		/// BTSDK_LE_NONE_DISCOVERABLE, so a bare number does not say which group it belongs to.
		/// </summary>
		private const byte BTSDK_LE_ADV_SCAN_SLOW = 1;
		private const byte BTSDK_LE_ADV_SCAN_AUTO = 2;

		private const sbyte BTSDK_DEV_ADDR_TYPE_PUBLIC = 0;
		private const sbyte BTSDK_DEV_ADDR_TYPE_RANDOM = 1;
		/// <summary>
		/// The address type is an sbyte so that the error value can be -1, outside the valid 0 and
		/// 1. An unchecked cast of -1 to byte gives 255, so a conversion to an unsigned type
		/// changes how this value compares.
		/// </summary>
		private const sbyte BTSDK_DEV_ADDR_TYPE_ERROR = -1;

		/* get short cut properties */
		public const ushort BTSDK_SCPM_SHCNAME = 0x1;
		public const ushort BTSDK_SCPM_DEVNAME = 0x2;
		public const ushort BTSDK_SCPM_SVCNAME = 0x4;
		public const ushort BTSDK_SCPM_DEVCLASS = 0x8;
		public const ushort BTSDK_SCPM_ISDEFAULT = 0x10;
		public const ushort BTSDK_SCPM_SECLEVEL = 0x20;
		public const ushort BTSDK_SCPM_SHCATTR = 0x40;
		/// <summary>
		/// Unlike most constants here, the shortcut property masks are public. The seven named bits
		/// OR-ed together give 0x7F, but BTSDK_SCPM_ALL is 0xFFF and sets twelve bits, including
		/// 0x80 through 0x800, which have no name here.
		/// </summary>
		public const ushort BTSDK_SCPM_ALL = 0xFFF;


		#endregion

		#region Struct define

		/// <summary>
		/// MAX_SERVICE_NAME_LENGTH is 128, while BTSDK_SERVICENAME_MAXLENGTH above is 80. The two
		/// byte constants differ, so a length checked against one does not satisfy the other.
		/// </summary>
		private const byte MAX_SERVICE_NAME_LENGTH = 128;

		/// <summary>
		/// The BTSTATUS_ values reverse the BTSDK convention: here 0 is FAIL and 1 is SUCCESS,
		/// whereas BTSDK_OK is 0. A result from this family compared against BTSDK_OK would read a
		/// failure as success. The values run without gaps from 0 to 11.
		/// </summary>
		private const uint BTSTATUS_FAIL      = 0;
		private const uint BTSTATUS_SUCCESS   = 1;
		private const uint BTSTATUS_SYSTEM_ERROR = 2;
		private const uint BTSTATUS_BT_NOT_READY = 3;
		private const uint BTSTATUS_ALREADY_PAIRED = 4;
		private const uint BTSTATUS_AUTHENTICATE_FAILED = 5;
		private const uint BTSTATUS_BT_BUSY = 6;
		private const uint BTSTATUS_CONNECTION_EXIST = 7;
		private const uint BTSTATUS_CONNECTION_NOT_EXIST = 8;	
		private const uint BTSTATUS_PARAMETER_ERROR = 9;						
		private const uint BTSTATUS_SERVICE_NOT_EXIST = 10;		
		private const uint BTSTATUS_DEVICE_NOT_EXIST = 11;		
		#endregion Struct define

		#region Delegates and Dynamic entry points


    /// <summary>
    /// Each field holds one SDK entry point as a delegate. The fields are static, so every part of
    /// the partial class shares them, and each is null until it is assigned. The wrappers at the
    /// end of the class read a field, check it for null, and only then invoke it.
    /// </summary>
    private static PBtsdk_Init _Btsdk_Init;
    private static PBtsdk_Done _Btsdk_Done;
    private static PBtsdk_IsSDKInitialized _Btsdk_IsSDKInitialized;
    private static PBtsdk_IsBluetoothReady _Btsdk_IsBluetoothReady;
    private static PBtsdk_IsBluetoothHardwareExisted _Btsdk_IsBluetoothHardwareExisted;
    private static PBtsdk_RegisterGetStatusInfoCB4ThirdParty _Btsdk_RegisterGetStatusInfoCB4ThirdParty;
    private static PBtsdk_SetStatusInfoFlag _Btsdk_SetStatusInfoFlag;
    private static PBtsdk_RegisterCallback4ThirdParty _Btsdk_RegisterCallback4ThirdParty;
    private static PBtsdk_RegisterCallbackEx _Btsdk_RegisterCallbackEx;
    private static PBtsdk_GetLocalDeviceAddress _Btsdk_GetLocalDeviceAddress;
    private static PBtsdk_GetDiscoveryMode _Btsdk_GetDiscoveryMode;
    private static PBtsdk_GetLocalLMPInfo _Btsdk_GetLocalLMPInfo;
    private static PBtsdk_GetLocalName _Btsdk_GetLocalName;
    private static PBtsdk_SetDiscoveryMode _Btsdk_SetDiscoveryMode;
    private static PBtsdk_SetLocalName _Btsdk_SetLocalName;
    private static PBtsdk_SetIOCapability _Btsdk_SetIOCapability;
    private static PBtsdk_GetLocalDeviceClass _Btsdk_GetLocalDeviceClass;
    private static PBtsdk_SetLocalDeviceClass _Btsdk_SetLocalDeviceClass;
    private static PBtsdk_StartBluetooth _Btsdk_StartBluetooth;
    private static PBtsdk_StopBluetooth _Btsdk_StopBluetooth;
    private static PBtsdk_StartEnumRemoteDevice _Btsdk_StartEnumRemoteDevice;
    private static PBtsdk_EnumRemoteDevice _Btsdk_EnumRemoteDevice;
    private static PBtsdk_EndEnumRemoteDevice _Btsdk_EndEnumRemoteDevice;
    private static PBtsdk_StartDeviceDiscovery _Btsdk_StartDeviceDiscovery;
    private static PBtsdk_StopDeviceDiscovery _Btsdk_StopDeviceDiscovery;
    private static PBtsdk_AddRemoteDevice _Btsdk_AddRemoteDevice;
    private static PBtsdk_GetRemoteDeviceHandle _Btsdk_GetRemoteDeviceHandle;
    private static PBtsdk_GetRemoteDeviceAddress _Btsdk_GetRemoteDeviceAddress;
    private static PBtsdk_GetRemoteDeviceClass _Btsdk_GetRemoteDeviceClass;
    private static PBtsdk_GetRemoteDeviceType _Btsdk_GetRemoteDeviceType;
    private static PBtsdk_GetRemoteDeviceName _Btsdk_GetRemoteDeviceName;
    private static PBtsdk_GetRemoteRSSI _Btsdk_GetRemoteRSSI;
    private static PBtsdk_GetRemoteDeviceAddressType _Btsdk_GetRemoteDeviceAddressType;
    private static PBtsdk_UpdateRemoteDeviceName _Btsdk_UpdateRemoteDeviceName;
    private static PBtsdk_IsDevicePaired _Btsdk_IsDevicePaired;
    private static PBtsdk_IsDeviceConnected _Btsdk_IsDeviceConnected;
    private static PBtsdk_SearchAppExtSPPService _Btsdk_SearchAppExtSPPService;
    private static PBtsdk_BrowseRemoteServicesEx _Btsdk_BrowseRemoteServicesEx;
    private static PBtsdk_RefreshRemoteServiceAttributes _Btsdk_RefreshRemoteServiceAttributes;
    private static PBtsdk_BrowseRemoteServices _Btsdk_BrowseRemoteServices;
    private static PBtsdk_EnumRemoteService _Btsdk_EnumRemoteService;
    private static PBtsdk_EndEnumRemoteService _Btsdk_EndEnumRemoteService;
    private static PBtsdk_StartEnumRemoteService _Btsdk_StartEnumRemoteService;
    private static PBtsdk_PairDevice _Btsdk_PairDevice;
    private static PBtsdk_UnPairDevice _Btsdk_UnPairDevice;
    private static PBtsdk_IOCapReqReply _Btsdk_IOCapReqReply;
    private static PBtsdk_IOCapReqReject _Btsdk_IOCapReqReject;
    private static PBtsdk_UsrCfmReqReply _Btsdk_UsrCfmReqReply;
    private static PBtsdk_PasskeyReqReply _Btsdk_PasskeyReqReply;
    private static PBtsdk_PinCodeReply _Btsdk_PinCodeReply;
    private static PBtsdk_RemOOBDataReqReply _Btsdk_RemOOBDataReqReply;
    private static PBtsdk_ConnectAppExtSPPService _Btsdk_ConnectAppExtSPPService;
    private static PBtsdk_Disconnect _Btsdk_Disconnect;
    private static PBtsdk_GetAvailableExtSPPCOMPort _Btsdk_GetAvailableExtSPPCOMPort;
    private static PBtsdk_ConnectEx _Btsdk_ConnectEx;
    private static PBtsdk_ConnectEx2 _Btsdk_ConnectEx2;
    private static PBtsdk_StartEnumLocalServer _Btsdk_StartEnumLocalServer;
    private static PBtsdk_EnumLocalServer _Btsdk_EnumLocalServer;
    private static PBtsdk_EndEnumLocalServer _Btsdk_EndEnumLocalServer;
    private static PBtsdk_GetServerStatus _Btsdk_GetServerStatus;
    private static PBtsdk_StopServer _Btsdk_StopServer;
    private static PBtsdk_UpdateServerAttributes _Btsdk_UpdateServerAttributes;
    private static PBtsdk_GetServerAttributes _Btsdk_GetServerAttributes;
    private static PBtsdk_StartServer _Btsdk_StartServer;
    private static PBtsdk_StartEnumConnection _Btsdk_StartEnumConnection;
    private static PBtsdk_EnumConnection _Btsdk_EnumConnection;
    private static PBtsdk_EndEnumConnection _Btsdk_EndEnumConnection;
    private static PBtsdk_GetConnectionProperty _Btsdk_GetConnectionProperty;
    private static PBtsdk_ExecuteHCICommandEx _Btsdk_ExecuteHCICommandEx;
    private static PBtsdk_GATTCloseSession _Btsdk_GATTCloseSession;
    private static PBtsdk_GATTGetCharacteristics _Btsdk_GATTGetCharacteristics;
    private static PBtsdk_GATTGetCharacteristicValue _Btsdk_GATTGetCharacteristicValue;
    private static PBtsdk_GATTGetDescriptors _Btsdk_GATTGetDescriptors;
    private static PBtsdk_GATTGetDescriptorValue _Btsdk_GATTGetDescriptorValue;
    private static PBtsdk_GATTGetIncludedServices _Btsdk_GATTGetIncludedServices;
    private static PBtsdk_GATTGetServices _Btsdk_GATTGetServices;
    private static PBtsdk_GATTSetCharacteristicValue _Btsdk_GATTSetCharacteristicValue;
    private static PBtsdk_GATTSetDescriptorValue _Btsdk_GATTSetDescriptorValue;
    private static PBtsdk_GATTAbortReliableWrite _Btsdk_GATTAbortReliableWrite;
    private static PBtsdk_GATTBeginReliableWrite _Btsdk_GATTBeginReliableWrite;
    private static PBtsdk_GATTEndReliableWrite _Btsdk_GATTEndReliableWrite;
    private static PBtsdk_GATTRegisterEvent _Btsdk_GATTRegisterEvent;
    private static PBtsdk_GATTUnregisterEvent _Btsdk_GATTUnregisterEvent;
    private static PBtsdk_LESetScanEnable _Btsdk_LESetScanEnable;
    private static PBtsdk_GATTRegisterServerEx _Btsdk_GATTRegisterServerEx;
    private static PBtsdk_GATTUnregisterServer _Btsdk_GATTUnregisterServer;
    private static PBtsdk_GATTCreateService _Btsdk_GATTCreateService;
    private static PBtsdk_GATTAddCharacteristic _Btsdk_GATTAddCharacteristic;
    private static PBtsdk_GATTAddDescriptor _Btsdk_GATTAddDescriptor;
    private static PBtsdk_GATTAddInclude _Btsdk_GATTAddInclude;
    private static PBtsdk_GATTAddService _Btsdk_GATTAddService;
    private static PBtsdk_GATTRemoveService _Btsdk_GATTRemoveService;
    private static PBtsdk_GATTSendResponse _Btsdk_GATTSendResponse;
    private static PBtsdk_GATTChangeDescriptorValue _Btsdk_GATTChangeDescriptorValue;
    private static PBtsdk_GATTNotifyCharacteristicChanged _Btsdk_GATTNotifyCharacteristicChanged;
    private static PBtsdk_LESetAdvertisingEnable _Btsdk_LESetAdvertisingEnable;
    private static PBtsdk_GetShortCutByDeviceHandle _Btsdk_GetShortCutByDeviceHandle;
    private static PBtsdk_GetShortCutProperty _Btsdk_GetShortCutProperty;
    private static PBtsdk_Hid_ClntUnPluggedDev _Btsdk_Hid_ClntUnPluggedDev;
    private static PBtsdk_MallocMemory _Btsdk_MallocMemory;
    private static PBtsdk_FreeMemory _Btsdk_FreeMemory;
    private static PBT_StartSPPExService _BT_StartSPPExService;
    private static PBT_StopSPPExService _BT_StopSPPExService;

		#endregion Delegates and Dynamic entry points

		#region Constants and Structs

		private const string WCL_BLUESOLEIL_API_NAME = "BlueSoleil";
		/// <summary>
		/// The SDP mutex name and WCL_BLUESOLEIL_CONNECTION_MUTEX are complete strings without a
		/// trailing underscore, while each of the four event strings below ends in an underscore.
		/// </summary>
		private const string WCL_BLUESOLEIL_SDP_MUTEX_NAME = "wclBlueSoleil_SDP_Mutex";
    private const string WCL_BLUESOLEIL_CONNECT_EVENT = "wclBlueSoleilConnect_";
    private const string WCL_BLUESOLEIL_DISCONNECT_CLIENT_EVENT = "wclBlueSoleilDisconnectClient_";
    private const string WCL_BLUESOLEIL_DISCONNECT_GATT_CLIENT_EVENT = "wclBlueSoleilDisconnectGattClient_";
    private const string WCL_BLUESOLEIL_DISCONNECT_SERVER_EVENT = "wclBlueSoleilDisconnectServer_";
		private const string WCL_BLUESOLEIL_CONNECTION_MUTEX = "wclBlueSoleilConnections";
		private const byte WCL_BLUESOLEIL_MAX_VALUE_LEN = 20;

		#endregion Constants and Structs

    /// <summary>
    /// This is one static radio slot for the whole class. Like the delegate fields, it is null
    /// until it is assigned.
    /// </summary>
    private static wclBlueSoleilRadio wclBlueSoleilRadioInst;

    /// <summary>
    /// Passes the entry point's result through unchanged when the delegate is set. Otherwise it
    /// returns BTSDK_ER_FAIL_INITIALIZE_BTSDK (6), so a caller that compares the result with
    /// BTSDK_OK sees a failure and no NullReferenceException is thrown.
    /// </summary>
    private static int Btsdk_Init() {
      if (_Btsdk_Init != null) {
        return _Btsdk_Init();
      } else {
        return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
      }
    }

    /// <summary>
    /// When the delegate is unset, this returns the same code 6 as Btsdk_Init, so the code alone
    /// cannot show whether initialisation or shutdown lacked its entry point.
    /// </summary>
    private static int Btsdk_Done() {
      if (_Btsdk_Done != null) {
        return _Btsdk_Done();
      } else {
        return BTSDK_ER_FAIL_INITIALIZE_BTSDK;
      }
    }

    /// <summary>
    /// Returns BTSDK_FALSE when the delegate is unset. The SDK then reads as not initialised, which
    /// matches Btsdk_Init failing in the same situation.
    /// </summary>
    private static byte Btsdk_IsSDKInitialized() {
      if (_Btsdk_IsSDKInitialized != null) {
        return _Btsdk_IsSDKInitialized();
      } else {
        return BTSDK_FALSE;
      }
    }

    /// <summary>
    /// Follows the same pattern: an unset delegate yields BTSDK_FALSE, so readiness is reported as
    /// false rather than raising an exception.
    /// </summary>
    private static byte Btsdk_IsBluetoothReady() {
      if (_Btsdk_IsBluetoothReady != null) {
        return _Btsdk_IsBluetoothReady();
      } else {
        return BTSDK_FALSE;
      }
    }

    /// <summary>
    /// Returns BTSDK_FALSE when the delegate is unset. A false result therefore cannot distinguish
    /// absent hardware from an entry point that was never assigned.
    /// </summary>
    private static byte Btsdk_IsBluetoothHardwareExisted() {
      if (_Btsdk_IsBluetoothHardwareExisted != null) {
        return _Btsdk_IsBluetoothHardwareExisted();
      } else {
        return BTSDK_FALSE;
      }
    }
  }
}
