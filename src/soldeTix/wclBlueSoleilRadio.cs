/*
 * Registers and removes the native BlueSoleil callbacks that a radio object uses for pairing and
 * connection events, finds or creates the native handle for a remote device address, and
 * disconnects Classic and BLE links. The registration helpers store each callback delegate in a
 * field. The matching unregister helpers clear only the handlers whose field is non-null, so these
 * fields are the shared record of what is currently registered. The disconnect paths resolve a
 * handle, call the SDK, then signal a named Windows event tied to that handle. HalInitialize
 * starts a worker thread and blocks until it reports a result, and a message with id 28 joins the
 * pairing thread.
 */
using System;
using System.Threading;
using wclCommon;

namespace soldeTix
{
    internal static partial class wclBlueSoleil
    {
        private partial class wclBlueSoleilRadio : soldeTixRadio
        {
            /// <summary>
            /// Registers the pairing callbacks as a fixed chain: PIN request, user confirmation,
            /// passkey request, passkey notification, IO capability, OOB data, then authentication
            /// complete. Each step runs only when the previous one succeeded. On a failure, each
            /// nested block below unregisters one SDK callback by setting it with a null func,
            /// walking back out through the chain. Returns the decoded error, or success at once
            /// when the manager does not handle pairing.
            /// </summary>
            private Int32 RegisterRemoteDevicePairingCallbacks()
            {
                // When the manager does not handle pairing, nothing is registered.
                // UnregisterRemoteDevicePairingCallbacks checks the same flag, so it does nothing
                // in that case either.
                if (!Manager.HandlePairing)
                    return WCL_E_SUCCESS;

                // One struct is reused for every call, and type_ and func are overwritten before
                // each registration.
                BtSdkCallbackStru cb = new BtSdkCallbackStru();

                // The delegate is kept in a field so it stays referenced while the native side may
                // invoke it. The unregister method also reads this field to know the handler is
                // set.
                FPinRequestCb = wclBlueSoleilPinRequest;
                cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_PIN_REQUEST;
                cb.func = FPinRequestCb;
                // Each SDK call returns a BlueSoleil status, which is mapped here to a library
                // error code.
                Int32 err = wclBlueSoleil.wclDecodeBlueSoleilError(
                    Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK));
                // If setting fails, the same struct is sent again with the clear flag and that
                // result replaces err. The step therefore counts as successful whenever the clear
                // call succeeds.
                if (err != WCL_E_SUCCESS)
                {
                    err = wclBlueSoleil.wclDecodeBlueSoleilError(
                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_CLEAR_CALLBACK));
                }

                if (err == WCL_E_SUCCESS)
                {
                    FUserConfirmationRequestCb = wclBlueSoleilUserConfirmationRequest;
                    cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_USER_CONF_REQUEST;
                    cb.func = FUserConfirmationRequestCb;
                    err = wclBlueSoleil.wclDecodeBlueSoleilError(
                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK));
                    if (err != WCL_E_SUCCESS)
                    {
                        err = wclBlueSoleil.wclDecodeBlueSoleilError(
                            Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_CLEAR_CALLBACK));
                    }

                    // A failed user confirmation step is not fatal. err is reset to success, the
                    // remaining simple pairing callbacks are skipped, and the method returns
                    // success with only the PIN callback registered.
                    if (err != WCL_E_SUCCESS)
                    {
                        err = WCL_E_SUCCESS;
                        FUserConfirmationRequestCb = null;
                    } else
                    {
                        // Passkey request is reached only when user confirmation registered, and
                        // every later step is nested inside the one before it.
                        FPasskeyRequestCb = wclBlueSoleilPasskeyRequest;
                        cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_PASSKEY_REQUEST;
                        cb.func = FPasskeyRequestCb;
                        err = wclBlueSoleil.wclDecodeBlueSoleilError(
                            Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK));
                        if (err != WCL_E_SUCCESS)
                        {
                            err = wclBlueSoleil.wclDecodeBlueSoleilError(
                                Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_CLEAR_CALLBACK));
                        }

                        if (err == WCL_E_SUCCESS)
                        {
                            FPasskeyNotificationCb = wclBlueSoleilPasskeyNotification;
                            cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_PASSKEY_NOTIFICATION;
                            cb.func = FPasskeyNotificationCb;
                            err = wclBlueSoleil.wclDecodeBlueSoleilError(
                                Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK));
                            if (err != WCL_E_SUCCESS)
                            {
                                err = wclBlueSoleil.wclDecodeBlueSoleilError(
                                    Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_CLEAR_CALLBACK));
                            }

                            if (err == WCL_E_SUCCESS)
                            {
                                FIoCapabilityRequestCb = wclBlueSoleilIoCapabilityRequest;
                                cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_IO_CAPABILITY_REQ;
                                cb.func = FIoCapabilityRequestCb;
                                err = wclBlueSoleil.wclDecodeBlueSoleilError(
                                    Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK));
                                if (err != WCL_E_SUCCESS)
                                {
                                    err = wclBlueSoleil.wclDecodeBlueSoleilError(
                                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_CLEAR_CALLBACK));
                                }

                                if (err == WCL_E_SUCCESS)
                                {
                                    FOobDataRequestCb = wclBlueSoleilOobDataRequest;
                                    cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_OOB_DATA_REQUEST;
                                    cb.func = FOobDataRequestCb;
                                    err = wclBlueSoleil.wclDecodeBlueSoleilError(
                                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK));
                                    if (err != WCL_E_SUCCESS)
                                    {
                                        err = wclBlueSoleil.wclDecodeBlueSoleilError(
                                            Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_CLEAR_CALLBACK));
                                    }

                                    if (err == WCL_E_SUCCESS)
                                    {
                                        FAutheticationCompleteCb = wclBlueSoleilAutheticationComplete;
                                        cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_AUTHENTICATE_COMPLETE;
                                        cb.func = FAutheticationCompleteCb;
                                        err = wclBlueSoleil.wclDecodeBlueSoleilError(
                                            Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK));
                                        if (err != WCL_E_SUCCESS)
                                        {
                                            err = wclBlueSoleil.wclDecodeBlueSoleilError(
                                                Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_CLEAR_CALLBACK));
                                        }
                                        // From here outward, each failure block passes a callback
                                        // type with a null func and the set flag, which is how the
                                        // SDK drops a handler. The return value of these calls is
                                        // ignored, so err keeps the original failure.
                                        if (err != WCL_E_SUCCESS)
                                        {
                                            cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_OOB_DATA_REQUEST;
                                            cb.func = null;
                                            Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                                            FOobDataRequestCb = null;
                                        }
                                    }
                                    if (err != WCL_E_SUCCESS)
                                    {
                                        cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_IO_CAPABILITY_REQ;
                                        cb.func = null;
                                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                                        FIoCapabilityRequestCb = null;
                                    }
                                }
                                if (err != WCL_E_SUCCESS)
                                {
                                    cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_PASSKEY_NOTIFICATION;
                                    cb.func = null;
                                    Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                                    FIoCapabilityRequestCb = null;
                                }
                            }
                            if (err != WCL_E_SUCCESS)
                            {
                                cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_PASSKEY_REQUEST;
                                cb.func = null;
                                Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                                FPasskeyNotificationCb = null;
                            }
                        }
                        if (err != WCL_E_SUCCESS)
                        {
                            cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_USER_CONF_REQUEST;
                            cb.func = null;
                            Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                            FPasskeyRequestCb = null;
                        }
                    }
                    if (err != WCL_E_SUCCESS)
                    {
                        cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_PIN_REQUEST;
                        cb.func = null;
                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                        FUserConfirmationRequestCb = null;
                    }
                }
                // When the chain fails, the PIN field is dropped too, so a nonzero result leaves
                // no PIN handler recorded.
                if (err != WCL_E_SUCCESS)
                    FPinRequestCb = null;

                return err;
            }

            /// <summary>
            /// Registers connection and disconnection-complete handlers through the third-party
            /// registration call. If the second registration fails, the first is removed by
            /// registering the connection type with a null func. On error, neither handler stays
            /// set and both fields end up null.
            /// </summary>
            private Int32 RegisterConnectionCallbacks()
            {
                BtSdkCallbackStru cb = new BtSdkCallbackStru();

                FConnectionEventCb = wclBlueSoleilConnectionEvent;
                cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_CONNECTION_EVENT;
                cb.func = FConnectionEventCb;
                Int32 err = wclBlueSoleil.wclDecodeBlueSoleilError(
                    Btsdk_RegisterCallback4ThirdParty(ref cb));
                if (err == WCL_E_SUCCESS)
                {
                    FDisconnectionCompleteEventCb = wclBlueSoleilDisconnectionComplete;
                    cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_DISCONNECTION_COMPLETE_EVENT;
                    cb.func = FDisconnectionCompleteEventCb;
                    err = wclBlueSoleil.wclDecodeBlueSoleilError(
                        Btsdk_RegisterCallback4ThirdParty(ref cb));
                    if (err != WCL_E_SUCCESS)
                    {
                        FDisconnectionCompleteEventCb = null;
                        cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_CONNECTION_EVENT;
                        cb.func = null;
                        Btsdk_RegisterCallback4ThirdParty(ref cb);
                    }
                }
                if (err != WCL_E_SUCCESS)
                    FConnectionEventCb = null;

                return err;
            }

            /// <summary>
            /// Removes the inquiry result and inquiry complete handlers by registering their types
            /// with a null func. Only handlers whose field is non-null are touched, so calling this
            /// twice, or before registration, does nothing.
            /// </summary>
            private void UnregisterRemoteDeviceDiscoveringCallbacks()
            {
                BtSdkCallbackStru cb = new BtSdkCallbackStru();

                cb.func = null;
                if (FInquiryResultCb != null)
                {
                    cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_INQUIRY_RESULT;
                    Btsdk_RegisterCallback4ThirdParty(ref cb);
                    FInquiryResultCb = null;
                }

                if (FInqueryCompleteCb != null)
                {
                    cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_INQUIRY_COMPLETE;
                    Btsdk_RegisterCallback4ThirdParty(ref cb);
                    FInqueryCompleteCb = null;
                }
            }

            /// <summary>
            /// Undoes RegisterRemoteDevicePairingCallbacks by clearing each handler whose field is
            /// still set, starting with OOB data and authentication complete and ending with PIN
            /// request. It is skipped entirely when the manager does not handle pairing, which
            /// matches the early return in registration.
            /// </summary>
            private void UnregisterRemoteDevicePairingCallbacks()
            {
                if (Manager.HandlePairing)
                {
                    BtSdkCallbackStru cb = new BtSdkCallbackStru();

                    cb.func = null;
                    if (FOobDataRequestCb != null)
                    {
                        cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_OOB_DATA_REQUEST;
                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                        FOobDataRequestCb = null;
                    }

                    if (FAutheticationCompleteCb != null)
                    {
                        cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_AUTHENTICATE_COMPLETE;
                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                        FAutheticationCompleteCb = null;
                    }

                    if (FIoCapabilityRequestCb != null)
                    {
                        cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_IO_CAPABILITY_REQ;
                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                        FIoCapabilityRequestCb = null;
                    }

                    if (FPasskeyNotificationCb != null)
                    {
                        cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_PASSKEY_NOTIFICATION;
                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                        FPasskeyNotificationCb = null;
                    }

                    if (FPasskeyRequestCb != null)
                    {
                        cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_PASSKEY_REQUEST;
                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                        FPasskeyRequestCb = null;
                    }

                    if (FUserConfirmationRequestCb != null)
                    {
                        cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_SIMPLE_PAIRING_USER_CONF_REQUEST;
                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                        FUserConfirmationRequestCb = null;
                    }

                    if (FPinRequestCb != null)
                    {
                        cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_PIN_REQUEST;
                        Btsdk_RegisterCallbackEx(ref cb, (UInt32)BLUESOLEIL_CALLBACK.BTSDK_SET_CALLBACK);
                        FPinRequestCb = null;
                    }
                }
            }

            /// <summary>
            /// Clears the connection and disconnection-complete handlers recorded by
            /// RegisterConnectionCallbacks. SDK results are not checked, and each field is nulled
            /// once its clear call is made.
            /// </summary>
            private void UnregisterConnectionCallbacks()
            {
                BtSdkCallbackStru cb = new BtSdkCallbackStru();

                cb.func = null;
                if (FConnectionEventCb != null)
                {
                    cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_CONNECTION_EVENT;
                    Btsdk_RegisterCallback4ThirdParty(ref cb);
                    FConnectionEventCb = null;
                }

                if (FDisconnectionCompleteEventCb != null)
                {
                    cb.type_ = BT_SDK_CALLBACK_TYPE.BT_SDK_CALLBACK_TYPE_DISCONNECTION_COMPLETE_EVENT;
                    Btsdk_RegisterCallback4ThirdParty(ref cb);
                    FDisconnectionCompleteEventCb = null;
                }
            }

            /// <summary>
            /// Blocks the caller until the pairing thread ends, then drops the reference. With no
            /// thread, it returns immediately.
            /// </summary>
            private void ClosePairingThreadHandle()
            {
                if (FPairThread != null)
                {
                    FPairThread.Join();
                    FPairThread = null;
                }
            }

            /// <summary>
            /// Returns the SDK handle for a remote device address, or 0 when none can be obtained.
            /// It first scans the SDK's list of known remote devices and compares addresses. If
            /// nothing matches, it asks for a handle by address and, failing that, adds the device.
            /// An unknown address is therefore registered with the stack as a side effect.
            /// </summary>
            internal UInt32 GetDeviceHandle(Int64 Addr)
            {
                Boolean found = false;
                UInt32 res = 0;
                // get remote device handle
                UInt32 hdl = Btsdk_StartEnumRemoteDevice(0, 0);
                // A zero enumeration handle means the list could not be opened, and the lookup by
                // address below still runs.
                if (hdl != 0)
                {
                    res = Btsdk_EnumRemoteDevice(hdl, IntPtr.Zero);
                    // Enumeration returns 0 when the list is exhausted. After a full scan without
                    // a match, res is 0 and found stays false, which sends control to the fallback
                    // lookup.
                    while (res != 0)
                    {
                        // A fresh buffer is used per device. If reading an address fails, that
                        // device simply counts as a non-match rather than an error.
                        Byte[] btAddr = new Byte[WCL_BT_BLUESOLEIL_BD_ADDR_SIZE];
                        if ((Btsdk_GetRemoteDeviceAddress(res, btAddr) == 0) &&
                            (wclBlueSoleil.wclBtAddrToAddr(btAddr) == Addr))
                        {
                            found = true;
                            break;
                        }

                        res = Btsdk_EnumRemoteDevice(hdl, IntPtr.Zero);
                    }

                    // This is also reached after a match, because break only leaves the while
                    // loop, so the enumeration is ended in both cases.
                    Btsdk_EndEnumRemoteDevice(hdl);
                }

                if (!found)
                {
                    Byte[] btAddr = wclBlueSoleil.wclAddrToBtAddr(Addr);
                    res = Btsdk_GetRemoteDeviceHandle(btAddr);
                    if (res == 0)
                        res = Btsdk_AddRemoteDevice(btAddr);
                }

                return res;
            }

            /// <summary>
            /// Closes the GATT session for the device at Address, then wakes any waiter on the
            /// named GATT disconnect event for that device handle. Returns 0x00050024 when no
            /// device handle exists, and the decoded SDK error when closing the session fails.
            /// </summary>
            private Int32 RemoteDisconnectBle(Int64 Address)
            {
                UInt32 peer = GetDeviceHandle(Address);
                if (peer == 0)
                    return 0x00050024;

                UInt32 hdl = 1;
                Int32 err = wclBlueSoleil.wclDecodeBlueSoleilError(
                    Btsdk_GATTCloseSession(peer, hdl));
                if (err != WCL_E_SUCCESS)
                    return err;

                // The event name is the prefix followed by the decimal device handle; for example,
                // handle 7 gives the prefix plus "7". A waiter must create its event under the
                // same name to be signalled.
                String evName = WCL_BLUESOLEIL_DISCONNECT_GATT_CLIENT_EVENT + peer.ToString();
                IntPtr eventHandle = wclWinAPI.OpenEvent(0x001F0003, false, evName);
                // A missing event is not an error: nobody is waiting, and the method still reports
                // success.
                if (eventHandle != IntPtr.Zero)
                {
                    wclWinAPI.SetEvent(eventHandle);
                    wclWinAPI.CloseHandle(eventHandle);
                }

                return WCL_E_SUCCESS;
            }

            /// <summary>
            /// Walks the active connections until one belongs to Address, disconnects it and
            /// signals the matching named event. Returns 0x00050024 when no connection matches or
            /// enumeration cannot start, and 0x0005008B when the SDK call to disconnect returns
            /// nonzero.
            /// </summary>
            private Int32 RemoteDisconnectClassic(Int64 Address)
            {
                Int32 Result = 0x00050024;

                UInt32 hdl = Btsdk_StartEnumConnection();
                if (hdl != 0)
                {
                    UInt32 conn;
                    BtSdkConnectionPropertyStru property = new BtSdkConnectionPropertyStru();
                    Byte[] btAddr = new Byte[WCL_BT_BLUESOLEIL_BD_ADDR_SIZE];

                    // The do-while runs until enumeration returns 0. Only the first matching
                    // connection is handled, because both outcomes break out.
                    do
                    {
                        conn = Btsdk_EnumConnection(hdl, ref property);
                        if ((conn != 0) &&
                            (Btsdk_GetRemoteDeviceAddress(property.device_handle, btAddr) == 0) &&
                            (wclBlueSoleil.wclBtAddrToAddr(btAddr) == Address))
                        {
                            // On a failed disconnect, no event is signalled and the loop stops
                            // with the error.
                            if (Btsdk_Disconnect(conn) != 0)
                            {
                                Result = 0x0005008B;
                                break;
                            }

                            // Client-side waiters are keyed by connection handle. If no such event
                            // exists, the server-side name keyed by the service handle is tried
                            // instead.
                            String evName = WCL_BLUESOLEIL_DISCONNECT_CLIENT_EVENT + conn.ToString();
                            IntPtr eventHandle = wclWinAPI.OpenEvent(0x001F0003, false, evName);
                            if (eventHandle == IntPtr.Zero)
                            {
                                evName = WCL_BLUESOLEIL_DISCONNECT_SERVER_EVENT + property.service_handle.ToString();
                                eventHandle = wclWinAPI.OpenEvent(0x001F0003, false, evName);
                            }
                            if (eventHandle != IntPtr.Zero)
                            {
                                wclWinAPI.SetEvent(eventHandle);
                                wclWinAPI.CloseHandle(eventHandle);
                            }

                            Result = WCL_E_SUCCESS;
                            break;
                        }

                    } while (conn != 0);

                    // Reached after either break as well, so the connection enumeration is always
                    // closed once it was opened.
                    Btsdk_EndEnumConnection(hdl);
                }

                return Result;
            }

            /// <summary>
            /// Runs the base handling first. Only category 3 messages for this radio's Api are
            /// examined, and id 28 joins the pairing thread, which blocks message handling until
            /// that thread finishes.
            /// </summary>
            protected override void MessageReceived(wclMessage Message)
            {
                base.MessageReceived(Message);

                if ((Message.Category == 3) && 
                    ((soldeTixMessage)Message).Api == Api)
                {
                    soldeTixMessage msg = (soldeTixMessage)Message;
                    
                    switch (msg.Id)
                    {
                        case 28:
                            ClosePairingThreadHandle();
                            break;
                    }
                }
            }

            /// <summary>
            /// Creates two manual-reset events that start unsignalled, starts InitThread, and waits
            /// without timeout on FInitEvent. InitThread is expected to store FInitResult and then
            /// signal FInitEvent; if it never signals, this call never returns.
            /// </summary>
            protected override Int32 HalInitialize()
            {
                FInitEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
                // The error codes are 0x0005006A when an event cannot be created and 0x0005006B
                // when the thread object cannot be built.
                if (FInitEvent == IntPtr.Zero)
                    return 0x0005006A;

                FTerminateEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);

                Int32 Result;
                if (FTerminateEvent == IntPtr.Zero)
                    Result = 0x0005006A;
                else
                {
                    try
                    {
                        // The thread constructor may throw. Any exception becomes a null thread,
                        // which is reported as the thread error code below.
                        FInitThread = new Thread(InitThread);
                    } catch
                    {
                        FInitThread = null;
                    }
                    if (FInitThread == null)
                        Result = 0x0005006B;
                    else
                    {
                        FInitThread.Start();

                        // FInitResult is read only after this wait returns, so the worker must
                        // write it before signalling the event.
                        wclWinAPI.WaitForSingleObject(FInitEvent, WCL_INFINITE);

                        Result = FInitResult;
                        // On failure, the thread reference is dropped without joining.
                        if (Result != WCL_E_SUCCESS)
                            FInitThread = null;
                    }

                    // Cleanup on failure runs from the inside out: the terminate event is closed
                    // here, the init event below, and both fields are zeroed. On success, both
                    // events stay open.
                    if (Result != WCL_E_SUCCESS)
                    {
                        wclWinAPI.CloseHandle(FTerminateEvent);
                        FTerminateEvent = IntPtr.Zero;
                    }
                }

                if (Result != WCL_E_SUCCESS)
                {
                    wclWinAPI.CloseHandle(FInitEvent);
                    FInitEvent = IntPtr.Zero;
                }

                return Result;
            }
        }
    }
}
