/*
 * Connects a local GATT characteristic to the Windows Runtime GATT server API. HalAdd builds a
 * parameters object from base.Params (protection, properties, description and presentation
 * formats), creates the characteristic on the service provider, adds the custom descriptors and
 * then registers one wclMicrosoftGattServerEventHandler for read, write and subscription-change
 * events; HalRemove removes those registrations and closes the subscribed sessions. The handler
 * turns each WinRT event into a message posted to the server's Receiver. Write and subscription
 * messages are posted without waiting, while a read blocks on a ManualResetEvent until it is
 * signalled and the value holder is read. HalNotify copies data into a WinRT buffer and notifies
 * either all subscribed clients or the one with a matching address. Every WinRT async operation is
 * waited on synchronously through WaitAsync, so these methods block their calling thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using wclCommon;
using static wclCommon.wclWinRT;
namespace soldeTix
{
	internal static partial class wclMicrosoft
	{
		private partial class wclMicrosoftGattServerEventHandler : IGattLocalCharacteristicWriteRequestedEventHandler, IGattLocalCharacteristicReadRequestedEventHandler, IGattLocalCharacteristicEventHandler
		{
			/// <summary>
			/// Handles a client write. It takes a deferral so the reply can be sent after waiting,
			/// resolves the client address from the session, waits for the request and copies its
			/// bytes into a managed array. It then posts a soldeTixLeGattServerWriteMessage to the
			/// receiver. The returned int is the last WinRT status in the chain; a failure before
			/// the request is obtained returns that status and sends no reply.
			/// </summary>
			[return: MarshalAs(UnmanagedType.I4)]
			int IGattLocalCharacteristicWriteRequestedEventHandler.Invoke([In] [MarshalAs(UnmanagedType.Interface)] IGattLocalCharacteristic sender, [In] [MarshalAs(UnmanagedType.Interface)] IGattWriteRequestedEventArgs e)
			{
				IDeferral deferral;
				// Deferral.Complete is reached only once the session has been obtained; every
				// later success or failure path falls through to that call.
				int num = e.GetDeferral(out deferral);
				if (wclHelpers.Succeeded(num))
				{
					IGattSession gattSession;
					num = e.get_Session(out gattSession);
					if (wclHelpers.Succeeded(num))
					{
						long addr;
						num = wclMicrosoft.wclWinRtGetLeDeviceAddress(gattSession, out addr);
						if (wclHelpers.Succeeded(num))
						{
							IGattWriteRequestAsyncOperation gattWriteRequestAsyncOperation;
							num = e.GetRequestAsync(out gattWriteRequestAsyncOperation);
							if (wclHelpers.Succeeded(num))
							{
								IAsyncInfo asyncWhait;
								// The cast sits in a try because casting a COM object can throw; a
								// null result is treated like an operation without IAsyncInfo, and
								// num becomes -1.
								try
								{
									asyncWhait = (gattWriteRequestAsyncOperation as IAsyncInfo);
								}
								catch
								{
									asyncWhait = null;
								}
								if (asyncWhait == null)
								{
									num = -1;
								}
								else
								{
									// WaitAsync blocks this event thread until the request
									// operation finishes; any non-zero result skips GetResults and
									// any reply to the client.
									bool flag = wclWinRT.WaitAsync(asyncWhait) != 0;
									if (flag)
									{
										num = -1;
									}
									else
									{
										IGattWriteRequest gattWriteRequest;
										num = gattWriteRequestAsyncOperation.GetResults(out gattWriteRequest);
										if (wclHelpers.Succeeded(num))
										{
											// num2 is the result reported to a WriteWithResponse
											// client. It starts at code 331791 and keeps that
											// value if reading the buffer fails. It becomes 331788
											// for an empty buffer or a null data pointer, and 0
											// only after the data has been posted.
											int num2 = 331791;
											IBuffer buffer;
											num = gattWriteRequest.get_Value(out buffer);
											if (wclHelpers.Succeeded(num))
											{
												uint num3;
												num = buffer.get_Length(out num3);
												if (wclHelpers.Succeeded(num))
												{
													// A zero-length write sets code 331788 and posts no
													// message, so receivers never see an empty array.
													bool flag2 = num3 == 0U;
													if (flag2)
													{
														num2 = 331788;
													}
													else
													{
														IBufferByteAccess bufferByteAccess;
														try
														{
															// IBufferByteAccess exposes a raw pointer to the
															// buffer's bytes, which is the only way the code
															// reads the value here.
															bufferByteAccess = (buffer as IBufferByteAccess);
														}
														catch
														{
															bufferByteAccess = null;
														}
														if (bufferByteAccess == null)
														{
															num = -1;
														}
														else
														{
															IntPtr value;
															num = bufferByteAccess.Buffer(out value);
															if (wclHelpers.Succeeded(num))
															{
																bool flag3 = value == IntPtr.Zero;
																if (flag3)
																{
																	num2 = 331788;
																}
																else
																{
																	// Copies exactly num3 bytes out of native memory.
																	// For a 5-byte write the posted array has length 5,
																	// and the message holds this managed copy rather
																	// than the native pointer.
																	byte[] array = new byte[(int)num3];
																	Marshal.Copy(value, array, 0, (int)num3);
																	wclMicrosoft.wclMicrosoftGattServerClientConnectionParams wclMicrosoftGattServerClientConnectionParams = new wclMicrosoft.wclMicrosoftGattServerClientConnectionParams(gattSession);
																	wclMessage message = new soldeTixLeGattServerWriteMessage(soldeTixApi.baMicrosoft, addr, wclMicrosoftGattServerClientConnectionParams, this.FCharacteristic, array);
																	// The message is posted and this method then
																	// releases its own reference to it.
																	this.FReceiver.Post(message, false);
																	message.Release();
																	num2 = 0;
																}
															}
														}
													}
												}
											}
											// Only WriteWithResponse requests get a reply. For
											// write-without-response nothing is sent, even if num2
											// holds an error code, and nothing is sent if reading
											// the option fails.
											GattWriteOption gattWriteOption;
											bool flag4 = wclHelpers.Succeeded(gattWriteRequest.get_Option(out gattWriteOption)) && gattWriteOption == GattWriteOption.GattWriteOption_WriteWithResponse;
											if (flag4)
											{
												bool flag5 = num2 != 0;
												if (flag5)
												{
													// wclMsEncodeProtocolError turns the internal code
													// into the protocol error sent back to the client.
													gattWriteRequest.RespondWithProtocolError(wclMicrosoft.wclMsEncodeProtocolError(num2));
												}
												else
												{
													gattWriteRequest.Respond();
												}
											}
										}
										asyncWhait.Close();
									}
								}
							}
						}
						deferral.Complete();
					}
				}
				return num;
			}

			/// <summary>
			/// Handles a client read. It follows the same deferral, session, address and request
			/// steps as the write handler. It then posts a wclMicrosoftGattServerReadMessage that
			/// carries an empty value holder and an event, and blocks until that event is set. The
			/// value left in the holder is copied into a WinRT buffer and sent with
			/// RespondWithValue; any failure after the request is obtained is answered with a
			/// protocol error instead.
			/// </summary>
			[return: MarshalAs(UnmanagedType.I4)]
			int IGattLocalCharacteristicReadRequestedEventHandler.Invoke([In] [MarshalAs(UnmanagedType.Interface)] IGattLocalCharacteristic sender, [In] [MarshalAs(UnmanagedType.Interface)] IGattReadRequestedEventArgs e)
			{
				IDeferral deferral;
				int num = e.GetDeferral(out deferral);
				if (wclHelpers.Succeeded(num))
				{
					IGattSession gattSession;
					num = e.get_Session(out gattSession);
					if (wclHelpers.Succeeded(num))
					{
						long addr;
						num = wclMicrosoft.wclWinRtGetLeDeviceAddress(gattSession, out addr);
						if (wclHelpers.Succeeded(num))
						{
							IGattReadRequestAsyncOperation gattReadRequestAsyncOperation;
							num = e.GetRequestAsync(out gattReadRequestAsyncOperation);
							if (wclHelpers.Succeeded(num))
							{
								IAsyncInfo asyncInfo;
								try
								{
									asyncInfo = (gattReadRequestAsyncOperation as IAsyncInfo);
								}
								catch
								{
									asyncInfo = null;
								}
								if (asyncInfo == null)
								{
									num = -1;
								}
								else
								{
									bool flag = wclWinRT.WaitAsync(asyncInfo) != 0;
									if (flag)
									{
										num = -1;
									}
									else
									{
										IGattReadRequest gattReadRequest;
										num = gattReadRequestAsyncOperation.GetResults(out gattReadRequest);
										if (wclHelpers.Succeeded(num))
										{
											ManualResetEvent manualResetEvent;
											// The event is created inside a try so that a creation
											// failure becomes num = -1 instead of an exception
											// inside the WinRT callback.
											try
											{
												manualResetEvent = new ManualResetEvent(false);
											}
											catch
											{
												manualResetEvent = null;
											}
											if (manualResetEvent == null)
											{
												num = -1;
											}
											else
											{
												wclGattLocalCharacteristicValue wclGattLocalCharacteristicValue = new wclGattLocalCharacteristicValue();

												wclMicrosoft.wclMicrosoftGattServerClientConnectionParams wclMicrosoftGattServerClientConnectionParams = new wclMicrosoft.wclMicrosoftGattServerClientConnectionParams(gattSession);
												// The message shares the same
												// wclGattLocalCharacteristicValue instance that is
												// read below, so whatever Data is placed there
												// before the event is set becomes the reply.
												wclMessage message = new wclMicrosoftGattServerReadMessage(addr, wclMicrosoftGattServerClientConnectionParams, this.FCharacteristic, wclGattLocalCharacteristicValue, manualResetEvent);
												this.FReceiver.Post(message, false);
												message.Release();
												// WaitOne has no timeout, so this WinRT callback
												// thread stays blocked until the event passed in the
												// message is set.
												manualResetEvent.WaitOne();

												// A null or empty Data counts as failure. num
												// becomes -1 and the client gets the error response
												// below instead of a zero-length value.
												bool flag2 = wclGattLocalCharacteristicValue.Data == null || wclGattLocalCharacteristicValue.Data.Length == 0;
												if (flag2)
												{
													num = -1;
												}
												else
												{
													IInspectable inspectable;
													// DataWriter copies the managed bytes into WinRT
													// memory, and DetachBuffer hands that memory over as
													// the IBuffer that RespondWithValue needs.
													num = wclWinRT.CreateInstance("Windows.Storage.Streams.DataWriter", typeof(IDataWriter).GUID, out inspectable);
													if (num != 0)
													{
														num = -1;
													}
													else
													{
														IDataWriter dataWriter = inspectable as IDataWriter;
														num = dataWriter.WriteBytes((uint)wclGattLocalCharacteristicValue.Data.Length, wclGattLocalCharacteristicValue.Data);
														if (wclHelpers.Succeeded(num))
														{
															IBuffer buffer;
															num = dataWriter.DetachBuffer(out buffer);
															if (wclHelpers.Succeeded(num))
															{
																num = gattReadRequest.RespondWithValue(buffer);
															}
														}
													}
												}
												// The event is closed only after WaitOne has
												// returned and the value has been consumed.
												manualResetEvent.Close();
											}
											// Any failure after the request was obtained (no
											// event, empty value, a DataWriter step or
											// RespondWithValue itself) is answered with code
											// 331803 through wclMsEncodeProtocolError, so the
											// client always gets a reply once the request exists.
											bool flag3 = wclHelpers.Failed(num);
											if (flag3)
											{
												gattReadRequest.RespondWithProtocolError(wclMicrosoft.wclMsEncodeProtocolError(331803));
											}
										}
									}
									asyncInfo.Close();
								}
							}
						}
					}
					deferral.Complete();
				}
				return num;
			}

			/// <summary>
			/// Handles a change in the set of subscribed clients by comparing the current
			/// subscriber addresses with FClients. Addresses that are new get a subscribed message
			/// and addresses that are gone get an unsubscribed message. For example, with FClients
			/// {A, B} and current subscribers {B, C}, C is reported as subscribed, A as
			/// unsubscribed, and FClients becomes {B, C}.
			/// </summary>
			[return: MarshalAs(UnmanagedType.I4)]
			int IGattLocalCharacteristicEventHandler.Invoke([In] [MarshalAs(UnmanagedType.Interface)] IGattLocalCharacteristic sender, [In] [MarshalAs(UnmanagedType.Interface)] IInspectable e)
			{
				IGattSubscribedClientVectorView gattSubscribedClientVectorView;
				int num = sender.get_SubscribedClients(out gattSubscribedClientVectorView);
				if (wclHelpers.Succeeded(num))
				{
					IGattSubscribedClient gattSubscribedClient;
					IGattSession gattSession;
					long num2;
					uint num3;
					num = gattSubscribedClientVectorView.get_Size(out num3);
					if (wclHelpers.Succeeded(num))
					{
						// A fresh list of current addresses is built each time and later replaces
						// FClients outright.
						List<long> list = new List<long>();
						bool flag = num3 > 0U;
						if (flag)
						{
							for (uint num4 = 0U; num4 < num3; num4 += 1U)
							{
								num = gattSubscribedClientVectorView.GetAt(num4, out gattSubscribedClient);
								bool flag2 = wclHelpers.Succeeded(num);
								if (flag2)
								{
									num = gattSubscribedClient.get_Session(out gattSession);
									bool flag3 = wclHelpers.Succeeded(num);
									if (flag3)
									{
										num = wclMicrosoft.wclWinRtGetLeDeviceAddress(gattSession, out num2);
										bool flag4 = wclHelpers.Succeeded(num);
										if (flag4)
										{
											list.Add(num2);
										}
									}
								}
								// The first failure while reading an entry stops the scan. The
								// check after the loop then skips both diff passes and leaves
								// FClients unchanged, so one bad entry suppresses all
								// notifications for this change.
								bool flag5 = wclHelpers.Failed(num);
								if (flag5)
								{
									break;
								}
							}
						}
						bool flag6 = wclHelpers.Succeeded(num);
						if (flag6)
						{
							foreach (long num5 in list)
							{
								// IndexOf does a linear search, so this diff costs roughly the
								// product of the old and new list sizes.
								bool flag7 = this.FClients.IndexOf(num5) == -1;
								if (flag7)
								{
									gattSession = null;
									// The vector is scanned again to find the session for this
									// address. If no entry matches, gattSession stays null and the
									// connection params are built with a null session.
									bool flag8 = wclHelpers.Succeeded(gattSubscribedClientVectorView.get_Size(out num3)) && num3 > 0U;
									if (flag8)
									{
										bool flag9 = false;
										for (uint num6 = 0U; num6 < num3; num6 += 1U)
										{
											bool flag10 = wclHelpers.Succeeded(gattSubscribedClientVectorView.GetAt(num6, out gattSubscribedClient)) && wclHelpers.Succeeded(gattSubscribedClient.get_Session(out gattSession));
											if (flag10)
											{
												bool flag11 = wclHelpers.Succeeded(wclMicrosoft.wclWinRtGetLeDeviceAddress(gattSession, out num2)) && num2 == num5;
												if (flag11)
												{
													flag9 = true;
												}
												if (!flag9)
												{
													gattSession = null;
												}
											}
											bool flag12 = flag9;
											if (flag12)
											{
												break;
											}
										}
									}
									wclMicrosoft.wclMicrosoftGattServerClientConnectionParams wclMicrosoftGattServerClientConnectionParams = new wclMicrosoft.wclMicrosoftGattServerClientConnectionParams(gattSession);
									// The local session reference is cleared so the next address
									// starts its lookup from null.
									gattSession = null;
									wclMessage message = new soldeTixLeGattServerClientSubscribedMessage(soldeTixApi.baMicrosoft, num5, wclMicrosoftGattServerClientConnectionParams, this.FCharacteristic);
									this.FReceiver.Post(message, false);
									message.Release();
								}
							}
							// Addresses present before but missing now are reported as
							// unsubscribed. These messages carry no connection params because the
							// session is no longer listed.
							foreach (long num7 in this.FClients)
							{
								bool flag13 = list.IndexOf(num7) == -1;
								if (flag13)
								{
									wclMessage message2 = new soldeTixLeGattServerClientUnsubscribedMessage(soldeTixApi.baMicrosoft, num7, this.FCharacteristic);
									this.FReceiver.Post(message2, false);
									message2.Release();
								}
							}
							// The old list is cleared and the new list becomes the state compared
							// on the next change.
							this.FClients.Clear();
							this.FClients = list;
						}
					}
				}
				return num;
			}

			/// <summary>
			/// Binds the handler to one characteristic and caches the receiver from
			/// Characteristic.Service.Server.Receiver once, so all three event paths post to the
			/// same receiver. A null characteristic throws wclECritical.
			/// </summary>
			public wclMicrosoftGattServerEventHandler(wclMicrosoft.wclMicrosoftGattLocalCharacteristic Characteristic)
			{
				bool flag = Characteristic == null;
				if (flag)
				{
					throw new wclECritical("Characteristic can not be nil.");
				}
				this.FClients = new List<long>();
				this.FCharacteristic = Characteristic;
				this.FReceiver = this.FCharacteristic.Service.Server.Receiver;
			}

			/// <summary>
			/// Clears and drops the client list when the handler is collected.
			/// </summary>
			~wclMicrosoftGattServerEventHandler()
			{
				this.FClients.Clear();
				this.FClients = null;
			}
		}

		private class wclMicrosoftGattLocalCharacteristic : wclGattLocalCharacteristic
		{
			/// <summary>
			/// Holds the WinRT characteristic. It is set only by a successful HalAdd and is null
			/// before that, after HalRemove, and after a failed add.
			/// </summary>
			private IGattLocalCharacteristic FCharacteristic = null;

			/// <summary>
			/// Registration tokens returned by the add_ calls. They are needed to unregister each
			/// handler, and they are zeroed once removed.
			/// </summary>
			private wclWinRT.EventRegistrationToken FClientsToken;

			private wclWinRT.EventRegistrationToken FReadEventToken;

			private wclWinRT.EventRegistrationToken FWriteEventToken;

			/// <summary>
			/// Registers one handler object for ReadRequested, WriteRequested and
			/// SubscribedClientsChanged, in that order. If a later registration fails, the earlier
			/// ones are removed in reverse order and their tokens zeroed, so the characteristic
			/// ends with either all three handlers or none. For example, if
			/// SubscribedClientsChanged fails, the result is 331936 and the write and then read
			/// handlers are removed.
			/// </summary>
			private int SetEventHandlers()
			{
				wclMicrosoft.wclMicrosoftGattServerEventHandler wclMicrosoftGattServerEventHandler = new wclMicrosoft.wclMicrosoftGattServerEventHandler(this);
				int result;
				bool flag = wclHelpers.Failed(this.FCharacteristic.add_ReadRequested(wclMicrosoftGattServerEventHandler, out this.FReadEventToken));
				if (flag)
				{
					result = 331935;
				}
				else
				{
					bool flag2 = wclHelpers.Failed(this.FCharacteristic.add_WriteRequested(wclMicrosoftGattServerEventHandler, out this.FWriteEventToken));
					if (flag2)
					{
						result = 331934;
					}
					else
					{
						bool flag3 = wclHelpers.Failed(this.FCharacteristic.add_SubscribedClientsChanged(wclMicrosoftGattServerEventHandler, out this.FClientsToken));
						if (flag3)
						{
							result = 331936;
						}
						else
						{
							result = 0;
						}
						bool flag4 = result != 0;
						if (flag4)
						{
							this.FCharacteristic.remove_WriteRequested(this.FWriteEventToken);
							this.FWriteEventToken.value = 0L;
						}
					}
					bool flag5 = result != 0;
					if (flag5)
					{
						this.FCharacteristic.remove_ReadRequested(this.FReadEventToken);
						this.FReadEventToken.value = 0L;
					}
				}
				return result;
			}

			/// <summary>
			/// Builds WinRT parameters for one descriptor. The read and write protection levels
			/// come from the characteristic's own base.Params, not from the descriptor. A static
			/// value is set only when Descriptor.Data is non-empty. On any failure the out
			/// parameter is reset to null and the specific code is returned; a CreateInstance
			/// failure returns its own status.
			/// </summary>
			private int CreateDescriptorParams(wclGattLocalDescriptor Descriptor, out IGattLocalDescriptorParameters DescriptorParameters)
			{
				DescriptorParameters = null;
				IInspectable inspectable;
				int num = wclWinRT.CreateInstance(GattLocalDescriptorParametersName, typeof(IGattLocalDescriptorParameters).GUID, out inspectable);
				int result;
				if (num != 0)
				{
					result = num;
				}
				else
				{
					DescriptorParameters = (inspectable as IGattLocalDescriptorParameters);
					GattProtectionLevel value = wclMicrosoft.wclWrtGattConvertProtection(base.Params.ReadProtectionLevel);
					bool flag = wclHelpers.Failed(DescriptorParameters.put_ReadProtectionLevel(value));
					if (flag)
					{
						num = 331988;
					}
					else
					{
						value = wclMicrosoft.wclWrtGattConvertProtection(base.Params.WriteProtectionLevel);
						bool flag2 = wclHelpers.Failed(DescriptorParameters.put_WriteProtectionLevel(value));
						if (flag2)
						{
							num = 331989;
						}
						else
						{
							bool flag3 = Descriptor.Data != null && Descriptor.Data.Length != 0;
							if (flag3)
							{
								num = wclWinRT.CreateInstance("Windows.Storage.Streams.DataWriter", typeof(IDataWriter).GUID, out inspectable);
								bool flag4 = num == 0;
								if (flag4)
								{
									IDataWriter dataWriter = inspectable as IDataWriter;
									bool flag5 = wclHelpers.Failed(dataWriter.WriteBytes((uint)Descriptor.Data.Length, Descriptor.Data));
									if (flag5)
									{
										// A failed WriteBytes is reported as WCL_E_OUT_OF_MEMORY,
										// and a failed DetachBuffer as code 77834.
										num = wclErrors.WCL_E_OUT_OF_MEMORY;
									}
									else
									{
										IBuffer value2;
										bool flag6 = wclHelpers.Failed(dataWriter.DetachBuffer(out value2));
										if (flag6)
										{
											num = 77834;
										}
										else
										{
											bool flag7 = wclHelpers.Failed(DescriptorParameters.put_StaticValue(value2));
											if (flag7)
											{
												num = 331987;
											}
										}
									}
								}
							}
						}
					}
					result = num;
				}
				bool flag8 = num != 0;
				if (flag8)
				{
					DescriptorParameters = null;
				}
				return result;
			}

			/// <summary>
			/// Creates one descriptor on the characteristic and waits for it. It returns 0 only
			/// when the operation completes, its result is readable and the reported BluetoothError
			/// is Success. Each failure point has its own code.
			/// </summary>
			private int AddDescriptor(Guid Uuid, IGattLocalDescriptorParameters DescriptorParameters)
			{
				IGattLocalDescriptorResultAsyncOperation gattLocalDescriptorResultAsyncOperation;
				bool flag = wclHelpers.Failed(this.FCharacteristic.CreateDescriptorAsync(Uuid, DescriptorParameters, out gattLocalDescriptorResultAsyncOperation));
				int result;
				if (flag)
				{
					result = 331985;
				}
				else
				{
					IAsyncInfo asyncInfo;
					try
					{
						asyncInfo = (gattLocalDescriptorResultAsyncOperation as IAsyncInfo);
					}
					catch
					{
						asyncInfo = null;
					}
					bool flag2 = asyncInfo == null;
					if (flag2)
					{
						result = 331817;
					}
					else
					{
						int num = wclWinRT.WaitAsync(asyncInfo);
						// A WaitAsync result of 77833 is remapped to 331986, the same code used
						// when the result reports a Bluetooth error. Other non-zero wait results
						// are returned unchanged.
						bool flag3 = num == 77833;
						if (flag3)
						{
							num = 331986;
						}
						bool flag4 = num == 0;
						if (flag4)
						{
							IGattLocalDescriptorResult gattLocalDescriptorResult;
							bool flag5 = wclHelpers.Failed(gattLocalDescriptorResultAsyncOperation.GetResults(out gattLocalDescriptorResult));
							if (flag5)
							{
								num = 331990;
							}
							else
							{
								BluetoothError bluetoothError;
								bool flag6 = wclHelpers.Failed(gattLocalDescriptorResult.get_Error(out bluetoothError));
								if (flag6)
								{
									num = 331991;
								}
								else
								{
									// Any Bluetooth error value above Success counts as failure.
									bool flag7 = bluetoothError > BluetoothError.BluetoothError_Success;
									if (flag7)
									{
										num = 331986;
									}
								}
							}
						}
						asyncInfo.Close();
						result = num;
					}
				}
				return result;
			}

			/// <summary>
			/// Adds every descriptor in base.Params.Descriptors in array order. A null or empty
			/// array succeeds with 0. Processing stops at the first failing descriptor and returns
			/// its code; descriptors created before it are not removed here.
			/// </summary>
			private int AddCustomDescriptors()
			{
				bool flag = base.Params.Descriptors == null || base.Params.Descriptors.Length == 0;
				int result;
				if (flag)
				{
					result = 0;
				}
				else
				{
					wclGattLocalDescriptor[] descriptors = base.Params.Descriptors;
					for (int i = 0; i < descriptors.Length; i++)
					{
						wclGattLocalDescriptor wclGattLocalDescriptor = descriptors[i];
						IGattLocalDescriptorParameters descriptorParameters;
						int num = this.CreateDescriptorParams(wclGattLocalDescriptor, out descriptorParameters);
						bool flag2 = num != 0;
						if (flag2)
						{
							result = num;
							return result;
						}
						// Each descriptor UUID is treated as a short UUID and converted to a full
						// Guid by wclGattUuidToGuid before creation.
						wclGattUuid uuid = default(wclGattUuid);
						uuid.IsShortUuid = true;
						uuid.ShortUuid = wclGattLocalDescriptor.Uuid;
						num = this.AddDescriptor(wclMicrosoft.wclGattUuidToGuid(uuid), descriptorParameters);
						bool flag3 = num != 0;
						if (flag3)
						{
							result = num;
							return result;
						}
					}
					result = 0;
				}
				return result;
			}

			/// <summary>
			/// Copies the read protection level and then the write protection level into the
			/// characteristic parameters, with a separate code for each failure.
			/// </summary>
			private int SetProtection(IGattLocalCharacteristicParameters CharParams)
			{
				GattProtectionLevel value = wclMicrosoft.wclWrtGattConvertProtection(base.Params.ReadProtectionLevel);
				bool flag = wclHelpers.Failed(CharParams.put_ReadProtectionLevel(value));
				int result;
				if (flag)
				{
					result = 331922;
				}
				else
				{
					value = wclMicrosoft.wclWrtGattConvertProtection(base.Params.WriteProtectionLevel);
					bool flag2 = wclHelpers.Failed(CharParams.put_WriteProtectionLevel(value));
					if (flag2)
					{
						result = 331923;
					}
					else
					{
						result = 0;
					}
				}
				return result;
			}

			/// <summary>
			/// Translates each wclGattLocalCharacteristicProperty flag into the matching WinRT
			/// GattCharacteristicProperties flag one at a time, starting from None. For example,
			/// cpReadable | cpNotifiable becomes Read | Notify. Flags with no matching test here
			/// are dropped, and a single put sets the combined value.
			/// </summary>
			private int SetProperties(IGattLocalCharacteristicParameters CharParams)
			{
				wclGattLocalCharacteristicProperty props = base.Params.Props;
				GattCharacteristicProperties value = GattCharacteristicProperties.GattCharacteristicProperties_None;
				bool flag = (props & wclGattLocalCharacteristicProperty.cpAuthenticatedSignedWritable) != 0;
				if (flag)
				{
					value |= GattCharacteristicProperties.GattCharacteristicProperties_AuthenticatedSignedWrites;
				}
				bool flag2 = (props & wclGattLocalCharacteristicProperty.cpBroadcastable) != 0;
				if (flag2)
				{
					value |= GattCharacteristicProperties.GattCharacteristicProperties_Broadcast;
				}
				bool flag3 = (props & wclGattLocalCharacteristicProperty.cpExtendedProperties) != 0;
				if (flag3)
				{
					value |= GattCharacteristicProperties.GattCharacteristicProperties_ExtendedProperties;
				}
				bool flag4 = (props & wclGattLocalCharacteristicProperty.cpIndicatable) != 0;
				if (flag4)
				{
					value |= GattCharacteristicProperties.GattCharacteristicProperties_Indicate;
				}
				bool flag5 = (props & wclGattLocalCharacteristicProperty.cpNotifiable) != 0;
				if (flag5)
				{
					value |= GattCharacteristicProperties.GattCharacteristicProperties_Notify;
				}
				bool flag6 = (props & wclGattLocalCharacteristicProperty.cpReadable) != 0;
				if (flag6)
				{
					value |= GattCharacteristicProperties.GattCharacteristicProperties_Read;
				}
				bool flag7 = (props & wclGattLocalCharacteristicProperty.cpReliableWritable) != 0;
				if (flag7)
				{
					value |= GattCharacteristicProperties.GattCharacteristicProperties_ReliableWrites;
				}
				bool flag8 = (props & wclGattLocalCharacteristicProperty.cpWritableAuxiliaries) != 0;
				if (flag8)
				{
					value |= GattCharacteristicProperties.GattCharacteristicProperties_WritableAuxiliaries;
				}
				bool flag9 = (props & wclGattLocalCharacteristicProperty.cpWritable) != 0;
				if (flag9)
				{
					value |= GattCharacteristicProperties.GattCharacteristicProperties_Write;
				}
				bool flag10 = (props & wclGattLocalCharacteristicProperty.cpWritableWithoutResponse) != 0;
				if (flag10)
				{
					value |= GattCharacteristicProperties.GattCharacteristicProperties_WriteWithoutResponse;
				}
				bool flag11 = wclHelpers.Failed(CharParams.put_CharacteristicProperties(value));
				int result;
				if (flag11)
				{
					result = 331924;
				}
				else
				{
					result = 0;
				}
				return result;
			}

			/// <summary>
			/// An empty UserDescription leaves the parameter unset and returns 0. Otherwise the
			/// string is converted to an HSTRING, which is deleted right after the put whether or
			/// not the put succeeded. A StringToHString failure returns that function's own status.
			/// </summary>
			private int SetDescription(IGattLocalCharacteristicParameters CharParams)
			{
				bool flag = base.Params.UserDescription.Length > 0;
				int result;
				if (flag)
				{
					IntPtr userDescription;
					int num = wclWinRT.StringToHString(base.Params.UserDescription, out userDescription);
					bool flag2 = num == 0;
					if (flag2)
					{
						int num2 = CharParams.put_UserDescription(userDescription);
						wclWinRT.DeleteHString(userDescription);
						bool flag3 = wclHelpers.Failed(num2);
						if (flag3)
						{
							num = 331978;
						}
					}
					result = num;
				}
				else
				{
					result = 0;
				}
				return result;
			}

			/// <summary>
			/// Appends a WinRT presentation format for each entry in
			/// base.Params.PresentationFormats to the vector owned by CharParams, creating each one
			/// through the GattPresentationFormat statics factory. A null or empty array returns 0.
			/// The first failing FromParts or Append stops the loop, and formats already appended
			/// stay in the vector.
			/// </summary>
			private int SetPresentationFormats(IGattLocalCharacteristicParameters CharParams)
			{
				bool flag = base.Params.PresentationFormats == null || base.Params.PresentationFormats.Length == 0;
				int result;
				if (flag)
				{
					result = 0;
				}
				else
				{
					IGattPresentationFormatVector presentationFormats;
					bool flag2 = wclHelpers.Failed(CharParams.get_PresentationFormats(out presentationFormats));
					if (flag2)
					{
						result = 331979;
					}
					else
					{
						IInspectable inspectable;
						bool flag3 = wclWinRT.ActivateFactory(GattPresentationFormatName, typeof(IGattPresentationFormatStatics2).GUID, out inspectable) != 0;
						if (flag3)
						{
							result = 331980;
						}
						else
						{
							IGattPresentationFormatStatics2 gattPresentationFormatStatics = inspectable as IGattPresentationFormatStatics2;
							wclGattCharacteristicFormat[] presentationFormats2 = base.Params.PresentationFormats;
							for (int i = 0; i < presentationFormats2.Length; i++)
							{
								wclGattCharacteristicFormat wclGattCharacteristicFormat = presentationFormats2[i];
								IGattPresentationFormat value;
								bool flag4 = wclHelpers.Failed(gattPresentationFormatStatics.FromParts((byte)wclGattCharacteristicFormat.Format, wclGattCharacteristicFormat.Exponent, wclGattCharacteristicFormat.AUnit, wclGattCharacteristicFormat.NameSpace, wclGattCharacteristicFormat.Description, out value));
								if (flag4)
								{
									result = 331981;
									return result;
								}
								bool flag5 = wclHelpers.Failed(presentationFormats.Append(value));
								if (flag5)
								{
									result = 331982;
									return result;
								}
							}
							result = 0;
						}
					}
				}
				return result;
			}

			/// <summary>
			/// Applies protection, properties, description and presentation formats in that order,
			/// stopping at the first non-zero result and returning it.
			/// </summary>
			private int SetParameters(IGattLocalCharacteristicParameters CharParams)
			{
				int num = this.SetProtection(CharParams);
				bool flag = num == 0;
				if (flag)
				{
					num = this.SetProperties(CharParams);
					bool flag2 = num == 0;
					if (flag2)
					{
						num = this.SetDescription(CharParams);
						bool flag3 = num == 0;
						if (flag3)
						{
							num = this.SetPresentationFormats(CharParams);
						}
					}
				}
				return num;
			}

			/// <summary>
			/// Sends Buffer to every subscribed client and waits for completion. A non-zero wait
			/// result is returned as is, unless the operation reports a failing error code; that
			/// code is then translated by wclMsDecodeAttErrorCode.
			/// </summary>
			private int NotifyClients(IBuffer Buffer)
			{
				IGattClientNotificationVectorResultAsyncOperation gattClientNotificationVectorResultAsyncOperation;
				int num = this.FCharacteristic.NotifyValueAsync(Buffer, out gattClientNotificationVectorResultAsyncOperation);
				bool flag = wclHelpers.Failed(num);
				int result;
				if (flag)
				{
					result = 331816;
				}
				else
				{
					IAsyncInfo asyncInfo;
					try
					{
						asyncInfo = (gattClientNotificationVectorResultAsyncOperation as IAsyncInfo);
					}
					catch
					{
						asyncInfo = null;
					}
					bool flag2 = asyncInfo == null;
					if (flag2)
					{
						result = 331817;
					}
					else
					{
						int num2 = wclWinRT.WaitAsync(asyncInfo);
						// num is reused here to receive the operation's error code, because its
						// earlier status is no longer needed.
						bool flag3 = num2 != 0 && wclHelpers.Succeeded(asyncInfo.get_ErrorCode(out num)) && wclHelpers.Failed(num);
						if (flag3)
						{
							num2 = wclMicrosoft.wclMsDecodeAttErrorCode(num);
						}
						asyncInfo.Close();
						result = num2;
					}
				}
				return result;
			}

			/// <summary>
			/// Notifies only the subscribed client whose session address equals Address. result2
			/// starts at 331868 and is returned unchanged when the list is empty or no entry
			/// matches. Entries whose lookup fails are skipped rather than ending the search. The
			/// loop stops after the first match, whatever that notification's outcome.
			/// </summary>
			private int NotifyClient(IBuffer Buffer, long Address)
			{
				IGattSubscribedClientVectorView gattSubscribedClientVectorView;
				int result = this.FCharacteristic.get_SubscribedClients(out gattSubscribedClientVectorView);
				bool flag = wclHelpers.Failed(result);
				int result2;
				if (flag)
				{
					result2 = 331937;
				}
				else
				{
					uint num;
					result = gattSubscribedClientVectorView.get_Size(out num);
					bool flag2 = wclHelpers.Failed(result);
					if (flag2)
					{
						result2 = 331938;
					}
					else
					{
						bool flag3 = false;
						result2 = 331868;
						bool flag4 = num > 0U;
						if (flag4)
						{
							for (uint num2 = 0U; num2 < num; num2 += 1U)
							{
								IGattSubscribedClient gattSubscribedClient;
								result = gattSubscribedClientVectorView.GetAt(num2, out gattSubscribedClient);
								bool flag5 = wclHelpers.Succeeded(result);
								if (flag5)
								{
									IGattSession gattSession;
									result = gattSubscribedClient.get_Session(out gattSession);
									bool flag6 = wclHelpers.Succeeded(result);
									if (flag6)
									{
										long num3;
										result = wclMicrosoft.wclWinRtGetLeDeviceAddress(gattSession, out num3);
										bool flag7 = wclHelpers.Succeeded(result);
										if (flag7)
										{
											bool flag8 = num3 == Address;
											if (flag8)
											{
												flag3 = true;
												IGattClientNotificationResultAsyncOperation gattClientNotificationResultAsyncOperation;
												result = this.FCharacteristic.NotifyValueForSubscribedClientAsync(Buffer, gattSubscribedClient, out gattClientNotificationResultAsyncOperation);
												bool flag9 = wclHelpers.Failed(result);
												if (flag9)
												{
													result2 = 331816;
												}
												else
												{
													IAsyncInfo asyncInfo;
													try
													{
														asyncInfo = (gattClientNotificationResultAsyncOperation as IAsyncInfo);
													}
													catch
													{
														asyncInfo = null;
													}
													bool flag10 = asyncInfo == null;
													if (flag10)
													{
														result2 = 331817;
													}
													else
													{
														int num4 = wclWinRT.WaitAsync(asyncInfo);
														// When the wait fails with an error code, that code
														// is decoded. If it decodes to 327701, the
														// per-client GattClientNotificationResult is read
														// and its protocol error becomes the result instead.
														bool flag11 = num4 != 0 && wclHelpers.Succeeded(asyncInfo.get_ErrorCode(out result)) && wclHelpers.Failed(result);
														if (flag11)
														{
															num4 = wclMicrosoft.wclMsDecodeAttErrorCode(result);
															IGattClientNotificationResult gattClientNotificationResult = null;
															bool flag12 = num4 == 327701 && wclHelpers.Succeeded(gattClientNotificationResultAsyncOperation.GetResults(out gattClientNotificationResult));
															if (flag12)
															{
																num4 = wclMicrosoft.wclMsGetProtocolError(gattClientNotificationResult);
															}
														}
														asyncInfo.Close();
														result2 = num4;
													}
												}
											}
										}
									}
								}
								bool flag13 = flag3;
								if (flag13)
								{
									break;
								}
							}
						}
					}
				}
				return result2;
			}

			/// <summary>
			/// Closes the session of each current subscriber through IClosable. Entries that cannot
			/// be read, or whose session has no IClosable, are skipped. Nothing is reported, so it
			/// is best effort.
			/// </summary>
			private void CloseAllSessions()
			{
				IGattSubscribedClientVectorView gattSubscribedClientVectorView;
				uint num = 0;
				bool flag = wclHelpers.Succeeded(this.FCharacteristic.get_SubscribedClients(out gattSubscribedClientVectorView)) && wclHelpers.Succeeded(gattSubscribedClientVectorView.get_Size(out num)) && num > 0U;
				if (flag)
				{
					for (uint num2 = 0U; num2 < num; num2 += 1U)
					{
						IGattSubscribedClient gattSubscribedClient;
						IGattSession gattSession = null;
						bool flag2 = wclHelpers.Succeeded(gattSubscribedClientVectorView.GetAt(num2, out gattSubscribedClient)) && wclHelpers.Succeeded(gattSubscribedClient.get_Session(out gattSession));
						if (flag2)
						{
							IClosable closable;
							try
							{
								closable = (gattSession as IClosable);
							}
							catch
							{
								closable = null;
							}
							bool flag3 = closable != null;
							if (flag3)
							{
								closable.Close();
							}
						}
					}
				}
			}

			/// <summary>
			/// Creates the WinRT characteristic on the owning service's provider. The steps are:
			/// get the IGattLocalService, create a parameters object, fill it with SetParameters,
			/// then create and wait for the characteristic. After that it adds the custom
			/// descriptors and registers the event handlers. Each step runs only if the one before
			/// it returned 0, and the first failing code is returned.
			/// </summary>
			protected override int HalAdd()
			{
				IGattLocalService provider;
				// The service is cast to wclMicrosoftGattLocalService, so the characteristic must
				// belong to that service type.
				bool flag = wclHelpers.Failed(((wclMicrosoft.wclMicrosoftGattLocalService)this.Service).Provider.get_Service(out provider));
				int result;
				if (flag)
				{
					result = 331920;
				}
				else
				{
					IInspectable inspectable;
					int num = wclWinRT.CreateInstance(GattLocalCharacteristicParametersName, typeof(IGattLocalCharacteristicParameters).GUID, out inspectable);
					bool flag2 = num != 0;
					if (flag2)
					{
						num = 331921;
					}
					else
					{
						IGattLocalCharacteristicParameters charParams = inspectable as IGattLocalCharacteristicParameters;
						num = this.SetParameters(charParams);
						bool flag3 = num == 0;
						if (flag3)
						{
							IGattLocalCharacteristicResultAsyncOperation gattLocalCharacteristicResultAsyncOperation;
							bool flag4 = wclHelpers.Failed(provider.CreateCharacteristicAsync(wclMicrosoft.wclGattUuidToGuid(this.Uuid), charParams, out gattLocalCharacteristicResultAsyncOperation));
							if (flag4)
							{
								num = 331816;
							}
							else
							{
								IAsyncInfo asyncInfo;
								try
								{
									asyncInfo = (gattLocalCharacteristicResultAsyncOperation as IAsyncInfo);
								}
								catch
								{
									asyncInfo = null;
								}
								bool flag5 = asyncInfo == null;
								if (flag5)
								{
									num = 331817;
								}
								else
								{
									num = wclWinRT.WaitAsync(asyncInfo);
									// A WaitAsync result of 77833 is remapped to 331925; other
									// non-zero wait results are returned unchanged.
									bool flag6 = num == 77833;
									if (flag6)
									{
										num = 331925;
									}
									bool flag7 = num == 0;
									if (flag7)
									{
										IGattLocalCharacteristicResult gattLocalCharacteristicResult;
										bool flag8 = wclHelpers.Failed(gattLocalCharacteristicResultAsyncOperation.GetResults(out gattLocalCharacteristicResult)) || gattLocalCharacteristicResult == null;
										if (flag8)
										{
											num = 331818;
										}
										else
										{
											// FCharacteristic is assigned directly by
											// get_Characteristic, so a null returned here is also
											// treated as failure.
											bool flag9 = wclHelpers.Failed(gattLocalCharacteristicResult.get_Characteristic(out this.FCharacteristic)) || this.FCharacteristic == null;
											if (flag9)
											{
												num = 331926;
											}
											else
											{
												num = this.AddCustomDescriptors();
												bool flag10 = num == 0;
												if (flag10)
												{
													num = this.SetEventHandlers();
												}
												// If adding descriptors or registering handlers
												// fails, the reference is dropped so that
												// Characteristic reads null and later calls see the
												// characteristic as not added.
												bool flag11 = num != 0;
												if (flag11)
												{
													this.FCharacteristic = null;
												}
											}
										}
									}
									asyncInfo.Close();
								}
							}
						}
					}
					result = num;
				}
				return result;
			}

			/// <summary>
			/// Removes the subscription, read and write handlers, zeroes their tokens, closes the
			/// subscribed sessions and then drops the characteristic reference. FCharacteristic is
			/// used without a null check, so a successful HalAdd must come first. It returns 0 in
			/// every case.
			/// </summary>
			protected override int HalRemove()
			{
				this.FCharacteristic.remove_SubscribedClientsChanged(this.FClientsToken);
				this.FClientsToken.value = 0L;
				this.FCharacteristic.remove_ReadRequested(this.FReadEventToken);
				this.FReadEventToken.value = 0L;
				this.FCharacteristic.remove_WriteRequested(this.FWriteEventToken);
				this.FWriteEventToken.value = 0L;
				this.CloseAllSessions();
				this.FCharacteristic = null;
				return 0;
			}

			/// <summary>
			/// Wraps Data in a WinRT buffer and sends it. Address 0 means all subscribed clients
			/// through NotifyClients; any other value targets one client through NotifyClient. For
			/// example, Data {1, 2} with Address 0 sends a 2-byte notification to all subscribers.
			/// A DataWriter creation failure returns its status, and a WriteBytes failure returns
			/// WCL_E_OUT_OF_MEMORY.
			/// </summary>
			protected override int HalNotify(long Address, byte[] Data)
			{
				IInspectable inspectable;
				int num = wclWinRT.CreateInstance("Windows.Storage.Streams.DataWriter", typeof(IDataWriter).GUID, out inspectable);
				bool flag = num == 0;
				if (flag)
				{
					IDataWriter dataWriter = inspectable as IDataWriter;
					bool flag2 = wclHelpers.Failed(dataWriter.WriteBytes((uint)Data.Length, Data));
					if (flag2)
					{
						num = wclErrors.WCL_E_OUT_OF_MEMORY;
					}
					else
					{
						IBuffer buffer;
						bool flag3 = wclHelpers.Failed(dataWriter.DetachBuffer(out buffer));
						if (flag3)
						{
							// A failed DetachBuffer is reported as code 77834, the same code
							// CreateDescriptorParams uses for that step.
							num = 77834;
						}
						else
						{
							bool flag4 = Address == 0L;
							if (flag4)
							{
								num = this.NotifyClients(buffer);
							}
							else
							{
								num = this.NotifyClient(buffer, Address);
							}
						}
					}
				}
				return num;
			}

			/// <summary>
			/// Creation only stores the service, UUID and parameters in the base class; no WinRT
			/// object exists until HalAdd runs.
			/// </summary>
			public wclMicrosoftGattLocalCharacteristic(wclGattLocalService Service, wclGattUuid Uuid, wclGattLocalCharacteristicParameters Params) : base(Service, Uuid, Params)
			{
				this.FCharacteristic = null;
			}

			/// <summary>
			/// Exposes the WinRT characteristic. It is null unless HalAdd has succeeded and
			/// HalRemove has not run since.
			/// </summary>
			public IGattLocalCharacteristic Characteristic
			{
				get
				{
					return this.FCharacteristic;
				}
			}
		}

		private partial class wclMicrosoftGattLocalService : wclGattLocalService
		{
			private IGattServiceProvider FProvider = null;
		}
	}
}
