/*
 * Hands an exception to a handler found by reflection, queued on the current dispatcher, or
 * rethrows it when no handler is found. The assembly's types are scanned again on every call.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Threading;
using ExceptionRoll;

internal class ExceptionDispatcher
{
    [DebuggerNonUserCode]
    public static void Dispatch(Exception exception)
    {
        MethodInfo preRerollExceptionMethod = null;
        string rollSpaceName = typeof(Roll).Namespace;
        foreach (Type type in typeof(ExceptionDispatcher).Assembly.GetTypes())
        {
            if (type.Namespace == rollSpaceName)
            {
                MethodInfo[] methods = type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic);
                // The first type in the Roll namespace whose only static non-public method returns
                // Exception is taken as the handler.
                if ((methods.Length == 1) && (methods[0].ReturnType == typeof(Exception)))
                {
                    preRerollExceptionMethod = methods[0];
                    break;
                }
            }
        }

        if (preRerollExceptionMethod != null)
        {
            // Runs at ApplicationIdle priority, so the handler executes after pending dispatcher
            // work, not within this call.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
                                                    Delegate.CreateDelegate(typeof(ExceptionHandler), preRerollExceptionMethod),
                                                    exception);
        }
        else
        {
            throw exception;
        }
    }

    private delegate Exception ExceptionHandler(Exception exception);
}
