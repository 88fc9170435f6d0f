/*
 * Windows-specific helpers for a Bluetooth radio: LE pairing through WinRT custom pairing, opening
 * and querying the local radio handle, finding the radio's device node with SetupAPI, SDP
 * connections, virtual COM port lookup, radio power switching and the authentication-agent
 * registry value. LE pairing runs on a worker thread in WinRtBlePairThread. That thread loads
 * WinRT, builds the custom-pairing object, asks the owning radio for IO capability and protection
 * level by posting messages and blocking on events, pairs, and then posts an
 * authentication-completed message. Every post to the shared wclMicrosoftRadioInst is made while
 * holding a mutex obtained from wclMicrosoftCreateMutex. Several methods use the radio handle
 * FHandle, which OpenRadioHandle fills and CloseRadioHandle releases.
 */
using System;
using System.Text;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using wclCommon;
using static wclCommon.wclWinRT;

namespace soldeTix
{
    internal static partial class wclMicrosoft
    {
        private partial class wclMicrosoftRadio : soldeTixRadio
        {
            /// <summary>
            /// Gets the pairing parameters from the radio's message receiver in two rounds: IO
            /// capability first, then protection level, but only if the first post succeeded. Each
            /// round posts a request message carrying a fresh ManualResetEvent and blocks until the
            /// receiver sets it, then reads the answer from the params object. One mutex handle is
            /// created here, used for both rounds and closed at the end. If it can't be created, a
            /// fixed code is returned before anything is posted.
            /// </summary>
            private static int WinRtBlePairGetParams(Int64 Address, out soldeTixLeProtectionLevel Protection,
                out soldeTixIoCapability IoCap)
            {
                // Protection keeps pplDefault whenever the second round is not reached or its post
                // fails.
                Protection = soldeTixLeProtectionLevel.pplDefault;
                IoCap = soldeTixIoCapability.iocapDisplayKeyboard;
                IntPtr Mtx = wclMicrosoftCreateMutex();
                if (Mtx == IntPtr.Zero)
                    return 331841;

                int Res;

                // An exception while creating the event becomes null, so it is reported as
                // WCL_E_BLUETOOTH_EVENT_NOT_CREATED instead of escaping the thread.
                ManualResetEvent Wait;
                try
                {
                    Wait = new ManualResetEvent(false);
                }
                catch
                {
                    Wait = null;
                }

                if (Wait == null)
                {
                    Res = WCL_E_BLUETOOTH_EVENT_NOT_CREATED;
                }
                else
                {
                    // The params object carries the event the receiver sets once it has filled in
                    // IoCap; the message binds these params to the address.
                    soldeTixMsBlePairParams Params = new soldeTixMsIoCapRequestParams(Wait);
                    wclMessage Msg = new soldeTixMsIoCapRequestMessage(Address, (soldeTixMsIoCapRequestParams)Params);

                    // The instance check and the Post happen under the mutex, so
                    // wclMicrosoftRadioInst is not used outside it; the mutex is released before
                    // the wait, so this thread blocks on the event without holding it.
                    wclWinAPI.WaitForSingleObject(Mtx, BT_PORT_ANY);
                    if (wclMicrosoftRadioInst != null)
                        Res = wclMicrosoftRadioInst.Receiver.Post(Msg, false);
                    else
                        Res = WCL_E_BLUETOOTH_HARDWARE_NOT_SUPPORTED;
                    // The local reference to the message is released right after posting, whether
                    // or not the post succeeded.
                    Msg.Release();
                    wclWinAPI.ReleaseMutex(Mtx);

                    // Only a successful post is waited on; after a failed post the receiver never
                    // got the event, so nothing would set it.
                    if (Res == WCL_E_SUCCESS)
                        Wait.WaitOne();
                    // IoCap is read even after a failed post, in which case it holds whatever the
                    // params object was created with.
                    IoCap = ((soldeTixMsIoCapRequestParams)Params).IoCap;
                    Params.Release();

                    // The protection-level request goes out only after the IO capability round
                    // succeeded, so any earlier failure is returned unchanged.
                    if (Res == WCL_E_SUCCESS)
                    {
                        try
                        {
                            Wait = new ManualResetEvent(false);
                        }
                        catch
                        {
                            Wait = null;
                        }

                        if (Wait == null)
                        {
                            Res = WCL_E_BLUETOOTH_EVENT_NOT_CREATED;
                        }
                        else
                        {
                            // Params and Msg are reused for the second request; the first pair was
                            // already released above.
                            Params = new soldeTixMsBleProtectionRequestParams(Wait);
                            Msg = new soldeTixMsBleProtectionRequestMessage(Address,
                                (soldeTixMsBleProtectionRequestParams)Params);

                            wclWinAPI.WaitForSingleObject(Mtx, BT_PORT_ANY);
                            if (wclMicrosoftRadioInst != null)
                                Res = wclMicrosoftRadioInst.Receiver.Post(Msg, false);
                            else
                                Res = WCL_E_BLUETOOTH_HARDWARE_NOT_SUPPORTED;
                            Msg.Release();
                            wclWinAPI.ReleaseMutex(Mtx);

                            if (Res == WCL_E_SUCCESS)
                                Wait.WaitOne();
                            Protection = ((soldeTixMsBleProtectionRequestParams)Params).Protection;
                            Params.Release();
                        }
                    }
                }

                // The mutex handle is closed on every path past its creation, and Res carries the
                // first failure or the result of the last round.
                wclWinAPI.CloseHandle(Mtx);
                return Res;
            }

            /// <summary>
            /// Registers a wclWinRtPairingRequestHandler for the address on the PairingRequested
            /// event and returns the token that WinRtBlePair later needs to unregister it. A failed
            /// HRESULT is mapped to WCL_E_BLUETOOTH_CANNOT_SET_PAIRING_HANDLER, and Token is then
            /// not used by the caller.
            /// </summary>
            private static int WinRtBleSetPairHandle(Int64 Address, IDeviceInformationCustomPairing Custom,
                out EventRegistrationToken Token)
            {
                wclWinRtPairingRequestHandler Handler = new wclWinRtPairingRequestHandler(Address);
                int Res = Custom.add_PairingRequested(Handler, out Token);
                Handler = null;
                if (wclHelpers.Failed(Res))
                    return WCL_E_BLUETOOTH_CANNOT_SET_PAIRING_HANDLER;

                return WCL_E_SUCCESS;
            }

            /// <summary>
            /// Makes one pairing attempt: installs the pairing-request handler, starts the async
            /// pairing, waits for it and converts the resulting status. pplDefault selects
            /// PairAsync so no level is passed; any other level is converted and given to
            /// PairWithProtectionLevelAsync. On success WasPaired ends up true only for
            /// AlreadyPaired, and a fresh pairing returns WCL_E_SUCCESS with WasPaired false. The
            /// handler is removed on every path where it was installed.
            /// </summary>
            private static int WinRtBlePair(Int64 Address, IDeviceInformationCustomPairing Custom,
                soldeTixLeProtectionLevel Protection, soldeTixIoCapability IoCap, out bool WasPaired)
            {
                WasPaired = false;

                EventRegistrationToken Token;
                int Res = WinRtBleSetPairHandle(Address, Custom, out Token);
                if (Res == WCL_E_SUCCESS)
                {
                    IDevicePairingResultAsyncOperation Op;
                    int WinRtRes;
                    if (Protection == soldeTixLeProtectionLevel.pplDefault)
                        WinRtRes = Custom.PairAsync(WinRtBlePairEncodeIoCaps(IoCap), out Op);
                    else
                        WinRtRes = Custom.PairWithProtectionLevelAsync(
                            WinRtBlePairEncodeIoCaps(IoCap),
                            WinRtBlePairConvertProtectionLevel(Protection), out Op
                        );

                    if (wclHelpers.Failed(WinRtRes))
                    {
                        Res = WCL_E_BLUETOOTH_PAIRING_INVOKING_ERROR;
                    }
                    else
                    {
                        // The operation is cast to IAsyncInfo so the generic WaitAsync helper can
                        // wait on it and Close can end it; an exception from the cast counts like
                        // a failed cast.
                        IAsyncInfo Info;
                        try
                        {
                            Info = Op as IAsyncInfo;
                        }
                        catch
                        {
                            Info = null;
                        }

                        if (Info == null)
                        {
                            Res = WCL_E_BLUETOOTH_CANNOT_GET_IASYNCINFO;
                        }
                        else
                        {
                            // A WinRT timeout is reported as a pairing timeout; other WaitAsync
                            // errors pass through unchanged and skip reading results.
                            Res = wclWinRT.WaitAsync(Info);
                            if (Res == WCL_E_WINRT_TIMEDOUT)
                                Res = WCL_E_BLUETOOTH_PAIRING_TIMEOUT;

                            if (Res == WCL_E_SUCCESS)
                            {
                                IDevicePairingResult Result;
                                WinRtRes = Op.GetResults(out Result);
                                if (wclHelpers.Failed(WinRtRes))
                                {
                                    Res = WCL_E_BLUETOOTH_PAIRING_OPERATION_ERROR;
                                }
                                else
                                {
                                    DevicePairingResultStatus Status;
                                    Result.get_Status(out Status);
                                    // Example: status Paired gives true here and false below with
                                    // Res WCL_E_SUCCESS; AlreadyPaired gives true in both steps;
                                    // any other status leaves WasPaired false and is translated by
                                    // wclWinRtConvertPairStatus.
                                    WasPaired = Status == DevicePairingResultStatus.DevicePairingResultStatus_Paired ||
                                                Status == DevicePairingResultStatus.DevicePairingResultStatus_AlreadyPaired;

                                    if (WasPaired)
                                    {
                                        WasPaired = Status ==
                                                    DevicePairingResultStatus.DevicePairingResultStatus_AlreadyPaired;
                                        Res = WCL_E_SUCCESS;
                                    }
                                    else
                                    {
                                        Res = wclWinRtConvertPairStatus(Status);
                                    }
                                }
                            }

                            // Info is closed after a wait failure too, once it was obtained.
                            Info.Close();
                        }
                    }

                    // Unregistration runs even when the pairing call itself failed, because the
                    // handler was registered before it.
                    Custom.remove_PairingRequested(Token);
                }

                return Res;
            }

            /// <summary>
            /// Chains parameter retrieval and pairing: WinRtBlePair runs only when both parameters
            /// were obtained; otherwise the code from WinRtBlePairGetParams is returned with
            /// WasPaired false.
            /// </summary>
            private static int WinRtBleStartPair(Int64 Address, IDeviceInformationCustomPairing Custom, out bool WasPaired)
            {
                WasPaired = false;
                soldeTixLeProtectionLevel Protection;
                soldeTixIoCapability IoCap;
                int Res = WinRtBlePairGetParams(Address, out Protection, out IoCap);
                if (Res == WCL_E_SUCCESS)
                    Res = WinRtBlePair(Address, Custom, Protection, IoCap, out WasPaired);

                return Res;
            }

            /// <summary>
            /// Walks the WinRT chain from the LE device to its custom-pairing object:
            /// IBluetoothLEDevice2, its DeviceInformation, IDeviceInformation2, its Pairing,
            /// IDeviceInformationPairing2, then Custom. Each failing step returns its own code, so
            /// the caller can tell where the chain broke. Custom stays null on any failure before
            /// the final call.
            /// </summary>
            private static int WinRtBleCreateCustomPair(IBluetoothLEDevice Device, out IDeviceInformationCustomPairing Custom)
            {
                Custom = null;

                IBluetoothLEDevice2 Device2;
                try
                {
                    // An exception from the interface cast is treated the same as a null result.
                    Device2 = Device as IBluetoothLEDevice2;
                }
                catch
                {
                    Device2 = null;
                }
                if (Device2 == null)
                    return 331819;

                IDeviceInformation DevInfo;
                if (wclHelpers.Failed(Device2.get_DeviceInformation(out DevInfo)))
                    return 331820;

                IDeviceInformation2 DevInfo2;
                try
                {
                    DevInfo2 = DevInfo as IDeviceInformation2;
                }
                catch
                {
                    DevInfo2 = null;
                }
                if (DevInfo2 == null)
                    return 331821;

                IDeviceInformationPairing Pairing;
                if (wclHelpers.Failed(DevInfo2.get_Pairing(out Pairing)))
                    return 331822;

                IDeviceInformationPairing2 Pairing2;
                try
                {
                    Pairing2 = Pairing as IDeviceInformationPairing2;
                }
                catch
                {
                    Pairing2 = null;
                }
                if (Pairing2 == null)
                    return 331823;

                if (wclHelpers.Failed(Pairing2.get_Custom(out Custom)))
                    return 331824;

                return WCL_E_SUCCESS;
            }

            /// <summary>
            /// Thread entry for LE pairing; Params must be a WinRtBlePairingParams, whose Result
            /// and WasPaired fields carry the outcome back to whoever holds the object. WinRT is
            /// loaded for this attempt only, and ForceGcCollect runs before wclWinRT.Unload. A
            /// failed Load skips straight to reporting with that failure as Result.
            /// </summary>
            internal static void WinRtBlePairThread(object Params)
            {
                WinRtBlePairingParams PairParams = (WinRtBlePairingParams)Params;

                PairParams.Result = wclWinRT.Load();
                if (PairParams.Result == WCL_E_SUCCESS)
                {
                    IBluetoothLEDevice Device;
                    PairParams.Result = wclWinRtGetLeDeviceInstance(PairParams.Address, out Device);
                    if (PairParams.Result == WCL_E_SUCCESS)
                    {
                        IDeviceInformationCustomPairing Custom;
                        PairParams.Result = WinRtBleCreateCustomPair(Device, out Custom);
                        if (PairParams.Result == WCL_E_SUCCESS)
                        {
                            PairParams.Result = WinRtBleStartPair(PairParams.Address, Custom, out PairParams.WasPaired);
                        }

                        // The device is closed through IClosable whenever it was obtained, whether
                        // or not pairing succeeded.
                        IClosable Closable;
                        try
                        {
                            Closable = Device as IClosable;
                        }
                        catch
                        {
                            Closable = null;
                        }
                        if (Closable != null)
                            Closable.Close();
                    }
                    ForceGcCollect();
                    wclWinRT.Unload();
                }

                // The completion message is skipped only for a GATT-started pairing that found the
                // device already paired, because WasPaired is true only for AlreadyPaired. Every
                // other outcome is reported, including WinRT load failures.
                if (!PairParams.ForGatt || !PairParams.WasPaired)
                {
                    // When the mutex can't be created, no completion message is posted.
                    IntPtr Mtx = wclMicrosoftCreateMutex();
                    if (Mtx != IntPtr.Zero)
                    {
                        wclWinAPI.WaitForSingleObject(Mtx, BT_PORT_ANY);
                        if (wclMicrosoftRadioInst != null)
                        {
                            // Reached with WasPaired true only when ForGatt is false; Result is
                            // then replaced by a fixed code instead of success.
                            if (PairParams.WasPaired)
                            {
                                PairParams.Result = 331865;
                            }
                            wclMessage Msg = new soldeTixAuthenticationCompletedMessage(soldeTixApi.baMicrosoft,
                                PairParams.Address, PairParams.Result);
                            wclMicrosoftRadioInst.Receiver.Post(Msg, false);
                            Msg.Release();
                        }
                        wclWinAPI.ReleaseMutex(Mtx);
                        wclWinAPI.CloseHandle(Mtx);
                    }
                }
            }

            /// <summary>
            /// Closes the radio handle and zeroes FHandle, so a second call does nothing.
            /// </summary>
            private void CloseRadioHandle()
            {
                if (FHandle != IntPtr.Zero)
                {
                    wclWinAPI.CloseHandle(FHandle);
                    FHandle = IntPtr.Zero;
                }
            }

            /// <summary>
            /// Opens the first radio found by BluetoothFindFirstRadio into FHandle. Only the search
            /// handle is closed here; the radio handle stays open until CloseRadioHandle. dwSize
            /// must hold the structure size for the call to read the params.
            /// </summary>
            private void OpenRadioHandle()
            {
                BLUETOOTH_FIND_RADIO_PARAMS FindParams = new BLUETOOTH_FIND_RADIO_PARAMS
                {
                    dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_FIND_RADIO_PARAMS))
                };
                IntPtr FindH = BluetoothFindFirstRadio(ref FindParams, out FHandle);
                if (FindH != IntPtr.Zero)
                    BluetoothFindRadioClose(FindH);
            }

            /// <summary>
            /// Creates the helper objects that the radio delegates to; UnpairBle, for one, uses
            /// FLeUnpair and needs this to have run first.
            /// </summary>
            private void CreateReaders()
            {
                FClassicRssiReader = new wclMicrosoftClassicRssiReader();
                FLeRssiReader = new wclMicrosoftLeRssiReader();
                FClassicNameReader = new wclMicrosoftClassicRemoteNameReader();
                FLeNameReader = new wclMicrosoftLeRemoteNameReader();
                FLeConnectionStatusReader = new wclMicrosoftLeConnectionStatusReader();
                FDevTypeReader = new wclMicrosoftDeviceTypeReader();
                FLePairedReader = new wclMicrosoftLePairedReader();
                FLeAddrTypeReader = new wclMicrosoftLeAddrTypeReader();
                FLeUnpair = new wclMicrosoftLeUnpair();
                FConnectedEnumerator = new wclMicrosoftWinRtEnumConnected();
            }

            /// <summary>
            /// Clears the references set by CreateReaders; no helper is disposed or closed here.
            /// </summary>
            private void DestroyReaders()
            {
                if (FClassicRssiReader != null)
                    FClassicRssiReader = null;
                if (FLeRssiReader != null)
                    FLeRssiReader = null;
                if (FClassicNameReader != null)
                    FClassicNameReader = null;
                if (FLeNameReader != null)
                    FLeNameReader = null;
                if (FLeConnectionStatusReader != null)
                    FLeConnectionStatusReader = null;
                if (FDevTypeReader != null)
                    FDevTypeReader = null;
                if (FLePairedReader != null)
                    FLePairedReader = null;
                if (FLeAddrTypeReader != null)
                    FLeAddrTypeReader = null;
                if (FLeUnpair != null)
                    FLeUnpair = null;
                if (FConnectedEnumerator != null)
                    FConnectedEnumerator = null;
            }

            /// <summary>
            /// Accepts a path only when it contains none of the four enumerator markers, so IDs
            /// naming those Bluetooth enumerators are rejected. Matching is a case-sensitive
            /// substring search, and an empty string passes.
            /// </summary>
            private bool IsValidRadioPath(string Path)
            {
                return Path.IndexOf("MS_BTHBRB") == -1 && Path.IndexOf("MS_RFCOMM") == -1 &&
                       Path.IndexOf("MS_BTHLE") == -1 && Path.IndexOf("BTHENUM") == -1;
            }

            /// <summary>
            /// Overload for callers that need only the instance ID and not the device object path.
            /// </summary>
            private string GetRadioInstanceString()
            {
                string Path;
                return GetRadioInstanceString(out Path);
            }

            /// <summary>
            /// Enumerates present Bluetooth-class devices with SetupAPI and returns the instance ID
            /// of the device taken as the local radio, with Path set to that device's registry
            /// property 14. A device qualifies when both its hardware ID and its instance ID pass
            /// IsValidRadioPath. The loop stops at the first qualifying device when Configuration
            /// Manager could not be loaded, or when it loaded and the node status has flag 8 set;
            /// otherwise it moves on. If nothing qualifies, the result is empty, but Path can still
            /// hold the value read for the last device checked.
            /// </summary>
            private string GetRadioInstanceString(out string Path)
            {
                // Room for 1024 characters: 2048 bytes when the default character size is 2.
                uint DetailsSize = 1024 * (uint)Marshal.SystemDefaultCharSize;
                Path = "";

                string Result = "";

                IntPtr Classes = wclSetupApi.SetupDiGetClassDevs(GUID_DEVCLASS_BLUETOOTH, null,
                    IntPtr.Zero, wclSetupApi.DIGCF_PRESENT | wclSetupApi.DIGCF_PROFILE);
                if (Classes == wclWinAPI.INVALID_HANDLE_VALUE)
                    return Result;

                // WasCfgMgr records whether Load succeeded, so Unload only pairs with a successful
                // Load and the status check can be skipped without it.
                bool WasCfgMgr = wclCfgMgr.Load();

                wclSetupApi.SP_DEVINFO_DATA Info = new wclSetupApi.SP_DEVINFO_DATA
                {
                    cbSize = (uint)Marshal.SizeOf(typeof(wclSetupApi.SP_DEVINFO_DATA))
                };

                IntPtr Details = wclHelpers.AllocHGlobal((int)DetailsSize);
                if (Details == IntPtr.Zero)
                    return Result;

                uint Index = 0;
                // SetupDiEnumDeviceInfo returns false once Index passes the last device, which
                // ends the loop.
                while (wclSetupApi.SetupDiEnumDeviceInfo(Classes, Index, ref Info))
                {
                    uint RequiredSize = DetailsSize;
                    uint Res = 0;
                    // The hardware ID is a multi-string; PtrToStringAuto stops at the first
                    // terminator, so only the first ID is checked. If the query fails, Result
                    // keeps the empty value set at the end of the previous pass.
                    if (wclSetupApi.SetupDiGetDeviceRegistryProperty(Classes, ref Info, wclSetupApi.SPDRP_HARDWAREID, ref Res,
                            Details, RequiredSize, ref RequiredSize))
                    {
                        Result = Marshal.PtrToStringAuto(Details);
                    }

                    if (IsValidRadioPath(Result))
                    {
                        StringBuilder SBuff = null;
                        RequiredSize = 0;
                        // Two-call pattern: the first call with a null buffer and size 0 fails
                        // with ERROR_INSUFFICIENT_BUFFER and reports the needed size, then the
                        // loop retries with a StringBuilder of that capacity. Any other error on
                        // the first call leaves SBuff null and skips the device.
                        while (
                            !wclSetupApi.SetupDiGetDeviceInstanceId(Classes, ref Info, SBuff, RequiredSize, ref RequiredSize)
                        )
                        {
                            if (Marshal.GetLastWin32Error() != wclSetupApi.ERROR_INSUFFICIENT_BUFFER)
                                break;
                            SBuff = new StringBuilder((int)RequiredSize);
                        }

                        if (SBuff != null)
                        {
                            Result = SBuff.ToString();

                            if (IsValidRadioPath(Result))
                            {
                                RequiredSize = DetailsSize;
                                // The buffer is zeroed so that nothing from the longer hardware ID
                                // read into it earlier trails the next string.
                                wclHelpers.ZeroHGlobal(Details, (int)RequiredSize);
                                uint Unused = 0;
                                if (wclSetupApi.SetupDiGetDeviceRegistryProperty(Classes, ref Info, 14u,
                                    ref Unused, Details, RequiredSize, ref RequiredSize))
                                {
                                    Path = Marshal.PtrToStringAuto(Details);
                                }

                                // Without Configuration Manager, the first device passing both
                                // path checks is taken; with it, that device must also report
                                // status flag 8 or the search goes on.
                                if (WasCfgMgr)
                                {
                                    uint Status, Problem;
                                    if (wclCfgMgr.CM_Get_DevNode_Status(out Status, out Problem, Info.DevInst, 0) ==
                                        wclCfgMgr.CR_SUCCESS)
                                    {
                                        if ((Status & 8u) != 0)
                                            break;
                                    }
                                }
                                else
                                    break;
                            }
                        }
                    }

                    // Clearing Result here means a device that fails any check is not returned; a
                    // break skips this line and keeps the instance ID.
                    Result = "";
                    Index++;
                }

                if (WasCfgMgr)
                    wclCfgMgr.Unload();

                wclSetupApi.SetupDiDestroyDeviceInfoList(Classes);
                Marshal.FreeHGlobal(Details);

                return Result;
            }

            /// <summary>
            /// Reads BTH_LOCAL_RADIO_INFO from FHandle with DeviceIoControl. Versions ranked above
            /// verWinVista use IOCTL_BTH_GET_LOCAL_INFO; the rest use the XP code. Win32 errors go
            /// through wclDecodeMicrosoftError, Info stays zero-initialized on failure, and the
            /// output buffer is freed on both paths.
            /// </summary>
            private int GetRadioInfo(out BTH_LOCAL_RADIO_INFO Info)
            {
                Info = new BTH_LOCAL_RADIO_INFO();
                uint Length = (uint)Marshal.SizeOf(typeof(BTH_LOCAL_RADIO_INFO));
                IntPtr Output = wclHelpers.AllocHGlobal((int)Length);

                if (Output == IntPtr.Zero)
                    return WCL_E_ALLOCMEM_FAILED;

                uint dwIoControlCode;
                if ((int)wclOsVersion.OsVersion > (int)wclWinVer.verWinVista)
                    dwIoControlCode = IOCTL_BTH_GET_LOCAL_INFO;
                else
                    dwIoControlCode = WCL_IOCTL_BTH_GET_LOCAL_INFO_XP;

                int Res = WCL_E_SUCCESS;
                if (!wclWinAPI.DeviceIoControl(FHandle, dwIoControlCode, IntPtr.Zero, 0, Output, Length, out Length, IntPtr.Zero))
                {
                    Res = wclDecodeMicrosoftError((uint)Marshal.GetLastWin32Error());
                }
                else
                {
                    Info = (BTH_LOCAL_RADIO_INFO)Marshal.PtrToStructure(Output, typeof(BTH_LOCAL_RADIO_INFO));
                    Res = WCL_E_SUCCESS;
                }

                Marshal.FreeHGlobal(Output);
                return Res;
            }

            /// <summary>
            /// Only dwSize and the address are set; BluetoothGetDeviceInfo takes FHandle as the
            /// radio and fills the rest of Info on success.
            /// </summary>
            private int GetRemoteDeviceInfo(Int64 Address, out BLUETOOTH_DEVICE_INFO Info)
            {
                Info = new BLUETOOTH_DEVICE_INFO
                {
                    dwSize = (uint)Marshal.SizeOf(typeof(BLUETOOTH_DEVICE_INFO)),
                    Address = { ullLong = Address }
                };
                return wclDecodeMicrosoftError(BluetoothGetDeviceInfo(FHandle, ref Info));
            }

            /// <summary>
            /// Starts a thread that answers a classic authentication request with the PIN. PINs of
            /// 16 or more characters are rejected with a fixed code before any thread exists.
            /// Success means only that the thread started, not that the response was accepted.
            /// </summary>
            private int StartAuthResponseThread(Int64 Address, string Pin)
            {
                if (Pin.Length >= 16)
                    return 65536;

                wclWinXPPairingRespParams Resp = new wclWinXPPairingRespParams
                {
                    Address = Address,
                    Pin = Pin
                };
                Thread RespThread;
                try
                {
                    RespThread = new Thread(AuthenticationResponseThread);
                }
                catch
                {
                    RespThread = null;
                }

                if (RespThread == null)
                    return WCL_E_CANNOT_CREATE_THREAD;

                RespThread.Start(Resp);
                return WCL_E_SUCCESS;
            }

            /// <summary>
            /// Copies Resp, which must be a marshalable structure, into unmanaged memory and passes
            /// the pointer to AuthenticationResponseThreadEx. If the thread can't be created, the
            /// block is freed here; after Start, this method does not free it.
            /// </summary>
            private int StartAuthResponseThreadEx(object Resp)
            {
                IntPtr Ptr = wclHelpers.AllocHGlobal(Marshal.SizeOf(Resp));
                if (Ptr == IntPtr.Zero)
                    return WCL_E_ALLOCMEM_FAILED;

                Marshal.StructureToPtr(Resp, Ptr, false);

                Thread RespThread;
                try
                {
                    RespThread = new Thread(AuthenticationResponseThreadEx);
                }
                catch
                {
                    RespThread = null;
                }

                if (RespThread == null)
                {
                    Marshal.FreeHGlobal(Ptr);
                    return WCL_E_CANNOT_CREATE_THREAD;
                }

                RespThread.Start(Ptr);
                return WCL_E_SUCCESS;
            }

            /// <summary>
            /// Under FCS, stops WinRT discovery if it is running, then waits for the classic
            /// discovery thread to end before clearing the reference. Join runs while FCS is held,
            /// so the discovery thread must be able to finish without taking FCS.
            /// </summary>
            private void CloseDiscoverThreadHandle()
            {
                lock (FCS)
                {
                    if (FWinRtDiscThread != null)
                        TerminateWinRtDiscovering();
                    if (FDiscoverThread != null)
                    {
                        FDiscoverThread.Join();
                        FDiscoverThread = null;
                    }
                }
            }

            /// <summary>
            /// Sets FPairEvent before Join so a pairing thread waiting on it can return; the event
            /// is closed only after the thread has ended. With no pairing thread, nothing happens
            /// and the event is left as is.
            /// </summary>
            private void ClosePairingThreadHandle()
            {
                if (FPairThread != null)
                {
                    if (FPairEvent != null)
                        FPairEvent.Set();
                    FPairThread.Join();

                    FPairThread = null;
                    if (FPairEvent != null)
                    {
                        FPairEvent.Close();
                        FPairEvent = null;
                    }
                }
            }

            /// <summary>
            /// Removes a classic device by address through BluetoothRemoveDevice and decodes the
            /// Win32 result.
            /// </summary>
            private int UnpairClassic(Int64 Address)
            {
                BLUETOOTH_ADDRESS Addr = new BLUETOOTH_ADDRESS();
                Addr.ullLong = Address;
                return wclDecodeMicrosoftError(BluetoothRemoveDevice(ref Addr));
            }

            /// <summary>
            /// Delegates to FLeUnpair, so CreateReaders must have run first.
            /// </summary>
            private int UnpairBle(Int64 Address)
            {
                return FLeUnpair.Unpair(Address);
            }

            /// <summary>
            /// Scans present devices of class DevGuid for the first instance ID containing BTHENUM,
            /// the address text and the service text, and returns it prefixed with the HKLM Enum
            /// path. An empty string comes back when the class can't be opened or nothing matches.
            /// Because the prefix comes first, Service can never start at position 0, and an empty
            /// Service gives IndexOf 0 and never matches.
            /// </summary>
            private string GetVirtualComPortRegistryPath(Guid DevGuid, string Address, string Service)
            {
                string Path = "";
                IntPtr Classes = wclSetupApi.SetupDiGetClassDevs(DevGuid, null,
                    IntPtr.Zero, wclSetupApi.DIGCF_PRESENT | wclSetupApi.DIGCF_PROFILE);
                if (Classes != wclWinAPI.INVALID_HANDLE_VALUE)
                {
                    wclSetupApi.SP_DEVINFO_DATA Info = new wclSetupApi.SP_DEVINFO_DATA
                    {
                        cbSize = (uint)Marshal.SizeOf(typeof(wclSetupApi.SP_DEVINFO_DATA))
                    };
                    uint Index = 0;
                    while (wclSetupApi.SetupDiEnumDeviceInfo(Classes, Index, ref Info))
                    {
                        uint RequiredSize = 0;
                        StringBuilder SBuff = null;
                        // Same two-call sizing pattern as in GetRadioInstanceString; an unexpected
                        // error skips the device.
                        while (!wclSetupApi.SetupDiGetDeviceInstanceId(Classes, ref Info, SBuff, RequiredSize, ref RequiredSize))
                        {
                            if (Marshal.GetLastWin32Error() != wclSetupApi.ERROR_INSUFFICIENT_BUFFER)
                                break;

                            SBuff = new StringBuilder((int)RequiredSize);
                        }

                        if (SBuff != null)
                        {
                            string Tmp = "SYSTEM\\CurrentControlSet\\Enum\\" + SBuff;
                            if (Tmp.IndexOf("BTHENUM") > -1 &&
                                Tmp.IndexOf(Address) > -1 &&
                                Tmp.IndexOf(Service) > 0)
                            {
                                Path = Tmp;
                                break;
                            }
                        }

                        Index++;
                    }

                    wclSetupApi.SetupDiDestroyDeviceInfoList(Classes);
                }

                return Path;
            }

            /// <summary>
            /// Finds the COM number for a device and service in the registry. It formats the
            /// address as 12 uppercase hex digits and the GUID as an uppercase braced string,
            /// searches serial-port devices first and then modems, and reads PortName under Device
            /// Parameters. Example: address 0x001A7DDA7113 becomes 001A7DDA7113, and PortName COM12
            /// gives Number 12. A value not starting with COM leaves the not-found code.
            /// </summary>
            private int FindVirtualComPort(Int64 Address, Guid Service, out UInt16 Number)
            {
                Number = 0;

                string DevAddress = Address.ToString("X12");
                string DevService = "{" + Service.ToString().ToUpper() + "}";
                string Dev = GetVirtualComPortRegistryPath(wclSetupApi.GUID_SERIAL_PORT, DevAddress, DevService);
                if (Dev == "")
                    Dev = GetVirtualComPortRegistryPath(wclSetupApi.GUID_MODEM, DevAddress, DevService);
                if (Dev == "")
                    return WCL_E_BLUETOOTH_COM_PORT_NOT_FOUND;

                int Res = WCL_E_BLUETOOTH_COM_PORT_NOT_FOUND;

                Dev += "\\Device Parameters";
                IntPtr RegKey;
                if (wclWinReg.RegOpenKeyEx(wclWinReg.HKEY_LOCAL_MACHINE, Dev, 0,
                        (uint)wclWinReg.REG_SAM_FLAGS.KEY_QUERY_VALUE, out RegKey) != wclWinReg.ERROR_SUCCESS)
                    return Res;

                // Sz is in and out: the buffer size in bytes going in, the byte count written
                // coming out.
                uint Sz = 1024;
                IntPtr Value = wclHelpers.AllocHGlobal((int)Sz);
                if (Value == IntPtr.Zero)
                {
                    Res = WCL_E_ALLOCMEM_FAILED;
                }
                else
                {
                    if (wclWinReg.RegQueryValueEx(RegKey, "PortName", IntPtr.Zero, IntPtr.Zero, Value, ref Sz) ==
                        wclWinReg.ERROR_SUCCESS)
                    {
                        Dev = Marshal.PtrToStringAuto(Value);
                        if (Dev != null && Dev.Substring(0, 3) == "COM")
                        {
                            Dev = Dev.Substring(3, Dev.Length - 3);
                            Number = Convert.ToUInt16(Dev);
                            Res = WCL_E_SUCCESS;
                        }
                    }

                    Marshal.FreeHGlobal(Value);
                }

                wclWinReg.RegCloseKey(RegKey);

                return Res;
            }

            /// <summary>
            /// Appends one entry to ComPorts when a port is found, creating the array if it is
            /// null, and marks the entry Outgoing. Example: an array of 2 grows to 3, and the new
            /// entry goes at index 2. Nothing changes when no port is found.
            /// </summary>
            private void CheckForComPort(Int64 Address, Guid Service, ref wclVirtualComPort[] ComPorts)
            {
                UInt16 Number;
                if (FindVirtualComPort(Address, Service, out Number) == WCL_E_SUCCESS)
                {
                    int Index = 0;
                    if (ComPorts != null)
                    {
                        Index = ComPorts.Length;
                        Array.Resize(ref ComPorts, Index + 1);
                    }
                    else
                        ComPorts = new wclVirtualComPort[1];

                    ComPorts[Index].Address = Address;
                    ComPorts[Index].Service = Service;
                    ComPorts[Index].Number = Number;
                    ComPorts[Index].Outgoing = true;
                }
            }

            /// <summary>
            /// Opens an SDP connection through IOCTL_BTH_SDP_CONNECT only when
            /// HalGetRemoteConnectedStatus reports the device as not connected. An
            /// already-connected device returns success with Handle 0, which SdpDisconnect ignores,
            /// and a status error is returned as is. The same buffer is used for input and output
            /// because the driver writes hConnection into it.
            /// </summary>
            private int SdpConnect(Int64 Address, out Int64 Handle)
            {
                Handle = 0;
                bool Connected;
                int Res = HalGetRemoteConnectedStatus(Address, out Connected);
                if (Res == WCL_E_SUCCESS && !Connected)
                {
                    uint Size = (uint)Marshal.SizeOf(typeof(BTH_SDP_CONNECT));

                    BTH_SDP_CONNECT ConParams = new BTH_SDP_CONNECT
                    {
                        bthAddress = Address, fSdpConnect = 0, hConnection = 0, requestTimeout = 10
                    };
                    IntPtr Params = wclHelpers.AllocHGlobal((int)Size);
                    if (Params == IntPtr.Zero)
                    {
                        Res = WCL_E_ALLOCMEM_FAILED;
                    }
                    else
                    {
                        Marshal.StructureToPtr(ConParams, Params, false);
                        uint Returned;
                        bool Success = wclWinAPI.DeviceIoControl(FHandle, IOCTL_BTH_SDP_CONNECT, Params,
                            Size, Params, Size, out Returned, IntPtr.Zero);
                        // The structure is read back before Success is checked, so hConnection is
                        // also available on the failure path.
                        ConParams = (BTH_SDP_CONNECT)Marshal.PtrToStructure(Params, typeof(BTH_SDP_CONNECT));
                        if (!Success)
                        {
                            // For Win32 error 121, the connection handle returned in the structure
                            // is closed with CloseHandle; other errors leave it alone.
                            if (Marshal.GetLastWin32Error() == 121)
                                wclWinAPI.CloseHandle(new IntPtr((long)ConParams.hConnection));

                            Res = WCL_E_BLUETOOTH_CANNOT_CONNECT_SDP;
                        }
                        else
                        {
                            Handle = (Int64)ConParams.hConnection;
                            Res = WCL_E_SUCCESS;
                        }

                        Marshal.FreeHGlobal(Params);
                    }
                }

                return Res;
            }

            /// <summary>
            /// A zero handle, which SdpConnect returns when it opened nothing, is ignored; the
            /// IOCTL result is not checked.
            /// </summary>
            private void SdpDisconnect(Int64 Handle)
            {
                if (Handle != 0)
                {
                    uint Size = (uint)Marshal.SizeOf(typeof(BTH_SDP_DISCONNECT));
                    BTH_SDP_DISCONNECT DisPar = new BTH_SDP_DISCONNECT {hConnection = Handle};
                    IntPtr Params = wclHelpers.AllocHGlobal((int)Size);
                    if (Params != IntPtr.Zero)
                    {
                        Marshal.StructureToPtr(DisPar, Params, false);
                        uint Returned;
                        wclWinAPI.DeviceIoControl(FHandle, IOCTL_BTH_SDP_DISCONNECT, Params, Size,
                            IntPtr.Zero, 0, out Returned, IntPtr.Zero);

                        Marshal.FreeHGlobal(Params);
                    }
                }
            }

            /// <summary>
            /// Tries to switch the radio by sending WCL_IOCTL_BTH_SET_RADIO_STATE with a 4-byte
            /// state to a handle opened on the path from GetRadioInstanceString. The path gets the
            /// \\?\Global\GLOBALROOT prefix so CreateFile can open it. Returns false when memory,
            /// the path or the handle is unavailable, or when the IOCTL fails, which lets
            /// ChangeRadioState fall back.
            /// </summary>
            private bool ChangeRadioStateIoctl(bool TurnOn)
            {
                IntPtr Param = wclHelpers.AllocHGlobal(4);
                if (Param == IntPtr.Zero)
                    return false;

                BTH_RADIO_STATE State = TurnOn ? BTH_RADIO_STATE.RADIO_ON : BTH_RADIO_STATE.RADIO_OFF;
                Marshal.WriteInt32(Param, (int)State);

                bool Result = false;
                string Path;
                GetRadioInstanceString(out Path);
                if (Path != "")
                {
                    Path = @"\\?\Global\GLOBALROOT" + Path;
                    IntPtr Dev = wclWinAPI.CreateFile(Path, wclWinAPI.GENERIC_WRITE | wclWinAPI.GENERIC_READ,
                        wclWinAPI.FILE_SHARE_READ | wclWinAPI.FILE_SHARE_WRITE, IntPtr.Zero, wclWinAPI.OPEN_EXISTING,
                        wclWinAPI.FILE_ATTRIBUTE_NORMAL, IntPtr.Zero);
                    if (Dev != wclWinAPI.INVALID_HANDLE_VALUE)
                    {
                        uint Returned;
                        Result = wclWinAPI.DeviceIoControl(Dev, WCL_IOCTL_BTH_SET_RADIO_STATE, Param, 4,
                            IntPtr.Zero, 0, out Returned, IntPtr.Zero);

                        wclWinAPI.CloseHandle(Dev);
                    }
                }

                Marshal.FreeHGlobal(Param);

                return Result;
            }

            /// <summary>
            /// Tries the IOCTL first, then falls back to the radio management COM API: it creates
            /// the radio manager, takes radio instance 0 and sets DRS_RADIO_ON or DRS_SW_RADIO_OFF
            /// with timeout 10. Only the first instance is changed, an empty list gives a fixed
            /// code, and each failing COM call maps to its own error.
            /// </summary>
            private int ChangeRadioState(bool TurnOn)
            {
                if (ChangeRadioStateIoctl(TurnOn))
                    return WCL_E_SUCCESS;

                object Manager;
                if (wclHelpers.Failed(wclOle.CoCreateInstance(CLSID_BluetoothRadioManager, IntPtr.Zero,
                    (uint)wclOle.CLSCTX.CLSCTX_INPROC_SERVER, typeof(IMediaRadioManager).GUID, out Manager))
                )
                    return WCL_E_WIN32_CREATE_RADIO_MAN_FAILED;

                int Res;
                IRadioInstanceCollection List;
                if (wclHelpers.Failed((Manager as IMediaRadioManager).GetRadioInstances(out List)))
                {
                    Res = WCL_E_WIN32_GET_RADIO_INST_FAILED;
                }
                else
                {
                    uint Count = 0;
                    if (wclHelpers.Failed(List.GetCount(out Count)))
                    {
                        Res = WCL_E_WIN32_GET_RADIO_INST_CNT_FAILED;
                    }
                    else if (Count == 0)
                    {
                        Res = 327685;
                    }
                    else
                    {
                        IRadioInstance Radio;
                        if (wclHelpers.Failed(List.GetAt(0, out Radio)))
                        {
                            Res = WCL_E_WIN32_GET_RADIO_INST_AT_FAILED;
                        }
                        else
                        {
                            DEVICE_RADIO_STATE State = TurnOn
                                ? DEVICE_RADIO_STATE.DRS_RADIO_ON
                                : DEVICE_RADIO_STATE.DRS_SW_RADIO_OFF;
                            if (wclHelpers.Failed(Radio.SetRadioState(State, 10)))
                            {
                                Res = WCL_E_WIN32_SET_RADIO_STATE_FAILED;
                            }
                            else
                                Res = WCL_E_SUCCESS;
                        }
                    }
                }

                return Res;
            }

            /// <summary>
            /// Opens the authentication-agent key under HKEY_CURRENT_USER and creates it if it
            /// can't be opened; in that case the returned code is the one from the create call. On
            /// success the caller owns Key.
            /// </summary>
            private uint OpenAuthKey(out IntPtr Key)
            {
                uint Res = (uint)wclWinReg.RegOpenKey(wclWinReg.HKEY_CURRENT_USER, WCL_MS_AUTH_AGENT_KEY, out Key);
                if (Res != wclWinReg.ERROR_SUCCESS)
                    Res = (uint)wclWinReg.RegCreateKey(wclWinReg.HKEY_CURRENT_USER, WCL_MS_AUTH_AGENT_KEY, out Key);
                return Res;
            }

            /// <summary>
            /// Writes the flag as a 4-byte REG_DWORD of 1 or 0 into WCL_MS_AUTH_AGENT_VALUE under
            /// the key from OpenAuthKey, and returns the Win32 code.
            /// </summary>
            private uint SetAuthAgentValue(IntPtr Key, bool Value)
            {
                uint Val = Value ? 1u : 0u;
                return (uint)wclWinReg.RegSetValueEx(Key, WCL_MS_AUTH_AGENT_VALUE, 0,
                    (uint)wclWinReg.REG_VALUE_TYPE.REG_DWORD, ref Val, sizeof(uint));
            }
        }
    }
}
