/*
 * Checks the abstract data processor and the client, server-client and server connection bases
 * through minimal subclasses. TestProcessor records each WriteData call and can split writes into
 * chunks or fail a chosen call, so the base Write loop can be traced. The connection subclasses
 * make every Hal method succeed, so any error code a test sees comes from the bases' own state and
 * argument checks. The last test uses the message receiver without making it listen.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using wclCommon;
using wclCommunication;

namespace soldeTix.Test
{
    // The connections' Windows side (sockets, COM ports, message windows) is not here: the test
    // classes supply the Hal* methods and the tests stay on the paths that do not open a receiver.
    [TestClass]
    public class CommunicationTests
    {
        /// <summary>
        /// Records each WriteData length and can cap or fail individual writes, so the base Write
        /// loop can be traced.
        /// </summary>
        private class TestProcessor : wclCustomDataProcessor
        {
            public readonly List<int> Calls = new List<int>();
            public int FreeCount;
            /// <summary>
            /// Caps how many bytes a single WriteData call reports as written.
            /// </summary>
            public uint Chunk = 4;
            /// <summary>
            /// The 1-based number of the WriteData call that fails. -1 never matches, because
            /// Calls.Count is at least 1 when it is compared.
            /// </summary>
            public int FailAt = -1;

            /// <summary>
            /// Counts Free calls so a test can check that Dispose frees only once.
            /// </summary>
            protected override void Free() { FreeCount++; }
            protected override void ProcessData(byte[] Data) { }
            protected override int WriteData(byte[] Data, out uint Written)
            {
                // The length is recorded before the result is chosen, so a failing call still
                // shows up in Calls.
                Calls.Add(Data.Length);
                Written = Math.Min(Chunk, (uint)Data.Length);
                // The failing call still reports its written count, and it returns the one error
                // code this test class uses.
                return Calls.Count == FailAt ? 0x00030005 : 0;
            }
            /// <summary>
            /// Exposes the base's protected Write, which calls WriteData repeatedly.
            /// </summary>
            public int DoWrite(byte[] Data) { return Write(Data); }
        }

        private class TestClient : wclClientDataConnection
        {
            protected override int HalConnect(IntPtr Event) { return 0; }
            protected override int HalDisconnect() { return 0; }
            protected override int HalGetReadBufferSize(out uint Size) { Size = 0; return 0; }
            protected override int HalGetWriteBufferSize(out uint Size) { Size = 0; return 0; }
            protected override int HalSetReadBufferSize(uint Size) { return 0; }
            protected override int HalSetWriteBufferSize(uint Size) { return 0; }
            protected override int HalWrite(byte[] Data, out uint Written) { Written = (uint)Data.Length; return 0; }
        }

        private class TestClientProcessor : wclCustomClientDataProcessor
        {
            public TestClientProcessor(wclClientDataConnection Connection) : base(Connection) { }
            protected override void ProcessData(byte[] Data) { }
            public int DoWrite(byte[] Data) { return Write(Data); }
        }

        private class TestServerClient : wclServerClientDataConnection
        {
            protected override int HalAccept() { return 0; }
            protected override int HalDisconnect() { return 0; }
            protected override int HalGetReadBufferSize(out uint Size) { Size = 0; return 0; }
            protected override int HalGetWriteBufferSize(out uint Size) { Size = 0; return 0; }
            protected override int HalSetReadBufferSize(uint Size) { return 0; }
            protected override int HalSetWriteBufferSize(uint Size) { return 0; }
            protected override int HalWrite(byte[] Data, out uint Written) { Written = (uint)Data.Length; return 0; }
        }

        private class TestServer : wclServerDataConnection
        {
            protected override int HalListen(IntPtr Event) { return 0; }
            protected override int HalClose() { return 0; }
            protected override int HalPrepare() { return 0; }
            protected override wclServerClientConnection HalCreateClient() { return new TestServerClient(); }
        }

        [TestMethod]
        public void ProcessorWriteSendsTheUnsentTailUntilAllIsWritten()
        {
            TestProcessor P = new TestProcessor();
            Assert.AreEqual(0, P.DoWrite(new byte[10]));
            // Traced with Chunk 4: the first call gets 10 bytes and writes 4, the second gets the
            // 6 left and writes 4, the third gets 2 and writes both. So the lengths are 10, 6, 2,
            // and Write returns 0.
            CollectionAssert.AreEqual(new[] { 10, 6, 2 }, P.Calls);
        }

        [TestMethod]
        public void ProcessorWriteStopsAtTheFirstError()
        {
            TestProcessor P = new TestProcessor() { FailAt = 2 };
            // With FailAt 2, the second call records 6 and returns 0x00030005. Write passes that
            // code back and makes no third call.
            Assert.AreEqual(0x00030005, P.DoWrite(new byte[10]));
            CollectionAssert.AreEqual(new[] { 10, 6 }, P.Calls);
        }

        [TestMethod]
        public void ProcessorWriteOfNoDataIsAnInvalidArgument()
        {
            TestProcessor P = new TestProcessor();
            // An empty array is refused with 0x00010000 without WriteData ever being called.
            Assert.AreEqual(0x00010000, P.DoWrite(new byte[0]));
            Assert.AreEqual(0, P.Calls.Count);
        }

        [TestMethod]
        public void ProcessorIsFreedOnce()
        {
            TestProcessor P = new TestProcessor();
            P.Dispose();
            P.Dispose();
            // The second Dispose does not call Free again.
            Assert.AreEqual(1, P.FreeCount);
        }

        [TestMethod]
        public void ClientProcessorWritesThroughItsConnectionAndDetachesOnDispose()
        {
            TestClient C = new TestClient();
            TestClientProcessor P = new TestClientProcessor(C);
            // Constructing the processor registers it as the connection's Processor.
            Assert.AreSame(P, C.Processor);
            // The connection is not connected, so its Write refuses the data.
            Assert.AreEqual(wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE, P.DoWrite(new byte[] { 1 }));
            P.Dispose();
            // Dispose clears the connection's Processor.
            Assert.IsNull(C.Processor);
            // After Dispose, Write returns 0x00030008 instead of the code the disconnected
            // connection gave before.
            Assert.AreEqual(0x00030008, P.DoWrite(new byte[] { 1 }));
        }

        [TestMethod]
        public void DisconnectedClientRefusesOperations()
        {
            TestClient C = new TestClient();
            // A new client starts disconnected, and each call below is refused with an error code.
            Assert.AreEqual(wclClientState.csDisconnected, C.State);
            // Connect is expected to refuse 0 as an invalid argument.
            Assert.AreEqual(wclConnectionErrors.WCL_E_INVALID_ARGUMENT, C.Connect(0));
            Assert.AreEqual(wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE, C.Disconnect());
            uint Written;
            Assert.AreEqual(wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE, C.Write(new byte[] { 1 }, out Written));
        }

        [TestMethod]
        public void ClosedServerAndUnacceptedClientRefuseOperations()
        {
            TestServer S = new TestServer();
            Assert.AreEqual(wclServerState.ssClosed, S.State);
            // 196616 is 0x00030008, the same number a detached processor's Write gave. Here it
            // answers Close on a server that never listened.
            Assert.AreEqual(196616, S.Close());
            // With no clients, the indexer returns null for index 0.
            Assert.IsNull(S[0]);

            // A server client that was never accepted refuses Disconnect with the same code and
            // Write as not active.
            TestServerClient C = new TestServerClient();
            Assert.AreEqual(196616, C.Disconnect());
            uint Written;
            Assert.AreEqual(wclConnectionErrors.WCL_E_CONNECTION_NOT_ACTIVE, C.Write(new byte[] { 1 }, out Written));
        }

        [TestMethod]
        public void ReceiverThatIsNotListeningRefusesMessages()
        {
            wclMessageReceiver R = new wclMessageReceiver();
            // A null message is refused with 0x00010000.
            Assert.AreEqual(0x00010000, R.Post(null));
            wclMessage M = new wclThreadSignalMessage(1);
            // A real message gets 0x00011002 from a receiver that is not listening.
            Assert.AreEqual(0x00011002, R.Post(M));
            // Closing a receiver that never started listening gives 0x00011000, and it stays not
            // listening.
            Assert.AreEqual(0x00011000, R.Close());
            Assert.IsFalse(R.Listening);
        }
    }
}
