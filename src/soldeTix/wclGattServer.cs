using System;

using wclCommon;
using wclCommunication;

namespace soldeTix
{
  /// <summary>Implements the GATT server: publishes local services through a
  /// radio's GATT server connection and reports the remote clients' requests.</summary>
  /// <criticalsection>Use the Enter and Leave methods of the class to protect calling multiple methods.</criticalsection>
  public class wclGattServer : soldeTixComponent
  {
    // Internal server connection object.
    private wclGattServerConnection FServer;

    private void ServerClientConnected(object Sender, wclGattServerClient Client)
    {
      Enter();
      try { DoClientConnected(Client); } finally { Leave(); }
    }

    private void ServerClientDisconnected(object Sender, wclGattServerClient Client)
    {
      Enter();
      try { DoClientDisconnected(Client); } finally { Leave(); }
    }

    private void ServerMaxNotificationSizeChanged(object Sender, wclGattServerClient Client)
    {
      Enter();
      try { DoMaxNotificationSizeChanged(Client); } finally { Leave(); }
    }

    private void ServerMaxPduSizeChanged(object Sender, wclGattServerClient Client)
    {
      Enter();
      try { DoMaxPduSizeChanged(Client); } finally { Leave(); }
    }

    // The server closed itself when the radio went away: forget it.
    private void ServerClosed(object Sender, EventArgs e)
    {
      Enter();
      try
      {
        if (FServer == Sender)
        {
          FServer.Radio.RemoveConnection(FServer);
          FServer = null;
        }
      }
      finally
      {
        Leave();
      }
    }

    private void ServerRead(object Sender, wclGattServerClient Client, wclGattLocalCharacteristic Characteristic,
      wclGattLocalCharacteristicValue Value)
    {
      Enter();
      try { DoRead(Client, Characteristic, Value); } finally { Leave(); }
    }

    private void ServerWrite(object Sender, wclGattServerClient Client, wclGattLocalCharacteristic Characteristic,
      byte[] Data)
    {
      Enter();
      try { DoWrite(Client, Characteristic, Data); } finally { Leave(); }
    }

    private void ServerSubscribed(object Sender, wclGattServerClient Client, wclGattLocalCharacteristic Characteristic)
    {
      Enter();
      try { DoSubscribed(Client, Characteristic); } finally { Leave(); }
    }

    private void ServerUnsubscribed(object Sender, wclGattServerClient Client, wclGattLocalCharacteristic Characteristic)
    {
      Enter();
      try { DoUnsubscribed(Client, Characteristic); } finally { Leave(); }
    }

    protected virtual void DoClientConnected(wclGattServerClient Client)
    {
      if (OnClientConnected != null)
        OnClientConnected(this, Client);
    }

    protected virtual void DoClientDisconnected(wclGattServerClient Client)
    {
      if (OnClientDisconnected != null)
        OnClientDisconnected(this, Client);
    }

    protected virtual void DoMaxNotificationSizeChanged(wclGattServerClient Client)
    {
      if (OnMaxNotificationSizeChanged != null)
        OnMaxNotificationSizeChanged(this, Client);
    }

    protected virtual void DoMaxPduSizeChanged(wclGattServerClient Client)
    {
      if (OnMaxPduSizeChanged != null)
        OnMaxPduSizeChanged(this, Client);
    }

    protected virtual void DoRead(wclGattServerClient Client, wclGattLocalCharacteristic Characteristic,
      wclGattLocalCharacteristicValue Value)
    {
      if (OnRead != null)
        OnRead(this, Client, Characteristic, Value);
    }

    protected virtual void DoWrite(wclGattServerClient Client, wclGattLocalCharacteristic Characteristic, byte[] Data)
    {
      if (OnWrite != null)
        OnWrite(this, Client, Characteristic, Data);
    }

    protected virtual void DoSubscribed(wclGattServerClient Client, wclGattLocalCharacteristic Characteristic)
    {
      if (OnSubscribed != null)
        OnSubscribed(this, Client, Characteristic);
    }

    protected virtual void DoUnsubscribed(wclGattServerClient Client, wclGattLocalCharacteristic Characteristic)
    {
      if (OnUnsubscribed != null)
        OnUnsubscribed(this, Client, Characteristic);
    }

    /// <summary>Creates a new instance of the wclGattServer class.</summary>
    public wclGattServer() : base()
    {
      FServer = null;
    }

    /// <summary>Opens the GATT server on the radio. Services are then added
    /// with AddService and published with Publish.</summary>
    /// <param name="Radio">Bluetooth radio.</param>
    /// <returns>Returns zero if success or non-zero value if failed.</returns>
    public int Start(soldeTixRadio Radio)
    {
      if (Radio == null)
        return wclErrors.WCL_E_INVALID_ARGUMENT;

      Enter();
      try
      {
        if (FServer != null)
          return wclErrors.WCL_E_CONNECTION_ACTIVE;

        wclCustomConnection sc;
        int Res = Radio.CreateConnection(soldeTixConnectionType.ctGattServer, out sc);
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          FServer = (wclGattServerConnection)sc;
          FServer.OnClientConnected += ServerClientConnected;
          FServer.OnClientDisconnected += ServerClientDisconnected;
          FServer.OnMaxNotificationSizeChanged += ServerMaxNotificationSizeChanged;
          FServer.OnMaxPduSizeChanged += ServerMaxPduSizeChanged;
          FServer.OnClosed += ServerClosed;
          FServer.OnRead += ServerRead;
          FServer.OnWrite += ServerWrite;
          FServer.OnSubscribed += ServerSubscribed;
          FServer.OnUnsubscribed += ServerUnsubscribed;

          Res = FServer.Open();
          Radio.RegisterConnection(FServer, Res);
          if (Res != wclErrors.WCL_E_SUCCESS)
            FServer = null;
        }

        return Res;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Closes the GATT server: the published services are removed.</summary>
    /// <returns>Returns zero if success or non-zero value if failed.</returns>
    public int Stop()
    {
      Enter();
      try
      {
        if (FServer == null)
          return wclErrors.WCL_E_CONNECTION_CLOSED;

        int Res = FServer.Close();
        FServer.Radio.RemoveConnection(FServer);
        FServer = null;
        return Res;
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Creates a new local service on the started server.</summary>
    /// <param name="Uuid">Service UUID.</param>
    /// <param name="Service">Returns the created service.</param>
    /// <returns>Returns zero if success or non-zero value if failed.</returns>
    public int AddService(wclGattUuid Uuid, out wclGattLocalService Service)
    {
      Service = null;

      Enter();
      try
      {
        if (FServer == null)
          return wclErrors.WCL_E_CONNECTION_CLOSED;

        return FServer.AddService(Uuid, out Service);
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>Publishes the services added since the last call.</summary>
    /// <returns>Returns zero if success or non-zero value if failed.</returns>
    public int Publish()
    {
      Enter();
      try
      {
        if (FServer == null)
          return wclErrors.WCL_E_CONNECTION_CLOSED;

        return FServer.Start();
      }
      finally
      {
        Leave();
      }
    }

    /// <summary>The server is opened.</summary>
    public bool Active
    {
      get { Enter(); try { return FServer != null && FServer.Active; } finally { Leave(); } }
    }

    /// <summary>The radio the server runs on.</summary>
    public soldeTixRadio Radio
    {
      get { Enter(); try { return FServer == null ? null : FServer.Radio; } finally { Leave(); } }
    }

    public event wclGattServerClientEvent OnClientConnected;
    public event wclGattServerClientEvent OnClientDisconnected;
    public event wclGattServerClientEvent OnMaxNotificationSizeChanged;
    public event wclGattServerClientEvent OnMaxPduSizeChanged;
    public event wclGattLocalCharacteristicReadEvent OnRead;
    public event wclGattLocalCharacteristicWriteEvent OnWrite;
    public event wclGattLocalCharacteristicSubscribedClientsChangedEvent OnSubscribed;
    public event wclGattLocalCharacteristicSubscribedClientsChangedEvent OnUnsubscribed;
  }
}
