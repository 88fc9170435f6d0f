/*
 * Wraps one Wii Remote connection created by a soldeTixRadio: it forwards the connection's events
 * to this component's subscribers and passes commands and property reads on to it. Connect asks
 * the radio for a connection object and subscribes one private handler per event on it. It then
 * starts the link to Address with Timeout and registers the result with the radio. Each private
 * Client handler calls Enter, invokes the matching protected virtual Do method, which raises the
 * public event, and calls Leave in a finally block. The connect-failure and disconnect handlers
 * clear FActive, remove the connection from its radio and drop FClient, so later commands return
 * 196609 and property reads fall back to defaults.
 */
using System;
using System.Threading;
using wclCommon;
using wclCommunication;

namespace soldeTix
{
    /// <summary>
    /// Address and Timeout can change only while FActive is false, and FClient holds at most one
    /// connection object at a time.
    /// </summary>
    public class wclWiiRemoteClient : soldeTixComponent
    {
        /// <summary>
        /// Set true only when the connection's own Connect call succeeds inside Connect, and set
        /// false by a failed connect notification or by any disconnect notification; it blocks a
        /// second Connect and blocks changes to Address and Timeout.
        /// </summary>
        private bool FActive;
        /// <summary>
        /// Device address handed to the connection's Connect; zero until assigned.
        /// </summary>
        private Int64 FAddress;
        /// <summary>
        /// Connect timeout handed to the connection; the setter keeps it non-zero.
        /// </summary>
        private UInt32 FTimeout;

        /// <summary>
        /// Connection object from Radio.CreateConnection; null before Connect, after a failed
        /// start, and after the connect or disconnect handlers drop it. Every command and property
        /// checks it for null first.
        /// </summary>
        private wclWiiRemoteClientConnection FClient;

        /// <summary>
        /// Relay pattern shared by all Client handlers: Enter before the Do call and Leave in
        /// finally, so Leave still runs if a subscriber throws.
        /// </summary>
        private void ClientAccelChanged(object Sender, wclWiiRemoteAccel Accel)
        {
            this.Enter();
            try
            {
                this.DoAccelChanged(Accel);
            }
            finally
            {
                this.Leave();
            }
        }

        private void ClientBalanceBoardChanged(object Sender, wclWiiRemoteBalanceBoard Board)
        {
            this.Enter();
            try
            {
                this.DoBalanceBoardChanged(Board);
            }
            finally
            {
                this.Leave();
            }
        }

        private void ClientButtonsChanged(object Sender, wclWiiRemoteButtons Buttons)
        {
            this.Enter();
            try
            {
                this.DoButtonsChanged(Buttons);
            }
            finally
            {
                this.Leave();
            }
        }

        private void ClientClassicControllerChanged(object Sender, wclWiiRemoteClassicController Controller)
        {
            this.Enter();
            try
            {
                this.DoClassicControllerChanged(Controller);
            }
            finally
            {
                this.Leave();
            }
        }

        /// <summary>
        /// Handles the connect result reported by the connection. On failure the component goes
        /// inactive and the connection is removed from its radio before subscribers are told, so an
        /// OnConnect handler already sees FActive false while FClient is still set.
        /// </summary>
        private void ClientConnect(object Sender, Int32 Error)
        {
            this.Enter();
            try
            {
                // Any value other than wclErrors.WCL_E_SUCCESS counts as failure.
                if (Error != wclErrors.WCL_E_SUCCESS)
                {
                    this.FActive = false;
                    this.FClient.Radio.RemoveConnection(this.FClient);
                }

                this.DoConnect(Error);
                // FClient is dropped only if FActive is still false after the handler, so if an
                // OnConnect handler called Connect again and set FActive true, the new connection
                // object is kept. On success nothing is cleared, since Connect already set
                // FActive.
                if ((Error != wclErrors.WCL_E_SUCCESS) && (!this.FActive))
                    this.FClient = null;
            }
            finally
            {
                this.Leave();
            }
        }

        /// <summary>
        /// Unlike ClientConnect, this clears state for every Reason. It lets OnDisconnect
        /// subscribers run before FClient is dropped, using the same FActive check after the
        /// handler.
        /// </summary>
        private void ClientDisconnect(object Sender, Int32 Reason)
        {
            this.Enter();
            try
            {
                // Cleared before the handler runs, so a subscriber that calls Connect from
                // OnDisconnect is not refused with 196608.
                this.FActive = false;
                // Removal goes through FClient.Radio, the radio that created this connection.
                this.FClient.Radio.RemoveConnection(this.FClient);

                this.DoDisconnect(Reason);
                if (!this.FActive)
                    this.FClient = null;
            }
            finally
            {
                this.Leave();
            }
        }

        private void ClientDrumsChanged(object Sender, wclWiiRemoteDrums Drums)
        {
            this.Enter();
            try
            {
                this.DoDrumsChanged(Drums);
            }
            finally
            {
                this.Leave();
            }
        }

        private void ClientExtensionAttached(object Sender, EventArgs e)
        {
            this.Enter();
            try
            {
                this.DoExtensionAttached();
            }
            finally
            {
                this.Leave();
            }
        }

        private void ClientExtensionDetached(object Sender, EventArgs e)
        {
            this.Enter();
            try
            {
                this.DoExtensionDetached();
            }
            finally
            {
                this.Leave();
            }
        }

        private void ClientGuitarChanged(object Sender, wclWiiRemoteGuitar Guitar)
        {
            this.Enter();
            try
            {
                this.DoGuitarChanged(Guitar);
            }
            finally
            {
                this.Leave();
            }
        }

        private void ClientIrChanged(object Sender, wclWiiRemoteIrSensors Ir)
        {
            this.Enter();
            try
            {
                this.DoIrChanged(Ir);
            }
            finally
            {
                this.Leave();
            }
        }

        private void ClientNunchukChanged(object Sender, wclWiiRemoteNunchuk Nunchuk)
        {
            this.Enter();
            try
            {
                this.DoNunchukChanged(Nunchuk);
            }
            finally
            {
                this.Leave();
            }
        }

        private void ClientStatusChanged(object Sender, Double Batt, wclWiiRemoteLeds Leds)
        {
            this.Enter();
            try
            {
                this.DoStatusChanged(Batt, Leds);
            }
            finally
            {
                this.Leave();
            }
        }

        /// <summary>
        /// Do methods are protected virtual so a subclass can react to an event or change how it is
        /// raised. Each raises its public event only when there are subscribers, and passes this
        /// component as the sender instead of the connection object.
        /// </summary>
        protected virtual void DoAccelChanged(wclWiiRemoteAccel Accel)
        {
            if (this.OnAccelChanged != null)
                this.OnAccelChanged(this, Accel);
        }

        protected virtual void DoBalanceBoardChanged(wclWiiRemoteBalanceBoard Board)
        {
            if (this.OnBalanceBoardChanged != null)
                this.OnBalanceBoardChanged(this, Board);
        }

        protected virtual void DoButtonsChanged(wclWiiRemoteButtons Buttons)
        {
            if (this.OnButtonsChanged != null)
                this.OnButtonsChanged(this, Buttons);
        }

        protected virtual void DoClassicControllerChanged(wclWiiRemoteClassicController Controller)
        {
            if (this.OnClassicControllerChanged != null)
                this.OnClassicControllerChanged(this, Controller);
        }

        /// <summary>
        /// Error is forwarded unchanged; wclErrors.WCL_E_SUCCESS marks a successful connect.
        /// </summary>
        protected virtual void DoConnect(Int32 Error)
        {
            if (this.OnConnect != null)
                this.OnConnect(this, Error);
        }

        protected virtual void DoDisconnect(Int32 Reason)
        {
            if (this.OnDisconnect != null)
                this.OnDisconnect(this, Reason);
        }

        protected virtual void DoDrumsChanged(wclWiiRemoteDrums Drums)
        {
            if (this.OnDrumsChanged != null)
                this.OnDrumsChanged(this, Drums);
        }

        protected virtual void DoExtensionAttached()
        {
            if (this.OnExtensionAttached != null)
                this.OnExtensionAttached(this, EventArgs.Empty);
        }

        protected virtual void DoExtensionDetached()
        {
            if (this.OnExtensionDetached != null)
                this.OnExtensionDetached(this, EventArgs.Empty);
        }

        protected virtual void DoGuitarChanged(wclWiiRemoteGuitar Guitar)
        {
            if (this.OnGuitarChanged != null)
                this.OnGuitarChanged(this, Guitar);
        }

        protected virtual void DoIrChanged(wclWiiRemoteIrSensors Ir)
        {
            if (this.OnIrChanged != null)
                this.OnIrChanged(this, Ir);
        }

        protected virtual void DoNunchukChanged(wclWiiRemoteNunchuk Nunchuk)
        {
            if (this.OnNunchukChanged != null)
                this.OnNunchukChanged(this, Nunchuk);
        }

        protected virtual void DoStatusChanged(Double Batt, wclWiiRemoteLeds Leds)
        {
            if (this.OnStatusChanged != null)
                this.OnStatusChanged(this, Batt, Leds);
        }

        /// <summary>
        /// Each event mirrors the same-named event on the connection object and is raised from the
        /// matching Do method.
        /// </summary>
        public event wclWiiRemoteAccelChangedEvent OnAccelChanged;
        public event wclWiiRemoteBalanceBoardChangedEvent OnBalanceBoardChanged;
        public event wclWiiRemoteButtonsChangedEvent OnButtonsChanged;
        public event wclWiiRemoteClassicControllerChangedEvent OnClassicControllerChanged;
        public event wclClientConnectionConnectEvent OnConnect;
        public event wclClientConnectionDisconnectEvent OnDisconnect;
        public event wclWiiRemoteDrumsChangedEvent OnDrumsChanged;
        public event EventHandler OnExtensionAttached;
        public event EventHandler OnExtensionDetached;
        public event wclWiiRemoteGuitarChangedEvent OnGuitarChanged;
        public event wclWiiRemoteIrChangedEvent OnIrChanged;
        public event wclWiiRemoteNunchukChangedEvent OnNunchukChanged;
        public event wclWiiRemoteStatusChangedEvent OnStatusChanged;

        /// <summary>
        /// Starts inactive with no connection object, address zero and no subscribers.
        /// </summary>
        public wclWiiRemoteClient()
        {
            this.FAddress = 0;
            this.FTimeout = 10000; // default timeout 10 seconds
            this.FActive = false;
            this.FClient = null;

            this.OnAccelChanged = null;
            this.OnBalanceBoardChanged = null;
            this.OnButtonsChanged = null;
            this.OnClassicControllerChanged = null;
            this.OnConnect = null;
            this.OnDisconnect = null;
            this.OnDrumsChanged = null;
            this.OnExtensionAttached = null;
            this.OnExtensionDetached = null;
            this.OnGuitarChanged = null;
            this.OnIrChanged = null;
            this.OnNunchukChanged = null;
            this.OnStatusChanged = null;
        }

        /// <summary>
        /// Returns 65536 for a null radio and 196608 if already active. Otherwise it returns the
        /// code from CreateConnection or from the connection's Connect.
        /// </summary>
        public Int32 Connect(soldeTixRadio Radio)
        {
            // Checked before Enter, so a null radio is rejected without touching any state.
            if (Radio == null)
                return 65536;

            this.Enter();
            try
            {
                // Only FActive is tested, so Connect is refused after a successful start until a
                // failure or disconnect notification clears it.
                if (this.FActive)
                    return 196608;

                wclCustomConnection lConnection;
                // The radio decides which object to create for ctWiiRemote. The cast below expects
                // a wclWiiRemoteClientConnection, and any other type throws InvalidCastException.
                Int32 lRes = Radio.CreateConnection(soldeTixConnectionType.ctWiiRemote, out lConnection);
                if (lRes == wclErrors.WCL_E_SUCCESS)
                {
                    this.FClient = (wclWiiRemoteClientConnection)lConnection;
                    // Handlers are attached before Connect is called on the connection, so they
                    // are in place for any notification the start produces.
                    this.FClient.OnAccelChanged += new wclWiiRemoteAccelChangedEvent(this.ClientAccelChanged);
                    this.FClient.OnBalanceBoardChanged += new wclWiiRemoteBalanceBoardChangedEvent(this.ClientBalanceBoardChanged);
                    this.FClient.OnButtonsChanged += new wclWiiRemoteButtonsChangedEvent(this.ClientButtonsChanged);
                    this.FClient.OnClassicControllerChanged += new wclWiiRemoteClassicControllerChangedEvent(this.ClientClassicControllerChanged);
                    this.FClient.OnConnect += new wclClientConnectionConnectEvent(this.ClientConnect);
                    this.FClient.OnDisconnect += new wclClientConnectionDisconnectEvent(this.ClientDisconnect);
                    this.FClient.OnDrumsChanged += new wclWiiRemoteDrumsChangedEvent(this.ClientDrumsChanged);
                    this.FClient.OnExtensionAttached += new EventHandler(this.ClientExtensionAttached);
                    this.FClient.OnExtensionDetached += new EventHandler(this.ClientExtensionDetached);
                    this.FClient.OnGuitarChanged += new wclWiiRemoteGuitarChangedEvent(this.ClientGuitarChanged);
                    this.FClient.OnIrChanged += new wclWiiRemoteIrChangedEvent(this.ClientIrChanged);
                    this.FClient.OnNunchukChanged += new wclWiiRemoteNunchukChangedEvent(this.ClientNunchukChanged);
                    this.FClient.OnStatusChanged += new wclWiiRemoteStatusChangedEvent(this.ClientStatusChanged);

                    // Uses the current FAddress and FTimeout; once FActive becomes true, both are
                    // locked against change.
                    lRes = this.FClient.Connect(this.FAddress, this.FTimeout);
                    // The radio is told the start result on both success and failure.
                    Radio.RegisterConnection(this.FClient, lRes);
                    if (lRes == wclErrors.WCL_E_SUCCESS)
                    {
                        this.FActive = true;
                    }
                    else
                    {
                        // After a failed start FClient is cleared and FActive stays false, so
                        // commands return 196609 and Connect can be tried again; the failure code
                        // is still returned below.
                        this.FClient = null;
                    }
                }

                // If CreateConnection failed, its code is returned here with FClient and FActive
                // left unchanged.
                return lRes;
            }
            finally
            {
                this.Leave();
            }
        }

        /// <summary>
        /// Returns 196609 when there is no connection object, and otherwise the connection's own
        /// Disconnect result. FActive and FClient are cleared by ClientDisconnect, not here.
        /// </summary>
        public Int32 Disconnect()
        {
            this.Enter();
            try
            {
                if (this.FClient == null)
                    return 196609;

                return this.FClient.Disconnect();
            }
            finally
            {
                this.Leave();
            }
        }

        /// <summary>
        /// Like the command methods below, forwards to the connection when one exists and returns
        /// 196609 otherwise, without throwing.
        /// </summary>
        public Int32 GetStatus()
        {
            this.Enter();
            try
            {
                if (this.FClient != null)
                    return this.FClient.GetStatus();

                return 196609;
            }
            finally
            {
                this.Leave();
            }
        }

        public Int32 SetLeds(wclWiiRemoteLeds Leds)
        {
            this.Enter();
            try
            {
                if (this.FClient != null)
                    return this.FClient.SetLeds(Leds);

                return 196609;
            }
            finally
            {
                this.Leave();
            }
        }

        /// <summary>
        /// Same as the other SetLeds overload, but takes the four LEDs as separate flags, each
        /// passed straight to the connection.
        /// </summary>
        public Int32 SetLeds(Boolean Led1, Boolean Led2, Boolean Led3, Boolean Led4)
        {
            this.Enter();
            try
            {
                if (this.FClient != null)
                    return this.FClient.SetLeds(Led1, Led2, Led3, Led4);

                return 196609;
            }
            finally
            {
                this.Leave();
            }
        }

        /// <summary>
        /// The flag is passed on as given; Rumble reads the connection's current value back.
        /// </summary>
        public Int32 SetRumble(Boolean TurnOn)
        {
            this.Enter();
            try
            {
                if (this.FClient != null)
                    return this.FClient.SetRumble(TurnOn);

                return 196609;
            }
            finally
            {
                this.Leave();
            }
        }

        // Enable accelerometer mode
        public Int32 EnableAccel()
        {
            this.Enter();
            try
            {
                if (this.FClient != null)
                    return this.FClient.EnableAccel();

                return 196609;
            }
            finally
            {
                this.Leave();
            }
        }

        // Disable accelerometer mode
        public Int32 DisableAccel()
        {
            this.Enter();
            try
            {
                if (this.FClient != null)
                    return this.FClient.DisableAccel();

                return 196609;
            }
            finally
            {
                this.Leave();
            }
        }

        /// <summary>
        /// The sensitivity is passed on unchanged; IrSensitivity reads it back and gives
        /// wiiIrLevelOff when there is no connection.
        /// </summary>
        public Int32 SetIrSensitivity(wclWiiRemoteIrSensitivity Sensitivity)
        {
            this.Enter();
            try
            {
                if (this.FClient != null)
                    return this.FClient.SetIrSensitivity(Sensitivity);

                return 196609;
            }
            finally
            {
                this.Leave();
            }
        }

        /// <summary>
        /// The property getters below read through FClient between Enter and Leave. When there is
        /// no connection object they return a fixed default instead of throwing, which here is
        /// false.
        /// </summary>
        public Boolean AccelEnabled
        {
            get
            {
                this.Enter();
                try
                {
                    if (this.FClient != null)
                        return this.FClient.AccelEnabled;

                    return false;
                }
                finally
                {
                    this.Leave();
                }
            }
        }

        public wclWiiRemoteExtension Extension
        {
            get
            {
                this.Enter();
                try
                {
                    if (this.FClient != null)
                        return this.FClient.Extension;

                    return wclWiiRemoteExtension.wiiNoExtension;
                }
                finally
                {
                    this.Leave();
                }
            }
        }

        public wclWiiRemoteIrMode IrMode
        {
            get
            {
                this.Enter();
                try
                {
                    if (this.FClient != null)
                        return this.FClient.IrMode;

                    return wclWiiRemoteIrMode.wiiIrOff;
                }
                finally
                {
                    this.Leave();
                }
            }
        }

        public wclWiiRemoteIrSensitivity IrSensitivity
        {
            get
            {
                this.Enter();
                try
                {
                    if (this.FClient != null)
                        return this.FClient.IrSensitivity;

                    return wclWiiRemoteIrSensitivity.wiiIrLevelOff;
                }
                finally
                {
                    this.Leave();
                }
            }
        }

        /// <summary>
        /// With no connection, each read returns a newly constructed wclWiiRemoteLeds that is not
        /// tied to any connection.
        /// </summary>
        public wclWiiRemoteLeds Leds
        {
            get
            {
                this.Enter();
                try
                {
                    if (this.FClient != null)
                        return this.FClient.Leds;

                    return new wclWiiRemoteLeds();
                }
                finally
                {
                    this.Leave();
                }
            }
        }

        /// <summary>
        /// Null until a connection object exists, and null again once a failure or disconnect drops
        /// it, even though Connect was given a radio.
        /// </summary>
        public soldeTixRadio Radio
        {
            get
            {
                this.Enter();
                try
                {
                    if (this.FClient != null)
                        return this.FClient.Radio;

                    return null;
                }
                finally
                {
                    this.Leave();
                }
            }
        }

        public Boolean Rumble
        {
            get
            {
                this.Enter();
                try
                {
                    if (this.FClient != null)
                        return this.FClient.Rumble;

                    return false;
                }
                finally
                {
                    this.Leave();
                }
            }
        }

        /// <summary>
        /// Returns csDisconnected when there is no connection object; while FClient is set, it
        /// returns the connection's own state.
        /// </summary>
        public wclClientState State
        {
            get
            {
                this.Enter();
                try
                {
                    if (this.FClient != null)
                        return this.FClient.State;

                    return wclClientState.csDisconnected;
                }
                finally
                {
                    this.Leave();
                }
            }
        }

        /// <summary>
        /// The getter reads FAddress without Enter. The setter ignores an unchanged value, so
        /// assigning the current address works even while active.
        /// </summary>
        public Int64 Address
        {
            get
            {
                return this.FAddress;
            }

            set
            {
                this.Enter();
                try
                {
                    if (value != this.FAddress)
                    {
                        // Changing the address of an active client throws wclEBluetoothClient and
                        // leaves FAddress as it was.
                        if (this.FActive)
                            throw new wclEBluetoothClient("You can not change this property on connected client.");

                        this.FAddress = value;
                    }
                }
                finally
                {
                    this.Leave();
                }
            }
        }

        /// <summary>
        /// Follows the same rules as Address, plus a non-zero check. For example, while inactive,
        /// setting 5000 stores it and setting 0 throws wclEInvalidArgument; while active, setting
        /// the already stored 10000 does nothing and raises no error.
        /// </summary>
        public UInt32 Timeout
        {
            get
            {
                return this.FTimeout;
            }

            set
            {
                this.Enter();
                try
                {
                    if (value != this.FTimeout)
                    {
                        if (this.FActive)
                            throw new wclEBluetoothClient("You can not change this property on connected client.");
                        // Zero never equals the stored value, because FTimeout starts at 10000 and
                        // is only ever set to a non-zero value. So every attempt to set 0 reaches
                        // these checks, and while the client is active the earlier check throws
                        // first.
                        if (value == 0)
                            throw new wclEInvalidArgument("Timeout can not be 0.");

                        this.FTimeout = value;
                    }
                }
                finally
                {
                    this.Leave();
                }
            }
        }
    }
}
