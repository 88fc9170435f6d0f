using System;
using System.Runtime.InteropServices;

namespace wclCommon
{
    /// <summary>
    /// Windows Configuration Manager API (cfgmgr32.dll). The notification functions exist only
    /// on Windows 8 and later, so the library is loaded dynamically: Load must succeed before
    /// the functions are called and every successful Load is paired with Unload. Where the
    /// notification functions are missing they return CR_CALL_NOT_IMPLEMENTED.
    /// </summary>
    public static class wclCfgMgr
    {
        public const uint CR_SUCCESS = 0x00000000;
        public const uint CR_CALL_NOT_IMPLEMENTED = 0x00000034;
        public const uint DN_STARTED = 0x00000008;

        public enum CM_NOTIFY_FILTER_TYPE : uint
        {
            CM_NOTIFY_FILTER_TYPE_DEVICEHANDLE = 1
        }

        public enum CM_NOTIFY_ACTION : uint
        {
            CM_NOTIFY_ACTION_DEVICECUSTOMEVENT = 6
        }

        /// <summary>
        /// CM_NOTIFY_FILTER: the union is as large as its biggest member (a 200 characters device instance id).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct CM_NOTIFY_FILTER
        {
            public uint cbSize;
            public uint Flags;
            public CM_NOTIFY_FILTER_TYPE FilterType;
            public uint Reserved;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
            public string InstanceId;
        }

        /// <summary>
        /// CM_NOTIFY_FILTER with the device handle member of the union (CM_NOTIFY_FILTER_TYPE_DEVICEHANDLE).
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 416)]
        public struct CM_NOTIFY_FILTER_DEV_HANDLE
        {
            [FieldOffset(0)] public uint cbSize;
            [FieldOffset(4)] public uint Flags;
            [FieldOffset(8)] public CM_NOTIFY_FILTER_TYPE FilterType;
            [FieldOffset(12)] public uint Reserved;
            [FieldOffset(16)] public IntPtr hTarget;
        }

        /// <summary>
        /// The head of CM_NOTIFY_EVENT_DATA for a device handle custom event; the event data follow it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct CM_NOTIFY_EVENT_DATA_HEADER
        {
            public CM_NOTIFY_FILTER_TYPE FilterType;
            public uint Reserved;
            public Guid EventGuid;
            public int NameOffset;
            public uint DataSize;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate uint PCM_NOTIFY_CALLBACK(IntPtr hNotify, IntPtr Context, CM_NOTIFY_ACTION Action,
            IntPtr EventData, uint EventDataSize);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint PCM_Register_Notification_Dev_Handle(ref CM_NOTIFY_FILTER_DEV_HANDLE pFilter,
            IntPtr pContext, PCM_NOTIFY_CALLBACK pCallback, out IntPtr pNotifyContext);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint PCM_Unregister_Notification(IntPtr NotifyContext);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint PCM_Get_DevNode_Status(out uint pulStatus, out uint pulProblemNumber,
            uint dnDevInst, uint ulFlags);

        private static readonly object FCS = new object();
        private static IntPtr FDll = IntPtr.Zero;
        private static int FRefCount = 0;

        private static PCM_Register_Notification_Dev_Handle FRegisterNotification = null;
        private static PCM_Unregister_Notification FUnregisterNotification = null;
        private static PCM_Get_DevNode_Status FGetDevNodeStatus = null;

        /// <summary>
        /// Loads cfgmgr32.dll (or adds a reference to the loaded library).
        /// </summary>
        /// <returns>true if the library and its functions are loaded.</returns>
        public static bool Load()
        {
            lock (FCS)
            {
                if (FRefCount == 0)
                {
                    FDll = wclWinAPI.LoadLibrary("cfgmgr32.dll");
                    if (FDll == IntPtr.Zero)
                        return false;

                    FRegisterNotification = (PCM_Register_Notification_Dev_Handle)wclWinAPI.GetProcAddress(FDll,
                        "CM_Register_Notification", typeof(PCM_Register_Notification_Dev_Handle));
                    FUnregisterNotification = (PCM_Unregister_Notification)wclWinAPI.GetProcAddress(FDll,
                        "CM_Unregister_Notification", typeof(PCM_Unregister_Notification));
                    FGetDevNodeStatus = (PCM_Get_DevNode_Status)wclWinAPI.GetProcAddress(FDll,
                        "CM_Get_DevNode_Status", typeof(PCM_Get_DevNode_Status));

                    if (FGetDevNodeStatus == null)
                    {
                        FRegisterNotification = null;
                        FUnregisterNotification = null;
                        FGetDevNodeStatus = null;
                        wclWinAPI.FreeLibrary(FDll);
                        FDll = IntPtr.Zero;
                        return false;
                    }
                }

                FRefCount++;
                return true;
            }
        }

        /// <summary>
        /// Releases a reference to cfgmgr32.dll and unloads it when no reference is left.
        /// </summary>
        public static void Unload()
        {
            lock (FCS)
            {
                if (FRefCount == 0)
                    return;

                FRefCount--;
                if (FRefCount == 0)
                {
                    FRegisterNotification = null;
                    FUnregisterNotification = null;
                    FGetDevNodeStatus = null;
                    wclWinAPI.FreeLibrary(FDll);
                    FDll = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Registers a device handle notification (CM_Register_Notification).
        /// </summary>
        public static uint CM_Register_Notification_Dev_Handle(ref CM_NOTIFY_FILTER_DEV_HANDLE pFilter,
            IntPtr pContext, PCM_NOTIFY_CALLBACK pCallback, out IntPtr pNotifyContext)
        {
            if (FRegisterNotification == null)
            {
                pNotifyContext = IntPtr.Zero;
                return CR_CALL_NOT_IMPLEMENTED;
            }
            return FRegisterNotification(ref pFilter, pContext, pCallback, out pNotifyContext);
        }

        /// <summary>
        /// Closes a notification handle (CM_Unregister_Notification).
        /// </summary>
        public static uint CM_Unregister_Notification(IntPtr NotifyContext)
        {
            if (FUnregisterNotification == null)
                return CR_CALL_NOT_IMPLEMENTED;
            return FUnregisterNotification(NotifyContext);
        }

        /// <summary>
        /// Gets the status of a device instance (CM_Get_DevNode_Status).
        /// </summary>
        public static uint CM_Get_DevNode_Status(out uint pulStatus, out uint pulProblemNumber, uint dnDevInst,
            uint ulFlags)
        {
            return FGetDevNodeStatus(out pulStatus, out pulProblemNumber, dnDevInst, ulFlags);
        }
    }
}
