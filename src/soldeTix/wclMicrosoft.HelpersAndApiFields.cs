/*
 * Translates between Windows Runtime Bluetooth results and the library's own integer error codes
 * and UUID form, and holds the shared interop state for the Microsoft stack. Pairing statuses,
 * GATT communication statuses, HRESULTs and ATT protocol error bytes each go through their own
 * switch or lookup table, with 0 meaning success throughout. Protocol error bytes are matched in
 * both directions against the runtime's GattProtocolError statics rather than against fixed byte
 * values. The device lookup helpers share one sequence: activate a statics factory, start an async
 * lookup, block on it with WaitAsync, read the result, then close the async info. The GUID
 * constants and the static fields at the end, which all start as null, are shared by every part of
 * this partial class.
 */
using System;
using System.Runtime.InteropServices;

namespace soldeTix
{
	internal static partial class wclMicrosoft
	{
		/// <summary>
		/// Maps a WinRT device pairing result to a library error code. Paired becomes 0, each other
		/// listed status gets its own code, and any value not listed falls to a single catch-all
		/// code, so an unexpected enum value never throws.
		/// </summary>
		private static int wclWinRtConvertPairStatus(wclCommon.wclWinRT.DevicePairingResultStatus Status)
		{
			switch (Status)
			{
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_Paired:
					return 0;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_AlreadyPaired:
					return 331865;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_NotReadyToPair:
					return 331844;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_NotPaired:
					return 331845;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_ConnectionRejected:
					return 331846;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_TooManyConnections:
					return 331847;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_HardwareFailure:
					return 331848;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_AuthenticationTimeout:
					return 331849;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_AuthenticationNotAllowed:
					return 331850;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_AuthenticationFailure:
					return 331851;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_NoSupportedProfiles:
					return 331852;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_ProtectionLevelCouldNotBeMet:
					return 331853;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_AccessDenied:
					return 331854;
				case 
					wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_InvalidCeremonyData:
					return 331855;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_PairingCanceled:
					return 331856;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_OperationAlreadyInProgress:
					return 331857;
				case 
					wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_RequiredHandlerNotRegistered:
					return 331858;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_RejectedByHandler:
					return 331859;
				case 
					wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_RemoteDeviceHasAssociation:
					return 331860;
				case wclCommon.wclWinRT.DevicePairingResultStatus.DevicePairingResultStatus_Failed:
					return 331861;
				default:
					return 331976;
			}
		}

		/// <summary>
		/// Turns an HRESULT from the Windows GATT API into a library error code. Zero stays zero,
		/// HRESULTs that wrap a Win32 code are unwrapped and handed to the Win32 decoder, the
		/// 0x8065xxxx values are matched one by one, and anything else gets a generic code.
		/// </summary>
		private static int wclMsDecodeAttErrorCode(int Res)
		{
			if (Res == 0)
				return 0;

			// A high word of 0x8007 marks a Win32 error wrapped as an HRESULT, and masking keeps
			// only its low 16 bits. For example 0x80070005 leaves 5, which is then passed to
			// wclDecodeMicrosoftError.
			if (((uint)Res & 0xffff0000) == 0x80070000)
			{
				Res &= 0xffff;
				// Win32 code 234 is treated as success and returns 0 instead of being decoded.
				if (Res == 234)
					return 0;
				else
					return wclDecodeMicrosoftError((uint)Res);
			}

			uint uRes = (uint)Res;
			// The comparison is done on the unsigned value so the high-bit constants match.
			// 0x8065000E breaks the running sequence and maps to the same code that
			// wclMsEncodeProtocolError pairs with UnlikelyError.
			switch (uRes)
			{
				case 0x80650001: return 331776;
				case 0x80650002: return 331777;
				case 0x80650003: return 331778;
				case 0x80650004: return 331779;
				case 0x80650005: return 331780;
				case 0x80650006: return 331781;
				case 0x80650007: return 331782;
				case 0x80650008: return 331783;
				case 0x80650009: return 331784;
				case 0x8065000A: return 331785;
				case 0x8065000B: return 331786;
				case 0x8065000C: return 331787;
				case 0x8065000D: return 331788;
				case 0x8065000E: return 331803;
				case 0x8065000F: return 331789;
				case 0x80650010: return 331790;
				case 0x80650011: return 331791;
				case E_BLUETOOTH_ATT_PROTOCOL_ERROR: return 331910;
				// Any value not listed, including unlisted values in the same 0x8065 range, gets
				// this generic code. wclMsDecodeCommunicationStatus also uses this code for its
				// unlisted cases.
				default: return 327701;
			}
		}

		/// <summary>
		/// Converts a library error code back into the ATT protocol error byte that the runtime
		/// reports for it, by reading the matching GattProtocolError property. A code of 0 maps to
		/// 0. The table mirrors wclMsDecodeProtocolError, so a code produced there gives back its
		/// original byte here.
		/// </summary>
		private static byte wclMsEncodeProtocolError(int Error)
		{
			if (Error == 0)
				return 0;

			// The fallback byte is the low byte of 129. It is used when the factory can't be
			// activated, when the code is not in the table, or when the property getter fails.
			byte bVal = wclCommon.wclHelpers.LoByte(wclCommon.wclHelpers.LoWord(129u));
			// Res starts out as a failure, so a failed activation or an unmatched code leaves it
			// failed and the fallback below applies.
			int Res = unchecked((int)0x80004005); // E_FAIL
			wclCommon.wclWinRT.IInspectable Factory;
			// ActivateFactory returns 0 on success. The statics interface is requested by the GUID
			// of its managed declaration.
			if (wclCommon.wclWinRT.ActivateFactory(GattProtocolErrorName, typeof(IGattProtocolErrorStatics).GUID, out Factory) == 0)
			{
				IGattProtocolErrorStatics Statics = (IGattProtocolErrorStatics)Factory;

				switch (Error)
				{
					case 331776:
						Res = Statics.get_InvalidHandle(out bVal);
						break;
					case 331777:
						Res = Statics.get_ReadNotPermitted(out bVal);
						break;
					case 331778:
						Res = Statics.get_WriteNotPermitted(out bVal);
						break;
					case 331779:
						Res = Statics.get_InvalidPdu(out bVal);
						break;
					case 331780:
						Res = Statics.get_InsufficientAuthentication(out bVal);
						break;
					case 331781:
						Res = Statics.get_RequestNotSupported(out bVal);
						break;
					case 331782:
						Res = Statics.get_InvalidOffset(out bVal);
						break;
					case 331783:
						Res = Statics.get_InsufficientAuthorization(out bVal);
						break;
					case 331784:
						Res = Statics.get_PrepareQueueFull(out bVal);
						break;
					case 331785:
						Res = Statics.get_AttributeNotFound(out bVal);
						break;
					case 331786:
						Res = Statics.get_AttributeNotLong(out bVal);
						break;
					case 331787:
						Res = Statics.get_InsufficientEncryptionKeySize(out bVal);
						break;
					case 331788:
						Res = Statics.get_InvalidAttributeValueLength(out bVal);
						break;
					case 331803:
						Res = Statics.get_UnlikelyError(out bVal);
						break;
					case 331789:
						Res = Statics.get_InsufficientEncryption(out bVal);
						break;
					case 331790:
						Res = Statics.get_UnsupportedGroupType(out bVal);
						break;
					case 331791:
						Res = Statics.get_InsufficientResources(out bVal);
						break;
				}
			}

			// After a failed getter the out value is not relied on, and the fallback byte is put
			// back.
			if (wclCommon.wclHelpers.Failed(Res)) bVal = wclCommon.wclHelpers.LoByte(
				wclCommon.wclHelpers.LoWord(129u));

			return bVal;
		}

		/// <summary>
		/// Finds which GattProtocolError property holds the given byte by reading the properties in
		/// turn, and returns the matching library code. The first match wins, and getters that fail
		/// are skipped. A byte of 0 returns 0. An unknown byte or a failed activation returns
		/// 331910, the same code that a ProtocolError communication status maps to.
		/// </summary>
		private static int wclMsDecodeProtocolError(byte Error)
		{
			if (Error == 0)
				return 0;

			wclCommon.wclWinRT.IInspectable Factory;
			if (wclCommon.wclWinRT.ActivateFactory(GattProtocolErrorName, typeof(IGattProtocolErrorStatics).GUID, out Factory) != 0)
				return 331910;

			IGattProtocolErrorStatics Statics = (IGattProtocolErrorStatics)Factory;

			byte bVal;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_InvalidHandle(out bVal))) if (bVal == Error) return 331776;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_ReadNotPermitted(out bVal))) if (bVal == Error) return 331777;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_WriteNotPermitted(out bVal))) if (bVal == Error) return 331778;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_InvalidPdu(out bVal))) if (bVal == Error) return 331779;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_InsufficientAuthentication(out bVal))) if (bVal == Error) return 331780;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_RequestNotSupported(out bVal))) if (bVal == Error) return 331781;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_InvalidOffset(out bVal))) if (bVal == Error) return 331782;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_InsufficientAuthorization(out bVal))) if (bVal == Error) return 331783;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_PrepareQueueFull(out bVal))) if (bVal == Error) return 331784;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_AttributeNotFound(out bVal))) if (bVal == Error) return 331785;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_AttributeNotLong(out bVal))) if (bVal == Error) return 331786;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_InsufficientEncryptionKeySize(out bVal))) if (bVal == Error) return 331787;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_InvalidAttributeValueLength(out bVal))) if (bVal == Error) return 331788;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_UnlikelyError(out bVal))) if (bVal == Error) return 331803;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_InsufficientEncryption(out bVal))) if (bVal == Error) return 331789;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_UnsupportedGroupType(out bVal))) if (bVal == Error) return 331790;
			if (wclCommon.wclHelpers.Succeeded(Statics.get_InsufficientResources(out bVal))) if (bVal == Error) return 331791;

			return 331910;
		}

		/// <summary>
		/// Extracts a byte from the boxed ProtocolError value. Managed values are converted
		/// directly. COM objects, and values that Convert.ToByte rejects, are read through the
		/// WinRT IByteReference interface. 0xff is returned when neither way works.
		/// </summary>
		private static byte ByteRefToByte(object ByteRef)
		{
			// COM objects skip Convert.ToByte and go straight to the interface query. A conversion
			// exception also falls through to that query.
			if (!ByteRef.GetType().IsCOMObject)
			{
				try
				{
					return Convert.ToByte(ByteRef);
				}
				catch
				{
				}
			}

			wclCommon.wclWinRT.IByteReference res;
			// An as cast on a COM object performs an interface query, and any exception it raises
			// is treated as the interface being absent.
			try { res = ByteRef as wclCommon.wclWinRT.IByteReference; }
			catch { res = null; }

			byte bVal;
			if ((res != null) && wclCommon.wclHelpers.Succeeded(res.get_Value(out bVal)))
				return bVal;
			else
				return 0xff;
		}

		/// <summary>
		/// Reads and decodes the optional protocol error byte of a read result. The ProtocolError
		/// getter used here is on IGattReadResult2, so the result is cast to it first. If the cast
		/// fails, the getter fails or the value is null, the result is 331910 rather than 0.
		/// </summary>
		private static int wclMsGetProtocolError(wclMicrosoft.IGattReadResult Res)
		{
			int Res1;
			IGattReadResult2 Res2;

			Res1 = 331910;

			try { Res2 = Res as IGattReadResult2; }
			catch { Res2 = null;  }

			object ptr;
			byte bVal;

			if ((Res2 != null) && wclCommon.wclHelpers.Succeeded(Res2.get_ProtocolError(out ptr)) && (ptr != null))
			{
				bVal = ByteRefToByte(ptr);
				Res1 = wclMsDecodeProtocolError(bVal);
			}
			return Res1;
		}

		/// <summary>
		/// Same steps as the read-result overload, but the ProtocolError getter is on the result
		/// interface itself, so no cast is needed. A missing byte still yields the failure code
		/// 331910, never 0.
		/// </summary>
		private static int wclMsGetProtocolError(wclMicrosoft.IGattCharacteristicsResult Res)
		{
			int Res1;
			object ptr;
			byte bVal;

			Res1 = 331910;

			if (wclCommon.wclHelpers.Succeeded(Res.get_ProtocolError(out ptr)) && (ptr != null))
			{
				bVal = ByteRefToByte(ptr);
				Res1 = wclMsDecodeProtocolError(bVal);
			}
			return Res1;
		}

		/// <summary>
		/// Same pattern as the characteristics-result overload, applied to a service discovery
		/// result.
		/// </summary>
		private static int wclMsGetProtocolError(wclMicrosoft.IGattDeviceServicesResult Res)
		{
			int Res1;
			object ptr;
			byte bVal;

			Res1 = 331910;

			if (wclCommon.wclHelpers.Succeeded(Res.get_ProtocolError(out ptr)) && (ptr != null))
			{
				bVal = ByteRefToByte(ptr);
				Res1 = wclMsDecodeProtocolError(bVal);
			}
			return Res1;
		}

		/// <summary>
		/// Same pattern as the characteristics-result overload, applied to a descriptor discovery
		/// result.
		/// </summary>
		private static int wclMsGetProtocolError(wclMicrosoft.IGattDescriptorsResult Res)
		{
			int Res1;
			object ptr;
			byte bVal;

			Res1 = 331910;

			if (wclCommon.wclHelpers.Succeeded(Res.get_ProtocolError(out ptr)) && (ptr != null))
			{
				bVal = ByteRefToByte(ptr);
				Res1 = wclMsDecodeProtocolError(bVal);
			}
			return Res1;
		}

		/// <summary>
		/// Same pattern as the characteristics-result overload, applied to a write result.
		/// </summary>
		private static int wclMsGetProtocolError(wclMicrosoft.IGattWriteResult Res)
		{
			int Res1;
			object ptr;
			byte bVal;

			Res1 = 331910;

			if (wclCommon.wclHelpers.Succeeded(Res.get_ProtocolError(out ptr)) && (ptr != null))
			{
				bVal = ByteRefToByte(ptr);
				Res1 = wclMsDecodeProtocolError(bVal);
			}
			return Res1;
		}

		/// <summary>
		/// Same pattern as the characteristics-result overload, applied to a client notification
		/// result.
		/// </summary>
		private static int wclMsGetProtocolError(wclMicrosoft.IGattClientNotificationResult Res)
		{
			int Res1;
			object ptr;
			byte bVal;

			Res1 = 331910;

			if (wclCommon.wclHelpers.Succeeded(Res.get_ProtocolError(out ptr)) && (ptr != null))
			{
				bVal = ByteRefToByte(ptr);
				Res1 = wclMsDecodeProtocolError(bVal);
			}
			return Res1;
		}

		/// <summary>
		/// Maps a GATT communication status to a library code. Success becomes 0, ProtocolError
		/// becomes 331910 (the code the protocol error helpers also fall back to), and any unlisted
		/// status gets the generic 327701.
		/// </summary>
		private static int wclMsDecodeCommunicationStatus(wclMicrosoft.GattCommunicationStatus Status)
		{
			switch (Status)
			{
				case wclMicrosoft.GattCommunicationStatus.GattCommunicationStatus_Success:
					return 0;
				case wclMicrosoft.GattCommunicationStatus.GattCommunicationStatus_Unreachable:
					return 331807;
				case wclMicrosoft.GattCommunicationStatus.GattCommunicationStatus_ProtocolError:
					return 331910;
				case wclMicrosoft.GattCommunicationStatus.GattCommunicationStatus_AccessDenied:
					return 331799;
				default:
					return 327701;
			}
		}

		/// <summary>
		/// Any address type other than Public or Random, including values outside the enum, becomes
		/// atUnspecified.
		/// </summary>
		private static soldeTixAddressType wclMsConvertLeAddressType(
			wclMicrosoft.BluetoothAddressType AddressType)
		{
			switch (AddressType)
			{
				case wclMicrosoft.BluetoothAddressType.BluetoothAddressType_Public:
					return soldeTixAddressType.atPublic;
				case wclMicrosoft.BluetoothAddressType.BluetoothAddressType_Random:
					return soldeTixAddressType.atRandom;
				default:
					return soldeTixAddressType.atUnspecified;
			}
		}

		/// <summary>
		/// Runs a full collection, waits for finalizers, then does both again. Objects that only
		/// become unreachable once the first round of finalizers has run are collected in the
		/// second round.
		/// </summary>
		private static void ForceGcCollect()
		{
			GC.Collect(GC.MaxGeneration);
			GC.WaitForPendingFinalizers();
			GC.Collect(GC.MaxGeneration);
			GC.WaitForPendingFinalizers();
		}

		/// <summary>
		/// Looks up a BLE device by its 64-bit address through the WinRT BluetoothLEDevice statics
		/// and waits synchronously for the async operation. Each failing step returns its own code.
		/// Device is set to null first, so it is null after an early return.
		/// </summary>
		private static int wclWinRtGetLeDeviceInstance(long Address, out IBluetoothLEDevice Device)
		{
			wclCommon.wclWinRT.IInspectable factory;
			IBluetoothLEDeviceAsyncOperation async;
			wclCommon.wclWinRT.IAsyncInfo info;

			Device = null;

			int Res = wclCommon.wclWinRT.ActivateFactory(BluetoothLEDeviceName, typeof(IBluetoothLEDeviceStatics).GUID,
				out factory);
			if (Res != 0) return 331814;

			IBluetoothLEDeviceStatics stat = (IBluetoothLEDeviceStatics)factory;

			// The address is reinterpreted as unsigned, so a negative long maps to an address with
			// the top bit set. For example, -1 becomes 0xFFFFFFFFFFFFFFFF.
			if (wclCommon.wclHelpers.Failed(stat.FromBluetoothAddressAsync((UInt64)Address, out async)))
			{
				Res = 331816;
			}
			else
			{
				// The operation must also expose IAsyncInfo so it can be waited on and closed. A
				// failed cast is reported with its own code.
				try { info = async as wclCommon.wclWinRT.IAsyncInfo; }
				catch { info = null; }
				if (info == null) Res = 331817;
				else
				{
					Res = wclCommon.wclWinRT.WaitAsync(info);
					// A WaitAsync result of 77833 is replaced by this method's own code. Other
					// nonzero results are passed through unchanged.
					if (Res == 77833) Res = 331815;

					if (Res == 0)
					{
						// A successful GetResults that yields a null device is treated as a
						// separate failure, so a return of 0 means Device is set.
						if (wclCommon.wclHelpers.Failed(async.GetResults(out Device)))
							Res = 331818;
						else if (Device == null)
							Res = 331868;
						else
							Res = 0;
					}

					// Once the cast has succeeded, the async info is closed whether or not the
					// wait and GetResults succeeded.
					info.Close();
				}
			}

			return Res;
		}

		/// <summary>
		/// Same lookup as the address overload, but it starts from a device id HSTRING, as
		/// wclWinRtGetLeDeviceAddress does. Factory, cast and wait failures return -1, while a
		/// failing FromIdAsync or GetResults returns its raw HRESULT, so the caller below tests the
		/// result with Succeeded rather than comparing it to 0. The HSTRING is not released here.
		/// </summary>
		private static int wclWinRtGetLeDeviceInstance(IntPtr Id, out IBluetoothLEDevice Device)
		{
			wclCommon.wclWinRT.IInspectable factory;
			IBluetoothLEDeviceAsyncOperation async;

			Device = null;

			int Res = wclCommon.wclWinRT.ActivateFactory(BluetoothLEDeviceName, typeof(IBluetoothLEDeviceStatics).GUID,
				out factory);
			if (Res != 0) return -1;

			IBluetoothLEDeviceStatics stat = (IBluetoothLEDeviceStatics)factory;

			Res = stat.FromIdAsync(Id, out async);
			if (wclCommon.wclHelpers.Succeeded(Res))
			{
				wclCommon.wclWinRT.IAsyncInfo info;
				try { info = async as wclCommon.wclWinRT.IAsyncInfo; }
				catch { info = null; }
				if (info == null) Res = -1;
				else
				{
					// Every nonzero wait result becomes -1 here, whereas the address overload
					// keeps the value.
					if (wclCommon.wclWinRT.WaitAsync(info) != 0) Res = -1;
					else
					{
						Res = async.GetResults(out Device);
						// A successful call that yields no device is turned into -1, so success
						// always means Device is set.
						if (wclCommon.wclHelpers.Succeeded(Res) && (Device == null))
							Res = -1;
					}

					info.Close();
				}
			}

			return Res;
		}

		/// <summary>
		/// Classic Bluetooth counterpart of the address-based LE lookup. It follows the same steps
		/// and has its own set of error codes.
		/// </summary>
		private static int wclWinRtGetDeviceInstance(long Address, out IBluetoothDevice Device)
		{
			wclCommon.wclWinRT.IInspectable factory;
			IBluetoothDeviceAsyncOperation async;
			wclCommon.wclWinRT.IAsyncInfo info;

			Device = null;

			int Res = wclCommon.wclWinRT.ActivateFactory(BluetoothDeviceName, typeof(IBluetoothDeviceStatics).GUID,
				out factory);
			if (Res != 0) return 327790;

			IBluetoothDeviceStatics stat = (IBluetoothDeviceStatics)factory;

			if (wclCommon.wclHelpers.Failed(stat.FromBluetoothAddressAsync((UInt64)Address, out async)))
			{
				Res = 327791;
			}
			else
			{
				try { info = async as wclCommon.wclWinRT.IAsyncInfo; }
				catch { info = null; }
				if (info == null) Res = 327792;
				else
				{
					Res = wclCommon.wclWinRT.WaitAsync(info);
					if (Res == 77833) Res = 327793;

					if (Res == 0)
					{
						if (wclCommon.wclHelpers.Failed(async.GetResults(out Device)))
							Res = 327794;
						else if (Device == null)
							Res = 327716;
						else
							Res = 0;
					}

					info.Close();
				}
			}

			return Res;
		}

		/// <summary>
		/// Classic device lookup by id string. Unlike the LE id overload, it reports each failing
		/// step with a distinct code, the same way the address overloads do.
		/// </summary>
		private static int wclWinRtGetDeviceInstance(IntPtr Id, out IBluetoothDevice Device)
		{
			wclCommon.wclWinRT.IInspectable factory;
			IBluetoothDeviceAsyncOperation async;
			Device = null;

			int Res = wclCommon.wclWinRT.ActivateFactory(BluetoothDeviceName, typeof(IBluetoothDeviceStatics).GUID,
				out factory);
			if (Res != 0) return 327790;

			IBluetoothDeviceStatics stat = (IBluetoothDeviceStatics)factory;

			if (wclCommon.wclHelpers.Failed(stat.FromIdAsync(Id, out async)))
			{
				Res = 327791;
			}
			else
			{
				wclCommon.wclWinRT.IAsyncInfo info;
				try { info = async as wclCommon.wclWinRT.IAsyncInfo; }
				catch { info = null; }
				if (info == null) Res = 327792;
				else
				{
					Res = wclCommon.wclWinRT.WaitAsync(info);
					if (Res == 77833) Res = 327793;

					if (Res == 0)
					{
						if (wclCommon.wclHelpers.Failed(async.GetResults(out Device)))
							Res = 327794;
						else if (Device == null)
							Res = 327716;
						else
							Res = 0;
					}

					info.Close();
				}
			}

			return Res;
		}

		/// <summary>
		/// Resolves the BLE address behind a GATT session in four steps: session to device id, id
		/// to HSTRING, HSTRING to BluetoothLEDevice, then the device's address. Address stays 0
		/// unless every step succeeds, and the result of the step that failed is returned.
		/// </summary>
		private static int wclWinRtGetLeDeviceAddress(IGattSession Session, out long Address)
		{
			int Res;
			IBluetoothDeviceId devID;
			IntPtr pID;
			IBluetoothLEDevice dev;
			UInt64 uVal;

			Address = 0;

			Res = Session.get_DeviceId(out devID);
			if (wclCommon.wclHelpers.Succeeded(Res))
			{
				Res = devID.get_Id(out pID);
				if (wclCommon.wclHelpers.Succeeded(Res))
				{
					Res = wclWinRtGetLeDeviceInstance(pID, out dev);
					if (wclCommon.wclHelpers.Succeeded(Res))
					{
						Res = dev.get_BluetoothAddress(out uVal);
						if (wclCommon.wclHelpers.Succeeded(Res)) Address = (long)uVal;
					}
					// The HSTRING from get_Id is deleted after the lookup, whether or not the
					// lookup succeeded.
					wclCommon.wclWinRT.DeleteHString(pID);
				}
			}

			return Res;
		}

		/// <summary>
		/// Expands a 16-bit UUID into a full GUID by putting it in the first field of the Bluetooth
		/// base UUID and keeping the base's other fields. Long UUIDs are returned unchanged. For
		/// example, short UUID 0x180D gives the base UUID with its first field set to 0x0000180D.
		/// </summary>
		private static Guid wclGattUuidToGuid(wclGattUuid Uuid)
		{
			if (Uuid.IsShortUuid)
			{
				// ToByteArray stores the first three fields little-endian, which is how
				// BitConverter reads them back on little-endian machines.
				byte[] tmp = wclUUIDs.Bluetooth_Base_UUID.ToByteArray();
				Int16 d2 = BitConverter.ToInt16(tmp, 4);
				Int16 d3 = BitConverter.ToInt16(tmp, 6);
				byte[] d4 = new byte[8];
				Buffer.BlockCopy(tmp, 8, d4, 0, 8);

				// The short value is widened to fill the whole first field, so the base's own
				// first field is dropped and the upper 16 bits become 0.
				return new Guid((int)Uuid.ShortUuid, d2, d3, d4);
			}
			else
				return Uuid.LongUuid;
		}

		private static IntPtr wclMicrosoftCreateMutex()
		{
			return wclCommon.wclHelpers.CreateMutex("BluetoothRadio_Microsoft", true, false);
		}

		/// <summary>
		/// Copies a native BTH_LE_UUID into the library UUID form, copying only the union member
		/// that IsShortUuid selects.
		/// </summary>
		private static wclGattUuid wclGattUuidToUuid(BTH_LE_UUID Uuid)
		{
			wclGattUuid Res = new wclGattUuid()
			{
				IsShortUuid = Uuid.IsShortUuid
			};
			if (Res.IsShortUuid)
				Res.ShortUuid = Uuid.Uuid.ShortUuid;
			else
				Res.LongUuid = Uuid.Uuid.LongUuid;
			return Res;
		}

		/// <summary>
		/// Reverse of wclGattUuidToUuid. Only the member chosen by IsShortUuid is written, and the
		/// rest of the union keeps its default.
		/// </summary>
		private static BTH_LE_UUID wclUuidToGattUuid(wclGattUuid Uuid)
		{
			BTH_LE_UUID Res = new BTH_LE_UUID()
			{
				IsShortUuid = Uuid.IsShortUuid
			};
			if (Uuid.IsShortUuid)
				Res.Uuid.ShortUuid = Uuid.ShortUuid;
			else
				Res.Uuid.LongUuid = Uuid.LongUuid;
			return Res;
		}

		/// <summary>
		/// Splits a WinRT GUID into a short or long UUID. The low 16 bits of the first field are
		/// cleared and the result is compared with the Bluetooth base UUID. On a match those 16
		/// bits become the short UUID; otherwise the full GUID is kept. For example, a base-form
		/// GUID with first field 0x0000180D gives short 0x180D, while first field 0x1234180D stays
		/// long because its upper bits survive the mask.
		/// </summary>
		private static wclGattUuid wclWrtGattGuidToUuid(Guid Guid)
		{
			byte[] tmp = Guid.ToByteArray();
			uint d0 = BitConverter.ToUInt32(tmp, 0);
			Int16 d1 = BitConverter.ToInt16(tmp, 4);
			Int16 d2 = BitConverter.ToInt16(tmp, 6);
			byte[] d3 = new byte[8];
			Buffer.BlockCopy(tmp, 8, d3, 0, 8);

			// Masking removes the part that would carry a short UUID, so the comparison below
			// checks only the fixed base bits.
			uint mask = d0 & 0xffff0000;
			Guid g = new Guid((int)mask, d1, d2, d3);

			wclGattUuid Res = new wclGattUuid();
			if (g == wclUUIDs.Bluetooth_Base_UUID)
			{
				Res.IsShortUuid = true;
				Res.ShortUuid = (UInt16)(d0 & 0x0000ffff);
			}
			else
			{
				Res.IsShortUuid = false;
				Res.LongUuid = Guid;
			}

			return Res;
		}

		/// <summary>
		/// Any level other than the three listed, plain included, maps to
		/// GattProtectionLevel_Plain.
		/// </summary>
		private static GattProtectionLevel wclWrtGattConvertProtection(wclGattProtectionLevel Protection)
		{
			switch (Protection)
			{
				case wclGattProtectionLevel.plAuthentication:
					return GattProtectionLevel.GattProtectionLevel_AuthenticationRequired;
				case wclGattProtectionLevel.plEncryption:
					return GattProtectionLevel.GattProtectionLevel_EncryptionRequired;
				case wclGattProtectionLevel.plEncryptionAndAuthentication:
					return GattProtectionLevel.GattProtectionLevel_EncryptionAndAuthenticationRequired;
				default:
					return GattProtectionLevel.GattProtectionLevel_Plain;
			}
		}

		/// <summary>
		/// Entry point that creates the radio object for this stack. Each call creates a new
		/// wclMicrosoftRadio.
		/// </summary>
		public static soldeTixRadio Load(soldeTixManager Manager)
		{
			return new wclMicrosoftRadio(Manager);
		}

		private static readonly Guid CLSID_BluetoothRadioManager =
			new Guid(0xafd198ac, 0x5f30, 0x4e89, 0xa7, 0x89, 0x5d, 0xdf, 0x60, 0xa6, 0x93, 0x66);

		/// <summary>
		/// Platform-defined device class and device interface GUIDs, kept under their Windows SDK
		/// names.
		/// </summary>
		private static readonly Guid GUID_DEVCLASS_BLUETOOTH =
			new Guid(0xE0CBF06C, 0xCD8B, 0x4647, 0xBB, 0x8A, 0x26, 0x3B, 0x43, 0xF0, 0xF9, 0x74);
		private static readonly Guid GUID_BTHPORT_DEVICE_INTERFACE =
			new Guid(0x0850302A, 0xB344, 0x4fda, 0x9B, 0xE9, 0x90, 0x57, 0x6B, 0x8D, 0x46, 0xF0);
		private static readonly Guid GUID_BTH_RFCOMM_SERVICE_DEVICE_INTERFACE =
			new Guid(0xb142fc3e, 0xfa4e, 0x460b, 0x8a, 0xbc, 0x07, 0x2b, 0x62, 0x8b, 0x3c, 0x70);
		private static readonly Guid GUID_BLUETOOTHLE_DEVICE_INTERFACE =
			new Guid(0x781aee18, 0x7733, 0x4ce4, 0xad, 0xd0, 0x91, 0xf4, 0x1c, 0x67, 0xb5, 0x92);
		private static readonly Guid GUID_BLUETOOTH_GATT_SERVICE_DEVICE_INTERFACE =
			new Guid(0x6e3bb679, 0x4372, 0x40c8, 0x9e, 0xaa, 0x45, 0x09, 0xdf, 0x26, 0x0c, 0xd8);

		/// <summary>
		/// Platform-defined GUIDs for Bluetooth notification event kinds, kept under their Windows
		/// SDK names.
		/// </summary>
		private static readonly Guid GUID_BLUETOOTH_RADIO_IN_RANGE =
			new Guid(0xEA3B5B82, 0x26EE, 0x450E, 0xB0, 0xD8, 0xD2, 0x6F, 0xE3, 0x0A, 0x38, 0x69);
		private static readonly Guid GUID_BLUETOOTH_RADIO_OUT_OF_RANGE =
			new Guid(0xE28867C9, 0xC2AA, 0x4CED, 0xB9, 0x69, 0x45, 0x70, 0x86, 0x60, 0x37, 0xC4);
		private static readonly Guid GUID_BLUETOOTH_L2CAP_EVENT =
			new Guid(0x7EAE4030, 0xB709, 0x4AA8, 0xAC, 0x55, 0xE9, 0x53, 0x82, 0x9C, 0x9D, 0xAA);
		private static readonly Guid GUID_BLUETOOTH_HCI_EVENT =
			new Guid(0xFC240062, 0x1541, 0x49BE, 0xB4, 0x63, 0x84, 0xC4, 0xDC, 0xD7, 0xBF, 0x7F);
		private static readonly Guid GUID_BLUETOOTH_AUTHENTICATION_REQUEST =
			new Guid(0x5DC9136D, 0x996C, 0x46DB, 0x84, 0xF5, 0x32, 0xC0, 0xA3, 0xF4, 0x73, 0x52);
		private static readonly Guid GUID_BLUETOOTH_KEYPRESS_EVENT =
			new Guid(0xD668DFCD, 0x0F4E, 0x4EFC, 0xBF, 0xE0, 0x39, 0x2E, 0xEE, 0xC5, 0x10, 0x9C);
		private static readonly Guid GUID_BLUETOOTH_HCI_VENDOR_EVENT =
			new Guid(0x547247e6, 0x45bb, 0x4c33, 0xaf, 0x8c, 0xc0, 0x0e, 0xfe, 0x15, 0xa7, 0x1d);

		/// <summary>
		/// Static slots for classic Bluetooth API functions. Each starts as null and is shared by
		/// every part of this class.
		/// </summary>
		private static PBluetoothFindFirstRadio _BluetoothFindFirstRadio = null;
		private static PBluetoothFindRadioClose _BluetoothFindRadioClose = null;
		private static PBluetoothGetRadioInfo _BluetoothGetRadioInfo = null;
		private static PBluetoothIsConnectable _BluetoothIsConnectable = null;
		private static PBluetoothIsDiscoverable _BluetoothIsDiscoverable = null;
		private static PBluetoothEnableIncomingConnections _BluetoothEnableIncomingConnections = null;
		private static PBluetoothEnableDiscovery _BluetoothEnableDiscovery = null;
		private static PBluetoothFindFirstDevice _BluetoothFindFirstDevice = null;
		private static PBluetoothFindNextDevice _BluetoothFindNextDevice = null;
		private static PBluetoothFindDeviceClose _BluetoothFindDeviceClose = null;
		private static PBluetoothGetDeviceInfo _BluetoothGetDeviceInfo = null;
		private static PBluetoothRemoveDevice _BluetoothRemoveDevice = null;
		private static PBluetoothRegisterForAuthentication _BluetoothRegisterForAuthentication = null;
		private static PBluetoothRegisterForAuthenticationEx _BluetoothRegisterForAuthenticationEx = null;
		private static PBluetoothUnregisterAuthentication _BluetoothUnregisterAuthentication = null;
		private static PBluetoothAuthenticateDevice _BluetoothAuthenticateDevice = null;
		private static PBluetoothAuthenticateDeviceEx _BluetoothAuthenticateDeviceEx = null;
		private static PBluetoothSendAuthenticationResponse _BluetoothSendAuthenticationResponse = null;
		private static PBluetoothSendAuthenticationResponseEx _BluetoothSendAuthenticationResponseEx = null;
		private static PBluetoothSetServiceState _BluetoothSetServiceState = null;
		private static PBthpEnableConnectableAndDiscoverable _BthpEnableConnectableAndDiscoverable = null;

		/// <summary>
		/// Static slots for the GATT API functions, which also start as null.
		/// </summary>
		private static PBluetoothGATTAbortReliableWrite _BluetoothGATTAbortReliableWrite = null;
		private static PBluetoothGATTBeginReliableWrite _BluetoothGATTBeginReliableWrite = null;
		private static PBluetoothGATTEndReliableWrite _BluetoothGATTEndReliableWrite = null;
		private static PBluetoothGATTGetCharacteristics _BluetoothGATTGetCharacteristics = null;
		private static PBluetoothGATTGetServices _BluetoothGATTGetServices = null;
		private static PBluetoothGATTGetIncludedServices _BluetoothGATTGetIncludedServices = null;
		private static PBluetoothGATTGetDescriptors _BluetoothGATTGetDescriptors = null;
		private static PBluetoothGATTGetCharacteristicValue _BluetoothGATTGetCharacteristicValue = null;
		private static PBluetoothGATTGetDescriptorValue _BluetoothGATTGetDescriptorValue = null;
		private static PBluetoothGATTSetCharacteristicValue _BluetoothGATTSetCharacteristicValue = null;
		private static PBluetoothGATTSetDescriptorValue _BluetoothGATTSetDescriptorValue = null;
		private static PBluetoothGATTRegisterEvent _BluetoothGATTRegisterEvent = null;
		private static PBluetoothGATTUnregisterEvent _BluetoothGATTUnregisterEvent = null;

		/// <summary>
		/// Static slot for a radio object, null at start. Load does not assign it.
		/// </summary>
		private static wclMicrosoftRadio wclMicrosoftRadioInst = null;

		/// <summary>
		/// Managed view of a native device list made of a 32-bit count followed by a
		/// variable-length run of BTH_DEVICE_INFO entries. The declared one-element array only
		/// fixes the field's offset for marshaling, and the constructor reads the real entries by
		/// walking the pointer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct BTH_DEVICE_INFO_LIST
		{
			[MarshalAs(UnmanagedType.U4)]
			public uint numOfDevices;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 1)]
			public BTH_DEVICE_INFO[] deviceList;

			public BTH_DEVICE_INFO_LIST(IntPtr p)
			{
				// The count is read as a raw 32-bit value at the start of the block.
				numOfDevices = (uint)Marshal.ReadInt32(p);

				// The list offset comes from the marshaled layout, so any padding after the count
				// is respected.
				int devListOffset = Marshal.OffsetOf(typeof(BTH_DEVICE_INFO_LIST), "deviceList").ToInt32();

				p = wclCommon.wclHelpers.IncPtr(p, devListOffset);

				// With no devices, deviceList is null rather than an empty array.
				if (numOfDevices == 0)
				{
					deviceList = null;
					return;
				}

				deviceList = new BTH_DEVICE_INFO[numOfDevices];

				int devInfoSize = Marshal.SizeOf(typeof(BTH_DEVICE_INFO));
				// Each entry is copied at its marshaled size. With 3 devices, the reads start at
				// the list offset plus 0, 1 and 2 entry sizes, so the native buffer must hold
				// numOfDevices entries.
				for (uint i = 0; i < numOfDevices; i++)
				{
					deviceList[i] = (BTH_DEVICE_INFO)Marshal.PtrToStructure(p, typeof(BTH_DEVICE_INFO));
					p = wclCommon.wclHelpers.IncPtr(p, devInfoSize);
				}
			}
		}

		private partial struct BTH_LE_GATT_CHARACTERISTIC_VALUE
		{
			/// <summary>
			/// Native characteristic value header: DataSize followed by the data bytes. The
			/// one-element array marks where the variable-length data begins.
			/// </summary>
			[MarshalAs(UnmanagedType.U4)]
			public uint DataSize;
			[MarshalAs(UnmanagedType.ByValArray, ArraySubType = UnmanagedType.U1, SizeConst = 1)]
			public byte[] Data;
		}
	}
}
