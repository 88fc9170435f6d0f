/*
 * Runs a Windows Bluetooth RFCOMM listening server on Winsock. HalPrepare starts Winsock, creates
 * and configures an RFCOMM socket, binds it, publishes a service record, arms an accept event and
 * listens. HalListen then waits on that event and on the caller's stop event, handing each
 * accepted socket to CreateNewClientConnection. HalClose tears the setup down. FSocket and FEvent
 * are the shared state; the constructor and every teardown path set them to invalid sentinels, so
 * HalClose releases only what currently exists.
 */
using System;

using wclCommon;
using wclCommunication;

namespace soldeTix
{
  internal static partial class wclMicrosoft
  {
    /// <summary>
    ///   Class that implements Bluetooth RFCOMM server connection at Windows platform.
    /// </summary>
    public partial class wclMicrosoftRfCommServerConnection : wclRfCommServerConnection
    {
      /// <summary>
      ///   Implements the main server loop.
      /// </summary>
      /// 
      /// <param name="Event">
      ///   Event that is used to close the server.
      ///   Server must wait this event and return when this event is signalled.
      /// </param>
      /// 
      /// <returns>
      ///   Returns zero if success, otherwise an error code.
      /// </returns>
      protected override int HalListen(IntPtr Event)
      {
        // Slot order matters: WaitForMultipleObjects returns the index of the signalled handle, so
        // 0 means the stop event and 1 means socket activity.
        IntPtr[] OEvts = new IntPtr[2];
        OEvts[0] = Event;
        OEvts[1] = FEvent;

        // The only way out is the stop event. Any return value other than 0 or 1 loops back to
        // wait again.
        while (true)
        {
          // With bWaitAll false the wait ends as soon as either handle is signalled. If both are
          // signalled, the lower index (stop) is reported.
          uint Res = wclWinAPI.WaitForMultipleObjects(2, OEvts, false, BT_PORT_ANY);

          if (Res == 0)
            break;

          if (Res == 1)
          {
            // Incoming connection event
            wclWinSock.WSANETWORKEVENTS Evts = new wclWinSock.WSANETWORKEVENTS();
            
            // WSAEnumNetworkEvents also resets FEvent, so the next wait blocks until new socket
            // activity arrives. If it fails, the iteration is skipped.
            if (wclWinSock.WSAEnumNetworkEvents(FSocket, FEvent, ref Evts) == 0)
            {
              if ((Evts.lNetworkEvents & wclWinSock.FD_ACCEPT) != 0)
              {
                // Peer address output is not requested. The new socket is owned here until
                // CreateNewClientConnection accepts it.
                IntPtr Res1 = wclWinSock.accept(FSocket, IntPtr.Zero, IntPtr.Zero);
                
                if (Res1 != wclWinSock.INVALID_SOCKET)
                {
                  // Creates a new client connection
                  if (CreateNewClientConnection(Res1) != wclErrors.WCL_E_SUCCESS)
                    wclWinSock.closesocket(Res1);
                }
              }
            }
          }
        }

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      ///   Implements the function that will close the server connection.
      /// </summary>
      /// 
      /// <returns>
      ///   Returns zero if success, otherwise an error code.
      /// </returns>
      protected override int HalClose()
      {
        // The INVALID_SOCKET sentinel set by the constructor and by HalPrepare's failure path
        // makes this a no-op when nothing was opened.
        if (FSocket != wclWinSock.INVALID_SOCKET)
        {
          if (FEvent != wclWinSock.WSA_INVALID_EVENT)
          {
            // Passing a zero event mask detaches the socket from FEvent before the event is
            // closed, so no further signals target a closed handle.
            wclWinSock.WSAEventSelect(FSocket, FEvent, 0);

            wclWinSock.WSACloseEvent(FEvent);
            FEvent = wclWinSock.WSA_INVALID_EVENT;
          }

          // The service record is removed before the socket is closed, so the advertised channel
          // disappears before the socket that serves it.
          DeleteServiceRecord();

          wclWinSock.closesocket(FSocket);
          FSocket = wclWinSock.INVALID_SOCKET;
        }

        // Called even when no socket existed, to balance the WSAStartup done in HalPrepare.
        wclWinSock.WSACleanup();

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      ///   Implements the function that will create necessary
      ///   platform dependent client connection class.
      /// </summary>
      /// 
      /// <returns>
      ///   Returns the new client connection instance, otherwise NULL.
      /// </returns>
      protected override wclServerClientConnection HalCreateClient()
      {
        // Each accepted connection is wrapped in this Microsoft-specific client type.
        return new wclMicrosoftRfCommServerClientConnection();
      }

      /// <summary>
      ///   Implements the function that will prepare server listening connection.
      /// </summary>
      /// 
      /// <returns>
      ///   Returns zero if success, otherwise an error code.
      /// </returns>
      protected override int HalPrepare()
      {
        // Setup runs as a nested chain. Each step runs only if the previous one succeeded. On the
        // way back out, every step undoes its own resource if Res is not success, so a failure at
        // any depth leaves FSocket and FEvent invalid and Winsock cleaned up.
        wclWinSock.WSADATA Data = new wclWinSock.WSADATA();

        int Res = wclDecodeMicrosoftError(
          (uint)wclWinSock.WSAStartup(wclWinSock.WINSOCK_VERSION, ref Data));
        
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          FSocket = wclWinSock.socket(wclWinSock.AF_BTH, (int)wclWinSock.SOCK_STREAM, wclWinSock.BTHPROTO_RFCOMM);
          if (FSocket == wclWinSock.INVALID_SOCKET)
            Res = wclErrors.WCL_E_SOCKET_CREATION_FAILED;
          else
          {
            // One unmanaged int buffer is reused as the option value for all three setsockopt
            // calls and freed once at the end.
            IntPtr APtr = wclHelpers.AllocHGlobal(sizeof(int));
            
            if (APtr == IntPtr.Zero)
              Res = wclErrors.WCL_E_OUT_OF_MEMORY;
            else
            {
              System.Runtime.InteropServices.Marshal.WriteInt32(APtr, wclWinSock.WCL_WS_TRUE);
              // The result of the reuse-address option is not checked, so a failure here does not
              // stop setup.
              wclWinSock.setsockopt(FSocket, wclWinSock.SOL_SOCKET, wclWinSock.SO_REUSEADDR, APtr, sizeof(int));

              // The authentication and encryption options come from the Authentication and
              // Encryption properties, written as the Winsock true/false int values.
              if (Authentication)
                System.Runtime.InteropServices.Marshal.WriteInt32(APtr, wclWinSock.WCL_WS_TRUE);
              else
                System.Runtime.InteropServices.Marshal.WriteInt32(APtr, wclWinSock.WCL_WS_FALSE);

              if (wclWinSock.setsockopt(FSocket, wclWinSock.SOL_RFCOMM, SO_BTH_AUTHENTICATE, APtr, sizeof(int)) == -1)
                Res = 327749;
              else 
              {
                if (Encryption)
                  System.Runtime.InteropServices.Marshal.WriteInt32(APtr, wclWinSock.WCL_WS_TRUE);
                else
                  System.Runtime.InteropServices.Marshal.WriteInt32(APtr, wclWinSock.WCL_WS_FALSE);

                if (wclWinSock.setsockopt(FSocket, wclWinSock.SOL_RFCOMM, SO_BTH_ENCRYPT, APtr, sizeof(int)) == -1)
                  Res = 327749;
                else
                {
                  FEvent = wclWinSock.WSACreateEvent();
                  if (FEvent == wclWinSock.WSA_INVALID_EVENT)
                    Res = wclErrors.WCL_E_RFCOMM_SERVER_EVENT_CREATION_FAILED;
                  else
                  {
                    SOCKADDR_BTH SA = new SOCKADDR_BTH();
                    SA.addressFamily = wclWinSock.AF_BTH;
                    // An address of zero binds to the local radio rather than to a specific one.
                    SA.btAddr = 0L;
                    SA.serviceClassId = Service;

                    // Channel 0 means "let the stack choose". For example, Channel 0 binds to
                    // BT_PORT_ANY, while Channel 5 binds to port 5.
                    if (Channel == 0)
                      SA.port = BT_PORT_ANY;
                    
                    else
                      SA.port = Channel;

                    int SATemp = System.Runtime.InteropServices.Marshal.SizeOf(typeof(SOCKADDR_BTH));
                    IntPtr SAPtr = wclHelpers.AllocHGlobal(SATemp);
                    if (SAPtr == IntPtr.Zero)
                      Res = wclErrors.WCL_E_OUT_OF_MEMORY;
                    else
                    {
                      System.Runtime.InteropServices.Marshal.StructureToPtr(SA, SAPtr, false);
                      
                      if (wclWinSock.bind(FSocket, SAPtr, SATemp) == -1)
                        Res = wclDecodeMicrosoftError((uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                      else 
                      {
                        // The bound address is read back from unmanaged memory into SA before the
                        // service record is added.
                        SA = (SOCKADDR_BTH)System.Runtime.InteropServices.Marshal.PtrToStructure(
                          SAPtr, typeof(SOCKADDR_BTH));

                        // AddServiceRecord reports the channel through SA.port, and that value is
                        // what SetAssignedChannel later stores.
                        Res = AddServiceRecord(out SA.port);

                        if (Res == wclErrors.WCL_E_SUCCESS)
                        {
                          // Only FD_ACCEPT is selected, so FEvent is signalled just for incoming
                          // connections, which HalListen depends on.
                          if (wclWinSock.WSAEventSelect(FSocket, FEvent, wclWinSock.FD_ACCEPT) == -1)
                            Res = wclErrors.WCL_E_RFCOMM_SERVER_SOCKET_EVENT_REGISTRATION_FAILED;
                          else
                          {
                            // Backlog 0 lets Winsock pick its default queue length.
                            if (wclWinSock.listen(FSocket, 0) == -1)
                              Res = wclDecodeMicrosoftError((uint)System.Runtime.InteropServices.Marshal.GetLastWin32Error());
                            else 
                            {
                              // The channel is cast to a byte, so only the low 8 bits of the port
                              // value are stored.
                              SetAssignedChannel((byte)SA.port);
                              Res = wclErrors.WCL_E_SUCCESS;
                            }
                            
                            // If listen failed, event selection is turned off again before the
                            // event is closed further out.
                            if (Res != wclErrors.WCL_E_SUCCESS)
                              wclWinSock.WSAEventSelect(FSocket, FEvent, 0);
                          }

                          if (Res != wclErrors.WCL_E_SUCCESS)
                            DeleteServiceRecord();
                        }
                      }

                      System.Runtime.InteropServices.Marshal.FreeHGlobal(SAPtr);
                    }

                    if (Res != wclErrors.WCL_E_SUCCESS)
                    {
                      wclWinSock.WSACloseEvent(FEvent);
                      FEvent = wclWinSock.WSA_INVALID_EVENT;
                    }
                  }
                }
              }

              System.Runtime.InteropServices.Marshal.FreeHGlobal(APtr);
            }

            if (Res != wclErrors.WCL_E_SUCCESS)
            {
              wclWinSock.closesocket(FSocket);
              FSocket = wclWinSock.INVALID_SOCKET;
            }
          }

          if (Res != wclErrors.WCL_E_SUCCESS)
            wclWinSock.WSACleanup();
        }
        
        return Res;
      }

      /// <summary>
      ///   Class constructor.
      /// </summary>
      /// 
      /// <param name="Radio">
      ///   Platform dependent radio device instance that will server use
      ///   for incoming connections.
      ///   It cannot be NULL (nil).
      /// </param>
      public wclMicrosoftRfCommServerConnection(soldeTixRadio Radio)
        : base(Radio)
      {
        // Sentinel values tell HalClose and HalPrepare's cleanup that no socket or event is held
        // yet.
        FEvent = wclWinSock.WSA_INVALID_EVENT;
        FSocket = wclWinSock.INVALID_SOCKET;
      }
    }
  }
}
