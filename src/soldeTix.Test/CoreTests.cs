/*
 * Runs Bluetooth classes without hardware. Advertisement classes are built with fixed arguments,
 * and their frames are compared byte by byte with Id and IdBytes through Slice. Components are
 * called in states where they answer before any radio work. TestRadio implements every Hal method
 * of the radio base, counting most calls and recording the PIN and numeric comparison replies as
 * text, so tests can feed it messages through Receive and check what reached the stack.
 * TestGattServer sits on such a radio and is forced active so its message handling runs; some
 * other checks set private fields through reflection.
 */
using System;
using System.Reflection;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using wclCommon;

namespace soldeTix.Test
{
    // Bluetooth core paths that run without a radio: advertisement payloads, the
    // components' checks before they reach a radio, the OOB data checks, and the
    // radio base over a test stack (its state checks and pairing answers) and the
    // GATT client and server connections' messages.
    [TestClass]
    public class CoreTests
    {
        /// <summary>
        /// The GUID's text is the bytes 01 to 10 in order, and IdBytes lists them in that same text
        /// order. This is how the 128-bit frames below are expected to carry it; Guid.ToByteArray
        /// would instead start 04 03 02 01 06 05 08 07.
        /// </summary>
        private static readonly Guid Id = new Guid("01020304-0506-0708-090A-0B0C0D0E0F10");
        private static readonly byte[] IdBytes =
            { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };

        /// <summary>
        /// Copies Count bytes starting at Start so one field of a payload can be compared;
        /// Array.Copy throws if the range runs past the end of the data.
        /// </summary>
        private static byte[] Slice(byte[] Data, int Start, int Count)
        {
            byte[] Result = new byte[Count];
            Array.Copy(Data, Start, Result, 0, Count);
            return Result;
        }

        // A radio whose stack records the pairing replies; any other Hal call counts.
        private class TestRadio : soldeTixRadio
        {
            /// <summary>
            /// Incremented through Hal(). HalGetApi, HalGetApiName, HalGetAvailable, HalGetPlugged
            /// and the PIN and numeric comparison replies do not go through it, so a count of 0
            /// only shows that none of the other Hal methods ran.
            /// </summary>
            public int HalCalls;
            /// <summary>
            /// The last PIN or numeric comparison reply as text with fields separated by '/'; null
            /// until the first reply.
            /// </summary>
            public string Reply;
            public TestRadio(soldeTixManager Manager) : base(Manager) { }
            /// <summary>
            /// Feeds a message to the radio's protected handler as if it came from its stack.
            /// </summary>
            public void Receive(wclMessage Message) { MessageReceived(Message); }
            private int Hal() { HalCalls++; return 0; }
            protected override int HalLoadApi() { return Hal(); }
            protected override int HalGetFunctions() { return Hal(); }
            protected override int HalSetGlobalInstance() { return Hal(); }
            protected override int HalInitialize() { return Hal(); }
            protected override int HalRegisterCallbacks() { return Hal(); }
            protected override void HalTerminateOperations() { Hal(); }
            protected override void HalUnregisterCallbacks() { Hal(); }
            protected override void HalUninitialize() { Hal(); }
            protected override void HalClearGlobalInstance() { Hal(); }
            protected override void HalClearFunctions() { Hal(); }
            protected override void HalUnloadApi() { Hal(); }
            protected override int HalGetAddress(out long Address) { Address = 0; return Hal(); }
            protected override int HalGetCod(out uint Cod) { Cod = 0; return Hal(); }
            protected override int HalGetConnectable(out bool Connectable) { Connectable = false; return Hal(); }
            protected override int HalGetDiscoverable(out bool Discoverable) { Discoverable = false; return Hal(); }
            protected override int HalGetHciVersion(out byte Version, out ushort Revision) { Version = 0; Revision = 0; return Hal(); }
            protected override int HalGetLmpVersion(out byte Version, out ushort Subversion) { Version = 0; Subversion = 0; return Hal(); }
            protected override int HalGetManufacturer(out ushort Manu) { Manu = 0; return Hal(); }
            protected override int HalGetName(out string Name) { Name = ""; return Hal(); }
            protected override int HalSetCod(uint Cod) { return Hal(); }
            protected override int HalSetConnectable(bool Connectable) { return Hal(); }
            protected override int HalSetDiscoverable(bool Discoverable) { return Hal(); }
            protected override int HalSetName(string Name) { return Hal(); }
            protected override int HalTurnOn() { return Hal(); }
            protected override int HalTurnOff() { return Hal(); }
            protected override int HalGetSimplePairingMode(out bool Enabled) { Enabled = false; return Hal(); }
            protected override int HalSetSimplePairingMode(bool Enable) { return Hal(); }
            protected override int HalDiscoverClassic(byte Timeout) { return Hal(); }
            protected override int HalDiscoverBle(byte Timeout) { return Hal(); }
            protected override int HalTerminate() { return Hal(); }
            protected override int HalEnumPairedDevices(out long[] Devices) { Devices = null; return Hal(); }
            protected override int HalEnumConnectedDevices(out long[] Devices) { Devices = null; return Hal(); }
            protected override int HalEnumRemoteServices(long Address, Guid Uuid, out soldeTixService[] Services) { Services = null; return Hal(); }
            protected override int HalIsRemoteDeviceInRange(long Address, out bool InRange) { InRange = false; return Hal(); }
            protected override int HalRemoteDisconnect(long Address) { return Hal(); }
            protected override int HalGetRemoteAddressType(long Address, out soldeTixAddressType AddrType) { AddrType = 0; return Hal(); }
            protected override int HalGetRemoteCod(long Address, out uint Cod) { Cod = 0; return Hal(); }
            protected override int HalGetRemoteDeviceType(long Address, out soldeTixDeviceType DevType) { DevType = 0; return Hal(); }
            protected override int HalGetRemoteName(long Address, out string Name) { Name = ""; return Hal(); }
            protected override int HalGetRemotePaired(long Address, out bool Paired) { Paired = false; return Hal(); }
            protected override int HalGetRemoteConnectedStatus(long Address, out bool Connected) { Connected = false; return Hal(); }
            protected override int HalGetRemoteRssi(long Address, out sbyte Rssi) { Rssi = 0; return Hal(); }
            protected override int HalConfirmReply(long Address, bool Confirm) { return Hal(); }
            protected override int HalIoCapabilityReply(long Address, soldeTixMitmProtection Mitm, soldeTixIoCapability IoCapability, bool OobPresent) { return Hal(); }
            /// <summary>
            /// Records the address, the number and the decision, for example 7/123456/True, and
            /// reports success.
            /// </summary>
            protected override int HalNumericComparisonReply(long Address, uint Value, bool Confirm) { Reply = Address + "/" + Value + "/" + Confirm; return 0; }
            protected override int HalOobDataReply(long Address, soldeTixOobData OobData) { return Hal(); }
            protected override int HalPasskeyReply(long Address, uint Passkey) { return Hal(); }
            /// <summary>
            /// The address is formatted in decimal, so 0x1122 shows up as 4386.
            /// </summary>
            protected override int HalPinReply(long Address, string Pin) { Reply = Address + "/" + Pin; return 0; }
            protected override int HalProtectionLevelReply(long Address, soldeTixLeProtectionLevel Protection) { return Hal(); }
            protected override int HalRemotePair(long Address, soldeTixPairingMethod Method) { return Hal(); }
            protected override int HalRemoteUnpair(long Address, soldeTixPairingMethod Method) { return Hal(); }
            protected override int HalCreateConnection(soldeTixConnectionType ConnectionType, out wclCommunication.wclCustomConnection Connection) { Connection = null; return Hal(); }
            protected override int HalCreateComPort(long Address, Guid Service, out ushort Number) { Number = 0; return Hal(); }
            protected override int HalDestroyComPort(ushort Number) { return Hal(); }
            protected override int HalEnumComPorts(out wclVirtualComPort[] ComPorts) { ComPorts = null; return Hal(); }
            protected override int HalInstallDevice(long Address, Guid Service) { return Hal(); }
            protected override int HalUninstallDevice(long Address, Guid Service) { return Hal(); }
            protected override int HalSetLeScanParams(ushort Interval, ushort Window) { return Hal(); }
            protected override int HalGetLeScanParams(out ushort Interval, out ushort Window) { Interval = 0; Window = 0; return Hal(); }
            protected override int HalResetLeScanParams() { return Hal(); }
            protected override int HalSetLeAdvParams(ushort Interval) { return Hal(); }
            protected override int HalGetLeAdvParams(out ushort Interval) { Interval = 0; return Hal(); }
            protected override int HalResetLeAdvParams() { return Hal(); }
            /// <summary>
            /// The radio reports the BLED112 API; the pairing test depends on this when it sends a
            /// message tagged with a different API.
            /// </summary>
            protected override soldeTixApi HalGetApi() { return soldeTixApi.baBled112; }
            protected override string HalGetApiName() { return "Test"; }
            /// <summary>
            /// Reports the stack as available, yet a radio that was never opened still answers
            /// Available as false.
            /// </summary>
            protected override bool HalGetAvailable() { return true; }
            protected override bool HalGetPlugged() { return true; }
        }

        // A GATT server connection marked opened: Open needs Windows (its message receiver).
        private class TestGattServer : wclGattServerConnection
        {
            /// <summary>
            /// A connected client whose Hal calls all succeed.
            /// </summary>
            private class Client : wclGattServerClient
            {
                public Client(long Address, wclGattServerConnection Connection) : base(Address, Connection) { }
                protected override int HalDisconnect() { return 0; }
                protected override int HalGetMaxNotificationSize(out ushort Size) { Size = 0; return 0; }
                protected override int HalGetMaxPduSize(out ushort Size) { Size = 0; return 0; }
            }

            /// <summary>
            /// FActive is a private field of the base, set by reflection so the message handlers
            /// act as if Open had succeeded. The TestRadio underneath is never opened.
            /// </summary>
            public TestGattServer() : base(new TestRadio(new soldeTixManager()))
            {
                typeof(wclGattServerConnection).GetField("FActive", BindingFlags.Instance | BindingFlags.NonPublic)
                    .SetValue(this, true);
            }
            /// <summary>
            /// Exposes the server's protected message handler.
            /// </summary>
            public void Receive(wclMessage Message) { MessageReceived(Message); }
            protected override int HalInitialize() { return 0; }
            protected override int HalUninitialize() { return 0; }
            protected override int HalCreateService(wclGattUuid Uuid, out wclGattLocalService Service) { Service = null; return 0; }
            /// <summary>
            /// Makes a Client for the address of each client connection the server handles.
            /// </summary>
            protected override wclGattServerClient HalCreateClient(long Address) { return new Client(Address, this); }
        }

        [TestMethod]
        public void IBeaconFrameIsAppleManufacturerDataBigEndian()
        {
            soldeTixLeAdvertisementFrame[] F;
            // The arguments are TX power -59, the values 0x1234 and 0x5678, and the UUID.
            new soldeTixLeiBeaconAdvertisement(-59, 0x1234, 0x5678, Id).GetFrames(out F);

            Assert.AreEqual(1, F.Length);
            Assert.AreEqual((ushort)0x004C, F[0].CompanyId);
            Assert.AreEqual((byte)0xFF, F[0].DataType);
            // One manufacturer frame for company 0x004C, whose payload starts with 02 15.
            CollectionAssert.AreEqual(new byte[] { 0x02, 0x15 }, Slice(F[0].Data, 0, 2));
            CollectionAssert.AreEqual(IdBytes, Slice(F[0].Data, 2, 16));
            // After the UUID come 12 34 and 56 78 in big-endian order, then -59 as one two's
            // complement byte: 256 - 59 = 197 = 0xC5.
            CollectionAssert.AreEqual(new byte[] { 0x12, 0x34, 0x56, 0x78, 0xC5 }, Slice(F[0].Data, 18, 5));
        }

        [TestMethod]
        public void AltBeaconFrameCarriesTagCompanyAndReserved()
        {
            soldeTixLeAdvertisementFrame[] F;
            new soldeTixLeAltBeaconAdvertisement(-20, 1, 2, Id, 0x0118, 0x7F).GetFrames(out F);

            // The company passed as the fifth argument becomes CompanyId.
            Assert.AreEqual((ushort)0x0118, F[0].CompanyId);
            Assert.AreEqual(24, F[0].Data.Length);
            CollectionAssert.AreEqual(new byte[] { 0xBE, 0xAC }, Slice(F[0].Data, 0, 2));
            // The payload starts with BE AC, and the reserved value 0x7F is the last of its 24
            // bytes.
            Assert.AreEqual((byte)0x7F, F[0].Data[23]);
        }

        [TestMethod]
        public void TxRssiOutOfRangeIsRejected()
        {
            // A TX power of 21 is out of range, so the constructor throws instead of producing a
            // frame.
            Assert.ThrowsExactly<wclEInvalidArgument>(() => new soldeTixLeiBeaconAdvertisement(21, 1, 1, Id));
        }

        [TestMethod]
        public void EddystoneUidFramesListServiceAndUidData()
        {
            soldeTixLeAdvertisementFrame[] F;
            new soldeTixLeEddystoneUidBeaconAdvertisement(-10, Id).GetFrames(out F);

            // Two frames: first the complete 16-bit service list with AA FE, then service data
            // that repeats AA FE and adds frame type 0x00, TX power -10 as 0xF6, and the 16 bytes
            // of Id.
            Assert.AreEqual(2, F.Length);
            Assert.AreEqual((byte)0x03, F[0].DataType);
            CollectionAssert.AreEqual(new byte[] { 0xAA, 0xFE }, F[0].Data);
            Assert.AreEqual((byte)0x16, F[1].DataType);
            CollectionAssert.AreEqual(new byte[] { 0xAA, 0xFE, 0x00, 0xF6 }, Slice(F[1].Data, 0, 4));
            CollectionAssert.AreEqual(IdBytes, Slice(F[1].Data, 4, 16));
        }

        [TestMethod]
        public void EddystoneUrlEncodesSchemeAndDomain()
        {
            soldeTixLeAdvertisementFrame[] F;
            // TX power -4 becomes 0xFC.
            new soldeTixLeEddystoneUrlBeaconAdvertisement(-4, "https://www.example.com").GetFrames(out F);

            Assert.AreEqual(soldeTixLeAdDataTypes.Alias16BitUUIDCompleteList, F[0].DataType);
            CollectionAssert.AreEqual(new byte[] { 0xAA, 0xFE }, F[0].Data);
            Assert.AreEqual(soldeTixLeAdDataTypes.Alias16BitUUIDServiceData, F[1].DataType);
            CollectionAssert.AreEqual(new byte[] { 0xAA, 0xFE, 0x10, 0xFC, 0x01,
                (byte)'e', (byte)'x', (byte)'a', (byte)'m', (byte)'p', (byte)'l', (byte)'e', 0x00 }, F[1].Data);
        }

        [TestMethod]
        public void EddystoneUrlKeepsPathAndUnknownEnding()
        {
            soldeTixLeAdvertisementFrame[] F;
            new soldeTixLeEddystoneUrlBeaconAdvertisement(0, "http://example.com/ab").GetFrames(out F);
            CollectionAssert.AreEqual(new byte[] { 0xAA, 0xFE, 0x10, 0x00, 0x02,
                (byte)'e', (byte)'x', (byte)'a', (byte)'m', (byte)'p', (byte)'l', (byte)'e', 0x07, (byte)'a', (byte)'b' }, F[1].Data);

            new soldeTixLeEddystoneUrlBeaconAdvertisement(0, "https://abc.de").GetFrames(out F);
            CollectionAssert.AreEqual(new byte[] { 0xAA, 0xFE, 0x10, 0x00, 0x03,
                (byte)'a', (byte)'b', (byte)'c', (byte)'.', (byte)'d', (byte)'e' }, F[1].Data);
        }

        [TestMethod]
        public void EddystoneUrlRejectsShortUnknownSchemeAndLong()
        {
            // Rejected because nothing follows the scheme.
            Assert.ThrowsExactly<wclEInvalidArgument>(() => new soldeTixLeEddystoneUrlBeaconAdvertisement(0, "http://"));
            // Rejected because the scheme is neither an http nor an https form.
            Assert.ThrowsExactly<wclEInvalidArgument>(() => new soldeTixLeEddystoneUrlBeaconAdvertisement(0, "ftp://example.com"));
            // Rejected because the encoded URL is too long for the frame.
            Assert.ThrowsExactly<wclEInvalidArgument>(() =>
                new soldeTixLeEddystoneUrlBeaconAdvertisement(0, "http://abcdefghijklmnopq.com"));
        }

        [TestMethod]
        public void ServiceFramesAreLittleEndianAnd128BitBigEndian()
        {
            soldeTixLeAdvertisementFrame[] F;
            new soldeTixLe32ServiceAdvertisement(0x11223344).GetFrames(out F);
            // 32-bit services use type 0x05 and little-endian bytes: 0x11223344 becomes 44 33 22
            // 11.
            Assert.AreEqual((byte)0x05, F[0].DataType);
            CollectionAssert.AreEqual(new byte[] { 0x44, 0x33, 0x22, 0x11 }, F[0].Data);

            new soldeTixLe128ServiceAdvertisement(Id).GetFrames(out F);
            // 128-bit services use type 0x07 and carry the Id bytes in text order.
            Assert.AreEqual((byte)0x07, F[0].DataType);
            CollectionAssert.AreEqual(IdBytes, F[0].Data);

            new soldeTixLe16ServiceDataAdvertisement(0x180F, new byte[] { 0x64 }).GetFrames(out F);
            Assert.AreEqual((byte)0x16, F[0].DataType);
            // Service data uses type 0x16: the 16-bit UUID 0x180F little endian as 0F 18, followed
            // by the data byte 0x64.
            CollectionAssert.AreEqual(new byte[] { 0x0F, 0x18, 0x64 }, F[0].Data);
        }

        [TestMethod]
        public void ServiceDataLongerThan27BytesIsRejected()
        {
            // 28 data bytes is one more than allowed.
            Assert.ThrowsExactly<wclEInvalidArgument>(() => new soldeTixLe16ServiceDataAdvertisement(1, new byte[28]));
        }

        [TestMethod]
        public void RawAdvertisementSplitsFramesAndManufacturerCompany()
        {
            soldeTixLeAdvertisementFrame[] F;
            // Each structure is a length byte, which counts the type, followed by the type. 05 FF
            // covers FF 4C 00 01 02: the value bytes 4C 00 give company 0x004C little endian and
            // 01 02 is the data. Then 03 16 AA FE is service data.
            new soldeTixLeRawAdvertisement(new byte[] { 0x05, 0xFF, 0x4C, 0x00, 0x01, 0x02, 0x03, 0x16, 0xAA, 0xFE })
                .GetFrames(out F);

            // The two structures become two frames, and only the manufacturer frame gets a
            // company.
            Assert.AreEqual(2, F.Length);
            Assert.AreEqual((ushort)0x004C, F[0].CompanyId);
            CollectionAssert.AreEqual(new byte[] { 0x01, 0x02 }, F[0].Data);
            Assert.AreEqual((byte)0x16, F[1].DataType);
            Assert.AreEqual((ushort)0, F[1].CompanyId);
            CollectionAssert.AreEqual(new byte[] { 0xAA, 0xFE }, F[1].Data);
        }

        [TestMethod]
        public void RawAdvertisementRejectsFlagsAndOverlongLength()
        {
            // A flags structure (type 1) cannot be set in raw data.
            Assert.ThrowsExactly<wclEInvalidArgument>(() => new soldeTixLeRawAdvertisement(new byte[] { 0x02, 0x01, 0x06 }));
            // The length byte says 5, but only 2 bytes follow it.
            Assert.ThrowsExactly<wclEInvalidArgument>(() => new soldeTixLeRawAdvertisement(new byte[] { 0x05, 0xFF, 0x01 }));
        }

        [TestMethod]
        public void CustomAdvertisementRejectsReservedTypes()
        {
            // Type 0x09, the complete local name, is refused as a custom type.
            Assert.ThrowsExactly<wclEInvalidArgument>(() => new soldeTixLeCustomAdvertisement(0x09, new byte[] { 1 }));
        }

        [TestMethod]
        public void GattClientChecksBeforeRadio()
        {
            wclGattClient Client = new wclGattClient();
            // A null argument gets 0x00010000.
            Assert.AreEqual(0x00010000, Client.Connect(null));

            wclGattService[] Services;
            // Without a connection, ReadServices gets 0x00030005 and the out array stays null;
            // Disconnect gives the same code.
            Assert.AreEqual(0x00030005, Client.ReadServices(wclGattOperationFlag.goNone, out Services));
            Assert.IsNull(Services);
            Assert.AreEqual(0x00030005, Client.Disconnect());
        }

        [TestMethod]
        public void GattClientIgnoresAChangedValueWhileNotConnected()
        {
            Type Client = typeof(wclHelpers).Assembly.GetType("soldeTix.wclBled112+wclBled112GattClientConnection");
            // A BLED112 GATT client created without its constructor, with only its radio field
            // set.
            object C = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(Client);
            typeof(wclGattClientConnection).GetField("FRadio", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(C, new TestRadio(new soldeTixManager()));
            // The test passes if a changed-value message that arrives while the client is not
            // connected is handled without throwing.
            Client.GetMethod("MessageReceived", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(C,
                new object[] { new soldeTixLeCharacteristicChangedMessage(soldeTixApi.baBled112, 0x10, new byte[] { 1 }) });
        }

        [TestMethod]
        public void RfCommServerAndBeaconWatcherChecksBeforeRadio()
        {
            wclRfCommServer Server = new wclRfCommServer();
            // A new RFCOMM server defaults to the serial port service class.
            Assert.AreEqual(wclUUIDs.SerialPortServiceClass_UUID, Server.Service);
            // A null argument gets 0x00010000, and closing a server that never listened gets
            // 0x00030005.
            Assert.AreEqual(0x00010000, Server.Listen(null));
            Assert.AreEqual(0x00030005, Server.Close());

            soldeTixLeBeaconWatcher Watcher = new soldeTixLeBeaconWatcher();
            Assert.AreEqual(0x00010000, Watcher.Start(null));
            // A watcher refuses a null argument to Start, and stopping a watcher that never
            // started gets 0x00051032.
            Assert.AreEqual(0x00051032, Watcher.Stop());
        }

        [TestMethod]
        public void OobDataValuesMustBe16Bytes()
        {
            soldeTixOobData Data = new soldeTixOobData();
            // The setters throw wclEBluetooth for a 15-byte array and for null.
            Assert.ThrowsExactly<wclEBluetooth>(() => Data.C = new byte[15]);
            Assert.ThrowsExactly<wclEBluetooth>(() => Data.R = null);
        }

        [TestMethod]
        public void RadioNotOpenedAnswersWithoutReachingTheStack()
        {
            TestRadio Radio = new TestRadio(new soldeTixManager());
            long Address;
            wclCommunication.wclCustomConnection Connection;

            // While the radio is not open, every call gets 0x00050009.
            Assert.AreEqual(0x00050009, Radio.GetAddress(out Address));
            Assert.AreEqual(0x00050009, Radio.CreateConnection(soldeTixConnectionType.ctGattClient, out Connection));
            Assert.AreEqual(0x00050009, Radio.Close());
            Assert.IsNull(Connection);
            // Available is false even though HalGetAvailable answers true, because the radio is
            // not open.
            Assert.IsFalse(Radio.Available);
            // None of the counted Hal methods ran.
            Assert.AreEqual(0, Radio.HalCalls);
        }

        [TestMethod]
        public void RadioAnswersPairingRequestsFromItsAndTheManagersEvents()
        {
            soldeTixManager Manager = new soldeTixManager();
            TestRadio Radio = new TestRadio(Manager);
            // The PIN comes from the radio's own event, and the numeric comparison answer comes
            // from the manager's event; both handlers are reached through the messages below.
            Radio.OnPinRequest += (object S, soldeTixRadio R, long A, out string Pin) => Pin = "0042";
            Manager.OnNumericComparison += (object S, soldeTixRadio R, long A, uint N, out bool Confirm) => Confirm = N == 123456;

            Radio.Receive(new soldeTixPinRequestMessage(soldeTixApi.baBled112, 0x1122));
            // Address 0x1122 is 4386 in decimal, so HalPinReply received the handler's PIN for
            // that address.
            Assert.AreEqual("4386/0042", Radio.Reply);

            Radio.Receive(new soldeTixNumericComparisonMessage(soldeTixApi.baBled112, 7, 123456));
            // 123456 passes the handler's check, so Confirm is true.
            Assert.AreEqual("7/123456/True", Radio.Reply);

            Radio.Receive(new soldeTixPinRequestMessage(soldeTixApi.baMicrosoft, 9));
            // A PIN request tagged with another API gets no reply from this radio, so Reply keeps
            // the previous text.
            Assert.AreEqual("7/123456/True", Radio.Reply);
        }

        [TestMethod]
        public void GattServerReportsTheClientWhoseMaxPduSizeChanged()
        {
            TestGattServer Server = new TestGattServer();
            wclGattServerClient Changed = null;
            // Records the client the event reports.
            Server.OnMaxPduSizeChanged += (S, C) => Changed = C;

            // The connected message comes first so the server has a client at address 5 when the
            // size change for address 5 arrives.
            Server.Receive(new soldeTixLeGattServerClientConnectedMessage(soldeTixApi.baBled112, 5, null));
            Server.Receive(new soldeTixLeMaxPduSizeChangedMessage(soldeTixApi.baBled112, 5));
            // The reported client is the one created for address 5.
            Assert.AreEqual(5L, Changed.Address);
        }

        [TestMethod]
        public void GattServerClosedByTheRadioTellsItsOwner()
        {
            TestGattServer Server = new TestGattServer();
            bool Closed = false;
            // The handler reads Active, so Closed is true only if the server is already inactive
            // when OnClosed is raised.
            Server.OnClosed += (S, E) => Closed = !Server.Active;

            // The radio-unavailable message alone closes the server; Close is never called.
            Server.Receive(new soldeTixRadioUnavailableMessage(soldeTixApi.baBled112, 0x0005000B));
            Assert.IsTrue(Closed);
        }
    }
}
