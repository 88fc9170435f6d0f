/*
 * Implements the Windows Runtime side of a Bluetooth LE GATT server, plus the parser for received
 * LE advertisements. The server connection opens the radio handle and registers for HCI events on
 * it, then loads WinRT; it creates local services and per-client objects on request. A local
 * service must be created (HalCreate obtains a GattServiceProvider) before it is added (HalAdd
 * starts advertising on that provider). Per-client objects hold the peer's GATT session and
 * subscribed-client objects. Every event (client disconnect, PDU or notification size change,
 * advertisement frame) becomes a wclMessage posted to a wclMessageReceiver rather than being
 * handled on the WinRT or config-manager callback thread.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using wclCommon;
using static wclCommon.wclCfgMgr;
using static wclCommon.wclHelpers;
using static wclCommon.wclWinRT;

namespace soldeTix
{
  /// <summary>
  /// Microsoft Bluetooth API helpers.
  /// </summary>
  static partial class wclMicrosoft
  {
    private partial class wclMicrosoftGattLocalService : wclGattLocalService
    {
      /// <summary>
      /// Builds advertising parameters from the Connectable and Discoverable properties and starts
      /// advertising on FProvider, so HalCreate must already have succeeded. If creating the
      /// parameters object fails, its error code is returned unchanged. If either property setter
      /// fails, the result is a fixed code and advertising is not attempted.
      /// </summary>
      protected override int HalAdd()
      {
        IInspectable config;

        int result = CreateInstance(GattServiceProviderAdvertisingParametersName, typeof(IGattServiceProviderAdvertisingParameters).GUID, out config);
        if (result == wclErrors.WCL_E_SUCCESS)
        {
          IGattServiceProviderAdvertisingParameters cfg = config as IGattServiceProviderAdvertisingParameters;

          // The discoverable flag is only set if the connectable flag was accepted, so hr carries
          // the first failure of the two.
          int hr = cfg.put_IsConnectable(Connectable);
          if (Succeeded(hr))
            hr = cfg.put_IsDiscoverable(Discoverable);

          if (Failed(hr))
            result = 331927;
          else
          {
            hr = FProvider.StartAdvertisingWithParameters(cfg); 
            if (Failed(hr))
            {
              // The HRESULT is translated to a library error first; two of the translated codes
              // are then replaced by service-specific codes, and any other translated code is
              // returned as is.
              result = wclMicrosoft.wclDecodeMicrosoftError((uint)hr);
              if (result == 327804)
                result = 331928;
              else
              if (result == 327701)
                result = 331929;
            }
          }
        }

        return result;
      }


      /// <summary>
      /// Creates the WinRT GattServiceProvider for this service's UUID by calling the static
      /// CreateAsync and blocking in WaitAsync until it completes. On success FProvider holds the
      /// provider used later by HalAdd and HalRemove. Each failing stage returns its own error
      /// code, so the caller can tell which step failed.
      /// </summary>
      protected override int HalCreate()
      {
        IInspectable factory;
        int result = ActivateFactory(GattServiceProviderName, typeof(IGattServiceProviderStatics).GUID, out factory);
        if (result != wclErrors.WCL_E_SUCCESS)
          result = 331871;
        else
        {
          IGattServiceProviderAsyncOperation async;

          IGattServiceProviderStatics intf = factory as IGattServiceProviderStatics;
          if (Failed(intf.CreateAsync(wclMicrosoft.wclGattUuidToGuid(Uuid), out async)))
            result = 331816;
          else
          {
            IAsyncInfo info;
            // The cast queries the COM object for IAsyncInfo and can throw if the interface is not
            // supported; the catch turns that into a null check.
            try { info = async as IAsyncInfo; }
            catch { info = null; }
            if (info == null)
              result = 331817;
            else
            {
              result = WaitAsync(info);
              // One specific wait result is remapped to a service-specific code; every other
              // non-success result from WaitAsync is passed through.
              if (result == 77833)
                result = 331930;

              if (result == wclErrors.WCL_E_SUCCESS)
              {
                IGattServiceProviderResult prov;
                // GetResults is called only after a successful wait, and a null result object
                // counts as a failure just like a failed HRESULT.
                if (Failed(async.GetResults(out prov)) || prov == null)
                  result = 331818;
                else
                  if (Failed(prov.get_ServiceProvider(out FProvider)) || FProvider == null)
                  result = 331931;
              }

              // The async operation is closed on every path that got an IAsyncInfo, whether the
              // wait or the result retrieval succeeded or not.
              info.Close();
            }
          }
        }

        return result;
      }


      /// <summary>
      /// Only drops the provider reference; it does not stop advertising, which is HalRemove's job.
      /// </summary>
      protected override int HalDestroy()
      {
        FProvider = null;
        return wclErrors.WCL_E_SUCCESS;
      }


      protected override int HalRemove()
      {
        // The HRESULT of StopAdvertising is ignored and success is always reported.
        FProvider.StopAdvertising();
        return wclErrors.WCL_E_SUCCESS;
      }
      
      
      /// <summary>
      /// Characteristics are created on this service object and no WinRT call is made here.
      /// </summary>
      protected override int HalCreateCharacteristic(wclGattUuid Uuid, wclGattLocalCharacteristicParameters Params, out wclGattLocalCharacteristic Characteristic)
      {
        Characteristic = new wclMicrosoftGattLocalCharacteristic(this, Uuid, Params);
        return wclErrors.WCL_E_SUCCESS;
      }
      

      public wclMicrosoftGattLocalService(wclGattServerConnection Server, wclGattUuid Uuid) : 
        base(Server, Uuid)
      {
        FProvider = null;
      }
      

      /// <summary>
      /// Exposes the provider so that characteristics and other code can reach the WinRT service
      /// object; it is null until HalCreate succeeds and after HalDestroy.
      /// </summary>
      public IGattServiceProvider Provider
      {
        get { return FProvider; }
      }
    }


    /// <summary>
    /// COM-visible handler that WinRT calls when a subscribed client's maximum notification size
    /// changes; it is passed as a callback object, so it needs a COM class interface of None with
    /// the event handler as its default interface.
    /// </summary>
    [
      ComVisible(true),
      ClassInterface(ClassInterfaceType.None),
      ComDefaultInterface(typeof(IGattSubscribedClientEventHandler))
    ]
    private class wclMicrosoftGattServerClientEventHandler : 
      IGattSubscribedClientEventHandler
    {
      private wclMessageReceiver FReceiver;

      /// <summary>
      /// Resolves the client's session to its LE device address and posts a max-notify-size-changed
      /// message for that address. Any failing HRESULT is returned to WinRT and then no message is
      /// posted. The local message reference is released right after posting.
      /// </summary>
      [return: MarshalAs(UnmanagedType.I4)]
      public int Invoke([In][MarshalAs(UnmanagedType.Interface)] IGattSubscribedClient sender, [In][MarshalAs(UnmanagedType.Interface)] IInspectable e)
      {
        IGattSession session;

        int result = sender.get_Session(out session);
        if (Succeeded(result))
        {
          long address;
          result = wclMicrosoft.wclWinRtGetLeDeviceAddress(session, out address);
          if (Succeeded(result))
          {
            wclMessage msg = new soldeTixLeGattServerMaxNotifySizeChangedMessage(soldeTixApi.baMicrosoft, address);
            FReceiver.Post(msg, false);
            msg.Release();
          }
        }

        return result;
      }
      

      /// <summary>
      /// A receiver is mandatory because Invoke posts to it without a null check.
      /// </summary>
      public wclMicrosoftGattServerClientEventHandler(wclMessageReceiver Receiver)
      {
        if (Receiver == null)
          throw new wclECritical("The Receiver parameter can not be nil.");

        FReceiver = Receiver;
      }
    }


    /// <summary>
    /// Per-peer GATT server client that tracks the peer's WinRT GattSession and, once it
    /// subscribes, its GattSubscribedClient. Each event registration keeps a token and a flag, so
    /// that unregistration in the matching After* method happens only if registration succeeded.
    /// </summary>
    private class wclMicrosoftGattServerClient : wclGattServerClient
    {
      private bool FMaxNotificationSizeEventSet;
      private EventRegistrationToken FMaxNotificationSizeToken;
      private bool FMaxPduSizeChangedEventSet;
      private EventRegistrationToken FMaxPduSizeChangedToken;
      private IGattSession FSession;
      private IGattSubscribedClient FSubscribedClient;

      /// <summary>
      /// Takes the session from the connection parameters and subscribes to its MaxPduSizeChanged
      /// event. Params must be the Microsoft-specific parameter type, otherwise the cast throws.
      /// With null parameters or a null session, no event is registered.
      /// </summary>
      protected internal override void AfterConnect(soldeTixGattServerClientConnectionParams Params)
      {
        base.AfterConnect(Params);

        if (Params != null)
        {
          FSession = ((wclMicrosoft.wclMicrosoftGattServerClientConnectionParams)Params).Session;
          if (FSession != null)
          {
            wclWrtGattSessionMaxPduSizeChanged evt = new wclWrtGattSessionMaxPduSizeChanged(Connection.Receiver);
            // The token is kept for remove_MaxPduSizeChanged; the flag records whether there is
            // anything to remove.
            FMaxPduSizeChangedEventSet = Succeeded(FSession.add_MaxPduSizeChanged(evt, out FMaxPduSizeChangedToken));
          }
        }
      }


      /// <summary>
      /// Unregisters the PDU size handler, closes the session if it supports IClosable, and clears
      /// FSession so that HalGetMaxPduSize reports an error afterwards.
      /// </summary>
      protected internal override void AfterDisconnect()
      {
        base.AfterDisconnect();

        if (FSession != null)
        {
          if (FMaxPduSizeChangedEventSet)
          {
            FSession.remove_MaxPduSizeChanged(FMaxPduSizeChangedToken);
            // Resetting the token and flag keeps a later disconnect from removing the same
            // registration twice.
            FMaxPduSizeChangedToken.value = 0;
            FMaxPduSizeChangedEventSet = false;
          }

          IClosable success;
          try { success = FSession as IClosable; }
          catch { success = null; }
          if (success != null)
            success.Close();

          FSession = null;
        }
      }
      

      /// <summary>
      /// On the first subscription only (while FSubscribedClient is null), finds this peer among
      /// the characteristic's subscribed clients by comparing each session's LE address with
      /// Address. Later subscriptions on other characteristics keep the client found first. The
      /// characteristic must be a wclMicrosoftGattLocalCharacteristic, since the cast result is
      /// dereferenced directly.
      /// </summary>
      protected override void AfterSubscribed(wclGattLocalCharacteristic Characteristic)
      {
        base.AfterSubscribed(Characteristic);

        if (FSubscribedClient == null)
        {
          IGattSubscribedClientVectorView clients;
          int hr = (Characteristic as wclMicrosoftGattLocalCharacteristic).Characteristic.get_SubscribedClients(out clients);
          if (Succeeded(hr) && clients != null)
          {
            uint size;
            hr = clients.get_Size(out size);
            if (Succeeded(hr) && (size > 0))
            {
              for (uint i = 0; i < size; i++)
              {
                IGattSubscribedClient client;
                hr = clients.GetAt(i, out client);
                if (Succeeded(hr) && client != null)
                {
                  IGattSession session;

                  hr = client.get_Session(out session);
                  if (Succeeded(hr))
                  {
                    long address;
                    hr = wclMicrosoft.wclWinRtGetLeDeviceAddress(session, out address);
                    // A client whose session or address cannot be read is skipped, and scanning
                    // continues with the next index.
                    if (Succeeded(hr) && (Address == address))
                    {
                      FSubscribedClient = client;

                      // The handler posts to the connection's receiver, so size-change messages
                      // travel the same path as the other server events.
                      wclMicrosoftGattServerClientEventHandler hndl = new wclMicrosoftGattServerClientEventHandler(Connection.Receiver);
                      hr = FSubscribedClient.add_MaxNotificationSizeChanged(hndl, out FMaxNotificationSizeToken);
                      FMaxNotificationSizeEventSet = Succeeded(hr);
                    }
                  }
                }

                // Stops at the first match; further entries are not examined.
                if (FSubscribedClient != null)
                  break;
              }
            }
          }
        }
      }


      /// <summary>
      /// Unregisters the notification size handler and forgets the subscribed client, which happens
      /// on any unsubscribe notification, so HalGetMaxNotificationSize fails until the next
      /// AfterSubscribed lookup.
      /// </summary>
      protected override void AfterUnsubscribed(wclGattLocalCharacteristic Characteristic)
      {
        base.AfterUnsubscribed(Characteristic);

        if (FSubscribedClient != null)
        {
          if (FMaxNotificationSizeEventSet)
          {
            FSubscribedClient.remove_MaxNotificationSizeChanged(FMaxNotificationSizeToken);
            FMaxNotificationSizeToken.value = 0;
            FMaxNotificationSizeEventSet = false;
          }

          FSubscribedClient = null;
        }
      }

      
      protected override int HalDisconnect()
      {
        // Disconnection goes through the radio by address rather than through the WinRT session.
        return Connection.Radio.RemoteDisconnect(Address);
      }


      /// <summary>
      /// Only valid while a subscribed client is known; before the first subscription or after an
      /// unsubscribe, it returns an error code and Size stays 0.
      /// </summary>
      protected override int HalGetMaxNotificationSize(out ushort Size)
      {
        Size = 0;

        if (FSubscribedClient == null)
          return 331973;

        if (Failed(FSubscribedClient.get_MaxNotificationSize(out Size)))
          return 331974;

        return wclErrors.WCL_E_SUCCESS;
      }
      

      /// <summary>
      /// Reads the negotiated PDU size from the session set in AfterConnect; with no session it
      /// fails and leaves Size at 0.
      /// </summary>
      protected override int HalGetMaxPduSize(out ushort Size)
      {
        Size = 0;

        if (FSession == null)
          return 331871;

        if (Failed(FSession.get_MaxPduSize(out Size)))
          return 331975;

        return wclErrors.WCL_E_SUCCESS;
      }
      

      public wclMicrosoftGattServerClient(long Address, wclGattServerConnection Connection) : 
        base(Address, Connection)
      {
        FMaxNotificationSizeEventSet = false;
        FMaxNotificationSizeToken.value = 0;
        FMaxPduSizeChangedEventSet = false;
        FMaxPduSizeChangedToken.value = 0;
        FSession = null;
        FSubscribedClient = null;
      }
    }



    /// <summary>
    /// Server connection that owns the radio handle and a config-manager notification registration
    /// on it. Disconnections of LE peers are detected from HCI events delivered to that
    /// registration, not from WinRT.
    /// </summary>
    private class wclMicrosoftGattServerConnection : wclGattServerConnection
    {
      /// <summary>
      /// The delegate passed to native code is kept in this field so the garbage collector cannot
      /// reclaim it while the registration exists.
      /// </summary>
      private PCM_NOTIFY_CALLBACK FCb;
      private IntPtr FDisconnectNotification;
      private IntPtr FHandle;

      /// <summary>
      /// Config-manager callback for the radio handle. It reacts only to custom device events whose
      /// header has the device-handle filter type, carries the Bluetooth HCI event GUID and reports
      /// a data size of at least BTH_HCI_EVENT_INFO. When such an event reports connected == 0, it
      /// posts a client-disconnected message for bthAddress. The return value is 0 for every event.
      /// </summary>
      private uint ClientDisconnectHandler(IntPtr hNotify, IntPtr Context, CM_NOTIFY_ACTION Action, IntPtr pEventData, uint EventDataSize)
      {
        if ((EventDataSize > 0) && (Action == CM_NOTIFY_ACTION.CM_NOTIFY_ACTION_DEVICECUSTOMEVENT))
        {
          // The header is read first so that the filter type, event GUID and data size can be
          // checked before the larger HCI structure is marshaled.
          CM_NOTIFY_EVENT_DATA_HEADER hdr = (CM_NOTIFY_EVENT_DATA_HEADER)Marshal.PtrToStructure(pEventData, typeof(CM_NOTIFY_EVENT_DATA_HEADER));
          if ((hdr.FilterType == CM_NOTIFY_FILTER_TYPE.CM_NOTIFY_FILTER_TYPE_DEVICEHANDLE) && 
              (hdr.EventGuid == GUID_BLUETOOTH_HCI_EVENT) && 
              (!(hdr.DataSize < (uint)Marshal.SizeOf(typeof(BTH_HCI_EVENT_INFO)))))
          {
            CM_NOTIFY_EVENT_DATA_HCI data = (CM_NOTIFY_EVENT_DATA_HCI)Marshal.PtrToStructure(pEventData, typeof(CM_NOTIFY_EVENT_DATA_HCI));
            if (data.HciInfo.connected == 0)
            {
              wclMessage msg = new soldeTixLeGattServerClientDisconnectedMessage(soldeTixApi.baMicrosoft, data.HciInfo.bthAddress);
              Receiver.Post(msg, false);
              msg.Release();
            }
          }
        }

        return 0;
      }
      

      /// <summary>
      /// Acquires resources in order: the config manager, the radio handle, the HCI notification
      /// registration, then WinRT. On a failure it releases what was acquired, in reverse order, so
      /// a failed initialize leaves nothing registered or open. The radio must be a
      /// wclMicrosoftRadio for the handle cast to work.
      /// </summary>
      protected override int HalInitialize()
      {
        if (!wclCfgMgr.Load())
          return 94208;

        int result;

        FHandle = ((wclMicrosoftRadio)Radio).GetHandle();
        if (FHandle == IntPtr.Zero)
          result = 327696;
        else
        {
          CM_NOTIFY_FILTER_DEV_HANDLE filter = new CM_NOTIFY_FILTER_DEV_HANDLE();
          // cbSize is set to the size of the general CM_NOTIFY_FILTER structure, not of the
          // device-handle variant being filled in.
          filter.cbSize = (uint)Marshal.SizeOf(typeof(CM_NOTIFY_FILTER));
          filter.FilterType = CM_NOTIFY_FILTER_TYPE.CM_NOTIFY_FILTER_TYPE_DEVICEHANDLE;

          filter.hTarget = FHandle;
          FCb = ClientDisconnectHandler;

          if (CM_Register_Notification_Dev_Handle(ref filter, IntPtr.Zero, FCb, out FDisconnectNotification) != 0)
            result = 331972;
          else
          {
            result = wclWinRT.Load();
            if (result != wclErrors.WCL_E_SUCCESS)
            {
              // If WinRT cannot be loaded, the notification that was just registered is removed
              // again before the handle is closed below.
              CM_Unregister_Notification(FDisconnectNotification);
              FDisconnectNotification = IntPtr.Zero;
            }
          }

          if (result != wclErrors.WCL_E_SUCCESS)
          {
            wclWinAPI.CloseHandle(FHandle);
            FHandle = IntPtr.Zero;
          }
        }

        if (result != wclErrors.WCL_E_SUCCESS)
          wclCfgMgr.Unload();

        return result;
      }


      /// <summary>
      /// Releases resources in the reverse order of HalInitialize. The config manager is unloaded
      /// only if a notification registration exists, matching a successful initialize. Clearing FCb
      /// comes after unregistering, so the delegate is not released while native code can still
      /// call it.
      /// </summary>
      protected override int HalUninitialize()
      {
        if (FDisconnectNotification != IntPtr.Zero)
        {
          CM_Unregister_Notification(FDisconnectNotification);
          FDisconnectNotification = IntPtr.Zero;

          FCb = null;

          wclCfgMgr.Unload();
        }

        if (FHandle != IntPtr.Zero)
        {
          wclWinAPI.CloseHandle(FHandle);
          FHandle = IntPtr.Zero;
        }

        // WinRT is unloaded unconditionally, including when initialize failed before loading it.
        wclWinRT.Unload();

        return wclErrors.WCL_E_SUCCESS;
      }


      protected override int HalCreateService(wclGattUuid Uuid, out wclGattLocalService Service)
      {
        Service = new wclMicrosoftGattLocalService(this, Uuid);
        return wclErrors.WCL_E_SUCCESS;
      }


      /// <summary>
      /// Clients are created by address alone; their session arrives later through AfterConnect.
      /// </summary>
      protected override wclGattServerClient HalCreateClient(long Address)
      {
        return new wclMicrosoftGattServerClient(Address, this);
      }


      public wclMicrosoftGattServerConnection(soldeTixRadio Radio) : 
        base(Radio)
      {
        FCb = null;
        FDisconnectNotification = IntPtr.Zero;
        FHandle = IntPtr.Zero;
      }
    }
    


    [
      ComVisible(true),
      ClassInterface(ClassInterfaceType.None),
      ComDefaultInterface(typeof(IBluetoothLEAdvertisementReceivedEventHandler))
    ]
    private partial class wclWinRtBleBeaconWatcherEventsHandler : 
      IBluetoothLEAdvertisementReceivedEventHandler, 
      IBluetoothLEAdvertisementWatcherStoppedEventHandler
    {
      private const byte btLeFlags = 0x01;
      private const byte btLeIncomplete16bitUuidList = 0x02;
      private const byte btLe16bitUuidList = 0x03;
      private const byte btLeIncomplete32bitUuidList = 0x04;
      private const byte btLe32bitUuidList = 0x05;
      private const byte btLeIncomplete128bitUuidList = 0x06;
      private const byte btLe128bitUuidList = 0x07;
      private const byte btLeShortLocalName = 0x08;
      private const byte btLeLongLocalName = 0x09;
      private const byte btLe16bitSolServiceUuidList = 0x14;
      private const byte btLe128bitSolServiceUuidList = 0x15;
      private const byte btLe16bitServiceDataList = 0x16;
      private const byte btLe32bitSolServiceUuidList = 0x1F;
      private const byte btLe32bitServiceDataList = 0x20;
      private const byte btLe128bitServiceDataList = 0x21;
      private const byte btLeManufacturerData = 0xFF;

      /// <summary>
      /// Event object kept together with the receiver; none of the methods shown here use it.
      /// </summary>
      private ManualResetEvent FEvent;
      private wclMessageReceiver FReceiver;

      /// <summary>
      /// Copies DataSize bytes from the native buffer into a managed array and posts one
      /// manufacturer frame with the company ID. If the company ID cannot be read, nothing is
      /// posted.
      /// </summary>
      private void ParseManufacturerFrame(long Address, long Timestamp, sbyte Rssi, IBluetoothLEManufacturerData Data, IntPtr Bytes, uint DataSize)
      {
        ushort CompanyId = 0;
        if (wclHelpers.Succeeded(Data.get_CompanyId(out CompanyId)))
        {
          byte[] bytes = new byte[DataSize];

          uint i;

          for (i = 0; i < DataSize; i++)
            bytes[i] = Marshal.ReadByte(Bytes, (int)i);

          wclMessage frame = new soldeTixLeManufacturerRawFrameMessage(soldeTixApi.baMicrosoft, Address, Timestamp, Rssi, CompanyId, bytes);
          FReceiver.Post(frame, false);
          frame.Release();
        }
      }


      /// <summary>
      /// Walks the advertisement's manufacturer-data list and, for every entry with a non-empty
      /// buffer that exposes IBufferByteAccess, passes the raw bytes to ParseManufacturerFrame.
      /// Entries that fail any step are skipped silently.
      /// </summary>
      private void ProcessManufacturerFrames(long Address, long Timestamp, sbyte Rssi, IBluetoothLEAdvertisement Adv)
      {
        IBluetoothLEManufacturerDataVector data;

        uint count;

        if (Succeeded(Adv.get_ManufacturerData(out data)) && (data != null) && Succeeded(data.get_Size(out count)) && (count > 0))
        {
          for (uint i = 0; i < count; i++)
          {
            IBluetoothLEManufacturerData item;

            if (Succeeded(data.GetAt(i, out item)) && (item != null))
            {
              IBuffer itemData;

              if (Succeeded(item.get_Data(out itemData)) && (itemData != null))
              {
                uint size;

                if (Succeeded(itemData.get_Length(out size)) && (size > 0))
                {
                  IBufferByteAccess access;

                  // IBufferByteAccess gives a native pointer to the buffer's bytes; the pointer is
                  // used only during this call, while itemData is still held.
                  try { access = itemData as IBufferByteAccess; }
                  catch { access = null; }

                  IntPtr mem;

                  if (access != null)
                  {
                    if (Succeeded(access.Buffer(out mem)))
                      ParseManufacturerFrame(Address, Timestamp, Rssi, item, mem, size);
                  }
                }
              }
            }
          }
        }
      }


      /// <summary>
      /// Decodes a service data section: a little-endian service UUID of 2, 4 or 16 bytes, followed
      /// by the payload. Example: for a 16-bit section with bytes 0F 18 2A, svcUuid becomes 0x180F
      /// and the payload is { 0x2A }. If the section consists of the UUID alone, the payload is
      /// null. It returns null when the type is not a service data type or the section is shorter
      /// than its UUID, which tells the caller to try other decoders.
      /// </summary>
      private wclMessage ParseServiceData(long Address, long Timestamp, sbyte Rssi, byte DataType, IntPtr Bytes, uint DataSize)
      {
        wclMessage result = null;

        byte[] tmp;

        switch (DataType)
        {
          case btLe16bitServiceDataList:
            if (DataSize >= 2)
            {
              if (DataSize > 2)
              {
                tmp = new byte[DataSize - 2];

                for (uint i = 2; i < DataSize; i++)
                  tmp[i-2] = Marshal.ReadByte(Bytes, (int)i);
              }
              else
                tmp = null;

              ushort svcUuid = (ushort)(Marshal.ReadByte(Bytes, 0) | (Marshal.ReadByte(Bytes, 1) << 8));

              result = new soldeTixLeService16DataFrameMessage(soldeTixApi.baMicrosoft, Address, Timestamp, Rssi, svcUuid, tmp);
            }
            break;

          case btLe32bitServiceDataList:
            if (DataSize >= 4)
            {
              if (DataSize > 4)
              {
                tmp = new byte[DataSize - 4];

                for (uint i = 4; i < DataSize; i++)
                  tmp[i - 4] = Marshal.ReadByte(Bytes, (int)i);
              }
              else
                tmp = null;

              uint svcUuid32 = (uint)(Marshal.ReadByte(Bytes, 0) | (Marshal.ReadByte(Bytes, 1) << 8) |
                (Marshal.ReadByte(Bytes, 2) << 16) | (Marshal.ReadByte(Bytes, 3) << 24));

              result = new soldeTixLeService32DataFrameMessage(soldeTixApi.baMicrosoft, Address, Timestamp, Rssi, svcUuid32, tmp);
            }
            break;

          case btLe128bitServiceDataList:
            if (DataSize >= 16)
            {
              // The 128-bit UUID is stored little-endian, so the first three Guid fields are
              // assembled from reversed byte groups, and bytes 8 to 15 are taken in order.
              Guid svcUuid128 = new Guid(
                (uint)(Marshal.ReadByte(Bytes, 0) | (Marshal.ReadByte(Bytes, 1) << 8) | (Marshal.ReadByte(Bytes, 2) << 16) | (Marshal.ReadByte(Bytes, 3) << 24)), 
                (ushort)(Marshal.ReadByte(Bytes, 4) | (Marshal.ReadByte(Bytes, 5) << 8)), 
                (ushort)(Marshal.ReadByte(Bytes, 6) | (Marshal.ReadByte(Bytes, 7) << 8)), 
                Marshal.ReadByte(Bytes, 8), 
                Marshal.ReadByte(Bytes, 9), 
                Marshal.ReadByte(Bytes, 10), 
                Marshal.ReadByte(Bytes, 11), 
                Marshal.ReadByte(Bytes, 12), 
                Marshal.ReadByte(Bytes, 13), 
                Marshal.ReadByte(Bytes, 14), 
                Marshal.ReadByte(Bytes, 15));

              if (DataSize > 16)
              {
                tmp = new byte[DataSize - 16];

                for (uint i = 16; i < DataSize; i++)
                  tmp[i - 16] = Marshal.ReadByte(Bytes, (int)i);
              }
              else
                tmp = null;

              result = new soldeTixLeService128DataFrameMessage(soldeTixApi.baMicrosoft, Address, Timestamp, Rssi, svcUuid128, tmp);
            }
            break;
        }

        return result;
      }
      

      /// <summary>
      /// Decodes a service solicitation section by reading only the first UUID of the given width,
      /// little-endian as in ParseServiceData. Any further UUIDs in the same section are not
      /// reported. It returns null for other types or for sections that are too short.
      /// </summary>
      private wclMessage ParseSolService(long Address, long Timestamp, sbyte Rssi, byte DataType, IntPtr Bytes, uint DataSize)
      {
        wclMessage result = null;

        switch (DataType)
        {
          case btLe16bitSolServiceUuidList:
            if (DataSize >= 2)
            {
              ushort svcUuid = (ushort)(Marshal.ReadByte(Bytes, 0) | (Marshal.ReadByte(Bytes, 1) << 8));
              result = new soldeTixLeServiceSol16FrameMessage(soldeTixApi.baMicrosoft, Address, Timestamp, Rssi, svcUuid);
            }
            break;

          case btLe32bitSolServiceUuidList:
            if (DataSize >= 4)
            {
              uint svcUuid = (uint)(Marshal.ReadByte(Bytes, 0) | (Marshal.ReadByte(Bytes, 1) << 8) |
                (Marshal.ReadByte(Bytes, 2) << 16) | (Marshal.ReadByte(Bytes, 3) << 24));
              result = new soldeTixLeServiceSol32FrameMessage(soldeTixApi.baMicrosoft, Address, Timestamp, Rssi, svcUuid);
            }
            break;

          case btLe128bitSolServiceUuidList:
            if (DataSize >= 16)
            {
              Guid svcUuid = new Guid(
                (uint)(Marshal.ReadByte(Bytes, 0) | (Marshal.ReadByte(Bytes, 1) << 8) | (Marshal.ReadByte(Bytes, 2) << 16) | (Marshal.ReadByte(Bytes, 3) << 24)),
                (ushort)(Marshal.ReadByte(Bytes, 4) | (Marshal.ReadByte(Bytes, 5) << 8)),
                (ushort)(Marshal.ReadByte(Bytes, 6) | (Marshal.ReadByte(Bytes, 7) << 8)),
                Marshal.ReadByte(Bytes, 8),
                Marshal.ReadByte(Bytes, 9),
                Marshal.ReadByte(Bytes, 10),
                Marshal.ReadByte(Bytes, 11),
                Marshal.ReadByte(Bytes, 12),
                Marshal.ReadByte(Bytes, 13),
                Marshal.ReadByte(Bytes, 14),
                Marshal.ReadByte(Bytes, 15));

              result = new soldeTixLeServiceSol128FrameMessage(soldeTixApi.baMicrosoft, Address, Timestamp, Rssi, svcUuid);
            }
            break;
        }

        return result;
      }

      
      /// <summary>
      /// Handles data sections that are not flags, UUID lists, local names or manufacturer data,
      /// since those types are excluded here. Each remaining section is tried as service data, then
      /// as a solicitation, and finally posted as a raw frame with its type. The message posted is
      /// therefore never null.
      /// </summary>
      private void ParseCommonFrame(long Address, long Timestamp, sbyte Rssi, byte DataType, IntPtr Bytes, uint DataSize)
      {
        if ((DataType != btLeFlags) &&
            (DataType != btLeIncomplete16bitUuidList) &&
            (DataType != btLe16bitUuidList) &&
            (DataType != btLeIncomplete32bitUuidList) &&
            (DataType != btLe32bitUuidList) &&
            (DataType != btLeIncomplete128bitUuidList) &&
            (DataType != btLe128bitUuidList) &&
            (DataType != btLeShortLocalName) &&
            (DataType != btLeLongLocalName) &&
            (DataType != btLeManufacturerData))
        {
          wclMessage msg = ParseServiceData(Address, Timestamp, Rssi, DataType, Bytes, DataSize);
          if (msg == null)
          {
            msg = ParseSolService(Address, Timestamp, Rssi, DataType, Bytes, DataSize);
            if (msg == null)
            {
              byte[] data = new byte[DataSize];
              for (int j = 0; j < DataSize; j++)
                data[j] = Marshal.ReadByte(Bytes, j);

              msg = new soldeTixLeAdvertisementRawFrameMessage(soldeTixApi.baMicrosoft, Address, Timestamp, Rssi, DataType, data);
            }
          }

          FReceiver.Post(msg, false);
          msg.Release();
        }
      }


      /// <summary>
      /// Iterates over every data section of the advertisement and passes each non-empty one,
      /// together with its AD type and a native pointer to its bytes, to ParseCommonFrame. A
      /// failure on any section only skips that section.
      /// </summary>
      private void ProcessCommonFrames(long Address, long Timestamp, sbyte Rssi, IBluetoothLEAdvertisement Adv)
      {
        IBluetoothLEAdvertisementDataSectionVector sections;

        uint count;

        if (Succeeded(Adv.get_DataSections(out sections)) && (sections != null) && Succeeded(sections.get_Size(out count)) && (count > 0))
        {
          for (uint i = 0; i < count; i++)
          {
            IBluetoothLEAdvertisementDataSection section;

            byte dataType;
            IBuffer data;

            uint size;

            if (Succeeded(sections.GetAt(i, out section)) && (section != null) && Succeeded(section.get_DataType(out dataType)) &&
                Succeeded(section.get_Data(out data)) && (data != null) && Succeeded(data.get_Length(out size)) && (size > 0))
            {
              IBufferByteAccess access;

              try { access = data as IBufferByteAccess; }
              catch { access = null; }

              IntPtr mem;

              if (access != null)
              {
                if (Succeeded(access.Buffer(out mem)))
                  ParseCommonFrame(Address, Timestamp, Rssi, dataType, mem, size);
              }
            }
          }
        }
      }


      /// <summary>
      /// Posts one UUID frame for each service UUID that WinRT reports in the advertisement;
      /// entries that cannot be read are skipped.
      /// </summary>
      private void ProcessUuidFrames(long Address, long Timestamp, sbyte Rssi, IBluetoothLEAdvertisement Adv)
      {
        IGUIDVector guids;

        uint count;

        if (Succeeded(Adv.get_ServiceUuids(out guids)) && (guids != null) && Succeeded(guids.get_Size(out count)) && (count > 0))
        {
          for (uint i = 0; i < count; i++)
          {
            Guid guid;

            if (Succeeded(guids.GetAt(i, out guid)))
            {
              wclMessage msg = new soldeTixLeAdvertisementUuidFrameMessage(soldeTixApi.baMicrosoft, Address, Timestamp, Rssi, guid);
              FReceiver.Post(msg, false);
              msg.Release();
            }
          }
        }
      }

      
      
      /// <summary>
      /// Rebuilds the advertisement as a raw AD byte stream, one length byte, one type byte and the
      /// data for each section, and posts it as a single message. Two passes are made: the first
      /// sums 2 + size for each non-empty section to size the buffer, the second fills it.
      /// </summary>
      private void ProcessRawFrame(long Address, long Timestamp, sbyte Rssi, IBluetoothLEAdvertisement Adv)
      {
        IBluetoothLEAdvertisementDataSection section;
        IBuffer data;

        uint size;

        IBluetoothLEAdvertisementDataSectionVector sections;

        if (Succeeded(Adv.get_DataSections(out sections)) && (sections != null))
        {
          uint count;

          if (Succeeded(sections.get_Size(out count)) && (count > 0))
          {
            uint buffSize = 0;

            uint i;

            for (i = 0; i < count; i++)
            {
              if (Succeeded(sections.GetAt(i, out section)) && (section != null))
              {
                if (Succeeded(section.get_Data(out data)) && (data != null))
                {
                  if (Succeeded(data.get_Length(out size)) && (size > 0))
                  {
                    // Example: a name section with 5 data bytes contributes 7 bytes, namely the
                    // length byte 6 (type plus data), the type, and the 5 bytes.
                    buffSize += 2;
                    buffSize += size;
                  }

                  data = null;
                }

                section = null;
              }
            }

            if (buffSize > 0)
            {
              byte[] buff = new byte[buffSize];

              uint pos = 0;

              for (i = 0; i < count; i++)
              {
                byte dType;

                if (Succeeded(sections.GetAt(i, out section)) && (section != null) && Succeeded(section.get_DataType(out dType)) && Succeeded(section.get_Data(out data)) &&
                    (data != null) && Succeeded(data.get_Length(out size)) && (size > 0))
                {
                  IBufferByteAccess access;

                  try { access = data as IBufferByteAccess; }
                  catch { access = null; }

                  IntPtr mem;

                  if ((access != null) && (Succeeded(access.Buffer(out mem))) && (mem != IntPtr.Zero))
                  {
                    // The AD length counts the type byte, hence size + 1, kept to its low byte.
                    buff[pos] = wclHelpers.LoByte(wclHelpers.LoWord(size + 1));
                    pos++;

                    buff[pos] = dType;
                    pos++;

                    // If a section fails in this second pass after being counted in the first, its
                    // bytes are not written and the end of the buffer stays zero-filled.
                    Marshal.Copy(mem, buff, (int)pos, (int)size);
                    pos += size;
                  }
                }
              }

              wclMessage msg = new soldeTixLeAdvertisementReceived(soldeTixApi.baMicrosoft, Address, Timestamp, Rssi, buff);
              FReceiver.Post(msg, false);
              msg.Release();
            }
          }

          sections = null;
        }
      }


      /// <summary>
      /// Reads the RSSI, timestamp and advertisement from the event arguments and hands them to the
      /// data-section and manufacturer-data parsers. It returns the first failing HRESULT, or -1 if
      /// WinRT returns a null advertisement. The RSSI is narrowed from short to sbyte, and the
      /// timestamp passed on is the WinRT UniversalTime value.
      /// </summary>
      private int ParseAdvertisementFrames(long Address, IBluetoothLEAdvertisementReceivedEventArgs e)
      {
        short Rssi = 0;

        int result = e.get_RawSignalStrengthInDBm(out Rssi);
        if (Succeeded(result))
        {
          wclWinRT.DateTime timestamp;
          timestamp.UniversalTime = 0;

          result = e.get_Timestamp(out timestamp);
          if (Succeeded(result))
          {
            IBluetoothLEAdvertisement adv;

            result = e.get_Advertisement(out adv);

            if (Succeeded(result))
            {
              if (adv == null)
                result = -1;
              else
              {
                // Data sections are processed before manufacturer data; ParseCommonFrame skips the
                // manufacturer type, so that data is reported only through
                // ProcessManufacturerFrames.
                ProcessCommonFrames(Address, timestamp.UniversalTime, (sbyte)Rssi, adv);
                ProcessManufacturerFrames(Address, timestamp.UniversalTime, (sbyte)Rssi, adv);
              }
            }
          }
        }

        return result;
      }
    }
  }
}
