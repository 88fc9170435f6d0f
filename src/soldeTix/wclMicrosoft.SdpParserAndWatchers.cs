/*
 * Turns raw Bluetooth data from Windows into managed objects and relays WinRT Bluetooth callbacks
 * to the library's message receivers. Two GATT value structures copy a length-prefixed byte block
 * out of unmanaged memory field by field. A parser walks a byte buffer into service records,
 * attributes and elements held in list wrappers. COM-visible handlers answer pairing requests and
 * watcher events by posting messages; pairing handlers that need an answer block on a
 * ManualResetEvent until the posted parameters are answered. A reader base class runs a WinRT
 * query on its own thread between wclWinRT.Load and Unload and waits for it, and the
 * signal-strength reader uses this to fetch RSSI.
 */
namespace soldeTix {
	internal static partial class wclMicrosoft {
		/// <summary>The BTH_LE_GATT_CHARACTERISTIC_VALUE structure</summary>
		private partial struct BTH_LE_GATT_CHARACTERISTIC_VALUE {
			/// <summary>
			/// Reads DataSize from the first four bytes at p, then copies that many bytes starting
			/// at the Data field's offset in this structure's marshaled layout. A count of 0 leaves
			/// Data null rather than an empty array. A count of 3 fills a three-byte array read
			/// from p plus that offset.
			/// </summary>
			public BTH_LE_GATT_CHARACTERISTIC_VALUE(System.IntPtr p) {
				this.DataSize = (global::System.UInt32) System.Runtime.InteropServices.Marshal.ReadInt32(p);
				// The offset comes from Marshal.OffsetOf on this managed type, so it follows the
				// declared field layout, including any padding after DataSize.
				global::System.Int32 j = System.Runtime.InteropServices.Marshal.OffsetOf(typeof(wclMicrosoft.BTH_LE_GATT_CHARACTERISTIC_VALUE), "Data").ToInt32();
				p = wclCommon.wclHelpers.IncPtr(p, j);
				if (this.DataSize == 0) {
					this.Data = null;
				}
				else {
					this.Data = new global::System.Byte[(global::System.Int32) this.DataSize];
					for (global::System.UInt32 l = 0; l < this.DataSize; l++) {
						this.Data[(global::System.Int32) l] = System.Runtime.InteropServices.Marshal.ReadByte(p, (int)l);
					}
				}
			}
		}

		/// <summary>The BTH_LE_GATT_DESCRIPTOR_VALUE structure</summary>
		private struct BTH_LE_GATT_DESCRIPTOR_VALUE {
			/// <summary>
			/// Marshaled as a four-byte unsigned value; the constructor reads it with ReadInt32 at
			/// its own offset.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U4)]
			public wclMicrosoft.BTH_LE_GATT_DESCRIPTOR_TYPE DescriptorType;
			public wclMicrosoft.BTH_LE_UUID DescriptorUuid;
			[System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte Format;
			[System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte Exponent;
			public wclMicrosoft.BTH_LE_UUID Unit_;
			[System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte NameSpace;
			public wclMicrosoft.BTH_LE_UUID Description;
			[System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.U4)]
			public uint DataSize;
			/// <summary>
			/// Declared as a one-byte inline array so the marshaled layout gives Data an offset.
			/// The constructor copies DataSize bytes from that offset, which can be more than the
			/// single declared byte.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst=1, ArraySubType=System.Runtime.InteropServices.UnmanagedType.U1)]
			public byte[] Data;
			/// <summary>
			/// Fills each field by reading at its Marshal.OffsetOf offset from p. The enum and the
			/// count use 32-bit reads, bytes are read singly, and UUIDs use PtrToStructure. Unlike
			/// the characteristic form, a DataSize of 0 yields an empty Data array, not null.
			/// </summary>
			public BTH_LE_GATT_DESCRIPTOR_VALUE(System.IntPtr p) {
				System.Type t = typeof(wclMicrosoft.BTH_LE_GATT_DESCRIPTOR_VALUE);
				global::System.Int32 o = System.Runtime.InteropServices.Marshal.OffsetOf(t, "DescriptorType").ToInt32();
				this.DescriptorType = (wclMicrosoft.BTH_LE_GATT_DESCRIPTOR_TYPE) System.Runtime.InteropServices.Marshal.ReadInt32(p, o);
				o = System.Runtime.InteropServices.Marshal.OffsetOf(t, "DescriptorUuid").ToInt32();
				System.IntPtr s = wclCommon.wclHelpers.IncPtr(p, o);
				this.DescriptorUuid = (wclMicrosoft.BTH_LE_UUID) System.Runtime.InteropServices.Marshal.PtrToStructure(s, typeof(wclMicrosoft.BTH_LE_UUID));
				o = System.Runtime.InteropServices.Marshal.OffsetOf(t, "Format").ToInt32();
				s = wclCommon.wclHelpers.IncPtr(p, o);
				this.Format = System.Runtime.InteropServices.Marshal.ReadByte(s);
				o = System.Runtime.InteropServices.Marshal.OffsetOf(t, "Exponent").ToInt32();
				s = wclCommon.wclHelpers.IncPtr(p, o);
				this.Exponent = System.Runtime.InteropServices.Marshal.ReadByte(s);
				o = System.Runtime.InteropServices.Marshal.OffsetOf(t, "Unit_").ToInt32();
				s = wclCommon.wclHelpers.IncPtr(p, o);
				this.Unit_ = (wclMicrosoft.BTH_LE_UUID) System.Runtime.InteropServices.Marshal.PtrToStructure(s, typeof(wclMicrosoft.BTH_LE_UUID));
				o = System.Runtime.InteropServices.Marshal.OffsetOf(t, "NameSpace").ToInt32();
				s = wclCommon.wclHelpers.IncPtr(p, o);
				this.NameSpace = System.Runtime.InteropServices.Marshal.ReadByte(s);
				o = System.Runtime.InteropServices.Marshal.OffsetOf(t, "Description").ToInt32();
				s = wclCommon.wclHelpers.IncPtr(p, o);
				this.Description = (wclMicrosoft.BTH_LE_UUID) System.Runtime.InteropServices.Marshal.PtrToStructure(s, typeof(wclMicrosoft.BTH_LE_UUID));
				o = System.Runtime.InteropServices.Marshal.OffsetOf(t, "DataSize").ToInt32();
				this.DataSize = (global::System.UInt32) System.Runtime.InteropServices.Marshal.ReadInt32(p, o);
				// The array is always allocated, so callers can read Data.Length even when nothing
				// is copied.
				this.Data = new global::System.Byte[(global::System.Int32) this.DataSize];
				if (this.DataSize > 0) {
					o = System.Runtime.InteropServices.Marshal.OffsetOf(t, "Data").ToInt32();
					for (global::System.Int32 q = 0; q < (global::System.UInt32) this.DataSize; q++) {
						this.Data[q] = System.Runtime.InteropServices.Marshal.ReadByte(p, o + q);
					}
				}
			}
		}

		/// <summary>
		/// Holds one parsed data element: the raw value bytes, and the type taken from the upper
		/// five bits of its header byte. The parser fills both fields directly.
		/// </summary>
		private class wclSdpElement {
			internal byte[] FData;
			internal byte FDataType;
			public wclSdpElement() {
				this.FData = null;
				this.FDataType = 0;
			}
			/// <summary>
			/// The As accessors read FData as big-endian and need at least 1, 2 or 4 bytes; a null
			/// or shorter array throws.
			/// </summary>
			public byte AsByte {
				get {
					return this.FData[0];
				}
			}
			/// <summary>
			/// For FData {0x01, 0x02} the result is 0x0102, that is 258.
			/// </summary>
			public ushort AsWord {
				get {
					return (ushort)((this.FData[0] << 8) + this.FData[1]);
				}
			}
			/// <summary>
			/// Bytes {0x00, 0x01, 0x00, 0x02} give 0x00010002, that is 65538. Bytes past the fourth
			/// are ignored.
			/// </summary>
			public uint AsLong {
				get {
					return ((uint) this.FData[0] << 24) + ((uint) this.FData[1] << 16) + ((uint) this.FData[2] << 8) + this.FData[3];
				}
			}
			public byte[] Data {
				get {
					return this.FData;
				}
			}
			public byte DataType {
				get {
					return this.FDataType;
				}
			}
			/// <summary>
			/// Reports 0 for an element whose value was empty or never filled, because FData stays
			/// null in those cases.
			/// </summary>
			public uint Size {
				get {
					if (this.FData == null) {
						return 0;
					}
					return (global::System.UInt32) this.FData.Length;
				}
			}
		}

		/// <summary>
		/// Read-only view over one attribute's elements, kept in parse order; the parser appends to
		/// FList directly.
		/// </summary>
		private class wclSdpAttributeElements {
			internal System.Collections.Generic.List<wclMicrosoft.wclSdpElement> FList;
			public wclSdpAttributeElements() {
				this.FList = new System.Collections.Generic.List<wclMicrosoft.wclSdpElement>();
			}
			public int Count {
				get {
					return this.FList.Count;
				}
			}
			public wclMicrosoft.wclSdpElement this[int Index] {
				get {
					return this.FList[Index];
				}
			}
		}

		/// <summary>
		/// One attribute of a service record: the 16-bit ID read after a byte of 9, plus its
		/// elements in the order they appeared.
		/// </summary>
		private class wclSdpAttribute {
			internal ushort FAttributeType;
			internal wclMicrosoft.wclSdpAttributeElements FElements;
			public wclSdpAttribute() {
				this.FAttributeType = 0;
				this.FElements = new wclMicrosoft.wclSdpAttributeElements();
			}
			public ushort AttributeType {
				get {
					return this.FAttributeType;
				}
			}
			public wclMicrosoft.wclSdpAttributeElements Elements {
				get {
					return this.FElements;
				}
			}
		}

		/// <summary>
		/// Attributes of one record in parse order; repeats of the same ID are kept as separate
		/// entries.
		/// </summary>
		private class wclSdpAttributes {
			internal System.Collections.Generic.List<wclMicrosoft.wclSdpAttribute> FList;
			public wclSdpAttributes() {
				this.FList = new System.Collections.Generic.List<wclMicrosoft.wclSdpAttribute>();
			}
			public wclMicrosoft.wclSdpAttribute this[int Index] {
				get {
					return this.FList[Index];
				}
			}
			public int Count {
				get {
					return this.FList.Count;
				}
			}
		}

		/// <summary>
		/// One service record. FID is the 32-bit value read when the parser meets attribute ID 0,
		/// and later attributes are added to this record until the next ID 0 starts a new one.
		/// </summary>
		private class wclSdpServiceRecord {
			internal wclMicrosoft.wclSdpAttributes FAttributes;
			internal uint FID;
			public wclSdpServiceRecord() {
				this.FAttributes = new wclMicrosoft.wclSdpAttributes();
				this.FID = 0;
			}
			/// <summary>
			/// Linear search by attribute ID that returns the first match, or null when the record
			/// has none. With repeated IDs, only the first is reachable here; the others remain in
			/// Attributes.
			/// </summary>
			public wclMicrosoft.wclSdpAttribute this[ushort AttributeType] {
				get {
					for (int i = 0; i < this.FAttributes.Count; i++) {
						if (this.FAttributes[i].AttributeType == AttributeType) {
							return this.FAttributes[i];
						}
					}
					return null;
				}
			}
			public wclMicrosoft.wclSdpAttributes Attributes {
				get {
					return this.FAttributes;
				}
			}
			public uint ID {
				get {
					return this.FID;
				}
			}
		}

		/// <summary>
		/// Records in the order their ID 0 attributes were found in the buffer.
		/// </summary>
		private class wclSdpServiceRecords {
			internal System.Collections.Generic.List<wclMicrosoft.wclSdpServiceRecord> FList;
			public wclSdpServiceRecords() {
				this.FList = new System.Collections.Generic.List<wclMicrosoft.wclSdpServiceRecord>();
			}
			public int Count {
				get {
					return this.FList.Count;
				}
			}
			public wclMicrosoft.wclSdpServiceRecord this[int Index] {
				get {
					return this.FList[Index];
				}
			}
		}

		/// <summary>
		/// Parses once, in the constructor. Records then holds whatever was read before the buffer
		/// ended or a length check failed, so a truncated buffer gives partial results instead of
		/// those checks throwing.
		/// </summary>
		private class wclSdpParser {
			private wclMicrosoft.wclSdpServiceRecords FRecords;
			/// <summary>
			/// GetByte, GetWord and GetLong read big-endian values without bounds checks; Parse
			/// calls HasBytes first wherever a read could run past the end.
			/// </summary>
			private byte GetByte(byte[] Data, uint Ndx) {
				return Data[(int)Ndx];
			}
			private ushort GetWord(byte[] Data, uint Ndx) {
				return (ushort)((this.GetByte(Data, Ndx) << 8) + this.GetByte(Data, Ndx + 1));
			}
			private uint GetLong(byte[] Data, uint Ndx) {
				return ((uint) this.GetWord(Data, Ndx) << 16) + this.GetWord(Data, Ndx + 2);
			}
			/// <summary>
			/// True when Count bytes are available starting at Ndx. It checks Ndx &lt;= Length
			/// first and then compares Count with Length - Ndx, so the unsigned sum Ndx + Count
			/// never wraps. For Length 10 and Ndx 8, Count may be at most 2.
			/// </summary>
			private bool HasBytes(byte[] Data, uint Ndx, uint Count) {
				return Ndx <= (uint) Data.Length && Count <= (uint) Data.Length - Ndx;
			}
			/// <summary>
			/// Scans for a byte of 9, which introduces an attribute ID, and skips other bytes in
			/// fixed steps. ID 0 opens a new record whose ID is the 32-bit value after one skipped
			/// byte. Any other ID becomes an attribute of the current record, and its value is
			/// split into elements by reading header bytes until the length given by the first
			/// header is used up.
			/// </summary>
			private void Parse(byte[] Data) {
				wclMicrosoft.wclSdpServiceRecord Rec;
				Rec = null;
				uint Ndx;
				Ndx = 0;
				while (Ndx < Data.Length) {
					// A byte of 53 is stepped over together with the byte after it. Any other byte
					// except 9 is stepped over together with the two bytes after it.
					if (this.GetByte(Data, Ndx) == 53) {
						Ndx = Ndx + 2;
						continue;
					}
					if (this.GetByte(Data, Ndx) != 9) {
						Ndx = Ndx + 3;
						continue;
					}
					Ndx++;
					if (!this.HasBytes(Data, Ndx, 2)) {
						return;
					}
					ushort Id;
					Id = this.GetWord(Data, Ndx);
					Ndx = Ndx + 2;
					// ID 0 needs five more bytes: one skipped byte, then the four-byte record ID.
					// For 09 00 00 0A 00 01 00 02, the record ID is 0x00010002.
					if (Id == 0) {
						if (!this.HasBytes(Data, Ndx, 5)) {
							return;
						}
						Rec = new wclMicrosoft.wclSdpServiceRecord();
						Rec.FID = this.GetLong(Data, Ndx + 1);
						this.FRecords.FList.Add(Rec);
						Ndx = Ndx + 5;
						continue;
					}
					// An attribute that comes before any record ID stops parsing, since no record
					// exists to hold it.
					if (Rec == null || !this.HasBytes(Data, Ndx, 1)) {
						return;
					}
					wclMicrosoft.wclSdpAttribute Attr;
					Attr = new wclMicrosoft.wclSdpAttribute();
					Attr.FAttributeType = Id;
					// The attribute is added before its value is read, so a value cut short still
					// leaves the attribute, possibly with fewer elements.
					Rec.FAttributes.FList.Add(Attr);
					byte h;
					h = this.GetByte(Data, Ndx);
					uint Len;
					Len = 0;
					// The low three bits of the header pick the value length. Values 0 to 4 give
					// fixed sizes of 1, 2, 4, 8 and 16. Values 5, 6 and 7 read a 1-, 2- or 4-byte
					// length after the header and add the size of that length field.
					switch ((byte)(h & 7)) {
						case 0:
							Len = 1;
							break;
						case 1:
							Len = 2;
							break;
						case 2:
							Len = 4;
							break;
						case 3:
							Len = 8;
							break;
						case 4:
							Len = 16;
							break;
						case 5:
							if (!this.HasBytes(Data, Ndx + 1, 1)) {
								return;
							}
							Len = (uint) (this.GetByte(Data, Ndx + 1) + 1);
							break;
						case 6:
							if (!this.HasBytes(Data, Ndx + 1, 2)) {
								return;
							}
							Len = (uint) (this.GetWord(Data, Ndx + 1) + 2);
							break;
						case 7:
							if (!this.HasBytes(Data, Ndx + 1, 4)) {
								return;
							}
							Len = this.GetLong(Data, Ndx + 1) + 4;
							break;
					}
					// Adding 1 counts the header byte itself, because the loop below starts
					// reading at the header. Example: 09 00 01 08 05 gives ID 1 and header 0x08,
					// so Len is 1 + 1 = 2. The loop reads 0x08 as type 1 with size index 0, copies
					// the single byte 05, and Len reaches 0.
					Len = Len + 1;
					// Each pass consumes one header byte, then its length field and its value.
					// Every subtraction from Len saturates at 0, so an overrun only ends the loop
					// early.
					while (Len > 0) {
						if (!this.HasBytes(Data, Ndx, 1)) {
							return;
						}
						byte j;
						j = this.GetByte(Data, Ndx);
						Ndx++;
						Len--;
						// A header of 53 or 54 is not stored; its one or two length bytes are
						// skipped, and the bytes it spans are read as elements of this attribute.
						// For 09 00 04 35 03 19 01 00, Len is 3 + 1 + 1 = 5. The 0x35 header and
						// its 03 leave Len at 3, then 0x19 yields an element of type 3 with S of 2
						// holding 01 00.
						if (j == 53) {
							Ndx++;
							Len = Len > 1 ? Len - 1 : 0;
							continue;
						}
						if (j == 54) {
							Ndx = Ndx + 2;
							Len = Len > 2 ? Len - 2 : 0;
							continue;
						}
						wclMicrosoft.wclSdpElement Elem;
						Elem = new wclMicrosoft.wclSdpElement();
						// The type is the upper five bits and the size index the lower three. The
						// element is added before its bytes are checked, so a short buffer can
						// leave an element with null FData.
						Elem.FDataType = (byte) ((j & 248) >> 3);
						byte Sz;
						Sz = (byte)(j & 7);
						Attr.FElements.FList.Add(Elem);
						uint S;
						S = 0;
						// Uses the same size table as the attribute header. For size indexes 5 to
						// 7, the explicit length is read here, and both Ndx and Len move past the
						// length bytes.
						switch (Sz) {
							case 0:
								S = 1;
								break;
							case 1:
								S = 2;
								break;
							case 2:
								S = 4;
								break;
							case 3:
								S = 8;
								break;
							case 4:
								S = 16;
								break;
							case 5:
								if (!this.HasBytes(Data, Ndx, 1)) {
									return;
								}
								S = this.GetByte(Data, Ndx);
								Ndx++;
								Len = Len > 1 ? Len - 1 : 0;
								break;
							case 6:
								if (!this.HasBytes(Data, Ndx, 2)) {
									return;
								}
								S = this.GetWord(Data, Ndx);
								Ndx = Ndx + 2;
								Len = Len > 2 ? Len - 2 : 0;
								break;
							case 7:
								if (!this.HasBytes(Data, Ndx, 4)) {
									return;
								}
								S = this.GetLong(Data, Ndx);
								Ndx = Ndx + 4;
								Len = Len > 4 ? Len - 4 : 0;
								break;
						}
						// Stops with what has been parsed so far when the value would run past the
						// end of the buffer.
						if (!this.HasBytes(Data, Ndx, S)) {
							return;
						}
						// An explicit length of 0 leaves FData null, which Size reports as 0.
						if (S > 0) {
							Elem.FData = new byte[(int)S];
							System.Array.Copy(Data, Ndx, Elem.FData, 0, (int)S);
						}
						Ndx += S;
						Len = Len > S ? Len - S : 0;
					}
				}
			}

			/// <summary>
			/// Data must be non-null, since Parse reads Data.Length straight away. All parsing
			/// happens here, so each parser instance handles exactly one buffer.
			/// </summary>
			public wclSdpParser(byte[] Data) {
				this.FRecords = new wclMicrosoft.wclSdpServiceRecords();
				this.Parse(Data);
			}
			public wclMicrosoft.wclSdpServiceRecords Records {
				get {
					return this.FRecords;
				}
			}
		}

		/// <summary>
		/// WinRT pairing-requested callback for one remote address. It turns each request into a
		/// message for the radio's receiver. For kinds that need an answer, it blocks until the
		/// event shared with the parameters object is set, then accepts the request or not
		/// according to that answer.
		/// </summary>
		[System.Runtime.InteropServices.ComVisibleAttribute(true)]
		[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
		[System.Runtime.InteropServices.ComDefaultInterfaceAttribute(typeof(wclCommon.wclWinRT.IDevicePairingRequestedEventHandler))]
		private class wclWinRtPairingRequestHandler : wclCommon.wclWinRT.IDevicePairingRequestedEventHandler {
			/// <summary>
			/// Address sent in every posted message; set once by the constructor.
			/// </summary>
			private long FAddress;
			/// <summary>
			/// Returns 0 or Accept's result on success. The failing code is returned when the
			/// pairing-kind query fails. It returns -1 when the event, mutex, radio instance, post
			/// or PIN parse fails, or when the answer is a refusal or an empty PIN.
			/// </summary>
			[return:System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
			public int Invoke([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] wclCommon.wclWinRT.IDeviceInformationCustomPairing sender, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] wclCommon.wclWinRT.IDevicePairingRequestedEventArgs e) {
				wclCommon.wclWinRT.DevicePairingKinds ParingKind;
				int Res;
				Res = e.get_PairingKind(out ParingKind);
				if (wclCommon.wclHelpers.Failed(Res)) {
					return Res;
				}
				// One event is created for every request, even for kinds that never wait on it; it
				// is closed at the end unless a parameters object received it.
				System.Threading.ManualResetEvent Event;
				Event = null;
				try {
					Event = new System.Threading.ManualResetEvent(false);
				} catch {
				}
				if (Event == null) {
					return -1;
				}
				soldeTixMsBlePairParams Params;
				Params = null;
				wclCommon.wclMessage Msg;
				Msg = null;
				switch (ParingKind) {
					case wclCommon.wclWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmOnly:
						Params = new soldeTixMsBleConfirmParams(Event);
						Msg = new soldeTixMsBleConfirmOnlyMessage(this.FAddress, (soldeTixMsBleConfirmParams) Params);
						break;
					// DisplayPin only informs the receiver. The PIN text is parsed as a number, so
					// "012345" becomes 12345, and the notification is posted without parameters,
					// so no wait follows. Text that is not a decimal number sets Res to -1 and
					// nothing is posted.
					case wclCommon.wclWinRT.DevicePairingKinds.DevicePairingKinds_DisplayPin:
						System.IntPtr Str;
						Res = e.get_Pin(out Str);
						if (wclCommon.wclHelpers.Succeeded(Res)) {
							string PinStr;
							PinStr = wclCommon.wclWinRT.HStringToString(Str);
							wclCommon.wclWinRT.DeleteHString(Str);
							uint Pin;
							Pin = 0;
							try {
								Pin = System.Convert.ToUInt32(PinStr);
							} catch {
								Res = -1;
							}
							if (wclCommon.wclHelpers.Succeeded(Res)) {
								Msg = new soldeTixPasskeyNotificationMessage(soldeTixApi.baMicrosoft, this.FAddress, Pin);
							}
						}
						break;
					// ProvidePin posts a request whose parameters later carry the entered PIN as
					// text.
					case wclCommon.wclWinRT.DevicePairingKinds.DevicePairingKinds_ProvidePin:
						Params = new soldeTixMsBlePinRequestParams(Event);
						Msg = new soldeTixMsBlePinRequestMessage(this.FAddress, (soldeTixMsBlePinRequestParams) Params);
						break;
					// ConfirmPinMatch parses the shown number the same way as DisplayPin and asks
					// for a yes or no through confirm parameters.
					case wclCommon.wclWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmPinMatch:
						System.IntPtr PairingStr;
						Res = e.get_Pin(out PairingStr);
						if (wclCommon.wclHelpers.Succeeded(Res)) {
							string PairingStr0;
							PairingStr0 = wclCommon.wclWinRT.HStringToString(PairingStr);
							wclCommon.wclWinRT.DeleteHString(PairingStr);
							uint PairingPin;
							PairingPin = 0;
							try {
								PairingPin = System.Convert.ToUInt32(PairingStr0);
							} catch {
								Res = -1;
							}
							if (wclCommon.wclHelpers.Succeeded(Res)) {
								Params = new soldeTixMsBleConfirmParams(Event);
								Msg = new soldeTixMsBleNumericComparisonMessage(this.FAddress, PairingPin, (soldeTixMsBleConfirmParams) Params);
							}
						}
						break;
					// All other kinds are accepted at once, without posting anything.
					default:
						Res = e.Accept();
						break;
				}
				// The message is posted while holding the mutex from wclMicrosoftCreateMutex, and
				// wclMicrosoftRadioInst is checked while the mutex is held. Post returning 0
				// counts as success; any other value counts as failure.
				if (Msg != null) {
					System.IntPtr Mutex;
					Mutex = soldeTix.wclMicrosoft.wclMicrosoftCreateMutex();
					if (Mutex == System.IntPtr.Zero) {
						Res = -1;
					}
					else {
						wclCommon.wclWinAPI.WaitForSingleObject(Mutex, BT_PORT_ANY);
						if (soldeTix.wclMicrosoft.wclMicrosoftRadioInst == null) {
							Res = -1;
						}
						else if (soldeTix.wclMicrosoft.wclMicrosoftRadioInst.Receiver.Post(Msg, false) == 0) {
							Res = 0;
						}
						else {
							Res = -1;
						}
						wclCommon.wclWinAPI.ReleaseMutex(Mutex);
						wclCommon.wclWinAPI.CloseHandle(Mutex);
					}
					// The handler's own reference to the message is released whether or not
					// posting worked.
					Msg.Release();
					if (wclCommon.wclHelpers.Succeeded(Res)) {
						if (Params != null) {
							// Blocks this callback until the event is set by whoever handles the
							// message. Res is preset to -1, so any answer other than a
							// confirmation or a non-empty PIN ends without accepting.
							Event.WaitOne();
							Res = -1;
							switch (ParingKind) {
								case wclCommon.wclWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmOnly:
									if (((soldeTixMsBleConfirmParams) Params).Confirm) {
										Res = e.Accept();
									}
									break;
								case wclCommon.wclWinRT.DevicePairingKinds.DevicePairingKinds_ProvidePin:
									if (((soldeTixMsBlePinRequestParams) Params).Pin != "") {
										string PinStr;
										PinStr = ((soldeTixMsBlePinRequestParams) Params).Pin;
										System.IntPtr Pin;
										// The PIN is passed to AcceptWithPin as a temporary
										// HSTRING that is deleted right after the call. If the
										// conversion fails, Res stays -1.
										if (wclCommon.wclWinRT.StringToHString(PinStr, out Pin) == 0) {
											Res = e.AcceptWithPin(Pin);
											wclCommon.wclWinRT.DeleteHString(Pin);
										}
									}
									break;
								case wclCommon.wclWinRT.DevicePairingKinds.DevicePairingKinds_ConfirmPinMatch:
									if (((soldeTixMsBleConfirmParams) Params).Confirm) {
										Res = e.Accept();
									}
									break;
							}
						}
						else {
							// Kinds posted without parameters, such as DisplayPin, are accepted as
							// soon as the post succeeds.
							Res = e.Accept();
						}
					}
					if (Params != null) {
						Params.Release();
					}
				}
				// Any parameters object was given the event in its constructor, so this closes the
				// event only when no such object was created.
				if (Params == null) {
					Event.Close();
				}
				return Res;
			}
			public wclWinRtPairingRequestHandler(long Address) : base() {
				this.FAddress = Address;
			}
		}

		/// <summary>
		/// Receives advertisements and the stopped notification from a WinRT BLE advertisement
		/// watcher. Each new discoverable address is posted once to the receiver as a device-found
		/// message. The stopped callback sets the event passed to the constructor.
		/// </summary>
		[System.Runtime.InteropServices.ComVisibleAttribute(true)]
		[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
		[System.Runtime.InteropServices.ComDefaultInterfaceAttribute(typeof(IBluetoothLEAdvertisementReceivedEventHandler))]
		private class wclWinRtBleWatcherEventHandler : IBluetoothLEAdvertisementReceivedEventHandler, IBluetoothLEAdvertisementWatcherStoppedEventHandler {
			/// <summary>
			/// Lock object guarding FDevices, so concurrent callbacks cannot both add the same
			/// address.
			/// </summary>
			private object FCS;
			private System.Collections.Generic.List<ulong> FDevices;
			private wclCommon.wclMessageReceiver FReceiver;
			private System.Threading.ManualResetEvent FEvent;
			/// <summary>
			/// Returns true when the address was already seen. Otherwise it records the address and
			/// returns false, so only the first sighting is reported. The check and the add happen
			/// under one lock.
			/// </summary>
			private bool CheckDevice(ulong Address) {
				lock (FCS) {
					if (this.FDevices.IndexOf(Address) >= 0) {
						return true;
					}
					this.FDevices.Add(Address);
				}
				return false;
			}
			/// <summary>
			/// Reports only advertisements whose flags include limited or general discoverable
			/// mode; advertisements with no flags value, or with neither of those flags, are
			/// ignored. Returns the last WinRT call's result, which can be a failure code from
			/// reading the advertisement, the flags or the address.
			/// </summary>
			[return:System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
			int wclMicrosoft.IBluetoothLEAdvertisementReceivedEventHandler.Invoke([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] soldeTix.wclMicrosoft.IBluetoothLEAdvertisementWatcher sender, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] soldeTix.wclMicrosoft.IBluetoothLEAdvertisementReceivedEventArgs e) {
				soldeTix.wclMicrosoft.IBluetoothLEAdvertisement Advertisement;
				int Res;
				Res = e.get_Advertisement(out Advertisement);
				if (wclCommon.wclHelpers.Succeeded(Res)) {
					object Flags;
					Res = Advertisement.get_Flags(out Flags);
					if (wclCommon.wclHelpers.Succeeded(Res) && Flags != null) {
						soldeTix.wclMicrosoft.BluetoothLEAdvertisementFlags Flags0;
						Flags0 = soldeTix.wclMicrosoft.BluetoothLEAdvertisementFlags.BluetoothLEAdvertisementFlags_None;
						bool b;
						b = true;
						// Flags can come back as a boxed enum or as a COM reference object. For
						// non-COM values the direct cast is tried first; if the cast is skipped or
						// fails, b stays true and the value is read through the reference
						// interface.
						if (!Flags.GetType().IsCOMObject) {
							try {
								Flags0 = (soldeTix.wclMicrosoft.BluetoothLEAdvertisementFlags) Flags;
								b = false;
							} catch {
							}
						}
						if (b) {
							soldeTix.wclMicrosoft.IBluetoothLEAdvertisementFlagsReference Ref;
							Ref = Flags as soldeTix.wclMicrosoft.IBluetoothLEAdvertisementFlagsReference;
							Ref.get_Value(out Flags0);
						}
						if ((Flags0 & soldeTix.wclMicrosoft.BluetoothLEAdvertisementFlags.BluetoothLEAdvertisementFlags_LimitedDiscoverableMode) != 0 || (Flags0 & soldeTix.wclMicrosoft.BluetoothLEAdvertisementFlags.BluetoothLEAdvertisementFlags_GeneralDiscoverableMode) != 0) {
							ulong Address;
							Res = e.get_BluetoothAddress(out Address);
							if (wclCommon.wclHelpers.Succeeded(Res)) {
								if (!this.CheckDevice(Address)) {
									wclCommon.wclMessage Msg;
									Msg = new soldeTix.soldeTixDeviceFoundMessage(soldeTixApi.baMicrosoft, (long) Address);
									// The local message reference is released right after posting.
									this.FReceiver.Post(Msg, false);
									Msg.Release();
								}
							}
						}
					}
				}
				return Res;
			}
			/// <summary>
			/// Sets the event so a thread waiting for the watcher to stop can continue; always
			/// reports success.
			/// </summary>
			[return:System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
			int wclMicrosoft.IBluetoothLEAdvertisementWatcherStoppedEventHandler.Invoke([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] soldeTix.wclMicrosoft.IBluetoothLEAdvertisementWatcher sender, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] soldeTix.wclMicrosoft.IBluetoothLEAdvertisementWatcherStoppedEventArgs e) {
				this.FEvent.Set();
				return 0;
			}
			/// <summary>
			/// Receiver and Event are both required; a null for either throws wclECritical before
			/// any field is set.
			/// </summary>
			public wclWinRtBleWatcherEventHandler(wclCommon.wclMessageReceiver Receiver, System.Threading.ManualResetEvent Event) : base () {
				if (Receiver == null) {
					throw new wclCommon.wclECritical("The Receiver parameter can not be null.");
				}
				if (Event == null) {
					throw new wclCommon.wclECritical("The Event parameter can not be null.");
				}
				this.FCS = new object();
				this.FDevices = new System.Collections.Generic.List<ulong>();
				this.FEvent = Event;
				this.FReceiver = Receiver;
			}
		}

		/// <summary>
		/// Receives added, updated and other notifications from a WinRT device watcher. Added
		/// devices are resolved to a Bluetooth address and posted once as device-found messages,
		/// unless the radio reports them as BLE. Updates are ignored, and the remaining watcher
		/// callback sets the shared event.
		/// </summary>
		[System.Runtime.InteropServices.ComVisibleAttribute(true)]
		[System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
		[System.Runtime.InteropServices.ComDefaultInterfaceAttribute(typeof(IBluetoothLEAdvertisementReceivedEventHandler))]
		private class wclWinRtClassicWatcherEventsHandler : wclCommon.wclWinRT.IDeviceInformationEventHandler, wclCommon.wclWinRT.IDeviceInformationUpdateEventHandler, wclCommon.wclWinRT.IDeviceWatcherEventHandler {
			private System.Threading.ManualResetEvent FEvent;
			private wclCommon.wclMessageReceiver FReceiver;
			private System.Collections.Generic.List<long> FDevices;
			private soldeTixRadio FRadio;
			/// <summary>
			/// Unlike the BLE handler's check, this returns true for a device that should be
			/// reported: one not yet seen, whose type lookup returns 0, and whose type is not
			/// dtBle. The address is stored only on success, so a device whose type lookup fails is
			/// checked again on a later event.
			/// </summary>
			private bool CheckDevice(long Address) {
				if (this.FDevices.IndexOf(Address) >= 0) {
					return false;
				}
				soldeTixDeviceType DeviceType;
				if (this.FRadio.GetRemoteDeviceType(Address, out DeviceType) != 0) {
					return false;
				}
				if (DeviceType == soldeTixDeviceType.dtBle) {
					return false;
				}
				this.FDevices.Add(Address);
				return true;
			}
			/// <summary>
			/// Turns the device's HSTRING Id into an IBluetoothDevice, reads its address, and posts
			/// a message if CheckDevice accepts it. A failed instance lookup returns a fixed
			/// failure code. Once the Id string has been obtained, it is deleted on every path.
			/// </summary>
			[return:System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
			int wclCommon.wclWinRT.IDeviceInformationEventHandler.Invoke([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] wclCommon.wclWinRT.IDeviceWatcher sender, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] wclCommon.wclWinRT.IDeviceInformation e) {
				System.IntPtr Id;
				int Res;
				Res = e.get_Id(out Id);
				if (wclCommon.wclHelpers.Succeeded(Res)) {
					soldeTix.wclMicrosoft.IBluetoothDevice Dev;
					if (soldeTix.wclMicrosoft.wclWinRtGetDeviceInstance(Id, out Dev) != 0) {
						Res = -2147467259;
					}
					else {
						ulong Address;
						Res = Dev.get_BluetoothAddress(out Address);
						if (wclCommon.wclHelpers.Succeeded(Res) && this.CheckDevice((long) Address)) {
							wclCommon.wclMessage Msg;
							Msg = new soldeTix.soldeTixDeviceFoundMessage(soldeTixApi.baMicrosoft, (long) Address);
							this.FReceiver.Post(Msg, false);
							Msg.Release();
						}
					}
					wclCommon.wclWinRT.DeleteHString(Id);
				}
				return Res;
			}
			/// <summary>
			/// Updates change nothing here and always report success.
			/// </summary>
			[return:System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
			int wclCommon.wclWinRT.IDeviceInformationUpdateEventHandler.Invoke([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] wclCommon.wclWinRT.IDeviceWatcher sender, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] wclCommon.wclWinRT.IDeviceInformationUpdate e) {
				return 0;
			}
			/// <summary>
			/// Every event arriving through this interface sets FEvent, without checking which
			/// watcher event it was.
			/// </summary>
			[return:System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.I4)]
			int wclCommon.wclWinRT.IDeviceWatcherEventHandler.Invoke([System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] wclCommon.wclWinRT.IDeviceWatcher sender, [System.Runtime.InteropServices.InAttribute()][System.Runtime.InteropServices.MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.Interface)] wclCommon.wclWinRT.IInspectable e) {
				this.FEvent.Set();
				return 0;
			}
			/// <summary>
			/// All three arguments are required; a null for any of them throws wclECritical.
			/// </summary>
			public wclWinRtClassicWatcherEventsHandler(System.Threading.ManualResetEvent Event, wclCommon.wclMessageReceiver Receiver, soldeTixRadio Radio) : base() {
				if (Event == null) {
					throw new wclCommon.wclECritical("The Event parameter can not be null.");
				}
				if (Receiver == null) {
					throw new wclCommon.wclECritical("The Receiver parameter can not be null.");
				}
				if (Radio == null) {
					throw new wclCommon.wclECritical("The Radio parameter can not be nil.");
				}
				this.FEvent = Event;
				this.FReceiver = Receiver;
				this.FDevices = new System.Collections.Generic.List<long>();
				this.FRadio = Radio;
			}
			/// <summary>
			/// Closes the event passed to the constructor, so the caller's event handle is unusable
			/// once this handler has been finalized.
			/// </summary>
			~wclWinRtClassicWatcherEventsHandler() {
				this.FEvent.Close();
				this.FEvent = null;
				this.FDevices.Clear();
				this.FDevices = null;
			}
		}

		/// <summary>
		/// Runs ReadInfo for one address on a new thread and waits for it, so Start is synchronous
		/// for the caller. FResult carries the outcome back across the join.
		/// </summary>
		private abstract class wclMicrosoftRemoteInfoReader {
			private long FAddress;
			private int FResult;
			protected abstract int ReadInfo(long Address);
			/// <summary>
			/// wclWinRT.Load and Unload are paired on the worker thread. When Load fails, its code
			/// becomes the result and ReadInfo is not called.
			/// </summary>
			private void ThreadProc() {
				this.FResult = wclCommon.wclWinRT.Load();
				if (this.FResult == 0) {
					this.FResult = this.ReadInfo(this.FAddress);
					wclCommon.wclWinRT.Unload();
				}
			}
			/// <summary>
			/// Blocks until the worker finishes. If the thread object cannot be created, the
			/// address is reset and the fixed code 327759 is returned without running ReadInfo.
			/// </summary>
			protected int Start(long Address) {
				this.FAddress = Address;
				System.Threading.Thread Thread;
				try {
					Thread = new System.Threading.Thread(new System.Threading.ThreadStart(this.ThreadProc));
				} catch {
					Thread = null;
				}
				if (Thread == null) {
					this.FAddress = 0;
					return 327759;
				}
				Thread.Start();
				Thread.Join();
				return this.FResult;
			}
			public wclMicrosoftRemoteInfoReader() {
				this.FAddress = 0;
				// This default holds only until Start runs a worker, because ThreadProc always
				// overwrites FResult.
				this.FResult = soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
			}
		}

		/// <summary>
		/// Implements ReadInfo by calling the subclass's InternalReadRssi. Also provides
		/// WinRtReadRssi, a helper that reads a device's signal-strength property by its WinRT Id.
		/// </summary>
		private abstract class wclMicrosoftRssiReader : soldeTix.wclMicrosoft.wclMicrosoftRemoteInfoReader {
			private sbyte FRssi;
			protected abstract int InternalReadRssi(long Address, out sbyte Rssi);
			/// <summary>
			/// Activates the DeviceInformation factory, requests the device with the
			/// System.Devices.Aep.SignalStrength property, waits for the async operation, then
			/// looks the property up. Each failing step sets its own fixed code and skips the
			/// remaining steps. Rssi stays 0 unless the lookup and conversion succeed.
			/// </summary>
			protected int WinRtReadRssi(System.IntPtr Id, out sbyte Rssi) {
				Rssi = 0;
				wclCommon.wclWinRT.IInspectable Obj;
				int Res;
				Res = wclCommon.wclWinRT.ActivateFactory("Windows.Devices.Enumeration.DeviceInformation", typeof(wclCommon.wclWinRT.IDeviceInformationStatics).GUID, out Obj);
				if (Res == 0) {
					wclCommon.wclWinRT.IDeviceInformationStatics Stat;
					Stat = Obj as wclCommon.wclWinRT.IDeviceInformationStatics;
					wclCommon.wclWinRT.HStringIterable Props;
					Props = new wclCommon.wclWinRT.HStringIterable("System.Devices.Aep.SignalStrength");
					wclCommon.wclWinRT.IDeviceInformationAsyncOperation AsyncOper;
					if (wclCommon.wclHelpers.Failed(Stat.CreateFromIdAsyncAdditionalProperties(Id, Props, out AsyncOper))) {
						Res = 327791;
					}
					else {
						wclCommon.wclWinRT.IAsyncInfo AsyncInfo;
						try {
							AsyncInfo = AsyncOper as wclCommon.wclWinRT.IAsyncInfo;
						} catch {
							AsyncInfo = null;
						}
						if (AsyncInfo == null) {
							Res = 327792;
						}
						else {
							// WaitAsync blocks until the operation completes. Its code 77833 is
							// mapped to 327793; any other nonzero code is passed through and skips
							// reading the result.
							Res = wclCommon.wclWinRT.WaitAsync(AsyncInfo);
							if (Res == 77833) {
								Res = 327793;
							}
							if (Res == 0) {
								wclCommon.wclWinRT.IDeviceInformation Info;
								if (wclCommon.wclHelpers.Failed(AsyncOper.GetResults(out Info))) {
									Res = 327794;
								}
								else {
									System.IntPtr Str;
									Res = wclCommon.wclWinRT.StringToHString("System.Devices.Aep.SignalStrength", out Str);
									if (Res == 0) {
										wclCommon.wclWinRT.IHSTRINGMapView Map;
										if (wclCommon.wclHelpers.Failed(Info.get_Properties(out Map))) {
											Res = 327796;
										}
										else {
											object Value;
											// A missing or null property is reported as
											// WCL_E_BLUETOOTH_UNSUPPORTED.
											if (wclCommon.wclHelpers.Failed(Map.Lookup(Str, out Value)) || Value == null) {
												Res = soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
											}
											else {
												bool b;
												b = true;
												// A plain boxed value is converted directly. If it
												// is a COM object, or cannot fit an sbyte (200, for
												// example), b stays true and the IIntReference path
												// is tried.
												if (!Value.GetType().IsCOMObject) {
													try {
														Rssi = System.Convert.ToSByte(Value as object);
														b = false;
														Res = 0;
													} catch {
													}
												}
												if (b) {
													wclCommon.wclWinRT.IIntReference Ref;
													try {
														Ref = Value as wclCommon.wclWinRT.IIntReference;
													} catch {
														Ref = null;
													}
													if (Ref == null) {
														Res = 327782;
													}
													else {
														int i;
														if (wclCommon.wclHelpers.Failed(Ref.get_Value(out i))) {
															Res = 327782;
														}
														else {
															Rssi = System.Convert.ToSByte(i);
															Res = 0;
														}
													}
												}
											}
										}
										// The HSTRING holding the property name is deleted once
										// the lookup path finishes, whatever its outcome.
										wclCommon.wclWinRT.DeleteHString(Str);
									}
								}
							}
							// AsyncInfo is closed on every path after it has been obtained.
							AsyncInfo.Close();
						}
					}
				}
				return Res;
			}
			/// <summary>
			/// Runs on the worker thread; the reading is stored in FRssi, which ReadRssi copies out
			/// after the join.
			/// </summary>
			protected override int ReadInfo(long Address) {
				return this.InternalReadRssi(Address, out this.FRssi);
			}
			public wclMicrosoftRssiReader() : base() {
				this.FRssi = 0;
			}
			/// <summary>
			/// Returns Start's code, and sets Rssi from FRssi even when Start fails. When ReadInfo
			/// never ran, that is 0 for a fresh reader or the previous reading for a reused one.
			/// </summary>
			public int ReadRssi(long Address, out sbyte Rssi) {
				int Res;
				Res = this.Start(Address);
				Rssi = this.FRssi;
				return Res;
			}
		}
	}
}
