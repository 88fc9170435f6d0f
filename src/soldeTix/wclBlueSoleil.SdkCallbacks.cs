/*
 * Converts raw native memory from the Bluetooth SDK into managed structs, and holds the static
 * callbacks the SDK calls for status changes, discovery results, pairing prompts, authentication
 * results and connection events. Most callbacks open a named mutex and wait on it. They then check
 * that the shared radio instance wclBlueSoleilRadioInst is still set, turn the SDK device handle
 * into a 64-bit address, and post a message to that instance's Receiver. The connection callbacks
 * instead signal named Win32 events that other code creates and waits on. A dedicated init thread
 * owns Btsdk_Init and Btsdk_Done, and the register helpers keep delegates in fields and undo
 * partial registration on failure.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using wclCommon;

namespace soldeTix
{
  internal static partial class wclBlueSoleil
  {
    private partial struct BtsdkGATTDescriptorWriteRequestStru
    {
      /// <summary>
      /// Builds the struct one field at a time from a native pointer. Each field's offset comes
      /// from Marshal.OffsetOf, so the reads follow the declared layout instead of hard-coded
      /// positions. UUIDs are copied whole with PtrToStructure, while handles and sizes are read as
      /// signed integers and cast back to unsigned.
      /// </summary>
      public BtsdkGATTDescriptorWriteRequestStru(IntPtr p)
      {
        Type t = typeof(BtsdkGATTDescriptorWriteRequestStru);
        Int32 Offset = Marshal.OffsetOf(t, "TypeWrite").ToInt32();
        this.TypeWrite = (BTSDK_GATT_WRITE_TYPE)(UInt32)Marshal.ReadInt32(p, Offset);
        Offset = Marshal.OffsetOf(t, "hDevice").ToInt32();
        this.hDevice = (UInt32)Marshal.ReadInt32(p, Offset);
        Offset = Marshal.OffsetOf(t, "CharacteristicUuid").ToInt32();
        IntPtr ptr = wclHelpers.IncPtr(p, Offset);
        this.CharacteristicUuid = (BtsdkGATTUUIDStru)Marshal.PtrToStructure(ptr, typeof(BtsdkGATTUUIDStru));
        Offset = Marshal.OffsetOf(t, "ServiceHandle").ToInt32();
        this.ServiceHandle = (UInt16)Marshal.ReadInt16(p, Offset);
        Offset = Marshal.OffsetOf(t, "ValueHandle").ToInt32();
        this.ValueHandle = (UInt16)Marshal.ReadInt16(p, Offset);
        Offset = Marshal.OffsetOf(t, "DescriptorHandle").ToInt32();
        this.DescriptorHandle = (UInt16)Marshal.ReadInt16(p, Offset);
        Offset = Marshal.OffsetOf(t, "DescriptorUuid").ToInt32();
        ptr = wclHelpers.IncPtr(p, Offset);
        this.DescriptorUuid = (BtsdkGATTUUIDStru)Marshal.PtrToStructure(ptr, typeof(BtsdkGATTUUIDStru));

        // The local Offset and the field this.Offset share a name here; only the this-qualified
        // one holds the request's write offset.
        Offset = Marshal.OffsetOf(t, "Offset").ToInt32();
        this.Offset = (UInt32)Marshal.ReadInt32(p, Offset);
        Offset = Marshal.OffsetOf(t, "DataSize").ToInt32();
        this.DataSize = (UInt32)Marshal.ReadInt32(p, Offset);
        // The payload bytes lie inline in native memory from the Data field's offset onward, so
        // they are copied one at a time. With DataSize 3 and a Data offset of 40, the bytes at 40,
        // 41 and 42 are read. A DataSize of zero gives an empty array, not null.
        this.Data = new byte[this.DataSize];
        if (this.DataSize > 0)
        {
          Offset = Marshal.OffsetOf(t, "Data").ToInt32();
          for (int i = 0; i < this.DataSize; i++)
            this.Data[i] = Marshal.ReadByte(p, Offset + i);
        }
      }
    }

    /// <summary>
    /// Mirrors a native record of remote device-identification attributes. Each MarshalAs attribute
    /// fixes the native width of its field, and the trailing one-byte array marks where a
    /// variable-length URL list would begin.
    /// </summary>
    private struct BtSdkRmtDISvcExtAttrStru
    {
      [MarshalAs(UnmanagedType.U4)]
      public UInt32 size;
      [MarshalAs(UnmanagedType.U2)]
      public UInt16 mask;
      [MarshalAs(UnmanagedType.U2)]
      public UInt16 spec_id;
      [MarshalAs(UnmanagedType.U2)]
      public UInt16 vendor_id;
      [MarshalAs(UnmanagedType.U2)]
      public UInt16 product_id;
      [MarshalAs(UnmanagedType.U2)]
      public UInt16 version;
      [MarshalAs(UnmanagedType.Bool)]
      public bool primary_record;
      [MarshalAs(UnmanagedType.U2)]
      public UInt16 vendor_id_source;
      [MarshalAs(UnmanagedType.U2)]
      public UInt16 list_size;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 1, ArraySubType = UnmanagedType.U1)]
      public byte[] str_url_list;

      /// <summary>
      /// Reads the fixed fields by offset. The URL list that follows them is not copied, so
      /// list_size and str_url_list are set as shown below whatever the native memory holds.
      /// </summary>
      public BtSdkRmtDISvcExtAttrStru(IntPtr p)
      {
        Type t = typeof(BtSdkRmtDISvcExtAttrStru);
        Int32 Offset = Marshal.OffsetOf(t, "size").ToInt32();
        this.size = (UInt32)Marshal.ReadInt32(p, Offset);
        Offset = Marshal.OffsetOf(t, "mask").ToInt32();
        this.mask = (UInt16)Marshal.ReadInt16(p, Offset);
        Offset = Marshal.OffsetOf(t, "spec_id").ToInt32();
        this.spec_id = (UInt16)Marshal.ReadInt16(p, Offset);
        Offset = Marshal.OffsetOf(t, "vendor_id").ToInt32();
        this.vendor_id = (UInt16)Marshal.ReadInt16(p, Offset);
        Offset = Marshal.OffsetOf(t, "product_id").ToInt32();
        this.product_id = (UInt16)Marshal.ReadInt16(p, Offset);
        Offset = Marshal.OffsetOf(t, "version").ToInt32();
        this.version = (UInt16)Marshal.ReadInt16(p, Offset);
        Offset = Marshal.OffsetOf(t, "primary_record").ToInt32();
        // This field is marshaled as a four-byte Win32 BOOL, so it is read as Int32 and any
        // nonzero value counts as true.
        this.primary_record = (Marshal.ReadInt32(p, Offset) != 0);
        Offset = Marshal.OffsetOf(t, "vendor_id_source").ToInt32();
        this.vendor_id_source = (UInt16)Marshal.ReadInt16(p, Offset);

        // We ignore URLs, because sizeof not working and we don't have such functionality within our library
        this.list_size = 0;
        this.str_url_list = null;
      }
    }

    //================================
    // BlueSoleil radio implementation
    //================================
    private partial class wclBlueSoleilRadio : soldeTixRadio
    {
      private wclBlueSoleilVirtualCom[] FComs;
      private Thread FInitThread;
      /// <summary>
      /// InitThread sets this only after it has written FInitResult, so a thread waiting on it
      /// reads a final result.
      /// </summary>
      private IntPtr FInitEvent;
      private Int32 FInitResult;
      /// <summary>
      /// InitThread blocks on this after a successful Btsdk_Init, and setting it is what lets that
      /// thread go on to Btsdk_Done and exit.
      /// </summary>
      private IntPtr FTerminateEvent;

      /// <summary>
      /// The inquiry callbacks read this to decide which device types to report and whether to turn
      /// LE scanning off when the inquiry completes.
      /// </summary>
      private soldeTixDiscoverKind FDiscoverKind;
      private Thread FPairThread;

      /// <summary>
      /// Opens or creates the named mutex that serializes these callbacks around
      /// wclBlueSoleilRadioInst. Each caller closes the returned handle itself and skips all its
      /// work when the handle is zero.
      /// </summary>
      private static IntPtr wclBlueSoleilCreateMutex()
      {
        return wclHelpers.CreateMutex("BluetoothRadio_BlueSoleil", true, false);
      }

      // Static function to callback for bluetooth status changed event
      private static void wclBlueSoleilStatusCallback(uint usMsgType, uint pulData, uint param, IntPtr arg)
      {
        // Check if message type is bluetooth status changed
        if (usMsgType == 2)
        {
          // Create message
          soldeTixStatusChangedMessage msg = new soldeTixStatusChangedMessage(soldeTixApi.baBlueSoleil);

          // Try to create or open radio mutex
          IntPtr mutex = wclBlueSoleilCreateMutex();

          // Check if mutex was created successfully
          if (mutex != IntPtr.Zero)
          {
            // Wait for mutex
            wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);

            // Check if BlueSoleil private implementation instance is valid
            if (wclBlueSoleilRadioInst != null)
              // Post message
              wclBlueSoleilRadioInst.Receiver.Post(msg, false);

            // Release mutex object
            wclWinAPI.ReleaseMutex(mutex);

            // Close mutex object handle
            wclWinAPI.CloseHandle(mutex);
          }

          // Release message
          msg.Release();
        }
      }

      /// <summary>
      /// The SDK calls this for each device found during an inquiry. It resolves the handle to a
      /// 6-byte address and posts a device-found message only when the device type fits the current
      /// discovery kind.
      /// </summary>
      private static void wclBlueSoleilInquiryResult(UInt32 dev_hdl)
      {
        IntPtr mutex = wclBlueSoleilCreateMutex();
        if (mutex != IntPtr.Zero)
        {
          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          if (wclBlueSoleilRadioInst != null)
          {
            byte[] btaddr = new byte[6];
            int res = Btsdk_GetRemoteDeviceAddress(dev_hdl, btaddr);
            if (res == 0)
            {
              res = Btsdk_GetRemoteDeviceType(dev_hdl);
              // Types numerically above the LE value are dropped first. After that, LE devices are
              // reported for any discovery kind, GATT devices only for dkBle, and EDR devices only
              // for dkClassic. For example, an EDR device found while FDiscoverKind is dkBle posts
              // nothing.
              if (res <= (Int32)BtSdkRemDevTypeEnum.BTSDK_REMOTE_DEVICE_TYPE_LE)
              {
                if (((res == (Int32)BtSdkRemDevTypeEnum.BTSDK_REMOTE_DEVICE_TYPE_LE) || 
                  ((res == (Int32)BtSdkRemDevTypeEnum.BTSDK_REMOTE_DEVICE_TYPE_GATT) && (wclBlueSoleilRadioInst.FDiscoverKind == soldeTixDiscoverKind.dkBle))) || 
                  ((res == (Int32)BtSdkRemDevTypeEnum.BTSDK_REMOTE_DEVICE_TYPE_EDR) && (wclBlueSoleilRadioInst.FDiscoverKind == soldeTixDiscoverKind.dkClassic)))
                {
                  soldeTixDeviceFoundMessage msg = new soldeTixDeviceFoundMessage(soldeTixApi.baBlueSoleil, wclBtAddrToAddr(btaddr));
                  wclBlueSoleilRadioInst.Receiver.Post(msg, false);
                  msg.Release();
                }
              }
            }
          }
          wclWinAPI.ReleaseMutex(mutex);
          wclWinAPI.CloseHandle(mutex);
        }
      }

      /// <summary>
      /// Runs when the inquiry ends and posts a discovering-completed message. The message carries
      /// an error code if the radio is no longer Available, and WCL_E_SUCCESS otherwise.
      /// </summary>
      private static void wclBlueSoleilInquiryComplete()
      {
        IntPtr mutex = wclBlueSoleilCreateMutex();
        if (mutex != IntPtr.Zero)
        {
          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          if (wclBlueSoleilRadioInst != null)
          {
            Int32 err;
            if (!wclBlueSoleilRadioInst.Available)
              err = 0x00050005;
            else
            {
              // For BLE discovery, LE scanning is switched off through the SDK before success is
              // reported. Classic discovery skips this step.
              if (wclBlueSoleilRadioInst.FDiscoverKind == soldeTixDiscoverKind.dkBle)
              {
                Btsdk_LESetScanEnable(0, 2);
              }
              err = WCL_E_SUCCESS;
            }

            soldeTixDiscoveringCompletedMessage msg = new soldeTixDiscoveringCompletedMessage(soldeTixApi.baBlueSoleil, err);
            wclBlueSoleilRadioInst.Receiver.Post(msg, false);
            msg.Release();
          }
          wclWinAPI.ReleaseMutex(mutex);
          wclWinAPI.CloseHandle(mutex);
        }
      }

      /// <summary>
      /// Turns L2CAP connection events into signals on named Win32 events instead of posted
      /// messages, and uses its own connection mutex rather than the radio mutex. It only signals
      /// an event that some other code has already created, because OpenEvent returns zero when no
      /// event of that name exists.
      /// </summary>
      private static void wclBlueSoleilConnectionEvent(UInt32 connection_handle, UInt16 event_, ref BtSdkConnectionPropertyStru arg)
      {
        IntPtr mutex = wclHelpers.CreateMutex(WCL_BLUESOLEIL_CONNECTION_MUTEX, true, false);
        if (mutex != IntPtr.Zero)
        {
          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          IntPtr Event = IntPtr.Zero;
          String EventName;
          switch (event_)
          {
            case (UInt16)BtTcmEvtCode.BTTCM_EVTID_L2CAP_CONNECT_CNF:
              // The event name is the prefix followed by the decimal service handle. A service
              // handle of 12 opens the event named WCL_BLUESOLEIL_CONNECT_EVENT followed by "12".
              EventName = WCL_BLUESOLEIL_CONNECT_EVENT + arg.service_handle.ToString();
              Event = wclWinAPI.OpenEvent(wclWinAPI.EVENT_ALL_ACCESS, false, EventName);
              break;
            case (UInt16)BtTcmEvtCode.BTTCM_EVTID_L2CAP_DISCONNECT_IND:
              EventName = WCL_BLUESOLEIL_DISCONNECT_SERVER_EVENT + arg.service_handle.ToString();
              Event = wclWinAPI.OpenEvent(wclWinAPI.EVENT_ALL_ACCESS, false, EventName);
              // A disconnect is first matched to a server event keyed by service handle. Only when
              // no such event exists is a client event keyed by connection handle tried.
              if (Event == IntPtr.Zero)
              {
                EventName = WCL_BLUESOLEIL_DISCONNECT_CLIENT_EVENT + connection_handle.ToString();
                Event = wclWinAPI.OpenEvent(wclWinAPI.EVENT_ALL_ACCESS, false, EventName);
              }
              break;
          }
          // Event codes other than the two handled cases leave Event at zero, so nothing is
          // signaled.
          if (Event != IntPtr.Zero)
          {
            wclWinAPI.SetEvent(Event);
            wclWinAPI.CloseHandle(Event);
          }
          wclWinAPI.ReleaseMutex(mutex);
          wclWinAPI.CloseHandle(mutex);
        }
      }

      /// <summary>
      /// Signals the GATT-client disconnect event named after the device handle, if one exists,
      /// which releases whatever code waits on it.
      /// </summary>
      private static void wclBlueSoleilDisconnectionComplete(UInt32 dev_hdl, UInt32 reason)
      {
        IntPtr mutex = wclBlueSoleilCreateMutex();
        if (mutex != IntPtr.Zero)
        {
          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          if (wclBlueSoleilRadioInst != null)
          {
            String EventName = WCL_BLUESOLEIL_DISCONNECT_GATT_CLIENT_EVENT + dev_hdl.ToString();
            IntPtr Event = wclWinAPI.OpenEvent(wclWinAPI.EVENT_ALL_ACCESS, false, EventName);
            if (Event != IntPtr.Zero)
            {
              wclWinAPI.SetEvent(Event);
              wclWinAPI.CloseHandle(Event);
            }
          }
          wclWinAPI.ReleaseMutex(mutex);
          wclWinAPI.CloseHandle(mutex);
        }
      }

      /// <summary>
      /// Runs on FPairThread with the boxed Int64 address as its argument. It posts an
      /// authentication-completed message for that address carrying the decoded pairing result.
      /// </summary>
      private void wclBlueSoleilPairThread(Object Address)
      {
        UInt32 dev_hdl = 0;

        IntPtr mutex = wclBlueSoleilCreateMutex();
        if (mutex != IntPtr.Zero)
        {
          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          if (wclBlueSoleilRadioInst != null)
            dev_hdl = wclBlueSoleilRadioInst.GetDeviceHandle((Int64)Address);
          // The mutex is released before pairing so that the PIN, passkey and confirmation
          // callbacks in this class, which wait on the same mutex, can run while Btsdk_PairDevice
          // is in progress. It is taken again afterwards to post the result, and the handle is
          // closed only at the end.
          wclWinAPI.ReleaseMutex(mutex);

          // When no device handle is found, either because the lookup gave 0 or because the
          // instance was gone, this code is posted and pairing is not attempted.
          Int32 Err = 0x00050024;
          if (dev_hdl != 0)
            Err = wclDecodeBlueSoleilError(Btsdk_PairDevice(dev_hdl));

          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          if (wclBlueSoleilRadioInst != null)
          {
            soldeTixAuthenticationCompletedMessage msg = new soldeTixAuthenticationCompletedMessage(soldeTixApi.baBlueSoleil, (Int64)Address, Err);
            wclBlueSoleilRadioInst.Receiver.Post(msg, false);
            msg.Release();
          }
          wclWinAPI.ReleaseMutex(mutex);
          wclWinAPI.CloseHandle(mutex);
        }
      }

      /// <summary>
      /// Passes a PIN request on as a message. It returns 0x01 only when a message was posted, and
      /// 0 when the mutex, the instance or the address lookup fails, or when another device is the
      /// pairing target.
      /// </summary>
      private static byte wclBlueSoleilPinRequest(UInt32 dev_hdl)
      {
        byte Res = 0;

        IntPtr mutex = wclBlueSoleilCreateMutex();
        if (mutex != IntPtr.Zero)
        {
          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          if (wclBlueSoleilRadioInst != null)
          {
            byte[] btaddr = new byte[6];
            if (Btsdk_GetRemoteDeviceAddress(dev_hdl, btaddr) == 0)
            {
              Int64 addr = wclBtAddrToAddr(btaddr);
              // When no pairing run is active, requests from any device are forwarded. During a
              // run, only requests from PairAddress are forwarded, and the others return 0.
              if (!wclBlueSoleilRadioInst.Pairing || (wclBlueSoleilRadioInst.PairAddress == addr))
              {
		            wclCommon.wclMessage msg = new soldeTixPinRequestMessage(soldeTixApi.baBlueSoleil, addr);
                wclBlueSoleilRadioInst.Receiver.Post(msg, false);
                msg.Release();

                Res = 0x01;
              }
            }
          }
          wclWinAPI.ReleaseMutex(mutex);
          wclWinAPI.CloseHandle(mutex);
        }

        return Res;
      }

      /// <summary>
      /// Applies the same filter as the PIN request, and adds num_value to the posted message so
      /// the number can be compared.
      /// </summary>
      private static byte wclBlueSoleilUserConfirmationRequest(UInt32 dev_hdl, UInt32 num_value)
      {
        byte Res = 0;

        IntPtr mutex = wclBlueSoleilCreateMutex();
        if (mutex != IntPtr.Zero)
        {
          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          if (wclBlueSoleilRadioInst != null)
          {
            byte[] btaddr = new byte[6];
            if (Btsdk_GetRemoteDeviceAddress(dev_hdl, btaddr) == 0)
            {
              Int64 addr = wclBtAddrToAddr(btaddr);
              if (!wclBlueSoleilRadioInst.Pairing || (wclBlueSoleilRadioInst.PairAddress == addr))
              {
                wclCommon.wclMessage msg = new soldeTixNumericComparisonMessage(soldeTixApi.baBlueSoleil, addr, num_value);
                wclBlueSoleilRadioInst.Receiver.Post(msg, false);
                msg.Release();

                Res = 0x01;
              }
            }
          }
          wclWinAPI.ReleaseMutex(mutex);
          wclWinAPI.CloseHandle(mutex);
        }

        return Res;
      }

      /// <summary>
      /// Applies the same filter and return rule as the PIN request, but posts a passkey request
      /// message.
      /// </summary>
      private static byte wclBlueSoleilPasskeyRequest(UInt32 dev_hdl)
      {
        byte Res = 0;

        IntPtr mutex = wclBlueSoleilCreateMutex();
        if (mutex != IntPtr.Zero)
        {
          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          if (wclBlueSoleilRadioInst != null)
          {
            byte[] btaddr = new byte[6];
            if (Btsdk_GetRemoteDeviceAddress(dev_hdl, btaddr) == 0)
            {
              Int64 addr = wclBtAddrToAddr(btaddr);
              if (!wclBlueSoleilRadioInst.Pairing || (wclBlueSoleilRadioInst.PairAddress == addr))
              {
                wclCommon.wclMessage msg = new soldeTixPasskeyRequestMessage(soldeTixApi.baBlueSoleil, addr);
                wclBlueSoleilRadioInst.Receiver.Post(msg, false);
                msg.Release();

                Res = 0x01;
              }
            }
          }
          wclWinAPI.ReleaseMutex(mutex);
          wclWinAPI.CloseHandle(mutex);
        }

        return Res;
      }

      /// <summary>
      /// Applies the same filter and return rule as the PIN request, and carries num_value in the
      /// posted message.
      /// </summary>
      private static byte wclBlueSoleilPasskeyNotification(UInt32 dev_hdl, UInt32 num_value)
      {
        byte Res = 0;

        IntPtr mutex = wclBlueSoleilCreateMutex();
        if (mutex != IntPtr.Zero)
        {
          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          if (wclBlueSoleilRadioInst != null)
          {
            byte[] btaddr = new byte[6];
            if (Btsdk_GetRemoteDeviceAddress(dev_hdl, btaddr) == 0)
            {
              Int64 addr = wclBtAddrToAddr(btaddr);
              if (!wclBlueSoleilRadioInst.Pairing || (wclBlueSoleilRadioInst.PairAddress == addr))
              {
                wclCommon.wclMessage msg = new soldeTixPasskeyNotificationMessage(soldeTixApi.baBlueSoleil, addr, num_value);
                wclBlueSoleilRadioInst.Receiver.Post(msg, false);
                msg.Release();

                Res = 0x01;
              }
            }
          }
          wclWinAPI.ReleaseMutex(mutex);
          wclWinAPI.CloseHandle(mutex);
        }

        return Res;
      }

      /// <summary>
      /// Applies the same filter and return rule as the PIN request for out-of-band data requests.
      /// </summary>
      private static byte wclBlueSoleilOobDataRequest(UInt32 dev_hdl)
      {
        byte Res = 0;

        IntPtr mutex = wclBlueSoleilCreateMutex();
        if (mutex != IntPtr.Zero)
        {
          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          if (wclBlueSoleilRadioInst != null)
          {
            byte[] btaddr = new byte[6];
            if (Btsdk_GetRemoteDeviceAddress(dev_hdl, btaddr) == 0)
            {
              Int64 addr = wclBtAddrToAddr(btaddr);
              if (!wclBlueSoleilRadioInst.Pairing || (wclBlueSoleilRadioInst.PairAddress == addr))
              {
                wclCommon.wclMessage msg = new soldeTixOobDataRequestMessage(soldeTixApi.baBlueSoleil, addr);
                wclBlueSoleilRadioInst.Receiver.Post(msg, false);
                msg.Release();

                Res = 0x01;
              }
            }
          }
          wclWinAPI.ReleaseMutex(mutex);
          wclWinAPI.CloseHandle(mutex);
        }

        return Res;
      }

      /// <summary>
      /// Unlike the other pairing prompts, this forwards IO-capability requests from any device,
      /// even while a pairing run targets another address.
      /// </summary>
      private static byte wclBlueSoleilIoCapabilityRequest(UInt32 dev_hdl)
      {
        byte Res = 0;

        IntPtr mutex = wclBlueSoleilCreateMutex();
        if (mutex != IntPtr.Zero)
        {
          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          if (wclBlueSoleilRadioInst != null)
          {
            byte[] btaddr = new byte[6];
            if (Btsdk_GetRemoteDeviceAddress(dev_hdl, btaddr) == 0)
            {
              Int64 addr = wclBtAddrToAddr(btaddr);
              wclCommon.wclMessage msg = new soldeTixIoCapRequestMessage(soldeTixApi.baBlueSoleil, addr);
              wclBlueSoleilRadioInst.Receiver.Post(msg, false);
              msg.Release();

              Res = 0x01;
            }
          }
          wclWinAPI.ReleaseMutex(mutex);
          wclWinAPI.CloseHandle(mutex);
        }

        return Res;
      }

      /// <summary>
      /// Reports authentication results that the SDK raises by itself. The only return statement
      /// gives 0x01, whatever happened inside.
      /// </summary>
      private static byte wclBlueSoleilAutheticationComplete(UInt32 dev_hdl, byte res)
      {
        IntPtr mutex = wclBlueSoleilCreateMutex();
        if (mutex != IntPtr.Zero)
        {
          wclWinAPI.WaitForSingleObject(mutex, wclWinAPI.INFINITE);
          // GATT-type devices are skipped here.
          if ((wclBlueSoleilRadioInst != null) && (Btsdk_GetRemoteDeviceType(dev_hdl) != (Int32)BtSdkRemDevTypeEnum.BTSDK_REMOTE_DEVICE_TYPE_GATT))
          {
            byte[] btaddr = new byte[6];
            if (Btsdk_GetRemoteDeviceAddress(dev_hdl, btaddr) == 0)
            {
              Int64 addr = wclBtAddrToAddr(btaddr);
              // The device at PairAddress is skipped because wclBlueSoleilPairThread posts its own
              // completion for it, so a second message is avoided.
              if (wclBlueSoleilRadioInst.PairAddress != addr)
              {
                Boolean paired;
                int err = wclBlueSoleilRadioInst.GetRemotePaired(addr, out paired);
                // The res argument is not used. Success is judged by asking whether the device is
                // now paired, and a query that succeeds but says unpaired becomes this error code.
                if ((err == WCL_E_SUCCESS) && !paired)
                  err = 0x0005002A;

                wclCommon.wclMessage msg = new soldeTixAuthenticationCompletedMessage(soldeTixApi.baBlueSoleil, addr, err);
                wclBlueSoleilRadioInst.Receiver.Post(msg, false);
                msg.Release();
              }
            }
          }
          wclWinAPI.ReleaseMutex(mutex);
          wclWinAPI.CloseHandle(mutex);
        }

        return 0x01;
      }

      /// <summary>
      /// Btsdk_Init and Btsdk_Done run on this one thread. If Init fails, the thread sets the event
      /// and ends without calling Btsdk_Done.
      /// </summary>
      private void InitThread()
      {
        if (Btsdk_Init() != (int)BTSDK_RES_CODE.BTSDK_OK)
          FInitResult = 0x00050007;
        else 
          FInitResult = WCL_E_SUCCESS;

        wclWinAPI.SetEvent(FInitEvent);

        if (FInitResult == WCL_E_SUCCESS)
        {
          wclWinAPI.WaitForSingleObject(FTerminateEvent, wclWinAPI.INFINITE);
          Btsdk_Done();
        }
      }

      /// <summary>
      /// The delegate is kept in FStatusCb so that it stays reachable while native code holds a
      /// pointer to it. If setting the flag fails, the callback is unregistered by passing null,
      /// and the field is cleared on any failure. Message type 2, enabled here, is the type
      /// wclBlueSoleilStatusCallback acts on.
      /// </summary>
      private Int32 RegisterStatusChangeNotification()
      {
        FStatusCb = wclBlueSoleilStatusCallback;
        Int32 Err = wclDecodeBlueSoleilError(Btsdk_RegisterGetStatusInfoCB4ThirdParty(FStatusCb));
        if (Err == WCL_E_SUCCESS)
        {
          Err = wclDecodeBlueSoleilError(Btsdk_SetStatusInfoFlag(2));
          if (Err != WCL_E_SUCCESS)
            Btsdk_RegisterGetStatusInfoCB4ThirdParty(null);
        }
        if (Err != WCL_E_SUCCESS)
          FStatusCb = null;
        return Err;
      }

      /// <summary>
      /// Registers the inquiry-result and inquiry-complete callbacks as a pair. If the second
      /// registration fails, the first is undone by registering its type again with a null
      /// function, so either both stay registered or neither does.
      /// </summary>
      private Int32 RegisterRemoteDeviceDiscoveringCallbacks()
      {
        BtSdkCallbackStru CallbackInfo = new BtSdkCallbackStru();

        FInquiryResultCb = wclBlueSoleilInquiryResult;
        CallbackInfo.type_ = (Int32)BtSdkCallBackTypeEnum.BTSDK_INQUIRY_RESULT_CB;
        CallbackInfo.func = FInquiryResultCb;
        Int32 Err = wclDecodeBlueSoleilError(Btsdk_RegisterCallback4ThirdParty(ref CallbackInfo));
        if (Err == WCL_E_SUCCESS)
        {
          FInqueryCompleteCb = wclBlueSoleilInquiryComplete;
          CallbackInfo.type_ = (Int32)BtSdkCallBackTypeEnum.BTSDK_INQUIRY_COMPLETE_CB;
          CallbackInfo.func = FInqueryCompleteCb;
          Err = wclDecodeBlueSoleilError(Btsdk_RegisterCallback4ThirdParty(ref CallbackInfo));
          if (Err != WCL_E_SUCCESS)
          {
            CallbackInfo.type_ = (Int32)BtSdkCallBackTypeEnum.BTSDK_INQUIRY_RESULT_CB;
            CallbackInfo.func = null;
            Btsdk_RegisterCallback4ThirdParty(ref CallbackInfo);
            FInqueryCompleteCb = null;
          }
        }
        if (Err != WCL_E_SUCCESS)
          FInquiryResultCb = null;
        return Err;
      }

      /// <summary>
      /// These fields hold the delegates handed to the SDK. Without them the garbage collector
      /// could reclaim a delegate whose function pointer native code still calls.
      /// </summary>
      private Func_ReceiveBluetoothStatusInfo FStatusCb;
      private BlueSoleilInquiryResult FInquiryResultCb;
      private BlueSoleilInquiryComplete FInqueryCompleteCb;
      private BlueSoleilIoCapabilityRequest FIoCapabilityRequestCb;
      private BlueSoleilPinRequest FPinRequestCb;
      private BlueSoleilUserConfirmationRequest FUserConfirmationRequestCb;
      private BlueSoleilPasskeyRequest FPasskeyRequestCb;
      private BlueSoleilPasskeyNotification FPasskeyNotificationCb;
      private BlueSoleilOobDataRequest FOobDataRequestCb;
      private BlueSoleilAutheticationComplete FAutheticationCompleteCb;
      private BlueSoleilConnectionEvent FConnectionEventCb;
      private BlueSoleilDisconnectionCompleteEvent FDisconnectionCompleteEventCb;
    }
  }
}
