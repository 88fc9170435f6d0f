using System;
using System.Collections;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace soldeTix.Test
{
    /// <summary>
    /// The Microsoft backend's SDP parser (wclMicrosoft.wclSdpParser), which reads the raw SDP
    /// attributes the WinRT stack returns; it runs without the stack. Its classes are private
    /// nested classes of wclMicrosoft, so they are reached by reflection.
    /// </summary>
    [TestClass]
    public class MicrosoftSdpTests
    {
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private static object Field(object Obj, string Name)
        {
            return Obj.GetType().GetField(Name, Any).GetValue(Obj);
        }

        private static IList Records(byte[] Data)
        {
            Type T = typeof(wclGattUuid).Assembly.GetType("soldeTix.wclMicrosoft+wclSdpParser", true);
            object Parser = Activator.CreateInstance(T, Any, null, new object[] { Data }, null);
            object Recs = T.GetProperty("Records", Any).GetValue(Parser);
            return (IList)Field(Recs, "FList");
        }

        [TestMethod]
        public void ParsesRecordHandleAndAttributeElements()
        {
            byte[] Data = new byte[] {
                0x35, 0x0F,                               // record sequence
                0x09, 0x00, 0x00, 0x0A, 0x00, 0x01, 0x00, 0x05, // ServiceRecordHandle = 0x00010005
                0x09, 0x00, 0x01, 0x35, 0x03, 0x19, 0x11, 0x01  // ServiceClassIDList = { UUID16 0x1101 }
            };
            IList Recs = Records(Data);
            Assert.AreEqual(1, Recs.Count);
            Assert.AreEqual(0x00010005u, Field(Recs[0], "FID"));

            IList Attrs = (IList)Field(Field(Recs[0], "FAttributes"), "FList");
            Assert.AreEqual(1, Attrs.Count);
            Assert.AreEqual((ushort)1, Field(Attrs[0], "FAttributeType"));

            IList Elems = (IList)Field(Field(Attrs[0], "FElements"), "FList");
            Assert.AreEqual(1, Elems.Count);
            Assert.AreEqual((byte)3, Field(Elems[0], "FDataType")); // UUID
            CollectionAssert.AreEqual(new byte[] { 0x11, 0x01 }, (byte[])Field(Elems[0], "FData"));
        }

        [TestMethod]
        public void StopsOnTruncatedOrOrphanData()
        {
            // The record handle value is cut short: no record.
            Assert.AreEqual(0, Records(new byte[] { 0x09, 0x00, 0x00, 0x0A, 0x00, 0x01 }).Count);
            // An attribute before any record handle: parsing stops.
            Assert.AreEqual(0, Records(new byte[] { 0x09, 0x00, 0x01, 0x35, 0x03, 0x19, 0x11, 0x01 }).Count);
        }
    }
}
