using System;

using wclCommunication;

namespace soldeTix
{
  // wclRfCommServerClientConnection is base class that is
  // designed  to serve to write your own server connection
  // layers such as serial port, OBEX, etc. It provides all
  // functionality to establish connection to the remove client.
  public abstract class wclRfCommServerClientConnection : wclServerClientDataConnection
  {
    private Int64 FAddress;

    protected void SetAddress(Int64 Address)
    {
      this.FAddress = Address;
    }

    // Creates instance of the class and initializes all
    // internal variables.
    public wclRfCommServerClientConnection()
    {
      this.FAddress = 0;
    }

    // Bluetooth remote client address.
    public Int64 Address
    {
      get { return this.FAddress; }
    }
  }
}
