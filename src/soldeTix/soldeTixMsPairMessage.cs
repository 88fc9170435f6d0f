/*
 * Defines pairing request messages tagged soldeTixApi.baMicrosoft, each tied to a remote device
 * address and a parameter object shared with its creator. The base constructor rejects null
 * parameters and calls AddRef; Free calls Signal, then Release, then the base Free. The parameter
 * object therefore stays referenced for the message's life and is signalled when the message is
 * freed. Each subclass fixes an id from 80 to 86 and offers setters that cast Params to its own
 * params type and write the answer there.
 */
using System;
using wclCommon;

namespace soldeTix
{
    #region Messages

    internal abstract class soldeTixMsBlePairMessage : soldeTixRemoteDeviceMessage
    {
        readonly private soldeTixMsBlePairParams FParams;

        /// <summary>
        /// The event is signalled while this message still holds its reference; only after that is
        /// the reference dropped and base cleanup run.
        /// </summary>
        protected override void Free()
        {
            FParams.Signal();
            FParams.Release();
            base.Free();
        }

        protected soldeTixMsBlePairParams Params
        {
            get
            {
                return FParams;
            }
        }

        public soldeTixMsBlePairMessage(Byte Id, Int64 Address, soldeTixMsBlePairParams Params)
            : base(Id, soldeTixApi.baMicrosoft, Address)
        {
            // With a null Params, the AddRef below and the Signal in Free could not run, so null
            // is refused at once with wclECritical.
            if (Params == null)
            {
                throw new wclECritical("Pairing parameters is required");
            }
            FParams = Params;
            // Matched by the Release in Free, so each message holds exactly one reference.
            FParams.AddRef();
        }
    }

    #endregion

    #region Pin Message

    internal class soldeTixMsBlePinRequestMessage : soldeTixMsBlePairMessage
    {
        public soldeTixMsBlePinRequestMessage(Int64 Address, soldeTixMsBlePinRequestParams Params)
            : base(80, Address, Params)
        {
        }

        /// <summary>
        /// The cast holds because the constructor accepts only soldeTixMsBlePinRequestParams; the
        /// same pattern applies to every setter below.
        /// </summary>
        public void SetPin(String Pin)
        {
            ((soldeTixMsBlePinRequestParams)Params).Pin = Pin;
        }
    }

    #endregion

    #region Numeric Comparison Message

    internal class soldeTixMsBleNumericComparisonMessage : soldeTixMsBlePairMessage
    {
        private readonly UInt32 FNumber;

        /// <summary>
        /// Number is stored as given and is read-only; only the confirm answer goes back through
        /// Params.
        /// </summary>
        public soldeTixMsBleNumericComparisonMessage(Int64 Address, UInt32 Number,
            soldeTixMsBleConfirmParams Params)
            : base(81, Address, Params)
        {
            FNumber = Number;
        }

        public void SetConfirm(Boolean Value)
        {
            ((soldeTixMsBleConfirmParams)Params).Confirm = Value;
        }

        public UInt32 Number
        {
            get
            {
                return FNumber;
            }
        }
    }

    #endregion

    #region Passkey Message

    internal class soldeTixMsBlePasskeyRequestMessage : soldeTixMsBlePairMessage
    {
        public soldeTixMsBlePasskeyRequestMessage(Int64 Address, soldeTixMsBlePasskeyRequestParams Params)
            : base(82, Address, Params)
        {
        }

        public void SetPasskey(UInt32 Passkey)
        {
            ((soldeTixMsBlePasskeyRequestParams)Params).Passkey = Passkey;
        }
    }

    #endregion

    #region Confirm Only Message

    internal class soldeTixMsBleConfirmOnlyMessage : soldeTixMsBlePairMessage
    {
        public soldeTixMsBleConfirmOnlyMessage(Int64 Address, soldeTixMsBleConfirmParams Params)
            : base(83, Address, Params)
        {
        }

        public void SetConfirm(Boolean Value)
        {
            ((soldeTixMsBleConfirmParams)Params).Confirm = Value;
        }
    }

    #endregion

    #region Protection Level Request Message

    internal class soldeTixMsBleProtectionRequestMessage : soldeTixMsBlePairMessage
    {
        public soldeTixMsBleProtectionRequestMessage(Int64 Address, soldeTixMsBleProtectionRequestParams Params)
            : base(84, Address, Params)
        {
        }

        public void SetProtection(soldeTixLeProtectionLevel Value)
        {
            ((soldeTixMsBleProtectionRequestParams)Params).Protection = Value;
        }
    }

    #endregion

    #region IoCap Request Message

    internal class soldeTixMsIoCapRequestMessage : soldeTixMsBlePairMessage
    {
        public soldeTixMsIoCapRequestMessage(Int64 Address, soldeTixMsIoCapRequestParams Params)
            : base(85, Address, Params)
        {
        }

        /// <summary>
        /// Each of the three setters writes one field of the shared IoCap params; any field left
        /// unset keeps its constructor default.
        /// </summary>
        public void SetMitm(soldeTixMitmProtection Value)
        {
            ((soldeTixMsIoCapRequestParams)Params).Mitm = Value;
        }

        public void SetIoCap(soldeTixIoCapability Value)
        {
            ((soldeTixMsIoCapRequestParams)Params).IoCap = Value;
        }

        public void SetOobPresent(Boolean Value)
        {
            ((soldeTixMsIoCapRequestParams)Params).OobPresent = Value;
        }
    }

    #endregion

    #region Oob Request Message

    internal class soldeTixMsOobDataRequestMessage : soldeTixMsBlePairMessage
    {
        public soldeTixMsOobDataRequestMessage(Int64 Address, soldeTixMsOobDataRequestParams Params)
            : base(86, Address, Params)
        {
        }

        /// <summary>
        /// Assigning null leaves the params in the same state as their constructor sets.
        /// </summary>
        public void SetOobData(soldeTixOobData Value)
        {
            ((soldeTixMsOobDataRequestParams)Params).OobData = Value;
        }
    }

    #endregion
}
