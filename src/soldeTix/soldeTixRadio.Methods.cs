/*
 * Wraps a backend's Hal* methods in a radio object that the manager opens and closes. Most public
 * calls first check that the radio is opened and available, then pass through to one Hal* method;
 * outputs get default values first. The backend posts messages to the radio's receiver, and
 * MessageReceived turns them into Do* raisers. Each raiser fires the radio's event and then the
 * manager's. Open must succeed before the checked calls get past CheckAvailable, and Close undoes
 * Open in reverse order. FCS guards the open/close sequence and the list of registered
 * connections, while plain flags track discovering, pairing and last known availability.
 */
using System;
using System.Collections.Generic;

using wclCommon;
using wclCommunication;

namespace soldeTix
{
  public abstract partial class soldeTixRadio
  {
    #region Helpers
    // Opened and available: the check every public Hal* path starts with.
    private Int32 CheckAvailable()
    {
      // FActive becomes true only at the end of a fully successful Open and false in Close, so a
      // radio that was never opened or is already closed fails here without asking the backend.
      if (!FActive)
        return wclErrors.WCL_E_BLUETOOTH_API_NOT_INITIALIZED;
      // Opened but not ready, for example turned off, gives RADIO_UNAVAILABLE instead of
      // API_NOT_INITIALIZED; callers can tell the two apart.
      if (!HalGetAvailable())
        return wclErrors.WCL_E_BLUETOOTH_RADIO_UNAVAILABLE;
      return wclErrors.WCL_E_SUCCESS;
    }

    // Tells every registered connection that the radio is gone. With Sync a
    // connection listening on the calling thread handles it at once.
    private void NotifyConnections(Int32 Reason, Boolean Sync)
    {
      // The list is copied under the lock and posted outside it. With Sync a connection handles
      // the message on this thread and may call RemoveConnection, which changes FConnections;
      // enumerating the snapshot keeps the foreach from seeing that change.
      wclCustomConnection[] Connections;
      lock (FCS)
        Connections = FConnections.ToArray();

      foreach (wclCustomConnection Connection in Connections)
      {
        // Each connection gets its own message, released here once it has been posted.
        wclMessage Msg = new soldeTixRadioUnavailableMessage(Api, Reason);
        Connection.Receiver.Post(Msg, Sync);
        Msg.Release();
      }
    }
    #endregion

    #region Messages
    // Processes the messages the backend posts to the radio's Receiver.
    // Backends override it to handle their own messages and then call it.
    protected virtual void MessageReceived(wclMessage Message)
    {
      // Only Bluetooth-category messages carrying this radio's Api are handled; anything else
      // returns without raising an event.
      if (Message.Category != wclMessage.WCL_MSG_CATEGORY_BLUETOOTH)
        return;

      soldeTixMessage Msg = Message as soldeTixMessage;
      if (Msg == null || Msg.Api != Api)
        return;

      switch (Msg.Id)
      {
        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_STATUS_CHANGED:
          {
            // Availability is compared with the value remembered at Open or at the last status
            // change. Only true-to-false posts RADIO_UNAVAILABLE: true then false posts it, while
            // false then true and true then true do not. DoStatusChanged is raised in every case.
            Boolean Now = Available;
            if (FWasAvailable && !Now)
            {
              wclMessage Unavailable = new soldeTixRadioUnavailableMessage(Api,
                wclErrors.WCL_E_BLUETOOTH_RADIO_UNAVAILABLE);
              // Posted without Sync to the radio's own receiver, so the connections are told later
              // through the RADIO_UNAVAILABLE case below, after this status change has been
              // handled.
              FReceiver.Post(Unavailable, false);
              Unavailable.Release();
            }
            // Updated before the event so a handler that reads Available sees the same state the
            // next comparison will start from.
            FWasAvailable = Now;
            DoStatusChanged();
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_RADIO_UNAVAILABLE:
          // The reason carried in the message reaches every registered connection, posted without
          // Sync.
          NotifyConnections(((soldeTixRadioUnavailableMessage)Msg).Reason, false);
          break;

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_DISCOVERING_COMPLETED:
          // Both flags are cleared before the event, so a handler of OnDiscoveringCompleted can
          // call Discover again without getting WCL_E_BLUETOOTH_DISCOVERING.
          FDiscovering = false;
          FLeDiscovering = false;
          DoDiscoveringCompleted(((soldeTixDiscoveringCompletedMessage)Msg).Error);
          break;

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_DEVICE_FOUND:
          DoDeviceFound(((soldeTixDeviceFoundMessage)Msg).Address);
          break;

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_AUTH_IO_CAP_REQUEST:
          {
            Int64 Address = ((soldeTixIoCapRequestMessage)Msg).Address;
            // Defaults for the stack's question: required bonding, display with keyboard, no OOB
            // data. The radio's handler and then the manager's may replace them, and whatever is
            // left is sent to the backend.
            soldeTixMitmProtection Mitm = soldeTixMitmProtection.mitmProtectionRequiredBonding;
            soldeTixIoCapability IoCapability = soldeTixIoCapability.iocapDisplayKeyboard;
            Boolean OobPresent = false;
            DoIoCapabilityRequest(Address, ref Mitm, ref IoCapability, ref OobPresent);
            HalIoCapabilityReply(Address, Mitm, IoCapability, OobPresent);
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_AUTH_PIN_REQUEST:
          {
            Int64 Address = ((soldeTixPinRequestMessage)Msg).Address;
            // The PIN starts empty. A reply is always sent with whatever the handlers left, also
            // when no handler is attached.
            String Pin = "";
            DoPinRequest(Address, ref Pin);
            HalPinReply(Address, Pin);
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_AUTH_NUMERIC_COMPARISON:
          {
            soldeTixNumericComparisonMessage M = (soldeTixNumericComparisonMessage)Msg;
            // Confirm starts false, so with no handler attached the comparison is answered as not
            // confirmed.
            Boolean Confirm = false;
            DoNumericComparison(M.Address, M.Number, ref Confirm);
            HalNumericComparisonReply(M.Address, M.Number, Confirm);
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_AUTH_PASSKEY_REQUEST:
          {
            Int64 Address = ((soldeTixPasskeyRequestMessage)Msg).Address;
            // Passkey starts at 0 and is replied as it stands after the handlers ran.
            UInt32 Passkey = 0;
            DoPasskeyRequest(Address, ref Passkey);
            HalPasskeyReply(Address, Passkey);
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_AUTH_PASSKEY_NOTIFICATION:
          {
            // A notification only informs the handlers; no reply goes back to the backend.
            soldeTixPasskeyNotificationMessage M = (soldeTixPasskeyNotificationMessage)Msg;
            DoPasskeyNotification(M.Address, M.Passkey);
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_AUTH_OOB_DATA_REQUEST:
          {
            Int64 Address = ((soldeTixOobDataRequestMessage)Msg).Address;
            // A default OobData is handed to the handlers and replied to the backend as they leave
            // it.
            soldeTixOobData OobData = new soldeTixOobData();
            DoOobDataRequest(Address, ref OobData);
            HalOobDataReply(Address, OobData);
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_AUTH_COMPLETED:
          {
            soldeTixAuthenticationCompletedMessage M = (soldeTixAuthenticationCompletedMessage)Msg;
            // Pairing state is cleared only when the completion names the device RemotePair
            // started. A completion for any other address leaves Pairing and PairAddress as they
            // were, and its event is still raised.
            if (FPairing && M.Address == FPairAddress)
            {
              FPairing = false;
              FPairAddress = 0;
            }
            DoAuthenticationCompleted(M.Address, M.Error);
            break;
          }
      }
    }
    #endregion

    #region Event raisers
    // Each raises the radio's own event and then the manager's one.
    protected virtual void DoAuthenticationCompleted(Int64 Address, Int32 Error)
    {
      // The radio's handler runs first and the manager's after it, on the thread that processes
      // the receiver's messages.
      if (OnAuthenticationCompleted != null)
        OnAuthenticationCompleted(this, this, Address, Error);
      FManager.DoAuthenticationCompleted(this, Address, Error);
    }

    protected virtual void DoConfirm(Int64 Address, ref Boolean Confirm)
    {
      // The radio's handler takes the value as out and overwrites it. The manager then gets it by
      // ref and can change it again, so with both attached the manager's handler decides the final
      // value.
      if (OnConfirm != null)
        OnConfirm(this, this, Address, out Confirm);
      FManager.DoConfirm(this, Address, ref Confirm);
    }

    protected virtual void DoDeviceFound(Int64 Address)
    {
      if (OnDeviceFound != null)
        OnDeviceFound(this, this, Address);
      FManager.DoDeviceFound(this, Address);
    }

    protected virtual void DoDiscoveringCompleted(Int32 Error)
    {
      if (OnDiscoveringCompleted != null)
        OnDiscoveringCompleted(this, this, Error);
      FManager.DoDiscoveringCompleted(this, Error);
    }

    protected virtual void DoDiscoveringStarted()
    {
      if (OnDiscoveringStarted != null)
        OnDiscoveringStarted(this, this);
      FManager.DoDiscoveringStarted(this);
    }

    protected virtual void DoIoCapabilityRequest(Int64 Address, ref soldeTixMitmProtection Mitm,
      ref soldeTixIoCapability IoCapability, ref Boolean OobPresent)
    {
      if (OnIoCapabilityRequest != null)
        OnIoCapabilityRequest(this, this, Address, out Mitm, out IoCapability, out OobPresent);
      FManager.DoIoCapabilityRequest(this, Address, ref Mitm, ref IoCapability, ref OobPresent);
    }

    protected virtual void DoNumericComparison(Int64 Address, UInt32 Number, ref Boolean Confirm)
    {
      if (OnNumericComparison != null)
        OnNumericComparison(this, this, Address, Number, out Confirm);
      FManager.DoNumericComparison(this, Address, Number, ref Confirm);
    }

    protected virtual void DoOobDataRequest(Int64 Address, ref soldeTixOobData OobData)
    {
      if (OnOobDataRequest != null)
        OnOobDataRequest(this, this, Address, out OobData);
      FManager.DoOobDataRequest(this, Address, ref OobData);
    }

    protected virtual void DoPasskeyNotification(Int64 Address, UInt32 Passkey)
    {
      if (OnPasskeyNotification != null)
        OnPasskeyNotification(this, this, Address, Passkey);
      FManager.DoPasskeyNotification(this, Address, Passkey);
    }

    protected virtual void DoPasskeyRequest(Int64 Address, ref UInt32 Passkey)
    {
      // With no radio handler the value from MessageReceived reaches the manager unchanged.
      if (OnPasskeyRequest != null)
        OnPasskeyRequest(this, this, Address, out Passkey);
      FManager.DoPasskeyRequest(this, Address, ref Passkey);
    }

    protected virtual void DoPinRequest(Int64 Address, ref String Pin)
    {
      if (OnPinRequest != null)
        OnPinRequest(this, this, Address, out Pin);
      FManager.DoPinRequest(this, Address, ref Pin);
    }

    protected virtual void DoProtectionLevelRequest(Int64 Address, ref soldeTixLeProtectionLevel Protection)
    {
      // The radio's handler overwrites Protection, then the manager's handler sees and may change
      // it; the caller gets the final value through ref.
      if (OnProtectionLevelRequest != null)
        OnProtectionLevelRequest(this, this, Address, out Protection);
      FManager.DoProtectionLevelRequest(this, Address, ref Protection);
    }

    protected virtual void DoStatusChanged()
    {
      if (OnStatusChanged != null)
        OnStatusChanged(this, this);
      FManager.DoStatusChanged(this);
    }
    #endregion

    // Creates the radio for the manager that opens it.
    public soldeTixRadio(soldeTixManager Manager)
    {
      // A radio without a manager is rejected by exception, because every raiser forwards to
      // FManager without a null check.
      if (Manager == null)
        throw new wclECritical("Manager parameter can not be nil!");

      FCS = new Object();
      FManager = Manager;
      // The receiver is subscribed here but opened only in Open and closed in Close, so one radio
      // object can be opened again after Close.
      FReceiver = new wclMessageReceiver();
      FReceiver.OnMessage += MessageReceived;
      FConnections = new List<wclCustomConnection>();

      FActive = false;
      FWasAvailable = false;
      FDiscovering = false;
      FLeDiscovering = false;
      FPairing = false;
      FPairAddress = 0;
      // ClassicDiscoveringCheckPaired is not reset by Close, so a value set by the user survives
      // reopening; the other flags are reset in both places.
      FClassicDiscoveringCheckPaired = false;
    }

    #region Open and close
    // Opens the radio: starts receiving the backend's messages, loads and
    // initializes the stack and registers its callbacks. Called by the manager.
    public Int32 Open()
    {
      // The whole sequence runs under FCS, so a concurrent Open or Close waits and then sees the
      // final FActive.
      lock (FCS)
      {
        if (FActive)
          return wclErrors.WCL_E_BLUETOOTH_RADIO_ALREADY_OPENED;

        // The receiver is opened before the stack is touched and is closed again below if any
        // later step fails.
        Int32 Result = FReceiver.Open();
        if (Result != wclErrors.WCL_E_SUCCESS)
          return Result;

        // Each step runs only if the one before it succeeded. On failure every level undoes just
        // the step it completed, innermost first. For example, if HalInitialize fails,
        // HalClearGlobalInstance, HalClearFunctions, HalUnloadApi and FReceiver.Close run, but
        // HalUninitialize does not.
        Result = HalLoadApi();
        if (Result == wclErrors.WCL_E_SUCCESS)
        {
          Result = HalGetFunctions();
          if (Result == wclErrors.WCL_E_SUCCESS)
          {
            Result = HalSetGlobalInstance();
            if (Result == wclErrors.WCL_E_SUCCESS)
            {
              Result = HalInitialize();
              if (Result == wclErrors.WCL_E_SUCCESS)
              {
                Result = HalRegisterCallbacks();
                // Result still holds the failure after HalUninitialize, so the outer levels go on
                // to clear the instance, the functions and the library.
                if (Result != wclErrors.WCL_E_SUCCESS)
                  HalUninitialize();
              }

              if (Result != wclErrors.WCL_E_SUCCESS)
                HalClearGlobalInstance();
            }

            if (Result != wclErrors.WCL_E_SUCCESS)
              HalClearFunctions();
          }

          if (Result != wclErrors.WCL_E_SUCCESS)
            HalUnloadApi();
        }

        if (Result != wclErrors.WCL_E_SUCCESS)
        {
          FReceiver.Close();
          return Result;
        }

        // FActive is set last, so CheckAvailable keeps failing until every step is done.
        // FWasAvailable gets the starting value for the transition check in MessageReceived.
        FActive = true;
        FWasAvailable = HalGetAvailable();
        return Result;
      }
    }

    // Closes the radio: tells its connections the radio is gone, so they
    // disconnect while the stack is still loaded, stops the running operations
    // and unloads the stack. Called by the manager.
    public Int32 Close()
    {
      lock (FCS)
      {
        // Closing a radio that is not open is reported with the same code as using it unopened.
        if (!FActive)
          return wclErrors.WCL_E_BLUETOOTH_API_NOT_INITIALIZED;

        // Sync makes each connection handle the notice now, while the stack is still loaded. Clear
        // then drops every entry, whether or not a connection removed itself.
        NotifyConnections(wclErrors.WCL_E_BLUETOOTH_RADIO_UNAVAILABLE, true);
        FConnections.Clear();

        // Teardown runs in reverse of Open, and the Hal* results are ignored, so Close returns
        // success after the opened check even if a step fails.
        HalTerminateOperations();
        HalUnregisterCallbacks();
        HalUninitialize();
        HalClearGlobalInstance();
        HalClearFunctions();
        HalUnloadApi();

        // The receiver is closed only after the stack is unloaded.
        FReceiver.Close();

        FActive = false;
        FWasAvailable = false;
        // Discovering is cleared here without raising OnDiscoveringCompleted; the next Open starts
        // with no operation marked running.
        FDiscovering = false;
        FLeDiscovering = false;
        FPairing = false;
        FPairAddress = 0;

        return wclErrors.WCL_E_SUCCESS;
      }
    }
    #endregion

    #region Radio
    public Int32 GetAddress(out Int64 Address)
    {
      // The out value is set before the check, so any failure leaves the caller with 0. The
      // getters below follow the same pattern with false, empty or null.
      Address = 0;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetAddress(out Address);
    }

    public Int32 GetCod(out UInt32 Cod)
    {
      Cod = 0;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetCod(out Cod);
    }

    public Int32 SetCod(UInt32 Cod)
    {
      // Setters return the check's code unchanged and never call the backend when it fails.
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalSetCod(Cod);
    }

    public Int32 GetConnectable(out Boolean Connectable)
    {
      Connectable = false;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetConnectable(out Connectable);
    }

    public Int32 SetConnectable(Boolean Connectable)
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalSetConnectable(Connectable);
    }

    public Int32 GetDiscoverable(out Boolean Discoverable)
    {
      Discoverable = false;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetDiscoverable(out Discoverable);
    }

    public Int32 SetDiscoverable(Boolean Discoverable)
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalSetDiscoverable(Discoverable);
    }

    // HCI specification version and revision (the manager picks LE capable
    // radios by version 6 or later).
    public Int32 GetHciVersion(out Byte Version, out UInt16 Revision)
    {
      Version = 0;
      Revision = 0;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetHciVersion(out Version, out Revision);
    }

    public Int32 GetLmpVersion(out Byte Version, out UInt16 Subversion)
    {
      Version = 0;
      Subversion = 0;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetLmpVersion(out Version, out Subversion);
    }

    public Int32 GetManufacturer(out UInt16 Manufacturer)
    {
      Manufacturer = 0;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetManufacturer(out Manufacturer);
    }

    public Int32 GetName(out String Name)
    {
      // Name is empty, not null, when the check fails.
      Name = "";
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetName(out Name);
    }

    public Int32 SetName(String Name)
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalSetName(Name);
    }

    // Turning on works on a radio that is opened but turned off, so only the
    // opened state is checked.
    public Int32 TurnOn()
    {
      if (!FActive)
        return wclErrors.WCL_E_BLUETOOTH_API_NOT_INITIALIZED;
      return HalTurnOn();
    }

    public Int32 TurnOff()
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalTurnOff();
    }

    public Int32 GetSimplePairingMode(out Boolean Enabled)
    {
      Enabled = false;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetSimplePairingMode(out Enabled);
    }

    public Int32 SetSimplePairingMode(Boolean Enable)
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalSetSimplePairingMode(Enable);
    }
    #endregion

    #region Discovering
    // Starts discovering classic devices for Timeout seconds. OnDiscoveringStarted
    // is raised when it started, OnDeviceFound for each device and
    // OnDiscoveringCompleted at the end.
    public Int32 DiscoverClassic(Byte Timeout)
    {
      return Discover(Timeout, false);
    }

    // Starts discovering Bluetooth LE devices for Timeout seconds.
    public Int32 DiscoverBle(Byte Timeout)
    {
      return Discover(Timeout, true);
    }

    private Int32 Discover(Byte Timeout, Boolean Ble)
    {
      // Discovering can only start on an available radio; the flags are checked after that.
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;

      // Only FDiscovering is checked, so a BLE request during a classic discovering fails too, and
      // the other way round.
      if (FDiscovering)
        return soldeTixManager.WCL_E_BLUETOOTH_DISCOVERING;

      // The flags are set before the backend call and rolled back on failure. DoDiscoveringStarted
      // is raised only on success, synchronously on the caller's thread, before this method
      // returns.
      FDiscovering = true;
      FLeDiscovering = Ble;
      if (Ble)
        Result = HalDiscoverBle(Timeout);
      else
        Result = HalDiscoverClassic(Timeout);

      if (Result != wclErrors.WCL_E_SUCCESS)
      {
        FDiscovering = false;
        FLeDiscovering = false;
      }
      else
        DoDiscoveringStarted();

      return Result;
    }

    // Stops a running discovering; OnDiscoveringCompleted follows.
    public Int32 Terminate()
    {
      // Terminate does not look at FDiscovering; the flags are cleared only when the completion
      // message arrives.
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalTerminate();
    }
    #endregion

    #region Remote devices
    public Int32 EnumPairedDevices(out Int64[] Devices)
    {
      // Devices stays null when the check fails; on success the backend decides the array.
      Devices = null;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalEnumPairedDevices(out Devices);
    }

    public Int32 EnumConnectedDevices(out Int64[] Devices)
    {
      Devices = null;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalEnumConnectedDevices(out Devices);
    }

    // Reads the services of a remote device (SDP). Uuid filters them;
    // Guid.Empty lists all.
    public Int32 EnumRemoteServices(Int64 Address, Guid Uuid, out soldeTixService[] Services)
    {
      // Services stays null on a failed check, and the Uuid filter is passed to the backend
      // unchanged.
      Services = null;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalEnumRemoteServices(Address, Uuid, out Services);
    }

    public Int32 IsRemoteDeviceInRange(Int64 Address, out Boolean InRange)
    {
      InRange = false;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalIsRemoteDeviceInRange(Address, out InRange);
    }

    public Int32 RemoteDisconnect(Int64 Address)
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalRemoteDisconnect(Address);
    }

    public Int32 GetRemoteAddressType(Int64 Address, out soldeTixAddressType AddressType)
    {
      AddressType = soldeTixAddressType.atUnspecified;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetRemoteAddressType(Address, out AddressType);
    }

    public Int32 GetRemoteCod(Int64 Address, out UInt32 Cod)
    {
      Cod = 0;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetRemoteCod(Address, out Cod);
    }

    public Int32 GetRemoteDeviceType(Int64 Address, out soldeTixDeviceType DeviceType)
    {
      DeviceType = soldeTixDeviceType.dtUnknown;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetRemoteDeviceType(Address, out DeviceType);
    }

    public Int32 GetRemoteName(Int64 Address, out String Name)
    {
      Name = "";
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetRemoteName(Address, out Name);
    }

    public Int32 GetRemotePaired(Int64 Address, out Boolean Paired)
    {
      Paired = false;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetRemotePaired(Address, out Paired);
    }

    public Int32 GetRemoteConnectedStatus(Int64 Address, out Boolean Connected)
    {
      Connected = false;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetRemoteConnectedStatus(Address, out Connected);
    }

    public Int32 GetRemoteRssi(Int64 Address, out SByte Rssi)
    {
      Rssi = 0;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetRemoteRssi(Address, out Rssi);
    }
    #endregion

    #region Pairing
    // Starts pairing with a remote device; OnAuthenticationCompleted reports the
    // result. While it runs, Pairing is true and PairAddress names the device.
    public Int32 RemotePair(Int64 Address, soldeTixPairingMethod Method = soldeTixPairingMethod.pmAuto)
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;

      // The pairing state is set before the backend call and reset if that call fails. A new call
      // replaces PairAddress without checking whether Pairing is already set.
      FPairing = true;
      FPairAddress = Address;
      Result = HalRemotePair(Address, Method);
      if (Result != wclErrors.WCL_E_SUCCESS)
      {
        FPairing = false;
        FPairAddress = 0;
      }
      return Result;
    }

    // Removes the pairing with a remote device. With CheckPaired set a device
    // that is not paired gives WCL_E_BLUETOOTH_DEVICE_NOT_PAIRED; the
    // connections unpair the devices they paired themselves without the check.
    public Int32 RemoteUnpair(Int64 Address, soldeTixPairingMethod Method = soldeTixPairingMethod.pmAuto,
      Boolean CheckPaired = true)
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;

      // With CheckPaired, an error from reading the paired state is returned as is, and nothing is
      // unpaired.
      if (CheckPaired)
      {
        Boolean Paired;
        Result = HalGetRemotePaired(Address, out Paired);
        if (Result != wclErrors.WCL_E_SUCCESS)
          return Result;
        if (!Paired)
          return soldeTixManager.WCL_E_BLUETOOTH_DEVICE_NOT_PAIRED;
      }

      return HalRemoteUnpair(Address, Method);
    }
    #endregion

    #region Connections
    // Creates a connection object of the given kind for a component. The
    // component hands it back with RegisterConnection once it tried to start it.
    public Int32 CreateConnection(soldeTixConnectionType ConnectionType, out wclCustomConnection Connection)
    {
      Connection = null;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      // A failed check leaves Connection null; the component must not register or use it then.
      return HalCreateConnection(ConnectionType, out Connection);
    }

    // Keeps a started connection (Result is the start result: a connection that
    // failed to start is not kept), so it hears when the radio becomes
    // unavailable.
    public void RegisterConnection(wclCustomConnection Connection, Int32 Result)
    {
      // Both a null connection and a failed start are ignored. Contains keeps a connection from
      // being listed twice, so it is notified once.
      if (Connection == null || Result != wclErrors.WCL_E_SUCCESS)
        return;

      lock (FCS)
      {
        if (!FConnections.Contains(Connection))
          FConnections.Add(Connection);
      }
    }

    // Forgets a connection that was closed or disconnected.
    public void RemoveConnection(wclCustomConnection Connection)
    {
      if (Connection == null)
        return;

      lock (FCS)
        FConnections.Remove(Connection);
    }
    #endregion

    #region Virtual COM ports
    public Int32 CreateComPort(Int64 Address, Guid Service, out UInt16 Number)
    {
      // Number stays 0 when the check fails.
      Number = 0;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalCreateComPort(Address, Service, out Number);
    }

    public Int32 DestroyComPort(UInt16 Number)
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalDestroyComPort(Number);
    }

    public Int32 EnumComPorts(out wclVirtualComPort[] ComPorts)
    {
      ComPorts = null;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalEnumComPorts(out ComPorts);
    }

    // The radio's virtual COM ports; null when there are none or they can not
    // be read.
    public wclVirtualComPort[] ComPorts
    {
      get
      {
        wclVirtualComPort[] Ports;
        // The error code is dropped, so a failed check and a failed enumeration both show as null.
        if (EnumComPorts(out Ports) != wclErrors.WCL_E_SUCCESS)
          return null;
        return Ports;
      }
    }

    public Int32 InstallDevice(Int64 Address, Guid Service)
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalInstallDevice(Address, Service);
    }

    public Int32 UninstallDevice(Int64 Address, Guid Service)
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalUninstallDevice(Address, Service);
    }
    #endregion

    #region LE parameters
    public Int32 SetLeScanParams(UInt16 Interval, UInt16 Window)
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalSetLeScanParams(Interval, Window);
    }

    public Int32 GetLeScanParams(out UInt16 Interval, out UInt16 Window)
    {
      Interval = 0;
      Window = 0;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetLeScanParams(out Interval, out Window);
    }

    public Int32 ResetLeScanParams()
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalResetLeScanParams();
    }

    public Int32 SetLeAdvParams(UInt16 Interval)
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalSetLeAdvParams(Interval);
    }

    public Int32 GetLeAdvParams(out UInt16 Interval)
    {
      Interval = 0;
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalGetLeAdvParams(out Interval);
    }

    public Int32 ResetLeAdvParams()
    {
      Int32 Result = CheckAvailable();
      if (Result != wclErrors.WCL_E_SUCCESS)
        return Result;
      return HalResetLeAdvParams();
    }
    #endregion

    #region Properties
    // The stack the radio works through.
    public soldeTixApi Api
    {
      // Read through the backend on each access; MessageReceived compares it with each message's
      // Api and stamps it on the messages it creates.
      get { return HalGetApi(); }
    }

    public String ApiName
    {
      get { return HalGetApiName(); }
    }

    // The radio is opened and its hardware is ready.
    public Boolean Available
    {
      // FActive is tested first, so HalGetAvailable is not called on a radio that is not open.
      get { return FActive && HalGetAvailable(); }
    }

    // The radio's hardware is present.
    public Boolean Plugged
    {
      // Plugged can be true while Available is false, for example when the hardware is present but
      // the radio is turned off.
      get { return FActive && HalGetPlugged(); }
    }

    public Boolean Discovering
    {
      get { return FDiscovering; }
    }

    // The running discovering looks for Bluetooth LE devices.
    public Boolean LeDiscovering
    {
      // FLeDiscovering alone may hold a stale value, so both flags are combined.
      get { return FDiscovering && FLeDiscovering; }
    }

    // Classic discovering also checks the paired devices: a paired device is
    // reported found only when it answers (the stack lists paired devices
    // whether they are in range or not). Off by default.
    public Boolean ClassicDiscoveringCheckPaired
    {
      get { return FClassicDiscoveringCheckPaired; }
      // The setter only stores the value, so a change takes effect when the backend next reads it.
      set { FClassicDiscoveringCheckPaired = value; }
    }

    public Boolean Pairing
    {
      get { return FPairing; }
    }

    public Int64 PairAddress
    {
      // PairAddress is 0 whenever Pairing is false after a completion, a failed start or Close.
      get { return FPairAddress; }
    }

    public soldeTixManager Manager
    {
      get { return FManager; }
    }

    // The backend posts its messages here.
    protected wclMessageReceiver Receiver
    {
      // Protected so that backends can post to it; posting only takes effect while the receiver is
      // open, between Open and Close.
      get { return FReceiver; }
    }
    #endregion

    #region Events
    public event soldeTixDeviceResultEvent OnAuthenticationCompleted;
    public event soldeTixConfirmEvent OnConfirm;
    public event soldeTixDeviceEvent OnDeviceFound;
    public event soldeTixResultEvent OnDiscoveringCompleted;
    public event soldeTixEvent OnDiscoveringStarted;
    public event soldeTixIoCapabilityRequestEvent OnIoCapabilityRequest;
    public event soldeTixNumericComparisonEvent OnNumericComparison;
    public event soldeTixOobDataRequestEvent OnOobDataRequest;
    public event soldeTixPasskeyNotificationEvent OnPasskeyNotification;
    public event soldeTixPasskeyRequestEvent OnPasskeyRequest;
    public event soldeTixPinRequestEvent OnPinRequest;
    public event soldeTixProtectionLevelRequestEvent OnProtectionLevelRequest;
    public event soldeTixEvent OnStatusChanged;
    #endregion
  }
}
