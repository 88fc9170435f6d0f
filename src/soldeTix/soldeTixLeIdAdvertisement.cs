/*
 * Builds the manufacturer and service data frames a device would broadcast as a beacon.
 * soldeTixLeIdAdvertisement adds major, minor and a Guid to the TX-power base, and
 * soldeTixLeCompanyIdAdvertisement adds a company id. Each concrete class's GetFrames fills a new
 * frame array while holding the base class lock. The iBeacon, proximity beacon and AltBeacon
 * layouts match the offsets ParseManufacturerRawFrame reads back, and the Eddystone UID class
 * emits a UUID list frame plus a service data frame.
 */
namespace soldeTix {
  using System;

  using wclCommon;

  /// <summary>
  /// Values are fixed at construction and exposed read-only; the TxRssi range check happens in the
  /// base constructor.
  /// </summary>
  public abstract class soldeTixLeIdAdvertisement : soldeTixLeTxRssiAdvertisement {
    private ushort FMajor;
    private ushort FMinor;
    private Guid FUuid;

    public soldeTixLeIdAdvertisement(sbyte TxRssi, ushort Major, ushort Minor, Guid Uuid) : base(TxRssi) {
      FMajor = Major;
      FMinor = Minor;
      FUuid = Uuid;
    }

    public ushort Major {
      get { return FMajor; }
    }

    public ushort Minor {
      get { return FMinor; }
    }

    public Guid Uuid {
      get { return FUuid; }
    }
  }

  /// <summary>
  /// Always advertises under company id 0x004C; soldeTixLeProximityBeaconAdvertisement builds the
  /// same payload under another company id.
  /// </summary>
  public class soldeTixLeiBeaconAdvertisement : soldeTixLeIdAdvertisement {

    public soldeTixLeiBeaconAdvertisement(sbyte TxRssi, ushort Major, ushort Minor, Guid Uuid)
      : base(TxRssi, Major, Minor, Uuid) {
    }

    /// <summary>
    /// Enter and Leave bracket the whole build, and Frames is a new array on each call.
    /// </summary>
    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames) {
      Enter();

      Frames = new soldeTixLeAdvertisementFrame[1];

      // 23 bytes: 2-byte prefix, 16-byte UUID, 2-byte major, 2-byte minor, 1-byte TX power.
      Frames[0].Data = new byte[23];

      var guid = Uuid;
      // Guid.ToByteArray stores the first three fields little-endian, so the swaps below put them
      // big-endian: a Guid written 00112233-4455-6677-8899-AABBCCDDEEFF yields payload bytes 00 11
      // 22 33 44 55 66 77 88 99 AA through FF.
      var uuid = guid.ToByteArray();

      Frames[0].CompanyId = 0x004C;           // Apple
      Frames[0].DataType = 0xFF;              // Manufacturer specific data

      Frames[0].Data[0] = 0x02;               // Apple iBeacon tag
      Frames[0].Data[1] = 0x15;               // Size of remainder of data
      Frames[0].Data[2] = uuid[3];            // uuid (big endian)
      Frames[0].Data[3] = uuid[2];
      Frames[0].Data[4] = uuid[1];
      Frames[0].Data[5] = uuid[0];
      Frames[0].Data[6] = uuid[5];
      Frames[0].Data[7] = uuid[4];
      Frames[0].Data[8] = uuid[7];
      Frames[0].Data[9] = uuid[6];
      Frames[0].Data[10] = uuid[8];
      Frames[0].Data[11] = uuid[9];
      Frames[0].Data[12] = uuid[10];
      Frames[0].Data[13] = uuid[11];
      Frames[0].Data[14] = uuid[12];
      Frames[0].Data[15] = uuid[13];
      Frames[0].Data[16] = uuid[14];
      Frames[0].Data[17] = uuid[15];
      // Written high byte first, matching the parser, which reads Data[18] as the high byte of
      // major.
      Frames[0].Data[18] = wclHelpers.HiByte(Major); ;  // Major (big endian)
      Frames[0].Data[19] = wclHelpers.LoByte(Major);
      Frames[0].Data[20] = wclHelpers.HiByte(Minor);    // Minor (big endian)
      Frames[0].Data[21] = wclHelpers.LoByte(Minor);
      // The sbyte is stored as its two's complement byte, e.g. -59 becomes 0xC5.
      Frames[0].Data[22] = (byte)TxRssi;      // The Received Signal Strength Indicator (RSSI) measured 1 meter away from the iBeacon.

      Leave();
    }
  }

  /// <summary>
  /// Holds the company id that the derived classes' frames are sent under.
  /// </summary>
  public abstract class soldeTixLeCompanyIdAdvertisement : soldeTixLeIdAdvertisement {
    private ushort FCompanyId;

    public soldeTixLeCompanyIdAdvertisement(sbyte TxRssi, ushort Major, ushort Minor, Guid Uuid,
      ushort CompanyId) : base(TxRssi, Major, Minor, Uuid) {
      FCompanyId = CompanyId;
    }

    public ushort CompanyId {
      get { return FCompanyId; }
    }
  }

  /// <summary>
  /// Same 23-byte layout and prefix as the iBeacon class; only the company id differs.
  /// </summary>
  public class soldeTixLeProximityBeaconAdvertisement : soldeTixLeCompanyIdAdvertisement {

    public soldeTixLeProximityBeaconAdvertisement(sbyte TxRssi, ushort Major, ushort Minor,
      Guid Uuid, ushort CompanyId) : base(TxRssi, Major, Minor, Uuid, CompanyId) {
    }

    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames) {
      Enter();

      Frames = new soldeTixLeAdvertisementFrame[1];

      Frames[0].Data = new byte[23];

      var guid = Uuid;
      var uuid = guid.ToByteArray();

      // Taken from the constructor; the watcher's parser ignores company id, so it still reports
      // these frames as proximity beacons.
      Frames[0].CompanyId = CompanyId;
      Frames[0].DataType = 0xFF;              // Manufacturer specific data

      Frames[0].Data[0] = 0x02;               // Apple iBeacon tag
      Frames[0].Data[1] = 0x15;               // Size of remainder of data
      Frames[0].Data[2] = uuid[3];            // uuid (big endian)
      Frames[0].Data[3] = uuid[2];
      Frames[0].Data[4] = uuid[1];
      Frames[0].Data[5] = uuid[0];
      Frames[0].Data[6] = uuid[5];
      Frames[0].Data[7] = uuid[4];
      Frames[0].Data[8] = uuid[7];
      Frames[0].Data[9] = uuid[6];
      Frames[0].Data[10] = uuid[8];
      Frames[0].Data[11] = uuid[9];
      Frames[0].Data[12] = uuid[10];
      Frames[0].Data[13] = uuid[11];
      Frames[0].Data[14] = uuid[12];
      Frames[0].Data[15] = uuid[13];
      Frames[0].Data[16] = uuid[14];
      Frames[0].Data[17] = uuid[15];
      Frames[0].Data[18] = wclHelpers.HiByte(Major); ;  // Major (big endian)
      Frames[0].Data[19] = wclHelpers.LoByte(Major);
      Frames[0].Data[20] = wclHelpers.HiByte(Minor);    // Minor (big endian)
      Frames[0].Data[21] = wclHelpers.LoByte(Minor);
      Frames[0].Data[22] = (byte)TxRssi;      // The Received Signal Strength Indicator (RSSI) measured 1 meter away from the iBeacon.

      Leave();
    }
  }

  public class soldeTixLeAltBeaconAdvertisement : soldeTixLeCompanyIdAdvertisement {
    private byte FReserved;

    public soldeTixLeAltBeaconAdvertisement(sbyte TxRssi, ushort Major, ushort Minor, Guid Uuid,
      ushort CompanyId, byte Reserved) : base(TxRssi, Major, Minor, Uuid, CompanyId) {
      FReserved = Reserved;
    }

    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames) {
      Enter();

      Frames = new soldeTixLeAdvertisementFrame[1];

      // One byte longer than the iBeacon layout to hold the reserved byte at offset 23.
      Frames[0].Data = new byte[24];

      var guid = Uuid;
      var uuid = guid.ToByteArray();

      Frames[0].CompanyId = CompanyId;
      Frames[0].DataType = 0xFF;              // Manufacturer specific data

      // The parser tests this two-byte prefix to tell AltBeacon from the 02 15 layout.
      Frames[0].Data[0] = 0xBE;                // AltBeacon tag
      Frames[0].Data[1] = 0xAC;
      Frames[0].Data[2] = uuid[3];            // uuid (big endian)
      Frames[0].Data[3] = uuid[2];
      Frames[0].Data[4] = uuid[1];
      Frames[0].Data[5] = uuid[0];
      Frames[0].Data[6] = uuid[5];
      Frames[0].Data[7] = uuid[4];
      Frames[0].Data[8] = uuid[7];
      Frames[0].Data[9] = uuid[6];
      Frames[0].Data[10] = uuid[8];
      Frames[0].Data[11] = uuid[9];
      Frames[0].Data[12] = uuid[10];
      Frames[0].Data[13] = uuid[11];
      Frames[0].Data[14] = uuid[12];
      Frames[0].Data[15] = uuid[13];
      Frames[0].Data[16] = uuid[14];
      Frames[0].Data[17] = uuid[15];
      Frames[0].Data[18] = wclHelpers.HiByte(Major); ;  // Major (big endian)
      Frames[0].Data[19] = wclHelpers.LoByte(Major);
      Frames[0].Data[20] = wclHelpers.HiByte(Minor);    // Minor (big endian)
      Frames[0].Data[21] = wclHelpers.LoByte(Minor);
      Frames[0].Data[22] = (byte)TxRssi;     // The Received Signal Strength Indicator (RSSI) measured 1 meter away from the iBeacon.
      Frames[0].Data[23] = FReserved;

      Leave();
    }

    public byte Reserved {
      get { return FReserved; }
    }
  }

  /// <summary>
  /// Derives straight from the TX-power base, so it has no major, minor or company id.
  /// </summary>
  public class soldeTixLeEddystoneUidBeaconAdvertisement : soldeTixLeTxRssiAdvertisement {
    private Guid FUuid;

    public soldeTixLeEddystoneUidBeaconAdvertisement(sbyte TxRssi, Guid Uuid) : base(TxRssi) {
      FUuid = Uuid;
    }

    public override void GetFrames(out soldeTixLeAdvertisementFrame[] Frames) {
      Enter();

      // Two frames: a 16-bit service UUID list announcing 0xFEAA and a service data frame carrying
      // the UID payload; CompanyId is 0 in both.
      Frames = new soldeTixLeAdvertisementFrame[2];

      Frames[0].Data = new byte[2];
      Frames[1].Data = new byte[20];

      var guid = Uuid;
      var uuid = guid.ToByteArray();

      Frames[0].CompanyId = 0;
      Frames[0].DataType = 0x03;             // Complete list of 16-bit service UUIDs

      // The 16-bit UUID is written low byte first, unlike the big-endian payload fields.
      Frames[0].Data[0] = wclHelpers.LoByte(0xFEAA);
      Frames[0].Data[1] = wclHelpers.HiByte(0xFEAA);

      Frames[1].CompanyId = 0;
      Frames[1].DataType = 0x16;             // 16-bit service data

      Frames[1].Data[0] = wclHelpers.LoByte(0xFEAA);
      Frames[1].Data[1] = wclHelpers.HiByte(0xFEAA);

      // Frame type 0x00 is the value the parser's UID case matches. Payload offsets here are two
      // higher than the parser's because the UUID occupies Data[0] and Data[1].
      Frames[1].Data[2] = 0x00;              // UID frame
      Frames[1].Data[3] = (byte)TxRssi;      // The Received Signal Strength Indicator (RSSI) measured 1 meter away from the iBeacon.
      Frames[1].Data[4] = uuid[3];           // uuid (big endian)
      Frames[1].Data[5] = uuid[2];
      Frames[1].Data[6] = uuid[1];
      Frames[1].Data[7] = uuid[0];
      Frames[1].Data[8] = uuid[5];
      Frames[1].Data[9] = uuid[4];
      Frames[1].Data[10] = uuid[7];
      Frames[1].Data[11] = uuid[6];
      Frames[1].Data[12] = uuid[8];
      Frames[1].Data[13] = uuid[9];
      Frames[1].Data[14] = uuid[10];
      Frames[1].Data[15] = uuid[11];
      Frames[1].Data[16] = uuid[12];
      Frames[1].Data[17] = uuid[13];
      Frames[1].Data[18] = uuid[14];
      Frames[1].Data[19] = uuid[15];

      Leave();
    }

    public Guid Uuid {
      get { return FUuid; }
    }
  }
}
