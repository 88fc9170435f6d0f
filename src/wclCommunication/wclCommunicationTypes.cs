using System;

namespace wclCommunication
{
  /// Client connection states.
  public enum wclClientState
  {
    /// The client is disconnected.
    csDisconnected,
    /// The client prepares the connection (Connect is running).
    csPreparing,
    /// The client is connecting to a server.
    csConnecting,
    /// The client is connected.
    csConnected,
    /// The client is disconnecting.
    csDisconnecting
  }

  /// Server connection states.
  public enum wclServerState
  {
    /// The server is closed.
    ssClosed,
    /// The server prepares listening (Listen is running).
    ssPreparing,
    /// The server is listening for incoming connections.
    ssListening,
    /// The server is closing.
    ssClosing
  }

  /// The event handler prototype for the client connect event.
  public delegate void wclClientConnectionConnectEvent(Object Sender, int Error);

  /// The event handler prototype for the client disconnect (and server closed) event.
  public delegate void wclClientConnectionDisconnectEvent(Object Sender, int Reason);

  /// The event handler prototype for the data received event.
  public delegate void wclConnectionDataEvent(Object Sender, byte[] Data);

  /// The event handler prototype for the event of a client connected to a server.
  public delegate void wclServerConnectionConnectEvent(Object Sender, wclServerClientConnection Client, int Error);

  /// The event handler prototype for the event of a client disconnected from a server.
  public delegate void wclServerConnectionDisconnectEvent(Object Sender, wclServerClientConnection Client, int Reason);

  /// The event handler prototype for the event of data received by a server from a client.
  public delegate void wclServerConnectionDataEvent(Object Sender, wclServerClientDataConnection Client, byte[] Data);

  /// The event handler prototype for the events to create or destroy a data processor of a server client connection.
  public delegate void wclServerConnectionProcessorEvent(Object Sender, wclServerClientDataConnection Connection);

  /// Error codes of the connections.
  public static class wclConnectionErrors
  {
    public const int WCL_E_OPERATION_SUCCEEDED = 0x00000000;
    public const int WCL_E_INVALID_ARGUMENT = 0x00010000;

    public const int WCL_E_CONNECTION_ACTIVE = 0x00030000;
    public const int WCL_E_CONNECTION_NOT_ACTIVE = 0x00030001;
    public const int WCL_E_CONNECTION_ERROR_CREATE_EVENT = 0x00030002;
    public const int WCL_E_CONNECTION_ERROR_CREATE_THREAD = 0x00030004;
    public const int WCL_E_CONNECTION_CLOSED = 0x00030005;
    public const int WCL_E_CONNECTION_TIMEOUT = 0x00030006;
    public const int WCL_E_CONNECTION_SYSTEM_ERROR = 0x00030009;
    public const int WCL_E_CONNECTION_UNKNOWN_ERROR = 0x0003000A;
    public const int WCL_E_CONNECTION_OUT_OF_MEMORY = 0x0003000B;
  }
}
