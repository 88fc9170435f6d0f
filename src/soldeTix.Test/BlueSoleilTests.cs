using System;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace soldeTix.Test
{
    /// <summary>
    /// The BlueSoleil backend's conversions that run without the stack
    /// (the class is internal and its members private, so they are reached by reflection).
    /// </summary>
    [TestClass]
    public class BlueSoleilTests
    {
        private static object Call(string Name, params object[] Args)
        {
            Type T = typeof(wclGattUuid).Assembly.GetType("soldeTix.wclBlueSoleil", true);
            MethodInfo M = T.GetMethod(Name, BindingFlags.Static | BindingFlags.NonPublic);
            return M.Invoke(null, Args);
        }

        [TestMethod]
        public void GattUuidRoundTripsThroughTheSdkLayout()
        {
            wclGattUuid Uuid = new wclGattUuid();
            Uuid.LongUuid = new Guid("12345678-9abc-def0-1122-334455667788");

            object Sdk = Call("wclUuidToGattUuid", Uuid);
            // The SDK keeps a 128 bits UUID in reversed byte order: its Data1 holds the last 4 bytes.
            object Long = Sdk.GetType().GetField("LongUuid").GetValue(Sdk);
            Assert.AreEqual(0x55667788u, Long.GetType().GetField("Data1").GetValue(Long));

            wclGattUuid Back = (wclGattUuid)Call("wclGattUuidToUuid", Sdk);
            Assert.IsFalse(Back.IsShortUuid);
            Assert.AreEqual(Uuid.LongUuid, Back.LongUuid);

            Uuid = new wclGattUuid();
            Uuid.IsShortUuid = true;
            Uuid.ShortUuid = 0x2A37;
            Back = (wclGattUuid)Call("wclGattUuidToUuid", Call("wclUuidToGattUuid", Uuid));
            Assert.IsTrue(Back.IsShortUuid);
            Assert.AreEqual((ushort)0x2A37, Back.ShortUuid);
        }

        [TestMethod]
        public void SdkErrorsMapToFrameworkCodes()
        {
            Assert.AreEqual(0, Call("wclDecodeBlueSoleilError", 0));
            // BTSDK_ER_NO_SERVICE
            Assert.AreEqual(0x050036, Call("wclDecodeBlueSoleilError", 0xC1));
            // BTSDK_ER_ATT_INVALID_HANDLE
            Assert.AreEqual(0x051000, Call("wclDecodeBlueSoleilError", 0x801));
            // A code the table does not know.
            Assert.AreEqual(0x050015, Call("wclDecodeBlueSoleilError", 0x7777));
        }

        [TestMethod]
        public void AddressesConvertBothWays()
        {
            byte[] Bt = (byte[])Call("wclAddrToBtAddr", 0x0011223344556677L & 0xFFFFFFFFFFFFL);
            CollectionAssert.AreEqual(new byte[] { 0x77, 0x66, 0x55, 0x44, 0x33, 0x22 }, Bt);
            Assert.AreEqual(0x223344556677L, Call("wclBtAddrToAddr", Bt));
            // Not a Bluetooth address.
            Assert.AreEqual(0L, Call("wclBtAddrToAddr", new byte[] { 1, 2, 3 }));
        }
    }
}
