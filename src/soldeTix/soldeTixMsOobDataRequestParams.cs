/*
 * Stores the OOB data answer for a pairing request; it stays null until
 * soldeTixMsOobDataRequestMessage.SetOobData assigns a value.
 */
namespace soldeTix
{
    internal class soldeTixMsOobDataRequestParams : soldeTixMsBlePairParams
    {
        private soldeTixOobData FOobData;

        public soldeTixMsOobDataRequestParams(System.Threading.ManualResetEvent Event)
            : base(Event)
        {
            FOobData = null;
        }
        public soldeTixOobData OobData
        {
            get
            {
                return FOobData;
            }
            set
            {
                FOobData = value;
            }
        }
    }
}
