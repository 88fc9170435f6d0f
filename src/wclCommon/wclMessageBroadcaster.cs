using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace wclCommon
{
    /// <summary>
    /// Keeps the message receivers that listen for messages and the synchronization method they use.
    /// Part of the message sharing concept: a receiver subscribes when it starts listening
    /// (wclMessageReceiver.Open) and unsubscribes when it stops (wclMessageReceiver.Close).
    /// While receivers are subscribed, a hidden window on a thread of its own gets the system
    /// notifications and the broadcaster posts them to every receiver: device interface arrival and
    /// removal as wclHardwareChangeMessage, power events as wclPowerStateChangeMessage.
    /// </summary>
    public static class wclMessageBroadcaster
    {
        private const uint DBT_DEVICEARRIVAL = 0x8000;
        private const uint DBT_DEVICEREMOVECOMPLETE = 0x8004;
        private const uint DBT_DEVTYP_DEVICEINTERFACE = 0x00000005;
        private const uint DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
        private const uint DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004;
        // DEV_BROADCAST_DEVICEINTERFACE: size, device type, reserved, class GUID, name.
        private const int DBCC_CLASSGUID_OFFSET = 12;
        private const int DBCC_NAME_OFFSET = 28;

        private static readonly object FCS = new object();
        private static readonly List<wclMessageReceiver> FReceivers = new List<wclMessageReceiver>();
        private static wclMessageSynchronizationKind FSyncMethod = wclMessageSynchronizationKind.skMessages;

        private static readonly object FMonitorCS = new object();
        private static Thread FMonitorThread = null;
        private static ManualResetEvent FMonitorReady = null;
        private static IntPtr FMonitorWnd = IntPtr.Zero;
        private static IntPtr FMonitorOldWndProc = IntPtr.Zero;
        private static wclUser32.WindowProc FMonitorWndProc = null;

        private static void Broadcast(wclMessage Message)
        {
            wclMessageReceiver[] Receivers;
            lock (FCS)
                Receivers = FReceivers.ToArray();

            foreach (wclMessageReceiver Receiver in Receivers)
                Receiver.Post(Message, false);
            Message.Release();
        }

        // Device instance id from a device interface path:
        // \\?\USB#VID_xxxx&PID_xxxx#serial#{guid} -> USB\VID_xxxx&PID_xxxx\serial
        private static string PathToInstance(string Path)
        {
            if (Path.StartsWith(@"\\?\"))
                Path = Path.Substring(4);
            int Pos = Path.LastIndexOf("#{");
            if (Pos > 0)
                Path = Path.Substring(0, Pos);
            return Path.Replace('#', '\\');
        }

        // The setup class of the device instance (its ClassGUID registry value).
        private static Guid InstanceToClass(string Instance)
        {
            Guid Result = Guid.Empty;
            IntPtr Key;
            if (wclWinReg.RegOpenKeyEx(wclWinReg.HKEY_LOCAL_MACHINE, "SYSTEM\\CurrentControlSet\\Enum\\" + Instance,
                0, wclWinReg.KEY_READ, out Key) != 0)
            {
                return Result;
            }

            uint Size = 256;
            IntPtr Data = wclHelpers.AllocHGlobal((int)Size);
            if (Data != IntPtr.Zero)
            {
                if (wclWinReg.RegQueryValueEx(Key, "ClassGUID", IntPtr.Zero, IntPtr.Zero, Data, ref Size) == 0)
                {
                    Guid Class;
                    if (Guid.TryParse(Marshal.PtrToStringUni(Data), out Class))
                        Result = Class;
                }
                Marshal.FreeHGlobal(Data);
            }
            wclWinReg.RegCloseKey(Key);
            return Result;
        }

        private static void DeviceChanged(bool Inserted, IntPtr Broadcast)
        {
            if (Broadcast == IntPtr.Zero || (uint)Marshal.ReadInt32(Broadcast, 4) != DBT_DEVTYP_DEVICEINTERFACE)
                return;

            Guid InterfaceClass = (Guid)Marshal.PtrToStructure(wclHelpers.IncPtr(Broadcast, DBCC_CLASSGUID_OFFSET), typeof(Guid));
            string Instance = PathToInstance(Marshal.PtrToStringUni(wclHelpers.IncPtr(Broadcast, DBCC_NAME_OFFSET)));
            wclMessageBroadcaster.Broadcast(new wclHardwareChangeMessage(InterfaceClass, InstanceToClass(Instance),
                Instance, Inserted));
        }

        private static IntPtr MonitorWndProc(IntPtr hwnd, uint uMsg, IntPtr wParam, IntPtr lParam)
        {
            switch (uMsg)
            {
                case wclUser32.WM_DEVICECHANGE:
                    if ((uint)wParam.ToInt64() == DBT_DEVICEARRIVAL)
                        DeviceChanged(true, lParam);
                    else if ((uint)wParam.ToInt64() == DBT_DEVICEREMOVECOMPLETE)
                        DeviceChanged(false, lParam);
                    return new IntPtr(1);

                case wclUser32.WM_POWERBROADCAST:
                    Broadcast(new wclPowerStateChangeMessage((uint)wParam.ToInt64()));
                    return new IntPtr(1);

                case wclUser32.WM_CLOSE:
                    wclUser32.wclDestroyWindow(hwnd);
                    return IntPtr.Zero;

                case wclUser32.WM_DESTROY:
                    wclUser32.SetWindowLong(hwnd, wclUser32.GWL_WNDPROC, FMonitorOldWndProc);
                    wclUser32.PostQuitMessage(0);
                    return IntPtr.Zero;
            }

            return wclUser32.DefWindowProc(hwnd, uMsg, wParam, lParam);
        }

        private static void MonitorThread()
        {
            // A hidden top-level window: message-only windows do not get the power broadcasts.
            FMonitorWnd = wclUser32.CreateWindowEx(0, "STATIC", "wclMessageBroadcaster", 0, 0, 0, 0, 0,
                IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            if (FMonitorWnd == IntPtr.Zero)
            {
                FMonitorReady.Set();
                return;
            }

            FMonitorWndProc = MonitorWndProc;
            FMonitorOldWndProc = wclUser32.SetWindowLong(FMonitorWnd, wclUser32.GWL_WNDPROC,
                Marshal.GetFunctionPointerForDelegate(FMonitorWndProc));

            // Notifications of all device interface classes.
            IntPtr Filter = wclHelpers.AllocHGlobal(DBCC_NAME_OFFSET + 4);
            IntPtr Notify = IntPtr.Zero;
            if (Filter != IntPtr.Zero)
            {
                Marshal.WriteInt32(Filter, 0, DBCC_NAME_OFFSET + 4);
                Marshal.WriteInt32(Filter, 4, (int)DBT_DEVTYP_DEVICEINTERFACE);
                Notify = wclUser32.RegisterDeviceNotification(FMonitorWnd, Filter,
                    DEVICE_NOTIFY_WINDOW_HANDLE | DEVICE_NOTIFY_ALL_INTERFACE_CLASSES);
                Marshal.FreeHGlobal(Filter);
            }
            FMonitorReady.Set();

            wclUser32.MSG Msg;
            while (wclUser32.GetMessage(out Msg, IntPtr.Zero, 0, 0))
            {
                wclUser32.TranslateMessage(ref Msg);
                wclUser32.DispatchMessage(ref Msg);
            }

            if (Notify != IntPtr.Zero)
                wclUser32.UnregisterDeviceNotification(Notify);
            FMonitorWnd = IntPtr.Zero;
            FMonitorWndProc = null;
        }

        private static void StartMonitor()
        {
            FMonitorReady = new ManualResetEvent(false);
            FMonitorThread = new Thread(MonitorThread);
            FMonitorThread.IsBackground = true;
            FMonitorThread.Start();
            FMonitorReady.WaitOne();
            FMonitorReady.Close();
            FMonitorReady = null;
        }

        private static void StopMonitor()
        {
            if (FMonitorWnd != IntPtr.Zero)
                wclUser32.PostMessage(FMonitorWnd, wclUser32.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
            FMonitorThread.Join();
            FMonitorThread = null;
        }

        /// <summary>
        /// Gets the synchronization method the receivers use.
        /// </summary>
        public static wclMessageSynchronizationKind GetSyncMethod()
        {
            lock (FCS)
                return FSyncMethod;
        }

        /// <summary>
        /// Gets or sets the synchronization method. A receiver reads it when it starts listening.
        /// </summary>
        public static wclMessageSynchronizationKind SyncMethod
        {
            get { return GetSyncMethod(); }
            set
            {
                lock (FCS)
                    FSyncMethod = value;
            }
        }

        /// <summary>
        /// Adds the listening receiver to the receivers that get the broadcast messages.
        /// </summary>
        /// <returns>0 if success, WCL_E_INVALID_ARGUMENT if the receiver is a null reference.</returns>
        public static int Subscribe(wclMessageReceiver Receiver)
        {
            if (Receiver == null)
                return wclErrors.WCL_E_INVALID_ARGUMENT;

            lock (FMonitorCS)
            {
                lock (FCS)
                {
                    if (!FReceivers.Contains(Receiver))
                        FReceivers.Add(Receiver);
                }
                if (FMonitorThread == null)
                    StartMonitor();
            }
            return wclErrors.WCL_E_SUCCESS;
        }

        /// <summary>
        /// Removes the receiver from the receivers list. The last one stops the system notifications.
        /// </summary>
        public static void Unsubscribe(wclMessageReceiver Receiver)
        {
            lock (FMonitorCS)
            {
                int Count;
                lock (FCS)
                {
                    FReceivers.Remove(Receiver);
                    Count = FReceivers.Count;
                }
                if (Count == 0 && FMonitorThread != null)
                    StopMonitor();
            }
        }
    }
}
