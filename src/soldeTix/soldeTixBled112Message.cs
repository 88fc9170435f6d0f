/*
 * Defines BLED112-tagged messages. An abstract base passes its id and soldeTixApi.baBled112 to
 * soldeTixMessage and keeps the port string. A disconnect message with fixed id 90 adds a reason
 * code.
 */
namespace soldeTix
{
    internal abstract class soldeTixBled112Message : soldeTixMessage
    {
        private readonly string FPort;

        public soldeTixBled112Message(byte Id, string Port)
            : base(Id, soldeTixApi.baBled112)
        {
            FPort = Port;
        }

        public string Port
        {
            get
            {
                return FPort;
            }
        }
    }

    internal class soldeTixBled112DisconnectMessage : soldeTixBled112Message
    {
        private readonly int FReason;

        /// <summary>
        /// The reason is stored exactly as given, with no range check.
        /// </summary>
        public soldeTixBled112DisconnectMessage(string Port, int Reason)
            : base(90, Port)
        {
            FReason = Reason;
        }

        public int Reason
        {
            get
            {
                return FReason;
            }
        }
    }

}
