using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

using wclCommon;
using wclCommunication;

namespace soldeTix
{
  // The class soldeTixManager provides possibilities
  // to work with Bluetooth radio modules (detect, gather
  // information, discover devices and services (SDP),
  // connect, send and receive data).
  // The general use scenario is:
  // - Open Bluetooth radio module;
  // - Work with radio;
  // - Close Bluetooth radio module.
  // The BlueSoleil, Microsoft Windows or Toshiba stack
  // should be installed to use a Bluetooth radio module
  // of any kind (internal integrated to a laptop,
  // external USB or PCMCIA adapter).
  // You have to handle OnConfirm, OnNumericComparison,
  // OnOobDataRequest, OnPasskeyNotification, OnPasskeyRequest
  // and OnPinRequest events if you set the HandlePairing
  // parameter to false in call to the Open method.
  public partial class soldeTixManager
  {
    private const Int32 WCL_E_BLUETOOTH_MANAGER_EXISTS = 0x00050003;
    private const Int32 WCL_E_BLUETOOTH_LE_RADIO_NOT_FOUND = 0x000510BE;
    private const Int32 WCL_E_BLUETOOTH_CLASSIC_RADIO_NOT_FOUND = 0x000500A8;

    private Boolean FActive;
    private Object FCS;
    private Boolean FHandlePairing;
    private IntPtr FInstance;
    private List<soldeTixRadio> FRadios;
    private wclMessageReceiver FReceiver;
    private Boolean FUseBled112;

    private void MessageReceived(wclMessage Message)
    {
      if ( FUseBled112 &&  
        wclMessageCategory.mcPnPEvent == Message.Category && 
        (Int32)wclPnPEventType.HardwareChanged == Message.Id )
      {
        wclHardwareChangeMessage HwMsg = (wclHardwareChangeMessage)Message;
        if (HwMsg.Inserted && wclSetupApi.GUID_SERIAL_PORT == HwMsg.DeviceClass )
        {
          String COM = "";

          if (wclBled112.GetPort(HwMsg.Instance, out COM ) )
          {
            Boolean TheSameCOM = false;

            if (this.FRadios.Count > 0)
            {
              foreach (soldeTixRadio R in FRadios)
              {
                if (R.ApiName.Contains(COM) )
                {
                  TheSameCOM = true;
                  break;
                }
              }
            }

            if (!TheSameCOM)
            {
              AddRadio(wclBled112.Load(this, COM));
            }
          }
        }
      }
    }

    private void AddRadio(soldeTixRadio Radio)
    {
      if ( Radio.Open() == wclErrors.WCL_E_SUCCESS)
        FRadios.Add(Radio);
    }

    protected virtual void DoAfterOpen()
    {
      if (this.AfterOpen != null)
        this.AfterOpen(this, EventArgs.Empty);
    }

    protected internal virtual void DoAuthenticationCompleted(soldeTixRadio Radio, Int64 Address, Int32 Error)
    {
      if (this.OnAuthenticationCompleted != null)
        this.OnAuthenticationCompleted(this, Radio, Address, Error);
    }

    protected virtual void DoBeforeClose()
    {
      if (this.BeforeClose != null)
        this.BeforeClose(this, EventArgs.Empty);
    }

    protected virtual void DoClosed()
    {
      if (this.OnClosed != null)
        this.OnClosed(this, EventArgs.Empty);
    }

    protected internal virtual void DoConfirm(soldeTixRadio Radio, Int64 Address, ref Boolean Confirm)
    {
      if (this.OnConfirm != null)
        this.OnConfirm(this, Radio, Address, out Confirm);
    }

    protected internal virtual void DoDeviceFound(soldeTixRadio Radio, Int64 Address)
    {
      if (this.OnDeviceFound != null)
        this.OnDeviceFound(this, Radio, Address);
    }

    protected internal virtual void DoDiscoveringCompleted(soldeTixRadio Radio, Int32 Error)
    {
      if (this.OnDiscoveringCompleted != null)
        this.OnDiscoveringCompleted(this, Radio, Error);
    }

    protected internal virtual void DoDiscoveringStarted(soldeTixRadio Radio)
    {
      if (this.OnDiscoveringStarted != null)
        this.OnDiscoveringStarted(this, Radio);
    }

    protected internal virtual void DoIoCapabilityRequest(soldeTixRadio Radio, Int64 Address, ref soldeTixMitmProtection Mitm, ref soldeTixIoCapability IoCapability, ref Boolean OobPresent)
    {
      if (this.OnIoCapabilityRequest != null)
        this.OnIoCapabilityRequest(this, Radio, Address, out Mitm, out IoCapability, out OobPresent);
    }

    protected internal virtual void DoNumericComparison(soldeTixRadio Radio, Int64 Address, UInt32 Number, ref Boolean Confirm)
    {
      if (this.OnNumericComparison != null)
        this.OnNumericComparison(this, Radio, Address, Number, out Confirm);
    }

    protected internal virtual void DoOobDataRequest(soldeTixRadio Radio, Int64 Address, ref soldeTixOobData OobData)
    {
      if (this.OnOobDataRequest != null)
        this.OnOobDataRequest(this, Radio, Address, out OobData);
    }

    protected internal virtual void DoPasskeyNotification(soldeTixRadio Radio, Int64 Address, UInt32 Passkey)
    {
      if (this.OnPasskeyNotification != null)
        this.OnPasskeyNotification(this, Radio, Address, Passkey);
    }

    protected internal virtual void DoPasskeyRequest(soldeTixRadio Radio, Int64 Address, ref UInt32 Passkey)
    {
      if (this.OnPasskeyRequest != null)
        this.OnPasskeyRequest(this, Radio, Address, out Passkey);
    }

    protected internal virtual void DoPinRequest(soldeTixRadio Radio, Int64 Address, ref String Pin)
    {
      if (this.OnPinRequest != null)
        this.OnPinRequest(this, Radio, Address, out Pin);
    }

    protected internal virtual void DoProtectionLevelRequest(soldeTixRadio Radio, Int64 Address, ref soldeTixLeProtectionLevel Protection)
    {
      if (this.OnProtectionLevelRequest != null)
        this.OnProtectionLevelRequest(this, Radio, Address, out Protection);
    }

    protected internal virtual void DoStatusChanged(soldeTixRadio Radio)
    {
      if (this.OnStatusChanged != null)
        this.OnStatusChanged(this, Radio);
    }

    // Creates instance of the class and initializes all
    // internal variables.
    // Should not be used.
    // Use Open method to create and open Bluetooth manager.
    public soldeTixManager()
    {
      this.FActive = false;
      this.FInstance = IntPtr.Zero;
      this.FHandlePairing = true;
      this.FRadios = new List<soldeTixRadio>();
      this.FUseBled112 = true;

      this.FReceiver = new wclMessageReceiver();
      this.FReceiver.OnMessage += MessageReceived;
      this.FCS = new Object();

      {
        // event handlers

        this.AfterOpen = null;
        this.BeforeClose = null;
        this.OnAuthenticationCompleted = null;
        this.OnClosed = null;
        this.OnConfirm = null;
        this.OnDeviceFound = null;
        this.OnDiscoveringCompleted = null;
        this.OnDiscoveringStarted = null;
        this.OnIoCapabilityRequest = null;
        this.OnNumericComparison = null;
        this.OnOobDataRequest = null;
        this.OnPasskeyNotification = null;
        this.OnPasskeyRequest = null;
        this.OnPinRequest = null;
        this.OnProtectionLevelRequest = null;
        this.OnStatusChanged = null;
      }
    }

    // Releases all allocated resources and destroys
    // instance of the class.
    ~soldeTixManager()
    {
      Close();

      this.FCS = null;
      this.FRadios = null;
      this.FReceiver = null;
    }

    // Closes Bluetooth radio manager.
    // You have to call the Open method to init Bluetooth
    // stack again.
    // If Bluetooth radio manager was not opened then
    // wcl_BLT_E_MANAGER_NOT_OPENED code will be returned.
    // Feel free to call this method at any time if you
    // are not sure it is opened.
    public Int32 Close()
    {
      lock( this.FCS )
      {
        if (! this.FActive )
          return wclErrors.WCL_E_BLUETOOTH_MANAGER_NOT_OPENED;

        this.FReceiver.Close();
        
        DoBeforeClose();
       
        for (int i = 0; i < this.Count; i++ )
          this[i].Close();

        this.FRadios.Clear();

        wclWinAPI.CloseHandle(this.FInstance);
        this.FInstance = IntPtr.Zero;

        this.FActive = false;
        this.FUseBled112 = true;
        
        DoClosed();

        return wclErrors.WCL_E_SUCCESS;
      }
    }

    // Opens Bluetooth radio manager.
    // HandlePairing parameter specifies should the component
    // handle radio pairing (authentication) and requests.
    // If HandlePairing is set to false then you need to handle
    // the following events: OnConfirm, OnNumericComparison,
    // OnOobDataRequest, OnPasskeyNotification, OnPasskeyRequest
    // and OnPinRequest.
    // After the Bluetooth module was successfully opened you
    // can work with it.
    // Should be closed with calling to the Close method.
    //
    // Return values:
    // WCL_E_SUCCESS
    // Opened successfully.
    //
    // WCL_E_INVALID_PARAMETER
    // Bluetooth API to be initialized was not specified.
    //
    // wcl_BLT_E_MANAGER_ALREADY_OPENED
    // Bluetooth radio manager was already opened by another
    // instance of the application or by another manager.
    //
    // wcl_BLT_E_FAILED_CREATE_SYNCHRONIZATION_OBJECT
    // Failed to create synchronization object to verify
    // Bluetooth radio manager was open ealier.
    //
    // wcl_BLT_E_FAILED_OPEN_BLUETOOTH_MANAGER_GENERIC
    // Failed to open Bluetooth radio manager.
    public Int32 Open(soldeTixApi Apis, Boolean HandlePairing = true)
    {
      if (soldeTixApi.baUnknown == Apis)
        return wclErrors.WCL_E_INVALID_PARAMETER;

      lock (this.FCS)
      {
        if (this.FActive)
          return wclErrors.WCL_E_BLUETOOTH_MANAGER_ALREADY_OPENED;

        this.FInstance = wclHelpers.CreateMutex(this.GetType().Name, true, false);

        if (IntPtr.Zero == this.FInstance)
          return wclErrors.WCL_E_FAILED_CREATE_SYNCHRONIZATION_OBJECT;

        if (wclWinErrors.ERROR_ALREADY_EXISTS == Marshal.GetLastWin32Error())
        {
          wclWinAPI.CloseHandle(this.FInstance);
          this.FInstance = IntPtr.Zero;

          return WCL_E_BLUETOOTH_MANAGER_EXISTS;
        }

        Int32 Result = this.FReceiver.Open();

        if ( wclErrors.WCL_E_SUCCESS == Result)
        {
          this.FActive = true;
          this.FHandlePairing = HandlePairing;
          this.FUseBled112 = 0 != ( Apis & soldeTixApi.baBled112);

          if ( this.FUseBled112 )
          {
            foreach(String COM in wclBled112.EnumDevices())
            AddRadio(wclBled112.Load(this, COM));
          }

          if ( 0 != ( Apis & soldeTixApi.baMicrosoft))
            AddRadio(wclMicrosoft.Load(this));

          if ( 0 != ( Apis & soldeTixApi.baBlueSoleil))
            AddRadio(wclBlueSoleil.Load(this));

          if ( 0 != ( Apis & soldeTixApi.baToshiba))
            AddRadio(wclToshiba.Load(this));

          DoAfterOpen();
        }

        if (wclErrors.WCL_E_SUCCESS != Result )
        {
          wclWinAPI.CloseHandle(this.FInstance);
          this.FInstance = IntPtr.Zero;
        }

        return Result;
      }
    }

    // Opens Bluetooth radio manager.
    // HandlePairing parameter specifies should the component
    // handle radio pairing (authentication) and requests.
    // If HandlePairing is set to false then you need to handle
    // the following events: OnConfirm, OnNumericComparison,
    // OnOobDataRequest, OnPasskeyNotification, OnPasskeyRequest
    // and OnPinRequest.
    // After the Bluetooth module was successfully opened you
    // can work with it.
    // Should be closed with calling to the Close method.
    //
    // Return values:
    // WCL_E_SUCCESS
    // Opened successfully.
    //
    // WCL_E_INVALID_PARAMETER
    // Bluetooth API to be initialized was not specified.
    //
    // wcl_BLT_E_MANAGER_ALREADY_OPENED
    // Bluetooth radio manager was already opened by another
    // instance of the application or by another manager.
    //
    // wcl_BLT_E_FAILED_CREATE_SYNCHRONIZATION_OBJECT
    // Failed to create synchronization object to verify
    // Bluetooth radio manager was open ealier.
    //
    // wcl_BLT_E_FAILED_OPEN_BLUETOOTH_MANAGER_GENERIC
    // Failed to open Bluetooth radio manager.
    public Int32 Open( Boolean HandlePairing = true)
    {
      soldeTixApi Apis = soldeTixApi.baBlueSoleil |
        soldeTixApi.baMicrosoft | soldeTixApi.baToshiba | soldeTixApi.baBled112;

      return Open(Apis, HandlePairing);
    }

    public Int32 GetRadio(out soldeTixRadio Radio)
    {
      Radio = null;

      lock (this.FCS)
      {
        if (!this.FActive)
          return wclErrors.WCL_E_BLUETOOTH_MANAGER_NOT_OPENED;

        if (this.Count == 0)
          return wclErrors.WCL_E_BLUETOOTH_API_NOT_INITIALIZED;

        foreach (soldeTixRadio R in FRadios)
        {
          if (R.Available)
          {
            Radio = R;
            return wclErrors.WCL_E_SUCCESS;
          }
        }
      }

      return wclErrors.WCL_E_BLUETOOTH_RADIO_NOT_FOUND;
    }

    public Int32 GetLeRadio(out soldeTixRadio Radio)
    {
      Radio = null;

      lock (this.FCS)
      {
        if (!this.FActive)
          return wclErrors.WCL_E_BLUETOOTH_MANAGER_NOT_OPENED;

        if (this.Count == 0)
          return wclErrors.WCL_E_BLUETOOTH_API_NOT_INITIALIZED;

        // need to find LE capable radio (HCI version 6 or later)

        foreach (soldeTixRadio R in FRadios)
        {
          if (R.Available && soldeTixApi.baToshiba != R.Api )
          {
            if (soldeTixApi.baBled112 == R.Api )
            {
              Radio = R;
              return wclErrors.WCL_E_SUCCESS;
            }

            Byte HciVersion;
            UInt16 HciRevision;

            // Toshiba stack doesn't support HCI specification version

            if (wclErrors.WCL_E_SUCCESS == R.GetHciVersion(out HciVersion, out HciRevision))
            {
              if (HciVersion >= 6 )
              {
                if (soldeTixApi.baBlueSoleil == R.Api )
                {
                  Radio = R;
                  return wclErrors.WCL_E_SUCCESS;
                }

                if (soldeTixApi.baMicrosoft == R.Api)
                {
                  Boolean Supported = true;

                  if (wclWinVer.verWin10 == wclOsVersion.OsVersion)
                    Supported = wclOsVersion.OsBuild >= 10240;

                  if (Supported && wclOsVersion.OsVersion >= wclWinVer.verWin8)
                  {
                    Radio = R;
                    return wclErrors.WCL_E_SUCCESS;
                  }
                }
              }
            }
          }
        }
      }

      return WCL_E_BLUETOOTH_LE_RADIO_NOT_FOUND;
    }

    public Int32 GetClassicRadio(out soldeTixRadio Radio)
    {
      Radio = null;

      lock (this.FCS)
      {
        if (!this.FActive)
          return wclErrors.WCL_E_BLUETOOTH_MANAGER_NOT_OPENED;

        if (this.Count == 0)
          return wclErrors.WCL_E_BLUETOOTH_API_NOT_INITIALIZED;

        foreach (soldeTixRadio R in FRadios)
        {
          if (R.Available && soldeTixApi.baBled112 != R.Api )
          {
            Radio = R;
            return wclErrors.WCL_E_SUCCESS;
          }
        }
      }

      return WCL_E_BLUETOOTH_CLASSIC_RADIO_NOT_FOUND;
    }

    // Indicates Bluetooth radio manager opened.
    public Boolean Active
    {
      get { return this.FActive; }
    }

    // Indicates should the component handle radio
    // pairing (authentication) and requests.
    public Boolean HandlePairing
    {
      get { return this.FHandlePairing; }
    }

    // Returns number of initialized Bluetooth radio modules.
    // Can be 0 if Bluetooth radio manager was not opened or
    // Bluetooth stack was not initialized.
    public Int32 Count
    {
      get
      {
        lock (this.FCS)
        {
          if (!this.FActive)
            return 0;

          return this.FRadios.Count;
        }
      }
    }

    // Returns Bluetooth radio module by specified index.
    public soldeTixRadio this[Int32 Index]
    {
      get
      {
        lock (this.FCS)
        {
          if (!this.FActive)
            return null;

          return this.FRadios[Index];
        }
      }
    }

    // Occurs after Bluetooth radio manager was successfully opened.
    public event EventHandler AfterOpen;
    // Occurs when Bluetooth radio manager is about to close its active instance.
    public event EventHandler BeforeClose;

    // Specifies handler of the OnAuthenticationCompleted event of
    // Bluetooth radio and BluetoothManager modules.\n
    // OnAuthenticationCompleted event is triggered when the remote
    // device paired.\n
    // Radio parameter specifies the Bluetooth radio that handles the pairing.\n
    // Address parameter specifies the address of the Bluetooth remote device
    // where pairing happened.\n
    // Error error code of the pairing that happened. It means: 0 - successful
    // authentication; otherwise - authentication failed.
    public event soldeTixDeviceResultEvent OnAuthenticationCompleted;
    // Occurs after Bluetooth radio manager was successfully closed.
    public event EventHandler OnClosed;
    // Specifies handler of the OnConfirm event of Bluetooth radio and
    // BluetoothManager modules.\n
    // OnConfirm event is used to confirm passkey, triggered during pairing only if
    // HandlePairing parameter of the call to Open method is set to false.\n
    // "Radio" parameter specifies Bluetooth radio module that triggers the event.\n
    // "Address" parameter specifies Bluetooth remote device's address where event
    // comes from.\n
    // "Confirm" parameter specifies whether pairing should be confirmed. You have to
    // assign true to confirm the pairing or false to reject it.
    public event soldeTixConfirmEvent OnConfirm;
    // Specifies handler of the OnDevificeFound event of Bluetooth radio and
    // BluetoothManager modules.\n
    // OnDeviceFound event is used to report that device found, triggered
    // during discovering process.\n
    // "Radio" parameter specifies Bluetooth radio module that triggers the event.\n
    // "Address" parameter specifies Bluetooth address of the device that was found.
    public event soldeTixDeviceEvent OnDeviceFound;
    // Specifies handler of the OnDiscoveringCompleted event of the Bluetooth
    // radio and BluetoothManager modules.\n
    // OnDiscoveringCompleted event is used to notify that discovering process
    // was completed.\n
    // "Radio" parameter indicates the Bluetooth radio that triggers the event.\n
    // "Error" parameter is the error code of the discover process completion.
    public event soldeTixResultEvent OnDiscoveringCompleted;
    // Specifies handler of the OnDiscoveringStarted event of the Bluetooth radio
    // and BluetoothManager modules.\n
    // OnDiscoveringStarted event is used to notify that discovering process
    // was started.\n
    // "Radio" parameter indicates the Bluetooth radio that triggers the event.
    public event soldeTixEvent OnDiscoveringStarted;
    // Specifies handler of the OnIoCapabilityRequest event of Bluetooth radio and
    // BluetoothManager modules.\n
    // OnIoCapabilityRequest event is used to obtain local MITM Protection and
    // IO Capabilities, triggered during pairing only if HandlePairing parameter of
    // the call to Open method is set to false.\n
    // "Radio" parameter specifies Bluetooth radio module that triggers the event.\n
    // "Address" parameter specifies Bluetooth remote device's address where event
    // comes from.\n
    // "Mitm" parameter specifies the set of Bluetooth specific parameters needed to
    // determine the local MITM protection requirements.\n
    // "IoCapability" parameter specifies the set of local IO Capabilities supported
    // by the user's Bluetooth software.\n
    // "OobPresent" parameter specifies whether local OOB data should be used during
    // pairing.
    public event soldeTixIoCapabilityRequestEvent OnIoCapabilityRequest;
    // Specifies handler of the OnNumericComparison event of Bluetooth radio and
    // BluetoothManager modules.\n
    // OnNumericComparison event is used to confirm numeric comparison during pairing,
    // triggered only if HandlePairing parameter of the call to Open method is set to
    // false.\n
    // "Radio" parameter specifies Bluetooth radio module that triggers the event.\n
    // "Address" parameter specifies Bluetooth remote device's address where event
    // comes from.\n
    // "Number" parameter specifies the number to be confirmed.\n
    // "Confirm" parameter specifies whether pairing should be confirmed. You have to
    // assign true to confirm the pairing or false to reject it.
    public event soldeTixNumericComparisonEvent OnNumericComparison;
    // Specifies handler of the OnOobDataRequest event of Bluetooth radio and
    // BluetoothManager modules.\n
    // OnOobDataRequest event is used to provide OOB data needed to continue the
    // pairing process, triggered only if HandlePairing parameter of the call to Open
    // method is set to false.\n
    // "Radio" parameter specifies Bluetooth radio module that triggers the event.\n
    // "Address" parameter specifies Bluetooth remote device's address where event
    // comes from.\n
    // "OobData" parameter specifies the OOB data information that was provided.
    public event soldeTixOobDataRequestEvent OnOobDataRequest;
    // Specifies handler of the OnPasskeyNotification event of Bluetooth radio and
    // BluetoothManager modules.\n
    // OnPasskeyNotification event is used to display the passkey to be received by
    // the user during pairing, triggered only if HandlePairing parameter of
    // the call to Open method is set to false.\n
    // "Radio" parameter specifies Bluetooth radio module that triggers the event.\n
    // "Address" parameter specifies Bluetooth remote device's address where event
    // comes from.\n
    // "Passkey" parameter specifies passkey to be displayed..
    public event soldeTixPasskeyNotificationEvent OnPasskeyNotification;
    // Specifies handler of the OnPasskeyRequest event of Bluetooth radio and
    // BluetoothManager modules.\n
    // OnPasskeyRequest event is used to get passkey to continue pairing, triggered
    // during pairing only if HandlePairing parameter of the call to Open method is
    // set to false.\n
    // "Radio" parameter specifies Bluetooth radio module that triggers the event.\n
    // "Address" parameter specifies Bluetooth remote device's address where event
    // comes from.\n
    // "Passkey" parameter specifies the passkey that was entered by the user.
    public event soldeTixPasskeyRequestEvent OnPasskeyRequest;
    // Specifies handler of the OnPinRequest event of Bluetooth radio and
    // BluetoothManager modules.\n
    // OnPinRequest event is used to obtain pin, triggered during pairing only if
    // HandlePairing parameter of the call to Open method is set to false.\n
    // "Radio" parameter specifies Bluetooth radio module that triggers the event.\n
    // "Address" parameter specifies Bluetooth remote device's address where event
    // comes from.\n
    // "Pin" parameter specifies pin code that was entered by the user.
    public event soldeTixPinRequestEvent OnPinRequest;
    // Specifies handler of the OnProtectionLevelRequest event of Bluetooth radio
    // and BluetoothManager modules.\n
    // OnProtectionLevelRequest event is used to get required protection level when
    // descriptors are indicated.\n
    // "Radio" parameter specifies Bluetooth radio module that triggers the event.\n
    // "Address" parameter specifies Bluetooth remote device's address where event
    // comes from.\n
    // "Protection" parameter specifies required protection level.
    public event soldeTixProtectionLevelRequestEvent OnProtectionLevelRequest;
    // Specifies handler of the OnStatusChanged event of the Bluetooth radio and
    // BluetoothManager modules.\n
    // OnStatusChanged event is used to notify the Bluetooth radio and
    // BluetoothManager that internal states have changed. These states are: Active,
    // Connected, DeviceClass, Discovering, DiscoveryTimeout, Features, HciRevision,
    // HciVersion, LmpSubVersion, LmpVersion, Manufacturer, Paired, Revision, Mode,
    // Name.\n
    // Radio parameter specifies the Bluetooth radio where the status change
    // happened.
    public event soldeTixEvent OnStatusChanged;
  }
}
