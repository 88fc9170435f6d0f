/*
 * Runs a Bluetooth LE GATT client on Windows in one of two ways: through a WinRT device object
 * that runs GATT operations on its own worker thread, or through a classic path that opens the
 * device interface file and watches the radio for HCI disconnect events. On the worker path, each
 * public call takes the FCS lock, stores a command number and a command object in shared fields,
 * and calls ExecuteCommand. It copies results out of the command object only when that returns 0.
 * Connect must succeed first, because every command returns 327729 while no worker thread exists.
 * The connection class picks its path by whether FWrtDevice is set, and reports changes and
 * disconnects by posting messages to its Receiver.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using wclCommon;
using static wclCommon.wclCfgMgr;

namespace soldeTix
{
    // Microsoft API.
    internal static partial class wclMicrosoft
    {
        private partial class wclWrtGattDevice
        {
            /// <summary>
            /// Fails fast on a null receiver, then puts every field into its idle state: no
            /// address, no thread, no events, no pending command, an empty service list and a new
            /// lock object that all later calls synchronize on.
            /// </summary>
            public wclWrtGattDevice(wclCommon.wclMessageReceiver Receiver, bool WasPaired, bool ConnectOnRead)
            {
                if (Receiver == null)
                    throw new wclCommon.wclECritical("Receiver parameter is NULL!");

                FAddress = 0;
                FConnectOnRead = ConnectOnRead;
                FDevice = null;
                FDevice6 = null;
                FReceiver = Receiver;
                FWasPaired = WasPaired;
                FMaxPduSizeChanged.value = 0;
                FMaxPduSizeChangedSet = false;
                FSession = null;
                FThread = null;
                FResult = 0;
                FResultEvent = IntPtr.Zero;
                FCommand = 0;
                FCommandEvent = IntPtr.Zero;
                FCommandParam = null;
                FServices = new List<wclWrtGattService>();
                // FCS must be a separate object per instance, because every public method locks on
                // it to keep one command at a time in the shared FCommand and FCommandParam slots.
                FCS = new Object();
            }

            /// <summary>
            /// Disconnect's result is ignored, so Destroy also works on a device that never
            /// connected, where Disconnect just returns 327729. After Destroy, FCS is null and any
            /// later call that locks on it throws ArgumentNullException, so the object must not be
            /// used again.
            /// </summary>
            public void Destroy()
            {
                this.Disconnect();
                FServices = null;
                FCS = null;
            }

            /// <summary>
            /// A zero address is rejected with 65536 before the lock is taken. A second Connect
            /// while a worker thread exists returns 327728 and leaves the running connection
            /// untouched.
            /// </summary>
            public int Connect(long Address)
            {
                if (Address == 0)
                    return 65536;

                lock (FCS)
                {
                    if (FThread != null)
                        return 327728;

                    // The address is stored before the thread starts, and every failure path below
                    // sets it back to 0.
                    FAddress = Address;

                    FResult = 0;
                    FCommand = 0;
                    // Both events are auto-reset (second argument false), so each wait consumes
                    // one signal and the same events can be reused for every later command without
                    // a manual reset.
                    FResultEvent = wclCommon.wclWinAPI.CreateEvent(IntPtr.Zero, false, false, null);
                    int Result;
                    if (FResultEvent == IntPtr.Zero) {
                        Result = 327762;
                    } else {
                        FCommandEvent = wclCommon.wclWinAPI.CreateEvent(IntPtr.Zero, false, false, null);
                        if (FCommandEvent == IntPtr.Zero) {
                            Result = 327762;
                        } else {
                            // Constructing the Thread can throw, so the exception is turned into a
                            // null thread and reported as 327765 instead of propagating.
                            try {
                                FThread = new Thread(this.ThreadProc);
                            } catch {
                                FThread = null;
                            }
                            if (FThread == null) {
                                Result = 327765;
                            } else {
                                FThread.Start();

                                // Blocks, still holding FCS, until FResultEvent is signaled, and
                                // relies on FResult holding the start-up outcome by then. Any
                                // other call on this object waits on the lock in the meantime.
                                wclWinAPI.WaitForSingleObject(FResultEvent, (uint)BT_PORT_ANY);
                                Result = FResult;
                                // A non-zero start-up result joins and drops the thread here. That
                                // leaves FThread null, so later commands return 327729.
                                if (Result != 0) {
                                    FThread.Join();
                                    FThread = null;
                                    FResult = 0;
                                }
                            }
                            // Cleanup is nested so each handle is closed only if it was created:
                            // the command event here, the result event in the outer block, and the
                            // address last. For example, if the second CreateEvent fails, only
                            // FResultEvent is closed and FCommandEvent stays IntPtr.Zero.
                            if (Result != 0) {
                                wclWinAPI.CloseHandle(FCommandEvent);
                                FCommandEvent = IntPtr.Zero;
                            }
                        }
                        if (Result != 0) {
                            wclWinAPI.CloseHandle(FResultEvent);
                            FResultEvent = IntPtr.Zero;
                        }
                    }
                    if (Result != 0)
                        FAddress = 0;
                    return Result;
                }
            }

            /// <summary>
            /// Returns 327729 when not connected. Otherwise it sends command 1, waits for
            /// FResultEvent, joins the thread, and only after the join closes both events, so the
            /// thread has ended before its handles are freed.
            /// </summary>
            public int Disconnect()
            {
                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    // FCommand is set before SetEvent so the command number is already in place
                    // when the command event fires.
                    FCommand = 1;
                    wclWinAPI.SetEvent(FCommandEvent);

                    wclWinAPI.WaitForSingleObject(FResultEvent, (uint)BT_PORT_ANY);
                    FThread.Join();
                    FThread = null;

                    wclWinAPI.CloseHandle(FResultEvent);
                    FResultEvent = IntPtr.Zero;

                    wclWinAPI.CloseHandle(FCommandEvent);
                    FCommandEvent = IntPtr.Zero;

                    // Resetting command, result and address returns the object to the state
                    // Connect expects, so the same instance can connect again.
                    FCommand = 0;
                    FResult = 0;

                    FAddress = 0;
                    return 0;
                }
            }

            /// <summary>
            /// Like every command method below, this builds a new command object per call and
            /// publishes it through FCommand and FCommandParam under FCS. It reads the output field
            /// back only when ExecuteCommand returns 0, so on any failure Services stays null.
            /// </summary>
            public int ReadService(wclGattOperationFlag Flag, out wclGattService[] Services)
            {
                Services = null;

                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    wclWrtGattReadServicesCmd Cmd = new wclWrtGattReadServicesCmd();
                    Cmd.Flag = Flag;

                    FCommand = 2;
                    FCommandParam = Cmd;

                    int Result = this.ExecuteCommand();
                    if (Result == 0)
                        Services = Cmd.Services;
                    return Result;
                }
            }

            /// <summary>
            /// Same pattern with command 3. Service is passed through unchanged in the command
            /// object, and Services stays null unless the command succeeds.
            /// </summary>
            public int ReadIncludedServices(wclGattOperationFlag Flag, wclGattService Service, out wclGattService[] Services)
            {
                Services = null;

                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    wclWrtGattReadIncludedServicesCmd Cmd = new wclWrtGattReadIncludedServicesCmd();
                    Cmd.Flag = Flag;
                    Cmd.Service = Service;

                    FCommand = 3;
                    FCommandParam = Cmd;

                    int Result = this.ExecuteCommand();
                    if (Result == 0)
                        Services = Cmd.Services;
                    return Result;
                }
            }

            /// <summary>
            /// Command 4. Characteristics is null on failure, so callers must test the return code
            /// before using it.
            /// </summary>
            public int ReadCharacteristics(wclGattOperationFlag Flag, wclGattService Service, out wclGattCharacteristic[] Characteristics)
            {
                Characteristics = null;

                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    wclWrtGattReadCharacteristicsCmd Cmd = new wclWrtGattReadCharacteristicsCmd();
                    Cmd.Flag = Flag;
                    Cmd.Service = Service;

                    FCommand = 4;
                    FCommandParam = Cmd;

                    int Result = this.ExecuteCommand();
                    if (Result == 0)
                        Characteristics = Cmd.Characteristics;
                    return Result;
                }
            }

            /// <summary>
            /// Commands 5 and 6 share one command type, and only the command number tells whether
            /// Value is output or input. Here Value is filled from the command only on success.
            /// </summary>
            public int ReadCharacteristicValue(wclGattOperationFlag Flag, wclGattCharacteristic Characteristic,
                wclGattProtectionLevel Protection, out byte[] Value)
            {
                Value = null;

                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    wclWrtGattCharacteristicValueCmd Cmd = new wclWrtGattCharacteristicValueCmd();
                    Cmd.Flag = Flag;
                    Cmd.Characteristic = Characteristic;
                    Cmd.Protection = Protection;

                    FCommand = 5;
                    FCommandParam = Cmd;

                    int Result = this.ExecuteCommand();
                    if (Result == 0)
                        Value = Cmd.Value;
                    return Result;
                }
            }

            /// <summary>
            /// No operation flag is set for writes, so Cmd.Flag keeps its default. Value is handed
            /// over as given, including a null array.
            /// </summary>
            public int WriteCharacteristicValue(wclGattCharacteristic Characteristic, wclGattProtectionLevel Protection, byte[] Value)
            {
                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    wclWrtGattCharacteristicValueCmd Cmd = new wclWrtGattCharacteristicValueCmd();
                    Cmd.Characteristic = Characteristic;
                    Cmd.Value = Value;
                    Cmd.Protection = Protection;

                    FCommand = 6;
                    FCommandParam = Cmd;

                    return this.ExecuteCommand();
                }
            }

            /// <summary>
            /// Command 7. The returned Handle identifies the subscription and is the value
            /// Unsubscribe later needs; it stays IntPtr.Zero on failure.
            /// </summary>
            public int Subscribe(wclGattCharacteristic Characteristic, out IntPtr Handle)
            {
                Handle = IntPtr.Zero;
                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    wclWrtGattSubscribeCmd Cmd = new wclWrtGattSubscribeCmd();
                    Cmd.Characteristic = Characteristic;

                    FCommand = 7;
                    FCommandParam = Cmd;

                    int Result = this.ExecuteCommand();
                    if (Result == 0)
                        Handle = Cmd.Handle;
                    return Result;
                }
            }

            /// <summary>
            /// Command 8 reuses the subscribe command type with only Handle set, so Characteristic
            /// keeps its default.
            /// </summary>
            public int Unsubscribe(IntPtr Handle)
            {
                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    wclWrtGattSubscribeCmd Cmd = new wclWrtGattSubscribeCmd();
                    Cmd.Handle = Handle;

                    FCommand = 8;
                    FCommandParam = Cmd;

                    return this.ExecuteCommand();
                }
            }

            /// <summary>
            /// Command 9. Descriptors stays null unless the command succeeds.
            /// </summary>
            public int ReadDescriptors(wclGattOperationFlag Flag, wclGattCharacteristic Characteristic, out wclGattDescriptor[] Descriptors)
            {
                Descriptors = null;

                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    wclWrtGattReadDescriptorsCmd Cmd = new wclWrtGattReadDescriptorsCmd();
                    Cmd.Flag = Flag;
                    Cmd.Characteristic = Characteristic;

                    FCommand = 9;
                    FCommandParam = Cmd;

                    int Result = this.ExecuteCommand();
                    if (Result == 0)
                        Descriptors = Cmd.Descriptors;
                    return Result;
                }
            }

            /// <summary>
            /// Value is a ref parameter, but it is overwritten with a default value before the
            /// lock. Whatever the caller passed in is never read, and on failure the caller gets
            /// that default back.
            /// </summary>
            public int ReadDescriptorValue(wclGattOperationFlag Flag, wclGattDescriptor Descriptor, wclGattProtectionLevel Protection, ref wclGattDescriptorValue Value)
            {
                Value = new wclGattDescriptorValue();

                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    wclWrtGattDescriptorValueCmd Cmd = new wclWrtGattDescriptorValueCmd();
                    Cmd.Flag = Flag;
                    Cmd.Descriptor = Descriptor;
                    Cmd.Protection = Protection;

                    FCommand = 10;
                    FCommandParam = Cmd;

                    int Result = this.ExecuteCommand();
                    if (Result == 0)
                        Value = Cmd.Value;
                    return Result;
                }
            }

            /// <summary>
            /// Command 11 mirrors command 10 with Value as input, and the flag is left at its
            /// default as in the characteristic write.
            /// </summary>
            public int WriteDescriptorValue(wclGattDescriptor Descriptor, wclGattProtectionLevel Protection, wclGattDescriptorValue Value)
            {
                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    wclWrtGattDescriptorValueCmd Cmd = new wclWrtGattDescriptorValueCmd();
                    Cmd.Descriptor = Descriptor;
                    Cmd.Value = Value;
                    Cmd.Protection = Protection;

                    FCommand = 11;
                    FCommandParam = Cmd;

                    return this.ExecuteCommand();
                }
            }

            /// <summary>
            /// Command 12. On success the three fields are copied one by one, with the command's
            /// Timeout going to LinkTimeout. On failure Params keeps the default set at the start.
            /// </summary>
            public int GetConnectionParams(out soldeTixLeConnectionParameters Params)
            {
                Params = new soldeTixLeConnectionParameters();

                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    FCommand = 12;
                    soldeTixLeConnectionParametersCmd Cmd = new soldeTixLeConnectionParametersCmd();
                    FCommandParam = Cmd;

                    int Result = this.ExecuteCommand();
                    if (Result == 0)
                    {
                        Params.Interval = Cmd.Interval;
                        Params.Latency = Cmd.Latency;
                        Params.LinkTimeout = Cmd.Timeout;
                    }
                    return Result;
                }
            }

            /// <summary>
            /// The two overloads share a name: this one sends a parameter type as command 13, and
            /// the one below sends explicit values as command 14. Both return only the
            /// ExecuteCommand result.
            /// </summary>
            public int SetConnectionParams(soldeTixLeConnectionParametersType Params)
            {
                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    FCommand = 13;
                    soldeTixLeConnectionParametersTypeCmd Cmd = new soldeTixLeConnectionParametersTypeCmd();
                    Cmd.Type = Params;
                    FCommandParam = Cmd;

                    return this.ExecuteCommand();
                }
            }

            public int SetConnectionParams(soldeTixLeConnectionParametersValue Params)
            {
                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    FCommand = 14;
                    soldeTixLeConnectionParametersValueCmd Cmd = new soldeTixLeConnectionParametersValueCmd();
                    Cmd.Value = Params;
                    FCommandParam = Cmd;

                    return this.ExecuteCommand();
                }
            }

            /// <summary>
            /// Size starts at 0 in both the out parameter and the command, so a failed command
            /// reports 0.
            /// </summary>
            public int GetMaxPduSize(out ushort Size)
            {
                Size = 0;

                lock (FCS)
                {
                    if (FThread == null)
                        return 327729;

                    FCommand = 15;
                    soldeTixLeMaxPduSizeCmd Cmd = new soldeTixLeMaxPduSizeCmd();
                    Cmd.Size = 0;
                    FCommandParam = Cmd;

                    int Result = this.ExecuteCommand();
                    if (Result == 0)
                        Size = Cmd.Size;
                    return Result;
                }
            }
        }

        private partial class wclMicrosoftGattClientConnection : wclGattClientConnection
        {
            /// <summary>
            /// Device file handle for the classic path. After a failed ConnectClassic it is set to
            /// INVALID_HANDLE_VALUE, not IntPtr.Zero.
            /// </summary>
            private IntPtr FHandle;
            private wclMsSubscriptions[] FSubscriptions;
            private bool FPairedByUser;

            /// <summary>
            /// Non-null only while the WinRT path is in use. UseWinRtApi tests exactly this, and
            /// ConnectWinRt clears it again on any failure.
            /// </summary>
            private wclWrtGattDevice FWrtDevice;

            /// <summary>
            /// Holds the delegate passed to CM_Register_Notification_Dev_Handle so the garbage
            /// collector cannot reclaim it while native code can still call it. It is released only
            /// after unregistering.
            /// </summary>
            private wclCommon.wclCfgMgr.PCM_NOTIFY_CALLBACK FDisconnectCb;
            /// <summary>
            /// Registration handle for disconnect notifications. A non-zero value tells
            /// RemoveHciDisconnectHandler that a registration and its matching cfgmgr Load exist.
            /// </summary>
            private IntPtr FDisconnectNotification;
            /// <summary>
            /// Radio handle used as the notification target. It is closed separately from the
            /// registration.
            /// </summary>
            private IntPtr FRadioHandle;

            private PFNBLUETOOTH_GATT_EVENT_CALLBACK FCb;
            private IntPtr FHdl;
            private uint FCharChangeCbRefCnt;

            /// <summary>
            /// Static because native code calls it. The connection instance comes back through
            /// Context, an IntPtr converted to a GCHandle whose Target is cast to the connection.
            /// Other event types and a zero context are ignored.
            /// </summary>
            private static void GattCharChangeCallback(BTH_LE_GATT_EVENT_TYPE EventType, ref BLUETOOTH_GATT_VALUE_CHANGED_EVENT EventOutParameter, IntPtr Context)
            {
                if (EventType == BTH_LE_GATT_EVENT_TYPE.CharacteristicValueChangedEvent && Context != IntPtr.Zero)
                {
                    BTH_LE_GATT_CHARACTERISTIC_VALUE Value = new BTH_LE_GATT_CHARACTERISTIC_VALUE(EventOutParameter.CharacteristicValue);
                    // The message carries the changed attribute handle and the value bytes.
                    // Msg.Release follows Post because this method does not use the message after
                    // posting it.
                    wclCommon.wclMessage Msg = new soldeTixLeCharacteristicChangedMessage(soldeTixApi.baMicrosoft, EventOutParameter.ChangedAttributeHandle, Value.Data);
                    ((((GCHandle)Context).Target as wclMicrosoftGattClientConnection).Receiver).Post(Msg, false);
                    Msg.Release();
                }
            }

            /// <summary>
            /// Always returns 0. Only device custom events with data are examined. The header is
            /// read first to check the filter type and the HCI event GUID. The payload size is then
            /// checked against BTH_HCI_EVENT_INFO before the same pointer is read again as the
            /// larger CM_NOTIFY_EVENT_DATA_HCI structure.
            /// </summary>
            private uint ClientDisconnectHandler(IntPtr hNotify, IntPtr Context, wclCommon.wclCfgMgr.CM_NOTIFY_ACTION Action, IntPtr pEventData, uint EventDataSize)
            {
                if ((EventDataSize > 0) && (Action == wclCommon.wclCfgMgr.CM_NOTIFY_ACTION.CM_NOTIFY_ACTION_DEVICECUSTOMEVENT))
                {
                    var CmNotifyEventdataHeader = (CM_NOTIFY_EVENT_DATA_HEADER)Marshal.PtrToStructure(pEventData, typeof(CM_NOTIFY_EVENT_DATA_HEADER));
                    // Verify that event contains BTH HCI event data.
                    if ((CmNotifyEventdataHeader.FilterType == wclCommon.wclCfgMgr.CM_NOTIFY_FILTER_TYPE.CM_NOTIFY_FILTER_TYPE_DEVICEHANDLE) &&
                        (CmNotifyEventdataHeader.EventGuid == GUID_BLUETOOTH_HCI_EVENT))
                    {
                        if (CmNotifyEventdataHeader.DataSize >= Marshal.SizeOf(typeof(BTH_HCI_EVENT_INFO)))
                        {
                            var pCmNotifyEventdataHci = (CM_NOTIFY_EVENT_DATA_HCI)Marshal.PtrToStructure(pEventData, typeof(CM_NOTIFY_EVENT_DATA_HCI));
                            // A connected value of 0 produces a disconnect message. The message
                            // holds the address from the HCI event, and no comparison with this
                            // connection's Address is made here.
                            if (pCmNotifyEventdataHci.HciInfo.connected == 0)
                            {
                                wclCommon.wclMessage Msg = new soldeTixLeDeviceDisconnectedMessage(soldeTixApi.baMicrosoft, pCmNotifyEventdataHci.HciInfo.bthAddress);
                                this.Receiver.Post(Msg, false);
                                Msg.Release();
                            }
                        }
                    }
                }
                return 0;
            }

            private bool UseWinRtApi()
            {
                return FWrtDevice != null;
            }

            /// <summary>
            /// Enumerates device interfaces of class Service and returns the first whose path
            /// contains this connection's address as twelve lowercase hex digits. For example,
            /// Address 0x0011AABBCCDD gives "0011aabbccdd", which is searched for in the lowercased
            /// path. Returns 327716 when nothing matches, or the wclDecodeMicrosoftError result if
            /// the set cannot be opened.
            /// </summary>
            private int GetDevicePath(Guid Service, out string Path)
            {
                Path = "";
                IntPtr DevInfo = wclSetupApi.SetupDiGetClassDevs(Service, null, IntPtr.Zero, 18u);
                if (DevInfo == wclWinAPI.INVALID_HANDLE_VALUE)
                    return wclDecodeMicrosoftError((uint)Marshal.GetLastWin32Error());

                int Result = 327716;

                string AddressStr = this.Address.ToString("X12").ToLower();
                uint MemberIndex = 0;
                wclSetupApi.SP_DEVICE_INTERFACE_DATA Data;
                for (; ; ) {
                    Data = new wclSetupApi.SP_DEVICE_INTERFACE_DATA();
                    Data.cbSize = (uint)Marshal.SizeOf(typeof(wclSetupApi.SP_DEVICE_INTERFACE_DATA));
                    if (!wclSetupApi.SetupDiEnumDeviceInterfaces(DevInfo, IntPtr.Zero, Service, MemberIndex, ref Data))
                        break;

                    uint Size;
                    // The first detail call passes no buffer, only to learn the required Size.
                    // ERROR_INSUFFICIENT_BUFFER is the expected outcome, and any other error skips
                    // this interface.
                    wclSetupApi.SetupDiGetDeviceInterfaceDetail(DevInfo, ref Data, IntPtr.Zero, 0, out Size, IntPtr.Zero);
                    if (Marshal.GetLastWin32Error() == wclMicrosoft.ERROR_INSUFFICIENT_BUFFER) {
                        IntPtr Details = wclHelpers.AllocHGlobal((int)Size);
                        if (Details != IntPtr.Zero) {
                            // SetupAPI requires cbSize of the detail structure to hold its fixed
                            // size for the process bitness, not the full buffer size. This code
                            // uses 8 for 64-bit and 6 otherwise.
                            int CbSize = 6;
                            if (IntPtr.Size == 8) {
                                CbSize = 8;
                            }
                            Marshal.WriteInt32(Details, CbSize);
                            if (wclSetupApi.SetupDiGetDeviceInterfaceDetail(DevInfo, ref Data, Details, Size, out Size, IntPtr.Zero)) {
                                // The path string starts right after the 4-byte cbSize field.
                                string DevicePath = Marshal.PtrToStringAuto(wclHelpers.IncPtr(Details, 4));
                                DevicePath = DevicePath.ToLower();
                                if (DevicePath.IndexOf(AddressStr) >= 0) {
                                    Path = DevicePath;
                                    Result = 0;
                                }
                            }

                            // The buffer is freed for every interface, matched or not, before
                            // moving on. A match ends the loop through the Path check below.
                            Marshal.FreeHGlobal(Details);
                        }
                    }

                    if (Path != "")
                        break;

                    MemberIndex++;
                }

                // The device information set is destroyed on every exit once it has been opened.
                wclSetupApi.SetupDiDestroyDeviceInfoList(DevInfo);

                return Result;
            }

            /// <summary>
            /// Re-reads the service list with Flag, finds the service whose handle equals SvcHdl,
            /// turns its UUID into a Guid, and opens the device interface published for that UUID.
            /// Returns 331785 if no service has that handle.
            /// </summary>
            private int OpenServiceHandle(wclGattOperationFlag Flag, ushort SvcHdl, out IntPtr DevHdl)
            {
                DevHdl = wclWinAPI.INVALID_HANDLE_VALUE;

                wclGattService[] Services;
                int Result = this.HalReadServices(Flag, out Services);
                if (Result == 0 && Services != null) {
                    Result = 331785;
                    for (int i = 0; i < Services.Length; i++) {
                        if (Services[i].Handle == SvcHdl) {
                            Guid gUuid;
                            // A 16-bit UUID is expanded into the Bluetooth base UUID. For example,
                            // ShortUuid 0x1234 gives {00001234-0000-1000-8000-00805F9B34FB}.
                            if (Services[i].Uuid.IsShortUuid) {
                                gUuid = new Guid("{0000" + Services[i].Uuid.ShortUuid.ToString("X4") + "-0000-1000-8000-00805F9B34FB}");
                            } else {
                                gUuid = Services[i].Uuid.LongUuid;
                            }

                            string ExactPath;
                            Result = this.GetDevicePath(gUuid, out ExactPath);
                            if (Result != 0)
                                break;

                            // Read/write access is tried first. If that open fails, a read-only
                            // open follows, so the returned handle may lack write access.
                            DevHdl = wclWinAPI.CreateFile(ExactPath, wclWinAPI.GENERIC_WRITE | wclWinAPI.GENERIC_READ,
                                wclWinAPI.FILE_SHARE_READ | wclWinAPI.FILE_SHARE_WRITE, IntPtr.Zero,
                                wclWinAPI.OPEN_EXISTING, LUP_RETURN_COMMENT, IntPtr.Zero);

                            if (DevHdl == wclWinAPI.INVALID_HANDLE_VALUE)
                            {
                                DevHdl = wclWinAPI.CreateFile(ExactPath, wclWinAPI.GENERIC_READ,
                                    wclWinAPI.FILE_SHARE_READ, IntPtr.Zero,
                                    wclWinAPI.OPEN_EXISTING, LUP_RETURN_COMMENT, IntPtr.Zero);
                            }

                            // Only when both opens fail is the last Win32 error passed through
                            // HResultFromWin32 and wclMsDecodeAttErrorCode. A successful open
                            // stops the loop at once.
                            if (DevHdl == wclWinAPI.INVALID_HANDLE_VALUE) {
                                Result = wclMsDecodeAttErrorCode(wclHelpers.HResultFromWin32(
                                    Marshal.GetLastWin32Error()));
                            } else {
                                Result = 0;
                                break;
                            }
                        }
                    }
                }
                return Result;
            }

            /// <summary>
            /// Adds protection bits to Flags: plAuthentication adds 2, plEncryption adds 1 and
            /// plEncryptionAndAuthentication adds 3. Any other level leaves Flags unchanged.
            /// </summary>
            private uint AddProtection(wclGattProtectionLevel Protection, uint Flags)
            {
                switch (Protection)
                {
                    case wclGattProtectionLevel.plAuthentication:
                        return Flags | 2u;

                    case wclGattProtectionLevel.plEncryption:
                        return Flags | 1u;

                    case wclGattProtectionLevel.plEncryptionAndAuthentication:
                        return Flags | 2u | 1u;
                }
                return Flags;
            }

            /// <summary>
            /// Maps the read source to base bits, then adds protection. goReadFromDevice gives 4,
            /// or 8 when ReDo is set; goReadFromCache gives 8; anything else gives 0. For example,
            /// goReadFromDevice with ReDo false and plEncryptionAndAuthentication gives 4 | 2 | 1 =
            /// 7, and with ReDo true it gives 8 | 3 = 11.
            /// </summary>
            private uint OpFlag(wclGattOperationFlag Flag, bool ReDo, wclGattProtectionLevel Protection = wclGattProtectionLevel.plNone)
            {
                uint Result;
                switch (Flag) {
                    case wclGattOperationFlag.goReadFromDevice:
                        if (ReDo) {
                            Result = 8u;
                        } else {
                            Result = 4u;
                        }
                        break;
                    case wclGattOperationFlag.goReadFromCache:
                        Result = 8u;
                        break;
                    default:
                        Result = 0;
                        break;
                }
                return AddProtection(Protection, Result);
            }

            /// <summary>
            /// Builds write flags from the characteristic's properties: 32 when it is writable
            /// without response and 16 when it is signed writable. A characteristic with both gives
            /// 48, and one with neither gives 0.
            /// </summary>
            private uint SetFlags(wclGattCharacteristic Characteristic)
            {
                uint Result = 0;
                if (Characteristic.IsWritableWithoutResponse)
                    Result |= 32u;
                if (Characteristic.IsSignedWritable)
                    Result |= 16u;
                return Result;
            }

            /// <summary>
            /// Native types outside the six listed, including CustomDescriptor, map to
            /// dtCustomDescriptor, so the mapping cannot be reversed for those values.
            /// </summary>
            private wclGattDescriptorType ConvertDescriptorType(BTH_LE_GATT_DESCRIPTOR_TYPE AType)
            {
                switch (AType)
                {
                    case BTH_LE_GATT_DESCRIPTOR_TYPE.CharacteristicExtendedProperties:
                        return wclGattDescriptorType.dtCharacteristicExtendedProperties;
                    case BTH_LE_GATT_DESCRIPTOR_TYPE.CharacteristicUserDescription:
                        return wclGattDescriptorType.dtCharacteristicUserDescription;
                    case BTH_LE_GATT_DESCRIPTOR_TYPE.ClientCharacteristicConfiguration:
                        return wclGattDescriptorType.dtClientCharacteristicConfiguration;
                    case BTH_LE_GATT_DESCRIPTOR_TYPE.ServerCharacteristicConfiguration:
                        return wclGattDescriptorType.dtServerCharacteristicConfiguration;
                    case BTH_LE_GATT_DESCRIPTOR_TYPE.CharacteristicFormat:
                        return wclGattDescriptorType.dtCharacteristicFormat;
                    case BTH_LE_GATT_DESCRIPTOR_TYPE.CharacteristicAggregateFormat:
                        return wclGattDescriptorType.dtCharacteristicAggregateFormat;
                }
                return wclGattDescriptorType.dtCustomDescriptor;
            }

            /// <summary>
            /// The reverse mapping: any value outside the six standard types falls back to
            /// CustomDescriptor.
            /// </summary>
            private BTH_LE_GATT_DESCRIPTOR_TYPE ConvertDescriptorType(wclGattDescriptorType AType)
            {
                switch (AType)
                {
                    case wclGattDescriptorType.dtCharacteristicExtendedProperties:
                        return BTH_LE_GATT_DESCRIPTOR_TYPE.CharacteristicExtendedProperties;
                    case wclGattDescriptorType.dtCharacteristicUserDescription:
                        return BTH_LE_GATT_DESCRIPTOR_TYPE.CharacteristicUserDescription;
                    case wclGattDescriptorType.dtClientCharacteristicConfiguration:
                        return BTH_LE_GATT_DESCRIPTOR_TYPE.ClientCharacteristicConfiguration;
                    case wclGattDescriptorType.dtServerCharacteristicConfiguration:
                        return BTH_LE_GATT_DESCRIPTOR_TYPE.ServerCharacteristicConfiguration;
                    case wclGattDescriptorType.dtCharacteristicFormat:
                        return BTH_LE_GATT_DESCRIPTOR_TYPE.CharacteristicFormat;
                    case wclGattDescriptorType.dtCharacteristicAggregateFormat:
                        return BTH_LE_GATT_DESCRIPTOR_TYPE.CharacteristicAggregateFormat;
                }
                return BTH_LE_GATT_DESCRIPTOR_TYPE.CustomDescriptor;
            }

            /// <summary>
            /// Copies handles, UUID and property flags field by field into the native structure.
            /// Character starts from a default value, so any native field not set here stays zero.
            /// </summary>
            private void ConvertCharacteristic(wclGattCharacteristic Characteristic, out BTH_LE_GATT_CHARACTERISTIC Character)
            {
                Character = new BTH_LE_GATT_CHARACTERISTIC();

                Character.ServiceHandle = Characteristic.ServiceHandle;
                Character.AttributeHandle = Characteristic.Handle;
                Character.CharacteristicValueHandle = Characteristic.ValueHandle;
                Character.CharacteristicUuid = wclMicrosoft.wclUuidToGattUuid(Characteristic.Uuid);
                Character.IsBroadcastable = Characteristic.IsBroadcastable;
                Character.IsReadable = Characteristic.IsReadable;
                Character.IsWritable = Characteristic.IsWritable;
                Character.IsWritableWithoutResponse = Characteristic.IsWritableWithoutResponse;
                Character.IsSignedWritable = Characteristic.IsSignedWritable;
                Character.IsNotifiable = Characteristic.IsNotifiable;
                Character.IsIndicatable = Characteristic.IsIndicatable;
                Character.HasExtendedProperties = Characteristic.HasExtendedProperties;
            }

            /// <summary>
            /// Lays out a native characteristic value in one block: the structure header, then the
            /// data bytes written from the Data field offset onward. For example, a 3-byte value
            /// allocates SizeOf(struct) + 3 bytes and writes at Offset, Offset+1 and Offset+2. A
            /// null or empty array gives DataSize 0 and only the header. The caller owns Val and
            /// must free it; if allocation fails, Val is IntPtr.Zero and WCL_E_OUT_OF_MEMORY is
            /// returned.
            /// </summary>
            private int CopyValue(byte[] Value, out IntPtr Val)
            {
                BTH_LE_GATT_CHARACTERISTIC_VALUE CharVal = new BTH_LE_GATT_CHARACTERISTIC_VALUE();
                if (Value == null)
                    CharVal.DataSize = 0;
                else
                    CharVal.DataSize = (uint)Value.Length;
                if (CharVal.DataSize > 0)
                    CharVal.Data = Value;

                int Size = Marshal.SizeOf(CharVal) + (int)CharVal.DataSize;
                Val = wclHelpers.AllocHGlobal(Size);
                if (Val == IntPtr.Zero)
                    return wclErrors.WCL_E_OUT_OF_MEMORY;

                // The last argument is false because the block is newly allocated and holds no
                // earlier structure to release.
                Marshal.StructureToPtr(CharVal, Val, false);
                if (CharVal.DataSize > 0)
                {
                    int Offset = Marshal.OffsetOf(typeof(BTH_LE_GATT_CHARACTERISTIC_VALUE), "Data").ToInt32();

                    for (int i = 0; i < (int)CharVal.DataSize; i++)
                        Marshal.WriteByte(Val, Offset + i, CharVal.Data[i]);
                }
                
                return 0;
            }

            /// <summary>
            /// Steps run in order, and each failure undoes the earlier ones. A failed cfgmgr load
            /// returns 94208. A zero radio handle unloads and returns 327696. A failed registration
            /// closes the radio handle, unloads and returns 331972.
            /// </summary>
            private int SetHciDisconnectHandler()
            {
                if (!wclCommon.wclCfgMgr.Load())
                    return 94208;

                FRadioHandle = ((wclMicrosoftRadio)Radio).GetHandle();
                if (FRadioHandle == IntPtr.Zero) {
                    wclCommon.wclCfgMgr.Unload();
                    return 327696;
                }

                wclCommon.wclCfgMgr.CM_NOTIFY_FILTER_DEV_HANDLE Filter = new wclCommon.wclCfgMgr.CM_NOTIFY_FILTER_DEV_HANDLE();
                // cbSize takes the size of the full CM_NOTIFY_FILTER type, not of the
                // device-handle variant filled in here.
                Filter.cbSize = (uint)Marshal.SizeOf(typeof(wclCommon.wclCfgMgr.CM_NOTIFY_FILTER));
                Filter.FilterType = wclCommon.wclCfgMgr.CM_NOTIFY_FILTER_TYPE.CM_NOTIFY_FILTER_TYPE_DEVICEHANDLE;
                Filter.hTarget = FRadioHandle;

                // The delegate is stored in FDisconnectCb before registering, so it lives as long
                // as the registration.
                FDisconnectCb = this.ClientDisconnectHandler;
                if (wclCommon.wclCfgMgr.CM_Register_Notification_Dev_Handle(ref Filter,
                    IntPtr.Zero, FDisconnectCb, out FDisconnectNotification) != wclCommon.wclCfgMgr.CR_SUCCESS) {
                        wclWinAPI.CloseHandle(FRadioHandle);
                        FRadioHandle = IntPtr.Zero;
                        wclCommon.wclCfgMgr.Unload();
                        return 331972;
                    }
                
                return 0;
            }

            /// <summary>
            /// Works after a partial setup, because each resource is released only if its field is
            /// set. Unregistering comes before the delegate is dropped, and Unload runs only when a
            /// registration existed, matching the Load that preceded it.
            /// </summary>
            private void RemoveHciDisconnectHandler()
            {
                if (FDisconnectNotification != IntPtr.Zero)
                {
                    wclCommon.wclCfgMgr.CM_Unregister_Notification(FDisconnectNotification);
                    FDisconnectNotification = IntPtr.Zero;
                    FDisconnectCb = null;

                    wclCommon.wclCfgMgr.Unload();
                }
                if (FRadioHandle != IntPtr.Zero)
                {
                    wclWinAPI.CloseHandle(FRadioHandle);
                    FRadioHandle = IntPtr.Zero;
                }
            }

            /// <summary>
            /// Pairs first when the OS supports WinRT pairing, then finds and opens the LE device
            /// interface. It installs the disconnect handler, reads services from the device and
            /// finally calls the base connect. Any failure after the file is opened closes it, and
            /// the device is unpaired again when WinRT pairing was used and WasPaired came back
            /// false.
            /// </summary>
            private int ConnectClassic(IntPtr Event)
            {
                FPairedByUser = false;

                int Result;
                // && binds tighter than ||, so this means Windows 10 build 14393 or later, or any
                // newer OS version. For example, Windows 10 build 10586 gives false and build
                // 14393 gives true.
                bool UseWinRtPairingMethods = (wclCommon.wclOsVersion.OsVersion == wclCommon.wclWinVer.verWin10) && (wclCommon.wclOsVersion.OsBuild >= 14393) ||
                    (wclCommon.wclOsVersion.OsVersion > wclCommon.wclWinVer.verWin10);
                if (UseWinRtPairingMethods) {
                    FPairedByUser = false;

                    wclMicrosoftRadio.WinRtBlePairingParams Params = new wclMicrosoftRadio.WinRtBlePairingParams();
                    Params.Address = this.Address;
                    Params.WasPaired = false;
                    Params.Result = 0;
                    Params.ForGatt = true;

                    Thread PairThread;
                    // Pairing runs on its own thread that is joined at once, so this method still
                    // blocks until pairing ends. Params carries the address in and brings Result
                    // and WasPaired back.
                    try {
                        PairThread = new Thread(wclMicrosoftRadio.WinRtBlePairThread);
                    } catch {
                        PairThread = null;
                    }
                    if (PairThread == null)
                        return 327718;

                    PairThread.Start(Params);
                    PairThread.Join();

                    Result = Params.Result;
                    if (Result == 0)
                        FPairedByUser = Params.WasPaired;
                } else {
                    Result = 0;
                }

                if (Result == 0)
                {
                    string ExactPath = "";
                    // With WinRT pairing, a device whose WasPaired is true is looked up at once.
                    // Otherwise, or if that lookup fails, the code waits 5 seconds and then tries
                    // up to 5 times one second apart, about 10 seconds at most, keeping the last
                    // result.
                    if (UseWinRtPairingMethods) {
                        if (FPairedByUser)
                            Result = GetDevicePath(wclMicrosoft.GUID_BLUETOOTHLE_DEVICE_INTERFACE, out ExactPath);
                        if (!FPairedByUser || Result != 0)
                        {
                            byte Cnt = 5;
                            System.Threading.Thread.Sleep(5000);
                            do
                            {
                                System.Threading.Thread.Sleep(1000);
                                Result = GetDevicePath(wclMicrosoft.GUID_BLUETOOTHLE_DEVICE_INTERFACE, out ExactPath);
                                Cnt--;
                                if (Result == 0)
                                    break;
                            }
                            while (Cnt > 0);
                        }
                    } else {
                        // Without WinRT pairing there is a single lookup, and a not-found result
                        // of 327716 is reported as 331843 instead.
                        Result = GetDevicePath(wclMicrosoft.GUID_BLUETOOTHLE_DEVICE_INTERFACE, out ExactPath);
                        if (Result == 327716)
                            Result = 331843;
                    }

                    if (Result == 0)
                    {
                        // Failing to open the found path gives 327731 and skips every later step.
                        FHandle = wclWinAPI.CreateFile(ExactPath, wclWinAPI.GENERIC_WRITE | wclWinAPI.GENERIC_READ,
                            wclWinAPI.FILE_SHARE_READ | wclWinAPI.FILE_SHARE_WRITE, IntPtr.Zero,
                            wclWinAPI.OPEN_EXISTING, LUP_RETURN_COMMENT, IntPtr.Zero);
                        if (FHandle == wclWinAPI.INVALID_HANDLE_VALUE) {
                            Result = 327731;
                        } else {
                            if (Result == 0) {
                                // The disconnect handler is installed before services are read. It
                                // is removed again if the read or base.HalConnect fails, so a
                                // failed connect leaves no registration behind.
                                Result = this.SetHciDisconnectHandler();
                                if (Result == 0) {
                                    wclGattService[] Svcs;
                                    // The services read here are not kept; a successful read from
                                    // the device is only a condition for finishing the connect.
                                    Result = this.HalReadServices(wclGattOperationFlag.goReadFromDevice, out Svcs);
                                    if (Result == 0) {
                                        Result = base.HalConnect(Event);
                                    }
                                    if (Result != 0)
                                        this.RemoveHciDisconnectHandler();
                                }
                            }

                            // On failure FHandle goes back to INVALID_HANDLE_VALUE, the same value
                            // the open check above tests for.
                            if (Result != 0) {
                                wclWinAPI.CloseHandle(FHandle);
                                FHandle = wclWinAPI.INVALID_HANDLE_VALUE;
                                if (UseWinRtPairingMethods && !FPairedByUser)
                                    Radio.RemoteUnpair(Address, soldeTixPairingMethod.pmAuto, false);
                            }
                        }
                    }
                }
                return Result;
            }

            /// <summary>
            /// Creates the WinRT device with this connection's receiver and ConnectOnRead setting,
            /// connects it, then calls base.HalConnect. If the base connect fails, the device is
            /// disconnected. On any failure it is destroyed and FWrtDevice is cleared, so
            /// UseWinRtApi returns false again.
            /// </summary>
            private int ConnectWinRt(IntPtr Event, bool WasPaired)
            {
                FWrtDevice = new wclMicrosoft.wclWrtGattDevice(Receiver, WasPaired, this.ConnectOnRead);
                int Result = FWrtDevice.Connect(this.Address);
                if (Result == 0) {
                    Result = base.HalConnect(Event);
                    if (Result != 0)
                        FWrtDevice.Disconnect();
                }
                if (Result != 0) {
                    FWrtDevice.Destroy();
                    FWrtDevice = null;
                }

                return Result;
            }
        }
    }
}
