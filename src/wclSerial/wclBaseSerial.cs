/*
 * Defines the messages of the serial category. Each subclass passes its own fixed id up through
 * wclBaseSerialMessage to wclSerialCategoryMessage. A receiver checks Id and then reads the
 * payload from the matching subclass.
 */
namespace wclSerial
{
    using wclCommon;

    internal class wclBaseSerialMessage : wclSerialCategoryMessage
    {
        /// <summary>
        /// None of the three subclasses uses id 0x00. Ids 0x01 to 0x03 each map to one subclass.
        /// </summary>
        public const byte WCL_MSG_ID_SERIAL_BASE = 0x00;
        public const byte WCL_MSG_ID_SERIAL_EVENTS = 0x01;
        public const byte WCL_MSG_ID_SERIAL_ERROR = 0x02;
        public const byte WCL_MSG_ID_SERIAL_READ_ERROR = 0x03;

        public wclBaseSerialMessage(byte Id) : 
            base(Id)
        { }
    }

    /// <summary>
    /// Carries the serial event flags as one wclSerialEvent value.
    /// </summary>
    internal class wclSerialEventsMessage : wclBaseSerialMessage
    {
        readonly private wclSerialEvent FEvents;

        public wclSerialEventsMessage(wclSerialEvent Events) :
            base(WCL_MSG_ID_SERIAL_EVENTS)
        {
            FEvents = Events;
        }

        public wclSerialEvent Events { get { return FEvents; } }
    }

    /// <summary>
    /// Carries the error flags and the communication state together, so a receiver gets both in one
    /// message.
    /// </summary>
    internal class wclSerialErrorMessage : wclBaseSerialMessage
    {
        readonly private wclSerialError FErrors;
        readonly private wclSerialCommunicationState FStates;

        public wclSerialErrorMessage(wclSerialError Errors, wclSerialCommunicationState States) :
            base(WCL_MSG_ID_SERIAL_ERROR)
        {
            FErrors = Errors;
            FStates = States;
        }

        public wclSerialError Errors { get { return FErrors; } }
        public wclSerialCommunicationState States { get { return FStates; } }
    }

    /// <summary>
    /// Keeps the read error as a raw int code rather than as a wclSerialError value.
    /// </summary>
    internal class wclSerialReadErrorMessage : wclBaseSerialMessage
    {
        readonly private int FError;

        public wclSerialReadErrorMessage(int Error) :
            base(WCL_MSG_ID_SERIAL_READ_ERROR)
        {
            FError = Error;
        }

        public int Error { get { return FError; } }
    }
}
