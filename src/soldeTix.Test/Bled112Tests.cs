/*
 * Drives the private BLED112 device class against DongleStream, an in-memory stream that queues
 * canned reply packets for each command the device writes. Run builds a device through its
 * non-public constructor and opens its parser base on the stream. It lets a test prepare the
 * device before or after Open, invokes one command by name, and closes the parser again; out
 * arguments come back through the Args array. Each packet has a four-byte header (type, payload
 * length, class, command) followed by little-endian fields, and the type byte has bit 7 set for
 * events. Other tests call private helpers on objects created without running their constructors.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace soldeTix.Test
{
    /// <summary>
    /// The BLED112 command/event exchange, run on a stream that answers like the dongle
    /// (the classes are private, so they are reached by reflection).
    /// </summary>
    [TestClass]
    public class Bled112Tests
    {
        /// <summary>
        /// Matches private and public instance members alike; it is used for every reflective
        /// lookup of the device, radio, advertiser and client members.
        /// </summary>
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        // Answers each written command with the packets Reply gives for it.
        private class DongleStream : Stream
        {
            /// <summary>
            /// Bytes waiting for the device to read. Write fills it, Read drains it, and a Read
            /// that finds nothing queued blocks in Take.
            /// </summary>
            private readonly BlockingCollection<byte> FIn = new BlockingCollection<byte>();
            /// <summary>
            /// Holds a copy of every written buffer, in order. The tests compare Written[0] with
            /// the whole expected command, so a command has to reach the stream in a single Write.
            /// </summary>
            public readonly List<byte[]> Written = new List<byte[]>();
            /// <summary>
            /// Picks the reply packets from the written command; returning no packets leaves that
            /// command unanswered.
            /// </summary>
            public Func<byte[], byte[][]> Reply;

            public override int Read(byte[] buffer, int offset, int count)
            {
                int n = 0;
                // Only the first byte blocks. After it, whatever is already queued is taken up to
                // count, so a Read returns as soon as one byte exists. For example, with 10 bytes
                // queued and count 4, it returns 4 and leaves 6.
                buffer[offset + n++] = FIn.Take();
                while (n < count && FIn.TryTake(out buffer[offset + n]))
                    n++;
                return n;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                byte[] Packet = new byte[count];
                // The bytes are copied, so a caller that reuses its buffer after Write cannot
                // change what was recorded.
                Array.Copy(buffer, offset, Packet, 0, count);
                Written.Add(Packet);
                // The replies are queued before Write returns, so the response to a command is
                // already readable once the command has been written.
                foreach (byte[] p in Reply(Packet))
                    foreach (byte b in p)
                        FIn.Add(b);
            }

            /// <summary>
            /// Completing the collection makes a Take that waits on an empty queue throw
            /// InvalidOperationException, so a blocked Read stops waiting.
            /// </summary>
            public override void Close() { FIn.CompleteAdding(); }
            public override void Flush() { }
            public override bool CanRead { get { return true; } }
            public override bool CanWrite { get { return true; } }
            public override bool CanSeek { get { return false; } }
            public override long Length { get { throw new NotSupportedException(); } }
            public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }

        /// <summary>
        /// Setup runs on the device before Open and Before runs after it. The named public method
        /// runs last, and MethodInfo.Invoke writes ref and out parameters back into Args.
        /// </summary>
        private static object Run(DongleStream Stream, string Method, object[] Args, Action<object> Setup = null,
            Action<object> Before = null)
        {
            // The nested device class is looked up in the assembly of wclCommon.wclHelpers; '+'
            // separates the outer and nested names in a reflection type name.
            Type Dev = typeof(wclCommon.wclHelpers).Assembly.GetType("soldeTix.wclBled112+wclBled112Device");
            // Open and Close are looked up on the type two levels above the device class.
            Type Parser = Dev.BaseType.BaseType;
            // Built through the non-public constructor that takes one string; Open then gets the
            // test stream.
            object Device = Activator.CreateInstance(Dev, All, null, new object[] { "COM9" }, null);
            if (Setup != null)
                Setup(Device);
            // Open must return 0. If it fails, the test stops before the try block, so Close is
            // never called.
            Assert.AreEqual(0, Parser.GetMethod("Open", All).Invoke(Device, new object[] { Stream }));
            try
            {
                if (Before != null)
                    Before(Device);
                return Dev.GetMethod(Method).Invoke(Device, Args);
            }
            finally
            {
                // Close runs even when Before or the command throws or fails an assertion.
                Parser.GetMethod("Close", All).Invoke(Device, null);
            }
        }

        [TestMethod]
        public void BeaconWatcherReadsFlagsAndNameFromAdvertisingData()
        {
            Assembly Asm = typeof(wclCommon.wclHelpers).Assembly;
            Type Watcher = Asm.GetType("soldeTix.wclBled112+wclBled112LeBeaconWatcher");
            Type Array = Asm.GetType("soldeTix.wclBled112+uint8array");
            // GetUninitializedObject skips the watcher's constructor, so none of its fields are
            // set, and both helpers must work from the data argument alone.
            object W = FormatterServices.GetUninitializedObject(Watcher);
            object Data = Activator.CreateInstance(Array);
            Array.GetField("len").SetValue(Data, (byte)8);
            // Two advertising structures, each starting with a length byte that counts the type
            // byte and the value. The first is length 2, type 1 (flags), value 6; the second is
            // length 4, type 9 (complete local name), 'abc'. len 8 covers both.
            Array.GetField("data").SetValue(Data, new byte[] { 2, 1, 6, 4, 9, (byte)'a', (byte)'b', (byte)'c' });

            // Flags value 6 sets bits 1 and 2, which are expected to become the general
            // discoverable and classic-not-supported flags.
            Assert.AreEqual(soldeTixLeAdvertisementFlag.afGeneralDiscoverableMode | soldeTixLeAdvertisementFlag.afClassicNotSupported,
                Watcher.GetMethod("GetFlags", All).Invoke(W, new object[] { Data }));
            Assert.AreEqual("abc", Watcher.GetMethod("GetName", All).Invoke(W, new object[] { Data }));
        }

        [TestMethod]
        public void AddressGetSendsHeaderAndReadsLsbFirstAddress()
        {
            DongleStream S = new DongleStream();
            // Every write gets the same single response: class 0, command 2, payload length 6,
            // then six address bytes.
            S.Reply = c => new[] { new byte[] { 0x00, 0x06, 0x00, 0x02, 0x66, 0x55, 0x44, 0x33, 0x22, 0x11 } };
            object[] Args = new object[] { 0L };

            Assert.AreEqual(0, Run(S, "system_address_get", Args));
            // The address bytes 66 55 44 33 22 11 are read least significant first, which gives
            // 0x112233445566.
            Assert.AreEqual(0x112233445566L, (long)Args[0]);
            // The command has no parameters, so its header shows a payload length of 0.
            CollectionAssert.AreEqual(new byte[] { 0x00, 0x00, 0x00, 0x02 }, S.Written[0]);
        }

        [TestMethod]
        public void AdcReadWaitsForTheResultEvent()
        {
            DongleStream S = new DongleStream();
            // Response (result 0), then the event (bit 7 of byte 0) for input 3 with reading -2.
            S.Reply = c => new[] {
                new byte[] { 0x00, 0x02, 0x07, 0x02, 0x00, 0x00 },
                new byte[] { 0x80, 0x03, 0x07, 0x02, 0x03, 0xFE, 0xFF } };
            // The three byte arguments are sent as parameters; the short slot receives the
            // reading.
            object[] Args = new object[] { (byte)3, (byte)1, (byte)2, (short)0 };

            Assert.AreEqual(0, Run(S, "hardware_adc_read", Args));
            // The event's last two bytes, FE FF, read little endian give 0xFFFE, which is -2 as a
            // short. The value only exists in the event, so the call has to wait past the response
            // to get it.
            Assert.AreEqual((short)-2, (short)Args[3]);
            // The payload length is 3, and the three byte arguments follow in the order they were
            // passed.
            CollectionAssert.AreEqual(new byte[] { 0x00, 0x03, 0x07, 0x02, 3, 1, 2 }, S.Written[0]);
        }

        [TestMethod, Timeout(10000)]
        public void CommandAfterARefusedOneGetsItsOwnResultEvent()
        {
            DongleStream S = new DongleStream();
            // The read of input 3 is refused (0x0181); the read of input 4 is answered with its event.
            S.Reply = c => c[4] == 3
                ? new[] { new byte[] { 0x00, 0x02, 0x07, 0x02, 0x81, 0x01 } }
                : new[] {
                    new byte[] { 0x00, 0x02, 0x07, 0x02, 0x00, 0x00 },
                    new byte[] { 0x80, 0x03, 0x07, 0x02, 0x04, 0xFE, 0xFF } };
            // These are the arguments for the read of input 4, which Run makes after Before has
            // finished.
            object[] Args = new object[] { (byte)4, (byte)1, (byte)2, (short)0 };
            // Before makes the refused read of input 3 on the already opened device; its result
            // bytes 81 01 come back as 0x0181.
            Action<object> Refused = Device => Assert.AreEqual(0x0181,
                Device.GetType().GetMethod("hardware_adc_read").Invoke(Device, new object[] { (byte)3, (byte)1, (byte)2, (short)0 }));

            // The refused read gets no event. The later read must still wait for and take its own
            // event within the timeout.
            Assert.AreEqual(0, Run(S, "hardware_adc_read", Args, null, Refused));
            Assert.AreEqual((short)-2, (short)Args[3]);
        }

        [TestMethod, Timeout(10000)]
        public void GetBondsHandsBackTheBondsReportedAfterTheCount()
        {
            DongleStream S = new DongleStream();
            // The response counts one bond, then its status event: handle 2, key size 16, MITM, keys 3.
            S.Reply = c => new[] {
                new byte[] { 0x00, 0x01, 0x05, 0x05, 0x01 },
                new byte[] { 0x80, 0x04, 0x05, 0x04, 0x02, 0x10, 0x01, 0x03 } };
            // A single out slot, which receives the bonds array.
            object[] Args = new object[] { null };

            Assert.AreEqual(0, Run(S, "sm_get_bonds", Args));
            // The response's last byte counts one bond, and the one status event that follows
            // supplies it.
            Array Bonds = (Array)Args[0];
            Assert.AreEqual(1, Bonds.Length);
            // The event's first parameter byte, 2, is expected in the Handle field of the array's
            // only element.
            Assert.AreEqual((byte)2, Bonds.GetValue(0).GetType().GetField("Handle").GetValue(Bonds.GetValue(0)));
        }

        [TestMethod, Timeout(10000)]
        public void AdvertiserRefusedByTheDongleCanStartAgainAndIsNotStopped()
        {
            DongleStream S = new DongleStream();
            // gap_set_mode (6, 1) succeeds, gap_set_adv_parameters (6, 8) is refused with 0x0181.
            S.Reply = c => new[] { c[3] == 0x08
                ? new byte[] { 0x00, 0x02, 0x06, 0x08, 0x81, 0x01 }
                : new byte[] { 0x00, 0x02, 0x06, 0x01, 0x00, 0x00 } };
            // Builds an advertiser on the opened device from a radio and an advertiser created
            // without constructors; only the local name, radio and device fields are set.
            Action<object> Start = Device =>
            {
                Assembly Asm = Device.GetType().Assembly;
                Type Radio = Asm.GetType("soldeTix.wclBled112+wclBled112Radio");
                object R = FormatterServices.GetUninitializedObject(Radio);
                Radio.GetField("FLocalName", All).SetValue(R, "BLED112");
                Type Adv = Asm.GetType("soldeTix.wclBled112+wclBled112AdvertiserConnection");
                object A = FormatterServices.GetUninitializedObject(Adv);
                Adv.GetField("FRadio", All).SetValue(A, R);
                Adv.GetField("FDevice", All).SetValue(A, Device);
                // Each start sends gap_set_adv_parameters, command 6, 8, which the reply refuses,
                // so HalStart returns the dongle's 0x0181.
                Assert.AreEqual(0x0181, Adv.GetMethod("HalStart", All).Invoke(A, null));
                // The second start must reach the dongle again and get the same refusal, so a
                // refused start can be tried once more.
                Assert.AreEqual(0x0181, Adv.GetMethod("HalStart", All).Invoke(A, null));
                // HalStop after starts that were all refused is expected to return 331828 rather
                // than 0.
                Assert.AreEqual(331828, Adv.GetMethod("HalStop", All).Invoke(A, null));
            };

            // gap_set_mode with (0, 0) is the call Run makes after Start; like every command other
            // than 0x08, it gets the success response of command 6, 1.
            Assert.AreEqual(0, Run(S, "gap_set_mode", new object[] { (byte)0, (byte)0 }, null, Start));
        }

        [TestMethod, Timeout(10000)]
        public void ReadByHandleReturnsTheValueThatFollowsAnIndication()
        {
            DongleStream S = new DongleStream();
            // The read is answered, then an indication (type 5) of handle 0x11 comes before the
            // read value (type 0) of handle 0x10; the confirmation of the indication is answered.
            S.Reply = c => c[3] == 0x07
                ? new[] { new byte[] { 0x00, 0x02, 0x04, 0x07, 0x00, 0x00 } }
                : new[] {
                    new byte[] { 0x00, 0x03, 0x04, 0x04, 0x00, 0x00, 0x00 },
                    new byte[] { 0x80, 0x06, 0x04, 0x05, 0x00, 0x11, 0x00, 0x05, 0x01, 0xAA },
                    new byte[] { 0x80, 0x06, 0x04, 0x05, 0x00, 0x10, 0x00, 0x00, 0x01, 0x42 } };
            // The arguments are connection 0, attribute handle 0x10, and the out slot for the
            // value that is read.
            object[] Args = new object[] { (byte)0, (ushort)0x10, null };

            // The GATT client's value handler, which confirms an indication by a command.
            Action<object> Subscribe = Device =>
            {
                Assembly Asm = Device.GetType().Assembly;
                Type Client = Asm.GetType("soldeTix.wclBled112+wclBled112GattClientConnection");
                // The client is created without its constructor, so its device, an empty
                // subscription list and a plain object for FSubscriptionsCs are set by hand. Its
                // handler is then attached to the device's value event.
                object C = FormatterServices.GetUninitializedObject(Client);
                Client.GetField("FDevice", All).SetValue(C, Device);
                Client.GetField("FSubscriptions", All).SetValue(C, new List<ushort>());
                Client.GetField("FSubscriptionsCs", All).SetValue(C, new object());
                EventInfo Evt = Device.GetType().GetEvent("AttClientValueEventHandler", All);
                Evt.AddEventHandler(Device, Delegate.CreateDelegate(Evt.EventHandlerType, C,
                    Client.GetMethod("AttClientValueEventHandler", All)));
            };

            // Subscribe is passed as Setup, so it runs before Open and the handler is in place
            // before any packet is read.
            Assert.AreEqual(0, Run(S, "attclient_read_by_handle", Args, Subscribe));
            object Value = Args[2];
            // The returned value is the type 0 value of handle 0x10, not the indication of handle
            // 0x11 that arrived before it.
            Assert.AreEqual((ushort)0x10, Value.GetType().GetField("Handle").GetValue(Value));
            object Data = Value.GetType().GetField("Value").GetValue(Value);
            // 0x42 is the single value byte carried by the second event.
            Assert.AreEqual((byte)0x42, ((byte[])Data.GetType().GetField("data").GetValue(Data))[0]);
        }

        [TestMethod]
        public void DongleErrorIsReturnedAndUnansweredCommandTimesOut()
        {
            DongleStream S = new DongleStream();
            // The response carries the result bytes 81 01.
            S.Reply = c => new[] { new byte[] { 0x00, 0x02, 0x06, 0x01, 0x81, 0x01 } };
            // The call returns the dongle's result as read, 0x0181.
            Assert.AreEqual(0x0181, Run(S, "gap_set_mode", new object[] { (byte)2, (byte)2 }));

            S = new DongleStream();
            // Returning no packets leaves the command without a response.
            S.Reply = c => new byte[0][];
            // With no response, the call is expected to give up with the timeout code rather than
            // block.
            Assert.AreEqual(wclCommunication.wclConnectionErrors.WCL_E_CONNECTION_TIMEOUT,
                Run(S, "gap_set_mode", new object[] { (byte)2, (byte)2 }));
        }
    }
}
