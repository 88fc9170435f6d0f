using System;

using wclCommon;
using wclCommunication;

namespace soldeTix
{
  // Raised to create or destroy the data processor of a client data connection.
  public delegate void wclClientConnectionProcessorEvent(Object Sender, wclClientDataConnection Connection);

  /// <summary>Implements the RFCOMM client: connects to a remote RFCOMM server
  /// through a radio's RFCOMM client connection.</summary>
  /// <criticalsection>Use the Enter and Leave methods of the class to protect calling multiple methods.</criticalsection>
  public class wclRfCommClient : soldeTixComponent
  {
    // Internal client connection object.
    private wclRfCommClientConnection FClient;
    // Values of the connection properties.
    private Int64 FAddress;
    private Boolean FAuthentication;
    private Byte FChannel;
    private Boolean FEncryption;
    private Guid FService;
    private UInt32 FTimeout;
    // Value of the Active property.
    private Boolean FActive;

    // Triggers when client is connected.
    private void ClientConnect(object Sender, int Error)
    {
      Enter();
      try
      {
        if (Error != wclErrors.WCL_E_SUCCESS)
        {
          FActive = false;
          FClient.Radio.RemoveConnection(FClient);
        }

        DoConnect(Error);
        if (Error == wclErrors.WCL_E_SUCCESS)
          DoCreateProcessor(FClient);

        if ((Error != wclErrors.WCL_E_SUCCESS) && !FActive)
          FClient = null;
      }
      finally
      {
        Leave();
      }
    }

    // Triggers when data received.
    private void ClientData(object Sender, byte[] Data)
    {
      Enter();
      try
      {
        DoData(Data);
      }
      finally
      {
        Leave();
      }
    }

    // Triggers when client is disconnected.
    private void ClientDisconnect(object Sender, int Reason)
    {
      Enter();
      try
      {
        FActive = false;
        FClient.Radio.RemoveConnection(FClient);

        if (FClient.Processor != null)
        {
          DoDestroyProcessor(FClient);
          if (FClient.Processor != null)
            FClient.Processor.Dispose();
        }

        DoDisconnect(Reason);

        if (!FActive)
          FClient = null;
      }
      finally
      {
        Leave();
      }
    }

    // Calls OnConnect event if assigned.
    protected virtual void DoConnect(int Error)
    {
      if (OnConnect != null)
        OnConnect(this, Error);
    }

    // Calls OnCreateProcessor event if assigned.
    protected virtual void DoCreateProcessor(wclClientDataConnection Connection)
    {
      if (OnCreateProcessor != null)
        OnCreateProcessor(this, Connection);
    }

    // Calls OnData event if assigned.
    protected virtual void DoData(byte[] Data)
    {
      if (OnData != null)
        OnData(this, Data);
    }

    // Calls OnDestroyProcessor event if assigned.
    protected virtual void DoDestroyProcessor(wclClientDataConnection Connection)
    {
      if (OnDestroyProcessor != null)
        OnDestroyProcessor(this, Connection);
    }

    // Calls OnDisconnect event if assigned.
    protected virtual void DoDisconnect(int Reason)
    {
      if (OnDisconnect != null)
        OnDisconnect(this, Reason);
    }

    // Throws when a connection property changes on a connected client.
    private void CheckNotActive()
    {
      if (FActive)
        throw new wclEBluetoothClient("You can not change this property on connected client.");
    }

    /// <summary>Creates a new instance of the wclRfCommClient class.</summary>
    public wclRfCommClient() : base()
    {
      FClient = null;
      FAddress = 0;
      FAuthentication = true;
      FChannel = 0;
      FEncryption = false;
      FService = wclUUIDs.SerialPortServiceClass_UUID;
      FTimeout = 10000;
      FActive = false;
    }

    /// <summary>Connects to the remote RFCOMM server given by Address and
    /// Service (or Channel) through the radio.</summary>
    /// <param name="Radio">Bluetooth radio.</param>
    /// <returns>Returns zero if success or non-zero value if failed connecting.</returns>
    public int Connect(soldeTixRadio Radio)
    {
      if (Radio == null)
        return wclErrors.WCL_E_INVALID_ARGUMENT;

      Enter();
      try
      {
        if (FActive)
          return wclErrors.WCL_E_CONNECTION_ACTIVE;

        wclCustomConnection cc;
        int Res = Radio.CreateConnection(soldeTixConnectionType.ctRfCommClient, out cc);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          FClient = (wclRfCommClientConnection)cc;
          FClient.OnConnect += ClientConnect;
          FClient.OnData += ClientData;
          FClient.OnDisconnect += ClientDisconnect;

          Res = FClient.Connect(FAddress, FService, FChannel, FAuthentication, FEncryption, FTimeout);
          Radio.RegisterConnection(FClient, Res);
          if (Res == wclErrors.WCL_E_SUCCESS)
            FActive = true;
          else
            FClient = null;
        }

        return Res;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Disconnects from the remote server.</summary>
    /// <returns>Returns zero if success or non-zero value if failed disconnecting.</returns>
    public int Disconnect()
    {
      Enter();
      try
      {
        if (FClient != null)
          return FClient.Disconnect();
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Sends data to the remote server.</summary>
    /// <param name="Data">The data to send.</param>
    /// <param name="Written">Returns the number of bytes written.</param>
    /// <returns>Returns zero if success or non-zero value if failed.</returns>
    public int Write(byte[] Data, out UInt32 Written)
    {
      Written = 0;

      Enter();
      try
      {
        if (FClient != null)
          return FClient.Write(Data, out Written);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>The client is connecting or connected.</summary>
    public bool Active
    {
      get { return FActive; }
    }

    /// <summary>Address of the remote server.</summary>
    public Int64 Address
    {
      get { return FAddress; }
      set { Enter(); try { CheckNotActive(); FAddress = value; } finally { Leave(); } }
    }

    /// <summary>The connection must be authenticated.</summary>
    public Boolean Authentication
    {
      get { return FAuthentication; }
      set { Enter(); try { CheckNotActive(); FAuthentication = value; } finally { Leave(); } }
    }

    /// <summary>RFCOMM channel of the remote server; 0 resolves it from Service.</summary>
    public Byte Channel
    {
      get { return FChannel; }
      set { Enter(); try { CheckNotActive(); FChannel = value; } finally { Leave(); } }
    }

    /// <summary>The connection must be encrypted.</summary>
    public Boolean Encryption
    {
      get { return FEncryption; }
      set { Enter(); try { CheckNotActive(); FEncryption = value; } finally { Leave(); } }
    }

    /// <summary>Service UUID of the remote server.</summary>
    public Guid Service
    {
      get { return FService; }
      set { Enter(); try { CheckNotActive(); FService = value; } finally { Leave(); } }
    }

    /// <summary>Connect timeout in milliseconds.</summary>
    public UInt32 Timeout
    {
      get { return FTimeout; }
      set { Enter(); try { CheckNotActive(); FTimeout = value; } finally { Leave(); } }
    }

    /// <summary>The data processor of the connection, if one was created.</summary>
    public wclCustomClientDataProcessor Processor
    {
      get { Enter(); try { return FClient == null ? null : FClient.Processor; } finally { Leave(); } }
    }

    /// <summary>The radio of the connection.</summary>
    public soldeTixRadio Radio
    {
      get { Enter(); try { return FClient == null ? null : FClient.Radio; } finally { Leave(); } }
    }

    public event wclClientConnectionConnectEvent OnConnect;
    public event wclClientConnectionProcessorEvent OnCreateProcessor;
    public event wclConnectionDataEvent OnData;
    public event wclClientConnectionProcessorEvent OnDestroyProcessor;
    public event wclClientConnectionDisconnectEvent OnDisconnect;
  }
}
