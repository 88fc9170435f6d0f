/*
 * Runs the radio's hidden message window and the worker threads that talk to the Bluetooth stack
 * through it. ThreadProc creates the window, opens the stack API, registers two window message ids
 * (FStatusMsg, FCommonMsg) and subscribes to status events. It then signals FThreadEvent and pumps
 * messages until WM_QUIT. WndProc routes status messages to hardware-availability tracking. It
 * routes FCommonMsg by the tag in lParam to discovery handling or to the events that
 * PairThreadProc and SdpThreadProc block on. Those workers pass FWnd, FCommonMsg and a tag to
 * asynchronous stack calls, wait, then read the final status from unmanaged memory. Helpers parse
 * SDP results, enumerate COM ports and probe device presence through SetupAPI.
 */
using System;
using soldeTix;
using wclCommon;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;


namespace soldeTix
{
  internal static partial class wclToshiba
  {
    // wclToshibaRadio
    private partial class wclToshibaRadio : soldeTixRadio
    {
      /// <summary>
      /// Sets FError at each failing step and undoes the earlier steps in reverse order.
      /// FThreadEvent is signalled on both paths, after FError holds its final value. Only on
      /// success does this thread stay in the message loop.
      /// </summary>
      private void ThreadProc()
      {
        // The window is created on this thread because its messages are pumped only by the
        // GetMessage loop below.
        FWnd = wclUser32.wclCreateWindow("WindowForToshiba");

        if (FWnd == IntPtr.Zero)
          FError = 0x00050050;
        else
        {
          try
          {
            // Wrapping the handle lets this object receive window messages through OnMessage; a
            // failure here reports the same code as a failed window creation.
            FWndClass = new wclToshibaWnd(FWnd);
          }
          catch
          {
            FError = 0x00050050;
          }

          if (FError == 0)
          {
            FWndClass.OnMessage += WndProc;

            // The application id carries the process id as eight hex digits, e.g. process 1234
            // gives "WCL_TOSHIBA_APP_000004D2".
            string id = "WCL_TOSHIBA_APP_" + Process.GetCurrentProcess().Id.ToString("X8");

            int stackErr;
            // When the call returns false, stackErr holds the stack's code and
            // wclDecodeToshibaError turns it into FError.
            bool res = BtOpenAPI(FWnd, id, out stackErr);
            if (!res)
              FError = wclDecodeToshibaError(stackErr);
            else
            {
              // Both message ids must exist before BtNotifyEvent, which is given FStatusMsg as the
              // message to post for status changes.
              FError = RegisterMessages();
              if (FError == 0)
              {
                // ProcessWMDestroy reverses this subscription by calling BtNotifyEvent with a mask
                // of 0.
                res = BtNotifyEvent(0x40000000, out stackErr, FWnd,
                  FStatusMsg);
                if (!res)
                  FError = wclDecodeToshibaError(stackErr);
                else
                {
                  // try to set simple pairing mode
                  BtSetSimplePairingMode(true, out stackErr);
                  if (FError != 0)
                    BtNotifyEvent(0, out stackErr, FWnd, FStatusMsg);
                }
                // Each undo step runs only when its matching setup step had succeeded: messages,
                // then API, then window handler, then window.
                if (FError != 0)
                  UnregisterMessages();
              }

              if (FError != 0)
                BtCloseAPI(out stackErr);
            }

            if (FError != 0)
            {
              FWndClass.OnMessage -= WndProc;
              FWndClass.ReleaseHandle();
              FWndClass = null;
            }
          }

          if (FError != 0)
          {
            wclUser32.wclDestroyWindow(FWnd);
            FWnd = IntPtr.Zero;
          }
        }

        wclWinAPI.SetEvent(FThreadEvent);

        if (FError == 0)
        {
          // GetMessage returns false on WM_QUIT, which ProcessWMDestroy posts, so the loop ends
          // once the window is destroyed.
          while (wclUser32.GetMessage(out wclUser32.MSG Msg, IntPtr.Zero, 0, 0))
          {
            wclUser32.TranslateMessage(ref Msg);
            wclUser32.DispatchMessage(ref Msg);
          }

          UnregisterMessages();
        }
      }

      /// <summary>
      /// Returns true for every message it consumes and false for anything else.
      /// </summary>
      private bool WndProc(uint uMsg, IntPtr wParam, IntPtr lParam)
      {
        switch (uMsg)
        {
          // WM_DESTROY
          case 0x0002:
          {
            ProcessWMDestroy();
            return true;
          }
          // WM_CLOSE
          case 0x0010:
          {
            // Destroying the window leads to WM_DESTROY, so ProcessWMDestroy runs and ends the
            // message loop.
            wclUser32.wclDestroyWindow(FWnd);
            return true;
          }
        }

        // FStatusMsg and FCommonMsg are registered at run time, so they cannot be switch cases and
        // are compared here instead.
        if (uMsg == FStatusMsg)
        {
          ProcessStatusMessage(wParam, lParam);
          return true;
        }

        if (uMsg == FCommonMsg)
        {
          // lParam carries the tag passed as an IntPtr to the stack call: 2 from BtConnect, 3 from
          // BtConnectSDP, 4 from BtServiceSearchAttribute2. Tag 1 goes to discovery handling.
          int nMsg = lParam.ToInt32();
          switch (nMsg)
          {
            case 1:
              ProcessDiscoveringMessage(wParam);
              return true;
            case 2:
              {
                // Only the end notification releases the waiting pairing thread; other
                // notifications with this tag are consumed and ignored.
                if (wParam.ToInt32() == TOSBTAPI_NM_CONNECT_END)
                  wclWinAPI.SetEvent(FPairThreadEvent);
                return true;
              }
            case 3:
              {
                if (wParam.ToInt32() == TOSBTAPI_NM_CONNECTSDP_END)
                  wclWinAPI.SetEvent(FSdpEvent);
                return true;
              }
            case 4:
              {
                // Tags 3 and 4 share FSdpEvent because SdpThreadProc waits for the connect and
                // then for the search, one after the other.
                if (wParam.ToInt32() == TOSBTAPI_NM_SSA_END)
                  wclWinAPI.SetEvent(FSdpEvent);
                return true;
              }
          }
        }
        return false;                                                
      }

      /// <summary>
      /// Handles three codes: one starts a session, one delivers a batch of found devices and one
      /// ends the session. The batch and end codes do nothing unless FDiscovering is set, and any
      /// other code is ignored.
      /// </summary>
      private void ProcessDiscoveringMessage(IntPtr wParam)
      {
        int param = wParam.ToInt32();
        switch(param)
        {
          case 0x00600001:
            FDiscovering = true;
            break;
          case 0x00600080:
            {
              if (FDiscovering && FDevList != IntPtr.Zero)
              {
                // FDevList is an unmanaged cell holding a pointer to the stack's device list, so
                // the list address is read out of it first.
                IntPtr devListAddr = Marshal.ReadIntPtr(FDevList);
                if (devListAddr != IntPtr.Zero)
                {
                  BTDEVINFOLIST devList = new BTDEVINFOLIST(devListAddr);
                  if (devList.dwDevListNum > 0)
                    // iterate through the list
                    for (uint i = 0; i < devList.dwDevListNum; i++)
                    {
                      BTDEVINFO devInfo = devList.DevInfo[i];
                      wclCommon.wclMessage msg = new soldeTixDeviceFoundMessage(soldeTixApi.baToshiba,
                        wclConvertAddress(devInfo.BdAddr));
                      // One device-found message is posted per entry, in list order; addresses
                      // repeated across batches are not filtered.
                      Receiver.Post(msg, false);

                      msg.Release();
                    }
                }

                // After this FDevList is zero, so later batch codes skip this block until FDevList
                // is set again.
                ClearDevList();
              }
            }
            break;
          case 0x006000FF:
            {
              if (FDiscovering)
              {
                FDiscovering = false;
                ClearDevList();

                // FDiscoveringStatus is separate memory from the device list, so it is still
                // readable after ClearDevList; its 32-bit stack code becomes the completion error.
                int result = Marshal.ReadInt32(FDiscoveringStatus);
                wclCommon.wclMessage msg =
                  new soldeTixDiscoveringCompletedMessage(soldeTixApi.baToshiba,
                    wclDecodeToshibaError(result));
                Receiver.Post(msg, false);

                msg.Release();
              }
            }
            break;
        }
      }

      /// <summary>
      /// Acts only when wParam has any of the bits 0x10100000 set. A nonzero lParam reports the
      /// hardware as present, and that report is confirmed with BtGetLocalInfo2 before it is
      /// believed.
      /// </summary>
      private void ProcessStatusMessage(IntPtr wParam, IntPtr lParam)
      {
        int param = wParam.ToInt32();
        if ((param & 0x10100000) != 0)
        {
          bool available = lParam != IntPtr.Zero;
          if (available != FHwAvailable)
          {
            if (available)
            {
              BTLOCALDEVINFO2 localInfo;
              int stackError;
              // Example: the stack reports presence while FHwAvailable is false, but
              // BtGetLocalInfo2 fails. available becomes false again, matches FHwAvailable, and no
              // message is posted.
              available = BtGetLocalInfo2(out localInfo,
                out stackError);         
            }
            else
            {
              // release the pairing thread waiting for a completion
              // notification that can no longer arrive
              if (FPairThread != null && FPairThreadEvent != IntPtr.Zero)
                wclWinAPI.SetEvent(FPairThreadEvent);
              // The event was set just above, so a pairing thread blocked in its wait can return
              // and this Join can complete.
              ClosePairingThreadHandle();
            }
          }

          // Checked again because the confirmation may have reversed the report; a status message
          // is posted only on an actual change.
          if (available != FHwAvailable)
          {
            FHwAvailable = available;
            wclCommon.wclMessage msg = new soldeTixStatusChangedMessage(soldeTixApi.baToshiba);
            Receiver.Post(msg, false);

            msg.Release();
          }
        }
      }

      /// <summary>
      /// Unsubscribes, closes the API and detaches the handler, reversing ThreadProc's setup.
      /// PostQuitMessage then ends the loop, after which ThreadProc clears the message ids.
      /// </summary>
      private void ProcessWMDestroy()
      {
        int stackError;
        BtNotifyEvent(0, out stackError, FWnd,
          FStatusMsg);
        BtCloseAPI(out stackError);

        FWndClass.OnMessage -= WndProc;
        FWndClass.ReleaseHandle();
        FWndClass = null;

        FWnd = IntPtr.Zero;                             
        wclUser32.PostQuitMessage(0);
      }

      /// <summary>
      /// Reads PairAddress, FLegacyPairing and FPin, then blocks on FPairThreadEvent. WndProc sets
      /// the event on the connect-end notification for tag 2, and ProcessStatusMessage sets it when
      /// the hardware goes away. An authentication-completed message carrying the error is posted
      /// on every path.
      /// </summary>
      private void PairThreadProc()
      {
        byte[] addr;
        wclConvertAddress(PairAddress, out addr);

        int error = 0;
        if (FLegacyPairing)
        {
          // we need set PIN first
          byte[] pin = System.Text.Encoding.ASCII.GetBytes(FPin);

          int stackError;
          // The length is FPin.Length, which equals the byte count because ASCII encodes one byte
          // per character.
          bool res = BtSetAutoReplyPinCode(addr, pin,
            (ushort)FPin.Length, out stackError);
          if (!res)
            error = wclDecodeToshibaError(stackError);
        }

        if (error == 0)
        {
          // The stack writes the connection handle (2 bytes) and the status (4 bytes)
          // asynchronously, so both buffers stay allocated until after the wait.
          IntPtr connHandle = wclHelpers.AllocHGlobal(2);
          if (connHandle == IntPtr.Zero)
            error = wclErrors.WCL_E_OUT_OF_MEMORY;
          else
          {
            IntPtr param = wclHelpers.AllocHGlobal(Marshal.SizeOf(
              typeof(BTCONFIG)));
            if (param == IntPtr.Zero)
              error = wclErrors.WCL_E_OUT_OF_MEMORY;
            else
            {
              IntPtr status = wclHelpers.AllocHGlobal(4);
              if (status == IntPtr.Zero)
                error = wclErrors.WCL_E_OUT_OF_MEMORY;
              else
              {
                // FWnd, FCommonMsg and tag 2 route the completion notification to WndProc case 2.
                bool res = BtConnect(addr, 3, IntPtr.Zero, connHandle, param,
                  1, status, FWnd, FCommonMsg, new IntPtr(2),
                  IntPtr.Zero, 0, IntPtr.Zero);
                if (!res)
                  error = wclDecodeToshibaError(Marshal.ReadInt32(status));
                else
                {
                  wclWinAPI.WaitForSingleObject(FPairThreadEvent, uint.MaxValue);
                  // The final status is read only after the wait, because the stack writes it when
                  // the operation ends.
                  error = wclDecodeToshibaError(Marshal.ReadInt32(status));
                }

                ushort connHandleInt = (ushort)Marshal.ReadInt16(connHandle);
                // The connection exists only to drive pairing, so it is closed on success; a
                // handle of 0 means there is nothing to close.
                if (error == 0 && connHandleInt != 0)
                {
                  int stackError;
                  BtDisconnect(connHandleInt, out stackError);
                }

                Marshal.FreeHGlobal(status);
              }
              Marshal.FreeHGlobal(param);
            }
            Marshal.FreeHGlobal(connHandle);
          }            
        }
        
        // Posted even when an allocation or the PIN setup failed, so a listener always gets a
        // completion.
        wclCommon.wclMessage msg = new soldeTixAuthenticationCompletedMessage(
          soldeTixApi.baToshiba, PairAddress, error);
        Receiver.Post(msg, false);
        msg.Release();

        // Clearing the auto-reply PIN and resetting the fields keeps a later pairing from reusing
        // this PIN.
        if (FLegacyPairing)
        {
          int stackError;
          BtClearAutoReplyPinCode(addr, out stackError);

          FLegacyPairing = false;
          FPin = "";
        }
      }

      /// <summary>
      /// Join blocks until PairThreadProc returns, so a thread still waiting on FPairThreadEvent
      /// needs that event set first, as ProcessStatusMessage does. The event handle is closed only
      /// when a thread existed.
      /// </summary>
      private void ClosePairingThreadHandle()
      {
        if (FPairThread != null)
        {
          FPairThread.Join();
          FPairThread = null;
          if (FPairThreadEvent != IntPtr.Zero)
          {
            wclWinAPI.CloseHandle(FPairThreadEvent);
            FPairThreadEvent = IntPtr.Zero;
          }
        }
      }

      /// <summary>
      /// Fills FSdpServices with one entry per analysed record. Each field gets a default and is
      /// overwritten only when its flag bit is set. An empty list returns early and leaves
      /// FSdpServices as it was.
      /// </summary>
      private void ParseSdp(IntPtr SdpPtr)
      {
        BTANALYZEDATTRLIST2 list =
          new BTANALYZEDATTRLIST2(SdpPtr);
        if (list.dwNum == 0)
          return;

        FSdpServices = new soldeTixService[list.dwNum];

        for (uint i = 0; i < list.dwNum; i++)
        {
          BTANALYZEDATTR2 attr = list.BtAnalyzedAttr[i];

          uint flags = attr.BtAnalyzedAttribute;

          FSdpServices[i].Handle = 0;
          if ((flags & 0x00000001) != 0)
            FSdpServices[i].Handle = attr.dwServiceRecordHandle;

          FSdpServices[i].Uuid = wclUUIDs.Bluetooth_Base_UUID;
          if ((flags & 0x00000002) != 0)
          {
            if (attr.pMemServiceClassIDList != IntPtr.Zero)
            {
              BTUUIDLIST lst =
                new BTUUIDLIST(attr.pMemServiceClassIDList);
              if (lst.dwUUIDInfoNum > 0)
              {
                // A 128-bit id is converted whole. For other types, bytes 2 and 3 of the stack's
                // UUID are copied into the same positions of the base UUID. Only the first class
                // id in the list is used.
                if (lst.BtUUIDInfo[0].wUUIDType == 128)
                  wclConvertUuid(lst.BtUUIDInfo[0].BtUUID,
                    out FSdpServices[i].Uuid);
                else
                {
                  byte[] baseUuid;
                  wclConvertUuid(wclUUIDs.Bluetooth_Base_UUID,
                    out baseUuid);

                  baseUuid[2] = lst.BtUUIDInfo[0].BtUUID[2];
                  baseUuid[3] = lst.BtUUIDInfo[0].BtUUID[3];

                  wclConvertUuid(baseUuid, out FSdpServices[i].Uuid);
                }
              }
            }
          }

          FSdpServices[i].Name = "";
          if (attr.btsServiceName.pbString != IntPtr.Zero &&
            attr.btsServiceName.dwSize > 0 &&
            (flags & TOSBTAPI_ATR_SERVICENAME) != 0)
          {
            // Bytes are decoded as UTF-8 and trailing NUL characters are trimmed, e.g. bytes for
            // "Serial\0" give "Serial".
            byte[] buf = new byte[attr.btsServiceName.dwSize];
            Marshal.Copy(attr.btsServiceName.pbString, buf, 0,
              (int)attr.btsServiceName.dwSize);
            FSdpServices[i].Name =
              System.Text.Encoding.UTF8.GetString(buf);
            FSdpServices[i].Name = FSdpServices[i].Name.TrimEnd(
              new char[] { (char)0 });
          }

          FSdpServices[i].Comment = "";
          if ((flags & 0x00004000) != 0)
            if (attr.btsServiceDescription.pbString != IntPtr.Zero && attr.btsServiceDescription.dwSize > 0)
            {
              byte[] buf = new byte[attr.btsServiceDescription.dwSize];
              Marshal.Copy(attr.btsServiceDescription.pbString, buf, 0,
                (int)attr.btsServiceDescription.dwSize);
              FSdpServices[i].Comment =
                System.Text.Encoding.UTF8.GetString(buf);
              FSdpServices[i].Comment = FSdpServices[i].Comment.TrimEnd(
                new char[] { (char)0 });
            }

          // Channel stays 0 unless a protocol list reports bit 0x00000008, whose bSCN becomes the
          // channel. The break makes the first such list win.
          FSdpServices[i].Channel = 0;
          if (attr.pMemProtocolDescriptorList != IntPtr.Zero)
          {
            BTPROTOCOLLISTALT2 list2 =
              new BTPROTOCOLLISTALT2(attr.pMemProtocolDescriptorList);

            // The non-short-circuit | and & work on plain bools here, so they give the same result
            // as || and &&.
            if ((((flags & 0x00000010) != 0) |
              ((flags & TOSBTAPI_ATR_ADDITIONALPROTOCOLDESCRIPTORLISTS) !=
              0)) & (list2.dwProtocolListNum != 0))
            {
              for (uint j = 0; j < list2.dwProtocolListNum; j++)
              {
                IntPtr protocolListPtr = list2.pMemProtocolList[j];
                if (protocolListPtr != IntPtr.Zero)
                {
                  BTPROTOCOLPARAM param = new BTPROTOCOLPARAM();
                  param.dwSize = (uint)Marshal.SizeOf(typeof(BTPROTOCOLPARAM));
                  int stackError;
                  bool res = BtAnalyzeProtocolParameter2(protocolListPtr,
                    ref param, out stackError);
                  if (res)
                  {
                    // Only bSCN is used, so the BNEP parameter memory returned by the analysis is
                    // freed at once.
                    if (param.pMemBNEPParam != IntPtr.Zero)
                      BtMemFree(param.pMemBNEPParam);

                    if ((param.dwEnableParam & 0x00000008) != 0)
                    {
                      FSdpServices[i].Channel = param.bSCN;
                      break;
                    }
                  }
                }
              }
            }
          }
        }
      }

      /// <summary>
      /// Searches for FSdpUuid, or L2CAP_PROTOCOL_UUID when it is empty. It connects and waits,
      /// searches and waits, analyses, then disconnects. The outcome goes to FSdpResult and the
      /// services to FSdpServices through ParseSdp. Each unmanaged buffer is freed in reverse order
      /// of creation.
      /// </summary>
      private void SdpThreadProc()
      {
        Guid uuid;
        if (FSdpUuid != Guid.Empty)
          uuid = FSdpUuid;
        else
          uuid = wclUUIDs.L2CAP_PROTOCOL_UUID;

        BTUUIDLIST uuidList = new BTUUIDLIST();
        uuidList.BtUUIDInfo = new BTUUIDINFO[1];
        uuidList.dwUUIDInfoNum = 1;
        uuidList.BtUUIDInfo[0].wUUIDType = 128;
        wclConvertUuid(uuid, out uuidList.BtUUIDInfo[0].BtUUID);

        uint searchPatternSize = 0;
        IntPtr searchPattern = IntPtr.Zero;
        int stackError;
        bool res = BtMakeServiceSearchPattern2(ref uuidList, out searchPatternSize,
          out searchPattern, out stackError);
        if (!res)
        {
          FSdpResult = wclDecodeToshibaError(stackError);
          return;
        }
        else
        {
          // The same flags go to BtMakeAttributeIDList2 and BtAnalyzeServiceAttributeLists2, so
          // the requested and analysed attributes match the bits ParseSdp tests.
          uint flags = 0x00006013;

          IntPtr attrList = IntPtr.Zero;
          uint attrListSize = 0;
          res = BtMakeAttributeIDList2(flags,
            out attrListSize, out attrList, out stackError);
          if (!res)
            FSdpResult = wclDecodeToshibaError(stackError);
          else
          {
            IntPtr connHandle = wclHelpers.AllocHGlobal(2);
            if (connHandle == IntPtr.Zero)
              FSdpResult = wclErrors.WCL_E_OUT_OF_MEMORY;
            else
            {
              IntPtr status = wclHelpers.AllocHGlobal(4);
              if (status == IntPtr.Zero)
                FSdpResult = wclErrors.WCL_E_OUT_OF_MEMORY;
              else
              {
                Byte[] addr;
                wclConvertAddress(FSdpAddress, out addr);

                res = BtConnectSDP(addr, connHandle, status,
                  FWnd, FCommonMsg, new IntPtr(3));
                if (!res)
                  FSdpResult = wclDecodeToshibaError(Marshal.ReadInt32(status));
                else
                {
                  // Released by WndProc on the end notification for tag 3.
                  wclWinAPI.WaitForSingleObject(FSdpEvent, uint.MaxValue);
                  FSdpResult = wclDecodeToshibaError(Marshal.ReadInt32(status));
                  ushort connHandleInt = (ushort)Marshal.ReadInt16(connHandle);
                  if (FSdpResult == 0)
                  {
                    // Receives the pointer the stack writes for the search result, which is later
                    // read as ssa and freed with BtMemFree.
                    IntPtr value = wclHelpers.AllocHGlobal(IntPtr.Size);
                    if (value == IntPtr.Zero)
                      FSdpResult = wclErrors.WCL_E_OUT_OF_MEMORY;
                    else
                    {
                      res = BtServiceSearchAttribute2(connHandleInt,
                        searchPatternSize, searchPattern,
                        attrListSize, attrList, value, status,
                        FWnd, FCommonMsg, new IntPtr(4));
                      if (!res)
                        FSdpResult = wclDecodeToshibaError(Marshal.ReadInt32(status));
                      else
                      {
                        // FSdpEvent is reused here for tag 4; WndProc sets it again for this
                        // second notification.
                        wclWinAPI.WaitForSingleObject(FSdpEvent, uint.MaxValue);
                        FSdpResult = wclDecodeToshibaError(Marshal.ReadInt32(status));
                        if (FSdpResult == 0)
                        {
                          IntPtr ssa = Marshal.ReadIntPtr(value);
                          
                          IntPtr info = IntPtr.Zero;
                          res = BtAnalyzeServiceAttributeLists2(flags,
                            ssa, out info, out stackError);
                          if (!res)
                            FSdpResult = wclDecodeToshibaError(stackError);
                          else
                          {
                            ParseSdp(info);
                            BtFreePBTANALYZEDATTRLIST2(ref info, out stackError);
                          }

                          BtMemFree(ssa);
                        }
                      }
                      Marshal.FreeHGlobal(value);
                    }
                    // Runs whenever the SDP connect succeeded, even if the search or analysis then
                    // failed.
                    BtDisconnectSDP(connHandleInt, out stackError);
                  }
                }
                Marshal.FreeHGlobal(status);
              }
              Marshal.FreeHGlobal(connHandle);
            }
            BtMemFree(attrList);
          }
        }
        // The early return above skips this line, since no pattern was made on that path.
        BtMemFree(searchPattern);
      }

      /// <summary>
      /// Frees the stack's list, then the cell that held its pointer; does nothing when FDevList is
      /// zero.
      /// </summary>
      private void ClearDevList()
      {
        if (FDevList != IntPtr.Zero)
        {
          IntPtr devListAddr = Marshal.ReadIntPtr(FDevList);
          if (devListAddr != IntPtr.Zero)
            BtMemFree(devListAddr);

          Marshal.FreeHGlobal(FDevList);
          FDevList = IntPtr.Zero;
        }
      }

      /// <summary>
      /// Returns 0 or 0x00050051; on a partial failure FStatusMsg is reset, so the two ids are
      /// either both set or both zero.
      /// </summary>
      private int RegisterMessages()
      {
        // register message
        FStatusMsg = wclUser32.RegisterWindowMessage(WCL_TOSHIBA_NOTIFY_MESSAGE);
        if (FStatusMsg == 0)
          return 0x00050051;

        FCommonMsg = wclUser32.RegisterWindowMessage(WCL_TOSHIBA_OPERATION_MESSAGE);
        if (FCommonMsg == 0)
        {
          FStatusMsg = 0;
          return 0x00050051;
        }

        return 0;
      }

      /// <summary>
      /// Windows cannot undo RegisterWindowMessage, so only the stored ids are cleared.
      /// </summary>
      private void UnregisterMessages()
      {
        FCommonMsg = 0;
        FStatusMsg = 0;
      }

      /// <summary>
      /// Case-insensitive through ToUpper; returns true when the path lacks "ROOT\BLUETOOTH", e.g.
      /// "root\bluetooth\0000" gives false and an empty string gives true.
      /// </summary>
      private bool IsValidRadioPath(string Path)
      {
        Path = Path.ToUpper();
        return Path.IndexOf("ROOT\\BLUETOOTH") == -1;
      }

      /// <summary>
      /// A device counts when both its hardware id and its instance id pass IsValidRadioPath and
      /// its node is started. It also counts when the configuration manager cannot be loaded. The
      /// first device that counts stops the scan.
      /// </summary>
      private bool IsHardwareAvailable()
      {
        bool result = false;

        IntPtr devInfo = wclSetupApi.SetupDiGetClassDevs(
          GUID_DEVCLASS_BLUETOOTH_TOSHIBA, null, IntPtr.Zero, 
          0x0000000A);
        if (devInfo != wclWinAPI.INVALID_HANDLE_VALUE)
        {
          string path;

          wclSetupApi.SP_DEVINFO_DATA devData =
            new wclSetupApi.SP_DEVINFO_DATA();
          devData.cbSize = (uint)Marshal.SizeOf(
            typeof(wclSetupApi.SP_DEVINFO_DATA));

          uint devIndex = 0;
          while (wclSetupApi.SetupDiEnumDeviceInfo(devInfo, devIndex, 
            ref devData))
          {
            path = "";

            uint regType = 0, reqSize = 0;
            IntPtr buffer = IntPtr.Zero;
            // SPDRP_HARDWAREID
            while (!wclSetupApi.SetupDiGetDeviceRegistryProperty(devInfo,
              ref devData, 1, ref regType,
              buffer, reqSize, ref reqSize))
            {
              if (Marshal.GetLastWin32Error() != wclWinAPI.ERROR_INSUFFICIENT_BUFFER)
                break;

              // The first call with no buffer fails with ERROR_INSUFFICIENT_BUFFER and sets
              // reqSize; the loop then retries with a buffer of reqSize * 2 bytes. Any other error
              // leaves the loop.
              buffer = wclHelpers.AllocHGlobal((int)reqSize * 2);              
            }
            
            if (buffer != IntPtr.Zero)
            {
              // Only the first string of the hardware-id list is read.
              path = Marshal.PtrToStringAuto(buffer);
              Marshal.FreeHGlobal(buffer);
            }

            if (IsValidRadioPath(path))
            {
              buffer = IntPtr.Zero;

              StringBuilder strBuilder = null;
              reqSize = 0;
              // The same size-then-retry pattern, with a StringBuilder of reqSize characters.
              while (!wclSetupApi.SetupDiGetDeviceInstanceId(devInfo, ref devData,
                strBuilder, reqSize, ref reqSize))
              {
                if (Marshal.GetLastWin32Error() != wclWinAPI.ERROR_INSUFFICIENT_BUFFER)
                  break;

                strBuilder = new StringBuilder((int)reqSize);
              }

              if (strBuilder != null)
                path = strBuilder.ToString();

              if (IsValidRadioPath(path))
              {
                // The configuration manager is loaded for each candidate device and unloaded after
                // its status is read.
                bool loaded = wclCfgMgr.Load();
                if (loaded)
                {
                  uint stat, prob;
                  uint err = wclCfgMgr.CM_Get_DevNode_Status(out stat,
                    out prob, devData.DevInst, 0);
                  if (err == wclCfgMgr.CR_SUCCESS)
                  {
                    if ((stat & wclCfgMgr.DN_STARTED) != 0)
                      result = true;
                  }

                  wclCfgMgr.Unload();
                }
                else
                  result = true;

                if (result)
                  break;
              }
            }

            devIndex++;
          }

          wclSetupApi.SetupDiDestroyDeviceInfoList(devInfo);
        }

        return result;
      }

      /// <summary>
      /// Passes a one-entry list, with its entry's dwSize set, by reference; the stack may replace
      /// the pointer. Whatever pointer remains is freed with BtMemFree. Success with no ports
      /// leaves ComPorts null.
      /// </summary>
      private int EnumAutoConnectComs(out wclVirtualComPort[] ComPorts)
      {
        ComPorts = null;

        IntPtr commPtr = BtMemAlloc((uint)
          Marshal.SizeOf(typeof(BTAUTOCONNECTCOMMINFOLIST)), 1);
        if (commPtr == IntPtr.Zero)
          return wclErrors.WCL_E_OUT_OF_MEMORY;

        BTAUTOCONNECTCOMMINFOLIST comms = new
          BTAUTOCONNECTCOMMINFOLIST();

        comms.BtCOMMInfo = new BTAUTOCONNECTCOMMINFO[1];
        comms.dwCOMMNum = 1;
        comms.BtCOMMInfo[0].dwSize = (uint)Marshal.SizeOf(typeof(BTAUTOCONNECTCOMMINFO));

        Marshal.StructureToPtr(comms, commPtr, false);

        int error, stackError;
        bool ok = BtGetAutoConnectCOMMInfoList(ref commPtr, out stackError);
        if (!ok)
        {
          error = wclDecodeToshibaError(stackError);
        }
        else
        {
          if (commPtr != IntPtr.Zero)
          {
            // read port list
            comms = new BTAUTOCONNECTCOMMINFOLIST(commPtr);
            if (comms.dwCOMMNum  > 0)
            {
              ComPorts = new wclVirtualComPort[comms.dwCOMMNum];

              for (uint i = 0; i < comms.dwCOMMNum; i++)
              {
                BTAUTOCONNECTCOMMINFO comm = comms.BtCOMMInfo[i];

                // Skips the first three characters of the port name, e.g. "COM12" gives 12.
                string num = comm.szPortName.Substring(3);

                ComPorts[i].Address = wclConvertAddress(comm.BdAddr);
                ComPorts[i].Service = wclUUIDs.SerialPortServiceClass_UUID;
                ComPorts[i].Number = Convert.ToUInt16(num);
                // Toshiba supports outgoing connections only
                ComPorts[i].Outgoing = true;
              }
            }              
          }
          error = wclCommon.wclErrors.WCL_E_SUCCESS;
        }

        if (commPtr != IntPtr.Zero)
          BtMemFree(commPtr);

        return error;
      }

      /// <summary>
      /// Same call pattern as EnumAutoConnectComs, but keeps only entries with nKind equal to 1;
      /// ComPorts stays null when none match.
      /// </summary>
      private int EnumComs(out wclVirtualComPort[] ComPorts)
      {
        ComPorts = null;

        IntPtr commPtr = BtMemAlloc((uint)
          Marshal.SizeOf(typeof(BTCOMMINFOLIST)), 1);
        if (commPtr == IntPtr.Zero)
          return wclErrors.WCL_E_OUT_OF_MEMORY;

        BTCOMMINFOLIST comms = new BTCOMMINFOLIST();

        comms.BtCOMMInfo = new BTCOMMINFO[1];
        comms.dwCOMMNum = 1;
        comms.BtCOMMInfo[0].dwSize = (uint)
          Marshal.SizeOf(typeof(BTCOMMINFO));

        Marshal.StructureToPtr(comms, commPtr, false);

        int error, stackError;
        bool ok = BtGetCOMMInfoList2(ref commPtr, out stackError);
        if (!ok)
        {
          error = wclDecodeToshibaError(stackError);
        }
        else
        {
          if (commPtr != IntPtr.Zero)
          {
            // read port list
            comms = new BTCOMMINFOLIST(commPtr);
            if (comms.dwCOMMNum > 0)
            {
              for (uint i = 0; i < comms.dwCOMMNum; i++)
              {
                BTCOMMINFO comm = comms.BtCOMMInfo[i];
                if (comm.nKind == 1)
                {
                  int index = 0;
                  if (ComPorts != null)
                  {
                    index = ComPorts.Length;
                    // The array grows by one for each matching entry, e.g. three matches give
                    // lengths 1, 2, 3.
                    Array.Resize(ref ComPorts, index + 1);
                  }
                  else
                    ComPorts = new wclVirtualComPort[1];

                  string num = comm.szPortName.Substring(3);

                  ComPorts[index].Address = wclConvertAddress(comm.BdAddr);
                  ComPorts[index].Service = wclUUIDs.SerialPortServiceClass_UUID;
                  ComPorts[index].Number = Convert.ToUInt16(num);
                  // Toshiba supports outgoing connections only
                  ComPorts[index].Outgoing = true;
                }
              }
            }
          }
          error = wclCommon.wclErrors.WCL_E_SUCCESS;
        }

        if (commPtr != IntPtr.Zero)
          BtMemFree(commPtr);

        return error;
      }

      /// <summary>
      /// The base handler runs first. A radio-unavailable message for this Api then joins and
      /// clears the pairing thread.
      /// </summary>
      protected override void MessageReceived(wclMessage Message)
      {
        base.MessageReceived(Message);

        if (Message.Category == wclMessageCategory.mcBluetooth)
        {
          if (((soldeTixMessage)Message).Api == base.Api &&
            Message.Id == soldeTixMessage.WCL_MSG_ID_BLUETOOTH_RADIO_UNAVAILABLE)
            ClosePairingThreadHandle();
        }
      }
    }
  }
}
