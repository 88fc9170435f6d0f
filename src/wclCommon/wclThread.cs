/*
 * Runs one worker thread whose body depends on the synchronization kind reported by
 * wclMessageBroadcaster. In skMessages mode the worker runs a message-only window and message
 * loop. In skThread and skApc modes it waits on a termination event, and in skApc mode that wait
 * is alertable. Run opens FSyncReceiver, starts the worker and blocks on FInitEvent until the
 * worker publishes FInitResult. Signal posts to FReceiver, which the worker opens on its own
 * thread, while Synchronize posts to FSyncReceiver and waits on FSyncEvent. Terminate triggers the
 * mode's stop path, joins the worker and releases the events, and FCS serializes Run, Signal,
 * Terminate and Running.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace wclCommon
{
  public class wclThread
  {
    private const uint WCL_THREAD_INIT = 1;
    private const string WCL_THREAD_MESSAGE = "WCL_THREAD_MESSAGE";

    private object FCS;
    /// <summary>
    /// Exists only while Run is executing; the worker sets it once FInitResult holds the final
    /// startup outcome.
    /// </summary>
    private ManualResetEvent FInitEvent;
    private int FInitResult;
    /// <summary>
    /// Zero when not registered; a posted message with this ID and WCL_THREAD_INIT as wParam is
    /// what triggers OnInitialize in window mode.
    /// </summary>
    private uint FMsg;
    private wclMessageReceiver FReceiver;
    /// <summary>
    /// Handed to each synchronize message; Synchronize blocks on it after a successful post and
    /// then resets it.
    /// </summary>
    private ManualResetEvent FSyncEvent;
    private wclMessageReceiver FSyncReceiver;
    /// <summary>
    /// Created only in skThread and skApc modes, so it is null in window mode.
    /// </summary>
    private ManualResetEvent FTermEvent;
    private Thread FThread;
    private IntPtr FWnd;
    private IntPtr FOldWndProc;
    /// <summary>
    /// Held in a field so the delegate whose function pointer is installed as the window procedure
    /// is not garbage collected while the window uses it.
    /// </summary>
    private wclUser32.WindowProc FWndProc;

    private int StartThread(ThreadStart Proc)
    {
      try
      {
        FThread = new Thread(Proc);
      }
      catch
      {
        FThread = null;
      }

      if (FThread == null)
        return wclCommonErrors.WCL_E_THREAD_CREATION_FAILED;

      FThread.Start();
      // Blocks until the worker sets FInitEvent, so FInitResult is final when returned.
      FInitEvent.WaitOne();

      return FInitResult;
    }

    private void StopThread()
    {
      // The worker must already have been told to leave its loop, or this waits for it
      // indefinitely.
      FThread.Join();
      FThread = null;
    }

    private void SyncMessageReceived(wclMessage Message)
    {
      if (Message.Category == wclMessageRequest.mrsCategory &&
        Message.Id == wclMessageRequest.mrsSynchronize)
        OnSynchronize(((wclThreadSynchronizeMessage)Message).Param);
    }

    // message only window thread
    private void WndThreadProc()
    {
      // FReceiver is opened on the worker itself; any failure before the loop closes it again and
      // releases StartThread at once.
      FInitResult = FReceiver.Open();

      if (FInitResult == wclMessageErrors.WCL_E_SUCCESS)
      {
        FMsg = wclUser32.RegisterWindowMessage(WCL_THREAD_MESSAGE);
        if (FMsg == 0)
          FInitResult = wclCommonErrors.WCL_E_THREAD_WINDOW_MESSAGE_REGISTRATION_FAILED;
        else
        {
          FWnd = wclUser32.wclCreateWindow("WindowForMessage");

          if (FWnd == IntPtr.Zero)
          {
            FMsg = 0;
            FInitResult = wclCommonErrors.WCL_E_THREAD_WINDOW_CREATION_FAILED;
          }
          else
          {
            FWndProc = WndProc;
            // Subclasses the window with WndProc and keeps the previous procedure so WM_DESTROY
            // can restore it.
            FOldWndProc = wclUser32.SetWindowLong(FWnd, wclUser32.GWL_WNDPROC, Marshal.GetFunctionPointerForDelegate(FWndProc));
          }
        }

        if (FInitResult != wclMessageErrors.WCL_E_SUCCESS)
          FReceiver.Close();
      }
      
      if (FInitResult != wclMessageErrors.WCL_E_SUCCESS)
        FInitEvent.Set();
      else
      {
        // OnInitialize runs when WndProc dispatches this post, inside the loop on this thread, and
        // FInitEvent is set there.
        wclUser32.PostMessage(FWnd, FMsg, new IntPtr(WCL_THREAD_INIT), IntPtr.Zero);

        wclUser32.MSG Msg;
        
        // The loop ends when GetMessage returns false, which the PostQuitMessage in the WM_DESTROY
        // case brings about.
        while (wclUser32.GetMessage(out Msg, IntPtr.Zero, 0, 0))
        {
          wclUser32.TranslateMessage(ref Msg);
          wclUser32.DispatchMessage(ref Msg);
        }

        FReceiver.Close();
      }
    }

    private IntPtr WndProc(IntPtr hwnd, uint uMsg, IntPtr wParam, IntPtr lParam)
    {
      switch (uMsg)
      {
        // Restore the old procedure and clear the window state before posting the quit message.
        case wclUser32.WM_DESTROY:
          wclUser32.SetWindowLong(FWnd, wclUser32.GWL_WNDPROC, FOldWndProc);
          FOldWndProc = IntPtr.Zero;
          FWndProc = null;
          FMsg = 0;
          FWnd = IntPtr.Zero;
          wclUser32.PostQuitMessage(0);
          break;

        // WM_CLOSE, posted by Terminate or RunWndThread, runs OnTerminate on this thread and then
        // destroys the window, leading to WM_DESTROY.
        case wclUser32.WM_CLOSE:
          OnTerminate();
          wclUser32.wclDestroyWindow(FWnd);
          break;

        default:
          if (uMsg == FMsg)
          {
            if (wParam.ToInt32() == WCL_THREAD_INIT)
            {
              // A false result is stored before FInitEvent is set, so StartThread returns it; the
              // window and loop keep running until RunWndThread closes them.
              if (!OnInitialize())
                FInitResult = wclCommonErrors.WCL_E_THREAD_INITIALIZATION_FAILED;

              FInitEvent.Set();
            }
          }
          else
            return wclUser32.DefWindowProc(hwnd, uMsg, wParam, lParam);
          break;
      }

      return IntPtr.Zero;
    }

    private int RunWndThread()
    {
      int Res = StartThread(WndThreadProc);

      if (Res != wclMessageErrors.WCL_E_SUCCESS)
      {
        // After an OnInitialize failure the window still exists and must be closed before joining;
        // if window creation failed, FWnd is zero and the thread has already returned.
        if (FWnd != IntPtr.Zero)
          wclUser32.PostMessage(FWnd, wclUser32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

        StopThread();
      }

      return Res;
    }

    // alertable thread
    private void ApcOrSeparateThread()
    {
      FInitResult = FReceiver.Open();

      if (FInitResult == wclMessageErrors.WCL_E_SUCCESS)
      {
        if (!OnInitialize())
        {
          FReceiver.Close();
          FInitResult = wclCommonErrors.WCL_E_THREAD_INITIALIZATION_FAILED;
        }
      }
      
      FInitEvent.Set();

      if (FInitResult == wclMessageErrors.WCL_E_SUCCESS)
      {
        // In skApc mode queued APCs run during the wait and then the loop waits again; otherwise
        // the wait is not alertable.
        bool Alertable = wclMessageBroadcaster.GetSyncMethod() == wclMessageSynchronizationKind.skApc;

        while (wclWinAPI.WaitForSingleObjectEx(FTermEvent.SafeWaitHandle.DangerousGetHandle(), wclUser32.INFINITE, Alertable) != wclWinAPI.WAIT_OBJECT_0) { }

        // Runs on the worker before Terminate's Join returns.
        OnTerminate();
        FReceiver.Close();
      }
    }

    private int RunApcOrSeparateThread()
    {
      try
      {
        FTermEvent = new ManualResetEvent(false);
      }
      catch
      {
        FTermEvent = null;
      }

      if (FTermEvent == null)
        return 86024;

      int Res = StartThread(ApcOrSeparateThread);
      if (Res != wclMessageErrors.WCL_E_SUCCESS)
      {
        // A failed start skips the wait loop, so the thread has already returned and the join does
        // not block.
        StopThread();
        FTermEvent.Close();
        FTermEvent = null;
      }

      return Res;
    }

    protected int Synchronize(object Param)
    {
      // Checks FThread without taking FCS; a failed post returns at once without waiting.
      if (Volatile.Read(ref FThread) == null)
        return wclCommonErrors.WCL_E_THREAD_NOT_RUNNING;

      wclMessage Msg = new wclThreadSynchronizeMessage(FSyncEvent, Param);
      int Res = FSyncReceiver.Post(Msg, false);

      Msg.Release();

      if (Res == wclMessageErrors.WCL_E_SUCCESS)
      {
        FSyncEvent.WaitOne();
        // FSyncEvent is manual-reset, so without this the next Synchronize call would not wait.
        FSyncEvent.Reset();
      }

      return Res;
    }

    protected virtual void MessageReceived(wclMessage Message)
    {
      // Only signal requests reach OnSignal; overrides can also handle other categories.
      if (Message.Category == wclMessageRequest.mrsCategory &&
        Message.Id == wclMessageRequest.mrsSignal)
        OnSignal(((wclThreadSignalMessage)Message).Signal);
    }

    /// <summary>
    /// Runs on the worker thread; returning false makes Run fail with
    /// WCL_E_THREAD_INITIALIZATION_FAILED.
    /// </summary>
    protected virtual bool OnInitialize()
    {
      return true;
    }

    protected virtual void OnSignal(byte Id) { }

    protected virtual void OnSynchronize(object Param) { }

    protected virtual void OnTerminate() { }

    public wclThread()
    {
      FCS = new object();
      FInitEvent = null;
      FInitResult = 0;
      FMsg = 0;
      FSyncEvent = null;
      FTermEvent = null;
      FThread = null;
      FWnd = IntPtr.Zero;
      FOldWndProc = IntPtr.Zero;
      FWndProc = null;

      // Both receivers are created once and then opened and closed on each Run and Terminate
      // cycle.
      FReceiver = new wclMessageReceiver();
      FReceiver.OnMessage += MessageReceived;

      FSyncReceiver = new wclMessageReceiver();
      FSyncReceiver.OnMessage += SyncMessageReceived;
    }

    ~wclThread()
    {
      // Returns WCL_E_THREAD_NOT_RUNNING without side effects when no thread exists.
      Terminate();
      FReceiver = null;
      FSyncReceiver = null;
      FCS = null;
    }

    public int Run()
    {
      lock (FCS)
      {
        if (Running)
          return wclCommonErrors.WCL_E_THREAD_RUNNING;

        try
        {
          FInitEvent = new ManualResetEvent(false);
        }
        catch
        {
          FInitEvent = null;
        }

        if (FInitEvent == null)
          return 86017;

        try
        {
          FSyncEvent = new ManualResetEvent(false);
        }
        catch
        {
          FSyncEvent = null;
        }

        int Res;

        if (FSyncEvent == null)
          Res = 86025;
        else
        {
          // Opened on the calling thread before the worker starts, so Synchronize has a target as
          // soon as Run succeeds.
          Res = FSyncReceiver.Open();
          if (Res == wclMessageErrors.WCL_E_SUCCESS)
          {
            // skThread and skApc share one thread body and differ only in whether the wait is
            // alertable.
            switch (wclMessageBroadcaster.GetSyncMethod())
            {
              case wclMessageSynchronizationKind.skMessages:
                Res = RunWndThread();
                break;
              case wclMessageSynchronizationKind.skThread:
                Res = RunApcOrSeparateThread();
                break;
              case wclMessageSynchronizationKind.skApc:
                Res = RunApcOrSeparateThread();
                break;
              default:
                Res = wclCommonErrors.WCL_E_THREAD_UNSUPPORTED_SYNCHRONIZATION;
                break;
            }

            // On failure, resources are undone in the reverse order of creation.
            if (Res != wclMessageErrors.WCL_E_SUCCESS)
              FSyncReceiver.Close();
          }

          if (Res != wclMessageErrors.WCL_E_SUCCESS)
          {
            FSyncEvent.Close();
            FSyncEvent = null;
          }
        }

        // Needed only during startup, so it is closed on every outcome.
        FInitEvent.Close();
        FInitEvent = null;

        return Res;
      }
    }

    public int Signal(byte Id)
    {
      lock (FCS)
      {
        if (!Running)
          return wclCommonErrors.WCL_E_THREAD_NOT_RUNNING;

        wclMessage Msg = new wclThreadSignalMessage(Id);
        // Returns the result of the post, not of OnSignal, which runs later on the receiving side.
        int Res = FReceiver.Post(Msg, false);

        Msg.Release();

        return Res;
      }
    }

    public int Terminate()
    {
      lock (FCS)
      {
        if (!Running)
          return wclCommonErrors.WCL_E_THREAD_NOT_RUNNING;

        switch (wclMessageBroadcaster.GetSyncMethod())
        {
          case wclMessageSynchronizationKind.skMessages:
            wclUser32.PostMessage(FWnd, wclUser32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            break;
          case wclMessageSynchronizationKind.skThread:
            FTermEvent.Set();
            break;
          case wclMessageSynchronizationKind.skApc:
            FTermEvent.Set();
            break;
          default:
            return wclCommonErrors.WCL_E_THREAD_UNSUPPORTED_SYNCHRONIZATION;
        }

        // Joined only after the stop trigger; by then OnTerminate has run and FReceiver has been
        // closed on the worker.
        StopThread();

        FSyncReceiver.Close();

        if (FTermEvent != null)
        {
          FTermEvent.Close();
          FTermEvent = null;
        }

        // Non-null here because a running thread implies a successful Run, which keeps FSyncEvent
        // open.
        FSyncEvent.Close();
        FSyncEvent = null;

        return wclMessageErrors.WCL_E_SUCCESS;
      }
    }

    public bool Running
    {
      get
      {
        // True from a successful Run until Terminate, because failed starts clear FThread through
        // StopThread.
        lock (FCS)
          return FThread != null;
      }
    }
  }
}
