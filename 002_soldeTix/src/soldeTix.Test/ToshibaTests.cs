using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace soldeTix.Test
{
    /// <summary>
    /// The Toshiba backend's structure layouts that run without the stack
    /// (the structures are private, so they are reached by reflection).
    /// </summary>
    [TestClass]
    public class ToshibaTests
    {
        [TestMethod]
        public void NotifyCodeFollowsTheCidInTheNotifyInfo()
        {
            // BTNOTIFYINFO is packed: dwSize (4 bytes), wCID (2 bytes), then bNotifyCode,
            // which the Wii Remote connection reads to see the disconnect.
            Type T = typeof(wclGattUuid).Assembly.GetType("soldeTix.wclToshiba+BTNOTIFYINFO", true);
            Assert.AreEqual(6, Marshal.OffsetOf(T, "bNotifyCode").ToInt32());
        }
    }
}
