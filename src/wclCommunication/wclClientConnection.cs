using System;
using System.Threading;

using wclCommon;

namespace wclCommunication
{
  /// Base class for client wrapped connection objects
  public abstract class wclClientConnection : wclCustomConnection
  {
    // Client state
    private wclClientState FState;

    // Default value for Connect operation; It must be greater than 0
    private UInt32 FTimeout;

    // Connected event
    private IntPtr FConnectedEvent;
    // Disconnect event
    private IntPtr FDisconnectEvent;

    // Background thread
    private Thread FThread;


    // Overriden in derived classes
    // Called in a context of a background thread created in Connect
    protected abstract int HalConnect(IntPtr Event);
    protected abstract int HalDisconnect();


    // Used internally
    // Called in a context of a background thread created in Connect
    // Do not set Connect event here because it is set in MessageReceived procedure

    private void CommunicationThread()
      {
      int Res = HalConnect(FDisconnectEvent);
      wclClientConnectMessage M = new wclClientConnectMessage(Res);
      Receiver.Post(M, false);
      M.Release();

      if (Res == wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
        {
        IntPtr[] E = new IntPtr[2];
        E[0] = FConnectedEvent;
        E[1] = FDisconnectEvent;
        UInt32 Wait = wclWinAPI.WaitForMultipleObjects(2, E, false, UInt32.MaxValue);
        if (Wait == wclWinAPI.WAIT_OBJECT_0)
          HalCommunicate(FDisconnectEvent);

        HalDisconnect();
        }
      }

    /// Used internally
    /// Stops thread, closes events and fires OnConnect or OnDisconnect event
    protected void InternalDisconnect(int Reason)
      {
      wclClientState OldState = FState;
      FState = wclClientState.csDisconnecting;

      Receiver.Close();

      // wait to the thread finishes his work
      wclWinAPI.SetEvent(FDisconnectEvent);
      FThread.Join();

      FThread = null;
      wclWinAPI.CloseHandle(FDisconnectEvent);
      FDisconnectEvent = IntPtr.Zero;
      wclWinAPI.CloseHandle(FConnectedEvent);
      FConnectedEvent = IntPtr.Zero;

      FState = wclClientState.csDisconnected;

      if (OldState == wclClientState.csConnecting)
        {
        if (Reason == wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
          DoConnect(wclConnectionErrors.WCL_E_CONNECTION_TIMEOUT);
        else
          DoConnect(Reason);
        }
      else if (OldState == wclClientState.csConnected)
        DoDisconnect(Reason);

      }


    protected void NotifyClosed(int Reason)
      {
      wclClientDisconnectMessage M = new wclClientDisconnectMessage(Reason);
      Receiver.Post(M, false);
      M.Release();
      }


    // Used internally
    // Called in thread context of object creator
    protected override void MessageReceived(wclMessage Message)
      {
      base.MessageReceived(Message);

      if (Message.Category != wclConnectionCategoryMessage.WCL_MSG_CATEGORY_CONNECTION)
        return;

      switch (Message.Id)
        {
        case wclConnectionMessage.WCL_MSG_ID_CONNECTION_CLIENT_CONNECT:
          if (FState == wclClientState.csConnecting)
            {
            int Error = ((wclClientConnectMessage)Message).Error;
            if (Error == wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
              {
              FState = wclClientState.csConnected;
              wclWinAPI.SetEvent(FConnectedEvent);
              DoConnect(Error);
              }
            else
              InternalDisconnect(Error);
            }
          break;

        case wclConnectionMessage.WCL_MSG_ID_CONNECTION_CLIENT_DISCONNECT:
          InternalDisconnect(((wclClientDisconnectMessage)Message).Reason);
          break;
        }

      }


    // Used internally to generate events.
    // Not lock HAL object.
    protected virtual void DoConnect(int Error)
      {
      if (OnConnect != null) OnConnect(this, Error);
      }

    // Used internally to generate events.
    // Not lock HAL object.
    protected virtual void DoDisconnect(int Reason)
      {
      if (OnDisconnect != null) OnDisconnect(this, Reason);
      }

    // Overriden in derived classes
    // Called in a context of a background thread created in Connect
    protected virtual int HalCommunicate(IntPtr Event)
      {
      wclWinAPI.WaitForSingleObject(Event, UInt32.MaxValue);
      return wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED;
      }



    public wclClientConnection()
      {
      FState = wclClientState.csDisconnected;
      FTimeout = 10000;
      FConnectedEvent = IntPtr.Zero;
      FDisconnectEvent = IntPtr.Zero;
      FThread = null;

      OnConnect = null;
      OnDisconnect = null;
      }

    ~wclClientConnection()
      {
      Disconnect();
      }


    /// <summary>
    /// Opens connection to a server.
    /// </summary>
    /// <param name="Timeout">Specifies a time before the operation will be break.</param>
    /// <returns>Returns WCL_E_OPERATION_SUCCEEDED if successful or an error otherwise:
    /// WCL_E_INVALID_ARGUMENT
    /// WCL_E_CONNECTION_ACTIVE
    /// WCL_E_CONNECTION_ERROR_CREATE_EVENT
    /// WCL_E_CONNECTION_ERROR_CREATE_THREAD
    /// </returns>
    /// <remarks>
    /// <para>Establishes a connection to a server. 
    /// The Connect call is asynchronous because to create the connection 
    /// the object uses a background thread. The result of this operation will be known in the client OnConnect event.</para>
    /// <para>When the object is connected to a server its State property has the value of csConnected.</para>
    /// <para>If the object is already connecting or connected, the function will fail.</para>
    /// </remarks>
    public int Connect(UInt32 Timeout = 10000)
      {
      if (Timeout == 0)
        return wclConnectionErrors.WCL_E_INVALID_ARGUMENT;

      if (FState != wclClientState.csDisconnected)
        return wclConnectionErrors.WCL_E_CONNECTION_ACTIVE;

      FState = wclClientState.csPreparing;
      int Res = Receiver.Open();
      if (Res != wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
        {
        FState = wclClientState.csDisconnected;
        return Res;
        }

      FDisconnectEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
      if (FDisconnectEvent == IntPtr.Zero)
        {
        Res = wclConnectionErrors.WCL_E_CONNECTION_ERROR_CREATE_EVENT;
        }
      else
        {
        FConnectedEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
        if (FConnectedEvent == IntPtr.Zero)
          {
          Res = 196611;
          }
        else
          {
          FTimeout = Timeout;

          try
            {
            FThread = new Thread(new ThreadStart(CommunicationThread));
            }
          catch
            {
            Res = wclConnectionErrors.WCL_E_CONNECTION_ERROR_CREATE_THREAD;
            }

          if (Res == wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
            {
            FState = wclClientState.csConnecting;
            FThread.Start();
            }

          if (Res != wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
            {
            wclWinAPI.CloseHandle(FConnectedEvent);
            FConnectedEvent = IntPtr.Zero;
            }
          }

        if (Res != wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
          {
          wclWinAPI.CloseHandle(FDisconnectEvent);
          FDisconnectEvent = IntPtr.Zero;
          }
        }

      if (Res != wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
        Receiver.Close();

      if (Res != wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
        FState = wclClientState.csDisconnected;

      return Res;
      }



    /// <summary>
    /// Closes connection to a server.
    /// </summary>
    /// <returns>Returns WCL_E_OPERATION_SUCCEEDED if successful or an error otherwise:
    /// WCL_E_CONNECTION_NOT_ACTIVE
    ///</returns>
    /// <remarks>
    /// <para>Closes connection and frees any associated resources.</para>
    /// </remarks>
    public int Disconnect()
      {
      if ((FState != wclClientState.csConnecting) && (FState != wclClientState.csConnected))
        return wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE;

      InternalDisconnect(wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED);

      return wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED;
      }


    /// <summary>
    /// Holds information about client's state.
    /// </summary>
    /// <remarks>
    /// This property allows to determine the current state of the client such as 
    /// whether the client is connecting and etc.
    /// </remarks>
    public wclClientState State
      {
      get { return FState; }
      }

    /// <summary>
    /// Holds timeout in miliseconds.
    /// </summary>
    /// <remarks>
    /// This property allows to specify time to operation break.
    /// </remarks>
    public UInt32 Timeout
      {
      get { return FTimeout; }
      }


    /// <summary>
    /// Raised when a client completes connecting to a server.
    /// </summary>
    public event wclClientConnectionConnectEvent OnConnect;

    /// <summary>
    /// Raised when a client was disconnected from a server.
    /// </summary>
    public event wclClientConnectionDisconnectEvent OnDisconnect;
  }


  /// <summary>
  /// A client object for exchanging data between client and server
  /// </summary>
  public abstract class wclClientDataConnection : wclClientConnection
  {
    internal wclCustomClientDataProcessor FProcessor;

    // Used internally
    // Overriden in derived classes. Called in MessageReceived procedure
    // by a callers thread context. Internal stream must exist.
    protected abstract int HalGetReadBufferSize(out UInt32 Size);
    protected abstract int HalGetWriteBufferSize(out UInt32 Size);
    protected abstract int HalSetReadBufferSize(UInt32 Size);
    protected abstract int HalSetWriteBufferSize(UInt32 Size);
    protected abstract int HalWrite(byte[] Data, out UInt32 Written);


    protected void NotifyDataReceived(byte[] Data)
      {
      wclConnectionDataMessage M = new wclConnectionDataMessage(Data);
      Receiver.Post(M, false);
      M.Release();
      }


    // Used internally
    // Called in thread context of object creator
    protected override void MessageReceived(wclMessage Message)
      {
      base.MessageReceived(Message);

      if ((Message.Category != wclConnectionCategoryMessage.WCL_MSG_CATEGORY_CONNECTION)
        || (Message.Id != wclConnectionMessage.WCL_MSG_ID_CONNECTION_DATA))
        return;

      if (State != wclClientState.csConnected)
        return;

      wclConnectionDataMessage M = (wclConnectionDataMessage)Message;
      if (FProcessor != null)
        FProcessor.ProcessDataInt(M.Data);
      else
        DoData(M.Data);
      }


    // Used internally to generate events.
    // Not lock HAL object.
    protected virtual void DoData(byte[] Data)
      {
      if (OnData != null) 
        OnData(this, Data);
      }



    public wclClientDataConnection()
      {
      FProcessor = null;
      OnData = null;
      }


    /// <summary>
    /// Returns size of internal read buffer.
    /// </summary>
    /// <param name="Size">Internal read buffer size.</param>
    /// <returns>Return WCL_E_OPERATION_SUCCEEDED or an error.</returns>
    public int GetReadBufferSize(out UInt32 Size)
      {
      Size = 0;
      if (State != wclClientState.csConnected)
        return wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE;

      return HalGetReadBufferSize(out Size);
      }

    /// <summary>
    /// Returns size of internal write buffer.
    /// </summary>
    /// <param name="Size">Internal write buffer size.</param>
    /// <returns>Return WCL_E_OPERATION_SUCCEEDED or an error.</returns>
    public int GetWriteBufferSize(out UInt32 Size)
      {
      Size = 0;
      if (State != wclClientState.csConnected)
        return wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE;

      return HalGetWriteBufferSize(out Size);
      }

    /// <summary>
    /// Sets internal read buffer size.
    /// </summary>
    /// <param name="Size">New size of internal read buffer.</param>
    /// <returns>Return WCL_E_OPERATION_SUCCEEDED or an error.</returns>
    public int SetReadBufferSize(UInt32 Size)
      {
      if (State != wclClientState.csConnected)
        return wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE;

      return HalSetReadBufferSize(Size);
      }


    /// <summary>
    /// Sets internal write buffer size.
    /// </summary>
    /// <param name="Size">New size of internal write buffer.</param>
    /// <returns>Return WCL_E_OPERATION_SUCCEEDED or an error.</returns>
    public int SetWriteBufferSize(UInt32 Size)
      {
      if (State != wclClientState.csConnected)
        return wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE;

      return HalSetWriteBufferSize(Size);
      }


    /// <summary>
    /// Sends an amount of data.
    /// </summary>
    /// <param name="Data">Data to be send.</param>
    /// <param name="Written">[in, out] On return contains count of bytes actually sent.</param>
    /// <returns>Returns 0 if successful or an error otherwise.</returns>
    public int Write(byte[] Data, out UInt32 Written)
      {
      Written = 0;
      if (State != wclClientState.csConnected)
        return wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE;

      if (Data == null || Data.Length == 0)
        return wclConnectionErrors.WCL_E_INVALID_ARGUMENT;

      return HalWrite(Data, out Written);
      }


    public wclCustomClientDataProcessor Processor
      {
      get { return FProcessor; }
      }

    /// <summary>
    /// Raised when new data was received.
    /// </summary>
    public event wclConnectionDataEvent OnData;
  }
}
