/*
 * Adds a BlueSoleil Wii Remote HID client connection that hands its radio to the base class.
 */
namespace soldeTix
{
    internal static partial class wclBlueSoleil
    {
        private class wclBlueSoleilWiiRemoteClientConnection : wclWiiRemoteHidClientConnection
        {
            public wclBlueSoleilWiiRemoteClientConnection(soldeTixRadio Radio)
                : base(Radio)
            {
            }
        }
    }
}
