/*
 * Carries RFCOMM data over the stack's virtual COM ports. A client connection claims a free COM
 * number, creates a virtual port, connects it to a remote channel and opens it as an overlapped
 * file. A server connection creates a port on its own channel, publishes an SDP record and hands
 * the opened port to each client the stack connects. Both sides read through one shared loop that
 * ends on a close event, a disconnect event or a read error. Each side runs a hidden window on its
 * own thread, and the stack posts connect and disconnect notices to that window as registered
 * messages; teardown joins that thread before closing the events its handler sets.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using wclCommon;
using wclCommunication;
using wclSerial;

namespace soldeTix
{
  internal static partial class wclToshiba
  {
    /// <summary>
    /// The two server message names are registered with RegisterWindowMessage, giving system-wide
    /// IDs: one for stack notices and one for re-arming the port after a client has gone.
    /// </summary>
    private const string WCL_TOSHIBA_RFCOMM_SERVER_COMM_MESSAGE = "WCL_TOSHIBA_RFCOMM_SERVER_COMM_MESSAGE";
    private const string WCL_TOSHIBA_RFCOMM_SERVER_PORT_MESSAGE = "WCL_TOSHIBA_RFCOMM_SERVER_PORT_MESSAGE";

    // RFCOMM PSM.
    private const ushort WCL_TOSHIBA_RFCOMM_PSM = 0x0003;

    #region COM port helpers

    /// <summary>
    /// Reports the receive queue size of the port behind a connection; the read loop calls it
    /// before every read to size that read's buffer.
    /// </summary>
    private delegate int wclToshibaBufferSizeProc(out uint Size);

    // Reads the virtual COM port of a connection and passes the data on
    // until the connection is closed (Event), the remote side disconnects
    // (DiscEvent) or reading fails (Closed gets the reason).
    private static void wclToshibaReadComPort(IntPtr ComPort, IntPtr Event, IntPtr DiscEvent,
      wclToshibaBufferSizeProc GetReadBufferSize, Action<byte[]> DataReceived, Action<int> Closed)
    {
      // Index 0 is the close request and index 1 the disconnect notice; the zero-timeout check
      // below waits on only these two, while a pending read waits on all three.
      IntPtr[] Events = new IntPtr[3];
      Events[0] = Event;
      Events[1] = DiscEvent;

      // Manual-reset event for the overlapped read; ReadFile resets it when an overlapped read
      // starts, so it needs no reset between reads.
      Events[2] = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
      if (Events[2] == IntPtr.Zero)
      {
        Closed(327740);
        return;
      }

      wclWinAPI.OVERLAPPED Ovr = new wclWinAPI.OVERLAPPED();
      Ovr.hEvent = Events[2];

      // The OVERLAPPED is copied into unmanaged memory so ReadFile, GetOverlappedResult and
      // CancelIo all see the same fixed address for the whole pending read.
      IntPtr lpOvr = wclHelpers.AllocHGlobal(Marshal.SizeOf(Ovr));
      if (lpOvr == IntPtr.Zero)
        Closed(wclErrors.WCL_E_OUT_OF_MEMORY);
      else
      {
        Marshal.StructureToPtr(Ovr, lpOvr, false);

        bool Exit = false;
        while (!Exit)
        {
          // Polls close and disconnect without blocking before each read. A close request ends the
          // loop silently; a disconnect reports 196613 to Closed and breaks out directly, so the
          // report at the loop end does not repeat it.
          uint Res = wclWinAPI.WaitForMultipleObjects(2, Events, false, 0);
          if (Res == wclWinAPI.WAIT_OBJECT_0)
            break;
          if (Res == wclWinAPI.WAIT_OBJECT_0 + 1)
          {
            Closed(196613);
            break;
          }

          uint BuffSize;
          // If the size query fails, the loop ends and the query's own error code reaches Closed
          // at the bottom.
          int Err = GetReadBufferSize(out BuffSize);
          if (Err != wclErrors.WCL_E_SUCCESS)
            Exit = true;
          else
          {
            // A port that reports no queue size still gets a 1024-byte buffer; otherwise each read
            // asks for the full queue size, e.g. 4096 bytes when the maximum receive queue is
            // 4096.
            if (BuffSize == 0)
              BuffSize = 1024;

            IntPtr Buff = wclHelpers.AllocHGlobal((int)BuffSize);
            if (Buff == IntPtr.Zero)
            {
              Err = wclErrors.WCL_E_OUT_OF_MEMORY;
              Exit = true;
            }
            else
            {
              uint Bytes = 0;
              // True means the read finished at once and Bytes already holds the count. False with
              // ERROR_IO_PENDING means the read is queued and completes later through the
              // overlapped event.
              if (!wclWinAPI.ReadFile(ComPort, Buff, BuffSize, out Bytes, lpOvr))
              {
                if (Marshal.GetLastWin32Error() != wclWinAPI.ERROR_IO_PENDING)
                {
                  Err = 196616;
                  Exit = true;
                }
                else
                {
                  // Blocks until close, remote disconnect or completion of the pending read; on
                  // completion GetOverlappedResult fetches the byte count.
                  Res = wclWinAPI.WaitForMultipleObjects(3, Events, false, wclWinAPI.INFINITE);
                  switch (Res)
                  {
                    case wclWinAPI.WAIT_OBJECT_0:
                      Exit = true;
                      break;

                    case wclWinAPI.WAIT_OBJECT_0 + 1:
                      Err = 196613;
                      Exit = true;
                      break;

                    case wclWinAPI.WAIT_OBJECT_0 + 2:
                      wclWinAPI.GetOverlappedResult(ComPort, lpOvr, out Bytes, false);
                      break;
                  }

                  // On close or disconnect the queued read is cancelled and then waited out, so
                  // the driver no longer writes into Buff before it is freed below.
                  if (Exit)
                  {
                    wclWinAPI.CancelIo(ComPort);
                    wclWinAPI.GetOverlappedResult(ComPort, lpOvr, out Bytes, true);
                  }
                }
              }

              // A read that completes with zero bytes is taken as the link going away and is
              // reported with the same code as a disconnect notice.
              if (!Exit && Bytes == 0)
              {
                Err = 196613;
                Exit = true;
              }

              if (!Exit)
              {
                // Only the bytes actually read are copied into a new managed array, so a 1024-byte
                // buffer holding 10 bytes delivers a 10-byte array.
                byte[] Data = new byte[Bytes];
                Marshal.Copy(Buff, Data, 0, (int)Bytes);
                DataReceived(Data);
              }

              Marshal.FreeHGlobal(Buff);
            }
          }

          // Closed fires only for endings with an error; ending through the close event leaves Err
          // at success and reports nothing.
          if (Exit && Err != wclErrors.WCL_E_SUCCESS)
            Closed(Err);
        }

        Marshal.FreeHGlobal(lpOvr);
      }

      // The overlapped event is closed on every path, including the one where the OVERLAPPED block
      // could not be allocated.
      wclWinAPI.CloseHandle(Events[2]);
    }

    /// <summary>
    /// Takes the maximum receive queue from GetCommProperties, or the current queue when the
    /// provider sets no maximum. Size stays 0 when the call fails or both values are 0.
    /// </summary>
    private static int wclToshibaGetReadBufferSize(IntPtr ComPort, out uint Size)
    {
      Size = 0;

      wclWinAPI.COMMPROP Prop = new wclWinAPI.COMMPROP();
      if (!wclWinAPI.GetCommProperties(ComPort, ref Prop))
        return 327724;

      Size = Prop.dwMaxRxQueue;
      if (Size == 0)
        Size = Prop.dwCurrentRxQueue;
      return wclErrors.WCL_E_SUCCESS;
    }

    /// <summary>
    /// Same lookup for the transmit queue, with its own error code.
    /// </summary>
    private static int wclToshibaGetWriteBufferSize(IntPtr ComPort, out uint Size)
    {
      Size = 0;

      wclWinAPI.COMMPROP Prop = new wclWinAPI.COMMPROP();
      if (!wclWinAPI.GetCommProperties(ComPort, ref Prop))
        return 327725;

      Size = Prop.dwMaxTxQueue;
      if (Size == 0)
        Size = Prop.dwCurrentTxQueue;
      return wclErrors.WCL_E_SUCCESS;
    }

    /// <summary>
    /// SetupComm sets both queue sizes together, so the current write size is read first and passed
    /// back unchanged. If that lookup fails, its error is returned and SetupComm is not called.
    /// </summary>
    private static int wclToshibaSetReadBufferSize(IntPtr ComPort, uint Size)
    {
      uint WriteBufferSize;
      int Err = wclToshibaGetWriteBufferSize(ComPort, out WriteBufferSize);
      if (Err == wclErrors.WCL_E_SUCCESS && !wclWinAPI.SetupComm(ComPort, Size, WriteBufferSize))
        Err = 327726;
      return Err;
    }

    /// <summary>
    /// Mirror of the read setter: keeps the current receive size while changing the transmit size.
    /// </summary>
    private static int wclToshibaSetWriteBufferSize(IntPtr ComPort, uint Size)
    {
      uint ReadBufferSize;
      int Err = wclToshibaGetReadBufferSize(ComPort, out ReadBufferSize);
      if (Err == wclErrors.WCL_E_SUCCESS && !wclWinAPI.SetupComm(ComPort, ReadBufferSize, Size))
        Err = 327727;
      return Err;
    }

    #endregion

    #region Client connection

    // Connects a virtual COM port of the stack to the remote service and
    // exchanges data over the port. The stack reports the connection end
    // and the disconnection to the connection's window.
    private class wclToshibaRfCommClientConnection : wclRfCommClientConnection
    {
      private const string WCL_TOSHIBA_RFCOMM_CLIENT_MESSAGE = "WCL_TOSHIBA_RFCOMM_CLIENT_MESSAGE";

      /// <summary>
      /// Overlapped file handle of the virtual port; INVALID_HANDLE_VALUE while not open, which
      /// HalDisconnect checks before closing it.
      /// </summary>
      private IntPtr FComPort;
      private string FComPortName;
      /// <summary>
      /// COM number claimed from the COM database; 0 means none is claimed, so HalDisconnect
      /// releases only a non-zero number.
      /// </summary>
      private uint FComPortNumber;
      /// <summary>
      /// Set once the virtual port exists, so teardown disconnects and destroys the port only then.
      /// </summary>
      private bool FCreated;
      /// <summary>
      /// FCID, FDevAddr and FStatus are unmanaged buffers of 2, 6 and 4 bytes. They are passed by
      /// pointer to the stack calls and are freed only in HalDisconnect.
      /// </summary>
      private IntPtr FCID;
      private IntPtr FDevAddr;
      private IntPtr FStatus;

      /// <summary>
      /// Registered message ID that the stack posts to FWnd for both the connect and the disconnect
      /// requests; lParam tells them apart.
      /// </summary>
      private uint FCommMsg;
      /// <summary>
      /// Auto-reset event used twice in turn. The window thread sets it when its start-up is done,
      /// then WndProc sets it when the connect attempt ends; each wait consumes one signal.
      /// </summary>
      private IntPtr FConnectEvent;
      /// <summary>
      /// Manual-reset, so once the remote side disconnects it stays set and every later check by
      /// the read loop still sees it.
      /// </summary>
      private IntPtr FDisconnectEvent;

      private System.Threading.Thread FThread;
      /// <summary>
      /// Start-up result of the window thread; HalConnect reads it only after FConnectEvent fires.
      /// </summary>
      private int FThreadInitResult;
      private IntPtr FWnd;
      private wclToshibaWnd FWndClass;

      /// <summary>
      /// Creates the hidden window and reports start-up through FThreadInitResult and FConnectEvent
      /// on every path, then pumps messages until WM_DESTROY posts the quit message.
      /// </summary>
      private void ThreadProc()
      {
        FWnd = wclUser32.wclCreateWindow("WindowForToshibaRfCommClient");
        if (FWnd == IntPtr.Zero)
        {
          FThreadInitResult = 327760;
          wclWinAPI.SetEvent(FConnectEvent);
          return;
        }

        // Constructing the wrapper can throw; a throw is handled like a null result, and the
        // window is destroyed before failure is reported.
        try
        {
          FWndClass = new wclToshibaWnd(FWnd);
        }
        catch
        {
          FWndClass = null;
        }
        if (FWndClass == null)
        {
          wclUser32.wclDestroyWindow(FWnd);
          FWnd = IntPtr.Zero;
          FThreadInitResult = 327760;
          wclWinAPI.SetEvent(FConnectEvent);
          return;
        }

        // WndProc is attached before the pump starts, so every message the loop dispatches reaches
        // it.
        FWndClass.OnMessage += WndProc;
        FThreadInitResult = wclErrors.WCL_E_SUCCESS;
        wclWinAPI.SetEvent(FConnectEvent);

        wclUser32.MSG Msg;
        // The loop ends when GetMessage retrieves WM_QUIT, which the WM_DESTROY branch of WndProc
        // posts.
        while (wclUser32.GetMessage(out Msg, IntPtr.Zero, 0, 0))
        {
          wclUser32.TranslateMessage(ref Msg);
          wclUser32.DispatchMessage(ref Msg);
        }
      }

      /// <summary>
      /// WM_CLOSE, posted by HalDisconnect, destroys the window. WM_DESTROY then detaches the
      /// handler, releases the handle and posts WM_QUIT to end the pump.
      /// </summary>
      private bool WndProc(uint uMsg, IntPtr wParam, IntPtr lParam)
      {
        switch (uMsg)
        {
          case wclUser32.WM_DESTROY:
            FWndClass.OnMessage -= WndProc;
            FWndClass.ReleaseHandle();
            FWndClass = null;
            FWnd = IntPtr.Zero;
            wclUser32.PostQuitMessage(0);
            return true;

          case wclUser32.WM_CLOSE:
            wclUser32.wclDestroyWindow(FWnd);
            return true;
        }

        // Notices tagged WCL_TOSHIBA_LPARAM_CONNECT wake WaitConnect only on their end code. Any
        // other lParam belongs to the disconnect registration, whose disconnect code sets the
        // manual-reset disconnect event.
        if (uMsg == FCommMsg)
        {
          int Code = wParam.ToInt32();
          if (lParam.ToInt32() == WCL_TOSHIBA_LPARAM_CONNECT)
          {
            if (Code == TOSBTAPI_NM_CONNECTCOMM_END)
              wclWinAPI.SetEvent(FConnectEvent);
          }
          else
          {
            if (Code == TOSBTAPI_NM_NOTIFYCOMM_DISCONNECTED)
              wclWinAPI.SetEvent(FDisconnectEvent);
          }
          return true;
        }

        return false;
      }

      /// <summary>
      /// When the connect attempt ends, the status word in FStatus is decoded into the result. The
      /// caller's Event gives 196614, and any other wait result gives 196617.
      /// </summary>
      private int WaitConnect(IntPtr Event)
      {
        IntPtr[] Handles = new IntPtr[2];
        Handles[0] = FConnectEvent;
        Handles[1] = Event;

        switch (wclWinAPI.WaitForMultipleObjects(2, Handles, false, wclWinAPI.INFINITE))
        {
          case wclWinAPI.WAIT_OBJECT_0:
            return wclDecodeToshibaError(Marshal.ReadInt32(FStatus));
          case wclWinAPI.WAIT_OBJECT_0 + 1:
            return 196614;
          default:
            return 196617;
        }
      }

      /// <summary>
      /// Acquires channel, message ID, buffers, events, window thread, COM number, virtual port,
      /// connection, disconnect notice and file handle in that order. Each failure calls
      /// HalDisconnect, which releases whatever was acquired so far.
      /// </summary>
      protected override int HalConnect(IntPtr Event)
      {
        // With Channel 0 the channel comes from SDP: the first remote service whose UUID equals
        // Service supplies it. A failed lookup or no match leaves 0, which fails with 327734.
        byte RfChannel = Channel;
        if (RfChannel == 0)
        {
          soldeTixService[] Services;
          if (Radio.EnumRemoteServices(Address, Service, out Services) == wclErrors.WCL_E_SUCCESS && Services != null)
          {
            for (int i = 0; i < Services.Length; i++)
            {
              if (Services[i].Uuid == Service)
              {
                RfChannel = Services[i].Channel;
                break;
              }
            }
          }
        }
        if (RfChannel == 0)
          return 327734;

        FCommMsg = wclUser32.RegisterWindowMessage(WCL_TOSHIBA_RFCOMM_CLIENT_MESSAGE);
        if (FCommMsg == 0)
          return 0x00050051;

        // One null check covers all three buffers; HalDisconnect frees whichever of them were
        // allocated.
        FCID = wclHelpers.AllocHGlobal(2);
        FDevAddr = wclHelpers.AllocHGlobal(6);
        FStatus = wclHelpers.AllocHGlobal(4);
        if (FCID == IntPtr.Zero || FDevAddr == IntPtr.Zero || FStatus == IntPtr.Zero)
        {
          HalDisconnect();
          return wclErrors.WCL_E_OUT_OF_MEMORY;
        }

        byte[] Addr;
        // The address is converted into its 6-byte form and copied to FDevAddr for the connect and
        // notify calls.
        wclConvertAddress(Address, out Addr);
        Marshal.Copy(Addr, 0, FDevAddr, 6);

        // Auto-reset so that the start-up signal, consumed by WaitForSingleObject below, leaves
        // the event clear for the connect-end signal WaitConnect waits for.
        FConnectEvent = wclWinAPI.CreateEvent(IntPtr.Zero, false, false, null);
        if (FConnectEvent == IntPtr.Zero)
        {
          HalDisconnect();
          return 327742;
        }

        FDisconnectEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
        if (FDisconnectEvent == IntPtr.Zero)
        {
          HalDisconnect();
          return 327741;
        }

        try
        {
          FThread = new System.Threading.Thread(ThreadProc);
        }
        catch
        {
          FThread = null;
        }
        if (FThread == null)
        {
          HalDisconnect();
          return 327765;
        }
        // Blocks until the window thread reports, because FWnd is passed to the connect and notify
        // calls below.
        FThread.Start();
        wclWinAPI.WaitForSingleObject(FConnectEvent, wclWinAPI.INFINITE);
        int Res = FThreadInitResult;
        if (Res != wclErrors.WCL_E_SUCCESS)
        {
          HalDisconnect();
          return Res;
        }

        // The database is opened only to claim a free number and closed at once; the number stays
        // claimed until HalDisconnect releases it. For example, number 5 gives the port name
        // "COM5".
        wclComDatabase ComDb = new wclComDatabase();
        Res = ComDb.Open();
        if (Res == wclErrors.WCL_E_SUCCESS)
        {
          Res = ComDb.ClaimPort(out FComPortNumber);
          ComDb.Close();
        }
        if (Res != wclErrors.WCL_E_SUCCESS)
        {
          HalDisconnect();
          return Res;
        }
        FComPortName = "COM" + FComPortNumber.ToString();

        // The status word is cleared before each stack call, so a value left by an earlier call is
        // not decoded as this call's error.
        Marshal.WriteInt32(FStatus, 0);
        if (!BtCreateCOMM(FComPortName, 0, WCL_TOSHIBA_RFCOMM_PSM, FStatus))
        {
          Res = wclDecodeToshibaError(Marshal.ReadInt32(FStatus));
          HalDisconnect();
          return Res;
        }
        // From here on, teardown must disconnect and destroy the virtual port.
        FCreated = true;

        Marshal.WriteInt32(FStatus, 0);
        // A false return fails at once with the decoded status. A true return only starts the
        // connect; its outcome arrives later as a message, and WaitConnect collects it unless the
        // caller's Event fires first.
        if (!BtConnectCOMM2(FComPortName, FDevAddr, RfChannel, WCL_TOSHIBA_RFCOMM_PSM, FCID, 0, FStatus,
          FWnd, FCommMsg, new IntPtr(WCL_TOSHIBA_LPARAM_CONNECT)))
        {
          Res = wclDecodeToshibaError(Marshal.ReadInt32(FStatus));
        }
        else
          Res = WaitConnect(Event);
        if (Res != wclErrors.WCL_E_SUCCESS)
        {
          HalDisconnect();
          return Res;
        }

        Marshal.WriteInt32(FStatus, 0);
        // Registers for disconnect notices on the same window and message, tagged with
        // WCL_TOSHIBA_LPARAM_DISCONNECT so WndProc routes them to FDisconnectEvent.
        if (!BtNotifyCOMM(FComPortName, WCL_TOSBTAPI_COM_NOTIFY_DISCONNECT, FDevAddr, FCID, FStatus,
          FWnd, FCommMsg, new IntPtr(WCL_TOSHIBA_LPARAM_DISCONNECT)))
        {
          Res = wclDecodeToshibaError(Marshal.ReadInt32(FStatus));
          HalDisconnect();
          return Res;
        }

        // Opens the port through the device namespace, without sharing and with
        // FILE_FLAG_OVERLAPPED, which the read loop's overlapped reads require; "COM12" opens as
        // \\.\COM12.
        FComPort = wclWinAPI.CreateFile(@"\\.\" + FComPortName,
          wclWinAPI.GENERIC_READ | wclWinAPI.GENERIC_WRITE, 0, IntPtr.Zero,
          wclWinAPI.OPEN_EXISTING, wclWinAPI.FILE_FLAG_OVERLAPPED, IntPtr.Zero);
        if (FComPort == wclWinAPI.INVALID_HANDLE_VALUE)
        {
          HalDisconnect();
          return 327756;
        }

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Runs the shared read loop until close, remote disconnect or a read failure; the loop
      /// reports endings itself through NotifyClosed, so the result is always success.
      /// </summary>
      protected override int HalCommunicate(IntPtr Event)
      {
        wclToshibaReadComPort(FComPort, Event, FDisconnectEvent, GetReadBufferSize, NotifyDataReceived, NotifyClosed);
        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Serves both normal disconnection and every failure path of HalConnect, so each step checks
      /// its own state and resets it. The handle is closed before the port is destroyed and the
      /// port before its COM number is released. The window thread is joined before the events its
      /// WndProc sets are closed and the buffers handed to the stack are freed.
      /// </summary>
      protected override int HalDisconnect()
      {
        int StackError;

        if (FComPort != wclWinAPI.INVALID_HANDLE_VALUE)
        {
          wclWinAPI.CloseHandle(FComPort);
          FComPort = wclWinAPI.INVALID_HANDLE_VALUE;
        }

        if (FCreated)
        {
          BtDisconnectCOMM(FComPortName, out StackError);
          BtDestroyCOMM(FComPortName, out StackError);
          FCreated = false;
        }

        if (FComPortNumber != 0)
        {
          wclComDatabase ComDb = new wclComDatabase();
          if (ComDb.Open() == wclErrors.WCL_E_SUCCESS)
          {
            ComDb.ReleasePort(FComPortNumber);
            ComDb.Close();
          }
          FComPortNumber = 0;
          FComPortName = "";
        }

        if (FThread != null)
        {
          // WM_CLOSE ends the window thread through WM_DESTROY and WM_QUIT. If window creation had
          // failed, the thread has already returned and Join comes back at once.
          if (FWnd != IntPtr.Zero)
            wclUser32.PostMessage(FWnd, wclUser32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
          FThread.Join();
          FThread = null;
        }

        if (FDisconnectEvent != IntPtr.Zero)
        {
          wclWinAPI.CloseHandle(FDisconnectEvent);
          FDisconnectEvent = IntPtr.Zero;
        }
        if (FConnectEvent != IntPtr.Zero)
        {
          wclWinAPI.CloseHandle(FConnectEvent);
          FConnectEvent = IntPtr.Zero;
        }

        if (FStatus != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
        }
        if (FDevAddr != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(FDevAddr);
          FDevAddr = IntPtr.Zero;
        }
        if (FCID != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(FCID);
          FCID = IntPtr.Zero;
        }

        // Clears the message ID and start-up result so a later HalConnect starts from the
        // constructor's state.
        FCommMsg = 0;
        FThreadInitResult = wclErrors.WCL_E_SUCCESS;

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Writes, size queries and size changes all go to the overlapped port handle opened in
      /// HalConnect.
      /// </summary>
      protected override int HalWrite(byte[] Data, out uint Written)
      {
        return wclToshibaWrite(FComPort, Data, out Written);
      }

      protected override int HalGetReadBufferSize(out uint Size)
      {
        return wclToshibaGetReadBufferSize(FComPort, out Size);
      }

      protected override int HalGetWriteBufferSize(out uint Size)
      {
        return wclToshibaGetWriteBufferSize(FComPort, out Size);
      }

      protected override int HalSetReadBufferSize(uint Size)
      {
        return wclToshibaSetReadBufferSize(FComPort, Size);
      }

      protected override int HalSetWriteBufferSize(uint Size)
      {
        return wclToshibaSetWriteBufferSize(FComPort, Size);
      }

      /// <summary>
      /// Marks every resource as absent, matching the checks HalDisconnect uses.
      /// </summary>
      public wclToshibaRfCommClientConnection(soldeTixRadio Radio)
        : base(Radio)
      {
        FComPort = wclWinAPI.INVALID_HANDLE_VALUE;
        FComPortName = "";
        FComPortNumber = 0;
        FCreated = false;
        FCID = IntPtr.Zero;
        FDevAddr = IntPtr.Zero;
        FStatus = IntPtr.Zero;

        FCommMsg = 0;
        FConnectEvent = IntPtr.Zero;
        FDisconnectEvent = IntPtr.Zero;

        FThread = null;
        FThreadInitResult = wclErrors.WCL_E_SUCCESS;
        FWnd = IntPtr.Zero;
      }
    }

    #endregion

    #region Server client connection

    // Parameters the server passes to a new client connection.
    private class wclToshibaServerClientConnectionParams
    {
      /// <summary>
      /// Address is the converted form of the six bytes the stack left in FDevAddr; ComPort and
      /// DisconnectEvent belong to the server, which closes them.
      /// </summary>
      public long Address;
      public IntPtr ComPort;
      public IntPtr DisconnectEvent;
      public wclToshibaRfCommServerConnection Server;
    }

    // A remote client connected to the virtual COM port of the server.
    private class wclToshibaRfCommServerClientConnection : wclRfCommServerClientConnection
    {
      /// <summary>
      /// Taken from the server: this connection never closes the port handle or the disconnect
      /// event.
      /// </summary>
      private IntPtr FComPort;
      private IntPtr FDiscEvent;
      private wclToshibaRfCommServerConnection FServer;

      /// <summary>
      /// Takes the port, disconnect event, server and remote address from the params HalListen
      /// built; nothing here can fail.
      /// </summary>
      protected override int HalAccept()
      {
        wclToshibaServerClientConnectionParams Params = (wclToshibaServerClientConnectionParams)this.Params;

        FComPort = Params.ComPort;
        FDiscEvent = Params.DisconnectEvent;
        FServer = Params.Server;
        SetAddress(Params.Address);

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Same read loop as the client, but on the server's auto-reset disconnect event.
      /// </summary>
      protected override int HalCommunicate(IntPtr Event)
      {
        wclToshibaReadComPort(FComPort, Event, FDiscEvent, GetReadBufferSize, NotifyDataReceived, NotifyClosed);
        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Hands the port back to the server, which closes it and re-arms the notification; FServer
      /// is cleared after the first call, so a repeated call does not notify the server twice.
      /// </summary>
      protected override int HalDisconnect()
      {
        if (FServer != null)
        {
          FServer.ClientDisconnected();
          FServer = null;
        }
        FComPort = wclWinAPI.INVALID_HANDLE_VALUE;
        FDiscEvent = IntPtr.Zero;

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Writes and buffer size calls use the port handle taken from the server.
      /// </summary>
      protected override int HalWrite(byte[] Data, out uint Written)
      {
        return wclToshibaWrite(FComPort, Data, out Written);
      }

      protected override int HalGetReadBufferSize(out uint Size)
      {
        return wclToshibaGetReadBufferSize(FComPort, out Size);
      }

      protected override int HalGetWriteBufferSize(out uint Size)
      {
        return wclToshibaGetWriteBufferSize(FComPort, out Size);
      }

      protected override int HalSetReadBufferSize(uint Size)
      {
        return wclToshibaSetReadBufferSize(FComPort, Size);
      }

      protected override int HalSetWriteBufferSize(uint Size)
      {
        return wclToshibaSetWriteBufferSize(FComPort, Size);
      }

      public wclToshibaRfCommServerClientConnection()
      {
        FComPort = wclWinAPI.INVALID_HANDLE_VALUE;
        FDiscEvent = IntPtr.Zero;
        FServer = null;
      }
    }

    #endregion

    #region Server connection

    // The server publishes a virtual COM port of the stack bound to its
    // server channel and an SDP record. The stack reports connections of
    // remote clients to the port (BtNotifyCOMM) to the server's window.
    private partial class wclToshibaRfCommServerConnection : wclRfCommServerConnection
    {
      // BtNotifyCOMM notification message.
      private uint FCommMsg;
      // Re-arms the port notification after a client has gone.
      private uint FPortMsg;

      /// <summary>
      /// FInitEvent is manual-reset and set once by the window thread at the end of start-up;
      /// FConnectEvent and FDisconnectEvent are auto-reset and set by WndProc from stack notices.
      /// </summary>
      private IntPtr FConnectEvent;
      private IntPtr FDisconnectEvent;
      private IntPtr FInitEvent;
      /// <summary>
      /// Handle of the port while a client is connected, INVALID_HANDLE_VALUE otherwise; it is
      /// shared with the client connection but closed only by the server.
      /// </summary>
      private IntPtr FComPort;

      private string FComPortName;
      private uint FComPortNumber;
      /// <summary>
      /// Stays open from StartServer until StopServer, which releases the claimed number through
      /// it.
      /// </summary>
      private wclComDatabase FComDb;
      private IntPtr FCID;
      private IntPtr FDevAddr;
      /// <summary>
      /// Server channel; FScnAssigned is set only when the stack assigned it, so StopServer frees
      /// only a channel it was given, never a fixed Channel.
      /// </summary>
      private byte FScn;
      private bool FScnAssigned;
      /// <summary>
      /// Unmanaged copy of the SDP record handed to BtAddServiceRecord; FRecordHandle is the
      /// stack's handle for it and is 0 when none is published.
      /// </summary>
      private IntPtr FSdp;
      private IntPtr FStatus;
      private uint FRecordHandle;
      /// <summary>
      /// Local adapter address from BtGetLocalInfo2, used both to add and to remove the record.
      /// </summary>
      private byte[] FLocalAddr;

      private System.Threading.Thread FThread;
      private int FThreadInitResult;
      private IntPtr FWnd;
      private wclToshibaWnd FWndClass;

      #region Helpers

      /// <summary>
      /// If the second registration fails, the first ID is cleared, so the two IDs are set together
      /// or not at all.
      /// </summary>
      private int RegisterMessages()
      {
        FCommMsg = wclUser32.RegisterWindowMessage(WCL_TOSHIBA_RFCOMM_SERVER_COMM_MESSAGE);
        if (FCommMsg == 0)
          return 0x00050051;

        FPortMsg = wclUser32.RegisterWindowMessage(WCL_TOSHIBA_RFCOMM_SERVER_PORT_MESSAGE);
        if (FPortMsg == 0)
        {
          FCommMsg = 0;
          return 0x00050051;
        }

        return wclErrors.WCL_E_SUCCESS;
      }

      private void UnregisterMessages()
      {
        FCommMsg = 0;
        FPortMsg = 0;
      }

      /// <summary>
      /// Creates the three events in order; on a failure, DestroyEvents closes the ones already
      /// made and skips zero handles.
      /// </summary>
      private int CreateEvents()
      {
        FInitEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
        if (FInitEvent == IntPtr.Zero)
          return 327740;

        FConnectEvent = wclWinAPI.CreateEvent(IntPtr.Zero, false, false, null);
        if (FConnectEvent == IntPtr.Zero)
        {
          DestroyEvents();
          return 327742;
        }

        FDisconnectEvent = wclWinAPI.CreateEvent(IntPtr.Zero, false, false, null);
        if (FDisconnectEvent == IntPtr.Zero)
        {
          DestroyEvents();
          return 327741;
        }

        return wclErrors.WCL_E_SUCCESS;
      }

      private void DestroyEvents()
      {
        if (FDisconnectEvent != IntPtr.Zero)
        {
          wclWinAPI.CloseHandle(FDisconnectEvent);
          FDisconnectEvent = IntPtr.Zero;
        }

        if (FConnectEvent != IntPtr.Zero)
        {
          wclWinAPI.CloseHandle(FConnectEvent);
          FConnectEvent = IntPtr.Zero;
        }

        if (FInitEvent != IntPtr.Zero)
        {
          wclWinAPI.CloseHandle(FInitEvent);
          FInitEvent = IntPtr.Zero;
        }
      }

      /// <summary>
      /// WM_CLOSE makes WndProc stop the server and destroy the window, and the thread is then
      /// joined.
      /// </summary>
      private void TerminateThread()
      {
        if (FThread != null)
        {
          if (FWnd != IntPtr.Zero)
            wclUser32.PostMessage(FWnd, wclUser32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
          FThread.Join();
          FThread = null;
        }
      }

      // Builds the SDP record of the server: service class, L2CAP and
      // RFCOMM protocols (and the ones the application adds), public
      // browse group, profiles, service name and supported formats.
      private byte[] BuildSdpRecord()
      {
        ushort[] Protocols;
        soldeTixSdpProfile[] Profiles;
        byte[] Formats;
        uint Cod;
        // The application supplies extra protocol UUIDs, profile UUID and version pairs, and
        // format bytes; Cod is not used in the record.
        DoGetSdpAttributes(out Protocols, out Profiles, out Formats, out Cod);

        List<byte> Attrs = new List<byte>();

        // ServiceRecordHandle
        Attrs.AddRange(new byte[] { 0x09, 0x00, 0x00, 0x0A, 0x00, 0x00, 0x00, 0x00 });

        // ServiceClassIDList
        byte[] Uuid;
        // The service UUID is added as a 128-bit element; the sequence length 0x11 counts its
        // 1-byte header plus the 16 UUID bytes.
        wclConvertUuid(Service, out Uuid);
        Attrs.AddRange(new byte[] { 0x09, 0x00, 0x01, 0x35, 0x11, 0x1C });
        Attrs.AddRange(Uuid);

        // ProtocolDescriptorList
        int ProtoNum = (Protocols == null) ? 0 : Protocols.Length;
        // The length byte is 12 for the two fixed protocol entries (5 and 7 bytes, the second
        // ending with the server channel) plus 5 per extra protocol. Two extras give 12 + 10 = 22
        // (0x16).
        Attrs.AddRange(new byte[] { 0x09, 0x00, 0x04, 0x35, (byte)(0x0C + 5 * ProtoNum),
          0x35, 0x03, 0x19, 0x01, 0x00,
          0x35, 0x05, 0x19, 0x00, 0x03, 0x08, FScn });
        for (int i = 0; i < ProtoNum; i++)
          Attrs.AddRange(new byte[] { 0x35, 0x03, 0x19,
            wclHelpers.HiByte(Protocols[i]), wclHelpers.LoByte(Protocols[i]) });

        // BrowseGroupList: PublicBrowseRoot
        Attrs.AddRange(new byte[] { 0x09, 0x00, 0x05, 0x35, 0x03, 0x19, 0x10, 0x02 });

        // BluetoothProfileDescriptorList
        if (Profiles != null && Profiles.Length > 0)
        {
          // Each profile entry takes 8 bytes (2-byte sequence header, 3-byte UUID, 3-byte
          // version), so 3 profiles give a length byte of 24.
          Attrs.AddRange(new byte[] { 0x09, 0x00, 0x09, 0x35, (byte)(Profiles.Length * 8) });
          foreach (soldeTixSdpProfile Profile in Profiles)
            Attrs.AddRange(new byte[] { 0x35, 0x06,
              0x19, wclHelpers.HiByte(Profile.Uuid), wclHelpers.LoByte(Profile.Uuid),
              0x09, wclHelpers.HiByte(Profile.Version), wclHelpers.LoByte(Profile.Version) });
        }

        // ServiceName
        byte[] Name = System.Text.Encoding.UTF8.GetBytes(ServiceName);
        // The name is UTF-8 with a one-byte length; "Chat" gives 0x04 followed by its 4 bytes.
        Attrs.AddRange(new byte[] { 0x09, 0x01, 0x00, 0x25, (byte)Name.Length });
        Attrs.AddRange(Name);

        // SupportedFormatsList
        if (Formats != null && Formats.Length > 0)
        {
          // Each format is a 2-byte element, so 3 formats give a length byte of 6.
          Attrs.AddRange(new byte[] { 0x09, 0x03, 0x03, 0x35, (byte)(Formats.Length * 2) });
          foreach (byte Format in Formats)
            Attrs.AddRange(new byte[] { 0x08, Format });
        }

        List<byte> Record = new List<byte>();
        // All attributes are wrapped in one sequence. Up to 255 bytes take a one-byte length after
        // 0x35; longer lists take a two-byte big-endian length after 0x36, e.g. 300 bytes give
        // 0x36 0x01 0x2C.
        if (Attrs.Count > 0xFF)
          Record.AddRange(new byte[] { 0x36, (byte)(Attrs.Count >> 8), (byte)(Attrs.Count & 0xFF) });
        else
          Record.AddRange(new byte[] { 0x35, (byte)Attrs.Count });
        Record.AddRange(Attrs);

        return Record.ToArray();
      }

      // Called in the window thread: takes a server channel, creates the
      // virtual COM port on it, publishes the SDP record and asks the
      // stack to notify the port connections.
      private int StartServer()
      {
        int StackError;
        BTLOCALDEVINFO2 Info;
        // The local address is kept because adding and later removing the SDP record both need it.
        if (!BtGetLocalInfo2(out Info, out StackError))
          return wclDecodeToshibaError(StackError);
        FLocalAddr = Info.BdAddr;

        // A fixed Channel is used as given; Channel 0 asks the stack for a free channel, which
        // StopServer frees later.
        if (Channel != 0)
          FScn = Channel;
        else
        {
          if (!BtAssignSCN(out FScn, out StackError))
            return wclDecodeToshibaError(StackError);
          FScnAssigned = true;
        }

        // The database stays open in FComDb; if opening or claiming fails, the StopServer call
        // that ThreadProc makes on failure still closes it.
        FComDb = new wclComDatabase();
        int Res = FComDb.Open();
        if (Res == wclErrors.WCL_E_SUCCESS)
          Res = FComDb.ClaimPort(out FComPortNumber);
        if (Res != wclErrors.WCL_E_SUCCESS)
          return Res;
        FComPortName = "COM" + FComPortNumber.ToString();

        Marshal.WriteInt32(FStatus, 0);
        // Unlike the client, the port is created on the server channel FScn. On failure the name
        // is cleared, so StopServer does not destroy a port that was never created.
        if (!BtCreateCOMM(FComPortName, FScn, WCL_TOSHIBA_RFCOMM_PSM, FStatus))
        {
          FComPortName = "";
          return wclDecodeToshibaError(Marshal.ReadInt32(FStatus));
        }

        // The record embeds FScn, so it is built only once the channel is known.
        byte[] Record = BuildSdpRecord();
        FSdp = wclHelpers.AllocHGlobal(Record.Length);
        if (FSdp == IntPtr.Zero)
          return wclErrors.WCL_E_OUT_OF_MEMORY;
        Marshal.Copy(Record, 0, FSdp, Record.Length);

        // A failure leaves the partial state for StopServer, which ThreadProc calls right after.
        if (!BtAddServiceRecord(FLocalAddr, (uint)Record.Length, FSdp, out FRecordHandle, out StackError))
          return wclDecodeToshibaError(StackError);

        // StartServer runs on the window thread, so FWnd already exists when NotifyPort passes it
        // to the stack.
        return NotifyPort();
      }

      // Called in the window thread: releases everything StartServer took.
      private void StopServer()
      {
        int StackError;

        // Undoes StartServer in reverse order: port handle, SDP record (removed before its buffer
        // is freed), virtual port, COM number, then channel. Every step is checked, so it also
        // undoes a start that failed part-way.
        if (FComPort != wclWinAPI.INVALID_HANDLE_VALUE)
        {
          wclWinAPI.CloseHandle(FComPort);
          FComPort = wclWinAPI.INVALID_HANDLE_VALUE;
        }

        if (FRecordHandle != 0)
        {
          BtRemoveServiceRecord(FLocalAddr, FRecordHandle, out StackError);
          FRecordHandle = 0;
        }

        if (FSdp != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(FSdp);
          FSdp = IntPtr.Zero;
        }

        if (FComPortName != "")
        {
          BtDisconnectCOMM(FComPortName, out StackError);
          BtDestroyCOMM(FComPortName, out StackError);
          FComPortName = "";
        }

        if (FComDb != null)
        {
          if (FComPortNumber != 0)
            FComDb.ReleasePort(FComPortNumber);
          FComDb.Close();
          FComDb = null;
          FComPortNumber = 0;
        }

        if (FScnAssigned)
        {
          BtFreeSCN(FScn, out StackError);
          FScnAssigned = false;
        }
        // FScn is cleared even when it came from Channel, so the next start chooses the channel
        // again.
        FScn = 0;
      }

      // The address and CID are cleared first: the stack takes the address
      // as the device to wait for and fills both for the next client.
      private int NotifyPort()
      {
        wclHelpers.ZeroHGlobal(FDevAddr, 6);
        wclHelpers.ZeroHGlobal(FCID, 2);
        Marshal.WriteInt32(FStatus, 0);
        // Connect and disconnect notices both go to FWnd as FCommMsg; lParam is zero because
        // WndProc tells them apart by the code in wParam alone.
        if (!BtNotifyCOMM(FComPortName, WCL_TOSBTAPI_COM_NOTIFY_CONNECT | WCL_TOSBTAPI_COM_NOTIFY_DISCONNECT,
          FDevAddr, FCID, FStatus, FWnd, FCommMsg, IntPtr.Zero))
        {
          return wclDecodeToshibaError(Marshal.ReadInt32(FStatus));
        }
        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Runs StartServer on the window thread, so every stack call that names FWnd is made from
      /// the thread owning it. FInitEvent is set on every path, always after FThreadInitResult is
      /// written.
      /// </summary>
      private void ThreadProc()
      {
        FWnd = wclUser32.wclCreateWindow("WindowForToshibaRfCommServer");
        if (FWnd == IntPtr.Zero)
        {
          FThreadInitResult = 327760;
          wclWinAPI.SetEvent(FInitEvent);
          return;
        }

        try
        {
          FWndClass = new wclToshibaWnd(FWnd);
        }
        catch
        {
          FWndClass = null;
        }
        if (FWndClass == null)
        {
          wclUser32.wclDestroyWindow(FWnd);
          FWnd = IntPtr.Zero;
          FThreadInitResult = 327760;
          wclWinAPI.SetEvent(FInitEvent);
          return;
        }

        FWndClass.OnMessage += WndProc;

        // On failure the partial start is undone, the handler is detached and the window destroyed
        // here directly, and the thread ends without pumping messages.
        FThreadInitResult = StartServer();
        if (FThreadInitResult != wclErrors.WCL_E_SUCCESS)
        {
          StopServer();
          FWndClass.OnMessage -= WndProc;
          FWndClass.ReleaseHandle();
          FWndClass = null;
          wclUser32.wclDestroyWindow(FWnd);
          FWnd = IntPtr.Zero;
          wclWinAPI.SetEvent(FInitEvent);
          return;
        }

        wclWinAPI.SetEvent(FInitEvent);

        wclUser32.MSG Msg;
        while (wclUser32.GetMessage(out Msg, IntPtr.Zero, 0, 0))
        {
          wclUser32.TranslateMessage(ref Msg);
          wclUser32.DispatchMessage(ref Msg);
        }
      }

      /// <summary>
      /// WM_CLOSE stops the server before destroying the window, so the port, record and channel
      /// are released on the window thread.
      /// </summary>
      private bool WndProc(uint uMsg, IntPtr wParam, IntPtr lParam)
      {
        switch (uMsg)
        {
          case wclUser32.WM_DESTROY:
            FWndClass.OnMessage -= WndProc;
            FWndClass.ReleaseHandle();
            FWndClass = null;
            FWnd = IntPtr.Zero;
            wclUser32.PostQuitMessage(0);
            return true;

          case wclUser32.WM_CLOSE:
            StopServer();
            wclUser32.wclDestroyWindow(FWnd);
            return true;
        }

        // Connect notices wake HalListen through FConnectEvent, and disconnect notices wake the
        // reading client through FDisconnectEvent.
        if (uMsg == FCommMsg)
        {
          int Code = wParam.ToInt32();
          if (Code == TOSBTAPI_NM_NOTIFYCOMM_CONNECTED)
            wclWinAPI.SetEvent(FConnectEvent);
          else
          {
            if (Code == TOSBTAPI_NM_NOTIFYCOMM_DISCONNECTED)
              wclWinAPI.SetEvent(FDisconnectEvent);
          }
          return true;
        }

        // Posted by ClientDisconnected: disconnects the port from the client that has gone and
        // arms the notification again. This is skipped once StopServer has cleared the name.
        if (uMsg == FPortMsg)
        {
          if (FComPortName != "")
          {
            int StackError;
            BtDisconnectCOMM(FComPortName, out StackError);
            NotifyPort();
          }
          return true;
        }

        return false;
      }

      // Called by the client connection when it has gone: the port is
      // closed and the server waits for the next client.
      internal void ClientDisconnected()
      {
        // Closing the shared handle lets the next client's CreateFile succeed, since the port was
        // opened without sharing.
        if (FComPort != wclWinAPI.INVALID_HANDLE_VALUE)
        {
          wclWinAPI.CloseHandle(FComPort);
          FComPort = wclWinAPI.INVALID_HANDLE_VALUE;
        }

        // The re-arm is posted rather than done here so it runs on the window thread; it is
        // skipped once the window is gone.
        if (FWnd != IntPtr.Zero)
          wclUser32.PostMessage(FWnd, FPortMsg, IntPtr.Zero, IntPtr.Zero);
      }

      #endregion Helpers

      /// <summary>
      /// Each FConnectEvent signal means the stack has connected a client; the opened port goes to
      /// that client through a new client connection.
      /// </summary>
      protected override int HalListen(IntPtr Event)
      {
        IntPtr[] Handles = new IntPtr[2];
        Handles[0] = Event;
        Handles[1] = FConnectEvent;

        while (true)
        {
          uint Res = wclWinAPI.WaitForMultipleObjects(2, Handles, false, wclWinAPI.INFINITE);
          // Anything but the connect event, including the close event at index 0 or a failed wait,
          // ends listening with success.
          if (Res != wclWinAPI.WAIT_OBJECT_0 + 1)
            break;

          // Drops a disconnect notice that came while no client was reading
          // (the server's own BtDisconnectCOMM): waiting on the auto-reset
          // event resets it.
          wclWinAPI.WaitForSingleObject(FDisconnectEvent, 0);

          // A client has connected to the port: open it and pass it to
          // the new client connection.
          byte[] Addr = new byte[6];
          // The address is copied out now because NotifyPort clears FDevAddr when the port is
          // re-armed after this client.
          Marshal.Copy(FDevAddr, Addr, 0, 6);

          FComPort = wclWinAPI.CreateFile(@"\\.\" + FComPortName,
            wclWinAPI.GENERIC_READ | wclWinAPI.GENERIC_WRITE, 0, IntPtr.Zero,
            wclWinAPI.OPEN_EXISTING, wclWinAPI.FILE_FLAG_OVERLAPPED, IntPtr.Zero);
          // If the port cannot be opened, the client is dropped through the disconnect path, which
          // re-arms the notification for the next one.
          if (FComPort == wclWinAPI.INVALID_HANDLE_VALUE)
          {
            ClientDisconnected();
            continue;
          }

          wclToshibaServerClientConnectionParams Params = new wclToshibaServerClientConnectionParams();
          Params.Address = wclConvertAddress(Addr);
          Params.ComPort = FComPort;
          Params.DisconnectEvent = FDisconnectEvent;
          Params.Server = this;

          // A client connection that cannot be created is handled as gone, so the handle is closed
          // and the notification re-armed.
          if (CreateNewClientConnection(Params) != wclErrors.WCL_E_SUCCESS)
            ClientDisconnected();
        }

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// The window thread is ended first, so StopServer runs on it and no WndProc can set an event
      /// afterwards; only then are the events closed and the buffers freed.
      /// </summary>
      protected override int HalClose()
      {
        TerminateThread();
        DestroyEvents();
        UnregisterMessages();

        Marshal.FreeHGlobal(FStatus);
        FStatus = IntPtr.Zero;
        Marshal.FreeHGlobal(FDevAddr);
        FDevAddr = IntPtr.Zero;
        Marshal.FreeHGlobal(FCID);
        FCID = IntPtr.Zero;

        FThreadInitResult = wclErrors.WCL_E_SUCCESS;

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Each accepted client becomes a server client connection whose HalAccept reads the params
      /// HalListen built.
      /// </summary>
      protected override wclServerClientConnection HalCreateClient()
      {
        return new wclToshibaRfCommServerClientConnection();
      }
    }

    #endregion
  }
}
