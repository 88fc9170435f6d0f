/*
 * Keeps the settings for one NTRIP correction-service connection: caster host or IP address, port,
 * mount point, login, and whether and how often to send GGA position messages.
 */
namespace EltaDor
{
    internal class NtripProvider
    {
        public uint Id    { get; set; }
        public string ServerHostName { get; set; }
        public string ServerIpAddress { get; set; }
        public int ServerPort { get; set; }
        public string ServerMountPoint { get; set; }
        public string ServerUsername { get; set; }
        public string ServerPassword { get; set; }
        public bool SendGgaEnabled { get; set; }
        public int SendGgaInterval    { get; set; }

        public NtripProvider()
        {
            Id = 0;
            ServerHostName = string.Empty;
            ServerIpAddress = string.Empty;
            // 2101 is the port registered for NTRIP and is used until another is set.
            ServerPort = 2101;
            ServerMountPoint = string.Empty;
            ServerUsername = string.Empty;
            ServerPassword = string.Empty;
            SendGgaEnabled = true;
            SendGgaInterval = 1;
        }
    }
}
