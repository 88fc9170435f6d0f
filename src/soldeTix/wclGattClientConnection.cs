using System;
using System.Collections.Generic;
using wclCommunication;
using wclCommon;

namespace soldeTix
{
    /// <summary>
    /// Base class for all GATT client connections
    /// </summary>
    public abstract class wclGattClientConnection : wclClientConnection
    {
        private const byte MSG_CATEGORY_BLUETOOTH = 3;
        private const byte MSG_RADIO_UNAVAILABLE = 2;
        private const byte MSG_LE_CHARACTERISTIC_CHANGED = 30;
        private const byte MSG_LE_CONNECTION_PARAMS_CHANGED = 32;
        private const byte MSG_LE_MAX_PDU_SIZE_CHANGED = 33;

        private const Int32 ERR_CONNECTED = 196608;
        private const Int32 ERR_NOT_CONNECTED = 196609;
        private const Int32 ERR_DESCRIPTOR_NOT_WRITABLE = 331778;
        private const Int32 ERR_NOT_NOTIFIABLE = 331781;
        private const Int32 ERR_NO_CCC_DESCRIPTOR = 331785;
        private const Int32 ERR_SUBSCRIPTIONS_ACTIVE = 331800;
        private const Int32 ERR_SUBSCRIBED = 331801;
        private const Int32 ERR_NOT_SUBSCRIBED = 331802;
        private const Int32 ERR_NOT_READABLE = 331808;
        private const Int32 ERR_NOT_WRITABLE = 331863;
        private const Int32 ERR_NOTIFY_AND_INDICATE = 331958;

        private const UInt16 CCC_DESCRIPTOR_UUID = 10498;
        private const UInt32 CONNECT_TIMEOUT = 10000;

        private const Int32 MIN_CONN_INTERVAL = 6;
        private const Int32 MAX_CONN_INTERVAL = 3200;
        private const Int32 MAX_CONN_LATENCY = 499;
        private const Int32 MIN_LINK_TIMEOUT = 10;
        private const Int32 MAX_LINK_TIMEOUT = 3200;

        /// <summary>
        /// An instance of the soldeTixRadio class which will be used to establish a client GATT connection with the remote machine 
        /// </summary>
        internal soldeTixRadio FRadio;

        /// <summary>
        /// Bluetooth address of the remote Bluetooth device to connect 
        /// </summary>
        private long FAddress;

        /// <summary>
        /// true to connect to the server on read, false to connect without reading 
        /// </summary>
        private bool FConnectOnRead;

        /// <summary>
        /// true to force a service use notifications even if it supports indications, false to correspond with the service configuration 
        /// </summary>
        private bool FForceNotifications;

        /// <summary>
        /// A list of subscriptions for the characteristic changed event
        /// </summary>
        private List<wclGattSubscriber> FSubscriptions;

        /// <summary>
        /// A list of descriptors for which a value is subscribed 
        /// </summary>
        private List<wclGattSubscribedDescriptor> FSubscribedDescriptors;

        /// <summary>
        /// A private class to store subscription data
        /// </summary>
        private class wclGattSubscriber
        {
            public UInt16 CharacteristicHdl;
            public UInt16 ValueHdl;
            public IntPtr Hdl;
        }

        /// <summary>
        /// Subscribed descriptor data class
        /// </summary>
        private class wclGattSubscribedDescriptor
        {
            public UInt16 CharacteristicHdl;
            public wclGattDescriptor Descriptor;
            public wclGattDescriptorValue Value;
            public wclGattProtectionLevel Protection;
        }

        /// <summary>
        /// Reads characteristics of the specified service.
        /// </summary>
        /// <param name="Service">service, characteristics of which to retreive</param>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Characteristics">returns characteristics of the specified service</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        protected abstract int HalReadCharacteristics(
          wclGattService Service,
          wclGattOperationFlag Flag,
          out wclGattCharacteristic[] Characteristics);

        /// <summary>
        /// Reads characteristic value of the specified characteristic.
        /// </summary>
        /// <param name="Characteristic">Characteristic to read</param>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Protection">Protection level to use for read operations</param>
        /// <param name="Value">Characteristic value data. The data can have a different format.
        /// Refer to the Bluetooth GATT specification. For example GATT Characteristic and Object Types</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        protected abstract int HalReadCharacteristicValue(
          wclGattCharacteristic Characteristic,
          wclGattOperationFlag Flag,
          wclGattProtectionLevel Protection,
          out byte[] Value);

        /// <summary>
        /// Reads descriptors of the specified characteristic.
        /// </summary>
        /// <param name="Characteristic">Characteristic, descriptors of which to read</param>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Descriptors">Returns descriptors of the specified characteristic</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        protected abstract int HalReadDescriptors(
          wclGattCharacteristic Characteristic,
          wclGattOperationFlag Flag,
          out wclGattDescriptor[] Descriptors);

        /// <summary>
        /// Reads descriptor value of the specified descriptor.
        /// </summary>
        /// <param name="Descriptor">Descriptor to read</param>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Protection">Protection level to use for read operations</param>
        /// <param name="Value">Descriptor value data. The data can have a different format.
        /// Refer to the Bluetooth GATT specification. For example GATT Characteristic and Object Types</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        protected abstract int HalReadDescriptorValue(
          wclGattDescriptor Descriptor,
          wclGattOperationFlag Flag,
          wclGattProtectionLevel Protection,
          ref wclGattDescriptorValue Value);

        /// <summary>
        /// Reads services included into specified service.
        /// </summary>
        /// <param name="Service">Service, included services of which to read</param>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Services">Returns included services of the specified service</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        protected abstract int HalReadIncludedServices(
          wclGattService Service,
          wclGattOperationFlag Flag,
          out wclGattService[] Services);

        /// <summary>
        /// Reads server's services.
        /// </summary>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Services">Returns server's services</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        protected abstract int HalReadServices(
          wclGattOperationFlag Flag,
          out wclGattService[] Services);

        /// <summary>
        /// Writes a characteristic value for the specified characteristic.
        /// </summary>
        /// <param name="Characteristic">Characteristic to write value for</param>
        /// <param name="Protection">Protection level to use for write operations</param>
        /// <param name="Value">Value to write</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        protected abstract int HalWriteCharacteristicValue(
          wclGattCharacteristic Characteristic,
          wclGattProtectionLevel Protection,
          byte[] Value);

        /// <summary>
        /// Writes a descriptor value for the specified descriptor.
        /// </summary>
        /// <param name="Descriptor">Descriptor to write value for</param>
        /// <param name="Protection">Protection level to use for write operations</param>
        /// <param name="Value">Value to write</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        protected abstract int HalWriteDescriptorValue(
          wclGattDescriptor Descriptor,
          wclGattProtectionLevel Protection,
          wclGattDescriptorValue Value);

        protected abstract int HalSubscribe(
          wclGattCharacteristic Characteristic,
          out IntPtr Hdl);

        protected abstract int HalUnsubscribe(IntPtr Hdl);

        protected abstract int HalGetConnectionParams(
          out soldeTixLeConnectionParameters Params);

        protected abstract int HalSetConnectionParams(
          soldeTixLeConnectionParametersType Params);

        protected abstract int HalSetConnectionParams(
          soldeTixLeConnectionParametersValue Params);

        protected abstract int HalGetMaxPduSize(out UInt16 Size);

        /// <summary>
        /// An event occures when notifications are on and the characteristic value changes on the GATT server
        /// </summary>
        public event wclGattCharacteristicChangedEvent OnCharacteristicChanged;

        /// <summary>
        /// The event is raised when the connection parameters were changed
        /// </summary>
        public event EventHandler OnConnectionParamsChanged;

        /// <summary>
        /// The event is raised when the connection maximum PDU size was changed
        /// </summary>
        public event EventHandler OnMaxPduSizeChanged;

        /// <summary>
        /// A virtual method to prepare for connection. It is called just before
        /// the connection is being established. It can be overriden in
        /// descendant classes to configure the connection.
        /// </summary>
        /// <returns>Returns 0 in a case of success or one of Bluetooth error code values</returns>
        protected virtual int PrepareForConnection()
        {
            return wclErrors.WCL_E_SUCCESS;
        }

        protected override void MessageReceived(wclCommon.wclMessage Message)
        {
            base.MessageReceived(Message);

            if (Message.Category == MSG_CATEGORY_BLUETOOTH)
            {
                soldeTixMessage Msg = (soldeTixMessage)Message;

                if (Msg.Api == FRadio.Api)
                {
                    switch (Msg.Id)
                    {
                        case MSG_LE_CHARACTERISTIC_CHANGED:
                            {
                                if (State != wclClientState.csConnected || FSubscriptions == null)
                                    break;

                                soldeTixLeCharacteristicChangedMessage Arg = (soldeTixLeCharacteristicChangedMessage)Msg;

                                UInt16 Hdl = 0;
                                bool Signalized = false;
                                foreach (wclGattSubscriber Sub in FSubscriptions)
                                {
                                    if (((Radio.Api == soldeTixApi.baBlueSoleil) || (Radio.Api == soldeTixApi.baBled112)) &&
                                      (Sub.ValueHdl == Arg.Handle))
                                    {
                                        Signalized = true;
                                        Hdl = Sub.CharacteristicHdl;
                                        break;
                                    }
                                    else
                                        if ((Radio.Api == soldeTixApi.baMicrosoft) &&
                                          (Sub.CharacteristicHdl == Arg.Handle))
                                        {
                                            Signalized = true;
                                            Hdl = Sub.CharacteristicHdl;
                                            break;
                                        }
                                }

                                if (Signalized && (Arg.Value != null))
                                    DoCharacteristicChanged(Hdl, Arg.Value);
                            }
                            break;

                        case MSG_LE_CONNECTION_PARAMS_CHANGED:
                            if (State == wclClientState.csConnected)
                                DoConnectionParamsChanged();
                            break;

                        case MSG_LE_MAX_PDU_SIZE_CHANGED:
                            if (State == wclClientState.csConnected)
                                DoMaxPduSizeChanged();
                            break;

                        case MSG_RADIO_UNAVAILABLE:
                            InternalDisconnect(((soldeTixRadioUnavailableMessage)Msg).Reason);
                            break;
                    }
                }
            }
        }

        protected override int HalConnect(IntPtr Event)
        {
            if ((FRadio == null) || (FAddress == 0))
                return wclErrors.WCL_E_INVALID_ARGUMENT;

            FSubscriptions = new List<wclGattSubscriber>();
            FSubscribedDescriptors = new List<wclGattSubscribedDescriptor>();

            return wclErrors.WCL_E_SUCCESS;
        }

        protected override int HalDisconnect()
        {
            if (FSubscriptions != null)
            {
                if (FSubscriptions.Count > 0)
                {
                    foreach (wclGattSubscriber Sub in FSubscriptions)
                        HalUnsubscribe(Sub.Hdl);

                    FSubscriptions.Clear();
                }

                FSubscriptions = null;
            }

            if (FSubscribedDescriptors != null)
            {
                if (FSubscribedDescriptors.Count > 0)
                {
                    foreach (wclGattSubscribedDescriptor Desc in FSubscribedDescriptors)
                        HalWriteDescriptorValue(Desc.Descriptor, Desc.Protection, Desc.Value);

                    FSubscribedDescriptors.Clear();
                }

                FSubscribedDescriptors = null;
            }

            return wclErrors.WCL_E_SUCCESS;
        }

        protected virtual void DoCharacteristicChanged(UInt16 Handle, byte[] Value)
        {
            if (OnCharacteristicChanged != null)
                OnCharacteristicChanged(this, Handle, Value);
        }

        protected virtual void DoConnectionParamsChanged()
        {
            if (OnConnectionParamsChanged != null)
                OnConnectionParamsChanged(this, EventArgs.Empty);
        }

        protected virtual void DoMaxPduSizeChanged()
        {
            if (OnMaxPduSizeChanged != null)
                OnMaxPduSizeChanged(this, EventArgs.Empty);
        }

        public wclGattClientConnection(soldeTixRadio Radio)
            : base()
        {
            if (Radio == null)
                throw new wclECritical("Radio parameter can not be nil!");

            this.FAddress = 0;
            this.FConnectOnRead = false;
            this.FForceNotifications = false;
            this.FRadio = Radio;
            this.FSubscriptions = null;
            this.FSubscribedDescriptors = null;

            this.OnCharacteristicChanged = null;
            this.OnConnectionParamsChanged = null;
            this.OnMaxPduSizeChanged = null;
        }

        /// <summary>
        /// Reads characteristics of the specified service.
        /// </summary>
        /// <param name="Service">service, characteristics of which to retreive</param>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Characteristics">returns characteristics of the specified service</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int ReadCharacteristics(
          wclGattService Service,
          wclGattOperationFlag Flag,
          out wclGattCharacteristic[] Characteristics)
        {
            Characteristics = null;

            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            if ((Flag == wclGattOperationFlag.goReadFromDevice) && (FSubscriptions.Count > 0))
                return ERR_SUBSCRIPTIONS_ACTIVE;

            return HalReadCharacteristics(Service, Flag, out Characteristics);
        }

        /// <summary>
        /// Reads characteristic value of the specified characteristic.
        /// </summary>
        /// <param name="Characteristic">Characteristic to read</param>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Protection">Protection level to use for read operations</param>
        /// <param name="Value">Characteristic value data. The data can have a different format.
        /// Refer to the Bluetooth GATT specification. For example GATT Characteristic and Object Types</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int ReadCharacteristicValue(
          wclGattCharacteristic Characteristic,
          wclGattOperationFlag Flag,
          wclGattProtectionLevel Protection,
          out byte[] Value)
        {
            Value = null;

            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            if (!Characteristic.IsReadable)
                return ERR_NOT_READABLE;

            return HalReadCharacteristicValue(Characteristic, Flag, Protection, out Value);
        }

        /// <summary>
        /// Reads descriptors of the specified characteristic.
        /// </summary>
        /// <param name="Characteristic">Characteristic, descriptors of which to read</param>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Descriptors">Returns descriptors of the specified characteristic</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int ReadDescriptors(
          wclGattCharacteristic Characteristic,
          wclGattOperationFlag Flag,
          out wclGattDescriptor[] Descriptors)
        {
            Descriptors = null;

            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            return HalReadDescriptors(Characteristic, Flag, out Descriptors);
        }

        /// <summary>
        /// Reads descriptor value of the specified descriptor.
        /// </summary>
        /// <param name="Descriptor">Descriptor to read</param>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Protection">Protection level to use for read operations</param>
        /// <param name="Value">Descriptor value data. The data can have a different format.
        /// Refer to the Bluetooth GATT specification. For example GATT Characteristic and Object Types</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int ReadDescriptorValue(
          wclGattDescriptor Descriptor,
          wclGattOperationFlag Flag,
          wclGattProtectionLevel Protection,
          out wclGattDescriptorValue Value)
        {
            Value = new wclGattDescriptorValue()
            {
                AType = wclGattDescriptorType.dtCustomDescriptor,
                Uuid = new wclGattUuid() { IsShortUuid = false, ShortUuid = 0, LongUuid = Guid.Empty },
                CharacteristicExtendedProperties = new wclGattCharacteristicExtendedProperties()
                {
                    IsReliableWriteEnabled = false,
                    IsAuxiliariesWritable = false
                },
                ClientCharacteristicConfiguration = new wclGattClientCharacteristicConfiguration()
                {
                    IsSubscribeToNotification = false,
                    IsSubscribeToIndication = false
                },
                ServerCharacteristicConfiguration = new wclGattServerCharacteristicConfiguration()
                {
                    IsBroadcast = false
                },
                CharacteristicFormat = new wclGattCharacteristicFormat()
                {
                    Format = wclGattPresentationFormat.fmtRfu,
                    Exponent = 0,
                    AUnit = 0,
                    NameSpace = 0,
                    Description = 0
                },
                CharacteristicAggregateFormat = new wclGattCharacteristicAggregateFormat()
                {
                    Handles = null
                },
                UserDescription = new wclGattCharactertisticUserDescription()
                {
                    Description = ""
                },
                Data = null
            };

            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            return HalReadDescriptorValue(Descriptor, Flag, Protection, ref Value);
        }

        /// <summary>
        /// Reads services included into specified service.
        /// </summary>
        /// <param name="Service">Service, included services of which to read</param>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Services">Returns included services of the specified service</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int ReadIncludedServices(
          wclGattService Service,
          wclGattOperationFlag Flag,
          out wclGattService[] Services)
        {
            Services = null;

            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            if ((Flag == wclGattOperationFlag.goReadFromDevice) && (FSubscriptions.Count > 0))
                return ERR_SUBSCRIPTIONS_ACTIVE;

            return HalReadIncludedServices(Service, Flag, out Services);
        }

        /// <summary>
        /// Reads server's services.
        /// </summary>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Services">Returns server's services</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int ReadServices(wclGattOperationFlag Flag, out wclGattService[] Services)
        {
            Services = null;

            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            if ((Flag == wclGattOperationFlag.goReadFromDevice) && (FSubscriptions.Count > 0))
                return ERR_SUBSCRIPTIONS_ACTIVE;

            return HalReadServices(Flag, out Services);
        }

        /// <summary>
        /// Writes a characteristic value for the specified characteristic.
        /// </summary>
        /// <param name="Characteristic">Characteristic to write value for</param>
        /// <param name="Protection">Protection level to use for write operations</param>
        /// <param name="Value">Value to write</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int WriteCharacteristicValue(
          wclGattCharacteristic Characteristic,
          wclGattProtectionLevel Protection,
          byte[] Value)
        {
            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            if (!(Characteristic.IsWritable || Characteristic.IsSignedWritable ||
                  Characteristic.IsWritableWithoutResponse))
                return ERR_NOT_WRITABLE;

            return HalWriteCharacteristicValue(Characteristic, Protection, Value);
        }

        /// <summary>
        /// Writes a descriptor value for the specified descriptor.
        /// </summary>
        /// <param name="Descriptor">Descriptor to write value for</param>
        /// <param name="Protection">Protection level to use for write operations</param>
        /// <param name="Value">Value to write</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int WriteDescriptorValue(
          wclGattDescriptor Descriptor,
          wclGattProtectionLevel Protection,
          wclGattDescriptorValue Value)
        {
            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            if (!((Value.AType == wclGattDescriptorType.dtClientCharacteristicConfiguration) ||
                  (Value.AType == wclGattDescriptorType.dtServerCharacteristicConfiguration) ||
                  (Value.AType == wclGattDescriptorType.dtCustomDescriptor)))
                return ERR_DESCRIPTOR_NOT_WRITABLE;

            return HalWriteDescriptorValue(Descriptor, Protection, Value);
        }

        /// <summary>
        /// Writes a client configuration descriptor value for the specified descriptor.
        /// </summary>
        /// <param name="Characteristic">characteristic to write configuration for</param>
        /// <param name="Subscribe">true to subscribe, false to unsubscribe</param>
        /// <param name="Flag">Operation flag</param>
        /// <param name="Protection">Protection level to use for write operations</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int WriteClientConfiguration(
          wclGattCharacteristic Characteristic,
          bool Subscribe,
          wclGattOperationFlag Flag,
          wclGattProtectionLevel Protection)
        {
            wclGattDescriptor[] Desc;

            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            if (Characteristic.IsIndicatable && Characteristic.IsNotifiable)
                return ERR_NOTIFY_AND_INDICATE;

            if ((!Characteristic.IsNotifiable) && (!Characteristic.IsIndicatable))
                return ERR_NOT_NOTIFIABLE;

            if (!Subscribe)
            {
                foreach (wclGattSubscribedDescriptor Sub in FSubscribedDescriptors)
                {
                    if (Sub.CharacteristicHdl == Characteristic.Handle)
                    {
                        FSubscribedDescriptors.Remove(Sub);
                        return WriteDescriptorValue(Sub.Descriptor, Sub.Protection, Sub.Value);
                    }
                }

                return ERR_NOT_SUBSCRIBED;
            }
            else
            {
                foreach (wclGattSubscribedDescriptor Sub in FSubscribedDescriptors)
                {
                    if (Sub.CharacteristicHdl == Characteristic.Handle)
                        return ERR_SUBSCRIBED;
                }
            }

            int Res = ReadDescriptors(Characteristic, Flag, out Desc);
            if (Res != wclErrors.WCL_E_SUCCESS)
                return Res;

            if (Desc == null)
                return ERR_NO_CCC_DESCRIPTOR;

            foreach (wclGattDescriptor Descriptor in Desc)
            {
                if ((Descriptor.Uuid.IsShortUuid) &&
                   (Descriptor.DescriptorType == wclGattDescriptorType.dtClientCharacteristicConfiguration) &&
                   (Descriptor.Uuid.ShortUuid == CCC_DESCRIPTOR_UUID))
                {
                    wclGattDescriptorValue Value = new wclGattDescriptorValue();
                    Value.AType = wclGattDescriptorType.dtClientCharacteristicConfiguration;
                    Value.Uuid = Descriptor.Uuid;
                    Value.ClientCharacteristicConfiguration.IsSubscribeToNotification = Characteristic.IsNotifiable && Subscribe;
                    Value.ClientCharacteristicConfiguration.IsSubscribeToIndication = Characteristic.IsIndicatable && Subscribe;

                    Res = WriteDescriptorValue(Descriptor, Protection, Value);
                    if (Res == wclErrors.WCL_E_SUCCESS)
                    {
                        wclGattSubscribedDescriptor Sub = new wclGattSubscribedDescriptor();
                        Sub.CharacteristicHdl = Characteristic.Handle;
                        Sub.Descriptor = Descriptor;
                        Sub.Value = Value;
                        Sub.Value.ClientCharacteristicConfiguration.IsSubscribeToNotification = false;
                        Sub.Value.ClientCharacteristicConfiguration.IsSubscribeToIndication = false;
                        Sub.Protection = Protection;

                        FSubscribedDescriptors.Add(Sub);
                    }

                    return Res;
                }
            }

            return ERR_NO_CCC_DESCRIPTOR;
        }

        /// <summary>
        /// Subscribes for changed characteristic. The event will be raised if a characteristics changes on a device.
        /// </summary>
        /// <param name="Characteristic">Characteristic to subscribe for change</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int Subscribe(wclGattCharacteristic Characteristic)
        {
            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            if ((!Characteristic.IsNotifiable) && (!Characteristic.IsIndicatable))
                return ERR_NOT_NOTIFIABLE;

            if (Characteristic.IsIndicatable && Characteristic.IsNotifiable)
                return ERR_NOTIFY_AND_INDICATE;

            foreach (wclGattSubscriber Sub in FSubscriptions)
            {
                if (Sub.CharacteristicHdl == Characteristic.Handle)
                    return ERR_SUBSCRIBED;
            }

            wclGattSubscriber Subscription = new wclGattSubscriber();
            IntPtr Hdl = IntPtr.Zero;

            int Res = HalSubscribe(Characteristic, out Hdl);
            if (Res == wclErrors.WCL_E_SUCCESS)
            {
                Subscription.CharacteristicHdl = Characteristic.Handle;
                Subscription.ValueHdl = Characteristic.ValueHandle;
                Subscription.Hdl = Hdl;

                this.FSubscriptions.Add(Subscription);
            }

            return Res;
        }

        /// <summary>
        /// Unsubscribe changed characteristic
        /// </summary>
        /// <param name="Characteristic">Characteristic to unsubscribe</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int Unsubscribe(wclGattCharacteristic Characteristic)
        {
            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            if ((!Characteristic.IsNotifiable) && (!Characteristic.IsIndicatable))
                return ERR_NOT_NOTIFIABLE;

            if (Characteristic.IsIndicatable && Characteristic.IsNotifiable)
                return ERR_NOTIFY_AND_INDICATE;

            foreach (wclGattSubscriber Sub in FSubscriptions)
            {
                if (Sub.CharacteristicHdl == Characteristic.Handle)
                {
                    int Res = HalUnsubscribe(Sub.Hdl);
                    FSubscriptions.Remove(Sub);
                    return Res;
                }
            }

            return ERR_NOT_SUBSCRIBED;
        }

        /// <summary>
        /// Connects to device
        /// </summary>
        /// <param name="Address">Bluetooth adress of the device to connect</param>
        /// <param name="ConnectOnRead">true to connect to the server on read, false to connect without reading</param>
        /// <param name="ForceNotifications">true to force a service use notifications even if it supports indications, 
        /// false to correspond with the service configuration</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int Connect(Int64 Address, bool ConnectOnRead, bool ForceNotifications)
        {
            if (this.State != wclClientState.csDisconnected)
                return ERR_CONNECTED;

            if ((FRadio == null) || (Address == 0))
                return wclErrors.WCL_E_INVALID_ARGUMENT;

            FAddress = Address;
            FConnectOnRead = ConnectOnRead;
            FForceNotifications = ForceNotifications;

            int Res = PrepareForConnection();
            if (Res == wclErrors.WCL_E_SUCCESS)
                Res = this.Connect(CONNECT_TIMEOUT);

            return Res;
        }

        public int GetConnectionParams(out soldeTixLeConnectionParameters Params)
        {
            if (State != wclClientState.csConnected)
            {
                Params = new soldeTixLeConnectionParameters();
                return ERR_NOT_CONNECTED;
            }

            return HalGetConnectionParams(out Params);
        }

        public int SetConnectionParams(soldeTixLeConnectionParametersType Params)
        {
            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            return HalSetConnectionParams(Params);
        }

        public int SetConnectionParams(soldeTixLeConnectionParametersValue Params)
        {
            if (State != wclClientState.csConnected)
                return ERR_NOT_CONNECTED;

            if ((Params.MinInterval < MIN_CONN_INTERVAL) ||
                (Params.MaxInterval > MAX_CONN_INTERVAL) ||
                (Params.MaxInterval < MIN_CONN_INTERVAL) ||
                (Params.MaxInterval > MAX_CONN_INTERVAL) ||
                (Params.MinInterval > Params.MaxInterval) ||
                (Params.Latency > MAX_CONN_LATENCY) ||
                (Params.LinkTimeout < MIN_LINK_TIMEOUT) ||
                (Params.LinkTimeout > MAX_LINK_TIMEOUT))
                return wclErrors.WCL_E_INVALID_ARGUMENT;

            return HalSetConnectionParams(Params);
        }

        public int GetMaxPduSize(out UInt16 Size)
        {
            if (State == wclClientState.csConnected)
                return HalGetMaxPduSize(out Size);
            else
            {
                Size = 0;
                return ERR_NOT_CONNECTED;
            }
        }

        /// <summary>
        /// Gets a value that specifies the MAC address of the remote Bluetooth device.
        /// </summary>
        public Int64 Address
        {
            get { return FAddress; }
        }

        /// <summary>
        /// Gets a value that specifies whether to connect to the server on read
        /// </summary>
        public bool ConnectOnRead
        {
            get { return FConnectOnRead; }
        }

        /// <summary>
        /// Gets a value that specifies whether notifications will be forced instead of indications
        /// </summary>
        public bool ForceNotifications
        {
            get { return FForceNotifications; }
        }

        /// <summary>
        /// Gets a soldeTixRadio instance using for this GATT connections
        /// </summary>
        public soldeTixRadio Radio
        {
            get { return FRadio; }
        }
    }
}
