/*
 * Runs EltaDor's NTRIP corrections client against a caster, handing it the settings the way the
 * main window's Connect button does: host, port, mount point and credentials from the arguments,
 * GGA every N seconds; then the raw .rcm log on (the window's check box), connect, and the WPF
 * dispatcher for the given time while the status text and the bytes polled from the client (which
 * the window does not poll) are printed; at the end the log is turned off and the client
 * disconnects. The run ends by leaving a DispatcherFrame: under Mono a DispatcherTimer that ticks
 * after Dispatcher.InvokeShutdown() crashes the process.
 *
 *   mono NtripExample.exe HOST PORT MOUNT USER PASSWORD [SECONDS=10] [GGA_SECONDS=2]
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Threading;
using EltaDor;

namespace NtripExample
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 5)
            {
                Console.WriteLine("usage: NtripExample.exe HOST PORT MOUNT USER PASSWORD [SECONDS=10] [GGA_SECONDS=2]");
                return 2;
            }
            int seconds = args.Length > 5 ? int.Parse(args[5], CultureInfo.InvariantCulture) : 10;
            int ggaSeconds = args.Length > 6 ? int.Parse(args[6], CultureInfo.InvariantCulture) : 2;

            // WPF gives the dispatcher thread a SynchronizationContext, Mono's WindowsBase does not:
            // the client's receive loop continues on the dispatcher through this one.
            var dispatcher = Dispatcher.CurrentDispatcher;
            SynchronizationContext.SetSynchronizationContext(new DispatcherPostContext(dispatcher));

            var client = new RefreshingNtripClient { NtripScrollViewerActive = true };
            client.PropertyChanged += (s, e) => Console.WriteLine(client.ActualNtripResponse);

            string ip = client.SetNtripServerHostName(args[0]);
            if (ip.Length == 0)
                return 1;
            client.SetNtripServerIpAddress(ip);
            client.SetNtripServerPort(int.Parse(args[1], CultureInfo.InvariantCulture));
            client.SetNtripServerMountPoint(args[2]);
            client.SetNtripServerUsername(args[3]);
            client.SetNtripServerPassword(args[4]);
            client.SetActualNtripSendGgaEnabled(true);
            client.SetActualNtripSendGgaInterval(ggaSeconds);
            Console.WriteLine("raw log: " + client.NtripRawLogEnable());
            Console.WriteLine("connect " + ip + ":" + args[1] + "/" + args[2] + ": " + client.NtripConnect());

            long total = 0;
            var poll = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            poll.Tick += (s, e) =>
            {
                byte[] bytes = client.GetActualAddedNtripResponseBytes();
                total += bytes.Length;
                Console.WriteLine("polled " + bytes.Length + " bytes (" + total + " in all)");
            };
            poll.Start();

            var frame = new DispatcherFrame();
            var end = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            end.Tick += (s, e) => { end.Stop(); poll.Stop(); frame.Continue = false; };
            end.Start();
            Dispatcher.PushFrame(frame);

            Console.WriteLine("raw log off: " + client.NtripRawLogDisable());
            Console.WriteLine("disconnect: " + client.NtripDisconnect());
            return 0;
        }

        private sealed class DispatcherPostContext : SynchronizationContext
        {
            private readonly Dispatcher dispatcher;

            public DispatcherPostContext(Dispatcher dispatcher) { this.dispatcher = dispatcher; }

            public override void Post(SendOrPostCallback d, object state)
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => d(state)));
            }
        }
    }
}
