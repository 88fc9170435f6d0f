using System;

using wclCommon;
using wclCommunication;

namespace soldeTix
{
  // wclRfCommClientConnection provides methods and
  // properties for the RFCOMM connection client protocol.
  // It is base class  that is designed  to serve to write
  // your own client connection layers such as serial port,
  // OBEX, etc. It provides all functionality to establish
  // connection to the Bluetooth remove server.
  public abstract class wclRfCommClientConnection : wclClientDataConnection
  {
    internal soldeTixRadio FRadio;

    private Int64 FAddress;
    private Boolean FAuthentication;
    private Byte FChannel;
    private Boolean FEncryption;
    private Guid FService;

    protected override void MessageReceived(wclMessage Message)
    {
      base.MessageReceived(Message);

      if (wclMessageCategory.mcBluetooth != Message.Category)
        return;

      soldeTixMessage M = (soldeTixMessage)Message;

      if (M.Api == this.FRadio.Api && (int)soldeTixMessage.WCL_MSG_ID_BLUETOOTH_RADIO_UNAVAILABLE == M.Id)
      {
        soldeTixRadioUnavailableMessage RM = (soldeTixRadioUnavailableMessage)Message;
        InternalDisconnect(RM.Reason);
      }
    }

    // Creates instance of the class and initializes all
    // internal variables.
    public wclRfCommClientConnection(soldeTixRadio Radio)
    {
      if ( null == Radio )
        throw new wclECritical("Radio parameter can not be nil!");

      this.FAddress = 0;
      this.FAuthentication = false;
      this.FChannel = 0;
      this.FEncryption = false;
      this.FRadio = Radio;
      this.FService = wclUUIDs.Bluetooth_Base_UUID;
    }

    // Connects to the remote server with specified parameters.
    //
    // Return values:
    // wcl_BLT_E_CONNECTION_INVALID_PARAMETER
    // Invalid parameter was specified.
    //
    // wcl_BLT_E_CONNECTION_INVALID_STATE
    // Operation was invalid at the time. You can not connect
    // to the remote device when the Connection object is not
    // in the disconnected state. You should call the Disconnect
    // method then repeat the Connect operation.
    public Int32 Connect(Int64 Address, Guid Service, Byte Channel = 0,
      Boolean Authentication = true, Boolean Encryption = false, UInt32 Timeout = 10000)
    {
      if (wclClientState.csDisconnected != State )
        return wclErrors.WCL_E_BLUETOOTH_CONNECTION_INVALID_STATE;

      if (null == this.FRadio || 0 == Address || Channel > 32)
        return wclErrors.WCL_E_INVALID_PARAMETER;

      if (!Authentication)
        if (Encryption)
          return wclErrors.WCL_E_INVALID_PARAMETER;

      this.FAddress = Address;
      this.FAuthentication = Authentication;
      this.FChannel = Channel;
      this.FEncryption = Encryption;
      this.FService = Service;

      return Connect(Timeout);
    }

    // Returns the Bluetooth address of remote server as
    // unsigned 64-bit value.
    public Int64 Address
    {
      get { return this.FAddress; }
    }

    // Indicates connection should be authenticated.
    public Boolean Authentication
    {
      get { return this.FAuthentication; }
    }

    // Service channel number of the remote server.
    // An RFCOMM port number is a channel number ranging between 1 and 30.
    // Connection type	| RFCOMM Channel
    // COM1			| 1
    // COM2			| 2
    // COM3			| 3
    // COM4			| 4
    // COM5			| 5
    // COM6			| 6
    // COM7			| 7
    // COM8			| 8
    // COM9			| 9
    // COM10		| 10
    // COM11		| 11
    // COM12		| 12
    // 0 - use service UUID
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
  }
}
