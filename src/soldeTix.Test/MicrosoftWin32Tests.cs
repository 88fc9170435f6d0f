/*
 * Checks private static helpers and nested types of wclMicrosoft, plus wclWinRT.WaitAsync, without
 * a Bluetooth stack. Call and Nested find wclMicrosoft in the assembly that holds wclGattUuid and
 * reach its members by name through reflection, so a renamed member fails at run time, not at
 * compile time. Error decoding, structure layout and GUID conversion are checked on fixed inputs.
 * FakeAsync stands in for a WinRT operation so the wait can be driven with a chosen status.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using wclCommon;

namespace soldeTix.Test
{
    /// <summary>
    /// The Microsoft backend's Win32 error tables, IOCTL structure layouts, GATT UUID conversion
    /// (private static members of wclMicrosoft, reached by reflection) and the WinRT wait; they run
    /// without the Bluetooth stack.
    /// </summary>
    [TestClass]
    public class MicrosoftWin32Tests
    {
        /// <summary>
        /// Finds only static non-public methods, so a public or missing name leaves GetMethod with
        /// null and the call throws. Arguments must match the parameter types exactly, which is why
        /// callers pass 0u or an unchecked int.
        /// </summary>
        private static object Call(string Name, params object[] Args)
        {
            Type T = typeof(wclGattUuid).Assembly.GetType("soldeTix.wclMicrosoft", true);
            return T.GetMethod(Name, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, Args);
        }

        /// <summary>
        /// "+" is the reflection separator for a nested type, so Name is looked up inside
        /// wclMicrosoft; throwOnError true makes a missing name fail at once.
        /// </summary>
        private static Type Nested(string Name)
        {
            return typeof(wclGattUuid).Assembly.GetType("soldeTix.wclMicrosoft+" + Name, true);
        }

        /// <summary>
        /// Hand-made IAsyncInfo whose Status the test sets before waiting. Every method returns 0
        /// (S_OK), get_ErrorCode always reports E_FAIL, and Cancel only records that it was called.
        /// </summary>
        private class FakeAsync : wclWinRT.IAsyncInfo
        {
            public wclWinRT.AsyncStatus Status;
            public bool Canceled;
            public int GetIids(out uint iidCount, out Guid[] iids) { iidCount = 0; iids = null; return 0; }
            public int GetRuntimeClassName(out IntPtr className) { className = IntPtr.Zero; return 0; }
            public int GetTrustLevel(out wclWinRT.TrustLevel trust) { trust = 0; return 0; }
            public int get_Id(out uint id) { id = 1; return 0; }
            public int get_Status(out wclWinRT.AsyncStatus status) { status = Status; return 0; }
            public int get_ErrorCode(out int errorCode) { errorCode = unchecked((int)0x80004005); return 0; }
            public int Cancel() { Canceled = true; return 0; }
            public int Close() { return 0; }
        }

        [TestMethod]
        public void DecodesWin32ErrorsAndTheirHResults()
        {
            Assert.AreEqual(0, Call("wclDecodeMicrosoftError", 0u));
            Assert.AreEqual(327720, Call("wclDecodeMicrosoftError", 0x490u));       // ERROR_NOT_FOUND
            // HRESULT_FROM_WIN32 puts 0x8007 in the high word and keeps the Win32 code in the low
            // word, so 0x80070490 must decode the same as 0x490.
            Assert.AreEqual(327720, Call("wclDecodeMicrosoftError", 0x80070490u));  // HRESULT_FROM_WIN32
            Assert.AreEqual(327701, Call("wclDecodeMicrosoftError", 0x12345u));     // unknown
        }

        [TestMethod]
        public void DecodesAttErrors()
        {
            Assert.AreEqual(331778, Call("wclMsDecodeAttErrorCode", unchecked((int)0x80650003))); // write not permitted
            Assert.AreEqual(331910, Call("wclMsDecodeAttErrorCode", unchecked((int)0x80650081))); // ATT protocol error
            // ERROR_MORE_DATA wrapped in an HRESULT is treated as success here, not as an error.
            Assert.AreEqual(0, Call("wclMsDecodeAttErrorCode", unchecked((int)0x800700EA)));      // ERROR_MORE_DATA
            Assert.AreEqual(327721, Call("wclMsDecodeAttErrorCode", unchecked((int)0x80070005))); // access denied
            Assert.AreEqual(327701, Call("wclMsDecodeAttErrorCode", unchecked((int)0x80004005))); // E_FAIL
        }

        [TestMethod]
        public void ProtocolErrorCheckMatchesTheDecodedStatus()
        {
            object Status = Enum.Parse(Nested("GattCommunicationStatus"), "GattCommunicationStatus_ProtocolError");
            Assert.AreEqual(wclErrors.WCL_E_BLUETOOTH_LE_GATT_PROTOCOL_ERROR, Call("wclMsDecodeCommunicationStatus", Status));
        }

        [TestMethod]
        public void IoctlStructuresHaveTheHeaderLayout()
        {
            // bthioctl.h / bthdef.h: natural alignment, no packing.
            Assert.AreEqual(296, Marshal.SizeOf(Nested("BTH_LOCAL_RADIO_INFO")));
            Assert.AreEqual(280, Marshal.OffsetOf(Nested("BTH_LOCAL_RADIO_INFO"), "radioInfo").ToInt32());
            Assert.AreEqual(32, Marshal.SizeOf(Nested("BTH_SDP_CONNECT")));
            Assert.AreEqual(16, Marshal.OffsetOf(Nested("BTH_SDP_CONNECT"), "hConnection").ToInt32());
            Assert.AreEqual(24, Marshal.OffsetOf(Nested("BTH_SDP_CONNECT"), "requestTimeout").ToInt32());
            Assert.AreEqual(8, Marshal.OffsetOf(Nested("BTH_DEVICE_INFO_LIST"), "deviceList").ToInt32());
        }

        [TestMethod]
        public void WinRtWaitTimesOutAndCancelsTheOperation()
        {
            FakeAsync Op = new FakeAsync { Status = wclWinRT.AsyncStatus.Started };
            // With a timeout of 0 and the operation still Started, WaitAsync gives up at once,
            // returns 77833 and must call Cancel on the operation.
            Assert.AreEqual(77833, wclWinRT.WaitAsync(Op, 0));
            Assert.IsTrue(Op.Canceled);
        }

        [TestMethod]
        public void WinRtWaitReportsCanceledAndFailedOperationsWithFrameworkCodes()
        {
            // Neither success (0) nor an HRESULT (negative).
            Assert.IsTrue(wclWinRT.WaitAsync(new FakeAsync { Status = wclWinRT.AsyncStatus.Canceled }) > 0);
            // FakeAsync reports E_FAIL as its error code, yet the result must be positive, so
            // WaitAsync returns a framework code rather than passing the HRESULT on.
            Assert.IsTrue(wclWinRT.WaitAsync(new FakeAsync { Status = wclWinRT.AsyncStatus.Error }) > 0);
        }

        [TestMethod]
        public void ConvertsGuidsOnTheBaseUuidToShortUuids()
        {
            // The GUID lies on the Bluetooth base UUID 0000xxxx-0000-1000-8000-00805F9B34FB, so
            // only the 16-bit part 0x180D is kept, and converting back must rebuild the full GUID.
            wclGattUuid Short = (wclGattUuid)Call("wclWrtGattGuidToUuid", new Guid("0000180d-0000-1000-8000-00805f9b34fb"));
            Assert.IsTrue(Short.IsShortUuid);
            Assert.AreEqual((ushort)0x180d, Short.ShortUuid);
            Assert.AreEqual(new Guid("0000180d-0000-1000-8000-00805f9b34fb"), Call("wclGattUuidToGuid", Short));

            Guid Custom = new Guid("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
            // This GUID is off the base UUID, so it stays a 128-bit value, unchanged.
            wclGattUuid Long = (wclGattUuid)Call("wclWrtGattGuidToUuid", Custom);
            Assert.IsFalse(Long.IsShortUuid);
            Assert.AreEqual(Custom, Long.LongUuid);
        }
    }
}
