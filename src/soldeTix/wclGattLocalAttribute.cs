using wclCommon;

namespace soldeTix
{
    /// <summary>
    /// Custom new GATT local attribute class
    /// </summary>
    public abstract class wclGattLocalAttribute
    {
        private object FCS;
        private wclGattUuid FUuid;

        protected void Enter()
        {
            System.Threading.Monitor.Enter(FCS);
        }

        protected void Leave()
        {
            System.Threading.Monitor.Exit(FCS);
        }

        public wclGattLocalAttribute(wclGattUuid Uuid)
        {
            FCS = new object();
            FUuid = Uuid;
        }

        /// <summary>
        /// Gets the wclGattUuid instance representing the unique ID for this GATT attribute
        /// </summary>
        public wclGattUuid Uuid
        {
            get { return FUuid; }
        }
    }
}
