/*
 * Wraps WinRT GATT service and characteristic objects behind blocking calls that return integer
 * error codes. Each query starts a WinRT async operation, blocks in WinRT.WaitAsync, then turns
 * the wait result, the operation's error code and the GattCommunicationStatus into one code. The
 * service wrapper builds lists of characteristic wrappers and included-service wrappers on first
 * need and keeps them until a read from the device is forced; lookups by handle search these lists
 * and then recurse through included services. The characteristic wrapper reads, writes and
 * subscribes to values and keeps its own descriptor list, and Destroy tears down the children
 * before closing the wrapped WinRT object. Two COM-visible device event handlers post disconnect
 * and connection-parameter messages to the shared message receiver.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using wclCommon;
using static wclCommon.wclWinRT;

namespace soldeTix
{

  internal static partial class wclMicrosoft {

		// Some private WinRT wrappers
		private partial class wclWrtGattCharacteristic {

			/// <summary>
			/// Fills FDescriptors and returns an error code. With any flag other than
			/// goReadFromDevice, a non-empty list is reused without a query, but an empty list is
			/// always queried again. The flag also picks the call: goNone uses the overload without
			/// a cache mode, goReadFromDevice asks for uncached data, and any other flag asks for
			/// cached data.
			/// </summary>
			private int DoReadDescriptors(wclGattOperationFlag Flag) {
				if ((Flag != wclGattOperationFlag.goReadFromDevice) && (FDescriptors.Count > 0)) {
					return wclErrors.WCL_E_SUCCESS;
				}
				// The old wrappers are cleared before the interface check, so on every later
				// failure path the list is left empty rather than stale.
				ClearDescriptors();
				IGattCharacteristic3 Characteristic;
				// The descriptor query lives on IGattCharacteristic3, so a characteristic that
				// does not expose it ends here with a numeric code and no device traffic.
				try {
					Characteristic = FCharacteristic as IGattCharacteristic3;
				} catch {
				  Characteristic = null;
				}
				if (Characteristic == null) {
					return 331871;
				}
				int Result;
				IGattDescriptorsAsyncOperation Operation;
				BluetoothCacheMode Mode;
				if (Flag == wclGattOperationFlag.goReadFromDevice) {
					Mode = BluetoothCacheMode.BluetoothCacheMode_Uncached;
				} else {
					Mode = BluetoothCacheMode.BluetoothCacheMode_Cached;
				}
				if (Flag == wclGattOperationFlag.goNone) {
					Result = Characteristic.GetDescriptorsAsync(out Operation);
				} else {
					Result = Characteristic.GetDescriptorsWithCacheModeAsync(Mode, out Operation);
				}
				// A failed start returns before Info exists, so there is no async object to close
				// on this path.
				if (wclHelpers.Failed(Result)) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_START_OPERATION;
				}
				IAsyncInfo Info;
				try {
					Info = Operation as IAsyncInfo;
				} catch {
					Info = null;
				}
				if (Info == null) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_INTERNAL;
				}
				// WaitAsync blocks until the operation ends. On a non-success wait, the
				// operation's own error code replaces Res only when it can be read and is itself a
				// failure HRESULT; otherwise the wait result is returned as is.
				int Res = wclWinRT.WaitAsync(Info);
				if (Res != wclErrors.WCL_E_SUCCESS) {
					if (wclHelpers.Succeeded(Info.get_ErrorCode(out Result)) && wclHelpers.Failed(Result)) {
						Res = wclMsDecodeAttErrorCode(Result);
					}
				} else {
					IGattDescriptorsResult Results;
					Result = Operation.GetResults(out Results);
					if (wclHelpers.Failed(Result)) {
						Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_READ_BUFFER;
					} else {
						GattCommunicationStatus Status;
						Result = Results.get_Status(out Status);
						if (wclHelpers.Failed(Result)) {
							Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_READ_BUFFER;
						} else {
							Res = wclMsDecodeCommunicationStatus(Status);
							// A generic GATT protocol error is replaced by the more specific code
							// that wclMsGetProtocolError takes from the result object.
							if (Res == wclErrors.WCL_E_BLUETOOTH_LE_GATT_PROTOCOL_ERROR) {
								Res = wclMsGetProtocolError(Results);
							}
							if (Res == wclErrors.WCL_E_SUCCESS) {
								IGattDescriptorVectorView Descriptors;
								Result = Results.get_Descriptors(out Descriptors);
								if (wclHelpers.Failed(Result)) {
									Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_READ_BUFFER;
								} else if (Descriptors != null) {
									uint Size;
									Result = Descriptors.get_Size(out Size);
									if (wclHelpers.Failed(Result)) {
										Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_GET_DESCRIPTORS_COUNT;
									} else {
										if (Size > 0) {
											// Entries whose GetAt fails are skipped without
											// changing Res, so the list can be shorter than Size.
											// For example, with Size 3 and a failure at index 1,
											// two wrappers are added and the call still succeeds.
											for (uint i = 0; i < Size; ++i) {
												IGattDescriptor Desc;
												Result = Descriptors.GetAt(i, out Desc);
												if (wclHelpers.Succeeded(Result)) {
													// Each descriptor wrapper gets the parent
													// characteristic along with the descriptor
													// interface.
													wclWrtGattDescriptor Descriptor = new wclWrtGattDescriptor(FCharacteristic, Desc);
													FDescriptors.Add(Descriptor);
												}
											}
										}
										Res = wclErrors.WCL_E_SUCCESS;
									}
								} else {
									// A null descriptor vector counts as success with an empty
									// list, so the next call with a non-read flag will query
									// again.
									Res = wclErrors.WCL_E_SUCCESS;
								}
							}
						}
					}
				}
				// Every path that got past the Info check closes the async object here. The early
				// returns above run before Info exists.
				Info.Close();
				return Res;
			}

			/// <summary>
			/// All three arguments are required and a null one throws at once. FReceiver is later
			/// given to value-changed handlers, FService feeds the service handle in Get, and a
			/// zero token marks the wrapper as not subscribed.
			/// </summary>
			public wclWrtGattCharacteristic(wclMessageReceiver Receiver, IGattDeviceService Service, IGattCharacteristic Characteristic) {
				if (Receiver == null) {
					throw new wclECritical("Receiver parameter is NULL!");
				}
				if (Service == null) {
					throw new wclECritical("Service parameter is NULL!");
				}
				if (Characteristic == null) {
					throw new wclECritical("Characteristic parameter is NULL!");
				}
				FService = Service;
				FCharacteristic = Characteristic;
				FReceiver = Receiver;
				FDescriptors = new List<wclWrtGattDescriptor>();
				FToken.value = 0;
			}

			/// <summary>
			/// Unsubscribe runs first because it needs FCharacteristic and the token. The
			/// descriptor wrappers are cleared next, and only then is the characteristic closed,
			/// when it exposes IClosable. FDescriptors and the interface fields are set to null, so
			/// the wrapper cannot be used again after this call.
			/// </summary>
			public void Destroy() {
				Unsubscribe();
				ClearDescriptors();
				FDescriptors = null;
				wclWinRT.IClosable Closable;
				try {
					Closable = FCharacteristic as wclWinRT.IClosable;
				} catch {
					Closable = null;
				}
				if (Closable != null) {
					Closable.Close();
				}
				FCharacteristic = null;
				FService = null;
			}

			/// <summary>
			/// Reads the handle, UUID and property bits from WinRT and stops at the first failing
			/// getter. The out value is assigned only after every getter succeeds, so on failure
			/// the caller gets a freshly constructed, unfilled object.
			/// </summary>
			public int Get(out wclGattCharacteristic Characteristic) {
				Characteristic = new wclGattCharacteristic();

				ushort ServiceHandle = 0;
				// The service handle comes from the owning service passed to the constructor, not
				// from the characteristic.
				if (wclHelpers.Failed(FService.get_AttributeHandle(out ServiceHandle))) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_GET_ATTRIBUTE_HANDLE;
				}
				ushort Handle = 0;
				if (wclHelpers.Failed(FCharacteristic.get_AttributeHandle(out Handle))) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_GET_CHARACTERISTIC_HANDLE;
				}
				Guid AttributeUuid = Guid.Empty;
				if (wclHelpers.Failed(FCharacteristic.get_Uuid(out AttributeUuid))) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_GET_CHARACTERISTIC_UUID;
				}
				GattCharacteristicProperties Properties = GattCharacteristicProperties.GattCharacteristicProperties_None;
				if (wclHelpers.Failed(FCharacteristic.get_CharacteristicProperties(out Properties))) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_GET_CHARACTERISTIC_PROPS;
				}

				Characteristic.ServiceHandle = ServiceHandle;
				Characteristic.Handle = Handle;
				// The value handle is taken as the characteristic handle plus one, so handle
				// 0x0010 gives 0x0011. The ushort cast wraps, so 0xFFFF gives 0.
				Characteristic.ValueHandle = (ushort)(Handle + 1);
				Characteristic.Uuid = wclWrtGattGuidToUuid(AttributeUuid);
				// Each boolean tests one bit of the WinRT property flags. For example, Read |
				// Notify sets only IsReadable and IsNotifiable.
				Characteristic.IsBroadcastable = ((Properties & GattCharacteristicProperties.GattCharacteristicProperties_Broadcast) != 0);
				Characteristic.IsReadable = ((Properties & GattCharacteristicProperties.GattCharacteristicProperties_Read) != 0);
				Characteristic.IsWritable = ((Properties & GattCharacteristicProperties.GattCharacteristicProperties_Write) != 0);
				Characteristic.IsWritableWithoutResponse = ((Properties & GattCharacteristicProperties.GattCharacteristicProperties_WriteWithoutResponse) != 0);
				Characteristic.IsSignedWritable = ((Properties & GattCharacteristicProperties.GattCharacteristicProperties_AuthenticatedSignedWrites) != 0);
				Characteristic.IsNotifiable = ((Properties & GattCharacteristicProperties.GattCharacteristicProperties_Notify) != 0);
				Characteristic.IsIndicatable = ((Properties & GattCharacteristicProperties.GattCharacteristicProperties_Indicate) != 0);
				Characteristic.HasExtendedProperties = ((Properties & GattCharacteristicProperties.GattCharacteristicProperties_ExtendedProperties) != 0);

				return wclErrors.WCL_E_SUCCESS;
			}

			/// <summary>
			/// Sets the protection level on the characteristic before the read. The level stays set
			/// on the WinRT object for later operations. The cache-mode choice follows the same
			/// rules as DoReadDescriptors.
			/// </summary>
			public int ReadValue(wclGattOperationFlag Flag, wclGattProtectionLevel Protection, out byte[] Value) {
				Value = null;
				int Result = FCharacteristic.put_ProtectionLevel(wclWrtGattConvertProtection(Protection));
				if (wclHelpers.Failed(Result)) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_SET_PROTECTION_LEVEL;
				}
				BluetoothCacheMode Mode;
				if (Flag == wclGattOperationFlag.goReadFromDevice) {
					Mode = BluetoothCacheMode.BluetoothCacheMode_Uncached;
				} else {
					Mode = BluetoothCacheMode.BluetoothCacheMode_Cached;
				}
				IGattReadAsyncOperation Operation;
				if (Flag == wclGattOperationFlag.goNone) {
					Result = FCharacteristic.ReadValueAsync(out Operation);
				} else {
					Result = FCharacteristic.ReadValueWithCacheModeAsync(Mode, out Operation);
				}
				if (wclHelpers.Failed(Result)) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_START_OPERATION;
				}
				IAsyncInfo Info;
				try {
					Info = Operation as IAsyncInfo;
				} catch {
					Info = null;
				}
				if (Info == null) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_INTERNAL;
				}
				// The error handling after the wait matches the descriptor query: the decoded
				// operation error code takes over only when the wait fails.
				int Res = wclWinRT.WaitAsync(Info);
				if (Res != wclErrors.WCL_E_SUCCESS) {
					if (wclHelpers.Succeeded(Info.get_ErrorCode(out Result)) && wclHelpers.Failed(Result)) {
						Res = wclMsDecodeAttErrorCode(Result);
					}
				} else {
					IGattReadResult Results;
					Result = Operation.GetResults(out Results);
					if (wclHelpers.Failed(Result)) {
						Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_READ_BUFFER;
					} else {
						GattCommunicationStatus Status;
						Result = Results.get_Status(out Status);
						if (wclHelpers.Failed(Result)) {
							Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_READ_BUFFER;
						} else {
							Res = wclMsDecodeCommunicationStatus(Status);
							if (Res == wclErrors.WCL_E_BLUETOOTH_LE_GATT_PROTOCOL_ERROR) {
								Res = wclMsGetProtocolError(Results);
							}
							if (Res == wclErrors.WCL_E_SUCCESS) {
								// Value stays null while Res stays success when the buffer is
								// null, its length is 0, or its byte pointer is zero. Callers must
								// therefore treat a null Value as an empty read, not as an error.
								IBuffer Buffer;
								Result = Results.get_Value(out Buffer);
								if (wclHelpers.Failed(Result)) {
									Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_GET_READ_VALUE;
								} else if (Buffer != null) {
									uint Size;
									Result = Buffer.get_Length(out Size);
									if (wclHelpers.Failed(Result)) {
										Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_GET_READ_LENGTH;
									} else if (Size > 0) {
										// Getting the raw bytes needs the IBufferByteAccess
										// interface. When the cast fails, Res becomes the numeric
										// code on the next branch and no value is copied.
										IBufferByteAccess Access;
										try {
											Access = Buffer as IBufferByteAccess;
										} catch {
											Access = null;
										}
										if (Access == null) {
											Res = 331898;
										} else {
											IntPtr Ptr;
											Result = Access.Buffer(out Ptr);
											if (wclHelpers.Failed(Result)) {
												Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_GET_READ_BUFFER;
											} else if (Ptr != IntPtr.Zero) {
												// Copies exactly Size bytes out of the native buffer
												// into a new managed array. The length is cast to
												// int for Marshal.Copy.
												Value = new byte[Size];
												Marshal.Copy(Ptr, Value, 0, (int)Size);
											}
										}
									}
								}
							}
						}
					}
				}
				Info.Close();
				return Res;
			}

			/// <summary>
			/// Sets the protection level, copies Value into a WinRT buffer through a DataWriter,
			/// then writes the buffer with or without response and waits for the operation. If the
			/// DataWriter cannot be created, its creation error is returned unchanged.
			/// </summary>
			public int WriteValue(wclGattProtectionLevel Protection, bool WithoutResponse, byte[] Value) {
				int Result = FCharacteristic.put_ProtectionLevel(wclWrtGattConvertProtection(Protection));
				if (wclHelpers.Failed(Result)) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_SET_PROTECTION_LEVEL;
				}
				IInspectable Writer;
				int Res = wclWinRT.CreateInstance("Windows.Storage.Streams.DataWriter", typeof(IDataWriter).GUID, out Writer);
				if (Res == wclErrors.WCL_E_SUCCESS) {
					IDataWriter DW = Writer as IDataWriter;
					// A null Value is written as zero bytes, with WriteBytes given a size of 0.
					uint Size = (Value != null) ? (uint)Value.Length : 0;
					Result = DW.WriteBytes(Size, Value);
					if (wclHelpers.Failed(Result)) {
						Res = wclErrors.WCL_E_OUT_OF_MEMORY;
					} else {
						IBuffer Buffer;
						// DetachBuffer hands the written bytes over as an IBuffer, which is what
						// WriteValueWithOptionAsync takes.
						Result = DW.DetachBuffer(out Buffer);
						if (wclHelpers.Failed(Result)) {
							Res = 77834;
						} else {
							GattWriteOption Option;
							if (WithoutResponse) {
								Option = GattWriteOption.GattWriteOption_WriteWithoutResponse;
							} else {
								Option = GattWriteOption.GattWriteOption_WriteWithResponse;
							}
							IGattCommunicationStatusAsyncOperation Operation;
							Result = FCharacteristic.WriteValueWithOptionAsync(Buffer, Option, out Operation);
							if (wclHelpers.Failed(Result)) {
								Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_START_OPERATION;
							} else {
								IAsyncInfo Info;
								try {
									Info = Operation as IAsyncInfo;
								} catch {
									Info = null;
								}
								if (Info == null) {
									Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_INTERNAL;
								} else {
									// Unlike the read paths, the close below runs only when Info
									// was obtained. Every failure before it returns Res without an
									// async object to close.
									Res = wclWinRT.WaitAsync(Info);
									if (Res != wclErrors.WCL_E_SUCCESS) {
										if (wclHelpers.Succeeded(Info.get_ErrorCode(out Result)) && wclHelpers.Failed(Result)) {
											Res = wclMsDecodeAttErrorCode(Result);
											// When the decoded code equals 65536, it is remapped
											// by write mode: a write without response reports data
											// too long, and a write with response reports invalid
											// data.
											if (Res == 65536) {
												if (WithoutResponse) {
													Res = wclErrors.WCL_E_BLUETOOTH_LE_DATA_TOO_LONG;
												} else {
													Res = wclErrors.WCL_E_BLUETOOTH_LE_INVALID_DATA;
												}
											}
										}
									} else {
										GattCommunicationStatus Status;
										// For a write, GetResults gives the communication status
										// directly. A protocol error status is therefore returned
										// as decoded, with no extra protocol-error lookup.
										Result = Operation.GetResults(out Status);
										if (wclHelpers.Failed(Result)) {
											Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_READ_BUFFER;
										} else {
											Res = wclMsDecodeCommunicationStatus(Status);
										}
									}
									Info.Close();
								}
							}
						}
					}
				}
				return Res;
			}

			/// <summary>
			/// A non-zero token means a handler is already registered, so a second call returns
			/// already-subscribed instead of adding a duplicate. Each successful call registers a
			/// new handler bound to FReceiver and stores the WinRT registration token in FToken.
			/// </summary>
			public int Subscribe() {
				if (FToken.value != 0L) {
					return wclErrors.WCL_E_BLUETOOTH_LE_ALREADY_SUBSCRIBED;
				}
				wclWrtGattCharacteristicValueChangedHandler Handler = new wclWrtGattCharacteristicValueChangedHandler(FReceiver);
				if (wclHelpers.Failed(FCharacteristic.add_ValueChanged(Handler, out FToken))) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_SUBSCRIBE;
				}
				return wclErrors.WCL_E_SUCCESS;
			}

			/// <summary>
			/// Returns not-subscribed when no token is held. The result of remove_ValueChanged is
			/// ignored and the token is always reset to zero, so Subscribe can be called again
			/// afterwards.
			/// </summary>
			public int Unsubscribe() {
				if (FToken.value == 0L) {
					return wclErrors.WCL_E_BLUETOOTH_LE_NOT_SUBSCRIBED;
				}
				FCharacteristic.remove_ValueChanged(FToken);
				FToken.value = 0L;
				return wclErrors.WCL_E_SUCCESS;
			}

			/// <summary>
			/// Refreshes the descriptor list by the flag's rules, then converts each wrapper
			/// through its Get. The array grows by one for each success, and wrappers whose Get
			/// fails are left out. Descriptors can stay null while the result is success, for
			/// example when the list is empty or every Get fails.
			/// </summary>
			public int ReadDescriptors(wclGattOperationFlag Flag, out wclGattDescriptor[] Descriptors) {
				Descriptors = null;
				int Result = DoReadDescriptors(Flag);
				if (Result == wclErrors.WCL_E_SUCCESS) {
					if (FDescriptors.Count > 0) {
						foreach (wclWrtGattDescriptor Entry in FDescriptors) {
							wclGattDescriptor Desc;
							if (Entry.Get(out Desc) == wclErrors.WCL_E_SUCCESS) {
								int Index = 0;
								if (Descriptors == null) {
									Descriptors = new wclGattDescriptor[1];
								} else {
									Index = Descriptors.Length;
									Array.Resize<wclGattDescriptor>(ref Descriptors, Index + 1);
								}
								Descriptors[Index] = Desc;
							}
						}
					}
				}
				return Result;
			}

			/// <summary>
			/// Uses goNone, so an existing descriptor list is reused and only an empty one is
			/// queried. The search covers this characteristic's descriptors only, and the first
			/// handle match wins. When nothing matches, a numeric code replaces whatever the last
			/// Get returned.
			/// </summary>
			public int FindDescriptor(ushort Handle, out wclWrtGattDescriptor Descriptor) {
				Descriptor = null;
				int Result = DoReadDescriptors(wclGattOperationFlag.goNone);
				if (Result == wclErrors.WCL_E_SUCCESS) {
					if (FDescriptors.Count > 0) {
						foreach (wclWrtGattDescriptor Entry in FDescriptors) {
							wclGattDescriptor Desc;
							Result = Entry.Get(out Desc);
							if ((Result == wclErrors.WCL_E_SUCCESS) && (Desc.Handle == Handle)) {
								Descriptor = Entry;
								break;
							}
						}
					}
					if (Descriptor == null) {
						Result = 331785;
					} else {
						Result = wclErrors.WCL_E_SUCCESS;
					}
				}
				return Result;
			}

		}

		/// <summary>
		/// Wraps one GATT service and owns the wrappers it creates for its characteristics and
		/// included services. Those wrappers are destroyed through ClearCharacteristics,
		/// ClearServices and Destroy.
		/// </summary>
		private class wclWrtGattService {

			/// <summary>
			/// Kept only to pass on to included-service wrappers, whose constructor rejects null.
			/// </summary>
			private IBluetoothLEDevice3 FDevice;
			private IGattDeviceService FService;

			/// <summary>
			/// Cached characteristic wrappers, filled by DoReadCharacteristics and reused while
			/// non-empty unless a device read is forced.
			/// </summary>
			private List<wclWrtGattCharacteristic> FCharacteristics;
			/// <summary>
			/// Cached included-service wrappers, each of which can hold its own characteristics and
			/// included services, forming a tree.
			/// </summary>
			private List<wclWrtGattService> FServices;

			private wclMessageReceiver FReceiver;

			/// <summary>
			/// Each wrapper is destroyed before the list is cleared, so a refresh unsubscribes and
			/// closes the old WinRT characteristics instead of dropping them.
			/// </summary>
			private void ClearCharacteristics() {
				if (FCharacteristics.Count > 0) {
					foreach (wclWrtGattCharacteristic Entry in FCharacteristics) {
						Entry.Destroy();
					}
					FCharacteristics.Clear();
				}
			}

			private void ClearServices() {
				if (FServices.Count > 0) {
					foreach (wclWrtGattService Entry in FServices) {
						Entry.Destroy();
					}
					FServices.Clear();
				}
			}

			/// <summary>
			/// Follows the same cache, cache-mode, wait and status steps as DoReadDescriptors, but
			/// for characteristics through IGattDeviceService3. Each new characteristic wrapper
			/// gets this service and the shared receiver.
			/// </summary>
			private int DoReadCharacteristics(wclGattOperationFlag Flag) {
				if ((Flag != wclGattOperationFlag.goReadFromDevice) && (FCharacteristics.Count > 0)) {
					return wclErrors.WCL_E_SUCCESS;
				}
				ClearCharacteristics();
				IGattDeviceService3 Service;
				try {
					Service = FService as IGattDeviceService3;
				} catch {
					Service = null;
				}
				if (Service == null) {
					return 331871;
				}
				int Result;
				IGattCharacteristicsAsyncOperation Operation;
				BluetoothCacheMode Mode;
				if (Flag == wclGattOperationFlag.goReadFromDevice) {
					Mode = BluetoothCacheMode.BluetoothCacheMode_Uncached;
				} else {
					Mode = BluetoothCacheMode.BluetoothCacheMode_Cached;
				}
				if (Flag == wclGattOperationFlag.goNone) {
					Result = Service.GetCharacteristicsAsync(out Operation);
				} else {
					Result = Service.GetCharacteristicsWithCacheModeAsync(Mode, out Operation);
				}
				if (wclHelpers.Failed(Result)) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_START_OPERATION;
				}
				IAsyncInfo Info;
				try {
					Info = Operation as IAsyncInfo;
				} catch {
					Info = null;
				}
				if (Info == null) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_INTERNAL;
				}
				int Res = wclWinRT.WaitAsync(Info);
				if (Res != wclErrors.WCL_E_SUCCESS) {
					if (wclHelpers.Succeeded(Info.get_ErrorCode(out Result)) && wclHelpers.Failed(Result)) {
						Res = wclMsDecodeAttErrorCode(Result);
					}
				} else {
					IGattCharacteristicsResult Results;
					Result = Operation.GetResults(out Results);
					if (wclHelpers.Failed(Result)) {
						Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_READ_BUFFER;
					} else {
						GattCommunicationStatus Status;
						Result = Results.get_Status(out Status);
						if (wclHelpers.Failed(Result)) {
							Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_READ_BUFFER;
						} else {
							Res = wclMsDecodeCommunicationStatus(Status);
							if (Res == wclErrors.WCL_E_BLUETOOTH_LE_GATT_PROTOCOL_ERROR) {
								Res = wclMsGetProtocolError(Results);
							}
							if (Res == wclErrors.WCL_E_SUCCESS) {
								IGattCharacteristicVectorView Characteristics;
								Result = Results.get_Characteristics(out Characteristics);
								if (wclHelpers.Failed(Result)) {
									Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_READ_BUFFER;
								} else if (Characteristics != null) {
									uint Size;
									Result = Characteristics.get_Size(out Size);
									if (wclHelpers.Failed(Result)) {
										Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_GET_CHARACTERISTICS_COUNT;
									} else {
										if (Size > 0) {
											for (uint i = 0; i < Size; ++i) {
												IGattCharacteristic Char;
												Result = Characteristics.GetAt(i, out Char);
												if (wclHelpers.Succeeded(Result)) {
													wclWrtGattCharacteristic Characteristic = new wclWrtGattCharacteristic(FReceiver, FService, Char);
													FCharacteristics.Add(Characteristic);
												}
											}
										}
										Res = wclErrors.WCL_E_SUCCESS;
									}
								} else {
									Res = wclErrors.WCL_E_SUCCESS;
								}
							}
						}
					}
				}
				Info.Close();
				return Res;
			}

			/// <summary>
			/// Same pattern for included services. Each child wrapper gets the same receiver and
			/// device, so lookups can walk down nested levels.
			/// </summary>
			private int DoReadIncludedServices(wclGattOperationFlag Flag) {
				if ((Flag != wclGattOperationFlag.goReadFromDevice) && (FServices.Count > 0)) {
					return wclErrors.WCL_E_SUCCESS;
				}
				ClearServices();
				IGattDeviceService3 Service;
				try {
					Service = FService as IGattDeviceService3;
				} catch {
					Service = null;
				}
				if (Service == null) {
					return 331871;
				}
				int Result;
				IGattDeviceServicesAsyncOperation Operation;
				BluetoothCacheMode Mode;
				if (Flag == wclGattOperationFlag.goReadFromDevice) {
					Mode = BluetoothCacheMode.BluetoothCacheMode_Uncached;
				} else {
					Mode = BluetoothCacheMode.BluetoothCacheMode_Cached;
				}
				if (Flag == wclGattOperationFlag.goNone) {
					Result = Service.GetIncludedServicesAsync(out Operation);
				} else {
					Result = Service.GetIncludedServicesWithCacheModeAsync(Mode, out Operation);
				}
				if (wclHelpers.Failed(Result)) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_START_OPERATION;
				}
				IAsyncInfo Info;
				try {
					Info = Operation as IAsyncInfo;
				} catch {
					Info = null;
				}
				if (Info == null) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_INTERNAL;
				}
				int Res = wclWinRT.WaitAsync(Info);
				if (Res != wclErrors.WCL_E_SUCCESS) {
					if (wclHelpers.Succeeded(Info.get_ErrorCode(out Result)) && wclHelpers.Failed(Result)) {
						Res = wclMsDecodeAttErrorCode(Result);
					}
				} else {
					IGattDeviceServicesResult Results;
					Result = Operation.GetResults(out Results);
					if (wclHelpers.Failed(Result)) {
						Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_READ_BUFFER;
					} else {
						GattCommunicationStatus Status;
						Result = Results.get_Status(out Status);
						if (wclHelpers.Failed(Result)) {
							Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_READ_BUFFER;
						} else {
							Res = wclMsDecodeCommunicationStatus(Status);
							if (Res == wclErrors.WCL_E_BLUETOOTH_LE_GATT_PROTOCOL_ERROR) {
								Res = wclMsGetProtocolError(Results);
							}
							if (Res == wclErrors.WCL_E_SUCCESS) {
								IGattDeviceServiceVectorView Services;
								Result = Results.get_Services(out Services);
								if (wclHelpers.Failed(Result)) {
									Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_READ_BUFFER;
								} else if (Services != null) {
									uint Size;
									Result = Services.get_Size(out Size);
									if (wclHelpers.Failed(Result)) {
										Res = wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_GET_SERVICES_COUNT;
									} else {
										if (Size > 0) {
											for (uint i = 0; i < Size; ++i) {
												IGattDeviceService Serv;
												Result = Services.GetAt(i, out Serv);
												if (wclHelpers.Succeeded(Result)) {
													wclWrtGattService IncludedService = new wclWrtGattService(FReceiver, FDevice, Serv);
													FServices.Add(IncludedService);
												}
											}
										}
										Res = wclErrors.WCL_E_SUCCESS;
									}
								} else {
									Res = wclErrors.WCL_E_SUCCESS;
								}
							}
						}
					}
				}
				Info.Close();
				return Res;
			}

			/// <summary>
			/// All three arguments are required and a null one throws at once. Both child lists
			/// start empty, so the first lookup or read queries WinRT.
			/// </summary>
			public wclWrtGattService(wclMessageReceiver Receiver, IBluetoothLEDevice3 Device, IGattDeviceService Service) {
				if (Receiver == null) {
					throw new wclECritical("Receiver parameter is NULL!");
				}
				if (Device == null) {
					throw new wclECritical("Device parameter is NULL!");
				}
				if (Service == null) {
					throw new wclECritical("Service parameter is NULL!");
				}
				FDevice = Device;
				FService = Service;
				FCharacteristics = new List<wclWrtGattCharacteristic>();
				FServices = new List<wclWrtGattService>();
				FReceiver = Receiver;
			}

			/// <summary>
			/// Children are torn down before the WinRT service is closed, when it exposes
			/// IClosable. The lists are set to null afterwards, so the wrapper cannot be used
			/// again.
			/// </summary>
			public void Destroy() {
				ClearCharacteristics();
				FCharacteristics = null;
				ClearServices();
				FServices = null;
				wclWinRT.IClosable Closable;
				try {
					Closable = FService as wclWinRT.IClosable;
				} catch {
					Closable = null;
				}
				if (Closable != null) {
					Closable.Close();
				}
				FService = null;
				FDevice = null;
			}

			/// <summary>
			/// On a failed getter the out value stays a fresh unfilled object. Uuid and Handle are
			/// set only after both reads succeed.
			/// </summary>
			public int Get(out wclGattService Service) {
				Service = new wclGattService();
				ushort Handle = 0;
				if (wclHelpers.Failed(FService.get_AttributeHandle(out Handle))) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_GET_ATTRIBUTE_HANDLE;
				}
				Guid AttributeUuid = Guid.Empty;
				if (wclHelpers.Failed(FService.get_Uuid(out AttributeUuid))) {
					return wclErrors.WCL_E_BLUETOOTH_LE_FAILED_TO_GET_SERVICE_UUID;
				}
				Service.Uuid = wclWrtGattGuidToUuid(AttributeUuid);
				Service.Handle = Handle;
				return wclErrors.WCL_E_SUCCESS;
			}

			/// <summary>
			/// Refresh errors are returned, but a failing Get on one entry only drops that entry,
			/// and the method still returns success. When every Get fails, that means success with
			/// a null array.
			/// </summary>
			public int ReadCharacteristics(wclGattOperationFlag Flag, out wclGattCharacteristic[] Characteristics) {
				Characteristics = null;
				int Result = DoReadCharacteristics(Flag);
				if (Result != wclErrors.WCL_E_SUCCESS) {
					return Result;
				}
				if (FCharacteristics.Count > 0) {
					foreach (wclWrtGattCharacteristic Entry in FCharacteristics) {
						wclGattCharacteristic Char;
						Result = Entry.Get(out Char);
						if (Result == wclErrors.WCL_E_SUCCESS) {
							int Index = 0;
							if (Characteristics == null) {
								Characteristics = new wclGattCharacteristic[1];
							} else {
								Index = Characteristics.Length;
								Array.Resize<wclGattCharacteristic>(ref Characteristics, Index + 1);
							}
							Characteristics[Index] = Char;
						}
					}
				}
				return wclErrors.WCL_E_SUCCESS;
			}

			/// <summary>
			/// Same conversion as ReadCharacteristics, but over the included-service wrappers.
			/// </summary>
			public int ReadIncludedServices(wclGattOperationFlag Flag, out wclGattService[] Services) {
				Services = null;
				int Result = DoReadIncludedServices(Flag);
				if (Result != wclErrors.WCL_E_SUCCESS) {
					return Result;
				}
				if (FServices.Count > 0) {
					foreach (wclWrtGattService Entry in FServices) {
						wclGattService Service;
						Result = Entry.Get(out Service);
						if (Result == wclErrors.WCL_E_SUCCESS) {
							int Index = 0;
							if (Services == null) {
								Services = new wclGattService[1];
							} else {
								Index = Services.Length;
								Array.Resize<wclGattService>(ref Services, Index + 1);
							}
							Services[Index] = Service;
						}
					}
				}
				return wclErrors.WCL_E_SUCCESS;
			}

			/// <summary>
			/// First checks the direct included services by handle, then asks each child in order
			/// to search its own included services, taking the first hit. This service's own handle
			/// is never compared. Each recursive call can cause a WinRT query in a child whose list
			/// is still empty.
			/// </summary>
			public int FindService(ushort Handle, out wclWrtGattService Service) {
				Service = null;
				int Result = DoReadIncludedServices(wclGattOperationFlag.goNone);
				if (Result != wclErrors.WCL_E_SUCCESS) {
					return Result;
				}
				if (FServices.Count > 0) {
					foreach (wclWrtGattService Entry in FServices) {
						wclGattService Serv;
						Result = Entry.Get(out Serv);
						if ((Result == wclErrors.WCL_E_SUCCESS) && (Serv.Handle == Handle)) {
							Service = Entry;
							break;
						}
					}
				}
				// The deeper search runs only when no direct child matched. A child's failure does
				// not stop the loop, and the next child is tried.
				if ((Service == null) && (FServices.Count > 0)) {
					foreach (wclWrtGattService Entry in FServices) {
						Result = Entry.FindService(Handle, out Service);
						if ((Result == wclErrors.WCL_E_SUCCESS) && (Service != null)) {
							break;
						}
					}
				}
				if (Service == null) {
					return 331785;
				}
				return wclErrors.WCL_E_SUCCESS;
			}

			/// <summary>
			/// Searches this service's characteristics first. Only when none matches are the
			/// included services read (cached when possible) and searched recursively in order. A
			/// failure while reading included services ends in the numeric not-found code, not in
			/// that failure.
			/// </summary>
			public int FindCharacteristic(ushort Handle, out wclWrtGattCharacteristic Characteristic) {
				Characteristic = null;
				int Result = DoReadCharacteristics(wclGattOperationFlag.goNone);
				if (Result != wclErrors.WCL_E_SUCCESS) {
					return Result;
				}
				if (FCharacteristics.Count > 0) {
					foreach (wclWrtGattCharacteristic Entry in FCharacteristics) {
						wclGattCharacteristic Char;
						Result = Entry.Get(out Char);
						if ((Result == wclErrors.WCL_E_SUCCESS) && (Char.Handle == Handle)) {
							Characteristic = Entry;
							break;
						}
					}
				}
				if (Characteristic == null) {
					Result = DoReadIncludedServices(wclGattOperationFlag.goNone);
					if ((Result == wclErrors.WCL_E_SUCCESS) && (FServices.Count > 0)) {
						foreach (wclWrtGattService Entry in FServices) {
							Result = Entry.FindCharacteristic(Handle, out Characteristic);
							if ((Result == wclErrors.WCL_E_SUCCESS) && (Characteristic != null)) {
								break;
							}
						}
					}
				}
				if (Characteristic == null) {
					return 331785;
				}
				return wclErrors.WCL_E_SUCCESS;
			}

		}

		/// <summary>
		/// A COM-visible device event handler that WinRT can call. It posts a disconnect message
		/// only when the sender reports the Disconnected status.
		/// </summary>
		[ComVisible(true)]
		[ClassInterface(ClassInterfaceType.None)]
		[ComDefaultInterface(typeof(IBluetoothLEDeviceEventHandler))]
		private class wclWrtLeDeviceConnectionStatusChanged : IBluetoothLEDeviceEventHandler {

			private wclMessageReceiver FReceiver;

			[return: MarshalAs(UnmanagedType.I4)]
			public int Invoke([In] [MarshalAs(UnmanagedType.Interface)] IBluetoothLEDevice sender, [In] [MarshalAs(UnmanagedType.Interface)] IInspectable e) {
				BluetoothConnectionStatus Status;
				int Result = sender.get_ConnectionStatus(out Status);
				if ((wclHelpers.Succeeded(Result)) && (Status == BluetoothConnectionStatus.BluetoothConnectionStatus_Disconnected)) {
					ulong Address;
					Result = sender.get_BluetoothAddress(out Address);
					if (wclHelpers.Succeeded(Result)) {
						// The 64-bit Bluetooth address is cast to long for the message, keeping
						// the same bits.
						wclMessage Msg = new soldeTixLeDeviceDisconnectedMessage(soldeTixApi.baMicrosoft, (long)Address);
						FReceiver.Post(Msg, false);
						Msg.Release();
					}
				}
				return Result;
			}
			public wclWrtLeDeviceConnectionStatusChanged(wclMessageReceiver Receiver) {
				if (Receiver == null) {
					throw new wclECritical("Receiver parameter is NULL!");
				}
				FReceiver = Receiver;
			}
		}

		/// <summary>
		/// Posts a connection-parameters-changed message on every call without looking at the
		/// sender or the event data, and always returns success.
		/// </summary>
		[ComVisible(true)]
		[ClassInterface(ClassInterfaceType.None)]
		[ComDefaultInterface(typeof(IBluetoothLEDeviceEventHandler))]
		private class wclWrtLeDeviceConnectionParamsChanged : IBluetoothLEDeviceEventHandler {

			private wclMessageReceiver FReceiver;

			[return: MarshalAs(UnmanagedType.I4)]
			public int Invoke([In][MarshalAs(UnmanagedType.Interface)] IBluetoothLEDevice sender, [In][MarshalAs(UnmanagedType.Interface)] IInspectable e) {
				wclMessage Msg = new soldeTixLeConnectionParamsChangedMessage(soldeTixApi.baMicrosoft);
				FReceiver.Post(Msg, false);
				Msg.Release();
				return wclErrors.WCL_E_SUCCESS;
			}

			public wclWrtLeDeviceConnectionParamsChanged(wclMessageReceiver Receiver) {
				if (Receiver == null) {
					throw new wclECritical("Receiver parameter is NULL!");
				}
				FReceiver = Receiver;
			}

		}

		[ComVisible(true)]
		[ClassInterface(ClassInterfaceType.None)]
		[ComDefaultInterface(typeof(IGattSessionEventHandler))]
		private partial class wclWrtGattSessionMaxPduSizeChanged : IGattSessionEventHandler {

			/// <summary>
			/// The receiver that messages for this session event are posted to.
			/// </summary>
			private wclMessageReceiver FReceiver;

		}
	}
}
