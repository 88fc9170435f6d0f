/*
 * Builds a hierarchy of read-only LE sniffer messages, each a soldeTixCategoryMessage with a byte
 * id. The disconnect (100) and raw packet (101) messages derive straight from the sniffer base.
 * Advertising messages add fields layer by layer: first a PDU header, then an address, then either
 * a target address or a data buffer. The connect-indication message (108) extends the two-address
 * form with link-layer data. The advertising address, two-address and data messages take their id
 * from the caller.
 */
using wclCommon;

namespace soldeTix
{
    #region Messages

    internal abstract class soldeTixLeSnifferMessage : soldeTixCategoryMessage
    {
        public soldeTixLeSnifferMessage(byte Id)
            : base(Id)
        {
        }
    }

    internal class soldeTixLeSnifferDeviceDisconnectedMessage : soldeTixLeSnifferMessage
    {
        public soldeTixLeSnifferDeviceDisconnectedMessage()
            : base(100)
        {
        }
    }

    internal class soldeTixLeSnifferRawPacketReceivedMessage : soldeTixLeSnifferMessage
    {
        private readonly soldeTixLePacketHeader FHeader;
        private readonly byte[] FPayload;

        public soldeTixLeSnifferRawPacketReceivedMessage(soldeTixLePacketHeader Header, byte[] Payload)
            : base(101)
        {
            // Null and empty payloads both throw wclECritical, so a constructed raw packet message
            // always holds at least one byte.
            if (Payload == null)
            {
                throw new wclECritical("Payload can not be nil.");
            }
            if (Payload.Length == 0)
            {
                throw new wclECritical("Payload size can not be 0.");
            }

            FHeader = Header;
            // The array reference is stored, not copied, so later changes by the caller show
            // through Payload.
            FPayload = Payload;
        }

        public soldeTixLePacketHeader Header
        {
            get
            {
                return FHeader;
            }
        }

        public byte[] Payload
        {
            get
            {
                return FPayload;
            }
        }
    }
    /// <summary>
    /// Abstract middle layer: it carries only the PDU header, and subclasses choose the id.
    /// </summary>
    internal abstract class soldeTixLeSnifferAdvertisingPacketReceivedMessage : soldeTixLeSnifferMessage
    {
        private readonly soldeTixLeAdvertisingPduHeader FPduHeader;

        public soldeTixLeSnifferAdvertisingPacketReceivedMessage(byte Id, soldeTixLeAdvertisingPduHeader PduHeader)
            : base(Id)
        {
            FPduHeader = PduHeader;
        }

        public soldeTixLeAdvertisingPduHeader PduHeader
        {
            get
            {
                return FPduHeader;
            }
        }
    }

    internal abstract class soldeTixLeSnifferAdvertisingAddressMessage : soldeTixLeSnifferAdvertisingPacketReceivedMessage
    {
        /// <summary>
        /// The advertiser address is held as a 64-bit integer exactly as passed.
        /// </summary>
        private readonly long FAddress;

        public soldeTixLeSnifferAdvertisingAddressMessage(byte Id, soldeTixLeAdvertisingPduHeader PduHeader,
            long Address)
            : base(Id, PduHeader)
        {
            FAddress = Address;
        }

        public long Address
        {
            get
            {
                return FAddress;
            }
        }
    }

    internal class soldeTixLeSnifferAdvertisingTwoAddressMessage : soldeTixLeSnifferAdvertisingAddressMessage
    {
        private readonly long FTargetAddress;

        /// <summary>
        /// The id stays caller-chosen; the connect-indication message below fixes it to 108.
        /// </summary>
        public soldeTixLeSnifferAdvertisingTwoAddressMessage(byte Id,
            soldeTixLeAdvertisingPduHeader PduHeader, long Address, long TargetAddress)
            : base(Id, PduHeader, Address)
        {
            FTargetAddress = TargetAddress;
        }

        public long TargetAddress
        {
            get
            {
                return FTargetAddress;
            }
        }
    }

    internal class soldeTixLeSnifferAdvertisingDataMessage : soldeTixLeSnifferAdvertisingAddressMessage
    {
        readonly private byte[] FData;

        public soldeTixLeSnifferAdvertisingDataMessage(byte Id, soldeTixLeAdvertisingPduHeader PduHeader,
            long Address, byte[] Data)
            : base(Id, PduHeader, Address)
        {
            // Null and zero-length data are both stored as null, so readers need only test Data
            // against null. Unlike the raw packet payload, empty data is accepted here rather than
            // rejected.
            if ((Data == null) || (Data.Length == 0))
            {
                FData = null;
            }
            else
            {
                FData = Data;
            }
        }

        public byte[] Data
        {
            get
            {
                return FData;
            }
        }
    }

    internal class soldeTixLeSnifferAdvertisingConnectIndReceivedMessage : soldeTixLeSnifferAdvertisingTwoAddressMessage
    {
        private readonly wclBleSnifferLlData FLlData;

        /// <summary>
        /// The first address goes to Address and the second to TargetAddress, unchanged.
        /// </summary>
        public soldeTixLeSnifferAdvertisingConnectIndReceivedMessage(soldeTixLeAdvertisingPduHeader PduHeader,
            long Address, long TargetAddress, wclBleSnifferLlData LlData)
            : base(108, PduHeader, Address, TargetAddress)
        {
            FLlData = LlData;
        }

        public wclBleSnifferLlData LlData
        {
            get
            {
                return FLlData;
            }
        }
    }

    #endregion
}
