namespace wclCommon
{
    /// <summary>
    /// Message categories as the receivers compare them with wclMessage.Category.
    /// </summary>
    public static class wclMessageCategory
    {
        /// <summary>
        /// Plug and play (system) events: hardware and power state changes.
        /// </summary>
        public const byte mcPnPEvent = wclMessage.WCL_MSG_CATEGORY_SYSTEM;
        /// <summary>
        /// Bluetooth messages.
        /// </summary>
        public const byte mcBluetooth = wclMessage.WCL_MSG_CATEGORY_BLUETOOTH;
    }

    /// <summary>
    /// Ids of the plug and play (system category) messages.
    /// </summary>
    public enum wclPnPEventType
    {
        /// <summary>
        /// A device was inserted or removed (wclHardwareChangeMessage).
        /// </summary>
        HardwareChanged = wclMessage.WCL_MSG_ID_SYS_HARDWARE_CHANGED
    }
}
