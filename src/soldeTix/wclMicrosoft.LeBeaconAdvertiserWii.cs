/*
 * Bridges Windows Runtime Bluetooth LE advertising into this library's connection and message
 * model. A beacon watcher runs a WinRT advertisement watcher on its own thread. Its events handler
 * turns each received advertisement into information messages posted to the watcher's receiver,
 * then passes the advertisement to the frame processors. An advertiser connection runs a WinRT
 * publisher on its own thread, cycles through the configured advertisements and posts begin, end
 * and error messages, while a status handler signals when the publisher has halted. Both
 * connections use the same handshake: HalStart creates init and terminate events, starts the
 * thread and blocks until the thread stores its init result and signals; HalStop signals
 * termination and joins the thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using wclCommon;

namespace soldeTix
{
    internal static partial class wclMicrosoft
    {
        #region wclWinRtBleBeaconWatcherEventsHandler

        private partial class wclWinRtBleBeaconWatcherEventsHandler :
            IBluetoothLEAdvertisementReceivedEventHandler,
            IBluetoothLEAdvertisementWatcherStoppedEventHandler
        {
            /// <summary>
            /// Serves both the watcher's Received and Stopped callbacks: Received posts through
            /// FReceiver, and Stopped sets FEvent. Both arguments are required, and a null one
            /// raises wclECritical. The event belongs to the watcher thread, which closes it after
            /// removing this handler.
            /// </summary>
            public wclWinRtBleBeaconWatcherEventsHandler(wclMessageReceiver Receiver, ManualResetEvent Event)
            {
                if (Receiver == null)
                    throw new wclECritical("The Receiver parameter can not be null.");
                if (Event == null)
                    throw new wclECritical("The Event parameter can not be null.");
                FEvent = Event;
                FReceiver = Receiver;
            }

            /// <summary>
            /// Reads the address, signal strength, timestamp and advertisement in that order, and
            /// each read runs only if the previous one succeeded. With an advertisement in hand, it
            /// calls the raw-frame processor, posts a frame-information message, posts an
            /// extended-frame message for extended advertisements, and then calls the common,
            /// manufacturer and UUID frame processors, in that order. A null args object returns
            /// -1.
            /// </summary>
            int IBluetoothLEAdvertisementReceivedEventHandler.Invoke(IBluetoothLEAdvertisementWatcher Sender,
                IBluetoothLEAdvertisementReceivedEventArgs e)
            {
                if (e == null)
                    return -1;

                ulong addr = 0;
                short rssi = 0;
                wclWinRT.DateTime tm = default(wclWinRT.DateTime);
                IBluetoothLEAdvertisement advertisement = null;

                int Result = e.get_BluetoothAddress(out addr);
                if (wclHelpers.Succeeded(Result))
                    Result = e.get_RawSignalStrengthInDBm(out rssi);
                if (wclHelpers.Succeeded(Result))
                    Result = e.get_Timestamp(out tm);
                if (wclHelpers.Succeeded(Result))
                    Result = e.get_Advertisement(out advertisement);
                if (wclHelpers.Succeeded(Result))
                {
                    // A successful call that yields no advertisement object returns -1, and
                    // nothing is posted or processed.
                    if (advertisement == null)
                        return -1;

                    // The unsigned address is cast to long, and the dBm value is narrowed with
                    // Convert.ToSByte, which throws OverflowException outside -128..127. The same
                    // conversions are repeated for every consumer below.
                    ProcessRawFrame((long)addr, tm.UniversalTime, Convert.ToSByte(rssi), advertisement);

                    // The name stays empty when get_LocalName fails or returns a null HSTRING. A
                    // returned HSTRING is converted and then deleted, because the caller owns
                    // HSTRINGs received as out values.
                    string name = "";
                    IntPtr hname;
                    if (wclHelpers.Succeeded(advertisement.get_LocalName(out hname)) && hname != IntPtr.Zero)
                    {
                        name = wclWinRT.HStringToString(hname);
                        wclWinRT.DeleteHString(hname);
                    }

                    BluetoothLEAdvertisementType adv_type;
                    // A failing get_AdvertisementType, or a type outside the six mapped values,
                    // leaves atUnknown.
                    soldeTixLeAdvertisementType advt = soldeTixLeAdvertisementType.atUnknown;
                    if (wclHelpers.Succeeded(e.get_AdvertisementType(out adv_type)))
                    {
                        switch (adv_type)
                        {
                            case BluetoothLEAdvertisementType.BluetoothLEAdvertisementType_ConnectableUndirected:
                                advt = soldeTixLeAdvertisementType.atConnectableUndirected;
                                break;
                            case BluetoothLEAdvertisementType.BluetoothLEAdvertisementType_ConnectableDirected:
                                advt = soldeTixLeAdvertisementType.atConnectableDirected;
                                break;
                            case BluetoothLEAdvertisementType.BluetoothLEAdvertisementType_ScannableUndirected:
                                advt = soldeTixLeAdvertisementType.atScannableUndirected;
                                break;
                            case BluetoothLEAdvertisementType.BluetoothLEAdvertisementType_NonConnectableUndirected:
                                advt = soldeTixLeAdvertisementType.atNonConnectableUndirected;
                                break;
                            case BluetoothLEAdvertisementType.BluetoothLEAdvertisementType_ScanResponse:
                                advt = soldeTixLeAdvertisementType.atScanResponse;
                                break;
                            case BluetoothLEAdvertisementType.BluetoothLEAdvertisementType_Extended:
                                advt = soldeTixLeAdvertisementType.atExtended;
                                break;
                        }
                    }

                    soldeTixLeAdvertisementFlag flags = soldeTixLeAdvertisementFlag.afNone;
                    object flags_rt_ref;
                    // A failed read or a null reference leaves flags at afNone.
                    if (wclHelpers.Succeeded(advertisement.get_Flags(out flags_rt_ref)) && flags_rt_ref != null)
                    {
                        BluetoothLEAdvertisementFlags flags_rt = BluetoothLEAdvertisementFlags.BluetoothLEAdvertisementFlags_None;
                        bool fflag = true;
                        // is Received is IReference?
                        if (!flags_rt_ref.GetType().IsCOMObject)
                        {
                            // The value may arrive already unboxed as a managed enum. The direct
                            // cast is tried only for non-COM objects, and if it throws, fflag
                            // stays true so the IReference path below is used instead.
                            try
                            {
                                flags_rt = (BluetoothLEAdvertisementFlags)flags_rt_ref;
                                fflag = false;
                            }
                            catch
                            {
                                // ignore any error
                            }
                        }
                        // This path runs for a COM object or a failed cast. The value is read
                        // through get_Value, and flags_rt stays None unless get_Value writes it.
                        if (fflag)
                            (flags_rt_ref as IBluetoothLEAdvertisementFlagsReference).get_Value(out flags_rt);

                        // Each WinRT flag bit is copied to the matching library flag. For example,
                        // a raw value with general-discoverable and classic-not-supported set
                        // yields afGeneralDiscoverableMode | afClassicNotSupported.
                        if ((flags_rt & BluetoothLEAdvertisementFlags.BluetoothLEAdvertisementFlags_LimitedDiscoverableMode) != 0)
                            flags |= soldeTixLeAdvertisementFlag.afLimitedDiscoverableMode;
                        if ((flags_rt & BluetoothLEAdvertisementFlags.BluetoothLEAdvertisementFlags_GeneralDiscoverableMode) != 0)
                            flags |= soldeTixLeAdvertisementFlag.afGeneralDiscoverableMode;
                        if ((flags_rt & BluetoothLEAdvertisementFlags.BluetoothLEAdvertisementFlags_ClassicNotSupported) != 0)
                            flags |= soldeTixLeAdvertisementFlag.afClassicNotSupported;
                        if ((flags_rt & BluetoothLEAdvertisementFlags.BluetoothLEAdvertisementFlags_DualModeControllerCapable) != 0)
                            flags |= soldeTixLeAdvertisementFlag.afDualModeControllerCapable;
                        if ((flags_rt & BluetoothLEAdvertisementFlags.BluetoothLEAdvertisementFlags_DualModeHostCapable) != 0)
                            flags |= soldeTixLeAdvertisementFlag.afDualModeHostCapable;
                    }

                    // The message is posted only when the name, the flags or the type carries
                    // something. An advertisement with none of these still reaches the frame
                    // processors below.
                    if (name != "" || flags != soldeTixLeAdvertisementFlag.afNone || advt != soldeTixLeAdvertisementType.atUnknown)
                    {
                        soldeTixLeAdvertisementFrameInformationMessage msg = new soldeTixLeAdvertisementFrameInformationMessage(
                            soldeTixApi.baMicrosoft, (long)addr, tm.UniversalTime, Convert.ToSByte(rssi), name, advt, flags);

                        // fire the event
                        FReceiver.Post(msg, false);
                        // Here, as at every posting site in this document, the message is released
                        // right after Post.
                        msg.Release();
                    }

                    // Extended details are read only for advertisements mapped to atExtended,
                    // through the second args interface. The cast yields null when the object
                    // lacks that interface, and any exception from the cast is also treated as
                    // null.
                    if (advt == soldeTixLeAdvertisementType.atExtended)
                    {
                        IBluetoothLEAdvertisementReceivedEventArgs2 adv2;
                        try
                        {
                            adv2 = e as IBluetoothLEAdvertisementReceivedEventArgs2;
                        }
                        catch
                        {
                            adv2 = null;
                        }

                        if (adv2 != null)
                        {
                            BluetoothAddressType addr_type;
                            // An unreadable address type falls back to Unspecified before it is
                            // converted by wclMsConvertLeAddressType.
                            if (wclHelpers.Failed(adv2.get_BluetoothAddressType(out addr_type)))
                                addr_type = BluetoothAddressType.BluetoothAddressType_Unspecified;

                            // txrssi starts at -128 and keeps that value when the transmit power
                            // is absent or unreadable, so receivers see -128 in those cases.
                            sbyte txrssi = -128;
                            object itx;
                            if (wclHelpers.Succeeded(adv2.get_TransmitPowerLevelInDBm(out itx)) && itx != null)
                            {
                                bool fflag = true;
                                // This uses the same two-way unboxing as the flags. A managed
                                // value is converted directly. If it is out of range, the
                                // exception is swallowed and the IShortReference path is tried,
                                // which yields null for a managed object, so txrssi stays -128.
                                if (!itx.GetType().IsCOMObject)
                                {
                                    try
                                    {
                                        txrssi = Convert.ToSByte(itx);
                                        fflag = false;
                                    }
                                    catch
                                    {
                                        // ignore any error
                                    }
                                }
                                if (fflag)
                                {
                                    wclWinRT.IShortReference txref;
                                    try
                                    {
                                        txref = itx as wclWinRT.IShortReference;
                                    }
                                    catch
                                    {
                                        txref = null;
                                    }
                                    short tx;
                                    if (txref != null && wclHelpers.Succeeded(txref.get_Value(out tx)))
                                        txrssi = Convert.ToSByte(tx);
                                }
                            }

                            // Each of the five boolean properties sets its bit only when it reads
                            // successfully as true, so a failed read counts as false. For example,
                            // a connectable, scannable advertisement gives efConnectable |
                            // efScannable.
                            soldeTixLeExtendedFrameFlag ebits = 0;
                            bool ebit;
                            if (wclHelpers.Succeeded(adv2.get_IsAnonymous(out ebit)) && ebit)
                                ebits |= soldeTixLeExtendedFrameFlag.efAnonymous;

                            if (wclHelpers.Succeeded(adv2.get_IsConnectable(out ebit)) && ebit)
                                ebits |= soldeTixLeExtendedFrameFlag.efConnectable;

                            if (wclHelpers.Succeeded(adv2.get_IsScannable(out ebit)) && ebit)
                                ebits |= soldeTixLeExtendedFrameFlag.efScannable;

                            if (wclHelpers.Succeeded(adv2.get_IsDirected(out ebit)) && ebit)
                                ebits |= soldeTixLeExtendedFrameFlag.efDirected;

                            if (wclHelpers.Succeeded(adv2.get_IsScanResponse(out ebit)) && ebit)
                                ebits |= soldeTixLeExtendedFrameFlag.efScanResponse;

                            soldeTixLeAdvertisementExtFrameInformationMessage adv = new soldeTixLeAdvertisementExtFrameInformationMessage(
                                soldeTixApi.baMicrosoft, (long)addr, tm.UniversalTime, Convert.ToSByte(rssi),
                                wclMsConvertLeAddressType(addr_type), txrssi, ebits);
                            FReceiver.Post(adv, false);
                            adv.Release();
                        }
                    }

                    // These processors run for every received advertisement that has a non-null
                    // payload, whether or not a message was posted above.
                    ProcessCommonFrames((long)addr, tm.UniversalTime, Convert.ToSByte(rssi), advertisement);

                    ProcessManufacturerFrames((long)addr, tm.UniversalTime, Convert.ToSByte(rssi), advertisement);

                    ProcessUuidFrames((long)addr, tm.UniversalTime, Convert.ToSByte(rssi), advertisement);
                }
                // Returns the first failing HRESULT from the initial four reads, or the result of
                // get_Advertisement. Failures of the later optional reads don't change it.
                return Result;
            }

            /// <summary>
            /// Setting FEvent releases the watcher thread that waits in evt.WaitOne after a
            /// successful Stop.
            /// </summary>
            int IBluetoothLEAdvertisementWatcherStoppedEventHandler.Invoke(IBluetoothLEAdvertisementWatcher Sender,
                IBluetoothLEAdvertisementWatcherStoppedEventArgs e)
            {
                FEvent.Set();
                return 0;
            }
        }

        #endregion

        #region wclMicrosoftLeBeaconWatcher

        /// <summary>
        /// Runs a WinRT advertisement watcher on a dedicated thread, so that WinRT is loaded and
        /// unloaded, and the watcher created and torn down, on that one thread. HalStart and
        /// HalStop coordinate with the thread only through two Win32 events and FInitResult.
        /// </summary>
        private class wclMicrosoftLeBeaconWatcher : soldeTixLeBeaconWatcherConnection
        {
            /// <summary>
            /// Non-null only while a successfully started thread exists. HalStart uses it to refuse
            /// a second start, and HalStop uses it to refuse a stop without a start.
            /// </summary>
            private Thread FThread;
            /// <summary>
            /// The thread writes this before it signals FInitEvent, and HalStart reads it after the
            /// wait. 0 means the watcher is running.
            /// </summary>
            private int FInitResult;
            /// <summary>
            /// Exists only within HalStart: it is created before the thread starts and closed once
            /// the thread has reported.
            /// </summary>
            private IntPtr FInitEvent;
            /// <summary>
            /// HalStop signals this to make the thread stop the watcher and exit. It lives from a
            /// successful HalStart until HalStop.
            /// </summary>
            private IntPtr FTermEvent;

            public wclMicrosoftLeBeaconWatcher(soldeTixRadio Radio) : base(Radio)
            {
                FThread = null;
                FInitResult = 0;
                FInitEvent = IntPtr.Zero;
                FTermEvent = IntPtr.Zero;
            }

            /// <summary>
            /// Both events are manual-reset and created unsignalled. After starting the thread, the
            /// method blocks until the thread reports, then returns FInitResult. On failure it
            /// clears the thread reference and closes the terminate event, so a later HalStart can
            /// try again. Once created, the init event is closed before returning on every path.
            /// </summary>
            protected override int HalStart()
            {
                // The OS version is compared as an integer, and versions below 7 get the
                // unsupported error before any resource is created.
                if ((int)wclOsVersion.OsVersion < 7)
                    return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

                // An existing thread means the watcher is already started, so a second start is
                // refused.
                if (FThread != null)
                    return 331825;

                FInitEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
                if (FInitEvent == IntPtr.Zero)
                    return 327762;

                int Result;
                FTermEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
                if (FTermEvent == IntPtr.Zero)
                    Result = 327762;
                else
                {
                    FInitResult = 0;
                    try
                    {
                        FThread = new Thread(new ThreadStart(ThreadProc));
                    }
                    catch
                    {
                        FThread = null;
                    }

                    if (FThread == null)
                        Result = 331812;
                    else
                    {
                        FThread.Start();
                        // Blocks until ThreadProc signals. Each exit path of ThreadProc's setup
                        // signals FInitEvent once.
                        wclWinAPI.WaitForSingleObject(FInitEvent, BT_PORT_ANY);
                        if (FInitResult != 0)
                            FThread = null;
                        Result = FInitResult;
                    }

                    if (Result != 0)
                    {
                        wclWinAPI.CloseHandle(FTermEvent);
                        FTermEvent = IntPtr.Zero;
                    }
                }

                wclWinAPI.CloseHandle(FInitEvent);
                FInitEvent = IntPtr.Zero;
                return Result;
            }

            /// <summary>
            /// Needs a prior successful HalStart. It signals the thread and joins it, so the
            /// watcher is stopped and WinRT unloaded before the terminate event is closed and the
            /// init result is reset.
            /// </summary>
            protected override int HalStop()
            {
                if ((int)wclOsVersion.OsVersion < 7)
                    return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;

                if (FThread == null)
                    return 331826;

                // The signal must come before Join, because the thread is blocked on FTermEvent
                // and would never finish otherwise.
                wclWinAPI.SetEvent(FTermEvent);
                FThread.Join();
                FThread = null;

                wclWinAPI.CloseHandle(FTermEvent);
                FTermEvent = IntPtr.Zero;

                FInitResult = 0;

                return 0;
            }

            /// <summary>
            /// Each setup step runs only if the previous one succeeded. The first failure stores
            /// its own error in FInitResult and signals FInitEvent. On success it signals 0, waits
            /// for FTermEvent, stops the watcher, waits for the Stopped callback, and removes the
            /// handler registrations in reverse order. WinRT is unloaded on every path except a
            /// failed Load.
            /// </summary>
            private void ThreadProc()
            {
                FInitResult = wclWinRT.Load();
                if (FInitResult != 0)
                {
                    wclWinAPI.SetEvent(FInitEvent);
                    return;
                }

                wclWinRT.IInspectable obj;
                // Any CreateInstance failure is reported as one fixed error instead of its own
                // result, while a Load failure is passed on unchanged.
                FInitResult = wclWinRT.CreateInstance(
                    BluetoothLEAdvertisementWatcherName, typeof(IBluetoothLEAdvertisementWatcher).GUID, out obj);

                if (FInitResult != 0)
                {
                    FInitResult = 331809;
                    wclWinAPI.SetEvent(FInitEvent);
                }
                else
                {
                    IBluetoothLEAdvertisementWatcher watcher = obj as IBluetoothLEAdvertisementWatcher;
                    BluetoothLEScanningMode scan_mode;
                    // Only smActive selects active scanning; any other mode value selects passive
                    // scanning.
                    if (ScanningMode == soldeTixLeScanningMode.smActive)
                        scan_mode = BluetoothLEScanningMode.BluetoothLEScanningMode_Active;
                    else
                        scan_mode = BluetoothLEScanningMode.BluetoothLEScanningMode_Passive;

                    if (wclHelpers.Failed(watcher.put_ScanningMode(scan_mode)))
                    {
                        FInitResult = 331810;
                        wclWinAPI.SetEvent(FInitEvent);
                    }
                    else
                    {
                        ManualResetEvent evt;
                        try
                        {
                            // The handler's Stopped callback sets this event. The thread waits on
                            // it after Stop, so the handlers are not removed, and the event is not
                            // closed, while the watcher may still call back.
                            evt = new ManualResetEvent(false);
                        }
                        catch
                        {
                            evt = null;
                        }

                        if (evt == null)
                        {
                            FInitResult = 331959;
                            wclWinAPI.SetEvent(FInitEvent);
                        }
                        else
                        {
                            wclWinRT.EventRegistrationToken rec_token;
                            // One handler object is registered for both Received and Stopped.
                            wclWinRtBleBeaconWatcherEventsHandler rec = new wclWinRtBleBeaconWatcherEventsHandler(Receiver, evt);

                            if (wclHelpers.Failed(watcher.add_Received(rec, out rec_token)))
                            {
                                FInitResult = 331813;
                                wclWinAPI.SetEvent(FInitEvent);
                            }
                            else
                            {
                                wclWinRT.EventRegistrationToken stop_token;
                                if (wclHelpers.Failed(watcher.add_Stopped(rec, out stop_token)))
                                {
                                    FInitResult = 331813;
                                    wclWinAPI.SetEvent(FInitEvent);
                                }
                                else
                                {
                                    // When the watcher exposes the second interface, extended
                                    // advertisements are allowed. The result of that call isn't
                                    // checked, so a failure just leaves them off.
                                    IBluetoothLEAdvertisementWatcher2 watcher2;
                                    try
                                    {
                                        watcher2 = watcher as IBluetoothLEAdvertisementWatcher2;
                                    }
                                    catch
                                    {
                                        watcher2 = null;
                                    }
                                    if (watcher2 != null)
                                        watcher2.put_AllowExtendedAdvertisements(true);

                                    if (wclHelpers.Failed(watcher.Start()))
                                    {
                                        FInitResult = 331811;
                                        wclWinAPI.SetEvent(FInitEvent);
                                    }
                                    else
                                    {
                                        FInitResult = 0;
                                        wclWinAPI.SetEvent(FInitEvent);

                                        // Blocks until HalStop signals. The thread waits for the
                                        // Stopped callback only when Stop succeeds.
                                        wclWinAPI.WaitForSingleObject(FTermEvent, BT_PORT_ANY);
                                        if (wclHelpers.Succeeded(watcher.Stop()))
                                            evt.WaitOne();
                                    }

                                    // Each registration is removed only if its add succeeded, in
                                    // reverse order of adding, and evt is closed after both are
                                    // removed.
                                    watcher.remove_Stopped(stop_token);
                                }

                                watcher.remove_Received(rec_token);
                            }

                            evt.Close();
                        }
                    }
                }

                // Pairs with the successful Load at the top of the method.
                wclWinRT.Unload();
            }
        }

        #endregion

        #region wclBleAdvertisementPublisherEventHandler

        /// <summary>
        /// COM-visible with no class interface, so that the runtime sees only the status-changed
        /// handler interface when the publisher calls back.
        /// </summary>
        [ComVisible(true)]
        [ClassInterface(ClassInterfaceType.None)]
        [ComDefaultInterface(typeof(IBluetoothLEAdvertisementPublisherStatusChangedEventHandler))]
        private class wclBleAdvertisementPublisherEventHandler : IBluetoothLEAdvertisementPublisherStatusChangedEventHandler
        {
            private ManualResetEvent FEvent;

            /// <summary>
            /// The event is required; null raises wclECritical.
            /// </summary>
            public wclBleAdvertisementPublisherEventHandler(ManualResetEvent Event)
            {
                if (Event == null)
                    throw new wclECritical("The Event parameter can not be null.");
                FEvent = Event;
            }

            // IBluetoothLEAdvertisementPublisherStatusChangedEventHandler
            public int Invoke(IBluetoothLEAdvertisementPublisher sender,
                IBluetoothLEAdvertisementPublisherStatusChangedEventArgs e)
            {
                // Sets FEvent only for the Stopped or Aborted status, so a thread waiting after
                // Stop wakes only once the publisher has halted. A failed get_Status is returned
                // to the caller without signalling.
                BluetoothLEAdvertisementPublisherStatus status;
                int Result = e.get_Status(out status);
                if (wclHelpers.Succeeded(Result))
                {
                    if (status == BluetoothLEAdvertisementPublisherStatus.BluetoothLEAdvertisementPublisherStatus_Stopped ||
                        status == BluetoothLEAdvertisementPublisherStatus.BluetoothLEAdvertisementPublisherStatus_Aborted)
                    {
                        FEvent.Set();
                    }
                }
                return Result;
            }
        }

        #endregion

        #region wclMicrosoftBluetoothLeAdvertiserConnection

        /// <summary>
        /// Broadcasts the configured advertisements in rotation through a WinRT publisher that runs
        /// on a dedicated thread until HalStop.
        /// </summary>
        private class wclMicrosoftBluetoothLeAdvertiserConnection : soldeTixLeAdvertiserConnection
        {
            /// <summary>
            /// Uses the same start/stop handshake as the watcher, except that the init event stays
            /// open after a successful start and HalStop closes it.
            /// </summary>
            private Thread FThread;
            private IntPtr FThreadInitEvent;
            private int FThreadInitResult;
            private IntPtr FThreadTerminateEvent;

            public wclMicrosoftBluetoothLeAdvertiserConnection(soldeTixRadio Radio) : base(Radio)
            {
                FThread = null;
                FThreadInitEvent = IntPtr.Zero;
                FThreadInitResult = 0;
                FThreadTerminateEvent = IntPtr.Zero;
            }

            /// <summary>
            /// Follows the watcher's HalStart without the OS check. It creates both manual-reset
            /// events, starts the thread, blocks for its report and returns FThreadInitResult. On
            /// failure both events are closed and FThread is cleared; on success both events stay
            /// open for HalStop.
            /// </summary>
            protected override int HalStart()
            {
                if (FThread != null)
                    return 331827;

                FThreadInitEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
                if (FThreadInitEvent == IntPtr.Zero)
                    return 331829;

                int Result;
                FThreadTerminateEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
                if (FThreadTerminateEvent == IntPtr.Zero)
                    Result = 331830;
                else
                {
                    FThreadInitResult = 0;
                    try
                    {
                        FThread = new Thread(new ThreadStart(ThreadProc));
                    }
                    catch
                    {
                        FThread = null;
                    }

                    if (FThread == null)
                        Result = 331831;
                    else
                    {
                        FThread.Start();
                        // ThreadProc signals FThreadInitEvent once, whether setup succeeded or
                        // failed, before it enters the advertising loop.
                        wclWinAPI.WaitForSingleObject(FThreadInitEvent, BT_PORT_ANY);
                        Result = FThreadInitResult;
                        if (Result != 0)
                            FThread = null;
                    }

                    if (Result != 0)
                    {
                        wclWinAPI.CloseHandle(FThreadTerminateEvent);
                        FThreadTerminateEvent = IntPtr.Zero;
                    }
                }

                if (Result != 0)
                {
                    wclWinAPI.CloseHandle(FThreadInitEvent);
                    FThreadInitEvent = IntPtr.Zero;
                }
                return Result;
            }

            /// <summary>
            /// Replaces the advertisement's manufacturer data and data sections with the frames of
            /// Adv, and reports whether anything was added. A frame with DataType 255, the
            /// manufacturer-specific AD type, becomes a manufacturer entry keyed by CompanyId. Any
            /// other type becomes a data section of that type, and frames with no data are skipped.
            /// Example: frames {255, 4 bytes}, {0x09, 0 bytes} and {0x16, 3 bytes} give one entry
            /// and one section, so total is 2 and the result is true.
            /// </summary>
            private bool InitAdvertisement(soldeTixLeAdvertisement Adv, IBluetoothLEAdvertisement Advertisement)
            {
                soldeTixLeAdvertisementFrame[] frms;
                Adv.GetFrames(out frms);
                // No frames means nothing to publish, so false is returned before the live
                // advertisement is touched.
                if (frms == null || frms.Length == 0)
                    return false;

                IBluetoothLEManufacturerDataVector md;
                if (wclHelpers.Failed(Advertisement.get_ManufacturerData(out md)))
                    return false;

                uint cnt = 0;
                uint total = 0;

                // Clearing first keeps entries from the previous advertisement in the rotation
                // from carrying over into this one.
                md.Clear();
                IBluetoothLEAdvertisementDataSectionVector ds;
                if (wclHelpers.Succeeded(Advertisement.get_DataSections(out ds)))
                {
                    ds.Clear();
                    wclWinRT.IInspectable iobj;
                    // Frames are added only when both factories activate. If either fails, the
                    // vectors stay cleared and the totals below decide the result.
                    if (wclHelpers.Succeeded(wclWinRT.ActivateFactory(BluetoothLEManufacturerDataName,
                        typeof(IBluetoothLEManufacturerDataFactory).GUID, out iobj)))
                    {
                        IBluetoothLEManufacturerDataFactory factory1 = iobj as IBluetoothLEManufacturerDataFactory;
                        iobj = null;
                        if (wclHelpers.Succeeded(wclWinRT.ActivateFactory(BluetoothLEAdvertisementDataSectionName,
                            typeof(IBluetoothLEAdvertisementDataSectionFactory).GUID, out iobj)))
                        {
                            IBluetoothLEAdvertisementDataSectionFactory factory2 = iobj as IBluetoothLEAdvertisementDataSectionFactory;
                            iobj = null;

                            foreach (soldeTixLeAdvertisementFrame frm in frms)
                            {
                                if (frm.Data == null || frm.Data.Length == 0)
                                    continue;

                                // Each frame's bytes go through a fresh DataWriter and
                                // DetachBuffer to produce the IBuffer that the factories take. A
                                // failing step drops only that frame.
                                if (wclHelpers.Succeeded(wclWinRT.CreateInstance("Windows.Storage.Streams.DataWriter",
                                    typeof(wclWinRT.IDataWriter).GUID, out iobj)))
                                {
                                    wclWinRT.IDataWriter dw = iobj as wclWinRT.IDataWriter;
                                    iobj = null;
                                    wclWinRT.IBuffer buffer;
                                    if (wclHelpers.Succeeded(dw.WriteBytes((uint)frm.Data.Length, frm.Data)) &&
                                        wclHelpers.Succeeded(dw.DetachBuffer(out buffer)))
                                    {
                                        if (frm.DataType == 255)
                                        {
                                            IBluetoothLEManufacturerData man;
                                            if (wclHelpers.Succeeded(factory1.Create(frm.CompanyId, buffer, out man)))
                                                md.Append(man);
                                        }
                                        else
                                        {
                                            IBluetoothLEAdvertisementDataSection sect;
                                            if (wclHelpers.Succeeded(factory2.Create(frm.DataType, buffer, out sect)))
                                                ds.Append(sect);
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // total adds up the sizes of both vectors. If get_DataSections failed, only
                    // the manufacturer data counts, and that is empty too, because nothing was
                    // appended after the clear.
                    if (wclHelpers.Succeeded(ds.get_Size(out cnt)))
                        total += cnt;
                }

                if (wclHelpers.Succeeded(md.get_Size(out cnt)))
                    total += cnt;

                // A false result makes the caller post an error for this index and move on without
                // starting the publisher.
                return total != 0;
            }

            /// <summary>
            /// Needs a thread from a successful HalStart. It signals termination and joins, so the
            /// publisher is stopped and WinRT unloaded, then closes both events that HalStart left
            /// open.
            /// </summary>
            protected override int HalStop()
            {
                if (FThread == null)
                    return 331828;

                wclWinAPI.SetEvent(FThreadTerminateEvent);

                FThread.Join();

                FThread = null;
                wclWinAPI.CloseHandle(FThreadInitEvent);
                FThreadInitEvent = IntPtr.Zero;
                wclWinAPI.CloseHandle(FThreadTerminateEvent);
                FThreadTerminateEvent = IntPtr.Zero;
                return 0;
            }

            /// <summary>
            /// The first phase builds the publisher and reports through FThreadInitEvent. The
            /// second phase runs only on success and loops over Advertisements until
            /// FThreadTerminateEvent is set. The status handler sets evt when the publisher stops
            /// or aborts, and after every successful Stop the thread waits on evt and then resets
            /// it.
            /// </summary>
            private void ThreadProc()
            {
                IBluetoothLEAdvertisementPublisher pub = null;
                wclWinRT.EventRegistrationToken evt_token = default(wclWinRT.EventRegistrationToken);
                IBluetoothLEAdvertisement adv = null;
                int res;

                ManualResetEvent evt;
                try
                {
                    evt = new ManualResetEvent(false);
                }
                catch
                {
                    evt = null;
                }

                if (evt == null)
                    FThreadInitResult = 331959;
                else
                {
                    FThreadInitResult = wclWinRT.Load();
                    if (FThreadInitResult == 0)
                    {
                        wclWinRT.IInspectable obj;
                        FThreadInitResult = wclWinRT.CreateInstance(
                            BluetoothLEAdvertisementPublisherName, typeof(IBluetoothLEAdvertisementPublisher).GUID, out obj);
                        if (FThreadInitResult == 0)
                        {
                            pub = obj as IBluetoothLEAdvertisementPublisher;
                            // Extended settings need the second publisher interface. Without it,
                            // setup fails with the same error used when a trial start rejects
                            // extended mode.
                            if (UseExtendedAdvertisement)
                            {
                                IBluetoothLEAdvertisementPublisher2 adv2;
                                try
                                {
                                    adv2 = pub as IBluetoothLEAdvertisementPublisher2;
                                }
                                catch
                                {
                                    adv2 = null;
                                }

                                if (adv2 == null)
                                    FThreadInitResult = 331970;
                                else
                                {
                                    wclWinRT.ShortReference iref = null;
                                    // A preference of -127 passes a null reference; any other
                                    // value is wrapped in a ShortReference. The settings are
                                    // applied in order, and the first failure maps to one error.
                                    if (PreferredTxRssi != -127)
                                        iref = new wclWinRT.ShortReference(PreferredTxRssi);
                                    res = adv2.put_PreferredTransmitPowerLevelInDBm(iref);
                                    if (wclHelpers.Succeeded(res))
                                        res = adv2.put_IsAnonymous(Anonymous);
                                    if (wclHelpers.Succeeded(res))
                                        res = adv2.put_IncludeTransmitPowerLevel(IncludeTxRssi);
                                    if (wclHelpers.Succeeded(res))
                                        res = adv2.put_UseExtendedAdvertisement(UseExtendedAdvertisement);
                                    if (wclHelpers.Failed(res))
                                        FThreadInitResult = 331971;
                                }
                            }

                            if (FThreadInitResult == 0)
                            {
                                wclBleAdvertisementPublisherEventHandler event_handler = new wclBleAdvertisementPublisherEventHandler(evt);

                                res = pub.add_StatusChanged(event_handler, out evt_token);
                                if (wclHelpers.Failed(res))
                                    FThreadInitResult = 331813;
                                else
                                {
                                    if (UseExtendedAdvertisement)
                                    {
                                        // A trial Start and Stop runs before success is reported.
                                        // One specific HRESULT from Start maps to the
                                        // extended-unsupported error, and other Start failures are
                                        // ignored here. After a successful Stop, the thread waits
                                        // for the stopped status and resets evt, so the loop
                                        // begins with evt unsignalled.
                                        res = pub.Start();
                                        if ((uint)res == 0x80070032)
                                            FThreadInitResult = 331970;
                                        else if (wclHelpers.Succeeded(res) && wclHelpers.Succeeded(pub.Stop()))
                                        {
                                            evt.WaitOne();
                                            evt.Reset();
                                        }
                                    }

                                    if (FThreadInitResult == 0)
                                    {
                                        // The publisher's own advertisement object is kept, and
                                        // InitAdvertisement refills it for each item in the
                                        // rotation.
                                        res = pub.get_Advertisement(out adv);
                                        if (wclHelpers.Failed(res))
                                            FThreadInitResult = 331833;
                                    }

                                    // On a failure after the handler was added, the handler is
                                    // removed so nothing stays registered when WinRT is unloaded
                                    // below.
                                    if (FThreadInitResult != 0)
                                        pub.remove_StatusChanged(evt_token);
                                }
                            }
                        }

                        if (FThreadInitResult != 0)
                            wclWinRT.Unload();
                    }
                }

                // Releases HalStart on every path. After a failure, HalStart closes this event,
                // and the thread doesn't use it again.
                wclWinAPI.SetEvent(FThreadInitEvent);

                if (FThreadInitResult == 0)
                {
                    int I = 0;
                    while (true)
                    {
                        if (!InitAdvertisement(Advertisements[I], adv))
                            res = 331963;
                        else
                        {
                            res = pub.Start();
                            if (wclHelpers.Succeeded(res))
                                res = 0;
                            else
                            {
                                // Two specific HRESULTs map to their own errors. The one used for
                                // extended-unsupported maps to the extended error only when
                                // extended mode is on, and to the general error otherwise. Every
                                // other failure gets the general error.
                                switch ((uint)res)
                                {
                                    case 0x80070005:
                                        res = 331964;
                                        break;
                                    case 0x8007000D:
                                        res = 331965;
                                        break;
                                    case 0x80070032:
                                        if (UseExtendedAdvertisement)
                                            res = 331970;
                                        else
                                            res = 331944;
                                        break;
                                    default:
                                        res = 331944;
                                        break;
                                }
                            }
                        }

                        wclMessage msg;
                        if (res == 0)
                            msg = new soldeTixLeAdvertisingBeginMessage(soldeTixApi.baMicrosoft, I);
                        else
                            msg = new soldeTixLeAdvertisingErrorMessage(soldeTixApi.baMicrosoft, I, res);
                        Receiver.Post(msg, false);
                        msg.Release();

                        // After a successful start, the thread waits for the computed air time.
                        // After a failure, it waits zero time, which only polls for termination
                        // before moving to the next item.
                        uint wait_res;
                        if (res == 0)
                        {
                            // Air time in ms is (1000 + Interval × 0.625) × (Multiplier + 1), with
                            // Interval in 0.625 ms units. For example, Interval 160 and Multiplier
                            // 2 give (1000 + 100) × 3 = 3300 ms. HalStop's signal ends the wait
                            // early.
                            wait_res = wclWinAPI.WaitForSingleObject(FThreadTerminateEvent,
                                (uint)((1000d + Interval * 0.625) * (Multiplier + 1)));

                            // An end message follows only a successful start, so each posted begin
                            // is paired with an end, even when termination cut the period short.
                            msg = new soldeTixLeAdvertisingEndMessage(soldeTixApi.baMicrosoft, I);
                            Receiver.Post(msg, false);
                            msg.Release();
                        }
                        else
                            wait_res = wclWinAPI.WaitForSingleObject(FThreadTerminateEvent, 0u);

                        // The thread waits for the stopped status before the next
                        // InitAdvertisement, so the advertisement isn't refilled while the
                        // publisher may still be running.
                        if (res == 0 && wclHelpers.Succeeded(pub.Stop()))
                        {
                            evt.WaitOne();
                            evt.Reset();
                        }

                        // 258 is the Win32 wait-timeout result. Any other result, such as the
                        // terminate event being signalled, ends the loop.
                        if (wait_res != 258u)
                            break;

                        I++;
                        if (I == Advertisements.Count)
                            I = 0;
                    }

                    // This is cleanup for the success path; failure paths already removed the
                    // handler and unloaded WinRT during setup.
                    pub.remove_StatusChanged(evt_token);
                    wclWinRT.Unload();
                }

                // evt is null only when its creation failed.
                if (evt != null)
                    evt.Close();
            }
        }

        #endregion

        #region wclMicrosoftWiiRemoteClientConnection

        /// <summary>
        /// Adds only a constructor that passes the radio to the base HID Wii remote connection.
        /// </summary>
        private class wclMicrosoftWiiRemoteClientConnection : wclWiiRemoteHidClientConnection
        {
            public wclMicrosoftWiiRemoteClientConnection(soldeTixRadio Radio) : base(Radio)
            {
            }
        }

        #endregion
    }
}
