using System;

namespace soldeTix
{
  // Advertising data types (Bluetooth Assigned Numbers, "Common Data Types")
  // the advertisement classes put in their frames.
  public static class soldeTixLeAdDataTypes
  {
    public const Byte Alias16BitUUIDCompleteList = 0x03;
    public const Byte Alias32BitUUIDCompleteList = 0x05;
    public const Byte UUIDs128BitComplete = 0x07;
    public const Byte Alias16BitUUIDServiceData = 0x16;
    public const Byte Alias32BitUUIDServiceData = 0x20;
    public const Byte UUIDs128BitServiceData = 0x21;
    public const Byte ManufacturerData = 0xFF;
  }

  // Eddystone beacon service: its 16-bit service UUID and the URL frame type.
  public static class soldeTixLeEddystoneService
  {
    public const UInt16 Uuid = wclUUIDs.EDDYSTONE_BEACON_UUID_16;
    public const Byte FrameTypeUrl = 0x10;
  }
}
