using System;
using System.Text;

using soldeTix;
using wclCommunication;
using wclCommon;

/* This file implements devices classes: RFCOMM server and GATT client. */

namespace soldeTix
{
  #region wclRfCommServer

  /* Implementation of the RFCOMM (SPP) server. */
  #region wclRfCommServer

  /* For .NET components. */
  #pragma warning disable CS1591

  /// <summary>Implements the RFCOMM server.</summary>
  /// <criticalsection>Use the Enter and Leave methods of the class to protect calling multiple methods.</criticalsection>
  public class wclRfCommServer: soldeTixComponent
  {
    // Internal server connection object.
    private wclRfCommServerConnection FServer;
    // Value of the Authentication property.
    private bool FAuthentication;
    // Value of the Channel property.
    private byte FChannel;
    // Value of the Encryption property.
    private bool FEncryption;
    // Value of the Service property.
    private Guid FService;
    // Value of the ServiceName property.
    private string FServiceName;
    // Value of the Active property.
    private bool FActive;

    // Triggers on server close.
    private void ServerClosed(object Sender, int Reason)
    {
      Enter();
      try
      {
        FActive = false;
        FServer.Radio.RemoveConnection(FServer);
        DoClosed(Reason);

        if (!FActive)
          FServer = null;
      }
      finally
      {
        Leave();
      }
    }

    // Triggers on client connect.
    private void ServerConnect(object Sender, wclServerClientConnection Client, int Error)
    {
      Enter();
      try
      {
        wclRfCommServerClientConnection c = (wclRfCommServerClientConnection) Client;

        DoConnect(c, Error);
        if (Error == wclErrors.WCL_E_SUCCESS)
          DoCreateProcessor(c);
      }
      finally
      {
        Leave();
      }
    }

    // Triggers on data received.
    private void ServerData(object Sender, wclServerClientDataConnection Client, byte[] Data)
    {
      Enter();
      try
      {
        DoData((wclRfCommServerClientConnection) Client, Data);
      }
      finally
      {
        Leave();
      }
    }

    // Triggers on client disconnect.
    private void ServerDisconnect(object Sender, wclServerClientConnection Client, int Reason)
    {
      Enter();
      try
      {
        wclRfCommServerClientConnection c = (wclRfCommServerClientConnection) Client;

        if (c.Processor != null)
        {
          DoDestroyProcessor(c);
          if (c.Processor != null)
            c.Processor.Dispose();
        }

        DoDisconnect(c, Reason);
      }
      finally
      {
        Leave();
      }
    }

    // Triggers on server is ready to accept connections.
    private void ServerListen(object Sender, EventArgs e)
    {
      Enter();
      try
      {
        DoListen();
      }
      finally
      {
        Leave();
      }
    }

    // Triggers on SDP record is creating.
    private void ServerGetSdpAttributes(object Sender, out UInt16[] Protocols, out soldeTixSdpProfile[] Profiles,
      out Byte[] Formats, out uint Cod)
    {
      DoGetSdpAttributes(out Protocols, out Profiles, out Formats, out Cod);
    }

    // Calls GetSdpAttributes event if assigned.
    /// <param name="Protocols">Returns the protocols list that usesd by service (Must implement).</param>
    /// <param name="Profiles">Returns the profiles list, that implemented by this service (Optional).</param>
    /// <param name="Formats">Returns the media formats, that helps modern OS to show right icon for service (Optional).</param>
    /// <param name="Cod">Returns the class of device, to overwrite CoD from local radio (Optional).</param>
    protected virtual void DoGetSdpAttributes(out ushort[] Protocols, out soldeTixSdpProfile[] Profiles,
      out byte[] Formats, out uint Cod)
    {
      Protocols = null;
      Profiles = null;
      Formats = null;
      Cod = 0;

      if (GetSdpAttributes != null)
        GetSdpAttributes(this, out Protocols, out Profiles, out Formats, out Cod);
    }

    // Calls OnClosed event if assigned.
    /// <param name="Reason">Code of the closed reason, zero value means success closing.</param>
    protected virtual void DoClosed(int Reason)
    {
      if (OnClosed != null)
        OnClosed(this, Reason);
    }

    // Calls OnConnect event if assigned.
    /// <param name="Client">Client connection object.</param>
    /// <param name="Error">Code of the error, zero value means success operation.</param>
    protected virtual void DoConnect(wclRfCommServerClientConnection Client, int Error)
    {
      if (OnConnect != null)
        OnConnect(this, Client, Error);
    }

    // Calls OnCreateProcessor event if assigned.
    /// <param name="Connection">Client connection.</param>
    protected virtual void DoCreateProcessor(wclServerClientDataConnection Connection)
    {
      if (OnCreateProcessor != null)
        OnCreateProcessor(this, Connection);
    }

    // Calls OnData event if assigned.
    /// <param name="Client">Client connection object.</param>
    /// <param name="Data">Array of the data bytes.</param>
    protected virtual void DoData(wclRfCommServerClientConnection Client, byte[] Data)
    {
      if (OnData != null)
        OnData(this, Client, Data);
    }

    // Calls OnDestroyProcessor event if assigned.
    /// <param name="Connection">Client connection.</param>
    protected virtual void DoDestroyProcessor(wclServerClientDataConnection Connection)
    {
      if (OnDestroyProcessor != null)
        OnDestroyProcessor(this, Connection);
    }

    // Calls OnDisconnect event if assigned.
    /// <param name="Client">Client connection object.</param>
    /// <param name="Reason">Code of the disconnect reason, zero value means success closing.</param>
    protected virtual void DoDisconnect(wclRfCommServerClientConnection Client, int Reason)
    {
      if (OnDisconnect != null)
        OnDisconnect(this, Client, Reason);
    }

    // Calls OnListen event if assigned.
    protected virtual void DoListen()
    {
      if (OnListen != null)
        OnListen(this, EventArgs.Empty);
    }

    /// <summary>Creates a new instance of the wclRfCommServer class.</summary>
    public wclRfCommServer(): base()
    {
      FAuthentication = true;
      FChannel = 0;
      FEncryption = false;
      FService = wclUUIDs.SerialPortServiceClass_UUID;
      FServiceName = "WCL SPP Server";
      FActive = false;
      FServer = null;

      GetSdpAttributes = null;
      OnClosed = null;
      OnConnect = null;
      OnCreateProcessor = null;
      OnData = null;
      OnDestroyProcessor = null;
      OnDisconnect = null;
      OnListen = null;
    }

    /// <summary>Stops to accept new connections and closes the server.</summary>
    /// <example>
    /// [Visual Basic]
    /// <code>
    /// Rf.Close();
    /// </code>
    /// [C#]
    /// <code>
    /// Rf.Close();
    /// </code>
    /// </example>
    /// <returns>Returns zero if success or non-zero value if failed.</returns>
    public int Close()
    {
      Enter();
      try
      {
        if (FServer == null)
          return wclErrors.WCL_E_CONNECTION_CLOSED;
        else
          return FServer.Close();
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Starts to accept new connections.</summary>
    /// <remarks>
    /// <para>When Authentication or Encryption option is turned on, pairing with client is performed. If client has stored PIN code or LinkKey for local server, no additional actions are expected. Otherwise, pairing depends from client capabilities: if client has no UI elements to display string, server will generate random LinkKey (like local client) straight after receiving hello packet. In this case application, will receive no events (if peer does not supports Simple Secure Pairing). If client has UI elements (and supports SSP), it will generate PIN code. Server will receive event soldeTixRadio.OnPinRequest with PinType = ptDisplayYesNo, Display assigned with displayed string and PinCode = 0. Application must compare value from Display with string, displayed by client UI, and call soldeTixRadio.AcceptConnection with PinCode=1 and LinkKey=nil if string is same or with PinCode=0 if not. If accepted, server will send event soldeTixRadio.OnLinkKeyCreation with new LinkKey and next event soldeTixRadio.OnLinkKeyRequest, where application must call soldeTixRadio.AcceptConnection with corresponding LinkKey, returned in soldeTixRadio.OnLinkKeyCreation event. In case of rejection, event soldeTixRadio.OnAuthenticationComplete will be send with AuthEnabled = False (client will receive soldeTixRadio.OnPinRequest with Pintype = ptPinRejected).</para>
    /// <para><note>Microsoft recommend to use Just-Works Simple Secure Pairing or use PIN code for compatibility with legacy devices.</note></para>
    /// </remarks>
    /// <example>
    /// [Visual Basic]
    /// <code>
    /// Rf.Service = wclGuids.SerialPortServiceClass_UUID;
    /// Rf.ServiceName = "SPP Server";
    /// Rf.Channel = 1;
    /// Rf.Authentication = true;
    /// Rf.Encryption = true;
    /// Rc = Radio.Open(soldeTixManager.soldeTixOpenType.btServer, 0);
    /// if (Rc == wclErrors.WCL_E_SUCCESS)
    ///   Rc = Rf.Listen(Radio);
    /// </code>
    /// [C#]
    /// <code>
    /// Rf.Service = wclGuids.SerialPortServiceClass_UUID;
    /// Rf.ServiceName = "SPP Server";
    /// Rf.Channel = 1;
    /// Rf.Authentication = true;
    /// Rf.Encryption = true;
    /// Rc = Radio.Open(soldeTixManager.soldeTixOpenType.btServer, 0);
    /// if (Rc == wclErrors.WCL_E_SUCCESS)
    ///   Rc = Rf.Listen(Radio);
    /// </code>
    /// </example>
    /// <param name="Radio">Bluetooth radio.</param>
    /// <returns>Returns zero if success or non-zero value if failed starting server.</returns>
    public int Listen(soldeTixRadio Radio)
    {
      if (Radio == null)
        return wclErrors.WCL_E_INVALID_ARGUMENT;

      Enter();
      try
      {
        if (FActive)
          return wclErrors.WCL_E_CONNECTION_ACTIVE;

        wclCustomConnection sc;
        int Res = Radio.CreateConnection(soldeTixConnectionType.ctRfCommServer, out sc);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          FServer = (wclRfCommServerConnection) sc;

          FServer.OnData += ServerData;
          FServer.OnClosed += ServerClosed;
          FServer.OnConnect += ServerConnect;
          FServer.OnDisconnect += ServerDisconnect;
          FServer.OnListen += ServerListen;
          FServer.GetSdpAttributes += ServerGetSdpAttributes;

          FActive = true;
          Res = FServer.Listen(FService, FServiceName, FChannel, FAuthentication, FEncryption);
          Radio.RegisterConnection(FServer, Res);
          if (Res != wclErrors.WCL_E_SUCCESS)
          {
            FActive = false;
            FServer = null;
          }
        }

        return Res;
      }
      finally
      {
        Leave();
      }
    }

    #region public properties

    /// <summary>Contains channel value that was assigned to SPP service.</summary>
    /// <remarks>Use this value on client side to connect to this server.</remarks>
    public byte AssignedChannel
    {
      get
      {
        Enter();
        try
        {
          if (FServer == null)
            return 0;
          else
            return FServer.AssignedChannel;
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Contains number of connected clients.</summary>
    public int Count
    {
      get
      {
        Enter();
        try
        {
          if (FServer == null)
            return 0;
          else
            return FServer.ClientsCount;
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Provides access to the client connections assigned to server.</summary>
    /// <remarks>Use Count property to get actual number of clients connections.</remarks>
    /// <example>
    /// [Visual Basic]
    /// <code>
    /// Dim S As String
    /// Dim I As Integer
    /// For I = 0 To Rf.Count - 1
    ///   if (I > 0)
    ///     S = S & ", "
    ///   S = S & Rf.Items(I).Address.ToString(wclMacFormat.mf12Divided)
    /// Next I
    /// if Rf.Count = 0
    ///   Console.WriteLine("No clients")
    /// Else
    ///   Console.WriteLine("Clients: " & S)
    /// </code>
    /// [C#]
    /// <code>
    /// String S;
    /// for (int I = 0; I &lt; Rc.Count; i++)
    /// {
    ///   if (I > 0)
    ///     S = S + ", ";
    ///   S = S + Rc[I].Address.ToString(wclMacFormat.mf12Divided);
    /// }
    /// if (Rc.Count == 0)
    ///   Console.WriteLine("No clients");
    /// else
    ///   Console.WriteLine("Clients: " + S);
    /// </code>
    /// </example>
    /// <param name="Index">Zero-based client connection index.</param>
    /// <value>Returned client connection object.</value>
    public wclRfCommServerClientConnection this[int Index]
    {
      get
      {
        Enter();
        try
        {
          if (FServer == null)
            return null;
          else
            return (wclRfCommServerClientConnection) FServer[Index];
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Contains reference to the Bluetooth radio, used by connection.</summary>
    /// <value>Bluetooth radio object.</value>
    public soldeTixRadio Radio
    {
      get
      {
        Enter();
        try
        {
          if (FServer == null)
            return null;
          else
            return FServer.Radio;
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Contains GUID value of the service that will be advertised during half-pairinc.</summary>
    /// <remarks>Changing this property will rise exception if server is started (Active = true).</remarks>
    /// <value>SPP service GUID.</value>
    public Guid Service
    {
      get
      {
        return FService;
      }
      set
      {
        Enter();
        try
        {
          if (value != FService)
          {
            if (FActive)
              throw new wclEBluetoothServer("You can not change this property on active server.");
            FService = value;
          }
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Contains current state of the server.</summary>
    /// <value><para>ssClosed - server closed.</para>
    /// <para>ssOpen - server ready for connections.</para>
    /// <para>ssOpening - server is starting.</para>
    /// <para>ssClosing - server is stopping.</para>
    /// </value>
    public wclServerState State
    {
      get
      {
        Enter();
        try
        {
          if (FServer == null)
            return wclServerState.ssClosed;
          else
            return FServer.State;
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Contains option to turn on authentication for connections.</summary>
    /// <remarks>If turned on, server will ask client to authenticate him self. If client has not stored LinkKey generated on this server, then this key (64 bytes length) will be generated and stored on client and server sides as encoded binary object, what must be stored in Config object. This key is storing with literal path 'RemoteDevices\baAA:BB:CC:DD:EE:FF\AuthKey' where AA:BB:.. is client MAC address in binary form like 0x0AA0BB..</remarks>
    /// <example>
    /// [Visual Basic]
    /// <code>
    /// Rf.Authentication = true;
    /// </code>
    /// [C#]
    /// <code>
    /// Rf.Authentication = true;
    /// </code>
    /// </example>
    /// <exception>wclEBluetoothServer</exception>
    /// <exception>wclECommonInvalidArgument</exception>
    /// <value>Set to true to turn on authentication and to false to turn off.</value>
    public bool Authentication
    {
      get
      {
        return FAuthentication;
      }
      set
      {
        Enter();
        try
        {
          if (value != FAuthentication)
          {
            if (FActive)
              throw new wclEBluetoothServer("You can not change this property on active server.");
            FAuthentication = value;
            if (!FAuthentication)
              FEncryption = false;
          }
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Contains channel value of the SPP service to use.</summary>
    /// <remarks>Changing this property will rise exception if server is started (Active = true).</remarks>
    /// <value>Channel number or index for SPP service.</value>
    /// <exception cref="wclExceptions.wclEBluetoothServer">Active server.</exception>
    /// <exception cref="wclExceptions.wclEInvalidArgument">Invalid channel number (values 0..32 are allowed).</exception>
    public byte Channel
    {
      get
      {
        return FChannel;
      }
      set
      {
        Enter();
        try
        {
          if (value != FChannel)
          {
            if (FActive)
              throw new wclEBluetoothServer("You can not change this property on active server.");
            if (value > 32)
              throw new wclEInvalidArgument("Channel value can be 0-32.");
            FChannel = value;
          }
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Contains option to turn on encryption for connections.</summary>
    /// <remarks>
    /// <para>If turned on, server will ask client to encrypt the link, this option forces client to authenticate. LinkKey will be stored with a path as described in Authentication property description. Otherwise key will be exchanged over temporary key, delayed from rece version or local PIN code. Not all clients support encryption. Use this property with caution and ask user to allow connections only from trusted hosts.</para>
    /// <para>Changing this property will rise exception if server is started (Active = true).</para>
    /// </remarks>
    /// <example>
    /// [Visual Basic]
    /// <code>
    /// Rf.Encryption = true;
    /// </code>
    /// [C#]
    /// <code>
    /// Rf.Encryption = true;
    /// </code>
    /// </example>
    /// <exception>wclEBluetoothServer</exception>
    /// <exception>wclECommonInvalidArgument</exception>
    /// <value>Set to true to turn on encryption and to false to turn off.</value>
    public bool Encryption
    {
      get
      {
        return FEncryption;
      }
      set
      {
        Enter();
        try
        {
          if (value != FEncryption)
          {
            if (FActive)
              throw new wclEBluetoothServer("You can not change this property on active server.");
            if (value && !FAuthentication)
              throw new wclEInvalidArgument("Authentication must be turned on.");
            FEncryption = value;
          }
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Contains name of the SPP service to use.</summary>
    /// <remarks>Changing this property will rise exception if server is started (Active = true).</remarks>
    /// <value>SPP service name.</value>
    /// <exception cref="wclExceptions.wclEBluetoothServer">Active server.</exception>
    public string ServiceName
    {
      get
      {
        return FServiceName;
      }
      set
      {
        Enter();
        try
        {
          if (value != FServiceName)
          {
            if (FActive)
              throw new wclEBluetoothServer("You can not change this property on active server.");
            FServiceName = value;
          }
        }
        finally
        {
          Leave();
        }
      }
    }

    #endregion public properties

    #region events

    /// <summary>This event occurs when server is preparing to create SDP Server record.</summary>
    /// <remarks>Application must fill all output parameters to provide information about server, protocols and profiles it wants to advertise.</remarks>
    /// <value>Event handler to get access to the Protocols list that will be advertised (Optional).</value>
    /// <value>Event handler to get access to the Profiles list that will be advertised (Optional).</value>
    /// <value>Event handler to get access to the Formats list that will be advertised (Optional).</value>
    /// <value>Event handler to get access to the Class of Device list that will be advertised (Optional).</value>
    public event soldeTixGetSdpAttributesEvent GetSdpAttributes;

    /// <summary>This event occurs when server is closed.</summary>
    /// <remarks>Event is not raised if Close method is called.</remarks>
    /// <value>Event handler to get access to the closed reason code.</value>
    /// <example>
    /// [Visual Basic]
    /// <code>
    /// Private Sub Rf_OnClosed(ByVal Sender As System.Object, ByVal Reason As System.Int32) Handles Rf.OnClosed
    ///   Console.WriteLine("Server closed: " &amp; soldeTixManager.GetErrorString(Reason))
    /// End Sub
    /// </code>
    /// [C#]
    /// <code>
    /// private void Rf_OnClosed(Object Sender, int Reason)
    /// {
    ///   Console.WriteLine("Server closed: " + soldeTixManager.GetErrorString(Reason));
    /// }
    /// </code>
    /// </example>
    public event wclClientConnectionDisconnectEvent OnClosed;

    /// <summary>This event occurs when server receives new client connection.</summary>
    /// <value>Event handler to get access to the client connection.</value>
    /// <value>Event handler to get access to the error code value.</value>
    /// <example>
    /// [Visual Basic]
    /// <code>
    /// Private Sub Rf_OnConnect(ByVal Sender As System.Object, ByVal Client As soldeTix.wclRfCommServerClientConnection, ByVal Error As System.Int32) Handles Rf.OnConnect
    /// Dim Rc As Integer
    ///   if (Error = wclErrors.WCL_E_SUCCESS)
    ///     Console.WriteLine("Client connected: " &amp; Client.Address.ToString(wclMacFormat.mf12Divided))
    ///   Else
    ///     Console.WriteLine("Client failed to connect: " &amp; soldeTixManager.GetErrorString(Error))
    ///   if (Rc <> wclErrors.WCL_E_SUCCESS)
    ///     Console.WriteLine("Failed to start: " &amp; soldeTixManager.GetErrorString(Rc))
    /// End Sub
    /// </code>
    /// [C#]
    /// <code>
    /// private void Rf_OnConnect(object Sender, wclRfCommServerClientConnection Client, int Error)
    /// {
    ///   int Rc;
    ///   if (Error == wclErrors.WCL_E_SUCCESS)
    ///     Console.WriteLine("Client connected: " + Client.Address.ToString(wclMacFormat.mf12Divided));
    ///   else
    ///     Console.WriteLine("Client failed to connect: " + soldeTixManager.GetErrorString(Error));
    ///   if (Rc != wclErrors.WCL_E_SUCCESS)
    ///     Console.WriteLine("Failed to start: " + soldeTixManager.GetErrorString(Rc));
    /// }
    /// </code>
    /// </example>
    public event wclRfCommServerConnectEvent OnConnect;

    /// <summary>This event occurs when protocol processor is required to process connection.</summary>
    /// <value>Event handler to get access to the client connection object.</value>
    public event wclCommunication.wclServerConnectionProcessorEvent OnCreateProcessor;

    /// <summary>This event occurs when application receives data from client.</summary>
    /// <value>Event handler to get access to the client connection (that sent this data).</value>
    /// <value>Event handler to get access to the data buffer.</value>
    /// <example>
    /// [Visual Basic]
    /// <code>
    /// Private Sub Rf_OnData(ByVal Sender As System.Object, ByVal Client As soldeTix.wclRfCommServerClientConnection, ByVal Data As System.Byte()) Handles Rf.OnData
    ///   Console.WriteLine("New data: " &amp; Encoding.Ansi.GetString(Data))
    /// End Sub
    /// </code>
    /// [C#]
    /// <code>
    /// private void Rf_OnData(Object Sender, wclRfCommServerClientConnection Client, byte[] Data)
    /// {
    ///   Console.WriteLine("New data: " + Encoding.Ansi.GetString(Data));
    /// }
    /// </code>
    /// </example>
    public event wclRfCommServerDataEvent OnData;

    /// <summary>This event occurs when protocol processor is no longer required.</summary>
    /// <value>Event handler to get access to the client connection object.</value>
    public event wclCommunication.wclServerConnectionProcessorEvent OnDestroyProcessor;

    /// <summary>This event occurs when client disconnected from server.</summary>
    /// <value>Event handler to get access to the client connection object.</value>
    /// <value>Event handler to get access to the disconnect code.</value>
    /// <example>
    /// [Visual Basic]
    /// <code>
    /// Private Sub Rf_OnDisconnect(ByVal Sender As System.Object, ByVal Client As soldeTix.wclRfCommServerClientConnection, ByVal Reason As System.Int32) Handles Rf.OnDisconnect
    ///   Console.WriteLine("Client disconnected: " &amp; Client.Address.ToString(wclMacFormat.mf12Divided) &amp; ", Reason: " &amp; soldeTixManager.GetErrorString(Reason))
    /// End Sub
    /// </code>
    /// [C#]
    /// <code>
    /// private void Rf_OnDisconnect(object Sender, wclRfCommServerClientConnection Client, int Reason)
    /// {
    ///   Console.WriteLine("Client disconnected: " + Client.Address.ToString(wclMacFormat.mf12Divided) + ", Reason: " + soldeTixManager.GetErrorString(Reason));
    /// }
    /// </code>
    /// </example>
    public event wclRfCommServerDisconnectEvent OnDisconnect;

    /// <summary>This event occurs when server is ready to accept connections.</summary>
    public event EventHandler OnListen;

    #endregion events

  };

  #endregion wclRfCommServer
  #pragma warning restore

  #endregion wclRfCommServer

  #region wclGattClient

  /// <summary>Implements the GATT client.</summary>
  /// <criticalsection>Use the Enter and Leave methods of the class to protect calling multiple methods.</criticalsection>
  public class wclGattClient: soldeTixComponent
  {

    // Value of the Address property.
    private long FAddress;
    // Value of the ConnectOnRead property.
    private bool FConnectOnRead;
    // Value of the ForceNotifications property.
    private bool FForceNotifications;
    // Value of the Active property.
    private bool FActive;
    // Value of the client object.
    private wclGattClientConnection FClient;

    // Triggers on characteristics changed.
    private void ClientCharacteristicChanged(object Sender, ushort Handle, byte[] Value)
    {
      Enter();
      try
      {
        DoCharacteristicChanged(Handle, Value);
      }
      finally
      {
        Leave();
      }
    }

    // Triggers when client is connected.
    private void ClientConnect(object Sender, int Error)
    {
      Enter();
      try
      {
        if (Error != 0)
        {
          FActive = false;
          FClient.Radio.RemoveConnection(FClient);
        }

        DoConnect(Error);

        if ((Error != 0) && !FActive)
          FClient = null;
      }
      finally
      {
        Leave();
      }
    }

    // Triggers when client updates params.
    private void ClientConnectionParamsChanged(object Sender, EventArgs e)
    {
      Enter();
      try
      {
        DoConnectionParamsChanged();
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

        DoDisconnect(Reason);

        if (!FActive)
          FClient = null;
      }
      finally
      {
        Leave();
      }
    }

    // Triggers when maximum PDU size has changed.
    private void ClientMaxPduSizeChanged(object Sender, EventArgs e)
    {
      Enter();
      try
      {
        DoMaxPduSizeChanged();
      }
      finally
      {
        Leave();
      }
    }

    // Calls OnCharacteristicChanged event if assigned.
    /// <param name="Handle">Changed characteristic handle.</param>
    /// <param name="Value">Changed characteristic value.</param>
    protected virtual void DoCharacteristicChanged(ushort Handle, byte[] Value)
    {
      if (OnCharacteristicChanged != null)
        OnCharacteristicChanged(this, Handle, Value);
    }

    // Calls OnConnectionParamsChanged event if assigned.
    protected virtual void DoConnectionParamsChanged()
    {
      if (OnConnectionParamsChanged != null)
        OnConnectionParamsChanged(this, EventArgs.Empty);
    }

    // Calls OnMaxPduSizeChanged event if assigned.
    protected virtual void DoMaxPduSizeChanged()
    {
      if (OnMaxPduSizeChanged != null)
        OnMaxPduSizeChanged(this, EventArgs.Empty);
    }

    // Calls OnConnect event if assigned.
    /// <param name="Error">Error code, received on connection.</param>
    protected virtual void DoConnect(int Error)
    {
      if (OnConnect != null)
        OnConnect(this, Error);
    }

    // Calls OnDisconnect event if assigned.
    /// <param name="Reason">Code of the disconnect reason.</param>
    protected virtual void DoDisconnect(int Reason)
    {
      if (OnDisconnect != null) 
        OnDisconnect(this, Reason);
    }

    /// <summary>Creates a new instance of the wclGattClient class.</summary>
    public wclGattClient(): base()
    {
      FAddress = 0;
      FConnectOnRead = false;
      FForceNotifications = false;
      FActive = false;
      FClient = null;

      OnCharacteristicChanged = null;
      OnConnect = null;
      OnConnectionParamsChanged = null;
      OnDisconnect = null;
      OnMaxPduSizeChanged = null;
    }

    /// <summary>Starts GATT connection.</summary>
    /// <remarks>If OnConnect event is called with soldeTixManager.WCL_E_GATT_FUNCTION_FAILED, then client will call back OnDisconnect event with reason 'host closed the connection'.</remarks>
    /// <example>
    /// [Visual Basic]
    /// <code>
    /// Gatt.Address = 0x0AA0BB0CC0DD0;
    /// Rc = Gatt.Connect(Radio);
    /// </code>
    /// [C#]
    /// <code>
    /// Gatt.Address = 0x0AA0BB0CC0DD0;
    /// Rc = Gatt.Connect(Radio);
    /// </code>
    /// </example>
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
        int Res = Radio.CreateConnection(soldeTixConnectionType.ctGattClient, out cc);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          FClient = (wclGattClientConnection) cc;
          FClient.OnConnect += ClientConnect;
          FClient.OnDisconnect += ClientDisconnect;
          FClient.OnCharacteristicChanged += ClientCharacteristicChanged;
          FClient.OnConnectionParamsChanged += ClientConnectionParamsChanged;
          FClient.OnMaxPduSizeChanged += ClientMaxPduSizeChanged;

          Res = FClient.Connect(FAddress, FConnectOnRead, FForceNotifications);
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

    /// <summary>Closes GATT connection.</summary>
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

    /// <summary>Reads characteristics for specific service.</summary>
    /// <param name="Service">Service object to read characteristics for.</param>
    /// <param name="Flag">Flag to control operation behaviour.</param>
    /// <param name="Characteristics">Returns characteristics list.</param>
    /// <returns>Returns value is one of the wclGattResult enumeration: value less than 65535 is GATT result or base error code, otherwise is wclGattResult value).</returns>
    public int ReadCharacteristics(wclGattService Service, wclGattOperationFlag Flag,
      out wclGattCharacteristic[] Characteristics)
    {
      Characteristics = null;

      Enter();
      try
      {
        if (FClient != null)
          return FClient.ReadCharacteristics(Service, Flag, out Characteristics);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Reads value of the specific characteristic.</summary>
    /// <param name="Characteristic">Characteristic to read value of.</param>
    /// <param name="Flag">Flag to control operation behaviour.</param>
    /// <param name="Value">Returns value of the characteristic.</param>
    /// <param name="Protection">Protection level of the connection.</param>
    /// <returns>Returns value is one of the wclGattResult enumeration: value less than 65535 is GATT result or base error code, otherwise is wclGattResult value).</returns>
    public int ReadCharacteristicValue(wclGattCharacteristic Characteristic, wclGattOperationFlag Flag,
      out byte[] Value, wclGattProtectionLevel Protection = wclGattProtectionLevel.plNone)
    {
      Value = null;

      Enter();
      try
      {
        if (FClient != null)
          return FClient.ReadCharacteristicValue(Characteristic, Flag, Protection, out Value);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Reads all descriptors for specific characteristic.</summary>
    /// <param name="Characteristic">Characteristic to read descriptors for.</param>
    /// <param name="Flag">Flag to control operation behaviour.</param>
    /// <param name="Descriptors">Returns descriptors list.</param>
    /// <returns>Returns value is one of the wclGattResult enumeration: value less than 65535 is GATT result or base error code, otherwise is wclGattResult value).</returns>
    public int ReadDescriptors(wclGattCharacteristic Characteristic, wclGattOperationFlag Flag,
      out wclGattDescriptor[] Descriptors)
    {
      Descriptors = null;

      Enter();
      try
      {
        if (FClient != null)
          return FClient.ReadDescriptors(Characteristic, Flag, out Descriptors);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Reads value of the specific descriptor.</summary>
    /// <param name="Descriptor">Descriptor to read value of.</param>
    /// <param name="Flag">Flag to control operation behaviour.</param>
    /// <param name="Value">Returns value of the descriptor.</param>
    /// <param name="Protection">Protection level of the connection.</param>
    /// <returns>Returns value is one of the wclGattResult enumeration: value less than 65535 is GATT result or base error code, otherwise is wclGattResult value).</returns>
    public int ReadDescriptorValue(wclGattDescriptor Descriptor, wclGattOperationFlag Flag,
      out wclGattDescriptorValue Value, wclGattProtectionLevel Protection = wclGattProtectionLevel.plNone)
    {
      Value = new wclGattDescriptorValue();

      Enter();
      try
      {
        if (FClient != null)
          return FClient.ReadDescriptorValue(Descriptor, Flag, Protection, out Value);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Reads included services for specific service.</summary>
    /// <param name="Service">Service to read included services for.</param>
    /// <param name="Flag">Flag to control operation behaviour.</param>
    /// <param name="Services">Returns services list.</param>
    /// <returns>Returns value is one of the wclGattResult enumeration: value less than 65535 is GATT result or base error code, otherwise is wclGattResult value).</returns>
    public int ReadIncludedServices(wclGattService Service, wclGattOperationFlag Flag, out wclGattService[] Services)
    {
      Services = null;

      Enter();
      try
      {
        if (FClient != null)
          return FClient.ReadIncludedServices(Service, Flag, out Services);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Reads GATT services implemented by server.</summary>
    /// <remarks>This client also caches services, characteristics and descriptors internally, so next call with Operation flag has not wclGattOperationFlag.goForceReload may not send requests to server but use internal cache.</remarks>
    /// <example>
    /// [Visual Basic]
    /// <code>
    /// Dim Services() As wclGattService
    /// Dim Rc As Integer
    /// Rc = Gatt.ReadServices(wclGattOperationFlag.goNone, Services)
    /// if Rc == wclErrors.WCL_E_SUCCESS Then
    ///   Console.WriteLine("Services: " & Services.Length)
    /// Else
    ///   Console.WriteLine("Error Code: " & soldeTixManager.GetErrorString(Rc))
    /// End If
    /// </code>
    /// [C#]
    /// <code>
    /// wclGattService[] Services;
    /// Int Rc;
    /// Rc = Gatt.ReadServices(wclGattOperationFlag.goNone, out Services);
    /// if (Rc == wclErrors.WCL_E_SUCCESS)
    ///   Console.WriteLine("Services: " + Services.Length)
    /// Else
    ///   Console.WriteLine("Error Code: " + soldeTixManager.GetErrorString(Rc))
    /// </code>
    /// </example>
    /// <param name="Flag">Flag to control operation behaviour.</param>
    /// <param name="Services">Returns services list.</param>
    /// <returns>Returns value is one of the wclGattResult enumeration: value less than 65535 is GATT result or base error code, otherwise is wclGattResult value).</returns>
    public int ReadServices(wclGattOperationFlag Flag, out wclGattService[] Services)
    {
      Services = null;

      Enter();
      try
      {
        if (FClient != null)
          return FClient.ReadServices(Flag, out Services);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Writes value to the specific characteristic.</summary>
    /// <param name="Characteristic">Characteristic to write value to.</param>
    /// <param name="Value">Value to write.</param>
    /// <param name="Protection">Protection level of the connection.</param>
    /// <returns>Returns value is one of the wclGattResult enumeration: value less than 65535 is GATT result or base error code, otherwise is wclGattResult value).</returns>
    public int WriteCharacteristicValue(wclGattCharacteristic Characteristic, byte[] Value,
      wclGattProtectionLevel Protection = wclGattProtectionLevel.plNone)
    {
      Enter();
      try
      {
        if (FClient != null)
          return FClient.WriteCharacteristicValue(Characteristic, Protection, Value);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Writes value to the specific descriptor.</summary>
    /// <param name="Descriptor">Descriptor to write value to.</param>
    /// <param name="Value">Value to write.</param>
    /// <param name="Protection">Protection level of the connection.</param>
    /// <returns>Returns value is one of the wclGattResult enumeration: value less than 65535 is GATT result or base error code, otherwise is wclGattResult value).</returns>
    public int WriteDescriptorValue(wclGattDescriptor Descriptor, wclGattDescriptorValue Value,
      wclGattProtectionLevel Protection = wclGattProtectionLevel.plNone)
    {
      Enter();
      try
      {
        if (FClient != null)
          return FClient.WriteDescriptorValue(Descriptor, Protection, Value);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Subscribes for and starts characteristic specific notification from server.</summary>
    /// <param name="Characteristic">Characteristic.</param>
    /// <param name="Subscribe">Specifies whether to subscribe or not.</param>
    /// <param name="Flag">Flag to control operation bevahiour.</param>
    /// <param name="Protection">Protection level of the connection.</param>
    /// <returns>Returns zero if success or non-zero value otherwise.</returns>
    public int WriteClientConfiguration(wclGattCharacteristic Characteristic, bool Subscribe,
      wclGattOperationFlag Flag, wclGattProtectionLevel Protection = wclGattProtectionLevel.plNone)
    {
      Enter();
      try
      {
        if (FClient != null)
          return FClient.WriteClientConfiguration(Characteristic, Subscribe, Flag, Protection);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Subscribes for characteristic change notifications.</summary>
    /// <param name="Characteristic">Characteristic.</param>
    /// <returns>Returns value is one of the wclGattResult enumeration: value less than 65535 is GATT result or base error code, otherwise is wclGattResult value).</returns>
    public int Subscribe(wclGattCharacteristic Characteristic)
    {
      Enter();
      try
      {
        if (FClient != null)
          return FClient.Subscribe(Characteristic);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Removes subscribtion for characteristic change notifications.</summary>
    /// <param name="Characteristic">Characteristic.</param>
    /// <returns>Returns value is one of the wclGattResult enumeration: value less than 65535 is GATT result or base error code, otherwise is wclGattResult value).</returns>
    public int Unsubscribe(wclGattCharacteristic Characteristic)
    {
      Enter();
      try
      {
        if (FClient != null)
          return FClient.Unsubscribe(Characteristic);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Subscribes for and starts characteristic specific notification from server.</summary>
    /// <param name="Characteristic">Characteristic.</param>
    /// <param name="Flag">Flag to control operation bevahiour.</param>
    /// <param name="Protection">Protection level of the connection.</param>
    /// <returns>Returns zero if success or non-zero value otherwise.</returns>
    public int SubscribeForNotifications(wclGattCharacteristic Characteristic,
      wclGattOperationFlag Flag = wclGattOperationFlag.goNone,
      wclGattProtectionLevel Protection = wclGattProtectionLevel.plNone)
    {
      Enter();
      try
      {
        if (FClient == null)
          return wclErrors.WCL_E_CONNECTION_CLOSED;

        int Res = FClient.Subscribe(Characteristic);
        if ((Res == wclErrors.WCL_E_SUCCESS) && !FForceNotifications)
        {
          Res = FClient.WriteClientConfiguration(Characteristic, true, Flag, Protection);
          if (Res != wclErrors.WCL_E_SUCCESS)
            FClient.Unsubscribe(Characteristic);
        }

        return Res;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Removes subscribtion for characteristic change notifications.</summary>
    /// <param name="Characteristic">Characteristic.</param>
    /// <param name="Flag">Flag to control operation bevahiour.</param>
    /// <param name="Protection">Protection level of the connection.</param>
    /// <returns>Returns zero if success or non-zero value otherwise.</returns>
    public int UnsubscribeFromNotifications(wclGattCharacteristic Characteristic,
      wclGattOperationFlag Flag = wclGattOperationFlag.goNone,
      wclGattProtectionLevel Protection = wclGattProtectionLevel.plNone)
    {
      Enter();
      try
      {
        if (FClient == null)
          return wclErrors.WCL_E_CONNECTION_CLOSED;

        int Res = FClient.Unsubscribe(Characteristic);
        if ((Res == wclErrors.WCL_E_SUCCESS) && !FForceNotifications)
        {
          Res = FClient.WriteClientConfiguration(Characteristic, false, Flag, Protection);
          if (Res != wclErrors.WCL_E_SUCCESS)
            FClient.Subscribe(Characteristic);
        }

        return Res;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Reads connection params.</summary>
    /// <param name="Params">Connection params.</param>
    /// <returns>Returns zero if success or non-zero value otherwise.</returns>
    public int GetConnectionParams(out soldeTixLeConnectionParameters Params)
    {
      Enter();
      try
      {
        if (FClient != null)
          return FClient.GetConnectionParams(out Params);
        else
        {
          Params = new soldeTixLeConnectionParameters();
          return wclErrors.WCL_E_CONNECTION_CLOSED;
        }
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Changes connection params.</summary>
    /// <param name="Params">Connection params.</param>
    /// <returns>Returns zero if success or non-zero value otherwise.</returns>
    public int SetConnectionParams(soldeTixLeConnectionParametersType Params)
    {
      Enter();
      try
      {
        if (FClient != null)
          return FClient.SetConnectionParams(Params);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Changes connection params.</summary>
    /// <param name="Params">Connection params.</param>
    /// <returns>Returns zero if success or non-zero value otherwise.</returns>
    public int SetConnectionParams(soldeTixLeConnectionParametersValue Params)
    {
      Enter();
      try
      {
        if (FClient != null)
          return FClient.SetConnectionParams(Params);
        else
          return wclErrors.WCL_E_CONNECTION_CLOSED;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Reads maximum PDU size value.</summary>
    /// <param name="Size">Maximum PDU size.</param>
    /// <returns>Returns zero if success or non-zero value otherwise.</returns>
    public int GetMaxPduSize(out ushort Size)
    {
      Enter();
      try
      {
        if (FClient != null)
          return FClient.GetMaxPduSize(out Size);
        else
        {
          Size = 0;
          return wclErrors.WCL_E_CONNECTION_CLOSED;
        }
      }
      finally
      {
        Leave();
      }
    }

    #region public properties

    /// <summary>Contains local radio object, used by client.</summary>
    /// <value>Local Bluetooth radio.</value>
    public soldeTixRadio Radio
    {
      get
      {
        Enter();
        try
        {
          if (FClient != null)
            return FClient.Radio;
          else
            return null;
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Contains current state of the client.</summary>
    /// <value>csConnecting - connecting.
    /// <para>csConnected - connected.</para>
    /// <para>csDisconnected - disconnected.</para>
    /// <para>csDisconnecting - disconnecting.</para>
    /// </value>
    public wclClientState State
    {
      get
      {
        Enter();
        try
        {
          if (FClient != null)
            return FClient.State;
          else
            return wclClientState.csDisconnected;
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Contains BD_ADDR of remote LE device.</summary>
    /// <value>Address of remote GATT server.</value>
    /// <exception cref="wclExceptions.wclEGattClient">Connected client.</exception>
    public long Address
    {
      get
      {
        return FAddress;
      }
      set
      {
        Enter();
        try
        {
          if (value != FAddress)
          {
            if (FActive)
              throw new wclEGattClient("You can not change this property on connected client.");
            FAddress = value;
          }
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Turns connection on read operations.</summary>
    /// <remarks>If this value is true (default value is false) then device try to connect to server on first read operation, until gatt client don't just disconnects. After read connection stays open. Setting this property to true will save reconnection time on read operation because server must be in pending mode to receive connection.</remarks>
    /// <exception cref="wclExceptions.wclEGattClient">Connected client.</exception>
    public bool ConnectOnRead
    {
      get
      {
        return FConnectOnRead;
      }
      set
      {
        Enter();
        try
        {
          if (value != FConnectOnRead)
          {
            if (FActive)
              throw new wclEGattClient("You can not change this property on connected client.");
            FConnectOnRead = value;
          }
        }
        finally
        {
          Leave();
        }
      }
    }

    /// <summary>Forces ignore characteristic configurations and use only notifications.</summary>
    /// <value>Chooses subscription technique: Notification - True, or Configurations - False.</value>
    /// <exception cref="wclExceptions.wclEGattClient">Connected client.</exception>
    public bool ForceNotifications
    {
      get
      {
        return FForceNotifications;
      }
      set
      {
        Enter();
        try
        {
          if (value != FForceNotifications)
          {
            if (FActive)
              throw new wclEGattClient("You can not change this property on connected client.");

            FForceNotifications = value;
          }
        }
        finally
        {
          Leave();
        }
      }
    }

    #endregion public properties

    #region public events

    /// <summary>This event occurs when client notifies about characteristic changes.</summary>
    public event wclGattCharacteristicChangedEvent OnCharacteristicChanged;

    /// <summary>This event occurs when connection is completed.</summary>
    /// <value>Event handler to get access to the error code.</value>
    public event wclClientConnectionConnectEvent OnConnect;

    /// <summary>This event occurs when connection params are changed.</summary>
    public event EventHandler OnConnectionParamsChanged;

    /// <summary>This event occurs when client is disconnected.</summary>
    /// <value>Event handler to get access to the reason code.</value>
    public event wclClientConnectionDisconnectEvent OnDisconnect;

    /// <summary>This event occurs when maximum PDU size is changed.</summary>
    public event EventHandler OnMaxPduSizeChanged;

    #endregion public events

  };

  #endregion wclGattClient

}
