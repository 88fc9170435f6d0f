/*
 * Drives the OBEX OPP server and the OPP and FTP clients against each other in memory and checks
 * the bytes they exchange. Each subclass keeps its WriteData output in a Sent list and exposes
 * ProcessData as Receive. Pump hands every client request to the server and every server answer
 * back to the client, in order, until the client has nothing left to send. Tests read raw packets
 * by offset: the opcode or response code in byte 0, a big-endian length in bytes 1 and 2, then
 * fields and headers. Each test connects and pumps the CONNECT exchange before any other
 * operation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using wclCommunication;

namespace soldeTix.Test
{
    // The OBEX client and server run over data connections whose Windows side (RFCOMM sockets, message
    // windows) is not here: the tests give them in-memory connections and take the processors' writes
    // (WriteData, the step that hands data to the connection) into lists, then feed one side's packets
    // to the other as received data.
    [TestClass]
    public class ObexTests
    {
        /// <summary>
        /// Stub transport: every Hal call succeeds, buffer sizes read as 0, and a write reports the
        /// whole array as written.
        /// </summary>
        private class MemClient : wclClientDataConnection
        {
            protected override int HalConnect(IntPtr Event) { return 0; }
            protected override int HalDisconnect() { return 0; }
            protected override int HalGetReadBufferSize(out uint Size) { Size = 0; return 0; }
            protected override int HalGetWriteBufferSize(out uint Size) { Size = 0; return 0; }
            protected override int HalSetReadBufferSize(uint Size) { return 0; }
            protected override int HalSetWriteBufferSize(uint Size) { return 0; }
            protected override int HalWrite(byte[] Data, out uint Written) { Written = (uint)Data.Length; return 0; }
        }

        private class MemServerClient : wclServerClientDataConnection
        {
            protected override int HalAccept() { return 0; }
            protected override int HalDisconnect() { return 0; }
            protected override int HalGetReadBufferSize(out uint Size) { Size = 0; return 0; }
            protected override int HalGetWriteBufferSize(out uint Size) { Size = 0; return 0; }
            protected override int HalSetReadBufferSize(uint Size) { return 0; }
            protected override int HalSetWriteBufferSize(uint Size) { return 0; }
            protected override int HalWrite(byte[] Data, out uint Written) { Written = (uint)Data.Length; return 0; }
        }

        /// <summary>
        /// Receive feeds bytes to the server as if they came from the client, and WriteData keeps
        /// each outgoing packet instead of sending it.
        /// </summary>
        private class Server : wclObexOppServer
        {
            public readonly List<byte[]> Sent = new List<byte[]>();
            public Server() : base(new MemServerClient()) { }
            public void Receive(byte[] Data) { ProcessData(Data); }
            protected override int WriteData(byte[] Data, out uint Written) { Sent.Add(Data); Written = (uint)Data.Length; return 0; }
        }

        private class OppClient : wclObexOppClient
        {
            public readonly List<byte[]> Sent = new List<byte[]>();
            public OppClient() : base(new MemClient()) { }
            public void Receive(byte[] Data) { ProcessData(Data); }
            protected override int WriteData(byte[] Data, out uint Written) { Sent.Add(Data); Written = (uint)Data.Length; return 0; }
        }

        private class FtpClient : wclObexFtpClient
        {
            public readonly List<byte[]> Sent = new List<byte[]>();
            public FtpClient() : base(new MemClient()) { }
            public void Receive(byte[] Data) { ProcessData(Data); }
            protected override int WriteData(byte[] Data, out uint Written) { Sent.Add(Data); Written = (uint)Data.Length; return 0; }
        }

        // Moves the packets between the sides until both are quiet; returns the server's packets.
        private static List<byte[]> Pump(List<byte[]> ClientSent, Action<byte[]> ClientReceive, Server S)
        {
            List<byte[]> Answers = new List<byte[]>();
            // ClientSent is the client's own Sent list, so requests the client adds while handling
            // an answer, such as the next GET of a multi-part body, are picked up by this same
            // loop.
            while (ClientSent.Count > 0)
            {
                byte[] Request = ClientSent[0];
                ClientSent.RemoveAt(0);
                S.Receive(Request);
                // Every packet the server wrote for one request is drained before the next request
                // is taken, which keeps requests and answers paired in order.
                while (S.Sent.Count > 0)
                {
                    byte[] Answer = S.Sent[0];
                    S.Sent.RemoveAt(0);
                    Answers.Add(Answer);
                    ClientReceive(Answer);
                }
            }
            return Answers;
        }

        private static Server ServerWithObject(byte[] Object, List<string> Asked)
        {
            Server S = new Server();
            // Records each MIME type asked and answers every GET with success and a fresh
            // MemoryStream over the same bytes, so a repeated request reads from the start.
            S.OnGetRequest += (object Sender, string Mime, out wclObexServerOperationResult Result, out Stream Stream) =>
            {
                Asked.Add(Mime);
                Result = wclObexServerOperationResult.orSuccess;
                Stream = new MemoryStream(Object);
            };
            return S;
        }

        [TestMethod]
        public void OppClientConnectsAndGetsTheServersObject()
        {
            byte[] Card = Encoding.ASCII.GetBytes("BEGIN:VCARD\r\nFN:Test\r\nEND:VCARD\r\n");
            List<string> Asked = new List<string>();
            Server S = ServerWithObject(Card, Asked);
            string ConnectDescription = null;
            S.OnConnect += (Sender, Description) => ConnectDescription = Description;

            OppClient C = new OppClient();
            int ConnectError = -1;
            C.OnConnect += (Sender, Error, Description) => ConnectError = Error;
            // Connect only queues the CONNECT packet; ConnectError and Connected are set by the
            // server's answer that Pump delivers.
            Assert.AreEqual(0, C.Connect());
            // CONNECT, its length, OBEX 1.0, no flags, 0xFFFF as the largest packet, then the description.
            CollectionAssert.AreEqual(new byte[] { 0x80, 0x00, (byte)C.Sent[0].Length, 0x10, 0x00, 0xFF, 0xFF, 0x05 },
                C.Sent[0].Take(8).ToArray());
            List<byte[]> Answers = Pump(C.Sent, C.Receive, S);
            Assert.AreEqual(0xA0, Answers[0][0]);
            // The description header the client put in CONNECT reaches the server's OnConnect
            // unchanged.
            Assert.AreEqual("WCL OBEX CLIENT", ConnectDescription);
            Assert.AreEqual(0, ConnectError);
            Assert.IsTrue(C.Connected);

            MemoryStream Received = new MemoryStream();
            int GetError = -1;
            C.OnGetComplete += (Sender, Error, Description, Stream) => GetError = Error;
            Assert.AreEqual(0, C.Get("text/x-vcard", Received));
            Pump(C.Sent, C.Receive, S);
            CollectionAssert.AreEqual(new[] { "text/x-vcard" }, Asked);
            Assert.AreEqual(0, GetError);
            CollectionAssert.AreEqual(Card, Received.ToArray());
        }

        [TestMethod]
        public void ObjectLargerThanAPacketIsSentInParts()
        {
            // 70000 bytes cannot fit in one packet of at most 0xFFFF bytes, so the answer must be
            // split; the pattern i mod 256 makes a misplaced part show up in the comparison.
            byte[] Big = new byte[70000];
            for (int i = 0; i < Big.Length; i++) Big[i] = (byte)i;
            Server S = ServerWithObject(Big, new List<string>());
            OppClient C = new OppClient();
            C.Connect();
            Pump(C.Sent, C.Receive, S);

            MemoryStream Received = new MemoryStream();
            C.Get("application/octet-stream", Received);
            List<byte[]> Answers = Pump(C.Sent, C.Receive, S);
            // Continue with the first part (as large as the client allows), then OK with the end of the body.
            CollectionAssert.AreEqual(new[] { 0x90, 0xA0 }, Answers.Select(a => (int)a[0]).ToArray());
            // The whole first packet, header included, is exactly 0xFFFF bytes, the largest size
            // the client announced in CONNECT; the rest of the body arrives in the 0xA0 packet.
            Assert.AreEqual(0xFFFF, Answers[0].Length);
            CollectionAssert.AreEqual(Big, Received.ToArray());
        }

        [TestMethod]
        public void GetWithoutHandlerIsAnsweredNotFound()
        {
            Server S = new Server();
            OppClient C = new OppClient();
            C.Connect();
            Pump(C.Sent, C.Receive, S);

            int GetError = -1;
            C.OnGetComplete += (Sender, Error, Description, Stream) => GetError = Error;
            C.Get("text/x-vcard", new MemoryStream());
            List<byte[]> Answers = Pump(C.Sent, C.Receive, S);
            // With no OnGetRequest handler the server answers 0xC4 (Not Found) with length 3, a
            // bare response with no headers, and the client reports it as 0x00031014.
            CollectionAssert.AreEqual(new byte[] { 0xC4, 0x00, 0x03 }, Answers[0]);
            Assert.AreEqual(0x00031014, GetError);
        }

        [TestMethod]
        public void PutIsAnsweredNotImplemented()
        {
            Server S = new Server();
            OppClient C = new OppClient();
            C.Connect();
            Pump(C.Sent, C.Receive, S);

            int PutError = -1;
            C.OnPutComplete += (Sender, Error, Description, Stream) => PutError = Error;
            Assert.AreEqual(0, C.Put("a.txt", "", new MemoryStream(new byte[] { 1, 2, 3 })));
            // 0x02 is PUT without the final bit, so the first packet of a PUT is not marked as the
            // last one.
            Assert.AreEqual(0x02, C.Sent[0][0]);
            Pump(C.Sent, C.Receive, S);
            // The server's refusal of PUT reaches OnPutComplete as 0x00031021.
            Assert.AreEqual(0x00031021, PutError);
        }

        [TestMethod]
        public void FtpClientConnectsToItsTargetAndParsesTheFolderListing()
        {
            byte[] Listing = Encoding.UTF8.GetBytes(
                "<?xml version=\"1.0\"?><folder-listing version=\"1.0\"><parent-folder/>" +
                "<folder name=\"docs\" user-perm=\"RW\"/>" +
                "<file name=\"a.txt\" size=\"12\" user-perm=\"RD\" modified=\"20240131T101530Z\"/></folder-listing>");
            List<string> Asked = new List<string>();
            Server S = ServerWithObject(Listing, Asked);

            FtpClient C = new FtpClient();
            Assert.AreEqual(0, C.Connect());
            // The Target header carries the folder browsing UUID in network order.
            byte[] Target = { 0x46, 0x00, 0x13, 0xF9, 0xEC, 0x7B, 0xC4, 0x95, 0x3C, 0x11, 0xD2, 0x98, 0x4E, 0x52, 0x54, 0x00, 0xDC, 0x9E, 0x09 };
            // Skip(7) passes the opcode, two length bytes, version, flags and two maximum-packet
            // bytes. 0x46 is the Target header, and 0x0013 is its 19-byte length: 1 id byte, 2
            // length bytes and 16 UUID bytes.
            CollectionAssert.AreEqual(Target, C.Sent[0].Skip(7).Take(19).ToArray());
            List<byte[]> Answers = Pump(C.Sent, C.Receive, S);
            // The answer gives a connection id and names the target as WHO.
            CollectionAssert.AreEqual(new byte[] { 0xCB, 0, 0, 0, 1, 0x4A }, Answers[0].Skip(7).Take(6).ToArray());

            wclObexFileObject[] Objects = null;
            C.OnDirComplete += (Sender, Error, Description, Objs) => Objects = Objs;
            Assert.AreEqual(0, C.Dir());
            // Later requests carry the connection id.
            CollectionAssert.AreEqual(new byte[] { 0xCB, 0, 0, 0, 1 }, C.Sent[0].Skip(3).Take(5).ToArray());
            Pump(C.Sent, C.Receive, S);

            CollectionAssert.AreEqual(new[] { "x-obex/folder-listing" }, Asked);
            Assert.AreEqual(3, Objects.Length);
            // The parent-folder element becomes the first entry, named ".."; the folder and the
            // file follow in document order.
            Assert.AreEqual("..", Objects[0].Name);
            Assert.IsTrue(Objects[1].IsDirectory);
            // user-perm letters map one to one: R to opRead, W to opWrite and D to opDelete.
            Assert.AreEqual(wclObexFilePermission.opRead | wclObexFilePermission.opWrite, Objects[1].Permissions);
            Assert.IsFalse(Objects[2].IsDirectory);
            Assert.AreEqual(12u, Objects[2].Size);
            Assert.AreEqual(wclObexFilePermission.opRead | wclObexFilePermission.opDelete, Objects[2].Permissions);
            // The compact stamp with its trailing Z must give the hour, minute and second as
            // written, so it is not shifted to local time.
            Assert.AreEqual(new DateTime(2024, 1, 31, 10, 15, 30), Objects[2].Modified);
        }

        [TestMethod]
        public void FtpClientRefusesASecondOperationWhileOneRuns()
        {
            FtpClient C = new FtpClient();
            C.Connect();
            Pump(C.Sent, C.Receive, new Server());

            Assert.AreEqual(0, C.MkDir("new"));
            // SETPATH with no flags (create, not up) and the folder name.
            Assert.AreEqual(0x85, C.Sent[0][0]);
            // Byte 3 is the SETPATH flags byte: bit 0 would mean back up a level and bit 1 would
            // forbid creating the folder, so 0 asks to create "new" in the current folder.
            Assert.AreEqual(0x00, C.Sent[0][3]);
            // While MkDir waits for its answer, ChangeDir is refused with 0x00031002 and a second
            // MkDir with 0x00010000.
            Assert.AreEqual(0x00031002, C.ChangeDir(".."));
            Assert.AreEqual(0x00010000, C.MkDir(".."));
        }

        /// <summary>
        /// The timeout fails the test if the last Receive never returns.
        /// </summary>
        [TestMethod, Timeout(10000)]
        public void FtpClientReadsTheSetPathDescriptionAndDropsAZeroLengthAnswer()
        {
            FtpClient C = new FtpClient();
            C.Connect();
            Pump(C.Sent, C.Receive, new Server());

            string Description = null;
            C.OnMakeDirComplete += (Sender, Error, Desc) => Description = Desc;
            C.MkDir("new");
            // A SETPATH answer has its headers right after the length: here a description "ok".
            C.Receive(new byte[] { 0xC3, 0x00, 0x0C, 0x05, 0x00, 0x09, 0x00, (byte)'o', 0x00, (byte)'k', 0x00, 0x00 });
            Assert.AreEqual("ok", Description);
            // A length below the 3 bytes of its own header is dropped rather than read again.
            C.Receive(new byte[] { 0xA0, 0x00, 0x00 });
        }
    }
}
