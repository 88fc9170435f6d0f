/*
 * Runs an RFCOMM server and a GATT client on a Bluetooth stack reached through Btsdk_ and
 * SPP-extension native calls. The server's HalPrepare first disables any local default service
 * with the same class, counting each use in its app_param attribute. It then starts an SPP
 * extension service, creates named connect and disconnect events tagged with the service handle,
 * and opens the virtual COM port. HalListen turns each connect signal into a client connection
 * that shares the server's port and disconnect event. HalClose tears these down and restarts the
 * disabled services. The GATT client opens a per-device disconnect event and reads attributes with
 * a two-call pattern: a size query first, then a fetch into a buffer of that size.
 */
using System;
using System.Security;
using System.Text;
using System.Runtime.InteropServices;

using wclCommon;
using soldeTix;
using wclCommunication;

namespace soldeTix
{
internal static partial class wclBlueSoleil
{
    private partial class wclBlueSoleilRfCommServerClientConnection : wclRfCommServerClientConnection
    {
        /// <summary>
        /// Reports the port's maximum transmit queue from GetCommProperties. A maximum of 0 means
        /// the driver sets no limit, so the current transmit queue size is returned instead.
        /// Returns 0 on success; on failure it returns an error code and Size stays 0.
        /// </summary>
        protected override int HalGetWriteBufferSize(out UInt32 Size)
        {
            // Assigned before the call so the out parameter has a defined value on the failure
            // path.
            Size = 0;
            wclWinAPI.COMMPROP Com = new wclWinAPI.COMMPROP();
            if (wclWinAPI.GetCommProperties(FComPort, ref Com))
            {
                Size = Com.dwMaxTxQueue;
                if (Size == 0)
                    Size = Com.dwCurrentTxQueue;
                return 0;
            }
            else
                return 327725;
        }

        /// <summary>
        /// SetupComm sets both queue sizes in one call, so the current read size is fetched first
        /// and passed back unchanged. Example: a read size of 4096 and Size 2048 become
        /// SetupComm(port, 4096, 2048).
        /// </summary>
        protected override int HalSetWriteBufferSize(UInt32 Size)
        {
            UInt32 RxSize = 0;
            // If the read size cannot be obtained, that error is returned and SetupComm is never
            // called.
            int Res = GetReadBufferSize(out RxSize);
            if (Res == 0)
            {
                if (wclWinAPI.SetupComm(FComPort, RxSize, Size))
                    Res = 0;
                else
                    Res = 327727;
            }
            return Res;
        }
        
        /********************************************************************************************************/
        public wclBlueSoleilRfCommServerClientConnection()
        {
            // Starts unconnected: a zero connection handle, no disconnect event and
            // INVALID_HANDLE_VALUE for the port. These are the same "not held" markers the server
            // uses for its own fields.
            FConHdl = 0;
            FDiscEvent = IntPtr.Zero;
            FComPort = wclWinAPI.INVALID_HANDLE_VALUE;
        }
    }

    /// <summary>
    /// RFCOMM server built on an SPP extension service. The call order is HalPrepare, then
    /// HalListen on a worker, then HalClose, which also undoes a failed HalPrepare.
    /// </summary>
    private class wclBlueSoleilRfCommServerConnection : wclRfCommServerConnection
    {
        /// <summary>
        /// Overlapped handle to the COM port assigned to the service. Every accepted client
        /// receives it, but only HalClose closes it.
        /// </summary>
        private IntPtr FComPort;
        /// <summary>
        /// Auto-reset event named after FHandle. HalListen waits on it to learn that a peer has
        /// connected.
        /// </summary>
        private IntPtr FConnEvent;
        /// <summary>
        /// Auto-reset event named after FHandle and handed to each client connection. It is closed
        /// in HalClose.
        /// </summary>
        private IntPtr FDiscEvent;
        /// <summary>
        /// SPP extension service handle; 0 means no service is running.
        /// </summary>
        private UInt32 FHandle;
        /// <summary>
        /// Handles of local servers whose app_param counter this server incremented. It is null
        /// when there are none, and StartDisabledServices undoes each entry.
        /// </summary>
        private UInt32[] FServices;

        private bool CompareService(Guid Svc)
        {
            return Svc == Service;
        }

        /// <summary>
        /// Looks up the 16-bit class for Service and, holding the SDP mutex, walks all local
        /// servers of that class. Each match is stopped if its status is 1, gets its app_param
        /// counter raised by one, and is recorded in FServices. Services not in the list leave
        /// everything untouched and return 0. The first error ends the walk and is returned.
        /// </summary>
        private int TurnDefaultServiceOff()
        {
            // Stays 0 for any service UUID not listed below, which skips the whole disable step.
            ushort ServiceClass = 0;
            if (CompareService(wclUUIDs.OBEXObjectPushServiceClass_UUID))
                ServiceClass = 0x1105;
            else if (CompareService(wclUUIDs.OBEXFileTransferServiceClass_UUID))
                ServiceClass = 0x1106;
            else if (CompareService(wclUUIDs.BasicPrintingServiceClass_UUID))
                ServiceClass = 0x1122;
            else if (CompareService(wclUUIDs.ImagingServiceClass_UUID))
                ServiceClass = 0x111A;
            else if (CompareService(wclUUIDs.SerialPortServiceClass_UUID))
                ServiceClass = 0x1101;

            int Res = 0;
            if (ServiceClass != 0)
            {
                // The named mutex serialises changes to local server attributes with
                // StartDisabledServices and any other user of the same name.
                IntPtr Mutex = wclHelpers.CreateMutex(WCL_BLUESOLEIL_SDP_MUTEX_NAME, false, false);
                if (Mutex == IntPtr.Zero)
                    Res = 327743;
                else
                {
                    wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);

                    // A zero enumeration handle means enumeration could not start, so no server is
                    // touched.
                    UInt32 Enum = Btsdk_StartEnumLocalServer();
                    if (Enum == 0)
                        Res = 327752;
                    else
                    {
                        UInt32 Srv;
                        // Runs until the enumeration returns 0, or until an error forces Srv to 0
                        // below.
                        do
                        {
                            // The attribute structure and mask are rebuilt on every pass, so each
                            // entry is queried in the same way.
                            BtSdkLocalServerAttrStru Attrs = new BtSdkLocalServerAttrStru();
                            Attrs.mask = 16;
                            Srv = Btsdk_EnumLocalServer(Enum, ref Attrs);
                            if (Srv != 0 && Attrs.service_class == ServiceClass)
                            {
                                // Preset to 2 so that, if the status query writes nothing, the
                                // server is not treated as status 1 and is not stopped.
                                ushort Status = 2;
                                Btsdk_GetServerStatus(Srv, ref Status);
                                if (Status == 1)
                                {
                                    if (Btsdk_StopServer(Srv) != 0)
                                        Res = 327753;
                                }

                                // app_param counts how many servers currently hold this service
                                // off. For example, the first server raises it from 0 to 1 and a
                                // second raises it from 1 to 2. The counter is raised even when
                                // stopping failed.
                                Attrs.app_param++;

                                if (Btsdk_UpdateServerAttributes(Srv, ref Attrs) != 0)
                                    Res = 327754;

                                // On success the handle is appended, growing the array by one. For
                                // example, with two handles recorded, Idx is 2 and the array is
                                // resized to three.
                                if (Res == 0)
                                {
                                    int Idx = 0;
                                    if (FServices == null)
                                        FServices = new uint[1];
                                    else
                                    {
                                        Idx = FServices.Length;
                                        Array.Resize<UInt32>(ref FServices, Idx + 1);
                                    }
                                    FServices[Idx] = Srv;
                                }
                                else
                                    Srv = 0;
                            }
                        } while (Srv != 0);

                        // Called once enumeration has started, whether or not an error occurred.
                        Btsdk_EndEnumLocalServer(Enum);
                    }

                    wclWinAPI.ReleaseMutex(Mutex);
                    wclWinAPI.CloseHandle(Mutex);
                }
            }
            return Res;
        }

        /// <summary>
        /// Reverses TurnDefaultServiceOff under the same SDP mutex. For each recorded server it
        /// lowers app_param if it is above zero, writes it back, and starts the server only when
        /// the counter reaches 0 and its status is 2.
        /// </summary>
        private void StartDisabledServices()
        {
            if (FServices != null)
            {
                IntPtr Mutex = wclHelpers.CreateMutex(WCL_BLUESOLEIL_SDP_MUTEX_NAME, false, false);
                // If the mutex cannot be created, no counter is changed, but the list is still
                // cleared below.
                if (Mutex != IntPtr.Zero)
                {
                    wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);

                    foreach (UInt32 Srv in FServices)
                    {
                        BtSdkLocalServerAttrStru Attrs = new BtSdkLocalServerAttrStru();
                        Attrs.mask = 16;
                        if (Btsdk_GetServerAttributes(Srv, ref Attrs) == 0)
                        {
                            bool Enable = false;
                            // A counter already at 0 is left at 0 and never triggers a restart.
                            if (Attrs.app_param > 0)
                            {
                                Attrs.app_param--;
                                // Example: 2 becomes 1 and the server stays off because another
                                // user remains; 1 becomes 0 and the server is restarted.
                                Enable = (Attrs.app_param == 0);
                            }
                            Btsdk_UpdateServerAttributes(Srv, ref Attrs);
                            if (Enable)
                            {
                                ushort Status = 2;
                                Btsdk_GetServerStatus(Srv, ref Status);
                                // Status is preset to 2, so a status query that writes nothing
                                // also leads to a start attempt.
                                if (Status == 2)
                                    Btsdk_StartServer(Srv);
                            }
                        }
                    }

                    wclWinAPI.ReleaseMutex(Mutex);
                    wclWinAPI.CloseHandle(Mutex);
                }
                // Clearing the list makes a second call do nothing. This matters because HalClose
                // calls this method again after a failed HalPrepare has already called it.
                FServices = null;
            }
        }

        /// <summary>
        /// Blocks until Event (index 0) is signalled and then returns 0. Each signal of FConnEvent
        /// (index 1) starts a search through active connections for the one bound to FHandle, and
        /// that connection becomes a new client.
        /// </summary>
        protected override int HalListen(IntPtr Event)
        {
            IntPtr[] Handles = new IntPtr[2];
            Handles[0] = Event;
            Handles[1] = FConnEvent;
            while (true)
            {
                // Returns the index of the signalled handle. Any other result, such as a wait
                // failure, simply loops and waits again.
                UInt32 Res = wclWinAPI.WaitForMultipleObjects(2, Handles, false, wclWinAPI.INFINITE);
                if (Res == 0)
                    break; // event
                else
                    if (Res == 1)
                    {
                        UInt32 Hdl = 0;
                        UInt32 Enum = Btsdk_StartEnumConnection();
                        if (Enum != 0)
                        {
                            BtSdkConnectionPropertyStru Prop;
                            do
                            {
                                Prop = new BtSdkConnectionPropertyStru();
                                Hdl = Btsdk_EnumConnection(Enum, ref Prop);
                            } while ((Prop.service_handle != FHandle) && (Hdl != 0));
                            Btsdk_EndEnumConnection(Enum);
                        }

                        // A zero handle means no matching connection was found or enumeration
                        // failed, so this connect signal is dropped.
                        if (Hdl != 0)
                        {
                            // The client gets the server's port and disconnect event, but the
                            // server still closes both in HalClose.
                            wclBlueSoleilServerClientConnectionParams Prms = new wclBlueSoleilServerClientConnectionParams();
                            Prms.ConHdl = Hdl;
                            Prms.DiscEvent = FDiscEvent;
                            Prms.ComPort = FComPort;

                            // If the client object cannot be created, the link is disconnected so
                            // it is not left open with no owner.
                            if (CreateNewClientConnection(Prms) != 0)
                                Btsdk_Disconnect(Hdl);
                        }
                    }
                    // other events should not be
            }
            return 0;
        }

        /// <summary>
        /// Releases in order: the service, both events, the port, and then the disabled default
        /// services. Each release checks its "not held" marker first, so the method can run after a
        /// partial HalPrepare or more than once.
        /// </summary>
        protected override int HalClose()
        {
            if (FHandle != 0)
            {
                BT_StopSPPExService(FHandle);
                FHandle = 0;
            }

            if (FConnEvent != IntPtr.Zero)
            {
                wclWinAPI.CloseHandle(FConnEvent);
                FConnEvent = IntPtr.Zero;
            }

            if (FDiscEvent != IntPtr.Zero)
            {
                wclWinAPI.CloseHandle(FDiscEvent);
                FDiscEvent = IntPtr.Zero;
            }

            if (FComPort != wclWinAPI.INVALID_HANDLE_VALUE)
            {
                wclWinAPI.CloseHandle(FComPort);
                FComPort = wclWinAPI.INVALID_HANDLE_VALUE;
            }

            StartDisabledServices();

            return 0;
        }

        protected override wclServerClientConnection HalCreateClient()
        {
            return new wclBlueSoleilRfCommServerClientConnection();
        }

        /// <summary>
        /// Disables matching default services, then holds the connection mutex while it starts the
        /// SPP extension service, creates both events and opens the COM port. Each failure undoes
        /// earlier steps in reverse order: the disconnect event, then the connect event, then the
        /// service. Services are re-enabled only if something failed after the disable step
        /// succeeded.
        /// </summary>
        protected override int HalPrepare()
        {
            int Res = TurnDefaultServiceOff();

            if (Res == 0)
            {
                SPPEX_SERVICE_INFO SrvInf = new SPPEX_SERVICE_INFO();
                // The native call expects the structure size in dwSize. It is taken from the
                // marshalled layout, not the managed size.
                SrvInf.dwSize = (uint)Marshal.SizeOf(SrvInf);
                SrvInf.serviceClassUuid128 = Service;
                SrvInf.szServiceName = ServiceName;
                // ucServiceChannel and ucComIndex are read back after the start call, so the
                // values actually in use come from the service.
                SrvInf.ucServiceChannel = Channel;

                IntPtr Mutex = wclHelpers.CreateMutex(WCL_BLUESOLEIL_CONNECTION_MUTEX, true, false);
                if (Mutex == IntPtr.Zero)
                    Res = 327739;
                else
                {
                    wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);

                    // This call reports success as 1, not 0.
                    if (BT_StartSPPExService(ref SrvInf, ref FHandle) != 1)
                        Res = 327751;
                    else
                    {
                        // The decimal service handle is appended to the prefix, so each service
                        // gets its own event name. For example, handle 5 gives the prefix followed
                        // by "5".
                        String Name = WCL_BLUESOLEIL_CONNECT_EVENT + FHandle.ToString();
                        // Auto-reset and initially unsignalled, so each signal releases exactly
                        // one wait in HalListen.
                        FConnEvent = wclWinAPI.CreateEvent(IntPtr.Zero, false, false, Name);
                        if (FConnEvent == IntPtr.Zero)
                            Res = 327742;
                        else
                        {
                            Name = WCL_BLUESOLEIL_DISCONNECT_SERVER_EVENT + FHandle.ToString();
                            FDiscEvent = wclWinAPI.CreateEvent(IntPtr.Zero, false, false, Name);
                            if (FDiscEvent == IntPtr.Zero)
                                Res = 327741;
                            else
                            {
                                // For example, ucComIndex 7 gives \\.\COM7. The device-namespace
                                // prefix also lets ports numbered above 9 be opened.
                                String Port = @"\\.\COM" + SrvInf.ucComIndex.ToString();

                                // Share mode 0 opens the port exclusively. The overlapped flag is
                                // required for asynchronous reads and writes on the handle.
                                FComPort = wclWinAPI.CreateFile(Port, wclWinAPI.GENERIC_READ | wclWinAPI.GENERIC_WRITE,
                                  0, IntPtr.Zero, wclWinAPI.OPEN_EXISTING, wclWinAPI.FILE_FLAG_OVERLAPPED, IntPtr.Zero);
                                // Only the disconnect event is closed here; the connect event and
                                // the service are released by the checks that follow.
                                if (FComPort == wclWinAPI.INVALID_HANDLE_VALUE)
                                {
                                    wclWinAPI.CloseHandle(FDiscEvent);
                                    FDiscEvent = IntPtr.Zero;
                                    Res = 327757;
                                }
                                else
                                {
                                    // Records the channel the service reported, which can differ
                                    // from the one requested.
                                    SetAssignedChannel(SrvInf.ucServiceChannel);
                                    Res = 0;
                                }
                            }
                            if (Res != 0)
                            {
                                wclWinAPI.CloseHandle(FConnEvent);
                                FConnEvent = IntPtr.Zero;
                            }
                        }

                        if (Res != 0)
                        {
                            BT_StopSPPExService(FHandle);
                            FHandle = 0;
                        }
                    }

                    wclWinAPI.ReleaseMutex(Mutex);
                    wclWinAPI.CloseHandle(Mutex);
                }

                // Services disabled earlier are restarted only when a later step failed.
                // StartDisabledServices then clears the list, so HalClose does not count them
                // again.
                if (Res != 0)
                    StartDisabledServices();
            }

            return Res;
        }

        /********************************************************************************************************/
        public wclBlueSoleilRfCommServerConnection(soldeTixRadio Radio) : base(Radio)
        {
            // All handles start in the "not held" state that HalClose and HalPrepare check.
            FComPort = wclWinAPI.INVALID_HANDLE_VALUE;
            FConnEvent = IntPtr.Zero;
            FDiscEvent = IntPtr.Zero;
            FHandle = 0;

            FServices = null;
        }
    }

    private partial class wclBlueSoleilGattClientConnection : wclGattClientConnection
    {
        private FNBLUETOOTH_GATT_NOTIFICATION_CALLBACK FCharChangeCb;
        private UInt32 FCharChangeCbRefCnt;
        /// <summary>
        /// Manual-reset event named after the device handle. HalCommunicate waits on it to detect a
        /// link drop.
        /// </summary>
        private IntPtr FDisconnectEvent;
        /// <summary>
        /// Device handle from the radio, also used as the GATT session handle; 0 means no session.
        /// </summary>
        private UInt32 FHandle;
        private IntPtr FHdl;

        /// <summary>
        /// Static so it can be handed to native code. Context must be a GCHandle to the connection.
        /// Each change notification is wrapped in a message and posted to that connection's
        /// Receiver; a zero-length value is posted as null. The local message reference is released
        /// after posting.
        /// </summary>
        private static void wclBlueSoleilGattCharChangeCallback(UInt16 ChangedAttributeHandle,
          UInt32 CharacteristicValueDataSize, IntPtr CharacteristicValue, IntPtr Context)
        {
            if (Context != IntPtr.Zero)
            {
                BtsdkGATTCharacteristicValueStru BlueSoleilValue = new BtsdkGATTCharacteristicValueStru(CharacteristicValue);
                byte[] Value = null;
                if (BlueSoleilValue.DataSize > 0)
                    Value = BlueSoleilValue.Data;

                soldeTixLeCharacteristicChangedMessage Msg =
                  new soldeTixLeCharacteristicChangedMessage(soldeTixApi.baBlueSoleil, ChangedAttributeHandle, Value);
                (((GCHandle)Context).Target as wclBlueSoleilGattClientConnection).Receiver.Post(Msg, false);
                Msg.Release();
            }
        }
        
        /// <summary>
        /// Maps the native descriptor kind to the library enum. Unrecognised kinds become
        /// dtCustomDescriptor.
        /// </summary>
        private wclGattDescriptorType ConvertDescriptorType(BTSDK_GATT_DESCRIPTOR_TYPE AType)
        {
            switch (AType)
            {
                case BTSDK_GATT_DESCRIPTOR_TYPE.CharacteristicExtendedProperties:
                    return wclGattDescriptorType.dtCharacteristicExtendedProperties;
                case BTSDK_GATT_DESCRIPTOR_TYPE.CharacteristicUserDescription:
                    return wclGattDescriptorType.dtCharacteristicUserDescription;
                case BTSDK_GATT_DESCRIPTOR_TYPE.ClientCharacteristicConfiguration:
                    return wclGattDescriptorType.dtClientCharacteristicConfiguration;
                case BTSDK_GATT_DESCRIPTOR_TYPE.ServerCharacteristicConfiguration:
                    return wclGattDescriptorType.dtServerCharacteristicConfiguration;
                case BTSDK_GATT_DESCRIPTOR_TYPE.CharacteristicFormat:
                    return wclGattDescriptorType.dtCharacteristicFormat;
                case BTSDK_GATT_DESCRIPTOR_TYPE.CharacteristicAggregateFormat:
                    return wclGattDescriptorType.dtCharacteristicAggregateFormat;
                default:
                    return wclGattDescriptorType.dtCustomDescriptor;
            }
        }

        /// <summary>
        /// Reverse mapping; unrecognised kinds become CustomDescriptor.
        /// </summary>
        private BTSDK_GATT_DESCRIPTOR_TYPE ConvertDescriptorType(wclGattDescriptorType AType)
        {
            switch (AType)
            {
                case wclGattDescriptorType.dtCharacteristicExtendedProperties:
                    return BTSDK_GATT_DESCRIPTOR_TYPE.CharacteristicExtendedProperties;
                case wclGattDescriptorType.dtCharacteristicUserDescription:
                    return BTSDK_GATT_DESCRIPTOR_TYPE.CharacteristicUserDescription;
                case wclGattDescriptorType.dtClientCharacteristicConfiguration:
                    return BTSDK_GATT_DESCRIPTOR_TYPE.ClientCharacteristicConfiguration;
                case wclGattDescriptorType.dtServerCharacteristicConfiguration:
                    return BTSDK_GATT_DESCRIPTOR_TYPE.ServerCharacteristicConfiguration;
                case wclGattDescriptorType.dtCharacteristicFormat:
                    return BTSDK_GATT_DESCRIPTOR_TYPE.CharacteristicFormat;
                case wclGattDescriptorType.dtCharacteristicAggregateFormat:
                    return BTSDK_GATT_DESCRIPTOR_TYPE.CharacteristicAggregateFormat;
                default:
                    return BTSDK_GATT_DESCRIPTOR_TYPE.CustomDescriptor;
            }
        }

        /// <summary>
        /// ORs the protection bits onto Flags; plNone and any other level return Flags unchanged.
        /// Example: plEncryptionAndAuthentication with Flags 1 gives 1 | 2 | 4 = 7.
        /// </summary>
        private UInt32 AddProtection(wclGattProtectionLevel Protection, UInt32 Flags)
        {
            switch (Protection)
            {
                case wclGattProtectionLevel.plAuthentication:
                  return Flags | 2;

                case wclGattProtectionLevel.plEncryption:
                  return Flags | 4;

                case wclGattProtectionLevel.plEncryptionAndAuthentication:
                  return Flags | 2 | 4;
            }

            return Flags;
        }

        /// <summary>
        /// Chooses the native flag for one of the two calls each read makes. When ReDo is true (the
        /// second, data-fetching call), a device read is sent as a forced cache read. Example:
        /// goReadFromDevice with plEncryption gives 8 | 4 = 12 on the first call. Any flag other
        /// than the two read flags maps to 1.
        /// </summary>
        private UInt32 OpFlag(wclGattOperationFlag Flag, bool ReDo,
          wclGattProtectionLevel Protection = wclGattProtectionLevel.plNone)
        {
            UInt32 Res;

            switch (Flag)
            {
                case wclGattOperationFlag.goReadFromDevice:
                    if (ReDo)
                        Res = BTSDK_GATT_FLAG_FORCE_READ_FROM_CACHE;
                    else
                        Res = 8;
                    break;

                case wclGattOperationFlag.goReadFromCache:
                    Res = BTSDK_GATT_FLAG_FORCE_READ_FROM_CACHE;
                    break;

                default:
                    Res = 1;
                    break;
            }

            return AddProtection(Protection, Res);
        }
        
        /// <summary>
        /// Waits for either Event or the disconnect event. A disconnect first reports closure
        /// through NotifyClosed, but the method still returns only after Event is signalled.
        /// </summary>
        protected override int HalCommunicate(IntPtr Event)
        {
            IntPtr[] Handles = new IntPtr[2];
            Handles[0] = Event;
            Handles[1] = FDisconnectEvent;
            UInt32 Res;
            do
            {
                Res = wclWinAPI.WaitForMultipleObjects(2, Handles, false, wclWinAPI.INFINITE);
                // Results other than index 0 or 1, such as a wait failure, cause another wait.
                if ((Res != 0) && (Res != 1))
                    continue; // an unknown event
                if (Res == 1)
                {
                    // disconnect event
                    NotifyClosed(331804);
                }
                break;
            } while (true);

            // On a disconnect this keeps the thread here after NotifyClosed until the owner
            // signals Event.
            wclWinAPI.WaitForSingleObject(Event, wclWinAPI.INFINITE); // this event should be signaled
            return 0;
        }

        /// <summary>
        /// Resolves the device handle and rejects classic-only devices. It then creates the
        /// disconnect event and, unless ConnectOnRead is set, reads the services once to confirm
        /// the link before calling the base connect. If a step after the event is created fails,
        /// the GATT session and event are released and FHandle is reset.
        /// </summary>
        protected override int HalConnect(IntPtr Event)
        {
            FHandle = ((wclBlueSoleilRadio)Radio).GetDeviceHandle(Address);
            if (FHandle == 0)
                return 327716;

            int Res;
            soldeTixDeviceType Type;
            Res = ((wclBlueSoleilRadio)Radio).GetRemoteDeviceType(Address, out Type);
            if (Res == 0)
            {
                if (Type == soldeTixDeviceType.dtClassic)
                    Res = 327731;
                else
                {
                    String Name = WCL_BLUESOLEIL_DISCONNECT_GATT_CLIENT_EVENT +
                        FHandle.ToString();
                    // Manual reset: once signalled it stays signalled, so HalCommunicate cannot
                    // miss the disconnect.
                    FDisconnectEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, Name);
                    if (FDisconnectEvent == IntPtr.Zero)
                        Res = 327741;
                    else
                    {
                        if (!ConnectOnRead)
                        {
                            wclGattService[] Services;
                            // The service list is discarded; only whether the read succeeds
                            // matters. A failed device read is retried with goNone.
                            Res = HalReadServices(wclGattOperationFlag.goReadFromDevice, out Services);
                            if (Res != 0)
                                Res = HalReadServices(wclGattOperationFlag.goNone, out Services);
                            Services = null;
                        }

                        if (Res == 0)
                            Res = base.HalConnect(Event);
                        else
                        {
                            Btsdk_GATTCloseSession(FHandle, 1);
                            FHandle = 0;

                            wclWinAPI.CloseHandle(FDisconnectEvent);
                            FDisconnectEvent = IntPtr.Zero;
                        }
                    }
                }
            }

            return Res;
        }

        /// <summary>
        /// Runs the base disconnect first, then closes the event and the GATT session. It returns 0
        /// whatever the base call reports.
        /// </summary>
        protected override int HalDisconnect()
        {
            base.HalDisconnect();

            wclWinAPI.CloseHandle(FDisconnectEvent);
            FDisconnectEvent = IntPtr.Zero;

            Btsdk_GATTCloseSession(FHandle, 1);
            FHandle = 0;

            return 0;
        }

        /// <summary>
        /// First call passes a null array with Count 0 to learn the count, then the array is
        /// allocated and filled by a second call. A count of 0 returns 0 with Characteristics left
        /// null. Example: a first call reporting 3 yields an array of 3, sized again by the Count
        /// the second call returns.
        /// </summary>
        protected override int HalReadCharacteristics(wclGattService Service,
          wclGattOperationFlag Flag, out wclGattCharacteristic[] Characteristics)
        {
            Characteristics = null;

            BtsdkGATTServiceStru BlueSoleilService = new BtsdkGATTServiceStru();
            BlueSoleilService.AttributeHandle = Service.Handle;
            UInt16 Count = 0;
            int Res = wclDecodeBlueSoleilError(Btsdk_GATTGetCharacteristics(
              FHandle, ref BlueSoleilService, Count, null, ref Count, OpFlag(Flag, false)));
            if ((Res == 0) && (Count > 0))
            {
                BtsdkGATTCharacteristicStru[] Chars;
                try
                {
                    // Allocation failure is caught and turned into WCL_E_OUT_OF_MEMORY instead of
                    // an exception.
                    Chars = new BtsdkGATTCharacteristicStru[Count];
                }
                catch
                {
                    Chars = null;
                }

                if (Chars == null)
                    Res = wclErrors.WCL_E_OUT_OF_MEMORY;
                else
                {
                    Res = wclDecodeBlueSoleilError(Btsdk_GATTGetCharacteristics(FHandle,
                      ref BlueSoleilService, Count, Chars, ref Count, OpFlag(Flag, true)));
                    if ((Res == 0) && (Count > 0))
                    {
                        Characteristics = new wclGattCharacteristic[Count];
                        for (UInt16 i = 0; i < Count; i++)
                        {
                            BtsdkGATTCharacteristicStru Ch = Chars[i];
                            Characteristics[i].ServiceHandle = Ch.ServiceHandle;
                            Characteristics[i].Handle = Ch.AttributeHandle;
                            Characteristics[i].ValueHandle = Ch.CharacteristicValueHandle;
                            Characteristics[i].Uuid = wclGattUuidToUuid(Ch.CharacteristicUuid);
                            // The native boolean fields are narrowed to a byte before conversion.
                            Characteristics[i].IsBroadcastable = wclBtBoolToBool((byte)Ch.IsBroadcastable);
                            Characteristics[i].IsReadable = wclBtBoolToBool((byte)Ch.IsReadable);
                            Characteristics[i].IsWritable = wclBtBoolToBool((byte)Ch.IsWritable);
                            Characteristics[i].IsWritableWithoutResponse = wclBtBoolToBool(
                              (byte)Ch.IsWritableWithoutResponse);
                            Characteristics[i].IsSignedWritable = wclBtBoolToBool(
                              (byte)Ch.IsSignedWritable);
                            Characteristics[i].IsNotifiable = wclBtBoolToBool((byte)Ch.IsNotifiable);
                            Characteristics[i].IsIndicatable = wclBtBoolToBool((byte)Ch.IsIndicatable);
                            Characteristics[i].HasExtendedProperties = wclBtBoolToBool(
                              (byte)Ch.HasExtendedProperties);
                        }
                    }
                }
            }
            return Res;
        }

        /// <summary>
        /// A size query with a zero buffer reports the total length in Len. An unmanaged buffer of
        /// that many bytes is then filled by a second call, and the data portion is copied into a
        /// managed array. An empty value returns 0 with Value null.
        /// </summary>
        protected override int HalReadCharacteristicValue(wclGattCharacteristic Characteristic,
          wclGattOperationFlag Flag, wclGattProtectionLevel Protection, out byte[] Value)
        {
            Value = null;

            BtsdkGATTCharacteristicStru BlueSoleilChar = new BtsdkGATTCharacteristicStru();
            BlueSoleilChar.ServiceHandle = Characteristic.ServiceHandle;
            BlueSoleilChar.AttributeHandle = Characteristic.Handle;
            BlueSoleilChar.CharacteristicValueHandle = Characteristic.ValueHandle;
            UInt16 Len = 0; 
            int Res = wclDecodeBlueSoleilError(Btsdk_GATTGetCharacteristicValue(FHandle,
              ref BlueSoleilChar, Len, IntPtr.Zero, ref Len,
              OpFlag(Flag, false, Protection)));
            if ((Res == 0) && (Len > 0))
            {
                // The helper's result is checked for IntPtr.Zero, and failure is reported as
                // WCL_E_OUT_OF_MEMORY.
                IntPtr Buffer = wclHelpers.AllocHGlobal(Len);
                if (Buffer == IntPtr.Zero)
                    Res = wclErrors.WCL_E_OUT_OF_MEMORY;
                else
                {
                    Res = wclDecodeBlueSoleilError(Btsdk_GATTGetCharacteristicValue(FHandle,
                      ref BlueSoleilChar, Len, Buffer, ref Len, OpFlag(Flag, true, Protection)));
                    if ((Res == 0) && (Len > 0))
                    {
                        // The structure reads DataSize and Data out of the unmanaged buffer.
                        BtsdkGATTCharacteristicValueStru BlueSoleilValue = new BtsdkGATTCharacteristicValueStru(Buffer);
                        if (BlueSoleilValue.DataSize > 0)
                        {
                            Value = new byte[BlueSoleilValue.DataSize];
                            for (UInt32 i = 0; i < BlueSoleilValue.DataSize; i++)
                                Value[i] = BlueSoleilValue.Data[i];
                        }
                    }

                    // Freed on every path once allocation has succeeded.
                    Marshal.FreeHGlobal(Buffer);
                }
            }
            return Res;
        }

        /// <summary>
        /// Same two-call pattern as HalReadCharacteristics, applied to the characteristic's
        /// descriptors; a count of 0 leaves Descriptors null.
        /// </summary>
        protected override int HalReadDescriptors(wclGattCharacteristic Characteristic,
          wclGattOperationFlag Flag, out wclGattDescriptor[] Descriptors)
        {
            Descriptors = null;

            BtsdkGATTCharacteristicStru BlueSoleilChar = new BtsdkGATTCharacteristicStru();
            BlueSoleilChar.ServiceHandle = Characteristic.ServiceHandle;
            BlueSoleilChar.AttributeHandle = Characteristic.Handle;
            UInt16 Count = 0;
            int Res = wclDecodeBlueSoleilError(Btsdk_GATTGetDescriptors(FHandle,
              ref BlueSoleilChar, Count, null, ref Count, OpFlag(Flag, false)));
            if ((Res == 0) && (Count > 0))
            {
                BtsdkGATTDescriptorStru[] Descs;
                try
                {
                    Descs = new BtsdkGATTDescriptorStru[Count];
                }
                catch
                {
                    Descs = null;
                }

                if (Descs == null)
                    Res = wclErrors.WCL_E_OUT_OF_MEMORY;
                else
                {
                    Res = wclDecodeBlueSoleilError(Btsdk_GATTGetDescriptors(FHandle,
                      ref BlueSoleilChar, Count, Descs, ref Count, OpFlag(Flag, true)));
                    if ((Res == 0) && (Count > 0))
                    {
                        Descriptors = new wclGattDescriptor[Count];
                        for (UInt16 i = 0; i < Count; i++)
                        {
                            BtsdkGATTDescriptorStru Desc = Descs[i];
                            Descriptors[i].ServiceHandle = Desc.ServiceHandle;
                            Descriptors[i].CharacteristicHandle = Desc.CharacteristicHandle;
                            Descriptors[i].Handle = Desc.AttributeHandle;
                            Descriptors[i].Uuid = wclGattUuidToUuid(Desc.DescriptorUuid);
                            Descriptors[i].DescriptorType = ConvertDescriptorType(Desc.DescriptorType);
                        }
                    }
                }
            }
            return Res;
        }

        /// <summary>
        /// Starts with a buffer the size of the native value structure. If the first call reports
        /// it too small, the buffer is reallocated to the length returned in Len, and a second call
        /// always fetches the value. The result is decoded by descriptor kind; Value is passed by
        /// ref, so fields unrelated to that kind keep the caller's contents.
        /// </summary>
        protected override int HalReadDescriptorValue(wclGattDescriptor Descriptor,
          wclGattOperationFlag Flag, wclGattProtectionLevel Protection,
          ref wclGattDescriptorValue Value)
        {
            BtsdkGATTDescriptorStru BlueSoleilLDesc = new BtsdkGATTDescriptorStru();
            BlueSoleilLDesc.ServiceHandle = Descriptor.ServiceHandle;
            BlueSoleilLDesc.CharacteristicHandle = Descriptor.CharacteristicHandle;
            BlueSoleilLDesc.AttributeHandle = Descriptor.Handle;
            BlueSoleilLDesc.DescriptorType = ConvertDescriptorType(Descriptor.DescriptorType);
            BlueSoleilLDesc.DescriptorUuid = wclUuidToGattUuid(Descriptor.Uuid);
            UInt16 Len = (UInt16)Marshal.SizeOf(typeof(BtsdkGATTDescriptorValueStru));
            IntPtr Buffer = wclHelpers.AllocHGlobal(Len);
            if (Buffer == IntPtr.Zero)
                return wclErrors.WCL_E_OUT_OF_MEMORY;

            int Res = Btsdk_GATTGetDescriptorValue(FHandle, ref BlueSoleilLDesc,
              Len, Buffer, ref Len, OpFlag(Flag, false, Protection));
            // On this result Len already holds the size required, so the buffer is replaced with
            // one of that size.
            if (Res == BTSDK_ER_BUFFER_NOT_ENOUGH)
            {
                Marshal.FreeHGlobal(Buffer);

                Buffer = wclHelpers.AllocHGlobal(Len);
                if (Buffer == IntPtr.Zero)
                    return wclErrors.WCL_E_OUT_OF_MEMORY;
                // Cleared so the too-small result is not decoded as an error.
                Res = 0;
            }

            int Err = wclDecodeBlueSoleilError(Res);
            if (Err == 0)
            {
                Err = wclDecodeBlueSoleilError(Btsdk_GATTGetDescriptorValue(
                  FHandle, ref BlueSoleilLDesc, Len, Buffer, ref Len, OpFlag(Flag, true, Protection)));
                if (Err == 0)
                {
                    BtsdkGATTDescriptorValueStru BlueSoleilVal = new BtsdkGATTDescriptorValueStru(Buffer);
                    Value.AType = ConvertDescriptorType(BlueSoleilVal.DescriptorType);
                    Value.Uuid = wclGattUuidToUuid(BlueSoleilVal.DescriptorUuid);
                    // Each kind reinterprets the same buffer through its own native structure.
                    switch (Value.AType)
                    {
                        case wclGattDescriptorType.dtCharacteristicExtendedProperties:
                            BtsdkGATTCharacteristicExtendedProperties Prp =
                              new BtsdkGATTCharacteristicExtendedProperties(Buffer);
                            Value.CharacteristicExtendedProperties.IsReliableWriteEnabled =
                              wclBtBoolToBool((byte)Prp.IsReliableWriteEnabled);
                            Value.CharacteristicExtendedProperties.IsAuxiliariesWritable =
                              wclBtBoolToBool((byte)Prp.IsAuxiliariesWritable);
                            break;

                        case wclGattDescriptorType.dtCharacteristicUserDescription:
                            if (BlueSoleilVal.DataSize > 0)
                                Value.UserDescription.Description =
                                    Encoding.UTF8.GetString(BlueSoleilVal.Data, 0, (int)BlueSoleilVal.DataSize);
                            break;

                        case wclGattDescriptorType.dtClientCharacteristicConfiguration:
                            BtsdkGATTClientCharacteristicConfiguration Cfg =
                              new BtsdkGATTClientCharacteristicConfiguration(Buffer);
                            Value.ClientCharacteristicConfiguration.IsSubscribeToNotification =
                              wclBtBoolToBool((byte)Cfg.IsSubscribeToNotification);
                            Value.ClientCharacteristicConfiguration.IsSubscribeToIndication =
                              wclBtBoolToBool((byte)Cfg.IsSubscribeToIndication);
                            break;

                        case wclGattDescriptorType.dtServerCharacteristicConfiguration:
                            BtsdkGATTServerCharacteristicConfiguratio SCfg =
                              new BtsdkGATTServerCharacteristicConfiguratio(Buffer);
                            Value.ServerCharacteristicConfiguration.IsBroadcast =
                              wclBtBoolToBool((byte)SCfg.IsBroadcast);
                            break;

                        case wclGattDescriptorType.dtCharacteristicFormat:
                            BtsdkGATTCharacteristicFormat Fmt = new BtsdkGATTCharacteristicFormat(Buffer);
                            Value.CharacteristicFormat.Format = (wclGattPresentationFormat)Fmt.Format;
                            Value.CharacteristicFormat.Exponent = Fmt.Exponent;
                            Value.CharacteristicFormat.NameSpace = Fmt.NameSpace;
                            // Unit and description are kept as 16-bit short UUIDs.
                            Value.CharacteristicFormat.AUnit = Fmt.Unit_.ShortUuid;
                            Value.CharacteristicFormat.Description = Fmt.Description.ShortUuid;
                            break;

                        case wclGattDescriptorType.dtCharacteristicAggregateFormat:
                            // Data holds little-endian 16-bit handles. Example: bytes 34 12 78 56
                            // give handles 0x1234 and 0x5678, and DataSize 4 gives an array of 2.
                            if (BlueSoleilVal.DataSize > 0)
                            {
                                // handles is an array of UInt16
                                Value.CharacteristicAggregateFormat.Handles =
                                  new UInt16[(byte)(BlueSoleilVal.DataSize / 2)];
                                byte Idx = 0;
                                for (byte i = 0; i < BlueSoleilVal.DataSize; i += 2)
                                {
                                    Value.CharacteristicAggregateFormat.Handles[Idx] =
                                      (UInt16)(BlueSoleilVal.Data[i] + (BlueSoleilVal.Data[i + 1] << 8));
                                    Idx++;
                                }
                            }
                            break;
                    }

                    // Every other kind also gets its raw bytes copied into Value.Data. User
                    // description and aggregate format are skipped because their bytes were
                    // already decoded above.
                    if ((BlueSoleilVal.DataSize > 0) &&
                      (Value.AType != wclGattDescriptorType.dtCharacteristicUserDescription) &&
                      (Value.AType != wclGattDescriptorType.dtCharacteristicAggregateFormat))
                    {
                        Value.Data = new byte[BlueSoleilVal.DataSize];
                        for (UInt32 i = 0; i < BlueSoleilVal.DataSize; i++)
                            Value.Data[i] = BlueSoleilVal.Data[i];
                    }
                }
            }
            // Freed on both the success and error paths once allocation has succeeded.
            Marshal.FreeHGlobal(Buffer);

            return Err;
        }
    }
}
}
