/*
 * Holds what the other pieces use but no piece declared: the two result codes the command methods
 * compare against, the standard descriptor UUIDs and characteristic property bits, the layouts of
 * the ADC result event, the timestamp reply and the test and DFU class messages, and the shared
 * state of the command class (locks, the single pending-operation slot and the values the
 * finishing events hand back to a waiter).
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

using wclCommon;

namespace soldeTix
{
    internal static partial class wclBled112
    {
        /// <summary>
        /// Success and failed-allocation codes of the command methods.
        /// </summary>
        private const int WCL_E_SUCCESS = 0x00000000;
        private const int WCL_E_OUTOFMEMORY = 0x00010001;

        /// <summary>
        /// Short UUIDs of the standard characteristic descriptors (Bluetooth assigned numbers).
        /// </summary>
        private const UInt16 WCL_GATT_CHARACTERISTIC_EXTENDED_PROPERTIES_UUID = 0x2900;
        private const UInt16 WCL_GATT_CHARACTERISTIC_USER_DESCRIPTION_UUID = 0x2901;
        private const UInt16 WCL_GATT_CLIENT_CHARACTERISTIC_CONFIGURATION_UUID = 0x2902;
        private const UInt16 WCL_GATT_SERVER_CHARACTERISTIC_CONFIGURATION_UUID = 0x2903;
        private const UInt16 WCL_GATT_CHARACTERISTIC_FORMAT_UUID = 0x2904;
        private const UInt16 WCL_GATT_CHARACTERISTIC_AGGREGATE_FORMAT_UUID = 0x2905;

        /// <summary>
        /// Bits of the properties byte of a characteristic declaration.
        /// </summary>
        private static class soldeTixData
        {
            /// <summary>
            /// Each property flag is a distinct single bit, so a properties byte can combine
            /// several with OR and each can be tested with AND; for example 0x12 is READ | NOTIFY,
            /// and 0x12 &amp; GATT_CHARACTERISTIC_WRITE is 0, so write is not set.
            /// </summary>
            public const byte GATT_CHARACTERISTIC_BROADCAST = 0x01;
            public const byte GATT_CHARACTERISTIC_READ = 0x02;
            public const byte GATT_CHARACTERISTIC_WRITE_NORESPONSE = 0x04;
            public const byte GATT_CHARACTERISTIC_WRITE = 0x08;
            public const byte GATT_CHARACTERISTIC_NOTIFY = 0x10;
            public const byte GATT_CHARACTERISTIC_INDICATE = 0x20;
            public const byte GATT_CHARACTERISTIC_AUTHENTICATED_SIGNED_WRITES = 0x40;
            public const byte GATT_CHARACTERISTIC_EXTENDED_PROPERTIES = 0x80;
        }

        // [Hardware] ble_evt_hardware_adc_result(uint8 input, int16 value);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_hardware_adc_result_evt
        {
            /// <summary>
            /// Pack = 1 leaves no padding after this byte, so value starts at offset 1 and the
            /// whole event is 3 bytes. The constructor's read offsets rely on that.
            /// </summary>
            [MarshalAs(UnmanagedType.U1)]
            public byte input;
            [MarshalAs(UnmanagedType.I2)]
            public Int16 value;

            /// <summary>
            /// Reads input at offset 0 and the signed reading at offset 1.
            /// </summary>
            public ble_msg_hardware_adc_result_evt(IntPtr p)
            {
                // The constructor reads each field at its fixed offset instead of using
                // Marshal.PtrToStructure, so p must point at least 3 readable bytes into the event
                // payload.
                input = Marshal.ReadByte(p);
                // Marshal.ReadInt16 tolerates the unaligned offset 1 and keeps the sign, so a
                // negative reading stays negative.
                value = Marshal.ReadInt16(p, 1);
            }
        }

        // [Hardware] ble_rsp_hardware_get_timestamp(uint32 value);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_hardware_get_timestamp_rsp
        {
            [MarshalAs(UnmanagedType.U4)] public UInt32 value;

            public ble_msg_hardware_get_timestamp_rsp(IntPtr p)
            {
                // ReadInt32 returns a signed value. The cast to UInt32 keeps the bit pattern in
                // the default unchecked context, so bytes FF FF FF FF give 4294967295 rather than
                // -1.
                value = (UInt32)Marshal.ReadInt32(p);
            }

            public static UInt16 Size
            {
                // With one packed UInt32 field, Marshal.SizeOf gives 4 here.
                get { return (UInt16)Marshal.SizeOf(typeof(ble_msg_hardware_get_timestamp_rsp)); }
            }
        }

        // [Test] test_phy_tx(uint8 channel, uint8 length, uint8 type);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_test_phy_tx_cmd
        {
            [MarshalAs(UnmanagedType.U1)] public Byte channel;
            [MarshalAs(UnmanagedType.U1)] public Byte length;
            [MarshalAs(UnmanagedType.U1)] public Byte _type;

            /// <summary>
            /// The conversion allocates an unmanaged block of Size bytes and writes channel, length
            /// and _type at offsets 0, 1 and 2. If the allocation returns IntPtr.Zero, nothing is
            /// written and the zero pointer is handed back. The block is not freed here, so whoever
            /// receives the pointer is responsible for it.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_test_phy_tx_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                {
                    Marshal.WriteByte(p, s.channel);
                    Marshal.WriteByte(p, 1, s.length);
                    Marshal.WriteByte(p, 2, s._type);
                }
                return p;
            }

            /// <summary>
            /// The value 3 is fixed to match the three one-byte fields that the conversion writes.
            /// If a field is added, this value and the write offsets must change together.
            /// </summary>
            public UInt16 Size { get { return 3; } }
        }

        // [Test] test_phy_rx(uint8 channel);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_test_phy_rx_cmd
        {
            [MarshalAs(UnmanagedType.U1)] public Byte channel;

            /// <summary>
            /// This conversion writes the single channel byte into a 1-byte block and returns
            /// IntPtr.Zero untouched if the allocation fails. The caller holds the block
            /// afterwards.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_test_phy_rx_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                    Marshal.WriteByte(p, s.channel);
                return p;
            }

            public UInt16 Size { get { return 1; } }
        }

        // [Test] ble_rsp_test_phy_end(uint16 counter);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_test_phy_end_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 counter;

            public ble_msg_test_phy_end_rsp(IntPtr p)
            {
                // The cast keeps the 16 bits of the signed read, so a counter stored as FF FF
                // becomes 65535.
                counter = (UInt16)Marshal.ReadInt16(p);
            }

            public static UInt16 Size
            {
                // Marshal.SizeOf of the single packed UInt16 gives 2.
                get { return (UInt16)Marshal.SizeOf(typeof(ble_msg_test_phy_end_rsp)); }
            }
        }

        // [Test] ble_rsp_test_get_channel_map(uint8array channel_map);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_test_get_channel_map_rsp
        {
            public uint8array channel_map;

            public ble_msg_test_get_channel_map_rsp(IntPtr p)
            {
                // The whole reply, starting at offset 0, is handed to the uint8array constructor,
                // which does all the parsing for this struct.
                channel_map = new uint8array(p);
            }

            public static UInt16 Size
            {
                // This Size is measured from the struct's marshalled layout with Marshal.SizeOf.
                // It is not taken from channel_map.Size the way the command structs size their
                // arrays.
                get { return (UInt16)Marshal.SizeOf(typeof(ble_msg_test_get_channel_map_rsp)); }
            }
        }

        // [Test] test_debug(uint8 opcode, uint8array input);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_test_debug_cmd
        {
            [MarshalAs(UnmanagedType.U1)] public Byte opcode;
            public uint8array input;

            /// <summary>
            /// The conversion writes opcode at offset 0 and has input write itself starting one
            /// byte further on through IncPtr. The block therefore has to hold 1 + input.Size
            /// bytes, which is exactly what Size returns.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_test_debug_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                {
                    Marshal.WriteByte(p, s.opcode);
                    s.input.ToPtr(wclHelpers.IncPtr(p, 1));
                }
                return p;
            }

            /// <summary>
            /// For example, an input of 10 bytes gives an 11-byte block. The cast to UInt16 keeps
            /// only the low 16 bits of the sum.
            /// </summary>
            public UInt16 Size { get { return (UInt16)(1 + input.Size); } }
        }

        // [Test] ble_rsp_test_debug(uint8array output);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_test_debug_rsp
        {
            public uint8array output;

            public ble_msg_test_debug_rsp(IntPtr p)
            {
                // As with the channel map reply, the uint8array reads the entire payload from
                // offset 0.
                output = new uint8array(p);
            }

            public static UInt16 Size
            {
                get { return (UInt16)Marshal.SizeOf(typeof(ble_msg_test_debug_rsp)); }
            }
        }

        // [Test] test_channel_mode(uint8 mode);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_test_channel_mode_cmd
        {
            [MarshalAs(UnmanagedType.U1)] public Byte mode;

            /// <summary>
            /// This writes the one mode byte into a block that the caller must release. If the
            /// allocation fails, the caller gets IntPtr.Zero back and nothing is written.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_test_channel_mode_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                    Marshal.WriteByte(p, s.mode);
                return p;
            }

            public UInt16 Size { get { return 1; } }
        }

        // [DFU] dfu_reset(uint8 dfu);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_dfu_reset_cmd
        {
            [MarshalAs(UnmanagedType.U1)] public Byte dfu;

            /// <summary>
            /// This writes the dfu byte the same way as the other one-byte commands, and ownership
            /// of the block passes to the caller.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_dfu_reset_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                    Marshal.WriteByte(p, s.dfu);
                return p;
            }

            public UInt16 Size { get { return 1; } }
        }

        // [DFU] dfu_flash_set_address(uint32 address);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_dfu_flash_set_address_cmd
        {
            [MarshalAs(UnmanagedType.U4)] public UInt32 address;

            /// <summary>
            /// The address is cast to Int32 only to fit Marshal.WriteInt32, and the bits are
            /// unchanged. For example, 0x80000000 becomes Int32.MinValue but is written as the same
            /// four bytes.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_dfu_flash_set_address_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                    Marshal.WriteInt32(p, (Int32)s.address);
                return p;
            }

            /// <summary>
            /// The 4-byte size matches the one Int32 write, with no length prefix.
            /// </summary>
            public UInt16 Size { get { return 4; } }
        }

        // [DFU] ble_rsp_dfu_flash_set_address(uint16 result);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_dfu_flash_set_address_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 result;

            public ble_msg_dfu_flash_set_address_rsp(IntPtr p)
            {
                // The result code is read as a signed 16-bit value and reinterpreted as UInt16, so
                // no bits are lost.
                result = (UInt16)Marshal.ReadInt16(p);
            }

            public static UInt16 Size
            {
                get { return (UInt16)Marshal.SizeOf(typeof(ble_msg_dfu_flash_set_address_rsp)); }
            }
        }

        // [DFU] dfu_flash_upload(uint8array data);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_dfu_flash_upload_cmd
        {
            public uint8array data;

            /// <summary>
            /// Unlike test_debug, the array is written from offset 0 with no leading opcode byte,
            /// so the block holds only what data.ToPtr writes.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_dfu_flash_upload_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                    s.data.ToPtr(p);
                return p;
            }

            /// <summary>
            /// The command is exactly as long as its data, so the caller's buffer size follows
            /// data.Size directly.
            /// </summary>
            public UInt16 Size { get { return data.Size; } }
        }

        // [DFU] ble_rsp_dfu_flash_upload(uint16 result);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_dfu_flash_upload_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 result;

            public ble_msg_dfu_flash_upload_rsp(IntPtr p)
            {
                // This is the same 2-byte result layout as the flash_set_address reply, read from
                // offset 0.
                result = (UInt16)Marshal.ReadInt16(p);
            }

            public static UInt16 Size
            {
                get { return (UInt16)Marshal.SizeOf(typeof(ble_msg_dfu_flash_upload_rsp)); }
            }
        }

        // [DFU] ble_rsp_dfu_flash_upload_finish(uint16 result);
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct ble_msg_dfu_flash_upload_finish_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 result;

            public ble_msg_dfu_flash_upload_finish_rsp(IntPtr p)
            {
                // This is again a 2-byte result read from offset 0, with the sign reinterpreted as
                // unsigned.
                result = (UInt16)Marshal.ReadInt16(p);
            }

            public static UInt16 Size
            {
                get { return (UInt16)Marshal.SizeOf(typeof(ble_msg_dfu_flash_upload_finish_rsp)); }
            }
        }

        private abstract partial class wclBled112Commands
        {
            // Guards the pending-operation slot below.
            private Object FAsyncCs;
            // Held by the command methods around Execute (and the wait that follows it).
            private Object FExeCs;
            /// <summary>
            /// A ManualResetEvent stays signaled until it is reset. Any wait on it after Set
            /// returns at once until Reset is called.
            /// </summary>
            private ManualResetEvent FAsyncEvent;
            private UInt32 FAsyncHdl;
            /// <summary>
            /// This is an int, the same type as the WCL_E_* codes declared above.
            /// </summary>
            private int FAsyncResult;

            // Values filled by the finishing events and read by the waiting command.
            private Int16 FAdcValue;
            private wclBled112AttValue FAttValue;
            private uint8array FAttValuesSet;
            private uint8array FFeatures;
            private byte FHciVer;
            private UInt16 FHciRev;
            private UInt16 FManu;
            private byte FBondsCount;
            private List<wclBled112AttGroup> FAttGroups;
            private List<wclBled112AttInfo> FAttInfos;
            private List<wclBled112AttValue> FAttValues;
            private List<wclBled112Bond> FBonds;
            /// <summary>
            /// This list holds ble_msg_flash_ps_key_evt values, while the other lists hold
            /// wclBled112 types.
            /// </summary>
            private List<ble_msg_flash_ps_key_evt> FPsKeys;

            // Number of discovery users; gap_discover and gap_end_procedure(bool) count it.
            private int FDiscCnt;
        }
    }
}
