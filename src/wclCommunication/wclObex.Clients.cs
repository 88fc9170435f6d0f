namespace wclCommunication
{
    using System;
    using System.IO;
    using System.Xml;
    using System.Collections.Generic;

    using System.Xml.Serialization;
    using wclCommon;

    // -----------------------------------------------------------------------------
    // wclCustomObexClient class
    // -----------------------------------------------------------------------------
    // Base for all OBEX clients
    // -----------------------------------------------------------------------------

    /// <summary>
    /// Base class for all OBEX client objects
    /// </summary>
    /// <remarks>
    /// <c>wclCustomObexClient</c> is used as base for all OBEX client objects.<br />
    /// You cannot create instance of this class directly. Instead, 
    /// you should use descendants of this class, two of them are 
    /// included to the wcl library: <see cref="wclObexOppClient">wclObexOppClient</see> and <see cref="wclObexFtpClient">wclObexFtpClient</see>.<br /><br />
    /// THIS IS NON-VISUAL COMPONENT.
    /// </remarks>
    public abstract class wclCustomObexClient : wclCustomClientDataProcessor
    {
        /// <summary>
        /// On connect event handler
        /// </summary>
        /// <remarks>
        /// Owner should set this event handler to its own event handler.<br />
        /// Owner event handler should implement <see cref="wclObexOperationResultEvent">wclObexOperationResultEvent</see> type.
        /// </remarks>
		public event wclObexOperationResultEvent OnConnect;
        /// <summary>
        /// On disconnect event handler
        /// </summary>
        /// <remarks>
        /// Owner should set this event handler to its own event handler.<br />
        /// Owner event handler should implement <see cref="wclObexOperationResultEvent">wclObexOperationResultEvent</see> type.
        /// </remarks>
        public event wclObexOperationResultEvent OnDisconnect;
        /// <summary>
        /// On progress event handler
        /// </summary>
        /// <remarks>
        /// Owner should set this event handler to its own event handler.<br />
        /// Owner event handler should implement <see cref="wclObexOperationProgressEvent">wclObexOperationProgressEvent</see> type.
        /// </remarks>
        public event wclObexOperationProgressEvent OnProgress;

        private bool FAbort;
        private string FAbortDescription;
        private byte[] FBuffer;
        private uint FBufferSize;
        private bool FConnected;
        private uint FConnectionId;
        private string FDescription;
        private ushort FMaxSize;
        private byte FPrevRequest;
        private byte FRequest;
        private uint FSize;
        private Stream FStream;

        // Error codes (OBEX answers map to 0x00031003..0x0003102C in wclObex.DecodeError).
        protected const Int32 WCL_E_SUCCESS = 0x00000000;
        private const Int32 WCL_E_OBEX_NOT_CONNECTED = 0x00031000;
        private const Int32 WCL_E_OBEX_ALREADY_CONNECTED = 0x00031001;
        protected const Int32 WCL_E_OBEX_OPERATION_IN_PROGRESS = 0x00031002;
        private const Int32 WCL_E_OBEX_NO_OPERATION = 0x00031028;
        private const Int32 WCL_E_OBEX_ABORTED = 0x00031029;
        private const Int32 WCL_E_OBEX_NO_DATA = 0x0003102A;
        private const Int32 WCL_E_OBEX_INTERNAL_ERROR = 0x0003102B;
        private const Int32 WCL_E_UNEXPECTED_DATA = 0x0003102F;

        private void InitParameters()
        {
            if (FBuffer != null)
                FBuffer = null;
            this.FAbort = false;
            this.FAbortDescription = "";
            this.FBufferSize = 0;
            this.FConnected = false;
            this.FConnectionId = 0;
            this.FDescription = "";
            this.FMaxSize = 0;
            this.FPrevRequest = (byte)OBEX_Requests.OBEX_NONE;
            this.FRequest = (byte)OBEX_Requests.OBEX_NONE;
            this.FSize = 0;
            this.FStream = null;
        }

        private int ExecuteAbort()
        {
            ushort Size = 3;
            if (this.FConnectionId != 0) Size = (ushort)(Size + 5);
            if (this.FAbortDescription != "") Size = (ushort)(Size + this.FAbortDescription.Length * 2 + 5);
            byte[] buff = new byte[Size];

            wclObex.AddPacketId((byte)OBEX_Requests.OBEX_ABORT, Size, ref buff);
            ushort pos = 3;
            wclObex.AddConnectionId(FConnectionId, ref buff, ref pos);
            wclObex.AddDescription(FAbortDescription, ref buff, ref pos);

            FPrevRequest = FRequest;
            this.FRequest = (byte)OBEX_Requests.OBEX_ABORT;

            int Res = this.Write(buff);
            if (Res != 0)
            {
                this.FRequest = this.FPrevRequest;
                this.FPrevRequest = (byte)OBEX_Requests.OBEX_NONE;
            }

            FAbort = false;
            this.FAbortDescription = "";

            return Res;
        }

        private void ProcessAbort(ref byte[] Buffer)
        {
            this.FRequest = (byte)OBEX_Requests.OBEX_NONE;

            ushort Size = (ushort)(Buffer[1] * 256 + Buffer[2]);

            string Description = wclObex.GetDescription(ref Buffer, Size, 3);
            Stream s;
            switch (this.FPrevRequest)
            {
                case (byte)OBEX_Requests.OBEX_PUT:
                    s = this.FStream;
                    this.FStream = null;
                    this.DoPutComplete(WCL_E_OBEX_ABORTED, Description, s);
                    break;

                case (byte)OBEX_Requests.OBEX_GET:
                    s = this.FStream;
                    this.FStream = null;
                    this.FSize = 0;
                    this.FDescription = "";
                    this.DoGetComplete(WCL_E_OBEX_ABORTED, Description, s);
                    break;

                case (byte)OBEX_Requests.OBEX_SETPATH:
                    this.DoSetPathComplete(WCL_E_OBEX_ABORTED, Description);
                    break;
            }

            this.FPrevRequest = (byte)OBEX_Requests.OBEX_NONE;
        }

        private void ProcessConnect(ref byte[] Buffer)
        {
            this.FRequest = (byte)OBEX_Requests.OBEX_NONE;

            byte RespCode = (byte)(Buffer[0] & 0x7F);
            ushort Size = (ushort)(Buffer[1] * 256 + Buffer[2]);
            string Description = wclObex.GetDescription(ref Buffer, Size, 7);

            int Error;
            if (RespCode == 0x20)
            {
                this.FMaxSize = (ushort)(Buffer[5] * 256 + Buffer[6]);
                this.FConnectionId = wclObex.GetConnectionId(ref Buffer, Size, 7);
                this.FConnected = true;

                Error = wclErrors.WCL_E_SUCCESS;
            }
            else Error = wclObex.DecodeError(RespCode);

            this.DoConnect(Error, Description);
        }

        private void ProcessDisconnect(ref byte[] Buffer)
        {
            this.FRequest = (byte)OBEX_Requests.OBEX_NONE;

            byte RespCode = (byte)(Buffer[0] & 0x7F);
            ushort Size = (ushort)(Buffer[1] * 256 + Buffer[2]);

            string Description = wclObex.GetDescription(ref Buffer, Size, 3);

            int Error;
            if (RespCode == 0x20)
            {
                InitParameters();

                Error = wclErrors.WCL_E_SUCCESS;
            }
            else Error = WCL_E_UNEXPECTED_DATA;

            DoDisconnect(Error, Description);
        }

        private void ProcessGet(ref byte[] Buffer)
        {
            byte AnswerCode = (byte)(Buffer[0] & 0x7F);
            ushort Size = (ushort)(Buffer[1] * 256 + Buffer[2]);

            if (this.FSize == 0) this.DoProgress((uint)this.FStream.Length, (uint)this.FStream.Position);
            else this.DoProgress(this.FSize, (uint)this.FStream.Position);

            if ((AnswerCode == (byte)OBEX_Response.OBEX_OK) || (AnswerCode == (byte)OBEX_Response.OBEX_OK_FINAL_BIT))
            {
                if (this.FSize == 0) this.FSize = wclObex.GetLength(ref Buffer, Size, 3);
                if (this.FDescription == "") this.FDescription = wclObex.GetDescription(ref Buffer, Size, 3);

                bool Malformed = false;
                ushort Pos = 3;
                while (Pos < Size)
                {
                    byte t = Buffer[Pos];
                    if ((t == (byte)OBEX_TagValues.OBEX_BODY) || (t == (byte)OBEX_TagValues.OBEX_END_OF_BODY))
                    {
                        Pos++;
                        if (Pos + 2 > Size)
                        {
                            Malformed = true;
                            break;
                        }
                        int HdrLen = Buffer[Pos] * 256 + Buffer[Pos + 1];
                        if ((HdrLen < 3) || (Pos - 1 + HdrLen > Size))
                        {
                            Malformed = true;
                            break;
                        }
                        ushort Len = (ushort)(HdrLen - 3);
                        Pos += 2;
                        this.FStream.Write(Buffer, Pos, Len);
                        break;
                    }

                    wclObex.IncPos(ref Buffer, ref Pos);
                }

                if (Malformed)
                {
                    System.IO.Stream Stream;
                    this.FRequest = (byte)OBEX_Requests.OBEX_NONE;
                    string Description = this.FDescription;
                    Stream = this.FStream;
                    this.FStream = null;
                    this.FSize = 0;
                    this.FDescription = "";
                    this.DoGetComplete(WCL_E_UNEXPECTED_DATA, Description, Stream);
                    return;
                }

                if (AnswerCode == (byte)OBEX_Response.OBEX_OK)
                {
                    if (this.FAbort)
                    {
                        int Error = this.ExecuteAbort();
                        if (Error != wclErrors.WCL_E_SUCCESS)
                        {
                            System.IO.Stream Stream;
                            this.FRequest = (byte)OBEX_Requests.OBEX_NONE;
                            Stream = this.FStream;
                            this.FStream = null;
                            this.FDescription = "";
                            this.FSize = 0;
                            this.DoGetComplete(Error, "", Stream);
                        }
                    }
                    else
                    {
                        Size = 3;
                        if (this.FConnectionId != 0) Size = (ushort)(Size + 5);
                        byte[] Buff = new byte[Size];

                        wclObex.AddPacketId((byte)OBEX_Requests.OBEX_GET, Size, ref Buff);
                        Pos = 3;
                        wclObex.AddConnectionId(this.FConnectionId, ref Buff, ref Pos);

                        int Error = this.Write(Buff);
                        if (Error != wclErrors.WCL_E_SUCCESS)
                        {
                            System.IO.Stream Stream;
                            this.FRequest = (byte)OBEX_Requests.OBEX_NONE;
                            Stream = this.FStream;
                            this.FStream = null;
                            this.FDescription = "";
                            this.FSize = 0;
                            this.DoGetComplete(Error, "", Stream);
                        }
                    }
                }
            }

            if (AnswerCode != (byte)OBEX_Response.OBEX_OK)
            {
                System.IO.Stream Stream;
                this.FRequest = (byte)OBEX_Requests.OBEX_NONE;
                string Description = wclObex.GetDescription(ref Buffer, Size, 3);
                if (Description == "") Description = this.FDescription;
                Stream = this.FStream;
                this.FStream = null;
                this.FSize = 0;
                this.FDescription = "";
                int Error = wclObex.DecodeError(AnswerCode);
                this.DoGetComplete(Error, Description, Stream);
            }
        }

        private void ProcessPut(ref byte[] Buffer)
        {
            byte RespCode = (byte)(Buffer[0] & 0x7F);

            if ((this.FStream != null) && (this.FStream.Length > 0))
                this.DoProgress((uint)this.FStream.Length, (uint)this.FStream.Position);

            if (RespCode == (byte)OBEX_Response.OBEX_OK)
            {
                if (this.FAbort)
                {
                    int Error = this.ExecuteAbort();
                    if (Error != wclErrors.WCL_E_SUCCESS)
                    {
                        System.IO.Stream Stream;
                        this.FRequest = (byte)OBEX_Requests.OBEX_NONE;
                        Stream = this.FStream;
                        this.FStream = null;
                        this.DoPutComplete(Error, "", Stream);
                        return;
                    }
                }
                else
                {
                    ushort Size = 6;
                    if (this.FConnectionId != 0) Size = (ushort)(Size + 5);
                    ushort BodySize = (ushort)(this.FMaxSize - Size);
                    bool Completed;
                    if (this.FStream.Length - this.FStream.Position < BodySize)
                    {
                        BodySize = (ushort)(this.FStream.Length - this.FStream.Position);
                        Completed = true;
                    }
                    else Completed = false;

                    Size = (ushort)(Size + BodySize);
                    byte[] Buff = new byte[Size];

                    wclObex.AddPacketId((byte)OBEX_Requests.OBEX_PUT, Size, ref Buff);
                    if (Completed) Buff[0] = (byte)(Buff[0] | 0x80);

                    ushort Pos = 3;
                    wclObex.AddConnectionId(this.FConnectionId, ref Buff, ref Pos);

                    if (Completed) Buff[Pos] = (byte)OBEX_TagValues.OBEX_END_OF_BODY;
                    else Buff[Pos] = (byte)OBEX_TagValues.OBEX_BODY;
                    Buff[Pos + 1] = wclHelpers.HiByte((ushort)(BodySize + 3));
                    Buff[Pos + 2] = wclHelpers.LoByte((ushort)(BodySize + 3));
                    Pos = (ushort)(Pos + 3);

                    this.FStream.Read(Buff, Pos, BodySize);

                    int Error = this.Write(Buff);
                    if (Error != wclErrors.WCL_E_SUCCESS)
                    {
                        System.IO.Stream Stream;
                        this.FRequest = (byte)OBEX_Requests.OBEX_NONE;
                        Stream = this.FStream;
                        this.FStream = null;
                        this.DoPutComplete(Error, "", Stream);
                        return;
                    }
                }
            }
            else
            {
                System.IO.Stream Stream;
                this.FRequest = (byte)OBEX_Requests.OBEX_NONE;
                ushort Size = (ushort)(Buffer[1] * 256 + Buffer[2]);
                string Description = wclObex.GetDescription(ref Buffer, Size, 3);
                Stream = this.FStream;
                this.FStream = null;
                int Error = wclObex.DecodeError(RespCode);
                this.DoPutComplete(Error, Description, Stream);
            }
        }

        private void ProcessSetPath(ref byte[] Buffer)
        {
            this.FRequest = (byte)OBEX_Requests.OBEX_NONE;

            byte RespCode = (byte)(Buffer[0] & 0x7F);
            ushort Size = (ushort)(Buffer[1] * 256 + Buffer[2]);
            string Description = wclObex.GetDescription(ref Buffer, Size, 3);

            this.DoSetPathComplete(wclObex.DecodeError(RespCode), Description);
        }

        protected override void ProcessData(byte[] Data)
        {
            if ((Data != null) && (Data.Length > 0))
            {
                uint NewSize = (uint)(this.FBufferSize + Data.Length);
                byte[] NewBuffer = new byte[NewSize];
                if (this.FBuffer != null)
                {
                    System.Array.Copy(this.FBuffer, NewBuffer, this.FBufferSize);
                    this.FBuffer = null;
                }
                System.Array.Copy(Data, 0, NewBuffer, this.FBufferSize, Data.Length);
                this.FBuffer = NewBuffer;
                this.FBufferSize = NewSize;
            }

            while (this.FBufferSize >= 3)
            {
                ushort PktSize = (ushort)(this.FBuffer[1] * 256);
                PktSize = (ushort)(PktSize + this.FBuffer[2]);
                if (PktSize < 3)
                {
                    this.FBuffer = null;
                    this.FBufferSize = 0;
                    break;
                }
                if (PktSize <= this.FBufferSize)
                {
                    this.ProcessResponse(ref this.FBuffer);

                    if ((this.FBufferSize == 0) && (this.FBuffer == null)) break;

                    uint NewSize = (uint)(this.FBufferSize - PktSize);
                    if (NewSize == 0)
                    {
                        this.FBuffer = null;
                        this.FBufferSize = 0;
                    }
                    else
                    {
                        byte[] NewBuffer = new byte[NewSize];
                        Array.Copy(this.FBuffer, PktSize, NewBuffer, 0, NewSize);
                        this.FBuffer = null;
                        this.FBuffer = NewBuffer;
                        this.FBufferSize = NewSize;
                    }
                }
                else break;
            }
        }

        private void ProcessResponse(ref byte[] Buffer)
        {
            switch (this.FRequest)
            {
                case (byte)OBEX_Requests.OBEX_CONNECT:
                    this.ProcessConnect(ref Buffer);
                    break;

                case (byte)OBEX_Requests.OBEX_DISCONNECT:
                    this.ProcessDisconnect(ref Buffer);
                    break;

                case (byte)OBEX_Requests.OBEX_PUT:
                    this.ProcessPut(ref Buffer);
                    break;

                case (byte)OBEX_Requests.OBEX_GET:
                    this.ProcessGet(ref Buffer);
                    break;

                case (byte)OBEX_Requests.OBEX_SETPATH:
                    this.ProcessSetPath(ref Buffer);
                    break;

                case (byte)OBEX_Requests.OBEX_ABORT:
                    this.ProcessAbort(ref Buffer);
                    break;
            }
        }

        /// <summary>
        /// Connect to OBEX server
        /// </summary>
        /// <remarks>
        /// Use this method to connect to OBEX server.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="Target">Target UUID</param>
        /// <param name="Who">WHO UUID</param>
        /// <param name="Description">Description</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        protected int Connect(Guid Target, Guid Who, string Description)
        {
            if (this.Connected) return WCL_E_OBEX_ALREADY_CONNECTED;
            if (this.FRequest != (byte)OBEX_Requests.OBEX_NONE) return WCL_E_OBEX_OPERATION_IN_PROGRESS;

            ushort Size = 7;
            if (Target != Guid.Empty) Size = (ushort)(Size + 19);
            if (Who != Guid.Empty) Size = (ushort)(Size + 19);
            if (Description != "") Size = (ushort)(Size + Description.Length * 2 + 5);
            byte[] buff = new byte[(int)Size];

            wclObex.AddPacketId((byte)OBEX_Requests.OBEX_CONNECT, Size, ref buff);
            buff[(int)3] = (byte)OBEX_Versions.OBEX_VERSION;
            buff[(int)4] = (byte)OBEX_Flags.OBEX_NONE;
            buff[(int)5] = (byte)255;
            buff[(int)6] = (byte)255;
            ushort pos = 7;
            wclObex.AddTaget(Target, ref buff, ref pos);
            wclObex.AddWho(Who, ref buff, ref pos);
            wclObex.AddDescription(Description, ref buff, ref pos);

            this.FRequest = (byte)OBEX_Requests.OBEX_CONNECT;

            int res = this.Write(buff);
            if (res != 0) this.FRequest = (byte)OBEX_Requests.OBEX_NONE;

            return res;
        }

        /// <summary>
        /// Abort current operation
        /// </summary>
        /// <remarks>
        /// Use this method to abort current operation.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="Description">Abort description</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        public int Abort(string Description)
        {
            if (!this.Connected) return WCL_E_OBEX_NOT_CONNECTED;
            if ((this.FRequest != (byte)OBEX_Requests.OBEX_PUT) && (this.FRequest != (byte)OBEX_Requests.OBEX_GET)) return WCL_E_OBEX_NO_OPERATION;

            if (this.FAbort) return WCL_E_OBEX_OPERATION_IN_PROGRESS;

            this.FAbort = true;
            this.FAbortDescription = Description;

            return wclErrors.WCL_E_SUCCESS;
        }

        /// <summary>
        /// Disconnect from OBEX server
        /// </summary>
        /// <remarks>
        /// Use this method to disconnect from OBEX server.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="Description">Disconnection description</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        public int Disconnect(string Description)
        {
            if (!this.Connected) return WCL_E_OBEX_NOT_CONNECTED;
            if (this.FRequest != (byte)OBEX_Requests.OBEX_NONE) return WCL_E_OBEX_OPERATION_IN_PROGRESS;

            ushort Size = 3;
            if (this.FConnectionId != 0) Size = (ushort)(Size + 5);
            if (Description != "") Size = (ushort)(Size + Description.Length * 2 + 5);
            byte[] Buff = new byte[Size];

            wclObex.AddPacketId((byte)OBEX_Requests.OBEX_DISCONNECT, Size, ref Buff);
            ushort pos = 3;
            wclObex.AddConnectionId(this.FConnectionId, ref Buff, ref pos);
            wclObex.AddDescription(Description, ref Buff, ref pos);

            this.FRequest = (byte)OBEX_Requests.OBEX_DISCONNECT;

            int Error = this.Write(Buff);
            if (Error != wclErrors.WCL_E_SUCCESS) this.FRequest = (byte)OBEX_Requests.OBEX_NONE;

            return Error;
        }

        /// <summary>
        /// Get object from OBEX server
        /// </summary>
        /// <remarks>
        /// Use this method to get object from OBEX server.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="Name">Name of object</param>
        /// <param name="Mime">Object Mime type</param>
        /// <param name="Stream">Stream to receive object</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        protected int Get(string Name, string Mime, Stream Stream)
        {
            if (!this.Connected) return WCL_E_OBEX_NOT_CONNECTED;
            if (this.FRequest != (byte)OBEX_Requests.OBEX_NONE) return WCL_E_OBEX_OPERATION_IN_PROGRESS;
            if (Stream == null) return wclErrors.WCL_E_INVALID_ARGUMENT;

            this.FRequest = (byte)OBEX_Requests.OBEX_GET;
            this.FStream = Stream;
            this.FStream.SetLength(0);
            this.FStream.Position = 0;
            this.FDescription = "";
            this.FSize = 0;

            ushort Size = 3;
            if (Name != "") Size = (ushort)(Size + Name.Length * 2 + 5);
            if (Mime != "") Size = (ushort)(Size + Mime.Length + 4);
            if (this.FConnectionId != 0) Size = (ushort)(Size + 5);
            byte[] Buff = new byte[Size];

            wclObex.AddPacketId((byte)OBEX_Requests.OBEX_GET, Size, ref Buff);
            ushort Pos = 3;
            wclObex.AddConnectionId(this.FConnectionId, ref Buff, ref Pos);
            wclObex.AddName(Name, ref Buff, ref Pos);
            wclObex.AddMime(Mime, ref Buff, ref Pos);

            int Error = this.Write(Buff);
            if (Error != wclErrors.WCL_E_SUCCESS)
            {
                this.FRequest = (byte)OBEX_Requests.OBEX_NONE;
                this.FStream = null;
            }

            return Error;
        }

        /// <summary>
        /// Put object to OBEX server
        /// </summary>
        /// <remarks>
        /// Use this method to put object to OBEX server.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="Name">Name of object</param>
        /// <param name="Mime">Object Mime type</param>
        /// <param name="Description">Object description</param>
        /// <param name="Stream">Stream with object</param>
        /// <param name="AppParams">OBEX application parameters</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        protected int Put(string Name, string Mime, string Description, Stream Stream, byte[] AppParams)
        {
            if (!this.Connected) return WCL_E_OBEX_NOT_CONNECTED;
            if (this.FRequest != (byte)OBEX_Requests.OBEX_NONE) return WCL_E_OBEX_OPERATION_IN_PROGRESS;

            this.FRequest = (byte)OBEX_Requests.OBEX_PUT;
            if (Stream != null)
            {
                this.FStream = Stream;
                this.FStream.Position = 0;
            }

            ushort Size = 3;
            if (Name != "") Size = (ushort)(Size + Name.Length * 2 + 5);
            else Size = (ushort)(Size + 3);
            if (Mime != "") Size = (ushort)(Size + Mime.Length + 4);
            if (Description != "") Size = (ushort)(Size + Description.Length * 2 + 5);
            if (this.FConnectionId != 0) Size = (ushort)(Size + 5);
            if (this.FStream != null)
            {
                if (this.FStream.Length > 0) Size = (ushort)(Size + 5);
                else Size = (ushort)(Size + 3);
            }
            if ((AppParams != null) && (AppParams.Length > 0)) Size = (ushort)(Size + (ushort)AppParams.Length + 3);
            byte[] Buff = new byte[Size];

            wclObex.AddPacketId((byte)OBEX_Requests.OBEX_PUT, Size, ref Buff);
            if ((this.FStream == null) || ((this.FStream != null) && (this.FStream.Length == 0)))
                Buff[0] = (byte)(Buff[0] | 0x80);

            ushort Pos = 3;
            wclObex.AddConnectionId(this.FConnectionId, ref Buff, ref Pos);

            if ((this.FStream != null) && (this.FStream.Length > 0))
                wclObex.AddLength((uint)this.FStream.Length, ref Buff, ref Pos);

            if (Name == "")
            {
                Buff[Pos] = (byte)OBEX_TagValues.OBEX_NAME;
                Buff[Pos + 1] = 0;
                Buff[Pos + 2] = 3;
                Pos += 3;
            }
            else wclObex.AddName(Name, ref Buff, ref Pos);
            wclObex.AddMime(Mime, ref Buff, ref Pos);
            wclObex.AddDescription(Description, ref Buff, ref Pos);

            ushort AppParamsSize;
            if (AppParams == null) AppParamsSize = 0;
            else AppParamsSize = (ushort)AppParams.Length;
            if (AppParamsSize > 0)
            {
                Buff[Pos] = (byte)OBEX_TagValues.OBEX_APP_PARAMETERS;
                Buff[Pos + 1] = wclHelpers.HiByte((ushort)(AppParamsSize + 3));
                Buff[Pos + 2] = wclHelpers.LoByte((ushort)(AppParamsSize + 3));
                Pos = (ushort)(Pos + 3);

                Array.Copy(AppParams, 0, Buff, Pos, AppParamsSize);
                Pos = (ushort)(Pos + AppParamsSize);
            }

            if ((this.FStream != null) && (this.FStream.Length == 0))
            {
                Buff[Pos] = (byte)OBEX_TagValues.OBEX_END_OF_BODY;
                Buff[Pos + 1] = 0;
                Buff[Pos + 2] = 3;
            }

            int Error = this.Write(Buff);
            if (Error != wclErrors.WCL_E_SUCCESS)
            {
                this.FRequest = (byte)OBEX_Requests.OBEX_NONE;
                this.FStream = null;
            }

            return Error;
        }

        /// <summary>
        /// Changes directory
        /// </summary>
        /// <remarks>
        /// Use this method to change OBEX directory.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="Dir">New directory (empty means root directory)</param>
        /// <param name="Create">if true new directory should be created</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        protected int SetPath(string Dir, bool Create)
        {
            if (!this.Connected) return WCL_E_OBEX_NOT_CONNECTED;
            if (this.FRequest != (byte)OBEX_Requests.OBEX_NONE) return WCL_E_OBEX_OPERATION_IN_PROGRESS;
            if (((Dir == "..") || (Dir == "")) && (Create)) return wclErrors.WCL_E_INVALID_ARGUMENT;

            byte Flags = 0;
            if (!Create) Flags |= 2;
            if (Dir == "..") Flags |= 1;

            ushort Size = 5;
            if (this.FConnectionId != 0) Size = (ushort)(Size + 5);
            if ((Dir != "") && (Dir != "..")) Size = (ushort)(Size + Dir.Length * 2 + 5);
            byte[] Buff = new byte[Size];

            wclObex.AddPacketId((byte)OBEX_Requests.OBEX_SETPATH, Size, ref Buff);
            Buff[3] = Flags;
            Buff[4] = (byte)0;
            ushort Pos = 5;
            wclObex.AddConnectionId(this.FConnectionId, ref Buff, ref Pos);
            if ((Dir != "") && (Dir != ".."))
                wclObex.AddName(Dir, ref Buff, ref Pos);

            this.FRequest = (byte)OBEX_Requests.OBEX_SETPATH;

            int Error = this.Write(Buff);
            if (Error != wclErrors.WCL_E_SUCCESS) this.FRequest = (byte)OBEX_Requests.OBEX_NONE;

            return Error;
        }

        /// <summary>
        /// Returns connection state
        /// </summary>
        /// <remarks>
        /// Use this property to retreive connection state.
        /// </remarks>
        public bool Connected { get { return this.FConnected; } }

        /// <summary>
        /// Does result of connect operation with OBEX server
        /// </summary>
        /// <remarks>
        /// Descendants call this method when result of connect operation with OBEX server is received if owner object has set <see cref="OnConnect">OnConnect</see> event to its own event handler.
        /// </remarks>
        /// <param name="Error">Error code</param>
        /// <param name="Description">Description</param>
        protected virtual void DoConnect(int Error, string Description)
        {
            if (this.OnConnect != null) this.OnConnect(this, Error, Description);
        }

        /// <summary>
        /// Does result of disconnect operation with OBEX server
        /// </summary>
        /// <remarks>
        /// Descendants call this method when result of disconnect operation with OBEX server is received if owner object has set <see cref="OnDisconnect">OnDisconnect</see> event to its own event handler.
        /// </remarks>
        /// <param name="Error">Error code</param>
        /// <param name="Description">Description</param>
        protected virtual void DoDisconnect(int Error, string Description)
        {
            if (this.OnDisconnect != null) this.OnDisconnect(this, Error, Description);
        }

        /// <summary>
        /// Does result of get operation from OBEX server
        /// </summary>
        /// <remarks>
        /// Descendants call this method when result of get operation from OBEX server is received.<br />
        /// Standard implementation should be customized in descendants.
        /// </remarks>
        /// <param name="Error">Error code</param>
        /// <param name="Description">Description</param>
        /// <param name="Stream">Stream that contain object</param>
        protected virtual void DoGetComplete(int Error, string Description, Stream Stream) { }

        /// <summary>
        /// Does progress event from OBEX server
        /// </summary>
        /// <remarks>
        /// Descendants call this method when progress event from OBEX server is received if owner object has set <see cref="OnProgress">OnProgress</see> event to its own event handler.
        /// </remarks>
        /// <param name="Length">Total length</param>
        /// <param name="Position">Current position</param>
        protected virtual void DoProgress(uint Length, uint Position)
        {
            if (this.OnProgress != null) this.OnProgress(this, Length, Position);
        }

        /// <summary>
        /// Does result of put operation to OBEX server
        /// </summary>
        /// <remarks>
        /// Descendants call this method when result of put operation to OBEX server is received.<br />
        /// Standard implementation should be customized in descendants.
        /// </remarks>
        /// <param name="Error">Error code</param>
        /// <param name="Description">Description</param>
        /// <param name="Stream">Stream that contain object just put to OBEX server</param>
        protected virtual void DoPutComplete(int Error, string Description, Stream Stream) { }

        /// <summary>
        /// Does result of setpath operation to OBEX server
        /// </summary>
        /// <remarks>
        /// Descendants call this method when result of setpath operation to OBEX server is received.<br />
        /// Standard implementation should be customized in descendants.
        /// </remarks>
        /// <param name="Error">Error code</param>
        /// <param name="Description">Description</param>
        protected virtual void DoSetPathComplete(int Error, string Description) { }

        /// <summary>
        /// Does free connection without actual communication (emulate connection failure and resource freeing).
        /// </summary>
        /// <remarks>
        /// At least event <see cref="OnDisconnect">OnDisconnect</see> event should fire.
        /// </remarks>
        protected override void Free()
        {
            if (this.Connected)
            {
                bool Processed;
                switch (this.FRequest)
                {
                    case (byte)OBEX_Requests.OBEX_DISCONNECT:
                        this.DoDisconnect(WCL_E_SUCCESS, "");
                        Processed = true;
                        break;
                    case (byte)OBEX_Requests.OBEX_PUT:
                        this.DoPutComplete(WCL_E_OBEX_NO_DATA, "", this.FStream);
                        Processed = false;
                        break;
                    case (byte)OBEX_Requests.OBEX_GET:
                        this.DoGetComplete(WCL_E_OBEX_NO_DATA, this.FDescription, this.FStream);
                        Processed = false;
                        break;
                    case (byte)OBEX_Requests.OBEX_SETPATH:
                        this.DoSetPathComplete(WCL_E_OBEX_NO_DATA, "");
                        Processed = false;
                        break;
                    default:
                        Processed = false;
                        break;
                }

                if (!Processed) this.DoDisconnect(WCL_E_OBEX_INTERNAL_ERROR, "");
            }
            else
            {
                if (this.FRequest == (byte)OBEX_Requests.OBEX_CONNECT)
                    this.DoConnect(WCL_E_OBEX_NO_DATA, "");
            }

            this.InitParameters();
        }

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="Connection">Connection that will be used by the client.</param>
        public wclCustomObexClient(wclClientDataConnection Connection) : base(Connection)
        {
            this.FBuffer = null;

            this.InitParameters();

            this.OnConnect = null;
            this.OnDisconnect = null;
            this.OnProgress = null;
        }
        
    }

    // -----------------------------------------------------------------------------
    // wclObexFileClient class
    // -----------------------------------------------------------------------------
    // OBEX client
    // -----------------------------------------------------------------------------

    /// <summary>
    /// Base class for all OBEX <b>file</b> client objects
    /// </summary>
    /// <remarks>
    /// <c>wclObexFileClient</c> is used as base for all OBEX <b>file</b> client objects.<br />
    /// You cannot create instance of this class directly. Instead, 
    /// you should use descendants of this class, one of them is 
    /// included to the wcl library: <see cref="wclObexOppClient">wclObexOppClient</see> and <see cref="wclObexFtpClient">wclObexFtpClient</see>.<br /><br />
    /// THIS IS NON-VISUAL COMPONENT.
    /// </remarks>
    public abstract class wclObexFileClient : wclCustomObexClient
    {
        /// <summary>
        /// On GetComplete event handler
        /// </summary>
        /// <remarks>
        /// Owner should set this event handler to its own event handler.<br />
        /// Owner event handler should implement <see cref="wclObexObjectOperationResultEvent">wclObexObjectOperationResultEvent</see> type.
        /// </remarks>
        public event wclObexObjectOperationResultEvent OnGetComplete;
        /// <summary>
        /// On PutComplete event handler
        /// </summary>
        /// <remarks>
        /// Owner should set this event handler to its own event handler.<br />
        /// Owner event handler should implement <see cref="wclObexObjectOperationResultEvent">wclObexObjectOperationResultEvent</see> type.
        /// </remarks>
        public event wclObexObjectOperationResultEvent OnPutComplete;

        /// <summary>
        /// Does result of get operation from OBEX <b>file</b> server
        /// </summary>
        /// <remarks>
        /// Descendants call this method when result of get operation from OBEX <b>file</b> server is received if owner object has set <see cref="OnGetComplete">OnGetComplete</see> event to its own event handler.
        /// </remarks>
        /// <param name="Error">Error code</param>
        /// <param name="Description">Description</param>
        /// <param name="Stream">Stream that contain object</param>
        protected override void DoGetComplete(int Error, string Description, Stream Stream)
        {
            if (this.OnGetComplete != null) this.OnGetComplete(this, Error, Description, Stream);
        }

        /// <summary>
        /// Does result of put operation to OBEX <b>file</b> server
        /// </summary>
        /// <remarks>
        /// Descendants call this method when result of put operation to OBEX <b>file</b> server is received if owner object has set <see cref="OnPutComplete">OnPutComplete</see> event to its own event handler.
        /// </remarks>
        /// <param name="Error">Error code</param>
        /// <param name="Description">Description</param>
        /// <param name="Stream">Stream that contain object just put to OBEX <b>file</b> server</param>
        protected override void DoPutComplete(int Error, string Description, Stream Stream)
        {
            if (this.OnPutComplete != null) this.OnPutComplete(this, Error, Description, Stream);
        }

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="Connection">Connection that will be used by the client.</param>
        public wclObexFileClient(wclClientDataConnection Connection) : base(Connection)
        {
            this.OnGetComplete = null;
            this.OnPutComplete = null;
        }

        /// <summary>
        /// Put object to OBEX <b>file</b> server
        /// </summary>
        /// <remarks>
        /// Use this method to put object to OBEX <b>file</b> server.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="Name">Name of object</param>
        /// <param name="Description">Object description</param>
        /// <param name="Stream">Stream with object</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        public int Put(
            string Name, 
            string Description, 
            Stream Stream)
        {
            if ((Name == "") || (Stream == null)) return wclErrors.WCL_E_INVALID_ARGUMENT;

            return this.Put(Name, "", Description, Stream, null);
        }

    }

    // -----------------------------------------------------------------------------
    // wclObexOppClient class
    // -----------------------------------------------------------------------------
    // OBEX OPP client
    // -----------------------------------------------------------------------------

    /// <summary>
    /// OBEX OPP client object
    /// </summary>
    /// <remarks>
    /// <c>wclObexOppClient</c> is used to create OBEX OPP client.<br />
    /// THIS IS NON-VISUAL COMPONENT.
    /// </remarks>
    public class wclObexOppClient : wclObexFileClient
    {
        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="Connection">Connection that will be used by the client.</param>
        public wclObexOppClient(wclClientDataConnection Connection) : base(Connection) { }

        /// <summary>
        /// Connect to OBEX OPP server
        /// </summary>
        /// <remarks>
        /// Use this method to connect to OBEX OPP server.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        public int Connect() { return Connect( Guid.Empty, Guid.Empty, "WCL OBEX CLIENT" ); }

        /// <summary>
        /// Get object from OBEX OPP server
        /// </summary>
        /// <remarks>
        /// Use this method to get object from OBEX OPP server.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="aType">Type of object</param>
        /// <param name="Stream">Stream to receive object</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        /// <example>This code shows how to receive vCard from OBEX OPP server.
        /// <code>
        /// int Error;
        /// MemoryStream Stream;
        /// Stream = new MemoryStream();
        /// Error = wclOppClient1.Get( "text/x-vcard", Stream );
        /// if ( Error != 0 ) 
        /// {
        ///     Stream.Close();
        ///     /* handle error */
        /// }
        /// </code>
        /// </example>
        public int Get(string aType, Stream Stream) { return Get("", aType, Stream); }

    }

    // -----------------------------------------------------------------------------
    // wclObexFtpClient class
    // -----------------------------------------------------------------------------
    // OBEX FTP client
    // -----------------------------------------------------------------------------

    /// <summary>
    /// OBEX FTP client object
    /// </summary>
    /// <remarks>
    /// <c>wclObexFtpClient</c> is used to create OBEX FTP client.<br />
    /// THIS IS NON-VISUAL COMPONENT.
    /// </remarks>
    public class wclObexFtpClient : wclObexFileClient
    {
        private static readonly Guid OBEX_FTP_TARGET = new Guid(0xF9EC7BC4, 0x953C, 0x11D2,
            0x98, 0x4E, 0x52, 0x54, 0x00, 0xDC, 0x9E, 0x09);

        private const byte WCL_FTP_NONE = 0;
        private const byte WCL_FTP_CH_DIR = 1;
        private const byte WCL_FTP_MK_DIR = 2;
        private const byte WCL_FTP_DELETE = 3;
        private const byte WCL_FTP_PUT = 4;
        private const byte WCL_FTP_GET = 5;
        private const byte WCL_FTP_DIR = 6;

        private byte FOpCode;

        private const Int32 WCL_E_OBEX_INVALID_FOLDER_LIST = 0x0003102D;
        private const Int32 WCL_E_OBEX_XML_PARSE_ERROR = 0x0003102E;

        private DateTime ConvertObexDateTime(string DateStr)
        {
            if (DateStr.Length < 15) return new DateTime(0);

            try
            {
                ushort year = Convert.ToUInt16(DateStr.Substring(0, 4));
                byte month = Convert.ToByte(DateStr.Substring(4, 2));
                byte dayOfMonth = Convert.ToByte(DateStr.Substring(6, 2));
                byte hours = Convert.ToByte(DateStr.Substring(9, 2));
                byte minutes = Convert.ToByte(DateStr.Substring(11, 2));
                byte seconds = Convert.ToByte(DateStr.Substring(13, 2));

                return new DateTime(year, month, dayOfMonth, hours, minutes, seconds);
            }
            catch
            {
                return new DateTime(0);
            }
        }

        private void ParseDirs(
            Stream Stream, 
            string ResDesc)
        {
            int Error = WCL_E_SUCCESS;
            wclObexFileObject[] Objs = null;

            if (Stream.Length > 0)
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    Stream.Seek(0, SeekOrigin.Begin);
                    doc.XmlResolver = null;
                    doc.Load(Stream);

                    try
                    {
                        XmlElement root = doc.DocumentElement;
                        if (root == null) Error = WCL_E_OBEX_INVALID_FOLDER_LIST;
                        else
                        {
                            if (root.LocalName != "folder-listing") Error = WCL_E_OBEX_INVALID_FOLDER_LIST;
                            else
                            {
                                List<wclObexFileObject> Dirs = new List<wclObexFileObject>();
                                foreach (XmlElement child in root.ChildNodes)
                                    if ((child.LocalName == "folder") || (child.LocalName == "file"))
                                    {
                                        if (child.HasAttribute("name"))
                                        {
                                            wclObexFileObject NewDir = new wclObexFileObject();

                                            NewDir.IsDirectory = child.LocalName == "folder";
                                            NewDir.Name = child.Attributes["name"].Value;
                                            NewDir.Description = child.InnerText;
                                            NewDir.Size = 0;
                                            NewDir.Permissions = wclObexFilePermission.opNone;
                                            NewDir.Modified = new DateTime(0);
                                            NewDir.Created = new DateTime(0);
                                            NewDir.Accessed = new DateTime(0);

                                            if (child.HasAttribute("size"))                                            
                                                NewDir.Size = Convert.ToUInt32(child.Attributes["size"].Value);                                            

                                            if (child.HasAttribute("user-perm"))
                                            {
                                                string Perm = child.Attributes["user-perm"].Value;
                                                if (Perm.IndexOf("R") > -1) NewDir.Permissions |= wclObexFilePermission.opRead;
                                                if (Perm.IndexOf("W") > -1) NewDir.Permissions |= wclObexFilePermission.opWrite;
                                                if (Perm.IndexOf("D") > -1) NewDir.Permissions |= wclObexFilePermission.opDelete;
                                            }

                                            if (child.HasAttribute("modified"))
                                            {
                                                string Time = child.Attributes["modified"].Value;
                                                NewDir.Modified = ConvertObexDateTime(Time as string);
                                            }
                                            if (child.HasAttribute("created"))
                                            {
                                                string Time = child.Attributes["created"].Value;
                                                NewDir.Created = ConvertObexDateTime(Time as string);
                                            }
                                            if (child.HasAttribute("accessed"))
                                            {
                                                string Time = child.Attributes["accessed"].Value;
                                                NewDir.Accessed = ConvertObexDateTime(Time as string);
                                            }

                                            Dirs.Add(NewDir);
                                        }
                                    }
                                    else if (child.LocalName == "parent-folder")
                                    {
                                        wclObexFileObject ParentDir = new wclObexFileObject();
                                        ParentDir.IsDirectory = true;
                                        ParentDir.Name = "..";
                                        ParentDir.Description = "";
                                        ParentDir.Size = 0;
                                        ParentDir.Permissions = wclObexFilePermission.opNone;
                                        ParentDir.Modified = new DateTime(0);
                                        ParentDir.Created = new DateTime(0);
                                        ParentDir.Accessed = new DateTime(0);
                                        Dirs.Add(ParentDir);
                                    }

                                if (Dirs.Count > 0) Objs = Dirs.ToArray();
                            }
                        }
                    }
                    catch { Error = WCL_E_OBEX_INVALID_FOLDER_LIST; }
                }
                catch { Error = WCL_E_OBEX_XML_PARSE_ERROR; }
            }

            if (this.OnDirComplete != null) this.OnDirComplete(this, Error, ResDesc, Objs);
        }
        
        /// <summary>
        /// On ChangeDirComplete event handler
        /// </summary>
        /// <remarks>
        /// Owner should set this event handler to its own event handler.<br />
        /// Owner event handler should implement <see cref="wclObexOperationResultEvent">wclObexOperationResultEvent</see> type.
        /// </remarks>
        public event wclObexOperationResultEvent OnChangeDirComplete;
        /// <summary>
        /// On DeleteComplete event handler
        /// </summary>
        /// <remarks>
        /// Owner should set this event handler to its own event handler.<br />
        /// Owner event handler should implement <see cref="wclObexOperationResultEvent">wclObexOperationResultEvent</see> type.
        /// </remarks>
        public event wclObexOperationResultEvent OnDeleteComplete;
        /// <summary>
        /// On DirComplete event handler
        /// </summary>
        /// <remarks>
        /// Owner should set this event handler to its own event handler.<br />
        /// Owner event handler should implement <see cref="wclObexFtpDirCompleteEvent">wclObexFtpDirCompleteEvent</see> type.
        /// </remarks>
        public event wclObexFtpDirCompleteEvent OnDirComplete;
        /// <summary>
        /// On MakeDirComplete event handler
        /// </summary>
        /// <remarks>
        /// Owner should set this event handler to its own event handler.<br />
        /// Owner event handler should implement <see cref="wclObexOperationResultEvent">wclObexOperationResultEvent</see> type.
        /// </remarks>
        public event wclObexOperationResultEvent OnMakeDirComplete;
        
        /// <summary>
        /// Does result of get operation from OBEX FTP server
        /// </summary>
        /// <remarks>
        /// Descendants call this method when result of get operation from OBEX FTP server is received if owner object has set <see cref="wclObexFileClient.OnGetComplete">OnGetComplete</see> event to its own event handler.
        /// </remarks>
        /// <param name="Error">Error code</param>
        /// <param name="Description">Description</param>
        /// <param name="Stream">Stream that contain object</param>
        protected override void DoGetComplete(int Error, string Description, Stream Stream)
        {
            byte OpCode = this.FOpCode;

            this.FOpCode = WCL_FTP_NONE;

            switch (OpCode)
            {
                case WCL_FTP_GET:
                    base.DoGetComplete(Error, Description, Stream);
                    break;
                case WCL_FTP_DIR:
                    if (Error != WCL_E_SUCCESS)
                    {
                        if (this.OnDirComplete != null) this.OnDirComplete(this, Error, Description, null);
                    }
                    else ParseDirs(Stream, Description);
                    Stream.Close();
                    Stream.Dispose();
                    break;
            }
        }

        /// <summary>
        /// Does result of put operation to OBEX FTP server
        /// </summary>
        /// <remarks>
        /// Descendants call this method when result of put operation to OBEX FTP server is received if owner object has set <see cref="wclObexFileClient.OnPutComplete">OnPutComplete</see> event to its own event handler.
        /// </remarks>
        /// <param name="Error">Error code</param>
        /// <param name="Description">Description</param>
        /// <param name="Stream">Stream that contain object just put to OBEX FTP server</param>
        protected override void DoPutComplete(int Error, string Description, Stream Stream)
        {
            byte OpCode = this.FOpCode;

            this.FOpCode = WCL_FTP_NONE;

            switch (OpCode)
            {
                case WCL_FTP_PUT:
                    base.DoPutComplete(Error, Description, Stream);
                    break;
                case WCL_FTP_DELETE:
                    if (this.OnDeleteComplete != null)
                        this.OnDeleteComplete(this, Error, Description);
                    break;
            }
        }

        /// <summary>
        /// Does result of setpath operation to OBEX FTP server
        /// </summary>
        /// <remarks>
        /// Descendants call this method when result of setpath operation to OBEX FTP server is received if owner object has set <see cref="OnChangeDirComplete">OnChangeDirComplete</see> or <see cref="OnMakeDirComplete">OnMakeDirComplete</see> event to its own event handler.
        /// </remarks>
        /// <param name="Error">Error code</param>
        /// <param name="Description">Description</param>
        protected override void DoSetPathComplete(int Error, string Description)
        {
            byte OpCode = this.FOpCode;

            this.FOpCode = WCL_FTP_NONE;

            switch (OpCode)
            {
                case WCL_FTP_CH_DIR:
                    if (this.OnChangeDirComplete != null)
                        this.OnChangeDirComplete(this, Error, Description);
                    break;
                case WCL_FTP_MK_DIR:
                    if (this.OnMakeDirComplete != null)
                        this.OnMakeDirComplete(this, Error, Description);
                    break;
            }
        }

        /// <summary>
        /// Creates an instance of the class.
        /// </summary>
        /// <param name="Connection">Connection that will be used by the client.</param>
        public wclObexFtpClient(wclClientDataConnection Connection) : base(Connection)
        {
            this.FOpCode = WCL_FTP_NONE;
            this.OnChangeDirComplete = null;
            this.OnDeleteComplete = null;
            this.OnDirComplete = null;
            this.OnMakeDirComplete = null;
        }

        /// <summary>
        /// Connect to OBEX FTP server
        /// </summary>
        /// <remarks>
        /// Use this method to connect to OBEX FTP server.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        public int Connect()
        {
            int Error = Connect(OBEX_FTP_TARGET, Guid.Empty, "WCL OBEX CLIENT");

            if (Error == WCL_E_SUCCESS) this.FOpCode = WCL_FTP_NONE;

            return Error;
        }

        /// <summary>
        /// Changes directory
        /// </summary>
        /// <remarks>
        /// Use this method to change OBEX directory.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="Name">New directory (empty means root directory)</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        /// <example>This code shows how to change OBEX directory.
        /// <code>
        /// int Error;
        /// MemoryStream Stream;
        /// Error = wclFtpClient1.ChangeDir( "New folder" );
        /// if ( Error != 0 ) /* handle error */;
        /// </code>
        /// </example>
        public int ChangeDir(string Name)
        {
            if (this.FOpCode != WCL_FTP_NONE) return WCL_E_OBEX_OPERATION_IN_PROGRESS;
            
            this.FOpCode = WCL_FTP_CH_DIR;

            int Error = this.SetPath(Name, false);
            if (Error != WCL_E_SUCCESS) this.FOpCode = WCL_FTP_NONE;

            return Error;
        }

        /// <summary>
        /// Delete object/folder from current OBEX folder
        /// </summary>
        /// <remarks>
        /// Use this method to delete object/folder from current folder.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="Name">Object/folder name</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        public int Delete(string Name)
        {
            if (Name == "") return wclErrors.WCL_E_INVALID_ARGUMENT;
            if (this.FOpCode != WCL_FTP_NONE) return WCL_E_OBEX_OPERATION_IN_PROGRESS;
            
            this.FOpCode = WCL_FTP_DELETE;

            int Error = this.Put(Name, "", "", null, null);
            if (Error != WCL_E_SUCCESS) this.FOpCode = WCL_FTP_NONE;

            return Error;
        }

        /// <summary>
        /// Retreives folder listing from OBEX FTP server
        /// </summary>
        /// <remarks>
        /// Use this method to retreive folder listing from OBEX FTP server.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        public int Dir()
        {
            if (this.FOpCode != WCL_FTP_NONE) return WCL_E_OBEX_OPERATION_IN_PROGRESS;
            
            this.FOpCode = WCL_FTP_DIR;
            System.IO.Stream Stream;
            Stream = new MemoryStream();
            int Error = this.Get("", "x-obex/folder-listing", Stream);
            if (Error != WCL_E_SUCCESS)
            {
                Stream.Close();
                Stream.Dispose();
                this.FOpCode = WCL_FTP_NONE;
            }

            return Error;
        }

        /// <summary>
        /// Get object from OBEX FTP server
        /// </summary>
        /// <remarks>
        /// Use this method to get object from OBEX FTP server.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="Name">Name of object</param>
        /// <param name="Stream">Stream to receive object</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        /// <example>This code shows how to receive object with name "test.txt" from OBEX FTP server.
        /// <code>
        /// int Error;
        /// MemoryStream Stream;
        /// Stream = new MemoryStream();
        /// Error = wclFtpClient1.Get( "test.txt", Stream );
        /// if ( Error != 0 ) 
        /// {
        ///     Stream.Close();
        ///     /* handle error */
        /// }
        /// </code>
        /// </example>
        public int Get(string Name, Stream Stream)
        {
            if ((Name == "") || (Stream == null)) return wclErrors.WCL_E_INVALID_ARGUMENT;
            if (this.FOpCode != WCL_FTP_NONE) return WCL_E_OBEX_OPERATION_IN_PROGRESS;
            
            this.FOpCode = WCL_FTP_GET;

            int Error = this.Get(Name, "", Stream);
            if (Error != WCL_E_SUCCESS) this.FOpCode = WCL_FTP_NONE;

            return Error;
        }

        /// <summary>
        /// Makes new directory
        /// </summary>
        /// <remarks>
        /// Use this method to create OBEX directory.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="Name">New folder name</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        public int MkDir(string Name)
        {
            if ((Name == "") || (Name == "..")) return wclErrors.WCL_E_INVALID_ARGUMENT;
            if (this.FOpCode != WCL_FTP_NONE) return WCL_E_OBEX_OPERATION_IN_PROGRESS;
            
            this.FOpCode = WCL_FTP_MK_DIR;

            int Error = this.SetPath(Name, true);
            if (Error != WCL_E_SUCCESS) this.FOpCode = WCL_FTP_NONE;

            return Error;
        }

        /// <summary>
        /// Put object to OBEX FTP server
        /// </summary>
        /// <remarks>
        /// Use this method to put object to OBEX FTP server.<br />
        /// This method is executed asynchronously.
        /// </remarks>
        /// <param name="Name">Name of object</param>
        /// <param name="Description">Object description</param>
        /// <param name="Stream">Stream with object</param>
        /// <returns>If the function succeeds, the return value is zero.<br />
        /// If the function fails, the return value is non-zero (see error code description).</returns>
        /// <example>This code shows how to put object with name "test.txt" to OBEX FTP server.
        /// <code>
        /// int Error;
        /// MemoryStream Stream;
        /// Stream = new MemoryStream();
        /// /* fill stream with data */
        /// Error = wclFtpClient1.Put( "text.txt", "Just a text file", Stream );
        /// if ( Error != 0 ) /* handle error */;
        /// </code>
        /// </example>
        public new int Put(string Name, string Description, Stream Stream)
        {
            if (this.FOpCode != WCL_FTP_NONE) return WCL_E_OBEX_OPERATION_IN_PROGRESS;
            
            this.FOpCode = WCL_FTP_PUT;

            int Error = base.Put(Name, Description, Stream);
            if (Error != WCL_E_SUCCESS) this.FOpCode = WCL_FTP_NONE;

            return Error;
        }

    }

}
