/*
 * Turns the scan responses of a BLED112 device into beacon-watcher messages, and runs a GATT
 * client connection over the same device. The watcher subscribes to the device's scan-response
 * event in HalStart and unsubscribes in HalStop; each response with data is posted whole, then as
 * an information message, then split into one message per advertising structure. The GATT client
 * wires device events in HalConnect, waits for the connection status handler to signal its events,
 * and fills a lazy services, characteristics and descriptors cache on first lookup. HalDisconnect
 * undoes that wiring and resets all per-connection state.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO.Ports;

using wclCommon;
using wclCommunication;
using soldeTix;

namespace soldeTix {
internal static partial class wclBled112 {
	private partial class wclBled112LeBeaconWatcher : soldeTixLeBeaconWatcherConnection {
		/// <summary>
		/// Returns null for any type that is not a service UUID list, which lets ParseCommonFrames
		/// fall through to the next parser. Otherwise it builds one message from the UUID entry
		/// that starts at Pos.
		/// </summary>
		private wclMessage ParseServiceList(long Timestamp, long Address, sbyte Rssi, uint8array Data, byte Pos, byte DataType) {
			if ((DataType == wclUUIDs.LE_GAP_AD_TYPE_SERVICES_16_MORE) ||
				(DataType == wclUUIDs.LE_GAP_AD_TYPE_SERVICES_16_ALL) ||
				(DataType == wclUUIDs.LE_GAP_AD_TYPE_SERVICES_32_MORE) ||
				(DataType == wclUUIDs.LE_GAP_AD_TYPE_SERVICES_32_ALL) ||
				(DataType == wclUUIDs.LE_GAP_AD_TYPE_SERVICES_128_MORE) ||
				(DataType == wclUUIDs.LE_GAP_AD_TYPE_SERVICES_128_ALL)) {

				Guid Uuid = wclUUIDs.Bluetooth_Base_UUID;
				byte[] _Uuid;

				switch (DataType) {
					case wclUUIDs.LE_GAP_AD_TYPE_SERVICES_16_MORE:
					case wclUUIDs.LE_GAP_AD_TYPE_SERVICES_16_ALL:
						// A 16- or 32-bit UUID overwrites the lowest bytes of the base UUID's byte
						// array; Guid.ToByteArray keeps the first field little-endian, so bytes
						// 0..3 become the low bits of that field.
						_Uuid = wclUUIDs.Bluetooth_Base_UUID.ToByteArray();
						_Uuid[0] = Data.data[Pos];
						_Uuid[1] = Data.data[Pos + 1];
						Uuid = new Guid(_Uuid);
						break;
					case wclUUIDs.LE_GAP_AD_TYPE_SERVICES_32_MORE:
					case wclUUIDs.LE_GAP_AD_TYPE_SERVICES_32_ALL:
						_Uuid = wclUUIDs.Bluetooth_Base_UUID.ToByteArray();
						_Uuid[0] = Data.data[Pos];
						_Uuid[1] = Data.data[Pos + 1];
						_Uuid[2] = Data.data[Pos + 2];
						_Uuid[3] = Data.data[Pos + 3];
						Uuid = new Guid(_Uuid);
						break;
					case wclUUIDs.LE_GAP_AD_TYPE_SERVICES_128_MORE:
					case wclUUIDs.LE_GAP_AD_TYPE_SERVICES_128_ALL:
						// The 16 bytes are read in reverse order, so the last byte of the entry
						// becomes the most significant byte of the Guid's first field and the
						// first byte becomes the last byte of the Guid.
						Uuid = new Guid(Data.data[Pos + 12] + (UInt32)(Data.data[Pos + 13] << 8) + (UInt32)(Data.data[Pos + 14] << 16) + (UInt32)(Data.data[Pos + 15] << 24),
							(UInt16)(Data.data[Pos + 10] + (Data.data[Pos + 11] << 8)),
							(UInt16)(Data.data[Pos + 8] + (Data.data[Pos + 9] << 8)),
							Data.data[Pos + 7],
							Data.data[Pos + 6],
							Data.data[Pos + 5],
							Data.data[Pos + 4],
							Data.data[Pos + 3],
							Data.data[Pos + 2],
							Data.data[Pos + 1],
							Data.data[Pos]);
						break;
				}

				return new soldeTixLeAdvertisementUuidFrameMessage(soldeTixApi.baBled112, Address, Timestamp, Rssi, Uuid);
			}
			return null;
		}

		/// <summary>
		/// Len is the structure's data length, excluding the type byte. The leading service
		/// identifier is split off and any remaining bytes go into _Data, which stays null when
		/// nothing follows the identifier. Returns null for types it does not handle.
		/// </summary>
		private wclMessage ParseServiceData(long Timestamp, long Address, sbyte Rssi, uint8array Data, byte Pos, byte DataType, byte Len) {
			wclMessage Msg = null;
			byte[] _Data;

			switch (DataType) {
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICE_DATA_16:
						UInt16 Svc16;

						// Example: Len 5 gives a 3-byte payload taken from Pos+2 to Pos+4, and the
						// identifier is read little-endian from Pos and Pos+1.
						if (Len > 2) {
							_Data = new byte[Len - 2];
							for (byte j = 2; j < Len; j++)
								_Data[j - 2] = Data.data[Pos + j];
						}
						else
							_Data = null;

						Svc16 = (UInt16)(Data.data[Pos] + (Data.data[Pos + 1] << 8));
						Msg = new soldeTixLeService16DataFrameMessage(soldeTixApi.baBled112, Address, Timestamp, Rssi, Svc16, _Data);

						break;

				case wclUUIDs.LE_GAP_AD_TYPE_SERVICE_DATA_32:
						UInt32 Svc32;

						if (Len > 4) {
							_Data = new byte[Len - 4];
							for (byte j = 4; j < Len; j++)
								_Data[j - 4] = Data.data[Pos + j];
						}
						else
							_Data = null;

						Svc32 = (UInt32)(Data.data[Pos] + (Data.data[Pos + 1] << 8) + (Data.data[Pos + 2] << 16) + (Data.data[Pos + 3] << 24));
						Msg = new soldeTixLeService32DataFrameMessage(soldeTixApi.baBled112, Address, Timestamp, Rssi, Svc32, _Data);

						break;

				case wclUUIDs.LE_GAP_AD_TYPE_SERVICE_DATA_128:
				{
						Guid _Uuid = new Guid((UInt32)(Data.data[Pos] + (Data.data[Pos + 1] << 8) + (Data.data[Pos + 2] << 16) + (Data.data[Pos + 3] << 24)),
							(UInt16)(Data.data[Pos + 4] + (Data.data[Pos + 5] << 8)),
							(UInt16)(Data.data[Pos + 6] + (Data.data[Pos + 7] << 8)),
							Data.data[Pos + 8], Data.data[Pos + 9], Data.data[Pos + 10], Data.data[Pos + 11], Data.data[Pos + 12], Data.data[Pos + 13], Data.data[Pos + 14], Data.data[Pos + 15]);

						// The 16-byte UUID is consumed first, so only bytes after offset 16 form
						// the payload.
						if (Len > 16) {
							_Data = new byte[Len - 16];
							for (byte j = 16; j < Len; j++)
								_Data[j - 16] = Data.data[Pos + j];
						}
						else
							_Data = null;

						Msg = new soldeTixLeService128DataFrameMessage(soldeTixApi.baBled112, Address, Timestamp, Rssi, _Uuid, _Data);

						break;
				}
			}

			return Msg;
		}

		/// <summary>
		/// Builds a solicitation message from the UUID at Pos only; the structure length is not
		/// passed in, so callers must have checked the minimum length. Returns null for any other
		/// type.
		/// </summary>
		private wclMessage ParseSolService(long Timestamp, long Address, sbyte Rssi, uint8array Data, byte Pos, byte DataType) {
			wclMessage Msg = null;

			switch (DataType) {
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICE_SOL_UUIDS_16:
					{
						UInt16 Svc16;

						Svc16 = (UInt16)(Data.data[Pos] + (Data.data[Pos + 1] << 8));
						Msg = new soldeTixLeServiceSol16FrameMessage(soldeTixApi.baBled112, Address, Timestamp, Rssi, Svc16);

						break;
					}

				case wclUUIDs.LE_GAP_AD_TYPE_SERVICE_SOL_UUIDS_32:
					{
						UInt32 Svc32;

						Svc32 = (UInt32)(Data.data[Pos] + (Data.data[Pos + 1] << 8) + (Data.data[Pos + 2] << 16) + (Data.data[Pos + 3] << 24));
						Msg = new soldeTixLeServiceSol32FrameMessage(soldeTixApi.baBled112, Address, Timestamp, Rssi, Svc32);

						break;
					}

				case wclUUIDs.LE_GAP_AD_TYPE_SERVICE_SOL_UUIDS_128:
					{
						Guid _Uuid = new Guid((UInt32)(Data.data[Pos] + (Data.data[Pos + 1] << 8) + (Data.data[Pos + 2] << 16) + (Data.data[Pos + 3] << 24)),
							(UInt16)(Data.data[Pos + 4] + (Data.data[Pos + 5] << 8)),
							(UInt16)(Data.data[Pos + 6] + (Data.data[Pos + 7] << 8)),
							Data.data[Pos + 8], Data.data[Pos + 9], Data.data[Pos + 10], Data.data[Pos + 11], Data.data[Pos + 12], Data.data[Pos + 13], Data.data[Pos + 14], Data.data[Pos + 15]);

						Msg = new soldeTixLeServiceSol128FrameMessage(soldeTixApi.baBled112, Address, Timestamp, Rssi, _Uuid);

						break;
					}
			}

			return Msg;
		}

		/// <summary>
		/// Minimum data length, in bytes, for the types the three service parsers read. Types those
		/// parsers do not handle return 0, so every length passes and the structure ends up as a
		/// raw frame message.
		/// </summary>
		private static byte GetMinFrameLength(byte DataType) {
			switch (DataType) {
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICES_16_MORE:
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICES_16_ALL:
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICE_DATA_16:
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICE_SOL_UUIDS_16:
					return 2;
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICES_32_MORE:
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICES_32_ALL:
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICE_DATA_32:
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICE_SOL_UUIDS_32:
					return 4;
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICES_128_MORE:
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICES_128_ALL:
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICE_DATA_128:
				case wclUUIDs.LE_GAP_AD_TYPE_SERVICE_SOL_UUIDS_128:
					return 16;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Walks the advertising data as length-type-value structures. The length byte counts the
		/// type byte plus the data, so p is the data length. Flags, names and manufacturer
		/// structures are left to other code; every other structure posts exactly one message.
		/// </summary>
		private void ParseCommonFrames(long Timestamp, long Address, sbyte Rssi, uint8array Data) {
			byte i = 0;
			byte p;

			while (i < Data.len) {
				byte l = Data.data[i];
				// A zero length byte or a structure that would run past Data.len ends the walk;
				// the remaining bytes are ignored. Example: with len 10, a length byte of 12 at
				// index 0 stops parsing at once.
				if ((l == 0) || (i + 1 + l > Data.len))
					break;

				// Example: bytes 02 01 06 give l 2, p 1 and type 0x01; i moves to 2 for the data
				// and then to 3 for the next structure.
				p = (byte)(l - 1);

				i += 1;
				byte DataType = Data.data[i];
				i += 1;

				switch (DataType) {
					case wclUUIDs.LE_GAP_AD_TYPE_FLAGS:
					case wclUUIDs.LE_GAP_AD_TYPE_LOCAL_NAME_SHORT:
					case wclUUIDs.LE_GAP_AD_TYPE_LOCAL_NAME_COMPLETE:
					case wclUUIDs.LE_GAP_AD_TYPE_MANUFACTURER:
						// Do nothing
						break;

					default:
						// When a service structure is shorter than its minimum, all three parsers
						// are skipped and the raw fallback below is used, so short input is never
						// read past its end.
						bool Valid = (p >= GetMinFrameLength(DataType));
						wclMessage Msg = null;
						if (Valid)
							Msg = ParseServiceList(Timestamp, Address, Rssi, Data, i, DataType);

						if (Msg == null) {
							if (Valid)
								Msg = ParseServiceData(Timestamp, Address, Rssi, Data, i, DataType, p);

							if (Msg == null) {
								if (Valid)
									Msg = ParseSolService(Timestamp, Address, Rssi, Data, i, DataType);

								// Fallback for unknown types and too-short service structures: the
								// data bytes are copied as-is with their type.
								if (Msg == null) {
									byte[] d = new byte[p];

									Array.Copy(Data.data, i, d, 0, p);

									Msg = new soldeTixLeAdvertisementRawFrameMessage(soldeTixApi.baBled112, Address, Timestamp, Rssi, DataType, d);
								}
							}
						}

						Receiver.Post(Msg, false);
						Msg.Release();

						break;
				}

				// i sits on the first data byte here, so adding p moves it to the next length
				// byte.
				i += p;
			}
		}

		/// <summary>
		/// Second pass over the same advertising data, reporting only manufacturer-specific
		/// structures. Each posted message carries the company identifier and the bytes after it.
		/// </summary>
		private void ParseManufacturerFrames(long Timestamp, long Address, sbyte Rssi, uint8array Data) {
			byte i = 0;
			byte p;

			while (i < Data.len) {
				byte l = Data.data[i];
				if ((l == 0) || (i + 1 + l > Data.len))
					break;

				p = (byte)(l - 1);

				i += 1;
				byte DataType = Data.data[i];
				i += 1;

				// At least two data bytes are needed for the identifier; shorter manufacturer
				// structures are skipped without a message.
				if ((DataType == wclUUIDs.LE_GAP_AD_TYPE_MANUFACTURER) && (p >= 2)) {
					UInt16 MfrID = (UInt16)((Data.data[i]) | (Data.data[i + 1] << 8));

					// p and i are both moved past the identifier, so the i += p below still lands
					// on the next structure. Example: 05 FF 4C 00 02 15 gives identifier 0x004C
					// and payload 02 15.
					p -= 2;
					i += 2;

					byte[] d = new byte[p];
					Array.Copy(Data.data, i, d, 0, p);

					wclMessage Msg = new soldeTixLeManufacturerRawFrameMessage(soldeTixApi.baBled112, Address, Timestamp, Rssi, MfrID, d);

					Receiver.Post(Msg, false);
					Msg.Release();
				}

				i += p;
			}
		}

		private void GapScanResponse(object Sender, long Address, soldeTixAddressType AddrType,
			byte BondHandle, uint8array Data, byte PacketType, sbyte Rssi) {
			// Seconds since 1970 computed from DateTime.Now, so the value is in local time, not
			// UTC. Ticks are 100 ns, so dividing by 10,000,000 gives seconds since year 1, and
			// 62135596800 is the number of seconds from year 1 to 1970.
			long Timestamp = (DateTime.Now.Ticks / 10000000) - 62135596800;

			// A response with empty data posts nothing at all.
			if (Data.len > 0) {
				byte[] d = new byte[Data.len];
				Array.Copy(Data.data, 0, d, 0, Data.len);

				wclMessage Msg = new soldeTixLeAdvertisementReceived(soldeTixApi.baBled112, Address, Timestamp, Rssi, d);

				Receiver.Post(Msg, false);
				Msg.Release();

				soldeTixLeAdvertisementType AdType = GetAdvertisementType(PacketType);
				soldeTixLeAdvertisementFlag Flags = GetFlags(Data);
				string Name = GetName(Data);

				// The information message is posted only when at least one of the type, the flags
				// or the name was recognized.
				if ((AdType != soldeTixLeAdvertisementType.atUnknown) || (Flags != soldeTixLeAdvertisementFlag.afNone) || (Name != "")) {
					Msg = new soldeTixLeAdvertisementFrameInformationMessage(soldeTixApi.baBled112, Address, Timestamp, Rssi, Name, AdType, Flags);

					Receiver.Post(Msg, false);
					Msg.Release();
				}

				// Both passes read the same data; a manufacturer structure is reported only by the
				// second pass, because the first one skips it.
				ParseCommonFrames(Timestamp, Address, Rssi, Data);
				ParseManufacturerFrames(Timestamp, Address, Rssi, Data);
			}
		}

		/// <summary>
		/// Applies the scanning mode first. The handler is attached before discovery starts, so no
		/// response is lost, and it is detached again if gap_discover fails, so a failed start
		/// leaves no subscription behind.
		/// </summary>
		protected override int HalStart() {
			int Result = ((wclBled112Radio)Radio).SetScanMode(ScanningMode);

			if (Result == wclErrors.WCL_E_SUCCESS) {
				((wclBled112Radio)Radio).Device.GapScanResponseEventHandler += GapScanResponse;
				Result = ((wclBled112Radio)Radio).Device.gap_discover(gap_discover_observation);

				if (Result != wclErrors.WCL_E_SUCCESS)
					((wclBled112Radio)Radio).Device.GapScanResponseEventHandler -= GapScanResponse;
			}

			return Result;
		}

		/// <summary>
		/// The handler stays attached when ending the procedure fails, so responses still arrive
		/// while the scan may be running.
		/// </summary>
		protected override int HalStop() {
			int Result = ((wclBled112Radio)Radio).Device.gap_end_procedure(false);
			if (Result == wclErrors.WCL_E_SUCCESS)
				((wclBled112Radio)Radio).Device.GapScanResponseEventHandler -= GapScanResponse;

			return Result;
		}

		public wclBled112LeBeaconWatcher(soldeTixRadio Radio)
			: base(Radio) {
		}
	}

	/// <summary>
	/// One cached descriptor: its attribute handle and its raw UUID bytes as the device returned
	/// them.
	/// </summary>
	private class wclBled112GattDescriptor {
		public UInt16 Attribute;
		public uint8array Uuid;

		public wclBled112GattDescriptor(UInt16 _Attribute, uint8array _Uuid) {
			Attribute = _Attribute;
			Uuid = _Uuid;
		}
	}

	/// <summary>
	/// Descriptor list of one characteristic. Cached tells "read and empty" apart from "never
	/// read"; Clear resets both so the next lookup reads again.
	/// </summary>
	private class wclBled112GattDescriptors {
		public List<wclBled112GattDescriptor> Cache;
		public bool Cached;

		public wclBled112GattDescriptors() {
			Cache = new List<wclBled112GattDescriptor>();
			Cached = false;
		}

		public void Clear() {
			Cache.Clear();
			Cached = false;
		}
	}

	/// <summary>
	/// One cached characteristic declaration, its descriptors and a cached value. The value cache
	/// is separate from the declaration and is filled only by SetValue.
	/// </summary>
	private class wclBled112GattCharacteristic {
		private byte[] FValue;
		private bool FCached;
		public wclBled112AttValue Attribute;
		public wclBled112GattDescriptors Descriptors;

		public wclBled112GattCharacteristic(wclBled112AttValue _Attribute) {
			FValue = null;
			FCached = false;
			Attribute = _Attribute;
			Descriptors = new wclBled112GattDescriptors();
		}

		public void ClearValue() {
			FValue = null;
			FCached = false;
		}

		public void SetValue(byte[] Value) {
			ClearValue();

			FValue = Value;
			FCached = true;
		}

		/// <summary>
		/// Returns whether a value was stored. A stored value can still be null when the device
		/// returned no bytes.
		/// </summary>
		public bool GetValue(out byte[] Value) {
			Value = FValue;
			return FCached;
		}
	}

	/// <summary>
	/// Same pattern as the descriptor list: Cached marks that the list was read, even when it is
	/// empty.
	/// </summary>
	private class wclBled112GattCharacteristics {
		public List<wclBled112GattCharacteristic> Cache;
		public bool Cached;

		public wclBled112GattCharacteristics() {
			Cache = new List<wclBled112GattCharacteristic>();
			Cached = false;
		}

		public void Clear() {
			Cache.Clear();
			Cached = false;
		}
	}

	private class wclBled112GattService {
		public wclBled112AttGroup Attribute;
		public wclBled112GattCharacteristics Characteristics;

		public wclBled112GattService(wclBled112AttGroup _Attribute) {
			Attribute = _Attribute;
			Characteristics = new wclBled112GattCharacteristics();
		}
	}

	/// <summary>
	/// Top level of the cache, filled by InternalReadServices and searched by FindService.
	/// </summary>
	private class wclBled112GattServices {
		public List<wclBled112GattService> Cache;
		public bool Cached;

		public wclBled112GattServices() {
			Cache = new List<wclBled112GattService>();
			Cached = false;
		}

		public void Clear() {
			Cache.Clear();
			Cached = false;
		}
	}

	private partial class wclBled112GattClientConnection : wclGattClientConnection {
		/// <summary>
		/// FConnectEvent and FParamsEvent exist only between HalConnect and HalDisconnect; both are
		/// set by ConStatusEventHandler. FConnection is 0xFF while no connection exists.
		/// </summary>
		private System.Threading.ManualResetEvent FConnectEvent;
		private System.Threading.ManualResetEvent FParamsEvent;
		private bool FConnected;
		private byte FConnection;
		private wclBled112Device FDevice;
		private UInt16 FInterval;
		private UInt16 FLatency;
		private UInt16 FLinkTimeout;
		private wclBled112GattServices FServices;
		/// <summary>
		/// Value handles whose updates are posted; it is read under FSubscriptionsCs because the
		/// device events arrive on another thread than the one that changes the list.
		/// </summary>
		private List<UInt16> FSubscriptions;
		private object FSubscriptionsCs;
		private bool FMitmEnabled;

		/// <summary>
		/// Reacts only to this connection and to value types 1, 2 and 5. The handle must be in
		/// FSubscriptions, and an empty value posts nothing.
		/// </summary>
		private void AttClientValueEventHandler(object Sender, byte Connection, UInt16 Handle, byte _Type, uint8array Value) {
			if (Connection == FConnection)
				if ((_Type == 1) ||
					(_Type == 2) ||
					(_Type == 5)) {
					wclMessage Msg = null;

					lock (FSubscriptionsCs) {
						foreach (UInt16 h in FSubscriptions)
							if (h == Handle) {
								byte[] v = null;

								if (Value.len > 0) {
									v = new byte[Value.len];
									Array.Copy(Value.data, 0, v, 0, Value.len);

									Msg = new soldeTixLeCharacteristicChangedMessage(soldeTixApi.baBled112, Handle, v);
								};

								break;
							}
					}

					if (Msg != null) {
						Receiver.Post(Msg, false);
						Msg.Release();
					}

					// Type 5 is confirmed to the device even when no message was posted, for
					// example when the handle is not subscribed.
					if (_Type == 5)
						((wclBled112Device)FDevice).attclient_indicate_confirm(FConnection);
				}
		}

		private void ConDisconnectEventHandler(object Sender, byte Connection, int Reason) {
			if (Connection == FConnection)
				NotifyClosed(Reason);
		}

		/// <summary>
		/// During connect it works as a two-step signal: the first status with both flag bits set
		/// stores the parameters and wakes HalConnect; the next parameter change wakes the
		/// parameter wait and clears FConnected. Once connected, parameter changes are reported as
		/// messages.
		/// </summary>
		private void ConStatusEventHandler(object Sender, byte Connection, long Address,
			soldeTixAddressType AddrType, byte BondHdl, UInt16 ConnInterval,
			byte Flags, UInt16 Latency, UInt16 Timeout) {
			if (Connection == FConnection) {
				if (State != wclClientState.csConnected) {
					// FConnected marks that the first step is done, so a later status is read as
					// the parameter change that HalConnect waits for.
					if (!FConnected) {
						if (((Flags & connection_connected) != 0) &&
							((Flags & 4) != 0)) {
							FInterval = ConnInterval;
							FLatency = Latency;
							FLinkTimeout = Timeout;
							FConnected = true;
							FConnectEvent.Set();
						}
					}
					else {
						if ((Flags & connection_parameters_change) != 0) {
							FInterval = ConnInterval;
							FLatency = Latency;
							FLinkTimeout = Timeout;
							FParamsEvent.Set();

							FConnected = false;
						}
					}
				}
				else {
					// Connected state: the fields are updated before posting, so a reader of the
					// message sees the new values.
					if ((Flags & connection_parameters_change) != 0) {
						FInterval = ConnInterval;
						FLatency = Latency;
						FLinkTimeout = Timeout;

						wclMessage Msg = new soldeTixLeConnectionParamsChangedMessage(soldeTixApi.baBled112);
						Receiver.Post(Msg, false);
						Msg.Release();
					}
				}
			}
		}

		/// <summary>
		/// Must run before gap_connect_direct; otherwise the first status event could arrive with
		/// no handler and HalConnect would wait until the timeout.
		/// </summary>
		private void AddHandlers() {
			FDevice.AttClientValueEventHandler += AttClientValueEventHandler;
			FDevice.ConDisconnectEventHandler += ConDisconnectEventHandler;
			FDevice.ConStatusEventHandler += ConStatusEventHandler;
		}

		private void RemoveHandlers() {
			FDevice.AttClientValueEventHandler -= AttClientValueEventHandler;
			FDevice.ConDisconnectEventHandler -= ConDisconnectEventHandler;
			FDevice.ConStatusEventHandler -= ConStatusEventHandler;
		}

		/// <summary>
		/// Reads 16 UUID bytes from Pos in reverse order, the same layout ParseServiceList uses for
		/// 128-bit service lists.
		/// </summary>
		private Guid GetLongUuid(uint8array Uuid, byte Pos) {
			return new Guid(Uuid.data[Pos + 12] + (UInt32)(Uuid.data[Pos + 13] << 8) + (UInt32)(Uuid.data[Pos + 14] << 16) + (UInt32)(Uuid.data[Pos + 15] << 24),
				(UInt16)(Uuid.data[Pos + 10] + (Uuid.data[Pos + 11] << 8)),
				(UInt16)(Uuid.data[Pos + 8] + (Uuid.data[Pos + 9] << 8)),
				Uuid.data[Pos + 7],
				Uuid.data[Pos + 6],
				Uuid.data[Pos + 5],
				Uuid.data[Pos + 4],
				Uuid.data[Pos + 3],
				Uuid.data[Pos + 2],
				Uuid.data[Pos + 1],
				Uuid.data[Pos]);
		}

		/// <summary>
		/// Little-endian 16-bit value from Pos and Pos+1.
		/// </summary>
		private UInt16 GetShortUuid(uint8array Uuid, byte Pos) {
			return (UInt16)(Uuid.data[Pos] + (Uuid.data[Pos + 1] << 8));
		}

		/// <summary>
		/// The list is cleared first, so a failed read leaves Cached false and the next lookup
		/// tries again.
		/// </summary>
		private int InternalReadCharacteristics(wclBled112GattService Service) {
			Service.Characteristics.Clear();

			uint8array Uuid = new uint8array();
			Uuid.len = 2;
			Uuid.data = new byte[2]
			{
				0x03, 0x28
			};

			int Result;
			wclBled112AttValue[] Attributes;

			Result = ((wclBled112Device)FDevice).attclient_read_by_type(FConnection, Service.Attribute.Start, Service.Attribute._End, Uuid, out Attributes);
			if (Result == wclErrors.WCL_E_SUCCESS) {
				if ((Attributes != null) && (Attributes.Length > 0))
					foreach (wclBled112AttValue Characteristic in Attributes)
						Service.Characteristics.Cache.Add(new wclBled112GattCharacteristic(Characteristic));

				Service.Characteristics.Cached = true;
			}

			return Result;
		}

		/// <summary>
		/// Descriptors are looked up in the handle range First..Last, which FindCharacteristic
		/// derives; on failure Cached stays false.
		/// </summary>
		private int InternalReadDescriptors(wclBled112GattCharacteristic Characteristic, UInt16 First, UInt16 Last) {
			Characteristic.Descriptors.Clear();

			int Result;
			wclBled112AttInfo[] Items;

			Result = ((wclBled112Device)FDevice).attclient_find_information(FConnection, First, Last, out Items);
			if (Result == wclErrors.WCL_E_SUCCESS) {
				if ((Items != null) && (Items.Length > 0))
					foreach (wclBled112AttInfo Item in Items)
						Characteristic.Descriptors.Cache.Add(new wclBled112GattDescriptor(Item.Handle, Item.Uuid));

				Characteristic.Descriptors.Cached = true;
			}

			return Result;
		}

		/// <summary>
		/// Searches all handles, 0x0001 to 0xFFFF, for groups; each group becomes one cached
		/// service with an empty characteristic cache.
		/// </summary>
		private int InternalReadServices() {
			FServices.Clear();

			uint8array Uuid = new uint8array();
			Uuid.len = 2;
			Uuid.data = new byte[2]
			{
				0x00, 0x28
			};

			int Result;
			wclBled112AttGroup[] Groups;

			Result = ((wclBled112Device)FDevice).attclient_read_by_group_type(FConnection, 0x0001, 0xFFFF, Uuid, out Groups);
			if (Result == wclErrors.WCL_E_SUCCESS) {
				if ((Groups != null) && (Groups.Length > 0))
					foreach (wclBled112AttGroup Group in Groups)
						FServices.Cache.Add(new wclBled112GattService(Group));

				FServices.Cached = true;
			}

			return Result;
		}

		/// <summary>
		/// Finds a characteristic by declaration handle inside the service whose start handle is
		/// SvcHandle, reading services and characteristics on first use. Last is the last handle
		/// that belongs to it, for descriptor lookup. Returns 331785 when the characteristic is
		/// missing.
		/// </summary>
		private int FindCharacteristic(UInt16 SvcHandle, UInt16 Handle,	out wclBled112GattCharacteristic Characteristic, out UInt16 Last) {
			Characteristic = null;
			Last = 0xFFFF;

			wclBled112GattService Service;
			int Result = FindService(SvcHandle, out Service);
			if (Result == wclErrors.WCL_E_SUCCESS) {
				wclBled112GattCharacteristics Items = Service.Characteristics;
				// Items points at the same object InternalReadCharacteristics fills, so the search
				// below sees the fresh list.
				if (!Items.Cached)
					Result = InternalReadCharacteristics(Service);

				if (Result == wclErrors.WCL_E_SUCCESS) {
					if (Items.Cache.Count > 0) {
						for (int i = 0; i < Items.Cache.Count; i++) {
							wclBled112GattCharacteristic ch = Items.Cache[i];
							if (ch.Attribute.Handle == Handle) {
								Characteristic = ch;
								// Example: characteristics at 0x0010 and 0x0014 in a service
								// ending at 0x001F give Last 0x0013 for the first and 0x001F for
								// the second.
								if (i == Items.Cache.Count - 1)
									Last = Service.Attribute._End;
								else {
									ch = Items.Cache[i + 1];
									Last = (UInt16)(ch.Attribute.Handle - 1);
								}

								break;
							}
						}
					}

					if (Characteristic == null)
						Result = 331785;
				}
			}

			return Result;
		}

		/// <summary>
		/// Services are matched by start handle only; a handle inside a service but not at its
		/// start is not found and yields 331785.
		/// </summary>
		private int FindService(UInt16 Handle, out wclBled112GattService Service) {
			Service = null;

			int Result;
			if (!FServices.Cached)
				Result = InternalReadServices();
			else
				Result = wclErrors.WCL_E_SUCCESS;

			if (Result == wclErrors.WCL_E_SUCCESS) {
				if (FServices.Cache.Count > 0) {
					for (int i = 0; i < FServices.Cache.Count; i++) {
						wclBled112GattService sv = FServices.Cache[i];
						if (sv.Attribute.Start == Handle) {
							Service = sv;
							break;
						}
					}
				}

				if (Service == null)
					Result = 331785;
			}

			return Result;
		}

		/// <summary>
		/// Sends the value with prepared writes in pieces of at most 18 bytes, each at its offset
		/// p, then one execute. An empty value sends no pieces and only the execute.
		/// </summary>
		private int ExecuteLongWrite(wclGattCharacteristic Characteristic, byte[] Value) {
			int Result = wclErrors.WCL_E_SUCCESS;

			uint8array Data = new uint8array();
			UInt16 p = 0;
			while (p < Value.Length) {
				byte len;

				// Example: 40 bytes go out as 18 at offset 0, 18 at offset 18 and 4 at offset 36.
				if ((p + 20 - 2) > Value.Length)
					len = (byte)(Value.Length - p);
				else
					len = 18;

				Data.len = len;
				Data.data = new byte[len];
				Array.Copy(Value, p, Data.data, 0, len);

				Result = ((wclBled112Device)FDevice).attclient_prepare_write(FConnection, Characteristic.ValueHandle, p, Data);
				if (Result != wclErrors.WCL_E_SUCCESS)
					break;

				p += len;
			}

			// On failure the execute is sent with false and its result is dropped, so the first
			// failing prepare result is returned.
			if (Result == wclErrors.WCL_E_SUCCESS)
				Result = ((wclBled112Device)FDevice).attclient_execute_write(FConnection, true);
			else
				((wclBled112Device)FDevice).attclient_execute_write(FConnection, false);

			return Result;
		}

		/// <summary>
		/// A null value is sent with length 0.
		/// </summary>
		private int ExecuteShortWrite(wclGattCharacteristic Characteristic, byte[] Value) {
			uint8array Data = new uint8array();
			
			if (Value == null)
				Data.len = 0;
			else
				Data.len = (byte)Value.Length;

			Data.data = Value;

			// Write-without-response characteristics get a write command; all others get a write
			// that waits for the device's answer.
			if (Characteristic.IsWritableWithoutResponse)
				return (int)((wclBled112Device)FDevice).attclient_write_command(FConnection, Characteristic.ValueHandle, Data);
			else
				return (int)((wclBled112Device)FDevice).attclient_attribute_write(FConnection, Characteristic.ValueHandle, Data);
		}

		/// <summary>
		/// Asks the radio for the MITM and IO capability settings for this address. Any of the
		/// three "required" MITM options turns on FMitmEnabled, which later forces encryption in
		/// HalConnect and limits plain reads.
		/// </summary>
		protected override int PrepareForConnection() {
			soldeTixMitmProtection MitmProtection;
			soldeTixIoCapability IoCapability;

			((wclBled112Radio)Radio).IoCapabilityRequest(Address, out MitmProtection, out IoCapability);
			FMitmEnabled = (MitmProtection == soldeTixMitmProtection.mitmProtectionRequired) ||
				(MitmProtection == soldeTixMitmProtection.mitmProtectionRequiredBonding) ||
				(MitmProtection == soldeTixMitmProtection.mitmProtectionRequiredGeneralBonding);

			return ((wclBled112Device)FDevice).sm_set_parameters(FMitmEnabled, 7, IoCapability);
		}

		/// <summary>
		/// The parameter notice follows the base connect notice, and only on success.
		/// </summary>
		protected override void DoConnect(int Error) {
			base.DoConnect(Error);

			// Notify required parameters only on successful connection
			if (Error == wclErrors.WCL_E_SUCCESS)
				DoConnectionParamsChanged();
		}

		/// <summary>
		/// Checks run in order: free connection slots, a known LE address type and no existing
		/// connection; each failure returns its own code before anything is created.
		/// </summary>
		protected override int HalConnect(IntPtr Event) {
			if (((wclBled112Radio)Radio).MaxConnections == 0)
				return 339981;

			soldeTixAddressType ah = ((wclBled112Radio)Radio).GetAddrType(Address);
			if (ah == soldeTixAddressType.atUnspecified)
				return 331864;

			if (ah == soldeTixAddressType.atClassic)
				return 331868;

			bool ConnStatus = false;
			int Result = Radio.GetRemoteConnectedStatus(Address, out ConnStatus);
			if (Result != wclErrors.WCL_E_SUCCESS)
				return Result;

			if (ConnStatus)
				return 327728;

			// Event creation failures are caught and turned into 331836, so the method returns an
			// error code instead of throwing.
			try {
				FConnectEvent = new System.Threading.ManualResetEvent(false);
			}
			catch {
				FConnectEvent = null;
			}

			if (FConnectEvent == null)
				return 331836;

			try {
				FParamsEvent = new System.Threading.ManualResetEvent(false);
			}
			catch {
				FParamsEvent = null;
			}

			if (FParamsEvent == null) {
				Result = 331836;
			}
			else {
				FServices = new wclBled112GattServices();

				// Handlers and a fresh service cache are set up before connecting; every failure
				// path below removes them again.
				AddHandlers();

				// FConnection receives the device's handle for this link, which every handler uses
				// to filter events.
				Result = ((wclBled112Device)FDevice).gap_connect_direct(Address, ah, 20, 40, 960, 0, out FConnection);
				if (Result == wclErrors.WCL_E_SUCCESS) {
					((wclBled112Radio)Radio).AddPendingConnection(FConnection);

					{
						IntPtr[] WaitHandles = new IntPtr[] {
							FConnectEvent.SafeWaitHandle.DangerousGetHandle(),
							Event
						};
						// Waits for the connect signal or the caller's Event up to Timeout.
						// WAIT_TIMEOUT (258) maps to 331795; the caller's Event or any other
						// result maps to 331962.
						UInt32 Res = wclCommon.wclWinAPI.WaitForMultipleObjects(2, WaitHandles, false, Timeout);

						if (Res == wclCommon.wclWinAPI.WAIT_OBJECT_0) {
							if (FMitmEnabled)
								Result = ((wclBled112Device)FDevice).sm_encrypt_start(FConnection, true);

							if (Result == wclErrors.WCL_E_SUCCESS) {
								// The parameter wait is capped at 5000 ms and its outcome is not
								// checked, so a missing parameter event only delays the connect.
								FParamsEvent.WaitOne(5000);

								Result = base.HalConnect(Event);
							}
						}
						else
							if (Res == 258)
								Result = 331795;
							else
								Result = 331962;
					}

					// After a failed attempt the link is dropped, the procedure ended and
					// discovery restarted, and FConnection is reset to 0xFF so stray events no
					// longer match.
					if (Result != wclErrors.WCL_E_SUCCESS) {
						((wclBled112Radio)Radio).RemovePendingConnection(FConnection);

						((wclBled112Device)FDevice).connection_disconnect(FConnection);
						((wclBled112Device)FDevice).gap_end_procedure();
						((wclBled112Device)FDevice).gap_discover_restart(gap_discover_observation);

						FConnection = 0xFF;
					}
				}

				// Cleanup is in reverse order of setup; FConnectEvent is closed last, since it was
				// created first.
				if (Result != wclErrors.WCL_E_SUCCESS) {
					RemoveHandlers();
					FServices = null;
					if (Result != wclErrors.WCL_E_SUCCESS) {
						FParamsEvent.Close();
						FParamsEvent = null;
					}
				}
			}

			if (Result != wclErrors.WCL_E_SUCCESS) {
				FConnectEvent.Close();
				FConnectEvent = null;
			}

			return Result;
		}

		/// <summary>
		/// Tears down in the same steps HalConnect set up and resets every per-connection field, so
		/// a later HalConnect starts from a clean state. Always returns success, whatever the
		/// device calls report.
		/// </summary>
		protected override int HalDisconnect() {
			base.HalDisconnect();

			((wclBled112Device)FDevice).connection_disconnect(FConnection);

			RemoveHandlers();

			FConnectEvent.Close();
			FConnectEvent = null;
			FParamsEvent.Close();
			FParamsEvent = null;

			// FConnected must be false here, or the next connect would read its first status event
			// as a parameter change.
			FConnected = false;
			((wclBled112Radio)Radio).RemovePendingConnection(FConnection);
			FConnection = 0xFF;
			FServices = null;
			lock (FSubscriptionsCs)
				FSubscriptions.Clear();
			FInterval = 0;
			FLatency = 0;
			FLinkTimeout = 0;

			return wclErrors.WCL_E_SUCCESS;
		}

		/// <summary>
		/// Returns characteristics from the cache unless goReadFromDevice is given or the cache is
		/// empty. Characteristics stays null when the service has none, while the result is still
		/// success.
		/// </summary>
		protected override int HalReadCharacteristics(wclGattService Service, wclGattOperationFlag Flag, out wclGattCharacteristic[] Characteristics) {
			Characteristics = null;

			wclBled112GattService Svc;
			int Result = FindService(Service.Handle, out Svc);
			if (Result == wclErrors.WCL_E_SUCCESS) {
				// Svc is null only when Result already failed, so the check below keeps it from
				// being used.
				if ((Flag == wclGattOperationFlag.goReadFromDevice) || (!Svc.Characteristics.Cached))
					Result = InternalReadCharacteristics(Svc);
				else
					Result = wclErrors.WCL_E_SUCCESS;
			}

			if (Result == wclErrors.WCL_E_SUCCESS) {
				List<wclBled112GattCharacteristic> Items = Svc.Characteristics.Cache;
				if (Items.Count > 0) {
					Characteristics = new wclGattCharacteristic[Items.Count];

					for (int i = 0; i < Items.Count; i++) {
						wclBled112AttValue Attribute = Items[i].Attribute;
						Characteristics[i].ServiceHandle = Service.Handle;
						Characteristics[i].Handle = Attribute.Handle;
						// Declaration value layout: byte 0 holds the properties, bytes 1 and 2 the
						// little-endian value handle, and the UUID starts at byte 3.
						Characteristics[i].ValueHandle = (UInt16)(Attribute.Value.data[1] + (Attribute.Value.data[2] << 8));

						byte p = Attribute.Value.data[0];

						Characteristics[i].IsBroadcastable = (p & soldeTixData.GATT_CHARACTERISTIC_BROADCAST) != 0;
						Characteristics[i].IsReadable = (p & soldeTixData.GATT_CHARACTERISTIC_READ) != 0;
						Characteristics[i].IsWritableWithoutResponse = (p & soldeTixData.GATT_CHARACTERISTIC_WRITE_NORESPONSE) != 0;
						Characteristics[i].IsWritable = (p & soldeTixData.GATT_CHARACTERISTIC_WRITE) != 0;
						Characteristics[i].IsNotifiable = (p & soldeTixData.GATT_CHARACTERISTIC_NOTIFY) != 0;
						Characteristics[i].IsIndicatable = (p & soldeTixData.GATT_CHARACTERISTIC_INDICATE) != 0;

						Characteristics[i].IsSignedWritable = (p & soldeTixData.GATT_CHARACTERISTIC_AUTHENTICATED_SIGNED_WRITES) != 0;
						Characteristics[i].HasExtendedProperties = (p & soldeTixData.GATT_CHARACTERISTIC_EXTENDED_PROPERTIES) != 0;

						// Five bytes means a 16-bit UUID; any other length is read as a 16-byte
						// UUID. Example: 0A 0E 00 29 2A gives properties 0x0A, value handle 0x000E
						// and short UUID 0x2A29.
						Characteristics[i].Uuid.IsShortUuid = (Attribute.Value.len == 5);
						if (Characteristics[i].Uuid.IsShortUuid)
							Characteristics[i].Uuid.ShortUuid = GetShortUuid(Attribute.Value, 3);
						else
							Characteristics[i].Uuid.LongUuid = GetLongUuid(Attribute.Value, 3);
					}
				}
			}

			return Result;
		}

		/// <summary>
		/// Serves the cached value unless goReadFromDevice is given; otherwise it performs a long
		/// read and joins the returned pieces in order.
		/// </summary>
		protected override int HalReadCharacteristicValue(wclGattCharacteristic Characteristic, wclGattOperationFlag Flag, wclGattProtectionLevel Protection, out byte[] Value) {
			Value = null;

			// With MITM on, plNone and plAuthentication are rejected with 331780 before any
			// lookup.
			if (FMitmEnabled) {
				if ((Protection == wclGattProtectionLevel.plNone) || (Protection == wclGattProtectionLevel.plAuthentication))
					return 331780;
			}

			wclBled112GattCharacteristic Ch;
			UInt16 Last;
			int Result = FindCharacteristic(Characteristic.ServiceHandle, Characteristic.Handle, out Ch, out Last);
			if (Result == wclErrors.WCL_E_SUCCESS) {
				bool Cached = false;

				// Read from cache
				if (Flag != wclGattOperationFlag.goReadFromDevice)
					Cached = Ch.GetValue(out Value);

				// Example: pieces of 22 and 5 bytes produce one 27-byte Value; empty pieces are
				// skipped in the copy.
				if (!Cached) {
					// Read from device
					wclBled112AttValue[] Items;
					Result = ((wclBled112Device)FDevice).attclient_read_long(FConnection, Characteristic.ValueHandle, out Items);
					if (Result == wclErrors.WCL_E_SUCCESS) {
						if ((Items != null) && (Items.Length > 0)) {
							UInt32 Len = 0;

							for (int i = 0; i < Items.Length; i++)
								Len += Items[i].Value.len;

							if (Len > 0) {
								Value = new byte[Len];

								Len = 0;
								for (int i = 0; i < Items.Length; i++) {
									if (Items[i].Value.len > 0) {
										Array.Copy(Items[i].Value.data, 0, Value, Len, Items[i].Value.len);
										Len += Items[i].Value.len;
									}
								}
							}
						}

						// The value is cached even when it is null, so an empty read is served
						// from the cache next time.
						Ch.SetValue(Value);
					}
				}
			}

			return Result;
		}
	}
}
}
