/*
 * Runs RefreshingNtripClient against the stand-in caster stubs/NtripCaster/ntrip_caster.py
 * (python3), started on a free 127.0.0.1 port, with the WPF dispatcher pumped by DispatcherFrames.
 * The raw log goes to the user's Personal folder: under Mono that is $HOME, which
 * EltaDor.Test.runsettings points at a temporary folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace EltaDor.Common.Test
{
    [TestClass]
    public class TestNtripClient
    {
        /// <summary>
        /// This sentence is set as the client's GGA, and the caster's output is checked for a line
        /// made of "GGA " followed by exactly this text.
        /// </summary>
        private const string Gga = "$GPGGA,101010.00,5114.0000000,N,01243.0000000,E,4,12,0.9,150.000,M,44.227,M,1.0,*5A";

        private static string CasterDir()
        {
            // Walks up from the test binaries' folder to the first ancestor that holds the caster
            // script, so the test works at any build output depth.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string caster = Path.Combine(dir.FullName, "stubs", "NtripCaster");
                if (File.Exists(Path.Combine(caster, "ntrip_caster.py")))
                    return caster;
            }
            throw new FileNotFoundException("stubs/NtripCaster/ntrip_caster.py not found above " + AppDomain.CurrentDomain.BaseDirectory);
        }

        private sealed class Caster : IDisposable
        {
            public readonly Process Process;
            public readonly List<string> Lines = new List<string>();
            public readonly int Port;

            public Caster()
            {
                // The -u flag keeps Python's stdout unbuffered, so each line reaches the pipe as
                // it is printed. The mount EltaDor and user:pass must match what NewClient and the
                // tests send.
                var psi = new ProcessStartInfo("python3", "-u ntrip_caster.py 0 --mount EltaDor --user user:pass")
                {
                    WorkingDirectory = CasterDir(),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                };
                Process = Process.Start(psi);
                // The constructor blocks until the first line arrives and takes its second
                // space-separated word as the port. Only after that does the reader thread take
                // over the stream.
                string first = Process.StandardOutput.ReadLine();
                Port = int.Parse(first.Split(' ')[1]);
                // The thread is a background thread, so a read that never finishes cannot keep the
                // test run alive. Every later line is stored under the same lock that Logged and
                // Count take.
                new Thread(() =>
                {
                    for (string line; (line = Process.StandardOutput.ReadLine()) != null;)
                        lock (Lines) Lines.Add(line);
                }) { IsBackground = true }.Start();
            }

            public bool Logged(string prefix)
            {
                lock (Lines) return Lines.Any(l => l.StartsWith(prefix));
            }

            public int Count(string line)
            {
                lock (Lines) return Lines.Count(l => l == line);
            }

            public void Dispose()
            {
                if (!Process.HasExited) Process.Kill();
                Process.Dispose();
            }
        }

        /// <summary>
        /// WPF gives the dispatcher thread this context; Mono's WindowsBase does not.
        /// </summary>
        private sealed class DispatcherPostContext : SynchronizationContext
        {
            private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

            public override void Post(SendOrPostCallback d, object state)
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => d(state)));
            }
        }

        /// <summary>
        /// Runs a nested dispatcher loop, so timers and posted continuations execute, and checks
        /// done every 50 ms until it is true or the deadline passes. A timeout does not throw; the
        /// caller's assertions report it.
        /// </summary>
        private static void PumpUntil(Func<bool> done, double seconds)
        {
            var frame = new DispatcherFrame();
            var end = DateTime.Now.AddSeconds(seconds);
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(50) };
            timer.Tick += (s, e) =>
            {
                if (done() || DateTime.Now > end)
                {
                    timer.Stop();
                    frame.Continue = false;
                }
            };
            timer.Start();
            Dispatcher.PushFrame(frame);
        }

        private static RefreshingNtripClient NewClient(Caster caster, string password)
        {
            // The context must be in place before NtripConnect starts ReadAsync, so the loop's
            // awaits resume on this dispatcher.
            SynchronizationContext.SetSynchronizationContext(new DispatcherPostContext());
            var client = new RefreshingNtripClient { NtripScrollViewerActive = true };
            client.SetNtripServerIpAddress(client.SetNtripServerHostName("127.0.0.1"));
            client.SetNtripServerPort(caster.Port);
            client.SetNtripServerMountPoint("EltaDor");
            client.SetNtripServerUsername("user");
            client.SetNtripServerPassword(password);
            return client;
        }

        [TestMethod]
        public void ReceivesStreamLogsItAndSendsGga()
        {
            // The received stream should be the header followed by this sample repeated; the
            // assertions below rebuild that sequence.
            byte[] data = File.ReadAllBytes(Path.Combine(CasterDir(), "sample.rtcm3"));
            byte[] header = Encoding.ASCII.GetBytes("ICY 200 OK\r\n\r\n");
            string logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "EltaDor", "Ntrip");
            // Existing logs are noted first, so the file this run creates can be picked out
            // afterwards.
            var before = Directory.Exists(logDir) ? Directory.GetFiles(logDir, "*.rcm", SearchOption.AllDirectories) : new string[0];

            using (var caster = new Caster())
            {
                var client = NewClient(caster, "pass");
                client.SetActualGuiLang("de");
                client.SetActualGnssNmeaGgga(Gga);
                client.SetActualNtripSendGgaEnabled(true);
                // An interval of 1 with 100 ms ticks repeats the sentence about every second, so a
                // second copy arrives well within the wait.
                client.SetActualNtripSendGgaInterval(1);
                Assert.IsTrue(client.NtripRawLogEnable());
                Assert.IsTrue(client.NtripConnect());

                var polled = new MemoryStream();
                var listed = new MemoryStream();
                // Drains both paths the client offers: the added-bytes buffer and the chunk list.
                // The polled prefix of the list is then cleared, so no chunk is read twice.
                Action poll = () =>
                {
                    byte[] added = client.GetActualAddedNtripResponseBytes();
                    polled.Write(added, 0, added.Length);
                    foreach (byte[] chunk in client.GetActualNtripResponseBytesList())
                        listed.Write(chunk, 0, chunk.Length);
                    client.ClearActualNtripResponseBytesListPolledPart();
                };
                // Waits up to 20 s for more than the header plus one full sample, and for the
                // caster to log the sentence twice: once in the request and once repeated.
                PumpUntil(() => { poll(); return polled.Length > header.Length + data.Length && caster.Count("GGA " + Gga) >= 2; }, 20);
                StringAssert.Contains(client.ActualNtripResponse, "127.0.0.1 verbunden");
                StringAssert.Contains(client.ActualNtripResponse, " Bytes neu (");

                Assert.IsTrue(client.NtripDisconnect());
                // The disconnect message is written by the receive loop's catch, which runs only
                // while the dispatcher is pumped.
                PumpUntil(() => client.ActualNtripResponse.EndsWith("Verbindung zum Ntrip-Server getrennt"), 5);
                // Collects any bytes that arrived before the close. The log is closed next, so the
                // writer is flushed before the file is read.
                poll();
                Assert.IsTrue(client.NtripRawLogDisable());
                StringAssert.EndsWith(client.ActualNtripResponse, "Verbindung zum Ntrip-Server getrennt");

                // Once the request and the repeat: the sentence reached the caster.
                Assert.IsTrue(caster.Count("GGA " + Gga) >= 2);
                Assert.IsTrue(polled.Length > header.Length + data.Length);
                byte[] got = polled.ToArray();
                var expected = new MemoryStream();
                expected.Write(header, 0, header.Length);
                // Appends whole samples until the expected stream is at least as long as what
                // arrived, then cuts it to that length. What arrived must therefore be a prefix of
                // the header plus the repeated sample.
                while (expected.Length < got.Length)
                    expected.Write(data, 0, data.Length);
                CollectionAssert.AreEqual(expected.ToArray().Take(got.Length).ToArray(), got);
                CollectionAssert.AreEqual(got, listed.ToArray());

                string rcm = Directory.GetFiles(logDir, "*.rcm", SearchOption.AllDirectories).Except(before).Single();
                try
                {
                    // The log holds the raw bytes with no framing, so it must equal the polled
                    // stream byte for byte; the finally removes it even when this check fails.
                    CollectionAssert.AreEqual(got, File.ReadAllBytes(rcm));
                }
                finally
                {
                    File.Delete(rcm);
                }
            }
        }

        [TestMethod]
        public void BadAddressAfterASessionDoesNotConnect()
        {
            using (var caster = new Caster())
            {
                var client = NewClient(caster, "pass");
                client.SetActualNtripSendGgaEnabled(false);
                Assert.IsTrue(client.NtripConnect());
                Assert.IsTrue(client.NtripDisconnect());

                client.SetNtripServerIpAddress("no address");
                // The bad address makes IPAddress.Parse fail in SetNtripClient, which clears the
                // endpoint. Connect then throws and NtripConnect returns false instead of reusing
                // the first session's endpoint.
                Assert.IsFalse(client.NtripConnect());
            }
        }

        [TestMethod]
        public void WrongPasswordGivesNoStream()
        {
            using (var caster = new Caster())
            {
                var client = NewClient(caster, "wrong");
                client.SetActualNtripSendGgaEnabled(false);
                Assert.IsTrue(client.NtripConnect());

                var polled = new MemoryStream();
                PumpUntil(() =>
                {
                    byte[] added = client.GetActualAddedNtripResponseBytes();
                    polled.Write(added, 0, added.Length);
                    // Pumps until the caster has logged a 401 and some reply bytes have been
                    // polled.
                    return caster.Logged("401") && polled.Length > 0;
                }, 10);
                client.NtripDisconnect();

                // The caster must log the refusal for the mount and never a stream, and the polled
                // bytes must begin with the 401 reply.
                Assert.IsTrue(caster.Logged("401 EltaDor"));
                Assert.IsFalse(caster.Logged("STREAM"));
                StringAssert.StartsWith(Encoding.ASCII.GetString(polled.ToArray()), "HTTP/1.0 401 Unauthorized");
            }
        }
    }
}
