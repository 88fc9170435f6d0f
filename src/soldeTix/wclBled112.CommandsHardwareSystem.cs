/*
 * Wraps each dongle command in one synchronous call that returns an int result code. Every method
 * follows the same path: allocate an unmanaged response buffer of the response struct's Size, fill
 * a command struct from the arguments and convert it to an unmanaged pointer, run Execute under
 * the FExeCs lock with the same 2000 wait value, decode the response, then free both buffers.
 * Commands without a reply pass IntPtr.Zero and 0 for the response, and commands without arguments
 * pass them for the command. A failed allocation yields WCL_E_OUTOFMEMORY, a failed Execute yields Execute's
 * own code, and otherwise the response's result field goes through ConvertError. The ADC read also
 * waits for a second step and reads the shared FAdcValue field.
 */
namespace soldeTix
{
    using System;
    using System.Runtime.InteropServices;

    internal static partial class wclBled112
    {
        private abstract partial class wclBled112Commands : wclBled112EventParser
        {
            #region wclBled112Commands public methods

            // gap_set_mode

            public int gap_set_mode(byte Connect, byte Discover)
            {
                // The response buffer is allocated before anything else, so a failed allocation
                // returns WCL_E_OUTOFMEMORY before a command struct exists and nothing has to be freed.
                ushort rsp_size = ble_msg_gap_set_mode_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                // Res is assigned on every branch below and carries back either WCL_E_OUTOFMEMORY, Execute's
                // own code or the converted device result.
                int Res;
                ble_msg_gap_set_mode_cmd cmd = new ble_msg_gap_set_mode_cmd();
                cmd.discover = Discover;
                cmd.connect = Connect;
                // The explicit conversion gives an unmanaged pointer for the command that this
                // method frees itself once Execute returns; a zero pointer is treated like a
                // failed allocation.
                IntPtr PCmd = (IntPtr)cmd;
                // On a zero command pointer only RspPtr is released at the end, because there is
                // no command block to free.
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    // FExeCs is held only around Execute, so calls from different threads reach
                    // the dongle one at a time. Decoding RspPtr afterwards needs no lock because
                    // the buffer belongs to this call alone.
                    lock (FExeCs)
                    {
                        // Execute gets the message id, the command block with its Size, the
                        // response buffer with its size and the wait value 2000. Its return code
                        // alone decides whether the response is read at all.
                        Res = Execute(
                            ble_cmd_gap_set_mode_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    // When Execute fails, the response buffer is never parsed and Execute's code
                    // is returned unchanged. For example, a failed send returns that failure
                    // rather than any device result.
                    if (Res == WCL_E_SUCCESS)
                    {
                        // The response is decoded from RspPtr here, before RspPtr is freed at the
                        // end; freeing it any earlier would mean reading released memory.
                        ble_msg_gap_set_mode_rsp rsp = new ble_msg_gap_set_mode_rsp(RspPtr);
                        // ConvertError maps the response's own result field to the returned code,
                        // so Execute can succeed while the call still reports a device-side error.
                        Res = ConvertError(rsp.result);
                    }

                    // The command block is freed only inside this branch, because it exists only
                    // when the conversion produced a nonzero pointer.
                    Marshal.FreeHGlobal(PCmd);
                }

                // Reached on every path after the early WCL_E_OUTOFMEMORY return, so the response buffer is
                // freed exactly once.
                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // gap_set_nonresolvable_address

            public int gap_set_nonresolvable_address(Int64 Address)
            {
                // Same order as the mode command: the response buffer first, so an allocation
                // failure leaves nothing else to release.
                ushort rsp_size = ble_msg_gap_set_nonresolvable_address_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_gap_set_nonresolvable_address_cmd cmd = new ble_msg_gap_set_nonresolvable_address_cmd();
                // ConvertAddress turns the Int64 argument into the command's address field.
                // system_address_get calls ConvertAddress in the opposite direction, from a
                // response's address field back to Int64.
                cmd.address = ConvertAddress(Address);
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    // The lock covers only the exchange with the dongle; the local buffers need no
                    // protection.
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_gap_set_nonresolvable_address_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    // Only a successful Execute leads to reading the result field, which then
                    // becomes the return value.
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_gap_set_nonresolvable_address_rsp rsp = new ble_msg_gap_set_nonresolvable_address_rsp(RspPtr);
                        Res = ConvertError(rsp.result);
                    }

                    // The command block is released whether or not the device accepted the
                    // address.
                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // gap_set_privacy_flags

            public int gap_set_privacy_flags(byte Central, byte Peripheral)
            {
                // This command uses no response struct, so no response buffer is allocated and the
                // command block is the only unmanaged memory this method owns.
                ble_msg_gap_set_privacy_flags_cmd cmd = new ble_msg_gap_set_privacy_flags_cmd();
                cmd.peripheral_privacy = Peripheral;
                cmd.central_privacy = Central;
                IntPtr PCmd = (IntPtr)cmd;

                // A zero command pointer returns WCL_E_OUTOFMEMORY at once; nothing else has been allocated
                // yet, so there is nothing to free.
                if (PCmd == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;

                lock (FExeCs)
                {
                    // IntPtr.Zero and 0 tell Execute there is no reply payload to fill, so the
                    // method's result is Execute's code alone, with no ConvertError step.
                    Res = Execute(
                        ble_cmd_gap_set_privacy_flags_id,
                        PCmd, cmd.Size,
                        IntPtr.Zero, 0,
                        2000);
                }

                // Freed after the lock is released; the block is not used once Execute has
                // returned.
                Marshal.FreeHGlobal(PCmd);
                return Res;
            }

            // gap_set_scan_parameters

            public int gap_set_scan_parameters(ushort Interval, ushort Windows, bool Active)
            {
                // Allocation order and cleanup follow the same pattern as the other commands with
                // a reply.
                ushort rsp_size = ble_msg_gap_set_scan_parameters_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_gap_set_scan_parameters_cmd cmd = new ble_msg_gap_set_scan_parameters_cmd();
                // Interval and Windows are copied unchanged into scan_interval and scan_window. No
                // range check happens here; whatever the dongle makes of the values comes back in
                // the response's result field.
                cmd.scan_interval = Interval;
                cmd.scan_window = Windows;
                // BoolToByte converts the Active flag into the byte the command struct carries, as
                // it does for every bool argument in this class.
                cmd.active = BoolToByte(Active);
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_gap_set_scan_parameters_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_gap_set_scan_parameters_rsp rsp = new ble_msg_gap_set_scan_parameters_rsp(RspPtr);
                        // A rejected parameter set shows up here as a converted error, even though
                        // Execute itself succeeded.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_adc_read

            public int hardware_adc_read(byte Input, byte Decimation, byte ReferenceSelection, out Int16 Value)
            {
                // Value starts at 0, so every early or failed return, including the WCL_E_OUTOFMEMORY
                // allocation failure, leaves the caller a defined reading.
                Value = 0;

                ushort rsp_size = ble_msg_hardware_adc_read_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_adc_read_cmd cmd = new ble_msg_hardware_adc_read_cmd();
                cmd.input = Input;
                cmd.decimation = Decimation;
                cmd.reference_selection = ReferenceSelection;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    // Unlike the other commands, the whole exchange stays inside the lock.
                    // FAdcValue is a field shared by all calls, so zeroing it, preparing the wait,
                    // running the command, waiting and reading it must not interleave with another
                    // ADC read.
                    lock (FExeCs)
                    {
                        // Cleared before the command is sent, so a value left over from an earlier
                        // call cannot be returned as this reading.
                        FAdcValue = 0;

                        // PrepareAsync receives the requested input and runs before Execute, so
                        // the later wait is set up before the command can be answered.
                        PrepareAsync(Input);

                        Res = Execute(
                            ble_cmd_hardware_adc_read_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                        // The reply only confirms the request; the reading itself is taken from
                        // FAdcValue after WaitAsync, not from the response struct.
                        if (Res == WCL_E_SUCCESS)
                        {
                            ble_msg_hardware_adc_read_rsp rsp = new ble_msg_hardware_adc_read_rsp(RspPtr);
                            Res = ConvertError(rsp.result);
                            if (Res == WCL_E_SUCCESS)
                            {
                                // WaitAsync runs only when both Execute and the converted result
                                // succeed. Trace: Execute succeeds, the result converts to
                                // success, WaitAsync succeeds, and Value takes FAdcValue; if
                                // WaitAsync fails, its code is returned and Value stays 0.
                                Res = WaitAsync();
                                if (Res == WCL_E_SUCCESS)
                                {
                                    Value = FAdcValue;
                                }
                            }
                        }

                        // Reset again on every path before the lock is released, so the shared
                        // field never keeps a reading after this call leaves.
                        FAdcValue = 0;
                    }

                    // Freed outside the lock, after the shared state has already been cleared.
                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_analog_comparator_config_irq

            public int hardware_analog_comparator_config_irq(bool EnableIrq)
            {
                ushort rsp_size = ble_msg_hardware_analog_comparator_config_irq_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_analog_comparator_config_irq_cmd cmd = new ble_msg_hardware_analog_comparator_config_irq_cmd();
                // EnableIrq becomes the enabled byte; the reply holds a result field that becomes
                // the return value.
                cmd.enabled = BoolToByte(EnableIrq);
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_analog_comparator_config_irq_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_analog_comparator_config_irq_rsp rsp = new ble_msg_hardware_analog_comparator_config_irq_rsp(RspPtr);
                        // A device-side refusal reaches the caller through this conversion, even
                        // when Execute succeeded.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_analog_comparator_enable

            public int hardware_analog_comparator_enable(bool Enable)
            {
                // No response struct is used here and no response buffer is allocated, so the
                // return value is Execute's code.
                ble_msg_hardware_analog_comparator_enable_cmd cmd = new ble_msg_hardware_analog_comparator_enable_cmd();
                cmd.enable = BoolToByte(Enable);
                IntPtr PCmd = (IntPtr)cmd;

                int Res;

                lock (FExeCs)
                {
                    // IntPtr.Zero and 0 for the response mean only the command block travels;
                    // nothing comes back to decode.
                    Res = Execute(
                        ble_cmd_hardware_analog_comparator_enable_id,
                        PCmd, cmd.Size,
                        IntPtr.Zero, 0,
                        2000);
                }

                // The command block is released once Execute has returned, outside the lock.
                Marshal.FreeHGlobal(PCmd);
                return Res;
            }

            // hardware_analog_comparator_read

            public int hardware_analog_comparator_read(out byte Output)
            {
                // Output defaults to 0 and is set only when both Execute and the converted result
                // succeed.
                Output = 0;

                ushort rsp_size = ble_msg_hardware_analog_comparator_read_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;

                lock (FExeCs)
                {
                    // The command carries no arguments, so IntPtr.Zero and 0 stand in for the
                    // command block and only the response buffer has to be freed.
                    Res = Execute(
                        ble_cmd_hardware_analog_comparator_read_id,
                        IntPtr.Zero, 0,
                        RspPtr, rsp_size,
                        2000);
                }
                if (Res == WCL_E_SUCCESS)
                {
                    ble_msg_hardware_analog_comparator_read_rsp rsp = new ble_msg_hardware_analog_comparator_read_rsp(RspPtr);
                    Res = ConvertError(rsp.result);
                    if (Res == WCL_E_SUCCESS)
                    {
                        // The comparator byte is read from the decoded response; on a device error
                        // Output stays 0 while the converted error is returned.
                        Output = rsp.output;
                    }
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_get_timestamp

            public int hardware_get_timestamp(out uint Timestamp)
            {
                // Timestamp stays 0 unless Execute succeeds.
                Timestamp = 0;

                ushort rsp_size = ble_msg_hardware_get_timestamp_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;

                lock (FExeCs)
                {
                    // No command struct is sent; only the response buffer is handed to Execute.
                    Res = Execute(
                        ble_cmd_hardware_get_timestamp_id,
                        IntPtr.Zero, 0,
                        RspPtr, rsp_size,
                        2000);
                }
                if (Res == WCL_E_SUCCESS)
                {
                    // This reply is read without a ConvertError step: Timestamp takes the
                    // response's value whenever Execute succeeds, and Res stays Execute's code.
                    ble_msg_hardware_get_timestamp_rsp rsp = new ble_msg_hardware_get_timestamp_rsp(RspPtr);
                    Timestamp = rsp.value;
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_i2c_read

            public int hardware_i2c_read(byte Address, bool Stop, byte Length, out uint8array Data)
            {
                // Data starts as an empty uint8array, so the out parameter is assigned on the
                // early WCL_E_OUTOFMEMORY return and on every failure.
                Data = new uint8array();

                ushort rsp_size = ble_msg_hardware_i2c_read_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_i2c_read_cmd cmd = new ble_msg_hardware_i2c_read_cmd();
                cmd.address = Address;
                cmd.stop = BoolToByte(Stop);
                // Length goes into the command's length field; nothing here compares it with the
                // size of the data that comes back.
                cmd.length = Length;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_i2c_read_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_i2c_read_rsp rsp = new ble_msg_hardware_i2c_read_rsp(RspPtr);
                        // A device error here leaves Data empty and returns the converted code.
                        Res = ConvertError(rsp.result);
                        if (Res == WCL_E_SUCCESS)
                        {
                            // Data takes the response's data field only after the converted result
                            // succeeds, and this happens before RspPtr is freed.
                            Data = rsp.data;
                        }
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_i2c_write

            public int hardware_i2c_write(byte Address, bool Stop, uint8array Data, out byte Written)
            {
                // Written stays 0 unless Execute succeeds.
                Written = 0;

                ushort rsp_size = ble_msg_hardware_i2c_write_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_i2c_write_cmd cmd = new ble_msg_hardware_i2c_write_cmd();
                cmd.address = Address;
                cmd.stop = BoolToByte(Stop);
                // The caller's uint8array is placed in the command struct as given, and the
                // conversion below puts it into the command block whose length cmd.Size reports.
                cmd.data = Data;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_i2c_write_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_i2c_write_rsp rsp = new ble_msg_hardware_i2c_write_rsp(RspPtr);
                        // The written count is taken from the reply whenever Execute succeeds; no
                        // ConvertError step runs here, so the return value is Execute's code.
                        Written = rsp.written;
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_io_port_config_direction

            public int hardware_io_port_config_direction(byte IoPort, byte Direction)
            {
                ushort rsp_size = ble_msg_hardware_io_port_config_direction_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_io_port_config_direction_cmd cmd = new ble_msg_hardware_io_port_config_direction_cmd();
                // IoPort and Direction are forwarded as raw bytes without checks; a value the
                // dongle rejects comes back through the response's result field.
                cmd.port = IoPort;
                cmd.direction = Direction;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_io_port_config_direction_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_io_port_config_direction_rsp rsp = new ble_msg_hardware_io_port_config_direction_rsp(RspPtr);
                        // The converted result is the only thing read from this reply.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_io_port_config_function

            public int hardware_io_port_config_function(byte IoPort, byte Func)
            {
                ushort rsp_size = ble_msg_hardware_io_port_config_function_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_io_port_config_function_cmd cmd = new ble_msg_hardware_io_port_config_function_cmd();
                cmd.port = IoPort;
                // Func is stored in the command field named _function.
                cmd._function = Func;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_io_port_config_function_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_io_port_config_function_rsp rsp = new ble_msg_hardware_io_port_config_function_rsp(RspPtr);
                        // Success here means both Execute and the converted result succeeded;
                        // either failure is returned as its own code.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_io_port_config_irq

            public int hardware_io_port_config_irq(byte IoPort, byte EnableBits, bool FallingEdge)
            {
                ushort rsp_size = ble_msg_hardware_io_port_config_irq_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_io_port_config_irq_cmd cmd = new ble_msg_hardware_io_port_config_irq_cmd();
                cmd.port = IoPort;
                // EnableBits passes through unchanged, and FallingEdge is converted with
                // BoolToByte before the command block is built.
                cmd.enable_bits = EnableBits;
                cmd.falling_edge = BoolToByte(FallingEdge);
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_io_port_config_irq_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_io_port_config_irq_rsp rsp = new ble_msg_hardware_io_port_config_irq_rsp(RspPtr);
                        // The result field decides the return value once Execute has succeeded.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_io_port_config_pull

            public int hardware_io_port_config_pull(byte IoPort, byte TristateMask, bool PullUp)
            {
                ushort rsp_size = ble_msg_hardware_io_port_config_pull_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_io_port_config_pull_cmd cmd = new ble_msg_hardware_io_port_config_pull_cmd();
                cmd.port = IoPort;
                // TristateMask passes through unchanged, and PullUp is the only flag converted.
                cmd.tristate_mask = TristateMask;
                cmd.pull_up = BoolToByte(PullUp);
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_io_port_config_pull_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_io_port_config_pull_rsp rsp = new ble_msg_hardware_io_port_config_pull_rsp(RspPtr);
                        // A device error in the reply becomes the return value through
                        // ConvertError.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_io_port_irq_direction

            public int hardware_io_port_irq_direction(byte IoPort, bool FallingEdge)
            {
                ushort rsp_size = ble_msg_hardware_io_port_irq_direction_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_io_port_irq_direction_cmd cmd = new ble_msg_hardware_io_port_irq_direction_cmd();
                cmd.port = IoPort;
                // The FallingEdge flag is the only converted value; IoPort is forwarded as given.
                cmd.falling_edge = BoolToByte(FallingEdge);
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_io_port_irq_direction_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_io_port_irq_direction_rsp rsp = new ble_msg_hardware_io_port_irq_direction_rsp(RspPtr);
                        // As in the other port commands, the reply contributes only its result
                        // field.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_io_port_irq_enable

            public int hardware_io_port_irq_enable(byte IoPort, byte EnableBits)
            {
                ushort rsp_size = ble_msg_hardware_io_port_irq_enable_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_io_port_irq_enable_cmd cmd = new ble_msg_hardware_io_port_irq_enable_cmd();
                cmd.port = IoPort;
                // Both port and enable bits are forwarded as raw bytes with no checks here.
                cmd.enable_bits = EnableBits;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_io_port_irq_enable_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_io_port_irq_enable_rsp rsp = new ble_msg_hardware_io_port_irq_enable_rsp(RspPtr);
                        // The converted result from the reply is returned when Execute succeeds.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_io_port_read

            public int hardware_io_port_read(byte IoPort, byte Mask, out byte Data)
            {
                // Data stays 0 on every failure path, including allocation failure.
                Data = 0;

                ushort rsp_size = ble_msg_hardware_io_port_read_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_io_port_read_cmd cmd = new ble_msg_hardware_io_port_read_cmd();
                cmd.port = IoPort;
                // Mask is sent together with the port number; the reply's data byte is what
                // reaches the caller through Data.
                cmd.mask = Mask;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_io_port_read_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_io_port_read_rsp rsp = new ble_msg_hardware_io_port_read_rsp(RspPtr);
                        Res = ConvertError(rsp.result);
                        if (Res == WCL_E_SUCCESS)
                        {
                            // Copied only when both Execute and the converted result succeed, and
                            // before RspPtr is freed.
                            Data = rsp.data;
                        }
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_io_port_write

            public int hardware_io_port_write(byte IoPort, byte Masl, byte Data)
            {
                ushort rsp_size = ble_msg_hardware_io_port_write_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_io_port_write_cmd cmd = new ble_msg_hardware_io_port_write_cmd();
                cmd.port = IoPort;
                // The Masl argument fills the command's mask field, and Data supplies the value
                // byte.
                cmd.mask = Masl;
                cmd.data = Data;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_io_port_write_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_io_port_write_rsp rsp = new ble_msg_hardware_io_port_write_rsp(RspPtr);
                        // A refused write is reported through the converted result; no other reply
                        // field is read.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_set_rxgain

            public int hardware_set_rxgain(bool HighGain)
            {
                ble_msg_hardware_set_rxgain_cmd cmd = new ble_msg_hardware_set_rxgain_cmd();
                // HighGain becomes the gain byte; this command has no reply struct, so only the
                // command block is allocated.
                cmd.gain = BoolToByte(HighGain);
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;

                lock (FExeCs)
                {
                    // With no response buffer, Execute's code is the whole result.
                    Res = Execute(
                        ble_cmd_hardware_set_rxgain_id,
                        PCmd, cmd.Size,
                        IntPtr.Zero, 0,
                        2000);
                }

                // The single allocation is released after the lock is left.
                Marshal.FreeHGlobal(PCmd);
                return Res;
            }

            // hardware_set_soft_timer

            public int hardware_set_soft_timer(uint Time, byte Handle, bool SingleShot)
            {
                ushort rsp_size = ble_msg_hardware_set_soft_timer_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_set_soft_timer_cmd cmd = new ble_msg_hardware_set_soft_timer_cmd();
                // Time, Handle and the converted SingleShot flag are copied into the command as
                // given; no range check on Time happens here.
                cmd.time = Time;
                cmd.handle = Handle;
                cmd.single_shot = BoolToByte(SingleShot);
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_set_soft_timer_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_set_soft_timer_rsp rsp = new ble_msg_hardware_set_soft_timer_rsp(RspPtr);
                        // The reply's result field is converted and returned once Execute
                        // succeeds.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_set_txpower

            public int hardware_set_txpower(byte Power)
            {
                ble_msg_hardware_set_txpower_cmd cmd = new ble_msg_hardware_set_txpower_cmd();
                // Power is forwarded as a raw byte with no check here; the result is Execute's
                // code since no reply struct is read.
                cmd.power = Power;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;

                lock (FExeCs)
                {
                    // IntPtr.Zero and 0 for the response mean Execute has nothing to fill in.
                    Res = Execute(
                        ble_cmd_hardware_set_txpower_id,
                        PCmd, cmd.Size,
                        IntPtr.Zero, 0,
                        2000);
                }

                Marshal.FreeHGlobal(PCmd);
                return Res;
            }

            // hardware_sleep_enable

            public int hardware_sleep_enable(bool Enable)
            {
                ushort rsp_size = ble_msg_hardware_sleep_enable_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_sleep_enable_cmd cmd = new ble_msg_hardware_sleep_enable_cmd();
                // The Enable flag becomes a byte through BoolToByte.
                cmd.enable = BoolToByte(Enable);
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_sleep_enable_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_sleep_enable_rsp rsp = new ble_msg_hardware_sleep_enable_rsp(RspPtr);
                        // Both the transport result and the device result must succeed for this
                        // call to report success.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_spi_config

            public int hardware_spi_config(byte Channel, byte Polarity, byte Phase, byte BitOrder, byte BaudE, byte BaudM)
            {
                ushort rsp_size = ble_msg_hardware_spi_config_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_spi_config_cmd cmd = new ble_msg_hardware_spi_config_cmd();
                // All six bytes are forwarded unchanged; BaudE and BaudM go into baud_e and baud_m
                // without any calculation here.
                cmd.channel = Channel;
                cmd.polarity = Polarity;
                cmd.phase = Phase;
                cmd.bit_order = BitOrder;
                cmd.baud_e = BaudE;
                cmd.baud_m = BaudM;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_spi_config_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_spi_config_rsp rsp = new ble_msg_hardware_spi_config_rsp(RspPtr);
                        // The converted result is the only thing taken from this reply.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_spi_transfer

            public int hardware_spi_transfer(byte Channel, uint8array Data, out uint8array Recv)
            {
                // Recv starts empty and is replaced only when the converted result succeeds.
                Recv = new uint8array();

                ushort rsp_size = ble_msg_hardware_spi_transfer_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_spi_transfer_cmd cmd = new ble_msg_hardware_spi_transfer_cmd();
                cmd.channel = Channel;
                // The outgoing bytes travel inside the command struct, and the received bytes come
                // back in the response's data field.
                cmd.data = Data;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_spi_transfer_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_spi_transfer_rsp rsp = new ble_msg_hardware_spi_transfer_rsp(RspPtr);
                        Res = ConvertError(rsp.result);
                        if (Res == WCL_E_SUCCESS)
                        {
                            // Read from the decoded response before RspPtr is released at the end.
                            Recv = rsp.data;
                        }
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_timer_comparator

            public int hardware_timer_comparator(byte Timer, byte Channel, byte Mode, ushort Value)
            {
                ushort rsp_size = ble_msg_hardware_timer_comparator_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_timer_comparator_cmd cmd = new ble_msg_hardware_timer_comparator_cmd();
                cmd.timer = Timer;
                cmd.channel = Channel;
                cmd.mode = Mode;
                // Value is the only 16-bit argument and fills comparator_value; Timer, Channel and
                // Mode pass through as bytes.
                cmd.comparator_value = Value;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_timer_comparator_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_timer_comparator_rsp rsp = new ble_msg_hardware_timer_comparator_rsp(RspPtr);
                        // The reply's result field becomes the return value once Execute succeeds.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // hardware_usb_enable

            public int hardware_usb_enable(bool Enable)
            {
                ushort rsp_size = ble_msg_hardware_usb_enable_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_hardware_usb_enable_cmd cmd = new ble_msg_hardware_usb_enable_cmd();
                // Enable is converted with BoolToByte like every other flag argument.
                cmd.enable = BoolToByte(Enable);
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_hardware_usb_enable_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_hardware_usb_enable_rsp rsp = new ble_msg_hardware_usb_enable_rsp(RspPtr);
                        // The device's answer is reported through ConvertError, as for the other
                        // configuration commands.
                        Res = ConvertError(rsp.result);
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // system_address_get

            public int system_address_get(out Int64 Address)
            {
                // Address stays 0 unless Execute succeeds.
                Address = 0;

                ushort rsp_size = ble_msg_system_address_get_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;

                lock (FExeCs)
                {
                    // No command struct is sent, so only the response buffer is passed.
                    Res = Execute(
                        ble_cmd_system_address_get_id,
                        IntPtr.Zero, 0,
                        RspPtr, rsp_size,
                        2000);
                }
                if (Res == WCL_E_SUCCESS)
                {
                    ble_msg_system_address_get_rsp rsp = new ble_msg_system_address_get_rsp(RspPtr);
                    // ConvertAddress turns the response's address field into the Int64 returned;
                    // no ConvertError step runs, so the return value is Execute's code.
                    Address = ConvertAddress(rsp.address);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // system_aes_decrypt

            public int system_aes_decrypt(uint8array Enc, out uint8array Dec)
            {
                // Dec starts as an empty uint8array so the out parameter is assigned on every
                // failure.
                Dec = new uint8array();

                ushort rsp_size = ble_msg_system_aes_decrypt_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_system_aes_decrypt_cmd cmd = new ble_msg_system_aes_decrypt_cmd();
                // The Enc bytes go into the command's data field unchanged; any length limit is
                // left to the command struct and the dongle.
                cmd.data = Enc;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_system_aes_decrypt_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_system_aes_decrypt_rsp rsp = new ble_msg_system_aes_decrypt_rsp(RspPtr);
                        // The decrypted bytes are taken from the reply whenever Execute succeeds;
                        // no result field is converted here, so Res stays Execute's code.
                        Dec = rsp.data;
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            // system_aes_encrypt

            public int system_aes_encrypt(uint8array Dec, out uint8array Enc)
            {
                // Here Dec is the input and Enc the output, the reverse of the decrypt method; Enc
                // starts empty.
                Enc = new uint8array();

                ushort rsp_size = ble_msg_system_aes_encrypt_rsp.Size;
                IntPtr RspPtr = AllocateResponse(rsp_size);
                if (RspPtr == IntPtr.Zero)
                    return WCL_E_OUTOFMEMORY;

                int Res;
                ble_msg_system_aes_encrypt_cmd cmd = new ble_msg_system_aes_encrypt_cmd();
                // The plain bytes are placed in the command's data field as given.
                cmd.data = Dec;
                IntPtr PCmd = (IntPtr)cmd;
                if (PCmd == IntPtr.Zero)
                    Res = WCL_E_OUTOFMEMORY;
                else
                {
                    lock (FExeCs)
                    {
                        Res = Execute(
                            ble_cmd_system_aes_encrypt_id,
                            PCmd, cmd.Size,
                            RspPtr, rsp_size,
                            2000);
                    }
                    if (Res == WCL_E_SUCCESS)
                    {
                        ble_msg_system_aes_encrypt_rsp rsp = new ble_msg_system_aes_encrypt_rsp(RspPtr);
                        // Enc takes the reply's data whenever Execute succeeds, before RspPtr is
                        // freed below.
                        Enc = rsp.data;
                    }

                    Marshal.FreeHGlobal(PCmd);
                }

                Marshal.FreeHGlobal(RspPtr);
                return Res;
            }

            #endregion
        }
    }
}
