/*
 * Implements the Bluetooth transport for two connection types by calling the native Bt* API. For
 * the client type, HalConnect allocates unmanaged buffers, registers window messages and creates
 * events. It then starts a thread that owns a message-only window, opens a control channel and
 * then a data channel, and waits on events that the window procedure sets when the native layer
 * posts back. HalCommunicate then waits on the caller's stop event, the disconnect event and the
 * data event, and passes each received report up to ProcessReport. HalWrite frames outgoing
 * reports. The structs at the end are pack-1 marshaling layouts for the native calls.
 */
using System;
using System.Runtime.InteropServices;

using wclCommon;
using wclCommunication;

namespace soldeTix
{
  internal static partial class wclToshiba
  {
    private partial class wclToshibaRfCommServerConnection : wclRfCommServerConnection
    {
      /// <summary>
      /// Builds the server-side resources in a fixed order: unmanaged buffers, then window message
      /// ids, then events, then the worker thread. Each failure branch releases exactly what was
      /// built before it, in reverse order, and zeroes the pointers so later teardown does not free
      /// them twice.
      /// </summary>
      protected override int HalPrepare()
      {
        // Unmanaged buffers of 2, 6 and 4 bytes are handed to the native layer, which fills them
        // in later, so they must outlive this call and cannot be managed arrays.
        FCID = wclHelpers.AllocHGlobal(2);
        if (FCID == IntPtr.Zero)
          return wclErrors.WCL_E_OUT_OF_MEMORY;

        FDevAddr = wclHelpers.AllocHGlobal(6);
        if (FDevAddr == IntPtr.Zero)
        {
          Marshal.FreeHGlobal(FCID);
          FCID = IntPtr.Zero;
          return wclErrors.WCL_E_OUT_OF_MEMORY;
        }

        FStatus = wclHelpers.AllocHGlobal(4);
        if (FStatus == IntPtr.Zero)
        {
          Marshal.FreeHGlobal(FDevAddr);
          FDevAddr = IntPtr.Zero;
          Marshal.FreeHGlobal(FCID);
          FCID = IntPtr.Zero;
          return wclErrors.WCL_E_OUT_OF_MEMORY;
        }

        // Message ids must be registered before the thread starts, because the window procedure
        // compares incoming messages against them.
        int Error = RegisterMessages();
        if (Error != wclErrors.WCL_E_SUCCESS)
        {
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
          Marshal.FreeHGlobal(FDevAddr);
          FDevAddr = IntPtr.Zero;
          Marshal.FreeHGlobal(FCID);
          FCID = IntPtr.Zero;
          return Error;
        }

        // Events come before the thread because the thread signals FInitEvent when its setup ends,
        // and this method blocks on that event.
        Error = CreateEvents();
        if (Error != wclErrors.WCL_E_SUCCESS)
        {
          UnregisterMessages();
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
          Marshal.FreeHGlobal(FDevAddr);
          FDevAddr = IntPtr.Zero;
          Marshal.FreeHGlobal(FCID);
          FCID = IntPtr.Zero;
          return Error;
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
          DestroyEvents();
          UnregisterMessages();
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
          Marshal.FreeHGlobal(FDevAddr);
          FDevAddr = IntPtr.Zero;
          Marshal.FreeHGlobal(FCID);
          FCID = IntPtr.Zero;
          return 327766;
        }

        // The thread must report its setup result through FThreadInitResult and then signal
        // FInitEvent; the infinite wait relies on the thread signalling on every path.
        FThread.Start();
        wclWinAPI.WaitForSingleObject(FInitEvent, wclWinAPI.INFINITE);
        Error = FThreadInitResult;
        // The assigned channel is published only when thread setup succeeded; FScn is expected to
        // have been filled during that setup.
        if (Error == wclErrors.WCL_E_SUCCESS)
          SetAssignedChannel(FScn);
        if (Error != wclErrors.WCL_E_SUCCESS)
        {
          // On failure the thread is stopped first, before the events and messages it may still be
          // using are destroyed.
          TerminateThread();
          DestroyEvents();
          UnregisterMessages();
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
          Marshal.FreeHGlobal(FDevAddr);
          FDevAddr = IntPtr.Zero;
          Marshal.FreeHGlobal(FCID);
          FCID = IntPtr.Zero;
        }

        return Error;
      }

      /// <summary>
      /// Starts every handle and buffer in its empty state so that the prepare and teardown paths
      /// can tell what has been created.
      /// </summary>
      public wclToshibaRfCommServerConnection(soldeTixRadio Radio)
        : base(Radio)
      {
        FCommMsg = 0;
        FPortMsg = 0;

        FConnectEvent = IntPtr.Zero;
        FDisconnectEvent = IntPtr.Zero;
        FInitEvent = IntPtr.Zero;
        // FComPort uses INVALID_HANDLE_VALUE rather than zero as its empty marker, unlike the
        // other handles here.
        FComPort = wclWinAPI.INVALID_HANDLE_VALUE;

        FComPortName = "";
        FComPortNumber = 0;
        FCID = IntPtr.Zero;
        FDevAddr = IntPtr.Zero;
        FScn = 0;
        FSdp = IntPtr.Zero;
        FStatus = IntPtr.Zero;
        FRecordHandle = 0;

        FThread = null;
        FThreadInitResult = wclErrors.WCL_E_SUCCESS;
        FWnd = IntPtr.Zero;
      }
    }

    /// <summary>
    /// Client connection with two native channels, one for control and one for data. A private
    /// thread with a hidden window receives the native callbacks as registered window messages and
    /// turns them into event signals.
    /// </summary>
    private class wclToshibaWiiRemoteClientConnection : wclWiiRemoteClientConnection
    {
      /// <summary>
      /// Unmanaged BTNOTIFYINFO block that BtNotify fills; WndProc reads bNotifyCode from it when
      /// the disconnect message arrives.
      /// </summary>
      private IntPtr FInfo;
      /// <summary>
      /// Four-byte native status word; the Bt* calls write their result code here, and WaitConnect
      /// decodes it after the connect event fires.
      /// </summary>
      private IntPtr FStatus;

      /// <summary>
      /// Owns FWnd and runs its message loop; only that thread may destroy the window, which is why
      /// teardown posts WM_CLOSE instead of destroying the window directly.
      /// </summary>
      private System.Threading.Thread FThread;
      private int FThreadInitResult;
      private IntPtr FWnd;
      /// <summary>
      /// Wraps FWnd and routes its messages to WndProc through the OnMessage event.
      /// </summary>
      private wclToshibaWnd FWndClass;

      /// <summary>
      /// Registered message ids passed to BtConnect and BtNotify as the notification messages; zero
      /// means not registered.
      /// </summary>
      private uint FConnectMessage;
      private uint FDataMsg;
      private uint FDisconnectMessage;

      /// <summary>
      /// Channel ids returned by the native connect calls; zero means the channel is not open, and
      /// ProcessWMClose relies on that when it skips disconnects.
      /// </summary>
      private ushort FDataCid;
      private ushort FCtrlCid;

      /// <summary>
      /// Used twice: first it signals that the thread has finished its setup, then, after a Reset,
      /// it signals that a channel connect has finished.
      /// </summary>
      private System.Threading.ManualResetEvent FConnectEvent;
      /// <summary>
      /// Auto-reset, so each wake of HalCommunicate consumes one data notification.
      /// </summary>
      private System.Threading.AutoResetEvent FDataEvent;
      private System.Threading.ManualResetEvent FDisconnectEvent;

      #region Helpers

      /// <summary>
      /// Registers the three message names in order; on a failure it zeroes the ids already
      /// obtained and returns a distinct error code for each step.
      /// </summary>
      private int RegisterMessages()
      {
        FConnectMessage = wclUser32.RegisterWindowMessage(WCL_TOSHIBA_WII_REMOTE_CONNECT_MESSAGE);
        if (FConnectMessage == 0)
          return 327842;

        FDisconnectMessage = wclUser32.RegisterWindowMessage(WCL_TOSHIBA_WII_REMOTE_DISCONNECT_MESSAGE);
        if (FDisconnectMessage == 0)
        {
          FConnectMessage = 0;
          return 327843;
        }

        FDataMsg = wclUser32.RegisterWindowMessage(WCL_TOSHIBA_WII_REMOTE_DATA_MESSAGE);
        if (FDataMsg == 0)
        {
          FDisconnectMessage = 0;
          FConnectMessage = 0;
          return 327844;
        }

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Window message registrations cannot be undone in Win32, so this only clears the ids so
      /// that no later message matches them.
      /// </summary>
      private void UnregisterMessages()
      {
        FConnectMessage = 0;
        FDataMsg = 0;
        FDisconnectMessage = 0;
      }

      /// <summary>
      /// Creates the connect, disconnect and data events in that order; a failure closes the events
      /// already made, in reverse order.
      /// </summary>
      private int CreateEvents()
      {
        try
        {
          FConnectEvent = new System.Threading.ManualResetEvent(false);
        }
        catch
        {
          FConnectEvent = null;
        }
        if (FConnectEvent == null)
          return 327742;

        try
        {
          FDisconnectEvent = new System.Threading.ManualResetEvent(false);
        }
        catch
        {
          FDisconnectEvent = null;
        }
        if (FDisconnectEvent == null)
        {
          FConnectEvent.Close();
          FConnectEvent = null;
          return 327741;
        }

        try
        {
          FDataEvent = new System.Threading.AutoResetEvent(false);
        }
        catch
        {
          FDataEvent = null;
        }
        if (FDataEvent == null)
        {
          FDisconnectEvent.Close();
          FDisconnectEvent = null;
          FConnectEvent.Close();
          FConnectEvent = null;
          return 327845;
        }

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Closes in reverse creation order and tolerates null fields, so it is safe after a partial
      /// CreateEvents.
      /// </summary>
      private void DestroyEvents()
      {
        if (FDataEvent != null)
        {
          FDataEvent.Close();
          FDataEvent = null;
        }

        if (FDisconnectEvent != null)
        {
          FDisconnectEvent.Close();
          FDisconnectEvent = null;
        }

        if (FConnectEvent != null)
        {
          FConnectEvent.Close();
          FConnectEvent = null;
        }
      }

      /// <summary>
      /// Starts ThreadProc immediately; callers must then wait on FConnectEvent for the setup
      /// result before they use FWnd.
      /// </summary>
      private int CreateThread()
      {
        try
        {
          FThread = new System.Threading.Thread(ThreadProc);
        }
        catch
        {
          FThread = null;
        }
        if (FThread == null)
          return 327765;

        FThread.Start();

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Stops the thread through its own window: WM_CLOSE leads to ProcessWMClose, then to
      /// WM_DESTROY, then to PostQuitMessage, which ends GetMessage, so Join returns.
      /// </summary>
      private void TerminateThread()
      {
        if (FThread != null)
        {
          // When the thread failed setup, FWnd is zero and the thread has already returned, so
          // Join alone is enough.
          if (FWnd != IntPtr.Zero)
            wclUser32.PostMessage(FWnd, wclUser32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
          // Blocks until the message loop exits, so the events and buffers can be released
          // afterwards without the window thread touching them.
          FThread.Join();
          FThread = null;
        }
      }

      /// <summary>
      /// Runs on the window thread. It cancels the disconnect notification, closes the data channel
      /// before the control channel, and then destroys the window, which triggers WM_DESTROY.
      /// </summary>
      private void ProcessWMClose()
      {
        int Error;
        // Cancels first so that closing the control channel below does not post a disconnect
        // notification to a window that is about to go away.
        BtCancelNotify(FCtrlCid, out Error);

        if (FDataCid != 0)
        {
          BtDisconnect(FDataCid, out Error);
          FDataCid = 0;
        }
        if (FCtrlCid != 0)
        {
          BtDisconnect(FCtrlCid, out Error);
          FCtrlCid = 0;
        }
        // Destroying the window sends WM_DESTROY synchronously, which runs ProcessWMDestroy before
        // this call returns.
        wclUser32.wclDestroyWindow(FWnd);
        FWnd = IntPtr.Zero;
      }

      /// <summary>
      /// Unhooks WndProc and releases the window wrapper; PostQuitMessage then makes GetMessage
      /// return false, which ends ThreadProc.
      /// </summary>
      private void ProcessWMDestroy()
      {
        FWndClass.OnMessage -= WndProc;
        FWndClass.ReleaseHandle();
        FWndClass = null;
        FWnd = IntPtr.Zero;
        wclUser32.PostQuitMessage(0);
      }

      /// <summary>
      /// Thread body. It creates the hidden window, wires it to WndProc, reports the result through
      /// FThreadInitResult plus FConnectEvent, and pumps messages until a quit message arrives.
      /// </summary>
      private void ThreadProc()
      {
        FWnd = wclUser32.wclCreateWindow("WindowForToshibaWiIRemoteClient");
        if (FWnd == IntPtr.Zero)
        {
          FThreadInitResult = 327760;
          // Signals even on failure, so that HalConnect, which waits without a timeout, wakes up
          // and reads the error.
          FConnectEvent.Set();
          return;
        }

        try
        {
          FWndClass = new wclToshibaWnd(FWnd);
        }
        catch
        {
          FThreadInitResult = 327760;
        }
        if (FThreadInitResult != wclErrors.WCL_E_SUCCESS)
        {
          wclUser32.wclDestroyWindow(FWnd);
          FWnd = IntPtr.Zero;
          FConnectEvent.Set();
          return;
        }

        // The handler is attached before the success signal, so no native notification can reach
        // the window before WndProc is listening.
        FWndClass.OnMessage += WndProc;

        FThreadInitResult = wclErrors.WCL_E_SUCCESS;
        FConnectEvent.Set();

        wclUser32.MSG Msg;
        // The native layer delivers its results as registered messages to FWnd; dispatching them
        // runs WndProc on this thread.
        while (wclUser32.GetMessage(out Msg, IntPtr.Zero, 0, 0))
        {
          wclUser32.TranslateMessage(ref Msg);
          wclUser32.DispatchMessage(ref Msg);
        }
      }

      /// <summary>
      /// Returns true for messages it handles and false for everything else. The registered ids are
      /// compared at run time, because they are not constants and cannot be switch cases.
      /// </summary>
      private bool WndProc(uint uMsg, IntPtr wParam, IntPtr lParam)
      {
        switch (uMsg)
        {
          case wclUser32.WM_DESTROY:
            ProcessWMDestroy();
            return true;
          case wclUser32.WM_CLOSE:
            ProcessWMClose();
            return true;
        }

        if (uMsg == FConnectMessage)
        {
          // Only the connect-end notification completes a connect; other connect-message codes are
          // consumed and ignored.
          if (wParam == (IntPtr)TOSBTAPI_NM_CONNECT_END)
            FConnectEvent.Set();
          return true;
        }

        if (uMsg == FDataMsg)
        {
          if (wParam == (IntPtr)TOSBTAPI_NM_RECVDATA_RECEIVED)
            FDataEvent.Set();
          return true;
        }

        if (uMsg == FDisconnectMessage)
        {
          // The offset of bNotifyCode comes from the pack-1 layout of BTNOTIFYINFO (6 bytes: 4 for
          // dwSize plus 2 for wCID), and the byte is read from the buffer that BtNotify fills.
          byte Code = Marshal.ReadByte(FInfo, Marshal.OffsetOf(typeof(BTNOTIFYINFO), "bNotifyCode").ToInt32());
          if ((wParam == (IntPtr)TOSBTAPI_NM_NOTIFY_RESULT) && (Code == 3))
            FDisconnectEvent.Set();
          return true;
        }

        return false;
      }

      /// <summary>
      /// Waits for either the connect result or the base class's disconnect event. On connect, it
      /// decodes the status word that the native layer wrote into FStatus.
      /// </summary>
      private int WaitConnect()
      {
        IntPtr[] Handles = new IntPtr[2];

        Handles[0] = FConnectEvent.SafeWaitHandle.DangerousGetHandle();
        // The second handle is the event the base class stored in its own HalConnect, so a
        // disconnect request interrupts a pending connect.
        Handles[1] = DisconnectEvent;

        switch (wclWinAPI.WaitForMultipleObjects(2, Handles, false, wclWinAPI.INFINITE))
        {
          case wclWinAPI.WAIT_OBJECT_0:
            {
              return wclDecodeToshibaError(Marshal.ReadInt32(FStatus));
            }
          case wclWinAPI.WAIT_OBJECT_0 + 1:
            {
              return 196614;
            }
          default:
            {
              return 196617;
            }
        }
      }

      #endregion Helpers

      #region Protected

      /// <summary>
      /// Chains to the base class first, so the memory read and write events exist before any
      /// report can arrive. After that, every failure path calls base.HalDisconnect to undo that
      /// step as well.
      /// </summary>
      protected override int HalConnect(IntPtr Event)
      {
        int Error = base.HalConnect(Event);
        if (Error != wclErrors.WCL_E_SUCCESS)
          return Error;

        // The SCID buffers and Config are needed only for the two BtConnect calls, so they are
        // freed at the end; FStatus and FInfo stay alive until HalDisconnect because WaitConnect
        // and WndProc read them later.
        IntPtr CtrlSCID = wclHelpers.AllocHGlobal(2);
        if (CtrlSCID == IntPtr.Zero)
        {
          base.HalDisconnect();
          return wclErrors.WCL_E_OUT_OF_MEMORY;
        }

        IntPtr DataSCID = wclHelpers.AllocHGlobal(2);
        if (DataSCID == IntPtr.Zero)
        {
          Marshal.FreeHGlobal(CtrlSCID);
          base.HalDisconnect();
          return wclErrors.WCL_E_OUT_OF_MEMORY;
        }

        // With pack-1 layout, Marshal.SizeOf(BTCONFIG) is 30 bytes: four 2-byte fields plus
        // BTFLOWSPEC's two bytes and five 4-byte fields.
        IntPtr Config = wclHelpers.AllocHGlobal(Marshal.SizeOf(typeof(BTCONFIG)));
        if (Config == IntPtr.Zero)
        {
          Marshal.FreeHGlobal(DataSCID);
          Marshal.FreeHGlobal(CtrlSCID);
          base.HalDisconnect();
          return wclErrors.WCL_E_OUT_OF_MEMORY;
        }

        FStatus = wclHelpers.AllocHGlobal(4);
        if (FStatus == IntPtr.Zero)
        {
          Marshal.FreeHGlobal(Config);
          Marshal.FreeHGlobal(DataSCID);
          Marshal.FreeHGlobal(CtrlSCID);
          base.HalDisconnect();
          return wclErrors.WCL_E_OUT_OF_MEMORY;
        }

        FInfo = wclHelpers.AllocHGlobal(Marshal.SizeOf(typeof(BTNOTIFYINFO)));
        if (FInfo == IntPtr.Zero)
        {
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
          Marshal.FreeHGlobal(Config);
          Marshal.FreeHGlobal(DataSCID);
          Marshal.FreeHGlobal(CtrlSCID);
          base.HalDisconnect();
          return wclErrors.WCL_E_OUT_OF_MEMORY;
        }

        byte[] Address;
        // Converts the 64-bit address into the byte array form that BtConnect takes.
        wclToshiba.wclConvertAddress(base.Address, out Address);

        Error = RegisterMessages();
        if (Error != wclErrors.WCL_E_SUCCESS)
        {
          Marshal.FreeHGlobal(FInfo);
          FInfo = IntPtr.Zero;
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
          Marshal.FreeHGlobal(Config);
          Marshal.FreeHGlobal(DataSCID);
          Marshal.FreeHGlobal(CtrlSCID);
          base.HalDisconnect();
          return Error;
        }

        Error = CreateEvents();
        if (Error != wclErrors.WCL_E_SUCCESS)
        {
          UnregisterMessages();
          Marshal.FreeHGlobal(FInfo);
          FInfo = IntPtr.Zero;
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
          Marshal.FreeHGlobal(Config);
          Marshal.FreeHGlobal(DataSCID);
          Marshal.FreeHGlobal(CtrlSCID);
          base.HalDisconnect();
          return Error;
        }

        // The thread must be running before BtConnect, because FWnd is passed as the notification
        // window.
        Error = CreateThread();
        if (Error != wclErrors.WCL_E_SUCCESS)
        {
          DestroyEvents();
          UnregisterMessages();
          Marshal.FreeHGlobal(FInfo);
          FInfo = IntPtr.Zero;
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
          Marshal.FreeHGlobal(Config);
          Marshal.FreeHGlobal(DataSCID);
          Marshal.FreeHGlobal(CtrlSCID);
          base.HalDisconnect();
          return Error;
        }

        // This first wait on FConnectEvent is the thread-setup handshake, not a connection result.
        try
        {
          FConnectEvent.WaitOne();
          Error = FThreadInitResult;
        }
        catch
        {
          Error = 196617;
        }
        if (Error != wclErrors.WCL_E_SUCCESS)
        {
          TerminateThread();
          DestroyEvents();
          UnregisterMessages();
          Marshal.FreeHGlobal(FInfo);
          FInfo = IntPtr.Zero;
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
          Marshal.FreeHGlobal(Config);
          Marshal.FreeHGlobal(DataSCID);
          Marshal.FreeHGlobal(CtrlSCID);
          base.HalDisconnect();
          return Error;
        }

        // A zero-timeout poll: if a disconnect was already requested while the thread started, it
        // aborts here instead of opening channels.
        if (wclWinAPI.WaitForSingleObject(Event, 0) == wclWinAPI.WAIT_OBJECT_0)
          Error = 196614;
        if (Error != wclErrors.WCL_E_SUCCESS)
        {
          TerminateThread();
          DestroyEvents();
          UnregisterMessages();
          Marshal.FreeHGlobal(FInfo);
          FInfo = IntPtr.Zero;
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
          Marshal.FreeHGlobal(Config);
          Marshal.FreeHGlobal(DataSCID);
          Marshal.FreeHGlobal(CtrlSCID);
          base.HalDisconnect();
          return Error;
        }

        // SCID=0x11(Ctrl)
        FConnectEvent.Reset();
        // The Reset just above is required because the setup handshake left FConnectEvent
        // signaled; without it WaitConnect would return at once with a stale status.
        if (!BtConnect(Address, 0x11, IntPtr.Zero, CtrlSCID, Config, 0, FStatus, FWnd, FConnectMessage, IntPtr.Zero, IntPtr.Zero, 0, IntPtr.Zero))
        {
          Error = wclDecodeToshibaError(Marshal.ReadInt32(FStatus));
        }
        else
        {
          // The control channel id is read from CtrlSCID only after the connect has finished,
          // because the native layer fills the buffer asynchronously.
          Error = WaitConnect();
          if (Error == wclErrors.WCL_E_SUCCESS)
            FCtrlCid = (ushort)Marshal.ReadInt16(CtrlSCID);
        }
        if (Error != wclErrors.WCL_E_SUCCESS)
        {
          TerminateThread();
          DestroyEvents();
          UnregisterMessages();
          Marshal.FreeHGlobal(FInfo);
          FInfo = IntPtr.Zero;
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
          Marshal.FreeHGlobal(Config);
          Marshal.FreeHGlobal(DataSCID);
          Marshal.FreeHGlobal(CtrlSCID);
          base.HalDisconnect();
          return Error;
        }

        // SCID=0x13(Data)
        FConnectEvent.Reset();
        // Unlike the control connect, this call also passes FWnd and FDataMsg, so incoming data on
        // this channel produces the data message that WndProc turns into FDataEvent.
        if (!BtConnect(Address, 0x13, IntPtr.Zero, DataSCID, Config, 0, FStatus, FWnd, FConnectMessage, IntPtr.Zero, FWnd, FDataMsg, IntPtr.Zero))
        {
          Error = wclDecodeToshibaError(Marshal.ReadInt32(FStatus));
        }
        else
        {
          Error = WaitConnect();
          if (Error == wclErrors.WCL_E_SUCCESS)
          {
            FDataCid = (ushort)Marshal.ReadInt16(DataSCID);
            // Registers for notifications on the control channel; WndProc watches these for the
            // code that sets FDisconnectEvent.
            if (!BtNotify(FCtrlCid, FInfo, FStatus, FWnd, FDisconnectMessage, IntPtr.Zero))
              Error = wclDecodeToshibaError(Marshal.ReadInt32(FStatus));
          }
          // On a failure after the data connect, the data channel is closed here, and the shared
          // cleanup below then closes the control channel.
          if (Error != wclErrors.WCL_E_SUCCESS)
          {
            int r;
            BtDisconnect(FDataCid, out r);
          }
        }

        if (Error != wclErrors.WCL_E_SUCCESS)
        {
          int r;
          BtDisconnect(FCtrlCid, out r);
          TerminateThread();
          DestroyEvents();
          UnregisterMessages();
          Marshal.FreeHGlobal(FInfo);
          FInfo = IntPtr.Zero;
          Marshal.FreeHGlobal(FStatus);
          FStatus = IntPtr.Zero;
          Marshal.FreeHGlobal(Config);
          Marshal.FreeHGlobal(DataSCID);
          Marshal.FreeHGlobal(CtrlSCID);
          base.HalDisconnect();
          return Error;
        }

        // On success, FStatus, FInfo, the thread, the events and both channel ids stay in use
        // until HalDisconnect.
        Marshal.FreeHGlobal(Config);
        Marshal.FreeHGlobal(DataSCID);
        Marshal.FreeHGlobal(CtrlSCID);

        return Error;
      }

      /// <summary>
      /// Read loop for one connection. It blocks until a stop request, a remote disconnect or new
      /// data arrives, and on each data event it passes the received report, minus its first byte,
      /// to ProcessReport.
      /// </summary>
      protected override int HalCommunicate(IntPtr Event)
      {
        // 23 bytes is one header byte plus a 22-byte report, the same framing that HalWrite uses.
        IntPtr ReadBuffer = wclHelpers.AllocHGlobal(23);
        if (ReadBuffer == IntPtr.Zero)
        {        
          NotifyClosed(wclErrors.WCL_E_OUT_OF_MEMORY);
          return wclErrors.WCL_E_OUT_OF_MEMORY;
        }

        // Handle order sets priority: WaitForMultipleObjects reports the lowest signaled index, so
        // a stop request beats disconnect, which beats data.
        IntPtr[] Handles = new IntPtr[3];
        Handles[0] = Event;
        Handles[1] = FDisconnectEvent.SafeWaitHandle.DangerousGetHandle();
        Handles[2] = FDataEvent.SafeWaitHandle.DangerousGetHandle();

        while (true)
        {
          // A stop request ends the loop without NotifyClosed; a remote disconnect reports 196613
          // through NotifyClosed.
          uint Index = wclWinAPI.WaitForMultipleObjects(3, Handles, false, wclWinAPI.INFINITE);
          if (Index == wclWinAPI.WAIT_OBJECT_0)
            break;

          if (Index == wclWinAPI.WAIT_OBJECT_0 + 1)
          {
            NotifyClosed(196613);
            break;
          }

          if (Index == wclWinAPI.WAIT_OBJECT_0 + 2)
          {
            int Error;
            uint Received;
            // Reads one packet per data event; a failed read is skipped and the loop waits again.
            if (BtRecvData(FDataCid, ReadBuffer, 23, out Received, out Error))
            {
              // Drops the leading header byte so that Buffer[0] is the report id that
              // ParseInputReport switches on; for example, 23 received bytes yield a 22-byte
              // report.
              byte[] Buffer = new byte[Received - 1];
              Marshal.Copy(wclHelpers.IncPtr(ReadBuffer, 1), Buffer, 0, Buffer.Length);
              ProcessReport(Buffer);
            }
          }
        }

        Marshal.FreeHGlobal(ReadBuffer);

        return wclErrors.WCL_E_SUCCESS;
      }

      /// <summary>
      /// Tears down in reverse of HalConnect. TerminateThread closes both channels on the window
      /// thread before the events and message ids go away.
      /// </summary>
      protected override int HalDisconnect()
      {
        TerminateThread();
        DestroyEvents();
        UnregisterMessages();
        
        // Clears the last setup result so the next HalConnect does not see an old failure.
        FThreadInitResult = wclErrors.WCL_E_SUCCESS;

        Marshal.FreeHGlobal(FStatus);
        FStatus = IntPtr.Zero;
        Marshal.FreeHGlobal(FInfo);
        FInfo = IntPtr.Zero;

        return base.HalDisconnect();
      }

      /// <summary>
      /// Frames one output report: the 0xA2 header byte, then up to 22 report bytes. A longer
      /// report makes Array.Copy throw, because the buffer is fixed at 23 bytes.
      /// </summary>
      protected override int HalWrite(byte[] Report)
      {
        byte[] Buffer = new byte[23];
        Buffer[0] = 0xA2;
        System.Array.Copy(Report, 0, Buffer, 1, Report.Length);

        uint Sent;
        int Error;
        if (!BtSendData(FDataCid, Buffer, (uint)Report.Length + 1, out Sent, out Error))
          return wclDecodeToshibaError(Error);

        // Success needs every byte sent, header included: for a 2-byte report, Sent must be 3.
        if (Sent <= (uint)Report.Length)
          return 335881;
        return wclErrors.WCL_E_SUCCESS;
      }

      #endregion Protected

      /// <summary>
      /// Leaves all handles null or zero so that the HalConnect failure paths and HalDisconnect can
      /// run in any partial state.
      /// </summary>
      public wclToshibaWiiRemoteClientConnection(soldeTixRadio Radio)
        : base(Radio)
      {
        FInfo = IntPtr.Zero;
        FStatus = IntPtr.Zero;

        FThread = null;
        FThreadInitResult = wclErrors.WCL_E_SUCCESS;
        FWnd = IntPtr.Zero;
      
        FConnectMessage = 0;
        FDataMsg = 0;
        FDisconnectMessage = 0;

        FDataCid = 0;
        FCtrlCid = 0;

        FConnectEvent = null;
        FDataEvent = null;
        FDisconnectEvent = null;
      }
    }

    #region Struct

    /// <summary>
    /// All structs here use sequential layout with Pack = 1, so each field follows the previous one
    /// with no padding, matching the native byte layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTANALYZEDATTR2
    {
      [MarshalAs(UnmanagedType.U4)]
      public uint dwSize;
      [MarshalAs(UnmanagedType.U4)]
      public uint BtAnalyzedAttribute;
      [MarshalAs(UnmanagedType.U4)]
      public uint dwServiceRecordHandle;
      [MarshalAs(UnmanagedType.SysInt)]
      public IntPtr pMemServiceClassIDList;
      [MarshalAs(UnmanagedType.U4)]
      public uint dwServiceRecordState;
      public BTUUIDINFO ServiceID;
      [MarshalAs(UnmanagedType.SysInt)]
      public IntPtr pMemProtocolDescriptorList;
      [MarshalAs(UnmanagedType.SysInt)]
      public IntPtr pMemBrowseGroupList;
      [MarshalAs(UnmanagedType.SysInt)]
      public IntPtr pMemLanguageBaseAttributeIDList;
      [MarshalAs(UnmanagedType.U4)]
      public uint dwServiceInfoTimeToLive;
      [MarshalAs(UnmanagedType.U1)]
      public byte bServiceAvailability;
      [MarshalAs(UnmanagedType.SysInt)]
      public IntPtr pMemBtProfileDescList;
      public BTSTRING btsDocumentationURL;
      public BTSTRING btsClientExecutableURL;
      public BTSTRING btsIconURL;
      [MarshalAs(UnmanagedType.SysInt)]
      public IntPtr pMemAddProtocolDescLists;
      public BTSTRING btsServiceName;
      public BTSTRING btsServiceDescription;
      public BTSTRING btsProviderName;
    }

    /// <summary>
    /// With no CharSet given, the struct marshals as Ansi, so szPortName takes 6 bytes inline,
    /// terminator included.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTAUTOCONNECTCOMMINFO
    {
      [MarshalAs(UnmanagedType.U4)]
      public uint dwSize;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
      public string szPortName;
      [MarshalAs(UnmanagedType.U1)]
      public byte bSCN;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wPSM;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wCID;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.U1)]
      public byte[] BdAddr;
      [MarshalAs(UnmanagedType.U4)]
      public uint dwOption;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wAutoConnect;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTBYTEVER
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte bMinor;
      [MarshalAs(UnmanagedType.U1)]
      public byte bMajor;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTCOMMINFO
    {
      [MarshalAs(UnmanagedType.U4)]
      public uint dwSize;
      [MarshalAs(UnmanagedType.I4)]
      public int nKind;
      [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 6)]
      public string szPortName;
      [MarshalAs(UnmanagedType.U1)]
      public byte bSCN;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wPSM;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wCID;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.U1)]
      public byte[] BdAddr;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wAuthentication;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wEncription;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTCONFIG
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort wFlag;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wHint;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wMTU;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wFlushTimeout;
      public BTFLOWSPEC BtFlowSpec;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTCONNECTDEV
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.U1)]
      public byte[] BdAddr;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wConnectHandle;
      [MarshalAs(UnmanagedType.U4)]
      public uint ClassOfDevice;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTCONNECTINFO
    {
      [MarshalAs(UnmanagedType.U2)]
      public ushort wCID;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wConnectHandle;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTDEVINFO
    {
      [MarshalAs(UnmanagedType.U4)]
      public uint dwStatus;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.U1)]
      public byte[] BdAddr;
      [MarshalAs(UnmanagedType.U4)]
      public uint ClassOfDevice;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 250, ArraySubType = UnmanagedType.U1)]
      public byte[] FriendlyName;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTFLOWSPEC
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte bFlags;
      [MarshalAs(UnmanagedType.U1)]
      public byte bServiceType;
      [MarshalAs(UnmanagedType.U4)]
      public uint ulTokenRate;
      [MarshalAs(UnmanagedType.U4)]
      public uint ulTokenBucketSize;
      [MarshalAs(UnmanagedType.U4)]
      public uint ulPeakBandwidth;
      [MarshalAs(UnmanagedType.U4)]
      public uint ulLatency;
      [MarshalAs(UnmanagedType.U4)]
      public uint ulDelayVariation;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTLANGBASE
    {
      [MarshalAs(UnmanagedType.U4)]
      public uint wLanguageID;
      [MarshalAs(UnmanagedType.U4)]
      public uint wCharEncodeID;
      [MarshalAs(UnmanagedType.U4)]
      public uint wBaseAttributeID;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTLOCALDEVINFO2
    {
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6, ArraySubType = UnmanagedType.U1)]
      public byte[] BdAddr;
      public BTMODULEVER Version;
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8, ArraySubType = UnmanagedType.U1)]
      public byte[] Features;
      [MarshalAs(UnmanagedType.U1)]
      public byte bCountryCode;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wACLDataPacketLength;
      [MarshalAs(UnmanagedType.U1)]
      public byte bSCODataPacketLength;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wACLDataTotalNumPackets;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wSCODataTotalNumPackets;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTMODULEVER
    {
      [MarshalAs(UnmanagedType.U1)]
      public byte bHCIVer;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wHCIRev;
      [MarshalAs(UnmanagedType.U1)]
      public byte bLMPVer;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wManufuctureName;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wLMPSubVer;
    }

    /// <summary>
    /// wCID is at offset 4 and bNotifyCode at offset 6; WndProc relies on the latter through
    /// Marshal.OffsetOf.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTNOTIFYINFO
    {
      [MarshalAs(UnmanagedType.U4)]
      public uint dwSize;
      [MarshalAs(UnmanagedType.U2)]
      public ushort wCID;
      [MarshalAs(UnmanagedType.U1)]
      public byte bNotifyCode;
      public BTCONFIG BtConfig;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    private struct BTPROFILEDESC
    {
      public BTUUIDINFO BtUUIDInfo;
      public BTVER BtVer;
    }

    #endregion Struct
  }
}
