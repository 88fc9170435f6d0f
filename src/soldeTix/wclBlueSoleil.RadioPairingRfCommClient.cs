/*
 * Implements the BlueSoleil side of a radio (pairing replies, virtual COM ports, device install
 * and uninstall, availability checks) and of RFCOMM client and server-side client connections,
 * turning BlueSoleil SDK calls and return codes into the library's Int32 error codes. Connections
 * get a BlueSoleil connection handle, then open the matching virtual COM port as an overlapped
 * file. Data is read on the caller's communication loop, which waits on the caller's stop event, a
 * per-connection disconnect event and the overlapped-read event. The SDK connect calls in
 * HalCreateComPort, HalInstallDevice, HalUninstallDevice and the client HalConnect are made while
 * holding the same named mutex, WCL_BLUESOLEIL_CONNECTION_MUTEX. FComs tracks the COM ports this
 * radio created, so HalDestroyComPort can find their connection handles again.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using wclCommon;
using wclCommunication;
using soldeTix;

namespace soldeTix
{
  internal static partial class wclBlueSoleil
  {
    private unsafe partial class wclBlueSoleilRadio : soldeTixRadio
    {
      protected override Int32 HalPinReply(Int64 Address, String Pin)
      {
        // A zero device handle means the address could not be resolved, so the call stops with an
        // error code before touching the SDK.
        UInt32 Handle = GetDeviceHandle(Address);
        if (Handle == 0) return 327716;

        // The PIN length passed to the SDK is the string's character count, cut to 16 bits.
        UInt16 PinLen = (UInt16)Pin.Length;
        return wclDecodeBlueSoleilError(wclBlueSoleil.Btsdk_PinCodeReply(Handle, Pin, PinLen));
      }

      protected override Int32 HalProtectionLevelReply(Int64 Address, soldeTixLeProtectionLevel Protection)
      {
        // Nothing is sent to the stack; the call always reports success.
        return 0;
      }

      protected override Int32 HalRemotePair(Int64 Address, soldeTixPairingMethod Method)
      {
        // Pairing is refused unless the manager is set to handle pairing itself.
        if (!Manager.HandlePairing) return 327849;

        // The pairing runs on a new thread that receives the boxed address. This method returns 0
        // once the thread starts, and FPairThread is overwritten on each call.
        FPairThread = new Thread(wclBlueSoleilPairThread);
        if (FPairThread == null) return 327718;
        FPairThread.Start((Object)Address);

        return 0;
      }

      protected override Int32 HalRemoteUnpair(Int64 Address, soldeTixPairingMethod Method)
      {
        UInt32 Handle = GetDeviceHandle(Address);
        if (Handle == 0) return 327716;

        return wclDecodeBlueSoleilError(Btsdk_UnPairDevice(Handle));
      }

      protected override Int32 HalGetSimplePairingMode(out Boolean Enabled)
      {
        // The current mode is never read from this stack; Enabled is false alongside the
        // unsupported code.
        Enabled = false;
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override Int32 HalSetSimplePairingMode(Boolean Enable)
      {
        if (!Manager.HandlePairing) return 327849;

        // Two one-byte unmanaged blocks are allocated: the command parameter and the
        // returned-bytes slot. Both are freed on every path that allocated them.
        IntPtr lpData = wclHelpers.AllocHGlobal(1);
        if (lpData == IntPtr.Zero) return wclErrors.WCL_E_OUT_OF_MEMORY;

        Int32 Err = 0;
        IntPtr lpBytesReturned = wclHelpers.AllocHGlobal(1);
        if (lpBytesReturned == IntPtr.Zero) Err = wclErrors.WCL_E_OUT_OF_MEMORY;
        else
        {
          // The single parameter byte is 1 to enable and 0 to disable.
          if (Enable)
            Marshal.WriteByte(lpData, 0x1);
          else Marshal.WriteByte(lpData, 0x0);

          Int32 Res = Btsdk_ExecuteHCICommandEx(0x0083, 0x01, lpData, 0x01, lpBytesReturned);
          Err = wclDecodeBlueSoleilError(Res);
          Marshal.FreeHGlobal(lpBytesReturned);
        }
        Marshal.FreeHGlobal(lpData);

        return Err;
      }

      protected override Int32 HalCreateConnection(soldeTixConnectionType ConnectionType, out wclCustomConnection Connection)
      {
        // Only the four connection types below are supported; any other type yields a null
        // connection and the unsupported code.
        switch (ConnectionType)
        {
          case soldeTixConnectionType.ctRfCommClient:
            Connection = new wclBlueSoleilRfCommClientConnection(this);
            return 0;

          case soldeTixConnectionType.ctRfCommServer:
            Connection = new wclBlueSoleilRfCommServerConnection(this);
            return 0;

          case soldeTixConnectionType.ctGattClient:
            Connection = new wclBlueSoleilGattClientConnection(this);
            return 0;

          case soldeTixConnectionType.ctWiiRemote:
            Connection = new wclBlueSoleilWiiRemoteClientConnection(this);
            return 0;
        }

        Connection = null;
        return soldeTixManager.WCL_E_BLUETOOTH_UNSUPPORTED;
      }

      protected override Int32 HalCreateComPort(Int64 Address, Guid Service, out UInt16 Number)
      {
        Number = 0;

        UInt32 Handle = GetDeviceHandle(Address);
        if (Handle == 0) return 327716;

        Int32 Err;
        soldeTixService[] Services;
        // Only services matching the requested UUID are listed, and the RFCOMM channel of the
        // first one is used.
        Err = EnumRemoteServices(Address, Service, out Services);
        if (Err == 0)
        {
          if ((Services == null) || (Services.Length == 0)) Err = 327734;
          else
          {
            BtSdkAppExtSPPAttrStru Data = new BtSdkAppExtSPPAttrStru();
            Data.size = (UInt32)Marshal.SizeOf(typeof(BtSdkAppExtSPPAttrStru));
            Data.service_class_128 = wclUuidToBsUuid(Service);
            Data.rf_svr_chnl = Services[0].Channel;
            // The SDK picks a free COM index; zero means none is available and the call fails
            // without connecting.
            Data.com_index = Btsdk_GetAvailableExtSPPCOMPort(0);
            if (Data.com_index == 0) Err = 327755;
            else
            {
              IntPtr Mutex = wclHelpers.CreateMutex(WCL_BLUESOLEIL_CONNECTION_MUTEX, true, false);
              if (Mutex == IntPtr.Zero) Err = 327739;
              else
              {
                // The connect call runs while holding the named connection mutex, serialized with
                // the other SDK connect and disconnect paths that hold the same mutex.
                wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);

                UInt32 ConHdl = 0U;
                Err = wclDecodeBlueSoleilError((Int32)Btsdk_ConnectAppExtSPPService(Handle, ref Data, ref ConHdl));

                if (Err == 0)
                {
                  Number = Data.com_index;

                  // FComs grows by one entry per created port so HalDestroyComPort can later map
                  // the COM number back to the connection handle.
                  if (FComs == null) FComs = new wclBlueSoleilVirtualCom[1];
                  else Array.Resize(ref FComs, FComs.Length + 1);

                  Int32 Index = FComs.Length - 1;
                  // Only the low byte of the number is stored, so a port number of 300 is recorded
                  // as 44.
                  FComs[Index].Number = (byte)(Number & 0xff);
                  FComs[Index].ConHdl = ConHdl;
                }

                wclWinAPI.ReleaseMutex(Mutex);
                wclWinAPI.CloseHandle(Mutex);
              }
            }
          }
        }

        return Err;
      }

      protected override Int32 HalDestroyComPort(UInt16 Number)
      {
        UInt32 ConHdl = 0U;

        // Index is the last valid slot, or -1 when nothing is tracked, which skips the loop.
        Int32 Index = -1;
        if (FComs != null) Index = FComs.Length - 1;

        for (Int32 i = 0; i <= Index; i++)
          if (FComs[i].Number == Number)
          {
            ConHdl = FComs[i].ConHdl;

            // The match is removed by moving the last entry into its slot and shrinking by one.
            // For example, with [A,B,C] and a match on A, the array becomes [C,B].
            if (i < Index) FComs[i] = FComs[Index];
            if (Index == 0)
            {
              FComs = null;
              break;
            }

            Array.Resize(ref FComs, Index);
            break;
          }

        // A zero handle means no tracked port had this number, so nothing is disconnected.
        if (ConHdl == 0)
          return 327788;

        Btsdk_Disconnect(ConHdl);
        return 0;
      }

      protected override Int32 HalEnumComPorts(out wclVirtualComPort[] ComPorts)
      {
        ComPorts = null;

        Int64[] Addresses;
        // Each paired device is checked in turn. A device whose handle or shortcut lookup fails is
        // skipped silently, and the result is that of EnumPairedDevices.
        Int32 Res = EnumPairedDevices(out Addresses);
        if ((Res == 0) && (Addresses != null))
        {
          foreach (Int64 Address in Addresses)
          {
            UInt32 Hdl = GetDeviceHandle(Address);
            if (Hdl != 0)
            {
              // The first call, made with no buffer, returns how many shortcut handles exist. The
              // second call fills a buffer of that many 4-byte handles.
              UInt32 Count = Btsdk_GetShortCutByDeviceHandle(Hdl, 0x1101, IntPtr.Zero, 0);
              if (Count > 0)
              {
                IntPtr Data = wclHelpers.AllocHGlobal((Int32)Count * 4);
                if (Data != IntPtr.Zero)
                {
                  Count = Btsdk_GetShortCutByDeviceHandle(Hdl, 0x1101, Data, Count);
                  if (Count > 0)
                  {
                    for (UInt32 i = 0; i < Count; i++)
                    {
                      BtSdkShortCutPropertyStru Attr = new BtSdkShortCutPropertyStru();
                      Attr.shc_hdl = (UInt32)Marshal.ReadInt32(Data, (Int32)(i * 4));
                      Attr.dev_hdl = Hdl;
                      Attr.by_svc_hdl = 0;
                      Attr.by_dev_hdl = 1;
                      Attr.svc_class = 0x1101;
                      Attr.mask = 0x40;
                      // The first property query has no attribute buffer, so the SDK is expected
                      // to report BTSDK_ER_BUFFER_NOT_ENOUGH and fill in the needed length. The
                      // second query uses a buffer of that size.
                      if (Btsdk_GetShortCutProperty(ref Attr) == BTSDK_ER_BUFFER_NOT_ENOUGH)
                      {
                        // The block must be longer than 6 bytes because byte 5 is read as the COM
                        // number.
                        if (Attr.shc_attrib_len > 6)
                        {
                          IntPtr Buff = wclHelpers.AllocHGlobal(Attr.shc_attrib_len);
                          if (Buff != IntPtr.Zero)
                          {
                            Attr.pshc_attrib = Buff;
                            if (Btsdk_GetShortCutProperty(ref Attr) == 0)
                              if (Marshal.ReadInt32(Buff) == unchecked((Int32)0xFCFCFCFC))
                              {
                                Int32 Index = 0;
                                // The output array grows by one for each qualifying shortcut, so
                                // it stays null when none are found.
                                if (ComPorts == null) ComPorts = new wclVirtualComPort[1];
                                else
                                {
                                  Index = ComPorts.Length;
                                  Array.Resize(ref ComPorts, Index + 1);
                                }

                                ComPorts[Index].Address = Address;
                                ComPorts[Index].Service = wclUUIDs.SerialPortServiceClass_UUID;
                                ComPorts[Index].Number = Marshal.ReadByte(Buff, 5);
                                // Each port found here is reported as outgoing, with the serial
                                // port service UUID.
                                ComPorts[Index].Outgoing = true;
                              }

                            Marshal.FreeHGlobal(Buff);
                          }
                        }
                      }
                    }
                  }

                  Marshal.FreeHGlobal(Data);
                }
              }
            }
          }
        }
        return Res;
      }


      protected override Int32 HalInstallDevice(Int64 Address, Guid Service)
      {
        IntPtr Mutex = wclHelpers.CreateMutex(WCL_BLUESOLEIL_CONNECTION_MUTEX, true, false);
        if (Mutex == IntPtr.Zero) return 327739;

        // This default error is returned unchanged when the device handle cannot be resolved.
        Int32 Err = 327716;
        BtSdkUUIDStru Uuid = wclUuidToBsUuid(Service);

        wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);

        UInt32 Handle = GetDeviceHandle(Address);
        if (Handle != 0)
        {
          // HID devices need the remote device-identification record before connecting. Other
          // services connect directly by short service class.
          if (Service == wclUUIDs.HumanInterfaceDeviceServiceClass_UUID)
          {
            UInt32 Handle1;
            // Remote services are browsed first so the enumeration that follows has records to
            // return.
            if (Btsdk_BrowseRemoteServices(Handle, IntPtr.Zero, out Handle1) != 0)
              Err = 327734;
            else
            {
              UInt32 Enum = Btsdk_StartEnumRemoteService(Handle);
              if (Enum == 0)
                Err = 327734;
              else
              {
                BtSdk_SDAP_PNPINFO Info = new BtSdk_SDAP_PNPINFO();

                BtSdkRemoteServiceAttrStru Attr = new BtSdkRemoteServiceAttrStru();
                // Setting mask bit 2 requests the extended attributes that carry the vendor and
                // product fields copied below.
                Attr.mask = 2;

                Boolean HasInfo = false;

                UInt32 R = Btsdk_EnumRemoteService(Enum, ref Attr);
                while ((R != 0) && !HasInfo)
                {
                  // Every returned extension block is freed and the pointer is cleared, even for
                  // records that do not match, so the next enumeration call starts with no stale
                  // pointer.
                  if (Attr.ext_attributes != IntPtr.Zero)
                  {
                    if (Attr.service_class == 0x1200)
                    {
                      BtSdkRmtDISvcExtAttrStru ExtAttr = new BtSdkRmtDISvcExtAttrStru(Attr.ext_attributes);

                      Info.size = (UInt16)Marshal.SizeOf(typeof(BtSdk_SDAP_PNPINFO));
                      Info.product_id = ExtAttr.product_id;
                      Info.mask = ExtAttr.mask;
                      Info.spec_id = ExtAttr.spec_id;
                      Info.svc_hdl = 0;
                      Info.vendor_id = ExtAttr.vendor_id;
                      Info.vendor_id_src = ExtAttr.vendor_id_source;
                      Info.version_value = ExtAttr.version;

                      HasInfo = true;
                    }

                    Btsdk_FreeMemory(Attr.ext_attributes);
                    Attr.ext_attributes = IntPtr.Zero;
                  }

                  // The loop stops on the first 0x1200 record or when the enumerator returns 0.
                  if (!HasInfo) R = Btsdk_EnumRemoteService(Enum, ref Attr);
                }
                Btsdk_EndEnumRemoteService(Enum);

                // Without identification data the HID connect is not attempted.
                if (!HasInfo) Err = 327734;
                else
                {
                  UInt32 ConHdl;
                  Err = wclDecodeBlueSoleilError(Btsdk_ConnectEx(Handle, (UInt16)0x1124, ref Info, out ConHdl));
                }
              }
            }
          }
          else
          {
            UInt32 ConHdl;
            // The service class is the low 16 bits of the UUID's Data1; for example, Data1
            // 0x00001101 gives 0x1101.
            Err = wclDecodeBlueSoleilError(Btsdk_ConnectEx(Handle, wclHelpers.LoWord(Uuid.Data1), 0U, out ConHdl));
          }
        }

        wclWinAPI.ReleaseMutex(Mutex);
        wclWinAPI.CloseHandle(Mutex);

        return Err;
      }

      protected override Int32 HalUninstallDevice(Int64 Address, Guid Service)
      {
        IntPtr Mutex = wclHelpers.CreateMutex(WCL_BLUESOLEIL_CONNECTION_MUTEX, true, false);
        if (Mutex == IntPtr.Zero) return 327739;

        // This default error is returned when no open connection matches the address and service.
        Int32 Err = 327820;

        wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);

        UInt32 Enum = Btsdk_StartEnumConnection();
        if (Enum == 0) Err = 327821;
        else
        {
          BtSdkConnectionPropertyStru Property = new BtSdkConnectionPropertyStru();
          Byte[] Remote = new Byte[6];

          BtSdkUUIDStru Uuid = wclUuidToBsUuid(Service);

          UInt32 ConHdl = 0;
          do
          {
            // Each connection is checked by remote address and by service class equal to the full
            // Data1 of the UUID. The loop ends at the first match or when the enumerator returns
            // 0.
            ConHdl = Btsdk_EnumConnection(Enum, ref Property);
            if (ConHdl != 0)
            {
              Int32 Ptx = Btsdk_GetRemoteDeviceAddress(Property.device_handle, Remote);
              if ((Ptx == 0) && (wclBtAddrToAddr(Remote) == Address) &&
                  (Property.service_class == Uuid.Data1))
              {
                // HID connections are removed by unplugging the device by address; others are
                // closed by their connection handle.
                if (Service == wclUUIDs.HumanInterfaceDeviceServiceClass_UUID)
                  Ptx = (Int32)Btsdk_Hid_ClntUnPluggedDev(Remote);
                else Ptx = Btsdk_Disconnect(ConHdl);

                if (Ptx != 0)
                {
                  Err = 327819;
                  break;
                }

                Err = 0;
                break;
              }
            }
          } while (ConHdl != 0);

          Btsdk_EndEnumConnection(Enum);
        }

        wclWinAPI.ReleaseMutex(Mutex);
        wclWinAPI.CloseHandle(Mutex);

        return Err;
      }


      protected override Int32 HalSetLeScanParams(UInt16 Interval, UInt16 Window)
      {
        // LE scan and advertising parameters are not supported here. Every setter and getter
        // returns the same code, and getters zero their out values.
        return 331871;
      }

      protected override Int32 HalGetLeScanParams(out UInt16 Interval, out UInt16 Window)
      {
        Interval = 0;
        Window = 0;

        return 331871;
      }

      protected override Int32 HalResetLeScanParams()
      {
        return 331871;
      }

      protected override Int32 HalSetLeAdvParams(UInt16 Interval)
      {
        return 331871;
      }

      protected override Int32 HalGetLeAdvParams(out UInt16 Interval)
      {
        Interval = 0;

        return 331871;
      }

      protected override Int32 HalResetLeAdvParams()
      {
        return 331871;
      }


      protected override soldeTixApi HalGetApi()
      {
        return soldeTixApi.baBlueSoleil;
      }

      protected override String HalGetApiName()
      {
        return WCL_BLUESOLEIL_API_NAME;
      }

      protected override Boolean HalGetAvailable()
      {
        // The radio counts as available only when the SDK is initialized, Bluetooth is ready and
        // hardware is present, each reporting 1.
        return
          (Btsdk_IsSDKInitialized() == 1) &&
          (Btsdk_IsBluetoothReady() == 1) &&
          (Btsdk_IsBluetoothHardwareExisted() == 1);
      }

      protected override Boolean HalGetPlugged()
      {
        // Only hardware presence is checked, so a radio can be plugged but not available.
        return Btsdk_IsBluetoothHardwareExisted() == 1;
      }

      public wclBlueSoleilRadio(soldeTixManager Manager) : base(Manager)
      {
        // Every handle, thread, callback and port list starts empty; the code elsewhere in this
        // file treats zero or null as nothing allocated.
        FInitThread = null;
        FInitEvent = IntPtr.Zero;
        FInitResult = 0;
        FTerminateEvent = IntPtr.Zero;

        FPairThread = null;

        FComs = null;

        FStatusCb = null;
        FInquiryResultCb = null;
        FInqueryCompleteCb = null;
        FIoCapabilityRequestCb = null;
        FPinRequestCb = null;
        FUserConfirmationRequestCb = null;
        FPasskeyRequestCb = null;
        FPasskeyNotificationCb = null;
        FOobDataRequestCb = null;
        FAutheticationCompleteCb = null;
        FConnectionEventCb = null;
        FDisconnectionCompleteEventCb = null;
      }

      /// <summary>
      /// Static, so the values are shared by every radio instance, and both start at IntPtr.Zero.
      /// </summary>
      private static IntPtr wclBlueSoleilDll = IntPtr.Zero;
      private static IntPtr wclBlueSoleilOldDll = IntPtr.Zero;
    }


    private unsafe class wclBlueSoleilRfCommClientConnection : wclRfCommClientConnection
    {
      /// <summary>
      /// INVALID_HANDLE_VALUE rather than zero marks a closed port, because that is what CreateFile
      /// returns on failure.
      /// </summary>
      private IntPtr FComPort;
      private UInt32 FConHdl;
      private IntPtr FDiscEvent;
      private IntPtr FOverEvent;

      /// <summary>
      /// Runs the receive loop until the caller's Event is signaled, the disconnect event fires, or
      /// a read fails. Each exit except a signal seen by the initial poll reports NotifyClosed with
      /// the reason.
      /// </summary>
      protected override Int32 HalCommunicate(IntPtr Event)
      {
        IntPtr[] Events = new IntPtr[3];
        Events[0] = Event;
        Events[1] = FDiscEvent;
        Events[2] = FOverEvent;

        wclWinAPI.OVERLAPPED Ovr;
        Ovr = default(wclWinAPI.OVERLAPPED);

        Ovr.hEvent = FOverEvent;

        // One unmanaged OVERLAPPED bound to FOverEvent is copied once and reused for every read,
        // then freed when the loop ends.
        IntPtr lpOvr = wclHelpers.AllocHGlobal(Marshal.SizeOf(Ovr));
        if (lpOvr == IntPtr.Zero) NotifyClosed(wclErrors.WCL_E_OUT_OF_MEMORY);
        else
        {
          Marshal.StructureToPtr(Ovr, lpOvr, false);

          Boolean Exit = false;
          while (!Exit)
          {
            // A zero-timeout poll of the first two handles only: index 0 is the caller's stop
            // event (leave quietly), and index 1 is the disconnect event (report closed).
            UInt32 Res = wclWinAPI.WaitForMultipleObjects(2, Events, false, 0);
            if (Res == 0) break;
            if (Res == 1)
            {
              NotifyClosed(196613);
              break;
            }

            UInt32 BuffSize;
            Int32 Err = GetReadBufferSize(out BuffSize);
            if (Err != 0) Exit = true;
            else
            {
              // A reported size of 0 falls back to a 1024-byte buffer.
              if (BuffSize == 0) BuffSize = 1024;

              IntPtr Buff = wclHelpers.AllocHGlobal((Int32)BuffSize);
              if (Buff == IntPtr.Zero)
              {
                Err = wclErrors.WCL_E_OUT_OF_MEMORY;
                Exit = true;
              }
              else
              {
                UInt32 Bytes = 0U;

                if (!wclWinAPI.ReadFile(FComPort, Buff, BuffSize, out Bytes, lpOvr))
                {
                  // ERROR_IO_PENDING means the read is running in the background; any other
                  // failure ends the loop.
                  if (Marshal.GetLastWin32Error() != wclWinAPI.ERROR_IO_PENDING)
                  {
                    Err = 196616;
                    Exit = true;
                  }
                  else
                  {
                    // The wait now includes the overlapped event, so a read completing (index 2)
                    // is distinguished from stop (0) and disconnect (1).
                    Res = wclWinAPI.WaitForMultipleObjects(3, Events, false, wclWinAPI.INFINITE);
                    switch (Res)
                    {
                      case 0:
                        Exit = true;
                        break;

                      case 1:
                        Err = 196613;
                        Exit = true;
                        break;

                      case 2:
                        wclWinAPI.GetOverlappedResult(FComPort, lpOvr, out Bytes, false);
                        break;
                    }

                    // Before the buffer is freed, a cancelled read must be cancelled and waited
                    // for with a blocking GetOverlappedResult, so the driver no longer writes into
                    // it.
                    if (Exit)
                    {
                      wclWinAPI.CancelIo(FComPort);
                      wclWinAPI.GetOverlappedResult(FComPort, lpOvr, out Bytes, true);
                    }
                  }
                }

                // A read that completes with zero bytes is treated as the connection closing.
                if ((!Exit) && (Bytes == 0U))
                {
                  Err = 196613;
                  Exit = true;
                }

                if (!Exit)
                {
                  // Received bytes are copied into a managed array of exactly the read length
                  // before NotifyDataReceived.
                  Byte[] Data = new Byte[Bytes];
                  Marshal.Copy(Buff, Data, 0, (Int32)Bytes);
                  NotifyDataReceived(Data);
                }

                Marshal.FreeHGlobal(Buff);
              }
            }

            if (Exit) NotifyClosed(Err);
          }

          Marshal.FreeHGlobal(lpOvr);
        }

        return 0;
      }

      protected override Int32 HalConnect(IntPtr Event)
      {
        UInt32 Handle = ((wclBlueSoleilRadio)Radio).GetDeviceHandle(Address);
        if (Handle == 0) return 327716;

        // A channel of 0 means the caller gave none, so the first remote service whose UUID
        // matches is used instead.
        Byte RfChannel = Channel;
        if (RfChannel == 0)
        {
          soldeTixService[] Services;
          if ((Radio.EnumRemoteServices(Address, Service, out Services) == 0) && (Services != null))
            for (Int32 i = 0; i < Services.Length; i++)
              if (Services[i].Uuid == Service)
              {
                RfChannel = Services[i].Channel;
                break;
              }
        }

        if (RfChannel == 0) return 327734;

        BtSdkAppExtSPPAttrStru Data = new BtSdkAppExtSPPAttrStru();
        Data.size = (UInt32)Marshal.SizeOf(Data);
        Data.service_class_128 = wclUuidToBsUuid(Service);
        Data.rf_svr_chnl = RfChannel;
        Data.com_index = Btsdk_GetAvailableExtSPPCOMPort(0);
        if (Data.com_index == 0) return 327755;

        IntPtr Mutex = wclHelpers.CreateMutex(WCL_BLUESOLEIL_CONNECTION_MUTEX, true, false);
        if (Mutex == IntPtr.Zero) return 327739;

        wclWinAPI.WaitForSingleObject(Mutex, wclWinAPI.INFINITE);
        // FConHdl is filled directly by the SDK, so it is already set when the unwinding below
        // needs to disconnect it.
        Int32 Err = wclDecodeBlueSoleilError((Int32)Btsdk_ConnectAppExtSPPService(Handle, ref Data, ref FConHdl));
        if (Err == 0)
        {
          // A manual-reset, unnamed event that HalCommunicate binds to its overlapped reads.
          FOverEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
          if (FOverEvent == IntPtr.Zero) Err = 327740;
          else
          {
            // The disconnect event's name ends with the decimal connection handle; for example,
            // handle 5 appends "5". HalCommunicate treats its signal as the remote side going
            // away.
            String DiscEvent = WCL_BLUESOLEIL_DISCONNECT_CLIENT_EVENT + FConHdl.ToString();
            FDiscEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, DiscEvent);
            if (FDiscEvent == IntPtr.Zero) Err = 327741;
            else
            {
              // The \\.\ prefix lets CreateFile open COM ports numbered above 9, such as
              // \\.\COM12.
              String ComName = @"\\.\COM" + Data.com_index.ToString();
              FComPort = wclWinAPI.CreateFile(ComName,
                wclWinAPI.GENERIC_READ | wclWinAPI.GENERIC_WRITE, 0U, IntPtr.Zero,
                wclWinAPI.OPEN_EXISTING, wclWinAPI.FILE_FLAG_OVERLAPPED, IntPtr.Zero);

              if (FComPort == wclWinAPI.INVALID_HANDLE_VALUE) Err = 327756;
              else
              {
                // If the caller signaled its stop event during connecting, the connect is
                // abandoned and everything created so far is closed.
                if (wclWinAPI.WaitForSingleObject(Event, 0) == wclWinAPI.WAIT_OBJECT_0)
                  Err = 196613;

                // Resources are released in reverse order of creation, each block cleaning up only
                // what it made, and the SDK connection is dropped last.
                if (Err != 0)
                {
                  wclWinAPI.CloseHandle(FComPort);
                  FComPort = wclWinAPI.INVALID_HANDLE_VALUE;
                }
              }

              if (Err != 0)
              {
                wclWinAPI.CloseHandle(FDiscEvent);
                FDiscEvent = IntPtr.Zero;
              }
            }

            if (Err != 0)
            {
              wclWinAPI.CloseHandle(FOverEvent);
              FOverEvent = IntPtr.Zero;
            }
          }

          if (Err != 0)
          {
            Btsdk_Disconnect(FConHdl);
            FConHdl = 0U;
          }
        }

        wclWinAPI.ReleaseMutex(Mutex);
        wclWinAPI.CloseHandle(Mutex);

        return Err;
      }

      protected override Int32 HalDisconnect()
      {
        // Each resource is released only if set and then reset to its empty value, so calling this
        // again does nothing.
        if (FComPort != wclWinAPI.INVALID_HANDLE_VALUE)
        {
          wclWinAPI.CloseHandle(FComPort);
          FComPort = wclWinAPI.INVALID_HANDLE_VALUE;
        }

        if (FConHdl != 0U)
        {
          Btsdk_Disconnect(FConHdl);
          FConHdl = 0U;
        }

        if (FOverEvent != IntPtr.Zero)
        {
          wclWinAPI.CloseHandle(FOverEvent);
          FOverEvent = IntPtr.Zero;
        }

        if (FDiscEvent != IntPtr.Zero)
        {
          wclWinAPI.CloseHandle(FDiscEvent);
          FDiscEvent = IntPtr.Zero;
        }

        return 0;
      }

      protected override Int32 HalWrite(Byte[] Data, out UInt32 Written)
      {
        return wclBlueSoleilWrite(FComPort, Data, out Written);
      }

      protected override Int32 HalGetReadBufferSize(out UInt32 Size)
      {
        Size = 0U;

        wclWinAPI.COMMPROP Prop;
        Prop = default(wclWinAPI.COMMPROP);

        // The maximum receive queue is preferred; when the driver reports 0 there, the current
        // queue size is used.
        if (wclWinAPI.GetCommProperties(FComPort, ref Prop))
        {
          Size = Prop.dwMaxRxQueue;
          if (Size == 0U)
            Size = Prop.dwCurrentRxQueue;

          return 0;
        }

        return 327724;
      }

      protected override Int32 HalSetReadBufferSize(UInt32 Size)
      {
        UInt32 WriteBufferSize = 0U;
        // SetupComm sets both queue sizes at once, so the current write size is read and passed
        // back unchanged.
        Int32 Err = GetWriteBufferSize(out WriteBufferSize);
        if (Err == 0)
        {
          if (wclWinAPI.SetupComm(FComPort, Size, WriteBufferSize)) Err = 0;
          else Err = 327726;
        }

        return Err;
      }

      protected override Int32 HalGetWriteBufferSize(out UInt32 Size)
      {
        Size = 0U;

        wclWinAPI.COMMPROP Prop;
        Prop = default(wclWinAPI.COMMPROP);

        // Mirrors the read-side logic using the transmit queue fields.
        if (wclWinAPI.GetCommProperties(FComPort, ref Prop))
        {
          Size = Prop.dwMaxTxQueue;
          if (Size == 0U)
            Size = Prop.dwCurrentTxQueue;

          return 0;
        }

        return 327725;
      }

      protected override Int32 HalSetWriteBufferSize(UInt32 Size)
      {
        UInt32 ReadBufferSize = 0U;
        // The current read size is kept so that only the write queue changes.
        Int32 Err = GetReadBufferSize(out ReadBufferSize);

        if (Err == 0)
        {
          if (wclWinAPI.SetupComm(FComPort, ReadBufferSize, Size)) Err = 0;
          else Err = 327727;
        }

        return Err;
      }


      public wclBlueSoleilRfCommClientConnection(soldeTixRadio Radio) : base(Radio)
      {
        // These empty values match the checks in HalDisconnect, so disconnecting an unconnected
        // instance releases nothing.
        FComPort = wclWinAPI.INVALID_HANDLE_VALUE;
        FConHdl = 0U;
        FDiscEvent = IntPtr.Zero;
        FOverEvent = IntPtr.Zero;
      }
    }

    private unsafe partial class wclBlueSoleilRfCommServerClientConnection : wclRfCommServerClientConnection
    {
      private UInt32 FConHdl;
      private IntPtr FDiscEvent;
      private IntPtr FComPort;

      protected override Int32 HalAccept()
      {
        // The connection handle, disconnect event and COM port are taken from the accept
        // parameters rather than created here. The remote address is then resolved from the
        // connection's device handle.
        wclBlueSoleilServerClientConnectionParams Params = (wclBlueSoleilServerClientConnectionParams)this.Params;

        FConHdl = Params.ConHdl;
        FDiscEvent = Params.DiscEvent;
        FComPort = Params.ComPort;

        BtSdkConnectionPropertyStru Property = new BtSdkConnectionPropertyStru();
        Int32 Err = wclDecodeBlueSoleilError(Btsdk_GetConnectionProperty(FConHdl, ref Property));
        if (Err == 0)
        {
          Byte[] Remote = new Byte[6];
          Err = wclDecodeBlueSoleilError(Btsdk_GetRemoteDeviceAddress(Property.device_handle, Remote));
          if (Err == 0) SetAddress(wclBtAddrToAddr(Remote));
        }

        return Err;
      }

      protected override Int32 HalCommunicate(IntPtr Event)
      {
        IntPtr[] Events = new IntPtr[3];
        Events[0] = Event;
        Events[1] = FDiscEvent;

        // Unlike the client, which creates its overlapped event in HalConnect, this connection
        // creates that event per call and closes it when the loop ends.
        Events[2] = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
        if (Events[2] == IntPtr.Zero) NotifyClosed(327740);
        else
        {
          wclWinAPI.OVERLAPPED Ovr;
          Ovr = default(wclWinAPI.OVERLAPPED);

          Ovr.hEvent = Events[2];

          IntPtr lpOvr = wclHelpers.AllocHGlobal(Marshal.SizeOf(Ovr));
          if (lpOvr == IntPtr.Zero) NotifyClosed(wclErrors.WCL_E_OUT_OF_MEMORY);
          else
          {
            Marshal.StructureToPtr(Ovr, lpOvr, false);

            Boolean Exit = false;
            while (!Exit)
            {
              // Same poll as the client: index 0 stops quietly, and index 1 reports the
              // disconnect.
              UInt32 Res = wclWinAPI.WaitForMultipleObjects(2, Events, false, 0);
              if (Res == 0) break;
              if (Res == 1)
              {
                NotifyClosed(196613);
                break;
              }

              UInt32 BuffSize = 0U;
              Int32 Err = GetReadBufferSize(out BuffSize);
              if (Err != 0) Exit = true;
              else
              {
                if (BuffSize == 0) BuffSize = 1024;

                IntPtr Buff = wclHelpers.AllocHGlobal((Int32)BuffSize);
                if (Buff == IntPtr.Zero)
                {
                  Err = wclErrors.WCL_E_OUT_OF_MEMORY;
                  Exit = true;
                }
                else
                {
                  UInt32 Bytes = 0U;

                  // Read, pending-wait, cancel and zero-byte handling follow the client loop
                  // exactly.
                  if (!wclWinAPI.ReadFile(FComPort, Buff, BuffSize, out Bytes, lpOvr))
                  {
                    if (Marshal.GetLastWin32Error() != wclWinAPI.ERROR_IO_PENDING)
                    {
                      Err = 196616;
                      Exit = true;
                    }
                    else
                    {
                      Res = wclWinAPI.WaitForMultipleObjects(3, Events, false, wclWinAPI.INFINITE);
                      switch (Res)
                      {
                        case 0:
                          Exit = true;
                          break;

                        case 1:
                          Err = 196613;
                          Exit = true;
                          break;

                        case 2:
                          wclWinAPI.GetOverlappedResult(FComPort, lpOvr, out Bytes, false);
                          break;
                      }

                      if (Exit)
                      {
                        wclWinAPI.CancelIo(FComPort);
                        wclWinAPI.GetOverlappedResult(FComPort, lpOvr, out Bytes, true);
                      }
                    }
                  }

                  if ((!Exit) && (Bytes == 0U))
                  {
                    Err = 196613;
                    Exit = true;
                  }

                  if (!Exit)
                  {
                    Byte[] Data = new Byte[Bytes];
                    Marshal.Copy(Buff, Data, 0, (Int32)Bytes);
                    NotifyDataReceived(Data);
                  }

                  Marshal.FreeHGlobal(Buff);
                }
              }

              if (Exit) NotifyClosed(Err);
            }

            Marshal.FreeHGlobal(lpOvr);
          }

          wclWinAPI.CloseHandle(Events[2]);
        }

        return 0;
      }

      protected override Int32 HalDisconnect()
      {
        // Only the SDK connection is dropped; the COM port and disconnect event taken from the
        // accept parameters are not closed here.
        if (FConHdl != 0U) Btsdk_Disconnect(FConHdl);
        return 0;
      }

      protected override Int32 HalWrite(Byte[] Data, out UInt32 Written)
      {
        return wclBlueSoleilWrite(FComPort, Data, out Written);
      }

      protected override Int32 HalGetReadBufferSize(out UInt32 Size)
      {
        Size = 0U;

        wclWinAPI.COMMPROP Prop;
        Prop = default(wclWinAPI.COMMPROP);

        // Prefers the maximum receive queue, and falls back to the current size when the maximum
        // is 0.
        if (wclWinAPI.GetCommProperties(FComPort, ref Prop))
        {
          Size = Prop.dwMaxRxQueue;
          if (Size == 0U)
            Size = Prop.dwCurrentRxQueue;

          return 0;
        }

        return 327724;
      }

      protected override Int32 HalSetReadBufferSize(UInt32 Size)
      {
        UInt32 WriteBufferSize = 0U;
        // The existing write size is preserved because SetupComm always sets both queues.
        Int32 Err = GetWriteBufferSize(out WriteBufferSize);
        if (Err == 0)
        {
          if (wclWinAPI.SetupComm(FComPort, Size, WriteBufferSize)) Err = 0;
          else Err = 327726;
        }

        return Err;
      }
    }
  }
}
