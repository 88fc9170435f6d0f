/*
 * Converts the dongle's serial messages between managed structs and packed unmanaged byte blocks.
 * Command structs go outward: an implicit conversion to IntPtr allocates a block of the struct's
 * instance Size and writes each field at a fixed byte offset. Response and event structs go
 * inward: a constructor taking an IntPtr reads each field from a fixed offset, and a static Size
 * reports the marshaled size of the type. Readers and writers rely on hard-coded offsets, not on
 * the declared layout, so every offset list and its Size value must change together.
 */
using System;
using System.Runtime.InteropServices;

namespace soldeTix;

internal static partial class wclBled112
{
    #region BLE messages

    private partial struct ble_msg_sm_passkey_display_evt
    {
        /// <summary>
        /// Marshal.SizeOf measures the struct as its layout attributes describe it, and the result
        /// is narrowed to ushort to match the other message sizes.
        /// </summary>
        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_sm_passkey_display_evt));
        }
    }

    /// <summary>
    /// Pack = 1 removes padding, so Marshal.SizeOf gives exactly 1 for this one-byte event.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_sm_passkey_request_evt
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte handle;

        /// <summary>
        /// No length is checked, so p must point to at least one readable byte.
        /// </summary>
        public ble_msg_sm_passkey_request_evt(IntPtr p)
        {
            handle = Marshal.ReadByte(p, 0);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_sm_passkey_request_evt));
        }
    }

    /// <summary>
    /// Four single-byte fields with no padding, so Size is 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_sm_bond_status_evt
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte bond;
        [MarshalAs(UnmanagedType.U1)]
        public byte keysize;
        [MarshalAs(UnmanagedType.U1)]
        public byte mitm;
        [MarshalAs(UnmanagedType.U1)]
        public byte keys;

        /// <summary>
        /// Each field has its own explicit offset from 0 to 3, so the bytes read do not depend on
        /// the declared field order; p must cover four readable bytes.
        /// </summary>
        public ble_msg_sm_bond_status_evt(IntPtr p)
        {
            bond = Marshal.ReadByte(p, 0);
            keysize = Marshal.ReadByte(p, 1);
            mitm = Marshal.ReadByte(p, 2);
            keys = Marshal.ReadByte(p, 3);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_sm_bond_status_evt));
        }
    }

    /// <summary>
    /// Outgoing two-byte block: peripheral_privacy at offset 0, central_privacy at offset 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_privacy_flags_cmd
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte peripheral_privacy;
        [MarshalAs(UnmanagedType.U1)]
        public byte central_privacy;
        /// <summary>
        /// Allocates s.Size bytes and fills them only when the allocation returned a non-zero
        /// pointer, so a failed allocation yields IntPtr.Zero with nothing written. Nothing here
        /// releases the block, so whoever receives the pointer holds it.
        /// </summary>
        public static implicit operator IntPtr(ble_msg_gap_set_privacy_flags_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                Marshal.WriteByte(p, 0, s.peripheral_privacy);
                Marshal.WriteByte(p, 1, s.central_privacy);
            }

            return p;
        }

        /// <summary>
        /// Hard-coded to cover the two writes above. It is an instance property, unlike the
        /// readers' static Size, because the conversion reads it through s.
        /// </summary>
        public ushort Size
        {
            get => 2;
        }
    }

    /// <summary>
    /// Outgoing two-byte block: discover at offset 0, connect at offset 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_mode_cmd
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte discover;
        [MarshalAs(UnmanagedType.U1)]
        public byte connect;
        /// <summary>
        /// Follows the same pattern: allocate, write only if the allocation succeeded, and return
        /// the pointer, which may be IntPtr.Zero.
        /// </summary>
        public static implicit operator IntPtr(ble_msg_gap_set_mode_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                Marshal.WriteByte(p, 0, s.discover);
                Marshal.WriteByte(p, 1, s.connect);
            }

            return p;
        }

        public ushort Size
        {
            get => 2;
        }
    }
    
    /// <summary>
    /// Single-byte command holding mode at offset 0.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_discover_cmd
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte mode;
        public static implicit operator IntPtr(ble_msg_gap_discover_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                Marshal.WriteByte(p, 0, s.mode);
            }

            return p;
        }

        public ushort Size
        {
            get => 1;
        }
    }

    /// <summary>
    /// Variable-length command: its size depends on address.Size, so the offsets below are computed
    /// from it rather than fixed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_connect_direct_cmd
    {
        public bd_addr address;
        [MarshalAs(UnmanagedType.U1)]
        public byte addr_type;
        [MarshalAs(UnmanagedType.U2)]
        public ushort conn_interval_min;
        [MarshalAs(UnmanagedType.U2)]
        public ushort conn_interval_max;
        [MarshalAs(UnmanagedType.U2)]
        public ushort timeout;
        [MarshalAs(UnmanagedType.U2)]
        public ushort latency;
        /// <summary>
        /// The address bytes come first, written by address's own ToPtr. addr_type goes at offset
        /// address.Size, followed by four 16-bit values at address.Size+1, +3, +5 and +7. Each
        /// value takes two bytes, so latency ends at address.Size+9. The (Int16) casts keep the bit
        /// pattern, so a ushort of 0xFFFF is stored as the bytes FF FF. Marshal.WriteInt16 writes
        /// in the machine's native byte order.
        /// </summary>
        public static implicit operator IntPtr(ble_msg_gap_connect_direct_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                s.address.ToPtr(p);
                Marshal.WriteByte(p, s.address.Size, s.addr_type);
                Marshal.WriteInt16(p, s.address.Size + 1, (Int16)s.conn_interval_min);
                Marshal.WriteInt16(p, s.address.Size + 3, (Int16)s.conn_interval_max);
                Marshal.WriteInt16(p, s.address.Size + 5, (Int16)s.timeout);
                Marshal.WriteInt16(p, s.address.Size + 7, (Int16)s.latency);
            }

            return p;
        }

        /// <summary>
        /// The 9 counts one byte for addr_type plus four two-byte values; it must match the last
        /// write offset plus 2.
        /// </summary>
        public ushort Size
        {
            get => (ushort)(address.Size + 9);
        }
    }

    /// <summary>
    /// Outgoing block of four 16-bit values with no address, so the offsets are fixed at 0, 2, 4
    /// and 6.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_connect_selective_cmd
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort conn_interval_min;
        [MarshalAs(UnmanagedType.U2)]
        public ushort conn_interval_max;
        [MarshalAs(UnmanagedType.U2)]
        public ushort timeout;
        [MarshalAs(UnmanagedType.U2)]
        public ushort latency;
        public static implicit operator IntPtr(ble_msg_gap_connect_selective_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                Marshal.WriteInt16(p, 0, (Int16)s.conn_interval_min);
                Marshal.WriteInt16(p, 2, (Int16)s.conn_interval_max);
                Marshal.WriteInt16(p, 4, (Int16)s.timeout);
                Marshal.WriteInt16(p, 6, (Int16)s.latency);
            }

            return p;
        }

        /// <summary>
        /// 4 values × 2 bytes = 8, ending where latency's write at offset 6 finishes.
        /// </summary>
        public ushort Size
        {
            get => 8;
        }
    }

    /// <summary>
    /// Outgoing three-byte block of single-byte policy settings at offsets 0, 1 and 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_filtering_cmd
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte scan_policy;
        [MarshalAs(UnmanagedType.U1)]
        public byte adv_policy;
        [MarshalAs(UnmanagedType.U1)]
        public byte scan_duplicate_filtering;
        public static implicit operator IntPtr(ble_msg_gap_set_filtering_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                Marshal.WriteByte(p, 0, s.scan_policy);
                Marshal.WriteByte(p, 1, s.adv_policy);
                Marshal.WriteByte(p, 2, s.scan_duplicate_filtering);
            }

            return p;
        }

        public ushort Size
        {
            get => 3;
        }
    }

    /// <summary>
    /// Mixed widths: two 16-bit values at offsets 0 and 2, then one byte at offset 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_scan_parameters_cmd
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort scan_interval;
        [MarshalAs(UnmanagedType.U2)]
        public ushort scan_window;
        [MarshalAs(UnmanagedType.U1)]
        public byte active;
        public static implicit operator IntPtr(ble_msg_gap_set_scan_parameters_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                // On a little-endian machine, a scan_interval of 0x0102 is written as the bytes 02
                // 01.
                Marshal.WriteInt16(p, 0, (Int16)s.scan_interval);
                Marshal.WriteInt16(p, 2, (Int16)s.scan_window);
                Marshal.WriteByte(p, 4, s.active);
            }

            return p;
        }

        /// <summary>
        /// 2 + 2 + 1 = 5, so active at offset 4 is the last byte.
        /// </summary>
        public ushort Size
        {
            get => 5;
        }
    }

    /// <summary>
    /// Same shape as the scan parameters command: two 16-bit intervals followed by one channel byte
    /// at offset 4.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_adv_parameters_cmd
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort adv_interval_min;
        [MarshalAs(UnmanagedType.U2)]
        public ushort adv_interval_max;
        [MarshalAs(UnmanagedType.U1)]
        public byte adv_channels;
        public static implicit operator IntPtr(ble_msg_gap_set_adv_parameters_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                Marshal.WriteInt16(p, 0, (Int16)s.adv_interval_min);
                Marshal.WriteInt16(p, 2, (Int16)s.adv_interval_max);
                Marshal.WriteByte(p, 4, s.adv_channels);
            }

            return p;
        }

        public ushort Size
        {
            get => 5;
        }
    }

    /// <summary>
    /// Variable-length command: one flag byte followed by a payload whose length comes from
    /// adv_data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_adv_data_cmd
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte set_scanrsp;
        public uint8array adv_data;
        public static implicit operator IntPtr(ble_msg_gap_set_adv_data_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                Marshal.WriteByte(p, 0, s.set_scanrsp);
                // adv_data writes its own bytes starting one byte into the block, just after
                // set_scanrsp; how many bytes it writes is up to its ToPtr.
                s.adv_data.ToPtr(wclCommon.wclHelpers.IncPtr(p, 1));
            }

            return p;
        }

        public ushort Size
        {
            // The block grows with the payload. The 1 reserves offset 0 for set_scanrsp, so
            // adv_data.Size must count every byte its ToPtr writes.
            get => (ushort)(1 + adv_data.Size);
        }
    }

    /// <summary>
    /// The address is followed directly by a single addr_type byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_directed_connectable_mode_cmd
    {
        public bd_addr address;
        [MarshalAs(UnmanagedType.U1)]
        public byte addr_type;
        public static implicit operator IntPtr(ble_msg_gap_set_directed_connectable_mode_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                s.address.ToPtr(p);
                // addr_type sits at the first byte after the address, so its offset is
                // address.Size.
                Marshal.WriteByte(p, s.address.Size, s.addr_type);
            }

            return p;
        }

        public ushort Size
        {
            get => (ushort)(1 + address.Size);
        }
    }

    /// <summary>
    /// Two 16-bit values at offsets 0 and 2, four bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_initiating_con_parameters_cmd
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort scan_interval;
        [MarshalAs(UnmanagedType.U2)]
        public ushort scan_window;
        public static implicit operator IntPtr(ble_msg_gap_set_initiating_con_parameters_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                Marshal.WriteInt16(p, 0, (Int16)s.scan_interval);
                Marshal.WriteInt16(p, 2, (Int16)s.scan_window);
            }

            return p;
        }

        public ushort Size
        {
            get => 4;
        }
    }

    /// <summary>
    /// The command body is just the address, so its size and contents come entirely from bd_addr.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_nonresolvable_address_cmd
    {
        public bd_addr address;
        public static implicit operator IntPtr(ble_msg_gap_set_nonresolvable_address_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                s.address.ToPtr(p);
            }

            return p;
        }

        public ushort Size
        {
            get => (ushort)(address.Size);
        }
    }

    /// <summary>
    /// Response carrying only a 16-bit result code at offset 0; with Pack = 1, Size is 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_mode_rsp
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort result;

        /// <summary>
        /// ReadInt16 returns a signed value, and the cast back to ushort restores the full unsigned
        /// range. For example, the bytes 00 80 on a little-endian machine read as -32768 and become
        /// 32768.
        /// </summary>
        public ble_msg_gap_set_mode_rsp(IntPtr p)
        {
            result = (ushort)Marshal.ReadInt16(p);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_set_mode_rsp));
        }
    }

    /// <summary>
    /// Same two-byte result layout as the set-mode response.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_discover_rsp
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort result;

        public ble_msg_gap_discover_rsp(IntPtr p)
        {
            result = (ushort)Marshal.ReadInt16(p);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_discover_rsp));
        }
    }

    /// <summary>
    /// The result occupies offsets 0–1 and connection_handle offset 2, so Size is 3.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_connect_direct_rsp
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort result;
        [MarshalAs(UnmanagedType.U1)]
        public byte connection_handle;

        public ble_msg_gap_connect_direct_rsp(IntPtr p)
        {
            result = (ushort)Marshal.ReadInt16(p);
            // The handle is read from offset 2, immediately after the two-byte result; p must
            // cover three bytes.
            connection_handle = Marshal.ReadByte(p, 2);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_connect_direct_rsp));
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_end_procedure_rsp
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort result;

        public ble_msg_gap_end_procedure_rsp(IntPtr p)
        {
            result = (ushort)Marshal.ReadInt16(p);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_end_procedure_rsp));
        }
    }

    /// <summary>
    /// Same three-byte layout as the direct-connect response: a 16-bit result followed by the
    /// handle byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_connect_selective_rsp
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort result;
        [MarshalAs(UnmanagedType.U1)]
        public byte connection_handle;

        public ble_msg_gap_connect_selective_rsp(IntPtr p)
        {
            result = (ushort)Marshal.ReadInt16(p);
            connection_handle = Marshal.ReadByte(p, 2);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_connect_selective_rsp));
        }
    }

    /// <summary>
    /// Two-byte result-only response; it is read the same way as the other result replies.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_filtering_rsp
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort result;

        public ble_msg_gap_set_filtering_rsp(IntPtr p)
        {
            result = (ushort)Marshal.ReadInt16(p);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_set_filtering_rsp));
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_scan_parameters_rsp
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort result;

        public ble_msg_gap_set_scan_parameters_rsp(IntPtr p)
        {
            result = (ushort)Marshal.ReadInt16(p);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_set_scan_parameters_rsp));
        }
    }

    /// <summary>
    /// Two-byte result-only response with the same signed-to-unsigned read as the other replies.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_adv_parameters_rsp
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort result;

        public ble_msg_gap_set_adv_parameters_rsp(IntPtr p)
        {
            result = (ushort)Marshal.ReadInt16(p);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_set_adv_parameters_rsp));
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_adv_data_rsp
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort result;

        public ble_msg_gap_set_adv_data_rsp(IntPtr p)
        {
            result = (ushort)Marshal.ReadInt16(p);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_set_adv_data_rsp));
        }
    }

    /// <summary>
    /// Two-byte result-only response.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_directed_connectable_mode_rsp
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort result;

        public ble_msg_gap_set_directed_connectable_mode_rsp(IntPtr p)
        {
            result = (ushort)Marshal.ReadInt16(p);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_set_directed_connectable_mode_rsp));
        }
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_initiating_con_parameters_rsp
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort result;

        public ble_msg_gap_set_initiating_con_parameters_rsp(IntPtr p)
        {
            result = (ushort)Marshal.ReadInt16(p);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_set_initiating_con_parameters_rsp));
        }
    }

    /// <summary>
    /// Two-byte result-only response; result is the whole payload.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_set_nonresolvable_address_rsp
    {
        [MarshalAs(UnmanagedType.U2)]
        public ushort result;

        public ble_msg_gap_set_nonresolvable_address_rsp(IntPtr p)
        {
            result = (ushort)Marshal.ReadInt16(p);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_set_nonresolvable_address_rsp));
        }
    }

    /// <summary>
    /// Incoming event with a variable-length tail: fixed bytes, an address whose length comes from
    /// bd_addr, two more bytes, then a data array.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_scan_response_evt
    {
        [MarshalAs(UnmanagedType.I1)]
        public sbyte rssi;
        [MarshalAs(UnmanagedType.U1)]
        public byte packet_type;
        public bd_addr sender;
        [MarshalAs(UnmanagedType.U1)]
        public byte address_type;
        [MarshalAs(UnmanagedType.U1)]
        public byte bond;
        public uint8array data;

        public ble_msg_gap_scan_response_evt(IntPtr p)
        {
            // rssi is signed, so the raw byte is reinterpreted. For example, 0xC4 becomes -60.
            rssi = (sbyte)Marshal.ReadByte(p, 0);
            packet_type = Marshal.ReadByte(p, 1);
            // The sender address starts at offset 2. Every later offset adds sender.Size, so the
            // address's reader fixes where the remaining fields lie.
            sender = new bd_addr(wclCommon.wclHelpers.IncPtr(p, 2));
            address_type = Marshal.ReadByte(p, sender.Size + 2);
            bond = Marshal.ReadByte(p, sender.Size + 3);
            // The data array begins after address_type and bond, at sender.Size + 4, and
            // uint8array's own constructor decides how many bytes it consumes.
            data = new uint8array(wclCommon.wclHelpers.IncPtr(p, sender.Size + 4));
        }

        /// <summary>
        /// This reports the marshaled size of the type, including the marshaled forms of bd_addr
        /// and uint8array. It is not a count of the bytes the constructor read.
        /// </summary>
        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_scan_response_evt));
        }
    }
    
    /// <summary>
    /// Incoming two-byte event: discover at offset 0, connect at offset 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_gap_mode_changed_evt
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte discover;
        [MarshalAs(UnmanagedType.U1)]
        public byte connect;

        public ble_msg_gap_mode_changed_evt(IntPtr p)
        {
            discover = Marshal.ReadByte(p, 0);
            connect = Marshal.ReadByte(p, 1);
        }

        public static ushort Size
        {
            get => (ushort)Marshal.SizeOf(typeof(ble_msg_gap_mode_changed_evt));
        }
    }

    /// <summary>
    /// Outgoing three-byte hardware command: port at 0, enable_bits at 1, falling_edge at 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_hardware_io_port_config_irq_cmd
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte port;
        [MarshalAs(UnmanagedType.U1)]
        public byte enable_bits;
        [MarshalAs(UnmanagedType.U1)]
        public byte falling_edge;
        public static implicit operator IntPtr(ble_msg_hardware_io_port_config_irq_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                Marshal.WriteByte(p, 0, s.port);
                Marshal.WriteByte(p, 1, s.enable_bits);
                Marshal.WriteByte(p, 2, s.falling_edge);
            }
            
            return p;
        }

        public ushort Size
        {
            get => 3;
        }
    }

    /// <summary>
    /// The only command here with a 32-bit field, so the byte offsets are uneven.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_hardware_set_soft_timer_cmd
    {
        [MarshalAs(UnmanagedType.U4)]
        public uint time;
        [MarshalAs(UnmanagedType.U1)]
        public byte handle;
        [MarshalAs(UnmanagedType.U1)]
        public byte single_shot;
        public static implicit operator IntPtr(ble_msg_hardware_set_soft_timer_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                // The (Int32) cast keeps the bits of time, so values above Int32.MaxValue still
                // produce the intended four bytes at offsets 0–3. handle and single_shot follow at
                // offsets 4 and 5.
                Marshal.WriteInt32(p, 0, (Int32)s.time);
                Marshal.WriteByte(p, 4, s.handle);
                Marshal.WriteByte(p, 5, s.single_shot);
            }

            return p;
        }

        /// <summary>
        /// 4 + 1 + 1 = 6, which matches the last write at offset 5.
        /// </summary>
        public ushort Size
        {
            get => 6;
        }
    }

    /// <summary>
    /// Outgoing three-byte command: input at 0, decimation at 1, reference_selection at 2.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_hardware_adc_read_cmd
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte input;
        [MarshalAs(UnmanagedType.U1)]
        public byte decimation;
        [MarshalAs(UnmanagedType.U1)]
        public byte reference_selection;
        public static implicit operator IntPtr(ble_msg_hardware_adc_read_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                Marshal.WriteByte(p, 0, s.input);
                Marshal.WriteByte(p, 1, s.decimation);
                Marshal.WriteByte(p, 2, s.reference_selection);
            }

            return p;
        }

        public ushort Size
        {
            get => 3;
        }
    }

    /// <summary>
    /// Outgoing two-byte command: port at offset 0, direction at offset 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct ble_msg_hardware_io_port_config_direction_cmd
    {
        [MarshalAs(UnmanagedType.U1)]
        public byte port;
        [MarshalAs(UnmanagedType.U1)]
        public byte direction;
        public static implicit operator IntPtr(ble_msg_hardware_io_port_config_direction_cmd s)
        {
            IntPtr p = wclCommon.wclHelpers.AllocHGlobal(s.Size);
            if (p != IntPtr.Zero)
            {
                Marshal.WriteByte(p, 0, s.port);
                Marshal.WriteByte(p, 1, s.direction);
            }

            return p;
        }

        /// <summary>
        /// This must stay 2 to match the writes above; adding a field means updating both the
        /// conversion and this value.
        /// </summary>
        public ushort Size
        {
            get => 2;
        }
    }
    

    #endregion
}
