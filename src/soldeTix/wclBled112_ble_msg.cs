/*
 * Maps each dongle message to a packed struct, in both directions. Incoming events and responses
 * are built by a constructor that reads fixed byte offsets from an unmanaged buffer. Outgoing
 * commands become a newly allocated unmanaged buffer through an implicit IntPtr conversion that
 * writes each field at its offset. Payloads of variable length sit in uint8array fields, which are
 * parsed from or written to the address just after the fixed header. Command structs have an
 * instance Size that adds the payload length to the header, and the conversion uses it to size its
 * allocation; incoming structs have a static Size taken from the marshalled struct layout.
 */
using System;
using System.Runtime.InteropServices;

using wclCommon;

namespace soldeTix
{
  internal static partial class wclBled112
  {
    // ble_msg_system_endpoint_watermark_rx_evt
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_system_endpoint_watermark_rx_evt
    {
      /// <summary>
      /// Pack = 1 on the struct leaves no padding, so the two U1 fields sit at byte offsets 0 and
      /// 1, matching the reads in the constructor.
      /// </summary>
      [MarshalAs(UnmanagedType.U1)]
      public byte endpoint;
      [MarshalAs(UnmanagedType.U1)]
      public byte data;

      /// <summary>
      /// Reads both bytes straight from the event payload, so p must point at the first payload
      /// byte and have at least 2 readable bytes.
      /// </summary>
      public ble_msg_system_endpoint_watermark_rx_evt(IntPtr p)
      {
        this.endpoint = Marshal.ReadByte(p);
        this.data = Marshal.ReadByte(p, 1);
      }

      public static ushort Size
      {
        // Marshal.SizeOf on this packed layout of two one-byte fields yields 2.
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_system_endpoint_watermark_rx_evt)); }
      }
    }

    // ble_msg_system_endpoint_watermark_tx_evt
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_system_endpoint_watermark_tx_evt
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte endpoint;
      [MarshalAs(UnmanagedType.U1)]
      public byte data;

      /// <summary>
      /// Uses the same two-byte layout as the receive watermark event: endpoint at offset 0 and
      /// data at offset 1.
      /// </summary>
      public ble_msg_system_endpoint_watermark_tx_evt(IntPtr p)
      {
        this.endpoint = Marshal.ReadByte(p);
        this.data = Marshal.ReadByte(p, 1);
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_system_endpoint_watermark_tx_evt)); }
      }
    }

    // ble_msg_system_script_failure_evt
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_system_script_failure_evt
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort address;
      [MarshalAs(UnmanagedType.U2)]
      public ushort reason;

      public ble_msg_system_script_failure_evt(IntPtr p)
      {
        // Marshal.ReadInt16 returns a signed value in host byte order, and the ushort cast keeps
        // the bit pattern, so stored bytes FF FF become 65535 rather than -1.
        this.address = (ushort)Marshal.ReadInt16(p);
        // The reason follows the 2-byte address at offset 2.
        this.reason = (ushort)Marshal.ReadInt16(p, 2);
      }

      public static ushort Size
      {
        // With Pack = 1 and two U2 fields this is 4, covering offsets 0 through 3.
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_system_script_failure_evt)); }
      }
    }

    // ble_msg_system_protocol_error_evt
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_system_protocol_error_evt
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort reason;

      public ble_msg_system_protocol_error_evt(IntPtr p)
      {
        // The single reason code takes the first two bytes of the payload, so Size below reports
        // 2.
        this.reason = (ushort)Marshal.ReadInt16(p);
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_system_protocol_error_evt)); }
      }
    }

    // ble_msg_system_usb_enumerated_evt
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_system_usb_enumerated_evt
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte state;
      
      public ble_msg_system_usb_enumerated_evt(IntPtr p)
      {
        // The payload is one byte, so only 1 readable byte is needed at p.
        this.state = Marshal.ReadByte(p);
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_system_usb_enumerated_evt)); }
      }
    }

    // ble_msg_flash_ps_save_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_flash_ps_save_cmd
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort key;
      /// <summary>
      /// The payload of variable length: its Size feeds the command's Size, and its ToPtr writes
      /// the bytes into the outgoing buffer.
      /// </summary>
      public uint8array value;

      /// <summary>
      /// Allocates Size bytes, then lays out the key at offset 0 and the value bytes after it.
      /// Nothing here frees the returned buffer, so whoever converts the struct receives it.
      /// </summary>
      public static implicit operator IntPtr(ble_msg_flash_ps_save_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        // If the allocator returns IntPtr.Zero, every write is skipped and the zero pointer
        // reaches the caller unchanged.
        if (p != IntPtr.Zero)
        {
          // The cast from ushort to Int16 keeps the 16-bit pattern, so a key of 0xFFFF still
          // writes the bytes FF FF.
          Marshal.WriteInt16(p, (Int16)s.key);
          // The value gets the address just past the 2-byte key, so its bytes land after the
          // header inside the Size bytes allocated above.
          s.value.ToPtr(wclHelpers.IncPtr(p, 2));
        }
        return p;
      }

      /// <summary>
      /// This is an instance property, unlike the static Size of incoming structs, because the
      /// length depends on the payload this instance holds.
      /// </summary>
      public ushort Size
      {
        // Adds the 2-byte key to value.Size; for example, a payload whose Size is 10 gives 2 + 10
        // = 12 bytes for the allocation.
        get { return (ushort)(2 + this.value.Size); }
      }
    }

    // ble_msg_flash_ps_load_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_flash_ps_load_cmd
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort key;

      /// <summary>
      /// A fixed 2-byte command holding only the key, written at offset 0.
      /// </summary>
      public static implicit operator IntPtr(ble_msg_flash_ps_load_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
          Marshal.WriteInt16(p, (Int16)s.key);
        return p;
      }

      public ushort Size
      {
        get { return 2; }
      }
    }

    // ble_msg_flash_ps_erase_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_flash_ps_erase_cmd
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort key;

      /// <summary>
      /// Erase uses the same 2-byte layout as load, with only the key.
      /// </summary>
      public static implicit operator IntPtr(ble_msg_flash_ps_erase_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
          Marshal.WriteInt16(p, (Int16)s.key);
        return p;
      }

      public ushort Size
      {
        get { return 2; }
      }
    }

    // ble_msg_flash_erase_page_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_flash_erase_page_cmd
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte page;

      /// <summary>
      /// A one-byte command: the page number is written at offset 0 of a 1-byte buffer.
      /// </summary>
      public static implicit operator IntPtr(ble_msg_flash_erase_page_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
          Marshal.WriteByte(p, s.page);
        return p;
      }

      public ushort Size
      {
        get { return 1; }
      }
    }

    // ble_msg_flash_write_data_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_flash_write_data_cmd
    {
      [MarshalAs(UnmanagedType.U4)]
      public uint address;
      public uint8array data;

      public static implicit operator IntPtr(ble_msg_flash_write_data_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
        {
          // Writes the uint address as four bytes at offset 0. The Int32 cast keeps the bit
          // pattern, so addresses above int.MaxValue are sent unchanged.
          Marshal.WriteInt32(p, (Int32)s.address);
          // The data bytes start at offset 4, right after the address.
          s.data.ToPtr(wclHelpers.IncPtr(p, 4));
        }
        return p;
      }

      public ushort Size
      {
        // Adds the 4-byte address to the payload; for example, 4 + 16 = 20 bytes for a 16-byte
        // data block.
        get { return (ushort)(4 + this.data.Size); }
      }
    }

    // ble_msg_flash_read_data_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_flash_read_data_cmd
    {
      [MarshalAs(UnmanagedType.U4)]
      public uint address;
      [MarshalAs(UnmanagedType.U1)]
      public byte length;

      public static implicit operator IntPtr(ble_msg_flash_read_data_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
        {
          Marshal.WriteInt32(p, (Int32)s.address);
          // The length byte follows the 4-byte address at offset 4, which gives the fixed total of
          // 5 that Size returns.
          Marshal.WriteByte(p, 4, s.length);
        }
        return p;
      }

      public ushort Size
      {
        get { return 5; }
      }
    }

    // ble_msg_flash_ps_save_rsp
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_flash_ps_save_rsp
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort result;

      /// <summary>
      /// Each flash response here begins with a 2-byte result code at offset 0.
      /// </summary>
      public ble_msg_flash_ps_save_rsp(IntPtr p)
      {
        this.result = (ushort)Marshal.ReadInt16(p);
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_flash_ps_save_rsp)); }
      }
    }

    // ble_msg_flash_ps_load_rsp
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_flash_ps_load_rsp
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort result;
      public uint8array value;

      public ble_msg_flash_ps_load_rsp(IntPtr p)
      {
        this.result = (ushort)Marshal.ReadInt16(p);
        // The stored value is parsed from offset 2, just after the result code.
        this.value = new uint8array(wclHelpers.IncPtr(p, 2));
      }

      public static ushort Size
      {
        // Marshal.SizeOf measures the struct as the marshaller lays it out, including however it
        // marshals uint8array, so this is not the byte count of any one received message.
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_flash_ps_load_rsp)); }
      }
    }

    // ble_msg_flash_erase_page_rsp
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_flash_erase_page_rsp
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort result;

      public ble_msg_flash_erase_page_rsp(IntPtr p)
      {
        // Only the 2-byte result is read; there is no payload after it.
        this.result = (ushort)Marshal.ReadInt16(p);
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_flash_erase_page_rsp)); }
      }
    }

    // ble_msg_flash_write_data_rsp
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_flash_write_data_rsp
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort result;

      public ble_msg_flash_write_data_rsp(IntPtr p)
      {
        // Same layout as the other flash results: a single 16-bit code at offset 0.
        this.result = (ushort)Marshal.ReadInt16(p);
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_flash_write_data_rsp)); }
      }
    }

    // ble_msg_flash_read_data_rsp
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_flash_read_data_rsp
    {
      public uint8array data;

      public ble_msg_flash_read_data_rsp(IntPtr p)
      {
        // This response has no header, so the data array is parsed from offset 0 of the payload.
        this.data = new uint8array(p);
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_flash_read_data_rsp)); }
      }
    }

    // ble_msg_flash_ps_key_evt
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_flash_ps_key_evt
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort key;
      public uint8array value;

      public ble_msg_flash_ps_key_evt(IntPtr p)
      {
        this.key = (ushort)Marshal.ReadInt16(p);
        // Each key event carries the key at offset 0 and its value from offset 2, the same layout
        // the save command writes.
        this.value = new uint8array(wclHelpers.IncPtr(p, 2));
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_flash_ps_key_evt)); }
      }
    }

    // ble_msg_attributes_write_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_write_cmd
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort handle;
      [MarshalAs(UnmanagedType.U1)]
      public byte offset;
      public uint8array value;

      /// <summary>
      /// Builds a buffer of 3 + value.Size bytes: the handle at offset 0, the one-byte offset at 2,
      /// and the value bytes from 3.
      /// </summary>
      public static implicit operator IntPtr(ble_msg_attributes_write_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
        {
          Marshal.WriteInt16(p, (Int16)s.handle);
          Marshal.WriteByte(p, 2, s.offset);
          s.value.ToPtr(wclHelpers.IncPtr(p, 3));
        }
        return p;
      }

      public ushort Size
      {
        get { return (ushort)(3 + this.value.Size); }
      }
    }

    // ble_msg_attributes_read_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_read_cmd
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort handle;
      [MarshalAs(UnmanagedType.U2)]
      public ushort offset;

      /// <summary>
      /// Unlike the write command's one-byte offset, this offset is two bytes, so the layout is the
      /// handle at 0 and the offset at 2, 4 bytes in all.
      /// </summary>
      public static implicit operator IntPtr(ble_msg_attributes_read_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
        {
          Marshal.WriteInt16(p, (Int16)s.handle);
          Marshal.WriteInt16(p, 2, (Int16)s.offset);
        }
        return p;
      }

      public ushort Size
      {
        get { return 4; }
      }
    }

    // ble_msg_attributes_read_type_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_read_type_cmd
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort handle;

      public static implicit operator IntPtr(ble_msg_attributes_read_type_cmd s)
      {
        // Holds only the handle, so the buffer is 2 bytes long.
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
          Marshal.WriteInt16(p, (Int16)s.handle);
        return p;
      }

      public ushort Size
      {
        get { return 2; }
      }
    }

    // ble_msg_attributes_user_read_response_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_user_read_response_cmd
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte connection;
      [MarshalAs(UnmanagedType.U1)]
      public byte att_error;
      public uint8array value;

      /// <summary>
      /// Writes the connection at offset 0 and the ATT error code at offset 1, then the value from
      /// offset 2. Size is 2 + value.Size so that all three fit.
      /// </summary>
      public static implicit operator IntPtr(ble_msg_attributes_user_read_response_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
        {
          Marshal.WriteByte(p, s.connection);
          Marshal.WriteByte(p, 1, s.att_error);
          s.value.ToPtr(wclHelpers.IncPtr(p, 2));
        }
        return p;
      }

      public ushort Size
      {
        get { return (ushort)(2 + this.value.Size); }
      }
    }

    // ble_msg_attributes_user_write_response_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_user_write_response_cmd
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte connection;
      [MarshalAs(UnmanagedType.U1)]
      public byte att_error;

      /// <summary>
      /// Uses the same 2-byte header as the read response command, with no payload after it.
      /// </summary>
      public static implicit operator IntPtr(ble_msg_attributes_user_write_response_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
        {
          Marshal.WriteByte(p, s.connection);
          Marshal.WriteByte(p, 1, s.att_error);
        }
        return p;
      }

      public ushort Size
      {
        get { return 2; }
      }
    }

    // ble_msg_attributes_send_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_send_cmd
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte connection;
      [MarshalAs(UnmanagedType.U2)]
      public ushort handle;
      public uint8array value;

      /// <summary>
      /// Here the handle follows a one-byte connection, so it is written at the unaligned offset 1,
      /// which Marshal.WriteInt16 accepts. The value then starts at offset 3.
      /// </summary>
      public static implicit operator IntPtr(ble_msg_attributes_send_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
        {
          Marshal.WriteByte(p, s.connection);
          Marshal.WriteInt16(p, 1, (Int16)s.handle);
          s.value.ToPtr(wclHelpers.IncPtr(p, 3));
        }
        return p;
      }

      public ushort Size
      {
        get { return (ushort)(3 + this.value.Size); }
      }
    }

    // ble_msg_attributes_write_rsp
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_write_rsp
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort result;

      public ble_msg_attributes_write_rsp(IntPtr p)
      {
        // The result code is the whole payload, read from offset 0.
        this.result = (ushort)Marshal.ReadInt16(p);
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attributes_write_rsp)); }
      }
    }

    // ble_msg_attributes_read_rsp
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_read_rsp
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort handle;
      [MarshalAs(UnmanagedType.U2)]
      public ushort offset;
      [MarshalAs(UnmanagedType.U2)]
      public ushort result;
      public uint8array value;

      /// <summary>
      /// The fixed header is 6 bytes: handle at 0, offset at 2 and result at 4. The value is parsed
      /// from offset 6.
      /// </summary>
      public ble_msg_attributes_read_rsp(IntPtr p)
      {
        this.handle = (ushort)Marshal.ReadInt16(p);
        this.offset = (ushort)Marshal.ReadInt16(p, 2);
        this.result = (ushort)Marshal.ReadInt16(p, 4);
        this.value = new uint8array(wclHelpers.IncPtr(p, 6));
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attributes_read_rsp)); }
      }
    }

    // ble_msg_attributes_read_type_rsp
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_read_type_rsp
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort handle;
      [MarshalAs(UnmanagedType.U2)]
      public ushort result;
      public uint8array value;

      /// <summary>
      /// This header is 4 bytes: handle at 0 and result at 2, with the value from 4.
      /// </summary>
      public ble_msg_attributes_read_type_rsp(IntPtr p)
      {
        this.handle = (ushort)Marshal.ReadInt16(p);
        this.result = (ushort)Marshal.ReadInt16(p, 2);
        this.value = new uint8array(wclHelpers.IncPtr(p, 4));
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attributes_read_type_rsp)); }
      }
    }

    // ble_msg_attributes_send_rsp
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_send_rsp
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort result;

      public ble_msg_attributes_send_rsp(IntPtr p)
      {
        // The 2-byte result at offset 0 is the only field read.
        this.result = (ushort)Marshal.ReadInt16(p);
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attributes_send_rsp)); }
      }
    }

    // ble_msg_attributes_value_evt
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_value_evt
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte connection;
      [MarshalAs(UnmanagedType.U1)]
      public byte reason;
      [MarshalAs(UnmanagedType.U2)]
      public ushort handle;
      [MarshalAs(UnmanagedType.U2)]
      public ushort offset;
      public uint8array value;

      /// <summary>
      /// Two single bytes come before the 16-bit fields, so the handle sits at 2, the offset at 4
      /// and the value begins at 6.
      /// </summary>
      public ble_msg_attributes_value_evt(IntPtr p)
      {
        this.connection = Marshal.ReadByte(p);
        this.reason = Marshal.ReadByte(p, 1);
        this.handle = (ushort)Marshal.ReadInt16(p, 2);
        this.offset = (ushort)Marshal.ReadInt16(p, 4);
        this.value = new uint8array(wclHelpers.IncPtr(p, 6));
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attributes_value_evt)); }
      }
    }

    // ble_msg_attributes_user_read_request_evt
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_user_read_request_evt
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte connection;
      [MarshalAs(UnmanagedType.U2)]
      public ushort handle;
      [MarshalAs(UnmanagedType.U2)]
      public ushort offset;
      [MarshalAs(UnmanagedType.U1)]
      public byte maxsize;

      /// <summary>
      /// With Pack = 1 the layout is connection at 0, handle at 1, offset at 3 and maxsize at 5.
      /// That totals 6 bytes, which is what Size returns.
      /// </summary>
      public ble_msg_attributes_user_read_request_evt(IntPtr p)
      {
        this.connection = Marshal.ReadByte(p);
        // The handle is read at the unaligned offset 1, directly after the connection byte.
        this.handle = (ushort)Marshal.ReadInt16(p, 1);
        this.offset = (ushort)Marshal.ReadInt16(p, 3);
        this.maxsize = Marshal.ReadByte(p, 5);
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attributes_user_read_request_evt)); }
      }
    }

    // ble_msg_attributes_status_evt
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_attributes_status_evt
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort handle;
      [MarshalAs(UnmanagedType.U1)]
      public byte flags;

      /// <summary>
      /// Reads the handle at offset 0 and the flags byte at 2, so Size reports 3.
      /// </summary>
      public ble_msg_attributes_status_evt(IntPtr p)
      {
        this.handle = (ushort)Marshal.ReadInt16(p);
        this.flags = Marshal.ReadByte(p, 2);
      }

      public static ushort Size
      {
        get { return (ushort)Marshal.SizeOf(typeof(ble_msg_attributes_status_evt)); }
      }
    }

    // ble_msg_connection_disconnect_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_connection_disconnect_cmd
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte connection;

      /// <summary>
      /// Commands that carry only a connection number write that byte at offset 0 of a 1-byte
      /// buffer, and the commands below with the same field repeat this pattern.
      /// </summary>
      public static implicit operator IntPtr(ble_msg_connection_disconnect_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
          Marshal.WriteByte(p, s.connection);
        return p;
      }

      public ushort Size
      {
        get { return 1; }
      }
    }

    // ble_msg_connection_get_rssi_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_connection_get_rssi_cmd
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte connection;

      public static implicit operator IntPtr(ble_msg_connection_get_rssi_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
          Marshal.WriteByte(p, s.connection);
        return p;
      }

      public ushort Size
      {
        get { return 1; }
      }
    }

    // ble_msg_connection_update_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_connection_update_cmd
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte connection;
      [MarshalAs(UnmanagedType.U2)]
      public ushort interval_min;
      [MarshalAs(UnmanagedType.U2)]
      public ushort interval_max;
      [MarshalAs(UnmanagedType.U2)]
      public ushort latency;
      [MarshalAs(UnmanagedType.U2)]
      public ushort timeout;

      /// <summary>
      /// A nine-byte layout: the connection at 0, then four 16-bit fields at offsets 1, 3, 5 and 7.
      /// Each is written unaligned and keeps its bit pattern through the Int16 cast.
      /// </summary>
      public static implicit operator IntPtr(ble_msg_connection_update_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
        {
          Marshal.WriteByte(p, s.connection);
          Marshal.WriteInt16(p, 1, (Int16)s.interval_min);
          Marshal.WriteInt16(p, 3, (Int16)s.interval_max);
          Marshal.WriteInt16(p, 5, (Int16)s.latency);
          Marshal.WriteInt16(p, 7, (Int16)s.timeout);
        }
        return p;
      }

      public ushort Size
      {
        // 1 + 4 × 2 = 9, matching the last write at offset 7, which covers bytes 7 and 8.
        get { return 9; }
      }
    }

    // ble_msg_connection_version_update_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_connection_version_update_cmd
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte connection;

      public static implicit operator IntPtr(ble_msg_connection_version_update_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
          Marshal.WriteByte(p, s.connection);
        return p;
      }

      public ushort Size
      {
        get { return 1; }
      }
    }

    // ble_msg_connection_channel_map_get_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_connection_channel_map_get_cmd
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte connection;

      public static implicit operator IntPtr(ble_msg_connection_channel_map_get_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
          Marshal.WriteByte(p, s.connection);
        return p;
      }

      public ushort Size
      {
        get { return 1; }
      }
    }

    // ble_msg_connection_channel_map_set_cmd
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_connection_channel_map_set_cmd
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte connection;
      public uint8array map;

      /// <summary>
      /// The map bytes follow the connection byte from offset 1. Size is 1 + map.Size, for example
      /// 1 + 5 = 6 for a five-byte map.
      /// </summary>
      public static implicit operator IntPtr(ble_msg_connection_channel_map_set_cmd s)
      {
        IntPtr p = wclHelpers.AllocHGlobal(s.Size);
        if (p != IntPtr.Zero)
        {
          Marshal.WriteByte(p, s.connection);
          s.map.ToPtr(wclHelpers.IncPtr(p, 1));
        }
        return p;
      }

      public ushort Size
      {
        get { return (ushort)(1 + this.map.Size); }
      }
    }
  }
}
