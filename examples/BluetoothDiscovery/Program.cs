/*
 * Opens the Bluetooth manager, takes an LE radio, discovers LE devices for the given number of
 * seconds (10 if left out), prints each device found with its name, then closes the manager.
 * Needs Windows with a Bluetooth LE radio (Microsoft stack on Windows 10, BlueSoleil, or a BLED112
 * dongle): `BluetoothDiscovery.exe [seconds]`.
 */
using System;
using System.Threading;

using soldeTix;
using wclCommon;

namespace BluetoothDiscovery
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            byte seconds = args.Length > 0 ? byte.Parse(args[0]) : (byte)10;

            // A console program has no message loop: events come on the receivers' own threads.
            wclMessageBroadcaster.SyncMethod = wclMessageSynchronizationKind.skThread;

            var manager = new soldeTixManager();
            int res = manager.Open();
            if (res != wclErrors.WCL_E_SUCCESS)
            {
                Console.WriteLine("Open failed: 0x" + res.ToString("X8"));
                return 1;
            }

            try
            {
                soldeTixRadio radio;
                res = manager.GetLeRadio(out radio);
                if (res != wclErrors.WCL_E_SUCCESS)
                {
                    Console.WriteLine("No LE radio: 0x" + res.ToString("X8"));
                    return 1;
                }
                Console.WriteLine("Radio: " + radio.ApiName);

                var completed = new ManualResetEvent(false);
                manager.OnDeviceFound += (sender, r, address) =>
                {
                    string name;
                    if (r.GetRemoteName(address, out name) != wclErrors.WCL_E_SUCCESS)
                        name = "";
                    Console.WriteLine("Found " + address.ToString("X12") + " " + name);
                };
                manager.OnDiscoveringCompleted += (sender, r, error) =>
                {
                    Console.WriteLine("Discovering completed: 0x" + error.ToString("X8"));
                    completed.Set();
                };

                res = radio.DiscoverBle(seconds);
                if (res != wclErrors.WCL_E_SUCCESS)
                {
                    Console.WriteLine("Discover failed: 0x" + res.ToString("X8"));
                    return 1;
                }
                completed.WaitOne(TimeSpan.FromSeconds(seconds + 5));
                return 0;
            }
            finally
            {
                manager.Close();
            }
        }
    }
}
