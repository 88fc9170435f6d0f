using System;
using System.Runtime.InteropServices;

namespace wclCommon
{
    /// <summary>
    /// WinRT helpers over the ABI interfaces: activation of runtime classes, waiting for
    /// asynchronous operations and a string collection for IIterable&lt;HSTRING&gt; parameters.
    /// </summary>
    public static partial class wclWinRT
    {
        // The results of WaitAsync in the framework's WinRT codes: its callers test for the timeout
        // 77833; the canceled and failed codes are assigned after the codes the callers use (77834).
        public const int WCL_E_WINRT_TIMEDOUT = 0x00013009;
        private const int WCL_E_WINRT_OPERATION_CANCELED = 0x0001300B;
        private const int WCL_E_WINRT_OPERATION_FAILED = 0x0001300C;
        // Chosen: longer than the 30-second ATT transaction and SMP pairing timeouts of the
        // Bluetooth specification, so that the stack reports its own timeouts first.
        private const uint WINRT_ASYNC_TIMEOUT = 60000;
        private const int E_NOINTERFACE = unchecked((int)0x80004002);
        private const int E_BOUNDS = unchecked((int)0x8000000B);

        [DllImport(WINRT_DLL)]
        private static extern int RoGetActivationFactory(IntPtr activatableClassId, ref Guid iid, out IntPtr factory);

        [DllImport(WINRT_DLL)]
        private static extern int RoActivateInstance(IntPtr activatableClassId, out IntPtr instance);

        private static int PtrToInspectable(IntPtr P, out IInspectable Obj)
        {
            try
            {
                Obj = Marshal.GetObjectForIUnknown(P) as IInspectable;
            }
            finally
            {
                Marshal.Release(P);
            }
            return (Obj == null) ? E_NOINTERFACE : S_OK;
        }

        /// <summary>
        /// Gets the activation factory (interface IID) of the runtime class ClassName.
        /// </summary>
        /// <returns>0 if success or an HRESULT error.</returns>
        public static int ActivateFactory(string ClassName, Guid IID, out IInspectable Factory)
        {
            Factory = null;

            IntPtr Name;
            int Res = StringToHString(ClassName, out Name);
            if (Res != S_OK)
                return Res;

            IntPtr P;
            Res = RoGetActivationFactory(Name, ref IID, out P);
            DeleteHString(Name);
            if (Res != S_OK)
                return Res;

            return PtrToInspectable(P, out Factory);
        }

        /// <summary>
        /// Creates an instance of the runtime class ClassName that supports the interface IID.
        /// </summary>
        /// <returns>0 if success or an HRESULT error.</returns>
        public static int CreateInstance(string ClassName, Guid IID, out IInspectable Instance)
        {
            Instance = null;

            IntPtr Name;
            int Res = StringToHString(ClassName, out Name);
            if (Res != S_OK)
                return Res;

            IntPtr P;
            Res = RoActivateInstance(Name, out P);
            DeleteHString(Name);
            if (Res != S_OK)
                return Res;

            IntPtr Q;
            Res = Marshal.QueryInterface(P, ref IID, out Q);
            Marshal.Release(P);
            if (Res != S_OK)
                return Res;

            return PtrToInspectable(Q, out Instance);
        }

        /// <summary>
        /// Waits until the asynchronous operation leaves the Started state, at most Timeout
        /// milliseconds; an operation still running then is canceled.
        /// </summary>
        /// <returns>0 if the operation completed, otherwise WCL_E_WINRT_TIMEDOUT,
        /// WCL_E_WINRT_OPERATION_CANCELED or WCL_E_WINRT_OPERATION_FAILED (the operation's error code
        /// tells why).</returns>
        public static int WaitAsync(IAsyncInfo Info, uint Timeout = WINRT_ASYNC_TIMEOUT)
        {
            AsyncStatus Status;
            int Res;
            int Start = Environment.TickCount;
            for (;;)
            {
                Res = Info.get_Status(out Status);
                if (wclHelpers.Failed(Res))
                    return WCL_E_WINRT_OPERATION_FAILED;
                if (Status != AsyncStatus.Started)
                    break;
                if ((uint)(Environment.TickCount - Start) >= Timeout)
                {
                    Info.Cancel();
                    return WCL_E_WINRT_TIMEDOUT;
                }
                wclWinAPI.SleepEx(1, true);
            }

            if (Status == AsyncStatus.Completed)
                return S_OK;
            if (Status == AsyncStatus.Canceled)
                return WCL_E_WINRT_OPERATION_CANCELED;
            return WCL_E_WINRT_OPERATION_FAILED;
        }

        /// <summary>
        /// A collection of strings passed to WinRT methods that take IIterable&lt;HSTRING&gt;
        /// (for example the additional properties of a device watcher).
        /// </summary>
        public class HStringIterable : IIterableHString
        {
            private readonly string[] FItems;

            private class Iterator : IIteratorHString
            {
                private readonly string[] FItems;
                private int FIndex;

                public Iterator(string[] Items)
                {
                    FItems = Items;
                    FIndex = 0;
                }

                public int GetIids(out uint iidCount, out Guid[] iids)
                {
                    iids = new Guid[] { typeof(IIteratorHString).GUID };
                    iidCount = (uint)iids.Length;
                    return S_OK;
                }

                public int GetRuntimeClassName(out IntPtr className)
                {
                    className = IntPtr.Zero;
                    return E_NOTIMPL;
                }

                public int GetTrustLevel(out TrustLevel trust)
                {
                    trust = TrustLevel.BaseTrust;
                    return S_OK;
                }

                public int get_Current(out IntPtr current)
                {
                    current = IntPtr.Zero;
                    if (FIndex >= FItems.Length)
                        return E_BOUNDS;
                    // The caller owns the returned HSTRING.
                    return StringToHString(FItems[FIndex], out current);
                }

                public int get_HasCurrent(out bool hasCurrent)
                {
                    hasCurrent = FIndex < FItems.Length;
                    return S_OK;
                }

                public int MoveNext(out bool hasCurrent)
                {
                    if (FIndex < FItems.Length)
                        FIndex++;
                    hasCurrent = FIndex < FItems.Length;
                    return S_OK;
                }

                public int GetMany(uint capacity, IntPtr[] items, out uint actual)
                {
                    actual = 0;
                    while (actual < capacity && FIndex < FItems.Length)
                    {
                        IntPtr HStr;
                        int Res = StringToHString(FItems[FIndex], out HStr);
                        if (Res != S_OK)
                            return Res;
                        items[actual] = HStr;
                        actual++;
                        FIndex++;
                    }
                    return S_OK;
                }
            }

            public HStringIterable(params string[] Items)
            {
                FItems = Items;
            }

            public int GetIids(out uint iidCount, out Guid[] iids)
            {
                iids = new Guid[] { typeof(IIterableHString).GUID };
                iidCount = (uint)iids.Length;
                return S_OK;
            }

            public int GetRuntimeClassName(out IntPtr className)
            {
                className = IntPtr.Zero;
                return E_NOTIMPL;
            }

            public int GetTrustLevel(out TrustLevel trust)
            {
                trust = TrustLevel.BaseTrust;
                return S_OK;
            }

            public int First(out IIteratorHString first)
            {
                first = new Iterator(FItems);
                return S_OK;
            }
        }
    }
}
