/*
 * Stores one byte array through SetData, which returns a status code and refuses null or empty
 * input.
 */
using wclCommunication;
using wclCommon;

namespace soldeTix
{
    public class wclGattLocalCharacteristicValue
    {
        private byte[] FData;

        public wclGattLocalCharacteristicValue()
        {
            FData = null;
        }

        public int SetData(byte[] Data)
        {
            // On rejection, earlier data stays unchanged; Data reads null until a successful call.
            if ((Data == null) || (Data.Length == 0))
                return wclErrors.WCL_E_INVALID_ARGUMENT;

            FData = Data;
            return wclErrors.WCL_E_SUCCESS;
        }

        public byte[] Data
        {
            get { return FData; }
        }
    }
}
