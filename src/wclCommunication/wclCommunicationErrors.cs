namespace wclCommunication
{
  using wclCommon;

  //  Represents an exception issued by wrapped library.
  public class wclEConnection : wclException
  {
    public wclEConnection(string message) 
      : base(message)
      {
      }
  }


  //  Represents an exception issued by client wrapped connection.
  public class wclEClientConnection : wclEConnection
  {
    public wclEClientConnection(string message)
      : base(message)
      {
      }
  }

  //  Represents an exception issued by wrapped client connection when it is already Connecting or Connected.
  public class wclEClientActive : wclEClientConnection
  {
    public wclEClientActive(string message)
      : base(message)
      {
      }
  }


  ///  Represents an exception issued by server wrapped connection.
  public class wclEServerConnection : wclEConnection
  {
    public wclEServerConnection(string message)
      : base(message)
      {
      }
  }

  ///  Represents an exception issued by server wrapped connection when it is already Listening.
  public class wclEServerActive : wclEServerConnection
  {
    public wclEServerActive(string message)
      : base(message)
      {
      }
  }

  ///  Represents an exception issued by server wrapped client connection.
  public class wclEServerClientConnection : wclEServerConnection
  {
    public wclEServerClientConnection(string message)
      : base(message)
      {
      }
  }


}// namespace wclCommunication
