/*
 * Implements the radio's hardware-access operations on top of a native Bluetooth SDK that is
 * loaded at run time and called through Btsdk_ function fields. Loading, callback registration,
 * global-instance setup and teardown are separate steps the base class calls in turn, and most
 * steps undo their own partial work when a later step fails. Per-device queries first turn a
 * 64-bit address into an SDK device handle with GetDeviceHandle and return 327716 when the SDK
 * knows no such device. Raw SDK results pass through wclDecodeBlueSoleilError, so every method
 * returns 0 on success or an error code.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Runtime.InteropServices;
using wclCommon;

namespace soldeTix
{
    internal static partial class wclBlueSoleil
    {
        private partial class wclBlueSoleilRadio : soldeTixRadio
        {
            /// <summary>
            /// Loads bssdk.dll and then btfunc.dll, and keeps neither unless both load, so success
            /// always leaves both handles non-zero. If bssdk.dll is already loaded, neither library
            /// is loaded again. When btfunc.dll fails, the first library is freed and its field
            /// zeroed, so a later call starts the pair from scratch.
            /// </summary>
            protected override int HalLoadApi()
            {
                if (wclBlueSoleilDll == IntPtr.Zero)
                {
                    wclBlueSoleilDll = wclWinAPI.LoadLibrary("bssdk.dll");
                    if (wclBlueSoleilDll != IntPtr.Zero)
                    {
                        wclBlueSoleilOldDll = wclWinAPI.LoadLibrary("btfunc.dll");
                        if (wclBlueSoleilOldDll == IntPtr.Zero)
                        {
                            wclWinAPI.FreeLibrary(wclBlueSoleilDll);
                            wclBlueSoleilDll = IntPtr.Zero;
                        }
                    }
                }

                // wclBlueSoleilOldDll decides the result, because the block above leaves it at
                // zero whenever either load failed. The main handle is also zeroed here, so both
                // fields agree when 327688 is returned.
                if (wclBlueSoleilOldDll == IntPtr.Zero)
                {
                    wclBlueSoleilDll = IntPtr.Zero;
                    return 327688;
                }
                return 0;
            }

            /// <summary>
            /// Registers four callback groups in a fixed order: status, discovery, pairing, then
            /// connection. Each step runs only if the one before it succeeded. On failure, the
            /// groups already registered are removed in reverse order. For example, if connection
            /// registration fails, pairing is removed first, then discovery, then the status
            /// callback, so nothing stays half registered.
            /// </summary>
            protected override int HalRegisterCallbacks()
            {
                int Result = RegisterStatusChangeNotification();
                if (Result == 0)
                {
                    Result = RegisterRemoteDeviceDiscoveringCallbacks();
                    if (Result == 0)
                    {
                        Result = RegisterRemoteDevicePairingCallbacks();
                        if (Result == 0)
                        {
                            Result = RegisterConnectionCallbacks();
                            if (Result != 0)
                                UnregisterRemoteDevicePairingCallbacks();
                        }
                        if (Result != 0)
                            UnregisterRemoteDeviceDiscoveringCallbacks();
                    }
                    // Any failure after the status step reaches here. Passing null to the SDK
                    // removes the status callback, and clearing FStatusCb keeps the field in step
                    // with the SDK.
                    if (Result != 0)
                    {
                        Btsdk_RegisterGetStatusInfoCB4ThirdParty(null);
                        FStatusCb = null;
                    }
                }
                return Result;
            }

            /// <summary>
            /// Publishes this object in the shared static wclBlueSoleilRadioInst field so that
            /// static code can reach the radio. HalClearGlobalInstance undoes this.
            /// </summary>
            protected override int HalSetGlobalInstance()
            {
                wclBlueSoleilRadioInst = this;
                return 0;
            }

            /// <summary>
            /// Resets every Btsdk_ and BT_ function field to null, so no bound entry point is left
            /// behind when the radio is torn down. Any function field added elsewhere must also be
            /// cleared here.
            /// </summary>
            protected override void HalClearFunctions()
            {
                _Btsdk_Init                                 = null;
                _Btsdk_Done                                 = null;
                _Btsdk_IsSDKInitialized                     = null;
                _Btsdk_IsBluetoothReady                     = null;
                _Btsdk_IsBluetoothHardwareExisted           = null;
                _Btsdk_RegisterGetStatusInfoCB4ThirdParty   = null;
                _Btsdk_SetStatusInfoFlag                    = null;
                _Btsdk_RegisterCallback4ThirdParty          = null;
                _Btsdk_RegisterCallbackEx                   = null;
                _Btsdk_GetLocalDeviceAddress                = null;
                _Btsdk_GetDiscoveryMode                     = null;
                _Btsdk_GetLocalLMPInfo                      = null;
                _Btsdk_GetLocalName                         = null;
                _Btsdk_SetDiscoveryMode                     = null;
                _Btsdk_SetLocalName                         = null;
                _Btsdk_SetIOCapability                      = null;
                _Btsdk_GetLocalDeviceClass                  = null;
                _Btsdk_SetLocalDeviceClass                  = null;
                _Btsdk_StartBluetooth                       = null;
                _Btsdk_StopBluetooth                        = null;
                _Btsdk_StartEnumRemoteDevice                = null;
                _Btsdk_EnumRemoteDevice                     = null;
                _Btsdk_EndEnumRemoteDevice                  = null;
                _Btsdk_StartDeviceDiscovery                 = null;
                _Btsdk_StopDeviceDiscovery                  = null;
                _Btsdk_AddRemoteDevice                      = null;
                _Btsdk_GetRemoteDeviceHandle                = null;
                _Btsdk_GetRemoteDeviceAddress               = null;
                _Btsdk_GetRemoteDeviceClass                 = null;
                _Btsdk_GetRemoteDeviceType                  = null;
                _Btsdk_GetRemoteDeviceName                  = null;
                _Btsdk_GetRemoteRSSI                        = null;
                _Btsdk_GetRemoteDeviceAddressType           = null;
                _Btsdk_UpdateRemoteDeviceName               = null;
                _Btsdk_IsDevicePaired                       = null;
                _Btsdk_IsDeviceConnected                    = null;
                _Btsdk_SearchAppExtSPPService               = null;
                _Btsdk_BrowseRemoteServicesEx               = null;
                _Btsdk_RefreshRemoteServiceAttributes       = null;
                _Btsdk_BrowseRemoteServices                 = null;
                _Btsdk_EnumRemoteService                    = null;
                _Btsdk_EndEnumRemoteService                 = null;
                _Btsdk_StartEnumRemoteService               = null;
                _Btsdk_PairDevice                           = null;
                _Btsdk_UnPairDevice                         = null;
                _Btsdk_IOCapReqReply                        = null;
                _Btsdk_IOCapReqReject                       = null;
                _Btsdk_UsrCfmReqReply                       = null;
                _Btsdk_PasskeyReqReply                      = null;
                _Btsdk_PinCodeReply                         = null;
                _Btsdk_RemOOBDataReqReply                   = null;
                _Btsdk_ConnectAppExtSPPService              = null;
                _Btsdk_Disconnect                           = null;
                _Btsdk_GetAvailableExtSPPCOMPort            = null;
                _Btsdk_ConnectEx                            = null;
                _Btsdk_ConnectEx2                           = null;
                _Btsdk_StartEnumLocalServer                 = null;
                _Btsdk_EnumLocalServer                      = null;
                _Btsdk_EndEnumLocalServer                   = null;
                _Btsdk_GetServerStatus                      = null;
                _Btsdk_StopServer                           = null;
                _Btsdk_StartServer                          = null;
                _Btsdk_UpdateServerAttributes               = null;
                _Btsdk_GetServerAttributes                  = null;
                _Btsdk_StartEnumConnection                  = null;
                _Btsdk_EnumConnection                       = null;
                _Btsdk_EndEnumConnection                    = null;
                _Btsdk_GetConnectionProperty                = null;
                _Btsdk_ExecuteHCICommandEx                  = null;
                _Btsdk_GATTCloseSession                     = null;
                _Btsdk_GATTGetCharacteristics               = null;
                _Btsdk_GATTGetCharacteristicValue           = null;
                _Btsdk_GATTGetDescriptors                   = null;
                _Btsdk_GATTGetDescriptorValue               = null;
                _Btsdk_GATTGetIncludedServices              = null;
                _Btsdk_GATTGetServices                      = null;
                _Btsdk_GATTSetCharacteristicValue           = null;
                _Btsdk_GATTSetDescriptorValue               = null;
                _Btsdk_GATTAbortReliableWrite               = null;
                _Btsdk_GATTBeginReliableWrite               = null;
                _Btsdk_GATTEndReliableWrite                 = null;
                _Btsdk_GATTRegisterEvent                    = null;
                _Btsdk_GATTUnregisterEvent                  = null;
                _Btsdk_LESetScanEnable                      = null;
                _Btsdk_GATTRegisterServerEx                 = null;
                _Btsdk_GATTUnregisterServer                 = null;
                _Btsdk_GATTCreateService                    = null;
                _Btsdk_GATTAddCharacteristic                = null;
                _Btsdk_GATTAddDescriptor                    = null;
                _Btsdk_GATTAddInclude                       = null;
                _Btsdk_GATTAddService                       = null;
                _Btsdk_GATTRemoveService                    = null;
                _Btsdk_GATTSendResponse                     = null;
                _Btsdk_GATTChangeDescriptorValue            = null;
                _Btsdk_GATTNotifyCharacteristicChanged      = null;
                _Btsdk_LESetAdvertisingEnable               = null;
                _Btsdk_GetShortCutByDeviceHandle            = null;
                _Btsdk_GetShortCutProperty                  = null;
                _Btsdk_Hid_ClntUnPluggedDev                 = null;
                _Btsdk_MallocMemory                         = null;
                _Btsdk_FreeMemory                           = null;
                _BT_StartSPPExService                       = null;
                _BT_StopSPPExService                        = null;
            }

            protected override void HalClearGlobalInstance()
            {
                wclBlueSoleilRadioInst = null;
            }

            /// <summary>
            /// Closes the pairing thread handle. Operations still running are stopped before the
            /// rest of the teardown.
            /// </summary>
            protected override void HalTerminateOperations()
            {
                ClosePairingThreadHandle();
            }

            /// <summary>
            /// Tears down the init thread in a fixed order. First it signals the terminate event,
            /// then it waits for the thread, and only then closes the two event handles. If Join
            /// ran before the event was set, it could block. Closing the handles earlier would take
            /// them away from a thread that may still be waiting on them.
            /// </summary>
            protected override void HalUninitialize()
            {
                // The zero check lets this method run safely when initialization never created the
                // event.
                if (FTerminateEvent != IntPtr.Zero)
                    wclWinAPI.SetEvent(FTerminateEvent);

                if (FInitThread != null)
                {
                    FInitThread.Join();
                    // Clearing the field makes a second call to this method skip the Join.
                    FInitThread = null;
                }

                if (FInitEvent != IntPtr.Zero)
                {
                    wclWinAPI.CloseHandle(FInitEvent);
                    FInitEvent = IntPtr.Zero;
                }

                if (FTerminateEvent != IntPtr.Zero)
                {
                    wclWinAPI.CloseHandle(FTerminateEvent);
                    FTerminateEvent = IntPtr.Zero;
                }
            }

            protected override void HalUnloadApi()
            {
            }
            /// <summary>
            /// Removes the status callback only when FStatusCb shows one is registered. The
            /// pairing, discovery and connection groups are unregistered whether or not they were
            /// registered, so each unregister helper must accept being called when nothing is
            /// registered.
            /// </summary>
            protected override void HalUnregisterCallbacks()
            {
                if (FStatusCb != null)
                {
                    Btsdk_RegisterGetStatusInfoCB4ThirdParty(null);
                    FStatusCb = null;                    
                }
                UnregisterRemoteDevicePairingCallbacks();
                UnregisterRemoteDeviceDiscoveringCallbacks();
                UnregisterConnectionCallbacks();
            }

            /// <summary>
            /// The SDK fills a 6-byte address buffer, which wclBtAddrToAddr packs into the 64-bit
            /// address. Address stays 0 when the call fails.
            /// </summary>
            protected override int HalGetAddress(out long Address)
            {
                Address = 0;
                byte[] Addr = new byte[6];
                int Result = wclDecodeBlueSoleilError(Btsdk_GetLocalDeviceAddress(Addr));
                if (Result == 0)
                    Address = wclBtAddrToAddr(Addr);
                return Result;
            }

            protected override int HalGetCod(out uint Cod)
            { return wclDecodeBlueSoleilError(Btsdk_GetLocalDeviceClass(out Cod)); }

            /// <summary>
            /// Reads the SDK discovery-mode word and reports the device as connectable when bit
            /// value 4 is set. For example, a mode of 5 (4|1) gives true, and a mode of 1 gives
            /// false.
            /// </summary>
            protected override int HalGetConnectable(out bool Connectable)
            {
                Connectable = false;
                ushort Mode = 0;

                int Result = wclDecodeBlueSoleilError(Btsdk_GetDiscoveryMode(ref Mode));
                if (Result == 0)
                    Connectable = ((Mode & 4) != 0);
                return Result;
            }

            /// <summary>
            /// Uses the same discovery-mode word as HalGetConnectable but tests bit value 1. A mode
            /// of 5 or 1 reports discoverable, and a mode of 4 does not.
            /// </summary>
            protected override int HalGetDiscoverable(out bool Discoverable)
            {
                Discoverable = false;
                ushort Mode = 0;

                int Result = wclDecodeBlueSoleilError(Btsdk_GetDiscoveryMode(ref Mode));
                if (Result == 0)
                    Discoverable = ((Mode & 1) != 0);
                return Result;
            }

            /// <summary>
            /// The HCI version and revision come from the local LMP info structure.
            /// HalGetLmpVersion and HalGetManufacturer read the same structure and take other
            /// fields of it.
            /// </summary>
            protected override int HalGetHciVersion(out byte Version, out ushort Revision)
            {
                Version = 0;
                Revision = 0;

                BtSdkLocalLMPInfoStru Info = new BtSdkLocalLMPInfoStru();
                int Result = wclDecodeBlueSoleilError(Btsdk_GetLocalLMPInfo(ref Info));
                if (Result == 0)
                {
                    Version = Info.hci_version;
                    Revision = Info.hci_revision;
                }
                return Result;
            }

            /// <summary>
            /// Reads the same local LMP info structure as HalGetHciVersion but returns its LMP
            /// version and subversion fields. Both outputs stay 0 when the SDK call fails.
            /// </summary>
            protected override int HalGetLmpVersion(out byte Version, out ushort Subversion)
            {
                Version = 0;
                Subversion = 0;

                BtSdkLocalLMPInfoStru Info = new BtSdkLocalLMPInfoStru();
                int Result = wclDecodeBlueSoleilError(Btsdk_GetLocalLMPInfo(ref Info));
                if (Result == 0)
                {
                    Version = Info.lmp_version;
                    Subversion = Info.lmp_subversion;
                }
                return Result;
            }

            /// <summary>
            /// Manufacturer is the manuf_name field of the local LMP info structure, copied as a
            /// raw 16-bit value. It stays 0 when the SDK call fails.
            /// </summary>
            protected override int HalGetManufacturer(out ushort Manu)
            {
                Manu = 0;

                BtSdkLocalLMPInfoStru Info = new BtSdkLocalLMPInfoStru();
                int Result = wclDecodeBlueSoleilError(Btsdk_GetLocalLMPInfo(ref Info));
                if (Result == 0)
                    Manu = Info.manuf_name;
                return Result;
            }

            /// <summary>
            /// Reads the local name into a fixed 64-byte buffer. Len goes in as the buffer size,
            /// and its returned value is not used.
            /// </summary>
            protected override int HalGetName(out string Name)
            {
                Name = "";

                byte[] Data = new byte[64];
                ushort Len = 64;

                int Result = wclDecodeBlueSoleilError(Btsdk_GetLocalName(Data, ref Len));
                if (Result == 0)
                {
                    // The whole 64-byte buffer is decoded, and the zero bytes after the name turn
                    // into NUL characters, which TrimEnd strips. For example, "PC" followed by 62
                    // zero bytes gives "PC".
                    Name = Encoding.UTF8.GetString(Data);
                    Name = Name.TrimEnd((char)0);
                }
                return Result;
            }

            protected override int HalSetCod(uint Cod)
            { return wclDecodeBlueSoleilError(Btsdk_SetLocalDeviceClass(Cod)); }

            /// <summary>
            /// Read-modify-write: only bit value 4 of the current mode changes, so discoverability
            /// stays as it was. For example, mode 1 with Connectable true is written back as 5, and
            /// mode 5 with false is written back as 1. If the read fails, nothing is written and
            /// the read error is returned.
            /// </summary>
            protected override int HalSetConnectable(bool Connectable)
            {
                ushort Mode = 0;

                int Result = wclDecodeBlueSoleilError(Btsdk_GetDiscoveryMode(ref Mode));
                if (Result == 0)
                {
                    if (Connectable)
                        Mode = (ushort)(Mode | 4);
                    else
                        Mode = (ushort)(Mode & ~4);
                    Result = wclDecodeBlueSoleilError(Btsdk_SetDiscoveryMode(Mode));
                }
                return Result;
            }

            /// <summary>
            /// Same read-modify-write as HalSetConnectable, but on bit value 1, so the connectable
            /// bit keeps its value. For example, mode 4 with Discoverable true becomes 5.
            /// </summary>
            protected override int HalSetDiscoverable(bool Discoverable)
            {
                ushort Mode = 0;

                int Result = wclDecodeBlueSoleilError(Btsdk_GetDiscoveryMode(ref Mode));
                if (Result == 0)
                {
                    if (Discoverable)
                        Mode = (ushort)(Mode | 1);
                    else
                        Mode = (ushort)(Mode & ~1);
                    Result = wclDecodeBlueSoleilError(Btsdk_SetDiscoveryMode(Mode));
                }
                return Result;
            }

            /// <summary>
            /// Encodes the name as UTF-8 and adds a terminating zero byte. The total, terminator
            /// included, must fit in 64 bytes, so at most 63 encoded bytes are accepted. For
            /// example, "abc" sends 4 bytes. A name whose characters take several UTF-8 bytes each
            /// reaches the limit with fewer characters.
            /// </summary>
            protected override int HalSetName(string Name)
            {
                byte[] Data = Encoding.UTF8.GetBytes(Name);
                Array.Resize(ref Data, Data.Length + 1);
                Data[Data.Length - 1] = 0;

                ushort Len = (ushort)(Data.Length);
                // Len is computed in ushort before this check. A name over 65535 bytes would wrap
                // to a small value and slip past it.
                if (Len > 64)
                    return 65536;

                return wclDecodeBlueSoleilError(Btsdk_SetLocalName(Data, Len));
            }

            /// <summary>
            /// Stopping is only tried when the SDK reports itself initialized with exactly 1. Any
            /// other value returns 327686 without calling the stop function.
            /// </summary>
            protected override int HalTurnOff()
            {
                if (Btsdk_IsSDKInitialized() != 1)
                    return 327686;

                return wclDecodeBlueSoleilError(Btsdk_StopBluetooth());
            }

            /// <summary>
            /// Starts the radio through the SDK. No initialized-state check is made here, unlike in
            /// HalTurnOff.
            /// </summary>
            protected override int HalTurnOn()
            { return wclDecodeBlueSoleilError(Btsdk_StartBluetooth()); }

            /// <summary>
            /// The timeout is divided by 1.28, and the cast truncates it; Bluetooth inquiry lengths
            /// are counted in 1.28-second units. For example, Timeout 10 gives 7.8125, which
            /// becomes 7, and any Timeout of 1 gives 0. FDiscoverKind is set before the call and
            /// stays set even if discovery fails to start.
            /// </summary>
            protected override int HalDiscoverClassic(byte Timeout)
            {
                FDiscoverKind = soldeTixDiscoverKind.dkClassic;
                return wclDecodeBlueSoleilError(Btsdk_StartDeviceDiscovery(0, 0, (ushort)(Timeout / 1.28)));
            }

            /// <summary>
            /// Turns on LE scanning before starting discovery with the same 1.28-based timeout
            /// conversion as classic discovery. A raw scan-enable result of 6 is changed to 0
            /// before decoding, so it counts as success. Any other non-zero result is decoded and
            /// stops the method before discovery starts.
            /// </summary>
            protected override int HalDiscoverBle(byte Timeout)
            {
                FDiscoverKind = soldeTixDiscoverKind.dkBle;

                int Result = Btsdk_LESetScanEnable(2, 2);
                if (Result == 6)
                    Result = 0;
                Result = wclDecodeBlueSoleilError(Result);

                if (Result == 0)
                    Result = wclDecodeBlueSoleilError(Btsdk_StartDeviceDiscovery(0, 0, (ushort)(Timeout / 1.28)));
                return Result;
            }

            /// <summary>
            /// Stops a running discovery, whether it was classic or BLE, with the single SDK stop
            /// call.
            /// </summary>
            protected override int HalTerminate()
            { return wclDecodeBlueSoleilError(Btsdk_StopDeviceDiscovery()); }

            /// <summary>
            /// Walks the SDK's remote-device enumeration until it returns handle 0, and collects
            /// the address of each device whose address can be read. This method always returns 0.
            /// Devices stays null when the enumeration cannot start or finds nothing. Otherwise the
            /// array grows by one per address.
            /// </summary>
            protected override int HalEnumPairedDevices(out long[] Devices)
            {
                Devices = null;

                int Result = 0;
                uint EnumHndl = Btsdk_StartEnumRemoteDevice(1, 0);
                if (EnumHndl != 0)
                {
                    uint Hndl = Btsdk_EnumRemoteDevice(EnumHndl, IntPtr.Zero);
                    while (Hndl != 0)
                    {
                        byte[] Addr = new byte[6];
                        if (Btsdk_GetRemoteDeviceAddress(Hndl, Addr) == 0)
                        {
                            if (Devices == null)
                                Devices = new long[1];
                            else
                                Array.Resize(ref Devices, Devices.Length + 1);
                            Devices[Devices.Length - 1] = wclBtAddrToAddr(Addr);
                        }

                        Hndl = Btsdk_EnumRemoteDevice(EnumHndl, IntPtr.Zero);
                    }
                    // The end call runs only when the start call gave a non-zero handle, and it
                    // runs after the loop has finished with that handle.
                    Btsdk_EndEnumRemoteDevice(EnumHndl);
                }

                return Result;
            }

            /// <summary>
            /// Enumerates active connections and collects each connected device's address, skipping
            /// any whose address lookup fails. Only a failed enumeration start returns an error
            /// (327821). An empty result returns 0 with Devices left null, not an empty array.
            /// </summary>
            protected override int HalEnumConnectedDevices(out long[] Devices)
            {
                Devices = null;

                uint EnumHndl = Btsdk_StartEnumConnection();
                if (EnumHndl == 0)
                    return 327821;

                List<long> Addrs = new List<long>();
                BtSdkConnectionPropertyStru Connection = new BtSdkConnectionPropertyStru();
                // The same Connection structure is reused for each entry, and enumeration stops
                // when the SDK returns 0.
                while (Btsdk_EnumConnection(EnumHndl, ref Connection) != 0)
                {
                    byte[] Addr = new byte[6];
                    if (Btsdk_GetRemoteDeviceAddress(Connection.device_handle, Addr) == 0)
                        Addrs.Add(wclBtAddrToAddr(Addr));
                }
                Btsdk_EndEnumConnection(EnumHndl);

                if (Addrs.Count > 0)
                    Devices = Addrs.ToArray();

                return 0;
            }

            /// <summary>
            /// Derives the address type from the device type. Classic devices report atClassic and
            /// mixed devices report atPublic without asking the SDK further. Only BLE devices query
            /// the SDK address type, where 0 means public and 1 means random. Unknown device types
            /// return 327827, and any other SDK address type returns 327826 with AddrType left
            /// unspecified.
            /// </summary>
            protected override int HalGetRemoteAddressType(long Address, out soldeTixAddressType AddrType)
            {
                AddrType = soldeTixAddressType.atUnspecified;

                soldeTixDeviceType DevType;
                int Result = HalGetRemoteDeviceType(Address, out DevType);
                if (Result == 0)
                {
                    switch (DevType)
                    {
                        case soldeTixDeviceType.dtClassic:
                            AddrType = soldeTixAddressType.atClassic;
                            break;
                        case soldeTixDeviceType.dtBle:
                            {
                                uint Hndl = GetDeviceHandle(Address);
                                if (Hndl == 0)
                                {
                                    Result = 327716;
                                    // This break leaves the outer switch, so the SDK address type
                                    // is not read when no handle exists.
                                    break;
                                }

                                int Type = Btsdk_GetRemoteDeviceAddressType(Hndl);
                                switch (Type)
                                {
                                    case 0:
                                        AddrType = soldeTixAddressType.atPublic;
                                        break;
                                    case 1:
                                        AddrType = soldeTixAddressType.atRandom;
                                        break;
                                    default:
                                        Result = 327826;
                                        break;
                                }
                            }
                            break;
                        case soldeTixDeviceType.dtMixed:
                            AddrType = soldeTixAddressType.atPublic;
                            break;
                        case soldeTixDeviceType.dtUnknown:
                            Result = 327827;
                            break;
                    }
                }

                return Result;
            }

            /// <summary>
            /// Returns the SDK's class-of-device value for a known device. Cod stays 0 when the
            /// handle lookup or the SDK call fails.
            /// </summary>
            protected override int HalGetRemoteCod(long Address, out uint Cod)
            {
                Cod = 0;

                uint Hndl = GetDeviceHandle(Address);
                if (Hndl == 0)
                    return 327716;

                return wclDecodeBlueSoleilError(Btsdk_GetRemoteDeviceClass(Hndl, ref Cod));
            }

            /// <summary>
            /// Results above 17 are treated as SDK error codes and decoded. Results of 1, 16 and 17
            /// map to BLE, classic and mixed. Any other value up to 17 leaves dtUnknown and still
            /// returns 0, so callers must check DevType and not only the result.
            /// </summary>
            protected override int HalGetRemoteDeviceType(long Address, out soldeTixDeviceType DevType)
            {
                DevType = soldeTixDeviceType.dtUnknown;

                uint Hndl = GetDeviceHandle(Address);
                if (Hndl == 0)
                    return 327716;

                int Type = Btsdk_GetRemoteDeviceType(Hndl);
                if (Type > 17)
                    return wclDecodeBlueSoleilError(Type);

                switch (Type)
                {
                    case 1:
                        DevType = soldeTixDeviceType.dtBle;
                        break;
                    case 16:
                        DevType = soldeTixDeviceType.dtClassic;
                        break;
                    case 17:
                        DevType = soldeTixDeviceType.dtMixed;
                        break;
                }    

                return 0;
            }

            /// <summary>
            /// First asks for the stored name. If that fails, it calls the update function into the
            /// same buffer and Len. Only if both fail is an error returned. On success, the 64-byte
            /// buffer is decoded and trailing NULs are trimmed, as in HalGetName.
            /// </summary>
            protected override int HalGetRemoteName(long Address, out string Name)
            {
                Name = "";

                uint Hndl = GetDeviceHandle(Address);
                if (Hndl == 0)
                    return 327716;

                byte[] Data = new byte[64];
                ushort Len = 64;
                int Result = wclDecodeBlueSoleilError(Btsdk_GetRemoteDeviceName(Hndl, Data, ref Len));
                if (Result != 0)
                    Result = wclDecodeBlueSoleilError(Btsdk_UpdateRemoteDeviceName(Hndl, Data, ref Len));
                if (Result == 0)
                {
                    Name = Encoding.UTF8.GetString(Data);
                    Name = Name.TrimEnd((char)0);
                }
                return Result;
            }

            /// <summary>
            /// Paired is true only when the SDK flag is exactly 1. Any other flag value means not
            /// paired, even though the call succeeded.
            /// </summary>
            protected override int HalGetRemotePaired(long Address, out bool Paired)
            {
                Paired = false;

                uint Hndl = GetDeviceHandle(Address);
                if (Hndl == 0)
                    return 327716;

                byte Flag = 0;
                int Result = wclDecodeBlueSoleilError(Btsdk_IsDevicePaired(Hndl, ref Flag));
                if (Result == 0)
                    Paired = (Flag == 1);
                return Result;
            }

            /// <summary>
            /// The SDK returns the connected flag directly, with no error code. So once the handle
            /// is found this method always returns 0, and Connected is true only for a flag of 1.
            /// </summary>
            protected override int HalGetRemoteConnectedStatus(long Address, out bool Connected)
            {
                Connected = false;

                uint Hndl = GetDeviceHandle(Address);
                if (Hndl == 0)
                    return 327716;

                byte Flag = Btsdk_IsDeviceConnected(Hndl);
                Connected = (Flag == 1);

                return 0;
            }

            /// <summary>
            /// The RSSI is read only after checking the connection. When the device is not
            /// connected, a service browse with no buffer is made first. If that browse fails, its
            /// error is returned and the RSSI is not read.
            /// </summary>
            protected override int HalGetRemoteRssi(long Address, out sbyte Rssi)
            {
                Rssi = 0;

                uint Hndl = GetDeviceHandle(Address);
                if (Hndl == 0)
                    return 327716;

                bool Connected;

                int Result = HalGetRemoteConnectedStatus(Address, out Connected);
                if (Result != 0)
                    return Result;

                if (Connected == false)
                {
                    uint Count = 0;
                    uint[] Srvcs = null;
                    Result = wclDecodeBlueSoleilError(Btsdk_BrowseRemoteServicesEx(Hndl, null, 0, Srvcs, ref Count));
                }

                if (Result != 0)
                    return Result;

                return wclDecodeBlueSoleilError(Btsdk_GetRemoteRSSI(Hndl, ref Rssi));
            }

            /// <summary>
            /// Runs in two modes. A non-empty Uuid looks up that single service with the SPP search
            /// and returns at most one entry. An empty Uuid browses all services and fills one
            /// entry per SDK service handle.
            /// </summary>
            protected override int HalEnumRemoteServices(long Address, Guid Uuid, out soldeTixService[] Services)
            {
                Services = null;

                uint Hndl = GetDeviceHandle(Address);
                if (Hndl == 0)
                    return 327716;

                int Result;
                // Single-UUID mode: size must hold the structure's marshalled size before the SDK
                // call. The found record's handle, class UUID, RFCOMM channel and NUL-trimmed name
                // fill the one result.
                if (Uuid != Guid.Empty)
                {
                    BtSdkAppExtSPPAttrStru Service = new BtSdkAppExtSPPAttrStru();
                    Service.size = (uint)Marshal.SizeOf(Service);
                    Service.service_class_128 = wclUuidToBsUuid(Uuid);

                    Result = wclDecodeBlueSoleilError((int)Btsdk_SearchAppExtSPPService(Hndl, ref Service));
                    if (Result == 0)
                    {
                        Services = new soldeTixService[1];
                        Services[0].Handle = Service.sdp_record_handle;
                        Services[0].Uuid = wclBsUuidToUuid(Service.service_class_128);
                        Services[0].Channel = Service.rf_svr_chnl;
                        Services[0].Name = Encoding.UTF8.GetString(Service.svc_name);
                        Services[0].Name = Services[0].Name.TrimEnd((char)0);
                    }
                }
                else
                {
                    // Two-call pattern: the first browse, with a null buffer, only reports Count.
                    // The array is then sized to that Count and the browse repeated to fill it.
                    // Services stays null when either call fails or Count is 0.
                    uint Count = 0;
                    uint[] Srvcs = null;
                    Result = wclDecodeBlueSoleilError(Btsdk_BrowseRemoteServicesEx(Hndl, null, 0, Srvcs, ref Count));
                    if ((Result == 0)&&(Count > 0))
                    {
                        Srvcs = new uint[Count];

                        Result = wclDecodeBlueSoleilError(Btsdk_BrowseRemoteServicesEx(Hndl, null, 0, Srvcs, ref Count));
                        if ((Result == 0)&&(Count > 0))
                        {
                            Services = new soldeTixService[Count];
                            for (uint i = 0; i < Count; i++)
                            {
                                BtSdkRemoteServiceAttrStru Attr = new BtSdkRemoteServiceAttrStru();
                                // Setting mask to 1 asks the refresh call for a limited set of
                                // attributes. Only service_class and svc_name are read from the
                                // result below.
                                Attr.mask = 1;

                                if (Btsdk_RefreshRemoteServiceAttributes(Srvcs[i], ref Attr) == 0)
                                {
                                    Services[i].Handle = Srvcs[i];
                                    Services[i].Uuid = wclUUIDs.Bluetooth_Base_UUID;
                                    // The 128-bit UUID is built from the Bluetooth base UUID with
                                    // its Data1 field replaced by the service class. For example,
                                    // a class of 0x1101 puts 0x1101 in Data1 and keeps the rest of
                                    // the base UUID.
                                    BtSdkUUIDStru Char = wclUuidToBsUuid(wclUUIDs.Bluetooth_Base_UUID);
                                    Char.Data1 = Attr.service_class;
                                    Services[i].Uuid = wclBsUuidToUuid(Char);
                                    Services[i].Name = Encoding.UTF8.GetString(Attr.svc_name);
                                    Services[i].Name = Services[i].Name.TrimEnd((char)0);
                                    Services[i].Comment = "";
                                    // Channel defaults to 0. The SPP search below replaces both
                                    // Channel and Handle only when it finds a matching record, so
                                    // a service with no RFCOMM record keeps its browse handle and
                                    // channel 0.
                                    Services[i].Channel = 0;

                                    BtSdkAppExtSPPAttrStru Service = new BtSdkAppExtSPPAttrStru();
                                    Service.size = (uint)Marshal.SizeOf(Service);
                                    Service.service_class_128 = wclUuidToBsUuid(wclUUIDs.Bluetooth_Base_UUID);
                                    Service.service_class_128.Data1 = Attr.service_class;
                                    if (Btsdk_SearchAppExtSPPService(Hndl, ref Service) == 0)
                                    {
                                        Services[i].Channel = Service.rf_svr_chnl;
                                        Services[i].Handle = Service.sdp_record_handle;
                                    }
                                }
                            }
                        }
                    }
                }

                return Result;
            }

            /// <summary>
            /// Treats a successful full service browse as proof that the device is in range. The
            /// browse error is dropped, and this method always returns 0.
            /// </summary>
            protected override int HalIsRemoteDeviceInRange(long Address, out bool InRange)
            {
                soldeTixService[] Srvcs;

                int Result = HalEnumRemoteServices(Address, Guid.Empty, out Srvcs);
                InRange = (Result == 0);
                return 0;
            }

            /// <summary>
            /// Finds the device type first, then holds the named connection mutex around the
            /// disconnect, so it does not overlap other code that takes the same mutex. A mutex
            /// that cannot be created returns 327739 before any disconnect. A failed type lookup
            /// returns its error without taking the mutex.
            /// </summary>
            protected override int HalRemoteDisconnect(long Address)
            {
                soldeTixDeviceType Type;
                int Result = HalGetRemoteDeviceType(Address, out Type);
                if (Result == 0)
                {
                    IntPtr Mutex = wclHelpers.CreateMutex(WCL_BLUESOLEIL_CONNECTION_MUTEX, true, false);
                    if (Mutex == IntPtr.Zero)
                        return 327739;

                    wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);
                    switch (Type)
                    {
                        case soldeTixDeviceType.dtClassic:
                            Result = RemoteDisconnectClassic(Address);
                            break;
                        case soldeTixDeviceType.dtBle:
                            Result = RemoteDisconnectBle(Address);
                            break;
                        // A mixed device is disconnected as classic first. The BLE path is tried
                        // only when the classic disconnect fails, and its result then replaces the
                        // classic one.
                        case soldeTixDeviceType.dtMixed:
                            Result = RemoteDisconnectClassic(Address);
                            if (Result != 0)
                                Result = RemoteDisconnectBle(Address);
                            break;
                        default:
                            Result = 327827;
                            break;
                    }
                    // The mutex is released and its handle closed on every path through the
                    // switch, so the next caller can acquire it.
                    wclWinAPI.ReleaseMutex(Mutex);
                    wclWinAPI.CloseHandle(Mutex);
                }
                
                return Result;
            }

            /// <summary>
            /// Confirmation replies are not supported here and always return
            /// WCL_E_BLUETOOTH_UNSUPPORTED. Numeric comparison goes through
            /// HalNumericComparisonReply.
            /// </summary>
            protected override int HalConfirmReply(long Address, bool Confirm)
            {
                return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
            }

            /// <summary>
            /// Maps the IO capability to the Bluetooth codes 0 to 4 (DisplayOnly, DisplayYesNo,
            /// KeyboardOnly, NoInputNoOutput, DisplayKeyboard), with 255 for any other value. All
            /// three "not required" MITM variants send 0, and every other MITM setting sends 1. The
            /// OOB flag is sent as 1 or 0.
            /// </summary>
            protected override int HalIoCapabilityReply(long Address, soldeTixMitmProtection Mitm, soldeTixIoCapability IoCapability, bool OobPresent)
            {
                byte Cap;
                switch (IoCapability)
                {
                    case soldeTixIoCapability.iocapDisplayOnly:
                        Cap = 0;
                        break;
                    case soldeTixIoCapability.iocapDisplayYesNo:
                        Cap = 1;
                        break;
                    case soldeTixIoCapability.iocapKeyboardOnly:
                        Cap = 2;
                        break;
                    case soldeTixIoCapability.iocapNoInputNoOutput:
                        Cap = 3;
                        break;
                    case soldeTixIoCapability.iocapDisplayKeyboard:
                        Cap = 4;
                        break;
                    default:
                        Cap = 255;
                        break;
                }

                byte Prot;
                switch (Mitm)
                {
                    case soldeTixMitmProtection.mitmProtectionNotRequired:
                    case soldeTixMitmProtection.mitmProtectionNotRequiredBonding:
                    case soldeTixMitmProtection.mitmProtectionNotRequiredGeneralBonding:
                        Prot = 0;
                        break;
                    default:
                        Prot = 1;
                        break;
                }

                return wclDecodeBlueSoleilError(Btsdk_IOCapReqReply(GetDeviceHandle(Address), Cap, (byte)(OobPresent ? 1 : 0), Prot));
            }

            /// <summary>
            /// Sends the user's accept (1) or reject (0) for the device's pairing confirmation
            /// request. Value is not passed to the SDK.
            /// </summary>
            protected override int HalNumericComparisonReply(long Address, uint Value, bool Confirm)
            {
                uint Hndl = GetDeviceHandle(Address);
                if (Hndl == 0)
                    return 327716;

                byte Conf;
                if (Confirm)
                    Conf = 1;
                else
                    Conf = 0;

                return wclDecodeBlueSoleilError(Btsdk_UsrCfmReqReply(Hndl, Conf));
            }

            /// <summary>
            /// Passes the OOB confirmation value C and random value R to the SDK for the device's
            /// out-of-band data request.
            /// </summary>
            protected override int HalOobDataReply(long Address, soldeTixOobData OobData)
            {
                uint Hndl = GetDeviceHandle(Address);
                if (Hndl == 0)
                    return 327716;

                return wclDecodeBlueSoleilError(Btsdk_RemOOBDataReqReply(Hndl, OobData.C, OobData.R));
            }

            /// <summary>
            /// Sends the entered numeric passkey for the device's passkey request, once the address
            /// resolves to a known SDK handle.
            /// </summary>
            protected override int HalPasskeyReply(long Address, uint Passkey)
            {
                uint Hndl = GetDeviceHandle(Address);
                if (Hndl == 0)
                    return 327716;

                return wclDecodeBlueSoleilError(Btsdk_PasskeyReqReply(Hndl, Passkey));
            }
        }
    }
}
