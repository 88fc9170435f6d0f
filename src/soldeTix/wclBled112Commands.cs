/*
 * Sends each dongle command through Execute and reads back its reply. A command struct is
 * marshalled into unmanaged memory, and a second unmanaged buffer, sized from the response
 * struct's static Size, receives the reply. Execute is called with an opcode, both buffers and
 * their sizes, and a fixed 2000 as its last argument, always while holding the FExeCs lock. Every
 * method returns an int where 0 means success: a non-zero value from Execute is returned as is,
 * and where the reply has a result field, ConvertError turns that into the return value, so a
 * command the radio refuses also gives a non-zero code. Out values are set to zeros or empty
 * arrays first, and both buffers are freed once the lock is released.
 */
using System;
using System.Runtime.InteropServices;

namespace soldeTix
{
    internal static partial class wclBled112
    {
        private partial class wclBled112LeDevice
        {
            /// <summary>
            /// Held as a 64-bit integer, the same form ConvertAddress takes when whitelist commands
            /// below build their address field.
            /// </summary>
            public long Address;
            public soldeTixAddressType AddrType;
            public byte BondHandle;
            public string Name;
            /// <summary>
            /// Signed byte, so values from -128 to 127 fit without conversion.
            /// </summary>
            public sbyte Rssi;
            public byte Connection;
        }

        private abstract partial class wclBled112Commands : wclBled112EventParser
        {
            /// <summary>
            /// Commands without a reply payload pass IntPtr.Zero and 0 as the response buffer, so
            /// Res reflects only what Execute returned; no result byte from the radio is read.
            /// </summary>
            public int system_aes_setkey(uint8array Key)
            {
                ble_msg_system_aes_setkey_cmd Cmd = new ble_msg_system_aes_setkey_cmd();
                Cmd.key = Key;
                // The explicit conversion writes the struct into unmanaged memory that this method
                // owns and must free; IntPtr.Zero means no buffer was produced.
                IntPtr Data = (IntPtr)Cmd;
                if (Data == IntPtr.Zero)
                {
                    // WCL_E_OUTOFMEMORY is the code every method in this class returns when an unmanaged
                    // buffer cannot be obtained; nothing has been allocated yet, so returning at
                    // once leaks nothing.
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                // Every Execute call in this class runs under FExeCs, so two threads never
                // interleave commands through these methods. Building the struct and freeing
                // memory stay outside the lock to keep it short.
                lock (FExeCs)
                {
                    Res = Execute(0x000F, Data, Cmd.Size, IntPtr.Zero, 0, 2000);
                }
                // Freed whatever Res holds, after the lock is released.
                Marshal.FreeHGlobal(Data);

                return Res;
            }

            public int system_delay_reset(bool Dfu, ushort Delay)
            {
                ble_msg_system_delay_reset_cmd Cmd = new ble_msg_system_delay_reset_cmd();
                // BoolToByte turns the flag into the byte the command struct stores; delay_ms
                // takes the ushort as given, so 0 to 65535.
                Cmd.dfu = BoolToByte(Dfu);
                Cmd.delay_ms = Delay;
                IntPtr Data = (IntPtr)Cmd;
                if (Data == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0014, Data, Cmd.Size, IntPtr.Zero, 0, 2000);
                }
                Marshal.FreeHGlobal(Data);

                return Res;
            }

            /// <summary>
            /// Two-stage status: Execute must return 0 before the reply buffer is read, and then
            /// the reply's own result must convert to 0 before Data is filled. On any failure the
            /// caller gets the empty uint8array set on entry.
            /// </summary>
            public int system_endpoint_rx(byte Endpoint, byte Size, out uint8array Data)
            {
                Data = new uint8array();
                UInt16 RspSize = ble_msg_system_endpoint_rx_rsp.Size;

                // The response buffer is allocated before the command buffer. From here on, the
                // code cannot simply return early, because Rsp would leak; that is why the failed
                // conversion below only sets Res and falls through to the final free.
                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_system_endpoint_rx_cmd Cmd = new ble_msg_system_endpoint_rx_cmd();
                Cmd.endpoint = Endpoint;
                // Size is a byte, so one call asks for at most 255 bytes.
                Cmd.size = Size;
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x000D, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        // The reply struct is built from the unmanaged buffer here, before Rsp is
                        // freed at the end; it must not be read after that free.
                        ble_msg_system_endpoint_rx_rsp Rsp1 = new ble_msg_system_endpoint_rx_rsp(Rsp);
                        Res = ConvertError(Rsp1.result);
                        if (Res == 0)
                        {
                            Data = Rsp1.data;
                        }
                    }

                    // Data1 is freed only in the branch where it was allocated; Rsp is freed on
                    // both branches.
                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// Same two-buffer pattern as system_endpoint_rx, but the reply carries only a result,
            /// so success means both Execute and the radio accepted the watermark values.
            /// </summary>
            public int system_endpoint_set_watermarks(byte Endpoint, byte Rx, byte Tx)
            {
                UInt16 RspSize = ble_msg_system_endpoint_set_watermarks_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_system_endpoint_set_watermarks_cmd Cmd = new ble_msg_system_endpoint_set_watermarks_cmd();
                Cmd.endpoint = Endpoint;
                Cmd.rx = Rx;
                Cmd.tx = Tx;
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x000E, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        ble_msg_system_endpoint_set_watermarks_rsp Rsp1 = new ble_msg_system_endpoint_set_watermarks_rsp(Rsp);
                        Res = ConvertError(Rsp1.result);
                    }

                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// The caller's uint8array is stored in the command struct as given and marshalled with
            /// it; the reply contributes only its result code.
            /// </summary>
            public int system_endpoint_tx(byte Enpoint, uint8array Data)
            {
                UInt16 RspSize = ble_msg_system_endpoint_tx_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_system_endpoint_tx_cmd Cmd = new ble_msg_system_endpoint_tx_cmd();
                Cmd.endpoint = Enpoint;
                Cmd.data = Data;
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x0009, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        ble_msg_system_endpoint_tx_rsp Rsp1 = new ble_msg_system_endpoint_tx_rsp(Rsp);
                        Res = ConvertError(Rsp1.result);
                    }

                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// No command payload is sent (IntPtr.Zero, 0), but a reply buffer is supplied. The
            /// reply has no result byte checked here, so Crc is taken as soon as Execute returns 0,
            /// and stays 0 otherwise.
            /// </summary>
            public int system_get_bootloader_crc(out ushort Crc)
            {
                Crc = 0;
                UInt16 RspSize = ble_msg_system_get_bootloader_crc_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0013, IntPtr.Zero, 0, Rsp, RspSize, 2000);
                }

                if (Res == 0)
                {
                    ble_msg_system_get_bootloader_crc_rsp Rsp1 = new ble_msg_system_get_bootloader_crc_rsp(Rsp);
                    Crc = Rsp1.crc;
                }

                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// Same shape as system_get_bootloader_crc: MaxConn is read straight from the reply
            /// when Execute succeeds and is 0 on any failure.
            /// </summary>
            public int system_get_connections(out byte MaxConn)
            {
                MaxConn = 0;
                UInt16 RspSize = ble_msg_system_get_connections_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0006, IntPtr.Zero, 0, Rsp, RspSize, 2000);
                }

                if (Res == 0)
                {
                    ble_msg_system_get_connections_rsp Rsp1 = new ble_msg_system_get_connections_rsp(Rsp);
                    MaxConn = Rsp1.maxconn;
                }

                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// All five counters are zeroed first, so on failure the caller sees five zeros rather
            /// than stale values; on success all five come from a single reply.
            /// </summary>
            public int system_get_counters(out byte TxOk, out byte TxRetry, out byte RxOk, out byte RxFail, out byte MBuf)
            {
                TxOk = 0;
                TxRetry = 0;
                RxOk = 0;
                RxFail = 0;
                MBuf = 0;

                UInt16 RspSize = ble_msg_system_get_counters_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0005, IntPtr.Zero, 0, Rsp, RspSize, 2000);
                }

                if (Res == 0)
                {
                    ble_msg_system_get_counters_rsp Rsp1 = new ble_msg_system_get_counters_rsp(Rsp);

                    TxOk = Rsp1.txok;
                    TxRetry = Rsp1.txretry;
                    RxOk = Rsp1.rxok;
                    RxFail = Rsp1.rxfail;
                    MBuf = Rsp1.mbuf;
                }

                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// All seven version fields come from one reply and are only assigned together, so a
            /// caller never gets a partial set: for example, Major and Minor are both 0 whenever
            /// Res is non-zero.
            /// </summary>
            public int system_get_info(out ushort Major, out ushort Minor, out ushort Patch, out ushort Build,
                out ushort LlVersion, out byte ProtocolVersion, out byte Hw)
            {
                Major = 0;
                Minor = 0;
                Patch = 0;
                Build = 0;
                LlVersion = 0;
                ProtocolVersion = 0;
                Hw = 0;

                UInt16 RspSize = ble_msg_system_get_info_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0008, IntPtr.Zero, 0, Rsp, RspSize, 2000);
                }

                if (Res == 0)
                {
                    ble_msg_system_get_info_rsp Rsp1 = new ble_msg_system_get_info_rsp(Rsp);
                    Major = Rsp1.major;
                    Minor = Rsp1.minor;
                    Patch = Rsp1.patch;
                    Build = Rsp1.build;
                    LlVersion = Rsp1.ll_version;
                    ProtocolVersion = Rsp1.protocol_version;
                    Hw = Rsp1.hw;
                }

                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// Neither payload nor reply buffer is passed, so a result of 0 means only that Execute
            /// completed for this opcode; it carries no data.
            /// </summary>
            public int system_hello()
            {
                int Res;

                lock (FExeCs)
                {
                    Res = Execute(0x0001, IntPtr.Zero, 0, IntPtr.Zero, 0, 2000);
                }

                return Res;
            }

            /// <summary>
            /// Length is a byte, so a single read covers at most 255 bytes starting at Address.
            /// Data is taken from the reply whenever Execute returns 0; no result byte from the
            /// reply is checked for this command.
            /// </summary>
            public int system_read_memory(uint Address, byte Length, out uint8array Data)
            {
                Data = new uint8array();
                UInt16 RspSize = ble_msg_system_read_memory_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_system_read_memory_cmd Cmd = new ble_msg_system_read_memory_cmd();
                Cmd.address = Address;
                Cmd.length = Length;
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x0007, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        ble_msg_system_read_memory_rsp Rsp1 = new ble_msg_system_read_memory_rsp(Rsp);
                        Data = Rsp1.data;
                    }

                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// Value stays 0 unless Execute returns 0; the reply's value is then copied without
            /// checking a result byte.
            /// </summary>
            public int system_reg_read(ushort Address, out byte Value)
            {
                Value = 0;
                UInt16 RspSize = ble_msg_system_reg_read_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_system_reg_read_cmd Cmd = new ble_msg_system_reg_read_cmd();
                Cmd.address = Address;
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x0004, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        ble_msg_system_reg_read_rsp Rsp1 = new ble_msg_system_reg_read_rsp(Rsp);
                        Value = Rsp1.value;
                    }

                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// Unlike system_reg_read, the reply's result is checked, so a write the radio refuses
            /// comes back as a non-zero ConvertError code even though Execute itself returned 0.
            /// </summary>
            public int system_reg_write(ushort Address, byte Value)
            {
                UInt16 RspSize = ble_msg_system_reg_write_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_system_reg_write_cmd Cmd = new ble_msg_system_reg_write_cmd();
                Cmd.address = Address;
                Cmd.value = Value;
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x0003, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        ble_msg_system_reg_write_rsp Rsp1 = new ble_msg_system_reg_write_rsp(Rsp);
                        Res = ConvertError(Rsp1.result);
                    }

                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            public int system_reset(bool Dfu)
            {
                ble_msg_system_reset_cmd Cmd = new ble_msg_system_reset_cmd();
                // The flag is stored in boot_in_dfu through BoolToByte. No reply buffer is passed,
                // so only Execute's own status is returned.
                Cmd.boot_in_dfu = BoolToByte(Dfu);
                IntPtr Data = (IntPtr)Cmd;
                if (Data == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0000, Data, Cmd.Size, IntPtr.Zero, 0, 2000);
                }
                Marshal.FreeHGlobal(Data);

                return Res;
            }

            /// <summary>
            /// Enumerated is set only when both Execute and the reply's result report success;
            /// ByteToBool then turns the status byte into the flag, and any failure leaves it
            /// false.
            /// </summary>
            public int system_usb_enumeration_status_get(out bool Enumerated)
            {
                Enumerated = false;
                UInt16 RspSize = ble_msg_system_usb_enumeration_status_get_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0012, IntPtr.Zero, 0, Rsp, RspSize, 2000);
                }

                if (Res == 0)
                {
                    ble_msg_system_usb_enumeration_status_get_rsp Rsp1 = new ble_msg_system_usb_enumeration_status_get_rsp(Rsp);
                    Res = ConvertError(Rsp1.result);
                    if (Res == 0)
                    {
                        Enumerated = ByteToBool(Rsp1.status);
                    }
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            public int system_whitelist_append(Int64 Address, soldeTixAddressType AddrType)
            {
                UInt16 RspSize = ble_msg_system_whitelist_append_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_system_whitelist_append_cmd Cmd = new ble_msg_system_whitelist_append_cmd();
                // The 64-bit address and the library address type are converted into the command's
                // own field formats before marshalling.
                Cmd.address = ConvertAddress(Address);
                Cmd.address_type = ConvertAddressType(AddrType);
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x000A, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        ble_msg_system_whitelist_append_rsp Rsp1 = new ble_msg_system_whitelist_append_rsp(Rsp);
                        Res = ConvertError(Rsp1.result);
                    }

                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// No payload and no reply buffer, like system_hello; the whole whitelist request
            /// succeeds or fails only by Execute's status.
            /// </summary>
            public int system_whitelist_clear()
            {
                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x000C, IntPtr.Zero, 0, IntPtr.Zero, 0, 2000);
                }

                return Res;
            }

            public int system_whitelist_remove(Int64 Address, soldeTixAddressType AddrType)
            {
                UInt16 RspSize = ble_msg_system_whitelist_remove_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_system_whitelist_remove_cmd Cmd = new ble_msg_system_whitelist_remove_cmd();
                // Uses the same address conversion as system_whitelist_append, so an entry can be
                // removed using the same Address and AddrType values that were used to add it.
                Cmd.address = ConvertAddress(Address);
                Cmd.address_type = ConvertAddressType(AddrType);
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x000B, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        ble_msg_system_whitelist_remove_rsp Rsp1 = new ble_msg_system_whitelist_remove_rsp(Rsp);
                        Res = ConvertError(Rsp1.result);
                    }

                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// The handle byte is sent unchanged; success requires both Execute and the reply's
            /// result to be 0.
            /// </summary>
            public int sm_delete_bonding(byte Handle)
            {
                UInt16 RspSize = ble_msg_sm_delete_bonding_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_sm_delete_bonding_cmd Cmd = new ble_msg_sm_delete_bonding_cmd();
                Cmd.handle = Handle;
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x0502, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        ble_msg_sm_delete_bonding_rsp Rsp1 = new ble_msg_sm_delete_bonding_rsp(Rsp);
                        Res = ConvertError(Rsp1.result);
                    }

                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            public int sm_encrypt_start(byte Connection, bool Bonding)
            {
                UInt16 RspSize = ble_msg_sm_encrypt_start_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_sm_encrypt_start_cmd Cmd = new ble_msg_sm_encrypt_start_cmd();
                // The connection number is what fills the command's handle field; Bonding becomes
                // a byte through BoolToByte.
                Cmd.handle = Connection;
                Cmd.bonding = BoolToByte(Bonding);
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x0500, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        ble_msg_sm_encrypt_start_rsp Rsp1 = new ble_msg_sm_encrypt_start_rsp(Rsp);
                        Res = ConvertError(Rsp1.result);
                    }

                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// The reply only gives a count; the bond records themselves are collected into FBonds
            /// elsewhere, and WaitAsync waits for them. The whole sequence stays inside one FExeCs
            /// lock, so no other command can run between resetting the list, sending the request
            /// and waiting.
            /// </summary>
            public int sm_get_bonds(out wclBled112Bond[] Bonds)
            {
                Bonds = null;
                UInt16 RspSize = ble_msg_sm_get_bonds_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    // The list and count are reset before the request, so records left over from
                    // an earlier call are never mixed into this one.
                    FBonds.Clear();
                    FBondsCount = 0;

                    // PrepareAsync is called before Execute, so the wait is set up before the
                    // request goes out.
                    PrepareAsync(WCL_BLED112_ASYNC_NO_HANDLE);

                    Res = Execute(0x0505, IntPtr.Zero, 0, Rsp, RspSize, 2000);
                    if (Res == 0)
                    {
                        ble_msg_sm_get_bonds_rsp Rsp1 = new ble_msg_sm_get_bonds_rsp(Rsp);
                        lock (FAsyncCs)
                        {
                            // Reports handled before the response was read are in FBonds already;
                            // only the rest are counted down.
                            FBondsCount = (byte)Math.Max(Rsp1.bonds - FBonds.Count, 0);
                            if ((Rsp1.bonds > 0) && (FBondsCount == 0))
                                SetAsyncResult(WCL_E_SUCCESS, WCL_BLED112_ASYNC_NO_HANDLE);
                        }

                        // WaitAsync is only called when the reported count is above zero. With no
                        // bonds, Res keeps Execute's 0 and the method returns without waiting.
                        if (Rsp1.bonds > 0)
                        {
                            Res = WaitAsync();
                            if (Res == 0)
                            {
                                Bonds = FBonds.ToArray();
                            }
                        }
                    }

                    // The list is cleared again before the lock is released, whatever Res is, so
                    // the shared FBonds state never survives this call.
                    FBonds.Clear();
                    FBondsCount = 0;
                }

                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// The passkey goes out as a 32-bit value for the given connection. Success needs both
            /// Execute and the reply's result to be 0.
            /// </summary>
            public int sm_passkey_entry(byte Connection, UInt32 Passkey)
            {
                UInt16 RspSize = ble_msg_sm_passkey_entry_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_sm_passkey_entry_cmd Cmd = new ble_msg_sm_passkey_entry_cmd();
                Cmd.handle = Connection;
                Cmd.passkey = Passkey;
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x0504, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        ble_msg_sm_passkey_entry_rsp Rsp1 = new ble_msg_sm_passkey_entry_rsp(Rsp);
                        Res = ConvertError(Rsp1.result);
                    }

                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            public int sm_set_bondable_mode(bool Bandable)
            {
                ble_msg_sm_set_bondable_mode_cmd Cmd = new ble_msg_sm_set_bondable_mode_cmd();
                // Marshalled and sent without a reply buffer, so a 0 return does not show the
                // radio accepted the mode, only that Execute completed.
                Cmd.bondable = BoolToByte(Bandable);
                IntPtr Data = (IntPtr)Cmd;
                if (Data == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0501, Data, Cmd.Size, IntPtr.Zero, 0, 2000);
                }
                Marshal.FreeHGlobal(Data);

                return Res;
            }

            /// <summary>
            /// The uint8array is copied into the command struct as given; no reply is read, so only
            /// Execute's status is returned.
            /// </summary>
            public int sm_set_oob_data(uint8array Oob)
            {
                ble_msg_sm_set_oob_data_cmd Cmd = new ble_msg_sm_set_oob_data_cmd();
                Cmd.oob = Oob;
                IntPtr Data = (IntPtr)Cmd;
                if (Data == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0506, Data, Cmd.Size, IntPtr.Zero, 0, 2000);
                }
                Marshal.FreeHGlobal(Data);

                return Res;
            }

            public int sm_set_pairing_distribution_keys(byte Initiator, byte Responder)
            {
                UInt16 RspSize = ble_msg_sm_set_pairing_distribution_keys_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_sm_set_pairing_distribution_keys_cmd Cmd = new ble_msg_sm_set_pairing_distribution_keys_cmd();
                // Both key masks are raw bytes sent without checking; the reply's result decides
                // success.
                Cmd.initiator_keys = Initiator;
                Cmd.responder_keys = Responder;
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x0508, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        ble_msg_sm_set_pairing_distribution_keys_rsp Rsp1 = new ble_msg_sm_set_pairing_distribution_keys_rsp(Rsp);
                        Res = ConvertError(Rsp1.result);
                    }

                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            public int sm_set_parameters(bool Mitm, byte MinKeySize, soldeTixIoCapability IoCap)
            {
                ble_msg_sm_set_parameters_cmd Cmd = new ble_msg_sm_set_parameters_cmd();
                Cmd.mitm = BoolToByte(Mitm);
                Cmd.min_key_size = MinKeySize;
                // Mitm is converted with BoolToByte, and IoCap with ConvertIoCaps into the
                // command's own capability value; MinKeySize is sent as given.
                Cmd.io_capabilities = ConvertIoCaps(IoCap);
                IntPtr Data = (IntPtr)Cmd;
                if (Data == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0503, Data, Cmd.Size, IntPtr.Zero, 0, 2000);
                }
                Marshal.FreeHGlobal(Data);

                return Res;
            }

            /// <summary>
            /// Count is only filled when the reply's result converts to 0, so a refused request
            /// leaves it at 0 even though Execute succeeded.
            /// </summary>
            public int sm_whitelist_bonds(out byte Count)
            {
                Count = 0;
                UInt16 RspSize = ble_msg_sm_whitelist_bonds_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0507, IntPtr.Zero, 0, Rsp, RspSize, 2000);
                }

                if (Res == 0)
                {
                    ble_msg_sm_whitelist_bonds_rsp Rsp1 = new ble_msg_sm_whitelist_bonds_rsp(Rsp);
                    Res = ConvertError(Rsp1.result);
                    if (Res == 0)
                    {
                        Count = Rsp1.count;
                    }
                }

                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// Mode is sent as a raw byte with no reply buffer, so only Execute's status comes
            /// back.
            /// </summary>
            public int test_channel_mode(byte Mode)
            {
                ble_msg_test_channel_mode_cmd Cmd = new ble_msg_test_channel_mode_cmd();
                Cmd.mode = Mode;
                IntPtr Data = (IntPtr)Cmd;
                if (Data == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0806, Data, Cmd.Size, IntPtr.Zero, 0, 2000);
                }
                Marshal.FreeHGlobal(Data);

                return Res;
            }

            /// <summary>
            /// OpCode and Input are marshalled together. Output is copied from the reply whenever
            /// Execute returns 0, and stays the empty uint8array otherwise; no result byte is
            /// checked.
            /// </summary>
            public int test_debug(byte OpCode, uint8array Input, out uint8array Output)
            {
                Output = new uint8array();
                UInt16 RspSize = ble_msg_test_debug_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                ble_msg_test_debug_cmd Cmd = new ble_msg_test_debug_cmd();
                Cmd.opcode = OpCode;
                Cmd.input = Input;
                IntPtr Data1 = (IntPtr)Cmd;
                if (Data1 == IntPtr.Zero)
                {
                    Res = WCL_E_OUTOFMEMORY;
                }
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(0x0805, Data1, Cmd.Size, Rsp, RspSize, 2000);
                    }

                    if (Res == 0)
                    {
                        ble_msg_test_debug_rsp Rsp1 = new ble_msg_test_debug_rsp(Rsp);
                        Output = Rsp1.output;
                    }

                    Marshal.FreeHGlobal(Data1);
                }
                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// No command payload; Map is the reply's channel_map array when Execute returns 0, and
            /// an empty uint8array otherwise.
            /// </summary>
            public int test_get_channel_map(out uint8array Map)
            {
                Map = new uint8array();
                UInt16 RspSize = ble_msg_test_get_channel_map_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0804, IntPtr.Zero, 0, Rsp, RspSize, 2000);
                }

                if (Res == 0)
                {
                    ble_msg_test_get_channel_map_rsp Rsp1 = new ble_msg_test_get_channel_map_rsp(Rsp);
                    Map = Rsp1.channel_map;
                }

                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// Counter is read from the reply when Execute returns 0 and stays 0 otherwise; there
            /// is no command payload.
            /// </summary>
            public int test_phy_end(out ushort Counter)
            {
                Counter = 0;
                UInt16 RspSize = ble_msg_test_phy_end_rsp.Size;

                IntPtr Rsp = AllocateResponse(RspSize);
                if (Rsp == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0802, IntPtr.Zero, 0, Rsp, RspSize, 2000);
                }

                if (Res == 0)
                {
                    ble_msg_test_phy_end_rsp Rsp1 = new ble_msg_test_phy_end_rsp(Rsp);
                    Counter = Rsp1.counter;
                }

                Marshal.FreeHGlobal(Rsp);

                return Res;
            }

            /// <summary>
            /// Like system_hello, nothing is sent or read besides the opcode, so the return value
            /// is only Execute's status.
            /// </summary>
            public int test_phy_reset()
            {
                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0803, IntPtr.Zero, 0, IntPtr.Zero, 0, 2000);
                }

                return Res;
            }

            public int test_phy_rx(byte Channel)
            {
                ble_msg_test_phy_rx_cmd Cmd = new ble_msg_test_phy_rx_cmd();
                // Channel is sent as a raw byte; there is no reply buffer, so only Execute's
                // status is returned.
                Cmd.channel = Channel;
                IntPtr Data = (IntPtr)Cmd;
                if (Data == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0801, Data, Cmd.Size, IntPtr.Zero, 0, 2000);
                }
                Marshal.FreeHGlobal(Data);

                return Res;
            }

            public int test_phy_tx(byte Channel, byte Length, byte _Type)
            {
                // Channel, Length and _Type are copied unchanged into the command struct; as with
                // test_phy_rx, only Execute's status is returned.
                ble_msg_test_phy_tx_cmd Cmd = new ble_msg_test_phy_tx_cmd();
                Cmd.channel = Channel;
                Cmd.length = Length;
                Cmd._type = _Type;
                IntPtr Data = (IntPtr)Cmd;
                if (Data == IntPtr.Zero)
                {
                    return WCL_E_OUTOFMEMORY;
                }

                int Res;
                lock (FExeCs)
                {
                    Res = Execute(0x0800, Data, Cmd.Size, IntPtr.Zero, 0, 2000);
                }
                Marshal.FreeHGlobal(Data);

                return Res;
            }
        }
    }
}
