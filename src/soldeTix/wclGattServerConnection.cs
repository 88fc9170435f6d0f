/*
 * Holds one radio's GATT server state, its service list, its client list and the active flag, and
 * turns the stack's messages into events. Open must succeed before AddService, Start, Stop or
 * message handling do anything, and Close undoes Open. Start publishes only services not yet
 * added, so services can be added and published in rounds. Every request from an unknown address
 * first creates that client and raises OnClientConnected, and only then raises the request's own
 * event; disconnect, unsubscribe and size-change messages never create a client.
 */
using System;
using System.Collections.Generic;

using wclCommon;
using wclCommunication;

namespace soldeTix
{
  // GATT server connection: the local services a radio publishes and the
  // remote clients that use them. A backend (HalCreateConnection with
  // ctGattServer) derives from it; its stack posts the client requests as
  // soldeTixGattServerMessage to the connection's Receiver. A client is known
  // from its first request (connected, read, write or subscribe message) and
  // forgotten when its disconnected message comes.
  public abstract class wclGattServerConnection : wclCustomConnection
  {
    /// <summary>
    /// Set once; a message whose Api differs from this radio's is ignored.
    /// </summary>
    private readonly soldeTixRadio FRadio;
    private readonly List<wclGattLocalService> FServices;
    /// <summary>
    /// GetClient adds a client only when FindClient finds none, so each address is listed at most
    /// once.
    /// </summary>
    private readonly List<wclGattServerClient> FClients;
    /// <summary>
    /// True only between a successful Open and Close; it gates every public operation and all
    /// message handling.
    /// </summary>
    private Boolean FActive;

    // Prepares the stack's GATT server part.
    protected abstract Int32 HalInitialize();
    // Releases what HalInitialize prepared.
    protected abstract Int32 HalUninitialize();
    // Creates the backend's local service object.
    protected abstract Int32 HalCreateService(wclGattUuid Uuid, out wclGattLocalService Service);
    // Creates the backend's object for a connected remote client.
    protected abstract wclGattServerClient HalCreateClient(Int64 Address);

    /// <summary>
    /// Linear search by address; it returns null when no client matches.
    /// </summary>
    private wclGattServerClient FindClient(Int64 Address)
    {
      foreach (wclGattServerClient Client in FClients)
      {
        if (Client.Address == Address)
          return Client;
      }
      return null;
    }

    // The client of the address; a new one is created and reported connected.
    private wclGattServerClient GetClient(Int64 Address, soldeTixGattServerClientConnectionParams Params)
    {
      // For example, a write from address A with no earlier connected message creates A's client,
      // raises OnClientConnected, and then OnWrite.
      wclGattServerClient Client = FindClient(Address);
      if (Client == null)
      {
        Client = HalCreateClient(Address);
        // The client gets the message's connection parameters before it is listed and reported, so
        // handlers see it already set up.
        Client.AfterConnect(Params);
        FClients.Add(Client);
        DoClientConnected(Client);
      }
      return Client;
    }

    private void RemoveClient(wclGattServerClient Client, Boolean Notify)
    {
      // Drops the subscriptions by always removing index 0 until none are left; no unsubscribe
      // events are raised for them.
      while (Client.Count > 0)
        Client.RemoveCharacteristic(Client[0]);
      Client.AfterDisconnect();
      FClients.Remove(Client);
      // Close passes false, so shutting down raises no disconnect events.
      if (Notify)
        DoClientDisconnected(Client);
    }

    protected override void MessageReceived(wclMessage Message)
    {
      if (Message.Category != wclMessage.WCL_MSG_CATEGORY_BLUETOOTH)
        return;

      soldeTixMessage Msg = Message as soldeTixMessage;
      // Messages from another API, or any that arrive while the server is not active, are dropped.
      if (Msg == null || Msg.Api != FRadio.Api || !FActive)
        return;

      switch (Msg.Id)
      {
        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_RADIO_UNAVAILABLE:
          // Close removes services and clients first; DoClosed then lets the owner drop its
          // reference, as wclGattServer.ServerClosed does.
          Close();
          DoClosed();
          break;

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_CLIENT_CONNECTED:
          {
            soldeTixLeGattServerClientConnectedMessage M = (soldeTixLeGattServerClientConnectedMessage)Msg;
            GetClient(M.Address, M.Params);
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_CLIENT_DISCONNECTED:
          {
            // A disconnect from an unknown address is ignored rather than creating a client.
            wclGattServerClient Client = FindClient(((soldeTixGattServerMessage)Msg).Address);
            if (Client != null)
              RemoveClient(Client, true);
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_READ:
          {
            soldeTixLeGattServerReadMessage M = (soldeTixLeGattServerReadMessage)Msg;
            DoRead(GetClient(M.Address, M.Params), M.Characteristic, M.Value);
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_WRITE:
          {
            soldeTixLeGattServerWriteMessage M = (soldeTixLeGattServerWriteMessage)Msg;
            DoWrite(GetClient(M.Address, M.Params), M.Characteristic, M.Data);
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_CLIENT_SUBSCRIBED:
          {
            soldeTixLeGattServerClientSubscribedMessage M = (soldeTixLeGattServerClientSubscribedMessage)Msg;
            wclGattServerClient Client = GetClient(M.Address, M.Params);
            // The subscription is recorded on the client before handlers run, so RemoveClient can
            // clear it later.
            Client.AddCharacteristic(M.Characteristic);
            DoSubscribed(Client, M.Characteristic);
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_CLIENT_UNSUBSCRIBED:
          {
            soldeTixLeGattServerClientUnsubscribedMessage M = (soldeTixLeGattServerClientUnsubscribedMessage)Msg;
            // FindClient, not GetClient: an unsubscribe never creates a client.
            wclGattServerClient Client = FindClient(M.Address);
            if (Client != null)
            {
              Client.RemoveCharacteristic(M.Characteristic);
              DoUnsubscribed(Client, M.Characteristic);
            }
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_GATT_SERVER_NOTIFY_SIZE_CHANGED:
          {
            // Size changes for addresses with no known client are ignored.
            wclGattServerClient Client = FindClient(((soldeTixGattServerMessage)Msg).Address);
            if (Client != null)
              DoMaxNotificationSizeChanged(Client);
            break;
          }

        case soldeTixMessage.WCL_MSG_ID_BLUETOOTH_LE_MAX_PDU_SIZE_CHANGED:
          {
            wclGattServerClient Client = FindClient(((soldeTixLeMaxPduSizeChangedMessage)Msg).Address);
            if (Client != null)
              DoMaxPduSizeChanged(Client);
            break;
          }
      }
    }

    // Tells the owner that the server closed itself (the radio is gone).
    protected virtual void DoClosed()
    {
      if (OnClosed != null)
        OnClosed(this, EventArgs.Empty);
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

    protected virtual void DoWrite(wclGattServerClient Client, wclGattLocalCharacteristic Characteristic,
      Byte[] Data)
    {
      if (OnWrite != null)
        OnWrite(this, Client, Characteristic, Data);
    }

    public wclGattServerConnection(soldeTixRadio Radio)
    {
      // A server without a radio could not match messages by Api, so construction fails at once.
      if (Radio == null)
        throw new wclECritical("Radio parameter can not be nil!");

      FRadio = Radio;
      FServices = new List<wclGattLocalService>();
      FClients = new List<wclGattServerClient>();
      FActive = false;
    }

    // Prepares the server: receives the stack's requests from now on. Services
    // are added with AddService and published with Start.
    public Int32 Open()
    {
      Enter();
      try
      {
        if (FActive)
          return wclErrors.WCL_E_CONNECTION_ACTIVE;

        // The Receiver is opened first; if HalInitialize then fails it is closed again and FActive
        // stays false.
        Int32 Result = Receiver.Open();
        if (Result != wclErrors.WCL_E_SUCCESS)
          return Result;

        Result = HalInitialize();
        if (Result != wclErrors.WCL_E_SUCCESS)
          Receiver.Close();
        else
          FActive = true;
        return Result;
      }
      finally
      {
        Leave();
      }
    }

    // Removes the published services, forgets the clients and releases the
    // server.
    public Int32 Close()
    {
      Enter();
      try
      {
        if (!FActive)
          return wclErrors.WCL_E_CONNECTION_CLOSED;

        // Services are withdrawn before clients and the list are dropped; the results of Stop and
        // HalUninitialize are ignored, so Close reports success once it gets this far.
        Stop();
        while (FClients.Count > 0)
          RemoveClient(FClients[0], false);
        FServices.Clear();

        HalUninitialize();
        Receiver.Close();
        FActive = false;
        return wclErrors.WCL_E_SUCCESS;
      }
      finally
      {
        Leave();
      }
    }

    // Creates a new local service; its characteristics are added with
    // wclGattLocalService.AddCharacteristic before Start publishes it.
    public Int32 AddService(wclGattUuid Uuid, out wclGattLocalService Service)
    {
      Service = null;

      Enter();
      try
      {
        if (!FActive)
          return wclErrors.WCL_E_CONNECTION_CLOSED;

        // Only a service created successfully is listed for Start to publish.
        Int32 Result = HalCreateService(Uuid, out Service);
        if (Result == wclErrors.WCL_E_SUCCESS)
          FServices.Add(Service);
        return Result;
      }
      finally
      {
        Leave();
      }
    }

    // Publishes the services not published yet. A service that fails stops
    // the publishing with its error.
    public Int32 Start()
    {
      Enter();
      try
      {
        if (!FActive)
          return wclErrors.WCL_E_CONNECTION_CLOSED;

        // Example: S1 published, S2 and S3 not; if S2 fails its error is returned, S1 stays
        // published and S3 stays unpublished, and the next Start tries S2 and then S3 again.
        foreach (wclGattLocalService Service in FServices)
        {
          if (!Service.Added)
          {
            Int32 Result = Service.Add();
            if (Result != wclErrors.WCL_E_SUCCESS)
              return Result;
          }
        }
        return wclErrors.WCL_E_SUCCESS;
      }
      finally
      {
        Leave();
      }
    }

    // Removes the published services.
    public Int32 Stop()
    {
      Enter();
      try
      {
        if (!FActive)
          return wclErrors.WCL_E_CONNECTION_CLOSED;

        // The list is kept, so a later Start publishes the same services again.
        foreach (wclGattLocalService Service in FServices)
        {
          if (Service.Added)
            Service.Remove();
        }
        return wclErrors.WCL_E_SUCCESS;
      }
      finally
      {
        Leave();
      }
    }

    public Boolean Active
    {
      // Read without Enter, unlike the operations above.
      get { return FActive; }
    }

    // The radio the server runs on.
    public soldeTixRadio Radio
    {
      get { return FRadio; }
    }

    public event wclGattServerClientEvent OnClientConnected;
    public event wclGattServerClientEvent OnClientDisconnected;
    public event wclGattServerClientEvent OnMaxNotificationSizeChanged;
    public event wclGattServerClientEvent OnMaxPduSizeChanged;
    public event EventHandler OnClosed;
    public event wclGattLocalCharacteristicReadEvent OnRead;
    public event wclGattLocalCharacteristicWriteEvent OnWrite;
    public event wclGattLocalCharacteristicSubscribedClientsChangedEvent OnSubscribed;
    public event wclGattLocalCharacteristicSubscribedClientsChangedEvent OnUnsubscribed;
  }
}
