namespace wclCommon
{
    /// <summary>
    /// Error codes of the Wii Remote connection (the 0x00052000 range; 0x00052009 and 0x0005200B..0x00052011
    /// are the codes the connections return as numbers).
    /// </summary>
    public static partial class wclErrors
    {
        /// <summary>
        /// The Wii Remote is connected but not initialized yet.
        /// </summary>
        public const int WCL_E_WIIREMOTE_NOT_INITIALIZED = 0x00052000;
        /// <summary>
        /// No extension is plugged into the Wii Remote.
        /// </summary>
        public const int WCL_E_WIIREMOTE_NO_EXTENSION = 0x00052001;
        /// <summary>
        /// The extension plugged into the Wii Remote is unknown.
        /// </summary>
        public const int WCL_E_WIIREMOTE_UNKNOWN_EXTENSION = 0x00052002;
        /// <summary>
        /// The extension does not allow the requested report mode.
        /// </summary>
        public const int WCL_E_WIIREMOTE_UNEXPECTED_EXTENSION = 0x00052003;
        /// <summary>
        /// The accelerometer is already enabled.
        /// </summary>
        public const int WCL_E_WIIREMOTE_ACCEL_ALREADY_ENABLED = 0x00052004;
        /// <summary>
        /// The accelerometer is not enabled.
        /// </summary>
        public const int WCL_E_WIIREMOTE_ACCEL_NOT_ENABLED = 0x00052005;
        /// <summary>
        /// The operation is not available with the Balance Board.
        /// </summary>
        public const int WCL_E_WIIREMOTE_BALANCE_BOARD_CONFLICT = 0x00052006;
    }
}
