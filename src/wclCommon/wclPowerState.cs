using System;

namespace wclCommon
{
    /// <summary>
    /// The power state the system enters or leaves.
    /// </summary>
    public enum wclPowerState
    {
        /// <summary>
        /// The system is suspending.
        /// </summary>
        psSuspend,
        /// <summary>
        /// The system resumed after a suspend by user action.
        /// </summary>
        psResume,
        /// <summary>
        /// The system resumed automatically after a suspend.
        /// </summary>
        psResumeAutomatic,
        /// <summary>
        /// Another power event.
        /// </summary>
        psUnknown
    }

    /// <summary>
    /// The event handler prototype for power state changes.
    /// </summary>
    public delegate void wclPowerStateChangedEvent(object Sender, wclPowerState State);
}
