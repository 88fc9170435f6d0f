/*
 * Checks identifier sanitizing, rethrowing an exception on a dispatcher thread, and reading
 * advanced licence values from a licence source. Each test builds plain inputs and asserts on the
 * results directly. The dispatcher test starts its own thread, queues the exception before that
 * thread's dispatcher loop runs, and reads the caught exception and thread id back after the
 * thread has been joined.
 */
using System;
using System.Threading;
using System.Windows.Threading;
using Ab.Common.Licensing;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace Licensing.Test
{
    [TestClass]
    public class LicensingTests
    {
        [TestMethod]
        public void SanitizeKeepsValidAndReplacesInvalidCharacters()
        {
            string valid = "Box_1";
            // A name that is already valid comes back as the very same string instance, not as a
            // copy.
            Assert.AreSame(valid, IdentifierSanitizer.Sanitize(ref valid));

            string invalid = "my box-2";
            // The space and the hyphen are each replaced by one underscore, and the letters and
            // digit stay as they are.
            Assert.AreEqual("my_box_2", IdentifierSanitizer.Sanitize(ref invalid));

            string empty = "";
            // An empty input still reports success, but its out value is null rather than an empty
            // string.
            Assert.IsTrue(IdentifierSanitizer.TrySanitize(ref empty, out string none));
            Assert.IsNull(none);
        }

        [TestMethod]
        public void SanitizePrefixesLeadingDigit()
        {
            string digitOnly = "3ds";
            // A leading digit gets an underscore put in front of it.
            Assert.AreEqual("_3ds", IdentifierSanitizer.Sanitize(ref digitOnly));

            string digitAndInvalid = "3 ds";
            // Both rules apply together: the digit gets its prefix and the space becomes an
            // underscore, so '3 ds' gives '_3_ds'.
            Assert.AreEqual("_3_ds", IdentifierSanitizer.Sanitize(ref digitAndInvalid));
        }

        [TestMethod]
        public void DispatchRethrowsOnDispatcherThread()
        {
            var original = new InvalidOperationException("late");
            Exception caught = null;
            int caughtOn = -1, dispatcherThread = -1;

            var thread = new Thread(() =>
            {
                dispatcherThread = Thread.CurrentThread.ManagedThreadId;
                // Dispatch is called before Dispatcher.Run, so the rethrow is already queued when
                // the loop starts; the exception then leaves Run on this same thread and ends the
                // loop.
                ExceptionDispatcher.Dispatch(original);
                try
                {
                    Dispatcher.Run();
                }
                catch (Exception e)
                {
                    // a delegate invoked dynamically arrives wrapped in a TargetInvocationException
                    caught = e.InnerException ?? e;
                    caughtOn = Thread.CurrentThread.ManagedThreadId;
                }
            });
            thread.Start();
            // The wait is bounded, so a dispatcher that never throws fails the test instead of
            // hanging it.
            Assert.IsTrue(thread.Join(10000));

            // The caught exception must be the original instance, thrown on the thread that ran
            // the dispatcher.
            Assert.AreSame(original, caught);
            Assert.AreEqual(dispatcherThread, caughtOn);
        }

        [TestMethod]
        public void AdvancedLicenseInfoTakesAdvancedDataOnly()
        {
            var data = new AdvancedLicenseData { IsStandAlone = true, IsProVersion = true, EvaluationDuration = 30 };
            var info = new AbAdvancedLicenseInfo(data);
            Assert.IsTrue(info.IsStandAlone);
            Assert.IsTrue(info.IsProVersion);
            Assert.AreEqual(30, info.EvaluationDuration);

            // A source that is not AdvancedLicenseData leaves all three values at their defaults.
            var plain = new AbAdvancedLicenseInfo(new LicenseSource());
            Assert.IsFalse(plain.IsStandAlone);
            Assert.IsFalse(plain.IsProVersion);
            Assert.AreEqual(0, plain.EvaluationDuration);
        }
    }
}
