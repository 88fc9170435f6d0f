/*
 * Two abstract processor bases tie a data processor to one connection, either a client connection
 * or a server-side client connection. The constructor stores the connection and writes the
 * processor into the connection's FProcessor field, so each side can reach the other. Outgoing
 * data from WriteData goes to that connection's Write. Free removes both links; after that,
 * WriteData returns 0x00030008 with Written set to 0 instead of touching a connection.
 */
namespace wclCommunication
{
    using wclCommon;

    /// <summary>
    /// Abstract processor base bound for its lifetime to a single wclClientDataConnection, given
    /// once at construction.
    /// </summary>
    public abstract class wclCustomClientDataProcessor : wclCustomDataProcessor
    {
        #region Constructors and Destructors

        /// <summary>
        /// Class constructor.
        /// </summary>
        public wclCustomClientDataProcessor(wclClientDataConnection Connection)
        {
            // The check runs before any assignment, so a null argument throws without leaving a
            // half-linked object behind.
            if (Connection == null)
                throw new wclEInvalidArgument("The Connection parameter can not be nil.");

            FConnection = Connection;
            // Sets the back-link from the connection to this processor. A second processor built
            // on the same connection overwrites this field, while the first one still holds the
            // connection.
            FConnection.FProcessor = this;
        }

        #endregion

        #region Attributes

        private wclClientDataConnection FConnection;

        #endregion

        #region Properties

        /// <summary>
        /// Returns link to the connection.
        /// </summary>
        /// <remarks>
        /// The property returns link to the connection object it was created for.
        /// </remarks>
        public wclClientDataConnection Connection
        {
            get {return FConnection;}
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Clears the connection's back-link first, while FConnection is still set, and then drops
        /// this object's own reference.
        /// </summary>
        protected override void Free()
        {
            FConnection.FProcessor = null;
            FConnection = null;
        }

        protected override int WriteData(byte[] Data, out uint Written)
        {
            // FConnection is null only after Free, so the else branch reports 0x00030008 and zero
            // bytes written without calling Write.
            if (FConnection != null)
                return FConnection.Write(Data, out Written);
            else
            {
                Written = 0;
                return 0x00030008;
            }
        }

        #endregion
    }

    /// <summary>
    /// Server-side counterpart of wclCustomClientDataProcessor, with the same linking and unlinking
    /// rules, bound to a wclServerClientDataConnection.
    /// </summary>
    public abstract class wclCustomServerClientDataProcessor : wclCustomDataProcessor
    {
        #region Constructors and Destructors

        /// <summary>
        /// Class constructor.
        /// </summary>
        public wclCustomServerClientDataProcessor(wclServerClientDataConnection Connection)
        {
            if (Connection == null)
                throw new wclEInvalidArgument("The Connection parameter can not be nil.");

            FConnection = Connection;
            // Same back-link as the client variant; the connection can then find its processor
            // through FProcessor.
            FConnection.FProcessor = this;
        }

        #endregion

        #region Attributes

        private wclServerClientDataConnection FConnection;

        #endregion

        #region Properties

        /// <summary>
        /// Returns link to the connection.
        /// </summary>
        /// <remarks>
        /// The property returns link to the connection object it was created for.
        /// </remarks>
        public wclServerClientDataConnection Connection
        {
            get {return FConnection;}
        }

        #endregion

        #region Other methods

        /// <summary>
        /// Undoes both links in the same order as the client variant.
        /// </summary>
        protected override void Free()
        {
            FConnection.FProcessor = null;
            FConnection = null;
        }

        protected override int WriteData(byte[] Data, out uint Written)
        {
            // After Free this returns 0x00030008 with Written 0, as the client variant does.
            if (FConnection != null)
                return FConnection.Write(Data, out Written);
            else
            {
                Written = 0;
                return 0x00030008;
            }
        }

        #endregion
    }
}
