using System;

namespace wclCommon
{
    /// <summary>
    /// Common error codes of the framework. Areas add their own codes to this class in their files.
    /// </summary>
    public static partial class wclErrors
    {
        /// <summary>
        /// The operation completed successfully.
        /// </summary>
        public const int WCL_E_SUCCESS = 0x00000000;
        /// <summary>
        /// One or more arguments are invalid.
        /// </summary>
        public const int WCL_E_INVALID_ARGUMENT = 0x00010000;
        /// <summary>
        /// Not enough memory to complete the operation.
        /// </summary>
        public const int WCL_E_OUT_OF_MEMORY = 0x00010001;
        /// <summary>
        /// The connection is already active (wclConnectionErrors.WCL_E_CONNECTION_ACTIVE).
        /// </summary>
        public const int WCL_E_CONNECTION_ACTIVE = 0x00030000;
        /// <summary>
        /// The connection was closed (wclConnectionErrors.WCL_E_CONNECTION_CLOSED).
        /// </summary>
        public const int WCL_E_CONNECTION_CLOSED = 0x00030005;
    }

    /// <summary>
    /// Error codes of the messaging subsystem.
    /// </summary>
    public static class wclMessageErrors
    {
        /// <summary>
        /// The operation completed successfully.
        /// </summary>
        public const int WCL_E_SUCCESS = 0x00000000;
    }

    /// <summary>
    /// Error codes of the common classes (threads and WinUSB devices).
    /// </summary>
    public static class wclCommonErrors
    {
        public const int WCL_E_OPERATION_SUCCEEDED = 0x00000000;
        public const int WCL_E_INVALID_ARGUMENT = 0x00010000;
        public const int WCL_E_OUT_OF_MEMORY = 0x00010001;

        // WinUSB device errors (values as the comments in wclWinUsbDevice give them).
        public const int WCL_E_WINUSB_DEVICE_ALREADY_OPENED = 0x00014004;
        public const int WCL_E_WINUSB_DEVICE_NOT_OPENED = 0x00014006;
        public const int WCL_E_WINUSB_ERROR_CREATE_DEVICE = 0x00014007;
        public const int WCL_E_WINUSB_ERROR_INIT_DEVICE = 0x00014008;
        public const int WCL_E_WINUSB_ERROR_WRITE_DEVICE = 0x00014009;
        public const int WCL_E_WINUSB_ERROR_READ_DEVICE = 0x0001400A;

        // Thread errors (wclThread itself returns 0x00015001, 0x00015008 and 0x00015009
        // for its events that could not be created).
        public const int WCL_E_THREAD_RUNNING = 0x00015000;
        public const int WCL_E_THREAD_CREATION_FAILED = 0x00015002;
        public const int WCL_E_THREAD_INITIALIZATION_FAILED = 0x00015003;
        public const int WCL_E_THREAD_NOT_RUNNING = 0x00015004;
        public const int WCL_E_THREAD_WINDOW_MESSAGE_REGISTRATION_FAILED = 0x00015005;
        public const int WCL_E_THREAD_WINDOW_CREATION_FAILED = 0x00015006;
        public const int WCL_E_THREAD_UNSUPPORTED_SYNCHRONIZATION = 0x00015007;
    }

    /// <summary>
    /// Windows system error codes used by the framework.
    /// </summary>
    public static class wclWinErrors
    {
        public const uint ERROR_SUCCESS = 0;
        public const uint ERROR_ACCESS_DENIED = 5;
        public const uint ERROR_INVALID_PARAMETER = 87;
        public const uint ERROR_ALREADY_EXISTS = 183;
        public const uint WAIT_FAILED = 0xFFFFFFFF;
    }

    /// <summary>
    /// Categories and ids of the request messages the framework threads exchange.
    /// </summary>
    public static class wclMessageRequest
    {
        /// <summary>
        /// The category of the thread requests.
        /// </summary>
        public const byte mrsCategory = wclMessage.WCL_MSG_CATEGORY_SYSTEM;
        /// <summary>
        /// Signal request.
        /// </summary>
        public const byte mrsSignal = wclMessage.WCL_MSG_ID_SYS_THREAD_SIGNAL;
        /// <summary>
        /// Synchronize request.
        /// </summary>
        public const byte mrsSynchronize = wclMessage.WCL_MSG_ID_SYS_THREAD_SYNCHRONIZE;
    }
}
