/*
 * Defines the packed byte layouts for the dongle's connection and attribute-client messages, and
 * these layouts come in three kinds. A command struct is filled in by its caller and then
 * converted to IntPtr. The implicit conversion allocates an unmanaged buffer exactly Size bytes
 * long and writes each field at a fixed offset. Response and event structs go the other way: the
 * constructor takes a pointer to a received payload and reads each field from its offset, and the
 * static Size gives the packed managed size. Variable-length parts are handled by uint8array and
 * bd_addr, which write or read themselves at the offset right after the fixed header. Nothing here
 * frees the buffers it allocates, so every converted pointer passes to the caller.
 */
using System;
using System.Runtime.InteropServices;
using wclCommon;

namespace soldeTix
{
   internal static partial class wclBled112
   {
      #region Structs

      /// <summary>
      /// Command with only a connection byte, so the payload is one byte. Every command struct
      /// below works the same way: Pack = 1 removes padding, and Size is given as a literal or a
      /// sum rather than taken from Marshal.SizeOf.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_features_get_cmd
      {
#pragma warning disable 649
         /// <summary>
         /// Warning 649 (field never assigned) is turned off because nothing in this file writes
         /// these public fields; they are only read during the conversion.
         /// </summary>
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
#pragma warning restore 649

         #region Methods

         /// <summary>
         /// Allocates Size bytes of unmanaged memory and writes connection into byte 0. The struct
         /// is passed by value, so later changes to the caller's copy do not reach the buffer. If
         /// allocation gives IntPtr.Zero, that zero pointer is returned with nothing written, so
         /// callers must check it. A non-zero pointer must be released by the caller.
         /// </summary>
         public static implicit operator IntPtr (ble_msg_connection_features_get_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            // A failed allocation skips all writes rather than writing through a zero pointer.
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
            }

            return p;
         }

         #endregion Methods

         #region Properties

         /// <summary>
         /// Fixed payload length: just the connection byte.
         /// </summary>
         public UInt16 Size { get { return 1; } }

         #endregion Properties
      }

      /// <summary>
      /// Same one-byte layout as the features request, with connection at offset 0.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_get_status_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_connection_get_status_cmd s)
         {
            // The allocation length comes from Size, so Size and the writes below must describe
            // the same bytes, or the writes run past the block.
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
            }

            return p;
         }

         #endregion Methods

         #region Properties

         public UInt16 Size { get { return 1; } }

         #endregion Properties
      }

      /// <summary>
      /// Raw transmit request: a connection byte, then from offset 1 whatever bytes data
      /// serializes.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_raw_tx_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         public uint8array data;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_connection_raw_tx_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
               // data writes itself one byte past the buffer start, directly after the connection
               // byte; the buffer was sized to leave exactly data.Size bytes there.
               s.data.ToPtr (wclHelpers.IncPtr (p, 1));
            }

            return p;
         }

         #endregion Methods

         #region Properties

         /// <summary>
         /// One header byte plus the array's own Size, so a data.Size of 20 gives a 21-byte buffer.
         /// The int sum is narrowed to UInt16.
         /// </summary>
         public UInt16 Size { get { return (UInt16)(1 + (int)data.Size); } }

         #endregion Properties
      }

      /// <summary>
      /// One-byte request whose only field is the disable flag; unlike its neighbours it has no
      /// connection byte.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_slave_latency_disable_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte disable;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_connection_slave_latency_disable_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.disable);
            }

            return p;
         }

         #endregion Methods

         #region Properties

         public UInt16 Size { get { return 1; } }

         #endregion Properties
      }

      /// <summary>
      /// Reply with a connection byte and a 16-bit result code right after it.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_disconnect_rsp
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         /// <summary>
         /// MarshalAs U2 together with Pack = 1 keeps result immediately after connection in the
         /// managed layout that Size measures.
         /// </summary>
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 result;

         #region Methods

         /// <summary>
         /// Reads connection from byte 0 and result from bytes 1 and 2. ReadInt16 returns a signed
         /// value, and the cast back to UInt16 restores the unsigned code, so bytes 0xFF 0xFF give
         /// 65535 rather than -1. On a little-endian host, bytes 0x81 0x02 give 0x0281.
         /// </summary>
         public ble_msg_connection_disconnect_rsp (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            result = (UInt16)Marshal.ReadInt16 (p, 1);
         }

         #endregion Methods

         #region Properties

         /// <summary>
         /// With Pack = 1 there is no padding, so Marshal.SizeOf gives 1 + 2 = 3 bytes.
         /// </summary>
         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_disconnect_rsp)); } }

         #endregion Properties
      }

      /// <summary>
      /// RSSI reply: a connection byte, then the signal strength as a signed byte.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_get_rssi_rsp
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.I1)]
         public sbyte rssi;

         #region Methods

         public ble_msg_connection_get_rssi_rsp (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            // The byte is read as unsigned and reinterpreted as sbyte, so 0xC4 (196) becomes -60.
            rssi = (sbyte)Marshal.ReadByte (p, 1);
         }

         #endregion Methods

         #region Properties

         /// <summary>
         /// Two packed bytes.
         /// </summary>
         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_get_rssi_rsp)); } }

         #endregion Properties
      }

      /// <summary>
      /// Same three-byte layout as the disconnect reply: connection, then result at offset 1.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_update_rsp
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 result;

         #region Methods

         public ble_msg_connection_update_rsp (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            result = (UInt16)Marshal.ReadInt16 (p, 1);
         }

         #endregion Methods

         #region Properties

         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_update_rsp)); } }

         #endregion Properties
      }

      /// <summary>
      /// Same three-byte layout again: connection at 0, 16-bit result at 1.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_version_update_rsp
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 result;

         #region Methods

         public ble_msg_connection_version_update_rsp (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            result = (UInt16)Marshal.ReadInt16 (p, 1);
         }

         #endregion Methods

         #region Properties

         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_version_update_rsp)); } }

         #endregion Properties
      }

      /// <summary>
      /// Channel map reply: a connection byte, then a variable map array.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_channel_map_get_rsp
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         public uint8array map;

         #region Methods

         public ble_msg_connection_channel_map_get_rsp (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            // uint8array decodes itself from offset 1, so that type, not this constructor, decides
            // how many bytes it consumes.
            map = new uint8array (wclHelpers.IncPtr (p, 1));
         }

         #endregion Methods

         #region Properties

         /// <summary>
         /// Marshal.SizeOf measures the managed layout including the uint8array field, so the
         /// result depends on how uint8array is laid out.
         /// </summary>
         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_channel_map_get_rsp)); } }

         #endregion Properties
      }

      /// <summary>
      /// Connection byte plus 16-bit result, read the same way as the disconnect reply.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_channel_map_set_rsp
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 result;

         #region Methods

         public ble_msg_connection_channel_map_set_rsp (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            result = (UInt16)Marshal.ReadInt16 (p, 1);
         }

         #endregion Methods

         #region Properties

         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_channel_map_set_rsp)); } }

         #endregion Properties
      }

      /// <summary>
      /// Despite the request carrying only a connection, this reply is connection plus a 16-bit
      /// result at offset 1.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_features_get_rsp
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 result;

         #region Methods

         public ble_msg_connection_features_get_rsp (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            result = (UInt16)Marshal.ReadInt16 (p, 1);
         }

         #endregion Methods

         #region Properties

         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_features_get_rsp)); } }

         #endregion Properties
      }

      /// <summary>
      /// Status reply holding only the connection byte, so its packed size is 1.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_get_status_rsp
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;

         #region Methods

         public ble_msg_connection_get_status_rsp (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
         }

         #endregion Methods

         #region Properties

         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_get_status_rsp)); } }

         #endregion Properties
      }

      /// <summary>
      /// Raw transmit acknowledgement: only the connection byte.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_raw_tx_rsp
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;

         #region Methods

         public ble_msg_connection_raw_tx_rsp (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
         }

         #endregion Methods

         #region Properties

         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_raw_tx_rsp)); } }

         #endregion Properties
      }

      /// <summary>
      /// Reply with no connection byte, so the 16-bit result is at offset 0. Reading it at offset
      /// 1, as the neighbouring replies do, would be off by one.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_slave_latency_disable_rsp
      {
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 result;

         #region Methods

         public ble_msg_connection_slave_latency_disable_rsp (IntPtr p)
         {
            result = (UInt16)Marshal.ReadInt16 (p);
         }

         #endregion Methods

         #region Properties

         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_slave_latency_disable_rsp)); } }

         #endregion Properties
      }

      /// <summary>
      /// Connection status event. The fields after the address are placed relative to address.Size,
      /// not at constant offsets.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_status_evt
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U1)]
         public byte flags;
         public bd_addr address;
         [MarshalAs (UnmanagedType.U1)]
         public byte address_type;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 conn_interval;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 timeout;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 latency;
         [MarshalAs (UnmanagedType.U1)]
         public byte bonding;

         #region Methods

         /// <summary>
         /// Trace with an address.Size of 6: connection 0, flags 1, address 2 to 7, address_type 8,
         /// conn_interval 9, timeout 11, latency 13, bonding 15, so 16 bytes are read in all. Each
         /// 16-bit field sits two bytes after the one before it and is cast back to UInt16.
         /// </summary>
         public ble_msg_connection_status_evt (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            flags = Marshal.ReadByte (p, 1);
            // address must be built before the fields that follow, because its Size sets every
            // later offset.
            address = new bd_addr (wclHelpers.IncPtr (p, 2));
            address_type = Marshal.ReadByte (p, 2 + (int)address.Size);
            conn_interval = (UInt16)Marshal.ReadInt16 (p, 3 + (int)address.Size);
            timeout = (UInt16)Marshal.ReadInt16 (p, 5 + (int)address.Size);
            latency = (UInt16)Marshal.ReadInt16 (p, 7 + (int)address.Size);
            bonding = Marshal.ReadByte (p, 9 + (int)address.Size);
         }

         #endregion Methods

         #region Properties

         /// <summary>
         /// Marshal.SizeOf sums the packed managed fields here, so it depends on bd_addr's own
         /// layout and is not worked out from address.Size.
         /// </summary>
         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_status_evt)); } }

         #endregion Properties
      }

      /// <summary>
      /// Version indication event made of six fixed bytes.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_version_ind_evt
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U1)]
         public byte vers_nr;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 comp_id;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 sub_vers_nr;

         #region Methods

         /// <summary>
         /// Reads connection at 0, vers_nr at 1, comp_id at 2 and sub_vers_nr at 4; the two 16-bit
         /// values are cast back to unsigned.
         /// </summary>
         public ble_msg_connection_version_ind_evt (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            vers_nr = Marshal.ReadByte (p, 1);
            comp_id = (UInt16)Marshal.ReadInt16 (p, 2);
            sub_vers_nr = (UInt16)Marshal.ReadInt16 (p, 4);
         }

         #endregion Methods

         #region Properties

         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_version_ind_evt)); } }

         #endregion Properties
      }

      /// <summary>
      /// Feature indication event: a connection byte, then a variable features array from offset 1.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_feature_ind_evt
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         public uint8array features;

         #region Methods

         public ble_msg_connection_feature_ind_evt (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            features = new uint8array (wclHelpers.IncPtr (p, 1));
         }

         #endregion Methods

         #region Properties

         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_feature_ind_evt)); } }

         #endregion Properties
      }

      /// <summary>
      /// Raw receive event, the mirror of the raw transmit command: connection at 0, data from
      /// offset 1.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_raw_rx_evt
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         public uint8array data;

         #region Methods

         public ble_msg_connection_raw_rx_evt (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            data = new uint8array (wclHelpers.IncPtr (p, 1));
         }

         #endregion Methods

         #region Properties

         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_raw_rx_evt)); } }

         #endregion Properties
      }

      /// <summary>
      /// Disconnection event: connection at 0, 16-bit reason at 1.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_connection_disconnected_evt
      {
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 reason;

         #region Methods

         public ble_msg_connection_disconnected_evt (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            reason = (UInt16)Marshal.ReadInt16 (p, 1);
         }

         #endregion Methods

         #region Properties

         public static UInt16 Size { get { return (UInt16)Marshal.SizeOf (typeof (ble_msg_connection_disconnected_evt)); } }

         #endregion Properties
      }

      /// <summary>
      /// Attribute search request with a fixed seven-byte header: connection at 0, start at 1, _end
      /// at 3, a 16-bit uuid at 5, then value from offset 7.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_attclient_find_by_type_value_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 start;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 _end;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 uuid;
         public uint8array value;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_attclient_find_by_type_value_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
               // The UInt16 fields are cast to Int16 only to fit WriteInt16. The bit pattern is
               // kept, so a handle of 0xFFFF is written as two 0xFF bytes.
               Marshal.WriteInt16 (p, 1, (Int16)s.start);
               Marshal.WriteInt16 (p, 3, (Int16)s._end);
               Marshal.WriteInt16 (p, 5, (Int16)s.uuid);
               // value starts right after the three 16-bit fields.
               s.value.ToPtr (wclHelpers.IncPtr (p, 7));
            }

            return p;
         }

         #endregion Methods

         #region Properties

         /// <summary>
         /// Seven header bytes plus value.Size, so a 2-byte value gives 9.
         /// </summary>
         public UInt16 Size { get { return (UInt16)(7 + (int)value.Size); } }

         #endregion Properties
      }

      /// <summary>
      /// Group-type read: connection, start and _end take five bytes. Here the uuid is a variable
      /// array written from offset 5, not a fixed 16-bit field as in the search request.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_attclient_read_by_group_type_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 start;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 _end;
         public uint8array uuid;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_attclient_read_by_group_type_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
               Marshal.WriteInt16 (p, 1, (Int16)s.start);
               Marshal.WriteInt16 (p, 3, (Int16)s._end);
               s.uuid.ToPtr (wclHelpers.IncPtr (p, 5));
            }

            return p;
         }

         #endregion Methods

         #region Properties

         /// <summary>
         /// Five plus uuid.Size: a 2-byte uuid makes 7, a 16-byte one makes 21.
         /// </summary>
         public UInt16 Size { get { return (UInt16)(5 + (int)uuid.Size); } }

         #endregion Properties
      }

      /// <summary>
      /// Same layout as the group-type read: a five-byte header, then the uuid array.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_attclient_read_by_type_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 start;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 _end;
         public uint8array uuid;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_attclient_read_by_type_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
               Marshal.WriteInt16 (p, 1, (Int16)s.start);
               Marshal.WriteInt16 (p, 3, (Int16)s._end);
               s.uuid.ToPtr (wclHelpers.IncPtr (p, 5));
            }

            return p;
         }

         #endregion Methods

         #region Properties

         public UInt16 Size { get { return (UInt16)(5 + (int)uuid.Size); } }

         #endregion Properties
      }

      /// <summary>
      /// Handle-range request with no variable part.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_attclient_find_information_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 start;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 _end;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_attclient_find_information_cmd s)
         {
            // Size is constant, so this block is always five bytes.
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
               Marshal.WriteInt16 (p, 1, (Int16)s.start);
               Marshal.WriteInt16 (p, 3, (Int16)s._end);
            }

            return p;
         }

         #endregion Methods

         #region Properties

         public UInt16 Size { get { return 5; } }

         #endregion Properties
      }

      /// <summary>
      /// Read of one characteristic handle: connection at 0 and chrhandle at 1, three bytes in all.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_attclient_read_by_handle_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 chrhandle;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_attclient_read_by_handle_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
               Marshal.WriteInt16 (p, 1, (Int16)s.chrhandle);
            }

            return p;
         }

         #endregion Methods

         #region Properties

         public UInt16 Size { get { return 3; } }

         #endregion Properties
      }

      /// <summary>
      /// Attribute write: connection at 0, atthandle at 1 and 2, data from offset 3.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_attclient_attribute_write_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 atthandle;
         public uint8array data;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_attclient_attribute_write_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
               Marshal.WriteInt16 (p, 1, (Int16)s.atthandle);
               s.data.ToPtr (wclHelpers.IncPtr (p, 3));
            }

            return p;
         }

         #endregion Methods

         #region Properties

         /// <summary>
         /// Three plus data.Size, so a 4-byte data gives 7.
         /// </summary>
         public UInt16 Size { get { return (UInt16)(3 + (int)data.Size); } }

         #endregion Properties
      }

      /// <summary>
      /// Byte layout identical to the attribute write above; only the struct type differs.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_attclient_write_command_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 atthandle;
         public uint8array data;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_attclient_write_command_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
               Marshal.WriteInt16 (p, 1, (Int16)s.atthandle);
               s.data.ToPtr (wclHelpers.IncPtr (p, 3));
            }

            return p;
         }

         #endregion Methods

         #region Properties

         public UInt16 Size { get { return (UInt16)(3 + (int)data.Size); } }

         #endregion Properties
      }

      /// <summary>
      /// One-byte request carrying only the connection.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_attclient_indicate_confirm_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_attclient_indicate_confirm_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
            }

            return p;
         }

         #endregion Methods

         #region Properties

         public UInt16 Size { get { return 1; } }

         #endregion Properties
      }

      /// <summary>
      /// Same three-byte layout as the read-by-handle request.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_attclient_read_long_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 chrhandle;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_attclient_read_long_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
               Marshal.WriteInt16 (p, 1, (Int16)s.chrhandle);
            }

            return p;
         }

         #endregion Methods

         #region Properties

         public UInt16 Size { get { return 3; } }

         #endregion Properties
      }

      /// <summary>
      /// Prepared write: connection at 0, atthandle at 1, offset at 3, then data from 5. The offset
      /// field is a value in the payload and is unrelated to the byte offsets used to place it.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_attclient_prepare_write_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 atthandle;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 offset;
         public uint8array data;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_attclient_prepare_write_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
               Marshal.WriteInt16 (p, 1, (Int16)s.atthandle);
               Marshal.WriteInt16 (p, 3, (Int16)s.offset);
               s.data.ToPtr (wclHelpers.IncPtr (p, 5));
            }

            return p;
         }

         #endregion Methods

         #region Properties

         /// <summary>
         /// Five plus data.Size, so a 10-byte data gives 15.
         /// </summary>
         public UInt16 Size { get { return (UInt16)(5 + (int)data.Size); } }

         #endregion Properties
      }

      /// <summary>
      /// Two fixed bytes: connection at 0, commit at 1.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_attclient_execute_write_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U1)]
         public byte commit;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_attclient_execute_write_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
               Marshal.WriteByte (p, 1, s.commit);
            }

            return p;
         }

         #endregion Methods

         #region Properties

         public UInt16 Size { get { return 2; } }

         #endregion Properties
      }

      /// <summary>
      /// Multiple-read request: a connection byte, then handles as a raw byte array. The handle
      /// list is serialized by uint8array rather than by 16-bit writes here.
      /// </summary>
      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private struct ble_msg_attclient_read_multiple_cmd
      {
#pragma warning disable 649
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         public uint8array handles;
#pragma warning restore 649

         #region Methods

         public static implicit operator IntPtr (ble_msg_attclient_read_multiple_cmd s)
         {
            IntPtr p = wclHelpers.AllocHGlobal (s.Size);
            if (p != IntPtr.Zero)
            {
               Marshal.WriteByte (p, s.connection);
               s.handles.ToPtr (wclHelpers.IncPtr (p, 1));
            }

            return p;
         }

         #endregion Methods

         #region Properties

         /// <summary>
         /// One plus handles.Size. If handles holds three 16-bit handles (6 bytes), the buffer is
         /// 7.
         /// </summary>
         public UInt16 Size { get { return (UInt16)(1 + (int)handles.Size); } }

         #endregion Properties
      }

      [StructLayout (LayoutKind.Sequential, Pack = 1)]
      private partial struct ble_msg_attclient_find_by_type_value_rsp
      {
         /// <summary>
         /// Search reply: connection at 0.
         /// </summary>
         [MarshalAs (UnmanagedType.U1)]
         public byte connection;
         [MarshalAs (UnmanagedType.U2)]
         public UInt16 result;

         #region Methods

         /// <summary>
         /// Reads the 16-bit result from offset 1 and casts it back to unsigned, the same way as
         /// the other three-byte replies.
         /// </summary>
         public ble_msg_attclient_find_by_type_value_rsp (IntPtr p)
         {
            connection = Marshal.ReadByte (p);
            result = (UInt16)Marshal.ReadInt16 (p, 1);
         }

         #endregion Methods
      }

      #endregion Structs
   }
}
