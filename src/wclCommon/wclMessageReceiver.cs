using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace wclCommon
{
    /// <summary>
    /// Event that occurs when a message is received
    /// </summary>
    public delegate void wclMessageEvent(wclMessage Message);

    /// <summary>
    /// This type of event allows the message to be processed in the context of the thread or window process in which it was registered. 
    /// </summary>
    public enum wclMessageSynchronizationKind
    {
        /// <summary>
        /// Message processing will be performed in the context of the thread using the windows procedure. A message will be passed along the Windows message queue and processed after all previously queued messages have been processed. The calling thread will not be blocked.  
        /// </summary>
        skMessages, 
        /// <summary>
        /// Message processing using the asynchronous procedure call (APC) in the context of the thread. The APC is an interrupt and is processed before any message is retrieved from the thread's message queue. The calling thread will not be blocked.
        /// </summary>
        skApc,
        /// <summary>
        /// The message will be processed in a separate thread using a windows procedure. A message will be passed along the Windows message queue of the thread and processed after all previously queued messages have been processed. The calling thread will not be blocked. 
        /// </summary>
        skThread
    }

    /// <summary>
    /// The class receives messages posted from any thread and processes them in the context of the thread in which it started listening. Messages are processed in the order they were posted. Classes are part of the message sharing concept.
    /// </summary>
    public class wclMessageReceiver
    {
        private const string WCL_MESSAGING_MESSAGE = "WCL_MESSAGING_MESSAGE";

        private const uint WM_CLOSE = 0x0010;

        private const int WCL_E_INVALID_ARGUMENT = 0x00010000;
        private const int WCL_E_MESSAGING_NOT_LISTENING = 0x00011000;
        private const int WCL_E_MESSAGING_ALREADY_LISTENING = 0x00011001;
        private const int WCL_E_MESSAGING_RECEIVER_NOT_LISTENING = 0x00011002;
        private const int WCL_E_MESSAGING_SYNCHRONIZE_FAILED = 0x00011003;
        private const int WCL_E_MESSAGING_CREATE_SYNC_OBJECT_FAILED = 0x00011004;
        private const int WCL_E_MESSAGING_CREATE_WINDOW_FAILED = 0x00011005;
        private const int WCL_E_MESSAGING_WINDOW_NOT_CREATED = 0x00011006;

        /// <summary>
        /// Occurs when a message is received
        /// </summary>
        public event wclMessageEvent OnMessage;

        private wclMessageSynchronizationKind FKind = wclMessageSynchronizationKind.skMessages;
        private System.Collections.Generic.List<wclMessage> FMessages = new System.Collections.Generic.List<wclMessage>();
        private object FMessagesCS = new object();
        private IntPtr FThreadHandle = IntPtr.Zero;
        private wclWinAPI.PAPCFUNC FMsgApcFuncCb = null;
        internal int FThreadId = 0;
        private int FWndThreadId = 0;
        private System.Threading.Thread FWndThread = null;
        private int FWndThreadResult = 0;
        private IntPtr FWndThreadEvent = IntPtr.Zero;
        private bool FListening = false;

        private uint FMsg = 0;
        internal IntPtr FWnd = IntPtr.Zero;
        private IntPtr FOldWndProc = IntPtr.Zero;
        private wclUser32.WindowProc FWndProc = null;
        private static IntPtr WCL_MESSAGE_POST = new IntPtr(1);

        private IntPtr WndProc(IntPtr hwnd, uint uMsg, IntPtr wParam, IntPtr lParam)
        {
            if (uMsg == FMsg && wParam == WCL_MESSAGE_POST)
            {
                ProcessMessages();

                return IntPtr.Zero;
            }

            if (uMsg == wclWinAPI.WM_DESTROY)
            {
                DestroySyncWnd();
                wclUser32.PostQuitMessage(0);

                return IntPtr.Zero;
            }

            if (uMsg == WM_CLOSE)
            {
                wclUser32.wclDestroyWindow(FWnd);

                return IntPtr.Zero;
            }

            return wclUser32.DefWindowProc(hwnd, uMsg, wParam, lParam);
        }

        private void WndThread()
        {
            FWndThreadResult = CreateSyncWnd();
            wclWinAPI.SetEvent(FWndThreadEvent);
            if (FWndThreadResult != wclWinAPI.WCL_E_SUCCESS)
            {
                return;
            }

            wclUser32.MSG Msg;
            while (wclUser32.GetMessage(out Msg, IntPtr.Zero, 0, 0))
            {
                wclUser32.TranslateMessage(ref Msg);
                wclUser32.DispatchMessage(ref Msg);
            }
        }

        private void MsgApcFunc(UIntPtr lpParam)
        {
            ProcessMessages();
        }

        private int CreateSyncObj()
        {
            int Result;

            FKind = wclMessageBroadcaster.SyncMethod;
            if (FKind == wclMessageSynchronizationKind.skApc)
            {
                bool Res = wclWinAPI.DuplicateHandle(wclWinAPI.GetCurrentProcess(),
                    wclWinAPI.GetCurrentThread(), wclWinAPI.GetCurrentProcess(),
                    out FThreadHandle, 0,
                    false, wclWinAPI.DUPLICATE_SAME_ACCESS);
                if (!Res)
                {
                    return WCL_E_MESSAGING_CREATE_SYNC_OBJECT_FAILED;
                }

                FMsgApcFuncCb = new wclWinAPI.PAPCFUNC(MsgApcFunc);

                return wclWinAPI.WCL_E_SUCCESS;
            }

            FMsg = wclUser32.RegisterWindowMessage(WCL_MESSAGING_MESSAGE);
            if (FMsg == 0)
            {
                return WCL_E_MESSAGING_CREATE_SYNC_OBJECT_FAILED;
            }

            if (FKind == wclMessageSynchronizationKind.skThread)
            {
                FWndThreadResult = wclWinAPI.WCL_E_SUCCESS;
                FWndThreadEvent = wclWinAPI.CreateEvent(IntPtr.Zero, true, false, null);
                if (FWndThreadEvent == IntPtr.Zero)
                {
                    Result = WCL_E_MESSAGING_CREATE_WINDOW_FAILED;
                }
                else
                {
                    try
                    {
                        FWndThread = new System.Threading.Thread(WndThread);
                    }
                    catch
                    {
                        FWndThread = null;
                    }
                    if (FWndThread == null)
                    {
                        Result = WCL_E_MESSAGING_CREATE_WINDOW_FAILED;
                    }
                    else
                    {
                        FWndThreadId = FWndThread.ManagedThreadId;
                        FWndThread.Start();
                        wclWinAPI.WaitForSingleObject(FWndThreadEvent, wclWinAPI.INFINITE);
                        Result = FWndThreadResult;
                        if (Result != wclWinAPI.WCL_E_SUCCESS) 
                        {
                            FWndThread.Join();
                            FWndThread = null;
                            FWndThreadId = 0;
                        }
                    }

                    if (Result != wclWinAPI.WCL_E_SUCCESS)
                    {
                        wclWinAPI.CloseHandle(FWndThreadEvent);
                        FWndThreadEvent = IntPtr.Zero;
                    }
                }
            }
            else
            {
                Result = CreateSyncWnd();
            }

            if (Result != wclWinAPI.WCL_E_SUCCESS)
            {
                FMsg = 0;
            }

            return Result;
        }

        private int CreateSyncWnd()
        {
            FWnd = wclUser32.wclCreateWindow("WindowForMessage");
            if (FWnd == IntPtr.Zero)
            {
                return WCL_E_MESSAGING_CREATE_WINDOW_FAILED;
            }

            FWndProc = WndProc;
            FOldWndProc = wclUser32.SetWindowLong(FWnd, wclWinAPI.GWLP_WNDPROC, Marshal.GetFunctionPointerForDelegate(FWndProc));

            return wclWinAPI.WCL_E_SUCCESS;
        }

        private int DestroySyncObj()
        {
            if (FKind == wclMessageSynchronizationKind.skApc)
            {
                do
                {
                }
                while (wclWinAPI.SleepEx(0, true) == wclWinAPI.WAIT_IO_COMPLETION);

                wclWinAPI.CloseHandle(FThreadHandle);
                FThreadHandle = IntPtr.Zero;
                FMsgApcFuncCb = null;

                return wclWinAPI.WCL_E_SUCCESS;
            }

            if (FMsg == 0)
            {
                return wclWinAPI.WCL_E_SUCCESS;
            }

            if (FKind == wclMessageSynchronizationKind.skThread)
            {
                wclUser32.PostMessage(FWnd, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                if (FWndThreadId != System.Threading.Thread.CurrentThread.ManagedThreadId)
                {
                    FWndThread.Join();
                }
                FWndThread = null;
                FWndThreadId = 0;
                wclWinAPI.CloseHandle(FWndThreadEvent);
                FWndThreadEvent = IntPtr.Zero;
                FWndThreadResult = wclWinAPI.WCL_E_SUCCESS;
                FMsg = 0;

                return wclWinAPI.WCL_E_SUCCESS;
            }

            int Result = DestroySyncWnd();
            FMsg = 0;

            return Result;
        }

        private int DestroySyncWnd()
        {
            if (FWnd == IntPtr.Zero)
            {
                return WCL_E_MESSAGING_WINDOW_NOT_CREATED;
            }

            wclUser32.SetWindowLong(FWnd, wclWinAPI.GWLP_WNDPROC, FOldWndProc);
            FOldWndProc = IntPtr.Zero;
            FWndProc = null;
            if (FKind == wclMessageSynchronizationKind.skMessages)
            {
                wclUser32.wclDestroyWindow(FWnd);
            }
            FWnd = IntPtr.Zero;

            return wclWinAPI.WCL_E_SUCCESS;
        }

        private int Synchronize()
        {
            if (FKind == wclMessageSynchronizationKind.skApc)
            {
                if (wclWinAPI.QueueUserAPC(FMsgApcFuncCb, FThreadHandle, UIntPtr.Zero) == 0)
                {
                    return WCL_E_MESSAGING_SYNCHRONIZE_FAILED;
                }

                return wclWinAPI.WCL_E_SUCCESS;
            }

            bool Res = wclUser32.PostMessage(FWnd, FMsg, WCL_MESSAGE_POST, IntPtr.Zero);
            if (!Res)
            {
                return WCL_E_MESSAGING_SYNCHRONIZE_FAILED;
            }

            return wclWinAPI.WCL_E_SUCCESS;
        }

        private void ProcessMessages()
        {
            if (!FListening)
            {
                return;
            }

            System.Collections.Generic.List<wclMessage> Messages = new System.Collections.Generic.List<wclMessage>();
            lock (FMessagesCS)
            {
                foreach (wclMessage Message in FMessages)
                {
                    Messages.Add(Message);
                }
                FMessages.Clear();
            }
            while (FListening && Messages.Count > 0)
            {
                wclMessage Message = Messages[0];
                Messages.RemoveAt(0);
                DoMessage(Message);
                Message.Release();
            }
            foreach (wclMessage Message in Messages) 
            {
                Message.Release();
            }
            Messages.Clear();
        }

        /// <summary>
        /// Default messages event handler
        /// </summary>
        /// <param name="Message"></param>
        protected virtual void DoMessage(wclMessage Message)
        {
            if (this.OnMessage != null)
            {
                OnMessage(Message);
            }
        }

        /// <summary>
        /// The class constructor
        /// </summary>
        public wclMessageReceiver()
            : base()
        {
            FListening = false;
            OnMessage = null;
            FMsg = 0;
            FWnd = IntPtr.Zero;
            FOldWndProc = IntPtr.Zero;
            FWndProc = null;
            FKind = wclMessageSynchronizationKind.skMessages;
            FWndThread = null;
            FWndThreadResult = 0;
            FWndThreadEvent = IntPtr.Zero;
            FMsgApcFuncCb = null;
            FThreadHandle = IntPtr.Zero;
            FThreadId = 0;
            FWndThreadId = 0;
        }

        /// <summary>
        /// The class destructor
        /// </summary>
        ~wclMessageReceiver()
        {
            Close();

            FMessagesCS = null;
        }

        /// <summary>
        /// Stop listening for messages
        /// </summary>
        /// <returns>0 if success</returns>
        public int Close()
        {
            if (!FListening)
            {
                return WCL_E_MESSAGING_NOT_LISTENING;
            }

            lock (FMessagesCS)
            {
                FListening = false;
            }

            wclMessageBroadcaster.Unsubscribe(this);

            DestroySyncObj();

            foreach (wclMessage Message in FMessages)
            {
                Message.Release();
            }
            FMessages.Clear();
            FThreadId = 0;

            return wclWinAPI.WCL_E_SUCCESS;
        }

        /// <summary>
        /// Starts listening for messages
        /// </summary>
        /// <returns>0 if success, WCL_E_MESSAGING_ALREADY_LISTENING if the class is now listening for messages or some system error code</returns>
        public int Open()
        {
            if (FListening)
            {
                return WCL_E_MESSAGING_ALREADY_LISTENING;
            }

            int Res = CreateSyncObj();
            if (Res == 0)
            {
                FListening = true;
                FThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
                Res = wclMessageBroadcaster.Subscribe(this);
                if (Res != 0)
                {
                    DestroySyncObj();
                    FListening = false;
                    FThreadId = 0;
                }
            }

            return Res;
        }

        /// <summary>
        /// Sends a message to the receiver
        /// </summary>
        /// <param name="Message">Message to send</param>
        /// <param name="Sync">true if the message should be processed synchronously. This variable can only be set to true if the message is sent or posted from the same thread that for which the class is listening for messages. Otherwise it will be ignored</param>
        /// <returns>0 if success, WCL_E_INVALID_ARGUMENT if Message is a null reference, WCL_E_MESSAGING_RECEIVER_NOT_LISTENING if the class is not listening for messages or some system error code</returns>
        public int Post(wclMessage Message, bool Sync = false)
        {
            if (Message == null)
            {
                return WCL_E_INVALID_ARGUMENT;
            }

            Monitor.Enter(FMessagesCS);
            if (!FListening)
            {
                Monitor.Exit(FMessagesCS);

                return WCL_E_MESSAGING_RECEIVER_NOT_LISTENING;
            }

            if ((System.Threading.Thread.CurrentThread.ManagedThreadId == FThreadId) & Sync)
            {
                Monitor.Exit(FMessagesCS);
                DoMessage(Message);

                return wclWinAPI.WCL_E_SUCCESS;
            }

            Message.AddRef();
            FMessages.Add(Message);
            int Res = Synchronize();
            if (Res != wclWinAPI.WCL_E_SUCCESS)
            {
                FMessages.Remove(Message);
                Message.Release();
            }
            Monitor.Exit(FMessagesCS);

            return Res;
        }

        /// <summary>
        /// Gets whether receiver is connected
        /// </summary>
        public bool Listening
        {
            get 
            { 
                return FListening; 
            }
        }
    }
}
