using System;
using System.Collections.Generic;
using System.Linq;
using wclCommunication;
using wclCommon;

namespace soldeTix
{
    /// <summary>
    /// Custom new GATT local characteristic class
    /// </summary>
    public abstract class wclGattLocalCharacteristic : wclGattLocalAttribute
    {
        private const Int32 ERR_CHARACTERISTIC_ADDED = 331911;
        private const Int32 ERR_CHARACTERISTIC_NOT_ADDED = 331912;
        private const Int32 ERR_CHARACTERISTIC_NOT_NOTIFIABLE = 331939;

        /// <summary>
        /// The flag of added state of the characteristic 
        /// </summary>
        private bool FAdded;

        /// <summary>
        /// List of GATT clients using the characteristic
        /// </summary>
        private List<wclGattServerClient> FClients;

        /// <summary>
        /// Last managed error code
        /// </summary>
        private int FError;

        /// <summary>
        /// Creation parameters of the characteristic
        /// </summary>
        private wclGattLocalCharacteristicParameters FParams;

        /// <summary>
        /// Link to the service using this characteristic
        /// </summary>
        private wclGattLocalService FService;

        protected abstract int HalAdd();
        protected abstract int HalRemove();
        protected abstract int HalNotify(long Address, byte[] Data);

        /// <summary>
        /// Checks if the characteristic has a notifiable or indicatable property
        /// </summary>
        /// <returns>True if the property is present and false otherwise</returns>
        private bool IsNotifiable()
        {
            return (FParams.Props & (wclGattLocalCharacteristicProperty.cpNotifiable | wclGattLocalCharacteristicProperty.cpIndicatable)) != 0;
        }

        /// <summary>
        /// Add a client to the internal list
        /// </summary>
        /// <param name="Client">GATT client to add</param>
        internal void AddClient(wclGattServerClient Client)
        {
            if ((Client != null) && (FClients.IndexOf(Client) == -1))
                FClients.Add(Client);
        }

        /// <summary>
        /// Remove a client from the internal list
        /// </summary>
        /// <param name="Client">GATT client to remove</param>
        internal void RemoveClient(wclGattServerClient Client)
        {
            if (Client != null)
                FClients.Remove(Client);
        }

        internal int Add()
        {
            Enter();
            try
            {
                if (FAdded)
                    FError = ERR_CHARACTERISTIC_ADDED;
                else
                {
                    FError = HalAdd();
                    FAdded = FError == wclErrors.WCL_E_SUCCESS;
                }

                return FError;
            }
            finally
            {
                Leave();
            }
        }

        internal int Remove()
        {
            Enter();
            try
            {
                if (!FAdded)
                    return ERR_CHARACTERISTIC_NOT_ADDED;

                int Res = HalRemove();
                if (Res == wclErrors.WCL_E_SUCCESS)
                {
                    FError = wclErrors.WCL_E_SUCCESS;
                    FAdded = false;
                }

                return Res;
            }
            finally
            {
                Leave();
            }
        }

        public wclGattLocalCharacteristic(wclGattLocalService Service, 
            wclGattUuid Uuid, wclGattLocalCharacteristicParameters Params)
            : base(Uuid)
        {
            if (Service == null)
                throw new wclECritical("The Service parameter can not be nil.");

            this.FAdded = false;
            this.FClients = new List<wclGattServerClient>();
            this.FError = wclErrors.WCL_E_SUCCESS;
            this.FParams = Params;
            this.FService = Service;
        }

        /// <summary>
        /// Notifies the client that the characteristic is changed
        /// </summary>
        /// <param name="Address">Client address to send the notification to</param>
        /// <param name="Data">New value data to notify</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int Notify(Int64 Address, byte[] Data)
        {
            if ((Data == null) || (Data.Length == 0))
                return wclErrors.WCL_E_INVALID_ARGUMENT;

            if (!IsNotifiable())
                return ERR_CHARACTERISTIC_NOT_NOTIFIABLE;

            Enter();
            try
            {
                if (!FAdded)
                    return ERR_CHARACTERISTIC_NOT_ADDED;

                return HalNotify(Address, Data);
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Checks if the characteristic is added
        /// </summary>
        public bool Added
        {
            get { return FAdded; }
        }

        /// <summary>
        /// Gets the i-th client from the list
        /// </summary>
        /// <param name="Index">Zero-based index of the client to get</param>
        /// <returns>wclGattServerClient instance representing the client</returns>
        public wclGattServerClient this[int Index]
        {
            get
            {
                if ((Index < 0) || (Index >= Count))
                    throw new wclEInvalidArgument("The Index is out of range.");

                return FClients[Index];
            }
        }

        /// <summary>
        /// Gets the number of clients in the list
        /// </summary>
        public Int32 Count
        {
            get { return FClients.Count; }
        }

        /// <summary>
        /// Gets the last managed error code
        /// </summary>
        public Int32 Error
        {
            get { return FError; }
        }

        /// <summary>
        /// Gets the characteristic creation parameters
        /// </summary>
        public wclGattLocalCharacteristicParameters Params
        {
            get { return FParams; }
        }

        /// <summary>
        /// Gets the service owning the characteristic
        /// </summary>
        public wclGattLocalService Service
        {
            get { return FService; }
        }
    }
}
