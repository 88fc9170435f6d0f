/*
 * Builds Bluetooth LE advertisement payloads as arrays of frames, each holding a data type, a
 * company id and data bytes, and runs an advertiser that sends a list of such advertisements
 * through an abstract hardware layer. Each advertisement class checks its input in the
 * constructor, and its GetFrames then builds the frame array between Enter and Leave. The
 * Eddystone URL class compresses its URL once into a scheme byte and an encoded body that its
 * frames copy, while the raw class splits caller-built length-type-data records into frames. The
 * advertiser's Start takes a named mutex per radio API, reads the advertising interval, opens its
 * message receiver and calls HalStart, undoing these steps if one fails, and Stop reverses them
 * after HalStop succeeds. Radio messages arriving on the receiver drive the begin, end and error
 * events and can also stop the advertiser.
 */
using System;
using System.Runtime.InteropServices;

using wclCommon;

namespace soldeTix
{
  /// <summary>
  /// Eddystone URL beacon: the constructor compresses the URL once, and GetFrames emits a complete
  /// 16-bit UUID list frame followed by a service data frame that carries the compressed URL.
  /// </summary>
  public class soldeTixLeEddystoneUrlBeaconAdvertisement : soldeTixLeTxRssiAdvertisement
  {
    /// <summary>
    /// The URL exactly as passed to the constructor; it is stored only after ParseUrl has accepted
    /// it.
    /// </summary>
    private string FUrl;
    /// <summary>
    /// Compressed URL body without the scheme: literal character bytes plus one-byte codes for
    /// known domain endings. ParseUrl keeps it at 16 bytes or fewer.
    /// </summary>
    private byte[] FUrlEncoded;
    /// <summary>
    /// Scheme code 0 to 3, sent right after the TX power in the service data frame; 0xFF marks an
    /// unknown prefix while parsing.
    /// </summary>
    private byte FUrlScheme;

    private int ParseUrl(string Value)
    {
      int Result = 0;
      int Len = Value.Length;
      if (Len < 8)
      {
        return 331838;
      }

      string Url = Value;
      if (Url.IndexOf("http://www.") == 0)
      { // http://www.
        Url = Url.Substring(11, Url.Length - 11);
        FUrlScheme = 0;
      }
      else
      {
        if (Url.IndexOf("https://www.") == 0)
        { // https://www.
          Url = Url.Substring(12, Url.Length - 12);
          FUrlScheme = 1;
        }
        else
        {
          if (Url.IndexOf("http://") == 0)
          { // http://
            Url = Url.Substring(7, Url.Length - 7);
            FUrlScheme = 2;
          }
          else
          {
            if (Url.IndexOf("https://") == 0)
            { // https://
              Url = Url.Substring(8, Url.Length - 8);
              FUrlScheme = 3;
            }
            else
            {
              FUrlScheme = 0xFF;
            }
          }
        }
      }

      if (FUrlScheme == 0xFF)
      {
        return 331839;
      }

      // Starts the body empty; the loop grows it with Array.Resize as bytes are appended.
      FUrlEncoded = null;
      string ASCII;
      while (Url != "")
      {
        // -1 means the rest is plain text, a positive index means plain text comes before the dot,
        // and 0 means the remainder starts with a dot.
        int Index = Url.IndexOf("."); // '.'

        if (Index == -1)
        {
          ASCII = Url;
          Url = "";
        }
        else
        {
          if (Index > 0)
          {
            ASCII = Url.Substring(0, Index);
            // The dot stays at the front of the remainder, so the next pass sees Index 0 and tries
            // the domain endings.
            Url = Url.Substring(Index, Url.Length - Index);
          }
          else
          {
            int On = 0;
            if (FUrlEncoded != null)
            {
              On = FUrlEncoded.Length;
            }

            // With the body already at 16 bytes, neither a code byte nor a literal dot can be
            // added.
            if (On == 16)
            {
              return 331840;
            }
            else
            {
              // X stays 255 when none of the listed endings is found at the start of the
              // remainder.
              byte X = 255;
              if (Url.IndexOf(".com") == 0)
              { // '.com'
                X = 0;
              }
              else
              {
                if (Url.IndexOf(".org") == 0)
                { // '.org'
                  X = 1;
                }
                else
                {
                  if (Url.IndexOf(".edu") == 0)
                  { // '.edu'
                    X = 2;
                  }
                  else
                  {
                    if (Url.IndexOf(".net") == 0)
                    { // '.net'
                      X = 3;
                    }
                    else
                    {
                      if (Url.IndexOf(".info") == 0)
                      { // '.info'
                        X = 4;
                      }
                      else
                      {
                        if (Url.IndexOf(".biz") == 0)
                        { // '.biz'
                          X = 5;
                        }
                        else
                        {
                          if (Url.IndexOf(".gov") == 0)
                          { // '.gov'
                            X = 6;
                          }
                        }
                      }
                    }
                  }
                }
              }

              // Unlisted ending such as ".io": only the '.' is stored, and the letters after it
              // are picked up as plain text on the next pass.
              if (X == 0xFF)
              {
                if (FUrlEncoded == null)
                {
                  FUrlEncoded = new byte[On + 1];
                }
                else
                {
                  Array.Resize(ref FUrlEncoded, On + 1);
                }
                FUrlEncoded[On] = Convert.ToByte(Url[0]);
                Url = Url.Substring(1, Url.Length - 1);
              }
              else
              {
                // A '/' directly after the ending (position 4, or 5 for ".info") raises the code
                // by 7, so ".com/" becomes 7 and ".info/" becomes 11, and that slash is consumed
                // with the ending.
                Index = Url.IndexOf("/"); // '/'
                if (X != 4 && Index == 4)
                { // '/'
                  X += 7;
                }
                else
                {
                  if (X == 4 && Index == 5)
                    X += 7;
                }

                // The expansion's text: '.info' is 5 characters, the others 4, and one more with '/'.
                if ((X == 4) || (X == 11))
                { // '.info' or '.info/'
                  Index = 5;
                }
                else
                {
                  Index = 4;
                }
                if (X >= 7)
                  Index++;

                if (FUrlEncoded == null)
                {
                  FUrlEncoded = new byte[On + 1];
                }
                else
                {
                  Array.Resize(ref FUrlEncoded, On + 1);
                }

                FUrlEncoded[On] = X;
                // When the ending closes the URL, Index reaches the remaining length, so the
                // remainder becomes empty and the loop ends; with ".com/x", Index is 5 and "x"
                // remains.
                if (Index >= Url.Length)
                {
                  Url = "";
                }
                else
                {
                  Url = Url.Substring(Index, Url.Length - Index);
                }
              }

              // The code byte has already been written, so the plain-text step below does nothing
              // on this pass.
              ASCII = "";
            }
          }
        }

        // Plain text is copied one character per byte. The length check runs before the array
        // grows, so a segment that would push the body past 16 bytes fails the whole parse.
        // Convert.ToByte throws for characters above 255.
        if (ASCII != "")
          {
            int Cb = ASCII.Length;
            int On = 0;
            if (FUrlEncoded != null)
            {
              On = FUrlEncoded.Length;
            }

            if ((Cb + On) > 16)
            {
              return 331840;
            }

            if (FUrlEncoded == null)
            {
              FUrlEncoded = new byte[Cb + On];
            }
            else
            {
              Array.Resize(ref FUrlEncoded, Cb + On);
            }

            for (int I = 0; I < Cb; I++)
              FUrlEncoded[On + I] = Convert.ToByte(ASCII[I]);
          }
      }

      return Result;
    }

    /// <summary>
    /// TxRssi goes to the base class and is later sent as the frame's TX power byte. An empty URL
    /// is refused here, ParseUrl's three error codes are turned into messages, and FUrl is set only
    /// on success.
    /// </summary>
    public soldeTixLeEddystoneUrlBeaconAdvertisement(sbyte TxRssi,
      string Url) : base(TxRssi)
    {
      if (Url == "")
      {
        throw new wclEInvalidArgument("The URL can not be empty.");
      }

      int Error = ParseUrl(Url);
      switch (Error)
      {
        case wclErrors.WCL_E_SUCCESS:
          FUrl = Url;
          break;
        case 331838:
          throw new wclEInvalidArgument("The URL is too short.");
        case 331839:
          throw new wclEInvalidArgument("The URL scheme is not valid.");
        case 331840:
          throw new wclEInvalidArgument("The URL is too long");
        default:
          throw new wclEInvalidArgument("The URL is not valid");
      }
    }

    /// <summary>
    /// The frame type is a struct, so the new array already holds two frames and only their fields
    /// need setting. Frame 1 contains the UUID (low byte first), the frame type, TX power, scheme
    /// and encoded body, so its data is the body length plus 5, at most 21 bytes.
    /// </summary>
    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames)
    {
      this.Enter();

      Frames = new soldeTixLeAdvertisementFrame[2];

      Frames[0].Data = new byte[2];
      Frames[1].Data = new byte[FUrlEncoded.Length + 5];

      Frames[0].CompanyId = 0;
      Frames[0].DataType = soldeTixLeAdDataTypes.Alias16BitUUIDCompleteList;
      Frames[0].Data[0] = wclHelpers.LoByte(soldeTixLeEddystoneService.Uuid);
      Frames[0].Data[1] = wclHelpers.HiByte(soldeTixLeEddystoneService.Uuid);

      Frames[1].CompanyId = 0;
      Frames[1].DataType = soldeTixLeAdDataTypes.Alias16BitUUIDServiceData;
      Frames[1].Data[0] = wclHelpers.LoByte(soldeTixLeEddystoneService.Uuid);
      Frames[1].Data[1] = wclHelpers.HiByte(soldeTixLeEddystoneService.Uuid);
      Frames[1].Data[2] = soldeTixLeEddystoneService.FrameTypeUrl;
      // The cast keeps the two's-complement bits, so -59 is sent as 0xC5.
      Frames[1].Data[3] = (byte)TxRssi;
      Frames[1].Data[4] = FUrlScheme;
      Array.Copy(FUrlEncoded, 0, Frames[1].Data, 5, FUrlEncoded.Length);

      this.Leave();
    }

    public string Url
    {
      get
      {
        return FUrl;
      }
    }
  }

  /// <summary>
  /// Advertises one 16-bit service UUID as a complete 16-bit UUID list frame; the service data
  /// subclass reuses the stored UUID.
  /// </summary>
  public class soldeTixLe16ServiceAdvertisement : soldeTixLeAdvertisement
  {
    private ushort FUuid;

    public soldeTixLe16ServiceAdvertisement(ushort Uuid)
    {
      FUuid = Uuid;
    }

    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames)
    {
      this.Enter();

      Frames = new soldeTixLeAdvertisementFrame[1];

      Frames[0].Data = new byte[2];

      Frames[0].CompanyId = 0;
      Frames[0].DataType = soldeTixLeAdDataTypes.Alias16BitUUIDCompleteList;
      // Low byte first: 0x1234 becomes 0x34, 0x12.
      Frames[0].Data[0] = wclHelpers.LoByte(FUuid);
      Frames[0].Data[1] = wclHelpers.HiByte(FUuid);

      this.Leave();
    }

    public ushort Uuid
    {
      get
      {
        return FUuid;
      }
    }
  }

  /// <summary>
  /// 32-bit variant: one complete 32-bit UUID list frame of four bytes.
  /// </summary>
  public class soldeTixLe32ServiceAdvertisement : soldeTixLeAdvertisement
  {
    private uint FUuid;

    public soldeTixLe32ServiceAdvertisement(uint Uuid)
    {
      FUuid = Uuid;
    }

    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames)
    {
      this.Enter();

      Frames = new soldeTixLeAdvertisementFrame[1];

      Frames[0].Data = new byte[4];

      Frames[0].CompanyId = 0;
      Frames[0].DataType = soldeTixLeAdDataTypes.Alias32BitUUIDCompleteList;
      // Least significant byte first: 0x12345678 becomes 78 56 34 12.
      Frames[0].Data[0] = wclHelpers.LoByte(wclHelpers.LoWord(FUuid));
      Frames[0].Data[1] = wclHelpers.HiByte(wclHelpers.LoWord(FUuid));
      Frames[0].Data[2] = wclHelpers.LoByte(wclHelpers.HiWord(FUuid));
      Frames[0].Data[3] = wclHelpers.HiByte(wclHelpers.HiWord(FUuid));

      this.Leave();
    }

    public uint Uuid
    {
      get
      {
        return FUuid;
      }
    }
  }

  /// <summary>
  /// 128-bit variant: one complete 128-bit UUID list frame of 16 bytes.
  /// </summary>
  public class soldeTixLe128ServiceAdvertisement : soldeTixLeAdvertisement
  {
    private Guid FUuid;

    public soldeTixLe128ServiceAdvertisement(Guid Uuid)
    {
      FUuid = Uuid;
    }

    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames)
    {
      this.Enter();

      Frames = new soldeTixLeAdvertisementFrame[1];

      Frames[0].Data = new byte[16];

      // Guid.ToByteArray stores its first three fields little-endian. The swaps below undo that,
      // so the bytes follow the written GUID: 00112233-4455-6677-8899-aabbccddeeff gives 00 11 22
      // 33 44 55 66 77 88 99 aa bb cc dd ee ff.
      byte[] Data = FUuid.ToByteArray();

      Frames[0].CompanyId = 0;
      Frames[0].DataType = soldeTixLeAdDataTypes.UUIDs128BitComplete;
      Frames[0].Data[0] = Data[3];
      Frames[0].Data[1] = Data[2];
      Frames[0].Data[2] = Data[1];
      Frames[0].Data[3] = Data[0];
      Frames[0].Data[4] = Data[5];
      Frames[0].Data[5] = Data[4];
      Frames[0].Data[6] = Data[7];
      Frames[0].Data[7] = Data[6];
      Frames[0].Data[8] = Data[8];
      Frames[0].Data[9] = Data[9];
      Frames[0].Data[10] = Data[10];
      Frames[0].Data[11] = Data[11];
      Frames[0].Data[12] = Data[12];
      Frames[0].Data[13] = Data[13];
      Frames[0].Data[14] = Data[14];
      Frames[0].Data[15] = Data[15];

      this.Leave();
    }

    public Guid Uuid
    {
      get
      {
        return FUuid;
      }
    }
  }

  /// <summary>
  /// Service data for a 16-bit UUID: the UUID comes from the base class, but the frame uses the
  /// service data type and appends the caller's bytes.
  /// </summary>
  public class soldeTixLe16ServiceDataAdvertisement : soldeTixLe16ServiceAdvertisement
  {
    private byte[] FData;

    public soldeTixLe16ServiceDataAdvertisement(ushort Uuid,
      byte[] Data) : base(Uuid)
    {
      if ((Data == null) || (Data.Length == 0))
      {
        throw new wclEInvalidArgument("The data can not be empty.");
      }

      // 27 data bytes plus the 2 UUID bytes keep the frame data at 29 bytes or fewer.
      if (Data.Length > 27)
      {
        throw new wclEInvalidArgument("The data length must be less than 28 bytes long.");
      }

      // The array is kept by reference, not copied, so later changes by the caller show up in the
      // frames.
      FData = Data;
    }

    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames)
    {
      this.Enter();

      Frames = new soldeTixLeAdvertisementFrame[1];

      Frames[0].Data = new byte[FData.Length + 2];

      Frames[0].CompanyId = 0;
      Frames[0].DataType = soldeTixLeAdDataTypes.Alias16BitUUIDServiceData;
      Frames[0].Data[0] = wclHelpers.LoByte(Uuid);
      Frames[0].Data[1] = wclHelpers.HiByte(Uuid);

      System.Array.Copy(FData, 0, Frames[0].Data, 2, FData.Length);

      this.Leave();
    }

    public byte[] Data
    {
      get
      {
        return FData;
      }
    }
  }

  /// <summary>
  /// Service data for a 32-bit UUID; up to 25 data bytes plus the 4 UUID bytes also make at most
  /// 29.
  /// </summary>
  public class soldeTixLe32ServiceDataAdvertisement : soldeTixLe32ServiceAdvertisement
  {
    private byte[] FData;

    public soldeTixLe32ServiceDataAdvertisement(uint Uuid,
      byte[] Data) : base(Uuid)
    {
      if ((Data == null) || (Data.Length == 0))
      {
        throw new wclEInvalidArgument("The data can not be empty.");
      }

      if (Data.Length > 25)
      {
        throw new wclEInvalidArgument("The data length must be less than 26 bytes long.");
      }

      FData = Data;
    }

    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames)
    {
      this.Enter();

      Frames = new soldeTixLeAdvertisementFrame[1];

      Frames[0].Data = new byte[FData.Length + 4];

      Frames[0].CompanyId = 0;
      Frames[0].DataType = soldeTixLeAdDataTypes.Alias32BitUUIDServiceData;
      Frames[0].Data[0] = wclHelpers.LoByte(wclHelpers.LoWord(Uuid));
      Frames[0].Data[1] = wclHelpers.HiByte(wclHelpers.LoWord(Uuid));
      Frames[0].Data[2] = wclHelpers.LoByte(wclHelpers.HiWord(Uuid));
      Frames[0].Data[3] = wclHelpers.HiByte(wclHelpers.HiWord(Uuid));

      System.Array.Copy(FData, 0, Frames[0].Data, 4, FData.Length);

      this.Leave();
    }

    public byte[] Data
    {
      get
      {
        return FData;
      }
    }
  }

  /// <summary>
  /// Service data for a 128-bit UUID; at most 9 data bytes follow the 16-byte UUID, so the frame
  /// data is at most 25 bytes.
  /// </summary>
  public class soldeTixLe128ServiceDataAdvertisement : soldeTixLe128ServiceAdvertisement
  {
    private byte[] FData;

    public soldeTixLe128ServiceDataAdvertisement(Guid Uuid,
      byte[] Data) : base(Uuid)
    {
      if ((Data == null) || (Data.Length == 0))
      {
        throw new wclEInvalidArgument("The data can not be empty.");
      }

      if (Data.Length > 9)
      {
        throw new wclEInvalidArgument("The data length must be less than 10 bytes long.");
      }

      FData = Data;
    }

    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames)
    {
      this.Enter();

      Frames = new soldeTixLeAdvertisementFrame[1];

      Frames[0].Data = new byte[FData.Length + 16];

      // Same byte reordering as in the base class's GetFrames; the caller's data then starts at
      // offset 16.
      byte[] Temp = Uuid.ToByteArray();
      Frames[0].CompanyId = 0;
      Frames[0].DataType = soldeTixLeAdDataTypes.UUIDs128BitServiceData;
      Frames[0].Data[0] = Temp[3];
      Frames[0].Data[1] = Temp[2];
      Frames[0].Data[2] = Temp[1];
      Frames[0].Data[3] = Temp[0];
      Frames[0].Data[4] = Temp[5];
      Frames[0].Data[5] = Temp[4];
      Frames[0].Data[6] = Temp[7];
      Frames[0].Data[7] = Temp[6];
      Frames[0].Data[8] = Temp[8];
      Frames[0].Data[9] = Temp[9];
      Frames[0].Data[10] = Temp[10];
      Frames[0].Data[11] = Temp[11];
      Frames[0].Data[12] = Temp[12];
      Frames[0].Data[13] = Temp[13];
      Frames[0].Data[14] = Temp[14];
      Frames[0].Data[15] = Temp[15];
      System.Array.Copy(FData, 0, Frames[0].Data, 16, FData.Length);

      this.Leave();
    }

    public byte[] Data
    {
      get
      {
        return FData;
      }
    }
  }

  /// <summary>
  /// Sends one frame of a caller-chosen data type with the bytes exactly as given.
  /// </summary>
  public class soldeTixLeCustomAdvertisement : soldeTixLeAdvertisement
  {
    private byte[] FData;
    private byte FDataType;

    public soldeTixLeCustomAdvertisement(byte DataType,
      byte[] Data)
    {
      if ((Data == null) || (Data.Length == 0))
      {
        throw new wclEInvalidArgument("The data can not be empty.");
      }

      if (Data.Length > 29)
      {
        throw new wclEInvalidArgument("The data length must be less than 30 bytes long.");
      }

      // A fixed set of type values is refused. 255 is the ManufacturerData value, so manufacturer
      // data cannot be sent through this class and goes through the manufacturer class with its
      // company id.
      if ((DataType == 0) ||
        (DataType == 1) ||
        (DataType == 8) ||
        (DataType == 9) ||
        (DataType == 27) ||
        (DataType == 28) ||
        (DataType == 255))
      {
        throw new wclEInvalidArgument("Invalid data type.");
      }

      FData = Data;
      FDataType = DataType;
    }

    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames)
    {
      this.Enter();

      Frames = new soldeTixLeAdvertisementFrame[1];

      Frames[0].CompanyId = 0;
      Frames[0].DataType = FDataType;
      // The stored array itself becomes the frame data without a copy, so the frame, the Data
      // property and the caller all share one array.
      Frames[0].Data = FData;

      this.Leave();
    }

    public byte[] Data
    {
      get
      {
        return FData;
      }
    }

    public byte DataType
    {
      get
      {
        return FDataType;
      }
    }
  }

  /// <summary>
  /// Manufacturer-specific data: the company id travels in the frame's CompanyId field, separate
  /// from Data.
  /// </summary>
  public class soldeTixLeManufacturerAdvertisement : soldeTixLeAdvertisement
  {
    private ushort FCompanyId;
    private byte[] FData;

    public soldeTixLeManufacturerAdvertisement(ushort CompanyId,
      byte[] Data)
    {
      if ((Data == null) || (Data.Length == 0))
      {
        throw new wclEInvalidArgument("The data can not be empty.");
      }

      // 27 data bytes plus the two company id bytes make at most 29.
      if (Data.Length > 27)
      {
        throw new wclEInvalidArgument("The data length must be less than 28 bytes long.");
      }

      FCompanyId = CompanyId;
      FData = Data;
    }

    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames)
    {
      this.Enter();

      Frames = new soldeTixLeAdvertisementFrame[1];

      Frames[0].CompanyId = FCompanyId;
      Frames[0].DataType = soldeTixLeAdDataTypes.ManufacturerData;
      Frames[0].Data = FData;

      this.Leave();
    }

    public ushort CompanyId
    {
      get
      {
        return FCompanyId;
      }
    }

    public byte[] Data
    {
      get
      {
        return FData;
      }
    }
  }

  /// <summary>
  /// Takes a pre-built payload of length-type-data records and turns each record into one frame.
  /// </summary>
  public class soldeTixLeRawAdvertisement : soldeTixLeAdvertisement
  {
    private byte[] FData;

    //  Checks data and returns the data frames count
    private byte GetFramesCount(byte[] Data)
    {
      if ((Data == null) || (Data.Length == 0))
      {
        throw new wclEInvalidArgument("The data can not be empty.");
      }

      if (Data.Length > 29)
      {
        throw new wclEInvalidArgument("The data length must be less than 30 bytes long.");
      }

      // Each record is a length byte L followed by L bytes, starting with the type byte. For
      // example, {03 16 34 12 04 FF 34 12 AA} holds two records: type 0x16 with data 34 12, and
      // type 0xFF with data 34 12 AA. The count returned here is 2.
      byte Result = 0;
      int Cb = Data.Length;
      byte I = 0;

      // Each pass reads a record's length, checks it against the bytes left, checks the type
      // against the refused set, then jumps over the record. A length that points past the end
      // throws instead of being clipped.
      while (I < Cb)
      {
        // <len>
        byte Temp = Data[I];
        I++;

        // Check the len
        if (Temp > (Cb - I))
        {
          throw new wclEInvalidArgument("Invalid advertisement format.");
        }

        // <type>
        byte DataType = Data[I];

        // Check the type
        if ((DataType == 0) || (DataType == 1) || (DataType == 8) || (DataType == 9)
            || (DataType == 27) || (DataType == 28) || (DataType == 2) || (DataType == 3)
            || (DataType == 4) || (DataType == 5) || (DataType == 6) || (DataType == 7)
            || (DataType == 10) || (DataType == 13) || (DataType == 14) || (DataType == 15)
            || (DataType == 16) || (DataType == 17) || (DataType == 18) || (DataType == 23)
            || (DataType == 24) || (DataType == 25) || (DataType == 26) || (DataType == 29)
            || (DataType == 30) || (DataType == 61))
        {
          // This refused set is wider than the custom class's, so many types allowed there cannot
          // appear in a raw payload.
          throw new wclEInvalidArgument("Unsupported data type.");
        }

        // Move pointer
        I += Temp;
        Result++;
      }

      return Result;
    }

    /// <summary>
    /// Validation runs once here, so a malformed payload fails at construction; the count is
    /// discarded.
    /// </summary>
    public soldeTixLeRawAdvertisement(byte[] Data)
    {
      GetFramesCount(Data);

      FData = Data;
    }

    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames)
    {
      this.Enter();

      // The payload is parsed again to size the array, so GetFramesCount throws here if the shared
      // array no longer validates.
      Frames = new soldeTixLeAdvertisementFrame[GetFramesCount(FData)];

      // Data parsing
      byte J = 0;
      int Index = 0;
      int Cbt = FData.Length;

      // Second walk over the same records. For each one, the length is reduced by one for the type
      // byte, and for 0xFF records the next two bytes become CompanyId, low byte first, and are
      // removed from the data. For example, {04 FF 34 12 AA} gives type 0xFF, CompanyId 0x1234 and
      // data {AA}.
      while (J < Cbt)
      {
        // <len>
        byte Len = FData[J];
        J++;

        // <type>
        Frames[Index].DataType = FData[J];
        Len--;
        J++;

        if (Frames[Index].DataType == soldeTixLeAdDataTypes.ManufacturerData)
        {
          Frames[Index].CompanyId = (ushort)(FData[J] | (FData[J + 1] << 8));
          J += 2;
          Len -= 2;
        }
        else
        {
          Frames[Index].CompanyId = 0;
        }

        // <data>
        Frames[Index].Data = new byte[Len];
        System.Array.Copy(FData, J, Frames[Index].Data, 0, Len);

        // Move on the next block
        J += Len;
        Index++;
      }

      this.Leave();
    }

    public byte[] Data
    {
      get
      {
        return FData;
      }
    }
  }

  /// <summary>
  /// Runs LE advertising of a list of advertisements: subclasses implement HalStart and HalStop,
  /// and this class manages the shared state, the per-radio mutex, the message receiver and the
  /// events.
  /// </summary>
  public abstract class soldeTixLeAdvertiserConnection : wclCommunication.wclCustomConnection
  {
    /// <summary>
    /// The list passed to Start, held by reference while advertising and cleared by Stop or by a
    /// failed Start.
    /// </summary>
    private System.Collections.Generic.List<soldeTixLeAdvertisement> FAdvertisements;
    private bool FAdvertising;
    /// <summary>
    /// Index from the last begin message, or -1 when no advertisement is active; used to match end
    /// messages and to send a final end event on Stop.
    /// </summary>
    private int FIndex;
    /// <summary>
    /// Filled by Radio.GetLeAdvParams in Start and reset to 0 whenever advertising is not running;
    /// subclasses read it through Interval.
    /// </summary>
    private ushort FInterval;
    private byte FMultiplier;
    /// <summary>
    /// Handle of the named mutex that Start creates for the radio's API name; IntPtr.Zero while not
    /// held.
    /// </summary>
    private IntPtr FMutex;
    private soldeTixRadio FRadio;
    private bool FAnonymous;
    private bool FIncludeTxRssi;
    private sbyte FPreferredTxRssi;
    private bool FUseExtendedAdvertisement;

    /// <summary>
    /// Hardware hooks. Start and Stop treat any result other than WCL_E_SUCCESS as failure and then
    /// leave their state unchanged.
    /// </summary>
    protected abstract int HalStart();

    protected abstract int HalStop();

    #region Message handlers
    /// <summary>
    /// Handles only category 3 messages from this radio's API. A begin message records its index;
    /// an end message is reported only when its index matches the recorded one, which is then
    /// cleared; an error message is passed on with its index; id 2 stops the advertiser.
    /// </summary>
    protected override void MessageReceived(wclCommon.wclMessage Message)
    {
      base.MessageReceived(Message);

      if (Message.Category == 3)
      {
        soldeTixMessage BluetoothMessage = (soldeTixMessage)(Message);
        if (BluetoothMessage.Api == FRadio.Api)
        {
          switch (BluetoothMessage.Id)
          {
            case 40:
              FIndex = ((soldeTixLeAdvertisingBeginMessage)(Message)).Index;
              DoAdvertisingBegin(FIndex);
              break;
            case 41:
              if (FIndex == ((soldeTixLeAdvertisingEndMessage)(Message)).Index)
              {
                DoAdvertisingEnd(FIndex);
                FIndex = -1;
              }
              break;
            case 42:
              DoAdvertisingError(((soldeTixLeAdvertisingErrorMessage)(Message)).Index, ((soldeTixLeAdvertisingErrorMessage)(Message)).Error);
              break;
            case 2:
              Stop();
              break;
          }
        }
      }
    }
    #endregion

    /// <summary>
    /// The Do methods raise their events, skipping any with no handler, and are virtual so
    /// subclasses can add handling.
    /// </summary>
    protected virtual void DoAdvertisingBegin(int Index)
    {
      if (OnAdvertisingBegin != null)
      {
        OnAdvertisingBegin(this, Index);
      }
    }

    protected virtual void DoAdvertisingEnd(int Index)
    {
      if (OnAdvertisingEnd != null)
      {
        OnAdvertisingEnd(this, Index);
      }
    }

    protected virtual void DoAdvertisingError(int Index, int Error)
    {
      if (OnAdvertisingError != null)
      {
        OnAdvertisingError(this, Index, Error);
      }
    }

    protected virtual void DoStarted()
    {
      if (OnStarted != null)
      {
        OnStarted(this, System.EventArgs.Empty);
      }
    }

    protected virtual void DoStopped()
    {
      if (OnStopped != null)
      {
        OnStopped(this, System.EventArgs.Empty);
      }
    }

    protected ushort Interval
    {
      get
      {
        return FInterval;
      }
    }

    /// <summary>
    /// Radio is required. The other settings start at their defaults: not advertising, no active
    /// index, multiplier 1 and preferred TX power -127.
    /// </summary>
    public soldeTixLeAdvertiserConnection(soldeTixRadio Radio)
    {
      if (Radio == null)
      {
        throw new wclECritical("Radio parameter can not be nil!");
      }

      FAdvertising = false;
      FIndex = -1;
      FInterval = 0;
      FMultiplier = 1;
      FMutex = IntPtr.Zero;
      FRadio = Radio;
      FAnonymous = false;
      FIncludeTxRssi = false;
      FPreferredTxRssi = -127;
      FUseExtendedAdvertisement = false;

      OnAdvertisingBegin = null;
      OnAdvertisingEnd = null;
      OnAdvertisingError = null;
      OnStarted = null;
      OnStopped = null;
    }

    ~soldeTixLeAdvertiserConnection()
    {
      // Stop returns an error code without doing anything when advertising is not running, so
      // finalizing an idle advertiser has no effect.
      Stop();
    }

    /// <summary>
    /// The steps run in order, each only if the ones before succeeded: named mutex, advertising
    /// interval, message receiver, then HalStart with Advertisements already set. On failure, the
    /// receiver is closed, the list and interval are cleared and the mutex handle is closed, so a
    /// later Start begins from the same state.
    /// </summary>
    public int Start(System.Collections.Generic.List<soldeTixLeAdvertisement> Advertisements)
    {
      int Result;

      if (FAdvertising)
      {
        return 331827;
      }

      // Checks if any advertisements passed
      if ((Advertisements == null) || (Advertisements.Count == 0))
      {
        return 65536;
      }

      // Opens mutex for the radio
      FMutex = wclHelpers.CreateMutex("WCL_ADVERTISING_" + Radio.ApiName, false, false);
      if (FMutex == IntPtr.Zero)
      {
        return 331835;
      }

      // The mutex name depends only on the radio's API name. If another holder created it first,
      // the last error is ERROR_ALREADY_EXISTS, Start fails, and the handle just opened is closed
      // below.
      if (Marshal.GetLastWin32Error() == wclWinAPI.ERROR_ALREADY_EXISTS)
      { // Already exists
        Result = 331834;
      }
      else
      {
        // Gets the hardware parameters
        Result = Radio.GetLeAdvParams(out FInterval);
        if (Result == wclErrors.WCL_E_SUCCESS)
        {
          // Starts a receiver
          Result = Receiver.Open();
          if (Result == wclErrors.WCL_E_SUCCESS)
          {
            // Saves the list with advertisements
            FAdvertisements = Advertisements;

            // Starts a service
            Result = HalStart();
            if (Result == wclErrors.WCL_E_SUCCESS)
            {
              FAdvertising = true;
              DoStarted();
            }
            else
            {
              Receiver.Close();
              FAdvertisements = null;
            }
          }

          if (Result != wclErrors.WCL_E_SUCCESS)
          {
            FInterval = 0;
          }
        }
      }

      if (Result != wclErrors.WCL_E_SUCCESS)
      {
        wclWinAPI.CloseHandle(FMutex);
        FMutex = IntPtr.Zero;
      }

      return Result;
    }

    /// <summary>
    /// Teardown happens only when HalStop succeeds. Otherwise the advertiser stays marked as
    /// advertising with its receiver and mutex held, so Stop can be tried again. An index that is
    /// still active gets its end event before OnStopped.
    /// </summary>
    public int Stop()
    {
      if (!FAdvertising)
      {
        return 331828;
      }

      int Result = HalStop();
      if (Result == wclErrors.WCL_E_SUCCESS)
      {
        FAdvertising = false;

        // Closes a receiver
        Receiver.Close();

        // Closes mutex
        wclWinAPI.CloseHandle(FMutex);
        FMutex = IntPtr.Zero;

        if (FIndex > -1)
        {
          DoAdvertisingEnd(FIndex);
          FIndex = -1;
        }

        DoStopped();

        // Frees advertisements
        FAdvertisements = null;

        FInterval = 0;
      }

      return Result;
    }

    public System.Collections.Generic.List<soldeTixLeAdvertisement> Advertisements
    {
      get
      {
        return FAdvertisements;
      }
    }

    public bool Advertising
    {
      get
      {
        return FAdvertising;
      }
    }

    /// <summary>
    /// No range check, and unlike the settings below, it can be changed while advertising.
    /// </summary>
    public byte Multiplier
    {
      get
      {
        return FMultiplier;
      }
      set
      {
        FMultiplier = value;
      }
    }

    public soldeTixRadio Radio
    {
      get
      {
        return FRadio;
      }
    }

    public bool Anonymous
    {
      get
      {
        return FAnonymous;
      }
      set
      {
        // A change is refused while advertising, but assigning the current value is accepted even
        // then; the next two setters behave the same way.
        if (value != FAnonymous)
        {
          if (FAdvertising)
          {
            throw new wclEBluetoothLeBeacon("Bluetooth LE Advertiser is running.");
          }

          FAnonymous = value;
        }
      }
    }

    public bool IncludeTxRssi
    {
      get
      {
        return FIncludeTxRssi;
      }
      set
      {
        if (value != FIncludeTxRssi)
        {
          if (FAdvertising)
          {
            throw new wclEBluetoothLeBeacon("Bluetooth LE Advertiser is running.");
          }

          FIncludeTxRssi = value;
        }
      }
    }

    public sbyte PreferredTxRssi
    {
      get
      {
        return FPreferredTxRssi;
      }
      set
      {
        if (value != FPreferredTxRssi)
        {
          if (FAdvertising)
          {
            throw new wclEBluetoothLeBeacon("Bluetooth LE Advertiser is running.");
          }

          // -127, the default, and -100 through +20 are accepted; for example -110 and 21 both
          // throw.
          if (((value > -127) && (value < -100)) ||
            (value > 20))
          {
            throw new wclEInvalidArgument("The TX RSSI value must be in range betwee -100 and +20");
          }

          FPreferredTxRssi = value;
        }
      }
    }

    public bool UseExtendedAdvertisement
    {
      get
      {
        return FUseExtendedAdvertisement;
      }
      set
      {
        if (value != FUseExtendedAdvertisement)
        {
          if (FAdvertising)
          {
            throw new wclEBluetoothLeBeacon("Bluetooth LE Advertiser is running.");
          }

          FUseExtendedAdvertisement = value;
        }
      }
    }

    #region Events
    /// <summary>
    /// Raised from DoAdvertisingBegin and DoAdvertisingEnd with the advertisement index taken from
    /// the radio message.
    /// </summary>
    public event soldeTixLeAdvertiserAdvertisementEvent OnAdvertisingBegin;
    public event soldeTixLeAdvertiserAdvertisementEvent OnAdvertisingEnd;
    public event soldeTixLEAdvertiserAdvertisingError OnAdvertisingError;

    /// <summary>
    /// Raised after HalStart succeeds in Start and after HalStop succeeds in Stop.
    /// </summary>
    public event System.EventHandler OnStarted;
    public event System.EventHandler OnStopped;
    #endregion
  }
}
