using System;

namespace wclCommon
{
    /// <summary>
    /// Thrown if a general wclFramework exception occurred.
    /// </summary>
    [Serializable]
    public class wclException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="wclException"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception. </param>
        public wclException(string message) :
            base(message)
        { }
    }

    /// <summary>
    /// Thrown when one of the invalid arguments is passed to the function or property.
    /// </summary>
    public class wclEInvalidArgument : wclException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="wclEInvalidArgument"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception. </param>
        public wclEInvalidArgument(string message) :
            base(message)
        { }
    }

    /// <summary>
    /// Thrown when a critical error is occurred. This is mostly occurred when a low(OS)-level API has returned an unexpected error code
    /// as a result to a questionnaire. An exception application should be restarted
    /// since the results of further interaction with wclFramework/BluetoothFramework can not be predicted.
    /// </summary>
    public class wclECritical : wclException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="wclECritical"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception. </param>
        public wclECritical(string message) :
            base(message)
        { }
    }

    /// <summary>
    /// Thrown when an OS system does not have enough memory to
    /// perform the requested operation or the allocation has failed for any other reason.
    /// </summary>
    public class wclEOutOfMemory : wclException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="wclEOutOfMemory"/> class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception. </param>
        public wclEOutOfMemory(string message) :
            base(message)
        { }
    }
}
