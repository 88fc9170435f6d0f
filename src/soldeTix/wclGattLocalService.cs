using System;
using System.Collections.Generic;
using System.Linq;
using wclCommunication;
using wclCommon;

namespace soldeTix
{
    /// <summary>
    /// GATT local service
    /// </summary>
    public abstract class wclGattLocalService : wclGattLocalAttribute
    {
        private const Int32 ERR_SERVICE_ADDED = 331913;
        private const Int32 ERR_SERVICE_NOT_ADDED = 331914;
        private const Int32 ERR_STANDARD_DESCRIPTOR = 331984;

        private const UInt16 EXTENDED_PROPERTIES_DESCRIPTOR_UUID = 10496;
        private const UInt16 USER_DESCRIPTION_DESCRIPTOR_UUID = 10497;
        private const UInt16 CCC_DESCRIPTOR_UUID = 10498;
        private const UInt16 SCC_DESCRIPTOR_UUID = 10499;
        private const UInt16 FORMAT_DESCRIPTOR_UUID = 10500;
        private const UInt16 AGGREGATE_FORMAT_DESCRIPTOR_UUID = 10501;

        /// <summary>
        /// Added flag of the service
        /// </summary>
        private bool FAdded;

        /// <summary>
        /// Last managed error code
        /// </summary>
        private int FError;

        /// <summary>
        /// List of service's characteristic
        /// </summary>
        private List<wclGattLocalCharacteristic> FCharacteristics;

        /// <summary>
        /// link to the virtual GATT server object owning the service
        /// </summary>
        private wclGattServerConnection FServer;

        protected abstract int HalAdd();
        protected abstract int HalCreate();
        protected abstract int HalDestroy();
        protected abstract int HalRemove();
        protected abstract int HalCreateCharacteristic(wclGattUuid Uuid, wclGattLocalCharacteristicParameters Params, 
            out wclGattLocalCharacteristic Characteristic);

        /// <summary>
        /// Connectable flag of the service
        /// </summary>
        private bool FConnectable;

        /// <summary>
        /// Discoverable flag of the service
        /// </summary>
        private bool FDiscoverable;

        private int AddAllCharacteristics()
        {
            foreach (wclGattLocalCharacteristic Characteristic in FCharacteristics)
            {
                int Res = Characteristic.Add();
                if (Res != wclErrors.WCL_E_SUCCESS)
                    return Res;
            }

            return wclErrors.WCL_E_SUCCESS;
        }

        private void ClearAllCharacteristics()
        {
            FCharacteristics.Clear();
        }

        private void DeleteSelectedCharacteristic(int Index)
        {
            FCharacteristics.RemoveAt(Index);
        }
        private void RemoveAddedCharacteristics()
        {
            foreach (wclGattLocalCharacteristic Characteristic in FCharacteristics)
            {
                if (Characteristic.Added)
                    Characteristic.Remove();
            }
        }

        private void RemoveAllCharacteristics()
        {
            foreach (wclGattLocalCharacteristic Characteristic in FCharacteristics)
                Characteristic.Remove();
        }

        internal int Add()
        {
            Enter();
            try
            {
                if (FAdded)
                    FError = ERR_SERVICE_ADDED;
                else
                {
                    FError = HalCreate();

                    if (FError == wclErrors.WCL_E_SUCCESS)
                    {
                        FError = AddAllCharacteristics();
                        if (FError == wclErrors.WCL_E_SUCCESS)
                            FError = HalAdd();

                        if (FError != wclErrors.WCL_E_SUCCESS)
                        {
                            RemoveAddedCharacteristics();
                            HalDestroy();
                        }
                    }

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
                    return ERR_SERVICE_NOT_ADDED;

                int Res = HalRemove();
                if (Res == wclErrors.WCL_E_SUCCESS)
                {
                    RemoveAllCharacteristics();

                    Res = HalDestroy();
                    if (Res == wclErrors.WCL_E_SUCCESS)
                    {
                        FAdded = false;
                        FError = wclErrors.WCL_E_SUCCESS;
                    }
                }

                return Res;
            }
            finally
            {
                Leave();
            }
        }

        public wclGattLocalService(wclGattServerConnection Server, wclGattUuid Uuid)
            : base(Uuid)
        {
            if (Server == null)
                throw new wclECritical("The Server parameter can not be nil.");

            this.FAdded = false;
            this.FError = wclErrors.WCL_E_SUCCESS;
            this.FCharacteristics = new List<wclGattLocalCharacteristic>();
            this.FServer = Server;

            this.FConnectable = true;
            this.FDiscoverable = true;
        }

        /// <summary>
        /// Creates a new characteristic and adds it to the list
        /// </summary>
        /// <param name="Uuid">Unique ID of the characteristic to be created</param>
        /// <param name="Params">Characteristic creation parameters. The descriptors must
        ///	not be the standard ones such as CCC or SCC</param>
        /// <param name="Characteristic">Characteristic instance of the created one</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int AddCharacteristic(wclGattUuid Uuid, 
            wclGattLocalCharacteristicParameters Params, out wclGattLocalCharacteristic Characteristic)
        {
            Characteristic = null;

            if ((Params.Descriptors != null) && (Params.Descriptors.Length != 0))
            {
                foreach (wclGattLocalDescriptor Descriptor in Params.Descriptors)
                {
                    if ((Descriptor.Uuid == EXTENDED_PROPERTIES_DESCRIPTOR_UUID) ||
                        (Descriptor.Uuid == USER_DESCRIPTION_DESCRIPTOR_UUID) ||
                        (Descriptor.Uuid == CCC_DESCRIPTOR_UUID) ||
                        (Descriptor.Uuid == SCC_DESCRIPTOR_UUID) ||
                        (Descriptor.Uuid == FORMAT_DESCRIPTOR_UUID) ||
                        (Descriptor.Uuid == AGGREGATE_FORMAT_DESCRIPTOR_UUID))
                        return ERR_STANDARD_DESCRIPTOR;
                }
            }

            Enter();
            try
            {
                if (FAdded)
                    return ERR_SERVICE_ADDED;

                int Res = HalCreateCharacteristic(Uuid, Params, out Characteristic);
                if (Res == wclErrors.WCL_E_SUCCESS)
                    FCharacteristics.Add(Characteristic);

                return Res;
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Clears the characteristics list
        /// </summary>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int ClearCharacteristics()
        {
            Enter();
            try
            {
                if (FAdded)
                    return ERR_SERVICE_ADDED;

                ClearAllCharacteristics();
                return wclErrors.WCL_E_SUCCESS;
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Deletes the selected characteristic from the list
        /// </summary>
        /// <param name="Index">Zero-based index of the characteristic to delete</param>
        /// <returns>0 in case of success or one of the error code values</returns>
        public int DeleteCharacteristic(int Index)
        {
            Enter();
            try
            {
                if ((Index < 0) || (Index >= CharacteristicsCount))
                    return wclErrors.WCL_E_INVALID_ARGUMENT;

                if (FAdded)
                    return ERR_SERVICE_ADDED;

                DeleteSelectedCharacteristic(Index);
                return wclErrors.WCL_E_SUCCESS;
            }
            finally
            {
                Leave();
            }
        }

        /// <summary>
        /// Gets or sets the flag of connectable state of the service
        /// </summary>
        public bool Connectable
        {
            get { return FConnectable; }
            set
            {
                Enter();
                try
                {
                    if (value != FConnectable)
                    {
                        if (FAdded)
                            throw new wclEGattServer("Service has been published.");

                        FConnectable = value;
                    }
                }
                finally
                {
                    Leave();
                }
            }
        }

        /// <summary>
        /// Gets or sets the flag of discoverable state of the service
        /// </summary>
        public bool Discoverable
        {
            get { return FDiscoverable; }
            set
            {

                Enter();
                try
                {
                    if (value != FDiscoverable)
                    {
                        if (FAdded)
                            throw new wclEGattServer("Service has been published.");

                        FDiscoverable = value;
                    }
                }
                finally
                {
                    Leave();
                }
            }
        }

        /// <summary>
        /// Gets the added state of the service
        /// </summary>
        public bool Added
        {
            get { return FAdded; }
        }

        /// <summary>
        /// Gets the i-th characteristic from the list
        /// </summary>
        /// <param name="Index">Zero-based index of the characteristic to get</param>
        /// <returns>wclGattLocalCharacteristic instance representing the characteristic</returns>
        public wclGattLocalCharacteristic this[int Index]
        {
            get
            {
                Enter();
                try
                {
                    if ((Index < 0) || (Index >= CharacteristicsCount))
                        throw new wclEInvalidArgument("The index is out of bounds.");

                    return FCharacteristics[Index];
                }
                finally
                {
                    Leave();
                }
            }
        }

        /// <summary>
        /// Gets the number of characteristics in the list
        /// </summary>
        public Int32 CharacteristicsCount
        {
            get
            {
                Enter();
                try
                {
                    return FCharacteristics.Count;
                }
                finally
                {
                    Leave();
                }
            }
        }

        /// <summary>
        /// Gets the last managed error code
        /// </summary>
        public Int32 Error
        {
            get { return FError; }
        }

        /// <summary>
        /// Gets the owning virtual GATT server instance
        /// </summary>
        public wclGattServerConnection Server
        {
            get { return FServer; }
        }
    }
}
