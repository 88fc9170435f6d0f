/*
 * Carries out the GATT client operations of a BlueSoleil-backed connection by copying the
 * library's GATT types into Btsdk structures and calling the Btsdk GATT functions on the native
 * connection handle FHandle, with every native result mapped through wclDecodeBlueSoleilError.
 * Service discovery calls the native function twice: once to learn the count, then again to fill a
 * buffer of that size. Characteristic and descriptor writes build an unmanaged block holding a
 * structure followed by the value bytes, and free it after the native call. HalSubscribe and
 * HalUnsubscribe share one GCHandle and one callback delegate, counted by FCharChangeCbRefCnt, and
 * the handle returned by HalSubscribe is what HalUnsubscribe expects. The connection-parameter
 * methods return a fixed code, and the PDU size is fixed at 23.
 */
namespace soldeTix
{
    using System;
    using System.Runtime.InteropServices;

    using wclCommon;

    internal static partial class wclBlueSoleil
    {
        private partial class wclBlueSoleilGattClientConnection : wclGattClientConnection
        {
            protected override int HalReadIncludedServices(wclGattService Service,
                wclGattOperationFlag Flag, out wclGattService[] Services)
            {

                // Services stays null on every failure path, and also on success when the device
                // reports zero included services.
                Services = null;
                ushort svc_amount = 0;
                BtsdkGATTServiceStru svc = new BtsdkGATTServiceStru();

                // Only the attribute handle of the parent service is filled in; the native call
                // uses it to pick whose included services to list.
                svc.AttributeHandle = Service.Handle;

                // First pass: a capacity of 0 and a null buffer ask only for the count, which
                // comes back in svc_amount.
                int Res = wclDecodeBlueSoleilError(Btsdk_GATTGetIncludedServices(FHandle, ref svc, 0, null,
                    ref svc_amount, OpFlag(Flag, false, wclGattProtectionLevel.plNone)));
                if ((Res == wclErrors.WCL_E_SUCCESS) && (svc_amount > 0))
                {
                    BtsdkGATTServiceStru[] ls_svc;

                    // A failed array allocation is turned into a null array so it can be reported
                    // as WCL_E_OUT_OF_MEMORY instead of an exception.
                    try
                    {
                        ls_svc = new BtsdkGATTServiceStru[svc_amount];
                    }
                    catch
                    {
                        ls_svc = null;
                    }

                    if (ls_svc == null)
                    {
                        Res = wclErrors.WCL_E_OUT_OF_MEMORY;
                    }
                    else
                    {
                        // Second pass: svc_amount is both the capacity passed in and the count
                        // written back, so the loop below reads only the entries the device
                        // actually filled.
                        Res = wclDecodeBlueSoleilError(Btsdk_GATTGetIncludedServices(FHandle, ref svc, svc_amount, ls_svc,
                            ref svc_amount, OpFlag(Flag, true, wclGattProtectionLevel.plNone)));
                        if ((Res == wclErrors.WCL_E_SUCCESS) && (svc_amount > 0))
                        {
                            Services = new wclGattService[svc_amount];
                            for (ushort c = 0; c < svc_amount; c++)
                            {
                                BtsdkGATTServiceStru ls = ls_svc[c];
                                Services[c].Handle = ls.AttributeHandle;
                                // Each native service UUID is converted to the library form; the
                                // handle is copied as it is.
                                Services[c].Uuid = wclGattUuidToUuid(ls.ServiceUuid);
                            }
                        }
                    }
                }

                return Res;
            }

            /// <summary>
            /// Same two-pass pattern as HalReadIncludedServices, but it lists the device's primary
            /// services, with no parent service structure.
            /// </summary>
            protected override int HalReadServices(
                wclGattOperationFlag Flag, out wclGattService[] Services)
            {
                Services = null;
                ushort svc_amount = 0;

                // Count-only query: a null buffer with a capacity of 0, with the result count
                // returned in svc_amount.
                int Res = wclDecodeBlueSoleilError(Btsdk_GATTGetServices(FHandle, 0, null,
                    ref svc_amount, OpFlag(Flag, false, wclGattProtectionLevel.plNone)));
                if ((Res == wclErrors.WCL_E_SUCCESS) && (svc_amount > 0))
                {
                    BtsdkGATTServiceStru[] ls_svc;

                    try
                    {
                        ls_svc = new BtsdkGATTServiceStru[svc_amount];
                    }
                    catch
                    {
                        ls_svc = null;
                    }

                    if (ls_svc == null)
                    {
                        Res = wclErrors.WCL_E_OUT_OF_MEMORY;
                    }
                    else
                    {
                        // Fills ls_svc; if the device now reports zero services, Res can be
                        // success while Services stays null.
                        Res = wclDecodeBlueSoleilError(Btsdk_GATTGetServices(FHandle, svc_amount, ls_svc,
                            ref svc_amount, OpFlag(Flag, true, wclGattProtectionLevel.plNone)));
                        if ((Res == wclErrors.WCL_E_SUCCESS) && (svc_amount > 0))
                        {
                            Services = new wclGattService[svc_amount];
                            for (ushort c = 0; c < svc_amount; c++)
                            {
                                BtsdkGATTServiceStru ls = ls_svc[c];
                                Services[c].Handle = ls.AttributeHandle;
                                Services[c].Uuid = wclGattUuidToUuid(ls.ServiceUuid);
                            }
                        }
                    }
                }

                return Res;
            }

            protected override int HalWriteCharacteristicValue(wclGattCharacteristic Characteristic,
                wclGattProtectionLevel Protection, byte[] Value)
            {
                int Res;

                // Write without response is refused with a fixed code, before any native call,
                // when the value is longer than 20 bytes; a write with response has no such check
                // here.
                if (Characteristic.IsWritableWithoutResponse && (Value != null) && (Value.Length > 20))
                {
                    Res = 0x00051038;
                }
                else
                {
                    IntPtr Buff;
                    int Offs;
                    BtsdkGATTCharacteristicStru Chr = new BtsdkGATTCharacteristicStru();
                    BtsdkGATTCharacteristicValueStru Val = new BtsdkGATTCharacteristicValueStru();

                    Chr.ServiceHandle = Characteristic.ServiceHandle;
                    Chr.AttributeHandle = Characteristic.Handle;
                    Chr.CharacteristicValueHandle = Characteristic.ValueHandle;

                    // The native structure uses 1 for a set flag; flags that are false keep their
                    // default of 0.
                    if (Characteristic.IsWritable) Chr.IsWritable = 1;
                    if (Characteristic.IsWritableWithoutResponse) Chr.IsWritableWithoutResponse = 1;
                    if (Characteristic.IsSignedWritable) Chr.IsSignedWritable = 1;

                    // A null or empty value gives a DataSize of 0, and Data is then given a
                    // one-byte placeholder array while no bytes are copied.
                    if (Value == null)
                        Val.DataSize = 0;
                    else
                        Val.DataSize = (uint)Value.Length;
                    if (Val.DataSize > 0)
                        Val.Data = Value;
                    else
                        Val.Data = new byte[1];

                    // The block is sized as the marshaled structure plus DataSize trailing bytes;
                    // for a 5-byte value that is Marshal.SizeOf(Val) + 5.
                    Buff = wclHelpers.AllocHGlobal(Marshal.SizeOf(Val) + (int)Val.DataSize);
                    if (Buff == IntPtr.Zero)
                    {
                        Res = wclErrors.WCL_E_OUT_OF_MEMORY;
                    }
                    else
                    {
                        // StructureToPtr writes the fixed part first; the loop below then writes
                        // the real value bytes starting at the offset of the Data field, so a
                        // 5-byte value fills offsets Offs through Offs+4.
                        Marshal.StructureToPtr(Val, Buff, false);
                        if (Val.DataSize > 0)
                        {
                            Offs = Marshal.OffsetOf(typeof(BtsdkGATTCharacteristicValueStru), "Data").ToInt32();
                            for (int c = 0; c < (long)Val.DataSize; c++)
                                Marshal.WriteByte(Buff, Offs + c, Val.Data[c]);
                        }

                        // The buffer is freed right after the native call whether it succeeded or
                        // not, so it is not kept past this call.
                        Res = wclDecodeBlueSoleilError(Btsdk_GATTSetCharacteristicValue(FHandle, ref Chr, Buff, 0,
                            AddProtection(Protection, 1)));

                        Marshal.FreeHGlobal(Buff);
                    }
                }

                return Res;
            }

            /// <summary>
            /// The target descriptor comes from Descriptor, while the structure written into the
            /// buffer is chosen by Value.AType.
            /// </summary>
            protected override int HalWriteDescriptorValue(wclGattDescriptor Descriptor,
                wclGattProtectionLevel Protection, wclGattDescriptorValue Value)
            {
                BtsdkGATTDescriptorStru Desc = new BtsdkGATTDescriptorStru();

                Desc.ServiceHandle = Descriptor.ServiceHandle;
                Desc.CharacteristicHandle = Descriptor.CharacteristicHandle;
                Desc.AttributeHandle = Descriptor.Handle;
                Desc.DescriptorUuid = wclUuidToGattUuid(Descriptor.Uuid);
                Desc.DescriptorType = ConvertDescriptorType(Descriptor.DescriptorType);

                IntPtr Buff = IntPtr.Zero;
                int Offs;
                BtsdkGATTClientCharacteristicConfiguration ClientDesc;
                BtsdkGATTServerCharacteristicConfiguratio ServerDesc;
                BtsdkGATTDescriptorValueStru USDesc;

                // Each supported type builds its own native structure and copies Value.Data after
                // its Data field, in the same way as HalWriteCharacteristicValue.
                switch (Value.AType)
                {
                    case wclGattDescriptorType.dtClientCharacteristicConfiguration:
                        ClientDesc = new BtsdkGATTClientCharacteristicConfiguration();
                        ClientDesc.DescriptorUuid = wclUuidToGattUuid(Value.Uuid);
                        ClientDesc.DescriptorType = ConvertDescriptorType(Value.AType);
                        ClientDesc.IsSubscribeToNotification = wclBoolToBtBool(
                            Value.ClientCharacteristicConfiguration.IsSubscribeToNotification);
                        ClientDesc.IsSubscribeToIndication = wclBoolToBtBool(
                            Value.ClientCharacteristicConfiguration.IsSubscribeToIndication);

                        // Data holds a single zero byte as a placeholder; the real bytes are
                        // written into the unmanaged block, and DataSize alone sets how many.
                        ClientDesc.Data = new byte[1];
                        ClientDesc.Data[0] = 0;
                        if ((Value.Data == null) || (Value.Data.Length == 0))
                            ClientDesc.DataSize = 0;
                        else
                            ClientDesc.DataSize = (uint)Value.Data.Length;

                        Buff = wclHelpers.AllocHGlobal(Marshal.SizeOf(ClientDesc) + (int)ClientDesc.DataSize);
                        // Returns before the switch ends, so no buffer needs freeing here.
                        if (Buff == IntPtr.Zero) return wclErrors.WCL_E_OUT_OF_MEMORY;

                        Marshal.StructureToPtr(ClientDesc, Buff, false);
                        Offs = Marshal.OffsetOf(typeof(BtsdkGATTClientCharacteristicConfiguration), "Data").ToInt32();
                        for (int c = 0; c < (int)ClientDesc.DataSize; c++)
                            Marshal.WriteByte(Buff, Offs + c, Value.Data[c]);

                        break;

                    case wclGattDescriptorType.dtServerCharacteristicConfiguration:
                        ServerDesc = new BtsdkGATTServerCharacteristicConfiguratio();
                        ServerDesc.DescriptorUuid = wclUuidToGattUuid(Value.Uuid);
                        ServerDesc.DescriptorType = ConvertDescriptorType(Value.AType);
                        // Only the broadcast flag is carried over from the server configuration
                        // value.
                        ServerDesc.IsBroadcast = wclBoolToBtBool(Value.ServerCharacteristicConfiguration.IsBroadcast);

                        ServerDesc.Data = new byte[1];
                        ServerDesc.Data[0] = 0;
                        if ((Value.Data == null) || (Value.Data.Length == 0))
                            ServerDesc.DataSize = 0;
                        else
                            ServerDesc.DataSize = (uint)Value.Data.Length;

                        Buff = wclHelpers.AllocHGlobal(Marshal.SizeOf(ServerDesc) + (int)ServerDesc.DataSize);
                        if (Buff == IntPtr.Zero) return wclErrors.WCL_E_OUT_OF_MEMORY;

                        Marshal.StructureToPtr(ServerDesc, Buff, false);
                        Offs = Marshal.OffsetOf(typeof(BtsdkGATTServerCharacteristicConfiguratio), "Data").ToInt32();
                        for (int c = 0; c < (int)ServerDesc.DataSize; c++)
                            Marshal.WriteByte(Buff, Offs + c, Value.Data[c]);

                        break;

                    // Custom descriptors carry only UUID, type and raw bytes, with no
                    // configuration flags.
                    case wclGattDescriptorType.dtCustomDescriptor:
                        USDesc = new BtsdkGATTDescriptorValueStru();
                        USDesc.DescriptorUuid = wclUuidToGattUuid(Value.Uuid);
                        USDesc.DescriptorType = ConvertDescriptorType(Value.AType);

                        USDesc.Data = new byte[1];
                        USDesc.Data[0] = 0;
                        if ((Value.Data == null) || (Value.Data.Length == 0))
                            USDesc.DataSize = 0;
                        else
                            USDesc.DataSize = (uint)Value.Data.Length;

                        Buff = wclHelpers.AllocHGlobal(Marshal.SizeOf(USDesc) + (int)USDesc.DataSize);
                        if (Buff == IntPtr.Zero) return wclErrors.WCL_E_OUT_OF_MEMORY;

                        Marshal.StructureToPtr(USDesc, Buff, false);
                        Offs = Marshal.OffsetOf(typeof(BtsdkGATTDescriptorValueStru), "Data").ToInt32();
                        for (int c = 0; c < (int)USDesc.DataSize; c++)
                            Marshal.WriteByte(Buff, Offs + c, Value.Data[c]);

                        break;

                    default:
                        // Any other descriptor type is rejected before any memory is allocated or
                        // any native call is made.
                        return wclErrors.WCL_E_INVALID_ARGUMENT;
                }

                int Res = wclDecodeBlueSoleilError(Btsdk_GATTSetDescriptorValue(FHandle, ref Desc, Buff,
                    AddProtection(Protection, 1)));

                // Freed after the native call on every path that reached it.
                Marshal.FreeHGlobal(Buff);

                return Res;
            }

            /// <summary>
            /// Registers a native callback for value-changed events on one characteristic and
            /// returns the native registration id in Hdl.
            /// </summary>
            protected override int HalSubscribe(wclGattCharacteristic Characteristic,
                out IntPtr Hdl)
            {
                Hdl = IntPtr.Zero;

                BtsdkGATTCharacteristicStru Chr = new BtsdkGATTCharacteristicStru();

                Chr.ServiceHandle = Characteristic.ServiceHandle;
                Chr.AttributeHandle = Characteristic.Handle;
                Chr.CharacteristicValueHandle = Characteristic.ValueHandle;

                // One GCHandle to this connection is shared by all subscriptions and passed as the
                // callback context, so the callback can find this object.
                if (FHdl == IntPtr.Zero)
                    FHdl = (IntPtr)GCHandle.Alloc(this);
                // Keeping the delegate in a field keeps it referenced for as long as native code
                // may call it.
                if (FCharChangeCb == null)
                    FCharChangeCb = wclBlueSoleilGattCharChangeCallback;

                uint ptr = 0;
                int Res = wclDecodeBlueSoleilError(Btsdk_GATTRegisterEvent(FHandle,
                    BTSDK_GATT_EVENT_TYPE.CharacteristicValueChangedEvent, ref Chr, FCharChangeCb,
                    FHdl, ref ptr, 1));
                // On success the reference count grows by one per registration; the native id in
                // ptr is widened into an IntPtr for the caller.
                if (Res == wclErrors.WCL_E_SUCCESS)
                {
                    Hdl = (IntPtr)ptr;
                    FCharChangeCbRefCnt++;
                    return Res;
                }

                // On failure the shared handle and delegate are released only if no earlier
                // subscription still uses them.
                if (FCharChangeCbRefCnt == 0)
                {
                    FCharChangeCb = null;
                    ((GCHandle)FHdl).Free();
                    FHdl = IntPtr.Zero;
                }

                return Res;
            }

            /// <summary>
            /// Hdl must be a value returned by HalSubscribe; it is narrowed back to the uint id
            /// that the native side issued.
            /// </summary>
            protected override int HalUnsubscribe(IntPtr Hdl)
            {
                int Res = wclDecodeBlueSoleilError(Btsdk_GATTUnregisterEvent((uint)Hdl, 1));
                // The count is lowered only when the native unregister succeeds, and never below
                // zero.
                if ((Res == wclErrors.WCL_E_SUCCESS) && (FCharChangeCbRefCnt > 0))
                {
                    FCharChangeCbRefCnt--;
                    // When the last subscription goes away, the delegate reference is dropped and
                    // the GCHandle freed, and a later HalSubscribe allocates them again.
                    if ((FCharChangeCbRefCnt == 0) && (FCharChangeCb != null))
                    {
                        FCharChangeCb = null;
                        ((GCHandle)FHdl).Free();
                        FHdl = IntPtr.Zero;
                    }
                }

                return Res;
            }

            /// <summary>
            /// Params is returned default-initialized along with a fixed code; connection
            /// parameters are not read from the device here.
            /// </summary>
            protected override int HalGetConnectionParams(
                out soldeTixLeConnectionParameters Params)
            {
                Params = new soldeTixLeConnectionParameters();
                return 0x0005105F;
            }

            /// <summary>
            /// Returns the same fixed code without any native call.
            /// </summary>
            protected override int HalSetConnectionParams(
                soldeTixLeConnectionParametersType Params)
            {
                return 0x0005105F;
            }

            /// <summary>
            /// Same fixed code as the other connection-parameter methods.
            /// </summary>
            protected override int HalSetConnectionParams(
                soldeTixLeConnectionParametersValue Params)
            {
                return 0x0005105F;
            }

            protected override int HalGetMaxPduSize(out ushort Size)
            {
                // A fixed value; no exchange with the device takes place.
                Size = 23;
                return wclErrors.WCL_E_SUCCESS;
            }

            /// <summary>
            /// Starts with no native connection handle, no callback context and a subscription
            /// count of zero, which HalSubscribe relies on when deciding whether to allocate.
            /// </summary>
            public wclBlueSoleilGattClientConnection(soldeTixRadio Radio) : base(Radio)
            {
                FDisconnectEvent = IntPtr.Zero;
                FHandle = 0;
                FHdl = IntPtr.Zero;
                FCharChangeCb = null;
                FCharChangeCbRefCnt = 0;
            }

        }
    }
}
