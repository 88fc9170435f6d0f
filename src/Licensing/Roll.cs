using System;
using System.Runtime.ExceptionServices;

namespace ExceptionRoll
{
    // The one type of its namespace: ExceptionDispatcher finds its single static non-public method and
    // posts it to the dispatcher, which throws the exception again there with its original stack trace.
    internal static class Roll
    {
        private static Exception Reroll(Exception exception)
        {
            ExceptionDispatchInfo.Capture(exception).Throw();
            return exception;
        }
    }
}
