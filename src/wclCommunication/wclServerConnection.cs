using System;
using System.Collections.Generic;
using System.Threading;

using wclCommon;

namespace wclCommunication
{
  /// Base class for wrapped server client connection objects
  public abstract class wclServerClientConnection : wclCustomConnection
  {
    private bool FDisconnected;
    private wclServerConnection FServer;
    private Object FParams;

    // Disconnect event
    private IntPtr FDisconnectEvent;

    // Background thread
    private Thread FThread;
    private IntPtr FThreadInitDoneEvent;
    private int FThreadInitResult;


    // Overriden in derived classes
    // Called in context of a background thread created in Accept
    protected abstract int HalAccept();
    protected abstract int HalDisconnect();


    // Used internally
    // Called in context of a background thread created in Accept
    private void CommunicationThread()
      {
      FThreadInitResult = HalAccept();
      wclWinAPI.SetEvent(FThreadInitDoneEvent);

      if (FThreadInitResult == wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
        {
        HalCommunicate(FDisconnectEvent);

        HalDisconnect();
        }
      }


    // Stops thread, removes the client from the server and fires OnDisconnect event
    private void InternalDisconnect(int Reason)
      {
      if (!FDisconnected)
        {
        FDisconnected = true;

        Receiver.Close();

        // wait to the thread finishes his work
        wclWinAPI.SetEvent(FDisconnectEvent);
        FThread.Join();

        FThread = null;
        wclWinAPI.CloseHandle(FDisconnectEvent);
        FDisconnectEvent = IntPtr.Zero;

        // Remove client from list
        int idx = FServer.FClients.IndexOf(this);
        if (idx > -1)
          FServer.FClients.RemoveAt(idx);

        DoDisconnect(Reason);
        }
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

      if ((Message.Category != wclConnectionCategoryMessage.WCL_MSG_CATEGORY_CONNECTION)
        || (Message.Id != wclConnectionMessage.WCL_MSG_ID_CONNECTION_CLIENT_DISCONNECT))
        return;

      InternalDisconnect(((wclClientDisconnectMessage)Message).Reason);
      }


    // Used internally to generate events
    // Not lock HAL object
    protected virtual void DoConnect(int Error)
      {
      if (OnConnect != null) OnConnect(this, Error);
      }

    // Used internally to generate events
    // Not lock HAL object
    protected virtual void DoDisconnect(int Reason)
      {
      if (OnDisconnect != null) OnDisconnect(this, Reason);
      }

    // Used internally
    // Called in context of caller thread
    internal virtual int Accept(wclServerConnection Server, Object Params)
      {
      if (Server == null)
        return wclConnectionErrors.WCL_E_INVALID_ARGUMENT;

      FDisconnected = false;

      FServer = Server;
      FParams = Params;

      int Res = Receiver.Open();
      if (Res == wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
        {
        FDisconnectEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);

        if (FDisconnectEvent == IntPtr.Zero)
          {
          Res = wclConnectionErrors.WCL_E_CONNECTION_ERROR_CREATE_EVENT;
          }
        else
          {
          FThreadInitResult = wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED;
          FThreadInitDoneEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
          if (FThreadInitDoneEvent == IntPtr.Zero)
            {
            Res = 196615;
            }
          else
            {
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
              FThread.Start();
              wclWinAPI.WaitForSingleObject(FThreadInitDoneEvent, UInt32.MaxValue);
              if (FThreadInitResult == wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
                DoConnect(wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED);
              Res = FThreadInitResult;
              }

            wclWinAPI.CloseHandle(FThreadInitDoneEvent);
            FThreadInitDoneEvent = IntPtr.Zero;
            }

          if (Res != wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
            {
            wclWinAPI.CloseHandle(FDisconnectEvent);
            FDisconnectEvent = IntPtr.Zero;
            }
          }

        if (Res != wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
          Receiver.Close();
        }

      if (Res != wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
        FDisconnected = true;

      return Res;
      }



    // Overriden in derived classes
    // Called in a context of a background thread created in Accept
    protected virtual int HalCommunicate(IntPtr Event)
      {
      wclWinAPI.WaitForSingleObject(Event, UInt32.MaxValue);
      return wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED;
      }



    protected bool Disconnected
      {
      get { return FDisconnected; }
      }


    protected Object Params
      {
      get { return FParams; }
      }



    public wclServerClientConnection()
      {
      FParams = null;
      FServer = null;

      FDisconnected = true;
      FDisconnectEvent = IntPtr.Zero;
      FThread = null;

      FThreadInitDoneEvent = IntPtr.Zero;
      FThreadInitResult = wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED;

      OnConnect = null;
      OnDisconnect = null;
      }

    ~wclServerClientConnection()
      {
      Disconnect();
      FParams = null;
      }


    /// <summary>
    /// Disconnects the client from a server.
    /// </summary>
    /// <returns>Returns WCL_E_OPERATION_SUCCEEDED if successful or an error otherwise
    /// if the client is already disconnected.
    ///</returns>
    /// <remarks>
    /// <para>Closes connection to a server and frees any associated resources.</para>
    /// </remarks>
    public int Disconnect()
      {
      if (FDisconnected)
        return 196616;

      InternalDisconnect(wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED);

      return wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED;
      }


    /// <summary>
    /// Holds reference to a client owner server object.
    /// </summary>
    /// <remarks>
    /// This property allows to access server object.
    /// </remarks>
    public wclServerConnection Server
      {
      get { return FServer; }
      }


    /// <summary>
    /// Raised when a client was connected to a server.
    /// </summary>
    public event wclClientConnectionConnectEvent OnConnect;

    /// <summary>
    /// Raised when a client was disconnected from a server.
    /// </summary>
    public event wclClientConnectionDisconnectEvent OnDisconnect;
  }


  /// <summary>
  /// Base class for wrapped server connection objects
  /// </summary>
  public abstract class wclServerConnection : wclCustomConnection
  {
    internal List<wclServerClientConnection> FClients;

    // Server state; This variable is acessed only by object creator's thread context
    private wclServerState FState;

    // Close event
    private IntPtr FCloseEvent;

    // Background thread
    private Thread FThread;
    private IntPtr FThreadInitDoneEvent;
    private int FThreadInitResult;


    // Used internally
    // Overriden in derived classes
    // Called in Listen background thread context
    protected abstract int HalListen(IntPtr Event);
    protected abstract int HalClose();

    // Used internally
    // Called in object creator thread context
    protected abstract wclServerClientConnection HalCreateClient();

    // Overriden in derived classes
    // Called in Listen background thread context
    protected abstract int HalPrepare();


    // Event from server.Client procedure
    private void ClientConnect(Object Sender, int Error)
      {
      DoConnect((wclServerClientConnection)Sender, Error);
      }

    // Event from server.Client procedure
    private void ClientDisconnect(Object Sender, int Reason)
      {
      DoDisconnect((wclServerClientConnection)Sender, Reason);
      }


    // Used internally
    // Called in a context of a background thread created in server.Listen
    private void CommunicationThread()
      {
      FThreadInitResult = HalPrepare();
      wclWinAPI.SetEvent(FThreadInitDoneEvent);

      if (FThreadInitResult == wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
        {
        HalListen(FCloseEvent);
        HalClose();
        }
      }


    /// Used internally
    /// Called in caller thread context
    protected void InternalClose(int Reason)
      {
      FState = wclServerState.ssClosing;

      Receiver.Close();

      // Disconnect all clients
      while (FClients.Count > 0)
        FClients[0].Disconnect();

      // wait to the thread finishes his work
      wclWinAPI.SetEvent(FCloseEvent);
      FThread.Join();

      FThread = null;
      wclWinAPI.CloseHandle(FCloseEvent);
      FCloseEvent = IntPtr.Zero;

      FState = wclServerState.ssClosed;

      DoClosed(Reason);
      }


    protected int CreateNewClientConnection(Object Params)
      {
      IntPtr E = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);

      if (E == IntPtr.Zero)
        return 196615;

      wclClientConnectionAcceptMessage.ResultWrapper Res = new wclClientConnectionAcceptMessage.ResultWrapper();
      Res.Result = wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED;

      IntPtr[] Wts = new IntPtr[2];
      Wts[0] = E;
      Wts[1] = FCloseEvent;

      wclClientConnectionAcceptMessage M = new wclClientConnectionAcceptMessage(E, Res, Params);
      int RetVal = Receiver.Post(M, false);
      if (RetVal == wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
        {
        UInt32 Wait = wclWinAPI.WaitForMultipleObjects(2, Wts, false, UInt32.MaxValue);
        switch (Wait)
          {
          case wclWinAPI.WAIT_OBJECT_0 + 0:
            RetVal = Res.Result;
            break;

          case wclWinAPI.WAIT_OBJECT_0 + 1:
            RetVal = 196616;
            break;

          default:
            RetVal = wclConnectionErrors.WCL_E_CONNECTION_SYSTEM_ERROR;
            break;
          }
        }

      M.Release();

      return RetVal;
      }



    // Used internally
    // Called in thread context of object creator
    protected override void MessageReceived(wclMessage Message)
      {
      base.MessageReceived(Message);

      if ((Message.Category != wclConnectionCategoryMessage.WCL_MSG_CATEGORY_CONNECTION)
        || (Message.Id != wclConnectionMessage.WCL_MSG_ID_CONNECTION_CLIENT_ACCEPT))
        return;

      int Res = wclConnectionErrors.WCL_E_CONNECTION_UNKNOWN_ERROR;

      if (FState != wclServerState.ssListening)
        Res = wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE;
      else
        {
        wclServerClientConnection Client = HalCreateClient();
        if (Client != null)
          {
          SetClientEvents(Client);

          try
            {
            Res = Client.Accept(this, ((wclClientConnectionAcceptMessage)Message).Params);
            }
          catch
            {
            Client.Disconnect();
            }

          if (Res == wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
            FClients.Add(Client);
          }
        else
          Res = wclConnectionErrors.WCL_E_CONNECTION_OUT_OF_MEMORY;
        }

      ((wclClientConnectionAcceptMessage)Message).SetRes(Res);
      }


    // Used internally to generate events.
    // Not lock HAL object.
    protected virtual void DoClosed(int Reason)
      {
      if (OnClosed != null) OnClosed(this, Reason);
      }

    // Used internally a client connects to this server
    // Not lock HAL object
    protected virtual void DoConnect(wclServerClientConnection Client, int Error)
      {
      if (OnConnect != null) OnConnect(this, Client, Error);
      }

    // Used internally a client disconnects
    // Not lock HAL object
    protected virtual void DoDisconnect(wclServerClientConnection Client, int Reason)
      {
      if (OnDisconnect != null) OnDisconnect(this, Client, Reason);
      }

    // Used internally to generate events.
    // Not lock HAL object.
    protected virtual void DoListen()
      {
      if (OnListen != null)
        OnListen(this, EventArgs.Empty);
      }

    // Subscribes to the client's events
    protected virtual void SetClientEvents(wclServerClientConnection Client)
      {
      Client.OnConnect += ClientConnect;
      Client.OnDisconnect += ClientDisconnect;
      }


    // Used internally
    // Called in object creator context thread
    public wclServerConnection()
      {
      FClients = new List<wclServerClientConnection>();

      FState = wclServerState.ssClosed;
      FCloseEvent = IntPtr.Zero;
      FThread = null;

      FThreadInitDoneEvent = IntPtr.Zero;
      FThreadInitResult = wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED;

      OnClosed = null;
      OnConnect = null;
      OnDisconnect = null;
      OnListen = null;
      }

    ~wclServerConnection()
      {
      Close();

      FClients.Clear();
      FClients = null;
      }


    /// <summary>
    /// Stops listening for incoming connection requests.
    /// </summary>
    /// <returns>Returns WCL_E_OPERATION_SUCCEEDED if successful or an error otherwise
    /// if the server is not listening.
    ///</returns>
    /// <remarks>
    /// <para>Disconnects all clients, closes server and frees any associated resources.</para>
    /// </remarks>
    public int Close()
      {
      if (FState != wclServerState.ssListening)
        return 196616;

      InternalClose(wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED);

      return wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED;
      }


    /// <summary>
    /// Starts listening for incoming connection requests.
    /// </summary>
    /// <returns>Returns WCL_E_OPERATION_SUCCEEDED if successful or an error otherwise:
    /// WCL_E_CONNECTION_ACTIVE
    /// WCL_E_CONNECTION_ERROR_CREATE_EVENT
    /// WCL_E_CONNECTION_ERROR_CREATE_THREAD
    ///</returns>
    /// <remarks>
    /// <para>It is a synchronous function because it initializes of all needed variables synchronously and they can detect the error immediately.</para>
    /// </remarks>
    public int Listen()
      {
      if (FState != wclServerState.ssClosed)
        return wclConnectionErrors.WCL_E_CONNECTION_ACTIVE;

      FState = wclServerState.ssPreparing;
      int Res = Receiver.Open();
      if (Res != wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
        {
        FState = wclServerState.ssClosed;
        return Res;
        }

      FCloseEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
      if (FCloseEvent == IntPtr.Zero)
        {
        Res = wclConnectionErrors.WCL_E_CONNECTION_ERROR_CREATE_EVENT;
        }
      else
        {
        FThreadInitResult = wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED;
        FThreadInitDoneEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
        if (FThreadInitDoneEvent == IntPtr.Zero)
          {
          Res = 196615;
          }
        else
          {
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
            FThread.Start();
            wclWinAPI.WaitForSingleObject(FThreadInitDoneEvent, UInt32.MaxValue);
            if (FThreadInitResult == wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
              {
              FState = wclServerState.ssListening;
              DoListen();
              }
            Res = FThreadInitResult;
            }

          wclWinAPI.CloseHandle(FThreadInitDoneEvent);
          FThreadInitDoneEvent = IntPtr.Zero;
          }

        if (Res != wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
          {
          wclWinAPI.CloseHandle(FCloseEvent);
          FCloseEvent = IntPtr.Zero;
          }
        }

      if (Res != wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
        Receiver.Close();

      if (Res != wclConnectionErrors.WCL_E_OPERATION_SUCCEEDED)
        FState = wclServerState.ssClosed;

      return Res;
      }


    /// <summary>
    /// Gets the client by index.
    /// </summary>
    public wclServerClientConnection this[int Index]
      {
      get
        {
        if (Index < 0 || Index > FClients.Count - 1)
          return null;

        return FClients[Index];
        }
      }

    /// <summary>
    /// Holds count of clients connected to a server.
    /// </summary>
    public int ClientsCount
      {
      get { return FClients.Count; }
      }

    /// <summary>
    /// Holds information about server's state.
    /// </summary>
    /// <remarks>
    /// This property allows to determine the current state of the server such as 
    /// whether the server is listening and etc.
    /// </remarks>
    public wclServerState State
      {
      get { return FState; }
      }


    /// <summary>
    /// Raised when a server was closed.
    /// </summary>
    public event wclClientConnectionDisconnectEvent OnClosed;

    /// <summary>
    /// Raised when a server completes connecting with a client.
    /// </summary>
    public event wclServerConnectionConnectEvent OnConnect;

    /// <summary>
    /// Raised when a server was disconnected from a client.
    /// </summary>
    public event wclServerConnectionDisconnectEvent OnDisconnect;

    /// <summary>
    /// Raised when a server is in listening state.
    /// </summary>
    public event EventHandler OnListen;

  }// wclServerConnection



  /// <summary>
  /// A client object for exchanging data between client and server
  /// </summary>
  public abstract class wclServerClientDataConnection : wclServerClientConnection
  {
    internal wclCustomServerClientDataProcessor FProcessor;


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

      if (Disconnected)
        return;

      wclConnectionDataMessage M = (wclConnectionDataMessage)Message;
      if (FProcessor != null)
        FProcessor.ProcessDataInt(M.Data);
      else
        DoData(M.Data);
      }


    internal override int Accept(wclServerConnection Server, Object Params)
      {
      if (!(Server is wclServerDataConnection))
        return wclConnectionErrors.WCL_E_INVALID_ARGUMENT;

      return base.Accept(Server, Params);
      }


    // Used internally to generate events.
    // Not lock HAL object.
    protected virtual void DoData(byte[] Data)
      {
      if (OnData != null) OnData(this, Data);
      }



    public wclServerClientDataConnection()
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
      if (Disconnected)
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
      if (Disconnected)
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
      if (Disconnected)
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
      if (Disconnected)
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
      if (Disconnected)
        return wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE;

      if (Data == null || Data.Length == 0)
        return wclConnectionErrors.WCL_E_INVALID_ARGUMENT;

      return HalWrite(Data, out Written);
      }


    public wclCustomServerClientDataProcessor Processor
      {
      get { return FProcessor; }
      }

    /// <summary>
    /// Raised when new data was received.
    /// </summary>
    public event wclConnectionDataEvent OnData;

  }// wclServerClientDataConnection



  /// <summary>
  /// A server object for exchanging data between client and server
  /// </summary>
  public abstract class wclServerDataConnection : wclServerConnection
  {

    // Event from client.Data procedure
    private void ClientData(Object Sender, byte[] Data)
      {
      if (State == wclServerState.ssListening)
        DoData((wclServerClientDataConnection)Sender, Data);
      }


    protected override void SetClientEvents(wclServerClientConnection Client)
      {
      base.SetClientEvents(Client);
      ((wclServerClientDataConnection)Client).OnData += ClientData;
      }


    // Used internally to generate events.
    // Not lock HAL object.
    protected virtual void DoData(wclServerClientDataConnection Client, byte[] Data)
      {
      if (OnData != null) OnData(this, Client, Data);
      }



    public wclServerDataConnection()
      {
      OnData = null;
      }


    /// <summary>
    /// Raised when new data was received.
    /// </summary>
    public event wclServerConnectionDataEvent OnData;

  }// wclServerDataConnection


}// namespace wclCommunication
