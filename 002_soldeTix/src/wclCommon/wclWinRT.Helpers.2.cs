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
        private const int E_ABORT = unchecked((int)0x80004004);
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
        /// Waits until the asynchronous operation leaves the Started state.
        /// </summary>
        /// <returns>0 if the operation completed, otherwise the HRESULT the operation failed with
        /// (E_ABORT if it was canceled).</returns>
        public static int WaitAsync(IAsyncInfo Info)
        {
            AsyncStatus Status;
            int Res;
            for (;;)
            {
                Res = Info.get_Status(out Status);
                if (wclHelpers.Failed(Res))
                    return Res;
                if (Status != AsyncStatus.Started)
                    break;
                wclWinAPI.SleepEx(1, true);
            }

            if (Status == AsyncStatus.Completed)
                return S_OK;
            if (Status == AsyncStatus.Canceled)
                return E_ABORT;

            int Error;
            if (wclHelpers.Succeeded(Info.get_ErrorCode(out Error)) && Error != S_OK)
                return Error;
            return wclWinAPI.E_FAIL;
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
