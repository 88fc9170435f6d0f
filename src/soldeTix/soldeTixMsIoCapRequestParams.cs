/*
 * Holds the answers to an IO capability pairing request: MITM protection, IO capability and
 * whether OOB data is present. The ManualResetEvent goes to the soldeTixMsBlePairParams base.
 * soldeTixMsIoCapRequestMessage writes the chosen values through these setters.
 */
using System;

namespace soldeTix
{
    internal class soldeTixMsIoCapRequestParams : soldeTixMsBlePairParams
    {
        private soldeTixMitmProtection FMitm;
        private soldeTixIoCapability FIoCap;
        private System.Boolean FOobPresent;

        public soldeTixMsIoCapRequestParams(System.Threading.ManualResetEvent Event)
            : base(Event)
        {
            // These defaults stand if no setter is called: bonding with required MITM protection,
            // display-keyboard capability and no OOB data.
            FMitm = soldeTixMitmProtection.mitmProtectionRequiredBonding;

            FIoCap = soldeTixIoCapability.iocapDisplayKeyboard;

            FOobPresent = false;
        }

        public soldeTixMitmProtection Mitm
        {
            get
            {
                return FMitm;
            }
            set
            {
                FMitm = value;
            }
        }

        public soldeTixIoCapability IoCap
        {
            get
            {
                return FIoCap;
            }
            set
            {
                FIoCap = value;
            }
        }

        public bool OobPresent
        {
            get
            {
                return FOobPresent;
            }
            set
            {
                FOobPresent = value;
            }
        }
    }
}
