/*
 * Implements RFCOMM connections over Windows Bluetooth sockets through Winsock, with one class for
 * outgoing client links, one for links accepted by a server, and a server part that registers a
 * service record. The client side starts Winsock, creates and configures a socket, ties it to a
 * Winsock event object, then connects without blocking while it waits on a caller handle, the
 * socket event or a timeout. The accepted side takes a ready socket handle from Params, binds an
 * event object to it and runs an event loop that reads incoming data and reacts to write and close
 * notifications. In both connection classes HalWrite and the event handling share FWriteComplete
 * and FWriteResult: a blocked send waits on the event and then reads the result stored for it. The
 * server part builds a raw service record byte by byte, wraps it in a BTH_SET_SERVICE blob and
 * registers it with WSASetService, keeping the memory until DeleteServiceRecord removes and frees
 * it.
 */
using System;
using System.Runtime.InteropServices;
using wclCommon;
using static wclCommon.wclWinSock;

namespace soldeTix
{
    internal static partial class wclMicrosoft
    {
        private partial class wclMicrosoftRfCommClientConnection : wclRfCommClientConnection
        {
            /// <summary>
            /// Opens the outgoing connection to the device in Address, for the service in Service,
            /// on the channel in Channel, and returns 0 on success or an error code. Each resource
            /// is acquired in a nested step, and on failure the "Result != 0" checks further down
            /// release them in reverse order. On success the socket, the event and FWriteComplete
            /// stay open, and the Winsock reference stays held, until HalDisconnect releases them.
            /// Event is a caller handle that can cut the wait for the connection short.
            /// </summary>
            protected override int HalConnect(IntPtr Event)
            {
                // initializes Ws2_32.dll
                wclWinSock.WSADATA SocketData = new wclWinSock.WSADATA();
                // WSAStartup is reference counted, so each successful call must be paired with
                // WSACleanup. Here the pair is at the end of this method on failure, or in
                // HalDisconnect on success.
                int Result = wclDecodeMicrosoftError((uint)wclWinSock.WSAStartup(0x0202, ref SocketData));
                if (Result == 0)
                {
                    // creates socket instance
                    FSocket = wclWinSock.socket(AF_BTH, SOCK_STREAM, BTHPROTO_RFCOMM);
                    // When socket creation fails, the only thing left to undo is the WSAStartup
                    // above, which the final cleanup check handles.
                    if (FSocket == wclWinSock.INVALID_SOCKET)
                        Result = 0x00050037;
                    else
                    {
                        // allocates memory for socket parameters
                        IntPtr P = wclHelpers.AllocHGlobal(4);
                        // P is a 4-byte scratch buffer reused for all three integer socket
                        // options. It is freed after the nested steps whatever their outcome.
                        if (P == IntPtr.Zero)
                            Result = wclErrors.WCL_E_OUT_OF_MEMORY;
                        else
                        {
                            // allows address reuse
                            Marshal.WriteInt32(P, 1);
                            // Option level SOL_SOCKET with option 4 is set before the Bluetooth
                            // options. Its return value is not examined.
                            wclWinSock.setsockopt(FSocket, SOL_SOCKET, 4, P, 4);

                            // authentication
                            if (Authentication)
                                Marshal.WriteInt32(P, 1);
                            else
                                Marshal.WriteInt32(P, 0);

                            // The authentication and encryption options are applied before connect
                            // so that they take effect for the link that connect creates. Either
                            // one failing gives the same error code.
                            int OptResult = wclWinSock.setsockopt(FSocket, BTHPROTO_RFCOMM, SO_BTH_AUTHENTICATE, P, 4);
                            if (OptResult == SOCKET_ERROR)
                                Result = 0x00050038;
                            else
                            {
                                // encryption
                                if (Encryption)
                                    Marshal.WriteInt32(P, 1);
                                else
                                    Marshal.WriteInt32(P, 0);

                                // P still holds the authentication value at this point, so it is
                                // overwritten with the encryption flag before the call.
                                OptResult = wclWinSock.setsockopt(FSocket, BTHPROTO_RFCOMM, SO_BTH_ENCRYPT, P, 4);
                                if (OptResult == SOCKET_ERROR)
                                    Result = 0x00050038;
                                else
                                {
                                    // create event instance
                                    FEvent = wclWinSock.WSACreateEvent();
                                    // If the event cannot be created, the failure path closes the
                                    // socket and calls WSACleanup, but no event cleanup is needed.
                                    if (FEvent == wclWinSock.WSA_INVALID_EVENT)
                                        Result = 0x00050039;
                                    else
                                    {
                                        // associate event
                                        OptResult = wclWinSock.WSAEventSelect(FSocket, FEvent, 
                                            FD_CONNECT | FD_CLOSE | FD_READ | FD_WRITE);
                                        // WSAEventSelect also puts the socket into non-blocking
                                        // mode. That is why connect below can return
                                        // WSAEWOULDBLOCK, and why FD_CONNECT is in the mask: it
                                        // reports when the connection attempt completes.
                                        if (OptResult == SOCKET_ERROR)
                                            Result = 0x0005003A;
                                        else
                                        {
                                            // send operation uses this event object
                                            try
                                            {
                                                // Any exception from the constructor is treated as
                                                // an allocation failure and turned into an error
                                                // code instead of being thrown.
                                                FWriteComplete = new System.Threading.AutoResetEvent(false);
                                            }
                                            catch
                                            {
                                                FWriteComplete = null;
                                            }

                                            // From here on, any failure closes FWriteComplete
                                            // before the event and the socket are released.
                                            if (FWriteComplete == null)
                                                Result = 0x0005009E;
                                            else
                                            {
                                                // extends structure
                                                int AddrLen = Marshal.SizeOf(typeof(SOCKADDR_BTH));
                                                // The address structure is filled from the
                                                // connection's own properties. Channel goes into the
                                                // port field alongside the service class id.
                                                SOCKADDR_BTH Addr = new SOCKADDR_BTH();
                                                Addr.addressFamily = AF_BTH;
                                                Addr.btAddr = Address;
                                                Addr.serviceClassId = Service;
                                                Addr.port = Channel;

                                                // expand memory for address
                                                IntPtr ParamP = wclHelpers.AllocHGlobal(AddrLen);
                                                if (ParamP == IntPtr.Zero)
                                                    Result = wclErrors.WCL_E_OUT_OF_MEMORY;
                                                else
                                                {
                                                    // fDeleteOld is false because ParamP is freshly
                                                    // allocated and holds no earlier structure.
                                                    Marshal.StructureToPtr(Addr, ParamP, false);

                                                    // events
                                                    wclWinSock.WSANETWORKEVENTS NetEvents = new wclWinSock.WSANETWORKEVENTS();
                                                    // The order of the handles matters.
                                                    // WaitForMultipleObjects returns the index of the
                                                    // signalled handle, so 0 means the caller's Event
                                                    // and 1 means the socket event, and the switch below
                                                    // relies on exactly these indices.
                                                    IntPtr[] Events = new IntPtr[2];
                                                    Events[0] = Event;
                                                    Events[1] = FEvent;

                                                    // result
                                                    Result = 0;

                                                    // connect socket
                                                    OptResult = wclWinSock.connect(FSocket, ParamP, AddrLen);
                                                    // A non-blocking connect that is still in progress
                                                    // returns -1 with WSAEWOULDBLOCK. In that case
                                                    // Result stays 0 and the wait decides the outcome,
                                                    // while any other error is decoded and the wait is
                                                    // skipped.
                                                    if (OptResult == -1)
                                                    {
                                                        OptResult = Marshal.GetLastWin32Error();
                                                        if (OptResult != WSAEWOULDBLOCK)
                                                            Result = wclDecodeMicrosoftError((uint)OptResult);
                                                    }

                                                    if (Result == 0)
                                                    {
                                                        // waits for unblocked socket connect operation
                                                        uint Wait = wclWinAPI.WaitForMultipleObjects(2, Events, false, Timeout);
                                                        // The wait uses the Timeout property as its limit.
                                                        // Case 1 is the socket event, case 0 is the caller's
                                                        // Event, and 258 is the Win32 timeout return.
                                                        switch (Wait)
                                                        {
                                                            case 1:
                                                                // WSAEnumNetworkEvents reports which events fired
                                                                // and resets FEvent. A nonzero entry in the
                                                                // FD_CONNECT slot of iErrorCode means the connection
                                                                // attempt failed, and that code is decoded into
                                                                // Result.
                                                                OptResult = wclWinSock.WSAEnumNetworkEvents(FSocket, FEvent, ref NetEvents);
                                                                if (OptResult == SOCKET_ERROR)
                                                                    Result = wclDecodeMicrosoftError((uint)Marshal.GetLastWin32Error());
                                                                else
                                                                {
                                                                    if (NetEvents.iErrorCode[FD_CONNECT_BIT] != 0)
                                                                        Result = wclDecodeMicrosoftError((uint)NetEvents.iErrorCode[FD_CONNECT_BIT]);
                                                                }

                                                                break;

                                                            case 0:
                                                                // The caller's Event was signalled before the
                                                                // connection finished, so the attempt is abandoned
                                                                // with this code and all resources are unwound.
                                                                Result = 0x00050021;
                                                                break;

                                                            // wait timed out
                                                            case 258:
                                                                Result = 0x00050020;
                                                                break;

                                                            default:
                                                                // This covers WAIT_FAILED and any other unexpected
                                                                // wait return.
                                                                Result = 0x0005008E;
                                                                break;
                                                        }
                                                    }

                                                    // The address buffer is only needed for the connect
                                                    // call, so it is freed once the wait has finished,
                                                    // whatever the result.
                                                    Marshal.FreeHGlobal(ParamP);
                                                }

                                                if (Result != 0)
                                                {
                                                    // Unwinding starts here. FWriteComplete is closed
                                                    // first, then the event association, the event, the
                                                    // option buffer and the socket, and finally
                                                    // WSACleanup, each guarded by the same Result check.
                                                    FWriteComplete.Close();
                                                    FWriteComplete = null;
                                                }
                                            }

                                            // A zero event mask cancels the association between
                                            // the socket and FEvent before the event handle is
                                            // closed.
                                            if (Result != 0)
                                                wclWinSock.WSAEventSelect(FSocket, FEvent, 0);
                                        }

                                        if (Result != 0)
                                        {
                                            wclWinSock.WSACloseEvent(FEvent);
                                            // Resetting the field to its sentinel keeps
                                            // HalDisconnect from closing the handle a second time.
                                            FEvent = wclWinSock.WSA_INVALID_EVENT;
                                        }
                                    }
                                }
                            }

                            Marshal.FreeHGlobal(P);
                        }

                        if (Result != 0)
                        {
                            wclWinSock.closesocket(FSocket);
                            // Resetting FSocket to INVALID_SOCKET makes HalDisconnect skip the
                            // handle release for a connection that never opened.
                            FSocket = wclWinSock.INVALID_SOCKET;
                        }
                    }

                    if (Result != 0)
                        wclWinSock.WSACleanup();
                }

                // A 0 return means the socket is connected and FEvent, FWriteComplete and the
                // Winsock reference are live for later calls.
                return Result;
            }

            /// <summary>
            /// Releases the resources in the reverse order of HalConnect. Each handle is checked
            /// against its sentinel and reset afterwards, so it is closed at most once. WSACleanup
            /// runs even when no socket is open, matching the WSAStartup that HalConnect keeps on
            /// success.
            /// </summary>
            protected override int HalDisconnect()
            {
                if (FSocket != wclWinSock.INVALID_SOCKET)
                {
                    if (FWriteComplete != null)
                    {
                        // The write event is closed before the socket goes away.
                        FWriteComplete.Close();
                        FWriteComplete = null;
                    }

                    if (FEvent != wclWinSock.WSA_INVALID_EVENT)
                    {
                        // The event association is cancelled before the event is closed, so the
                        // socket no longer refers to the handle.
                        wclWinSock.WSAEventSelect(FSocket, FEvent, 0);
                        wclWinSock.WSACloseEvent(FEvent);
                        FEvent = wclWinSock.WSA_INVALID_EVENT;
                    }

                    // releases socket
                    wclWinSock.closesocket(FSocket);
                    FSocket = wclWinSock.INVALID_SOCKET;
                }

                // releases Ws2_32.dll
                wclWinSock.WSACleanup();

                // no error codes, but we shuld call it for loaded dlls reference counter
                return 0;
            }

            /// <summary>
            /// Sends Data in a single send call. On WSAEWOULDBLOCK it blocks until FWriteComplete
            /// is signalled and then retries the whole buffer. It returns 0 with Written set to the
            /// bytes accepted, or an error code.
            /// </summary>
            protected override int HalWrite(Byte[] Data, out uint Written)
            {
                // initialize written bytes
                Written = 0;

                // Null or empty data is rejected with its own code before the socket is touched,
                // and Written stays 0.
                if (Data == null || Data.Length == 0)
                    return 0x00010000;

                // sends data
                while (true)
                {
                    // A successful send may accept fewer bytes than Data.Length. Only that count
                    // is reported, for example 1024 when 4096 bytes were offered, and the call
                    // still returns 0.
                    int R = wclWinSock.send(FSocket, Data, Data.Length, 0);
                    if (R != SOCKET_ERROR)
                    {
                        Written = (UInt32)R;
                        return 0;
                    }
                    else
                    {
                        // data writes in sending process
                        uint ErrorCode = (UInt32)Marshal.GetLastWin32Error();
                        // WSAEWOULDBLOCK means the send buffer is full. Any other error is decoded
                        // and returned immediately.
                        if (ErrorCode != WSAEWOULDBLOCK)
                            return wclDecodeMicrosoftError(ErrorCode);
                        else
                        {
                            // waits until send complete - no need to check return value
                            FWriteComplete.WaitOne();

                            // FWriteResult holds the outcome recorded alongside the FWriteComplete
                            // signal. A nonzero value ends the write with that code instead of
                            // retrying.
                            if (FWriteResult != 0)
                                return FWriteResult;
                        }
                    }
                }
            }

            /// <summary>
            /// Reads SO_RCVBUF through a 4-byte unmanaged buffer. L passes the buffer length in and
            /// receives the option length back. On failure Size stays 0 and a fixed error code is
            /// returned.
            /// </summary>
            protected override int HalGetReadBufferSize(out uint Size)
            {
                // initilizes output value
                Size = 0;

                IntPtr P = wclHelpers.AllocHGlobal(4);
                if (P == IntPtr.Zero)
                    return wclErrors.WCL_E_OUT_OF_MEMORY;

                int Res = 0;
                int L = 4;
                if (wclWinSock.getsockopt(FSocket, SOL_SOCKET, SO_RCVBUF, P, ref L) == SOCKET_ERROR)
                    Res = 0x0005002C;
                else
                    Size = (uint)Marshal.ReadInt32(P);

                Marshal.FreeHGlobal(P);
                return Res;
            }

            /// <summary>
            /// Writes Size as SO_RCVBUF. The cast to Int32 means values above int.MaxValue arrive
            /// negative, so 0x80000000 becomes int.MinValue.
            /// </summary>
            protected override int HalSetReadBufferSize(uint Size)
            {
                // allocates memory for socket parameters
                IntPtr P = wclHelpers.AllocHGlobal(4);
                if (P == IntPtr.Zero)
                    return wclErrors.WCL_E_OUT_OF_MEMORY;

                // zeroes the result
                int Res = 0;

                // sets socket parameters
                Marshal.WriteInt32(P, (Int32)Size);
                if (wclWinSock.setsockopt(FSocket, SOL_SOCKET, SO_RCVBUF, P, 4) == SOCKET_ERROR)
                    Res = 0x0005002E;

                Marshal.FreeHGlobal(P);
                return Res;
            }

            /// <summary>
            /// Same as the receive-buffer getter, but for SO_SNDBUF, with its own error code.
            /// </summary>
            protected override int HalGetWriteBufferSize(out uint Size)
            {
                // initilizes output value
                Size = 0;

                IntPtr P = wclHelpers.AllocHGlobal(4);
                if (P == IntPtr.Zero)
                    return wclErrors.WCL_E_OUT_OF_MEMORY;

                int Res = 0;
                int L = 4;
                if (wclWinSock.getsockopt(FSocket, SOL_SOCKET, SO_SNDBUF, P, ref L) == SOCKET_ERROR)
                    Res = 0x0005002D;
                else
                    Size = (uint)Marshal.ReadInt32(P);

                Marshal.FreeHGlobal(P);
                return Res;
            }

            /// <summary>
            /// Same as the receive-buffer setter, but for SO_SNDBUF, with the same Int32 cast of
            /// Size.
            /// </summary>
            protected override int HalSetWriteBufferSize(uint Size)
            {
                // allocates memory for socket parameters
                IntPtr P = wclHelpers.AllocHGlobal(4);
                if (P == IntPtr.Zero)
                    return wclErrors.WCL_E_OUT_OF_MEMORY;

                // zeroes the result
                int Res = 0;

                // sets socket parameters
                Marshal.WriteInt32(P, (Int32)Size);
                if (wclWinSock.setsockopt(FSocket, SOL_SOCKET, SO_SNDBUF, P, 4) == SOCKET_ERROR)
                    Res = 0x0005002F;

                Marshal.FreeHGlobal(P);
                return Res;
            }

            /// <summary>
            /// Puts every handle at its sentinel and clears the write state, so that HalDisconnect
            /// on a connection that never opened skips every release except WSACleanup.
            /// </summary>
            public wclMicrosoftRfCommClientConnection(soldeTixRadio Radio)
                : base(Radio)
            {
                // initialize objects
                FEvent = wclWinSock.WSA_INVALID_EVENT;
                FSocket = wclWinSock.INVALID_SOCKET;
                FWriteResult = 0;
                FWriteComplete = null;
            }
        }

        /// <summary>
        /// Wraps one socket that a server has already accepted. The handle comes in through Params,
        /// and this class adds event-driven reading, writing and closing around it. No WSAStartup
        /// is made here, so HalDisconnect makes no WSACleanup.
        /// </summary>
        public class wclMicrosoftRfCommServerClientConnection : wclRfCommServerClientConnection
        {
            // connection handle
            private IntPtr FSocket;
           // event object
           private IntPtr FEvent;

            // write results and complete signal
            private int FWriteResult;
            /// <summary>
            /// Auto-reset, so each Set releases one waiting HalWrite. HalCommunicate sets it on
            /// FD_WRITE and on FD_CLOSE after storing the outcome in FWriteResult.
            /// </summary>
            private System.Threading.AutoResetEvent FWriteComplete;

            /// <summary>
            /// Takes the accepted socket handle from Params, attaches an event for read, write and
            /// close, creates the write event and records the peer's Bluetooth address. On failure
            /// it unwinds what it made in reverse, but FSocket keeps the handle from Params.
            /// </summary>
            protected override int HalAccept()
            {
                // stores opened socket handle
                FSocket = (IntPtr)Params;

                // event object
                FEvent = wclWinSock.WSACreateEvent();
                if (FEvent == wclWinSock.WSA_INVALID_EVENT)
                    return 0x00050039;

                // associate event
                int Result, OptResult;
                // FD_CONNECT is left out because the socket is already connected. Selecting events
                // also makes the socket non-blocking, which HalWrite's WSAEWOULDBLOCK handling
                // relies on.
                OptResult = wclWinSock.WSAEventSelect(FSocket, FEvent,
                    FD_CLOSE | FD_READ | FD_WRITE);
                if (OptResult == SOCKET_ERROR)
                    Result = 0x0005003A;
                else
                {
                    // sends operator
                    try
                    {
                        // Any exception is treated as allocation failure, as in the client
                        // connection.
                        FWriteComplete = new System.Threading.AutoResetEvent(false);
                    }
                    catch
                    {
                        FWriteComplete = null;
                    }

                    if (FWriteComplete == null)
                        Result = 0x0005009E;
                    else
                    {
                        // gets the remote host's address
                        int AddrLen = Marshal.SizeOf(typeof(SOCKADDR_BTH));
                        // The structure only sets up a buffer of the right size for getpeername.
                        // AddrLen is passed by reference and receives the length that was actually
                        // written.
                        SOCKADDR_BTH Addr = new SOCKADDR_BTH();
                        Addr.addressFamily = AF_BTH;

                        // expand memory for address
                        IntPtr AddrP = wclHelpers.AllocHGlobal(AddrLen);
                        if (AddrP == IntPtr.Zero)
                            Result = wclErrors.WCL_E_OUT_OF_MEMORY;
                        else
                        {
                            Marshal.StructureToPtr(Addr, AddrP, false);

                            // getpeername fills AddrP with the remote device's address. That
                            // address is read back and stored with SetAddress only on success.
                            OptResult = wclWinSock.getpeername(FSocket, AddrP, ref AddrLen);
                            if (OptResult == SOCKET_ERROR)
                                Result = 0x00050043;
                            else
                            {
                                Addr = (SOCKADDR_BTH)Marshal.PtrToStructure(AddrP, typeof(SOCKADDR_BTH));
                                SetAddress(Addr.btAddr);

                                Result = 0;
                            }

                            Marshal.FreeHGlobal(AddrP);
                        }

                        // Unwinding closes FWriteComplete, then cancels the event association and
                        // closes FEvent.
                        if (Result != 0)
                        {
                            FWriteComplete.Close();
                            FWriteComplete = null;
                        }
                    }

                    if (Result != 0)
                        wclWinSock.WSAEventSelect(FSocket, FEvent, 0);
                }

                if (Result != 0)
                {
                    wclWinSock.WSACloseEvent(FEvent);
                    FEvent = wclWinSock.WSA_INVALID_EVENT;
                }

                return Result;
            }

            /// <summary>
            /// Runs the receive loop until the caller's Event is signalled or the link ends. It
            /// always returns 0. A closed or failed link is reported through NotifyClosed with
            /// EventResult instead.
            /// </summary>
            protected override int HalCommunicate(IntPtr Event)
            {
                // Index 0 is the caller's stop handle and index 1 is the socket event, matching
                // the Wait values tested below.
                IntPtr[] Events = new IntPtr[2];
                Events[0] = Event;
                Events[1] = FEvent;

                bool Exit = false;
                int EventResult = 0;
                while (!Exit)
                {
                    // A return of 0 leaves the loop without calling NotifyClosed. A return of 1
                    // processes socket events, and any other value simply loops and waits again.
                    uint Wait = wclWinAPI.WaitForMultipleObjects(2, Events, false, BT_PORT_ANY);
                    if (Wait == 0)
                        // exit event handle
                        break;
                    else
                    {
                        if (Wait == 1)
                        {
                            wclWinSock.WSANETWORKEVENTS NetEvents = new wclWinSock.WSANETWORKEVENTS();
                            // Enumerating the events also resets FEvent. If the call fails,
                            // nothing is handled in this pass and the loop waits again.
                            if (wclWinSock.WSAEnumNetworkEvents(FSocket, FEvent, ref NetEvents) == 0)
                            {
                                // Data is read only when FD_READ fired without an error code for
                                // it.
                                if ((NetEvents.lNetworkEvents & FD_READ) != 0 &&
                                    (NetEvents.iErrorCode[FD_READ_BIT] == 0))
                                {
                                    // reads all buffer
                                    uint Size = 0;
                                    // The read buffer is sized to the socket's receive buffer
                                    // size, and a reported size of 0 falls back to 1024 bytes. If
                                    // the size query fails, the loop ends with that error.
                                    EventResult = GetReadBufferSize(out Size);
                                    if (EventResult != 0)
                                        Exit = true;
                                    else
                                    {
                                        if (Size == 0) Size = 1024;

                                        Byte[] Data;
                                        try
                                        {
                                            Data = new Byte[Size];
                                        }
                                        catch
                                        {
                                            Data = null;
                                        };

                                        if (Data == null)
                                        {
                                            EventResult = wclErrors.WCL_E_OUT_OF_MEMORY;
                                            Exit = true;
                                        }
                                        else
                                        {
                                            // reads data
                                            int R = wclWinSock.recv(FSocket, Data, (Int32)Size, 0);

                                            // recv returning 0 means the peer closed the
                                            // connection, which ends the loop with this code. A
                                            // negative result is ignored, and the loop waits for
                                            // the next event.
                                            if (R == 0)
                                            {
                                                Exit = true;
                                                EventResult = 0x00030005;
                                            }
                                            else
                                                if (R > 0)
                                                {
                                                    // notification of data received
                                                    if (R != (Int32)Size)
                                                        Array.Resize(ref Data, R);
                                                    // The buffer is trimmed to the bytes actually
                                                    // received before it is passed on. For example, with
                                                    // SO_RCVBUF at 8192 and recv returning 100, a
                                                    // 100-byte array is delivered.
                                                    NotifyDataReceived(Data);
                                                }
                                        }
                                    }
                                }

                                // FD_WRITE means the send buffer has room again. The outcome is
                                // stored in FWriteResult before Set, so the released HalWrite
                                // reads the current value.
                                if ((NetEvents.lNetworkEvents & FD_WRITE) != 0)
                                {
                                    if (NetEvents.iErrorCode[FD_WRITE_BIT] == 0)
                                        FWriteResult = 0;
                                    else
                                        FWriteResult = wclDecodeMicrosoftError((uint)NetEvents.iErrorCode[FD_WRITE_BIT]);

                                    FWriteComplete.Set();
                                }

                                // FD_CLOSE is only checked when reading has not already ended the
                                // loop, so EventResult from the read path is not overwritten.
                                if (!Exit)
                                {
                                    // closes remote socket
                                    Exit = (NetEvents.lNetworkEvents & FD_CLOSE) != 0;

                                    if (Exit)
                                    {
                                        // A HalWrite that is blocked in WaitOne is released with
                                        // this close code instead of waiting for an FD_WRITE that
                                        // will not come.
                                        FWriteResult = 0x00030008;
                                        FWriteComplete.Set();

                                        EventResult = 0x00030008;
                                    }
                                }

                                // NotifyClosed runs once, on the pass that sets Exit, with the
                                // code from the read failure, the peer close or FD_CLOSE.
                                if (Exit)
                                    NotifyClosed(EventResult);
                            }
                        }
                    }
                }

                return 0;
            }

            /// <summary>
            /// Releases the write event, the event association, the event and the socket in that
            /// order, resetting each to its sentinel. There is no WSACleanup because HalAccept made
            /// no WSAStartup.
            /// </summary>
            protected override int HalDisconnect()
            {
                if (FSocket != wclWinSock.INVALID_SOCKET)
                {
                    if (FWriteComplete != null)
                    {
                        FWriteComplete.Close();
                        FWriteComplete = null;
                    }

                    if (FEvent != wclWinSock.WSA_INVALID_EVENT)
                    {
                        wclWinSock.WSAEventSelect(FSocket, FEvent, 0);
                        wclWinSock.WSACloseEvent(FEvent);
                        FEvent = wclWinSock.WSA_INVALID_EVENT;
                    }

                    // releases socket
                    wclWinSock.closesocket(FSocket);
                    FSocket = wclWinSock.INVALID_SOCKET;
                }

                return 0;
            }

            /// <summary>
            /// Identical in behaviour to the client's HalWrite. A blocked send is released by
            /// HalCommunicate's Set on FD_WRITE or FD_CLOSE, and FWriteResult then decides between
            /// retrying and returning.
            /// </summary>
            protected override int HalWrite(Byte[] Data, out uint Written)
            {
                // initialize written bytes
                Written = 0;

                if (Data == null || Data.Length == 0)
                    return 0x00010000;

                // sends data
                while (true)
                {
                    int R = wclWinSock.send(FSocket, Data, Data.Length, 0);
                    if (R != SOCKET_ERROR)
                    {
                        Written = (UInt32)R;
                        return 0;
                    }
                    else
                    {
                        // data writes in sending process
                        uint ErrorCode = (UInt32)Marshal.GetLastWin32Error();
                        if (ErrorCode != WSAEWOULDBLOCK)
                            return wclDecodeMicrosoftError(ErrorCode);
                        else
                        {
                            // waits until send complete - no need to check return value
                            FWriteComplete.WaitOne();

                            if (FWriteResult != 0)
                                return FWriteResult;
                        }
                    }
                }
            }

            /// <summary>
            /// Reads SO_RCVBUF for the accepted socket. HalCommunicate sizes its receive array from
            /// this value.
            /// </summary>
            protected override int HalGetReadBufferSize(out uint Size)
            {
                // initilizes output value
                Size = 0;

                IntPtr P = wclHelpers.AllocHGlobal(4);
                if (P == IntPtr.Zero)
                    return wclErrors.WCL_E_OUT_OF_MEMORY;

                int Res = 0;
                int L = 4;
                if (wclWinSock.getsockopt(FSocket, SOL_SOCKET, SO_RCVBUF, P, ref L) == SOCKET_ERROR)
                    Res = 0x0005002C;
                else
                    Size = (uint)Marshal.ReadInt32(P);

                Marshal.FreeHGlobal(P);
                return Res;
            }

            /// <summary>
            /// Sets SO_RCVBUF, with the same Int32 cast of Size as in the client class.
            /// </summary>
            protected override int HalSetReadBufferSize(uint Size)
            {
                // allocates memory for socket parameters
                IntPtr P = wclHelpers.AllocHGlobal(4);
                if (P == IntPtr.Zero)
                    return wclErrors.WCL_E_OUT_OF_MEMORY;

                // zeroes the result
                int Res = 0;

                // sets socket parameters
                Marshal.WriteInt32(P, (Int32)Size);
                if (wclWinSock.setsockopt(FSocket, SOL_SOCKET, SO_RCVBUF, P, 4) == SOCKET_ERROR)
                    Res = 0x0005002E;

                Marshal.FreeHGlobal(P);
                return Res;
            }

            /// <summary>
            /// Reads SO_SNDBUF through a 4-byte unmanaged buffer. Size stays 0 on failure.
            /// </summary>
            protected override int HalGetWriteBufferSize(out uint Size)
            {
                // initilizes output value
                Size = 0;

                IntPtr P = wclHelpers.AllocHGlobal(4);
                if (P == IntPtr.Zero)
                    return wclErrors.WCL_E_OUT_OF_MEMORY;

                int Res = 0;
                int L = 4;
                if (wclWinSock.getsockopt(FSocket, SOL_SOCKET, SO_SNDBUF, P, ref L) == SOCKET_ERROR)
                    Res = 0x0005002D;
                else
                    Size = (uint)Marshal.ReadInt32(P);

                Marshal.FreeHGlobal(P);
                return Res;
            }

            /// <summary>
            /// Sets SO_SNDBUF, with the same Int32 cast of Size.
            /// </summary>
            protected override int HalSetWriteBufferSize(uint Size)
            {
                // allocates memory for socket parameters
                IntPtr P = wclHelpers.AllocHGlobal(4);
                if (P == IntPtr.Zero)
                    return wclErrors.WCL_E_OUT_OF_MEMORY;

                // zeroes the result
                int Res = 0;

                // sets socket parameters
                Marshal.WriteInt32(P, (Int32)Size);
                if (wclWinSock.setsockopt(FSocket, SOL_SOCKET, SO_SNDBUF, P, 4) == SOCKET_ERROR)
                    Res = 0x0005002F;

                Marshal.FreeHGlobal(P);
                return Res;
            }

            /// <summary>
            /// The sentinel values let HalDisconnect skip handles that HalAccept never set.
            /// </summary>
            public wclMicrosoftRfCommServerClientConnection() : base()
            {
                FSocket = wclWinSock.INVALID_SOCKET;
                FEvent = wclWinSock.WSA_INVALID_EVENT;
                FWriteResult = 0;
                FWriteComplete = null;
            }
        }

        public partial class wclMicrosoftRfCommServerConnection : wclRfCommServerConnection
        {
            // connection handle
            private IntPtr FEvent;
            /// <summary>
            /// AddServiceRecord reads the local channel from this socket with getsockname, so the
            /// socket must already have a local name before the record is added.
            /// </summary>
            private IntPtr FSocket;

            // service record handle
            private wclCommon.wclWinSock.WSAQUERYSET FServiceRecord;

            /// <summary>
            /// Builds the service record and registers it. It reads the local channel from FSocket,
            /// gathers the SDP attributes, writes the record bytes, wraps them in a BTH_SET_SERVICE
            /// blob inside a WSAQUERYSET and calls WSASetService. On success the blob memory stays
            /// owned by FServiceRecord until DeleteServiceRecord. Channel receives the channel
            /// written into the record.
            /// </summary>
            private int AddServiceRecord(out UInt32 Channel)
            {
                Channel = 0;

                // The structure is only a template of the right size, since getsockname overwrites
                // it with the socket's local address.
                int AddrLen = Marshal.SizeOf(typeof(SOCKADDR_BTH));
                SOCKADDR_BTH Addr = new SOCKADDR_BTH();
                Addr.addressFamily = AF_BTH;
                Addr.btAddr = 0;
                Addr.serviceClassId = Service;

                // expand memory for address
                IntPtr ParamP = wclHelpers.AllocHGlobal(AddrLen);
                if (ParamP == IntPtr.Zero)
                    return wclErrors.WCL_E_OUT_OF_MEMORY;

                int Res = 0;
                Marshal.StructureToPtr(Addr, ParamP, false);
                // On failure the Win32 error is decoded and no record is built, and Channel stays
                // 0.
                if (wclWinSock.getsockname(FSocket, ParamP, ref AddrLen) != 0)
                {
                    Res = wclDecodeMicrosoftError((uint)Marshal.GetLastWin32Error());
                    Marshal.FreeHGlobal(ParamP);
                }
                else
                {
                    Addr = (SOCKADDR_BTH) Marshal.PtrToStructure(ParamP,
                        typeof(SOCKADDR_BTH));

                    // A port of 0 is reported as BT_PORT_ANY, and otherwise the assigned port is
                    // used as the channel.
                    if (Addr.port == 0)
                        Channel = BT_PORT_ANY;
                    else
                        Channel = Addr.port;

                    Marshal.FreeHGlobal(ParamP);

                    UInt16[] Values;
                    soldeTixSdpProfile[] Profiles;
                    byte[] Remote;
                    UInt32 CodService;
                    // Values supplies 16-bit entries, Profiles supplies Uuid and Version pairs,
                    // Remote supplies single bytes, and CodService goes into fCodService. Null
                    // arrays count as zero entries below.
                    DoGetSdpAttributes(out Values, out Profiles, out Remote, out CodService);

                    // set service
                    Byte[] Protocol = null;
                    // An empty ServiceName leaves Protocol null, so only the name header is
                    // written with a length of 0.
                    if (ServiceName != "")
                        Protocol = System.Text.Encoding.UTF8.GetBytes(ServiceName);

                    int ProtocolLen = 0;
                    if (Protocol != null) ProtocolLen = Protocol.Length;

                    int AttrLen = 0;
                    if (Values != null) AttrLen = Values.Length;

                    int PNum = 0;
                    if (Profiles != null) PNum = Profiles.Length;

                    int PortsLen = 0;
                    if (Remote != null) PortsLen = Remote.Length;

                    // calculate record length
                    int Len = 0x3E;
                    // The 0x3E base counts exactly the fixed bytes written below: 49 up to the
                    // channel byte, 8 for the block after the Values entries, and 5 for the name
                    // header, which makes 62. Each Values entry adds 5 bytes, the optional profile
                    // and port blocks each add a 5-byte header plus 8 or 2 bytes per entry, and
                    // the name adds its UTF-8 length. For example, a 3-byte name with 2 Values
                    // gives 62 + 3 + 10 = 75.
                    Len += ProtocolLen;
                    Len += AttrLen * 5;
                    if (PNum > 0)
                        Len += 5 + PNum * 8;
                    if (PortsLen > 0)
                        Len += 5 + PortsLen * 2;

                    Byte[] ServiceData;
                    try
                    {
                        ServiceData = new byte[Len];
                    }
                    catch
                    {
                        ServiceData = null;
                    }

                    if (ServiceData == null)
                        return wclErrors.WCL_E_OUT_OF_MEMORY;
                    
                    int Index = 0;
                    ServiceData[Index++] = 0x35;
                    // The second byte is the length of everything after this 2-byte header, kept
                    // to one byte, so Len 75 gives 73.
                    ServiceData[Index++] = (byte)((Len - 2) & 0xFF);

                    ServiceData[Index++] = 0x09;
                    ServiceData[Index++] = 0x00;
                    ServiceData[Index++] = 0x00;

                    ServiceData[Index++] = 0x0A;
                    ServiceData[Index++] = 0x00;
                    ServiceData[Index++] = 0x00;
                    ServiceData[Index++] = 0x00;
                    ServiceData[Index++] = 0x00;

                    // Guid.ToByteArray stores the first three fields little-endian. Bytes 0-3, 4-5
                    // and 6-7 are therefore written reversed below, giving big-endian order, while
                    // bytes 8-15 are copied as they are.
                    byte[] Buff = Service.ToByteArray();
                    ServiceData[Index++] = 0x09;
                    ServiceData[Index++] = 0x00;
                    ServiceData[Index++] = 0x01;

                    ServiceData[Index++] = 0x35;
                    // The 17 covers the one byte that follows plus the 16 GUID bytes.
                    ServiceData[Index++] = 0x11; // 17
                    ServiceData[Index++] = 0x1C;

                    ServiceData[Index++] = Buff[3];
                    ServiceData[Index++] = Buff[2];
                    ServiceData[Index++] = Buff[1];
                    ServiceData[Index++] = Buff[0];
                    ServiceData[Index++] = Buff[5];
                    ServiceData[Index++] = Buff[4];
                    ServiceData[Index++] = Buff[7];
                    ServiceData[Index++] = Buff[6];
                    ServiceData[Index++] = Buff[8];
                    ServiceData[Index++] = Buff[9];
                    ServiceData[Index++] = Buff[10];
                    ServiceData[Index++] = Buff[11];
                    ServiceData[Index++] = Buff[12];
                    ServiceData[Index++] = Buff[13];
                    ServiceData[Index++] = Buff[14];
                    ServiceData[Index++] = Buff[15];

                    ServiceData[Index++] = 0x09;
                    ServiceData[Index++] = 0x00;
                    ServiceData[Index++] = 0x04;

                    ServiceData[Index++] = 0x35;
                    // 12 is the number of fixed bytes that follow (2+3+2+3+2), and each Values
                    // entry adds 5. With 2 Values this byte is 22.
                    ServiceData[Index++] = (byte)(0x0c + 5 * AttrLen);

                    ServiceData[Index++] = 0x35;
                    ServiceData[Index++] = 0x03;  // 3

                    ServiceData[Index++] = 0x19;
                    ServiceData[Index++] = wclCommon.wclHelpers.HiByte(0x0100);
                    ServiceData[Index++] = wclCommon.wclHelpers.LoByte(0x0100);

                    ServiceData[Index++] = 0x35;
                    ServiceData[Index++] = 0x05; // 5

                    ServiceData[Index++] = 0x19;
                    ServiceData[Index++] = wclCommon.wclHelpers.HiByte(0x0003);
                    ServiceData[Index++] = wclCommon.wclHelpers.LoByte(0x0003);

                    ServiceData[Index++] = 0x08;
                    // The channel is written as a single byte, so only its low 8 bits are kept.
                    ServiceData[Index++] = (byte)Channel;

                    int I;
                    // Each Values entry takes 5 bytes at Index + I*5, written as 0x35, 0x03, 0x19
                    // and then the value's high and low bytes. Index is advanced past all entries
                    // only after the loop.
                    for (I = 0; I < AttrLen; I++)
                    {
                        ServiceData[Index + I * 5] = 0x35;
                        ServiceData[Index + I * 5 + 1] = 0x03;
                        ServiceData[Index + I * 5 + 2] = 0x19;

                        ServiceData[Index + I * 5 + 3] = wclHelpers.HiByte(Values[I]);
                        ServiceData[Index + I * 5 + 4] = wclHelpers.LoByte(Values[I]);
                    }

                    Index += AttrLen * 5;

                    ServiceData[Index++] = 0x09;
                    ServiceData[Index++] = 0x00;
                    ServiceData[Index++] = 0x05;
                    ServiceData[Index++] = 0x35;
                    ServiceData[Index++] = 0x03;
                    ServiceData[Index++] = 0x19;
                    ServiceData[Index++] = wclHelpers.HiByte(0x1002);
                    ServiceData[Index++] = wclHelpers.LoByte(0x1002);

                    // The profile block is written only when there are profiles. Its length byte
                    // is PNum*8, so 3 profiles give 24, and each entry holds a Uuid and a Version,
                    // both high byte first.
                    if (PNum > 0)
                    {
                        ServiceData[Index++] = 0x09;
                        ServiceData[Index++] = 0x00;
                        ServiceData[Index++] = 0x09;
                        ServiceData[Index++] = 0x35;
                        ServiceData[Index++] = (byte)(PNum * 8);

                        for (I = 0; I < PNum; I++)
                        {
                            ServiceData[Index + I * 8] = 0x35;
                            ServiceData[Index + I * 8 + 1] = 0x06;
                            ServiceData[Index + I * 8 + 2] = 0x19;
                            ServiceData[Index + I * 8 + 3] = wclHelpers.HiByte(Profiles[I].Uuid);
                            ServiceData[Index + I * 8 + 4] = wclHelpers.LoByte(Profiles[I].Uuid);

                            ServiceData[Index + I * 8 + 5] = 0x09;
                            ServiceData[Index + I * 8 + 6] = wclHelpers.HiByte(Profiles[I].Version);
                            ServiceData[Index + I * 8 + 7] = wclHelpers.LoByte(Profiles[I].Version);
                        }

                        Index += PNum * 8;
                    }

                    // This writes the name header: three fixed bytes, 0x25, and a one-byte length,
                    // followed by the UTF-8 bytes of ServiceName.
                    ServiceData[Index++] = 0x09;
                    ServiceData[Index++] = 0x01;
                    ServiceData[Index++] = 0x00;
                    ServiceData[Index++] = 0x25;
                    ServiceData[Index++] = (byte)ProtocolLen;

                    for (I = 0; I < ProtocolLen; I++)
                        ServiceData[Index + I] = Protocol[I];

                    Index += ProtocolLen;

                    // The port block is optional. Each Remote byte is written after a 0x08 byte,
                    // so 4 ports give a length byte of 8 and 8 bytes of entries.
                    if (PortsLen > 0)
                    {
                        ServiceData[Index++] = 0x09;
                        ServiceData[Index++] = 0x03;
                        ServiceData[Index++] = 0x03;
                        ServiceData[Index++] = 0x35;
                        ServiceData[Index++] = (byte)(PortsLen * 2);

                        for (I = 0; I < PortsLen; I++)
                        {
                            ServiceData[Index + I * 2] = 0x08;
                            ServiceData[Index + I * 2 + 1] = Remote[I];
                        }
                    }

                    // The blob is the marshaled BTH_SET_SERVICE size plus Len minus one. The
                    // record bytes are copied in place at the pRecord offset, so the buffer must
                    // reach past the end of the structure.
                    uint ULLength = (uint)(Len +
                        Marshal.SizeOf(typeof(BTH_SET_SERVICE)) - 1);
                    IntPtr Bss = wclHelpers.AllocHGlobal((int)ULLength);
                    if (Bss == IntPtr.Zero)
                        return wclErrors.WCL_E_OUT_OF_MEMORY;

                    // The SDP version and the record handle live in separate allocations whose
                    // pointers are stored inside the blob. DeleteServiceRecord finds and frees
                    // them through those pointers.
                    IntPtr SdpVersion = wclHelpers.AllocHGlobal(4);
                    if (SdpVersion == IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(Bss);
                        return wclErrors.WCL_E_OUT_OF_MEMORY;
                    }

                    IntPtr RecordHandle = wclHelpers.AllocHGlobal(IntPtr.Size);
                    if (RecordHandle == IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(SdpVersion);
                        Marshal.FreeHGlobal(Bss);
                        return wclErrors.WCL_E_OUT_OF_MEMORY;
                    }

                    // sets data
                    Marshal.WriteInt32(SdpVersion, 1);
                    // The record handle starts as IntPtr.Zero.
                    Marshal.WriteIntPtr(RecordHandle, IntPtr.Zero);

                    Type T = typeof(BTH_SET_SERVICE);
                    // Field offsets are taken with Marshal.OffsetOf, so the writes follow the
                    // marshaled layout of BTH_SET_SERVICE instead of hard-coded positions.
                    int Offset = Marshal.OffsetOf(T, "pSdpVersion").ToInt32();
                    Marshal.WriteIntPtr(Bss, Offset, SdpVersion);

                    Offset = Marshal.OffsetOf(T, "pRecordHandle").ToInt32();
                    Marshal.WriteIntPtr(Bss, Offset, RecordHandle);

                    Offset = Marshal.OffsetOf(T, "fCodService").ToInt32();
                    Marshal.WriteInt32(Bss, Offset, (Int32)CodService);

                    Offset = Marshal.OffsetOf(T, "ulRecordLength").ToInt32();
                    Marshal.WriteInt32(Bss, Offset, Len);

                    Offset = Marshal.OffsetOf(T, "pRecord").ToInt32();
                    // The record bytes are copied directly into the blob, starting at pRecord, and
                    // fill Len bytes from there.
                    IntPtr DataP = wclHelpers.IncPtr(Bss, Offset);
                    Marshal.Copy(ServiceData, 0, DataP, ServiceData.Length);

                    // blob
                    wclCommon.wclWinSock.BLOB BS = new wclCommon.wclWinSock.BLOB();
                    // cbSize covers the whole blob, structure and record together.
                    BS.cbSize = ULLength;
                    BS.pBlobData = Bss;

                    // set service
                    FServiceRecord = new wclCommon.wclWinSock.WSAQUERYSET();
                    // The query set names the Bluetooth namespace and points at the blob through
                    // lpBlob, which is the chain DeleteServiceRecord follows later.
                    FServiceRecord.dwSize = (uint)Marshal.SizeOf(typeof(wclCommon.wclWinSock.WSAQUERYSET));
                	FServiceRecord.dwNameSpace = wclCommon.wclWinSock.NS_BTH;
                    FServiceRecord.dwNumberOfCsAddrs = 1;
                    FServiceRecord.lpBlob = wclHelpers.AllocHGlobal(Marshal.SizeOf(typeof(wclCommon.wclWinSock.BLOB)));
                    if (FServiceRecord.lpBlob == IntPtr.Zero)
                        Res = wclErrors.WCL_E_OUT_OF_MEMORY;
                    else
                    {
                        Marshal.StructureToPtr(BS, FServiceRecord.lpBlob, false);

                        // adds service
                        Res = wclCommon.wclWinSock.WSASetService(ref FServiceRecord,
                            wclCommon.wclWinSock.WSAESETSERVICEOP.RNRSERVICE_REGISTER, 0);
                        // WSASetService signals failure with SOCKET_ERROR, which is mapped to a
                        // fixed code. Any other return counts as success and is normalised to 0.
                        if (Res == SOCKET_ERROR)
                            Res = 0x00050044;
                        else
                            Res = 0;

                        // On a failed registration every allocation is freed here: lpBlob first,
                        // then the handle, the version and the blob. After a successful one they
                        // all stay referenced from FServiceRecord.
                        if (Res != 0)
                            Marshal.FreeHGlobal(FServiceRecord.lpBlob);
                    }

                    if (Res != 0)
                    {
                        Marshal.FreeHGlobal(RecordHandle);
                        Marshal.FreeHGlobal(SdpVersion);
                        Marshal.FreeHGlobal(Bss);
                    }
                }

                return Res;
            }

            /// <summary>
            /// Unregisters the record held in FServiceRecord, then frees what AddServiceRecord
            /// allocated by following lpBlob to the BLOB, and its pBlobData to the BTH_SET_SERVICE
            /// pointers. Each pointer is checked for zero before it is freed.
            /// </summary>
            private void DeleteServiceRecord()
            {
                wclCommon.wclWinSock.WSASetService(ref FServiceRecord, 
                    wclCommon.wclWinSock.WSAESETSERVICEOP.RNRSERVICE_DELETE, 0);

                if (FServiceRecord.lpBlob != IntPtr.Zero)
                {
                    wclCommon.wclWinSock.BLOB BS = (wclCommon.wclWinSock.BLOB)Marshal.PtrToStructure(FServiceRecord.lpBlob, 
                        typeof(wclCommon.wclWinSock.BLOB));
                    if (BS.pBlobData != IntPtr.Zero)
                    {
                        // The structure is read back from the blob only to recover the two
                        // pointers stored in it. The record bytes after it are part of pBlobData
                        // and are freed together with it.
                        BTH_SET_SERVICE Bss = (BTH_SET_SERVICE)Marshal.PtrToStructure(BS.pBlobData,
                            typeof(BTH_SET_SERVICE));

                        if (Bss.pRecordHandle != IntPtr.Zero)
                            Marshal.FreeHGlobal(Bss.pRecordHandle);

                        if (Bss.pSdpVersion != IntPtr.Zero)
                            Marshal.FreeHGlobal(Bss.pSdpVersion);

                        Marshal.FreeHGlobal(BS.pBlobData);
                    }

                    // lpBlob is freed last because the reads above go through it.
                    Marshal.FreeHGlobal(FServiceRecord.lpBlob);
                }
            }
        }
    }
}
