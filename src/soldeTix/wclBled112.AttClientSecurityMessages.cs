/*
 * Defines the fixed binary layouts of BLED112 attribute-client and security-manager packets and
 * converts them between unmanaged memory and managed structs. Responses and events are decoded by
 * a constructor that takes a pointer to the packet payload and reads each field from a fixed byte
 * offset. Commands go the other way through an implicit conversion to IntPtr, which allocates a
 * buffer and writes each field at its offset. Every struct uses Pack=1, so offsets follow field
 * sizes with no padding bytes. A command buffer is never freed here, so whoever receives the
 * pointer holds that memory.
 */
using System;
using System.Runtime.InteropServices;
using System.IO.Ports;
using wclCommon;
using Microsoft.Win32;

namespace soldeTix
{
	internal static partial class wclBled112
	{
		#region Packets

		// Response packets



		/// <summary>
		/// BLED112 - attclient_find_by_type_value Response packet.
		/// Command returns failure if GAP procedure is already ongoing. Error code 0x0181 (Command Disallowed).
		/// </summary>
		private partial struct ble_msg_attclient_find_by_type_value_rsp
		{
			/// <summary>
			/// Size is Marshal.SizeOf over the whole struct, so it follows every field the struct
			/// declares; the result is narrowed to ushort.
			/// </summary>
			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_find_by_type_value_rsp)); } }
		}


		/// <summary>
		/// BLED112 - attclient_read_by_group_type Response packet.
		/// Command returns failure if GAP procedure is already ongoing or link state is not connected. Error code 0x0181 (Command Disallowed).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_read_by_group_type_rsp
		{
			public byte connection;
			public ushort result;

			/// <summary>
			/// Reads the payload at p in wire order: the connection byte at offset 0, then the
			/// 16-bit result at offset 1 with nothing in between, matching Pack=1. p must point to
			/// at least 3 readable bytes, and nothing here checks that.
			/// </summary>
			public ble_msg_attclient_read_by_group_type_rsp(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				// Marshal.ReadInt16 returns a signed value, and the cast keeps its bit pattern. A
				// wire value of 0x0181 reads as 385, and 0xFFFF reads as -1 and becomes 65535.
				result = (ushort)Marshal.ReadInt16(p, 1);
			}

			/// <summary>
			/// Pack=1 makes this 3 bytes (1 + 2). Under default sequential packing the ushort would
			/// be aligned to offset 2 and the struct would measure 4, which would no longer match
			/// the payload.
			/// </summary>
			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_read_by_group_type_rsp)); } }
		}


		/// <summary>
		/// BLED112 - attclient_read_by_type Response packet.
		/// Command returns failure if GAP procedure is already ongoing or link state is not connected. Error code 0x0181 (Command Disallowed).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_read_by_type_rsp
		{
			public byte connection;
			public ushort result;

			/// <summary>
			/// Same 3-byte layout as the read_by_group_type response: connection at offset 0,
			/// result at offset 1.
			/// </summary>
			public ble_msg_attclient_read_by_type_rsp(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				result = (ushort)Marshal.ReadInt16(p, 1);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_read_by_type_rsp)); } }
		}


		/// <summary>
		/// BLED112 - attclient_find_information Response packet.
		/// Command returns failure if GAP procedure is already ongoing or link state is not connected. Error code 0x0181 (Command Disallowed).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_find_information_rsp
		{
			public byte connection;
			public ushort result;

			public ble_msg_attclient_find_information_rsp(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				// As in the other attribute-client responses, result is read from the unaligned
				// offset 1 directly after the connection byte.
				result = (ushort)Marshal.ReadInt16(p, 1);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_find_information_rsp)); } }
		}


		/// <summary>
		/// BLED112 - attclient_read_by_handle Response packet.
		/// Command returns failure if GAP procedure is already ongoing or link state is not connected. Error code 0x0181 (Command Disallowed).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_read_by_handle_rsp
		{
			public byte connection;
			public ushort result;

			public ble_msg_attclient_read_by_handle_rsp(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				result = (ushort)Marshal.ReadInt16(p, 1);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_read_by_handle_rsp)); } }
		}


		/// <summary>
		/// BLED112 - attclient_attribute_write Response packet.
		/// Command returns failure if GAP procedure is already ongoing or link state is not connected. Error code 0x0181 (Command Disallowed).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_attribute_write_rsp
		{
			public byte connection;
			public ushort result;

			public ble_msg_attclient_attribute_write_rsp(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				result = (ushort)Marshal.ReadInt16(p, 1);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_attribute_write_rsp)); } }
		}


		/// <summary>
		/// BLED112 - attclient_write_command Response packet.
		/// Command returns failure if GAP procedure is already ongoing or link state is not connected. Error code 0x0181 (Command Disallowed).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_write_command_rsp
		{
			public byte connection;
			public ushort result;

			public ble_msg_attclient_write_command_rsp(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				result = (ushort)Marshal.ReadInt16(p, 1);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_write_command_rsp)); } }
		}


		/// <summary>
		/// BLED112 - attclient_indicate_confirm Response packet.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_indicate_confirm_rsp
		{
			public ushort result;

			/// <summary>
			/// This response has no connection byte, so result starts at offset 0 and Size measures
			/// 2.
			/// </summary>
			public ble_msg_attclient_indicate_confirm_rsp(IntPtr p)
			{
				result = (ushort)Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_indicate_confirm_rsp)); } }
		}


		/// <summary>
		/// BLED112 - attclient_read_long Response packet.
		/// Command returns failure if GAP procedure is already ongoing or link state is not connected. Error code 0x0181 (Command Disallowed).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_read_long_rsp
		{
			public byte connection;
			public ushort result;

			public ble_msg_attclient_read_long_rsp(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				result = (ushort)Marshal.ReadInt16(p, 1);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_read_long_rsp)); } }
		}


		/// <summary>
		/// BLED112 - attclient_prepare_write Response packet.
		/// Command returns failure if GAP procedure is already ongoing or link state is not connected. Error code 0x0181 (Command Disallowed).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_prepare_write_rsp
		{
			public byte connection;
			public ushort result;

			public ble_msg_attclient_prepare_write_rsp(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				result = (ushort)Marshal.ReadInt16(p, 1);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_prepare_write_rsp)); } }
		}


		/// <summary>
		/// BLED112 - attclient_execute_write Response packet.
		/// Command returns failure if GAP procedure is already ongoing or link state is not connected. Error code 0x0181 (Command Disallowed).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_execute_write_rsp
		{
			public byte connection;
			public ushort result;

			public ble_msg_attclient_execute_write_rsp(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				result = (ushort)Marshal.ReadInt16(p, 1);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_execute_write_rsp)); } }
		}


		/// <summary>
		/// BLED112 - attclient_read_multiple Response packet.
		/// Command returns failure if GAP procedure is already ongoing or link state is not connected. Error code 0x0181 (Command Disallowed).
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_read_multiple_rsp
		{
			public byte connection;
			public ushort result;

			public ble_msg_attclient_read_multiple_rsp(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				result = (ushort)Marshal.ReadInt16(p, 1);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_read_multiple_rsp)); } }
		}


		// Event packets



		/// <summary>
		/// BLED112 - Indicated Event packet.
		/// This event indicates that a remote GATT client is attempting to read the value of an attribute from the local
		/// GATT database, where the attribute was defined with the gattdb_attribute_property_indicate bit set, and the
		/// 'sendIndications' field was set to '1' in gatt_server_send_characteristic_notification command of  ref ble_dev_bglib_cmd_gatt_server_send_characteristic_notification
		/// If multiple GATT client-connections have enabled indications on a given characteristic, each one will receive an indicated
		/// event, however no additional indicated events will occur on a particular connection until the currently outstanding indicated
		/// event is confirmed using the attclient_indicate_confirm command above
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_indicated_evt
		{
			public byte connection;
			public ushort attrhandle;

			/// <summary>
			/// attrhandle follows the connection byte at offset 1, which gives a 3-byte payload.
			/// </summary>
			public ble_msg_attclient_indicated_evt(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				attrhandle = (ushort)Marshal.ReadInt16(p, 1);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_indicated_evt)); } }
		}


		/// <summary>
		/// BLED112 - Procedure Completed Event packet.
		/// This event is produced when a GATT procedure initiated with the client in command set (ref ble_cls_attclient) has completed,
		/// for example when the given attribute value has been written to the remote server with attclient_attribute_write ble_dev_bglib_cmd_attclient_attribute_write command
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_procedure_completed_evt
		{
			public byte connection;
			public ushort result;
			public ushort chrhandle;

			/// <summary>
			/// Two 16-bit fields follow each other: result at offset 1 and chrhandle at offset 3,
			/// so the fixed payload is 1 + 2 + 2 = 5 bytes.
			/// </summary>
			public ble_msg_attclient_procedure_completed_evt(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				result = (ushort)Marshal.ReadInt16(p, 1);
				chrhandle = (ushort)Marshal.ReadInt16(p, 3);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_procedure_completed_evt)); } }
		}


		/// <summary>
		/// BLED112 - Group Found Event packet.
		/// This event is produced for each found primary service as a result of the 'attclient_read_by_group_type' command
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_group_found_evt
		{
			public byte connection;
			public ushort start;
			public ushort _end;
			public uint8array uuid;

			public ble_msg_attclient_group_found_evt(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				start = (ushort)Marshal.ReadInt16(p, 1);
				_end = (ushort)Marshal.ReadInt16(p, 3);
				// The uuid starts after connection (1 byte) and the start and _end handles (2
				// bytes each), at offset 5. IncPtr moves p there, and the uint8array is built from
				// that address.
				uuid = new uint8array(wclHelpers.IncPtr(p, 5));
			}

			/// <summary>
			/// Size counts the uuid field by its declared type, not by how many bytes a given
			/// packet carries after offset 5.
			/// </summary>
			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_group_found_evt)); } }
		}


		/// <summary>
		/// BLED112 - Attribute Found Event packet.
		/// This event is produced for each found attribute as a result of a 'attclient_read_by_type' or 'attclient_find_information' command
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_attribute_found_evt
		{
			public byte connection;
			public ushort chrdecl;   // Handle of the characteristic declaration
			public ushort value;
			public byte properties;
			public uint8array uuid;

			/// <summary>
			/// Offsets are connection 0, chrdecl 1, value 3 and properties 5, and the uuid starts
			/// at 6 (1 + 2 + 2 + 1).
			/// </summary>
			public ble_msg_attclient_attribute_found_evt(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				chrdecl = (ushort)Marshal.ReadInt16(p, 1);
				value = (ushort)Marshal.ReadInt16(p, 3);
				properties = Marshal.ReadByte(p, 5);
				uuid = new uint8array(wclHelpers.IncPtr(p, 6));
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_attribute_found_evt)); } }
		}


		/// <summary>
		/// BLED112 - Find Information Found Event packet.
		/// This event is produced for each attribute as a result of a 'attclient_find_information' command
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_find_information_found_evt
		{
			public byte connection;
			public ushort chrhandle;
			public uint8array uuid;

			public ble_msg_attclient_find_information_found_evt(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				chrhandle = (ushort)Marshal.ReadInt16(p, 1);
				uuid.len = Marshal.ReadByte(p, 3);
				// The uuid is built from offset 3, right after connection (1 byte) and chrhandle
				// (2 bytes).
				uuid = new uint8array(wclHelpers.IncPtr(p, 3));
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_find_information_found_evt)); } }
		}


		/// <summary>
		/// BLED112 - Attribute Value Event packet.
		/// This event is produced for each attribute being returned when reading an attribute with the 'attclient_read_by_handle' command
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_attribute_value_evt
		{
			public byte connection;
			public ushort atthandle;
			public byte _type;
			public uint8array value;

			/// <summary>
			/// _type is the single byte at offset 3, and the value array is built from offset 4 (1
			/// + 2 + 1).
			/// </summary>
			public ble_msg_attclient_attribute_value_evt(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				atthandle = (ushort)Marshal.ReadInt16(p, 1);
				_type = Marshal.ReadByte(p, 3);
				value = new uint8array(wclHelpers.IncPtr(p, 4));
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_attribute_value_evt)); } }
		}


		/// <summary>
		/// BLED112 - Read Multiple Response Event packet.
		/// Event that is produced when data is read from multiple attributes on the server.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_attclient_read_multiple_response_evt
		{
			public byte connection;
			public uint8array handles;

			public ble_msg_attclient_read_multiple_response_evt(IntPtr p)
			{
				connection = Marshal.ReadByte(p);
				// handles begins at offset 1, directly after the connection byte, and the
				// uint8array is built from that address.
				handles = new uint8array(wclHelpers.IncPtr(p, 1));
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attclient_read_multiple_response_evt)); } }
		}



		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// This command can be used to initiate encryption or pairing on a connection with a remote device
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_encrypt_start_cmd
		{
			public byte handle;
			public byte bonding;

			/// <summary>
			/// Converting to IntPtr allocates Size bytes of unmanaged memory, then writes handle at
			/// offset 0 and bonding at offset 1. When the allocation yields IntPtr.Zero, nothing is
			/// written and Zero is returned, so the pointer must be checked before use. The buffer
			/// is not released here.
			/// </summary>
			public static implicit operator IntPtr(ble_msg_sm_encrypt_start_cmd s)
			{
				IntPtr p = wclHelpers.AllocHGlobal(s.Size);
				if (p != IntPtr.Zero)
				{
					Marshal.WriteByte(p, 0, s.handle);
					Marshal.WriteByte(p, 1, s.bonding);
				}

				return p;
			}

			/// <summary>
			/// Hard-coded to the two bytes written above. Adding a field without raising this
			/// number would make the conversion write past the allocated buffer.
			/// </summary>
			public ushort Size { get { return 2; } }
		}


		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// This command can be used to set whether the device will accept new bondings
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_set_bondable_mode_cmd
		{
			public byte bondable;

			/// <summary>
			/// Allocates one byte and stores bondable in it. A Zero pointer from the allocation
			/// comes back unwritten.
			/// </summary>
			public static implicit operator IntPtr(ble_msg_sm_set_bondable_mode_cmd s)
			{
				IntPtr p = wclHelpers.AllocHGlobal(s.Size);
				if (p != IntPtr.Zero)
				{
					Marshal.WriteByte(p, 0, s.bondable);
				}

				return p;
			}

			public ushort Size { get { return 1; } }
		}


		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// This command can be used to delete one specific bond by index, or all current bonds
		/// If all bondings are deleted then whitelist will be automatically cleared as well
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_delete_bonding_cmd
		{
			public byte handle;

			/// <summary>
			/// Writes the single handle byte at offset 0 of a 1-byte buffer.
			/// </summary>
			public static implicit operator IntPtr(ble_msg_sm_delete_bonding_cmd s)
			{
				IntPtr p = wclHelpers.AllocHGlobal(s.Size);
				if (p != IntPtr.Zero)
				{
					Marshal.WriteByte(p, 0, s.handle);
				}

				return p;
			}

			public ushort Size { get { return 1; } }
		}


		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// This command can be used to configure the Security Manager.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_set_parameters_cmd
		{
			public byte mitm;
			public byte min_key_size;
			public byte io_capabilities;

			/// <summary>
			/// Writes mitm, min_key_size and io_capabilities at offsets 0, 1 and 2 of a 3-byte
			/// buffer, so the field order here is the wire order.
			/// </summary>
			public static implicit operator IntPtr(ble_msg_sm_set_parameters_cmd s)
			{
				IntPtr p = wclHelpers.AllocHGlobal(s.Size);
				if (p != IntPtr.Zero)
				{
					Marshal.WriteByte(p, 0, s.mitm);
					Marshal.WriteByte(p, 1, s.min_key_size);
					Marshal.WriteByte(p, 2, s.io_capabilities);
				}

				return p;
			}

			public ushort Size { get { return 3; } }
		}


		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// This command can be used to send a passkey response from Central device to BLE Slave device after the Slave
		/// has requested a passkey value from a Central device
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_passkey_entry_cmd
		{
			public byte handle;
			public uint passkey;

			/// <summary>
			/// Writes handle at offset 0 and the passkey as four bytes starting at the unaligned
			/// offset 1, so the buffer is 1 + 4 = 5 bytes. Marshal.WriteInt32 takes an int, hence
			/// the cast from uint. A passkey such as 123456 is written unchanged into bytes 1 to 4.
			/// </summary>
			public static implicit operator IntPtr(ble_msg_sm_passkey_entry_cmd s)
			{
				IntPtr p = wclHelpers.AllocHGlobal(s.Size);
				if (p != IntPtr.Zero)
				{
					Marshal.WriteByte(p, 0, s.handle);
					Marshal.WriteInt32(p, 1, (int)s.passkey);
				}

				return p;
			}

			/// <summary>
			/// Must stay equal to the 5 bytes written by the conversion above.
			/// </summary>
			public ushort Size { get { return 5; } }
		}


		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// This command can be used to set 128-bit Out-of-Band data to be used in pairing process
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_set_oob_data_cmd
		{
			public uint8array oob;

			/// <summary>
			/// The buffer length comes from oob.Size, and oob.ToPtr writes the data into it. If the
			/// allocation yields Zero, nothing is written.
			/// </summary>
			public static implicit operator IntPtr(ble_msg_sm_set_oob_data_cmd s)
			{
				IntPtr p = wclHelpers.AllocHGlobal(s.Size);
				if (p != IntPtr.Zero)
				{
					s.oob.ToPtr(p);
				}

				return p;
			}

			/// <summary>
			/// The length follows oob.Size, so the allocation always matches whatever oob holds at
			/// the time of conversion.
			/// </summary>
			public ushort Size { get { return oob.Size; } }
		}


		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// Set the individual keys exchanged during the pairing procedure, both initiator and responder keys
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_set_pairing_distribution_keys_cmd
		{
			public byte initiator_keys;
			public byte responder_keys;

			/// <summary>
			/// Writes initiator_keys at offset 0 and responder_keys at offset 1 of a 2-byte buffer.
			/// </summary>
			public static implicit operator IntPtr(ble_msg_sm_set_pairing_distribution_keys_cmd s)
			{
				IntPtr p = wclHelpers.AllocHGlobal(s.Size);
				if (p != IntPtr.Zero)
				{
					Marshal.WriteByte(p, 0, s.initiator_keys);
					Marshal.WriteByte(p, 1, s.responder_keys);
				}

				return p;
			}

			public ushort Size { get { return 2; } }
		}


		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// This command can be used to initiate encryption or pairing on a connection with a remote device
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_encrypt_start_rsp
		{
			public byte handle;
			public ushort result;

			/// <summary>
			/// Reads handle at offset 0 and result at offset 1, the same 3-byte shape as the
			/// attribute-client responses.
			/// </summary>
			public ble_msg_sm_encrypt_start_rsp(IntPtr p)
			{
				handle = Marshal.ReadByte(p);
				result = (ushort)Marshal.ReadInt16(p, 1);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_sm_encrypt_start_rsp)); } }
		}


		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// This command can be used to delete one specific bond by index, or all current bonds
		/// If all bondings are deleted then whitelist will be automatically cleared as well
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_delete_bonding_rsp
		{
			public ushort result;

			/// <summary>
			/// There is no handle byte, so result is read from offset 0 and Size measures 2.
			/// </summary>
			public ble_msg_sm_delete_bonding_rsp(IntPtr p)
			{
				result = (ushort)Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_sm_delete_bonding_rsp)); } }
		}


		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// This command can be used to send a passkey response from Central device to BLE Slave device after the Slave
		/// has requested a passkey value from a Central device
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_passkey_entry_rsp
		{
			public ushort result;

			public ble_msg_sm_passkey_entry_rsp(IntPtr p)
			{
				// Reads result from offset 0; like the delete-bonding response, this payload is
				// only the 2-byte result.
				result = (ushort)Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_sm_passkey_entry_rsp)); } }
		}


		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// Command to get existing bonds
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_get_bonds_rsp
		{
			public byte bonds;

			public ble_msg_sm_get_bonds_rsp(IntPtr p)
			{
				// Reads a single byte at offset 0, so Size is 1.
				bonds = Marshal.ReadByte(p);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_sm_get_bonds_rsp)); } }
		}


		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// Add bonded device to whitelist. Only devices in whitelist are able to reconnect to the
		/// device in bondable state
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_whitelist_bonds_rsp
		{
			public ushort result;
			public byte count;

			/// <summary>
			/// result occupies offsets 0 and 1 and count occupies offset 2, so Size is 3 under
			/// Pack=1.
			/// </summary>
			public ble_msg_sm_whitelist_bonds_rsp(IntPtr p)
			{
				result = (ushort)Marshal.ReadInt16(p);
				count = Marshal.ReadByte(p, 2);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_sm_whitelist_bonds_rsp)); } }
		}


		/// <summary>
		/// BLED112 - sm Command and Response packet.
		/// Set the individual keys exchanged during the pairing procedure, both initiator and responder keys
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_set_pairing_distribution_keys_rsp
		{
			public ushort result;

			public ble_msg_sm_set_pairing_distribution_keys_rsp(IntPtr p)
			{
				// Reads the 2-byte result from offset 0; this response carries nothing else.
				result = (ushort)Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_sm_set_pairing_distribution_keys_rsp)); } }
		}


		// Event packets



		/// <summary>
		/// BLED112 - sm Event Event packet.
		/// This event is produced when data for an SMP (Security Management Protocol) packet is received from a connected
		/// slave device during a pairing procedure
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_smp_data_evt
		{
			public byte handle;
			public byte packet;
			public uint8array data;

			/// <summary>
			/// Reads handle at offset 0 and packet at offset 1, and builds the data array from
			/// offset 2.
			/// </summary>
			public ble_msg_sm_smp_data_evt(IntPtr p)
			{
				handle = Marshal.ReadByte(p);
				packet = Marshal.ReadByte(p, 1);
				data = new uint8array(wclHelpers.IncPtr(p, 2));
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_sm_smp_data_evt)); } }
		}


		/// <summary>
		/// BLED112 - sm Event Event packet.
		/// This event is produced when a pairing request (bonding) has failed
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private struct ble_msg_sm_bonding_fail_evt
		{
			public byte handle;
			public ushort result;

			/// <summary>
			/// Reads handle at offset 0 and the 16-bit result at offset 1, which gives a 3-byte
			/// payload.
			/// </summary>
			public ble_msg_sm_bonding_fail_evt(IntPtr p)
			{
				handle = Marshal.ReadByte(p);
				result = (ushort)Marshal.ReadInt16(p, 1);
			}

			public static ushort Size { get { return (ushort)Marshal.SizeOf(typeof(ble_msg_sm_bonding_fail_evt)); } }
		}


		/// <summary>
		/// BLED112 - sm Event Event packet.
		/// This event is produced when an event has occurred which displays a passkey on the local display
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack=1)]
		private partial struct ble_msg_sm_passkey_display_evt
		{
			public byte handle;
			public uint passkey;

			/// <summary>
			/// Reads handle at offset 0 and the passkey as four bytes from offset 1. ReadInt32 is
			/// signed and the cast to uint keeps the bit pattern, so a passkey such as 123456 reads
			/// unchanged.
			/// </summary>
			public ble_msg_sm_passkey_display_evt(IntPtr p)
			{
				handle = Marshal.ReadByte(p);
				passkey = (uint)Marshal.ReadInt32(p, 1);
			}
		}

		#endregion
	}
}
