/*
 * Builds and parses OBEX packet headers held in byte arrays. Each header starts with a one-byte id
 * whose top two bits select its encoding: text and byte sequences carry a most-significant-first
 * two-byte length that counts the three-byte prefix, a one-byte value takes two bytes, and a
 * four-byte value takes five. The Get methods scan from a caller-given position, stepping with
 * IncPos until they meet the wanted id or reach the smaller of Size and the array length, and fall
 * back to an empty string, zero or Guid.Empty. The Add methods write at Ndx into a packet the
 * caller has sized, advance Ndx, and skip those same empty values, so in both directions they mean
 * the header is absent.
 */
using wclCommunication;

namespace wclCommunication
{
    using System;
    using System.Text;
    using wclCommon;

    internal static class wclObex
    {
        #region Constants and readonly

        /// <summary>
        /// The top two bits of a header id give its encoding, and the low six bits (HDR_MASK) give
        /// the header number within that encoding.
        /// </summary>
        public const byte HDR_DATA_TYPE_MASK         = 0xC0;
    	public const byte HDR_MASK                   = 0x3F;

        public const byte HDR_DATA_TYPE_STRING       = 0x00; // Zero-terminated Unicode text string
        public const byte HDR_DATA_TYPE_SEQUENCE     = 0x40; // Byte sequence       
        public const byte HDR_DATA_TYPE_BYTE         = 0x80; // 1 byte quantity
        public const byte HDR_DATA_TYPE_DWORD        = 0xC0; // 4 byte quantity

    	/// <summary>
    	/// Each id below is an encoding type OR-ed with a header number. HDR_ISO_TIME and
    	/// HDR_DWORD_TIME both use number 0x04 but differ in type bits, giving 0x44 and 0xC4.
    	/// </summary>
    	public const byte HDR_COUNT                  = HDR_DATA_TYPE_DWORD | 0x00;  // Number of objects (used by connect)
    	public const byte HDR_NAME                   = HDR_DATA_TYPE_STRING | 0x01; // Name of the object 
    	public const byte HDR_TYPE                   = HDR_DATA_TYPE_SEQUENCE | 0x02; // Type of the object
    	public const byte HDR_LENGTH                 = HDR_DATA_TYPE_DWORD | 0x03;  // Object length 
    	public const byte HDR_ISO_TIME               = HDR_DATA_TYPE_SEQUENCE | 0x04; // Object last modified ISO 8601 time
    	public const byte HDR_DWORD_TIME             = HDR_DATA_TYPE_DWORD | 0x04;    // Object last modified DWORD time
    	public const byte HDR_DESCRIPTION            = HDR_DATA_TYPE_STRING | 0x05; // Description of the object 
    	public const byte HDR_TARGET                 = HDR_DATA_TYPE_SEQUENCE | 0x06; // Name of service that OBEX request is intended
    	public const byte HDR_HTTP                   = HDR_DATA_TYPE_SEQUENCE | 0x07; // HTTP 1.x header
    	public const byte HDR_BODY                   = HDR_DATA_TYPE_SEQUENCE | 0x08; // Part of object body
    	public const byte HDR_BODY_END               = HDR_DATA_TYPE_SEQUENCE | 0x09; // Final part of object body
    	public const byte HDR_WHO                    = HDR_DATA_TYPE_SEQUENCE | 0x0A; // Identify application sending OBEX request
    	public const byte HDR_CONNECTION_ID          = HDR_DATA_TYPE_DWORD | 0x0B;    // Connection identifier 
    	public const byte HDR_APP_PARAMS             = HDR_DATA_TYPE_SEQUENCE | 0x0C; // Application Profile specific parameters
    	public const byte HDR_AUTH_CHALLENGE         = HDR_DATA_TYPE_SEQUENCE | 0x0D; // Authentication Challenge
    	public const byte HDR_AUTH_RESPONSE          = HDR_DATA_TYPE_SEQUENCE | 0x0E; // Authentication Response
    	public const byte HDR_OBJ_CLASS              = HDR_DATA_TYPE_SEQUENCE | 0x0F; // Object Classification

    	/// <summary>
    	/// RESP_MASK strips this top bit so that DecodeError sees the bare status code.
    	/// </summary>
    	public const byte RESP_FINAL_BIT_MASK        = 0x80 ;  /* FINAL BIT (indicates non-final packet) */
    	public const byte RESP_MASK                  = 0x7F ;

    	public const byte RESP_FINAL_BIT             = 0x80 ;  /* FINAL BIT (indicates non-final packet) */
    	public const byte RESP_CONTINUE              = 0x10 ;  /* Not last packet                        */
    	public const byte RESP_OK                    = 0x20 ;  /* last packet                            */
    	public const byte RESP_CREATED               = 0x21 ;  /* successful creation of Object          */
    	public const byte RESP_ACCEPTED              = 0x22 ;
    	public const byte RESP_NON_AUTHORITATIVE     = 0x23 ;  /* Meta info. != exact Object             */
    	public const byte RESP_NO_CONTENT            = 0x24 ;  /* No 204                                 */
    	public const byte RESP_RESET_CONTENT         = 0x25 ;
    	public const byte RESP_PARTIAL_CONTENT       = 0x26 ;
    	public const byte RESP_MULTIPLE_CHOICES      = 0x30 ;  /* multiple choices for the requested URL,
                                                                    responder could provide a manifest */
    	public const byte RESP_MOVED_PERMANENTLY     = 0x31 ;  /* 301                                    */
    	public const byte RESP_MOVED_TEMPORARY       = 0x32 ;  /* 302                                    */
    	public const byte RESP_SEE_OTHER             = 0x33 ;
    	public const byte RESP_NOT_MODIFIED          = 0x34 ;  /* 304                                    */
    	public const byte RESP_USE_PROXY             = 0x35 ;  /* the Target header contain URI of the 
                                                                    proxy where the user may find the 
                                                                    object                                 */
    	public const byte RESP_BAD_REQUEST           = 0x40 ;  /* 400                                    */
    	public const byte RESP_UNAUTHORIZED          = 0x41 ;  /* 401                                    */
    	public const byte RESP_PAYMENT_REQUIRED      = 0x42 ;  /* 402                                    */
    	public const byte RESP_FORBIDDEN             = 0x43 ;  /* 403                                    */
    	public const byte RESP_NOT_FOUND             = 0x44 ;  /* 404                                    */
    	public const byte RESP_METHOD_NOT_ALLOWED    = 0x45 ;  /* HTTP/1.1 405                           */
    	public const byte RESP_NOT_ACCEPTABLE        = 0x46 ;  /* 406                                    */
    	public const byte RESP_PROXY_AUTH_REQUIRED   = 0x47 ;  /*  407 */
    	public const byte RESP_REQUEST_TIMEOUT       = 0x48 ;
    	public const byte RESP_CONFLICT              = 0x49 ;
    	public const byte RESP_GONE                  = 0x4A ;
    	public const byte RESP_LENGTH_REQUIRED       = 0x4B ;  /* HTTP/1.1  411                    */
    	public const byte RESP_PRECONDITION_FAILED   = 0x4C ;  /* HTTP/1.1  412                    */
    	public const byte RESP_REQUEST_TOO_LARGE     = 0x4D ;  /* HTTP/1.1  413                    */
    	public const byte RESP_URL_TOO_LARGE         = 0x4E ;  /* HTTP/1.1  414                    */
    	public const byte RESP_UNSUPPORTED_MEDIA_TYPE= 0x4F ;  /* 415                              */
    	public const byte RESP_INTERNAL              = 0x50 ;  /* 500                              */
    	public const byte RESP_NOT_IMPLEMENTED       = 0x51 ;  /* see HTTP/1.1 501                 */
    	public const byte RESP_BAD_GATEWAY           = 0x52 ;
    	public const byte RESP_SERVICE_UNAVAILABLE   = 0x53 ;
    	public const byte RESP_GATEWAY_TIMEOUT       = 0x54 ;
    	public const byte RESP_HTTP_VERSION_NOT_SUPPORTED  = 0x55 ;
    	public const byte RESP_DATABASE_FULL         = 0x60 ;  /* Database is full                 */
    	public const byte RESP_DATABASE_LOCKED       = 0x61 ;  /* Database is locked               */

    	public const byte REQ_FINAL_BIT_MASK         = 0x80 ; /* FINAL BIT (indicates non-final packet) */
    	public const byte REQ_MASK                   = 0x7F ;

    	public const byte REQ_FINAL_BIT              = 0x80 ; /* FINAL BIT (indicates non-final packet) */
    	/// <summary>
    	/// CONNECT, DISCONNECT and SETPATH already carry the 0x80 bit, while PUT and GET are stored
    	/// without it.
    	/// </summary>
    	public const byte REQ_CONNECT                = 0x80 ;
    	public const byte REQ_DISCONNECT             = 0x81 ;
    	public const byte REQ_PUT                    = 0x02 ;
    	public const byte REQ_GET                    = 0x03 ;
    	public const byte REQ_RESERVED               = 0x04 ;
    	public const byte REQ_SETPATH                = 0x85 ;
    	public const byte REQ_ABORT                  = 0xFF ;

    	public const byte VERSION                    = 0x10 ; // v1.0

    // These are the values for the OBEX state-machine
    	public const byte REQ_IDLE                   = 0x04 ;

        #endregion

        #region Methods

        /// <summary>
        /// Maps a response byte to this library's result code, with 0 only for RESP_OK. The 0x80
        /// bit is masked off first, so 0xA0 and 0x20 both give 0, and 0xC4 becomes 0x44 and returns
        /// 0x00031014.
        /// </summary>
        public static int DecodeError(byte Resp)
        {
            switch (Resp & RESP_MASK)
            {
                // Continue is not mapped to 0, so a caller that treats any nonzero value as
                // failure must test for 0x00031003 separately.
                case RESP_CONTINUE:
                    return 0x00031003;  // 0x10
                case RESP_OK:
                    return 0;           // 0x20
                case RESP_CREATED:
                    return 0x00031004;  // 0x21
                case RESP_ACCEPTED:
                    return 0x00031005;  // 0x22
                case RESP_NON_AUTHORITATIVE:
                    return 0x00031006;  // 0x23
                case RESP_NO_CONTENT:
                    return 0x00031007;  // 0x24
                case RESP_RESET_CONTENT:
                    return 0x00031008;  // 0x25
                case RESP_PARTIAL_CONTENT:
                    return 0x00031009;  // 0x26

                case RESP_MULTIPLE_CHOICES:
                    return 0x0003100A;  // 0x30
                case RESP_MOVED_PERMANENTLY:
                    return 0x0003100B;  // 0x31
                case RESP_MOVED_TEMPORARY:
                    return 0x0003100C;  // 0x32
                case RESP_SEE_OTHER:
                    return 0x0003100D;  // 0x33
                case RESP_NOT_MODIFIED:
                    return 0x0003100E;  // 0x34
                case RESP_USE_PROXY:
                    return 0x0003100F;  // 0x35

                case RESP_BAD_REQUEST:
                    return 0x00031010;  // 0x40
                case RESP_UNAUTHORIZED:
                    return 0x00031011;  // 0x41
                case RESP_PAYMENT_REQUIRED:
                    return 0x00031012;  // 0x42
                case RESP_FORBIDDEN:
                    return 0x00031013;  // 0x43
                case RESP_NOT_FOUND:
                    return 0x00031014;  // 0x44
                case RESP_METHOD_NOT_ALLOWED:
                    return 0x00031015;  // 0x45
                case RESP_NOT_ACCEPTABLE:
                    return 0x00031016;  // 0x46
                case RESP_PROXY_AUTH_REQUIRED:
                    return 0x00031017;  // 0x47
                case RESP_REQUEST_TIMEOUT:
                    return 0x00031018;  // 0x48
                case RESP_CONFLICT:
                    return 0x00031019;  // 0x49
                case RESP_GONE:
                    return 0x0003101A;  // 0x4A
                case RESP_LENGTH_REQUIRED:
                    return 0x0003101B;  // 0x4B
                case RESP_PRECONDITION_FAILED:
                    return 0x0003101C;  // 0x4C
                case RESP_REQUEST_TOO_LARGE:
                    return 0x0003101D;  // 0x4D
                case RESP_URL_TOO_LARGE:
                    return 0x0003101E;  // 0x4E
                case RESP_UNSUPPORTED_MEDIA_TYPE:
                    return 0x0003101F;  // 0x4F

                case RESP_INTERNAL:
                    return 0x00031020;  // 0x50
                case RESP_NOT_IMPLEMENTED:
                    return 0x00031021;  // 0x51
                case RESP_BAD_GATEWAY:
                    return 0x00031022;  // 0x52
                case RESP_SERVICE_UNAVAILABLE:
                    return 0x00031023;  // 0x53
                case RESP_GATEWAY_TIMEOUT:
                    return 0x00031024;  // 0x54
                case RESP_HTTP_VERSION_NOT_SUPPORTED:
                    return 0x00031025;  // 0x55

                case RESP_DATABASE_FULL:
                    return 0x00031026;  // 0x60
                case RESP_DATABASE_LOCKED:
                    return 0x00031027;  // 0x61

                // Any code not listed, including 0x27 to 0x2F and values above 0x61, returns
                // 0x0003102C.
                default:
                    return 0x0003102C;
            }
        }

        /// <summary>
        /// Validates a length-prefixed header at Pos and returns its total length, or 0 if it
        /// cannot be used. The three prefix bytes must fit before Limit, and the declared length
        /// must be at least 3 and must end at or before Limit. Example: at Pos 10, length bytes
        /// 0x00 0x0B give 11, which is accepted only if Limit is at least 21.
        /// </summary>
        private static int HeaderLength(byte[] Buffer, int Limit, int Pos)
        {
            if (Pos + 3 > Limit)
                return 0;
            int Len = (Buffer[Pos + 1] << 8) + Buffer[Pos + 2];
            if (Len < 3 || Pos + Len > Limit)
                return 0;
            return Len;
        }

        /// <summary>
        /// Advances Pos past the header it points at, using only the id's type bits. The two-bit
        /// mask means one of the four cases always matches.
        /// </summary>
        public static void IncPos(ref byte[] Buffer, ref ushort Pos)
        {
            int Next = ushort.MaxValue;
            switch (Buffer[Pos] & (HDR_DATA_TYPE_MASK))
            {
                case HDR_DATA_TYPE_STRING:
                case HDR_DATA_TYPE_SEQUENCE:
                    // A length field that is missing, or smaller than 3, leaves Next at
                    // ushort.MaxValue. The scan loops then stop, because Limit can never exceed
                    // 65535. A length of at least 3 guarantees forward progress.
                    if (Pos + 2 < Buffer.Length)
                    {
                        int Len = (Buffer[Pos + 1] << 8) + Buffer[Pos + 2];
                        if (Len >= 3)
                            Next = Pos + Len;
                    }
                    break;
                case HDR_DATA_TYPE_BYTE:
                    Next = Pos + 2;
                    break;
                case HDR_DATA_TYPE_DWORD:
                    Next = Pos + 5;
                    break;
            }
            // The clamp keeps Pos from wrapping when Pos plus the step passes 65535. Instead Pos
            // stops at 65535, which also ends every scan.
            Pos = (ushort) Math.Min(Next, (int) ushort.MaxValue);
        }

        /// <summary>
        /// Finds the first header with id Hdr and decodes its payload as two-byte,
        /// most-significant-first UTF-16 units, dropping the two-byte terminator. Pos is passed by
        /// value, so the caller's position does not move. Pos must point at a header boundary.
        /// </summary>
        public static string GetUnicodeString(byte Hdr, ref byte[] Buffer, ushort Size, ushort Pos)
        {
            string Res = "";
            int Limit = Math.Min((int) Size, Buffer.Length);

            while (Pos < Limit)
            {
                if (Buffer[Pos] == Hdr)
                {
                    int HdrLen = HeaderLength(Buffer, Limit, Pos);
                    // A malformed length ends the search with whatever has been collected, which
                    // is an empty string at this point.
                    if (HdrLen == 0) break;
                    ushort Len = (ushort) (HdrLen - 3);
                    Pos += 3;
                    // A payload of 0 to 2 bytes holds at most the terminator, so the result is an
                    // empty string.
                    if (Len <= 2) break;

                    // Example: "Hi" is sent with header length 9, which gives a payload of 6
                    // bytes, 4 bytes after the terminator, and two characters. An odd trailing
                    // byte is ignored because the loop needs two bytes.
                    Len -= 2; // minus last zero
                    while (Len >= 2)
                    {
                        char str = (char) ((Buffer[Pos] << 8) + Buffer[Pos + 1]);
                        Res += str.ToString();
                        Pos += 2;
                        Len -= 2;
                    }
                    break;
                }
                IncPos(ref Buffer, ref Pos);
            }

            return Res;
        }

        public static string GetDescription(ref byte[] Buffer, ushort Size, ushort Pos)
        {
            return GetUnicodeString(HDR_DESCRIPTION, ref Buffer, Size, Pos);
        }

        public static string GetName(ref byte[] Buffer, ushort Size, ushort Pos)
        {
            return GetUnicodeString(HDR_NAME, ref Buffer, Size, Pos);
        }

        /// <summary>
        /// Same scan as GetUnicodeString but for HDR_TYPE, whose payload is read one byte per
        /// character with a single zero terminator. Example: "text/plain" arrives with header
        /// length 14, giving 11 payload bytes and 10 characters.
        /// </summary>
        public static string GetType(ref byte[] Buffer, ushort Size, ushort Pos)
        {
            string Res = "";

            int Limit = Math.Min((int) Size, Buffer.Length);

            while (Pos < Limit)
            {
                if (Buffer[Pos] == HDR_TYPE)
                {
                    int HdrLen = HeaderLength(Buffer, Limit, Pos);
                    if (HdrLen == 0) break;
                    ushort Len = (ushort)(HdrLen - 3);
                    Pos += 3;
                    // A payload of 0 or 1 byte is empty or holds only the terminator.
                    if (Len <= 1) break;

                    Len--; // minus last zero
                    while (Len > 0)
                    {
                        char str = (char) Buffer[Pos];
                        Res += str.ToString();
                        Pos++;
                        Len--;
                    }
                    break;
                }
                IncPos(ref Buffer, ref Pos);
            }

            return Res;
        }

        /// <summary>
        /// Returns the four bytes after the id, most significant first. A missing header, or one
        /// cut off by Limit, returns 0, the same value that AddConnectionId omits.
        /// </summary>
        public static uint GetConnectionId(ref byte[] Buffer, ushort Size, ushort Pos)
        {
            int Limit = Math.Min((int) Size, Buffer.Length);

            while (Pos < Limit)
            {
                if (Buffer[Pos] == HDR_CONNECTION_ID)
                {
                    // Pos+5 covers the id byte plus four value bytes. Example: bytes CB 00 00 01
                    // 2C give 300.
                    if (Pos + 5 > Limit) break;
                    return (uint) ((Buffer[Pos + 1] << 24) + (Buffer[Pos + 2] << 16) +
                                   (Buffer[Pos + 3] << 8) + Buffer[Pos + 4]);
                }
                IncPos(ref Buffer, ref Pos);
            }

            return 0;
        }

        /// <summary>
        /// Same decoding as GetConnectionId but for HDR_LENGTH. Zero means absent, or a header that
        /// is cut off.
        /// </summary>
        public static uint GetLength(ref byte[] Buffer, ushort Size, ushort Pos)
        {
            int Limit = Math.Min((int) Size, Buffer.Length);

            while (Pos < Limit)
            {
                if (Buffer[Pos] == HDR_LENGTH)
                {
                    if (Pos + 5 > Limit) break;
                    return (uint) ((Buffer[Pos + 1] << 24) + (Buffer[Pos + 2] << 16) +
                                   (Buffer[Pos + 3] << 8) + Buffer[Pos + 4]);
                }
                IncPos(ref Buffer, ref Pos);
            }

            return 0;
        }

        /// <summary>
        /// Finds header Hdr and converts its 16-byte payload into a Guid. The first three fields
        /// arrive most significant first, but the Guid(byte[]) constructor expects them least
        /// significant first. So bytes 3 to 6, 7 to 8 and 9 to 10 are reversed, and the last eight
        /// bytes are copied as they are. The declared length is not read, and 19 bytes, the
        /// three-byte prefix plus 16, must fit before Limit.
        /// </summary>
        public static Guid GetGuid(byte Hdr, ref byte[] Buffer, ushort Size, ushort Pos)
        {
            Guid Res = Guid.Empty;
            int Limit = Math.Min((int) Size, Buffer.Length);

            while (Pos < Limit)
            {
                if (Buffer[Pos] == Hdr)
                {
                    if (Pos + 19 > Limit) break;
                    byte[] b = new byte[16];
                    b[0] = Buffer[Pos + 6];
                    b[1] = Buffer[Pos + 5];
                    b[2] = Buffer[Pos + 4];
                    b[3] = Buffer[Pos + 3];

                    b[4] = Buffer[Pos + 8];
                    b[5] = Buffer[Pos + 7];

                    b[6] = Buffer[Pos + 10];
                    b[7] = Buffer[Pos + 9];

                    b[8] = Buffer[Pos + 11];
                    b[9] = Buffer[Pos + 12];
                    b[10] = Buffer[Pos + 13];
                    b[11] = Buffer[Pos + 14];
                    b[12] = Buffer[Pos + 15];
                    b[13] = Buffer[Pos + 16];
                    b[14] = Buffer[Pos + 17];
                    b[15] = Buffer[Pos + 18];
                    Res = new Guid(b);                    
                    break;
                }
                IncPos(ref Buffer, ref Pos);
            }

            return Res;
        }

        /// <summary>
        /// Convenience wrappers so that callers need not pass the header id.
        /// </summary>
        public static Guid GetTarget(ref byte[] Buffer, ushort Size, ushort Pos)
        {
            return GetGuid(HDR_TARGET, ref Buffer, Size, Pos);
        }

        public static Guid GetWho(ref byte[] Buffer, ushort Size, ushort Pos)
        {
            return GetGuid(HDR_WHO, ref Buffer, Size, Pos);
        }

        /// <summary>
        /// Locates the first body or end-of-body header and returns the offset and length of its
        /// payload in the same buffer, without copying it. The result is true only for the
        /// end-of-body header. A false result with BodyLen 0 covers a missing body, a malformed
        /// length and an empty non-final body alike.
        /// </summary>
        public static bool GetBody(ref byte[] Buffer, ushort Size, ushort Pos, out ushort BodyPos, out ushort BodyLen)
        {
            BodyPos = 0;
            BodyLen = 0;
            int Limit = Math.Min((int) Size, Buffer.Length);

            while (Pos < Limit)
            {
                byte Hdr = Buffer[Pos];
                if ((Hdr == HDR_BODY) || (Hdr == HDR_BODY_END))
                {
                    int HdrLen = HeaderLength(Buffer, Limit, Pos);
                    if (HdrLen == 0) return false;
                    // BodyLen excludes the three-byte prefix. Example: a header at Pos 20 with
                    // length 103 gives BodyPos 23 and BodyLen 100.
                    BodyLen = (ushort)(HdrLen - 3);
                    BodyPos = (ushort)(Pos + 3);
                    return Hdr == HDR_BODY_END;
                }

                IncPos(ref Buffer, ref Pos);
            }

            return false;
        }

        #endregion

        #region Composing packet methods

        /// <summary>
        /// Writes a five-byte header, the id plus four value bytes. The byte order taken from
        /// wclHelpers must match the most-significant-first reading in GetLength and
        /// GetConnectionId. A Value of 0 writes nothing and leaves Ndx unchanged.
        /// </summary>
        public static void AddDwordHeader(byte Hdr, uint Value, ref byte[] Packet, ref ushort Ndx)
        {
            if (Value != 0)
            {
                Packet[Ndx] = Hdr;
                Packet[Ndx + 1] = wclHelpers.HiByte(wclHelpers.HiWord(Value));
                Packet[Ndx + 2] = wclHelpers.LoByte(wclHelpers.HiWord(Value));
                Packet[Ndx + 3] = wclHelpers.HiByte(wclHelpers.LoWord(Value));
                Packet[Ndx + 4] = wclHelpers.LoByte(wclHelpers.LoWord(Value));
                Ndx += 5;
            }
        }

        public static void AddConnectionId(uint ConnectionId, ref byte[] Packet, ref ushort Ndx)
        {
            AddDwordHeader(HDR_CONNECTION_ID, ConnectionId, ref Packet, ref Ndx);
        }

        public static void AddLength(uint Length, ref byte[] Packet, ref ushort Ndx)
        {
            AddDwordHeader(HDR_LENGTH, Length, ref Packet, ref Ndx);
        }

        /// <summary>
        /// Writes the id, a two-byte length of characters*2+5 (three prefix bytes plus two
        /// terminator bytes), each UTF-16 unit high byte first, and a two-byte zero terminator.
        /// Example: "Hi" writes 9 bytes and advances Ndx by 9. An empty string writes nothing.
        /// Packet bounds are not checked, so the caller must reserve the room.
        /// </summary>
        public static void AddUnicodeStr(byte Hdr, string Str, ref byte[] Packet, ref ushort Ndx)
        {
            if (Str != "")
            {
                ushort Len = (ushort) (Str.Length * 2);
                Packet[Ndx] = Hdr;
                Packet[Ndx + 1] = wclHelpers.HiByte((ushort) (Len + 5));
                Packet[Ndx + 2] = wclHelpers.LoByte((ushort) (Len + 5));
                Ndx += 3;
                for (ushort i = 0; i < Str.Length; i++)
                {
                    ushort str = Str[i];
                    Packet[Ndx] = wclHelpers.HiByte(str);
                    Packet[Ndx + 1] = wclHelpers.LoByte(str);
                    Ndx += 2;
                }
                Packet[Ndx] = 0;
                Packet[Ndx + 1] = 0;
                Ndx += 2;
            }
        }

        public static void AddDescription(string Description, ref byte[] Packet, ref ushort Ndx)
        {
            AddUnicodeStr(HDR_DESCRIPTION, Description, ref Packet, ref Ndx);
        }

        public static void AddName(string Name, ref byte[] Packet, ref ushort Ndx)
        {
            AddUnicodeStr(HDR_NAME, Name, ref Packet, ref Ndx);
        }

        /// <summary>
        /// Writes a fixed 19-byte header, the id, length 0x0013 and 16 GUID bytes. This is the
        /// inverse of GetGuid: ToByteArray gives the first three fields least significant first,
        /// and they are reversed to most significant first. Guid.Empty writes nothing, matching
        /// GetGuid's fallback.
        /// </summary>
        public static void AddGuid(byte Hdr, Guid Guid, ref byte[] Packet, ref ushort Ndx)
        {
            if (Guid != Guid.Empty)
            {
                byte[] b = Guid.ToByteArray();
                Packet[Ndx] = Hdr;
                Packet[Ndx + 1] = 0;
                Packet[Ndx + 2] = 19;
                Packet[Ndx + 3] = b[3];
                Packet[Ndx + 4] = b[2];
                Packet[Ndx + 5] = b[1];
                Packet[Ndx + 6] = b[0];
                Packet[Ndx + 7] = b[5];
                Packet[Ndx + 8] = b[4];
                Packet[Ndx + 9] = b[7];
                Packet[Ndx + 10] = b[6];
                Packet[Ndx + 11] = b[8];
                Packet[Ndx + 12] = b[9];
                Packet[Ndx + 13] = b[10];
                Packet[Ndx + 14] = b[11];
                Packet[Ndx + 15] = b[12];
                Packet[Ndx + 16] = b[13];
                Packet[Ndx + 17] = b[14];
                Packet[Ndx + 18] = b[15];
                Ndx += 19;
            }
        }

        /// <summary>
        /// Encodes Str with Encoding.ASCII, which replaces non-ASCII characters with '?', and
        /// writes the id, a length of bytes+4, the bytes and one zero terminator. Example:
        /// "text/plain" writes 14 bytes, which GetType reads back. An empty string writes nothing.
        /// </summary>
        public static void AddAnsiStr(byte Hdr, string Str, ref byte[] Packet, ref ushort Ndx)
        {
            if (Str != "")
            {
                byte[] bstr = Encoding.ASCII.GetBytes(Str);
                ushort Len = (ushort) (bstr.Length);
                Packet[Ndx] = Hdr;
                Packet[Ndx + 1] = wclHelpers.HiByte((ushort) (Len + 4));
                Packet[Ndx + 2] = wclHelpers.LoByte((ushort) (Len + 4));
                Ndx += 3;
                Array.Copy(bstr, 0, Packet, Ndx, Len);
                Ndx += Len;
                Packet[Ndx] = 0;
                Ndx += 1;
            }
        }

        public static void AddMime(string Mime, ref byte[] Packet, ref ushort Ndx)
        {
            AddAnsiStr(HDR_TYPE, Mime, ref Packet, ref Ndx);
        }

        public static void AddTaget(Guid Target, ref byte[] Packet, ref ushort Ndx)
        {
            AddGuid(HDR_TARGET, Target, ref Packet, ref Ndx);
        }

        public static void AddWho(Guid Who, ref byte[] Packet, ref ushort Ndx)
        {
            AddGuid(HDR_WHO, Who, ref Packet, ref Ndx);
        }

        /// <summary>
        /// Fills bytes 0 to 2 with the packet id and Size, high byte then low byte. Ndx is not
        /// involved, so the header writers must start after these three bytes.
        /// </summary>
        public static void AddPacketId(byte Id, ushort Size, ref byte[] Packet)
        {
            Packet[0] = Id;
            Packet[1] = wclHelpers.HiByte(Size);            
            Packet[2] = wclHelpers.LoByte(Size);
        }

        #endregion
    }
}
