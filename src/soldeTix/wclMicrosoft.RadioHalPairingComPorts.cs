/*
 * Carries out the Windows Bluetooth radio work: pairing and connection queries, authentication
 * replies, pairing and unpairing, connection creation, virtual COM port management, and LE scan
 * and advertising settings stored in the registry, plus the receive loop of an RFCOMM client
 * connection. Most methods choose a path from the device type given by HalGetRemoteDeviceType and
 * from wclOsVersion, and return integer codes where 0 means success. Authentication replies signal
 * the shared FPairEvent when they target PairAddress, then pass a native response struct to
 * StartAuthResponseThreadEx. HalCreateComPort records ports it found already present in
 * FPrecreatedComs, and HalDestroyComPort checks that list before it disables a service.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using wclCommon;
using wclCommunication;
// ReSharper disable BitwiseOperatorOnEnumWithoutFlags
// ReSharper disable IdentifierTypo
// ReSharper disable CommentTypo
// ReSharper disable InconsistentNaming

namespace soldeTix
{
    internal static partial class wclMicrosoft
    {
        private partial class wclMicrosoftRadio: soldeTixRadio
        {
            /// <summary>
            /// Reports whether a remote device is paired, using the classic device record or an LE
            /// query. A device type that cannot be read is treated as classic, so such devices
            /// never take the LE branch.
            /// </summary>
            protected override int HalGetRemotePaired(Int64 Address, out bool Paired)
            {
                Paired = false;
                int Result = 0;

                soldeTixDeviceType Type;
                // A failed type lookup does not end the method; it falls back to classic so the
                // classic device record is still tried.
                if (this.HalGetRemoteDeviceType(Address, out Type) != 0)
                    Type = soldeTixDeviceType.dtClassic;

                // Classic and mixed devices both read the classic record; fAuthenticated is taken
                // as the paired flag only when the record was read.
                if (Type != soldeTixDeviceType.dtBle)
                {
                    wclMicrosoft.BLUETOOTH_DEVICE_INFO Info;
                    Result = this.GetRemoteDeviceInfo(Address, out Info);
                    if (Result == 0)
                        Paired = Info.fAuthenticated;
                }

                // try to read LE paired state
                if ((Type == soldeTixDeviceType.dtBle) || ((Type == soldeTixDeviceType.dtMixed) && (Result != 0)))
                {
                    // The LE path depends on the OS: Windows 10 and later ask FLePairedReader,
                    // Windows 8 scans the enumerated LE devices, and older systems report
                    // unsupported.
                    if (wclOsVersion.OsVersion >= wclCommon.wclWinVer.verWin10)
                    {
                        Result = this.FLePairedReader.ReadPaired(Address, out Paired);
                        // The reader's code 327759 is turned into 331907 so callers get a code
                        // specific to the paired-state query.
                        if (Result == 327759)
                            Result = 331907;
                    }
                    else if (wclOsVersion.OsVersion >= wclCommon.wclWinVer.verWin8)
                    {
                        // If no enumerated entry matches, Result keeps its earlier value: 0 for a
                        // pure LE device, so "not paired" comes back as success, or the classic
                        // lookup error for a mixed device.
                        wclMicrosoft.wclMicrosoftBleDevice[] Paireds;
                        this.EnumBle(out Paireds);

                        // A null array from EnumBle is taken as no paired LE devices, and Paired
                        // stays false.
                        if (Paireds != null)
                            for (int i = 0; i < Paireds.Length; ++i)
                                if (Paireds[i].Address == Address)
                                {
                                    Paired = true;
                                    Result = 0;

                                    break;
                                }
                    }
                    else
                        Result = soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
                }

                return Result;
            }

            /// <summary>
            /// Reports whether a remote device is connected. It follows the same type fallback as
            /// HalGetRemotePaired, but the LE path needs Windows 10 and has no Windows 8 branch.
            /// </summary>
            protected override int HalGetRemoteConnectedStatus(Int64 Address, out bool Connected)
            { 
                Connected = false;
                int Result = 0;

                soldeTixDeviceType Type;
                if (this.HalGetRemoteDeviceType(Address, out Type) != 0)
                    Type = soldeTixDeviceType.dtClassic;

                // For classic and mixed devices fConnected comes from the device record; when the
                // record cannot be read, Connected is reset to false and Result holds the error.
                if (Type != soldeTixDeviceType.dtBle)
                {
                    wclMicrosoft.BLUETOOTH_DEVICE_INFO DevInfo;
                    Result = this.GetRemoteDeviceInfo(Address, out DevInfo);
                    if (Result == 0)
                        Connected = DevInfo.fConnected;
                    else
                        Connected = false;
                }

                // try to check BLE connection status
                if ((Type == soldeTixDeviceType.dtBle) || ((Type == soldeTixDeviceType.dtMixed) && (Result != 0)))
                {
                    if (wclOsVersion.OsVersion >= wclCommon.wclWinVer.verWin10)
                    {
                        Result = this.FLeConnectionStatusReader.ReadStatus(Address, out Connected);
                        // Code 327759 from the LE status reader is turned into 331904 for this
                        // query.
                        if (Result == 327759)
                            Result = 331904;
                    }
                    else
                        Result = soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
                }

                return Result;
            }

            /// <summary>
            /// Reads the signal strength of a remote device, and only on Windows 10 or later.
            /// Unlike the pairing and connection queries, a failed type lookup ends the call with
            /// that error rather than falling back to classic.
            /// </summary>
            protected override int HalGetRemoteRssi(Int64 Address, out sbyte Rssi)
            {
                Rssi = 0;

                if (wclOsVersion.OsVersion < wclCommon.wclWinVer.verWin10)
                  return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

                soldeTixDeviceType Type;
                int Result = this.HalGetRemoteDeviceType(Address, out Type);
                if (Result == 0)
                {
                    // Only a pure LE device uses the LE reader; classic and mixed devices both
                    // take the classic branch.
                    if (Type == soldeTixDeviceType.dtBle)
                    {
                        Result = this.FLeRssiReader.ReadRssi(Address, out Rssi);
                        if (Result == 327759)
                            Result = 331873;
                    }
                    else
                    {
                        Int64 Socket;
                        // The classic RSSI read runs while an SDP connection to the device is
                        // open; the socket is closed right after the read, whether it succeeded or
                        // not.
                        Result = this.SdpConnect(Address, out Socket);
                        if (Result == 0)
                        {
                            Result = this.FClassicRssiReader.ReadRssi(Address, out Rssi);

                            this.SdpDisconnect(Socket);

                            // The code is remapped after SdpDisconnect, so the disconnect never
                            // overwrites the read result; 327759 becomes 327797.
                            if (Result == 327759)
                                Result = 327797;
                        }
                    }
                }

                return Result;
            }

            /// <summary>
            /// Confirmation replies are not supported here; the method refuses every address and
            /// value.
            /// </summary>
            protected override int HalConfirmReply(Int64 Address, bool Confirm)
            {
                return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
            }

            /// <summary>
            /// IO capability replies are refused in the same way, whatever the parameters.
            /// </summary>
            protected override int HalIoCapabilityReply(Int64 Address, soldeTixMitmProtection Mitm, soldeTixIoCapability IoCapability, bool OobPresent)
            {
                return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
            }
            
            /// <summary>
            /// Answers a numeric-comparison request by building the native response and queuing it
            /// on StartAuthResponseThreadEx; its return code is the method's result.
            /// </summary>
            protected override int HalNumericComparisonReply(Int64 Address, uint Value, bool Confirm)
            {
                // FPairEvent is set only when a pairing event exists and the reply is for
                // PairAddress; replies for other devices leave it untouched.
                if ((this.FPairEvent != null) && (Address == this.PairAddress))
                    this.FPairEvent.Set();

                wclMicrosoft.BLUETOOTH_AUTHENTICATE_RESPONSE_NUMERIC_COMPARISON Comparison = new wclMicrosoft.BLUETOOTH_AUTHENTICATE_RESPONSE_NUMERIC_COMPARISON();
                Comparison.bthAddressRemote = Address;
                Comparison.authMethod = wclMicrosoft.BLUETOOTH_AUTHENTICATION_METHOD.BLUETOOTH_AUTHENTICATION_METHOD_NUMERIC_COMPARISON;
                Comparison.NumericValue = Value;
                
                // The native field marks a refusal, so Confirm true becomes 0 (accept) and false
                // becomes 1 (reject).
                if (Confirm)
                    Comparison.negativeResponse = 0;
                else
                    Comparison.negativeResponse = 1;

                return this.StartAuthResponseThreadEx(Comparison);
            }

            /// <summary>
            /// Answers an out-of-band request by copying the C and R values from OobData into the
            /// native response. Unlike the other replies, it sets no negativeResponse field.
            /// </summary>
            protected override int HalOobDataReply(Int64 Address, soldeTixOobData OobData)
            {
                if ((this.FPairEvent != null) && (Address == this.PairAddress))
                    this.FPairEvent.Set();

                wclMicrosoft.BLUETOOTH_AUTHENTICATE_RESPONSE_OOB_DATA OobResponse = new wclMicrosoft.BLUETOOTH_AUTHENTICATE_RESPONSE_OOB_DATA();
                OobResponse.bthAddressRemote = Address;
                OobResponse.authMethod = wclMicrosoft.BLUETOOTH_AUTHENTICATION_METHOD.BLUETOOTH_AUTHENTICATION_METHOD_OOB;
                OobResponse.oobInfo.C = OobData.C;
                OobResponse.oobInfo.R = OobData.R;

                return this.StartAuthResponseThreadEx(OobResponse);
            }
            
            /// <summary>
            /// Answers a passkey request; the response is always positive, since negativeResponse
            /// is fixed at 0.
            /// </summary>
            protected override int HalPasskeyReply(Int64 Address, uint Passkey)
            {
                if ((this.FPairEvent != null) && (Address == this.PairAddress))
                    this.FPairEvent.Set();

                wclMicrosoft.BLUETOOTH_AUTHENTICATE_RESPONSE_PASSKEY Passkey_ = new wclMicrosoft.BLUETOOTH_AUTHENTICATE_RESPONSE_PASSKEY();
                Passkey_.bthAddressRemote = Address;
                Passkey_.authMethod = wclMicrosoft.BLUETOOTH_AUTHENTICATION_METHOD.BLUETOOTH_AUTHENTICATION_METHOD_PASSKEY;
                Passkey_.passkey = Passkey;
                Passkey_.negativeResponse = 0;

                return this.StartAuthResponseThreadEx(Passkey_);
            }

            /// <summary>
            /// Answers a legacy PIN request. Systems newer than Windows XP get the extended
            /// response struct, and XP or older passes the raw PIN string to
            /// StartAuthResponseThread.
            /// </summary>
            protected override int HalPinReply(Int64 Address, string Pin)
            {
                if ((this.FPairEvent != null) && (Address == this.PairAddress))
                    this.FPairEvent.Set();

                if (wclOsVersion.OsVersion > wclCommon.wclWinVer.verWinXP)
                {
                    wclMicrosoft.BLUETOOTH_AUTHENTICATE_RESPONSE_PIN Response = new wclMicrosoft.BLUETOOTH_AUTHENTICATE_RESPONSE_PIN();
                    Response.bthAddressRemote = Address;
                    Response.authMethod = wclMicrosoft.BLUETOOTH_AUTHENTICATION_METHOD.BLUETOOTH_AUTHENTICATION_METHOD_LEGACY;

                    // The PIN is encoded as UTF-8, so length limits count bytes, not characters; a
                    // non-ASCII character takes two or more of the 16 bytes.
                    Response.pin = System.Text.Encoding.UTF8.GetBytes(Pin);
                    // More than 16 bytes is rejected with 65536 before anything is sent.
                    if (Response.pin.Length > 16)
                        return 65536;

                    // pinLength is the real byte count and is taken before padding. For "1234" it
                    // is 4, and the buffer is then grown with zeros to 16 bytes.
                    Response.pinLength = (byte)Response.pin.Length;

                    // The buffer is padded to exactly 16 bytes, the fixed size the native PIN
                    // field holds.
                    if (Response.pin.Length < 16)
                        Array.Resize(ref Response.pin, 16);

                    Response.negativeResponse = 0;

                    return this.StartAuthResponseThreadEx(Response);
                }
                else
                    return this.StartAuthResponseThread(Address, Pin);
            }

            /// <summary>
            /// Protection-level replies are accepted with 0 and no action.
            /// </summary>
            protected override int HalProtectionLevelReply(Int64 Address, soldeTixLeProtectionLevel Protection)
            {
                return 0;
            }
            
            /// <summary>
            /// Starts pairing with a remote device. It first checks that the manager handles
            /// pairing, then that the system is not Windows IoT, and only then dispatches on
            /// Method.
            /// </summary>
            protected override int HalRemotePair(Int64 Address, soldeTixPairingMethod Method)
            {
                // When the manager does not handle pairing, 327849 is returned before any OS
                // check.
                if (!this.Manager.HandlePairing)
                    return 327849;

                if (wclOsVersion.IsWinIot)
                    return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

                switch (Method)
                {
                    case soldeTixPairingMethod.pmAuto:
                        return this.AutoPairing(Address);

                    case soldeTixPairingMethod.pmClassic:
                        return this.ClassicPairing(Address);

                    case soldeTixPairingMethod.pmLe:
                        return this.LePairing(Address);

                    // Any method value outside auto, classic and LE gives 327807.
                    default:
                        return 327807;
                }
            }

            /// <summary>
            /// Removes pairing, choosing the classic or LE path from Method and, for auto, from the
            /// device type. Where neither can be decided, both paths are tried.
            /// </summary>
            protected override int HalRemoteUnpair(Int64 Address, soldeTixPairingMethod Method)
            {
                // Since && binds tighter than ||, this reads as (Windows 10 and build 14393 or
                // later) or any newer version; on earlier builds auto acts as classic and LE
                // unpairing is refused.
                bool AutoAllowed = (wclOsVersion.OsVersion == wclCommon.wclWinVer.verWin10) && (wclOsVersion.OsBuild >= 14393) ||
                                   (wclOsVersion.OsVersion > wclCommon.wclWinVer.verWin10);

                if (!AutoAllowed && (Method == soldeTixPairingMethod.pmLe))
                    return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

                soldeTixDeviceType DevType;
                switch (Method)
                {
                    case soldeTixPairingMethod.pmAuto:
                        if (AutoAllowed)
                        {
                            // Under auto, a failed type lookup falls back to classic, as the query
                            // methods do.
                            if (this.HalGetRemoteDeviceType(Address, out DevType) != 0)
                                DevType = soldeTixDeviceType.dtClassic;
                        }
                        else
                            DevType = soldeTixDeviceType.dtClassic;
                        break;

                    case soldeTixPairingMethod.pmClassic:
                        DevType = soldeTixDeviceType.dtClassic;
                        break;

                    case soldeTixPairingMethod.pmLe:
                        DevType = soldeTixDeviceType.dtBle;
                        break;

                    // An unknown Method maps to mixed, so it goes to the classic-then-LE attempt
                    // below.
                    default:
                        DevType = soldeTixDeviceType.dtMixed;
                        break;
                }

                switch (DevType)
                {
                case soldeTixDeviceType.dtClassic:
                    return this.UnpairClassic(Address);

                case soldeTixDeviceType.dtBle:
                    return this.UnpairBle(Address);

                // Mixed devices, from an auto lookup or an unknown method, try classic first and
                // try LE only if classic failed. The LE result is then returned, so a classic
                // error is replaced by the LE outcome.
                default:
                {
                    int Result = this.UnpairClassic(Address);
                    if (Result != 0)
                        Result = this.UnpairBle(Address);

                    return Result;
                }
                }
            }

            /// <summary>
            /// Reports simple pairing as enabled only when both the HCI version and the LMP version
            /// are 4 or higher.
            /// </summary>
            protected override int HalGetSimplePairingMode(out bool Enabled)
            {
                Enabled = false;

                byte Version;
                ushort SubVersion;
                int Result = this.HalGetHciVersion(out Version, out SubVersion);
                if (Result == 0)
                {
                    // An HCI version below 4 returns 0 with Enabled false, and LMP is never
                    // queried.
                    if (Version >= 4)
                    {
                        Result = this.HalGetLmpVersion(out Version, out SubVersion);
                        // If the LMP query fails, Enabled stays false and the LMP error becomes
                        // the result.
                        Enabled = (Result == 0) && (Version >= 4);
                    }
                }

                return Result;
            }

            protected override int HalSetSimplePairingMode(bool Enable)
            {
                // this parameters is read-only under Windows
                return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
            }

            /// <summary>
            /// Creates a connection object for the given type. RFCOMM client and server and Wii
            /// remote connections are always created, while GATT client, GATT server, beacon
            /// watcher and advertiser depend on OS checks.
            /// </summary>
            protected override int HalCreateConnection(soldeTixConnectionType ConnectionType, out wclCustomConnection Connection)
            {
                switch (ConnectionType)
                {
                case soldeTixConnectionType.ctRfCommClient:
                    Connection = new wclMicrosoftRfCommClientConnection(this);
                    break;

                case soldeTixConnectionType.ctRfCommServer:
                    Connection = new wclMicrosoftRfCommServerConnection(this);
                    break;

                case soldeTixConnectionType.ctGattClient:
                        if (wclOsVersion.OsVersion >= wclCommon.wclWinVer.verWin8)
                            Connection = new wclMicrosoftGattClientConnection(this);
                        else
                        {
                            // Every refused case sets Connection to null before returning 331871,
                            // so the out parameter is always assigned.
                            Connection = null;
                            return 331871;
                        }
                        break;
                        
                case soldeTixConnectionType.ctGattServer:
                    if (this.IsGattServerSupported())
                        Connection = new wclMicrosoftGattServerConnection(this);
                    else
                    {
                        Connection = null;
                        return 331871;
                    }
                    break;

                case soldeTixConnectionType.ctBeaconWatcher:
                    if (this.IsWin10OrNewer())
                        Connection = new wclMicrosoftLeBeaconWatcher(this);
                    else
                    {
                        Connection = null;
                        return 331871;
                    }
                    break;

                case soldeTixConnectionType.ctLeAdvertiser:
                    if (this.IsWin10OrNewer())
                        Connection = new wclMicrosoftBluetoothLeAdvertiserConnection(this);
                    else
                    {
                        Connection = null;
                        return 331871;
                    }
                    break;

                case soldeTixConnectionType.ctWiiRemote:
                    Connection = new wclMicrosoftWiiRemoteClientConnection(this);
                    break;

                // Types not listed, including new enum values, return unsupported with a null
                // Connection.
                default:
                    Connection = null;
                    return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
                }

                return 0;
            }

            /// <summary>
            /// Gives a virtual COM port for a device service, reusing a port that already exists or
            /// enabling the service and waiting for its port to appear.
            /// </summary>
            protected override int HalCreateComPort(Int64 Address, Guid Service, out ushort Number)
            {
                if (wclOsVersion.IsWinIot)
                {
                    Number = 0;
                    return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
                }

                // A port found here was not created by this call, so it is recorded in
                // FPrecreatedComs. HalDestroyComPort then only forgets it and does not disable the
                // service.
                int Result = this.FindVirtualComPort(Address, Service, out Number);
                if (Result == 0)
                {
                    // a precreated COM port was found, store it to remove
                    // if further

                    int Index = 0;
                    // The list grows by one slot per found port. Duplicate numbers are not
                    // checked, so the same port can be recorded twice.
                    if (this.FPrecreatedComs == null)
                        this.FPrecreatedComs = new ushort[1];
                    else
                    {
                        Index = this.FPrecreatedComs.Length;
                        Array.Resize(ref this.FPrecreatedComs, Index + 1);
                    }

                    this.FPrecreatedComs[Index] = Number;
                }
                else
                {
                    wclMicrosoft.BLUETOOTH_DEVICE_INFO DevInfo = new wclMicrosoft.BLUETOOTH_DEVICE_INFO();
                    // dwSize is set to the marshaled struct size because the Windows Bluetooth API
                    // expects it filled in for BLUETOOTH_DEVICE_INFO.
                    DevInfo.dwSize = (uint)Marshal.SizeOf(typeof(wclMicrosoft.BLUETOOTH_DEVICE_INFO));
                    DevInfo.Address.ullLong = Address;

                    uint ErrorCode = wclMicrosoft.BluetoothSetServiceState(this.FHandle, ref DevInfo, Service, wclMicrosoft.BLUETOOTH_SERVICE_ENABLE);
                    if (ErrorCode == wclMicrosoft.ERROR_INVALID_PARAMETER)
                    {
                        // registered device will have been already uninstalled
                        wclMicrosoft.BluetoothSetServiceState(this.FHandle, ref DevInfo, Service, wclMicrosoft.BLUETOOTH_SERVICE_DISABLE);
                        // After the invalid-parameter result, the service is disabled and then
                        // enabled again, and the second enable decides the outcome.
                        ErrorCode = wclMicrosoft.BluetoothSetServiceState(this.FHandle, ref DevInfo, Service, wclMicrosoft.BLUETOOTH_SERVICE_ENABLE);
                    }

                    Result = wclMicrosoft.wclDecodeMicrosoftError(ErrorCode);
                    if (Result == 0)
                    {
                        // wait for up to 40 seconds
                        for (byte i = 0; i < 20; ++i)
                        {
                            // Each try sleeps 2 seconds first, so even an instant success takes at
                            // least 2 seconds.
                            Thread.Sleep(2000);

                            Result = this.FindVirtualComPort(Address, Service, out Number);
                            // Only 327734 keeps the loop waiting; success or any other error stops
                            // it at once.
                            if ((Result == 0) || 
                                (Result != 327734))
                                break;
                        }

                        // If no port appeared, the service enabled above is disabled again so a
                        // failed call leaves it as it was. Number then holds whatever the last
                        // lookup wrote.
                        if (Result != 0)
                            wclMicrosoft.BluetoothSetServiceState(this.FHandle, ref DevInfo, Service, wclMicrosoft.BLUETOOTH_SERVICE_DISABLE);
                    }
                }

                return Result;
            }

            /// <summary>
            /// Removes a COM port. A number recorded as pre-existing is only dropped from
            /// FPrecreatedComs; any other number has its service disabled using the address found
            /// in ComPorts.
            /// </summary>
            protected override int HalDestroyComPort(ushort Number)
            {
                if (wclOsVersion.IsWinIot)
                    return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

                if (this.FPrecreatedComs != null)
                {
                    // Count is the last index. A match is removed by moving the last entry into
                    // its slot and shrinking by one. For [5, 7, 9], removing 5 gives [9, 7, 9] and
                    // then [9, 7].
                    int Count = this.FPrecreatedComs.Length - 1;
                    for (int i = 0; i <= Count; ++i)
                        if (this.FPrecreatedComs[i] == Number)
                        {
                            if (i < Count)
                                this.FPrecreatedComs[i] = this.FPrecreatedComs[Count];

                            // Removing the only entry sets the list back to null instead of
                            // leaving an empty array, matching the null check used when adding.
                            if (Count == 0)
                                this.FPrecreatedComs = null;
                            else
                                Array.Resize(ref this.FPrecreatedComs, Count);

                            // Returns success without touching the service, so a port that existed
                            // before stays in place.
                            return 0;
                        }
                }

                if (this.ComPorts == null)
                    return 327788;

                Int64 Address = 0;
                Guid Service = Guid.Empty;

                for (int i = 0; i < this.ComPorts.Length; ++i)
                    if (this.ComPorts[i].Number == Number)
                    {
                        Address = this.ComPorts[i].Address;
                        Service = this.ComPorts[i].Service;

                        break;
                    }

                // An address of 0 means no entry in ComPorts had this number, and 327788 is
                // returned, the same code as an empty list.
                if (Address == 0)
                    return 327788;

                wclMicrosoft.BLUETOOTH_DEVICE_INFO DevInfo = new wclMicrosoft.BLUETOOTH_DEVICE_INFO();
                DevInfo.dwSize = (uint)Marshal.SizeOf(typeof(wclMicrosoft.BLUETOOTH_DEVICE_INFO));
                DevInfo.Address.ullLong = Address;

                uint ErrorCode = wclMicrosoft.BluetoothSetServiceState(this.FHandle, ref DevInfo, Service, wclMicrosoft.BLUETOOTH_SERVICE_DISABLE);
                return wclMicrosoft.wclDecodeMicrosoftError(ErrorCode);
            }

            /// <summary>
            /// Lists virtual COM ports by checking every paired device for serial port and dial-up
            /// networking services. Each CheckForComPort call can add to the same ComPorts array
            /// through ref.
            /// </summary>
            protected override int HalEnumComPorts(out wclVirtualComPort[] ComPorts)
            {
                ComPorts = null;

                if (wclOsVersion.IsWinIot)
                    return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

                Int64[] Paireds;
                int Result = this.HalEnumPairedDevices(out Paireds);
                // If enumeration fails or finds no paired devices, ComPorts stays null and the
                // enumeration result is returned.
                if ((Result == 0) && (Paireds != null) && (Paireds.Length > 0))
                {
                    foreach (Int64 Paired in Paireds)
                    {
                        this.CheckForComPort(Paired, wclUUIDs.SerialPortServiceClass_UUID, ref ComPorts);
                        this.CheckForComPort(Paired, wclUUIDs.DialupNetworkingServiceClass_UUID, ref ComPorts);
                    }
                }

                return Result;
            }

            /// <summary>
            /// Enables a service on a device. An invalid-parameter result is mapped to 327818 here,
            /// while HalCreateComPort retries it instead.
            /// </summary>
            protected override int HalInstallDevice(Int64 Address, Guid Service)
            {
                if (wclOsVersion.IsWinIot)
                    return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

                wclMicrosoft.BLUETOOTH_DEVICE_INFO DevInfo = new wclMicrosoft.BLUETOOTH_DEVICE_INFO();
                DevInfo.dwSize = (uint)Marshal.SizeOf(typeof(wclMicrosoft.BLUETOOTH_DEVICE_INFO));
                DevInfo.Address.ullLong = Address;

                uint ErrorCode = wclMicrosoft.BluetoothSetServiceState(this.FHandle, ref DevInfo, Service, wclMicrosoft.BLUETOOTH_SERVICE_ENABLE);
                if (ErrorCode == wclMicrosoft.ERROR_INVALID_PARAMETER)
                    return 327818;

                return wclMicrosoft.wclDecodeMicrosoftError(ErrorCode);
            }

            /// <summary>
            /// Disables a service on a device; native error 1168 is mapped to 327820, and other
            /// errors go through the general decoder.
            /// </summary>
            protected override int HalUninstallDevice(Int64 Address, Guid Service)
            {
                if (wclOsVersion.IsWinIot)
                    return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

                wclMicrosoft.BLUETOOTH_DEVICE_INFO DevInfo = new wclMicrosoft.BLUETOOTH_DEVICE_INFO();
                DevInfo.dwSize = (uint)Marshal.SizeOf(typeof(wclMicrosoft.BLUETOOTH_DEVICE_INFO));
                DevInfo.Address.ullLong = Address;

                uint ErrorCode = wclMicrosoft.BluetoothSetServiceState(this.FHandle, ref DevInfo, Service, wclMicrosoft.BLUETOOTH_SERVICE_DISABLE);
                if (ErrorCode == 1168)
                    return 327820;

                return wclMicrosoft.wclDecodeMicrosoftError(ErrorCode);
            }

            /// <summary>
            /// Stores LE scan interval and window under WCL_BLE_WATCHER_KEY in HKEY_LOCAL_MACHINE,
            /// after TakeRegistryOwnership has succeeded. A failed write removes the key so no
            /// half-written pair is left.
            /// </summary>
            protected override int HalSetLeScanParams(ushort Interval, ushort Window)
            {
                int Result = TakeRegistryOwnership();
                if (Result != 0)
                    return Result;

                IntPtr Key;
                // The key is created if missing; a creation result of 5 becomes 331943 and any
                // other failure becomes 331944.
                Result = (int)wclCommon.wclWinReg.RegCreateKeyEx(wclCommon.wclWinReg.HKEY_LOCAL_MACHINE, WCL_BLE_WATCHER_KEY, 0, null, 0,
                                                                 0x20006, IntPtr.Zero, out Key, IntPtr.Zero);
                if (Result == 0)
                {
                    // The ushort is widened to a 32-bit value because both values are written as
                    // REG_DWORD with a size of 4 bytes.
                    uint Value = (uint)Interval;
                    Result = (int)wclCommon.wclWinReg.RegSetValueEx(Key, "ScanInterval", 0, wclCommon.wclWinReg.REG_DWORD, ref Value, 4);
                    if (Result == 0)
                    {
                        Value = (uint)Window;
                        Result = (int)wclCommon.wclWinReg.RegSetValueEx(Key, "ScanWindow", 0, wclCommon.wclWinReg.REG_DWORD, ref Value, 4);
                        // If the window write fails, the interval already written is deleted
                        // first, and the whole key is then removed below.
                        if (Result != 0)
                            wclCommon.wclWinReg.RegDeleteValue(Key, "ScanInterval");
                    }

                    // The key handle is closed before the key is deleted, on success and on
                    // failure alike.
                    wclCommon.wclWinReg.RegCloseKey(Key);

                    if (Result != 0)
                    {
                        // Deleting the key makes HalGetLeScanParams report its defaults again; the
                        // result becomes 331945.
                        wclCommon.wclWinReg.RegDeleteKey(wclCommon.wclWinReg.HKEY_LOCAL_MACHINE, WCL_BLE_WATCHER_KEY);
                        Result = 331945;
                    }
                }
                else if (Result == 5)
                    Result = 331943;
                else
                    Result = 331944;

                return Result;
            }
            
            /// <summary>
            /// Reads LE scan interval and window from the registry on Windows 10 or later. A
            /// missing key or missing value gives the defaults 189 and 29, and the call still
            /// succeeds.
            /// </summary>
            protected override int HalGetLeScanParams(out ushort Interval, out ushort Window)
            {
                Interval = 0;
                Window = 0;

                if (wclOsVersion.OsVersion < wclCommon.wclWinVer.verWin10)
                    return 331871;

                IntPtr Key;
                int Result = (int)wclCommon.wclWinReg.RegOpenKeyEx(wclCommon.wclWinReg.HKEY_LOCAL_MACHINE, WCL_BLE_WATCHER_KEY, 0, 
                                                                   0x20019, out Key);
                // Result 2 when opening is treated as no stored settings: both defaults are
                // returned with success.
                if (Result == 2)
                {
                    // default values
                    Interval = 189;
                    Window = 29;

                    return 0;
                }

                if (Result == 5)
                  return 331943;

                if (Result != 0)
                  return 331944;

                uint Value = 0;
                uint Size = 4;
               
                // LoWord keeps the low 16 bits of the stored DWORD; a stored 0x00010020 gives an
                // interval of 0x0020, which is 32.
                Result = (int)wclCommon.wclWinReg.RegQueryValueEx(Key, "ScanInterval", IntPtr.Zero, IntPtr.Zero, ref Value, ref Size);
                if (Result == 0)
                  Interval = (ushort)wclCommon.wclHelpers.LoWord(Value);
                else if (Result == 2)
                {
                    Interval = 189;
                    Result = 0;
                }

                // The window is read only if the interval step ended with 0, so an interval read
                // error skips the second query.
                if (Result == 0)
                {
                  Value = 0;
                  Size = 4;
              
                  Result = (int)wclCommon.wclWinReg.RegQueryValueEx(Key, "ScanWindow", IntPtr.Zero, IntPtr.Zero, ref Value, ref Size);
                  if (Result == 0)
                      Window = (ushort)wclCommon.wclHelpers.LoWord(Value);
                  else if (Result == 2)
                  {
                    Window = 29;
                    Result = 0;
                  }
                }

                wclCommon.wclWinReg.RegCloseKey(Key);

                // Any failed value query, other than a missing value, is reported as 331946 after
                // the key is closed.
                if (Result != 0)
                  return 331946;

                return 0;
           }
            
            /// <summary>
            /// Returns scan settings to their defaults by deleting the watcher key. A delete result
            /// of 2 is passed back unchanged, and other failures become 331947.
            /// </summary>
            protected override int HalResetLeScanParams()
            {
                int Result = this.TakeRegistryOwnership();

                if (Result == 0)
                {
                    Result = (int)wclCommon.wclWinReg.RegDeleteKey(wclCommon.wclWinReg.HKEY_LOCAL_MACHINE, WCL_BLE_WATCHER_KEY);
                    if ((Result != 0) && (Result != 2))
                        Result = 331947;
                }

                return Result;
            }

            /// <summary>
            /// Stores the LE advertising interval under WCL_BLE_PUBLISHER_KEY in the same way as
            /// the scan settings: ownership first, the key removed on write failure, and the same
            /// creation error codes.
            /// </summary>
            protected override int HalSetLeAdvParams(ushort Interval)
            {
                int Result = this.TakeRegistryOwnership();
                if (Result != 0)
                    return Result;

                IntPtr Key;
                Result = (int)wclCommon.wclWinReg.RegCreateKeyEx(wclCommon.wclWinReg.HKEY_LOCAL_MACHINE, WCL_BLE_PUBLISHER_KEY, 0, null, 0,
                                                                 0x20006, IntPtr.Zero, out Key, IntPtr.Zero);
                if (Result == 0)
                {
                    uint Value = (uint)Interval;
                    Result = (int)wclCommon.wclWinReg.RegSetValueEx(Key, "AdvertisingInterval", 0, wclCommon.wclWinReg.REG_DWORD, ref Value, 4);

                    wclCommon.wclWinReg.RegCloseKey(Key);

                    if (Result != 0)
                    {
                        // A failed write removes the publisher key so HalGetLeAdvParams falls back
                        // to its default; the result becomes 331948.
                        wclCommon.wclWinReg.RegDeleteKey(wclCommon.wclWinReg.HKEY_LOCAL_MACHINE, WCL_BLE_PUBLISHER_KEY);
                        Result = 331948;
                    }
                }
                else if (Result == 5)
                    Result = 331943;
                else
                    Result = 331944;

                return Result;
            }
            
            /// <summary>
            /// Reads the advertising interval on Windows 10 or later. A missing key or value gives
            /// the default 189 with success, and other read failures give 331946.
            /// </summary>
            protected override int HalGetLeAdvParams(out ushort Interval)
            {
                Interval = 0;

                if (wclOsVersion.OsVersion < wclCommon.wclWinVer.verWin10)
                    return 331871;

                IntPtr Key;
                int Result = (int)wclCommon.wclWinReg.RegOpenKeyEx(wclCommon.wclWinReg.HKEY_LOCAL_MACHINE, WCL_BLE_PUBLISHER_KEY, 0,
                                                                   0x20019, out Key);
                if (Result == 2)
                {
                    // default value
                    Interval = 189;

                    return 0;
                }

                if (Result == 5)
                  return 331943;

                if (Result != 0)
                  return 331944;

                uint Value = 0;
                uint Size = 4;
               
                Result = (int)wclCommon.wclWinReg.RegQueryValueEx(Key, "AdvertisingInterval", IntPtr.Zero, IntPtr.Zero, ref Value, ref Size);
                // Only the low 16 bits of the stored DWORD are kept, as in HalGetLeScanParams.
                if (Result == 0)
                    Interval = (ushort)wclCommon.wclHelpers.LoWord(Value);
                else if (Result == 2)
                {
                    Interval = 189;
                    Result = 0;
                }

                wclCommon.wclWinReg.RegCloseKey(Key);

                if (Result != 0)
                  return 331946;

                return 0;
            }

            /// <summary>
            /// Deletes the publisher key to return to the default interval. A result of 2 passes
            /// through unchanged, and other failures become 331950.
            /// </summary>
            protected override int HalResetLeAdvParams()
            {
                int Result = this.TakeRegistryOwnership();

                if (Result == 0)
                {
                    Result = (int)wclCommon.wclWinReg.RegDeleteKey(wclCommon.wclWinReg.HKEY_LOCAL_MACHINE, WCL_BLE_PUBLISHER_KEY);
                    if ((Result != 0) && (Result != 2))
                        Result = 331950;
                }

                return Result;
            }
            
            protected override soldeTixApi HalGetApi()
            {
                return soldeTixApi.baMicrosoft;
            }

            protected override string HalGetApiName()
            {
                return WCL_MICROSOFT_API_NAME;
            }

            /// <summary>
            /// The radio counts as available whenever FHandle is non-zero; the handle is not
            /// checked any further.
            /// </summary>
            protected override bool HalGetAvailable()
            {
                return this.FHandle != IntPtr.Zero;
            }

            /// <summary>
            /// The radio counts as plugged when GetRadioInstanceString returns a non-empty string.
            /// </summary>
            protected override bool HalGetPlugged()
            {
                return this.GetRadioInstanceString() != "";
            }

            /// <summary>
            /// Returns a duplicate of FHandle in the current process with the same access rights.
            /// The caller gets a separate handle that DuplicateHandle requires to be closed on its
            /// own, and IntPtr.Zero if there is no handle or duplication fails.
            /// </summary>
            public IntPtr GetHandle()
            {
                IntPtr Result;
                if ((this.FHandle != IntPtr.Zero) && wclCommon.wclWinAPI.DuplicateHandle(wclCommon.wclWinAPI.GetCurrentProcess(), 
                                                                                         this.FHandle, wclCommon.wclWinAPI.GetCurrentProcess(),
                                                                                         out Result, 0, 
                                                                                         false, wclCommon.wclWinAPI.DUPLICATE_SAME_ACCESS))
                  return Result;

                return IntPtr.Zero;
            }


            public wclMicrosoftRadio(soldeTixManager Manager):
                base(Manager)
            {

            }

            /// <summary>
            /// Hides the base Receiver with new and exposes it publicly; the getter only returns
            /// base.Receiver.
            /// </summary>
            public new wclCommon.wclMessageReceiver Receiver
            {
              get
              {
                return base.Receiver;
              }
            }


            /// <summary>
            /// Holds a device address and a PIN string together in one object.
            /// </summary>
            class wclWinXPPairingRespParams
            {
                public Int64 Address;
                public string Pin;
            }


            /// <summary>
            /// Groups Address, WasPaired, Result and ForGatt in one object; each starts at 0 or
            /// false until set.
            /// </summary>
            internal class WinRtBlePairingParams
            {
                public Int64 Address = 0;
                public bool WasPaired = false;
                public int Result = 0;
                public bool ForGatt = false;
            }
        }


        private partial class wclMicrosoftRfCommClientConnection: wclRfCommClientConnection
        {
            /// <summary>
            /// Socket event object that HalCommunicate waits on at index 1 and passes to
            /// WSAEnumNetworkEvents.
            /// </summary>
            private IntPtr FEvent;
            private IntPtr FSocket;
            /// <summary>
            /// Result of the last completed write, set by the communication loop before it signals
            /// FWriteComplete.
            /// </summary>
            private int FWriteResult;
            /// <summary>
            /// Signaled by the loop on write completion or on close, so any thread waiting on it
            /// sees FWriteResult.
            /// </summary>
            private AutoResetEvent FWriteComplete;

            /// <summary>
            /// Runs the connection loop. It waits on Event, which ends the loop, and on FEvent,
            /// which reports socket activity, and turns socket activity into data, write-completion
            /// and close notifications. It always returns 0; errors reach callers only through
            /// NotifyClosed.
            /// </summary>
            protected override int HalCommunicate(IntPtr Event)
            {
                IntPtr[] Events = new IntPtr[] { Event, this.FEvent };

                bool Closed = false;
                int GlobalError = 0;

                wclCommon.wclWinSock.WSANETWORKEVENTS NetworkEvents = new wclCommon.wclWinSock.WSANETWORKEVENTS();

                while (!Closed)
                {
                    // Wait results other than 0 and 1, such as a timeout or wait failure, neither
                    // end nor handle anything, and the loop simply waits again.
                    uint dwResult = wclCommon.wclWinAPI.WaitForMultipleObjects(2, Events, false, BT_PORT_ANY);
                    if (dwResult == 0)
                        break;  // closing thread loop

                    if (dwResult == 1)
                    {
                        // WSA socket event was actually signaled.
                        if (wclCommon.wclWinSock.WSAEnumNetworkEvents(this.FSocket, this.FEvent, ref NetworkEvents) == 0)
                        {
                            // receive data if available
                            if (((NetworkEvents.lNetworkEvents & wclCommon.wclWinSock.FD_READ) != 0) && (NetworkEvents.iErrorCode[wclCommon.wclWinSock.FD_READ_BIT] == 0))
                            {
                                uint SizeN = 0;
                                GlobalError = this.GetReadBufferSize(out SizeN);
                                if (GlobalError != 0)
                                    Closed = true;
                                else
                                {
                                    // A pending size of 0 still reads into a 1024-byte buffer.
                                    if (SizeN == 0)
                                        SizeN = 1024;
    
                                    byte[] Buffer = null;

                                    // A failed allocation is caught and turned into
                                    // WCL_E_OUT_OF_MEMORY, which closes the connection instead of
                                    // throwing out of the loop.
                                    try
                                    {
                                        Buffer = new byte[SizeN];
                                    }
                                    catch
                                    {
                                        Closed = true;
                                        GlobalError = wclErrors.WCL_E_OUT_OF_MEMORY;
                                    }

                                    if (GlobalError == 0)
                                    {
                                        int Length = wclCommon.wclWinSock.recv(this.FSocket, Buffer, (int)SizeN, 0);
                                        // recv returning 0 means the peer closed gracefully, which
                                        // is reported as 196613; negative results are ignored and
                                        // the loop keeps going.
                                        if (Length == 0)
                                        {
                                            Closed = true;
                                            GlobalError = 196613;
                                        }
                                        else if (Length > 0)
                                        {
                                            // The buffer is trimmed to the bytes actually
                                            // received, so NotifyDataReceived never gets trailing
                                            // zeros.
                                            if (Length != SizeN)
                                                Array.Resize(ref Buffer, Length);

                                            this.NotifyDataReceived(Buffer);
                                        }
                                    }
                                }
                            }

                            // handle write complete
                            if ((NetworkEvents.lNetworkEvents & wclCommon.wclWinSock.FD_WRITE) != 0)
                            {
                                // A write error code from the event record is decoded into this
                                // API's error space before being stored.
                                if (NetworkEvents.iErrorCode[wclCommon.wclWinSock.FD_WRITE_BIT] == 0)
                                    this.FWriteResult = 0;
                                else
                                    this.FWriteResult = wclMicrosoft.wclDecodeMicrosoftError((uint)NetworkEvents.iErrorCode[wclCommon.wclWinSock.FD_WRITE_BIT]);

                                this.FWriteComplete.Set();
                            }

                            // check for the connection close
                            if (!Closed)
                            {
                                // FD_CLOSE is checked only if reading did not already close the
                                // connection, so a read error keeps its own code.
                                Closed = (NetworkEvents.lNetworkEvents & wclCommon.wclWinSock.FD_CLOSE) != 0;
                                if (Closed)
                                {
                                    // On close, any waiting writer is released with 196616 so it
                                    // does not wait forever, and the same code is passed to
                                    // NotifyClosed.
                                    this.FWriteResult = 196616;
                                    this.FWriteComplete.Set();

                                    GlobalError = 196616;
                                }
                            }

                            // NotifyClosed runs once per close, and the loop condition then ends
                            // the loop.
                            if (Closed)
                                this.NotifyClosed(GlobalError);
                        }
                    }
                }

                return 0;
            }
        }
    }
}
