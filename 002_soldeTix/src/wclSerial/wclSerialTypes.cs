using System;

namespace wclSerial
{
    /// <summary>
    /// Serial port events (the EV_XXX flags of the Windows communication API).
    /// </summary>
    [Flags]
    public enum wclSerialEvent : uint
    {
        /// <summary>A character was received and placed in the input buffer.</summary>
        evRxChar = 0x0001,
        /// <summary>The event character was received and placed in the input buffer.</summary>
        evRxFlag = 0x0002,
        /// <summary>The last character in the output buffer was sent.</summary>
        evTxEmpty = 0x0004,
        /// <summary>The CTS (clear-to-send) signal changed state.</summary>
        evCts = 0x0008,
        /// <summary>The DSR (data-set-ready) signal changed state.</summary>
        evDsr = 0x0010,
        /// <summary>The RLSD (receive-line-signal-detect) signal changed state.</summary>
        evRlsd = 0x0020,
        /// <summary>A break was detected on input.</summary>
        evBreak = 0x0040,
        /// <summary>A line-status error occurred.</summary>
        evErr = 0x0080,
        /// <summary>A ring indicator was detected.</summary>
        evRing = 0x0100
    }

    /// <summary>
    /// Serial port errors (the CE_XXX flags of the Windows communication API).
    /// </summary>
    [Flags]
    public enum wclSerialError : uint
    {
        /// <summary>An input buffer overflow has occurred.</summary>
        erRxOver = 0x0001,
        /// <summary>A character-buffer overrun has occurred.</summary>
        erOverrun = 0x0002,
        /// <summary>The hardware detected a parity error.</summary>
        erRxParity = 0x0004,
        /// <summary>The hardware detected a framing error.</summary>
        erFrame = 0x0008,
        /// <summary>The hardware detected a break condition.</summary>
        erBreak = 0x0010
    }

    /// <summary>
    /// Serial port communication states (the flags of the Windows COMSTAT structure).
    /// </summary>
    [Flags]
    public enum wclSerialCommunicationState : uint
    {
        /// <summary>Transmission is waiting for the CTS signal to be sent.</summary>
        csCtsHold = 0x0001,
        /// <summary>Transmission is waiting for the DSR signal to be sent.</summary>
        csDsrHold = 0x0002,
        /// <summary>Transmission is waiting for the RLSD signal to be sent.</summary>
        csRlsdHold = 0x0004,
        /// <summary>Transmission is waiting because the XOFF character was received.</summary>
        csXoffHold = 0x0008,
        /// <summary>Transmission is waiting because the XOFF character was transmitted.</summary>
        csXoffSent = 0x0010,
        /// <summary>The end-of-file character has been received.</summary>
        csEof = 0x0020,
        /// <summary>A character is queued for transmission by TransmitCommChar.</summary>
        csTxim = 0x0040
    }
}
