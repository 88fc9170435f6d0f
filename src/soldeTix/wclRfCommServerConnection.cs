using System;

using wclCommon;
using wclCommunication;

namespace soldeTix
{
  // wclRfCommServerConnection is base class for RFCOMM
  // server connections that listen for remote clients.
  public abstract class wclRfCommServerConnection : wclServerDataConnection
  {
    internal soldeTixRadio FRadio;

    private Boolean FAuthentication;
    private Byte FAssignedChannel;
    private Byte FChannel;
    private Boolean FEncryption;
    private Guid FService;
    private String FServiceName;

    protected override void MessageReceived(wclMessage Message)
    {
      base.MessageReceived(Message);

      if (wclMessageCategory.mcBluetooth != Message.Category)
        return;

      soldeTixMessage M = (soldeTixMessage)Message;

      if (M.Api == this.FRadio.Api && (int)soldeTixMessage.WCL_MSG_ID_BLUETOOTH_RADIO_UNAVAILABLE == M.Id)
      {
        soldeTixRadioUnavailableMessage RM = (soldeTixRadioUnavailableMessage)Message;
        InternalClose(RM.Reason);
      }
    }

    protected void SetAssignedChannel(Byte Channel)
    {
      this.FAssignedChannel = Channel;
    }

    protected virtual void DoGetSdpAttributes(out UInt16[] Protocols,
      out soldeTixSdpProfile[] Profiles, out Byte[] Formats, out UInt32 Cod)
    {
      Protocols = null;
      Profiles = null;
      Formats = null;
      Cod = 0;

      if (this.GetSdpAttributes != null)
        this.GetSdpAttributes(this, out Protocols, out Profiles, out Formats, out Cod);
    }

    // Creates instance of the class and initializes all
    // internal variables.
    public wclRfCommServerConnection( soldeTixRadio Radio)
		{
      if ( null == Radio )
        throw new wclECritical("Radio parameter can not be nil!");

      this.FAuthentication = true;
      this.FAssignedChannel = 0;
      this.FChannel = 0;
      this.FEncryption = false;
      this.FRadio = Radio;
      this.FService = wclUUIDs.SerialPortServiceClass_UUID;
      this.FServiceName = "";

      this.GetSdpAttributes = null;
    }

    // Starts listening for client connections in listening mode
    // for the Service with specified parameters.
    //
    // Return values:
    // wcl_BLT_E_CONNECTION_INVALID_PARAMETER
    // Invalid parameter was specified.
    //
    // wcl_BLT_E_CONNECTION_INVALID_STATE
    // Operation invalid at the time. You can not listen when
    // the Connection object is not in the disconnected state.
    // You should call the Close method then repeat the Listen
    // operation.
    public Int32 Listen(Guid Service, String ServiceName = "", Byte Channel = 0,
      Boolean Authentication = true, Boolean Encryption = false)
    {
      if (wclServerState.ssClosed != State)
        return wclErrors.WCL_E_BLUETOOTH_CONNECTION_INVALID_STATE;

      if (null == this.FRadio || Channel > 32 || ServiceName.Length > 127)
        return wclErrors.WCL_E_INVALID_PARAMETER;

      if (!Authentication)
        if (Encryption)
          return wclErrors.WCL_E_INVALID_PARAMETER;

      this.FAuthentication = Authentication;
      this.FChannel = Channel;
      this.FEncryption = Encryption;
      this.FService = Service;
      this.FServiceName = ServiceName;

      return Listen();
    }

    // Indicates connection should be authenticated.
    public Boolean Authentication
    {
      get { return this.FAuthentication; }
    }

    // Service channel number this connection is assigned to.
    public Byte AssignedChannel
    {
      get { return this.FAssignedChannel; }
    }

    // Service channel number of the server.
    public Byte Channel
    {
      get { return this.FChannel; }
    }

    // Indicates connection should be encrypted.
    public Boolean Encryption
    {
      get { return this.FEncryption; }
    }

    // Bluetooth radio module that handles the connection.
    public soldeTixRadio Radio
    {
      get { return this.FRadio; }
    }

    // Service UUID of the remote server.\n
    // If the channel is not specified then it is resolved
    // with service.
    public Guid Service
    {
      get { return this.FService; }
    }

    // Service name of the remove server.
    public String ServiceName
    {
      get { return this.FServiceName; }
    }

    // Occurs when server connection needs to publish SDP
    // record to advertise itself. The attributes are written
    // to the SDP database.
    public event soldeTixGetSdpAttributesEvent GetSdpAttributes;
  }
}
