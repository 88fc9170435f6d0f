/*
 * Finds the dongle among the serial port devices that SetupAPI lists, turns each matching device
 * into its COM port name from its registry Device Parameters key, and wraps one chosen port in a
 * radio object. EnumDevices walks the serial port class devices, gets each instance ID and hands
 * it to GetPort, which accepts only IDs containing the dongle's path marker and reads PortName
 * with a size query followed by a data query. Load takes a port name to build the radio. The
 * nested packed structs lay out the system command, response and event payloads: command structs
 * convert to freshly allocated unmanaged buffers, while response and event structs read their
 * fields from a pointer at fixed offsets.
 */
namespace soldeTix
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Text;
    using wclCommon;

    //
    // Definitions for BLED112 USB dongle.
    //

    static partial class wclBled112
    {
        /// <summary>
        /// Returns true and sets Port only when Instance contains WCL_BLED112_PATH and the PortName
        /// value can be read from the instance's Device Parameters key. In every other case it
        /// returns false and Port stays an empty string. Instance must not be null, because
        /// Contains is called on it directly.
        /// </summary>
        public static Boolean GetPort(String Instance, out String Port)
        {
            // Port is an out parameter, so it is given a value up front; each failure path below
            // then leaves it empty.
            Port = "";
            Boolean Result = false;
            // IDs without the dongle's path marker are rejected before any registry access, which
            // is how EnumDevices filters out other serial devices.
            if (Instance.Contains(WCL_BLED112_PATH))
            {
                // Device instance IDs map to subkeys under Enum, and the per-device port name
                // lives in their Device Parameters child key. The ID is appended unchanged, so its
                // own backslashes become registry path levels.
                String Key = "SYSTEM\\CurrentControlSet\\Enum\\" + Instance + "\\Device Parameters";
                IntPtr hKey;
                // A zero return means success for these registry calls. The handle is closed only
                // on this branch, because no handle exists when opening fails.
                if (wclWinReg.RegOpenKeyEx(wclWinReg.HKEY_LOCAL_MACHINE, Key, 0, 1, out hKey) == 0)
                {
                    UInt32 Len = 0;
                    // The first query passes no data buffer, so it only fills Len with the byte
                    // size of the PortName value, which sets the size of the allocation below.
                    if (wclWinReg.RegQueryValueEx(hKey, "PortName", IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref Len) == 0)
                    {
                        IntPtr Buf = Marshal.AllocHGlobal((Int32)Len);
                        if (Buf != IntPtr.Zero)
                        {
                            // The second query reads the value into Buf. Len is passed by ref and
                            // can be updated to the number of bytes actually written.
                            if (wclWinReg.RegQueryValueEx(hKey, "PortName", IntPtr.Zero, IntPtr.Zero, Buf, ref Len) == 0)
                            {
                                // PtrToStringAuto reads up to the first null character in the
                                // platform default character set, which on Windows is Unicode.
                                Port = Marshal.PtrToStringAuto(Buf);
                                Result = true;
                            }
                            // The buffer is freed whether or not the second query succeeded, since
                            // Port already holds a managed copy of the name.
                            Marshal.FreeHGlobal(Buf);
                        }
                    }
                    wclWinReg.RegCloseKey(hKey);
                }
            }
            return Result;
        }

        /// <summary>
        /// Returns the COM port names of the serial port class devices whose instance IDs pass
        /// GetPort, in enumeration order. The list is empty, never null, when the device set can't
        /// be built or nothing matches.
        /// </summary>
        public static List<String> EnumDevices()
        {
            List<String> Result = new List<String>();
            // Builds a device information set for the serial port class. The set is released with
            // SetupDiDestroyDeviceInfoList once enumeration ends.
            IntPtr DevInfo = wclSetupApi.SetupDiGetClassDevs(wclSetupApi.GUID_SERIAL_PORT, null, IntPtr.Zero, 10);
            if (DevInfo != wclWinAPI.INVALID_HANDLE_VALUE)
            {
                wclSetupApi.SP_DEVINFO_DATA Data = new wclSetupApi.SP_DEVINFO_DATA();
                // SetupDiEnumDeviceInfo needs cbSize to hold the structure size before it is
                // called, or it fails and the loop body never runs. Setting it once is enough
                // because the same Data is reused for every index.
                Data.cbSize = (UInt32)Marshal.SizeOf(typeof(wclSetupApi.SP_DEVINFO_DATA));
                // Indices are tried from zero upward until SetupDiEnumDeviceInfo returns false, as
                // it does once the index passes the last device in the set.
                for (UInt32 i = 0; wclSetupApi.SetupDiEnumDeviceInfo(DevInfo, i, ref Data); i++)
                {
                    // Size passes the buffer capacity in characters and, by ref, also receives the
                    // required size. It is reset to 255 on every pass because a previous call may
                    // have changed it.
                    UInt32 Size = 255;
                    StringBuilder Id = new StringBuilder(255);
                    String Port;
                    // Short-circuit evaluation runs GetPort only after the instance ID was
                    // fetched. A device whose ID doesn't fit the buffer, or that isn't the dongle,
                    // is skipped instead of ending the loop.
                    if (wclSetupApi.SetupDiGetDeviceInstanceId(DevInfo, ref Data, Id, Size, ref Size) && GetPort(Id.ToString(), out Port))
                        Result.Add(Port);
                }
                wclSetupApi.SetupDiDestroyDeviceInfoList(DevInfo);
            }
            return Result;
        }

        /// <summary>
        /// No check is made on Port here. It is wrapped in a wclBled112Device, which is handed with
        /// Manager to a new wclBled112Radio, and that object is returned as the general radio type.
        /// </summary>
        public static soldeTixRadio Load(soldeTixManager Manager, String Port)
        {
            return new wclBled112Radio(Manager, new wclBled112Device(Port));
        }

        /// <summary>
        /// The six-byte device address carried in the dongle's messages. Pack=1 and the
        /// fixed-length array make its marshaled size exactly 6.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct bd_addr
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=6, ArraySubType=UnmanagedType.U1)] public Byte[] addr;

            /// <summary>
            /// Copies exactly six bytes to p, so addr must be a non-null array of at least six
            /// bytes and p must point at six writable bytes.
            /// </summary>
            public void ToPtr(IntPtr p)
            {
                Marshal.Copy(addr, 0, p, 6);
            }

            /// <summary>
            /// Reads six bytes at p into a new managed array, so the result doesn't depend on the
            /// unmanaged memory after the copy.
            /// </summary>
            public bd_addr(IntPtr p)
            {
                addr = new Byte[6];
                Marshal.Copy(p, addr, 0, 6);
            }

            /// <summary>
            /// A constant 6, whatever addr holds. The command builders use it as the offset of the
            /// field that follows the address.
            /// </summary>
            public UInt16 Size
            {
                get
                {
                    return 6;
                }
            }
        };
        
        /// <summary>
        /// A length-prefixed byte string: on the wire, one count byte is followed by that many data
        /// bytes. The managed form keeps a 255-byte array, so the marshaled layout always takes its
        /// largest size, 256.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct uint8array
        {
            [MarshalAs(UnmanagedType.U1)] public Byte len;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst=255, ArraySubType=UnmanagedType.U1)] public Byte[] data;
 
            /// <summary>
            /// Writes the count byte at p and the first len bytes of data at p+1, so data must hold
            /// at least len bytes. With len 0 only the count byte is written, and data may be null.
            /// </summary>
            public void ToPtr(IntPtr p)
            {
                Marshal.WriteByte(p, len);
                if (len > 0)
                    Marshal.Copy(data, 0, wclHelpers.IncPtr(p, 1), len);
            }

            /// <summary>
            /// Reads the count byte, then copies that many bytes from p+1. A zero count leaves data
            /// null. Otherwise data always gets 255 slots of which only the first len matter; len
            /// 3, for example, gives a 255-byte array whose last 252 bytes are zero.
            /// </summary>
            public uint8array(IntPtr p)
            {
                len = Marshal.ReadByte(p);
                if (len == 0)
                    data = null;
                else
                {
                    data = new Byte[255];
                    Marshal.Copy(wclHelpers.IncPtr(p, 1), data, 0, len);
                }
            }
            
            /// <summary>
            /// The wire size, not the marshaled size: one count byte plus len data bytes. Len 16
            /// gives 17, and the largest, len 255, gives 256.
            /// </summary>
            public UInt16 Size
            {
                get
                {
                    return (UInt16)(1 + len);
                }
            }
        };

        // [System] system_reset(uint8 boot_in_dfu);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_reset_cmd
        {
            [MarshalAs(UnmanagedType.U1)] public Byte boot_in_dfu;

            /// <summary>
            /// Allocates an unmanaged block of Size bytes and writes the single field at offset 0.
            /// If allocation yields IntPtr.Zero, nothing is written and the zero pointer is
            /// returned. The block is not released here, so the receiver of the pointer owns it.
            /// Every command struct below converts the same way.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_system_reset_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                    Marshal.WriteByte(p, s.boot_in_dfu);
                return p;
            }

            /// <summary>
            /// Command sizes are instance properties because those carrying a uint8array depend on
            /// the data. Fixed-layout commands simply return their packed byte count.
            /// </summary>
            public UInt16 Size
            {
                get
                {
                    return 1;
                }
            }
        };

        // [System] ble_rsp_system_address_get(bd_addr address);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_address_get_rsp
        {
            public bd_addr address;

            /// <summary>
            /// Reads the six address bytes at p; the response has no other field.
            /// </summary>
            public ble_msg_system_address_get_rsp(IntPtr p)
            {
                address = new bd_addr(p);
            }

            /// <summary>
            /// Response sizes are static and come from Marshal.SizeOf on the packed layout; here
            /// the six-byte array gives 6.
            /// </summary>
            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_address_get_rsp));
                }
            }
        };

        // [System] system_reg_write(uint16 address, uint8 value);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_reg_write_cmd
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 address;
            [MarshalAs(UnmanagedType.U1)] public Byte value;

            public static implicit operator IntPtr(ble_msg_system_reg_write_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                {
                    // address takes offsets 0 and 1 in the platform's native byte order. value
                    // follows at offset 2, since Pack=1 leaves no padding, giving the 3 bytes Size
                    // reports.
                    Marshal.WriteInt16(p, (Int16)s.address);
                    Marshal.WriteByte(p, 2, s.value);
                }
                return p;
            }

            public UInt16 Size
            {
                get
                {
                    return 3;
                }
            }
        };

        // [System] ble_rsp_system_reg_write(uint16 result);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_reg_write_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 result;

            public ble_msg_system_reg_write_rsp(IntPtr p)
            {
                // The unsigned result comes from a signed read, and the cast keeps the bit
                // pattern: 0xFFFF read as -1 becomes 65535.
                result = (UInt16)Marshal.ReadInt16(p);
            }

            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_reg_write_rsp));
                }
            }
        };

        // [System] system_reg_read(uint16 address);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_reg_read_cmd
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 address;

            public static implicit operator IntPtr(ble_msg_system_reg_read_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                    Marshal.WriteInt16(p, (Int16)s.address);
                return p;
            }

            public UInt16 Size
            {
                get
                {
                    return 2;
                }
            }
        };

        // [System] ble_rsp_system_reg_read(uint16 address, uint8 value);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_reg_read_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 address;
            [MarshalAs(UnmanagedType.U1)] public Byte value;

            public ble_msg_system_reg_read_rsp(IntPtr p)
            {
                // The layout mirrors the write command: address at offsets 0 and 1, value at
                // offset 2, 3 bytes in all.
                address = (UInt16)Marshal.ReadInt16(p);
                value = Marshal.ReadByte(p, 2);
            }

            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_reg_read_rsp));
                }
            }
        };

        // [System] ble_rsp_system_get_counters(uint8 txok, uint8 txretry, uint8 rxok, uint8 rxfail, uint8 mbuf);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_get_counters_rsp
        {
            [MarshalAs(UnmanagedType.U1)] public Byte txok;
            [MarshalAs(UnmanagedType.U1)] public Byte txretry;
            [MarshalAs(UnmanagedType.U1)] public Byte rxok;
            [MarshalAs(UnmanagedType.U1)] public Byte rxfail;
            [MarshalAs(UnmanagedType.U1)] public Byte mbuf;


            /// <summary>
            /// The five counters are single bytes at consecutive offsets 0 to 4, so the packed size
            /// is 5.
            /// </summary>
            public ble_msg_system_get_counters_rsp(IntPtr p)
            {
                txok = Marshal.ReadByte(p    );
                txretry = Marshal.ReadByte(p, 1);
                rxok = Marshal.ReadByte(p, 2);
                rxfail = Marshal.ReadByte(p, 3);
                mbuf = Marshal.ReadByte(p, 4);
            }

            static public UInt16 Size
            {
                get
                {
                    return (UInt16)(Marshal.SizeOf(typeof(ble_msg_system_get_counters_rsp)));
                }
            }
        };

        // [System] ble_rsp_system_get_connections(uint8 maxconn);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_get_connections_rsp
        {
            [MarshalAs(UnmanagedType.U1)] public Byte maxconn;

            public ble_msg_system_get_connections_rsp(IntPtr p)
            {
                maxconn = Marshal.ReadByte(p);
            }

            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_get_connections_rsp));
                }
            }
        };
        
        // [System] system_read_memory(uint32 address, uint8 length);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_read_memory_cmd
        {
            [MarshalAs(UnmanagedType.U4)] public UInt32 address;
            [MarshalAs(UnmanagedType.U1)] public Byte length;

            public static implicit operator IntPtr(ble_msg_system_read_memory_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                {
                    // address is written as 32 bits at offsets 0 to 3, and length at offset 4, for
                    // the 5 bytes Size returns.
                    Marshal.WriteInt32(p, (Int32)s.address);
                    Marshal.WriteByte(p, 4, s.length);
                }
                return p;
            }

            public UInt16 Size
            {
                get
                {
                    return 5;
                }
            }
        };
        
        // [System] ble_rsp_system_read_memory(uint32 address, uint8array data);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_read_memory_rsp
        {
            [MarshalAs(UnmanagedType.U4)] public UInt32 address;
            public uint8array data;

            public ble_msg_system_read_memory_rsp(IntPtr p)
            {
                address = (UInt32)Marshal.ReadInt32(p);
                // The length-prefixed data starts right after the four address bytes.
                data = new uint8array(wclHelpers.IncPtr(p, 4));
            }

            /// <summary>
            /// Marshal.SizeOf counts the uint8array at its full 256 bytes, so Size is 260, the
            /// largest possible response. A reply carrying len data bytes actually spans 5 plus len
            /// bytes.
            /// </summary>
            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_read_memory_rsp));
                }
            }
        };

        // [System] ble_rsp_system_get_info(uint16 major, uint16 minor, uint16 patch, uint16 build, uint16 ll_version, uint8 protocol_version, uint8 hw);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_get_info_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 major;
            [MarshalAs(UnmanagedType.U2)] public UInt16 minor;
            [MarshalAs(UnmanagedType.U2)] public UInt16 patch;
            [MarshalAs(UnmanagedType.U2)] public UInt16 build;
            [MarshalAs(UnmanagedType.U2)] public UInt16 ll_version;
            [MarshalAs(UnmanagedType.U1)] public Byte protocol_version;
            [MarshalAs(UnmanagedType.U1)] public Byte hw;

            /// <summary>
            /// Five 16-bit fields fill offsets 0 to 9, followed by single bytes at 10 and 11, so
            /// the packed size is 12.
            /// </summary>
            public ble_msg_system_get_info_rsp(IntPtr p)
            {
                major = (UInt16)Marshal.ReadInt16(p);
                minor = (UInt16)Marshal.ReadInt16(p, 2);
                patch = (UInt16)Marshal.ReadInt16(p, 4);
                build = (UInt16)Marshal.ReadInt16(p, 6);
                ll_version = (UInt16)Marshal.ReadInt16(p, 8);
                protocol_version = Marshal.ReadByte(p, 10);
                hw = Marshal.ReadByte(p, 11);
            }

            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_get_info_rsp));
                }
            }
        };

        // [System] system_endpoint_tx(uint8 endpoint, uint8array data);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_endpoint_tx_cmd
        {
            [MarshalAs(UnmanagedType.U1)] public Byte endpoint;
            public uint8array data;

            public static implicit operator IntPtr(ble_msg_system_endpoint_tx_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                {
                    Marshal.WriteByte(p, s.endpoint);
                    // The length-prefixed data goes right after the endpoint byte at offset 1,
                    // written by uint8array.ToPtr.
                    s.data.ToPtr(wclHelpers.IncPtr(p, 1));
                }
                return p;
            }

            /// <summary>
            /// Depends on the payload: one endpoint byte plus data's wire size. For example, 20
            /// data bytes give 1 + 21 = 22.
            /// </summary>
            public UInt16 Size
            {
                get
                {
                    return (UInt16)(1 + data.Size);
                }
            }
        };

        // [System] ble_rsp_system_endpoint_tx(uint16 result);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_endpoint_tx_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 result;

            public ble_msg_system_endpoint_tx_rsp(IntPtr p)
            {
                result = (UInt16)Marshal.ReadInt16(p);
            }

            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_endpoint_tx_rsp));
                }
            }
        };

        // [System] system_whitelist_append(bd_addr address, uint8 address_type);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_whitelist_append_cmd
        {
            public bd_addr address;
            [MarshalAs(UnmanagedType.U1)] public Byte address_type;

            /// <summary>
            /// The address fills offsets 0 to 5, and address_type is written at offset
            /// address.Size, that is 6, so the block is 7 bytes. address.addr must already hold six
            /// bytes for ToPtr to copy.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_system_whitelist_append_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                {
                    s.address.ToPtr(p);
                    Marshal.WriteByte(p, s.address.Size, s.address_type);
                }
                return p;
            }

            public UInt16 Size
            {
                get
                {
                    return (UInt16)(address.Size + 1);
                }
            }
        };

        // [System] ble_rsp_system_whitelist_append(uint16 result);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_whitelist_append_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 result;

            public ble_msg_system_whitelist_append_rsp(IntPtr p)
            {
                result = (UInt16)Marshal.ReadInt16(p);
            }

            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_whitelist_append_rsp));
                }
            }
        };
        // [System] system_whitelist_remove(bd_addr address, uint8 address_type);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_whitelist_remove_cmd
        {
            public bd_addr address;
            [MarshalAs(UnmanagedType.U1)] public Byte address_type;

            /// <summary>
            /// Same 7-byte layout as the append command: six address bytes, then the type byte at
            /// offset 6.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_system_whitelist_remove_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                {
                    s.address.ToPtr(p);
                    Marshal.WriteByte(p, s.address.Size, s.address_type);
                }
                return p;
            }

            public UInt16 Size
            {
                get
                {
                    return (UInt16)(address.Size + 1);
                }
            }
        };

        // [System] ble_rsp_system_whitelist_remove(uint16 result);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_whitelist_remove_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 result;

            public ble_msg_system_whitelist_remove_rsp(IntPtr p)
            {
                result = (UInt16)Marshal.ReadInt16(p);
            }

            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_whitelist_remove_rsp));
                }
            }
        };
        
        // [System] system_endpoint_rx(uint8 endpoint, uint8 size);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_endpoint_rx_cmd
        {
            [MarshalAs(UnmanagedType.U1)] public Byte endpoint;
            [MarshalAs(UnmanagedType.U1)] public Byte size;

            /// <summary>
            /// endpoint goes at offset 0 and size at offset 1. size is one byte, so at most 255 can
            /// be requested.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_system_endpoint_rx_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                {
                    Marshal.WriteByte(p, s.endpoint);
                    Marshal.WriteByte(p, 1, s.size);
                }
                return p;
            }

            public UInt16 Size
            {
                get
                {
                    return 2;
                }
            }
        };

        // [System] ble_rsp_system_endpoint_rx(uint16 result, uint8array data);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_endpoint_rx_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 result;
            public uint8array data;

            public ble_msg_system_endpoint_rx_rsp(IntPtr p)
            {
                result = (UInt16)Marshal.ReadInt16(p);
                // The 16-bit result comes first, so the length-prefixed data starts at offset 2.
                data = new uint8array(wclHelpers.IncPtr(p, 2));
            }

            /// <summary>
            /// SizeOf counts result plus the full 256-byte uint8array, giving 258 as the upper
            /// bound. A reply with len data bytes occupies 3 plus len.
            /// </summary>
            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_endpoint_rx_rsp));
                }
            }
        };

        // [System] system_endpoint_set_watermarks(uint8 endpoint, uint8 rx, uint8 tx);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_endpoint_set_watermarks_cmd
        {
            [MarshalAs(UnmanagedType.U1)] public Byte endpoint;
            [MarshalAs(UnmanagedType.U1)] public Byte rx;
            [MarshalAs(UnmanagedType.U1)] public Byte tx;

            /// <summary>
            /// Three single bytes at offsets 0, 1 and 2, with no padding.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_system_endpoint_set_watermarks_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                {
                    Marshal.WriteByte(p, s.endpoint);
                    Marshal.WriteByte(p, 1, s.rx);
                    Marshal.WriteByte(p, 2, s.tx);
                }
                return p;
            }

            public UInt16 Size
            {
                get
                {
                    return 3;
                }
            }
        };

        // [System] ble_rsp_system_endpoint_set_watermarks(uint16 result);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_endpoint_set_watermarks_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 result;

            public ble_msg_system_endpoint_set_watermarks_rsp(IntPtr p)
            {
                result = (UInt16)Marshal.ReadInt16(p);
            }

            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_endpoint_set_watermarks_rsp));
                }
            }
        };

        // [System] system_aes_setkey(uint8array key);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_aes_setkey_cmd
        {
            public uint8array key;

            /// <summary>
            /// The whole payload is the length-prefixed key, so the block starts with the key's
            /// count byte.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_system_aes_setkey_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                    s.key.ToPtr(p);
                return p;
            }

            /// <summary>
            /// Equals the key's wire size; a 16-byte key, for example, gives 17.
            /// </summary>
            public UInt16 Size
            {
                get
                {
                    return key.Size;
                }
            }
        };

        // [System] system_aes_encrypt(uint8array data);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_aes_encrypt_cmd
        {
            public uint8array data;

            /// <summary>
            /// Same form as the key command: the payload is only the length-prefixed data.
            /// </summary>
            public static implicit operator IntPtr(ble_msg_system_aes_encrypt_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                    s.data.ToPtr(p);
                return p;
            }

            public UInt16 Size
            {
                get
                {
                    return data.Size;
                }
            }
        };

        // [System] ble_rsp_system_aes_encrypt(uint8array data);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_aes_encrypt_rsp
        {
            public uint8array data;

            public ble_msg_system_aes_encrypt_rsp(IntPtr p)
            {
                // data is the only field, so its count byte sits at offset 0.
                data = new uint8array(p);
            }

            /// <summary>
            /// SizeOf of the single uint8array gives 256, the largest response, not the length of
            /// any particular reply.
            /// </summary>
            public static UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_aes_encrypt_rsp));
                }
            }
        };

        // [System] system_aes_decrypt(uint8array data);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_aes_decrypt_cmd
        {
            public uint8array data;

            public static implicit operator IntPtr(ble_msg_system_aes_decrypt_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                    s.data.ToPtr(p);
                return p;
            }

            public UInt16 Size
            {
                get
                {
                    return data.Size;
                }
            }
        };
        
        // [System] ble_rsp_system_aes_decrypt(uint8array data);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_aes_decrypt_rsp
        {
            public uint8array data;

            public ble_msg_system_aes_decrypt_rsp(IntPtr p)
            {
                data = new uint8array(p);
            }

            /// <summary>
            /// Same 256-byte upper bound as the encryption response.
            /// </summary>
            public static UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_aes_decrypt_rsp));
                }
            }
        };

        // [System] ble_rsp_system_get_bootloader_crc(uint16 crc);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_get_bootloader_crc_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 crc;

            public ble_msg_system_get_bootloader_crc_rsp(IntPtr p)
            {
                crc = (UInt16)Marshal.ReadInt16(p);
            }

            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_get_bootloader_crc_rsp));
                }
            }
        };

        // [System] ble_rsp_system_usb_enumeration_status_get(uint16 result, uint8 status);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_usb_enumeration_status_get_rsp
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 result;
            [MarshalAs(UnmanagedType.U1)] public Byte status;

            /// <summary>
            /// result takes offsets 0 and 1 and status takes offset 2, giving a packed size of 3.
            /// </summary>
            public ble_msg_system_usb_enumeration_status_get_rsp(IntPtr p)
            {
                result = (UInt16)Marshal.ReadInt16(p);
                status = Marshal.ReadByte(p, 2);
            }

            static public UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_usb_enumeration_status_get_rsp));
                }
            }
        };

        // [System] system_delay_reset(uint8 dfu, uint16 delay_ms);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_delay_reset_cmd
        {
            [MarshalAs(UnmanagedType.U1)] public Byte dfu;
            [MarshalAs(UnmanagedType.U2)] public UInt16 delay_ms;

            public static implicit operator IntPtr(ble_msg_system_delay_reset_cmd s)
            {
                IntPtr p = wclHelpers.AllocHGlobal(s.Size);
                if (p != IntPtr.Zero)
                {
                    Marshal.WriteByte(p, s.dfu);
                    // dfu takes offset 0, so delay_ms lands at offset 1 and is written as an
                    // unaligned 16-bit value. Pack=1 keeps this layout, for 3 bytes in all.
                    Marshal.WriteInt16(p, 1, (Int16)s.delay_ms);
                }
                return p;
            }

            public UInt16 Size
            {
                get
                {
                    return 3;
                }
            }
        };

        // [System] ble_evt_system_boot(uint16 major, uint16 minor, uint16 patch, uint16 build, uint16 ll_version, uint8 protocol_version, uint8 hw);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_boot_evt
        {
            [MarshalAs(UnmanagedType.U2)] public UInt16 major;
            [MarshalAs(UnmanagedType.U2)] public UInt16 minor;
            [MarshalAs(UnmanagedType.U2)] public UInt16 patch;
            [MarshalAs(UnmanagedType.U2)] public UInt16 build;
            [MarshalAs(UnmanagedType.U2)] public UInt16 ll_version;
            [MarshalAs(UnmanagedType.U1)] public Byte protocol_version;
            [MarshalAs(UnmanagedType.U1)] public Byte hw;

            /// <summary>
            /// Same field layout as the get_info response: five 16-bit values at offsets 0 to 9 and
            /// two bytes at 10 and 11, 12 bytes in all.
            /// </summary>
            public ble_msg_system_boot_evt(IntPtr p)
            {
                major = (UInt16)Marshal.ReadInt16(p);
                minor = (UInt16)Marshal.ReadInt16(p, 2);
                patch = (UInt16)Marshal.ReadInt16(p, 4);
                build = (UInt16)Marshal.ReadInt16(p, 6);
                ll_version = (UInt16)Marshal.ReadInt16(p, 8);
                protocol_version = Marshal.ReadByte(p, 10);
                hw = Marshal.ReadByte(p, 11);
            }

            public static UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_boot_evt));
                }
            }
        };

        // [System] ble_evt_system_debug(uint8array data);
        [StructLayout(LayoutKind.Sequential, Pack=1)]
        private struct ble_msg_system_debug_evt
        {
            /// <summary>
            /// Private, so the parsed bytes can only be reached from inside this struct.
            /// </summary>
            private uint8array data;

            public ble_msg_system_debug_evt(IntPtr p)
            {
                // The event carries nothing but the length-prefixed data, read from offset 0.
                data = new uint8array(p);
            }

            /// <summary>
            /// The marshaled size of the lone uint8array, 256, which is the upper bound of the
            /// event payload.
            /// </summary>
            public static UInt16 Size
            {
                get
                {
                    return (UInt16)Marshal.SizeOf(typeof(ble_msg_system_debug_evt));
                }
            }
        };
    }
}
