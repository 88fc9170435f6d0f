using System;
using System.Collections.Generic;
using System.Linq;
using wclCommon;

namespace soldeTix
{
    /// <summary>
    /// GATT server client
    /// </summary>
    public abstract class wclGattServerClient
    {
        private const Int32 ERR_NOT_SUBSCRIBED = 331973;

        /// <summary>
        /// remote client Bluetooth address
        /// </summary>
        private Int64 FAddress;

        /// <summary>
        /// List of custom GATT characteristics used by the client
        /// </summary>
        private List<wclGattLocalCharacteristic> FCharacteristics;

        /// <summary>
        /// Link to the parent GATT server connection
        /// </summary>
        private wclGattServerConnection FConnection;

        protected abstract int HalDisconnect();
        protected abstract int HalGetMaxNotificationSize(out UInt16 Size);
        protected abstract int HalGetMaxPduSize(out UInt16 Size);

        /// <summary>
        /// Adds a characteristic to the list of characteristics of the client
        /// </summary>
        /// <param name="Characteristic">The characteristic to add</param>
        internal void AddCharacteristic(wclGattLocalCharacteristic Characteristic)
        {
            if (Characteristic != null)
            {
                if (FCharacteristics.IndexOf(Characteristic) == -1)
                {
                    FCharacteristics.Add(Characteristic);
                    AfterSubscribed(Characteristic);
                }
                Characteristic.AddClient(this);
            }
        }

        /// <summary>
        /// Removes the characteristic from list of characteristics of the client
        /// </summary>
        /// <param name="Characteristic">The characteristic to remove</param>
        internal void RemoveCharacteristic(wclGattLocalCharacteristic Characteristic)
        {
            if (Characteristic != null)
            {
                FCharacteristics.Remove(Characteristic);
                Characteristic.RemoveClient(this);
                AfterUnsubscribed(Characteristic);
            }
        }

        internal protected virtual void AfterConnect(soldeTixGattServerClientConnectionParams Params)
        {
        }

        internal protected virtual void AfterDisconnect()
        {
        }

        protected virtual void AfterSubscribed(wclGattLocalCharacteristic Characteristic)
        {
        }

        protected virtual void AfterUnsubscribed(wclGattLocalCharacteristic Characteristic)
        {
        }

        public wclGattServerClient(Int64 Address, wclGattServerConnection Connection)
        {
            if (Address == 0)
                throw new wclEInvalidArgument("The Address parameter can not be 0.");

            if (Connection == null)
                throw new wclEInvalidArgument("The Connection parameter can not be nil.");

            this.FAddress = Address;
            this.FCharacteristics = new List<wclGattLocalCharacteristic>();
            this.FConnection = Connection;
        }

        /// <summary>
        /// Disconnect the remote device
        /// </summary>
        /// <returns>
        /// 0 in case of success or one of the error code values
        /// </returns>
        public int Disconnect()
        {
            return HalDisconnect();
        }

        /// <summary>
        /// Gets the maximum size of a notification, i.e. the maximum size of
        /// a characteristic write data, that is available for this client connection
        /// </summary>
        /// <param name="Size">Maximum notification size in bytes</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int GetMaxNotificationSize(out UInt16 Size)
        {
            Size = 0;

            if (!Subscribed)
                return ERR_NOT_SUBSCRIBED;

            return HalGetMaxNotificationSize(out Size);
        }

        /// <summary>
        /// Gets the maximum size of a write request, i.e. the maximum sizeof
        /// a characteristic or descriptor write data, that is available for this client connection
        /// </summary>
        /// <param name="Size">Maximum write request size in bytes</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int GetMaxPduSize(out UInt16 Size)
        {
            return HalGetMaxPduSize(out Size);
        }

        /// <summary>
        /// Gets the unique MAC address of client remote Bluetooth device
        /// </summary>
        public Int64 Address
        {
            get { return FAddress; }
        }

        /// <summary>
        /// Gets a wclGattLocalCharacteristic instance by its index in the characteristic list
        /// </summary>
        /// <param name="Index">Zero-based index of the characteristic</param>
        /// <returns>wclGattLocalCharacteristic instance representing the characteristic</returns>
        public wclGattLocalCharacteristic this[int Index]
        {
            get {
                if ((Index < 0) || (Index >= Count))
                    throw new wclEInvalidArgument("The Index is out of range.");

                return FCharacteristics[Index]; 
            }
        }

        /// <summary>
        /// Gets the parent GATT server connection
        /// </summary>
        public wclGattServerConnection Connection
        {
            get { return FConnection; }
        }

        /// <summary>
        /// Gets the number of elements in characteristic list
        /// </summary>
        public int Count
        {
            get { return FCharacteristics.Count; }
        }

        /// <summary>
        /// Gets a subscribe state of the client
        /// </summary>
        public bool Subscribed
        {
            get { return Count > 0; }
        }
    }
}
