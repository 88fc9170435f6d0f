using System;

namespace wclSerial
{
    /// <summary>
    /// Serial port events (the EV_XXX flags of the Windows communication API).
    /// </summary>
    [Flags]
    public enum wclSerialEvent : uint
    {
    }

    /// <summary>
    /// Serial port errors (the CE_XXX flags of the Windows communication API).
    /// </summary>
    [Flags]
    public enum wclSerialError : uint
    {
    }

    /// <summary>
    /// Serial port communication states (the flags of the Windows COMSTAT structure).
    /// </summary>
    [Flags]
    public enum wclSerialCommunicationState : uint
    {
    }
}
