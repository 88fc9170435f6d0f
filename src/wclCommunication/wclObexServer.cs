namespace wclCommunication
{
    using System;
    using System.IO;

    // -----------------------------------------------------------------------------
    // wclCustomObexServer class
    // -----------------------------------------------------------------------------
    // Base for all OBEX servers
    // -----------------------------------------------------------------------------

    /// <summary>
    /// Base class for all OBEX server objects
    /// </summary>
    /// <remarks>
    /// <c>wclCustomObexServer</c> is an OBEX server processor working on a server client data connection.
    /// It answers the CONNECT, DISCONNECT, GET and ABORT requests of an OBEX client; other requests are
    /// answered with "Not Implemented". Descendants get the requests through <see cref="DoConnect">DoConnect</see>
    /// and <see cref="DoGetRequest">DoGetRequest</see>.
    /// </remarks>
    public abstract class wclCustomObexServer : wclCustomServerClientDataProcessor
    {
        // The largest OBEX packet the server accepts (told to the client in the CONNECT answer).
        private const UInt16 WCL_OBEX_SERVER_MAX_PACKET = 0xFFFF;
        // The smallest OBEX packet every OBEX side must accept: used until the client tells its own.
        private const UInt16 WCL_OBEX_MIN_PACKET = 255;
        // The connection id given to a client that connects to a target.
        private const UInt32 WCL_OBEX_SERVER_CONNECTION_ID = 1;

        private byte[] FBuffer;
        private UInt32 FConnectionId;
        private UInt16 FMaxSize;
        private Stream FStream;
        private Boolean FFirstPacket;

        private void CloseStream()
        {
            if (this.FStream != null)
            {
                this.FStream.Close();
                this.FStream = null;
            }
        }

        private void SendResponse(byte Code)
        {
            byte[] Buff = new byte[3];
            wclObex.AddPacketId((byte)(Code | wclObex.RESP_FINAL_BIT), 3, ref Buff);
            this.Write(Buff);
        }

        private void ProcessConnect(byte[] Packet)
        {
            UInt16 Size = (UInt16)Packet.Length;
            if (Size < 7)
            {
                this.SendResponse(wclObex.RESP_BAD_REQUEST);
                return;
            }

            this.FMaxSize = (UInt16)((Packet[5] << 8) | Packet[6]);
            if (this.FMaxSize < WCL_OBEX_MIN_PACKET) this.FMaxSize = WCL_OBEX_MIN_PACKET;

            Guid Target = wclObex.GetTarget(ref Packet, Size, 7);
            Guid Who = wclObex.GetWho(ref Packet, Size, 7);
            String Description = wclObex.GetDescription(ref Packet, Size, 7);

            if (Target != Guid.Empty) this.FConnectionId = WCL_OBEX_SERVER_CONNECTION_ID;
            else this.FConnectionId = 0;

            this.DoConnect(Target, Who, Description);

            // The answer names the connection and, as WHO, the target the client connected to.
            UInt16 RespSize = 7;
            if (this.FConnectionId != 0) RespSize = (UInt16)(RespSize + 5);
            if (Target != Guid.Empty) RespSize = (UInt16)(RespSize + 19);
            byte[] Buff = new byte[RespSize];

            wclObex.AddPacketId(wclObex.RESP_OK | wclObex.RESP_FINAL_BIT, RespSize, ref Buff);
            Buff[3] = wclObex.VERSION;
            Buff[4] = 0;
            Buff[5] = (byte)(WCL_OBEX_SERVER_MAX_PACKET >> 8);
            Buff[6] = (byte)(WCL_OBEX_SERVER_MAX_PACKET & 0xFF);
            UInt16 Pos = 7;
            wclObex.AddConnectionId(this.FConnectionId, ref Buff, ref Pos);
            wclObex.AddWho(Target, ref Buff, ref Pos);

            this.Write(Buff);
        }

        private void ProcessDisconnect()
        {
            this.CloseStream();
            this.FConnectionId = 0;
            this.SendResponse(wclObex.RESP_OK);
        }

        private void ProcessAbort()
        {
            this.CloseStream();
            this.SendResponse(wclObex.RESP_OK);
        }

        private void ProcessGet(byte[] Packet)
        {
            // The first GET packet of an operation names the object; the next ones ask for its other parts.
            if (this.FStream == null)
            {
                UInt16 Size = (UInt16)Packet.Length;
                String Name = wclObex.GetName(ref Packet, Size, 3);
                String Mime = wclObex.GetType(ref Packet, Size, 3);

                wclObexServerOperationResult Result;
                Stream Stream;
                this.DoGetRequest(Name, Mime, out Result, out Stream);

                if (Result != wclObexServerOperationResult.orSuccess)
                {
                    if (Stream != null) Stream.Close();

                    switch (Result)
                    {
                        case wclObexServerOperationResult.orForbidden:
                            this.SendResponse(wclObex.RESP_FORBIDDEN);
                            break;
                        case wclObexServerOperationResult.orUnsupportedType:
                            this.SendResponse(wclObex.RESP_UNSUPPORTED_MEDIA_TYPE);
                            break;
                        default:
                            this.SendResponse(wclObex.RESP_NOT_FOUND);
                            break;
                    }
                    return;
                }

                // Success without a stream sends an empty object.
                if (Stream == null) Stream = new MemoryStream();
                this.FStream = Stream;
                this.FStream.Position = 0;
                this.FFirstPacket = true;
            }

            this.SendGetPacket();
        }

        private void SendGetPacket()
        {
            UInt32 Length = (UInt32)this.FStream.Length;

            // The first packet tells the object length.
            UInt16 Size = 6;
            if (this.FFirstPacket && (Length > 0)) Size = (UInt16)(Size + 5);

            UInt16 BodySize = (UInt16)(this.FMaxSize - Size);
            Boolean Completed;
            if (this.FStream.Length - this.FStream.Position <= BodySize)
            {
                BodySize = (UInt16)(this.FStream.Length - this.FStream.Position);
                Completed = true;
            }
            else Completed = false;

            Size = (UInt16)(Size + BodySize);
            byte[] Buff = new byte[Size];

            if (Completed) wclObex.AddPacketId(wclObex.RESP_OK | wclObex.RESP_FINAL_BIT, Size, ref Buff);
            else wclObex.AddPacketId(wclObex.RESP_CONTINUE | wclObex.RESP_FINAL_BIT, Size, ref Buff);

            UInt16 Pos = 3;
            if (this.FFirstPacket) wclObex.AddLength(Length, ref Buff, ref Pos);
            this.FFirstPacket = false;

            if (Completed) Buff[Pos] = wclObex.HDR_BODY_END;
            else Buff[Pos] = wclObex.HDR_BODY;
            Buff[Pos + 1] = (byte)((BodySize + 3) >> 8);
            Buff[Pos + 2] = (byte)((BodySize + 3) & 0xFF);
            Pos = (UInt16)(Pos + 3);

            this.FStream.Read(Buff, Pos, BodySize);

            int Error = this.Write(Buff);
            if (Completed || (Error != 0)) this.CloseStream();
        }

        private void ProcessRequest(byte[] Packet)
        {
            switch (Packet[0])
            {
                case wclObex.REQ_CONNECT:
                    this.ProcessConnect(Packet);
                    break;

                case wclObex.REQ_DISCONNECT:
                    this.ProcessDisconnect();
                    break;

                case wclObex.REQ_GET:
                case wclObex.REQ_GET | wclObex.REQ_FINAL_BIT:
                    this.ProcessGet(Packet);
                    break;

                case wclObex.REQ_ABORT:
                    this.ProcessAbort();
                    break;

                default:
                    this.SendResponse(wclObex.RESP_NOT_IMPLEMENTED);
                    break;
            }
        }

        /// <summary>
        /// Collects the received data and answers each complete OBEX request.
        /// </summary>
        /// <param name="Data">The data received from the client.</param>
        protected override void ProcessData(byte[] Data)
        {
            if ((Data == null) || (Data.Length == 0)) return;

            if (this.FBuffer == null) this.FBuffer = Data;
            else
            {
                byte[] NewBuffer = new byte[this.FBuffer.Length + Data.Length];
                Array.Copy(this.FBuffer, NewBuffer, this.FBuffer.Length);
                Array.Copy(Data, 0, NewBuffer, this.FBuffer.Length, Data.Length);
                this.FBuffer = NewBuffer;
            }

            while ((this.FBuffer != null) && (this.FBuffer.Length >= 3))
            {
                int PktSize = (this.FBuffer[1] << 8) | this.FBuffer[2];
                if (PktSize < 3)
                {
                    // Not an OBEX packet: nothing in the buffer can be read any more.
                    this.FBuffer = null;
                    break;
                }
                if (PktSize > this.FBuffer.Length) break;

                byte[] Packet = new byte[PktSize];
                Array.Copy(this.FBuffer, Packet, PktSize);
                if (PktSize == this.FBuffer.Length) this.FBuffer = null;
                else
                {
                    byte[] NewBuffer = new byte[this.FBuffer.Length - PktSize];
                    Array.Copy(this.FBuffer, PktSize, NewBuffer, 0, NewBuffer.Length);
                    this.FBuffer = NewBuffer;
                }

                this.ProcessRequest(Packet);
            }
        }

        /// <summary>
        /// Frees the running operation and unlinks the server from the connection.
        /// </summary>
        protected override void Free()
        {
            this.CloseStream();
            this.FBuffer = null;
            this.FConnectionId = 0;

            base.Free();
        }

        /// <summary>
        /// Called when a client connects to the OBEX server.
        /// </summary>
        /// <param name="Target">The target UUID of the client (empty if none).</param>
        /// <param name="Who">The WHO UUID of the client (empty if none).</param>
        /// <param name="Description">The description the client sent.</param>
        protected virtual void DoConnect(Guid Target, Guid Who, String Description) { }

        /// <summary>
        /// Called when a client asks for an object.
        /// </summary>
        /// <remarks>
        /// The default answer is "Not Found" with no stream. Descendants set <c>Result</c> to
        /// <c>orSuccess</c> and <c>Stream</c> to the object to send it; the server closes the stream when sent.
        /// </remarks>
        /// <param name="Name">The object name (may be empty).</param>
        /// <param name="Mime">The object type (may be empty).</param>
        /// <param name="Result">The answer.</param>
        /// <param name="Stream">The stream holding the object.</param>
        protected virtual void DoGetRequest(String Name, String Mime, out wclObexServerOperationResult Result, out Stream Stream)
        {
            Result = wclObexServerOperationResult.orNotFound;
            Stream = null;
        }

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="Connection">Connection that will be used by the server.</param>
        public wclCustomObexServer(wclServerClientDataConnection Connection) : base(Connection)
        {
            this.FBuffer = null;
            this.FConnectionId = 0;
            this.FMaxSize = WCL_OBEX_MIN_PACKET;
            this.FStream = null;
            this.FFirstPacket = false;
        }
    }
}
