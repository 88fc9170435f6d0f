/*
 * Declares the COM views of Windows Runtime GATT objects as private members of the partial
 * wclMicrosoft class, reached through raw interface pointers. They cover a session and its status
 * events, a subscribed client and a vector of them, value-change event data, and the async
 * operation of a write. Each object interface declares the three IInspectable methods by hand
 * before its own members. Each handler interface holds only Invoke, which the runtime calls on
 * handlers passed to the add_ and put_ methods. Every method uses PreserveSig, so a failure comes
 * back as an HRESULT integer that the caller has to check rather than as an exception.
 */
using System;
using System.Runtime.InteropServices;
using TrustLevel = wclCommon.wclWinRT.TrustLevel;
using EventRegistrationToken = wclCommon.wclWinRT.EventRegistrationToken;
using IInspectable = wclCommon.wclWinRT.IInspectable;
using IBuffer = wclCommon.wclWinRT.IBuffer;
using AsyncStatus = wclCommon.wclWinRT.AsyncStatus;

namespace soldeTix
{
    internal static partial class wclMicrosoft
    {
        #region IGattSession
        /// <summary>
        /// InterfaceIsIUnknown makes calls dispatch by vtable slot, so declaration order is the
        /// binary contract. The IInspectable trio comes first so that get_DeviceId and the later
        /// members land in their native slots. Reordering, inserting or removing any member shifts
        /// every later call into the wrong native function.
        /// </summary>
        [ComImport]
        [Guid("D23B5143-E04E-4C24-999C-9C256F9856B1")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattSession
        {
            /// <summary>
            /// SizeParamIndex = 0 makes the marshaler size the returned Guid array from iidCount,
            /// the first parameter.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
            /// <summary>
            /// The class name is an HSTRING handle and is passed back as a raw pointer, not
            /// converted to a managed string.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_DeviceId([MarshalAs(UnmanagedType.Interface)] out IBluetoothDeviceId value);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_CanMaintainConnection([MarshalAs(UnmanagedType.U1)] out Boolean value);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 put_MaintainConnection([In][MarshalAs(UnmanagedType.U1)] Boolean value);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_MaintainConnection([MarshalAs(UnmanagedType.U1)] out Boolean value);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_MaxPduSize([MarshalAs(UnmanagedType.U2)] out UInt16 value);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_SessionStatus([MarshalAs(UnmanagedType.U4)] out GattSessionStatus value);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 add_MaxPduSizeChanged([In][MarshalAs(UnmanagedType.Interface)] IGattSessionEventHandler handler, out EventRegistrationToken token);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 remove_MaxPduSizeChanged([In] EventRegistrationToken token);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 add_SessionStatusChanged([In][MarshalAs(UnmanagedType.Interface)] IGattSessionStatusChangedEventHandler handler, out EventRegistrationToken token);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 remove_SessionStatusChanged([In] EventRegistrationToken token);
        };
        #endregion

        #region IGattSessionEventHandler
        /// <summary>
        /// This interface is delegate-shaped and has no IInspectable slots, so Invoke sits directly
        /// after IUnknown. The event arguments arrive as a plain IInspectable because this handler
        /// declares no typed argument interface.
        /// </summary>
        [ComImport]
#pragma warning disable CA1418 // This platform is not supported
        [Guid("6c7ec2ec-9f00-5ea0-9a08-60e5070bcf03")]
#pragma warning restore CA1418 // This platform is not supported
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattSessionEventHandler
        {
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IGattSession sender, [In][MarshalAs(UnmanagedType.Interface)] IInspectable e);
        }
        #endregion

        #region IGattSessionStatusChangedEventArgs
        /// <summary>
        /// These are the arguments delivered to IGattSessionStatusChangedEventHandler.Invoke. They
        /// carry the new status together with a BluetoothError.
        /// </summary>
        [ComImport]
        [Guid("7605B72E-837F-404C-AB34-3163F39DDF32")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattSessionStatusChangedEventArgs
        {
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
            /// <summary>
            /// BluetoothError is read as a four-byte unsigned value, like the status enum below.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_Error([MarshalAs(UnmanagedType.U4)] out BluetoothError value);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_Status([MarshalAs(UnmanagedType.U4)] out GattSessionStatus value);
        };
        #endregion

        #region IGattSessionStatusChangedEventHandler
        /// <summary>
        /// This is the typed handler for add_SessionStatusChanged. Unlike IGattSessionEventHandler,
        /// it receives IGattSessionStatusChangedEventArgs instead of a bare IInspectable.
        /// </summary>
        [ComImport]
#pragma warning disable CA1418 // This platform is not supported
        [Guid("0e1210f2-7b6f-543e-8adb-a61d34ab535d")]
#pragma warning restore CA1418 // This platform is not supported
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattSessionStatusChangedEventHandler
        {
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IGattSession sender, [In][MarshalAs(UnmanagedType.Interface)] IGattSessionStatusChangedEventArgs e);
        }
        #endregion

        #region IGattSubscribedClient
        [ComImport]
        [Guid("736E9001-15A4-4EC2-9248-E3F20D463BE9")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattSubscribedClient
        {
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
            /// <summary>
            /// This returns the IGattSession of the subscribed client, through which the client's
            /// session properties and events are reached.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_Session([MarshalAs(UnmanagedType.Interface)] out IGattSession value);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_MaxNotificationSize([MarshalAs(UnmanagedType.U2)] out UInt16 value);
            /// <summary>
            /// The handler is registered with IGattSubscribedClientEventHandler, and the out token
            /// must be kept for remove_MaxNotificationSizeChanged.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 add_MaxNotificationSizeChanged([In][MarshalAs(UnmanagedType.Interface)] IGattSubscribedClientEventHandler handler, out EventRegistrationToken token);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 remove_MaxNotificationSizeChanged([In] EventRegistrationToken token);
        };
        #endregion

        #region IGattSubscribedClientEventHandler
        [ComImport]
        [Guid("9c17a110-806d-594b-b33d-ed280bbf27e5")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattSubscribedClientEventHandler
        {
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IGattSubscribedClient sender, [In][MarshalAs(UnmanagedType.Interface)] IInspectable e);
        }
        #endregion

        #region IGattSubscribedClientVectorView
        /// <summary>
        /// This is a read-only vector of subscribed clients in the IVectorView layout. After the
        /// IInspectable trio the slot order is GetAt, get_Size, IndexOf, GetMany, and that order
        /// must not change.
        /// </summary>
        [ComImport]
        [Guid("63391d79-4ba7-5f45-9681-3a683089353b")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattSubscribedClientVectorView
        {
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
            /// <summary>
            /// The index is zero-based and must be below the count reported by get_Size. A failing
            /// HRESULT leaves item unusable.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetAt([In][MarshalAs(UnmanagedType.U4)] UInt32 index, [MarshalAs(UnmanagedType.Interface)] out IGattSubscribedClient item);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_Size([MarshalAs(UnmanagedType.U4)] out UInt32 size);
            /// <summary>
            /// The index value is meaningful only when found comes back true.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 IndexOf([In][MarshalAs(UnmanagedType.Interface)] IGattSubscribedClient item, [MarshalAs(UnmanagedType.U4)] out UInt32 index, [MarshalAs(UnmanagedType.U1)] out Boolean found);
            /// <summary>
            /// The caller supplies the items array, which is marshaled in and out. SizeParamIndex =
            /// 1 ties its native length to capacity, so the array needs at least capacity elements.
            /// The actual parameter reports how many were filled. For example, with startIndex 2
            /// and capacity 4 on a five-item view, three clients are copied and actual is 3.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetMany([In][MarshalAs(UnmanagedType.U4)] UInt32 startIndex, [In][MarshalAs(UnmanagedType.U4)] UInt32 capacity, [In][Out][MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Interface, SizeParamIndex = 1)] ref IGattSubscribedClient[] items, [MarshalAs(UnmanagedType.U4)] out UInt32 actual);
        }
        #endregion

        #region IGattValueChangedEventArgs
        [ComImport]
        [Guid("D21BDB54-06E3-4ED8-A263-ACFAC8BA7313")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattValueChangedEventArgs
        {
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
            /// <summary>
            /// The new characteristic value comes back as an IBuffer, and its bytes have to be read
            /// through that buffer interface.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_CharacteristicValue([MarshalAs(UnmanagedType.Interface)] out IBuffer value);
            /// <summary>
            /// The Windows Runtime DateTime struct is returned by value through the out parameter.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_Timestamp(out wclCommon.wclWinRT.DateTime timestamp);
        }
        #endregion

        #region IGattValueChangedEventHandler
        /// <summary>
        /// This handler receives characteristic value notifications. The sender is the
        /// IGattCharacteristic that changed, and e carries the value and its timestamp.
        /// </summary>
        [ComImport]
        [Guid("c1f420f6-6292-5760-a2c9-9ddf98683cfc")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattValueChangedEventHandler
        {
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IGattCharacteristic sender, [In][MarshalAs(UnmanagedType.Interface)] IGattValueChangedEventArgs e);
        }
        #endregion

        #region IGattWriteAsyncOperation
        /// <summary>
        /// This is the async operation returned for a write, in the IAsyncOperation layout:
        /// put_Completed, then get_Completed, then GetResults. The result is read by setting a
        /// completed handler and then calling GetResults.
        /// </summary>
        [ComImport]
#pragma warning disable CA1418 // This platform is not supported
        [Guid("e83b4534-bd14-5a9b-a53b-17cc02a2a8a8")]
#pragma warning restore CA1418 // This platform is not supported
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattWriteAsyncOperation
        {
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetIids([MarshalAs(UnmanagedType.U4)] out UInt32 iidCount, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] out Guid[] iids);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetRuntimeClassName([MarshalAs(UnmanagedType.SysInt)] out IntPtr className);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetTrustLevel([MarshalAs(UnmanagedType.U4)] out TrustLevel trust);
            /// <summary>
            /// The handler passed here has its Invoke called when the operation finishes, along
            /// with the final AsyncStatus.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 put_Completed([In][MarshalAs(UnmanagedType.Interface)] IGattWriteAsyncOperationCompletedHandler handler);
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 get_Completed([MarshalAs(UnmanagedType.Interface)] out IGattWriteAsyncOperationCompletedHandler handler);
            /// <summary>
            /// GetResults yields the IGattWriteResult. It should be called only after the completed
            /// handler reports a Completed status, because other statuses carry no result.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 GetResults([MarshalAs(UnmanagedType.Interface)] out IGattWriteResult results);
        };
        #endregion

        #region IGattWriteAsyncOperationCompletedHandler
        /// <summary>
        /// This is the delegate-shaped completion callback, so Invoke is the first slot after
        /// IUnknown.
        /// </summary>
        [ComImport]
        [Guid("6fa8c9c3-ff7e-5fa1-a2f3-2714cf04b899")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IGattWriteAsyncOperationCompletedHandler
        {
            /// <summary>
            /// asyncInfo is the same operation the handler was attached to, so GetResults can be
            /// called on it directly. The status arrives as a four-byte AsyncStatus.
            /// </summary>
            [PreserveSig]
            [return: MarshalAs(UnmanagedType.I4)]
            Int32 Invoke([In][MarshalAs(UnmanagedType.Interface)] IGattWriteAsyncOperation asyncInfo, [In][MarshalAs(UnmanagedType.U4)] AsyncStatus status);
        }
        #endregion
    }
}
