/*
 * Packs hardware command parameters for a Bluetooth LE dongle into newly allocated unmanaged
 * buffers, and decodes the dongle's hardware replies from unmanaged memory. Each command struct
 * converts implicitly to IntPtr. The conversion allocates exactly Size bytes through
 * wclHelpers.AllocHGlobal and writes each field at a fixed byte offset in declaration order, so
 * Size and those offsets must always agree. Each reply struct works the other way: its constructor
 * takes a pointer and reads fields at fixed offsets, and its static Size comes from Marshal.SizeOf
 * over the Pack = 1 layout. All the structs are private, so only members of wclBled112 can build
 * or read these messages.
 */
namespace soldeTix {
	internal static partial class wclBled112 {

		#region API declarations

		#region Commands

		/// <summary>
		/// Two-byte command with port at offset 0 and _function at offset 1. As in every command
		/// struct here, the StructLayout and MarshalAs attributes only describe the packed shape.
		/// The bytes that are actually produced come from the hand-written conversion operator, so
		/// changing a field's type changes nothing in the buffer unless the operator and Size
		/// change with it.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_config_function_cmd {
			/// <summary>
			/// MarshalAs sets the width that Marshal.SizeOf and automatic marshaling would use. The
			/// conversion operator ignores it and writes each byte explicitly.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte port;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte _function;

			/// <summary>
			/// Allocates a new unmanaged block of Size bytes and fills it in field order. Nothing
			/// here frees the block, so whoever receives the pointer owns it. If the allocation
			/// yields IntPtr.Zero, the writes are skipped and Zero is returned, so the pointer must
			/// be tested before use. For example, port 0x01 and _function 0x0C give the bytes 01
			/// 0C.
			/// </summary>
			public static implicit operator System.IntPtr(ble_msg_hardware_io_port_config_function_cmd s) {
				// Size is read from the copy s. Its constant must equal the highest offset written
				// plus one, here 1 + 1 = 2.
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.port);
					// The three-argument WriteByte overload writes at base plus offset; the
					// two-argument call above writes at offset 0.
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 1, s._function);
				}
				return Result;
			}

			/// <summary>
			/// Hard-coded rather than taken from Marshal.SizeOf, and it must equal the number of
			/// bytes the operator writes, which is 2 here.
			/// </summary>
			public ushort Size { get { return 2; } }
		}

		/// <summary>
		/// Three-byte command laid out as port, tristate_mask and pull_up at offsets 0, 1 and 2.
		/// Each value is copied unchanged, so any meaning of the individual bits is left to the
		/// dongle.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_config_pull_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte port;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte tristate_mask;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte pull_up;

			/// <summary>
			/// Follows the same allocate-then-fill pattern as the other commands: a Zero allocation
			/// skips the writes and is returned as is.
			/// </summary>
			public static implicit operator System.IntPtr(ble_msg_hardware_io_port_config_pull_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.port);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 1, s.tristate_mask);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 2, s.pull_up);
				}
				return Result;
			}

			public ushort Size { get { return 3; } }
		}

		/// <summary>
		/// Three-byte command with port, mask and data at offsets 0 to 2. The bytes pass through
		/// unchanged; this struct does not mask data against mask itself.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_write_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte port;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte mask;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte data;

			/// <summary>
			/// For example, port 0, mask 0x0F and data 0x05 produce the block 00 0F 05.
			/// </summary>
			public static implicit operator System.IntPtr(ble_msg_hardware_io_port_write_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.port);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 1, s.mask);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 2, s.data);
				}
				return Result;
			}

			public ushort Size { get { return 3; } }
		}

		/// <summary>
		/// Two-byte command with port at offset 0 and mask at offset 1, both copied verbatim.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_read_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte port;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte mask;

			public static implicit operator System.IntPtr(ble_msg_hardware_io_port_read_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.port);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 1, s.mask);
				}
				return Result;
			}

			public ushort Size { get { return 2; } }
		}

		/// <summary>
		/// Six single-byte fields written at consecutive offsets 0 to 5: channel, polarity, phase,
		/// bit_order, baud_e, baud_m. Reordering the fields in the struct does not reorder the
		/// bytes; only the operator's offsets decide the order.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_spi_config_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte channel;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte polarity;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte phase;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte bit_order;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte baud_e;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte baud_m;

			/// <summary>
			/// Every field is one byte, so byte order does not matter here. The block is exactly 6
			/// bytes, with no padding.
			/// </summary>
			public static implicit operator System.IntPtr(ble_msg_hardware_spi_config_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.channel);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 1, s.polarity);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 2, s.phase);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 3, s.bit_order);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 4, s.baud_e);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 5, s.baud_m);
				}
				return Result;
			}

			public ushort Size { get { return 6; } }
		}

		/// <summary>
		/// Variable-length command: a one-byte channel header followed by whatever data.ToPtr
		/// writes, so its length depends on the payload.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_spi_transfer_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte channel;
			/// <summary>
			/// uint8array both measures the payload (data.Size) and writes it (ToPtr). Size
			/// reserves data.Size bytes after the header, so ToPtr must not write more bytes than
			/// data.Size reports.
			/// </summary>
			public uint8array data;

			/// <summary>
			/// channel goes to offset 0, and the payload starts at IncPtr(Result, 1), the byte
			/// right after it.
			/// </summary>
			public static implicit operator System.IntPtr(ble_msg_hardware_spi_transfer_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.channel);
					s.data.ToPtr(wclCommon.wclHelpers.IncPtr(Result, 1));
				}
				return Result;
			}

			/// <summary>
			/// Recomputed on each read from the current payload. For example, a data.Size of 4
			/// gives 1 + 4 = 5 bytes, with channel at offset 0 and the payload at offsets 1 to 4.
			/// </summary>
			public ushort Size { get { return (ushort) (1 + this.data.Size); } }
		}

		/// <summary>
		/// Fixed three-byte command with address, stop and length at offsets 0, 1 and 2, copied
		/// verbatim.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_i2c_read_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte address;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte stop;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte length;

			/// <summary>
			/// For example, address 0x48, stop 1 and length 2 produce 48 01 02.
			/// </summary>
			public static implicit operator System.IntPtr(ble_msg_hardware_i2c_read_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.address);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 1, s.stop);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 2, s.length);
				}
				return Result;
			}

			public ushort Size { get { return 3; } }
		}

		/// <summary>
		/// Two-byte header of address and then stop, followed by the payload that data.ToPtr writes
		/// starting at offset 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_i2c_write_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte address;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte stop;
			public uint8array data;

			public static implicit operator System.IntPtr(ble_msg_hardware_i2c_write_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.address);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 1, s.stop);
					// IncPtr(Result, 2) places the payload right after the two header bytes. This
					// header width of 2 must stay in step with the constant added in Size.
					s.data.ToPtr(wclCommon.wclHelpers.IncPtr(Result, 2));
				}
				return Result;
			}

			/// <summary>
			/// For example, a data.Size of 3 gives a 5-byte block: address, stop, then three
			/// payload bytes.
			/// </summary>
			public ushort Size { get { return (ushort) (2 + this.data.Size); } }
		}

		/// <summary>
		/// Single-byte command carrying power at offset 0.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_set_txpower_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte power;

			/// <summary>
			/// power is written as a raw byte with no range check here, so any value from 0 to 255
			/// set on the struct is what gets written.
			/// </summary>
			public static implicit operator System.IntPtr(ble_msg_hardware_set_txpower_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.power);
				}
				return Result;
			}

			public ushort Size { get { return 1; } }
		}

		/// <summary>
		/// Five-byte command: three single bytes, then the 16-bit comparator_value at offsets 3 and
		/// 4. With Pack = 1 there is no padding before the ushort, which is why it sits at an odd
		/// offset.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_timer_comparator_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte timer;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte channel;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte mode;
			/// <summary>
			/// Marked U2 to match the two bytes the operator writes for this field.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort comparator_value;

			public static implicit operator System.IntPtr(ble_msg_hardware_timer_comparator_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.timer);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 1, s.channel);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 2, s.mode);
					// WriteInt16 takes a short, so the ushort is cast bit for bit; in the default
					// unchecked context this never throws. Marshal writes in the machine's byte
					// order, which is little-endian on x86 and x64, and accepts the unaligned
					// address. For example, 40000 (0x9C40) becomes short -25536 and is stored as
					// 40 9C.
					System.Runtime.InteropServices.Marshal.WriteInt16(Result, 3, (short) s.comparator_value);
				}
				return Result;
			}

			/// <summary>
			/// Three single bytes plus 2 for comparator_value gives 5. Any write past offset 4
			/// would fall outside the block.
			/// </summary>
			public ushort Size { get { return 5; } }
		}

		/// <summary>
		/// Two-byte command with port at offset 0 and enable_bits at offset 1, both passed through
		/// unchanged.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_irq_enable_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte port;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte enable_bits;

			public static implicit operator System.IntPtr(ble_msg_hardware_io_port_irq_enable_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.port);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 1, s.enable_bits);
				}
				return Result;
			}

			public ushort Size { get { return 2; } }
		}

		/// <summary>
		/// Two-byte command with port and then falling_edge, each one byte at offsets 0 and 1.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_irq_direction_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte port;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte falling_edge;

			public static implicit operator System.IntPtr(ble_msg_hardware_io_port_irq_direction_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.port);
					System.Runtime.InteropServices.Marshal.WriteByte(Result, 1, s.falling_edge);
				}
				return Result;
			}

			public ushort Size { get { return 2; } }
		}

		/// <summary>
		/// One-byte command holding enable at offset 0. The value is not normalised, so any byte
		/// value is written as given.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_analog_comparator_enable_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte enable;

			public static implicit operator System.IntPtr(ble_msg_hardware_analog_comparator_enable_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.enable);
				}
				return Result;
			}

			public ushort Size { get { return 1; } }
		}

		/// <summary>
		/// One-byte command holding enabled at offset 0, written the same way as the other
		/// single-byte commands.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_analog_comparator_config_irq_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte enabled;

			public static implicit operator System.IntPtr(ble_msg_hardware_analog_comparator_config_irq_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.enabled);
				}
				return Result;
			}

			public ushort Size { get { return 1; } }
		}

		/// <summary>
		/// One-byte command holding gain at offset 0.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_set_rxgain_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte gain;

			/// <summary>
			/// gain is copied as a raw byte with no range check, just like power in the transmit
			/// power command.
			/// </summary>
			public static implicit operator System.IntPtr(ble_msg_hardware_set_rxgain_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.gain);
				}
				return Result;
			}

			public ushort Size { get { return 1; } }
		}

		/// <summary>
		/// One-byte command holding enable at offset 0.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_usb_enable_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte enable;

			public static implicit operator System.IntPtr(ble_msg_hardware_usb_enable_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.enable);
				}
				return Result;
			}

			public ushort Size { get { return 1; } }
		}

		/// <summary>
		/// One-byte command with the same shape as the USB command above: enable alone at offset 0.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_sleep_enable_cmd {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte enable;

			public static implicit operator System.IntPtr(ble_msg_hardware_sleep_enable_cmd s) {
				System.IntPtr Result = wclCommon.wclHelpers.AllocHGlobal(s.Size);
				if (Result != System.IntPtr.Zero) {
					System.Runtime.InteropServices.Marshal.WriteByte(Result, s.enable);
				}
				return Result;
			}

			public ushort Size { get { return 1; } }
		}
		#endregion

		#region Responses

		/// <summary>
		/// Reply structs reverse the command pattern: a constructor reads fields from an unmanaged
		/// pointer at fixed offsets, and Size reports the packed marshaled length. This reply holds
		/// only a 16-bit result at offsets 0 and 1.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_config_irq_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			/// <summary>
			/// p must point to at least two readable bytes. There is no null or length check, and
			/// nothing here keeps or frees p.
			/// </summary>
			public ble_msg_hardware_io_port_config_irq_rsp(System.IntPtr p) {
				// ReadInt16 returns a signed value in the machine's byte order, and the cast to
				// ushort keeps all 16 bits. For example, the bytes 01 81 read as short -32511 and
				// become 33025 (0x8101).
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			/// <summary>
			/// Unlike the command Size constants, this is computed by Marshal.SizeOf from the Pack
			/// = 1 layout and the MarshalAs widths; for a lone U2 field it is 2. Changing a
			/// MarshalAs attribute changes this value but not what the constructor reads.
			/// </summary>
			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_io_port_config_irq_rsp)); } }
		}

		/// <summary>
		/// Has the same two-byte, result-only shape as the reply above.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_set_soft_timer_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_set_soft_timer_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_set_soft_timer_rsp)); } }
		}

		/// <summary>
		/// Result-only reply: one 16-bit value, decoded exactly as in the other result-only
		/// replies.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_adc_read_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_adc_read_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_adc_read_rsp)); } }
		}

		/// <summary>
		/// Result-only reply; its Size is 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_config_direction_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_io_port_config_direction_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_io_port_config_direction_rsp)); } }
		}

		/// <summary>
		/// Result-only reply; its Size is 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_config_function_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_io_port_config_function_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_io_port_config_function_rsp)); } }
		}

		/// <summary>
		/// Result-only reply; its Size is 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_config_pull_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_io_port_config_pull_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_io_port_config_pull_rsp)); } }
		}

		/// <summary>
		/// Result-only reply; its Size is 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_write_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_io_port_write_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_io_port_write_rsp)); } }
		}

		/// <summary>
		/// Four-byte reply: a 16-bit result at offsets 0 and 1, then port at offset 2 and data at
		/// offset 3.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_read_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte port;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte data;

			/// <summary>
			/// The offsets are hard-coded to match the packed layout. Size through Marshal.SizeOf
			/// is 2 + 1 + 1 = 4, so p must cover four bytes.
			/// </summary>
			public ble_msg_hardware_io_port_read_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
				this.port = System.Runtime.InteropServices.Marshal.ReadByte(p, 2);
				this.data = System.Runtime.InteropServices.Marshal.ReadByte(p, 3);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_io_port_read_rsp)); } }
		}

		/// <summary>
		/// Result-only reply; its Size is 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_spi_config_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_spi_config_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_spi_config_rsp)); } }
		}

		/// <summary>
		/// Reply with a 3-byte header (result, then channel), followed by a payload that uint8array
		/// decodes starting at offset 3.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_spi_transfer_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte channel;
			public uint8array data;

			public ble_msg_hardware_spi_transfer_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
				this.channel = System.Runtime.InteropServices.Marshal.ReadByte(p, 2);
				// The uint8array constructor reads from p + 3, so whatever framing the payload has
				// is read from there. The header fields before it must add up to exactly 3 bytes.
				this.data = new uint8array(wclCommon.wclHelpers.IncPtr(p, 3));
			}

			/// <summary>
			/// Marshal.SizeOf measures the struct's marshaled layout, including uint8array's own
			/// fields. It therefore reports a fixed struct size, not the length of the payload in
			/// any particular reply.
			/// </summary>
			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_spi_transfer_rsp)); } }
		}

		/// <summary>
		/// Reply with a 16-bit result followed by a payload decoded from offset 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_i2c_read_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;
			public uint8array data;

			public ble_msg_hardware_i2c_read_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
				// The payload starts right after the two result bytes. As with the SPI reply,
				// uint8array interprets that memory.
				this.data = new uint8array(wclCommon.wclHelpers.IncPtr(p, 2));
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_i2c_read_rsp)); } }
		}

		/// <summary>
		/// One-byte reply with no 16-bit result field: written is read from offset 0, so Size is 1.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_i2c_write_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte written;

			public ble_msg_hardware_i2c_write_rsp(System.IntPtr p) {
				this.written = System.Runtime.InteropServices.Marshal.ReadByte(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_i2c_write_rsp)); } }
		}

		/// <summary>
		/// Result-only reply; its Size is 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_timer_comparator_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_timer_comparator_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_timer_comparator_rsp)); } }
		}

		/// <summary>
		/// Result-only reply; its Size is 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_irq_enable_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_io_port_irq_enable_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_io_port_irq_enable_rsp)); } }
		}

		/// <summary>
		/// Result-only reply; its Size is 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_io_port_irq_direction_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_io_port_irq_direction_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_io_port_irq_direction_rsp)); } }
		}

		/// <summary>
		/// Three-byte reply: a 16-bit result at offsets 0 and 1, then output at offset 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_analog_comparator_read_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte output;

			public ble_msg_hardware_analog_comparator_read_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
				// Reading offset 2 needs p to cover three bytes, which matches Size = 3 from the
				// packed layout.
				this.output = System.Runtime.InteropServices.Marshal.ReadByte(p, 2);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_analog_comparator_read_rsp)); } }
		}

		/// <summary>
		/// Result-only reply; its Size is 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_analog_comparator_config_irq_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_analog_comparator_config_irq_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_analog_comparator_config_irq_rsp)); } }
		}

		/// <summary>
		/// Result-only reply; its Size is 2.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_usb_enable_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_usb_enable_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_usb_enable_rsp)); } }
		}

		/// <summary>
		/// Result-only reply, decoded the same way as ble_msg_hardware_usb_enable_rsp above.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
		private struct ble_msg_hardware_sleep_enable_rsp {
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
			public ushort result;

			public ble_msg_hardware_sleep_enable_rsp(System.IntPtr p) {
				this.result = (ushort) System.Runtime.InteropServices.Marshal.ReadInt16(p);
			}

			public static ushort Size { get { return (ushort) System.Runtime.InteropServices.Marshal.SizeOf(typeof(ble_msg_hardware_sleep_enable_rsp)); } }
		}
		#endregion

		#endregion
	}
}
